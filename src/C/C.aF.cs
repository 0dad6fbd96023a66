/*
 * Runs a time-attack mode for one track. B() loads the track's bonus times from XmlGameMiniModes
 * and starts the clock at the first one, and h() counts the clock down each step. When F() detects
 * a checkpoint crossing, it records an interpolated split time and adds a bonus, which is reduced
 * per lap and scaled by how much of a 240-second section budget is left. When the clock runs out,
 * h() stores the final time, compares it with the value found by d(), and ends the run. CY saves
 * and restores the per-run counters.
 */
namespace C
{
    /// <summary>
    /// The actual game mode of time attack.
    /// </summary>
    public class Cx : CT
    {
        /// <summary>
        /// The game constructor
        ///
        /// Parameters:
        /// <c>t</c>: the track's name
        /// </summary>
        public Cx(string t)
        {
            // B() matches the track name against the configured time-attack entries, ignoring
            // case.
            this.Of = t;
        }

        /// <summary>
        /// Returns: a new instance of the dynamic state variables
        /// </summary>
        public override CT.Cu A()
        {
            // CY holds this mode's counters; bonusTimes and penaltyFactor are not in it, because
            // B() rebuilds them from configuration.
            CT.Cu state = new CY();
            return state;
        }

        /// <summary>
        /// Returns: the game type
        /// </summary>
        public override CT.Ct c()
        {
            return CT.Ct.nO;
        }

        protected override void d()
        {
            // nb ends as the largest arw across nh.Lp, or 0 when the list is empty or no value is
            // positive; h() treats 0 as having nothing to compare against.
            this.nb = 0;
            foreach (g.gT.gt entry in this.nh.Lp)
            {
                if (entry.arm.arw > this.nb)
                {
                    this.nb = entry.arm.arw;
                }
            }
        }

        protected override void B()
        {
            base.B();
            XmlGameMiniModes miniModes = global::E.EO.B<XmlGameMiniModes>();
            if (miniModes == null)
            {
                global::e.eO.a("GamePlayTimeAttack: could not load XmlGameMiniModes", null);
            }
            else
            {
                foreach (XmlGameMiniModes.TimeAttackInfo info in miniModes.TimeAttack)
                {
                    if (info.TrackName.Equals(this.Of, System.StringComparison.InvariantCultureIgnoreCase))
                    {
                        foreach (XmlGameMiniModes.TimeAttackItem item in info.TimeAttackItems)
                        {
                            this.bonusTimes.Add(item.BonusTime);
                        }

                        break;
                    }
                }

                // If no times are found, or the config did not load, remainingTime stays 0 and the
                // first h() call ends the run.
                if (this.bonusTimes.Count <= 0)
                {
                    global::e.eO.b("GamePlayTimeAttack: no bonus times found for " + this.Of, null);
                }
                else
                {
                    // Index 0 is the starting clock. F() reads index i only after advancing nc to
                    // i, so checkpoint crossings use indices 1 up to the checkpoint count.
                    this.remainingTime = this.bonusTimes[0];
                    this.penaltyFactor = miniModes.TimeAttackPenaltyFactor;
                }
            }
        }

        public override bool e()
        {
            return true;
        }

        protected override bool F()
        {
            // Ns[nc] is the next checkpoint. The crossing test compares it with nI.k(), and the
            // split is interpolated between nI.l() and nI.k().
            double checkpointPosition = base.Ns[this.nc];
            if (this.nI.k() >= checkpointPosition)
            {
                // Example: a checkpoint at 100 with l() = 98 and k() = 102 gives a fraction of
                // 0.5. With nH.c() = 0.02 the partial step is 0.01, which is added to C() to time
                // the crossing in milliseconds.
                double fraction = (checkpointPosition - this.nI.l()) / (this.nI.k() - this.nI.l());
                double partialStep = this.nH.c() * fraction;
                double time = this.nH.C();
                int checkpointTime = (int)((time + partialStep) * 1000.0);
                this.nI.qV.a().LL.Add(checkpointTime);
                this.nc++;
                // sectionTimeLeft starts at 240 and h() subtracts each step from it. Removing the
                // partial step and dividing by 240 gives the share of the section budget still
                // unused, and the budget then resets for the next section.
                this.sectionTimeLeft -= partialStep;
                double sectionFactor = this.sectionTimeLeft / 240.0;
                this.sectionTimeLeft = 240.0;
                global::e.eO.A(LogCat.GAMEPLAY, "CurrentCheckpiont: " + this.nc);
                // This requires one more bonus time than there are checkpoints. On a mismatch, the
                // checkpoint is still recorded and the lap still wraps, but no bonus is given.
                if (base.Ns.Count != (this.bonusTimes.Count - 1))
                {
                    global::e.eO.a("Checkpoints.Count != mBonusTimes.Count-1: " + string.Format("CP: {0}, BT: {1}", base.Ns.Count, this.bonusTimes.Count), null);
                    if (this.nc >= base.Ns.Count)
                    {
                        this.nI.a(10.0, false);
                        this.nc = 0;
                        this.nD = 0;
                        this.nd = 0;
                        this.nE = 0;
                        this.lapCount++;
                    }

                    return false;
                }

                // Example: a bonus of 10 with lapCount 1, penaltyFactor 0.1 and 120 s of section
                // budget left gives 10 × 0.9 × 0.5 = 4.5 seconds. Each further lap lowers the
                // multiplier by another penaltyFactor.
                double bonus = (this.bonusTimes[this.nc] * (1.0 - ((double)this.lapCount * this.penaltyFactor))) * sectionFactor;
                global::e.eO.B(LogCat.GAMEPLAY, string.Concat(new object[] { "checkpoint: ", this.nc, ", remaining time = ", this.remainingTime, ", got time bonus ", bonus }), null);
                this.displayTimer = 4.0;
                global::e.eO.B(LogCat.GAMEPLAY, "remaining time was: " + this.remainingTime, null);
                this.remainingTime += bonus;
                bool lapCompleted = false;
                // Passing the last checkpoint wraps to checkpoint 0 and counts a lap, which lowers
                // every later bonus.
                if (this.nc >= base.Ns.Count)
                {
                    lapCompleted = true;
                    this.nI.a(10.0, false);
                    this.nc = 0;
                    this.nD = 0;
                    this.nd = 0;
                    this.nE = 0;
                    this.lapCount++;
                }

                // The bonus and whether it closed a lap are queued in Nt, and true reports that a
                // checkpoint was scored.
                base.Nt.Add(new Co
                {
                    mY = (float)bonus,
                    my = lapCompleted
                });
                return true;
            }

            return false;
        }

