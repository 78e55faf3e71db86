/*
 * Fades out the current top screen, if there is one, opens a ControllerInfoScreen through the
 * screen list's Play method and plays the menu-select sound.
 */
using AudioEnums = TheBridge.Audio.Enums;
using GameWorld = TheBridge.GameElements.GameWorld;
using TheBridge.Screens;

namespace TheBridge.Menus.MenuDelegates
{
    internal class ControllerInfoLaunchDelegate : IMenuDelegate
    {
        public void Run()
        {
            if (GameWorld.screens.Count > 0)
                GameWorld.screens[GameWorld.screens.Count - 1].BeginFadeOut();

            GameWorld.screens.Play(new ControllerInfoScreen());

            GameWorld.audioManager.PlaySound(false, AudioEnums.SoundType.MenuSelect, .35f, -1f, 0f);
        }
    }
}
