/*
 * Builds and runs one puzzle level in two forms, chosen by GameWorld.EnableDarkWorlds. The
 * constructor chooses a camera fly-through, places doors, platforms, scenery, rain and triggers
 * through the overridable Add… methods, then calls Reset. In the normal form the player reaches
 * one door to the next level and avoids a death ball. In the dark form the level is a four-state
 * machine: opening a door switches MirroredModeConfiguration, which decides which doors, keys,
 * ball, button, vortex and gravity effect are usable. Each frame, unusable objects fade toward a
 * faded target, and a backtrack stack records or restores state.
 */
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using TheBridge.Rendering;
using Microsoft.Xna.Framework.Input;
using TheBridge.Levels.LevelActionDelegates;
using TheBridge.Levels;
using TheBridge.LevelObjects;
using TheBridge.LevelObjects.PhysicalObjects;
using TheBridge.LevelObjects.Platforms.Death;
using TheBridge.LevelObjects.SceneryObjects;
using TheBridge.LevelObjects.Mechanics;
using TheBridge.LevelObjects.Gravity;
using TheBridge.Cameras;
using TheBridge.Mathematics.AreaRegions;
using TheBridge.Clock;
using TheBridge.GameElements;
using TheBridge.Input;
using TheBridge.LevelObjects.Platforms.Standard;
using TheBridge.Levels.Enums;

namespace TheBridge.Levels
{
    class World4Level2 : LevelBase
    {
        /// <summary>
        /// Faded-out target for inactive objects; also the low end of the veil fade in Update and
        /// of the ball rescale in UpdateMirroredVariables.
        /// </summary>
        public const float FadedOutTransparency = 0.3f;

        /// <summary>
        /// Created only in dark mode; Update pushes one entry per frame while time runs forward and
        /// pops one per frame while backtracking.
        /// </summary>
        private readonly MirroredW4L2BacktrackStateBacktrackStateManager previousStates;

        /// <summary>
        /// Current dark-mode state: 0 (alpha), 1, 2, or 3 (omega); SetMirroredConfiguration writes
        /// it last, after applying that state's flags.
        /// </summary>
        public int MirroredModeConfiguration = 0;
        SingleImageScenery backgroundHack;
        public DeathBall ball;
        Platform basePlatform;
        Platform buttonHelperPlatform;
        /// <summary>
        /// Each …TransparencyTarget below is the value its object's transparency eases toward in
        /// UpdateMirroredVariables; SetMirroredConfiguration sets them per state.
        /// </summary>
        public float deathBallTransparencyTarget;
        public Goal goal;
        public float goalTransparencyTarget;
        public GravityPlaneController gravityPlaneController;
        /// <summary>
        /// True only inside Reset, so that UpdateTransparencyValue jumps straight to its targets
        /// instead of easing.
        /// </summary>
        bool isResetting = false;
        public Button mirroredButton;
        public Chain mirroredChain;
        public Goal mirroredGoalA;
        public float mirroredGoalATransparencyTarget;
        public Goal mirroredGoalB;
        public float mirroredGoalBTransparencyTarget;
        public Goal mirroredGoalC;
        public float mirroredGoalCTransparencyTarget;
        public Goal mirroredGoalD;
        public float mirroredGoalDTransparencyTarget;
        public Key mirroredPrimaryKey;
        public float mirroredPrimaryKeyTransparencyTarget;
        public Key mirroredSecondaryKey;
        public float mirroredSecondaryKeyTransparencyTarget;
        public Vortex mirroredVortex;
        public float mirroredVortexTransparencyTarget;
        public SingleImageScenery veilCurtain;
        public float veilTransparencyTarget;

