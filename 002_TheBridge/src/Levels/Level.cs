/*
 * Runs one playable level as a GameScreen built on a Farseer physics World, keeping three
 * overlapping lists: dynamic bodies, physical bodies and level objects. The constructor clears
 * static state held by many other classes and creates a World with a seven-slot gravity array,
 * where slot 0 is the normalized starting gravity times 500. Reset fills in list membership from
 * dynamic to physical to level objects, resets every object and numbers the dynamic bodies. The
 * next paused-free Update runs a one-time batch of settling steps before its normal physics step,
 * then aligns the camera and updates the objects. Draw renders the objects and then the
 * background; construction and Reset both stop the shadow display thread first and resume it last.
 */
using System;
using System.Collections.Generic;
using TheBridge.Clock;
using TheBridge.GameElements;
using TheBridge.LevelObjects;
using TheBridge.LevelObjects.Gravity;
using TheBridge.LevelObjects.Mechanics;
using TheBridge.LevelObjects.PhysicalObjects;
using TheBridge.Levels.Hub;
using TheBridge.OverlayPainting;
using TheBridge.Screens;
using TheBridge.Cameras;
using FarseerPhysics;
using Microsoft.Xna.Framework;
using TheBridge.Effects;
using TheBridge.Levels.Enums;
using TheBridge.Rendering;
using FarseerPhysics.Dynamics;

namespace TheBridge.Levels
{
    /// <summary>
    ///     The base class for levels in TheBridge. It consists of a framework to physically simulate and render a game environment.
    /// </summary>
    class Level : GameScreen
    {
        /// <summary>
        /// Read once by the constructor to skip GameWorld.ResetLevelContent and cleared right
        /// after, so setting it affects only the next Level built.
        /// </summary>
        public static bool DontResetLevelContent;
        /// <summary>
        /// Cleared by every Reset; nothing in this class sets it to true.
        /// </summary>
        public static bool HasEverRotated;
        public static bool HasEverWalked;
        /// <summary>
        /// Unit-length starting gravity; Reset multiplies it by 500 again to rebuild gravity slot
        /// 0.
        /// </summary>
        private readonly Vector2 startingGravityNormal;
        public GravityPlane DefaultGravityPlane;
        /// <summary>
        /// When true, Reset marks the settling iterations as already done, and
        /// DoInitialPhysicsIterations refuses to run them either way.
        /// </summary>
        protected bool DontIteratePhysicsOnReset;
        /// <summary>
        /// Reset adds the player here and copies each entry into PhysicalBodies, which it copies in
        /// turn into LevelObjects.
        /// </summary>
        public List<DynamicBody> DynamicBodies;
        public bool IgnorePlayerInversionForCamera;
        /// <summary>
        /// Moving average of how long one physics step takes, in DateTime ticks; Update switches to
        /// basic physics when it passes 90000.
        /// </summary>
        public float AveragePhysicsIterationTicks = 0;
        public bool IsGravityRotating;
        public Phrase[] Hints;
        public List<LevelObject> LevelObjects;
        public List<PhysicalBody> PhysicalBodies;
        public Vector2 PlayerStartPosition;
        public float PlayerStartRotation;
        public BackgroundManager background;


        public Camera camera;
        /// <summary>
        /// Set by Reset from DontIteratePhysicsOnReset and by DoInitialPhysicsIterations once its
        /// loop finishes, so the batch runs at most once per reset.
        /// </summary>
        private bool hasDoneInitialPhysicsIterations;
        /// <summary>
        /// Raised by Reset; Update lowers it after calling player.StartDrawing.
        /// </summary>
        private bool hasReset;
        /// <summary>
        /// The first stepping Update sets this and clears hasReset, so the reset made while the
        /// level is first built does not trigger StartDrawing; only later resets do.
        /// </summary>
        private bool hasDoneInitialPlayerDrawIn;
        /// <summary>
        /// Lets Draw update the camera itself when Update has not done so yet.
        /// </summary>
        protected bool hasUpdatedCamera;
        public LevelTitle levelTitle;
        public World physicsSimulator;
        /// <summary>
        /// 400 steps of 1/60 s simulate about 6.7 seconds before play begins.
        /// </summary>
        protected int initialPhysicsIterations = 400;


