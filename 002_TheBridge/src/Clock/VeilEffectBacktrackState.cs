/*
 * Snapshot node holding a NegativeRegionEffect's AllFactor at GameClock.BacktrackNow; Equals uses
 * exact float equality, so any change at all counts.
 */
namespace TheBridge.Clock
{
    using TheBridge.Effects;

    internal class VeilEffectBacktrackState
    {
        public float AllEffectFactor;
        public VeilEffectBacktrackState Next;
        public long TimeStamp;

        public void Reset(float allFactor)
        {
            this.TimeStamp = GameClock.BacktrackNow;
            this.AllEffectFactor = allFactor;
        }

        public bool Equals(NegativeRegionEffect other)
        {
            return (other.AllFactor == this.AllEffectFactor);
        }
    }
}
