/*
 * Builds and runs one puzzle level, with a separate layout when GameWorld.EnableDarkWorlds is set.
 * The constructor sets up the camera fly-through and then calls the Add* builders in a fixed
 * order. Gravity fields and goals come first because the keys, chains and button made later take
 * the field and goal objects as arguments. Reset re-applies collision filters and shadow light
 * directions each time the level restarts. Update checks whether the death ball has left the
 * camera circle, nudges the ball toward the vortex, and eases the inherited rotation speed cap
 * toward a lower value while any player is outside the level bounds.
 */
using System;
using System.Collections.Generic;
using FarseerPhysics;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using TheBridge.Cameras;
using TheBridge.Clock;
using TheBridge.GameElements;
using TheBridge.Input;
using TheBridge.LevelObjects;
using TheBridge.LevelObjects.Gravity;
using TheBridge.LevelObjects.Mechanics;
using TheBridge.LevelObjects.Mechanics.Enums;
using TheBridge.LevelObjects.Platforms.Death;
using TheBridge.LevelObjects.Platforms.Standard;
using TheBridge.LevelObjects.PhysicalObjects;
using TheBridge.LevelObjects.SceneryObjects;
using TheBridge.Levels.Enums;
using TheBridge.Levels.LevelActionDelegates;
using TheBridge.Rendering;
using TheBridge.Screens;

namespace TheBridge.Levels
{
    internal class World2Level6 : LevelBase
    {
        /// <summary>
        /// Added to positions of one group of objects (some platforms, the non-dark goal and three
        /// backgrounds) so the whole group moves together by (110, -93).
        /// </summary>
        private static readonly Vector2 BottomSectionOffset = new Vector2(110f, -93f);

        /// <summary>
        /// Only created when dark worlds are enabled, so every use below is guarded by the same
        /// flag.
        /// </summary>
        private readonly TwoPlayerHelper twoPlayerHelper;
        /// <summary>
        /// Only assigned in the non-dark layout. Elsewhere it stays null, which is why Reset and
        /// the first Update check test for null.
        /// </summary>
        private DeathBall ball = null;
        /// <summary>
        /// Kept as a field so the button can be told to ignore collisions with it after both exist.
        /// </summary>
        private Platform belowButtonPlatform;
        private Platform buttonHelperPlatform;
        private Platform buttonHelperPlatform2;
        private Vortex field;
        private Goal goal;
        private Goal goal2;
        private Key key;
        private Key key2;
        /// <summary>
        /// Eased into rotationSpeedCap in Update. It is 0.0075f normally and 0.0025f while a player
        /// is out of bounds.
        /// </summary>
        private float targetRotationCap;


