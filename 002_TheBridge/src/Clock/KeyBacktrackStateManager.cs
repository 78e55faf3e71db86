/*
 * Records a Key over game time in three newest-first stacks: the key's own pickup and transition
 * state, body motion, and rarely changing body fields. Push adds a record to a stack only when
 * that stack's head no longer matches the key. PopAndSet rolls all three stacks back to
 * GameClock.BacktrackNow and writes the chosen records back. Records move between each stack and
 * its Trash free list, which the constructor pre-fills. Push here has no disabled check, and the
 * manager keeps no counts and does no purging.
 */
using System;
using Microsoft.Xna.Framework;
using TheBridge.LevelObjects.PhysicalObjects;

namespace TheBridge.Clock
{
    class KeyBacktrackStateManager : IBacktrackStateManager
    {
        public GenericDBCommonState CommonStates = null;
        public GenericDBCommonState CommonTrash = null;
        public KeyBacktrackState KeyStates = null;
        public KeyBacktrackState KeyTrash = null;
        public GenericDBUncommonState UncommonStates = null;
        public GenericDBUncommonState UncommonTrash = null;

        /// <summary>
        /// Must be assigned before Push or PopAndSet runs, because the constructor does not set it.
        /// </summary>
        public Key key;

        public KeyBacktrackStateManager()
            : base()
        {
            // The pools hold 1500 motion records and 100 of each other kind. Once a pool is empty,
            // Push allocates new records. The stacks shrink only through PopAndSet and Clear.
            for (int i = 0; i < 1500; i++)
            {
                GenericDBCommonState obj = new GenericDBCommonState();
                obj.Next = CommonTrash;
                CommonTrash = obj;
            }
            for (int i = 0; i < 100; i++)
            {
                KeyBacktrackState obj = new KeyBacktrackState();
                obj.Next = KeyTrash;
                KeyTrash = obj;
            }
            for (int i = 0; i < 100; i++)
            {
                GenericDBUncommonState obj = new GenericDBUncommonState();
                obj.Next = UncommonTrash;
                UncommonTrash = obj;
            }
        }
        /// <summary>
        /// Discards everything.
        /// <para>Warning: is very slow. Do not call very often.</para>
        /// </summary>
        public void Clear()
        {
            // Every live record goes back onto its free list one node at a time, so the cost is
            // proportional to the stack lengths.
            while (KeyStates != null)
            {
                KeyBacktrackState obj = KeyTrash;
                KeyTrash = KeyStates;
                KeyStates = KeyStates.Next;
                KeyTrash.Next = obj;
            }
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
        /// <summary>
        /// Pushes a state if the last pushed state is not equal to the current
        /// one.
        /// </summary>
        public void Push()
        {
            // KeyBacktrackState.Equals decides when a new key record is needed. Transition
            // progress is saved as the value of GetPercentageDone, which PopAndSet turns back into
            // a launch time.
            if (KeyStates == null || !KeyStates.Equals(key))
            {
                KeyBacktrackState obj = null;

                if (KeyTrash != null)
                {
                    obj = KeyTrash;
                    KeyTrash = KeyTrash.Next;
                    obj.Next = null;
                }
                else
                {
                    obj = new KeyBacktrackState();
                }

                obj.Reset(key.transparency,
                          key.transitionPosition.IsTransitioning,
                          key.transitionPosition.Previous,
                          key.transitionPosition.Target,
                          key.transitionPosition.X.GetPercentageDone(), key.HasBeenPickedUp, key.layerDepthBeforePickedUp);

                KeyBacktrackState oldHead = KeyStates;

                KeyStates = obj;
                KeyStates.Next = oldHead;
            }

            // Motion uses the tolerant GenericDBCommonState comparison, so small drift keeps the
            // existing head.
            if (CommonStates == null || !CommonStates.Equals(key.body))
            {
                GenericDBCommonState obj = null;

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

                obj.Reset(key.body.Position,
                          key.body.Rotation,
                          key.body.LinearVelocity,
                          key.body.AngularVelocity);

                GenericDBCommonState oldHead = CommonStates;

                CommonStates = obj;
                CommonStates.Next = oldHead;
            }
            // The key is compared as a DynamicBody here. A key outside any region stores -1.
            if (UncommonStates == null || !UncommonStates.Equals(key))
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

                obj.Reset(key.body.Force,
                          key.body.Torque,
                          key.LayerDepth,
                          key.ContainingETR == null ? -1 : key.ContainingETR.StaticListIndex,
                          key.body.Enabled);

                GenericDBUncommonState oldHead = UncommonStates;

                UncommonStates = obj;
                UncommonStates.Next = oldHead;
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
            bool setKeyNodeFromStackState = false;
            KeyBacktrackState keyStateToClone = null;
            bool setDynamicBodyNodeFromStackState = false;
            GenericDBCommonState dbStateToClone = null;
            bool setPhysicalBodyNodeFromStackState = false;
            GenericDBUncommonState physicalStateToClone = null;
            // Each stack is rewound on its own. Records stamped after BacktrackNow are popped onto
            // the free list and the newest remaining record is chosen. If a stack empties, the
            // last record popped (the oldest) is still applied.
            while (KeyStates != null && KeyStates.TimeStamp > GameClock.BacktrackNow)
            {
                setKeyNodeFromStackState = true;
                keyStateToClone = KeyStates;
                KeyStates = KeyStates.Next;
                keyStateToClone.Next = KeyTrash;
                KeyTrash = keyStateToClone;
            }
            // A record stamped exactly at BacktrackNow is kept and chosen here.
            if (KeyStates != null && KeyStates.TimeStamp <= GameClock.BacktrackNow)
            {
                setKeyNodeFromStackState = true;
                keyStateToClone = KeyStates;
            }
            while (CommonStates != null && CommonStates.TimeStamp > GameClock.BacktrackNow)
            {
                setDynamicBodyNodeFromStackState = true;
                dbStateToClone = CommonStates;
                CommonStates = CommonStates.Next;
                dbStateToClone.Next = CommonTrash;
                CommonTrash = dbStateToClone;
            }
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
            }
            if (UncommonStates != null && UncommonStates.TimeStamp <= GameClock.BacktrackNow)
            {
                setPhysicalBodyNodeFromStackState = true;
                physicalStateToClone = UncommonStates;
            }

            // Key state is written before body state, so the transition update below runs before
            // the body's position is restored from the motion record.
            if (setKeyNodeFromStackState)
            {
                key.transparency = keyStateToClone.Transparency;
                key.transitionPosition.IsTransitioning = keyStateToClone.IsPositionTransitioning;
                key.HasBeenPickedUp = keyStateToClone.HasBeenPickedUp;
                key.layerDepthBeforePickedUp = keyStateToClone.LayerDepthBeforeGettingPickedUp;
                // The transition's own fields are restored only while it runs. Otherwise only the
                // key's transparency, its two flags and its depth from before pickup are written.
                if(keyStateToClone.IsPositionTransitioning){
                    key.transitionPosition.Target = keyStateToClone.TransitionTarget;
                    key.transitionPosition.Previous = keyStateToClone.TransitionPrevious;
                    // The launch time is moved back from GameClock.Now in proportion to the stored
                    // progress: a stored 0.25 gives Now minus 2,500,000. Both axes get the same
                    // time before Update runs.
                    long newLaunchTime = GameClock.Now - (long)(1e+7f * keyStateToClone.TransitionDonePercent);
                    key.transitionPosition.X.LaunchTime = newLaunchTime;
                    key.transitionPosition.Y.LaunchTime = newLaunchTime;
                    key.transitionPosition.Update();
                }
            }
            if (setDynamicBodyNodeFromStackState)
            {
                key.body.Position = dbStateToClone.Position;
                key.body.Rotation = dbStateToClone.Rotation;
                key.body.LinearVelocity = dbStateToClone.LinearVelocity;
                key.previousVelocity = dbStateToClone.LinearVelocity;
                key.body.AngularVelocity = dbStateToClone.AngularVelocity;
            }
            if (setPhysicalBodyNodeFromStackState)
            {
                key.LayerDepth = physicalStateToClone.LayerDepth;
                key.body.Force = physicalStateToClone.Force;
                key.body.Torque = physicalStateToClone.Torque;
                key.body.Enabled = physicalStateToClone.Enabled;

                // An index of -1 leaves ContainingETR as it is. Otherwise the region is applied
                // only when its index differs from lastETRIndexApplied. LayerDepth is saved around
                // ApplyToDynamicBody so the recorded depth is kept. A null region entry changes
                // nothing further.
                if (physicalStateToClone.ContainingETRIndex != -1 && 
                    physicalStateToClone.ContainingETRIndex != key.lastETRIndexApplied)
                    {
                    key.ContainingETR = LevelObjects.Gravity.EscherianTriggerRegion.AllRegions[physicalStateToClone.ContainingETRIndex];
                    if (key.ContainingETR != null)
                    {
                        float oldLayerDepth = key.LayerDepth;
                        key.ContainingETR.ApplyToDynamicBody(key);
                        key.LayerDepth = oldLayerDepth;
                        key.lastETRIndexApplied = physicalStateToClone.ContainingETRIndex;
                    }
                }
            }
        }
    }
}
