/*
 * Cycles the tilt setting through off, normal and inverted. Forward moves one step; the other
 * direction moves two steps, which with three states is one step back.
 */
using TheBridge.GameElements;
using TheBridge.Input;

namespace TheBridge.Menus.MenuDelegates
{
    class ToggleTiltDelegate : IMenuDelegate
    {
        public bool direction;

        public ToggleTiltDelegate(bool direction)
        {
            this.direction = direction;
        }

        /// <summary>
        /// true  = normal, inverted, off
        /// false = off, inverted, normal
        /// </summary>
        public void Run()
        {
            // Example: from normal, two steps give inverted and then off, the state just before
            // normal.
            for (int i = 0; i < (direction ? 1 : 2); i++)
                if (!Controller.EnableTilt)
                {
                    // Turning tilt on always starts uninverted.
                    Controller.EnableTilt = true;
                    Controller.InvertTilt = false;
                }
                else
                {
                    if (Controller.InvertTilt)
                    {
                        Controller.InvertTilt = false;
                        Controller.EnableTilt = false;
                    }
                    else Controller.InvertTilt = true;
                }
        }
    }
}
