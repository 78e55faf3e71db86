/*
 * Draws on-screen prompts for keyboard keys and picks which kind of prompt to show for the active
 * input mode. DrawKey chooses one of three looks: dedicated arrow art, a wide blank keycap with a
 * small label, or a small blank keycap with a label shrunk by its length. The per-action wrappers
 * look up the key currently bound in Controller and pass it to DrawKey, so prompts follow
 * rebinding. DrawAOrW shows a touch icon, a controller glyph or a keyboard key, in that order of
 * priority, and the touch choice stays latched once any touch has been seen.
 */
#region

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TheBridge.Clock;
using TheBridge.GameElements;
using TheBridge.Rendering;

#endregion

namespace TheBridge.Input
{

    static class PCIntegrator
    {
        /// <summary>
        /// Computed once, when the type initializes, from Drawer.controllerFont, so that font must
        /// be loaded before this class is first used; half the glyph's measured size centres the
        /// controller symbol on its position.
        /// </summary>
        private static readonly Vector2 buttonOrigin = Drawer.controllerFont.MeasureString("'") / 2;

        public static void DrawKey(Vector2 drawPosition, float transparency, float rotation, float scale,
                                   SpriteEffects spriteEffects, float baseLayerDepth, Keys keyToRender)
        {
            // The four arrow keys get their own images and no text label; every image here uses
            // frame 0 and is tinted by multiplying white by transparency.
            if (keyToRender == Keys.Left)
                Drawer.Draw(TextureStatic.Get(ImageType.LeftArrow), drawPosition,
                            TextureStatic.GetClipRectangle(ImageType.LeftArrow, 0), Color.White*transparency,
                            rotation, TextureStatic.GetOrigin(ImageType.LeftArrow, 0), scale, spriteEffects,
                            baseLayerDepth);
            else if (keyToRender == Keys.Up)
                Drawer.Draw(TextureStatic.Get(ImageType.UpArrow), drawPosition,
                            TextureStatic.GetClipRectangle(ImageType.UpArrow, 0), Color.White*transparency,
                            rotation, TextureStatic.GetOrigin(ImageType.UpArrow, 0), scale, spriteEffects,
                            baseLayerDepth);
            else if (keyToRender == Keys.Right)
                Drawer.Draw(TextureStatic.Get(ImageType.RightArrow), drawPosition,
                            TextureStatic.GetClipRectangle(ImageType.RightArrow, 0), Color.White*transparency,
                            rotation, TextureStatic.GetOrigin(ImageType.RightArrow, 0), scale, spriteEffects,
                            baseLayerDepth);
            else if (keyToRender == Keys.Down)
                Drawer.Draw(TextureStatic.Get(ImageType.DownArrow), drawPosition,
                            TextureStatic.GetClipRectangle(ImageType.DownArrow, 0), Color.White*transparency,
                            rotation, TextureStatic.GetOrigin(ImageType.DownArrow, 0), scale, spriteEffects,
                            baseLayerDepth);
            else if (keyToRender == Keys.Space || keyToRender == Keys.Enter || keyToRender == Keys.Back ||
                     keyToRender == Keys.LeftAlt || keyToRender == Keys.RightAlt || keyToRender == Keys.LeftControl ||
                     keyToRender == Keys.RightControl || keyToRender == Keys.LeftShift ||
                     keyToRender == Keys.RightShift || keyToRender == Keys.CapsLock ||
                     Controller.KeyToString(keyToRender).Length > 3)
            {
                // The wide keycap covers the listed modifier and editing keys and any key whose
                // label is longer than 3 characters; it is drawn at baseLayerDepth minus 0.000002
                // so that keycap and label never share a depth.
                Drawer.Draw(TextureStatic.Get(ImageType.BlankKeyLarge), drawPosition,
                            TextureStatic.GetClipRectangle(ImageType.BlankKeyLarge, 0), Color.White*transparency,
                            rotation, TextureStatic.GetOrigin(ImageType.BlankKeyLarge, 0), scale, spriteEffects,
                            baseLayerDepth - .000002f);
                String s = Controller.KeyToString(keyToRender);
                // The origin is half the measured label plus an offset, which centres the text
                // with a small nudge; when CurrentLanguageIsRomance is false, 10 more is added to
                // the origin's Y, and the text is drawn at 0.4 of the key scale.
                Drawer.DrawStringBoldOutlined(s, drawPosition, ButtonTextColor*transparency, rotation,
                                              Drawer.fontBold.MeasureString(s)/2 +
                                              new Vector2(-5, 10 + (StringManager.CurrentLanguageIsRomance() ? 0 : 10)),
                                              scale*.4f*Vector2.One, spriteEffects, baseLayerDepth);
            }
            else
            {
                // Every other key, Keys.None included, gets the small keycap; None shows as a
                // blank cap because the label step below is skipped.
                Drawer.Draw(TextureStatic.Get(ImageType.BlankKeySmall), drawPosition,
                            TextureStatic.GetClipRectangle(ImageType.BlankKeySmall, 0), Color.White*transparency,
                            rotation, TextureStatic.GetOrigin(ImageType.BlankKeySmall, 0), scale, spriteEffects,
                            baseLayerDepth - .000002f);
                if (keyToRender != Keys.None)
                {
                    String s = Controller.KeyToString(keyToRender);
                    // Labels that reach this branch have at most 3 characters, because longer ones
                    // were sent to the wide keycap, so the factor is 1 for one character, 0.75 for
                    // two and 0.5625 for three, applied on top of 0.45 of the key scale.
                    float scaleToUse = 1;
                    if (s.Length > 1)
                        scaleToUse *= 0.75f;
                    if (s.Length > 2)
                        scaleToUse *= 0.75f;
                    Drawer.DrawStringBoldOutlined(s, drawPosition, ButtonTextColor*transparency, rotation,
                                                  Drawer.fontBold.MeasureString(s)/2 +
                                                  new Vector2(-2, 3 + (StringManager.CurrentLanguageIsRomance() ? 0 : 10)),
                                                  scale*.45f*scaleToUse*Vector2.One, spriteEffects, baseLayerDepth);
                }
            }
        }

