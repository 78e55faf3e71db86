/*
 * A rolling hazard block that kills its target player on contact, growls louder as that player
 * comes near, and draws a sketchy ball with blinking top and bottom loops or random idle frames.
 * Update runs the kill check, blink timers and idle-frame switches only while the ball is in
 * camera range and sets the growl volume on every call. Draw stacks the smash particles, the
 * shadow, the sketchy ball frame, the top and bottom layers, the optional overlay painter, the
 * light overlay and the motion-blur ghosts. Among instances with UseOverlayPainter set, a new
 * blink starts only while the shared static index is -1, and Reset clears that index for all of
 * them.
 */
using System.Linq;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using TheBridge.Audio;
using TheBridge.Audio.Enums;
using TheBridge.Clock;
using TheBridge.GameElements;
using TheBridge.LevelObjects.Gravity;
using TheBridge.LevelObjects.Mechanics;
using TheBridge.LevelObjects.Mechanics.Enums;
using TheBridge.LevelObjects.PhysicalObjects;
using TheBridge.LevelObjects.Platforms.Standard;
using TheBridge.Levels;
using TheBridge.Levels.Enums;
using TheBridge.Mathematics;
using TheBridge.Rendering;
using TheBridge.Screens;

namespace TheBridge.LevelObjects.Platforms.Death
{
    internal class DeathBall : Block
    {
        private const SoundType FallSound = SoundType.WallStop;
        /// <summary>
        /// Interval in GameClock units: the idle frames switch once per interval, the sketchy ball
        /// frame advances once per interval, and both blinking animations are given it as their
        /// speed.
        /// </summary>
        private const long AnimationSpeed = 1000000;

        private readonly Animation bottomBlinking;
        /// <summary>
        /// When true, the ball kills and growls whatever the player's inversion is; when false,
        /// only a player whose body inversion equals the ball's is affected.
        /// </summary>
        private readonly bool invertedMatch;

        /// <summary>
        /// Scales the body sizes and every draw; ContainsPoint uses it cubed.
        /// </summary>
        public readonly float scale;
        private readonly Animation topBlinking;

        /// <summary>
        /// Current frames 0 to 4 of the idle top and bottom images, used while the matching blink
        /// is not active.
        /// </summary>
        private int topIdleFrame;
        private int bottomIdleFrame;
        private long nextIdleFrameSwitchTime;

        public bool DrawShadows;
        public bool IgnoreBacktrackBlinking;
        public bool IsInGrass;
        public bool NeverKillPlayer;
        /// <summary>
        /// Multiplied into every draw; Reset sets it to 1, and motion-blur ghosts are drawn only
        /// when it is exactly 1.
        /// </summary>
        public float Transparency;
        public bool UseBlueOverlay;
        /// <summary>
        /// Last growl instance handed back by the audio manager; Update keeps setting its volume
        /// and pan, and Reset mutes it.
        /// </summary>
        private SoundEffectInstance growlingSound;
        private long nextBottomBlink;
        private long nextGrowlSoundPlayTime;
        private long nextTopBlink;
        private float overlayAngle;
        public Player targetPlayer;

        /// <summary>
        /// Shared by every instance: -1 means no overlay-painter blink is running, otherwise it
        /// holds DynamicBodyIndex for a top blink or DynamicBodyIndex + 100 for a bottom blink.
        /// </summary>
        private static int currentOverlayBlinkingIndex = -1;

        /// <summary>
        /// Shorter constructors fill in inverted = false, invertedMatch = false and scale = 1.
        /// </summary>
        public DeathBall(Level level, float layerDepth, Vector2 position, float rotation, GravityPlane gravityPlane)
            : this(level, layerDepth, position, rotation, gravityPlane, false)
        {
        }

        public DeathBall(Level level, float layerDepth, Vector2 position, float rotation, GravityPlane gravityPlane,
                         bool inverted) : this(level, layerDepth, position, rotation, gravityPlane, inverted, false)
        {
        }

