/*
 * Confirmation screen for returning to the hallway, built like VerifyResetScreen. It shows two
 * fog-text lines at y 225 and 325 and a VerifyReturnToHallwayMenu at (960, 640), and fades in over
 * a duration of 1. It re-pauses GameClock on each update, passes input to the menu only until it
 * starts fading out, and disposes itself once its transparency is 0.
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
    class VerifyReturnToHallwayScreen : GameScreen
    {
        private const float Scale = 0.36f;
        private const float FogScale = 0.54545456f;

        readonly VerifyReturnToHallwayMenu menu;
        readonly TextFogParticleContainer particles;
        readonly tfloat transparency;
        public VerifyReturnToHallwayScreen()
            : base(true)
        {
            menu = new VerifyReturnToHallwayMenu(new Vector2(960, 640));
            particles = new TextFogParticleContainer(FogScale, 0.99995f, 0.99994f);

            particles.AddText(StringManager.GetString(Phrase.VerifyReturnToHallwayLine1), new Vector2(960, 225), Scale);
            particles.AddText(StringManager.GetString(Phrase.VerifyReturnToHallwayLine2), new Vector2(960, 325), Scale);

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

            // GoBack and Pause both cancel, and which one was pressed decides in BeginFadeOut
            // whether a PauseScreen is opened.
            if (!FadingOut)
            {
                if (GameWorld.controller.ContainsAsBool(Input.Enums.ActionType.GoBack) ||
                    GameWorld.controller.ContainsAsBool(Input.Enums.ActionType.Pause))
                {
                    BeginFadeOut();
                }
            }

            // Collects garbage once before disposing, after the fade has finished.
            if (FadingOut && transparency.Value == 0)
            {
                System.GC.Collect();
                Disposed = true;
            }

            transparency.Update();

            // While fading, menu.Update is skipped so selections stop, yet each entry's tfloat is
            // still stepped so the 0.7 fade-out set in BeginFadeOut advances.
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

            // A new PauseScreen is opened only when Pause is not among the current actions, for
            // example when GoBack started the exit.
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
