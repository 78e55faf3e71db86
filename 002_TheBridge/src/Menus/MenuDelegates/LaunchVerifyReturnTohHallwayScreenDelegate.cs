using TheBridge.Audio.Enums;
using TheBridge.GameElements;
using TheBridge.Menus.MenuItems;
using TheBridge.Screens;

namespace TheBridge.Menus.MenuDelegates
{
    class LaunchVerifyReturnTohHallwayScreenDelegate : IMenuDelegate
    {
        /// <summary>
        /// Launches the verify return to hallway screen. Also begins fade out of pause menu and plays click sound.
        /// </summary>
        public void Run()
        {
            // Fades the topmost screen, expected to be the pause menu, before pushing the
            // confirmation screen.
            if (GameWorld.screens.Count > 0)
                GameWorld.screens[GameWorld.screens.Count - 1].BeginFadeOut();
            GameWorld.screens.Play(new VerifyReturnToHallwayScreen());
            GameWorld.audioManager.PlaySound(SoundType.MenuSelect, 0.35f);
        }
    }
}
