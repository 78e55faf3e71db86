using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using TheBridge.Clock;
using TheBridge.GameElements;
using TheBridge.LevelObjects.Mechanics.Enums;
using TheBridge.Levels;
using TheBridge.Levels.Enums;
using TheBridge.Levels.Hub;
using TheBridge.Screens;
using Xunit;

namespace TheBridge.Tests
{
    /// <summary>The game as the program starts it: start screen, hub, pause menu, level switching.</summary>
    [Collection("GameWorld")]
    public class StartTests
    {
        static bool Has<T>()
        {
            return GameWorld.screens.Any(s => s is T && !s.Disposed);
        }

        [Fact]
        public void StartScreenLeadsIntoTheHubWithThePlayerAndPauseResumes()
        {
            _ = TestGame.Game;
            TestGame.Hold();
            GameWorld.screens.Clear();
            GameWorld.screens.Play(new StartScreen());
            TestGame.Step();
            Assert.True(Has<StartScreen>());

            Assert.True(TestGame.RunUntil(() => !Has<StartScreen>() && Has<HubWorld>(), 3000));
            Level hub = GameWorld.screens.OfType<HubWorld>().Single();
            Assert.Same(hub, GameWorld.player.level);
            // A new save starts asleep under the apple tree; rocking the tree with the gravity keys
            // drops the apple that wakes him, and then he walks. The keys change every two thirds of a
            // second (some 40 updates), whatever the number of updates a slow machine runs a step.
            Assert.Equal(PlayerState.Sleeping, GameWorld.player.state);
            for (int i = 0; GameWorld.player.state == PlayerState.Sleeping; i++)
            {
                Assert.True(i < 3000, "the player never woke");
                TestGame.Hold(GameClock.DTNow / 6666667 % 2 == 0 ? Keys.Left : Keys.Right);
                TestGame.Step();
            }
            TestGame.Hold();
            Assert.True(TestGame.RunUntil(() => GameWorld.player.CanMove(), 1200));
            float x = GameWorld.player.body.Position.X;
            TestGame.Hold(Keys.D);
            TestGame.RunUntil(() => false, 60);
            TestGame.Hold();
            Assert.True(GameWorld.player.body.Position.X > x + 50);

            TestGame.Hold(Keys.Escape);
            TestGame.Step();
            TestGame.Hold();
            Assert.True(TestGame.RunUntil(() => Has<PauseScreen>(), 60));
            PauseScreen pause = GameWorld.screens.OfType<PauseScreen>().Single();
            Assert.Equal(0, pause.menu.CurrentSelected);
            TestGame.Hold(Keys.Enter);
            TestGame.Step();
            TestGame.Hold();
            Assert.True(TestGame.RunUntil(() => !Has<PauseScreen>(), 300));
            Assert.Contains(hub, GameWorld.screens);
        }

        [Fact]
        public void OnceWorld1IsBeatenTurningGravityTakesThePlayerUpstairsInTheHubAndThroughTheWorld2Door()
        {
            // A save in which World 1 is beaten and the hub was visited last: the game starts there,
            // beside the World 1 door on the ground floor.
            _ = TestGame.Game;
            TestGame.NewSave("hub-");
            try
            {
                for (LevelTitle title = LevelTitle.World1Level1; title <= LevelTitle.World1Level6; title++)
                    LevelManager.RecordWinLevel(title);
                LevelManager.RecordVisitLevel(LevelTitle.HubWorldConfigurationAfterWorld1);
                TestGame.Hold();
                GameWorld.screens.Clear();
                GameWorld.screens.Play(new StartScreen());
                Assert.True(TestGame.RunUntil(() => !Has<StartScreen>() && Has<HubWorld>() && GameWorld.player.CanMove(), 3000));
                HubWorld hub = GameWorld.screens.OfType<HubWorld>().Single();
                Func<Vector2> down = () => Vector2.Normalize(hub.physicsSimulator.Gravity[0]);
                Func<Vector2> at = () => GameWorld.player.body.Position;

                // Gravity turned round by the right wall takes him up it to the underside of the upper
                // floor; along it, up through the opening by the left wall to the ceiling; turned back
                // through the right wall, down onto the upper floor, and left to the World 2 door.
                TestGame.Hold(Keys.D);
                Assert.True(TestGame.RunUntil(() => at().X > 880, 100));
                TestGame.Hold(Keys.Right);
                Assert.True(TestGame.RunUntil(() => down().Y < -0.999f, 400));
                TestGame.Hold(Keys.D);
                Assert.True(TestGame.RunUntil(() => at().Y < 100, 400));
                TestGame.Hold(Keys.Left);
                Assert.True(TestGame.RunUntil(() => down().Y > 0.9995f, 400));
                TestGame.Hold();
                TestGame.RunUntil(() => false, 60);
                Assert.InRange(at().Y, 270, 280);
                TestGame.Hold(Keys.A);
                Assert.True(TestGame.RunUntil(() => at().X < 850, 100));
                TestGame.Hold();
                TestGame.RunUntil(() => false, 10);
                TestGame.Hold(Keys.W);
                Assert.True(TestGame.RunUntil(() => Has<World2Hub>() && !Has<LoadingScreen>(), 3000));
                TestGame.Hold();
            }
            finally
            {
                TestGame.NewSave("blank-");
            }
        }

        [Fact]
        public void SwitchingToALevelLoadsItThroughTheLoadingScreen()
        {
            _ = TestGame.Game;
            TestGame.Hold();
            LevelManager.SwitchToLevel(LevelTitle.World4Level1);
            Assert.True(TestGame.RunUntil(() => Has<LoadingScreen>(), 60));
            Assert.True(TestGame.RunUntil(() => Has<World4Level1>(), 3000));
            // The loading screen waits for the continue input once the level is loaded.
            TestGame.Hold(Keys.Enter);
            TestGame.Step();
            TestGame.Hold();
            Assert.True(TestGame.RunUntil(() => !Has<LoadingScreen>(), 1000));
            Assert.Same(GameWorld.screens.OfType<World4Level1>().Single(), GameWorld.player.level);
        }
    }
}
