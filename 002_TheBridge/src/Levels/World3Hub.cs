/*
 * Builds the third chapter's hallway level on top of Hallway, in either its regular or its
 * finished form. The constructor picks the title and illustration, and GetSpawnIndex turns the
 * title of the level being left into an index. CreateParticles lays out the four-line chapter
 * ending quote, and AddGoal registers the exits. GameWorld.EnableDarkWorlds is read both when the
 * object is built and when particles are created, so it decides the dark-world variant at each of
 * those two points.
 */
using Microsoft.Xna.Framework;
using TheBridge.GameElements;
using TheBridge.Levels.Enums;
using TheBridge.Rendering;

namespace TheBridge.Levels
{
    internal class World3Hub : Hallway
    {
        #region Constructors 

        /// <summary>
        /// A true chapterOverHallway selects the World3HubDone title and is also forwarded to the
        /// base; AddGoal later reads the chapterOverHallway field. The illustration is fixed here
        /// from the dark-world flag as it stands at construction.
        /// </summary>
        public World3Hub(bool chapterOverHallway)
            : base(chapterOverHallway ? LevelTitle.World3HubDone : LevelTitle.World3Hub, ImageType.World1Hallway, ImageType.World1Hallway2, ImageType.Portrait2, ImageType.Portrait2NM, true, chapterOverHallway, GameWorld.EnableDarkWorlds ? ImageType.IllustrationFamilyDarkWorld : ImageType.IllustrationFamily)
        { }

        /// <summary>
        /// Maps World3Level1 through World3Level6 to 1 through 6, so coming back from World3Level4
        /// gives 4; any other title, such as a hub configuration, gives 0.
        /// </summary>
        protected override int GetSpawnIndex(LevelTitle levelTitle)
        {
            switch (levelTitle)
            {
                case LevelTitle.World3Level1:
                    return 1;
                case LevelTitle.World3Level2:
                    return 2;
                case LevelTitle.World3Level3:
                    return 3;
                case LevelTitle.World3Level4:
                    return 4;
                case LevelTitle.World3Level5:
                    return 5;
                case LevelTitle.World3Level6:
                    return 6;
                default:
                    return 0;
            }
        }

        #endregion

        #region Abstract Method

        protected override void CreateParticles()
        {
            base.CreateParticles();
            if (!GameWorld.EnableDarkWorlds)
            {
                // The four lines sit 45 units apart, from y = -45 to 90 around CenterX. An opening
                // quote mark goes on the first line and a closing one on the last, so they read as
                // a single quotation; the dark-world branch below uses the same layout with MW3
                // phrases.
                particles.AddText("\"" + StringManager.GetString(Phrase.W3EndingLine1), new Vector2(CenterX, -45), EndingTextScale, true, true, 1, false, EndingTextMaxWidth);

                particles.AddText(StringManager.GetString(Phrase.W3EndingLine2),
                    new Vector2(CenterX, 0), EndingTextScale, true, true, 1, false, EndingTextMaxWidth);

                particles.AddText(StringManager.GetString(Phrase.W3EndingLine3),
                    new Vector2(CenterX, 45), EndingTextScale, true, true, 1, false, EndingTextMaxWidth);

                particles.AddText(StringManager.GetString(Phrase.W3EndingLine4) + "\"",
                new Vector2(CenterX, 90), EndingTextScale, true, true, 1, false, EndingTextMaxWidth);
            }
            else
            {
                particles.AddText("\"" + StringManager.GetString(Phrase.MW3EndingLine1),
                    new Vector2(CenterX, -45), EndingTextScale, true, true, 1, false, EndingTextMaxWidth);

                particles.AddText(StringManager.GetString(Phrase.MW3EndingLine2),
                    new Vector2(CenterX, 0), EndingTextScale, true, true, 1, false, EndingTextMaxWidth);

                particles.AddText(StringManager.GetString(Phrase.MW3EndingLine3),
                    new Vector2(CenterX, 45), EndingTextScale, true, true, 1, false, EndingTextMaxWidth);

                particles.AddText(StringManager.GetString(Phrase.MW3EndingLine4) + "\"",
                    new Vector2(CenterX, 90), EndingTextScale, true, true, 1, false, EndingTextMaxWidth);
            }

            // Called after every text line is added, so the adjustment sees the complete set.
            particles.AdjustParticles(2);
        }

        #endregion

        #region AddGoals

        public override void AddGoal()
        {
            // The exit to HubWorldConfigurationAfterWorld3 is added in both forms, but the six
            // level goals only in the regular hallway; base.AddGoal runs last, after all of them.
            AddGoal(LevelTitle.HubWorldConfigurationAfterWorld3);
            if (!chapterOverHallway)
            {
                AddGoal(LevelTitle.World3Level1);
                AddGoal(LevelTitle.World3Level2);
                AddGoal(LevelTitle.World3Level3);
                AddGoal(LevelTitle.World3Level4);
                AddGoal(LevelTitle.World3Level5);
                AddGoal(LevelTitle.World3Level6);
            }
            base.AddGoal();
        }

        #endregion
    }
}
