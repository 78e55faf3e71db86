/*
 * Snapshot node recording whether the hub's fake tree is enabled, stamped with BacktrackNow and
 * linked through Next; Equals compares that one flag with the live hub.
 */
namespace TheBridge.Clock
{
    using TheBridge.Levels.Hub;

    internal class HubBacktrackState
    {
        public bool EnableFakeTree;
        public HubBacktrackState Next;
        public long TimeStamp;

        public void Reset(bool enableFakeTree)
        {
            TimeStamp = GameClock.BacktrackNow;
            EnableFakeTree = enableFakeTree;
        }

        public bool Equals(HubWorld hub)
        {
            return this.EnableFakeTree == hub.enableFakeTree;
        }
    }
}
