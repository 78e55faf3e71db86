/*
 * Simulates a physics-driven block, or a circular death-ball variant, and spawns dust particles
 * when it is smashed. It builds its Farseer body from image-derived vertices or from a circle.
 * DoSmashEffect picks an impact point and normal. LaunchSmashDustParticles then resets a fixed
 * pool of particles, fanned out along the contact edge. Update ticks the particles and, while
 * TimeBacktracker is active, pops the recorded dust launches so that rewinding replays them. Reset
 * restores the starting pose and seeds the dust history again after the base reset.
 */
using System;
using System.Collections.Generic;
using TheBridge.LevelObjects.PhysicalObjects;
using TheBridge.Rendering;
using TheBridge.Levels;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TheBridge.OverlayPainting;
using TheBridge.Particles;
using FarseerPhysics.Common;
using FarseerPhysics.Common.Decomposition;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Collision.Shapes;
using TheBridge.Mathematics;
using FarseerPhysics.Dynamics.Contacts;
using TheBridge.Clock;
using TheBridge.Audio;
using TheBridge.GameElements;
using TheBridge.LevelObjects.Platforms.Death;


namespace TheBridge.LevelObjects.Platforms.Standard
{
    class Block : DynamicBody
    {
        /// <summary>
        /// Drawn only on the overlay-painter path in Draw, as a third layer above the painted
        /// overlay.
        /// </summary>
        public ImageType BlockBlueOverlay;

        public bool IsDeathBall;
        public float Length; //If DeathBall -> Radius
        /// <summary>
        /// Multiplies the colour of the sprite, the overlays and the dust in Draw; at 0 the whole
        /// block is skipped. Reset sets it to 1.
        /// </summary>
        public float Transparency;
        /// <summary>
        /// When true, OverlayFrame uses the current language index as the overlay frame instead of
        /// 0.
        /// </summary>
        public bool UseCurrentLangaugeAsOverlayIndex;

        public ImageType collideImage;
        /// <summary>
        /// Initial position and rotation are kept so that Reset can put the body back where it was
        /// created.
        /// </summary>
        public Vector2 initialPosition;
        public float initialRotation;
        public ImageType overlayImage;

        /// <summary>
        /// History of dust launches, pushed while time runs forward and popped in Update while
        /// backtracking.
        /// </summary>
        public BlockDustBacktrackStateManager previousDustStates;
        public Color smashParticleColor;
        /// <summary>
        /// Per-particle draw offsets: a single zero offset for a death ball, or 13
        /// perspective-scaled offsets for a block.
        /// </summary>
        public Vector2[] smashParticleOffsets;
        public BlockDustParticle[] smashParticles;

        //Expected direction of the smash force; when set, dust particles are only launched if the contact normal is close to it.
        public Vector2 ExpectedSmashForceVector;


        public Block(Level level, float layerDepth, Vector2 position, float rotation, ImageType collideImage,
            ImageType overlayImage, GravityPlane gravityPlane, MovementSoundData soundData, float shadowNormalAverageTopHeight,
            float shadowNormalAverageBottomHeight, float shadowWidth, float shadowScale, Vector2 drawOffset,
            float length, Color smashParticleColor, float smashParticleFloorLayerDepth)
            : this(level, layerDepth, position, rotation, collideImage, overlayImage, gravityPlane, soundData, shadowNormalAverageTopHeight,
            shadowNormalAverageBottomHeight, shadowWidth, shadowScale, drawOffset,
            length, smashParticleColor, smashParticleFloorLayerDepth, false)
        {
        }

        public Block(Level level, float layerDepth, Vector2 position, float rotation, ImageType collideImage,
            ImageType overlayImage, GravityPlane gravityPlane, MovementSoundData soundData, float shadowNormalAverageTopHeight,
            float shadowNormalAverageBottomHeight, float shadowWidth, float shadowScale, Vector2 drawOffset,
            float length, Color smashParticleColor, float smashParticleFloorLayerDepth, bool isDeathBall)
            : this(level, layerDepth, position, rotation, collideImage, overlayImage, gravityPlane, soundData,
            shadowNormalAverageTopHeight, shadowNormalAverageBottomHeight, shadowWidth, shadowScale, drawOffset,
            length, smashParticleColor, smashParticleFloorLayerDepth, isDeathBall, 1f)
        { }

