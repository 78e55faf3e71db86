/*
 * Lets the player flip gravity while standing in this polygon region. Update checks the player's
 * position and, when an AngleRange is given, the direction of its gravity. On the invert input, or
 * a tap near either sketch symbol, it calls the body's Invert around ReflectionPoint, starts the
 * bulge effect, plays a sound and picks the player's layer depth from the polygon vertex it lands
 * nearer. Update also eases several faded values (symbol, sketch-line and prompt transparency, and
 * loop volume) that Draw and PlaySounds read each frame. HasInverted, Inversions and
 * FadeOutIncreasingDuration are static, so every region shares them.
 */
using System;
using System.Linq;
using FarseerPhysics.Common;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using TheBridge.Audio;
using TheBridge.Audio.Enums;
using TheBridge.Clock;
using TheBridge.Effects;
using TheBridge.GameElements;
using TheBridge.Input;
using TheBridge.Input.Enums;
using TheBridge.Levels;
using TheBridge.LevelObjects.Mechanics;
using TheBridge.LevelObjects.Mechanics.Enums;
using TheBridge.Mathematics;
using TheBridge.Rendering;
using TheBridge.Levels.Enums;

namespace TheBridge.LevelObjects.Gravity
{
    class GravityInverterRegion : PolygonRegion
    {
        /// <summary>
        /// When true, Draw overlays the button prompts on both symbols; the constructor sets it to
        /// the opposite of maintainX.
        /// </summary>
        public bool DrawHelperUI;
        /// <summary>
        /// Counts inversions across every region because it is static; each Reset, including the
        /// one run by every constructor, sets it back to 0.
        /// </summary>
        public static int Inversions;
        /// <summary>
        /// Keeps the sketch triangles fading in even when the player is not in a valid spot, since
        /// Update checks it alongside showDrawing.
        /// </summary>
        public bool ForceSketchyLines;

        #region Initialization

        #region Overloaded Constructors

        /// <summary>
        /// Shared by all regions: once true, Draw fades the prompts by tTransparency instead of
        /// smoothButtonTransparency. Every constructor sets it unless the level is World3Level1,
        /// and the first inversion sets it there.
        /// </summary>
        public static bool HasInverted = false;
        /// <summary>
        /// Shared delay in GameClock ticks before the prompts fade back in; it grows on each entry
        /// into any region and GetSymbolFadeOutTime caps it at 55000000.
        /// </summary>
        public static long FadeOutIncreasingDuration = 0;

        public bool Enabled;             // Determines if this InverterRegion is allowing instances of inversion
        public Vector2 ForcedInversionOutputSpot;       // Normally computed upon gravity inversion, but can be forced to inverted the player's position
        public Player targetPlayer;      // The player that the region acts upon

        public Vector2 ReflectionPoint;  // The point that acts as the mirror for the player's position

        private readonly float bottomRightDrawLayerDepth;      // The drawing context for the bottom right sketchy symbol
        private readonly Vector2 bottomRightDrawSpot;          // The drawn sketchy symbol into the world
        private readonly float drawScale;                      // The scale to draw the sketchy symbols at
        private readonly BulgEffect effect;                    // The visual 'bulging' effect that is displayed upon inversion
        private readonly bool flipTopSketchyDrawing;           // Flip the top sketchy triangle?
        private readonly bool flipBottomSketchyDrawing;        // Flip the bottom sketchy triangle?

        private readonly bool maintainX;       // Should the player maintain his x position (midair vs ground inversions)
        private readonly bool maintainY;       // Should the player maintain his y position (midair vs ground inversions)

        /// <summary>
        /// Layer depth given to the player after an inversion that lands nearer primaryPoint;
        /// secondaryLayerDepth pairs the same way with secondaryPoint.
        /// </summary>
        private readonly float primaryLayerDepth;
        private readonly Vector2 primaryPoint;         // The two points of the region's polygon that are farthest apart

        /// <summary>
        /// Optional gravity-direction filter; it stays null when a constructor without an
        /// AngleRange is used, and Update then accepts any gravity direction.
        /// </summary>
        private readonly AngleRange range;

        private readonly float secondaryLayerDepth;    // The two layer depths that the player can occupy after an inversion has been performed