        public World4Level2()
            : base(LevelTitle.World4Level2, 0.007f, GameWorld.EnableDarkWorlds ? new Vector2(0f, -500f) : new Vector2(-410.2396f, -285.8387f))
        {
            // Shadow rendering is paused for the whole build and resumed at the end.
            ShadowDisplay.StopThread();

            this.camera = new Camera(new Vector2(534f, 498f), 890f);

            // The normal fly-through visits the ball area, the exit door at (457, 124) and the
            // player spawn, then settles on (561, 552).
            if (!GameWorld.EnableDarkWorlds)
            {
                this.camera.cinematics.Add(new Vector2(198.7902f, 384.242f), 4.103841f, 2.5f, 0f);
                this.camera.cinematics.Add(new Vector2(198.7902f, 384.242f), 4.103841f, 2.5f, 1.25f);
                this.camera.cinematics.Add(new Vector2(457f, 124f), 4.103841f, 2.5f, 0.6f);
                // Count is 3 here, so DoorUnlockFrame names the frame added on the next line,
                // which sits on the exit door.
                this.camera.cinematics.DoorUnlockFrame = this.camera.cinematics.Count;
                this.camera.cinematics.Add(new Vector2(457f, 124f), 4.103841f, 2.5f, 0.5f);
                this.camera.cinematics.Add(new Vector2(283.339f, 226.1184f), 4.103841f, 2.5f, 0.85f);
                this.camera.cinematics.Add(new Vector2(561f, 552f), 4.103841f, 0.8089888f, 1.5f);
            }
            else
            {
                // The dark fly-through visits mirrored doors B, A and C, a point near door D, the
                // exit door at (286, 283) and the spawn, then settles on (561, 552) like the
                // normal form.
                this.camera.cinematics.Add(new Vector2(661f, 322f), MathHelper.Pi, 2.5f, 0f);
                this.camera.cinematics.Add(new Vector2(661f, 322f), MathHelper.Pi, 2.5f, 1.25f);
                this.camera.cinematics.Add(new Vector2(802f, 575f), MathHelper.Pi, 2.5f, 1.25f);
                this.camera.cinematics.Add(new Vector2(802f, 575f), MathHelper.Pi, 2.5f, 0.25f);
                this.camera.cinematics.Add(new Vector2(465f, 758f), MathHelper.Pi, 2.5f, 1.25f);
                this.camera.cinematics.Add(new Vector2(465f, 758f), MathHelper.Pi, 2.5f, 0.4f);
                // Count is 6 here, so DoorUnlockFrame names the frame added next, the second hold
                // on door C's position.
                this.camera.cinematics.DoorUnlockFrame = this.camera.cinematics.Count;
                this.camera.cinematics.SecondDoorUnlockFrameDifference = 5;
                this.camera.cinematics.Add(new Vector2(465f, 758f), MathHelper.Pi, 2.5f, 0.25f);
                this.camera.cinematics.Add(new Vector2(284f, 524f), MathHelper.Pi, 2.5f, 1.25f);
                this.camera.cinematics.Add(new Vector2(284f, 524f), MathHelper.Pi, 2.5f, 0.25f);
                this.camera.cinematics.Add(new Vector2(286f, 283f), MathHelper.Pi, 2.5f, 0.9f);
                this.camera.cinematics.Add(new Vector2(286f, 283f), MathHelper.Pi, 2.5f, 0.3f);
                this.camera.cinematics.Add(new Vector2(286f, 283f), MathHelper.Pi, 2.5f, 0.3f);
                this.camera.cinematics.Add(new Vector2(606.481f, 274.1568f), MathHelper.Pi, 2.5f, 0.85f);
                this.camera.cinematics.Add(new Vector2(561f, 552f), MathHelper.Pi, 0.8089888f, 1.5f);
            }

            this.camera.cinematics.Run();

            this.background = new BackgroundManager(this,
                ImageType.BackgroundSea); // the background that will always be there
            // The backtrack manager exists only in dark mode; every later use of previousStates is
            // likewise inside a dark-mode branch.
            if (GameWorld.EnableDarkWorlds) this.previousStates = new MirroredW4L2BacktrackStateBacktrackStateManager(this);

            // Goals go in first, because AddAdditionalLevelObjects hands this.goal and
            // mirroredGoalC to the keys it creates.
            this.AddGoal();
            this.SetPlayerSpawnPoint();
            this.AddStaticPlatforms();
            this.AddNonStaticBlocks();
            this.AddAdditionalLevelObjects();

            // Reset runs after every object exists, because its dark branch configures the vortex,
            // keys, ball, button and helper platform.
            this.Reset();

            GameWorld.audioManager.LoadSong("Water Prelude", "Music\\Water Prelude");
            GameWorld.audioManager.SongPlay("Water Prelude", true);

            ShadowDisplay.ResumeThread();
        }

