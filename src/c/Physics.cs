// Stand-in for the physics engine (rigid bodies, reference frame, joint solver, step context): it holds
// the fields the game code reads and writes; the solver step does nothing.
namespace c
{
    /// <summary>A body's pose: position pw and rotation py.</summary>
    public class BodyPose
    {
        public G.GD pw;
        public ca py = ca.C();
    }

    /// <summary>Rigid body: its handle QI, pose QK, body transform Qs/QT and world transform QN/Qm.</summary>
    public class ce
    {
        public object QI = new object();
        public BodyPose QK = new BodyPose();
        public ca Qs = ca.C();
        public G.GD QT;
        public ca QN = ca.C();
        public G.GD Qm;
    }

    /// <summary>Reference frame: rotation Qz and position Qy.</summary>
    public class cF
    {
        public ca Qz = ca.C();
        public G.GD Qy;
    }

    /// <summary>Joint: frame Pz, body pA, four limits pe, local pose pd/pc and frame pose pD/pC, flags pB/pE.</summary>
    public class cB
    {
        public cF Pz;
        public object pA;
        public double[] pe = new double[4];
        public G.GD pd;
        public ca pc = ca.C();
        public G.GD pD;
        public ca pC = ca.C();
        public bool pB;
        public bool pE;

        public cB()
        {
        }

        public cB(cF frame, object body, G.GD local, G.GD inFrame, bool flag)
        {
            Pz = frame;
            pA = body;
            pd = local;
            pD = inFrame;
            pE = flag;
        }

        public virtual void A(J.Jp k)
        {
        }

        public virtual void A(J.Jp k, int l, int m)
        {
        }
    }
}

namespace J
{
    /// <summary>Physics step context.</summary>
    public class Jp
    {
    }
}
