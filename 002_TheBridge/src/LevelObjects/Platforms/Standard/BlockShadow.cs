/*
 * Draws a shadow sprite whose position and fade follow how far a Block's body has moved from its
 * base position toward its top position. The shadow is drawn only while the block is below the
 * top.
 */
using TheBridge.GameElements;
using TheBridge.Levels;
using TheBridge.Rendering;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TheBridge.Clock;

namespace TheBridge.LevelObjects.Platforms.Standard
{
    class BlockShadow : LevelObject
    {
        public Block Block;
        public Vector2 BlockBasePosition;
        public Vector2 BlockTopPosition;
        public ImageType ImageType;
        public Vector2 ShadowPositionWhenBlockAtBase;
        public Vector2 ShadowPositionWhenBlockAtTop;
        private readonly float distanceBetweenBaseAndTop;

        public BlockShadow(Level level, float layerDepth, Block block, Vector2 blockBasePosition, Vector2 blockTopPosition, Vector2 shadowPositionWhenBlockAtBase, Vector2 shadowPositionWhenBlockAtTop, ImageType imageType) : base(level, layerDepth)
        {
            Block = block;
            BlockBasePosition = blockBasePosition;
            BlockTopPosition = blockTopPosition;
            ShadowPositionWhenBlockAtBase = shadowPositionWhenBlockAtBase;
            ShadowPositionWhenBlockAtTop = shadowPositionWhenBlockAtTop;
            ImageType = imageType;
            // The base-to-top distance is shrunk by 0.5%. The height ratio therefore reaches 1,
            // and the shadow disappears, just before the block fully reaches its top.
            distanceBetweenBaseAndTop = (BlockBasePosition - BlockTopPosition).Length()*.995f;
        }

        public override void Draw()
        {
            // Height is the straight-line distance from the base divided by the shrunk distance.
            // Direction is ignored, so movement away from the base in any direction raises it.
            float height = (Block.body.Position - BlockBasePosition).Length() / distanceBetweenBaseAndTop;
            if (height < 1)
            {
                Vector2 interp;
                Vector2.Lerp(ref ShadowPositionWhenBlockAtBase, ref ShadowPositionWhenBlockAtTop, height, out interp);
                // The fade is squared. At height 0 the shadow is fully opaque at its base
                // position. At height 0.5 it sits halfway between its two positions at opacity
                // 0.25.
                float transparency = 1 - height;
                transparency = (transparency) * (transparency);

                Drawer.Draw(TextureStatic.Get(ImageType, 0), interp, TextureStatic.GetClipRectangle(ImageType, 0), Color.White * transparency, 0, TextureStatic.GetOrigin(ImageType, 0), .5f, SpriteEffects.None, LayerDepth);
            }
        }
    }
}
