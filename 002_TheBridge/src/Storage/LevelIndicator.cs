using TheBridge.Levels.Enums;

namespace TheBridge.Storage
{
    /// <summary>
    /// Holds a level title together with a flag saying whether that level is mirrored.
    /// </summary>
    struct LevelIndicator
    {
        public LevelTitle level;
        public bool mirrored;

        public LevelIndicator(LevelTitle level, bool mirrored)
        {
            this.level = level;
            this.mirrored = mirrored;
        }
    }
}
