/*
 * Asks the player to confirm wiping their save, showing three lines of fog text above a menu and
 * pausing the game clock while it is visible. GoBack or Pause fades the screen out, and GoBack
 * also opens the pause options screen. When the static RestartGame flag is set during the fade,
 * the screen waits until GaussianSmoothing reports halfway. It then disposes all screens, resets
 * progress, writes the reset save and starts a new StartScreen. ExecuteGameRestart is public and
 * static and takes a flag that controls whether the save is overwritten.
 */
using System;
using Microsoft.Xna.Framework;
using TheBridge.Audio.Enums;
using TheBridge.Clock;
using TheBridge.GameElements;
using TheBridge.Input.Enums;
using TheBridge.Levels;
using TheBridge.Mathematics;
using TheBridge.Menus;
using TheBridge.Particles;
using TheBridge.Storage;
using TheBridge.WispManagement;

namespace TheBridge.Screens
{
    class VerifyClearDataScreen : GameScreen
    {
        const float Scale = .36f;
        const float FogScale = .54545456f;
        /// <summary>
        /// While set, Update keeps this screen alive and freezes its fade and menu until the
        /// restart runs, then clears it.
        /// </summary>
        public static bool RestartGame;
        readonly TextFogParticleContainer particles;
        readonly tfloat transparency;
        readonly VerifyClearDataMenu menu;
        public VerifyClearDataScreen() :
            base(true)
        {
            menu = new VerifyClearDataMenu(new Vector2(960, 740));
            particles = new TextFogParticleContainer(FogScale, .99995f, .99994f);
            particles.AddText(StringManager.GetString(Phrase.VerifyClearDataLine1), new Vector2(960, 200), Scale);
            particles.AddText(StringManager.GetString(Phrase.VerifyClearDataLine2), new Vector2(960, 300), Scale);
            particles.AddText(StringManager.GetString(Phrase.VerifyClearDataLine3), new Vector2(960, 400), Scale);
            transparency = new tfloat(0);
            transparency.GoTo(1, 1, true, TransitionType.Cubic);
        }
        public override void Update()
        {
            base.Update();
            // Called every frame so game time does not advance behind the confirmation.
            GameClock.Pause();
            if (!FadingOut)
            {
                if (GameWorld.controller.ContainsAsBool(ActionType.GoBack) ||
                    GameWorld.controller.ContainsAsBool(ActionType.Pause))
                {
                    BeginFadeOut();
                }
            }
            // Normal close: when no restart is pending, the screen disposes once its fade reaches
            // 0.
            if (FadingOut && transparency.Value == 0 && !RestartGame)
            {
                GC.Collect();
                Disposed = true;
            }
            // The restart waits for the halfway point of GaussianSmoothing and then runs exactly
            // once, because RestartGame is cleared right after.
            if (FadingOut && RestartGame && GaussianSmoothing.IsHalfway())
            {
                ExecuteGameRestart(true);
                GameWorld.screens.Play(new StartScreen());
                RestartGame = false;
            }
            if (!RestartGame)
            {
                transparency.Update();
                if (!FadingOut)
                {
                    menu.Update();
                }
                else
                {
                    // While fading, only the menu entries' fades advance, so the menu stops taking
                    // input.
                    for (int i = 0; i < menu.Count; i++)
                    {
                        menu[i].transparency.Update();
                    }
                }
            }
        }
        public static void ExecuteGameRestart(bool clearGamesaveData)
        {
            // Every screen in the list is flagged for disposal, including this one.
            for (int i = 0; i < GameWorld.screens.Count; i++)
            {
                GameWorld.screens[i].Disposed = true;
            }
            GameWorld.audioManager.StopSong();
            // LevelTimesManager is reset before its string is written, so the save written below
            // holds the reset state.
            LevelTimesManager.Reset();
            WispManager.ClearWisps();
            WispManager.SecretPortraitPieceHubWorldTransparencies = null;
            WispManager.InitiallizeSecretPortraitPieceHubWorldTransparencies();
            if (clearGamesaveData)
            {
                GameWorld.gameSaver.WriteCustom(GameWorld.GameTitle, LevelTimesManager.ToString());
            }
            LevelManager.Reset();
            Rendering.Drawer.MirrorScreen = false;
            if (GameWorld.player != null)
            {
                if (GameWorld.player.body != null)
                {
                    // The player body's inversion is cleared only when a hub screen is present.
                    if (GameWorld.screens.ContainsHub())
                    {
                        GameWorld.player.body.Inverted = false;
                    }
                }
            }
        }
        public override void BeginFadeOut()
        {
            FadingOut = true;
            GameWorld.audioManager.PlaySound(false, SoundType.MenuExit, .5f);
            foreach (MenuEntry entry in menu)
            {
                entry.transparency.GoTo(0, .7f, true, TransitionType.Cubic);
            }
            transparency.GoTo(0, .7f, true, TransitionType.Cubic);
            // GoBack returns to the pause options screen. Pause closes without opening another
            // screen.
            if (GameWorld.controller.ContainsAsBool(ActionType.GoBack))
            {
                GameWorld.screens.Play(new PauseOptionsScreen());
            }
        }
        public override void Draw()
        {
            base.Draw();
            particles.Draw(transparency.Value);
            menu.Draw();
        }
    }
}