        /// <summary>
        /// The 0.0075f passed to the base is the same value Reset and Update use as the normal
        /// rotation cap target.
        /// </summary>
        public World2Level6()
            : base(LevelTitle.World2Level6, 0.0075f, new Vector2(0, -1))
        {
            // Shadow work is paused for the whole construction and resumed at its end, so the
            // shadow thread never sees a half-built level.
            ShadowDisplay.StopThread();

            const float facingDirection = MathHelper.Pi;
            camera = new Camera(
                new Vector2(1780f / 5, 3382f / 5),
                (884) + 6
                );

            // Non-dark sequence. DoorUnlockFrame is set to the list count just before an Add, so
            // it names the frame added next. Here six frames precede it, so it is 6, the seventh
            // frame.
            if (!GameWorld.EnableDarkWorlds)
            {
                camera.cinematics.Add(new Vector2(1290f / 5, 2460f / 5), facingDirection, 1.2f, 0);
                camera.cinematics.Add(new Vector2(1290f / 5, 2460f / 5), facingDirection, 1.2f, 1.35f);
                camera.cinematics.Add(new Vector2(2650f / 5, 3250f / 5), facingDirection, 1.6f, 1);
                camera.cinematics.Add(new Vector2(2650f / 5, 3250f / 5), facingDirection, 1.6f, 1);
                camera.cinematics.Add(new Vector2(2935f / 5, 4190f / 5), facingDirection, 2.1f, 1.35f);
                camera.cinematics.Add(new Vector2(2935f / 5, 4190f / 5), facingDirection, 2.1f, 0.95f);
                camera.cinematics.DoorUnlockFrame = camera.cinematics.Count;
                camera.cinematics.Add(new Vector2(2935f / 5, 4190f / 5), facingDirection, 2.1f, 0.35f);
                camera.cinematics.Add(new Vector2(1770f / 5, 4285f / 5), facingDirection, 1.9f, 1);
            }
            else
            {                
                // Dark sequence. Only two frames come before DoorUnlockFrame is read, so it is 2
                // here.
                camera.cinematics.Add(new Vector2(1290f / 5, 2960f / 5), facingDirection, 1.6f, 0);
                camera.cinematics.Add(new Vector2(1290f / 5, 2960f / 5), facingDirection, 1.6f, 1.4f);
                camera.cinematics.DoorUnlockFrame = camera.cinematics.Count;
                camera.cinematics.SecondDoorUnlockFrameDifference = 5;
                camera.cinematics.Add(new Vector2(1290f / 5, 2960f / 5), facingDirection, 1.6f, 0.4f);
                camera.cinematics.Add(new Vector2(2850f / 5, 3000f / 5), facingDirection, 1.6f, 1f);
                camera.cinematics.Add(new Vector2(2850f / 5, 3000f / 5), facingDirection, 1.6f, 3f);

                camera.cinematics.Add(new Vector2(1770f / 5, 4285f / 5), facingDirection, 1.9f, 1);
                camera.cinematics.Add(new Vector2(1770f / 5, 4285f / 5), facingDirection, 1.9f, 0.4f);
                camera.cinematics.Add(new Vector2(1770f / 5, 4285f / 5), facingDirection, 1.9f, 1);
                
                
            }
            // Both sequences end on the camera's own start position (356, 676.4), so the
            // fly-through returns to where play begins before Run starts it.
            camera.cinematics.Add(new Vector2(1780f / 5, 3382f / 5), facingDirection, 0.81f, 1.5f);
            camera.cinematics.Run();

            background = new BackgroundManager(this, ImageType.BackgroundRuins);

            if (GameWorld.EnableDarkWorlds)
            {
                twoPlayerHelper = new TwoPlayerHelper(this, 0.39f, true);
            }

            // Order matters. The field, goals and belowButtonPlatform must exist before
            // AddAdditionalLevelObjects, which passes them to the keys, button and chains. Reset
            // runs last because it touches the keys, the ball and the mirrored player created
            // there.
            AddGravityFields();
            AddGoal();
            SetPlayerSpawnPoint();
            AddStaticPlatforms();
            AddNonStaticBlocks();
            AddAdditionalLevelObjects();
            Reset();
            Settings.MakeBasicPhysics();  

            // Loads and plays "Air Prelude". The true flag is the second argument to SongPlay.
            GameWorld.audioManager.LoadSong("Air Prelude", "Music\\Air Prelude");
            GameWorld.audioManager.SongPlay("Air Prelude", true);
            ShadowDisplay.ResumeThread();
        }

        /// <summary>
        /// Dark worlds get two doorway goals that carry no next level and are handed to the
        /// two-player helper. The early return skips the single goal that otherwise leads to the
        /// next level.
        /// </summary>
        public override void AddGoal()
        {
            base.AddGoal();
            if (GameWorld.EnableDarkWorlds)
            {
                // These goals are built with LevelTitle.Null and have
                // PlayEnterDoorNoiseIfLevelIsNull turned off, so entering them plays no door
                // noise.
                LevelObjects.Add(goal = new Goal(this, new Vector2(855f / 5, 1830f / 5), MathHelper.Pi / 2, 0.09f,
                                                 LevelTitle.Null, ImageType.Doorway, false));
                goal.PlayEnterDoorNoiseIfLevelIsNull = false;
                LevelObjects.Add(goal2 = new Goal(this, new Vector2(855f / 5, 5360f / 5), MathHelper.Pi / 2, 0.09f,
                                                  LevelTitle.Null, ImageType.Doorway, false));
                goal2.PlayEnterDoorNoiseIfLevelIsNull = false;
                twoPlayerHelper.goals.Add(goal);
                twoPlayerHelper.goals.Add(goal2);
                return;                
            }

            // Rotated 3π/2 and shifted by BottomSectionOffset. This is the only goal that links to
            // LevelManager.GetNextLevel.
            LevelObjects.Add(goal = new Goal(this, new Vector2(2650f / 5, 5395f / 5) + BottomSectionOffset,
                                             3 * MathHelper.PiOver2, 2f/5f, LevelManager.GetNextLevel(levelTitle),
                                             ImageType.Doorway, false));
            
        }

        /// <summary>
        /// Adds nothing beyond the base; the level's movable bodies are created in
        /// AddAdditionalLevelObjects instead.
        /// </summary>
        public override void AddNonStaticBlocks()
        {
            base.AddNonStaticBlocks();
        }

