/*
 * Names one texture frame by its image type and frame number; the constructor takes the type
 * first, then the frame.
 */
using TheBridge.Rendering;

namespace TheBridge.OverlayPainting
{
    struct TextureIdentifier
    {
        public int Frame;
        public ImageType ImageType;

        public TextureIdentifier(ImageType imageType, int frame)
        {
            ImageType = imageType;
            Frame = frame;
        }
    }
}
