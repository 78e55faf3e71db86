/*
 * Extends PhysicalBody with the per-frame behaviour of movable level bodies: gravity overrides
 * from vortex regions, time-backtracking history, motion-blur snapshots, positional transitions,
 * rolling and impact sounds, and an optional shadow. UpdateReset clears the region points that Add
 * and AddUnusedPoint collect, and ComputeAverageVector and ApplyOverrideForces read those points.
 * Update applies vortex forces and plays sounds, then records the previous velocity and position,
 * runs the positional override and, once TimeBacktracker has initialised, pushes or pops backtrack
 * state. While backtracking is active, forces and sounds are skipped and the body is restored from
 * previousStates instead. Reset returns the runtime state to its starting values.
 */
using System.Collections.Generic;

using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

using TheBridge.Audio;
using TheBridge.Cameras;
using TheBridge.Clock;
using TheBridge.GameElements;
using TheBridge.LevelObjects.Gravity;
using TheBridge.LevelObjects.Mechanics;
using TheBridge.LevelObjects.Platforms.Death;
using TheBridge.LevelObjects.Platforms.Standard;
using TheBridge.LevelObjects.SceneryObjects;
using TheBridge.OverlayPainting;
using TheBridge.Levels;
using TheBridge.Mathematics;

namespace TheBridge.LevelObjects.PhysicalObjects
{
   class DynamicBody : PhysicalBody
   {
      #region Fields

      /// <summary>
      /// Static counter that hands out DynamicBodyIndex; the constructor post-increments it, so the
      /// first body gets 0 and the next gets 1, and Reset never touches it.
      /// </summary>
      public static int SharedDynamicBodyIndex;

      /// <summary>
      /// Filled by ComputeAverageVector: plain gravity for this body's plane when no region points
      /// are held, otherwise a weighted blend of vortex force and gravity, negated while the body
      /// is inverted.
      /// </summary>
      public Vector2 AverageVector;

      /// <summary>
      /// Region reapplied on the first normal frame after backtracking ends; cleared on Reset.
      /// </summary>
      public EscherianTriggerRegion ContainingETR;

      public int DynamicBodyIndex;

      /// <summary>
      /// Kept so Reset can restore baseGP after it has been changed.
      /// </summary>
      readonly GravityPlane initialGravityPlane;

      public bool IgnoreETRs;

      public bool IsInInsidePartOfPRR;

      /// <summary>
      /// Set to -1 on Reset and on every non-backtracking frame in MaintainPreviousStates.
      /// </summary>
      public int lastETRIndexApplied;

      /// <summary>
      /// Scales both the rolling volume from GetMoveVolume and the impact force in TryPlaySound;
      /// Reset sets it to 1.
      /// </summary>
      public float MoveVolumeMultiplier;

      public float OverlayOffsetRotation;

      public float VeilOrbLayerDepthBoundaryDistanceSquared;

      public FarseerPhysics.Common.HashSet<int> ShadowIgnoreRegionIndexHash;

      public LinkedList<ShadowIgnoreRegion> ShadowIgnoreRegions;

      public GravityPlane baseGP;

      /// <summary>
      /// Will only take effect if shadow is not null.
      /// </summary>
      public Vector2 drawOffset;

      public bool UseOverlayPainter;

      /// <summary>
      /// Region points for the current frame: UpdateReset and Reset empty it, and Add and
      /// AddUnusedPoint fill it.
      /// </summary>
      internal VortexPointContainer intersectingRegions;

      /// <summary>
      /// Holds up to five snapshots (capacity set in the constructor), pushed once per backtracking
      /// frame and emptied on every normal frame.
      /// </summary>
      public FixedQueue<BodyState> motionBlurStates;

      /// <summary>
      /// Instance of the last rolling sound started; while it is not disposed, TryPlaySound
      /// refreshes its volume and pan every call.
      /// </summary>
      SoundEffectInstance movingSound;

      /// <summary>
      /// GameClock time, in the same ticks as SoundEffect.Duration, after which the rolling sound
      /// may be started again.
      /// </summary>
      long nextMoveSoundPlayTime;

      /// <summary>
      /// End of the impact-sound cooldown, set 1,000,000 ticks ahead after each impact.
      /// </summary>
      long nextStopSoundPlayTime;

      public tVector2 positionalTransitioner;

      /// <summary>
      /// Smoothed rolling volume, multiplied by 0.8 on each GetMoveVolume call while the body is
      /// not touching anything.
      /// </summary>
      float previousMoveVolume;

      Vector2 previousPosition;

