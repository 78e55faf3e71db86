using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework.Input;
using TheBridge.Awards;
using TheBridge.Clock;
using TheBridge.GameElements;
using TheBridge.Levels;
using TheBridge.Levels.Enums;
using TheBridge.Screens;
using TheBridge.Storage;
using Xunit;

namespace TheBridge.Tests
{
    /// <summary>
    /// The one game of the test run, created and stepped as the program starts it (MonoGame holds
    /// one game per process), with its saves and settings in folders of their own.
    /// </summary>
    static class TestGame
    {
        static readonly Lazy<GameWorld> game = new Lazy<GameWorld>(() =>
        {
            string root = Path.Combine(Path.GetTempPath(), "thebridge-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XNA_STORAGE_ROOT", root);
            Environment.SetEnvironmentVariable("THEBRIDGE_SETTINGS", Path.Combine(root, "settings.txt"));
            GameWorld world = new GameWorld();
            world.RunOneFrame();
            return world;
        });

        public static GameWorld Game
        {
            get { return game.Value; }
        }

        /// <summary>
        /// The game as the program starts it, its saves read anew from a blank folder of their own
        /// named after the caller.
        /// </summary>
        public static void NewSave(string name)
        {
            _ = Game;
            Environment.SetEnvironmentVariable("XNA_STORAGE_ROOT", Path.Combine(Path.GetTempPath(), name + Guid.NewGuid().ToString("N")));
            GameWorld.gameSaver = new GameSaver(GameWorld.GameTitle);
            GameWorld.gameSaver.Update();
            LevelTimesManager.Load();
            AwardManager.Initiallize();
            LevelManager.Reset();
        }

        /// <summary>Holds exactly these keys on the keyboard until the next call.</summary>
        public static void Hold(params Keys[] keys)
        {
            typeof(Keyboard).GetMethod("SetKeys", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new List<Keys>(keys) });
        }

        static readonly MethodInfo runUiThreadWork = typeof(Microsoft.Xna.Framework.Game).Assembly
            .GetType("Microsoft.Xna.Framework.Threading").GetMethod("Run", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);

        /// <summary>
        /// One frame as the game's own loop runs it: the graphics work that other threads queued
        /// for the UI thread first, then update and draw.
        /// </summary>
        public static void Step()
        {
            runUiThreadWork.Invoke(null, null);
            Game.RunOneFrame();
        }

        const long FrameTicks = 166667;

        /// <summary>
        /// Steps a level in GameWorld.Update's order (clock, controller, rewind, level), on a clock
        /// that moves one sixtieth of a second a frame.
        /// </summary>
        public static void RunLevel(Level level, int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                GameClock.Now += FrameTicks;
                GameClock.BacktrackNow = Math.Max(0, GameClock.BacktrackNow + (TimeBacktracker.IsActive() ? -FrameTicks : FrameTicks));
                GameWorld.controller.Update();
                TimeBacktracker.Update();
                level.Update();
            }
        }

        /// <summary>
        /// Puts a level (the first level of world 1 unless told) alone on the screen stack as
        /// LevelManager builds it, lets its opening camera pan run, draws the player in and lets him
        /// settle for the given frames.
        /// </summary>
        public static Level EnterLevel(int settleFrames, LevelTitle title = LevelTitle.World1Level2)
        {
            _ = Game;
            // The level's reset reads the controller: it must see the keys of an earlier test
            // released first, or it takes a rewind as still held and refuses the next one.
            Hold();
            GameWorld.controller.Update();
            Level level = (Level)LevelManager.SwitchToLevelWithoutLoader(title);
            GameWorld.screens.Clear();
            GameWorld.screens.Add(level);
            for (int i = 0; i < 1200 && level.camera.IsCinematicCameraRunning(); i++)
                RunLevel(level, 1);
            GameWorld.player.StartDrawing();
            RunLevel(level, settleFrames);
            return level;
        }

        /// <summary>
        /// Switches to a level as a door does: the level switched from goes, the new one comes in
        /// under the loading screen, and continue is pressed until that fades out.
        /// </summary>
        public static Level EnterThroughLoadingScreen(LevelTitle title)
        {
            Hold();
            LevelManager.SwitchToLevel(title);
            Assert.True(RunUntil(() => GameWorld.screens.OfType<Level>().Any(l => l.levelTitle == title), 3000));
            Assert.Single(GameWorld.screens.OfType<Level>());
            for (int i = 0; GameWorld.screens.OfType<LoadingScreen>().Any(s => !s.FadingOut); i++)
            {
                Assert.True(i < 1000, title + " never left the loading screen");
                Hold(i % 2 == 0 ? Keys.Enter : Keys.None);
                Step();
            }
            Hold();
            return GameWorld.screens.OfType<Level>().Single();
        }

        /// <summary>Steps the game frame by frame until the condition holds; false if it never does.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition())
                    return true;
                Step();
            }
            return condition();
        }
    }
}
