using TheBridge.LevelObjects.SceneryObjects;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace TheBridge.Clock
{
    /// <summary>
    /// Keeps a newest-first stack of clock snapshots in States and recycles popped nodes through
    /// the Trash free list, so rewinding does not allocate every frame.
    /// </summary>
    internal class ClockBackgroundBacktrackStateManager : IBacktrackStateManager
    {
        public ClockBackgroundBacktrackState States;
        public ClockBackgroundBacktrackState Trash;
        public ClockBackground clockBackground;

        public ClockBackgroundBacktrackStateManager(ClockBackground clockBackground)
        {
            this.clockBackground = clockBackground;
        }

        /// <summary>
        /// Moves every snapshot onto Trash one node at a time. States ends null and no node is
        /// lost, so later pushes can reuse all of them.
        /// </summary>
        public void Clear()
        {
            while (States != null)
            {
                ClockBackgroundBacktrackState swap = Trash;
                Trash = States;
                States = States.Next;
                Trash.Next = swap;
            }
        }

        /// <summary>
        /// Records a snapshot only when the clock differs from the newest one. With duplicates
        /// skipped, a run of identical frames keeps a single node stamped with its first frame.
        /// </summary>
        public void Push()
        {
            if (States == null || !States.Equals(clockBackground))
            {
                ClockBackgroundBacktrackState backgroundBacktrackState = null;
                // A node taken from Trash is detached before reuse so it cannot still link into
                // the free list.
                if (Trash != null)
                {
                    backgroundBacktrackState = Trash;
                    Trash = Trash.Next;
                    backgroundBacktrackState.Next = null;
                }
                else backgroundBacktrackState = new ClockBackgroundBacktrackState();

                backgroundBacktrackState.Reset(clockBackground.clockTicksRemaining, clockBackground.nextClockTick);
                
                // The new node goes on the head, which keeps States ordered newest first by
                // TimeStamp.
                ClockBackgroundBacktrackState swap = States;
                States = backgroundBacktrackState;
                States.Next = swap;
            }
        }

        /// <summary>
        /// Drops every snapshot stamped after the rewound time, then restores the newest that
        /// remains. Nothing is applied when no snapshot qualifies.
        /// </summary>
        public void PopAndSet()
        {
            bool hasStateToRestore = false;
            ClockBackgroundBacktrackState backgroundBacktrackState = null;

            // Snapshots from the undone future are returned to Trash. The last one dropped is kept
            // in backtrackState, and hasStateToRestore says a restore is due.
            while (States != null && States.TimeStamp > GameClock.BacktrackNow)
            {
                hasStateToRestore = true;
                backgroundBacktrackState = States;
                States = States.Next;
                backgroundBacktrackState.Next = Trash;
                Trash = backgroundBacktrackState;
            }

            // A remaining snapshot stamped at or before BacktrackNow is picked here, in place of
            // any dropped one. With an empty list after dropping, that dropped node, now on Trash,
            // still holds valid values and is applied.
            if (States != null && States.TimeStamp <= GameClock.BacktrackNow)
            {
                hasStateToRestore = true;
                backgroundBacktrackState = States;
            }

            if (hasStateToRestore)
            {
                clockBackground.clockTicksRemaining = backgroundBacktrackState.ClockTicksRemaining;
                clockBackground.nextClockTick = backgroundBacktrackState.NextClockTick;
            }
        }
    }
}
