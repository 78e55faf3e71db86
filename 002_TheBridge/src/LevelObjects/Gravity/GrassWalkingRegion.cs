using FarseerPhysics.Common;
using Microsoft.Xna.Framework;
using TheBridge.LevelObjects.Mechanics;
using TheBridge.LevelObjects.PhysicalObjects;
using TheBridge.LevelObjects.Platforms.Death;
using TheBridge.Levels;

namespace TheBridge.LevelObjects.Gravity
{
    /// <summary>
    /// Grass ground: the player and death balls inside walk and roll with grass sounds. The player
    /// clears its flag every frame itself; a death ball's flag follows the region.
    /// </summary>
    class GrassWalkingRegion : PolygonRegion
    {
        public GrassWalkingRegion(Level level, Vertices vertices, Vector2 center)
            : base(level, 0f, vertices, center, false)
        {
        }

        public override void Update()
        {
            for (int i = 0; i < level.DynamicBodies.Count; i++)
            {
                DynamicBody body = level.DynamicBodies[i];
                if (body.body == null)
                    continue;
                Vector2 position = body.body.Position;
                bool inside = IsInsideRegion(ref position);
                if (inside && body is Player)
                    ((Player)body).IsOnGrass = true;
                else if (body is DeathBall)
                    ((DeathBall)body).IsInGrass = inside;
            }
        }
    }
}
