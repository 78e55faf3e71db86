/*
 * The world 4 hub hallway. chapterOverHallway picks the finished title and leaves out the
 * per-level goals. GetSpawnIndex maps the level the player just left to a spawn slot.
 * CreateParticles writes four ending text lines, choosing the alternate phrases and hub image when
 * EnableDarkWorlds is set.
 */
using Microsoft.Xna.Framework;
using TheBridge.Audio.Enums;
using TheBridge.GameElements;
using TheBridge.Levels.Enums;
using TheBridge.Rendering;
using TheBridge.Screens;

namespace TheBridge.Levels
{
    class World4Hub : Hallway
    {
        /// <summary>
        /// The hub image passed here depends on EnableDarkWorlds at construction time, so changing
        /// that flag later does not affect an existing instance.
        /// </summary>
        public World4Hub(bool chapterOverHallway)
            : base(chapterOverHallway ? LevelTitle.World4HubDone : LevelTitle.World4Hub, ImageType.World3Hallway, ImageType.World3Hallway2, ImageType.Portrait3, ImageType.Portrait3NM, true, chapterOverHallway, GameWorld.EnableDarkWorlds ? ImageType.DarkWorld4Hub : ImageType.World4Hub)
        {
        }

        protected override int GetSpawnIndex(LevelTitle levelTitle)
        {
            // Returning from a world 4 level gives its number as the spawn, for example
            // World4Level3 gives 3; any other title falls through to 0.
            switch (levelTitle)
            {
                case LevelTitle.World4Level1: return 1;
                case LevelTitle.World4Level2: return 2;
                case LevelTitle.World4Level3: return 3;
                case LevelTitle.World4Level4: return 4;
                case LevelTitle.World4Level5: return 5;
                case LevelTitle.World4Level6: return 6;
            }
            return 0;
        }

        protected override void CreateParticles()
        {
            base.CreateParticles();

            if (!GameWorld.EnableDarkWorlds)
            {
                // The four lines form one quotation: the opening mark goes on the first line and
                // the closing mark on the last. They are centred horizontally and spaced 45 units
                // apart, from -45 to 90.
                particles.AddText("\"" + StringManager.GetString(Phrase.W4EndingLine1), new Vector2(CenterX, -45), EndingTextScale, true, true, 1, false, EndingTextMaxWidth);
                particles.AddText(StringManager.GetString(Phrase.W4EndingLine2), new Vector2(CenterX, 0), EndingTextScale, true, true, 1, false, EndingTextMaxWidth);
                particles.AddText(StringManager.GetString(Phrase.W4EndingLine3), new Vector2(CenterX, 45), EndingTextScale, true, true, 1, false, EndingTextMaxWidth);
                particles.AddText(StringManager.GetString(Phrase.W4EndingLine4) + "\"", new Vector2(CenterX, 90), EndingTextScale, true, true, 1, false, EndingTextMaxWidth);
            }
            else
            {
                particles.AddText("\"" + StringManager.GetString(Phrase.MW4EndingLine1), new Vector2(CenterX, -45), EndingTextScale, true, true, 1, false, EndingTextMaxWidth);
                particles.AddText(StringManager.GetString(Phrase.MW4EndingLine2), new Vector2(CenterX, 0), EndingTextScale, true, true, 1, false, EndingTextMaxWidth);
                particles.AddText(StringManager.GetString(Phrase.MW4EndingLine3), new Vector2(CenterX, 45), EndingTextScale, true, true, 1, false, EndingTextMaxWidth);
                particles.AddText(StringManager.GetString(Phrase.MW4EndingLine4) + "\"", new Vector2(CenterX, 90), EndingTextScale, true, true, 1, false, EndingTextMaxWidth);
            }

            particles.AdjustParticles(2);
        }

        public override void AddGoal()
        {
            // The hub configuration goal is always added; the six level goals are added only while
            // the chapter is not over.
            AddGoal(LevelTitle.HubWorldConfigurationAfterWorld4);

            if (!chapterOverHallway)
            {
                AddGoal(LevelTitle.World4Level1);
                AddGoal(LevelTitle.World4Level2);
                AddGoal(LevelTitle.World4Level3);
                AddGoal(LevelTitle.World4Level4);
                AddGoal(LevelTitle.World4Level5);
                AddGoal(LevelTitle.World4Level6);
            }

            // The base goals are added after the hub's own goals.
            base.AddGoal();
        }
    }
}
