/*
 * Switches the window between fullscreen and windowed mode and sets its back-buffer size, then
 * tells Drawer to apply the change. Entering fullscreen saves the windowed size in a static field
 * and picks the largest fullscreen resolution Drawer reports, or else the largest listed
 * resolution that fits the screen; leaving fullscreen restores the saved size. A non-zero windowed
 * width and height from the constructor are applied afterwards. A static timestamp can hold back
 * repeated runs.
 */
using System;
using TheBridge.GameElements;
using TheBridge.Rendering;
using Microsoft.Xna.Framework;
using TheBridge.Clock;
using TheBridge.Audio.Enums;

namespace TheBridge.Menus.MenuDelegates
{
    class WindowResizeDelegate : IMenuDelegate
    {
        /// <summary>
        /// Throttle time in GameClock.DTNow units; while it stays 0 nothing in this class re-arms
        /// it, so every run is allowed.
        /// </summary>
        public static long NextWindowResizeDelegateAllowedRun = 0;
        /// <summary>
        /// Windowed size saved on entering fullscreen; Point.Zero means nothing is saved, and
        /// leaving fullscreen then keeps the current back-buffer size.
        /// </summary>
        private static Point resolutionBeforeFullScreen = Point.Zero;

        private readonly bool fullscreen;
        private readonly int width;
        private readonly int height;

        public WindowResizeDelegate(bool fullscreen, int width, int height)
        {
            this.fullscreen = fullscreen;
            this.width = width;
            this.height = height;
        }
        
        public void Run()
        {
            if (GameClock.DTNow < NextWindowResizeDelegateAllowedRun)
                return;
            // Once non-zero, each allowed run moves the next allowed time 3000000 DTNow units
            // ahead, and earlier calls return at once.
            if (NextWindowResizeDelegateAllowedRun != 0)
                NextWindowResizeDelegateAllowedRun = GameClock.DTNow + 3000000;

            bool changed = false;
            if (fullscreen != GameWorld.graphicsManager.IsFullScreen)
            {
                if (fullscreen)
                {
                    // Saved before the preferred size is overwritten below, so leaving fullscreen
                    // can restore it.
                    resolutionBeforeFullScreen.X = GameWorld.graphicsManager.PreferredBackBufferWidth;
                    resolutionBeforeFullScreen.Y = GameWorld.graphicsManager.PreferredBackBufferHeight;

                    Point newRes = Drawer.GetLargestPossibleResolutionForFullScreen();
                    // Point.Zero means no fullscreen size was found, so the loop scans
                    // Drawer.Resolutions from the end for the first entry fitting
                    // CurrentScreenBounds in both dimensions; if none fits, the preferred size
                    // stays unchanged.
                    if (newRes.Equals(Point.Zero))
                    {
                        for (int i = Drawer.Resolutions.Length - 1; i >= 0; i--)
                        {
                            //Get last highest in list that is lower than screen bounds
                            if (Drawer.Resolutions[i].X <= Drawer.CurrentScreenBounds.X &&
                                Drawer.Resolutions[i].Y <= Drawer.CurrentScreenBounds.Y)
                            {
                                GameWorld.graphicsManager.PreferredBackBufferWidth = Drawer.Resolutions[i].X;
                                GameWorld.graphicsManager.PreferredBackBufferHeight = Drawer.Resolutions[i].Y;
                                break;
                            }
                        }
                    }
                    else
                    {
                        GameWorld.graphicsManager.PreferredBackBufferWidth = newRes.X;
                        GameWorld.graphicsManager.PreferredBackBufferHeight = newRes.Y;
                    }
                }
                else
                {
                    if (!resolutionBeforeFullScreen.Equals(Point.Zero))
                    {
                        GameWorld.graphicsManager.PreferredBackBufferWidth = resolutionBeforeFullScreen.X;
                        GameWorld.graphicsManager.PreferredBackBufferHeight = resolutionBeforeFullScreen.Y;
                    }
                }
                changed = true;
                // Set after the preferred size, so both are in place before OnGraphicsChange runs.
                GameWorld.graphicsManager.IsFullScreen = fullscreen;
            }

            // Applies only to a windowed request with both dimensions non-zero and differing from
            // the current size; e.g. (false, 1280, 720) at 1920x1080 sets 1280x720, while a width
            // or height of 0 keeps the current size.
            if (!fullscreen && width != 0 && height != 0 && (width != GameWorld.graphicsManager.PreferredBackBufferWidth ||
                height != GameWorld.graphicsManager.PreferredBackBufferHeight))
            {
                changed = true;
                GameWorld.graphicsManager.PreferredBackBufferWidth = width;
                GameWorld.graphicsManager.PreferredBackBufferHeight = height;
            }

            // Runs only when mode or size actually changed, so choosing the current setting does
            // nothing more.
            if (changed)
                Drawer.OnGraphicsChange();
        }
    }
}
