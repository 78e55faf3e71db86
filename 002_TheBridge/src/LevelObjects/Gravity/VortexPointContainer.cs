using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using TheBridge.Rendering;
using TheBridge.Input;
using TheBridge.Clock;
using TheBridge.GameElements;

namespace TheBridge.LevelObjects.Gravity
{
    /// <summary>
    /// Keeps two lists of points, world and unused, with a point moved out of the unused list when
    /// added to the world list; TotalPoints counts both.
    /// </summary>
    class VortexPointContainer
    {
        #region Initialization

        /// <summary>
        /// Initializes the VortexPointContainer. Automatically creates the lists for the unused/world lists of Vector2s
        /// </summary>
        public VortexPointContainer()
        {
            TotalPoints = 0;
            UnusedPoints = new List<Vector2>(128);
            WorldPoints = new List<Vector2>(128);
        }

        #endregion
        #region Fields

        /// <summary>
        /// A list of points that are not currently in the world
        /// </summary>
        public List<Vector2> UnusedPoints;

        /// <summary>
        /// The total amount of points in this container
        /// </summary>
        public int TotalPoints;

        /// <summary>
        /// The list of vector2 points that currently reside in the world and make up the points of a set of vertices for xna and farseer
        /// </summary>
        public List<Vector2> WorldPoints;

        #endregion

        #region Mutators

        /// <summary>
        /// Clears all of the points in this container
        /// </summary>
        public void Clear()
        {
            TotalPoints = 0;
            UnusedPoints.Clear();
            WorldPoints.Clear();
        }

        /// <summary>
        /// Adds a point to the world point vector2 list
        /// </summary>
        public void Add(Vector2 worldPoint)
        {
            // The world-list duplicate check uses exact Vector2 equality, while the unused-list
            // lookups match within 0.001 per axis.
            if (!WorldPoints.Contains(worldPoint))
            {
                WorldPoints.Add(worldPoint);
                TotalPoints++;
            }

            // A point promoted to the world list is taken out of the unused list, so net
            // TotalPoints stays the same for it; only the first match is removed.
            if (ContainsUnusedPoint(worldPoint))
            {
                for (int i = 0; i < UnusedPoints.Count; i++)
                {
                    if (Math.Abs(UnusedPoints[i].X - worldPoint.X) < .001 && Math.Abs(UnusedPoints[i].Y - worldPoint.Y) < .001)
                    {
                        UnusedPoints.RemoveAt(i);
                        TotalPoints--;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Adds a point to the unused list
        /// </summary>
        public void AddUnusedPoint(Vector2 worldPoint)
        {
            // A point already in either list, within 0.001, is not added again.
            if (!ContainsUnusedPoint(worldPoint) && !Contains(worldPoint))
            {
                UnusedPoints.Add(worldPoint);
                TotalPoints++;
            }
        }

        #endregion

        #region Queries
        /// <summary>
        /// Determines if the unused point list contains the given point
        /// </summary>
        public bool ContainsUnusedPoint(Vector2 worldPoint)
        {
            for (int i = 0; i < UnusedPoints.Count; i++)
            {
                Vector2 currentPoint = UnusedPoints[i];
                if (Math.Abs(currentPoint.X - worldPoint.X) < .001 && Math.Abs(currentPoint.Y - worldPoint.Y) < .001)
                {
                    return true;
                }
            }
            return false;

        }

        /// <summary>
        /// Determines if the point is in the world point list
        /// </summary>
        public bool Contains(Vector2 worldPoint)
        {
            for (int i = 0; i < WorldPoints.Count; i++)
            {
                Vector2 currentPoint = WorldPoints[i];
                if (Math.Abs(worldPoint.X - currentPoint.X) < .001f && Math.Abs(worldPoint.Y - currentPoint.Y) < .001f)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion
    }
}
