/*
 * Sets up the first world's hub hallway, choosing between the open hallway and its chapter-over
 * variant and picking the wall image by the dark-world setting. GetSpawnIndex maps the level the
 * player is returning from to a spawn index, so they reappear at that level's entrance.
 * CreateParticles adds a four-line quoted ending text, with the dark-world setting choosing which
 * phrase set is shown. AddGoal always adds the goal for the post-world-one hub configuration, and
 * adds the six level goals only while the chapter is not over.
 */
using Microsoft.Xna.Framework;
using TheBridge.GameElements;
using TheBridge.Levels.Enums;
using TheBridge.Rendering;
using TheBridge.LevelObjects.PhysicalObjects;

namespace TheBridge.Levels
{
    class World1Hub : Hallway
    {
        /// <summary>
        /// The chapterOverHallway flag picks the done title and is also passed on to the base
        /// hallway.
        /// </summary>
        public World1Hub(bool chapterOverHallway) : 
            base(
            chapterOverHallway ? TheBridge.Levels.Enums.LevelTitle.World1HubDone : TheBridge.Levels.Enums.LevelTitle.World1Hub, 
            ImageType.World2Hallway, ImageType.World2Hallway2, 
            ImageType.Portrait1,
            ImageType.Portrait1NM, 
            false, 
            chapterOverHallway,
            GameWorld.EnableDarkWorlds ? ImageType.World1WallCracked : ImageType.World2WallCracked)
        { }

        /// <summary>
        /// Levels one to six of this world map to indices 1 to 6; any other title, such as arriving
        /// from elsewhere, falls back to index 0.
        /// </summary>
        protected override int GetSpawnIndex(LevelTitle levelTitle)
        {
            switch (levelTitle)
            {
                case LevelTitle.World1Level1:
                    return 1;
                case LevelTitle.World1Level2:
                    return 2;
                case LevelTitle.World1Level3:
                    return 3;
                case LevelTitle.World1Level4:
                    return 4;
                case LevelTitle.World1Level5:
                    return 5;
                case LevelTitle.World1Level6:
                    return 6;
                default:
                    return 0;
            }
        }

        protected override void CreateParticles()
        {
            base.CreateParticles();
            if (!GameWorld.EnableDarkWorlds)
            {
                // The four lines sit 45 units apart vertically, from -45 to 90 around the center;
                // an opening quote is added to the first and a closing quote to the last, so
                // together they read as one quotation.
                particles.AddText("\"" + StringManager.GetString(Phrase.W1EndingLine1), new Vector2(CenterX, -45), EndingTextScale, true, true, 1f, false, EndingTextMaxWidth);
                particles.AddText(StringManager.GetString(Phrase.W1EndingLine2), new Vector2(CenterX, 0), EndingTextScale, true, true, 1f, false, EndingTextMaxWidth);
                particles.AddText(StringManager.GetString(Phrase.W1EndingLine3), new Vector2(CenterX, 45), EndingTextScale, true, true, 1f, false, EndingTextMaxWidth);
                particles.AddText(StringManager.GetString(Phrase.W1EndingLine4) + "\"", new Vector2(CenterX, 90), EndingTextScale, true, true, 1f, false, EndingTextMaxWidth);
            }
            else
            {
                particles.AddText("\"" + StringManager.GetString(Phrase.MW1EndingLine1), new Vector2(CenterX, -45), EndingTextScale, true, true, 1f, false, EndingTextMaxWidth);
                particles.AddText(StringManager.GetString(Phrase.MW1EndingLine2), new Vector2(CenterX, 0), EndingTextScale, true, true, 1f, false, EndingTextMaxWidth);
                particles.AddText(StringManager.GetString(Phrase.MW1EndingLine3), new Vector2(CenterX, 45), EndingTextScale, true, true, 1f, false, EndingTextMaxWidth);
                particles.AddText(StringManager.GetString(Phrase.MW1EndingLine4) + "\"", new Vector2(CenterX, 90), EndingTextScale, true, true, 1f, false, EndingTextMaxWidth);
            }
            // Called after all the text has been added, so the adjustment applies to these lines
            // as well.
            particles.AdjustParticles(2);
        }

        public override void AddGoal()
        {
            AddGoal(LevelTitle.HubWorldConfigurationAfterWorld1);
            // Once the chapter is over, only the hub configuration goal remains, so the individual
            // level doors are not offered again.
            if (chapterOverHallway == false)
            {
                AddGoal(LevelTitle.World1Level1);
                AddGoal(LevelTitle.World1Level2);
                AddGoal(LevelTitle.World1Level3);
                AddGoal(LevelTitle.World1Level4);
                AddGoal(LevelTitle.World1Level5);
                AddGoal(LevelTitle.World1Level6);
            }
            // The base goals are added last, after this hub's own goals.
            base.AddGoal();
        }

    }
}
