/*
 * Builds static physics bodies for level platforms and draws their images at the body's position.
 * The collision outline comes from an image's stored vertices, a supplied vertex list, or a
 * ready-made shape. Most constructors follow the same path: read the outline; if its centroid lies
 * more than one unit from the origin, shift a copy by minus a scaled image origin minus the
 * perspective offset; split it into convex pieces by ear clipping; create a static body at the
 * position with one polygon fixture per piece; set friction to 1; then apply rotation and enable
 * the body. Shorter constructors chain into fuller ones, then adjust friction, collision group,
 * shadow flag or UserData. Draw reads the body, images, drawOffset, scale and dontDraw set during
 * construction.
 */
#region Using directives

using Microsoft.Xna.Framework;
using TheBridge.LevelObjects.PhysicalObjects;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common.Decomposition;
using FarseerPhysics.Common;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics;
using TheBridge.Rendering;
using TheBridge.Levels;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
#endregion

namespace TheBridge.LevelObjects.Platforms.Standard
{
    class Platform : PhysicalBody
    {
        #region Fields

        /// <summary>
        /// Image whose vertex data gives the outline in the image-only constructors, and which Draw
        /// renders first. When it is ImageType.Blank, Draw renders nothing for this platform,
        /// including the overlay.
        /// </summary>
        public ImageType collideImage;
        /// <summary>
        /// Set to true only by the vertices-plus-image constructor without a draw offset. Draw then
        /// returns right after base.Draw, so the body still collides but no sprite appears.
        /// </summary>
        bool dontDraw = false;
        /// <summary>
        /// Added to the body position only when drawing, so it moves the sprite without moving the
        /// collision fixtures.
        /// </summary>
        protected Vector2 drawOffset;
        /// <summary>
        /// Drawn over collideImage at LayerDepth + 0.5, but only when it differs from collideImage
        /// and is not Blank. It is placed with collideImage's origin, not its own.
        /// </summary>
        public ImageType overlayImage;
        /// <summary>
        /// Sprite scale passed to Drawer.Draw. Some constructors also multiply the image origin by
        /// it when shifting vertices; others use a fixed 0.5 there.
        /// </summary>
        public float scale;
        #endregion



        #region Constructors

        /// <summary>
        /// Image-based platform with a separate overlay image, draw offset and scale. Here scale
        /// drives both the sprite size and the vertex shift.
        /// </summary>
        public Platform(Level level, float layerDepth, Vector2 position, float rotation, ImageType collideImage, ImageType overlayImage, Vector2 drawOffset, float scale) :
            base(level, layerDepth)
        {

            this.scale = scale;
            this.drawOffset = drawOffset;
            this.overlayImage = overlayImage;
            this.SkipShadowIfDynamic = false;


            //Originally CreateDefaultFixtures
            this.collideImage = collideImage;

            // The outline comes from data stored for collideImage, so collision and sprite share
            // one image key.
            var filledVertices = ObjectStatic.GetVertices(this.collideImage);

            Vector2 centroid = filledVertices.GetCentroid();


            // The shift is applied only when the centroid's squared length exceeds 1. For example,
            // a centroid of (0.5, 0.5) gives 0.5 and the vertices stay as stored, while (2, 0)
            // gives 4 and the copy is shifted.
            if ((centroid.LengthSquared() > 1))
            {
                // When the stored origin reads as zero, TextureStatic.Get is called before the
                // origin is read again for the offset below.
                if (TextureStatic.GetOrigin(this.collideImage).Equals(Vector2.Zero))
                    TextureStatic.Get(this.collideImage);

                // Worked example: with scale 0.5, origin (100, 40) and a perspective offset of (0,
                // 0), the vertices move by (-50, -20).
                Vector2 verticesCentroidOffset = -this.scale * //We do this last because scale DOESN'T affect physics objects
                    TextureStatic.GetOrigin(this.collideImage) - PerspectiveFinder.GetOffsetVector();

                filledVertices = new Vertices(filledVertices); //So the original vertices list is unaffected.
                filledVertices.Translate(ref verticesCentroidOffset);
            }


            // Farseer polygon shapes must be convex, so a concave outline is split into several
            // convex polygons that together cover it.
            List<Vertices> vertices = EarclipDecomposer.ConvexPartition(filledVertices);



            //Create the body
            body = BodyFactory.CreateBody(level.physicsSimulator, position, FarseerPhysics.Dynamics.GravityPlane.Normal);
            // Static bodies are not moved by gravity or collisions; other bodies collide against
            // them.
            body.BodyType = BodyType.Static;
            // Links the body back to this platform object. Several other constructors leave this
            // unset, or set it only when shadows are not skipped.
            body.UserData = this;

            for (int i = 0; i < vertices.Count; i++)
            {
                Vertices v = vertices[i];
                // Pieces with fewer than two vertices are skipped. Each kept piece becomes a
                // polygon fixture with density 1.
                if (v.Count >= 2)
                    body.CreateFixture(new PolygonShape(v, 1));
            }


            //All platform frictions are set to 1
            for (int i = 0; i < body.FixtureList.Count; i++)
            {
                // This runs after every fixture exists, so each convex piece gets the same
                // friction.
                body.FixtureList[i].Friction = 1f;
            }
            
            //Rotation
            body.Rotation = rotation;
            // Rotation is applied after the fixtures are attached, so the whole outline turns
            // about the body's position.
            body.Enabled = true;
        }