        public override void AddGoal()
        {
            base.AddGoal();

            // Normal form: one exit door leading to the next level.
            if (!GameWorld.EnableDarkWorlds)
            {
                LevelObjects.Add(goal = new Goal(this, new Vector2(457f, 124f), 4.712388980384691f, 0.2002f, LevelManager.GetNextLevel(this.levelTitle), ImageType.Doorway, true, false));
                goal.EnterAngle = 0.5f;
            }
            else
            {
                // Four mirrored doors with no target level (LevelTitle.Null) act as state
                // switches, and OverlayNumber labels them 1 to 4. Opening one is detected through
                // HasBeenOpened in UpdateMirroredConfigurationAndDoors.
                this.LevelObjects.Add(this.mirroredGoalA = new Goal(this, new Vector2(802f, 575f), -1.289159012004005f, 0.2002f, LevelTitle.Null, ImageType.Doorway, true, false));
                this.mirroredGoalA.OverlayNumber = 1;
                this.LevelObjects.Add(this.mirroredGoalB = new Goal(this, new Vector2(661f, 322f), -2.089159012004005f, 0.07f, LevelTitle.Null, ImageType.Doorway, true, false));
                this.mirroredGoalB.OverlayNumber = 2;
                this.LevelObjects.Add(this.mirroredGoalC = new Goal(this, new Vector2(465f, 758f), 0.25243347883224487f, 0.2002f, LevelTitle.Null, ImageType.Doorway, false, false));
                this.mirroredGoalC.OverlayNumber = 3;
                this.LevelObjects.Add(this.mirroredGoalD = new Goal(this, new Vector2(296f, 527f), 1.0524334907531738f, 0.2002f, LevelTitle.Null, ImageType.Doorway, true, false));
                this.mirroredGoalD.OverlayNumber = 4;

                // The real exit in dark mode; it is unlocked by mirroredPrimaryKey, built in
                // AddAdditionalLevelObjects.
                this.LevelObjects.Add(goal = new Goal(this, new Vector2(286f, 283f), -4.104534053802490f, 0.2002f, LevelManager.GetNextLevel(this.levelTitle), ImageType.Doorway, false, false));
            }
        }

        public override void AddNonStaticBlocks()
        {
            base.AddNonStaticBlocks();
        }

        public override void AddStaticPlatforms()
        {
            base.AddStaticPlatforms();

            // basePlatform is kept so the dark-mode button can be made to ignore its body.
            this.PhysicalBodies.Add(this.basePlatform = new Platform(this, 0.4f, new Vector2(0f, 0f), 0f, ImageType.W3L1Piece1, ImageType.Blank, Vector2.Zero, 0.71428573f));
            this.PhysicalBodies.Add(new Platform(this, 0.4f, new Vector2(509f, -52f), 0f, BoxStatic.Get(BoxType.box1by1), true));

            if (GameWorld.EnableDarkWorlds)
            {
                // buttonHelperPlatform exists only in dark mode. Its collision with the player is
                // switched off by SetMirroredConfiguration and back on only in state 1.
                this.PhysicalBodies.Add(this.buttonHelperPlatform = new Platform(this, 0.4f, new Vector2(454f, -44f), 0.15f, BoxStatic.Get(BoxType.box1by1), true, true));
                this.PhysicalBodies.Add(new Platform(this, 0f, new Vector2(613f, 1155f), -0.15f, BoxStatic.Get(BoxType.box3by3), true, true));
                this.PhysicalBodies.Add(new Platform(this, 0f, new Vector2(704f, 1139f), -0.25f, BoxStatic.Get(BoxType.box3by3), true, true));
                this.PhysicalBodies.Add(new Platform(this, 0f, new Vector2(788f, 1113f), -0.35f, BoxStatic.Get(BoxType.box3by3), true, true));
            }

            this.PhysicalBodies.Add(new Platform(this, 0f, new Vector2(371f, -204f), -0.3f, BoxStatic.Get(BoxType.box3by3), true, true));
            this.PhysicalBodies.Add(new Platform(this, 0f, new Vector2(382f, -214f), -0.4f, BoxStatic.Get(BoxType.box3by3), true, true));
            this.PhysicalBodies.Add(new Platform(this, 0f, new Vector2(227f, -144f), -0.5f, BoxStatic.Get(BoxType.box3by3), true, true));
        }

