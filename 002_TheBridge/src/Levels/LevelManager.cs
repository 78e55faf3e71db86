using System.Collections.Generic;
using TheBridge.Awards;
using TheBridge.GameElements;
using TheBridge.Levels.Enums;
using TheBridge.Levels.Hub;
using TheBridge.Rendering;
using TheBridge.Screens;
using TheBridge.Storage;
using TheBridge.WispManagement;

namespace TheBridge.Levels
{
    /// <summary>
    /// Moves between the hub, the hallways and the levels, and keeps progress: visits and wins go
    /// to LevelTimesManager and are saved at once through GameWorld.gameSaver. A level title whose
    /// class the game does not hold leads to its world's hallway instead (see the README).
    /// </summary>
    internal static class LevelManager
    {
        private static readonly string[] LevelNames =
        {
            "The Loft", "The Library", "The Menace", "The Courtyard", "The Spiral", "The Nook",
            "The Vortex", "The Precipice", "The Lion", "The Pillars", "The Mausoleum", "The Memorial",
            "The Inversion", "The Timepiece", "The Aftermath", "The Antique", "The Corridor", "The Garden",
            "The Veil", "The Rook", "The Bend", "The Triad", "The Intersection", "The Archway"
        };
        private static readonly string[] Numerals = { "I", "II", "III", "IV" };
        private static readonly LevelTitle[] Levels =
        {
            LevelTitle.World1Level1, LevelTitle.World1Level2, LevelTitle.World1Level3, LevelTitle.World1Level4, LevelTitle.World1Level5, LevelTitle.World1Level6,
            LevelTitle.World2Level1, LevelTitle.World2Level2, LevelTitle.World2Level3, LevelTitle.World2Level4, LevelTitle.World2Level5, LevelTitle.World2Level6,
            LevelTitle.World3Level1, LevelTitle.World3Level2, LevelTitle.World3Level3, LevelTitle.World3Level4, LevelTitle.World3Level5, LevelTitle.World3Level6,
            LevelTitle.World4Level1, LevelTitle.World4Level2, LevelTitle.World4Level3, LevelTitle.World4Level4, LevelTitle.World4Level5, LevelTitle.World4Level6
        };
        private static readonly LevelTitle[] Hallways = { LevelTitle.World1Hub, LevelTitle.World2Hub, LevelTitle.World3Hub, LevelTitle.World4Hub };
        private static readonly LevelTitle[] DoneHallways = { LevelTitle.World1HubDone, LevelTitle.World2HubDone, LevelTitle.World3HubDone, LevelTitle.World4HubDone };

        public static LevelTitle NextLevel;
        public static LevelTitle PreviousLevelReset;
        public static LevelTitle PreviousLevelCompleted;
        public static bool UnlockVisionaryAchievement;
        public static bool UnlockBridgeWalkerAchievement;
        private static bool hasReadSave;
        /// <summary>
        /// The world (1 to 4, plus 4 when mirrored) that the last recorded win completed, 0 if none.
        /// </summary>
        private static int justCompletedWorld;

        /// <summary>
        /// Starts loading the title behind a loading screen, in place of every screen open now (a
        /// door calls this from its level's update, which then stops). The door of a level whose
        /// win just completed its world leads to that world's chapter-over hallway.
        /// </summary>
        public static void SwitchToLevel(LevelTitle title)
        {
            int world = GetWorld(title);
            if (world > 0 && title == Hallways[world - 1] && justCompletedWorld == world + (GameWorld.EnableDarkWorlds ? 4 : 0))
                title = DoneHallways[world - 1];
            justCompletedWorld = 0;
            for (int i = 0; i < GameWorld.screens.Count; i++)
                GameWorld.screens[i].Disposed = true;
            GameWorld.screens.Play(new LoadingScreen(title));
        }

