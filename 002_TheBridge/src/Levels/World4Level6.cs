/*
 * Builds one puzzle room, a sliding block, rolling death balls and three interleaved platform sets
 * (left, right, horizontal), and runs it each frame. The player and balls each collide with one
 * set at a time, and trigger regions switch that set as they pass. The constructor plays a camera
 * fly-through, then calls AddGoal, SetPlayerSpawnPoint, AddStaticPlatforms, AddNonStaticBlocks and
 * AddAdditionalLevelObjects in that order, since each step uses fields the earlier ones filled.
 * Reset then assigns the starting sets. Update reads block, ball and player positions to toggle
 * regions, push bodies, guard the player and ease the rotation speed cap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TheBridge.Audio;
using TheBridge.Audio.Enums;
using TheBridge.Cameras;
using TheBridge.GameElements;
using TheBridge.Input;
using TheBridge.Input.Enums;
using TheBridge.Levels.Enums;
using TheBridge.Levels.LevelActionDelegates;
using TheBridge.LevelObjects;
using TheBridge.LevelObjects.Gravity;
using TheBridge.LevelObjects.Mechanics;
using TheBridge.LevelObjects.Mechanics.Enums;
using TheBridge.LevelObjects.Platforms.Death;
using TheBridge.LevelObjects.Platforms.Standard;
using TheBridge.LevelObjects.SceneryObjects;
using TheBridge.Mathematics;
using TheBridge.Mathematics.AreaRegions;
using TheBridge.Rendering;
using TheBridge.Screens;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using TheBridge.LevelObjects.PhysicalObjects;
using TheBridge.Clock;

namespace TheBridge.Levels
{
	/// <summary>
	/// GameWorld.EnableDarkWorlds is read at construction, where it picks positions, gravity planes
	/// and extra objects, and again in Reset and Update. Those readings must agree, because ball2
	/// is only created when the flag was set during AddNonStaticBlocks, and the dark-world branch
	/// of Update uses ball2 without a null check.
	/// </summary>
	class World4Level6 : LevelBase
	{
		/// <summary>
		/// Both lists hold trigger regions at (780, 1162) on the left set, kept out of the general
		/// regions so Update can switch their detection from the block's X. blockLeftETRs are
		/// enabled once the block is below X 1000. antiBlockLeftETRs are enabled only while the
		/// block is at X 1083 or beyond.
		/// </summary>
		List<EscherianTriggerRegion> blockLeftETRs;
		List<EscherianTriggerRegion> antiBlockLeftETRs;

		//Blocks
		Block block;
		/// <summary>
		/// Two six-by-one boxes that bracket the block's path from above and below. Reset makes the
		/// player and balls ignore them, and the two decorative death balls also ignore them, so
		/// among the bodies set up here only the block is stopped by them.
		/// </summary>
		Platform blockHuggerTop, blockHuggerBottom;

		//Orbs
		DeathBall ball, ball2;
		/// <summary>
		/// Holds ball and, in the dark world, ball2. The two decorative death balls are not added
		/// here, so the fall-off check, the top retention toggle and the NeverKillPlayer updates in
		/// Update never see them.
		/// </summary>
		List<DeathBall> balls;

		//Platforms
		List<PhysicalBody> leftPlatforms, rightPlatforms, horizontalPlatforms;

		//AntiPlatforms
		List<PhysicalBody> antiLeftPlatforms, antiRightPlatforms, antiHorizontalPlatforms;

		//Permanent blocks
		PhysicalBody rightPermablock, rightPermablockTop, leftPermablock;

		//Oters
		Platform intermediateShadowHelperBlock;
		/// <summary>
		/// The buttons built in AddNonStaticBlocks read goal.GoalLocks, so AddGoal has to run
		/// before it.
		/// </summary>
		Goal goal;

		//Silhoutte mini menaces
		List<PhysicalBody> miniMenaceHelpers;

		/// <summary>
		/// The one overlay whose depth changes at run time: Update moves it between 0.4001 and
		/// 0.92499 depending on whether a body near (883, 847) has left the left set.
		/// </summary>
		SingleImageScenery horizontalCoverup;

		/// <summary>
		/// Update recomputes IsOn every frame from the block's X, so any value set elsewhere is
		/// overwritten on the next frame.
		/// </summary>
		ShadowIgnoreTriggerRegion sirWhenBlockIsRight;

		/// <summary>
		/// The retention region over the top shaft. Update re-enables it every frame and then
		/// disables it for that frame if any tracked ball is above Y 515.
		/// </summary>
		PlayerRetentionRegion topPRR;

		/// <summary>
		/// The 0.0075 passed to the base is the same value Update uses as its starting speedCap
		/// each frame. The gravity vector passed is (1, 0) in the dark world and (0, 1) otherwise.
		/// </summary>
		public World4Level6()
			: base(LevelTitle.World4Level6, 0.0075f, GameWorld.EnableDarkWorlds ? new Vector2(1f, 0f) : new Vector2(0, 1f))
		{
			// Shadow work stays stopped across the whole build and is resumed at the end. Reset,
			// called below, has its own stop and resume pair, so the thread is already running
			// again once Reset returns, before the song loads.
			ShadowDisplay.StopThread(); //Don't need to worry about shadows at all right now - we're reloading our breath!

			//Prepare all graphics
			Loader.LoadWhite();

			// The final cinematic entry in both worlds returns to this point, so the fly-through
			// ends where the camera starts.
			Vector2 cameraAim = new Vector2(810f, 940f);

			camera = new Camera(cameraAim, 1335f);

			//Cinematic
			if (!TheBridge.GameElements.GameWorld.EnableDarkWorlds)
			{
				// Each stop appears in two consecutive entries. In order, the stops are the ball's
				// light-world start (1202.253, 1574.033), the block's start (688.015, 1266.897),
				// the goal (922, 295) and the light-world spawn (599.9542, 1565.219). The sequence
				// then ends on cameraAim.
				camera.cinematics.Add(new Vector2(1202.253f, 1574.033f), 0f, 2.5f, 0f);
				camera.cinematics.Add(new Vector2(1202.253f, 1574.033f), 0f, 2.5f, 1.2f);
				camera.cinematics.Add(new Vector2(688.015f, 1266.897f), 0f, 2.0f, 1.2f);
				camera.cinematics.Add(new Vector2(688.015f, 1266.897f), 0f, 2.0f, 1.0f);
				camera.cinematics.Add(new Vector2(922f, 295f), 0f, 2.5f, 1.25f);
				camera.cinematics.Add(new Vector2(922f, 295f), 0f, 2.5f, 0.7f);
				// Count is read before the next Add, so it names the entry about to be added. Six
				// entries exist at this point, so frame 6 (zero-based) is the third goal entry.
				camera.cinematics.DoorUnlockFrame = camera.cinematics.Count;
				camera.cinematics.Add(new Vector2(922f, 295f), 0f, 2.5f, 0.5f);
				camera.cinematics.Add(new Vector2(599.9542f, 1565.219f), 0f, 2.5f, 1.25f);
				camera.cinematics.Add(cameraAim, 0f, .53932595f, 1.5f);
			}
			else
			{
				// The dark-world tour visits the ball's dark start, the first button at (472,
				// 1620), ball2's start, the goal and the dark spawn (493.2201, 233.8591). Every
				// entry uses a rotation of π/2, where the light world uses 0.
				camera.cinematics.Add(new Vector2(1082.988f, 1525.227f), (float)Math.PI / 2f, 2.5f, 0f);
				camera.cinematics.Add(new Vector2(1082.988f, 1525.227f), (float)Math.PI / 2f, 2.5f, 1.5f);
				camera.cinematics.Add(new Vector2(472f, 1620f), (float)Math.PI / 2f, 2.5f, 1f);
				camera.cinematics.Add(new Vector2(472f, 1620f), (float)Math.PI / 2f, 2.5f, .8f);
				camera.cinematics.Add(new Vector2(470.9402f, 839.0824f), (float)Math.PI / 2f, 2.5f, .8f);
				camera.cinematics.Add(new Vector2(470.9402f, 839.0824f), (float)Math.PI / 2f, 2.5f, 1f);
				camera.cinematics.Add(new Vector2(922f, 295f), (float)Math.PI / 2f, 2.5f, 1f);
				camera.cinematics.Add(new Vector2(922f, 295f), (float)Math.PI / 2f, 2.5f, .4f);
				// Eight entries exist here, so frame 8 is flagged. That is again the entry after
				// the first two goal stops.
				camera.cinematics.DoorUnlockFrame = camera.cinematics.Count;
				camera.cinematics.Add(new Vector2(922f, 295f), (float)Math.PI / 2f, 2.5f, 1.5f);
				camera.cinematics.Add(new Vector2(493.2201f, 233.8591f), (float)Math.PI / 2f, 2.5f, .8f);
				camera.cinematics.Add(cameraAim, (float)Math.PI / 2f, .53932595f, 1.5f);
			}
			// Run is called only once both branches have filled the list, so the full sequence is
			// queued before it starts.
			camera.cinematics.Run();

			background = new BackgroundManager(this, ImageType.BackgroundSea);

			// AddNonStaticBlocks uses goal plus the hugger, permablock and shadow-helper
			// platforms. AddAdditionalLevelObjects uses the platform lists, ball and block. Reset
			// needs all of these, so reordering these calls leaves fields null where they are
			// used.
			AddGoal();
			SetPlayerSpawnPoint();
			AddStaticPlatforms();
			AddNonStaticBlocks();
			AddAdditionalLevelObjects();
			// Running Reset during construction makes the first attempt start from the same
			// collision sets and depths as any later restart.
			Reset();

			// The song is loaded under the same key that SongPlay then looks up, so the two
			// strings must match.
			GameWorld.audioManager.LoadSong("Water Prelude", @"Music\Water Prelude");
			GameWorld.audioManager.SongPlay("Water Prelude", true);

			ShadowDisplay.ResumeThread();

		}

		/// <summary>
		/// The goal sits at (922, 295), the point the cinematics pause on, turned by π. The count
		/// argument is 2 in the dark world and 1 otherwise, matching the buttons: one button is
		/// always wired to GoalLocks[0], and a second to GoalLocks[1] exists only in the dark
		/// world.
		/// </summary>
		public override void AddGoal()
		{
			base.AddGoal();
			LevelObjects.Add(goal = new Goal(this, new Vector2(922f, 295f), (float)Math.PI, 0.1f, LevelManager.GetNextLevel(levelTitle), GameWorld.EnableDarkWorlds ? ImageType.DarkBridge : ImageType.Bridge, false, !GameWorld.EnableDarkWorlds, GameWorld.EnableDarkWorlds ? 2 : 1, new Vector2(-8f, 24f)));
		}
		public override void AddNonStaticBlocks()
		{
			base.AddNonStaticBlocks();
			// The block starts at (1088.985, 1266.897) in the dark world and (688.015, 1266.897)
			// otherwise, with the same Y in both. It is on GravityPlane.PlaneA only in the light
			// world, which is the world where the GravityPlaneController is given the block.
			DynamicBodies.Add(block = new Block(this, 0.82f, GameWorld.EnableDarkWorlds ? new Vector2(1088.985f, 1266.897f) : new Vector2(688.015f, 1266.897f), 0f, ImageType.W4LDBlockCollide, ImageType.Blank, GameWorld.EnableDarkWorlds ? GravityPlane.Normal : GravityPlane.PlaneA, new MovementSoundData(SoundType.WallMoving, SoundType.WallStop, 500f, 80f, 500f), 0f, 0f, 0f, 1f, Vector2.Zero, 282f, new Color(170, 170, 170), 0.81505f));
			block.ExpectedSmashForceVector = new Vector2(1f, 0f);
			block.BlockBlueOverlay = ImageType.W4LDBlockBlue;
			block.IgnoreETRs = true; //Skip this block on path backtracks - we handle this with our own version of a path backtrack

			// The two shadows swap the same pair of block positions. The first goes from the dark
			// start to the light start, the second the reverse, and each has its own pair of
			// points, depth and image.
			LevelObjects.Add(new BlockShadow(this, 0.81504f, block, new Vector2(1088.985f, 1266.897f), new Vector2(688.015f, 1266.897f), new Vector2(1371f, 1413f), new Vector2(1371f, 1648f), ImageType.W4LDBlockShadow));
			LevelObjects.Add(new BlockShadow(this, 0.81502f, block, new Vector2(688.015f, 1266.897f), new Vector2(1088.985f, 1266.897f), new Vector2(858f, 1417f), new Vector2(858f, 1417f), ImageType.W4LDBlockShadow2));
			// Thirteen offsets fill indices 0..12 along the direction (36, 40). For i = -7, index
			// 0 gets -0.763 × (36, 40) = (-27.468, -30.52). For i = 5, index 12 gets 0.545 × (36,
			// 40) = (19.62, 21.8). This assumes smashParticleOffsets holds at least 13 entries.
			for (int i = -7; i <= 5; ++i)
			{
				block.smashParticleOffsets[i + 7] = .109f * i * new Vector2(36f, 40f);
			}
			block.DisregardShadowLayerDepthCalculation = true;
			block.UseThisLayerDepthForShadowsIfNoOtherPlatformFound = true; //Without this, the player would get stuck in a shadow

			// This needs intermediateShadowHelperBlock, which AddStaticPlatforms creates; if it
			// were called later, the field would still be null here and this line would throw.
			intermediateShadowHelperBlock.IgnoreCollisionWith(block.body); //So that the shadow of the player doesn't get cut off anywheres

			// Every fixture of the block gets the same very high friction value, not just the
			// first one.
			for (int i = 0; i < block.body.FixtureList.Count; ++i)
			{
				block.body.FixtureList[i].Friction = 1000.4f;
			}

			// The list is created here rather than in the constructor, so it is rebuilt each time
			// this method runs.
			balls = new List<DeathBall>();

			// The first ball uses size 0.6 at (1082.988, 1525.227) on PlaneA in the dark world,
			// and 0.5 at (1202.253, 1574.033) on the Normal plane otherwise. These are the same
			// points the cinematics start on.
			DynamicBodies.Add(ball = new DeathBall(this, GameWorld.EnableDarkWorlds ? .6f : .5f, GameWorld.EnableDarkWorlds ? new Vector2(1082.988f, 1525.227f) : new Vector2(1202.253f, 1574.033f), 0f, GameWorld.EnableDarkWorlds ? GravityPlane.PlaneA : GravityPlane.Normal, false, GameWorld.EnableDarkWorlds));
			balls.Add(ball);
			if (TheBridge.GameElements.GameWorld.EnableDarkWorlds)
			{
				ball.UseBlueOverlay = true;
				// ball2 exists only in this branch. Reset and Update test it for null or only
				// touch it under the dark-world flag.
				DynamicBodies.Add(ball2 = new DeathBall(this, .15f, new Vector2(470.9402f, 839.0824f), -23.82376f, GravityPlane.Normal, true));
				balls.Add(ball2);
			}

			DeathBall deathBall;
			// Decorative death balls that never kill the player and are not in balls. This one
			// sits at (363.5, 1382.5), centred between the tall mini-menace boxes at X 309 and 418
			// and the wide ones at Y 1217 and 1548. It ignores the left permablock and huggers, so
			// it stays among those boxes.
			DynamicBodies.Add(deathBall = new DeathBall(this, .8651f, new Vector2(363.5f, 1382.5f), 0f, GravityPlane.PlaneA, false, false, 0.5f));
			deathBall.drawOffset = Vector2.Zero;
			deathBall.UseBlueOverlay = true;
			deathBall.NeverKillPlayer = true;
			leftPermablock.IgnoreCollisionWith(deathBall.body);
			blockHuggerBottom.IgnoreCollisionWith(deathBall.body);
			blockHuggerTop.IgnoreCollisionWith(deathBall.body);
			// The right-hand twin: its boxes are at X 1409 and 1513 and at Y 993 and 1324. It
			// ignores both right permablocks and the huggers. Its start is (1473.986, 1274.986) in
			// the dark world and (1461, 1158) otherwise, both inside that frame.
			DynamicBodies.Add(deathBall = new DeathBall(this, .9151f, GameWorld.EnableDarkWorlds ? new Vector2(1473.986f, 1274.986f) : new Vector2(1461f, 1158f), 0f, GravityPlane.Normal, true, false, 0.5f));
			deathBall.drawOffset = Vector2.Zero;
			deathBall.NeverKillPlayer = true;
			rightPermablock.IgnoreCollisionWith(deathBall.body);
			rightPermablockTop.IgnoreCollisionWith(deathBall.body);
			blockHuggerBottom.IgnoreCollisionWith(deathBall.body);
			blockHuggerTop.IgnoreCollisionWith(deathBall.body);

			// The button at (472, 1620) drives GoalLocks[0]. It is also a stop on the dark-world
			// camera tour. Its key block scenery sits below it at (504, 1715).
			LevelObjects.Add(new Button(this, 0.21f, new ILevelActionDelegate[] { new GoalLockingDelegate(goal.GoalLocks[0]) }, new Vector2(472f, 1620f), 0f, ImageType.ButtonFront, ImageType.ButtonBack, ImageType.ButtonMiddle));

			if (GameWorld.EnableDarkWorlds)
			{
				//Dark world has a second button
				LevelObjects.Add(new Button(this, 0.8151f, new ILevelActionDelegate[] { new GoalLockingDelegate(goal.GoalLocks[1]) }, new Vector2(1110f, 1620f), 0f, ImageType.ButtonFront, ImageType.ButtonBack, ImageType.ButtonMiddle));
			}
		}
		/// <summary>
		/// Fills the three platform sets and then derives each complementary set from the other
		/// two. Bodies not placed in any set are never touched by the collision loops in Reset, so
		/// they keep whatever collision they were built with.
		/// </summary>
		public override void AddStaticPlatforms()
		{
			base.AddStaticPlatforms();

			// leftPlatforms, rightPlatforms and horizontalPlatforms are disjoint, so each anti
			// list ends up as exactly the union of the other two.
			leftPlatforms = new List<PhysicalBody>();
			rightPlatforms = new List<PhysicalBody>();
			horizontalPlatforms = new List<PhysicalBody>();

			antiLeftPlatforms = new List<PhysicalBody>(); //Embeds for right/horizontal platforms
			antiRightPlatforms = new List<PhysicalBody>(); //Embeds for left/horizontal platforms
			antiHorizontalPlatforms = new List<PhysicalBody>(); //Embeds for left/right platforms

			//Block cage pieces
			PhysicalBodies.Add(blockHuggerTop = new Platform(this, 0f, new Vector2(899.0768f, 1162.8821f), 0f, BoxStatic.Get(BoxType.box6by1), false, true));
			// Both boxes are at X 899.0768. The top one at Y 1162.8821 and this one at Y 1371.082
			// sit about 104 units above and below the block's Y of 1266.897.
			PhysicalBodies.Add(blockHuggerBottom = new Platform(this, 0f, new Vector2(899.0768f, 1371.082f), 0f, BoxStatic.Get(BoxType.box6by1), false, true));

			// This local is reassigned for each outline so it can be added to a set right after
			// construction.
			Platform platform;

			// The runs of vertices a few units apart trace curved edges. The Vector2 after the
			// leading float acts as the body's position, as with intermediateShadowHelperBlock,
			// whose vertices are centred on zero. Here every point is shifted by (0, -84).
			PhysicalBodies.Add(platform = new Platform(this, .207f, new Vector2(0, -84), 0f, new Vertices(new Vector2[] {
				new Vector2(116f, 1761f),
				new Vector2(689f, 1761f),
				new Vector2(784f, 1761f),
				new Vector2(819f, 1761f),
				new Vector2(837f, 1761f),
				new Vector2(848f, 1761f),
				new Vector2(855f, 1761f),
				new Vector2(860f, 1761f),
				new Vector2(863f, 1761f),
				new Vector2(866f, 1761f),
				new Vector2(868f, 1761f),
				new Vector2(870f, 1761f),
				new Vector2(872f, 1761f),
				new Vector2(874f, 1761f),
				new Vector2(876f, 1761f),
				new Vector2(878f, 1761f),
				new Vector2(879f, 1763f),
				new Vector2(867f, 1780f),
				new Vector2(855f, 1794f),
				new Vector2(832f, 1817f),
				new Vector2(807f, 1838f),
				new Vector2(778f, 1858f),
				new Vector2(759f, 1869f),
				new Vector2(732f, 1882f),
				new Vector2(706f, 1892f),
				new Vector2(679f, 1900f),
				new Vector2(644f, 1907f),
				new Vector2(616f, 1910f),
				new Vector2(483f, 1910f),
				new Vector2(460f, 1910f),
				new Vector2(451f, 1910f),
				new Vector2(447f, 1910f),
				new Vector2(444f, 1910f),
				new Vector2(442f, 1910f),
				new Vector2(440f, 1910f),
				new Vector2(439f, 1958f),
				new Vector2(439f, 1963f),
				new Vector2(439f, 1966f),
				new Vector2(361f, 1967f),
				new Vector2(302f, 1967f),
				new Vector2(291f, 1967f),
				new Vector2(287f, 1967f),
				new Vector2(186f, 1915f),
				new Vector2(180f, 1912f),
				new Vector2(178f, 1911f),
				new Vector2(171f, 1847f),
				new Vector2(167f, 1815f),
				new Vector2(165f, 1800f),
				new Vector2(164f, 1793f),
				new Vector2(164f, 1790f),
				new Vector2(163f, 1786f),
				new Vector2(122f, 1765f)
				}), true, false));

			// This is leftPlatforms[0]. Update tests only this body's first fixture to decide
			// whether something has dropped the left set, so it has to stay a member that is
			// toggled with the rest.
			leftPlatforms.Add(platform);

			PhysicalBodies.Add(platform = new Platform(this, .207f, new Vector2(0, -84), 0f, new Vertices(new Vector2[] {
				new Vector2(839f, 1411f),
				new Vector2(951f, 1411f),
				new Vector2(970f, 1411f),
				new Vector2(977f, 1411f),
				new Vector2(981f, 1411f),
				new Vector2(984f, 1411f),
				new Vector2(986f, 1411f),
				new Vector2(988f, 1411f),
				new Vector2(987f, 1438f),
				new Vector2(983f, 1468f),
				new Vector2(935f, 1648f),
				new Vector2(925f, 1679f),
				new Vector2(916f, 1701f),
				new Vector2(903f, 1727f),
				new Vector2(891f, 1747f),
				new Vector2(880f, 1763f),
				new Vector2(872f, 1770f),
				new Vector2(778f, 1770f),
				new Vector2(762f, 1770f),
				new Vector2(756f, 1770f),
				new Vector2(753f, 1770f),
				new Vector2(751f, 1770f),
				new Vector2(749f, 1770f),
				new Vector2(748f, 1767f),
				new Vector2(819f, 1505f),
				new Vector2(834f, 1449f),
				new Vector2(838f, 1419f)}), true, false));

			// Second left outline: a slanted strip with the same (0, -84) shift as the floor.
			leftPlatforms.Add(platform);

			// This becomes rightPlatforms[0], the body Update checks to tell whether the player is
			// on the right set. Its outline is placed with no shift.
			PhysicalBodies.Add(platform = new Platform(this, .815f, new Vector2(0, 0), 0f, new Vertices(new Vector2[] {
				new Vector2(839f, 1327f),
				new Vector2(951f, 1327f),
				new Vector2(970f, 1327f),
				new Vector2(978f, 1327f),
				new Vector2(982f, 1327f),
				new Vector2(985f, 1327f),
				new Vector2(987f, 1327f),
				new Vector2(992f, 1361f),
				new Vector2(1046f, 1563f),
				new Vector2(1061f, 1619f),
				new Vector2(1068f, 1644f),
				new Vector2(1071f, 1655f),
				new Vector2(1072f, 1660f),
				new Vector2(1074f, 1666f),
				new Vector2(1075f, 1670f),
				new Vector2(1076f, 1673f),
				new Vector2(1076f, 1675f),
				new Vector2(1078f, 1677f),
				new Vector2(1397f, 1677f),
				new Vector2(1450f, 1677f),
				new Vector2(1470f, 1677f),
				new Vector2(1480f, 1677f),
				new Vector2(1486f, 1677f),
				new Vector2(1490f, 1677f),
				new Vector2(1493f, 1677f),
				new Vector2(1495f, 1677f),
				new Vector2(1497f, 1677f),
				new Vector2(1499f, 1677f),
				new Vector2(1501f, 1677f),
				new Vector2(1503f, 1677f),
				new Vector2(1498f, 1688f),
				new Vector2(1481f, 1713f),
				new Vector2(1468f, 1729f),
				new Vector2(1454f, 1744f),
				new Vector2(1434f, 1762f),
				new Vector2(1414f, 1777f),
				new Vector2(1393f, 1790f),
				new Vector2(1367f, 1803f),
				new Vector2(1337f, 1814f),
				new Vector2(1310f, 1821f),
				new Vector2(1284f, 1825f),
				new Vector2(1240f, 1826f),
				new Vector2(1214f, 1826f),
				new Vector2(1190f, 1824f),
				new Vector2(1161f, 1819f),
				new Vector2(1124f, 1809f),
				new Vector2(1095f, 1798f),
				new Vector2(1070f, 1786f),
				new Vector2(1038f, 1767f),
				new Vector2(1011f, 1747f),
				new Vector2(997f, 1735f),
				new Vector2(974f, 1712f),
				new Vector2(956f, 1691f),
				new Vector2(938f, 1666f),
				new Vector2(924f, 1643f),
				new Vector2(911f, 1617f),
				new Vector2(898f, 1584f),
				new Vector2(846f, 1394f),
				new Vector2(841f, 1364f),
				new Vector2(839f, 1341f)

			}), true, false));
			// The right set starts with this body. Reset makes ball collide with it and ignore
			// everything in antiRightPlatforms.
			rightPlatforms.Add(platform);

			// This becomes horizontalPlatforms[0], the body Update checks for the horizontal set.
			// It is also what ball2 is matched against in the dark world.
			PhysicalBodies.Add(platform = new Platform(this, .205f, new Vector2(0, -85), 0f, new Vertices(new Vector2[] {
				new Vector2(364f, 911f),
				new Vector2(420f, 911f),
				new Vector2(430f, 911f),
				new Vector2(434f, 911f),
				new Vector2(436f, 911f),
				new Vector2(438f, 911f),
				new Vector2(438f, 1107f),
				new Vector2(438f, 1140f),
				new Vector2(438f, 1152f),
				new Vector2(438f, 1158f),
				new Vector2(438f, 1162f),
				new Vector2(438f, 1165f),
				new Vector2(438f, 1167f),
				new Vector2(438f, 1169f),
				new Vector2(436f, 1171f),
				new Vector2(325f, 1171f),
				new Vector2(306f, 1171f),
				new Vector2(299f, 1171f),
				new Vector2(295f, 1171f),
				new Vector2(292f, 1171f),
				new Vector2(289f, 1169f),
				new Vector2(289f, 1104f),
				new Vector2(291f, 1075f),
				new Vector2(295f, 1049f),
				new Vector2(301f, 1023f),
				new Vector2(311f, 992f),
				new Vector2(321f, 968f),
				new Vector2(335f, 941f),
				new Vector2(346f, 923f),
				new Vector2(352f, 918f)}), true, false));

			horizontalPlatforms.Add(platform);

			// leftPermablock joins no set, so it stays collidable no matter which set the player
			// or a ball has switched to.
			PhysicalBodies.Add(leftPermablock = new Platform(this, .205f, new Vector2(0, -85), 0f, new Vertices(new Vector2[] {
				new Vector2(289f, 1162f),
				new Vector2(401f, 1162f),
				new Vector2(420f, 1162f),
				new Vector2(427f, 1162f),
				new Vector2(431f, 1162f),
				new Vector2(434f, 1162f),
				new Vector2(436f, 1162f),
				new Vector2(438f, 1164f),
				new Vector2(438f, 1619f),
				new Vector2(438f, 1695f),
				new Vector2(438f, 1724f),
				new Vector2(438f, 1738f),
				new Vector2(438f, 1747f),
				new Vector2(438f, 1753f),
				new Vector2(438f, 1757f),
				new Vector2(438f, 1760f),
				new Vector2(438f, 1763f),
				new Vector2(438f, 1765f),
				new Vector2(438f, 1767f),
				new Vector2(438f, 1769f),
				new Vector2(363f, 1770f),
				new Vector2(325f, 1770f),
				new Vector2(311f, 1770f),
				new Vector2(304f, 1770f),
				new Vector2(299f, 1770f),
				new Vector2(296f, 1770f),
				new Vector2(294f, 1770f),
				new Vector2(292f, 1770f),
				new Vector2(290f, 1770f),
				new Vector2(289f, 1466f)}), true, false));

			// A second horizontal piece, placed with no shift.
			PhysicalBodies.Add(platform = new Platform(this, .20501f, new Vector2(0, 0), 0f, new Vertices(new Vector2[] {
				new Vector2(626f, 677f),
				new Vector2(842f, 677f),
				new Vector2(878f, 677f),
				new Vector2(892f, 677f),
				new Vector2(899f, 677f),
				new Vector2(903f, 677f),
				new Vector2(906f, 677f),
				new Vector2(908f, 677f),
				new Vector2(910f, 677f),
				new Vector2(912f, 677f),
				new Vector2(913f, 752f),
				new Vector2(913f, 790f),
				new Vector2(913f, 804f),
				new Vector2(913f, 811f),
				new Vector2(913f, 816f),
				new Vector2(913f, 819f),
				new Vector2(913f, 821f),
				new Vector2(913f, 823f),
				new Vector2(913f, 825f),
				new Vector2(517f, 826f),
				new Vector2(477f, 826f),
				new Vector2(462f, 826f),
				new Vector2(454f, 826f),
				new Vector2(449f, 826f),
				new Vector2(446f, 826f),
				new Vector2(443f, 826f),
				new Vector2(441f, 826f),
				new Vector2(439f, 826f),
				new Vector2(438f, 835f),
				new Vector2(393f, 836f),
				new Vector2(371f, 836f),
				new Vector2(363f, 836f),
				new Vector2(359f, 836f),
				new Vector2(356f, 836f),
				new Vector2(354f, 836f),
				new Vector2(352f, 836f),
				new Vector2(350f, 836f),
				new Vector2(348f, 836f),
				new Vector2(366f, 811f),
				new Vector2(387f, 787f),
				new Vector2(410f, 765f),
				new Vector2(432f, 747f),
				new Vector2(457f, 730f),
				new Vector2(476f, 719f),
				new Vector2(505f, 705f),
				new Vector2(538f, 693f),
				new Vector2(563f, 686f),
				new Vector2(588f, 681f),
				new Vector2(626f, 677f)}), true, false));

			horizontalPlatforms.Add(platform);

			// A third horizontal piece, shifted by (0, -85).
			PhysicalBodies.Add(platform = new Platform(this, .875f, new Vector2(0, -85), 0f, new Vertices(new Vector2[] {
				new Vector2(906f, 762f),
				new Vector2(1147f, 762f),
				new Vector2(1208f, 762f),
				new Vector2(1239f, 765f),
				new Vector2(1272f, 772f),
				new Vector2(1304f, 782f),
				new Vector2(1331f, 793f),
				new Vector2(1360f, 808f),
				new Vector2(1388f, 826f),
				new Vector2(1409f, 842f),
				new Vector2(1428f, 859f),
				new Vector2(1450f, 882f),
				new Vector2(1464f, 899f),
				new Vector2(1473f, 911f),
				new Vector2(1476f, 916f),
				new Vector2(1477f, 918f),
				new Vector2(1479f, 920f),
				new Vector2(1411f, 920f),
				new Vector2(1399f, 920f),
				new Vector2(1394f, 920f),
				new Vector2(1391f, 920f),
				new Vector2(1389f, 920f),
				new Vector2(1389f, 912f),
				new Vector2(1388f, 910f),
				new Vector2(1027f, 910f),
				new Vector2(936f, 910f),
				new Vector2(912f, 910f),
				new Vector2(905f, 908f),
				new Vector2(904f, 834f)}), true, false));

			horizontalPlatforms.Add(platform);

			// Unlike the other permablocks, rightPermablockTop joins horizontalPlatforms. It is
			// therefore switched with that set and also lands in antiLeftPlatforms and
			// antiRightPlatforms.
			PhysicalBodies.Add(rightPermablockTop = new Platform(this, .81501f, new Vector2(0, -85), 0f, new Vertices(new Vector2[] {
				new Vector2(1390f, 911f),
				new Vector2(1451f, 911f),
				new Vector2(1467f, 911f),
				new Vector2(1473f, 914f),
				new Vector2(1477f, 917f),
				new Vector2(1491f, 939f),
				new Vector2(1506f, 968f),
				new Vector2(1516f, 992f),
				new Vector2(1524f, 1016f),
				new Vector2(1533f, 1054f),
				new Vector2(1537f, 1084f),
				new Vector2(1538f, 1128f),
				new Vector2(1538f, 1150f),
				new Vector2(1538f, 1159f),
				new Vector2(1538f, 1163f),
				new Vector2(1538f, 1166f),
				new Vector2(1538f, 1168f),
				new Vector2(1537f, 1170f),
				new Vector2(1463f, 1171f),
				new Vector2(1426f, 1171f),
				new Vector2(1412f, 1171f),
				new Vector2(1405f, 1171f),
				new Vector2(1400f, 1171f),
				new Vector2(1397f, 1171f),
				new Vector2(1395f, 1171f),
				new Vector2(1393f, 1171f),
				new Vector2(1391f, 1171f),
				new Vector2(1390f, 1041f)}), true, false));

			horizontalPlatforms.Add(rightPermablockTop);

			// rightPermablock, like leftPermablock, is in no set.
			PhysicalBodies.Add(rightPermablock = new Platform(this, .81501f, new Vector2(0, -85), 0f, new Vertices(new Vector2[] {
				new Vector2(1391f, 1162f),
				new Vector2(1502f, 1162f),
				new Vector2(1521f, 1162f),
				new Vector2(1528f, 1162f),
				new Vector2(1532f, 1162f),
				new Vector2(1535f, 1162f),
				new Vector2(1538f, 1164f),
				new Vector2(1538f, 1534f),
				new Vector2(1538f, 1628f),
				new Vector2(1538f, 1645f),
				new Vector2(1535f, 1671f),
				new Vector2(1529f, 1699f),
				new Vector2(1521f, 1724f),
				new Vector2(1515f, 1739f),
				new Vector2(1507f, 1755f),
				new Vector2(1503f, 1763f),
				new Vector2(1500f, 1768f),
				new Vector2(1499f, 1770f),
				new Vector2(1416f, 1770f),
				new Vector2(1402f, 1770f),
				new Vector2(1396f, 1770f),
				new Vector2(1393f, 1770f),
				new Vector2(1391f, 1770f),
				new Vector2(1389f, 1770f),
				new Vector2(1389f, 1314f)}), true, false));

			// A left piece whose image (W4LDBackground4) is given the same leading value, 0.5501.
			PhysicalBodies.Add(platform = new Platform(this, .5501f, new Vector2(0, 0), 0f, new Vertices(new Vector2[] {
				new Vector2(585f, 425f),
				new Vector2(697f, 425f),
				new Vector2(716f, 425f),
				new Vector2(723f, 425f),
				new Vector2(727f, 425f),
				new Vector2(730f, 425f),
				new Vector2(732f, 425f),
				new Vector2(734f, 425f),
				new Vector2(734f, 669f),
				new Vector2(734f, 730f),
				new Vector2(735f, 747f),
				new Vector2(738f, 765f),
				new Vector2(745f, 788f),
				new Vector2(755f, 810f),
				new Vector2(821f, 923f),
				new Vector2(832f, 942f),
				new Vector2(837f, 951f),
				new Vector2(840f, 956f),
				new Vector2(841f, 959f),
				new Vector2(842f, 961f),
				new Vector2(842f, 963f),
				new Vector2(756f, 964f),
				new Vector2(712f, 964f),
				new Vector2(696f, 964f),
				new Vector2(687f, 964f),
				new Vector2(682f, 964f),
				new Vector2(678f, 964f),
				new Vector2(675f, 964f),
				new Vector2(672f, 963f),
				new Vector2(624f, 882f),
				new Vector2(612f, 858f),
				new Vector2(604f, 839f),
				new Vector2(595f, 811f),
				new Vector2(590f, 790f),
				new Vector2(585f, 754f),
				new Vector2(585f, 507f)}), true, false));
			leftPlatforms.Add(platform);

			// The last left piece. With it, leftPlatforms holds four bodies.
			PhysicalBodies.Add(platform = new Platform(this, .5501f, new Vector2(0, 0), 0f, new Vertices(new Vector2[] {
				new Vector2(670f, 958f),
				new Vector2(800f, 958f),
				new Vector2(822f, 958f),
				new Vector2(831f, 958f),
				new Vector2(836f, 958f),
				new Vector2(839f, 958f),
				new Vector2(843f, 961f),
				new Vector2(949f, 1144f),
				new Vector2(964f, 1175f),
				new Vector2(975f, 1206f),
				new Vector2(983f, 1239f),
				new Vector2(986f, 1259f),
				new Vector2(988f, 1282f),
				new Vector2(988f, 1290f),
				new Vector2(988f, 1293f),
				new Vector2(988f, 1295f),
				new Vector2(913f, 1296f),
				new Vector2(875f, 1296f),
				new Vector2(861f, 1296f),
				new Vector2(853f, 1296f),
				new Vector2(848f, 1296f),
				new Vector2(845f, 1296f),
				new Vector2(843f, 1296f),
				new Vector2(841f, 1296f),
				new Vector2(839f, 1296f),
				new Vector2(837f, 1274f),
				new Vector2(832f, 1251f),
				new Vector2(824f, 1229f),
				new Vector2(671f, 963f)}), true, false));

			leftPlatforms.Add(platform);

			// rightPlatforms gains its second body here. The next outline is its third and last.
			PhysicalBodies.Add(platform = new Platform(this, .15f, new Vector2(0, 0), 0f, new Vertices(new Vector2[] {
				new Vector2(1093f, 425f),
				new Vector2(1205f, 425f),
				new Vector2(1224f, 425f),
				new Vector2(1231f, 425f),
				new Vector2(1235f, 425f),
				new Vector2(1238f, 425f),
				new Vector2(1240f, 425f),
				new Vector2(1242f, 425f),
				new Vector2(1242f, 680f),
				new Vector2(1242f, 745f),
				new Vector2(1240f, 772f),
				new Vector2(1235f, 799f),
				new Vector2(1223f, 839f),
				new Vector2(1214f, 860f),
				new Vector2(1183f, 917f),
				new Vector2(1179f, 924f),
				new Vector2(1175f, 927f),
				new Vector2(1050f, 927f),
				new Vector2(1029f, 927f),
				new Vector2(1020f, 927f),
				new Vector2(1016f, 927f),
				new Vector2(1013f, 927f),
				new Vector2(1011f, 927f),
				new Vector2(1008f, 923f),
				new Vector2(1014f, 909f),
				new Vector2(1060f, 831f),
				new Vector2(1072f, 810f),
				new Vector2(1080f, 793f),
				new Vector2(1087f, 773f),
				new Vector2(1091f, 755f),
				new Vector2(1093f, 737f),
				new Vector2(1093f, 502f)}), true, false));

			rightPlatforms.Add(platform);

			// This outline mirrors the left piece at (670..988, 958..1296) across the vertical
			// middle, and shares its bottom edge at Y 1296.
			PhysicalBodies.Add(platform = new Platform(this, .825f, new Vector2(0, 0), 0f, new Vertices(new Vector2[] {
				new Vector2(1024f, 905f),
				new Vector2(1139f, 905f),
				new Vector2(1168f, 905f),
				new Vector2(1173f, 905f),
				new Vector2(1177f, 907f),
				new Vector2(1180f, 911f),
				new Vector2(1181f, 917f),
				new Vector2(1013f, 1209f),
				new Vector2(1003f, 1229f),
				new Vector2(995f, 1251f),
				new Vector2(990f, 1274f),
				new Vector2(989f, 1288f),
				new Vector2(989f, 1292f),
				new Vector2(988f, 1295f),
				new Vector2(913f, 1296f),
				new Vector2(875f, 1296f),
				new Vector2(861f, 1296f),
				new Vector2(854f, 1296f),
				new Vector2(849f, 1296f),
				new Vector2(846f, 1296f),
				new Vector2(844f, 1296f),
				new Vector2(842f, 1296f),
				new Vector2(840f, 1296f),
				new Vector2(839f, 1286f),
				new Vector2(841f, 1259f),
				new Vector2(846f, 1229f),
				new Vector2(852f, 1206f),
				new Vector2(863f, 1175f),
				new Vector2(877f, 1146f),
				new Vector2(984f, 961f),
				new Vector2(1008f, 920f),
				new Vector2(1013f, 911f),
				new Vector2(1018f, 907f)}), true, false));

			rightPlatforms.Add(platform);

			//Background up top for marble shaft falling
			PhysicalBodies.Add(new Platform(this, .202f, new Vector2(0, -92), 0f, new Vertices(new Vector2[] {
				new Vector2(578f, 189f),
				new Vector2(1074f, 189f),
				new Vector2(1157f, 189f),
				new Vector2(1188f, 189f),
				new Vector2(1204f, 189f),
				new Vector2(1214f, 189f),
				new Vector2(1220f, 189f),
				new Vector2(1225f, 189f),
				new Vector2(1229f, 189f),
				new Vector2(1232f, 189f),
				new Vector2(1235f, 189f),
				new Vector2(1237f, 189f),
				new Vector2(1242f, 199f),
				new Vector2(1242f, 222f),
				new Vector2(1235f, 240f),
				new Vector2(1232f, 253f),
				new Vector2(1232f, 265f),
				new Vector2(1234f, 275f),
				new Vector2(1242f, 292f),
				new Vector2(1242f, 462f),
				new Vector2(1242f, 491f),
				new Vector2(1242f, 502f),
				new Vector2(1242f, 508f),
				new Vector2(1242f, 511f),
				new Vector2(1242f, 514f),
				new Vector2(1242f, 516f),
				new Vector2(1242f, 518f),
				new Vector2(1130f, 518f),
				new Vector2(1111f, 518f),
				new Vector2(1104f, 518f),
				new Vector2(1100f, 518f),
				new Vector2(1097f, 518f),
				new Vector2(1095f, 518f),
				new Vector2(1093f, 518f),
				new Vector2(1093f, 502f),
				new Vector2(1090f, 482f),
				new Vector2(1083f, 458f),
				new Vector2(1076f, 441f),
				new Vector2(1064f, 420f),
				new Vector2(1053f, 405f),
				new Vector2(1040f, 391f),
				new Vector2(1023f, 376f),
				new Vector2(1002f, 362f),
				new Vector2(986f, 354f),
				new Vector2(967f, 347f),
				new Vector2(948f, 342f),
				new Vector2(924f, 339f),
				new Vector2(903f, 339f),
				new Vector2(879f, 342f),
				new Vector2(860f, 347f),
				new Vector2(841f, 354f),
				new Vector2(820f, 365f),
				new Vector2(804f, 376f),
				new Vector2(790f, 388f),
				new Vector2(776f, 403f),
				new Vector2(765f, 417f),
				new Vector2(753f, 437f),
				new Vector2(745f, 455f),
				new Vector2(738f, 478f),
				new Vector2(734f, 502f),
				new Vector2(734f, 515f),
				new Vector2(734f, 518f),
				new Vector2(622f, 518f),
				new Vector2(603f, 518f),
				new Vector2(596f, 518f),
				new Vector2(592f, 518f),
				new Vector2(589f, 518f),
				new Vector2(587f, 518f),
				new Vector2(585f, 518f),
				new Vector2(585f, 335f),
				new Vector2(585f, 304f),
				new Vector2(585f, 293f),
				new Vector2(585f, 287f),
				new Vector2(585f, 283f),
				new Vector2(585f, 280f),
				new Vector2(585f, 278f),
				new Vector2(583f, 275f),
				new Vector2(570f, 272f),
				new Vector2(564f, 270f),
				new Vector2(561f, 269f),
				new Vector2(567f, 237f)}), true, false));

			// A 148 × 30 box centred at (888, 1267), on the block's path. AddNonStaticBlocks makes
			// it ignore the block, so the block slides through it.
			intermediateShadowHelperBlock = new Platform(this, .202f, new Vector2(888f, 1267f), 0f, new Vertices(new Vector2[] {
				new Vector2(-74f, -15f),
				new Vector2(74f, -15f),
				new Vector2(74f, 15f),
				new Vector2(-74f, 15f)}), true, false);

			PhysicalBodies.Add(intermediateShadowHelperBlock);

			//Mini menace
			Vertices regularBoxVertices = new Vertices(new Vector2[] 
			{
				new Vector2(-10f, -200f),
				new Vector2( 10f, -200f),
				new Vector2( 10f,  200f),
				new Vector2(-10f,  200f)
			});

			// regularBoxVertices make 20 × 400 tall posts and these make 120 × 40 wide bars. Two
			// of each frame every decorative death ball.
			Vertices fatBoxVertices = new Vertices(new Vector2[] 
			{
				new Vector2(-60f, -20f),
				new Vector2( 60f, -20f),
				new Vector2( 60f,  20f),
				new Vector2(-60f,  20f)
			});

			// Reset makes the player, block, ball and ball2 ignore every body in this list. Among
			// the dynamic bodies here, only the two decorative death balls are stopped by them.
			miniMenaceHelpers = new List<PhysicalBody>();

			PhysicalBodies.Add(new Platform(this, .865f, new Vector2(309f, 1381f), 0f, regularBoxVertices, false, false));
			// PhysicalBodies[Count - 1] is the Platform just added, so each box is added to the
			// list immediately after creation.
			miniMenaceHelpers.Add(PhysicalBodies[PhysicalBodies.Count - 1]);

			PhysicalBodies.Add(new Platform(this, .865f, new Vector2(418f, 1380f), 0f, regularBoxVertices, false, false));
			miniMenaceHelpers.Add(PhysicalBodies[PhysicalBodies.Count - 1]);

			PhysicalBodies.Add(new Platform(this, .865f, new Vector2(369f, 1217f), 0f, fatBoxVertices, false, false));
			miniMenaceHelpers.Add(PhysicalBodies[PhysicalBodies.Count - 1]);

			PhysicalBodies.Add(new Platform(this, .865f, new Vector2(368f, 1548f), 0f, fatBoxVertices, false, false));
			miniMenaceHelpers.Add(PhysicalBodies[PhysicalBodies.Count - 1]);

			PhysicalBodies.Add(new Platform(this, .915f, new Vector2(1409f, 1182f), 0f, regularBoxVertices, false, false));
			miniMenaceHelpers.Add(PhysicalBodies[PhysicalBodies.Count - 1]);

			PhysicalBodies.Add(new Platform(this, .915f, new Vector2(1513f, 1180f), 0f, regularBoxVertices, false, false));
			miniMenaceHelpers.Add(PhysicalBodies[PhysicalBodies.Count - 1]);

			PhysicalBodies.Add(new Platform(this, .915f, new Vector2(1469f, 993f), 0f, fatBoxVertices, false, false));
			miniMenaceHelpers.Add(PhysicalBodies[PhysicalBodies.Count - 1]);

			PhysicalBodies.Add(new Platform(this, .915f, new Vector2(1468f, 1324f), 0f, fatBoxVertices, false, false));
			miniMenaceHelpers.Add(PhysicalBodies[PhysicalBodies.Count - 1]);

			// Builds the complements. With 4 left, 3 right and 4 horizontal bodies,
			// antiRightPlatforms gets 4 + 4 = 8, antiLeftPlatforms 3 + 4 = 7 and
			// antiHorizontalPlatforms 4 + 3 = 7. Anything added to a set after these loops will
			// not appear in the anti lists.
			for (int i = 0; i < leftPlatforms.Count; ++i)
			{
				PhysicalBody body = leftPlatforms[i];
				antiRightPlatforms.Add(body);
				antiHorizontalPlatforms.Add(body);
			}
			for (int i = 0; i < rightPlatforms.Count; ++i)
			{
				PhysicalBody body = rightPlatforms[i];
				antiLeftPlatforms.Add(body);
				antiHorizontalPlatforms.Add(body); 
			}
			for (int i = 0; i < horizontalPlatforms.Count; ++i)
			{
				PhysicalBody body = horizontalPlatforms[i];
				antiLeftPlatforms.Add(body);
				antiRightPlatforms.Add(body);
			}
		}
		/// <summary>
		/// Adds the art layers, the trigger regions that switch platform sets, the gravity-inverter
		/// and plane-control regions, rain, retention regions, fall-off regions and shadow-ignore
		/// regions. It relies on the platform lists, ball and block already existing.
		/// </summary>
		public override void AddAdditionalLevelObjects()
		{
			base.AddAdditionalLevelObjects();

			// Every layered image except the key blocks is shifted by this one offset, so the art
			// can be moved as a whole by changing a single value.
			Vector2 allAdjust = new Vector2(0f, -64f);

			// Each image is drawn at a scale of 5/7, and its leading value matches the platform it
			// covers; for example, 0.825 here matches the right outline added with 0.825.
			LevelObjects.Add(new SingleImageScenery(this, .825f, ImageType.W4LDBackground1, allAdjust + new Vector2(923f, 1144.75f), 0f, 5f / 7f));
			LevelObjects.Add(new SingleImageScenery(this, .899f, ImageType.W4LDOverlay1, allAdjust + new Vector2(1012.25f, 1178.75f), 0f, 5f / 7f));
			LevelObjects.Add(new SingleImageScenery(this, .55f, ImageType.W4LDBackground2, allAdjust + new Vector2(804f, 1148.25f), 0f, 5f / 7f));
			LevelObjects.Add(new SingleImageScenery(this, .65f, ImageType.W4LDOverlay2, allAdjust + new Vector2(840f, 1178.25f), 0f, 5f / 7f));
			LevelObjects.Add(new SingleImageScenery(this, .202f, ImageType.W4LDBackground3, allAdjust + new Vector2(887f, 292.25f), 0f, 5f / 7f));
			LevelObjects.Add(new SingleImageScenery(this, .9f, ImageType.W4LDOverlay3, allAdjust + new Vector2(923.25f, 286.25f), 0f, 5f / 7f));
			LevelObjects.Add(new SingleImageScenery(this, .5501f, ImageType.W4LDBackground4, allAdjust + new Vector2(609.5f, 716.75f), 0f, 5f / 7f));
			LevelObjects.Add(new SingleImageScenery(this, .803f, ImageType.W4LDOverlay4, allAdjust + new Vector2(724.75f, 746.25f), 0f, 5f / 7f));
			LevelObjects.Add(new SingleImageScenery(this, .15f, ImageType.W4LDBackground5, allAdjust + new Vector2(1083f, 548.25f), 0f, 5f / 7f));
			LevelObjects.Add(new SingleImageScenery(this, .15f, ImageType.W4LDBackground5b, allAdjust + new Vector2(1013f, 941.75f), 0f, 5f / 7f));
			LevelObjects.Add(new SingleImageScenery(this, .865f, ImageType.W4LDOverlay5, allAdjust + new Vector2(1180.5f, 585.25f), 0f, 5f / 7f));
			LevelObjects.Add(new SingleImageScenery(this, .865f, ImageType.W4LDOverlay5b, allAdjust + new Vector2(1121f, 939.25f), 0f, 5f / 7f));
			LevelObjects.Add(new SingleImageScenery(this, .20501f, ImageType.W4LDBackground6, allAdjust + new Vector2(270f, 1489.25f), 0f, 5f / 7f));
			LevelObjects.Add(new SingleImageScenery(this, .20501f, ImageType.W4LDBackground6b, allAdjust + new Vector2(836.75f, 719f), 0f, 5f / 7f));
			LevelObjects.Add(new SingleImageScenery(this, .20502f, ImageType.W4LDBackground6c, allAdjust + new Vector2(395.5f, 945.25f), 0f, 5f / 7f));
			LevelObjects.Add(new SingleImageScenery(this, .865f, ImageType.W4LDBackground6d, allAdjust + new Vector2(366.75f, 1451f), 0f, 5f / 7f));
			LevelObjects.Add(new SingleImageScenery(this, .4f, ImageType.W4LDOverlay6, allAdjust + new Vector2(473.25f, 849.25f), 0f, 5f / 7f));
			LevelObjects.Add(new SingleImageScenery(this, .87501f, ImageType.W4LDOverlay6b, allAdjust + new Vector2(376f, 1351.5f), 0f, 5f / 7f));
			// Kept in a field because Update changes its depth every frame. The starting depth of
			// 0.87501 is replaced on the first Update.
			LevelObjects.Add(horizontalCoverup = new SingleImageScenery(this, .87501f, ImageType.W4LDOverlay6c, allAdjust + new Vector2(841.25f, 802.25f), 0f, 5f / 7f));
			LevelObjects.Add(new SingleImageScenery(this, .875f, ImageType.W4LDBackground7, allAdjust + new Vector2(1173.25f, 736.75f), 0f, 5f / 7f));
			LevelObjects.Add(new SingleImageScenery(this, .81501f, ImageType.W4LDBackground7b, allAdjust + new Vector2(1370.75f, 1306f), 0f, 5f / 7f));
			LevelObjects.Add(new SingleImageScenery(this, .915f, ImageType.W4LDBackground7c, allAdjust + new Vector2(1468.5f, 1232.5f), 0f, 5f / 7f));
			LevelObjects.Add(new SingleImageScenery(this, .925f, ImageType.W4LDOverlay7, allAdjust + new Vector2(1205.25f, 806.25f), 0f, 5f / 7f));
			LevelObjects.Add(new SingleImageScenery(this, .92501f, ImageType.W4LDOverlay7b, allAdjust + new Vector2(1475.75f, 1312.75f), 0f, 5f / 7f));
			LevelObjects.Add(new SingleImageScenery(this, .207f, ImageType.W4LDBackground8, allAdjust + new Vector2(721.5f, 1526.5f), 0f, 5f / 7f));
			LevelObjects.Add(new SingleImageScenery(this, .20502f, ImageType.W4LDBackground8b, allAdjust + new Vector2(202.75f, 1818.5f), 0f, 5f / 7f));
			LevelObjects.Add(new SingleImageScenery(this, .807f, ImageType.W4LDOverlay8, allAdjust + new Vector2(879.5f, 1548f), 0f, 5f / 7f));
			LevelObjects.Add(new SingleImageScenery(this, .80701f, ImageType.W4LDOverlay8b, allAdjust + new Vector2(511.75f, 1850.25f), 0f, 5f / 7f));
			LevelObjects.Add(new SingleImageScenery(this, .815f, ImageType.W4LDBackground9, allAdjust + new Vector2(1226.75f, 1711.5f), 0f, 5f / 7f));
			LevelObjects.Add(new SingleImageScenery(this, .81501f, ImageType.W4LDBackground9b, allAdjust + new Vector2(902.5f, 1533.25f), 0f, 5f / 7f));
			LevelObjects.Add(new SingleImageScenery(this, .901f, ImageType.W4LDOverlay9, allAdjust + new Vector2(969f, 1550f), 0f, 5f / 7f));
			LevelObjects.Add(new SingleImageScenery(this, .90101f, ImageType.W4LDOverlay9b, allAdjust + new Vector2(1233.5f, 1802.5f), 0f, 5f / 7f));
			// The key blocks sit at fixed points with no allAdjust shift. The second one at (1139,
			// 1715) is added only with the dark world's second button at (1110, 1620).
			LevelObjects.Add(new SingleImageScenery(this, .93f, ImageType.KeyBlock, new Vector2(504f, 1715f), 0f));
			if (GameWorld.EnableDarkWorlds)
				LevelObjects.Add(new SingleImageScenery(this, .93f, ImageType.KeyBlock, new Vector2(1139f, 1715f), 0f));

			//End overlays

			Vertices rectVertices = new Vertices(new Vector2[]
			{
				new Vector2(-80f, -20f),
				new Vector2( 80f, -20f),
				new Vector2( 80f,  20f),
				new Vector2(-80f,  20f)
			});

			#region Regions on blocks for platform switching

			// Each trigger region receives a set and its complement plus a depth. Regions at the
			// same spot with different sets, such as the pairs at (1305, 898) and (1024, 1245),
			// handle both directions of a crossing at one point.
			LevelObjects.Add(new EscherianTriggerRegion(this, BoxStatic.Get(BoxType.box1by1), new Vector2(640, 1040), leftPlatforms, antiLeftPlatforms, .6f, false, true));
			LevelObjects.Add(new EscherianTriggerRegion(this, BoxStatic.Get(BoxType.box1by1), new Vector2(1050f, 1370f), rightPlatforms, antiRightPlatforms, .6f, false, true));
			LevelObjects.Add(new EscherianTriggerRegion(this, BoxStatic.Get(BoxType.box1by1), new Vector2(1090f, 1550f), rightPlatforms, antiRightPlatforms, .885f, false, true));
			LevelObjects.Add(new EscherianTriggerRegion(this, BoxStatic.Get(BoxType.box1by1), new Vector2(1297f, 1373f), rightPlatforms, antiRightPlatforms, .8175f));
			LevelObjects.Add(new EscherianTriggerRegion(this, BoxStatic.Get(BoxType.box1by1), new Vector2(1297f, 1077f), horizontalPlatforms, antiHorizontalPlatforms, .83f, false, true));
			LevelObjects.Add(new EscherianTriggerRegion(this, BoxStatic.Get(BoxType.box1by1), new Vector2(961f, 847f), horizontalPlatforms, antiHorizontalPlatforms, .885f, false, true));
			LevelObjects.Add(new EscherianTriggerRegion(this, BoxStatic.Get(BoxType.box1by1), new Vector2(783f, 847f), horizontalPlatforms, antiHorizontalPlatforms, .1505f, false, true));
			LevelObjects.Add(new EscherianTriggerRegion(this, BoxStatic.Get(BoxType.box1by1), new Vector2(480f, 1037f), horizontalPlatforms, antiHorizontalPlatforms, .15f, false, true));
			LevelObjects.Add(new EscherianTriggerRegion(this, BoxStatic.Get(BoxType.box1by1), new Vector2(480, 1381), leftPlatforms, antiLeftPlatforms, .3f));
			LevelObjects.Add(new EscherianTriggerRegion(this, BoxStatic.Get(BoxType.box1by1), new Vector2(690f, 1565f), leftPlatforms, antiLeftPlatforms, .6f, false, true));
			LevelObjects.Add(new EscherianTriggerRegion(this, BoxStatic.Get(BoxType.box1by1), new Vector2(770f, 302f), leftPlatforms, antiLeftPlatforms, .45f));
			LevelObjects.Add(new EscherianTriggerRegion(this, BoxStatic.Get(BoxType.box1by1), new Vector2(948f, 285f), rightPlatforms, antiRightPlatforms, .85f));
			LevelObjects.Add(new EscherianTriggerRegion(this, BoxStatic.Get(BoxType.box1by1), new Vector2(1579f, 1429f), rightPlatforms, antiRightPlatforms, .8501f));
			LevelObjects.Add(new EscherianTriggerRegion(this, BoxStatic.Get(BoxType.box1by1), new Vector2(1578f, 1009f), horizontalPlatforms, antiHorizontalPlatforms, .9001f));
			LevelObjects.Add(new EscherianTriggerRegion(this, BoxStatic.Get(BoxType.box1by1), new Vector2(931f, 565f), horizontalPlatforms, antiHorizontalPlatforms, .9001f, false, true));
			LevelObjects.Add(new EscherianTriggerRegion(this, BoxStatic.Get(BoxType.box1by1), new Vector2(753f, 565f), horizontalPlatforms, antiHorizontalPlatforms, .5f, false, true));
			LevelObjects.Add(new EscherianTriggerRegion(this, BoxStatic.Get(BoxType.box1by1), new Vector2(197f, 1051f), horizontalPlatforms, antiHorizontalPlatforms, .5f));
			LevelObjects.Add(new EscherianTriggerRegion(this, BoxStatic.Get(BoxType.box1by1), new Vector2(197, 1495), leftPlatforms, antiLeftPlatforms, .5f));
			LevelObjects.Add(new EscherianTriggerRegion(this, BoxStatic.Get(BoxType.box1byp5), new Vector2(446, 1174), horizontalPlatforms, antiHorizontalPlatforms, .8201f));
			LevelObjects.Add(new EscherianTriggerRegion(this, BoxStatic.Get(BoxType.boxp5byp5), new Vector2(580, 1174), leftPlatforms, antiLeftPlatforms, .8201f));
			LevelObjects.Add(new EscherianTriggerRegion(this, BoxStatic.Get(BoxType.box1byp5), new Vector2(1010, 1128), leftPlatforms, antiLeftPlatforms, .45f, false, true));
			LevelObjects.Add(new EscherianTriggerRegion(this, rectVertices, new Vector2(1024f, 1205f), leftPlatforms, antiLeftPlatforms, .825f, false, true));
			LevelObjects.Add(new EscherianTriggerRegion(this, BoxStatic.Get(BoxType.box1byp5), new Vector2(1033f, 1180f), rightPlatforms, antiRightPlatforms, .825f, false, true));
			LevelObjects.Add(new EscherianTriggerRegion(this, BoxStatic.Get(BoxType.box1by1), new Vector2(1305, 898), horizontalPlatforms, antiHorizontalPlatforms, .87f, false, true));
			LevelObjects.Add(new EscherianTriggerRegion(this, BoxStatic.Get(BoxType.box1by1), new Vector2(1305, 898), rightPlatforms, antiRightPlatforms, .6f, false, true));
			LevelObjects.Add(new EscherianTriggerRegion(this, BoxStatic.Get(BoxType.box1by1), new Vector2(810f, 1561f), rightPlatforms, antiRightPlatforms, .8175f, false, true));
			LevelObjects.Add(new EscherianTriggerRegion(this, BoxStatic.Get(BoxType.box1by1), new Vector2(1007f, 1403), leftPlatforms, antiLeftPlatforms, .2f, false, true));
			LevelObjects.Add(new EscherianTriggerRegion(this, BoxStatic.Get(BoxType.box1by1), new Vector2(780f, 1162), rightPlatforms, antiRightPlatforms, .83f, false, true));
			LevelObjects.Add(new EscherianTriggerRegion(this, BoxStatic.Get(BoxType.box1byp5), new Vector2(1297, 1211), horizontalPlatforms, antiHorizontalPlatforms, .83f));
			LevelObjects.Add(new EscherianTriggerRegion(this, BoxStatic.Get(BoxType.box1byp5), new Vector2(1297, 1146), horizontalPlatforms, antiHorizontalPlatforms, .83f));
			LevelObjects.Add(new EscherianTriggerRegion(this, BoxStatic.Get(BoxType.box1by1), new Vector2(1338, 1083), horizontalPlatforms, antiHorizontalPlatforms, .83f));
			LevelObjects.Add(new EscherianTriggerRegion(this, BoxStatic.Get(BoxType.boxp5by1), new Vector2(1163, 1163), rightPlatforms, antiRightPlatforms, .83f));
			LevelObjects.Add(new EscherianTriggerRegion(this, rectVertices, new Vector2(1024f, 1245f), rightPlatforms, antiRightPlatforms, .2f, false, true));
			LevelObjects.Add(new EscherianTriggerRegion(this, rectVertices, new Vector2(1024f, 1245f), leftPlatforms, antiLeftPlatforms, .2f, false, true));
			LevelObjects.Add(new EscherianTriggerRegion(this, rectVertices, new Vector2(738, 1299), rightPlatforms, antiRightPlatforms, .83f, false, true));

			//For block
			blockLeftETRs = new List<EscherianTriggerRegion>();
			antiBlockLeftETRs = new List<EscherianTriggerRegion>();
			EscherianTriggerRegion etr;
			// Built like the general regions but also kept in lists, so Update can switch their
			// detection. These two share the spot (780, 1162) with the right-set region added
			// above, and differ only in depth: 0.8225 versus 0.6001.
			blockLeftETRs.Add(etr = new EscherianTriggerRegion(this, BoxStatic.Get(BoxType.box1by1), new Vector2(780f, 1162), leftPlatforms, antiLeftPlatforms, .8225f, false, true));
			LevelObjects.Add(etr);
			antiBlockLeftETRs.Add(etr = new EscherianTriggerRegion(this, BoxStatic.Get(BoxType.box1by1), new Vector2(780f, 1162), leftPlatforms, antiLeftPlatforms, .6001f, false, true));
			LevelObjects.Add(etr);
			#endregion

			// The first range covers two arcs, each 3π/5 wide, centred on π/2 and 3π/2. The second
			// is the same pair turned a quarter turn, centred on π and 2π; its last arc ends at
			// 7.225663, past 2π.
			AngleRange preInvestigationRange = new AngleRange();
			preInvestigationRange.Add(0.6283185f, 2.5132742f);
			preInvestigationRange.Add(3.7699113f, 5.654867f);
			AngleRange preInvestigationRange2 = new AngleRange();
			preInvestigationRange2.Add(2.1991148f, 4.0840707f);
			preInvestigationRange2.Add(5.340708f, 7.225663f);
			// A six-point outline: a 160 × 200 box above the origin, with a slanted skirt below
			// reaching 150 down and out to X 155.
			Vertices extendedRectVertices = new Vertices(new Vector2[] {
				new Vector2(-80f, 0f),
				new Vector2(-80f, -200f),
				new Vector2(80f, -200f),
				new Vector2(80f, 0f),
				new Vector2(155f, 150f),
				new Vector2(-5f, 150f)
			});

			GravityInverterRegion disabler;
			// Kept in a local only to switch off its helper drawing. The second region reuses the
			// same variable.
			LevelObjects.Add(disabler = new GravityInverterRegion(this, extendedRectVertices, new Vector2(657f, 719f), new Vector2(670f, 707f), .5f, .15f,
				preInvestigationRange, new Vector2(670f, 597f), 0.804f, new Vector2(713f, 858f), 0.804f,
				0.28f, false, false, false, 0f)); //Toggling this affects platform path selection
			disabler.DrawHelperUI = false;

			Vertices wideRectVertices = new Vertices(new Vector2[]
			{
				new Vector2(-240f, -80f),
				new Vector2(80f, -80f),
				new Vector2(220f, -10f),
				new Vector2(220f, 80f),
				new Vector2(-240f, 80f)
			});

			LevelObjects.Add(disabler = new GravityInverterRegion(this, wideRectVertices, new Vector2(1130f, 723f), new Vector2(1137f, 712f), .85f, .6f,
				preInvestigationRange2, new Vector2(1038f, 739f), .926f, new Vector2(1338f - 58f, 738f), 0.926f,
				0.28f, false, true)); //Enables/disables riders
			disabler.DrawHelperUI = false;

			// The GravityPlaneController gets (-1, 1) with the ball in the dark world and (-1, 0)
			// with the block otherwise. In each case that body is the one created on PlaneA in
			// that world.
			LevelObjects.Add(new GravityPlaneController(this, GameWorld.EnableDarkWorlds ? new Vector2(-1, 1) : new Vector2(-1, 0), GravityPlane.PlaneA, new DynamicBody[] { GameWorld.EnableDarkWorlds ? ball : block })); //Real gravity is controlled by the ball/block because OtherObjectDisabler cannot control both
			LevelObjects.Add(new GravityPlaneControlRegion(this, BoxStatic.Get(BoxType.box3byp5), new Vector2(880, 474f)));
			LevelObjects.Add(new SingleImageScenery(this, .917f, ImageType.W4LDBlue, new Vector2(910f, 480f), 0f));

			//Rain
			RaindropManager raindropManager;

			// Rain covers the rectangle from (0, -100) over 1700 × 2100, which contains every
			// outline defined here.
			LevelObjects.Add(raindropManager = new RaindropManager(this, 0.7f, GravityPlane.PlaneA, 1.5f, false, new ContainingArea(new RectangleArea(0f, -100f, 1700f, 2100f))));
			// Only bodies already in PhysicalBodies whose physics body is static are registered
			// for rain collision. Any body added after this loop is never registered.
			for (int i = 0; i < PhysicalBodies.Count; ++i)
			{
				PhysicalBody body = PhysicalBodies[i];

				if (body.body.IsStatic)
				{
					raindropManager.AddBodyForRainCollision(body.body);
				}
			}

			//Top retention region after first marble is used up
			LevelObjects.Add(topPRR = new PlayerRetentionRegion(this, BoxStatic.Get(BoxType.box3by1), new Vector2(871f, 301f), new Vector2(871f + 25f, 301f + 89f), 200f, 100000f, true));

			//End PRRs
			PlayerRetentionRegion prr;
			// Four edge regions apply only on their outside, each tied to the set a player there
			// would be on. The first two are mirror images: (1707, 430) → (1174, 963) and (69,
			// 430) → (603, 963), both about the centre X of roughly 888.
			LevelObjects.Add(prr = new PlayerRetentionRegion(this, BoxStatic.Get(BoxType.box6by6), new Vector2(1707f, 430f), new Vector2(1174f, 963f), 200f, 100000f, horizontalPlatforms, true));
			prr.OnlyApplyOnOutside = true;
			LevelObjects.Add(prr = new PlayerRetentionRegion(this, BoxStatic.Get(BoxType.box6by6), new Vector2(69f, 430f), new Vector2(603f, 963f), 200f, 100000f, horizontalPlatforms, true));
			prr.OnlyApplyOnOutside = true;
			LevelObjects.Add(prr = new PlayerRetentionRegion(this, BoxStatic.Get(BoxType.box6by3), new Vector2(1199f, 1787f), new Vector2(1258f, 1521f), 200f, 100000f, rightPlatforms, true));
			prr.OnlyApplyOnOutside = true;
			LevelObjects.Add(prr = new PlayerRetentionRegion(this, BoxStatic.Get(BoxType.box3by3), new Vector2(856f, 1787f), new Vector2(589f, 1521f), 200f, 100000f, leftPlatforms, true));
			prr.OnlyApplyOnOutside = true;

			//Fall past region
			var minimumPosition = BoxStatic.FromGridPosition(-6 + 8.5f, 2 + -6f);

			// Eight 15 × 15 regions sit on a 3 × 3 grid, 2670 units apart, with X steps -2208, 462
			// and 3132 and Y steps -1105, 1565 and 4235. The centre cell (462, 1565) is left out,
			// so the regions ring the level. The base point is FromGridPosition(2.5, -4).
			LevelObjects.Add(new FallToInfinityRegion(this, BoxStatic.Get(BoxType.box15by15), minimumPosition + new Vector2(-2208f, -1105f)));
			LevelObjects.Add(new FallToInfinityRegion(this, BoxStatic.Get(BoxType.box15by15), minimumPosition + new Vector2(462f, -1105f)));
			LevelObjects.Add(new FallToInfinityRegion(this, BoxStatic.Get(BoxType.box15by15), minimumPosition + new Vector2(3132f, -1105f)));
			LevelObjects.Add(new FallToInfinityRegion(this, BoxStatic.Get(BoxType.box15by15), minimumPosition + new Vector2(-2208f, 1565f)));
			LevelObjects.Add(new FallToInfinityRegion(this, BoxStatic.Get(BoxType.box15by15), minimumPosition + new Vector2(3132f, 1565f)));
			LevelObjects.Add(new FallToInfinityRegion(this, BoxStatic.Get(BoxType.box15by15), minimumPosition + new Vector2(-2208f, 4235f)));
			LevelObjects.Add(new FallToInfinityRegion(this, BoxStatic.Get(BoxType.box15by15), minimumPosition + new Vector2(462f, 4235f)));
			LevelObjects.Add(new FallToInfinityRegion(this, BoxStatic.Get(BoxType.box15by15), minimumPosition + new Vector2(3132f, 4235f)));

			//Shadow ignore
			Vertices ignoreShadowVertices = new Vertices(new Vector2[] { new Vector2(200f, -5f), new Vector2(200f, 5f), new Vector2(-200f, 5f), new Vector2(-200f, -5f) });
			// A large trigger far below at Y 2603 switches two thin 400 × 10 ignore strips at Y
			// 1279, one on each side of the block's path at X 612 and 1161.
			LevelObjects.Add(new ShadowIgnoreTriggerRegion(this, BoxStatic.Get(BoxType.box15by15), new Vector2(797f, 2603f),
				new ShadowIgnoreRegion(this, ignoreShadowVertices, new Vector2(612f, 1279f)),
				new ShadowIgnoreRegion(this, ignoreShadowVertices, new Vector2(1161f, 1279f))));
			LevelObjects.Add(new ShadowIgnoreTriggerRegion(this, BoxStatic.Get(BoxType.box3by3), new Vector2(256f, 1899f),
				new ShadowIgnoreRegion(this, BoxStatic.Get(BoxType.box3by3), new Vector2(205, 1917))));
			// This trigger is also given rightPlatforms. Update drives its IsOn from the block's
			// X.
			LevelObjects.Add(sirWhenBlockIsRight = new ShadowIgnoreTriggerRegion(this, BoxStatic.Get(BoxType.box1by1), new Vector2(770f, 1414f),
				new ShadowIgnoreRegion(this, BoxStatic.Get(BoxType.box1byp5), new Vector2(882f, 1274f)), rightPlatforms));
		}
		/// <summary>
		/// Each world's spawn is the last stop of its camera tour, so the cinematic hands off at
		/// the player.
		/// </summary>
		public override void SetPlayerSpawnPoint()
		{
			base.SetPlayerSpawnPoint();

			if (!GameWorld.EnableDarkWorlds)
			{
				PlayerStartPosition = new Vector2(599.9542f, 1565.219f);
				PlayerStartRotation = 0f;
			}
			else
			{
				//Dark world Option

				PlayerStartPosition = new Vector2(493.2201f, 233.8591f);
				// The dark-world player starts rotated by 3π/2.
				PlayerStartRotation = 3f * (float)Math.PI / 2f;
			}
		}
		/// <summary>
		/// Puts all moving bodies back into their starting collision sets and depths.
		/// ResetCollisionWith runs on a body's own set and IgnoreCollisionWith on its complement.
		/// Because each list is disjoint from its complement, the order of those two loops does not
		/// change the result.
		/// </summary>
		public override void Reset()
		{
			ShadowDisplay.StopThread();
			base.Reset();

			// The player starts at depth 0.6, the depth also given to several left- and right-set
			// trigger regions.
			GameWorld.player.LayerDepth = .6f;
			// AllRegions is indexed by position, so this depends on which region sits at index 9
			// of that list.
			if (GameWorld.EnableDarkWorlds)
			{
				//For the ball fallling rush-down, we'll expect the player to be in the big ETR that forces the player down that way
				GameWorld.player.ContainingETR = EscherianTriggerRegion.AllRegions[9];
			}
			// ball starts at depth 0.6 in the dark world and 0.885 otherwise. Balls never collide
			// with the player or the huggers.
			ball.LayerDepth = GameWorld.EnableDarkWorlds ? .6f : .885f;
			GameWorld.player.IgnoreCollisionWith(ball.body);
			ball.IgnoreCollisionWith(blockHuggerBottom.body);
			ball.IgnoreCollisionWith(blockHuggerTop.body);
			// ball2 is null in the light world, so every use of it in Reset is guarded.
			if (ball2 != null)
			{
				ball2.LayerDepth = .15f;
				GameWorld.player.IgnoreCollisionWith(ball2.body);
				ball2.IgnoreCollisionWith(blockHuggerBottom.body);
				ball2.IgnoreCollisionWith(blockHuggerTop.body);
			}

			// In both worlds ball collides with rightPlatforms and ignores the 8 left and
			// horizontal bodies. In the dark world, ball2 additionally collides with
			// horizontalPlatforms and ignores the 7 left and right bodies.
			if (!GameWorld.EnableDarkWorlds)
			{
				for (int i = 0; i < rightPlatforms.Count; ++i)
				{
					ball.ResetCollisionWith(rightPlatforms[i].body);
				}
				for (int i = 0; i < antiRightPlatforms.Count; ++i)
				{
					ball.IgnoreCollisionWith(antiRightPlatforms[i].body);
				}
			}
			else
			{
				for (int i = 0; i < horizontalPlatforms.Count; ++i)
				{
					ball2.ResetCollisionWith(horizontalPlatforms[i].body);
				}
				for (int i = 0; i < antiHorizontalPlatforms.Count; ++i)
				{
					ball2.IgnoreCollisionWith(antiHorizontalPlatforms[i].body);
				}
                
				for (int i = 0; i < rightPlatforms.Count; ++i)
				{
					ball.ResetCollisionWith(rightPlatforms[i].body);
				}
				for (int i = 0; i < antiRightPlatforms.Count; ++i)
				{
					ball.IgnoreCollisionWith(antiRightPlatforms[i].body);
				}
			}

			// The player passes through both huggers, so only the block is held in by them.
			GameWorld.player.IgnoreCollisionWith(blockHuggerBottom.body);
			GameWorld.player.IgnoreCollisionWith(blockHuggerTop.body);

			// The player starts on the left set and ignores all 7 right and horizontal bodies.
			// Update's checks on leftPlatforms[0] and rightPlatforms[0] begin from this state.
			for (int i = 0; i < leftPlatforms.Count; ++i)
			{
				GameWorld.player.ResetCollisionWith(leftPlatforms[i].body);
			}
			for (int i = 0; i < antiLeftPlatforms.Count; ++i)
			{
				GameWorld.player.IgnoreCollisionWith(antiLeftPlatforms[i].body);
			}

			// The player, block and balls all ignore the mini-menace boxes, so those boxes only
			// confine the decorative death balls.
			for (int i = 0; i < miniMenaceHelpers.Count; ++i)
			{
				PhysicalBody body = miniMenaceHelpers[i];
				GameWorld.player.IgnoreCollisionWith(body.body);
				block.IgnoreCollisionWith(body.body);
				ball.IgnoreCollisionWith(body.body);
				if (ball2 != null)
				{
					ball2.IgnoreCollisionWith(body.body);
				}
			}
			ShadowDisplay.ResumeThread();
		}

		/// <summary>
		/// Runs after the base update each frame. Besides the region toggles it guards ball deaths
		/// and ends the level on fall-off. All thresholds are world coordinates.
		/// </summary>
		public override void Update()
		{
			base.Update();

			// On while the block is left of X 1080. The light-world start at 688.015 turns it on,
			// and the dark-world start at 1088.985 leaves it off.
			sirWhenBlockIsRight.IsOn = block.body.Position.X < (480f + 600f);

			// Defaults to enabled and the loop below can only disable it, so it comes back on as
			// soon as no tracked ball is above Y 515.
			topPRR.IsEnabled = true;

			for (int i = 0; i < balls.Count; ++i)
			{
				if (balls[i].body.Position.Y < 515f)
				{
					topPRR.IsEnabled = false;
					break;
				}
			}

			// 1083 is 480 + 603. The block's X picks which of the two block-tied trigger groups is
			// active.
			if (block.body.Position.X < (480f + 603f))
			{
				for (int i = 0; i < balls.Count; ++i)
				{
					DeathBall deathBall = balls[i];
					// A tracked ball left of X 760 is nudged while the first ball is past X 550.
					// Between Y 1256 and 1286 it is pushed +5,000,000 in Y. Between Y 1200 and
					// 1256 it is pushed -25,000,000. For example, Y 1270 gets the first push and Y
					// 1230 the second.
					if (deathBall.body.Position.X < (480f + 280f) && ball.body.Position.X > 480f + 70f)
					{
						if (deathBall.body.Position.Y > 480f + 776f && deathBall.body.Position.Y < 480f + 806f)
						{
							deathBall.body.ApplyForce(new Vector2(0f, 5000000f));
						}
						else if (deathBall.body.Position.Y <= 480f + 806f && deathBall.body.Position.Y > 480f + 720f)
						{
							deathBall.body.ApplyForce(new Vector2(0f, -25000000f));
						}
					}
				}
				// blockLeftETRs turn on only once the block is under X 1000. Between X 1000 and
				// 1083 they keep whatever state they last had.
				if (block.body.Position.X < (480f + 520f))
				{
					for (int i = 0; i < blockLeftETRs.Count; ++i)
					{
						blockLeftETRs[i].NeverDetectObjects = false;
					}
				}
				// antiBlockLeftETRs are off whenever the block is left of X 1083.
				for (int i = 0; i < antiBlockLeftETRs.Count; ++i)
				{
					antiBlockLeftETRs[i].NeverDetectObjects = true;
				}
			}
			else
			{
				// From X 1083 onward, the groups trade places: anti regions detect and the
				// blockLeft regions do not.
				for (int i = 0; i < antiBlockLeftETRs.Count; ++i)
				{
					antiBlockLeftETRs[i].NeverDetectObjects = false;
				}
				for (int i = 0; i < blockLeftETRs.Count; ++i)
				{
					blockLeftETRs[i].NeverDetectObjects = true;
				}
			}

			// No fall-off check runs during a time backtrack or while the player is entering the
			// doorway.
			if (!TimeBacktracker.IsActive() &&
				GameWorld.player.state != PlayerState.EnteringDoorway)
			{
				for (int i = 0; i < balls.Count; ++i)
				{
					Vector2 diff = balls[i].body.Position - camera.AABBCenter;
					// A ball whose squared distance from the camera's box centre reaches the
					// square of its bounding radius has left the view. That queues a
					// LevelOverScreen with the DeathBallFallOff reason. The loop does not stop at
					// the first hit.
					if (diff.LengthSquared() >=
						camera.BoundingCircleRadius * camera.BoundingCircleRadius)
					{
						LevelOverScreen.Scenerio = LevelResetScenerio.DeathBallFallOff;
						GameWorld.screens.Add(new LevelOverScreen());
					}
				}
			}

			// Checks every dynamic body, including the decorative death balls and the block, not
			// just the tracked balls.
			bool noticeShadow = false;
			for (int i = 0; i < DynamicBodies.Count; ++i)
			{
				DynamicBody body = DynamicBodies[i];
				Vector2 diff = body.body.Position - new Vector2(870f + 13f, 847f);

				// Within 200 of (883, 847) and ignoring the left set's first fixture counts. For
				// example, a body at (950, 900) has a squared distance of 67² + 53² = 7298, which
				// is under 40000.
				if (diff.LengthSquared() < 200f * 200f && body.body.FixtureList[0].CollisionFilter.IsFixtureIgnored(leftPlatforms[0].body.FixtureList[0]))
				{
					noticeShadow = true;
					break;
				}
			}
			// When such a body is near, the coverup is drawn at 0.92499. Otherwise it drops to
			// 0.4001.
			horizontalCoverup.LayerDepth = noticeShadow ? .92499f : .4001f;

			// NeverKillPlayer is rebuilt for each tracked ball every frame, so the value set at
			// construction is replaced.
			if (!GameWorld.EnableDarkWorlds)
			{
				for (int i = 0; i < balls.Count; ++i)
				{
					DeathBall deathBall = balls[i];
					// In the light world the player must not be inverted. It is then protected in
					// either of two cases. In the first, the player is inside X 715..955, Y
					// 1000..1650 and on the right set while the ball is on the left set. In the
					// second, the player is above Y 710 and on the horizontal set.
					deathBall.NeverKillPlayer = !GameWorld.player.body.Inverted && ((Math.Abs(GameWorld.player.body.Position.Y - (1000f + 325f)) < 325f && Math.Abs(GameWorld.player.body.Position.X - (480f + 355f)) < 120f && !GameWorld.player.body.FixtureList[0].CollisionFilter.IsFixtureIgnored(rightPlatforms[0].body.FixtureList[0]) && !deathBall.body.FixtureList[0].CollisionFilter.IsFixtureIgnored(leftPlatforms[0].body.FixtureList[0])) ||
														(GameWorld.player.body.Position.Y < 440f + 270f && !GameWorld.player.body.FixtureList[0].CollisionFilter.IsFixtureIgnored(horizontalPlatforms[0].body.FixtureList[0])));
				}
			}
			else
			{
				for (int i = 0; i < balls.Count; ++i)
				{
					DeathBall deathBall = balls[i];
					// The dark world drops the inverted test and adds a third case. The player is
					// within 150 of (547.6198, 874.7115) or of (1228.012, 882.1967), still
					// collides with the right or the left set, and the ball collides with the
					// horizontal set.
					deathBall.NeverKillPlayer = 
						((Math.Abs(GameWorld.player.body.Position.Y - (1000f + 325f)) < 325f && Math.Abs(GameWorld.player.body.Position.X - (480f + 355f)) < 120f && !GameWorld.player.body.FixtureList[0].CollisionFilter.IsFixtureIgnored(rightPlatforms[0].body.FixtureList[0]) && !deathBall.body.FixtureList[0].CollisionFilter.IsFixtureIgnored(leftPlatforms[0].body.FixtureList[0])) ||
							(GameWorld.player.body.Position.Y < 440f + 270f && !GameWorld.player.body.FixtureList[0].CollisionFilter.IsFixtureIgnored(horizontalPlatforms[0].body.FixtureList[0]))) ||
						(((GameWorld.player.body.Position - new Vector2(547.6198f, 874.7115f)).LengthSquared() < 150 * 150 || (GameWorld.player.body.Position - new Vector2(1228.012f, 882.1967f)).LengthSquared() < 150 * 150) && (!GameWorld.player.body.FixtureList[0].CollisionFilter.IsFixtureIgnored(rightPlatforms[0].body.FixtureList[0]) || !GameWorld.player.body.FixtureList[0].CollisionFilter.IsFixtureIgnored(leftPlatforms[0].body.FixtureList[0])) && !deathBall.body.FixtureList[0].CollisionFilter.IsFixtureIgnored(horizontalPlatforms[0].body.FixtureList[0]));
				}


				// Decides whether ball2 and ball collide with each other; the result is applied
				// just below.
				bool twoBallsInTheirGravityPowerRange = true;
				// The grouping is (both balls above Y 960) or (ball in X 501..1277) or (ball2 in X
				// 501..1277). In any of those cases, the balls are split if only one of them
				// ignores the horizontal set. For example, ball at X 1100 on the horizontal set
				// with ball2 off it means they pass through each other.
				if (ball.body.Position.Y < 960 && ball2.body.Position.Y < 960 || (ball.body.Position.X > 501 && ball.body.Position.X < 1277) || (ball2.body.Position.X > 501 && ball2.body.Position.X < 1277))
				{
					if (ball.body.FixtureList[0].CollisionFilter.IsFixtureIgnored(horizontalPlatforms[0].body.FixtureList[0]) != ball2.body.FixtureList[0].CollisionFilter.IsFixtureIgnored(horizontalPlatforms[0].body.FixtureList[0]))
					{
						twoBallsInTheirGravityPowerRange = false;
					}
				}
				// Outside those cases, or when both agree on the horizontal set, the two balls
				// collide again.
				if (twoBallsInTheirGravityPowerRange)
				{
					ball2.ResetCollisionWith(ball.body);
				}
				else
				{
					ball2.IgnoreCollisionWith(ball.body);
				}
			}


			// Starts each frame at the base rate. The checks below only lower it, through Math.Min
			// or by setting 0, so the strictest matching case wins.
			float speedCap = .0075f;

			// The left half of the room is X < 1045 above Y 1000 and X < 1000 below it. The caps
			// here apply only while the player collides with the right set.
			if ((GameWorld.player.body.Position.X < 1045 && GameWorld.player.body.Position.Y < 1000f) ||
				(GameWorld.player.body.Position.X < 1000 && GameWorld.player.body.Position.Y >= 1000f))
			{
				if (!GameWorld.player.body.FixtureList[0].CollisionFilter.IsFixtureIgnored(rightPlatforms[0].body.FixtureList[0]))
				{
					// Passes when the block is past X 1020 or the player is below Y 1160; the 1267
					// bound falls inside the 1160 one. A LeftTrigger above 0.3 with the averaged
					// vector within π/4 of (0, 1) then caps the speed at 0.0015.
					if (block.body.Position.X > 1020f ||
						GameWorld.player.body.Position.Y > 1210f + 57f || GameWorld.player.body.Position.Y > 1160f)
					{
						if (GameWorld.controller.Contains(ActionType.LeftTrigger) > .3f &&
							RotationHelper.AngleDifference(GameWorld.player.AverageVector, new Vector2(0, 1f)) < (float)Math.PI / 4f)
						{
							speedCap = Math.Min(speedCap, .0015f);
						}
					}
					// A RightTrigger above 0.3 with the averaged vector within 1.0471714 rad of
					// (0, -1), below Y 670, hits this case. It caps the speed at 0.0015 under Y
					// 1290 and stops rotation entirely above that.
					if ((block.body.Position.X > 1020f || GameWorld.player.body.Position.Y < 1160f) &&
						(GameWorld.player.body.Position.Y > 610f + 60 && GameWorld.controller.Contains(ActionType.RightTrigger) > .3f &&
						RotationHelper.AngleDifference(GameWorld.player.AverageVector, new Vector2(0, -1f)) < 1.0471714f))
					{
						if (GameWorld.player.body.Position.Y > 1210f + 80f)
						{
							speedCap = Math.Min(speedCap, .0015f);
						}
						else
						{
							speedCap = 0f;
						}
					}
				}
			}
			else if (GameWorld.player.body.Position.X > 480f + 720f && GameWorld.player.body.Position.Y < 610f - 10 && GameWorld.controller.Contains(ActionType.RightTrigger) > .3f)
			{
				// In the top-right area, X > 1200 and Y < 600, any RightTrigger above 0.3 also
				// caps the speed at 0.0015.
				speedCap = Math.Min(speedCap, .0015f);
			}

			// This is the mirror case for the right half, X > 618 above Y 1000 and X > 824 below,
			// applied while the player collides with the left set. The triggers are swapped, and
			// the block bound becomes X < 785.
			if ((GameWorld.player.body.Position.X > 618f && GameWorld.player.body.Position.Y < 1000f) ||
				(GameWorld.player.body.Position.X > 467f + 357f && GameWorld.player.body.Position.Y >= 1000f))
			{
				if (!GameWorld.player.body.FixtureList[0].CollisionFilter.IsFixtureIgnored(leftPlatforms[0].body.FixtureList[0]))
				{
					if (block.body.Position.X < 780 + 5 ||
						GameWorld.player.body.Position.Y > 1210f + 57f || GameWorld.player.body.Position.Y < 1160f)
					{
						if (GameWorld.controller.Contains(ActionType.RightTrigger) > .3f &&
							RotationHelper.AngleDifference(GameWorld.player.AverageVector, new Vector2(0, 1f)) < (float)Math.PI / 4f)
						{
							speedCap = Math.Min(speedCap, .0015f);
						}
					}
					if ((block.body.Position.X < 780 + 5 || GameWorld.player.body.Position.Y < 1160f) &&
						(GameWorld.player.body.Position.Y > 610f + 60 && GameWorld.controller.Contains(ActionType.LeftTrigger) > .3f &&
						RotationHelper.AngleDifference(GameWorld.player.AverageVector, new Vector2(0, -1f)) < 1.0471714f))
					{
						if (GameWorld.player.body.Position.Y > 1210f + 80f)
						{
							speedCap = Math.Min(speedCap, .0015f);
						}
						else
						{
							speedCap = 0f;
						}
					}
				}
			}

			// Any tracked ball near the very top, above Y 30, limits the cap to 0.0045.
			for (int i = 0; i < balls.Count; ++i)
			{
				DeathBall ball = balls[i];

				if (ball.body.Position.Y < 30)
				{
					speedCap = Math.Min(speedCap, .0045f);
				}
			}

			// Near the left and bottom edges (X < 122, Y > 1960, or X < 490 with Y > 1848) the cap
			// is 0.0025.
			if (GameWorld.player.body.Position.X < 122f || GameWorld.player.body.Position.Y > 1960f || (GameWorld.player.body.Position.X < 490f && GameWorld.player.body.Position.Y > 1848f))
			{
				speedCap = Math.Min(speedCap, .0025f);
			}

			// The upper-left and top strips cap it at 0.0015.
			if ((GameWorld.player.body.Position.X < 455f && GameWorld.player.body.Position.Y < 476f) ||
				(GameWorld.player.body.Position.X < 900f && GameWorld.player.body.Position.Y < 100f) ||
				(GameWorld.player.body.Position.Y < 90f))
			{
				speedCap = Math.Min(speedCap, .0015f);
			}

			// The cap is not applied at once: rotationSpeedCap moves 3% of the way each frame.
			// Going from 0.0075 toward 0, the first frame gives 0.007275. The gap halves after
			// about 23 frames, since 0.97^23 ≈ 0.5.
			rotationSpeedCap += (speedCap - rotationSpeedCap) * .03f;

			//Stickiness for escherian movement
			if (Math.Abs(GameWorld.player.body.Position.Y - 1266f) < 67f)
			{
				//ETRs are active in this region
				if (GameWorld.player.body.Position.X < 500f && block.body.Position.X < 820f)
				{
					//Take the block! Player's moving over toward it
					block.body.ApplyForce(new Vector2(8200000f, 0f));
				}
				// This runs inside the band Y 1199..1333 around the block's Y of 1266.897. Below X
				// 820 the block is pushed right, and past X 980 it is pushed left. Both thresholds
				// lie between its two start positions, 688.015 and 1088.985.
				if (GameWorld.player.body.Position.X > 1290f && block.body.Position.X > 980f)
				{
					//Take the block! Player's moving the other direction
					block.body.ApplyForce(new Vector2(-8200000f, 0f));
				}
			}
		}
	}
}