        /// <summary>
        /// Same steps as the first constructor, but with a fixed scale of 0.5, no draw offset, and
        /// the collide image reused as the overlay. Draw's overlay check therefore never draws a
        /// second sprite.
        /// </summary>
        public Platform(Level level, float layerDepth, Vector2 position, float rotation, ImageType collideImage) :
            base(level, layerDepth)
        {
            this.scale = 0.5f;
            this.drawOffset = Vector2.Zero;
            this.SkipShadowIfDynamic = false;

            this.collideImage = collideImage;
            this.overlayImage = collideImage;


            var filledVertices = ObjectStatic.GetVertices(this.collideImage);

            Vector2 centroid = filledVertices.GetCentroid();


            if ((centroid.LengthSquared() > 1))
            {
                if (TextureStatic.GetOrigin(this.collideImage).Equals(Vector2.Zero))
                    TextureStatic.Get(this.collideImage);

                // The factor is fixed at 0.5 here, matching the scale set above.
                Vector2 verticesCentroidOffset = -0.5f * //We do this last because scale DOESN'T affect physics objects
                    TextureStatic.GetOrigin(this.collideImage) - PerspectiveFinder.GetOffsetVector();

                filledVertices = new Vertices(filledVertices); //So the original vertices list is unaffected.
                filledVertices.Translate(ref verticesCentroidOffset);
            }


            List<Vertices> vertices = EarclipDecomposer.ConvexPartition(filledVertices);



            //Create the body
            body = BodyFactory.CreateBody(level.physicsSimulator, position, FarseerPhysics.Dynamics.GravityPlane.Normal);
            body.BodyType = BodyType.Static;
            body.UserData = this;

            for (int i = 0; i < vertices.Count; i++)
            {
                Vertices v = vertices[i];
                if (v.Count >= 2)
                    body.CreateFixture(new PolygonShape(v, 1));
            }


            //All platform frictions are set to 1
            for (int i = 0; i < body.FixtureList.Count; i++)
            {
                body.FixtureList[i].Friction = 1f;
            }
            
            //Rotation
            body.Rotation = rotation;
            body.Enabled = true;
        }

