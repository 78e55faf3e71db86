/*
 * Records the Player over game time in three newest-first stacks: body motion, rarely changing
 * player fields, and force, torque plus two gravity slots of the level's physics simulator. Push
 * records nothing while backtracking is disabled or while the player is sleeping, waking up or
 * being drawn. Otherwise it adds to a stack only when that stack's head no longer matches.
 * PopAndSet rolls every stack back to GameClock.BacktrackNow and writes the chosen records onto
 * the player and the simulator. In two cases it ends the backtrack through
 * TimeBacktracker.ForceEnd instead. Records cycle through per-stack Trash free lists, which
 * TotalMemoryReset fills.
 */
using System;
using Microsoft.Xna.Framework;
using TheBridge.LevelObjects.PhysicalObjects;
using TheBridge.LevelObjects.Mechanics;
using TheBridge.LevelObjects.Gravity;
using TheBridge.LevelObjects.Mechanics.Enums;

namespace TheBridge.Clock
{
    class PlayerBacktrackStateManager : IBacktrackStateManager
    {
        /// <summary>
        /// Counts are kept only for the motion and movement stacks, the two that CheckPurge can
        /// thin. The uncommon stack is neither counted nor purged.
        /// </summary>
        public int ActiveMovementStatesCount = 0;
        public int CommonStatesCount = 0;
        public PlayerActiveMovementState ActiveMovementStates = null;
        public PlayerActiveMovementState ActiveMovementTrash = null;
        public PlayerCommonState CommonStates = null;
        public PlayerCommonState CommonTrash = null;
        public PlayerUncommonState UncommonStates = null;
        public PlayerUncommonState UncommonTrash = null;

        /// <summary>
        /// Must be assigned before Push or PopAndSet runs, because the constructor leaves it null.
        /// Both methods also reach player.level.physicsSimulator.
        /// </summary>
        public Player player;

        public PlayerBacktrackStateManager()
            : base()
        {
            this.TotalMemoryReset();
        }

        /// <summary>
        /// Unlinks every head without recycling, so any live records are abandoned. Push then
        /// allocates until the pools are refilled.
        /// </summary>
        public void SoftMemoryReset()
        {
            ActiveMovementStates = null;
            ActiveMovementTrash = null;
            CommonStates = null;
            CommonTrash = null;
            UncommonStates = null;
            UncommonTrash = null;

            ActiveMovementStatesCount = 0;
            CommonStatesCount = 0;
        }

        public void TotalMemoryReset()
        {
            // Builds fresh pools: 1500 movement records, 1500 motion records and 300 uncommon
            // records.
            SoftMemoryReset();

            for (int i = 0; i < 1500; i++)
            {
                PlayerActiveMovementState obj = new PlayerActiveMovementState();
                obj.Next = ActiveMovementTrash;
                ActiveMovementTrash = obj;
            }
            for (int i = 0; i < 1500; i++)
            {
                PlayerCommonState obj = new PlayerCommonState();
                obj.Next = CommonTrash;
                CommonTrash = obj;
            }
            for (int i = 0; i < 300; i++)
            {
                PlayerUncommonState obj = new PlayerUncommonState();
                obj.Next = UncommonTrash;
                UncommonTrash = obj;
            }
        }
        /// <summary>
        /// Discards everything.
        /// <para>Warning: is very slow. Do not call often.</para>
        /// </summary>
        public void Clear()
        {
            // Counts are zeroed first, and then each live record is moved to its free list one at
            // a time.
            CommonStatesCount = 0;
            ActiveMovementStatesCount = 0;
            while (CommonStates != null)
            {
                PlayerCommonState obj = CommonTrash;
                CommonTrash = CommonStates;
                CommonStates = CommonStates.Next;
                CommonTrash.Next = obj;
            }
            while (UncommonStates != null)
            {
                PlayerUncommonState obj = UncommonTrash;
                UncommonTrash = UncommonStates;
                UncommonStates = UncommonStates.Next;
                UncommonTrash.Next = obj;
            }
            while (ActiveMovementStates != null)
            {
                PlayerActiveMovementState obj = ActiveMovementTrash;
                ActiveMovementTrash = ActiveMovementStates;
                ActiveMovementStates = ActiveMovementStates.Next;
                ActiveMovementTrash.Next = obj;
            }
        }


