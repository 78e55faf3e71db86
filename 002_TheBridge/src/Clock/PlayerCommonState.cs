/*
 * Snapshot of a player's physics body state, stamped with the backtrack clock, that can be chained
 * to other snapshots through Next and compared against a live player within tolerances.
 */
using System;
using Microsoft.Xna.Framework;
using TheBridge.LevelObjects.Mechanics;

namespace TheBridge.Clock
{
    internal class PlayerCommonState
    {
        public float AngularVelocity;
        public Vector2 LinearVelocity;
        public PlayerCommonState Next;
        public Vector2 Position;
        public float Rotation;
        public long TimeStamp;

        /// <summary>
        /// Overwrites every field except Next, so a snapshot can be refilled in place without
        /// breaking the chain it sits in. The timestamp comes from GameClock.BacktrackNow, not from
        /// an argument.
        /// </summary>
        public void Reset(Vector2 position, float rotation, Vector2 linearVelocity, float angularVelocity)
        {
            TimeStamp = GameClock.BacktrackNow;
            Position = position;
            Rotation = rotation;
            LinearVelocity = linearVelocity;
            AngularVelocity = angularVelocity;
        }

        /// <summary>
        /// Matches within tolerances instead of exactly: position within 2 units per axis, rotation
        /// within 0.01, linear velocity within 60 per axis and angular velocity within 0.2. The
        /// last clause still fails a match when the live body is exactly at rest and the snapshot
        /// was moving, e.g. snapshot velocity (30, 0) against a stopped player.
        /// </summary>
        public bool Equals(Player player)
        {
            return Math.Abs(Position.X - player.body.Position.X) < 2 &&
                   Math.Abs(Position.Y - player.body.Position.Y) < 2 &&
                   Math.Abs(Rotation - player.body.Rotation) < .01f &&
                   (Math.Abs(LinearVelocity.X - player.body.LinearVelocity.X) < 60) &&
                   (Math.Abs(LinearVelocity.Y - player.body.LinearVelocity.Y) < 60) &&
                   Math.Abs(AngularVelocity - player.body.AngularVelocity) < .2f &&
                   !(player.body.LinearVelocity.Equals(Vector2.Zero) && !LinearVelocity.Equals(Vector2.Zero));
        }
    }
}