        /// <summary>
        /// Image-based platform whose vertex shift uses a caller-given origin instead of the
        /// texture's. Because of that, no texture lookup happens before the offset is computed.
        /// </summary>
        public Platform(Level level, float layerDepth, Vector2 position, float rotation, ImageType collideImage, ImageType overlayImage, Vector2 drawOffset, Vector2 forcedOrigin, float scale) :
            base(level, layerDepth)
        {
            this.scale = scale;
            this.drawOffset = drawOffset;
            this.SkipShadowIfDynamic = false;

            //Originally CreateDefaultFixtures
            this.collideImage = collideImage;
            this.overlayImage = overlayImage;

            var filledVertices = ObjectStatic.GetVertices(this.collideImage);

            Vector2 centroid = filledVertices.GetCentroid();


            if ((centroid.LengthSquared() > 1))
            {
                // forcedOrigin is always halved here, whatever the scale argument is. The scale
                // argument only affects drawing.
                Vector2 verticesCentroidOffset = -0.5f * //We do this last because scale DOESN'T affect physics objects
                    forcedOrigin - PerspectiveFinder.GetOffsetVector();

                filledVertices = new Vertices(filledVertices); //So the original vertices list is unaffected.
                filledVertices.Translate(ref verticesCentroidOffset);
            }


            List<Vertices> vertices = EarclipDecomposer.ConvexPartition(filledVertices);


            //Create the body
            body = BodyFactory.CreateBody(level.physicsSimulator, position, FarseerPhysics.Dynamics.GravityPlane.Normal);
            body.BodyType = BodyType.Static;
            body.UserData = this;

            for (int i = 0; i < vertices.Count; i++)
            {
                Vertices v = vertices[i];
                if (v.Count >= 2)
                    body.CreateFixture(new PolygonShape(v, 1));
            }


            //All platform frictions are set to 1
            for (int i = 0; i < body.FixtureList.Count; i++)
            {
                body.FixtureList[i].Friction = 1f;
            }
            
            //Rotation
            body.Rotation = rotation;
            body.Enabled = true;
        }

        // Creates one with a vertices array
        public Platform(Level level, float layerDepth, Vector2 position, float rotation, Vertices vertices, bool playerCollidable) :
            this(level, layerDepth, position, rotation, vertices, Vector2.One * 10, 0.5f, playerCollidable)
        {
            // The chained constructor has already built the body from the given vertices, with
            // image origin (10, 10) and scale 0.5. When shifted, the vertices move by (-5, -5)
            // minus the perspective offset.
            this.scale = 0.5f;

            // Non-collidable platforms already got collision group -2 from the chained
            // constructor; here their friction is also dropped from 1 to 0.
            if (!playerCollidable)
                for (int i = 0; i < body.FixtureList.Count; i++)
                {
                    body.FixtureList[i].Friction = 0f;
                }
        }

        /// <summary>
        /// Adds a shadow flag to the previous constructor, which leaves SkipShadowIfDynamic true
        /// and UserData unset.
        /// </summary>
        public Platform(Level level, float layerDepth, Vector2 position, float rotation, Vertices vertices, bool playerCollidable, bool ignoreShadow) :
            this(level, layerDepth, position, rotation, vertices, playerCollidable)
        {
            // Replaces the chained constructor's true value. UserData is set only when the shadow
            // is kept, so ignored-shadow platforms stay without it.
            this.SkipShadowIfDynamic = ignoreShadow;
            if (!this.SkipShadowIfDynamic)
                body.UserData = this;
        }

