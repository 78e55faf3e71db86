using System;

namespace TheBridge.Mathematics
{
    public static class MathUtilities
    {

        /// <summary> Used to generate interpolation between values. </summary>
        /// <param name="x"> Value from 0 to 1 </param>
        /// <returns> 0 to 255, which is the amount of interpolation</returns>
        public static float GetFakeLogistic(float x)
        {
            // Computes (x/2)^4 * (1 - x/2)^4 * 256; at x = 1 this is 0.0625 * 0.0625 * 256 = 1,
            // its peak, and it is 0 at x = 0 and x = 2.
            x *= 0.5f;
            var xm1 = 1f - x;

            x *= x;
            x *= x;
            xm1 *= xm1;
            xm1 *= xm1;

            return x*xm1*256f;
        }

        /// <summary> Convert a value in the range of 0 to 1 to one that has a guassian-like distribution. </summary>
        /// <param name="x"> Value to distribute. </param>
        /// <returns> Adjusted input. </returns>
        public static float GetFakeGuassian(float x)
        {
            // Doubling x maps 0 to 1 onto 0 to 2, so the curve rises and falls over the input
            // range and peaks at 0.5.
            return GetFakeLogistic(2f*x);
        }
    }
}
