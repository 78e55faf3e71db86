/*
 * Builds and runs one level in two variants chosen by GameWorld.EnableDarkWorlds. The constructor
 * first queues a camera cinematic. It then adds the goal, spawn point, static terrain, death balls
 * and remaining objects in that order, and finally calls Reset. Terrain is split into two
 * collision layers, leftParts and rightParts, which are handed to EscherianTriggerRegion objects;
 * Reset starts the player and balls colliding with the left layer only. Each frame, Update keeps
 * the wisp on its chandelier and compares each ball's layer with the player's to decide whether
 * that ball may kill the player. Later build steps read fields set by earlier ones, so the build
 * order matters.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using TheBridge.Cameras;
using TheBridge.GameElements;
using TheBridge.LevelObjects;
using TheBridge.LevelObjects.Gravity;
using TheBridge.LevelObjects.Mechanics;
using TheBridge.LevelObjects.PhysicalObjects;
using TheBridge.LevelObjects.Platforms.Death;
using TheBridge.LevelObjects.Platforms.Standard;
using TheBridge.LevelObjects.SceneryObjects;
using TheBridge.Levels.Enums;
using TheBridge.Levels.LevelActionDelegates;
using TheBridge.Mathematics;
using TheBridge.Mathematics.AreaRegions;
using TheBridge.Rendering;
using TheBridge.WispManagement;

namespace TheBridge.Levels
{
    /// <summary>
    /// Level class built on LevelBase; each overridden build hook and Update calls its base version
    /// before doing its own work.
    /// </summary>
    class World4Level5 : LevelBase
    {
        /// <summary>
        /// Both buttons exist in both variants. leftButton's action differs: it enables the vortex
        /// field in the light variant and drives the second goal lock in the dark one. rightButton
        /// always drives the first goal lock.
        /// </summary>
        Button leftButton, rightButton;
        /// <summary>
        /// standardBall exists in both variants. mirroredBall is only created when EnableDarkWorlds
        /// is true and stays null otherwise, so each use of it sits behind the same flag.
        /// </summary>
        DeathBall standardBall, mirroredBall;
        /// <summary>
        /// The two terrain collision layers. Reset makes the player and balls collide with every
        /// body in leftParts and ignore every body in rightParts. The first entry of rightParts is
        /// also the body whose first fixture is probed each frame to tell which layer a body is on.
        /// </summary>
        List<PhysicalBody> leftParts, rightParts;
        /// <summary>
        /// Only assigned in the light variant, where the left button's FieldEnablingDelegate is
        /// given this instance.
        /// </summary>
        Vortex vortex;
        /// <summary>
        /// Kept so AddAdditionalLevelObjects can hand its GoalLocks entries to the buttons'
        /// GoalLockingDelegates.
        /// </summary>
        Goal goal;
        /// <summary>
        /// Null unless the light variant is active and the Intersection wisp has not been picked up
        /// yet; SetWispPosition checks for null before using it.
        /// </summary>
        Wisp wisp;
        /// <summary>
        /// The third chandelier; the wisp copies its body position and rotation every frame.
        /// </summary>
        Chandelier wispChandeller;

        public World4Level5()
            : base(LevelTitle.World4Level5, 0.0075f, new Vector2(1f, 0f))
        {
            // Pairs with the ResumeThread call at the end of the constructor. Reset, called in
            // between, makes its own StopThread/ResumeThread pair inside this one.
            ShadowDisplay.StopThread();

            // The starting camera position (638, 320) is also the final stop of both cinematic
            // sequences below, so the cinematic ends where the camera begins.
            camera = new Camera(new Vector2(638f, 320f), 890f);

            // Each Add appends one stop. Consecutive stops at the same position carry the same
            // other values here and differ only in their final argument.
            if (!GameWorld.EnableDarkWorlds)
            {
                camera.cinematics.Add(new Vector2(400, 90), MathHelper.Pi / 2f, 2.5f, 0f);
                camera.cinematics.Add(new Vector2(400, 90), MathHelper.Pi / 2f, 2.5f, 1.2f);
                camera.cinematics.Add(new Vector2(795, 398), MathHelper.Pi / 2f, 1f, 1.6f);
                camera.cinematics.Add(new Vector2(795, 398), MathHelper.Pi / 2f, 1f, 0.6f);
                // Count is read before the next Add, so DoorUnlockFrame indexes the stop added on
                // the following line. Four stops precede it here, giving 4, which is the fifth
                // stop.
                camera.cinematics.DoorUnlockFrame = camera.cinematics.Count;
                camera.cinematics.Add(new Vector2(795, 398), MathHelper.Pi / 2f, 1f, 0.5f);
                camera.cinematics.Add(new Vector2(540f, 540f), MathHelper.Pi / 2f, 2f, 1.6f);
                camera.cinematics.Add(new Vector2(638f, 320f), MathHelper.Pi / 2f, .808989f, 1.5f);
            }
            else
            {
                // The dark sequence pauses at more places. (524, 785) and (1225, 440) are the left
                // and right button positions, and (1079, 171) is the goal position, all set up
                // later in this class.
                camera.cinematics.Add(new Vector2(136, -13), MathHelper.Pi / 2f, 2.5f, 0f);
                camera.cinematics.Add(new Vector2(136, -13), MathHelper.Pi / 2f, 2.5f, 1.2f);

                camera.cinematics.Add(new Vector2(524, 785), MathHelper.Pi / 2f, 2.5f, 1.6f);
                camera.cinematics.Add(new Vector2(524, 785), MathHelper.Pi / 2f, 2.5f, 0.6f);

                camera.cinematics.Add(new Vector2(1225, 440), MathHelper.Pi / 2f, 2.5f, 1.6f);
                camera.cinematics.Add(new Vector2(1225, 440), MathHelper.Pi / 2f, 2.5f, 0.6f);

                camera.cinematics.Add(new Vector2(1079, 171), MathHelper.Pi / 2f, 2.5f, 1.2f);
                camera.cinematics.Add(new Vector2(1079, 171), MathHelper.Pi / 2f, 2.5f, 0.4f);

                // Eight stops precede this line, so DoorUnlockFrame is 8. That points at the next
                // stop, the third one held at the goal position (1079, 171).
                camera.cinematics.DoorUnlockFrame = camera.cinematics.Count;
                camera.cinematics.Add(new Vector2(1079, 171), MathHelper.Pi / 2f, 2.5f, 1.1f);

                // 622 - 32 gives y = 590, at the same x, 529.7706, as the player spawn point.
                camera.cinematics.Add(new Vector2(529.7706f, 622 - 32f), MathHelper.Pi / 2f, 2.5f, 1.2f);
                camera.cinematics.Add(new Vector2(638f, 320f), MathHelper.Pi / 2f, .808989f, 2f);
            }

            // Run is called only after every stop and the unlock index have been set.
            camera.cinematics.Run();

            background = new BackgroundManager(this, ImageType.BackgroundSea);

            // The order of these calls matters. AddAdditionalLevelObjects reads goal, both part
            // lists and both balls, so the goal, platforms and balls must exist first. Reset then
            // needs the part lists and balls as well.
            AddGoal();
            SetPlayerSpawnPoint();
            AddStaticPlatforms();
            AddNonStaticBlocks();
            AddAdditionalLevelObjects();

            // Applies the starting collision layers from the lists filled above; this is the same
            // state restored on every later reset.
            Reset();

            // The song is loaded under the key "Water Prelude" and played by that same key, so the
            // two strings must match.
            GameWorld.audioManager.LoadSong("Water Prelude", "Music\\Water Prelude");
            GameWorld.audioManager.SongPlay("Water Prelude", true);

            ShadowDisplay.ResumeThread();
        }

        public override void AddGoal()
        {
            base.AddGoal();

            // The lock-count argument is 2 in the dark variant and 1 otherwise. This matches the
            // buttons wired later: GoalLocks[0] in both variants and GoalLocks[1] only in the dark
            // one. The goal's target is the level LevelManager returns as next after this one.
            LevelObjects.Add(goal = new Goal(this, new Vector2(1079f, 171f), -2.6179938f, .401f, LevelManager.GetNextLevel(levelTitle), ImageType.DoorwayNoBricks, false, false, GameWorld.EnableDarkWorlds ? 2 : 1, new Vector2(-19f, 18f)));
            goal.EnterAngle = .5f;
        }

        /// <summary>
        /// The spawn x, 529.7706, is shared with the dark variant's second-to-last cinematic stop.
        /// </summary>
        public override void SetPlayerSpawnPoint()
        {
            base.SetPlayerSpawnPoint();

            PlayerStartPosition = new Vector2(529.7706f, 708.4984f);
            PlayerStartRotation = -7.854676f;
        }

        /// <summary>
        /// Creates one ball in the light variant and two in the dark one; the gravity controller,
        /// Reset and Update all read these fields afterwards.
        /// </summary>
        public override void AddNonStaticBlocks()
        {
            base.AddNonStaticBlocks();

            // The ball's start position, rotation and gravity plane depend on the variant: PlaneA
            // in the light one, PlaneC in the dark one, where a second ball on PlaneD follows
            // below.
            if (!GameWorld.EnableDarkWorlds)
                DynamicBodies.Add(standardBall = new DeathBall(this, .501f, new Vector2(316.3973f, -93.83286f), -9.489116f, GravityPlane.PlaneA));
            else
                DynamicBodies.Add(standardBall = new DeathBall(this, .501f, new Vector2(91.01308f, 23.39096f), -5.128461f, GravityPlane.PlaneC));

            // Each ball gets the blue overlay and a zero draw offset in the same way.
            standardBall.UseBlueOverlay = true;
            standardBall.drawOffset = Vector2.Zero;

            if (GameWorld.EnableDarkWorlds)
            {
                DynamicBodies.Add(mirroredBall = new DeathBall(this, .502f, new Vector2(181.2852f, -49.30651f), -11.85187f, GravityPlane.PlaneD));
                mirroredBall.UseBlueOverlay = true;
                mirroredBall.drawOffset = Vector2.Zero;
            }
        }

        /// <summary>
        /// Every platform built here goes into exactly one of leftParts or rightParts: three
        /// outline shapes and eight boxes. Reset, the button setup and the Escherian regions all
        /// depend on this split.
        /// </summary>
        public override void AddStaticPlatforms()
        {
            base.AddStaticPlatforms();

            // New lists are created on each call, so the layers hold only the bodies added below.
            rightParts = new List<PhysicalBody>();
            leftParts = new List<PhysicalBody>();

            Platform platform;

            #region Left divider (layer zero)

            // Outer shell of the left layer: one platform whose outline is given in local
            // coordinates and shifted by (-416, -579). The outline starts at (85, 147) and closes
            // back along the x = 85 edge at (85, 510).
            PhysicalBodies.Add(platform = new Platform(this, .4f, new Vector2(-416, -579),
                0, new Vertices(new Vector2[]{new Vector2(85, 147),
                new Vector2(1052, 147),
                new Vector2(1214, 147),
                new Vector2(1275, 147),
                new Vector2(1305, 147),
                new Vector2(1323, 147),
                new Vector2(1335, 147),
                new Vector2(1343, 147),
                new Vector2(1349, 147),
                new Vector2(1354, 147),
                new Vector2(1358, 147),
                new Vector2(1361, 147),
                new Vector2(1364, 147),
                new Vector2(1366, 147),
                new Vector2(1368, 147),
                new Vector2(1370, 147),
                new Vector2(1372, 147),
                new Vector2(1374, 147),
                new Vector2(1374, 648),
                new Vector2(1374, 732),
                new Vector2(1374, 763),
                new Vector2(1374, 779),
                new Vector2(1374, 788),
                new Vector2(1374, 794),
                new Vector2(1374, 798),
                new Vector2(1374, 801),
                new Vector2(1374, 804),
                new Vector2(1374, 806),
                new Vector2(1374, 808),
                new Vector2(1374, 810),
                new Vector2(1374, 812),
                new Vector2(1374, 814),
                new Vector2(1374, 816),
                new Vector2(1168, 696),
                new Vector2(869, 524),
                new Vector2(817, 494),
                new Vector2(793, 481),
                new Vector2(777, 475),
                new Vector2(762, 472),
                new Vector2(735, 472),
                new Vector2(719, 475),
                new Vector2(554, 539),
                new Vector2(537, 546),
                new Vector2(522, 555),
                new Vector2(513, 562),
                new Vector2(502, 573),
                new Vector2(492, 586),
                new Vector2(485, 598),
                new Vector2(478, 616),
                new Vector2(474, 637),
                new Vector2(474, 717),
                new Vector2(474, 731),
                new Vector2(474, 736),
                new Vector2(474, 739),
                new Vector2(474, 741),
                new Vector2(475, 743),
                new Vector2(678, 743),
                new Vector2(730, 743),
                new Vector2(739, 743),
                new Vector2(750, 746),
                new Vector2(761, 752),
                new Vector2(767, 757),
                new Vector2(774, 766),
                new Vector2(779, 777),
                new Vector2(802, 868),
                new Vector2(824, 950),
                new Vector2(829, 969),
                new Vector2(836, 984),
                new Vector2(880, 1029),
                new Vector2(887, 1036),
                new Vector2(895, 1050),
                new Vector2(897, 1058),
                new Vector2(897, 1320),
                new Vector2(897, 1364),
                new Vector2(897, 1381),
                new Vector2(897, 1389),
                new Vector2(897, 1394),
                new Vector2(897, 1398),
                new Vector2(897, 1401),
                new Vector2(897, 1403),
                new Vector2(897, 1405),
                new Vector2(898, 1407),
                new Vector2(1004, 1407),
                new Vector2(1022, 1407),
                new Vector2(1029, 1407),
                new Vector2(1033, 1407),
                new Vector2(1035, 1407),
                new Vector2(1037, 1407),
                new Vector2(1038, 1270),
                new Vector2(1038, 1248),
                new Vector2(1041, 1239),
                new Vector2(1044, 1233),
                new Vector2(1048, 1228),
                new Vector2(1056, 1222),
                new Vector2(1066, 1218),
                new Vector2(1117, 1211),
                new Vector2(1180, 1199),
                new Vector2(1230, 1187),
                new Vector2(1269, 1175),
                new Vector2(1298, 1164),
                new Vector2(1332, 1147),
                new Vector2(1368, 1126),
                new Vector2(1397, 1106),
                new Vector2(1426, 1082),
                new Vector2(1450, 1058),
                new Vector2(1473, 1031),
                new Vector2(1503, 988),
                new Vector2(1620, 785),
                new Vector2(1628, 771),
                new Vector2(1632, 764),
                new Vector2(1634, 760),
                new Vector2(1635, 758),
                new Vector2(1543, 704),
                new Vector2(1517, 689),
                new Vector2(1512, 686),
                new Vector2(1508, 684),
                new Vector2(1506, 683),
                new Vector2(1504, 682),
                new Vector2(1381, 896),
                new Vector2(1361, 927),
                new Vector2(1342, 951),
                new Vector2(1326, 967),
                new Vector2(1322, 971),
                new Vector2(1312, 975),
                new Vector2(1301, 976),
                new Vector2(1295, 976),
                new Vector2(1293, 976),
                new Vector2(1291, 976),
                new Vector2(1293, 969),
                new Vector2(1370, 840),
                new Vector2(1380, 823),
                new Vector2(1381, 259),
                new Vector2(1381, 202),
                new Vector2(1381, 181),
                new Vector2(1381, 170),
                new Vector2(1381, 164),
                new Vector2(1381, 160),
                new Vector2(1381, 157),
                new Vector2(1381, 154),
                new Vector2(1381, 152),
                new Vector2(1381, 150),
                new Vector2(1381, 148),
                new Vector2(1566, 147),
                new Vector2(1658, 147),
                new Vector2(1693, 147),
                new Vector2(1710, 147),
                new Vector2(1720, 147),
                new Vector2(1727, 147),
                new Vector2(1732, 147),
                new Vector2(1736, 147),
                new Vector2(1739, 147),
                new Vector2(1742, 147),
                new Vector2(1744, 147),
                new Vector2(1746, 147),
                new Vector2(1748, 147),
                new Vector2(1749, 873),
                new Vector2(1749, 1236),
                new Vector2(1749, 1373),
                new Vector2(1749, 1441),
                new Vector2(1749, 1481),
                new Vector2(1749, 1507),
                new Vector2(1749, 1525),
                new Vector2(1749, 1538),
                new Vector2(1749, 1548),
                new Vector2(1749, 1556),
                new Vector2(1749, 1562),
                new Vector2(1749, 1567),
                new Vector2(1749, 1571),
                new Vector2(1749, 1575),
                new Vector2(1749, 1578),
                new Vector2(1749, 1581),
                new Vector2(1749, 1584),
                new Vector2(1749, 1586),
                new Vector2(1749, 1588),
                new Vector2(1749, 1590),
                new Vector2(1749, 1592),
                new Vector2(1749, 1594),
                new Vector2(1749, 1596),
                new Vector2(1749, 1598),
                new Vector2(917, 1599),
                new Vector2(501, 1599),
                new Vector2(344, 1599),
                new Vector2(266, 1599),
                new Vector2(220, 1599),
                new Vector2(191, 1599),
                new Vector2(171, 1599),
                new Vector2(156, 1599),
                new Vector2(145, 1599),
                new Vector2(136, 1599),
                new Vector2(129, 1599),
                new Vector2(123, 1599),
                new Vector2(118, 1599),
                new Vector2(114, 1599),
                new Vector2(110, 1599),
                new Vector2(107, 1599),
                new Vector2(104, 1599),
                new Vector2(101, 1599),
                new Vector2(99, 1599),
                new Vector2(97, 1599),
                new Vector2(95, 1599),
                new Vector2(93, 1599),
                new Vector2(91, 1599),
                new Vector2(89, 1599),
                new Vector2(87, 1599),
                new Vector2(85, 1599),
                new Vector2(85, 510)}), true, false));
            // Being in leftParts, this shell collides with the player and standardBall after
            // Reset.
            leftParts.Add(platform);

            #endregion
            #region Left divider (layer one)

            // A second, smaller left-layer shape with the same offset, first argument and flags as
            // the shell above.
            PhysicalBodies.Add(platform = new Platform(this, .4f, new Vector2(-416, -579),
                0, new Vertices(new Vector2[]{new Vector2(1084, 829),
                new Vector2(1095, 829),
                new Vector2(1103, 830),
                new Vector2(1297, 942),
                new Vector2(1311, 950),
                new Vector2(1319, 955),
                new Vector2(1324, 960),
                new Vector2(1326, 963),
                new Vector2(1325, 968),
                new Vector2(1309, 982),
                new Vector2(1286, 998),
                new Vector2(1251, 1018),
                new Vector2(1224, 1030),
                new Vector2(1192, 1040),
                new Vector2(1141, 1052),
                new Vector2(1131, 1053),
                new Vector2(1123, 1052),
                new Vector2(1115, 1049),
                new Vector2(1107, 1043),
                new Vector2(1102, 1036),
                new Vector2(1071, 925),
                new Vector2(1058, 876),
                new Vector2(1057, 863),
                new Vector2(1057, 856),
                new Vector2(1062, 844),
                new Vector2(1067, 838),
                new Vector2(1074, 833)}), true, false));
            leftParts.Add(platform);

            #endregion
            #region Right divider

            // The right layer's shell, offset by (-417, -579.4) rather than the left's (-416,
            // -579). As the first body in rightParts, its first fixture is the one Update and
            // SetBallKillingPlayerStatus probe to tell which layer a body is on.
            PhysicalBodies.Add(platform = new Platform(this, .2f, new Vector2(-417, -579.4f),
                0, new Vertices(new Vector2[]{new Vector2(250, 400),
                new Vector2(1375, 400),
                new Vector2(1563, 400),
                new Vector2(1633, 400),
                new Vector2(1668, 400),
                new Vector2(1689, 400),
                new Vector2(1702, 400),
                new Vector2(1711, 400),
                new Vector2(1718, 400),
                new Vector2(1723, 400),
                new Vector2(1727, 400),
                new Vector2(1731, 400),
                new Vector2(1734, 400),
                new Vector2(1737, 400),
                new Vector2(1739, 400),
                new Vector2(1741, 400),
                new Vector2(1743, 400),
                new Vector2(1745, 400),
                new Vector2(1747, 400),
                new Vector2(1749, 400),
                new Vector2(1749, 1300),
                new Vector2(1749, 1450),
                new Vector2(1749, 1506),
                new Vector2(1749, 1534),
                new Vector2(1749, 1551),
                new Vector2(1749, 1562),
                new Vector2(1749, 1570),
                new Vector2(1749, 1576),
                new Vector2(1749, 1580),
                new Vector2(1749, 1583),
                new Vector2(1749, 1586),
                new Vector2(1749, 1589),
                new Vector2(1749, 1591),
                new Vector2(1749, 1593),
                new Vector2(1749, 1595),
                new Vector2(1749, 1597),
                new Vector2(1749, 1599),
                new Vector2(624, 1599),
                new Vector2(436, 1599),
                new Vector2(366, 1599),
                new Vector2(331, 1599),
                new Vector2(310, 1599),
                new Vector2(297, 1599),
                new Vector2(288, 1599),
                new Vector2(281, 1599),
                new Vector2(276, 1599),
                new Vector2(272, 1599),
                new Vector2(268, 1599),
                new Vector2(265, 1599),
                new Vector2(262, 1599),
                new Vector2(260, 1599),
                new Vector2(258, 1599),
                new Vector2(256, 1599),
                new Vector2(254, 1599),
                new Vector2(252, 1599),
                new Vector2(250, 1599),
                new Vector2(250, 1025),
                new Vector2(250, 929),
                new Vector2(250, 893),
                new Vector2(250, 875),
                new Vector2(250, 864),
                new Vector2(250, 857),
                new Vector2(250, 852),
                new Vector2(250, 848),
                new Vector2(250, 845),
                new Vector2(250, 842),
                new Vector2(250, 840),
                new Vector2(250, 838),
                new Vector2(250, 836),
                new Vector2(250, 834),
                new Vector2(897, 834),
                new Vector2(1060, 834),
                new Vector2(1088, 834),
                new Vector2(1102, 834),
                new Vector2(1108, 834),
                new Vector2(1590, 1112),
                new Vector2(1609, 1123),
                new Vector2(1618, 1128),
                new Vector2(1622, 1130),
                new Vector2(1625, 1132),
                new Vector2(1627, 1133),
                new Vector2(1674, 1053),
                new Vector2(1689, 1027),
                new Vector2(1694, 1018),
                new Vector2(1697, 1013),
                new Vector2(1699, 1009),
                new Vector2(1700, 1007),
                new Vector2(1701, 1005),
                new Vector2(1220, 726),
                new Vector2(1195, 712),
                new Vector2(1185, 707),
                new Vector2(483, 707),
                new Vector2(366, 707),
                new Vector2(322, 707),
                new Vector2(300, 707),
                new Vector2(287, 707),
                new Vector2(278, 707),
                new Vector2(272, 707),
                new Vector2(268, 707),
                new Vector2(264, 707),
                new Vector2(261, 707),
                new Vector2(258, 707),
                new Vector2(256, 707),
                new Vector2(254, 707),
                new Vector2(252, 707),
                new Vector2(250, 707),
                new Vector2(250, 476)}), true, false));
            rightParts.Add(platform);

            #endregion
            #region Box stacks

            // Four boxes per layer. The left ones form mirrored pairs about x = 524: (676 + 372) /
            // 2 = 524 and (661 + 387) / 2 = 524, with opposite rotations ±.25 and ±1.15. 524 is
            // also the left button's x.
            PhysicalBodies.Add(platform = new Platform(this, 0, new Vector2(676f, 833f),
                -.25f, BoxStatic.Get(BoxType.box1by1), true, true));
            leftParts.Add(platform);

            PhysicalBodies.Add(platform = new Platform(this, 0, new Vector2(372f, 833f),
                .25f, BoxStatic.Get(BoxType.box1by1), true, true));
            leftParts.Add(platform);

            PhysicalBodies.Add(platform = new Platform(this, 0, new Vector2(661f, 782f),
                -1.15f, BoxStatic.Get(BoxType.box1by1), false, true));
            leftParts.Add(platform);

            PhysicalBodies.Add(platform = new Platform(this, 0, new Vector2(387f, 782f),
                1.15f, BoxStatic.Get(BoxType.box1by1), false, true));
            leftParts.Add(platform);

            // These four boxes go into rightParts, so after Reset the player and balls ignore
            // them, just like the right shell.
            PhysicalBodies.Add(platform = new Platform(this, 0, new Vector2(1343f, 331f),
                -1.2971976f, BoxStatic.Get(BoxType.box1by1), true, true));
            rightParts.Add(platform);

            PhysicalBodies.Add(platform = new Platform(this, 0, new Vector2(1192f, 594f),
                -.7971976f, BoxStatic.Get(BoxType.box1by1), true, true));
            rightParts.Add(platform);

            PhysicalBodies.Add(platform = new Platform(this, 0, new Vector2(1255f, 271f),
                -2.1971974f, BoxStatic.Get(BoxType.box1by1), false, true));
            rightParts.Add(platform);

            PhysicalBodies.Add(platform = new Platform(this, 0, new Vector2(1094f, 549f),
                .102802396f, BoxStatic.Get(BoxType.box1by1), false, true));
            rightParts.Add(platform);

            #endregion
        }

        /// <summary>
        /// Adds scenery, buttons, trigger regions, gravity control, rain, chandeliers and the wisp.
        /// It relies on goal, both balls and both part lists already existing.
        /// </summary>
        public override void AddAdditionalLevelObjects()
        {
            base.AddAdditionalLevelObjects();

            // Nine overlay tiles take values rising from .8 to .8008 and share one final argument,
            // 400/560 (about 0.714). The same ratio is used for the background pieces further
            // down.
            LevelObjects.Add(new SingleImageScenery(this, .8f, ImageType.W4LCOverlay1, new Vector2(-293f, -582f), 0, 400f/560f));
            LevelObjects.Add(new SingleImageScenery(this, .8001f, ImageType.W4LCOverlay1b, new Vector2(702f, -582f), 0, 400f/560f));
            LevelObjects.Add(new SingleImageScenery(this, .8002f, ImageType.W4LCOverlay1c, new Vector2(1584f, -522.25f), 0, 400f/560f));
            LevelObjects.Add(new SingleImageScenery(this, .8003f, ImageType.W4LCOverlay1d, new Vector2(1538.75f, 413f), 0, 400f/560f));
            LevelObjects.Add(new SingleImageScenery(this, .8004f, ImageType.W4LCOverlay1e, new Vector2(554.5f, 413f), 0, 400f/560f));
            LevelObjects.Add(new SingleImageScenery(this, .8005f, ImageType.W4LCOverlay1f, new Vector2(-371.25f, 413f), 0, 400f/560f));
            LevelObjects.Add(new SingleImageScenery(this, .8006f, ImageType.W4LCOverlay1g, new Vector2(-166.5f, 1320.75f), 0, 400f/560f));
            LevelObjects.Add(new SingleImageScenery(this, .8007f, ImageType.W4LCOverlay1h, new Vector2(834.25f, 1320.75f), 0, 400f/560f));
            LevelObjects.Add(new SingleImageScenery(this, .8008f, ImageType.W4LCOverlay1i, new Vector2(1618.5f, 1222f), 0, 400f/560f));

            // This key block uses rotation -π/3, the same as rightButton, which always drives a
            // goal lock. The next piece is swapped by variant to match leftButton: KeyBlock when
            // it drives a goal lock, VortexBlock when it enables the vortex.
            LevelObjects.Add(new SingleImageScenery(this, .8009f, ImageType.KeyBlock,
                new Vector2(1303.8f, 512.5f), -MathHelper.Pi/3f));
            // The image depends on the variant.
            LevelObjects.Add(new SingleImageScenery(this, .8009f, GameWorld.EnableDarkWorlds ? ImageType.KeyBlock : ImageType.VortexBlock,
                new Vector2(545, 895f), 0, .6f));

            LevelObjects.Add(new SingleImageScenery(this, .4f, ImageType.W4LCBackground1,
                new Vector2(199.25f, 162.5f), 0, 400f/560f));
            LevelObjects.Add(new SingleImageScenery(this, .4f, ImageType.W4LCBackground1b,
                new Vector2(406f, 418.25f), 0, 400f/560f));
            LevelObjects.Add(new SingleImageScenery(this, .4f, ImageType.W4LCBackground1c,
                new Vector2(843.5f, 491f), 0, 400f/560f));
            LevelObjects.Add(new SingleImageScenery(this, .39f, ImageType.W4LCOverlay2,
                new Vector2(1070.75f, 199.5f), 0, 400f/560f));
            LevelObjects.Add(new SingleImageScenery(this, .2f, ImageType.W4LCBackground2,
                new Vector2(941.75f, 370.5f), 0, 400f/560f));

            if (!GameWorld.EnableDarkWorlds)
            {
                // The vortex is created before the button so that FieldEnablingDelegate can be
                // given the instance.
                LevelObjects.Add(vortex = new Vortex(this, new Vector2(485f, 305f), 135f, true));
                LevelObjects.Add(leftButton = new Button(this, .41f,
                    new ILevelActionDelegate[] { new FieldEnablingDelegate(vortex) }, new Vector2(524f, 785f), 0,
                    ImageType.ButtonFront, ImageType.ButtonBack, ImageType.ButtonMiddle, .84f));
                leftButton.drawOffset = Vector2.Zero;
                // ButtonUpForceDelta is set only on leftButton, to the same 27000 in both
                // branches.
                leftButton.ButtonUpForceDelta = 27000;
            }
            else
            {
                // The second goal lock used here exists only because AddGoal requested two locks
                // when EnableDarkWorlds is true.
                LevelObjects.Add(leftButton = new Button(this, .41f,
                    new ILevelActionDelegate[] { new GoalLockingDelegate(goal.GoalLocks[1]) }, new Vector2(524f, 785f), 0,
                    ImageType.ButtonFront, ImageType.ButtonBack, ImageType.ButtonMiddle, .84f));
                leftButton.drawOffset = Vector2.Zero;
                leftButton.ButtonUpForceDelta = 27000;
            }

            // y is 297 + 143/2 + 143/2 = 297 + 71.5 + 71.5 = 440, the same point the dark
            // cinematic visits.
            LevelObjects.Add(rightButton = new Button(this, .21f,
                new ILevelActionDelegate[] { new GoalLockingDelegate(goal.GoalLocks[0]) },
                new Vector2(1225f, 297f + 143f/2 + 143f/2), -MathHelper.Pi / 3f,
                ImageType.ButtonFront, ImageType.ButtonBack, ImageType.ButtonMiddle, .84f));
            rightButton.drawOffset = Vector2.Zero;

            // Both buttons ignore every body in both layers, so they pass through the terrain
            // whatever collision state Reset sets for the player and balls.
            foreach (PhysicalBody group in leftParts)
            {
                rightButton.IgnoreCollisionWith(group.body);
                leftButton.IgnoreCollisionWith(group.body);
            }
            foreach (PhysicalBody group in rightParts)
            {
                rightButton.IgnoreCollisionWith(group.body);
                leftButton.IgnoreCollisionWith(group.body);
            }

            // A diamond with corners 100 units out along each axis, shared by the two
            // layer-swapping regions below.
            Vertices glasses = new Vertices(new Vector2[]{new Vector2(-100, 0), new Vector2(0, -100), new Vector2(100, 0), new Vector2(0, 100)});

            // The two regions get the layer lists in opposite order: (leftParts, rightParts) at
            // (711, 162) and (rightParts, leftParts) at (851, 232). Their final arguments are .5
            // and .3.
            LevelObjects.Add(new EscherianTriggerRegion(this, glasses,
                new Vector2(711, 162), leftParts, rightParts, .5f));
            LevelObjects.Add(new EscherianTriggerRegion(this, glasses,
                new Vector2(851, 232), rightParts, leftParts, .3f));

            // bodyPart is never filled. The same empty list is passed as both list arguments to
            // each of the six regions below, so none of them is given any platform.
            List<PhysicalBody> bodyPart = new List<PhysicalBody>();
            // 513 - 27 gives y = 486.
            LevelObjects.Add(new EscherianTriggerRegion(this, BoxStatic.Get(BoxType.box1by1),
                new Vector2(774, 513 - 27), bodyPart, bodyPart, .5f));
            LevelObjects.Add(new EscherianTriggerRegion(this, BoxStatic.Get(BoxType.box2by1),
                new Vector2(543, 590), bodyPart, bodyPart, .5f));
            LevelObjects.Add(new EscherianTriggerRegion(this, BoxStatic.Get(BoxType.box1by1),
                new Vector2(454, 306), bodyPart, bodyPart, .5f));
            LevelObjects.Add(new EscherianTriggerRegion(this, BoxStatic.Get(BoxType.box1byp5),
                new Vector2(454, 440), bodyPart, bodyPart, .15f));
            LevelObjects.Add(new EscherianTriggerRegion(this, BoxStatic.Get(BoxType.box1byp3),
                new Vector2(596, 468), bodyPart, bodyPart, .15f));
            LevelObjects.Add(new EscherianTriggerRegion(this, BoxStatic.Get(BoxType.box1by1),
                new Vector2(632, 346), bodyPart, bodyPart, .5f));

            // A 120 by 170 rectangle centred on the origin. It is rotated by -π/3 before being
            // used for the gravity control region, matching the -π/3 rotation of rightButton and
            // the key block.
            Vertices glasses2 = new Vertices(new Vector2[]{new Vector2(-60, -85), new Vector2(60, -85),
                new Vector2(60, 85), new Vector2(-60, 85)});

            glasses2.Rotate(-MathHelper.Pi / 3f);

            // The controller is given every ball that exists in the current variant, so
            // mirroredBall is only listed when it was created.
            if (GameWorld.EnableDarkWorlds)
            {
                LevelObjects.Add(new GravityPlaneController(this, new Vector2(1f, -.2f), (GravityPlane)GravityPlane.PlaneA,
                    new DynamicBody[] { standardBall, mirroredBall }));
            }
            else
            {
                LevelObjects.Add(new GravityPlaneController(this, new Vector2(1f, -.2f), (GravityPlane)GravityPlane.PlaneA, new DynamicBody[] { standardBall }));
            }
            // Uses the rotated glasses2 shape, placed at (488, 11).
            LevelObjects.Add(new GravityPlaneControlRegion(this, glasses2, new Vector2(488f, 11f)));

            LevelObjects.Add(new SingleImageScenery(this, .8164f, ImageType.W4LCBlue, new Vector2(475, 22f), 0));

            // In the dark variant, one raindrop manager is added per ball plane, PlaneC and
            // PlaneD, each with an extra argument 4; the light variant uses PlaneA only, which is
            // standardBall's plane there.
            if (GameWorld.EnableDarkWorlds)
            {
                LevelObjects.Add(new RaindropManager(this, .05f, (GravityPlane)GravityPlane.PlaneC, 1, true, null, 4));
                LevelObjects.Add(new RaindropManager(this, .05f, (GravityPlane)GravityPlane.PlaneD, 1, true, null, 4));
            }
            else
                LevelObjects.Add(new RaindropManager(this, .05f, (GravityPlane)GravityPlane.PlaneA, 1, true, null));

            // Three chandeliers follow one pattern. Each chandelier goes into DynamicBodies, and
            // its chain and link-base scenery go into LevelObjects. The chain then ignores both
            // buttons' body and buttonBody and every body in PhysicalBodies at that moment. The
            // gravity plane is chosen by variant as a raw enum value.
            Chandelier chandelier;
            Chain chain;

            DynamicBodies.Add(chandelier = new Chandelier(this, .95f, (GravityPlane)(GameWorld.EnableDarkWorlds ? 3 : 0),
                new Vector2(1212, 98f), 0, ImageType.HangingPlanter));
            LevelObjects.Add(chain = new Chain(this, chandelier, new Vector2(1212, 321f)) { ForceDrawOffset = true });
            LevelObjects.Add(new SingleImageScenery(this, .94f, ImageType.LinkBase2, new Vector2(1212, 313f), 0));
            chain.IgnoreCollision(leftButton.body);
            chain.IgnoreCollision(leftButton.buttonBody);
            chain.IgnoreCollision(rightButton.body);
            chain.IgnoreCollision(rightButton.buttonBody);
            // The loop covers PhysicalBodies as it stands here, which includes every platform from
            // AddStaticPlatforms. Any body added to that list after this point is not ignored by
            // this chain.
            for (int i = 0; i < PhysicalBodies.Count; i++)
                chain.IgnoreCollision(PhysicalBodies[i].body);

            // Second chandelier, hung from a chain anchored at (290, 897) with its link base at
            // (298, 897).
            DynamicBodies.Add(chandelier = new Chandelier(this, .95f, (GravityPlane)(GameWorld.EnableDarkWorlds ? 0 : 1),
                new Vector2(432, 897f), 0, ImageType.HangingPlanter));
            LevelObjects.Add(chain = new Chain(this, chandelier, new Vector2(290, 897f)) { ForceDrawOffset = true });
            LevelObjects.Add(new SingleImageScenery(this, .94f, ImageType.LinkBase2, new Vector2(298, 897), 0));
            chain.IgnoreCollision(leftButton.body);
            chain.IgnoreCollision(leftButton.buttonBody);
            chain.IgnoreCollision(rightButton.body);
            chain.IgnoreCollision(rightButton.buttonBody);
            for (int i = 0; i < PhysicalBodies.Count; i++)
                chain.IgnoreCollision(PhysicalBodies[i].body);

            // This one is kept in wispChandeller because the wisp is attached to it each frame.
            DynamicBodies.Add(wispChandeller = new Chandelier(this, .95f, (GravityPlane)(GameWorld.EnableDarkWorlds ? 4 : 1),
                new Vector2(448, -336f), 0, ImageType.HangingPlanter));
            LevelObjects.Add(chain = new Chain(this, wispChandeller, new Vector2(175, -336f)) { ForceDrawOffset = true });
            LevelObjects.Add(new SingleImageScenery(this, .94f, ImageType.LinkBase2, new Vector2(183, -336), 0));
            chain.IgnoreCollision(leftButton.body);
            chain.IgnoreCollision(leftButton.buttonBody);
            chain.IgnoreCollision(rightButton.body);
            chain.IgnoreCollision(rightButton.buttonBody);
            for (int i = 0; i < PhysicalBodies.Count; i++)
                chain.IgnoreCollision(PhysicalBodies[i].body);

            // The wisp appears only in the light variant and only until it has been picked up. It
            // is created at Vector2.Zero and moved onto the chandelier at once.
            if (!WispManager.HasPickedUpWisp(WispType.Intersection) && !GameWorld.EnableDarkWorlds)
            {
                LevelObjects.Add(wisp = new Wisp(this, .95f, Vector2.Zero, WispType.Intersection));
                SetWispPosition();
            }
        }

        /// <summary>
        /// Places the wisp 20 units from the chandelier body, along the direction of the body's
        /// rotation plus 1.5π, and copies that rotation so the wisp follows the planter. It is
        /// called when the wisp is created and on every Update, and does nothing when wisp is null.
        /// </summary>
        void SetWispPosition()
        {
            if (wisp != null)
            {
                Vector2 direction = RotationHelper.AngleToVector2(wispChandeller.body.Rotation + MathHelper.Pi * 1.5f);

                wisp.Position = wispChandeller.body.Position + 20 * direction;
                wisp.ForcedRotation = wispChandeller.body.Rotation;
            }
        }

        /// <summary>
        /// Restores the starting collision layers after base.Reset. The player and standardBall
        /// collide with every leftParts body and ignore every rightParts body, and in the dark
        /// variant mirroredBall is treated the same way. The whole reset runs between a StopThread
        /// and a ResumeThread call.
        /// </summary>
        public override void Reset()
        {
            ShadowDisplay.StopThread();

            base.Reset();

            // Left parts are reset to collide with these bodies, while right parts are set to
            // ignore them. Swapping these two loops would start the player on the other layer.
            for (int i = 0; i < leftParts.Count; i++)
            {
                PhysicalBody group = leftParts[i];
                group.ResetCollisionWith(GameWorld.player.body);
                group.ResetCollisionWith(standardBall.body);
                // EnableDarkWorlds is read again here. It must still hold the value used during
                // construction, because mirroredBall is null in the light variant.
                if (GameWorld.EnableDarkWorlds)
                    group.ResetCollisionWith(mirroredBall.body);
            }
            for (int i = 0; i < rightParts.Count; i++)
            {
                PhysicalBody group = rightParts[i];
                group.IgnoreCollisionWith(GameWorld.player.body);
                group.IgnoreCollisionWith(standardBall.body);
                if (GameWorld.EnableDarkWorlds)
                    group.IgnoreCollisionWith(mirroredBall.body);
            }
            // standardBall is set to ignore the player body on every reset, whichever layer each
            // is on.
            standardBall.IgnoreCollisionWith(GameWorld.player.body);

            ShadowDisplay.ResumeThread();
        }

        /// <summary>
        /// Index of the ball fixture examined in the layer checks below.
        /// </summary>
        const int DEATH_BALL = 0;

        /// <summary>
        /// Each frame after base.Update, the wisp is repositioned and each ball's kill flag is
        /// recomputed. In the dark variant, ball-to-ball collision is also decided afresh.
        /// </summary>
        public override void Update()
        {
            base.Update();

            SetWispPosition();
            SetBallKillingPlayerStatus(standardBall);
            if (GameWorld.EnableDarkWorlds)
            {
                SetBallKillingPlayerStatus(mirroredBall);
                // The balls stop colliding with each other when their ignore checks against the
                // first right-layer fixture disagree, meaning they are on different layers, and
                // standardBall is within 256 units of (1001.679, 320.7061). 256² is 65536, so a
                // ball 100 units away (distance² 10000) qualifies. In every other case their
                // collision is restored.
                if (standardBall.body.FixtureList[DEATH_BALL].CollisionFilter.IsFixtureIgnored(
                    rightParts[0].body.FixtureList[0]) !=
                  mirroredBall.body.FixtureList[DEATH_BALL].CollisionFilter.IsFixtureIgnored(
                    rightParts[0].body.FixtureList[0]) &&
                    (standardBall.body.Position - new Vector2(1001.679f, 320.7061f)).LengthSquared() < 256*256)
                        standardBall.IgnoreCollisionWith(mirroredBall.body);
                else
                    standardBall.ResetCollisionWith(mirroredBall.body);
            }
        }

        /// <summary>
        /// Sets NeverKillPlayer when the ball and the player disagree on ignoring the first
        /// right-layer fixture and the ball lies within 178 units of (1001.679, 320.7061). 178² is
        /// 31684, so a ball at (1101.679, 320.7061), distance² 10000, gets the flag if the layers
        /// differ. Otherwise the flag is cleared, so its value never carries over from the previous
        /// frame.
        /// </summary>
        private void SetBallKillingPlayerStatus(DeathBall ball)
        {
            if (ball.body.FixtureList[DEATH_BALL].CollisionFilter.IsFixtureIgnored(
                rightParts[0].body.FixtureList[0]) !=
             GameWorld.player.body.FixtureList[0].CollisionFilter.IsFixtureIgnored(
                rightParts[0].body.FixtureList[0]) &&
                (ball.body.Position - new Vector2(1001.679f, 320.7061f)).LengthSquared() < 178*178)
                    ball.NeverKillPlayer = true;
            else
                ball.NeverKillPlayer = false;
        }
    }
}
