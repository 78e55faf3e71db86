// Replaces part of the physics engine for this game (written from the game's calls): the world -
// gravity per plane, stepping with a sequential-impulse solver, the broad phase of BroadPhase.cs,
// point tests and the game's ray cast for shadows.
using System;
using System.Collections.Generic;
using FarseerPhysics.Collision;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Dynamics.Joints;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics
{
    /// <summary>
    /// The state of one World.RayCast for the game's shadow callbacks. Its fields that name game
    /// classes are declared with the dispatch, in the game's FarseerPhysics folder.
    /// </summary>
    internal partial struct RaycastCallbackData
    {
        /// <summary>
        /// 0: ShadowDisplay.StandardRaycastCallback; 1: ShadowDisplay.ClosestOppositeDistanceSquaredCallback.
        /// </summary>
        public int raycastCallbackType;
        public bool activeCallbackBooleanToReturn;
        public float activeCallbackBestValue;
        public float activeCallbackBestDepth;
        public float activeCallbackLayerDepthOverride;
        public Vector2 activeCallbackStart;
    }

    internal partial class World
    {
        /// <summary>
        /// No body moves further than this (pixels) in one step.
        /// </summary>
        public const float MaxTranslation = 200f;
        public const float MaxRotation = MathHelper.PiOver2;
        public const int PositionIterations = 3;

        /// <summary>
        /// Gravity per GravityPlane, read every step.
        /// </summary>
        public Vector2[] Gravity;

        public readonly List<Body> BodyList = new List<Body>();
        public readonly List<Body> DynamicBodyList = new List<Body>();
        internal readonly List<Joint> JointList = new List<Joint>();
        internal readonly BroadPhase BroadPhase = new BroadPhase();
        private readonly List<Contact> _contacts = new List<Contact>();
        private readonly Dictionary<long, Contact> _contactsByPair = new Dictionary<long, Contact>();
        private readonly List<Contact> _activeContacts = new List<Contact>();
        private readonly List<Joint> _activeJoints = new List<Joint>();

        /// <summary>
        /// Scratch for this world's queries and ray casts, so worlds on different threads share none.
        /// </summary>
        private readonly FarseerGlobals _globals = new FarseerGlobals();
        private readonly BroadphaseDelegate _addPair;
        private readonly Func<int, bool> _testPointCallback;
        private readonly RayCastCallbackInternal _rayCastCallback;

        public World(Vector2[] gravity)
        {
            Gravity = gravity;
            _addPair = AddPair;
            _testPointCallback = TestPointCallback;
            _rayCastCallback = RayCastCallback;
        }

        internal void AddBody(Body body)
        {
            BodyList.Add(body);
            BodyTypeChanged(body);
        }

        internal void BodyTypeChanged(Body body)
        {
            DynamicBodyList.Remove(body);
            if (body.BodyType == BodyType.Dynamic)
            {
                DynamicBodyList.Add(body);
            }
        }

        public void AddJoint(Joint joint)
        {
            JointList.Add(joint);
            joint.BodyA.JointList.Add(joint);
            if (joint.BodyB != null)
            {
                joint.BodyB.JointList.Add(joint);
            }
        }

        /// <summary>
        /// Turns one plane's gravity by radians, keeping its length; a positive angle turns it from
        /// +x towards +y, raising its RotationHelper angle.
        /// </summary>
        public void RotateGravity(float radians, GravityPlane plane)
        {
            Vector2 g = Gravity[(int)plane];
            float c = (float)Math.Cos(radians);
            float s = (float)Math.Sin(radians);
            Gravity[(int)plane] = new Vector2(g.X * c - g.Y * s, g.X * s + g.Y * c);
            WakeAllBodies();
        }

        public void WakeAllBodies()
        {
            foreach (Body body in BodyList)
            {
                body.Awake = true;
            }
        }

        /// <summary>
        /// After a rewind has written poses and velocities into the bodies: moves every fixture to its
        /// body's pose and forgets the contact impulses of the poses left behind.
        /// </summary>
        public void RestoreAllFromBacktrackTempValues()
        {
            foreach (Body body in BodyList)
            {
                body.Synchronize(Vector2.Zero);
                body.Awake = true;
            }
            foreach (Contact contact in _contacts)
            {
                contact.ResetImpulses();
            }
        }

        public void Step(float dt)
        {
            if (dt <= 0f)
            {
                return;
            }

            // Fixtures put into a FixtureList by hand join the broad phase here.
            foreach (Body body in BodyList)
            {
                if (body.Enabled)
                {
                    foreach (Fixture fixture in body.FixtureList)
                    {
                        if (fixture.ProxyId == -1 && fixture.Body == body)
                        {
                            body.CreateProxy(fixture);
                            body.ResetMassData();
                        }
                    }
                }
            }

            BroadPhase.UpdatePairs(_globals, _addPair);
            Collide(dt);

            foreach (Body body in DynamicBodyList)
            {
                if (!body.Enabled)
                {
                    continue;
                }
                Vector2 acceleration = body.InvMass * body.Force;
                int plane = (int)body.gravityPlane;
                if (!body.IgnoreGravity && Gravity != null && plane < Gravity.Length)
                {
                    acceleration += Gravity[plane] * (body.Inverted ? -1f : 1f);
                }
                body.Velocity += dt * acceleration;
                body.Spin += dt * body.InvI * body.Torque;
                body.Velocity *= 1f / (1f + dt * body.LinearDamping);
                body.Spin *= 1f / (1f + dt * body.AngularDamping);
            }

            List<Contact> active = _activeContacts;
            active.Clear();
            foreach (Contact contact in _contacts)
            {
                if (contact.PointCount > 0 && (contact.FixtureA.Body.InvMass > 0f || contact.FixtureB.Body.InvMass > 0f))
                {
                    contact.PrepareVelocity(dt);
                    active.Add(contact);
                }
            }
            List<Joint> joints = _activeJoints;
            joints.Clear();
            foreach (Joint joint in JointList)
            {
                if (joint.IsActive)
                {
                    joint.PrepareVelocity(dt);
                    joints.Add(joint);
                }
            }
            for (int i = 0; i < Settings.VelocityIterations; i++)
            {
                foreach (Joint joint in joints)
                {
                    joint.SolveVelocity();
                }
                foreach (Contact contact in active)
                {
                    contact.SolveVelocity();
                }
            }

            foreach (Body body in DynamicBodyList)
            {
                if (!body.Enabled)
                {
                    continue;
                }
                Vector2 translation = dt * body.Velocity;
                if (translation.Length() > MaxTranslation)
                {
                    body.Velocity *= MaxTranslation / translation.Length();
                }
                float rotation = dt * body.Spin;
                if (Math.Abs(rotation) > MaxRotation)
                {
                    body.Spin *= MaxRotation / Math.Abs(rotation);
                }
                Vector2 center = body.WorldCenter + dt * body.Velocity;
                body.Xf.Angle += dt * body.Spin;
                body.Xf.Position = center - MathUtils.Rotate(body.LocalCenter, body.Xf.Angle);
            }
            for (int i = 0; i < PositionIterations; i++)
            {
                foreach (Joint joint in joints)
                {
                    joint.SolvePosition();
                }
            }

            foreach (Body body in DynamicBodyList)
            {
                if (body.Enabled)
                {
                    body.Synchronize(dt * body.Velocity);
                }
                body.Force = Vector2.Zero;
                body.Torque = 0f;
            }
        }

        private static long PairKey(Fixture a, Fixture b)
        {
            int lo = Math.Min(a.FixtureId, b.FixtureId), hi = Math.Max(a.FixtureId, b.FixtureId);
            return ((long)lo << 32) | (uint)hi;
        }

        /// <summary>
        /// A new pair of overlapping fat boxes becomes a contact, unless both bodies stay put or it is
        /// one body's own. Filters are checked each step in Collide, so a filter change takes effect.
        /// </summary>
        private void AddPair(ref FixtureProxy proxyA, ref FixtureProxy proxyB)
        {
            Fixture a = proxyA.Fixture, b = proxyB.Fixture;
            if (a.Body == b.Body || (a.Body.BodyType != BodyType.Dynamic && b.Body.BodyType != BodyType.Dynamic))
            {
                return;
            }
            long key = PairKey(a, b);
            if (_contactsByPair.ContainsKey(key))
            {
                return;
            }
            Contact contact = new Contact(a, b);
            _contacts.Add(contact);
            _contactsByPair.Add(key, contact);
        }

        private void Collide(float dt)
        {
            for (int i = _contacts.Count - 1; i >= 0; i--)
            {
                Contact contact = _contacts[i];
                Fixture a = contact.FixtureA, b = contact.FixtureB;
                if (a.ProxyId == -1 || b.ProxyId == -1 || !BroadPhase.TestOverlap(a.ProxyId, b.ProxyId) ||
                    (a.Body.BodyType != BodyType.Dynamic && b.Body.BodyType != BodyType.Dynamic))
                {
                    DestroyContact(i);
                    continue;
                }
                if (CollisionFilter.ShouldCollide(a, b))
                {
                    contact.Update(dt);
                }
                else
                {
                    contact.PointCount = 0;
                }
                Link(contact, contact.IsTouching());
            }
        }

        private void Link(Contact contact, bool touching)
        {
            if (touching == contact.Linked)
            {
                return;
            }
            contact.Linked = touching;
            Body a = contact.FixtureA.Body, b = contact.FixtureB.Body;
            if (touching)
            {
                Insert(ref a.ContactList, contact.EdgeA);
                Insert(ref b.ContactList, contact.EdgeB);
            }
            else
            {
                Remove(ref a.ContactList, contact.EdgeA);
                Remove(ref b.ContactList, contact.EdgeB);
            }
        }

        private static void Insert(ref ContactEdge head, ContactEdge edge)
        {
            edge.Prev = null;
            edge.Next = head;
            if (head != null)
            {
                head.Prev = edge;
            }
            head = edge;
        }

        private static void Remove(ref ContactEdge head, ContactEdge edge)
        {
            if (edge.Prev != null)
            {
                edge.Prev.Next = edge.Next;
            }
            if (edge.Next != null)
            {
                edge.Next.Prev = edge.Prev;
            }
            if (head == edge)
            {
                head = edge.Next;
            }
            edge.Prev = edge.Next = null;
        }

        private void DestroyContact(int index)
        {
            Contact contact = _contacts[index];
            Link(contact, false);
            _contactsByPair.Remove(PairKey(contact.FixtureA, contact.FixtureB));
            _contacts[index] = _contacts[_contacts.Count - 1];
            _contacts.RemoveAt(_contacts.Count - 1);
        }

        internal void DestroyContacts(Body body)
        {
            for (int i = _contacts.Count - 1; i >= 0; i--)
            {
                if (_contacts[i].FixtureA.Body == body || _contacts[i].FixtureB.Body == body)
                {
                    DestroyContact(i);
                }
            }
        }

        /// <summary>
        /// A fixture whose shape holds the point, or null.
        /// </summary>
        public Fixture TestPoint(ref Vector2 point)
        {
            _globals._testPoint = point;
            _globals._returnFixture = null;
            AABB aabb = new AABB(point, point);
            BroadPhase.Query(_globals, _testPointCallback, ref aabb);
            return _globals._returnFixture;
        }

        private bool TestPointCallback(int proxyId)
        {
            Fixture fixture = BroadPhase.GetUserData(proxyId).Fixture;
            if (fixture.Shape.TestPoint(ref fixture.Body.Xf, _globals._testPoint))
            {
                _globals._returnFixture = fixture;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Whether a static fixture other than except, which collides with the given one, holds the point.
        /// </summary>
        internal bool HoldsStatic(Vector2 point, Fixture except, Fixture with)
        {
            bool found = false;
            AABB aabb = new AABB(point, point);
            BroadPhase.Query(_globals, proxyId =>
            {
                Fixture fixture = BroadPhase.GetUserData(proxyId).Fixture;
                found = fixture != except && fixture.Body.BodyType == BodyType.Static &&
                        fixture.Shape.TestPoint(ref fixture.Body.Xf, point) && CollisionFilter.ShouldCollide(fixture, with);
                return !found;
            }, ref aabb);
            return found;
        }

        /// <summary>
        /// Reports every fixture that the segment point1-point2 crosses to the game's shadow callback
        /// that data.raycastCallbackType names.
        /// </summary>
        public void RayCast(ref RaycastCallbackData data, Vector2 point1, Vector2 point2)
        {
            RayCastInput input;
            input.Point1 = point1;
            input.Point2 = point2;
            input.MaxFraction = 1f;
            BroadPhase.RayCast(_globals, _rayCastCallback, ref input, ref data);
        }

        private float RayCastCallback(FarseerGlobals globals, ref RayCastInput input, int proxyId, ref RaycastCallbackData data)
        {
            Fixture fixture = BroadPhase.GetUserData(proxyId).Fixture;
            RayCastOutput output;
            if (!fixture.RayCast(out output, ref input, 0))
            {
                return -1f;
            }
            Vector2 point = input.Point1 + output.Fraction * (input.Point2 - input.Point1);
            float result = -1f;
            ReportRayCastHit(fixture, point, output.Normal, output.Fraction, ref data, ref result);
            return result;
        }

        /// <summary>
        /// Hands a hit to the game's shadow callback; declared with the callback data's game fields.
        /// </summary>
        partial void ReportRayCastHit(Fixture fixture, Vector2 point, Vector2 normal, float fraction, ref RaycastCallbackData data, ref float result);
    }
}
