/*
 * Holds a snapshot of a body's position, rotation and velocities, stamped with
 * GameClock.BacktrackNow and linked into a newest-first stack through Next. Reset fills and stamps
 * a reused node, and Equals decides whether a new node is needed.
 */
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using System;
namespace TheBridge.Clock
{
    class GenericDBCommonState
    {
        public float AngularVelocity;
        public Vector2 LinearVelocity;
        public GenericDBCommonState Next;
        public Vector2 Position;
        public float Rotation;
        public long TimeStamp;

        public void Reset(Vector2 position, float rotation, Vector2 linearVelocity, float angularVelocity)
        {
            TimeStamp = GameClock.BacktrackNow;
            Position = position;
            Rotation = rotation;
            LinearVelocity = linearVelocity;
            AngularVelocity = angularVelocity;
        }

        /// <summary>
        /// The tolerances are 2 on each position axis, 0.01 in rotation, 60 on each velocity axis
        /// and 0.2 in angular velocity. The last clause makes a body that has just stopped count as
        /// different from a moving record: a stored velocity of (5,0) against a body velocity of
        /// zero fails.
        /// </summary>
        public bool Equals(Body body)
        {
            return Math.Abs(Position.X - body.Position.X) < 2 &&
                Math.Abs(Position.Y - body.Position.Y) < 2 &&
                Math.Abs(Rotation - body.Rotation) < 0.01f &&
                Math.Abs(LinearVelocity.X - body.LinearVelocity.X) < 60 &&
                Math.Abs(LinearVelocity.Y - body.LinearVelocity.Y) < 60 &&
                Math.Abs(AngularVelocity - body.AngularVelocity) < 0.2f &&
                (!body.LinearVelocity.Equals(Vector2.Zero) || 
                LinearVelocity.Equals(Vector2.Zero));
        }
    }
}
