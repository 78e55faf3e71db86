/*
 * Keeps a rewindable, newest-first history of World4Level2's mirrored-mode state. Push records a
 * snapshot only when the head's Equals reports a change, and reuses nodes from Trash when it can.
 * PopAndSet moves nodes stamped after BacktrackNow to Trash, then writes the chosen snapshot back
 * onto the level. The ball's transparency is not stored; PopAndSet derives it from the restored
 * button transparency.
 */
using TheBridge.Levels;

namespace TheBridge.Clock
{
    internal class MirroredW4L2BacktrackStateBacktrackStateManager : IBacktrackStateManager
    {
        public MirroredW4L2BacktrackState States;
        public MirroredW4L2BacktrackState Trash;
        public World4Level2 level;

        public MirroredW4L2BacktrackStateBacktrackStateManager(World4Level2 level)
        {
            this.level = level;
        }

        /// <summary>
        /// Returns every history node to Trash for reuse; the level's values are left as they are.
        /// </summary>
        public void Clear()
        {
            while (States != null)
            {
                MirroredW4L2BacktrackState swap = Trash;
                Trash = States;
                States = States.Next;
                Trash.Next = swap;
            }
        }

        public void Push()
        {
            // Small drifts in current transparencies, under 0.01, do not trigger a new snapshot,
            // since Equals tolerates them.
            if (States == null || !States.Equals(level))
            {
                MirroredW4L2BacktrackState backtrackState = null;
                if (Trash != null)
                {
                    backtrackState = Trash;
                    Trash = Trash.Next;
                    backtrackState.Next = null;
                }
                else backtrackState = new MirroredW4L2BacktrackState();

                // Argument order must follow Reset's parameter list; many neighbours are floats,
                // so a swap would still compile.
                backtrackState.Reset(level.MirroredModeConfiguration, level.veilTransparencyTarget, level.mirroredButton.Transparency, level.deathBallTransparencyTarget, level.mirroredVortexTransparencyTarget, level.goal.Transparency, level.goalTransparencyTarget, level.mirroredGoalA.Transparency, level.mirroredGoalATransparencyTarget, level.mirroredGoalB.Transparency, level.mirroredGoalBTransparencyTarget, level.mirroredGoalC.Transparency, level.mirroredGoalCTransparencyTarget, level.mirroredGoalD.Transparency, level.mirroredGoalDTransparencyTarget, level.mirroredPrimaryKey.ExternalTransparencyOverride, level.mirroredPrimaryKeyTransparencyTarget, level.mirroredSecondaryKey.ExternalTransparencyOverride, level.mirroredSecondaryKeyTransparencyTarget);

                MirroredW4L2BacktrackState swap = States;
                States = backtrackState;
                States.Next = swap;
            }
        }

        public void PopAndSet()
        {
            bool hasStateToRestore = false;
            MirroredW4L2BacktrackState backtrackState = null;

            // Example: stamps 90, 80 and 60 with BacktrackNow at 70 drop 90 and 80; 60 is then
            // picked below and stays as the head.
            while (States != null && States.TimeStamp > GameClock.BacktrackNow)
            {
                hasStateToRestore = true;
                backtrackState = States;
                States = States.Next;
                backtrackState.Next = Trash;
                Trash = backtrackState;
            }

            // A snapshot stamped at or before now overrides the fallback.
            if (States != null && States.TimeStamp <= GameClock.BacktrackNow)
            {
                hasStateToRestore = true;
                backtrackState = States;
            }

            // Nothing is written when the list was empty and no node was dropped.
            if (hasStateToRestore)
            {
                level.MirroredModeConfiguration = backtrackState.MirroredModeConfiguration;
                
                // Maps a button transparency of 0.3 to 1 onto a ball transparency of 0.3333 to 1.
                // Example: 0.65 gives an amount of 0.5 and a ball value of about 0.6667.
                // MathHelper.Lerp does not clamp, so a button value under 0.3 yields a ball value
                // under 0.3333.
                level.ball.Transparency = Microsoft.Xna.Framework.MathHelper.Lerp(0.3333f, 1f, (backtrackState.MirroredButtonTransparency - 0.3f) / 0.7f);
                level.mirroredButton.Transparency = backtrackState.MirroredButtonTransparency;
                
                level.deathBallTransparencyTarget = backtrackState.DeathBallTransparencyTarget;
                
                level.veilTransparencyTarget = backtrackState.VeilTransparencyTarget;

                level.mirroredVortexTransparencyTarget = backtrackState.MirroredVortexTransparencyTarget;
                
                // Each goal gets back both its current transparency and its target, so both the
                // displayed value and its target return to the recorded moment.
                level.goal.Transparency = backtrackState.GoalTransparency;
                level.goalTransparencyTarget = backtrackState.GoalTransparencyTarget;
                
                level.mirroredGoalA.Transparency = backtrackState.MirroredGoalATransparency;
                level.mirroredGoalATransparencyTarget = backtrackState.MirroredGoalATransparencyTarget;

                level.mirroredGoalB.Transparency = backtrackState.MirroredGoalBTransparency;
                level.mirroredGoalBTransparencyTarget = backtrackState.MirroredGoalBTransparencyTarget;

                level.mirroredGoalC.Transparency = backtrackState.MirroredGoalCTransparency;
                level.mirroredGoalCTransparencyTarget = backtrackState.MirroredGoalCTransparencyTarget;

                level.mirroredGoalD.Transparency = backtrackState.MirroredGoalDTransparency;
                level.mirroredGoalDTransparencyTarget = backtrackState.MirroredGoalDTransparencyTarget;

                // Keys are restored through ExternalTransparencyOverride, the same member that
                // Equals and Push read.
                level.mirroredPrimaryKey.ExternalTransparencyOverride = backtrackState.MirroredPrimaryKeyTransparency;
                level.mirroredPrimaryKeyTransparencyTarget = backtrackState.MirroredPrimaryKeyTransparencyTarget;

                level.mirroredSecondaryKey.ExternalTransparencyOverride = backtrackState.MirroredSecondaryKeyTransparency;
                level.mirroredSecondaryKeyTransparencyTarget = backtrackState.MirroredSecondaryKeyTransparencyTarget;
            }
        }
    }
}
