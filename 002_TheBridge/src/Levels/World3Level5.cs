/*
 * Builds one puzzle level. The constructor holds the shadow thread and runs a camera tour over the
 * two death balls, the key, the door and the spawn point. It then creates the goal, spawn point,
 * static platforms, balls, key, scenery and trigger regions, calls Reset and starts the music.
 * Static platforms are split into a horizontals list and a verticals list: Reset lets the player
 * and the inverted ball collide only with the horizontals, and the Escherian trigger regions are
 * handed both lists. Each Update reads the triggers and runs the at-risk tests for both balls and
 * the key on the side being turned toward. On a hit it switches off the four corner retention
 * regions and may raise the rotation speed cap it eases toward.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;


using FarseerPhysics;
using FarseerPhysics.Common;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics;


using TheBridge.LevelObjects;
using TheBridge.LevelObjects.Mechanics;
using TheBridge.LevelObjects.Platforms.Death;
using TheBridge.LevelObjects.Platforms.Standard;
using TheBridge.LevelObjects.PhysicalObjects;
using TheBridge.LevelObjects.Gravity;
using TheBridge.LevelObjects.Platforms;
using TheBridge.LevelObjects.SceneryObjects;

using TheBridge.Cameras;

using TheBridge.Levels.Enums;

using TheBridge.Rendering;

using TheBridge.Mathematics;

using TheBridge.Input;
using TheBridge.Input.Enums;

using TheBridge.GameElements;



namespace TheBridge.Levels
{
    /// <summary>
    /// Level whose constructor passes its title, 0.0055 (the same number Update uses as its resting
    /// rotation speed cap target) and the vector (0, 1) to LevelBase.
    /// </summary>
    class World3Level5 : LevelBase
    {
        //World 3, Level 5
        public World3Level5() :
            base(LevelTitle.World3Level5, 0.0055f, new Vector2(0f, 1f))
        {
            #region Level Pre-Load

            // Paired with ResumeThread at the end of the constructor; Reset wraps its own work in
            // the same pair.
            ShadowDisplay.StopThread();
            Loader.LoadWhite();
            
            //Camera
            camera = new Camera(new Vector2(801.0f, 551.8f), 729.8f);
            // Every camera stop is listed twice at the same point, with 2.5 as the third value
            // until the last entry. This pair sits next to ballNormal's start (1336.078,
            // 920.9623), and the next pair sits exactly on ballInverted's start.
            camera.cinematics.Add(new Vector2(1334.595f, 920.3167f), 0.0f, 2.5f, 0.0f);
            camera.cinematics.Add(new Vector2(1334.595f, 920.3167f), 0.0f, 2.5f, 1.25f);
            camera.cinematics.Add(new Vector2(803.481f, 680.9858f), 0.0f, 2.5f, 1.0f);
            camera.cinematics.Add(new Vector2(803.481f, 680.9858f), 0.0f, 2.5f, 1.0f);
            // Must stay in step with AddNonStaticBlocks, which tests the same EnableDarkWorlds
            // flag and places the key at exactly these two coordinates.
            camera.cinematics.Add(GameWorld.EnableDarkWorlds ? new Vector2(226.4901f, 110.9661f) : new Vector2(251.2487f, 959.7698f), 0.0f, 2.5f, 1.0f);
            camera.cinematics.Add(GameWorld.EnableDarkWorlds ? new Vector2(226.4901f, 110.9661f) : new Vector2(251.2487f, 959.7698f), 0.0f, 2.5f, 1.10f);
            // Door point with globalOffset applied, (796, 323), the same position AddGoal gives
            // the goal.
            camera.cinematics.Add(new Vector2(801.0f, 323.0f) + globalOffset, 0.0f, 2.5f, 1.25f);
            camera.cinematics.Add(new Vector2(801.0f, 323.0f) + globalOffset, 0.0f, 2.5f, 0.45f);
            // Read before the next Add, so the value is 8 (eight stops added so far) and indexes
            // the third door stop; inserting or removing any earlier stop shifts this frame.
            camera.cinematics.DoorUnlockFrame = camera.cinematics.Count;
            camera.cinematics.Add(new Vector2(801.0f, 323.0f) + globalOffset, 0.0f, 2.5f, 0.35f);
            // Stops on the player's spawn point (SetPlayerSpawnPoint uses 277.9947, 378.2185),
            // then returns to the camera's starting position with a different third value.
            camera.cinematics.Add(new Vector2(278.0f, 378.0f), 0.0f, 2.5f, 1.0f);
            camera.cinematics.Add(new Vector2(801.0f, 551.8f), 0.0f, 0.9865718f, 1.5f);
            camera.cinematics.Run();

            //Gameplan was to try and duplicate my escher gameplay that is also on level 2-3, 3-4
            //Background
            background = new BackgroundManager(this, ImageType.BackgroundCanyon);

            //Goal
            AddGoal();

            //Add spawn point
            SetPlayerSpawnPoint();
            #endregion

            #region Adding blocks
            // Order matters here: AddGoal has already run so the key can hold the goal, and
            // AddStaticPlatforms must run before AddAdditionalLevelObjects because the trigger
            // regions receive the horizontals and verticals lists it creates.
            AddStaticPlatforms();

            //Add additional unspecified blocks
            AddNonStaticBlocks();

            //Add pickups / additional level objects
            AddAdditionalLevelObjects();

            //Add all gravity fields
            AddGravityFields();
            #endregion

            #region End of Level Post-Load

            // Called only after every body exists, because Reset reads both platform lists, both
            // balls, the key and the player's body.
            Reset();

            // The same "Aftermath" key registers the song and starts it, so the two strings must
            // match.
            GameWorld.audioManager.LoadSong("Aftermath", "Music\\Aftermath");
            GameWorld.audioManager.SongPlay("Aftermath", true);

            ShadowDisplay.ResumeThread();
            #endregion
        }
        /// <summary>
        /// Shrink factor that GetSISNewPositionHack applies around a fixed pivot to every scenery
        /// image position.
        /// </summary>
        private const float SISScaleHack = 0.9835f;

        /// <summary>
        /// Scale given to every SingleImageScenery; the platforms themselves are built with
        /// ImageType.Blank, while each matching scenery image carries this scale.
        /// </summary>
        private const float SceneryScale = 0.70250005f;

        /// <summary>
        /// Shifts the door, every platform image offset and every scenery position 5 units left;
        /// GetSISNewPositionHack adds 5 back after scaling.
        /// </summary>
        private static readonly Vector2 globalOffset = new Vector2(-5f, 0f);

        /// <summary>
        /// DeathBall built with its final flag true. Reset makes it pass through the verticals and
        /// ignore the other ball, the key and the player, and Update runs the White at-risk tests
        /// on it.
        /// </summary>
        private DeathBall ballInverted;
        /// <summary>
        /// DeathBall built with its final flag false. Reset makes it ignore the key and the player
        /// but does not change its collision with either platform list.
        /// </summary>
        private DeathBall ballNormal;
        /// <summary>
        /// Invisible 2-by-1 box at grid (4.5, 5), kept only as a reference; topInvisibleWall is its
        /// twin at row 1.
        /// </summary>
        private PhysicalBody bottomInvisibleWall;

        /// <summary>
        /// Set in AddGoal and handed to the Key constructor, so AddGoal has to run before
        /// AddNonStaticBlocks.
        /// </summary>
        private Goal goal;

        /// <summary>
        /// Four platforms that Reset restores collision with. horizontals[0], the cut piece at
        /// (356, 534), is the marker whose first fixture Update and every at-risk test probe to see
        /// whether a body currently ignores this list.
        /// </summary>
        private List<PhysicalBody> horizontals;

        /// <summary>
        /// Placed at one of two points depending on GameWorld.EnableDarkWorlds; after Reset it
        /// collides with none of the player and the two balls.
        /// </summary>
        private Key key;

        /// <summary>
        /// Six regions. Indices 0 to 3 are the L-shaped corner regions that EnablePRRs, DisablePRRs
        /// and IsPlayerInPRR loop over, while 4 and 5, the top and bottom boxes, are never switched
        /// by this class.
        /// </summary>
        private PlayerRetentionRegion[] prrs;

        /// <summary>
        /// Invisible 2-by-1 box at grid (4.5, 1), added to PhysicalBodies but to neither list.
        /// </summary>
        private PhysicalBody topInvisibleWall;

        /// <summary>
        /// Four upright platforms that Reset makes the player and ballInverted pass through; the
        /// trigger regions receive this list alongside horizontals.
        /// </summary>
        private List<PhysicalBody> verticals;

        #region Convenience Functions

        /// <summary>
        /// Used to counter a scale bug
        /// </summary>
        /// <param name="originalPosition"></param>
        /// <returns></returns>
        private Vector2 GetSISNewPositionHack(Vector2 originalPosition)
        {
            // Scales a position toward the pivot at grid (4.5, 3) by 0.9835, then moves it 5
            // right. A point 100 right of the pivot arrives 95 right after globalOffset and comes
            // back 95 × 0.9835 + 5 = 98.4325 right; only at the pivot does the +5 exactly cancel
            // globalOffset.
            Vector2 origin = BoxStatic.FromGridPosition(4.5f, 3);
            return origin + (originalPosition - origin) * SISScaleHack + new Vector2(5f, 0f);
        }
        #endregion 

        //Goal
        public override void AddGoal()
        {
            // Base goal setup runs first; the door is then placed at (796, 323) and given its
            // destination from LevelManager.GetNextLevel.
            base.AddGoal();

            // The assignment to goal happens inside the Add so the field is ready when
            // AddNonStaticBlocks passes it to the Key.
            LevelObjects.Add(goal = new Goal(this, new Vector2(801.0f, 323.0f) + globalOffset, 0.0f, 0.135100f, LevelManager.GetNextLevel(this.levelTitle), ImageType.DoorwayInverted, false, true));
        }

        //Level Specific Blocks
        public override void AddNonStaticBlocks()
        {
            base.AddNonStaticBlocks();

            //balls
            ballNormal = new DeathBall(this, 0.115f, new Vector2(1336.078f, 920.9623f), 0.02626234f, GravityPlane.Normal, false);
            DynamicBodies.Add(ballNormal);
            // Starts exactly at the second pair of camera stops.
            ballInverted = new DeathBall(this, 0.130f, new Vector2(803.481f, 680.9858f), 0.0f, GravityPlane.Normal, true);
            DynamicBodies.Add(ballInverted);
            // The flag picks both the key's position and its last constructor flag; the camera
            // tour tests the same flag for the same points.
            if (GameWorld.EnableDarkWorlds)
            {
                key = new Key(this, 0.250f, goal, new Vector2(226.4901f, 110.9661f), 1.16276f, GravityPlane.Normal, true);
            }
            else
            {
                key = new Key(this, 0.250f, goal, new Vector2(251.2487f, 959.7698f), 4.812481f, GravityPlane.Normal, false);
            }
            key.drawOffset = Vector2.Zero;
            DynamicBodies.Add(key);
            

        }

        //Level Specific Platforms
        public override void AddStaticPlatforms()
        {
            // Both lists are created fresh here, and objects built later keep references to these
            // exact instances, so they must be filled before AddAdditionalLevelObjects runs.
            base.AddStaticPlatforms();

            verticals = new List<PhysicalBody>();
            horizontals = new List<PhysicalBody>();

            #region Top
            //top left
            PhysicalBodies.Add(new Platform(this, 0.1625f, new Vector2(534.0f, 89.0f), 0.0f, ObjectStatic.GetVertices(ImageType.spline178_2_collide), TextureStatic.GetOrigin(ImageType.spline178_2_collide, 0), ImageType.Blank, new Vector2(0, 0) + globalOffset));
            // Only this piece and the quarter circle at (89, 89) set
            // DisregardShadowLayerDepthCalculation.
            PhysicalBodies[PhysicalBodies.Count - 1].DisregardShadowLayerDepthCalculation = true;


            // The offset is the scenery point minus the body position plus globalOffset: (180,
            // 423) − (89, 534) + (−5, 0) = (86, −111). The scenery below is placed from the same
            // (175, 423) through GetSISNewPositionHack, so both numbers must change together.
            PhysicalBodies.Add(new Platform(this, 0.1545f, new Vector2(89.0f, 534.0f), 0.0f, ObjectStatic.GetVertices(ImageType.spline178_collide), TextureStatic.GetOrigin(ImageType.spline178_collide, 0), ImageType.Blank, new Vector2(180.0f, 423.0f) - new Vector2(89, 534.0f) + globalOffset));
            LevelObjects.Add(new SingleImageScenery(this, 0.1545f, ImageType.W2L3Piece1, GetSISNewPositionHack(new Vector2(180.0f, 423.0f) + globalOffset), 0.0f, SceneryScale));

            //top right
            PhysicalBodies.Add(new Platform(this, 0.1120f, new Vector2(1513.0f, 534.0f), 0.0f, ObjectStatic.GetVertices(ImageType.spline178_4_collide), TextureStatic.GetOrigin(ImageType.spline178_4_collide, 0), ImageType.Blank, new Vector2(1447.0f, 327.0f) - new Vector2(1513.0f, 534.0f) + globalOffset));
            LevelObjects.Add(new SingleImageScenery(this, 0.1120f, ImageType.W2L3Piece14, GetSISNewPositionHack(new Vector2(1447.0f, 327.0f) + globalOffset), 0.0f, SceneryScale));


            PhysicalBodies.Add(new Platform(this, 0.1305f, new Vector2(534.0f, 979.0f), 0.0f, ObjectStatic.GetVertices(ImageType.spline178_3_collide), TextureStatic.GetOrigin(ImageType.spline178_3_collide, 0), ImageType.Blank, new Vector2(263.0f, 907.0f) - new Vector2(534.0f, 979.0f) + globalOffset));
            LevelObjects.Add(new SingleImageScenery(this, 0.1305f, ImageType.W2L3Piece6, GetSISNewPositionHack(new Vector2(263.0f, 907.0f) + globalOffset), 0.0f, SceneryScale));


            PhysicalBodies.Add(new Platform(this, 0.1100f, new Vector2(1068.0f, 89.0f), 0.0f, ObjectStatic.GetVertices(ImageType.spline178_2_collide), TextureStatic.GetOrigin(ImageType.spline178_2_collide, 0), ImageType.Blank, new Vector2(0, 0) + globalOffset));

            PhysicalBodies.Add(new Platform(this, 0.1000f, new Vector2(1068.0f, 979.0f), 0.0f, ObjectStatic.GetVertices(ImageType.spline178_3_collide), TextureStatic.GetOrigin(ImageType.spline178_3_collide, 0), ImageType.Blank, new Vector2(801.0f, 900.0f) - new Vector2(1068.0f, 979.0f) + globalOffset));
            LevelObjects.Add(new SingleImageScenery(this, 0.1000f, ImageType.W2L3Piece7, GetSISNewPositionHack(new Vector2(801.0f, 900.0f) + globalOffset), 0.0f, SceneryScale));

            // Added to verticals first and then to PhysicalBodies via verticals.Last(), so Reset's
            // collision changes reach the same object the physics list holds.
            verticals.Add(new Platform(this, 0.1575f, new Vector2(534.0f, 356.0f), 0.0f, ObjectStatic.GetVertices(ImageType.Platform_178_178_VertCollide), TextureStatic.GetOrigin(ImageType.Platform_178_178_VertCollide, 0), ImageType.Blank, new Vector2(439.0f, 324.0f) - new Vector2(534.0f, 356.0f) + globalOffset));
            PhysicalBodies.Add(verticals.Last());
            LevelObjects.Add(new SingleImageScenery(this, 0.1575f, ImageType.W2L3Piece3, GetSISNewPositionHack(new Vector2(439.0f, 324.0f) + globalOffset), 0.0f, SceneryScale));

            // This piece is not added to verticals; the list itself is passed as an extra
            // constructor argument, so Reset does not change its collisions.
            PhysicalBodies.Add(new Platform(this, 0.1565f, new Vector2(534.0f, 534.0f), 0.0f, ObjectStatic.GetVertices(ImageType.Platform_178_178_VertCollide), TextureStatic.GetOrigin(ImageType.Platform_178_178_VertCollide, 0), ImageType.Blank, new Vector2(435.0f, 542.0f) - new Vector2(534.0f, 534.0f) + globalOffset, verticals)); 
            LevelObjects.Add(new SingleImageScenery(this, 0.1565f, ImageType.W2L3Piece4, GetSISNewPositionHack(new Vector2(435.0f, 542.0f) + globalOffset), 0.0f, SceneryScale));

            verticals.Add(new Platform(this, 0.1410f, new Vector2(534.0f, 712.0f), 0.0f, ObjectStatic.GetVertices(ImageType.Platform_178_178_VertCollide), TextureStatic.GetOrigin(ImageType.Platform_178_178_VertCollide, 0), ImageType.Blank, new Vector2(445.0f, 714.0f) - new Vector2(534.0f, 712.0f) + globalOffset));
            PhysicalBodies.Add(verticals.Last());
            LevelObjects.Add(new SingleImageScenery(this, 0.1410f, ImageType.W2L3Piece5, GetSISNewPositionHack(new Vector2(445.0f, 714.0f) + globalOffset), 0.0f, SceneryScale));

            // First entry of horizontals, so its first fixture is the marker read by Update and
            // all six at-risk tests; reordering these Adds changes which platform is probed.
            horizontals.Add(new Platform(this, 0.0680f, new Vector2(356.0f, 534.0f), 0.0f, ObjectStatic.GetVertices(ImageType.Platform_178_178_HorzCollide_Cut), TextureStatic.GetOrigin(ImageType.Platform_178_178_HorzCollide_Cut, 0), ImageType.Blank, new Vector2(324.0f, 456.0f) - new Vector2(356.0f, 534.0f) + globalOffset));
            PhysicalBodies.Add(horizontals.Last());
            LevelObjects.Add(new SingleImageScenery(this, 0.0680f, ImageType.W2L3Piece2, GetSISNewPositionHack(new Vector2(324.0f, 456.0f) + globalOffset), 0.0f, SceneryScale));

            horizontals.Add(new Platform(this, 0.1320f, new Vector2(712.0f, 534.0f), 0.0f, ObjectStatic.GetVertices(ImageType.Platform_178_178_HorzCollide), TextureStatic.GetOrigin(ImageType.Platform_178_178_HorzCollide, 0), ImageType.Blank, new Vector2(712.0f, 446.0f) - new Vector2(712.0f, 534.0f) + globalOffset));
            PhysicalBodies.Add(horizontals.Last());
            LevelObjects.Add(new SingleImageScenery(this, 0.1320f, ImageType.W2L3Piece10, GetSISNewPositionHack(new Vector2(712.0f, 446.0f) + globalOffset), 0.0f, SceneryScale));
            
            horizontals.Add(new Platform(this, 0.1310f, new Vector2(890.0f, 534.0f), 0.0f, ObjectStatic.GetVertices(ImageType.Platform_178_178_HorzCollide), TextureStatic.GetOrigin(ImageType.Platform_178_178_HorzCollide, 0), ImageType.Blank, new Vector2(889.0f, 449.0f) - new Vector2(890.0f, 534.0f) + globalOffset));
            PhysicalBodies.Add(horizontals.Last());
            LevelObjects.Add(new SingleImageScenery(this, 0.1310f, ImageType.W2L3Piece11, GetSISNewPositionHack(new Vector2(889.0f, 448.0f) + globalOffset), 0.0f, SceneryScale));

            // Like the piece at (534, 534), this platform receives a list as an argument instead
            // of joining it, which leaves four entries in each list.
            PhysicalBodies.Add(new Platform(this, 0.1300f, new Vector2(1068.0f, 534.0f), 0.0f, ObjectStatic.GetVertices(ImageType.Platform_178_178_HorzCollide), TextureStatic.GetOrigin(ImageType.Platform_178_178_HorzCollide, 0), ImageType.Blank, new Vector2(1073.0f, 450.0f) - new Vector2(1068.0f, 534.0f) + globalOffset, horizontals));
            LevelObjects.Add(new SingleImageScenery(this, 0.1300f, ImageType.W2L3Piece12, GetSISNewPositionHack(new Vector2(1073.0f, 450.0f) + globalOffset), 0.0f, SceneryScale));

            horizontals.Add(new Platform(this, 0.1290f, new Vector2(1246.0f, 534.0f), 0.0f, ObjectStatic.GetVertices(ImageType.Platform_178_178_HorzCollide), TextureStatic.GetOrigin(ImageType.Platform_178_178_HorzCollide, 0), ImageType.Blank, new Vector2(1251.0f, 444.0f) - new Vector2(1246.0f, 534.0f) + globalOffset));
            PhysicalBodies.Add(horizontals.Last());
            LevelObjects.Add(new SingleImageScenery(this, 0.1290f, ImageType.W2L3Piece13, GetSISNewPositionHack(new Vector2(1251.0f, 444.0f) + globalOffset), 0.0f, SceneryScale));

            // Uses the cut vertical shape, matching the cut horizontal that opens horizontals.
            verticals.Add(new Platform(this, 0.1000f, new Vector2(1068.0f, 356.0f), 0.0f, ObjectStatic.GetVertices(ImageType.Platform_178_178_VertCollide_Cut), TextureStatic.GetOrigin(ImageType.Platform_178_178_VertCollide_Cut, 0), ImageType.Blank, new Vector2(977.0f, 270.0f) - new Vector2(1068.0f, 356.0f) + globalOffset));
            PhysicalBodies.Add(verticals.Last());
            LevelObjects.Add(new SingleImageScenery(this, 0.1000f, ImageType.W2L3Piece9, GetSISNewPositionHack(new Vector2(977.0f, 270.0f) + globalOffset), 0.0f, SceneryScale));

            verticals.Add(new Platform(this, 0.1100f, new Vector2(1068.0f, 712.0f), 0.0f, ObjectStatic.GetVertices(ImageType.Platform_178_178_VertCollide), TextureStatic.GetOrigin(ImageType.Platform_178_178_VertCollide, 0), ImageType.Blank, new Vector2(990.0f, 735.0f) - new Vector2(1068.0f, 712.0f) + globalOffset));
            PhysicalBodies.Add(verticals.Last());
            LevelObjects.Add(new SingleImageScenery(this, 0.1100f, ImageType.W2L3Piece8, GetSISNewPositionHack(new Vector2(990.0f, 735.0f) + globalOffset), 0.0f, SceneryScale));

            // Four quarter-circle corner pieces at (89, 89), (1513, 89), (89, 979) and (1513,
            // 979); only the bottom-right one has scenery and a non-zero image offset.
            PhysicalBodies.Add(new Platform(this, 0.2000f, new Vector2(89.0f, 89.0f), 0.0f, ObjectStatic.GetVertices(ImageType.quarterSqCircle_4_collide), TextureStatic.GetOrigin(ImageType.quarterSqCircle_4_collide, 0), ImageType.Blank, new Vector2(0, 0) + globalOffset));
            PhysicalBodies[PhysicalBodies.Count - 1].DisregardShadowLayerDepthCalculation = true;


            PhysicalBodies.Add(new Platform(this, 0.1090f, new Vector2(1513.0f, 89.0f), 0.0f, ObjectStatic.GetVertices(ImageType.quarterSqCircle_collide), TextureStatic.GetOrigin(ImageType.quarterSqCircle_collide, 0), ImageType.Blank, new Vector2(0, 0) + globalOffset));

            PhysicalBodies.Add(new Platform(this, 0.1370f, new Vector2(89.0f, 979.0f), 0.0f, ObjectStatic.GetVertices(ImageType.quarterSqCircle_3_collide), TextureStatic.GetOrigin(ImageType.quarterSqCircle_3_collide, 0), ImageType.Blank, new Vector2(0, 0) + globalOffset));

            PhysicalBodies.Add(new Platform(this, 0.0795f, new Vector2(1513.0f, 979.0f), 0.0f, ObjectStatic.GetVertices(ImageType.quarterSqCircle_2_collide), TextureStatic.GetOrigin(ImageType.quarterSqCircle_2_collide, 0), ImageType.Blank, new Vector2(1359.0f, 868.0f) - new Vector2(1513.0f, 979.0f) + globalOffset));
            LevelObjects.Add(new SingleImageScenery(this, 0.0795f, ImageType.W2L3Piece15, GetSISNewPositionHack(new Vector2(1359.0f, 868.0f) + globalOffset), 0.0f, SceneryScale));

            // Both invisible walls sit on column 4.5, at rows 1 and 5, and use the 2-by-1 box with
            // the false flag instead of image vertices.
            topInvisibleWall = new Platform(this, 1f, BoxStatic.FromGridPosition(4.5f, 1f), 0.0f, BoxStatic.Get(BoxType.box2by1), false);
            PhysicalBodies.Add(topInvisibleWall);
            bottomInvisibleWall = new Platform(this, 1f, BoxStatic.FromGridPosition(4.5f, 5f), 0.0f, BoxStatic.Get(BoxType.box2by1), false);
            PhysicalBodies.Add(bottomInvisibleWall);
            #endregion
        }   

        //Level Additional Objects
        public override void AddAdditionalLevelObjects()
        {
            base.AddAdditionalLevelObjects();

            // Cursor into origins; each overlay line takes the next entry with i++, so the nine
            // Adds must stay in this order.
            int i = 0;
            // Half-offsets for the nine overlays, ordered row 1 left to right, row 2 right to left
            // and row 3 left to right to follow the overlay Adds. For Overlay1: (−27, −154) + (−5,
            // 0) + (7, 0) + (−84, −211.5) = (−109, −365.5) before pivot scaling.
            Vector2[] origins = new Vector2[]{
            0.5f * new Vector2(-168.0f,  -423.0f), //1 row 1
            0.5f * new Vector2(0f, -423f), //2 row 1
            0.5f * new Vector2(168.5f, -423.0f),//3 row 1
            0.5f * new Vector2(168.5f, 0f),//3 row 2
            0.5f * new Vector2(0f, 0f), //2 row 2
            0.5f * new Vector2(-168.5f, 0f), //1 row 2
            0.5f * new Vector2(-168.5f, 423f), //1 row 3
            0.5f * new Vector2(0f, 423f), //2 row 3
            0.5f * new Vector2(168.5f, 423f)}; //3 row 3
            // Extra 7 units right used only for the nine overlays; backgrounds and platform
            // scenery do not get it.
            Vector2 hackOffset = new Vector2(7f, 0f);

            // Overlays take values 0.95 to 0.9508, stepping by 0.0001, so no two share one.
            LevelObjects.Add(new SingleImageScenery(this, 0.95f, ImageType.W2L3Overlay1, GetSISNewPositionHack(new Vector2(-27.0f, -154.0f) + globalOffset + hackOffset + origins[i++]), 0.0f, SceneryScale));
            LevelObjects.Add(new SingleImageScenery(this, 0.9501f, ImageType.W2L3Overlay2, GetSISNewPositionHack(new Vector2(826.0f, -154.0f) + globalOffset + hackOffset + origins[i++]), 0.0f, SceneryScale));
            LevelObjects.Add(new SingleImageScenery(this, 0.9502f, ImageType.W2L3Overlay3, GetSISNewPositionHack(new Vector2(1649.0f, -154.0f) + globalOffset + hackOffset + origins[i++]), 0.0f, SceneryScale));
            LevelObjects.Add(new SingleImageScenery(this, 0.9503f, ImageType.W2L3Overlay4, GetSISNewPositionHack(new Vector2(1649.0f, 574.0f) + globalOffset + hackOffset + origins[i++]), 0.0f, SceneryScale));
            LevelObjects.Add(new SingleImageScenery(this, 0.9504f, ImageType.W2L3Overlay5, GetSISNewPositionHack(new Vector2(828.0f, 574.0f) + globalOffset + hackOffset + origins[i++]), 0.0f, SceneryScale));
            LevelObjects.Add(new SingleImageScenery(this, 0.9505f, ImageType.W2L3Overlay6, GetSISNewPositionHack(new Vector2(-25.80f, 574.0f) + globalOffset + hackOffset + origins[i++]), 0.0f, SceneryScale));
            LevelObjects.Add(new SingleImageScenery(this, 0.9506f, ImageType.W2L3Overlay7, GetSISNewPositionHack(new Vector2(-26.0f, 1263.0f) + globalOffset + hackOffset + origins[i++]), 0.0f, SceneryScale));
            LevelObjects.Add(new SingleImageScenery(this, 0.9507f, ImageType.W2L3Overlay8, GetSISNewPositionHack(new Vector2(828.0f, 1263.0f) + globalOffset + hackOffset + origins[i++]), 0.0f, SceneryScale));
            LevelObjects.Add(new SingleImageScenery(this, 0.9508f, ImageType.W2L3Overlay9, GetSISNewPositionHack(new Vector2(1649.0f, 1263.0f) + globalOffset + hackOffset + origins[i++]), 0.0f, SceneryScale));

            // Background pieces get neither hackOffset nor an origins entry, only globalOffset and
            // the pivot scaling.
            LevelObjects.Add(new SingleImageScenery(this, 0.6325f, ImageType.W2L3Background1, GetSISNewPositionHack(new Vector2(777.8f, 578.8f) + globalOffset), 0.0f, SceneryScale));
            LevelObjects.Add(new SingleImageScenery(this, 0.6121f, ImageType.W2L3Background2, GetSISNewPositionHack(new Vector2(1094.0f, 291.0f) + globalOffset), 0.0f, SceneryScale));
            LevelObjects.Add(new SingleImageScenery(this, 0.61368f, ImageType.W2L3Background3, GetSISNewPositionHack(new Vector2(1092.8f, 779.0f) + globalOffset), 0.0f, SceneryScale));
            LevelObjects.Add(new SingleImageScenery(this, 0.56868f, ImageType.W2L3Background4, GetSISNewPositionHack(new Vector2(312.0f, 575.9f) + globalOffset), 0.0f, SceneryScale));

            #region Default Gravity Regions 

            //Vertices that Serve as the Shadow Regions for the NPRR that are the default 
            Vector2 farseerScale = new Vector2(1.5f);

            // Square with the positive-x, positive-y quadrant cut out; placed at (267, 267), the
            // gap faces the board centre.
            Vertices regionVerticesA = new Vertices(new Vector2[] {
                new Vector2(-178, -178),
                new Vector2(178,-178),
                new Vector2(178,0),
                new Vector2(0,0),
                new Vector2(0,178),
                new Vector2(-178,178)
            });
            regionVerticesA.Scale(ref farseerScale);


            // Missing the negative-x, positive-y quadrant, so from (1335, 267) its gap also faces
            // the centre.
            Vertices regionVerticesB = new Vertices(new Vector2[] {
                new Vector2(-178, -178),
                new Vector2(178,-178),
                new Vector2(178,178),
                new Vector2(0,178),
                new Vector2(0,0),
                new Vector2(-178,0)
            });
            regionVerticesB.Scale(ref farseerScale);



            // Missing the positive-x, negative-y quadrant, facing the centre from (267, 801).
            Vertices regionVerticesC = new Vertices(new Vector2[] {
                new Vector2(-178, -178),
                new Vector2(0,-178),
                new Vector2(0,0),
                new Vector2(178,0),
                new Vector2(178,178),
                new Vector2(-178,178)
            });
            regionVerticesC.Scale(ref farseerScale);

            // Missing the negative-x, negative-y quadrant, facing the centre from (1335, 801).
            Vertices regionVerticesD = new Vertices(new Vector2[] {
                new Vector2(0, -178),
                new Vector2(178,-178),
                new Vector2(178,178),
                new Vector2(-178,178),
                new Vector2(-178,0),
                new Vector2(0,0)
            });
            // These shapes feed prrs[0] to prrs[3]. Each region's first position adds the shape's
            // centroid: scaled A is three 267 quadrants, so its centroid is −133.5 / 3 = −44.5 on
            // each axis, giving (222.5, 222.5), while the second position keeps the cell point
            // (267, 267). prrs[4] and prrs[5] instead use 3-by-3 boxes at grid rows 0 and 6 with
            // shadow-based detection turned off.
            regionVerticesD.Scale(ref farseerScale);
            #endregion

            //Gravity Player Retention Regions
            prrs = new PlayerRetentionRegion[6];
            //1
            LevelObjects.Add(prrs[0] = new PlayerRetentionRegion(
                this,
                regionVerticesA,
                new Vector2(267f, 267f) + regionVerticesA.GetCentroid(),
                new Vector2(267f, 267f),
                100000f,
                100000f,
                true
            ));
            //2
            LevelObjects.Add(prrs[1] = new PlayerRetentionRegion(
                this,
                regionVerticesB,
                new Vector2(1335f, 267f) + regionVerticesB.GetCentroid(),
                new Vector2(1335f, 267f),
                100000f,
                100000f,
                true
            ));
            //3
            LevelObjects.Add(prrs[2] = new PlayerRetentionRegion(
                this,
                regionVerticesC,
                new Vector2(267f, 801f) + regionVerticesC.GetCentroid(),
                new Vector2(267f, 801f),
                100000f,
                100000f,
                true
            ));
            //4
            LevelObjects.Add(prrs[3] = new PlayerRetentionRegion(
                this,
                regionVerticesD,
                new Vector2(1335f, 801f) + regionVerticesD.GetCentroid(),
                new Vector2(1335f, 801f),
                100000f,
                100000f,
                true
            ));

            //5
            LevelObjects.Add(prrs[4] = new PlayerRetentionRegion(
                this,
                BoxStatic.Get(BoxType.box3by3),
                BoxStatic.FromGridPosition(4.5f, 0f),
                BoxStatic.FromGridPosition(4.5f, 1.5f),
                1e6f,
                1e6f, true)
            {
                DisableShadowBasedInRegionDetection = true
            });

            //6
            LevelObjects.Add(prrs[5] = new PlayerRetentionRegion(
                this,
                BoxStatic.Get(BoxType.box3by3),
                BoxStatic.FromGridPosition(4.5f, 6f),
                BoxStatic.FromGridPosition(4.5f, 4.5f),
                1e6f,
                1e6f, true)
            {
                DisableShadowBasedInRegionDetection = true
            });

            //gravity slowdown + jittering
                
            //top left
            LevelObjects.Add(
                new NonPlayerSlowDownRegion(this,
                 BoxStatic.Get(BoxType.box2by1),
                 BoxStatic.FromGridPosition(1.5f, 1),
                 200f,
                 new Vector2(0f, -1f)));
            // Each corner gets a 2-by-1 and a 1-by-2 box of strength 200 whose direction points
            // away from the board: up and left at the top left, up and right at the top right,
            // down and left and down and right at the bottom.
            LevelObjects.Add(
                new NonPlayerSlowDownRegion(this,
                 BoxStatic.Get(BoxType.box1by2),
                 BoxStatic.FromGridPosition(1f, 1.5f),
                 200f,
                 new Vector2(-1f, 0f)));


            //top right
            LevelObjects.Add(
                new NonPlayerSlowDownRegion(this,
                 BoxStatic.Get(BoxType.box2by1),
                 BoxStatic.FromGridPosition(7.5f, 1f),
                 200f,
                 new Vector2(0f, -1f)));

            // Sits at column 8, the same column as the bottom-right 1-by-2 box, mirroring column 1
            // on the left.
            LevelObjects.Add(
                new NonPlayerSlowDownRegion(this,
                 BoxStatic.Get(BoxType.box1by2),
                 BoxStatic.FromGridPosition(8, 1.5f),
                 200f,
                 new Vector2(1f, 0f)));

            //bottom left
            LevelObjects.Add(
                new NonPlayerSlowDownRegion(this,
                 BoxStatic.Get(BoxType.box2by1),
                 BoxStatic.FromGridPosition(1.5f, 5),
                 200f,
                 new Vector2(0f, 1f)));

            LevelObjects.Add(
                new NonPlayerSlowDownRegion(this,
                 BoxStatic.Get(BoxType.box1by2),
                 BoxStatic.FromGridPosition(1f, 4.5f),
                 200f,
                 new Vector2(-1f, 0f)));


            //bottom right
            LevelObjects.Add(
                new NonPlayerSlowDownRegion(this,
                 BoxStatic.Get(BoxType.box2by1),
                 BoxStatic.FromGridPosition(7.5f, 5f),
                 200f,
                 new Vector2(0f, 1f)));

            LevelObjects.Add(
                new NonPlayerSlowDownRegion(this,
                 BoxStatic.Get(BoxType.box1by2),
                 BoxStatic.FromGridPosition(8f, 4.5f),
                 200f,
                 new Vector2(1f, 0f)));

            #region Platform Hacks
            // Each trigger region is a 1-by-1 box with two lists and a value. The eight without
            // extra flags ring the board: those at x 178 and 1424 pass horizontals first, those at
            // y 178 and 890 pass verticals first. Swapping the two list arguments produces a
            // different region.
            LevelObjects.Add(
                new EscherianTriggerRegion(this,
                BoxStatic.Get(BoxType.box1by1),
                new Vector2(178, 356),
                horizontals, verticals,
                0.155f));

            // The value 0.569 repeats at its vertical mirror (356, 890), just as 0.115 does for
            // (1246, 178) and (1246, 890).
            LevelObjects.Add(
                new EscherianTriggerRegion(this,
                BoxStatic.Get(BoxType.box1by1),
                new Vector2(356, 178),
                verticals, horizontals,
                0.569f));


            LevelObjects.Add(
                new EscherianTriggerRegion(this,
                BoxStatic.Get(BoxType.box1by1),
                new Vector2(1246, 178),
                verticals, horizontals,
                0.115f));

            LevelObjects.Add(
                new EscherianTriggerRegion(this,
                BoxStatic.Get(BoxType.box1by1),
                new Vector2(1424, 356),
                horizontals, verticals,
                0.155f));

            LevelObjects.Add(
                new EscherianTriggerRegion(this,
                BoxStatic.Get(BoxType.box1by1),
                new Vector2(1424, 712),
                horizontals, verticals,
                0.140f));

            LevelObjects.Add(
                new EscherianTriggerRegion(this,
                BoxStatic.Get(BoxType.box1by1),
                new Vector2(1246, 890),
                verticals, horizontals,
                0.115f));


            LevelObjects.Add(
                new EscherianTriggerRegion(this,
                BoxStatic.Get(BoxType.box1by1),
                new Vector2(356, 890),
                verticals, horizontals,
                0.569f));

            LevelObjects.Add(
                new EscherianTriggerRegion(this,
                BoxStatic.Get(BoxType.box1by1),
                new Vector2(178, 712),
                horizontals, verticals,
                0.140f));

            // From here every region adds false, true and sits on an inner cell at y 356 or 712.
            // (712, 356), (890, 356), (712, 712), (890, 712) and (1246, 356) each get one
            // horizontals-first and one verticals-first region with different values, and (1246,
            // 712) gets three.
            LevelObjects.Add(
                new EscherianTriggerRegion(this,
                BoxStatic.Get(BoxType.box1by1),
                new Vector2(356, 712),
                horizontals, verticals,
                0.130f, false, true
                ));

            LevelObjects.Add(
                new EscherianTriggerRegion(this,
                BoxStatic.Get(BoxType.box1by1),
                new Vector2(1246, 712),
                horizontals, verticals,
                0.130f, false, true));
            LevelObjects.Add(
                new EscherianTriggerRegion(this,
                BoxStatic.Get(BoxType.box1by1),
                new Vector2(712, 356),
                horizontals, verticals,
                0.155f, false, true));

            LevelObjects.Add(
                new EscherianTriggerRegion(this,
                BoxStatic.Get(BoxType.box1by1),
                new Vector2(890, 356),
                horizontals, verticals,
                0.62f, false, true
                ));

            LevelObjects.Add(
                new EscherianTriggerRegion(this,
                BoxStatic.Get(BoxType.box1by1),
                new Vector2(712, 712),
                horizontals, verticals,
                0.130f, false, true));

            LevelObjects.Add(
                new EscherianTriggerRegion(this,
                BoxStatic.Get(BoxType.box1by1),
                new Vector2(890, 712),
                horizontals, verticals,
                0.62f, false, true));

            // Second region on (712, 356), with the lists reversed and 0.633 instead of 0.155.
            LevelObjects.Add(
                new EscherianTriggerRegion(this,
                BoxStatic.Get(BoxType.box1by1),
                new Vector2(712, 356),
                verticals, horizontals,
                0.633f, false, true));

            LevelObjects.Add(
                new EscherianTriggerRegion(this,
                BoxStatic.Get(BoxType.box1by1),
                new Vector2(890, 356),
                verticals, horizontals,
                0.115f, false, true));

            LevelObjects.Add(
                new EscherianTriggerRegion(this,
                BoxStatic.Get(BoxType.box1by1),
                new Vector2(712, 712),
                verticals, horizontals,
                0.633f, false, true));

            LevelObjects.Add(
                new EscherianTriggerRegion(this,
                BoxStatic.Get(BoxType.box1by1),
                new Vector2(890, 712),
                verticals, horizontals,
                0.115f, false, true));

            LevelObjects.Add(
                new EscherianTriggerRegion(this,
                BoxStatic.Get(BoxType.box1by1),
                new Vector2(1246, 356),
                horizontals, verticals,
                0.62f, false, true));

            LevelObjects.Add(
                new EscherianTriggerRegion(this,
                BoxStatic.Get(BoxType.box1by1),
                new Vector2(1246, 712),
                horizontals, verticals,
                0.62f, false, true));

            LevelObjects.Add(
                new EscherianTriggerRegion(this,
                BoxStatic.Get(BoxType.box1by1),
                new Vector2(1246, 356),
                verticals, horizontals,
                0.115f, false, true));

            LevelObjects.Add(
                new EscherianTriggerRegion(this,
                BoxStatic.Get(BoxType.box1by1),
                new Vector2(1246, 712),
                verticals, horizontals,
                0.115f, false, true));

            // The only trigger region placed by grid position rather than by coordinates.
            LevelObjects.Add(
                new EscherianTriggerRegion(this,
                BoxStatic.Get(BoxType.box1by1),
                BoxStatic.FromGridPosition(4, 1),
                verticals, horizontals,
                0.135f, false, true));

            // Two bands, each 0.6π wide, centred on 0.5π and 1.5π (36° to 144° and 216° to 324°);
            // this set goes to the top-left inverter region below.
            AngleRange topAngleRangeNPRR = new AngleRange();
            topAngleRangeNPRR.Add((float)Math.PI * 0.2f, (float)Math.PI * 0.8f);
            topAngleRangeNPRR.Add((float)Math.PI * 1.2f, (float)Math.PI * 1.8f);

            // Same widths, centred on π and 2π; the second band runs from 1.7π to 2.3π, past a
            // full turn. This set goes to the top-right inverter region.
            AngleRange topAngleRangePPRR = new AngleRange();
            topAngleRangePPRR.Add((float)Math.PI * 0.7f, (float)Math.PI * 1.3f);
            topAngleRangePPRR.Add((float)Math.PI * 1.7f, (float)Math.PI * 2.3f);



            //to address the precision issues that occur at 534 vs 535
            LevelObjects.Add(new GravityInverterRegion( //top left
                this
                , BoxStatic.Get(BoxType.box1by3)
                , new Vector2(534.0f, 534.0f)
                , new Vector2(534, 534)
                , 0.155f //prr
                , 0.130f //nprr
                , topAngleRangeNPRR
                , new Vector2(552, 391)
                , 0.951f
                , new Vector2(552f, 734)
                , 0.951f
                , 0.5f
                ));

            // Counterpart of the top-left region: a 3-by-1 box at (1068, 534) instead of a 1-by-3
            // at (534, 534), with its two points spread horizontally at y 572 rather than
            // vertically at x 552, and the PPRR angle set.
            LevelObjects.Add(new GravityInverterRegion( //top right
                this
                , BoxStatic.Get(BoxType.box3by1)
                , new Vector2(1068.0f, 534.0f)
                , new Vector2(1068, 534)
                , 0.115f //prr
                , 0.115f //nprr
                , topAngleRangePPRR
                , new Vector2(904, 572)
                , 0.951f
                , new Vector2(1257, 572f)
                , 0.951f
                , 0.5f
                ));


            // The only region handed horizontals alone: a 15-by-1 trigger strip at (−15, 697)
            // wrapping a 15-by-15 ShadowIgnoreRegion at (448, 2122).
            LevelObjects.Add(
                new ShadowIgnoreTriggerRegion(
                    this, BoxStatic.Get(BoxType.box15by1), new Vector2(-15, 697),
                    new ShadowIgnoreRegion(
                        this, BoxStatic.Get(BoxType.box15by15), new Vector2(448,2122)
                    ),
                    horizontals
                )
            );

            #endregion
        }

        //Level Gravity Mechanics Additional Objects
        public override void AddGravityFields()
        {
            base.AddGravityFields();

            new Vertices(new Vector2[] {
                new Vector2(-178, -89),
                new Vector2(178, -89),
                new Vector2(178, 89),
                new Vector2(-178,89),
            });
        }

        //Set Level Spawn Point
        public override void SetPlayerSpawnPoint()
        {
            // Same point as the camera stop just before the tour returns to the level view.
            base.SetPlayerSpawnPoint();

            PlayerStartPosition = new Vector2(277.9947f, 378.2185f);
            PlayerStartRotation = 0;
        }

        //Reset Level Specific Objects
        public override void Reset()
        {
            // Collision changes happen with the shadow thread held, as in the constructor.
            ShadowDisplay.StopThread();
            // Base reset runs first, so the per-level collision rules below are applied on top of
            // whatever it restores.
            base.Reset();
            // After this loop the player and ballInverted collide with the four horizontals, and
            // the next loop makes them ignore the four verticals; ballNormal and the key are
            // touched by neither loop.
            for (int i = 0; i < horizontals.Count; i++)
            {
                PhysicalBody horizontalBody = horizontals[i];
                horizontalBody.ResetCollisionWith(GameWorld.player.body);
                horizontalBody.ResetCollisionWith(ballInverted.body);
            }

            for (int i = 0; i < verticals.Count; i++)
            {
                PhysicalBody verticalBody = verticals[i];
                verticalBody.IgnoreCollisionWith(GameWorld.player.body);
                verticalBody.IgnoreCollisionWith(ballInverted.body);
            }
            //ball collision logic
            ballInverted.IgnoreCollisionWith(ballNormal.body);
            // Together with the call above, these six calls cover every pair among the player, the
            // two balls and the key, so none of them collide with one another.
            ballInverted.IgnoreCollisionWith(key.body);
            ballInverted.IgnoreCollisionWith(GameWorld.player.body);
            
            ballNormal.IgnoreCollisionWith(key.body);
            ballNormal.IgnoreCollisionWith(GameWorld.player.body);
            GameWorld.player.IgnoreCollisionWith(key.body);

            // 0.155 is also the first value of the top-left GravityInverterRegion and of the
            // trigger regions at (178, 356), (1424, 356) and one at (712, 356).
            GameWorld.player.LayerDepth = 0.155f;
            GameWorld.player.positionalOffset = 7;
            ShadowDisplay.ResumeThread();
        }

        public override void Update()
        {
            base.Update();

            // Subtracts the left trigger from the right, so pressing both equally gives 0 and
            // neither direction's risk tests run.
            float direction = GameWorld.controller.Contains(ActionType.RightTrigger) - GameWorld.controller.Contains(ActionType.LeftTrigger);
            bool movingRight = direction > 0f;
            bool movingLeft = direction < 0f;

            // Resting target, the same 0.0055 the constructor hands to LevelBase.
            float targetRotationSpeedCap = 0.0055f;

            // Re-enabled at the start of every frame, so a DisablePRRs call below lasts only for
            // frames where the risk condition still holds.
            EnablePRRs();

            // A risk blocks the turn only in the direction of travel.
            if ( (movingRight && 
                  (IsWhiteBallAtRiskFromRight() || IsGreyBallAtRiskFromRight() || IsKeyAtRiskFromRight())
                )
                || (movingLeft && (IsGreyBallAtRiskFromLeft() || IsWhiteBallAtRiskFromLeft() || IsKeyAtRiskFromLeft()))
                )
            {
                // Doubles the target to 0.011 only when the player is in one of the four corner
                // regions; otherwise the regions are just switched off for this frame.
                if (IsPlayerInPRR())
                {
                    targetRotationSpeedCap = 0.011f;
                }
                DisablePRRs();
            }
            
            // Moves 3% of the remaining gap each frame. From 0.0055 toward 0.011 the first step
            // adds 0.000165, reaching 0.005665, and after about 23 frames half the gap is covered
            // (0.97^23 ≈ 0.496).
            rotationSpeedCap += (targetRotationSpeedCap - rotationSpeedCap) * 0.03f;

            // While the player is between x 534 and 1036 and ignores the horizontals marker,
            // neither ball can kill it; in every other case both flags go back to false, so they
            // are recomputed each frame.
            if (GameWorld.player.body.Position.X > 534 && GameWorld.player.body.Position.X < 1036
                && GameWorld.player.body.FixtureList[0].CollisionFilter.IsFixtureIgnored(
                    horizontals[0].body.FixtureList[0])
                )
            {
                ballInverted.NeverKillPlayer = true;
                ballNormal.NeverKillPlayer = true;
            }
            else
            {
                ballInverted.NeverKillPlayer = false;
                ballNormal.NeverKillPlayer = false;
            }
        }

        /// <summary>
        /// Checks only prrs[0] to prrs[3]; the position is copied into a local because
        /// IsInsideRegion takes it by ref.
        /// </summary>
        private bool IsPlayerInPRR()
        {
            Vector2 pos = GameWorld.player.body.Position;
            for (int i = 0; i < 4; i++)
            {
                if (prrs[i].IsInsideRegion(ref pos))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Leaves prrs[4] and prrs[5] untouched, as DisablePRRs does.
        /// </summary>
        private void EnablePRRs()
        {
            for (int i = 0; i < 4; i++)
            {
                prrs[i].IsEnabled = true;
            }
        }

        private void DisablePRRs()
        {
            for (int i = 0; i < 4; i++)
            {
                prrs[i].IsEnabled = false;
            }
        }

        /// <summary>
        /// False whenever the ball ignores the horizontals marker. Otherwise it is at risk below y
        /// 534 when right of x 534, unless also left of 1068 with x velocity under 200; or above y
        /// 534 when left of 1068, unless also right of 534 with x velocity over 200. At (800, 700)
        /// with velocity 0 it is safe, at (1100, 700) it is at risk, and at (800, 700) with
        /// velocity 250 it is at risk.
        /// </summary>
        private bool IsWhiteBallAtRiskFromRight()
        {
            return
                !ballInverted.body.FixtureList[0].CollisionFilter.IsFixtureIgnored(
                    horizontals[0].body.FixtureList[0])
                && ((ballInverted.body.Position.X > 534
               && ballInverted.body.Position.Y > 534
               && !(ballInverted.body.Position.X < 1068
                && ballInverted.body.LinearVelocity.X < 200f))
               || (ballInverted.body.Position.X < 1068
               && ballInverted.body.Position.Y < 534
               && !(ballInverted.body.Position.X > 534
                && ballInverted.body.LinearVelocity.X > 200f)));
        }

        /// <summary>
        /// Mirror of the right-hand test: it applies the right test's upper-half condition to the
        /// lower half (y &gt; 534) and its lower-half condition to the upper half.
        /// </summary>
        private bool IsWhiteBallAtRiskFromLeft()
        {
            return
                !ballInverted.body.FixtureList[0].CollisionFilter.IsFixtureIgnored(
                    horizontals[0].body.FixtureList[0])
                && ((ballInverted.body.Position.X < 1068
               && ballInverted.body.Position.Y > 534
               && !(ballInverted.body.Position.X > 534
                && ballInverted.body.LinearVelocity.X > 200f))
               || (ballInverted.body.Position.X > 534
               && ballInverted.body.Position.Y < 534
               && !(ballInverted.body.Position.X < 1068
                && ballInverted.body.LinearVelocity.X < 200f)));
        }

        /// <summary>
        /// Same formula as IsWhiteBallAtRiskFromRight, applied to ballNormal; the thresholds 534,
        /// 1068 and 200 repeat across all six tests and must change together.
        /// </summary>
        private bool IsGreyBallAtRiskFromRight()
        {
            return
                !ballNormal.body.FixtureList[0].CollisionFilter.IsFixtureIgnored(
                    horizontals[0].body.FixtureList[0])
                && ((ballNormal.body.Position.X > 534
               && ballNormal.body.Position.Y > 534
               && !(ballNormal.body.Position.X < 1068
                && ballNormal.body.LinearVelocity.X < 200f))
               || (ballNormal.body.Position.X < 1068
               && ballNormal.body.Position.Y < 534
               && !(ballNormal.body.Position.X > 534
                && ballNormal.body.LinearVelocity.X > 200f)));
        }

        /// <summary>
        /// Left-hand version for ballNormal, built like IsWhiteBallAtRiskFromLeft.
        /// </summary>
        private bool IsGreyBallAtRiskFromLeft()
        {
            return
                !ballNormal.body.FixtureList[0].CollisionFilter.IsFixtureIgnored(
                    horizontals[0].body.FixtureList[0])
                && ((ballNormal.body.Position.X < 1068
               && ballNormal.body.Position.Y > 534
               && !(ballNormal.body.Position.X > 534
                && ballNormal.body.LinearVelocity.X > 200f))
               || (ballNormal.body.Position.X > 534
               && ballNormal.body.Position.Y < 534
               && !(ballNormal.body.Position.X < 1068
                && ballNormal.body.LinearVelocity.X < 200f)));
        }
        /// <summary>
        /// Same formula for the key body, with the same 200 velocity threshold as the balls.
        /// </summary>
        private bool IsKeyAtRiskFromRight()
        {
            return
                !key.body.FixtureList[0].CollisionFilter.IsFixtureIgnored(
                    horizontals[0].body.FixtureList[0])
                && ((key.body.Position.X > 534
               && key.body.Position.Y > 534
               && !(key.body.Position.X < 1068
                && key.body.LinearVelocity.X < 200f))
               || (key.body.Position.X < 1068
               && key.body.Position.Y < 534
               && !(key.body.Position.X > 534
                && key.body.LinearVelocity.X > 200f)));
        }

        /// <summary>
        /// Left-hand version for the key; any of the three left tests alone is enough for Update to
        /// block a left turn.
        /// </summary>
        private bool IsKeyAtRiskFromLeft()
        {
            return
                !key.body.FixtureList[0].CollisionFilter.IsFixtureIgnored(
                    horizontals[0].body.FixtureList[0])
                && ((key.body.Position.X < 1068
               && key.body.Position.Y > 534
               && !(key.body.Position.X > 534
                && key.body.LinearVelocity.X > 200f))
               || (key.body.Position.X > 534
               && key.body.Position.Y < 534
               && !(key.body.Position.X < 1068
                && key.body.LinearVelocity.X < 200f)));
        }

        /// <summary>
        /// Adds nothing to the base drawing.
        /// </summary>
        public override void Draw()
        {
            base.Draw();
        }
    }
}
