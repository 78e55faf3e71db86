/*
 * Builds a rain level around a curved band of platform, with two layouts chosen by
 * GameWorld.EnableDarkWorlds. In the normal layout a Key tied to the goal rides gravity plane
 * PlaneC. In the dark layout a DeathBall rides PlaneC, and a Button holds a delegate for the
 * goal's first lock. The constructor builds a camera intro path, then fills the goal, spawn point,
 * platforms and extra objects in an order where later steps read fields set by earlier ones, and
 * calls Reset last. Update ends the level when the key or ball drifts too far from the camera
 * centre, and sets each dynamic body's shadow direction by its distance from a fixed point.
 */
namespace TheBridge.Levels
{
    #region Using Statements

    using System;

    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Storage;

    using FarseerPhysics.Common;
    using FarseerPhysics.Dynamics;
    using FarseerPhysics.Factories;

    using TheBridge.Rendering;
    using TheBridge.Cameras;
    using TheBridge.Clock;
    using TheBridge.GameElements;
    using TheBridge.LevelObjects;
    using TheBridge.LevelObjects.Gravity;
    using TheBridge.LevelObjects.Mechanics;
    using TheBridge.LevelObjects.Mechanics.Enums;
    using TheBridge.LevelObjects.Platforms.Death;
    using TheBridge.LevelObjects.Platforms.Standard;
    using TheBridge.LevelObjects.SceneryObjects;
    using TheBridge.LevelObjects.PhysicalObjects;
    using TheBridge.Levels.Enums;
    using TheBridge.Levels.Hub;
    using TheBridge.Levels.LevelActionDelegates;
    using TheBridge.Mathematics;
    using TheBridge.Mathematics.AreaRegions;
    using TheBridge.Screens;

    #endregion

    /// <summary>
    /// W4L1: Rain
    /// </summary>
    class World4Level1 : LevelBase
    {
        Platform topPlatform;
        Platform bottomPlatform;
        /// <summary>
        /// Assigned only in the dark layout; in the normal layout it stays null.
        /// </summary>
        DeathBall ball;
        Goal goal;
        /// <summary>
        /// Assigned only in the normal layout; in the dark layout it stays null.
        /// </summary>
        Key key;
        /// <summary>
        /// Kept as a field so the dark-layout Button can ignore collisions with its body.
        /// </summary>
        Platform veilHelperPlatform;

        #region Construction

