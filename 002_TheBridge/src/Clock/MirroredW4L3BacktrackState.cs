/*
 * Snapshot node of World4Level3's mirrored-mode state: the configuration, the veil target, and the
 * current and target transparencies of the goal, two mirrored goals and the mirrored key. Reset
 * refills a pooled node and stamps it with the backtrack clock. Equals tells the manager whether
 * the level has changed since.
 */
using System;
using TheBridge.Levels;

namespace TheBridge.Clock
{
    internal class MirroredW4L3BacktrackState
    {
        public float GoalTransparency;
        public float GoalTransparencyTarget;
        public float MirroredGoalATransparency;
        public float MirroredGoalATransparencyTarget;
        public float MirroredGoalBTransparency;
        public float MirroredGoalBTransparencyTarget;
        public int MirroredModeConfiguration;
        public float MirroredKeyTransparency;
        public float MirroredKeyTransparencyTarget;
        public MirroredW4L3BacktrackState Next;
        /// <summary>
        /// Filled from GameClock.BacktrackNow in Reset, and compared with it by the manager when
        /// rewinding.
        /// </summary>
        public long TimeStamp;
        public float VeilTransparencyTarget;

        /// <summary>
        /// The parameter names match the fields, hence this on each assignment; Next is not
        /// touched, so the manager does the linking.
        /// </summary>
        public void Reset(int MirroredModeConfiguration, float VeilTransparencyTarget, float GoalTransparency, float GoalTransparencyTarget, float MirroredGoalATransparency, float MirroredGoalATransparencyTarget, float MirroredGoalBTransparency, float MirroredGoalBTransparencyTarget, float MirroredKeyTransparency, float MirroredKeyTransparencyTarget)
        {
            TimeStamp = GameClock.BacktrackNow;
            
            this.MirroredModeConfiguration = MirroredModeConfiguration;
            
            this.VeilTransparencyTarget = VeilTransparencyTarget;
            
            this.GoalTransparency = GoalTransparency;
            this.GoalTransparencyTarget = GoalTransparencyTarget;
            
            this.MirroredGoalATransparency = MirroredGoalATransparency;
            this.MirroredGoalATransparencyTarget = MirroredGoalATransparencyTarget;

            this.MirroredGoalBTransparency = MirroredGoalBTransparency;
            this.MirroredGoalBTransparencyTarget = MirroredGoalBTransparencyTarget;

            this.MirroredKeyTransparency = MirroredKeyTransparency;
            this.MirroredKeyTransparencyTarget = MirroredKeyTransparencyTarget;
        }

        /// <summary>
        /// Checks all 10 stored values; TimeStamp and Next are ignored.
        /// </summary>
        public bool Equals(World4Level3 level)
        {
            // The configuration and the targets must match exactly, while current transparencies
            // count as equal within 0.01. Example: a stored 0.20 against a live 0.208 differs by
            // 0.008 and matches, so no snapshot is taken.
            return MirroredModeConfiguration == level.MirroredModeConfiguration
                && VeilTransparencyTarget == level.veilTransparencyTarget
                && Math.Abs(GoalTransparency - level.goal.Transparency) < 0.01f
                && GoalTransparencyTarget == level.goalTransparencyTarget
                && Math.Abs(MirroredGoalATransparency - level.mirroredGoalA.Transparency) < 0.01f
                && MirroredGoalATransparencyTarget == level.mirroredGoalATransparencyTarget
                && Math.Abs(MirroredGoalBTransparency - level.mirroredGoalB.Transparency) < 0.01f
                && MirroredGoalBTransparencyTarget == level.mirroredGoalBTransparencyTarget
                && Math.Abs(MirroredKeyTransparency - level.mirroredKey.ExternalTransparencyOverride) < 0.01f
                && MirroredKeyTransparencyTarget == level.mirroredKeyTransparencyTarget;
        }
    }
}
