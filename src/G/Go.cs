namespace G
{
    /// <summary>The logic of one triggered achievement: its id and the value it was reached at.</summary>
    public class Go
    {
        private readonly int id;

        private readonly int value;

        public Go(int id, int value)
        {
            this.id = id;
            this.value = value;
        }

        public int a()
        {
            return id;
        }

        public int c()
        {
            return value;
        }
    }
}