        private readonly Vector2 secondaryPoint;
        private readonly float topLeftDrawLayerDepth;          // The drawing context for the top left sketchy symbol
        private readonly float topLeftDrawRotation;            // The current sketchy symbol rotation that is drawn
        private readonly Vector2 topLeftDrawSpot;              // The normally drawn sketchy symbol into the world
        private bool hasDrawn;


        /// <summary>
        /// Time the player last entered, or after an inversion a time 40000000 ticks ahead; the
        /// prompts fade back in once GameClock.Now passes this plus GetSymbolFadeOutTime().
        /// </summary>
        private long lastInTime;
        /// <summary>
        /// Earliest GameClock time at which PlaySounds may start another copy of the inversion
        /// loop.
        /// </summary>
        private long nextPlayTime;
        /// <summary>
        /// True while the player was in a valid spot last frame; Update uses it to detect a fresh
        /// entry.
        /// </summary>
        private bool previouslyInField;
        /// <summary>
        /// Smoothed 0..1 alpha for the two sketch triangles, eased toward 1 while the player is in
        /// a valid spot or ForceSketchyLines is set, and toward 0 otherwise.
        /// </summary>
        private float sketchDrawTransparency;
        /// <summary>
        /// Smoothed 0..1 alpha that scales the prompts while HasInverted is still false.
        /// </summary>
        private float smoothButtonTransparency;
        /// <summary>
        /// Newest loop-sound instance; PlaySounds updates its volume and pan every frame.
        /// </summary>
        private SoundEffectInstance soundPlaying;
        private float soundVolume;
        /// <summary>
        /// Animated value that hides the prompts at an inversion and brings them back after the
        /// delay; Update advances it at the end of each call.
        /// </summary>
        private tfloat tTransparency;         // Transparency information