        public override void AddAdditionalLevelObjects()
        {
            base.AddAdditionalLevelObjects();

            // One empty list is shared by all four trigger regions and passed for both list
            // parameters.
            List<PhysicalBody> collisions = new List<PhysicalBody>();

            this.LevelObjects.Add(new EscherianTriggerRegion(this, BoxStatic.Get(BoxType.box1by1), new Vector2(603f, 294f), collisions, collisions, 0.19f));
            this.LevelObjects.Add(new EscherianTriggerRegion(this, BoxStatic.Get(BoxType.box1by1), new Vector2(425f, 221f), collisions, collisions, 0.5f));
            this.LevelObjects.Add(new EscherianTriggerRegion(this, BoxStatic.Get(BoxType.box1by1), new Vector2(781f, 355f), collisions, collisions, 0.5f));
            this.LevelObjects.Add(new EscherianTriggerRegion(this, BoxStatic.Get(BoxType.box6by3), new Vector2(596f, 654f), collisions, collisions, 0.5f));

            // The normal-form ball is built here; the dark form builds its own ball later, so the
            // ball field is set in both forms.
            if (!GameWorld.EnableDarkWorlds)
            {
                this.DynamicBodies.Add(this.ball = new DeathBall(this, 0.5f, new Vector2(201.9831f, 369.0787f), 4.448662714609451f, GravityPlane.PlaneA));
                ball.UseBlueOverlay = true;
            }

            this.LevelObjects.Add(new SingleImageScenery(this, 0.2f, ImageType.W3L1Background1, new Vector2(474f, 505f), 0f, 0.71428573f));
            this.LevelObjects.Add(this.backgroundHack = new SingleImageScenery(this, 0.2001f, ImageType.W3L1Background2, new Vector2(574f, 505f), 0f, 0.71428573f));
            this.LevelObjects.Add(this.veilCurtain = new SingleImageScenery(this, 0.87f, ImageType.W3L1Blue, new Vector2(552f, 571f), 0f));
            this.LevelObjects.Add(new SingleImageScenery(this, 0.81f, ImageType.W3L1Overlay1, new Vector2(-312.25f, 176.25f), 0f, 0.71428573f));
            this.LevelObjects.Add(new SingleImageScenery(this, 0.82f, ImageType.W3L1Overlay2, new Vector2(538.75f, 107.75f), 0f, 0.71428573f));
            this.LevelObjects.Add(new SingleImageScenery(this, 0.83f, ImageType.W3L1Overlay3, new Vector2(1375f, 150.5f), 0f, 0.71428573f));
            this.LevelObjects.Add(new SingleImageScenery(this, 0.84f, ImageType.W3L1Overlay4, new Vector2(1375f, 784.5f), 0f, 0.71428573f));
            this.LevelObjects.Add(new SingleImageScenery(this, 0.85f, ImageType.W3L1Overlay5, new Vector2(536.25f, 935.5f), 0f, 0.71428573f));
            this.LevelObjects.Add(new SingleImageScenery(this, 0.86f, ImageType.W3L1Overlay6, new Vector2(-308.75f, 809.5f), 0f, 0.71428573f));

            // The normal form's gravity controller drives the ball on PlaneA and is not kept in a
            // field. gravityPlaneController is set only in dark mode, where it starts with no
            // bodies.
            if (!GameWorld.EnableDarkWorlds) this.LevelObjects.Add(new GravityPlaneController(this, new Vector2(-1.5f, 1f), GravityPlane.PlaneA, new DynamicBody[] { ball }));
            else
            {
                this.LevelObjects.Add(this.gravityPlaneController = new GravityPlaneController(this, new Vector2(0f, -1f), GravityPlane.PlaneD, new DynamicBody[] { }));
                this.gravityPlaneController.DoNotUpdateEffect = true;
            }

            // CopyTo fills a fresh array, so the scale by 0.8 and the rotation by -0.5 act on a
            // copy rather than on the value BoxStatic.Get returns.
            Vector2[] vertices = new Vector2[4];
            BoxStatic.Get(BoxType.box6by1).CopyTo(vertices);
            Vertices vertices2 = new Vertices(vertices);
            Vector2 regionScale = Vector2.One * 0.8f;
            vertices2.Scale(ref regionScale);
            vertices2.Rotate(-0.5f);
            this.LevelObjects.Add(new GravityPlaneControlRegion(this, vertices2, new Vector2(543f, 579f)));

            // A six-point outline, recentred on its centroid and then halved, so its 5337-wide
            // span becomes 2668.5 wide. It shapes a platform whose body is disabled and used only
            // as a rain collision body.
            Vertices vertices3 = new Vertices(new Vector2[]
            {
                new Vector2(333f, 2942f),
                new Vector2(3000f, 1496f),
                new Vector2(5670f, 2942f),
                new Vector2(5670f, 3068f),
                new Vector2(3000f, 4517f),
                new Vector2(333f, 3068f)
            });
            Vector2 centroidOffset = -vertices3.GetCentroid();
            vertices3.Translate(ref centroidOffset);
            Vector2 trackerScale = new Vector2(0.5f, 0.5f);
            vertices3.Scale(ref trackerScale);
            Platform trackerPlatform = new Platform(this, 0f, new Vector2(525f, 500f), 0f, vertices3, false, true);
            trackerPlatform.body.Enabled = false;

            RaindropManager raindropManager;

            // Dark mode runs two rain managers, on PlaneC and PlaneD, and normal mode one on
            // PlaneA. Every one of them is given the same tracker body for rain collision.
            if (GameWorld.EnableDarkWorlds)
            {
                this.LevelObjects.Add(raindropManager = new RaindropManager(this, 0.9f, GravityPlane.PlaneC, 1.5f, false, new ContainingArea(new InfiniteArea()), 4f));
                raindropManager.AddBodyForRainCollision(trackerPlatform.body);

                this.LevelObjects.Add(raindropManager = new RaindropManager(this, 0.9f, GravityPlane.PlaneD, 1.5f, false, new ContainingArea(new InfiniteArea()), 4f));
                raindropManager.AddBodyForRainCollision(trackerPlatform.body);
            }
            else
            {
                this.LevelObjects.Add(raindropManager = new RaindropManager(this, 0.9f, GravityPlane.PlaneA, 1.5f, false, new ContainingArea(new InfiniteArea())));
                raindropManager.AddBodyForRainCollision(trackerPlatform.body);
            }

            // Each trigger box is paired with a separate region placed elsewhere and handed to it.
            this.LevelObjects.Add(new ShadowIgnoreTriggerRegion(this, BoxStatic.Get(BoxType.box1by1), new Vector2(642f, 294f), new ShadowIgnoreRegion(this, BoxStatic.Get(BoxType.box1by1), new Vector2(631f, 140f))));
            this.LevelObjects.Add(new ShadowIgnoreTriggerRegion(this, BoxStatic.Get(BoxType.box1by1), new Vector2(468f, 213f), new ShadowIgnoreRegion(this, BoxStatic.Get(BoxType.box1by1), new Vector2(585f, 287f))));

            if (GameWorld.EnableDarkWorlds)
            {
                // The vortex is created first because the button's delegate and the chain both
                // refer to it.
                this.LevelObjects.Add(this.mirroredVortex = new Vortex(this, new Vector2(670f, 742f), 135f, true));
                mirroredVortex.OverrideDistortionEffectCode = true;

                // Pressing the button runs a FieldEnablingDelegate on the vortex, and the button
                // ignores the base platform it is mounted against.
                this.LevelObjects.Add(this.mirroredButton = new Button(this, 0.41f, new ILevelActionDelegate[]
                {
                    new FieldEnablingDelegate(mirroredVortex)
                }, new Vector2(544f, 98f), MathHelper.Pi * -0.5f, ImageType.ButtonFront, ImageType.ButtonBack, ImageType.ButtonMiddle, 0.8f));
                mirroredButton.ButtonUpForceDelta = 27000f;
                mirroredButton.IgnoreCollisionWith(this.basePlatform.body);

                // The primary key is tied to the exit goal and hangs from a chain anchored at
                // (686, 840) that also knows the vortex. The secondary key is tied to mirrored
                // door C.
                this.DynamicBodies.Add(this.mirroredPrimaryKey = new Key(this, 0.6f, this.goal, new Vector2(562f, 700f), 0f, GravityPlane.Normal, false));
                this.LevelObjects.Add(this.mirroredChain = new Chain(this, this.mirroredPrimaryKey, new Vector2(686f, 840f), 0.075f));
                this.mirroredChain.vortex = this.mirroredVortex;
                this.DynamicBodies.Add(this.mirroredSecondaryKey = new Key(this, 0.61f, this.mirroredGoalC, new Vector2(555.1533f, 865.8514f), 1.577078890800476f, GravityPlane.PlaneC, false));
                // The dark-mode ball sits on PlaneD, the plane the gravity controller above was
                // given.
                this.DynamicBodies.Add(this.ball = new DeathBall(this, 0.62f, new Vector2(407.5464f, 794.1757f), -1.9320310354232788f, GravityPlane.PlaneD));
                this.LevelObjects.Add(new SingleImageScenery(this, 0.9f, ImageType.VortexBlock, new Vector2(615f, 157f), MathHelper.PiOver2, 0.425f));
            }
        }

