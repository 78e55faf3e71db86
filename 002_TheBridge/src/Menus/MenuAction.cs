/*
 * Pairs an input action type with a menu delegate. The delegate runs when the controller reports
 * that action or when the owning entry is being touched.
 */
using Enums = TheBridge.Input.Enums;
using GameWorld = TheBridge.GameElements.GameWorld;
using TheBridge.Menus.MenuDelegates;

namespace TheBridge.Menus
{
    internal class MenuAction
    {
        public Enums.ActionType actionType;
        private readonly IMenuDelegate menuDelegate;

        public MenuAction(Enums.ActionType actionType, IMenuDelegate menuDelegate)
        {
            this.actionType = actionType;
            this.menuDelegate = menuDelegate;
        }

        public void TryRunDelegate(bool menuEntryIsBeingTouched)
        {
            if (menuDelegate == null) return;

            var runDelegate = GameWorld.controller.ContainsAsBool(actionType) || menuEntryIsBeingTouched;

            if (runDelegate)
            {
                menuDelegate.Run();
                // After each run, the player's DontBacktrack flag is set and a full garbage
                // collection is forced.
                GameWorld.player.DontBacktrack = true;
                System.GC.Collect();
            }
        }
    }
}
