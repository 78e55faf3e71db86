/*
 * Sends non-player dynamic bodies that enter a polygon region to a fixed target through their
 * positional transitioner. A body triggers only when it is not already transitioning, its velocity
 * angle lies in velocityAngleRange and the gravity of its plane lies in gravityAngleRange.
 * containingBodies remembers the bodies already handled, so one stay inside the region triggers at
 * most once, and a body is removed from it when it is found outside. Nothing happens while time is
 * being backtracked.
 */
using System;
using System.Collections.Generic;
using FarseerPhysics.Common;
using Microsoft.Xna.Framework;
using TheBridge.LevelObjects.PhysicalObjects;
using TheBridge.Levels;
using TheBridge.Mathematics;

namespace TheBridge.LevelObjects.Gravity
{
    class QuickTeleportRegion : PolygonRegion
    {
        private readonly List<DynamicBody> containingBodies;
        private readonly AngleRange gravityAngleRange;
        private readonly float minimumSpeed;
        private readonly AngleRange velocityAngleRange;
        private Vector2 target;

        public QuickTeleportRegion(Level level, Vertices vertices, Vector2 center, Vector2 target, float minimumSpeed,
            AngleRange velocityAngleRange, AngleRange gravityAngleRange) 
            : base(level, 0.5f, vertices, center, true)
        {
            this.target = target;
            this.minimumSpeed = minimumSpeed;
            // This sets only the starting capacity; the list still grows if more bodies are added
            // later.
            this.containingBodies = new List<DynamicBody>(level.DynamicBodies.Count);
            this.velocityAngleRange = velocityAngleRange;
            this.gravityAngleRange = gravityAngleRange;
        }
        public override void Update()
        {
            base.Update();
            if (TheBridge.Clock.TimeBacktracker.IsActive())
                return;
            for (int i = 0; i < this.level.DynamicBodies.Count; i++)
            {
                DynamicBody body = this.level.DynamicBodies[i];
                if (body is Mechanics.Player)
                    continue;
                Vector2 bodyPosition = body.body.Position;
                if (this.IsInsideRegion(ref bodyPosition))
                {
                    // A body moving outside the velocity range is skipped before it is recorded,
                    // so it is checked again on every update while it stays inside.
                    if (body.positionalTransitioner.IsTransitioning || this.containingBodies.Contains(body) ||
                        !this.velocityAngleRange.IsInRange(RotationHelper.Vector2ToAngle(body.body.LinearVelocity.X,
                        body.body.LinearVelocity.Y)))
                    {
                        continue;
                    }
                    if(this.gravityAngleRange.IsInRange(RotationHelper.Vector2ToAngle(level.physicsSimulator.Gravity[(int)
                        body.body.gravityPlane].X, level.physicsSimulator.Gravity[(int)body.body.gravityPlane].Y)))
                    {
                        body.positionalTransitioner.Set(bodyPosition.X, bodyPosition.Y);
                        // The value passed to GoTo is the distance from the body to the region's
                        // Center divided by the larger of minimumSpeed and the observed speed: 4
                        // units, a minimum of 2 and an observed speed of 1 give 2.
                        body.positionalTransitioner.GoTo(this.target.X, this.target.Y,
                            (Center - bodyPosition).Length() / Math.Max(this.minimumSpeed, body.GetObservedSpeed()));
                    }
                    // A body is recorded even when gravity is out of range, so it cannot trigger
                    // until it leaves and enters again.
                    if (!this.containingBodies.Contains(body))
                        this.containingBodies.Add(body);
                }
                else
                {
                    if (this.containingBodies.Contains(body))
                        this.containingBodies.Remove(body);
                }
            }
        }
    }
}
