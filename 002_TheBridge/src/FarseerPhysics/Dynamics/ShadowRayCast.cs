// Replaces part of the physics engine for this game (the rest is in stubs/FarseerPhysics): the
// fields of RaycastCallbackData that name the game's classes, and the hand-over of World.RayCast's
// hits to ShadowDisplay's callbacks. It stays with the game's files because it names them.
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using TheBridge.LevelObjects.Mechanics;
using TheBridge.LevelObjects.PhysicalObjects;

namespace FarseerPhysics.Dynamics
{
    internal partial struct RaycastCallbackData
    {
        public ShadowPoint activeCallbackShadowPoint;
        public DynamicBody activeCallbackBody;
    }

    internal partial class World
    {
        partial void ReportRayCastHit(Fixture fixture, Vector2 point, Vector2 normal, float fraction, ref RaycastCallbackData data, ref float result)
        {
            if (data.raycastCallbackType == 0)
            {
                result = ShadowDisplay.StandardRaycastCallback(fixture, point, normal, fraction, ref data);
            }
            else if (data.raycastCallbackType == 1)
            {
                result = ShadowDisplay.ClosestOppositeDistanceSquaredCallback(fixture, point, ref data);
            }
        }
    }
}
