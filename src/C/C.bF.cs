/*
 * Builds a c.cB on mainBody that also owns two c.cB pads, one for each of firstBody and
 * secondBody, in the same reference frame. The constructor sets the starting pose and configures
 * both pads. On each A(J.Jp) update the pads run first, then B() re-derives the pad poses and
 * pd/pc from the current QK of the bodies, and then the base update runs. Oj chooses whether B()
 * takes its height from the two bodies or uses the fixed 0.1.
 */
namespace C
{
    public class Cy : c.cB
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="C.Cy" /> class.
        /// </summary>
        public Cy(c.ce k, c.ce l, c.ce m, c.cF n)
        {
            firstBody = k;
            secondBody = l;
            mainBody = m;
            referenceFrame = n;
            Pz = referenceFrame;
            pA = mainBody.QI;
            pE = false;
            // All four pe entries start at double.MaxValue; the pads below get 0.05, MaxValue,
            // 0.01 and 0.01 instead.
            for (int i = 0; (i < 4); i++)
            {
                pe[i] = double.MaxValue;
            }

            Oj = true;
            c.ca identity = c.ca.C();
            G.GD offset = new G.GD(0.0, 0.10000000000000001, 0.0);
            // A point offset 0.1 in component 1 passes through stages: mainBody's QK, then Qs/QT,
            // then QN/Qm, then n.Qz/n.Qy into the reference frame.
            c.ca localRotation = new c.ca(m.QK.py).d() * identity;
            G.GD localPosition = new c.ca(m.QK.py).d() * (offset - new G.GD(m.QK.pw));
            c.ca bodyRotation = m.Qs * localRotation;
            G.GD bodyPosition = (m.Qs * localPosition) + mainBody.QT;
            c.ca worldRotation = m.QN * bodyRotation;
            G.GD worldPosition = (m.QN * bodyPosition) + mainBody.Qm;
            c.ca frameRotation = n.Qz.d() * worldRotation;
            G.GD framePosition = n.Qz.d() * (worldPosition - n.Qy);
            // The body-stage results go to pd/pc and the frame-stage results to pD/pC; B() later
            // recomputes only pd/pc.
            pd = bodyPosition;
            pc = bodyRotation;
            pD = framePosition;
            pC = frameRotation;
            G.GD zero = G.GD.aOx;
            bool flag = false;
            G.GD origin = G.GD.aOx;
            firstPad = new c.cB(referenceFrame, firstBody.QI, origin, zero, flag);
            firstPad.pe[0] = 0.050000000000000003;
            firstPad.pe[1] = double.MaxValue;
            firstPad.pe[2] = 0.01;
            firstPad.pe[3] = 0.01;
            secondPad = new c.cB(referenceFrame, secondBody.QI, origin, zero, flag);
            secondPad.pe[0] = 0.050000000000000003;
            secondPad.pe[1] = double.MaxValue;
            secondPad.pe[2] = 0.01;
            secondPad.pe[3] = 0.01;
            // Each pad's pD starts at its body's QK position, and B() resets component 1 of it on
            // every update.
            firstPad.pD = new G.GD(firstBody.QK.pw);
            firstPad.pd = G.GD.aOx;
            firstPad.pc = c.ca.C();
            firstPad.pC = c.ca.C();
            secondPad.pD = new G.GD(secondBody.QK.pw);
            secondPad.pd = G.GD.aOx;
            secondPad.pc = c.ca.C();
            secondPad.pC = c.ca.C();
        }

        public override void A(J.Jp k, int l, int m)
        {
            this.firstPad.A(k, l, m);
            this.secondPad.A(k, l, m);
            base.A(k, l, m);
        }

        public override void A(J.Jp k)
        {
            this.firstPad.A(k);
            this.secondPad.A(k);
            // B() runs between the pad updates and base.A(k), so the base call runs with pd and pc
            // recomputed from the current body poses.
            this.B();
            base.A(k);
        }

        public void A()
        {
        }

        public void a()
        {
        }

        public void A(bool k)
        {
            this.firstPad.pB = k;
            this.secondPad.pB = k;
        }

        public void a(bool k)
        {
            this.pB = k;
        }

        public void B()
        {
            G.GD firstAxis = firstBody.QK.py.A(2);
            G.GD firstPosition = firstBody.QK.pw;
            G.GD secondAxis = secondBody.QK.py.A(2);
            G.GD secondPosition = secondBody.QK.pw;
            // For each side, component 1 of QK.py.A(2) is multiplied by 0.04 and passed to f.fz.C.
            // That pad's pD then takes this value minus 0.01 in component 1.
            double firstHeight = f.fz.C((firstAxis.A(1) * 0.040000000000000001));
            double secondHeight = f.fz.C((secondAxis.A(1) * 0.040000000000000001));
            firstPad.pD = firstBody.QK.pw;
            firstPad.pD.A(1, firstHeight - 0.01);
            firstPad.pC = firstBody.QK.py * firstBody.Qs.d();
            firstPad.pd = G.GD.aOx;
            firstPad.pc = c.ca.C();
            secondPad.pD = secondBody.QK.pw;
            secondPad.pD.A(1, secondHeight - 0.01);
            secondPad.pC = secondBody.QK.py * secondBody.Qs.d();

            c.ca identity = c.ca.C();
            double height;

            // When Oj is set (the constructor sets it to true), the height is f.fz.F over each
            // side's position component 1 minus f.fz.C of its height, plus 0.06. Otherwise the
            // height is the constructor's 0.1.
            if (Oj)
            {
                height = (f.fz.F((-f.fz.C(firstHeight) + firstPosition.A(1)), (-f.fz.C(secondHeight) + secondPosition.A(1))) + 0.059999999999999998);
            }
            else
            {
                height = 0.10000000000000001;
            }

            // This repeats the constructor's body stage and stops before the frame stage, so pD
            // and pC keep their constructor values.
            G.GD offset = new G.GD(0.0, height, 0.0);
            c.ca localRotation = mainBody.QK.py.d() * identity;
            G.GD localPosition = mainBody.QK.py.d() * (offset - mainBody.QK.pw);
            c.ca bodyRotation = mainBody.Qs * localRotation;
            G.GD bodyPosition = (mainBody.Qs * localPosition) + mainBody.QT;
            pd = bodyPosition;
            pc = bodyRotation;
        }

        public bool Oj;
        private c.cF referenceFrame;
        private c.ce mainBody;
        private c.ce firstBody;
        private c.cB firstPad;
        private c.ce secondBody;
        private c.cB secondPad;
    }
}
