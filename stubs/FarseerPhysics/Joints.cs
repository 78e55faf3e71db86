// Replaces part of the physics engine for this game (written from the game's calls): joints - the
// revolute (pin) joint between two bodies or between a body and a fixed world point.
using FarseerPhysics.Common;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics.Joints
{
    internal abstract class Joint
    {
        public Body BodyA;
        /// <summary>
        /// Null for a joint fixed to the world.
        /// </summary>
        public Body BodyB;

        public bool CollideConnected { get; set; }

        internal bool IsActive
        {
            get
            {
                return BodyA.Enabled && (BodyB == null || BodyB.Enabled) &&
                       (BodyA.InvMass > 0f || (BodyB != null && BodyB.InvMass > 0f));
            }
        }

        internal abstract void PrepareVelocity(float dt);

        internal abstract void SolveVelocity();

        internal abstract void SolvePosition();
    }

    /// <summary>
    /// Pins a point of body A to a point of body B (or of the world), leaving rotation free.
    /// </summary>
    internal class RevoluteJoint : Joint
    {
        public Vector2 LocalAnchorA;
        /// <summary>
        /// In body B's frame, or a world point when BodyB is null.
        /// </summary>
        public Vector2 LocalAnchorB;

        /// <summary>
        /// The accumulated impulse (x, y of the pin; z unused), kept between steps to warm-start.
        /// </summary>
        public Vector3 _impulse;

        private Vector2 _rA, _rB;
        private float _k11, _k12, _k22;

        public RevoluteJoint(Body bodyA, Body bodyB, Vector2 localAnchorA, Vector2 localAnchorB)
        {
            BodyA = bodyA;
            BodyB = bodyB;
            LocalAnchorA = localAnchorA;
            LocalAnchorB = localAnchorB;
        }

        private void ComputeArms(out Vector2 error)
        {
            Body a = BodyA, b = BodyB;
            _rA = MathUtils.Rotate(LocalAnchorA - a.LocalCenter, a.Xf.Angle);
            Vector2 pA = a.WorldCenter + _rA;
            Vector2 pB;
            float mB = 0f, iB = 0f;
            if (b == null)
            {
                _rB = Vector2.Zero;
                pB = LocalAnchorB;
            }
            else
            {
                _rB = MathUtils.Rotate(LocalAnchorB - b.LocalCenter, b.Xf.Angle);
                pB = b.WorldCenter + _rB;
                mB = b.InvMass;
                iB = b.InvI;
            }
            error = pB - pA;
            float mA = a.InvMass, iA = a.InvI;
            _k11 = mA + mB + iA * _rA.Y * _rA.Y + iB * _rB.Y * _rB.Y;
            _k12 = -iA * _rA.X * _rA.Y - iB * _rB.X * _rB.Y;
            _k22 = mA + mB + iA * _rA.X * _rA.X + iB * _rB.X * _rB.X;
        }

        /// <summary>
        /// Solves K x = c for the 2x2 symmetric matrix K.
        /// </summary>
        private Vector2 Solve(Vector2 c)
        {
            float det = _k11 * _k22 - _k12 * _k12;
            if (det == 0f)
            {
                return Vector2.Zero;
            }
            det = 1f / det;
            return new Vector2(det * (_k22 * c.X - _k12 * c.Y), det * (_k11 * c.Y - _k12 * c.X));
        }

        private void Apply(Vector2 impulse)
        {
            BodyA.ApplyImpulse(-impulse, _rA);
            if (BodyB != null)
            {
                BodyB.ApplyImpulse(impulse, _rB);
            }
        }

        internal override void PrepareVelocity(float dt)
        {
            ComputeArms(out _);
            Apply(new Vector2(_impulse.X, _impulse.Y));
        }

        internal override void SolveVelocity()
        {
            Vector2 vB = BodyB == null ? Vector2.Zero : BodyB.Velocity + MathUtils.Cross(BodyB.Spin, _rB);
            Vector2 cdot = vB - BodyA.Velocity - MathUtils.Cross(BodyA.Spin, _rA);
            Vector2 impulse = -Solve(cdot);
            _impulse.X += impulse.X;
            _impulse.Y += impulse.Y;
            Apply(impulse);
        }

        internal override void SolvePosition()
        {
            Vector2 error;
            ComputeArms(out error);
            Vector2 impulse = Solve(error);
            BodyA.ApplyPositionImpulse(impulse, _rA);
            if (BodyB != null)
            {
                BodyB.ApplyPositionImpulse(-impulse, _rB);
            }
        }
    }
}