        public override void AddStaticPlatforms()
        {
            base.AddStaticPlatforms();
            // A large collision body built from a background image's vertices, drawn as
            // ImageType.Blank, so the visible art comes from the matching scenery image.
            PhysicalBodies.Add(
                new Platform(this, 0.391f, new Vector2(4290f / 5, 1085f / 5) + BottomSectionOffset, MathHelper.PiOver2,
                             ObjectStatic.GetVertices(ImageType.W1L5Background2), Vector2.Zero, ImageType.Blank,
                             Vector2.Zero));
            // A column of five tiles at grid x = 4, rows 3 to 7, all shifted by
            // BottomSectionOffset. Layer depth drops by 0.01 per row, from 0.36 to 0.32.
            PhysicalBodies.Add(
                new Platform(this, 0.36f, BoxStatic.FromGridPosition(4, 3) + BottomSectionOffset, 0,
                             ObjectStatic.GetVertices(ImageType.Platform_178_178_VertCollide),
                             TextureStatic.GetOrigin(ImageType.Platform_178_178_VertCollide), ImageType.Blank,
                             Vector2.Zero));
            PhysicalBodies.Add(
                new Platform(this, 0.35f, BoxStatic.FromGridPosition(4, 4) + BottomSectionOffset, 0,
                             ObjectStatic.GetVertices(ImageType.Platform_178_178_VertCollide),
                             TextureStatic.GetOrigin(ImageType.Platform_178_178_VertCollide), ImageType.Blank,
                             Vector2.Zero));
            PhysicalBodies.Add(
                new Platform(this, 0.34f, BoxStatic.FromGridPosition(4, 5) + BottomSectionOffset, 0,
                             ObjectStatic.GetVertices(ImageType.Platform_178_178_VertCollide),
                             TextureStatic.GetOrigin(ImageType.Platform_178_178_VertCollide), ImageType.Blank,
                             Vector2.Zero));
            PhysicalBodies.Add(
                new Platform(this, 0.33f, BoxStatic.FromGridPosition(4, 6) + BottomSectionOffset, 0,
                             ObjectStatic.GetVertices(ImageType.Platform_178_178_VertCollide),
                             TextureStatic.GetOrigin(ImageType.Platform_178_178_VertCollide), ImageType.Blank,
                             Vector2.Zero));
            PhysicalBodies.Add(
                new Platform(this, 0.32f, BoxStatic.FromGridPosition(4, 7) + BottomSectionOffset, 0,
                             ObjectStatic.GetVertices(ImageType.Platform_178_178_VertCollide),
                             TextureStatic.GetOrigin(ImageType.Platform_178_178_VertCollide), ImageType.Blank,
                             Vector2.Zero));

            // The first two y values work out to -83 and -125, which gives this quad a sloped top
            // edge.
            Vertices vertexPlatform4 = new Vertices();         
            vertexPlatform4.Add(new Vector2(-89, -183+100));
            vertexPlatform4.Add(new Vector2(89, -225 +100));
            vertexPlatform4.Add(new Vector2(89, -40));            
            vertexPlatform4.Add(new Vector2(-70, -40));            
            // This platform and the next sit almost on the same spot but are built with different
            // boolean flags. The second one's vertices are also handed to the shadow-ignore
            // region.
            PhysicalBodies.Add(new Platform(this, 0.325f, new Vector2(680, 1214), 0, vertexPlatform4, true, false));

            vertexPlatform4 = new Vertices();
            vertexPlatform4.Add(new Vector2(-80, -80));
            vertexPlatform4.Add(new Vector2(89, -80));
            vertexPlatform4.Add(new Vector2(89, 83));
            vertexPlatform4.Add(new Vector2(-70, 83));
            PhysicalBodies.Add(new Platform(this, 0.325f, new Vector2(685, 1216), 0, vertexPlatform4, true, true));
            // The trigger box shares the second platform's position, while the shadow-ignore
            // region is anchored at (670, 1168).
            LevelObjects.Add(new ShadowIgnoreTriggerRegion(this, BoxStatic.Get(BoxType.box3by3), new Vector2(685, 1216), new ShadowIgnoreRegion(this, vertexPlatform4, new Vector2(670, 1168))));


            // A 190 by about 89 rectangle that is then shifted by minus its centroid. The centroid
            // is near (0, -44.5), so after the shift y runs from about -44.5 to 44.5 around the
            // body origin.
            Vertices vertexPlatform2cenbottom = new Vertices();
            vertexPlatform2cenbottom.Add(new Vector2(-95, -89));
            vertexPlatform2cenbottom.Add(new Vector2(95, -89.001f));
            vertexPlatform2cenbottom.Add(new Vector2(95, 0));
            vertexPlatform2cenbottom.Add(new Vector2(-95, 0));
            var c = vertexPlatform2cenbottom.GetCentroid();
            c = -c;
            vertexPlatform2cenbottom.Translate(ref c);
            PhysicalBodies.Add(
                new Platform(this, 0.38f, new Vector2(915f / 5, 6065f / 5), 0, vertexPlatform2cenbottom,
                             TextureStatic.GetOrigin(ImageType.Platform_178_178_HorzCollide), ImageType.Blank,
                             Vector2.Zero));
            // A column at grid x = 0 mixing vertical- and horizontal-collision tiles. The row-5
            // tile joins a horizontal run at x = 1 and 2.
            PhysicalBodies.Add(
                new Platform(this, 0.36f, new Vector2(0, 1167), 0, ObjectStatic.GetVertices(
                                                                       ImageType.
                                                                           Platform_178_178_VertCollide),
                             TextureStatic.GetOrigin(ImageType.Platform_178_178_VertCollide), ImageType.Blank,
                             Vector2.Zero));
            PhysicalBodies.Add(
                new Platform(this, 0.37f, BoxStatic.FromGridPosition(0, 6), 0,
                             ObjectStatic.GetVertices(ImageType.Platform_178_178_VertCollide),
                             TextureStatic.GetOrigin(ImageType.Platform_178_178_VertCollide), ImageType.Blank,
                             Vector2.Zero));
            PhysicalBodies.Add(
                new Platform(this, 0.38f, BoxStatic.FromGridPosition(0, 5), 0,
                             ObjectStatic.GetVertices(ImageType.Platform_178_178_HorzCollide),
                             TextureStatic.GetOrigin(ImageType.Platform_178_178_HorzCollide), ImageType.Blank,
                             Vector2.Zero));
            PhysicalBodies.Add(
                new Platform(this, 0.39f, BoxStatic.FromGridPosition(0, 4), 0,
                             ObjectStatic.GetVertices(ImageType.Platform_178_178_VertCollide),
                             TextureStatic.GetOrigin(ImageType.Platform_178_178_VertCollide), ImageType.Blank,
                             Vector2.Zero));
            PhysicalBodies.Add(
                new Platform(this, 0.391f, BoxStatic.FromGridPosition(0, 3), 0,
                             ObjectStatic.GetVertices(ImageType.Platform_178_178_VertCollide),
                             TextureStatic.GetOrigin(ImageType.Platform_178_178_VertCollide), ImageType.Blank,
                             Vector2.Zero));
            PhysicalBodies.Add(
                new Platform(this, 0.392f, BoxStatic.FromGridPosition(0, 2.08f), 0,
                             ObjectStatic.GetVertices(ImageType.Platform_178_178_VertCollide),
                             TextureStatic.GetOrigin(ImageType.Platform_178_178_VertCollide), ImageType.Blank,
                             Vector2.Zero));
            PhysicalBodies.Add(
                new Platform(this, 0.350f, BoxStatic.FromGridPosition(1, 5), 0,
                             ObjectStatic.GetVertices(ImageType.Platform_178_178_HorzCollide),
                             TextureStatic.GetOrigin(ImageType.Platform_178_178_HorzCollide), ImageType.Blank,
                             Vector2.Zero));
            PhysicalBodies.Add(
                new Platform(this, 0.349f, BoxStatic.FromGridPosition(2, 5), 0, ObjectStatic.GetVertices(
                                                                                   ImageType.
                                                                                       Platform_178_178_HorzCollide),
                             TextureStatic.GetOrigin(ImageType.Platform_178_178_HorzCollide), ImageType.Blank,
                             Vector2.Zero));

            
            // The platform right under the button. Its low layer depth (0.106f) places it near the
            // background depths.
            PhysicalBodies.Add(
                belowButtonPlatform =
                new Platform(this, 0.106f, new Vector2(1780f / 5, 3670f / 5), 0,
                             ObjectStatic.GetVertices(ImageType.Platform_178_178_HorzCollide),
                             TextureStatic.GetOrigin(ImageType.Platform_178_178_HorzCollide), ImageType.Blank,
                             Vector2.Zero));

            // Two helper blocks exist only in the non-dark layout: a 1x1 box turned π/4 and a
            // half-width box at -0.2 rad. The button ignores collisions with both.
            if (!GameWorld.EnableDarkWorlds)
            {
                PhysicalBodies.Add(buttonHelperPlatform = new Platform(this, 0, new Vector2(1415f / 5, 4240f / 5),
                                                                       (float) (Math.PI/4), BoxStatic.Get(BoxType.box1by1),
                                                                       false, true));
                PhysicalBodies.Add(buttonHelperPlatform2 = new Platform(this, 0, new Vector2(1510f / 5, 3775f / 5), -0.2f,
                                                                        BoxStatic.Get(BoxType.boxp5by1), false, true));
            }
        }

