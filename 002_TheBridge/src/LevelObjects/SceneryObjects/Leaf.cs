/*
 * Moves one falling leaf and fades it out once it lands or leaves its allowed area. Update
 * advances Position by the given direction times the scaled drop speed. Every 150 calls it checks
 * static bodies' bounding boxes and height limits to start a fade. Fading uses the backtrackable
 * clock, so rewinding before the fade start restores full opacity. Once Transparency reaches zero,
 * Update records RemovedTime and HasFinishedDropping turns true. Leaves marked through ResetTicker
 * ignore collisions near their start, skip the height limits and fade when far from the camera.
 */
using System;
using System.Linq;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using TheBridge.Clock;
using TheBridge.GameElements;
using TheBridge.Input.Enums;
using TheBridge.Levels;
using TheBridge.Levels.Hub;
using TheBridge.LevelObjects.Gravity;
using TheBridge.LevelObjects.Mechanics;
using TheBridge.Rendering;
using TheBridge.Audio.Enums;
using TheBridge.Mathematics;
using TheBridge.Mathematics.AreaRegions;
using TheBridge.LevelObjects.PhysicalObjects;

namespace TheBridge.LevelObjects.SceneryObjects {
    class Leaf {
        public long CreationTime, RemovedTime;
        public float LayerDepth, Rotation;
        public Vector2 InitialPosition, Position;
        public static int FramesBetweenBoundingBoxChecks = 150;
        private float dropSpeed;
        private int frameIndex, ticker;
        private Vector2 initialPosition;
        /// <summary>
        /// Fade duration in clock ticks: 3 s at the tick scale used by AppleTree's comments.
        /// </summary>
        public const float TransparencyFadeTime = 30000000;
        /// <summary>
        /// -1 means not fading; otherwise this holds the clock time the fade began.
        /// </summary>
        public long transparencyFadeTime = -1;
        private bool proximityDrop;

        public Leaf(float layerDepth, Vector2 initialPosition, float dropSpeed, int frameIndex) {
            Reset(layerDepth, initialPosition, dropSpeed, frameIndex);
        }

        public float Transparency {
            get {
                if (transparencyFadeTime == -1) {
                    return 1;
                }
                // Rewinding to before the fade started cancels it, and the getter itself clears
                // the field.
                if (GameClock.BacktrackNow < transparencyFadeTime) {
                    transparencyFadeTime = -1;
                    return 1;
                }
                // Linear fade, so halfway through the 3 s gives 0.5.
                return 1 - MathHelper.Clamp((GameClock.BacktrackNow - transparencyFadeTime) / TransparencyFadeTime, 0, 1);
            }
        }

        public bool HasFinishedDropping {
            get {
                return RemovedTime != -1;
            }
        }

        public void ResetTicker() {
            proximityDrop = true;
        }

        public void Reset(float layerDepth, Vector2 initialPosition, float dropSpeed, int frameIndex) {
            // The drop speed is stored divided by 500, so 1.5 becomes 0.003 per update.
            this.dropSpeed = dropSpeed / (490 + 10);
            proximityDrop = false;
            this.frameIndex = frameIndex;
            this.initialPosition = initialPosition;
            Position = initialPosition;
            CreationTime = GameClock.BacktrackNow;
            LayerDepth = layerDepth;
            Rotation = 0;
            // Starting at 148 makes the first bounding check run on the third Update, since the
            // check compares the value before incrementing.
            ticker = 148;
            RemovedTime = -1;
            transparencyFadeTime = -1;
            InitialPosition = Position;
        }

        public void Update(ref Level level, ref Vector2 velocityDirection, float angleOffset, PhysicalBody physicalBodyToIgnoreForLeafCollision, float velocityMultiplier, ContainingArea noLeafKillRegion) {
            // A fully faded leaf is marked removed and no longer moves.
            if (Transparency == 0) {
                RemovedTime = GameClock.BacktrackNow;
                return;
            }
            Position += velocityDirection * dropSpeed * velocityMultiplier;
            // Checks run only while the leaf is not already fading, but the ticker keeps counting
            // during a fade.
            if (ticker++ >= FramesBetweenBoundingBoxChecks && transparencyFadeTime == -1) {
                ticker = 0;
                // Proximity leaves skip collision until they are more than 300 units from their
                // start.
                if (!proximityDrop || (proximityDrop && (Position - initialPosition).LengthSquared() > 300 * 300)) {
                    // No collision kill happens on the bridge or inside noLeafKillRegion, and the
                    // ignored body is excluded.
                    if (!HubWorld.IsPlayerOnTheBridge() && (noLeafKillRegion == null || (!noLeafKillRegion.Contains(ref Position)))) {
                        for (int n = 0; n < level.PhysicalBodies.Count; n++) {
                            var body = level.PhysicalBodies[n];
                            if (body.body.IsStatic && (physicalBodyToIgnoreForLeafCollision == null || !body.Equals(physicalBodyToIgnoreForLeafCollision))) {
                                if (body.boundingBox.Contains((int)Position.X, (int)Position.Y)) {
                                    transparencyFadeTime = GameClock.BacktrackNow;
                                    return;
                                }
                            }
                        }
                    }
                }
                if (!proximityDrop && Position.Y < -560 && transparencyFadeTime == -1) {
                    transparencyFadeTime = GameClock.BacktrackNow;
                }
                if (!proximityDrop && transparencyFadeTime == -1 && Position.Y > 3520 && HubWorld.IsPlayerOnTheBridge()) {
                    transparencyFadeTime = GameClock.BacktrackNow;
                }
                // Proximity leaves fade beyond sqrt(2) times the camera's bounding radius, because
                // the squared radius is doubled.
                if (proximityDrop && (Position - level.camera.AABBCenter).LengthSquared() > level.camera.BoundingCircleRadius * level.camera.BoundingCircleRadius * 2 && transparencyFadeTime == -1) {
                    transparencyFadeTime = GameClock.BacktrackNow;
                }
            }
            // Sways ±0.4 rad around angleOffset with a period of 2π·6543210 ticks.
            Rotation = angleOffset + 0.4f * (float)Math.Cos((GameClock.BacktrackNow - CreationTime) / 6543210f);
        }

        public void Draw() {
            ImageType type = HubWorld.IsPlayerOnTheBridge() ? ImageType.LeavesHubFalling : ImageType.LeavesTreeFalling;
            // Slower leaves get a larger offset; for example, a stored speed of 0.003 gives -10.
            // The offset shifts both the position and the origin, which leaves the unrotated
            // sprite in place while rotation pivots about a point above it.
            Vector2 offsetVector = new Vector2(0, -0.03f / dropSpeed);
            // Proximity leaves draw at twice the scale of the others.
            float dropScale = proximityDrop ? 0.5f : 0.25f;
            Drawer.Draw(TextureStatic.Get(type, frameIndex), Position + dropScale * offsetVector, TextureStatic.GetClipRectangle(type, frameIndex),
                Color.White * Transparency, Rotation + MathHelper.PiOver4, TextureStatic.GetOrigin(type, frameIndex) + offsetVector, dropScale, SpriteEffects.None, LayerDepth);
        }
    }
}
