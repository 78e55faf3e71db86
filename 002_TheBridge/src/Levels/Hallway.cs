/*
 * Builds and runs a hub hallway level: a row of door goals leading to other levels, floor and wall
 * platforms, background scenery, an optional pedestal with a DarkLevelsUnlocker, and fading
 * captions above the doors. The constructor pauses the ShadowDisplay thread, picks a camera start
 * from the spawn configuration, then builds objects in a fixed order (spawn point, platforms,
 * blocks, scenery, Reset, doors) before filling the caption lists and the text fog. Captions live
 * in three parallel lists (words, origins, transparencies) indexed like doorways, plus one
 * trailing entry for the pedestal. Each Update moves the camera with the player, rechecks door
 * locks on a timer, fades captions and tilts gravity; Draw renders captions, door frames and
 * pictures, or, in the chapter-over variant, a fog that fades with distance from CenterX.
 */
using System;
using System.Collections.Generic;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TheBridge.Clock;
using TheBridge.GameElements;
using TheBridge.LevelObjects;
using TheBridge.LevelObjects.Mechanics;
using TheBridge.LevelObjects.Mechanics.Enums;
using TheBridge.LevelObjects.PhysicalObjects;
using TheBridge.LevelObjects.SceneryObjects;
using TheBridge.LevelObjects.Platforms.Standard;
using TheBridge.Levels.Enums;
using TheBridge.Mathematics;
using TheBridge.Particles;
using TheBridge.Rendering;
using TheBridge.Storage;
using TheBridge.WispManagement;
using TheBridge.Input.Enums;
namespace TheBridge.Levels
{
    /// <summary>
    /// Hub level with two layouts chosen by chapterOverHallway: the door hallway with portrait and
    /// captions, or a variant with a bust image and text fog and no door captions, portrait,
    /// pedestal or wisp.
    /// </summary>
    class Hallway : Level
    {
        // appearance data:
        public const float EndingTextScale = 0.15247059f;
        /// <summary>
        /// Passed as the first argument when the TextFogParticleContainer is created in the
        /// constructor.
        /// </summary>
        public const float EndingFogScale = 0.23101602f;
        public const float EndingTextMaxWidth = 910.0f;

        /// <summary>
        /// World X of the bust image, and the point the chapter-over fog fade in Draw is measured
        /// from.
        /// </summary>
        public const float CenterX = 712.0f;

        // Instance fields:
        private float currentXValueForAddGoalMethod;
        /// <summary>
        /// Mirror state seen on the last Update, so the portrait and captions are rebuilt only when
        /// Drawer.MirrorScreen changes.
        /// </summary>
        private bool previouslyInMirroredMode;
        private const float leftDoorX = 1.4f;
        private const float firstLevelDoorX = 3.5f;
        /// <summary>
        /// Grid gap between level doors; SetPlayerSpawnPoint multiplies it by 178 to step the spawn
        /// X, so each spawn configuration moves the start 124.6 units.
        /// </summary>
        private const float levelDoorSpacing = 0.7f;
        /// <summary>
        /// Y stays at -17; Draw copies the camera X into X before each caption, so every caption is
        /// drawn at the same screen spot.
        /// </summary>
        private Vector2 levelTitleDrawPosition;
        private ImageType backgroundImage;
        private ImageType backgroundImage2;
        private ImageType bustImage;
        private ImageType normalPortraitImage;
        private ImageType mirroredPortraitImage;
        /// <summary>
        /// First LevelPicture frame for this hub: door a draws frame portraitStartIndex + a - 1. It
        /// is 0, 6, 12 or 18 for the four world hubs and keeps its default 0 for any other title.
        /// </summary>
        private int portraitStartIndex;
        /// <summary>
        /// Index 0 is the first door added and is captioned MyHome; MaintainDoorLocks and the
        /// numbering in AddGoal start at 1, so that door is never opened, locked or numbered here.
        /// </summary>
        protected List<Goal> doorways;
        /// <summary>
        /// Caption opacity per entry, from 0 to 1, stepped in Update and multiplied into the text
        /// colour in Draw.
        /// </summary>
        private List<float> transparencies;
        private List<String> words;
        /// <summary>
        /// Half the measured size of each caption, used as its draw origin so the text is centred;
        /// Draw doubles the X to get the full width.
        /// </summary>
        private List<Vector2> origins;
        /// <summary>
        /// Language seen when the captions were last built; both Update and Draw compare it with
        /// StringManager.CurrentLanguageIndex and rebuild on a change.
        /// </summary>
        private int previousLanguageIndex;

        private bool verticalPortrait;
        /// <summary>
        /// Spawn slot from GetSpawnIndex: 0 starts at the left end, 1 to 6 pick a camera X and a
        /// start X further along the door row.
        /// </summary>
        private int startingSpawnConfiguration;

        /// <summary>
        /// When true the hallway skips the portrait, captions, pedestal and wisp, adds the bust
        /// image, spawns the player at the right and draws the text fog instead.
        /// </summary>
        public bool chapterOverHallway;

