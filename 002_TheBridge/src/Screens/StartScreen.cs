/*
 * Runs once the save device is available, picks the level the player last played, and queues the
 * matching hub or loading screen under itself. It then holds a full-screen black cover until the
 * first content is ready, waits out a short delay and fades the cover away. Update drives
 * everything. On its first ready frame it calls Loader, which picks the destination, sets the
 * instant-fade flag and marks loading done. Later frames poll that content, call BeginFadeOut and
 * run the fade. The screen disposes itself once the cover is fully clear, setting the static
 * started-game flags as it goes.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using TheBridge.Audio;
using TheBridge.Audio.Enums;
using TheBridge.Clock;
using TheBridge.Effects;
using TheBridge.GameElements;
using TheBridge.Input;
using TheBridge.Levels;
using TheBridge.Levels.Enums;
using TheBridge.Levels.Hub;
using TheBridge.LevelObjects.Mechanics;
using TheBridge.Mathematics;
using TheBridge.Menus;
using TheBridge.Storage;
using TheBridge.Rendering;
using TheBridge.WispManagement;

namespace TheBridge.Screens
{
    class StartScreen : GameScreen
    {
        /// <summary>
        /// Reset to false on construction and set true only in the frame the cover finishes fading
        /// out.
        /// </summary>
        public static bool HasStartedGame;
        /// <summary>
        /// Alpha of the black cover drawn in Draw: it starts at 1 (opaque) and ends at 0, which
        /// disposes the screen.
        /// </summary>
        readonly tfloat transparency;
        /// <summary>
        /// UTC tick time after which the fade may begin; long.MaxValue keeps the comparison in
        /// Update false until BeginFadeOut sets a real time.
        /// </summary>
        long startFadeOutTime;
        bool hasStartedLoader, hasEndedLoader;
        bool instantFadeOut;
        /// <summary>
        /// Null until the first ready frame, after which Loader may promote it to another hub
        /// configuration.
        /// </summary>
        LevelTitle lastLevel;
        public StartScreen() : base(false)
        {
            HasStartedGame = false;
            startFadeOutTime = long.MaxValue;
            transparency = new tfloat(1);
            TextOverlayManager.Reset();
            HubWorld.ResetStatics();
            hasStartedLoader = false;
            hasEndedLoader = false;
            instantFadeOut = false;
            lastLevel = LevelTitle.Null;
            // Pausing stays off while the cover is up and is re-enabled only when the fade
            // actually starts.
            GameWorld.screens.AllowPause = false;
        }
        public override void BeginFadeOut()
        {
            EffectStatic.HasPreDrawn = false;
            FadingOut = true;
            // A tick is 100 ns, so 35,000,000 ticks adds a 3.5 second hold before the fade may
            // start.
            startFadeOutTime = (DateTime.UtcNow.Ticks + 35000000);
        }
        public override void Update()
        {
            base.Update();
            // Nothing happens until the game saver has a storage device. Because BeginFadeOut sets
            // FadingOut, this block runs only until the fade has been requested.
            if (!FadingOut && GameWorld.gameSaver.device != null)
            {
                // One-time setup; the flag is set before Loader runs, so the loader cannot be
                // entered twice.
                if (!hasStartedLoader)
                {
                    EffectManager.ClearNonSharedEffects();
                    LevelManager.MakeSureSaveIsFresh();
                    lastLevel = LevelManager.GetMostRecentlyPlayedLevel();
                    // For a hub start before World 1 Level 1 has been beaten, a song named
                    // BlankMusic is loaded and played.
                    if (LevelTitleHelper.IsHubWorld(lastLevel) && !LevelTimesManager.HasBeatenLevel(LevelTitle.World1Level1, false))
                    {
                        GameWorld.audioManager.LoadSong("BlankMusic", "Music\\BlankMusic");
                        GameWorld.audioManager.SongPlay("BlankMusic", false);
                    }
                    hasStartedLoader = true;
                    Loader();
                }
                if (hasEndedLoader)
                {
                    // && binds tighter than ||, so the checks read: a non-hub level that is not
                    // Null; or Intro/Null with the tree loaded; or, on its own, non-bridge content
                    // loaded.
                    if ((!LevelTitleHelper.IsHubWorld(lastLevel) && lastLevel != LevelTitle.Null) ||
                        ((lastLevel == LevelTitle.HubWorldConfigurationIntro || lastLevel == LevelTitle.Null) && HubContentManager.HasLoadedTree() || HubContentManager.HasLoadedNonBridgeContent()))
                    {
                        BeginFadeOut();
                        // Level resumes skip the 3.5 second hold: a start time of 0 is already in
                        // the past on the next check.
                        if (instantFadeOut)
                        {
                            startFadeOutTime = 0;
                        }
                    }
                }
            }
            if (FadingOut)
            {
                // The transition is started only once, because after GoTo the value is
                // transitioning until it reaches its target.
                if (transparency.Value > 0 && !transparency.IsTransitioning)
                {
                    DateTime now = DateTime.UtcNow;
                    if (now.Ticks >= startFadeOutTime)
                    {
                        GameClock.DTNow = DateTime.UtcNow.Ticks;
                        GameWorld.screens.AllowPause = true;
                        // 1.5 for the quick route set by Loader, otherwise a slow 6.5, with cubic
                        // easing.
                        transparency.GoTo(0, instantFadeOut ? 1.5f : 6.5f, true, TransitionType.Cubic);
                    }
                }
                // Checked before transparency.Update, so disposal happens one frame after the
                // value first reads 0.
                if (transparency.Value == 0)
                {
                    GC.Collect();
                    HasStartedGame = true;
                    GameWorld.HasEverStartedGame = true;
                    Disposed = true;
                }
                transparency.Update();
            }
            if (LevelTitleHelper.IsHubWorld(lastLevel))
            {
                HubContentManager.ThumpThump();
            }
        }
        void Loader()
        {
            // A fresh or intro hub start is promoted to the after-World-1 hub configuration once
            // World 1 is beaten.
            if (lastLevel == LevelTitle.HubWorldConfigurationIntro ||
                lastLevel == LevelTitle.Null)
            {
                if (LevelManager.HasBeatenWorld(1, false))
                {
                    lastLevel = LevelTitle.HubWorldConfigurationAfterWorld1;
                }
            }
            GameWorld.HasWonGame = LevelManager.HasBeatenWorld(4, false);
            // World levels and their hubs all resume through a LoadingScreen for a world hub and
            // take the quick fade. For example, a World 2 level with World 1 not completed loads
            // World1Hub.
            if (LevelTitleHelper.IsWorld1Level(lastLevel) ||
                lastLevel == LevelTitle.World1Hub ||
                lastLevel == LevelTitle.World1HubDone)
            {
                GameWorld.screens.Insert(0, new LoadingScreen(LevelTitle.World1Hub));
                instantFadeOut = true;
            }
            else if (LevelTitleHelper.IsWorld2Level(lastLevel) ||
                lastLevel == LevelTitle.World2Hub ||
                lastLevel == LevelTitle.World2HubDone)
            {
                if (!LevelTimesManager.HasCompletedWorld(1, false))
                {
                    GameWorld.screens.Insert(0, new LoadingScreen(LevelTitle.World1Hub));
                }
                else
                {
                    GameWorld.screens.Insert(0, new LoadingScreen(LevelTitle.World2Hub));
                }
                instantFadeOut = true;
            }
            else if (LevelTitleHelper.IsWorld3Level(lastLevel) ||
                lastLevel == LevelTitle.World3Hub ||
                lastLevel == LevelTitle.World3HubDone)
            {
                // In trial mode, World 3 and World 4 resumes fall back to World1Hub.
                if (GameWorld.IsInTrialMode)
                {
                    GameWorld.screens.Insert(0, new LoadingScreen(LevelTitle.World1Hub));
                }
                else
                {
                    GameWorld.screens.Insert(0, new LoadingScreen(LevelTitle.World3Hub));
                }
                instantFadeOut = true;
            }
            else if (LevelTitleHelper.IsWorld4Level(lastLevel) ||
                lastLevel == LevelTitle.World4Hub ||
                lastLevel == LevelTitle.World4HubDone)
            {
                if (GameWorld.IsInTrialMode)
                {
                    GameWorld.screens.Insert(0, new LoadingScreen(LevelTitle.World1Hub));
                }
                else
                {
                    GameWorld.screens.Insert(0, new LoadingScreen(LevelTitle.World4Hub));
                }
                instantFadeOut = true;
            }
            else
            {
                if (GameWorld.IsInTrialMode)
                {
                    // In trial mode, only AfterWorld2 and Intro hub configurations pass through,
                    // and any other hub value becomes AfterWorld1. A non-hub value, such as Null,
                    // becomes Intro.
                    GameWorld.screens.Insert(0, new HubWorld(LevelTitleHelper.IsHubWorld(lastLevel) ?
                        (lastLevel == LevelTitle.HubWorldConfigurationAfterWorld2 || lastLevel == LevelTitle.HubWorldConfigurationIntro ? lastLevel : LevelTitle.HubWorldConfigurationAfterWorld1) :
                        LevelTitle.HubWorldConfigurationIntro));
                }
                else
                {
                    GameWorld.screens.Insert(0, new HubWorld(LevelTitleHelper.IsHubWorld(lastLevel) ? lastLevel : LevelTitle.HubWorldConfigurationIntro));
                }
                if (LevelTitleHelper.IsHubWorld(lastLevel))
                {
                    // A hub resume starts with the player's draw sound suppressed.
                    Player.CanPlayDrawSoundDueToStartConfig = false;
                }
                if (GameWorld.player != null)
                {
                    GameWorld.player.StartDrawing();
                }
            }
            GameWorld.screens.AllowPause = false;
            hasEndedLoader = true;
        }
        public override void Draw()
        {
            if (Disposed)
            {
                return;
            }
            base.Draw();
            // Draws an opaque-to-clear black layer over everything at depth .99999f, so this fade
            // is what reveals the queued screen.
            Drawer.Draw(TextureStatic.Get(ImageType.BlankWhite), Drawer.ThreeTimesRectangle, null, Color.Black * transparency.Value, 0, Vector2.Zero, SpriteEffects.None, .99999f);
        }
    }
}