        /// <summary>
        /// Vertices are supplied by the caller; collideImage is used only for drawing and as the
        /// origin for the shift.
        /// </summary>
        public Platform(Level level, float layerDepth, Vector2 position, float rotation, Vertices vertices, ImageType collideImage, Vector2 drawOffset, float scale) :
            base(level, layerDepth)
        {
            this.scale = scale;
            this.drawOffset = drawOffset;
            this.SkipShadowIfDynamic = false;

            

            //Originally CreateDefaultFixtures
            this.collideImage = collideImage;
            this.overlayImage = collideImage;


            // The centroid of the caller's list decides whether the shift happens, exactly as in
            // the image-based constructors.
            Vector2 centroid = vertices.GetCentroid();


            if ((centroid.LengthSquared() > 1))
            {
                if (TextureStatic.GetOrigin(this.collideImage).Equals(Vector2.Zero))
                    TextureStatic.Get(this.collideImage);

                // Worked example: with scale 0.25, origin (80, 80) and a perspective offset of (0,
                // 0), the vertices move by (-20, -20).
                Vector2 verticesCentroidOffset = -this.scale * //We do this last because scale DOESN'T affect physics objects
                    TextureStatic.GetOrigin(this.collideImage) - PerspectiveFinder.GetOffsetVector();

                vertices = new Vertices(vertices); //So the original vertices list is unaffected.
                vertices.Translate(ref verticesCentroidOffset);
            }


            // Each convex piece becomes its own fixture below.
            List<Vertices> subject = EarclipDecomposer.ConvexPartition(vertices);
            


            
            //Create the body
            body = BodyFactory.CreateBody(level.physicsSimulator, position, FarseerPhysics.Dynamics.GravityPlane.Normal);
            body.BodyType = BodyType.Static;
            body.UserData = this;

            for (int i = 0; i < subject.Count; i++)
            {
                Vertices v = subject[i];
                if (v.Count >= 2)
                    body.CreateFixture(new PolygonShape(v, 1));
            }


            //All platform frictions are set to 1
            for (int i = 0; i < body.FixtureList.Count; i++)
            {
                body.FixtureList[i].Friction = 1f;
            }
            
            //Rotation
            body.Rotation = rotation;
            body.Enabled = true;
        }

        /// <summary>
        /// Chains with a zero draw offset, then hides the sprite. The platform collides but Draw
        /// skips it.
        /// </summary>
        public Platform(Level level, float layerDepth, Vector2 position, float rotation, Vertices vertices, ImageType collideImage) :
            this(level, layerDepth, position, rotation, vertices, collideImage, Vector2.Zero)
        {
            // makes the platform invisible
            this.dontDraw = true;
        }

        /// <summary>
        /// Fixed-0.5 version of the vertices-plus-image constructor. The false written to dontDraw
        /// here is overwritten by the invisible variant after this body runs.
        /// </summary>
        public Platform(Level level, float layerDepth, Vector2 position, float rotation, Vertices vertices, ImageType collideImage, Vector2 drawOffset) :
            base(level, layerDepth)
        {
            this.dontDraw = false;
            this.scale = 0.5f;
            this.drawOffset = drawOffset;
            this.SkipShadowIfDynamic = false;



            //Originally CreateDefaultFixtures
            this.collideImage = collideImage;
            this.overlayImage = collideImage;


            Vector2 centroid = vertices.GetCentroid();


            if ((centroid.LengthSquared() > 1))
            {
                if (TextureStatic.GetOrigin(this.collideImage).Equals(Vector2.Zero))
                    TextureStatic.Get(this.collideImage);

                // The origin is halved to match the fixed scale of 0.5.
                Vector2 verticesCentroidOffset = -0.5f * //We do this last because scale DOESN'T affect physics objects
                    TextureStatic.GetOrigin(this.collideImage) - PerspectiveFinder.GetOffsetVector();

                vertices = new Vertices(vertices); //So the original vertices list is unaffected.
                vertices.Translate(ref verticesCentroidOffset);
            }


            List<Vertices> subject = EarclipDecomposer.ConvexPartition(vertices);




            //Create the body
            body = BodyFactory.CreateBody(level.physicsSimulator, position, FarseerPhysics.Dynamics.GravityPlane.Normal);
            body.BodyType = BodyType.Static;
            body.UserData = this;

            for (int i = 0; i < subject.Count; i++)
            {
                Vertices v = subject[i];
                if (v.Count >= 2)
                    body.CreateFixture(new PolygonShape(v, 1));
            }


            //All platform frictions are set to 1
            for (int i = 0; i < body.FixtureList.Count; i++)
            {
                body.FixtureList[i].Friction = 1f;
            }


            //Rotation
            body.Rotation = rotation;
            body.Enabled = true;
        }

