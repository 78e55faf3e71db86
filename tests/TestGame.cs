using System;
using System.IO;
using TheBridge.GameElements;

namespace TheBridge.Tests
{
    /// <summary>
    /// The one game the tests of the "GameWorld" collection run on, started as the program starts
    /// it. The game keeps its device, managers and content in statics and loads content on its
    /// first LoadContent only, as the program runs one game a process: a second GameWorld makes
    /// its own device current while every texture and effect stays on the first one's.
    /// </summary>
    static class TestGame
    {
        static readonly Lazy<GameWorld> game = new Lazy<GameWorld>(() =>
        {
            Environment.SetEnvironmentVariable("XNA_STORAGE_ROOT", Path.Combine(Path.GetTempPath(), "game-" + Guid.NewGuid().ToString("N")));
            GameWorld world = new GameWorld();
            world.RunOneFrame();
            return world;
        });

        public static GameWorld Get()
        {
            return game.Value;
        }
    }
}
