/*
 * Records the minute hand's Farseer body in two separate time-stamped stacks. One holds position,
 * rotation and velocities in GenericDBCommonState nodes; the other holds force and torque in
 * BrokenClockHandUncommonState nodes. Push checks each stack against the body on its own and adds
 * a node only to the stack whose values changed, so a steady force doesn't copy the motion, nor
 * steady motion the force. Each stack draws nodes from its own free list, stocked with a hundred
 * at the start. PopAndSet rolls both back to GameClock.BacktrackNow before writing to the body.
 */
using FarseerPhysics.Dynamics;

namespace TheBridge.Clock
{
    /// <summary>
    /// History of the broken clock's loose minute hand: its motion, and apart from it the force
    /// and torque, which change less often.
    /// </summary>
    class BrokenClockHandBacktrackStateManager : IBacktrackStateManager
    {
        public GenericDBCommonState CommonStates;
        public GenericDBCommonState CommonTrash;
        public BrokenClockHandUncommonState UncommonStates;
        public BrokenClockHandUncommonState UncommonTrash;
        /// <summary>
        /// The snapshots are written straight onto this body on rewind, so it has to be the body
        /// the physics world steps.
        /// </summary>
        private readonly Body body;

        public BrokenClockHandBacktrackStateManager(Body minuteHandBody)
        {
            body = minuteHandBody;
            // One hundred nodes of each kind are pooled, and either list allocates new ones when
            // it runs empty.
            for (int i = 0; i < 100; i++)
            {
                GenericDBCommonState c = new GenericDBCommonState();
                c.Next = CommonTrash;
                CommonTrash = c;
                BrokenClockHandUncommonState u = new BrokenClockHandUncommonState();
                u.Next = UncommonTrash;
                UncommonTrash = u;
            }
        }

        public void Clear()
        {
            // Each stack is emptied onto its own Trash list, and the two kinds of node are never
            // mixed.
            while (CommonStates != null)
            {
                GenericDBCommonState c = CommonTrash;
                CommonTrash = CommonStates;
                CommonStates = CommonStates.Next;
                CommonTrash.Next = c;
            }
            while (UncommonStates != null)
            {
                BrokenClockHandUncommonState u = UncommonTrash;
                UncommonTrash = UncommonStates;
                UncommonStates = UncommonStates.Next;
                UncommonTrash.Next = u;
            }
        }

        public void Push()
        {
            if (CommonStates == null || !CommonStates.Equals(body))
            {
                GenericDBCommonState c = CommonTrash ?? new GenericDBCommonState();
                if (CommonTrash != null) CommonTrash = CommonTrash.Next;
                // The motion values are copied from the body as they are at the moment of Push.
                c.Reset(body.Position, body.Rotation, body.LinearVelocity, body.AngularVelocity);
                c.Next = CommonStates;
                CommonStates = c;
            }
            if (UncommonStates == null || !UncommonStates.Equals(body))
            {
                BrokenClockHandUncommonState u = UncommonTrash ?? new BrokenClockHandUncommonState();
                if (UncommonTrash != null) UncommonTrash = UncommonTrash.Next;
                u.Reset(body.Force, body.Torque);
                u.Next = UncommonStates;
                UncommonStates = u;
            }
        }

        /// <summary>
        /// Same selection rule as the other managers: states newer than BacktrackNow are dropped,
        /// and the newest remaining one (or the last dropped) is applied.
        /// </summary>
        public void PopAndSet()
        {
            GenericDBCommonState c = null;
            while (CommonStates != null && CommonStates.TimeStamp > GameClock.BacktrackNow)
            {
                c = CommonStates;
                CommonStates = CommonStates.Next;
                c.Next = CommonTrash;
                CommonTrash = c;
            }
            if (CommonStates != null && CommonStates.TimeStamp <= GameClock.BacktrackNow)
                c = CommonStates;
            // The two stacks change at different times, so the applied motion and the applied
            // force can come from snapshots with different time stamps. Each is the one in effect
            // at BacktrackNow.
            BrokenClockHandUncommonState u = null;
            while (UncommonStates != null && UncommonStates.TimeStamp > GameClock.BacktrackNow)
            {
                u = UncommonStates;
                UncommonStates = UncommonStates.Next;
                u.Next = UncommonTrash;
                UncommonTrash = u;
            }
            if (UncommonStates != null && UncommonStates.TimeStamp <= GameClock.BacktrackNow)
                u = UncommonStates;
            // Each part is written only when its stack gave a snapshot, so an empty force history
            // leaves the body's force and torque as they are.
            if (c != null)
            {
                body.Position = c.Position;
                body.Rotation = c.Rotation;
                body.LinearVelocity = c.LinearVelocity;
                body.AngularVelocity = c.AngularVelocity;
            }
            if (u != null)
            {
                body.Force = u.Force;
                body.Torque = u.Torque;
            }
        }
    }
}
