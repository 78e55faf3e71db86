/*
 * Base for scenery level objects that adds only a public Disposed flag, false on construction,
 * which SingleImageScenery.Draw checks to skip drawing.
 */
namespace TheBridge.LevelObjects.SceneryObjects
{
    using System.Runtime.CompilerServices;

    using global::TheBridge.Levels;
    using TheBridge.Clock;

    internal class Scenery : LevelObject
    {
        public bool Disposed;

        public Scenery(Level level, float layerDepth)
            : base(level, layerDepth)
        {
            this.Disposed = false;
        }
    }
}
