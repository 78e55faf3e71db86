/*
 * Enters real levels through the loading screen and checks how each starts and runs. The player
 * must stand on static ground and every dynamic body must lie within the level. A fixed run of
 * walking, rotating and rewinding must leave the player in the same level. Three further tests
 * check single levels: the key's height in the mirrored World1Level2, the World1 hub hallway's
 * gravity limits, and World3Level5's middle bar keeping the player at one height.
 */
using System.Linq;
using FarseerPhysics.Collision;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using TheBridge.GameElements;
using TheBridge.LevelObjects.Gravity;
using TheBridge.LevelObjects.Mechanics.Enums;
using TheBridge.LevelObjects.PhysicalObjects;
using TheBridge.Levels;
using TheBridge.Levels.Enums;
using TheBridge.Mathematics;
using TheBridge.Screens;
using Xunit;

namespace TheBridge.Tests
{
    /// <summary>
    /// Every present level, entered as a door enters it, starts with the player standing and every
    /// body it placed still in it, and runs under walking, rotating and rewinding.
    /// </summary>
    [Collection("GameWorld")]
    public class LevelRunTests
    {
        [Fact]
        public void EachPresentLevelRunsAfterEnteringItThroughTheLoadingScreen()
        {
            _ = TestGame.Game;
            // Frame i holds inputs[i / 20]: frames 0 to 19 hold A, 20 to 39 Left, 40 to 59 D with
            // Right, and 60 to 79 Space.
            Keys[][] inputs = { new[] { Keys.A }, new[] { Keys.Left }, new[] { Keys.D, Keys.Right }, new[] { Keys.Space } };
            foreach (LevelTitle title in new[] { LevelTitle.World1Level2, LevelTitle.World2Level2, LevelTitle.World2Level6, LevelTitle.World3Level5,
                LevelTitle.World4Level1, LevelTitle.World4Level2, LevelTitle.World4Level3, LevelTitle.World4Level5, LevelTitle.World4Level6 })
            {
                Level level = TestGame.EnterThroughLoadingScreen(title);
                // After the level's settling steps the player stands on its ground, and no key,
                // ball or block has left the level: past the box of its ground, or into a region
                // that ends a fall.
                Assert.True(GameWorld.player.state != PlayerState.Falling && GameWorld.player.body.LinearVelocity.Length() < 5 && StandsOnGround(GameWorld.player.body), title + ": the player doesn't stand");
                foreach (var dynamicBody in level.DynamicBodies)
                    Assert.True(IsInLevel(level, dynamicBody.body.Position), title + ": " + dynamicBody.GetType().Name + " left the level, at " + dynamicBody.body.Position);
                for (int i = 0; i < 80; i++)
                {
                    TestGame.Hold(inputs[i / 20]);
                    TestGame.Step();
                }
                TestGame.Hold();
                // Assert.Same requires the very Level instance entered, so the run must not have
                // taken the player to another level or a new copy.
                Assert.Same(level, GameWorld.player.level);
            }
        }

        static bool StandsOnGround(Body body)
        {
            // Only contacts with static bodies that are actually touching count, not those whose
            // boxes merely overlap.
            for (ContactEdge edge = body.ContactList; edge != null; edge = edge.Next)
                if (edge.Other.IsStatic && edge.Contact.IsTouching())
                    return true;
            return false;
        }

        static bool IsInLevel(Level level, Vector2 position)
        {
            // The box starts inverted, so the first fixture's box sets it. Disabled and non-static
            // bodies never widen it.
            Vector2 min = new Vector2(float.MaxValue), max = new Vector2(float.MinValue);
            foreach (Body body in level.physicsSimulator.BodyList.Where(b => b.IsStatic && b.Enabled))
                foreach (Fixture fixture in body.FixtureList)
                {
                    AABB box;
                    fixture.GetAABB(out box, 0);
                    min = Vector2.Min(min, box.LowerBound);
                    max = Vector2.Max(max, box.UpperBound);
                }
            // A key may hang a cell or two above its ground.
            Vector2 margin = new Vector2(500);
            // Clamp leaves the position unchanged only inside the widened box on both axes. For
            // ground spanning x 0 to 4000, x from -500 to 4500 passes.
            return Vector2.Clamp(position, min - margin, max + margin) == position &&
                !level.LevelObjects.OfType<FallToInfinityRegion>().Any(region => region.IsInsideRegion(ref position));
        }

        [Fact]
        public void TheMirroredWorld1Level2sVeilHoldsItsKeyUnderTheMiddleRowWhereTheLevelPlacesIt()
        {
            // Dark worlds are on only for this test, and finally turns them off even when it
            // fails.
            GameWorld.EnableDarkWorlds = true;
            try
            {
                Level level = TestGame.EnterLevel(120);
                Key key = level.DynamicBodies.OfType<Key>().Single();
                Assert.InRange(key.body.Position.Y, 600f, 620f); // the row's underside is at 600, the floor at 890
            }
            finally
            {
                GameWorld.EnableDarkWorlds = false;
            }
        }

        [Fact]
        public void HallwayGravityTurnsBothWaysOnlyWithinItsBand()
        {
            _ = TestGame.Game;
            TestGame.Hold();
            LevelManager.SwitchToLevel(LevelTitle.World1Hub);
            // Waits up to 3000 steps for the hub to be on screen with no loading screen left.
            Assert.True(TestGame.RunUntil(() => GameWorld.screens.OfType<World1Hub>().Any() && !GameWorld.screens.OfType<LoadingScreen>().Any(), 3000));
            Level hallway = GameWorld.screens.OfType<World1Hub>().Single();
            // The condition never holds, so each key is held for exactly 180 steps; plane 0's
            // gravity angle must then lie within 0.015 of that key's edge. The Right run starts
            // where the Left run stopped.
            foreach (var (key, edge) in new[] { (Keys.Left, 4.7624f), (Keys.Right, 4.6624f) })
            {
                TestGame.Hold(key);
                TestGame.RunUntil(() => false, 180);
                Vector2 gravity = hallway.physicsSimulator.Gravity[0];
                Assert.InRange(RotationHelper.Vector2ToAngle(gravity.X, gravity.Y), edge - 0.015f, edge + 0.015f);
            }
            TestGame.Hold();
        }

        [Fact]
        public void World3Level5sMiddleBarHoldsThePlayerWalkingAlongItPastItsPairedTriggerRegions()
        {
            _ = TestGame.Game;
            TestGame.EnterThroughLoadingScreen(LevelTitle.World3Level5);
            // Waits up to 3000 steps until the player can move before walking starts.
            Assert.True(TestGame.RunUntil(() => GameWorld.player.CanMove(), 3000));
            float y = GameWorld.player.body.Position.Y;
            TestGame.Hold(Keys.D);
            // Walking stops past x 1000 or after a vertical drift of more than 20, within 400
            // steps. The result isn't asserted, so the height check below decides.
            Assert.True(TestGame.RunUntil(() => GameWorld.player.body.Position.X > 1000 || System.Math.Abs(GameWorld.player.body.Position.Y - y) > 20, 400));
            TestGame.Hold();
            Assert.InRange(GameWorld.player.body.Position.Y, y - 20, y + 20);
        }
    }
}
