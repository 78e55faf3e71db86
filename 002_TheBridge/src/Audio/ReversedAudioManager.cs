using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using TheBridge.Audio.Enums;
using TheBridge.Clock;
using TheBridge.GameElements;

namespace TheBridge.Audio
{
    /// <summary>
    /// Supplies the gameplay sounds that AudioManager does not load itself, and plays them
    /// backwards while time is rewound: every play of one of them is recorded on the
    /// GameClock.BacktrackNow scale, and when a rewind reaches back into a recorded sound its
    /// reversed copy plays, faster the faster the rewind runs.
    /// </summary>
    class ReversedAudioManager
    {
        /// <summary>The most plays remembered; older ones are forgotten first.</summary>
        const int MaxRecords = 256;

        class Record
        {
            public SpecialSoundType Type;
            public long Start, End;
            public float Volume, Pitch, Pan;
            public bool PlayedReversed;
        }

        /// <summary>Reversed 16-bit samples of a sound, kept to make copies at other speeds.</summary>
        class Samples
        {
            public byte[] Data;
            public int SampleRate, Channels;
        }

        readonly AudioManager owner;
        readonly Dictionary<SpecialSoundType, SoundEffect> sounds = new Dictionary<SpecialSoundType, SoundEffect>();
        readonly Dictionary<SpecialSoundType, Samples> reversedSamples = new Dictionary<SpecialSoundType, Samples>();
        readonly Dictionary<SoundAndSpeed, SoundEffect> reversedSounds = new Dictionary<SoundAndSpeed, SoundEffect>();
        readonly List<Record> records = new List<Record>();

        /// <summary>
        /// Runs on AudioManager's loading thread and loads every sound before AudioManager can see
        /// this object. A sound that can't be loaded is left out; one whose samples can't be read
        /// plays forwards only.
        /// </summary>
        public ReversedAudioManager(AudioManager owner)
        {
            this.owner = owner;
            // The gameplay sounds, at Sounds\default\[name], are the members after EndNoise, the
            // ones AudioManager's loading thread leaves to this class.
            for (SpecialSoundType type = SpecialSoundType.EndNoise + 1; type <= SpecialSoundType.WallStop3; type++)
            {
                string path = @"Sounds\default\" + type;
                try
                {
                    sounds[type] = GameWorld.SharedContent.Load<SoundEffect>(path);
                    Samples samples = ReadReversedSamples(Path.Combine(GameWorld.SharedContent.RootDirectory, path + ".xnb").Replace('\\', '/'));
                    if (samples != null)
                        reversedSamples[type] = samples;
                }
                catch (Exception)
                {
                }
            }
        }

        public SoundEffect TryGetValue(SpecialSoundType type)
        {
            SoundEffect sound;
            return sounds.TryGetValue(type, out sound) ? sound : null;
        }

        /// <summary>Records a play that starts now and lasts durationTicks.</summary>
        public void RegisterSound(SpecialSoundType type, long durationTicks, float volume, float pitch, float pan)
        {
            lock (records)
            {
                if (records.Count >= MaxRecords)
                    records.RemoveAt(0);
                records.Add(new Record { Type = type, Start = GameClock.BacktrackNow, End = GameClock.BacktrackNow + durationTicks, Volume = volume, Pitch = pitch, Pan = pan });
            }
        }

        /// <summary>
        /// While rewinding, plays the reversed copy of each recorded sound that the rewind has
        /// reached, once, and forgets sounds rewound past their start.
        /// </summary>
        public void Update()
        {
            if (!TimeBacktracker.IsActive())
                return;
            long now = GameClock.BacktrackNow;
            float speed = TimeBacktracker.GetBacktrackSpeed();
            lock (records)
            {
                for (int i = records.Count - 1; i >= 0; i--)
                {
                    Record record = records[i];
                    if (record.Start >= now)
                    {
                        records.RemoveAt(i);
                    }
                    else if (!record.PlayedReversed && record.End > now)
                    {
                        record.PlayedReversed = true;
                        Play(record, speed);
                    }
                }
            }
        }

        public void Reset()
        {
            lock (records)
            {
                records.Clear();
            }
        }