      public IBacktrackStateManager previousStates;

      /// <summary>
      /// Velocity at the end of the previous Update; TryPlaySound compares the current velocity
      /// against it to detect impacts.
      /// </summary>
      public Vector2 previousVelocity;

      /// <summary>
      /// True after any backtracking frame, so the first normal frame afterwards can reapply the
      /// ETR and set the positional transitioner.
      /// </summary>
      bool previouslyBacktracking;

      public ShadowDisplay shadow;

      protected float shadowBottomHeight;

      protected Vector2 shadowDrawOffset;
      
      protected float shadowScale;

      protected float shadowTopHeight;

      protected float shadowWidth;

      /// <summary>
      /// Remembers the constructor's choice so Reset rebuilds the shadow only for bodies that had
      /// one.
      /// </summary>
      bool useShadows;

      protected MovementSoundData soundData;

      #endregion

      #region Constructor

      /// <summary>
      /// Convenience overload that always creates a shadow.
      /// </summary>
      public DynamicBody (Level level, float layerDepth, GravityPlane gravityPlane, MovementSoundData soundData,
         float shadowTopLength, float shadowBottomLength, float shadowWidth, float shadowScale, Vector2 drawOffset, IBacktrackStateManager stateManager, float veilOrbLayerDepthBoundaryDistanceSquared) :
         this (level, layerDepth, gravityPlane, soundData, shadowTopLength, shadowBottomLength, shadowWidth, shadowScale, drawOffset, stateManager, veilOrbLayerDepthBoundaryDistanceSquared, true)
      {

      }

      public DynamicBody (Level level, float layerDepth, GravityPlane gravityPlane, MovementSoundData soundData,
            float shadowTopLength, float shadowBottomLength, float shadowWidth, float shadowScale, Vector2 drawOffset, IBacktrackStateManager stateManager, float veilOrbLayerDepthBoundaryDistanceSquared, bool useShadow) :
         base (level, layerDepth)
      {
         // Post-increment: this body takes the current counter value and the counter moves on by
         // one.
         DynamicBodyIndex                  = SharedDynamicBodyIndex++;
         shadowDrawOffset                  = Vector2.Zero;
         ShadowIgnoreRegionIndexHash       = new FarseerPhysics.Common.HashSet<int> ();
         ShadowIgnoreRegions               = new LinkedList<ShadowIgnoreRegion> ();
         IgnoreETRs                        = false;
         // Only bodies that start in a non-Normal gravity plane register with OverlayPainter.
         UseOverlayPainter = gravityPlane != GravityPlane.Normal;
         OverlayOffsetRotation             = 0f;

         if (UseOverlayPainter)
         {
            OverlayPainter.AddDynamicBody (this);
         }

         intersectingRegions = new VortexPointContainer ();

         baseGP        = gravityPlane;
         initialGravityPlane = gravityPlane;
         this.soundData = soundData;

         positionalTransitioner = new tVector2 (0, 0);

         previousStates = stateManager;

         motionBlurStates = new FixedQueue<BodyState> (5);

         this.drawOffset     = drawOffset;

         shadowTopHeight     = shadowTopLength;
         shadowBottomHeight  = shadowBottomLength;
         this.shadowWidth    = shadowWidth;
         this.shadowScale    = shadowScale;

         useShadows          = (useShadow);

         if (useShadow)
         {
            // The four shadow sizes are also stored in fields so Reset can build an identical
            // ShadowDisplay again.
            shadow           = new ShadowDisplay (this, shadowTopHeight, shadowBottomHeight, shadowWidth, shadowScale);
         }

         SkipShadowIfDynamic = true;

         VeilOrbLayerDepthBoundaryDistanceSquared = veilOrbLayerDepthBoundaryDistanceSquared;
      }

      #endregion

      #region Public Methods

      /// <summary>
      /// Clearing first and recomputing leaves AverageVector at plain gravity until new points
      /// arrive and ComputeAverageVector runs again.
      /// </summary>
      public void UpdateReset ()
      {
         intersectingRegions.Clear ();

         IsInInsidePartOfPRR = false;

         ComputeAverageVector ();
      }

