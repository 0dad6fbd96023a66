using System.Collections.Generic;

namespace C
{
    /// <summary>
    /// The base of the game modes. The race loop builds a mode over a racer nI, with the checkpoint
    /// positions Ns and the best-times table nh, and calls Step() once per racer tick.
    /// </summary>
    public abstract class CT
    {
        /// <summary>The game type; nO is time attack.</summary>
        public enum Ct
        {
            Race,
            nO,
        }

        /// <summary>The race clock: c() is the length of the current step, C() the time at its start.</summary>
        public class Clock
        {
            private double time;
            private double step;

            public double c()
            {
                return step;
            }

            public double C()
            {
                return time;
            }

            internal void Set(double time, double step)
            {
                this.time = time;
                this.step = step;
            }
        }

        /// <summary>A snapshot of the mode's state: a(t) saves it from t, A(t) restores it into t.</summary>
        public abstract class Cu
        {
            private double time;
            private double step;
            private double remaining;
            private int[] counters;
            private bool over;
            private bool finished;
            private bool crashed;

            public virtual void A(CT t)
            {
                t.nH.Set(time, step);
                t.Nz = remaining;
                t.nc = counters[0];
                t.nD = counters[1];
                t.nd = counters[2];
                t.nE = counters[3];
                t.Nu = counters[4];
                t.NY = counters[5];
                t.NZ = counters[6];
                t.Ny = counters[7];
                t.NX = counters[8];
                t.Nx = counters[9];
                t.IsOver = over;
                t.IsFinished = finished;
                t.IsCrashed = crashed;
            }

            public virtual void a(CT t)
            {
                time = t.nH.C();
                step = t.nH.c();
                remaining = t.Nz;
                counters = new int[] { t.nc, t.nD, t.nd, t.nE, t.Nu, t.NY, t.NZ, t.Ny, t.NX, t.Nx };
                over = t.IsOver;
                finished = t.IsFinished;
                crashed = t.IsCrashed;
            }
        }

        public c.cJ nI;
        public List<double> Ns = new List<double>();
        public g.gT nh = new g.gT();
        /// <summary>Whether rewinding is allowed.</summary>
        public bool NS;

        public readonly Clock nH = new Clock();
        /// <summary>Events for the HUD, in the order they happened.</summary>
        public readonly List<HudEvent> Nt = new List<HudEvent>();
        /// <summary>The best time of nh (milliseconds).</summary>
        public int nb;
        /// <summary>The next checkpoint and the lap counters.</summary>
        public int nc;
        public int nD;
        public int nd;
        public int nE;
        /// <summary>The time left.</summary>
        public double Nz;
        /// <summary>The result against the best time nb.</summary>
        public int Nu;
        /// <summary>Steer in thousandths, -1000 to 1000.</summary>
        public int NY;
        /// <summary>The replayed input channels.</summary>
        public int NZ;
        public int Ny;
        public int NX;
        public int Nx;

        public bool IsOver { get; private set; }
        public bool IsFinished { get; private set; }
        public bool IsCrashed { get; private set; }

        private bool started;

        /// <summary>
        /// One racer tick: the setup on the first call, then the input, the racer's move, the update
        /// and the checkpoint test while a checkpoint is ahead. Nothing happens once the race is over.
        /// </summary>
        public void Step()
        {
            if (IsOver)
            {
                return;
            }
            if (!started)
            {
                started = true;
                d();
                B();
            }
            nH.Set(nH.C() + nH.c(), 1.0 / nI.f());
            G();
            if (IsOver)
            {
                return;
            }
            nI.Tick();
            h();
            if (!IsOver && nc < Ns.Count)
            {
                F();
            }
        }

        public abstract Cu A();

        public virtual Ct c()
        {
            return Ct.Race;
        }

        public virtual bool e()
        {
            return false;
        }

        protected virtual void d()
        {
        }

        protected virtual void B()
        {
        }

        protected virtual void G()
        {
        }

        protected virtual void h()
        {
        }

        protected virtual bool F()
        {
            return false;
        }

        protected virtual void f()
        {
        }

        /// <summary>Resets the steer and the input channels.</summary>
        protected virtual void g()
        {
            NY = 0;
            NZ = 0;
            Ny = 0;
            NX = 0;
            Nx = 0;
        }

        /// <summary>Ends the race.</summary>
        public void B(bool k)
        {
            IsOver = k;
        }

        /// <summary>Marks the race as run to its end, so its result counts.</summary>
        public void b(bool k)
        {
            IsFinished = k;
        }

        /// <summary>The racer crashes, which ends the race.</summary>
        public void a(bool k)
        {
            IsCrashed = k;
            if (k)
            {
                B(true);
            }
        }
    }

    /// <summary>An event for the HUD.</summary>
    public class HudEvent
    {
    }

    /// <summary>A time bonus mY; my tells that it completed a lap.</summary>
    public class Co : HudEvent
    {
        public float mY;
        public bool my;
    }

    /// <summary>The race is finished.</summary>
    public class Cm : HudEvent
    {
    }
}
