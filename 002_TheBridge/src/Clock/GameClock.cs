/*
 * Keeps game time in DateTime ticks, read from DateTime.UtcNow. Update must run once per frame.
 * While the clock is unpaused, it adds the real elapsed ticks to Now. It also moves BacktrackNow
 * forward, or backward while TimeBacktracker is active, by those ticks times the backtrack speed,
 * and never lets it fall below zero. Reset zeroes both clocks, keeps the last BacktrackNow in
 * BacktrackTimeAtLastReset, and unpauses.
 */
using System;
using TheBridge.GameElements;

namespace TheBridge.Clock
{
    static class GameClock
    {
        public static long DTNow = DateTime.UtcNow.Ticks;
        static bool paused;
        /// <summary>
        /// Set at type load, so the first Update measures its delta from that moment.
        /// </summary>
        static long lastTime = DateTime.UtcNow.Ticks;
        public static long Now = 0;
        public static long BacktrackNow = 0;
        public static long BacktrackTimeAtLastReset = 0;

        public static void Update()
        {
            DTNow = DateTime.UtcNow.Ticks;

            if (!paused)
            {
                // While a backtrack is active, BacktrackNow runs in reverse. For example, 100000
                // real ticks at speed 1.25 subtract 125000; otherwise the speed is 1 and it
                // advances in step with Now.
                if (TimeBacktracker.IsActive())
                    BacktrackNow -= (long)((DTNow - lastTime) * TimeBacktracker.GetBacktrackSpeed());
                else
                    BacktrackNow += (long)((DTNow - lastTime) * TimeBacktracker.GetBacktrackSpeed());

                Now += DTNow - lastTime;
            }
            if (BacktrackNow < 0)
                BacktrackNow = 0;

            // This runs even while paused, so the time spent paused is never added to the clocks
            // after Unpause.
            lastTime = DTNow;
        }

        public static bool IsPaused()
        {
            return paused;
        }

        public static void Pause()
        {
            paused = true;
        }

        public static void Unpause()
        {
            paused = false;

            GameWorld.audioManager.UnpauseSounds();
        }

        public static void Reset()
        {
            BacktrackTimeAtLastReset = BacktrackNow;
            Now = 0;
            BacktrackNow = 0;

            if (GameWorld.audioManager.reversedAudioManager != null)
                GameWorld.audioManager.reversedAudioManager.Reset();

            Unpause();
        }
    }
}