        /// <summary>
        /// Scratch vector passed by ref to IsInsideRegion and the camera queries; Update and
        /// PlaySounds both overwrite it.
        /// </summary>
        private Vector2 temp;
        /// <summary>
        /// Initializes a GravityInverterRegion with the given parameters
        /// </summary>
        /// <param name="verts">The vertices of the region's outline</param>
        /// <param name="vertCenter">The vertices' center location</param>
        /// <param name="reflectionPoint">The position used to reflect the player in space</param>
        /// <param name="topLeftLayerDepth">The darkness level needed for detection of the top/left outline triangle</param>
        /// <param name="bottomRightLayerDepth">The darkness level needed for detection of the bottom/right outline triangle</param>
        /// <param name="topLeftDrawSpot">The position of where the top/left outline should be drawn</param>
        /// <param name="topLeftDrawLayerDepth">The layer depth of the top/left sketch symbol</param>
        /// <param name="bottomRightDrawSpot">The position of where the bottom/right outline should be drawn</param>
        /// <param name="bottomRightDrawLayerDepth">The layer depth of the top/right sketch symbol</param>
        /// <param name="drawScale">The scale to draw the sketch outlines at</param>
        public GravityInverterRegion(Level level, Vertices verts, Vector2 vertCenter, Vector2 reflectionPoint, float topLeftLayerDepth, float bottomRightLayerDepth, AngleRange range, Vector2 topLeftDrawSpot, float topLeftDrawLayerDepth, Vector2 bottomRightDrawSpot, float bottomRightDrawLayerDepth, float drawScale) : this(level, verts, vertCenter, reflectionPoint, topLeftLayerDepth, bottomRightLayerDepth, range, topLeftDrawSpot, topLeftDrawLayerDepth, bottomRightDrawSpot, bottomRightDrawLayerDepth, drawScale, false) { }
        /// <summary>
        /// Each shorter overload fills the next optional argument with a default and forwards:
        /// maintainX false, maintainY false, top flip false, sketchy angle -10000 (computed),
        /// bottom flip true.
        /// </summary>
        public GravityInverterRegion(Level level, Vertices verts, Vector2 vertCenter, Vector2 reflectionPoint, float topLeftLayerDepth, float bottomRightLayerDepth, AngleRange range, Vector2 topLeftDrawSpot, float topLeftDrawLayerDepth, Vector2 bottomRightDrawSpot, float bottomRightDrawLayerDepth, float drawScale, bool maintainX) : this(level, verts, vertCenter, reflectionPoint, topLeftLayerDepth, bottomRightLayerDepth, range, topLeftDrawSpot, topLeftDrawLayerDepth, bottomRightDrawSpot, bottomRightDrawLayerDepth, drawScale, maintainX, false) { }
        public GravityInverterRegion(Level level, Vertices verts, Vector2 vertCenter, Vector2 reflectionPoint, float topLeftLayerDepth, float bottomRightLayerDepth, AngleRange range, Vector2 topLeftDrawSpot, float topLeftDrawLayerDepth, Vector2 bottomRightDrawSpot, float bottomRightDrawLayerDepth, float drawScale, bool maintainX, bool maintainY) : this(level, verts, vertCenter, reflectionPoint, topLeftLayerDepth, bottomRightLayerDepth, range, topLeftDrawSpot, topLeftDrawLayerDepth, bottomRightDrawSpot, bottomRightDrawLayerDepth, drawScale, maintainX, maintainY, false) { }
        public GravityInverterRegion(Level level, Vertices verts, Vector2 vertCenter, Vector2 reflectionPoint, float topLeftLayerDepth, float bottomRightLayerDepth, AngleRange range, Vector2 topLeftDrawSpot, float topLeftDrawLayerDepth, Vector2 bottomRightDrawSpot, float bottomRightDrawLayerDepth, float drawScale, bool maintainX, bool maintainY, bool flipTopSketchyDrawing) : this(level, verts, vertCenter, reflectionPoint, topLeftLayerDepth, bottomRightLayerDepth, range, topLeftDrawSpot, topLeftDrawLayerDepth, bottomRightDrawSpot, bottomRightDrawLayerDepth, drawScale, maintainX, maintainY, flipTopSketchyDrawing, -10000f) { }
        public GravityInverterRegion(Level level, Vertices verts, Vector2 vertCenter, Vector2 reflectionPoint, float topLeftLayerDepth, float bottomRightLayerDepth, AngleRange range, Vector2 topLeftDrawSpot, float topLeftDrawLayerDepth, Vector2 bottomRightDrawSpot, float bottomRightDrawLayerDepth, float drawScale, bool maintainX, bool maintainY, bool flipTopSketchyDrawing, float sketchyAngleOverride) : this(level, verts, vertCenter, reflectionPoint, topLeftLayerDepth, bottomRightLayerDepth, range, topLeftDrawSpot, topLeftDrawLayerDepth, bottomRightDrawSpot, bottomRightDrawLayerDepth, drawScale, maintainX, maintainY, flipTopSketchyDrawing, sketchyAngleOverride, true) { }
        /// <summary>
        /// This is the only overload that stores the AngleRange; it delegates everything else to
        /// the range-less chain, so range is assigned after the full constructor body has run.
        /// </summary>
        public GravityInverterRegion(Level level, Vertices verts, Vector2 vertCenter, Vector2 reflectionPoint, float topLeftLayerDepth, float bottomRightLayerDepth, AngleRange range, Vector2 topLeftDrawSpot, float topLeftDrawLayerDepth, Vector2 bottomRightDrawSpot, float bottomRightDrawLayerDepth, float drawScale, bool maintainX, bool maintainY, bool flipTopSketchyDrawing, float sketchyAngleOverride, bool flipBottomSketchyDrawing) : this(level, verts, vertCenter, reflectionPoint, topLeftLayerDepth, bottomRightLayerDepth, topLeftDrawSpot, topLeftDrawLayerDepth, bottomRightDrawSpot, bottomRightDrawLayerDepth, drawScale, maintainX, maintainY, flipTopSketchyDrawing, sketchyAngleOverride, flipBottomSketchyDrawing)
        {
            this.range = range;
        }

        /// <summary>
        /// The overloads without an AngleRange leave range null, which Update treats as any gravity
        /// direction.
        /// </summary>
        public GravityInverterRegion(Level level, Vertices verts, Vector2 vertCenter, Vector2 reflectionPoint, float topLeftLayerDepth, float bottomRightLayerDepth, Vector2 topLeftDrawSpot, float topLeftDrawLayerDepth, Vector2 bottomRightDrawSpot, float bottomRightDrawLayerDepth, float drawScale) : this(level, verts, vertCenter, reflectionPoint, topLeftLayerDepth, bottomRightLayerDepth, topLeftDrawSpot, topLeftDrawLayerDepth, bottomRightDrawSpot, bottomRightDrawLayerDepth, drawScale, false) { }

