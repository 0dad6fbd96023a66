using System.Collections.Generic;

namespace c
{
    /// <summary>Keeps the record of the race a racer drives.</summary>
    public class RaceRecorder
    {
        private readonly RaceRecord current = new RaceRecord();

        public RaceRecord a()
        {
            return current;
        }
    }

    /// <summary>A race: its input events, its checkpoint times and its final time (milliseconds).</summary>
    public class RaceRecord
    {
        public readonly InputLog LN = new InputLog();
        public readonly List<int> LL = new List<int>();
        public int Lm;
    }

    /// <summary>Input events (a code and a value) at racer ticks, kept in tick order.</summary>
    public class InputLog
    {
        private readonly List<(int Position, int Code, int Value)> events = new List<(int, int, int)>();

        /// <summary>Adds an event after those of the same or an earlier tick.</summary>
        public void Add(int position, int code, int value)
        {
            int index = events.FindLastIndex(e => e.Position <= position) + 1;
            events.Insert(index, (position, code, value));
        }

        /// <summary>Takes the next event at or before position out of the log; false when there is none.</summary>
        public bool A(int position, out int code, out int value)
        {
            code = 0;
            value = 0;
            if (events.Count == 0 || events[0].Position > position)
            {
                return false;
            }
            code = events[0].Code;
            value = events[0].Value;
            events.RemoveAt(0);
            return true;
        }

        /// <summary>Drops the events before position.</summary>
        public void D(int position)
        {
            events.RemoveAll(e => e.Position < position);
        }
    }
}
