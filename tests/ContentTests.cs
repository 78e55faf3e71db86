/*
 * Checks that the content the build produces loads and agrees with the game's tables. Standalone
 * images must load from their paths, and sheet frames must lie inside their sheets with their
 * origins inside them. The white sheet must be solid white, and overlay masks must match their
 * images. Effects must expose the parameters their classes set and change colours as named, and
 * each language's fonts must hold the characters they draw. Tests read game.Value before touching
 * TextureStatic, EffectStatic or Drawer, so the game and its statics exist first. Files are loaded
 * through a ContentManager of the test's own, which is unloaded in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using TheBridge.Effects;
using TheBridge.GameElements;
using TheBridge.OverlayPainting;
using TheBridge.Rendering;
using Xunit;

namespace TheBridge.Tests
{
    /// <summary>
    /// The content the build makes, loaded the way the game's loaders load it, on a game started
    /// the way the program starts it.
    /// </summary>
    [Collection("GameWorld")]
    public class ContentTests
    {
        /// <summary>
        /// The storage root is pointed at a new folder under the temp path, named with a dash-free
        /// GUID. This happens on the first read of game.Value, just before TestGame.Game is
        /// fetched.
        /// </summary>
        static readonly Lazy<GameWorld> game = new Lazy<GameWorld>(() =>
        {
            Environment.SetEnvironmentVariable("XNA_STORAGE_ROOT", Path.Combine(Path.GetTempPath(), "content-" + Guid.NewGuid().ToString("N")));
            return TestGame.Game;
        });

        /// <summary>A content manager of its own over the game's root, as the hub areas and screens make.</summary>
        static ContentManager NewContentManager()
        {
            // Reading game.Value first makes sure GameWorld.SharedContent exists before its
            // service provider and root directory are used.
            Assert.NotNull(game.Value);
            // The shared provider gives the same graphics device, while the separate cache means
            // Unload disposes only what the test loaded and leaves the game's shared textures in
            // place.
            return new ContentManager(GameWorld.SharedContent.ServiceProvider, GameWorld.SharedContent.RootDirectory);
        }

        /// <summary>A sheet as TextureStatic.Get finds it: its own file, or the shared copy Load put in place.</summary>
        static Texture2D Sheet(ContentManager content, SpriteSheetIdentifier sheet)
        {
            // A non-null entry means the sheet is a file of its own and is loaded through the
            // given manager. A null entry means a shared sheet whose texture already sits in
            // SpriteSheetImages at the same index.
            SpriteSheetInfo info = TextureStatic.NonSharedInfo[(int)sheet];
            return info != null ? content.Load<Texture2D>(info.FilePath) : TextureStatic.SpriteSheetImages[(int)sheet];
        }

        [Fact]
        public void EveryImageLoadsFromItsPathOrIsFramesInsideALoadedSheet()
        {
            ContentManager content = NewContentManager();
            try
            {
                // Walks every value from 0 to just below EnumLength, so the loop covers the whole
                // enum only while its values run without gaps.
                for (ImageType image = 0; image < ImageType.EnumLength; image++)
                {
                    string path = TextureStatic.GetImageLocation(image);
                    SpriteData[] frames = TextureStatic.Sprites[(int)image];
                    // An image with a path is one whole texture, so loading it is the whole check
                    // and its frame table is not read.
                    if (path != null)
                    {
                        Assert.NotNull(content.Load<Texture2D>(path));
                        continue;
                    }
                    Assert.True(frames != null, image + " has neither a path nor frames");
                    Assert.Equal(frames.Length, TextureStatic.GetFrames(image));
                    for (int i = 0; i < frames.Length; i++)
                    {
                        Texture2D sheet = Sheet(content, frames[i].SpriteSheet);
                        // Rectangle.Contains with a rectangle needs the whole frame within the
                        // sheet's bounds, edges allowed, so a frame one pixel past the right edge
                        // fails.
                        Assert.True(sheet.Bounds.Contains(frames[i].Rectangle), image + " frame " + i + " lies outside its sheet");
                        Vector2 origin = TextureStatic.GetOrigin(image, i);
                        // The bounds are strict: for a 32 by 32 frame each origin coordinate must
                        // be above 0 and below 32, so an origin on the top-left corner also fails.
                        Assert.True(origin.X > 0 && origin.Y > 0 && origin.X < frames[i].Rectangle.Width && origin.Y < frames[i].Rectangle.Height, image + " has its origin outside the frame");
                    }
                }
            }
            finally
            {
                content.Unload();
            }
        }

        [Fact]
        public void LoadingAnimationFramesCutInsideTheSheetTheLoadingScreenLoads()
        {
            ContentManager content = NewContentManager();
            try
            {
                // As LoadingScreen's constructor and the explosion screen load it.
                Texture2D texture = content.Load<Texture2D>(TextureStatic.NonSharedInfo[(int)TextureStatic.Sprites[(int)ImageType.LoadingAnimation][0].SpriteSheet].FilePath);
                Assert.True(TextureStatic.GetFrames(ImageType.LoadingAnimation) > 1);
                // Frames run to twice the count, for example 0 to 15 for eight frames. The .Value
                // call requires a rectangle inside the sheet even for numbers past the last frame.
                for (int frame = 0; frame < 2 * TextureStatic.GetFrames(ImageType.LoadingAnimation); frame++)
                {
                    Assert.True(texture.Bounds.Contains(TextureStatic.GetClipRectangle(ImageType.LoadingAnimation, frame).Value));
                }
            }
            finally
            {
                content.Unload();
            }
        }

        [Fact]
        public void LoadWhiteLoadsItsSheetAndBlankWhiteIsSolidWhite()
        {
            Assert.NotNull(game.Value);
            Loader.LoadWhite();
            Assert.NotNull(TextureStatic.SpriteSheetImages[(int)ImageType.BlankWhite]);

            // Stretched over the screen at scales of about 100, so it must be more than a pixel.
            Texture2D white = TextureStatic.Get(ImageType.BlankWhite);
            // The size is checked before the pixels are read, so a tiny texture fails here rather
            // than passing the colour check.
            Assert.True(white.Width >= 20 && white.Height >= 11);
            Color[] pixels = new Color[white.Width * white.Height];
            white.GetData(pixels);
            // Color.White is opaque white, so any tint, grey edge or transparent pixel anywhere in
            // the texture fails.
            Assert.All(pixels, pixel => Assert.Equal(Color.White, pixel));
        }

        [Fact]
        public void OverlayMasksHaveTheSizeOfTheImagesTheyMask()
        {
            ContentManager content = NewContentManager();
            try
            {
                // Load fills masks, indexed by ImageType, with the mask for each masked image and
                // Blank for the rest.
                OverlayPainter.Load();
                int pairs = 0;
                for (int i = 0; i < OverlayPainter.masks.Length; i++)
                {
                    if (OverlayPainter.masks[i] == ImageType.Blank)
                    {
                        continue;
                    }
                    pairs++;
                    ImageType image = (ImageType)i;
                    ImageType mask = OverlayPainter.masks[i];
                    // Image and mask must have the same frame count, so every frame of the image
                    // has a mask frame with the same index.
                    Assert.Equal(TextureStatic.GetFrames(image), TextureStatic.GetFrames(mask));
                    for (int frame = 0; frame < TextureStatic.GetFrames(image); frame++)
                    {
                        // GetClipRectangle gives null for an image that is a file of its own, and
                        // the size then comes from the whole texture loaded from its path. Sheet
                        // frames and standalone files are therefore compared the same way.
                        Rectangle imageClip = TextureStatic.GetClipRectangle(image, frame) ?? content.Load<Texture2D>(TextureStatic.GetImageLocation(image)).Bounds;
                        Rectangle maskClip = TextureStatic.GetClipRectangle(mask, frame) ?? content.Load<Texture2D>(TextureStatic.GetImageLocation(mask)).Bounds;
                        Assert.Equal(imageClip.Size, maskClip.Size);
                    }
                }
                // The count pins the number of masked images at seven, so adding or removing a
                // mask in OverlayPainter needs this number changed too.
                Assert.Equal(7, pairs);
            }
            finally
            {
                content.Unload();
            }
        }

        [Fact]
        public void EveryEffectHasTheParametersItsClassSetsWithTheirTypes()
        {
            Assert.NotNull(game.Value);
            // A bare name stands for a float scalar. A ":2" suffix marks a two-component float
            // vector, and the suffix is cut off before the lookup.
            Dictionary<EffectType, string[]> parameters = new Dictionary<EffectType, string[]>
            {
                { EffectType.Backtrack, new[] { "bCoeff", "xOffset", "yOffset" } },
                { EffectType.BlackHole, new[] { "fAngle", "fDistance", "fDistanceInv", "fDistanceSq", "positionX", "positionY", "screenRatio", "screenRatioInv" } },
                { EffectType.Blank, new string[0] },
                { EffectType.Bulg, new[] { "fCoeff", "position:2", "radiusFactor", "screenRatio" } },
                { EffectType.ColorFade, new[] { "fCoeff" } },
                { EffectType.Distortion, new[] { "fAngle", "position:2" } },
                { EffectType.Negative, new[] { "factor" } },
                { EffectType.NegativeRegion, new[] { "factor", "allFactor", "offset:2", "xTime", "yTime" } },
                { EffectType.NegativeRegionForDark, new[] { "factor", "allFactor", "offset:2", "xTime", "yTime" } },
            };
            // A repeated key would already throw in the initializer, so this count guards against
            // an entry being dropped.
            Assert.Equal(9, parameters.Count);
            foreach (KeyValuePair<EffectType, string[]> effect in parameters)
            {
                foreach (string parameter in effect.Value)
                {
                    string[] parts = parameter.Split(':');
                    // The null check below expects a missing name to come back as null, so its
                    // message can name the effect and the parameter.
                    EffectParameter found = EffectStatic.Get(effect.Key).Parameters[parts[0]];
                    Assert.True(found != null, effect.Key + " lacks " + parts[0]);
                    Assert.Equal(EffectParameterType.Single, found.ParameterType);
                    // For "position:2" the split gives two parts, so the parameter must be a
                    // Vector with two columns. For "fCoeff" it gives one part, so a Scalar with
                    // one column.
                    Assert.Equal(parts.Length == 1 ? EffectParameterClass.Scalar : EffectParameterClass.Vector, found.ParameterClass);
                    Assert.Equal(parts.Length == 1 ? 1 : 2, found.ColumnCount);
                }
            }
        }

        /// <summary>Draws one pixel of the colour through the effect and reads it back.</summary>
        static Color DrawThrough(EffectType type, Color color, string parameter, float value)
        {
            GraphicsDevice device = GameWorld.graphics;
            Effect effect = EffectStatic.Get(type);
            // A null name leaves the shared effect's values as earlier draws set them. A value set
            // here also stays on the effect after the method returns.
            if (parameter != null)
            {
                effect.Parameters[parameter].SetValue(value);
            }
            using (RenderTarget2D target = new RenderTarget2D(device, 4, 4))
            using (Texture2D source = new Texture2D(device, 1, 1))
            using (SpriteBatch batch = new SpriteBatch(device))
            {
                source.SetData(new[] { color });
                device.SetRenderTarget(target);
                // Clearing to transparent makes any pixel the draw misses read back as zero rather
                // than as leftover content.
                device.Clear(Color.Transparent);
                // Immediate mode applies the effect as the sprite is drawn, and the opaque blend
                // writes the shader's output unmixed with the cleared target.
                batch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, null, null, null, effect);
                // The one-pixel source is stretched over the whole 4 by 4 target, so every covered
                // pixel samples the same colour.
                batch.Draw(source, new Rectangle(0, 0, 4, 4), Color.White);
                batch.End();
                device.SetRenderTarget(null);
                Color[] pixels = new Color[16];
                target.GetData(pixels);
                // Index 5 is row 1, column 1 (1 * 4 + 1), an inner pixel away from the target's
                // edges.
                return pixels[5];
            }
        }

        [Fact]
        public void EffectsDoWhatTheirNamesSay()
        {
            Assert.NotNull(game.Value);
            Color orange = new Color(255, 128, 0);
            Assert.Equal(orange, DrawThrough(EffectType.Blank, orange, null, 0));
            Assert.Equal(orange, DrawThrough(EffectType.Negative, orange, "factor", 0));
            // Factor 1 inverts each channel: 255 - 255 = 0, 255 - 128 = 127 and 255 - 0 = 255 give
            // (0, 127, 255). Factor 0, the line before, leaves orange as it is.
            Assert.Equal(new Color(0, 127, 255), DrawThrough(EffectType.Negative, orange, "factor", 1));
            Assert.Equal(orange, DrawThrough(EffectType.ColorFade, orange, "fCoeff", 1));
            Color faded = DrawThrough(EffectType.ColorFade, orange, "fCoeff", 0);
            // fCoeff 1 keeps the colour, while 0 must give a grey with all three channels equal
            // and strictly between 100 and 200.
            Assert.True(faded.R == faded.G && faded.G == faded.B && faded.R > 100 && faded.R < 200);
            // With allFactor 1, NegativeRegion must invert the whole pixel just as Negative does;
            // its other parameters keep whatever values they last had.
            Assert.Equal(new Color(0, 127, 255), DrawThrough(EffectType.NegativeRegion, orange, "allFactor", 1));
        }

        [Fact]
        public void EveryLanguageFontHasADefaultCharacterAndItsMenuNames()
        {
            Assert.NotNull(game.Value);
            // The current language is saved so the finally block can restore it for later tests.
            int language = StringManager.CurrentLanguageIndex;
            try
            {
                for (int i = 0; i < StringManager.Languages.Length; i++)
                {
                    // Drawer.font and fontBold are read again after each switch, so the fonts
                    // checked are the ones current for that language.
                    StringManager.CurrentLanguageIndex = i;
                    foreach (SpriteFont font in new[] { Drawer.font, Drawer.fontBold })
                    {
                        // Without a default character, a font throws on any character it lacks
                        // when measuring or drawing.
                        Assert.NotNull(font.DefaultCharacter);
                        // U+FEFF, the zero-width no-break space, is put before each name. The
                        // width must still come out positive.
                        Assert.True(font.MeasureString("\uFEFF" + StringManager.Languages[i]).X > 0);
                        // Every character of every language's name must be in each font, since all
                        // names can be shown whichever language is current.
                        Assert.All(string.Concat(StringManager.Languages), c => Assert.Contains(c, font.Characters));
                    }
                }
                Assert.Contains(')', Drawer.controllerFont.Characters);
            }
            finally
            {
                StringManager.CurrentLanguageIndex = language;
            }
        }
    }
}
