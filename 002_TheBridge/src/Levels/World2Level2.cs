/*
 * Builds and runs a two-door puzzle level in one of two layouts, chosen by
 * GameWorld.EnableDarkWorlds. The plain layout has a vortex that the game clock switches on and
 * off, and a key chained near the exit door. The mirrored layout has seven extra doors that lead
 * to no level. Opening one of them switches the level between five numbered configurations, and
 * each configuration decides which objects are active. The constructor builds the camera
 * cinematics, then calls AddGoal, SetPlayerSpawnPoint, AddStaticPlatforms, AddNonStaticBlocks and
 * AddAdditionalLevelObjects in that order, and finishes with Reset. In mirrored mode, Update calls
 * SetMirroredConfiguration to set the target fields and calls UpdateMirroredVariables to ease each
 * object's transparency toward them, while previousStates is pushed or popped every frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TheBridge.Rendering;
using TheBridge.Cameras;
using TheBridge.Levels.LevelActionDelegates;
using TheBridge.LevelObjects;
using TheBridge.LevelObjects.Mechanics;
using TheBridge.LevelObjects.Mechanics.Enums;
using TheBridge.LevelObjects.Platforms.Death;
using TheBridge.LevelObjects.Platforms.Standard;
using TheBridge.LevelObjects.PhysicalObjects;
using TheBridge.GameElements;
using TheBridge.Levels.Enums;
using TheBridge.Clock;
using TheBridge.WispManagement;
using FarseerPhysics.Dynamics;
using TheBridge.Screens;
using TheBridge.LevelObjects.Gravity;
using TheBridge.LevelObjects.SceneryObjects;

namespace TheBridge.Levels
{
    internal class World2Level2 : LevelBase
    {
        /// <summary>
        /// Default target for objects that are inactive in the current mirrored configuration. It
        /// is distinct from 0, which SetMirroredConfiguration uses to hide a door completely.
        /// </summary>
        private const float FadedOutTransparency = 0.30f;

        /// <summary>
        /// The *TransparencyTarget fields hold the values that UpdateMirroredVariables eases the
        /// matching objects toward. Only SetMirroredConfiguration writes them.
        /// </summary>
        public float ButtonTransparencyTarget;
        public float DeathBallTransparencyTarget;
        public float GoalTransparencyTarget;
        public float KeyTransparencyTarget;
        public Goal MirroredConfig0DoorLeft;
        public float MirroredConfig0DoorLeftTransparencyTarget;
        public Goal MirroredConfig0DoorRight;
        public float MirroredConfig0DoorRightTransparencyTarget;
        public Goal MirroredConfig1Door;
        public float MirroredConfig1DoorTransparencyTarget;
        public Goal MirroredConfig2Door;
        public float MirroredConfig2DoorTransparencyTarget;
        public Goal MirroredConfig3Door;
        public float MirroredConfig3DoorTransparencyTarget;
        public Goal MirroredConfig4DoorLeft;
        public float MirroredConfig4DoorLeftTransparencyTarget;
        public Goal MirroredConfig4DoorRight;
        public float MirroredConfig4DoorRightTransparencyTarget;
        /// <summary>
        /// Meaningful values are 0 to 4. SetMirroredConfiguration treats any value other than 0 to
        /// 3 like 4 before storing it here.
        /// </summary>
        public int MirroredModeConfiguration;
        public float VortexEffectTarget;
        public Button button;
        private Platform buttonHelperPlatform;
        public Chain chain;
        public SingleImageScenery chainLink;
        private SingleImageScenery coverup;
        public DeathBall deathBall;
        public Goal goal;
        /// <summary>
        /// Set only during Reset, so that UpdateTransparencyValue jumps straight to each target
        /// instead of fading.
        /// </summary>
        private bool isResetting;
        public Key key;
        private Platform mainPlatform;

        /// <summary>
        /// Created only when EnableDarkWorlds is set and null otherwise, so every use sits inside a
        /// dark-world check.
        /// </summary>
        private readonly MirroredW2L2BacktrackStateBacktrackStateManager previousStates;
        public Vortex vortex;

        public World2Level2()
            : base(
                LevelTitle.World2Level2, GameWorld.EnableDarkWorlds ? 0.0075f : 0.0055f,
                new Vector2(0f, 1f))
        {
            // The shadow thread is paused while the level is built and resumed at the end of the
            // constructor.
            ShadowDisplay.StopThread();

            camera = new Camera(BoxStatic.FromGridPosition(4.25f, 1.5f), 2091.5f);
            camera.CustomViewportMultiplier = 8/3f;

            if (!GameWorld.EnableDarkWorlds)
            {
                // Plain-layout cinematic frames. The order of the Add calls is the order in which
                // the frames play.
                camera.cinematics.Add(new Vector2(953, 295), 0, 2, 0);
                camera.cinematics.Add(new Vector2(953, 295), 0, 2, 1.25f);
                camera.cinematics.Add(new Vector2(467, 302), 0, 1.95f, 1f);
                camera.cinematics.Add(new Vector2(467, 302), 0, 1.95f, 0.6f);
                // Count is read before the next Add, so DoorUnlockFrame is the index of the frame
                // added next: 4 here, because four frames precede it.
                camera.cinematics.DoorUnlockFrame = camera.cinematics.Count;
                camera.cinematics.Add(new Vector2(467, 302), 0, 1.95f, 0.4f);
                camera.cinematics.Add(new Vector2(640, 281), 0, 2.35f, 1.15f);
            }
            else
            {
                // Mirrored-layout frames. They pass the door positions at grid 1 and grid 6 and
                // then the real goal at (1055, 104).
                camera.cinematics.Add(BoxStatic.FromGridPosition(1, 1.9f), 0, 2.5f, 0);
                camera.cinematics.Add(BoxStatic.FromGridPosition(1, 1.9f), 0, 2.5f, 1.25f);
                camera.cinematics.Add(BoxStatic.FromGridPosition(6, 1.9f), 0, 2.5f, 5);
                camera.cinematics.Add(BoxStatic.FromGridPosition(6, 1.9f), 0, 2.5f, 0.5f);
                camera.cinematics.Add(new Vector2(1055, 104), 0, 2.5f, 1f);
                camera.cinematics.Add(new Vector2(1055, 104), 0, 2.5f, 0.4f);
                // Six frames precede this one, so DoorUnlockFrame becomes 6.
                camera.cinematics.DoorUnlockFrame = camera.cinematics.Count;
                camera.cinematics.Add(new Vector2(1055, 104), 0, 2.5f, 0.4f);
                // This position is the same as the mirrored spawn point set in
                // SetPlayerSpawnPoint.
                camera.cinematics.Add(new Vector2(715, 375.2165f), 0, 2.5f, 0.75f);
            }

            // Both branches end on the camera's starting position from the constructor above, so
            // the cinematic returns to the normal view.
            camera.cinematics.Add(BoxStatic.FromGridPosition(4.25f, 1.5f), 0, 0.9180015f, 1.25f);

            // Runs only after every frame has been added.
            camera.cinematics.Run();

            background = new BackgroundManager(this, ImageType.BackgroundRuins);

            if (GameWorld.EnableDarkWorlds)
            {
                // The state manager is given this level before any objects exist. Reset clears it
                // and Update pushes or pops it.
                previousStates = new MirroredW2L2BacktrackStateBacktrackStateManager(this);
            }

            // The order matters: AddAdditionalLevelObjects passes goal to the key and uses
            // mainPlatform and buttonHelperPlatform, so the goal and the static platforms must
            // exist first.
            AddGoal();
            SetPlayerSpawnPoint();
            AddStaticPlatforms();
            AddNonStaticBlocks();
            AddAdditionalLevelObjects();

            // Reset runs last because it touches the key, the death ball and the doors that the
            // calls above create.
            Reset();

            GameWorld.audioManager.LoadSong("Air Prelude", "Music\\Air Prelude");
            GameWorld.audioManager.SongPlay("Air Prelude", true);

            ShadowDisplay.ResumeThread();
        }

        public override void AddGoal()
        {
            // Base setup runs first, and then this level adds its own doors.
            base.AddGoal();

            if (!GameWorld.EnableDarkWorlds)
            {
                // The plain layout has one exit door, which leads to the next level after this
                // one.
                LevelObjects.Add(
                    goal =
                    new Goal(
                        this, BoxStatic.FromGridPosition(1, 1.8f), 0, .31f,
                        LevelManager.GetNextLevel(levelTitle), ImageType.Doorway, false, false));
            }
            else
            {
                // In the mirrored layout the real exit is rotated by -π/2 and placed at (1055,
                // 104), where the mirrored cinematic pauses.
                LevelObjects.Add(
                    goal =
                    new Goal(
                        this, new Vector2(1055, 104), -(float)Math.PI / 2, .31f,
                        LevelManager.GetNextLevel(levelTitle), ImageType.Doorway, false));
                // The seven extra doors pass LevelTitle.Null, so they lead to no level. Their
                // HasBeenOpened flags are read by UpdateMirroredConfigurationAndDoors instead.
                // Config2Door and Config3Door share grid column 3, and Config0DoorRight and
                // Config4DoorRight share column 6.
                LevelObjects.Add(
                    MirroredConfig0DoorLeft =
                    new Goal(this, BoxStatic.FromGridPosition(1, 1.8f), 0, .31f, LevelTitle.Null, ImageType.Doorway, true));
                LevelObjects.Add(
                    MirroredConfig0DoorRight =
                    new Goal(
                        this, BoxStatic.FromGridPosition(6, 1.8f), 0, .31f, LevelTitle.Null, ImageType.Doorway, true));

                LevelObjects.Add(
                    MirroredConfig1Door =
                    new Goal(this, BoxStatic.FromGridPosition(5, 1.8f), 0, .31f, LevelTitle.Null, ImageType.Doorway, true));
                LevelObjects.Add(
                    MirroredConfig2Door =
                    new Goal(this, BoxStatic.FromGridPosition(3, 1.8f), 0, .31f, LevelTitle.Null, ImageType.Doorway, true));

                LevelObjects.Add(
                    MirroredConfig3Door =
                    new Goal(this, BoxStatic.FromGridPosition(3, 1.8f), 0, .31f, LevelTitle.Null, ImageType.Doorway, true));

                LevelObjects.Add(
                    MirroredConfig4DoorLeft =
                    new Goal(
                        this, BoxStatic.FromGridPosition(0, 1.8f), 0, .31f, LevelTitle.Null, ImageType.Doorway, true));
                LevelObjects.Add(
                    MirroredConfig4DoorRight =
                    new Goal(
                        this, BoxStatic.FromGridPosition(6, 1.8f), 0, .31f, LevelTitle.Null, ImageType.Doorway, true));

                // Each door gets its own overlay number. Config2Door and Config3Door both use 3,
                // and Config0DoorRight and Config4DoorRight both use 1, the same two pairs that
                // share a position.
                MirroredConfig0DoorLeft.OverlayNumber = 4;
                MirroredConfig0DoorRight.OverlayNumber = 1;
                MirroredConfig1Door.OverlayNumber = 2;
                MirroredConfig2Door.OverlayNumber = 3;
                MirroredConfig3Door.OverlayNumber = 3;
                MirroredConfig4DoorLeft.OverlayNumber = 5;
                MirroredConfig4DoorRight.OverlayNumber = 1;
            }
        }

        public override void AddStaticPlatforms()
        {
            base.AddStaticPlatforms();

            // The main platform's collision outline comes from the vertices of the W4L1Background1
            // image, which AddAdditionalLevelObjects also draws as scenery.
            PhysicalBodies.Add(
                mainPlatform =
                new Platform(
                    this, 0.49f, new Vector2(-93, 45), 0,
                    ObjectStatic.GetVertices(ImageType.W4L1Background1), true, false));

            if (GameWorld.EnableDarkWorlds)
            {
                // Exists only in the mirrored layout, next to the button. The key and the button
                // ignore it, and its collision with the player is switched off except in
                // configuration 2.
                PhysicalBodies.Add(
                    buttonHelperPlatform =
                    new Platform(
                        this, 0.0f, new Vector2(1214, 474), 0, BoxStatic.Get(BoxType.box1by1), true, true));
            }
        }

        public override void AddAdditionalLevelObjects()
        {
            base.AddAdditionalLevelObjects();

            if (!GameWorld.EnableDarkWorlds)
            {
                // In the plain layout the vortex sits at the camera's starting position, and
                // Update switches it on and off from the clock.
                LevelObjects.Add(
                    vortex = new Vortex(this, BoxStatic.FromGridPosition(4.25f, 1.5f), 230, true));

                // The key is tied to goal, which is why AddGoal must run before this method.
                DynamicBodies.Add(
                    key =
                    new Key(
                        this, 0.6f, goal, new Vector2(1075, 325), 0,
                        GravityPlane.Normal, false));
                // A chain holds the key to a fixed point, and the link base image is drawn near
                // that point.
                LevelObjects.Add(
                    new Chain(
                        this, key,
                        new Vector2(1145, 125)));
                LevelObjects.Add(
                    new SingleImageScenery(
                        this, 0.55f, ImageType.LinkBase,
                        new Vector2(1150, 144),
                        -(float)Math.PI / 2));
            }
            else
            {
                DynamicBodies.Add(
                    key =
                    new Key(
                        this, 0.4f, goal, new Vector2(-26.90327f, 420.7272f), -4.712768f,
                        GravityPlane.Normal, false));

                // The key passes through the helper platform. The loop gives every fixture of the
                // key's body a friction of 0.5.
                key.IgnoreCollisionWith(buttonHelperPlatform.body);
                for (int i = 0; i < key.body.FixtureList.Count; ++i)
                {
                    key.body.FixtureList[i].Friction = 0.5f;
                }

                LevelObjects.Add(
                    vortex = new Vortex(this, BoxStatic.FromGridPosition(.25f, 1.5f), 230, true));
                // UpdateMirroredVariables writes vortex.effect.Factor directly, by easing it
                // toward VortexEffectTarget.
                vortex.OverrideDistortionEffectCode = true;

                // Pressing the button runs a FieldEnablingDelegate on the vortex.
                LevelObjects.Add(
                    button =
                    new Button(
                        this, .35f, new ILevelActionDelegate[] { new FieldEnablingDelegate(vortex) },
                        new Vector2(1140, 345), -MathHelper.PiOver2, 
                        ImageType.ButtonFront,
                        ImageType.ButtonBack,
                        ImageType.ButtonMiddle,
                        .77f));
                // The button ignores the key, the main platform and the helper platform, so its
                // collision with the player is the one switched per configuration.
                button.drawOffset = Vector2.Zero;
                button.IgnoreCollisionWith(key.body);
                button.IgnoreCollisionWith(mainPlatform.body);
                button.IgnoreCollisionWith(buttonHelperPlatform.body);

                DynamicBodies.Add(
                    deathBall =
                    new DeathBall(
                        this, 0.55f, new Vector2(280, 384), 0,
                        GravityPlane.Normal));
                // The ball is drawn at half the perspective offset vector.
                deathBall.drawOffset = .5f * PerspectiveFinder.GetOffsetVector();

                // The chain anchors the death ball at (534, 438). Update pushes the ball and every
                // link of this chain each frame.
                LevelObjects.Add(
                    chain = new Chain(this, deathBall, new Vector2(534, 438), .45f));

                // Kept in a field so that UpdateMirroredVariables can fade the link base together
                // with the death ball.
                LevelObjects.Add(
                    chainLink = new SingleImageScenery(this, .505f, ImageType.LinkBase,
                        new Vector2(536, 445), 0));
            }

            // Eight 15-by-15 regions placed around the play area catch anything that falls off.
            LevelObjects.Add(
                new FallToInfinityRegion(
                    this, BoxStatic.Get(BoxType.box15by15), BoxStatic.FromGridPosition(-10, -10)));
            LevelObjects.Add(
                new FallToInfinityRegion(
                    this, BoxStatic.Get(BoxType.box15by15), BoxStatic.FromGridPosition(-10, 0)));
            LevelObjects.Add(
                new FallToInfinityRegion(
                    this, BoxStatic.Get(BoxType.box15by15), new Vector2(-1676, 1078)));
            LevelObjects.Add(
                new FallToInfinityRegion(
                    this, BoxStatic.Get(BoxType.box15by15), BoxStatic.FromGridPosition(2, -10)));
            LevelObjects.Add(
                new FallToInfinityRegion(
                    this, BoxStatic.Get(BoxType.box15by15), new Vector2(308, 2636)));
            LevelObjects.Add(
                new FallToInfinityRegion(
                    this, BoxStatic.Get(BoxType.box15by15), BoxStatic.FromGridPosition(15, -10)));
            LevelObjects.Add(
                new FallToInfinityRegion(
                    this, BoxStatic.Get(BoxType.box15by15), BoxStatic.FromGridPosition(15, 0)));
            LevelObjects.Add(
                new FallToInfinityRegion(
                    this, BoxStatic.Get(BoxType.box15by15), BoxStatic.FromGridPosition(15, 10)));

            // The overlay images use depths from 0.8 to 0.804 and the backgrounds use depths from
            // 0.2 to 0.202, so each image has its own layer value.
            LevelObjects.Add(
                new SingleImageScenery(
                    this, 0.8f, ImageType.W4L1Overlay1, new Vector2(387, 495), 0));
            LevelObjects.Add(
                new SingleImageScenery(
                    this, 0.801f, ImageType.W4L1Overlay2, new Vector2(1322, 495), 0));
            LevelObjects.Add(
                new SingleImageScenery(
                    this, 0.802f, ImageType.W4L1Overlay3, new Vector2(1545, 1232), 0));
            LevelObjects.Add(
                new SingleImageScenery(
                    this, 0.803f, ImageType.W4L1Overlay4, new Vector2(797, 1231), 0));
            LevelObjects.Add(
                new SingleImageScenery(
                    this, 0.804f, ImageType.W4L1Overlay5, new Vector2(348, 286), 0));

            LevelObjects.Add(
                new SingleImageScenery(
                    this, 0.2f, ImageType.W4L1Background1, new Vector2(362, 413), 0));
            LevelObjects.Add(
                new SingleImageScenery(
                    this, 0.201f, ImageType.W4L1Background2, new Vector2(1105, 254), 0));
            LevelObjects.Add(
                new SingleImageScenery(
                    this, 0.202f, ImageType.W4L1Background3, new Vector2(348, 286), 0));

            // Not added to LevelObjects. Draw draws it by hand, and only while the player is low
            // enough.
            coverup = new SingleImageScenery(
                this, 0.75f, ImageType.W4L1Coverup1, new Vector2(-12, 413), 0);

            // Every trigger region below receives this same empty list instance for both of its
            // list arguments.
            var dummy = new List<PhysicalBody>();

            // top wall
            LevelObjects.Add(
                new EscherianTriggerRegion(
                    this, BoxStatic.Get(BoxType.boxp5by3), new Vector2(475, 48), dummy, dummy, 0.81f,
                    true));
            LevelObjects.Add(
                new EscherianTriggerRegion(
                    this, BoxStatic.Get(BoxType.box3by3), new Vector2(163, -46), dummy,
                    dummy, 0.81f, true));

            // left wall
            LevelObjects.Add(
                new EscherianTriggerRegion(
                    this, BoxStatic.Get(BoxType.box3by3), new Vector2(-47, 488), dummy, dummy, 0.5f, true));

            // bottom wall
            LevelObjects.Add(
                new EscherianTriggerRegion(
                    this, BoxStatic.Get(BoxType.box6by3), new Vector2(897, 624), dummy, dummy, 0.5f, true));

            // right wall
            LevelObjects.Add(
                new EscherianTriggerRegion(
                    this, BoxStatic.Get(BoxType.box3by6), new Vector2(787, -177), dummy,
                    dummy, 0.5f, true));

            // The wisp appears only in the mirrored layout, and only until it has been picked up.
            if (GameWorld.EnableDarkWorlds && !WispManager.HasPickedUpWisp(WispType.MirroredPrecipice))
            {
                LevelObjects.Add(
                    new Wisp(this, .9f, new Vector2(367, 49), WispType.MirroredPrecipice));
            }
        }

        public override void SetPlayerSpawnPoint()
        {
            base.SetPlayerSpawnPoint();

            if (!GameWorld.EnableDarkWorlds)
            {
                // The plain spawn point. PlayerStartRotation is 0 in both layouts.
                PlayerStartPosition = new Vector2(355.954f, 375.2195f);
                PlayerStartRotation = 0;
            }
            else
            {
                // Matches the last mirrored cinematic frame before the camera returns to its
                // starting view.
                PlayerStartPosition = new Vector2(715, 375.2165f);
                PlayerStartRotation = 0;
            }
        }

        public override void Reset()
        {
            ShadowDisplay.StopThread();
            // The base reset runs first, and then this level's own rules are applied on top of it.
            base.Reset();

            GameWorld.player.LayerDepth = 0.5f;

            if (key != null)
            {
                // The player passes through the key. The null check covers any call that comes
                // before the key is created.
                key.IgnoreCollisionWith(GameWorld.player.body);
            }

            if (GameWorld.EnableDarkWorlds)
            {
                // The backtrack history is emptied so that a reset cannot be rewound into the
                // previous attempt.
                previousStates.Clear();

                // With isResetting set, UpdateMirroredVariables snaps every transparency to its
                // configuration-0 target instead of fading toward it.
                isResetting = true;

                SetMirroredConfiguration(0);
                UpdateMirroredVariables();

                isResetting = false;

                // The death ball passes through both the player and the key.
                deathBall.IgnoreCollisionWith(GameWorld.player.body);
                deathBall.IgnoreCollisionWith(key.body);
            }
            ShadowDisplay.ResumeThread();
        }

        public override void Update()
        {
            if (!GameWorld.EnableDarkWorlds)
            {
                // Runs only while not backtracking, so during a backtrack the vortex keeps
                // whatever on/off state it has.
                if (!TimeBacktracker.IsActive())
                {
                    // The clock value is split into six repeating windows, and the vortex is off
                    // only in the window with index 3. Under integer division, values from
                    // 31,500,000 to 41,999,999 give 3, so the vortex turns off there.
                    if ((GameClock.BacktrackNow / 10500000) % 6 == 3)
                    {
                        vortex.IsOn = false;
                    }
                    else
                    {
                        vortex.IsOn = true;
                    }
                }
            }

            if (GameWorld.EnableDarkWorlds)
            {
                // When backtracking ends, the flags, collision rules and targets are reapplied for
                // whatever MirroredModeConfiguration holds at that moment.
                if (TimeBacktracker.JustGotDone())
                {
                    SetMirroredConfiguration(MirroredModeConfiguration);
                }

                if (!TimeBacktracker.IsActive())
                {
                    // Switching configuration comes first, so the easing below moves toward the
                    // new targets in the same frame.
                    UpdateMirroredConfigurationAndDoors();
                    UpdateMirroredVariables();

                    // The force keeps the gravity's X component but caps its Y component at -150
                    // or lower, then scales the vector by 1,200,000. With gravity (0, 9.8), the
                    // force is (0, -180,000,000).
                    Vector2 dir = new Vector2(
                        physicsSimulator.Gravity[0].X,
                        Math.Min(-150, physicsSimulator.Gravity[0].Y)) * 1200000;

                    // The same force is applied to the ball and to each link of its chain.
                    deathBall.body.ApplyForce(dir);
                    for (int i = 0; i < chain.links.Length; ++i)
                    {
                        chain.links[i].Body.ApplyForce(dir);
                    }

                    if (!TimeBacktracker.IsActive()
                        && GameWorld.player.state != PlayerState.EnteringDoorway)
                    {
                        // Compares squared lengths so that no square root is needed. If the key
                        // leaves the camera's bounding circle, the key-fell-off level-over screen
                        // opens, unless the player is entering a doorway.
                        if ((key.body.Position - camera.AABBCenter).LengthSquared() >=
                            camera.BoundingCircleRadius*camera.BoundingCircleRadius)
                        {
                            LevelOverScreen.Scenerio = LevelResetScenerio.KeyFallOff;
                            GameWorld.screens.Add(new LevelOverScreen());
                        }
                    }
                }
                
                // History is recorded every frame outside backtracking and replayed while
                // backtracking. This runs after the configuration logic above has finished.
                if (TimeBacktracker.IsActive())
                {
                    previousStates.PopAndSet();
                }
                else
                {
                    previousStates.Push();
                }
            }

            // The base update runs after this level's own logic.
            base.Update();
        }

        private void UpdateTransparencyValue(ref float transparency, ref float target)
        {
            // During Reset the value jumps straight to the target.
            if (isResetting)
            {
                transparency = target;
                return;
            }

            // Each call moves the value 5% of the way toward the target. For example, 0.3 heading
            // toward 1 becomes 0.3·0.95 + 0.05 = 0.335.
            transparency = transparency*.95f + .05f*target;

            // Values close to 1 or 0 are snapped exactly. A target such as 0.30 is approached
            // without this snap.
            if (transparency > .9999f)
            {
                transparency = 1;
            }
            else if (transparency < .0001f)
            {
                transparency = 0;
            }
        }

        public void UpdateMirroredVariables()
        {
            // The vortex effect strength is eased with the same rule, so the vortex fades in and
            // out like the other objects.
            UpdateTransparencyValue(ref vortex.effect.Factor, ref VortexEffectTarget);

            UpdateTransparencyValue(ref deathBall.Transparency, ref DeathBallTransparencyTarget);
            // The chain link and the chain share the death ball's target, so all three fade
            // together.
            UpdateTransparencyValue(ref chainLink.Transparency, ref DeathBallTransparencyTarget);
            UpdateTransparencyValue(ref chain.Transparency, ref DeathBallTransparencyTarget);
            UpdateTransparencyValue(ref key.ExternalTransparencyOverride, ref KeyTransparencyTarget);
            UpdateTransparencyValue(ref button.Transparency, ref ButtonTransparencyTarget);
            UpdateTransparencyValue(ref goal.Transparency, ref GoalTransparencyTarget);

            UpdateTransparencyValue(
                ref MirroredConfig0DoorLeft.Transparency, ref MirroredConfig0DoorLeftTransparencyTarget);
            UpdateTransparencyValue(
                ref MirroredConfig0DoorRight.Transparency, ref MirroredConfig0DoorRightTransparencyTarget);

            UpdateTransparencyValue(
                ref MirroredConfig1Door.Transparency, ref MirroredConfig1DoorTransparencyTarget);

            UpdateTransparencyValue(
                ref MirroredConfig2Door.Transparency, ref MirroredConfig2DoorTransparencyTarget);

            UpdateTransparencyValue(
                ref MirroredConfig3Door.Transparency, ref MirroredConfig3DoorTransparencyTarget);

            UpdateTransparencyValue(
                ref MirroredConfig4DoorLeft.Transparency, ref MirroredConfig4DoorLeftTransparencyTarget);
            UpdateTransparencyValue(
                ref MirroredConfig4DoorRight.Transparency, ref MirroredConfig4DoorRightTransparencyTarget);
        }

        private void SetMirroredConfiguration(int newConfiguration)
        {
            // default structure is fading out unless otherwise specified

            vortex.DisableDynamicBody(GameWorld.player);
            // The key cannot be picked up and the death ball cannot kill the player until a
            // configuration below turns them on.
            key.CanBePickedUp = false;
            deathBall.NeverKillPlayer = true;

            // The player passes through the button and its helper platform in every configuration
            // except 2.
            button.IgnoreCollisionWith(GameWorld.player.body);
            buttonHelperPlatform.IgnoreCollisionWith(GameWorld.player.body);

            DeathBallTransparencyTarget = FadedOutTransparency;
            VortexEffectTarget = 0;
            ButtonTransparencyTarget = FadedOutTransparency;
            KeyTransparencyTarget = FadedOutTransparency;
            GoalTransparencyTarget = FadedOutTransparency;

            MirroredConfig0DoorLeftTransparencyTarget = FadedOutTransparency;
            MirroredConfig0DoorRightTransparencyTarget = FadedOutTransparency;
            MirroredConfig1DoorTransparencyTarget = FadedOutTransparency;
            MirroredConfig2DoorTransparencyTarget = FadedOutTransparency;
            MirroredConfig3DoorTransparencyTarget = FadedOutTransparency;
            MirroredConfig4DoorLeftTransparencyTarget = FadedOutTransparency;
            MirroredConfig4DoorRightTransparencyTarget = FadedOutTransparency;

            goal.CanDoorBeOpened = false;
            MirroredConfig0DoorLeft.CanDoorBeOpened = false;
            MirroredConfig0DoorRight.CanDoorBeOpened = false;
            MirroredConfig1Door.CanDoorBeOpened = false;
            MirroredConfig2Door.CanDoorBeOpened = false;
            MirroredConfig3Door.CanDoorBeOpened = false;
            MirroredConfig4DoorLeft.CanDoorBeOpened = false;
            MirroredConfig4DoorRight.CanDoorBeOpened = false;

            // override for specific configurations

            if (newConfiguration == 0)
            {
                // Configuration 0 offers the two doors at grid 1 and grid 6. A target of 0 hides
                // the listed doors fully, while the unlisted ones stay at the faded value.
                MirroredConfig0DoorLeftTransparencyTarget = 1;
                MirroredConfig0DoorRightTransparencyTarget = 1;
                MirroredConfig0DoorLeft.CanDoorBeOpened = true;
                MirroredConfig0DoorRight.CanDoorBeOpened = true;

                MirroredConfig2DoorTransparencyTarget = 0;
                MirroredConfig4DoorRightTransparencyTarget = 0;
            }
            else if (newConfiguration == 1)
            {
                // Configuration 1 lets the vortex act on the player, makes the key collectable and
                // brings the vortex effect to full strength.
                vortex.EnableDynamicBody(GameWorld.player);
                key.CanBePickedUp = true;
                VortexEffectTarget = 1;

                KeyTransparencyTarget = 1;
                MirroredConfig1DoorTransparencyTarget = 1;
                MirroredConfig1Door.CanDoorBeOpened = true;

                MirroredConfig2DoorTransparencyTarget = 0;
                MirroredConfig4DoorRightTransparencyTarget = 0;
            }
            else if (newConfiguration == 2)
            {
                // Configuration 2 restores the player's collision with the button and the helper
                // platform. It hides Config3Door, which shares column 3 with the active door.
                button.ResetCollisionWith(GameWorld.player.body);
                buttonHelperPlatform.ResetCollisionWith(GameWorld.player.body);
                ButtonTransparencyTarget = 1;
                MirroredConfig2DoorTransparencyTarget = 1;
                MirroredConfig2Door.CanDoorBeOpened = true;

                MirroredConfig0DoorRightTransparencyTarget = 0;
                MirroredConfig3DoorTransparencyTarget = 0;
            }
            else if (newConfiguration == 3)
            {
                // Configuration 3 enables the real exit together with Config3Door, and hides
                // Config2Door, which shares their column.
                GoalTransparencyTarget = 1;
                MirroredConfig3DoorTransparencyTarget = 1;
                goal.CanDoorBeOpened = true;
                MirroredConfig3Door.CanDoorBeOpened = true;

                MirroredConfig0DoorRightTransparencyTarget = 0;
                MirroredConfig2DoorTransparencyTarget = 0;
            }
            else
            {
                // Any value other than 0 to 3 ends up here. This makes the death ball lethal and
                // opens the doors at grid 0 and grid 6, and it hides Config0DoorRight, which
                // shares column 6.
                deathBall.NeverKillPlayer = false;
                DeathBallTransparencyTarget = 1;
                MirroredConfig4DoorLeftTransparencyTarget = 1;
                MirroredConfig4DoorRightTransparencyTarget = 1;
                MirroredConfig4DoorLeft.CanDoorBeOpened = true;
                MirroredConfig4DoorRight.CanDoorBeOpened = true;

                MirroredConfig0DoorRightTransparencyTarget = 0;
                MirroredConfig3DoorTransparencyTarget = 0;
            }

            // The new value is stored only after every target and flag has been set.
            MirroredModeConfiguration = newConfiguration;
        }

        private void UpdateMirroredConfigurationAndDoors()
        {
            // Transitions: from 0, the left door leads to 3 and the right door to 1; from 1 to 0;
            // from 2 to 4; from 3 to 4; from 4, the left door leads to 2 and the right door to 1.
            if (MirroredModeConfiguration == 0)
            {
                if (MirroredConfig0DoorLeft.HasBeenOpened)
                {
                    // The opened flag is cleared before switching, so the same opening does not
                    // trigger again next frame. When both doors open in the same frame, the left
                    // one wins and the right flag stays set.
                    MirroredConfig0DoorLeft.HasBeenOpened = false;
                    SetMirroredConfiguration(3);
                }
                else if (MirroredConfig0DoorRight.HasBeenOpened)
                {
                    MirroredConfig0DoorRight.HasBeenOpened = false;
                    SetMirroredConfiguration(1);
                }
            }
            else if (MirroredModeConfiguration == 1)
            {
                if (MirroredConfig1Door.HasBeenOpened)
                {
                    MirroredConfig1Door.HasBeenOpened = false;
                    SetMirroredConfiguration(0);
                }
            }
            else if (MirroredModeConfiguration == 2)
            {
                if (MirroredConfig2Door.HasBeenOpened)
                {
                    MirroredConfig2Door.HasBeenOpened = false;
                    SetMirroredConfiguration(4);
                }
            }
            else if (MirroredModeConfiguration == 3)
            {
                if (MirroredConfig3Door.HasBeenOpened)
                {
                    MirroredConfig3Door.HasBeenOpened = false;
                    SetMirroredConfiguration(4);
                }
            }
            else if (MirroredModeConfiguration == 4)
            {
                if (MirroredConfig4DoorLeft.HasBeenOpened)
                {
                    MirroredConfig4DoorLeft.HasBeenOpened = false;
                    SetMirroredConfiguration(2);
                }
                else if (MirroredConfig4DoorRight.HasBeenOpened)
                {
                    MirroredConfig4DoorRight.HasBeenOpened = false;
                    SetMirroredConfiguration(1);
                }
            }
        }

        public override void Draw()
        {
            // The key's shadow is synced before the base draw whenever the key and its shadow
            // exist.
            if (key != null && key.shadow != null)
            {
                key.shadow.TemporarilyDrawSync();
            }
            base.Draw();
            // The coverup image is drawn after everything else, and only while the player's Y
            // position is greater than 475.
            if (GameWorld.player.body.Position.Y > 475)
                coverup.Draw();
        }
    }
}