        public override void SetPlayerSpawnPoint()
        {
            base.SetPlayerSpawnPoint();

            // Each form's spawn matches one of its camera's final fly-through frames.
            if (!GameWorld.EnableDarkWorlds)
            {
                this.PlayerStartPosition = new Vector2(283.339f, 226.1184f);
                this.PlayerStartRotation = -4.104534f;
            }
            else
            {
                this.PlayerStartPosition = new Vector2(606.481f, 274.1568f);
                this.PlayerStartRotation = -9.362558960914612f;
            }
        }

        /// <summary>
        /// Rebuilds the level state. Dark mode always restarts in state 1 and snaps every
        /// transparency to its target.
        /// </summary>
        public override void Reset()
        {
            ShadowDisplay.StopThread();

            base.Reset();
            if (!GameWorld.EnableDarkWorlds)
            {
                // The normal ball is made not to collide with the player's body.
                this.ball.IgnoreCollisionWith(GameWorld.player.body);
            }
            else
            {
                // The backtrack history is cleared first, so a backtrack cannot restore frames
                // from before the reset.
                this.previousStates.Clear();
                this.isResetting = true;

                // With isResetting set, UpdateMirroredVariables copies each target directly. So
                // state 1 is fully visible at once, instead of fading in over many frames.
                this.SetMirroredConfiguration(1); // to initialize the transparency values and collision behavior appropriately
                this.UpdateMirroredVariables();

                this.isResetting = false;

                // The secondary key and the ball are kept out of the vortex's effect. The pairs
                // below are set to ignore each other, so inactive or faded objects do not push one
                // another.
                this.mirroredVortex.DisableDynamicBody(this.mirroredSecondaryKey);
                this.mirroredVortex.DisableDynamicBody(this.ball);
                this.mirroredButton.IgnoreCollisionWith(this.mirroredSecondaryKey.body);
                this.buttonHelperPlatform.IgnoreCollisionWith(this.mirroredSecondaryKey.body);
                this.buttonHelperPlatform.IgnoreCollisionWith(this.ball.body);
                this.ball.IgnoreCollisionWith(this.mirroredSecondaryKey.body);
                this.ball.IgnoreCollisionWith(this.mirroredPrimaryKey.body);
                this.mirroredPrimaryKey.IgnoreCollisionWith(this.mirroredSecondaryKey.body);
            }

            ShadowDisplay.ResumeThread();
        }

