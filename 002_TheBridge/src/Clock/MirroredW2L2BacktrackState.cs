/*
 * Snapshot node for a World2Level2 level. It holds the mirrored-mode configuration number, the
 * vortex effect target, and a current and target transparency for the death ball, button, key,
 * goal and seven mirrored-configuration doors. Reset copies these 24 values and stamps them with
 * GameClock.BacktrackNow, and Equals compares them with the live level. Nodes chain through Next.
 */
namespace TheBridge.Clock
{
    using System;
    using TheBridge.GameElements;
    using TheBridge.LevelObjects.Mechanics;
    using TheBridge.Levels;

    internal class MirroredW2L2BacktrackState
    {
        /// <summary>
        /// Each object has a pair: the current transparency, read from the object itself and
        /// matched by Equals within 0.01, and the target, read from a field on the level and
        /// matched exactly.
        /// </summary>
        public float ButtonTransparency;
        public float ButtonTransparencyTarget;
        public float DeathBallTransparency;
        public float DeathBallTransparencyTarget;
        public float GoalTransparency;
        public float GoalTransparencyTarget;
        /// <summary>
        /// The key's current value is compared with level.key.ExternalTransparencyOverride, not
        /// with a Transparency property as the other objects are.
        /// </summary>
        public float KeyTransparency;
        public float KeyTransparencyTarget;
        /// <summary>
        /// Door pairs are named by mirrored configuration number from 0 to 4: configurations 0 and
        /// 4 each have a left and a right door, while 1 to 3 have one door each.
        /// </summary>
        public float MirroredConfig0DoorLeftTransparency;
        public float MirroredConfig0DoorLeftTransparencyTarget;
        public float MirroredConfig0DoorRightTransparency;
        public float MirroredConfig0DoorRightTransparencyTarget;
        public float MirroredConfig1DoorTransparency;
        public float MirroredConfig1DoorTransparencyTarget;
        public float MirroredConfig2DoorTransparency;
        public float MirroredConfig2DoorTransparencyTarget;
        public float MirroredConfig3DoorTransparency;
        public float MirroredConfig3DoorTransparencyTarget;
        public float MirroredConfig4DoorLeftTransparency;
        public float MirroredConfig4DoorLeftTransparencyTarget;
        public float MirroredConfig4DoorRightTransparency;
        public float MirroredConfig4DoorRightTransparencyTarget;
        /// <summary>
        /// Compared exactly, so any change of configuration forces a new snapshot.
        /// </summary>
        public int MirroredModeConfiguration;
        public MirroredW2L2BacktrackState Next;
        public long TimeStamp;
        /// <summary>
        /// Only a target is stored for the vortex effect, with no current value, and it is compared
        /// exactly.
        /// </summary>
        public float VortexEffectTarget;

        /// <summary>
        /// The parameters are positional and almost all floats, so swapping two of them in a call
        /// still compiles. The order is the configuration, the death ball pair, the vortex target,
        /// the button, key and goal pairs, then the door pairs from config 0 left to config 4
        /// right. Each pair is given as current then target.
        /// </summary>
        public void Reset(int MirroredModeConfiguration, float DeathBallTransparency, float DeathBallTransparencyTarget, float VortexEffectTarget, float ButtonTransparency, float ButtonTransparencyTarget, float KeyTransparency, float KeyTransparencyTarget, float GoalTransparency, float GoalTransparencyTarget, float MirroredConfig0DoorLeftTransparency, float MirroredConfig0DoorLeftTransparencyTarget, float MirroredConfig0DoorRightTransparency, float MirroredConfig0DoorRightTransparencyTarget, float MirroredConfig1DoorTransparency, float MirroredConfig1DoorTransparencyTarget, float MirroredConfig2DoorTransparency, float MirroredConfig2DoorTransparencyTarget, float MirroredConfig3DoorTransparency, float MirroredConfig3DoorTransparencyTarget, float MirroredConfig4DoorLeftTransparency, float MirroredConfig4DoorLeftTransparencyTarget, float MirroredConfig4DoorRightTransparency, float MirroredConfig4DoorRightTransparencyTarget)
        {
            this.TimeStamp = GameClock.BacktrackNow;
            this.MirroredModeConfiguration = MirroredModeConfiguration;
            this.DeathBallTransparency = DeathBallTransparency;
            this.DeathBallTransparencyTarget = DeathBallTransparencyTarget;
            this.VortexEffectTarget = VortexEffectTarget;
            this.ButtonTransparency = ButtonTransparency;
            this.ButtonTransparencyTarget = ButtonTransparencyTarget;
            this.KeyTransparency = KeyTransparency;
            this.KeyTransparencyTarget = KeyTransparencyTarget;
            this.GoalTransparency = GoalTransparency;
            this.GoalTransparencyTarget = GoalTransparencyTarget;
            this.MirroredConfig0DoorLeftTransparency = MirroredConfig0DoorLeftTransparency;
            this.MirroredConfig0DoorLeftTransparencyTarget = MirroredConfig0DoorLeftTransparencyTarget;
            this.MirroredConfig0DoorRightTransparency = MirroredConfig0DoorRightTransparency;
            this.MirroredConfig0DoorRightTransparencyTarget = MirroredConfig0DoorRightTransparencyTarget;
            this.MirroredConfig1DoorTransparency = MirroredConfig1DoorTransparency;
            this.MirroredConfig1DoorTransparencyTarget = MirroredConfig1DoorTransparencyTarget;
            this.MirroredConfig2DoorTransparency = MirroredConfig2DoorTransparency;
            this.MirroredConfig2DoorTransparencyTarget = MirroredConfig2DoorTransparencyTarget;
            this.MirroredConfig3DoorTransparency = MirroredConfig3DoorTransparency;
            this.MirroredConfig3DoorTransparencyTarget = MirroredConfig3DoorTransparencyTarget;
            this.MirroredConfig4DoorLeftTransparency = MirroredConfig4DoorLeftTransparency;
            this.MirroredConfig4DoorLeftTransparencyTarget = MirroredConfig4DoorLeftTransparencyTarget;
            this.MirroredConfig4DoorRightTransparency = MirroredConfig4DoorRightTransparency;
            this.MirroredConfig4DoorRightTransparencyTarget = MirroredConfig4DoorRightTransparencyTarget;
        }

