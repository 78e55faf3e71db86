/*
 * Rolls the hub's fake-tree flag back in time. Each Push records the flag at
 * GameClock.BacktrackNow only when it differs from the newest record, so the stack in States holds
 * one node per change, newest first. PopAndSet removes records newer than BacktrackNow and applies
 * the one that survives, while Clear empties the history. Nodes move between States and the Trash
 * free list, which starts with 10.
 */
namespace TheBridge.Clock
{
    using TheBridge.Levels.Hub;
    using System;

    internal class HubBacktrackStateManager : IBacktrackStateManager
    {
        public HubBacktrackState States;
        public HubBacktrackState Trash;
        public HubWorld hub;

        public HubBacktrackStateManager(HubWorld hub)
        {
            this.hub = hub;
            for (int k = 0; k < 10; k++)
            {
                var s = new HubBacktrackState();
                s.Next = this.Trash;
                this.Trash = s;
            }
        }

        public void Clear()
        {
            while (this.States != null)
            {
                // Returns each history node to the pool by relinking it at the head of Trash.
                var state = this.Trash;
                this.Trash = this.States;
                this.States = this.States.Next;
                this.Trash.Next = state;
            }
        }

        public void Push()
        {
            // A flag that goes on, off, on gives three nodes, while repeated pushes with no change
            // add none.
            if ((this.States == null) || !this.States.Equals(this.hub))
            {
                HubBacktrackState newElem = null;
                if (this.Trash != null)
                {
                    newElem = this.Trash;
                    this.Trash = this.Trash.Next;
                    newElem.Next = null;
                }
                else newElem = new HubBacktrackState();

                newElem.Reset(this.hub.enableFakeTree);
                var ref2 = this.States;
                this.States = newElem;
                this.States.Next = ref2;
            }
        }

        /// <summary>
        /// Pops snapshots newer than BacktrackNow onto the free list, then applies the newest
        /// remaining one, or the last popped node if the stack emptied.
        /// </summary>
        public void PopAndSet()
        {
            bool changed = false;
            HubBacktrackState trashElements = null;
            // With nodes stamped 40 (flag off) and 15 (flag on) and BacktrackNow at 20, the 40
            // node is popped and the flag becomes on.
            while ((this.States != null) && (this.States.TimeStamp > GameClock.BacktrackNow))
            {
                changed = true;
                trashElements = this.States;
                this.States = this.States.Next;
                trashElements.Next = this.Trash;
                this.Trash = trashElements;
            }
            // The surviving node is applied even when nothing was popped, so the flag is set again
            // on each call while any history remains.
            if ((this.States != null) && (this.States.TimeStamp <= GameClock.BacktrackNow))
            {
                changed = true;
                trashElements = this.States;
            }
            if (changed)
            {
                this.hub.enableFakeTree = trashElements.EnableFakeTree;
            }
        }
    }
}
