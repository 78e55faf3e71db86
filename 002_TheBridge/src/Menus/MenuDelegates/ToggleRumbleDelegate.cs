/*
 * Flips the static Controller.EnableRumbling flag each time the action runs.
 */
using TheBridge.Input;

namespace TheBridge.Menus.MenuDelegates
{
    class ToggleRumbleDelegate : IMenuDelegate
    {
        public void Run()
        {
            Controller.EnableRumbling = !Controller.EnableRumbling;
        }
    }
}