        public GravityInverterRegion(Level level, Vertices verts, Vector2 vertCenter, Vector2 reflectionPoint, float topLeftLayerDepth, float bottomRightLayerDepth, Vector2 topLeftDrawSpot, float topLeftDrawLayerDepth, 
            Vector2 bottomRightDrawSpot, float bottomRightDrawLayerDepth, float drawScale, bool maintainX) : this(level, verts, vertCenter, reflectionPoint, topLeftLayerDepth, bottomRightLayerDepth, topLeftDrawSpot, topLeftDrawLayerDepth, bottomRightDrawSpot, bottomRightDrawLayerDepth, drawScale, maintainX, false) { }

        public GravityInverterRegion(Level level, Vertices verts, Vector2 vertCenter, Vector2 reflectionPoint, float topLeftLayerDepth, float bottomRightLayerDepth, Vector2 topLeftDrawSpot, float topLeftDrawLayerDepth,
            Vector2 bottomRightDrawSpot, float bottomRightDrawLayerDepth, float drawScale, bool maintainX, bool maintainY) : this(level, verts, vertCenter, reflectionPoint, topLeftLayerDepth, bottomRightLayerDepth, topLeftDrawSpot, topLeftDrawLayerDepth, bottomRightDrawSpot, bottomRightDrawLayerDepth, drawScale, maintainX, maintainY, false) { }

        public GravityInverterRegion(Level level, Vertices verts, Vector2 vertCenter, Vector2 reflectionPoint, float topLeftLayerDepth, float bottomRightLayerDepth, Vector2 topLeftDrawSpot, float topLeftDrawLayerDepth,
            Vector2 bottomRightDrawSpot, float bottomRightDrawLayerDepth, float drawScale, bool maintainX, bool maintainY, bool flipTopSketchyDrawing) : this(level, verts, vertCenter, reflectionPoint, topLeftLayerDepth, bottomRightLayerDepth, topLeftDrawSpot, topLeftDrawLayerDepth, bottomRightDrawSpot, bottomRightDrawLayerDepth, drawScale, maintainX, maintainY, flipTopSketchyDrawing, -10000) { }

        public GravityInverterRegion(Level level, Vertices verts, Vector2 vertCenter, Vector2 reflectionPoint, float topLeftLayerDepth, float bottomRightLayerDepth, Vector2 topLeftDrawSpot, float topLeftDrawLayerDepth,
            Vector2 bottomRightDrawSpot, float bottomRightDrawLayerDepth, float drawScale, bool maintainX, bool maintainY, bool flipTopSketchyDrawing, float sketchyAngleOverride) : this(level, verts, vertCenter, reflectionPoint, topLeftLayerDepth, bottomRightLayerDepth, topLeftDrawSpot, topLeftDrawLayerDepth, bottomRightDrawSpot, bottomRightDrawLayerDepth, drawScale, maintainX, maintainY, flipTopSketchyDrawing, sketchyAngleOverride, true) { }

