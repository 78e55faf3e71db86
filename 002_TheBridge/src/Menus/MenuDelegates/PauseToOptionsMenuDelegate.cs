/*
 * Moves from the pause menu to its options screen: the top screen begins fading out, a
 * PauseOptionsScreen is played, and the select sound plays at 0.35.
 */
using TheBridge.Screens;
using TheBridge.GameElements;
using TheBridge.Audio.Enums;

namespace TheBridge.Menus.MenuDelegates
{
    class PauseToOptionsMenuDelegate : IMenuDelegate
    {
        public void Run()
        {
            if (GameWorld.screens.Count > 0)
                GameWorld.screens[GameWorld.screens.Count - 1].BeginFadeOut();
            GameWorld.screens.Play(new PauseOptionsScreen());
            GameWorld.audioManager.PlaySound(false, SoundType.MenuSelect, 0.35f);
        }
    }
}
