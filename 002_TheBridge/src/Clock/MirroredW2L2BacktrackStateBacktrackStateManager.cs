/*
 * Keeps a rewindable history of World2Level2's mirrored-mode state: its configuration, the vortex
 * target, and the current and target transparencies of the death ball, button, key, goal and
 * doors. Push snapshots the level only when the head snapshot's Equals reports a change, so the
 * list holds one node per distinct state, newest first. PopAndSet runs as the backtrack clock
 * moves back. It returns newer nodes to the Trash pool and writes the chosen snapshot back onto
 * the level. Clear empties the history into Trash without touching the level.
 */
using TheBridge.Levels;

namespace TheBridge.Clock
{
    internal class MirroredW2L2BacktrackStateBacktrackStateManager : IBacktrackStateManager
    {
        /// <summary>
        /// Head of the history, newest snapshot first, as each Push links its node here.
        /// </summary>
        public MirroredW2L2BacktrackState States;
        /// <summary>
        /// Free list of spent nodes; Push reuses one from here before allocating.
        /// </summary>
        public MirroredW2L2BacktrackState Trash;
        public World2Level2 level;

        public MirroredW2L2BacktrackStateBacktrackStateManager(World2Level2 level)
        {
            this.level = level;
        }

        /// <summary>
        /// Moves every node from States to Trash; their order on Trash is reversed, which does not
        /// matter for reuse.
        /// </summary>
        public void Clear()
        {
            while (States != null)
            {
                MirroredW2L2BacktrackState swap = Trash;
                Trash = States;
                States = States.Next;
                Trash.Next = swap;
            }
        }

        public void Push()
        {
            // An empty history always records; otherwise a new node is added only if the level no
            // longer matches the head.
            if (States == null || !States.Equals(level))
            {
                MirroredW2L2BacktrackState backtrackState = null;
                if (Trash != null)
                {
                    backtrackState = Trash;
                    Trash = Trash.Next;
                    backtrackState.Next = null;
                }
                else backtrackState = new MirroredW2L2BacktrackState();

                // Captures the level's values at this moment; TimeStamp is set inside Reset from
                // GameClock.BacktrackNow.
                backtrackState.Reset(level.MirroredModeConfiguration, level.deathBall.Transparency, level.DeathBallTransparencyTarget, level.VortexEffectTarget, level.button.Transparency, level.ButtonTransparencyTarget, level.key.ExternalTransparencyOverride, level.KeyTransparencyTarget, level.goal.Transparency, level.GoalTransparencyTarget, level.MirroredConfig0DoorLeft.Transparency, level.MirroredConfig0DoorLeftTransparencyTarget, level.MirroredConfig0DoorRight.Transparency, level.MirroredConfig0DoorRightTransparencyTarget, level.MirroredConfig1Door.Transparency, level.MirroredConfig1DoorTransparencyTarget, level.MirroredConfig2Door.Transparency, level.MirroredConfig2DoorTransparencyTarget, level.MirroredConfig3Door.Transparency, level.MirroredConfig3DoorTransparencyTarget, level.MirroredConfig4DoorLeft.Transparency, level.MirroredConfig4DoorLeftTransparencyTarget, level.MirroredConfig4DoorRight.Transparency, level.MirroredConfig4DoorRightTransparencyTarget);

                MirroredW2L2BacktrackState swap = States;
                States = backtrackState;
                States.Next = swap;
            }
        }

        public void PopAndSet()
        {
            bool hasStateToRestore = false;
            MirroredW2L2BacktrackState backtrackState = null;

            // Example: stamps 50, 40 and 30 with BacktrackNow at 35 drop 50 and 40 to Trash; the
            // 30 node then stays as head and is restored.
            while (States != null && States.TimeStamp > GameClock.BacktrackNow)
            {
                hasStateToRestore = true;
                backtrackState = States;
                States = States.Next;
                backtrackState.Next = Trash;
                Trash = backtrackState;
            }

            // A remaining snapshot not newer than BacktrackNow is preferred over the last one dropped.
            if (States != null && States.TimeStamp <= GameClock.BacktrackNow)
            {
                hasStateToRestore = true;
                backtrackState = States;
            }

            // When the list was empty and no node was dropped, nothing is written and the level
            // keeps its values.
            if (hasStateToRestore)
            {
                level.MirroredModeConfiguration = backtrackState.MirroredModeConfiguration;
                
                // The one stored death ball transparency is also applied to the chain link and the
                // chain, so all three match after a rewind.
                level.deathBall.Transparency = backtrackState.DeathBallTransparency;
                level.chainLink.Transparency = backtrackState.DeathBallTransparency;
                level.chain.Transparency = backtrackState.DeathBallTransparency;
                level.DeathBallTransparencyTarget = backtrackState.DeathBallTransparencyTarget;
                
                // Only the vortex target is restored; the snapshot carries no current vortex
                // value.
                level.VortexEffectTarget = backtrackState.VortexEffectTarget;
                
                level.button.Transparency = backtrackState.ButtonTransparency;
                level.ButtonTransparencyTarget = backtrackState.ButtonTransparencyTarget;

                // The key's value goes through ExternalTransparencyOverride rather than a
                // Transparency field.
                level.key.ExternalTransparencyOverride = backtrackState.KeyTransparency;
                level.KeyTransparencyTarget = backtrackState.KeyTransparencyTarget;
                
                level.goal.Transparency = backtrackState.GoalTransparency;
                level.GoalTransparencyTarget = backtrackState.GoalTransparencyTarget;
                
                level.MirroredConfig0DoorLeft.Transparency = backtrackState.MirroredConfig0DoorLeftTransparency;
                level.MirroredConfig0DoorLeftTransparencyTarget = backtrackState.MirroredConfig0DoorLeftTransparencyTarget;
                
                level.MirroredConfig0DoorRight.Transparency = backtrackState.MirroredConfig0DoorRightTransparency;
                level.MirroredConfig0DoorRightTransparencyTarget = backtrackState.MirroredConfig0DoorRightTransparencyTarget;
                
                level.MirroredConfig1Door.Transparency = backtrackState.MirroredConfig1DoorTransparency;
                level.MirroredConfig1DoorTransparencyTarget = backtrackState.MirroredConfig1DoorTransparencyTarget;
                
                level.MirroredConfig2Door.Transparency = backtrackState.MirroredConfig2DoorTransparency;
                level.MirroredConfig2DoorTransparencyTarget = backtrackState.MirroredConfig2DoorTransparencyTarget;
                
                level.MirroredConfig3Door.Transparency = backtrackState.MirroredConfig3DoorTransparency;
                level.MirroredConfig3DoorTransparencyTarget = backtrackState.MirroredConfig3DoorTransparencyTarget;
                
                level.MirroredConfig4DoorLeft.Transparency = backtrackState.MirroredConfig4DoorLeftTransparency;
                level.MirroredConfig4DoorLeftTransparencyTarget = backtrackState.MirroredConfig4DoorLeftTransparencyTarget;
                
                level.MirroredConfig4DoorRight.Transparency = backtrackState.MirroredConfig4DoorRightTransparency;
                level.MirroredConfig4DoorRightTransparencyTarget = backtrackState.MirroredConfig4DoorRightTransparencyTarget;
            }
        }
    }
}
