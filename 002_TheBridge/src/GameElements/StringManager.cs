/*
 * Maps language names and indices to each other, and serves localized text for the current
 * language from embedded UTF-16 resource files that hold one phrase per line. Initiallize sets
 * English and marks no language as loaded, so the first GetString call loads a stream. GetString
 * notices any later change to CurrentLanguageIndex and reloads through LoadStream under a lock.
 * The stream and reader are shared static state: each lookup skips lines up to the phrase's
 * number, reads one line, then rewinds to the start for the next call.
 */
namespace TheBridge.GameElements
{
    using System;
    using System.IO;
    using System.Reflection;

    public static class StringManager
    {
        /// <summary>
        /// Indices run from 0 to 16 in this order. Languages and ConvertFromIndexToEnglishLanguage
        /// use the same order, and CurrentLanguageIsRomance depends on English through Portuguese
        /// being 0 to 6.
        /// </summary>
        public const int English = 0;
        public const int Spanish = 1;
        public const int French = 2;
        public const int German = 3;
        public const int Italian = 4;
        public const int Dutch = 5;
        public const int Portuguese = 6;
        public const int Turkish = 7;
        public const int Hungarian = 8;
        public const int Russian = 9;
        public const int Romanian = 10;
        public const int Polish = 11;
        public const int Japanese = 12;
        public const int SimplifiedChinese = 13;
        public const int Korean = 14;
        public const int Thai = 15;
        public const int Arabic = 16;

        /// <summary>
        /// Setting this is enough to switch text, because GetString compares it with the last
        /// loaded language; GetString sets it back to English when no reader exists.
        /// </summary>
        public static int CurrentLanguageIndex;
        /// <summary>
        /// Display names indexed by the constants above; the array is null until Initiallize runs.
        /// </summary>
        public static string[] Languages;

        private static object lockObject = new object();
        private static Stream textStream;
        private static TextReader textReader;
        /// <summary>
        /// Language whose stream is loaded. Initiallize sets it to -1 so that the first GetString
        /// call always loads.
        /// </summary>
        private static int lastLanguageForStringQuery;

        /// <summary>
        /// The input must already be lower case, because the switch is case-sensitive and "Spanish"
        /// would fall to the default. "brazilian" maps to Portuguese, every listed Chinese spelling
        /// (traditional included) maps to SimplifiedChinese, and unknown names give English.
        /// </summary>
        public static int ConvertFromLanguageToIndex(string englishLanguageLowerCase)
        {
            switch (englishLanguageLowerCase)
            {
                case "english":
                    return English;
                case "spanish":
                    return Spanish;
                case "french":
                    return French;
                case "german":
                    return German;
                case "italian":
                    return Italian;
                case "dutch":
                    return Dutch;
                case "brazilian":
                case "portuguese":
                    return Portuguese;
                case "turkish":
                    return Turkish;
                case "hungarian":
                    return Hungarian;
                case "russian":
                    return Russian;
                case "romanian":
                    return Romanian;
                case "polish":
                    return Polish;
                case "japanese":
                    return Japanese;
                case "simplifiedchinese":
                case "simplified chinese":
                case "traditionalchinese":
                case "traditional chinese":
                case "chinese":
                    return SimplifiedChinese;
                case "korean":
                    return Korean;
                case "thai":
                    return Thai;
                case "arabic":
                    return Arabic;
                default: return English;
            }
        }

        /// <summary>
        /// Gives the name used in the resource file name. Out-of-range indices give "English", so
        /// LoadStream then opens the English file.
        /// </summary>
        public static string ConvertFromIndexToEnglishLanguage(int index)
        {
            switch (index)
            {
                case English:
                    return "English";
                case Spanish:
                    return "Spanish";
                case French:
                    return "French";
                case German:
                    return "German";
                case Italian:
                    return "Italian";
                case Dutch:
                    return "Dutch";
                case Portuguese:
                    return "Portuguese";
                case Turkish:
                    return "Turkish";
                case Hungarian:
                    return "Hungarian";
                case Russian:
                    return "Russian";
                case Romanian:
                    return "Romanian";
                case Polish:
                    return "Polish";
                case Japanese:
                    return "Japanese";
                case SimplifiedChinese:
                    return "SimplifiedChinese";
                case Korean:
                    return "Korean";
                case Thai:
                    return "Thai";
                case Arabic:
                    return "Arabic";
                default: return "English";
            }
        }

