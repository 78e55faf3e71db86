/*
 * Adds player-controlled gravity rotation to a level. Each Update shows the level title once the
 * intro cinematics finish, turns trigger input into gravity rotation, and copies any gravity
 * change into an optional second physics world, which it then steps. After all of that it calls
 * base.Update, so the rotation and the second world's step come before the base level's own update
 * in the same frame.
 */
namespace TheBridge.Levels
{
    using FarseerPhysics.Dynamics;
    using Enums;
    using GameElements;
    using LevelObjects.Mechanics;
    using Microsoft.Xna.Framework;
    using Screens;
    using System;
    using System.Collections.Generic;
    using Cameras;
    using Clock;
    using LevelObjects.Gravity;
    using Input.Enums;
    using Rendering;

    /// <summary>
    /// The base class for levels in which the player can rotate gravity.
    /// </summary>
    internal class LevelBase : Level
    {
        /// <summary>
        /// Set once the title overlay has been queued, so it is shown only once for each instance.
        /// </summary>
        private bool hasDisplayedOverlayText;

        /// <summary>
        /// The lower bound on rotation speed for a full trigger press; Math.Max with
        /// Player.AutoGravityRotatingCap decides the speed actually used.
        /// </summary>
        public float rotationSpeedCap;
        public World alternatePhysicsSimulator;
        protected World originalPhysicsSimulator;
        /// <summary>
        /// Bodies in the alternate world that are woken whenever its gravity changes, so sleeping
        /// bodies respond to the new direction.
        /// </summary>
        protected List<Body> alternateBodiesToWake;

        /// <summary>
        /// Initializes a new instance of the LevelBase class.
        /// </summary>
        public LevelBase(LevelTitle levelTitle, float rotationSpeedCap, Vector2 startingGravityNormal) : base(levelTitle, startingGravityNormal)
        {
            this.rotationSpeedCap = rotationSpeedCap;
            this.hasDisplayedOverlayText = false;
            this.alternatePhysicsSimulator = null;
            this.originalPhysicsSimulator = this.physicsSimulator;
            this.alternateBodiesToWake = new List<Body>();
        }

        /// <summary>
        /// Updates the level.
        /// </summary>
        public override void Update()
        {
            if (!hasDisplayedOverlayText && camera.cinematics.IsDone())
            {
                hasDisplayedOverlayText = true;
                List<string> strings = new List<string>();
                // For language index 16, the dots are placed the other way round: one before the
                // title and three after it.
                if (StringManager.CurrentLanguageIndex == 16)
                {
                    strings.Add("." + LevelManager.GetLevelTitleNoNumber(this.levelTitle) + "...");
                }
                else
                {
                    strings.Add("..." + LevelManager.GetLevelTitleNoNumber(this.levelTitle) + ".");
                }
                
                List<Vector2> positions = new List<Vector2>();
                // The bold font is scaled by 0.576, so the text's bottom-right corner sits at
                // (1800, 960); the overlay lasts 35/10 = 3.5 seconds.
                Vector2 measureString = Drawer.fontBold.MeasureString(strings[0]) * 0.144f * 4;
                positions.Add(new Vector2(1800 - measureString.X, 960 - measureString.Y));
                GameWorld.screens.Play(new TextOverlayScreen(strings, positions, 35 * TimeSpan.TicksPerSecond / 10, false));
            }

            // Cleared every frame and set again only while rotation actually happens in the normal
            // plane.
            IsGravityRotating = false;
            // If both triggers read the same value, they cancel out and no rotation is applied
            // this frame.
            if (!TimeBacktracker.IsActive() 
                && GameWorld.player != null 
                && GameWorld.controller != null
                && GameWorld.player.body != null 
                && GameWorld.player.CanMoveEnoughForGravityRotating()
                && GameWorld.player.CanRotateGravity
                && Math.Abs(GameWorld.controller.Contains(ActionType.RightTrigger) - GameWorld.controller.Contains(ActionType.LeftTrigger)) > 0
                && !VeilCameraOverride.IsActive)
            {
                HasEverRotated = true;
                GravityPlane plane = GravityPlane.Normal;
                // While the player is inside a gravity plane controller, the offset plane is
                // rotated instead, and IsGravityRotating stays false.
                if (GravityPlaneController.ContainsPlayer)
                {
                    plane = GravityPlane.OffsetVector;
                }
                if (0 != GameWorld.controller.Contains(ActionType.LeftTrigger))
                {
                    if (plane != GravityPlane.OffsetVector)
                        this.IsGravityRotating = true;
                    // The speed is max(|auto cap|, cap) times the trigger value; for example, an
                    // auto cap of 0.01, a cap of 0.02 and a half press give 0.01. The left trigger
                    // gives a positive rotation and the right trigger a negative one, and both are
                    // applied when both are held.
                    this.physicsSimulator.RotateGravity(
                        (Math.Max(Math.Abs(Player.AutoGravityRotatingCap), this.rotationSpeedCap) * Math.Abs(GameWorld.controller.Contains(ActionType.LeftTrigger))),
                        plane);
                }

                if (0 != GameWorld.controller.Contains(ActionType.RightTrigger))
                {
                    if (plane != GravityPlane.OffsetVector)
                        this.IsGravityRotating = true;
                    this.physicsSimulator.RotateGravity(
                        -(Math.Max(Math.Abs(Player.AutoGravityRotatingCap), this.rotationSpeedCap) * Math.Abs(GameWorld.controller.Contains(ActionType.RightTrigger))),
                        plane);
                }
            }

            // Skipped while time is being rewound or the veil camera has control, so the second
            // world freezes then.
            if (this.alternatePhysicsSimulator != null && !TimeBacktracker.IsActive() && !VeilCameraOverride.IsActive)
            {
                bool updatedGravity = false;
                for (int i = 0; i < this.physicsSimulator.Gravity.Length; i ++)
                {
                    // Only entries that differ are copied, so the bodies are woken only when
                    // gravity really changed.
                    if (!this.alternatePhysicsSimulator.Gravity[i].Equals(this.physicsSimulator.Gravity[i]))
                    {
                        updatedGravity = true;
                        this.alternatePhysicsSimulator.Gravity[i] = this.physicsSimulator.Gravity[i];
                    }
                }
                if (updatedGravity)
                {
                    for (int i = 0; i < this.alternateBodiesToWake.Count; i ++)
                    {
                        this.alternateBodiesToWake[i].Awake = true;
                    }
                }
                // A fixed step of 1/60 is used for each Update, whatever the real frame time.
                this.alternatePhysicsSimulator.Step(1/60f);
            }
            base.Update();
        }
    }
}