        public GravityInverterRegion(Level level, Vertices verts, Vector2 vertCenter, Vector2 reflectionPoint, float topLeftLayerDepth, float bottomRightLayerDepth, Vector2 topLeftDrawSpot, float topLeftDrawLayerDepth,
            Vector2 bottomRightDrawSpot, float bottomRightDrawLayerDepth, float drawScale, bool maintainX, bool maintainY, bool flipTopSketchyDrawing, float sketchyAngleOverride, bool flipBottomSketchyDrawing) : base(level, 0f, verts, vertCenter, true)
        {
            // The target is captured once from GameWorld.player; Update then dereferences its body
            // without a null check, so it must be set before any region is built.
            targetPlayer = GameWorld.player;
            hasDrawn = false;
            ForceSketchyLines = false;

            this.maintainX = maintainX;
            this.maintainY = maintainY;
            // Prompts are shown only when the inversion does not keep the player's x position.
            DrawHelperUI = !maintainX;
            smoothButtonTransparency = 0f;
            ForcedInversionOutputSpot = Vector2.Zero;

            // The effect is created and registered before Reset runs, because Reset writes
            // effect.Factor.
            effect = new BulgEffect(this.level.camera, .25f, 30000000f);
            EffectManager.EffectBank.Add(effect);

            Reset();
            ReflectionPoint = reflectionPoint;
            primaryLayerDepth = topLeftLayerDepth;
            secondaryLayerDepth = bottomRightLayerDepth;
            Vector2 pointA = Vector2.Zero, pointB = Vector2.Zero;
            // dA and dB hold the best distances so far; starting at MaxValue lets the first vertex
            // win.
            float dA = float.MaxValue, dB = float.MaxValue, dist;
            // The vertex closest to (-1000000,-1000000) becomes primaryPoint and the one closest
            // to (1000000,1000000) becomes secondaryPoint. For a square with corners (0,0),
            // (10,0), (0,10), (10,10) they are (0,0) and (10,10). With no vertices, both stay
            // Vector2.Zero.
            Vector2 topLeftRightUpVector = new Vector2(-1000000, -1000000),
                bottomRightLeftDownVector = new Vector2(1000000, 1000000);
            float minX = float.MaxValue, maxX = float.MinValue, minY = float.MaxValue, maxY = float.MinValue;

            Vector2 pt;
            for (int i = 0; i < region.Count; i++)
            {
                pt = region[i];
                if (pt.X < minX)
                {
                    minX = pt.X;
                }
                if (pt.X > maxX)
                {
                    maxX = pt.X;
                }
                if (pt.Y < minY)
                {
                    minY = pt.Y;
                }
                if (pt.Y > maxY)
                {
                    maxY = pt.Y;
                }

                dist = (topLeftRightUpVector - pt).Length();
                if (dist < dA)
                {
                    pointA = pt;
                    dA = dist;
                }

                dist = (bottomRightLeftDownVector - pt).Length();
                if (dist < dB)
                {
                    pointB = pt;
                    dB = dist;
                }
            }

            primaryPoint = pointA;
            secondaryPoint = pointB;

            // HasInverted is static, so building any region outside World3Level1 switches the
            // prompts of every region to the tTransparency fade.
            if (level.levelTitle != LevelTitle.World3Level1)
            {
                HasInverted = true;
            }

            this.topLeftDrawSpot = topLeftDrawSpot;
            this.topLeftDrawLayerDepth = topLeftDrawLayerDepth;
            this.bottomRightDrawSpot = bottomRightDrawSpot;
            this.bottomRightDrawLayerDepth = bottomRightDrawLayerDepth;
            this.drawScale = drawScale;
            this.flipTopSketchyDrawing = flipTopSketchyDrawing;
            this.flipBottomSketchyDrawing = flipBottomSketchyDrawing;
            // -10000 is what the shorter overloads pass to mean no override. The rotation is then
            // the angle of topLeftDrawSpot - bottomRightDrawSpot plus 1.5π, and Draw adds π for
            // the bottom symbol so the two triangles face opposite ways.
            if (sketchyAngleOverride == -10000)
            {
                Vector2 spotDelta = topLeftDrawSpot - bottomRightDrawSpot;
                topLeftDrawRotation = RotationHelper.Vector2ToAngle(spotDelta.X, spotDelta.Y) + MathHelper.Pi + (MathHelper.Pi / 2);
            }
            else
            {
                topLeftDrawRotation = sketchyAngleOverride;
            }
        }

        /// <summary>
        /// Resets the inverter to allow for another full inversion, permitting sound
        /// and reinitializing information
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            // Set far in the future so no fade-in is due before the player enters; the 600000000
            // margin keeps lastInTime + GetSymbolFadeOutTime(), at most 55000000, from overflowing
            // long.
            lastInTime = long.MaxValue - 600000000;
            tTransparency = new tfloat(0f);
            previouslyInField = false;
            soundVolume = 0f;
            // Lets the loop sound start on the first frame it becomes audible.
            nextPlayTime = GameClock.Now;
            effect.Factor = 0f;
            sketchDrawTransparency = 0f;
            Enabled = true;
            // Inversions is static, so resetting one region zeroes the count for all.
            Inversions = 0;
        }

        #endregion

        /// <summary>
        /// Calculates the amount of fade out time called in intervals by the fadeOutIncreasingDuration, to gradually move this field out of the world.
        /// </summary>
        long GetSymbolFadeOutTime()
        {
            // Clamps the shared field in place. For example, entries add 10000000 and then
            // 30000000 each, giving 10000000, 40000000, 70000000; the read after the third entry
            // clamps it to 55000000.
            if (FadeOutIncreasingDuration > 55000000)
            {
                FadeOutIncreasingDuration = 55000000;
            }
            return FadeOutIncreasingDuration;
        }
        #endregion

        #region Inversion Detection and Mechanics

