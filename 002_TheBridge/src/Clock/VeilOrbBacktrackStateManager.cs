/*
 * Rolls a VeilOrbTransitioner back in time. Push snapshots the orb onto the States stack, newest
 * first, whenever the orb has moved beyond the tolerances in VeilOrbBacktrackState.Equals relative
 * to the newest snapshot. It reuses nodes from a Trash free list seeded with 500. PopAndSet
 * returns nodes stamped after GameClock.BacktrackNow to Trash and copies the surviving snapshot
 * onto the orb, while Clear drops the whole history into Trash. Nodes only move between the stack
 * and the pool.
 */
namespace TheBridge.Clock
{
    using TheBridge.LevelObjects.Gravity;
    using System;


    internal class VeilOrbBacktrackStateManager : IBacktrackStateManager
    {
        public VeilOrbBacktrackState States;
        public VeilOrbBacktrackState Trash;
        public VeilOrbTransitioner orb;

        public VeilOrbBacktrackStateManager(VeilOrbTransitioner orb)
        {
            this.orb = orb;
            // Seeds 500 spare nodes, the largest pool in these managers; once they are used up,
            // Push allocates new ones.
            for (int k = 0; k < 500; k++)
            {
                var s = new VeilOrbBacktrackState();
                s.Next = this.Trash;
                this.Trash = s;
            }
        }

        public void Clear()
        {
            while (this.States != null)
            {
                // Moves the top history node onto the head of the free list until the history is
                // empty.
                var state = this.Trash;
                this.Trash = this.States;
                this.States = this.States.Next;
                this.Trash.Next = state;
            }
        }

        public void Push()
        {
            // Small motion between pushes is folded into the previous node: if nothing else
            // changes, a position moving 1 unit per push on X is recorded every second push, when
            // the gap reaches 2.
            if ((this.States == null) || !this.States.Equals(this.orb))
            {
                VeilOrbBacktrackState newElem = null;
                if (this.Trash != null)
                {
                    newElem = this.Trash;
                    this.Trash = this.Trash.Next;
                    newElem.Next = null;
                }
                else newElem = new VeilOrbBacktrackState();

                // Stores the exact live values, so the tolerances in later Equals calls are
                // measured from this point.
                newElem.Reset(this.orb.state.Position, this.orb.velocity, this.orb.acceloration, this.orb.state.Rotation,
                    this.orb.state.Frame, this.orb.CurrentTarget, this.orb.previousTarget, this.orb.isActive, this.orb.DistanceToTargetWhenActivated, this.orb.isDead);
                var ref2 = this.States;
                this.States = newElem;
                this.States.Next = ref2;
            }
        }

        /// <summary>
        /// Pops snapshots newer than BacktrackNow and writes every recorded field back to the orb.
        /// The top entry is kept if it is not newer, and the last popped node is used if the stack
        /// emptied.
        /// </summary>
        public void PopAndSet()
        {
            bool changed = false;
            VeilOrbBacktrackState trashElements = null;
            // With nodes stamped 50, 35 and 20 and BacktrackNow at 40, only the 50 node is popped
            // and the 35 node is applied.
            while ((this.States != null) && (this.States.TimeStamp > GameClock.BacktrackNow))
            {
                changed = true;
                trashElements = this.States;
                this.States = this.States.Next;
                trashElements.Next = this.Trash;
                this.Trash = trashElements;
            }
            if ((this.States != null) && (this.States.TimeStamp <= GameClock.BacktrackNow))
            {
                changed = true;
                trashElements = this.States;
            }
            if (changed)
            {
                // Because snapshots skip small changes, the restored values can differ from the
                // orb's real values at BacktrackNow by up to the Equals tolerances, such as just
                // under 2 units per position axis.
                this.orb.velocity = trashElements.Velocity;
                this.orb.acceloration = trashElements.Acceloration;
                this.orb.state.Rotation = trashElements.Rotation;
                this.orb.CurrentTarget = trashElements.CurrentTarget;
                this.orb.isActive = trashElements.IsActive;
                this.orb.isDead = trashElements.IsDead;
                this.orb.previousTarget = trashElements.PreviousTarget;
                this.orb.state.Position = trashElements.Position;
                this.orb.state.Frame = trashElements.Frame;
                this.orb.DistanceToTargetWhenActivated = trashElements.DistanceToTargetWhenActivated;
            }
        }
    }
}
