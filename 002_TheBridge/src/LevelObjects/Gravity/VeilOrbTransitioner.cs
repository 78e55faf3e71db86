/*
 * Moves the orb's sprite on each forward update. It either rides at its current target's position,
 * or, once a level sets CurrentTarget and isActive, flies towards that target with its speed
 * growing each frame until the next step would reach it. The motion state lives in public fields,
 * which VeilOrbBacktrackStateManager snapshots after every forward update and restores during a
 * rewind; Update does nothing else while rewinding. Reset returns the orb to the body it was built
 * with and empties that history.
 */
using Microsoft.Xna.Framework;
using TheBridge.Clock;
using TheBridge.LevelObjects.PhysicalObjects;
using TheBridge.LevelObjects.SceneryObjects;
using TheBridge.Levels;
using TheBridge.Mathematics;
using TheBridge.Rendering;

namespace TheBridge.LevelObjects.Gravity
{
    /// <summary>
    /// An orb of the veil that rides on a dynamic body. A level sends it to another body by setting
    /// CurrentTarget and isActive: it then accelerates towards that body and, on reaching it, rides
    /// on it. isDead hides and stops it. Its sprite is the state scenery.
    /// </summary>
    class VeilOrbTransitioner : LevelObject
    {
        public float acceloration = 2000f;
        public DynamicBody CurrentTarget;
        /// <summary>
        /// Zero means the flight has not started yet, and the first active update then sets it and
        /// restarts velocity.
        /// </summary>
        public float DistanceToTargetWhenActivated;
        public bool isActive;
        public bool isDead;
        public DynamicBody previousTarget;
        public SingleImageScenery state;
        public float velocity;

        private readonly DynamicBody initialTarget;
        private readonly VeilOrbBacktrackStateManager previousStates;

        public VeilOrbTransitioner(Level level, float layerDepth, ImageType image, DynamicBody target)
            : base(level, layerDepth)
        {
            initialTarget = CurrentTarget = previousTarget = target;
            state = new SingleImageScenery(level, layerDepth, image, target.body.Position, 0f);
            previousStates = new VeilOrbBacktrackStateManager(this);
        }

        public override void Reset()
        {
            base.Reset();
            CurrentTarget = previousTarget = initialTarget;
            isActive = isDead = false;
            velocity = DistanceToTargetWhenActivated = 0f;
            state.Position = CurrentTarget.body.Position;
            previousStates.Clear();
        }

        public override void Update()
        {
            if (TimeBacktracker.IsActive())
            {
                previousStates.PopAndSet();
                return;
            }
            if (!isDead)
            {
                Vector2 toTarget = CurrentTarget.body.Position - state.Position;
                float distance = toTarget.Length();
                if (isActive)
                {
                    if (DistanceToTargetWhenActivated == 0f)
                    {
                        DistanceToTargetWhenActivated = distance;
                        velocity = 0f;
                    }
                    // Velocity gains acceloration/60 per update, and each step is velocity/60.
                    // With 2000 the step grows by about 0.56 per update, so a still target 100
                    // away is reached on the 19th update, after 95 has been covered in the first
                    // 18.
                    velocity += acceloration / 60f;
                    // The arrival test runs before the division below, so a distance of 0 always
                    // counts as arrival and never divides by zero.
                    if (velocity / 60f >= distance)
                    {
                        isActive = false;
                        previousTarget = CurrentTarget;
                        DistanceToTargetWhenActivated = 0f;
                        velocity = 0f;
                    }
                    else
                    {
                        state.Position += toTarget * (velocity / 60f / distance);
                        state.Rotation = RotationHelper.Vector2ToAngle(toTarget.X, toTarget.Y);
                    }
                }
                // This also runs on the arrival update, so the orb lands exactly on the target and
                // then follows it.
                if (!isActive)
                    state.Position = CurrentTarget.body.Position;
            }
            // Pushes on every forward update, whether the orb is dead or not.
            previousStates.Push();
        }

        public override void Draw()
        {
            if (!isDead)
                state.Draw();
        }
    }
}