        /// <summary>
        /// Passes a scale of 0.5 to the full forced-origin constructor.
        /// </summary>
        public Platform(Level level, float layerDepth, Vector2 position, float rotation, Vertices vertices, Vector2 forcedOrigin, ImageType collideImage, Vector2 drawOffset) :
            this(level, layerDepth, position, rotation, vertices, forcedOrigin, collideImage, drawOffset, 0.5f)
        {
        }
        /// <summary>
        /// Vertices plus a caller-given origin; the texture origin is never read while building the
        /// body.
        /// </summary>
        public Platform(Level level, float layerDepth, Vector2 position, float rotation, Vertices vertices, Vector2 forcedOrigin, ImageType collideImage, Vector2 drawOffset, float scale) :
            base(level, layerDepth)
        {
            this.dontDraw = false;
            this.scale = scale;
            this.drawOffset = drawOffset;
            this.SkipShadowIfDynamic = false;



            //Originally CreateDefaultFixtures
            this.collideImage = collideImage;
            this.overlayImage = collideImage;


            Vector2 centroid = vertices.GetCentroid();


            if ((centroid.LengthSquared() > 1))
            {
                // forcedOrigin is halved regardless of the scale argument, so scale only changes
                // sprite size here.
                Vector2 verticesCentroidOffset = -0.5f * //We do this last because scale DOESN'T affect physics objects
                    forcedOrigin - PerspectiveFinder.GetOffsetVector();

                vertices = new Vertices(vertices); //So the original vertices list is unaffected.
                vertices.Translate(ref verticesCentroidOffset);
            }


            List<Vertices> subject = EarclipDecomposer.ConvexPartition(vertices);




            //Create the body
            body = BodyFactory.CreateBody(level.physicsSimulator, position, FarseerPhysics.Dynamics.GravityPlane.Normal);
            body.BodyType = BodyType.Static;
            body.UserData = this;

            for (int i = 0; i < subject.Count; i++)
            {
                Vertices v = subject[i];
                if (v.Count >= 2)
                    body.CreateFixture(new PolygonShape(v, 1));
            }


            //All platform frictions are set to 1
            for (int i = 0; i < body.FixtureList.Count; i++)
            {
                body.FixtureList[i].Friction = 1f;
            }


            //Rotation
            body.Rotation = rotation;
            body.Enabled = true;
        }

        /// <summary>
        /// Forced-origin platform that also records a list of bodies in the inherited
        /// collidableFriends field.
        /// </summary>
        public Platform(Level level, float layerDepth, Vector2 position, float rotation, Vertices vertices, Vector2 forcedOrigin, ImageType collideImage, Vector2 drawOffset,
            List<PhysicalBody> collidableFriends) :
            this(level, layerDepth, position, rotation, vertices, forcedOrigin, collideImage, drawOffset)
        {
            // SkipShadowIfDynamic is true exactly when a list was passed; a null list keeps it
            // false.
            this.SkipShadowIfDynamic = collidableFriends != null;
            this.collidableFriends = collidableFriends;
        }

        /// <summary>
        /// Vertices with an explicit image origin and a sprite scale. The shift below halves
        /// imageOrigin instead of using scale.
        /// </summary>
        public Platform(Level level, float layerDepth, Vector2 position, float rotation, Vertices vertices, Vector2 imageOrigin, float scale, ImageType collideImage) :
            base(level, layerDepth)
        {
            this.dontDraw = false;
            this.scale = scale;
            this.drawOffset = Vector2.Zero;
            this.SkipShadowIfDynamic = false;



            //Originally CreateDefaultFixtures
            this.collideImage = collideImage;
            this.overlayImage = collideImage;


            // This starts as the caller's own list; the copy below is made only when a shift is
            // needed.
            var filledVertices = vertices;

            Vector2 centroid = filledVertices.GetCentroid();


            if ((centroid.LengthSquared() > 1))
            {
                Vector2 verticesCentroidOffset = -0.5f * //We do this last because scale DOESN'T affect physics objects
                    imageOrigin - PerspectiveFinder.GetOffsetVector();

                filledVertices = new Vertices(filledVertices); //So the original vertices list is unaffected.
                filledVertices.Translate(ref verticesCentroidOffset);
            }


            List<Vertices> subject = EarclipDecomposer.ConvexPartition(filledVertices);




            //Create the body
            body = BodyFactory.CreateBody(level.physicsSimulator, position, FarseerPhysics.Dynamics.GravityPlane.Normal);
            body.BodyType = BodyType.Static;
            body.UserData = this;

            for (int i = 0; i < subject.Count; i++)
            {
                Vertices v = subject[i];
                if (v.Count >= 2)
                    body.CreateFixture(new PolygonShape(v, 1));
            }


            //All platform frictions are set to 1
            for (int i = 0; i < body.FixtureList.Count; i++)
            {
                body.FixtureList[i].Friction = 1f;
            }


            //Rotation
            body.Rotation = rotation;
            body.Enabled = true;
        }

