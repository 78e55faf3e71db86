/*
 * Plays a new RestartingScreen on the screen list, and does nothing when that list is null.
 */
using TheBridge.Screens;
using TheBridge.GameElements;

namespace TheBridge.Menus.MenuDelegates
{
    class RestartDelegate : IMenuDelegate
    {
        public void Run()
        {
            if (GameWorld.screens == null)
                return;
            GameWorld.screens.Play(new RestartingScreen());
        }
    }
}
