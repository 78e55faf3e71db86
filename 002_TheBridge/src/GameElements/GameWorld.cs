/*
 * Hosts the game loop: it builds shared services once, runs the per-frame update and draw passes,
 * and coordinates shutdown. LoadContent starts the static subsystems in a fixed order before the
 * first screen plays, and then Update and Draw drive the same static managers every frame. A
 * change to trial mode can start a fade, and ManageTrialModeFadeoutLogic rebuilds the screen stack
 * once that fade is halfway done. Exit requests are only flagged and are carried out on the next
 * Update, after OnExitShutDown has stopped background threads and sound.
 */
#region Using Statements
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using State = Microsoft.Xna.Framework.Input.GamePadState;
using Microsoft.Xna.Framework.Input;
using System.IO;
using System.Diagnostics;
using Microsoft.Xna.Framework.Storage;
using TheBridge.Input;
using TheBridge.Input.Enums;
using TheBridge.GameElements;
using TheBridge.Clock;
using TheBridge.Cameras;
using TheBridge.Screens;
using TheBridge.Rendering;
using TheBridge.WispManagement;
using TheBridge.LevelObjects;
using TheBridge.LevelObjects.SceneryObjects;
using TheBridge.Levels;
using TheBridge.LevelObjects.Mechanics;
using TheBridge.LevelObjects.Mechanics.Enums;
using TheBridge.Effects;
using TheBridge.Awards;
using TheBridge.Storage;
using TheBridge.Audio;
using TheBridge.Levels.Enums;
using TheBridge.Mathematics;
using TheBridge.Levels.Hub;
using TheBridge.Menus.MenuDelegates;
#endregion

namespace TheBridge.GameElements
{
    class GameWorld : Game
    {
        public static string VersionString = "1.71.1.0";
        public static bool EnableDarkWorlds = false;

        /// <summary>
        /// Only the constructor sets this, when a marker file exists. Update and Draw then also run
        /// the restart popup.
        /// </summary>
        public static bool IsForShowFloor = false;

        public static string GameTitle = "The Bridge";

        public static GraphicsDevice graphics;
        public static SpriteBatch spriteBatch;
        public static Player player;
        public static HumanPlayer controller;
        public static ScreenContainer screens;
        public static AudioManager audioManager;
        public static ContentManager SharedContent, LevelContent;

        public static GameSaver gameSaver;


        /// <summary>
        /// Holds the GameClock tick at which the smoothed frame rate last fell below 18. Update
        /// measures the recovery period from this tick.
        /// </summary>
        private static long lastRunningBadlyTime;
        /// <summary>
        /// Holds the tick at which the last Draw began. Draw turns the gap between draws into an
        /// instant frame rate.
        /// </summary>
        private static long timeOfLastDraw = GameClock.DTNow;
        /// <summary>
        /// Holds an exponential moving average of draws per second, which Draw updates. It starts
        /// at 60 so that the first frames do not count as slow.
        /// </summary>
        private static float frameRate = 60;
        private static bool isRunningSmoothly = true;
        /// <summary>
        /// Set when a trial-mode change has started a fade. ManageTrialModeFadeoutLogic polls it
        /// every Update.
        /// </summary>
        private static bool isDoingTrialToFullFadeTransition = false;

        /// <summary>
        /// Time when we last had focus, in ticks.
        /// </summary>
        private static long lastWindowActiveTime = GameClock.DTNow;


        /// <summary>
        /// Guards LoadContent so the one-time setup cannot run twice.
        /// </summary>
        private static bool hasLoaded = false;
        /// <summary>
        /// Makes Draw call Drawer.OnGraphicsChange once, on the first frame only.
        /// </summary>
        private static bool hasDrawn = false;

        public GameWorld()
        {
            

            try
            {
                // Any exception from the file check is swallowed, and the flag then stays false.
                if (File.Exists(@"C:\thebridgeshowfloormode.txt"))
                {
                    IsForShowFloor = true;
                }
            }
            catch
            {
                ;
            }

            // The Activated handler brings the window to the front each time the game regains
            // activation.
            base.Activated += new EventHandler<EventArgs>(Game_Activated);
            OverlayDisplay.Initiallize(.99f);

            Content.RootDirectory = "Content";
            graphicsManager = new GraphicsDeviceManager(this);
            IsMouseVisible = false;
            exitStatus = false;

            // Both this event and the OnExiting override call OnExitShutDown, so shutdown can run
            // more than once during a single exit.
            base.Exiting += GameWorld_Exiting;
        }

