/*
 * Records an animation's frame index, finished cycles and started flag whenever they change during
 * play, and restores them while time is rewound. The snapshots form a singly linked stack, newest
 * first. Its nodes move to and from the Trash free list, so steady play reuses nodes instead of
 * allocating. Push and PopAndSet both read GameClock.BacktrackNow as the current time.
 */
using TheBridge.Rendering;

namespace TheBridge.Clock
{
    /// <summary>
    /// One snapshot of an animation's frame, finished cycles and started flag.
    /// </summary>
    class AnimationBacktrackState
    {
        public int CurrentCycles;
        public int CurrentIndex;
        public AnimationBacktrackState Next;
        public bool Start;
        public long TimeStamp;

        public bool Equals(Animation animation)
        {
            return CurrentIndex == animation.CurrentIndex && CurrentCycles == animation.currentCycles && Start == animation.start;
        }
    }

    /// <summary>
    /// History of an animation, so a rewind plays its frames backwards.
    /// </summary>
    class AnimationBacktrackStateManager : IBacktrackStateManager
    {
        /// <summary>
        /// The newest snapshot is first. Because Push adds one only on change, each snapshot marks
        /// the time its values began.
        /// </summary>
        public AnimationBacktrackState States;
        public AnimationBacktrackState Trash;
        private readonly Animation animation;

        public AnimationBacktrackStateManager(Animation animation)
        {
            this.animation = animation;
            // Fifty nodes are pooled ahead of time; Push allocates more once they run out.
            for (int i = 0; i < 50; i++)
            {
                AnimationBacktrackState s = new AnimationBacktrackState();
                s.Next = Trash;
                Trash = s;
            }
        }

        public void Clear()
        {
            // Every recorded snapshot moves onto Trash, so the nodes are kept for reuse.
            while (States != null)
            {
                AnimationBacktrackState s = Trash;
                Trash = States;
                States = States.Next;
                Trash.Next = s;
            }
        }

        public void Push()
        {
            if (States == null || !States.Equals(animation))
            {
                AnimationBacktrackState s = Trash ?? new AnimationBacktrackState();
                if (Trash != null) Trash = Trash.Next;
                s.TimeStamp = GameClock.BacktrackNow;
                s.CurrentIndex = animation.CurrentIndex;
                s.CurrentCycles = animation.currentCycles;
                s.Start = animation.start;
                s.Next = States;
                States = s;
            }
        }

        public void PopAndSet()
        {
            AnimationBacktrackState toSet = null;
            // Take snapshots at 30, 20 and 10. At BacktrackNow 25, the 30 goes to Trash and 20 is
            // applied. At BacktrackNow 5 all three are dropped, and the last one dropped, 10,
            // still applies its values from Trash.
            while (States != null && States.TimeStamp > GameClock.BacktrackNow)
            {
                toSet = States;
                States = States.Next;
                toSet.Next = Trash;
                Trash = toSet;
            }
            if (States != null && States.TimeStamp <= GameClock.BacktrackNow)
                toSet = States;
            if (toSet != null)
            {
                animation.CurrentIndex = toSet.CurrentIndex;
                animation.currentCycles = toSet.CurrentCycles;
                animation.start = toSet.Start;
            }
        }
    }
}