        /// <summary>
        /// The vortex is later enabled by the button through FieldEnablingDelegate, and in dark
        /// worlds a chain also receives it. So this must run before AddAdditionalLevelObjects.
        /// </summary>
        public override void AddGravityFields()
        {
            base.AddGravityFields();

            if (!GameWorld.EnableDarkWorlds)
            {
                // Non-dark vortex at grid (3, 4.2) with 230f. Its radiusSquared is then multiplied
                // by 0.9.
                LevelObjects.Add(field = new Vortex(this, BoxStatic.FromGridPosition(3, 4.2f), 230f, true));
                field.radiusSquared *= 0.9f;
            }
            else
            {
                // Dark vortex at a different grid spot with 180f, and no radiusSquared adjustment.
                field = new Vortex(this, BoxStatic.FromGridPosition(3.35f, 4.25f), 180f, true);
                LevelObjects.Add(field);
            }
        }

        /// <summary>
        /// Creates every remaining object: the grass region, scenery, the key or keys on chains,
        /// the death ball, the button, the fall-to-infinity regions and the Escherian triggers. In
        /// dark worlds it also registers them with the two-player helper and creates the mirrored
        /// player.
        /// </summary>
        public override void AddAdditionalLevelObjects()
        {
            base.AddAdditionalLevelObjects();

            // Grass
            LevelObjects.Add(
                new GrassWalkingRegion(this,
                                       new Vertices(new List<Vector2>
                                                        {
                                                            new Vector2(-240, -240),
                                                            new Vector2(-60, -240),
                                                            new Vector2(60, -360),
                                                            new Vector2(60, 360),
                                                            new Vector2(-60, 240),
                                                            new Vector2(-240, 240)
                                                        }), new Vector2(2975f / 5, 3555f / 5)));



            // Backgounds
            LevelObjects.Add(new SingleImageScenery(this, 0.105f, ImageType.W1L5Background2,
                                                    new Vector2(2700f / 5, 1875f / 5) + BottomSectionOffset,
                                                    MathHelper.PiOver2, 5f/8f));
            // Scenery depths are separated by tiny steps such as 0.102 and 0.10201, so overlapping
            // images keep a fixed draw order.
            LevelObjects.Add(new SingleImageScenery(this, 0.102f, ImageType.W1L5Background3,
                                                    new Vector2(1425f / 5, 4895f / 5), MathHelper.PiOver2, 5f / 8f));
            LevelObjects.Add(new SingleImageScenery(this, 0.10201f, ImageType.W1L5Background6,
                                                    new Vector2(3175f / 5, 4895f / 5) + BottomSectionOffset,
                                                    MathHelper.PiOver2, 5f / 8f));
            LevelObjects.Add(new SingleImageScenery(this, 0.103f, ImageType.W1L5Background4,
                                                    new Vector2(3685f / 5, 2070f / 5) + BottomSectionOffset,
                                                    MathHelper.PiOver2, 5f / 8f));
            LevelObjects.Add(new SingleImageScenery(this, 0.10301f, ImageType.W1L5Background5,
                                                    new Vector2(-510f / 5, 2385f / 5), MathHelper.PiOver2, 5f / 8f));

            // The integer divisions here (175/5, -705/5, 1455/5) are exact, so they match the
            // float forms used elsewhere.
            LevelObjects.Add(new SingleImageScenery(this, 0.902f, ImageType.W1L5Overlay3,
                                                    new Vector2(175 / 5, 3340f / 5), MathHelper.PiOver2, 5f / 8f));
            LevelObjects.Add(new SingleImageScenery(this, 0.903f, ImageType.W1L5Overlay4,
                                                    new Vector2(-705 / 5, 6530f / 5), MathHelper.PiOver2, 5f / 8f));
            LevelObjects.Add(new SingleImageScenery(this, 0.42f, ImageType.W1L5ButtonOverlay,
                                                    new Vector2(1455 / 5, 4745f / 5), MathHelper.PiOver2, 11f / 20f));
            
            if (!GameWorld.EnableDarkWorlds)
            {
                // Non-dark key at depth 0.8001f. This is the same depth Reset gives the player and
                // that two of the Escherian triggers use.
                LevelObjects.Add(new SingleImageScenery(this, 0.10302f, ImageType.LinkBase, new Vector2(270f / 5, 1280f / 5), 0f));
                // Key
                DynamicBodies.Add(key = new Key(this, 0.8001f, goal, new Vector2(240f / 5, 500f / 5), MathHelper.PiOver2, GravityPlane.Normal, false));
                key.drawOffset = Vector2.Zero;
                key.MaximumAuraLayerDepth = 0.1f;
                // The chain is anchored at (48, 250), below the key at (48, 100).
                var chain = new Chain(this, key, new Vector2(240f / 5, 1250f / 5), 0.15f);
                chain.NeverChangeLDIfNotEnableETRChecking = true;
                LevelObjects.Add(chain);

                // A 2x1 slowdown region using 150, direction (1, 0) and 1.5f.
                LevelObjects.Add(new NonPlayerSlowDownRegion(this, BoxStatic.Get(BoxType.box2by1), new Vector2(2085f / 5, 2820f / 5),
                                                             150, new Vector2(1, 0), 1.5f));

                // The death ball exists only in this layout. Its position is watched every Update
                // for leaving the camera circle.
                DynamicBodies.Add(ball = new DeathBall(this, 0.8f, new Vector2(3222.7457f / 5, 2031.0210f / 5), 0.8859689f, GravityPlane.Normal));
                ball.drawOffset = Vector2.Zero;               
            }
            else
            {
                // First dark key, tied to goal and drawn 50 units up. Its chain copies that offset
                // so the chain and key line up on screen.
                DynamicBodies.Add(key = new Key(this, 0.86f, goal, new Vector2(2520f/5, 1870f/5), 0f, GravityPlane.Normal, false));
                key.drawOffset = new Vector2(0, -50f);
                var chain = new Chain(this, key, new Vector2(3120f/5, 1870f/5), 0.075f);
                chain.ForceDrawOffset = true;
                chain.ForcedDrawOffset = key.drawOffset;
                LevelObjects.Add(chain);
                LevelObjects.Add(new SingleImageScenery(this, 0.85f, ImageType.LinkBase, new Vector2(3095f/5, 1600f/5), MathHelper.Pi));

                // Second dark key, tied to goal2. Its draw offset is -0.8 times the perspective
                // vector, and the chain anchor is moved back by twice that offset. The chain also
                // gets the vortex.
                DynamicBodies.Add(key2 = new Key(this, 0.48f, goal2, new Vector2(3110f/5, 2685f/5), 0f, GravityPlane.Normal, false));
                key2.drawOffset = PerspectiveFinder.GetOffsetVector() * -0.8f;
                chain = new Chain(this, key2, new Vector2(3510f/5, 2685f/5) - 2 * key2.drawOffset, 0.075f);
                chain.ForceDrawOffset = true;
                chain.ForcedDrawOffset = key2.drawOffset;
                chain.vortex = field;
                LevelObjects.Add(chain);
                LevelObjects.Add(new SingleImageScenery(this, 0.3f, ImageType.LinkBase, new Vector2(3560f/5, 2820f/5), -MathHelper.PiOver2));
                
                twoPlayerHelper.keys.Add(key);
                twoPlayerHelper.keys.Add(key2);
            }

            // Button
            Button tmp;
            // The button's only action enables the vortex, so field must already exist. Shadows
            // are off and the button is drawn 5 right and 10 down.
            LevelObjects.Add(tmp = new Button(this, 0.4f,
                                        new ILevelActionDelegate[] {new FieldEnablingDelegate(field)},
                                        BoxStatic.FromGridPosition(1.45f, 4.05f), 3 * MathHelper.PiOver2, ImageType.ButtonFront,
                                        ImageType.ButtonBack, ImageType.ButtonMiddle, 0.88f, true, 0.74f) {UseShadow = false,
                                                                                                           drawOffset =
                                                                                                               new Vector2(
                                                                                                               5f, 10f)});
            // The button ignores collisions with the platform under it, and in the non-dark layout
            // also with the two helper blocks.
            tmp.IgnoreCollisionWith(belowButtonPlatform.body);

            if (!GameWorld.EnableDarkWorlds)
            {
                tmp.IgnoreCollisionWith(buttonHelperPlatform.body);
                tmp.IgnoreCollisionWith(buttonHelperPlatform2.body);
            }
            else
            {
                twoPlayerHelper.buttons.Add(tmp);
            }

            // Four 15x15 fall-to-infinity regions placed at far grid positions on both sides in
            // each axis: (2, -9), (2, 17), (-10, 3.5) and (14, 3.5). Each one is also registered
            // with the two-player helper in dark worlds.
            var fiti = new FallToInfinityRegion(this, BoxStatic.Get(BoxType.box15by15), BoxStatic.FromGridPosition(2, -9));
            LevelObjects.Add(fiti);
            if (GameWorld.EnableDarkWorlds)
            {
                twoPlayerHelper.f2is.Add(fiti);
            }
            fiti = new FallToInfinityRegion(this, BoxStatic.Get(BoxType.box15by15), BoxStatic.FromGridPosition(2, 17));
            LevelObjects.Add(fiti);
            if (GameWorld.EnableDarkWorlds)
            {
                twoPlayerHelper.f2is.Add(fiti);
            }
            fiti = new FallToInfinityRegion(this, BoxStatic.Get(BoxType.box15by15), BoxStatic.FromGridPosition(-10, 3.5f));
            LevelObjects.Add(fiti);
            if (GameWorld.EnableDarkWorlds)
            {
                twoPlayerHelper.f2is.Add(fiti);
            }
            fiti = new FallToInfinityRegion(this, BoxStatic.Get(BoxType.box15by15), BoxStatic.FromGridPosition(14, 3.5f));
            LevelObjects.Add(fiti);
            if (GameWorld.EnableDarkWorlds)
            {
                twoPlayerHelper.f2is.Add(fiti);
            }

            
            // One empty list is shared as both list arguments of all three Escherian triggers, so
            // all three work on the same collection.
            var ets = new List<PhysicalBody>(); 
            LevelObjects.Add(new EscherianTriggerRegion(this, BoxStatic.Get(BoxType.boxp5by1), new Vector2(670f / 5, 1790f / 5), ets, ets, 0.1f));
            LevelObjects.Add(new EscherianTriggerRegion(this, BoxStatic.Get(BoxType.box1by1), new Vector2(265f / 5, 900f / 5), ets, ets, 0.8001f));
            LevelObjects.Add(new EscherianTriggerRegion(this, BoxStatic.Get(BoxType.box1by1), new Vector2(905f / 5, 2680f / 5), ets, ets, 0.8001f));

            if (GameWorld.EnableDarkWorlds)
            {
                // The mirrored player is created last, with rotation 3.1409 close to the main
                // player's start rotation. Reset and Update rely on it existing in dark worlds.
                twoPlayerHelper.CreateMirroredPlayer(this, 0.5f, 3.1409f, new Vector2(2507.764f / 5, 2213.966f / 5));
            }
        }

