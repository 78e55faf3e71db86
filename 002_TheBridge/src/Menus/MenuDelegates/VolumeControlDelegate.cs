/*
 * Steps the sound or music volume by a tenth, in a direction fixed at construction, and plays a
 * MenuVolume sound whose fourth argument is 0.3 going up and -0.3 going down. The value wraps, so
 * stepping up from the top gives 0 and stepping down from the bottom gives 1.
 */
using TheBridge.GameElements;
using TheBridge.Audio.Enums;

namespace TheBridge.Menus.MenuDelegates
{
    class VolumeControlDelegate : IMenuDelegate
    {
        /// <summary>
        /// Chooses SoundVolume when true and MusicVolume when false.
        /// </summary>
        private readonly bool isSound;
        private readonly bool up;
        public VolumeControlDelegate(bool isSound, bool up)
        {
            this.isSound = isSound;
            this.up = up;
        }

        public void Run()
        {
            if (isSound)
            {
                if (up)
                {
                    // Values between 0.85 and 0.95 snap to exactly 1 instead of adding 0.1, so
                    // repeated steps end on 1 rather than a float just off it; e.g. 0.9 becomes 1,
                    // and a further press wraps to 0.
                    if (GameWorld.audioManager.SoundVolume > 0.85f && GameWorld.audioManager.SoundVolume < 0.95f)
                        GameWorld.audioManager.SoundVolume = 1;
                    else if (GameWorld.audioManager.SoundVolume >= 0.95)
                        GameWorld.audioManager.SoundVolume = 0;
                    else
                        GameWorld.audioManager.SoundVolume += 0.1f;
                    GameWorld.audioManager.PlaySound(false, SoundType.MenuVolume, 1, 0.3f, 0f);
                }
                else
                {
                    // Mirror of the up case: a value between 0.05 and 0.15, such as 0.1, snaps to
                    // exactly 0, and a press at 0 or below 0.05 wraps to 1.
                    if (GameWorld.audioManager.SoundVolume < 0.15f && GameWorld.audioManager.SoundVolume > 0.05f)
                        GameWorld.audioManager.SoundVolume = 0;
                    else if (GameWorld.audioManager.SoundVolume <= 0.05f)
                        GameWorld.audioManager.SoundVolume = 1;
                    else
                        GameWorld.audioManager.SoundVolume -= 0.1f;
                    GameWorld.audioManager.PlaySound(false, SoundType.MenuVolume, 1, -0.3f, 0f);
                }
            }
            else
            {
                if (up)
                {
                    // Music follows the same snap-and-wrap steps and the same sounds as the sound
                    // branch.
                    if (GameWorld.audioManager.MusicVolume > 0.85f && GameWorld.audioManager.MusicVolume < 0.95f)
                        GameWorld.audioManager.MusicVolume = 1;
                    else if (GameWorld.audioManager.MusicVolume >= 0.95f)
                        GameWorld.audioManager.MusicVolume = 0;
                    else
                        GameWorld.audioManager.MusicVolume += 0.1f;
                    GameWorld.audioManager.PlaySound(false, SoundType.MenuVolume, 1, 0.3f, 0f);
                }
                else
                {
                    if (GameWorld.audioManager.MusicVolume < 0.15f && GameWorld.audioManager.MusicVolume > 0.05f)
                        GameWorld.audioManager.MusicVolume = 0;
                    else if (GameWorld.audioManager.MusicVolume <= 0.05f)
                        GameWorld.audioManager.MusicVolume = 1;
                    else
                        GameWorld.audioManager.MusicVolume -= 0.1f;
                    GameWorld.audioManager.PlaySound(false, SoundType.MenuVolume, 1, - 0.3f, 0f);
                }
            }
        }
    }
}