        protected TextFogParticleContainer particles;
        private SingleImageScenery portrait;
        /// <summary>
        /// Kept so Update can switch the player's collision with these two wall pieces on and off.
        /// </summary>
        private PhysicalBody rightWallTop;
        private PhysicalBody rightWallBottom;

        /// <summary>
        /// Caption prefixes with a trailing space; the trial-over hallway sets them to empty
        /// strings.
        /// </summary>
        private String phraseReturnTo;
        private String phraseRevisit;
        private String phraseReturnToThe;
        private String phraseExploreThe;

        /// <summary>
        /// GameClock.DTNow value at which door locks are next rechecked; starting at 0 makes the
        /// first Update run the check at once.
        /// </summary>
        private long nextUnlockCheck;
        public Hallway(LevelTitle levelTitle, ImageType backgroundImage, ImageType backgroundImage2, ImageType normalPortraitImage, ImageType mirroredPortraitImage, bool verticalPortrait, bool chapterOverHallway, ImageType bustImage)
            : base(levelTitle, new Vector2(0, 1))
        {
            // Construction runs between StopThread and ResumeThread on ShadowDisplay, the same
            // bracket that Reset uses around its own work.
            ShadowDisplay.StopThread();

            this.chapterOverHallway = chapterOverHallway;
            this.bustImage = bustImage;

            this.startingSpawnConfiguration = 0;

            // GetSpawnIndex returns 0 unless overridden, which keeps the left-end start and
            // default camera.
            startingSpawnConfiguration = GetSpawnIndex(LevelManager.PreviousLevelReset);

            // The chapter-over hallway starts the camera further right, near its spawn point at X
            // 1058.4, and ignores the spawn slot.
            Vector2 cameraPosition = chapterOverHallway ? new Vector2(796.8441f, 177.0715f) : new Vector2(644.4063f, 177.0715f);

            // Slots 1 to 6 move the camera X up by about 26.83 each, from 689.45 to 823.61; any
            // other value keeps the default chosen above.
            if (!chapterOverHallway && startingSpawnConfiguration > 0)
            {
                switch (startingSpawnConfiguration)
                {
                    case 1:
                        cameraPosition = new Vector2(689.4528f, 177.0715f);
                        break;
                    case 2:
                        cameraPosition = new Vector2(716.2849f, 177.0715f);
                        break;
                    case 3:
                        cameraPosition = new Vector2(743.117f, 177.0715f);
                        break;
                    case 4:
                        cameraPosition = new Vector2(769.949f, 177.0715f);
                        break;
                    case 5:
                        cameraPosition = new Vector2(796.7811f, 177.0715f);
                        break;
                    case 6:
                        cameraPosition = new Vector2(823.6132f, 177.0715f);
                        break;
                }
            }

            // The trial-over hallway overrides every other choice with its own camera start.
            if (levelTitle == LevelTitle.TrialOverHallway)
                cameraPosition = new Vector2(627.0477f, 177.0715f);

            this.camera = new Cameras.Camera(cameraPosition, 17800);
            this.camera.cinematics.Add(cameraPosition, 0.0f, 1.75f, 0.0f);
            this.camera.cinematics.Add(cameraPosition, 0.0f, 1.75f, 0.00001f);
            this.camera.cinematics.Run();
            this.camera.HubCamera = true;

            this.background = new Rendering.BackgroundManager(this, Rendering.ImageType.Blank);

            this.doorways = new List<Goal>();

            this.nextUnlockCheck = 0;

            // Resets the door cursor so the doors created in AddGoal start at leftDoorX.
            currentXValueForAddGoalMethod = leftDoorX;

            // Stored now so the first Update does not see a mirror change and rebuild the captions
            // needlessly.
            previouslyInMirroredMode = Drawer.MirrorScreen;
            this.verticalPortrait = verticalPortrait;


            this.backgroundImage = backgroundImage;
            this.backgroundImage2 = backgroundImage2;
            this.normalPortraitImage = normalPortraitImage;
            this.mirroredPortraitImage = mirroredPortraitImage;

            // The fields set above must be in place first: the spawn point reads
            // startingSpawnConfiguration, and the scenery reads chapterOverHallway, the images and
            // verticalPortrait.
            SetPlayerSpawnPoint();
            AddStaticPlatforms();
            AddNonStaticBlocks();
            AddAdditionalLevelObjects();

            Reset();

            // Doors are created after Reset; SetNames below iterates doorways, so it has to follow
            // this call.
            AddGoal();

            levelTitleDrawPosition = new Vector2(0, -17);

            // The caption lists must exist before SetNames clears and fills them.
            this.transparencies = new List<float>();
            this.words = new List<String>();

            origins = new List<Vector2>();
            previousLanguageIndex = StringManager.CurrentLanguageIndex;
            SetNames();

            // The fog container is created after the captions, and CreateParticles then fills it
            // through the overridable hook.
            particles = new Particles.TextFogParticleContainer(EndingFogScale, 0.85f, 0.84f);
            CreateParticles();
            GameWorld.audioManager.LoadSong(string.Empty, string.Empty);
            GameWorld.audioManager.SongPlay(string.Empty, true);
            ShadowDisplay.ResumeThread();
        }

