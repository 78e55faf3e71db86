/*
 * Fades out the top screen if one exists, pushes a VerifyReturnToHallwayScreen and plays the menu
 * select sound.
 */
using TheBridge.Audio.Enums;
using TheBridge.GameElements;
using TheBridge.Screens;

namespace TheBridge.Menus.MenuDelegates
{
    class LaunchVerifyReturnToHallwayScreenDelegate : IMenuDelegate
    {
        public void Run()
        {
            if (GameWorld.screens.Count > 0) GameWorld.screens[GameWorld.screens.Count - 1].BeginFadeOut();
            GameWorld.screens.Play(new VerifyReturnToHallwayScreen());
            GameWorld.audioManager.PlaySound(false, SoundType.MenuSelect, 0.35f, -1f, 0f);
        }
    }
}