      public override void Reset ()
      {
         base.Reset ();

         ShadowIgnoreRegionIndexHash.Clear ();

         ShadowIgnoreRegions.Clear ();

         if (useShadows)
         {
            // A fresh ShadowDisplay replaces the old one rather than resetting it.
            shadow = new ShadowDisplay (this, shadowTopHeight, shadowBottomHeight, shadowWidth, shadowScale);
         }

         baseGP                  = initialGravityPlane;

         lastETRIndexApplied     = -1;

         intersectingRegions.Clear ();

         motionBlurStates.Clear ();

         ContainingETR           = null;

         previouslyBacktracking  = false;

         previousStates.Clear ();

         positionalTransitioner  = new tVector2 (0, 0);

         nextMoveSoundPlayTime   = 0;
         nextStopSoundPlayTime   = 0;

         previousMoveVolume      = 0;

         previousVelocity        = Vector2.Zero;
         previousPosition        = Vector2.Zero;

         MoveVolumeMultiplier    = 1;

         // The rolling sound is muted rather than stopped; TryPlaySound sets its volume again on
         // later frames.
         if (movingSound != null && !movingSound.IsDisposed)
         {
            movingSound.Volume = 0;
         }

         ComputeAverageVector ();
      }
       
      public virtual void ClearPreviousBacktrackStates(bool createTrash)
      {
         previousStates.Clear();
      }

      public void ComputeAverageVector()
      {
         // With no region points, the gravity entry indexed by this body's own plane is used, and
         // it is flipped if the body is inverted.
         if (intersectingRegions.WorldPoints.Count == 0)
         {
            if (level != null)
            {
               AverageVector = level.physicsSimulator.Gravity [(int) body.gravityPlane] * (body.Inverted ? -1 : 1);
            }
            
            return;
         }

         float totalForceX = 0, totalForceY = 0, totalSize = 0;

         if (Vortex.Instance != null)
         {
            // The vortex force is sampled once at the body's centre and weighted by the number of
            // world points, not sampled per point.
            Vector2 force = Vortex.Instance.GetForce (body.Position, body.LinearVelocity) * intersectingRegions.WorldPoints.Count;

            totalForceX += force.X;
            totalForceY += force.Y;

            totalSize += intersectingRegions.WorldPoints.Count * Vortex.Instance.AppliedForce;
         }

         // Unused points pull with gravity entry 0 whatever the body's plane is, each with weight
         // 1.
         totalForceX += level.physicsSimulator.Gravity [0].X * intersectingRegions.UnusedPoints.Count;
         totalForceY += level.physicsSimulator.Gravity [0].Y * intersectingRegions.UnusedPoints.Count;

         totalSize   += intersectingRegions.UnusedPoints.Count;

         // Worked example: 3 world points with vortex force F and AppliedForce A, plus 1 unused
         // point with gravity g, give (3F + g) / (3A + 1), negated if inverted.
         AverageVector.X = (totalForceX * (body.Inverted ? -1 : 1)) / totalSize;
         AverageVector.Y = (totalForceY * (body.Inverted ? -1 : 1)) / totalSize;
      }

      /// <summary>
      /// Adds a new point in a gravity region has intersected with this player.
      /// </summary>
      public void Add (Vector2 worldPoint)
      {
         intersectingRegions.Add (worldPoint);
      }

      public void AddUnusedPoint (Vector2 worldPoint)
      {
         intersectingRegions.AddUnusedPoint (worldPoint);
      }

      public float GetObservedSpeed ()
      {
         return (body.Position - previousPosition).Length ();
      }

      /// <summary>
      /// Allows the object to update itself.
      /// </summary>
      public override void Update ()
      {
         // base.Update computes the bounding box on the first call, before anything below reads
         // the body.
         base.Update ();

         if (body == null || body.FixtureList == null)
         {
            return;
         }

         // While backtracking, positions come from previousStates, so forces and sounds are
         // skipped.
         if (!TimeBacktracker.IsActive ())
         {
            ApplyOverrideForces ();
         }

         if (!TimeBacktracker.IsActive ())
         {
            TryPlaySound ();
         }

         if (body != null)
         {
            // Recorded after TryPlaySound, so the sound code compares against last frame's
            // velocity; GetObservedSpeed measures movement since this point.
            previousVelocity = body.LinearVelocity;
            previousPosition = body.Position;
         }

         // Must run before MaintainPreviousStates: it reads previouslyBacktracking, which
         // MaintainPreviousStates clears on the first normal frame.
         CheckPositionOverride ();

         MaintainPreviousStates ();
      }

