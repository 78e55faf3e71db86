/*
 * Builds the hub-world house as a static physics platform with extra collision shapes and layered
 * artwork whose opacity follows the player's position and the saved world progress. The
 * constructor creates the main body, five more platforms registered with the level's physics, a
 * shadow trigger, the bookcase, the basement scenery and four world pictures, then calls Reset so
 * every fade value starts from the same progress-based rules. Each Update eases the house overlays
 * open or closed by player distance, fades the bookcase in after world 3, steps a basement
 * multiplier toward visible while basement content is loaded, and folds these into
 * BasementTransparency. Draw reads those values to tint the overlays and choose which basement
 * layers and world pictures appear. IgnoreCollisionWith lets a caller exempt one body from every
 * house fixture.
 */
using System;
using System.Collections.Generic;

using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using TheBridge.Clock;
using TheBridge.GameElements;
using TheBridge.Levels;
using TheBridge.Levels.Enums;
using TheBridge.LevelObjects;
using TheBridge.LevelObjects.Gravity;
using TheBridge.LevelObjects.Mechanics.Enums;
using TheBridge.LevelObjects.PhysicalObjects;
using TheBridge.LevelObjects.Platforms.Standard;
using TheBridge.LevelObjects.SceneryObjects;
using TheBridge.Mathematics;
using TheBridge.Mathematics.AreaRegions;
using TheBridge.Rendering;
using TheBridge.Storage;

namespace TheBridge.Levels.Hub {
    /// <summary>
    /// The base Platform body uses the HouseForeground outline; the remaining solid parts of the
    /// house live in the others list.
    /// </summary>
    class HubHouse : Platform {

        /// <summary>
        /// Bookcase image; its opacity is rewritten every Update from bookcaseTransparency times
        /// the basement multiplier.
        /// </summary>
        private readonly SingleImageScenery bookcase;
        /// <summary>
        /// Chimney smoke between two points above the house; it is updated only while the camera
        /// can see the house.
        /// </summary>
        private readonly SmokeContainer smoke;
        /// <summary>
        /// Anchor for all four house layers drawn in Draw, 75 units left of the body position.
        /// </summary>
        private readonly Vector2 drawSpot;

        private readonly ContainingArea houseRoofArea;
        private readonly ContainingArea houseSecondFloor;

        /// <summary>
        /// Opacity of the HouseInnerOverlay layer; 1 hides the interior, 0 reveals it.
        /// </summary>
        private readonly tfloat innerOverlayTransparency;
        /// <summary>
        /// Opacity of the outer HouseOverlay layer; it fades out when the player comes near and
        /// back in when they leave.
        /// </summary>
        private readonly tfloat outerOverlayTransparency;
        /// <summary>
        /// Animated bookcase fade; it also scales BasementTransparency, so the basement cannot show
        /// while this is 0.
        /// </summary>
        private readonly tfloat bookcaseTransparency;
        private readonly HubWorld levelAsHubWorld;

        /// <summary>
        /// Basement backgrounds and overlays, drawn only after world 3 is complete and while
        /// BasementTransparency is above 0.
        /// </summary>
        private readonly List<SingleImageScenery> basementObjects;
        /// <summary>
        /// Two hub pieces that cover the basement; their opacity is always the complement of
        /// BasementTransparency.
        /// </summary>
        private readonly List<SingleImageScenery> basementCoverups;
        /// <summary>
        /// Ramp between 0 and 1 that follows whether basement content is loaded; it multiplies both
        /// the bookcase and the basement opacity.
        /// </summary>
        private float basementTransparencyMultiplier;

        /// <summary>
        /// Combined basement opacity in 0..1, recomputed each Update as bookcase × (1 − inner
        /// overlay) × basement multiplier.
        /// </summary>
        public float BasementTransparency;
        /// <summary>
        /// Extra collision platforms built in the constructor; IgnoreCollisionWith walks their
        /// fixtures together with this body's own.
        /// </summary>
        private readonly List<Platform> others;
        /// <summary>
        /// One picture per world, indexed by world number minus one; index 3 is also tied to
        /// basement visibility in Draw.
        /// </summary>
        private readonly SingleImageScenery[] worldPictures;