        /// <summary>
        /// Dark-mode ordering matters: reapply the state when backtracking ends, run the door logic
        /// and easing only while time moves forward, then either restore or record a frame before
        /// base.Update.
        /// </summary>
        public override void Update()
        {
            if (GameWorld.EnableDarkWorlds)
            {
                if (TimeBacktracker.JustGotDone())
                {
                    // The frame backtracking finishes, the flags and targets are rebuilt from
                    // whatever MirroredModeConfiguration holds at that point.
                    this.SetMirroredConfiguration(this.MirroredModeConfiguration);
                }

                if (!TimeBacktracker.IsActive())
                {
                    this.UpdateMirroredConfigurationAndDoors();
                    this.UpdateMirroredVariables();
                }

                if (TimeBacktracker.IsActive())
                {
                    // While backtracking, one saved frame is popped and applied each update, and
                    // nothing new is recorded.
                    this.previousStates.PopAndSet();
                }
                else
                {
                    this.previousStates.Push(); // save for backtrack
                }
            }

            base.Update();

            if (GameWorld.EnableDarkWorlds)
            {
                // The veil follows the controller's effect factor: factor 0 gives 0.3 and factor 1
                // gives 1, so the veil is never fully clear.
                this.veilCurtain.Transparency = MathHelper.Lerp(FadedOutTransparency, 1f, this.gravityPlaneController.effect.Factor);
            }
        }