        public bool Equals(World2Level2 level)
        {
            // With the 0.01 tolerance, a fade of 0.004 per check still matches at 0.504 and 0.508
            // from a stored 0.5, but not at 0.512, so it is recorded every third check. Targets,
            // the configuration and the vortex target must be exactly equal.
            return this.MirroredModeConfiguration == level.MirroredModeConfiguration && Math.Abs((float)(this.DeathBallTransparency - level.deathBall.Transparency)) < 0.01f && this.DeathBallTransparencyTarget == level.DeathBallTransparencyTarget && this.VortexEffectTarget == level.VortexEffectTarget && Math.Abs((float)(this.ButtonTransparency - level.button.Transparency)) < 0.01f && this.ButtonTransparencyTarget == level.ButtonTransparencyTarget && Math.Abs((float)(this.KeyTransparency - level.key.ExternalTransparencyOverride)) < 0.01f && this.KeyTransparencyTarget == level.KeyTransparencyTarget && Math.Abs((float)(this.GoalTransparency - level.goal.Transparency)) < 0.01f && this.GoalTransparencyTarget == level.GoalTransparencyTarget && Math.Abs((float)(this.MirroredConfig0DoorLeftTransparency - level.MirroredConfig0DoorLeft.Transparency)) < 0.01f && this.MirroredConfig0DoorLeftTransparencyTarget == level.MirroredConfig0DoorLeftTransparencyTarget && Math.Abs((float)(this.MirroredConfig0DoorRightTransparency - level.MirroredConfig0DoorRight.Transparency)) < 0.01f && this.MirroredConfig0DoorRightTransparencyTarget == level.MirroredConfig0DoorRightTransparencyTarget && Math.Abs((float)(this.MirroredConfig1DoorTransparency - level.MirroredConfig1Door.Transparency)) < 0.01f && this.MirroredConfig1DoorTransparencyTarget == level.MirroredConfig1DoorTransparencyTarget && Math.Abs((float)(this.MirroredConfig2DoorTransparency - level.MirroredConfig2Door.Transparency)) < 0.01f && this.MirroredConfig2DoorTransparencyTarget == level.MirroredConfig2DoorTransparencyTarget && Math.Abs((float)(this.MirroredConfig3DoorTransparency - level.MirroredConfig3Door.Transparency)) < 0.01f && this.MirroredConfig3DoorTransparencyTarget == level.MirroredConfig3DoorTransparencyTarget && Math.Abs((float)(this.MirroredConfig4DoorLeftTransparency - level.MirroredConfig4DoorLeft.Transparency)) < 0.01f && this.MirroredConfig4DoorLeftTransparencyTarget == level.MirroredConfig4DoorLeftTransparencyTarget && Math.Abs((float)(this.MirroredConfig4DoorRightTransparency - level.MirroredConfig4DoorRight.Transparency)) < 0.01f && this.MirroredConfig4DoorRightTransparencyTarget == level.MirroredConfig4DoorRightTransparencyTarget;
        }
    }
}