      public void ApplyOverrideForces()
      {
         if (intersectingRegions.WorldPoints.Count == 0)
         {
            // Gravity is turned back on as soon as no region points remain.
            body.IgnoreGravity = false;

            return;
         }

         body.IgnoreGravity = true;

         // Gravity stays off even when this branch is skipped, so with VeilCameraOverride active
         // or no Vortex the body gets no pull at all.
         if (!VeilCameraOverride.IsActive && Vortex.Instance != null)
         {
            for (int i=0;i<intersectingRegions.WorldPoints.Count;i++)
            {
               Vector2 p = intersectingRegions.WorldPoints [i];

               // Each point gets the vortex force at that point, scaled by mass and divided by
               // TotalPoints, so the pull is averaged over the points rather than summed.
               body.ApplyForce (Vortex.Instance.GetForce (p, body.LinearVelocity) * body.Mass / intersectingRegions.TotalPoints, p);
            }
         }
      }

      void MaintainPreviousStates()
      {
         if (TimeBacktracker.HasInitiallized)
         {
            if (!TimeBacktracker.IsActive())
            {
               lastETRIndexApplied = -1;

               if (previouslyBacktracking)
               {
                  if (ContainingETR != null)
                  {
                     // Prevent lost depth data.
                     float capturedDepth = LayerDepth;

                     ContainingETR.ApplyToDynamicBody (this);

                     LayerDepth = capturedDepth;
                  }

                  previouslyBacktracking = false;
               }

               // && binds tighter than ||, so recording is skipped only for an Apple in the hub
               // world outside the box X -7500..4500, Y -3000..3000; every other body records.
               if (!LevelTitleHelper.IsHubWorld(level.levelTitle) || !(this is Apple) || body.Position.X > -7500f && body.Position.X < 4500f && body.Position.Y > -3000f && body.Position.Y < 3000f)
               {
                  previousStates.Push();
               }
               motionBlurStates.Clear ();
            }
            else
            {
               // Restores the body from history; the motion-blur snapshot pushed next is the state
               // just restored.
               previousStates.PopAndSet ();

               Player p = this as Player;

               if (p != null)
               {
                  // Player snapshots also carry state, animation frame, contact angle and facing.
                  motionBlurStates.Push (new BodyState (body.Position, body.Rotation, LayerDepth, body.Inverted, p.state, p.GetFrameIndex (), p.GetContactAngle (), p.FacingRight));
               }
               else
               {
                  motionBlurStates.Push (new BodyState (body.Position, body.Rotation, LayerDepth, body.Inverted));
               }

               previouslyBacktracking = true;
            }
         }
      }

      void CheckPositionOverride ()
      {
         // Advances every frame, including while backtracking.
         positionalTransitioner.Update ();

         if (!TimeBacktracker.IsActive())
         {
            if (previouslyBacktracking)
            {
               // On the first normal frame after backtracking, the transitioner is set to the
               // body's current position.
               positionalTransitioner.Set (body.Position.X, body.Position.Y);
            }

            if (positionalTransitioner.IsTransitioning)
            {
               // While transitioning, the body is pinned to the transitioner's value with gravity
               // off.
               body.IgnoreGravity = true;

               body.Position = positionalTransitioner.Value;
            }
         }
      }

