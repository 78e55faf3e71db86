/*
 * Keeps a time-stamped history of a gravity plane controller's on state and effect factor so that
 * backtracking can roll it back. The history is a newest-first linked stack in States. Spent nodes
 * go to Trash, a free list filled with 50 nodes up front and drawn from before any allocation.
 * Push compares the controller with the newest entry through
 * GravityControllerBacktrackState.Equals and records a node only when the controller has changed
 * beyond that tolerance. PopAndSet rolls back to GameClock.BacktrackNow, and Clear returns every
 * recorded node to the pool.
 */
namespace TheBridge.Clock
{
    using TheBridge.LevelObjects.Gravity;
    using System;

    internal class GravityControllerBacktrackStateManager : IBacktrackStateManager
    {
        public GravityPlaneController Controller;
        public GravityControllerBacktrackState States;
        public GravityControllerBacktrackState Trash;

        public GravityControllerBacktrackStateManager(GravityPlaneController controller)
        {
            Controller = controller;
            // These are 50 spare nodes; when they run out, Push creates new ones, and nodes
            // returned by PopAndSet or Clear are reused.
            for (int k = 0; k < 50; k++)
            {
                GravityControllerBacktrackState s = new GravityControllerBacktrackState();
                s.Next = Trash;
                Trash = s;
            }
        }

        public void Clear()
        {
            while (States != null)
            {
                // Moves nodes one at a time from the stack to the head of Trash, so the pool
                // regains every node that Push took.
                GravityControllerBacktrackState state = Trash;
                Trash = States;
                States = States.Next;
                Trash.Next = state;
            }
        }

        public void Push()
        {
            // With the 0.01 tolerance, a factor drifting by 0.004 per push is recorded only once
            // it is 0.01 or more away from the newest snapshot, here on the third push (a
            // difference of 0.012).
            if ((States == null) || !States.Equals(Controller))
            {
                GravityControllerBacktrackState elemToAdd = null;
                if (Trash != null)
                {
                    elemToAdd = Trash;
                    Trash = Trash.Next;
                    elemToAdd.Next = null;
                }
                else
                    elemToAdd = new GravityControllerBacktrackState();

                elemToAdd.Reset(Controller.IsOn, Controller.effect.Factor);
                GravityControllerBacktrackState ref2 = States;
                States = elemToAdd;
                States.Next = ref2;
            }
        }

        /// <summary>
        /// Drops snapshots newer than BacktrackNow and restores IsOn and the factor from the newest
        /// remaining one. If the history emptied, the last dropped one is used.
        /// </summary>
        public void PopAndSet()
        {
            bool changed = false;
            GravityControllerBacktrackState trashElements = null;
            // The stack is newest first, so popping stops at the first node not newer than
            // BacktrackNow, and all older nodes stay.
            while ((States != null) && (States.TimeStamp > GameClock.BacktrackNow))
            {
                changed = true;
                trashElements = States;
                States = States.Next;
                trashElements.Next = Trash;
                Trash = trashElements;
            }
            // An empty stack with nothing popped leaves the controller untouched.
            if ((States != null) && (States.TimeStamp <= GameClock.BacktrackNow))
            {
                changed = true;
                trashElements = States;
            }
            if (changed)
            {
                // The factor is written directly, since the snapshot holds no transition data.
                Controller.IsOn = trashElements.IsOn;
                Controller.effect.Factor = trashElements.EffectFactor;
            }
        }
    }
}
