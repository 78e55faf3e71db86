/*
 * Records the motion and state of one DynamicBody over game time so it can be rewound. Push
 * snapshots the body into two newest-first linked stacks: one for motion and one for rarely
 * changing fields. It adds to a stack only when that stack's head no longer matches the body.
 * PopAndSet walks both stacks back to GameClock.BacktrackNow and writes the chosen records onto
 * the body. Records are recycled through per-stack free lists (the Trash fields), which are filled
 * up front, fed by PopAndSet, Clear and CheckPurge, and drained by Push.
 */
using System;
using Microsoft.Xna.Framework;
using TheBridge.LevelObjects.PhysicalObjects;

namespace TheBridge.Clock
{
    class GenericDBBacktrackStateManager : IBacktrackStateManager
    {
        /// <summary>
        /// Live record counts for the two stacks. Push raises them, PopAndSet and CheckPurge lower
        /// them, and CheckPurge compares them against its 65000 threshold.
        /// </summary>
        public int CommonStatesCount = 0;
        public int UncommonStatesCount = 0;
        /// <summary>
        /// Each stack head points at the newest record, and each Next points to an older one. The
        /// Trash heads are free lists of reusable records whose contents are stale until Reset
        /// overwrites them.
        /// </summary>
        public GenericDBCommonState CommonStates = null;
        public GenericDBCommonState CommonTrash = null;
        public GenericDBUncommonState UncommonStates = null;
        public GenericDBUncommonState UncommonTrash = null;

        /// <summary>
        /// Push and PopAndSet dereference this, and the constructor leaves it null, so it must be
        /// assigned before either runs.
        /// </summary>
        public DynamicBody dynamicBody;

        public GenericDBBacktrackStateManager(int initialCount, int purgeLimit)
            : base()
        {
            // Both fields are set before TotalMemoryReset, which reads initialCount to size the
            // motion free list.
            this.initialCount = initialCount;
            this.purgeLimit = purgeLimit;
            this.TotalMemoryReset();
        }

        public void TotalMemoryReset()
        {
            // Dropping the lists first abandons any live records rather than recycling them. The
            // pools below are then built from scratch: initialCount motion records and a fixed 20
            // of the other kind. With an initialCount of 0 the motion pool starts empty and Push
            // allocates on demand.
            SoftMemoryReset();

            for (int i = 0; i < initialCount; i++)
            {
                GenericDBCommonState obj = new GenericDBCommonState();
                obj.Next = CommonTrash;
                CommonTrash = obj;
            }
            for (int i = 0; i < 20; i++)
            {
                GenericDBUncommonState obj = new GenericDBUncommonState();
                obj.Next = UncommonTrash;
                UncommonTrash = obj;
            }
        }

        public void SoftMemoryReset()
        {
            // Only the heads are unlinked. Records are not returned to any free list, so
            // afterwards Push allocates fresh objects until the pools are refilled.
            CommonStates = null;
            CommonTrash = null;
            UncommonStates = null;
            UncommonTrash = null;

            CommonStatesCount = 0;
            UncommonStatesCount = 0;
        }
        /// <summary>
        /// Discards everything.
        /// <para>Warning: is very slow. Do not call often.</para>
        /// </summary>
        public void Clear()
        {
            // Each live record is moved onto its free list one node at a time, so the cost grows
            // with stack length. Record contents are left as they are because Push overwrites them
            // through Reset.
            CommonStatesCount = 0;
            UncommonStatesCount = 0;
            while (CommonStates != null)
            {
                GenericDBCommonState obj = CommonTrash;
                CommonTrash = CommonStates;
                CommonStates = CommonStates.Next;
                CommonTrash.Next = obj;
            }
            while (UncommonStates != null)
            {
                GenericDBUncommonState obj = UncommonTrash;
                UncommonTrash = UncommonStates;
                UncommonStates = UncommonStates.Next;
                UncommonTrash.Next = obj;
            }
        }

        private int initialCount;
        private int purgeLimit;