        /// <summary>
        /// The second base argument is (0.75 either way) * 0.01, which is 0.0075 in both layouts.
        /// The third argument differs by layout; the normal value also appears as an argument to
        /// the NonPlayerSlowDownRegion objects below.
        /// </summary>
        public World4Level1()
            : base(
                LevelTitle.World4Level1,
                (GameWorld.EnableDarkWorlds ? 0.75f : 0.75f) * 0.01f,
                GameWorld.EnableDarkWorlds ? new Vector2(-156.5268f, -474.8677f) : new Vector2(-77.99449f, -493.8791f))
        {
            // Shadow drawing runs on its own thread, so it is paused while bodies and shadows are
            // created and resumed at the end of the constructor.
            ShadowDisplay.StopThread();

            camera = new Camera(new Vector2(700f, 420f), 2000f);
            // 8f / 3 evaluates as float division, giving about 2.667.
            camera.CustomViewportMultiplier = 8f / 3;

            #region Cinematics

            if (!GameWorld.EnableDarkWorlds)
            {
                // The first two frames sit on the key's starting position, so the intro opens on
                // the key before moving to the goal.
                camera.cinematics.Add(new Vector2(568.7897f, 668.2676f), 3.298221f, 2.5f, 0f);

                camera.cinematics.Add(new Vector2(568.7897f, 668.2676f), 3.298221f, 2.5f, 1.25f);

                camera.cinematics.Add(new Vector2(380.0f, 339.0f), 3.298221f, 2.5f, 1.25f);

                // Count is read before the next Add, so DoorUnlockFrame holds the index of the
                // second frame at the goal. Here that is 3 (frames 0 to 2 are already added).
                camera.cinematics.DoorUnlockFrame = camera.cinematics.Count;
                camera.cinematics.Add(new Vector2(380.0f, 339.0f), 3.298221f, 2.5f, 0.5f);

                // This frame and the next use the normal spawn position and then the camera's
                // starting centre (700, 420), so the intro ends where play begins.
                camera.cinematics.Add(new Vector2(532.6948f, 225.3944f), 3.298221f, 2.5f, 1.0f);

                camera.cinematics.Add(new Vector2(700f, 420f), 3.298221f, 0.96f, 1.5f);
            }
            else
            {
                camera.cinematics.Add(new Vector2(565.6244f, 661.2006f), 3.459999f, 2.5f, 0f);

                camera.cinematics.Add(new Vector2(565.6244f, 661.2006f), 3.459999f, 2.5f, 1.25f);
                // Frames 2 and 3 sit on the dark-layout Button position (1090, 470) before the
                // path moves on to the goal.
                camera.cinematics.Add(new Vector2(1090, 470f), 3.459999f, 2.5f, 1.25f);
                camera.cinematics.Add(new Vector2(1090, 470f), 3.459999f, 2.5f, 1.25f);

                camera.cinematics.Add(new Vector2(380.0f, 339.0f), 3.459999f, 2.5f, 1.25f);

                // Four frames already exist here, so DoorUnlockFrame becomes 5.
                camera.cinematics.DoorUnlockFrame = camera.cinematics.Count;
                camera.cinematics.Add(new Vector2(380.0f, 339.0f), 3.459999f, 2.5f, 0.5f);

                // This reuses the normal-layout spawn position, not the dark spawn set in
                // SetPlayerSpawnPoint.
                camera.cinematics.Add(new Vector2(532.6948f, 225.3944f), 3.459999f, 2.5f, 1.0f);

                camera.cinematics.Add(new Vector2(700f, 420f), 3.459999f, 0.96f, 1.5f);
            }

            camera.cinematics.Run();

            #endregion

            background = new BackgroundManager(this, ImageType.BackgroundSea);

            // AddGoal has to run before AddAdditionalLevelObjects, because the Key and the
            // Button's GoalLockingDelegate both read the goal field.
            AddGoal();

            SetPlayerSpawnPoint();
            // AddStaticPlatforms has to run before AddAdditionalLevelObjects, which reads
            // topPlatform, bottomPlatform and veilHelperPlatform bodies.
            AddStaticPlatforms();
            AddNonStaticBlocks();
            AddGravityFields();
            AddAdditionalLevelObjects();

            // Reset runs after every object exists, because it reads key or ball.
            Reset();

            // Audio:
            GameWorld.audioManager.LoadSong("Water Prelude", "Music\\Water Prelude");
            // The second argument is passed as true for this level's song.
            GameWorld.audioManager.SongPlay("Water Prelude", true);

            ShadowDisplay.ResumeThread();
        }

        #endregion

        public override void AddGoal()
        {
            base.AddGoal();

            // The goal is stored in a field and then added, and its doorway sits at (380, 339),
            // the position the intro camera pauses on. Its destination comes from LevelManager for
            // the level after this one.
            LevelObjects.Add(goal = new Goal(
                this,
                new Vector2(380.0f, 339.0f),
                2.583f,
                0.31f,
                LevelManager.GetNextLevel(levelTitle),
                ImageType.Doorway,
                false));
        }

        public override void AddNonStaticBlocks()
        {
            base.AddNonStaticBlocks();


        }

