// Replaces part of the physics engine for this game (written from the game's calls): rigid bodies
// in pixels, with the game's gravity planes, inversion and the body-type enums.
using System;
using System.Collections.Generic;
using FarseerPhysics.Collision;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Dynamics.Joints;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics
{
    internal enum BodyType
    {
        Static,
        Kinematic,
        Dynamic,
    }

    /// <summary>
    /// Which entry of World.Gravity a body falls by.
    /// </summary>
    internal enum GravityPlane
    {
        Normal = 0,
        PlaneA = 1,
        PlaneB = 2,
        PlaneC = 3,
        PlaneD = 4,
        OffsetVector = 5,
        Null = 6,
    }

    internal class Body
    {
        /// <summary>
        /// The pose: Xf.Position is the body origin (Position), Xf.Angle the rotation.
        /// </summary>
        public Transform Xf;

        public GravityPlane gravityPlane;

        public List<Fixture> FixtureList = new List<Fixture>();

        /// <summary>
        /// The contacts that touch, linked through ContactEdge.Next.
        /// </summary>
        public ContactEdge ContactList;

        internal readonly List<Joint> JointList = new List<Joint>();
        internal World World;
        internal Vector2 Velocity;
        internal float Spin;
        internal Vector2 LocalCenter;
        internal float InvMass;
        internal float InvI;
        private float _mass;
        private float _inertia;
        private BodyType _bodyType = BodyType.Static;
        private bool _enabled = true;

        public Body(World world, object userData, GravityPlane gravityPlane)
        {
            UserData = userData;
            this.gravityPlane = gravityPlane;
            World = world;
            Awake = true;
            world.AddBody(this);
        }

        public object UserData { get; set; }

        public Vector2 Position
        {
            get { return Xf.Position; }
            set
            {
                // A small move stretches the fat boxes ahead; a warp does not.
                Vector2 displacement = value - Xf.Position;
                Xf.Position = value;
                Synchronize(displacement.LengthSquared() < 2500f ? displacement : Vector2.Zero);
                Awake = true;
            }
        }

        /// <summary>
        /// Radians, never wrapped.
        /// </summary>
        public float Rotation
        {
            get { return Xf.Angle; }
            set
            {
                Xf.Angle = value;
                Synchronize(Vector2.Zero);
            }
        }

        public Vector2 LinearVelocity
        {
            get { return Velocity; }
            set { Velocity = value; }
        }

        public float AngularVelocity
        {
            get { return Spin; }
            set { Spin = value; }
        }

        /// <summary>
        /// Pending force, used and cleared by the next Step.
        /// </summary>
        public Vector2 Force { get; set; }

        public float Torque { get; set; }

        public float LinearDamping { get; set; }

        public float AngularDamping { get; set; }

        public bool Awake { get; set; }

        public bool IgnoreGravity { get; set; }

        /// <summary>
        /// Gravity is flipped for an inverted body.
        /// </summary>
        public bool Inverted { get; set; }

        public bool IgnorePlayerAngleContact { get; set; }

        /// <summary>
        /// Setting Position or Rotation always updates the fixtures at once here, so this changes
        /// nothing.
        /// </summary>
        public bool AlwaysCalculateValuesWhenSet { get; set; }

        internal Vector2 WorldCenter
        {
            get { return Xf.Apply(LocalCenter); }
        }

        public float Mass
        {
            get { return _mass; }
            set
            {
                if (_bodyType != BodyType.Dynamic || value <= 0f)
                {
                    return;
                }
                // The centre of mass stays; the inertia scales with the mass.
                _inertia *= _mass > 0f ? value / _mass : 1f;
                _mass = value;
                InvMass = 1f / value;
                InvI = _inertia > 0f ? 1f / _inertia : 0f;
            }
        }

        public BodyType BodyType
        {
            get { return _bodyType; }
            set
            {
                if (_bodyType == value)
                {
                    return;
                }
                _bodyType = value;
                if (value != BodyType.Dynamic)
                {
                    Velocity = Vector2.Zero;
                    Spin = 0f;
                }
                ResetMassData();
                World.BodyTypeChanged(this);
                // New proxies make the broad phase look for this body's pairs again.
                if (_enabled)
                {
                    DestroyProxies();
                    CreateProxies();
                }
            }
        }

        public bool IsStatic
        {
            get { return _bodyType == BodyType.Static; }
            set { BodyType = value ? BodyType.Static : BodyType.Dynamic; }
        }

        /// <summary>
        /// A disabled body keeps its pose but takes no part in stepping, contacts, queries or joints.
        /// </summary>
        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value)
                {
                    return;
                }
                _enabled = value;
                if (value)
                {
                    CreateProxies();
                }
                else
                {
                    DestroyProxies();
                    World.DestroyContacts(this);
                }
            }
        }

        public Fixture CreateFixture(Shape shape)
        {
            Fixture fixture = new Fixture(this, shape);
            FixtureList.Add(fixture);
            if (_enabled)
            {
                CreateProxy(fixture);
            }
            ResetMassData();
            return fixture;
        }

        public void ApplyForce(Vector2 force)
        {
            Force += force;
            Awake = true;
        }

        public void ApplyForce(ref Vector2 force)
        {
            ApplyForce(force);
        }

        public void ApplyForce(Vector2 force, Vector2 point)
        {
            Force += force;
            Torque += MathUtils.Cross(point - WorldCenter, force);
            Awake = true;
        }

        /// <summary>
        /// Stops the body: no velocity, no pending force, no remembered contact impulses.
        /// </summary>
        public void ResetDynamics()
        {
            Velocity = Vector2.Zero;
            Spin = 0f;
            Force = Vector2.Zero;
            Torque = 0f;
            for (ContactEdge edge = ContactList; edge != null; edge = edge.Next)
            {
                edge.Contact.ResetImpulses();
            }
        }

        /// <summary>
        /// Mirrors the body through reflectionPoint on each axis not maintained, with its velocity,
        /// turns it upside down and flips its gravity.
        /// </summary>
        public void Invert(Vector2 reflectionPoint, bool maintainX, bool maintainY)
        {
            Vector2 position = Position;
            Vector2 velocity = Velocity;
            if (!maintainX)
            {
                position.X = 2f * reflectionPoint.X - position.X;
                velocity.X = -velocity.X;
            }
            if (!maintainY)
            {
                position.Y = 2f * reflectionPoint.Y - position.Y;
                velocity.Y = -velocity.Y;
            }
            Inverted = !Inverted;
            Xf.Angle += MathHelper.Pi;
            Velocity = velocity;
            Position = position;
        }

        internal void ApplyImpulse(Vector2 impulse, Vector2 r)
        {
            Velocity += InvMass * impulse;
            Spin += InvI * MathUtils.Cross(r, impulse);
        }

        /// <summary>
        /// Moves the centre of mass by a position impulse, keeping Xf in step.
        /// </summary>
        internal void ApplyPositionImpulse(Vector2 impulse, Vector2 r)
        {
            if (InvMass == 0f && InvI == 0f)
            {
                return;
            }
            Vector2 center = WorldCenter + InvMass * impulse;
            Xf.Angle += InvI * MathUtils.Cross(r, impulse);
            Xf.Position = center - MathUtils.Rotate(LocalCenter, Xf.Angle);
        }

        internal void ResetMassData()
        {
            _mass = 0f;
            _inertia = 0f;
            InvMass = 0f;
            InvI = 0f;
            LocalCenter = Vector2.Zero;
            if (_bodyType != BodyType.Dynamic)
            {
                return;
            }
            Vector2 center = Vector2.Zero;
            float inertia = 0f;
            foreach (Fixture fixture in FixtureList)
            {
                float m, i;
                Vector2 c;
                fixture.Shape.ComputeMass(out m, out c, out i);
                _mass += m;
                center += m * c;
                inertia += i;
            }
            if (_mass > 0f)
            {
                LocalCenter = center / _mass;
                _inertia = inertia - _mass * LocalCenter.LengthSquared();
            }
            else
            {
                _mass = 1f;
            }
            InvMass = 1f / _mass;
            InvI = _inertia > 0f ? 1f / _inertia : 0f;
        }

        internal void CreateProxy(Fixture fixture)
        {
            if (fixture.ProxyId != -1 || fixture.Body != this)
            {
                return;
            }
            FixtureProxy proxy = new FixtureProxy();
            proxy.Fixture = fixture;
            fixture.GetAABB(out proxy.AABB, 0);
            fixture.ProxyId = World.BroadPhase.CreateProxy(ref proxy.AABB, ref proxy);
        }

        internal void CreateProxies()
        {
            foreach (Fixture fixture in FixtureList)
            {
                CreateProxy(fixture);
            }
        }

        internal void DestroyProxies()
        {
            foreach (Fixture fixture in FixtureList)
            {
                if (fixture.ProxyId != -1 && fixture.Body == this)
                {
                    World.BroadPhase.DestroyProxy(fixture.ProxyId);
                    fixture.ProxyId = -1;
                }
            }
        }

        /// <summary>
        /// Moves the fixtures' proxies to the current pose.
        /// </summary>
        internal void Synchronize(Vector2 displacement)
        {
            if (!_enabled)
            {
                return;
            }
            foreach (Fixture fixture in FixtureList)
            {
                if (fixture.ProxyId != -1 && fixture.Body == this)
                {
                    AABB aabb;
                    fixture.GetAABB(out aabb, 0);
                    World.BroadPhase.MoveProxy(fixture.ProxyId, ref aabb, displacement);
                }
            }
        }
    }
}
