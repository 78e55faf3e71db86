/*
 * Builds the in-game pause menu and picks its entries from the screens currently on the screen
 * stack, the show-floor flag and whether a level cinematic is still playing. Initialize clears and
 * rebuilds the entry list, then restores the highlighted entry from a static index. Update keeps
 * that index current every frame, so the cursor position carries over when the menu is rebuilt or
 * opened again. Each entry ties a Select action to a delegate object that carries out the
 * navigation.
 */
using System;
namespace TheBridge.Menus
{
	internal class PauseMenu : TheBridge.Menus.Menu
	{
		/// <summary>
		/// Shared by every PauseMenu instance. It holds the last highlighted entry index and is
		/// reset to 0 when it no longer fits the rebuilt entry list.
		/// </summary>
		public static int LastIndex;
		/// <summary>
		/// The menu is anchored at (960, 540), and its entries are built at once, during
		/// construction.
		/// </summary>
		public PauseMenu(TheBridge.Menus.MenuAction[] actions) : base(new Microsoft.Xna.Framework.Vector2(960f, 540f), actions)
		{
			this.Initialize();
		}
		public void Initialize()
		{
			// Clearing first lets Initialize run again without adding duplicate entries.
			this.Clear();
			// Reset Puzzle is offered only when none of these is on the stack: a world hub, a hub,
			// a loading screen or a level whose cinematics are running.
			bool canResetPuzzle = !TheBridge.GameElements.GameWorld.screens.ContainsWorldHub() && !TheBridge.GameElements.GameWorld.screens.ContainsHub() && !TheBridge.GameElements.GameWorld.screens.ContainsLoadingScreen() && !TheBridge.GameElements.GameWorld.screens.ContainsLevelWithCinematicsRunning();
			bool inWorldHub = TheBridge.GameElements.GameWorld.screens.ContainsWorldHub();
			bool inLevel = TheBridge.GameElements.GameWorld.screens.ContainsLevel() && !inWorldHub;
			bool isForShowFloor;
			// Show-floor mode needs IsForShowFloor to be set. Even then, holding T and M together
			// on the keyboard, or LeftShoulder and X together on the controller's gamepad, turns
			// it off. For example, with the flag set and only LeftShoulder held, the mode stays
			// on.
			if (TheBridge.GameElements.GameWorld.IsForShowFloor)
			{
				if (!Microsoft.Xna.Framework.Input.Keyboard.GetState().IsKeyDown(Microsoft.Xna.Framework.Input.Keys.T) || !Microsoft.Xna.Framework.Input.Keyboard.GetState().IsKeyDown(Microsoft.Xna.Framework.Input.Keys.M))
				{
					if (Microsoft.Xna.Framework.Input.GamePad.GetState(TheBridge.GameElements.GameWorld.controller.playerIndex).IsButtonDown(Microsoft.Xna.Framework.Input.Buttons.LeftShoulder))
					{
						isForShowFloor = !Microsoft.Xna.Framework.Input.GamePad.GetState(TheBridge.GameElements.GameWorld.controller.playerIndex).IsButtonDown(Microsoft.Xna.Framework.Input.Buttons.X);
					}
					else
					{
						isForShowFloor = true;
					}
				}
				else
				{
					isForShowFloor = false;
				}
			}
			else
			{
				isForShowFloor = false;
			}
			bool showFloorMode = isForShowFloor;
			// inWorldHub is cleared when the ContainsWorldHub(false) check fails or when a loading
			// screen is present. The return entry then falls back to the hallway variant.
			if (inWorldHub && !TheBridge.GameElements.GameWorld.screens.ContainsWorldHub(false))
			{
				inWorldHub = false;
			}
			if (TheBridge.GameElements.GameWorld.screens.ContainsLoadingScreen())
			{
				inWorldHub = false;
			}
			this.Add(new TheBridge.Menus.MenuEntry(TheBridge.GameElements.StringManager.GetString(TheBridge.GameElements.Phrase.Resume), new TheBridge.Menus.MenuAction[]
			{
				new TheBridge.Menus.MenuAction(TheBridge.Input.Enums.ActionType.Select, new TheBridge.Menus.MenuDelegates.QuitTopDelegate())
			}, Microsoft.Xna.Framework.Vector2.Zero));
			if (canResetPuzzle)
			{
				this.Add(new TheBridge.Menus.MenuEntry(TheBridge.GameElements.StringManager.GetString(TheBridge.GameElements.Phrase.ResetPuzzle), new TheBridge.Menus.MenuAction[]
				{
					new TheBridge.Menus.MenuAction(TheBridge.Input.Enums.ActionType.Select, new TheBridge.Menus.MenuDelegates.LaunchVerifyRestartScreenDelegate())
				}, Microsoft.Xna.Framework.Vector2.Zero));
			}
			// In show-floor mode, Achievements and Options are replaced by a single Controls
			// entry.
			if (!showFloorMode)
			{
				this.Add(new TheBridge.Menus.MenuEntry(TheBridge.GameElements.StringManager.GetString(TheBridge.GameElements.Phrase.Achievements), new TheBridge.Menus.MenuAction[]
				{
					new TheBridge.Menus.MenuAction(TheBridge.Input.Enums.ActionType.Select, new TheBridge.Menus.MenuDelegates.OptionsToAwardsDelegate())
				}, Microsoft.Xna.Framework.Vector2.Zero));
				this.Add(new TheBridge.Menus.MenuEntry(TheBridge.GameElements.StringManager.GetString(TheBridge.GameElements.Phrase.Options), new TheBridge.Menus.MenuAction[]
				{
					new TheBridge.Menus.MenuAction(TheBridge.Input.Enums.ActionType.Select, new TheBridge.Menus.MenuDelegates.PauseToOptionsMenuDelegate())
				}, Microsoft.Xna.Framework.Vector2.Zero));
			}
			else
			{
				this.Add(new TheBridge.Menus.MenuEntry(TheBridge.GameElements.StringManager.GetString(TheBridge.GameElements.Phrase.Controls), new TheBridge.Menus.MenuAction[]
				{
					new TheBridge.Menus.MenuAction(TheBridge.Input.Enums.ActionType.Select, new TheBridge.Menus.MenuDelegates.ControllerInfoLaunchDelegate())
				}, Microsoft.Xna.Framework.Vector2.Zero));
			}
			this.Add(new TheBridge.Menus.MenuEntry(TheBridge.GameElements.StringManager.GetString(TheBridge.GameElements.Phrase.Credits), new TheBridge.Menus.MenuAction[]
			{
				new TheBridge.Menus.MenuAction(TheBridge.Input.Enums.ActionType.Select, new TheBridge.Menus.MenuDelegates.OptionsToCreditsDelegate())
			}, Microsoft.Xna.Framework.Vector2.Zero));
			// In the world hub this entry reads Return to House and goes to the title screen.
			// Otherwise it reads Return to Hallway.
			if (inLevel || inWorldHub)
			{
				bool skipVerify = TheBridge.GameElements.GameWorld.screens.ContainsLoadingScreen();
				// Every link in the chain is null-checked, and a null anywhere counts as no
				// cinematic. The confirmation screen is skipped only while loading or while a
				// cinematic is unfinished.
				if (!skipVerify && TheBridge.GameElements.GameWorld.player != null && TheBridge.GameElements.GameWorld.player.level != null && TheBridge.GameElements.GameWorld.player.level.camera != null && TheBridge.GameElements.GameWorld.player.level.camera.cinematics != null && !TheBridge.GameElements.GameWorld.player.level.camera.cinematics.IsDone())
				{
					skipVerify = true;
				}
				this.Add(new TheBridge.Menus.MenuEntry(inWorldHub ? TheBridge.GameElements.StringManager.GetString(TheBridge.GameElements.Phrase.ReturnToHouse) : TheBridge.GameElements.StringManager.GetString(TheBridge.GameElements.Phrase.ReturnToHallway), new TheBridge.Menus.MenuAction[]
				{
					inWorldHub ? new TheBridge.Menus.MenuAction(TheBridge.Input.Enums.ActionType.Select, new TheBridge.Menus.MenuDelegates.GoToTitleDelegate()) : (skipVerify ? new TheBridge.Menus.MenuAction(TheBridge.Input.Enums.ActionType.Select, new TheBridge.Menus.MenuDelegates.GoToHallwayDelegate()) : new TheBridge.Menus.MenuAction(TheBridge.Input.Enums.ActionType.Select, new TheBridge.Menus.MenuDelegates.LaunchVerifyReturnToHallwayScreenDelegate()))
				}, Microsoft.Xna.Framework.Vector2.Zero));
			}
			// Save and Exit is also hidden in show-floor mode.
			if (!showFloorMode)
			{
				TheBridge.GameElements.Phrase phrase = TheBridge.GameElements.Phrase.SaveAndExit;
				this.Add(new TheBridge.Menus.MenuEntry(TheBridge.GameElements.StringManager.GetString(phrase), new TheBridge.Menus.MenuAction[]
				{
					new TheBridge.Menus.MenuAction(TheBridge.Input.Enums.ActionType.Select, new TheBridge.Menus.MenuDelegates.LaunchVerifyExitScreenDelegate())
				}, Microsoft.Xna.Framework.Vector2.Zero));
			}
			// The entry count changes with context, so a stored index can fall out of range. For
			// example, with LastIndex 6 and only 5 entries, LastIndex is reset to 0 and
			// CurrentSelected keeps its default.
			if (TheBridge.Menus.PauseMenu.LastIndex >= 0 && TheBridge.Menus.PauseMenu.LastIndex < this.Count)
			{
				this.CurrentSelected = TheBridge.Menus.PauseMenu.LastIndex;
			}
			else
			{
				TheBridge.Menus.PauseMenu.LastIndex = 0;
			}
			// Linking runs only after the entry list is final.
			this.CreateLinking(true);
		}
		public override void Update()
		{
			base.Update();
			// The index is read after base.Update, so it includes any cursor move made this frame.
			TheBridge.Menus.PauseMenu.LastIndex = this.CurrentSelected;
		}
	}
}
