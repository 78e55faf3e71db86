/*
 * Snapshot node for a veil orb. It holds the position, rotation and animation frame from the orb's
 * state, its velocity and acceleration, its current and previous target bodies, the active and
 * dead flags, and the distance to the target recorded at activation. Reset stamps the node with
 * GameClock.BacktrackNow, and Equals decides whether the live orb has changed enough from this
 * snapshot to need another.
 */
namespace TheBridge.Clock
{
    using TheBridge.LevelObjects.Gravity;
    using TheBridge.LevelObjects.PhysicalObjects;
    using Microsoft.Xna.Framework;
    using System;

    internal class VeilOrbBacktrackState
    {
        public float Acceloration;
        public DynamicBody CurrentTarget;
        public float DistanceToTargetWhenActivated;
        public int Frame;
        public bool IsActive;
        public bool IsDead;
        public VeilOrbBacktrackState Next;
        public Vector2 Position;
        public DynamicBody PreviousTarget;
        public float Rotation;
        public long TimeStamp;
        public float Velocity;

        public void Reset(Vector2 position, float velocity, float acceloration, float rotation, int frame, DynamicBody currentTarget, DynamicBody previousTarget, bool isActive, float distanceToTargetWhenActivated, bool isDead)
        {
            this.TimeStamp = GameClock.BacktrackNow;
            this.Position = position;
            this.Velocity = velocity;
            this.Acceloration = acceloration;
            this.Rotation = rotation;
            this.Frame = frame;
            this.CurrentTarget = currentTarget;
            this.PreviousTarget = previousTarget;
            this.IsActive = isActive;
            this.DistanceToTargetWhenActivated = distanceToTargetWhenActivated;
            this.IsDead = isDead;
        }

        public bool Equals(VeilOrbTransitioner other)
        {
            // Motion is matched loosely: each position axis within 2, velocity within 10,
            // acceleration within 100 and rotation within 0.1, so a shift of 1.5 on X alone adds
            // no node. The frame, both targets, the flags and the activation distance must match
            // exactly, with targets compared through their Equals.
            return ((((((((Math.Abs((float)(this.Position.X - other.state.Position.X)) < 2f) && (Math.Abs((float)(this.Position.Y - other.state.Position.Y)) < 2f)) && ((Math.Abs((float)(this.Velocity - other.velocity)) < 10f) && (Math.Abs((float)(this.Acceloration - other.acceloration)) < 100f))) && (Math.Abs((float)(this.Rotation - other.state.Rotation)) < 0.1f)) && (this.Frame == other.state.Frame)) && (this.CurrentTarget.Equals((object)other.CurrentTarget) && this.PreviousTarget.Equals((object)other.previousTarget))) && (this.IsActive == other.isActive)) && (this.DistanceToTargetWhenActivated == other.DistanceToTargetWhenActivated) && this.IsDead == other.isDead);
        }
    }
}
