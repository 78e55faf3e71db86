/*
 * Covers level layout and progression. It checks grid-to-world conversion on 178-unit cells, that
 * each level leads back to its world's hallway, and which level each hallway door builds. It also
 * checks when the mirrored-worlds unlocker appears, that wins and awards survive a save and
 * reload, and a World4Level2 run driven by held keys. Most tests start from a fresh save through
 * TestGame, so no beaten level or door state carries over between tests.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using TheBridge.Awards;
using TheBridge.GameElements;
using TheBridge.LevelObjects.Mechanics;
using TheBridge.LevelObjects.Mechanics.Enums;
using TheBridge.Levels;
using TheBridge.Levels.Enums;
using TheBridge.Rendering;
using TheBridge.Storage;
using Xunit;

namespace TheBridge.Tests
{
    [Collection("GameWorld")]
    public class LevelsTests
    {
        /// <summary>
        /// The levels that SwitchToLevelWithoutLoader builds as themselves; a door to any other
        /// title gives back its hallway instead.
        /// </summary>
        private static readonly LevelTitle[] PresentLevels =
        {
            LevelTitle.World1Level2, LevelTitle.World2Level2, LevelTitle.World2Level6, LevelTitle.World3Level5, LevelTitle.World4Level1,
            LevelTitle.World4Level2, LevelTitle.World4Level3, LevelTitle.World4Level5, LevelTitle.World4Level6
        };
        /// <summary>
        /// One hallway per world, in world order.
        /// </summary>
        private static readonly LevelTitle[] Hallways = { LevelTitle.World1Hub, LevelTitle.World2Hub, LevelTitle.World3Hub, LevelTitle.World4Hub };
        /// <summary>
        /// Extent of a box type's outline: maximum minus minimum of the vertices on each axis.
        /// </summary>
        private static Vector2 Size(BoxType boxType)
        {
            var vertices = BoxStatic.Get(boxType);
            return new Vector2(vertices.Max(v => v.X) - vertices.Min(v => v.X), vertices.Max(v => v.Y) - vertices.Min(v => v.Y));
        }

        [Fact]
        public void GridPositionsAndBoxesUseTheCellOf178Units()
        {
            BoxStatic.Load();
            // Grid units scale by 178: 4.5 × 178 = 801 and 3 × 178 = 534.
            Assert.Equal(new Vector2(801f, 534f), BoxStatic.FromGridPosition(4.5f, 3));
            // A 2-by-1 box is 356 by 178, a 1-by-half box is 178 by 89, and 15 by 15 is 2670 on
            // each side.
            Assert.Equal(new Vector2(356f, 178f), Size(BoxType.box2by1));
            Assert.Equal(new Vector2(178f, 89f), Size(BoxType.box1byp5));
            Assert.Equal(new Vector2(2670f, 2670f), Size(BoxType.box15by15));
        }

        [Fact]
        public void EachPresentLevelLeadsBackToItsWorldsHallway()
        {
            // The expected list pairs with PresentLevels entry by entry: World1Level2 goes to
            // World1Hub, both World2 levels to World2Hub, and so on.
            Assert.Equal(
                new[] { LevelTitle.World1Hub, LevelTitle.World2Hub, LevelTitle.World2Hub, LevelTitle.World3Hub, LevelTitle.World4Hub, LevelTitle.World4Hub, LevelTitle.World4Hub, LevelTitle.World4Hub, LevelTitle.World4Hub },
                PresentLevels.Select(LevelManager.GetNextLevel));
            // A hallway has no next level of its own.
            Assert.Equal(LevelTitle.Null, LevelManager.GetNextLevel(LevelTitle.World1Hub));
        }

        [Fact]
        public void EveryHallwayDoorBuildsALevelAndAnAbsentOneGivesTheHallway()
        {
            TestGame.NewSave("levels-");
            foreach (LevelTitle hallway in Hallways)
            {
                // The first Goal in a hallway is skipped; the remaining six are taken as the
                // world's level doors and their target titles.
                var doors = (LevelManager.SwitchToLevelWithoutLoader(hallway) as Level).LevelObjects.OfType<Goal>().Skip(1).Select(g => g.nextLevel).ToList();
                Assert.Equal(6, doors.Count);
                foreach (LevelTitle door in doors)
                {
                    Level level = LevelManager.SwitchToLevelWithoutLoader(door) as Level;
                    // A door to a present level builds that level; a door to any other level
                    // builds the hallway again.
                    Assert.Equal(PresentLevels.Contains(door) ? door : hallway, level.levelTitle);
                }
            }
        }

        [Fact]
        public void AfterTheWinTheWorld3HallwayOffersTheMirroredWorldsOnlyOnceWorlds1And2AreBeatenMirrored()
        {
            TestGame.NewSave("levels-");
            // GameWorld's flags are static and shared by the whole collection, so the finally
            // block turns both off again whatever the asserts do.
            GameWorld.HasWonGame = true;
            try
            {
                // Wins recorded while EnableDarkWorlds is on count as mirrored wins; it is
                // switched off again before the hallway is built.
                GameWorld.EnableDarkWorlds = true;
                for (LevelTitle title = LevelTitle.World1Level1; title <= LevelTitle.World1Level6; title++)
                    LevelManager.RecordWinLevel(title);
                GameWorld.EnableDarkWorlds = false;
                // With only World 1 beaten mirrored, the World3 hallway has no unlocker.
                Assert.Empty((LevelManager.SwitchToLevelWithoutLoader(LevelTitle.World3Hub) as Level).LevelObjects.OfType<DarkLevelsUnlocker>());

                GameWorld.EnableDarkWorlds = true;
                for (LevelTitle title = LevelTitle.World2Level1; title <= LevelTitle.World2Level6; title++)
                    LevelManager.RecordWinLevel(title);
                GameWorld.EnableDarkWorlds = false;
                // Once World 2 is beaten mirrored as well, exactly one unlocker appears.
                Assert.Single((LevelManager.SwitchToLevelWithoutLoader(LevelTitle.World3Hub) as Level).LevelObjects.OfType<DarkLevelsUnlocker>());
            }
            finally
            {
                GameWorld.EnableDarkWorlds = false;
                GameWorld.HasWonGame = false;
            }
        }

        [Fact]
        public void AWinIsSavedReadBackAndOpensTheNextDoor()
        {
            TestGame.NewSave("levels-");
            LevelManager.RecordWinLevel(LevelTitle.World4Level1);
            Assert.True(LevelTimesManager.HasBeatenLevel(LevelTitle.World4Level1, false));

            // A new saver, a fresh Load, Reset and MakeSureSaveIsFresh rebuild the state from
            // storage as a restart would, so the check below proves the win was written to the
            // save.
            GameWorld.gameSaver = new GameSaver(GameWorld.GameTitle);
            GameWorld.gameSaver.Update();
            LevelTimesManager.Load();
            LevelManager.Reset();
            LevelManager.MakeSureSaveIsFresh();
            Assert.True(LevelTimesManager.HasBeatenLevel(LevelTitle.World4Level1, false));

            var doors = (LevelManager.SwitchToLevelWithoutLoader(LevelTitle.World4Hub) as Level).LevelObjects.OfType<Goal>().ToList();
            // Index 0 is the Goal the hallway test skips, so doors[n] is the door of the world's
            // nth level: beating level 1 opens door 2 and leaves door 3 shut.
            Assert.True(doors[2].IsOpen);
            Assert.False(doors[3].IsOpen);
        }

        [Fact]
        public void World4Level2IsWonThroughItsDoorWithTheKeysAndOpensTheNextDoor()
        {
            // A save that has beaten World4Level1, which opens World4Level2's door.
            TestGame.NewSave("levels-");
            LevelManager.RecordWinLevel(LevelTitle.World4Level1);
            Level level = TestGame.EnterThroughLoadingScreen(LevelTitle.World4Level2);
            // The player must settle to Idle (within 3000 frames) before any key is held.
            Assert.True(TestGame.RunUntil(() => GameWorld.player.state == PlayerState.Idle, 3000));

            // The player starts on the wall up and left of him, the open door stands on the wall to
            // his right: the left arrow turns gravity through up until it points at that wall.
            TestGame.Hold(Keys.Left);
            // Gravity counts as turned once its X component is positive and its Y is within 20 of
            // zero, that is, pointing right at the door's wall.
            Assert.True(TestGame.RunUntil(() => level.physicsSimulator.Gravity[0].X > 0 && Math.Abs(level.physicsSimulator.Gravity[0].Y) < 20, 1000));
            TestGame.Hold(Keys.W);
            // With gravity on the door's wall, holding W must win the level within 600 frames.
            Assert.True(TestGame.RunUntil(() => LevelTimesManager.HasBeatenLevel(LevelTitle.World4Level2, false), 600));
            // Called with no keys, Hold releases everything.
            TestGame.Hold();

            // After the win the game moves to the World4 hallway screen, where the next door is
            // now open and the one after it is still shut.
            Assert.True(TestGame.RunUntil(() => GameWorld.screens.OfType<Level>().Any(l => l.levelTitle == LevelTitle.World4Hub), 3000));
            var doors = GameWorld.screens.OfType<Level>().Single(l => l.levelTitle == LevelTitle.World4Hub).LevelObjects.OfType<Goal>().ToList();
            Assert.True(doors[3].IsOpen);
            Assert.False(doors[4].IsOpen);
        }

        [Fact]
        public void AnAwardWonOnceIsNotShownAgainAfterAReload()
        {
            TestGame.NewSave("levels-");
            AwardManager.Earn(AwardType.ChapterI);
            AwardManager.Update();
            // The first time an award is earned, the next Update shows its notification.
            Assert.True(AwardManager.IsShowingNotification);

            // This replays a restart so that hasWonAward comes back from the save; the Awards
            // array is indexed by the enum value minus one.
            AwardManager.Initiallize();
            LevelTimesManager.Load();
            GameWorld.gameSaver = new GameSaver(GameWorld.GameTitle);
            GameWorld.gameSaver.Update();
            LevelManager.Reset();
            LevelManager.MakeSureSaveIsFresh();
            Assert.True(AwardManager.Awards[(int)AwardType.ChapterI - 1].hasWonAward);
            AwardManager.Earn(AwardType.ChapterI);
            AwardManager.Update();
            // Earning an award the save already holds shows no notification.
            Assert.False(AwardManager.IsShowingNotification);
        }
    }
}
