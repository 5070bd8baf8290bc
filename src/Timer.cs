/*
 * Accumulates elapsed game time in milliseconds, seconds or ticks and reports when it reaches a
 * trigger value. increment adds one frame's elapsed time, and reset restarts the count.
 */
using Microsoft.Xna.Framework;

namespace Kumquat
{
    class Timer
    {
        public static int MILLISECONDS=0;
        public static int SECONDS=1;
        public static int TICKS=2;

        public float triggerTime;
        private float counter;
        public int type;

        public Timer()
        {
        }

        public Timer(float trigger, int type)
        {
            this.triggerTime = trigger;
            this.counter = 0;
            this.type = type;
        }

        public void increment(GameTime t)
        {
            float diff=0;
            // A type other than the three constants adds nothing.
            if (type == MILLISECONDS)
            {
                diff = (float)t.ElapsedGameTime.TotalMilliseconds;
            }
            else if (type == SECONDS)
            {
                diff = (float)t.ElapsedGameTime.TotalSeconds;
            }
            else if (type == TICKS)
            {
                diff = t.ElapsedGameTime.Ticks;
            }
            counter += diff;
        }

        public float getCurrentTime()
        {
            return counter;
        }

        public bool hasTriggered()
        {
            // With a 500 millisecond trigger and 20 ms frames, this becomes true on the 25th
            // increment and stays true until reset.
            return this.counter >= this.triggerTime;
        }

        public void reset()
        {
            counter = 0;
        }
    }
}
