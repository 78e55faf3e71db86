// Replaces part of the physics engine for this game (written from the game's calls): the circle,
// convex polygon and edge shapes, with their mass, bounds, point tests and ray casts.
using System;
using System.Collections.Generic;
using FarseerPhysics.Collision;
using FarseerPhysics.Common;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Collision.Shapes
{
    /// <summary>
    /// A shape in its body's frame, in pixels. Shapes never change after creation, so several
    /// fixtures may share one.
    /// </summary>
    internal abstract class Shape
    {
        public float Density { get; protected set; }

        public abstract Shape Clone();

        /// <summary>
        /// Mass (density x area), the centre of mass and the rotational inertia about the body origin.
        /// </summary>
        public abstract void ComputeMass(out float mass, out Vector2 center, out float inertia);

        public abstract void ComputeAABB(ref Transform xf, out AABB aabb);

        public abstract bool TestPoint(ref Transform xf, Vector2 point);

        /// <summary>
        /// A world-space ray cast. A ray that starts inside the shape reports no hit.
        /// </summary>
        public abstract bool RayCast(out RayCastOutput output, ref RayCastInput input, ref Transform xf);
    }

    internal class CircleShape : Shape
    {
        public float Radius;
        public Vector2 Position;

        public CircleShape(float radius, float density)
        {
            Radius = radius;
            Density = density;
        }

        public override Shape Clone()
        {
            return new CircleShape(Radius, Density) { Position = Position };
        }

        public override void ComputeMass(out float mass, out Vector2 center, out float inertia)
        {
            mass = Density * MathHelper.Pi * Radius * Radius;
            center = Position;
            inertia = mass * (0.5f * Radius * Radius + Position.LengthSquared());
        }

        public override void ComputeAABB(ref Transform xf, out AABB aabb)
        {
            Vector2 c = xf.Apply(Position);
            aabb = new AABB(c - new Vector2(Radius), c + new Vector2(Radius));
        }

        public override bool TestPoint(ref Transform xf, Vector2 point)
        {
            return Vector2.DistanceSquared(xf.Apply(Position), point) <= Radius * Radius;
        }

        public override bool RayCast(out RayCastOutput output, ref RayCastInput input, ref Transform xf)
        {
            output = new RayCastOutput();
            Vector2 s = input.Point1 - xf.Apply(Position);
            float b = s.LengthSquared() - Radius * Radius;
            Vector2 d = input.Point2 - input.Point1;
            float c = Vector2.Dot(s, d);
            float rr = d.LengthSquared();
            float sigma = c * c - rr * b;
            if (b < 0f || sigma < 0f || rr < 1e-12f)
            {
                return false;
            }
            float a = -(c + (float)Math.Sqrt(sigma));
            if (a < 0f || a > input.MaxFraction * rr)
            {
                return false;
            }
            output.Fraction = a / rr;
            output.Normal = Vector2.Normalize(s + output.Fraction * d);
            return true;
        }
    }

    /// <summary>
    /// A convex polygon: the convex hull of the given points, turning from +x towards +y. Two points
    /// make a segment.
    /// </summary>
    internal class PolygonShape : Shape
    {
        public readonly Vector2[] Vertices;
        public readonly Vector2[] Normals;

        public PolygonShape(Vertices vertices, float density)
        {
            Density = density;
            Vertices = ConvexHull(vertices);
            int n = Vertices.Length;
            Normals = new Vector2[n];
            for (int i = 0; i < n; i++)
            {
                Vector2 edge = Vertices[(i + 1) % n] - Vertices[i];
                Normals[i] = edge.LengthSquared() > 0f ? Vector2.Normalize(new Vector2(edge.Y, -edge.X)) : Vector2.UnitY;
            }
        }

        public override Shape Clone()
        {
            return new PolygonShape(new Vertices(Vertices), Density);
        }

        private static Vector2[] ConvexHull(IList<Vector2> points)
        {
            List<Vector2> sorted = new List<Vector2>(points);
            sorted.Sort((a, b) => a.X != b.X ? a.X.CompareTo(b.X) : a.Y.CompareTo(b.Y));
            List<Vector2> hull = new List<Vector2>();
            for (int pass = 0; pass < 2; pass++)
            {
                int start = hull.Count;
                for (int i = 0; i < sorted.Count; i++)
                {
                    Vector2 p = sorted[pass == 0 ? i : sorted.Count - 1 - i];
                    while (hull.Count >= start + 2 &&
                           MathUtils.Cross(hull[hull.Count - 1] - hull[hull.Count - 2], p - hull[hull.Count - 2]) <= 1e-4f)
                    {
                        hull.RemoveAt(hull.Count - 1);
                    }
                    hull.Add(p);
                }
                hull.RemoveAt(hull.Count - 1);
            }
            // Near-duplicate points would give edges without a direction.
            for (int i = hull.Count - 1; i > 0 && hull.Count > 1; i--)
            {
                if (Vector2.DistanceSquared(hull[i], hull[(i + 1) % hull.Count]) < 1e-6f)
                {
                    hull.RemoveAt(i);
                }
            }
            if (hull.Count == 0 && sorted.Count > 0)
            {
                hull.Add(sorted[0]);
            }
            return hull.ToArray();
        }

        public override void ComputeMass(out float mass, out Vector2 center, out float inertia)
        {
            float area = 0f;
            float inertiaSum = 0f;
            Vector2 c = Vector2.Zero;
            for (int i = 0; i < Vertices.Length; i++)
            {
                Vector2 a = Vertices[i];
                Vector2 b = Vertices[(i + 1) % Vertices.Length];
                float cross = MathUtils.Cross(a, b);
                area += cross / 2f;
                c += cross * (a + b) / 6f;
                inertiaSum += cross / 12f * (a.LengthSquared() + Vector2.Dot(a, b) + b.LengthSquared());
            }
            mass = Density * area;
            inertia = Density * inertiaSum;
            if (area > 1e-6f)
            {
                center = c / area;
                return;
            }
            center = Vector2.Zero;
            foreach (Vector2 v in Vertices)
            {
                center += v / Vertices.Length;
            }
        }

        /// <summary>
        /// The box bounds only the transformed vertices, with no skin radius added, unlike
        /// Farseer's PolygonShape, which pads its box by the shape's Radius
        /// (Settings.PolygonRadius).
        /// </summary>
        public override void ComputeAABB(ref Transform xf, out AABB aabb)
        {
            Vector2 min = new Vector2(float.MaxValue);
            Vector2 max = new Vector2(-float.MaxValue);
            for (int i = 0; i < Vertices.Length; i++)
            {
                Vector2 v = xf.Apply(Vertices[i]);
                min = Vector2.Min(min, v);
                max = Vector2.Max(max, v);
            }
            aabb = new AABB(min, max);
        }

        public override bool TestPoint(ref Transform xf, Vector2 point)
        {
            if (Vertices.Length < 3)
            {
                return false;
            }
            Vector2 local = xf.ApplyInverse(point);
            for (int i = 0; i < Vertices.Length; i++)
            {
                if (Vector2.Dot(Normals[i], local - Vertices[i]) > 0f)
                {
                    return false;
                }
            }
            return true;
        }

        public override bool RayCast(out RayCastOutput output, ref RayCastInput input, ref Transform xf)
        {
            output = new RayCastOutput();
            if (Vertices.Length < 2)
            {
                return false;
            }
            Vector2 p1 = xf.ApplyInverse(input.Point1);
            Vector2 d = xf.ApplyInverse(input.Point2) - p1;
            float lower = 0f;
            float upper = input.MaxFraction;
            int index = -1;
            for (int i = 0; i < Vertices.Length; i++)
            {
                float numerator = Vector2.Dot(Normals[i], Vertices[i] - p1);
                float denominator = Vector2.Dot(Normals[i], d);
                if (denominator == 0f)
                {
                    if (numerator < 0f)
                    {
                        return false;
                    }
                }
                else if (denominator < 0f && numerator < lower * denominator)
                {
                    lower = numerator / denominator;
                    index = i;
                }
                else if (denominator > 0f && numerator < upper * denominator)
                {
                    upper = numerator / denominator;
                }
                if (upper < lower)
                {
                    return false;
                }
            }
            if (index < 0)
            {
                return false;
            }
            if (Vertices.Length == 2)
            {
                // A segment has no side faces: the hit must fall between its ends.
                Vector2 along = Vertices[1] - Vertices[0];
                float t = Vector2.Dot(p1 + lower * d - Vertices[0], along);
                if (t < 0f || t > along.LengthSquared())
                {
                    return false;
                }
            }
            output.Fraction = lower;
            output.Normal = MathUtils.Rotate(Normals[index], xf.Angle);
            return true;
        }
    }

    /// <summary>
    /// A segment between two points.
    /// </summary>
    internal class EdgeShape : PolygonShape
    {
        /// <summary>
        /// Here an edge is a two-point PolygonShape, so it passes as a PolygonShape and takes its
        /// mass, bounds, point test and ray cast from that class, unlike Farseer, where EdgeShape
        /// derives from Shape directly.
        /// </summary>
        public EdgeShape()
            : this(Vector2.Zero, Vector2.UnitX)
        {
        }

        public EdgeShape(Vector2 vertex1, Vector2 vertex2)
            : base(new Vertices(new[] { vertex1, vertex2 }), 0f)
        {
        }
    }
}