        void GameWorld_Exiting(object sender, EventArgs e)
        {
            OnExitShutDown();
        }

        void Game_Activated(object sender, EventArgs e)
        {
            // Forcefully bring window into focus (the OS is so fierce!)
            System.Windows.Forms.Form form;
            // Looks up the Windows Forms form that owns the game window's handle, so that it can
            // be activated directly.
            form = (System.Windows.Forms.Form)System.Windows.Forms.Form.FromHandle(this.Window.Handle);
            form.Activate();
        }

        /// <summary>
        /// ManageTrialModeFadeoutLogic sets this from whether world 4 is beaten.
        /// </summary>
        public static bool HasWonGame = false;



        protected override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// Loads graphics content.
        /// </summary>
        protected override void LoadContent()
        {
            // The device is stored and cleared before the hasLoaded guard, so repeat calls still
            // do this step.
            graphics = this.GraphicsDevice;
            graphics.Clear(Color.Black);


            if (hasLoaded)
            {
                return;
            }
            else
            {
                hasLoaded = true;
            }


            // Two managers share the same root so that level assets can be unloaded through
            // ResetLevelContent without dropping shared ones.
            SharedContent = new ContentManager(base.Services, "Content");
            LevelContent = new ContentManager(base.Services, "Content");

            StringManager.Initiallize();
            // The audio manager must exist before LoaderMethod, which finishes by loading all
            // sounds through it.
            audioManager = new AudioManager(this);
            audioManager.MusicVolume = AudioManager.DefaultAudioVolume;
            audioManager.SoundVolume = AudioManager.DefaultAudioVolume;
            controller = new HumanPlayer(this.Window.Handle, PlayerIndex.One);

            LoaderMethod();
            SettingsManager.LoadSettings();

            //Prevent the game from enabling things immediately after control is returned from Guide UI
            WindowResizeDelegate.NextWindowResizeDelegateAllowedRun = GameClock.DTNow;

            screens = new ScreenContainer();
            player = new Player();
            spriteBatch = new SpriteBatch(GraphicsDevice);
            PreBufferSpriteBatch();

            // The start screen is pushed last, after the screens, player and sprite batch it
            // depends on are all created.
            screens.Play(new StartScreen()); //Start game
        }



        /// <summary>
        /// Pre-buffers spritebatch draws by pbuffering the spritebatch, then
        /// drawing many objects after calling ".begin" and before calling ".end".
        /// Avoids performance drop on non-first-time occurrences.
        /// </summary>
        private void PreBufferSpriteBatch()
        {
            // Draws a blank 16 by 16 texture 1024 times (32 × 32) inside a single Begin/End pair.
            Texture2D d = new Texture2D(GraphicsDevice, 16, 16);
            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);

            for (int i = 0; i < 32 * 32; i++)
                spriteBatch.Draw(d, Vector2.Zero, Color.White);

            spriteBatch.End();
        }

        /// <summary>
        /// Removes everything loaded from LevelContent.
        /// </summary>
        public static void ResetLevelContent()
        {
            // The replacement manager is installed before the old one is unloaded, so LevelContent
            // never points at an unloaded manager. The new one reuses the same service provider.
            IServiceProvider e = LevelContent.ServiceProvider;
            ContentManager d = LevelContent;
            LevelContent = new ContentManager(e, "Content");
            d.Unload();


            TextureStatic.ClearAllNonSharedLoaded();

            // A full collection runs right after unloading, so the released level assets can be
            // reclaimed at once.
            System.GC.Collect();
        }



