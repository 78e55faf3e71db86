/*
 * Draws one texture frame at a world position, rotation and scale, tinted by Transparency; Tree
 * builds on it. Draw returns early when the object is disposed or an optional gravity-angle range
 * rejects the player's gravity. It also returns early when the object is off camera in the hub
 * world, or when the player no longer collides with a linked body. Otherwise it draws the frame
 * and then calls the base Draw.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TheBridge.Rendering;
using TheBridge.LevelObjects.PhysicalObjects;
using TheBridge.Mathematics;
using TheBridge.Mathematics.AreaRegions;
using TheBridge.Levels;
using TheBridge.Clock;
using TheBridge.GameElements;

namespace TheBridge.LevelObjects.SceneryObjects
{
    class SingleImageScenery : Scenery
    {
        /// <summary>
        /// Only the first body's first fixture is checked in Draw. An empty list, or a first body
        /// with no fixtures, hides the image entirely.
        /// </summary>
        private readonly List<PhysicalBody> collideableFriends;
        public int Frame;
        public Vector2 Position;
        public float Rotation;
        public float Transparency;
        /// <summary>
        /// When non-null, the image is drawn only while the angle of gravity in the player's
        /// gravity plane lies inside this range.
        /// </summary>
        protected AngleRange badGravityAngle;
        internal ImageType imageType;

        /// <summary>
        /// Null means the sheet's own origin for the frame is used.
        /// </summary>
        protected Vector2? origin;
        protected Vector2 scale;

        public SingleImageScenery(Level level, float layerDepth, ImageType imageType, Vector2 worldPosition, float rotation)
            : base(level, layerDepth)
        {
            this.Transparency = 1;
            this.scale = Vector2.One * 0.5f;
            this.badGravityAngle = null;
            this.origin = null;
            this.imageType = imageType;
            this.Position = worldPosition;
            this.Rotation = rotation;
            this.collideableFriends = null;
            this.Frame = 0;
        }

        public SingleImageScenery(Level level, float layerDepth, ImageType imageType, Vector2 worldPosition,
                                  float rotation, List<PhysicalBody> collideableFriends, float scale)
            : this(level, layerDepth, imageType, worldPosition, rotation)
        {
            this.collideableFriends = collideableFriends;
            this.scale = Vector2.One * scale;
        }

        public SingleImageScenery(Level level, float layerDepth, ImageType imageType, Vector2 worldPosition, float rotation, float scale)
            : this(level, layerDepth, imageType, worldPosition, rotation)
        {
            this.scale = Vector2.One * scale;
        }

        public override void Draw()
        {
            if (level == null || level.camera == null || Disposed ||
                (badGravityAngle != null &&
                !(badGravityAngle.IsInRange(RotationHelper.Vector2ToAngle(
                level.physicsSimulator.Gravity[(int)GameWorld.player.body.gravityPlane].X,
                level.physicsSimulator.Gravity[(int)GameWorld.player.body.gravityPlane].Y)))))
                return;
            // Camera culling applies only in the hub world; in other levels the image is drawn
            // wherever it is.
            if (LevelTitleHelper.IsHubWorld(level.levelTitle) && !level.camera.IsInRange(ref Position))
                return;
            if (collideableFriends != null)
            {
                if (collideableFriends.Count <= 0)
                    return;
                if (collideableFriends[0].body.FixtureList.Count <= 0)
                    return;
                if (GameWorld.player.body.FixtureList.Count <= 0)
                    return;
                // The image is hidden while the player's first fixture ignores collisions with the
                // linked body's first fixture.
                if (GameWorld.player.body.FixtureList[0].CollisionFilter.IsFixtureIgnored(
                    collideableFriends[0].body.FixtureList[0]))
                {
                    return;
                }
            }
            Color col = Color.White * this.Transparency;
                Drawer.Draw(TextureStatic.Get(imageType, Frame), Position,
                    TextureStatic.GetClipRectangle(imageType, Frame), col,
                    Rotation, origin == null ? TextureStatic.GetOrigin(imageType, Frame) : origin.Value, scale,
                    SpriteEffects.None, LayerDepth);
            base.Draw();
        }
    }
}
