/*
 * Applies a drag force, on each update, to the non-player dynamic bodies and chain links that lie
 * inside a polygon region. The force opposes each body's velocity and scales with its mass and a
 * multiplier. It can also be weighted by how closely the velocity follows an expected movement
 * direction. Free bodies are slowed only above an activation speed, and keys are skipped unless
 * allowed, while chain links are slowed at any speed. The shorter constructors fill in defaults
 * and all lead to the full constructor.
 */
using FarseerPhysics.Common;
using Microsoft.Xna.Framework;
using TheBridge.LevelObjects.Mechanics;
using TheBridge.LevelObjects.PhysicalObjects;
using TheBridge.Mathematics;
using TheBridge.Levels;

namespace TheBridge.LevelObjects.Gravity
{
    class NonPlayerSlowDownRegion : PolygonRegion
    {
        /// <summary>
        /// Stored squared so Update can compare it with LengthSquared without taking a square root.
        /// </summary>
        private readonly float activationSpeedSquared;
        private readonly bool allowKey;
        private readonly bool dontApplyNegativeYForce;
        private readonly float magnitudeMultiplier;
        private Vector2 expectedMovementDirection;

        /// <summary>
        /// Defaults used through this chain are a multiplier of 5, keys excluded and negative Y
        /// force kept.
        /// </summary>
        public NonPlayerSlowDownRegion(Level level, Vertices vertices, Vector2 center, float activationSpeed, 
            Vector2 expectedMovementDirection)
            : this(level, vertices, center, activationSpeed, expectedMovementDirection, 5)
        { }
        public NonPlayerSlowDownRegion(Level level, Vertices vertices, Vector2 center, float activationSpeed,
            Vector2 expectedMovementDirection, float magnitudeMultiplier)
            : this(level, vertices, center, activationSpeed, expectedMovementDirection, magnitudeMultiplier, false)
        { }
        public NonPlayerSlowDownRegion(Level level, Vertices vertices, Vector2 center, float activationSpeed,
            Vector2 expectedMovementDirection, float magnitudeMultiplier, bool allowKey)
            : this(level, vertices, center, activationSpeed, expectedMovementDirection, magnitudeMultiplier,
            allowKey, false)
        { }
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="dontApplyNegativeYForce">False becomes antigravity.</param>
        public NonPlayerSlowDownRegion(Level level, Vertices vertices, Vector2 center,
            float activationSpeed, Vector2 expectedMovementDirection, float magnitudeMultiplier, bool allowKey,
            bool dontApplyNegativeYForce) 
            : base(level, 1, vertices, center, true)
        {
            // Squaring here means an activation speed of 3 is stored as 9 and matched against the
            // squared velocity length.
            this.activationSpeedSquared = activationSpeed * activationSpeed;
            this.magnitudeMultiplier = magnitudeMultiplier;
            this.expectedMovementDirection = expectedMovementDirection;
            this.allowKey = allowKey;
            this.dontApplyNegativeYForce = dontApplyNegativeYForce;
        }
        public NonPlayerSlowDownRegion(Level level, Vertices vertices, Vector2 center, float activationSpeed) 
            : this(level, vertices, center, activationSpeed, 5)
        { }
        public NonPlayerSlowDownRegion(Level level, Vertices vertices, Vector2 center, float activationSpeed,
            float magnitudeMultiplier)
            : this(level, vertices, center, activationSpeed, magnitudeMultiplier, false)
        { }
        /// <summary>
        /// Overloads without an expected direction pass Vector2.Zero, which makes
        /// GetForceMultiplier return 1, so the drag is equal in every direction.
        /// </summary>
        public NonPlayerSlowDownRegion(Level level, Vertices vertices, Vector2 center, float activationSpeed,
            float magnitudeMultiplier, bool allowKey)
            : this(level, vertices, center, activationSpeed, Vector2.Zero, magnitudeMultiplier, allowKey)
        { }
        /// <summary>
        /// Weights the drag by the angle between velocity and expectedMovementDirection:
        /// decimalValue is 1 at an angle difference of 0 and falls linearly, for example to 0.5 at
        /// π/2, before going through GetFakeLogistic. A zero velocity or a zero direction skips the
        /// weighting and gives 1.
        /// </summary>
        private float GetForceMultiplier(Vector2 velocity)
        {
            if (velocity.Equals(Vector2.Zero) || expectedMovementDirection.Equals(Vector2.Zero))
                return 1;
            
            float decimalValue = (MathHelper.Pi - RotationHelper.AngleDifference(velocity, expectedMovementDirection)) / MathHelper.Pi;
            return MathUtilities.GetFakeLogistic(decimalValue);
        }
        public override void Update()
        {
            base.Update();
            for (int i = 0; i < level.DynamicBodies.Count; i++)
            {
                DynamicBody body = level.DynamicBodies[i];
                // Players are never slowed here; keys are slowed only when allowKey is set.
                if (body is Player || (!allowKey && body is Key))
                    continue;
                if (body.body.LinearVelocity.LengthSquared() > activationSpeedSquared)
                {
                    Vector2 bodyPosition = body.body.Position;
                    if (IsInsideRegion(ref bodyPosition))
                    {
                        // The drag opposes velocity and grows with mass: multiplier 5, mass 2,
                        // velocity (3, 0) and a weight of 1 give a force of (-30, 0).
                        Vector2 forceToApply = -magnitudeMultiplier * body.body.LinearVelocity *
                            body.body.Mass * this.GetForceMultiplier(body.body.LinearVelocity);
                        // With the flag set, only a negative Y component is dropped; positive Y
                        // and all of X stay.
                        if (dontApplyNegativeYForce)
                            if (forceToApply.Y < 0)
                                forceToApply.Y = 0;
                        body.body.ApplyForce(forceToApply);
                    }

                }
            }
            // Chain links get the same drag, with no activation-speed check and no player or key
            // filter on the links themselves.
            for (int i = 0; i < this.level.LevelObjects.Count; i++)
            {
                Chain c = this.level.LevelObjects[i] as Chain;
                if (c != null)
                {
                    // A chain whose connecting body is a Key ends the whole Update, so no chain
                    // after it in LevelObjects is slowed on this update.
                    if (c.connectingBody != null)
                        if(c.connectingBody is Key)
                            return;
                    for (int m = 0; m < c.links.Length; m++)
                    {
                        ChainLink cl = c.links[m];
                        Vector2 pos = cl.Body.Position;
                        if (this.IsInsideRegion(ref pos))
                        {
                            Vector2 forceToApply = -this.magnitudeMultiplier * cl.Body.LinearVelocity *
                                cl.Body.Mass * this.GetForceMultiplier(cl.Body.LinearVelocity);
                            if(dontApplyNegativeYForce)
                                if (forceToApply.Y < 0)
                                    forceToApply.Y = 0;
                            cl.Body.ApplyForce(forceToApply);
                        }
                    }
                }
            }
        }
    }
}
