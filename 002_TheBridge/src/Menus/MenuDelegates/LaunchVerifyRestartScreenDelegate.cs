/*
 * Menu action that fades out the topmost screen, opens a VerifyResetScreen on top of it and plays
 * the menu-select sound.
 */
using TheBridge.Audio.Enums;
using TheBridge.GameElements;
using TheBridge.Screens;

namespace TheBridge.Menus.MenuDelegates
{
    /// <summary>Opens the restart level screen.</summary>
    class LaunchVerifyRestartScreenDelegate : IMenuDelegate
    {
        /// <summary>Opens the restart level screen.</summary>
        public void Run()
        {
            // With no screens open, nothing is faded and the confirmation still opens.
            if (GameWorld.screens.Count > 0)
                GameWorld.screens[GameWorld.screens.Count - 1].BeginFadeOut();
            GameWorld.screens.Play(new VerifyResetScreen());
            GameWorld.audioManager.PlaySound(false, SoundType.MenuSelect, 0.35f, -1f, 0f);
        }
    }
}
