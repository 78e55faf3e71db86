/*
 * Shows the options menu opened from pause. While the screen is not fading, updates go to the
 * menu; once BeginFadeOut starts, only the item transparencies animate. The screen marks itself
 * disposed when the first item reaches zero.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TheBridge.Audio;
using TheBridge.Clock;
using TheBridge.GameElements;
using TheBridge.Levels.Enums;
using TheBridge.Mathematics;
using TheBridge.Menus;
using MenuDelegates = TheBridge.Menus.MenuDelegates;
using TheBridge.Rendering;
using TheBridge.Storage;
using TheBridge.Input.Enums;

namespace TheBridge.Screens
{
	class PauseOptionsScreen : GameScreen
	{
		readonly PauseOptionsMenu menu;

		public PauseOptionsScreen()
			: base(true)
		{
			menu = new PauseOptionsMenu(
				new MenuAction[] {
				new MenuAction(ActionType.GoBack, new MenuDelegates.OptionsToPauseMenuDelegate()),
				new MenuAction(ActionType.Pause, new MenuDelegates.QuitTopDelegate()) },
				new MenuDelegates.OptionsToPauseMenuDelegate());

			GameWorld.controller.StopRummbling();

			GC.Collect();
		}

		public override void Update()
		{
			base.Update();
			if (!FadingOut)
				menu.Update();
			else
				for (int i = 0; i < menu.Count; i++)
					menu[i].transparency.Update();

			// Only item 0 is checked, since every item starts the same fade in BeginFadeOut.
			if (FadingOut && menu[0].transparency.Value == 0)
			{
				Disposed = true;
			}
		}

		public override void BeginFadeOut()
		{
			GameClock.DTNow = DateTime.UtcNow.Ticks;

			FadingOut = true;
			// Settings are written to storage as soon as the fade-out begins.
			SettingsManager.WriteFile();

			for (int i = 0; i < menu.Count; i++)
			{
				menu[i].transparency.GoTo(0, PauseScreen.FadeOutTimeInSeconds, true, TransitionType.Cubic);
			}
		}

		public override void Draw()
		{
			menu.Draw();
		}
	}
}