        public DeathBall(Level level, float layerDepth, Vector2 position, float rotation, GravityPlane gravityPlane,
                         bool inverted, bool invertedMatch)
            : this(level, layerDepth, position, rotation, gravityPlane, inverted, invertedMatch, 1f)
        {
        }

        public DeathBall(Level level, float layerDepth, Vector2 position, float rotation, GravityPlane gravityPlane,
                         bool inverted, bool invertedMatch, float scale)
            : base(
                   level, layerDepth, position, rotation, ImageType.DeathBallOverlay, ImageType.DeathBallOverlay,
                   gravityPlane, new MovementSoundData(SoundType.BallRoll, SoundType.WallStop, 500, 80, 500),
                   49.300003f * scale, 49.300003f * scale, 98.600006f * scale, scale,
                   (level.levelTitle == LevelTitle.World1Level1 ? Vector2.Zero : 0.3f * PerspectiveFinder.GetOffsetVector()), 60f, new Color(170, 170, 170), layerDepth, true, scale)
        {
            // The target is read from GameWorld.player once, here; it must be reassigned to track
            // any other player.
            targetPlayer = GameWorld.player;

            this.scale = scale;
            shadowDrawOffset = new Vector2(-7, -7);
            NeverKillPlayer = false;
            UseBlueOverlay = false;

            nextGrowlSoundPlayTime = 0;

            SkipShadowIfDynamic = true;

            this.invertedMatch = invertedMatch;

            // The inverted flag picks the inverted loop images; Draw later chooses the motion-blur
            // images from body.Inverted instead.
            topBlinking = new Animation(
                position, rotation, AnimationSpeed, (inverted ? ImageType.DeathBallSketchyLoopTopInverted : ImageType.DeathBallSketchyLoopTop), 7, 0);
            bottomBlinking = new Animation(
                position, rotation, AnimationSpeed, (inverted ? ImageType.DeathBallSketchyLoopBottomInverted : ImageType.DeathBallSketchyLoopBottom), 7, 0);

            nextTopBlink = GetNextBlink();
            nextBottomBlink = GetNextBlink();

            topBlinking.Start();
            bottomBlinking.Start();

            body.Inverted = inverted;

            IgnoreBacktrackBlinking = false;
            DrawShadows = true;

            // Called last because Reset uses both animations and the body, which exist only after
            // the lines above.
            Reset();
        }

        public override void Reset()
        {
            base.Reset();

            // Clearing the static slot here frees it for every instance, not just this one.
            currentOverlayBlinkingIndex = -1;

            // Each animation is rewound and restarted with its cycles cleared; Update then
            // triggers a blink by incrementing Cycles.
            topBlinking.ResetCycles();
            topBlinking.CurrentIndex = 0;
            topBlinking.Start();

            bottomBlinking.ResetCycles();
            bottomBlinking.CurrentIndex = 0;
            bottomBlinking.Start();

            nextTopBlink = GetNextBlink();
            nextBottomBlink = GetNextBlink();

            IsInGrass = false;

            nextGrowlSoundPlayTime = 0;

            Transparency = 1f;

            topIdleFrame = 0;
            bottomIdleFrame = 0;
            // Starting at 0 makes the first in-range Update switch idle frames at once; each
            // Update then moves the switch time forward by a single step, so the frames change on
            // every Update until the time reaches the clock.
            nextIdleFrameSwitchTime = 0;

            // The instance is only muted, not stopped; the volume code in Update raises it again
            // when the conditions hold.
            if (growlingSound != null && !growlingSound.IsDisposed)
                growlingSound.Volume = 0f;
            
            // The friction is set on every fixture at each reset.
            for (int i = 0; i < body.FixtureList.Count; i++)
                body.FixtureList[i].Friction = 1000.2f;

            CalculateShadowAngle();
        }

        public void CalculateShadowAngle()
        {
            // The overlay angle comes from the shadow's light direction plus a quarter turn plus
            // 0.61 radians, and Draw uses it instead of the body rotation, so the overlay does not
            // turn as the ball rolls; call this again after the light direction changes.
            float specifiedAngle = RotationHelper.Vector2ToAngle(shadow.LightDirection.X, shadow.LightDirection.Y) +
                                   MathHelper.PiOver2;
            overlayAngle = specifiedAngle + .61f;
        }

