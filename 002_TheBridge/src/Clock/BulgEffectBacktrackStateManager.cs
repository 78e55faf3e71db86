/*
 * Saves a bulge effect's strength, start time and position each time any of them changes, and puts
 * them back while time runs backwards. The snapshots sit in a newest-first linked stack. Clear and
 * PopAndSet hand spent nodes to the Trash free list, and Push takes from it, allocating only once
 * the hundred pooled nodes run out.
 */
using Microsoft.Xna.Framework;
using TheBridge.Effects;

namespace TheBridge.Clock
{
    /// <summary>
    /// One bulge snapshot: strength, start time and position.
    /// </summary>
    class BulgEffectBacktrackState
    {
        public float Factor;
        public BulgEffectBacktrackState Next;
        public Vector2 Position;
        public long StartTime;
        public long TimeStamp;

        public bool Equals(BulgEffect effect)
        {
            // The float and the vector are compared exactly, so any change in Factor, however
            // small, adds a snapshot.
            return Factor == effect.Factor && StartTime == effect.startTime && Position == effect.position;
        }
    }

    /// <summary>
    /// History of a bulge effect, on the pattern of VeilEffectBacktrackStateManager.
    /// </summary>
    class BulgEffectBacktrackStateManager : IBacktrackStateManager
    {
        public BulgEffectBacktrackState States;
        public BulgEffectBacktrackState Trash;
        private readonly BulgEffect effect;

        public BulgEffectBacktrackStateManager(BulgEffect effect)
        {
            this.effect = effect;
            // A hundred nodes are pooled up front.
            for (int i = 0; i < 100; i++)
            {
                BulgEffectBacktrackState s = new BulgEffectBacktrackState();
                s.Next = Trash;
                Trash = s;
            }
        }

        public void Clear()
        {
            while (States != null)
            {
                BulgEffectBacktrackState s = Trash;
                Trash = States;
                States = States.Next;
                Trash.Next = s;
            }
        }

        public void Push()
        {
            if (States == null || !States.Equals(effect))
            {
                BulgEffectBacktrackState s = Trash ?? new BulgEffectBacktrackState();
                if (Trash != null) Trash = Trash.Next;
                s.TimeStamp = GameClock.BacktrackNow;
                s.Factor = effect.Factor;
                s.StartTime = effect.startTime;
                s.Position = effect.position;
                s.Next = States;
                States = s;
            }
        }

        public void PopAndSet()
        {
            BulgEffectBacktrackState toSet = null;
            while (States != null && States.TimeStamp > GameClock.BacktrackNow)
            {
                toSet = States;
                States = States.Next;
                toSet.Next = Trash;
                Trash = toSet;
            }
            // A snapshot stamped exactly at BacktrackNow counts as current and stays on the stack.
            if (States != null && States.TimeStamp <= GameClock.BacktrackNow)
                toSet = States;
            // If no snapshot was ever recorded, the effect keeps its values.
            if (toSet != null)
            {
                effect.Factor = toSet.Factor;
                effect.startTime = toSet.StartTime;
                effect.position = toSet.Position;
            }
        }
    }
}
