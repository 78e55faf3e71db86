/*
 * Keeps 450 stars that twinkle in turn over the scene. Reset scatters them and staggers their
 * start times. Update moves a star from a waiting queue into an active list once the game clock
 * reaches its start, and re-queues it with a later start when its twinkle ends. Draw hands each
 * active star a fade taken from the player's height, and each star adds the camera position so the
 * field holds still on screen.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using TheBridge.Clock;
using TheBridge.GameElements;
using TheBridge.Mathematics;
using TheBridge.Rendering;

namespace TheBridge.Backgrounds
{
    internal class StarBackground
    {
        /// <summary>
        /// Exclusive upper bound of the random gap, in GameClock units, placed between consecutive
        /// star start times.
        /// </summary>
        private const int RandomTicksCapBetweenBlinks = 900000;
        private readonly List<StarShiner> activeStars;
        private readonly System.Random random;
        /// <summary>
        /// Update only inspects the head, which works because every start time queued comes from
        /// nextShineTime, and that value only grows.
        /// </summary>
        private readonly Queue<StarShiner> waitingStars;
        private long nextShineTime;

        public StarBackground()
        {
            random = new System.Random();
            activeStars = new List<StarShiner>();
            waitingStars = new Queue<StarShiner>();
        }

        public void Reset()
        {
            activeStars.Clear();
            waitingStars.Clear();
            nextShineTime = 0;

            for (var i = 0; i < 450; i++)
            {
                // Position is a random pixel in a 1920 by 1080 area shifted by Drawer.Center;
                // scale is drawn from [0.6, 1.0).
                waitingStars.Enqueue(new StarShiner(new Vector2(random.Next(1920), random.Next(1080)) - Drawer.Center, nextShineTime, (float)random.NextDouble() * 0.4f + 0.6f));
                nextShineTime += random.Next(RandomTicksCapBetweenBlinks);
            }
        }

        public void Update()
        {
            while (waitingStars.Count > 0)
            {
                var star = waitingStars.Peek();

                // The head is not due yet, so nothing behind it is due either.
                if (GameClock.Now < star.startTime)
                    break;

                // Restarts the star's timeline at its actual activation time, so a late frame
                // doesn't shorten the twinkle.
                star.startTime = GameClock.Now;
                activeStars.Add(waitingStars.Dequeue());
            }

            // Walks backwards so RemoveAt doesn't skip the next star.
            for (var i = activeStars.Count - 1; i >= 0; i--)
                if (!activeStars[i].Update())
                {
                    nextShineTime += random.Next(RandomTicksCapBetweenBlinks);
                    activeStars[i].startTime = nextShineTime;

                    waitingStars.Enqueue(activeStars[i]);
                    activeStars.RemoveAt(i);
                }
        }

        public void Draw()
        {
            // While more than 50 stars are active, nothing is drawn this frame.
            if (activeStars.Count > 50)
                return;

            // One minus a clamped linear function of the player's Y position, so the fade stays
            // within [0, 1].
            var resultTransparency = 1f - MathHelper.Clamp(0.00029295444f * GameWorld.player.body.Position.Y + 0.03910942f, 0f, 1f);

            for (var i = 0; i < activeStars.Count; i++)
                activeStars[i].Draw(resultTransparency);
        }
    }

    internal class StarShiner
    {
        private const float Span = 1E+07f;
        private readonly Vector2 position;
        private readonly float rotation;
        private readonly float scale;
        private readonly bool useFancy;
        private Color overlayTransparency;
        public long startTime;
        private Color totalTransparency;

        public StarShiner(Vector2 position, long startTime, float scale)
        {
            this.startTime = startTime;
            this.position = position;
            // The drawn scale is a quarter of the given value, while the raw value becomes
            // totalTransparency's alpha.
            this.scale = scale * 0.25f;
            totalTransparency = new Color(1f, 1f, 1f, scale);

            overlayTransparency = new Color(0f, 0f, 0f, 0f);

            // Rotation and sprite choice are fixed from the first start time and survive
            // recycling; a start time divisible by 5 uses StarFancy.
            rotation = startTime % MathHelper.TwoPi;
            useFancy = startTime % 5 == 0;
        }

        public bool Update()
        {
            // A star lives 10499999 units past its start; false tells StarBackground to re-queue
            // it.
            if (startTime + 10499999 <= GameClock.Now)
                return false;

            // Progress along the curve, e.g. 5000000 units after the start gives 0.5.
            var fakeGuassian = MathHelper.Clamp((GameClock.Now - startTime) / Span, 0f, 1f);
            var transparency = MathHelper.Clamp(MathUtilities.GetFakeGuassian(fakeGuassian), 0f, 1f);

            // All four channels get the same byte, 0 to 255, from the clamped curve value.
            overlayTransparency.A = overlayTransparency.B = overlayTransparency.G = overlayTransparency.R = (byte)(transparency * 255f);

            return true;
        }

        public void Draw(float transparency)
        {
            // The draw position is offset by the level camera, so nothing is drawn until one
            // exists.
            if (GameWorld.player.level == null || GameWorld.player.level.camera == null)
                return;

            transparency *= 0.5f;

            var imageType = useFancy ? ImageType.StarFancy : ImageType.Star;

            Drawer.Draw(TextureStatic.Get(imageType),
                position + GameWorld.player.level.camera.Position,
                TextureStatic.GetClipRectangle(imageType, 0),
                overlayTransparency * transparency,
                rotation,
                TextureStatic.GetOrigin(imageType, 0),
                scale,
                Microsoft.Xna.Framework.Graphics.SpriteEffects.None,
                6.5E-06f);
        }
    }
}
