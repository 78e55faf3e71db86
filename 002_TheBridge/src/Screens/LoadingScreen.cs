/*
 * Shows a loading screen while a level is built on a background thread, then fades over to that
 * level. The constructor records start times, disposes any StartScreen, builds fog-text particles
 * and opens a private ContentManager for the screen's own images. Update walks through a chain of
 * flags: Draw first notes that textTransp has reached 1, a few updates later level content is
 * reset, the load thread starts once addLevelTime has passed, and the finished Level is inserted
 * into GameWorld.screens. After that level has been drawn, Update waits for steady frame times,
 * shows a continue prompt unless the level is a hub or hallway, then fades out and frees its
 * images. LoadLevel and Update share levelToAdd and hasFinishedLoading across threads.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using TheBridge.GameElements;
using TheBridge.Rendering;
using TheBridge.Levels;
using TheBridge.Levels.Enums;
using TheBridge.Mathematics;
using TheBridge.Particles;
using TheBridge.Input;
using TheBridge.Input.Enums;
using TheBridge.Clock;
using TheBridge.Effects;
using TheBridge.LevelObjects.Mechanics;

namespace TheBridge.Screens
{
    class LoadingScreen : GameScreen
    {
        /// <summary>
        /// True from the moment Update starts the LoadLevel thread until that thread finishes; the
        /// constructor clears it so a new screen always starts false.
        /// </summary>
        public static bool IsLoadingScreenRunningThread = false;
        public static readonly Vector2 LoadingAnimationDrawSpot = new Vector2(173, 965);
        public const float FogScale = 0.43636364f;
        public const float TextScale = 0.288f;

        /// <summary>
        /// Wall-clock tick (100 ns units) before which the load thread may not start; set in the
        /// constructor.
        /// </summary>
        readonly long addLevelTime;
        readonly TextFogParticleContainer levelTitleParticles, loadingParticles, pressAParticles, pressEnterParticles, tapHereParticles;
        bool StartLevel;
        readonly long loadingScreenCreationTime;
        readonly ImageType loadingScreenImage;

        readonly tfloat loadingTrasp, textTransp;
        /// <summary>
        /// Holds the last 15 gaps between updates, in ticks, and is used to decide when frame
        /// timing has settled after the level was added.
        /// </summary>
        readonly FixedQueue<long> updateTimes;

        bool hasAddedLevel, hasDrawnAfterAdded, hasDrawnOncesTranspIs1, hasLoaded, hasPressedEnter, hasUnloaded, hasUpdatedAfterFadeOut;
        long lastUpdateTime;
        /// <summary>
        /// Stays at long.MaxValue until the first update that sets hasLoaded; it is passed to the
        /// touch check for the continue tap.
        /// </summary>
        long doneLoadingTime = long.MaxValue;

        public LevelTitle levelToLoad;

        ContentManager loadingScreenCM;
        float keyboardTransparency, controllerTransparency, touchTransparency;
        public tfloat transparency;
        int updates, updatesAfterAdd;
        Level levelToAdd;

        public LoadingScreen(LevelTitle levelToLoad)
            : base(false) 
        {
            // Reset here because a previous loading screen may have left the static flag set.
            LoadingScreen.IsLoadingScreenRunningThread = false;
            this.hasDrawnAfterAdded = false;

            loadingScreenCreationTime = DateTime.UtcNow.Ticks;
            updates = 0;
            updatesAfterAdd = 0;
            hasPressedEnter = false;
            hasUnloaded = false;
            hasLoaded = false;
            hasDrawnOncesTranspIs1 = false;
            hasUpdatedAfterFadeOut = false;
            hasStartedLoading = false;
            hasFinishedLoading = false;
            drawsAfterFadingOut = 0;

            Player.CanPlayDrawSoundDueToStartConfig = true;

            this.levelToLoad = levelToLoad;
            GameClock.Reset();
            StartLevel = false;

            this.transparency = new tfloat(1);

            GaussianSmoothing.IgnoreUntilDone = true;

            hasAddedLevel = false;
            
            lastUpdateTime = loadingScreenCreationTime;
            updateTimes = new FixedQueue<long>(15);

            loadingTrasp = new tfloat(0);
            textTransp = new tfloat(0);

            // The StartScreen fades its text in over 1.3 seconds, every other level over 1 second;
            // Draw uses the moment this reaches 1 to unlock the content reset in Update.
            textTransp.GoTo(1, levelToLoad == LevelTitle.StartScreen ? 1.3f : 1, true, TransitionType.Cubic);
            loadingTrasp.GoTo(1, 0.25f, true, TransitionType.Cubic);

            // With no player or no current level, loading waits 2 seconds (20,000,000 ticks) after
            // creation; otherwise it may begin as soon as the other conditions in Update hold.
            if (GameWorld.player == null || GameWorld.player.level == null)
            {
                addLevelTime = loadingScreenCreationTime + 20000000;//2s
            }
            else
            {
                addLevelTime = loadingScreenCreationTime;
            }

            //disable start screen
            for (int i = 0; i < GameWorld.screens.Count; i++)
            {
                GameScreen screen = GameWorld.screens[i];
                if (screen is StartScreen)
                {
                    screen.Disposed = true;
                }
            }

            // Stored so Update can rebuild the particle text when the language changes while this
            // screen is open.
            previousLanguageIndex = StringManager.CurrentLanguageIndex;

            if (this.levelToLoad != LevelTitle.StartScreen)
            {
                // Hub and hallway levels use fog level 0, every other level uses FogScale.
                var fogLevel = LevelTitleHelper.IsHubOrHallway(this.levelToLoad) ? 0 : FogScale;
                this.levelTitleParticles = new TextFogParticleContainer(fogLevel);
                this.pressAParticles = new TextFogParticleContainer(fogLevel);
                this.loadingParticles = new TextFogParticleContainer(fogLevel);
                this.pressEnterParticles = new TextFogParticleContainer(fogLevel);
                this.tapHereParticles = new TextFogParticleContainer(fogLevel);

                CreateParticles();
            }

            // Exactly one of the three prompt transparencies starts at 1: touch if touch is in
            // use, else keyboardTransparency if a gamepad is connected, else
            // controllerTransparency.
            this.keyboardTransparency = (PCIntegrator.IsUsingTouch() ? 0 : (PCIntegrator.IsGamePadConnected() ? 1 : 0));
            this.controllerTransparency = (PCIntegrator.IsUsingTouch() ? 0 : (PCIntegrator.IsGamePadConnected() ? 0 : 1));
            this.touchTransparency = (PCIntegrator.IsUsingTouch() ? 1 : 0);

            this.loadingScreenImage = LoadingScreenDrawer.GetLoadingScreenImage(levelToLoad);

            // A separate ContentManager so the animation and loading image can be unloaded in
            // Update without touching the shared content.
            this.loadingScreenCM = new ContentManager(TheBridge.GameElements.GameWorld.SharedContent.ServiceProvider, TheBridge.GameElements.GameWorld.SharedContent.RootDirectory);
            this.loadingAnimationTexture = this.loadingScreenCM.Load<Texture2D>(TextureStatic.NonSharedInfo[(int)TextureStatic.Sprites[(int)ImageType.LoadingAnimation][0].SpriteSheet].FilePath);

            if (this.loadingScreenImage != ImageType.Blank)
                TextureStatic.AddImage(this.loadingScreenImage, this.loadingScreenCM);

            loadingAnimationTransparencyMultiplier = 1;
            lastFrameAnimationTime = GameClock.DTNow;
        }

        /// <summary>
        /// Rebuilds every prompt's text from the current language, so it is called once at
        /// construction and again from Update on a language change.
        /// </summary>
        void CreateParticles()
        {
            if (this.levelToLoad != LevelTitle.StartScreen)
            {
                this.levelTitleParticles.ClearText();
                this.loadingParticles.ClearText();
                this.pressAParticles.ClearText();
                this.pressEnterParticles.ClearText();
                this.tapHereParticles.ClearText();

                string chapterNumerals = LevelManager.GetChapterNumerals(this.levelToLoad);
                this.levelTitleParticles.AddText(chapterNumerals, Drawer.Center + new Vector2(0, 290), TextScale);

                this.loadingParticles.AddText(StringManager.GetString(Phrase.Loading), Drawer.Center + new Vector2(0, 375), TextScale);

                this.pressEnterParticles.AddCenteredMultitext(StringManager.GetPressKeywordHackInToContinue(), StringManager.GetString(Phrase.ToContinue), TextScale, true, Drawer.Center + new Vector2(0, 375), Microsoft.Xna.Framework.Input.Keys.Enter, 0.35f, 0, 1, true, (StringManager.CurrentLanguageIndex == 7 || StringManager.CurrentLanguageIndex == 14 || StringManager.CurrentLanguageIndex == 12 || StringManager.CurrentLanguageIndex == 16));

                this.pressAParticles.AddCenteredMultitext(StringManager.GetPressKeywordHackInToContinue(), StringManager.GetString(Phrase.ToContinue), TextScale, true, Drawer.Center + new Vector2(0, 375), "'", 1, 13, 1, true, (StringManager.CurrentLanguageIndex == 7 || StringManager.CurrentLanguageIndex == 14 || StringManager.CurrentLanguageIndex == 12 || StringManager.CurrentLanguageIndex == 16));

                this.tapHereParticles.AddText("                                                                                   ", Drawer.Center + new Vector2(0, 415), TextScale, true, true, 1.25f);
                this.tapHereParticles.AddText(StringManager.GetString(Phrase.TapHereToContinue), Drawer.Center + new Vector2(0, 415), TextScale, true, true);
            }
        }

        int previousLanguageIndex;
        /// <summary>
        /// Runs once per frame. It advances the load sequence, reads the continue input, fades the
        /// prompts and finally disposes the screen once its fade-out reaches zero.
        /// </summary>
        public override void Update()
        {
            base.Update();

            if (previousLanguageIndex != StringManager.CurrentLanguageIndex)
            {
                previousLanguageIndex = StringManager.CurrentLanguageIndex;
                CreateParticles();
            }

            GameClock.Unpause();
            textTransp.Update();

            // The short-circuit means updates only counts while content is not yet reset and
            // textTransp has been drawn at 1; it passes on the seventh such update (0 through 5
            // fail). Input is ignored on the update that resets content.
            if (!hasUnloaded && hasDrawnOncesTranspIs1 && updates++ > 5)
            {
                GameWorld.ResetLevelContent();
                hasUnloaded = true;
            }
            else if (GameWorld.screens != null && !GameWorld.screens.IsPaused && GameClock.DTNow - GameWorld.screens.lastPauseTime > 2500000)
            {
                // Input counts only when the screens are not paused and 2,500,000 clock units have
                // passed since the last pause. Select is accepted at any time, but a touch only
                // after hasLoaded.
                bool continuePressed = GameWorld.controller.ContainsAsBool(ActionType.Select) || (GameWorld.controller.TouchManager.IsTouchingContinueForLoadingScreen(doneLoadingTime) && hasLoaded);

                if (continuePressed)
                    hasPressedEnter = true;
            }

            // Once the added level has been drawn, the factors set to one at insertion are reset
            // on every update until the fade-out starts.
            if (hasDrawnAfterAdded && !FadingOut)
                EffectManager.ResetAllFactors();

            if (!hasAddedLevel)
            {
                long now = System.DateTime.UtcNow.Ticks;
                // Loading needs all three conditions: the start delay has passed, textTransp has
                // been drawn at 1, and level content has been reset.
                if (now >= this.addLevelTime && this.hasDrawnOncesTranspIs1 && this.hasUnloaded)
                {
                    // hasStartedLoading makes sure only one thread is started; later updates only
                    // poll hasFinishedLoading, which LoadLevel sets as its last real step.
                    if (!hasStartedLoading)
                    {
                        hasStartedLoading = true;
                        hasFinishedLoading = false;

                        Level.DontResetLevelContent = true;
                        GameWorld.player.level = null;//maintain effect occurrence
                        LoadingScreen.IsLoadingScreenRunningThread = true;
                        new System.Threading.Thread(this.LoadLevel).Start();
                    }
                    if (hasFinishedLoading)
                    {
                        // The new level goes to index 0 of the screen list, and this screen stays
                        // in the list until it disposes itself.
                        GameWorld.screens.Insert(0, this.levelToAdd);
                        this.hasAddedLevel = true;

                        //this is so that, if a level had been visited before, the chapter 1 award will not appear or progress level awards, or world based awards done in past session won't be done again.
                        LevelManager.MaintainPossibleWorldBasedAwards();
                        EffectManager.SetAllFactorsToOne();
                        TheBridge.Rendering.EffectStatic.HasPreDrawn = false;

                        GC.Collect();
                    }
                }
            }
            else if (hasDrawnAfterAdded)
            {
                // Each update moves the active input's prompt toward 1 and the other two toward 0,
                // so switching devices crossfades the prompts.
                if (PCIntegrator.IsUsingTouch())
                {
                    ChangeTransparency(ref this.touchTransparency, true);
                    ChangeTransparency(ref this.keyboardTransparency, false);
                    ChangeTransparency(ref this.controllerTransparency, false);
                }
                else
                {
                    ChangeTransparency(ref this.touchTransparency, false);

                    if (PCIntegrator.IsGamePadConnected())
                    {
                        ChangeTransparency(ref this.keyboardTransparency, true);
                        ChangeTransparency(ref this.controllerTransparency, false);
                    }
                    else
                    {
                        ChangeTransparency(ref this.keyboardTransparency, false);
                        ChangeTransparency(ref this.controllerTransparency, true);
                    }
                }

                if (!this.StartLevel)
                {
                    long ticks = System.DateTime.UtcNow.Ticks;

                    // Records the gap since the previous update; lastUpdateTime starts at creation
                    // time, so the first gap includes the whole load.
                    updateTimes.Push(ticks - lastUpdateTime);
                    lastUpdateTime = ticks;

                    // The level may start once all 15 stored gaps are under 250,000 ticks (25 ms),
                    // or at once for the StartScreen, or 12 seconds (120,000,000 ticks) after
                    // creation, whichever comes first.
                    if ((updateTimes.Count == updateTimes.MaxSize && updateTimes.Max() < 250000)
                        || (levelToLoad == TheBridge.Levels.Enums.LevelTitle.StartScreen || loadingScreenCreationTime + 120000000L < ticks))
                    {
                        this.StartLevel = true;
                    }
                }
                
                if (!FadingOut && StartLevel)
                {
                    // The animation fades geometrically with an extra subtracted step so it
                    // reaches zero: 1 becomes 0.929, then about 0.863, and so on.
                    if (loadingAnimationTransparencyMultiplier > 0)
                    {
                        loadingAnimationTransparencyMultiplier = Math.Max(0, loadingAnimationTransparencyMultiplier * 0.93f - 0.001f);
                    }
                    else if (LevelTitleHelper.IsHubOrHallway(this.levelToLoad))
                    {
                        BeginFadeOut();

                        if (textTransp.Value == 1)
                        {
                            if (!hasLoaded)
                            {
                                doneLoadingTime = GameClock.DTNow;
                            }
                            hasLoaded = true;
                        }
                    }
                    else
                    {
                        // After loadingTrasp has finished fading in, it starts a 1-second fade to
                        // 0, which in Draw swaps the Loading text for the continue prompt. If
                        // Select was pressed earlier, the fade is skipped and the next block
                        // starts the fade-out straight away.
                        if (loadingTrasp.Value == 1 && !loadingTrasp.IsTransitioning)
                        {
                            if (!hasPressedEnter)
                                loadingTrasp.GoTo(0, 1, true, TransitionType.Cubic);

                            if (textTransp.Value == 1)
                            {
                                if (!hasLoaded)
                                {
                                    doneLoadingTime = GameClock.DTNow;
                                }
                                hasLoaded = true;
                            }
                        }

                        if (hasPressedEnter && !loadingTrasp.IsTransitioning)
                        {
                            BeginFadeOut();

                            if (textTransp.Value == 1)
                            {
                                if (!hasLoaded)
                                {
                                    doneLoadingTime = GameClock.DTNow;
                                }
                                hasLoaded = true;
                            }
                        }
                    }
                }
                if (FadingOut)
                {
                    // For hubs and hallways other than HubWorldConfigurationAfterWorld4, the
                    // player starts drawing once the screen is half faded; that one configuration
                    // starts it when the fade begins instead. hasDrawnPlayerManually limits this
                    // to once.
                    if (!hasDrawnPlayerManually && transparency.Value < 0.5f &&
                        GameWorld.player != null && LevelTitleHelper.IsHubOrHallway(levelToLoad) && levelToLoad != LevelTitle.HubWorldConfigurationAfterWorld4)
                    {
                        //player is in the world level here
                        hasDrawnPlayerManually = true;
                        GameWorld.player.StartDrawing();
                    }
                    if (transparency.Value == 0)
                    {
                        // The cast to object compares the reference itself with null.
                        if ((object)TextureStatic.SingleImages[(int)this.loadingScreenImage] != null && !TextureStatic.SingleImages[(int)this.loadingScreenImage].IsDisposed)
                        {
                            TextureStatic.SingleImages[(int)this.loadingScreenImage].Dispose();
                            TextureStatic.SingleImages[(int)this.loadingScreenImage] = null;

                        }
                        // The screen marks itself disposed only after its fade reaches 0, and then
                        // frees its own images and content.
                        this.Disposed = true;

                        loadingScreenCM.Unload();
                        loadingScreenCM = null;

                        GC.Collect();
                    }
                }
            }

            // Other levels act from the first fading update; for a hub world, updatesAfterAdd
            // counts only here, so the check passes on the seventh fading update.
            if (FadingOut && (!LevelTitleHelper.IsHubWorld(levelToLoad) || updatesAfterAdd++ > 5))
            {
                // The final fade starts only after at least one earlier fading update and more
                // than five fading draws, and only while no transition is running, so it is not
                // restarted while still in progress.
                if (hasUpdatedAfterFadeOut && !transparency.IsTransitioning && !this.Disposed &&
                    drawsAfterFadingOut > 5)
                {
                    GameClock.DTNow = DateTime.UtcNow.Ticks;

                    transparency.GoTo(0, 1.5f, true, TransitionType.Cubic);

                    if (!hasDrawnPlayerManually && GameWorld.player != null && levelToLoad == LevelTitle.HubWorldConfigurationAfterWorld4)
                    {
                        //player is in the world level here
                        hasDrawnPlayerManually = true;
                        GameWorld.player.StartDrawing();
                    }
                }

                hasUpdatedAfterFadeOut = true;
            }

            loadingTrasp.Update();

            transparency.Update();
        }

        /// <summary>
        /// Moves a value geometrically and clamps it to 0..1. Rising from 0 gives 0.00105, then
        /// about 0.00215, growing until it reaches 1; falling from 1 gives about 0.9514, then
        /// shrinks until it reaches 0.
        /// </summary>
        public static void ChangeTransparency(ref float value, bool increasing)
        {
            if (increasing)
                value = Math.Min(1, (value + 0.001f) * 1.05f);
            else
                value = Math.Max(0, value / 1.05f - 0.001f);
        }

        bool hasStartedLoading, hasFinishedLoading;
        int drawsAfterFadingOut;
        bool hasDrawnPlayerManually;
        float loadingAnimationTransparencyMultiplier;
        long lastFrameAnimationTime;
        Texture2D loadingAnimationTexture;
        /// <summary>
        /// Runs on the thread started in Update. It builds the level, runs its first physics
        /// passes, loads its images, and only then sets hasFinishedLoading, so Update never inserts
        /// a level that is only partly built.
        /// </summary>
        private void LoadLevel()
        {
            levelToAdd = LevelManager.SwitchToLevelWithoutLoader(levelToLoad) as Level;
            GameWorld.player.level = levelToAdd;//this must be assigned to level so that collision woudln't crash
            levelToAdd.DoInitialPhysicsIterations();
            GC.Collect();
            LevelManager.LoadAllImageAssetsForLevel(levelToLoad);
            hasFinishedLoading = true;
            LoadingScreen.IsLoadingScreenRunningThread = false;
        }

        /// <summary>
        /// Resets the game clock as the fade begins; drawsAfterFadingOut and updatesAfterAdd then
        /// count from this point.
        /// </summary>
        public override void BeginFadeOut()
        {
            this.FadingOut = true;
            GameClock.Reset();
        }

        /// <summary>
        /// Draw also moves the sequence forward: it sets hasDrawnOncesTranspIs1 and
        /// hasDrawnAfterAdded and counts draws made while fading, all of which Update waits on.
        /// </summary>
        public override void Draw()
        {
            if (Disposed)
                return;

            base.Draw();

            if (textTransp.Value == 1)
            {
                hasDrawnOncesTranspIs1 = true;
            }

            if (FadingOut)
            {
                drawsAfterFadingOut++;
            }

            // Combined alpha for all text: the fade-out value times the text fade-in, reduced by
            // any pause-screen cover. For example, 1 × 1 × (1 − 0.4) gives 0.6.
            float transp = this.transparency.Value * this.textTransp.Value
                * (1 - GameWorld.screens.PauseScreenCoverupTransparency);

            if (this.levelToLoad != LevelTitle.StartScreen)
            {
                if (loadingScreenImage != ImageType.Blank)
                {
                    Drawer.Draw(TextureStatic.Get(this.loadingScreenImage), Drawer.SlightlyBufferedRectangle, null, Color.White * this.transparency.Value * this.textTransp.Value, 0, Vector2.Zero, Drawer.MirrorScreen ? SpriteEffects.FlipHorizontally : SpriteEffects.None, 0.999925f);
                }

                Drawer.Draw(TextureStatic.Get(ImageType.Backdrop), Drawer.SlightlyBufferedRectangle, null, GaussianSmoothing.DeepGray * this.transparency.Value, 0, Vector2.Zero, SpriteEffects.None, 0.99992f);

                this.levelTitleParticles.Draw(transp);
                
                // Before loading is done, multiplier is 1, so only the Loading text and animation
                // show. Afterwards it follows loadingTrasp, and the prompts use 1 − multiplier, so
                // the two crossfade.
                var multiplier = hasLoaded ? loadingTrasp.Value : 1;
                this.loadingParticles.Draw(transp * multiplier * 
                    (LevelTitleHelper.IsHubOrHallway(levelToLoad) ? loadingAnimationTransparencyMultiplier : 1));
                
                if (hasLoaded)
                {
                    // pressAParticles follow keyboardTransparency, which Update raises while a
                    // gamepad is connected; pressEnterParticles follow controllerTransparency,
                    // which rises with no gamepad.
                    this.pressAParticles.Draw(transp * (1 - multiplier) * this.keyboardTransparency);
                    this.pressEnterParticles.Draw(transp * (1 - multiplier) * this.controllerTransparency);
                    var ftransp = transp * (1 - multiplier) * this.touchTransparency;
                    if (ftransp > 0)
                        this.tapHereParticles.Draw(ftransp);
                }

                // Each draw moves the animation clock forward by at most 1,000,000 units, so a
                // long stall advances the animation by at most one frame per draw.
                var time = Math.Min(1000000L, GameClock.DTNow - lastFrameAnimationTime);
                lastFrameAnimationTime += time;

                // Frame index is the elapsed animation time divided by 1,000,000; Math.Abs keeps
                // it non-negative if the game clock starts behind the creation tick.
                int frame = Math.Abs((int)((lastFrameAnimationTime - loadingScreenCreationTime) / 1000000L));
                Drawer.Draw(loadingAnimationTexture, LoadingAnimationDrawSpot, TextureStatic.GetClipRectangle(ImageType.LoadingAnimation, frame), Color.White * (transp * multiplier * loadingAnimationTransparencyMultiplier), 0, TextureStatic.GetOrigin(ImageType.LoadingAnimation, frame), 1, SpriteEffects.None, 1);
            }

            LoadingScreenDrawer.Draw(this.levelToLoad, transp);

            // hasDrawnAfterAdded is set only after a full draw that followed the level insert,
            // which lets Update begin the input and fade-out logic.
            if (this.hasAddedLevel)
            {
                this.hasDrawnAfterAdded = true;
            }
        }
    }
}
