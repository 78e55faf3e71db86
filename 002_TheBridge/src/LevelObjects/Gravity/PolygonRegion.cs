/*
 * Point-in-region test for a polygon placed in the level. The constructor moves the given vertices
 * so their centroid lands on center, then SetRectangle decides whether a cheaper axis-aligned box
 * test can stand in for the full polygon test that IsInsideRegion otherwise uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FarseerPhysics.Collision;
using FarseerPhysics.Common;
using Microsoft.Xna.Framework;
using TheBridge.Levels;

namespace TheBridge.LevelObjects.Gravity
{
    internal class PolygonRegion : LevelObject
    {
        public Vertices region;
        private bool isRectangle;
        private AABB rectangle;

        public bool AlignCameraWithPlayerOrientation;
        public Vector2 Center;

        public PolygonRegion(Level level, float layerDepth, Vertices vertices, Vector2 center, bool alignCameraWithPlayerOrientation) : base(level, layerDepth)
        {
            AlignCameraWithPlayerOrientation = alignCameraWithPlayerOrientation;
            
            region = new Vertices();
            Center = center;
            // Adding the same shift to every vertex keeps the shape but recenters it on center.
            Vector2 shift = center - vertices.GetCentroid();
            for (int i = 0; i < vertices.Count; i++)
            {
                region.Add(vertices[i] + shift);
            }
            SetRectangle();
        }

        /// <summary>
        /// Call again after changing region. Only four-vertex shapes qualify, either with exactly
        /// two distinct X and two distinct Y values or with an area within 2% of their bounding
        /// box.
        /// </summary>
        public void SetRectangle()
        {
            //reset
            isRectangle = false;
            if (region.Count != 4) return;
            List<float> uniqueXs = new List<float>();
            List<float> uniqueYs = new List<float>();
            for (int i = 0; i < region.Count; i++)
            {
                Vector2 vert = region[i];
                if (!uniqueXs.Contains(vert.X))
                {
                    uniqueXs.Add(vert.X);
                }
                if (!uniqueYs.Contains(vert.Y))
                {
                    uniqueYs.Add(vert.Y);
                }
            }
            AABB collisionBox = region.GetCollisionBox();

            if (uniqueXs.Count != 2 || uniqueYs.Count != 2)
            {
                // Extents are half-sizes, so a 10 by 20 box has extents 5 and 10 and area 5 * 10 *
                // 4 = 200.
                float collisionArea = collisionBox.Extents.X * collisionBox.Extents.Y * 4.0f;
                float verticesArea = region.GetArea();
                // Shapes with zero area stay on the polygon test.
                if (verticesArea == 0 || collisionArea == 0)
                {
                    return;
                }
                if (collisionArea / verticesArea > 1.02f || verticesArea / collisionArea > 1.02f)
                {
                    return;
                }
            }
            isRectangle = true;
            rectangle = collisionBox;
        }


        public virtual bool IsInsideRegion(ref Vector2 worldPoint)
        {
            if (isRectangle)
            {
                return rectangle.Contains(ref worldPoint);
            }
            else
            {
                return region.PointInPolygon(ref worldPoint);
            }
        }
    }
}
