/*
 * Sends the player from a menu back to the hub of the world whose level is open. It saves the
 * music multiplier and fades the song out, then finds the first Level among the active screens. It
 * records that world's hub as the next level, starts a fade-out and asks the screen list to kill
 * screens and launch that hub. If no screen is a Level, the search falls back to World1Level1; a
 * level in none of the four worlds sets no next level and launches nothing, though the fade-out
 * still starts.
 */
using TheBridge.GameElements;
using TheBridge.Levels;
using TheBridge.Levels.Enums;
using TheBridge.Mathematics;
using TheBridge.Audio.Enums;

namespace TheBridge.Menus.MenuDelegates
{
    class GoToHallwayDelegate : IMenuDelegate
    {
        public void Run()
        {
            // Read before FadeSong fades the music to 0 over 0.5, then stored as
            // PauseMusicVolumeBackup so the level in use before the fade is kept.
            float prevMVol = GameWorld.audioManager.MusicVolumeMultiplier;
            GameWorld.audioManager.FadeSong(0, 0.5f);
            GameWorld.audioManager.PauseMusicVolumeBackup = prevMVol;
            LevelTitle prevLevel = LevelTitle.World1Level1;

            // Scans from index 0 and stops at the first screen that casts to Level; menu screens
            // fail the cast and are skipped.
            for (int i = 0; i < GameWorld.screens.Count; i++)
            {
                Level l = GameWorld.screens[i] as Level;
                if (l != null)
                {
                    prevLevel = l.levelTitle;
                    break;
                }
            }

            // Each world test runs again below for the launch call, so a change here must be
            // matched there.
            if (LevelTitleHelper.IsWorld1Level(prevLevel))
                LevelManager.NextLevel = LevelTitle.World1Hub;
            else if (LevelTitleHelper.IsWorld2Level(prevLevel))
                LevelManager.NextLevel = LevelTitle.World2Hub;
            else if (LevelTitleHelper.IsWorld3Level(prevLevel))
                LevelManager.NextLevel = LevelTitle.World3Hub;
            else if (LevelTitleHelper.IsWorld4Level(prevLevel))
                LevelManager.NextLevel = LevelTitle.World4Hub;

            GaussianSmoothing.SetFadeOut(1);
            if (LevelTitleHelper.IsWorld1Level(prevLevel))
            {
                GameWorld.screens.KillOnFadeOutAndLaunchLevel(LevelTitle.World1Hub);
            }
            else if (LevelTitleHelper.IsWorld2Level(prevLevel))
            {
                GameWorld.screens.KillOnFadeOutAndLaunchLevel(LevelTitle.World2Hub);
            }
            else if (LevelTitleHelper.IsWorld3Level(prevLevel))
            {
                GameWorld.screens.KillOnFadeOutAndLaunchLevel(LevelTitle.World3Hub);
            }
            else if (LevelTitleHelper.IsWorld4Level(prevLevel))
            {
                GameWorld.screens.KillOnFadeOutAndLaunchLevel(LevelTitle.World4Hub);
            }
        }
    }
}
