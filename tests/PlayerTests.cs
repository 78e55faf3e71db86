using System.Collections.Generic;
using System.Reflection;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using TheBridge.Clock;
using TheBridge.GameElements;
using TheBridge.LevelObjects.Mechanics;
using TheBridge.LevelObjects.Mechanics.Enums;
using TheBridge.LevelObjects.PhysicalObjects;
using TheBridge.LevelObjects.Platforms.Death;
using TheBridge.LevelObjects.Platforms.Standard;
using TheBridge.Levels;
using TheBridge.Levels.Enums;
using TheBridge.Rendering;
using TheBridge.Screens;
using Xunit;

namespace TheBridge.Tests
{
    /// <summary>
    /// The player in the first level of world 1 (on its floor, or held round its round block by its
    /// retention region), its hallway or the level a test names, driven through the keyboard and the
    /// game's controller, frame by frame in GameWorld.Update's order, on a clock that moves one
    /// sixtieth of a second a frame.
    /// </summary>
    [Collection("GameWorld")]
    public class PlayerTests : System.IDisposable
    {

        /// <summary>
        /// Leaves no level or held key behind for the next class's first game frame.
        /// </summary>
        public void Dispose()
        {
            TestGame.Hold();
            GameWorld.screens.Clear();
        }

        /// <summary>
        /// Enters the level, draws the player in and lets him settle.
        /// </summary>
        static Level Start(out Player player)
        {
            Level level = TestGame.EnterLevel(240);
            player = GameWorld.player;
            Assert.Equal(PlayerState.Idle, player.state);
            return level;
        }

        [Fact]
        public void WalksRightFacingRightThenComesToRestIdle()
        {
            Level level = Start(out Player player);
            player.FacingRight = false;
            float startX = player.body.Position.X;

            TestGame.Hold(Keys.D);
            TestGame.RunLevel(level, 40);
            Assert.True(player.body.Position.X > startX + 60);
            Assert.True(player.FacingRight);
            Assert.Equal(PlayerState.Walking, player.state);

            TestGame.Hold();
            TestGame.RunLevel(level, 60);
            Assert.Equal(PlayerState.Idle, player.state);
            Assert.True(player.body.LinearVelocity.Length() < 5);
        }

        [Fact]
        public void WalksAcrossTheJoinOfTwoHallwayFloorBoxesBothWays()
        {
            LevelManager.PreviousLevelReset = LevelTitle.Null; // not out of a level's door: he starts by the home door
            Level level = TestGame.EnterLevel(240, LevelTitle.World1Hub);
            Player player = GameWorld.player;
            float join = BoxStatic.FromGridPosition(2.5f, 2).X; // the floor boxes (2,2) and (3,2) of the hallway meet here
            Assert.True(player.body.Position.X < join - 60);

            TestGame.Hold(Keys.D);
            TestGame.RunLevel(level, 60);
            Assert.True(player.body.Position.X > join + 60);

            TestGame.Hold(Keys.A);
            TestGame.RunLevel(level, 70);
            Assert.True(player.body.Position.X < join - 60);
        }

        [Fact]
        public void AfterAQuarterTurnOfGravityWalkingFollowsTheWallItLandsOn()
        {
            Level level = Start(out Player player);
            // The level's block would fall left too, land on his head and pin him to the wall.
            foreach (DynamicBody body in level.DynamicBodies)
                if (body is Block)
                    body.body.Enabled = false;
            // Gravity turns from down to left; the player falls onto the level's left wall.
            level.physicsSimulator.RotateGravity(MathHelper.PiOver2, GravityPlane.Normal);
            TestGame.RunLevel(level, 120);
            Assert.Equal(PlayerState.Idle, player.state);
            Vector2 landed = player.body.Position;

            TestGame.Hold(Keys.A); // left of a player standing on the left wall is up the screen
            TestGame.RunLevel(level, 40);
            Assert.True(player.body.Position.Y < landed.Y - 60);
            Assert.True(System.Math.Abs(player.body.Position.X - landed.X) < 10);
            Assert.False(player.FacingRight);
        }

        [Fact]
        public void WalksAlongTheTopOfWorld4Level6sRoughSlidingBlock()
        {
            Level level = TestGame.EnterLevel(60, LevelTitle.World4Level6);
            Player player = GameWorld.player;
            Block block = (Block)level.DynamicBodies.Find(body => body is Block);
            // The level gives the block a friction of 1000.4; it rests at its left stop, its top at 1253.
            player.body.Position = new Vector2(560f, 1200f);
            player.body.LinearVelocity = Vector2.Zero;
            TestGame.RunLevel(level, 60);
            Assert.Equal(PlayerState.Idle, player.state);
            float along = player.body.Position.X - block.body.Position.X;

            TestGame.Hold(Keys.D);
            TestGame.RunLevel(level, 40);
            Assert.True(player.body.Position.X - block.body.Position.X > along + 60f);
        }