        /// <summary>
        /// Default leaves the fog with no text. Draw calls this on any language change, while
        /// Update calls it after a mirror or language change only in the trial-over hallway.
        /// </summary>
        protected virtual void CreateParticles()
        {
            particles.ClearText();
        }

        /// <summary>
        /// Hook for the spawn slot given the level the player came back from; this default keeps
        /// slot 0.
        /// </summary>
        protected virtual int GetSpawnIndex(LevelTitle levelTitle)
        {
            return 0;
        }

        /// <summary>
        /// After the base reset, the chapter-over hallway turns the player to face left, setting
        /// both the current and previous facing flags.
        /// </summary>
        public override void Reset()
        {
            ShadowDisplay.StopThread();
            base.Reset();
            if (chapterOverHallway)
            {
                GameWorld.player.FacingRight = false;
                GameWorld.player.previouslyFacingRight = false;
            }
            ShadowDisplay.ResumeThread();
        }

        /// <summary>
        /// Rebuilds the parallel caption lists from scratch. The trial-over hallway gets two
        /// entries and empty prefixes; otherwise there is one entry per door, then the pedestal
        /// entry when ShouldAddHypercube holds. In trial mode even doors after 0 read
        /// LockedInTrial: door 0 is MyHome, door 1 a level title, door 2 LockedInTrial, door 3 a
        /// title.
        /// </summary>
        public void SetNames()
        {
            words.Clear();
            origins.Clear();
            transparencies.Clear();

            if (levelTitle == LevelTitle.TrialOverHallway)
            {
                transparencies.Add(0);
                words.Add(StringManager.GetString(Phrase.UnlockFullGame));
                origins.Add(Drawer.fontBold.MeasureString(StringManager.GetString(Phrase.UnlockFullGame)) * 0.5f);
                transparencies.Add(0);
                words.Add(StringManager.GetString(Phrase.ExitGame));
                origins.Add(Drawer.fontBold.MeasureString(StringManager.GetString(Phrase.ExitGame)) * 0.5f);

                phraseReturnTo = String.Empty;
                phraseRevisit = String.Empty;
                phraseReturnToThe = String.Empty;
                phraseExploreThe = String.Empty;
            }
            else
            {
                for (int a = 0; a < doorways.Count; a++)
                {
                    transparencies.Add(0);
                    String text;
                    if (GameWorld.IsInTrialMode)
                        text = (a == 0) ? StringManager.GetString(Phrase.MyHome) : ((a % 2 == 0) ? StringManager.GetString(Phrase.LockedInTrial) : LevelManager.GetLevelTitleNoNumber(doorways[a].nextLevel));
                    else
                        text = (a == 0) ? StringManager.GetString(Phrase.MyHome) : LevelManager.GetLevelTitleNoNumber(doorways[a].nextLevel);
                    words.Add(text);
                    origins.Add(Drawer.fontBold.MeasureString(text) * 0.5f);
                }

                // The pedestal entry lands at index doorways.Count; its text names the other
                // world, StandardWorld while dark worlds are on and MirroredWorld otherwise.
                if (ShouldAddHypercube())
                {
                    String text = GameWorld.EnableDarkWorlds ? StringManager.GetString(Phrase.StandardWorld) : StringManager.GetString(Phrase.MirroredWorld);
                    words.Add(text);
                    origins.Add(Drawer.fontBold.MeasureString(text) * 0.5f);
                    transparencies.Add(0);
                }

                phraseReturnTo = StringManager.GetString(Phrase.ReturnTo) + " ";
                phraseRevisit = StringManager.GetString(Phrase.Revisit) + " ";
                phraseReturnToThe = StringManager.GetString(Phrase.ReturnToThe) + " ";
                phraseExploreThe = StringManager.GetString(Phrase.ExploreThe) + " ";
            }
        }

