/*
 * Renders the game onto a fixed 1920x1080 virtual canvas, scales and letterboxes that canvas into
 * whatever back buffer the window or full screen provides, and picks the fonts for the current
 * language. Initiallize must run first: it creates the font content manager, three canvas-sized
 * render targets and the screen-size data that CalculateRatio and the Draw helpers read. Each
 * frame, PreDraw begins the sprite batch on render target 0 when effects are queued, or on the
 * back buffer when none are. PostDraw then chains the queued effects through the render targets
 * and ends the batch. The window code keeps a windowed back buffer within the monitor, and
 * OnGraphicsChange reapplies the border style, the ratio and the camera matrix after any change.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using TheBridge.Cameras;
using TheBridge.Clock;
using TheBridge.Effects;
using TheBridge.GameElements;
#endregion

namespace TheBridge.Rendering
{
    static class Drawer
    {
        /// <summary>
        /// Every text draw except controller symbols multiplies its scale by this factor, so fonts
        /// are drawn at four times the caller's scale.
        /// </summary>
        public const float FontUpscale = 4f;

        /// <summary>
        /// Counts down on every SetCurrentScreenBounds call. A successful monitor query sets it to
        /// 15, so the monitor is queried at most once every sixteen calls.
        /// </summary>
        private static int ScreenBoundsRefresh = 0;
        /// <summary>
        /// Clock time after which UpdateWindowResolutionOverrides calls OnGraphicsChange again. It
        /// starts at 0 and becomes Int64.MaxValue once a border style has been applied.
        /// </summary>
        private static long NextCheckOnGraphicsChangedTime;
        public static Point CurrentScreenBounds;
        /// <summary>
        /// -1 matches no font group, so the first font access always loads fonts.
        /// </summary>
        private static int _previousFontGroup = -1;
        /// <summary>
        /// Content manager used only for the language fonts, so Unload here drops them without
        /// touching assets in the shared content, such as controllerFont.
        /// </summary>
        private static ContentManager _fontCM;
        public static bool TurnOnBorders;
        public static bool IsScreenSmall;
        /// <summary>
        /// Set whenever a border style is applied to the active form.
        /// UpdateWindowResolutionOverrides consumes it once by forcing a double resize in windowed
        /// mode.
        /// </summary>
        public static bool DoOneWindowDownscaleResize = false;
        private static SpriteFont _font;
        private static SpriteFont _fontBold;

        public static SpriteFont controllerFont;
        /// <summary>
        /// Reading either font property first reloads the fonts if the language's font group has
        /// changed, so a font reference kept from before a language switch may belong to an
        /// unloaded group.
        /// </summary>
        public static SpriteFont fontBold
        {
            get
            {
                DoFontUpdate();
                return _fontBold;
            }
        }
        /// <summary>
        /// Outside font group 0 this returns the same object as fontBold.
        /// </summary>
        public static SpriteFont font
        {
            get
            {
                DoFontUpdate();
                return _font;
            }
        }

        /// <summary>
        /// Compares the current font group with the last loaded one and, on a change, unloads every
        /// font in _fontCM before loading the new group. Both font fields are replaced because
        /// Unload releases the objects they pointed to.
        /// </summary>
        private static void DoFontUpdate()
        {
            int fontGroup = GetFontGroup();
            if (fontGroup != _previousFontGroup)
            {
                _fontCM.Unload();
                LoadBoldFont(fontGroup);
                // Only group 0 has a separate regular font. Every other group reuses its bold font
                // for regular text.
                if (fontGroup == 0)
                {
                    _font = _fontCM.Load<SpriteFont>("Fonts\\defaultFont");
                }
                else
                {
                    _font = _fontBold;
                }
                _previousFontGroup = fontGroup;
            }
        }
        private static void LoadBoldFont(int fontGroup)
        {
            // A group outside 0 to 7 would leave _fontBold unchanged, but GetFontGroup only
            // returns values in that range.
            switch (fontGroup)
            {
                case 0:
                    _fontBold = _fontCM.Load<SpriteFont>("Fonts\\defaultFontBold");
                    break;

                case 1:
                    _fontBold = _fontCM.Load<SpriteFont>("Fonts\\specialFontBoldArabic");
                    break;

                case 2:
                    _fontBold = _fontCM.Load<SpriteFont>("Fonts\\specialFontBoldJapanese");
                    break;

                case 3:
                    _fontBold = _fontCM.Load<SpriteFont>("Fonts\\specialFontBoldKorean");
                    break;

                case 4:
                    _fontBold = _fontCM.Load<SpriteFont>("Fonts\\specialFontBoldRussian");
                    break;

                case 5:
                    _fontBold = _fontCM.Load<SpriteFont>("Fonts\\specialFontBoldChinese");
                    break;

                case 6:
                    _fontBold = _fontCM.Load<SpriteFont>("Fonts\\specialFontBoldThai");
                    break;

                case 7:
                    _fontBold = _fontCM.Load<SpriteFont>("Fonts\\specialFontBold");
                    break;
            }
        }
        
        /// <summary>
        /// The romance-language check wins over the index and gives group 0. Six specific language
        /// indices map to groups 1 to 6, and any other index falls to group 7, the generic bold
        /// font.
        /// </summary>
        private static int GetFontGroup()
        {
            if (StringManager.CurrentLanguageIsRomance() == true) return 0;

            switch (StringManager.CurrentLanguageIndex)
            {
                case 16:
                    return 1;

                case 12:
                    return 2;

                case 14:
                    return 3;

                case 9:
                    return 4;

                case 13:
                    return 5;
                
                case 15:
                    return 6;
            }

            return 7;
        }
        
        public static bool MirrorScreen;
        /// <summary>
        /// Selectable 16:9 sizes in ascending order. UpdateResolutionsArrayToCurrentScreenSize may
        /// swap one entry for the monitor's own size.
        /// </summary>
        public static Point[] Resolutions = new Point[]
                                                {
                                                    new Point(800, 450),
                                                    new Point(864, 486),
                                                    new Point(960, 540),
                                                    new Point(1024, 576),
                                                    new Point(1280, 720),
                                                    new Point(1376, 774),
                                                    new Point(1600, 900),
                                                    new Point(1920, 1080),
                                                };

        /// <summary>
        /// The virtual canvas that all drawing coordinates in this class are expressed in.
        /// </summary>
        public static Rectangle FullScreenRectangle;
        /// <summary>
        /// Covers the canvas plus one full canvas width and height beyond each side.
        /// </summary>
        public static Rectangle ThreeTimesRectangle;
        /// <summary>
        /// The canvas extended by 8 units on the left and right and by 5 on the top and bottom.
        /// </summary>
        public static Rectangle SlightlyBufferedRectangle;
        public static Vector2 Center;
        /// <summary>
        /// True between PreDraw and PostDraw. While it is set, GetWideScreenOffset returns zero
        /// unless the caller overrides it.
        /// </summary>
        private static bool hasBegunRenderTargetDrawing;
        private static RenderTarget2D[] renderTarget;
        public static Texture2D screenDisplay;
        private static Rectangle tempRectangle;
        /// <summary>
        /// Main window handle captured once in Initiallize. SetCurrentScreenBounds uses it to find
        /// the monitor.
        /// </summary>
        private static IntPtr processHandle;

        public static void Initiallize()
        {
            MostRecentEffect = null;

            processHandle = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;

            MirrorScreen = false;
            // Shares the shared content's service provider and root directory, so the same asset
            // paths resolve in both managers.
            _fontCM = new ContentManager(GameWorld.SharedContent.ServiceProvider, GameWorld.SharedContent.RootDirectory);
            _previousFontGroup = -1;
            controllerFont = GameWorld.SharedContent.Load<SpriteFont>("Fonts\\xboxControllerSpriteFont");

            FullScreenRectangle = new Rectangle(0, 0, 1920, 1080);
            ThreeTimesRectangle = new Rectangle(-1920, -1080, 1920 * 3, 1080 * 3);
            SlightlyBufferedRectangle = new Rectangle(-8, -5, 1920 + 16, 1080 + 10);
            Center = new Vector2(1920 * 0.5f, 1080 * 0.5f);

            hasBegunRenderTargetDrawing = false;
            // Three canvas-sized targets, so PostDraw can run up to three effect passes off
            // screen.
            renderTarget = new RenderTarget2D[3];
            for (int i = 0; i < renderTarget.Length; i++)
            {
                renderTarget[i] = new RenderTarget2D(GameWorld.graphics, 1920, 1080, false, GameWorld.graphics.DisplayMode.Format, DepthFormat.Depth24);
            }
            screenDisplay = new Texture2D(GameWorld.graphics, 1920, 1080);
            tempRectangle = new Rectangle();

            // Tries up to 20 times to read the monitor size. A failed query leaves the bounds at
            // zero and does not start the refresh countdown, so the next iteration asks again.
            for (int i = 0; i < 20 && CurrentScreenBounds.Equals(Point.Zero); i++)
            {
                SetCurrentScreenBounds();
            }
            // The bounds must be known before the overrides, and the ratio is computed last from
            // the back buffer size the overrides settle on.
            UpdateWindowResolutionOverrides();
            CalculateRatio();
        }

        public static void OnGraphicsChange()
        {
            // When no active form took the border style, another attempt is scheduled a fixed
            // interval later through UpdateWindowResolutionOverrides. On success, further checks
            // stop.
            if (SetWindowBoarderStyle() == false)
            {
                NextCheckOnGraphicsChangedTime = GameClock.DTNow + 1000000;
            }
            else
            {
                NextCheckOnGraphicsChangedTime = Int64.MaxValue;
            }

            // ApplyChanges must come before CalculateRatio, which reads the back buffer size from
            // the presentation parameters.
            GameWorld.graphicsManager.ApplyChanges();
            CalculateRatio();

            if (GameWorld.player != null)
            {
                if (GameWorld.player.level != null)
                {
                    if (GameWorld.player.level.camera != null)
                    {
                        GameWorld.player.level.camera.CalculateMatrix();
                    }
                }
            }

            if (BlackHoleEffect.Instance != null)
            {
                BlackHoleEffect.Instance.RefreshPositionAfterWindowResize();
            }
        }

        /// <summary>
        /// Applies a fixed single border when TurnOnBorders is set and no border otherwise. It
        /// returns true only when an active form existed and took the style. Any exception is
        /// logged and ends in false, which makes OnGraphicsChange retry later.
        /// </summary>
        private static bool SetWindowBoarderStyle()
        {
            if (TurnOnBorders)
            {
                try
                {
                    if (System.Windows.Forms.Form.ActiveForm != null)
                    {
                        System.Windows.Forms.Form.ActiveForm.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
                        DoOneWindowDownscaleResize = true;
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    GameWorld.DebugException(ex);
                }
            }
            else
            {
                try
                {
                    if (System.Windows.Forms.Form.ActiveForm != null)
                    {
                        System.Windows.Forms.Form.ActiveForm.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
                        DoOneWindowDownscaleResize = true;
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    GameWorld.DebugException(ex);
                }
            }
            return false;
        }

        public static void SetCurrentScreenBounds()
        {
            // The decrement runs on every call, including ones that return early. After a success
            // sets the counter to 15, calls see 15 down to 1 and return, and the sixteenth sees 0
            // and queries the monitor. In full screen, bounds that are already known are kept.
            if (ScreenBoundsRefresh-- > 0 || (GameWorld.graphicsManager.IsFullScreen && !CurrentScreenBounds.Equals(Point.Zero)))
            {
                return;
            }

            System.Windows.Forms.Screen screen = System.Windows.Forms.Screen.FromHandle(processHandle);
            // A null screen leaves both the bounds and the countdown unchanged, so the next call
            // tries again.
            if (screen == null)
            {
                return;
            }
            CurrentScreenBounds.X = screen.Bounds.Width;
            CurrentScreenBounds.Y = screen.Bounds.Height;
            ScreenBoundsRefresh = 15;
        }

        /// <summary>
        /// Makes the monitor's own size selectable when it lies within 800x450 to 1920x1080 and is
        /// not already listed. The list is rebuilt from the defaults first, so an earlier
        /// substitution does not linger. Then the entry closest by summed width and height
        /// difference is replaced. Example: a 1366x768 monitor is 16 from 1376x774 and 134 from
        /// 1280x720, so 1376x774 becomes 1366x768.
        /// </summary>
        private static void UpdateResolutionsArrayToCurrentScreenSize()
        {
            if (CurrentScreenBounds.X < 800 || CurrentScreenBounds.Y < 450 || CurrentScreenBounds.X > 1920 || CurrentScreenBounds.Y > 1080)
            {
                return;
            }

            bool containsScreenBounds = false;
            for (int i = 0; i < Resolutions.Length; i++)
            {
                Point point = Resolutions[i];
                if (point.X == CurrentScreenBounds.X && point.Y == CurrentScreenBounds.Y)
                {
                    containsScreenBounds = true;
                    break;
                }
            }

            if (!containsScreenBounds)
            {
                Resolutions = new Point[]
                                  {
                                      new Point(800, 450),
                                      new Point(864, 486),
                                      new Point(960, 540),
                                      new Point(1024, 576),
                                      new Point(1280, 720),
                                      new Point(1376, 774),
                                      new Point(1600, 900),
                                      new Point(1920, 1080),
                                  };

                int index = Resolutions.Length - 1;
                float sum = float.MaxValue;
                for (int i = 0; i < Resolutions.Length; i++)
                {
                    float difference = Math.Abs(Resolutions[i].X - CurrentScreenBounds.X) + Math.Abs(Resolutions[i].Y - CurrentScreenBounds.Y);
                    // Strict less-than keeps the earlier entry when two entries tie.
                    if (difference < sum)
                    {
                        index = i;
                        sum = difference;
                    }
                }
                Resolutions[index] = CurrentScreenBounds;
            }
        }
        
        /// <summary>
        /// Called repeatedly. It refreshes the monitor size and the list, shrinks a windowed back
        /// buffer that exceeds the monitor, retries border styling while it is still pending, and
        /// performs one pending downscale resize.
        /// </summary>
        public static void UpdateWindowResolutionOverrides()
        {
            SetCurrentScreenBounds();
            UpdateResolutionsArrayToCurrentScreenSize();

            if (GameWorld.graphicsManager.IsFullScreen == false)
            {
                bool doOnWindowChangeResolutionReset = false;
                if (GameWorld.graphicsManager.PreferredBackBufferWidth > CurrentScreenBounds.X || GameWorld.graphicsManager.PreferredBackBufferHeight > CurrentScreenBounds.Y)
                {
                    // Picks the largest listed size that fits the monitor. The loop relies on
                    // ascending order and stops at the first entry that is too large. Starting
                    // from entry 0 means a monitor smaller than every entry still gets the
                    // smallest size. Example: after the 1366x768 substitution, 1366x768 fits,
                    // 1600x900 stops the loop, and 1366x768 is chosen.
                    Point nearestResolution = Resolutions[0];
                    for (int i = 0; i < Resolutions.Length; i++)
                    {
                        if (Resolutions[i].X > CurrentScreenBounds.X || Resolutions[i].Y > CurrentScreenBounds.Y)
                        {
                            break;
                        }
                        else
                        {
                            nearestResolution = Resolutions[i];
                        }
                    }

                    GameWorld.graphicsManager.PreferredBackBufferWidth = nearestResolution.X;
                    GameWorld.graphicsManager.PreferredBackBufferHeight = nearestResolution.Y;
                    doOnWindowChangeResolutionReset = true;
                }

                if (doOnWindowChangeResolutionReset)
                {
                    OnGraphicsChange();
                }
            }

            // Fires only until a border style has been applied, because a successful
            // OnGraphicsChange sets the time to Int64.MaxValue.
            if (GameClock.DTNow > NextCheckOnGraphicsChangedTime)
            {
                OnGraphicsChange();
            }

            // In windowed mode only, applies a 16x9 back buffer and then restores the saved size,
            // calling OnGraphicsChange each time, so the window goes through two real size
            // changes.
            if (DoOneWindowDownscaleResize && GameWorld.graphicsManager.IsFullScreen == false)
            {
                int widthBak = GameWorld.graphicsManager.PreferredBackBufferWidth;
                int heightBak = GameWorld.graphicsManager.PreferredBackBufferHeight;
                
                GameWorld.graphicsManager.PreferredBackBufferWidth = 16;
                GameWorld.graphicsManager.PreferredBackBufferHeight = 9;
                OnGraphicsChange();

                GameWorld.graphicsManager.PreferredBackBufferWidth = widthBak;
                GameWorld.graphicsManager.PreferredBackBufferHeight = heightBak;
                OnGraphicsChange();
                
                // Must be cleared last: each OnGraphicsChange above sets the flag to true again
                // when a form took the border style, so clearing it earlier would repeat this
                // resize on the next call.
                DoOneWindowDownscaleResize = false;
            }
        }

        /// <summary>
        /// Returns the widest supported display mode whose aspect ratio is within 0.05 of 16/9 and
        /// whose size is within 800x450 to 1920x1080. It returns Point.Zero if no mode qualifies or
        /// any exception is thrown.
        /// </summary>
        public static Point GetLargestPossibleResolutionForFullScreen()
        {
            Point toReturn = Point.Zero;
            try
            {
                GraphicsAdapter graphicsAdapter = GraphicsAdapter.DefaultAdapter;
                System.Windows.Forms.Screen screen = System.Windows.Forms.Screen.FromHandle(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle);
                if (screen != null)
                {
                    string deviceName = screen.DeviceName;
                    // The screen's device name may carry trailing null characters, so it is cut at
                    // the first one before being compared with adapter descriptions. With no
                    // match, the default adapter is kept.
                    int nullCharIndex = screen.DeviceName.IndexOf('\0');
                    if (nullCharIndex != -1)
                    {
                        deviceName = screen.DeviceName.Substring(0, nullCharIndex);
                    }

                    foreach (GraphicsAdapter adapter in GraphicsAdapter.Adapters)
                    {
                        if (adapter.Description == deviceName)
                        {
                            graphicsAdapter = adapter;
                            break;
                        }
                    }
                }

                foreach (DisplayMode displayMode in graphicsAdapter.SupportedDisplayModes)
                {
                    if (Math.Abs(displayMode.AspectRatio - 16f/9f) < 0.05f && displayMode.Width > toReturn.X)
                    {
                        if (displayMode.Width <= 1920 && displayMode.Height <= 1080 && displayMode.Width >= 800 && displayMode.Height >= 450)
                        {
                            toReturn.X = displayMode.Width;
                            toReturn.Y = displayMode.Height;
                        }
                    }
                }
            }
            catch
            {
            }
            return toReturn;
        }

        /// <summary>
        /// Computes the scale that fits the canvas inside the back buffer while keeping 16:9. It is
        /// width-limited when the back buffer is narrower than 16:9 and height-limited otherwise.
        /// Example: 1280x1024 is narrower (1280 &lt; 1820.4), so the ratio is 1280/1920 ≈ 0.667;
        /// 2560x1080 gives 1080/1080 = 1.
        /// </summary>
        public static void CalculateRatio()
        {
            int width = GameWorld.graphics.PresentationParameters.BackBufferWidth;
            int height = GameWorld.graphics.PresentationParameters.BackBufferHeight;

            if (width < 1920.0 / 1080.0 * height)
            {
                ScreenRatio = width / 1920f;
            }
            else
            {
                ScreenRatio = height / 1080f;
            }

            // True when either dimension is at or below the 1024x576 entry's size.
            IsScreenSmall = (width <= 1024 || height <= 576);
        }

        public static float ScreenRatio;

        /// <summary>
        /// Returns the top-left corner of the centred 16:9 area in back buffer pixels; 0.5625 is
        /// 9/16 and 0.28125 is half of that. Example 1280x1024: 720 &lt;= 1024, so the offset is
        /// (0, 512 - 360) = (0, 152). Passing true forces this computed offset even during
        /// render-target drawing.
        /// </summary>
        public static Vector2 GetWideScreenOffset(bool overrideReturnZero)
        {
            if (hasBegunRenderTargetDrawing && !overrideReturnZero)
            {
                return Vector2.Zero;
            }

            int width = GameWorld.graphics.PresentationParameters.BackBufferWidth;
            int height = GameWorld.graphics.PresentationParameters.BackBufferHeight;
            if (width * 0.5625f <= height)
            {
                return new Vector2(0, height * 0.5f - 0.28125f * width);
            }
            else
            {
                return new Vector2(width * 0.5f - 16f / 9f * .5f * height, 0);
            }
        }

        public static void SetRenderTarget0()
        {
            GameWorld.graphics.SetRenderTarget(renderTarget[0]);
            GameWorld.graphics.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1, 0);
        }

        private static int renderTargetIndex;
        private static bool nullRT;
        public static Effect MostRecentEffect;
        /// <summary>
        /// Must be paired with PostDraw, which ends the batch. ApplyEffectBank runs first because
        /// the queue count decides whether the scene goes to render target 0 or straight to the
        /// back buffer. The batch uses FrontToBack sorting and the camera's draw matrix.
        /// </summary>
        public static void PreDraw()
        {
            hasBegunRenderTargetDrawing = true;
            EffectManager.ApplyEffectBank();
            if (EffectManager.Effects.Count > 0)
            {
                SetRenderTarget0();
            }
            else
            {
                GameWorld.graphics.SetRenderTarget(null);
                GameWorld.graphics.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1, 0);
            }
            GameWorld.spriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend, null, null, null, null, Camera.DrawMatrix);
        }

        /// <summary>
        /// Each pass ends the batch, takes the current target as screenDisplay, dequeues an effect
        /// and redraws the frame through it. Example with two effects: the scene is in target 0,
        /// pass one draws target 0 through the first effect into target 1, pass two draws target 1
        /// through the second into the back buffer, and the final End flushes it. With no effects,
        /// the loop is skipped and End flushes the scene already on the back buffer.
        /// </summary>
        public static void PostDraw()
        {
            renderTargetIndex = 0;
            MostRecentEffect = null;
            while (EffectManager.Effects.Count > 0 && renderTargetIndex < renderTarget.Length)
            {
                screenDisplay = renderTarget[renderTargetIndex];

                // End must come before the render target switches, so the sprites batched so far
                // land in the target that screenDisplay now refers to.
                GameWorld.spriteBatch.End();

                CustomEffect customEffect = EffectManager.Effects.Dequeue();
                customEffect.SetPreRenderState();
                MostRecentEffect = customEffect.ActiveEffect;

                nullRT = false;
                if (EffectManager.Effects.Count == 0)
                {
                    nullRT = true;
                    GameWorld.graphics.SetRenderTarget(null);
                    GameWorld.graphics.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1, 0);
                }
                else
                {
                    renderTargetIndex++;
                    if (renderTargetIndex >= renderTarget.Length)
                    {
                        GameWorld.graphics.SetRenderTarget(null);
                        GameWorld.graphics.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1, 0);
                    }
                    else
                    {
                        GameWorld.graphics.SetRenderTarget(renderTarget[renderTargetIndex]);
                        GameWorld.graphics.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1, 0);
                    }
                }
                
                // No camera matrix is passed here, because the frame is drawn as one full-canvas
                // rectangle through the effect.
                GameWorld.spriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend, null, null, null, customEffect.ActiveEffect);

                DrawRenderedScreenFrame();
            }
            GameWorld.spriteBatch.End();
            hasBegunRenderTargetDrawing = false;
        }

        /// <summary>
        /// Mirrors only on the pass that writes to the back buffer, whether because it is the last
        /// effect or because the targets ran out, so the frame is flipped exactly once.
        /// </summary>
        public static void DrawRenderedScreenFrame()
        {
            bool mirroringNeeded = MirrorScreen && (renderTargetIndex == renderTarget.Length || nullRT);
            GameWorld.spriteBatch.Draw(screenDisplay,
                                        FullScreenRectangle,
                                        null,
                                        Color.White,
                                        0,
                                        mirroringNeeded ? new Vector2(1920 - GameWorld.graphics.PresentationParameters.BackBufferWidth, 0) : Vector2.Zero,
                                        mirroringNeeded ? SpriteEffects.FlipHorizontally : SpriteEffects.None,
                                        1);
        }

        /// <summary>
        /// Covers the area outside the centred 16:9 region with black, using the same math as
        /// GetWideScreenOffset. The bars reach one pixel past the edges and use Ceiling and Floor,
        /// so rounding leaves no gap. Example 1280x1024: the top bar is ceil(152)+1 = 153 tall and
        /// the bottom bar starts at floor(872). An exact 16:9 buffer draws no bars.
        /// </summary>
        public static void DrawBlackBars()
        {
            int width = GameWorld.graphics.PresentationParameters.BackBufferWidth;
            int height = GameWorld.graphics.PresentationParameters.BackBufferHeight;

            if (width * 0.5625f < height) //need top and bottom bars
            {
                GameWorld.spriteBatch.Draw(TextureStatic.Get(ImageType.BlankWhite), new Rectangle(-1, -1, width + 2, (int)Math.Ceiling(height * 0.5f - width * 0.28125f) + 1), Color.Black); //top bar
                GameWorld.spriteBatch.Draw(TextureStatic.Get(ImageType.BlankWhite), new Rectangle(-1, (int)Math.Floor(height * 0.5f + width * 0.28125f), width + 2, (int)Math.Ceiling(height * 0.5f - width * 0.28125f) + 1), Color.Black); //bottom bar
            }
            else if (width * 0.5625f > height) //need side bars
            {
                GameWorld.spriteBatch.Draw(TextureStatic.Get(ImageType.BlankWhite), new Rectangle(-1, -1, (int)Math.Ceiling(width * 0.5f - 16f / 9f * .5f * height) + 1, height + 2), Color.Black); //left bar
                GameWorld.spriteBatch.Draw(TextureStatic.Get(ImageType.BlankWhite), new Rectangle((int)Math.Floor(width * 0.5f + 16f / 9f * .5f * height), -1, (int)Math.Ceiling(width * 0.5f - 16f / 9f * .5f * height) + 1, height + 2), Color.Black); //Right bar
            }
        }

        /// <summary>
        /// Maps a canvas position to the screen by scaling it by ScreenRatio and adding the
        /// letterbox offset, and scales the sprite by the same ratio. Calls with a null or disposed
        /// texture, a non-positive scale or zero alpha are dropped. Example 1280x1024: canvas
        /// centre (960,540) becomes (640, 360+152) = (640,512).
        /// </summary>
        public static void Draw(Texture2D texture2D, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth)
        {
            if (texture2D == null || texture2D.IsDisposed || scale.X <= 0 || scale.Y <= 0 || color.A == 0)
            {
                return;
            }

            GameWorld.spriteBatch.Draw(texture2D, position * ScreenRatio + GetWideScreenOffset(false), sourceRectangle, color, rotation, origin, scale * ScreenRatio, effects, layerDepth);
        }

        /// <summary>
        /// Same mapping as the Vector2-scale overload, with a uniform scale.
        /// </summary>
        public static void Draw(Texture2D texture2D, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            if (texture2D == null || texture2D.IsDisposed || scale <= 0 || color.A == 0)
            {
                return;
            }

            GameWorld.spriteBatch.Draw(texture2D, position * ScreenRatio + GetWideScreenOffset(false), sourceRectangle, color, rotation, origin, scale * ScreenRatio, effects, layerDepth);
        }

        /// <summary>
        /// This overload always applies the offset (override true) and rounds each rectangle value
        /// separately. The result goes into the shared tempRectangle, which every call overwrites.
        /// </summary>
        public static void Draw(Texture2D texture2D, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, SpriteEffects effects, float layerDepth)
        {
            if (texture2D == null || texture2D.IsDisposed || color.A == 0)
            {
                return;
            }

            Vector2 offset = GetWideScreenOffset(true);

            tempRectangle.X = (int)Math.Round(destinationRectangle.X * ScreenRatio + offset.X);
            tempRectangle.Y = (int)Math.Round(destinationRectangle.Y * ScreenRatio + offset.Y);
            tempRectangle.Width = (int)Math.Round(destinationRectangle.Width * ScreenRatio);
            tempRectangle.Height = (int)Math.Round(destinationRectangle.Height * ScreenRatio);

            GameWorld.spriteBatch.Draw(texture2D, tempRectangle, sourceRectangle, color, rotation, origin, effects, layerDepth);
        }

        /// <summary>
        /// Draws only when the current language is a romance one and draws nothing otherwise;
        /// DrawStringBold draws for every language.
        /// </summary>
        public static void DrawString(string text, Vector2 position, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects spriteEffects, float layerDepth)
        {
            if (scale.X <= 0 || scale.Y <= 0 || color.A == 0)
            {
                return;
            }

            if (StringManager.CurrentLanguageIsRomance() == true)
            {
                GameWorld.spriteBatch.DrawString(font, text, position * ScreenRatio + GetWideScreenOffset(false), color, rotation, origin, scale * ScreenRatio * FontUpscale, spriteEffects, layerDepth);
            }
        }

        public static void DrawStringBold(string text, Vector2 position, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects spriteEffects, float layerDepth)
        {
            if (scale.X <= 0 || scale.Y <= 0 || color.A == 0)
            {
                return;
            }

            GameWorld.spriteBatch.DrawString(fontBold, text, position * ScreenRatio + GetWideScreenOffset(false), color, rotation, origin, scale * ScreenRatio * FontUpscale, spriteEffects, layerDepth);
        }

        /// <summary>
        /// Draws the text in the bold font and the given colour at a depth just below layerDepth.
        /// For romance languages it then draws the regular font in black at layerDepth with the
        /// caller's alpha, so depth sorting keeps the two layers in a fixed order. Other languages
        /// get only the bold pass.
        /// </summary>
        public static void DrawStringBoldOutlined(string text, Vector2 position, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects spriteEffects, float layerDepth)
        {
            if (scale.X <= 0 || scale.Y <= 0 || color.A == 0)
            {
                return;
            }

            GameWorld.spriteBatch.DrawString(fontBold, text, position * ScreenRatio + GetWideScreenOffset(false), color, rotation, origin, scale * ScreenRatio * FontUpscale, spriteEffects, layerDepth - 0.000001f);

            if (StringManager.CurrentLanguageIsRomance() == true)
            {
                GameWorld.spriteBatch.DrawString(font, text, position * ScreenRatio + GetWideScreenOffset(false), Color.Black * (color.A/255f), rotation, origin, scale * ScreenRatio * FontUpscale, spriteEffects, layerDepth);
            }
        }

        /// <summary>
        /// Uses the shared controller font, and its scale is not multiplied by FontUpscale.
        /// </summary>
        public static void DrawControllerSymbol(string text, Vector2 position, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects spriteEffects, float layerDepth)
        {
            if (scale.X <= 0 || scale.Y <= 0 || color.A == 0)
            {
                return;
            }

            GameWorld.spriteBatch.DrawString(controllerFont, text, position * ScreenRatio + GetWideScreenOffset(false), color, rotation, origin, scale * ScreenRatio, spriteEffects, layerDepth);
        }
    }
}
