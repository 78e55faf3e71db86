/*
 * Opens the exit confirmation screen after starting the fade-out of the last screen in the list,
 * if any, and plays the select sound at 0.35.
 */
using TheBridge.Screens;
using TheBridge.GameElements;
using TheBridge.Audio.Enums;

namespace TheBridge.Menus.MenuDelegates
{
    class LaunchVerifyExitScreenDelegate : IMenuDelegate
    {
        public void Run()
        {
            if (GameWorld.screens.Count > 0)
                GameWorld.screens[GameWorld.screens.Count - 1].BeginFadeOut();
            GameWorld.screens.Play(new VerifyExitScreen());
            GameWorld.audioManager.PlaySound(false, SoundType.MenuSelect, 0.35f);
        }
    }
}
