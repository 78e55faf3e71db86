/*
 * Covers two platform paths that depend on process-wide settings: the save writer falling back to
 * its backup file, and mouse input turned into touches in design screen space. Each test changes a
 * global (the XNA_STORAGE_ROOT environment variable, or the shared game's back-buffer size and
 * Drawer's ratio) and restores it in a finally block. A shared TestGame stands behind the whole
 * collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TheBridge.GameElements;
using TheBridge.Input;
using TheBridge.Rendering;
using TheBridge.Storage;
using Windows7.Multitouch;
using Xunit;

namespace TheBridge.Tests
{
    [Collection("GameWorld")]
    public class PlatformTests
    {
        /// <summary>
        /// A new saver must run Update once before its storage device is available, as the test
        /// checks.
        /// </summary>
        private static GameSaver StartSaver()
        {
            GameSaver saver = new GameSaver(GameWorld.GameTitle);
            saver.Update();
            return saver;
        }

        [Fact]
        public void SaveIsReadBackAndRestoredFromTheBackupWhenTheMainFileIsGone()
        {
            // A fresh temporary folder keeps each run's save files apart; the path built below
            // expects the save file under this root.
            string root = Path.Combine(Path.GetTempPath(), "saves-" + Guid.NewGuid().ToString("N"));
            string previousRoot = Environment.GetEnvironmentVariable("XNA_STORAGE_ROOT");
            Environment.SetEnvironmentVariable("XNA_STORAGE_ROOT", root);
            try
            {
                GameWorld.controller = new HumanPlayer(IntPtr.Zero, PlayerIndex.One);
                GameSaver saver = StartSaver();
                Assert.NotNull(saver.device);
                saver.WriteCustom(GameWorld.GameTitle, "1,2,3\n4,5,6");
                // The second write replaces the main file's content, while the first write's
                // content is what the backup still holds below.
                saver.WriteCustom(GameWorld.GameTitle, "7,8,9");

                // ReadCustom gives back the whole file as one entry, newlines included.
                Assert.Equal(new List<string> { "7,8,9" }, StartSaver().ReadCustom(GameWorld.GameTitle));

                string main = Path.Combine(root, GameWorld.GameTitle + " Save", "thebridgesave.sav");
                // With the main file deleted, reading falls back to the backup and also writes
                // that content back to the main file.
                File.Delete(main);
                Assert.Equal(new List<string> { "1,2,3\n4,5,6" }, StartSaver().ReadCustom(GameWorld.GameTitle));
                Assert.Equal("1,2,3\n4,5,6", File.ReadAllText(main));
            }
            finally
            {
                Environment.SetEnvironmentVariable("XNA_STORAGE_ROOT", previousRoot);
                Directory.Delete(root, true);
            }
        }

        private static MouseState MouseAt(int x, int y, bool pressed)
        {
            // Scroll is zero and only the left button varies; every other button stays released.
            return new MouseState(x, y, 0, pressed ? ButtonState.Pressed : ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
        }

        [Fact]
        public void MouseDragsBecomeTouchesInDesignScreenSpace()
        {
            // The tests' one game, its window set to 960x540 as the resolution menu sets it; a
            // second Game would take the graphics context from under the first.
            Assert.NotNull(TestGame.Game);
            GraphicsDeviceManager manager = GameWorld.graphicsManager;
            Point size = new Point(manager.PreferredBackBufferWidth, manager.PreferredBackBufferHeight);
            try
            {
                // At 960 by 540 every window point maps to twice its value in design space, so
                // (100, 50) becomes (200, 100).
                manager.PreferredBackBufferWidth = 960;
                manager.PreferredBackBufferHeight = 540;
                manager.ApplyChanges();
                // The ratio is computed again after the size changes, and again in the finally
                // block once the old size is back.
                Drawer.CalculateRatio();

                TouchManager touches = new TouchManager(IntPtr.Zero);
                // The private handler is fetched by reflection so mouse states can be fed to it
                // directly.
                TouchHandler handler = (TouchHandler)typeof(TouchManager).GetField("touchHandler", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(touches);
                // Press, move 20 right, release: one complete drag.
                handler.Feed(MouseAt(100, 50, true), 960, 540);
                handler.Feed(MouseAt(120, 50, true), 960, 540);
                handler.Feed(MouseAt(120, 50, false), 960, 540);
                int firstDrag = touches.GetMostRecentIndex();
                // A new press starts a second motion with a higher index; (480, 270) maps to (960,
                // 540), which lies inside the 940 to 980 by 520 to 560 rectangle checked below.
                handler.Feed(MouseAt(480, 270, true), 960, 540);

                Assert.Equal(2, touches.touchMotions.Count);
                Assert.True(touches.GetMostRecentIndex() > firstDrag);
                Assert.Equal(new Vector2(200, 100), touches.touchMotions[firstDrag].firstTouchTime.ScreenPoint);
                Rectangle button = new Rectangle(940, 520, 40, 40);
                Assert.True(touches.IsFirstPointInRectangle(ref button));
            }
            finally
            {
                manager.PreferredBackBufferWidth = size.X;
                manager.PreferredBackBufferHeight = size.Y;
                manager.ApplyChanges();
                Drawer.CalculateRatio();
            }
        }
    }
}
