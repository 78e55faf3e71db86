using System.Linq;
using Microsoft.Xna.Framework.Input;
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
            GameWorld game = TestGame.Game;
            TestGame.Hold();
            GameWorld.screens.Clear();
            GameWorld.screens.Play(new StartScreen());
            TestGame.Step();
            Assert.True(Has<StartScreen>());

            Assert.True(TestGame.RunUntil(() => !Has<StartScreen>() && Has<HubWorld>(), 3000));
            Level hub = GameWorld.screens.OfType<HubWorld>().Single();
            Assert.Same(hub, GameWorld.player.level);
            // A new save starts asleep under the apple tree; rocking the tree with the gravity keys
            // drops the apple that wakes him, and then he walks.
            Assert.Equal(PlayerState.Sleeping, GameWorld.player.state);
            for (int i = 0; GameWorld.player.state == PlayerState.Sleeping; i++)
            {
                Assert.True(i < 3000, "the player never woke");
                TestGame.Hold(i / 40 % 2 == 0 ? Keys.Left : Keys.Right);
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
        public void SwitchingToALevelLoadsItThroughTheLoadingScreen()
        {
            GameWorld game = TestGame.Game;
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
