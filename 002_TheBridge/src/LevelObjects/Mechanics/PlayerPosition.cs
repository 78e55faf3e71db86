/*
 * Holds a player's pose (position, rotation, facing, inversion, draw depth, death side), and
 * Update pulls its layer depth just below any close dynamic body that already has a lower depth.
 */
using Microsoft.Xna.Framework;
using TheBridge.Levels;

namespace TheBridge.LevelObjects.Mechanics
{
    class PlayerPosition
    {
        /// <summary>
        /// Squared radius, so nearby bodies are those within 100 units, compared without a square
        /// root.
        /// </summary>
        private const float SqDistanceToDoLayerDepthPush = 10000;


        public Vector2 Position;

        public float Rotation = 0;

        public bool FacingRight = true;

        public bool Inverted = false;

        public float LayerDepth = 0;

        public bool DeadFromRight = false;

        public PlayerPosition(Vector2 position, float rotation, bool facingRight, float layerDepth, bool deadFromRight, bool inverted)
        {
            Position = position;
            Rotation = rotation;
            FacingRight = facingRight;
            LayerDepth = layerDepth;
            DeadFromRight = deadFromRight;
            Inverted = inverted;
        }

        /// <summary>
        /// LayerDepth only ever decreases, so after the loop it sits 0.0001 below the lowest-depth
        /// nearby body, or stays unchanged.
        /// </summary>
        public void Update(Level level)
        {
            for (int i = 0; i < level.DynamicBodies.Count; i++)
            {
                var obj = level.DynamicBodies[i];

                if (obj.LayerDepth < LayerDepth)
                {
                    // A body 50 units away gives 2500 < 10000, so it counts as near.
                    if ((obj.body.Position - Position).LengthSquared() < SqDistanceToDoLayerDepthPush)
                    {
                        //give pirate depth few decimals smaller than the object.
                        LayerDepth = obj.LayerDepth - 0.0001f;
                    }
                }
            }
        }
    }
}