        /// <summary>
        /// Spawn X differs between layouts, while Y and the rotation (about π) are shared.
        /// </summary>
        public override void SetPlayerSpawnPoint()
        {
            base.SetPlayerSpawnPoint();
            if (!GameWorld.EnableDarkWorlds)
            {
                PlayerStartPosition = new Vector2(875.3045f / 5, 5228.94f / 5);
            }
            else
            {
                PlayerStartPosition = new Vector2(1583.489f / 5, 5228.915f / 5);

            }
            PlayerStartRotation = 3.1408665f;
        }

        /// <summary>
        /// Re-applied on every reset after base.Reset, with shadow work paused around it: collision
        /// filters between ball, key and player, the player's depth and damping flag, and the
        /// shadow light directions.
        /// </summary>
        public override void Reset()
        {
            ShadowDisplay.StopThread();
            base.Reset();
            // Starting from the normal cap target means a reset never begins with the
            // out-of-bounds cap.
            targetRotationCap = 0.0075f;
            if (ball != null)
            {
                // The ball and the key pass through the player, and the key also passes through
                // the ball. Null checks cover the layouts where the ball is never created.
                ball.IgnoreCollisionWith(GameWorld.player.body);
            }
            if (key != null)
            {
                key.IgnoreCollisionWith(GameWorld.player.body);
                if (ball != null)
                {
                    key.IgnoreCollisionWith(ball.body);
                }
            }


            // 0.8001f matches the non-dark key's depth and two Escherian trigger depths.
            GameWorld.player.LayerDepth = 0.8001f;
            GameWorld.player.ImplementDampingHack = true;

            if (key != null)
            {
                // (0.5, -cos(π/6)) = (0.5, -0.866) has length sqrt(0.25 + 0.75) = 1, a unit vector
                // 30° off vertical. Every shadow in the level uses it. Only the ball also
                // recalculates its shadow angle.
                key.shadow.LightDirection = new Vector2(0.5f, -(float) Math.Cos(MathHelper.Pi/6));
            }
            if (ball != null)
            {
                ball.shadow.LightDirection = new Vector2(0.5f, -(float) Math.Cos(MathHelper.Pi/6));
                ball.CalculateShadowAngle();
            }

            GameWorld.player.shadow.LightDirection = new Vector2(0.5f, -(float) Math.Cos(MathHelper.Pi/6));
            // The mirrored player gets the same light, and the helper resets its own state.
            if (GameWorld.EnableDarkWorlds)
            {
                twoPlayerHelper.mirroredPlayer.shadow.LightDirection = new Vector2(0.5f, -(float) Math.Cos(MathHelper.Pi/6));
                twoPlayerHelper.Reset(this);
            }
            ShadowDisplay.ResumeThread();
        }

