namespace c
{
    /// <summary>A 3x3 rotation matrix of doubles.</summary>
    public class ca
    {
        private readonly double[,] m = new double[3, 3];

        private ca()
        {
        }

        public ca(ca other)
        {
            m = (double[,])other.m.Clone();
        }

        /// <summary>The identity.</summary>
        public static ca C()
        {
            ca result = new ca();
            for (int i = 0; i < 3; i++)
            {
                result.m[i, i] = 1.0;
            }
            return result;
        }

        /// <summary>The inverse, which for a rotation is the transpose.</summary>
        public ca d()
        {
            ca result = new ca();
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    result.m[i, j] = m[j, i];
                }
            }
            return result;
        }

        /// <summary>The axis in the given column.</summary>
        public G.GD A(int column)
        {
            return new G.GD(m[0, column], m[1, column], m[2, column]);
        }

        public static G.GD operator *(ca a, G.GD v)
        {
            double[] r = new double[3];
            for (int i = 0; i < 3; i++)
            {
                r[i] = a.m[i, 0] * v.A(0) + a.m[i, 1] * v.A(1) + a.m[i, 2] * v.A(2);
            }
            return new G.GD(r[0], r[1], r[2]);
        }

        public static ca operator *(ca a, ca b)
        {
            ca result = new ca();
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    result.m[i, j] = a.m[i, 0] * b.m[0, j] + a.m[i, 1] * b.m[1, j] + a.m[i, 2] * b.m[2, j];
                }
            }
            return result;
        }
    }
}