        private long GetNextBlink()
        {
            // The next blink falls at a random point up to 70,000,000 clock units after now.
            return (level.random.Next(70000000) + GameClock.Now);
        }

        public override void Update()
        {
            base.Update();

            // The kill check and the animation work run only on screen; the growl code below runs
            // either way.
            if (level.camera.IsInRange(body.Position))
            {
                if (!TimeBacktracker.IsActive())
                {
                    // No kill while the player is dying, being drawn, entering a doorway, in an
                    // unknown or waiting state, while the smoothing is unfinished, or when
                    // NeverKillPlayer is set.
                    if (targetPlayer != null && targetPlayer.state != PlayerState.Dying &&
                        targetPlayer.state != PlayerState.BeingDrawn && targetPlayer.state != PlayerState.EnteringDoorway && 
                        targetPlayer.state != PlayerState.Unknown && 
                        targetPlayer.state != PlayerState.WaitingToBeDrawn && GaussianSmoothing.IsDone() &&
                        body != null && targetPlayer.body != null && !NeverKillPlayer)
                    {
                        if (invertedMatch || body.Inverted == targetPlayer.body.Inverted)
                        {
                            if (CollidesWithPlayer())
                            {
                                level.camera.PlaySpatialSound(false, body.Position, SoundType.Erase, 1f, 0f);

                                // The level-over screen reads this scenario to show a death-ball
                                // reset.
                                LevelOverScreen.Scenerio = LevelResetScenerio.DeathBallKill;
                                targetPlayer.DiedFacingRight = targetPlayer.FacingRight;
                                // XOR with the side test: for example, a player facing right with
                                // the ball on the right gets false.
                                targetPlayer.DeadFromRight = targetPlayer.FacingRight ^
                                                             RotationHelper.IsOnRight(
                                                                 body.Position, targetPlayer.body.Position,
                                                                 targetPlayer.AverageVector);
                                targetPlayer.Kill(true);
                                GameWorld.controller.Rumble(true);
                                
                            }
                        }
                    }
                }

                // When a blink is due and the overlay painter's slot is held by another blink,
                // this blink is skipped but a new time is still drawn; a blink that owns the slot
                // frees it once its animation stops.
                if (nextTopBlink <= GameClock.Now)
                {
                    if (!UseOverlayPainter || currentOverlayBlinkingIndex == -1)
                    {
                        if (UseOverlayPainter) currentOverlayBlinkingIndex = DynamicBodyIndex;
                        topBlinking.Cycles++;
                    }
                    nextTopBlink = GetNextBlink();
                }
                else if (UseOverlayPainter && currentOverlayBlinkingIndex == DynamicBodyIndex &&
                         !topBlinking.IsActive())
                    currentOverlayBlinkingIndex = -1;

                if (nextBottomBlink <= GameClock.Now)
                {
                    if (!UseOverlayPainter || currentOverlayBlinkingIndex == -1)
                    {
                        // The +100 lets a bottom blink hold the slot apart from a top blink of the
                        // same instance.
                        if (UseOverlayPainter) currentOverlayBlinkingIndex = DynamicBodyIndex + 100;
                        bottomBlinking.Cycles++;
                    }
                    nextBottomBlink = GetNextBlink();
                }
                else if (UseOverlayPainter && currentOverlayBlinkingIndex == DynamicBodyIndex + 100 &&
                         !bottomBlinking.IsActive())
                    currentOverlayBlinkingIndex = -1;


                if (nextIdleFrameSwitchTime <= GameClock.Now)
                {
                    // The step is divided by the backtrack speed, so a faster backtrack switches
                    // idle frames more often.
                    nextIdleFrameSwitchTime += (long) (AnimationSpeed/TimeBacktracker.GetBacktrackSpeed());

                    int tempTopIdle = topIdleFrame;

                    // Random.Next(5) gives 0 to 4; the loop repeats until the frame differs from
                    // the last one, so every switch shows a new frame.
                    while (tempTopIdle == topIdleFrame)
                        topIdleFrame = level.random.Next(5);

                    int tempBottomIdle = bottomIdleFrame;
                    while (tempBottomIdle == bottomIdleFrame)
                        bottomIdleFrame = level.random.Next(5);
                }

                // The animations follow the body each frame; the idle images are also drawn at
                // these positions and rotations.
                bottomBlinking.Position = topBlinking.Position = body.Position + drawOffset;
                bottomBlinking.Rotation = topBlinking.Rotation = body.Rotation;

                topBlinking.Update(IgnoreBacktrackBlinking);
                bottomBlinking.Update(IgnoreBacktrackBlinking);
            }

            #region Volume adjust growling sound

            // Starts at 0 so the existing growl fades to silence whenever a condition below fails.
            float growlVolume = 0f;

            if (!TimeBacktracker.IsActive())
                if (targetPlayer.state != PlayerState.Dying && !NeverKillPlayer)
                    if (invertedMatch || body.Inverted == targetPlayer.body.Inverted)
                    {
                        float distSquared = (body.Position - targetPlayer.body.Position).LengthSquared();

                        // Linear falloff on squared distance: 0 gives 0.85, 12000 gives 0.425, and
                        // 24000 or more (about 155 units) gives 0.
                        growlVolume = MathHelper.Clamp((24000f - distSquared) / 24000f, 0f, 1f) * 0.85f;

                        // A new growl is played only when the last one is near its end: at 95% of
                        // its duration, so the clips overlap slightly. If nothing plays, it tries
                        // again after 10,000,000 clock units.
                        if (growlVolume > 0f && GameClock.Now >= nextGrowlSoundPlayTime)
                        {
                            Vector2 position = body.Position;
                            AudioManager.SoundInformation? data = null;

                            // A ball out of earshot of the camera gets volume 0 and plays nothing.
                            float volume = growlVolume * level.camera.GetRelativeVolume(ref position);

                            if (volume > 0f)
                                data = GameWorld.audioManager.PlaySound(true, SoundType.MenaceGrowl, volume, 0.0f,
                                                                        level.camera.GetHorizontalPan(ref position));

                            if (data.HasValue)
                            {
                                nextGrowlSoundPlayTime = GameClock.Now +
                                                         (long)(data.Value.SoundEffect.Duration.Ticks*.95f);
                                growlingSound = data.Value.SoundEffectInstance;
                            }
                            else
                            {
                                nextGrowlSoundPlayTime = GameClock.Now + 10000000L;
                            }
                        }
                    }

            // Re-applied on every Update, so the playing growl follows both distance and camera
            // position.
            if (growlingSound != null && !growlingSound.IsDisposed)
            {
                Vector2 position = body.Position;
                growlingSound.Volume = growlVolume * level.camera.GetRelativeVolume(ref position);
                growlingSound.Pan = level.camera.GetHorizontalPan(ref position);
            }

            #endregion

            // The rolling sound switches while IsInGrass is set.
            soundData.MovingSound = IsInGrass ? SoundType.BallRollGrass : SoundType.BallRoll;
        }