        /// <summary>
        /// Eases each object's live transparency toward its target, one step per call. It also
        /// recomputes the vortex target each call, so in state 2 the vortex shows or hides as the
        /// button rises or is pressed.
        /// </summary>
        public void UpdateMirroredVariables()
        {
            this.mirroredVortexTransparencyTarget = (this.MirroredModeConfiguration == 2 && this.mirroredButton.ButtonIsUp()) ? 1f : 0f;

            // The ball's target is rescaled from [0.3, 1] to [0.3333, 1]. A target of 0.3 gives
            // (0.3-0.3)/0.7 = 0 and so 0.3333, while a target of 1 gives 1. The button itself uses
            // the unscaled target.
            float ballButtonsTransparencyTarget = MathHelper.Lerp(0.3333f, 1f, (this.deathBallTransparencyTarget - FadedOutTransparency) / (1f - FadedOutTransparency));

            // The veil target drives the gravity controller's effect factor, which Update then
            // maps onto the veil curtain.
            this.UpdateTransparencyValue(ref this.gravityPlaneController.effect.Factor, ref this.veilTransparencyTarget);
            this.UpdateTransparencyValue(ref this.mirroredVortex.effect.Factor, ref this.mirroredVortexTransparencyTarget);
            this.UpdateTransparencyValue(ref this.mirroredPrimaryKey.ExternalTransparencyOverride, ref this.mirroredPrimaryKeyTransparencyTarget);
            // The chain fades with the primary key, using the same target.
            this.UpdateTransparencyValue(ref this.mirroredChain.Transparency, ref this.mirroredPrimaryKeyTransparencyTarget);
            this.UpdateTransparencyValue(ref this.mirroredSecondaryKey.ExternalTransparencyOverride, ref this.mirroredSecondaryKeyTransparencyTarget);
            this.UpdateTransparencyValue(ref this.ball.Transparency, ref ballButtonsTransparencyTarget);
            this.UpdateTransparencyValue(ref this.mirroredButton.Transparency, ref this.deathBallTransparencyTarget);

            this.UpdateTransparencyValue(ref this.goal.Transparency, ref this.goalTransparencyTarget);
            this.UpdateTransparencyValue(ref this.mirroredGoalA.Transparency, ref this.mirroredGoalATransparencyTarget);
            this.UpdateTransparencyValue(ref this.mirroredGoalB.Transparency, ref this.mirroredGoalBTransparencyTarget);
            this.UpdateTransparencyValue(ref this.mirroredGoalC.Transparency, ref this.mirroredGoalCTransparencyTarget);
            this.UpdateTransparencyValue(ref this.mirroredGoalD.Transparency, ref this.mirroredGoalDTransparencyTarget);
        }

        /// <summary>
        /// Exponential easing: each call moves 5% of the way to the target. From 0.3 toward 1 the
        /// next value is 0.3*0.95 + 0.05 = 0.335. Values past 0.9999 or under 0.0001 snap to 1 or
        /// 0.
        /// </summary>
        private void UpdateTransparencyValue(ref float transparency, ref float target)
        {
            if (this.isResetting)
            {
                transparency = target;
                return;
            }
            
            transparency = transparency * 0.95f + 0.05f * target;
            if (transparency > 0.9999f)
            {
                transparency = 1f;
            }
            else if (transparency < 0.0001f)
            {
                transparency = 0f;
            }
        }