        /// <summary>
        /// Key labels are a lighter grey (150) when CurrentLanguageIsRomance is true and a darker
        /// grey (70) otherwise; the colour is rebuilt on each read, so a language change shows up
        /// on the next draw.
        /// </summary>
        static Color ButtonTextColor
        {
            get { return (StringManager.CurrentLanguageIsRomance() ? new Color(150, 150, 150) : new Color(70, 70, 70)); }
        }

        /// <summary>
        /// Returns the base image for a key using the same named-key groups as DrawKey, with
        /// everything else falling to BlankKeySmall; unlike DrawKey, it ignores label length, so an
        /// unlisted key with a long label maps to BlankKeySmall here although DrawKey draws it on
        /// the wide keycap.
        /// </summary>
        public static ImageType GetBaseImageType(Keys key)
        {
            switch (key)
            {
                case Keys.Space:
                case Keys.Back:
                case Keys.Enter:
                case Keys.CapsLock:
                case Keys.LeftAlt:
                case Keys.RightAlt:
                case Keys.LeftControl:
                case Keys.RightControl:
                case Keys.LeftShift:
                case Keys.RightShift: return ImageType.BlankKeyLarge;
                case Keys.Left: return ImageType.LeftArrow;
                case Keys.Right: return ImageType.RightArrow;
                case Keys.Up: return ImageType.UpArrow;
                case Keys.Down: return ImageType.DownArrow;
                default: break;
            }
            return ImageType.BlankKeySmall;
        }

        /// <summary>
        /// Each wrapper draws whatever key Controller currently holds for its action, not a fixed
        /// letter, and passes every other argument through unchanged.
        /// </summary>
        public static void DrawWKey(Vector2 drawPosition, float transparency, float rotation, float scale,
                                    SpriteEffects spriteEffects, float baseLayerDepth)
        {
            DrawKey(drawPosition, transparency, rotation, scale, spriteEffects, baseLayerDepth, Controller.CustomOpenDoorAndInvert);
        }