        public override void AddStaticPlatforms()
        {
            base.AddStaticPlatforms();

            // Collision shape comes from the vertex data stored for the W4LABackground1 image,
            // placed at the origin with no rotation.
            PhysicalBodies.Add(topPlatform = new Platform(
                this,
                0.3f,
                Vector2.Zero,
                0.0f,
                ObjectStatic.GetVertices(ImageType.W4LABackground1),
                true,
                false));

            // Builds a closed band by walking the inner arc forward and then the outer arc
            // backward, so the points trace one outline.
            Vertices verts = new Vertices();

            // Both radii are multiplied by 5 below: the inner radius is 525 and the outer is (105
            // + 20) * 5 = 625, so the band is 100 units thick around (642, 721).
            float radInv = 105f;
            float Gap = 20f;

            // A larger step shortens the arc at its high-angle end; the dark layout uses 6 and so
            // stops one point sooner.
            int step = GameWorld.EnableDarkWorlds ? 6 : 5;

            // 1900 / 30 is integer division, so it gives 63. In the normal layout i runs 63 to 95,
            // 33 points, covering angles from about 3.98 to 5.99 rad (each step is 2π/100 plus a
            // 0.02 offset).
            for (int i = 1900 / 30; i <= 100 - step; i++)
            {
                float angle = i * MathHelper.TwoPi / 100 + 0.02f;
                verts.Add(new Vector2(642 + radInv * 5 * (float)Math.Cos(angle), 721 + radInv * 5 * (float)Math.Sin(angle)));
            }

            // Starts one index below the inner arc's last point (94 normal, 93 dark) and ends at
            // 64, so the outer arc has 31 points in the normal layout and 30 in the dark one.
            for (int i = 100 - step - 1; i >= 64; i--)
            {
                float angle = i * MathHelper.TwoPi / 100 + 0.02f;
                verts.Add(new Vector2(642 + (radInv + Gap) * 5 * (float)Math.Cos(angle), 721 + (radInv + Gap) * 5 * (float)Math.Sin(angle)));
            }

            PhysicalBodies.Add(bottomPlatform = new Platform(
                this,
                0.3f,
                Vector2.Zero,
                0.0f,
                verts,
                true,
                false));

            // The rotation argument is 1 here, where the other platforms pass 0.
            PhysicalBodies.Add(veilHelperPlatform = new Platform(
                this,
                0.3f,
                new Vector2(1065f, 336.0f),
                1f,
                BoxStatic.Get(BoxType.box2byp5),
                true,
                false));
        }

