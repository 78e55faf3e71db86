/*
 * Shakes the camera for a fixed span after Launch. Each Update draws random position and rotation
 * offsets within ±100 pixels and ±0.0942 rad and scales them by a smoothstep of the remaining
 * time, so the shake fades to nothing. Afterwards the offsets are reset to zero. A launchTime of
 * long.MaxValue means idle, and Initiallize must run first to create the random source.
 */
using System;
using Microsoft.Xna.Framework;
using TheBridge.Clock;

namespace TheBridge.Cameras
{
    internal static class CameraShaker
    {
        private const long ShakeTime = 4 * 10000000;
        private const float MaxPositionDisplacement = 100; // In pixels
        private const float MaxRotationDisplacement = 0.094247779f; // In radians
        public static Vector2 PositionDisplacement;
        public static float RotationDisplacement;
        public static long launchTime;
        private static Random random;

        public static void Initiallize()
        {
            random = new Random();
            ResetValues();
        }

        public static void ResetValues()
        {
            PositionDisplacement = Vector2.Zero;
            RotationDisplacement = 0;
            launchTime = long.MaxValue;
        }

        public static void Launch()
        {
            launchTime = GameClock.Now;
        }

        public static float Normallize(float value)
        {
            if (GameClock.Now < launchTime) return 0;
 
            // Remaining fraction of the shake, eased by SmoothStep; halfway through it is 0.5,
            // halving the offset.
            return Math.Max(0, value * MathHelper.SmoothStep(0, 1, MathHelper.Clamp((ShakeTime - (GameClock.Now - launchTime)) / ((float)(4 * 10000000)), 0, 1)));       
        }

        public static void Update()
        {
            // The idle check returns before launchTime + ShakeTime is formed, a sum that would
            // overflow with long.MaxValue.
            if (GameClock.Now < launchTime) return;

            if (GameClock.Now >= launchTime + ShakeTime)
            {
                ResetValues();
                return;
            }

            PositionDisplacement.X = Normallize((float)(random.NextDouble() * 2 * MaxPositionDisplacement - MaxPositionDisplacement));
            PositionDisplacement.Y = Normallize((float)(random.NextDouble() * 2 * MaxPositionDisplacement - MaxPositionDisplacement));
            RotationDisplacement = Normallize((float)(random.NextDouble() * 2 * MaxRotationDisplacement - MaxRotationDisplacement));
        }
    }
}
