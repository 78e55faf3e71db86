/*
 * Holds a snapshot of a body's position, rotation, depth, facing, gravity side, animation frame
 * and player state as one value type, so each copy is independent.
 */
using TheBridge.LevelObjects.Mechanics.Enums;
using Microsoft.Xna.Framework;

namespace TheBridge.LevelObjects.PhysicalObjects
{
    struct BodyState
    {
        public int DrawFrame;
        public bool FacingRight;
        public bool Inverted;
        public float LayerDepth;
        public Vector2 Position;
        public float Rotation;
        public float ContactAngle;
        public PlayerState State;

        /// <summary>
        /// Short form for a body at rest: Idle state, draw frame 0, contact angle 0 and facing
        /// right.
        /// </summary>
        public BodyState(Vector2 position, float rotation, float layerDepth, bool inverted)
            : this(position, rotation, layerDepth, inverted, PlayerState.Idle, 0, 0f, true)
        {

        }

        public BodyState(Vector2 position, float rotation, float layerDepth, bool inverted, PlayerState state, int drawFrame, float contactAngle, bool facingRight)
        {
            Position = position;
            Rotation = rotation;
            LayerDepth = layerDepth;
            Inverted = inverted;
            State = state;
            DrawFrame = drawFrame;
            ContactAngle = contactAngle;
            FacingRight = facingRight;
        }
    }
}