        /// <summary>
        /// Death balls pass larger capacity arguments to their backtrack state manager than blocks
        /// do. The 3600 is passed through to the base unchanged.
        /// </summary>
        public Block(Level level, float layerDepth, Vector2 position, float rotation, ImageType collideImage,
            ImageType overlayImage, GravityPlane gravityPlane, MovementSoundData soundData, float shadowNormalAverageTopHeight,
            float shadowNormalAverageBottomHeight, float shadowWidth, float shadowScale, Vector2 drawOffset,
            float length, Color smashParticleColor, float smashParticleFloorLayerDepth, bool isDeathBall, float scale)
            : base(level, layerDepth, gravityPlane, soundData,
            shadowNormalAverageTopHeight, shadowNormalAverageBottomHeight, shadowWidth, shadowScale, drawOffset,
            new GenericDBBacktrackStateManager(isDeathBall ? 3000 : 200, isDeathBall ? 65000 : 8125), 3600f)
        {
            (previousStates as GenericDBBacktrackStateManager).dynamicBody = this;
            // Created after the base constructor so the manager can hold a reference to this
            // block.
            previousDustStates = new BlockDustBacktrackStateManager(this);
            this.IsDeathBall = isDeathBall;
            this.Length = length;
            this.initialPosition = position;
            this.initialRotation = rotation;
            this.collideImage = collideImage;
            this.overlayImage = overlayImage;
            this.SkipShadowIfDynamic = false;
            this.BlockBlueOverlay = ImageType.Blank;
            this.UseCurrentLangaugeAsOverlayIndex = false;
            ExpectedSmashForceVector = Vector2.Zero;

            body = BodyFactory.CreateBody(level.physicsSimulator, position, gravityPlane);
            body.BodyType = BodyType.Dynamic;
            if (!isDeathBall)
            {
                Vertices vertices = ObjectStatic.GetVertices(collideImage);
                // When scaled, the outline is first copied into a new Vertices, so Scale changes
                // the copy and not the list GetVertices returned.
                if (scale != 1)
                {
                    Vector2[] temp = new Vector2[vertices.Count];
                    vertices.CopyTo(temp);
                    vertices = new Vertices(temp);
                    Vector2 vScale = new Vector2(scale, scale);
                    vertices.Scale(ref vScale);
                }
                // Ear-clipping splits a possibly concave outline into convex pieces, as Farseer
                // polygon shapes must be convex; each piece becomes its own fixture with density
                // 1.
                List<Vertices> partition = EarclipDecomposer.ConvexPartition(vertices);
                for (int i = 0; i < partition.Count; i++)
                {
                    body.CreateFixture(new PolygonShape(partition[i], 1));
                }
            }
            else
            {
                // Circle radius is 58 times the scale. DoSmashEffect uses Length as the radius
                // instead, so the two are set independently.
                body.CreateFixture(new CircleShape(58 * scale, 1));
            }

            body.gravityPlane = gravityPlane;
            body.Rotation = initialRotation;
            body.Enabled = true;
            // UserData points back to this block, so code that holds only the body can reach it.
            body.UserData = this;

            // A fixed pool of 17 particles; every launch resets all of them instead of allocating
            // new ones.
            smashParticles = new BlockDustParticle[17];
            for (int i = 0; i < smashParticles.Length; i++)
            {
                smashParticles[i] = new BlockDustParticle(i, smashParticleFloorLayerDepth);
            }
            this.smashParticleColor = smashParticleColor;
            if (IsDeathBall)
            {
                smashParticleOffsets = new Vector2[1];
                smashParticleOffsets[0] = Vector2.Zero;
            }
            else
            {
                smashParticleOffsets = new Vector2[13];
                // The loop runs i from -7 to 5, giving 13 offsets stored at i+7. For example, i =
                // -7 gives -1.05 times the perspective vector and i = 5 gives 0.75 times, so the
                // spread is not symmetric.
                for (int i = -7; i <= 5; i++)
                {
                    smashParticleOffsets[i + 7] = 0.15f * i * PerspectiveFinder.GetOffsetVector();
                }
            }

            // Set only for polygon blocks; death balls leave this at its default.
            if (!isDeathBall)
                body.AlwaysCalculateValuesWhenSet = true;
        }

