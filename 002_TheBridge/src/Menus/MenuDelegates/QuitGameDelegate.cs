/*
 * Ends the game by calling GameWorld.ExitGame whenever the menu action runs.
 */
using TheBridge.GameElements;

namespace TheBridge.Menus.MenuDelegates
{
    class QuitGameDelegate : IMenuDelegate
    {
        public void Run()
        {
            GameWorld.ExitGame();
        }
    }
}
