/*
 * Runs the hub world's finale: it builds the finale's terrain and scenery once, then steps a
 * frame-by-frame sequence and draws it. Each Update call goes one of two ways. Before the ending,
 * NonEndedUpdate drives the bridge text, the screen distortion near the trigger point, the falling
 * debris, the explosion, the player's fall under the tree, the apple frames and the limits on
 * gravity rotation. After the ending, EndedUpdate fades the title card and then resets the hub.
 * Most state is either a flag or a timestamp that holds long.MaxValue while unscheduled, and Reset
 * puts all of it back. Draw reads the same flags, so the draw order follows the update state.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TheBridge.Audio;
using TheBridge.Audio.Enums;
using TheBridge.Backgrounds;
using TheBridge.Cameras;
using TheBridge.Clock;
using TheBridge.Effects;
using TheBridge.GameElements;
using TheBridge.Input.Enums;
using TheBridge.Levels.Enums;
using TheBridge.LevelObjects;
using TheBridge.LevelObjects.Mechanics;
using TheBridge.LevelObjects.Mechanics.Enums;
using TheBridge.LevelObjects.PhysicalObjects;
using TheBridge.LevelObjects.Platforms.Standard;
using TheBridge.LevelObjects.SceneryObjects;
using TheBridge.Mathematics;
using TheBridge.Mathematics.AreaRegions;
using TheBridge.Particles;
using TheBridge.Rendering;
using TheBridge.Screens;

namespace TheBridge.Levels.Hub
{
    /// <summary>
    /// Bound to one HubWorld for its whole life. Everything it builds is offset by GlobalOffset
    /// into the far-right part of that world.
    /// </summary>
    internal class Finale
    {
        /// <summary>
        /// Added to HubWorld.AppleFallPosition together with a per-frame apple offset. With
        /// GlobalOffset it is (64450, 3001).
        /// </summary>
        private readonly Vector2 appleFallOffset;
        /// <summary>
        /// Registered once in EffectManager.EffectBank by the constructor. Reset only resets its
        /// factor, and Expload marks it activated.
        /// </summary>
        private readonly ColorFadeEffect colorEffect;
        /// <summary>
        /// Also registered in the effect bank. Its factor is recomputed on every pre-end update
        /// from the player's distance to the trigger.
        /// </summary>
        private readonly DistortionEffect distortionEffect;
        /// <summary>
        /// Holds 50 slots, of which CreatedDust places 20. It is updated and drawn only after the
        /// explosion.
        /// </summary>
        private readonly ParticleContainer dust;
        /// <summary>
        /// Shared by the animated EndCharacters sprite (dark-world mode) and endOfBridgeHypercube
        /// (normal mode), so the two appear at the same spot.
        /// </summary>
        private readonly Vector2 endCharactersDrawSpot;
        /// <summary>
        /// The 36 grid platforms from AddStaticPlatforms. Expload makes the player ignore them so
        /// the player falls through the bridge end, and Reset restores those collisions.
        /// </summary>
        private readonly List<Platform> endOfBridgeToIgnoreCollisionWith;
        /// <summary>
        /// Twenty tiles: ten background tiles and ten overlay tiles from AddAdditionalLevelObjects.
        /// Expload hides them and Reset shows them again.
        /// </summary>
        private readonly List<SingleImageScenery> endOfTheBridePieces;
        /// <summary>
        /// Kept out of hubWorld.LevelObjects so this class positions and draws them itself. Index i
        /// here matches FloatingStuffXOffsets[i].
        /// </summary>
        private readonly List<SingleImageScenery> floatingStuff;
        private readonly HubWorld hubWorld;

        /// <summary>
        /// Updated and drawn only before the ending. Reset resets it.
        /// </summary>
        private readonly StarBackground starBackground;
        /// <summary>
        /// Offset of the second title image from screen centre. It is multiplied by scale.Value, so
        /// the image stays in place relative to the first one as the title grows.
        /// </summary>
        private readonly Vector2 theBridge2Position;
        /// <summary>
        /// A DarkLevelsUnlocker that is not in LevelObjects. It is updated and drawn here only when
        /// dark worlds are off.
        /// </summary>
        private DarkLevelsUnlocker endOfBridgeHypercube;

        /// <summary>
        /// long.MaxValue means no apple step is pending. Once DTNow reaches it, appleFallFrame
        /// advances and the time moves forward by 600000 ticks.
        /// </summary>
        public long appleDropTime;
        /// <summary>
        /// Drives the apple sequence. Frame 1 plays the snap sound, 5 stops snoring, 9 ends the
        /// normal game, 22 releases the physical apple, and frames up to 22 are drawn as sprites.
        /// </summary>
        private int appleFallFrame;
        public AppleTree appleTree;
        /// <summary>
        /// Multiplies the camera scale while the player has not woken up. It ramps from 1 to 1.15
        /// once the color fade time has passed.
        /// </summary>
        private tfloat cinematicScaleOverride;
        /// <summary>
        /// Set 70000000 ticks after the player first sinks near targetUnderTree. Reaching it starts
        /// the color effect and enables gravity control.
        /// </summary>
        private long colorFadeTime;
        /// <summary>
        /// Set to 1 by Expload. Each update multiplies it by 0.95 and subtracts a tiny amount,
        /// clamped at 0.
        /// </summary>
        private float whiteFlashTransparency;
        /// <summary>
        /// Animated from high above the bridge to just right of the player. When it stops moving,
        /// Expload runs.
        /// </summary>
        private tVector2 crashDebrisPosition;
        /// <summary>
        /// Time at which EndedUpdate hands control back by resetting the hub. It is long.MaxValue
        /// until End sets it.
        /// </summary>
        private long disposeTime;
        private bool hasClearedBacktrackStates;
        /// <summary>
        /// Compared against GameClock.Now, not DTNow. Once reached, the player fades back in and
        /// the fall logic runs.
        /// </summary>
        private long explosionOverTime;
        /// <summary>
        /// When DTNow passes this, EndedUpdate starts the title fade-outs.
        /// </summary>
        private long fadeOutTime;
        /// <summary>
        /// The three fake tree pieces are not in LevelObjects. Draw shows them only after waking,
        /// when hubWorld.enableFakeTree is set and the camera is far enough left.
        /// </summary>
        private SingleImageScenery fakeTreeBottom;
        private SingleImageScenery fakeTreeCover;
        private SingleImageScenery fakeTreeTop;
        /// <summary>
        /// Selects the branch taken by Update and Draw. End sets it and Reset clears it.
        /// </summary>
        public bool hasEnded;

        /// <summary>
        /// Set by Expload. It gates the dust, the white flash, the sky gradient and the fall logic.
        /// </summary>
        public bool hasExploaded;
        /// <summary>
        /// Ensures the music loader thread is started only once per run.
        /// </summary>
        private bool hasPlayedMusic;
        /// <summary>
        /// Set once the player has been lowered past Y 3440. From then on the waking animation
        /// replaces the Falling state.
        /// </summary>
        private bool hasReachedTreeBottom;
        /// <summary>
        /// Set once, when the player crosses playerTrigger. It starts the debris, turns the
        /// distortion off and disables backtracking.
        /// </summary>
        private bool hasStartedCrashing;
        /// <summary>
        /// Limits vertical flips after waking to one per 10000000 ticks of GameClock.Now.
        /// </summary>
        private long lastVerticalFlipTime;
        private long nextTreeRustleNoise;
        /// <summary>
        /// Next DTNow at which wakingFrame counts down. Each step is 1000000 ticks apart.
        /// </summary>
        private long nextWakeFrameChange;
        /// <summary>
        /// World point whose X starts the crash. The player must also be within 400 units of its Y.
        /// </summary>
        private Vector2 playerTrigger;
        /// <summary>
        /// The camera scale and a camera-Y term, captured on every update until the player wakes
        /// up. Draw uses them so the sky gradient does not jump when its formula switches.
        /// </summary>
        private float previousScaledCameraScale;
        private float previousScaledCameraYDiff;
        /// <summary>
        /// Controller rumble strength. Expload sets it to 1 and it falls to 0.
        /// </summary>
        private tfloat rumble;
        /// <summary>
        /// Scale of the title images after the ending. It starts at 0.8 and End animates it to 1.1.
        /// </summary>
        private tfloat scale;
        /// <summary>
        /// Point the falling player is drawn toward. Its Y (3260) is also the rest height of the
        /// spring force applied in NonEndedUpdate.
        /// </summary>
        private Vector2 targetUnderTree;
        /// <summary>
        /// transparency fades the first title image and drives the black overlay. transparency2
        /// fades the second title image more slowly.
        /// </summary>
        private tfloat transparency;
        private tfloat transparency2;
        /// <summary>
        /// Waking sprite frame. It counts down from 26 to -1 while Player.SkipDrawing is set.
        /// </summary>
        private int wakingFrame;
        /// <summary>
        /// Only one of these two lists is reset, updated and drawn, chosen by
        /// GameWorld.EnableDarkWorlds at the time of each call.
        /// </summary>
        private List<LevelObject> normalBridgeOverlayText;
        private List<LevelObject> mirroredBridgeOverlayText;
        /// <summary>
        /// XOffset and YOffset anchor the circle platforms. YOffset also scales the push force near
        /// the house.
        /// </summary>
        public const float XOffset = 4450f;
        public const float YOffset = 3000f;
        /// <summary>
        /// Moves the whole finale 60000 units right. It is static and public, so every Finale
        /// instance and any other reader share one value.
        /// </summary>
        public static Vector2 GlobalOffset = new Vector2(60000f, 0f);
        /// <summary>
        /// Added to targetUnderTree.X, so the falling player drifts toward X 61528.
        /// </summary>
        private const float PlayerXFallOffset = 1528f;
        /// <summary>
        /// Strength of the floating-debris parallax. The same value is also passed as the depth
        /// argument of one HubPiece1Color scenery.
        /// </summary>
        private const float Parallax = 0.05f;
        /// <summary>
        /// The dust box spans X 60788 to 62388 and Y -350 to 202. GetParticleDistanceSq wraps
        /// across its width and height.
        /// </summary>
        private const float ExplosionParticlesLeftEdge = 60788f;
        private const float ExplosionParticlesWidth = 1600f;
        private const float ExplosionParticlesTopEdge = -350f;
        private const float ExplosionParticlesHeight = 552f;
        /// <summary>
        /// Base X for each floating piece, in the order they are added. It replaces the X given at
        /// construction on the first pre-end update.
        /// </summary>
        private static readonly int[] FloatingStuffXOffsets = new[] { 58190, 58950, 59480, 60630, 60920 };
        /// <summary>
        /// Written by the loader thread and read on the update thread, which then plays the song so
        /// playback starts from Update rather than from the loader thread.
        /// </summary>
        private bool startPlayingNatureMusic; 
        /// <summary>
        /// The lists must exist before AddStaticPlatforms and AddAdditionalLevelObjects fill them.
        /// Reset must come last because it uses endOfBridgeHypercube and the text lists that
        /// AddAdditionalLevelObjects creates.
        /// </summary>
        public Finale(HubWorld hubWorld)
        {
            this.hubWorld = hubWorld;
            lastVerticalFlipTime = 0L;
            theBridge2Position = new Vector2(-34.5f, -149f);
            floatingStuff = new List<SingleImageScenery>();
            endCharactersDrawSpot = new Vector2(1880f, -155.7859f) + GlobalOffset;
            // Fifty slots, twenty of which CreatedDust fills on each Reset.
            dust = new ParticleContainer(50, false);
            appleFallOffset = new Vector2(XOffset, 3001f) + GlobalOffset;
            targetUnderTree = new Vector2(0f, 3260f) + GlobalOffset;
            // The grid position eight tiles along, moved 76 units left and into the finale area.
            playerTrigger = BoxStatic.FromGridPosition(8f, 0f) - new Vector2(76f, 0f) + GlobalOffset;
            endOfTheBridePieces = new List<SingleImageScenery>();
            endOfBridgeToIgnoreCollisionWith = new List<Platform>();
            starBackground = new StarBackground();
            AddStaticPlatforms();
            AddAdditionalLevelObjects();
           
            colorEffect = new ColorFadeEffect();
            EffectManager.EffectBank.Add(colorEffect);
            distortionEffect = new DistortionEffect();
            EffectManager.EffectBank.Add(distortionEffect);
            // Sets every timer and flag to its starting value and places the dust.
            Reset();
        }

        /// <summary>
        /// Restores the pre-crash state. Timestamps go back to long.MaxValue, flags to false,
        /// transitions to their start values, bridge tiles become visible and their collisions
        /// return. Only the text list for the current world mode is reset.
        /// </summary>
        public void Reset()
        {
            if (!GameWorld.EnableDarkWorlds)
            {
                for (var i = 0; i < normalBridgeOverlayText.Count; i++)
                {
                    normalBridgeOverlayText[i].Reset();
                }
            }
            else
            {
                for (var i = 0; i < mirroredBridgeOverlayText.Count; i++)
                {
                    mirroredBridgeOverlayText[i].Reset();
                }
            }
            hasClearedBacktrackStates = false;
            lastVerticalFlipTime = 0L;
            starBackground.Reset();
            hasEnded = false;
            scale = new tfloat(0.8f);
            transparency = new tfloat(1f);
            transparency2 = new tfloat(1f);
            // long.MaxValue makes every "DTNow >= time" check false until something schedules the
            // event.
            fadeOutTime = long.MaxValue;
            disposeTime = long.MaxValue;
            cinematicScaleOverride = new tfloat(1f);
            rumble = new tfloat(0f);
            appleDropTime = long.MaxValue;
            colorFadeTime = long.MaxValue;
            nextWakeFrameChange = long.MaxValue;
            // The waking animation plays from frame 26 down to 0.
            wakingFrame = 26;
            appleFallFrame = 0;
            hasReachedTreeBottom = false;
            hasExploaded = false;
            explosionOverTime = long.MaxValue;
            hasStartedCrashing = false;
            nextTreeRustleNoise = 0L;
            hasPlayedMusic = false;
            // Debris starts 1068 units above the world origin of the finale.
            crashDebrisPosition = new tVector2(0f + GlobalOffset.X, -1068f + GlobalOffset.Y);
            colorEffect.ResetFactor();
            whiteFlashTransparency = 0f;
            distortionEffect.ResetFactor();
            endOfBridgeHypercube.Reset();
            startPlayingNatureMusic = false;
            for (var i = 0; i < endOfTheBridePieces.Count; i++)
			{
                endOfTheBridePieces[i].Transparency = 1f;
			}
            // Undoes the IgnoreCollisionWith calls made by Expload, so after a restart the player
            // stands on the bridge end again.
            for (var i = 0; i < endOfBridgeToIgnoreCollisionWith.Count; i++)
			{
                GameWorld.player.ResetCollisionWith(endOfBridgeToIgnoreCollisionWith[i].body);
			}
			
            // Rebuilds the dust layout with fresh random positions on every reset.
            CreatedDust();
        }

        /// <summary>
        /// Spreads 20 dust particles evenly over the explosion box by best-candidate sampling. For
        /// each particle up to 31 random points are tried, and the one whose nearest existing
        /// particle is farthest away, measured with wrap-around distance, is kept.
        /// </summary>
        private void CreatedDust()
        {
            dust.Reset();
            var action = new DustAction(0.97f);
            for (var i = 0; i < 20; i++)
            {
                Vector2 item;
                var attempt = 0;
                var bestPosition = Vector2.Zero;
                // Starts at float.MinValue so the first measured candidate is always taken as the
                // best.
                var bestDistanceSq = float.MinValue;
                do
                {
                    item = new Vector2(
                        ExplosionParticlesLeftEdge + (float) (hubWorld.random.NextDouble()*ExplosionParticlesWidth),
                        ExplosionParticlesTopEdge + (float) (hubWorld.random.NextDouble()*ExplosionParticlesHeight));
                    // The first particle has nothing to compare with, so its first candidate is
                    // used at once.
                    if (dust.Particles.Count > 0)
                    {
                        var nearestDistanceSq = float.MaxValue;
                        Vector2 pos = item;
                        for (var j = 0; j < dust.Particles.Count; j++)
                        {
                            var particle = dust.Particles[j];
                            float particleDistanceSq = GetParticleDistanceSq(ref particle.Position, ref item);
                            if (particleDistanceSq < nearestDistanceSq)
                            {
                                nearestDistanceSq = particleDistanceSq;
                                pos = item;
                            }
                        }
                        // Keeps the candidate whose closest neighbour is the farthest seen so far.
                        // Example: nearest distances of 100, 900 and 400 give the 900 candidate.
                        if (nearestDistanceSq > bestDistanceSq)
                        {
                            bestDistanceSq = nearestDistanceSq;
                            bestPosition = pos;
                        }
                    }
                    else
                    {
                        bestPosition = item;
                        break;
                    }
                } while (attempt++ < 30);
                // Zero velocity, white, 4f, a random angle in [0, 2π) and a random value in
                // [-0.05, 0.05), all drawn from the hub world's shared random source.
                dust.Add(
                    bestPosition.X,
                    bestPosition.Y,
                    0f,
                    0f,
                    Color.White,
                    4f,
                    (float) (hubWorld.random.NextDouble()*6.2831854820251465),
                    (float) ((hubWorld.random.NextDouble()*0.10000000149011612) - 0.05000000074505806),
                    0,
                    0L,
                    action);
            }
        }


        /// <summary>
        /// Wrap-around squared distance inside the dust box: the minimum over the direct offset and
        /// the eight offsets shifted by ±width and/or ±height. Example: X values 60790 and 62386
        /// are 1596 apart directly, but 4 apart after shifting by 1600, giving 16.
        /// </summary>
        private float GetParticleDistanceSq(ref Vector2 a, ref Vector2 b)
        {
            var distanceSq = (a - b).LengthSquared();
            distanceSq = Math.Min(distanceSq, (a - b + new Vector2(-ExplosionParticlesWidth, -ExplosionParticlesHeight)).LengthSquared());
            distanceSq = Math.Min(distanceSq, (a - b + new Vector2(0f, -ExplosionParticlesHeight)).LengthSquared());
            distanceSq = Math.Min(distanceSq, (a - b + new Vector2(ExplosionParticlesWidth, -ExplosionParticlesHeight)).LengthSquared());
            distanceSq = Math.Min(distanceSq, (a - b + new Vector2(-ExplosionParticlesWidth, 0f)).LengthSquared());
            distanceSq = Math.Min(distanceSq, (a - b + new Vector2(ExplosionParticlesWidth, 0f)).LengthSquared());
            distanceSq = Math.Min(distanceSq, (a - b + new Vector2(-ExplosionParticlesWidth, ExplosionParticlesHeight)).LengthSquared());
            distanceSq = Math.Min(distanceSq, (a - b + new Vector2(0f, ExplosionParticlesHeight)).LengthSquared());
            return Math.Min(distanceSq, (a - b + new Vector2(ExplosionParticlesWidth, ExplosionParticlesHeight)).LengthSquared());
        }

        /// <summary>
        /// Adds every static collision body of the finale to hubWorld.PhysicalBodies: the breakable
        /// bridge tiles, large circles, ground pieces and flat platforms. Only the bridge tiles are
        /// also kept in a field.
        /// </summary>
        public void AddStaticPlatforms()
        {
            // Runs from 15 down to -20 inclusive, which makes 36 tiles. Each is remembered so the
            // player can later pass through all of them.
            for (var i = 15; i >= -20; i--)
            {
                var item = new Platform(hubWorld, 0.1121f, BoxStatic.FromGridPosition(i, 0f) + GlobalOffset, 0f,
                    ObjectStatic.GetVertices(ImageType.Platform_178_178_HorzCollide),
                    TextureStatic.GetOrigin(ImageType.Platform_178_178_HorzCollide, 0));
                endOfBridgeToIgnoreCollisionWith.Add(item);
                hubWorld.PhysicalBodies.Add(item);
            }
            // The circle bodies are placed relative to (4450, 3000) plus GlobalOffset, that is
            // (64450, 3000).
            var xOffSet = new Vector2(XOffset, YOffset) + GlobalOffset;
            hubWorld.PhysicalBodies.Add(new Platform(hubWorld, 0.3f, new Vector2(1635f, 899f) + xOffSet, 0f,
                new CircleShape(300f, 1f))); 
            
            hubWorld.PhysicalBodies.Add(new Platform(hubWorld, 0.24f, new Vector2(-1898f, 926f) + xOffSet, 0f,
                new CircleShape(300f, 1f)));
            hubWorld.PhysicalBodies.Add(new Platform(hubWorld, 0.24f, new Vector2(-2315f, 907f) + xOffSet, 0f,
                new CircleShape(300f, 1f)));
            hubWorld.PhysicalBodies.Add(new Platform(hubWorld, 0.23f, new Vector2(-975f, 870f) + xOffSet, 0f,
                new CircleShape(300f, 1f)));
            hubWorld.PhysicalBodies.Add(new Platform(hubWorld, 0.29f, new Vector2(-5342f, 824f) + xOffSet, 0f,
                new CircleShape(300f, 1f)));
            hubWorld.PhysicalBodies.Add(new Platform(hubWorld, 0.29f, new Vector2(-5204f, 841f) + xOffSet, 0f,
                new CircleShape(300f, 1f)));
            hubWorld.PhysicalBodies.Add(new Platform(hubWorld, 0.29f, new Vector2(-5461f, 798f) + xOffSet, 0f,
                new CircleShape(300f, 1f)));
            hubWorld.PhysicalBodies.Add(new Platform(hubWorld, 0.29f, new Vector2(-4895f, 889f) + xOffSet, 0f,
                new CircleShape(300f, 1f)));
            hubWorld.PhysicalBodies.Add(new Platform(hubWorld, 0.26f, new Vector2(-3548f, 901f) + xOffSet, 0f,
                new CircleShape(300f, 1f)));
            hubWorld.PhysicalBodies.Add(new Platform(hubWorld, 0.27f, new Vector2(-4259f, 880f) + xOffSet, 0f,
                new CircleShape(300f, 1f)));
            hubWorld.PhysicalBodies.Add(new Platform(hubWorld, 0.27f, new Vector2(-3937f, 881f) + xOffSet, 0f,
                new CircleShape(300f, 1f)));
            hubWorld.PhysicalBodies.Add(new Platform(hubWorld, 0.27f, new Vector2(-3796f, 1574f) + xOffSet, 0f,
                new CircleShape(1000f, 1f)));
            hubWorld.PhysicalBodies.Add(new Platform(hubWorld, 0.27f, new Vector2(-4066f, 2583f) + xOffSet, 0f,
                new CircleShape(2000f, 1f)));
            hubWorld.PhysicalBodies.Add(new Platform(hubWorld, 0.27f, new Vector2(-4691f, 2592f) + xOffSet, 0f,
                new CircleShape(2000f, 1f)));
            hubWorld.PhysicalBodies.Add(new Platform(hubWorld, 0.27f, new Vector2(-1967f, 2633f) + xOffSet, 0f,
                new CircleShape(2000f, 1f))); 
            hubWorld.PhysicalBodies.Add(new Platform(hubWorld, 0.27f, new Vector2(-1732f, 2673f) + xOffSet, 0f,
                new CircleShape(2000f, 1f)));
            hubWorld.PhysicalBodies.Add(new Platform(hubWorld, 0.27f, new Vector2(-1349f, 1185f) + xOffSet, 0f,
                new CircleShape(500f, 1f)));
            hubWorld.PhysicalBodies.Add(new Platform(hubWorld, 0.27f, new Vector2(-1662f, 1164f) + xOffSet, 0f,
                new CircleShape(500f, 1f)));
            hubWorld.PhysicalBodies.Add(new Platform(hubWorld, 0.27f, new Vector2(-795f, 1077f) + xOffSet, 0f,
                new CircleShape(500f, 1f)));
            hubWorld.PhysicalBodies.Add(new Platform(hubWorld, 0f, new Vector2(-468f, 1356f) + xOffSet, 0f,
                new CircleShape(825f, 1f)));
            // Ground pieces use the collision vertices and origin of their images. Positions are
            // relative to GlobalOffset only.
            hubWorld.PhysicalBodies.Add(new Platform(hubWorld, 0.22f, new Vector2(3999f, 3568f) + GlobalOffset, 0f,
                ObjectStatic.GetVertices(ImageType.HubWorldGround1),
                TextureStatic.GetOrigin(ImageType.HubWorldGround1, 0)));
            hubWorld.PhysicalBodies.Add(new Platform(hubWorld, 0.23f, new Vector2(3068.35f, 3639.3f) + GlobalOffset, 0f,
                ObjectStatic.GetVertices(ImageType.HubWorldGround2),
                TextureStatic.GetOrigin(ImageType.HubWorldGround2, 0)));
            hubWorld.PhysicalBodies.Add(new Platform(hubWorld, 0.24f, new Vector2(2168f, 3599f) + GlobalOffset, 0f,
                ObjectStatic.GetVertices(ImageType.HubWorldGround3),
                TextureStatic.GetOrigin(ImageType.HubWorldGround3, 0)));
            hubWorld.PhysicalBodies.Add(new Platform(hubWorld, 0.25f, new Vector2(1343f, 3589.7f) + GlobalOffset, 0f,
                ObjectStatic.GetVertices(ImageType.HubWorldGround4),
                TextureStatic.GetOrigin(ImageType.HubWorldGround4, 0)));
            hubWorld.PhysicalBodies.Add(new Platform(hubWorld, 0.26f, new Vector2(582.6001f, 3599.65f) + GlobalOffset, 0f,
                ObjectStatic.GetVertices(ImageType.HubWorldGround5),
                TextureStatic.GetOrigin(ImageType.HubWorldGround5, 0)));
            hubWorld.PhysicalBodies.Add(new Platform(hubWorld, 0.27f, new Vector2(-111.25098f, 3595.35f) + GlobalOffset,
                0f, ObjectStatic.GetVertices(ImageType.HubWorldGround6),
                TextureStatic.GetOrigin(ImageType.HubWorldGround6, 0)));
            hubWorld.PhysicalBodies.Add(new Platform(hubWorld, 0.28f, new Vector2(-634.3452f, 3570.55f) + GlobalOffset,
                0f, ObjectStatic.GetVertices(ImageType.HubWorldGround7),
                TextureStatic.GetOrigin(ImageType.HubWorldGround7, 0)));
            hubWorld.PhysicalBodies.Add(new Platform(hubWorld, 0.29f, new Vector2(-1272f, 3497f) + GlobalOffset, 0f,
                ObjectStatic.GetVertices(ImageType.HubWorldGround3),
                TextureStatic.GetOrigin(ImageType.HubWorldGround3, 0)));
            hubWorld.PhysicalBodies.Add(new Platform(hubWorld, 0.31f, new Vector2(4650f, 3600f) + GlobalOffset, 0f,
                ObjectStatic.GetVertices(ImageType.PlatformHorzCust1Collide),
                TextureStatic.GetOrigin(ImageType.PlatformHorzCust1Collide, 0)));
            hubWorld.PhysicalBodies.Add(new Platform(hubWorld, 0.309f, new Vector2(5010f, 3600f) + GlobalOffset, 0f,
                ObjectStatic.GetVertices(ImageType.PlatformHorzCust1Collide),
                TextureStatic.GetOrigin(ImageType.PlatformHorzCust1Collide, 0)));
            hubWorld.PhysicalBodies.Add(new Platform(hubWorld, 0.308f, new Vector2(5370f, 3600f) + GlobalOffset, 0f,
                ObjectStatic.GetVertices(ImageType.PlatformHorzCust1Collide),
                TextureStatic.GetOrigin(ImageType.PlatformHorzCust1Collide, 0)));
            hubWorld.PhysicalBodies.Add(new Platform(hubWorld, 0.307f, new Vector2(5730f, 3600f) + GlobalOffset, 0f,
                ObjectStatic.GetVertices(ImageType.PlatformHorzCust1Collide),
                TextureStatic.GetOrigin(ImageType.PlatformHorzCust1Collide, 0)));
            hubWorld.PhysicalBodies.Add(new Platform(hubWorld, 0.307f, new Vector2(5752f, 3600f) + GlobalOffset, 0f,
                ObjectStatic.GetVertices(ImageType.PlatformHorzCust1Collide),
                TextureStatic.GetOrigin(ImageType.PlatformHorzCust1Collide, 0)));
            hubWorld.PhysicalBodies.Add(new Platform(hubWorld, 0.3f, new Vector2(6023f, 3606f) + GlobalOffset, 0f,
                ObjectStatic.GetVertices(ImageType.HubWorldGround8),
                TextureStatic.GetOrigin(ImageType.HubWorldGround8, 0)));
            hubWorld.PhysicalBodies.Add(new Platform(hubWorld, 0.3f, new Vector2(6554f, 3653f) + GlobalOffset, 0f,
                ObjectStatic.GetVertices(ImageType.HubWorldGround3),
                TextureStatic.GetOrigin(ImageType.HubWorldGround3, 0)));
            // Copies of two ground pieces, shifted left by HubWorld.Warp2Offset.
            hubWorld.PhysicalBodies.Add(new Platform(hubWorld, 0.27f,
                new Vector2(-111.25098f, 3595.35f) - HubWorld.Warp2Offset + GlobalOffset, 0f,
                ObjectStatic.GetVertices(ImageType.HubWorldGround6),
                TextureStatic.GetOrigin(ImageType.HubWorldGround6, 0)));
            hubWorld.PhysicalBodies.Add(new Platform(hubWorld, 0.28f,
                new Vector2(-634.3452f, 3570.55f) - HubWorld.Warp2Offset + GlobalOffset, 0f,
                ObjectStatic.GetVertices(ImageType.HubWorldGround7),
                TextureStatic.GetOrigin(ImageType.HubWorldGround7, 0)));
        }

        /// <summary>
        /// The per-tick entry point. It runs the ending or pre-ending logic, then always advances
        /// the rumble and sends it to the controller.
        /// </summary>
        public void Update()
        {
            if (!hasEnded)
            {
                // Set on every pre-end update.
                TextOverlayScreen.DrawWithEffect = true;
                NonEndedUpdate();
            }
            else
            {
                // After the ending the clock is unpaused and the camera updated on every call.
                GameClock.Unpause();
                hubWorld.camera.Update();
                EndedUpdate();
            }
            rumble.Update();

            // Both motor values follow the rumble transition. The third argument is passed as
            // 1000000.
            GameWorld.controller.Rumble(rumble.Value, rumble.Value, 1000000);
            // Once the crash starts, backtracking is forced off on every update. Stored states of
            // every dynamic body are cleared only on the first such update.
            if (hasExploaded || hasStartedCrashing)
            {
                TimeBacktracker.ForcedDisabled();
                if (!hasClearedBacktrackStates)
                {
                    hasClearedBacktrackStates = true;
                    for (var i = 0; i < hubWorld.DynamicBodies.Count; i++)
                    {
                        hubWorld.DynamicBodies[i].ClearPreviousBacktrackStates(true);
                    }
                }
            }
        }

        /// <summary>
        /// Switches to the ending. It grows the title, centres an unrotated camera, points gravity
        /// straight down at 500, stops the player and schedules the fade and the reset. The camera
        /// matrix is recomputed here so the first ended Draw already uses it.
        /// </summary>
        private void End()
        {
            KonamiCodeHelper.Reset();
            GameWorld.screens.AllowPause = false;
            GameWorld.HasWonGame = true;
            Drawer.MirrorScreen = false;
            // Slow linear grow from 0.8 to 1.1 while the title is shown.
            scale.GoTo(1.1f, 27f, true, TransitionType.Linear);
            hubWorld.camera.Scale = 1f;
            hubWorld.camera.ForcePosition(Drawer.Center.X, Drawer.Center.Y);
            hubWorld.physicsSimulator.Gravity[0].X = 0f;
            hubWorld.physicsSimulator.Gravity[0].Y = 500f;
            GameWorld.player.body.ResetDynamics();
            GameWorld.player.body.LinearVelocity = Vector2.Zero;
            GameWorld.player.body.AngularVelocity = 0f;
            // DTNow is combined with SoundEffect.Duration.Ticks elsewhere in this class, so these
            // are TimeSpan ticks. The fade starts 6 s after End, and the reset comes 7 s after
            // that.
            fadeOutTime = GameClock.DTNow + 60000000L;
            disposeTime = fadeOutTime + 70000000L;
            hasEnded = true;
            OverlayDisplay.Transparency = 1f;
            hubWorld.camera.Rotation.X = -1f;
            hubWorld.camera.Rotation.Y = 0f;
            hubWorld.camera.ComputeAngle();
            hubWorld.camera.Update();
            hubWorld.camera.CalculateMatrix();
        }

        /// <summary>
        /// Runs after End. It advances the title transitions, starts both fades once fadeOutTime
        /// passes, and at disposeTime records the win and resets the hub.
        /// </summary>
        private void EndedUpdate()
        {
            OverlayDisplay.Transparency = 0f;
            scale.Update();
            transparency.Update();
            transparency2.Update();
            // The IsTransitioning and Value > 0 checks ensure the fades are started only once and
            // not restarted after reaching 0.
            if (GameClock.DTNow >= fadeOutTime && !transparency.IsTransitioning && transparency.Value > 0)
            {
                transparency.GoTo(0f, 3.5f, true, TransitionType.Cubic);
                transparency2.GoTo(0f, 6f, true, TransitionType.Cubic);
            }
            // In dark-world mode this also starts the credits screen and sets the visionary flag.
            // Both checks must run before EnableDarkWorlds is cleared on the next lines.
            if (GameClock.DTNow >= disposeTime)
            {
                OverlayDisplay.Transparency = 1f;
                if (GameWorld.EnableDarkWorlds)
                {
                    GameWorld.screens.Play(new CreditsScreen(true));
                }
                if (GameWorld.EnableDarkWorlds)
                {
                    LevelManager.UnlockVisionaryAchievement = true;
                }
                GameWorld.EnableDarkWorlds = false;
                LevelManager.RecordWinLevel(LevelTitle.HubWorldConfigurationAfterWorld4);
                GameWorld.HasWonGame = true;
                // Sets the hub to its intro configuration and marks that it is coming from the
                // finale before hubWorld.Reset runs.
                hubWorld.levelTitle = LevelTitle.HubWorldConfigurationIntro;
                hubWorld.ProcessingFromFinishingFinale = true;
                StartScreen.HasStartedGame = false;
                LevelManager.UnlockBridgeWalkerAchievement = true;
                TextOverlayManager.Reset();
                hubWorld.Reset();
            }
        }

        /// <summary>
        /// Runs on its own thread so loading the song does not stall the update loop. Any exception
        /// is swallowed, in which case the flag stays false and the song is never played.
        /// </summary>
        private void LoadMusicThread()
        {
            try
            {
                GameWorld.audioManager.LoadSong("Nature", @"Music\Nature");
                startPlayingNatureMusic = true;
            }
            catch
            {
            }
        }

        /// <summary>
        /// One pre-ending tick. It advances the text, hypercube, parallax, dust, distortion, debris
        /// and camera; handles gravity and the apple during the color fade; detects the crash and
        /// explosion; steers the fall under the tree and the waking animation; and records camera
        /// values for Draw.
        /// </summary>
        private void NonEndedUpdate()
        {
            // The flag is cleared before playback so the song starts once per load.
            if (startPlayingNatureMusic)
            {
                startPlayingNatureMusic = false;
                GameWorld.audioManager.PauseMusicVolumeBackup = 1f;
                GameWorld.audioManager.SongPlay("Nature", true);
            }
            int i;
            if (!GameWorld.EnableDarkWorlds)
            {
                for (i = 0; i < normalBridgeOverlayText.Count; i++)
                {
                    normalBridgeOverlayText[i].Update();
                }
            }
            else
            {
                for (i = 0; i < mirroredBridgeOverlayText.Count; i++)
                {
                    mirroredBridgeOverlayText[i].Update();
                }
            }
            
            if (!GameWorld.EnableDarkWorlds)
            {
                endOfBridgeHypercube.Update();
            }
            // Cleared at the start of each tick. It becomes true again only if trigger input
            // rotates gravity below.
            hubWorld.IsGravityRotating = false;
            // Only X moves. Pieces 0, 2 and 3 shift against the player and pieces 1 and 4 shift
            // with it. Example: player at X 61000 gives an offset of 1000, so piece 0 sits at
            // 58190 - 50 = 58140.
            var playerOffsetX = GameWorld.player.body.Position.X - GlobalOffset.X;
            for (i = 0; i < floatingStuff.Count; i++)
            {
                ref var position = ref floatingStuff[i].Position;
                var baseX = FloatingStuffXOffsets[i];
                var relativeX = playerOffsetX;
                float parallax;
                switch (i)
                {
                    case 0:
                    case 2:
                    case 3:
                        parallax = -Parallax;
                        break;
                    default:
                        parallax = Parallax;
                        break;
                }
                position.X = baseX + (relativeX*parallax);
            }
            if (hasExploaded)
            {
                dust.Update();
                // Decays the flash from 1 to about 0.01 in about 90 ticks (0.95^90 ≈ 0.0099). The
                // Max keeps it from going negative.
                whiteFlashTransparency = Math.Max(0f, (whiteFlashTransparency*0.95f) - 0.00001f);
            }
            if (hasStartedCrashing)
            {
                distortionEffect.SetFactor(0f);
            }
            else
            {
                // Distortion peaks at 0.5 at 200 units before the trigger. To the left it ramps
                // linearly from 0 at X 58000. To the right it falls to 0 over 170 units. Example:
                // 85 units past the peak gives 0.25.
                var distortionStart = playerTrigger.X - 200f;
                if (GameWorld.player.body.Position.X <= distortionStart)
                {
                    distortionEffect.SetFactor(0.5f*
                                               MathHelper.Clamp(1f - ((distortionStart - GameWorld.player.body.Position.X)/(distortionStart - 58000f)), 0f, 1f));
                }
                else
                {
                    distortionEffect.SetFactor(0.5f*
                                               MathHelper.Clamp(1f - ((GameWorld.player.body.Position.X - distortionStart)/170f), 0f, 1f));
                }
            }
            crashDebrisPosition.Update();
            // Until waking, the camera follows the player's X. Its Y is fixed at -133.5 before the
            // explosion, and the scale depends on the player's height.
            if (!HasWokeUp())
            {
                hubWorld.camera.HubCamera = true;
                var lerp = -133.5f;
                if (hasExploaded)
                {
                    // theta goes from 0 when the player is at or above Y -155 to about 0.999 at Y
                    // 3466.65. Near the top the camera tracks 0.9414·Y - 7.82; lower down it
                    // mostly keeps its previous Y, which smooths the descent.
                    var theta = (float) Math.Sqrt(MathHelper.Lerp(0f, 0.9975f,
                        1f - MathHelper.Clamp((3466.65f - GameWorld.player.body.Position.Y)/3621.65f, 0f, 1f)));
                    lerp = (theta*hubWorld.camera.Position.Y) +
                           ((1f - theta)*((0.9414091f*GameWorld.player.body.Position.Y) - 7.8218837f));
                }
                hubWorld.camera.ForcePosition(GameWorld.player.body.Position.X, lerp);
                // Left of X 59000 the scale is fixed at 1.7. Elsewhere Y 0 gives 1.688, and Y 3310
                // gives 1.397, which the clamp raises to 1.4, before the cinematic multiplier.
                if (GameWorld.player.body.Position.X < -1000f + GlobalOffset.X)
                {
                    hubWorld.camera.Scale = 1.7f;
                }
                else
                {
                    hubWorld.camera.Scale = MathHelper.Clamp(
                                                (-8.788633E-05f*GameWorld.player.body.Position.Y) + 1.6882672f, 1.4f, 1.7f)*
                                            cinematicScaleOverride.Value;
                }
            }
            else if (!hasPlayedMusic)
            {
                // Started only after waking, which only happens in dark-world mode.
                new Thread(LoadMusicThread).Start();
                hasPlayedMusic = true;
            }
            if (GameClock.DTNow >= colorFadeTime)
            {
                if (!cinematicScaleOverride.IsTransitioning)
                {
                    // Linear ramp of the camera-scale multiplier to 1.15.
                    cinematicScaleOverride.GoTo(1.15f, 36f, true, TransitionType.Linear);
                }
                cinematicScaleOverride.Update();
                colorEffect.Start();
                // Gravity may be turned by the triggers when no apple step is pending, or when the
                // player is neither sleeping nor waking up. Otherwise it is forced straight down.
                if ((appleDropTime == long.MaxValue) ||
                    ((appleDropTime != long.MaxValue) &&
                     (GameWorld.player.state != PlayerState.WakingUp) &&
                     (GameWorld.player.state != PlayerState.Sleeping)))
                {
                    var allowRotation = true;
                    // Before waking, the gravity angle is clamped to 4.5642–4.8606 rad, about
                    // 0.148 either side of 3π/2. On a frame where the clamp acts, trigger rotation
                    // is skipped.
                    if (!HasWokeUp())
                    {
                        var gravityAngle = RotationHelper.Vector2ToAngle(
                            hubWorld.physicsSimulator.Gravity[(int) GameWorld.player.body.gravityPlane].X,
                            hubWorld.physicsSimulator.Gravity[(int) GameWorld.player.body.gravityPlane].Y);
                        if (gravityAngle > 4.8606f)
                        {
                            allowRotation = false;
                            RotationHelper.ForceGravity(RotationHelper.AngleToVector2(4.8606f));
                        }
                        if (gravityAngle < 4.5642f)
                        {
                            allowRotation = false;
                            RotationHelper.ForceGravity(RotationHelper.AngleToVector2(4.5642f));
                        }
                    }
                    if (allowRotation)
                    {
                        // Positive when the left trigger is pressed harder than the right. Both
                        // values are taken as absolute before subtracting.
                        var triggerInput = Math.Abs(GameWorld.controller.Contains(ActionType.LeftTrigger)) -
                                   Math.Abs(GameWorld.controller.Contains(ActionType.RightTrigger));
                        // Each direction may rotate only while the angle is more than 0.05 rad
                        // inside the clamp band, unless the player has woken. Rotation is 0.01
                        // times the input per tick.
                        if ((triggerInput > 0f) &&
                            (HasWokeUp() ||
                             (RotationHelper.Vector2ToAngle(
                                 hubWorld.physicsSimulator.Gravity[(int) GameWorld.player.body.gravityPlane].X,
                                 hubWorld.physicsSimulator.Gravity[(int) GameWorld.player.body.gravityPlane].Y) <
                              4.8106f)))
                        {
                            hubWorld.physicsSimulator.RotateGravity(0.01f*triggerInput, GameWorld.player.body.gravityPlane);
                            hubWorld.IsGravityRotating = true;
                        }
                        if ((triggerInput < 0f) &&
                            (HasWokeUp() ||
                             (RotationHelper.Vector2ToAngle(
                                 hubWorld.physicsSimulator.Gravity[(int) GameWorld.player.body.gravityPlane].X,
                                 hubWorld.physicsSimulator.Gravity[(int) GameWorld.player.body.gravityPlane].Y) >
                              4.6142f)))
                        {
                            hubWorld.physicsSimulator.RotateGravity(0.01f*triggerInput, GameWorld.player.body.gravityPlane);
                            hubWorld.IsGravityRotating = true;
                        }
                    }
                }
                else
                {
                    RotationHelper.ForceGravityDown();
                }
                // Each step plays one apple frame and schedules the next 600000 ticks later. Only
                // the step from frame 0 plays the snap sound.
                if (GameClock.DTNow >= appleDropTime)
                {
                    if (appleFallFrame == 0)
                    {
                        GameWorld.audioManager.PlaySound(false, SoundType.AppleSnap, 1f);
                    }
                    appleFallFrame++;
                    appleDropTime = GameClock.DTNow + 600000L;
                }
                // Setting AllowSnoring to false makes this run once. All sounds stop and the
                // ending noise plays.
                if ((!GameWorld.EnableDarkWorlds && (appleFallFrame >= 5)) && GameWorld.player.AllowSnoring)
                {
                    GameWorld.player.AllowSnoring = false;
                    GameWorld.audioManager.StopAllSounds();
                    GameWorld.audioManager.PlaySound(false, SoundType.EndNoise);
                }
                // Normal mode ends here. The frame is pulled back to 8 and End runs, and the
                // return skips the rest of this tick.
                if (!GameWorld.EnableDarkWorlds && (appleFallFrame >= 9))
                {
                    appleFallFrame = 8;
                    End();
                    return;
                }
            }
            else
            {
                // Before the color fade, gravity is pulled toward down with the 0.4 argument.
                RotationHelper.ForceGravityDown(0.4f);
            }
            // Triggers once, when the player reaches the trigger X within 400 units of its Y. The
            // debris animates to 267 units right of the player.
            if ((!hasStartedCrashing && (GameWorld.player.body.Position.X >= playerTrigger.X)) &&
                (Math.Abs(GameWorld.player.body.Position.Y - playerTrigger.Y) < 400f))
            {
                StartScreen.HasStartedGame = false;
                hasStartedCrashing = true;
                crashDebrisPosition.GoTo(GameWorld.player.body.Position.X + 267f, GameWorld.player.body.Position.Y, 0.8f,
                    true, TransitionType.Linear);
            }
            // The explosion waits for the debris to finish moving.
            if (hasStartedCrashing && !hasExploaded && !crashDebrisPosition.IsTransitioning)
            {
                Expload();
            }
            // After the explosion delay the player fades back in at 0.01 per tick, reaching full
            // opacity in 100 ticks.
            if (hasExploaded && (explosionOverTime <= GameClock.Now))
            {
                GameWorld.player.Transparency += 0.01f;
                GameWorld.player.Transparency = Math.Min(1f, GameWorld.player.Transparency);
                if (!HasWokeUp())
                {
                    GameWorld.player.FacingRight = true;
                }
                else
                {
                    // After waking, above Y 2200, at most once per 10000000 ticks. Working the
                    // arithmetic through, a rotation θ with (θ + 3π/2) mod 2π < π becomes π − θ.
                    // The added 6283.1855 keeps the modulo operand positive for negative angles.
                    // Example: θ = π becomes 0.
                    if ((GameWorld.player.body.Position.Y < 2200f) &&
                        ((lastVerticalFlipTime + 10000000L) < GameClock.Now))
                        {
                            lastVerticalFlipTime = GameClock.Now;
                            var rotation = GameWorld.player.body.Rotation;
                            rotation = (rotation + 4.712389f + 6283.1855f)%MathHelper.TwoPi;
                            if (rotation < 3.1415927f)
                            {
                                rotation *= -1f;
                                GameWorld.player.body.Rotation = (rotation + 1.5707964f + 6283.1855f)%MathHelper.TwoPi;
                                var gravityStrength = hubWorld.physicsSimulator.Gravity[0].Length();
                                // Gravity is re-aimed along the new rotation plus 270°, with a
                                // further π when the body is inverted. Its magnitude is unchanged.
                                hubWorld.physicsSimulator.Gravity[0] =
                                    (RotationHelper.AngleToVector2(GameWorld.player.body.Rotation + MathHelper.ToRadians(270f) +
                                                                   (GameWorld.player.body.Inverted
                                                                       ? MathHelper.Pi
                                                                       : 0f))*gravityStrength);
                            }
                        }
                    // This is the same point as the DarkLevelsUnlocker added in
                    // AddAdditionalLevelObjects. Within 300 units, when gravity points away from
                    // the player-to-point direction, a force opposite gravity scaled by YOffset
                    // pushes the player. The scale factor runs from 3 at the centre to 1 at the
                    // edge; at 150 units it is 2.
                    var toHouse = GameWorld.player.body.Position - new Vector2(65125f, 3190f);
                    var distanceToHouseSq = toHouse.LengthSquared();
                    if ((distanceToHouseSq < 90000f) &&
                        (RotationHelper.AngleDifference(toHouse, hubWorld.physicsSimulator.Gravity[0]) > MathHelper.PiOver2))
                    {
                        var pushFactor = (2f*(1f - ((float) Math.Sqrt(distanceToHouseSq)/300f))) + 1f;
                        GameWorld.player.body.ApplyForce(-hubWorld.physicsSimulator.Gravity[0]*pushFactor*YOffset);
                    }
                }
                if (!hasReachedTreeBottom)
                {
                    // Keeps the falling pose until the player has been lowered to the tree bottom.
                    GameWorld.player.state = PlayerState.Falling;
                }
                else
                {
                    if (wakingFrame > -1)
                    {
                        // The first time through, SkipDrawing is still false, so the landing
                        // sounds play once and the first countdown is scheduled.
                        if (!Player.SkipDrawing)
                        {
                            nextWakeFrameChange = GameClock.DTNow + 1000000L;
                            GameWorld.audioManager.PlaySound(true, SoundType.BigFallLand, 1f);
                            GameWorld.audioManager.PlaySound(true, SoundType.SitDown, 1f);
                        }
                        Player.SkipDrawing = true;
                        // One frame every 1000000 ticks. The 27 steps from 26 to -1 take about 2.7
                        // s.
                        if (GameClock.DTNow >= nextWakeFrameChange)
                        {
                            nextWakeFrameChange = GameClock.DTNow + 1000000L;
                            wakingFrame--;
                        }
                    }
                    // The player is drawn again as sleeping only if the apple has not yet passed
                    // frame 5.
                    if ((wakingFrame <= -1) && (appleFallFrame < 5))
                    {
                        Player.SkipDrawing = false;
                        GameWorld.player.state = PlayerState.Sleeping;
                    }
                }

                if (!HasWokeUp())
                {
                    // Drifts the player toward X 61528 at no more than 1.5 units per tick, leaving
                    // Y to the branches below.
                    GameWorld.player.body.Position = new Vector2(
                        GameWorld.player.body.Position.X +
                        MathHelper.Clamp((targetUnderTree.X - GameWorld.player.body.Position.X) + PlayerXFallOffset, -1.5f, 1.5f),
                        GameWorld.player.body.Position.Y);
                    // Tree rustle plays while Y is between 3150 and 3310. The next one is
                    // scheduled at 90% of the clip length, or 2000000 ticks if no clip came back.
                    if ((((GameWorld.player.body.Position.Y > 3150f) && (GameWorld.player.body.Position.Y <= 3310f)) &&
                         (GameClock.DTNow >= nextTreeRustleNoise)))
                    {
                        var soundInfo = GameWorld.audioManager.PlaySound(true, SoundType.TreeRustle, 0.8f, -0.25f, 0f);
                        if (soundInfo.HasValue && (soundInfo.Value.SoundEffect != null))
                        {
                            nextTreeRustleNoise =
                                GameClock.DTNow + (long) (soundInfo.Value.SoundEffect.Duration.Ticks*0.9f);
                        }
                        else
                        {
                            nextTreeRustleNoise = GameClock.DTNow + 2000000L;
                        }
                    }
                }
                // Below Y 3310, physics is frozen and the player is lowered 2.9 units per tick,
                // stopping at 3477.65. Passing 3440 marks the bottom, which takes about 45 ticks
                // from 3310.
                if ((GameWorld.player.body.Position.Y > 3310f) && !HasWokeUp())
                {
                    GameWorld.player.body.IgnoreGravity = true;
                    GameWorld.player.body.LinearVelocity = Vector2.Zero;
                    GameWorld.player.body.Force = Vector2.Zero;
                    GameWorld.player.body.AngularVelocity = 0f;
                    GameWorld.player.body.Torque = 0f;
                    GameWorld.player.body.Position = new Vector2(GameWorld.player.body.Position.X,
                                                                 GameWorld.player.body.Position.Y +
                                                                 Math.Min(2.9f, 3477.65f - GameWorld.player.body.Position.Y));
                    if (!hasReachedTreeBottom && (GameWorld.player.body.Position.Y > 3440f))
                    {
                        hasReachedTreeBottom = true;
                    }
                }
                else if ((GameWorld.player.body.Position.Y > (targetUnderTree.Y - 280f)) && !HasWokeUp())
                {
                    GameWorld.player.body.ApplyForce(
                        new Vector2(0f, -0.2f*(GameWorld.player.body.Position.Y - targetUnderTree.Y)));
                    GameWorld.player.body.IgnoreGravity = true;
                    if (colorFadeTime == long.MaxValue)
                    {
                        colorFadeTime = GameClock.DTNow + 70000000L;
                        appleDropTime = long.MaxValue;
                    }
                }
                else
                {
                    GameWorld.player.body.IgnoreGravity = false;
                }
                // Below frame 22 the physical apple exists but stays hidden and disabled, held at
                // the position of the current frame. It is created on first use from the frame-22
                // location.
                if (appleFallFrame < 22)
                {

                    Vector2 appleLocation = Vector2.Zero;
                    Vector2 appleOrigin = Vector2.Zero;
                    if (hubWorld.fallingApple == null)
                    {
                        hubWorld.GetFallingAppleLocationAndOrigin(ref appleLocation, ref appleOrigin, 22, false);
                        hubWorld.fallingApple = new Apple(hubWorld, 0.6519f, 0f, 14,
                                                          HubWorld.AppleFallPosition + appleFallOffset + appleLocation,
                                                          GravityPlane.Normal, Apple.AppleThatFallsOnHeadDrawOffset, appleOrigin);
                    }
                    hubWorld.GetFallingAppleLocationAndOrigin(ref appleLocation, ref appleOrigin, appleFallFrame, false);
                    hubWorld.fallingApple.body.Position = HubWorld.AppleFallPosition + appleFallOffset + appleLocation;
                    hubWorld.fallingApple.DrawMe = false;
                    hubWorld.fallingApple.body.Enabled = false;
                }
                else if (!hubWorld.fallingApple.DrawMe)
                {
                    GameWorld.screens.AllowPause = true;
                    hubWorld.fallingApple.DrawMe = true;
                    hubWorld.fallingApple.Drop();
                }
            }
            // Records camera values on every tick until waking, so the post-wake sky formula in
            // Draw starts from the same position.
            if (!HasWokeUp())
            {
                previousScaledCameraYDiff =
                    hubWorld.camera.Position.Y - ((0.546653f)*hubWorld.camera.Position.Y);
                previousScaledCameraScale = hubWorld.camera.Scale;
                HubCameraOverride.target.Set(hubWorld.camera.Position.X, hubWorld.camera.Position.Y);
            }
            starBackground.Update();
        }

        /// <summary>
        /// Can be true only in dark-world mode before End, after apple frame 5, while the player is
        /// neither sleeping nor waking up. In normal mode it stays false, so the fall camera and
        /// tree logic run until End.
        /// </summary>
        public bool HasWokeUp()
        {
            return (GameWorld.EnableDarkWorlds && !hasEnded) && ((appleFallFrame > 5) &&
                                                                 (GameWorld.player.state != PlayerState.Sleeping) &&
                                                                 !(GameWorld.player.state == PlayerState.WakingUp));
        }
        
        /// <summary>
        /// Starts the explosion. It silences the finale music, hides the player and blocks pausing,
        /// plays the blast with camera shake and rumble, flashes white, restarts the dust timing,
        /// and lets the player drop through the hidden bridge tiles.
        /// </summary>
        private void Expload()
        {
            appleTree.ResetDrawOffsets();
            if (HubWorld.finaleMusic != null)
            {
                HubWorld.finaleMusic.Volume = 0f;
            }
            GameWorld.audioManager.IsInBridgeMusicMode = false;
            GameWorld.player.Transparency = 0f;
            GameWorld.screens.AllowPause = false;
            GameWorld.player.LayerDepth = 0.5f;
            GameWorld.audioManager.PlaySound(false, SoundType.Explosion, 1f);
            CameraShaker.Launch();
            colorEffect.HasBeenActivated = true;
            rumble.Set(1f);
            rumble.GoTo(0f, 3f, true, TransitionType.Linear);
            hasExploaded = true;
            // Uses GameClock.Now. The check in NonEndedUpdate reads the same clock.
            explosionOverTime = GameClock.Now + 1000000L;
            GameWorld.player.state = PlayerState.BracingForImpact;
            dust.SetAllCreationTimesToNow();
            whiteFlashTransparency = 1f;
            for (var i = 0; i < endOfBridgeToIgnoreCollisionWith.Count; i++)
            {
                GameWorld.player.IgnoreCollisionWith(endOfBridgeToIgnoreCollisionWith[i].body);
            }
            for (var i = 0; i < endOfTheBridePieces.Count; i++)
			{
                endOfTheBridePieces[i].Transparency = 0f;
			}
        }

        /// <summary>
        /// Adds finale scenery to hubWorld.LevelObjects. It creates the objects this class drives
        /// itself, namely the floating debris, fake tree, text overlays and hypercube, and keeps
        /// those only in fields. It also sets appleTree.
        /// </summary>
        public void AddAdditionalLevelObjects()
        {
            hubWorld.LevelObjects.Add(new SingleImageScenery(hubWorld, 0.0513f, ImageType.BasementBackground3,
                                                             (new Vector2(1157f, 1312.5f)) + HubWorld.Warp3Offset, 0f));
            hubWorld.LevelObjects.Add(new SingleImageScenery(hubWorld, 0.0514f, ImageType.BasementBackground4,
                                                             (new Vector2(2084.75f, 1311.75f)) + HubWorld.Warp3Offset, 0f));
            hubWorld.LevelObjects.Add(new SingleImageScenery(hubWorld, 0.0515f, ImageType.BasementBackground5,
                                                             (new Vector2(2683f, 1442.75f)) + HubWorld.Warp3Offset, 0f));
            hubWorld.LevelObjects.Add(new SingleImageScenery(hubWorld, 0.951f, ImageType.BasementOverlay0,
                                                             (new Vector2(2097f, 1554f)) + HubWorld.Warp3Offset, 0f, 1f));
            hubWorld.LevelObjects.Add(new SingleImageScenery(hubWorld, 0.9512f, ImageType.BasementOverlay1,
                                                             (new Vector2(2710f, 1486.25f)) + HubWorld.Warp3Offset, 0f, 1f));
            hubWorld.LevelObjects.Add(new SingleImageScenery(hubWorld, 0.9513f, ImageType.BasementOverlay2,
                                                             (new Vector2(2099.5f, 851.75f)) + HubWorld.Warp3Offset, 0f, 1f));
            hubWorld.LevelObjects.Add(new SingleImageScenery(hubWorld, 0.9514f, ImageType.BasementOverlay3,
                                                             (new Vector2(1127.25f, 1613.25f)) + HubWorld.Warp3Offset, 0f, 1f));
            hubWorld.LevelObjects.Add(new SingleImageScenery(hubWorld, 0.9518f, ImageType.BasementOverlay7,
                                                             (new Vector2(-13f, 749.5f)) + HubWorld.Warp3Offset, 0f, 1f));
            hubWorld.LevelObjects.Add(new SingleImageScenery(hubWorld, 0.9519f, ImageType.BasementOverlay8,
                                                             (new Vector2(1125f, 916.75f)) + HubWorld.Warp3Offset, 0f, 1f));
            
            // Left end of the bridge. Tile n sits at X 58482.05 + 525 + 700n, so tiles run from
            // 59007.05 to 65307.05.
            var vector = new Vector2(58482.05f, -95f);
            
            hubWorld.LevelObjects.Add(new SingleImageScenery(hubWorld, 0.0516f, ImageType.BridgeTileBackgroundStart,
                                                             vector + new Vector2(0f, 0.5f), 0f));
            hubWorld.LevelObjects.Add(new SingleImageScenery(hubWorld, 0.952f, ImageType.BridgeTileOverlayStart, vector,
                                                             0f, 1f));
            for (var i = 0; i < 10; i++)
            {
                // Each tile pair steps its depth argument by 0.0001 so the tiles get distinct
                // values.
                var item = new SingleImageScenery(hubWorld, 0.0517f + (0.0001f*i), ImageType.BridgeTileBackground,
                                                  vector + new Vector2((525 + (700*i)), 50.5f), 0f);
                endOfTheBridePieces.Add(item);
                hubWorld.LevelObjects.Add(item);
                item = new SingleImageScenery(hubWorld, 0.9521f + (0.0001f*i), ImageType.BridgeTileOverlay,
                                                  vector + new Vector2((525 + (700*i)), 50f), 0f, 1f);
                endOfTheBridePieces.Add(item);
                hubWorld.LevelObjects.Add(item);
            }
            // Three pieces use depths near 0.045 and two near 0.9645.
            floatingStuff.Add(new SingleImageScenery(hubWorld, 0.045f, ImageType.ImpossibleDebris4,
                                                     new Vector2(-2010f, -320f) + GlobalOffset, 0f, 0.625f));
            floatingStuff.Add(new SingleImageScenery(hubWorld, 0.9645010f, ImageType.ImpossibleDebris5,
                                                     new Vector2(-1250f, -160f) + GlobalOffset, 0f, 0.625f));
            floatingStuff.Add(new SingleImageScenery(hubWorld, 0.04502f, ImageType.ImpossibleDebris1,
                                                     new Vector2(-720f, -300f) + GlobalOffset, 0f, 0.625f));
            floatingStuff.Add(new SingleImageScenery(hubWorld, 0.04503f, ImageType.ImpossibleDebris3,
                                                     new Vector2(430f, -285f) + GlobalOffset, 0f, 0.625f));
            floatingStuff.Add(new SingleImageScenery(hubWorld, 0.9645040f, ImageType.ImpossibleDebris2,
                                                     new Vector2(720f, -130f) + GlobalOffset, 0f, 0.625f));
            hubWorld.LevelObjects.Add(new SingleImageScenery(hubWorld, 0.11f, ImageType.HubPiece7Color,
                                                             new Vector2(5131.4f, 3878f) + GlobalOffset, 0f, 1f));
            hubWorld.LevelObjects.Add(new SingleImageScenery(hubWorld, 0.06f, ImageType.HubPiece4Color,
                                                             new Vector2(2157.25f, 3833.8f) - HubWorld.Warp1Offset -
                                                             HubWorld.Warp2Offset + GlobalOffset, 0f, 1f));
            hubWorld.LevelObjects.Add(new SingleImageScenery(hubWorld, Parallax, ImageType.HubPiece1Color,
                                                             new Vector2(-642f, 3890f) - HubWorld.Warp2Offset + GlobalOffset, 0f, 1f));
            hubWorld.LevelObjects.Add(new SingleImageScenery(hubWorld, 0.12f, ImageType.HubPiece6Color,
                                                             new Vector2(3808f, 3885f) + GlobalOffset, 0f, 1f));
            hubWorld.LevelObjects.Add(new SingleImageScenery(hubWorld, 0.13f, ImageType.HubPiece5Color,
                                                             new Vector2(3057f, 3843f) + GlobalOffset, 0f, 1f));
            hubWorld.LevelObjects.Add(new SingleImageScenery(hubWorld, 0.14f, ImageType.HubPiece4Color,
                                                             new Vector2(2157.25f, 3833.8f) + GlobalOffset, 0f, 1f));
            hubWorld.LevelObjects.Add(new SingleImageScenery(hubWorld, 0.15f, ImageType.HubPiece3Color,
                                                             new Vector2(1330.2f, 3820.65f) + GlobalOffset, 0f, 1f));
            hubWorld.LevelObjects.Add(new SingleImageScenery(hubWorld, 0.16f, ImageType.HubPiece2Color,
                                                             new Vector2(565.30005f, 3845.95f) + GlobalOffset, 0f, 1f));
            hubWorld.LevelObjects.Add(new SingleImageScenery(hubWorld, 0.17f, ImageType.HubPiece1BColor,
                                                             new Vector2(-123f, 3931.5f) + GlobalOffset, 0f, 1f));
            hubWorld.LevelObjects.Add(new SingleImageScenery(hubWorld, 0.1700005f, ImageType.HubPiece1Color,
                                                             new Vector2(-642f, 3890f) + GlobalOffset, 0f, 1f));
            hubWorld.LevelObjects.Add(new SingleImageScenery(hubWorld, 0.19f, ImageType.HubPiece4Color,
                                                             new Vector2(2157.25f, 3833.8f) - HubWorld.Warp1Offset + GlobalOffset, 0f, 1f));
            hubWorld.LevelObjects.Add(new SingleImageScenery(hubWorld, 0.2f, ImageType.HubPiece3Color,
                                                             new Vector2(1330.2f, 3820.65f) - HubWorld.Warp1Offset + GlobalOffset, 0f, 1f));
            hubWorld.LevelObjects.Add(new SingleImageScenery(hubWorld, 0.3f, ImageType.HouseBackgroundColor,
                                                             new Vector2(65088f, 3451f), 0f));
            hubWorld.LevelObjects.Add(new SingleImageScenery(hubWorld, 0.6f, ImageType.HouseForegroundColor,
                                                             new Vector2(65193f, 3458f), 0f));
            hubWorld.LevelObjects.Add(new SingleImageScenery(hubWorld, 0.52f, ImageType.HubStoneColor,
                                                             new Vector2(2966f, 3683f) + GlobalOffset, 0f));
            hubWorld.LevelObjects.Add(new SingleImageScenery(hubWorld, 0.52f, ImageType.HubFenceColor,
                                                             new Vector2(4063f, 3531f) + GlobalOffset, 0f, 1f));
            hubWorld.LevelObjects.Add(new SingleImageScenery(hubWorld, 0.82f, ImageType.HubBrokenBridgeColor,
                                                             new Vector2(137f, 3706f) + GlobalOffset, 0f, 1f));
            // outsideOff is (60043, -17), so the real tree sits at (61493, 3263). treePosition
            // works out to (64493, 2983), and the -3000 offsets in the areas bring them back near
            // the tree.
            var outsideOff = new Vector2(43f, -17f) + GlobalOffset;
            var treePosition = new Vector2(1450f, 3280f) + outsideOff - new Vector2(-3000f, 280f);
            // Circles and a rectangle joined into one area, passed to the AppleTree.
            var item2 = new ContainingArea();
            item2.Add(new CircleArea(new Vector2(-2762f, 263f) + treePosition, 70f));
            item2.Add(new CircleArea(new Vector2(-3027.5f, 120f) + treePosition, 140f));
            item2.Add(new CircleArea(new Vector2(-3255f, 117f) + treePosition, 110f));
            item2.Add(new CircleArea(new Vector2(-2850f, 200f) + treePosition, 70f));
            item2.Add(new RectangleArea(-3350f + treePosition.X, 100f + treePosition.Y, 500f, 100f));
            hubWorld.LevelObjects.Add(appleTree =
                                      new AppleTree(hubWorld, 0.1511f, ImageType.Tree2TopColor, ImageType.Tree2BaseColor,
                                                    new Vector2(1450f, 3280f) + outsideOff, 12000000L, item2, false));
            hubWorld.LevelObjects.Add(new SingleImageScenery(hubWorld, 0.9f, ImageType.Tree2LeafCoverColor,
                                                             new Vector2(1450f, 3280f) + outsideOff, 0f, 1f));
            // The fake tree sits at (58053, 3161). It uses the same three images as the real tree
            // but is only drawn by Draw.
            fakeTreeTop = new SingleImageScenery(hubWorld, 0.3001f, ImageType.Tree2TopColor,
                                                 new Vector2(-1990f, 3178f) + outsideOff, 0f, 1f);
            fakeTreeBottom = new SingleImageScenery(hubWorld, 0.3f, ImageType.Tree2BaseColor,
                                                    new Vector2(-1990f, 3178f) + outsideOff, 0f, 1f);
            fakeTreeCover = new SingleImageScenery(hubWorld, 0.9f, ImageType.Tree2LeafCoverColor,
                                                   new Vector2(-1990f, 3178f) + outsideOff, 0f, 1f);
            normalBridgeOverlayText = new List<LevelObject>();
            mirroredBridgeOverlayText = new List<LevelObject>();
            // Text positions are relative, unlike the scenery, which adds GlobalOffset.
            normalBridgeOverlayText.Add(new BridgeTextOverlay(hubWorld, new Vector2(-306f, -78f), Phrase.BridgeLine1, -686f,
                                                              -360f));
            normalBridgeOverlayText.Add(new BridgeTextOverlay(hubWorld, new Vector2(134f, 7f), Phrase.BridgeLine2, -616f, -150f));
            normalBridgeOverlayText.Add(new BridgeTextOverlay(hubWorld, new Vector2(206f, 542f), Phrase.BridgeLine3, 146f, 400f));
            normalBridgeOverlayText.Add(new BridgeTextOverlay(hubWorld, new Vector2(526f, 622f), Phrase.BridgeLine4, 200f, 450f));
            normalBridgeOverlayText.Add(new BridgeTextOverlay(hubWorld, new Vector2(826f, 702f), Phrase.BridgeLine5, 254f, 500f));
            normalBridgeOverlayText.Add(new BridgeTextOverlay(hubWorld, new Vector2(850f, 22f), Phrase.BridgeLine6, 760f, 1050f));
            normalBridgeOverlayText.Add(new BridgeTextOverlay(hubWorld, new Vector2(1300f, 107f), Phrase.BridgeLine7, 910f, 1050f));
            normalBridgeOverlayText.Add(new BridgeTextOverlay(hubWorld, new Vector2(1468f, 552f), Phrase.BridgeLine8, 1400f,
                                                              1830f));
            normalBridgeOverlayText.Add(new BridgeTextOverlay(hubWorld, new Vector2(1940f, 632f), Phrase.BridgeLine9, 1680f, 2050f));

            // The mirrored list has one line, placed where the ninth normal line sits.
            mirroredBridgeOverlayText.Add(new BridgeTextOverlay(hubWorld, new Vector2(1940f, 632f), Phrase.OnlyEverything, 1680f, 2050f));

            // A second unlocker at a fixed point. It is the same point NonEndedUpdate pushes the
            // player away from.
            hubWorld.LevelObjects.Add(new DarkLevelsUnlocker(hubWorld, 0.6f, new Vector2(65125f, 3190f)));
            endOfBridgeHypercube = new DarkLevelsUnlocker(hubWorld, 0.6f, endCharactersDrawSpot);
            // Three birds, with start values staggered by 15000000 plus a random amount below
            // 10000000.
            for (var i = 0; i < 3; i++)
            {
                hubWorld.LevelObjects.Add(new Bird(hubWorld, 0.95f + (i*0.00001f), (i*15000000) + hubWorld.random.Next(10000000)));
            }
        }

        /// <summary>
        /// Ending path for dark-world mode, where the apple-frame ending in NonEndedUpdate does not
        /// run. It ends, then stops all audio before playing the ending noise.
        /// </summary>
        public void MirroredVersionEnd()
        {
            End();
            GameWorld.audioManager.StopSong();
            GameWorld.audioManager.StopAllSounds();
            GameWorld.audioManager.PlaySound(false, SoundType.EndNoise);
        }

        /// <summary>
        /// Draws nothing once the hub is disposed. Before the ending it draws the finale layers
        /// that depend on the current flags; after the ending it draws only the title card.
        /// </summary>
        public void Draw()
        {
            if (hubWorld.Disposed)
            {
                return;
            }
            if (!hasEnded)
            {
                // Drawing before the finale has ended
                if (!GameWorld.EnableDarkWorlds)
                {
                    for (var i = 0; i < normalBridgeOverlayText.Count; i++)
                    {
                        normalBridgeOverlayText[i].Draw();
                    }
                }
                else
                {
                    for (var i = 0; i < mirroredBridgeOverlayText.Count; i++)
                    {
                        mirroredBridgeOverlayText[i].Draw();
                    }
                }
                // The waking sprite and the apple sprites are drawn only once the player is below
                // Y 1500.
                if (GameWorld.player.body.Position.Y > 1500f)
                {
                    if (Player.SkipDrawing)
                    {
                        Drawer.Draw(TextureStatic.Get(ImageType.PlayerWakingColor, wakingFrame),
                            GameWorld.player.body.Position,
                            TextureStatic.GetClipRectangle(ImageType.PlayerWakingColor, wakingFrame), Color.White, 0f,
                            TextureStatic.GetOrigin(ImageType.PlayerWakingColor, wakingFrame), 0.5f, SpriteEffects.None,
                            GameWorld.player.LayerDepth);
                    }
                    // Apple frames 0 through 22 are drawn. The clamp keeps the texture index
                    // inside that range.
                    if(appleFallFrame < 23)
                    {
                        var index = (int)MathHelper.Clamp(appleFallFrame,0f, 22);

                        Drawer.Draw(
                            TextureStatic.Get(ImageType.AppleFallColor, index),
                            HubWorld.AppleFallPosition + appleFallOffset + HubWorld.GetAppleFallDrawOffset(appleFallFrame),
                                                    TextureStatic.GetClipRectangle(ImageType.AppleFallColor, index), Color.White, 0f,
                                                    TextureStatic.GetOrigin(ImageType.AppleFallColor, index), 0.4f, SpriteEffects.None,
                                                    0.86f);
                    }
                    
                }
                if (hasExploaded)
                {
                    // Before waking, the gradient's Y is 0.546653·cameraY plus 600/scale. After
                    // waking it uses the values recorded in NonEndedUpdate, which give the same
                    // result at the moment of waking. Its opacity reaches 1 at camera Y ≈ 1000 and
                    // is about 0.12 at Y 0.
                    Drawer.Draw(TextureStatic.Get(ImageType.SkyGradientColor),
                                new Vector2(hubWorld.camera.Position.X, HasWokeUp()?
                                    hubWorld.camera.Position.Y + (600f/hubWorld.camera.Scale) - ((previousScaledCameraYDiff/hubWorld.camera.Scale)*previousScaledCameraScale):
                                    ((0.546653f) * hubWorld.camera.Position.Y) + (600f/hubWorld.camera.Scale)),
                                TextureStatic.GetClipRectangle(ImageType.SkyGradientColor, 0),
                                Color.White*MathHelper.Clamp((0.0008822232f*hubWorld.camera.Position.Y) + 0.117776796f, 0f, 1f),
                                0f, TextureStatic.GetOrigin(ImageType.SkyGradientColor, 0), 3.5f/hubWorld.camera.Scale, SpriteEffects.None,
                                0.000007f);
                    dust.Draw();
                    if (whiteFlashTransparency > 0f)
                    {
                        // Full-screen white at depth 1, scaled 120 times around the camera.
                        Drawer.Draw(TextureStatic.Get(ImageType.BlankWhite),
                                    hubWorld.camera.Position, null, Color.White*whiteFlashTransparency,
                                    0f, TextureStatic.GetOrigin(ImageType.BlankWhite, 0), 120f, SpriteEffects.None,
                                    1f);
                    }
                }
                Drawer.Draw(TextureStatic.Get(ImageType.TowerBackground),
                            hubWorld.camera.Position,
                            TextureStatic.GetClipRectangle(ImageType.TowerBackground, 0),
                            Color.White, 0f, TextureStatic.GetOrigin(ImageType.TowerBackground, 0),
                            1.5f, SpriteEffects.None, 0.000006f);
                starBackground.Draw();

               

                // The debris is drawn only while it is still moving toward the player.
                if (hasStartedCrashing && crashDebrisPosition.IsTransitioning)
                {
                    Drawer.Draw(
                        TextureStatic.Get(ImageType.ImpossibleDebris5,0),
                        crashDebrisPosition.Value, 
                        TextureStatic.GetClipRectangle(ImageType.ImpossibleDebris5, 0), Color.White, 0f,
                        TextureStatic.GetOrigin(ImageType.ImpossibleDebris5, 0), 1f, SpriteEffects.None,
                        0.03f);
                }
                if (!hasExploaded)
                {
                    
                    if (GameWorld.EnableDarkWorlds)
                    {
                        // Frame index advances once per 800000 ticks of GameClock.Now.
                        var index = (int)(GameClock.Now / 800000L);

                        Drawer.Draw(
                            TextureStatic.Get(ImageType.EndCharacters, index),
                            endCharactersDrawSpot,
                            TextureStatic.GetClipRectangle(ImageType.EndCharacters, index), Color.White, 0f,
                            TextureStatic.GetOrigin(ImageType.EndCharacters, index), 0.5f, SpriteEffects.None,
                            0.8f);
                    }
                    else
                    {
                        endOfBridgeHypercube.Draw();
                    }
                    for (var i = 0; i < floatingStuff.Count; i++)
                    {
                        floatingStuff[i].Draw();
                    }
                }


                // The fake tree appears only after waking, when the hub allows it and the camera
                // is left of X 59450.
                if (HasWokeUp() && hubWorld.enableFakeTree && hubWorld.camera.Position.X < -550f + GlobalOffset.X)
                {
                    fakeTreeBottom.Draw();
                    fakeTreeTop.Draw();
                    fakeTreeCover.Draw();
                }
                return;
            }
            // Drawing after the finale has ended
            hubWorld.camera.Rotation.X = -1f;
            // The camera is reset to no rotation on every ended draw.
            hubWorld.camera.Rotation.Y = 0f;
            hubWorld.camera.ComputeAngle();
            hubWorld.camera.CalculateMatrix();
            // The black layer fades in as transparency drops, while the first title fades out with
            // it. The second title uses transparency2, which was started with a 6 duration against
            // 3.5 for the first.
            Drawer.Draw(TextureStatic.Get(ImageType.BlankWhite), Drawer.ThreeTimesRectangle, null,
                        Color.Black*(1f - transparency.Value), 0f, Vector2.Zero, SpriteEffects.None, 0.99995f);
            Drawer.Draw(TextureStatic.Get(ImageType.EndBackground), Drawer.Center,
                        TextureStatic.GetClipRectangle(ImageType.EndBackground, 0), Color.DarkGray, 0f,
                        TextureStatic.GetOrigin(ImageType.EndBackground, 0), 2.752f, SpriteEffects.None, 0.95994f);
            Drawer.Draw(TextureStatic.Get(ImageType.TheBridge), Drawer.Center,
                        TextureStatic.GetClipRectangle(ImageType.TheBridge, 0), Color.White*transparency.Value, 0f,
                        TextureStatic.GetOrigin(ImageType.TheBridge, 0), scale.Value, SpriteEffects.None, 0.99996f);
            // The offset is scaled with the title, so at scale 1.1 the second image sits at centre
            // + (-37.95, -163.9).
            Drawer.Draw(TextureStatic.Get(ImageType.TheBridge2),
                        Drawer.Center + (theBridge2Position*scale.Value), TextureStatic.GetClipRectangle(ImageType.TheBridge2, 0),
                        Color.White*transparency2.Value, 0f, TextureStatic.GetOrigin(ImageType.TheBridge2, 0), scale.Value,
                        SpriteEffects.None, 0.99997f);
        }
    }
}
