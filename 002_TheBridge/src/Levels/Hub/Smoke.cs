/*
 * One smoke puff that drifts with its gravity plane's gravity, spins, and grows and fades over a
 * 4s lifetime measured on GameClock.BacktrackNow from CreationTime. Each step is signed by the
 * backtrack direction, so a rewind runs the puff backwards. Reset readies a puff for reuse, and
 * Update sets RemovedTime when the lifetime ends, for the owner to act on.
 */
using FarseerPhysics;
using Microsoft.Xna.Framework;
using TheBridge.Clock;
using TheBridge.GameElements;
using TheBridge.Mathematics;
using TheBridge.Rendering;

namespace TheBridge.Levels.Hub
{
    class Smoke
    {
        private readonly int gravityPlaneIndex;
        private readonly float layerDepth;
        private float angularVelocity;
        public long CreationTime;
        private const float Duration = 40000000; //4s
        private const float GreyScale = 245f / 255f;
        private float offsetAngle;
        private Vector2 position;
        /// <summary>
        /// -1 while live, else the backtrack time at which the lifetime ran out.
        /// </summary>
        public long RemovedTime;
        private float rotation;
        private float scale;
        private float transparency;
        private Vector2 velocity;
        private readonly bool veilMode;

        public Smoke(Vector2 startPosition, float startRotation, float angularVelocity, float layerDepth, int gravityPlaneIndex, float scale, float offsetAngle)
        {
            this.gravityPlaneIndex = gravityPlaneIndex;
            // A nonzero plane index means veil mode: drift follows gravity instead of opposing it,
            // and drawing uses a third of the opacity.
            veilMode = gravityPlaneIndex == 0 ? false : true;
            velocity = new Vector2(0, 0);
            this.layerDepth = layerDepth;
            transparency = 1;
            Reset(startPosition, startRotation, angularVelocity, scale, offsetAngle);
        }

        public void Reset(Vector2 startPosition, float startRotation, float angularVelocity, float scale,
                          float offsetAngle)
        {
            position = startPosition;
            rotation = startRotation;
            this.angularVelocity = angularVelocity;
            velocity.X = velocity.Y = 0;
            transparency = GreyScale;
            RemovedTime = -1;
            this.scale = scale;
            CreationTime = GameClock.BacktrackNow;
            this.offsetAngle = offsetAngle;
        }

        public void Update()
        {
            if (GameWorld.player.level == null)
            {
                return;
            }

            // 1 going forward; negative and scaled by the backtrack speed while rewinding.
            float direction = TimeBacktracker.IsActive() ? -TimeBacktracker.GetBacktrackSpeed() : 1;

            Vector2 gravity = GameWorld.player.level.physicsSimulator.Gravity[gravityPlaneIndex];
            // Gravity is turned by offsetAngle and shrunk to a small push.
            gravity = RotationHelper.AngleToVector2(RotationHelper.Vector2ToAngle(gravity.X, gravity.Y) + offsetAngle) *
                      0.005f * (veilMode ? 1 : -1) * direction;
            velocity = velocity + gravity;
            position = position + velocity * direction;
            rotation = rotation + angularVelocity * direction;

            var percentOfLifetimeComplete = (GameClock.BacktrackNow - CreationTime) / Duration;
            if (percentOfLifetimeComplete >= 1)
            {
                // Never removed during a rewind, so a puff past its end can run back into its
                // lifetime.
                if (!TimeBacktracker.IsActive())
                {
                    RemovedTime = GameClock.BacktrackNow;
                }
            }
            else
            {
                // Squared for a slow start: at half life, 0.25 gives transparency 0.75 × GreyScale
                // and scale 0.5625; this scale replaces the one given to Reset.
                percentOfLifetimeComplete *= percentOfLifetimeComplete;
                transparency = (1 - percentOfLifetimeComplete) * GreyScale;
                scale = 0.25f + percentOfLifetimeComplete*1.25f;
            }
        }

        public void Draw()
        {
            Drawer.Draw(TextureStatic.Get(ImageType.Smoke), position, TextureStatic.GetClipRectangle(ImageType.Smoke, 0),
                        Color.White*transparency*(veilMode ? 0.33333f : 1), rotation,
                        TextureStatic.GetOrigin(ImageType.Smoke, 0), scale, 0, layerDepth);
        }
    }
}
