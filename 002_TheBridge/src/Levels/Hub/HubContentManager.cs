/*
 * Streams the hub world's art in and out by camera position. CreateHubContentBoundaries builds
 * every collection of image types together with the areas where it is wanted, and Initiallize
 * loads the wanted ones synchronously. After that, Update asks each collection each frame whether
 * it should change, queues the ones that say yes under a lock, and a background LoadingThread
 * drains that queue. The thread keeps running only while ThumpThump keeps refreshing
 * lastHubHeartbeat, so callers must beat regularly. When no hub or start screen remains, Update
 * unloads everything and drops AllContent.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using TheBridge.Cameras;
using TheBridge.Clock;
using TheBridge.GameElements;
using TheBridge.Mathematics.AreaRegions;
using TheBridge.Rendering;
using System.Threading;
using TheBridge.Levels.Enums;
using TheBridge.Screens;
using TheBridge.Storage;

namespace TheBridge.Levels.Hub
{
	//Thump thump, and lastHubHeartbeat keep the loading thread alive even while
	//loading is slow. Without this, world loading could improperly stop.
	internal static class HubContentManager
	{
		public static List<HubContentCollection> AllContent;
		/// <summary>
		/// Starting at long.MinValue keeps the thread's sum from overflowing: MinValue + 100000000
		/// is still far below any ordinary clock value, so a thread started before any beat exits
		/// at once.
		/// </summary>
		static long lastHubHeartbeat = long.MinValue;
		private static Vector2 previousCameraLocation;
		/// <summary>
		/// The loading thread swaps this list for a new one rather than clearing it, so both the
		/// swap and every Add must hold toBeLoadedLock.
		/// </summary>
		private static List<HubContentCollection> toBeLoaded = new List<HubContentCollection>();
		private static readonly object toBeLoadedLock = new Object();
		/// <summary>
		/// Set true on the main thread just before a thread starts and false by the thread as it
		/// exits, so Update starts at most one thread per active period.
		/// </summary>
		public static bool IsThreadActive;
		private static HubContentCollection BasementContent;
		private static HubContentCollection GroundContent345;
		private static HubContentCollection NonBridgeContent;

		private static void LoadingThread()
		{
			// Keeps running only while the last beat is less than 100000000 clock units old and
			// the game has not been exited; a missed beat or KillThumpThump ends the thread.
			while (GameClock.DTNow < lastHubHeartbeat + 100000000 && GameWorld.HasExitedGame == false)
			{
				if (toBeLoaded.Count > 0)
				{
					//delegates can cause issues
					bool lockTaken = false;
					List<HubContentCollection> temporaryGrouping;

					try
					{
						System.Threading.Monitor.Enter(toBeLoadedLock, ref lockTaken);

						// Taking the whole list and installing a fresh one keeps the lock held
						// only briefly, so Update can keep queueing while slow loads run below.
						temporaryGrouping = toBeLoaded;
						toBeLoaded = new List<HubContentCollection>();
					}
					finally
					{
						//only release if Enter was successful
						if (lockTaken)
							System.Threading.Monitor.Exit(toBeLoadedLock);
					}

					// Loads run outside the lock, in the order the collections were queued.
					for (int i = 0; i < temporaryGrouping.Count; i++)
						temporaryGrouping[i].Load(true);
				}

				Thread.Sleep(13); //13 seemed to reliably sync with the gameplay, I guess it's just before Update-Draw, but still.
			}

			// Lets the next Update that still sees a hub start a fresh thread.
			IsThreadActive = false;
		}

		public static void Reset()
		{
			// Safe to call before the first CreateHubContentBoundaries or after Update has nulled
			// the list.
			if (AllContent != null)
				for (int i = 0; i < AllContent.Count; i++)
					AllContent[i].Reset();
		}

		private static void CreateHubContentBoundaries()
		{
			// The first rectangle's opening arguments work out to -1723 and -5000 (0 - 2000 + 277,
			// 0 - 5000).
			HubContentCollection a = new HubContentCollection(false, true);
			a.Area.Add(new RectangleArea(0 - 2000 + 277, 0 - 5000, 5000, 6500));
			a.Area.Add(new RectangleArea(20000 * 2, 0 - 5000, 25000, 4950));
			a.Add(ImageType.HubPiece7);
			a.Add(ImageType.DoorwayNoBricks);
			a.Add(ImageType.Bookcase);
			a.Add(ImageType.LockAnimation);
			a.Add(ImageType.LockAnimationInverted);
			a.Add(ImageType.Numeral1);
			a.Add(ImageType.DoorSketchyAnimation);

			// Kept in a field, unlike most collections, so HasLoadedBasement can report on it.
			BasementContent = new HubContentCollection(false, true, true);
			BasementContent.IsSpecialAfterWorld3 = true;
			BasementContent.Area.Add(new RectangleArea(0 - 2000 + 1277, 0 - 100 + 740, 20000, 6500));
			BasementContent.Area.Add(new RectangleArea(20000 * 2, 0 - 5000, 25000, 4950));
			BasementContent.Area.Add(new RectangleArea(((0 - 2000) + 1300) - 90 - 460, 0 - 200 + 100, 2210, 800));
			BasementContent.Add(ImageType.BasementOverlay7);
			BasementContent.Add(ImageType.BasementOverlay6);
			BasementContent.Add(ImageType.BasementOverlay8);
			BasementContent.Add(ImageType.BasementBackground0);
			BasementContent.Add(ImageType.DoorwayInvertedNoBricks);
			BasementContent.Add(ImageType.BasementOverlay4);
			BasementContent.Add(ImageType.BasementBackground1);
			BasementContent.Add(ImageType.BasementBackground2);
			BasementContent.Add(ImageType.BasementBlue);
			BasementContent.Add(ImageType.BasementOverlay5);
			BasementContent.Add(ImageType.BasementBackground3);
			BasementContent.Add(ImageType.BasementBackground4);
			BasementContent.Add(ImageType.BasementBackground5);
			BasementContent.Add(ImageType.BasementOverlay3);
			BasementContent.Add(ImageType.BasementOverlay2);
			BasementContent.Add(ImageType.BasementOverlay0);
			BasementContent.Add(ImageType.BasementOverlay1);
			BasementContent.Add(ImageType.BasementBlockShadow);
			BasementContent.Add(ImageType.BasementBlockBackground);
			BasementContent.Add(ImageType.BasementBlockBackgroundMask);
			BasementContent.Add(ImageType.BasementBlockBlue);
			BasementContent.Add(ImageType.SketchyTriangle);

			HubContentCollection b = new HubContentCollection();
			b.IsSpecialPlayerDrawnInverted = true;
			b.Area.Add(new InfiniteArea());
			b.Add(ImageType.PlayerDrawnWhite);

			HubContentCollection c = new HubContentCollection();
			c.IsSpecialHubUI = true;
			c.Area.Add(new InfiniteArea());
			c.Add(ImageType.Thumbstick0);

			HubContentCollection e = new HubContentCollection(true, true);
			e.Area.Add(new RectangleArea(0 - 2000 + 4727 + Finale.GlobalOffset.X, 0 - 2000 + Finale.GlobalOffset.Y, 61938, 6500));
			e.Add(ImageType.HubPiece7Color);
			e.Add(ImageType.HouseBackgroundColor);
			e.Add(ImageType.HouseForegroundColor);
			e.Add(ImageType.FinaleHypercubeRubble);

			HubContentCollection f = new HubContentCollection();
			f.ForceLoadedWhenEndingScreenShows = true;
			f.Area.Add(new InfiniteArea());
			f.Add(ImageType.NMOverlay);
			f.Add(ImageType.Wisp);
			f.Add(ImageType.Hypercube);
			f.Add(ImageType.CubeAura1);
			f.Add(ImageType.AwardBackground);
			f.Add(ImageType.SecretPortraitPiece);
			f.Add(ImageType.Hand);
			// Arrow is part of this collection only when GameWorld.IsForShowFloor is set at
			// creation time.
			if (GameWorld.IsForShowFloor)
				f.Add(ImageType.Arrow);

			NonBridgeContent = new HubContentCollection();
			NonBridgeContent.ForceLoadedWhenEndingScreenShows = true;
			NonBridgeContent.Area.Add(new RectangleArea(0 - 10000, 0 - 10000, 30000, 30000));
			NonBridgeContent.Area.Add(new RectangleArea(20000 * 2, 0 - 5000, 25000, 4950));
			NonBridgeContent.Add(ImageType.HubFence);
			NonBridgeContent.Add(ImageType.HouseForeground);
			NonBridgeContent.Add(ImageType.HouseBackground);
			NonBridgeContent.Add(ImageType.HouseOverlay);
			NonBridgeContent.Add(ImageType.HouseInnerOverlay);
			NonBridgeContent.Add(ImageType.BackgroundCountryside);
			NonBridgeContent.Add(ImageType.SkyGradientHalf);
			NonBridgeContent.Add(ImageType.Cloud0);
			NonBridgeContent.Add(ImageType.Apple);
			NonBridgeContent.Add(ImageType.Leaf);

			HubContentCollection i = new HubContentCollection();
			// The first rectangle's last two arguments are 100000 (20000 * 5) and 31200 (3100 * 5
			// * 2 + 200).
			i.Area.Add(new RectangleArea(20000 * 2, 0 - 30000, (20000 * 5), 3100 * 5 * 2 + 200));
			i.Area.Add(new RectangleArea(1000 + (20 * 0), 0 + 400 + 400, 10000, 10000));
			i.Area.Add(new RectangleArea(000 + (20 * 0), 0 + 300 + 300, 5000, 5000));
			i.Add(ImageType.TowerBackground);
			i.Add(ImageType.BridgeTileBackgroundStart);
			i.Add(ImageType.BridgeTileOverlayStart);
			i.Add(ImageType.BridgeTileBackground);
			i.Add(ImageType.BridgeTileOverlay);
			i.Add(ImageType.ImpossibleDebris1);
			i.Add(ImageType.ImpossibleDebris2);
			i.Add(ImageType.ImpossibleDebris3);
			i.Add(ImageType.ImpossibleDebris4);
			i.Add(ImageType.ImpossibleDebris5);
			i.Add(ImageType.ExplosionParticle);


			HubContentCollection p = new HubContentCollection(true);
			p.Area.Add(new RectangleArea(20000 * 2 + 21000, 0 - 30000, (20000 * 5), 3100 * 5 * 2 + 200));
			p.Add(ImageType.EndCharacters);

			HubContentCollection q = new HubContentCollection();
			q.Area.Add(new RectangleArea(1000 + (20 * 0), 0 + 400 + 400, 10000, 10000));
			q.Area.Add(new RectangleArea(20000 * 2, 0 - 30000, 20000 * 5, 20000 * 5));
			q.Area.Add(new RectangleArea(000 + (20 * 0), 0 + 300 + 300, 5000, 5000));
			q.Add(ImageType.BackgroundCountrysideColor);
			q.Add(ImageType.SkyGradientColor);
			q.Add(ImageType.PlayerFallingColor);
			q.Add(ImageType.Cloud0Color);
			q.Add(ImageType.ColorApple);

			HubContentCollection s = new HubContentCollection();
			s.ForceLoadedWhenEndingScreenShows = true;
			s.Area.Add(new RectangleArea(0 + 20000 * 2, 0 + 100, 20000 * 5, 20000 * 5));
			s.Add(ImageType.TheBridge);
			s.Add(ImageType.TheBridge2);
			s.Add(ImageType.EndBackground);

			HubContentCollection t = new HubContentCollection();
			t.UnloadWhenPlayerNotAsleep = true;
			t.Area.Add(new RectangleArea(20000 * 2, 0 + 100, 20000 * 5, 20000 * 5));
			t.Add(ImageType.PlayerWakingColor);
			t.Add(ImageType.PlayerSleepingColor);

			HubContentCollection v = new HubContentCollection(true);
			v.Area.Add(new RectangleArea(20000 * 2, 0 + 100, 20000 * 5, 20000 * 5));
			v.Add(ImageType.PlayerIdleColor);
			v.Add(ImageType.PlayerSlidingColor);
			v.Add(ImageType.PlayerTrudgingColor);
			v.Add(ImageType.PlayerWalkingColor);
			v.Add(ImageType.ColorWaiting);
			v.Add(ImageType.Bird);

			GroundContent345 = new HubContentCollection();
			GroundContent345.ForceLoadedWhenEndingScreenShows = true;
			// Arguments work out to -5120, -500, 6000 and 1450.
			GroundContent345.Area.Add(new RectangleArea(-1 * 256 * 20, 0 - 500, 300 * 20, 29 * 50));
			// Arguments work out to -19733 (-2000 - 5120 - 920 - 10000 - 1693), -500, 16827 (841 *
			// 20 + 7) and 1450; collection x reuses this exact rectangle.
			GroundContent345.Area.Add(new RectangleArea((-2000 + -1 * 256 * 20 - 460 - 460) - 10000 - 1693, 0 - 500, 841 * 20 + 7, 29 * 50));
			GroundContent345.Area.Add(new RectangleArea(0 + -1 * 256 * 20 + 010 * 512, 0 - 500, 500 * 20, 29 * 50));
			GroundContent345.Add(ImageType.HubPiece3);
			GroundContent345.Add(ImageType.HubPiece4);
			GroundContent345.Add(ImageType.Tree2Base);
			GroundContent345.Add(ImageType.Tree2Top);
			GroundContent345.Add(ImageType.HubPiece5);
			GroundContent345.Add(ImageType.Tree2LeafCover);

			HubContentCollection x = new HubContentCollection();
			x.ForceLoadedWhenEndingScreenShows = true;
			x.UnloadWhenPlayerNotAsleep = true;
			x.DontLoadWhenNotStartingAsleep = true;
			x.Area.Add(new RectangleArea((-2000 + -1 * 256 * 20 - 460 - 460) - 10000 - 1693, 0 - 500, 841 * 20 + 7, 29 * 50));
			x.Add(ImageType.PlayerSleeping);

			HubContentCollection y = new HubContentCollection();
			// Each rectangle here is shifted by Finale.GlobalOffset in both coordinates.
			y.Area.Add(new RectangleArea(0 + -1 * 256 * 20 + 009 * 510 - 140 + Finale.GlobalOffset.X, 0 + (10 * 150) + Finale.GlobalOffset.Y, 300 * 20, 500 * 20));
			y.Area.Add(new RectangleArea(-2000 + -1 * 256 * 20 - 460 - 460 - 7243 + Finale.GlobalOffset.X, 0 + (10 * 150) + Finale.GlobalOffset.Y, 841 * 20 + 7, 500 * 20));
			y.Area.Add(new RectangleArea((-1 * 256 * 20 - 500) + (300 * 20) + (10 * 407) + Finale.GlobalOffset.X, 0 + (10 * 150) + Finale.GlobalOffset.Y, 500 * 20, 500 * 20));
			y.Add(ImageType.HubPiece4Color);
			y.Add(ImageType.Tree2BaseColor);
			y.Add(ImageType.Tree2TopColor);
			y.Add(ImageType.Tree2LeafCoverColor);
			y.Add(ImageType.HubPiece3Color);
			y.Add(ImageType.HubPiece5Color);
			y.Add(ImageType.HubPiece2Color);

			HubContentCollection @as = new HubContentCollection();
			@as.ForceLoadedWhenEndingScreenShows = true;
			@as.Area.Add(new RectangleArea(-256 * 20 - 4880, 0 - 500, ((300 + 500) * 20) + (4 * 1000), 29 * 50));
			@as.Add(ImageType.HubPiece1);
			@as.Add(ImageType.HubPiece1B);
			@as.Add(ImageType.HubPiece2);

			HubContentCollection by = new HubContentCollection(true);
			by.Area.Add(new RectangleArea(-1 * 256 * 20 - 500 + 70 + Finale.GlobalOffset.X, 0 + (50 * 50) + Finale.GlobalOffset.Y, ((300 + 500) * 20) + (4 * 1000), 29 * 50));
			by.Add(ImageType.HubPiece1Color);
			by.Add(ImageType.HubPiece1BColor);

			HubContentCollection cc = new HubContentCollection();
			cc.ForceLoadedWhenEndingScreenShows = true;
			cc.Area.Add(new RectangleArea(0 - 10000, 0 - 10000, 30000, 30000));
			cc.Add(ImageType.HubPiece6);

			HubContentCollection cv = new HubContentCollection(true);
			cv.Area.Add(new RectangleArea(20000 * 2, 0 - 0, 20000 * 5, 20000 * 5));
			cv.Add(ImageType.HubPiece6Color);

			// List order decides the order of the synchronous loads in Initiallize and of queueing
			// in Update.
			AllContent = new List<HubContentCollection>();
			AllContent.Add(a);
			AllContent.Add(BasementContent);
			AllContent.Add(c);
			AllContent.Add(e);
			AllContent.Add(f);
			AllContent.Add(NonBridgeContent);
			AllContent.Add(GroundContent345);
			AllContent.Add(x);
			AllContent.Add(y);
			AllContent.Add(@as);
			AllContent.Add(by);
			AllContent.Add(cc);
			AllContent.Add(cv);
			AllContent.Add(i);
			AllContent.Add(p);
			AllContent.Add(q);
			AllContent.Add(s);
			AllContent.Add(t);
			AllContent.Add(v);
			// b is built early but added last, so it is checked and queued after every other
			// collection.
			AllContent.Add(b);
		}

		public static void Initiallize(Camera camera)
		{
			//Start the thump thump
			lastHubHeartbeat = long.MinValue;

			// Seeds the position that DoUnloadOrLoadCheck receives, before any collection exists.
			previousCameraLocation = camera.Position;

			ThumpThump();
			GameWorld.ResetLevelContent();

			// Old collections are unloaded before the list is replaced, since afterwards nothing
			// here refers to them.
			if (AllContent != null)
				for (int i = 0; i < AllContent.Count; i++)
					AllContent[i].Unload();

			ThumpThump();

			CreateHubContentBoundaries();

			ThumpThump();

			// If a StartScreen is among the screens, the synchronous preload below is skipped and
			// loading is left to Update and the thread.
			bool isTestAlive = false;

			foreach (GameScreen g in GameWorld.screens)
			{
				if (g is StartScreen)
				{
					isTestAlive = true;
					break;
				}
			}

			if (isTestAlive == false)
			{
				// Up to three passes. A pass stops at the first collection that needs loading but
				// whose Load(false) returns false, sleeps 123 ms and starts over; after three
				// failed passes the method goes on anyway.
				for (int r = 0; r < 3; r++)
				{
					bool fullyLoaded = true;

					for (int i = 0; i < AllContent.Count; i++)
					{
						// Load is only attempted when DoUnloadOrLoadCheck returns true, with false
						// passed for the won state.
						HubContentCollection th = AllContent[i];
						//For an init, lets not get too fancypants with padding
						if (th.DoUnloadOrLoadCheck(ref previousCameraLocation, false) && th.Load(false) == false)
						{
							Thread.Sleep(123);
							fullyLoaded = false;
							break;
						}
					}

					if (fullyLoaded == true)
						break;
				}

				// Refreshes the beat after the possibly slow preload so a running thread is not
				// timed out.
				ThumpThump();
			}
		}

		public static void PostLoadToLevelContent(LevelTitle levelTitle)
		{
			ThumpThump();

			//memory saving - free xna side memory
			GameWorld.ResetLevelContent();

			ThumpThump();

			// LoadWhite runs for the after-world-3 and after-world-4 configurations, and also for
			// any level once world 3 or world 4 is completed.
			if (levelTitle == LevelTitle.HubWorldConfigurationAfterWorld3 || LevelTimesManager.HasCompletedWorld(3) ||
				levelTitle == LevelTitle.HubWorldConfigurationAfterWorld4 || LevelTimesManager.HasCompletedWorld(4))
			{
				Loader.LoadWhite();
			}

			// The song is loaded for every level title, even the intro, where PlayMusic does not
			// start it.
			GameWorld.audioManager.LoadSong("Earth Prelude", "Music\\Earth Prelude");

			PlayMusic(levelTitle);

			ThumpThump();
		}

		public static void PlayMusic(LevelTitle levelTitle)
		{
			// The intro configuration starts no music and only refreshes the heartbeat.
			if (levelTitle != LevelTitle.HubWorldConfigurationIntro)
				GameWorld.audioManager.SongPlay("Earth Prelude", true);
			else
				ThumpThump();
		}

		public static bool HasLoadedBasement()
		{
			// Each HasLoaded query returns false until CreateHubContentBoundaries has created its
			// collection.
			if (BasementContent == null)
				return false;
			return BasementContent.HasLoaded;
		}

		public static bool HasLoadedTree()
		{
			if (GroundContent345 == null)
				return false;
			return GroundContent345.HasLoaded;
		}

		public static bool HasLoadedNonBridgeContent()
		{
			if (NonBridgeContent == null)
				return false;
			return NonBridgeContent.HasLoaded;
		}

		public static void Update()
		{
			// Nothing is queued, unloaded or beaten while the loading screen's thread runs, so a
			// long loading screen can let the hub thread time out; the next Update restarts it.
			if (LoadingScreen.IsLoadingScreenRunningThread)
				return;

			bool hasBeenwon = false;

			// hasBeenwon is true only when the player is on the bridge in a HubWorld level whose
			// bridge has ended; it is passed to every collection's check.
			if (GameWorld.player != null && GameWorld.player.level != null &&
				GameWorld.player.body != null && HubWorld.IsPlayerOnTheBridge())
			{
				HubWorld world = GameWorld.player.level as HubWorld;

				if (world != null && world.theBridge.hasEnded)
					hasBeenwon = true;
			}

			bool containsHub = ContainsHubWorld();

			if (IsThreadActive == false && containsHub == true)
			{
				// Beating before Start makes the new thread's loop condition hold on its first
				// check.
				ThumpThump();
				IsThreadActive = true;
				new Thread(LoadingThread) { IsBackground = true }.Start();
			}

			if (AllContent != null)
				for (int i = 0; i < AllContent.Count; i++)
				{
					HubContentCollection h = AllContent[i];

					if (containsHub == true)
					{
						// Collections whose check returns true are queued for the thread rather
						// than loaded here, so this frame is not blocked.
						if (h.DoUnloadOrLoadCheck(ref previousCameraLocation, hasBeenwon) == true)
						{
							//delegates can cause issues
							bool lockTaken = false;

							try
							{
								System.Threading.Monitor.Enter(toBeLoadedLock, ref lockTaken);

								toBeLoaded.Add(h);
							}
							finally
							{
								//only release if Enter was successful
								if (lockTaken)
									System.Threading.Monitor.Exit(toBeLoadedLock);
							}
						}
					}
					else
						h.Unload();
				}

			// With no hub present, every collection has already been unloaded above and the list
			// is dropped. The early return skips the beat, so the thread stops once the last beat
			// ages out.
			if (containsHub == false)
			{
				AllContent = null;
				return;
			}

			ThumpThump();
		}

		public static bool ContainsHubWorld()
		{
			for (int i = 0; i < GameWorld.screens.Count; i++)
			{
				GameScreen g = GameWorld.screens[i];
				// The first matching screen wins. A HubWorld also refreshes previousCameraLocation
				// from its camera as a side effect, so calling this changes later load checks.
				if (g is HubWorld)
				{
					previousCameraLocation = (g as HubWorld).camera.Position;
					return true;
				}
				else if (g is StartScreen)
					return true;
			}
			// A hub or start screen waiting to be added, or a hub under construction, also counts,
			// so content is not unloaded during the switch.
			if (GameWorld.screens.toAdd is StartScreen || GameWorld.screens.toAdd is HubWorld)
				return true;
			return HubWorld.IsHubBeingCreated;
		}

		public static void ThumpThump()
		{
			// Each call gives the loading thread another 100000000 clock units of life.
			lastHubHeartbeat = GameClock.DTNow;
		}

		public static void KillThumpThump()
		{
			// -200000000 + 100000000 gives -100000000, so the loop condition fails for any clock
			// value above that, ending the thread at its next check.
			lastHubHeartbeat = -200000000; //good enough
		}
	}
}
