/*
 * Loads textures into TextureStatic: LoadShared registers four images against the shared content
 * manager, and LoadWhite fetches the BlankWhite texture from the level content manager on demand,
 * guarded by its HasLoaded flag.
 */
using Microsoft.Xna.Framework.Graphics;
using TheBridge.Rendering;

namespace TheBridge.GameElements
{
    static class Loader
    {
        public static void LoadShared()
        {
            //blank
            TextureStatic.AddImage(TheBridge.Rendering.ImageType.Blank, GameWorld.SharedContent);

            //basic
            TextureStatic.AddImage(TheBridge.Rendering.ImageType.BlankWhite, GameWorld.SharedContent);

            //background
            TextureStatic.AddImage(TheBridge.Rendering.ImageType.Backdrop, GameWorld.SharedContent);            
            
            //transition
            TextureStatic.AddImage(TheBridge.Rendering.ImageType.Vignette, GameWorld.SharedContent);
        }        

        public static void LoadWhite()
        {
            if (!TextureStatic.NonSharedInfo[(int)TheBridge.Rendering.ImageType.BlankWhite].HasLoaded)
            {
                // Locking the level content manager keeps concurrent loads through it from
                // overlapping.
                lock(GameWorld.LevelContent)
                {
                    TextureStatic.SpriteSheetImages[(int)TheBridge.Rendering.ImageType.BlankWhite] =
                        GameWorld.LevelContent.Load<Texture2D>(TextureStatic.NonSharedInfo[(int)TheBridge.Rendering.ImageType.BlankWhite].FilePath);
                    // This is set only after the texture is stored, so later calls find HasLoaded
                    // true and skip the reload.
                    TextureStatic.NonSharedInfo[(int)TheBridge.Rendering.ImageType.BlankWhite].HasLoaded = true;
                }
            }
        }
    }
}
