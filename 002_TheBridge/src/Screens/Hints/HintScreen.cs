using Microsoft.Xna.Framework;
using System;
using TheBridge.GameElements;
using TheBridge.Input;
using TheBridge.Input.Enums;
using TheBridge.Levels;
using TheBridge.Levels.Enums;
using TheBridge.Mathematics;
using TheBridge.Particles;
using TheBridge.Rendering;

namespace TheBridge.Screens.Hints
{
    /// <summary>
    /// Pause overlay listing a level's hints, revealing one more each time select is pressed, with
    /// the count kept per level in static fields.
    /// </summary>
    class HintScreen : GameScreen
    {
        private const float Spacing = 120; // height between each hint
        private const float Scale = 0.31f; // scale at which the hints are rendered at
        private const float TitleScale = 0.310f;
        private const float FogScale = 0.5f;
        private const float MaxHintWidth = 1620;
        private readonly Vector2 bottomLocation;
        private readonly Phrase[] hints; // contains the hints to render
        private readonly int hintsToDisplay; // the amount of hints displayed simultaneously
        private readonly TextFogParticleContainer particles;
        private readonly tfloat transparency;
        private bool controllerPreviouslyConnected;

        /// <summary>
        /// Fades in over one second; the number shown depends on whether the same level opened this
        /// screen last time.
        /// </summary>
        public HintScreen(Phrase[] hints) : base(true)
        {
            transparency = new tfloat(0);
            transparency.GoTo(1, 1, true, TransitionType.Cubic);

            this.hints = hints;
            controllerPreviouslyConnected = PCIntegrator.IsGamePadConnected();

            Level level = null;
            foreach (GameScreen screen in GameWorld.screens)
                if (screen is Level)
                {
                    level = screen as Level;
                    break;
                }
            if (level != null)
            {
                // A new level starts at one hint, or two when IncrementStartingHint was set, never
                // more than the hints available.
                if (previousLevel != level.levelTitle)
                {
                    hintsToDisplay = Math.Min(IncrementStartingHint ? 2 : 1, hints.Length);
                    previousLevel = level.levelTitle;
                }
                else
                    hintsToDisplay = Math.Min(previousHintCount, hints.Length);
            }
            // The flag is consumed by one construction, so it only affects the first opening after
            // it was set.
            IncrementStartingHint = false;
            previousHintCount = hintsToDisplay;

            particles = new TextFogParticleContainer(FogScale, 0.99995f, 0.99f);
            bottomLocation = new Vector2(960, 940);
            ConfigureText();
        }

