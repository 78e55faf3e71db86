/*
 * Runs vortices, gravity-plane controllers, buttons, Escherian regions, a key and a chain frame by
 * frame inside a real level, and checks positions, states and collision filters. Each test enters
 * the level with Start and puts its objects in through Add, which resets them and places them at
 * the front of the level's lists. It then steps frames with TestGame.RunLevel and inspects the
 * bodies. Rewinds go through RewindTo, or the same steps written out: hold Space, begin
 * TimeBacktracker, step frames, release the key. The player, clock and keyboard are shared game
 * state, so held keys are released after each use.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using TheBridge.Audio;
using TheBridge.Audio.Enums;
using TheBridge.Clock;
using TheBridge.GameElements;
using TheBridge.LevelObjects;
using TheBridge.LevelObjects.Gravity;
using TheBridge.LevelObjects.Mechanics;
using TheBridge.LevelObjects.PhysicalObjects;
using TheBridge.LevelObjects.Platforms.Death;
using TheBridge.LevelObjects.Platforms.Standard;
using TheBridge.Levels;
using TheBridge.Levels.LevelActionDelegates;
using TheBridge.Rendering;
using Xunit;

namespace TheBridge.Tests
{
    /// <summary>
    /// Vortex, gravity plane, button, Escherian region and chain placed into the first level of
    /// world 1, away from its geometry, and run frame by frame in GameWorld.Update's order.
    /// </summary>
    [Collection("GameWorld")]
    public class LevelObjectsTests
    {
        /// <summary>
        /// Objects are placed relative to this point so they meet only each other. Y grows downward
        /// here: a ball falling freely ends with a larger Y.
        /// </summary>
        static readonly Vector2 Far = new Vector2(-20000f, -20000f);

        /// <summary>
        /// Steps one frame at a time, so it stops on the first frame whose clock is at or before
        /// time. It also stops if the backtracker ends by itself first, which keeps the loop
        /// finite.
        /// </summary>
        static void RewindTo(Level level, long time)
        {
            // Space is held before Begin and released only after the loop, so every stepped frame
            // sees it down.
            TestGame.Hold(Keys.Space);
            TimeBacktracker.Begin();
            while (TimeBacktracker.IsActive() && GameClock.BacktrackNow > time)
                TestGame.RunLevel(level, 1);
            TestGame.Hold();
        }

        static Level Start()
        {
            return TestGame.EnterLevel(120);
        }

        /// <summary>
        /// Puts an object into the level in front of the player, as Level.Reset would have; buttons,
        /// like the levels' own, are level objects only.
        /// </summary>
        static T Add<T>(Level level, T levelObject) where T : LevelObject
        {
            // Reset runs before the level sees the object, so it starts from its initial state.
            levelObject.Reset();
            level.LevelObjects.Insert(0, levelObject);
            if (levelObject is DynamicBody && !(levelObject is Button))
                level.DynamicBodies.Insert(0, levelObject as DynamicBody);
            return levelObject;
        }

        static DeathBall Ball(Level level, Vector2 position, GravityPlane plane)
        {
            // With NeverKillPlayer set, the tests only watch how the ball moves.
            DeathBall ball = Add(level, new DeathBall(level, .5f, position, 0f, plane));
            ball.NeverKillPlayer = true;
            return ball;
        }

        static Vertices Square(float half)
        {
            // Corners of a square with side 2 * half, centred on the origin. For example, half 300
            // spans from -300 to 300 on each axis, so a region built from it covers 600 by 600
            // around its position.
            return new Vertices(new[] { new Vector2(-half, -half), new Vector2(half, -half), new Vector2(half, half), new Vector2(-half, half) });
        }

        static bool Ignores(DynamicBody body, PhysicalBody other)
        {
            // Looks only at the first fixture of each body and reports whether body's filter skips
            // the other's fixture.
            return body.body.FixtureList[0].CollisionFilter.IsFixtureIgnored(other.body.FixtureList[0]);
        }

        [Fact]
        public void ABodyInsideAVortexIsPulledToItsCentreAndFallsWhenItIsOff()
        {
            Level level = Start();
            DeathBall ball = Ball(level, Far, GravityPlane.Normal);
            // The vortex centre sits 150 above the ball, so being pulled to it means the ball's Y
            // drops by more than 20 in 40 frames.
            Vortex vortex = Add(level, new Vortex(level, Far + new Vector2(0f, -150f), 400f, true));

            TestGame.RunLevel(level, 40);
            Assert.True(ball.body.Position.Y < Far.Y - 20f);

            // The ball is reset to its start with no velocity, so the second run measures gravity
            // alone: with the vortex off, the ball must fall more than 20.
            vortex.IsOn = false;
            ball.body.Position = Far;
            ball.body.LinearVelocity = Vector2.Zero;
            TestGame.RunLevel(level, 40);
            Assert.True(ball.body.Position.Y > Far.Y + 20f);
        }

        [Fact]
        public void AVortexTakesABallByItsOwnShapeAndPullsItStraightToItsCentre()
        {
            Level level = Start();
            // Beside the field, where the corners of its box but no part of the ball lie in it.
            DeathBall beside = Ball(level, Far + new Vector2(155.6f, 155.6f), GravityPlane.Normal);
            DeathBall inside = Ball(level, Far + new Vector2(0f, 100f), GravityPlane.Normal);
            Add(level, new Vortex(level, Far, 150f, true));

            TestGame.RunLevel(level, 40);
            // The ball beside the field keeps its X to one decimal and falls more than 175 in 40
            // frames, as under gravity alone. The inside ball stays on the centre's vertical line
            // and rises at least 20 from its start 100 below it.
            Assert.Equal(Far.X + 155.6f, beside.body.Position.X, 1);
            Assert.True(beside.body.Position.Y > Far.Y + 175f);
            Assert.Equal(Far.X, inside.body.Position.X, 1);
            Assert.True(inside.body.Position.Y < Far.Y + 80f);
        }

        [Fact]
        public void RotatingGravityInAControlRegionTurnsOnlyTheControllersPlaneAndItsBodies()
        {
            Level level = Start();
            DeathBall ball = Ball(level, Far, GravityPlane.PlaneA);
            Add(level, new GravityPlaneController(level, new Vector2(0f, 1f), GravityPlane.PlaneA, new DynamicBody[] { ball }));
            // The region is centred on the player, so the very first frame finds him inside, which
            // ContainsPlayer confirms.
            Add(level, new GravityPlaneControlRegion(level, Square(300f), GameWorld.player.body.Position));
            // The Normal plane's gravity is saved to show that turning PlaneA leaves it unchanged.
            Vector2 normal = level.physicsSimulator.Gravity[(int)GravityPlane.Normal];
            TestGame.RunLevel(level, 1);
            Assert.True(GravityPlaneController.ContainsPlayer);

            ball.body.Position = Far;
            ball.body.LinearVelocity = Vector2.Zero;
            TestGame.Hold(Keys.Left);
            // Holding Left for 60 frames turns PlaneA's gravity. It must gain more than 50
            // sideways while its length stays 500, so only its direction changes.
            TestGame.RunLevel(level, 60);
            TestGame.Hold();

            Vector2 plane = level.physicsSimulator.Gravity[(int)GravityPlane.PlaneA];
            Assert.Equal(normal, level.physicsSimulator.Gravity[(int)GravityPlane.Normal]);
            Assert.True(System.Math.Abs(plane.X) > 50f);
            Assert.Equal(500f, plane.Length(), 1);
            // The ball belongs to the controller, so it must drift more than 5 sideways under the
            // turned plane.
            Assert.True(System.Math.Abs(ball.body.Position.X - Far.X) > 5f);
        }

        [Fact]
        public void AButtonPressedByABlockRunsTheActiveActionAndTheInactiveOneWhenTheBlockIsGone()
        {
            Level level = Start();
            Vortex vortex = Add(level, new Vortex(level, Far + new Vector2(3000f, 0f), 100f, true));
            // The button's only action acts on the vortex. The asserts show the vortex ends off
            // while the button is down and on again once it is up.
            Button button = Add(level, new Button(level, .5f, new ILevelActionDelegate[] { new FieldEnablingDelegate(vortex) }, Far, 0f,
                ImageType.ButtonFront, ImageType.ButtonBack, ImageType.ButtonMiddle));
            // The block starts 150 above the button, so after 5 frames it has not yet pressed it.
            Block block = Add(level, new Block(level, .5f, Far + new Vector2(0f, -150f), 0f, ImageType.BlockCollide, ImageType.Blank, GravityPlane.Normal,
                new MovementSoundData(SoundType.WallMoving, SoundType.WallStop, 500f, 80f, 500f), 0f, 0f, 0f, 1f, Vector2.Zero, 178f, Color.Gray, .5f));
            TestGame.RunLevel(level, 5);
            Assert.True(button.ButtonIsUp());

            TestGame.RunLevel(level, 120);
            Assert.False(button.ButtonIsUp());
            Assert.False(vortex.IsOn);

            // Disabling the block and moving it 5000 away takes its weight off the button, and 180
            // frames let the button rise.
            block.body.Enabled = false;
            block.body.Position = Far + new Vector2(0f, 5000f);
            TestGame.RunLevel(level, 180);
            Assert.True(button.ButtonIsUp());
            Assert.True(vortex.IsOn);
        }

        [Fact]
        public void AnEscherianRegionGivesItsDepthAndCollisionsAndARewindRestoresTheEarlierOnes()
        {
            Level level = Start();
            Platform first = Add(level, new Platform(level, .2f, Far + new Vector2(5000f, 0f), 0f, ImageType.BlockCollide));
            Platform second = Add(level, new Platform(level, .2f, Far + new Vector2(-5000f, 0f), 0f, ImageType.BlockCollide));
            // Each platform lies 5000 to one side, in its own set. The two regions swap which set
            // the ball ignores.
            List<PhysicalBody> firstSet = new List<PhysicalBody> { first }, secondSet = new List<PhysicalBody> { second };
            Add(level, new EscherianTriggerRegion(level, Square(300f), Far, firstSet, secondSet, .3f, false, true));
            Add(level, new EscherianTriggerRegion(level, Square(300f), Far + new Vector2(2000f, 0f), secondSet, firstSet, .7f, false, true));
            DeathBall ball = Ball(level, Far, GravityPlane.Normal);

            TestGame.RunLevel(level, 20);
            // The first region, at Far, gives depth .3 and makes the ball ignore the second
            // platform but not the first.
            Assert.Equal(.3f, ball.LayerDepth);
            Assert.True(Ignores(ball, second));
            Assert.False(Ignores(ball, first));
            // The clock is recorded while the first region's depth and collision rules are in
            // force.
            long earlier = GameClock.BacktrackNow;

            ball.body.Position = Far + new Vector2(2000f, 0f);
            ball.body.LinearVelocity = Vector2.Zero;
            TestGame.RunLevel(level, 20);
            Assert.Equal(.7f, ball.LayerDepth);
            Assert.True(Ignores(ball, first));
            Assert.False(Ignores(ball, second));

            // Rewinding to the recorded time must restore depth .3 and the first region's
            // collision rules.
            RewindTo(level, earlier);
            Assert.Equal(.3f, ball.LayerDepth);
            Assert.True(Ignores(ball, second));
            Assert.False(Ignores(ball, first));
        }

        [Fact]
        public void AKeyRewoundToBeforeItsPickupIsUntakenAgain()
        {
            Level level = Start();
            // Single throws unless the level holds exactly one key.
            Key key = level.DynamicBodies.OfType<Key>().Single();
            long earlier = GameClock.BacktrackNow;
            key.ForceCloseDistance = true;
            // Runs at most 300 frames and stops on the frame the key is taken.
            for (int i = 0; i < 300 && !key.HasBeenPickedUp; i++)
                TestGame.RunLevel(level, 1);
            Assert.True(key.HasBeenPickedUp);
            key.ForceCloseDistance = false;

            // A long frame, a hitch while rewinding, takes the rewind past the whole glide at once.
            TestGame.Hold(Keys.Space);
            TimeBacktracker.Begin();
            GameClock.BacktrackNow = earlier;
            TestGame.RunLevel(level, 1);
            TestGame.Hold();
            // After that single frame, the key is back in the simulation and no longer taken.
            Assert.True(key.body.Enabled);
            Assert.False(key.HasBeenPickedUp);
        }

        [Fact]
        public void ARewoundChainReturnsToItsEarlierPose()
        {
            Level level = Start();
            DeathBall ball = Ball(level, Far, GravityPlane.Normal);
            // Links weigh far more than the ball, so a kick to the ball hardly stirs them; a chain
            // hung at a slant swings down under gravity.
            Chain chain = Add(level, new Chain(level, ball, Far + new Vector2(-300f, -300f)));

            // The chain swings for 30 frames before its pose is recorded.
            TestGame.RunLevel(level, 30);
            Vector2[] pose = new Vector2[chain.links.Length];
            for (int i = 0; i < pose.Length; i++)
                pose[i] = chain.links[i].Body.Position;
            long earlier = GameClock.BacktrackNow;
            TestGame.RunLevel(level, 40);
            // The last link must move more than 10 during the next 40 frames, so the rewind has
            // something to undo.
            Assert.True(Vector2.Distance(pose[pose.Length - 1], chain.links[pose.Length - 1].Body.Position) > 10f);

            RewindTo(level, earlier);
            for (int i = 0; i < pose.Length; i++)
            {
                // Each link must come back within 5 of its recorded position.
                Assert.True(Vector2.Distance(pose[i], chain.links[i].Body.Position) < 5f);
                // The links are out of the simulation while the rewind replays them.
                Assert.False(chain.links[i].Body.Enabled);
            }
            // Running until the rewind ends must put every link back in the simulation.
            while (TimeBacktracker.IsActive())
                TestGame.RunLevel(level, 1);
            Assert.All(chain.links, link => Assert.True(link.Body.Enabled));
        }
    }
}