        public HubHouse(Level level, Vector2 position)
            : base(level, 1, position, 0, ObjectStatic.GetVertices(ImageType.HouseForeground), new Vector2(1004, 852.5f) - 1.74f * PerspectiveFinder.GetOffsetVector(), 1 / 1.74f, true) {
            // Holds the level as HubWorld for the bookcase and coverup registration; the
            // constructor dereferences it, so the level is expected to be a HubWorld.
            this.levelAsHubWorld = level as HubWorld;

            this.basementObjects = new List<SingleImageScenery>();
            this.basementCoverups = new List<SingleImageScenery>();
            this.smoke = new SmokeContainer(this.level, position + new Vector2(109.5f, -473), position + new Vector2(145.5f, -473), 0.520002f, GravityPlane.Normal);
            // Interior starts open only outside the configuration intro and once world 1 is done;
            // otherwise it starts covered at 1.
            this.innerOverlayTransparency = new tfloat(level.levelTitle != LevelTitle.HubWorldConfigurationIntro && LevelTimesManager.HasCompletedWorld(1) ? 0 : 1);
            // Outer overlay starts covered only in the configuration intro, so the intro shows the
            // house closed.
            this.outerOverlayTransparency = new tfloat(level.levelTitle != LevelTitle.HubWorldConfigurationIntro ? 0 : 1);
            this.bookcaseTransparency = new tfloat(this.ShouldStartBookcaseVisible() ? 1 : 0);
            // In the intro the basement multiplier starts at 0 and must ramp up in Update before
            // the basement or bookcase can appear.
            this.basementTransparencyMultiplier = level.levelTitle == LevelTitle.HubWorldConfigurationIntro ? 0 : 1;

            // Outlines for the extra collision shapes, given in the same image-space coordinates
            // as the house foreground vertices.
            List<Vertices> verticesList = new List<Vertices>();
            verticesList.Add(new Vertices(new[] { 
                new Vector2(822, 163), 
                new Vector2(883, 163), 
                new Vector2(883, 851), 
                new Vector2(822, 851) }));               
            verticesList.Add(new Vertices(new[] { 
                new Vector2(822, 83), 
                new Vector2(865, 138), 
                new Vector2(875, 151), 
                new Vector2(879, 157), 
                new Vector2(881, 159), 
                new Vector2(882, 161), 
                new Vector2(851, 162), 
                new Vector2(836, 162), 
                new Vector2(830, 162), 
                new Vector2(827, 162), 
                new Vector2(825, 162), 
                new Vector2(823, 162), 
                new Vector2(822, 123) }));      
            verticesList.Add(new Vertices(new[] { 
                new Vector2(327, 19), 
                new Vector2(663, 19),
                new Vector2(720, 19),
                new Vector2(742, 19),
                new Vector2(753, 19),
                new Vector2(760, 19),
                new Vector2(765, 19),
                new Vector2(769, 19),
                new Vector2(772, 19),
                new Vector2(805, 60), 
                new Vector2(818, 77), 
                new Vector2(821, 81), 
                new Vector2(821, 246), 
                new Vector2(821, 274), 
                new Vector2(821, 284), 
                new Vector2(821, 290), 
                new Vector2(821, 293), 
                new Vector2(821, 296), 
                new Vector2(821, 298), 
                new Vector2(821, 300), 
                new Vector2(450, 300), 
                new Vector2(388, 300), 
                new Vector2(365, 300), 
                new Vector2(353, 300), 
                new Vector2(346, 300), 
                new Vector2(341, 300), 
                new Vector2(337, 300), 
                new Vector2(334, 300), 
                new Vector2(332, 300), 
                new Vector2(330, 300), 
                new Vector2(328, 300), 
                new Vector2(327, 159) })); 
            verticesList.Add(new Vertices(new[] { 
                new Vector2(81, 240), 
                new Vector2(265, 240), 
                new Vector2(296, 240), 
                new Vector2(308, 240), 
                new Vector2(314, 240), 
                new Vector2(318, 240), 
                new Vector2(321, 240), 
                new Vector2(323, 240), 
                new Vector2(325, 240), 
                new Vector2(326, 271), 
                new Vector2(326, 286), 
                new Vector2(326, 292), 
                new Vector2(326, 295), 
                new Vector2(326, 297), 
                new Vector2(326, 299), 
                new Vector2(203, 300), 
                new Vector2(141, 300), 
                new Vector2(118, 300), 
                new Vector2(106, 300), 
                new Vector2(99, 300), 
                new Vector2(94, 300), 
                new Vector2(91, 300), 
                new Vector2(88, 300), 
                new Vector2(86, 300), 
                new Vector2(84, 300), 
                new Vector2(82, 300), 
                new Vector2(81, 269) })); 
            verticesList.Add(new Vertices(new[] { 
                new Vector2(81, 301), 
                new Vector2(95, 301), 
                new Vector2(98, 301), 
                new Vector2(99, 554), 
                new Vector2(99, 580), 
                new Vector2(99, 590), 
                new Vector2(99, 595), 
                new Vector2(99, 598), 
                new Vector2(99, 600), 
                new Vector2(99, 602), 
                new Vector2(100, 604), 
                new Vector2(146, 604), 
                new Vector2(154, 604), 
                new Vector2(158, 604), 
                new Vector2(160, 604), 
                new Vector2(161, 620), 
                new Vector2(161, 628), 
                new Vector2(161, 632), 
                new Vector2(161, 634), 
                new Vector2(109, 635), 
                new Vector2(103, 635), 
                new Vector2(100, 635), 
                new Vector2(99, 671), 
                new Vector2(99, 675), 
                new Vector2(99, 677), 
                new Vector2(89, 678), 
                new Vector2(84, 678), 
                new Vector2(82, 678), 
                new Vector2(81, 489) }));

                // Counts which shape is being built; shape 0 takes the house position, shapes 1
                // and 2 take a fixed world point, and the last flag is true for shapes 0 and 2.
                int parityCounter = 0;
                this.others = new List<Platform>();
                for (int i = 0; i < verticesList.Count; i++) {
                    // Each shape receives the same offset expression and 1/1.74 scale as the base
                    // call, only with 0.3f in place of 1 and the position and final flag chosen by
                    // parityCounter.
                    Platform head = new Platform(level, 0.3f, parityCounter == 1 || parityCounter == 2 ? new Vector2(748.75f, 229) : position, 0, verticesList[i], new Vector2(1004, 852.5f) - 1.74f * PerspectiveFinder.GetOffsetVector(), 1 / 1.74f, true, parityCounter == 0 || parityCounter == 2);
                    parityCounter++;
                    this.others.Add(head);
                    // Registering with PhysicalBodies puts the shape into the level alongside the
                    // house body; it stays in others so collisions can later be ignored per body.
                    this.level.PhysicalBodies.Add(head);
                }

                // A 15×15 trigger box near the house entrance owns two shadow-ignore regions, one
                // near the door and one high above the roof.
                this.level.LevelObjects.Add(new ShadowIgnoreTriggerRegion(this.level, BoxStatic.Get(BoxType.box15by15), new Vector2(1000, 850), new ShadowIgnoreRegion(this.level, BoxStatic.Get(BoxType.box1byp5), new Vector2(1007, 223)), new ShadowIgnoreRegion(this.level, BoxStatic.Get(BoxType.box6by3), new Vector2(764, -242))));

                // Depth 0.519999f sits just below the foreground layer's 0.52, and the image uses
                // the same 1/1.74 scale as the physics shapes.
                this.bookcase = new SingleImageScenery(level, 0.519999f, ImageType.Bookcase, position + new Vector2(195f, 285f), 0, 1 / 1.74f);
                this.bookcase.Transparency = 0;
                // In trial mode the bookcase is not registered with the hub's after-world-3
                // objects; it is still faded and updated here.
                if (!GameWorld.IsInTrialMode)
                    this.levelAsHubWorld.afterWorld3objects.Add(this.bookcase);
                this.houseRoofArea = new ContainingArea();
                this.houseRoofArea.Add(new RectangleArea(position.X - 500, position.Y - 650, 800, 400));
                this.houseSecondFloor = new ContainingArea();
                this.houseSecondFloor.Add(new RectangleArea(position.X - 500, position.Y - 200, 800, 300));

                // Basement backgrounds use depths near 0.115, far behind the house layers; each
                // later entry is offset slightly so their order is fixed.
                this.basementObjects.Add(new SingleImageScenery(this.level, 0.1160f, ImageType.BasementBackground0, new Vector2(708.75f, 744), 0f));
                this.basementObjects.Add(new SingleImageScenery(this.level, 0.1150f, ImageType.BasementBackground1, new Vector2(626, 1025), 0f));
                this.basementObjects.Add(new SingleImageScenery(this.level, 0.11202f, ImageType.BasementBackground2, new Vector2(507.75f, 1143), 0f));
                this.basementObjects.Add(new SingleImageScenery(this.level, 0.11203f, ImageType.BasementBackground3, new Vector2(1157, 1312.5f), 0f));
                this.basementObjects.Add(new SingleImageScenery(this.level, 0.11204f, ImageType.BasementBackground4, new Vector2(2084.75f, 1311.75f), 0f));
                this.basementObjects.Add(new SingleImageScenery(this.level, 0.11205f, ImageType.BasementBackground5, new Vector2(2683, 1442.75f), 0f));

                // Overlays step by 0.0001 from 0.1750, so overlay 8 ends at 0.1758 and the
                // coverups continue at 0.1759 and 0.1760.
                this.basementObjects.Add(new SingleImageScenery(this.level, 0.1750f, ImageType.BasementOverlay0, new Vector2(2097, 1554), 0, 1f));
                this.basementObjects.Add(new SingleImageScenery(this.level, 0.1750f + 1 * 0.0001f, ImageType.BasementOverlay1, new Vector2(2710, 1486.25f), 0, 1f));
                this.basementObjects.Add(new SingleImageScenery(this.level, 0.1750f + 2 * 0.0001f, ImageType.BasementOverlay2, new Vector2(2099.5f, 851.75f), 0, 1f));
                this.basementObjects.Add(new SingleImageScenery(this.level, 0.1750f + 3 * 0.0001f, ImageType.BasementOverlay3, new Vector2(1127.25f, 1613.25f), 0, 1f));
                this.basementObjects.Add(new SingleImageScenery(this.level, 0.1750f + 4 * 0.0001f, ImageType.BasementOverlay4, new Vector2(128.5f, 1146.25f), 0, 1f));
                this.basementObjects.Add(new SingleImageScenery(this.level, 0.1750f + 5 * 0.0001f, ImageType.BasementOverlay5, new Vector2(135.25f, 1731.75f), 0, 1f));
                this.basementObjects.Add(new SingleImageScenery(this.level, 0.1750f + 6 * 0.0001f, ImageType.BasementOverlay6, new Vector2(706.75f, 738), 0, 1f));
                this.basementObjects.Add(new SingleImageScenery(this.level, 0.1750f + 7 * 0.0001f, ImageType.BasementOverlay7, new Vector2(-13, 749.5f), 0, 1f));
                this.basementObjects.Add(new SingleImageScenery(this.level, 0.1750f + 8 * 0.0001f, ImageType.BasementOverlay8, new Vector2(1125, 916.75f), 0, 1f));

                // Coverups are created with the HubWorld reference rather than this.level; both
                // refer to the same level object.
                this.basementCoverups.Add(new SingleImageScenery(this.levelAsHubWorld, 0.1750f + 9 * 0.0001f, ImageType.HubPiece6, new Vector2(-642, 885f), 0f, 1f));
                this.basementCoverups.Add(new SingleImageScenery(this.levelAsHubWorld, 0.1750f + 10 * 0.0001f, ImageType.HubPiece7, new Vector2(681.4f, 878), 0, 1f));

                // Coverups begin fully opaque so the basement stays hidden until Update lowers
                // their opacity.
                for (int i = 0; i < this.basementCoverups.Count; i++)
                {
                    this.basementCoverups[i].Transparency = 1;
                }

                // Read after base construction, so it uses the body's actual position rather than
                // the constructor argument.
                this.drawSpot = this.body.Position + new Vector2(-75, 0);

                // Worlds 1 to 3 share depth 0.30010; world 4's picture sits at 0.11601, among the
                // basement layers.
                this.worldPictures = new SingleImageScenery[] {
                new SingleImageScenery(this.level, 0.30010f, ImageType.World1Picture, new Vector2(608.95f, 476.25f), 0),
                new SingleImageScenery(this.level, 0.30010f, ImageType.World2Picture, new Vector2(838.55f, 155.1f), 0),
                new SingleImageScenery(this.level, 0.30010f, ImageType.World3Picture, new Vector2(634.95f, 155.2f), 0),
                new SingleImageScenery(this.level, 0.11601f, ImageType.World4Picture, new Vector2(774.55f, 707.45f), 0),
                };

                // Pictures whose fade-in already played start fully visible; the rest start at 0
                // and fade in from Update.
                for (int i = 0; i < this.worldPictures.Length; i++)
                {                   
                    this.worldPictures[i].Transparency = HubWorld.HasShownWorldPictureFadeIn[i] ? 1 : 0;
                }
            // Reset reapplies the start values so construction and a level restart follow the same
            // rules; it also sets BasementTransparency, which nothing else here initialises.
            this.Reset();
        }

