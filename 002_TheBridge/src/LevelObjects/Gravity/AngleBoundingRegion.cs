/*
 * Stops level rotation at angle limits while the player is inside this polygon. When the player's
 * average direction lies in ApplicationRange and is past minAngle or maxAngle with trigger input
 * pushing further, Update sets the level's rotationSpeedCap to zero. The static LastActiveRegion,
 * shared by every instance, decides which region restores the cap it read at construction once the
 * stop no longer applies.
 */
using FarseerPhysics.Common;
using Microsoft.Xna.Framework;
using TheBridge.GameElements;
using TheBridge.Levels;
using TheBridge.Mathematics;

namespace TheBridge.LevelObjects.Gravity
{
    internal class AngleBoundingRegion : PolygonRegion
    {
        readonly AngleRange ApplicationRange;
        public static AngleBoundingRegion LastActiveRegion;
        readonly float initialRotationSpeedCap;
        readonly LevelBase levelBase;


        readonly float maxAngle;
        readonly float minAngle;


        public AngleBoundingRegion(LevelBase level, Vertices verts, Vector2 center, AngleRange applicationRange, float minAngle, float maxAngle)
            : base(level, 0.0f, verts, center, false)
        {
            ApplicationRange = applicationRange;
            this.minAngle = minAngle;
            this.maxAngle = maxAngle;

            levelBase = level;
            initialRotationSpeedCap = levelBase.rotationSpeedCap;
        }

        public override void Update()
        {
            base.Update();
            Vector2 playerPos = GameWorld.player.body.Position;
            bool stopRotation = false;
            if (IsInsideRegion(ref playerPos))
            {
                float angle = RotationHelper.Vector2ToAngle(GameWorld.player.AverageVector.X, GameWorld.player.AverageVector.Y);
                if (ApplicationRange.IsInRange(angle))
                {
                    LastActiveRegion = this;

                    // Left trigger minus right trigger; a value of zero or less at minAngle, or
                    // zero or more at maxAngle, counts as pushing past the limit.
                    float val = GameWorld.controller.Contains(Input.Enums.ActionType.LeftTrigger) - GameWorld.controller.Contains(Input.Enums.ActionType.RightTrigger);

                    // The Pi bound keeps an angle on the far side of the circle from being read as
                    // past the limit.
                    if ((angle <= minAngle && System.Math.Abs(angle - minAngle) <= MathHelper.Pi && val <= 0.0f)
                        || (angle >= maxAngle && System.Math.Abs(angle - maxAngle) <= MathHelper.Pi && val >= 0.0f))
                    {
                        stopRotation = true;
                        levelBase.rotationSpeedCap = 0.0f;
                    }
                }
            }
            if (!stopRotation && Equals(LastActiveRegion))
            {
                levelBase.rotationSpeedCap = initialRotationSpeedCap;
            }
        }
    }
}