        /// <summary>
        /// A hit is either ball and player centres closer than 70 (70² = 4900) or any of four probe
        /// points inside the ball: 50 units either way along the player's AverageVector and 17
        /// units either way across it.
        /// </summary>
        private bool CollidesWithPlayer()
        {
            Vector2 playerCenter = targetPlayer.body.Position + targetPlayer.GetDrawOffset();

            // inner circle:
            if ((body.Position + drawOffset - playerCenter).LengthSquared() < 4900)
                return true;

            // upper point
            Vector2 criticalPoint = targetPlayer.AverageVector;
            criticalPoint.Normalize();

            criticalPoint *= 50;

            if (ContainsPoint(playerCenter + criticalPoint))
                return true;

            criticalPoint *= -1;

            if (ContainsPoint(playerCenter + criticalPoint))
                return true;

            // The perpendicular is taken from the negated vector of length 50, then scaled back
            // down to 17.
            criticalPoint = RotationHelper.GetOrthogonal(ref criticalPoint);
            criticalPoint.Normalize();

            criticalPoint *= 17;

            if (ContainsPoint(playerCenter + criticalPoint))
                return true;

            criticalPoint *= -1;

            if (ContainsPoint(playerCenter + criticalPoint))
                return true;

            return false;
        }

        private bool ContainsPoint(Vector2 point)
        {
            // The squared radius is 3600 × scale³: scale 1 gives radius 60, and scale 2 gives
            // 28800, about 170.
            return (body.Position + drawOffset - point).LengthSquared() <= 3600*scale*scale*scale;
        }