        protected override void f()
        {
        }

        protected override void h()
        {
            double delta = this.nH.c();
            this.sectionTimeLeft -= delta;
            this.elapsedTime += delta;
            if (this.displayTimer > 0.0)
            {
                this.displayTimer -= delta;
            }

            // The clock is decremented only while it is positive, so the step that crosses zero
            // leaves a small negative overshoot.
            if (this.remainingTime > 0.0)
            {
                this.remainingTime -= delta;
            }

            // In the last five seconds the whole-second value is logged once per change and
            // displayTimer is held at 5. For example, 3.2 s left rounds up to 4.
            if (this.remainingTime <= 5.0)
            {
                int seconds = (int)(global::UnityEngine.Mathf.Ceil((float)this.remainingTime));
                if (seconds != this.lastShownSecond)
                {
                    global::e.eO.B(LogCat.GAMEPLAY, "remaining time: " + this.remainingTime + ", seconds: " + seconds, null);
                }

                this.lastShownSecond = seconds;
                this.displayTimer = 5.0;
            }

            base.Nz = this.remainingTime;
            if (this.remainingTime <= 0.0)
            {
                this.displayTimer = 10.0;
                // Adding the negative remainder removes the overshoot: an elapsed time of 60.02
                // with a remaining time of -0.02 gives 60000 ms.
                this.nI.qV.a().Lm = (int)((this.elapsedTime + this.remainingTime) * 1000.0);
                global::e.eO.B(LogCat.GAMEPLAY, "finaltime = " + (int)((this.elapsedTime + this.remainingTime) * 1000.0), null);
                int difference = this.nI.qV.a().Lm - this.nb;
                // Nu is 1 when nb is 0 or the final time is at least nb, and 0 otherwise.
                if ((this.nb == 0) || (difference >= 0))
                {
                    base.Nu = 1;
                }
                else
                {
                    base.Nu = 0;
                }

                base.Nt.Add(new Cm());
                this.g();
                this.B(true);
                this.b(true);
            }
        }

        private System.Collections.Generic.List<double> bonusTimes = new System.Collections.Generic.List<double>();
        private double elapsedTime;
        private double remainingTime;
        private double sectionTimeLeft = 240.0;
        private int lastShownSecond = (-1);
        private int lapCount;
        private double displayTimer;
        protected string Of;
        private double penaltyFactor;
        /// <summary>
        /// a() captures six counters from a Cx and A() writes them back into one, each after its
        /// base call. For any other CT, only the base call runs.
        /// </summary>
        public class CY : CT.Cu
        {
            /// <summary>
            /// Does: copy the dynamic state variables from the specified object instance <c>t</c>.
            ///
            /// Parameters:
            /// <c>t</c>: The object to copy from
            ///
            /// Returns: none
            /// </summary>
            public override void A(CT t)
            {
                base.A(t);
                if (t is Cx)
                {
                    Cx target = t as Cx;
                    target.elapsedTime = this.savedElapsedTime;
                    target.sectionTimeLeft = this.savedSectionTimeLeft;
                    target.remainingTime = this.savedRemainingTime;
                    target.lastShownSecond = this.savedLastShownSecond;
                    target.lapCount = this.savedLapCount;
                    target.displayTimer = this.savedDisplayTimer;
                }
            }

            /// <summary>
            /// Does: Copies the dynamic state variables into the specified object instance <c>t</c>.
            ///
            /// Parameters:
            /// <c>t</c>: The object to copy into
            ///
            /// Returns: none
            /// </summary>
            public override void a(CT t)
            {
                base.a(t);
                if (t is Cx)
                {
                    Cx source = t as Cx;
                    this.savedElapsedTime = source.elapsedTime;
                    this.savedSectionTimeLeft = source.sectionTimeLeft;
                    this.savedRemainingTime = source.remainingTime;
                    this.savedLastShownSecond = source.lastShownSecond;
                    this.savedLapCount = source.lapCount;
                    this.savedDisplayTimer = source.displayTimer;
                }
            }

            private double savedElapsedTime;
            private double savedSectionTimeLeft;
            private double savedRemainingTime;
            private int savedLastShownSecond;
            private int savedLapCount;
            private double savedDisplayTimer;
        }
    }
}
