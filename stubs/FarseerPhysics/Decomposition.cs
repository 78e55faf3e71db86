// Replaces part of the physics engine for this game (written from the game's calls): splitting a
// concave outline into convex pieces by ear clipping, then joining neighbouring pieces while the
// union stays convex.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Common.Decomposition
{
    internal static class EarclipDecomposer
    {
        /// <summary>
        /// Convex pieces of a simple polygon of either winding. The input is not changed.
        /// </summary>
        public static List<Vertices> ConvexPartition(Vertices polygon)
        {
            List<Vector2> points = new List<Vector2>();
            foreach (Vector2 p in polygon)
            {
                if (points.Count == 0 || Vector2.DistanceSquared(points[points.Count - 1], p) > 1e-6f)
                {
                    points.Add(p);
                }
            }
            while (points.Count > 1 && Vector2.DistanceSquared(points[0], points[points.Count - 1]) <= 1e-6f)
            {
                points.RemoveAt(points.Count - 1);
            }
            List<Vertices> pieces = new List<Vertices>();
            if (points.Count < 3)
            {
                pieces.Add(new Vertices(points));
                return pieces;
            }
            if (new Vertices(points).GetSignedArea() < 0f)
            {
                points.Reverse();
            }

            while (points.Count > 3)
            {
                int n = points.Count;
                int ear = -1;
                for (int i = 0; i < n && ear < 0; i++)
                {
                    Vector2 a = points[(i + n - 1) % n], b = points[i], c = points[(i + 1) % n];
                    float turn = MathUtils.Cross(b - a, c - b);
                    if (Math.Abs(turn) < 1e-5f)
                    {
                        // A straight or doubled-back vertex adds no area: drop it.
                        ear = i;
                        break;
                    }
                    if (turn < 0f)
                    {
                        continue;
                    }
                    bool empty = true;
                    for (int j = 0; j < n && empty; j++)
                    {
                        Vector2 p = points[j];
                        if (p != a && p != b && p != c && InTriangle(p, a, b, c))
                        {
                            empty = false;
                        }
                    }
                    if (empty)
                    {
                        pieces.Add(new Vertices(new[] { a, b, c }));
                        ear = i;
                    }
                }
                if (ear < 0)
                {
                    // No ear in a self-crossing outline: the rest becomes one piece (its hull).
                    break;
                }
                points.RemoveAt(ear);
            }
            if (new Vertices(points).GetArea() > 1e-5f)
            {
                pieces.Add(new Vertices(points));
            }
            Merge(pieces);
            return pieces;
        }

        private static bool InTriangle(Vector2 p, Vector2 a, Vector2 b, Vector2 c)
        {
            return MathUtils.Cross(b - a, p - a) >= 0f && MathUtils.Cross(c - b, p - b) >= 0f && MathUtils.Cross(a - c, p - c) >= 0f;
        }

        private static bool IsConvex(List<Vector2> polygon)
        {
            int n = polygon.Count;
            for (int i = 0; i < n; i++)
            {
                Vector2 a = polygon[(i + n - 1) % n], b = polygon[i], c = polygon[(i + 1) % n];
                if (MathUtils.Cross(b - a, c - b) < -1e-4f)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Joins two pieces that share an edge whenever the union is convex.
        /// </summary>
        private static void Merge(List<Vertices> pieces)
        {
            bool merged = true;
            while (merged)
            {
                merged = false;
                for (int i = 0; i < pieces.Count && !merged; i++)
                {
                    for (int j = i + 1; j < pieces.Count && !merged; j++)
                    {
                        Vertices union = Join(pieces[i], pieces[j]);
                        if (union != null && IsConvex(union))
                        {
                            pieces[i] = union;
                            pieces.RemoveAt(j);
                            merged = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The outline of p and q if q runs along an edge of p backwards, else null.
        /// </summary>
        private static Vertices Join(Vertices p, Vertices q)
        {
            for (int i = 0; i < p.Count; i++)
            {
                Vector2 a = p[i], b = p[(i + 1) % p.Count];
                for (int j = 0; j < q.Count; j++)
                {
                    if (q[j] == b && q[(j + 1) % q.Count] == a)
                    {
                        Vertices union = new Vertices();
                        for (int k = 0; k <= i; k++)
                        {
                            union.Add(p[k]);
                        }
                        // q from after a round to before b.
                        for (int k = 2; k < q.Count; k++)
                        {
                            union.Add(q[(j + k) % q.Count]);
                        }
                        for (int k = i + 1; k < p.Count; k++)
                        {
                            union.Add(p[k]);
                        }
                        return union;
                    }
                }
            }
            return null;
        }
    }
}
