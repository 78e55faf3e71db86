/*
 * Runs the transition screen that leads into World3Level3. It shows that level's loading image,
 * waits for the music to fade and for level content to be reset, and loads the next level on a
 * worker thread. It then shakes the image with an explosion sound and controller rumble, and
 * finally invites the player to continue. Update moves through a chain of one-way flags (content
 * reset, load started, level added, first draw after adding), and Draw sets two of those flags, so
 * both must run each frame for the chain to advance. After the player confirms, the screen fades
 * out, disposes its loading image and unloads its own content manager.
 */
using System;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TheBridge.Audio.Enums;
using TheBridge.Clock;
using TheBridge.Effects;
using TheBridge.GameElements;
using TheBridge.Input;
using TheBridge.Input.Enums;
using TheBridge.LevelObjects.Mechanics;
using TheBridge.Levels;
using TheBridge.Levels.Enums;
using TheBridge.Mathematics;
using TheBridge.Particles;
using TheBridge.Rendering;
using TheBridge.Storage;
using SensorInput;

namespace TheBridge.Screens
{
    class W3L2ExplosionScreen : GameScreen
    {
        /// <summary>
        /// Length of the shake in DateTime ticks (100 ns each): 40,000,000 ticks is 4 seconds,
        /// also the divisor used for the shake falloff.
        /// </summary>
        private const long Duration = 40000000L;
        private readonly TextFogParticleContainer levelTitleParticles;
        private readonly TextFogParticleContainer loadingParticles;
        /// <summary>
        /// UtcNow ticks at construction: the origin for the 12-second fallback start of the shake
        /// and for the loading animation's frame index.
        /// </summary>
        private readonly long loadingScreenCreationTime;
        private readonly ImageType loadingScreenImage;
        private readonly tfloat loadingTrasp;
        private readonly TextFogParticleContainer pressAParticles;
        private readonly TextFogParticleContainer pressEnterParticles;
        private readonly TextFogParticleContainer tapHereParticles;
        private readonly tfloat textTransp;
        /// <summary>
        /// Gaps in ticks between the last 15 shake-scheduling updates; the shake waits until every
        /// gap is short or a time limit passes.
        /// </summary>
        private readonly FixedQueue<long> updateTimes;
        /// <summary>
        /// Tick at which the shake ends and the prompt sequence may proceed; long.MaxValue until
        /// scheduled, which keeps every currentTicks &gt;= comparison false.
        /// </summary>
        private long FadeOutTime;

        private long StartTime;

        private bool hasAddedLevel;

        private bool hasDrawnAfterAdded;

        /// <summary>
        /// Set only by Draw once textTransp has reached 1; Update waits for it before resetting
        /// content and starting the load.
        /// </summary>
        private bool hasDrawnOncesTranspIs1;

        private bool hasLoaded;

        private bool hasPlayedSound;

        private bool hasPressedEnter;

        private bool hasUnloaded;

        private bool hasUpdatedAfterFadeOut;

        private long lastUpdateTime;
        /// <summary>
        /// GameClock time when the continue prompt became available; long.MaxValue until then, and
        /// passed to the touch check for the continue area.
        /// </summary>
        private long doneLoadingTime;

        private ContentManager loadingScreenCM;

        /// <summary>
        /// Alphas of the three prompt styles, moved toward 1 or 0 each update by
        /// LoadingScreen.ChangeTransparency according to the current input mode.
        /// </summary>
        private float keyboardTransparency;
        private float controllerTransparency;
        private float touchTransparency;

        /// <summary>
        /// Shake offset added to the image, the text and the loading animation; reset to zero while
        /// fading out.
        /// </summary>
        private Vector2 positionalDisplacement;

        /// <summary>
        /// Master alpha for the fade-out: it stays 1 until the fade starts, then goes to 0, at
        /// which point the screen disposes itself.
        /// </summary>
        public tfloat transparency;

        /// <summary>
        /// Counts updates spent waiting with the music quiet, so the content reset is delayed by a
        /// few frames.
        /// </summary>
        private int updates;