        public Level(LevelTitle levelTitle, Vector2 startingGravity)
            : base(false)
        {

            // The shadow thread is stopped before its statics are cleared, and resumed only at the
            // end of the constructor.
            ShadowDisplay.StopThread();
            ShadowDisplay.ClearStatics();
            ShadowDisplay.SleepSecondShadowThread = false;

            LevelManager.MakeSureSaveIsFresh();
            LevelManager.RecordVisitLevel(levelTitle);

            // Restarts the shared counter for each new level.
            DynamicBody.SharedDynamicBodyIndex = 0;

            // Example: a starting gravity of (0, 2) becomes (0, 1), and slot 0 of the World's
            // gravity becomes (0, 500).
            startingGravity.Normalize();
            startingGravityNormal = startingGravity;
            DontIteratePhysicsOnReset = false;
            StartScreen.HasStartedGame = true;
            GameWorld.HasEverStartedGame = true;
            LevelManager.EarnEndLevelAchievements();
            AngleBoundingRegion.LastActiveRegion = null;
            HubWorld.finaleMusic = null;
            Vortex.Instance = null;
            OverlayPainter.LevelConstruct();
            GameClock.Reset();
            // The flag is consumed here whether or not it was set.
            if (!DontResetLevelContent) 
                GameWorld.ResetLevelContent();
            DontResetLevelContent = false;
            TextOverlayManager.SetCurrentLevel(levelTitle);
            GameWorld.player.positionalOffset = 0;
            // The hub keeps its thump sound; every other level stops it.
            if (!(this is HubWorld))
            {
                HubContentManager.KillThumpThump();
            }
            BlackHoleEffect.Instance = null;
            hasUpdatedCamera = false;
            IgnorePlayerInversionForCamera = false;
            this.levelTitle = levelTitle;

            DefaultGravityPlane = GravityPlane.Normal;

            // Update indexes this array by casting a GravityPlane to int, so the array must keep
            // enough slots for every plane used; only slot 0 is non-zero at start.
            physicsSimulator = new World(new[]
                {startingGravityNormal*500, Vector2.Zero, Vector2.Zero, Vector2.Zero, Vector2.Zero, Vector2.Zero, Vector2.Zero});
            LevelObjects = new List<LevelObject>();
            PhysicalBodies = new List<PhysicalBody>();
            DynamicBodies = new List<DynamicBody>();
            hasReset = false;
            hasDoneInitialPlayerDrawIn = false;

            // The player may not exist yet when the first level is built.
            if (GameWorld.player != null)
                GameWorld.player.ClearDeadBodies();

            EscherianTriggerRegion.AllRegions.Clear();
            EffectManager.ClearNonSharedEffects();

            // Only non-hub levels require a gamertag and a storage device.
            if (!LevelTitleHelper.IsHubWorld(this.levelTitle))
            {
                LevelManager.MakeSureSaveIsFresh();
                GameWorld.RequiresGamertag = true;
                GameWorld.RequiresStorageDevice = true;
            }
            // Every level starts with stable physics; Update may drop to basic physics when steps
            // run slow.
            Settings.MakeStablePhysics();
            ShadowDisplay.ResumeThread();
        }