        public static string GetStartingLanguage()
        {
            return "English";
        }

        /// <summary>
        /// True for indices 0 through 6, that is, English through Portuguese in the constant order.
        /// </summary>
        public static bool CurrentLanguageIsRomance()
        {
            return (CurrentLanguageIndex <= Portuguese);
        }

        public static void Initiallize()
        {
            CurrentLanguageIndex = English;
            lastLanguageForStringQuery = -1;
            Languages = new[] { "English", "Español", "Français", "Deutsch", "Italiano", "Nederlands", "Português", "Türkçe", "Magyar", "Russian", "Româna", "Polski", "Japanese", "Chinese", "Korean", "Thai", "Arabic" };
        }

        /// <summary>
        /// Returns the input unchanged for every language except Thai. For Thai, each listed
        /// accented letter is replaced by its plain letter.
        /// </summary>
        public static string RemoveRomanceAccents(string input)
        {
            if (CurrentLanguageIndex != Thai)
            {
                return input;
            }
            return input.Replace("ñ", "n").Replace("ç", "c").Replace("ê", "e").Replace("ü", "u").Replace("â", "a").Replace("ö", "o").Replace("é", "e").Replace("Ö", "O");
        }

        /// <summary>
        /// Japanese puts a fixed character before the Press phrase and Korean adds a fixed ending
        /// after it; every other language returns the phrase as is.
        /// </summary>
        public static string GetPressKeywordHackInToContinue()
        {
            if (CurrentLanguageIndex == Japanese) // Japanese is kind of weird
            {
                return "を" + GetString(Phrase.Press);
            }
            else if (CurrentLanguageIndex == Korean)
            {
                return GetString(Phrase.Press) + "하십시오";
            }

            return GetString(Phrase.Press);
        }

        private static void LoadStream()
        {
            var oldStream = textStream;
            var oldTextReader = textReader;
            try
            {
                // The resource name comes from the English name; for example, index 13 gives
                // "TheBridge.Strings.SimplifiedChinese.txt", read as UTF-16 little-endian.
                textStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("TheBridge.Strings." + ConvertFromIndexToEnglishLanguage(CurrentLanguageIndex) + ".txt");
                textReader = new StreamReader(textStream, System.Text.Encoding.Unicode);

                if (oldStream != null || oldTextReader != null)
                {
                    oldStream = null;
                    oldTextReader = null;

                    GC.Collect();
                }

            }
            catch
            {
                // If the resource is missing, GetManifestResourceStream returns null and the
                // StreamReader constructor throws, so the previous stream and reader are restored.
                textReader = oldTextReader;
                textStream = oldStream;
            }
        }

        /// <summary>
        /// Extension method, so callers can write phrase.GetString(). The phrase's numeric value is
        /// its zero-based line in the file.
        /// </summary>
        public static string GetString(this Phrase phrase)
        {
            string returnValue;
            lock (lockObject)
            {
                if (lastLanguageForStringQuery != CurrentLanguageIndex)
                {
                    LoadStream();
                    lastLanguageForStringQuery = CurrentLanguageIndex;
                }

                if(textReader != null)
                {
                    var xValue = (int)phrase;
                    for (int i = 0; i < xValue; i++)
                    {
                        textReader.ReadLine();
                    }

                    returnValue = textReader.ReadLine();
                
                    // Rewinds the shared stream and drops the reader's buffer so the next call
                    // counts from the first line again. Resetting only the position would leave
                    // buffered text from the old position in the reader.
                    var streamReader = textReader as StreamReader;
                    if (streamReader != null)
                    {
                        streamReader.BaseStream.Position = 0;
                        streamReader.DiscardBufferedData();
                    }
                }
                else
                {
                    // With no reader, the language falls back to English and loads it, and this
                    // call returns an empty string.
                    CurrentLanguageIndex = English;
                    LoadStream();
                    returnValue = string.Empty;
                }
            }

            return returnValue;
        }
    }
}
