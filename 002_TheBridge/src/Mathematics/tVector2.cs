using Microsoft.Xna.Framework;

namespace TheBridge.Mathematics
{
    /// <summary> Represents a <see cref="Vector2"/> with built in transformation capabilities. </summary>
    internal class tVector2
    {
        /// <summary>
        /// Each axis keeps its own timing, type and clock; only the GoTo overloads here start both
        /// with the same settings.
        /// </summary>
        public tfloat X;
        public tfloat Y;

        /// <summary> Create a new <see cref="tVector2"/> using the provided values. </summary>
        /// <param name="x"> X value. </param>
        /// <param name="y"> Y value. </param>
        public tVector2(float x, float y)
        {
            X = new tfloat(x);
            Y = new tfloat(y);
        }
        
        /// <summary>
        /// Reports true while either axis is still moving; setting it writes both axes.
        /// </summary>
        public bool IsTransitioning { get { return X.IsTransitioning || Y.IsTransitioning; } set { X.IsTransitioning = value; Y.IsTransitioning = value; } }

        /// <summary>
        /// Setting the target only changes the fields and starts no transition; the next Update
        /// interpolates toward it from Previous with the axis's current timing.
        /// </summary>
        public Vector2 Target { get { return new Vector2(X.Target, Y.Target); } set { X.Target = value.X; Y.Target = value.Y; } }
        public Vector2 Value { get { return new Vector2(X.Value, Y.Value); } }
        public Vector2 Previous { get { return new Vector2(X.Previous, Y.Previous); } set { X.Previous = value.X; Y.Previous = value.Y; } }

        /// <summary> Interpolate between <see cref="Value"/> and the location represented by <paramref name="xTarget"/> and <paramref name="yTarget"/> over the specified time interval. </summary>
        /// <param name="xTarget"> <see cref="Value"/>.X the <see cref="tVector2"/> should attempt to achieve. </param>
        /// <param name="yTarget"> <see cref="Value"/>.Y the <see cref="tVector2"/> should attempt to achieve. </param>
        /// <param name="duration"> Time, in seconds, that the transformation should take. </param>
        public void GoTo(float xTarget, float yTarget, float duration)
        {
            // These overloads always use game time and linear interpolation.
            X.GoTo(xTarget, duration);
            Y.GoTo(yTarget, duration);
        }

        /// <summary> Interpolate between <see cref="Value"/> and the location represented by <paramref name="xTarget"/> and<paramref name="yTarget"/> over the specified time interval. </summary>
        /// <param name="xTarget"> <see cref="Value"/>.X the <see cref="tVector2"/> should attempt to achieve. </param>
        /// <param name="yTarget"> <see cref="Value"/>.Y the <see cref="tVector2"/> should attempt to achieve. </param>
        /// <param name="duration"> Time, in seconds, that the transformation should take. </param>
        /// <param name="useRealTime"> Determine whether to use probabilistic game time rather than actual time, that is, should the transition occur even while the game is paused. </param>
        /// <param name="transitionType"> The form of the interpolation to use. </param>
        public void GoTo(float xTarget, float yTarget, float duration, bool useRealTime, TransitionType transitionType)
        {
            X.GoTo(xTarget, duration, useRealTime, transitionType);
            Y.GoTo(yTarget, duration, useRealTime, transitionType);
        }

        /// <summary> Manually change the <see cref="tVector2"/> so that no interpolation exists. </summary>
        /// <param name="xValue"> The value to assign to <see cref="Value"/>.X and <see cref="Target"/>.X. </param>
        /// <param name="yValue"> The value to assign to <see cref="Value"/>.Y and <see cref="Target"/>.Y. </param>
        public void Set(float xValue, float yValue)
        {
            X.Set(xValue);
            Y.Set(yValue);
        }

        /// <summary> Update the current interpolation, if done transforming, set <see cref="Previous"/> equal to <see cref="Value"/>, set <see cref="IsTransitioning"/> <value> false.</value> </summary>
        public void Update()
        {
            X.Update();
            Y.Update();
        }
    }
}