        private void CheckPurge()
        {
            // Purging runs only when a stack holds more than 65000 records and its free list is
            // empty, that is, when the next Push would otherwise allocate. It thins the middle of
            // the list and keeps the newest 10% and the oldest 5%. With 70000 records, minObjCount
            // is 7000 and maxObjCount is 66500, so only indices 7001 to 66499 can go.
            if (CommonStatesCount > 65000 && CommonTrash == null)
            {
                int minObjCount = (int)(0.1f * CommonStatesCount);
                int maxObjCount = (int)(0.95f * CommonStatesCount);
                int i = 0;
                GenericDBCommonState state = CommonStates;
                GenericDBCommonState previous = null;
                while (state != null)
                {
                    GenericDBCommonState nextState = state.Next;
                    if (i > minObjCount && i < maxObjCount)
                    {
                        // A candidate is removed if it lies within 600000 timestamp units of
                        // previous, the last kept node, or if its original index is a multiple of
                        // 100. previous is not advanced on removal, so a run of closely spaced
                        // records collapses toward the first kept one. i also counts removed
                        // nodes. previous is never null here because index 0 is always kept.
                        if (previous.TimeStamp - state.TimeStamp < 60 * 10000L || i % 100 == 0)
                        {
                            previous.Next = state.Next;
                            state.Next = CommonTrash;
                            CommonTrash = state;
                            CommonStatesCount--;
                            state = nextState;
                            i++;
                            continue;
                        }
                    }
                    previous = state;
                    state = nextState;
                    i++;
                }
            }
            // Same thinning for the second stack, checked against its own count and free list.
            if (UncommonStatesCount > 65000 && UncommonTrash == null)
            {
                int minObjCount = (int)(0.1f * UncommonStatesCount);
                int maxObjCount = (int)(0.95f * UncommonStatesCount);
                int i = 0;
                GenericDBUncommonState state = UncommonStates;
                GenericDBUncommonState previous = null;
                while (state != null)
                {
                    GenericDBUncommonState nextState = state.Next;
                    if (i > minObjCount && i < maxObjCount)
                    {
                        if (previous.TimeStamp - state.TimeStamp < 60 * 10000L || i % 100 == 0)
                        {
                            previous.Next = state.Next;
                            state.Next = UncommonTrash;
                            UncommonTrash = state;
                            UncommonStatesCount--;
                            state = nextState;
                            i++;
                            continue;
                        }
                    }
                    previous = state;
                    state = nextState;
                    i++;
                }
            }

        }
        /// <summary>
        /// Pushes a state if the last pushed state is not equal to the current
        /// one.
        /// </summary>
        public void Push()
        {
            // Nothing is recorded or purged while backtracking is disabled.
            if (TimeBacktracker.IsDisabled())
            {
                return;
            }
            // Purging first lets the pushes below reuse the records it frees.
            CheckPurge();
            // Equals tolerates small drift, so slowly changing motion keeps the existing head
            // instead of adding a record.
            if (CommonStates == null || !CommonStates.Equals(dynamicBody.body))
            {
                GenericDBCommonState obj = null;

                // Take a record from the free list if one exists, otherwise allocate one. Reset
                // then stamps it with GameClock.BacktrackNow.
                if (CommonTrash != null)
                {
                    obj = CommonTrash;
                    CommonTrash = CommonTrash.Next;
                    obj.Next = null;
                }
                else
                {
                    obj = new GenericDBCommonState();
                }

                obj.Reset(dynamicBody.body.Position,
                          dynamicBody.body.Rotation,
                          dynamicBody.body.LinearVelocity,
                          dynamicBody.body.AngularVelocity);

                GenericDBCommonState oldHead = CommonStates;

                CommonStates = obj;
                CommonStates.Next = oldHead;
                CommonStatesCount++;
            }
            // The second record is pushed independently, so the two stacks can hold different
            // numbers of records with different stamps.
            if (UncommonStates == null || !UncommonStates.Equals(dynamicBody))
            {
                GenericDBUncommonState obj = null;

                if (UncommonTrash != null)
                {
                    obj = UncommonTrash;
                    UncommonTrash = UncommonTrash.Next;
                    obj.Next = null;
                }
                else
                {
                    obj = new GenericDBUncommonState();
                }

                // A body outside any ETR is stored with index -1.
                obj.Reset(dynamicBody.body.Force,
                          dynamicBody.body.Torque,
                          dynamicBody.LayerDepth,
                          dynamicBody.ContainingETR == null ? -1 : dynamicBody.ContainingETR.StaticListIndex,
                          dynamicBody.body.Enabled);

                GenericDBUncommonState oldHead = UncommonStates;

                UncommonStates = obj;
                UncommonStates.Next = oldHead;
                UncommonStatesCount++;
            }
        }
        /// <summary>
        /// Use this instead of applying all states and popping absolute states.
        /// <para>
        /// Rather than consecutively applying all states (which is wasteful), or popping each one. popAndSet 
        /// searches for the last state right before the current game time, discards all others, and sets the 
        /// current state to the found state.
        /// </para>
        /// </summary>
        public void PopAndSet()
        {
            bool setDynamicBodyNodeFromStackState = false;
            GenericDBCommonState dbStateToClone = null;
            bool setPhysicalBodyNodeFromStackState = false;
            GenericDBUncommonState physicalStateToClone = null;
            // Records stamped after BacktrackNow are popped onto the free list, and the newest
            // record not after it is chosen and kept. If every record is newer, the loop empties
            // the stack, but the last record popped (the oldest) is still applied. Example: with
            // stamps 300, 200, 100 and BacktrackNow 250, the loop pops 300 and 200 is applied.
            // With BacktrackNow 50, all three are popped and 100 is applied.
            while (CommonStates != null && CommonStates.TimeStamp > GameClock.BacktrackNow)
            {
                setDynamicBodyNodeFromStackState = true;
                dbStateToClone = CommonStates;
                CommonStates = CommonStates.Next;
                dbStateToClone.Next = CommonTrash;
                CommonTrash = dbStateToClone;
                CommonStatesCount--;
            }
            // Exactly equal stamps are not popped but chosen. Such a record stays as the head.
            if (CommonStates != null && CommonStates.TimeStamp <= GameClock.BacktrackNow)
            {
                setDynamicBodyNodeFromStackState = true;
                dbStateToClone = CommonStates;
            }
            while (UncommonStates != null && UncommonStates.TimeStamp > GameClock.BacktrackNow)
            {
                setPhysicalBodyNodeFromStackState = true;
                physicalStateToClone = UncommonStates;
                UncommonStates = UncommonStates.Next;
                physicalStateToClone.Next = UncommonTrash;
                UncommonTrash = physicalStateToClone;
                UncommonStatesCount--;
            }
            if (UncommonStates != null && UncommonStates.TimeStamp <= GameClock.BacktrackNow)
            {
                setPhysicalBodyNodeFromStackState = true;
                physicalStateToClone = UncommonStates;
            }
            if (setDynamicBodyNodeFromStackState)
            {
                dynamicBody.body.Position = dbStateToClone.Position;
                dynamicBody.body.Rotation = dbStateToClone.Rotation;
                dynamicBody.body.LinearVelocity = dbStateToClone.LinearVelocity;
                dynamicBody.previousVelocity = dbStateToClone.LinearVelocity;
                dynamicBody.body.AngularVelocity = dbStateToClone.AngularVelocity;
            }
            if (setPhysicalBodyNodeFromStackState)
            {
                dynamicBody.LayerDepth = physicalStateToClone.LayerDepth;
                dynamicBody.body.Force = physicalStateToClone.Force;
                dynamicBody.body.Torque = physicalStateToClone.Torque;
                dynamicBody.body.Enabled = physicalStateToClone.Enabled;

                // An index of -1 leaves ContainingETR untouched. Otherwise the region is applied
                // only when the index differs from lastETRIndexApplied, so rewinding step after
                // step inside one region applies it once. A null AllRegions entry applies nothing
                // and leaves lastETRIndexApplied as it was.
                if (physicalStateToClone.ContainingETRIndex != -1 &&
                    physicalStateToClone.ContainingETRIndex != dynamicBody.lastETRIndexApplied)
                {
                    dynamicBody.ContainingETR = LevelObjects.Gravity.EscherianTriggerRegion.AllRegions[physicalStateToClone.ContainingETRIndex];
                    if (dynamicBody.ContainingETR != null)
                    {
                        // LayerDepth is saved and restored around ApplyToDynamicBody so the depth
                        // taken from the record is the one that remains.
                        float oldLayerDepth = dynamicBody.LayerDepth;
                        dynamicBody.ContainingETR.ApplyToDynamicBody(dynamicBody);
                        dynamicBody.LayerDepth = oldLayerDepth;
                        dynamicBody.lastETRIndexApplied = physicalStateToClone.ContainingETRIndex;
                    }
                }
            }
        }
    }
}
