/*
 * Builds a level that runs in one of two modes, picked by GameWorld.EnableDarkWorlds. The standard
 * mode has one goal door, a button and chained balls that only serve as scenery. The mirrored mode
 * has three doors, a key on a chain and a warp that depends on the player's position. The
 * constructor creates a second physics world and fills both worlds through the Add methods before
 * calling Reset. In mirrored mode, Update moves between three configurations when a mirrored door
 * reports it was opened, fades objects toward per-configuration targets, and records or replays
 * states around the time backtracker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using TheBridge.Cameras;
using TheBridge.Clock;
using TheBridge.GameElements;
using TheBridge.Levels.Enums;
using TheBridge.Levels.LevelActionDelegates;
using TheBridge.LevelObjects;
using TheBridge.LevelObjects.Gravity;
using TheBridge.LevelObjects.Mechanics;
using TheBridge.LevelObjects.PhysicalObjects;
using TheBridge.LevelObjects.Platforms.Death;
using TheBridge.LevelObjects.Platforms.Standard;
using TheBridge.LevelObjects.SceneryObjects;
using TheBridge.Mathematics.AreaRegions;
using TheBridge.Rendering;
using Microsoft.Xna.Framework;

namespace TheBridge.Levels
{
    /// <summary>
    /// You are taken on a detour to deal with your own desires of escape, causing
    /// you to fall serveral storys. Unable to get up with your leg injured, you
    /// begin your journey state-wide. Travelling through the heart of your own
    /// desires, you suddenly encounter a solution to the escape, coincidentally 
    /// falling into the same place you intended to be.
    /// </summary>
    class World4Level3 : LevelBase
    {
        #region Constants
        /// <summary>
        /// The transparency to switch all fadeable objects to when the gravity plane effect is off.
        /// </summary>
        public const float FadedOutTransparency = 0.3f;

        #endregion
        
        #region Private Variables
                        
        /// <summary>
        /// The time backtracker for this level (in mirrored mode).
        /// </summary>
        private readonly MirroredW4L3BacktrackStateBacktrackStateManager previousStates;

        #endregion

        #region Public Level Variables

        /// <summary>
        /// The player's current mirrored configuration (top/middle/bottom row) in mirrored mode.
        /// </summary>
        public int MirroredModeConfiguration = 0;

        #endregion

        #region Level Objects

        /// <summary>
        /// The death ball left.
        /// </summary>
        private DeathBall ballLeft;

        /// <summary>
        /// The death ball right.
        /// </summary>
        private DeathBall ballRight;

        /// <summary>
        /// The death ball that is in between both worlds.
        /// </summary>
        private DeathBall ballSpecial;

        /// <summary>
        /// The button used to open the door.
        /// </summary>
        private Button button;

        /// <summary>
        /// The circle (or circles in alternate dimension).
        /// </summary>
        private List<PhysicalBody> circle;
        
        /// <summary>
        /// The goal.
        /// </summary>
        public Goal goal;

        /// <summary>
        /// The contents of special platforms in the alternate dimension.
        /// </summary>
        private List<PhysicalBody> mirroredSpecialPlatforms;

        /// <summary>
        /// The s curve platform.
        /// </summary>
        private Platform sCurve;

        #endregion

        #region Objects that have to change

        /// <summary>
        /// Whether this level is resetting.
        /// </summary>
        private bool isResetting;

        /// <summary>
        /// The controller for the gravity plane.
        /// </summary>
        public GravityPlaneController gravityPlaneController;
        
        /// <summary>
        /// The chain for the mirrored key.
        /// </summary>
        public Chain mirroredChain;

        /// <summary>
        /// The key in the mirrored universe.
        /// </summary>
        public Key mirroredKey;

        /// <summary>
        /// The target transparency to fade the mirrored key towards.
        /// </summary>
        public float mirroredKeyTransparencyTarget;

        /// <summary>
        /// The target transparency to fade the goal towards.
        /// </summary>
        public float goalTransparencyTarget;
        
        /// <summary>
        /// The mirrored goal a.
        /// </summary>
        public Goal mirroredGoalA;

        /// <summary>
        /// The mirrored goal a faded transparency target.
        /// </summary>
        public float mirroredGoalATransparencyTarget;

        /// <summary>
        /// The mirrored goal b.
        /// </summary>
        public Goal mirroredGoalB;
        
        /// <summary>
        /// The mirrored goal b faded transparency target.
        /// </summary>
        public float mirroredGoalBTransparencyTarget;

        /// <summary>
        /// The backdrop veil for the switch to the mirrored world.
        /// </summary>
        public SingleImageScenery veilCurtain;
        
        /// <summary>
        /// The image for the column holding the mirrored key.
        /// </summary>
        public SingleImageScenery linkBase;

        /// <summary>
        /// The faded transparency target to fade the background veil towards.
        /// </summary>
        public float veilTransparencyTarget;
        
        #endregion
        /// <summary>
        /// Initializes a new instance of the <see cref="World4Level3"/> class.
        /// </summary>
        public World4Level3() :
            base(LevelTitle.World4Level3, 0.0082f,
            new Vector2(0, 1))        
        {
            // Stop the shadow thread (performance)
            ShadowDisplay.StopThread();

            // Load all shadow textures (hacky)
            if (GameWorld.EnableDarkWorlds)
                Loader.LoadWhite();

            // Create an enhanced number of initial physics iterations to let large object stacks simulate
            initialPhysicsIterations = 100;

            // Create the camera
            camera = new Camera(new Vector2(40, 0), 801);

            // Create Camera Movements
            if (!GameWorld.EnableDarkWorlds)
            {
                // 3 . . . 2
                // .   O   .
                // . 4   1 .
                camera.cinematics.Add(new Vector2(479.3549f, 205.7034f), 0, 2.5f, 0f);
                // The camera visits points that match objects made later: (479.35, 205.70) is just
                // above ballSpecial's start, (-430, -235) is the button, (333, -24) sits beside
                // the goal door at (327, -24), and (24.82, 293.81) is near the player start. Each
                // point is added twice in a row with a different last argument.
                camera.cinematics.Add(new Vector2(479.3549f, 205.7034f), 0, 2.5f, 1.25f);
                camera.cinematics.Add(new Vector2(-430f, -235), 0, 2.5f, 1.2f);
                camera.cinematics.Add(new Vector2(-430f, -235), 0, 2.5f, 1.3f);
                camera.cinematics.Add(new Vector2(333, -24), 0, 2.5f, 1.25f);
                camera.cinematics.Add(new Vector2(333, -24), 0, 2.5f, .45f);
                // Count is read before the next Add, so DoorUnlockFrame is the index of the frame
                // added next. Six frames precede it here, so it is 6.
                camera.cinematics.DoorUnlockFrame = camera.cinematics.Count;
                camera.cinematics.Add(new Vector2(333, -24), 0, 2.5f, .45f);
                camera.cinematics.Add(new Vector2(24.82395f, 293.8053f), 0, 2.5f, 1.5f);          
            }
            else // GameWorld.EnableDarkWorlds
            {
                // 6 .   . 5
                // .   O   .
                // . 3   4 .
                camera.cinematics.Add(new Vector2(479.3549f, 205.7034f), 0, 2.5f, 0f);
                camera.cinematics.Add(new Vector2(479.3549f, 205.7034f), 0, 2.5f, 1.25f);
                // In mirrored mode the tour also passes mirroredGoalA at (-274, 137), the main
                // goal at (-125, -288) and mirroredGoalB at (223, 165), matching the positions
                // used in AddGoal.
                camera.cinematics.Add(new Vector2(-274, 137), 0, 2.5f, 1.1f);
                camera.cinematics.Add(new Vector2(-274, 137), 0, 2.5f, 1.2f);
                camera.cinematics.Add(new Vector2(-430f, -235), 0, 2.5f, 1.1f);
                camera.cinematics.Add(new Vector2(-430f, -235), 0, 2.5f, 1.1f);
                camera.cinematics.Add(new Vector2(-125, -288), 0, 2.5f, .75f);
                camera.cinematics.Add(new Vector2(-125, -288), 0, 2.5f, .45f);
                // Eight frames are already queued, so DoorUnlockFrame is 8. The second difference
                // of 2 is set next to it.
                camera.cinematics.DoorUnlockFrame = camera.cinematics.Count;
                camera.cinematics.SecondDoorUnlockFrameDifference = 2;
                camera.cinematics.Add(new Vector2(-125, -288), 0, 2.5f, 1.05f);
                camera.cinematics.Add(new Vector2(223, 165), 0, 2.5f, .95f);
                camera.cinematics.Add(new Vector2(223, 165), 0, 2.5f, 1.05f);
                camera.cinematics.Add(new Vector2(24.82395f, 293.8053f), 0, 2.5f, .75f);          
            }

            // In both modes the tour ends at (40, 0), the position the camera was created with, so
            // play resumes from the starting view. Run is called only once every frame has been
            // added.
            camera.cinematics.Add(new Vector2(40, 0), 0, 0.8988764f, 2);
            camera.cinematics.Run();
            
            // Create the background
            background = new BackgroundManager(this, ImageType.BackgroundSea);

            // Prepare the time back tracker
            if (GameWorld.EnableDarkWorlds)
            {
                // previousStates is readonly and assigned only here in mirrored mode. In standard
                // mode it stays null, and every use in Reset and Update sits behind the same
                // EnableDarkWorlds check.
                previousStates = new MirroredW4L3BacktrackStateBacktrackStateManager(this);
            }

            // Create the alternate physics simulator
            alternatePhysicsSimulator = new World(physicsSimulator.Gravity);

            // Add in all of the different parts to the level
            AddGoal();
            // The order matters. AddAdditionalLevelObjects reads goal and mirroredGoalB, which
            // AddGoal sets. MakeChainCollideWithNothing, called from AddNonStaticBlocks, iterates
            // circle and mirroredSpecialPlatforms, which AddStaticPlatforms creates. Reset, called
            // afterwards, needs button, sCurve and ballSpecial to exist.
            SetPlayerSpawnPoint();
            AddStaticPlatforms();
            AddNonStaticBlocks();
            AddAdditionalLevelObjects();

            // Reset the level
            Reset();

            // Wake up some additional items
            alternateBodiesToWake.Add(ballSpecial.body);
            // These bodies are queued only after Reset has run. Reset itself resumes the shadow
            // thread at its end, and the thread is resumed again at the end of the constructor.
            alternateBodiesToWake.Add(button.buttonBody);

            // Begin the music
            GameWorld.audioManager.LoadSong("Water Prelude", @"Music\Water Prelude");
            // The song is registered under a name and then played by that same name, so the two
            // strings must stay equal.
            GameWorld.audioManager.SongPlay("Water Prelude", true);

            // Resume the shadow thread (performance)
            ShadowDisplay.ResumeThread();           
        }

        /// <summary>
        /// Adds in the goal(s).
        /// </summary>
        public override void AddGoal()
        {
            // The base call runs first, before this level adds its own doors to LevelObjects.
            base.AddGoal();

            // Standard mode creates a single door leading to the next level. mirroredGoalA and
            // mirroredGoalB stay null in this mode.
            if (!GameWorld.EnableDarkWorlds)
            {
                LevelObjects.Add
                (
                   goal = new Goal(this, 
                   new Vector2(327, -24), 4.875f, 0.2501f, 
                   LevelManager.GetNextLevel(levelTitle), ImageType.Doorway, false, false)
                    );
            }
            else // GameWorld.EnableDarkWorlds
            {
                // In mirrored mode the main door moves to (-125, -288) and gets two extra
                // constructor arguments. The button in AddAdditionalLevelObjects later indexes
                // GoalLocks[1] on this door, so it must have at least two lock entries.
                LevelObjects.Add
                (
                   goal = new Goal(this, 
                   new Vector2(-125, -288), 3, 0.07f, 
                   LevelManager.GetNextLevel(levelTitle), ImageType.Doorway, false, false, 2, 
                   new Vector2(-3, 24))
                   );

                // Both mirrored doors take LevelTitle.Null as their destination instead of the
                // next level. UpdateMirroredConfigurationAndDoors watches their HasBeenOpened
                // flags to switch configurations.
                LevelObjects.Add
                (
                   mirroredGoalA = new Goal(this, 
                   new Vector2(-274, 137), 4.712389f, 0.202f, 
                   LevelTitle.Null, ImageType.DoorwayInverted, true, true)
                   );
                // mirroredGoalA uses the inverted doorway image and OverlayNumber 1.
                // mirroredGoalB, below, uses 2.
                mirroredGoalA.OverlayNumber = 1;

                LevelObjects.Add
                (
                   mirroredGoalB = new Goal(this, 
                   new Vector2(223, 165), 5.5425f, 0.2501f, 
                   LevelTitle.Null, ImageType.Doorway, false, false)
                   );
                // mirroredGoalB's locks are also driven by the button, through GoalLocks[0] in
                // mirrored mode.
                mirroredGoalB.OverlayNumber = 2;
            }
        }

        /// <summary>
        /// Adds in nonstatic blocks.
        /// </summary>
        public override void AddNonStaticBlocks()
        {
            // While physicsSimulator points at the alternate world, ballSpecial is built there.
            // The field is restored right afterwards so that ballLeft and ballRight use the
            // original world.
            base.AddNonStaticBlocks();
            
            // Alternate simulator
            physicsSimulator = alternatePhysicsSimulator;

            // Death ball special
            DynamicBodies.Add(ballSpecial = new DeathBall(this, 
                0.175f, new Vector2(476.3547f, 181.0325f), 
                6.859056f, GravityPlane.PlaneA));
            // ballSpecial gets a zero draw offset and the blue overlay. With NeverKillPlayer set,
            // contact with the player does not count as a death. In mirrored mode its Transparency
            // is lerped from the gravity-plane factor in Update.
            ballSpecial.drawOffset = Vector2.Zero;
            ballSpecial.NeverKillPlayer = true;
            ballSpecial.UseBlueOverlay = true;

            // Return to normal simluator
            physicsSimulator = originalPhysicsSimulator;

            // 2nd and 3rd balls and chains
            if (!GameWorld.EnableDarkWorlds)
            {
                // Death ball left
                DynamicBodies.Add(ballLeft = new DeathBall(this, 
                    0.276f, new Vector2(-86, -285), 
                    0.5f, GravityPlane.Normal));
                // The left ball is made static and disabled, so it takes no part in the
                // simulation. Only its image is drawn, without shadows.
                ballLeft.DrawShadows = false;
                ballLeft.body.IsStatic = true;
                ballLeft.body.Enabled = false;
                ballLeft.drawOffset = Vector2.Zero;

                // Death ball right
                DynamicBodies.Add(ballRight = new DeathBall(this, 
                    0.276f, new Vector2(305, -195), 
                   -0.15f, GravityPlane.Normal));
                // The right ball gets the same static, disabled, shadowless treatment as the left
                // one.
                ballRight.DrawShadows = false;
                ballRight.body.IsStatic = true;
                ballRight.body.Enabled = false;
                ballRight.drawOffset = Vector2.Zero;

                // Chain 1 from ball 2
                LevelObjects.Add(
                    new Chain(this, ballLeft, new Vector2(-197, -347)));
                // LevelObjects[Count - 1] is the chain added on the line above, so these two calls
                // must stay directly after each Add.
                MakeChainStatic((Chain)LevelObjects[LevelObjects.Count - 1]);
                // This call already relies on circle and mirroredSpecialPlatforms being built. At
                // this point ballRight is also set, so all four chains ignore both balls.
                MakeChainCollideWithNothing((Chain)LevelObjects[LevelObjects.Count - 1]);

                // Chain 2 from ball 2
                LevelObjects.Add(
                    new Chain(this, ballLeft, new Vector2(-10, -247)));
                // The second anchor of the left ball gets the same static, non-colliding setup.
                MakeChainStatic((Chain)LevelObjects[LevelObjects.Count - 1]);
                MakeChainCollideWithNothing((Chain)LevelObjects[LevelObjects.Count - 1]);

                // Chain 1 from ball 3
                LevelObjects.Add(
                    new Chain(this, ballRight, new Vector2(380, -227)));
                // The chains of the right ball repeat the pattern used for the left ball.
                MakeChainStatic((Chain)LevelObjects[LevelObjects.Count - 1]);
                MakeChainCollideWithNothing((Chain)LevelObjects[LevelObjects.Count - 1]);

                // Chain 2 from ball 3
                LevelObjects.Add(
                    new Chain(this, ballRight, new Vector2(204, -195)));
                // This is the last of the four static chains.
                MakeChainStatic((Chain)LevelObjects[LevelObjects.Count - 1]);
                MakeChainCollideWithNothing((Chain)LevelObjects[LevelObjects.Count - 1]);
            }
        }

        /// <summary>
        /// Makes a chain completely static (set the static property and unactivate it).
        /// </summary>
        /// <param name="chain">The chain to make static.</param>
        private void MakeChainStatic(Chain chain)
        {
            // Draw junk
            chain.DrawEvenIfNotEnabled = true;

            // Every link body is made static and disabled. The DrawEvenIfNotEnabled flag set above
            // keeps the links visible despite this.
            for (int i = 0; i < chain.links.Length; i++)
            {
                chain.links[i].Body.IsStatic = true;
                chain.links[i].Body.Enabled = false;
            }
        }

        /// <summary>
        /// Makes a chain collide with almost everything, but with a few exceptions
        /// (such as the background)
        /// </summary>
        /// <param name="chain">The chain.</param>
        private void MakeChainCollideWithNothing(Chain chain)
        {
            // Ignore collision with moving blocks
            if (ballRight != null)
                chain.IgnoreCollision(ballRight.body);
            // Both null checks are needed. In mirrored mode ballLeft and ballRight are never
            // created, yet the three chandelier chains still call this method.
            if (ballLeft != null)
                chain.IgnoreCollision(ballLeft.body);
            // The chain ignores every circle body and every mirrored special platform. In standard
            // mode the second list is empty, so the second loop does nothing.
            for (int i = 0; i < circle.Count; i++)
                chain.IgnoreCollision(circle[i].body);
            for (int i = 0; i < mirroredSpecialPlatforms.Count; i++)
                chain.IgnoreCollision(mirroredSpecialPlatforms[i].body);
        }

        /// <summary>
        /// Adds in static platforms.
        /// </summary>
        public override void AddStaticPlatforms()
        {
            // circle is created here, before any body is added to it. The background platform
            // added next always becomes circle[0].
            base.AddStaticPlatforms();

            // Set up circle list
            circle = new List<PhysicalBody>();

            // Add in physical bodies
            PhysicalBodies.Add(
                new Platform(this, 0.26f, new Vector2(-1, 2), 
                0, ObjectStatic.GetVertices(ImageType.W4L6GlobalBackground), 
                true, false));
            ((Platform)PhysicalBodies[PhysicalBodies.Count - 1]).scale = 0.71428573f;

            // The background platform is scaled by 0.71428573, the same factor given to the
            // scenery that draws this image.
            circle.Add(PhysicalBodies[PhysicalBodies.Count - 1]);

            // [2] If the special "more difficult" level, add a 2nd physical body
            if (GameWorld.EnableDarkWorlds)
            {
                // In mirrored mode a 1×1 box at (13, 466) becomes circle[1].
                PhysicalBodies.Add(
                    new Platform(this, 0.26f, new Vector2(13, 466),
                    0, BoxStatic.Get(BoxType.box1by1), true, false));
                
                circle.Add(PhysicalBodies[PhysicalBodies.Count - 1]);
            }

            // Alternate simulator
            physicsSimulator = alternatePhysicsSimulator;

            // S curve platform
            PhysicalBodies.Add(sCurve = new Platform(this, 0.152f, new Vector2(82, -68), 0,
                ObjectStatic.GetVertices(ImageType.W4L6MiddleBackground), true, false));
            // sCurve is the only body built in the alternate world here. Reset later makes it
            // ignore the player and the button, and resets its collision with ballSpecial.
            sCurve.scale = 0.71428573f;

            // Return to normal simluator
            physicsSimulator = originalPhysicsSimulator;

            // Mirrored special platforms (list for both objects, separate for normal/special)
            mirroredSpecialPlatforms = new List<PhysicalBody>();

            // [2] If the non-special level, add a 2nd physical body
            if (!GameWorld.EnableDarkWorlds)
            {
                // In standard mode a 3×3 box at (-523, -411), rotated by 0.603, becomes circle[1].
                // The same angle is used for the gravity-plane control region.
                PhysicalBodies.Add(
                    new Platform(this, 0.26f, 
                        new Vector2(-523, -411), 0.603f, 
                        BoxStatic.Get(BoxType.box3by3), true, false));
                circle.Add(PhysicalBodies[PhysicalBodies.Count - 1]);
            }                
            // [2] If the special level, add in 2 mirrored circles
            else
            {
                // Special alternate platform 1 (in time)
                PhysicalBodies.Add(
                    new Platform(this, 0.26f,
                         new Vector2(-90, -458), 0.1f,
                         BoxStatic.Get(BoxType.box1by1), true, false));
                // In mirrored mode a third 1×1 box at (-90, -458) becomes circle[2], so circle
                // holds three bodies in this mode and two in standard mode.
                circle.Add(PhysicalBodies[PhysicalBodies.Count - 1]);

                // Special alternate platform 2 (in space) [shown to be not mirrored]
                PhysicalBodies.Add(
                    new Platform(this, 0.205f,
                         new Vector2(-51, 174), 0f,
                        new Vertices(new Vector2[] { new Vector2(61.96397f, -687.1481f), 
                            new Vector2(139.964f, -687.1481f), new Vector2(152.964f, -687.1481f), 
                            new Vector2(157.964f, -687.1481f), new Vector2(160.964f, -687.1481f), 
                            new Vector2(162.964f, -687.1481f), new Vector2(164.964f, -687.1481f), 
                            new Vector2(164.964f, -356.1481f), new Vector2(164.964f, -300.1481f), 
                            new Vector2(164.964f, -278.1481f), new Vector2(164.964f, -267.1481f), 
                            new Vector2(164.964f, -260.1481f), new Vector2(164.964f, -255.1481f), 
                            new Vector2(164.964f, -251.1481f), new Vector2(164.964f, -248.1481f), 
                            new Vector2(49.96397f, -133.1481f), new Vector2(24.96397f, -108.1481f), 
                            new Vector2(14.96397f, -98.14813f), new Vector2(9.963974f, -93.14813f), 
                            new Vector2(6.963974f, -90.14813f), new Vector2(4.963974f, -88.14813f), 
                            new Vector2(4.963974f, 497.8519f), new Vector2(4.963974f, 595.8519f), 
                            new Vector2(4.963974f, 632.8519f), new Vector2(4.963974f, 651.8519f), 
                            new Vector2(4.963974f, 662.8519f), new Vector2(4.963974f, 669.8519f), 
                            new Vector2(4.963974f, 674.8519f), new Vector2(4.963974f, 678.8519f), 
                            new Vector2(4.963974f, 681.8519f), new Vector2(4.963974f, 684.8519f), 
                            new Vector2(4.963974f, 686.8519f), new Vector2(4.963974f, 688.8519f), 
                            new Vector2(4.963974f, 690.8519f), new Vector2(4.963974f, 692.8519f), 
                            new Vector2(-87.03603f, 692.8519f), new Vector2(-103.036f, 692.8519f), 
                            new Vector2(-109.036f, 692.8519f), new Vector2(-112.036f, 692.8519f), 
                            new Vector2(-114.036f, 692.8519f), new Vector2(-116.036f, 692.8519f), 
                            new Vector2(-117.036f, 295.8519f), new Vector2(-117.036f, -2.148132f), 
                            new Vector2(-117.036f, -78.14813f), new Vector2(-116.036f, -99.14813f), 
                            new Vector2(-113.036f, -121.1481f), new Vector2(-107.036f, -148.1481f), 
                            new Vector2(-99.03603f, -173.1481f), new Vector2(-90.03603f, -194.1481f), 
                            new Vector2(-77.03603f, -219.1481f), new Vector2(-59.03603f, -246.1481f), 
                            new Vector2(-37.03603f, -272.1481f), new Vector2(6.963974f, -316.1481f), 
                            new Vector2(19.96397f, -330.1481f), new Vector2(33.96397f, -350.1481f), 
                            new Vector2(45.96397f, -373.1481f), new Vector2(52.96397f, -391.1481f), 
                            new Vector2(58.96397f, -414.1481f), new Vector2(61.96397f, -436.1481f), 
                            new Vector2(61.96397f, -625.1481f), }), true, false));
                // This outline becomes mirroredSpecialPlatforms[0]. Reset and Update index it
                // directly; Update's key check reads its first fixture.
                mirroredSpecialPlatforms.Add(PhysicalBodies[PhysicalBodies.Count - 1]);

                // Special alternate platform 3 (in space) [shown to be mirrored from last special]
                PhysicalBodies.Add(
                   new Platform(this, 0.087f,
                        new Vector2(281, 452), 0f,
                        new Vertices(new Vector2[] { new Vector2(-169.7195f, -972.082f), 
                            new Vector2(-82.71948f, -972.082f), new Vector2(-67.71948f, -972.082f), 
                            new Vector2(-61.71948f, -972.082f), new Vector2(-58.71948f, -972.082f), 
                            new Vector2(-56.71948f, -972.082f), new Vector2(-54.71948f, -972.082f), 
                            new Vector2(-54.71948f, -668.082f), new Vector2(-54.71948f, -591.082f), 
                            new Vector2(-54.71948f, -577.082f), new Vector2(-58.71948f, -549.082f), 
                            new Vector2(-64.71948f, -524.082f), new Vector2(-75.71948f, -493.082f), 
                            new Vector2(-89.71948f, -464.082f), new Vector2(-104.7195f, -440.082f), 
                            new Vector2(-120.7195f, -419.082f), new Vector2(-142.7195f, -396.082f), 
                            new Vector2(-160.7195f, -380.082f), new Vector2(-186.7195f, -362.082f), 
                            new Vector2(-199.7195f, -352.082f), new Vector2(-210.7195f, -341.082f), 
                            new Vector2(-221.7195f, -327.082f), new Vector2(-229.7195f, -313.082f), 
                            new Vector2(-237.7195f, -292.082f), new Vector2(-241.7195f, -271.082f), 
                            new Vector2(-241.7195f, -246.082f), new Vector2(-237.7195f, -225.082f), 
                            new Vector2(-230.7195f, -206.082f), new Vector2(-221.7195f, -190.082f), 
                            new Vector2(-211.7195f, -177.082f), new Vector2(-200.7195f, -166.082f), 
                            new Vector2(-186.7195f, -155.082f), new Vector2(-172.7195f, -147.082f), 
                            new Vector2(-151.7195f, -139.082f), new Vector2(-129.7195f, -135.082f), 
                            new Vector2(279.2805f, -135.082f), new Vector2(348.2805f, -135.082f), 
                            new Vector2(374.2805f, -135.082f), new Vector2(387.2805f, -135.082f), 
                            new Vector2(395.2805f, -135.082f), new Vector2(400.2805f, -135.082f), 
                            new Vector2(404.2805f, -135.082f), new Vector2(407.2805f, -135.082f), 
                            new Vector2(409.2805f, -135.082f), new Vector2(411.2805f, -135.082f), 
                            new Vector2(413.2805f, -135.082f), new Vector2(415.2805f, -135.082f), 
                            new Vector2(415.2805f, 272.918f), new Vector2(415.2805f, 340.918f), 
                            new Vector2(415.2805f, 366.918f), new Vector2(415.2805f, 379.918f), 
                            new Vector2(415.2805f, 387.918f), new Vector2(415.2805f, 392.918f), 
                            new Vector2(415.2805f, 396.918f), new Vector2(415.2805f, 399.918f), 
                            new Vector2(415.2805f, 401.918f), new Vector2(415.2805f, 403.918f), 
                            new Vector2(415.2805f, 405.918f), new Vector2(415.2805f, 407.918f), 
                            new Vector2(-144.7195f, 407.918f), new Vector2(-238.7195f, 407.918f), 
                            new Vector2(-273.7195f, 407.918f), new Vector2(-291.7195f, 407.918f), 
                            new Vector2(-301.7195f, 407.918f), new Vector2(-308.7195f, 407.918f), 
                            new Vector2(-313.7195f, 407.918f), new Vector2(-317.7195f, 407.918f), 
                            new Vector2(-320.7195f, 407.918f), new Vector2(-323.7195f, 407.918f), 
                            new Vector2(-325.7195f, 407.918f), new Vector2(-327.7195f, 407.918f), 
                            new Vector2(-329.7195f, 407.918f), new Vector2(-330.7195f, 15.91803f), 
                            new Vector2(-330.7195f, -181.082f), new Vector2(-330.7195f, -255.082f), 
                            new Vector2(-330.7195f, -292.082f), new Vector2(-330.7195f, -314.082f), 
                            new Vector2(-330.7195f, -329.082f), new Vector2(-330.7195f, -339.082f), 
                            new Vector2(-330.7195f, -347.082f), new Vector2(-330.7195f, -353.082f), 
                            new Vector2(-330.7195f, -358.082f), new Vector2(-330.7195f, -362.082f), 
                            new Vector2(-330.7195f, -366.082f), new Vector2(-330.7195f, -369.082f), 
                            new Vector2(-330.7195f, -372.082f), new Vector2(-203.7195f, -500.082f), 
                            new Vector2(-183.7195f, -520.082f), new Vector2(-175.7195f, -528.082f), 
                            new Vector2(-171.7195f, -532.082f), new Vector2(-169.7195f, -534.082f), 
                            new Vector2(-169.7195f, -863.082f), }), true, false));
                // This becomes mirroredSpecialPlatforms[1]. Reset assumes exactly these two
                // entries whenever EnableDarkWorlds is on.
                mirroredSpecialPlatforms.Add(PhysicalBodies[PhysicalBodies.Count - 1]);
            }
        }

        /// <summary>
        /// Adds in additional level elements.
        /// </summary>
        public override void AddAdditionalLevelObjects()
        {
            // The base call comes first; everything after it adds this level's scenery, triggers,
            // controllers and hanging objects.
            base.AddAdditionalLevelObjects();

            // Nine foreground tiles form a three-by-three grid. Their x values are about -916.75,
            // -47.5 and 869.25 and their y values -831.5, -30.75 and 799.75, all at the shared
            // scale.
            LevelObjects.Add(new SingleImageScenery(this, 0.9f,
                ImageType.W4L6GlobalForeground1, new Vector2(869.25f, -831.5f), 0, 0.71428573f));
            LevelObjects.Add(new SingleImageScenery(this, 0.901f,
               ImageType.W4L6GlobalForeground2, new Vector2(-47.5f, -831.5f), 0, 0.71428573f));
            LevelObjects.Add(new SingleImageScenery(this, 0.902f,
               ImageType.W4L6GlobalForeground3, new Vector2(-916.75f, -831.5f), 0, 0.71428573f));
            LevelObjects.Add(new SingleImageScenery(this, 0.903f,
               ImageType.W4L6GlobalForeground4, new Vector2(-916.75f, -30.75f), 0, 0.71428573f));
            LevelObjects.Add(new SingleImageScenery(this, 0.904f,
               ImageType.W4L6GlobalForeground5, new Vector2(-51f, -30.75f), 0, 0.71428573f));
            // Tile 5b sits inside the middle tile and shares the value 0.908 with tile 9.
            LevelObjects.Add(new SingleImageScenery(this, 0.908f,
               ImageType.W4L6GlobalForeground5b, new Vector2(-38.25f, 7f), 0, 0.71428573f));
            LevelObjects.Add(new SingleImageScenery(this, 0.905f,
               ImageType.W4L6GlobalForeground6, new Vector2(864.25f, -30.75f), 0, 0.71428573f));
            LevelObjects.Add(new SingleImageScenery(this, 0.906f,
               ImageType.W4L6GlobalForeground7, new Vector2(864.25f, 799.75f), 0, 0.71428573f));
            LevelObjects.Add(new SingleImageScenery(this, 0.907f,
               ImageType.W4L6GlobalForeground8, new Vector2(-29.75f, 799.75f), 0, 0.71428573f));
            LevelObjects.Add(new SingleImageScenery(this, 0.908f,
               ImageType.W4L6GlobalForeground9, new Vector2(-889.75f, 799.75f), 0, 0.71428573f));

            // The two circle backgrounds use the values 0.25 and 0.201, which are below the
            // player's 0.275 set in Reset.
            LevelObjects.Add(new SingleImageScenery(this, 0.25f,
                ImageType.W4L6CircleBackground, 
                new Vector2(66.5f, 44.75f), 0, 
                    0.71428573f));
            LevelObjects.Add(new SingleImageScenery(this, 0.201f,
                ImageType.W4L6CircleBackground2,
                new Vector2(-57.75f, -213f), 0,
                    0.71428573f));

            // The middle foreground and backgrounds follow, each at the same 0.71428573 scale as
            // the collision shapes taken from the same art.
            LevelObjects.Add(new SingleImageScenery(this, 0.2f,
                ImageType.W4L6MiddleForeground,
                new Vector2(12.5f, 111.75f), 0,
                    0.71428573f));
            LevelObjects.Add(new SingleImageScenery(this, 0.15f,
                ImageType.W4L6MiddleBackground,
                new Vector2(-138f, -218.5f), 0,
                    0.71428573f));
            LevelObjects.Add(new SingleImageScenery(this, 0.085f,
                ImageType.W4L6MiddleBackground2,
                new Vector2(129.75f, 269.25f), 0,
                    0.71428573f));

            // This draws the W4L6GlobalBackground image, whose vertices also form the circle[0]
            // platform.
            LevelObjects.Add(new SingleImageScenery(this, 0.1f,
                ImageType.W4L6GlobalBackground,
                new Vector2(183.75f, 279.5f), 0,
                    0.71428573f));


            // The veil is given no scale argument. In mirrored mode Update sets its Transparency
            // every frame from the gravity-plane factor.
            LevelObjects.Add(veilCurtain = new SingleImageScenery(this, 0.907f,
                ImageType.W4L6Blue, 
                new Vector2(-156, -112), 0));

            // In standard mode the two column images sit next to the anchors of two static chains:
            // (-9, -238) near (-10, -247) and (382, -213) near (380, -227).
            if (!GameWorld.EnableDarkWorlds)
            {
                LevelObjects.Add(new SingleImageScenery(this,
                    0.251f, ImageType.LinkBase, 
                    new Vector2(-9, -238), -1.375f));
                LevelObjects.Add(new SingleImageScenery(this,
                    0.251f, ImageType.LinkBase, 
                    new Vector2(382, -213), -2.05f));
            }
            
            // Elevator trigger
            physicsSimulator = alternatePhysicsSimulator;
            // The ternary evaluates only the branch for the current mode. In standard mode
            // mirroredGoalB is null, but it is never touched, because only goal.GoalLocks[0] is
            // read.
            LevelObjects.Add(new Button(this, 
                0.151f, new LevelActionDelegates.ILevelActionDelegate[]
                    { 
                    // Lock one or both goals
                    GameWorld.EnableDarkWorlds ? 
                    new GoalLockingDelegate(new GoalLockAnimation[] { goal.GoalLocks[1], mirroredGoalB.GoalLocks[0] }) : 
                    new GoalLockingDelegate(goal.GoalLocks[0]) 
                    }, 
                new Vector2(-430, -235), 0f, 
                ImageType.ButtonFront, ImageType.ButtonBack, ImageType.ButtonMiddle, 0.75f));
            // The button is fetched as the last LevelObjects entry, so nothing may be added
            // between the Add above and this line.
            this.button = (Button)LevelObjects[LevelObjects.Count - 1];
            // The button keeps physicsSimulator pointing at the alternate world until the restore
            // below, like ballSpecial and sCurve.
            button.ButtonUpForceDelta = 27000;
            button.drawOffset = Vector2.Zero;

            // Return to normal simluator
            physicsSimulator = originalPhysicsSimulator;

            // Combine circle and platform list
            List<PhysicalBody> p0 = new List<PhysicalBody>();
            // p0 receives every circle body followed by every mirrored special platform. p1 is
            // created alongside it and passed to several regions below.
            List<PhysicalBody> p1 = new List<PhysicalBody>();
            for (int i = 0; i < circle.Count; i++)
                p0.Add(circle[i]);
            for (int i = 0; i < mirroredSpecialPlatforms.Count; i++)
                p0.Add(mirroredSpecialPlatforms[i]);

            // Triggers (escherian)
            LevelObjects.Add(new EscherianTriggerRegion(this, BoxStatic.Get(BoxType.box1by1),
                new Vector2(-252.69f, -272.11f), 
                circle, mirroredSpecialPlatforms, 0.08f, true));
            // The regions pass the float values 0.08, 0.275, 0.21 and 0.098. 0.275 equals the
            // player LayerDepth set in Reset, and 0.21 and 0.098 equal the depths assigned by the
            // warps in Update.
            LevelObjects.Add(new EscherianTriggerRegion(this, BoxStatic.Get(BoxType.box1by1),
                new Vector2(-311.9559f, -93.43031f), 
                circle, p1, 0.08f, true, true));
            // This third shared region uses p0, so it covers both the circle bodies and the
            // mirrored platforms.
            LevelObjects.Add(new EscherianTriggerRegion(this, BoxStatic.Get(BoxType.box1by1),
                new Vector2(-74.2244f, -311.5919f), 
                p0, p1, 0.275f, true));
            LevelObjects.Add(new EscherianTriggerRegion(this, BoxStatic.Get(BoxType.box1by1),
                new Vector2(-311.0617f, 85.90032f), 
                circle, p1, 0.275f, true, true));
            // Five more regions exist only in mirrored mode, which makes nine in that mode against
            // four in standard mode.
            if (GameWorld.EnableDarkWorlds)
            {
                // Trigger 1D, 2D, 3D [IN PARTS] (escherian)
                LevelObjects.Add(new EscherianTriggerRegion(this, BoxStatic.Get(BoxType.box1by1),
                    new Vector2(-73, -133), 
                    p0, p1, 0.275f, true));
                LevelObjects.Add(new EscherianTriggerRegion(this, BoxStatic.Get(BoxType.box1by1),
                    new Vector2(-150, 46), 
                    mirroredSpecialPlatforms, circle, 0.21f, true));
                LevelObjects.Add(new EscherianTriggerRegion(this, BoxStatic.Get(BoxType.box1by1),
                    new Vector2(329, -235),
                    p0, p1, 0.275f, true));
                LevelObjects.Add(new EscherianTriggerRegion(this, BoxStatic.Get(BoxType.box1by1),
                    new Vector2(215, -55), 
                    mirroredSpecialPlatforms, circle, 0.098f, true));
                LevelObjects.Add(new EscherianTriggerRegion(this, BoxStatic.Get(BoxType.box1by1),
                    new Vector2(393.775f, -56.59f), 
                    circle, mirroredSpecialPlatforms, 0.275f, true));
            }

            // Trigger (shadow ignore)
            LevelObjects.Add(new ShadowIgnoreTriggerRegion(this, BoxStatic.Get(BoxType.box1by1), 
                new Vector2(-293.4186f, -157.0348f),
                    new ShadowIgnoreRegion(this, BoxStatic.Get(BoxType.box1by1), 
                        new Vector2(-293.4186f, -157.0348f))));

            // Gravity plane controller
            LevelObjects.Add(
                    gravityPlaneController = new GravityPlaneController(this, new Vector2(0, 1),
                        GravityPlane.PlaneA, new DynamicBody[] { ballSpecial })
                    );
            // In mirrored mode the effect is not left to update itself: UpdateMirroredVariables
            // fades effect.Factor toward veilTransparencyTarget, and Update derives the veil's and
            // ballSpecial's transparency from that factor.
            if (GameWorld.EnableDarkWorlds)
                gravityPlaneController.DoNotUpdateEffect = true;

            // Gravity plane control
            Vertices temp = new Vertices(new Vector2[] {
                BoxStatic.FromGridPosition(-1f, -0.3f),
                BoxStatic.FromGridPosition(1f, -0.3f),
                BoxStatic.FromGridPosition(1f, 0.3f),
                BoxStatic.FromGridPosition(-1f, 0.3f)});
            // The rectangle spans grid positions -1 to 1 by -0.3 to 0.3 and is turned by 0.603,
            // the angle of the standard-mode circle[1] box.
            temp.Rotate(.603f);

            // The region is placed at (-187, -147) with the rotated rectangle as its shape.
            LevelObjects.Add(new GravityPlaneControlRegion(this, temp, new Vector2(-187, -147)));

            // Raindrop manager for mirrored mode
            LevelObjects.Add(new RaindropManager(this, 0.05f,
                GravityPlane.PlaneA, 1f, true, null));

            // The slow-down region sits at (-429, -275), 40 units from the button's position at
            // (-430, -235).
            LevelObjects.Add(new NonPlayerSlowDownRegion(this, BoxStatic.Get(BoxType.box1by1), 
                new Vector2(-429, -275), 20,
                new Vector2(0, 1), 7));

            // Both variables are reused for each of the three lanterns, so each Add must be
            // followed by its own chain and collision setup before the next assignment.
            Chandelier chandelier;
            Chain chain;

            // Wind chandellier
            DynamicBodies.Add(chandelier = new Chandelier(this, 0.95f,
                GravityPlane.Normal, new Vector2(506, -136), 0f, ImageType.HangingLantern));
            LevelObjects.Add(chain = new Chain(this,
                chandelier, new Vector2(506, 87))
                { ForceDrawOffset = true });
            LevelObjects.Add(new SingleImageScenery(this,
                0.94f, ImageType.LinkBase2, 
                new Vector2(506, 79), 0));
            // The chain ignores the circle bodies and mirrored platforms. In mirrored mode the
            // ball checks inside are skipped because both balls are null.
            MakeChainCollideWithNothing(chain);

            // The second and third lanterns are on GravityPlane.PlaneA rather than Normal. Their
            // depth values 0.95001 and 0.95002 differ only slightly from the first.
            DynamicBodies.Add(chandelier = new Chandelier(this, 0.95001f,
                GravityPlane.PlaneA, new Vector2(383, -478), 0f, ImageType.HangingLantern));
            LevelObjects.Add(chain = new Chain(this,
                chandelier, new Vector2(160, -478))
                { ForceDrawOffset = true });
            LevelObjects.Add(new SingleImageScenery(this,
                0.94f, ImageType.LinkBase2, 
                new Vector2(168, -478), 0));
            // The second lantern's chain gets the same collision setup as the first.
            MakeChainCollideWithNothing(chain);

            DynamicBodies.Add(chandelier = new Chandelier(this, 0.95002f,
                GravityPlane.PlaneA, new Vector2(-103, 292), 0f, ImageType.HangingLantern));
            LevelObjects.Add(chain = new Chain(this,
                chandelier, new Vector2(-326, 292))
                { ForceDrawOffset = true });
            LevelObjects.Add(new SingleImageScenery(this,
                0.94f, ImageType.LinkBase2, 
                new Vector2(-318, 292), 0));
            // The third lantern's chain gets the same collision setup as the others.
            MakeChainCollideWithNothing(chain);

            // The key exists only in mirrored mode and is constructed with goal, the main door.
            if (GameWorld.EnableDarkWorlds)
            {
                // Key in level 3
                DynamicBodies.Add(mirroredKey = new Key(
                    this, 0.7f, goal,
                    new Vector2(264, 193), 0f, GravityPlane.Normal, false, false, true));
                // The key is drawn 30 units down, and its chain, created next, is forced to a
                // 35-unit draw offset.
                mirroredKey.drawOffset = new Vector2(0, 30);

                // The chain anchors the key at (74, 343). Reset later makes it ignore the player
                // and both mirrored platforms.
                LevelObjects.Add(mirroredChain = new Chain(this, mirroredKey, new Vector2(74, 343), 
                    0.075f) 
                { ForceDrawOffset = true, ForcedDrawOffset = new Vector2(0, 35) });

                // linkBase is created only in mirrored mode. Update reads it only inside the
                // EnableDarkWorlds branch, copying the key's transparency override onto it.
                LevelObjects.Add(linkBase = new SingleImageScenery(this, 0.68f,
                    ImageType.LinkBase, new Vector2(81, 372), -0.1f));
            }
        }

        /// <summary>
        /// Sets the player spawn point.
        /// This is seperate from the regularly dissected AddObjects method so
        /// that locks can be properly rejected during Reset(), in case of a 
        /// previously mirrored iteration of this level.
        /// </summary>
        public override void SetPlayerSpawnPoint()
        {
            // The base call runs before the start position and rotation below are assigned.
            base.SetPlayerSpawnPoint();

            // The spawn sits near (24.82, 293.81), the point where both camera tours end before
            // returning to (40, 0).
            PlayerStartPosition = new Vector2(24.7781f, 308.5323f);
            PlayerStartRotation = 0;
        }

        /// <summary>
        /// Performs a regular reset, resetting everything back to its initial configuration
        /// </summary>
        public override void Reset()
        {
            // Stop the shadow thread (performance)
            ShadowDisplay.StopThread();

            // base.Reset runs before the collision setup below, and all of it runs while the
            // shadow thread is stopped.
            base.Reset();

            // The player's depth is restored to 0.275, which undoes the 0.21 or 0.098 the warps in
            // Update may have set.
            GameWorld.player.LayerDepth = 0.275f;

            // Ignore collision
            button.IgnoreCollisionWith(sCurve.body);
            // The player always passes through sCurve, and the button ignores it too.
            sCurve.IgnoreCollisionWith(GameWorld.player.body);
            // Necessary to avoid a(n almost) soft lock, wake up player in rare case that ball is touching
            // platform on start up
            sCurve.ResetCollisionWith(ballSpecial.body);
            // Each circle body has its player collision reset and ignores ballSpecial. The loop
            // covers two bodies in standard mode and three in mirrored mode.
            for (int i = 0; i < circle.Count; i++)
            {
                circle[i].ResetCollisionWith(GameWorld.player.body);
                circle[i].IgnoreCollisionWith(ballSpecial.body);
            }
            // Only standard mode has ballLeft and ballRight, so their setup is kept in this
            // branch.
            if (!GameWorld.EnableDarkWorlds)
            {
                ballRight.IgnoreCollisionWith(GameWorld.player.body);
                ballLeft.IgnoreCollisionWith(GameWorld.player.body);

                for (int i = 0; i < circle.Count; i++)
                    circle[i].IgnoreCollisionWith(ballRight.body);
            }
            else
            {
                // Both mirrored platforms ignore the player and ballSpecial. The two indices match
                // the exactly two entries AddStaticPlatforms adds in this mode.
                mirroredSpecialPlatforms[0].IgnoreCollisionWith(GameWorld.player.body);
                mirroredSpecialPlatforms[1].IgnoreCollisionWith(GameWorld.player.body);
                ballSpecial.IgnoreCollisionWith(mirroredSpecialPlatforms[0].body);
                ballSpecial.IgnoreCollisionWith(mirroredSpecialPlatforms[1].body);

                // Reset mirrored dimension values
                previousStates.Clear();
                // With isResetting true, UpdateTransparencyValue jumps to its targets.
                // Configuration 0 is therefore shown at full effect at once instead of fading in.
                // The flag is cleared straight after, so later fades are gradual again.
                isResetting = true;
                SetMirroredConfiguration(0);
                UpdateMirroredVariables();
                isResetting = false;

                // The key starts tied to entry 6 of EscherianTriggerRegion.AllRegions. The index
                // is fixed, so which region it picks depends on how that static list is filled.
                mirroredKey.ContainingETR = EscherianTriggerRegion.AllRegions[6];
                // The key and its chain ignore the player, sCurve and each mirrored platform. As a
                // result, the player can overlap the key and the mirrored platforms do not hold
                // it.
                mirroredKey.IgnoreCollisionWith(GameWorld.player.body);
                mirroredKey.IgnoreCollisionWith(sCurve.body);
                mirroredChain.IgnoreCollision(GameWorld.player.body);
                foreach (PhysicalBody p in mirroredSpecialPlatforms)
                {
                    mirroredKey.IgnoreCollisionWith(p.body);
                    mirroredChain.IgnoreCollision(p.body);
                }
            }
            // Re-Start the shadow thread (performance)
            ShadowDisplay.ResumeThread();
        }

        /// <summary>
        /// Update the level
        /// </summary>
        public override void Update()
        {
            // Backtrack management
            if (GameWorld.EnableDarkWorlds)
            {
                // Execute changes to the mirrored configuration at the right time
                if (TimeBacktracker.JustGotDone())
                    SetMirroredConfiguration(MirroredModeConfiguration);

                // If there is not a current backtrack active
                if (!TimeBacktracker.IsActive())
                {
                    // Door checks and fades run only outside an active backtrack. When a backtrack
                    // ends, JustGotDone reapplies the flags and targets for whatever
                    // MirroredModeConfiguration then holds.
                    UpdateMirroredConfigurationAndDoors();
                    UpdateMirroredVariables();
                }

                // Update previous states list and time backtracker
                if (TimeBacktracker.IsActive())
                {
                    // While backtracking, PopAndSet is called once per frame. Otherwise Push is
                    // called once per frame, after that frame's configuration change and fade.
                    previousStates.PopAndSet();
                }
                else
                {
                    previousStates.Push();
                }
                // The key's shadow is synced every mirrored frame, whether or not a backtrack is
                // active.
                mirroredKey.shadow.TemporarilyDrawSync();
            }

           // Backtracking and configuration work happen before base.Update. The warps, the veil
           // and ballSpecial lerps (0.3 to 1 and 0.3333 to 1 by the effect factor; a factor of 0.5
           // gives 0.65 and about 0.667), the linkBase copy and the key check run after it.
           base.Update(); 

           if (GameWorld.EnableDarkWorlds)
           {
               // Mirrored mode extra

               // Elevator
               if (GameWorld.player.body.Position.X > 400f &&
                   GameWorld.player.body.Position.Y > 230f)
               {
                   // This warp triggers past X 400 and Y 230 and uses MirroredWarpAxisOffset (504,
                   // 0). For example, (420, 240) plus the offset gives (924, 240); swapping gives
                   // (240, 924); subtracting (504, 530) gives (-264, 394).
                   GameWorld.player.LayerDepth = 0.21f;
                   GameWorld.player.body.Inverted =
                       !GameWorld.player.body.Inverted;
                   GameWorld.player.body.Position += MirroredWarpAxisOffset;
                   GameWorld.player.body.Position =
                       new Vector2(GameWorld.player.body.Position.Y,
                           GameWorld.player.body.Position.X);
                   GameWorld.player.body.Position -=
                       MirroredWarpAxisOffset + new Vector2(0f, 504 + 26);

                   // Gravity entry 0 turns by (x, y) → (-y, x) and entry 5 by (x, y) → (y, -x), so
                   // (0, 1) becomes (-1, 0) and (1, 0) respectively. The other warp applies the
                   // inverse of each.
                   physicsSimulator.Gravity[0] = new Vector2(
                       -physicsSimulator.Gravity[0].Y,
                       physicsSimulator.Gravity[0].X);
                   physicsSimulator.Gravity[5] = new Vector2(
                       physicsSimulator.Gravity[5].Y,
                       -physicsSimulator.Gravity[5].X);

                   // Rotation drops by a quarter turn. Velocity and force map (x, y) → (y, -x),
                   // the same -π/2 turn, so motion keeps its direction relative to the turned
                   // body.
                   GameWorld.player.body.Rotation -= (float)(Math.PI / 2f);
                   GameWorld.player.body.LinearVelocity = new Vector2(
                       GameWorld.player.body.LinearVelocity.Y,
                       -GameWorld.player.body.LinearVelocity.X);
                   GameWorld.player.body.Force = new Vector2(
                       GameWorld.player.body.Force.Y,
                       -GameWorld.player.body.Force.X);
               }
               else if (GameWorld.player.body.Position.Y > 360f + 20 ||
                   (GameWorld.player.body.Position.X < -296f &&
                   GameWorld.player.body.Position.Y > 292))
               {
                   // This warp triggers below Y 380, or left of X -296 and below Y 292. For
                   // example, at (-300, 300) the delta is 40; adding (504, 530) gives (204, 830);
                   // swapping gives (830, 204); subtracting (464, 0) gives (366, 204).
                   GameWorld.player.LayerDepth = 0.098f;
                   GameWorld.player.body.Inverted =
                       !GameWorld.player.body.Inverted;
                   float deltaToStandardXYPosition = 
                       340 - GameWorld.player.body.Position.Y;
                   GameWorld.player.body.Position +=
                       MirroredWarpAxisOffset + new Vector2(0f, 504 + 26);
                   GameWorld.player.body.Position =
                       new Vector2(GameWorld.player.body.Position.Y,
                           GameWorld.player.body.Position.X);
                   GameWorld.player.body.Position -=
                       MirroredWarpAxisOffset - 
                       new Vector2(deltaToStandardXYPosition, 0f);

                   // Both gravity entries, the rotation, the velocity and the force are turned
                   // back by exactly the opposite quarter turns of the first warp, so one pass
                   // through each warp restores them.
                   physicsSimulator.Gravity[0] = new Vector2(
                       physicsSimulator.Gravity[0].Y, -physicsSimulator.Gravity[0].X);
                   physicsSimulator.Gravity[5] = new Vector2(
                       -physicsSimulator.Gravity[5].Y, physicsSimulator.Gravity[5].X);

                   GameWorld.player.body.Rotation += (float)(Math.PI / 2f);
                   GameWorld.player.body.LinearVelocity = new Vector2(
                       -GameWorld.player.body.LinearVelocity.Y,
                       GameWorld.player.body.LinearVelocity.X);
                   GameWorld.player.body.Force = new Vector2(
                       -GameWorld.player.body.Force.Y,
                       GameWorld.player.body.Force.X);
               }

               // Gravity plane control update
               veilCurtain.Transparency = MathHelper.Lerp(
                   FadedOutTransparency, 1f, gravityPlaneController.effect.Factor);

               // Link base
               linkBase.Transparency = mirroredKey.ExternalTransparencyOverride;

               // Death ball for special level
               ballSpecial.Transparency = MathHelper.Lerp(
                   0.3333f, 1f, gravityPlaneController.effect.Factor);

               // Check if mirrored blocks are no longer activated
               if (MirroredModeConfiguration == 1)
                   mirroredKey.CanBePickedUp =
                       GameWorld.player.body.FixtureList[0].
                           CollisionFilter.IsFixtureIgnored(
                           mirroredSpecialPlatforms[0].body.FixtureList[0]);
           }
        }

        /// <summary>
        /// Fades all mirrored objects towards their target transparencies.
        /// </summary>
        public void UpdateMirroredVariables()
        {
            // The gravity effect factor is faded like a transparency. In mirrored mode the
            // controller does not update it, and Update derives the veil and ballSpecial
            // transparency from it.
            UpdateTransparencyValue(ref gravityPlaneController.effect.Factor, ref veilTransparencyTarget);
            // The key's override and its chain share one target, so they fade together.
            UpdateTransparencyValue(ref mirroredKey.ExternalTransparencyOverride, ref mirroredKeyTransparencyTarget);
            UpdateTransparencyValue(ref mirroredChain.Transparency, ref mirroredKeyTransparencyTarget);
            // Each door fades toward its own target, which SetMirroredConfiguration sets to 1 or
            // 0.3.
            UpdateTransparencyValue(ref goal.Transparency, ref goalTransparencyTarget);
            UpdateTransparencyValue(ref mirroredGoalA.Transparency, ref mirroredGoalATransparencyTarget);
            UpdateTransparencyValue(ref mirroredGoalB.Transparency, ref mirroredGoalBTransparencyTarget);
        }
        
        /// <summary>
        /// Updates the transparency value of a fade object.
        /// </summary>
        /// <param name="transparency">The transparency.</param>
        /// <param name="target">The target (<paramref name="transparency"/> will slowly become this value).</param>
        private void UpdateTransparencyValue(ref float transparency, ref float target)
        {
            // Directly set the interpolater to where it should be
            if (isResetting)
                transparency = target;
            // Else, use the standard Lerp
            else
            {                
                // Each normal call moves the value 5% of the way to the target. For example, 0.3
                // toward 1 gives 0.335, then about 0.368. This is frame-based, so the fade speed
                // follows the update rate.
                transparency = 0.95f * transparency + 0.05f * target;
                // Values past 0.9999 snap to 1 and values under 0.0001 snap to 0. With the veil
                // target of 0.0001, a value above it stays above 0.0001, so that fade never snaps
                // to 0.
                if (transparency > 0.9999f)
                    transparency = 1;
                else if (transparency < 0.0001f)
                    transparency = 0;
            }
        }

        /// <summary>
        /// Sets the mirrored configuration based on which mirrored door was passed through.
        /// </summary>
        /// <param name="newConfiguration">The new configuration.</param>
        void SetMirroredConfiguration(int newConfiguration)
        {
            // Every flag and target is first set to the faded, locked state. Each branch then
            // enables only its own doors and objects, so a switch never leaves an earlier
            // configuration's door open.
            gravityPlaneController.IsOn = false;
            mirroredKey.CanBePickedUp = false;

            // The key's faded target is 0.3 × 1.75 = 0.525, brighter than the 0.3 given to the
            // faded doors.
            mirroredKeyTransparencyTarget = FadedOutTransparency * 1.75f;
            goalTransparencyTarget = FadedOutTransparency;
            veilTransparencyTarget = 0.0001f;
            mirroredGoalATransparencyTarget = FadedOutTransparency;
            mirroredGoalBTransparencyTarget = FadedOutTransparency;

            goal.CanDoorBeOpened = false;
            mirroredGoalA.CanDoorBeOpened = false;
            mirroredGoalB.CanDoorBeOpened = false;

            // Top area (mirrored mode)
            if (newConfiguration == 0)
            {
                // Configuration 0, the state Reset applies, shows and unlocks only mirroredGoalA.
                mirroredGoalATransparencyTarget = 1;
                mirroredGoalA.CanDoorBeOpened = true;
            }
            // Middle area (mirrored mode)
            else if (newConfiguration == 1)
            {
                // Configuration 1 shows mirroredGoalA, the main goal and the key. Update may still
                // clear CanBePickedUp on each frame afterwards, based on the player's collision
                // with the first mirrored platform.
                mirroredGoalATransparencyTarget = 1;
                mirroredGoalA.CanDoorBeOpened = true;
                goalTransparencyTarget = 1;
                goal.CanDoorBeOpened = true;
                mirroredKeyTransparencyTarget = 1;
                mirroredKey.CanBePickedUp = true;
            }
            // Bottom area (mirrored mode)
            else
            {
                // Every value other than 0 or 1 lands here, not just 2. It shows mirroredGoalB,
                // raises the veil target to 1 and turns the gravity plane on.
                mirroredGoalBTransparencyTarget = 1;
                mirroredGoalB.CanDoorBeOpened = true;
                veilTransparencyTarget = 1;
                gravityPlaneController.IsOn = true;
            }

            // The number is stored last, after all flags match it. The backtrack manager receives
            // this level instance and may read the public field.
            MirroredModeConfiguration = newConfiguration;
        }

        /// <summary>
        /// Updates the mirrored configuration and doors (used for standard time traveling mode).
        /// </summary>
        private void UpdateMirroredConfigurationAndDoors()
        {
            // Opening mirroredGoalA from configuration 0 or 1 leads to 2, and opening
            // mirroredGoalB from 2 leads to 1. Configuration 0 is reached only through Reset.
            if (MirroredModeConfiguration <= 1 &&
               mirroredGoalA.HasBeenOpened)
            {
                // Clearing HasBeenOpened makes one opening cause exactly one switch. Otherwise the
                // same door would trigger again on the next frame.
                mirroredGoalA.HasBeenOpened = false;
                SetMirroredConfiguration(2);
            }
            else
            {
                // This check sits in the else branch, so at most one switch happens per call. A
                // change to 2 through mirroredGoalA is not followed by a mirroredGoalB check in
                // the same frame.
                if (MirroredModeConfiguration == 2 &&
                    mirroredGoalB.HasBeenOpened)
                {
                    mirroredGoalB.HasBeenOpened = false;
                    SetMirroredConfiguration(1);
                }
            }
        }

        // Holds the currently used mirrorion axis offset
        static readonly Vector2 MirroredWarpAxisOffset = new Vector2(504, 0);
    }
}
