/*
 * Tracks the AllFactor of one NegativeRegionEffect over time so that backtracking can restore it.
 * Push stores the factor in a newest-first stack whenever it differs from the last stored value.
 * It takes nodes from a free list of 100 built in the constructor and allocates only when that
 * list runs dry. PopAndSet moves nodes stamped after GameClock.BacktrackNow back to the free list
 * and applies the newest remaining factor, while Clear returns the whole stack to the pool.
 */
namespace TheBridge.Clock
{
    using TheBridge.Effects;
    using System;

    internal class VeilEffectBacktrackStateManager : IBacktrackStateManager
    {
        public NegativeRegionEffect Effect;
        public VeilEffectBacktrackState States;
        public VeilEffectBacktrackState Trash;

        public VeilEffectBacktrackStateManager(NegativeRegionEffect effect)
        {
            this.Effect = effect;
            // Fills Trash with 100 reusable nodes before any Push.
            for (int k = 0; k < 100; k++)
            {
                var s = new VeilEffectBacktrackState();
                s.Next = this.Trash;
                this.Trash = s;
            }
        }

        public void Clear()
        {
            while (this.States != null)
            {
                // Each pass moves the top history node to the front of Trash, ending with States
                // null.
                var state = this.Trash;
                this.Trash = this.States;
                this.States = this.States.Next;
                this.Trash.Next = state;
            }
        }

        public void Push()
        {
            // Because the comparison is exact, a factor that keeps moving is recorded on every
            // Push.
            if ((this.States == null) || !this.States.Equals(this.Effect))
            {
                VeilEffectBacktrackState newElem = null;
                if (this.Trash != null)
                {
                    newElem = this.Trash;
                    this.Trash = this.Trash.Next;
                    newElem.Next = null;
                }
                else newElem = new VeilEffectBacktrackState();

                newElem.Reset(this.Effect.AllFactor);
                var ref2 = this.States;
                this.States = newElem;
                this.States.Next = ref2;
            }
        }

        public void PopAndSet()
        {
            bool changed = false;
            VeilEffectBacktrackState trashElements = null;
            // Pops in newest-first order and stops at the first node stamped at or before
            // BacktrackNow.
            while (((this.States != null) && (this.States.TimeStamp > GameClock.BacktrackNow)))
            {
                changed = true;
                trashElements = this.States;
                this.States = this.States.Next;
                trashElements.Next = this.Trash;
                this.Trash = trashElements;
            }
            // If all nodes were popped, the last one popped, the oldest, supplies the value; if
            // the stack was empty to begin with, changed stays false and AllFactor is left
            // unchanged.
            if (((this.States != null) && (this.States.TimeStamp <= GameClock.BacktrackNow)))
            {
                changed = true;
                trashElements = this.States;
            }
            if (changed)
            {
                this.Effect.AllFactor = trashElements.AllEffectFactor;
            }
        }
    }
}
