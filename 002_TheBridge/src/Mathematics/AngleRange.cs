/*
 * Holds a list of angle intervals in radians, each normalised into [0, 2π). IsInRange returns true
 * when no intervals exist, or when any interval contains the normalised value, including intervals
 * that wrap past zero.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace TheBridge.Mathematics
{
    class AngleRange
    {
        readonly List<Vector2> intervals;

        public AngleRange()
        {
            intervals = new List<Vector2>();
        }

        public void Add(float lowerBound, float upperBound)
        {
            // Adding 10000 full turns makes negative angles positive before %, which keeps the
            // dividend's sign in C#. For example, -π/2 becomes 3π/2.
            lowerBound = (lowerBound + MathHelper.TwoPi * 10000) % MathHelper.TwoPi;
            upperBound = (upperBound + MathHelper.TwoPi * 10000) % MathHelper.TwoPi;

            intervals.Add(new Vector2(lowerBound, upperBound));
        }

        public bool IsInRange(float value)
        {
            // An empty range places no restriction on the value.
            if (intervals.Count == 0)
                return true;

            value = (value + MathHelper.TwoPi * 10000) % MathHelper.TwoPi;
            for (int i = 0; i < intervals.Count; i++)
            {
                Vector2 range = intervals[i];

                if (range.X <= value && value <= range.Y)
                    return true;

                //Interval wraps around zero
                if (range.X > range.Y)
                {
                    if (range.X <= value || value <= range.Y)
                        return true;
                }
            }

            return false;
        }
    }
}
