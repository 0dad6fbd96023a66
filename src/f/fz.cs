using System;

namespace f
{
    /// <summary>Math helpers of the gameplay code.</summary>
    public static class fz
    {
        /// <summary>The value held within min and max.</summary>
        public static double A(double value, double min, double max)
        {
            return Math.Min(Math.Max(value, min), max);
        }

        public static double C(double value)
        {
            return Math.Abs(value);
        }

        public static double F(double a, double b)
        {
            return Math.Max(a, b);
        }

        public static double L(double value)
        {
            return Math.Sin(value);
        }
    }
}
