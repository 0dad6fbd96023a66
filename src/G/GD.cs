namespace G
{
    /// <summary>
    /// A vector of three doubles. It is a value type, so a copy set into another object and then
    /// changed with A(i, v) leaves the original as it was.
    /// </summary>
    public struct GD
    {
        private double x;
        private double y;
        private double z;

        public GD(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public GD(GD other) : this(other.x, other.y, other.z)
        {
        }

        /// <summary>The zero vector.</summary>
        public static GD aOx
        {
            get { return new GD(0.0, 0.0, 0.0); }
        }

        /// <summary>The component at index 0, 1 or 2.</summary>
        public double A(int index)
        {
            return index == 0 ? x : (index == 1 ? y : z);
        }

        public void A(int index, double value)
        {
            if (index == 0)
            {
                x = value;
            }
            else if (index == 1)
            {
                y = value;
            }
            else
            {
                z = value;
            }
        }

        public static GD operator +(GD a, GD b)
        {
            return new GD(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static GD operator -(GD a, GD b)
        {
            return new GD(a.x - b.x, a.y - b.y, a.z - b.z);
        }
    }
}
