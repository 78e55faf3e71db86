/*
 * Holds the shared shader table indexed by EffectType. Load fills all nine slots from shared
 * content, Get hands shaders to effects, and PreDraw runs one draw through each shader. Load must
 * come before Get and before any effect is constructed, and each Load rearms PreDraw.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TheBridge.Effects;
using TheBridge.GameElements;

namespace TheBridge.Rendering
{
    internal static class EffectStatic
    {
        /// <summary>
        /// Nine slots, one for each EffectType loaded below, with the enum values used directly as
        /// indices.
        /// </summary>
        public static Effect[] effects = new Effect[9];

        public static bool HasPreDrawn = false;

        public static void Load()
        {
            // Reloading brings in new shader objects, so PreDraw has to run its pass again for
            // them.
            HasPreDrawn = false;
            effects[(int) EffectType.Backtrack] = GameWorld.SharedContent.Load<Effect>("Effects\\Backtrack");
            effects[(int) EffectType.BlackHole] = GameWorld.SharedContent.Load<Effect>("Effects\\BlackHole");
            effects[(int) EffectType.Bulg] = GameWorld.SharedContent.Load<Effect>("Effects\\Bulg");
            effects[(int) EffectType.ColorFade] = GameWorld.SharedContent.Load<Effect>("Effects\\ColorFade");
            effects[(int) EffectType.Distortion] = GameWorld.SharedContent.Load<Effect>("Effects\\Distortion");
            effects[(int) EffectType.Negative] = GameWorld.SharedContent.Load<Effect>("Effects\\Negative");
            effects[(int) EffectType.NegativeRegion] = GameWorld.SharedContent.Load<Effect>("Effects\\NegativeRegion");
            effects[(int) EffectType.NegativeRegionForDark] = GameWorld.SharedContent.Load<Effect>("Effects\\NegativeRegionForDark");
            effects[(int) EffectType.Blank] = GameWorld.SharedContent.Load<Effect>("Effects\\Blank");
        }

        public static Effect Get(EffectType effectType)
        {
            // A disposed shader gives null rather than a dead object, so callers must handle null.
            // An unloaded slot throws here instead.
            if (!effects[(int) effectType].IsDisposed)
                return effects[(int) effectType];
            return null;
        }

        public static void PreDraw()
        {
            // Guarded so the pass runs once per Load.
            if (!HasPreDrawn)
            {
                HasPreDrawn = true;
                for (int i = 0; i < effects.Length; ++i)
                {
                    // Each shader gets its own immediate-mode batch that draws one black
                    // BlankWhite sprite, so every shader is applied in a real draw call.
                    GameWorld.spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, null, null, null, effects[i]);
                    Drawer.Draw(TextureStatic.Get(ImageType.BlankWhite), Vector2.Zero, null, Color.Black, 0, Vector2.Zero, 1, SpriteEffects.None, .5f);
                    GameWorld.spriteBatch.End();
                }
            }
        }
    }
}
