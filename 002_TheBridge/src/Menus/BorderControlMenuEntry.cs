/*
 * Menu entry that shows the window border setting as on or off. All three actions toggle it
 * through ToggleBorderDelegate. Update watches Drawer.TurnOnBorders and rebuilds the label, its
 * fog particles and the select sound whenever the setting differs from the last value seen.
 */
using Microsoft.Xna.Framework;
using TheBridge.Audio.Enums;
using TheBridge.GameElements;
using TheBridge.Input.Enums;
using TheBridge.Menus.MenuDelegates;
using TheBridge.Rendering;

namespace TheBridge.Menus
{
    class BorderControlMenuEntry : MenuEntry
    {
        bool previouslyToggled;

        public BorderControlMenuEntry(Vector2 position) : base(StringManager.GetString(Phrase.WindowBorder) + " - " + (Drawer.TurnOnBorders ? StringManager.GetString(Phrase.On) : StringManager.GetString(Phrase.Off)), new[] { new MenuAction(ActionType.Select, new ToggleBorderDelegate()), new MenuAction(ActionType.SelectionRight, new ToggleBorderDelegate()), new MenuAction(ActionType.SelectionLeft, new ToggleBorderDelegate()) }, position)
        {
            // This snapshot stops the first Update from treating the starting state as a change.
            previouslyToggled = Drawer.TurnOnBorders;
        }

        public override void Update(bool highlighted)
        {
            if (previouslyToggled != Drawer.TurnOnBorders)
            {
                previouslyToggled = Drawer.TurnOnBorders;
                Text = StringManager.GetString(Phrase.WindowBorder) + " - " + (Drawer.TurnOnBorders ? StringManager.GetString(Phrase.On) : StringManager.GetString(Phrase.Off));
                // The old label is cleared first so the particles don't render both texts.
                particles.ClearText();
                particles.AddText(Text, Vector2.Zero, HighlightedScale, true, false);
                GameWorld.audioManager.PlaySound(false, SoundType.MenuSelect, 0.35f, -1f, 0f);
            }
            base.Update(highlighted);
        }
    }
}
