/*
 * Builds a hallway level with four bust images and four fog-text panels, and fades each panel in
 * as the player nears its bust. CreateParticles fills the inherited particle container and three
 * new ones with text lines looked up by phrase. AddAdditionalLevelObjects places the busts, and
 * Draw pairs panel i with bust i to set the panel's opacity. AddGoal adds two doorways, and Update
 * exits the whole game when the player presses the door action at the second doorway but not the
 * first.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TheBridge.Particles;
using TheBridge.LevelObjects;
using TheBridge.LevelObjects.SceneryObjects;
using TheBridge.LevelObjects.Mechanics;
using TheBridge.Rendering;
using TheBridge.GameElements;
using TheBridge.Input.Enums;
using TheBridge.Levels.Enums;

namespace TheBridge.Levels
{
    class TrialOverHallway : Hallway
    {
        TextFogParticleContainer particles2, particles3, particles4;

        /// <summary>
        /// Entry i is the bust under allParticleContainers[i]. Draw indexes both arrays with the
        /// same i, so their length and order must stay matched.
        /// </summary>
        Vector2[] bustPostions;

        TextFogParticleContainer[] allParticleContainers;

        public TrialOverHallway() : base(LevelTitle.TrialOverHallway, ImageType.World4Hallway, ImageType.World4Hallway2, ImageType.Blank, ImageType.Blank, false, false, ImageType.Blank) { }

        protected override void CreateParticles()
        {
            // The base call runs first because the array and the AddText calls below use the
            // inherited particles container.
            base.CreateParticles();

            particles2 = new TextFogParticleContainer(EndingFogScale, 0.85f, 0.84f);
            particles3 = new TextFogParticleContainer(EndingFogScale, 0.85f, 0.84f);
            particles4 = new TextFogParticleContainer(EndingFogScale, 0.85f, 0.84f);

            allParticleContainers = new TextFogParticleContainer[]{ particles, particles2, particles3, particles4 };

            // This panel has three lines, 50 units apart at y -35, 15 and 65. The other panels
            // have four lines, 45 units apart from -45 to 90. Each panel's AdjustParticles call
            // comes after all of its lines are added.
            particles.AddText(StringManager.GetString(Phrase.TrialFeature1Line1), new Vector2(655, -35),
                0.15f, true, true, 1.0f, false, EndingTextMaxWidth);
            particles.AddText(StringManager.GetString(Phrase.TrialFeature1Line2), new Vector2(655, 15),
                0.15f, true, true, 1.0f, false, EndingTextMaxWidth);
            particles.AddText(StringManager.GetString(Phrase.TrialFeature1Line3), new Vector2(655, 65),
                0.15f, true, true, 1.0f, false, EndingTextMaxWidth);
            particles.AdjustParticles(2.0f);

            particles2.AddText(StringManager.GetString(Phrase.TrialFeature2Line1), new Vector2(695, -45),
                0.15f, true, true, 1.0f, false, EndingTextMaxWidth);
            particles2.AddText(StringManager.GetString(Phrase.TrialFeature2Line2), new Vector2(695, 0),
                0.15f, true, true, 1.0f, false, EndingTextMaxWidth);
            particles2.AddText(StringManager.GetString(Phrase.TrialFeature2Line3), new Vector2(695, 45),
                0.15f, true, true, 1.0f, false, EndingTextMaxWidth);
            particles2.AddText(StringManager.GetString(Phrase.TrialFeature2Line4), new Vector2(695, 90),
                0.15f, true, true, 1.0f, false, EndingTextMaxWidth);
            particles2.AdjustParticles(2.0f);

            particles3.AddText(StringManager.GetString(Phrase.TrialFeature3Line1), new Vector2(708, -45),
                0.15f, true, true, 1.0f, false, EndingTextMaxWidth);
            particles3.AddText(StringManager.GetString(Phrase.TrialFeature3Line2), new Vector2(708, 0),
                0.15f, true, true, 1.0f, false, EndingTextMaxWidth);
            particles3.AddText(StringManager.GetString(Phrase.TrialFeature3Line3), new Vector2(708, 45),
                0.15f, true, true, 1.0f, false, EndingTextMaxWidth);
            particles3.AddText(StringManager.GetString(Phrase.TrialFeature3Line4), new Vector2(708, 90),
                0.15f, true, true, 1.0f, false, EndingTextMaxWidth);
            particles3.AdjustParticles(2.0f);

            particles4.AddText(StringManager.GetString(Phrase.TrialFeature4Line1), new Vector2(775, -45),
                0.15f, true, true, 1.0f, false, EndingTextMaxWidth);
            particles4.AddText(StringManager.GetString(Phrase.TrialFeature4Line2), new Vector2(775, 0),
                0.15f, true, true, 1.0f, false, EndingTextMaxWidth);
            particles4.AddText(StringManager.GetString(Phrase.TrialFeature4Line3), new Vector2(775, 45),
                0.15f, true, true, 1.0f, false, EndingTextMaxWidth);
            particles4.AddText(StringManager.GetString(Phrase.TrialFeature4Line4), new Vector2(775, 90),
                0.15f, true, true, 1.0f, false, EndingTextMaxWidth);
            particles4.AdjustParticles(2.0f);
        }

        public override void AddGoal()
        {
            // These are added before base.AddGoal, so if the list starts empty they land at
            // indices 0 and 1, which Update and the overlay lines rely on. The second doorway sits
            // 0.7 grid units to the right of the first.
            doorways.Add(new Goal(this, BoxStatic.FromGridPosition(6.4f, 1) + new Vector2(-5, -30), 0, 0.4f, LevelTitle.Null, ImageType.DoorwayNoBricks, true));
            doorways.Add(new Goal(this, BoxStatic.FromGridPosition(7.1f, 1) + new Vector2(-5, -30), 0, 0.4f, LevelTitle.Null, ImageType.DoorwayNoBricks, true));
            
            base.AddGoal();
            
            // These are set after the base call, so any overlay number it gives these two doorways
            // is replaced with 0.
            doorways[0].OverlayNumber = 0;
            doorways[1].OverlayNumber = 0;
        }

        public override void AddAdditionalLevelObjects()
        {
            bustPostions = new Vector2[]{
                new Vector2(450, 183),
                new Vector2(600, 183),
                new Vector2(750, 183),
                new Vector2(900, 183) };

            LevelObjects.Add(new SingleImageScenery(this, 0.202f, ImageType.W1Bust, bustPostions[0], 0f));
            LevelObjects.Add(new SingleImageScenery(this, 0.202f, ImageType.W2Bust, bustPostions[1], 0f));
            LevelObjects.Add(new SingleImageScenery(this, 0.202f, ImageType.W3Bust, bustPostions[2], 0f));
            LevelObjects.Add(new SingleImageScenery(this, 0.202f, ImageType.W4Bust, bustPostions[3], 0f));

            base.AddAdditionalLevelObjects();
        }

        public override void Update()
        {
            // The game exits only when the player is at the second doorway and not the first, so a
            // position counted as at both doorways does nothing. The check runs before
            // base.Update.
            if (GameWorld.controller.ContainsAsBool(ActionType.DoorOrInvert) &&
                !doorways[0].IsPlayerAtDoor(false) &&
                doorways[1].IsPlayerAtDoor(false))
            {
                GameWorld.ExitGame();
            }

            base.Update();
        }

        public override void Draw()
        {
            for(int i = 0; i < bustPostions.Length; i++)
            {
                // The horizontal gap is scaled by 0.012, squared and capped at 1. A gap of 50
                // gives 0.6 and then 0.36, while a gap of 100 gives 1.44, capped to 1. From about
                // 83 units out, the whole base opacity is removed.
                float playerDistX = Math.Abs(GameWorld.player.body.Position.X - bustPostions[i].X);
                playerDistX *= 0.012f;
                playerDistX *= playerDistX;
                playerDistX = MathHelper.Clamp(playerDistX, 0, 1.0f);

                // Opacity is 1 minus the pause-screen coverup minus the distance term, so the text
                // dims while the pause cover shows and as the player moves away. The text flips
                // horizontally when the screen is mirrored.
                allParticleContainers[i].Draw(1.0f - GameWorld.screens.PauseScreenCoverupTransparency -
                    playerDistX, Vector2.Zero, 1.0f, 1.0f, false, 
                    Drawer.MirrorScreen ? SpriteEffects.FlipHorizontally : SpriteEffects.None, 
                    Color.White);
            }

            base.Draw();
        }
    }
}