        public override void AddAdditionalLevelObjects()
        {
            base.AddAdditionalLevelObjects();

            // Evaluates to (698 + 85, 555 − 148.25) = (783, 406.75). Every scenery layer below is
            // placed from this point.
            Vector2 LevelTriggerPosition = new Vector2(698f, 555f) + new Vector2(170f, -296.5f) * 0.5f;

            // The background pair sits at depths 0.29 and 0.2901, and the overlay pair at 0.8 and
            // 0.801; the small extra keeps each pair's draw order fixed.
            LevelObjects.Add(new SingleImageScenery(
                this,
                0.29f,
                ImageType.W4LABackground1,
                LevelTriggerPosition,
                0,
                0.625f));
            // The second image in each pair is offset by (−520.25, −212), giving (262.75, 194.75).
            LevelObjects.Add(new SingleImageScenery(
                this,
                0.2901f,
                ImageType.W4LABackground2,
                LevelTriggerPosition + new Vector2(-520.25f, -212f),
                0,
                0.625f));
            LevelObjects.Add(new SingleImageScenery(
                this,
                0.8f,
                ImageType.W4LAOverlay1,
                LevelTriggerPosition,
                0,
                0.625f));
            LevelObjects.Add(new SingleImageScenery(
                this,
                0.801f,
                ImageType.W4LAOverlay2,
                LevelTriggerPosition + new Vector2(-520.25f, -212f),
                0,
                0.625f));
            LevelObjects.Add(new SingleImageScenery(
                this,
                0.8085f,
                ImageType.W4LABlue,
                new Vector2(942f, 499f),
                0,
                0.625f));

            if (!GameWorld.EnableDarkWorlds)
            {
                // The key starts at the same point as the first intro camera frames and is linked
                // to the goal it is given.
                DynamicBodies.Add(key = new Key(this,
                    0.35f, goal, new Vector2(568.7897f, 668.2676f), 1.238771f, GravityPlane.PlaneC, false, false));
                key.drawOffset = Vector2.Zero;
                key.DrawBlue = true;

                // Only the key is registered with this PlaneC controller, so the direction (0, −1)
                // applies to that body alone.
                LevelObjects.Add(new GravityPlaneController(
                    this,
                    new Vector2(0.0f, -1.0f),
                    GravityPlane.PlaneC,
                    new DynamicBody[] { key }));
            }
            else
            {
                // The ball is registered on PlaneC in the same way the key is in the normal
                // layout.
                DynamicBodies.Add(ball = new DeathBall(this,
                    0.35f, new Vector2(608.9545f, 643.0403f), 1.661805f, GravityPlane.PlaneC, false, false, 0.5f));
                ball.UseBlueOverlay = true;
                ball.drawOffset = Vector2.Zero;

                Button but;

                // Pressing the button runs a GoalLockingDelegate on goal.GoalLocks[0]. The button
                // sits at the same point as the dark-layout intro frames 2 and 3, rotated
                // −1.9634955 rad.
                LevelObjects.Add(but = new Button(
                    this,
                    0.32f,
                    new ILevelActionDelegate[]
                    {
                        new GoalLockingDelegate(goal.GoalLocks[0])
                    },
                    new Vector2(1090, 470),
                    -1.9634955f,
                    ImageType.ButtonFront,
                    ImageType.ButtonBack,
                    ImageType.ButtonMiddle,
                    0.5f,
                    true));

                // The button ignores whole-body collisions with the bottom band and the helper
                // platform.
                but.IgnoreCollisionWith(bottomPlatform.body);
                but.IgnoreCollisionWith(veilHelperPlatform.body);

                // Every SmoothInsideFixtures entry is set to ignore each ball fixture, one pair at
                // a time. The button's other fixtures keep their normal filtering against the
                // ball.
                for (int i = 0; i < but.SmoothInsideFixtures.Count; i++)
                {
                    Fixture f = but.SmoothInsideFixtures[i];
                    for (int k = 0; k < ball.body.FixtureList.Count; k++)
                    {
                        f.CollisionFilter.IgnoreCollisionWith(ball.body.FixtureList[k]);
                    }
                }

                LevelObjects.Add(new GravityPlaneController(
                    this,
                    new Vector2(0.0f, -1.0f),
                    GravityPlane.PlaneC,
                    new DynamicBody[] { ball }));
            }

            // A 356 × 138 rectangle centred on the origin, rotated and then placed at (979, 467)
            // by the region.
            Vector2[] controlV = new Vector2[] {
                   new Vector2(-178f, -69f),
                   new Vector2(178f, -69f),
                   new Vector2(178f, 69f),
                   new Vector2(-178f, 69f)
                };
            Vertices ControlVerts = new Vertices(controlV);
            // Farseer's Vertices.Rotate takes radians, so 100 turns the rectangle by the same
            // amount as about 5.75 rad (100 − 15 × 2π).
            ControlVerts.Rotate(100f);
            // Gravity Plane Controller
            LevelObjects.Add(new GravityPlaneControlRegion(
                this,
                ControlVerts,
                new Vector2(979f, 467f)));

            RaindropManager dropman;
            // Rain is confined to a circle of radius 600 around (700, 420), the camera's starting
            // centre.
            LevelObjects.Add(dropman = new RaindropManager(
                this,
                0.75f,
                GravityPlane.PlaneC,
                1.5f,
                false,
                new ContainingArea(new CircleArea(new Vector2(700f, 420f), 600f))));

            // Only the two curved platforms are registered for rain collision, so drops pass
            // through every other body.
            dropman.AddBodyForRainCollision(topPlatform.body);
            dropman.AddBodyForRainCollision(bottomPlatform.body);

            // falling region
            LevelObjects.Add(new FallToInfinityRegion(
                this,
                BoxStatic.Get(BoxType.box15by15),
                BoxStatic.FromGridPosition(-11, -11) + new Vector2(700f, 420f)));
            LevelObjects.Add(new FallToInfinityRegion(
                this,
                BoxStatic.Get(BoxType.box15by15),
                BoxStatic.FromGridPosition(0, -11) + new Vector2(700f, 420f)));
            LevelObjects.Add(new FallToInfinityRegion(
                this,
                BoxStatic.Get(BoxType.box15by15),
                BoxStatic.FromGridPosition(11, -11) + new Vector2(700f, 420f)));
            LevelObjects.Add(new FallToInfinityRegion(
                this,
                BoxStatic.Get(BoxType.box15by15),
                BoxStatic.FromGridPosition(-11, 11) + new Vector2(700f, 420f)));
            LevelObjects.Add(new FallToInfinityRegion(
                this,
                BoxStatic.Get(BoxType.box15by15),
                BoxStatic.FromGridPosition(11, 11) + new Vector2(700f, 420f)));
            LevelObjects.Add(new FallToInfinityRegion(
                this,
                BoxStatic.Get(BoxType.box15by15),
                BoxStatic.FromGridPosition(0, 11) + new Vector2(700f, 420f)));
            LevelObjects.Add(new FallToInfinityRegion(
                this,
                BoxStatic.Get(BoxType.box15by15),
                BoxStatic.FromGridPosition(-11, 0) + new Vector2(700f, 420f)));
            LevelObjects.Add(new FallToInfinityRegion(
                this,
                BoxStatic.Get(BoxType.box15by15),
                BoxStatic.FromGridPosition(11, 0) + new Vector2(700f, 420f)));

            if (!GameWorld.EnableDarkWorlds)
            {
                // Normal layout only: three 1 × 1 cells starting at (348, 264), then one grid step
                // along the second axis, then one step diagonally. This places them near the goal
                // at (380, 339); the last cell passes 1 where the others pass 1.25.
                LevelObjects.Add(new NonPlayerSlowDownRegion(
                    this,
                    BoxStatic.Get(BoxType.box1by1),
                    new Vector2(348, 264),
                    80,
                    new Vector2(-77.99449f, -493.8791f),
                    1.25f,
                    true));
                LevelObjects.Add(new NonPlayerSlowDownRegion(
                    this,
                    BoxStatic.Get(BoxType.box1by1),
                    new Vector2(348, 264) + BoxStatic.FromGridPosition(0, 1),
                    80,
                    new Vector2(-77.99449f, -493.8791f),
                    1.25f,
                    true));
                LevelObjects.Add(new NonPlayerSlowDownRegion(
                    this,
                    BoxStatic.Get(BoxType.box1by1),
                    new Vector2(348, 264) + BoxStatic.FromGridPosition(1, 1),
                    80,
                    new Vector2(-77.99449f, -493.8791f),
                    1f,
                    true));
            }

            // Smokestacks:
            LevelObjects.Add(new SmokeContainer(
                this,
                new Vector2(478, 153),
                Vector2.Zero,
                0.95f,
                GravityPlane.PlaneC));
            LevelObjects.Add(new SmokeContainer(
                this,
                new Vector2(571, 889),
                Vector2.Zero,
                0.95f,
                GravityPlane.PlaneC));
            LevelObjects.Add(new SmokeContainer(
                this,
                new Vector2(942, 136),
                Vector2.Zero,
                0.95f,
                GravityPlane.PlaneC));
            LevelObjects.Add(new SmokeContainer(
                this,
                new Vector2(907, 760),
                Vector2.Zero,
                0.95f,
                GravityPlane.PlaneC));
        }