        /// <summary>
        /// Rebuilds all fog text; called again whenever gamepad connection changes so the prompts
        /// match the device.
        /// </summary>
        private void ConfigureText()
        {
            particles.ClearText();
            particles.AddText(
                StringManager.GetString(Phrase.Hint) + " " + hintsToDisplay + " " + StringManager.GetString(Phrase.Of) + " " + hints.Length,
                new Vector2(960, 140),
                TitleScale,
                true);
            // tell the player how to close the box
            if (hintsToDisplay == hints.Length)
            {
                if (PCIntegrator.IsGamePadConnected())
                    particles.AddCenteredMultitext(
                        string.Empty,
                        " : " + StringManager.GetString(Phrase.ReturnToGame),
                        TitleScale,
                        true,
                        bottomLocation,
                        ")",
                        TitleScale * 3.75f,
                        -10,
                        1,
                        true);
                else
                    particles.AddCenteredMultitext(
                        string.Empty,
                        ": " + StringManager.GetString(Phrase.ReturnToGame),
                        TitleScale,
                        true,
                        bottomLocation,
                        Microsoft.Xna.Framework.Input.Keys.Escape,
                        TitleScale * 1.5f,
                        -10,
                        1,
                        true);
            }
            // tell the player how to show more hints and how to close the box
            else
            {
                if (PCIntegrator.IsGamePadConnected())
                {
                    // Prompts sit at the left and right edges, offset by half their measured width
                    // so each stays inside the 1920 wide screen.
                    particles.AddCenteredMultitext(
                        string.Empty,
                        " : " + StringManager.GetString(Phrase.ShowNextHint),
                        TitleScale,
                        true,
                        new Vector2(TitleScale * Drawer.fontBold.MeasureString(StringManager.GetString(Phrase.ShowNextHint)).X / 2 + 150, bottomLocation.Y),
                        "'",
                        TitleScale * 3.75f,
                        -10,
                        1,
                        true);
                    particles.AddCenteredMultitext(
                        string.Empty,
                        " : " + StringManager.GetString(Phrase.ReturnToGame),
                        TitleScale,
                        true,
                        new Vector2(1920 - TitleScale * Drawer.fontBold.MeasureString(StringManager.GetString(Phrase.ReturnToGame)).X / 2 - 150, bottomLocation.Y),
                        ")",
                        TitleScale * 3.75f,
                        -10,
                        1,
                        true);
                }
                else
                {
                    particles.AddCenteredMultitext(
                        string.Empty,
                        ": " + StringManager.GetString(Phrase.ShowNextHint),
                        TitleScale,
                        true,
                        new Vector2(TitleScale * Drawer.fontBold.MeasureString(StringManager.GetString(Phrase.ShowNextHint)).X / 2 + 170, bottomLocation.Y),
                        Microsoft.Xna.Framework.Input.Keys.Enter,
                        TitleScale * 1.5f,
                        -10,
                        1,
                        true);
                    particles.AddCenteredMultitext(
                        string.Empty,
                        ": " + StringManager.GetString(Phrase.ReturnToGame),
                        TitleScale,
                        true,
                        new Vector2(1920 - TitleScale * Drawer.fontBold.MeasureString(StringManager.GetString(Phrase.ReturnToGame)).X / 2 - 150, bottomLocation.Y),
                        Microsoft.Xna.Framework.Input.Keys.Escape,
                        TitleScale * 1.5f,
                        -10,
                        1,
                        true);
                }
            }

            // center the shown hints vertically
            int ammountToSpace = hintsToDisplay + (hintsToDisplay == hints.Length ? 0 : 1);
            float height = 540 - Spacing * (ammountToSpace - 1) / 2;

            // find what the text size has to be so we get uniform text
            float newScale = 1;
            for (var i = 0; i < hints.Length; ++i)
            {
                float textWidth = Drawer.fontBold.MeasureString(StringManager.GetString(hints[i])).X * TitleScale;
                // Hints wider than MaxHintWidth are shrunk proportionally; e.g. a 3240 wide hint
                // at TitleScale gets half of TitleScale.
                float ratioScale = MaxHintWidth > textWidth ? TitleScale : MaxHintWidth * TitleScale / textWidth;
                newScale = Math.Min(ratioScale, newScale);
            }

            for (var i = 0; i < hintsToDisplay; ++i)
            {
                particles.AddText(
                    StringManager.GetString(hints[i]),
                    new Vector2(960, height),
                    newScale,
                    true);
                height += Spacing;
            }
        }

        public override void Update()
        {
            base.Update();
            // pause the clock
            Clock.GameClock.Pause();

            // rebuild the prompts when a controller is connected or disconnected
            if (controllerPreviouslyConnected != PCIntegrator.IsGamePadConnected())
            {
                controllerPreviouslyConnected = PCIntegrator.IsGamePadConnected();
                ConfigureText();
            }
            // when the select button is pressed, show the next hint, but only if there are more hints left and the screen isn't fading out.
            if (hintsToDisplay < hints.Length && GameWorld.controller.ContainsAsBool(ActionType.Select) && !FadingOut)
            {
                previousHintCount = Math.Min(previousHintCount + 1, hints.Length);
                GameWorld.screens.Play(new HintScreen(hints));
                BeginFadeOut();
            }
            // when there are no hints or the back or pause button is pressed, throw this screen away.
            if (hints.Length == 0 || GameWorld.controller.ContainsAsBool(ActionType.GoBack) || GameWorld.controller.ContainsAsBool(ActionType.Pause))
                BeginFadeOut();
            // if the fade animation is complete, flag this screen to be disposed.
            if (FadingOut && transparency.Value == 0)
                Disposed = true;
            // update transparency animation
            transparency.Update();
        }

        public override void BeginFadeOut()
        {
            // Guard keeps repeated calls from restarting the fade or replaying the exit sound.
            if (!FadingOut)
            {
                FadingOut = true;
                transparency.GoTo(0, 0.7f, true, TransitionType.Cubic);
                GameWorld.audioManager.PlaySound(false, Audio.Enums.SoundType.MenuExit, 0.5f);
            }
        }

        public static bool IncrementStartingHint = false; // when true, will enable the next hint to be seen from the beginning of the level
        private static LevelTitle previousLevel = LevelTitle.Null; // saves the previous level title so when the screen is being rendered again, we know when a new level is being rendered
        /// <summary>
        /// -1 until a hint screen has been constructed.
        /// </summary>
        private static int previousHintCount = -1; // keeps track of the previous ammount the hint screen rendered during a level

        public override void Draw()
        {
            base.Draw();
            particles.Draw(transparency.Value);
        }
    }
}
