/*
 * Turns a TrueType file into the bytes of a SpriteFont .xnb in three stages. First, each wanted
 * character is rasterized with stb_truetype at one scale. Next, the bitmaps are shelf-packed into
 * a 512-pixel-wide RGBA buffer. Last, Xnb.Write wraps the texture, the glyph rectangles, cropping
 * rectangles, characters, metrics and kerning in the layout that the readers array declares. Every
 * per-glyph list is written in the ascending codepoint order of the glyph list, so entry i of each
 * list describes the same character.
 */
using System;
using System.Collections.Generic;
using System.IO;
using StbTrueTypeSharp;

namespace ContentBuilder
{
    /// <summary>
    /// Rasterizes a TrueType font into a SpriteFont .xnb: glyphs packed in rows into a white,
    /// premultiplied Color texture, with MonoGame's glyph bounds, cropping and kerning lists.
    /// Characters the font lacks are left out; '?' is the default character.
    /// </summary>
    internal static unsafe class Fonts
    {
        public static byte[] Build(string ttfPath, float pixelHeight, IEnumerable<int> codepoints)
        {
            byte[] data = File.ReadAllBytes(ttfPath);
            StbTrueType.stbtt_fontinfo font = StbTrueType.CreateFont(data, 0);
            // stb picks the scale so that ascent minus descent (descent is negative) spans
            // pixelHeight. With ascent 800, descent -200, lineGap 0 and pixelHeight 20, scale is
            // 0.02, baseline is 16 and lineSpacing is 20.
            float scale = StbTrueType.stbtt_ScaleForPixelHeight(font, pixelHeight);
            int ascent, descent, lineGap;
            StbTrueType.stbtt_GetFontVMetrics(font, &ascent, &descent, &lineGap);
            int baseline = (int)Math.Ceiling(ascent * scale);
            int lineSpacing = (int)Math.Ceiling((ascent - descent + lineGap) * scale);

            // The sorted set drops duplicate codepoints and orders the rest ascending. '?' is
            // always asked for, though the check below still leaves it out if the font has no
            // glyph for it.
            SortedSet<int> chars = new SortedSet<int>(codepoints) { '?' };
            List<(char Char, byte[] Pixels, int W, int H, int X0, int Y0, int Advance)> glyphs = new List<(char, byte[], int, int, int, int, int)>();
            foreach (int c in chars)
            {
                // A codepoint above 0xFFFF cannot be held in a 16-bit char, and glyph index 0
                // means the font has no glyph. The space is kept even then, since it only needs an
                // advance.
                if (c > 0xFFFF || (c != ' ' && StbTrueType.stbtt_FindGlyphIndex(font, c) == 0))
                {
                    continue;
                }
                int advance, bearing, w, h, x0, y0;
                StbTrueType.stbtt_GetCodepointHMetrics(font, c, &advance, &bearing);
                // x0 and y0 are the bitmap's offsets from the pen position on the baseline, so y0
                // is negative for ink above it. A blank glyph such as the space can give a 0 by 0
                // size and a null bitmap; the copy loop then runs zero times, and the null check
                // skips the free.
                byte* bitmap = StbTrueType.stbtt_GetCodepointBitmap(font, scale, scale, c, &w, &h, &x0, &y0);
                byte[] pixels = new byte[w * h];
                for (int i = 0; i < pixels.Length; i++)
                {
                    pixels[i] = bitmap[i];
                }
                if (bitmap != null)
                {
                    StbTrueType.stbtt_FreeBitmap(bitmap, null);
                }
                // The advance is rounded once here to whole pixels, and the kerning below derives
                // the right bearing from this rounded value.
                glyphs.Add(((char)c, pixels, w, h, x0, y0, (int)Math.Round(advance * scale)));
            }

            // Shelf packing into a texture 512 pixels wide, one pixel apart.
            const int width = 512;
            int x = 0, y = 0, rowHeight = 0;
            List<(int X, int Y)> places = new List<(int, int)>();
            foreach (var g in glyphs)
            {
                // A glyph that would cross the right edge, counting its one-pixel gap, starts a
                // new shelf below the tallest glyph of the current one. With 10-pixel-wide glyphs
                // each takes 11 pixels, so 46 fit on a shelf (506 pixels) and the 47th opens the
                // next shelf.
                if (x + g.W + 1 > width)
                {
                    x = 0;
                    y += rowHeight + 1;
                    rowHeight = 0;
                }
                places.Add((x, y));
                x += g.W + 1;
                rowHeight = Math.Max(rowHeight, g.H);
            }
            // The texture is exactly as tall as the used shelves plus one pixel of gap.
            int height = y + rowHeight + 1;
            byte[] rgba = new byte[width * height * 4];
            for (int i = 0; i < glyphs.Count; i++)
            {
                var g = glyphs[i];
                for (int row = 0; row < g.H; row++)
                {
                    for (int col = 0; col < g.W; col++)
                    {
                        byte a = g.Pixels[row * g.W + col];
                        int p = ((places[i].Y + row) * width + places[i].X + col) * 4;
                        // The three colour channels and alpha all take the coverage value, which
                        // is white premultiplied by that coverage.
                        rgba[p] = rgba[p + 1] = rgba[p + 2] = rgba[p + 3] = a;
                    }
                }
            }

            string[] readers =
            {
                "Microsoft.Xna.Framework.Content.SpriteFontReader, MonoGame.Framework",
                Xnb.Texture2DReader,
                "Microsoft.Xna.Framework.Content.ListReader`1[[Microsoft.Xna.Framework.Rectangle, MonoGame.Framework]], MonoGame.Framework",
                "Microsoft.Xna.Framework.Content.RectangleReader, MonoGame.Framework",
                "Microsoft.Xna.Framework.Content.ListReader`1[[System.Char, System.Private.CoreLib]], MonoGame.Framework",
                "Microsoft.Xna.Framework.Content.CharReader, MonoGame.Framework",
                "Microsoft.Xna.Framework.Content.ListReader`1[[Microsoft.Xna.Framework.Vector3, MonoGame.Framework]], MonoGame.Framework",
                "Microsoft.Xna.Framework.Content.Vector3Reader, MonoGame.Framework",
            };
            // The number written before each object is its reader's position in readers plus one.
            // So 2 is the texture, 3 the rectangle lists, 5 the character list and 7 the Vector3
            // list.
            return Xnb.Write(readers, w =>
            {
                w.Write7BitEncodedInt(2);
                Xnb.WriteTexture(w, width, height, rgba);
                // Glyph bounds in the texture, then cropping: where the bitmap sits in the line.
                w.Write7BitEncodedInt(3);
                w.Write(glyphs.Count);
                for (int i = 0; i < glyphs.Count; i++)
                {
                    WriteRectangle(w, places[i].X, places[i].Y, glyphs[i].W, glyphs[i].H);
                }
                w.Write7BitEncodedInt(3);
                w.Write(glyphs.Count);
                foreach (var g in glyphs)
                {
                    // A cropping rectangle places the bitmap inside a line lineSpacing tall. With
                    // baseline 16 and a glyph whose top is 12 pixels above the baseline (Y0 of
                    // -12), the bitmap starts 4 pixels down.
                    WriteRectangle(w, 0, baseline + g.Y0, g.W, lineSpacing);
                }
                w.Write7BitEncodedInt(5);
                w.Write(glyphs.Count);
                foreach (var g in glyphs)
                {
                    w.Write(g.Char);
                }
                // Line spacing comes first, then an extra spacing of 0 between characters.
                w.Write(lineSpacing);
                w.Write(0f);
                // Kerning: left bearing, bitmap width, right bearing (their sum is the advance).
                w.Write7BitEncodedInt(7);
                w.Write(glyphs.Count);
                foreach (var g in glyphs)
                {
                    w.Write((float)g.X0);
                    w.Write((float)g.W);
                    // With an advance of 10, X0 of 1 and width 7, the right bearing is 2, so the
                    // three add back up to 10.
                    w.Write((float)(g.Advance - g.X0 - g.W));
                }
                // True says a default character follows, and '?' is drawn for characters absent
                // from the list.
                w.Write(true);
                w.Write('?');
            });
        }

        private static void WriteRectangle(BinaryWriter w, int x, int y, int width, int height)
        {
            w.Write(x);
            w.Write(y);
            w.Write(width);
            w.Write(height);
        }
    }
}
