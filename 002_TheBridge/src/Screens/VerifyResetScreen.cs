/*
 * Asks the player to confirm a level restart, showing two lines of fog text above a
 * VerifyResetMenu. Everything fades in over a duration of 1. While not fading out, the menu takes
 * input, and GoBack or Pause starts the exit. BeginFadeOut fades the text and every menu entry
 * over 0.7 and may open a new PauseScreen.
 */
using TheBridge.Audio.Enums;
using TheBridge.Clock;
using TheBridge.GameElements;
using TheBridge.Mathematics;
using TheBridge.Menus;
using TheBridge.Particles;
using Microsoft.Xna.Framework;

namespace TheBridge.Screens
{
    class VerifyResetScreen : GameScreen
    {
        private const float Scale = 0.36f;
        private const float FogScale = 0.54545456f;

        readonly VerifyResetMenu menu;
        readonly TextFogParticleContainer particles;
        readonly tfloat transparency;
        public VerifyResetScreen()
            : base(true)
        {
            menu = new VerifyResetMenu(new Vector2(960, 640));
            particles = new TextFogParticleContainer(FogScale, 0.99995f, 0.99994f);

            particles.AddText(StringManager.GetString(Phrase.VerifyRestartLine1), new Vector2(960, 225), Scale);
            particles.AddText(StringManager.GetString(Phrase.VerifyRestartLine2), new Vector2(960, 325), Scale);

            transparency = new tfloat(0f);
            transparency.GoTo(1f, 1f, true, TransitionType.Cubic);
        }

        /// <summary>
        /// Updates the screen state.
        /// </summary>
        public override void Update()
        {
            base.Update();

            //game is paused, so the clock needs to be set for the updates done for this screen.
            GameClock.Pause();

            if (!FadingOut)
            {
                if (GameWorld.controller.ContainsAsBool(Input.Enums.ActionType.GoBack) ||
                    GameWorld.controller.ContainsAsBool(Input.Enums.ActionType.Pause))
                {
                    BeginFadeOut();
                }
            }

            // The check reads transparency before this frame's Update, so disposal happens on the
            // update after the fade reaches 0.
            if (FadingOut && transparency.Value == 0)
            {
                System.GC.Collect();
                Disposed = true;
            }

            transparency.Update();

            // During the exit fade the menu no longer takes input, but its entries' transparencies
            // still need stepping for their fade to play.
            if (!FadingOut)
            {
                menu.Update();
            }
            else
            {
                foreach (MenuEntry entry in menu)
                    entry.transparency.Update();
            }
        }

        public override void BeginFadeOut()
        {
            FadingOut = true;

            GameWorld.audioManager.PlaySound(false, SoundType.MenuExit, 0.5f);

            foreach (MenuEntry entry in menu)
                entry.transparency.GoTo(0, 0.7f, true, TransitionType.Cubic);

            transparency.GoTo(0, 0.7f, true, TransitionType.Cubic);

            // When Pause is among the current actions no PauseScreen is opened; otherwise a new
            // one is played as this screen fades.
            if (!GameWorld.controller.ContainsAsBool(Input.Enums.ActionType.Pause))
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