        /// <summary>
        /// Adds a shadow choice to the non-image vertices constructor, which sets
        /// SkipShadowIfDynamic to true and never sets UserData.
        /// </summary>
        public Platform(Level level, float layerDepth, Vector2 position, float rotation, Vertices vertices, Vector2 imageOrigin, float scale,
            bool playerCollidable, bool displayShadow) :
            this(level, layerDepth, position, rotation, vertices, imageOrigin, scale, playerCollidable)
        {
            // Only a shown shadow links the body back through UserData and clears the skip flag.
            // Otherwise both stay as the chained constructor left them.
            if (displayShadow)
            {
                body.UserData = this;
                this.SkipShadowIfDynamic = false;
            }
        }

        /// <summary>
        /// Outline-only platform: both images are Blank, so Draw never renders a sprite for it. The
        /// shadow is skipped by default.
        /// </summary>
        public Platform(Level level, float layerDepth, Vector2 position, float rotation, Vertices vertices, Vector2 imageOrigin, float scale, bool playerCollidable) :
            base(level, layerDepth)
        {
            this.dontDraw = false;
            this.scale = scale;
            this.drawOffset = Vector2.Zero;
            // The two callers that chain here may change this flag afterwards.
            this.SkipShadowIfDynamic = true;


            //Originally CreateDefaultFixtures
            this.collideImage = ImageType.Blank;
            this.overlayImage = ImageType.Blank;


            var filledVertices = vertices;

            Vector2 centroid = filledVertices.GetCentroid();


            if ((centroid.LengthSquared() > 1))
            {
                // Unlike the image constructors above, the given scale multiplies imageOrigin.
                // With scale 0.5 and origin (10, 10), the shift is (-5, -5) minus the perspective
                // offset.
                Vector2 verticesCentroidOffset = -scale * //We do this last because scale DOESN'T affect physics objects
                    imageOrigin - PerspectiveFinder.GetOffsetVector();

                filledVertices = new Vertices(filledVertices); //So the original vertices list is unaffected.
                filledVertices.Translate(ref verticesCentroidOffset);
            }


            List<Vertices> subject = EarclipDecomposer.ConvexPartition(filledVertices);




            //Create the body
            body = BodyFactory.CreateBody(level.physicsSimulator, position, FarseerPhysics.Dynamics.GravityPlane.Normal);
            // UserData is deliberately not set here; callers that want it set it after chaining.
            body.BodyType = BodyType.Static;

            for (int i = 0; i < subject.Count; i++)
            {
                Vertices v = subject[i];
                if (v.Count >= 2)
                    body.CreateFixture(new PolygonShape(v, 1));
            }


            //All platform frictions are set to 1
            for (int i = 0; i < body.FixtureList.Count; i++)
            {
                Fixture fixture = body.FixtureList[i];
                fixture.Friction = 1f;
                // In Farseer, fixtures that share the same negative collision group never collide
                // with one another. Non-collidable platforms therefore pass through anything else
                // in group -2.
                if (!playerCollidable)
                    fixture.CollisionFilter.CollisionGroup = -2;
            }


            //Rotation
            body.Rotation = rotation;
            body.Enabled = true;
        }

