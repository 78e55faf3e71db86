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
#if WINDOWS_PHONE
#endif
namespace TheBridge.Screens
{
	class PauseScreen : GameScreen
	{
		public readonly PauseMenu menu;
		public const float FadeOutTimeInSeconds = 0.7f;

		public PauseScreen()
			: base(true)
		{
			menu = new PauseMenu(new MenuAction[] {
				new MenuAction(ActionType.GoBack, new MenuDelegates.QuitTopDelegate()),
			new MenuAction(ActionType.Pause, new MenuDelegates.QuitTopDelegate()) });

			TimeBacktracker.ForceEnd();
			GameWorld.RequiresGamertag = true;
			GameWorld.RequiresStorageDevice = true;

			GameClock.Pause();

			GameWorld.controller.StopRummbling();

			GC.Collect();
		}

		public override void BeginFadeOut()
		{
			GameClock.DTNow = DateTime.UtcNow.Ticks;
			PauseOptionsMenu.LastIndex = 0;
			FadingOut = true;

			for (int i = 0; i < menu.Count; i++)
			{
				menu[i].transparency.GoTo(0, FadeOutTimeInSeconds, true, TransitionType.Cubic);
			}
		}

		public override void Update()
		{
			base.Update();
			GameClock.Pause();
			if (!FadingOut && GaussianSmoothing.GetDarkness() == 255)
				menu.Update();
			else
				for (int i = 0; i < menu.Count; i++)
					menu[i].transparency.Update();

			if (FadingOut && menu[0].transparency.Value == 0)
			{
				Disposed = true;
			}
		}

		public override void Draw()
		{
			menu.Draw();
		}
	}
}