        public static bool IsInTrialMode
        {
            get
            {
                return isInTrialMode;
            }
            set
            {
                // Nothing happens unless the value actually changes. Setting the same value twice
                // leaves caches and screens untouched.
                if (value != isInTrialMode)
                {
                    isInTrialMode = value;
                    LevelTimesManager.ClearCache();
                    HubWorld.HasShownTopDoorOpening = false;

                    // Screens may be null during start-up, before LoadContent has created the
                    // container.
                    if (GameWorld.screens != null) //Incase we're upgrading on initiallization
                    {
                        for (int i = 0; i < GameWorld.screens.Count; i++)
                        {
                            PauseScreen menu = GameWorld.screens[i] as PauseScreen;
                            if (menu != null)
                            {
                                // Pause menus are rebuilt so that their items reflect the new
                                // mode.
                                menu.menu.Initialize();
                            }
                            if (GameWorld.screens[i] is VerifyExitScreen)
                            {
                                GameWorld.screens[i].BeginFadeOut();
                            }
                            Hallway h = GameWorld.screens[i] as Hallway;
                            if (h != null)
                            {
                                h.SetNames();
                                // Because && binds tighter than ||, a TrialOverHallway always
                                // triggers the fade. Other hallways trigger it only outside the
                                // finished World1/World2 hub titles and only in full mode, when
                                // world 1 is incomplete or when this is World2Hub with world 2
                                // incomplete.
                                if (h.levelTitle != LevelTitle.World1HubDone && h.levelTitle != LevelTitle.World2HubDone && ((!isInTrialMode && !LevelTimesManager.HasCompletedWorld(1)) || (!isInTrialMode && h.levelTitle == LevelTitle.World2Hub && !LevelTimesManager.HasCompletedWorld(2))) || h is TrialOverHallway)
                                {
                                    isDoingTrialToFullFadeTransition = true;
                                    // Starts a fade of length 3. ManageTrialModeFadeoutLogic
                                    // switches levels once this fade reaches halfway.
                                    GaussianSmoothing.SetFadeOut(3);
                                }
                            }
                            if (isInTrialMode == false && GameWorld.player != null && player.state != PlayerState.Sleeping &&
                                GameWorld.screens[i] is HubWorld)
                            {
                                // A hub screen fades in full mode when world 1 is incomplete or
                                // world 3 is complete, but not while the player is sleeping.
                                if (!LevelTimesManager.HasCompletedWorld(1) || LevelTimesManager.HasCompletedWorld(3))
                                {
                                    isDoingTrialToFullFadeTransition = true;
                                    GaussianSmoothing.SetFadeOut(3);
                                }
                            }
                        }
                    }
                }
            }
        }

        private static bool isInTrialMode = false;

        public static bool RequiresGamertag = true;
        public static bool RequiresStorageDevice = true;


        void LoaderMethod()
        {



            // The order of these calls is kept as shown. The save system is created and updated
            // before level times are loaded, and the object and box loaders run after the textures
            // and effects.
            TextureStatic.Load();
            Drawer.Initiallize();
            EffectStatic.Load();

            EffectManager.Initiallize();
            TextOverlayManager.Initiallize();

            TimeBacktracker.Create();
            CameraShaker.Initiallize();
            AwardManager.Initiallize();

            gameSaver = new GameSaver(GameTitle);
            gameSaver.Update();

            WispManager.Initiallize();
            LevelTimesManager.Load();

            ObjectStatic.ObjectLoader();
            BoxStatic.Load();

            audioManager.LoadAllSounds();
        }

        /// <summary>
        /// Shuts down background processes and asks the game nicely to exit.
        /// </summary>
        public static void ExitGame()
        {
            // Only sets a flag. The next Update performs the shutdown and calls Exit.
            exitStatus = true;
        }

        public static bool HasExitedGame = false;

        protected override void OnExiting(object sender, ExitingEventArgs args)
        {
            OnExitShutDown();
            base.OnExiting(sender, args);
        }

