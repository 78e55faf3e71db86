/*
 * Callback signature for ray casts, receiving the hit fixture, contact point, surface normal and
 * fraction along the ray.
 */
using FarseerPhysics.Dynamics;

namespace FarseerPhysics.Dynamics
{
    internal delegate float RayCastCallback(Fixture fixture, Microsoft.Xna.Framework.Vector2 point,
                                             Microsoft.Xna.Framework.Vector2 normal, float fraction);
}