        /// <summary>
        /// Runs once per frame after the base update.
        /// </summary>
        public override void Update()
        {
            base.Update();

            // Skipped while time is being rewound or the player is entering a doorway. Otherwise
            // the ball counts as lost once its distance from the camera AABB centre reaches
            // BoundingCircleRadius. Squared lengths are compared, which avoids a square root.
            if (ball != null && !TimeBacktracker.IsActive() &&
                GameWorld.player.state != PlayerState.EnteringDoorway)
            {
                // Reset level if it goes outside screen bounds
                if ((ball.body.Position - camera.AABBCenter).LengthSquared() >=
                    camera.BoundingCircleRadius*camera.BoundingCircleRadius)
                {
                    // The scenario is set before the screen is added, presumably so the level-over
                    // screen can read it.
                    LevelOverScreen.Scenerio = LevelResetScenerio.DeathBallFallOff;
                    GameWorld.screens.Add(new LevelOverScreen());
                }
            }

            // Non-dark only, where the ball always exists. The ball must be below y = 460 and
            // moving in +x, and the player within 100 units of (666, 401), since 10000 = 100².
            if (!GameWorld.EnableDarkWorlds)
            {
                if (!TimeBacktracker.IsActive() && ball.body.Position.Y > 460)
                {
                    var buttonVector = GameWorld.player.body.Position - new Vector2(3330 / 5, 2005 / 5);
                    if (buttonVector.LengthSquared() < 10000 && ball.body.LinearVelocity.X > 0)
                    {
                        // The extra force falls off linearly with distance from (479, 466). At a
                        // distance of 50 the factor is 100, so the pull toward the vortex centre
                        // is (centre - ball) × 100 × 200. At 150 or more the factor is 0 and
                        // nothing is applied.
                        var distance = (ball.body.Position - new Vector2(2395f / 5, 2330f / 5)).Length();
                        var additionalForce = MathHelper.Clamp((150f - distance), 0, 150f);
                        if (additionalForce > 0)
                        {
                            ball.body.ApplyForce((field.Center - ball.body.Position) * additionalForce * 200);
                        }
                    }
                }
            }

            // The lower cap applies if either the main player or, in dark worlds, the mirrored
            // player is out of bounds. The helper is updated before the mirrored player is tested.
            bool needReturnToPreviousCapacity = IsPlayerOutOfBounds(GameWorld.player);
            if (GameWorld.EnableDarkWorlds)
            {
                twoPlayerHelper.Update(this, false);
                needReturnToPreviousCapacity |= IsPlayerOutOfBounds(twoPlayerHelper.mirroredPlayer);
            }

            if (needReturnToPreviousCapacity)
            {
                targetRotationCap = 0.0025f;
            }
            else
            {
                targetRotationCap = 0.0075f;
            }
            // Moves the cap 3% of the remaining gap each update, so it approaches the target
            // gradually. From 0.0075 toward 0.0025 the first step is -0.00015, giving 0.00735.
            rotationSpeedCap += (targetRotationCap - rotationSpeedCap)*0.03f;
        }

        /// <summary>
        /// The bounds are exact integers: x &gt; 911, y &gt; 1286, x &lt; -21, the top-left corner
        /// (y &lt; 250 and x &lt; 135), and the bottom-left area (y &gt; 1160 and x &lt; 450).
        /// </summary>
        private bool IsPlayerOutOfBounds(Player player)
        {
            return (player.body.Position.X > 4555 / 5 || player.body.Position.Y > 6430 / 5 ||
                player.body.Position.X < -105 / 5 ||
                (player.body.Position.Y < 1250 / 5 && player.body.Position.X < 675 / 5) ||
                (player.body.Position.Y > 5800/5 && player.body.Position.X < 2250f / 5));
        }
    }
}
