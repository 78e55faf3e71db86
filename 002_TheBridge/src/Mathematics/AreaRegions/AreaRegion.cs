using System;
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace TheBridge.Mathematics.AreaRegions
{
    /// <summary>
    /// Base for shapes that can test whether a point lies inside them and fill a point with a
    /// random position inside them; points pass by ref so no Vector2 copies are made.
    /// </summary>
    internal abstract class AreaRegion
    {
        public abstract bool Contains(ref Vector2 point);
        public abstract void RandomPoint(ref Vector2 point, Random random);
    }

    /// <summary> An infinitely wide area region. </summary>
    internal class InfiniteArea : AreaRegion
    {
        public override bool Contains(ref Vector2 point)
        {
            return true;
        }

        public override void RandomPoint(ref Vector2 point, Random random)
        {
            // Starting at MinValue/2 and adding up to MaxValue spans the float range from about
            // -MaxValue/2 to +MaxValue/2 without overflowing to infinity.
            point.X = float.MinValue / 2f + (float)random.NextDouble() * float.MaxValue;
            point.Y = float.MinValue / 2f + (float)random.NextDouble() * float.MaxValue;
        }
    }

    /// <summary> A rectangular area region. </summary>
    internal class RectangleArea : AreaRegion
    {
        private readonly float left, right, top, bottom;

        /// <summary> Create a new rectangular area using the provided parameters. </summary>
        /// <param name="left"> The x-coordinate of the left side of the rectangle. </param>
        /// <param name="top"> The y-coordinate of the top side of the rectangle. </param>
        /// <param name="width"> The width of the rectangle. </param>
        /// <param name="height"> The height of the rectangle. </param>
        public RectangleArea(float left, float top, float width, float height)
        {
            // Right and bottom are stored instead of width and height so Contains needs only
            // comparisons; a negative width or height makes Contains return false for every point.
            this.left = left;
            this.top = top;
            right = left + width;
            bottom = top + height;
        }

        public override bool Contains(ref Vector2 point)
        {
            // Edges count as inside: a point exactly on left, right, top or bottom is contained.
            if (point.X < left || point.Y < top || point.X > right || point.Y > bottom)
                return false;

            return true;
        }

        public override void RandomPoint(ref Vector2 point, Random random)
        {
            // NextDouble is below 1, so the far edges are never produced, though Contains accepts
            // them.
            point.X = left + (float)random.NextDouble() * (right - left);
            point.Y = top + (float)random.NextDouble() * (bottom - top);
        }
    }

    /// <summary> A circular area region. </summary>
    internal class CircleArea : AreaRegion
    {
        public Vector2 center;
        private readonly float radiusSq, radius;

        /// <summary> Create a new circular area using the provided values. </summary>
        public CircleArea(Vector2 center, float radius)
        {
            this.center = center;
            this.radius = radius;
            // The squared radius is kept so Contains can compare against LengthSquared and skip a
            // square root.
            radiusSq = radius * radius;
        }

        public override bool Contains(ref Vector2 point)
        {
            return (point - center).LengthSquared() <= radiusSq;
        }

        public override void RandomPoint(ref Vector2 point, Random random)
        {
            float angle = (float)random.NextDouble() * MathHelper.TwoPi;
            // The radius is drawn uniformly, so points cluster toward the centre rather than
            // spreading evenly over the area.
            float rad = (float)random.NextDouble() * radius;
            point.X = center.X + (float)(rad * Math.Cos(angle));
            point.Y = center.Y + (float)(rad * Math.Sin(angle));
        }
    }

    /// <summary> An area contingent upon the containment of elements within the mesh of other <see cref=" AreaRegion"/>s. </summary>
    internal class ContainingArea : List<AreaRegion>
    {
        /// <summary> Create an empty <see cref="ContainingArea"/>. </summary>
        public ContainingArea()
        {

        }

        /// <summary> Create a new <see cref="ContainingArea"/> using the provided <see cref="AreaRegion"/> as a foundation. </summary>
        /// <param name="areaRegion"> <see cref="AreaRegion"/> with which to seed the <see cref="ContainingArea"/>. </param>
        public ContainingArea(AreaRegion areaRegion)
        {
            Add(areaRegion);
        }

        /// <summary> Calculate if the provided <see cref="Vector2"/> is located within any member <see cref="AreaRegion"/>. </summary>
        /// <param name="point"> The point to test. </param>
        /// <returns> Whether the point is contained within this <see cref="ContainingArea"/>. </returns>
        public bool Contains(ref Vector2 point)
        {
            // An empty list contains no point.
            for (int i = 0; i < Count; i++)
                if (this[i].Contains(ref point))
                    return true;

            return false;
        }

        public bool Contains(Vector2 point)
        {
            return Contains(ref point);
        }

        public void RandomPoint(ref Vector2 point, Random random, int index)
        {
            // The index wraps with modulo, so any non-negative index picks a member; an empty list
            // makes Count zero and the modulo throws.
            this[index % Count].RandomPoint(ref point, random);
        }
    }
}