        /// <summary>
        ///     Resets the level's physical simulator. Also resets the player and all LevelObjects to their respective
        ///     start points.
        /// </summary>
        public virtual void Reset()
        {


            // Stopped for the whole reset and resumed as the last step.
            ShadowDisplay.StopThread();


            OverlayPainter.LevelReset();
            KonamiCodeHelper.Reset();

            EffectManager.StopBacktrackEffect();
            VeilCameraOverride.DisposeOfLevelStuff();
            GameClock.Reset();
            GameWorld.audioManager.StopAllSounds();
            CameraShaker.ResetValues();

            TimeBacktracker.HasInitiallized = false;
            GravityPlaneController.ContainsPlayer = false;
            GravityPlaneController.Instance = null;
            HasEverWalked = false;
            HasEverRotated = false;

            AveragePhysicsIterationTicks = 0;
            // Gravity is rebuilt from the starting vector, discarding any plane changes made
            // during play.
            physicsSimulator.Gravity = new[] {startingGravityNormal*500, Vector2.Zero, Vector2.Zero, Vector2.Zero, Vector2.Zero, Vector2.Zero, Vector2.Zero};

            if (GameWorld.player != null)
            {
                GameWorld.player.Reset(this, 0.5f, PlayerStartRotation, PlayerStartPosition, DefaultGravityPlane);

                // The Contains check keeps the player from being added twice across repeated
                // resets.
                if (!DynamicBodies.Contains(GameWorld.player))
                {
                    DynamicBodies.Add(GameWorld.player);
                }
            }

            // Each Contains check scans its list, so these merges skip duplicates at a cost that
            // grows with the square of the list size.
            for (int i = 0; i < DynamicBodies.Count; i++)
            {
                DynamicBody dynamicBody = DynamicBodies[i];

                if (!PhysicalBodies.Contains(dynamicBody))
                    PhysicalBodies.Add(dynamicBody);
            }

            for (int i = 0; i < PhysicalBodies.Count; i++)
            {
                PhysicalBody body = PhysicalBodies[i];

                if (!LevelObjects.Contains(body))
                    LevelObjects.Add(body);
            }

            if (LevelObjects != null)
            {
                for (int i = 0; i < LevelObjects.Count; i++)
                {
                    LevelObject levelObject = LevelObjects[i];

                    if (levelObject != null)
                        levelObject.Reset();
                }
            }

            // Runs only after every level object has been reset.
            for (int i = 0; i < DynamicBodies.Count; i++)
            {
                DynamicBodies[i].ClearPreviousBacktrackStates(true);
            }

            
            // Wakes every body so that none stays asleep after being moved back to its start
            // point.
            for (int i = 0; i < DynamicBodies.Count; i++)
            {
                DynamicBody db = DynamicBodies[i];

                if (db != null && db.body != null)
                {  
                    db.body.Awake = true;
                }
            }


            // Each Chain ignores collisions with every non-static physical body, which includes
            // the player once added above.
            for (int i = 0; i < LevelObjects.Count; i++)
            {
                LevelObject lo = LevelObjects[i];

                if (lo is Chain)
                {
                    for (int j = 0; j < PhysicalBodies.Count; j++)
                    {
                        var pb = PhysicalBodies[j];

                        if (!pb.body.IsStatic)
                            (lo as Chain).IgnoreCollision(pb.body);
                    }
                }
            }

            // The camera must already be assigned before Reset is called; it is used here without
            // a null check.
            camera.Reset(GameWorld.player);
            IsGravityRotating = false;

            hasReset = true; // redraw player on reset....

            hasDoneInitialPhysicsIterations = DontIteratePhysicsOnReset;

            // Indices follow LevelObjects order: for objects [block, player, button, crate] where
            // all but the button are dynamic bodies, they get 0, 1 and 2.
            int dynamicBodyIndex = 0;
            for (int i = 0; i < LevelObjects.Count; i++)
            {
                DynamicBody db = LevelObjects[i] as DynamicBody;

                if (db != null)
                    db.DynamicBodyIndex = dynamicBodyIndex++;

            }

            // Records this level as the most recently reset one.
            LevelManager.PreviousLevelReset = this.levelTitle;

            GC.Collect();

            ShadowDisplay.ResumeThread();
        }

        /// <summary>
        ///     An overriden method that is designed to physically and graphically create platforms depending on the level's design.
        ///     Static bodies should never be added in the Update() method.
        /// </summary>
        public virtual void AddStaticPlatforms()
        {
        }

        /// <summary>
        ///     An overriden method that is designed to physically and graphically create blocks depending on the level's design.
        ///     Only non static bodies are allowed to be added in the Update() method.
        /// </summary>
        public virtual void AddNonStaticBlocks()
        {
        }

        /// <summary>
        ///     An overriden method that is designed to physically and graphically create a goal depending on the level's design.
        /// </summary>
        public virtual void AddGoal()
        {
        }

        /// <summary>
        ///     An overriden method that is designed to physically and graphically create any addition content depending on the level's design.
        ///     Only non static bodies are allowed to be added in the Update() method.
        /// </summary>
        public virtual void AddAdditionalLevelObjects()
        {
        }

        public virtual void SetPlayerSpawnPoint()
        {
            DefaultGravityPlane = GravityPlane.Normal;
        }


        public virtual void AddGravityFields()
        {
        }


