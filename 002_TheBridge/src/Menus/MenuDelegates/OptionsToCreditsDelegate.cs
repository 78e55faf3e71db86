/*
 * Opens a CreditsScreen, passing false, with the select sound at 0.35. The top screen is captured
 * before Play adds the credits screen, so the fade-out started last reaches the old screen, not
 * the new one.
 */
using TheBridge.GameElements;
using TheBridge.Screens;
using TheBridge.Audio.Enums;

namespace TheBridge.Menus.MenuDelegates
{
    class OptionsToCreditsDelegate : IMenuDelegate
    {
        public void Run()
        {
            GameScreen gs = null;
            if (GameWorld.screens.Count > 0)
            {
                gs = GameWorld.screens[GameWorld.screens.Count - 1];
            }
            GameWorld.screens.Play(new CreditsScreen(false));
            GameWorld.audioManager.PlaySound(false, SoundType.MenuSelect, 0.35f);
            if (gs != null)
                gs.BeginFadeOut();
        }
    }
}
