/*
 * Applies the pending language choice. If it differs from the current language, it sets it, plays
 * the select sound and replaces the top screen with a new PauseOptionsScreen.
 */
using TheBridge.Audio.Enums;
using TheBridge.GameElements;
using TheBridge.Screens;

namespace TheBridge.Menus.MenuDelegates
{
    class MakeSelectedLanguageDelegate : IMenuDelegate
    {
        public void Run()
        {
            // Does nothing when the choice already matches, so selecting again makes no sound and
            // no screen change.
            if (StringManager.CurrentLanguageIndex == LanguageControlMenuEntry.CurrentSelected) return;

            StringManager.CurrentLanguageIndex = LanguageControlMenuEntry.CurrentSelected;
            GameWorld.audioManager.PlaySound(false, SoundType.MenuSelect, 0.35f, 0f, 0f);
            if (GameWorld.screens.Count > 0)
            {
                GameWorld.screens[GameWorld.screens.Count - 1].BeginFadeOut();
                GameWorld.screens.Play(new PauseOptionsScreen());
            }
        }
    }
}
