using System.Collections.Generic;

namespace g
{
    /// <summary>The best-times table of a track: one entry per stored result.</summary>
    public class gT
    {
        public readonly List<gt> Lp = new List<gt>();

        public class gt
        {
            public Score arm = new Score();

            public class Score
            {
                /// <summary>The time in milliseconds.</summary>
                public int arw;
            }
        }
    }
}
