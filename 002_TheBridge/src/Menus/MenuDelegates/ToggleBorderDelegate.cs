using TheBridge.Rendering;

namespace TheBridge.Menus.MenuDelegates
{
    /// <summary>Toggles borders for scaling.</summary>
    class ToggleBorderDelegate : IMenuDelegate
    {
        /// <summary>Toggles borders for scaling.</summary>
        public void Run()
        {
            Drawer.TurnOnBorders = !Drawer.TurnOnBorders;
            // This runs after the flag flips, so it sees the new border setting.
            Drawer.OnGraphicsChange();
            Drawer.DoOneWindowDownscaleResize = true;
        }
    }
}