        public static void DrawAKey(Vector2 drawPosition, float transparency, float rotation, float scale,
                                    SpriteEffects spriteEffects, float baseLayerDepth)
        {
            DrawKey(drawPosition, transparency, rotation, scale, spriteEffects, baseLayerDepth, Controller.CustomWalkLeft);
        }

        public static void DrawDKey(Vector2 drawPosition, float transparency, float rotation, float scale,
                                    SpriteEffects spriteEffects, float baseLayerDepth)
        {
            DrawKey(drawPosition, transparency, rotation, scale, spriteEffects, baseLayerDepth, Controller.CustomWalkRight);
        }

        public static void DrawLeftArrowKey(Vector2 drawPosition, float transparency, float rotation, float scale,
                                            SpriteEffects spriteEffects, float baseLayerDepth)
        {
            DrawKey(drawPosition, transparency, rotation, scale, spriteEffects, baseLayerDepth, Controller.CustomRotateCounterClockwise);
        }

        public static void DrawRightArrowKey(Vector2 drawPosition, float transparency, float rotation,
                                             float scale, SpriteEffects spriteEffects, float baseLayerDepth)
        {
            DrawKey(drawPosition, transparency, rotation, scale, spriteEffects, baseLayerDepth, Controller.CustomRotateClockwise);
        }

        public static void DrawSpaceKey(Vector2 drawPosition, float transparency, float rotation, float scale,
                                        SpriteEffects spriteEffects, float baseLayerDepth)
        {
            DrawKey(drawPosition, transparency, rotation, scale, spriteEffects, baseLayerDepth, Controller.CustomBacktrack);
        }

        /// <summary>
        /// A sticky flag: IsUsingTouch ORs in the live touch state on every call, so a single touch
        /// point makes it true and only an outside assignment can clear it.
        /// </summary>
        public static bool previouslyUsingTouchTile = false;
        public static bool IsUsingTouch()
        {
            previouslyUsingTouchTile |= GameWorld.controller.TouchManager.HasAtLeastOnePoint();
            return previouslyUsingTouchTile;
        }

        public static bool HasEverTilted = false;
        /// <summary>
        /// Reports the controller's IsUsingController flag; nothing here probes the hardware.
        /// </summary>
        public static bool IsGamePadConnected()
        {
            return GameWorld.controller.IsUsingController;
        }

        public static void DrawAOrW(Vector2 position, float transparency, float rotation, float scale, float layerDepth)
        {
            // Priority is touch first, then gamepad, then keyboard; the fingerprint and the
            // keyboard key are drawn at half the given scale, and the controller glyph at full
            // scale.
            if (IsUsingTouch())
            {
                Drawer.Draw(TextureStatic.Get(ImageType.Fingerprint), position,
                        TextureStatic.GetClipRectangle(ImageType.Fingerprint, 0), Color.White*transparency,
                        rotation, TextureStatic.GetOrigin(ImageType.Fingerprint, 0), scale*.5f, SpriteEffects.None,
                        layerDepth);
            }
            else if (IsGamePadConnected())
            {
                // The single-character string is drawn in the controller font and centred by
                // buttonOrigin, which was measured from the same string.
                Drawer.DrawControllerSymbol("'", position, Color.White * transparency, rotation,
                              buttonOrigin, Vector2.One * scale, SpriteEffects.None, layerDepth);
            }
            else
            {
                DrawWKey(position, transparency, rotation, scale * .5f, SpriteEffects.None, layerDepth);
            }
        }

        /// <summary>
        /// Lists the keys that may not be chosen as a custom binding, namely None, Escape and both
        /// Windows keys; every other key is allowed.
        /// </summary>
        public static bool IsForbiddenCustomKey(Keys key)
        {
            switch(key)
            {
                case Keys.None:
                case Keys.Escape:
                case Keys.LeftWindows:
                case Keys.RightWindows: return true;
                default: return false;
            }
        }
    }
}