        /// <summary>
        /// Determines if the gravity inverter is on and the world point
        /// passed resides within the region
        /// </summary>
        /// <param name="worldPoint">The point to check</param>
        /// <returns>If the player, by his given position, is in the inverted section</returns>
        public override bool IsInsideRegion(ref Vector2 worldPoint)
        {
            // A disabled region reports no overlap, so Update skips all inversion logic and fades
            // everything out.
            if (!Enabled)
            {
                return false;
            }
            return base.IsInsideRegion(ref worldPoint);
        }

        /// <summary>
        /// Updates the GravityInverter's detection code, including the fade-in ability for the visuals, and affecting the player's offseting vector coming from the ReflectionPoint
        /// </summary>
        public override void Update()
        {
            base.Update();

            // The bulge effect is repositioned every frame, so moving ReflectionPoint moves the
            // effect too.
            effect.SetPosition(ReflectionPoint);

            // Per-frame retention factor for sketchDrawTransparency, divided by the backtrack
            // speed. At speed 1 it is 0.95, so fading in from 0 gives 0.05, then 0.0975, and so on
            // toward 1.
            float smoothTime = 0.95f / TimeBacktracker.GetBacktrackSpeed();

            temp = targetPlayer.body.Position;
            bool showDrawing = false;
            if (IsInsideRegion(ref temp))
            {
                // The gravity vector of the player's plane is negated when the body is inverted,
                // turned into an angle and tested against range; a null range passes every
                // direction.
                if (range == null || range.IsInRange(RotationHelper.Vector2ToAngle((targetPlayer.body.Inverted ? -1 : 1) * level.physicsSimulator.Gravity[(int)targetPlayer.body.gravityPlane].X, (targetPlayer.body.Inverted ? -1 : 1) * level.physicsSimulator.Gravity[(int)targetPlayer.body.gravityPlane].Y)))
                {
                    if (!TimeBacktracker.IsActive())
                    {
                        GameWorld.controller.Rumble(.2f, .2f, 2500000);
                    }
                    showDrawing = true;

                    #region Player Inversion
                    #region Inversion Time
                    // An inversion is requested by the invert action or by a tap within range 3600
                    // of either sketch symbol, and never while the player is dying.
                    if (GameWorld.player.state != PlayerState.Dying && (GameWorld.controller.ContainsAsBool(ActionType.DoorOrInvert) || GameWorld.controller.TouchManager.TapWithinRange(topLeftDrawSpot, 3600f) || GameWorld.controller.TouchManager.TapWithinRange(bottomRightDrawSpot, 3600f)))
                    {
                        #region Invert
                        //If you're backtracking, as well as pushing A at the same time, your player will not invert because of an exploitable issue that copies properties of your inverted player to the translated playback.
                        if (!TimeBacktracker.IsActive() && !targetPlayer.playerPreviouslyInverted && GameClock.Now >= targetPlayer.nextInversionAllowedTime)
                        {
                            // Reached only with no active backtrack, input released since the last
                            // inversion and the player's cooldown expired.
                            Inversions++;
                            effect.Start();
                            level.camera.PlaySpatialSound(false, ReflectionPoint, SoundType.Invert, .25f, 1f);
                            targetPlayer.playerPreviouslyInverted = true;
                            // Pushes lastInTime 40000000 ticks ahead, so after an inversion the
                            // prompts stay hidden for that long plus the fade-out time.
                            lastInTime = GameClock.Now + 40000000;
                            tTransparency.GoTo(0f, 1f, false, TransitionType.Cubic);

                            // The cooldown is stored on the player, so it blocks inverting in
                            // every region, not just this one.
                            targetPlayer.nextInversionAllowedTime = GameClock.Now + 12000000;
                            // Mirrors the body about ReflectionPoint, passing maintainX and
                            // maintainY through.
                            targetPlayer.body.Invert(ReflectionPoint, maintainX, maintainY);
                            HasInverted = true;

                            Vector2 Distance;
                            // Vector2.Zero means no forced spot. When one is set, the player snaps
                            // onto it only if the inverted position lands within 120 units
                            // (squared distance under 14400): 100 units away snaps, 130 does not.
                            if (!ForcedInversionOutputSpot.Equals(Vector2.Zero))
                            {
                                Distance = targetPlayer.body.Position - ForcedInversionOutputSpot;
                                if (Distance.LengthSquared() < 14400)
                                {
                                    targetPlayer.body.Position = ForcedInversionOutputSpot;
                                }
                            }
                            // Chooses the layer depth from the nearer extreme vertex: closer to
                            // secondaryPoint gives secondaryLayerDepth, otherwise (ties included)
                            // primaryLayerDepth. With (0,0) and (10,10) and the player at (8,9),
                            // the squared distances are 145 and 5, so secondaryLayerDepth wins.
                            Vector2 displacementDelta = primaryPoint - targetPlayer.body.Position;
                            float td = displacementDelta.LengthSquared();

                            displacementDelta = secondaryPoint - targetPlayer.body.Position;
                            if (td > displacementDelta.LengthSquared())
                            {
                                targetPlayer.LayerDepth = secondaryLayerDepth;
                            }
                            else
                            {
                                targetPlayer.LayerDepth = primaryLayerDepth;
                            }
                        }
                        #endregion
                    }
                    #endregion
                    else
                    {
                        // Releasing the input while inside re-arms inversion; leaving the region
                        // while still holding keeps the flag set.
                        targetPlayer.playerPreviouslyInverted = false;
                    }
                    #endregion

                    if (!previouslyInField)
                    {
                        previouslyInField = true;
                        lastInTime = GameClock.Now;
                        // The first entry into any region adds 10000000 and later entries add
                        // 30000000, so the prompts wait longer before returning the more often
                        // regions are entered.
                        if (FadeOutIncreasingDuration == 0)
                        {
                            FadeOutIncreasingDuration += 10000000;
                        }
                        else
                        {
                            FadeOutIncreasingDuration += 30000000;
                        }

                    }

                    // Waits for any running fade to finish; then, if the prompts are not fully
                    // shown and the delay since lastInTime has passed, fades them in.
                    if (!tTransparency.IsTransitioning)
                    {
                        if (tTransparency.Value != 1 && GameClock.Now >= lastInTime + GetSymbolFadeOutTime())
                        {
                            tTransparency.GoTo(1f, 1f, false, TransitionType.Cubic);
                        }
                    }

                    // Ramps the loop volume up: from 0 it goes to 0.021, then about 0.043,
                    // accelerating until clamped at 1.
                    soundVolume = MathHelper.Clamp((soundVolume + .02f) * 1.05f, 0f, 1f);
                }
            }

            if (!showDrawing)
            {
                // Starts a fade-out only if the value is not already at or heading to 0, so a
                // running fade is not restarted every frame.
                if (tTransparency.Value != 0 && tTransparency.Target != 0)
                {
                    tTransparency.GoTo(0, 1f, false, TransitionType.Cubic);
                }
                previouslyInField = false;
                // Decays the loop volume; 0.5 becomes 0.455, and any value at or below about 0.021
                // drops straight to 0.
                soundVolume = MathHelper.Clamp(soundVolume * .95f - .02f, 0f, 1f);
            }


            if (showDrawing || ForceSketchyLines)
            {
                sketchDrawTransparency = (sketchDrawTransparency * smoothTime) + (1 - smoothTime);
            }
            else
            {
                sketchDrawTransparency *= smoothTime;
            }

            // Runs after this frame's volume change so the new soundVolume is used.
            PlaySounds();

            // Prompts brighten when the player's layer depth equals either of this region's depths
            // or HasInverted is set, and dim otherwise; the dimming step reaches 0 from 0.01 or
            // below.
            if (GameWorld.player.LayerDepth == primaryLayerDepth || GameWorld.player.LayerDepth == secondaryLayerDepth || HasInverted)
                smoothButtonTransparency = MathHelper.Clamp((smoothButtonTransparency + .01f) * 1.03f, 0f, 1f);
            else
                smoothButtonTransparency = MathHelper.Clamp((smoothButtonTransparency - .01f) * .98f, 0f, 1f);
            // Advanced last, after any GoTo issued this frame.
            tTransparency.Update();
        }