        public W3L2ExplosionScreen()
            : base(false)
        {
            // No load is running yet; this is set true only around the LoadLevel worker thread.
            LoadingScreen.IsLoadingScreenRunningThread = false;
            doneLoadingTime = long.MaxValue;
            hasDrawnAfterAdded = false;
            loadingScreenCreationTime = DateTime.UtcNow.Ticks;
            updates = 0;
            hasPressedEnter = false;
            hasUnloaded = false;
            hasLoaded = false;
            hasDrawnOncesTranspIs1 = false;
            Player.CanPlayDrawSoundDueToStartConfig = true;

            loadingTrasp = new tfloat(0f);
            textTransp = new tfloat(0f);
            // Text fades in from 0 to 1; the unload step in Update depends on Draw seeing it at 1.
            textTransp.GoTo(1f, 1f, true, TransitionType.Cubic);
            loadingTrasp.GoTo(1f, .25f, true, TransitionType.Cubic);
            positionalDisplacement = Vector2.Zero;
            GameClock.Reset();
            StartTime = long.MaxValue;
            FadeOutTime = long.MaxValue;
            transparency = new tfloat(1f);
            GaussianSmoothing.IgnoreUntilDone = true;
            hasPlayedSound = false;
            hasAddedLevel = false;
            lastUpdateTime = loadingScreenCreationTime;
            updateTimes = new FixedQueue<long>(15);
            // Remembered so that Update can rebuild the text when the language changes.
            previousLanguageIndex = StringManager.CurrentLanguageIndex;

            levelTitleParticles = new TextFogParticleContainer(.43636364f, .99998f, .99997f);
            loadingParticles = new TextFogParticleContainer(.43636364f, .99998f, .99997f);
            pressAParticles = new TextFogParticleContainer(.43636364f, .99998f, .99997f);
            pressEnterParticles = new TextFogParticleContainer(.43636364f, .99998f, .99997f);
            tapHereParticles = new TextFogParticleContainer(.43636364f, .99998f, .99997f);
            CreateParticles();

            // Exactly one of the three prompt alphas starts at 1: touch when touch is in use,
            // otherwise keyboardTransparency when a gamepad is connected, otherwise
            // controllerTransparency.
            keyboardTransparency = PCIntegrator.IsUsingTouch() ? 0 : PCIntegrator.IsGamePadConnected() ? 1 : 0;
            controllerTransparency = PCIntegrator.IsUsingTouch() ? 0 : PCIntegrator.IsGamePadConnected() ? 0 : 1;
            touchTransparency = PCIntegrator.IsUsingTouch() ? 1 : 0;

            loadingScreenImage = LoadingScreenDrawer.GetLoadingScreenImage(LevelTitle.World3Level3);
            // A separate ContentManager holds the loading image and animation, so unloading it at
            // the end of the fade releases only these assets and not shared content.
            loadingScreenCM = new ContentManager(GameWorld.SharedContent.ServiceProvider, GameWorld.SharedContent.RootDirectory);
            loadingAnimationTexture = loadingScreenCM.Load<Texture2D>(TextureStatic.NonSharedInfo[(int)TextureStatic.Sprites[(int)ImageType.LoadingAnimation][0].SpriteSheet].FilePath);
            TextureStatic.AddImage(loadingScreenImage, loadingScreenCM);

            hasStartedLoading = false;
            hasFinishedLoading = false;
            loadingAnimationTransparencyMultiplier = 1;
            lastFrameAnimationTime = GameClock.DTNow;
        }