        /// <summary>
        /// Restores the smoke and every fade to its progress-based start; the tfloat Set calls jump
        /// straight to the value with no transition.
        /// </summary>
        public override void Reset() {
            base.Reset();
            this.smoke.Reset();
            this.innerOverlayTransparency.Set(this.level.levelTitle != LevelTitle.HubWorldConfigurationIntro && LevelTimesManager.HasCompletedWorld(1) ? 0 : 1);
            this.outerOverlayTransparency.Set(this.level.levelTitle != LevelTitle.HubWorldConfigurationIntro ? 0 : 1);
            this.bookcaseTransparency.Set(this.ShouldStartBookcaseVisible() ? 1 : 0);
            // BasementTransparency starts at 1 exactly when the bookcase starts visible, matching
            // bookcase 1 with the inner overlay and multiplier outside the intro.
            this.BasementTransparency = this.ShouldStartBookcaseVisible() ? 1 : 0;
            basementTransparencyMultiplier = this.level.levelTitle == LevelTitle.HubWorldConfigurationIntro ? 0 : 1;
        }

        /// <summary>
        /// True after world 4, in the after-world-4 configuration, or after world 3 unless the last
        /// completed level was World3HubDone; in that case the bookcase starts hidden and fades in
        /// during Update.
        /// </summary>
        private bool ShouldStartBookcaseVisible() {
            return LevelTimesManager.HasCompletedWorld(4) || this.level.levelTitle == LevelTitle.HubWorldConfigurationAfterWorld4 || (LevelTimesManager.HasCompletedWorld(3) && !(LevelManager.PreviousLevelCompleted == LevelTitle.World3HubDone));
        }

