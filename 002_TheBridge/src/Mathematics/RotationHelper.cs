using System;
using Microsoft.Xna.Framework;
using TheBridge.GameElements;

namespace TheBridge.Mathematics
{
    /// <summary>
    /// Angle and direction conversions. An angle is atan2(y, x) + pi, in (0, 2pi]: the camera's
    /// upright (-1, 0) is 0 and screen-down gravity (0, 1) is 3pi/2. AngleToVector2 is its inverse.
    /// </summary>
    internal static class RotationHelper
    {
        private const float DownAngle = 3 * MathHelper.PiOver2;

        public static float Vector2ToAngle(float x, float y)
        {
            return (float)Math.Atan2(y, x) + MathHelper.Pi;
        }

        public static Vector2 AngleToVector2(float angle)
        {
            return new Vector2(-(float)Math.Cos(angle), -(float)Math.Sin(angle));
        }

        /// <summary>
        /// The unsigned smallest angle between two directions, 0 to pi.
        /// </summary>
        public static float AngleDifference(Vector2 a, Vector2 b)
        {
            return AngleDifference(Vector2ToAngle(a.X, a.Y), Vector2ToAngle(b.X, b.Y));
        }

        public static float AngleDifference(float a, float b)
        {
            float difference = Math.Abs(a - b) % MathHelper.TwoPi;
            return difference > MathHelper.Pi ? MathHelper.TwoPi - difference : difference;
        }

        public static Vector2 GetOrthogonal(ref Vector2 v)
        {
            return new Vector2(-v.Y, v.X);
        }

        /// <summary>
        /// True when the point lies to the right of the center for someone whose feet point along
        /// downDirection.
        /// </summary>
        public static bool IsOnRight(Vector2 point, Vector2 center, Vector2 downDirection)
        {
            return Vector2.Dot(point - center, new Vector2(downDirection.Y, -downDirection.X)) > 0;
        }

        /// <summary>
        /// Points the gravity of the player's plane in the player's level along direction, keeping
        /// its strength.
        /// </summary>
        public static void ForceGravity(Vector2 direction)
        {
            if (GameWorld.player == null || GameWorld.player.level == null || GameWorld.player.level.physicsSimulator == null)
                return;
            Vector2[] gravity = GameWorld.player.level.physicsSimulator.Gravity;
            int plane = GameWorld.player.body != null ? (int)GameWorld.player.body.gravityPlane : 0;
            float strength = gravity[plane].Length();
            direction.Normalize();
            gravity[plane] = direction * (strength > 0 ? strength : 500f);
        }

        public static void ForceGravityDown()
        {
            ForceGravityDown(1f);
        }

        /// <summary>
        /// Turns gravity the given fraction of the way toward straight down.
        /// </summary>
        public static void ForceGravityDown(float amount)
        {
            if (GameWorld.player == null || GameWorld.player.level == null || GameWorld.player.level.physicsSimulator == null)
                return;
            Vector2 current = GameWorld.player.level.physicsSimulator.Gravity[GameWorld.player.body != null ? (int)GameWorld.player.body.gravityPlane : 0];
            float angle = Vector2ToAngle(current.X, current.Y);
            // The angle is taken within half a turn of straight down, so the turn is the short way.
            if (angle < DownAngle - MathHelper.Pi) angle += MathHelper.TwoPi;
            ForceGravity(AngleToVector2(MathHelper.Lerp(angle, DownAngle, MathHelper.Clamp(amount, 0f, 1f))));
        }
    }
}
