namespace TheBridge.LevelObjects.SceneryObjects
{
    using Audio;
    using Clock;
    using FarseerPhysics.Collision.Shapes;
    using FarseerPhysics.Common;
    using FarseerPhysics.Dynamics;
    using FarseerPhysics.Factories;
    using Levels;
    using LevelObjects.PhysicalObjects;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using OverlayPainting;
    using Rendering;

    /// <summary>
    /// A hanging object, such as a planter or a lantern, that swings from its hanging point.
    /// </summary>
    internal class Chandelier : DynamicBody
    {
        private readonly ImageType blueOverlayImage;
        
        /// <summary>
        /// The offset into the graphics that needs to be used to get to the hanging point.
        /// </summary>
        private readonly Vector2 hangingPointOffset;
       
        /// <summary>
        /// Indicates whether this chandelier should use overlay painting graphics.
        /// </summary>
        private readonly bool useOverlayPainting;

        /// <summary>
        /// The image to use.
        /// </summary>
        public ImageType imageType;

        /// <summary>
        /// The initial resting position.
        /// </summary>
        public Vector2 initialPosition;

        /// <summary>
        /// The initial rotation.
        /// </summary>
        public float initialRotation;

        /// <summary>
        /// Initializes a new instance of the Chandelier class.
        /// </summary>
        /// <param name="level">The level this object is associated with.</param>
        /// <param name="layerDepth">The layer depth to draw at.</param>
        /// <param name="gravityPlane">The gravity plane of the body.</param>
        /// <param name="position">The initial position.</param>
        /// <param name="rotation">The initial rotation.</param>
        /// <param name="imageType">The image to use.</param>
        public Chandelier(Level level, float layerDepth, GravityPlane gravityPlane, Vector2 position, float rotation, ImageType imageType)
            : base(level, layerDepth, gravityPlane, null, 0, 0, 0, 1, Vector2.Zero, new GenericDBBacktrackStateManager(3000, 65000), 0, false)
        {
            (this.previousStates as GenericDBBacktrackStateManager).dynamicBody = this;

            // Only bodies outside the normal gravity plane get the overlay-painted and blue layers
            // drawn over the base image.
            this.useOverlayPainting = gravityPlane != GravityPlane.Normal;

            this.initialPosition = position;
            this.initialRotation = rotation;

            this.imageType = imageType;
            SkipShadowIfDynamic = true;
            
            // The triangle gives the body mass and a fixture for the physics step; it is not what
            // gets drawn.
            var vertices = new Vertices();
            vertices.Add(new Vector2(0, 0));
            vertices.Add(new Vector2(100, 100));
            vertices.Add(new Vector2(-100, 100));
            this.body = BodyFactory.CreateBody(level.physicsSimulator, position, gravityPlane);
            this.body.BodyType = BodyType.Dynamic;
            this.body.CreateFixture(new PolygonShape(vertices, 100));
            
            Vector2 origin = new Vector2(0, 30);
            // This shift happens after the fixture has been created, so it does not move the
            // collision shape.
            vertices.Translate(ref origin);

            this.body.gravityPlane = gravityPlane;
            this.body.Rotation = this.initialRotation;
            this.body.Enabled = true;
            this.body.UserData = this;

            this.hangingPointOffset = Vector2.Zero;
            // Image types other than the two listed keep a zero offset and a default blue overlay
            // image.
            switch (this.imageType)
            {
                case ImageType.HangingPlanter:
                    this.hangingPointOffset = new Vector2(0f, -85.5f);
                    this.blueOverlayImage = ImageType.HangingPlanterBlue;
                    break;
                case ImageType.HangingLantern:
                    this.hangingPointOffset = new Vector2(0f, -89f);
                    this.blueOverlayImage = ImageType.HangingLanternBlue;
                    break;
            }
        }

        /// <summary>
        /// Resets the level object to its original state.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            this.body.Position = this.initialPosition;
            this.body.Rotation = this.initialRotation;

            // Re-applied on every reset so no physical body in the level ever collides with the
            // swinging decoration.
            for (int i = 0; i < this.level.PhysicalBodies.Count; i++)
            {
                this.level.PhysicalBodies[i].IgnoreCollisionWith(this.body);
            }
        }

        public override void Draw()
        {
            // The sprite is drawn at half scale with the hanging point offset added to its origin,
            // so the body position acts as the point it swings from.
            Drawer.Draw(TextureStatic.Get(this.imageType), this.body.Position, null, Color.White, this.body.Rotation, TextureStatic.GetOrigin(this.imageType) + this.hangingPointOffset, 0.5f, SpriteEffects.None, this.LayerDepth);

            if (this.useOverlayPainting)
            {
                // The overlay textures are drawn at full scale, which is why the hanging offset is
                // halved here to line up with the half-scale base sprite.
                Drawer.Draw(
                    OverlayPainter.GetTexture(this, this.imageType, 0), 
                    this.body.Position, 
                    null, 
                    Color.White, 
                    this.body.Rotation, 
                    TextureStatic.GetOrigin(OverlayPainter.masks[(int)this.imageType]) + this.hangingPointOffset * 0.5f, 
                    1, 
                    SpriteEffects.None, 
                    this.LayerDepth + 1e-05f);
                // Each overlay sits a small step above the previous layer depth so the draw order
                // stays base, painted, then blue.
                Drawer.Draw(
                    TextureStatic.Get(this.blueOverlayImage),
                    this.body.Position,
                    null,
                    Color.White,
                    this.body.Rotation,
                    TextureStatic.GetOrigin(this.blueOverlayImage) + this.hangingPointOffset * 0.5f,
                    1,
                    SpriteEffects.None,
                    this.LayerDepth + 2e-05f);
            }
        }
    }
}