        /// <summary>
        /// Makes the given body pass through every house fixture, both the extra platforms and this
        /// body, for each of its own fixtures.
        /// </summary>
        public void IgnoreCollisionWith(Body body) {
            for (int j = 0; j < body.FixtureList.Count; j++) {
                Fixture a = body.FixtureList[j];
                for (int i = 0; i < this.others.Count; i++) {
                    Platform platform = this.others[i];
                    for (int k = 0; k < platform.body.FixtureList.Count; k++) {
                        Fixture b = platform.body.FixtureList[k];
                        // Ignoring must be set on both fixtures of each pair; these lines do so
                        // for every pair.
                        a.CollisionFilter.IgnoreCollisionWith(b);
                        b.CollisionFilter.IgnoreCollisionWith(a);
                    }
                }

                // The main house body is covered separately because it is not part of the others
                // list.
                for (int k = 0; k < this.body.FixtureList.Count; k++) {
                    Fixture b = this.body.FixtureList[k];
                    a.CollisionFilter.IgnoreCollisionWith(b);
                    b.CollisionFilter.IgnoreCollisionWith(a);
                }
            }
        }

        /// <summary>
        /// Visual state changes only while the camera sees the house, but the tfloat updates,
        /// picture fades and basement ramp further down run every frame.
        /// </summary>
        public override void Update() {
            base.Update();
            if (this.level.camera.IsInRange(this.body.Position)) {
                this.smoke.Update();
                Vector2 dif = GameWorld.player.body.Position - this.body.Position;
                // && binds tighter than ||: the player counts as inside when within 400 units
                // (400² = 160000) and left of x 1025, or below y 620 at x 300 or more.
                if (dif.LengthSquared() < 160000 && GameWorld.player.body.Position.X < 1025 || GameWorld.player.body.Position.Y > 620 && GameWorld.player.body.Position.X >= 300) {
                   
                    // A fade starts only when no transition is running, so repeated frames in
                    // range do not restart it.
                    if (!this.outerOverlayTransparency.IsTransitioning && this.outerOverlayTransparency.Value > 0) {
                       
                        this.outerOverlayTransparency.GoTo(0, 1, false, TransitionType.Cubic);
                    }
                    // While the player is being drawn in or waiting for it, the interior stays
                    // covered unless world 1 is already done.
                    if ((GameWorld.player.state != PlayerState.BeingDrawn && GameWorld.player.state != PlayerState.WaitingToBeDrawn) || LevelTimesManager.HasCompletedWorld(1)) {    
                        if (!this.innerOverlayTransparency.IsTransitioning && LevelTimesManager.HasCompletedWorld(1)) {
                           
                            this.innerOverlayTransparency.GoTo(0, 1, false, TransitionType.Cubic);
                        }
                        // The top-door flag is latched once, only when no loading screen is up.
                        if (!HubWorld.HasShownTopDoorOpening && LevelTimesManager.HasCompletedWorld(1) && !GameWorld.screens.ContainsLoadingScreen()) {
                            HubWorld.HasShownTopDoorOpening = true;
                        }
                    }

                    // The bookcase fades in over 2 instead of 1, and only once both overlays have
                    // fully reached 0 and it is still at 0.
                    if (LevelTimesManager.HasCompletedWorld(3) && this.outerOverlayTransparency.Value == 0 && this.innerOverlayTransparency.Value == 0 && this.bookcaseTransparency.Value == 0 && !this.bookcaseTransparency.IsTransitioning) {
                        this.bookcaseTransparency.GoTo(1, 2, false, TransitionType.Cubic);
                    }
                } else if (((GameWorld.player.body.Position - this.body.Position).LengthSquared() > 300000) && GameWorld.player.body.Position.Y <= 600) {
                    
                    if (!this.outerOverlayTransparency.IsTransitioning && this.outerOverlayTransparency.Value < 1) {
                        // The duration is divided by the backtrack speed, so speed 2 passes 0.5
                        // and the house closes faster while time runs backward.
                        float speed = TimeBacktracker.GetBacktrackSpeed();
                        this.outerOverlayTransparency.GoTo(1, 1 / speed, false, TransitionType.Cubic);
                    }
                    if (!this.innerOverlayTransparency.IsTransitioning && this.innerOverlayTransparency.Value < 1) {
                        float speed = TimeBacktracker.GetBacktrackSpeed();
                        this.innerOverlayTransparency.GoTo(1, 1 / speed, false, TransitionType.Cubic);
                    }
                }
            }

            // Advances each transition one step; the values read below and in Draw are the ones
            // after this step.
            this.outerOverlayTransparency.Update();
            this.innerOverlayTransparency.Update();
            this.bookcaseTransparency.Update();
            // Bookcase opacity = fade × basement multiplier, e.g. 1 × 0.5 = 0.5 while basement
            // content is still ramping in.
            if (this.bookcase != null)
                this.bookcase.Transparency = this.bookcaseTransparency.Value * this.basementTransparencyMultiplier;

            // First fade-in pass: adds 0.003 per frame for completed worlds not yet marked shown,
            // then clamps at 1 and latches the shared flag. It indexes worldPictures with the
            // flags' length, so the flags array must not be longer than worldPictures.
            for (int i = 0; i < HubWorld.HasShownWorldPictureFadeIn.Length; i++)
            {           
                if (LevelTimesManager.HasCompletedWorld(i + 1) && !HubWorld.HasShownWorldPictureFadeIn[i])
                {
                    this.worldPictures[i].Transparency += 3f / 1000f;
                    
                    if (this.worldPictures[i].Transparency >= 1)
                    {
                        this.worldPictures[i].Transparency = 1;
                        HubWorld.HasShownWorldPictureFadeIn[i] = true;
                    }
                }                    
            }

            // Second pass adds 0.004 more per completed world, so a first fade-in gains 0.007 per
            // frame and goes from 0 to 1 in about 143 frames; pictures of uncompleted worlds are
            // forced to 0.
            for (int i = 0; i < this.worldPictures.Length; i++) {
                    if (LevelTimesManager.HasCompletedWorld(i + 1)) {

                        this.worldPictures[i].Transparency+= 4f / 1000f;
                        this.worldPictures[i].Transparency = Math.Min(this.worldPictures[i].Transparency, 1);
                    } else {
                        this.worldPictures[i].Transparency = 0;
                    }
            }

            // Ramp-up grows faster as it climbs: from 0 it gives 0.0101, then (0.0201) × 1.01 ≈
            // 0.0203, and it is capped at 1.
            if (HubContentManager.HasLoadedBasement()) {
                this.basementTransparencyMultiplier = Math.Min(1, (this.basementTransparencyMultiplier + 0.010f) * 1.010f);
            } else {
                // The ramp-down mirrors it, dividing by 1.01 then subtracting 0.01, and is floored
                // at 0.
                this.basementTransparencyMultiplier = Math.Max(0, (this.basementTransparencyMultiplier / 1.010f) - 0.010f);
            }

            // While backtracking with the player left of x 275, the multiplier shrinks each frame;
            // at speed 1 it is multiplied by 0.9.
            if (TimeBacktracker.IsActive() && GameWorld.player.body.Position.X < 275) {
                this.basementTransparencyMultiplier *= (0.95f - (TimeBacktracker.GetBacktrackSpeed() * 0.05f));
            }
            // Example: bookcase 1, inner overlay 0.25 and multiplier 0.8 give 1 × 0.75 × 0.8 =
            // 0.6.
            this.BasementTransparency = this.bookcaseTransparency.Value * (1f - this.innerOverlayTransparency.Value) * this.basementTransparencyMultiplier;

            // Coverups take the complement, so at 0.6 they draw at 0.4 and the two sets
            // cross-fade.
            for (int i = 0; i < this.basementCoverups.Count; i++)
            {
                this.basementCoverups[i].Transparency = 1 - this.BasementTransparency;
            }
        }