        /// <summary>
        /// Plays sound as is necessary 
        /// </summary>
        private void PlaySounds()
        {
            // A new copy starts at 95% of the previous clip's Duration.Ticks, so copies overlap
            // slightly: for a 20000000-tick clip the next one is due 19000000 ticks later. If
            // nothing is returned, nextPlayTime stays put and the next frame tries again.
            if (GameClock.Now >= nextPlayTime && soundVolume > .01f)
            {
                AudioManager.SoundInformation? soundInfo = level.camera.PlaySpatialSound(true, Center, SoundType.InversionLoop, .5f * soundVolume, 0f);
                if (soundInfo.HasValue)
                {
                    nextPlayTime = (long)(soundInfo.Value.SoundEffect.Duration.Ticks * .95f) + GameClock.Now;
                    soundPlaying = soundInfo.Value.SoundEffectInstance;
                }
            }

            // Only the newest instance is tracked; its volume combines soundVolume with the
            // camera's relative volume at Center, and its pan follows Center.
            if (soundPlaying != null && !soundPlaying.IsDisposed)
            {
                temp = Center;
                soundPlaying.Volume = .5f * soundVolume * level.camera.GetRelativeVolume(ref temp);
                soundPlaying.Pan = level.camera.GetHorizontalPan(ref temp);
            }
        }
        #endregion

