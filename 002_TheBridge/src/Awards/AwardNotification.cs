using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TheBridge.Clock;
using TheBridge.GameElements;
using TheBridge.Mathematics;
using TheBridge.Rendering;
using TheBridge.Screens;

namespace TheBridge.Awards
{
    /// <summary>
    /// One award's row: its background and name. As the pop-up, offset slides it down from above
    /// the top of the screen, holds it, then slides it back; in the awards list it stays put.
    /// </summary>
    internal class AwardNotification
    {
        private const float RowHeight = 135f;
        private const long HoldTicks = 40000000L;

        public AwardType awardType;
        public tfloat offset = new tfloat(0f);
        private long startTime;
        private bool isLeaving;

        public void Reset()
        {
            offset.Set(0f);
            isLeaving = false;
        }

        public void Start(AwardType awardType)
        {
            this.awardType = awardType;
            startTime = GameClock.DTNow;
            offset.GoTo(1f, 0.5f, true, TransitionType.Cubic);
        }

        /// <summary>
        /// Moves the pop-up on; false once it has slid away.
        /// </summary>
        public bool Update()
        {
            offset.Update();
            if (!isLeaving && GameClock.DTNow > startTime + HoldTicks)
            {
                isLeaving = true;
                offset.GoTo(0f, 0.5f, true, TransitionType.Cubic);
            }
            return !isLeaving || offset.IsTransitioning || offset.Value > 0f;
        }

        /// <summary>
        /// The pop-up, at the top centre of the screen.
        /// </summary>
        public void Draw()
        {
            Draw(new Vector2(0f, -470f), Color.White, 1f, true);
        }

        /// <summary>
        /// Position is relative to the screen centre; an award not yet won is drawn without its
        /// background.
        /// </summary>
        public void Draw(Vector2 position, Color color, float transparency, bool hasWon)
        {
            Vector2 spot = Drawer.Center + position + new Vector2(0f, (offset.Value - 1f) * RowHeight);
            if (hasWon)
            {
                Drawer.Draw(TextureStatic.Get(ImageType.AwardBackground), spot, TextureStatic.GetClipRectangle(ImageType.AwardBackground, 0), color * transparency, 0f, TextureStatic.GetOrigin(ImageType.AwardBackground, 0), 1f, SpriteEffects.None, 0.99996f);
            }
            string text = GetName(awardType);
            Drawer.DrawStringBold(text, spot, color * transparency, 0f, Drawer.fontBold.MeasureString(text) / 2f, Vector2.One * 0.2f, SpriteEffects.None, 0.99997f);
        }

        /// <summary>
        /// A chapter award reads like the loading screen's "Chapter II Completed"; any other award
        /// is its name with spaces between the words.
        /// </summary>
        private static string GetName(AwardType awardType)
        {
            string name = awardType.ToString();
            bool mirrored = name.StartsWith("Mirrored");
            if (name.StartsWith("Chapter") || mirrored)
            {
                string numeral = name.Substring(name.IndexOf("Chapter") + "Chapter".Length);
                return LoadingScreenDrawer.AppendCompleted(StringManager.GetString(mirrored ? Phrase.MirroredChapter : Phrase.Chapter) + " " + numeral);
            }
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                if (i > 0 && char.IsUpper(name[i])) builder.Append(' ');
                builder.Append(name[i]);
            }
            return builder.ToString();
        }
    }
}
