/*
 * Builds and runs a hub level that wraps around horizontally. It holds static terrain, doors to
 * four worlds, object groups unlocked by progress, an opening apple-fall cutscene and a distant
 * bridge finale area that the player reaches by teleport. The constructor lays out the content and
 * then calls Reset, which rebuilds static flags, doors, camera and cutscene state from saved
 * progress. Update then gates each object list on completed worlds and on whether the player is on
 * the bridge (X above 50000), and it wraps the player, camera, apples and leaves across fixed warp
 * offsets. Each Update ends by pushing a snapshot for time backtracking, or popping one while
 * backtracking is active. Draw reads flags that Update sets and draws the same gated lists.
 */
#region using
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TheBridge.Audio;
using TheBridge.Audio.Enums;
using TheBridge.Cameras;
using TheBridge.GameElements;
using TheBridge.Input;
using TheBridge.Input.Enums;
using TheBridge.Levels.Enums;
using TheBridge.LevelObjects;
using TheBridge.LevelObjects.Gravity;
using TheBridge.LevelObjects.Mechanics;
using TheBridge.LevelObjects.Mechanics.Enums;
using TheBridge.LevelObjects.PhysicalObjects;
using TheBridge.LevelObjects.Platforms.Standard;
using TheBridge.LevelObjects.SceneryObjects;
using TheBridge.Mathematics;
using TheBridge.Mathematics.AreaRegions;
using TheBridge.Rendering;
using TheBridge.Screens;
using TheBridge.Storage;
using TheBridge.WispManagement;
using TheBridge.Clock;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Common;
using FarseerPhysics.Collision.Shapes;
#endregion

namespace TheBridge.Levels.Hub
{
    class HubWorld : Level
    {

        #region Fields
        /// <summary>
        /// Limits used by TryRotateGravity while rotation is capped. Both sit 0.0982 either side of
        /// 4.7124, the same three-half-turn angle (4.712389) that TryMaintainPlayerPosition adds to
        /// the body rotation to get the gravity direction. Trigger input stops rotating at these
        /// limits, and gravity is snapped back only beyond 4.5642 and 4.8606, which are 0.05
        /// further out.
        /// </summary>
        public const float MinCappedGravityRotation = 4.6142f;
        public const float MaxCappedGravityRotation = 4.8106f;

        /// <summary>
        /// Set to true by the constructor and cleared by the first Update, so it is true only while
        /// the hub is still being built.
        /// </summary>
        public static bool IsHubBeingCreated = false;
        /// <summary>
        /// Kept in its own field so Update can enable it only after the basement content has
        /// loaded; it stays null in trial mode because it is created only outside trial mode.
        /// </summary>
        private TheBridge.LevelObjects.Gravity.GravityInverterRegion topGravityInverter;
        #region Portal Stuff
        /// <summary>
        /// Added to the player position when X falls below -5667 while enableFakeTree is set: X
        /// -5670 becomes -2230 and Y grows by 102. The fake tree and some scenery sit at the real
        /// positions minus this offset, so the view matches across the seam.
        /// </summary>
        public static Vector2 Warp1Offset = new Vector2(3440f, 102f); // Right to left warp
        /// <summary>
        /// Added when X passes 2337 (for example 2340 becomes -5486) and subtracted when X falls
        /// below -5722 (for example -5725 becomes 2101). Several platforms are duplicated one
        /// offset away so that the ground continues past each threshold.
        /// </summary>
        public static Vector2 Warp2Offset = new Vector2(-7826f, -156f); //Left to right warp
        /// <summary>
        /// Carries the player from the basement (Y above 1151 and X above 1350) to the bridge area:
        /// (1400, 1200) becomes about (56862, -238), well past the 50000 bridge threshold. It is
        /// subtracted again once the player is on the bridge with X below 56680.
        /// </summary>
        public static Vector2 Warp3Offset = new Vector2(55461.95f, -1438.0052f);
        #endregion
        #region World Portals

        /// <summary>
        /// The four world doors are created in AddGoal. The first three go into LevelObjects, and
        /// World4Door goes into afterWorld3objects, so it only updates and draws once world 3 is
        /// completed.
        /// </summary>
        public Goal World1Door;
        public Goal World2Door;
        public Goal World3Door;
        public Goal World4Door;

        /// <summary>
        /// Stays false until the first Draw. That first Draw renders both the bridge and the hub,
        /// whatever the player's position.
        /// </summary>
        private bool hasDrawn;
        /// <summary>
        /// True while returning from the finale. Reset fades the hypercube in, Draw lays a black
        /// overlay that fades out, and Update clears the flag 120000000 clock units after
        /// lastTreeNotLoadedGCTime.
        /// </summary>
        public bool ProcessingFromFinishingFinale = false;

        /// <summary>
        /// The cutscene animation. It is null when no apple fall is playing, and its frame index is
        /// held at 22 once it gets there.
        /// </summary>
        public static Animation AppleFall;
        /// <summary>
        /// A handshake between Draw and Update: Draw sets this once it has shown frame 22, and only
        /// after that does Update replace the animation with the physical apple.
        /// </summary>
        private bool appleDrawResolved = false;
        /// <summary>
        /// A physical apple that is hidden during the cutscene and moved every frame to match the
        /// animation frame. Once released it is updated, drawn and warped like the tree's apples.
        /// </summary>
        public Apple fallingApple;
        /// <summary>
        /// The time of the last vertical flip in TryMaintainPlayerPosition. It makes flips at least
        /// 10000000 clock units apart.
        /// </summary>
        private long lastVerticalFlipTime = 0L;

        /// <summary>
        /// Created in the constructor before Reset runs, because Reset reads hasEnded and calls
        /// theBridge.Reset.
        /// </summary>
        public Finale theBridge;
        /// <summary>
        /// Snapshot stack. Update pushes a snapshot every frame, pops one while time backtracking
        /// runs, and Reset clears it.
        /// </summary>
        private HubBacktrackStateManager previousHubStates;

        /// <summary>
        /// Nothing in this class adds to this list. Reset resets it every time, and Update and Draw
        /// only touch it after world 1 is completed and, for Update, while the player is off the
        /// bridge.
        /// </summary>
        public List<LevelObject> afterWorld1objects;
        /// <summary>
        /// Holds the basement block and its shadow, the World 4 door, the gravity inverters, the
        /// trigger regions and the gravity plane controller. All of them run only after world 3 is
        /// completed.
        /// </summary>
        public List<LevelObject> afterWorld3objects;
        public List<LevelObject> afterWorld4objects;

        /// <summary>
        /// Updated and drawn only after the game has been won. Draw also requires enableFakeTree
        /// before it draws endConfig2Objects, because they sit on the far side of the Warp1 seam.
        /// </summary>
        public List<LevelObject> endObjects;
        public List<LevelObject> endConfig2Objects;

        /// <summary>
        /// The player position from the previous Update. During backtracking it is compared with
        /// the current position to detect a Warp1 jump being undone.
        /// </summary>
        private Vector2 previousPlayerPosition;
        /// <summary>
        /// While false, Update clears Controller.HasMadeInput, so no input counts during the first
        /// frame after a build or Reset.
        /// </summary>
        private bool hasFinishedFirstUpdate;
        /// <summary>
        /// The vertical shift applied to the hub background. It is zero off the bridge, follows the
        /// camera height on the bridge, and decays once the bridge sequence has woken up.
        /// </summary>
        private Vector2 backgroundDrawOffset;
        #endregion
        public HubHouse HubHouse;
        private AppleTree appleTree;
        private DarkLevelsUnlocker hypercube;
        /// <summary>
        /// While true, the tree copy left of the Warp1 seam is drawn, and leaving the left edge
        /// uses the Warp1 jump instead of the Warp2 one. A Warp2 jump from the right edge clears
        /// it, and it is set again once X lies between -5445 and 2082.
        /// </summary>
        public bool enableFakeTree = false;
        private SingleImageScenery fakeTreeBottom;
        private SingleImageScenery fakeTreeTop;
        private SingleImageScenery fakeTreeCover;
        /// <summary>
        /// Shifts every tree-related position: the tree, its collision area, the fake tree and the
        /// cube pedestals. The constructor assigns the same value again.
        /// </summary>
        private Vector2 treeOffset = new Vector2(43f, -17f);
        private TheBridge.WispManagement.Wisp wisp;
        /// <summary>
        /// Refreshed by Update on every frame in which the player sleeps while the tree content is
        /// not loaded. The finale fade in Update and Draw is timed from this value.
        /// </summary>
        private long lastTreeNotLoadedGCTime = 0L;
        /// <summary>
        /// Counts Warp1 jumps made in a row. Any other warp, or X above -1879, sets it back to
        /// zero, and the wisp is switched on only when it is exactly 12.
        /// </summary>
        private int numerOfWarpsToTheLeft = 0;
        /// <summary>
        /// Seven overlapping sprites of one image at one position, with frames 0 to 6. Each frame's
        /// visibility follows one entry of WispManager's transparency array.
        /// </summary>
        private TheBridge.LevelObjects.SceneryObjects.SingleImageScenery[] secretPortraitPieces;
        /// <summary>
        /// Applied to the house and to the first three doors, which moves them 10 units up.
        /// </summary>
        private static readonly Vector2 houseOffset = new Vector2(0f, -10f);
        public static Vector2 AppleFallPosition = new Vector2(-2914.226f, 405.3266f);
        private TheBridge.LevelObjects.Gravity.GravityPlaneController gpController;
        private TheBridge.LevelObjects.Platforms.Standard.Block block;
        private TheBridge.LevelObjects.Gravity.Vortex field;
        /// <summary>
        /// A static looping instance shared across hub instances. MaintainMusicVolume starts a new
        /// one whenever it is null or disposed.
        /// </summary>
        public static SoundEffectInstance finaleMusic;
        public static bool HasShownTopDoorOpening = false;
        /// <summary>
        /// Entry i stands for world i + 1. ResetStatics rebuilds every entry from completion
        /// records.
        /// </summary>
        public static bool[] HasShownWorldPictureFadeIn = new bool[4];
        /// <summary>
        /// Checked by Reset before starting the apple-fall cutscene. ResetStatics clears it, and
        /// ResetStatics runs earlier in every Reset.
        /// </summary>
        private static bool HasWokenUp = false;
        private static bool HasPlayedAppleNoise = false;
        #endregion