        /// <summary>
        /// Settles the level by stepping the World many times before play, while holding players
        /// upright and pushing buttons up each step.
        /// </summary>
        public void DoInitialPhysicsIterations()
        {
            if (!hasDoneInitialPhysicsIterations && physicsSimulator != null && !DontIteratePhysicsOnReset)
            {
                // With this fixed at false, the physics settings are left as they are during the
                // batch.
                bool stablePhysics = false;

                // stable physics simulation could make game unplayable on really shit systems, so only use it when it doesn't lag too bad...
                if (stablePhysics)
                {
                    Settings.MakeStablePhysics();
                }

                //stores the game objects that need to be iterated outside of the normal update process
                List<Button> buttons = new List<Button>();
                List<Player> players = new List<Player>();
                List<Chain> chains = new List<Chain>();
                Vortex vortex = null;

                for (int i = 0; i < LevelObjects.Count; i++)
                {
                    LevelObject lo = LevelObjects[i];

                    Button button = lo as Button;
                    if (button != null)
                    {
                        buttons.Add(button);
                    }

                    Player player = lo as Player;
                    if (player != null)
                    {
                        players.Add(player);
                    }

                    // Vortex and chain upkeep applies only to World2Level3, and only when dark
                    // worlds are off.
                    if (levelTitle == LevelTitle.World2Level3 && !GameWorld.EnableDarkWorlds)
                    {
                        // Only the first Vortex found is kept.
                        if (vortex == null)
                            vortex = lo as Vortex;


                        Chain chain = lo as Chain;
                        if (chain != null)
                        {
                            chains.Add(chain);
                        }
                    }

                }

                // Per iteration: stand players, push buttons, step the World, then keep vortex
                // forces and each dynamic body's average vector in step.
                for (int i = 0; i < initialPhysicsIterations; i++)
                {
                    for (int j = 0; j < players.Count; j++)
                    {
                        players[j].TryStand();
                    }

                    for (int j = 0; j < buttons.Count; j++)
                    {
                        buttons[j].ApplyUpForce();
                    }

                    physicsSimulator.Step(1f / 60f);

                    if (vortex != null)
                    {
                        vortex.Update(false); // ensure that the angular velocity is maintanied during any physics iterations

                        // we need to maintain average vectors and gravity forced during the physics start up

                        for (int k = 0; k < DynamicBodies.Count; k++)
                        {
                            DynamicBodies[k].ComputeAverageVector();
                            DynamicBodies[k].ApplyOverrideForces();
                        }

                        for (int j = 0; j < chains.Count; j++)
                        {
                            chains[j].MaintainVortexForces();
                        }
                    }

                    // On the third iteration every enabled dynamic body is woken, so bodies that
                    // fell asleep in the first steps keep settling.
                    if (i == 2)
                    {
                        for (int j = 0; j < physicsSimulator.DynamicBodyList.Count; j++)
                        {
                            Body b = physicsSimulator.DynamicBodyList[j];

                            if (b.Enabled)
                            {
                                b.Awake = true;
                            }
                        }
                    }
                }
                hasDoneInitialPhysicsIterations = true;

                if (stablePhysics)
                {
                    Settings.MakeBasicPhysics();
                }
            }
        }

