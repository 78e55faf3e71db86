namespace TheBridge.Levels.LevelActionDelegates
{
    /// <summary>
    /// What a level switch does while it is active and while it is not.
    /// </summary>
    internal interface ILevelActionDelegate
    {
        void DoWhenActive();
        void DoWhenNotActive();
    }
}