        public override void SetPlayerSpawnPoint()
        {
            // Each layout starts the player near the goal, with a rotation close to the negative
            // of the rotation its intro camera frames use.
            base.SetPlayerSpawnPoint();

            if (!GameWorld.EnableDarkWorlds)
            {
                PlayerStartPosition = new Vector2(532.6948f, 225.3944f);
                PlayerStartRotation = -3.298868f;
            }
            else
            {
                PlayerStartPosition = new Vector2(470.5628f, 242.0926f);
                PlayerStartRotation = -3.460694f;
            }
        }

        #region Overriden Events

        public override bool CanStartVeilCameraOverride()
        {
            // 200 * 200 * 5 is 200000, so this is true when the player is within about 447 units
            // of the key.
            return (GameWorld.player.body.Position - key.body.Position).LengthSquared() < (200 * 200 * 5);
        }

        #endregion

        #region Methods

        public override void Reset()
        {
            // The shadow thread is paused so light directions and layer depth change while no
            // shadow is being drawn.
            ShadowDisplay.StopThread();

            base.Reset();

            if (!GameWorld.EnableDarkWorlds)
            {
                // The player and the carried object ignore each other's bodies. This is applied
                // after base.Reset, on every reset.
                GameWorld.player.IgnoreCollisionWith(key.body);

                // (0.5, √3/2) is a unit vector; the player below gets its exact opposite, (−0.5,
                // −√3/2).
                key.shadow.LightDirection = new Vector2(0.5f, (float)Math.Sqrt(3) / 2);
                key.LayerDepth = 0.51f;
            }
            else
            {
                GameWorld.player.IgnoreCollisionWith(ball.body);

                ball.shadow.LightDirection = new Vector2(0.5f, (float)Math.Sqrt(3) / 2);
                ball.LayerDepth = 0.51f;
            }
            GameWorld.player.shadow.LightDirection = new Vector2(-0.5f, -(float)Math.Sqrt(3) / 2);

            ShadowDisplay.ResumeThread();
        }