        /// <summary>
        /// Adds scenery after the base objects; the pedestal and unlocker sit at the portrait's
        /// grid X (2.45) shifted 5 units left, and need ShouldAddHypercube, which is false in the
        /// chapter-over hallway.
        /// </summary>
        public override void AddAdditionalLevelObjects()
        {
            base.AddAdditionalLevelObjects();

            if (!chapterOverHallway)
            {
                // The portrait first follows GameWorld.EnableDarkWorlds; Update later switches it
                // on Drawer.MirrorScreen. A vertical portrait sits at grid Y 0.5, otherwise 0.4.
                LevelObjects.Add((portrait = new SingleImageScenery(this, 0.201f, (GameWorld.EnableDarkWorlds ? mirroredPortraitImage : normalPortraitImage), BoxStatic.FromGridPosition(2 + 0.45f, (verticalPortrait ? 0.5f : 0.4f)), 0, 0.25f)));
            }
            LevelObjects.Add(new SingleImageScenery(this, 0.200f, backgroundImage, new Vector2(436.5f, 177), 0));
            LevelObjects.Add(new SingleImageScenery(this, 0.2001f, backgroundImage2, new Vector2(1267.5f, 177), 0));
            LevelObjects.Add(new SingleImageScenery(this, 0.90f, ImageType.HallwayOverlay, new Vector2(830, 177), 0, 1.0f));

            if (ShouldAddHypercube())
            {
                LevelObjects.Add(new SingleImageScenery(this, 0.31f, ImageType.CubePedestal2, BoxStatic.FromGridPosition(2 + 0.45f, 1.039f) + new Vector2(-5, 0), 0, 0.5f));
                LevelObjects.Add(new DarkLevelsUnlocker(this, 0.35f, BoxStatic.FromGridPosition(2 + 0.45f, 0.5f + 0.25f + 0.125f) + new Vector2(-5, 0)));
            }

            if (chapterOverHallway)
            {
                LevelObjects.Add(new SingleImageScenery(this, 0.2020f, bustImage, new Vector2(CenterX, 183), 0));
            }

            // Sets the first picture frame per world hub, so each hub shows its own six pictures
            // at 6-frame steps.
            switch (levelTitle)
            {
                case LevelTitle.World1Hub:
                case LevelTitle.World1HubDone:
                    portraitStartIndex = 0;
                    break;
                case LevelTitle.World2Hub:
                case LevelTitle.World2HubDone:
                    portraitStartIndex = 6;
                    break;
                case LevelTitle.World3Hub:
                case LevelTitle.World3HubDone:
                    portraitStartIndex = 12;
                    break;
                case LevelTitle.World4Hub:
                case LevelTitle.World4HubDone:
                    portraitStartIndex = 18;
                    break;
            }

            // The wisp is placed only in the door hallway and only until it has been picked up.
            if (!WispManager.HasPickedUpWisp(WispType.MirroredHallwayChaper3) && this.chapterOverHallway == false)
                LevelObjects.Add(new Wisp(this, 0.92f, new Vector2(1515.128f, 200.2222f), WispType.MirroredHallwayChaper3));
        }

        /// <summary>
        /// After the base step, numbers doors 1 and up with their own index, sets and forces their
        /// lock state, and only then adds them to LevelObjects.
        /// </summary>
        public override void AddGoal()
        {
            base.AddGoal();
            for (int a = 1; a < doorways.Count; a++)
            {
                doorways[a].OverlayNumber = a;
            }
            MaintainDoorLocks(true);
            for (int a = 0; a < doorways.Count; a++)
            {
                this.LevelObjects.Add(doorways[a]);
            }
        }

        /// <summary>
        /// Appends a door to the given level at the cursor's grid X, one grid row down, offset by
        /// (-5, -30), then moves the cursor: the first call goes from 1.4 to 3.5, each later one
        /// adds 0.7.
        /// </summary>
        protected void AddGoal(LevelTitle correspondingLevel)
        {
            doorways.Add(new Goal(this, BoxStatic.FromGridPosition(currentXValueForAddGoalMethod, 1.0f) + new Vector2(-5, -30), 0, 0.4f, correspondingLevel, ImageType.DoorwayNoBricks, true));
            // Exact float comparison works here because the cursor holds the const value it was
            // assigned, not a computed one.
            if (currentXValueForAddGoalMethod == leftDoorX)
                currentXValueForAddGoalMethod = firstLevelDoorX;
            else
                currentXValueForAddGoalMethod = currentXValueForAddGoalMethod + levelDoorSpacing;
        }

