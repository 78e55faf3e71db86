/*
 * Base class for level objects: keeps the owning level and a layer depth, provides empty Update
 * and Draw hooks, and Reset restores the depth given to the constructor.
 */
using TheBridge.GameElements;
using TheBridge.Levels;

namespace TheBridge.LevelObjects
{
    internal class LevelObject
    {
        readonly float initialLayerDepth;
        public float LayerDepth;
        public Level level;


        public LevelObject(Level level, float layerDepth)
        {
            this.level = level;
            LayerDepth = layerDepth;
            initialLayerDepth = layerDepth;
        }

        public virtual void Update()
        {
        }

        public virtual void Draw()
        {

        }

        public virtual void Reset()
        {
            LayerDepth = initialLayerDepth;
        }
    }
}
