/*
 * Picks the portrait image for a level's loading screen and draws its centred caption text.
 * GetLoadingScreenImage and Draw are independent; Draw rebuilds the caption and its centring
 * origin only when the level or the current language index changes, and keeps them in static
 * fields between calls. The caption then fades with the transparency passed in on each call.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TheBridge.Rendering;
using TheBridge.Levels.Enums;
using TheBridge.GameElements;

namespace TheBridge.Screens
{
	static class LoadingScreenDrawer
	{
		private static readonly Vector2 TextDrawSpot = Drawer.Center + new Vector2(0, -60);
		private static readonly Vector2 TextScale = Vector2.One * 0.35f;
		/// <summary>
		/// Cache key for Draw: the caption is rebuilt whenever the level or language index differs
		/// from these two values.
		/// </summary>
		private static LevelTitle previousLevel = LevelTitle.Null;
		private static int previousLanguageIndex = -1;
		private static string stringToUse;
		private static Vector2 originToUse;
		/// <summary>
		/// False for levels that get no caption, so Draw can skip drawing without re-checking the
		/// level each frame.
		/// </summary>
		private static bool shouldWriteString;

		/// <summary>
		/// Each of the 24 world levels has its own portrait, numbered (world - 1) * 6 + (level -
		/// 1). For example, World2Level3 gives 1 * 6 + 2 = 8, or its "b" variant when dark worlds
		/// are on. Every other title, hubs included, gets Blank.
		/// </summary>
		public static ImageType GetLoadingScreenImage(LevelTitle levelTitle)
		{
			switch (levelTitle)
			{
				case LevelTitle.World1Level1: return !GameWorld.EnableDarkWorlds ? ImageType.LoadingPortrait0 : ImageType.LoadingPortrait0b;
				case LevelTitle.World1Level2: return !GameWorld.EnableDarkWorlds ? ImageType.LoadingPortrait1 : ImageType.LoadingPortrait1b;
				case LevelTitle.World1Level3: return !GameWorld.EnableDarkWorlds ? ImageType.LoadingPortrait2 : ImageType.LoadingPortrait2b;
				case LevelTitle.World1Level4: return !GameWorld.EnableDarkWorlds ? ImageType.LoadingPortrait3 : ImageType.LoadingPortrait3b;
				case LevelTitle.World1Level5: return !GameWorld.EnableDarkWorlds ? ImageType.LoadingPortrait4 : ImageType.LoadingPortrait4b;
				case LevelTitle.World1Level6: return !GameWorld.EnableDarkWorlds ? ImageType.LoadingPortrait5 : ImageType.LoadingPortrait5b;

				case LevelTitle.World2Level1: return !GameWorld.EnableDarkWorlds ? ImageType.LoadingPortrait6 : ImageType.LoadingPortrait6b;
				case LevelTitle.World2Level2: return !GameWorld.EnableDarkWorlds ? ImageType.LoadingPortrait7 : ImageType.LoadingPortrait7b;
				case LevelTitle.World2Level3: return !GameWorld.EnableDarkWorlds ? ImageType.LoadingPortrait8 : ImageType.LoadingPortrait8b;
				case LevelTitle.World2Level4: return !GameWorld.EnableDarkWorlds ? ImageType.LoadingPortrait9 : ImageType.LoadingPortrait9b;
				case LevelTitle.World2Level5: return !GameWorld.EnableDarkWorlds ? ImageType.LoadingPortrait10 : ImageType.LoadingPortrait10b;
				case LevelTitle.World2Level6: return !GameWorld.EnableDarkWorlds ? ImageType.LoadingPortrait11 : ImageType.LoadingPortrait11b;

				case LevelTitle.World3Level1: return !GameWorld.EnableDarkWorlds ? ImageType.LoadingPortrait12 : ImageType.LoadingPortrait12b;
				case LevelTitle.World3Level2: return !GameWorld.EnableDarkWorlds ? ImageType.LoadingPortrait13 : ImageType.LoadingPortrait13b;
				case LevelTitle.World3Level3: return !GameWorld.EnableDarkWorlds ? ImageType.LoadingPortrait14 : ImageType.LoadingPortrait14b;
				case LevelTitle.World3Level4: return !GameWorld.EnableDarkWorlds ? ImageType.LoadingPortrait15 : ImageType.LoadingPortrait15b;
				case LevelTitle.World3Level5: return !GameWorld.EnableDarkWorlds ? ImageType.LoadingPortrait16 : ImageType.LoadingPortrait16b;
				case LevelTitle.World3Level6: return !GameWorld.EnableDarkWorlds ? ImageType.LoadingPortrait17 : ImageType.LoadingPortrait17b;

				case LevelTitle.World4Level1: return !GameWorld.EnableDarkWorlds ? ImageType.LoadingPortrait18 : ImageType.LoadingPortrait18b;
				case LevelTitle.World4Level2: return !GameWorld.EnableDarkWorlds ? ImageType.LoadingPortrait19 : ImageType.LoadingPortrait19b;
				case LevelTitle.World4Level3: return !GameWorld.EnableDarkWorlds ? ImageType.LoadingPortrait20 : ImageType.LoadingPortrait20b;
				case LevelTitle.World4Level4: return !GameWorld.EnableDarkWorlds ? ImageType.LoadingPortrait21 : ImageType.LoadingPortrait21b;
				case LevelTitle.World4Level5: return !GameWorld.EnableDarkWorlds ? ImageType.LoadingPortrait22 : ImageType.LoadingPortrait22b;
				case LevelTitle.World4Level6: return !GameWorld.EnableDarkWorlds ? ImageType.LoadingPortrait23 : ImageType.LoadingPortrait23b;

				default: return ImageType.Blank;
			}
		}

		/// <summary>
		/// The completed phrase is added after the title, or before it when the language index is
		/// 16, with one space between them.
		/// </summary>
		internal static string AppendCompleted(string original)
		{
			if (StringManager.CurrentLanguageIndex == 16)
				return StringManager.GetString(Phrase.Completed) + " " + original;
			return original + " " + StringManager.GetString(Phrase.Completed);
		}

		public static void Draw(LevelTitle level, float transparency)
		{
			// The caption and origin are rebuilt here only, not every frame. This means a change
			// to EnableDarkWorlds alone, with the same level and language, keeps the old chapter
			// wording.
			if (level != LoadingScreenDrawer.previousLevel || StringManager.CurrentLanguageIndex != previousLanguageIndex)
			{
				LoadingScreenDrawer.previousLevel = level;
				previousLanguageIndex = StringManager.CurrentLanguageIndex;
				shouldWriteString = true;
				// Each chapter hub gets the chapter phrase (the mirrored one in dark worlds) plus
				// a Roman numeral, and its Done variant adds the completed phrase. For example,
				// World3HubDone becomes the chapter phrase, then " III", then " " and the
				// completed phrase.
				if (level == LevelTitle.World1Hub || level == LevelTitle.World1HubDone)
				{
					stringToUse = (GameWorld.EnableDarkWorlds ? StringManager.GetString(Phrase.MirroredChapter) : StringManager.GetString(Phrase.Chapter)) + " I";
					if (level == LevelTitle.World1HubDone)
						stringToUse = AppendCompleted(stringToUse);
				}
				else if (level == LevelTitle.World2Hub || level == LevelTitle.World2HubDone)
				{
					stringToUse = (GameWorld.EnableDarkWorlds ? StringManager.GetString(Phrase.MirroredChapter) : StringManager.GetString(Phrase.Chapter)) + " II";
					if (level == LevelTitle.World2HubDone)
						stringToUse = AppendCompleted(stringToUse);
				}
				else if (level == LevelTitle.World3Hub || level == LevelTitle.World3HubDone)
				{
					stringToUse = (GameWorld.EnableDarkWorlds ? StringManager.GetString(Phrase.MirroredChapter) : StringManager.GetString(Phrase.Chapter)) + " III";
					if (level == LevelTitle.World3HubDone)
						stringToUse = AppendCompleted(stringToUse);
				}
				else if (level == LevelTitle.World4Hub || level == LevelTitle.World4HubDone)
				{
					stringToUse = (GameWorld.EnableDarkWorlds ? StringManager.GetString(Phrase.MirroredChapter) : StringManager.GetString(Phrase.Chapter)) + " IV";
					if (level == LevelTitle.World4HubDone)
						stringToUse = AppendCompleted(stringToUse);
				}
				else if (level == LevelTitle.TrialOverHallway)
				{
					stringToUse = StringManager.GetString(Phrase.TrialCompleted);
				}
				else if (LevelTitleHelper.IsHubWorld(level))
				{
					stringToUse = StringManager.GetString(Phrase.MyHome);
				}
				else
				{
					// No caption for any other level; the cached flag stops the later draw.
					shouldWriteString = false;
				}

				// Half the measured size is used as the origin, so the text is centred on its draw
				// point whatever its length.
				if (shouldWriteString)
					originToUse = (Vector2)(Drawer.font.MeasureString(stringToUse) / 2);
			}

			// Drawn 60 pixels above the screen centre at 0.35 scale, with alpha scaled by the
			// transparency passed in.
			if (shouldWriteString)
				Drawer.DrawStringBold(stringToUse, Drawer.Center + new Vector2(0, -60), Color.White * transparency, 0f, originToUse, Vector2.One * 0.35f, SpriteEffects.None, 0.99998f);
		}
	}
}
