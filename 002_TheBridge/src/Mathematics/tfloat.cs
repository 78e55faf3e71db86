using Microsoft.Xna.Framework;
using TheBridge.Clock;

namespace TheBridge.Mathematics
{
    /// <summary> Represents a <see cref="float"/> with built in transformation capabilities. </summary>
    internal class tfloat
    {
        // ReSharper disable InconsistentNaming
        public bool IsTransitioning;
        /// <summary>
        /// Time in clock ticks when the current transition began, read from whichever clock
        /// useRealTime picks.
        /// </summary>
        public long LaunchTime;
        public float Previous;
        public float Target;
        public float Value;
        // ReSharper restore InconsistentNaming

        private long duration;

        private bool useRealTime;
        private TransitionType transitionType;

        /// <summary> Create a new <see cref="tfloat"/> using the provided value. </summary>
        /// <param name="value"> The <see cref="float"/> to wrap. </param>
        public tfloat(float value)
        {
            Value = value;
            Target = value;
            Previous = value;
            useRealTime = false;
            IsTransitioning = false;
            LaunchTime = 0L;
            duration = 0L;
            transitionType = TransitionType.Linear;
        }

        /// <summary> Interpolate between <see cref="Value"/> and <paramref name="target"/> over the specified time interval. </summary>
        /// <param name="target"> <see cref="Value"/> the <see cref="tfloat"/> should attempt to achieve. </param>
        /// <param name="duration"> Time, in seconds, that the transformation should take. </param>
        /// <param name="useRealTime"> Determine whether to use probabilistic game time rather than actual time, that is, should the transition occur even while the game is paused. </param>
        /// <param name="transitionType"> The form of the interpolation to use. </param>
        public void GoTo(float target, float duration, bool useRealTime, TransitionType transitionType)
        {
            this.transitionType = transitionType;
            Previous = Value;
            Target = target;
            // Seconds become ticks; the extra tick keeps duration above zero so the division in
            // Update and GetPercentageDone never divides by zero.
            this.duration = (long) (System.Math.Abs(duration)*1e7f + 1);
            this.useRealTime = useRealTime;
            IsTransitioning = true;
            // LaunchTime and every later reading must come from the same clock, or elapsed time is
            // meaningless.
            if (!useRealTime)
                LaunchTime = GameClock.Now;
            else
                LaunchTime = GameClock.DTNow;
        }

        /// <summary> Interpolate between <see cref="Value"/> and <paramref name="target"/> over the specified time interval. </summary>
        /// <param name="target"> <see cref="Value"/> the <see cref="tfloat"/> should attempt to achieve. </param>
        /// <param name="duration"> Time, in seconds, that the transformation should take. </param>
        /// <param name="useRealTime"> Determine whether to use probabilistic game time rather than actual time, that is, should the transition occur even while the game is paused. </param>
        public void GoTo(float target, float duration, bool useRealTime)
        {
            GoTo(target, duration, useRealTime, TransitionType.Linear);
        }

        /// <summary> Interpolate between <see cref="Value"/> and <paramref name="target"/> over the specified time interval. </summary>
        /// <param name="target"> <see cref="Value"/> the <see cref="tfloat"/> should attempt to achieve. </param>
        /// <param name="duration"> Time, in seconds, that the transformation should take. </param>
        public void GoTo(float target, float duration)
        {
            GoTo(target, duration, false);
        }

        /// <summary> Interpolate between <see cref="Value"/> and <paramref name="target"/> over the specified time interval. </summary>
        /// <param name="target"> <see cref="Value"/> the <see cref="tfloat"/> should attempt to achieve. </param>
        /// <param name="duration"> Time, in seconds, that the transformation should take. </param>
        /// <param name="transitionType"> The form of the interpolation to use. </param>
        public void GoTo(float target, float duration, TransitionType transitionType)
        {
            GoTo(target, duration, false, transitionType);
        }

        /// <summary> Percentage from 0 to 1 that the <see cref="tfloat"/> has changed. </summary>
        /// <returns> Percentage from 0 to 1 that the <see cref="tfloat"/> has changed. </returns>
        public float GetPercentageDone()
        {
            var now = useRealTime ? GameClock.DTNow : GameClock.Now;
            now = now - LaunchTime;

            // With a zero duration after Set, dividing by it gives infinity or NaN before the
            // clamp.
            return MathHelper.Clamp((float) now/duration, 0f, 1f);
        }

        /// <summary> Update the current interpolation, if done transforming, set <see cref="Previous"/> equal to <see cref="Value"/>, set <see cref="IsTransitioning"/> <value> false. </value> </summary>
        public void Update()
        {
            long now = useRealTime ? GameClock.DTNow : GameClock.Now;

            // The transition ends once the time is up, with the value placed exactly on the
            // target; until then the interpolation runs again.
            if (now >= LaunchTime + duration)
            {
                Value = Target;
                Previous = Value;
                IsTransitioning = false;
                return;
            }

            if (!IsTransitioning)
                IsTransitioning = true;

            switch (transitionType)
            {
                case TransitionType.Linear:
                    // Progress is clamped, so updates after the end hold Value at Target.
                    Value = MathHelper.Lerp(Previous, Target, MathHelper.Clamp((float) (now - LaunchTime)/duration, 0f, 1f));
                    break;
                case TransitionType.Cubic:
                    // SmoothStep eases in and out over the same clamped progress as the linear
                    // case.
                    Value = MathHelper.SmoothStep(Previous, Target, MathHelper.Clamp((float) (now - LaunchTime)/duration, 0f, 1f));
                    break;
            }
        }

        /// <summary> Manually change the <see cref="tfloat"/> so that no interpolation exists. </summary>
        /// <param name="value"> The value to assign to <see cref="Value"/> and <see cref="Target"/>. </param>
        public void Set(float value)
        {
            // Previous and IsTransitioning stay unchanged; the next Update sees Value equal to
            // Target and clears them.
            Value = value;
            Target = value;
            LaunchTime = useRealTime ? GameClock.DTNow : GameClock.Now;
            // A zero duration lets that next Update finish at once.
            duration = 0L;
        }
    }
}