        private void CheckPurge()
        {
            // Runs only when a stack holds more than 65000 records and its free list is empty. It
            // thins indices strictly between 10% and 95% of the count: with 80000 records, indices
            // 8001 to 75999 are candidates. A candidate is removed if it lies within 600000
            // timestamp units of the last kept node or if its original index is a multiple of 100.
            // previous is not moved on removal, and i keeps counting removed nodes.
            if (CommonStatesCount > 65000 && CommonTrash == null)
            {
                int minObjCount = (int)(0.1f * CommonStatesCount);
                int maxObjCount = (int)(0.95f * CommonStatesCount);
                int i = 0;
                PlayerCommonState state = CommonStates;
                PlayerCommonState previous = null;
                while (state != null)
                {
                    PlayerCommonState nextState = state.Next;
                    if (i > minObjCount && i < maxObjCount)
                    {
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
            // Same thinning for the movement stack.
            if (ActiveMovementStatesCount > 65000 && ActiveMovementTrash == null)
            {
                int minObjCount = (int)(0.1f * ActiveMovementStatesCount);
                int maxObjCount = (int)(0.95f * ActiveMovementStatesCount);
                int i = 0;
                PlayerActiveMovementState state = ActiveMovementStates;
                PlayerActiveMovementState previous = null;
                while (state != null)
                {
                    PlayerActiveMovementState nextState = state.Next;
                    if (i > minObjCount && i < maxObjCount)
                    {
                        if (previous.TimeStamp - state.TimeStamp < 60 * 10000L || i % 100 == 0)
                        {
                            previous.Next = state.Next;
                            state.Next = ActiveMovementTrash;
                            ActiveMovementTrash = state;
                            ActiveMovementStatesCount--;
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
            if (TimeBacktracker.IsDisabled())
            {
                return;
            }
            // Purging runs before the state check, so it also happens on calls that record
            // nothing.
            CheckPurge();
            // No records are added while the player is sleeping, waking up or being drawn, so
            // PopAndSet lands on the last record taken before that.
            if (player.state != PlayerState.Sleeping && player.state != PlayerState.WakingUp && player.state != PlayerState.BeingDrawn)
            {
                if (CommonStates == null || !CommonStates.Equals(player))
                {
                    PlayerCommonState obj = null;
                    if (CommonTrash != null)
                    {
                        obj = CommonTrash;
                        CommonTrash = CommonTrash.Next;
                        obj.Next = null;
                    }
                    else
                    {
                        obj = new PlayerCommonState();
                    }

                    obj.Reset(player.body.Position,
                              player.body.Rotation,
                              player.body.LinearVelocity,
                              player.body.AngularVelocity);

                    PlayerCommonState oldHead = CommonStates;

                    CommonStates = obj;
                    CommonStates.Next = oldHead;
                    CommonStatesCount++;
                }
                
                // The player's region is stored as its StaticListIndex, or as -1 when the player
                // is outside any region.
                if (UncommonStates == null || !UncommonStates.Equals(player))
                {
                    PlayerUncommonState obj = null;
                    if (UncommonTrash != null)
                    {
                        obj = UncommonTrash;
                        UncommonTrash = UncommonTrash.Next;
                        obj.Next = null;
                    }
                    else
                    {
                        obj = new PlayerUncommonState();
                    }

                    obj.Reset(player.body.Inverted,
                              player.LayerDepth,
                              player.state,
                              player.FacingRight,
                              player.ContainingETR == null ? -1 : player.ContainingETR.StaticListIndex,
                              player.body.Enabled,
                              player.lastStateSwitch);

                    PlayerUncommonState oldHead = UncommonStates;

                    UncommonStates = obj;
                    UncommonStates.Next = oldHead;
                }

                // Only the gravity slots decide whether a movement record is added. Force and
                // torque are stored alongside them.
                if (ActiveMovementStates == null || !ActiveMovementStates.Equals(player))
                {
                    PlayerActiveMovementState obj = null;
                    if (ActiveMovementTrash != null)
                    {
                        obj = ActiveMovementTrash;
                        ActiveMovementTrash = ActiveMovementTrash.Next;
                        obj.Next = null;
                    }
                    else
                    {
                        obj = new PlayerActiveMovementState();
                    }

                    obj.Reset(player.body.Force,
                              player.body.Torque,
                              player.level.physicsSimulator.Gravity[0],
                              player.level.physicsSimulator.Gravity[5]);

                    PlayerActiveMovementState oldHead = ActiveMovementStates;

                    ActiveMovementStates = obj;
                    ActiveMovementStates.Next = oldHead;
                    ActiveMovementStatesCount++;
                }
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
            bool setCommonNodeFromPastState = false;
            PlayerCommonState commonStateToClone = null;
            bool setUncommonNodeFromPastState = false;
            PlayerUncommonState uncommonStateToClone = null;
            bool setMovementNodeFromPastState = false;
            PlayerActiveMovementState movementStateToClone = null;
            // Each stack drops records newer than BacktrackNow and keeps the newest record not
            // after it as the one to apply.
            while (CommonStates != null && CommonStates.TimeStamp > GameClock.BacktrackNow)
            {
                setCommonNodeFromPastState = true;
                commonStateToClone = CommonStates;
                CommonStates = CommonStates.Next;
                commonStateToClone.Next = CommonTrash;
                CommonTrash = commonStateToClone;
                CommonStatesCount--;
            }
            if (CommonStates != null && CommonStates.TimeStamp <= GameClock.BacktrackNow)
            {
                setCommonNodeFromPastState = true;
                commonStateToClone = CommonStates;
            }
            while (UncommonStates != null && UncommonStates.TimeStamp > GameClock.BacktrackNow)
            {
                setUncommonNodeFromPastState = true;
                uncommonStateToClone = UncommonStates;
                UncommonStates = UncommonStates.Next;
                uncommonStateToClone.Next = UncommonTrash;
                UncommonTrash = uncommonStateToClone;
            }
            if (UncommonStates != null && UncommonStates.TimeStamp <= GameClock.BacktrackNow)
            {
                setUncommonNodeFromPastState = true;
                uncommonStateToClone = UncommonStates;
            }
            while (ActiveMovementStates != null && ActiveMovementStates.TimeStamp > GameClock.BacktrackNow)
            {
                setMovementNodeFromPastState = true;
                movementStateToClone = ActiveMovementStates;
                ActiveMovementStates = ActiveMovementStates.Next;
                movementStateToClone.Next = ActiveMovementTrash;
                ActiveMovementTrash = movementStateToClone;
                ActiveMovementStatesCount--;
            }
            if (ActiveMovementStates != null && ActiveMovementStates.TimeStamp <= GameClock.BacktrackNow)
            {
                setMovementNodeFromPastState = true;
                movementStateToClone = ActiveMovementStates;
            }
            if (setCommonNodeFromPastState)
            {
                // If the chosen position lies in the hub-world band 0 < X < 1200, Y > 600 and
                // HubContentManager reports the basement as not loaded, the backtrack is ended
                // instead. The return happens after all three stacks were already popped, so
                // nothing is applied, ResetDeathTime is skipped, and the dropped records stay on
                // the free lists.
                if (player.level != null && LevelTitleHelper.IsHubWorld(player.level.levelTitle) &&
                    commonStateToClone.Position.Y > 600f &&
                    commonStateToClone.Position.X > 0 && commonStateToClone.Position.X < 1200 &&
                    !TheBridge.Levels.Hub.HubContentManager.HasLoadedBasement())
                {
                    TimeBacktracker.ForceEnd();
                    return;
                }
                player.body.Position = commonStateToClone.Position;
                player.body.Rotation = commonStateToClone.Rotation;
                player.body.LinearVelocity = commonStateToClone.LinearVelocity;
                player.previousVelocity = commonStateToClone.LinearVelocity;
                player.body.AngularVelocity = commonStateToClone.AngularVelocity;
            }
            if (setUncommonNodeFromPastState)
            {
                // State, facing and lastStateSwitch are restored together because Push saved them
                // in one record.
                player.LayerDepth = uncommonStateToClone.LayerDepth;
                player.body.Enabled = uncommonStateToClone.Enabled;
                player.body.Inverted = uncommonStateToClone.Inverted;
                player.state = uncommonStateToClone.State;
                player.FacingRight = uncommonStateToClone.FacingRight;
                player.lastStateSwitch = uncommonStateToClone.LastStateSwitch;
                // An index of -1 leaves ContainingETR unchanged. Otherwise a region is applied
                // only when its index differs from lastETRIndexApplied. LayerDepth is saved around
                // ApplyToDynamicBody so the recorded depth survives. A null AllRegions entry
                // applies nothing.
                if (uncommonStateToClone.ContainingETRIndex != -1 && uncommonStateToClone.ContainingETRIndex != player.lastETRIndexApplied)
                {
                    player.ContainingETR = EscherianTriggerRegion.AllRegions[uncommonStateToClone.ContainingETRIndex];
                    if (player.ContainingETR != null)
                    {
                        float oldLayerDepth = player.LayerDepth;
                        player.ContainingETR.ApplyToDynamicBody(player);
                        player.LayerDepth = oldLayerDepth;
                        player.lastETRIndexApplied = uncommonStateToClone.ContainingETRIndex;
                    }
                }
            }
            if (setMovementNodeFromPastState)
            {
                player.body.Force = movementStateToClone.Force;
                player.body.Torque = movementStateToClone.Torque;
                // These writes go directly into the simulator's gravity array, so everything else
                // that reads slots 0 and 5 sees the restored values.
                player.level.physicsSimulator.Gravity[0] = movementStateToClone.NormalGravity;
                player.level.physicsSimulator.Gravity[5] = movementStateToClone.OffsetGravity;
            }
            // Called on every PopAndSet that gets this far, even when no stack held a record.
            player.ResetDeathTime();
            // When all three stacks are empty there is nothing older to rewind to, so the
            // backtrack ends. The oldest records were still applied above.
            if (CommonStates == null && UncommonStates == null && ActiveMovementStates == null)
            {
                TimeBacktracker.ForceEnd();
            }
        }
    }
}
