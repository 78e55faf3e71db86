using TheBridge.Audio.Enums;
using TheBridge.GameElements;
using TheBridge.Levels;
using TheBridge.Screens.Hints;

namespace TheBridge.Menus.MenuDelegates
{
    class LaunchHintScreenDelegate : IMenuDelegate
    {
        /// <summary>
        /// Launches the hint screen and begins the fade out of the pause menu. Plays click sound.
        /// </summary>
        public void Run()
        {
            Level level = null;
            foreach (GameScreen screen in GameWorld.screens)
                if (screen is Level)
                {
                    level = screen as Level;
                    break;
                }

            if(level != null)
            {
                // The topmost screen is assumed to be the pause menu; it fades out before the hint
                // screen is pushed.
                if (GameWorld.screens.Count > 0)
                    GameWorld.screens[GameWorld.screens.Count - 1].BeginFadeOut();
                GameWorld.screens.Play(new HintScreen(level.Hints));
                GameWorld.audioManager.PlaySound(false, SoundType.MenuSelect, 0.35f);
            }
        }
    }
}
