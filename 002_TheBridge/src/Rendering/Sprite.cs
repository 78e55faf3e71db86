/*
 * Holds sprite-sheet bookkeeping. SpriteData names a sheet, a source rectangle within it and an
 * origin offset, while SpriteSheetInfo pairs a sheet's file path with a loaded flag that the
 * constructor sets to false.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TheBridge.Cameras;
using TheBridge.GameElements;

namespace TheBridge.Rendering
{
    internal struct SpriteData
    {
        public Vector2 OriginOfffset;
        public Rectangle Rectangle;
        public SpriteSheetIdentifier SpriteSheet;

        public SpriteData(SpriteSheetIdentifier spriteSheet, Rectangle rectangle, Vector2 originOffset)
        {
            SpriteSheet = spriteSheet;
            Rectangle = rectangle;
            OriginOfffset = originOffset;
        }
    }

    internal class SpriteSheetInfo
    {
        public string FilePath;
        public bool HasLoaded;

        public SpriteSheetInfo(string filepath)
        {
            HasLoaded = false;
            FilePath = filepath;
        }
    }
}