        public override void Draw()
        {
            // Off-screen or disabled balls draw nothing, not even their particles.
            if (!level.camera.IsInRange(body.Position)) return;
            if (body == null || !body.Enabled) return;
            for (int i = 0; i < smashParticles.Length; i++)
                smashParticles[i].Draw(Transparency, body.Position + drawOffset, ref smashParticleColor, ref smashParticleOffsets, true);

            if (DrawShadows)
                shadow.Draw(shadowDrawOffset);

            // draw normal intact:
            int deathBallShadowIndex = ((int) (GameClock.BacktrackNow/(float)AnimationSpeed))%6;

            // The frame index is BacktrackNow divided by AnimationSpeed, mod 6, so the six sketchy
            // frames cycle on the backtrack clock.
            Drawer.Draw(
                TextureStatic.Get(ImageType.DeathBallSketchyAnimation, deathBallShadowIndex),
                body.Position + drawOffset,
                TextureStatic.GetClipRectangle(ImageType.DeathBallSketchyAnimation, deathBallShadowIndex), Color.White * Transparency,
                body.Rotation,
                TextureStatic.GetOrigin(ImageType.DeathBallSketchyAnimation, deathBallShadowIndex), 0.5f*scale, SpriteEffects.None,
                LayerDepth + 0.00013f);

            // An inverted ball always draws the blinking loop; otherwise the random idle frame is
            // shown between blinks.
            if (topBlinking.IsActive() || body.Inverted)
                topBlinking.Draw(Transparency, 0.5f * scale, LayerDepth + 0.00011f);
            else
                Drawer.Draw(
                    TextureStatic.Get(ImageType.DeathBallIdleTop, topIdleFrame),
                    topBlinking.Position,
                    TextureStatic.GetClipRectangle(ImageType.DeathBallIdleTop, topIdleFrame), Color.White * Transparency,
                    topBlinking.Rotation,
                    TextureStatic.GetOrigin(ImageType.DeathBallIdleTop, topIdleFrame), 0.5f*scale, SpriteEffects.None,
                    LayerDepth + 0.00011f);

            if (bottomBlinking.IsActive() || body.Inverted)
                bottomBlinking.Draw(Transparency, 0.5f * scale, LayerDepth + 0.00012f);
            else
                Drawer.Draw(
                    TextureStatic.Get(ImageType.DeathBallIdleBottom, bottomIdleFrame),
                    bottomBlinking.Position,
                    TextureStatic.GetClipRectangle(ImageType.DeathBallIdleBottom, bottomIdleFrame), Color.White * Transparency,
                    bottomBlinking.Rotation,
                    TextureStatic.GetOrigin(ImageType.DeathBallIdleBottom, bottomIdleFrame), 0.5f*scale, SpriteEffects.None,
                    LayerDepth + 0.00012f);


            // The overlay painter draws both animations again, one depth step above the layers
            // drawn before.
            if (UseOverlayPainter)
            {
                topBlinking.Draw(scale, LayerDepth + 0.00013f, this, Transparency);

                bottomBlinking.Draw(scale, LayerDepth + 0.00014f, this, Transparency);
            }
            

            // An inverted ball's overlay is at half opacity. With the painter and a gravity plane
            // controller, the opacity becomes the effect factor, and the rest is drawn as a plain
            // overlay: a factor of 0.3 gives 0.3 on the chosen overlay and 0.7 on the plain one.
            float dbOpacity = (body.Inverted ? 0.5f : 1.0f) * Transparency;
            float dbDimness = 0f;

            if (UseOverlayPainter && GravityPlaneController.Instance != null)
            {
                dbOpacity = GravityPlaneController.Instance.effect.Factor;
                dbDimness = 1f - dbOpacity;
            }

            Drawer.Draw(TextureStatic.Get(UseBlueOverlay ? ImageType.Target : ImageType.DeathBallOverlay), body.Position + drawOffset,
                        TextureStatic.GetClipRectangle(UseBlueOverlay ? ImageType.Target : ImageType.DeathBallOverlay, 0), Color.White * dbOpacity * Transparency, overlayAngle,
                        TextureStatic.GetOrigin(UseBlueOverlay ? ImageType.Target : ImageType.DeathBallOverlay, 0), .5f*scale, SpriteEffects.None,
                        LayerDepth + 0.0002f);
            
            // This second plain overlay is drawn only when the painter set a dimness above 0.
            if (dbDimness > 0f)
            {
                Drawer.Draw(TextureStatic.Get(ImageType.DeathBallOverlay), body.Position + drawOffset,
                                    TextureStatic.GetClipRectangle(ImageType.DeathBallOverlay, 0), Color.White * dbDimness * Transparency, overlayAngle,
                                    TextureStatic.GetOrigin(ImageType.DeathBallOverlay, 0), .5f * scale, SpriteEffects.None,
                                    LayerDepth + 0.0002001f);
            }

            // Ghost opacity starts at Transparency / 2ⁿ and doubles per state: with 3 states that
            // is 1/8, 1/4 and 1/2. The depth starts at -1e-5 × (n + 1) and rises by 1e-6 between
            // the two loop images and by 1e-5 per state.
            if (motionBlurStates.Count > 0 && Transparency == 1f)
            {
                var opacity = Transparency/(float) System.Math.Pow(2, motionBlurStates.Count);
                var currentDepth = -1e-5f*(motionBlurStates.Count + 1);

                var top = body.Inverted ? ImageType.DeathBallSketchyLoopTopInverted : ImageType.DeathBallSketchyLoopTop;
                var bottom = body.Inverted ? ImageType.DeathBallSketchyLoopBottomInverted : ImageType.DeathBallSketchyLoopBottom;

                for (int i = 0; i < motionBlurStates.Count; i++)
                {
                    var state = motionBlurStates.ElementAt(i);
                    // Each ghost uses the lower of its saved depth and the current depth, then the
                    // offset.
                    float layerDepth = System.Math.Min(state.LayerDepth, LayerDepth);

                    Drawer.Draw(
                        TextureStatic.Get(top),
                        state.Position + drawOffset,
                        TextureStatic.GetClipRectangle(top, 0),
                        Color.White * opacity,
                        state.Rotation, TextureStatic.GetOrigin(top, 0), (0.5f * scale),
                        SpriteEffects.None, layerDepth + currentDepth);

                    currentDepth += .000001f;

                    Drawer.Draw(
                        TextureStatic.Get(bottom),
                        state.Position + drawOffset,
                        TextureStatic.GetClipRectangle(bottom, 0),
                        Color.White * opacity,
                        state.Rotation, TextureStatic.GetOrigin(bottom, 0), (0.5f * scale),
                        SpriteEffects.None, layerDepth + currentDepth);

                    // The ghost overlay is halved when the saved state was inverted, and it sits
                    // 5e-7 above that ghost's bottom image.
                    Drawer.Draw(
                        TextureStatic.Get(ImageType.DeathBallOverlay),
                        state.Position + drawOffset,
                        TextureStatic.GetClipRectangle(ImageType.DeathBallOverlay, 0),
                        (state.Inverted ? Color.White * 0.5f : Color.White) * opacity,
                        overlayAngle,
                        TextureStatic.GetOrigin(ImageType.DeathBallOverlay, 0),
                        (0.5f * scale),
                        SpriteEffects.None,
                        layerDepth + currentDepth + 5e-7f);

                    opacity *= 2;
                    currentDepth += 1e-5f;
                }
            }
        }
    }
}
