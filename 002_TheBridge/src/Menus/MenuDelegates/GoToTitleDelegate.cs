/*
 * Returns from a menu to the title by launching a hub-world configuration chosen from the player's
 * current level. After saving the music multiplier and fading the song out, it maps any level, hub
 * or finished hub of worlds 1 to 4 to the matching AfterWorld configuration. TrialOverHallway
 * counts as world 2, and any other title gives the intro configuration.
 */
using TheBridge.GameElements;
using TheBridge.Levels;
using TheBridge.Levels.Enums;
using TheBridge.Mathematics;

namespace TheBridge.Menus.MenuDelegates
{
    class GoToTitleDelegate : IMenuDelegate
    {
        public void Run()
        {
            float prevMVol = GameWorld.audioManager.MusicVolumeMultiplier;
            GameWorld.audioManager.FadeSong(0, 0.5f);
            GameWorld.audioManager.PauseMusicVolumeBackup = prevMVol;

            // With no player or no level, NextLevel keeps whatever value it already held, and that
            // value is launched below.
            if (GameWorld.player != null && GameWorld.player.level != null)
            {
                LevelTitle prevLevel = GameWorld.player.level.levelTitle;
                // Tests run in world order and the first match wins; e.g. World3HubDone fails the
                // world 1 and 2 tests and yields HubWorldConfigurationAfterWorld3.
                if (LevelTitleHelper.IsWorld1Level(prevLevel) || prevLevel == LevelTitle.World1Hub ||
                    prevLevel == LevelTitle.World1HubDone)
                    LevelManager.NextLevel = LevelTitle.HubWorldConfigurationAfterWorld1;
                else if (LevelTitleHelper.IsWorld2Level(prevLevel) || prevLevel == LevelTitle.World2Hub ||
                         prevLevel == LevelTitle.World2HubDone || prevLevel == LevelTitle.TrialOverHallway)
                    LevelManager.NextLevel = LevelTitle.HubWorldConfigurationAfterWorld2;
                else if (LevelTitleHelper.IsWorld3Level(prevLevel) || prevLevel == LevelTitle.World3Hub ||
                         prevLevel == LevelTitle.World3HubDone)
                    LevelManager.NextLevel = LevelTitle.HubWorldConfigurationAfterWorld3;
                else if (LevelTitleHelper.IsWorld4Level(prevLevel) || prevLevel == LevelTitle.World4Hub ||
                         prevLevel == LevelTitle.World4HubDone)
                    LevelManager.NextLevel = LevelTitle.HubWorldConfigurationAfterWorld4;
                else
                    LevelManager.NextLevel = LevelTitle.HubWorldConfigurationIntro;
            }
            GaussianSmoothing.SetFadeOut(1);
            // Launches LevelManager.NextLevel rather than a local value, so the skipped branch
            // above still launches something.
            GameWorld.screens.KillOnFadeOutAndLaunchLevel(LevelManager.NextLevel);
        }
    }
}
