/*
 * Holds a snapshot of the player's body force and torque plus two gravity slots, stamped with
 * GameClock.BacktrackNow and linked newest-first through Next.
 */
using Microsoft.Xna.Framework;
using System;
using TheBridge.LevelObjects.Mechanics;

namespace TheBridge.Clock
{
    class PlayerActiveMovementState
    {
        public Vector2 Force;
        public PlayerActiveMovementState Next;
        public Vector2 NormalGravity;
        public Vector2 OffsetGravity;
        public long TimeStamp;
        public float Torque;

        public void Reset(Vector2 force, float torque, Vector2 normalGravity, Vector2 offsetGravity)
        {
            TimeStamp = GameClock.BacktrackNow;
            Force = force;
            Torque = torque;
            NormalGravity = normalGravity;
            OffsetGravity = offsetGravity;
        }

        /// <summary>
        /// Only gravity slots 0 and 5 are compared, and exactly. A change in force or torque alone
        /// adds no record.
        /// </summary>
        public bool Equals(Player player)
        {
            return NormalGravity.Equals(player.level.physicsSimulator.Gravity[0]) && OffsetGravity.Equals(player.level.physicsSimulator.Gravity[5]);
        }
    }
}