        /// <summary>
        /// Clears and rebuilds every text particle set from the current language; it is called at
        /// construction and again whenever the language index changes.
        /// </summary>
        private void CreateParticles()
        {
            levelTitleParticles.ClearText();
            loadingParticles.ClearText();
            pressAParticles.ClearText();
            pressEnterParticles.ClearText();
            tapHereParticles.ClearText();

            String text = LevelManager.GetChapterNumerals(LevelTitle.World3Level3);
            levelTitleParticles.AddText(text, Drawer.Center + new Vector2(0f, 290f), .288f);
            loadingParticles.AddText(StringManager.GetString(Phrase.Loading), Drawer.Center + new Vector2(0f, 375f), .288f);
            // The two prompts share the same text, scale and position and differ in the key glyph
            // and the parameters after it; the last argument is true for four of the languages.
            pressEnterParticles.AddCenteredMultitext(StringManager.GetPressKeywordHackInToContinue(), StringManager.GetString(Phrase.ToContinue), .288f, true, Drawer.Center + new Vector2(0f, 375f), Keys.Enter, 0.35f, 0, 1f, true, StringManager.CurrentLanguageIndex == (int)LanguageType.French || StringManager.CurrentLanguageIndex == (int)LanguageType.German || StringManager.CurrentLanguageIndex == (int)LanguageType.Italian || StringManager.CurrentLanguageIndex == (int)LanguageType.Spanish);
            pressAParticles.AddCenteredMultitext(StringManager.GetPressKeywordHackInToContinue(), StringManager.GetString(Phrase.ToContinue), .288f, true, Drawer.Center + new Vector2(0f, 375f), "'", 1f, 13, 1f, true, StringManager.CurrentLanguageIndex == (int)LanguageType.French || StringManager.CurrentLanguageIndex == (int)LanguageType.German || StringManager.CurrentLanguageIndex == (int)LanguageType.Italian || StringManager.CurrentLanguageIndex == (int)LanguageType.Spanish);
            tapHereParticles.AddText("                                                                                   ", Drawer.Center + new Vector2(0f, 415f), .288f, true, true, 1.25f);
            tapHereParticles.AddText(StringManager.GetString(Phrase.TapHereToContinue), Drawer.Center + new Vector2(0f, 415f), .288f, true, true, 1f, false);
        }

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
            long currentTicks;

            // Set on the update that resets content, so input is not read on that same update.
            bool justUnloaded = false;
            // Content is reset only after the text is fully visible and the music multiplier has
            // dropped below 0.1; because the counter is post-incremented, 6 > 5 first holds on the
            // seventh such update.
            if (!hasUnloaded && hasDrawnOncesTranspIs1 && GameWorld.audioManager.MusicVolumeMultiplier < .1f)
            {
                if (updates++ > 5)
                {
                    GameWorld.ResetLevelContent();
                    hasUnloaded = true;
                    justUnloaded = true;
                }
            }

            // Input counts only when the screen stack is not paused and at least 2,500,000
            // GameClock ticks (0.25 s) have passed since the last pause.
            if (!justUnloaded && GameWorld.screens != null && !GameWorld.screens.IsPaused && GameClock.DTNow - GameWorld.screens.lastPauseTime > 2500000L)
            {
                // By operator precedence, hasLoaded applies only to the touch check: the Select
                // action sets hasPressedEnter at any time, while a touch counts only once loading
                // is done.
                if (GameWorld.controller.ContainsAsBool(ActionType.Select) || GameWorld.controller.TouchManager.IsTouchingContinueForLoadingScreen(doneLoadingTime) && hasLoaded)
                {
                    hasPressedEnter = true;
                }
            }