        /// <summary>
        /// Copies are made at whole powers of two of the normal speed; the pitch makes up the rest
        /// (a pitch of 1 is twice the speed).
        /// </summary>
        void Play(Record record, float speed)
        {
            Samples samples;
            if (!reversedSamples.TryGetValue(record.Type, out samples))
                return;
            int copySpeed = 1;
            while (copySpeed * 2 <= speed && copySpeed < 4)
                copySpeed *= 2;
            SoundAndSpeed key = new SoundAndSpeed(record.Type, copySpeed);
            SoundEffect sound;
            if (!reversedSounds.TryGetValue(key, out sound))
            {
                sound = new SoundEffect(Resample(samples, copySpeed), samples.SampleRate, (AudioChannels)samples.Channels);
                reversedSounds[key] = sound;
            }
            float pitch = MathHelper.Clamp(record.Pitch + (float)Math.Log(speed / copySpeed, 2), -1, 1);
            owner.CreateSoundInstance(false, sound, record.Volume, pitch, record.Pan);
        }

        /// <summary>Keeps every speed-th sample frame.</summary>
        static byte[] Resample(Samples samples, int speed)
        {
            int frame = 2 * samples.Channels, frames = samples.Data.Length / frame / speed;
            byte[] data = new byte[Math.Max(1, frames) * frame];
            for (int i = 0; i < frames; i++)
                Array.Copy(samples.Data, i * speed * frame, data, i * frame, frame);
            return data;
        }

        /// <summary>
        /// Reads the samples of a compiled sound file (header, type readers, then the wave format,
        /// the sample data and the loop and duration values; uncompressed or LZ4-compressed) and
        /// reverses their order. Only 16-bit PCM is read; anything else gives null.
        /// </summary>
        static Samples ReadReversedSamples(string file)
        {
            byte[] bytes;
            using (Stream stream = TitleContainer.OpenStream(file))
            using (MemoryStream memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                bytes = memory.ToArray();
            }
            if (bytes.Length < 10 || Encoding.ASCII.GetString(bytes, 0, 3) != "XNB" || (bytes[5] & 0x80) != 0)
                return null;
            byte[] body = (bytes[5] & 0x40) != 0 ? DecodeLz4(bytes, 14, BitConverter.ToInt32(bytes, 10)) : new ArraySegment<byte>(bytes, 10, bytes.Length - 10).ToArray();
            using (BinaryReader reader = new BinaryReader(new MemoryStream(body), Encoding.UTF8))
            {
                int readerCount = reader.Read7BitEncodedInt();
                for (int i = 0; i < readerCount; i++)
                {
                    reader.ReadString();
                    reader.ReadInt32();
                }
                reader.Read7BitEncodedInt();
                reader.Read7BitEncodedInt();
                byte[] format = reader.ReadBytes(reader.ReadInt32());
                byte[] data = reader.ReadBytes(reader.ReadInt32());
                if (format.Length < 16 || BitConverter.ToInt16(format, 0) != 1 || BitConverter.ToInt16(format, 14) != 16)
                    return null;
                int channels = BitConverter.ToInt16(format, 2), frame = 2 * channels;
                byte[] reversed = new byte[data.Length - data.Length % frame];
                for (int i = 0; i < reversed.Length; i += frame)
                    Array.Copy(data, i, reversed, reversed.Length - frame - i, frame);
                return new Samples { Data = reversed, SampleRate = BitConverter.ToInt32(format, 4), Channels = channels };
            }
        }

        /// <summary>
        /// Unpacks an LZ4 block: each sequence is a token (literal count, match length - 4), the
        /// literals, then a two-byte offset back into the output and the match to copy from there.
        /// </summary>
        static byte[] DecodeLz4(byte[] source, int start, int size)
        {
            byte[] output = new byte[size];
            int s = start, d = 0;
            while (s < source.Length && d < size)
            {
                int token = source[s++], literals = token >> 4, length = token & 15, b;
                if (literals == 15)
                    do { b = source[s++]; literals += b; } while (b == 255);
                Array.Copy(source, s, output, d, literals);
                s += literals;
                d += literals;
                if (s >= source.Length)
                    break;
                int offset = source[s] | source[s + 1] << 8;
                s += 2;
                if (length == 15)
                    do { b = source[s++]; length += b; } while (b == 255);
                for (length += 4; length > 0; length--, d++)
                    output[d] = output[d - offset];
            }
            return output;
        }
    }
}
