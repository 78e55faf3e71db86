/*
 * Two small confirmation menus with no menu-level actions, one asked before clearing saved game
 * data and one before quitting. Each lists the way back first and the confirming choice second.
 * VerifyExitMenu can rebuild its rows on demand through Initialize.
 */
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;

using TheBridge.Input.Enums;
using TheBridge.GameElements;
using TheBridge.Clock;
using TheBridge.Particles;
using TheBridge.Rendering;
using TheBridge.Menus.MenuDelegates;
namespace TheBridge.Menus
{
    class VerifyClearDataMenu : Menu
    {
        public VerifyClearDataMenu(Vector2 position)
            : base(position, new MenuAction[0])
        {
            this.Add(new MenuEntry(StringManager.GetString(Phrase.ReturnToMenu), 
                new [] { new MenuAction(ActionType.Select, new PauseToOptionsMenuDelegate()) }, Vector2.Zero));
            this.Add(new MenuEntry(StringManager.GetString(Phrase.VerifyClearDataYes), 
                new [] { new MenuAction(ActionType.Select, new ClearGameSaveDelegate()) }, Vector2.Zero));

            CreateLinking(false);
        }
    }

    class VerifyExitMenu : Menu
    {
        public VerifyExitMenu(Vector2 position)
            : base(position, new MenuAction[0])
        {
            Initialize();
        }


        /// <summary>
        /// Clears before adding, so a repeated call rebuilds the two rows with freshly looked-up
        /// strings instead of appending duplicates.
        /// </summary>
        public void Initialize()
        {
            this.Clear();
            this.Add(new MenuEntry(StringManager.GetString(Phrase.ReturnToMenu),
                new[] { new MenuAction(ActionType.Select, new QuitTopDelegate()) }, Vector2.Zero));
            this.Add(new MenuEntry(StringManager.GetString(Phrase.VerifyQuitYes),
                new[] { new MenuAction(ActionType.Select, new QuitGameDelegate()) }, Vector2.Zero));

            CreateLinking(false);
        }
    }
}
