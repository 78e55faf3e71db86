/*
 * Groups images that are loaded and released together through a private ContentManager built on
 * the shared content's services and root directory. DoUnloadOrLoadCheck uses flags, player state
 * and whether a position lies in Area to request a load (returning true after marking the group
 * pending), keep it, or unload it; Load then fills TextureStatic's arrays and clears the pending
 * state. Unload during a pending load only sets hasQueuedUnload, which Load polls between images
 * to abort. allowLoad and hasSlept persist across checks until Reset, so after a one-way condition
 * clears allowLoad the group is not requested again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using TheBridge.Rendering;
using TheBridge.GameElements;
using TheBridge.Levels.Enums;
using TheBridge.Mathematics.AreaRegions;
using TheBridge.Mathematics;
using TheBridge.LevelObjects.Mechanics;
using TheBridge.Clock;
using Microsoft.Xna.Framework.Media;
using TheBridge.LevelObjects.Mechanics.Enums;

namespace TheBridge.Levels.Hub
{
	internal class HubContentCollection
	{
		/// <summary>
		/// Static, so the threaded load of every collection waits on this one flag.
		/// </summary>
		public static bool GameDrawSpinner = true;
		/// <summary>
		/// When set, Area is tested against the player's body position instead of the camera
		/// position, provided the player and body exist.
		/// </summary>
		private readonly bool usePlayerPositionAsCameraPosition;

		private readonly ContentManager Content;
		private readonly List<ImageType> Names;
		public ContainingArea Area;

		public bool HasLoaded, OnlyLoadWhenMirrored, OnlyUnloadWhenEnableFakeTree, IsSpecialPlayerDrawnInverted, IsSpecialAfterWorld3, UnloadWhenPlayerNotAsleep, DontLoadWhenNotStartingAsleep, ForceLoadedWhenEndingScreenShows, IsSpecialHubUI;
		public bool isPending;
		/// <summary>
		/// allowLoad is cleared by one-way conditions and only restored by Reset; hasQueuedUnload
		/// records an unload asked for while a load was pending.
		/// </summary>
		bool allowLoad, hasSlept, hasQueuedUnload;

		public HubContentCollection()
			: this(false)
		{
		}

		public HubContentCollection(bool onlyLoadWhenMirrored)
			: this(onlyLoadWhenMirrored, false)
		{
		}

		public HubContentCollection(bool onlyLoadWhenMirrored, bool onlyUnloadWhenEnableFakeTree)
			: this(onlyLoadWhenMirrored, onlyUnloadWhenEnableFakeTree, false)
		{
		}

		public HubContentCollection(bool onlyLoadWhenMirrored, bool onlyUnloadWhenEnableFakeTree, bool usePlayerPositionAsCameraPosition)
		{
		    IsSpecialPlayerDrawnInverted = false;
		    IsSpecialAfterWorld3 = false;
		    IsSpecialHubUI = false;
		    this.usePlayerPositionAsCameraPosition = usePlayerPositionAsCameraPosition;

		    OnlyLoadWhenMirrored = onlyLoadWhenMirrored;
		    Area = new ContainingArea();
		    // One manager per collection, so its Unload releases just this group's assets.
		    Content = new ContentManager(GameWorld.SharedContent.ServiceProvider,
		                                 GameWorld.SharedContent.RootDirectory);
		    HasLoaded = false;
		    Names = new List<ImageType>();
		    isPending = false;
		    OnlyUnloadWhenEnableFakeTree = onlyUnloadWhenEnableFakeTree;
		    UnloadWhenPlayerNotAsleep = false;
		    DontLoadWhenNotStartingAsleep = false;
		    ForceLoadedWhenEndingScreenShows = false;
		    hasQueuedUnload = false;
		    Reset();
		}
		
		public void Reset()
		{
			allowLoad = true;
			hasSlept = false;
		}

		public void Add(ImageType image)
		{
			// Duplicates are ignored; list order is the load order.
			if (!Names.Contains(image))
				Names.Add(image);
		}

		public bool DoUnloadOrLoadCheck(ref Vector2 cameraPosition, bool specialCaseForEndingScreen)
		{
            // The ending-screen case overrides every other rule: forced groups are requested once,
            // all others unloaded, and the normal checks never run.
            if (specialCaseForEndingScreen)
            {
				if (ForceLoadedWhenEndingScreenShows)
                {
					if(!isPending && !HasLoaded)
					{
						isPending = true;
						return true;
					}
				}
                else
                {
					Unload();

                }
				return false;
			}

            if (IsSpecialHubUI)
            {

                // Once BumperAndThumbstickDisplay reports it is no longer needed, the group is
                // released and loading is blocked.
                if (BumperAndThumbstickDisplay.NoLongerNeedsToBeLoaded())
                {
                    Unload();
                    allowLoad = false;
                }
                else if (!isPending && !HasLoaded)
                {
                    isPending = true;
                    return true;
                }
                return false;
            }
			// Kept unloaded until world 3 is beaten for the current EnableDarkWorlds value.
			if (IsSpecialAfterWorld3 && !LevelManager.HasBeatenWorld(3, GameWorld.EnableDarkWorlds))
			{
			    Unload();
			    return false;
		    }

			// Once the player is seen outside the starting, drawing-in, sleeping and waking
			// states, loading is blocked until Reset; this line does not unload, later checks do.
			if (DontLoadWhenNotStartingAsleep && allowLoad && GameWorld.player != null && GameWorld.player.state != PlayerState.Starting && GameWorld.player.state != PlayerState.WaitingToBeDrawn && GameWorld.player.state != PlayerState.Sleeping && GameWorld.player.state != PlayerState.WakingUp)
				allowLoad = false;
			if (HasLoaded && UnloadWhenPlayerNotAsleep && GameWorld.player != null && GameWorld.player.state != PlayerState.Starting && GameWorld.player.state != PlayerState.WaitingToBeDrawn)
			{

				var check = usePlayerPositionAsCameraPosition && GameWorld.player != null && GameWorld.player.body != null ? GameWorld.player.body.Position : cameraPosition;
				if (Area.Contains(ref check))
				{
					// BeingDrawn sets hasSlept and, being neither Sleeping nor WakingUp, unloads
					// in this same call; after Sleeping or WakingUp the group stays until the
					// player enters another state besides Starting and WaitingToBeDrawn.
					if(GameWorld.player.state == PlayerState.Sleeping || GameWorld.player.state == PlayerState.WakingUp || GameWorld.player.state == PlayerState.BeingDrawn)
						hasSlept = true;
					if(hasSlept && GameWorld.player.state != PlayerState.Sleeping && GameWorld.player.state != PlayerState.WakingUp)
					{
						allowLoad = false;
						Unload();
						return false;
					}
				}
			}
			// Inverted-drawing groups are dropped once the player is past Starting,
			// WaitingToBeDrawn and BeingDrawn.
			if (HasLoaded && IsSpecialPlayerDrawnInverted && GameWorld.player != null && GameWorld.player.state != PlayerState.Starting && GameWorld.player.state != PlayerState.WaitingToBeDrawn && GameWorld.player.state != PlayerState.BeingDrawn)
			{
			    allowLoad = false;
			    Unload();
			    return false;
		    }
			// No new request while an unload is queued, so a queued group falls through to the
			// unload check below.
			if (allowLoad && !hasQueuedUnload)
			{
				if (!IsSpecialPlayerDrawnInverted || GameWorld.player != null && GameWorld.player.level != null && GameWorld.player.level.levelTitle == LevelTitle.HubWorldConfigurationAfterWorld4)
				{
				    var check = usePlayerPositionAsCameraPosition && GameWorld.player != null && GameWorld.player.body != null ? GameWorld.player.body.Position : cameraPosition;
				    if (Area.Contains(ref check))
				    {
				        if (!OnlyLoadWhenMirrored || GameWorld.EnableDarkWorlds)
				        {
				            // True only on entering pending, so a load is requested once; already
				            // loaded or pending returns false and keeps the content.
				            if (!HasLoaded && !isPending)
				            {
				                isPending = true;
					            return true;
					        }
					        return false;
					    }
				    }
				}
			}
			var hubworld = GameWorld.player != null && GameWorld.player.level != null ? (GameWorld.player.level as HubWorld) : null;
			// Without OnlyUnloadWhenEnableFakeTree this always unloads; with it, content is kept
			// unless the player or level is missing, the level is not a HubWorld, the fake tree is
			// enabled, or an inverted-drawing group's player is past drawing in. && binds before
			// ||, so that last clause is one group.
			if (!OnlyUnloadWhenEnableFakeTree || GameWorld.player == null || GameWorld.player.level == null || hubworld == null || hubworld.enableFakeTree || IsSpecialPlayerDrawnInverted && GameWorld.player != null && GameWorld.player.state != PlayerState.BeingDrawn && GameWorld.player.state != PlayerState.WaitingToBeDrawn)
				Unload();
			return false;
		}

		public bool Load(bool isThreaded)
		{
			if (!HasLoaded)
			{
				for (int imageNameIndex = 0; imageNameIndex < Names.Count; imageNameIndex++)
				{
					// Polled before each image, so a queued unload aborts the load, resets the
					// flags and returns true with HasLoaded false.
					if (hasQueuedUnload)
					{
						isPending = false;
						HasLoaded = false;
						hasQueuedUnload = false;
						return true;
					}
					bool hasLoaded = false;
					var name = Names[imageNameIndex];
				    int image;
				    int sheet;
				    try
				    {
				        image = (int) name;
				        if (TextureStatic.Sprites[image] != null)
				        {
				            // Sprite-sheet images load the sheet of their first sprite, so images
				            // sharing a sheet load it once.
				            sheet = (int) TextureStatic.Sprites[image][0].SpriteSheet;
				            // The IsDisposed check matters because ContentManager.Unload disposes
				            // its textures while TextureStatic still holds them; a disposed entry
				            // is loaded again.
				            if (TextureStatic.SpriteSheetImages[sheet] == null || TextureStatic.SpriteSheetImages[sheet].IsDisposed)
				            {
				                TextureStatic.SpriteSheetImages[sheet] = Content.Load<Texture2D>(TextureStatic.NonSharedInfo[sheet].FilePath);
				                hasLoaded = true;
				            }
				        }
				        else if (!String.IsNullOrEmpty(TextureStatic.GetImageLocation(name)))
				        {
				            if (TextureStatic.SingleImages[image] == null || TextureStatic.SingleImages[image].IsDisposed)
				            {
				                TextureStatic.SingleImages[image] = Content.Load<Texture2D>(TextureStatic.GetImageLocation(name));
				                TextureStatic.AddOrigin(name);
				                hasLoaded = true;
				            }
				        }
				    }
				    catch (Exception ex)
				    {
				        GameWorld.DebugException(ex);
				        // A failure returns false with isPending still set and HasLoaded clear, so
				        // DoUnloadOrLoadCheck does not request this group again while those flags
				        // stay so.
				        return false;
				    }

					if (isThreaded)
					{
						// The wait runs only after a texture was actually loaded, so images
						// already present do not wait.
						if (hasLoaded)
						{
							// Four handshake rounds, polling every 15 ms in the first three and
							// every 1 ms in the last; a queued unload breaks each wait and the
							// next image check aborts.
							for (var i = 0; i < 4; i++)
							{
								//GameDrawSpinner will get switched by the spinner's drawing method when the spinner is about to draw itself.
								//Why don't we just draw it ourselves? Because ultra-slow-o-mo lag builds up to when drawing loading assets.
								GameDrawSpinner = false;
								while (!GameDrawSpinner)
								{
									if (hasQueuedUnload)
										break;
									Thread.Sleep(i == 3 ? 1 : 15);
								}
							}
						}
					}
				}
				// Reached only once every listed image was processed with no abort or error.
				HasLoaded = true;
				isPending = false;
			}
			return true;
		}

		public void Unload()
		{
			//This was just queued to be unloaded, so just pull it back (It's still loaded).
			//Making isPending false will make DoUnloadOrLoadCheck consider reloading it, which
			//is fine because the level is back.
			if (hasQueuedUnload)
			{
				if (HasLoaded)
				{
					// Already loaded: the queue is cleared and the call falls through, unloading
					// now unless a load is pending again.
					hasQueuedUnload = false;
				}
				else
				{
					//Strange sequence of events forced the startingmenu to unload
					//the assets before they loaded, so we should just wait until we
					//can normally unload it without forcing the ContentManager to
					//unload while the ImageLoadingThread is running.
					return;
				}
			}
			if (isPending)
			{
				// While a load is pending, only queue the request; Load sees it before its next
				// image.
				hasQueuedUnload = true;
				return;
			}
			if (HasLoaded && Content != null)
			{
				//This might help the Reset button crash, so we wrap everything in a try.
				try
				{
					// Releases every asset this collection's manager loaded.
					Content.Unload();
					HasLoaded = false;
					isPending = false;
				}
				catch (Exception ex)
				{
					GameWorld.DebugException(ex);
				}
			}
		}
	}
}
