/*
 * Tracks the player inside a polygon region arranged around a radial focal point, and records the
 * angles that other code can read to hold the player there. Each update marks the dynamic bodies
 * inside both the polygon and the inversion radius. It then tests the player, or a test point
 * shifted by the triggers, against IsInsideRegion. On the first update that includes the player,
 * it captures InitialOffsetAngle from the player's AverageVector and the focal direction and
 * zeroes RotatedOffsetAngle; later updates let the triggers turn RotatedOffsetAngle.
 * previouslyContainedPlayer and hasTouchedBumpers carry this state between updates and are cleared
 * when the player leaves or time is being backtracked.
 */
using System;
using System.Collections.Generic;
using FarseerPhysics.Common;
using Microsoft.Xna.Framework;
using TheBridge.Input.Enums;
using TheBridge.LevelObjects.Mechanics.Enums;
using TheBridge.LevelObjects.PhysicalObjects;
using TheBridge.Levels;
using TheBridge.GameElements;
using TheBridge.Mathematics;
using FarseerPhysics.Dynamics;
using TheBridge.Clock;

namespace TheBridge.LevelObjects.Gravity
{
    class PlayerRetentionRegion : PolygonRegion
    {
        /// <summary>
        /// When this list is set, the player counts as inside only if the player's first fixture
        /// does not ignore the first fixture of the list's first body.
        /// </summary>
        private readonly List<PhysicalBody> activeList;
        /// <summary>
        /// True from the update that first includes the player until the player leaves; while it is
        /// true, InitialOffsetAngle is not captured again.
        /// </summary>
        private bool previouslyContainedPlayer;
        public Vector2 RadialFocalPoint;
        /// <summary>
        /// Squared so that distance checks against the focal point can use LengthSquared.
        /// </summary>
        public float InversionRadiusSquared;

        public float InitialOffsetAngle = 0;
        public float RotatedOffsetAngle = 0;
        
        public bool HasSnapped;
        public float MaxAllowableAngle;

        public bool DisableShadowBasedInRegionDetection = false;

        public bool disableOverride = false;
        /// <summary>
        /// Set when a trigger is pressed inside the inversion radius; while it is set, trigger
        /// rotation and angle capture pause until the player lines up with the focal direction
        /// again.
        /// </summary>
        private bool hasTouchedBumpers = false;

        // restrict movement into PRR, but allow object to exit the PRR; this only affects moving inside and out
        public bool OnlyApplyOnOutside = false;
        public bool OnlyEnableWhenPlayerWalkingOrIdle = false;

        /// <summary>
        /// Whether the PRR is enabled; if not, then it doesn't retain
        /// the player.
        /// </summary>
        public bool IsEnabled = false;

        public PlayerRetentionRegion(Level level, Vertices regionShape, Vector2 center, Vector2 radialFocalPoint, 
            float inversionRadius, float maxAllowableAngle) 
            : base(level, 1, regionShape, center, true)
        {
            this.RadialFocalPoint = radialFocalPoint;
            InversionRadiusSquared = inversionRadius * inversionRadius;
            this.previouslyContainedPlayer = false;
            this.HasSnapped = false;
            this.MaxAllowableAngle = Math.Min(MathHelper.TwoPi * 0.95f / 2f, Math.Abs(maxAllowableAngle));
            this.MaxAllowableAngle = Math.Max(99f, this.MaxAllowableAngle);

            this.disableOverride = false;

            this.hasTouchedBumpers = false;

            this.OnlyApplyOnOutside = false;
            this.OnlyEnableWhenPlayerWalkingOrIdle = false;
        }

        public PlayerRetentionRegion(Level level, Vertices regionShape, Vector2 center, Vector2 radialFocalPoint,
            float inversionRadius, float maxAllowableAngle, bool ignoreOverride) 
            : this(level, regionShape, center, radialFocalPoint, inversionRadius, maxAllowableAngle)
        {
            // ignoreOverride stores a very large angle limit and sets disableOverride, which turns
            // off trigger rotation and bumper handling in Update.
            if(ignoreOverride)
                this.MaxAllowableAngle = 10000000;
            else
                this.MaxAllowableAngle = Math.Min(MathHelper.TwoPi * 0.95f / 2f, Math.Abs(maxAllowableAngle));

            this.disableOverride = ignoreOverride;
            this.MaxAllowableAngle = Math.Max(99f, this.MaxAllowableAngle);
        }