        public override void Update()
        {
            base.Update();

            if (!GameWorld.EnableDarkWorlds)
            {
                // The fall-off check is skipped while time is being rewound or the player is
                // entering the doorway.
                if (!TimeBacktracker.IsActive() && GameWorld.player.state != PlayerState.EnteringDoorway)
                {
                    Vector2 diff = key.body.Position - camera.AABBCenter;

                    // Comparing squared lengths avoids a square root. The limit is a distance of R
                    // × √0.0725 ≈ 0.269 R, where R is camera.BoundingCircleRadius.
                    if (diff.LengthSquared() >= camera.BoundingCircleRadius * camera.BoundingCircleRadius * 0.0725f)
                    {
                        // The scenario is set on LevelOverScreen before the screen is added.
                        LevelOverScreen.Scenerio = LevelResetScenerio.KeyFallOff;
                        GameWorld.screens.Add(new LevelOverScreen());
                    }
                }
            }
            else
            {
                // The dark layout also skips the check while the player is dying.
                if (!TimeBacktracker.IsActive() && GameWorld.player.state != PlayerState.EnteringDoorway && GameWorld.player.state != PlayerState.Dying)
                {
                    Vector2 diff = ball.body.Position - camera.AABBCenter;

                    if (diff.LengthSquared() >= camera.BoundingCircleRadius * camera.BoundingCircleRadius * 0.0725f)
                    {
                        LevelOverScreen.Scenerio = LevelResetScenerio.DeathBallFallOff;
                        GameWorld.screens.Add(new LevelOverScreen());
                    }
                }
            }

            // Recomputed every frame for each dynamic body. Because this follows base.Update, it
            // replaces the light direction Reset set on the key or ball.
            for (int d = 0; d < DynamicBodies.Count; d++)
            {
                DynamicBody b = DynamicBodies[d];
                Vector2 center = new Vector2(565.6244f, 661.2006f);

                // 90000 is 300 squared, so bodies within 300 units of (565.6244, 661.2006) are lit
                // from (0.5, √3/2). All others get the opposite direction.
                if ((b.body.Position - center).LengthSquared() < 90000f)
                {
                    b.shadow.LightDirection = new Vector2(0.5f, (float)Math.Sqrt(3) / 2);
                }
                else
                {
                    b.shadow.LightDirection = new Vector2(-0.5f, -(float)Math.Sqrt(3) / 2);
                }
            }

        }

        public override void Draw()
        {
            base.Draw();
        }

        #endregion
    }
}
