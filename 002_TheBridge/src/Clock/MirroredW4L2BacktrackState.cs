/*
 * Snapshot node of World4Level2's mirrored-mode state: the configuration, a set of transparency
 * targets, and the current transparencies of the button, goals and keys. Reset fills a pooled node
 * and stamps it with the backtrack clock. Equals decides whether the level has changed since this
 * snapshot. Its manager records a new node only when Equals fails, and on rewind it restores every
 * field except TimeStamp and Next.
 */
using System;
using TheBridge.Levels;

namespace TheBridge.Clock
{
    internal class MirroredW4L2BacktrackState
    {
        public float DeathBallTransparencyTarget;
        public float GoalTransparency;
        public float GoalTransparencyTarget;
        /// <summary>
        /// Also drives the ball's restored transparency in the manager, which stores no ball value
        /// of its own.
        /// </summary>
        public float MirroredButtonTransparency;
        public float MirroredGoalATransparency;
        public float MirroredGoalATransparencyTarget;
        public float MirroredGoalBTransparency;
        public float MirroredGoalBTransparencyTarget;
        public float MirroredGoalCTransparency;
        public float MirroredGoalCTransparencyTarget;
        public float MirroredGoalDTransparency;
        public float MirroredGoalDTransparencyTarget;
        /// <summary>
        /// Compared and restored as a plain int; no range is checked here.
        /// </summary>
        public int MirroredModeConfiguration;
        public float MirroredPrimaryKeyTransparency;
        public float MirroredPrimaryKeyTransparencyTarget;
        public float MirroredSecondaryKeyTransparency;
        public float MirroredSecondaryKeyTransparencyTarget;
        public float MirroredVortexTransparencyTarget;
        /// <summary>
        /// Link to the next older snapshot, or to the next free node while the node sits on the
        /// manager's Trash list.
        /// </summary>
        public MirroredW4L2BacktrackState Next;
        /// <summary>
        /// Backtrack clock value at the moment Reset ran; the manager compares it with BacktrackNow
        /// to pick a snapshot.
        /// </summary>
        public long TimeStamp;
        public float VeilTransparencyTarget;

        /// <summary>
        /// The parameters share the field names, so every assignment reaches its field through
        /// this; Next is left untouched.
        /// </summary>
        public void Reset(int MirroredModeConfiguration, float VeilTransparencyTarget, float MirroredButtonTransparency, float DeathBallTransparencyTarget, float MirroredVortexTransparencyTarget, float GoalTransparency, float GoalTransparencyTarget, float MirroredGoalATransparency, float MirroredGoalATransparencyTarget, float MirroredGoalBTransparency, float MirroredGoalBTransparencyTarget, float MirroredGoalCTransparency, float MirroredGoalCTransparencyTarget, float MirroredGoalDTransparency, float MirroredGoalDTransparencyTarget, float MirroredPrimaryKeyTransparency, float MirroredPrimaryKeyTransparencyTarget, float MirroredSecondaryKeyTransparency, float MirroredSecondaryKeyTransparencyTarget)
        {
            // The stamp is always taken from the clock, never from the caller.
            TimeStamp = GameClock.BacktrackNow;
            this.MirroredModeConfiguration = MirroredModeConfiguration;
            this.VeilTransparencyTarget = VeilTransparencyTarget;
            this.MirroredButtonTransparency = MirroredButtonTransparency;
            this.DeathBallTransparencyTarget = DeathBallTransparencyTarget;

            this.MirroredVortexTransparencyTarget = MirroredVortexTransparencyTarget;

            this.GoalTransparency = GoalTransparency;
            this.GoalTransparencyTarget = GoalTransparencyTarget;
            
            this.MirroredGoalATransparency = MirroredGoalATransparency;
            this.MirroredGoalATransparencyTarget = MirroredGoalATransparencyTarget;

            this.MirroredGoalBTransparency = MirroredGoalBTransparency;
            this.MirroredGoalBTransparencyTarget = MirroredGoalBTransparencyTarget;

            this.MirroredGoalCTransparency = MirroredGoalCTransparency;
            this.MirroredGoalCTransparencyTarget = MirroredGoalCTransparencyTarget;

            this.MirroredGoalDTransparency = MirroredGoalDTransparency;
            this.MirroredGoalDTransparencyTarget = MirroredGoalDTransparencyTarget;

            this.MirroredPrimaryKeyTransparency = MirroredPrimaryKeyTransparency;
            this.MirroredPrimaryKeyTransparencyTarget = MirroredPrimaryKeyTransparencyTarget;

            this.MirroredSecondaryKeyTransparency = MirroredSecondaryKeyTransparency;
            this.MirroredSecondaryKeyTransparencyTarget = MirroredSecondaryKeyTransparencyTarget;
        }

        /// <summary>
        /// Compares all 19 stored values with the level's live ones; TimeStamp and Next take no
        /// part.
        /// </summary>
        public bool Equals(World4Level2 level)
        {
            // The configuration and every target must match exactly, while current transparencies
            // pass within 0.01. Example: a stored goal transparency of 0.50 against a live 0.505
            // differs by 0.005 and counts as equal, so no new snapshot is taken. Against 0.52 it
            // differs by 0.02, and the level is recorded again.
            return MirroredModeConfiguration == level.MirroredModeConfiguration
                && VeilTransparencyTarget == level.veilTransparencyTarget
                && Math.Abs(MirroredButtonTransparency - level.mirroredButton.Transparency) < 0.01f
                && DeathBallTransparencyTarget == level.deathBallTransparencyTarget
                && MirroredVortexTransparencyTarget == level.mirroredVortexTransparencyTarget
                && Math.Abs(GoalTransparency - level.goal.Transparency) < 0.01f
                && GoalTransparencyTarget == level.goalTransparencyTarget
                && Math.Abs(MirroredGoalATransparency - level.mirroredGoalA.Transparency) < 0.01f
                && MirroredGoalATransparencyTarget == level.mirroredGoalATransparencyTarget
                && Math.Abs(MirroredGoalBTransparency - level.mirroredGoalB.Transparency) < 0.01f
                && MirroredGoalBTransparencyTarget == level.mirroredGoalBTransparencyTarget
                && Math.Abs(MirroredGoalCTransparency - level.mirroredGoalC.Transparency) < 0.01f
                && MirroredGoalCTransparencyTarget == level.mirroredGoalCTransparencyTarget
                && Math.Abs(MirroredGoalDTransparency - level.mirroredGoalD.Transparency) < 0.01f
                && MirroredGoalDTransparencyTarget == level.mirroredGoalDTransparencyTarget
                && Math.Abs(MirroredPrimaryKeyTransparency - level.mirroredPrimaryKey.ExternalTransparencyOverride) < 0.01f
                && MirroredPrimaryKeyTransparencyTarget == level.mirroredPrimaryKeyTransparencyTarget
                && Math.Abs(MirroredSecondaryKeyTransparency - level.mirroredSecondaryKey.ExternalTransparencyOverride) < 0.01f
                && MirroredSecondaryKeyTransparencyTarget == level.mirroredSecondaryKeyTransparencyTarget;
        }
    }
}
