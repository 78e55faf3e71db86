/*
 * Builds the two-entry confirmation menu used by VerifyReturnToHallwayScreen. Select on the first
 * entry runs QuitTopDelegate, and Select on the second runs GoToHallwayDelegate.
 */
using TheBridge.GameElements;
using TheBridge.Input.Enums;
using TheBridge.Menus.MenuDelegates;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace TheBridge.Menus
{
    /// <summary>Verification menu for return to hallway</summary>
    class VerifyReturnToHallwayMenu : Menu
    {
        /// <summary>Constructor</summary>
        /// <param name="position">Start position of the menu.</param>
        public VerifyReturnToHallwayMenu(Vector2 position) : base(position, new MenuAction[0])
        {
            // Both entries pass Vector2.Zero as their offset and carry only a Select action. The
            // menu itself gets an empty action array, so all input handling lives on the entries.
            Add(new MenuEntry(StringManager.GetString(Phrase.ReturnToMenu),
                new MenuAction[] { new MenuAction(ActionType.Select, new QuitTopDelegate()) },
                Vector2.Zero));

            Add(new MenuEntry(StringManager.GetString(Phrase.VerifyReturnToHallwayYes),
                new MenuAction[] { new MenuAction(ActionType.Select, new GoToHallwayDelegate()) },
                Vector2.Zero));

            CreateLinking(false);
        }
    }
}
