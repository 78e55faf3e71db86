// Replaces part of the physics engine for this game (written from the game's calls): fixtures
// (a shape on a body, with friction and a collision filter) and the game's collision filter.
using System.Threading;
using FarseerPhysics.Collision;
using FarseerPhysics.Collision.Shapes;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics
{
    internal class Fixture
    {
        private static int _nextFixtureId;

        internal int ProxyId = -1;

        public Fixture(Body body, Shape shape)
        {
            Body = body;
            Shape = shape;
            Friction = 0.5f;
            CollisionFilter = new CollisionFilter();
            FixtureId = Interlocked.Increment(ref _nextFixtureId);
        }

        public Body Body { get; internal set; }

        public Shape Shape { get; internal set; }

        public float Friction { get; set; }

        /// <summary>
        /// Unique per fixture; a clone in a shadow world keeps the id of the fixture it copies, so
        /// the filters, which match fixtures by id, treat both alike.
        /// </summary>
        public int FixtureId { get; set; }

        public CollisionFilter CollisionFilter { get; set; }

        public void GetAABB(out AABB aabb, int childIndex)
        {
            Shape.ComputeAABB(ref Body.Xf, out aabb);
        }

        public bool RayCast(out RayCastOutput output, ref RayCastInput input, int childIndex)
        {
            return Shape.RayCast(out output, ref input, ref Body.Xf);
        }
    }

    /// <summary>
    /// Which fixtures a fixture does not collide with: those it ignores (by FixtureId) and, for a
    /// negative CollisionGroup, those of the same group. Two fixtures collide only if neither one's
    /// filter rejects the other. Shadow threads read it while the game changes it, so it locks.
    /// </summary>
    internal class CollisionFilter
    {
        private readonly System.Collections.Generic.HashSet<int> _ignored = new System.Collections.Generic.HashSet<int>();

        public short CollisionGroup { get; set; }

        public void IgnoreCollisionWith(Fixture fixture)
        {
            lock (_ignored)
            {
                _ignored.Add(fixture.FixtureId);
            }
        }

        public void RestoreCollisionWith(Fixture fixture)
        {
            lock (_ignored)
            {
                _ignored.Remove(fixture.FixtureId);
            }
        }

        public bool IsFixtureIgnored(Fixture fixture)
        {
            lock (_ignored)
            {
                return _ignored.Contains(fixture.FixtureId);
            }
        }

        internal static bool ShouldCollide(Fixture a, Fixture b)
        {
            CollisionFilter fa = a.CollisionFilter, fb = b.CollisionFilter;
            if (fa.CollisionGroup == fb.CollisionGroup && fa.CollisionGroup < 0)
            {
                return false;
            }
            if (fa.IsFixtureIgnored(b) || fb.IsFixtureIgnored(a))
            {
                return false;
            }
            foreach (Joints.Joint joint in a.Body.JointList)
            {
                if (!joint.CollideConnected && (joint.BodyA == b.Body || joint.BodyB == b.Body))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
