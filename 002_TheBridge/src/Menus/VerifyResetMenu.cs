/*
 * Builds the two-entry restart confirmation menu that VerifyResetScreen shows. Select on the first
 * entry, labelled with the return-to-menu phrase, runs QuitTopDelegate, and Select on the second
 * runs RestartDelegate.
 */
using TheBridge.GameElements;
using TheBridge.Input.Enums;
using TheBridge.Menus.MenuDelegates;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace TheBridge.Menus
{
    /// <summary>Verification menu for restarts</summary>
    class VerifyResetMenu : Menu
    {
        /// <summary>Constructor</summary>
        /// <param name="position">Start position of the menu.</param>
        public VerifyResetMenu(Vector2 position) : base(position, new MenuAction[0])
        {
            Add(new MenuEntry(StringManager.GetString(Phrase.ReturnToMenu),
                new MenuAction[] { new MenuAction(ActionType.Select, new QuitTopDelegate()) },
                Vector2.Zero));

            Add(new MenuEntry(StringManager.GetString(Phrase.VerifyRestartYes),
                new MenuAction[] { new MenuAction(ActionType.Select, new RestartDelegate()) },
                Vector2.Zero));

            // Called after both Add calls, once the menu's full entry list is in place.
            CreateLinking(false);
        }
    }
}
