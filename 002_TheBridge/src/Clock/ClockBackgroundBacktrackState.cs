/*
 * Snapshot node of a clock background's remaining tick count and next tick time, stamped with the
 * backtrack clock.
 */
using TheBridge.LevelObjects.SceneryObjects;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace TheBridge.Clock
{
    internal class ClockBackgroundBacktrackState
    {
        public int ClockTicksRemaining;
        public ClockBackgroundBacktrackState Next;
        public long NextClockTick;
        public long TimeStamp;

        public void Reset(int clockTicksRemaining, long nextClockTick)
        {
            TimeStamp = GameClock.BacktrackNow;
            ClockTicksRemaining = clockTicksRemaining;
            NextClockTick = nextClockTick;
        }

        /// <summary>
        /// True only when both counters equal the background's fields exactly;
        /// ClockBackgroundBacktrackStateManager.Push uses this to skip an unchanged state.
        /// </summary>
        public bool Equals(ClockBackground clockBackground)
        {
            return ClockTicksRemaining == clockBackground.clockTicksRemaining && NextClockTick == clockBackground.nextClockTick;
        }
    }
}
