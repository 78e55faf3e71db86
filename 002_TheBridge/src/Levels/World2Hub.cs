/*
 * Sets up the second world's hub hallway, mirroring the first world's hub with this world's
 * hallway images, portrait and phrases. GetSpawnIndex returns 1 to 6 for this world's levels so
 * the player reappears at the door they left, and 0 for anything else. CreateParticles adds a
 * quoted four-line ending message, with the dark-world setting choosing the phrase set. AddGoal
 * differs from the first hub in one way: in trial mode, a finished chapter offers only the
 * trial-over goal.
 */
using Microsoft.Xna.Framework;
using TheBridge.GameElements;
using TheBridge.Levels.Enums;
using TheBridge.Rendering;
using TheBridge.LevelObjects.PhysicalObjects;

namespace TheBridge.Levels
{
    class World2Hub : Hallway
    {
        /// <summary>
        /// The dark-world setting swaps the cracked wall image between the pipes-and-ducts version
        /// and the plain wall version.
        /// </summary>
        public World2Hub(bool chapterOverHallway) : base(chapterOverHallway ? LevelTitle.World2HubDone : LevelTitle.World2Hub, ImageType.World4Hallway, ImageType.World4Hallway2, ImageType.Portrait4, ImageType.Portrait4NM, false, chapterOverHallway, GameWorld.EnableDarkWorlds ? ImageType.World4PipesDuctsCracked : ImageType.World4WallCracked) { }


        /// <summary>
        /// Any title other than this world's six levels gives index 0, the default spawn.
        /// </summary>
        protected override int GetSpawnIndex(LevelTitle levelTitle)
        {
            switch (levelTitle)
            {
                case LevelTitle.World2Level1:
                    return 1;
                case LevelTitle.World2Level2:
                    return 2;
                case LevelTitle.World2Level3:
                    return 3;
                case LevelTitle.World2Level4:
                    return 4;
                case LevelTitle.World2Level5:
                    return 5;
                case LevelTitle.World2Level6:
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
                // The lines are spaced 45 units apart, from -45 to 90; the quote marks on the
                // first and last lines frame the four lines as one quotation.
                particles.AddText("\"" + StringManager.GetString(Phrase.W2EndingLine1), new Vector2(CenterX, -45), EndingTextScale, true, true, 1f, false, EndingTextMaxWidth);
                particles.AddText(StringManager.GetString(Phrase.W2EndingLine2), new Vector2(CenterX, 0), EndingTextScale, true, true, 1f, false, EndingTextMaxWidth);
                particles.AddText(StringManager.GetString(Phrase.W2EndingLine3), new Vector2(CenterX, 45), EndingTextScale, true, true, 1f, false, EndingTextMaxWidth);
                particles.AddText(StringManager.GetString(Phrase.W2EndingLine4) + "\"", new Vector2(CenterX, 90), EndingTextScale, true, true, 1f, false, EndingTextMaxWidth);
            }
            else
            {
                particles.AddText("\"" + StringManager.GetString(Phrase.MW2EndingLine1), new Vector2(CenterX, -45), EndingTextScale, true, true, 1f, false, EndingTextMaxWidth);
                particles.AddText(StringManager.GetString(Phrase.MW2EndingLine2), new Vector2(CenterX, 0), EndingTextScale, true, true, 1f, false, EndingTextMaxWidth);
                particles.AddText(StringManager.GetString(Phrase.MW2EndingLine3), new Vector2(CenterX, 45), EndingTextScale, true, true, 1f, false, EndingTextMaxWidth);
                particles.AddText(StringManager.GetString(Phrase.MW2EndingLine4) + "\"", new Vector2(CenterX, 90), EndingTextScale, true, true, 1f, false, EndingTextMaxWidth);
            }
            // Runs after the four lines have been added.
            particles.AdjustParticles(2);
        }



        public override void AddGoal()
        {
            // A finished chapter in trial mode offers only the trial-over goal and skips the hub
            // configuration and level goals.
            if (chapterOverHallway && GameWorld.IsInTrialMode)
                AddGoal(LevelTitle.TrialOverHallway);
            else
            {
                AddGoal(LevelTitle.HubWorldConfigurationAfterWorld2);
                // Level doors appear only while the chapter is not over, matching the first
                // world's hub.
                if (chapterOverHallway == false)
                {
                    AddGoal(LevelTitle.World2Level1);
                    AddGoal(LevelTitle.World2Level2);
                    AddGoal(LevelTitle.World2Level3);
                    AddGoal(LevelTitle.World2Level4);
                    AddGoal(LevelTitle.World2Level5);
                    AddGoal(LevelTitle.World2Level6);
                }
            }
            // Base goals are added in every branch, after this hub's goals.
            base.AddGoal();
        }
    }
}
