/*
 * Steps the shared pending language index one place forward or back and plays a sound pitched up
 * or down to match.
 */
using TheBridge.Audio.Enums;
using TheBridge.GameElements;

namespace TheBridge.Menus.MenuDelegates
{
    class ToggleSelectedLanguageDelegate : IMenuDelegate
    {
        private readonly bool forward;

        public ToggleSelectedLanguageDelegate(bool forward)
        {
            this.forward = forward;
        }

        public void Run()
        {
            if (forward) {
                LanguageControlMenuEntry.CurrentSelected++;
                GameWorld.audioManager.PlaySound(false, SoundType.MenuVolume, 1f, 0.3f, 0f);
            } else {
                // Adding Length - 1 instead of subtracting 1 keeps the value non-negative before
                // the modulo. With 3 languages, 0 becomes 2.
                LanguageControlMenuEntry.CurrentSelected += StringManager.Languages.Length - 1;
                GameWorld.audioManager.PlaySound(false, SoundType.MenuVolume, 1f, -0.3f, 0f);
            }

            LanguageControlMenuEntry.CurrentSelected %=  StringManager.Languages.Length;
        }
    }
}
