/*
 * Flies an animated bird sprite past the player, only while dark worlds are enabled and the player
 * is on the bridge. Update schedules launches with GameClock. While IsOn holds, it moves the
 * bird's player-relative offset by a bobbing velocity and cancels the player's own movement, so
 * the bird keeps its place in the world. A wing-flap sound plays on each arrival at frame 3. Draw
 * checks the same conditions and places the sprite at player position plus offset.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using TheBridge.Audio.Enums;
using TheBridge.Clock;
using TheBridge.LevelObjects;
using TheBridge.LevelObjects.PhysicalObjects;
using TheBridge.Rendering;
using TheBridge.GameElements;
using System;
using TheBridge.Mathematics;

namespace TheBridge.Levels.Hub
{
    class Bird : LevelObject
    {
        #region Fields

        /// <summary>
        /// Added to the first launch delay, so separate birds can launch at different times.
        /// </summary>
        private readonly long initialSpawnTimeOffset;
        private long nextLaunchTime;
        private long previousLaunchTime;
        private Vector2 positionOffsetRelativeToPlayer;
        private Vector2 previousPlayerPosition;
        private Vector2 previousOffset;
        private Vector2 velocity;
        private bool previouslyPlayedSound;

        #endregion

        #region Constructors

        public Bird(Level level, float layerDepth, long initialSpawnTimeOffset) : base(level, layerDepth) {
            this.initialSpawnTimeOffset = initialSpawnTimeOffset;
        }

        #endregion

        #region Overridden Functions

        public override void Reset() {
            base.Reset();

            // With this value IsOn is false: the time window has long passed, and the offset X of
            // -100000 is below -1600. The bird therefore stays hidden after Reset until the next
            // launch.
            previousLaunchTime = long.MinValue;
            nextLaunchTime = 0;
            previousOffset = Vector2.Zero;
            positionOffsetRelativeToPlayer = new Vector2(-10000*10, -10000*10);
        }

        public override void Update() {
            if (!GameWorld.EnableDarkWorlds) return;
            if (!HubWorld.IsPlayerOnTheBridge()) return;

            base.Update();
            if (!IsOn()) {
                // Until the bridge has woken, the launch time keeps moving ahead to now plus 60 *
                // 1000000 clock units plus the spawn offset. The first launch comes that long
                // after waking.
                if (!((HubWorld)level).theBridge.HasWokeUp()) nextLaunchTime = GameClock.Now + 60 * 1000000L + initialSpawnTimeOffset;
                if (GameClock.Now >= nextLaunchTime) {
                    previousLaunchTime = GameClock.Now;
                    // Next launch falls between 120 * 1000000 and just under 270 * 1000000 clock
                    // units later.
                    nextLaunchTime = GameClock.Now + level.random.Next(150*1000000) + 120 * 1000000L;
                    // The Y offset cancels the player's current Y, so the bird starts at world Y
                    // 3100 plus a random 0 to 199, wherever the player stands.
                    positionOffsetRelativeToPlayer =  new Vector2(160 * 10, 310 * 10 - GameWorld.player.body.Position.Y + level.random.Next(200));
                    // Speed 10, in a direction randomised across a 0.4-radian range.
                    velocity = -10 * RotationHelper.AngleToVector2((float)Math.PI + 0.4f * (float)level.random.NextDouble());
                    previousOffset = Vector2.Zero;
                }
            } else {
                // Vertical speed swings over time between 1.75 (cos = 1) and -2.25 (cos = -1),
                // which gives the bobbing flight.
                velocity.Y = ((float)Math.Cos((GameClock.Now - previousLaunchTime) / (10f * 1000000)) - 0.5f)*2 + .75f;
                positionOffsetRelativeToPlayer += velocity;
                // The offset is shifted by the player's last step so the world position stays put.
                // Steps of 100 units or more reuse the previous shift instead.
                if ((previousPlayerPosition - GameWorld.player.body.Position).LengthSquared() < 10000f) previousOffset = previousPlayerPosition - GameWorld.player.body.Position;
                positionOffsetRelativeToPlayer += previousOffset;

                if (GetFrame() == 3) {
                    if (!previouslyPlayedSound) {
                        previouslyPlayedSound = true;
                        level.camera.PlaySpatialSound(false, GameWorld.player.body.Position + positionOffsetRelativeToPlayer, SoundType.WingFlap, 0.75f + (float)level.random.NextDouble() * 0.2f, (float)level.random.NextDouble() - 0.5f);
                    }
                } else previouslyPlayedSound = false;
            }

            previousPlayerPosition = GameWorld.player.body.Position;
        }

        #endregion

        #region Private Functions

        private bool IsOn() {
            // The bird is on for 100 * 1000000 clock units after launch, or while its offset X
            // stays above -1600.
            return GameClock.Now <= previousLaunchTime + 100 * 1000000L || positionOffsetRelativeToPlayer.X > -160 * 10;
        }

        private int GetFrame() {
            // The frame advances every 80 * 10000 clock units since launch and wraps over the
            // bird's frame count.
            return (int)((GameClock.Now - previousLaunchTime) / (80 * 10000L)) % TextureStatic.GetFrames(ImageType.Bird);
        }

        #endregion

        #region Drawing

        public override void Draw() {
            if (!GameWorld.EnableDarkWorlds) return;
            if (!HubWorld.IsPlayerOnTheBridge()) return;
            if (!IsOn()) return;

            base.Draw();
            int frame = GetFrame();
            // A negative elapsed-time quotient gives a negative frame, which is skipped.
            if (frame < 0) return;
            Drawer.Draw(TextureStatic.Get(ImageType.Bird, frame), GameWorld.player.body.Position + positionOffsetRelativeToPlayer, TextureStatic.GetClipRectangle(ImageType.Bird, frame), Color.White, 0, TextureStatic.GetOrigin(ImageType.Bird, frame), .5f, SpriteEffects.None, LayerDepth);
        }

        #endregion
    }
}
