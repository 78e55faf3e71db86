/*
 * Holds one link of a physics chain: its body, backtrack state, joint and the initial values that
 * Reset restores. On each simulated step, CalculateAngleAndStorePreviousValues keeps the last
 * velocity and angle, then measures the bend against the two neighbouring links. After a
 * backtrack, ResetPreviousAngleAfterBacktrack lines PreviousAngle up with Angle. Because this is a
 * struct, each method changes only the instance it is called on, so callers must use the stored
 * element and not a copy.
 */
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using TheBridge.Clock;
using FarseerPhysics.Dynamics.Joints;
using TheBridge.LevelObjects.Gravity;
using TheBridge.Levels;
using TheBridge.Mathematics;

namespace TheBridge.LevelObjects.PhysicalObjects
{
    struct ChainLink
    {
        public Body Body; // Strong reference; must dispose
        public ChainBodyBacktrackStateManager PreviousStates; // Strong reference; must dispose

        // Weak references
        public RevoluteJoint Joint;
        public EscherianTriggerRegion EscherianTriggerRegion;

        public Vector3 InitialJointImpulse;
        public Vector2 InitialPosition;
        public float InitialRotation;
        public float LayerDepth;

        public float Angle;
        public float PreviousAngle;
        public Vector2 PreviousVelocity;

        public void Reset()
        {
            EscherianTriggerRegion = null;

            Body.Position = InitialPosition;
            Body.Rotation = InitialRotation;
            Body.LinearVelocity = Vector2.Zero;
            Body.Force = Vector2.Zero;
            Body.AngularVelocity = 0;
            Body.Torque = 0;

            Angle = 0;
            PreviousAngle = 0;

            // The joint may be null. When there is one, its accumulated impulse goes back to the
            // value captured at setup.
            if (Joint != null) Joint._impulse = InitialJointImpulse;
            
            PreviousStates.Clear();
        }

        public void ResetPreviousAngleAfterBacktrack()
        {
            PreviousAngle = Angle;
        }

        /// <summary>
        /// Call when the chain link is simulated.
        /// </summary>
        public void CalculateAngleAndStorePreviousValues(ref ChainLink previous, ref ChainLink next)
        {
            PreviousVelocity = Body.LinearVelocity;
            PreviousAngle = Angle;
            Angle = RotationHelper.AngleDifference(Body.Position - previous.Body.Position, Body.Position - next.Body.Position);
            // Reset sets both angles to zero, so the first measurement after it makes
            // PreviousAngle equal Angle instead of jumping from 0.
            if (PreviousAngle == 0) PreviousAngle = Angle;
        }
    }
}
