/*
 * Closes the topmost screen by starting its fade-out and playing the MenuExit sound at 0.5; the
 * controller is updated first.
 */
using TheBridge.GameElements;
using TheBridge.Audio.Enums;

namespace TheBridge.Menus.MenuDelegates
{
    class QuitTopDelegate : IMenuDelegate
    {
        public void Run()
        {
            GameWorld.controller.Update();
            if (GameWorld.screens.Count > 0)
                GameWorld.screens[GameWorld.screens.Count - 1].BeginFadeOut();

            GameWorld.audioManager.PlaySound(false, SoundType.MenuExit, 0.5f);
        }
    }
}
