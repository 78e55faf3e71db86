namespace TheBridge.Awards
{
    /// <summary>
    /// Award k (from 1) is AwardManager.Awards[k - 1]; 0 is no award. The save keeps awards in
    /// this order, so new awards go last.
    /// </summary>
    internal enum AwardType
    {
        None = 0,
        ChapterI,
        ChapterII,
        ChapterIII,
        ChapterIV,
        MirroredChapterI,
        MirroredChapterII,
        MirroredChapterIII,
        MirroredChapterIV,
        BridgeWalker,
        Visionary,
        SecretPortrait
    }
}
