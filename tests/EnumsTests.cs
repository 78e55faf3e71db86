/*
 * Checks the embedded English phrase table against the Phrase enum: one non-blank line per phrase
 * in the enum's order. Repeated lookups must give the same text, and a language with no table
 * answers in English.
 */
using System;
using System.IO;
using System.Text;
using TheBridge.GameElements;
using Xunit;

namespace TheBridge.Tests
{
    [Collection("GameWorld")]
    public class EnumsTests
    {
        [Fact]
        public void EveryPhraseHasItsOwnLineInTheEnglishTable()
        {
            var stream = typeof(StringManager).Assembly.GetManifestResourceStream("TheBridge.Strings.English.txt");
            Assert.NotNull(stream);
            byte[] bytes = new BinaryReader(stream).ReadBytes((int)stream.Length);
            // The file must not open with FF FE, the UTF-16 little-endian byte order mark.
            // GetString would keep it as a leading character of the first phrase.
            Assert.False(bytes.Length >= 2 && bytes[0] == 0xFF && bytes[1] == 0xFE);
            // Trailing newlines are trimmed so a final line break adds no empty line; line n then
            // belongs to the phrase whose value is n.
            string[] lines = Encoding.Unicode.GetString(bytes).TrimEnd('\n').Split('\n');
            Assert.Equal(Enum.GetValues<Phrase>().Length, lines.Length);

            StringManager.Initiallize();
            foreach (Phrase phrase in Enum.GetValues<Phrase>())
            {
                Assert.Equal(lines[(int)phrase], phrase.GetString());
                Assert.False(string.IsNullOrWhiteSpace(lines[(int)phrase]));
            }
        }

        [Fact]
        public void GetStringRewindsBetweenLookups()
        {
            StringManager.Initiallize();
            // The second pass repeats the lookups after later phrases were read, so no result may
            // depend on the lookup before it.
            for (int i = 0; i < 2; i++)
            {
                Assert.Equal("Windowed", StringManager.GetString(Phrase.Windowed));
                Assert.Equal("Achievements", StringManager.GetString(Phrase.Achievements));
                Assert.Equal("Only everything", StringManager.GetString(Phrase.OnlyEverything));
            }
            Assert.Contains("/", StringManager.GetString(Phrase.OpenDoorInvert));
        }

        [Fact]
        public void ALanguageWithoutATableFallsBackToEnglish()
        {
            StringManager.Initiallize();
            int language = StringManager.CurrentLanguageIndex;
            try
            {
                StringManager.CurrentLanguageIndex = StringManager.French;
                StringManager.GetString(Phrase.Loading);
                Assert.Equal("Loading", StringManager.GetString(Phrase.Loading));
            }
            finally
            {
                StringManager.CurrentLanguageIndex = language;
            }
        }
    }
}
