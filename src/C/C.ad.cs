/*
 * Extends CT with a per-step update in G(). G() derives NY from the ratio of two values read from
 * nI as c.cJ. It then drains every entry that LN.A returns for a position that trails F() by 30%
 * of f(), and stores each value in the field its code selects. The offset OB, set by code 1, is
 * added to NY before clamping. CX saves OB, and on restore it sets Oa so the next G() first calls
 * LN.D.
 */
namespace C
{
    public class Cw : CT
    {
        /// <summary>
        /// Returns: the dynamic state instance
        /// </summary>
        public override CT.Cu A()
        {
            CT.Cu state = new CX();
            return state;
        }

        /// <summary>
        /// resets all important variables
        /// </summary>
        protected override void g()
        {
            base.g();
            // OB carries over between steps until a code 1 entry or this reset replaces it.
            this.OB = 0;
        }

        protected override void G()
        {
            // Example: f() = 100 gives an offset of 30, so with F() = 500 both the LN.D and LN.A
            // calls use 470.
            int offset = (int)(((c.cJ)this.nI).f() * 0.3);
            double ratio = ((c.cJ)this.nI).F() / ((c.cJ)this.nI).f();
            double steer = this.Smooth(0.5 * (global::f.fz.L(ratio) + global::f.fz.L(ratio * 0.213))) * 0.3;
            base.NY = (int)(steer * 1000.0);
            // CX.A sets this on restore, so LN.D is called once at the restored position before
            // entries are read again.
            if (this.Oa)
            {
                this.Oa = false;
                this.nI.qV.a().LN.D((((c.cJ)this.nI).F() - offset));
            }

            int code;
            int value;
            bool found = this.nI.qV.a().LN.A((((c.cJ)this.nI).F() - offset), out code, out value);
            // LN.A is called until it returns false, so all entries for this position are handled
            // in one step. A later entry with the same code overwrites an earlier one, and
            // unlisted codes are ignored.
            while (found)
            {
                switch (code)
                {
                    case 0:
                        {
                            base.NZ = value;
                            break;
                        }

                    case 1:
                        {
                            this.OB = value;
                            break;
                        }

                    case 4:
                        {
                            base.Ny = value;
                            break;
                        }

                    case 2:
                        {
                            base.NX = value;
                            break;
                        }

                    case 3:
                        {
                            if (global::e.eO.A(global::F.FR.aif))
                            {
                                base.Nx = value;
                            }

                            break;
                        }

                    case 255:
                        {
                            // When NS is false, a code 255 entry calls a(true) and logs, and the
                            // loop still goes on to the next entry.
                            if (!base.NS)
                            {
                                this.a(true);
                                global::e.eO.a("Crash triggerd: found rewind char, but it is not allowed", null);
                            }

                            break;
                        }
                }

                found = this.nI.qV.a().LN.A((((c.cJ)this.nI).F() - offset), out code, out value);
            }

            // Example: NY 250 plus OB 900 gives 1150, which is clamped to 1000, so NY always ends
            // within [-1000, 1000].
            base.NY += this.OB;
            base.NY = System.Math.Min(System.Math.Max(base.NY, (-1000)), 1000);
        }

        private double Smooth(double input)
        {
            input = global::f.fz.A(input, (-1.0), 1.0) * 3.1415926535 * 0.5;
            double result = global::f.fz.L(input);
            return result;
        }

        /// <summary>
        /// Only OB is saved; restoring it also sets Oa on the target.
        /// </summary>
        public class CX : CT.Cu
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
                if (t is Cw)
                {
                    Cw target = t as Cw;
                    target.OB = this.savedOffset;
                    target.Oa = true;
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
                if (t is Cw)
                {
                    Cw source = t as Cw;
                    this.savedOffset = source.OB;
                }
            }

            private int savedOffset;
        }

        public bool Oa;
        protected int OB;
    }
}