        /// <summary>
        /// Steps physics only while neither the time backtracker nor the veil camera override is
        /// active; camera alignment and object updates run regardless.
        /// </summary>
        public override void Update()
        {
            TextOverlayScreen.DrawWithEffect = false;

            base.Update();

            GameClock.Unpause();

            if (!TimeBacktracker.IsActive() && !VeilCameraOverride.IsActive)
            {
                DoInitialPhysicsIterations();

                long startingPoint = System.DateTime.UtcNow.Ticks;
                physicsSimulator.Step(1f / 60f);
                long endingPoint = System.DateTime.UtcNow.Ticks;

                // Weighted 0.005 new, 0.995 old: an average of 1000 and a step of 20000 ticks give
                // 100 + 995 = 1095. Nothing here switches back to stable physics.
                AveragePhysicsIterationTicks = ((endingPoint - startingPoint) * 0.005f) + (AveragePhysicsIterationTicks * 0.995f);
                if (AveragePhysicsIterationTicks > 90000f)
                {
                    Settings.MakeBasicPhysics();
                }

                if (!hasDoneInitialPlayerDrawIn)
                {
                    hasDoneInitialPlayerDrawIn = true;
                    hasReset = false;
                }

                if (hasReset)
                {
                    // Stays true unless some RestartingScreen is more than half opaque, in which
                    // case drawing the player waits for a later frame.
                    bool hasTransparentScreenOnTop = true;
                    for (int i = 0; i < GameWorld.screens.Count; i++)
                    {
                        RestartingScreen restartingScreen = GameWorld.screens[i] as RestartingScreen;
                        if (restartingScreen != null && restartingScreen.Transparency.Value > 0.5f)
                        {
                            hasTransparentScreenOnTop = false;
                            break;
                        }
                    }

                    if (hasTransparentScreenOnTop)
                    {
                        GameWorld.player.StartDrawing();
                        hasReset = false;
                    }
                }
            }

            if (GameWorld.player != null && GameWorld.controller != null && camera != null)
            {
                bool canAlignToAverageVector = true;
                // While the player is inside any intersecting region, the camera follows gravity
                // instead of the player's average vector.
                if (GameWorld.player.intersectingRegions.WorldPoints.Count > 0)
                    canAlignToAverageVector = false;

                #region The order of these camera alignment operations determine the alignment

                // A gravity plane controller that contains the player takes priority and aligns
                // the camera to its chosen plane.
                if (GravityPlaneController.ContainsPlayer && GravityPlaneController.Instance != null && VeilCameraOverride.CanRotateCamera)
                {
                    Vector2 align = physicsSimulator.Gravity[(int) GravityPlaneController.Instance.CameraAlignmentPlane];
                    camera.Rotate(ref align);
                }
                else if (canAlignToAverageVector)
                {
                    if (!IgnorePlayerInversionForCamera)
                        camera.Rotate(GameWorld.player.AverageVector);
                    else
                        camera.Rotate(physicsSimulator.Gravity[(int) GameWorld.player.body.gravityPlane]);
                }
                else
                {
                    // Inside intersecting regions, the gravity of the player's plane is flipped
                    // when the player is inverted.
                    Vector2 align = physicsSimulator.Gravity[(int) GameWorld.player.body.gravityPlane]*
                                    (GameWorld.player.body.Inverted ? -1 : 1);

                    camera.Rotate(ref align);
                }
                #endregion

                // The hub does not update the camera here.
                if (!(this is HubWorld))
                {
                    camera.Update();
                    hasUpdatedCamera = true;
                }
            }

            UpdateLevelObjects();

            OverlayPainter.Update();

            background.Update();
        }

        /// <summary>
        ///     Iterates the level objects in the Level, calling each one's respective and appropraite Update() method.
        /// </summary>
        private void UpdateLevelObjects()
        {
            // Every dynamic body runs UpdateReset before any level object runs Update.
            if (DynamicBodies != null)
            {
                for (int i = 0; i < DynamicBodies.Count; i++)
                {
                    DynamicBody dynamicBody = DynamicBodies[i];

                    if (dynamicBody != null)
                        dynamicBody.UpdateReset();
                }
            }

            if (LevelObjects != null)
            {
                for (int i = 0; i < LevelObjects.Count; i++)
                {
                    LevelObject levelObject = LevelObjects[i];

                    if (levelObject != null)
                    {
                        
                        levelObject.Update();

                        // An object's Update can dispose this level, for example by switching
                        // screens; stopping here avoids updating objects of a discarded level.
                        if (Disposed) return; // if we update a level object and dispose of stuff, we need to quit out TOUP,
                    }
                }
            }
        }


        /// <summary>
        /// Subclasses override this to block the veil camera override; the base level always allows
        /// it.
        /// </summary>
        public virtual bool CanStartVeilCameraOverride()
        {
            return true;
        }

        public override void Draw()
        {
            // A disposed level draws nothing.
            if (Disposed) return;

            // Covers a Draw that comes before any Update, or a frame where Update could not reach
            // the camera.
            if (!hasUpdatedCamera && !(this is HubWorld) && camera != null)
            {
                camera.Update();
                hasUpdatedCamera = true;
            }

            if (LevelObjects != null)
            {
                for (int i = 0; i < LevelObjects.Count; i++)
                {
                    LevelObject levelObject = LevelObjects[i];

                    if (levelObject != null)
                        levelObject.Draw();
                }
            }

            //should always be drawn over level objects, and under the base class drawing stuff
            background.Draw();


            base.Draw();
        }
    }
}