        public PlayerRetentionRegion(Level level, Vertices regionShape, Vector2 center, Vector2 radialFocalPoint,
            float inversionRadius, float maxAllowableAngle, List<PhysicalBody> activeList, bool ignoreOverride) 
            : this(level, regionShape, center, radialFocalPoint, inversionRadius, maxAllowableAngle, ignoreOverride)
        {
            this.activeList = activeList;
        }

        /// <summary>
        /// Reset re-enables the region; since IsEnabled starts false, IsInsideRegion rejects every
        /// point until Reset runs or the public field is set.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            this.hasTouchedBumpers = false;
            this.IsEnabled = true;
        }

        /// <summary>
        /// Using the current radial offset rather than the initial offset
        /// </summary>
        public void ResetInitialOffset()
        {
            // Clearing the flag makes the next update that includes the player recapture
            // InitialOffsetAngle from the current AverageVector and zero RotatedOffsetAngle and
            // HasSnapped, as long as hasTouchedBumpers is clear.
            this.previouslyContainedPlayer = false;
        }

        public override bool IsInsideRegion(ref Vector2 worldPoint)
        {
            if (!this.IsEnabled)
                return false;

            // With this gating on, a player who is not yet contained and is in any other state is
            // rejected; once contained, later state changes do not reject them here. The check
            // reads the player's state for every point, including other bodies' positions.
            if (this.OnlyEnableWhenPlayerWalkingOrIdle 
                && !this.previouslyContainedPlayer
                && GameWorld.player.state != PlayerState.Idle 
                && GameWorld.player.state != PlayerState.Walking 
                && GameWorld.player.state != PlayerState.Trudging)
                return false;

            // With OnlyApplyOnOutside set, points within the inversion radius count as outside;
            // otherwise the base polygon test decides.
            return !(this.OnlyApplyOnOutside &&
                ((worldPoint - RadialFocalPoint).LengthSquared() <= InversionRadiusSquared)) && 
                base.IsInsideRegion(ref worldPoint);
        }

