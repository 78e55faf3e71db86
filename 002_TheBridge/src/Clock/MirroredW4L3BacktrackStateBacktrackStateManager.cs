/*
 * Keeps a rewindable, newest-first history of World4Level3's mirrored-mode state, reusing nodes
 * through the Trash free list. Push records the level only when the head snapshot no longer
 * matches it. As the backtrack clock moves back, PopAndSet drops nodes stamped after BacktrackNow
 * and writes the chosen snapshot onto the level.
 */
using System;
using TheBridge.Levels;

namespace TheBridge.Clock
{
    internal class MirroredW4L3BacktrackStateBacktrackStateManager : IBacktrackStateManager
    {
        public MirroredW4L3BacktrackState States;
        public MirroredW4L3BacktrackState Trash;
        public World4Level3 level;

        public MirroredW4L3BacktrackStateBacktrackStateManager(World4Level3 level)
        {
            this.level = level;
        }

        /// <summary>
        /// Moves all recorded nodes to Trash without restoring anything.
        /// </summary>
        public void Clear()
        {
            while (States != null)
            {
                MirroredW4L3BacktrackState swap = Trash;
                Trash = States;
                States = States.Next;
                Trash.Next = swap;
            }
        }

        public void Push()
        {
            // An empty history always records; otherwise a drift under 0.01 in current
            // transparencies is not a change.
            if (States == null || !States.Equals(level))
            {
                MirroredW4L3BacktrackState backtrackState = null;
                if (Trash != null)
                {
                    backtrackState = Trash;
                    Trash = Trash.Next;
                    backtrackState.Next = null;
                }
                else backtrackState = new MirroredW4L3BacktrackState();

                // Argument order follows Reset's parameter list, where neighbouring floats would
                // still compile if swapped.
                backtrackState.Reset(level.MirroredModeConfiguration, level.veilTransparencyTarget, level.goal.Transparency, level.goalTransparencyTarget, level.mirroredGoalA.Transparency, level.mirroredGoalATransparencyTarget, level.mirroredGoalB.Transparency, level.mirroredGoalBTransparencyTarget, level.mirroredKey.ExternalTransparencyOverride, level.mirroredKeyTransparencyTarget);

                MirroredW4L3BacktrackState swap = States;
                States = backtrackState;
                States.Next = swap;
            }
        }

        public void PopAndSet()
        {
            bool hasStateToRestore = false;
            MirroredW4L3BacktrackState backtrackState = null;

            // Example: stamps 40, 25 and 10 with BacktrackNow at 30 move 40 to Trash; 25 is then
            // restored and remains the head.
            while (States != null && States.TimeStamp > GameClock.BacktrackNow)
            {
                hasStateToRestore = true;
                backtrackState = States;
                States = States.Next;
                backtrackState.Next = Trash;
                Trash = backtrackState;
            }

            // Only a snapshot at or before the rewind time replaces the last one dropped.
            if (States != null && States.TimeStamp <= GameClock.BacktrackNow)
            {
                hasStateToRestore = true;
                backtrackState = States;
            }

            // Skipped only when the list was empty and nothing was dropped.
            if (hasStateToRestore)
            {
                level.MirroredModeConfiguration = backtrackState.MirroredModeConfiguration;
                
                // Only the veil's target is stored and restored; its current value is not part of
                // the snapshot.
                level.veilTransparencyTarget = backtrackState.VeilTransparencyTarget;
                
                level.goal.Transparency = backtrackState.GoalTransparency;
                level.goalTransparencyTarget = backtrackState.GoalTransparencyTarget;
                
                level.mirroredGoalA.Transparency = backtrackState.MirroredGoalATransparency;
                level.mirroredGoalATransparencyTarget = backtrackState.MirroredGoalATransparencyTarget;

                level.mirroredGoalB.Transparency = backtrackState.MirroredGoalBTransparency;
                level.mirroredGoalBTransparencyTarget = backtrackState.MirroredGoalBTransparencyTarget;

                // The key is written through ExternalTransparencyOverride, the member that Push
                // records from.
                level.mirroredKey.ExternalTransparencyOverride = backtrackState.MirroredKeyTransparency;
                level.mirroredKeyTransparencyTarget = backtrackState.MirroredKeyTransparencyTarget;
            }
        }
    }
}