        /// <summary>
        /// Lays a solid frame of grid cells: a floor row at grid Y 2 for X 0 to 9, a left column at
        /// X 0 for Y 0 to 2, and right wall cells at X 8 and 9 for Y 0 and 1 built with the other
        /// constructor overload.
        /// </summary>
        public override void AddStaticPlatforms()
        {
            base.AddStaticPlatforms();

            //Y=0:
            this.LevelObjects.Add(new Platform(this, 0.391f, BoxStatic.FromGridPosition(0, 0), 0, ObjectStatic.GetVertices(ImageType.Platform_178_178_HorzCollide), TextureStatic.GetOrigin(ImageType.Platform_178_178_HorzCollide), ImageType.Blank, new Vector2(0, 0)));
            this.LevelObjects.Add(new Platform(this, 0.390f, BoxStatic.FromGridPosition(0, 1), 0, ObjectStatic.GetVertices(ImageType.Platform_178_178_HorzCollide), TextureStatic.GetOrigin(ImageType.Platform_178_178_HorzCollide), ImageType.Blank, new Vector2(0, 0)));
            this.LevelObjects.Add(new Platform(this, 0.38f, BoxStatic.FromGridPosition(0, 2), 0, ObjectStatic.GetVertices(ImageType.Platform_178_178_HorzCollide), TextureStatic.GetOrigin(ImageType.Platform_178_178_HorzCollide), ImageType.Blank, new Vector2(0, 0)));
            this.LevelObjects.Add(new Platform(this, 0.360f, BoxStatic.FromGridPosition(1, 2), 0, ObjectStatic.GetVertices(ImageType.Platform_178_178_HorzCollide), TextureStatic.GetOrigin(ImageType.Platform_178_178_HorzCollide), ImageType.Blank, new Vector2(0, 0)));
            this.LevelObjects.Add(new Platform(this, 0.35f, BoxStatic.FromGridPosition(2, 2), 0, ObjectStatic.GetVertices(ImageType.Platform_178_178_HorzCollide), TextureStatic.GetOrigin(ImageType.Platform_178_178_HorzCollide), ImageType.Blank, new Vector2(0, 0)));
            this.LevelObjects.Add(new Platform(this, 0.34f, BoxStatic.FromGridPosition(3, 2), 0, ObjectStatic.GetVertices(ImageType.Platform_178_178_HorzCollide), TextureStatic.GetOrigin(ImageType.Platform_178_178_HorzCollide), ImageType.Blank, new Vector2(0, 0)));
            this.LevelObjects.Add(new Platform(this, 0.33f, BoxStatic.FromGridPosition(4, 2), 0, ObjectStatic.GetVertices(ImageType.Platform_178_178_HorzCollide), TextureStatic.GetOrigin(ImageType.Platform_178_178_HorzCollide), ImageType.Blank, new Vector2(0, 0)));
            this.LevelObjects.Add(new Platform(this, 0.32f, BoxStatic.FromGridPosition(5, 2), 0, ObjectStatic.GetVertices(ImageType.Platform_178_178_HorzCollide), TextureStatic.GetOrigin(ImageType.Platform_178_178_HorzCollide), ImageType.Blank, new Vector2(0, 0)));
            this.LevelObjects.Add(new Platform(this, 0.325f, BoxStatic.FromGridPosition(6, 2), 0, ObjectStatic.GetVertices(ImageType.Platform_178_178_HorzCollide), TextureStatic.GetOrigin(ImageType.Platform_178_178_HorzCollide), ImageType.Blank, new Vector2(0, 0)));
            this.LevelObjects.Add(new Platform(this, 0.38f, BoxStatic.FromGridPosition(7, 2), 0, ObjectStatic.GetVertices(ImageType.Platform_178_178_HorzCollide), TextureStatic.GetOrigin(ImageType.Platform_178_178_HorzCollide), ImageType.Blank, new Vector2(0, 0)));
            this.LevelObjects.Add(new Platform(this, 0.381f, BoxStatic.FromGridPosition(8, 2), 0, ObjectStatic.GetVertices(ImageType.Platform_178_178_HorzCollide), TextureStatic.GetOrigin(ImageType.Platform_178_178_HorzCollide), ImageType.Blank, new Vector2(0, 0)));
            this.LevelObjects.Add(new Platform(this, 0.382f, BoxStatic.FromGridPosition(9, 2), 0, ObjectStatic.GetVertices(ImageType.Platform_178_178_HorzCollide), TextureStatic.GetOrigin(ImageType.Platform_178_178_HorzCollide), ImageType.Blank, new Vector2(0, 0)));

            // Only the two column-8 wall pieces are stored; Update toggles the player's collision
            // with them, while the column-9 pieces stay as built.
            this.LevelObjects.Add(rightWallBottom = new Platform(this, 0.360f, BoxStatic.FromGridPosition(8, 1), 0, ObjectStatic.GetVertices(ImageType.Platform_178_178_HorzCollide), TextureStatic.GetOrigin(ImageType.Platform_178_178_HorzCollide), 1.0f, true, false));
            this.LevelObjects.Add(rightWallTop = new Platform(this, 0.370f, BoxStatic.FromGridPosition(8, 0), 0, ObjectStatic.GetVertices(ImageType.Platform_178_178_HorzCollide), TextureStatic.GetOrigin(ImageType.Platform_178_178_HorzCollide), 1.0f, true, false));
            this.LevelObjects.Add(new Platform(this, 0.360f, BoxStatic.FromGridPosition(9, 1), 0, ObjectStatic.GetVertices(ImageType.Platform_178_178_HorzCollide), TextureStatic.GetOrigin(ImageType.Platform_178_178_HorzCollide), 1.0f, true, false));
            this.LevelObjects.Add(new Platform(this, 0.370f, BoxStatic.FromGridPosition(9, 0), 0, ObjectStatic.GetVertices(ImageType.Platform_178_178_HorzCollide), TextureStatic.GetOrigin(ImageType.Platform_178_178_HorzCollide), 1.0f, true, false));
        }
        /// <summary>
        /// Start positions: trial-over hallway at X 270.16, slot 0 at X 350.77, slot n at 560 + (n
        /// - 1) * 124.6, so slot 3 gives 560 + 249.2 = 809.2; the chapter-over hallway starts at X
        /// 1058.41.
        /// </summary>
        public override void SetPlayerSpawnPoint()
        {
            base.SetPlayerSpawnPoint();
            if (!chapterOverHallway)
            {
                if (levelTitle == LevelTitle.TrialOverHallway)
                {
                    PlayerStartPosition = new Vector2(270.1635f, 200.2164f);
                }
                else
                {
                    if (startingSpawnConfiguration == 0)
                        PlayerStartPosition = new Vector2(350.7716f, 200.2143f);
                    else
                        PlayerStartPosition = new Vector2(560 + (startingSpawnConfiguration - 1) * levelDoorSpacing * 178, 200.2143f);
                }
            }
            else
            {
                PlayerStartPosition = new Vector2(1058.406f, 200.2177f);
            }
            PlayerStartRotation = 0;
        }