        public override void DoSmashEffect(float smashForce)
        {
            //DEATH BALL//
            if (this.IsDeathBall)
            {
                // The impact direction is taken from the velocity before the impact, because the
                // current velocity has already been changed by the collision.
                Vector2 normalDirection = previousVelocity;
                normalDirection.Normalize();
                Vector2 point = body.Position + normalDirection * Length;
                Vector2 normal = normalDirection;
                Vector2 closestPoint = point;
                float smallestDistance = float.MaxValue;

                // For each touching contact, each non-zero world manifold point is projected onto
                // the ball's rim at distance Length. The rim point nearest the one predicted from
                // the velocity wins, compared by squared distance.
                for (ContactEdge ce = body.ContactList; ce != null; ce = ce.Next)
                {
                    Vector2 firstNormal;
                    FixedArray2<Vector2> p;
                    ce.Contact.GetWorldManifold(out firstNormal, out p);

                    Vector2 potentialNormal = p[0];
                    if (!potentialNormal.Equals(Vector2.Zero))
                    {
                        Vector2 potentialDirection = p[0] - body.Position;
                        potentialDirection.Normalize();
                        Vector2 potentialPoint = body.Position + potentialDirection * Length;
                        Vector2 difference = point - potentialPoint;
                        float squaredLength = difference.LengthSquared();
                        if (squaredLength < smallestDistance)
                        {
                            smallestDistance = squaredLength;
                            closestPoint = potentialPoint;
                            normal = potentialDirection;
                        }
                    }

                    Vector2 potentialNormal2 = p[1];
                    if (!potentialNormal2.Equals(Vector2.Zero))
                    {
                        Vector2 potentialDirection = p[1] - body.Position;
                        potentialDirection.Normalize();
                        Vector2 potentialPoint = body.Position + potentialDirection * Length;
                        Vector2 difference = point - potentialPoint;
                        float squaredLength = difference.LengthSquared();
                        if (squaredLength < smallestDistance)
                        {
                            smallestDistance = squaredLength;
                            closestPoint = potentialPoint;
                            normal = potentialDirection;
                        }
                    }
                }

                // If no contact had a non-zero point, smallestDistance stays at MaxValue and the
                // death ball launches no dust.
                if (smallestDistance != float.MaxValue) //Found collision
                {
                    LaunchSmashDustParticles(closestPoint, body.Position, normal, smashForce, GameClock.BacktrackNow);

                    return;
                }
            }
            else
            //BLOCK//
            {
                // A block takes the point Length ahead along its travel direction and uses the
                // reverse of that direction as the normal.
                Vector2 normalDirection = previousVelocity;
                normalDirection.Normalize();
                LaunchSmashDustParticles(body.Position + normalDirection * Length, body.Position, -normalDirection, smashForce, GameClock.BacktrackNow);
            }
        }

        public void LaunchSmashDustParticles(Vector2 position, Vector2 bodyPosition, Vector2 normal, float smashForce, long backtrackTime)
        {
            // When an expected direction is set, the angle is folded into the range 0 to π/2, so a
            // normal pointing exactly opposite counts as a match. For example, an angle of π folds
            // to 0 and passes, while anything more than π/4 off aborts.
            if (!ExpectedSmashForceVector.Equals(Vector2.Zero))
            {
                float angle = RotationHelper.AngleDifference(ExpectedSmashForceVector, normal);
                if (angle > MathHelper.PiOver2)
                    angle = MathHelper.Pi - angle;
                if (angle > MathHelper.PiOver4)
                    return;
            }

            // A DeathBall scaled below 1 never raises dust.
            DeathBall db = this as DeathBall;
            if (db != null && db.scale < 1)
                return;

            // Launches are recorded only while time runs forward, so launches replayed during a
            // rewind are not pushed again.
            if (!TimeBacktracker.IsActive())
                previousDustStates.Push(position, bodyPosition, normal, smashForce);

            // Particles alternate sides of the impact point along the edge. Position accumulates,
            // so with edge step s, particle 0 sits at the point, particle 1 at +s, particle 2 at
            // -1.5s and particle 3 at +2.25s. The magnifier rises 0.25 after every second
            // particle.
            Vector2 step = RotationHelper.GetOrthogonal(ref normal);
            int rightCounter = 0;
            float normalMagnifier = 0;
            for (int i = 0; i < smashParticles.Length; i++)
            {
                step *= -1;
                position += (step) * rightCounter * (1 + normalMagnifier);
                smashParticles[i].Reset(position, bodyPosition, 0.75f * normalMagnifier, step, smashForce, backtrackTime);
                rightCounter++;
                if (rightCounter % 2 == 0)
                    normalMagnifier += 0.25f;
            }
        }