        /// <summary>
        /// Draws the body, smoke and basement layers first, then the four house layers at drawSpot,
        /// then the world pictures; the depth values decide the final stacking.
        /// </summary>
        public override void Draw() {
            base.Draw();
            this.smoke.Draw();

           // Basement layers are skipped entirely before world 3; mid-fade, both basement objects
           // and coverups are drawn.
           if (LevelTimesManager.HasCompletedWorld(3)) {
               if (this.BasementTransparency > 0f) {
                   for (int i = 0; i < this.basementObjects.Count; i++) {
                       this.basementObjects[i].Draw();
                   }
               }

               if (this.BasementTransparency < 1f) {
                   for (int i = 0; i < this.basementCoverups.Count; i++) {
                       this.basementCoverups[i].Draw();
                   }
               }               
            }

           // All four house layers use scale 0.5; background sits at 0.3, foreground at 0.52, and
           // the inner overlay at 0.5200001 lies between the foreground and the outer overlay at
           // 0.5200002.
           Drawer.Draw(TextureStatic.Get(ImageType.HouseBackground), this.drawSpot, TextureStatic.GetClipRectangle(ImageType.HouseBackground, 0), Color.White, 0, TextureStatic.GetOrigin(ImageType.HouseBackground, 0), 0.5f, SpriteEffects.None, 0.3f);
           Drawer.Draw(TextureStatic.Get(ImageType.HouseForeground), this.drawSpot, TextureStatic.GetClipRectangle(ImageType.HouseForeground, 0), Color.White, 0, TextureStatic.GetOrigin(ImageType.HouseForeground, 0), 0.5f, SpriteEffects.None, 0.52f);
           // Multiplying Color.White by the fade value scales every channel, alpha included,
           // giving the overlay's opacity.
           Drawer.Draw(TextureStatic.Get(ImageType.HouseOverlay), this.drawSpot, TextureStatic.GetClipRectangle(ImageType.HouseOverlay, 0), Color.White * this.outerOverlayTransparency.Value, 0, TextureStatic.GetOrigin(ImageType.HouseOverlay, 0), 0.5f, SpriteEffects.None, 0.5200002f);
           Drawer.Draw(TextureStatic.Get(ImageType.HouseInnerOverlay), this.drawSpot, TextureStatic.GetClipRectangle(ImageType.HouseInnerOverlay, 0), Color.White * this.innerOverlayTransparency.Value, 0, TextureStatic.GetOrigin(ImageType.HouseInnerOverlay, 0), 0.5f, SpriteEffects.None, 0.5200001f);

            for (int i = 0; i <  this.worldPictures.Length; i++) {
               if (LevelTimesManager.HasCompletedWorld(i + 1)) {
                   // World 4's picture (index 3) sits among the basement layers, so it is drawn
                   // only while the basement is at least partly visible.
                   if (i != 3 || this.BasementTransparency != 0) {
                       this.worldPictures[i].Draw();
                   }                 
              }
            }  
        }
    }
}
