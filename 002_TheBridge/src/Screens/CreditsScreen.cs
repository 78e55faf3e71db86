/*
 * Shows the scrolling credits. The constructor loads the credit pictures through a private
 * ContentManager and lays out the credit lines as fog-particle text, each at a running y position.
 * The last of those positions fixes finalYOffset, the scroll limit. Update blends automatic and
 * manual scrolling into scrollingTarget, eases scrollingOffset toward it, and starts a fade-out on
 * back, on pause, on select (when opened manually) or on reaching the end. Draw renders particles,
 * pictures, logo and background, all shifted by scrollingOffset and scaled by the transparency
 * value. When a fade-out reaches zero, Update disposes the textures, unloads the content manager
 * and marks the screen Disposed, after which Draw does nothing.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TheBridge.Audio.Enums;
using TheBridge.Clock;
using TheBridge.GameElements;
using TheBridge.Input;
using TheBridge.Input.Enums;
using TheBridge.Mathematics;
using TheBridge.Particles;
using TheBridge.Rendering;

namespace TheBridge.Screens
{
    class CreditsScreen : GameScreen
    {
        /// <summary>
        /// Base text scale. Headline names use 1.25 times it, role lines .875 times it, and small
        /// entries Scale * MusicianScale, which is .27.
        /// </summary>
        const float Scale = .36f;
        const float MusicianScale = .75f;
        /// <summary>
        /// Evaluates to about 0.545 (.05 * 1920 / 176) and is passed to the particle container as
        /// its first argument.
        /// </summary>
        const float FogScale = .05f * 1920.0f / 176;

        /// <summary>
        /// Half the distance between the two name columns; AddTwoColumnTextEntry swaps columns by
        /// 720, twice this value.
        /// </summary>
        const float HorizontalSpacingFromCenterForTwoColumns = 360;
        
        /// <summary>
        /// Gap in layout units left between a title and its name in AddTitleTextEntry.
        /// </summary>
        const float TitleTextHoriztonalSpacing = 20;
        
        /// <summary>
        /// True when the screen follows the finale. It delays the fade-in, disables Select as an
        /// exit, triples the fade-out time, and suppresses both the exit sound and the PauseScreen
        /// push.
        /// </summary>
        readonly bool autoLaunchedAfterFinale;
        /// <summary>
        /// Tick time of the last manual scroll. AllowAutoMovement resumes auto-scrolling 50,000,000
        /// ticks (five seconds) after it, and several branches backdate it by exactly that much so
        /// auto-scroll resumes at once.
        /// </summary>
        long lastKeyPressTime;

        TextFogParticleContainer particles;

        /// <summary>
        /// Lowest value scrolling may reach: minus the last text y, minus 75, so the whole layout
        /// can scroll past the top.
        /// </summary>
        float finalYOffset;

        /// <summary>
        /// Fade value that scales every drawn color; reaching zero during a fade-out triggers the
        /// release of resources in Update.
        /// </summary>
        public readonly tfloat transparency;

        /// <summary>
        /// Offset actually drawn; it eases 5% per update toward scrollingTarget.
        /// </summary>
        Vector2 scrollingOffset;
        /// <summary>
        /// Offset requested by input and auto-scroll; it is clamped to [finalYOffset, 0] while not
        /// fading out.
        /// </summary>
        Vector2 scrollingTarget;

        ContentManager contentManager;

        Texture2D TyCreditsPicture;
        Texture2D MarioCreditsPicture;
        Texture2D CreditsScreenBackground;
        Texture2D QuantumLogo;

        /// <summary>
        /// Whether a page key or trigger was held on the last update, so that a held key jumps only
        /// one page.
        /// </summary>
        bool previousContainedPage;

        /// <summary>
        /// Auto-scroll speed, made more negative each update down to -1.6; only the constructor
        /// sets it back to 0.
        /// </summary>
        float yVelocity;

        long lastDrawTime;
        /// <summary>
        /// Smoothed tick gap between Draw calls. It is used only after the finale, to wait for a
        /// steady frame rate before fading in.
        /// </summary>
        float averageTimeBetweenDraws;
        long screenCreationTime;

        public CreditsScreen(bool autoLaunchedAfterFinale)
            : base(true)
        {
            this.autoLaunchedAfterFinale = autoLaunchedAfterFinale;

            // Layout runs first so that finalYOffset is known before any update.
            InitiallizeParticles();

            lastKeyPressTime = GameClock.DTNow;
            yVelocity = 0;
            scrollingOffset = Vector2.Zero;
            scrollingTarget = Vector2.Zero;
            previousContainedPage = false;
            
            // Sets the shared clock to the current DateTime tick count, the unit that every tick
            // constant in this class is compared in.
            GameClock.DTNow = DateTime.UtcNow.Ticks;

            transparency = new tfloat(0);

            // A private ContentManager over the shared service provider and root directory, so the
            // four credit images can be unloaded together when the screen closes.
            contentManager = new ContentManager(GameWorld.SharedContent.ServiceProvider, GameWorld.SharedContent.RootDirectory);

            TextureStatic.AddImage(ImageType.TyCreditsPicture, contentManager);
            TextureStatic.AddImage(ImageType.MarioCreditsPicture, contentManager);
            TextureStatic.AddImage(ImageType.CreditsScreenBackground, contentManager);

            TextureStatic.AddImage(ImageType.QuantumLogo, contentManager);

            TyCreditsPicture = TextureStatic.Get(ImageType.TyCreditsPicture);
            MarioCreditsPicture = TextureStatic.Get(ImageType.MarioCreditsPicture);
            CreditsScreenBackground = TextureStatic.Get(ImageType.CreditsScreenBackground);
            QuantumLogo = TextureStatic.Get(ImageType.QuantumLogo);

            // Drops the image cache's references to four images this screen does not draw, then
            // forces a collection.
            TextureStatic.SingleImages[(int)ImageType.Spring] = null;
            TextureStatic.SingleImages[(int)ImageType.ShadowQuad] = null;
            
            TextureStatic.SingleImages[(int)ImageType.LogoScreenBackground] = null;
            TextureStatic.SingleImages[(int)ImageType.LogoSplashBackground] = null;

            GC.Collect();

            // Refreshes the clock after loading and collection so that time is not counted in
            // screenCreationTime and lastDrawTime below.
            GameClock.DTNow = DateTime.UtcNow.Ticks;
            
            // Opened manually, the screen fades in at once; after the finale, the fade-in waits in
            // Update for steady frames or four seconds.
            if (!autoLaunchedAfterFinale)
            {
                transparency.GoTo(1, 1f, true, TransitionType.Cubic);
            }
            else
            {
                // Seeds the draw-gap average at 300,000 ticks (30 ms), below the 500,000-tick
                // threshold that Update checks.
                averageTimeBetweenDraws = 300000;
                lastDrawTime = GameClock.DTNow;
                screenCreationTime = GameClock.DTNow;
            }
        }

        void InitiallizeParticles()
        {
            // The two numeric arguments are passed unchanged; ForCreditsScreen is set before any
            // text is added.
            particles = new TextFogParticleContainer(FogScale, .99998f, .99997f);
            particles.ForCreditsScreen = true;

            // The first block sits right of center, with its picture drawn at (560, 540) on the
            // left. The second block swaps sides: text at x 560, picture at x 1360.
            Vector2 textPosition = new Vector2(960 + 400, 440);

            particles.AddText("Alan Brook", textPosition, Scale * 1.25f, true, true);

            textPosition += new Vector2(0, 120);

            particles.AddText(StringManager.GetString(Phrase.CreditsDesign), textPosition, Scale * .875f, true, false);

            textPosition += new Vector2(0, 100);

            particles.AddText(StringManager.GetString(Phrase.CreditsProgram), textPosition, Scale * .875f, true, false);

            textPosition = new Vector2(560, 1390);

            particles.AddText(StringManager.RemoveRomanceAccents("Luis Montaño"), textPosition, Scale * 1.25f, true, true);

            textPosition += new Vector2(0, 120);

            particles.AddText(StringManager.GetString(Phrase.CreditsArt), textPosition, Scale * .875f, true, false);



            // From here on, entries center on x 960. Each textPosition += returns the moved
            // position, so every call both places its line and advances the running y. For
            // example, the second block ends at y 1510, so the first title row lands at 1950 and
            // the next at 2050.
            textPosition.X = 960;

            AddTitleTextEntry(StringManager.GetString(Phrase.CreditsMusic) + ":", "Owen Fairfax", textPosition += new Vector2(0, 440));

            AddTitleTextEntry(StringManager.GetString(Phrase.CreditsLegal) + ":", "Ned Hollis", textPosition += new Vector2(0, 100));



            textPosition.X = 960;

            // Section gap of 300, the same step the later sections use; this header lands at y
            // 2350.
            textPosition.Y += 300 ;

            AddCenteredSmallText(StringManager.GetString(Phrase.CreditsTestingFeedback), textPosition, false);

            // Starts at x 1320 so that the first AddTwoColumnTextEntry call moves left to 600 and
            // down a row.
            textPosition += new Vector2(HorizontalSpacingFromCenterForTwoColumns, 0);

            string[] names = new string[] {
                "Adam Archer",
                "Ira Ashby",
                "Peter Bell Jr.",
                "Arthur Burrows",
                "Clay Carver",
                "Wei Chao",
                "Trent Colby",
                "Jacob Fenwick",
                "Anna Ferraro",
                "Kyle Gallo",
                "Joel Gorman",
                "Andrew Greenfield-Olsen",
                "Ravi Gupta",
                "Clara Jane Hadley",
                "Brett Holloway",
                "Colin Jensen",
                "Derek Jordan",
                "Jules Keller",
                "Kurt Kessler",
                "Matteo Lanza",
                "Adrian Lupu",
                "Ethan Lowe",
                "Toby Marsh",
                "Jason Noll",
                "Megan O'Hara",
                "Carl Prescott",
                "Seth Rowland",
                "Einar Sigurdsson",
                "Dean Sander",
                "Aaron Shaw",
                "Curtis Wade",
                "Mei Yang",
            };

            // 32 names fill 16 rows of two; the last row is at y 3950, ending at x 1320.
            for (int i = 0; i < names.Length; i++)
            {
                AddTwoColumnTextEntry(names[i], ref textPosition);
            }
            
            // Recenters after the columns finish on the right.
            textPosition.X = 960;



            AddCenteredSmallText(StringManager.GetString(Phrase.CreditsLocalization), textPosition += new Vector2(0, 300), false);

            AddTitleTextEntry(StringManager.GetString(Phrase.Hungarian) + ":", "Gabor Bodnar", textPosition += new Vector2(0, 100));
            AddTitleTextEntry(StringManager.GetString(Phrase.Spanish) + ":", "Miguel A. Soto", textPosition += new Vector2(0, 100));
            AddTitleTextEntry(StringManager.GetString(Phrase.Italian) + ":", "Luca Ferri Bassani", textPosition += new Vector2(0, 100));
            AddTitleTextEntry(StringManager.GetString(Phrase.Italian) + ":", "Clara Jane Hadley", textPosition += new Vector2(0, 100));
            AddTitleTextEntry(StringManager.GetString(Phrase.Romanian) + ":", "Adrian Lupu", textPosition += new Vector2(0, 100));
            AddTitleTextEntry(StringManager.GetString(Phrase.German) + ":", StringManager.RemoveRomanceAccents("Jürgen Hölzmann"), textPosition += new Vector2(0, 100));
            AddTitleTextEntry(StringManager.GetString(Phrase.Russian) + ":", "Dmitri Volkov", textPosition += new Vector2(0, 100));
            AddTitleTextEntry(StringManager.GetString(Phrase.SimplifiedChinese) + ":", StringManager.RemoveRomanceAccents("MO Group International"), textPosition += new Vector2(0, 100));
            AddTitleTextEntry(StringManager.GetString(Phrase.Portuguese) + ":", "Rafael Costa", textPosition += new Vector2(0, 100));
            AddTitleTextEntry(StringManager.GetString(Phrase.Korean) + ":", "MO Group International", textPosition += new Vector2(0, 100));
            AddTitleTextEntry(StringManager.GetString(Phrase.Thai) + ":", "MO Group International", textPosition += new Vector2(0, 100));
            AddTitleTextEntry(StringManager.GetString(Phrase.Turkish) + ":", StringManager.RemoveRomanceAccents("Mehmet Ali Öztürk"), textPosition += new Vector2(0, 100));
            AddTitleTextEntry(StringManager.GetString(Phrase.German) + ":", "Min Cho", textPosition += new Vector2(0, 100));
            AddTitleTextEntry(StringManager.GetString(Phrase.Polish) + ":", "Roboto Translation", textPosition += new Vector2(0, 100));
            AddTitleTextEntry(StringManager.GetString(Phrase.Hungarian) + ":", "Eszter Varga", textPosition += new Vector2(0, 100));
            AddTitleTextEntry(StringManager.GetString(Phrase.Russian) + ":", "Pavel Orlov", textPosition += new Vector2(0, 100));
            AddTitleTextEntry(StringManager.GetString(Phrase.French) + ":", "Claire Dubois", textPosition += new Vector2(0, 100));
            AddTitleTextEntry(StringManager.GetString(Phrase.French) + ":", "Liam Doyle", textPosition += new Vector2(0, 100));
            AddTitleTextEntry(StringManager.GetString(Phrase.Dutch) + ":", "Joost de Vries", textPosition += new Vector2(0, 100));
            AddTitleTextEntry(StringManager.GetString(Phrase.Hungarian) + ":", "Laszlo Toth", textPosition += new Vector2(0, 100));
            
            // These calls use the two-argument overload, so the lines are bold.
            AddCenteredSmallText("Indies4Indies", textPosition += new Vector2(0, 100));
            AddCenteredSmallText("MO Group International", textPosition += new Vector2(0, 100));
            AddCenteredSmallText("Roboto Translation", textPosition += new Vector2(0, 100));



            AddCenteredSmallText(StringManager.GetString(Phrase.CreditsPromoMaterials), textPosition += new Vector2(0, 300), false);

            AddTitleTextEntry(StringManager.GetString(Phrase.CreditsLaunchTrailer) + ":", "Clara Jane Hadley", textPosition += new Vector2(0, 100));
            AddTitleTextEntry(StringManager.GetString(Phrase.CreditsWebmaster) + ":", "Megan O'Hara", textPosition += new Vector2(0, 100));

            AddCenteredSmallText(StringManager.GetString(Phrase.CreditsExpoLine1), textPosition += new Vector2(0, 300), false);
            AddCenteredSmallText(StringManager.GetString(Phrase.CreditsExpoLine2), textPosition += new Vector2(0, 100), false);

			// Optional lines are added only when the localized string is non-empty. A language
			// with fewer lines leaves no gap, and everything below moves up 100.
			if (!string.IsNullOrEmpty(StringManager.GetString(Phrase.CreditsExpoLine3)))
				AddCenteredSmallText(StringManager.GetString(Phrase.CreditsExpoLine3), textPosition += new Vector2(0, 100), false);
			
			if (!string.IsNullOrEmpty(StringManager.GetString(Phrase.CreditsExpoLine4)))
				AddCenteredSmallText(StringManager.GetString(Phrase.CreditsExpoLine4), textPosition += new Vector2(0, 100), false);

            
            AddCenteredSmallText("IndieCade 2011", textPosition += new Vector2(0, 120));
            AddCenteredSmallText("DICE 2012", textPosition += new Vector2(0, 100));
            AddCenteredSmallText("Game Developers Conference 2012", textPosition += new Vector2(0, 100));
            AddCenteredSmallText("Power of Play 2012", textPosition += new Vector2(0, 100));
            AddCenteredSmallText("Seattle iFest 2012", textPosition += new Vector2(0, 100));
            AddCenteredSmallText("Seattle Indies Expo 2012", textPosition += new Vector2(0, 100));
            AddCenteredSmallText("Penny Arcade Expo 2012", textPosition += new Vector2(0, 100));
            AddCenteredSmallText("Redmond Digital Art Festival 2012", textPosition += new Vector2(0, 100));
            
            
            
            textPosition.X = 960;
            
			AddCenteredSmallText(StringManager.GetString(Phrase.CreditsSoundLine1), textPosition += new Vector2(0, 300), false);
            AddCenteredSmallText(StringManager.GetString(Phrase.CreditsSoundLine2), textPosition += new Vector2(0, 100), false);
			AddCenteredSmallText(StringManager.GetString(Phrase.CreditsSoundLine3), textPosition += new Vector2(0, 100), false);
			if (!string.IsNullOrEmpty(StringManager.GetString(Phrase.CreditsSoundLine4)))
				AddCenteredSmallText(StringManager.GetString(Phrase.CreditsSoundLine4), textPosition += new Vector2(0, 100), false);

            textPosition.X = 960;

            AddCenteredSmallText(StringManager.GetString(Phrase.CreditsFontLine1), textPosition += new Vector2(0, 300), false);
            AddCenteredSmallText(StringManager.GetString(Phrase.CreditsFontLine2), textPosition += new Vector2(0, 100), false);



            textPosition.X = 960;
            // Larger gap before the notice lines, which use the smaller fixed scale .2.
            textPosition.Y += 640;



            particles.AddText(StringManager.GetString(Phrase.LegalNoticeLine1PC), textPosition += new Vector2(0, 100), .2f, true, false);
            particles.AddText(StringManager.GetString(Phrase.LegalNoticeLine2PC), textPosition += new Vector2(0, 100), .2f, true, false);
            particles.AddText("www.puzzle-game.example", textPosition += new Vector2(0, 300), Scale * MusicianScale, true, true);
            



            // Called once, after every AddText and before the scroll limit is derived.
            particles.AdjustParticles();

            // For example, if the last line sits at y 10000, finalYOffset is -10075, and Draw
            // places the logo at 10075 - 665 = 9410, 590 above that line.
            finalYOffset = -textPosition.Y - 75;
		}

		/// <summary>
		/// Shorthand that draws the text bold.
		/// </summary>
		void AddCenteredSmallText(string text, Vector2 textPosition)
        {
            AddCenteredSmallText(text, textPosition, true);
        }

        void AddCenteredSmallText(string text, Vector2 textPosition, bool bold)
        {
            particles.AddText(text, textPosition, Scale * MusicianScale, true, bold);
        }

        /// <summary>
        /// Centers a title and name as one row around textPosition.X. Widths come from the bold and
        /// regular fonts, scaled like the drawn text. For example, a title 100 wide and a name 200
        /// wide give 320 in all. The title centers at -110 (spanning -160 to -60) and the name at
        /// +60 (spanning -40 to 160), leaving the 20-unit gap.
        /// </summary>
        void AddTitleTextEntry(string title, string name, Vector2 textPosition)
        {
            float titleWidth = Drawer.fontBold.MeasureString(title).X * 4 * Scale * MusicianScale;
            float nameWidth = Drawer.font.MeasureString(name).X * 4 * Scale * MusicianScale;

            float titleNameWidth = titleWidth + nameWidth + TitleTextHoriztonalSpacing;
            
            AddCenteredSmallText(title, textPosition + new Vector2(titleWidth * .5f - titleNameWidth * .5f, 0), false);
            AddCenteredSmallText(name, textPosition + new Vector2(titleNameWidth * .5f - nameWidth * .5f, 0), true);
        }

        /// <summary>
        /// Alternates columns around x 960 and advances the row only when moving to the left
        /// column. Because the position is passed by ref, the caller's value tracks the last placed
        /// name. For example, from 1320 it goes to 600 with y + 100, then back to 1320 on the same
        /// row.
        /// </summary>
        void AddTwoColumnTextEntry(string text, ref Vector2 textPosition)
        {
            if (textPosition.X < 960)
            {
                textPosition.X += 720;
            }
            else
            {
                textPosition.X -= 720;
                textPosition.Y += 100;
            }

            particles.AddText(text, textPosition, Scale * MusicianScale, true, true);
        }

        public override void Update()
        {
            base.Update();

            // Pauses the game clock on every update while the credits are shown.
            GameClock.Pause();



            // After the finale, the fade-in starts once the average draw gap is under 500,000
            // ticks (50 ms) or 40,000,000 ticks (four seconds) have passed since creation, and
            // only while no transition is running.
            if (autoLaunchedAfterFinale && !FadingOut && transparency.Value == 0 && !transparency.IsTransitioning)
            {
                if (averageTimeBetweenDraws < 500000 || GameClock.DTNow - screenCreationTime > 40000000)
                    transparency.GoTo(1, 1, true, TransitionType.Cubic);
            }
            
            if (!FadingOut)
            {
                if (GameWorld.controller.ContainsAsBool(ActionType.GoBack) || GameWorld.controller.ContainsAsBool(ActionType.Pause) ||
                    (scrollingOffset.Y < finalYOffset && AllowAutoMovement()) || (!autoLaunchedAfterFinale && GameWorld.controller.ContainsAsBool(ActionType.Select)))
                {
                    BeginFadeOut();

                    // When opened manually, a PauseScreen is pushed for every exit cause except
                    // the pause action alone; after the finale, none is pushed.
                    if (!autoLaunchedAfterFinale && (GameWorld.controller.ContainsAsBool(ActionType.GoBack) || GameWorld.controller.ContainsAsBool(ActionType.Select) || (scrollingOffset.Y < finalYOffset && AllowAutoMovement())))
	                    GameWorld.screens.Play(new PauseScreen());
                }
            }

            // Velocity grows by .02 per update and reaches the -1.6 cap after 80 updates.
            if (AllowAutoMovement())
            {
                yVelocity -= .02f;
                yVelocity = MathHelper.Max(yVelocity, -1.6f);
                scrollingTarget.Y += yVelocity;
            }

            // Exponential easing: with target -100 and offset 0, the offset goes to -5, then
            // -9.75. Auto-scroll moves the target before this line, and the clamp below runs after
            // it. So near the end the target sits up to 1.6 below finalYOffset here, the offset
            // settles about 1.6 below finalYOffset, and the end check above can fire.
            scrollingOffset = .05f * scrollingTarget + .95f * scrollingOffset;



            if (!FadingOut)
            {
                // Sums keyboard, thumbstick and d-pad input; positive means moving toward the end.
                // Stick values are subtracted because pushing a stick up gives positive Y.
                float isScrolling = 0;

                if (Keyboard.GetState().IsKeyDown(Keys.W) || Keyboard.GetState().IsKeyDown(Keys.Up))
                    isScrolling--;
                if (Keyboard.GetState().IsKeyDown(Keys.S) || Keyboard.GetState().IsKeyDown(Keys.Down))
                    isScrolling++;

                if (PCIntegrator.IsGamePadConnected())
                {
                    isScrolling -= GamePad.GetState(GameWorld.controller.playerIndex).ThumbSticks.Left.Y;
                    isScrolling -= GamePad.GetState(GameWorld.controller.playerIndex).ThumbSticks.Right.Y;

                    GamePadState state = GamePad.GetState(GameWorld.controller.playerIndex);
                    if (state.IsButtonDown(Buttons.DPadUp))
                        isScrolling--;
                    if (GamePad.GetState(GameWorld.controller.playerIndex).IsButtonDown(Buttons.DPadDown))
                        isScrolling++;
                }

                // Within 800 of the end, downward input is ignored and auto-scroll is enabled at
                // once by backdating lastKeyPressTime, so the finish is always reached by
                // auto-scroll.
                if (scrollingTarget.Y < finalYOffset + 800 && isScrolling > 0)
                {
                    isScrolling = 0;
                    lastKeyPressTime = (GameClock.DTNow - 50000000);
                }

                // A dead zone of .15 filters stick drift. Input above it counts as a key press and
                // holds off auto-scroll. The clamped input moves the target at most 6 per update.
                if (Math.Abs(isScrolling) < .15f)
                {
                    isScrolling = 0;
                }
                else
                {
                    lastKeyPressTime = GameClock.DTNow;
                }

                scrollingTarget.Y += 6 * -MathHelper.Clamp(isScrolling, -1, 1);



                bool currentlyContainsPage = false;

                // Page jumps are 1080 and apply only to non-touch input. With Drawer.MirrorScreen,
                // PageUp and PageDown swap roles and the jump sign flips.
                if (!PCIntegrator.IsUsingTouch())
                {
					if ((!Drawer.MirrorScreen && Keyboard.GetState().IsKeyDown(Keys.PageDown)) || (Drawer.MirrorScreen && Keyboard.GetState().IsKeyDown(Keys.PageUp)) ||
						GameWorld.controller.Contains(ActionType.RightTrigger) > .3f)
                    {
                        // Paging down works only while more than 800 from the end. An overshoot is
                        // pinned to finalYOffset + 800, and auto-scroll is enabled at once.
                        if (scrollingTarget.Y > finalYOffset + 800)
                        {
                            if (!previousContainedPage)
                                scrollingTarget.Y -= 1080 * (Drawer.MirrorScreen ? -1 : 1);
                            
                            lastKeyPressTime = GameClock.DTNow;

                            if (scrollingTarget.Y < finalYOffset + 800)
                            {
                                scrollingTarget.Y = finalYOffset + 800;
                                lastKeyPressTime = (GameClock.DTNow - 50000000);
                            }

                            currentlyContainsPage = true;
                        }
                    }

                    if ((!Drawer.MirrorScreen && Keyboard.GetState().IsKeyDown(Keys.PageUp)) || (Drawer.MirrorScreen && Keyboard.GetState().IsKeyDown(Keys.PageDown)) ||
						GameWorld.controller.Contains(ActionType.LeftTrigger) > .3f)
                    {
                        if (!previousContainedPage)
                            scrollingTarget.Y += 1080 * (Drawer.MirrorScreen ? -1 : 1);

                        lastKeyPressTime = GameClock.DTNow;

                        currentlyContainsPage = true;
                    }
                }

                // Updated even when no key is held, so releasing and pressing again pages once
                // more.
                previousContainedPage = currentlyContainsPage;



                // Touch scroll is doubled, then squared with its sign kept. A raw 5 becomes 10,
                // then .02 * 100 = 2, so small drags move slowly and large ones fast.
                float verticalScroll = GameWorld.controller.TouchManager.GetVerticalScroll() * 2;
                verticalScroll = .02f * verticalScroll * verticalScroll * Math.Sign(verticalScroll);
                if (verticalScroll != 0)
                {
                    // Touch scrolling near the end does not hold off auto-scroll.
                    if (scrollingTarget.Y >= finalYOffset + 800)
                        lastKeyPressTime = GameClock.DTNow;
                    else
                        lastKeyPressTime = (GameClock.DTNow - 50000000);
				}
                scrollingTarget.Y -= verticalScroll;
                
            
                // Keeps the target between finalYOffset and 0; this clamp is skipped while fading
                // out.
                scrollingTarget.Y = MathHelper.Clamp(scrollingTarget.Y, finalYOffset, 0);
            }



            // Once the fade-out reaches zero, this releases the four textures and the content
            // manager and sets Disposed. Draw then returns early, so nothing reads these fields
            // after they are nulled.
            if (FadingOut && transparency.Value == 0)
            {
                TyCreditsPicture.Dispose(); TyCreditsPicture = null;
                MarioCreditsPicture.Dispose(); MarioCreditsPicture = null;
                QuantumLogo.Dispose(); QuantumLogo = null;
                CreditsScreenBackground.Dispose(); CreditsScreenBackground = null;

                contentManager.Unload(); contentManager = null;

                GC.Collect();
                
                Disposed = true;
            }
            
            transparency.Update();
        }

        /// <summary>
        /// True once 50,000,000 ticks (five seconds) have passed since the last manual scroll.
        /// </summary>
        bool AllowAutoMovement()
        {
            return GameClock.DTNow - lastKeyPressTime >= 50000000;
        }

        public override void BeginFadeOut()
        {
            FadingOut = true;
            // Fades to zero over .7, or over 2.1 after the finale.
            transparency.GoTo(0, .7f * (autoLaunchedAfterFinale ? 3 : 1), true, TransitionType.Cubic);

            if (!autoLaunchedAfterFinale)
                GameWorld.audioManager.PlaySound(false, SoundType.MenuExit, .5f);
        }

        public override void Draw()
        {
            // Skips drawing once Update has released the textures.
            if (Disposed)
                return;



            if (autoLaunchedAfterFinale)
            {
                // Each draw moves the average 10% toward the latest gap: from 300,000, a
                // 2,000,000-tick gap gives 470,000.
                averageTimeBetweenDraws = .9f * averageTimeBetweenDraws + .1f * (GameClock.DTNow - lastDrawTime);
                lastDrawTime = GameClock.DTNow;
            }



            base.Draw();

            // Particles take the same offset and transparency as the pictures, so text and images
            // scroll and fade together.
            particles.Draw(transparency.Value, scrollingOffset, 1f, 1f, false, SpriteEffects.None, Color.White);

            Drawer.Draw(TyCreditsPicture, new Vector2(560, 540) + scrollingOffset, null, Color.White * transparency.Value, 0, TextureStatic.GetOrigin(ImageType.TyCreditsPicture, 0), 1, SpriteEffects.None, .999979f);
            Drawer.Draw(MarioCreditsPicture, new Vector2(1360, 1440) + scrollingOffset, null, Color.White * transparency.Value, 0, TextureStatic.GetOrigin(ImageType.MarioCreditsPicture, 0), 1, SpriteEffects.None, .999979f);

            // The logo's y is tied to the final text position, so it follows any change in the
            // layout's length.
            Drawer.Draw(QuantumLogo, new Vector2(960, -finalYOffset - 665) + scrollingOffset, null, Color.White * transparency.Value, 0, TextureStatic.GetOrigin(ImageType.QuantumLogo, 0), 1, SpriteEffects.None, .999979f);

            

            string psxTextureCreditText;

            // Holding B draws the version string; holding T and Y draws a fixed message. The
            // origin is the measured text size, so the text's bottom-right corner sits at (1900,
            // 1070).
            if (Keyboard.GetState().IsKeyDown(Keys.B))
            {
                Drawer.DrawStringBoldOutlined(GameWorld.VersionString, new Vector2(1920 - 20, 1080 - 10), Color.White * transparency.Value, 0, Drawer.fontBold.MeasureString(GameWorld.VersionString), Vector2.One * .2f, SpriteEffects.None, 1 - 1e-5f);
            }
            else if (Keyboard.GetState().IsKeyDown(Keys.T))
            {
                if (Keyboard.GetState().IsKeyDown(Keys.Y))
                {
                    psxTextureCreditText = "Hello from Seattle.";

                    Drawer.DrawStringBoldOutlined(psxTextureCreditText, new Vector2(1920 - 20, 1080 - 10), Color.White * transparency.Value, 0, Drawer.fontBold.MeasureString(psxTextureCreditText), Vector2.One * .2f, SpriteEffects.None, 1 - 1e-5f);
                }
            }
            
            // The background fills Drawer.SlightlyBufferedRectangle, tinted gray. Its layer depth,
            // 1 - 4.5e-5, is lower than the pictures' .999979 and the overlay text's 1 - 1e-5.
            Drawer.Draw(CreditsScreenBackground, Drawer.SlightlyBufferedRectangle, null, Color.Gray * transparency.Value, 0, Vector2.Zero, SpriteEffects.None, 1 - 4.5e-5f);
        }
    }
}