      void TryPlaySound ()
      {
         if (soundData == null || body == null)
         {
            return;
         }

         if (GameClock.Now >= nextMoveSoundPlayTime)
         {
            Vector2 pos         = body.Position;

            float moveVol       = GetMoveVolume ();
            // Camera-relative volume is used to decide whether to play at all and as the starting
            // volume.
            float relativeVol   = moveVol * level.camera.GetRelativeVolume (ref pos);

            AudioManager.SoundInformation? soundInfo = null;

            if (relativeVol > 0)
            {
               // Pitch is randomised within ±0.03 and pan comes from the camera.
               soundInfo = GameWorld.audioManager.PlaySound (true, this.soundData.MovingSound, relativeVol, (float) level.random.NextDouble () * 0.06f - 0.03f, level.camera.GetHorizontalPan (ref pos));
            }

            if (moveVol > 0.3f)
            {
               Levels.World1Level2.HasMadeNoise = true;
            }

            if (soundInfo.HasValue)
            {
               // The next replay comes at 90% of the clip's duration, so a new instance starts
               // before the old one ends; a 1,000,000-tick clip allows another after 900,000
               // ticks.
               nextMoveSoundPlayTime   = GameClock.Now + (long) (soundInfo.Value.SoundEffect.Duration.Ticks * .9f);

               movingSound             = soundInfo.Value.SoundEffectInstance;
            }
            else
            {
               // Nothing played because the volume was zero, so it retries after 1,000,000 ticks.
               nextMoveSoundPlayTime   = GameClock.Now + 1000000L;
            }
         }

         if (movingSound != null && !movingSound.IsDisposed)
         {
            Vector2 pos = body.Position;

            if (pos.IsValid ())
            {
               // GetMoveVolume is called a second time here, so on a replay frame without contact
               // the volume decays twice.
               movingSound.Volume   = GetMoveVolume () * level.camera.GetRelativeVolume (ref pos);
               movingSound.Pan      = level.camera.GetHorizontalPan (ref pos);
            }
         }

         // Impact sounds are suppressed while a positional transition moves the body.
         if (GameClock.Now >= nextStopSoundPlayTime && !positionalTransitioner.IsTransitioning)
         {
            bool foundContactContinuing = false;

            for (ContactEdge contact = body.ContactList; contact != null; contact = contact.Next)
            {
               // Only contacts with static bodies, or a DeathBall touching another DeathBall,
               // count, and only if the other body's first fixture has friction above zero.
               if (contact.Other.BodyType == FarseerPhysics.Dynamics.BodyType.Static || (contact.Other.UserData is DeathBall && this is DeathBall))
               {
                  if (contact.Other.FixtureList.Count > 0 && contact.Other.FixtureList [0].Friction > 0)
                  {
                     foundContactContinuing = true;

                     break;
                  }
               }
            }

            if (foundContactContinuing)
            {
               float deltaVel = (body.LinearVelocity - previousVelocity).Length();

               if (deltaVel > soundData.MinVelocityChange)
               {
                  // Worked example: MinVelocityChange 2, MaxVelocityChange 10 and a velocity
                  // change of 6 give (6 - 2) / 8 = 0.5, clamped to 0..1, then multiplied by
                  // MoveVolumeMultiplier.
                  float smashForce = MathHelper.Clamp ((deltaVel - soundData.MinVelocityChange) / (soundData.MaxVelocityChange - soundData.MinVelocityChange), 0, 1) * MoveVolumeMultiplier;

                  if (this is Block)
                  {
                     Vector2 pos          = body.Position;

                     float relativeVolume = smashForce * level.camera.GetRelativeVolume (ref pos);

                     if (!GameWorld.screens.ContainsLoadingScreen ())
                     {
                        // Blocks rumble the controller for 10,000,000 ticks at 0.4 times the
                        // camera-relative force, except while a loading screen is present.
                        GameWorld.controller.Rumble (0.4f * relativeVolume, 0.4f * relativeVolume, 10000000L);
                     }
                  }

                  if (smashForce > 0.2f)
                  {
                     Levels.World1Level2.HasMadeNoise = true;
                  }

                  if (this is DeathBall)
                  {
                     // Halved after the noise check, so a DeathBall sets HasMadeNoise at full
                     // force but plays its sound and smash effect at half.
                     smashForce *= 0.5f;
                  }

                  level.camera.PlaySpatialSound (true, body.Position, soundData.StopSound, smashForce, (float) level.random.NextDouble () * 0.2f - 0.1f);

                  // At most one impact per 1,000,000 ticks.
                  nextStopSoundPlayTime = GameClock.Now + 1000000L;

                  DoSmashEffect (smashForce);
               }
            }
         }
      }

      /// <summary>
      /// Called when this body smashes into a surface.
      /// </summary>
      public virtual void DoSmashEffect(float smashForce)
      {
      }

      float GetMoveVolume ()
      {
         bool touching = false;

         for (ContactEdge edge = body.ContactList; edge != null; edge = edge.Next)
         {
            // Contacts flagged IgnorePlayerAngleContact, and contacts that are not touching, do
            // not count as rolling.
            if (!edge.Other.IgnorePlayerAngleContact && edge.Contact.IsTouching ())
            {
               touching = true;

               break;
            }
         }

         if (touching && !positionalTransitioner.IsTransitioning)
         {
            // Volume is speed over MaxVelocity, clamped to 0..1: a speed of 5 with MaxVelocity 10
            // gives 0.5.
            previousMoveVolume = MathHelper.Clamp (body.LinearVelocity.Length () / soundData.MaxVelocity, 0, 1);
         }
         else
         {
            // Off the ground the volume fades geometrically: 1, 0.8, 0.64, and so on.
            previousMoveVolume *= 0.8f;
         }

         return previousMoveVolume * MoveVolumeMultiplier;
      }

      /// <summary>
      /// Allows the object to draw itself.
      /// </summary>
      public override void Draw ()
      {
         // Bodies outside the camera's range draw neither themselves nor their shadow.
         if (!level.camera.IsInRange (body.Position))
         {
            return;
         }

         base.Draw ();

         if (shadow != null)
         {
            shadow.Draw (shadowDrawOffset);
         }
      }

      #endregion

      
   }
}
