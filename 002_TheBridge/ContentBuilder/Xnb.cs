/*
 * Builds every .xnb through one path. Write serializes the reader list and lets a callback write
 * the asset body into memory, Lz4.Compress packs that body, and a fixed 14-byte header is put in
 * front. Texture, SoundEffect, Song and Effect each pass the reader names their asset needs, plus
 * a callback that writes that asset's fields. WriteTexture is also called by the font builder,
 * which writes a texture inside its own asset.
 */
using System;
using System.IO;
using System.Text;

namespace ContentBuilder
{
    /// <summary>
    /// Writes MonoGame .xnb files for DesktopGL ('d'), format version 5, LZ4-compressed, as
    /// MonoGame 3.8's ContentManager reads them: the type reader list, no shared resources, then
    /// the asset written by the first reader.
    /// </summary>
    internal static class Xnb
    {
        public const string Texture2DReader = "Microsoft.Xna.Framework.Content.Texture2DReader, MonoGame.Framework";

        public static byte[] Write(string[] readers, Action<BinaryWriter> writeAsset)
        {
            MemoryStream body = new MemoryStream();
            using (BinaryWriter w = new BinaryWriter(body, Encoding.UTF8, true))
            {
                // Each reader entry is its name as a length-prefixed string, followed by an int
                // version of 0.
                w.Write7BitEncodedInt(readers.Length);
                foreach (string reader in readers)
                {
                    w.Write(reader);
                    w.Write(0);
                }
                // After a count of 0 shared resources, the 1 selects the first reader for the
                // asset, so readers[0] must be the asset's own reader.
                w.Write7BitEncodedInt(0);
                w.Write7BitEncodedInt(1);
                writeAsset(w);
            }
            // The header needs both the compressed and the raw size, so the whole body is built
            // and compressed before anything goes into the file.
            byte[] raw = body.ToArray();
            byte[] packed = Lz4.Compress(raw);
            MemoryStream file = new MemoryStream();
            using (BinaryWriter w = new BinaryWriter(file))
            {
                w.Write(Encoding.ASCII.GetBytes("XNBd"));
                w.Write((byte)5);
                w.Write((byte)0x40);
                // The file size counts the header itself: 4 bytes of XNBd, two single bytes and
                // two ints make 14. The decompressed size follows it.
                w.Write(14 + packed.Length);
                w.Write(raw.Length);
                w.Write(packed);
            }
            return file.ToArray();
        }

        /// <summary>A Color texture with one mip level; pixels are premultiplied RGBA bytes.</summary>
        public static void WriteTexture(BinaryWriter w, int width, int height, byte[] rgba)
        {
            // The first int is the surface format. Then come the size, a mip count of 1, and the
            // byte count of that single level, which has to equal width times height times 4.
            w.Write(0);
            w.Write(width);
            w.Write(height);
            w.Write(1);
            w.Write(rgba.Length);
            w.Write(rgba);
        }

        public static byte[] Texture(int width, int height, byte fill)
        {
            // Every byte, alpha included, is fill, so 255 gives opaque white and 0 gives a fully
            // transparent texture.
            byte[] rgba = new byte[width * height * 4];
            Array.Fill(rgba, fill);
            return Write(new[] { Texture2DReader }, w => WriteTexture(w, width, height, rgba));
        }

        /// <summary>Silent 16-bit mono PCM at 11025 Hz.</summary>
        public static byte[] SoundEffect(double seconds)
        {
            const int rate = 11025;
            int samples = (int)(rate * seconds);
            return Write(new[] { "Microsoft.Xna.Framework.Content.SoundEffectReader, MonoGame.Framework" }, w =>
            {
                // These 18 bytes are a WAVEFORMATEX: PCM tag 1, one channel, the rate, bytes per
                // second (rate times 2), block align 2, 16 bits and no extra bytes.
                w.Write(18);
                w.Write((short)1);
                w.Write((short)1);
                w.Write(rate);
                w.Write(rate * 2);
                w.Write((short)2);
                w.Write((short)16);
                w.Write((short)0);
                // The data is samples times 2 zero bytes, followed by loop start 0, a loop length
                // of all samples, and the duration in milliseconds. For 0.5 seconds that gives
                // 5512 samples (5512.5 truncated), 11024 bytes and 500.
                w.Write(samples * 2);
                w.Write(new byte[samples * 2]);
                w.Write(0);
                w.Write(samples);
                w.Write((int)(seconds * 1000));
            });
        }

