/*
 * Keeps a time-stamped history of an apple's DrawMe and IsKilled flags and writes them back during
 * a rewind. Push adds a snapshot only when the flags differ from the newest one. It takes the node
 * from the Trash free list, which the constructor fills with twenty, or allocates one when the
 * list is empty. PopAndSet returns snapshots newer than GameClock.BacktrackNow to Trash and
 * applies the newest that remains.
 */
using TheBridge.LevelObjects.SceneryObjects;

namespace TheBridge.Clock
{
    /// <summary>
    /// One snapshot of an apple's own flags; its motion is kept by its GenericDBBacktrackStateManager.
    /// </summary>
    class AppleBacktrackState
    {
        public bool DrawMe;
        public bool IsKilled;
        public AppleBacktrackState Next;
        public long TimeStamp;

        public bool Equals(Apple apple)
        {
            return DrawMe == apple.DrawMe && IsKilled == apple.IsKilled;
        }
    }

    /// <summary>
    /// History of whether an apple is killed and drawn.
    /// </summary>
    class AppleBacktrackStateManager : IBacktrackStateManager
    {
        /// <summary>
        /// Singly linked, newest first. The flags in a snapshot held from its TimeStamp until the
        /// next newer one.
        /// </summary>
        public AppleBacktrackState States;
        public AppleBacktrackState Trash;
        private readonly Apple apple;

        public AppleBacktrackStateManager(Apple apple)
        {
            this.apple = apple;
            for (int i = 0; i < 20; i++)
            {
                AppleBacktrackState s = new AppleBacktrackState();
                s.Next = Trash;
                Trash = s;
            }
        }

        /// <summary>
        /// Only unlinks the history and the pool, as GenericDBBacktrackStateManager.SoftMemoryReset
        /// does; Push then allocates new snapshots.
        /// </summary>
        public void SoftMemoryReset()
        {
            States = null;
            Trash = null;
        }

        public void Clear()
        {
            // Clear keeps the nodes by moving them to Trash, whereas SoftMemoryReset lets them go.
            while (States != null)
            {
                AppleBacktrackState s = Trash;
                Trash = States;
                States = States.Next;
                Trash.Next = s;
            }
        }

        public void Push()
        {
            if (States == null || !States.Equals(apple))
            {
                AppleBacktrackState s = Trash ?? new AppleBacktrackState();
                if (Trash != null) Trash = Trash.Next;
                s.TimeStamp = GameClock.BacktrackNow;
                s.DrawMe = apple.DrawMe;
                s.IsKilled = apple.IsKilled;
                s.Next = States;
                States = s;
            }
        }

        public void PopAndSet()
        {
            AppleBacktrackState toSet = null;
            while (States != null && States.TimeStamp > GameClock.BacktrackNow)
            {
                toSet = States;
                States = States.Next;
                toSet.Next = Trash;
                Trash = toSet;
            }
            // If every snapshot was newer, the oldest one dropped is applied, so a rewind past the
            // first record still restores the earliest known flags. With no snapshots at all,
            // nothing changes.
            if (States != null && States.TimeStamp <= GameClock.BacktrackNow)
                toSet = States;
            if (toSet != null)
            {
                apple.DrawMe = toSet.DrawMe;
                apple.IsKilled = toSet.IsKilled;
            }
        }
    }
}
