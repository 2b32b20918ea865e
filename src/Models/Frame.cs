/*
 * Turns elapsed time into a frame index by walking a list of per-frame delays, one per image
 * counted from Start. The four-argument constructor gives every frame the same delay, TotalDelay
 * sums the list once and caches it, and Empty is a shared instance with no frames.
 */
using Shared.Enums;

namespace Game.Models
{
    public sealed record Frame
    {
        private int _start;
        public int Start
        {
            get { return _start; }
            init { _start = value; }
        }

        private int _count;
        public int Count
        {
            get { return _count; }
            init { _count = value; }
        }

        private int _offSet;
        public int OffSet
        {
            get { return _offSet; }
            init { _offSet = value; }
        }

        private TimeSpan _delay;
        public TimeSpan Delay
        {
            get { return _delay; }
            init { _delay = value; }
        }

        private bool _reversed;
        public bool Reversed
        {
            get { return _reversed; }
            init { _reversed = value; }
        }

        private bool _fixedSpeed;
        public bool FixedSpeed
        {
            get { return _fixedSpeed; }
            init { _fixedSpeed = value; }
        }

        private TimeSpan[] _delays;
        public TimeSpan[] Delays
        {
            get { return _delays; }
            init { _delays = value; }
        }

        private bool _blend;
        public bool Blend
        {
            get { return _blend; }
            set { _blend = value; }
        }

        /// <summary>
        /// Count is still 0 when the parameterless constructor runs, so Delays is empty and
        /// TotalDelay is zero.
        /// </summary>
        public static readonly Frame Empty = new Frame();

        public TimeSpan TotalDelay
        {
            get
            {
                // Calculated on the first read and cached, so later edits to the Delays elements
                // are not reflected.
                _totalDelay ??= Delays.Aggregate(TimeSpan.Zero, (current, delay) => current + delay);
                return _totalDelay.Value;
            }
        }

        public Frame()
        {
            Delays = new TimeSpan[Count];
        }

        public Frame(int start, int count, int offSet, TimeSpan delay)
        {
            Start = start;
            Count = count;
            OffSet = offSet;
            Delay = delay;
            Delays = new TimeSpan[Count];

            // For example, count 4 and 100 ms give four 100 ms delays and a TotalDelay of 400 ms.
            for (int i = 0; i < Delays.Length; i++)
                Delays[i] = Delay;
        }

        /// <summary>
        /// Subtracts the delays in turn and returns the frame that takes elapsed below zero. With
        /// three 100 ms delays, 250 ms leaves 150, then 50, then -50, and returns 2. Past the
        /// total, forward play holds the last index, while reversed play counts down from the last
        /// index and holds 0.
        /// </summary>
        public int GetFrame(TimeSpan elapsed)
        {
            if (Reversed)
            {
                for (int i = Delays.Length - 1; i >= 0; i--)
                {
                    elapsed -= Delays[i];

                    if (elapsed < TimeSpan.Zero) return i;
                }
                return 0;
            }

            for (int i = 0; i < Delays.Length; i++)
            {
                elapsed -= Delays[i];

                if (elapsed < TimeSpan.Zero) return i;
            }

            return Delays.Length - 1;
        }

        private TimeSpan? _totalDelay;
    }
}
