/*
 * Snapshot node of a force and a torque, stamped with the backtrack clock, that can be compared
 * with a physics body.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace TheBridge.Clock
{
    internal class BrokenClockHandUncommonState
    {
        public Vector2 Force;
        public BrokenClockHandUncommonState Next;
        public long TimeStamp;
        public float Torque;

        public void Reset(Vector2 force, float torque)
        {
            TimeStamp = GameClock.BacktrackNow;
            Force = force;
            Torque = torque;
        }

        /// <summary>
        /// Exact match: both the force vector and the torque must equal the body's current values.
        /// </summary>
        public bool Equals(FarseerPhysics.Dynamics.Body body)
        {
            return Force.Equals(body.Force) && Torque == body.Torque;
        }
    }
}
