/*
 * Supplies a black-hole distortion shader with its parameters. SetValues turns a screen position
 * and radius into fractions of a 1920x1080 layout, adding any letterbox or pillarbox offset.
 * RefreshPositionAfterWindowResize recomputes these from the camera transform of fieldCenter and
 * fieldRadius. SetPreRenderState sends them each draw, together with an angle that swings over
 * BacktrackNow. The constructor stores the newest instance in the static Instance.
 */
using Microsoft.Xna.Framework;
using System;
using TheBridge.Cameras;
using TheBridge.Clock;
using TheBridge.GameElements;
using TheBridge.Rendering;

namespace TheBridge.Effects
{
    class BlackHoleEffect : CustomEffect
    {
        public static BlackHoleEffect Instance;
        public Vector2 fieldCenter;
        public float fieldRadius;
        Vector2 position;
        float radius;

        public BlackHoleEffect(Vector2 centerOfField, float radiusOfField)
            : base(EffectType.BlackHole)
        {
            Instance = this;
            fieldCenter = centerOfField;
            fieldRadius = radiusOfField;

            position = new Vector2(.5f, .5f);
            radius = 1;
        }

        public void SetValues(float x, float y, float radius)
        {
            float offsetX = 0;
            float offsetY = 0;

            int width = GameWorld.graphics.PresentationParameters.BackBufferWidth;
            int height = GameWorld.graphics.PresentationParameters.BackBufferHeight;

            // Here the window is wider than 16:9. For example, 2560x1080 gives 1440 > 1080, so
            // offsetX = 1280 - 960 = 320; 1920x1200 takes the next branch, giving offsetY = 600 -
            // 540 = 60.
            if (width * (9f / 16f) > height)
            {
                offsetX = width * .5f - (16f / 9f) * height * .5f;
            }
            else if (width * (9f / 16f) < height)
            {
                offsetY = height * .5f - width * (9f / 16f) * .5f;
            }

            position.X = (x + offsetX) / 1920f;
            position.Y = (y + offsetY) / 1080f;
            // The radius is normalised by the 1920 width on both axes; the shader receives
            // screenRatio separately.
            this.radius = radius / 1920f;
        }

        public void RefreshPositionAfterWindowResize()
        {
            if (GameWorld.player != null && GameWorld.player.level != null && GameWorld.player.level.camera != null)
            {
                Vector2 pos = GameWorld.player.level.camera.GetTransformedPosition(ref fieldCenter);
                // The on-screen radius is taken as 90% of fieldRadius after camera scaling.
                SetValues(pos.X, pos.Y, GameWorld.player.level.camera.GetTransformedScale(fieldRadius * 0.9f));
            }
        }

        public override void SetPreRenderState()
        {
            base.SetPreRenderState();

            // Drives the swirl from BacktrackNow, so it stops while paused and winds back during a
            // backtrack.
            float secondsElapsed = GameClock.BacktrackNow / 10000000f;

            ActiveEffect.Parameters["fAngle"].SetValue((float)((4 + Math.Cos(0.85258 * Math.Sin(2.6798742f * secondsElapsed)) + Math.Cos(0.5233263426 * secondsElapsed)) * Factor));
            ActiveEffect.Parameters["fDistance"].SetValue(radius);
            ActiveEffect.Parameters["fDistanceInv"].SetValue(1 / radius);
            ActiveEffect.Parameters["fDistanceSq"].SetValue(radius * radius);
            ActiveEffect.Parameters["positionX"].SetValue(position.X);
            ActiveEffect.Parameters["positionY"].SetValue(position.Y);

            float screenRatio = (float)Drawer.screenDisplay.Width / (float)Drawer.screenDisplay.Height;
            ActiveEffect.Parameters["screenRatio"].SetValue(screenRatio);
            ActiveEffect.Parameters["screenRatioInv"].SetValue(1 / screenRatio);
        }
    }
}
