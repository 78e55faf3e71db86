// Replaces part of the physics engine for this game (written from the game's calls): the common
// geometry types - Vertices, Transform, fixed arrays, HashSet, MathUtils, Path and PolygonTools.
using System;
using System.Collections.Generic;
using FarseerPhysics.Collision;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Common
{
    /// <summary>
    /// A polygon outline in pixels.
    /// </summary>
    internal class Vertices : List<Vector2>
    {
        public Vertices()
        {
        }

        public Vertices(IList<Vector2> vertices)
            : base(vertices)
        {
        }

        /// <summary>
        /// Twice the signed area; positive when the outline turns from +x towards +y.
        /// </summary>
        internal float GetSignedArea()
        {
            float area = 0f;
            for (int i = 0; i < Count; i++)
            {
                Vector2 a = this[i];
                Vector2 b = this[(i + 1) % Count];
                area += a.X * b.Y - a.Y * b.X;
            }
            return area / 2f;
        }

        public float GetArea()
        {
            return Math.Abs(GetSignedArea());
        }

        public Vector2 GetCentroid()
        {
            float area = GetSignedArea();
            if (Count == 0)
            {
                return Vector2.Zero;
            }
            if (Math.Abs(area) < 1e-6f)
            {
                Vector2 sum = Vector2.Zero;
                foreach (Vector2 v in this)
                {
                    sum += v;
                }
                return sum / Count;
            }
            Vector2 c = Vector2.Zero;
            for (int i = 0; i < Count; i++)
            {
                Vector2 a = this[i];
                Vector2 b = this[(i + 1) % Count];
                float cross = a.X * b.Y - a.Y * b.X;
                c += (a + b) * cross;
            }
            return c / (6f * area);
        }

        public AABB GetCollisionBox()
        {
            AABB box = new AABB(new Vector2(float.MaxValue), new Vector2(-float.MaxValue));
            foreach (Vector2 v in this)
            {
                box.LowerBound = Vector2.Min(box.LowerBound, v);
                box.UpperBound = Vector2.Max(box.UpperBound, v);
            }
            return box;
        }

        /// <summary>
        /// Even-odd crossing test.
        /// </summary>
        public bool PointInPolygon(ref Vector2 point)
        {
            bool inside = false;
            for (int i = 0, j = Count - 1; i < Count; j = i++)
            {
                Vector2 a = this[i];
                Vector2 b = this[j];
                if ((a.Y > point.Y) != (b.Y > point.Y) &&
                    point.X < (b.X - a.X) * (point.Y - a.Y) / (b.Y - a.Y) + a.X)
                {
                    inside = !inside;
                }
            }
            return inside;
        }

        public void Translate(ref Vector2 offset)
        {
            for (int i = 0; i < Count; i++)
            {
                this[i] += offset;
            }
        }

        public void Scale(ref Vector2 factor)
        {
            for (int i = 0; i < Count; i++)
            {
                this[i] *= factor;
            }
        }

        /// <summary>
        /// Rotates about the origin.
        /// </summary>
        public void Rotate(float radians)
        {
            for (int i = 0; i < Count; i++)
            {
                this[i] = MathUtils.Rotate(this[i], radians);
            }
        }
    }

    /// <summary>
    /// A body's pose: the origin and the angle.
    /// </summary>
    internal struct Transform
    {
        public Vector2 Position;
        public float Angle;

        public Vector2 Apply(Vector2 local)
        {
            return Position + MathUtils.Rotate(local, Angle);
        }

        public Vector2 ApplyInverse(Vector2 world)
        {
            return MathUtils.Rotate(world - Position, -Angle);
        }
    }

    internal struct FixedArray2<T>
    {
        private T _value0;
        private T _value1;

        public T this[int index]
        {
            // Any index other than 0 reads or writes the second slot in this stub, so an index of
            // 2 or -1 quietly reaches _value1; Farseer's FixedArray2 throws
            // IndexOutOfRangeException for any index outside 0 and 1, as FixedArray4 below does.
            get { return index == 0 ? _value0 : _value1; }
            set
            {
                if (index == 0)
                {
                    _value0 = value;
                }
                else
                {
                    _value1 = value;
                }
            }
        }
    }

    internal struct FixedArray4<T>
    {
        private T _value0;
        private T _value1;
        private T _value2;
        private T _value3;

        public T this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return _value0;
                    case 1: return _value1;
                    case 2: return _value2;
                    case 3: return _value3;
                    default: throw new IndexOutOfRangeException();
                }
            }
            set
            {
                switch (index)
                {
                    case 0: _value0 = value; break;
                    case 1: _value1 = value; break;
                    case 2: _value2 = value; break;
                    case 3: _value3 = value; break;
                    default: throw new IndexOutOfRangeException();
                }
            }
        }
    }

    internal class HashSet<T> : System.Collections.Generic.HashSet<T>
    {
    }

    internal static class MathUtils
    {
        public static float Cross(Vector2 a, Vector2 b)
        {
            return a.X * b.Y - a.Y * b.X;
        }

        /// <summary>
        /// The vector w x v for a scalar w.
        /// </summary>
        public static Vector2 Cross(float w, Vector2 v)
        {
            return new Vector2(-w * v.Y, w * v.X);
        }

        /// <summary>
        /// Rotates with the matrix [c -s; s c].
        /// </summary>
        public static Vector2 Rotate(Vector2 v, float radians)
        {
            float c = (float)Math.Cos(radians);
            float s = (float)Math.Sin(radians);
            return new Vector2(c * v.X - s * v.Y, s * v.X + c * v.Y);
        }

        /// <summary>
        /// The signed angle that turns a onto b.
        /// </summary>
        public static float VectorAngle(ref Vector2 a, ref Vector2 b)
        {
            return (float)Math.Atan2(Cross(a, b), Vector2.Dot(a, b));
        }

        public static bool IsValid(this Vector2 v)
        {
            return float.IsFinite(v.X) && float.IsFinite(v.Y);
        }
    }

    /// <summary>
    /// An open polyline of control points, along which PathManager places bodies.
    /// </summary>
    internal class Path
    {
        public readonly List<Vector2> ControlPoints = new List<Vector2>();

        /// <summary>
        /// Closed is stored, but neither GetLength nor GetPoint reads it, so a closed path gets no
        /// segment back to its first point; in Farseer a closed path adds that closing stretch to
        /// its length.
        /// </summary>
        public bool Closed { get; set; }

        public void Add(Vector2 controlPoint)
        {
            ControlPoints.Add(controlPoint);
        }

        /// <summary>
        /// Sums the straight distances between neighbouring control points, so (0,0), (3,4), (3,10)
        /// gives 5 + 6 = 11; Farseer's Path is a Catmull-Rom spline measured along its sampled
        /// curve, so its length differs from this polyline length wherever the points turn.
        /// </summary>
        public float GetLength()
        {
            float length = 0f;
            for (int i = 1; i < ControlPoints.Count; i++)
            {
                length += Vector2.Distance(ControlPoints[i - 1], ControlPoints[i]);
            }
            return length;
        }

        /// <summary>
        /// The point at the given arc length, and the unit direction of its segment.
        /// </summary>
        public Vector2 GetPoint(float distance, out Vector2 direction)
        {
            direction = Vector2.UnitX;
            for (int i = 1; i < ControlPoints.Count; i++)
            {
                Vector2 a = ControlPoints[i - 1];
                Vector2 b = ControlPoints[i];
                float segment = Vector2.Distance(a, b);
                if (segment > 0f)
                {
                    direction = (b - a) / segment;
                }
                if (distance <= segment || i == ControlPoints.Count - 1)
                {
                    return a + direction * Math.Min(distance, segment);
                }
                distance -= segment;
            }
            return ControlPoints.Count > 0 ? ControlPoints[0] : Vector2.Zero;
        }
    }

    internal static class PolygonTools
    {
        /// <summary>
        /// A box centred on the origin.
        /// </summary>
        public static Vertices CreateRectangle(float halfWidth, float halfHeight)
        {
            Vertices vertices = new Vertices();
            vertices.Add(new Vector2(-halfWidth, -halfHeight));
            vertices.Add(new Vector2(halfWidth, -halfHeight));
            vertices.Add(new Vector2(halfWidth, halfHeight));
            vertices.Add(new Vector2(-halfWidth, halfHeight));
            return vertices;
        }

        /// <summary>
        /// A capsule centred on the origin, its long axis along y: height is the full length and
        /// width the full width, each round end made of edgesPerCap edges.
        /// </summary>
        public static Vertices CreateCapsule(float height, float width, int edgesPerCap)
        {
            float radius = width / 2f;
            float straight = Math.Max(0f, height / 2f - radius);
            Vertices vertices = new Vertices();
            for (int i = 0; i <= edgesPerCap; i++)
            {
                double a = Math.PI * i / edgesPerCap;
                vertices.Add(new Vector2(radius * (float)Math.Cos(a), straight + radius * (float)Math.Sin(a)));
            }
            for (int i = 0; i <= edgesPerCap; i++)
            {
                double a = Math.PI + Math.PI * i / edgesPerCap;
                vertices.Add(new Vector2(radius * (float)Math.Cos(a), -straight + radius * (float)Math.Sin(a)));
            }
            return vertices;
        }
    }
}

namespace FarseerPhysics
{
    /// <summary>
    /// Global quality switches: the stable setting solves contacts and joints with more iterations.
    /// </summary>
    internal static class Settings
    {
        public static int VelocityIterations = 10;

        public static void MakeBasicPhysics()
        {
            VelocityIterations = 6;
        }

        public static void MakeStablePhysics()
        {
            VelocityIterations = 10;
        }
    }
}
