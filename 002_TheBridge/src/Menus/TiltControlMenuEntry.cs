/*
 * Menu entry that shows tilt detection as off, on or inverted. Select and right step the cycle
 * forward, left steps it back. Update compares a three-state snapshot of the controller flags and,
 * when it changes, rebuilds the label and particles and plays the select sound.
 */
using Microsoft.Xna.Framework;
using TheBridge.Audio.Enums;
using TheBridge.GameElements;
using TheBridge.Input;
using TheBridge.Input.Enums;
using TheBridge.Menus.MenuDelegates;
using TheBridge.Rendering;

namespace TheBridge.Menus
{
    class TiltControlMenuEntry : MenuEntry
    {
        bool? previouslyToggled;

        public TiltControlMenuEntry(Vector2 position) : base(StringManager.GetString(Phrase.TiltDetection) + " - " + (Controller.EnableTilt ? Controller.InvertTilt ? StringManager.GetString(Phrase.TiltInversion) : StringManager.GetString(Phrase.On) : StringManager.GetString(Phrase.Off)), new[] { new MenuAction(ActionType.Select, new ToggleTiltDelegate(true)), new MenuAction(ActionType.SelectionRight, new ToggleTiltDelegate(true)), new MenuAction(ActionType.SelectionLeft, new ToggleTiltDelegate(false)) }, position)
        {
            // Taken at creation so the first Update doesn't treat the starting state as a change.
            previouslyToggled = GetToggledValue();
        }

        private bool? GetToggledValue()
        {
            // Gives false for off, true for on without inversion and null for inverted. An
            // inverted flag while tilt is off still reads as false.
            return !Controller.EnableTilt || !Controller.InvertTilt ? (bool?)Controller.EnableTilt : (bool?)null;
        }

        public override void Update(bool highlighted)
        {
            var toggled = GetToggledValue();
            // GetValueOrDefault alone would treat null as false, so HasValue is compared as well
            // to catch a move between off and inverted.
            if (previouslyToggled.GetValueOrDefault() != toggled.GetValueOrDefault() || !(previouslyToggled.HasValue == toggled.HasValue))
            {
                previouslyToggled = GetToggledValue();
                Text = StringManager.GetString(Phrase.TiltDetection) + " - " + (Controller.EnableTilt ? Controller.InvertTilt ? StringManager.GetString(Phrase.TiltInversion) : StringManager.GetString(Phrase.On) : StringManager.GetString(Phrase.Off));
                particles.ClearText();
                particles.AddText(Text, Vector2.Zero, HighlightedScale, true, false);
                GameWorld.audioManager.PlaySound(false, SoundType.MenuSelect, 0.35f, -1f, 0f);
            }
            base.Update(highlighted);
        }
    }
}
