namespace TheBridge.Awards
{
    /// <summary>
    /// One entry of AwardManager.Awards. Winning is idempotent: a save read wins every award it
    /// holds again.
    /// </summary>
    internal class Award
    {
        public bool hasWonAward;

        public void WinAward()
        {
            hasWonAward = true;
        }
    }
}
