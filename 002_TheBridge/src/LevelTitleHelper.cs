/*
 * Extension methods that sort LevelTitle values into hub worlds, chapter hallways and the numbered
 * levels of four worlds, each by comparing against a fixed list of enum members. The two combining
 * methods only OR together the narrower checks, so adding a title to one list changes every method
 * built on it. A title absent from every list makes all eight methods return false.
 */
using TheBridge.Levels.Enums;

namespace TheBridge
{
    static class LevelTitleHelper
    {
        /// <summary>
        /// True only for the five HubWorldConfiguration titles; the WorldNHub titles are not hub
        /// worlds here and are classed by IsHallway instead.
        /// </summary>
        public static bool IsHubWorld(this LevelTitle levelTitle)
        {
            switch (levelTitle)
            {
                case LevelTitle.HubWorldConfigurationIntro:
                case LevelTitle.HubWorldConfigurationAfterWorld1:
                case LevelTitle.HubWorldConfigurationAfterWorld2:
                case LevelTitle.HubWorldConfigurationAfterWorld3:
                case LevelTitle.HubWorldConfigurationAfterWorld4:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Covers the regular and done hallways of all four chapters plus TrialOverHallway.
        /// </summary>
        public static bool IsHallway(this LevelTitle levelTitle)
        {
            switch (levelTitle)
            {
                case LevelTitle.World1Hub:
                case LevelTitle.World2Hub:
                case LevelTitle.World3Hub:
                case LevelTitle.World4Hub:
                case LevelTitle.World1HubDone:
                case LevelTitle.World2HubDone:
                case LevelTitle.World3HubDone:
                case LevelTitle.World4HubDone:
                case LevelTitle.TrialOverHallway:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Union of the two checks: World3HubDone gives true through IsHallway, and
        /// HubWorldConfigurationAfterWorld3 gives true through IsHubWorld.
        /// </summary>
        public static bool IsHubOrHallway(this LevelTitle levelTitle)
        {
            return levelTitle.IsHallway() || levelTitle.IsHubWorld();
        }

        /// <summary>
        /// True for the 24 numbered levels, six per world; hallway and hub titles fall through all
        /// four checks and give false.
        /// </summary>
        public static bool IsNonHubLevel(this LevelTitle levelTitle)
        {
            return levelTitle.IsWorld1Level() ||
                   levelTitle.IsWorld2Level() ||
                   levelTitle.IsWorld3Level() ||
                   levelTitle.IsWorld4Level();
        }

        /// <summary>
        /// Matches Level1 to Level6 of world 1 by direct equality; the other three world checks
        /// follow the same pattern.
        /// </summary>
        public static bool IsWorld1Level(this LevelTitle levelTitle)
        {
            return levelTitle == LevelTitle.World1Level1 ||
                   levelTitle == LevelTitle.World1Level2 ||
                   levelTitle == LevelTitle.World1Level3 ||
                   levelTitle == LevelTitle.World1Level4 ||
                   levelTitle == LevelTitle.World1Level5 ||
                   levelTitle == LevelTitle.World1Level6;
        }

        /// <summary>
        /// Level2 is tested before Level1, which has no effect since the comparisons are joined by
        /// OR.
        /// </summary>
        public static bool IsWorld2Level(this LevelTitle levelTitle)
        {
            return levelTitle == LevelTitle.World2Level2 ||
                   levelTitle == LevelTitle.World2Level1 ||
                   levelTitle == LevelTitle.World2Level3 ||
                   levelTitle == LevelTitle.World2Level4 ||
                   levelTitle == LevelTitle.World2Level5 ||
                   levelTitle == LevelTitle.World2Level6;
        }

        public static bool IsWorld3Level(this LevelTitle levelTitle)
        {
            return levelTitle == LevelTitle.World3Level1 ||
                   levelTitle == LevelTitle.World3Level2 ||
                   levelTitle == LevelTitle.World3Level3 ||
                   levelTitle == LevelTitle.World3Level4 ||
                   levelTitle == LevelTitle.World3Level5 ||
                   levelTitle == LevelTitle.World3Level6;
        }

        public static bool IsWorld4Level(this LevelTitle levelTitle)
        {
            return levelTitle == LevelTitle.World4Level1 ||
                   levelTitle == LevelTitle.World4Level2 ||
                   levelTitle == LevelTitle.World4Level3 ||
                   levelTitle == LevelTitle.World4Level4 ||
                   levelTitle == LevelTitle.World4Level5 ||
                   levelTitle == LevelTitle.World4Level6;
        }
    }
}
