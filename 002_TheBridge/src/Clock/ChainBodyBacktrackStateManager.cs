using TheBridge.LevelObjects.PhysicalObjects;

namespace TheBridge.Clock
{
    /// <summary>
    /// Motion history of one chain link. ChainLink is a struct held in the chain's array, so the
    /// manager keeps the chain and the link's index and writes back through the array.
    /// </summary>
    class ChainBodyBacktrackStateManager : IBacktrackStateManager
    {
        public GenericDBCommonState States;
        public GenericDBCommonState Trash;
        private readonly Chain chain;
        private readonly int linkIndex;

        public ChainBodyBacktrackStateManager(Chain chain, int linkIndex)
        {
            this.chain = chain;
            this.linkIndex = linkIndex;
            for (int i = 0; i < 100; i++)
            {
                GenericDBCommonState s = new GenericDBCommonState();
                s.Next = Trash;
                Trash = s;
            }
        }

        public void Clear()
        {
            while (States != null)
            {
                GenericDBCommonState s = Trash;
                Trash = States;
                States = States.Next;
                Trash.Next = s;
            }
        }

        public void Push()
        {
            FarseerPhysics.Dynamics.Body body = chain.links[linkIndex].Body;
            if (States == null || !States.Equals(body))
            {
                GenericDBCommonState s = Trash ?? new GenericDBCommonState();
                if (Trash != null) Trash = Trash.Next;
                s.Reset(body.Position, body.Rotation, body.LinearVelocity, body.AngularVelocity);
                s.Next = States;
                States = s;
            }
        }

        /// <summary>
        /// Drops the states newer than BacktrackNow and applies the newest remaining one, or the
        /// last one dropped if none remains; then the link's bend angle restarts from the new pose.
        /// </summary>
        public void PopAndSet()
        {
            GenericDBCommonState toSet = null;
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
                FarseerPhysics.Dynamics.Body body = chain.links[linkIndex].Body;
                body.Position = toSet.Position;
                body.Rotation = toSet.Rotation;
                body.LinearVelocity = toSet.LinearVelocity;
                body.AngularVelocity = toSet.AngularVelocity;
                chain.links[linkIndex].ResetPreviousAngleAfterBacktrack();
            }
        }
    }
}
