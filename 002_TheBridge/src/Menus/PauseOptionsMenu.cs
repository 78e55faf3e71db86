/*
 * Builds the pause screen's options list and remembers the highlighted row across openings through
 * a static index. The list's length depends on whether a gamepad is connected and whether tilt has
 * ever been used. RumbleControlMenuEntry polls the rumble setting on each update, and when the
 * setting changes it refreshes its label, plays a sound and gives rumble feedback, whichever of
 * its three actions caused the change.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using TheBridge.Input;
using TheBridge.Input.Enums;
using TheBridge.GameElements;
using TheBridge.Menus.MenuDelegates;
using TheBridge.OverlayPainting;

namespace TheBridge.Menus
{
    class PauseOptionsMenu : Menu
    {
        /// <summary>
        /// Shared by every instance, so the highlighted row survives closing and reopening the
        /// menu; Update writes it and the constructor reads it.
        /// </summary>
        public static int LastIndex;

        public PauseOptionsMenu(MenuAction[] actions, IMenuDelegate exitingDelegate)
            : base(new Vector2(960f, 540f), actions)
        {
            bool isGamePadConnected = PCIntegrator.IsGamePadConnected();

            this.Add(new NumericControlMenuEntry(StringManager.GetString(Phrase.MusicVolume), null, false, Vector2.Zero));
            this.Add(new NumericControlMenuEntry(StringManager.GetString(Phrase.SoundVolume), null, true, Vector2.Zero));
            this.Add(new MenuEntry(StringManager.GetString(Phrase.DisplaySettings),
                new[] { new MenuAction(ActionType.Select, new LaunchGraphicsScreenDelegate()) }, Vector2.Zero));

            this.Add(new MenuEntry(StringManager.GetString(Phrase.ClearSavedGameData),
                 new[] { new MenuAction(ActionType.Select, new LaunchVerifyClearDataScreenDelegate()) }, Vector2.Zero));

            // Optional rows shift the index of every row after them, so the same LastIndex can
            // point to a different row from one opening to the next.
            if (isGamePadConnected)
            {
                this.Add(new RumbleControlMenuEntry(Vector2.Zero));
            }
            if (PCIntegrator.HasEverTilted)
            {
                this.Add(new TiltControlMenuEntry(Vector2.Zero));
            }
            this.Add(new MenuEntry(StringManager.GetString(Phrase.Controls),
                 new[] { new MenuAction(ActionType.Select, new Menus.MenuDelegates.ControllerInfoLaunchDelegate()) }, Vector2.Zero));
            this.Add(new LanguageControlMenuEntry(Vector2.Zero));
            this.Add(new MenuEntry(StringManager.GetString(Phrase.GoBack),
                 new[] { new MenuAction(ActionType.Select, exitingDelegate) }, Vector2.Zero));

            // The range check is needed because the row count varies from 7 to 9: with a gamepad
            // and tilt, Go Back is index 8, but on a later opening with neither, 8 is past the end
            // and the selection falls back to 0.
            if (LastIndex >= 0 && LastIndex < this.Count)
            {
                CurrentSelected = LastIndex;
            }
            else
            {
                LastIndex = 0;
            }

            CreateLinking(true);
        }

        public override void Update()
        {
            base.Update();
            // Stored after base.Update so that a move made during this update is the one
            // remembered.
            LastIndex = CurrentSelected;
        }
    }

    class RumbleControlMenuEntry : MenuEntry
    {
        /// <summary>
        /// Last rumble state shown in the label; starting from the current value means construction
        /// itself plays no sound.
        /// </summary>
        private bool previouslyToggled;


        /// <summary>
        /// Select, right and left all carry the same toggle, so any of them flips the setting
        /// between On and Off.
        /// </summary>
        public RumbleControlMenuEntry(Vector2 position)
            : base(StringManager.GetString(Phrase.ControllerRumble) + " - "
                + (Controller.EnableRumbling ? StringManager.GetString(Phrase.On) : StringManager.GetString(Phrase.Off)),
                new MenuAction[] { new MenuAction(ActionType.Select, new ToggleRumbleDelegate()),
                                    new MenuAction(ActionType.SelectionRight, new ToggleRumbleDelegate()), new MenuAction(ActionType.SelectionLeft, new ToggleRumbleDelegate())},
                position)
        {
            this.previouslyToggled = Controller.EnableRumbling;
        }

        public override void Update(bool highlighted)
        {
            // The setting is polled here rather than changed here, so the label also follows
            // changes made through the toggle delegate.
            if (previouslyToggled != Controller.EnableRumbling)
            {
                previouslyToggled = Controller.EnableRumbling;
                this.Text = StringManager.GetString(Phrase.ControllerRumble) + " - "
                + (Controller.EnableRumbling ? StringManager.GetString(Phrase.On) : StringManager.GetString(Phrase.Off));

                // Replaces the drawn label with the new text at the highlighted scale.
                particles.ClearText();
                particles.AddText(Text, Vector2.Zero, HighlightedScale, true, false);

                GameWorld.audioManager.PlaySound(false, Audio.Enums.SoundType.MenuSelect, 0.35f);

                // Only a switch to On triggers a rumble; a switch to Off gives just the sound.
                if (Controller.EnableRumbling)
                {
                    GameWorld.controller.Rumble(true);
                }
            }

            base.Update(highlighted);
        }
    }
}