        /// <summary>
        /// Builds the level of a title, never null: a level whose class is absent gives its world's
        /// hallway, and any title that is no level the intro hub.
        /// </summary>
        public static GameScreen SwitchToLevelWithoutLoader(LevelTitle title)
        {
            switch (title)
            {
                case LevelTitle.HubWorldConfigurationIntro:
                case LevelTitle.HubWorldConfigurationAfterWorld1:
                case LevelTitle.HubWorldConfigurationAfterWorld2:
                case LevelTitle.HubWorldConfigurationAfterWorld3:
                case LevelTitle.HubWorldConfigurationAfterWorld4:
                    return new HubWorld(title);
                case LevelTitle.World1HubDone: return new World1Hub(true);
                case LevelTitle.World2HubDone: return new World2Hub(true);
                case LevelTitle.World3HubDone: return new World3Hub(true);
                case LevelTitle.World4HubDone: return new World4Hub(true);
                case LevelTitle.TrialOverHallway: return new TrialOverHallway();
                case LevelTitle.World1Level2: return new World1Level2();
                case LevelTitle.World2Level2: return new World2Level2();
                case LevelTitle.World2Level6: return new World2Level6();
                case LevelTitle.World3Level5: return new World3Level5();
                case LevelTitle.World4Level1: return new World4Level1();
                case LevelTitle.World4Level2: return new World4Level2();
                case LevelTitle.World4Level3: return new World4Level3();
                case LevelTitle.World4Level5: return new World4Level5();
                case LevelTitle.World4Level6: return new World4Level6();
            }
            switch (GetWorld(title))
            {
                case 1: return new World1Hub(false);
                case 2: return new World2Hub(false);
                case 3: return new World3Hub(false);
                case 4: return new World4Hub(false);
            }
            return new HubWorld(LevelTitle.HubWorldConfigurationIntro);
        }

        /// <summary>
        /// A level's exit door leads back to its world's hallway; other titles have no exit.
        /// </summary>
        public static LevelTitle GetNextLevel(LevelTitle current)
        {
            return current.IsNonHubLevel() ? Hallways[GetWorld(current) - 1] : LevelTitle.Null;
        }

        /// <summary>
        /// Fades the song out when leaving anywhere but a hallway, whose music is silence.
        /// </summary>
        public static void TryFadeMusic(LevelTitle current)
        {
            if (current.IsHallway())
                return;
            float previousMultiplier = GameWorld.audioManager.MusicVolumeMultiplier;
            GameWorld.audioManager.FadeSong(0, 0.75f);
            GameWorld.audioManager.PauseMusicVolumeBackup = previousMultiplier;
        }

        public static bool HasBeatenWorld(int world, bool mirrored)
        {
            return LevelTimesManager.HasCompletedWorld(world, mirrored);
        }

        public static LevelTitle GetMostRecentlyPlayedLevel()
        {
            return LevelTimesManager.GetMostRecentlyPlayed();
        }

        /// <summary>
        /// Reads the save into LevelTimesManager the first time progress is needed, and again
        /// after Reset.
        /// </summary>
        public static void MakeSureSaveIsFresh()
        {
            if (hasReadSave)
                return;
            hasReadSave = true;
            List<string> save = GameWorld.gameSaver.ReadCustom(GameWorld.GameTitle);
            if (save.Count > 0 && !string.IsNullOrEmpty(save[0]))
                LevelTimesManager.MakeFromString(save[0]);
        }

        public static void RecordVisitLevel(LevelTitle title)
        {
            LevelTimesManager.SetStartTimeAsNow(title, GameWorld.EnableDarkWorlds);
            Save();
        }

        public static void RecordWinLevel(LevelTitle title)
        {
            bool mirrored = GameWorld.EnableDarkWorlds;
            int world = GetWorld(title);
            bool wasComplete = world > 0 && LevelTimesManager.HasCompletedWorld(world, mirrored);
            LevelTimesManager.SetEndTimeAsNow(title, mirrored);
            PreviousLevelCompleted = title;
            justCompletedWorld = world > 0 && title.IsNonHubLevel() && !wasComplete && LevelTimesManager.HasCompletedWorld(world, mirrored) ? world + (mirrored ? 4 : 0) : 0;
            Save();
        }