        [Fact]
        public void HeldByWorld1Level2sRetentionRegionHeWalksRoundItsRoundBlockOntoItsTop()
        {
            Level level = Start(out Player player);
            // Gravity up: he stands under the row of blocks, just left of the round block's region.
            level.physicsSimulator.Gravity[0] = new Vector2(0f, -500f);
            player.body.Position = new Vector2(680f, 650f);
            TestGame.RunLevel(level, 30);
            TestGame.Hold(Keys.A);
            Assert.True(TestGame.RunUntil(() => player.body.Position.Y < 400f && player.body.Position.X < 770f, 300));
            Assert.True(player.AverageVector.Y > 0f);
        }

        [Fact]
        public void WalksLeftFromWorld1Level2sRoundBlockOntoTheSquareBlockBesideIt()
        {
            Level level = Start(out Player player);
            player.body.Position = new Vector2(760f, 350f); // on the round block's top, at 400
            TestGame.RunLevel(level, 60);
            TestGame.Hold(Keys.A);
            TestGame.RunLevel(level, 60);
            Assert.InRange(player.body.Position.X, 440f, 600f); // on the square block, from 440 to 640
            Assert.InRange(player.body.Position.Y, 340f, 360f);
        }

        [Fact]
        public void WithGravityAtASlantIntoWorld2Level6sSlotHeSlidesIntoIt()
        {
            Level level = TestGame.EnterLevel(60, LevelTitle.World2Level6);
            Player player = GameWorld.player;
            foreach (DynamicBody body in level.DynamicBodies)
                if (body is DeathBall)
                    body.body.Enabled = false;
            // Gravity up, 30 degrees toward the left column: he lies on its face, under the beam's end.
            level.physicsSimulator.Gravity[0] = new Vector2(-250f, -433f);
            player.body.Position = new Vector2(130f, 365f);
            TestGame.RunLevel(level, 240);
            Assert.True(player.body.Position.Y < 320f); // into the slot, from 348 up to 308, between 89 and 135
        }

        [Fact]
        public void ADeathBallErasesThePlayerAndTheLevelOverScreenFollows()
        {
            Level level = Start(out Player player);
            DeathBall ball = new DeathBall(level, 0.5f, player.body.Position + new Vector2(60, 0), 0f, GravityPlane.Normal);
            level.DynamicBodies.Add(ball);
            level.LevelObjects.Add(ball);

            TestGame.RunLevel(level, 1);
            Assert.Equal(PlayerState.Dying, player.state);
            Assert.False(player.CanMove());

            TestGame.RunLevel(level, 120);
            Assert.Contains(GameWorld.screens, screen => screen is LevelOverScreen);
        }

        [Fact]
        public void RewindingReturnsThePlayerToAnEarlierPositionAndState()
        {
            Level level = Start(out Player player);
            TestGame.Hold(Keys.D);
            TestGame.RunLevel(level, 30);
            Vector2 earlier = player.body.Position;
            long earlierTime = GameClock.BacktrackNow;
            TestGame.RunLevel(level, 30);
            TestGame.Hold();
            TestGame.RunLevel(level, 60);
            Assert.Equal(PlayerState.Idle, player.state);

            TestGame.Hold(Keys.Space);
            TimeBacktracker.Begin();
            while (TimeBacktracker.IsActive() && GameClock.BacktrackNow > earlierTime)
                TestGame.RunLevel(level, 1);

            Assert.True(Vector2.Distance(earlier, player.body.Position) < 10);
            Assert.Equal(PlayerState.Walking, player.state);
            TestGame.Hold();
        }

        [Fact]
        public void ASleepingPlayerSleepsUntilWokenThenWakesToIdle()
        {
            Level level = Start(out Player player);
            player.EnterSleep();
            TestGame.RunLevel(level, 120);
            Assert.Equal(PlayerState.Sleeping, player.state);
            Assert.False(player.CanMove());

            player.WakeUp();
            Assert.Equal(PlayerState.WakingUp, player.state);
            TestGame.RunLevel(level, 600);
            Assert.Equal(PlayerState.Idle, player.state);
        }
    }
}
