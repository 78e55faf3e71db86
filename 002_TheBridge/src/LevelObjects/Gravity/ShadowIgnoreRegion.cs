using FarseerPhysics.Common;
using Microsoft.Xna.Framework;
using TheBridge.Levels;

namespace TheBridge.LevelObjects.Gravity
{
    /// <summary>
    /// An area in which the shadow of a body that has collected this region (through a
    /// ShadowIgnoreTriggerRegion) is not drawn. Index tells regions apart in the body's set.
    /// </summary>
    class ShadowIgnoreRegion : PolygonRegion
    {
        private static int nextIndex;

        public readonly int Index = nextIndex++;

        public ShadowIgnoreRegion(Level level, Vertices vertices, Vector2 center)
            : base(level, 0f, vertices, center, false)
        {
        }
    }
}
