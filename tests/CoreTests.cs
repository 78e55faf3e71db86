/*
 * Drives input, settings, menus, tilt and particles through the running game's statics. Keys are
 * faked by writing the framework keyboard's state through reflection and then updating
 * GameWorld.controller. Menus and screens get one update with a key held and one with it released.
 * The module initializer points THEBRIDGE_SETTINGS at a new temp file before any test runs, so
 * every settings write and read in these tests meets in that file. Tests that change controller,
 * clock or sensor statics set them back at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using TheBridge.Clock;
using TheBridge.GameElements;
using TheBridge.Input;
using TheBridge.Input.Enums;
using TheBridge.Mathematics;
using TheBridge.Menus;
using TheBridge.Menus.MenuDelegates;
using TheBridge.Particles;
using TheBridge.Screens;
using TheBridge.Storage;
using Windows.Devices.Sensors;
using Xunit;

namespace TheBridge.Tests
{
    /// <summary>
    /// Input, settings, menus and particles, on a game loaded the way the program starts it. The
    /// tilt test gives the sensor stand-in a reading, so the sensor tests share this collection.
    /// </summary>
    [Collection("GameWorld")]
    public class CoreTests
    {
        /// <summary>Every game the tests start keeps its settings in a file of its own.</summary>
        [ModuleInitializer]
        internal static void UseOwnSettingsFile()
        {
            // A module initializer runs once when the test assembly loads, ahead of any test code,
            // so every later read of the variable gets the same path.
            Environment.SetEnvironmentVariable("THEBRIDGE_SETTINGS", Path.Combine(Path.GetTempPath(), "settings-" + Guid.NewGuid().ToString("N") + ".txt"));
        }

        static readonly Lazy<GameWorld> game = new Lazy<GameWorld>(() =>
        {
            Environment.SetEnvironmentVariable("XNA_STORAGE_ROOT", Path.Combine(Path.GetTempPath(), "core-" + Guid.NewGuid().ToString("N")));
            return TestGame.Game;
        });

        /// <summary>Holds exactly these keys on the keyboard and lets the controller read them.</summary>
        static void Hold(params Keys[] keys)
        {
            // Should the framework's non-public SetKeys not be found, GetMethod returns null and
            // Invoke throws a NullReferenceException.
            typeof(Keyboard).GetMethod("SetKeys", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new List<Keys>(keys) });
            // The controller sees the new keys only after its Update, so Contains and menus read
            // the held set from here on.
            GameWorld.controller.Update();
        }

        /// <summary>Presses a key for one menu frame and releases it for the next.</summary>
        static void Press(Menu menu, Keys key)
        {
            Hold(key);
            menu.Update();
            // Ending with all keys released means that consecutive Press calls with the same key
            // are split by a frame with it up.
            Hold();
            menu.Update();
        }

        [Fact]
        public void MenuMovesTheSelectionAndRunsTheSelectedEntryOnSelect()
        {
            Assert.NotNull(game.Value);
            // These statics are set before the menu is built, so it starts from the same state
            // whatever earlier tests left behind.
            PCIntegrator.HasEverTilted = true;
            PauseOptionsMenu.LastIndex = 0;
            Controller.EnableTilt = true;
            Controller.InvertTilt = false;
            PauseOptionsMenu menu = new PauseOptionsMenu(new MenuAction[0], new OptionsToPauseMenuDelegate());
            int tilt = menu.FindIndex(entry => entry is TiltControlMenuEntry);

            // From 0, tilt + 1 Downs go one past the tilt entry and the Up returns to it. With
            // tilt at 3, four Downs reach 4 and one Up comes back to 3.
            for (int i = 0; i < tilt + 1; i++)
                Press(menu, Keys.Down);
            Press(menu, Keys.Up);
            Assert.Equal(tilt, menu.CurrentSelected);
            Assert.True(Controller.EnableTilt);

            // Enter runs the selected tilt entry, which turns InvertTilt from false to true
            // without moving the selection.
            Press(menu, Keys.Enter);
            Assert.True(Controller.InvertTilt);
            Assert.Equal(tilt, menu.CurrentSelected);

            // Past the top there is nothing to move to.
            for (int i = 0; i < tilt + 1; i++)
                Press(menu, Keys.Up);
            // More Ups than there are entries above stop at 0 rather than wrapping to the bottom.
            Assert.Equal(0, menu.CurrentSelected);
            Controller.InvertTilt = false;
        }

        [Fact]
        public void VolumeStepIsWrittenToTheSettingsFileAndReadBack()
        {
            Assert.NotNull(game.Value);
            GameWorld.audioManager.MusicVolume = .5f;
            // With these arguments the delegate raises music volume by one step: 0.5 becomes 0.6,
            // compared to three decimals.
            new VolumeControlDelegate(false, true).Run();
            Assert.Equal(.6f, GameWorld.audioManager.MusicVolume, 3);

            SettingsManager.WriteFile();
            GameWorld.audioManager.MusicVolume = .2f;
            // The 0.2 set just before must give way to the 0.6 written out, so the write and the
            // read use the same file.
            SettingsManager.LoadSettings();
            Assert.Equal(.6f, GameWorld.audioManager.MusicVolume, 3);
        }

        [Fact]
        public void BadSettingsLinesKeepTheCurrentValues()
        {
            Assert.NotNull(game.Value);
            GameWorld.audioManager.SoundVolume = .3f;
            Controller.CustomWalkLeft = Keys.A;
            File.WriteAllLines(Environment.GetEnvironmentVariable("THEBRIDGE_SETTINGS"),
                new[] { "SoundVolume=loud", "WalkLeft=Escape", "WalkRight=J", "Language=99", "no value" });

            SettingsManager.LoadSettings();

            // Failed lines leave their values as they were, while the J line still applies, so one
            // bad line doesn't stop the rest.
            Assert.Equal(.3f, GameWorld.audioManager.SoundVolume, 3);
            Assert.Equal(Keys.A, Controller.CustomWalkLeft);
            Assert.Equal(Keys.J, Controller.CustomWalkRight);
            Assert.Equal(StringManager.English, StringManager.CurrentLanguageIndex);
            Controller.CustomWalkRight = Keys.D;
        }

        [Fact]
        public void KeyBoundOnTheControlsScreenWalksLeft()
        {
            Assert.NotNull(game.Value);
            ControllerInfoScreen screen = new ControllerInfoScreen();
            try
            {
                // Enter starts binding; the first key pressed after it becomes walk left.
                foreach (Keys key in new[] { Keys.Enter, Keys.J })
                {
                    Hold();
                    screen.Update();
                    Hold(key);
                    screen.Update();
                }
                Assert.Equal(Keys.J, Controller.CustomWalkLeft);

                Hold(Keys.J);
                Assert.Equal(-1f, GameWorld.controller.Contains(ActionType.MoveHorizontal));
                Hold(Keys.A);
                // A, the walk-left key before, now gives 0, so the new binding replaced the old
                // one rather than joining it.
                Assert.Equal(0f, GameWorld.controller.Contains(ActionType.MoveHorizontal));
            }
            finally
            {
                Hold();
                Controller.CustomWalkLeft = Keys.A;
                // Unpause undoes any pause of GameClock the screen left, so the clock runs for
                // later tests.
                GameClock.Unpause();
            }
        }

        [Fact]
        public void TiltTurnsGravityAsTheSensorRolls()
        {
            Assert.NotNull(game.Value);
            float roll = 30f;
            // The lambda captures roll, so each later assignment to roll changes what the sensor
            // reports on the next Update.
            Inclinometer.SetReadingSource(() => roll);
            try
            {
                HumanPlayer controller = new HumanPlayer(game.Value.Window.Handle, PlayerIndex.One);
                Controller.EnableTilt = true;
                Controller.InvertTilt = false;
                PCIntegrator.HasEverTilted = false;
                controller.Update();
                Assert.True(PCIntegrator.HasEverTilted);
                // A roll of 30 without inversion gives the right trigger in full and nothing on
                // the left.
                Assert.Equal(1f, controller.Contains(ActionType.RightTrigger));
                Assert.Equal(0f, controller.Contains(ActionType.LeftTrigger));

                Controller.InvertTilt = true;
                // No Update runs between setting InvertTilt and this read, so Contains applies the
                // setting when it is queried.
                Assert.Equal(1f, controller.Contains(ActionType.LeftTrigger));

                // A small roll is a laptop at rest, not a turn.
                roll = 3f;
                controller.Update();
                Assert.Equal(0f, controller.Contains(ActionType.LeftTrigger));

                roll = 30f;
                Controller.EnableTilt = false;
                controller.Update();
                // With tilt disabled, a roll of 30 gives nothing on either trigger.
                Assert.Equal(0f, controller.Contains(ActionType.LeftTrigger));
                Assert.Equal(0f, controller.Contains(ActionType.RightTrigger));
            }
            finally
            {
                // Null removes the source, so later readings no longer come from this test's roll.
                Inclinometer.SetReadingSource(null);
                Controller.EnableTilt = true;
                Controller.InvertTilt = false;
            }
        }

        [Fact]
        public void ContainerDropsParticlesPastTheirDurationAndHoldsNoMoreThanItsLimit()
        {
            ParticleContainer container = new ParticleContainer(2);
            container.Add(0, 0, 1, 0, Color.White, 1, 0, 0, 1000L, new MenuTextAction());
            container.Add(5, 0, 1, 0, Color.White, 1, 0, 0, 0L, null);
            container.Add(9, 0, 1, 0, Color.White, 1, 0, 0, 0L, null);
            // A limit of 2 keeps only two of the three particles added.
            Assert.Equal(2, container.Particles.Count);

            // Adding 2000 to DTNow goes past the 1000L given to the first Add. The single Update
            // after it must leave exactly one particle, at (6, 0).
            GameClock.DTNow += 2000;
            container.Update();

            Particle left = Assert.Single(container.Particles);
            Assert.Equal(new Vector2(6, 0), left.Position);
        }

        [Fact]
        public void ALinearFadeEndsOnItsTargetOnceItsTimeIsUp()
        {
            // 1 + (0.2 - 1) misses 0.2 by a rounding step, so the end can't wait for the value.
            tfloat fade = new tfloat(1f);
            fade.GoTo(0.2f, 1f);
            GameClock.Now += 20000000;
            fade.Update();
            // The second Update checks that the fade stays ended and on its target once it has
            // stopped.
            fade.Update();
            Assert.False(fade.IsTransitioning);
            Assert.Equal(0.2f, fade.Value);
        }
    }
}
