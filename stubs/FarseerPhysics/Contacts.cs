// Replaces part of the physics engine for this game (written from the game's calls): contacts
// between two fixtures - the narrow phase for circles, convex polygons and edges, and the
// sequential-impulse contact solver with friction.
using System;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics.Contacts
{
    /// <summary>
    /// A link in a body's list of touching contacts.
    /// </summary>
    internal class ContactEdge
    {
        public Body Other;
        public Contact Contact;
        public ContactEdge Prev;
        public ContactEdge Next;
    }

    /// <summary>
    /// A pair of fixtures whose fat bounding boxes overlap. It holds up to two contact points once the
    /// shapes touch.
    /// </summary>
    internal class Contact
    {
        /// <summary>
        /// Points are kept up to this gap (pixels) before the shapes meet, so the solver can stop a
        /// body closing in before it passes through.
        /// </summary>
        public const float Speculative = 2f;
        /// <summary>
        /// Overlap allowed without push-out, so resting bodies do not jitter.
        /// </summary>
        public const float Slop = 0.5f;
        public const float Baumgarte = 0.2f;
        public const float MaxCorrection = 8f;
        public const float MaxSpeculative = 100f;

        public readonly Fixture FixtureA;
        public readonly Fixture FixtureB;
        internal readonly ContactEdge EdgeA = new ContactEdge();
        internal readonly ContactEdge EdgeB = new ContactEdge();
        internal bool Linked;

        /// <summary>
        /// World normal from A to B, and the points with their gaps (negative when overlapping).
        /// </summary>
        internal Vector2 Normal;
        internal int PointCount;
        private readonly Vector2[] _points = new Vector2[2];
        private readonly float[] _separations = new float[2];
        private readonly int[] _keys = new int[2];
        private readonly float[] _normalImpulses = new float[2];
        private readonly float[] _tangentImpulses = new float[2];
        private readonly float[] _normalMass = new float[2];
        private readonly float[] _tangentMass = new float[2];
        private readonly float[] _bias = new float[2];
        private float _friction;
        private float _margin = Speculative;

        public Contact(Fixture fixtureA, Fixture fixtureB)
        {
            FixtureA = fixtureA;
            FixtureB = fixtureB;
            EdgeA.Contact = this;
            EdgeA.Other = fixtureB.Body;
            EdgeB.Contact = this;
            EdgeB.Other = fixtureA.Body;
        }

        public bool IsTouching()
        {
            for (int i = 0; i < PointCount; i++)
            {
                if (_separations[i] <= Slop)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The normal from A to B and the world contact points; unused points are zero.
        /// </summary>
        public void GetWorldManifold(out Vector2 normal, out FixedArray2<Vector2> points)
        {
            normal = Normal;
            points = new FixedArray2<Vector2>();
            for (int i = 0; i < PointCount; i++)
            {
                points[i] = _points[i];
            }
        }

        internal void ResetImpulses()
        {
            _normalImpulses[0] = _normalImpulses[1] = 0f;
            _tangentImpulses[0] = _tangentImpulses[1] = 0f;
        }

        #region Narrow phase

        /// <summary>
        /// Recomputes the points from the current poses, keeping the impulses of points that persist.
        /// Gaps up to the distance the bodies close in one step dt are kept as points too.
        /// </summary>
        internal void Update(float dt)
        {
            _margin = Speculative + Math.Min(dt * (FixtureA.Body.Velocity - FixtureB.Body.Velocity).Length(), MaxSpeculative);
            float n0 = _normalImpulses[0], n1 = _normalImpulses[1];
            float t0 = _tangentImpulses[0], t1 = _tangentImpulses[1];
            int k0 = PointCount > 0 ? _keys[0] : -1, k1 = PointCount > 1 ? _keys[1] : -1;
            PointCount = 0;
            Shape a = FixtureA.Shape;
            Shape b = FixtureB.Shape;
            Transform xfA = FixtureA.Body.Xf;
            Transform xfB = FixtureB.Body.Xf;
            if (a is CircleShape && b is CircleShape)
            {
                CollideCircles((CircleShape)a, ref xfA, (CircleShape)b, ref xfB);
            }
            else if (a is PolygonShape && b is CircleShape)
            {
                CollidePolygonCircle((PolygonShape)a, ref xfA, (CircleShape)b, ref xfB, false);
            }
            else if (a is CircleShape && b is PolygonShape)
            {
                CollidePolygonCircle((PolygonShape)b, ref xfB, (CircleShape)a, ref xfA, true);
            }
            else if (a is PolygonShape && b is PolygonShape)
            {
                CollidePolygons((PolygonShape)a, ref xfA, (PolygonShape)b, ref xfB);
            }
            for (int i = 0; i < PointCount; i++)
            {
                _normalImpulses[i] = _keys[i] == k0 ? n0 : _keys[i] == k1 ? n1 : 0f;
                _tangentImpulses[i] = _keys[i] == k0 ? t0 : _keys[i] == k1 ? t1 : 0f;
            }
        }

        private void AddPoint(Vector2 point, float separation, int key)
        {
            _points[PointCount] = point;
            _separations[PointCount] = separation;
            _keys[PointCount] = key;
            PointCount++;
        }

        private void CollideCircles(CircleShape a, ref Transform xfA, CircleShape b, ref Transform xfB)
        {
            Vector2 ca = xfA.Apply(a.Position);
            Vector2 cb = xfB.Apply(b.Position);
            Vector2 d = cb - ca;
            float distance = d.Length();
            float separation = distance - a.Radius - b.Radius;
            if (separation > _margin)
            {
                return;
            }
            Normal = distance > 1e-6f ? d / distance : Vector2.UnitY;
            AddPoint(ca + Normal * (a.Radius + separation / 2f), separation, 0);
        }

        private void CollidePolygonCircle(PolygonShape polygon, ref Transform xfP, CircleShape circle, ref Transform xfC, bool flip)
        {
            int n = polygon.Vertices.Length;
            if (n == 0)
            {
                return;
            }
            Vector2 c = xfP.ApplyInverse(xfC.Apply(circle.Position));
            Vector2 localNormal;
            Vector2 surface;
            float distance;
            if (n == 1)
            {
                surface = polygon.Vertices[0];
                distance = Vector2.Distance(c, surface);
                localNormal = distance > 1e-6f ? (c - surface) / distance : Vector2.UnitY;
            }
            else
            {
                int best = 0;
                float maxS = -float.MaxValue;
                for (int i = 0; i < n; i++)
                {
                    float s = Vector2.Dot(polygon.Normals[i], c - polygon.Vertices[i]);
                    if (s > maxS)
                    {
                        maxS = s;
                        best = i;
                    }
                }
                Vector2 v1 = polygon.Vertices[best];
                Vector2 v2 = polygon.Vertices[(best + 1) % n];
                Vector2 edge = v2 - v1;
                float t = Vector2.Dot(c - v1, edge) / Math.Max(edge.LengthSquared(), 1e-12f);
                if (maxS <= 0f || (t >= 0f && t <= 1f))
                {
                    localNormal = polygon.Normals[best];
                    distance = maxS;
                    surface = c - localNormal * maxS;
                }
                else
                {
                    surface = t < 0f ? v1 : v2;
                    distance = Vector2.Distance(c, surface);
                    localNormal = distance > 1e-6f ? (c - surface) / distance : polygon.Normals[best];
                }
            }
            float separation = distance - circle.Radius;
            if (separation > _margin)
            {
                return;
            }
            Vector2 normal = MathUtils.Rotate(localNormal, xfP.Angle);
            Normal = flip ? -normal : normal;
            AddPoint(xfP.Apply(surface) + normal * (separation / 2f), separation, 0);
        }

        /// <summary>
        /// The edge of p whose outward normal separates q furthest, and that distance.
        /// </summary>
        private static float FindMaxSeparation(Vector2[] p, Vector2[] pn, Vector2[] q, out int edge)
        {
            edge = 0;
            float max = -float.MaxValue;
            for (int i = 0; i < p.Length; i++)
            {
                float min = float.MaxValue;
                for (int j = 0; j < q.Length; j++)
                {
                    min = Math.Min(min, Vector2.Dot(pn[i], q[j] - p[i]));
                }
                if (min > max)
                {
                    max = min;
                    edge = i;
                }
            }
            return max;
        }

        private static void ToWorld(PolygonShape shape, ref Transform xf, out Vector2[] vertices, out Vector2[] normals)
        {
            int n = shape.Vertices.Length;
            vertices = new Vector2[n];
            normals = new Vector2[n];
            for (int i = 0; i < n; i++)
            {
                vertices[i] = xf.Apply(shape.Vertices[i]);
                normals[i] = MathUtils.Rotate(shape.Normals[i], xf.Angle);
            }
        }

        /// <summary>
        /// staticFace, when given, is the face of the static polygon that is the reference face.
        /// </summary>
        private void CollidePolygons(PolygonShape a, ref Transform xfA, PolygonShape b, ref Transform xfB, int staticFace = -1)
        {
            if (a.Vertices.Length < 2 || b.Vertices.Length < 2)
            {
                return;
            }
            Vector2[] va, na, vb, nb;
            ToWorld(a, ref xfA, out va, out na);
            ToWorld(b, ref xfB, out vb, out nb);
            int edgeA, edgeB;
            float separationA = FindMaxSeparation(va, na, vb, out edgeA);
            if (separationA > _margin)
            {
                return;
            }
            float separationB = FindMaxSeparation(vb, nb, va, out edgeB);
            if (separationB > _margin)
            {
                return;
            }

            // The reference face is A's unless B's separates clearly more, or is the static face handed on.
            bool flip = staticFace >= 0 ? FixtureB.Body.BodyType == BodyType.Static : separationB > separationA + 0.1f;
            Vector2[] rv = flip ? vb : va, rn = flip ? nb : na, iv = flip ? va : vb, inn = flip ? na : nb;
            int refEdge = staticFace >= 0 ? staticFace : flip ? edgeB : edgeA;
            Vector2 normal = rn[refEdge];

            // The incident edge faces the reference normal most.
            int incident = 0;
            float minDot = float.MaxValue;
            for (int i = 0; i < inn.Length; i++)
            {
                float dot = Vector2.Dot(normal, inn[i]);
                if (dot < minDot)
                {
                    minDot = dot;
                    incident = i;
                }
            }
            Vector2 r1 = rv[refEdge];
            Vector2 r2 = rv[(refEdge + 1) % rv.Length];
            Vector2 tangent = Vector2.Normalize(r2 - r1);
            Vector2 p1 = iv[incident];
            Vector2 p2 = iv[(incident + 1) % iv.Length];
            if (!Clip(ref p1, ref p2, -tangent, -Vector2.Dot(tangent, r1)) ||
                !Clip(ref p1, ref p2, tangent, Vector2.Dot(tangent, r2)))
            {
                return;
            }
            // A corner of a static polygon that this face meets is no corner where another static
            // fixture goes on flat beyond it, as where floor boxes touch: the flat face is the reference.
            Fixture other = flip ? FixtureA : FixtureB;
            int corner = p1 == iv[incident] ? incident : p2 == iv[(incident + 1) % iv.Length] ? (incident + 1) % iv.Length : -1;
            int face = staticFace < 0 && corner >= 0 && other.Body.BodyType == BodyType.Static ? ContinuedFace(other, flip ? FixtureB : FixtureA, iv, inn, corner) : -1;
            if (face >= 0)
            {
                CollidePolygons(a, ref xfA, b, ref xfB, face);
                return;
            }
            Normal = flip ? -normal : normal;
            int key = (flip ? 1 << 20 : 0) | refEdge << 10 | incident;
            float s1 = Vector2.Dot(normal, p1 - r1);
            float s2 = Vector2.Dot(normal, p2 - r1);
            if (s1 <= _margin)
            {
                AddPoint(p1 - normal * (s1 / 2f), s1, key * 2);
            }
            if (s2 <= _margin && Vector2.DistanceSquared(p1, p2) > 1e-4f)
            {
                AddPoint(p2 - normal * (s2 / 2f), s2, key * 2 + 1);
            }
        }

        /// <summary>
        /// The face of the static fixture's polygon (world vertices v, normals n) at its corner c that
        /// a static fixture colliding with the given one continues beyond c (it holds the point a pixel
        /// past c along the face and a pixel under it), or -1.
        /// </summary>
        private static int ContinuedFace(Fixture fixture, Fixture with, Vector2[] v, Vector2[] n, int c)
        {
            for (int k = 0; k < 2; k++)
            {
                int face = (c + v.Length - k) % v.Length;
                Vector2 along = v[c] - v[k == 0 ? (c + 1) % v.Length : face];
                if (along.LengthSquared() > 0f && fixture.Body.World.HoldsStatic(v[c] + Vector2.Normalize(along) - n[face], fixture, with))
                {
                    return face;
                }
            }
            return -1;
        }

        /// <summary>
        /// Keeps the part of segment p1-p2 where dot(n, p) is at most offset.
        /// </summary>
        private static bool Clip(ref Vector2 p1, ref Vector2 p2, Vector2 n, float offset)
        {
            float d1 = Vector2.Dot(n, p1) - offset;
            float d2 = Vector2.Dot(n, p2) - offset;
            if (d1 > 0f && d2 > 0f)
            {
                return false;
            }
            if (d1 > 0f)
            {
                p1 = p1 + (p2 - p1) * (d1 / (d1 - d2));
            }
            else if (d2 > 0f)
            {
                p2 = p2 + (p1 - p2) * (d2 / (d2 - d1));
            }
            return true;
        }

        #endregion

        #region Solver

        internal void PrepareVelocity(float dt)
        {
            Body a = FixtureA.Body;
            Body b = FixtureB.Body;
            _friction = (float)Math.Sqrt(FixtureA.Friction * FixtureB.Friction);
            Vector2 ca = a.WorldCenter, cb = b.WorldCenter;
            Vector2 tangent = new Vector2(-Normal.Y, Normal.X);
            for (int i = 0; i < PointCount; i++)
            {
                Vector2 ra = _points[i] - ca, rb = _points[i] - cb;
                float rna = MathUtils.Cross(ra, Normal), rnb = MathUtils.Cross(rb, Normal);
                float k = a.InvMass + b.InvMass + a.InvI * rna * rna + b.InvI * rnb * rnb;
                _normalMass[i] = k > 0f ? 1f / k : 0f;
                float rta = MathUtils.Cross(ra, tangent), rtb = MathUtils.Cross(rb, tangent);
                k = a.InvMass + b.InvMass + a.InvI * rta * rta + b.InvI * rtb * rtb;
                _tangentMass[i] = k > 0f ? 1f / k : 0f;
                float s = _separations[i];
                // A gap may close within this step; an overlap beyond the slop is pushed out gently.
                _bias[i] = s > 0f ? -s / dt : Math.Min(Baumgarte * (-s - Slop), MaxCorrection) / dt;
                if (s <= 0f && -s < Slop)
                {
                    _bias[i] = 0f;
                }
                // Warm start.
                Vector2 p = _normalImpulses[i] * Normal + _tangentImpulses[i] * tangent;
                a.ApplyImpulse(-p, ra);
                b.ApplyImpulse(p, rb);
            }
        }

        internal void SolveVelocity()
        {
            Body a = FixtureA.Body;
            Body b = FixtureB.Body;
            Vector2 ca = a.WorldCenter, cb = b.WorldCenter;
            Vector2 tangent = new Vector2(-Normal.Y, Normal.X);
            for (int i = 0; i < PointCount; i++)
            {
                Vector2 ra = _points[i] - ca, rb = _points[i] - cb;

                Vector2 dv = b.Velocity + MathUtils.Cross(b.Spin, rb) - a.Velocity - MathUtils.Cross(a.Spin, ra);
                float lambda = -_tangentMass[i] * Vector2.Dot(dv, tangent);
                float maxFriction = _friction * _normalImpulses[i];
                float old = _tangentImpulses[i];
                _tangentImpulses[i] = MathHelper.Clamp(old + lambda, -maxFriction, maxFriction);
                Vector2 p = (_tangentImpulses[i] - old) * tangent;
                a.ApplyImpulse(-p, ra);
                b.ApplyImpulse(p, rb);

                dv = b.Velocity + MathUtils.Cross(b.Spin, rb) - a.Velocity - MathUtils.Cross(a.Spin, ra);
                lambda = _normalMass[i] * (_bias[i] - Vector2.Dot(dv, Normal));
                old = _normalImpulses[i];
                _normalImpulses[i] = Math.Max(old + lambda, 0f);
                p = (_normalImpulses[i] - old) * Normal;
                a.ApplyImpulse(-p, ra);
                b.ApplyImpulse(p, rb);
            }
        }

        #endregion
    }
}
