namespace TheBridge.Levels.Enums
{
    /// <summary>
    /// Every level, hub configuration and hallway. Null (0) means no level; progress is kept in
    /// arrays of 40 and mirrored titles are saved as value + 1000, so every title stays below 40.
    /// </summary>
    internal enum LevelTitle
    {
        Null = 0,
        HubWorldConfigurationIntro,
        HubWorldConfigurationAfterWorld1,
        HubWorldConfigurationAfterWorld2,
        HubWorldConfigurationAfterWorld3,
        HubWorldConfigurationAfterWorld4,
        World1Hub,
        World1Level1,
        World1Level2,
        World1Level3,
        World1Level4,
        World1Level5,
        World1Level6,
        World1HubDone,
        World2Hub,
        World2Level1,
        World2Level2,
        World2Level3,
        World2Level4,
        World2Level5,
        World2Level6,
        World2HubDone,
        World3Hub,
        World3Level1,
        World3Level2,
        World3Level3,
        World3Level4,
        World3Level5,
        World3Level6,
        World3HubDone,
        World4Hub,
        World4Level1,
        World4Level2,
        World4Level3,
        World4Level4,
        World4Level5,
        World4Level6,
        World4HubDone,
        TrialOverHallway,
        StartScreen
    }
}
