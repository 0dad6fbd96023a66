// Stand-in for the racer's physics motion: it moves along the track at a set speed, one tick at a time.
namespace c
{
    public class cJ
    {
        private readonly double ticksPerSecond;
        private readonly double speed;
        private int tick;
        private double position;
        private double previous;

        /// <summary>The record of the race driven.</summary>
        public readonly RaceRecorder qV = new RaceRecorder();

        /// <param name="speed">track units per second</param>
        public cJ(double ticksPerSecond, double speed)
        {
            this.ticksPerSecond = ticksPerSecond;
            this.speed = speed;
        }

        /// <summary>Ticks per second.</summary>
        public double f()
        {
            return ticksPerSecond;
        }

        /// <summary>Ticks driven so far.</summary>
        public int F()
        {
            return tick;
        }

        /// <summary>Track position now.</summary>
        public double k()
        {
            return position;
        }

        /// <summary>Track position one tick before.</summary>
        public double l()
        {
            return previous;
        }

        /// <summary>Puts the racer at a track position (the flag is not used here).</summary>
        public void a(double value, bool b)
        {
            position = value;
            previous = value;
        }

        public void Tick()
        {
            previous = position;
            position += speed / ticksPerSecond;
            tick++;
        }
    }
}