        /// <summary>
        /// The pedestal needs a won game, a non-trial run and the door hallway. World2Hub also
        /// needs world 1 completed, World3Hub worlds 1 and 2, World4Hub worlds 1 to 3; other
        /// titles, including World1Hub and the Done hubs, need nothing more.
        /// </summary>
        private bool ShouldAddHypercube()
        {
            if (GameWorld.IsInTrialMode)
                return false;
            bool shouldAdd = false;
            if (GameWorld.HasWonGame && !chapterOverHallway)
            {
                shouldAdd = true;
                if ((levelTitle == LevelTitle.World2Hub && !LevelTimesManager.HasCompletedWorld(1, true)) || (levelTitle == LevelTitle.World3Hub && (!LevelTimesManager.HasCompletedWorld(1, true) || !LevelTimesManager.HasCompletedWorld(2, true))))
                    shouldAdd = false;
                if (levelTitle == LevelTitle.World4Hub && (!LevelTimesManager.HasCompletedWorld(1, true) || !LevelTimesManager.HasCompletedWorld(2, true) || !LevelTimesManager.HasCompletedWorld(3, true)))
                    shouldAdd = false;
            }
            return shouldAdd;
        }

        public override void Update()
        {
            base.Update();
            // Called each frame, after the base update.
            TimeBacktracker.ForcedDisabled();

            // camera:
            float scaling = 1.0f;
            if (GameWorld.player.body.Position.X > 1300.0f)
                scaling = 0.00475f * (GameWorld.player.body.Position.X - 1300.0f) + 1f;
            // The camera X is a linear map of the player X: X 138.269 gives 598.64 and X 1285.74
            // gives 845.75. Past X 1300 the factor grows, and MathHelper.Lerp does not clamp, so
            // at X 1400 the factor is 1.475, the amount about 1.62 and the camera X about 999.4.
            camera.ForcePosition(MathHelper.Lerp(598.6448f, 845.7468f, scaling * (GameWorld.player.body.Position.X - 138.269f) / 1147.4669f), camera.Position.Y);

            if (!chapterOverHallway)
            {
                // Draw also clears a language change by updating previousLanguageIndex, so
                // whichever runs first rebuilds the captions and the other sees no change.
                if (Drawer.MirrorScreen != previouslyInMirroredMode || previousLanguageIndex != StringManager.CurrentLanguageIndex)
                {
                    previouslyInMirroredMode = Drawer.MirrorScreen;
                    previousLanguageIndex = StringManager.CurrentLanguageIndex;
                    portrait.imageType = Drawer.MirrorScreen ? mirroredPortraitImage : normalPortraitImage;
                    SetNames();
                    if (levelTitle == LevelTitle.TrialOverHallway)
                        CreateParticles();
                }

                if (GameClock.DTNow >= nextUnlockCheck)
                {
                    nextUnlockCheck = GameClock.DTNow + 20000000; // every 2 seconds
                    // Passing false recomputes IsOpen without the forcing calls made when the
                    // doors were created.
                    MaintainDoorLocks(false);
                }

                // Fades each caption: door captions show while the player is at an open door, and
                // the trailing pedestal entry shows within 50 units of X 436.1.
                for (int a = 0; a < transparencies.Count; a++)
                {
                    bool mouseOver = false;
                    if (a < doorways.Count)
                    {
                        if (GameWorld.IsInTrialMode)
                        {
                            // In trial mode an even door past index 1 still shows its caption once
                            // every odd door before it is beaten; for door 4 that means doors 1
                            // and 3.
                            bool allOdd = true;
                            for (int i = 1; i < a; i++)
                            {
                                if (i % 2 == 0)
                                    continue;
                                if (!LevelTimesManager.HasBeatenLevel(doorways[i].nextLevel, GameWorld.EnableDarkWorlds))
                                {
                                    allOdd = false;
                                    break;
                                }
                            }

                            mouseOver = doorways[a].IsPlayerAtDoor(false) && (doorways[a].IsOpen || (a > 1 && a % 2 == 0 && allOdd));
                        }
                        else
                            mouseOver = doorways[a].IsPlayerAtDoor(false) && doorways[a].IsOpen;
                    }
                    else
                        mouseOver = Math.Abs(GameWorld.player.body.Position.X - 436.1f) < 50;
                    if (mouseOver)
                    {
                        // Rising steps compound, 0 to 0.033, 0.069, 0.109; falling ones shrink
                        // fast, 1 to 0.883, 0.776; the clamp keeps the value in 0 to 1.
                        transparencies[a] = (transparencies[a] + 0.03f) * 1.1f;
                    }
                    else
                    {
                        transparencies[a] = (transparencies[a] - 0.04f) * 0.92f;
                    }
                    transparencies[a] = MathHelper.Clamp(transparencies[a], 0.0f, 1.0f);
                }
            }

            float gravityDelta = 0;
            if (GameWorld.player.state != PlayerState.BeingDrawn && GameWorld.player.state != PlayerState.WaitingToBeDrawn && GameWorld.player.state != PlayerState.Inactive)
            {
                // Left trigger minus right trigger, so pressing both cancels; tilting is skipped
                // while the player is being drawn, waiting to be drawn or inactive.
                gravityDelta = Math.Abs(GameWorld.controller.Contains(ActionType.LeftTrigger)) - Math.Abs(GameWorld.controller.Contains(ActionType.RightTrigger));
                // Each step turns gravity by 0.01 times the delta, and only while the angle is
                // below 4.7624 going one way or above 4.6624 going the other, so the tilt stays
                // near that band, with at most one step past either edge.
                if (gravityDelta > 0 && TheBridge.Mathematics.RotationHelper.Vector2ToAngle(physicsSimulator.Gravity[0].X, physicsSimulator.Gravity[0].Y) < 4.7624f)
                {
                    physicsSimulator.RotateGravity(0.01f * gravityDelta, GravityPlane.Normal);
                }
                if (gravityDelta < 0 && TheBridge.Mathematics.RotationHelper.Vector2ToAngle(physicsSimulator.Gravity[0].X, physicsSimulator.Gravity[0].Y) > 4.6624f)
                {
                    physicsSimulator.RotateGravity(0.01f * gravityDelta, GravityPlane.Normal);
                }
            }

            // Rechecked each frame: in the dark World3Hub the player passes through the two stored
            // wall pieces, elsewhere normal collision is restored.
            if (GameWorld.EnableDarkWorlds && levelTitle == LevelTitle.World3Hub)
            {
                GameWorld.player.IgnoreCollisionWith(rightWallTop.body);
                GameWorld.player.IgnoreCollisionWith(rightWallBottom.body);
            }
            else
            {
                GameWorld.player.ResetCollisionWith(rightWallTop.body);
                GameWorld.player.ResetCollisionWith(rightWallBottom.body);
            }
        }

