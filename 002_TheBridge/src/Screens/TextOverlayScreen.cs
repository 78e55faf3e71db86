/*
 * Shows timed text rendered as fog particles, fading it in, holding it for a given duration and
 * fading it out. It also fades out early when another screen covers it or BeginFadeOut is called,
 * and disposes itself once fully faded. The static DrawWithEffect switch controls positioning.
 * When it is set, text positions and scales are divided by the level camera's zoom and the text is
 * drawn relative to the camera position. When it is not set, they stay in fixed screen units. With
 * moveWithCamera set, a horizontal parallax offset follows the camera.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TheBridge.Clock;
using TheBridge.GameElements;
using TheBridge.Levels;
using TheBridge.Mathematics;
using TheBridge.Particles;
using TheBridge.Rendering;

namespace TheBridge.Screens
{
    class TextOverlayScreen : GameScreen
    {
        /// <summary>
        /// Text-fog size, which GetFogScale divides by camera zoom when DrawWithEffect is set.
        /// </summary>
        const float FogScale = .54545456f * .8f;
        /// <summary>
        /// Fraction of the camera's horizontal movement applied, reversed, to the text offset.
        /// </summary>
        const float Parallax = .55f;
        public static bool DrawWithEffect;
        readonly TextFogParticleContainer particles;
        readonly tfloat transparency;
        readonly bool moveWithCamera;
        long endTime;
        Vector2 offset, previousCameraPosition;
        public bool hasStartedManualFadeOut;
        public float Scale;
        /// <summary>
        /// Uses a default text scale of .288.
        /// </summary>
        public TextOverlayScreen(List<string> text, List<Vector2> centerPositions, long duration, bool moveWithCamera) :
            this(text, centerPositions, duration, moveWithCamera, .288f)
        {
        }
        public TextOverlayScreen(List<string> text, List<Vector2> centerPositions, long duration, bool moveWithCamera, float scale) :
            base(false)
        {
            this.Scale = scale;
            FadingOut = true;
            hasStartedManualFadeOut = false;
            this.moveWithCamera = moveWithCamera;
            // Seeds the camera tracking so that the first Update adds no parallax jump.
            previousCameraPosition = GameWorld.player.level == null ? Vector2.Zero : GameWorld.player.level.camera.Position;
            offset = Vector2.Zero;
            particles = new TextFogParticleContainer(1f);
            for (int i = 0; i < text.Count; i++)
            {
                if (DrawWithEffect)
                {
                    // Maps each screen point into zoom-independent space. For example, with camera
                    // scale 2, a point 200 units right of Drawer.Center is placed 100 units right
                    // of it.
                    particles.AddText(text[i], (centerPositions[i] - Drawer.Center) / (GameWorld.player.level == null ? 1 : GameWorld.player.level.camera.Scale) + Drawer.Center, GetScale());
                }
                else
                {
                    particles.AddText(text[i], centerPositions[i], scale);
                }
            }
            transparency = new tfloat(0);
            transparency.GoTo(1, 1, true, TransitionType.Cubic);
            // Deadline on the GameClock time base; Update compares GameClock.DTNow with it.
            endTime = GameClock.DTNow + duration;
        }
        /// <summary>
        /// Resolves each Phrase through StringManager in list order; an empty input gives an empty
        /// list.
        /// </summary>
        public static List<string> ConvertPhraseListToStringList(List<Phrase> phraseList)
        {
            List<string> returnValue = new List<string>();
            for (int i = 0; i < phraseList.Count; i++)
            {
                returnValue.Add(StringManager.GetString(phraseList[i]));
            }
            return returnValue;
        }
        public float GetScale()
        {
            if (DrawWithEffect)
            {
                // With no level loaded, zoom is taken as 1, so the base Scale comes back
                // unchanged.
                return Scale / (GameWorld.player.level == null ? 1 : GameWorld.player.level.camera.Scale);
            }
            return Scale;
        }
        public float GetFogScale()
        {
            if (DrawWithEffect)
            {
                return FogScale / (GameWorld.player.level == null ? 1 : GameWorld.player.level.camera.Scale);
            }
            return FogScale;
        }
        public override void BeginFadeOut()
        {
            // The guard makes repeated calls harmless. Setting endTime to 0 makes Update treat the
            // text as expired, so it uses the normal fade path.
            if (!hasStartedManualFadeOut)
            {
                hasStartedManualFadeOut = true;
                endTime = 0;
            }
        }
        public override void Update()
        {
            base.Update();
            if (GameClock.DTNow >= endTime || !IsOnTop())
            {
                if (transparency.Value == 0)
                {
                    Disposed = true;
                }
            }
            if (!transparency.IsTransitioning)
            {
                // A fade-out starts only from full opacity when no transition is running, so an
                // early close requested during the fade-in waits until the fade-in finishes.
                if (transparency.Value == 1)
                {
                    if (GameClock.DTNow >= endTime || !IsOnTop())
                    {
                        transparency.GoTo(0, 1, true, TransitionType.Cubic);
                    }
                }
            }
            transparency.Update();
            if (moveWithCamera)
            {
                if (GameWorld.player.level != null)
                {
                    // Camera moves whose squared length is 100,000 or more (about 316 units) are
                    // treated as jumps and ignored, but the stored position is still updated.
                    if ((previousCameraPosition - GameWorld.player.level.camera.Position).LengthSquared() < 100000)
                    {
                        // Only the X movement feeds the offset. For example, a camera step of +10
                        // shifts the text by -5.5.
                        offset.X -= (GameWorld.player.level.camera.Position.X - previousCameraPosition.X) * Parallax;
                    }
                    previousCameraPosition = GameWorld.player.level.camera.Position;
                }
            }
        }
        public override void Draw()
        {
            base.Draw();
            if (DrawWithEffect && GameWorld.player.level != null)
            {
                // Adding the camera position minus Drawer.Center places the text in
                // camera-relative space, and the text scale factor here is 1.
                particles.Draw(transparency.Value, offset + GameWorld.player.level.camera.Position - Drawer.Center, GetFogScale(), 1f, false, SpriteEffects.None, Color.White);
            }
            else
            {
                particles.Draw(transparency.Value, offset, GetFogScale(), GetScale() / Scale, false, SpriteEffects.None, Color.White);
            }
        }
    }
}