        #region Drawing

        /// <summary>
        /// Draws the Gravity Inverter Region's sketchy symbols and region
        /// while applying transparency to it
        /// </summary>
        public override void Draw()
        {
            // Fetches the triangle texture once, on the first draw, before it is used below.
            if (!hasDrawn)
            {
                TextureStatic.Get(ImageType.SketchyTriangle);
                hasDrawn = true;
            }

            base.Draw();

            // Pulses between 0 and 1 as (cos(Now / 3000000) + 1) / 2; at Now = 0 it is 1.
            float sketchTransparency = (float)(Math.Cos(GameClock.Now / 3000000f) + 1) * .5f;

            // Before any inversion the pulse is scaled by smoothButtonTransparency; afterwards it
            // is scaled by tTransparency, which is 0 right after an inversion.
            if (!HasInverted)
            {
                sketchTransparency *= smoothButtonTransparency;

            }
            else
            {
                sketchTransparency *= tTransparency.Value;
            }

            if (sketchDrawTransparency > .001f)
            {
                // The animation frame advances once per 1000000 ticks of GameClock.BacktrackNow
                // and wraps by the texture's frame count.
                int frame = (int)(GameClock.BacktrackNow / 1000000f) % TextureStatic.GetFrames(ImageType.SketchyTriangle);

                Drawer.Draw(TextureStatic.Get(ImageType.SketchyTriangle, frame),
                    topLeftDrawSpot,
                    TextureStatic.GetClipRectangle(ImageType.SketchyTriangle, frame),
                    Color.White * sketchDrawTransparency,
                    topLeftDrawRotation,
                    flipTopSketchyDrawing ? TextureStatic.GetOriginFlipped(ImageType.SketchyTriangle, frame) : TextureStatic.GetOrigin(ImageType.SketchyTriangle, frame),
                    drawScale,
                    flipTopSketchyDrawing ? SpriteEffects.FlipHorizontally : SpriteEffects.None,
                    topLeftDrawLayerDepth);
                // The bottom triangle uses the same frame and alpha, rotated by an extra π, with
                // its own flip flag and layer depth.
                Drawer.Draw(TextureStatic.Get(ImageType.SketchyTriangle, frame),
                    bottomRightDrawSpot,
                    TextureStatic.GetClipRectangle(ImageType.SketchyTriangle, frame),
                    Color.White * sketchDrawTransparency,
                    topLeftDrawRotation + MathHelper.Pi,
                    flipBottomSketchyDrawing ? TextureStatic.GetOriginFlipped(ImageType.SketchyTriangle, frame) : TextureStatic.GetOrigin(ImageType.SketchyTriangle, frame),
                    drawScale,
                    flipBottomSketchyDrawing ? SpriteEffects.FlipHorizontally : SpriteEffects.None,
                    bottomRightDrawLayerDepth);
            }

            // Prompts draw only when DrawHelperUI is set and the pulse is nonzero; the 0.00001
            // added to each layer depth sets them just off their symbol's depth.
            if (sketchTransparency != 0 && DrawHelperUI)
            {
                PCIntegrator.DrawAOrW(topLeftDrawSpot, sketchTransparency, topLeftDrawRotation, 1f, topLeftDrawLayerDepth + 0.00001f);
                PCIntegrator.DrawAOrW(bottomRightDrawSpot, sketchTransparency, topLeftDrawRotation + MathHelper.Pi, 1f, bottomRightDrawLayerDepth + 0.00001f);
            }
        }
        #endregion
    }
}