        private static void OnExitShutDown()
        {
            // This flag is set before any stopping, so other code can see that shutdown has begun.
            HasExitedGame = true;


            ShadowDisplay.StopThread();
            HubContentManager.KillThumpThump();

            audioManager.StopAllSounds();
            audioManager.StopSong();

            // Settings are written before the wait below, so they are saved even if the wait times
            // out.
            SettingsManager.WriteFile();

            int timeout = 300; //3 seconds
            // The loop polls every 10 ms for the hub content thread, overlay threads and
            // loading-screen thread. After 300 polls it returns without waiting any longer.
            while (HubContentManager.IsThreadActive || OverlayPainting.DynamicBodyOverlay.ActiveThreads > 0 || LoadingScreen.IsLoadingScreenRunningThread)
            {
                System.Threading.Thread.Sleep(10);
                if (--timeout < 0)
                {
                    return;
                }
            }
        }

        public static bool HasEverStartedGame = false;

        /// <summary>
        /// Updates all tasks
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Resolution overrides are applied before the clock advances, so all updates in this
            // frame see the same window size.
            Drawer.UpdateWindowResolutionOverrides();




            GameClock.Update();
            GaussianSmoothing.Update();





            // A flagged exit still lets the rest of this Update run, because base.Exit only
            // requests termination.
            if (exitStatus)
            {
                OnExitShutDown();
                base.Exit();
            }

            controller.Update();

            if (gameSaver != null)
            {
                gameSaver.Update();
            }

            // IsWindowActive still holds last frame's focus here. The mouse is shown or hidden
            // only on the frame where focus changes.
            if (base.IsActive == false && IsWindowActive) //Just lost focus
            {
                base.IsMouseVisible = true;
            }
            else if (base.IsActive == true && IsWindowActive == false) //Just gained focus
            {
                base.IsMouseVisible = false;
            }
            IsWindowActive = base.IsActive;

            if (IsWindowActive == false)
            {
                if (player == null || ((player.state != PlayerState.Sleeping) &&
                    (player.state != PlayerState.WakingUp)))
                {
                    // The game pauses only if some input has been made, no loading screen is up,
                    // and focus has been gone for more than 10,000,000 ticks. With the TimeSpan
                    // ticks used by Draw's frame-rate math, that is one second.
                    if (Controller.HasMadeInput && !screens.ContainsLoadingScreen() && (GameClock.DTNow - lastWindowActiveTime) > 10L * 1000L * 1000L)
                    {
                        screens.Pause();
                    }
                }
                // The priority flag starts out true, so the process priority is first changed when
                // focus is lost. After that it changes once per focus change, and failures are
                // ignored.
                if (windowedProcessPriorityIsHigh == true)
                {
                    windowedProcessPriorityIsHigh = false;
                    try
                    {
                        Process p = Process.GetCurrentProcess();
                        p.PriorityClass = ProcessPriorityClass.BelowNormal;
                    }
                    catch
                    {
                        ;
                    }
                }
            }
            else
            {
                lastWindowActiveTime = GameClock.DTNow;
                if (windowedProcessPriorityIsHigh == false)
                {
                    windowedProcessPriorityIsHigh = true;
                    try
                    {
                        Process p = Process.GetCurrentProcess();
                        p.PriorityClass = ProcessPriorityClass.High;
                    }
                    catch
                    {
                        ;
                    }
                }
            }

            // A Pause action also records that the player has paused at least once.
            if (controller.ContainsAsBool(ActionType.Pause))
            {
                screens.HasEverPaused = true;
                screens.Pause();
            }
            VeilCameraOverride.Update();
            TimeBacktracker.Update();
            screens.Update();
            HubContentManager.Update();
            audioManager.Update(gameTime);
            OverlayDisplay.Update();
            CameraShaker.Update();
            TextOverlayManager.Update();
            AwardManager.Update();
            KonamiCodeHelper.Update();
            EffectManager.Update();
            MaskFilter.Update();

            if (IsForShowFloor)
            {
                ShowFloorRestartPopup.Update();
            }