        public override void Update()
        {
            base.Update();
            // The loop is the body of this if, and it only ever sets IsInInsidePartOfPRR to true;
            // nothing here clears it.
            if(!DisableShadowBasedInRegionDetection)
            for (int i = 0; i < level.DynamicBodies.Count; i++)
            {
                DynamicBody bd = level.DynamicBodies[i];
                Vector2 pos = bd.body.Position;
                if ((pos - this.RadialFocalPoint).LengthSquared() < this.InversionRadiusSquared)
                    if (this.IsInsideRegion(ref pos))
                        bd.IsInInsidePartOfPRR = true;
            }

            // While time is being backtracked, the player is not tracked and is treated as having
            // left.
            if (!TimeBacktracker.IsActive())
            {
                if (GameWorld.player != null && GameWorld.player.body != null)
                {
                    Vector2 testLoc = GameWorld.player.body.Position;
                    Vector2 playerRadialVect = GameWorld.player.body.Position - RadialFocalPoint;
                    bool playerIsOutsideOfInnerRegion = playerRadialVect.LengthSquared() >= InversionRadiusSquared;
                    // Right trigger minus left trigger, so the value is negative when the left
                    // trigger is pressed harder.
                    float ppp = GameWorld.controller.Contains(ActionType.RightTrigger) - GameWorld.controller.Contains(ActionType.LeftTrigger);
                    // Inside the inversion radius and not falling, a difference beyond 0.3 either
                    // way tests a side point instead of the body position: right 0.8 and left 0
                    // give 0.8, so the right test point is used.
                    if (!playerIsOutsideOfInnerRegion && GameWorld.player.state != PlayerState.Falling)
                    {
                        if (ppp < -0.3f)
                            testLoc = GameWorld.player.GetLeftPRRTestPoint();
                        else if (ppp > 0.3f)
                            testLoc = GameWorld.player.GetRightPRRTestPoint();
                    }
                    if (IsInsideRegion(ref testLoc))
                    {
                        bool shouldIncludePlayer = true;
                        // An empty list, a first body with no fixtures, a player body with no
                        // fixtures or an ignored fixture pair each exclude the player.
                        if (this.activeList != null)
                        {
                            shouldIncludePlayer = false;
                            if (this.activeList.Count > 0)
                                if (this.activeList[0].body.FixtureList.Count > 0)
                                    if (GameWorld.player.body.FixtureList.Count > 0 &&
                                        !GameWorld.player.body.FixtureList[0].CollisionFilter.IsFixtureIgnored(activeList[0].body.FixtureList[0]))
                                    shouldIncludePlayer = true;
                        }
                        if (!shouldIncludePlayer)
                        {
                            this.previouslyContainedPlayer = false;
                        }
                        else
                        {
                            // Set on every update that includes the player, even while the bumper
                            // flag is set.
                            GameWorld.player.retainingRegion = this;
                            if (!hasTouchedBumpers)
                            {
                                // Each trigger turns RotatedOffsetAngle by 0.005 times its value
                                // per update, the left one adding and the right one subtracting; a
                                // value of 1 held for 60 updates gives 0.3.
                                if (GameWorld.controller != null && GameWorld.player.body != null && !disableOverride &&
                                    GameWorld.player.CanMove() && GameWorld.player.body.gravityPlane != GravityPlane.Null)
                                {
                                    if (0 != GameWorld.controller.Contains(ActionType.LeftTrigger))
                                        this.RotatedOffsetAngle += 0.005f *
                                            Math.Abs(GameWorld.controller.Contains(ActionType.LeftTrigger));
                                    if (0 != GameWorld.controller.Contains(ActionType.RightTrigger))
                                        this.RotatedOffsetAngle -= 0.005f *
                                            Math.Abs(GameWorld.controller.Contains(ActionType.RightTrigger));
                                }
                                // Runs once per entry and after the rotation step above, so any
                                // rotation added on that first update is overwritten by the reset
                                // to 0.
                                if (!this.previouslyContainedPlayer)
                                {
                                    this.previouslyContainedPlayer = true;
                                    Vector2 r = this.RadialFocalPoint - GameWorld.player.body.Position;
                                    Vector2 e = GameWorld.player.AverageVector;
                                    // Signed angle between the focal-point direction and the
                                    // player's AverageVector: acos of the normalised dot product
                                    // (kept within -1..1, which rounding leaves when the two line
                                    // up) for size, sign of the 2D cross product for direction. A
                                    // zero length vector makes this NaN.
                                    this.InitialOffsetAngle = (float)
                                        Math.Acos(MathHelper.Clamp((r.X*e.X + r.Y*e.Y)/(r.Length()*e.Length()), -1f, 1f))*
                                        Math.Sign((r.X*e.Y) - (r.Y*e.X));
                                    this.RotatedOffsetAngle = 0;
                                    this.HasSnapped = false;
                                }
                            }
                        }
                    }
                    else
                    {
                        this.previouslyContainedPlayer = false;
                    }
                }
            }
            else
                previouslyContainedPlayer = false;

            // Leaving the region, or being excluded by activeList, also clears the bumper flag so
            // the next entry starts fresh.
            if (!previouslyContainedPlayer)
            {
                hasTouchedBumpers = false;
                return;
            }
            if (!disableOverride)
            {
                if (!hasTouchedBumpers)
                {
                    // Pressing either trigger inside the inversion radius sets the flag; this
                    // update's rotation has already been applied above, but later updates skip it.
                    if ((GameWorld.player.body.Position - RadialFocalPoint).LengthSquared() <=
                        InversionRadiusSquared)
                        if (0 != GameWorld.controller.Contains(ActionType.LeftTrigger) ||
                            0 != GameWorld.controller.Contains(ActionType.RightTrigger))
                        {
                            hasTouchedBumpers = true;
                            return;
                        }
                }
                else
                {
                    // With both triggers released, the flag clears once AverageVector lies within
                    // 0.2 radians of pointing along or against the focal direction; for example,
                    // an angle of 3.0 qualifies because it exceeds π − 0.2, about 2.94.
                    if (0 == GameWorld.controller.Contains(ActionType.LeftTrigger) &&
                        0 == GameWorld.controller.Contains(ActionType.RightTrigger))
                    {
                        Vector2 r = RadialFocalPoint - GameWorld.player.body.Position;
                        Vector2 e = GameWorld.player.AverageVector;
                        float theta = (float)Math.Acos((r.X * e.X + r.Y * e.Y) / (r.Length() * e.Length())) *
                            Math.Sign((r.X * e.Y) - (r.Y * e.X));
                        if (Math.Abs(theta) <= 0.2f || Math.Abs(theta) >= (Math.PI - 0.2f))
                        {
                            hasTouchedBumpers = false;
                        }
                    }
                }
            }
        }
    }
}
