/*
 * Loads and saves the options in a line-based text file. LoadSettings first sets the language and
 * touch calibration from the platform. It then reads every line into a dictionary and pulls each
 * option through a typed Read overload that falls back to the option's present value. WriteFile
 * writes the same names back from the same fields, so values carry over between sessions. Both go
 * through FilePath, which is worked out again on every access, so a change to the environment
 * variable takes effect at once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using TheBridge.GameElements;
using TheBridge.Input;
using TheBridge.Rendering;

namespace TheBridge.Storage
{
    /// <summary>
    /// Keeps every value the options menus change in a plain text file of "name=value" lines:
    /// settings.txt in the game's folder under the user's data folder, or the file that the
    /// THEBRIDGE_SETTINGS environment variable names. A missing file or a bad line keeps the
    /// current value.
    /// </summary>
    static class SettingsManager
    {
        static string FilePath
        {
            get
            {
                // A set, non-empty variable takes the place of the default location.
                string path = Environment.GetEnvironmentVariable("THEBRIDGE_SETTINGS");
                if (string.IsNullOrEmpty(path))
                {
                    // The Create option only makes sure the local application data folder itself
                    // exists; WriteFile makes the game's subfolder.
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), GameWorld.GameTitle, "settings.txt");
                }
                return path;
            }
        }

        /// <summary>
        /// Reads the file and applies it. Graphics values are only stored in the graphics manager;
        /// the first Draw applies them through Drawer.OnGraphicsChange.
        /// </summary>
        public static void LoadSettings()
        {
            // These defaults are set before the file is read, so they hold even when the file is
            // missing or has no Language line.
            StringManager.CurrentLanguageIndex = StringManager.ConvertFromLanguageToIndex(StringManager.GetStartingLanguage().ToLower());
            TouchManager.DeviceDependentTouchMultiplier = TouchManager.GetInitialTouchCalibration();
            Dictionary<string, string> values = new Dictionary<string, string>();
            try
            {
                foreach (string line in File.ReadAllLines(FilePath))
                {
                    // Each line splits at its first '=', so a value may itself contain '='. A line
                    // with no '=', or one starting with '=', is skipped. Names and values are
                    // trimmed, and a later line with the same name overwrites an earlier one.
                    int split = line.IndexOf('=');
                    if (split > 0)
                        values[line.Substring(0, split).Trim()] = line.Substring(split + 1).Trim();
                }
            }
            catch (Exception)
            {
                // A missing or unreadable file ends loading here, which leaves every option below
                // at its current value.
                return;
            }
            GameWorld.audioManager.MusicVolume = Read(values, "MusicVolume", GameWorld.audioManager.MusicVolume);
            GameWorld.audioManager.SoundVolume = Read(values, "SoundVolume", GameWorld.audioManager.SoundVolume);
            // An index outside Languages is ignored rather than applied.
            int language = Read(values, "Language", StringManager.CurrentLanguageIndex);
            if (language >= 0 && language < StringManager.Languages.Length)
                StringManager.CurrentLanguageIndex = language;
            GameWorld.graphicsManager.IsFullScreen = Read(values, "FullScreen", GameWorld.graphicsManager.IsFullScreen);
            GameWorld.graphicsManager.PreferredBackBufferWidth = Read(values, "Width", GameWorld.graphicsManager.PreferredBackBufferWidth);
            GameWorld.graphicsManager.PreferredBackBufferHeight = Read(values, "Height", GameWorld.graphicsManager.PreferredBackBufferHeight);
            Drawer.TurnOnBorders = Read(values, "Borders", Drawer.TurnOnBorders);
            Controller.EnableRumbling = Read(values, "Rumble", Controller.EnableRumbling);
            Controller.EnableTilt = Read(values, "Tilt", Controller.EnableTilt);
            Controller.InvertTilt = Read(values, "InvertTilt", Controller.InvertTilt);
            PCIntegrator.HasEverTilted = Read(values, "HasEverTilted", PCIntegrator.HasEverTilted);
            Controller.CustomWalkLeft = Read(values, "WalkLeft", Controller.CustomWalkLeft);
            Controller.CustomWalkRight = Read(values, "WalkRight", Controller.CustomWalkRight);
            Controller.CustomRotateCounterClockwise = Read(values, "RotateCounterClockwise", Controller.CustomRotateCounterClockwise);
            Controller.CustomRotateClockwise = Read(values, "RotateClockwise", Controller.CustomRotateClockwise);
            Controller.CustomOpenDoorAndInvert = Read(values, "OpenDoorAndInvert", Controller.CustomOpenDoorAndInvert);
            Controller.CustomBacktrack = Read(values, "Backtrack", Controller.CustomBacktrack);
        }

        /// <summary>Writes the current values; a failure to write is ignored.</summary>
        public static void WriteFile()
        {
            try
            {
                // Floats are written with the invariant culture so Read can parse them in any
                // locale. Bools come out as True or False, which bool.TryParse accepts, and keys
                // come out as their enum names.
                string[] lines =
                {
                    "MusicVolume=" + GameWorld.audioManager.MusicVolume.ToString(CultureInfo.InvariantCulture),
                    "SoundVolume=" + GameWorld.audioManager.SoundVolume.ToString(CultureInfo.InvariantCulture),
                    "Language=" + StringManager.CurrentLanguageIndex,
                    "FullScreen=" + GameWorld.graphicsManager.IsFullScreen,
                    "Width=" + GameWorld.graphicsManager.PreferredBackBufferWidth,
                    "Height=" + GameWorld.graphicsManager.PreferredBackBufferHeight,
                    "Borders=" + Drawer.TurnOnBorders,
                    "Rumble=" + Controller.EnableRumbling,
                    "Tilt=" + Controller.EnableTilt,
                    "InvertTilt=" + Controller.InvertTilt,
                    "HasEverTilted=" + PCIntegrator.HasEverTilted,
                    "WalkLeft=" + Controller.CustomWalkLeft,
                    "WalkRight=" + Controller.CustomWalkRight,
                    "RotateCounterClockwise=" + Controller.CustomRotateCounterClockwise,
                    "RotateClockwise=" + Controller.CustomRotateClockwise,
                    "OpenDoorAndInvert=" + Controller.CustomOpenDoorAndInvert,
                    "Backtrack=" + Controller.CustomBacktrack,
                };
                // GetFullPath makes sure that a bare file name in the variable still yields a
                // directory name, since an empty one would make CreateDirectory throw. Creating a
                // folder that already exists does nothing.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
                File.WriteAllLines(FilePath, lines);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>Volumes: a number from 0 to 1.</summary>
        static float Read(Dictionary<string, string> values, string name, float current)
        {
            string text;
            float value;
            // For example, "0.75" gives 0.75 and "1.5" is clamped to 1. "abc", or a name that is
            // absent, keeps current.
            return values.TryGetValue(name, out text) && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? MathHelper.Clamp(value, 0, 1) : current;
        }

        static int Read(Dictionary<string, string> values, string name, int current)
        {
            string text;
            int value;
            return values.TryGetValue(name, out text) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : current;
        }

        static bool Read(Dictionary<string, string> values, string name, bool current)
        {
            string text;
            bool value;
            // bool.TryParse ignores case and surrounding spaces, so "true" and " True " both read
            // as true.
            return values.TryGetValue(name, out text) && bool.TryParse(text, out value) ? value : current;
        }

        /// <summary>A key that is unknown, or forbidden as a binding, keeps the current one.</summary>
        static Keys Read(Dictionary<string, string> values, string name, Keys current)
        {
            string text;
            Keys value;
            // Enum.TryParse also accepts numbers and is case-sensitive. IsDefined therefore turns
            // away a number that names no key, and a name with different casing keeps the current
            // binding.
            return values.TryGetValue(name, out text) && Enum.TryParse(text, out value) && Enum.IsDefined(typeof(Keys), value) && !PCIntegrator.IsForbiddenCustomKey(value) ? value : current;
        }
    }
}