        public override void Update()
        {
            base.Update();

            for (int i = 0; i < smashParticles.Length; i++)
            {
                smashParticles[i].Update();
            }
            // Depths are reassigned every frame from the block's current LayerDepth, so the dust
            // follows any depth change of the block.
            for (int i = 0; i < smashParticles.Length; i++)
            {
                //set a different layer depth for each particle to avoid all sorts of corner cases with 3d effects adding finesse to this
                smashParticles[i].LayerDepth = LayerDepth + 0.000202f + 0.0000001f * (i + 3);
            }
            // Runs after base.Update, so the popped dust state is applied after the base has done
            // its own update for the frame.
            if (TimeBacktracker.IsActive())
            {
                previousDustStates.PopAndSet();
            }
        }

        public override void Reset()
        {
            // Forces and velocities are cleared before the teleport, so no leftover motion carries
            // into the restored pose.
            body.Force = Vector2.Zero;
            body.LinearVelocity = Vector2.Zero;
            body.AngularVelocity = 0;
            body.Torque = 0;
            body.Awake = true;

            body.Position = initialPosition;
            body.Rotation = initialRotation;
            body.Enabled = true;
            this.Transparency = 1f;

            // The history is cleared before base.Reset and then seeded with an all-zero entry
            // after it.
            previousDustStates.Clear();

            base.Reset();

            previousDustStates.Push(Vector2.Zero, Vector2.Zero, Vector2.Zero, 0);
        }

        public void SetDustParticlesFlip(bool value)
        {
            for (int i = 0; i < smashParticles.Length; i++)
            {
                smashParticles[i].Flip = value;
            }
        }

        /// <summary>
        /// Frame index used for the non-painter overlay: 0, or the current language index when
        /// UseCurrentLangaugeAsOverlayIndex is set.
        /// </summary>
        private int OverlayFrame
        {
            get
            {
                if (!UseCurrentLangaugeAsOverlayIndex)
                    return 0;
                else
                    return StringManager.CurrentLanguageIndex;
            }
        }

        public override void Draw()
        {
            // Off-camera or fully transparent blocks skip all drawing, including their dust.
            if (!level.camera.IsInRange(this.body.Position) || Transparency == 0)
                return;

            // Dust is drawn before the body null check, so particles still render even when the
            // body is null.
            for (int i = 0; i < smashParticles.Length; i++)
            {
                smashParticles[i].Draw(Transparency, body.Position, ref smashParticleColor, ref smashParticleOffsets, IsDeathBall);
            }

            if (body == null)
                return;

            // The base sprite is drawn at half scale at LayerDepth; each overlay sits one
            // millionth of depth higher than the layer below it, so the layers stack in a fixed
            // order.
            Drawer.Draw(TextureStatic.Get(collideImage), body.Position, TextureStatic.GetClipRectangle(collideImage, 0),
                Color.White * Transparency, body.Rotation, TextureStatic.GetOrigin(collideImage, 0), 0.5f,
                SpriteEffects.None, LayerDepth);

            if (UseOverlayPainter)
            {
                // The painted overlay texture is drawn at scale 2, with the origin taken from the
                // painter's mask for collideImage.
                Drawer.Draw(OverlayPainter.GetTexture(this, collideImage, 0), body.Position, null, Color.White * Transparency,
                    body.Rotation, TextureStatic.GetOrigin(OverlayPainter.masks[(int)collideImage], 0), 2f,
                    SpriteEffects.None, LayerDepth + 0.000001f);

                Drawer.Draw(TextureStatic.Get(BlockBlueOverlay, 0), body.Position, TextureStatic.GetClipRectangle(BlockBlueOverlay, 0),
                    Color.White * Transparency, body.Rotation, TextureStatic.GetOrigin(BlockBlueOverlay, 0), 0.5f,
                    SpriteEffects.None, LayerDepth + 0.000002f);
            }
            else
                Drawer.Draw(TextureStatic.Get(overlayImage, OverlayFrame), body.Position, TextureStatic.GetClipRectangle(overlayImage, OverlayFrame),
                    Color.White * Transparency, body.Rotation, TextureStatic.GetOrigin(overlayImage, OverlayFrame), 0.5f,
                    SpriteEffects.None, LayerDepth + 0.000001f);
        }
    }
}
