using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
#if WINDOWS
#endif
using System.Text;
using TheBridge.Audio;
using TheBridge.Clock;
using TheBridge.GameElements;
using TheBridge.Input.Enums;
using TheBridge.LevelObjects.Mechanics.Enums;
using TheBridge.Levels.Enums;
using TheBridge.Mathematics;
using TheBridge.Mathematics.AreaRegions;
using TheBridge.Menus;
using TheBridge.Rendering;
using TheBridge.Storage;
using TheBridge.Input;
using TheBridge.Audio.Enums;
namespace TheBridge.Screens
{
	class TextOverlayData
	{
		public List<Phrase> Text;
		public List<Vector2> Position;
		public bool HasBeenUsed;
		public long Duration;
		public ContainingArea Trigger;
		public bool MoveWithCamera;
		public bool InvertedOnly;
		public bool MirroredOnly;
		public bool DontUseIfHasWonGame;

		public TextOverlayData(Phrase[] text, Vector2[] position, long duration, ContainingArea trigger, bool moveWithCamera, bool invertedOnly, bool mirroredOnly, bool dontUseIfHasWonGame)
		{
			Text = text.ToList();
			Position = position.ToList();
			HasBeenUsed = false;
			Duration = duration;
			Trigger = trigger;
			MoveWithCamera = moveWithCamera;
			InvertedOnly = invertedOnly;
			MirroredOnly = mirroredOnly;
			DontUseIfHasWonGame = dontUseIfHasWonGame;
		}
	}

	static class TextOverlayManager
	{
		private static List<TextOverlayData>[] AllTextOverlays;
		private static LevelTitle currentLevelTitle;

		public static void Initiallize()
		{
			currentLevelTitle = LevelTitle.Null;

			AllTextOverlays = new List<TextOverlayData>[40];

			Add(LevelTitle.HubWorldConfigurationIntro, Phrase.OnlyEverything, new Vector2(1350, 250), 55000000L, new Vector2(-3000, 280), true);
			Add(LevelTitle.HubWorldConfigurationIntro, Phrase.MyFortitude, new Vector2(990, 250), 45000000L, new Vector2(-1278, 480), true);
			Add(LevelTitle.HubWorldConfigurationIntro, Phrase.MyIntegrity, new Vector2(800, 200), 45000000L, new Vector2(-531, 556), true);
			Add(LevelTitle.HubWorldConfigurationIntro, Phrase.AndMyHome, new Vector2(1500, 860), 35000000L, new Vector2(670, 280), true);

			Add(LevelTitle.HubWorldConfigurationAfterWorld1, new Phrase[] { Phrase.AfterW1Line1, Phrase.AfterW1Line2 }, new Vector2[] { new Vector2(960, 310), new Vector2(960, 400) }, 70000000L, new Vector2(670, 280), false, false);
			Add(LevelTitle.HubWorldConfigurationAfterWorld2, new Phrase[] { Phrase.AfterW2Line1, Phrase.AfterW2Line2 }, new Vector2[] { new Vector2(960, 310), new Vector2(960, 400) }, 70000000L, new Vector2(670, 280), false, false);
			Add(LevelTitle.HubWorldConfigurationAfterWorld3, new Phrase[] { Phrase.AfterW3Line1, Phrase.AfterW3Line2 }, new Vector2[] { new Vector2(960, 310), new Vector2(960, 400) }, 70000000L, new Vector2(670, 280), false, false);
		}

		private static void Add(LevelTitle levelTitle, Phrase[] text, Vector2[] position, long duration, Vector2 trigger, bool dontUseIfHasWonGame)
		{
			if (AllTextOverlays[(int)levelTitle] == null)
				AllTextOverlays[(int)levelTitle] = new List<TextOverlayData>();
			ContainingArea newTriggerArea = new ContainingArea();
			newTriggerArea.Add(new CircleArea(trigger, 500f));

			AllTextOverlays[(int)levelTitle].Add(new TextOverlayData(text, position, duration, newTriggerArea, true, false, false, dontUseIfHasWonGame));
		}