        #region Constructor
        public HubWorld(LevelTitle levelTitle) : base(levelTitle, new Vector2(0, 1))
        {
            // The shadow thread is paused for the whole build and resumed as the last step.
            ShadowDisplay.StopThread();

            LevelManager.MakeSureSaveIsFresh();
            // The camera may still be null here; ConfigureCameraPosition creates it, and
            // HubContentManager.Initiallize below receives it.
            ConfigureCameraPosition();
            this.hasFinishedFirstUpdate = false;
            this.backgroundDrawOffset = Vector2.Zero;

            this.ProcessingFromFinishingFinale = false;

            this.treeOffset = new Vector2(43f, -17f);

            this.afterWorld1objects = new List<LevelObject>();
            this.afterWorld3objects = new List<LevelObject>();
            this.afterWorld4objects = new List<LevelObject>();
            this.endObjects = new List<LevelObject>();
            this.endConfig2Objects = new List<LevelObject>();


            HubWorld.IsHubBeingCreated = true;

            SetPlayerSpawnPoint();

            hasDrawn = false;
            this.lastTreeNotLoadedGCTime = 0L;
            // Must exist before this.Reset below, which clears it.
            previousHubStates = new HubBacktrackStateManager(this);


            GameWorld.ResetLevelContent();

            HubContentManager.Initiallize(camera);

            GameWorld.ResetLevelContent();
            background = new BackgroundManager(this, ImageType.Blank);

            // KillThumpThump runs before any content is added, and ThumpThump runs only after
            // Reset, so the two calls bracket the whole build.
            HubContentManager.KillThumpThump();
            // The order matters. AddAdditionalLevelObjects wraps the block created by
            // AddStaticPlatforms in the gravity plane controller, and Reset needs the doors from
            // AddGoal and the Finale created next.
            AddStaticPlatforms();
            AddNonStaticBlocks();
            AddAdditionalLevelObjects();
            AddGoal();

            theBridge = new Finale(this);
            this.Reset();
            HubContentManager.ThumpThump();

            HubContentManager.PostLoadToLevelContent(this.levelTitle);

            HubContentManager.Update();

            BumperAndThumbstickDisplay.Reset();

            ShadowDisplay.ResumeThread();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Clears the hub-wide static flags back to a state derived from saved progress. Reset
        /// calls this on every reset, so HasWokenUp, HasPlayedAppleNoise and HasShownTopDoorOpening
        /// are cleared each time.
        /// </summary>
        public static void ResetStatics()
        {
            ShadowDisplay.StopThread();

            #region reset static fields

            HasWokenUp = false;
            HasPlayedAppleNoise = false;
            HasShownTopDoorOpening = false;

            // because we need to reinizialize the blocks and update the position of the block
            GameWorld.player.previousLevelInWhichABodyWasCreated = LevelTitle.Null;

            LevelManager.MakeSureSaveIsFresh();

            // For example, with worlds 1 and 3 completed the array becomes [true, false, true,
            // false].
            for (int i = 0; i < HasShownWorldPictureFadeIn.Length; i++)
            {
                HasShownWorldPictureFadeIn[i] = LevelTimesManager.HasCompletedWorld(i + 1);
            }

            // reset AppleTree statics
            AppleTree.ResetStatics();
            #endregion

            ShadowDisplay.ResumeThread();
        }



        /// <summary>
        /// Adds the goal.
        /// </summary>
        public override void AddGoal()
        {
            base.AddGoal(); // num 0

            // Ends up at (721, 495) after houseOffset, at layer 0.30001. It is created with its
            // last flag set to true, unlike doors 2 and 3.
            this.World1Door = new Goal(this, new Vector2(721f, 505f) + HubWorld.houseOffset, 0f, 0.30001f, LevelTitle.World1Hub, ImageType.DoorwayNoBricks, true);
            this.World1Door.OverlayNumber = 1;

            LevelObjects.Add(World1Door); // 1



            // Its last flag is true once the top door opening has been shown or world 2 is
            // completed. Reset and MaintainDoorLocks later set IsOpen directly.
            this.World2Door = new Goal(this, new Vector2(836f, 274f) + HubWorld.houseOffset, 0f, 0.30001f, LevelTitle.World2Hub, ImageType.DoorwayNoBricks, HubWorld.HasShownTopDoorOpening || LevelTimesManager.HasCompletedWorld(2));
            this.World2Door.SetAllowAnimationTrue();
            this.World2Door.ForcedLockOpenOrClosedOnReset = true;
            this.World2Door.OverlayNumber = 2;

            LevelObjects.Add(World2Door); // 2



            // Same flag as door 2 for world 3, except that trial mode always forces it to false.
            this.World3Door = new Goal(this, new Vector2(636f, 274f) + HubWorld.houseOffset, 0f, 0.30001f, LevelTitle.World3Hub, ImageType.DoorwayNoBricks, (HubWorld.HasShownTopDoorOpening || LevelTimesManager.HasCompletedWorld(3)) && !GameWorld.IsInTrialMode);
            this.World3Door.SetAllowAnimationTrue();
            this.World3Door.ForcedLockOpenOrClosedOnReset = true;
            this.World3Door.OverlayNumber = 3;

            LevelObjects.Add(World3Door); // 3



            // An inverted doorway at (663, 728), with no houseOffset, at the basement layer
            // 0.1161. It is kept out of LevelObjects.
            this.World4Door = new Goal(this, new Vector2(663f, 728f), 0f, 0.1161f, LevelTitle.World4Hub, ImageType.DoorwayInvertedNoBricks, true, true);
            this.World4Door.SetAllowAnimationTrue();
            this.World4Door.OverlayNumber = 4;

            this.afterWorld3objects.Add(World4Door);

        }


        /// <summary>
        /// Adds the static platforms.
        /// </summary>
        public override void AddStaticPlatforms()
        {
            base.AddStaticPlatforms();

            // Circle-shaped bodies with radii from 300 to 2000, centred below the ground line at Y
            // between 824 and 2673.
            PhysicalBodies.Add(new Platform(this, 0.3f, new Vector2(1635f, 899f), 0f, new CircleShape(300f, 1f), 0.5f, true, false));
            PhysicalBodies.Add(new Platform(this, 0.24f, new Vector2(-1898f, 926f), 0f, new CircleShape(300f, 1f), 0.5f, true, false));
            PhysicalBodies.Add(new Platform(this, 0.24f, new Vector2(-2315f, 907f), 0f, new CircleShape(300f, 1f), 0.5f, true, false));
            PhysicalBodies.Add(new Platform(this, 0.23f, new Vector2(-975f, 870f), 0f, new CircleShape(300f, 1f), 0.5f, true, false));
            PhysicalBodies.Add(new Platform(this, 0.29f, new Vector2(-5342f, 824f), 0f, new CircleShape(300f, 1f), 0.5f, true, false));
            PhysicalBodies.Add(new Platform(this, 0.29f, new Vector2(-5204f, 841f), 0f, new CircleShape(300f, 1f), 0.5f, true, false));
            PhysicalBodies.Add(new Platform(this, 0.29f, new Vector2(-5461f, 798f), 0f, new CircleShape(300f, 1f), 0.5f, true, false));
            PhysicalBodies.Add(new Platform(this, 0.29f, new Vector2(-4895f, 889f), 0f, new CircleShape(300f, 1f), 0.5f, true, false));
            PhysicalBodies.Add(new Platform(this, 0.26f, new Vector2(-3548f, 901f), 0f, new CircleShape(300f, 1f), 0.5f, true, false));
            PhysicalBodies.Add(new Platform(this, 0.27f, new Vector2(-4259f, 880f), 0f, new CircleShape(300f, 1f), 0.5f, true, false));
            PhysicalBodies.Add(new Platform(this, 0.27f, new Vector2(-3937f, 881f), 0f, new CircleShape(300f, 1f), 0.5f, true, false));
            PhysicalBodies.Add(new Platform(this, 0.27f, new Vector2(-3796f, 1574f), 0f, new CircleShape(1000f, 1f), 0.5f, true, false));
            PhysicalBodies.Add(new Platform(this, 0.27f, new Vector2(-4066f, 2583f), 0f, new CircleShape(2000f, 1f), 0.5f, true, false));
            PhysicalBodies.Add(new Platform(this, 0.27f, new Vector2(-4691f, 2592f), 0f, new CircleShape(2000f, 1f), 0.5f, true, false));
            PhysicalBodies.Add(new Platform(this, 0.27f, new Vector2(-1967f, 2633f), 0f, new CircleShape(2000f, 1f), 0.5f, true, false));
            PhysicalBodies.Add(new Platform(this, 0.27f, new Vector2(-1732f, 2673f), 0f, new CircleShape(2000f, 1f), 0.5f, true, false));
            PhysicalBodies.Add(new Platform(this, 0.27f, new Vector2(-1349f, 1185f), 0f, new CircleShape(500f, 1f), 0.5f, true, false));
            PhysicalBodies.Add(new Platform(this, 0.27f, new Vector2(-1662f, 1164f), 0f, new CircleShape(500f, 1f), 0.5f, true, false));
            PhysicalBodies.Add(new Platform(this, 0.27f, new Vector2(-795f, 1077f), 0f, new CircleShape(500f, 1f), 0.5f, true, false));
            PhysicalBodies.Add(new Platform(this, 0, new Vector2(-468f, 1356f), 0f, new CircleShape(825f, 1f), 0.5f, true, false));


            // Two horizontal and two vertical platforms at layer 0.116, around the house's lower
            // floor.
            PhysicalBodies.Add(new Platform(this, 0.116f, new Vector2(460, 840f), 0f, ObjectStatic.GetVertices(ImageType.PlatformHorzCust1Collide), TextureStatic.GetOrigin(ImageType.PlatformHorzCust1Overlay, 0), 0.5f, true, true));
            PhysicalBodies.Add(new Platform(this, 0.116f, new Vector2(820, 840f), 0f, ObjectStatic.GetVertices(ImageType.PlatformHorzCust1Collide), TextureStatic.GetOrigin(ImageType.PlatformHorzCust1Overlay, 0), 0.5f, true, true));
            PhysicalBodies.Add(new Platform(this, 0.116f, new Vector2(350, 790f), 0f, ObjectStatic.GetVertices(ImageType.PlatformVertCollide), TextureStatic.GetOrigin(ImageType.PlatformVertOverlay, 0), 0.5f, true, true));
            PhysicalBodies.Add(new Platform(this, 0.116f, new Vector2(1004, 790f), 0f, ObjectStatic.GetVertices(ImageType.PlatformVertCollide), TextureStatic.GetOrigin(ImageType.PlatformVertOverlay, 0), 0.5f, true, true));

            // basement in after world 3
            afterWorld3objects.Add(this.block = new Block(this, 0.114f, new Vector2(628.1f, 1200), 0f, ImageType.BasementBlockBackground, ImageType.Blank,
                FarseerPhysics.Dynamics.GravityPlane.PlaneA, new MovementSoundData(SoundType.WallMoving, SoundType.WallStop, 500f, 80f, 500f), 0, 0, 0, 1, Vector2.Zero, 108f, new Color(170, 170, 170), 0.1122f));
            // Gives the smash direction as straight down the Y axis.
            block.ExpectedSmashForceVector = new Vector2(0f, 1f);
            // The shadow that moves with the block, kept in the world-3 list.
            afterWorld3objects.Add(new BlockShadow(this, 0.11219f, block, new Vector2(628.1026f, 1243.99f), new Vector2(628.1026f, 1050.015f), new Vector2(690f, 1352f), new Vector2(816f, 1352f), ImageType.BasementBlockShadow));

            // A second shadow for the same block, with its last two points moved by Warp3Offset
            // onto the bridge side. It is kept in LevelObjects, so it runs whatever the progress.
            LevelObjects.Add(new BlockShadow(this, 0.11219f, block, new Vector2(628.1026f, 1243.99f), new Vector2(628.1026f, 1050.015f),
                new Vector2(690f, 1352f) + Warp3Offset, new Vector2(816f, 1352f) + Warp3Offset, ImageType.BasementBlockShadow));

            block.BlockBlueOverlay = ImageType.BasementBlockBlue;
            block.SetDustParticlesFlip(true);
            // Fills 13 entries, indices 0 to 12 for i from -7 to 5. For example i = -7 gives
            // (-18.9, -42) and i = 5 gives (13.5, 30), spread along one line through the block.
            for (int i = -7; i <= 5; i++)
            {
                block.smashParticleOffsets[i+7] = 0.15f * i * new Vector2(18f, 40f);
            }

            // Walls 99.001 units left and right of the block's body and a cap 300 units above it,
            // all positioned from the block, so they must be created after it.
            PhysicalBodies.Add(new Platform(this, 0f, block.body.Position + new Vector2(-99.001f, 0f), 0f, BoxStatic.Get(BoxType.box1by3), false, true));
            PhysicalBodies.Add(new Platform(this, 0f, block.body.Position + new Vector2(99.001f, 0f), 0f, BoxStatic.Get(BoxType.box1by3), false, true));
            PhysicalBodies.Add(new Platform(this, 0f, block.body.Position + new Vector2(0f, -300f), 0f, BoxStatic.Get(BoxType.box1byp5), false, true));

            PhysicalBodies.Add(new Platform(this, 0.1121f, new Vector2(350, 1150f), 0f, ObjectStatic.GetVertices(ImageType.PlatformVertCollide), TextureStatic.GetOrigin(ImageType.PlatformVertOverlay, 0), 0.5f, true, false));
            PhysicalBodies.Add(new Platform(this, 0.1121f, new Vector2(350, 1510f), 0f, ObjectStatic.GetVertices(ImageType.PlatformVertCollide), TextureStatic.GetOrigin(ImageType.PlatformVertOverlay, 0), 0.5f, true, false));

            Platform platform;
            // The two short vertical platforms above the block would otherwise collide with the
            // block's own body.
            PhysicalBodies.Add(platform = new Platform(this, 0.115f, new Vector2(628f, 1031f), 0f, ObjectStatic.GetVertices(ImageType.PlatformVertShortCollide), TextureStatic.GetOrigin(ImageType.PlatformVertOverlay, 0), 0.5f, true, true));
            platform.IgnoreCollisionWith(block.body);
            PhysicalBodies.Add(platform = new Platform(this, 0.115f, new Vector2(628f, 970f), 0f, ObjectStatic.GetVertices(ImageType.PlatformVertShortCollide), TextureStatic.GetOrigin(ImageType.PlatformVertOverlay, 0), 0.5f, true, true));
            platform.IgnoreCollisionWith(block.body);

            // The basement floor at Y 1359.0052, seven pieces 360 units apart from X 460 to 2620.
            PhysicalBodies.Add(new Platform(this, 0.1121f, new Vector2(460, 1359.0052f), 0f, ObjectStatic.GetVertices(ImageType.PlatformHorzCust1Collide), TextureStatic.GetOrigin(ImageType.PlatformHorzCust1Overlay, 0), 0.5f, true, true));
            PhysicalBodies.Add(new Platform(this, 0.1121f, new Vector2(820, 1359.0052f), 0f, ObjectStatic.GetVertices(ImageType.PlatformHorzCust1Collide), TextureStatic.GetOrigin(ImageType.PlatformHorzCust1Overlay, 0), 0.5f, true, true));
            PhysicalBodies.Add(new Platform(this, 0.1121f, new Vector2(1180, 1359.0052f), 0f, ObjectStatic.GetVertices(ImageType.PlatformHorzCust1Collide), TextureStatic.GetOrigin(ImageType.PlatformHorzCust1Overlay, 0), 0.5f, true, true));
            PhysicalBodies.Add(new Platform(this, 0.1121f, new Vector2(1540, 1359.0052f), 0f, ObjectStatic.GetVertices(ImageType.PlatformHorzCust1Collide), TextureStatic.GetOrigin(ImageType.PlatformHorzCust1Overlay, 0), 0.5f, true, true));
            PhysicalBodies.Add(new Platform(this, 0.1121f, new Vector2(1900, 1359.0052f), 0f, ObjectStatic.GetVertices(ImageType.PlatformHorzCust1Collide), TextureStatic.GetOrigin(ImageType.PlatformHorzCust1Overlay, 0), 0.5f, true, true));
            PhysicalBodies.Add(new Platform(this, 0.1121f, new Vector2(2260, 1359.0052f), 0f, ObjectStatic.GetVertices(ImageType.PlatformHorzCust1Collide), TextureStatic.GetOrigin(ImageType.PlatformHorzCust1Overlay, 0), 0.5f, true, true));
            PhysicalBodies.Add(new Platform(this, 0.1121f, new Vector2(2620, 1359.0052f), 0f, ObjectStatic.GetVertices(ImageType.PlatformHorzCust1Collide), TextureStatic.GetOrigin(ImageType.PlatformHorzCust1Overlay, 0), 0.5f, true, true));

            // A row at Y 1151, the same value that TryMaintainPlayerPosition and TryRotateGravity
            // use to tell when the player is in the basement. Only the first piece overlaps the
            // block and ignores it.
            PhysicalBodies.Add(platform = new Platform(this, 0.1121f, new Vector2(798f, 1151), 0f, ObjectStatic.GetVertices(ImageType.PlatformHorzCust1Collide), TextureStatic.GetOrigin(ImageType.PlatformHorzCust1Overlay, 0), 0.5f, true, false));
            platform.IgnoreCollisionWith(block.body);
            PhysicalBodies.Add(new Platform(this, 0.1121f, new Vector2(1158, 1151), 0f, ObjectStatic.GetVertices(ImageType.PlatformHorzCust1Collide), TextureStatic.GetOrigin(ImageType.PlatformHorzCust1Overlay, 0), 0.5f, true, false));
            PhysicalBodies.Add(new Platform(this, 0.1121f, new Vector2(1518, 1151), 0f, ObjectStatic.GetVertices(ImageType.PlatformHorzCust1Collide), TextureStatic.GetOrigin(ImageType.PlatformHorzCust1Overlay, 0), 0.5f, true, false));
            PhysicalBodies.Add(new Platform(this, 0.1121f, new Vector2(1878, 1151), 0f, ObjectStatic.GetVertices(ImageType.PlatformHorzCust1Collide), TextureStatic.GetOrigin(ImageType.PlatformHorzCust1Overlay, 0), 0.5f, true, false));
            PhysicalBodies.Add(new Platform(this, 0.1121f, new Vector2(2238, 1151), 0f, ObjectStatic.GetVertices(ImageType.PlatformHorzCust1Collide), TextureStatic.GetOrigin(ImageType.PlatformHorzCust1Overlay, 0), 0.5f, true, false));
            PhysicalBodies.Add(new Platform(this, 0.1121f, new Vector2(2598, 1151), 0f, ObjectStatic.GetVertices(ImageType.PlatformHorzCust1Collide), TextureStatic.GetOrigin(ImageType.PlatformHorzCust1Overlay, 0), 0.5f, true, false));

            // The upper floor at Y 600, from X 200 to 1302.
            PhysicalBodies.Add(new Platform(this, 0.31f, new Vector2(200.0f, 600.0f), 0f, ObjectStatic.GetVertices(ImageType.PlatformHorzCust1Collide), TextureStatic.GetOrigin(ImageType.PlatformHorzCust1Collide, 0), 0.5f, true, true));
            PhysicalBodies.Add(new Platform(this, 0.309f, new Vector2(560.0f, 600.0f), 0f, ObjectStatic.GetVertices(ImageType.PlatformHorzCust1Collide), TextureStatic.GetOrigin(ImageType.PlatformHorzCust1Collide, 0), 0.5f, true, true));
            PhysicalBodies.Add(new Platform(this, 0.308f, new Vector2(920.0f, 600.0f), 0f, ObjectStatic.GetVertices(ImageType.PlatformHorzCust1Collide), TextureStatic.GetOrigin(ImageType.PlatformHorzCust1Collide, 0), 0.5f, true, true));
            PhysicalBodies.Add(new Platform(this, 0.307f, new Vector2(1280.0f, 600.0f), 0f, ObjectStatic.GetVertices(ImageType.PlatformHorzCust1Collide), TextureStatic.GetOrigin(ImageType.PlatformHorzCust1Collide, 0), 0.5f, true, true));
            PhysicalBodies.Add(new Platform(this, 0.307f, new Vector2(1302.0f, 600.0f), 0f, ObjectStatic.GetVertices(ImageType.PlatformHorzCust1Collide), TextureStatic.GetOrigin(ImageType.PlatformHorzCust1Collide, 0), 0.5f, true, true));


            this.LevelObjects.Add(new SingleImageScenery(this, 0.11f, ImageType.HubPiece7, new Vector2(681.4f, 878f), 0f, 1f));

            // second floor platforms

            PhysicalBodies.Add(new Platform(this, 0.3f, new Vector2(1573f, 606f), 0f,
                ObjectStatic.GetVertices(ImageType.HubWorldGround8), TextureStatic.GetOrigin(ImageType.HubWorldGround8, 0), 0.5f, true, true));

            PhysicalBodies.Add(new Platform(this, 0.3f, new Vector2(2104f, 653f), 0f,
                ObjectStatic.GetVertices(ImageType.HubWorldGround3), TextureStatic.GetOrigin(ImageType.HubWorldGround3, 0), 0.5f, true, true));


            // A copy of ground 6 one Warp2Offset to the right: -4561.251 + 7826 gives X 3264.749,
            // past the 2337 threshold, so the ground seen beyond the right seam matches where the
            // player lands.
            PhysicalBodies.Add(new Platform(this, 0.27f, new Vector2(-4561.251f, 595.35f) - HubWorld.Warp2Offset, 0f,
                ObjectStatic.GetVertices(ImageType.HubWorldGround6), TextureStatic.GetOrigin(ImageType.HubWorldGround6, 0), 0.5f, true, true));

            PhysicalBodies.Add(new Platform(this, 0.28f, new Vector2(-5084.345f, 570.55f) - HubWorld.Warp2Offset, 0f,
                ObjectStatic.GetVertices(ImageType.HubWorldGround7), TextureStatic.GetOrigin(ImageType.HubWorldGround7, 0), 0.5f, true, true));

            // Shifted by both warp offsets, placing this background piece past the right seam.
            this.LevelObjects.Add(new SingleImageScenery(this, 0.06f, ImageType.HubPiece4, new Vector2(-2292.75f, 833.8f) - HubWorld.Warp1Offset - HubWorld.Warp2Offset, 0f, 1f));
            this.LevelObjects.Add(new SingleImageScenery(this, 0.05f, ImageType.HubPiece1, new Vector2(-5092, 890.0f) - HubWorld.Warp2Offset, 0f, 1f)); // fence

            PhysicalBodies.Add(new Platform(this, 0.22f, new Vector2(-451f, 568f), 0f,
                ObjectStatic.GetVertices(ImageType.HubWorldGround1), TextureStatic.GetOrigin(ImageType.HubWorldGround1, 0), 0.5f, true, true));

            PhysicalBodies.Add(new Platform(this, 0.23f, new Vector2(-1381.65f, 639.3f), 0f,
                ObjectStatic.GetVertices(ImageType.HubWorldGround2), TextureStatic.GetOrigin(ImageType.HubWorldGround2, 0), 0.5f, true, true));

            PhysicalBodies.Add(new Platform(this, 0.24f, new Vector2(-2282f, 599f), 0f,
                ObjectStatic.GetVertices(ImageType.HubWorldGround3), TextureStatic.GetOrigin(ImageType.HubWorldGround3, 0), 0.5f, true, true));

            PhysicalBodies.Add(new Platform(this, 0.25f, new Vector2(-3107f, 589.7f), 0f,
                ObjectStatic.GetVertices(ImageType.HubWorldGround4), TextureStatic.GetOrigin(ImageType.HubWorldGround4, 0), 0.5f, true, true));

            PhysicalBodies.Add(new Platform(this, 0.26f, new Vector2(-3867.4f, 599.65f), 0f,
                ObjectStatic.GetVertices(ImageType.HubWorldGround5), TextureStatic.GetOrigin(ImageType.HubWorldGround5, 0), 0.5f, true, true));

            PhysicalBodies.Add(new Platform(this, 0.27f, new Vector2(-4561.251f, 595.35f), 0f,
                ObjectStatic.GetVertices(ImageType.HubWorldGround6), TextureStatic.GetOrigin(ImageType.HubWorldGround6, 0), 0.5f, true, true));

            PhysicalBodies.Add(new Platform(this, 0.28f, new Vector2(-5084.345f, 570.55f), 0f,
                ObjectStatic.GetVertices(ImageType.HubWorldGround7), TextureStatic.GetOrigin(ImageType.HubWorldGround7, 0), 0.5f, true, true));

            // The far-left ground piece at X -5722, which is also the X threshold for the Warp2
            // jump back to the right.
            PhysicalBodies.Add(new Platform(this, 0.29f, new Vector2(-5722f, 497f), 0f,
                 ObjectStatic.GetVertices(ImageType.HubWorldGround3), TextureStatic.GetOrigin(ImageType.HubWorldGround3, 0), 0.5f, true, true));

            // Copies of the upper-floor pieces one Warp2Offset to the left: 920 - 7826 gives X
            // -6906, past the -5722 threshold.
            PhysicalBodies.Add(new Platform(this, 0.308f, new Vector2(920.0f, 600.0f) + HubWorld.Warp2Offset, 0f,
                 ObjectStatic.GetVertices(ImageType.PlatformHorzCust1Collide), TextureStatic.GetOrigin(ImageType.PlatformHorzCust1Collide, 0), 0.5f, true, true));

            PhysicalBodies.Add(new Platform(this, 0.307f, new Vector2(1280.0f, 600.0f) + HubWorld.Warp2Offset, 0f,
                 ObjectStatic.GetVertices(ImageType.PlatformHorzCust1Collide), TextureStatic.GetOrigin(ImageType.PlatformHorzCust1Collide, 0), 0.5f, true, true));

            PhysicalBodies.Add(new Platform(this, 0.307f, new Vector2(1302.0f, 600.0f) + HubWorld.Warp2Offset, 0f,
                 ObjectStatic.GetVertices(ImageType.PlatformHorzCust1Collide), TextureStatic.GetOrigin(ImageType.PlatformHorzCust1Collide, 0), 0.5f, true, true));

            PhysicalBodies.Add(new Platform(this, 0.3f, new Vector2(1573f, 606f) + HubWorld.Warp2Offset, 0f,
                 ObjectStatic.GetVertices(ImageType.HubWorldGround8), TextureStatic.GetOrigin(ImageType.HubWorldGround8, 0), 0.5f, true, true));

            // hub backgrounds
            this.LevelObjects.Add(new SingleImageScenery(this, 0.12f, ImageType.HubPiece6, new Vector2(-642f, 885f), 0f, 1f));
            this.LevelObjects.Add(new SingleImageScenery(this, 0.13f, ImageType.HubPiece5, new Vector2(-1393f, 843f), 0f, 1f));
            this.LevelObjects.Add(new SingleImageScenery(this, 0.14f, ImageType.HubPiece4, new Vector2(-2292.75f, 833.8f), 0f, 1f));
            this.LevelObjects.Add(new SingleImageScenery(this, 0.15f, ImageType.HubPiece3, new Vector2(-3119.8f, 820.65f), 0f, 1f));
            this.LevelObjects.Add(new SingleImageScenery(this, 0.16f, ImageType.HubPiece2, new Vector2(-3884.7f, 845.95f), 0f, 1f));
            this.LevelObjects.Add(new SingleImageScenery(this, 0.17f, ImageType.HubPiece1B, new Vector2(-4573, 931.5f), 0f, 1f));
            this.LevelObjects.Add(new SingleImageScenery(this, 0.1700005f, ImageType.HubPiece1, new Vector2(-5092, 890.0f), 0f, 1f)); // fence
            // Background pieces repeated one Warp1Offset to the left, so they show beyond the
            // Warp1 seam.
            this.LevelObjects.Add(new SingleImageScenery(this, 0.19f, ImageType.HubPiece4, new Vector2(-2292.75f, 833.8f) - HubWorld.Warp1Offset, 0f, 1f));
            this.LevelObjects.Add(new SingleImageScenery(this, 0.2f, ImageType.HubPiece3, new Vector2(-3119.8f, 820.65f) - HubWorld.Warp1Offset, 0f, 1f));


            // Update turns this field on only when world 3 is completed but world 2 is not, and
            // sets its strength from the house's basement transparency.
            this.LevelObjects.Add(this.field = new Vortex(this, new Vector2(679, 766f), 157f, true, false));
        }

        /// <summary>
        /// Adds the additional level objects.
        /// </summary>
        public override void AddAdditionalLevelObjects()
        {
            base.AddAdditionalLevelObjects();

            // Placed from a fixed point plus houseOffset, minus the perspective offset vector.
            this.HubHouse = new HubHouse(this, new Vector2(770, 280) + HubWorld.houseOffset - PerspectiveFinder.GetOffsetVector());
            PhysicalBodies.Add(this.HubHouse);

            // Layer depths run from 0.3001 to 0.3007, so piece i draws just above piece i - 1, and
            // frame i selects each piece's part of the image.
            secretPortraitPieces = new SingleImageScenery[7];
            for (int i = 0; i < secretPortraitPieces.Length; i++)
            {
                secretPortraitPieces[i] = new SingleImageScenery(this, 0.3001f + 0.001f*i, ImageType.SecretPortraitSmall, new Vector2(456, 198), 0f);
                secretPortraitPieces[i].Frame = i;
                LevelObjects.Add(secretPortraitPieces[i]);
            }
            LevelObjects.Add(new SingleImageScenery(this, 0.52f, ImageType.HubStone, new Vector2(-1484, 683), 0f));
            LevelObjects.Add(new SingleImageScenery(this, 0.52f, ImageType.HubFence, new Vector2(-387, 531), 0f, 1f));
            LevelObjects.Add(new SingleImageScenery(this, 0.82f, ImageType.HubBrokenBridge, new Vector2(-4313, 706f), 0f, 1f));

            // The tree's area is four circles plus a 500 by 100 rectangle, all moved by treeOffset
            // together with the tree.
            ContainingArea containingArea = new ContainingArea();
            containingArea.Add(new CircleArea(new Vector2(-2762f, 263f) + treeOffset, 70f));
            containingArea.Add(new CircleArea(new Vector2(-3027.5f, 120f) + treeOffset, 140f));
            containingArea.Add(new CircleArea(new Vector2(-3255f, 117f) + treeOffset, 110f));
            containingArea.Add(new CircleArea(new Vector2(-2850f, 200f) + treeOffset, 70f));
            containingArea.Add(new RectangleArea(-3350f + treeOffset.X, 100f + treeOffset.Y, 500f, 100f));

            // The real tree at (-2957, 263) after treeOffset.
            LevelObjects.Add(appleTree = new AppleTree(this, 0.1511f, ImageType.Tree2Top, ImageType.Tree2Base, new Vector2(-3000, 280f) + treeOffset, 12000000L, containingArea, true));
            LevelObjects.Add(new SingleImageScenery(this, 0.9f, ImageType.Tree2LeafCover, new Vector2(-3000, 280f) + treeOffset, 0f, 1f));

            // The fake tree sits at the real tree's position minus Warp1Offset (-3000 - 3440 and
            // 280 - 102). Draw shows it only when the camera X is below -5000, where the seam
            // would otherwise show empty space.
            this.enableFakeTree = true;
            fakeTreeTop = new SingleImageScenery(this, 0.3001f, ImageType.Tree2Top, new Vector2(-6440.0f, 178.0f) + treeOffset, 0f, 1f);
            fakeTreeBottom = new SingleImageScenery(this, 0.3f, ImageType.Tree2Base, new Vector2(-6440.0f, 178.0f) + treeOffset, 0f, 1f);
            fakeTreeCover = new SingleImageScenery(this, 0.9f, ImageType.Tree2LeafCover, new Vector2(-6440.0f, 178.0f) + treeOffset, 0f, 1f);

            // The gravity inverters exist only outside trial mode, so topGravityInverter stays
            // null in trial mode.
            if (!GameWorld.IsInTrialMode)
            {
                this.afterWorld3objects.Add(topGravityInverter = new GravityInverterRegion(this, new Vertices( new Vector2[] { new Vector2(-75f,-100f), new Vector2(-75f,100f), new Vector2(75f,100f), new Vector2(75f,-100f)}),
                    new Vector2(969f,600f),new Vector2(950f,600f),0.5f,0.11725f,new Vector2(950f,543f),0.9f,new Vector2(949f,683f),0.9f,0.35f,true,false,true,-10000f,false));
                this.afterWorld3objects.Add(new GravityInverterRegion(this, new Vertices(new Vector2[] { new Vector2(-75f,-100f), new Vector2(-75f,100f), new Vector2(75f,100f), new Vector2(75f,-100f)}),
                    new Vector2(389f, 840f), new Vector2(434f, 840f), 0.11725f, 0.1155f, new Vector2(435, 789f), 0.9f, new Vector2(435, 915f), 0.9f, 0.35f, true, false, true, -10000f, false));
            }
            // One empty list is passed as both body lists to every Escherian trigger below.
            List<PhysicalBody> noBodies = new List<PhysicalBody>();
            afterWorld3objects.Add(new EscherianTriggerRegion(this, BoxStatic.Get(BoxType.box1by1), new Vector2(537f, 1080f), noBodies, noBodies, 0.1155f, true));
            afterWorld3objects.Add(new EscherianTriggerRegion(this, BoxStatic.Get(BoxType.box1by1), new Vector2(471f, 1258f), noBodies, noBodies, 0.1155f, true));
            afterWorld3objects.Add(new EscherianTriggerRegion(this, new Vertices(new Vector2[] { new Vector2(-23f, -89f), new Vector2(23f, -89f), new Vector2(23f, 89f), new Vector2(-23f, 89f) }), new Vector2(583f, 1258f), noBodies, noBodies, 0.1145f, true));
            afterWorld3objects.Add(new EscherianTriggerRegion(this, BoxStatic.Get(BoxType.box1by1), new Vector2(697f, 1258f), noBodies, noBodies, 0.1135f, true));
            afterWorld3objects.Add(new ShadowIgnoreTriggerRegion(this, BoxStatic.Get(BoxType.box1by1), new Vector2(907f, 701f), new ShadowIgnoreRegion(this, BoxStatic.Get(BoxType.box1by1), new Vector2(918f, 645f))));
            // This trigger goes into LevelObjects rather than a progress list, so it runs
            // regardless of progress.
            LevelObjects.Add(new ShadowIgnoreTriggerRegion(this, BoxStatic.Get(BoxType.box15by15), new Vector2(580f, -994f), new ShadowIgnoreRegion(this, BoxStatic.Get(BoxType.box1by2), new Vector2(1007f, 535f))));
            afterWorld3objects.Add(new ShadowIgnoreTriggerRegion(this, BoxStatic.Get(BoxType.box6by1), new Vector2(625f, 692f), new ShadowIgnoreRegion(this, BoxStatic.Get(BoxType.box6by1), new Vector2(625f, 634f))));
            afterWorld3objects.Add(new ShadowIgnoreTriggerRegion(this, BoxStatic.Get(BoxType.box6by1), new Vector2(625f, 931f), new ShadowIgnoreRegion(this, BoxStatic.Get(BoxType.box6by1), new Vector2(625f, 772f))));

            // Wraps the basement block, so it has to run after AddStaticPlatforms.
            this.gpController = new GravityPlaneController(this, new Vector2(1, -1), FarseerPhysics.Dynamics.GravityPlane.PlaneA, new DynamicBody[] { block });
            this.afterWorld3objects.Add(this.gpController);

            afterWorld4objects.Add(new GravityPlaneControlRegion(this, new Vertices(new Vector2[] { new Vector2(-267, -33f), new Vector2(267f, -33f), new Vector2(267, 33f), new Vector2(-267, 33f) }), new Vector2(489, 1048)));

            this.afterWorld4objects.Add(new TheBridge.LevelObjects.SceneryObjects.SingleImageScenery(this, 0.1759f, TheBridge.Rendering.ImageType.BasementBlue, new Vector2(499, 1057), 0f));
            // the end stuff
            if (!GameWorld.IsInTrialMode)
            {
                // cubePos = (-2450, 510) + (43, -17) + (-185, -30) = (-2592, 463).
                Vector2 offset = new Vector2(-185f, -30f);
                Vector2 cubePos = new Vector2(-2450f, 510f) + treeOffset + offset;
                endObjects.Add(hypercube = new DarkLevelsUnlocker(this, 0.495f, cubePos));
                endObjects.Add(new SingleImageScenery(this, 0.31f, ImageType.CubePedestal, cubePos, 0f));

                // The pedestal copy one Warp1Offset to the left, at (-6032, 361), seen across the
                // seam while the fake tree is enabled.
                cubePos = new Vector2(-2450f, 510f) + treeOffset - HubWorld.Warp1Offset + offset;
                endConfig2Objects.Add(new SingleImageScenery(this, 0.31f, ImageType.CubePedestal, cubePos, 0f));
            }
            // The wisp is created only if it has not been picked up yet. Otherwise the field stays
            // null and Update skips its logic.
            if (!WispManager.HasPickedUpWisp(WispType.HubWorld13Left))
                this.LevelObjects.Add(wisp = new Wisp(this, 0.8f, new Vector2(-4522f, 218f), WispType.HubWorld13Left));
        }

        /// <summary>
        /// Sets the player spawn point.
        /// </summary>
        public override void SetPlayerSpawnPoint()
        {
            // Rotation is always reset to zero. Titles not listed keep the position set by the
            // base class.
            base.SetPlayerSpawnPoint();
            this.PlayerStartRotation = 0f;
            switch (this.levelTitle)
            {
                case LevelTitle.HubWorldConfigurationIntro:
                    this.PlayerStartPosition = new Vector2(-2912.24f, 477.9691f);
                    break;
                case LevelTitle.HubWorldConfigurationAfterWorld1:
                    this.PlayerStartPosition = new Vector2(792.8212f, 523.2169f);
                    break;
                case LevelTitle.HubWorldConfigurationAfterWorld2:
                    this.PlayerStartPosition = new Vector2(912.1233f, 277.2767f);
                    break;
                case LevelTitle.HubWorldConfigurationAfterWorld3:
                    this.PlayerStartPosition = new Vector2(714.4805f, 277.2733f);
                    break;
                case LevelTitle.HubWorldConfigurationAfterWorld4:
                    this.PlayerStartPosition = new Vector2(731.9747f, 763.2125f);
                    break;

            }
        }
        

        #endregion

        #region Private Methods

        /// <summary>
        /// Places and scales the camera for the current configuration. It is called from the
        /// constructor and again from Reset after the spawn point is known.
        /// </summary>
        private void ConfigureCameraPosition()
        {
            Vector2 pos = Vector2.Zero;
            float scale = 1f;
            if (this.levelTitle == LevelTitle.HubWorldConfigurationIntro)
            {
                // Intro Y is 300 - 600 × k, where k is 0 when returning from the finale, 0.5 when
                // world 1 is completed and 1 otherwise, giving Y 300, 0 or -300.
                pos = new Vector2(-2912.24f, 300f - 600f * (ProcessingFromFinishingFinale ? 0f : LevelTimesManager.HasCompletedWorld(1) ? 0.5f : 1f));
                scale = 1.4f;
            }
            else if (this.levelTitle != LevelTitle.HubWorldConfigurationAfterWorld4)
            {
                pos = new Vector2(675f, 190f);
                scale = 1.05f;
            }
            else
            {
                pos = new Vector2(675f, 600f);
                scale = 1.4f;
            }

            // A new camera gets two identical cinematic keyframes and starts running them; an
            // existing camera only has its AABB centre moved.
            if (camera == null)
            {
                camera = new Camera(pos, 20000);
                camera.cinematics.Add(pos, 0f, scale, 1e-05f);
                camera.cinematics.Add(pos, 0f, scale, 1e-05f);
                camera.cinematics.Run();
            }
            else
            {
                camera.AABBCenter = pos;
            }
            camera.ForcePosition(pos.X, pos.Y);
            camera.Position = pos;
            camera.Scale = scale;
            camera.HubCamera = true;

            HubCameraOverride.Reset(camera);
        }

        /// <summary>
        /// Rebuilds every piece of hub state from saved progress. It runs at the end of
        /// construction and on every level reset, and the shadow thread is paused for the whole
        /// call.
        /// </summary>
        public override void Reset()
        {
            ShadowDisplay.StopThread();
            ShadowDisplay.ClearStatics();

            #region resume music if necessary
            HubContentManager.Reset();

            // After the bridge finale has ended, the finale song is stopped and the hub song is
            // loaded and played again.
            if (this.theBridge.hasEnded)
            {
                GameWorld.audioManager.StopSong();
                GameWorld.audioManager.isPlayingLoadedSong = false;

                GameWorld.audioManager.LoadSong("Earth Prelude", "Music\\Earth Prelude");
                HubContentManager.PlayMusic(this.levelTitle);
            }
            #endregion

            #region Basic reset stuff
            this.lastTreeNotLoadedGCTime = 0L;
            this.hasFinishedFirstUpdate = false;
            this.backgroundDrawOffset = Vector2.Zero;

            LevelManager.MakeSureSaveIsFresh();

            GameWorld.screens.AllowPause = true;

            // The spawn point is set before base.Reset.
            this.SetPlayerSpawnPoint();
            base.Reset();

            this.lastVerticalFlipTime = 0L;
            this.appleDrawResolved = false;
            this.fallingApple = null;

            // This clears HasShownTopDoorOpening and HasWokenUp. The door branch below sets the
            // first flag again from completions, and the intro branch sees the second as false.
            HubWorld.ResetStatics();

            // The after-world-4 configuration starts the player inverted with gravity flipped. The
            // player's layer 0.11725 matches the layer passed to the top gravity inverter.
            if (this.levelTitle == LevelTitle.HubWorldConfigurationAfterWorld4)
            {
                GameWorld.player.body.Inverted = true;
                base.physicsSimulator.Gravity[0] *= -1f;
                GameWorld.player.LayerDepth = 0.11725f;
            }
            #endregion

            foreach (LevelObject levelObject in this.afterWorld1objects)
            {
                levelObject.Reset();
            }

            // Re-opens doors 2 and 3 once either world is completed. Door 3 is left alone in trial
            // mode, matching its constructor flag.
            if (LevelTimesManager.HasCompletedWorld(2) || LevelTimesManager.HasCompletedWorld(3))
            {
                HubWorld.HasShownTopDoorOpening = true;
                World2Door.IsOpen = true;
                if (!GameWorld.IsInTrialMode)
                {
                    World3Door.IsOpen = true;
                }
            }

            foreach (LevelObject levelObject in this.afterWorld3objects)
            {
                levelObject.Reset();
            }

            foreach (LevelObject levelObject in this.afterWorld4objects)
            {
                levelObject.Reset();
            }

            foreach (LevelObject levelObject in this.endObjects)
            {
                levelObject.Reset();
            }
            foreach (LevelObject levelObject in this.endConfig2Objects)
            {
                levelObject.Reset();
            }

            // Runs after the spawn point and the progress lists are settled, so the intro camera
            // height reflects world 1's completion.
            ConfigureCameraPosition();

            HubWorld.AppleFall = null;
            // ResetStatics has just cleared HasWokenUp, so in the intro configuration this branch
            // runs on every Reset: the player is put to sleep and the apple-fall cutscene starts
            // again.
            if (this.levelTitle == LevelTitle.HubWorldConfigurationIntro && !HubWorld.HasWokenUp)
            {
                HubWorld.HasWokenUp = true;

                GameWorld.player.EnterSleep();
                AppleFall = new Animation(AppleFallPosition, 0f, 600000L, ImageType.AppleFall, 24, 1);

                Vector2 location = Vector2.Zero, origin = Vector2.Zero;

                // The physical apple is placed at frame 22's position and hidden. Update moves it
                // along the animation and releases it only after Draw has shown frame 22.
                this.GetFallingAppleLocationAndOrigin(ref location, ref origin, 22, false);
                this.fallingApple = new Apple(this, 0.6519f, 0.0f, 14, AppleFall.Position + location, FarseerPhysics.Dynamics.GravityPlane.Normal, Apple.AppleThatFallsOnHeadDrawOffset, origin, true);
                fallingApple.DrawMe = false;
            }
            this.lastVerticalFlipTime = 0L;
            TextOverlayManager.SetCurrentLevel(this.levelTitle);

            // The background starts in its intro mode only for the intro configuration when not
            // returning from the finale.
            HubBackgroundDisplay.Reset(this.levelTitle == LevelTitle.HubWorldConfigurationIntro && !this.ProcessingFromFinishingFinale);

            // Seeds the previous position so the first backtracking check compares against the
            // spawn point, and clears the history because it no longer matches the rebuilt state.
            this.previousPlayerPosition = GameWorld.player.body.Position;
            previousHubStates.Clear();

            // When returning from the finale, the hypercube fades from 0 to 1 on a cubic curve at
            // layer 0.99999. Update restores layer 0.495 when the finale flag clears.
            if (this.ProcessingFromFinishingFinale)
            {
                hypercube.transparency.Set(0f);
                hypercube.transparency.GoTo(1f, 3f, false, TransitionType.Cubic);
                hypercube.LayerDepth = 0.99999f;
            }

            theBridge.Reset();

            LevelManager.MaintainPossibleWorldBasedAwards();

            GC.Collect();

            ShadowDisplay.ResumeThread();
        }

        /// <summary>
        /// Runs one frame of the hub. The order matters: progress lists first, then the base
        /// update, then gravity and warps, music, camera, cutscene, background and finally the
        /// backtrack snapshot of the resulting state.
        /// </summary>
        public override void Update()
        {
            // No input counts as made on the first frame after a build or Reset.
            if (!this.hasFinishedFirstUpdate) 
            {
                Controller.HasMadeInput = false;
            }

            // The top inverter works only once the basement content has loaded.
            if (topGravityInverter != null)
            {
                topGravityInverter.Enabled = HubContentManager.HasLoadedBasement();
            }

            // The game counts as started once the clock passes 150000000, or at once when
            // returning from the finale.
            if (Clock.GameClock.Now > 150000000L || this.ProcessingFromFinishingFinale)
            {
                StartScreen.HasStartedGame = true;
                GameWorld.HasEverStartedGame = true;
            }

            // The finale flag ends 120000000 after lastTreeNotLoadedGCTime, and the hypercube goes
            // back down to its normal layer 0.495.
            if (this.ProcessingFromFinishingFinale)
            {
                if (Clock.GameClock.Now - this.lastTreeNotLoadedGCTime > 120000000L)
                {
                    this.ProcessingFromFinishingFinale = false;
                    this.hypercube.LayerDepth = 0.495f;
                }
            }

            HubWorld.IsHubBeingCreated = false;

            HubContentManager.ThumpThump();
            // Lists unlocked by world 1 and world 3 stop updating while the player is on the
            // bridge.
            if (LevelTimesManager.HasCompletedWorld(1) && !IsPlayerOnTheBridge())
            {
                foreach (LevelObject levelObject in this.afterWorld1objects)
                {
                    levelObject.Update();
                }
            }

            // The vortex runs only in the state where world 3 is completed and world 2 is not.
            if (this.field != null)
            {
                if (LevelTimesManager.HasCompletedWorld(3) && !LevelTimesManager.HasCompletedWorld(2))
                {
                    this.field.IsOn = true;
                    this.field.effect.Factor = this.HubHouse.BasementTransparency;
                }
                else
                {
                    this.field.IsOn = false;
                }
            }

            if (LevelTimesManager.HasCompletedWorld(3) && !IsPlayerOnTheBridge())
            {
                foreach (LevelObject levelObject in this.afterWorld3objects)
                {
                    levelObject.Update();
                }
            }

            // World-4 objects keep updating on the bridge. The controller's effect and the block
            // fade to zero there, and the block's movement volume follows the basement
            // transparency.
            if (LevelTimesManager.HasCompletedWorld(4))
            {
                foreach (LevelObject levelObject in this.afterWorld4objects)
                {
                    levelObject.Update();
                }
                this.gpController.effect.Factor = this.HubHouse.BasementTransparency * (IsPlayerOnTheBridge() ? 0f : 1f);
                // Transparency is on or off: 0 on the bridge or while the basement transparency is
                // exactly 0, and 1 otherwise.
                this.block.Transparency = (IsPlayerOnTheBridge() ? 0 : (this.HubHouse.BasementTransparency == 0f ? 0 : 1));
                this.block.MoveVolumeMultiplier = this.HubHouse.BasementTransparency;
                // The block's shadow is ignored once the player is to the right of X 600.
                this.block.IsShadowIgnored = GameWorld.player.body.Position.X > 600f;
            }

            if (GameWorld.HasWonGame)
            {
                foreach (LevelObject levelObject in this.endObjects)
                {
                    levelObject.Update();
                }
                foreach (LevelObject levelObject in this.endConfig2Objects)
                {
                    levelObject.Update();
                }
            }

            if (this.fallingApple != null)
            {
                this.fallingApple.Update();
            }

            // The base update is skipped only after the bridge has ended while the player is on
            // it.
            if (!IsPlayerOnTheBridge() || !this.theBridge.hasEnded)
            {
                base.Update();
            }


            // Cleared every frame; TryRotateGravity sets it again while trigger input rotates the
            // Normal plane.
            IsGravityRotating = false;
            if (!IsPlayerOnTheBridge())
            {
                CheckConfiguration();
                TryRotateGravity();
            }
            TryMaintainPlayerPosition();
            MaintainMusicVolume();

            // The camera follows the hub override off the bridge or after the bridge has woken up.
            // Before that, below X 57500 smoothing is normal, and beyond it smoothing drops to
            // 0.005 with the target scale pinned to the current scale, which holds the camera
            // nearly still.
            if (!IsPlayerOnTheBridge() || theBridge.HasWokeUp())
            {
                HubCameraOverride.Update(camera, GetCameraOffsetVector());
                hasUpdatedCamera = true;
            }
            else if (GameWorld.player.body.Position.X < 57500f)
            {
                HubCameraOverride.ScaleSmoothnessMultiplier = 1f;
                HubCameraOverride.PositionSmoothnessMultiplier = 1f;
            }
            else
            {
                // lock camera
                HubCameraOverride.ScaleSmoothnessMultiplier = 0.005f;
                HubCameraOverride.PositionSmoothnessMultiplier = 0.005f;
                HubCameraOverride.tscale.Set(camera.Scale);
            }


            if (!IsPlayerOnTheBridge())
            {
                // Until frame 22 is reached the animation advances. After that the index is held,
                // and the hidden apple follows every frame.
                if (AppleFall != null)
                {
                    if (AppleFall.CurrentIndex >= 22)
                    {
                        AppleFall.CurrentIndex = 22;
                    }
                    else
                    {
                        AppleFall.Update();
                    }

                    Vector2 location = Vector2.Zero, origin = Vector2.Zero;
                    this.GetFallingAppleLocationAndOrigin(ref location, ref origin, AppleFall.CurrentIndex, false);
                    fallingApple.body.Position = AppleFall.Position + location;
                    // Frame 22 releases the apple only after Draw has set appleDrawResolved. If
                    // Draw has not shown it yet, the else branch can still start the sound.
                    if (AppleFall.CurrentIndex >= 22 && appleDrawResolved)
                    {
                        fallingApple.DrawMe = true;
                        fallingApple.Drop();
                        AppleFall = null;
                    }
                    else if (AppleFall.CurrentIndex >= 20 && !HasPlayedAppleNoise)
                    {
                        HasPlayedAppleNoise = true;
                        // Played once per Reset, from frame 20 on, with the last argument drawn at
                        // random between -0.15 and -0.30.
                        this.camera.PlaySpatialSound(false, AppleFall.Position, SoundType.AppleFall, 0.4f, -0.15f - 0.15f * (float)(random.NextDouble()));
                    }
                }

                // While the player sleeps with the tree not loaded, this keeps pushing back the
                // start of the finale timing.
                if (GameWorld.player.state == PlayerState.Sleeping && !HubContentManager.HasLoadedTree())
                {
                    lastTreeNotLoadedGCTime = Clock.GameClock.Now;
                }

                MaintainDoorLocks();

                UpdateSecretPortraitTransparencies();

                if (wisp != null)
                {
                    // The wisp shows only after exactly 12 Warp1 jumps in a row. Moving right past
                    // X -1879 resets the count, and a Warp1 jump lands near X -2227, so it does
                    // not reset the count.
                    wisp.IsOn = numerOfWarpsToTheLeft == 12;
                    if (GameWorld.player.body.Position.X > -1879f) 
                    {
                        this.numerOfWarpsToTheLeft = 0;
                    }
                }

                camera.Update();

                HubBackgroundDisplay.Update(this, Vector2.Zero);
            }
            else
            {
                // On the bridge, the Finale runs, and the background is offset the same way as the
                // camera.
                theBridge.Update();
                camera.Update();

                HubBackgroundDisplay.Update(this, GetCameraOffsetVector());
            }

            #region Update BG Offset
            // Off the bridge the background offset is zero. After the bridge wakes up it shrinks
            // by 1.5% per frame, halving in about 46 frames.
            if (!IsPlayerOnTheBridge())
            {
                backgroundDrawOffset = Vector2.Zero;
            }
            else if (theBridge.HasWokeUp())
            {
                backgroundDrawOffset *= 0.985f;
            }
            else
            {
                // MathHelper.Lerp is not clamped: camera Y -133.5 gives 4000, Y 1561.979 gives
                // 2000, Y 3257.458 gives 0, and the value keeps going outside that range.
                backgroundDrawOffset = new Vector2(0f,
                    MathHelper.Lerp(1f, 0f, (camera.Position.Y + 133.5f) / 3390.958f) * 4000f);
            }
            #endregion


            // The snapshot is taken last so it records the fully updated state, and while
            // backtracking the stored state replaces it.
            if (TimeBacktracker.IsActive())
            {
                previousHubStates.PopAndSet();
            }
            else
            {
                previousHubStates.Push();
            }

            this.hasFinishedFirstUpdate = true;
        }

        #region Secret Portrait Transparency Stuff
        /// <summary>
        /// Fades in one portrait piece for each picked-up wisp, and shows none while the shared
        /// transparency array is null.
        /// </summary>
        private void UpdateSecretPortraitTransparencies()
        {
            if (WispManager.SecretPortraitPieceHubWorldTransparencies != null)
            {
                // Fading pauses while the player is being drawn or a loading screen is up, but the
                // current values are still applied below.
                if (GameWorld.player.state != PlayerState.BeingDrawn && !GameWorld.screens.ContainsLoadingScreen())
                {
                    int numPlayerPicked
                        = WispManager.GetNumberOfPickedUpWisps();

                    for (int i = 0; i < WispManager.SecretPortraitPieceHubWorldTransparencies.Length; i++)
                    {
                        if (i < numPlayerPicked)
                        {
                            if (WispManager.SecretPortraitPieceHubWorldTransparencies[i] < 1f)
                            {
                                // t becomes min(1, t × 1.005 + 0.005), so from 0 it goes 0.005,
                                // 0.010025, and so on; t after n steps is 1.005^n - 1, which
                                // reaches 1 after about 139 frames.
                                WispManager.SecretPortraitPieceHubWorldTransparencies[i] =
                                    Math.Min(1f, WispManager.SecretPortraitPieceHubWorldTransparencies[i] * 1.005f + 0.005f);
                            }
                        }
                    }
                }
                // Copies the first seven entries of the shared array onto the seven pieces.
                for (int i = 0; i < 7; i++)
                {
                    secretPortraitPieces[i].Transparency = WispManager.SecretPortraitPieceHubWorldTransparencies[i];
                }
            }
            else
            {
                for (int i = 0; i < 7; i++)
                {
                    secretPortraitPieces[i].Transparency = 0f;
                }
            }
        }
        #endregion

        /// <summary>
        /// Zero off the bridge. On the bridge, TryMaintainPlayerPosition adds this offset to its
        /// warp and flip thresholds.
        /// </summary>
        public Vector2 GetCameraOffsetVector()
        {
            if (!IsPlayerOnTheBridge()) return Vector2.Zero;
            return new Vector2(4450, 3000) + Finale.GlobalOffset;
        }

        /// <summary>
        /// Sets the hub music and finale music volumes from the player's position. Nothing changes
        /// before clock 50000000, and both cases that end up at the bottom mute the finale music.
        /// </summary>
        private void MaintainMusicVolume()
        {
            bool flag = IsPlayerOnTheBridge();
            if (Clock.GameClock.Now > 50000000L)
            {
                if (!flag || !this.theBridge.hasExploaded)
                {
                    // This branch covers the basement (Y above 840) and the bridge before it has
                    // exploded.
                    if (GameWorld.player.body.Position.Y > 840f || flag)
                    {
                        if (!flag)
                        {
                            if (HubWorld.finaleMusic != null && !HubWorld.finaleMusic.IsDisposed)
                            {
                                HubWorld.finaleMusic.Volume = 0f;
                            }
                            GameWorld.audioManager.IsInBridgeMusicMode = false;
                            // In the basement the hub music fades out over 500 units to the right
                            // of X 628: X 628 gives 1, X 878 gives 0.5, and X 1128 or more gives
                            // 0.
                            GameWorld.audioManager.MusicVolumeMultiplier = 1f - MathHelper.Clamp((GameWorld.player.body.Position.X - 628f) / 500f, 0f, 1f);
                            return;
                        }
                        GameWorld.audioManager.MusicVolumeMultiplier = 0f;
                        GameWorld.audioManager.IsInBridgeMusicMode = !this.theBridge.hasExploaded;
                        if (HubWorld.finaleMusic == null || HubWorld.finaleMusic.IsDisposed)
                        {
                            HubWorld.finaleMusic = GameWorld.audioManager.PlaySound(true, SoundType.FinaleMusic, 1f, 0f, 0f, true).Value.SoundEffectInstance;
                        }
                        if (HubWorld.finaleMusic == null || this.theBridge.hasExploaded)
                        {
                            return;
                        }
                        // Finale volume is half the music volume, times the backtrack multiplier,
                        // rising over the 500 units before X 57600: X 57100 gives 0, X 57350 half,
                        // and 57600 or more full.
                        HubWorld.finaleMusic.Volume = (0.5f * GameWorld.audioManager.MusicVolume) * GameWorld.audioManager.TimeBacktrackMusicVolumeMulitplier *
                            (1f - MathHelper.Clamp((57600f - GameWorld.player.body.Position.X) / 500f, 0f, 1f));
                        return;
                    }
                    else if (GameWorld.player.state != PlayerState.Sleeping && GameWorld.player.state != PlayerState.WakingUp)
                    {
                        GameWorld.audioManager.MusicVolumeMultiplier += 0.01f;
                        GameWorld.audioManager.MusicVolumeMultiplier = Math.Min(1f, GameWorld.audioManager.MusicVolumeMultiplier);
                        return;
                    }
                    return;
                }
            }
            if (HubWorld.finaleMusic != null && !HubWorld.finaleMusic.IsDisposed)
            {
                HubWorld.finaleMusic.Volume = 0f;
            }
        }

        /// <summary>
        /// Gives the falling apple's offset from the animation position for a frame, plus the
        /// frame's centre as origin. The 325 and 500 constants cancel out, leaving (w/2 - originX,
        /// h/2 - originY) × 0.4 minus the apple's head draw offset. For example, a 40 by 60 frame
        /// with origin (10, 10) gives (4, 8) before that offset. The 0.4 matches the factor Draw
        /// passes to AppleFall.Draw.
        /// </summary>
        public void GetFallingAppleLocationAndOrigin(ref Vector2 location, ref Vector2 origin, int index, bool colored)
        {
            ImageType imageType = colored ? ImageType.AppleFallColored : ImageType.AppleFallUncolored;
            Rectangle rectangle = TextureStatic.GetClipRectangle(imageType, index).Value;
            Vector2 vector = TextureStatic.GetOrigin(imageType, index);
            Vector2 vector2 = new Vector2(		325f - vector.X + (float)rectangle.Width * 0.5f, 
                                                500f - vector.Y + (float)rectangle.Height * 0.5f);
            location = ((new Vector2(-325f, -500f) + vector2) * 0.4f) - Apple.AppleThatFallsOnHeadDrawOffset;
            origin = new Vector2((float)rectangle.Width * 0.5f, (float)rectangle.Height * 0.5f);
        }

        /// <summary>
        /// Keeps the world state consistent with progress every frame while the player is off the
        /// bridge.
        /// </summary>
        private void CheckConfiguration()
        {
            if (LevelTimesManager.HasCompletedWorld(3))
            {
                Loader.LoadWhite();
            }

            // Before world 3 is completed, inversion is undone: gravity plane 0 is flipped back
            // and the player is set upright.
            if (!LevelTimesManager.HasCompletedWorld(3) && GameWorld.player.body.Inverted)
            {
                base.physicsSimulator.Gravity[0] *= -1f;
                GameWorld.player.body.Inverted = false;
            }

            if (!LevelTimesManager.HasCompletedWorld(1))
            {
                TimeBacktracker.ForcedDisabled();
            }
        }

        /// <summary>
        /// Once the top door opening has been shown, doors 2 and 3 are held open every frame (door
        /// 3 not in trial mode). Otherwise, with dark worlds enabled, both are held shut, and with
        /// dark worlds disabled the doors are left as they are.
        /// </summary>
        private void MaintainDoorLocks()
        {
            if (HubWorld.HasShownTopDoorOpening)
            {
                World2Door.IsOpen = true;
                if (!GameWorld.IsInTrialMode)
                {
                    World3Door.IsOpen = true;
                }
            }
            else if (GameWorld.EnableDarkWorlds)
            {
                World2Door.IsOpen = false;
                World3Door.IsOpen = false;
            }
        }
        /// <summary>
        /// Handles every teleport: the wrap-around seams, the basement-to-bridge jump and its
        /// return, and the vertical flip at the top. During time backtracking the rewound position
        /// is kept, and only the camera is shifted when a Warp1 jump is undone.
        /// </summary>
        private void TryMaintainPlayerPosition()
        {
            if (!TimeBacktracker.IsActive())
            {
                Vector2 cameraOffsetVector = this.GetCameraOffsetVector();
                if (!IsPlayerOnTheBridge() || this.theBridge.HasWokeUp())
                {
                    // Leaving the top (Y below -800, plus the bridge offset) triggers a flip, no
                    // more than once per 10000000 clock units.
                    if (GameWorld.player.body.Position.Y < -800f + cameraOffsetVector.Y && this.lastVerticalFlipTime + 10000000L < Clock.GameClock.Now)
                    {
                        this.lastVerticalFlipTime = Clock.GameClock.Now;
                        float rot = GameWorld.player.body.Rotation;
                        // Adding 1000 full turns (6283.1855) keeps the value positive before the
                        // modulo, so rot = (rotation + 3π/2) mod 2π.
                        rot = (rot + 4.712389f + 6283.1855f) % 6.2831855f;
                        if (GameWorld.player.body.Position.Y < -1500f + cameraOffsetVector.Y)
                        {
                            GameWorld.player.body.Position = new Vector2(GameWorld.player.body.Position.X, GameWorld.player.body.Position.Y + 500f);
                        }
                        // rot is below π exactly when the rotation lies between π/2 and 3π/2. The
                        // new rotation is then π minus the old one: π becomes 0, and 3π/4 becomes
                        // π/4. Gravity is re-aimed at the new rotation plus 3π/2, adding π when
                        // the player is inverted, and keeps its length.
                        if (rot < 3.1415927f)
                        {
                            rot *= -1f;
                            GameWorld.player.body.Rotation = (rot + 1.5707964f + 6283.1855f) % 6.2831855f;
                            float len = physicsSimulator.Gravity[0].Length();
                            physicsSimulator.Gravity[0] = TheBridge.Mathematics.RotationHelper.AngleToVector2(GameWorld.player.body.Rotation + 4.712389f + (GameWorld.player.body.Inverted ? 3.1415927f : 0f)) * len;
                        }
                    }
                    // The basement exit at bottom right jumps to the bridge. AppleTree statics are
                    // reset and the method returns, so no other warp runs in the same frame.
                    if (GameWorld.player.body.Position.Y > 1151f + cameraOffsetVector.Y && GameWorld.player.body.Position.X > 1350f + cameraOffsetVector.X)
                    {
                        GameWorld.player.body.Position += HubWorld.Warp3Offset;
                        GameWorld.player.shadow.TemporarilyDrawSync();
                        HubCameraOverride.Shift(HubWorld.Warp3Offset);
                        this.camera.ForceSetTargetPosition();

                        physicsSimulator.WakeAllBodies();

                        AppleTree.ResetStatics();
                        this.numerOfWarpsToTheLeft = 0;
                        return;
                    }
                    else if (this.enableFakeTree && GameWorld.player.body.Position.X < -5667f + cameraOffsetVector.X)
                    {
                        // Apples and leaves are handled before the player moves, because
                        // WarpOrKillApplesAndLeafs uses the camera position from before the jump.
                        // The move is shifted by the same offset as the player, so the view does
                        // not visibly jump.
                        WarpOrKillApplesAndLeafs(HubWorld.Warp1Offset, IsPlayerOnTheBridge() ? this.theBridge.appleTree : this.appleTree);
                        GameWorld.player.body.Position += HubWorld.Warp1Offset;
                        GameWorld.player.shadow.TemporarilyDrawSync();
                        HubCameraOverride.Shift(HubWorld.Warp1Offset);
                        this.camera.ForceSetTargetPosition();
                        physicsSimulator.WakeAllBodies();
                        this.numerOfWarpsToTheLeft++;
                    }
                    else if (GameWorld.player.body.Position.X < -5722 + cameraOffsetVector.X)
                    {
                        // Without the fake tree, the left edge wraps to the right side, for
                        // example X -5725 becomes 2101.
                        WarpOrKillApplesAndLeafs(-HubWorld.Warp2Offset, IsPlayerOnTheBridge() ? this.theBridge.appleTree : this.appleTree);
                        GameWorld.player.body.Position -= HubWorld.Warp2Offset;
                        GameWorld.player.shadow.TemporarilyDrawSync();
                        HubCameraOverride.Shift(-HubWorld.Warp2Offset);
                        this.camera.ForceSetTargetPosition();
                        physicsSimulator.WakeAllBodies();
                        this.numerOfWarpsToTheLeft = 0;
                    }
                    // The right edge wraps to the left side, and the fake tree is switched off.
                    if (GameWorld.player.body.Position.X > 2337 + cameraOffsetVector.X)
                    {
                        WarpOrKillApplesAndLeafs(HubWorld.Warp2Offset, IsPlayerOnTheBridge() ? this.theBridge.appleTree : this.appleTree);
                        GameWorld.player.body.Position += HubWorld.Warp2Offset;
                        GameWorld.player.shadow.TemporarilyDrawSync();
                        HubCameraOverride.Shift(HubWorld.Warp2Offset);
                        this.camera.ForceSetTargetPosition();
                        physicsSimulator.WakeAllBodies();
                        this.enableFakeTree = false;
                        this.numerOfWarpsToTheLeft = 0;
                    }
                    // Re-enables the fake tree once X lies between -5445 and 2082. A Warp2 landing
                    // at -5426 (from 2400) re-enables it in the same frame, while a landing at
                    // -5486 (from 2340) waits until the player walks right past -5445. The
                    // special-case call only clears apples and leaves at the far side of the Warp1
                    // seam.
                    if (GameWorld.player.body.Position.X > -5445 + cameraOffsetVector.X && GameWorld.player.body.Position.X <= 2082f + cameraOffsetVector.X && !this.enableFakeTree)
                    {
                        this.enableFakeTree = true;
                        WarpOrKillApplesAndLeafs(HubWorld.Warp1Offset, IsPlayerOnTheBridge() ? this.theBridge.appleTree : this.appleTree, true);
                    }
                }
                // On the bridge, moving left of X 56680 undoes the Warp3 jump. This check is not
                // shifted by the camera offset.
                if (IsPlayerOnTheBridge() && GameWorld.player.body.Position.X < 56680f)
                {
                    GameWorld.player.body.Position -= HubWorld.Warp3Offset;
                    GameWorld.player.shadow.TemporarilyDrawSync();
                    HubCameraOverride.Shift(-HubWorld.Warp3Offset);
                    this.camera.ForceSetTargetPosition();
                    physicsSimulator.WakeAllBodies();
                    this.numerOfWarpsToTheLeft = 0;
                }
            }
            else
            {
                // While backtracking, if the previous X was to the right of -2727 (3440 - 5667 -
                // 500) and the player is now to the left of -5167, the rewind undid a Warp1 jump.
                // Only the camera is shifted back and the counter decremented, because the rewound
                // position is already correct.
                if (this.previousPlayerPosition.X > HubWorld.Warp1Offset.X - 5667f - 500f && GameWorld.player.body.Position.X < -5167f)
                {
                    HubCameraOverride.Shift(-HubWorld.Warp1Offset);
                    GameWorld.player.shadow.TemporarilyDrawSync();
                    this.camera.ForceSetTargetPosition();
                    physicsSimulator.WakeAllBodies();
                    this.numerOfWarpsToTheLeft--;
                }
            }
            this.previousPlayerPosition = GameWorld.player.body.Position;
        }
        private void WarpOrKillApplesAndLeafs(Vector2 warpOffset, AppleTree appleTreeToUse)
        {
            WarpOrKillApplesAndLeafs(warpOffset, appleTreeToUse, false);
        }
        /// <summary>
        /// Before a warp, kills apples and fades leaves within about 570 units (the square root of
        /// 325000) of where the camera will land, skipping apples near their spawn tree. Then,
        /// unless this is the fake-tree special case, it moves enabled apples and leaves within 570
        /// units of the current camera by the warp offset, so they travel with the player.
        /// </summary>
        private void WarpOrKillApplesAndLeafs(Vector2 warpOffset, AppleTree appleTreeToUse, bool enableFakeTreeSpecialCase)
        {
            // The camera position after the warp: objects already there would duplicate what is
            // carried across.
            Vector2 vector = this.camera.Position + warpOffset;
            if (fallingApple != null && !fallingApple.IsCloseToSpawnTree(enableFakeTreeSpecialCase) && (fallingApple.body.Position - vector).LengthSquared() < 325000f)
            {
                fallingApple.IsKilled = true;
            }
            if (appleTreeToUse.apples != null)
            {
                for (int i = 0; i < appleTreeToUse.apples.Length; i++)
                {
                    Apple apple = appleTreeToUse.apples[i];
                    if (!apple.IsCloseToSpawnTree(enableFakeTreeSpecialCase) && (apple.body.Position - vector).LengthSquared() < 325000f)
                    {
                        apple.IsKilled = true;
                    }
                }
            }
            for (int j = 0; j < appleTreeToUse.activeLeafs.Count; j++)
            {
                Leaf leaf = appleTreeToUse.activeLeafs[j];
                if ((leaf.Position - vector).LengthSquared() < 325000f)
                {
                    // Setting the fade time 30000000 in the past makes the leaf's fade count as
                    // already that far along.
                    leaf.transparencyFadeTime = Clock.GameClock.BacktrackNow - 30000000L;
                }
            }

            // In the special case nothing is carried, because the player is not moving.
            if (!enableFakeTreeSpecialCase)
            {
                Vector2 vector2 = this.camera.Position;
                if (fallingApple != null && fallingApple.body.Enabled && (fallingApple.body.Position - vector2).LengthSquared() < 325000f)
                {
                    fallingApple.body.Position += warpOffset;
                }
                if (appleTreeToUse.apples != null)
                {
                    for (int k = 0; k < appleTreeToUse.apples.Length; k++)
                    {
                        Apple apple2 = appleTreeToUse.apples[k];
                        if (apple2.body.Enabled && (apple2.body.Position - vector2).LengthSquared() < 325000f)
                        {
                            apple2.body.Position += warpOffset;
                        }
                    }
                }
                for (int l = 0; l < appleTreeToUse.activeLeafs.Count; l++)
                {
                    Leaf leaf2 = appleTreeToUse.activeLeafs[l];
                    if ((leaf2.Position - vector2).LengthSquared() < 325000f)
                    {
                        leaf2.Position += warpOffset;
                    }
                }
            }
        }

        /// <summary>
        /// The bridge area is anything right of X 50000; Warp3 lands the player beyond 56800. A
        /// null player or body counts as off the bridge.
        /// </summary>
        public static bool IsPlayerOnTheBridge()
        {
            return GameWorld.player != null && GameWorld.player.body != null && GameWorld.player.body.Position.X > 50000f;
        }

        /// <summary>
        /// Rotates gravity from trigger input. In the basement to the right of X 720, below Y 1151,
        /// it forces gravity down instead. The Offset plane is used while the player is inside the
        /// gravity plane controller.
        /// </summary>
        private void TryRotateGravity()
        {
            if (GameWorld.player.body.Position.X > 720f && GameWorld.player.body.Position.Y > 1151f && !HubWorld.IsPlayerOnTheBridge())
            {
                RotationHelper.ForceGravityDown(0.5f);
                return;
            }
            if (!TimeBacktracker.IsActive() && GameWorld.player != null && GameWorld.controller != null && StartScreen.HasStartedGame)
			{
				GravityPlane dimension = GravityPlane.Normal;
				if (GravityPlaneController.ContainsPlayer)
				{
					dimension = GravityPlane.OffsetVector;
				}
				// Rotation is capped until world 1 is completed, and always while the player
				// sleeps.
				bool capRotation = !LevelTimesManager.HasCompletedWorld(1) || GameWorld.player.state == PlayerState.Sleeping;
				if (GameWorld.player.body != null)
				{
					// When returning from the finale, nothing rotates until the clock passes
					// 50000000.
					if (!this.ProcessingFromFinishingFinale || Clock.GameClock.Now > 50000000L)
					{
						bool flag2 = true;
						if (capRotation)
						{
							// Gravity outside 4.5642 to 4.8606 is snapped back to the nearest
							// bound, and input is ignored that frame unless the player is
							// inverted.
							float gravityAngle = RotationHelper.Vector2ToAngle(base.physicsSimulator.Gravity[(int)dimension].X, base.physicsSimulator.Gravity[(int)dimension].Y);
							if (gravityAngle > 4.8606f)
							{
								flag2 = false;
								RotationHelper.ForceGravity(RotationHelper.AngleToVector2(4.8606f));
							}
							if (gravityAngle < 4.5642f)
							{
								flag2 = false;
								RotationHelper.ForceGravity(RotationHelper.AngleToVector2(4.5642f));
							}
						}
						if (flag2 || GameWorld.player.body.Inverted)
						{
							if (GameWorld.player.CanMove() || GameWorld.player.state == PlayerState.Sleeping)
							{
								// Left trigger minus right trigger, both as absolute values. A
								// full left trigger gives 1, which rotates by 0.01 per frame; a
								// full right trigger rotates the other way.
								float num = Math.Abs(GameWorld.controller.Contains(ActionType.LeftTrigger)) - Math.Abs(GameWorld.controller.Contains(ActionType.RightTrigger));
								if (num > 0f)
								{
									// When capped, positive input rotates only while the angle is
									// still below MaxCappedGravityRotation.
									if (!capRotation || (capRotation && RotationHelper.Vector2ToAngle(base.physicsSimulator.Gravity[(int)dimension].X, base.physicsSimulator.Gravity[(int)dimension].Y) < HubWorld.MaxCappedGravityRotation))
									{
										base.physicsSimulator.RotateGravity(0.01f * num, dimension);
									}
									// IsGravityRotating is set whenever there is input on the
									// Normal plane, even if the cap stopped the rotation.
									if (dimension != GravityPlane.OffsetVector)
									{
										this.IsGravityRotating = true;
									}
								}
								if (num < 0f)
								{
									if (!capRotation || (capRotation && RotationHelper.Vector2ToAngle(base.physicsSimulator.Gravity[(int)dimension].X, base.physicsSimulator.Gravity[(int)dimension].Y) > HubWorld.MinCappedGravityRotation))
									{
										base.physicsSimulator.RotateGravity(0.01f * num, dimension);
									}
									if (dimension != GravityPlane.OffsetVector)
									{
										this.IsGravityRotating = true;
									}
								}
							}
						}
					}
				}
			}
        }

        /// <summary>
        /// Zero when no cutscene is playing; otherwise the offset for the current frame.
        /// </summary>
        public static Vector2 GetAppleFallDrawOffset()
        {
            if (HubWorld.AppleFall == null)
            {
                return Vector2.Zero;
            }
            return HubWorld.GetAppleFallDrawOffset(HubWorld.AppleFall.CurrentIndex);
        }

        public static Vector2 GetAppleFallDrawOffset(int frame)
        {
            // From frame 16 on, (frame - 7) / 7 is at least 9/7, so the clamp gives 1 and the
            // offset is always (0, 18); earlier frames give zero.
            if (frame < 16) return Vector2.Zero;
            return new Vector2(0f, 18f * MathHelper.Clamp((frame - 7) / 7f, 0f, 1f));
        }

        /// <summary>
        /// Draws the hub and the bridge. The first Draw renders both, and after that only the one
        /// the player is in. Object lists are gated by the same progress checks as Update.
        /// </summary>
        public override void Draw()
        {
            // Covers a Draw that comes before any Update has set the camera.
            if (!hasUpdatedCamera)
            {
                HubCameraOverride.Update(camera, GetCameraOffsetVector());
                hasUpdatedCamera = true;
            }

            base.Draw();
            if (this.ProcessingFromFinishingFinale)
            {
                // A full-screen black overlay at layer 0.99995: fully opaque until 50000000 after
                // lastTreeNotLoadedGCTime, then fading linearly to clear over the next 60000000.
                Drawer.Draw(TextureStatic.Get(ImageType.BlankWhite), this.camera.Position - Drawer.Center, null, Color.Black * (1f - MathHelper.Clamp(((Clock.GameClock.Now - this.lastTreeNotLoadedGCTime) - 50000000f) / 60000000f, 0f, 1f)), 0f, Vector2.Zero, this.camera.Scale * 100f, SpriteEffects.None, 0.99995f);
            }
            if (this.fallingApple != null)
            {
                this.fallingApple.Draw();
            }
            if (IsPlayerOnTheBridge() || !this.hasDrawn)
            {
                this.theBridge.Draw();
            }
            if (!IsPlayerOnTheBridge() || !this.hasDrawn)
            {
                #region Draw Objects
                if (LevelTimesManager.HasCompletedWorld(1))
                {
                    foreach (LevelObject levelObject in this.afterWorld1objects)
                    {
                        levelObject.Draw();
                    }
                }

                if (LevelTimesManager.HasCompletedWorld(3))
                {
                    foreach (LevelObject levelObject in this.afterWorld3objects)
                    {
                        levelObject.Draw();
                    }
                }

                if (LevelTimesManager.HasCompletedWorld(4))
                {
                    foreach (LevelObject levelObject in this.afterWorld4objects)
                    {
                        levelObject.Draw();
                    }
                }
                if (GameWorld.HasWonGame)
                {
                    foreach (LevelObject levelObject in this.endObjects)
                    {
                        levelObject.Draw();
                    }
                    // The second end group sits beyond the Warp1 seam and shows only together with
                    // the fake tree.
                    if (this.enableFakeTree)
                    {
                        foreach (LevelObject levelObject in this.endConfig2Objects)
                        {
                            levelObject.Draw();
                        }
                    }
                }

                if (HubWorld.AppleFall != null)
                {
                    // Reaching frame 22 here is what lets Update release the physical apple.
                    if (HubWorld.AppleFall.CurrentIndex >= 22)
                    {
                        this.appleDrawResolved = true;
                        HubWorld.AppleFall.CurrentIndex = 22;
                    }
                    HubWorld.AppleFall.Draw(HubWorld.GetAppleFallDrawOffset(), 1f, 0.4f, 0.86f);
                }

                // The fake tree is drawn only when the camera is left of X -5000, near the Warp1
                // seam where the copy is visible.
                if (this.enableFakeTree && camera.Position.X < -5000)
                {
                    this.fakeTreeBottom.Draw();
                    this.fakeTreeTop.Draw();
                    this.fakeTreeCover.Draw();
                }
                #endregion
            }

            HubBackgroundDisplay.Draw(camera, this.backgroundDrawOffset);     

            this.hasDrawn = true;
        }
        #endregion
    }
}