        /// <summary>
        /// Defaults to scale 0.5, player-collidable, and a shown shadow.
        /// </summary>
        public Platform(Level level, float layerDepth, Vector2 position, float rotation, Vertices vertices, Vector2 imageOrigin) :
            this(level, layerDepth, position, rotation, vertices, imageOrigin, 0.5f, true, true)
        {
        }

        /// <summary>
        /// Shape-based defaults: scale 0.5, player-collidable, and shadow not ignored, so UserData
        /// gets set.
        /// </summary>
        public Platform(Level level, float layerDepth, Vector2 position, float rotation, Shape shape) :
            this(level, layerDepth, position, rotation, shape, 0.5f, true, false)
        {
        }

        /// <summary>
        /// Builds the body from a single prepared shape. No centroid shift or convex split is done,
        /// so the shape must already be valid for Farseer.
        /// </summary>
        public Platform(Level level, float layerDepth, Vector2 position, float rotation, Shape shape, float scale, bool playerCollidable, bool ignoreShadow) :
            base(level, layerDepth)
        {
            this.dontDraw = false;
            this.scale = scale;
            this.drawOffset = Vector2.Zero;
            this.SkipShadowIfDynamic = true;


            //Originally CreateDefaultFixtures
            this.collideImage = ImageType.Blank;
            this.overlayImage = ImageType.Blank;



            //Create the body
            body = BodyFactory.CreateBody(level.physicsSimulator, position, FarseerPhysics.Dynamics.GravityPlane.Normal);
            body.BodyType = BodyType.Static;
            // The shape is attached as given, with the density it already carries.
            body.CreateFixture(shape);

            
            //All platform frictions are set to 1
            for (int i = 0; i < body.FixtureList.Count; i++)
            {
                Fixture fixture = body.FixtureList[i];
                fixture.Friction = 1f;
                if (!playerCollidable)
                    fixture.CollisionFilter.CollisionGroup = -2;
            }

            // Overrides the true set at the top of this constructor. UserData is linked only when
            // the shadow is kept.
            this.SkipShadowIfDynamic = ignoreShadow;
            if (!this.SkipShadowIfDynamic)
                body.UserData = this;


            //Rotation
            body.Rotation = rotation;
            body.Enabled = true;
        }


        #endregion
        #region Methods

        /// <summary>
        /// Draws the collide image, then the optional overlay, at the body's current position and
        /// rotation.
        /// </summary>
        public override void Draw()
        {
            // The base draw runs before every early return, so it happens even for hidden or
            // disabled platforms.
            base.Draw();
            if (dontDraw)
                return;

            // A missing or disabled body gives no position to draw at, so nothing is drawn.
            if (body == null || !body.Enabled)
                return;

            // Only in the hub world are platforms outside the camera's range skipped; other levels
            // draw them regardless.
            if (LevelTitleHelper.IsHubWorld(level.levelTitle))
            {
                if (!level.camera.IsInRange(body.Position))
                    return;
            }


            // A Blank collide image suppresses the overlay as well, since the overlay is drawn
            // only inside this block.
            if (collideImage != ImageType.Blank)
            {
                // The sprite rotates with the body about the texture origin and is offset by
                // drawOffset from the body position.
                Drawer.Draw(TextureStatic.Get(collideImage), body.Position + drawOffset, TextureStatic.GetClipRectangle(collideImage),
                    Color.White, body.Rotation, TextureStatic.GetOrigin(collideImage), scale, SpriteEffects.None, LayerDepth);

                // The overlay is placed with collideImage's origin and drawn at LayerDepth + 0.5,
                // so both images share a pivot and keep a fixed layer order.
                if (overlayImage != collideImage && overlayImage != ImageType.Blank)
                    Drawer.Draw(TextureStatic.Get(overlayImage), body.Position + drawOffset, TextureStatic.GetClipRectangle(overlayImage),
                        Color.White, body.Rotation, TextureStatic.GetOrigin(collideImage), scale, SpriteEffects.None, LayerDepth + 0.5f);
            }


        }

        #endregion



    }
}
