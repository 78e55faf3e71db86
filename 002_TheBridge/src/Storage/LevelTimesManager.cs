/*
 * Keeps each level's start and end times in two 40-slot tables, one for normal play and one for
 * mirrored play, indexed by the numeric LevelTitle value. It turns that state, together with the
 * wisp pickup flags and the award flags, into a single save string and reads it back. Load must
 * run first, because it allocates the tables and records the order in which entries are written.
 * It also answers progress queries, such as whether a level was beaten or a world was completed.
 * Positive world-completion answers are cached, so Reset and ClearCache must be called whenever
 * those answers may change.
 */
namespace TheBridge.Storage
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using TheBridge.Awards;
    using TheBridge.Clock;
    using TheBridge.GameElements;
    using TheBridge.Levels.Enums;
    using TheBridge.WispManagement;

    internal static class LevelTimesManager
    {
        /// <summary>
        /// Slot index is (int)LevelTitle. Only the titles registered in Load get an entry, and
        /// every other slot stays null.
        /// </summary>
        private static StartAndEndTime[] normalLevelLookups;
        private static StartAndEndTime[] mirroredLevelLookups;
        /// <summary>
        /// Holds the save order of the level entries: a plain title value for a normal entry, or
        /// the value plus 1000 for a mirrored one.
        /// </summary>
        private static List<int> orderedIndicators;
        /// <summary>
        /// Eight flags, one per world: slots 0-3 hold normal worlds 1-4, and slots 4-7 hold their
        /// mirrored versions.
        /// </summary>
        private static bool[] completedWorldCache;

        /// <summary>
        /// The array is created on the first call. Later calls only clear it, so code that holds
        /// the existing array stays valid.
        /// </summary>
        public static void ClearCache()
        {
            if (completedWorldCache == null)
            {
                completedWorldCache = new bool[8];
            }
            for (int i = 0; i < completedWorldCache.Length; i++)
            {
                completedWorldCache[i] = false;
            }
        }

        /// <summary>
        /// Each call replaces every entry with a new StartAndEndTime, so loaded times are lost
        /// unless MakeFromString runs afterwards.
        /// </summary>
        public static void Load()
        {
            ClearCache();
            normalLevelLookups = new StartAndEndTime[40];
            mirroredLevelLookups = new StartAndEndTime[40];
            orderedIndicators = new List<int>();
            // The order of these calls is the order of the level section in the save string.
            // Reordering, inserting or removing a call shifts every later entry when older strings
            // are read. Each title adds its mirrored entry first, then its normal one.
            Add(LevelTitle.Null, true);
            Add(LevelTitle.Null, false);
            Add(LevelTitle.HubWorldConfigurationIntro, true);
            Add(LevelTitle.HubWorldConfigurationIntro, false);
            Add(LevelTitle.HubWorldConfigurationAfterWorld1, true);
            Add(LevelTitle.HubWorldConfigurationAfterWorld1, false);
            Add(LevelTitle.HubWorldConfigurationAfterWorld2, true);
            Add(LevelTitle.HubWorldConfigurationAfterWorld2, false);
            Add(LevelTitle.HubWorldConfigurationAfterWorld3, true);
            Add(LevelTitle.HubWorldConfigurationAfterWorld3, false);
            Add(LevelTitle.HubWorldConfigurationAfterWorld4, true);
            Add(LevelTitle.HubWorldConfigurationAfterWorld4, false);
            Add(LevelTitle.World1Hub, true);
            Add(LevelTitle.World1Hub, false);
            Add(LevelTitle.World2Hub, true);
            Add(LevelTitle.World2Hub, false);
            Add(LevelTitle.World3Hub, true);
            Add(LevelTitle.World3Hub, false);
            Add(LevelTitle.World4Hub, true);
            Add(LevelTitle.World4Hub, false);
            Add(LevelTitle.World1Level1, true);
            Add(LevelTitle.World1Level1, false);
            Add(LevelTitle.World1Level2, true);
            Add(LevelTitle.World1Level2, false);
            Add(LevelTitle.World1Level3, true);
            Add(LevelTitle.World1Level3, false);
            Add(LevelTitle.World1Level4, true);
            Add(LevelTitle.World1Level4, false);
            Add(LevelTitle.World1Level5, true);
            Add(LevelTitle.World1Level5, false);
            Add(LevelTitle.World1Level6, true);
            Add(LevelTitle.World1Level6, false);
            Add(LevelTitle.World2Level2, true);
            Add(LevelTitle.World2Level2, false);
            Add(LevelTitle.World2Level1, true);
            Add(LevelTitle.World2Level1, false);
            Add(LevelTitle.World2Level3, true);
            Add(LevelTitle.World2Level3, false);
            Add(LevelTitle.World2Level4, true);
            Add(LevelTitle.World2Level4, false);
            Add(LevelTitle.World2Level5, true);
            Add(LevelTitle.World2Level5, false);
            Add(LevelTitle.World2Level6, true);
            Add(LevelTitle.World2Level6, false);
            Add(LevelTitle.World3Level1, true);
            Add(LevelTitle.World3Level1, false);
            Add(LevelTitle.World3Level2, true);
            Add(LevelTitle.World3Level2, false);
            Add(LevelTitle.World3Level3, true);
            Add(LevelTitle.World3Level3, false);
            Add(LevelTitle.World3Level4, true);
            Add(LevelTitle.World3Level4, false);
            Add(LevelTitle.World3Level5, true);
            Add(LevelTitle.World3Level5, false);
            Add(LevelTitle.World3Level6, true);
            Add(LevelTitle.World3Level6, false);
            Add(LevelTitle.World4Level1, true);
            Add(LevelTitle.World4Level1, false);
            Add(LevelTitle.World4Level2, true);
            Add(LevelTitle.World4Level2, false);
            Add(LevelTitle.World4Level3, true);
            Add(LevelTitle.World4Level3, false);
            Add(LevelTitle.World4Level4, true);
            Add(LevelTitle.World4Level4, false);
            Add(LevelTitle.World4Level5, true);
            Add(LevelTitle.World4Level5, false);
            Add(LevelTitle.World4Level6, true);
            Add(LevelTitle.World4Level6, false);
            Add(LevelTitle.World1HubDone, true);
            Add(LevelTitle.World1HubDone, false);
            Add(LevelTitle.World2HubDone, true);
            Add(LevelTitle.World2HubDone, false);
            Add(LevelTitle.World3HubDone, true);
            Add(LevelTitle.World3HubDone, false);
            Add(LevelTitle.World4HubDone, true);
            Add(LevelTitle.World4HubDone, false);
        }

        /// <summary>
        /// Entries are reset in place rather than reallocated, so orderedIndicators and the save
        /// layout stay as Load built them. Load must have run, or the null tables throw.
        /// </summary>
        public static void Reset()
        {
            for (int i = 0; i < normalLevelLookups.Length; i++)
            {
                if (normalLevelLookups[i] != null)
                {
                    normalLevelLookups[i].Reset();
                }
            }
            for (int i = 0; i < mirroredLevelLookups.Length; i++)
            {
                if (mirroredLevelLookups[i] != null)
                {
                    mirroredLevelLookups[i].Reset();
                }
            }
            for (int i = 0; i < completedWorldCache.Length; i++)
            {
                completedWorldCache[i] = false;
            }
        }

        public static bool HasCompletedWorld(int world)
        {
            // Uses the current dark-world setting to choose between the normal and mirrored
            // tables.
            return HasCompletedWorld(world, GameWorld.EnableDarkWorlds);
        }

        public static bool HasCompletedWorld(int world, bool mirrored)
        {
            // For example, world 3 mirrored gives 2 + 4 = 6, and world 1 normal gives 0. Only
            // worlds 1-4 fit the eight slots.
            int lookupIndex = (world - 1) + 4 * (!mirrored ? 0 : 1);
            // Only a true result returns early. A cached false falls through and is recomputed, so
            // a level beaten later is still picked up.
            if (completedWorldCache[lookupIndex])
            {
                return true;
            }
            bool ret = false;
            if (world == 1)
            {
                // In trial mode, levels 2, 4 and 6 of worlds 1 and 2 count as beaten, so only
                // levels 1, 3 and 5 are required.
                if (HasBeatenLevel(LevelTitle.World1Level1, mirrored) &&
                    (HasBeatenLevel(LevelTitle.World1Level2, mirrored) || GameWorld.IsInTrialMode) &&
                    HasBeatenLevel(LevelTitle.World1Level3, mirrored) &&
                    (HasBeatenLevel(LevelTitle.World1Level4, mirrored) || GameWorld.IsInTrialMode) &&
                    HasBeatenLevel(LevelTitle.World1Level5, mirrored) &&
                    (HasBeatenLevel(LevelTitle.World1Level6, mirrored) || GameWorld.IsInTrialMode)
                    )
                {
                    ret = true;
                }
            }
            else if (world == 2)
            {
                if (HasBeatenLevel(LevelTitle.World2Level1, mirrored) &&
                    (HasBeatenLevel(LevelTitle.World2Level2, mirrored) || GameWorld.IsInTrialMode) &&
                    HasBeatenLevel(LevelTitle.World2Level3, mirrored) &&
                    (HasBeatenLevel(LevelTitle.World2Level4, mirrored) || GameWorld.IsInTrialMode) &&
                    HasBeatenLevel(LevelTitle.World2Level5, mirrored) &&
                    (HasBeatenLevel(LevelTitle.World2Level6, mirrored) || GameWorld.IsInTrialMode)
                    )
                {
                    ret = true;
                }
            }
            else if (world == 3)
            {
                // Worlds 3 and 4 can never count as complete in trial mode. This return skips the
                // cache write, so no false is stored for this case.
                if (GameWorld.IsInTrialMode) { return false; }
                if (HasBeatenLevel(LevelTitle.World3Level1, mirrored) &&
                    HasBeatenLevel(LevelTitle.World3Level2, mirrored) &&
                    HasBeatenLevel(LevelTitle.World3Level3, mirrored) &&
                    HasBeatenLevel(LevelTitle.World3Level4, mirrored) &&
                    HasBeatenLevel(LevelTitle.World3Level5, mirrored) &&
                    HasBeatenLevel(LevelTitle.World3Level6, mirrored)
                    )
                {
                    ret = true;
                }
            }
            else if (world == 4)
            {
                if (GameWorld.IsInTrialMode) { return false; }
                if (HasBeatenLevel(LevelTitle.World4Level1, mirrored) &&
                    HasBeatenLevel(LevelTitle.World4Level2, mirrored) &&
                    HasBeatenLevel(LevelTitle.World4Level3, mirrored) &&
                    HasBeatenLevel(LevelTitle.World4Level4, mirrored) &&
                    HasBeatenLevel(LevelTitle.World4Level5, mirrored) &&
                    HasBeatenLevel(LevelTitle.World4Level6, mirrored)
                    )
                {
                    ret = true;
                }
            }
            // A world number outside 1-4 matches no branch and stores false here.
            completedWorldCache[lookupIndex] = ret;
            return ret;
        }

        /// <summary>
        /// Scans the normal table first and then the mirrored table, and a slot wins only by a
        /// strictly greater MaxTime. Ties therefore go to the normal entry and the lower index. The
        /// result carries no mirrored flag. If no entry's MaxTime is above -1, titleInt stays 0 and
        /// (LevelTitle)0 is returned.
        /// </summary>
        public static LevelTitle GetMostRecentlyPlayed()
        {
            long maxTime = -1;
            int titleInt = 0;

            for (int i = 0; i < normalLevelLookups.Length; i++)
            {
                if (normalLevelLookups[i] != null && normalLevelLookups[i].MaxTime > maxTime)
                {
                    maxTime = normalLevelLookups[i].MaxTime;
                    titleInt = i;
                }
            }

            for (int i = 0; i < mirroredLevelLookups.Length; i++)
            {
                if (mirroredLevelLookups[i] != null && mirroredLevelLookups[i].MaxTime > maxTime)
                {
                    maxTime = mirroredLevelLookups[i].MaxTime;
                    titleInt = i;
                }
            }
            return (LevelTitle)titleInt;
        }

        /// <summary>
        /// Uses the same scan as GetMostRecentlyPlayed but returns the largest MaxTime itself. It
        /// returns -1 if no registered entry's MaxTime is above -1.
        /// </summary>
        public static long GetMostRecentPlaytime()
        {
            long maxTime = -1;

            for (int i = 0; i < normalLevelLookups.Length; i++)
            {
                if (normalLevelLookups[i] != null && normalLevelLookups[i].MaxTime > maxTime)
                {
                    maxTime = normalLevelLookups[i].MaxTime;
                }
            }

            for (int i = 0; i < mirroredLevelLookups.Length; i++)
            {
                if (mirroredLevelLookups[i] != null && mirroredLevelLookups[i].MaxTime > maxTime)
                {
                    maxTime = mirroredLevelLookups[i].MaxTime;
                }
            }
            return maxTime;
        }

        /// <summary>
        /// Titles not registered in Load have null slots and are ignored here. The normal branch
        /// also records whether the game is in trial mode.
        /// </summary>
        public static void SetStartTimeAsNow(LevelTitle level, bool mirrored)
        {
            if (!mirrored)
            {
                if (normalLevelLookups[(int)level] != null)
                {
                    normalLevelLookups[(int)level].StartTime = GameClock.DTNow;
                    normalLevelLookups[(int)level].ForDemo = GameWorld.IsInTrialMode;
                }
            }
            else
            {
                if (mirroredLevelLookups[(int)level] != null)
                {
                    mirroredLevelLookups[(int)level].StartTime = GameClock.DTNow;
                }
            }
        }

        /// <summary>
        /// A nonzero EndTime written here is what HasBeatenLevel checks.
        /// </summary>
        public static void SetEndTimeAsNow(LevelTitle level, bool mirrored)
        {
            if (!mirrored)
            {
                if (normalLevelLookups[(int)level] != null)
                {
                    normalLevelLookups[(int)level].EndTime = GameClock.DTNow;
                    normalLevelLookups[(int)level].ForDemo = GameWorld.IsInTrialMode;
                }
            }
            else
            {
                if (mirroredLevelLookups[(int)level] != null)
                {
                    mirroredLevelLookups[(int)level].EndTime = GameClock.DTNow;
                }
            }
        }

        // Obtained per playthrough per level since the last time end time/start time was set.
        // Returns true if the amount of time spent on this level is a trial.
        public static bool GetTrialToken(LevelTitle level, bool mirrored)
        {
            if (!mirrored)
            {
                if (normalLevelLookups[(int)level] != null && normalLevelLookups[(int)level].ForDemo)
                {
                    return true;
                }
            }
            else
            {
                if (mirroredLevelLookups[(int)level] != null && mirroredLevelLookups[(int)level].ForDemo)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Clears only the trial flag on an existing entry and returns false in every case.
        /// </summary>
        public static bool ResetTrialToken(LevelTitle level, bool mirrored)
        {
            if (!mirrored)
            {
                if (normalLevelLookups[(int)level] != null)
                {
                    normalLevelLookups[(int)level].ForDemo = false;
                }
            }
            else
            {
                if (mirroredLevelLookups[(int)level] != null)
                {
                    mirroredLevelLookups[(int)level].ForDemo = false;
                }
            }
            return false;
        }

        /// <summary>
        /// A level counts as beaten once its EndTime is nonzero. A null slot, meaning an
        /// unregistered title, counts as not beaten.
        /// </summary>
        public static bool HasBeatenLevel(LevelTitle level, bool mirrored)
        {
            if (!mirrored)
            {
                return normalLevelLookups[(int)level] != null && normalLevelLookups[(int)level].EndTime != 0;
            }
            return mirroredLevelLookups[(int)level] != null && mirroredLevelLookups[(int)level].EndTime != 0;
        }

        /// <summary>
        /// A level counts as visited once its MaxTime is nonzero, so a level can be visited without
        /// being beaten.
        /// </summary>
        public static bool HasVisitedLevel(LevelTitle level, bool mirrored)
        {
            if (!mirrored)
            {
                return normalLevelLookups[(int)level] != null && normalLevelLookups[(int)level].MaxTime != 0;
            }
            return mirroredLevelLookups[(int)level] != null && mirroredLevelLookups[(int)level].MaxTime != 0;
        }

        /// <summary>
        /// The input has up to three sections separated by '#': level times, wisp flags and award
        /// flags. Each section is a ';'-separated list read by position. Load must run before this,
        /// or orderedIndicators is null. An empty input still yields one empty section, and its
        /// single empty piece goes to the first registered entry's FromString.
        /// </summary>
        public static void MakeFromString(string input)
        {
            string[] indicatorSpeciferSplits = input.Split('#');
            if (indicatorSpeciferSplits.Length > 0)
            {
                var splits = indicatorSpeciferSplits[0].Split(';');
                // Piece i belongs to the entry at orderedIndicators[i]. Pieces beyond the
                // registered count are skipped, and missing trailing pieces leave their entries
                // unchanged.
                for (int i = 0; i < splits.Length; i++)
                {
                    if (i < orderedIndicators.Count)
                    {
                        bool mirrored;
                        LevelTitle title = GetFromOrderedListValue(orderedIndicators[i], out mirrored);
                        if (!mirrored)
                        {
                            normalLevelLookups[(int)title].FromString(splits[i]);
                        }
                        else
                        {
                            mirroredLevelLookups[(int)title].FromString(splits[i]);
                        }
                    }
                }
            }

            if (indicatorSpeciferSplits.Length > 1)
            {
                var splits = indicatorSpeciferSplits[1].Split(';');
                for (int i = 0; i < splits.Length; i++)
                {
                    if (i < WispManager.PickedUpWisps.Length)
                    {
                        // The flag is ORed in, so loading can set a picked-up wisp but never clear
                        // one. Only the exact text "1" counts as true.
                        WispManager.PickedUpWisps[i] |= splits[i].Equals("1");
                    }
                }
            }
            // Runs even when the wisp section is absent, so it always sees the wisp flags as they
            // stand after this load.
            WispManager.InitiallizeSecretPortraitPieceHubWorldTransparencies();
            
            if (indicatorSpeciferSplits.Length > 2)
            {
                var splits = indicatorSpeciferSplits[2].Split(';');
                for (int i = 0; i < splits.Length; i++)
                {
                    // Save position i maps to an award slot through GetAwardIndexForGameSaveFile,
                    // the same mapping that ToString uses, so positions line up between saving and
                    // loading.
                    int arrayIndex = AwardManager.GetAwardIndexForGameSaveFile(i);

                    if (arrayIndex < AwardManager.Awards.Length)
                    {
                        // Only "1" wins an award, and "0" leaves an award that was already won as
                        // it is.
                        if (splits[i].Equals("1"))
                        {
                            AwardManager.Awards[arrayIndex].WinAward();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Decodes an orderedIndicators value. For example, 1012 gives title 12 with mirrored set
        /// to true, and 12 gives title 12 with mirrored set to false.
        /// </summary>
        private static LevelTitle GetFromOrderedListValue(int value, out bool mirrored)
        {
            if (value >= 1000)
            {
                mirrored = true;
                return (LevelTitle)(value - 1000);
            }
            else
            {
                mirrored = false;
                return (LevelTitle)value;
            }
        }

        /// <summary>
        /// Writes the format that MakeFromString reads: registered level entries in Load order,
        /// then '#', then one 1 or 0 per wisp, then '#', then one 1 or 0 per award. The method is
        /// static and marked new because the class has no instance to override object.ToString on.
        /// </summary>
        public static new string ToString()
        {
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < orderedIndicators.Count; i++)
            {
                // The separator goes between entries only, so the section neither starts nor ends
                // with ';'.
                if (builder.Length != 0) { builder.Append(';'); }
                bool mirrored;
                LevelTitle title = GetFromOrderedListValue(orderedIndicators[i], out mirrored);
                builder.Append(GetStringForlevel(title, mirrored));
            }
            builder.Append('#');
            for (int i = 0; i < WispManager.PickedUpWisps.Length; i++)
            {
                if (i > 0) { builder.Append(';'); }
                builder.Append(WispManager.PickedUpWisps[i] ? '1' : '0');
            }
            builder.Append('#');
            string[] awardStrings = new string[AwardManager.Awards.Length];
            for (int i = 0; i < AwardManager.Awards.Length; i++)
            {
                // Slot i holds the award that GetAwardIndexForGameSaveFile(i) names, not
                // Awards[i], which mirrors the lookup in MakeFromString.
                awardStrings[i] = AwardManager.Awards[AwardManager.GetAwardIndexForGameSaveFile(i)].hasWonAward ? "1" : "0";
            }
            builder.Append(string.Join(";", awardStrings));
            return builder.ToString();
        }

        /// <summary>
        /// Called only with titles taken from orderedIndicators, so the slot it reads was filled by
        /// Add.
        /// </summary>
        private static string GetStringForlevel(LevelTitle level, bool mirrored)
        {
            if (!mirrored) { return normalLevelLookups[(int)level].ToString(); }
            return mirroredLevelLookups[(int)level].ToString();
        }

        /// <summary>
        /// Besides creating the entry, it appends the encoded value to orderedIndicators. The order
        /// of calls therefore fixes the save layout, and adding the same title and mode twice adds
        /// two save positions that share one entry.
        /// </summary>
        private static void Add(LevelTitle level, bool mirrored)
        {
            if (!mirrored)
            {
                normalLevelLookups[(int)level] = new StartAndEndTime();
                orderedIndicators.Add((int)level);
            }
            else
            {
                mirroredLevelLookups[(int)level] = new StartAndEndTime();
                orderedIndicators.Add((int)level + 1000);
            }
        }
    }
}
