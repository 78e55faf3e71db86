/*
 * Models a collectible key as a dynamic physics body that flies into its goal when the player
 * touches it. Each update compares the squared distance between the player's and the key's drawn
 * positions with a fixed radius. On a touch with matching inversion, or any inversion when
 * invertedMatch is set, the key disables its body and drives its position through a cubic
 * transition toward the goal. When that transition ends, the key marks itself picked up and opens
 * the goal lock it claimed at construction. Draw layers several sprites, an aura and motion-blur
 * trails, shrinking and fading them as the key nears the goal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using TheBridge.Audio;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common.Decomposition;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using FarseerPhysics.Common;
using TheBridge;
using TheBridge.GameElements;
using TheBridge.LevelObjects.Mechanics;
using TheBridge.LevelObjects.SceneryObjects;
using TheBridge.Mathematics;
using TheBridge.OverlayPainting;
using TheBridge.Rendering;
using TheBridge.Levels;
using TheBridge.Clock;
using TheBridge.Audio.Enums;
using Microsoft.Xna.Framework.Graphics;

namespace TheBridge.LevelObjects.PhysicalObjects
{
    class Key : DynamicBody
    {
        #region Static Members

        public const float Scale = .85f;
        /// <summary>
        /// Minimum gap between error noises, in the same GameClock units that Draw divides by
        /// 1,000,000 to step animation frames.
        /// </summary>
        private const long TimeBetweenErrorNoises = 35000000;
        /// <summary>
        /// Static, so one error-noise cooldown is shared by every key rather than kept per key.
        /// </summary>
        private static long NextErrorNoisePlayTime;

        #endregion

        #region Instance Members

        public bool DrawBlue;
        public float ExternalTransparencyOverride;
        public bool ForceCloseDistance;
        /// <summary>
        /// Set by Update once the body is disabled and no transition is running; Reset clears it.
        /// </summary>
        public bool HasBeenPickedUp;
        public bool CanBePickedUp;
        public bool UseShadows;
        /// <summary>
        /// When true, touching the key with the wrong inversion plays a throttled error sound
        /// instead of nothing.
        /// </summary>
        public bool AllowPlayErrorNoiseOnIncorrectInversionTouch;
        private readonly bool scaleAsItGoesToDoor;
        public float LastEnabledLayerDepth;
        /// <summary>
        /// When true, the inversion check in Update is skipped, so the player can collect the key
        /// in either inversion.
        /// </summary>
        private readonly bool invertedMatch;
        /// <summary>
        /// Squared distance to the goal, recorded while the body was still enabled; Draw divides by
        /// it to measure flight progress.
        /// </summary>
        private float lastEnabledDSFromGoal;
        /// <summary>
        /// Tracks whether the player was in range last update, so the error noise fires only on
        /// first contact and not every frame.
        /// </summary>
        private bool playerPreviouslyOnKey;
        /// <summary>
        /// Fixed depth the key is drawn at while flying to the goal.
        /// </summary>
        private const float TransitioningLayerDepth = .975f;
        /// <summary>
        /// Stays true after the flight starts, so the saved depth is restored only when the body
        /// becomes enabled again.
        /// </summary>
        private bool previouslyTransitioning;
        public float LayerDepthDrawOffset;
        public float MaximumAuraLayerDepth;
        private readonly Aura aura;
        /// <summary>
        /// Depth to restore after a flight; Update saves it once when the transition starts.
        /// </summary>
        public float layerDepthBeforePickedUp;
        public Player targetPlayer;
        public tVector2 transitionPosition;
        /// <summary>
        /// Fade factor that Update lowers near the door; Draw clamps it to [0, 1] before use.
        /// </summary>
        public float transparency;
        private readonly Goal goal;
        private readonly float initialLayerDepth;
        private readonly Vector2 initialPosition;
        private readonly float initialRotation;
        /// <summary>
        /// The lock on the goal that this key opens once its flight finishes.
        /// </summary>
        private readonly GoalLockAnimation goalLock;
        #endregion

        #region Construction

        public Key(Level level, float layerDepth, Goal goal, Vector2 position, float rotation, GravityPlane gravityPlane, bool inverted)
            : this(level, layerDepth, goal, position, rotation, gravityPlane, inverted, false)
        { }

        public Key(Level level, float layerDepth, Goal goal, Vector2 position, float rotation, GravityPlane gravityPlane, bool inverted, bool invertedMatch)
            : this(level, layerDepth, goal, position, rotation, gravityPlane, inverted, invertedMatch, false) { }

        public Key(Level level, float layerDepth, Goal goal, Vector2 position, float rotation, GravityPlane gravityPlane, bool inverted, bool invertedMatch, bool scaleAsItGoesToDoor)
            : this(level, layerDepth, goal, position, rotation, gravityPlane, inverted, invertedMatch, scaleAsItGoesToDoor, true) { }

        public Key(Level level, float layerDepth, Goal goal, Vector2 position, float rotation, GravityPlane gravityPlane, bool inverted, bool invertedMatch, bool scaleAsItGoesToDoor, bool useShadows)
            : base(level, layerDepth, gravityPlane, new MovementSoundData(SoundType.KeySlide, SoundType.KeyPickup, 500, 80,500),
            34, 34, 34 * .75f,//this is the width of the actual block object (as opposed to the width of the transparent bounds of the asset), multiplied by .75 because that's the difference between they key ase bounds and the true key base bounds
            1f, 0.3f * PerspectiveFinder.GetOffsetVector(), new KeyBacktrackStateManager(),
            100.0f, useShadows)
        {
            // The player is captured once here; later proximity checks always use this reference.
            targetPlayer = GameWorld.player;
            goal.keys.Add(this);
            LayerDepthDrawOffset = 0.0f;
            // Each key takes the next unassigned lock and advances the goal's counter, so keys
            // claim locks in construction order and the goal needs at least as many locks as keys
            // built for it.
            goalLock = goal.GoalLocks[goal.GoalLockIndexForKeyAssignment++];

            DrawBlue = false;
            shadowDrawOffset = new Vector2(2, 4);
            AllowPlayErrorNoiseOnIncorrectInversionTouch = false;

            ((KeyBacktrackStateManager)previousStates).key = this;

            previouslyTransitioning = false;

            // All three depth records start at the placement depth; Update and Reset rely on them
            // being set before the first frame.
            layerDepthBeforePickedUp = layerDepth;
            CanBePickedUp = true;

            this.invertedMatch = invertedMatch;
            this.scaleAsItGoesToDoor = scaleAsItGoesToDoor;

            LastEnabledLayerDepth = layerDepth;

            OverlayOffsetRotation = MathHelper.PiOver2;
            transitionPosition = new tVector2(0, 0);
            initialPosition = position;
            initialRotation = rotation;
            initialLayerDepth = layerDepth;
            this.goal = goal;

            this.MaximumAuraLayerDepth = 1f;

            // The collision shape is a capsule of height 85 and end radius 21.25 built from 15
            // edges per end.
            this.body = BodyFactory.CreateBody(level.physicsSimulator, position, gravityPlane);
            body.BodyType = BodyType.Dynamic;
            Vertices vertices = PolygonTools.CreateCapsule(85f, 21.25f, 15);

            // Farseer polygon shapes must be convex, so the capsule is ear-clipped into convex
            // pieces and each becomes a fixture of density 1.
            List<Vertices> parts = EarclipDecomposer.ConvexPartition(vertices);

            for (int i = 0; i < parts.Count; i++)
            {
                body.CreateFixture(new PolygonShape(parts[i], 1.0f));
            }

            body.Rotation = initialRotation;
            body.Inverted = inverted;
            body.Enabled = true;
            // Every key overwrites the goal's InvertedLock, so the last key built for a goal
            // decides its value.
            goal.InvertedLock = inverted;

            // The aura starts a hair below the key so it renders behind it; Draw recomputes its
            // depth each frame.
            aura = new Aura(this.level, this.LayerDepth - 0.00001f, Vector2.Zero);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns the key to its placed pose with no motion, an enabled body and full opacity,
        /// ready to be collected again.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            ForceCloseDistance = false;
            playerPreviouslyOnKey = false;
            // Restarting the shared cooldown at now lets the error noise play at once after any
            // key resets.
            NextErrorNoisePlayTime = GameClock.Now;
            transparency = 1f;
            transitionPosition = new tVector2(0, 0);
            this.body.Force = Vector2.Zero;
            this.body.LinearVelocity = Vector2.Zero;
            this.body.AngularVelocity = 0f;
            this.body.Torque = 0f;
            this.body.Awake = true;
            this.body.Position = initialPosition;
            this.body.Rotation = initialRotation;
            this.LayerDepth = initialLayerDepth;
            this.layerDepthBeforePickedUp = this.LayerDepth;
            this.body.Enabled = true;
            this.HasBeenPickedUp = false;
            ExternalTransparencyOverride = 1f;
            // Recomputed from the initial position so Draw's progress ratio measures from the
            // placement spot, not from a pickup point left over from an earlier attempt.
            lastEnabledDSFromGoal = (body.Position - goal.position).LengthSquared();
        }

        /// <summary>
        /// Runs pickup detection, the flight to the goal and depth bookkeeping; while time
        /// backtracking is active that logic is skipped and only the aura, the fade and the base
        /// update run.
        /// </summary>
        public override void Update()
        {
            if (!TimeBacktracker.IsActive())
            {
                if (body.Enabled)
                {
                    // These are refreshed only while the body is enabled, so after pickup they
                    // keep the values from the moment the flight began.
                    LastEnabledLayerDepth = LayerDepth;
                    lastEnabledDSFromGoal = (body.Position - goal.position).LengthSquared();
                }
                // Squared distance between drawn positions; the limit below is 5525, roughly 74
                // units of real distance.
                float distance = (targetPlayer.body.Position + targetPlayer.GetDrawOffset() - (body.Position + drawOffset)).LengthSquared();
                if (body.Enabled && targetPlayer.state != Mechanics.Enums.PlayerState.Dying)
                {
                    // ForceCloseDistance counts as a touch regardless of how far away the player
                    // is.
                    if (distance < 5525 || ForceCloseDistance)
                    {
                        if (invertedMatch || body.Inverted == targetPlayer.body.Inverted)
                        {
                            // Disabling the body both starts the flight and stops this branch from
                            // firing again, since every pickup check requires an enabled body.
                            if (this.CanBePickedUp)
                            {
                                transitionPosition.Set(body.Position.X, body.Position.Y);
                                // Flight runs from the current position to the goal with duration
                                // 1 and cubic easing.
                                transitionPosition.GoTo(goal.position.X, goal.position.Y, 1, false, TransitionType.Cubic);
                                level.camera.PlaySpatialSound(false, body.Position, SoundType.KeyPickup, 1f, 0f);
                                body.Enabled = false;
                            }
                        }
                        else if (AllowPlayErrorNoiseOnIncorrectInversionTouch && CanBePickedUp && GameClock.Now >= NextErrorNoisePlayTime && !playerPreviouslyOnKey)
                        {
                            // Only reached on a wrong-inversion touch that is allowed,
                            // collectible, off cooldown and new this frame; it then pushes the
                            // shared cooldown forward.
                            level.camera.PlaySpatialSound(false, body.Position, SoundType.DoorError, .6f, -.4f);
                            NextErrorNoisePlayTime = GameClock.Now + TimeBetweenErrorNoises;
                        }
                        // Set for any in-range frame, matched or not, so holding contact never
                        // retriggers the error noise.
                        playerPreviouslyOnKey = true;
                    }
                    else
                        playerPreviouslyOnKey = false;
                }
                else
                {
                    playerPreviouslyOnKey = false;
                }

                // Any disabled body with no running transition counts as collected, which opens
                // the lock; this repeats harmlessly every frame after pickup.
                if (!body.Enabled && !transitionPosition.IsTransitioning)
                {
                    if (!this.HasBeenPickedUp)
                        HasBeenPickedUp = true;

                    goalLock.isOpen = true;
                }
                if (!body.Enabled)
                {
                    // The body is disabled, so the transition value is written straight into its
                    // transform to move it.
                    transitionPosition.Update();
                    if (transitionPosition.IsTransitioning)
                    {
                        body.Xf.Position = transitionPosition.Value;
                    }
                }

                // During flight the key sits at TransitioningLayerDepth; after pickup it stays at
                // the last depth set, and it returns to its saved depth only if the body is
                // re-enabled.
                if (transitionPosition.IsTransitioning)
                {
                    // Saves the depth only on the first flight frame; afterwards LayerDepth
                    // already equals the flight depth and the saved value is kept.
                    if (LayerDepth != TransitioningLayerDepth)
                        this.layerDepthBeforePickedUp = LayerDepth;

                    LayerDepth = TransitioningLayerDepth;
                    previouslyTransitioning = true;
                }
                else if (HasBeenPickedUp)
                {
                    previouslyTransitioning = true;
                }
                else
                {
                    if (previouslyTransitioning && body.Enabled)
                        LayerDepth = layerDepthBeforePickedUp;
                    previouslyTransitioning = false;
                }
            }



            aura.Update();
            // Fades the collected key once it is within √10 (about 3.2) units of the goal, losing
            // .015 per update, so it goes from fully opaque to gone in about 67 updates.
            if (!body.Enabled && IsKeyNearDoor())
            {
                transparency = MathHelper.Clamp(transparency - .015f, 0, 1);
            }
            base.Update();
        }

        /// <summary>
        /// Compares squared distances to avoid a square root: a limit of 10 means a true radius of
        /// about 3.16.
        /// </summary>
        private bool IsKeyNearDoor()
        {
            return (goal.position - body.Position).LengthSquared() <= 10f;
        }

        public override void Draw()
        {
            // Draw combines the key's own fade with the external override into one alpha t used by
            // every layer.
            transparency = MathHelper.Clamp(transparency, 0, 1);
            float t = transparency * ExternalTransparencyOverride;
            // With more than one lock on the goal, alpha is squared so the key fades faster; for
            // example, 0.5 becomes 0.25.
            if (goal.GoalLocks.Count > 1)
                t *= t;

            // The shadow's transparency is set before base.Draw so the shadow fades together with
            // the key.
            if (shadow != null)
                shadow.TransparencyOverride = t;
            base.Draw();
            float distanceMod = 0;
            if (!body.Enabled)
            {
                // Progress toward the goal: 0 at pickup and 1 at arrival. For example, with a
                // squared distance of 400 at pickup and 100 now, the result is 1 - 100/400 = 0.75.
                distanceMod = 1 - ((goal.position - body.Position).LengthSquared() / lastEnabledDSFromGoal);
                // When both squared distances are zero, the 0/0 yields NaN, which is treated as
                // arrival.
                if (float.IsNaN(distanceMod))
                    distanceMod = 1f;
            }
            // The perspective draw offset is blended out as the key flies, so it lands exactly on
            // the goal.
            Vector2 positionOffset = Vector2.Lerp(drawOffset, Vector2.Zero, distanceMod);
            float drawScale = Scale;
            // Scale goes from the full .85 at pickup down to .85 × .6 = .51 at the goal.
            if (scaleAsItGoesToDoor)
                drawScale = Scale * ((1 - distanceMod) * (.4f) + .6f);
            // Cycles through six animation frames, one frame per 1,000,000 units of backtrack
            // clock, so the animation follows backtracked time.
            int frame = (int)(GameClock.BacktrackNow / 1000000f) % 6;
            // An inverted key uses the inverted image and always frame 0 for its base sprite.
            ImageType type = body.Inverted ? ImageType.KeyNormalInverted : ImageType.KeyNormal;

            Texture2D overlay = null;

            Vector2 overlayCenter = Vector2.Zero;
            if (UseOverlayPainter)
            {
                overlay = OverlayPainter.GetTexture(this, ImageType.KeyNormal, 0);
                overlayCenter = TextureStatic.GetOrigin(OverlayPainter.masks[(int)type]);
            }

            // The base sprite is drawn at half the draw scale, and each later layer sits a tiny
            // step deeper so the layers stack in a fixed order: overlay, sketch, then blue.
            Drawer.Draw(
                TextureStatic.Get(type, body.Inverted ? 0 : frame),
                body.Position + positionOffset,
                TextureStatic.GetClipRectangle(type, body.Inverted ? 0 : frame),
                Color.White * t,
                body.Rotation + MathHelper.PiOver2,
                TextureStatic.GetOrigin(type),
                drawScale * .5f,
                SpriteEffects.None,
                LayerDepth + LayerDepthDrawOffset);

            if (UseOverlayPainter)
            {
                Drawer.Draw(
                       overlay,
                       body.Position + positionOffset,
                       null,
                       Color.White * t,
                       body.Rotation + MathHelper.PiOver2,
                       overlayCenter,
                       drawScale,
                       SpriteEffects.None,
                       LayerDepth + .000005f + LayerDepthDrawOffset);
            }

            Drawer.Draw(
                TextureStatic.Get(ImageType.KeySketchyAnimation, frame),
                body.Position + positionOffset,
                TextureStatic.GetClipRectangle(ImageType.KeySketchyAnimation, frame),
                Color.White * t,
                body.Rotation + MathHelper.PiOver2,
                TextureStatic.GetOrigin(ImageType.KeySketchyAnimation, frame),
                drawScale,
                SpriteEffects.None,
                LayerDepth + .00001f + LayerDepthDrawOffset);

            if (DrawBlue)
                Drawer.Draw(
                    TextureStatic.Get(ImageType.KeyBlue),
                    body.Position + positionOffset,
                    TextureStatic.GetClipRectangle(ImageType.KeyBlue),
                    Color.White * t,
                    body.Rotation + MathHelper.PiOver2,
                    TextureStatic.GetOrigin(ImageType.KeyBlue),
                    drawScale,
                    SpriteEffects.None,
                    LayerDepth + .000011f + LayerDepthDrawOffset);

            // Keeps the aura just behind the key but never deeper than MaximumAuraLayerDepth
            // before the draw offset is added.
            aura.LayerDepth = Math.Min(MaximumAuraLayerDepth, (LayerDepth - .00001f)) + LayerDepthDrawOffset;
            aura.Draw(body.Position + positionOffset, 2 * .5857f * drawScale, .55f * t);

            if (motionBlurStates.Count > 0)
            {
                // Trails are drawn only when no external fade is applied.
                if (ExternalTransparencyOverride == 1f)
                {
                    // Trail alpha starts at 1/2^n and doubles for each stored state; for n = 3 the
                    // trails are drawn at 1/8, 1/4 and 1/2 of t.
                    float alpha = 1 / (float)Math.Pow(2, motionBlurStates.Count);
                    // Trail depth offsets start at -.00001 × (n + 1) and rise by .00001 per state;
                    // for n = 3 they are -.00004, -.00003 and -.00002, so every trail stays below
                    // the key.
                    float layerDepthOffset = -.00001f * (motionBlurStates.Count + 1) + LayerDepthDrawOffset;

                    for (int i = 0; i < motionBlurStates.Count; i++)
                    {
                        BodyState state = motionBlurStates.ElementAt(i);
                        // Each trail uses the shallower of its recorded depth and the current
                        // depth.
                        float z = Math.Min(state.LayerDepth, LayerDepth);

                        Drawer.Draw(
                            TextureStatic.Get(ImageType.KeySketchyAnimation, frame),
                            state.Position + positionOffset,
                            TextureStatic.GetClipRectangle(ImageType.KeySketchyAnimation, frame),
                            Color.White * (alpha * t),
                            state.Rotation + MathHelper.PiOver2,
                            TextureStatic.GetOrigin(type),
                            drawScale * .5f,
                            SpriteEffects.None,
                            z + layerDepthOffset);

                        if (UseOverlayPainter)
                        {
                            Drawer.Draw(
                                   overlay,
                                   state.Position + positionOffset,
                                   null,
                                   Color.White * (alpha * t),
                                   state.Rotation + MathHelper.PiOver2,
                                   overlayCenter,
                                   drawScale,
                                   SpriteEffects.None,
                                   z + layerDepthOffset);
                        }

                        alpha *= 2;
                        layerDepthOffset += .00001f;
                    }
                }
            }
        }
        #endregion
    }
}
