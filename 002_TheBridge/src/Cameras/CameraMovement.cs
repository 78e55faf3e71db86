/*
 * Eases a camera from an initial position, rotation and scale to target values over a given
 * duration with cubic transitions. Nothing moves until Start launches all three transitions.
 * Update then advances them, and once none is still transitioning it clears HasStarted and sets
 * HasCompleted.
 */
using Microsoft.Xna.Framework;
using TheBridge.Mathematics;

namespace TheBridge.Cameras
{
    internal class CameraMovement
    {
        private readonly float targetRotation;
        private readonly float targetScale;
        private Vector2 targetPosition;

        public bool HasCompleted;
        public bool HasStarted;
        public tVector2 Position;
        public tfloat Rotation;
        public tfloat Scale;
        public float duration;

        public CameraMovement(Vector2 initialPosition, float initialRotation, float initialScale, Vector2 targetPosition, float targetRotation, float targetScale, float durationOfMovementInSeconds)
        {
            Position = new tVector2(initialPosition.X, initialPosition.Y);
            Rotation = new tfloat(initialRotation);
            Scale = new tfloat(initialScale);

            HasStarted = false;
            this.targetPosition = targetPosition;

            this.targetRotation = targetRotation;
            this.targetScale = targetScale;
            duration = durationOfMovementInSeconds;
        }

        public void Start()
        {
            HasStarted = true;

            // The targets are held until Start, so the motion begins from the initial values.
            Position.GoTo(targetPosition.X, targetPosition.Y, duration, false, TransitionType.Cubic);
            Scale.GoTo(targetScale, duration, false, TransitionType.Cubic);
            Rotation.GoTo(targetRotation, duration, false, TransitionType.Cubic);
        }

        public void Update()
        {
            if (HasStarted)
            {
                Position.Update();
                Rotation.Update();
                Scale.Update();

                // Completion waits for the slowest of the three transitions.
                if (Scale.IsTransitioning || Rotation.IsTransitioning || Position.IsTransitioning) return;

                HasStarted = false;
                HasCompleted = true;
            }
        }
    }
}
