/*
 * Snapshot node holding a gravity plane controller's on flag and effect factor, with its
 * BacktrackNow time stamp, chained through Next.
 */
namespace TheBridge.Clock
{
    using TheBridge.LevelObjects.Gravity;
    using System;

    internal class GravityControllerBacktrackState
    {
        public float EffectFactor;
        public bool IsOn;
        public GravityControllerBacktrackState Next;
        public long TimeStamp;

        public void Reset(bool isOn, float effectFactor)
        {
            TimeStamp = GameClock.BacktrackNow;
            IsOn = isOn;
            EffectFactor = effectFactor;
        }

        public bool Equals(GravityPlaneController Controller)
        {
            // Factors within 0.01 count as equal, except that a live factor of exactly 0 matches
            // only a stored 0: a stored 0.005 against a live 0 differs, so reaching zero always
            // gets its own snapshot.
            return (IsOn == Controller.IsOn) && (Math.Abs((float)(EffectFactor - Controller.effect.Factor)) < 0.01f) && ((Controller.effect.Factor != 0f) || (EffectFactor == 0f));
        }
    }
}
