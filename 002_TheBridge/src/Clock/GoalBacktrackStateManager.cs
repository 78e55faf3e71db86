/*
 * Records and restores a goal lock's animation frame and open flag for time backtracking.
 * Snapshots live in a singly linked stack, States, newest first. Nodes are recycled through a free
 * list, Trash, which starts with 10 nodes, so Push allocates only once the pool runs out. Push
 * adds a node only when the lock differs from the newest snapshot. PopAndSet discards nodes
 * stamped after GameClock.BacktrackNow and writes the newest surviving one back to the lock.
 */
namespace TheBridge.Clock
{
    using TheBridge.LevelObjects.Mechanics;
    using TheBridge.GameElements;
    using Microsoft.Xna.Framework;
    using System;

    internal class GoalBacktrackStateManager : IBacktrackStateManager
    {
        public GoalBacktrackState States;
        public GoalBacktrackState Trash;
        public GoalLockAnimation goalLock;

        public GoalBacktrackStateManager(GoalLockAnimation goalLock)
        {
            this.goalLock = goalLock;
            // Pre-fills the free list; Push creates new nodes only after these 10 are in use.
            for (int k = 0; k < 10; k++)
            {
                var s = new GoalBacktrackState();
                s.Next = this.Trash;
                this.Trash = s;
            }
        }

        public void Clear()
        {
            while (this.States != null)
            {
                // Moves the top stack node to the head of Trash, keeping the old Trash chain
                // behind it, so Clear leaves States null and loses no node.
                var state = this.Trash;
                this.Trash = this.States;
                this.States = this.States.Next;
                this.Trash.Next = state;
            }
        }

        public void Push()
        {
            // Unchanged states are skipped, so one node can stand for a long stretch of time, and
            // its TimeStamp marks when that state began.
            if ((this.States == null) || !this.States.Equals(this.goalLock))
            {
                GoalBacktrackState newElem = null;
                if (this.Trash != null)
                {
                    newElem = this.Trash;
                    this.Trash = this.Trash.Next;
                    newElem.Next = null;
                }
                else newElem = new GoalBacktrackState();

                // Uses the same clamp as GoalBacktrackState.Equals, so the next Push compares like
                // with like.
                newElem.Reset((byte)MathHelper.Clamp((float)this.goalLock.currentLockAnimationFrame, 0, 12), this.goalLock.isOpen);
                var ref2 = this.States;
                this.States = newElem;
                this.States.Next = ref2;
            }
        }

        public void PopAndSet()
        {
            bool changed = false;
            GoalBacktrackState trashElements = null;
            // Newest-first order lets the loop stop at the first node stamped at or before
            // BacktrackNow: with stamps 30, 20, 10 and BacktrackNow 25, it pops 30 and keeps 20.
            while ((this.States != null) && (this.States.TimeStamp > GameClock.BacktrackNow))
            {
                changed = true;
                trashElements = this.States;
                this.States = this.States.Next;
                trashElements.Next = this.Trash;
                this.Trash = trashElements;
            }
            // If the loop emptied the stack, this is skipped and the last node popped, now at the
            // head of Trash, is applied; with no nodes at all, changed stays false and the lock is
            // left alone.
            if ((this.States != null) && (this.States.TimeStamp <= GameClock.BacktrackNow))
            {
                changed = true;
                trashElements = this.States;
            }
            if (changed)
            {
                this.goalLock.currentLockAnimationFrame = trashElements.LockFrame;
                this.goalLock.isOpen = trashElements.IsOpen;
                // The snapshot holds no timer, so the next frame change is set to the current
                // clock time after the restore.
                this.goalLock.nextLockAnimationFrameChange = GameClock.Now;
            }
        }
    }
}
