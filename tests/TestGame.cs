using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework.Input;
using TheBridge.GameElements;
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
