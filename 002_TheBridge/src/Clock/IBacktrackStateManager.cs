namespace TheBridge.Clock
{
    /// <summary>
    /// The rewind history of one object: Push records its state each step, PopAndSet steps back
    /// one state while rewinding, and Clear forgets the history.
    /// </summary>
    internal interface IBacktrackStateManager
    {
        void Clear();
        void Push();
        void PopAndSet();
    }
}
