/*
 * Holds one recorded block smash as a node of a singly linked list, stamped with the backtrack
 * clock when it is filled.
 */
using TheBridge.LevelObjects.Platforms.Standard;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace TheBridge.Clock
{
    internal class BlockDustBacktrackState
    {
        public Vector2 BodyPosition;
        public BlockDustBacktrackState Next;
        public Vector2 Normal;
        public Vector2 Position;
        public float SmashForce;
        public long TimeStamp;

        /// <summary>
        /// Refills a pooled node in place; TimeStamp comes from GameClock.BacktrackNow at the call,
        /// not from a parameter.
        /// </summary>
        public void Reset(Vector2 position, Vector2 bodyPosition, Vector2 normal, float smashForce)
        {
            TimeStamp = GameClock.BacktrackNow;
            Position = position;
            BodyPosition = bodyPosition;
            Normal = normal;
            SmashForce = smashForce;
        }
    }
}