        /// <summary>A Song pointing at an .ogg file beside it (relative file name).</summary>
        public static byte[] Song(string oggFileName, int durationMs)
        {
            string[] readers =
            {
                "Microsoft.Xna.Framework.Content.SongReader, MonoGame.Framework",
                "Microsoft.Xna.Framework.Content.Int32Reader, MonoGame.Framework",
            };
            return Write(readers, w =>
            {
                w.Write(oggFileName);
                // 2 selects Int32Reader, the second reader, for the duration that follows.
                w.Write7BitEncodedInt(2);
                w.Write(durationMs);
            });
        }

        public static byte[] Effect(byte[] mgfx)
        {
            return Write(new[] { "Microsoft.Xna.Framework.Content.EffectReader, MonoGame.Framework" }, w =>
            {
                // The mgfx bytes are stored unchanged after their length.
                w.Write(mgfx.Length);
                w.Write(mgfx);
            });
        }
    }

    /// <summary>
    /// A plain greedy LZ4 block compressor (no frame), the stream MonoGame's Lz4DecoderStream reads.
    /// </summary>
    internal static class Lz4
    {
        public static byte[] Compress(byte[] src)
        {
            // The capacity is only a starting size; the stream grows as needed.
            MemoryStream dst = new MemoryStream(src.Length / 64 + 64);
            // The table maps a hash of four bytes to the last position where they were seen, and
            // -1 means none yet.
            int[] table = new int[1 << 16];
            Array.Fill(table, -1);
            int n = src.Length;
            int anchor = 0;
            int i = 0;
            // LZ4 requires the last match to start at least 12 bytes before the end and the last 5
            // bytes to be literals, which gives the bounds here and on the match loop. An input of
            // 12 bytes or fewer becomes one literal-only sequence, and an empty input becomes a
            // single token byte of 0.
            while (i < n - 12)
            {
                uint seq = BitConverter.ToUInt32(src, i);
                // The product's top 16 bits index the 65536-entry table.
                int hash = (int)((seq * 2654435761u) >> 16);
                int candidate = table[hash];
                table[hash] = i;
                // The four bytes are compared again because different sequences can share a hash.
                // The offset must also fit the two-byte field.
                if (candidate >= 0 && i - candidate <= 65535 && BitConverter.ToUInt32(src, candidate) == seq)
                {
                    int length = 4;
                    while (i + length < n - 5 && src[candidate + length] == src[i + length])
                    {
                        length++;
                    }
                    // The sequence is written as the token and the pending literals, then the
                    // little-endian offset, then any extra match-length bytes. Match lengths are
                    // stored minus the 4-byte minimum.
                    WriteSequence(dst, src, anchor, i - anchor, length - 4);
                    dst.WriteByte((byte)(i - candidate));
                    dst.WriteByte((byte)((i - candidate) >> 8));
                    WriteLength(dst, length - 4);
                    i += length;
                    anchor = i;
                }
                else
                {
                    i++;
                }
            }
            // The bytes after the last match go out as a final sequence with no match and no
            // offset.
            WriteSequence(dst, src, anchor, n - anchor, 0);
            return dst.ToArray();
        }

        private static void WriteSequence(MemoryStream dst, byte[] src, int start, int literals, int matchLength)
        {
            // The high nibble is the literal count and the low nibble the match length, each
            // capped at 15; WriteLength writes the rest.
            dst.WriteByte((byte)((Math.Min(literals, 15) << 4) | Math.Min(matchLength, 15)));
            WriteLength(dst, literals);
            dst.Write(src, start, literals);
        }

        /// <summary>The bytes after a token nibble of 15: runs of 255, then the rest.</summary>
        private static void WriteLength(MemoryStream dst, int length)
        {
            // For example, 300 is written as a nibble of 15 and then the bytes 255 and 30, since
            // 15 + 255 + 30 = 300. A length of exactly 15 still writes one 0 byte.
            if (length < 15)
            {
                return;
            }
            length -= 15;
            while (length >= 255)
            {
                dst.WriteByte(255);
                length -= 255;
            }
            dst.WriteByte((byte)length);
        }
    }
}