		private static void Add(LevelTitle levelTitle, Phrase[] text, Vector2[] position, long duration, Vector2 trigger, bool moveWithCamera, bool dontUseIfHasWonGame)
		{
			if (AllTextOverlays[(int)levelTitle] == null)
				AllTextOverlays[(int)levelTitle] = new List<TextOverlayData>();
			ContainingArea newTriggerArea = new ContainingArea();
			newTriggerArea.Add(new CircleArea(trigger, 500f));

			AllTextOverlays[(int)levelTitle].Add(new TextOverlayData(text, position, duration, newTriggerArea, moveWithCamera, false, false, dontUseIfHasWonGame));
		}

		private static void Add(LevelTitle levelTitle, Phrase text, Vector2 position, long duration, Vector2 trigger, bool dontUseIfHasWonGame)
		{
			if (AllTextOverlays[(int)levelTitle] == null)
				AllTextOverlays[(int)levelTitle] = new List<TextOverlayData>();
			ContainingArea newTriggerArea = new ContainingArea();
			newTriggerArea.Add(new CircleArea(trigger, 500f));

			AllTextOverlays[(int)levelTitle].Add(new TextOverlayData(new Phrase[] { text }, new Vector2[] { position }, duration, newTriggerArea, true, false, false, dontUseIfHasWonGame));
		}

		public static void SetCurrentLevel(LevelTitle levelTitle)
		{
			currentLevelTitle = levelTitle;
		}

		public static void Reset()
		{
			for (int i = 0; i < AllTextOverlays.Length; i++)
			{
				if (AllTextOverlays[i] != null)
				{
					for (int j = 0; j < AllTextOverlays[i].Count; j++)
					{
						AllTextOverlays[i][j].HasBeenUsed = false;
					}
				}
			}
			currentLevelTitle = LevelTitle.Null;
		}

		public static void Update()
		{
			if (AllTextOverlays[(int)currentLevelTitle] != null)
			{
				if (GameWorld.player == null ||
					GameWorld.player.body == null ||
					GameWorld.player.state == PlayerState.Sleeping ||
					GameWorld.player.state == PlayerState.WakingUp ||
					GameWorld.player.state == PlayerState.BeingDrawn ||
					GameWorld.player.state == PlayerState.WaitingToBeDrawn ||
					GameClock.Now < 20000000L ||
					GameWorld.EnableDarkWorlds)
				{
					return;
				}
				if (GameWorld.screens.ContainsLoadingScreen())
					return;
				if (currentLevelTitle == LevelTitle.HubWorldConfigurationIntro && LevelTimesManager.HasCompletedWorld(1))
					return;
				if (currentLevelTitle == LevelTitle.HubWorldConfigurationAfterWorld1 && !LevelTimesManager.HasCompletedWorld(1))
					return;
				if (currentLevelTitle == LevelTitle.HubWorldConfigurationAfterWorld2 && !LevelTimesManager.HasCompletedWorld(2))
					return;
				if (currentLevelTitle == LevelTitle.HubWorldConfigurationAfterWorld3 && !LevelTimesManager.HasCompletedWorld(3))
					return;
				for (int i = 0; i < AllTextOverlays[(int)currentLevelTitle].Count; ++i)
				{
					TextOverlayData overlay = AllTextOverlays[(int)currentLevelTitle][i];

					if (overlay.InvertedOnly && !GameWorld.player.body.Inverted)
						continue;
					if (overlay.MirroredOnly && !GameWorld.EnableDarkWorlds)
						continue;
					if (overlay.DontUseIfHasWonGame && GameWorld.HasWonGame)
						continue;
					if (!overlay.HasBeenUsed && overlay.Trigger.Contains(GameWorld.player.body.Position) && GameWorld.player.state != PlayerState.Falling)
					{
						overlay.HasBeenUsed = true;
						List<Vector2> positions = overlay.Position;
						if (!overlay.MoveWithCamera && positions.Count == 2 && overlay.Text.Count == 2)
						{
							positions[0] = new Vector2(1.152f * Drawer.fontBold.MeasureString(StringManager.GetString(overlay.Text[0])).X / 2 + 130, positions[0].Y);
							positions[1] = new Vector2(1790 - 1.152f * Drawer.fontBold.MeasureString(StringManager.GetString(overlay.Text[1])).X / 2, positions[1].Y);
						}
						GameWorld.screens.Play(new TextOverlayScreen(TextOverlayScreen.ConvertPhraseListToStringList(overlay.Text), positions, overlay.Duration, overlay.MoveWithCamera));
					}
				}
			}
		}
	}
}