        /// <summary>
        /// Awards the finale raised and the chapters completed since the last level was built,
        /// each shown once.
        /// </summary>
        public static void EarnEndLevelAchievements()
        {
            if (UnlockBridgeWalkerAchievement)
                AwardManager.Earn(AwardType.BridgeWalker);
            if (UnlockVisionaryAchievement)
                AwardManager.Earn(AwardType.Visionary);
            UnlockBridgeWalkerAchievement = UnlockVisionaryAchievement = false;
            for (int world = 1; world <= 4; world++)
            {
                if (LevelTimesManager.HasCompletedWorld(world, false))
                    AwardManager.Earn(AwardType.ChapterI + world - 1);
                if (LevelTimesManager.HasCompletedWorld(world, true))
                    AwardManager.Earn(AwardType.MirroredChapterI + world - 1);
            }
            if (WispManager.GetNumberOfPickedUpWisps() == WispManager.PickedUpWisps.Length)
                AwardManager.Earn(AwardType.SecretPortrait);
        }

        /// <summary>
        /// Keeps the award flags in step with the progress in the save, without notifications, so
        /// that progress made in a past session never shows its awards again.
        /// </summary>
        public static void MaintainPossibleWorldBasedAwards()
        {
            if (UnlockBridgeWalkerAchievement || UnlockVisionaryAchievement)
                EarnEndLevelAchievements();
            for (int world = 1; world <= 4; world++)
            {
                if (LevelTimesManager.HasCompletedWorld(world, false))
                    AwardManager.Keep(AwardType.ChapterI + world - 1);
                if (LevelTimesManager.HasCompletedWorld(world, true))
                    AwardManager.Keep(AwardType.MirroredChapterI + world - 1);
            }
            if (LevelTimesManager.HasBeatenLevel(LevelTitle.HubWorldConfigurationAfterWorld4, false))
                AwardManager.Keep(AwardType.BridgeWalker);
            if (WispManager.GetNumberOfPickedUpWisps() == WispManager.PickedUpWisps.Length)
                AwardManager.Keep(AwardType.SecretPortrait);
        }

        /// <summary>
        /// Loads every level sprite sheet now, on the loader's thread, instead of on first draw.
        /// </summary>
        public static void LoadAllImageAssetsForLevel(LevelTitle title)
        {
            if (title.IsHubWorld())
                return;
            for (int i = 0; i < TextureStatic.Sprites.Length; i++)
            {
                SpriteData[] frames = TextureStatic.Sprites[i];
                if (frames != null && frames.Length > 0)
                    TextureStatic.Get((ImageType)i, 0);
            }
        }

        /// <summary>
        /// The level's name for its door and its opening text; empty for titles that are no level.
        /// </summary>
        public static string GetLevelTitleNoNumber(LevelTitle title)
        {
            int index = GetLevelIndex(title);
            return index < 0 ? string.Empty : LevelNames[index];
        }

        /// <summary>
        /// Chapter and level numerals under the loading portrait, e.g. "II - 3"; hallways and hubs
        /// have their text drawn by LoadingScreenDrawer, so they get none here.
        /// </summary>
        public static string GetChapterNumerals(LevelTitle title)
        {
            int index = GetLevelIndex(title);
            return index < 0 ? string.Empty : Numerals[index / 6] + " - " + (index % 6 + 1);
        }

        /// <summary>
        /// After the save is cleared: forgets the level flags and reads the save again when next
        /// needed.
        /// </summary>
        public static void Reset()
        {
            NextLevel = PreviousLevelReset = PreviousLevelCompleted = LevelTitle.Null;
            UnlockVisionaryAchievement = UnlockBridgeWalkerAchievement = false;
            justCompletedWorld = 0;
            hasReadSave = false;
        }

        private static void Save()
        {
            GameWorld.gameSaver.WriteCustom(GameWorld.GameTitle, LevelTimesManager.ToString());
        }

        private static int GetWorld(LevelTitle title)
        {
            int index = System.Array.IndexOf(Levels, title);
            if (index >= 0) return index / 6 + 1;
            index = System.Array.IndexOf(Hallways, title);
            if (index < 0) index = System.Array.IndexOf(DoneHallways, title);
            return index + 1;
        }

        /// <summary>
        /// 0 to 23 for World1Level1 to World4Level6, -1 for any other title.
        /// </summary>
        private static int GetLevelIndex(LevelTitle title)
        {
            return System.Array.IndexOf(Levels, title);
        }
    }
}