            if (hasDrawnAfterAdded)
            {
                // Once the added level has been drawn, effect factors are reset on every later
                // update.
                EffectManager.ResetAllFactors();
            }
            if (!hasAddedLevel)
            {
                if (hasDrawnOncesTranspIs1 && hasUnloaded)
                {
                    if (!hasStartedLoading)
                    {
                        // hasStartedLoading makes this block run once; the worker sets
                        // hasFinishedLoading, which later updates poll.
                        hasStartedLoading = true;
                        hasFinishedLoading = false;
                        Level.DontResetLevelContent = true;
                        // The player's level is cleared here and set again by LoadLevel once the
                        // new level exists.
                        GameWorld.player.level = null;
                        LoadingScreen.IsLoadingScreenRunningThread = true;
                        new Thread(LoadLevel).Start();
                    }
                    if (hasFinishedLoading)
                    {
                        // The loaded level goes to the front of the screen list; the next Draw
                        // then sets hasDrawnAfterAdded, which unlocks the shake and prompt logic
                        // below.
                        GameWorld.screens.Insert(0, levelToAdd);
                        hasAddedLevel = true;
                        LevelManager.LoadAllImageAssetsForLevel(LevelTitle.World3Level3);

                        EffectManager.SetAllFactorsToOne();
                        EffectStatic.HasPreDrawn = false;
                        GC.Collect();
                    }
                }           
            }
            else
            {
                if (hasDrawnAfterAdded)
                {
                    // Moves the alpha for the active input mode toward 1 and the others toward 0,
                    // using the same keyboard/controller mapping as the constructor.
                    if (PCIntegrator.IsUsingTouch())
                    {
                        LoadingScreen.ChangeTransparency(ref touchTransparency, true);
                        LoadingScreen.ChangeTransparency(ref keyboardTransparency, false);
                        LoadingScreen.ChangeTransparency(ref controllerTransparency, false);
                    }
                    else
                    {
                        LoadingScreen.ChangeTransparency(ref touchTransparency, false);
                        if (PCIntegrator.IsGamePadConnected())
                        {
                            LoadingScreen.ChangeTransparency(ref keyboardTransparency, true);
                            LoadingScreen.ChangeTransparency(ref controllerTransparency, false);
                        }
                        else
                        {
                            LoadingScreen.ChangeTransparency(ref keyboardTransparency, false);
                            LoadingScreen.ChangeTransparency(ref controllerTransparency, true);
                        }
                    }
                    currentTicks = DateTime.UtcNow.Ticks;
                    if (StartTime == long.MaxValue)
                    {
                        // Until the shake is scheduled, each update records its interval. With 15
                        // samples all below 250,000 ticks (25 ms), the shake starts now; otherwise
                        // it starts anyway once 120,000,000 ticks (12 s) have passed since
                        // construction.
                        updateTimes.Push(currentTicks - lastUpdateTime);
                        lastUpdateTime = currentTicks;
                        if (updateTimes.Count == updateTimes.MaxSize && updateTimes.Max() < 250000L || loadingScreenCreationTime + 120000000L < currentTicks)
                        {
                            StartTime = currentTicks;
                            // FadeOutTime is StartTime plus Duration, so the rumble and Normallize
                            // both fall to zero at the same tick.
                            FadeOutTime = currentTicks + Duration;
                        }
                    }
                    
                    if (!FadingOut && currentTicks >= StartTime)
                    {
                        if (!hasPlayedSound)
                        {
                            GameWorld.audioManager.PlaySound(false, SoundType.Explosion, .7f);
                            hasPlayedSound = true;
                        }                
                        // Rumble strength is the smoothed share of the shake still to come. For
                        // example, 1 s into the 4 s shake, (4 − 1) / 4 = 0.75 and SmoothStep gives
                        // 0.84375; at FadeOutTime it is 0.
                        float gamepadVibration = MathHelper.SmoothStep(0, 1,
                                                    MathHelper.Clamp((FadeOutTime - currentTicks) / (float)Duration,
                                                    0f, 1f));
                        GameWorld.controller.Rumble(gamepadVibration, gamepadVibration, 1000000L);
                    }

                    if (!FadingOut && currentTicks >= FadeOutTime)
                    {
                        // After the shake, the loading animation fades first: each update
                        // multiplies its alpha by 0.93, subtracts 0.001 and clamps at 0. So 1
                        // becomes 0.929, then about 0.863, and reaches 0 after 59 updates.
                        if (loadingAnimationTransparencyMultiplier > 0)
                        {
                            loadingAnimationTransparencyMultiplier = Math.Max(0, loadingAnimationTransparencyMultiplier * .93f - .001f);
                        }
                        else
                        {
                            // Once the loading text is fully shown and idle, it fades out unless
                            // the player has already pressed. Draw shows the prompts at 1 −
                            // loadingTrasp once hasLoaded is set, so this fade is what brings the
                            // continue prompt in.
                            if (loadingTrasp.Value == 1f && !loadingTrasp.IsTransitioning)
                            {
                                if (!hasPressedEnter)
                                {
                                    loadingTrasp.GoTo(0f, 1f, true, TransitionType.Cubic);
                                }
                                // hasLoaded waits for textTransp to be 1; doneLoadingTime keeps
                                // the GameClock time of the first update on which that held.
                                if (textTransp.Value == 1f)
                                {
                                    if (!hasLoaded)
                                    {
                                        doneLoadingTime = GameClock.DTNow;
                                    }
                                    hasLoaded = true;
                                }
                            }
                            // A press starts the fade-out only when loadingTrasp is not
                            // mid-transition. A press made before the loading text faded leaves
                            // loadingTrasp at 1, so the continue prompt is never shown.
                            if (hasPressedEnter && !loadingTrasp.IsTransitioning)
                            {
                                BeginFadeOut();
                                // Repeats the hasLoaded step for the path where the press skipped
                                // the loading-text fade.
                                if (textTransp.Value == 1f)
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
                    // When the fade-out reaches 0, the loading image is disposed and removed from
                    // TextureStatic, Disposed stops further drawing and restarts of the fade, and
                    // the screen's content manager is unloaded and dropped.
                    if (transparency.Value == 0f && FadingOut)
                    {
                        if (TextureStatic.SingleImages[(int)loadingScreenImage] != null && !TextureStatic.SingleImages[(int)loadingScreenImage].IsDisposed)
                        {
                            TextureStatic.SingleImages[(int)loadingScreenImage].Dispose();
                            TextureStatic.SingleImages[(int)loadingScreenImage] = null;
                        }
                        Disposed = true;
                        loadingScreenCM.Unload();
                        loadingScreenCM = null;
                        GC.Collect();
                    }

                    // transparency only advances inside this branch, so the fade-out proceeds only
                    // after the level has been added and drawn.
                    transparency.Update();
                }
            }
            if (FadingOut)
            {
                // The fade starts on the second update after BeginFadeOut, because the first one
                // only sets hasUpdatedAfterFadeOut. GameClock.DTNow is set to wall-clock ticks
                // just before the transition is issued, and it is issued again whenever the last
                // one has ended before disposal.
                if (hasUpdatedAfterFadeOut && !transparency.IsTransitioning && !Disposed)
                {
                    GameClock.DTNow = DateTime.UtcNow.Ticks;
                    transparency.GoTo(0f, 1.5f, true, TransitionType.Cubic);
                }
                hasUpdatedAfterFadeOut = true;
            }
            loadingTrasp.Update();
        }

        private Texture2D loadingAnimationTexture;
        private bool hasStartedLoading;
        private bool hasFinishedLoading;
        private int previousLanguageIndex;
        private float loadingAnimationTransparencyMultiplier;
        private long lastFrameAnimationTime;
        Level levelToAdd;
        /// <summary>
        /// Runs on a worker thread: it builds World3Level3, attaches it to the player, runs its
        /// initial physics iterations and loads its images, then sets hasFinishedLoading for Update
        /// to pick up.
        /// </summary>
        private void LoadLevel()
        {
            levelToAdd = LevelManager.SwitchToLevelWithoutLoader(LevelTitle.World3Level3) as Level;
            GameWorld.player.level = levelToAdd;
            levelToAdd.DoInitialPhysicsIterations();
            GC.Collect();
            LevelManager.LoadAllImageAssetsForLevel(LevelTitle.World3Level3);
            hasFinishedLoading = true;
            LoadingScreen.IsLoadingScreenRunningThread = false;
        }

        /// <summary>
        /// Sets FadingOut, which zeroes the shake offset in Draw and lets Update start the fade on
        /// its second pass.
        /// </summary>
        public override void BeginFadeOut()
        {
            FadingOut = true;
            GameClock.Reset();
        }

        /// <summary>
        /// Scales a shake offset by the smoothed share of the shake left, from full at StartTime to
        /// 0 at StartTime + Duration, and returns 0 before StartTime. For example, 2 s in, (4 − 2)
        /// / 4 = 0.5 gives SmoothStep 0.5, so a raw 60 becomes 30. Math.Max turns negative results
        /// into 0.
        /// </summary>
        private float Normallize(float value)
        {
            long currentTicks = DateTime.UtcNow.Ticks;
            if (currentTicks >= StartTime)
            {
                return Math.Max(0, value *
                                    MathHelper.SmoothStep(0, 1,
                                                          MathHelper.Clamp((Duration - currentTicks + StartTime) / (float)Duration,
                                                          0f, 1f)));
            }
            return 0f;
        }

        public override void Draw()
        {
            if (Disposed)
            {
                return;
            }
            base.Draw();

            if (textTransp.Value == 1f)
            {
                hasDrawnOncesTranspIs1 = true;
            }

            if (!FadingOut)
            {
                // Raw offsets are uniform in [−90, 90) before Normallize scales them.
                positionalDisplacement.X = Normallize((float)(random.NextDouble() * 180f - 90)); 
                positionalDisplacement.Y = Normallize((float)(random.NextDouble() * 180f - 90));
            }
            else
            {
                positionalDisplacement.X = positionalDisplacement.Y = 0;
            }
            // totalTrasp combines the fade-out, the text fade-in and the pause overlay; the
            // loading image and backdrop below leave out the pause factor.
            float totalTrasp = transparency.Value * textTransp.Value * (1f - GameWorld.screens.PauseScreenCoverupTransparency);
            Drawer.Draw(TextureStatic.Get(loadingScreenImage), Drawer.Center + positionalDisplacement, null, Color.White * transparency.Value * textTransp.Value, 0, TextureStatic.GetOrigin(loadingScreenImage, 0), 1.06787109f, Drawer.MirrorScreen ? SpriteEffects.FlipHorizontally : SpriteEffects.None, .999925f);
            Drawer.Draw(TextureStatic.Get(ImageType.Backdrop), Drawer.SlightlyBufferedRectangle, null, GaussianSmoothing.DeepGray * transparency.Value, 0f, Vector2.Zero, SpriteEffects.None, .99992f);

            levelTitleParticles.Draw(totalTrasp, positionalDisplacement, 1f, 1f, true, SpriteEffects.None, Color.White);
            
            // Before hasLoaded the loading text is fully shown. After it, the text uses
            // loadingTrasp and each prompt uses 1 − loadingTrasp times its input-mode alpha, so
            // they cross-fade.
            float loadingTrasper = hasLoaded ? loadingTrasp.Value : 1f;
            loadingParticles.Draw(totalTrasp * loadingTrasper, positionalDisplacement, 1f, 1f, true, SpriteEffects.None, Color.White);
            if (hasLoaded)
            {
                pressAParticles.Draw(totalTrasp * (1f - loadingTrasper) * keyboardTransparency, positionalDisplacement, 1f, 1f, true, SpriteEffects.None, Color.White);
                pressEnterParticles.Draw(totalTrasp * (1f - loadingTrasper) * controllerTransparency, positionalDisplacement, 1f, 1f, true, SpriteEffects.None, Color.White);
                float tapHereTransparency = totalTrasp * (1f - loadingTrasper) * touchTransparency;
                if (tapHereTransparency > 0)
                {
                    tapHereParticles.Draw(tapHereTransparency, positionalDisplacement, 1f, 1f, true, SpriteEffects.None, Color.White);
                }
            }
            LoadingScreenDrawer.Draw(LevelTitle.World3Level3, totalTrasp);
            // The animation clock advances by the GameClock time since the last draw, capped at
            // 1,000,000 ticks per draw. The frame index counts that clock's distance from creation
            // in 1,000,000-tick steps, so after a stall the frame moves on by at most one per
            // draw.
            long newLastFrameAnimationTime = Math.Min(1000000, GameClock.DTNow - lastFrameAnimationTime);
            lastFrameAnimationTime += newLastFrameAnimationTime;
            int index = Math.Abs((int)((lastFrameAnimationTime - loadingScreenCreationTime) / 1000000));

            Drawer.Draw(loadingAnimationTexture, LoadingScreen.LoadingAnimationDrawSpot + positionalDisplacement, TextureStatic.GetClipRectangle(ImageType.LoadingAnimation, index), Color.White * (totalTrasp * loadingTrasper * loadingAnimationTransparencyMultiplier), 0f, TextureStatic.GetOrigin(ImageType.LoadingAnimation, index), 1f, SpriteEffects.None, 1f);
            if (hasAddedLevel)
            {
                // Marks that the added level has been drawn at least once; Update checks this
                // before resetting effect factors and starting the shake.
                hasDrawnAfterAdded = true;
            }
        }
    }
}
