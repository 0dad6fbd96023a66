/*
 * Runs game modes and a binding joint the way the race loop drives them. Race attaches a racer
 * with queued (tick, code, value) events to a mode, Steps calls Step once per tick, and the
 * assertions then read the mode's fields and the racer's recorded results. States saved with A()
 * and a(mode) and later restored with A(mode) show that stepping after a restore repeats the
 * earlier result. DuelTests writes pending duels into the offline profile config, reloads through
 * Player.Reset to show they were saved, and checks Player1Won over a small table of modes and
 * distances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using C;
using G;
using Magic.Game.Common.User;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Game modes run as the race loop runs them: a mode over a racer, stepped once per tick.</summary>
    public class GameplayTests : World
    {
        /// <summary>A racer of 10 ticks a second (replayed events lag 3 ticks), with (tick, code, value) events.</summary>
        private static T Race<T>(T mode, params int[] events) where T : CT
        {
            // Each mode gets a new racer here, so events queued by an earlier call never carry
            // over into this one.
            mode.nI = new c.cJ(10, 10);
            // The events are flat triples: i moves by 3 and reads i+1 and i+2, so a length not
            // divisible by 3 throws IndexOutOfRangeException. For example, 2, 0, 11 queues one
            // event at tick 2 with code 0 and value 11.
            for (int i = 0; i < events.Length; i += 3)
            {
                mode.nI.qV.a().LN.Add(events[i], events[i + 1], events[i + 2]);
            }
            return mode;
        }

        /// <summary>
        /// Nothing is checked between the calls, and a count of zero or less leaves the mode
        /// untouched.
        /// </summary>
        private static void Steps(CT mode, int count)
        {
            for (int i = 0; i < count; i++)
            {
                mode.Step();
            }
        }

        private static void Vec(GD v, double x, double y, double z)
        {
            // Each of the three components read through A(0), A(1) and A(2) may differ by up to
            // 1e-9, so rounding in derived values such as 3.1 doesn't fail the comparison.
            Assert.Equal(new[] { x, y, z }, new[] { v.A(0), v.A(1), v.A(2) }, (a, b) => Math.Abs(a - b) < 1e-9);
        }

        /// <summary>
        /// Nx only takes the value of the tick-2 code-3 event, 33, when GAME_FEATURES lists aif;
        /// with no features the test expects 0.
        /// </summary>
        [Theory]
        [InlineData(null, 0)]
        [InlineData("other, aif", 33)]
        public void ReplaySteeringReplaysTheRecordedInputBehindTheRacer(string features, int flagged)
        {
            Set("GAME_FEATURES", features);
            // Four events sit at tick 2 with codes 0, 4, 2 and 3, and one at tick 4 with code 1.
            // The checks after five and six steps pin the lag: nothing from tick 2 has applied
            // after five steps, and all of it has after six.
            Cw mode = Race(new Cw(), 2, 0, 11, 2, 4, 44, 2, 2, 22, 2, 3, 33, 4, 1, 50);
            Steps(mode, 5);
            Assert.Equal(new[] { 0, 109 }, new[] { mode.NZ, mode.NY });
            Steps(mode, 1);
            Assert.Equal(new[] { 11, 44, 22, flagged, 133 }, new[] { mode.NZ, mode.Ny, mode.NX, mode.Nx, mode.NY });
            Steps(mode, 2);
            // Writing 174 + 50 keeps the tick-4 code-1 value of 50 visible as its own term in the
            // expected total.
            Assert.Equal(174 + 50, mode.NY);

            // The state saved here is restored below after two more steps and an added event. Both
            // must be undone, so the step after the restore gives the same NZ and NY as an
            // unbroken run.
            CT.Cu saved = mode.A();
            saved.a(mode);
            Steps(mode, 2);
            // This event is added after the save, so the restore drops it: the next step still
            // shows NZ 11.
            mode.nI.qV.a().LN.Add(5, 0, 99);
            saved.A(mode);
            Steps(mode, 1);
            Assert.Equal(new[] { 11, 220 + 50 }, new[] { mode.NZ, mode.NY });
            // Added again after the restore, the same event shows up on the very next step,
            // because its tick plus the lag is already due.
            mode.nI.qV.a().LN.Add(5, 0, 99);
            Steps(mode, 1);
            Assert.Equal(99, mode.NZ);
        }

        [Theory]
        [InlineData(false, 3)]
        [InlineData(true, 5)]
        public void RewindMarkerCrashesUnlessRewindingIsAllowed(bool allowed, int ticks)
        {
            // The only event is code 255 at tick 0. The expected F() is 3 when NS is false,
            // because the run stops counting once it crashes, and 5 when rewinding is allowed.
            Cw mode = Race(new Cw { NS = allowed }, 0, 255, 0);
            Steps(mode, 5);
            Assert.Equal(!allowed, mode.IsCrashed);
            Assert.Equal(!allowed, mode.IsOver);
            Assert.Equal(ticks, mode.nI.F());
        }

        [Theory]
        [InlineData(5000, 1000)]
        [InlineData(-5000, -1000)]
        public void SteerIsClampedToFullLock(int offset, int steer)
        {
            // Offsets of ±5000 lie well past full lock, so NY ends at ±1000. Four steps leave the
            // tick-0 event time to clear the 3-tick lag.
            Cw mode = Race(new Cw(), 0, 1, offset);
            Steps(mode, 4);
            Assert.Equal(steer, mode.NY);
        }

        [Fact]
        public void BindingJointPlacesTheMountAndFollowsThePads()
        {
            c.ce first = new c.ce { QK = { pw = new GD(0, 0.5, 2) } };
            c.ce second = new c.ce { QK = { pw = new GD(0, 0.3, -2) } };
            c.ce main = new c.ce { QK = { pw = new GD(1, 2, 3) }, QT = new GD(0, 5, 0), Qm = new GD(10, 0, 0) };
            Cy joint = new Cy(first, second, main, new c.cF { Qy = new GD(0, 0, 1) });
            // The private firstPad field is read by reflection. If it is renamed, GetField returns
            // null and GetValue throws NullReferenceException at run time rather than at compile
            // time.
            c.cB pad = (c.cB)typeof(Cy).GetField("firstPad", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(joint);
            Vec(joint.pd, -1, 3.1, -3);
            Vec(joint.pD, 9, 3.1, -4);
            Vec(pad.pD, 0, 0.5, 2);
            Assert.Equal(new[] { double.MaxValue, 0.05, 0.01 }, new[] { joint.pe[3], pad.pe[0], pad.pe[3] });

            // One step with a new J.Jp changes pad.pD and pd, while first.QK.pw keeps its starting
            // value.
            joint.A(new J.Jp());
            Vec(pad.pD, 0, -0.01, 2);
            Vec(first.QK.pw, 0, 0.5, 2);
            Vec(joint.pd, -1, 3.56, -3);
            // With Oj false, the same kind of step brings pd back to its starting position.
            joint.Oj = false;
            joint.A(new J.Jp());
            Vec(joint.pd, -1, 3.1, -3);

            // A(true) and then a(false) leave pB set on the pad and cleared on the joint.
            joint.A(true);
            joint.a(false);
            Assert.True(pad.pB);
            Assert.False(joint.pB);
        }

        /// <summary>Time attack on the shipped bonus times (Valley: 5 s to start, 3.5 s for its one checkpoint, 0.25 off per lap).</summary>
        private static Cx TimeAttack(string track, double ticks, double speed, params double[] checkpoints)
        {
            // ticks and speed go straight into the racer, and the checkpoint times are appended to
            // Ns after construction.
            Cx mode = new Cx(track) { nI = new c.cJ(ticks, speed) };
            mode.Ns.AddRange(checkpoints);
            return mode;
        }

        [Fact]
        public void TimeAttackCountsDownAndAddsTheCheckpointBonus()
        {
            // The mixed-case name still yields Valley's bonus, so the track lookup ignores case.
            // Two best times, 3000 and 9000, are stored in Lp before stepping.
            Cx mode = TimeAttack("vALLEY", 8, 16, 77);
            mode.nh.Lp.Add(new g.gT.gt { arm = { arw = 3000 } });
            mode.nh.Lp.Add(new g.gT.gt { arm = { arw = 9000 } });
            Steps(mode, 39);
            Assert.Equal(new[] { 4812 }, mode.nI.qV.a().LL);
            Co bonus = Assert.IsType<Co>(Assert.Single(mode.Nt));
            Assert.True(bonus.my);
            Assert.Equal(3.5 * 235.0625 / 240, bonus.mY, 5);
            Assert.Equal(10, mode.nI.k());

            // Nz read one step after a restore must equal Nz read one step after the save, which
            // shows the two steps in between were undone.
            Steps(mode, 2);
            CT.Cu saved = mode.A();
            saved.a(mode);
            mode.Step();
            double left = mode.Nz;
            Steps(mode, 2);
            saved.A(mode);
            mode.Step();
            Assert.Equal(left, mode.Nz);

            // The run finishes with Nt ending in a Cm, so Nt can hold entries other than Co.
            Steps(mode, 40);
            Assert.True(mode.IsOver && mode.IsFinished);
            Assert.Equal(new[] { 8427, 0 }, new[] { mode.nI.qV.a().Lm, mode.Nu });
            Assert.IsType<Cm>(mode.Nt.Last());
        }

        [Fact]
        public void WithoutMatchingBonusTimesThereIsNoBonus()
        {
            // Forest has no bonus times: a single step ends the run, and Nt holds just one Cm.
            Cx none = TimeAttack("Forest", 8, 8, 12.5);
            none.Step();
            Assert.True(none.IsOver);
            Assert.IsType<Cm>(Assert.Single(none.Nt));

            // Valley's bonus table has one checkpoint, so two checkpoint times don't match it. No
            // Co is added and Nz stays 3.0, yet lap splits are still recorded and the run ends.
            Cx mismatch = TimeAttack("Valley", 8, 8, 12.5, 15.5);
            Steps(mismatch, 16);
            Assert.Equal(new[] { 1562, 1937 }, mismatch.nI.qV.a().LL);
            Assert.Empty(mismatch.Nt);
            Assert.Equal(3.0, mismatch.Nz);
            Steps(mismatch, 3);
            Assert.Equal(3, mismatch.nI.qV.a().LL.Count);
            Steps(mismatch, 50);
            Assert.True(mismatch.IsOver);
        }

        [Fact]
        public void EachLapCutsTheBonusByThePenaltyFactor()
        {
            // With Valley's 0.25 cut per lap, the three laps scale 3.5 by 1, 0.75 and 0.5, each
            // times its own per-lap factor. Cast<Co> would throw InvalidCastException if a Cm were
            // already in Nt, so 19 steps must stay short of the end of the run.
            Cx mode = TimeAttack("Valley", 8, 8, 12.5);
            Steps(mode, 19);
            double[] expected = { 3.5 * 238.3125 / 240, 3.5 * 0.75 * 239.5625 / 240, 3.5 * 0.5 * 239.5625 / 240 };
            Assert.Equal(expected, mode.Nt.Cast<Co>().Select(b => (double)b.mY), (a, b) => Math.Abs(a - b) < 1e-5);
        }

        [Theory]
        [InlineData(8, 0, 40)]
        [InlineData(4.0 / 3, 5000, 7)]
        public void TheCountdownOvershootIsTakenOffTheFinalTime(double ticks, int best, int steps)
        {
            // With speed 1 and no checkpoints, only the 5 s countdown limits the run. At 8 ticks a
            // second, 40 steps land on exactly 5 s. At 4/3 ticks a second, 7 steps reach 5.25 s,
            // and the 0.25 s overshoot is taken off so Lm is still 5000.
            Cx mode = TimeAttack("Valley", ticks, 1);
            mode.nh.Lp.Add(new g.gT.gt { arm = { arw = best } });
            Steps(mode, 50);
            Assert.Equal(new[] { steps, 5000, 1 }, new[] { mode.nI.F(), mode.nI.qV.a().Lm, mode.Nu });
        }
    }

    /// <summary>Duels waiting in the offline profiles, and who won a duel.</summary>
    public class DuelTests : World
    {
        private static PendingDuels Pending
        {
            // Goes through State.Get on every access instead of keeping a reference, so each read
            // after Player.Reset sees whatever config is current then.
            get { return ((XmlGameOfflineProfiles)State.Get<OfflineProfileManager>().Config).PendingDuels; }
        }

        /// <summary>
        /// DuelSelection entries take this Base64-of-UTF-8 form, which the corrupt-entry test
        /// builds by hand.
        /// </summary>
        private static string Encoded(string info) => Convert.ToBase64String(Encoding.UTF8.GetBytes(info));

        private static string Described(Dictionary<string, List<Duel>> duels)
        {
            // Flattens the map into key:IdTrack groups. A null Track adds nothing, so Id 2 with no
            // track shows as just "2", and one string compares the whole result.
            return string.Join(" ", duels.Select(d => d.Key + ":" + string.Join(",", d.Value.Select(duel => duel.Id + duel.Track))));
        }

        [Fact]
        public void PendingDuelsAreSavedWithEachChangeAndReadBackAfterAReload()
        {
            Assert.Empty(Pending.GetPendingDuels());
            // The corrupt-entry test shows & and ; separate a nickname from its duels in an entry.
            // This track name checks that both characters survive a save and a reload.
            Pending.AddDuel("anna", new List<Duel> { new Duel { Id = 1, Track = "Valley&;" }, new Duel { Id = 2 } });
            Pending.AddDuel("bob", new List<Duel> { new Duel { Id = 3, Track = "Peak" } });
            Player.Reset(DataPath);
            Assert.Equal("anna:1Valley&;,2 bob:3Peak", Described(Pending.GetPendingDuels()));
            Player.Reset(DataPath);
            // RemoveDuel runs on a freshly reloaded config, and the reload after it shows the
            // removal was saved without a separate save call.
            Pending.RemoveDuel("anna");
            Player.Reset(DataPath);
            Assert.Equal("bob:3Peak", Described(Pending.GetPendingDuels()));
        }

        [Fact]
        public void ACorruptEntryIsDroppedAndABadDuelLeftOutOfItsNickname()
        {
            string good = new Duel { Id = 7 }.Serialize();
            // The first entry has no & and no duel, so it is dropped. The second keeps its one
            // good duel and leaves out the text after the ;.
            PendingDuels pending = new PendingDuels { DuelSelection = { Encoded("carl"), Encoded("anna&" + good + ";no duel!") } };
            Assert.Equal("anna:7", Described(pending.GetPendingDuels()));
            // Reading also removes the dropped entry from DuelSelection itself, while the partly
            // bad entry stays as stored.
            Assert.Equal(new[] { Encoded("anna&" + good + ";no duel!") }, pending.DuelSelection);
            Assert.Contains(Logged, l => l.Contains("duel string is corrupt"));
        }

        /// <summary>
        /// In the default mode player 1 wins only with the larger distance. In time attack the
        /// lower value wins, except that a zero for player 2 still counts as a win for player 1.
        /// </summary>
        [Theory]
        [InlineData(GameMode.DEFAULT, 5, 3, true)]
        [InlineData(GameMode.TIME_ATTACK, 5, 3, false)]
        [InlineData(GameMode.TIME_ATTACK, 5, 0, true)]
        [InlineData(GameMode.DEFAULT, 0, 5, false)]
        public void Player1WinsByDistanceAndLowerWinsInTimeAttack(GameMode mode, int distance1, int distance2, bool won)
        {
            DuelReplay replay = new DuelReplay { Player1 = new DuelReplay.Racer(), Player2 = new DuelReplay.Racer() };
            replay.Player1.Distance.Value = distance1;
            replay.Player2.Distance.Value = distance2;
            Assert.Equal(won, new XmlGameOfflineProfile { GameMode = (int)mode, Replay = replay }.Player1Won());
        }

        [Fact]
        public void WithoutAReplayNobodyWinsAndItIsLogged()
        {
            // Only Player1 is set, and that alone is enough for Player1Won to return false and log
            // the null-data message.
            Assert.False(new XmlGameOfflineProfile { Replay = new DuelReplay { Player1 = new DuelReplay.Racer() } }.Player1Won());
            Assert.Contains(Logged, l => l.Contains("DuelReplay.HasPlayer1Won data is null"));
        }
    }
}