        /// <summary>
        /// Applies one dark-mode state. Every door, key, ball, button, vortex and gravity flag is
        /// first set to its off or faded baseline, and the switch then turns on only what that
        /// state allows. So no flag carries over from the previous state.
        /// </summary>
        private void SetMirroredConfiguration(int newConfiguration)
        {
            // Baseline: vortex ignores the player, gravity effect off, keys locked, ball harmless,
            // and the button and helper platform pass through the player.
            this.mirroredVortex.DisableDynamicBody(GameWorld.player);
            this.gravityPlaneController.IsOn = false;
            this.mirroredPrimaryKey.CanBePickedUp = false;
            this.mirroredSecondaryKey.CanBePickedUp = false;
            this.ball.NeverKillPlayer = true;
            this.mirroredButton.IgnoreCollisionWith(GameWorld.player.body);
            this.buttonHelperPlatform.IgnoreCollisionWith(GameWorld.player.body);

            this.deathBallTransparencyTarget = FadedOutTransparency;
            this.mirroredVortexTransparencyTarget = 0f;
            this.mirroredPrimaryKeyTransparencyTarget = FadedOutTransparency;
            this.mirroredSecondaryKeyTransparencyTarget = FadedOutTransparency;
            this.goalTransparencyTarget = FadedOutTransparency;
            // While easing, the veil factor approaches 0.0001 from above and stays above it. So it
            // settles near zero without reaching the 0.0001 snap to 0 in UpdateTransparencyValue.
            this.veilTransparencyTarget = 0.0001f;
            this.mirroredGoalATransparencyTarget = FadedOutTransparency;
            this.mirroredGoalBTransparencyTarget = FadedOutTransparency;
            this.mirroredGoalCTransparencyTarget = FadedOutTransparency;
            this.mirroredGoalDTransparencyTarget = FadedOutTransparency;

            this.goal.CanDoorBeOpened = false;
            this.mirroredGoalA.CanDoorBeOpened = false;
            this.mirroredGoalB.CanDoorBeOpened = false;
            this.mirroredGoalC.CanDoorBeOpened = false;
            this.mirroredGoalD.CanDoorBeOpened = false;

            switch (newConfiguration)
            {
                // State 0: exit door, doors B and C, and the secondary key are active.
                case 0: // alpha
                    this.mirroredGoalBTransparencyTarget = 1f;
                    this.mirroredGoalCTransparencyTarget = 1f;
                    this.goalTransparencyTarget = 1f;
                    this.mirroredSecondaryKeyTransparencyTarget = 1f;

                    this.goal.CanDoorBeOpened = true;
                    this.mirroredGoalB.CanDoorBeOpened = true;
                    this.mirroredGoalC.CanDoorBeOpened = true;
                    this.mirroredSecondaryKey.CanBePickedUp = true;
                    break;

                // State 1: doors A and D are active, the ball can kill, and the button and its
                // helper platform collide with the player again.
                case 1:
                    this.mirroredGoalATransparencyTarget = 1f;
                    this.mirroredGoalDTransparencyTarget = 1f;
                    this.deathBallTransparencyTarget = 1f;

                    this.mirroredGoalA.CanDoorBeOpened = true;
                    this.mirroredGoalD.CanDoorBeOpened = true;
                    this.ball.NeverKillPlayer = false;
                    this.mirroredButton.ResetCollisionWith(GameWorld.player.body);
                    this.buttonHelperPlatform.ResetCollisionWith(GameWorld.player.body);
                    break;

                // State 2: door A and the primary key are active, and the vortex acts on the
                // player. The vortex is visible only while the button is up.
                case 2:
                    this.mirroredVortexTransparencyTarget = this.mirroredButton.ButtonIsUp() ? 1f : 0f;
                    this.mirroredGoalATransparencyTarget = 1f;
                    this.mirroredPrimaryKeyTransparencyTarget = 1f;

                    this.mirroredVortex.EnableDynamicBody(GameWorld.player);
                    this.mirroredGoalA.CanDoorBeOpened = true;
                    this.mirroredPrimaryKey.CanBePickedUp = true;
                    break;

                // State 3 and any other value: the veil and gravity effect are on, and only door B
                // is open.
                default: // omega
                    this.veilTransparencyTarget = 1f;
                    this.mirroredGoalBTransparencyTarget = 1f;

                    this.mirroredGoalB.CanDoorBeOpened = true;
                    this.gravityPlaneController.IsOn = true;
                    break;
            }

            // The mode is stored last, so MirroredModeConfiguration always names the state whose
            // flags were just applied.
            this.MirroredModeConfiguration = newConfiguration;
        }

        /// <summary>
        /// Moves between states when a door in the current state reports it was opened. Routes: 0
        /// goes to 1 by door B and to 2 by door C; 1 goes to 0 by door A and to 3 by door D; 2 goes
        /// to 0 by door A; 3 goes to 1 by door B.
        /// </summary>
        private void UpdateMirroredConfigurationAndDoors()
        {
            if (this.MirroredModeConfiguration == 0) // alpha
            {
                if (this.mirroredGoalB.HasBeenOpened)
                {
                    // The opened flag is cleared before switching, so one opening causes one
                    // transition. The else-if means at most one door is acted on per frame.
                    this.mirroredGoalB.HasBeenOpened = false;
                    this.SetMirroredConfiguration(1);
                }
                else if (this.mirroredGoalC.HasBeenOpened)
                {
                    this.mirroredGoalC.HasBeenOpened = false;
                    this.SetMirroredConfiguration(2);
                }
            }
            else if (this.MirroredModeConfiguration == 1)
            {
                if (this.mirroredGoalA.HasBeenOpened)
                {
                    this.mirroredGoalA.HasBeenOpened = false;
                    this.SetMirroredConfiguration(0);
                }
                else if (this.mirroredGoalD.HasBeenOpened)
                {
                    this.mirroredGoalD.HasBeenOpened = false;
                    this.SetMirroredConfiguration(3);
                }
            }
            else if (this.MirroredModeConfiguration == 2)
            {
                if (this.mirroredGoalA.HasBeenOpened)
                {
                    this.mirroredGoalA.HasBeenOpened = false;
                    this.SetMirroredConfiguration(0);
                }
            }
            else if (this.MirroredModeConfiguration == 3)
            {
                if (this.mirroredGoalB.HasBeenOpened)
                {
                    this.mirroredGoalB.HasBeenOpened = false;
                    this.SetMirroredConfiguration(1);
                }
            }
        }
    }
}