        /// <summary>
        /// Sets IsOpen for doors 1 and up. In trial mode only odd doors can open: door 1 is open,
        /// and an odd door from 3 up opens once the door two before it is beaten or it has been
        /// visited. Otherwise door 1 is open, and door a opens when all doors 1 to a-1 are beaten,
        /// or when it has been visited and holds no trial token.
        /// </summary>
        private void MaintainDoorLocks(bool instantlyLockDoors)
        {
            for (int a = 1; a < doorways.Count; a++)
            {
                if (GameWorld.IsInTrialMode)
                {
                    doorways[a].IsOpen = (a == 1 || ((a > 2 && LevelTimesManager.HasBeatenLevel(doorways[a - 2].nextLevel, GameWorld.EnableDarkWorlds)) || LevelTimesManager.HasVisitedLevel(doorways[a].nextLevel, GameWorld.EnableDarkWorlds))) && (a % 2 == 1);
                }
                else
                {
                    bool allTrue = true;
                    for (int i = 1; i < a; i++)
                    {
                        if (!LevelTimesManager.HasBeatenLevel(doorways[i].nextLevel, GameWorld.EnableDarkWorlds))
                        {
                            allTrue = false;
                            break;
                        }
                    }
                    doorways[a].IsOpen = a == 1 || allTrue || (LevelTimesManager.HasVisitedLevel(doorways[a].nextLevel, GameWorld.EnableDarkWorlds) && !LevelTimesManager.GetTrialToken(doorways[a].nextLevel, GameWorld.EnableDarkWorlds));
                }
                // At creation the state is forced straight away and kept forced on reset, rather
                // than left to change from the timed recheck.
                if (instantlyLockDoors)
                {
                    doorways[a].ForceLockOpenOrClosed();
                    doorways[a].ForcedLockOpenOrClosedOnReset = true;
                }
            }
        }

