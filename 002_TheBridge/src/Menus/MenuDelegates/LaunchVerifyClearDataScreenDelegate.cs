/*
 * Opens the screen that asks to confirm clearing data: any top screen begins fading out, the new
 * screen is played, and a select sound plays at 0.35.
 */
using TheBridge.Screens;
using TheBridge.GameElements;
using TheBridge.Audio.Enums;

namespace TheBridge.Menus.MenuDelegates
{
    class LaunchVerifyClearDataScreenDelegate : IMenuDelegate
    {
        public void Run()
        {
            if (GameWorld.screens.Count > 0)
                GameWorld.screens[GameWorld.screens.Count - 1].BeginFadeOut();
            GameWorld.screens.Play(new VerifyClearDataScreen());
            GameWorld.audioManager.PlaySound(false, SoundType.MenuSelect, 0.35f);
        }
    }
}
