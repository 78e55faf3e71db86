/*
 * Returns from options to a new PauseScreen after fading out the top screen, playing the MenuExit
 * sound at 0.5 instead of the select sound.
 */
using TheBridge.GameElements;
using TheBridge.Screens;
using TheBridge.Audio.Enums;

namespace TheBridge.Menus.MenuDelegates
{
    class OptionsToPauseMenuDelegate : IMenuDelegate
    {
        public void Run()
        {
            if (GameWorld.screens.Count > 0)
                GameWorld.screens[GameWorld.screens.Count - 1].BeginFadeOut();
            GameWorld.screens.Play(new PauseScreen());
            GameWorld.audioManager.PlaySound(false, SoundType.MenuExit, 0.5f);
        }
    }
}