            // The two thresholds give hysteresis. Below 18 fps the game is marked unsmooth at
            // once, and between 18 and 32 fps the state is left alone.
            if (frameRate < 18.0f)
            {
                isRunningSmoothly = false;
                lastRunningBadlyTime = GameClock.DTNow;
            }
            else if (frameRate > 32.0f)
            {
                // For example, a dip below 18 at tick T keeps isRunningSmoothly false until the
                // rate is above 32 at some tick after T + 60,000,000.
                if (GameClock.DTNow - lastRunningBadlyTime > 60L * 1000L * 1000L) //Need at least 6 seconds of good frame rate to be fine
                {
                    isRunningSmoothly = true;
                }
            }
            ManageTrialModeFadeoutLogic();
        }

        private void ManageTrialModeFadeoutLogic()
        {
            if (isDoingTrialToFullFadeTransition)
            {
                // The switch is delayed until the screen is at its darkest point of the fade, so
                // the level change cannot be seen.
                if (GaussianSmoothing.IsHalfway())
                {
                    isDoingTrialToFullFadeTransition = false;
                    LevelTimesManager.ClearCache();
                    HubWorld.HasShownTopDoorOpening = false;
                    EffectManager.ClearNonSharedEffects();

                    HasWonGame = LevelManager.HasBeatenWorld(4, false);

                    bool containsOverWorld = false;
                    for (int i = 0; i < screens.Count; i++)
                    {
                        containsOverWorld |= screens[i] is World2Hub;
                        // Every existing screen is marked disposed, and the new level replaces the
                        // whole stack.
                        screens[i].Disposed = true;
                    }
                    if (!LevelTimesManager.HasCompletedWorld(1))
                    {
                        containsOverWorld = false; //Return to P1-5 (1-3 now) should be what we want to do always.
                    }
                    // World3Hub is chosen only if a World2Hub screen was open and world 1 is
                    // complete. Every other case goes to World2Hub.
                    LevelManager.SwitchToLevel(containsOverWorld ? LevelTitle.World3Hub : LevelTitle.World2Hub);
                }
            }
        }

        public static bool IsRunningSmoothly()
        {
            return isRunningSmoothly;
        }

        internal static void DebugException(Exception e)
        {
            string message = e.Message;
        }

        public static bool IsWindowActive = true;
        private static bool windowedProcessPriorityIsHigh = true;

        private static bool exitStatus = false;
        public static GraphicsDeviceManager graphicsManager;

        /// <summary>
        /// Draw games graphics
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            if (!hasDrawn)
            {
                hasDrawn = true;
                Drawer.OnGraphicsChange();
            }
            Drawer.CalculateRatio();
            long timeAfterDraw = GameClock.DTNow;
            // The instant rate is ticks-per-second over the ticks since the last draw. For
            // example, a 50 ms gap gives 20, and blended with a previous 60 that gives 0.1·20 +
            // 0.9·60 = 56.
            float lastFrameRate = (float)TimeSpan.TicksPerSecond / (timeAfterDraw - timeOfLastDraw);
            // This checks the stored average, not the new sample. A zero gap makes the average
            // infinite for one frame, and the next Draw resets it to 60 before blending.
            if (float.IsNaN(frameRate) || float.IsInfinity(frameRate))
            {
                frameRate = 60;
            }
            timeOfLastDraw = timeAfterDraw;
            frameRate = 0.1f * lastFrameRate + 0.9f * frameRate;

            EffectStatic.PreDraw();
            Drawer.PreDraw();

            // Levels are drawn between Drawer.PreDraw and PostDraw. Menus and overlays go into a
            // separate sprite batch opened afterwards.
            screens.DrawLevels();
            KonamiCodeHelper.Draw();

            Drawer.PostDraw();
            spriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend);

            MaskFilter.Draw();

            screens.DrawMenus();
            OverlayDisplay.Draw();
            GaussianSmoothing.Draw();

            spriteBatch.End();
            // Awards get their own batch, so they draw over the menus, overlays and fade from the
            // previous batch.
            spriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend);

            AwardManager.Draw();

            spriteBatch.End();
            // The last batch uses default settings and draws the black bars and the show-floor
            // popup on top of everything else.
            spriteBatch.Begin();

            Drawer.DrawBlackBars();
            if (IsForShowFloor)
            {
                ShowFloorRestartPopup.Draw();
            }

            spriteBatch.End();
            base.Draw(gameTime);
            // Runs after base.Draw, when all of this frame's drawing has been issued.
            OverlayPainting.OverlayPainter.PostDrawUpdate();
            HubContentCollection.GameDrawSpinner = true;
        }
    }
}