        public override void Draw()
        {
            base.Draw();

            // A language change seen here rebuilds captions and fog text before drawing them.
            if (previousLanguageIndex != StringManager.CurrentLanguageIndex)
            {
                previousLanguageIndex = StringManager.CurrentLanguageIndex;
                SetNames();
                CreateParticles();
            }

            if (!chapterOverHallway)
            {
                // All captions share one position and overlap; their opacities decide which one
                // shows.
                for (int a = 0; a < words.Count; a++)
                {
                    levelTitleDrawPosition.X = camera.Position.X;
                    float scale = origins[a].X * 2 * 0.175f;
                    float maxScaleFactor = 1;
                    // Caption widths scaled by 0.175 are capped at 845: a text 6000 wide would
                    // scale to 1050, giving a factor of 845 / 1050, about 0.80.
                    if (scale > 845)
                    {
                        maxScaleFactor = 845 / scale;
                    }
                    Drawer.DrawStringBoldOutlined(words[a], levelTitleDrawPosition, Color.White * transparencies[a], 0, origins[a], Vector2.One * 0.175f * maxScaleFactor, (Drawer.MirrorScreen ? SpriteEffects.FlipHorizontally : SpriteEffects.None), .9f);
                    // A prefix is drawn for MyHome, the pedestal entry and beaten doors; in trial
                    // mode even doors other than 0 get none. The pedestal prefix is ReturnToThe in
                    // mirror mode and ExploreThe otherwise.
                    if (a == 0 || a == doorways.Count || (a < doorways.Count && LevelTimesManager.HasBeatenLevel(doorways[a].nextLevel, GameWorld.EnableDarkWorlds)))
                    {
                        if (!GameWorld.IsInTrialMode || a >= doorways.Count || a == 0 || a % 2 == 1)
                        {
                            String openingText = (a == 0) ? phraseReturnTo : ((a < doorways.Count) ? phraseRevisit : (Drawer.MirrorScreen ? phraseReturnToThe : phraseExploreThe));
                            // The prefix goes above and left of the caption by four times its
                            // scaled origin plus 27 units up; in mirror mode it shifts right by
                            // four times the gap between the caption's scaled width and the prefix
                            // width at 0.125.
                            var pos = levelTitleDrawPosition - 0.175f * maxScaleFactor * origins[a] * 4 + new Vector2(0, -27);
                            if (Drawer.MirrorScreen)
                                pos.X += (0.175f * maxScaleFactor * origins[a].X * 2 - 0.125f * Drawer.fontBold.MeasureString(openingText).X) * 4;
                            Drawer.DrawStringBoldOutlined(openingText, pos, Color.White * transparencies[a], 0f, Vector2.Zero, Vector2.One * 0.125f, (Drawer.MirrorScreen ? SpriteEffects.FlipHorizontally : SpriteEffects.None), .9f);
                        }
                    }
                }

                // Doors 1 and up get a frame; the level picture is added once that level is beaten
                // in the mode given by Drawer.MirrorScreen, and in trial mode only odd doors can
                // show one.
                if (levelTitle != LevelTitle.TrialOverHallway)
                {
                    for (int a = 1; a < doorways.Count; a++)
                    {
                        Drawer.Draw(TextureStatic.Get(ImageType.LevelFrame), doorways[a].position + new Vector2(0, -110), TextureStatic.GetClipRectangle(ImageType.LevelFrame), Color.White, 0,
                            TextureStatic.GetOrigin(ImageType.LevelFrame), 0.5f, SpriteEffects.None, .2011f);
                        if (!GameWorld.IsInTrialMode || a % 2 != 0)
                        {
                            if (LevelTimesManager.HasBeatenLevel(doorways[a].nextLevel, Drawer.MirrorScreen))
                            {
                                Drawer.Draw(TextureStatic.Get(ImageType.LevelPicture, portraitStartIndex + a - 1),
                                doorways[a].position + new Vector2(0, -110), TextureStatic.GetClipRectangle(ImageType.LevelPicture, portraitStartIndex + a - 1), Color.White, 0,
                                TextureStatic.GetOrigin(ImageType.LevelPicture, portraitStartIndex + a - 1), 0.5f, SpriteEffects.None, .201f);
                            }
                        }
                    }
                }
            }
            else
            {
                // Fog opacity falls with the square of the player's distance from CenterX over 100
                // units: 50 away gives 0.25 less, 100 or more gives a full fade, and the pause
                // cover-up is subtracted as well.
                var progress = Math.Abs(GameWorld.player.body.Position.X - CenterX);
                progress *= 0.01f;
                progress *= progress;
                progress = MathHelper.Clamp(progress, 0, 1);

                particles.Draw(1.0f - GameWorld.screens.PauseScreenCoverupTransparency - progress, Vector2.Zero, 1.0f, 1.0f, false, Drawer.MirrorScreen ? SpriteEffects.FlipHorizontally : SpriteEffects.None, Color.White);
            }
        }
    }
}
