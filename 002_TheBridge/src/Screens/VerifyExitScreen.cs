/*
 * Asks the player to confirm quitting, showing two or three lines of fog text above a menu whose
 * height follows the text. The game clock is paused while the screen is shown. Initiallize picks
 * puzzle-specific wording when the player is in a level that is not a hub or hallway, and the
 * usual quit wording otherwise. GoBack or Pause fades the screen and its menu entries out over .7,
 * and disposal follows when the fade reaches 0. Unless Pause triggered the fade, a PauseScreen is
 * opened.
 */
using System;
using Microsoft.Xna.Framework;
using TheBridge.Audio.Enums;
using TheBridge.Clock;
using TheBridge.GameElements;
using TheBridge.Input.Enums;
using TheBridge.Levels;
using TheBridge.Levels.Enums;
using TheBridge.Mathematics;
using TheBridge.Menus;
using TheBridge.Particles;
using TheBridge.Storage;

namespace TheBridge.Screens
{
    class VerifyExitScreen : GameScreen
    {
        const float Scale = .36f;
        const float FogScale = .54545456f;
        public VerifyExitMenu menu;
        TextFogParticleContainer particles;
        readonly tfloat transparency;
        public VerifyExitScreen() :
            base(true)
        {
            Initiallize();
            transparency = new tfloat(0);
            transparency.GoTo(1, 1, true, TransitionType.Cubic);
        }
        void Initiallize()
        {
            // Running vertical offset that places each text line and then the menu.
            float extra = 0;
            particles = new TextFogParticleContainer(FogScale, .99995f, .99994f);
            Phrase line1, line2, line3;
            bool enableLine3 = true;
            if (GameWorld.player != null && GameWorld.player.level != null &&
                !LevelTitleHelper.IsHubOrHallway(GameWorld.player.level.levelTitle))
            {
                line1 = Phrase.VerifyBeforePuzzleQuitLine1;
                line2 = Phrase.VerifyBeforePuzzleQuitLine2;
                line3 = Phrase.VerifyBeforePuzzleQuitLine3;
            }
            else
            {
                line1 = Phrase.VerifyQuitLine1;
                line2 = Phrase.VerifyQuitLine2;
                line3 = Phrase.VerifyQuitLine3;
            }
            particles.AddText(StringManager.GetString(line1), new Vector2(960, 225), Scale);
            extra += 100;
            particles.AddText(StringManager.GetString(line2), new Vector2(960, 225 + extra), Scale);
            if (enableLine3)
            {
                string text3 = StringManager.GetString(line3);
                // An empty third line is skipped. With it, lines sit at 225, 325 and 425 and the
                // menu at 690. Without it, the menu sits at 640.
                if (!string.IsNullOrEmpty(text3))
                {
                    extra += 100;
                    particles.AddText(text3, new Vector2(960, 225 + extra), Scale);
                    // Only half of the third line's spacing is carried down to the menu.
                    extra -= 50;
                }
            }
            menu = new VerifyExitMenu(new Vector2(960, 540 + extra));
        }
        public override void Update()
        {
            base.Update();
            // Runs every frame so game time does not advance behind the confirmation.
            GameClock.Pause();
            if (!FadingOut)
            {
                if (GameWorld.controller.ContainsAsBool(ActionType.GoBack) ||
                    GameWorld.controller.ContainsAsBool(ActionType.Pause))
                {
                    BeginFadeOut();
                }
            }
            if (FadingOut && transparency.Value == 0)
            {
                GC.Collect();
                Disposed = true;
            }
            transparency.Update();
            if (!FadingOut)
            {
                menu.Update();
            }
            else
            {
                // During the fade the menu no longer updates, and only its entries' fades advance.
                foreach (MenuEntry entry in menu)
                {
                    entry.transparency.Update();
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
            // Any fade not caused by Pause, including one caused by GoBack, returns to the pause
            // menu. Pause closes without opening another screen.
            if (GameWorld.controller.ContainsAsBool(ActionType.Pause) == false)
            {
                GameWorld.screens.Play(new PauseScreen());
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
