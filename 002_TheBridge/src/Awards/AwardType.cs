namespace TheBridge.Awards
{
    /// <summary>
    /// Award k (from 1) is AwardManager.Awards[k - 1]; 0 is no award.
    /// </summary>
    internal enum AwardType
    {
        None = 0
    }
}
