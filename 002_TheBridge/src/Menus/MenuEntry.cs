using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TheBridge.Mathematics;
using TheBridge.GameElements;
using TheBridge.Input;
using TheBridge.Input.Enums;
using TheBridge.Particles;
using TheBridge.Rendering;

namespace TheBridge.Menus
{
    class MenuEntry
    {
        public const float HighlightedScale = 0.33f;
        public const float NonHighlightedScale = 0.27f;
        public const float FogScale = 0.5f;
        public const float TransitionTime = 0.4f;
        // Text to be drawn
        public string Text;
        // Position of entry relative to center of Window
        public Vector2 position;
        // Scaling modifier corresponding to zoom in, zoom out factors
        private readonly tfloat scale;
        public tfloat transparency;
        public bool ForceHighlighted;

        // Touch screen debouncing. We store the index of the previously most recent touch that this menu entry processed.
        private int previousTouchIndex;
        // If true, using touch doesn't force this entry to be highlighted.
        public bool DisallowTouchOverride;
        private Vector2 latesetDrawPosition;
        // Touch screen debouncing. Tells whether the MenuEntry was previously highlighted last draw cycle.
        private bool previouslyHighlighted;

        // Navigation properties
        public MenuEntry LeftMenu;
        public MenuEntry LowerMenu;
        public MenuEntry RightMenu;
        // MenuEntry above this object
        public MenuEntry UpperMenu;

        // MenuActions to be performed when this menu entry is selected
        public MenuAction[] actions;
        protected TextFogParticleContainer particles;
        private readonly Vector2 textMeasurement;

        public MenuEntry(string text, MenuAction[] actions, Vector2 position)
        {
            Text = text;
            this.actions = actions;
            ForceHighlighted = false;
            this.position = position;

            scale = new tfloat(NonHighlightedScale);
            transparency = new tfloat(0f);
            transparency.GoTo(1f, .75f, true, TransitionType.Cubic);
            previouslyHighlighted = false;

            // Two particle rates a little below 1, taken 5 and 6 times further from 1 than
            // 0.99999.
            particles = new TextFogParticleContainer(0.5f, 1 - (1 - 0.99999f) * 5f, 1 - (1 - 0.99999f) * 6f);
            particles.AddText(text, Vector2.Zero, HighlightedScale, true, false);
            // Touches made before this entry existed are treated as already handled, so a press
            // that opened the menu cannot also select an entry here.
            previousTouchIndex = GameWorld.controller.TouchManager.GetMostRecentIndex();
            DisallowTouchOverride = false;
            latesetDrawPosition = Vector2.Zero;
            // Size of the highlighted text; used for the touch hit box.
            textMeasurement = HighlightedScale*Drawer.fontBold.MeasureString(text)*4;
        }

        public void SetInstantlyHighlightedValues(bool highlighted)
        {
            // With touch input every entry counts as highlighted unless it opts out.
            if (highlighted || PCIntegrator.IsUsingTouch() && !DisallowTouchOverride)
            {
                scale.Set(HighlightedScale);
                previouslyHighlighted = true;
            }
            else
            {
                scale.Set(NonHighlightedScale);
                previouslyHighlighted = false;
            }
        }

        // By default, no MenuEntries can be selected before the Player lets the touch off.
        public bool IsBeingTouched()
        {
            // Touch screen debouncing.
            if (transparency.Value < 0.25f || GameWorld.controller.TouchManager.GetMostRecentIndex() <= previousTouchIndex) return false;
            // Check collision between touch and MenuEntry Text.
            Rectangle touchLocation = new Rectangle((int)(position.X - textMeasurement.X / 2 + latesetDrawPosition.X - 60), (int)(position.Y - textMeasurement.Y / 2 + latesetDrawPosition.Y), (int)textMeasurement.X + 120, (int)textMeasurement.Y); // 60 px of clickable leeway on the left and right
            return GameWorld.controller.TouchManager.IsFirstPointInRectangle(ref touchLocation);
        }

        public virtual void Update(bool highlighted)
        {
            if (highlighted || ForceHighlighted || PCIntegrator.IsUsingTouch() && !DisallowTouchOverride)
            {
                // Actions run only while highlighted; a forced highlight is for display only and
                // never runs them.
                if (actions != null && !ForceHighlighted) foreach (MenuAction action in actions) if (action != null) action.TryRunDelegate(IsBeingTouched());
                // The scale transition starts only on a change, so it is not restarted each frame.
                if (!previouslyHighlighted)
                {
                    scale.GoTo(HighlightedScale, TransitionTime, true, TransitionType.Cubic);
                    previouslyHighlighted = true;
                }
            }
            else if (previouslyHighlighted)
            {
                scale.GoTo(NonHighlightedScale, TransitionTime, true, TransitionType.Cubic);
                previouslyHighlighted = false;
            }

            scale.Update();
            transparency.Update();
            // Recorded after the actions run, so a given touch is handled by this entry at most
            // once.
            previousTouchIndex = GameWorld.controller.TouchManager.GetMostRecentIndex();
        }

        public virtual void Draw(Vector2 position)
        {
            Draw(position, 1);
        }

        public virtual void Draw(Vector2 position, float transparency)
        {
            // Kept so IsBeingTouched tests where the text was last drawn.
            latesetDrawPosition = position;
            float relativeScale = scale.Value / HighlightedScale,
                  opacity = transparency * this.transparency.Value;

            particles.Draw(
                opacity,
                position + this.position,
                relativeScale,
                relativeScale,
                false,
                GameWorld.EnableDarkWorlds && Text.Contains(":") ? SpriteEffects.FlipHorizontally : SpriteEffects.None,
                Color.White
            );

            // Goes from 0 at the normal scale to 1 at the highlighted scale, fading in the second
            // glow layer as the entry grows.
            float multiplier = 1 - (HighlightedScale - scale.Value) / (HighlightedScale - NonHighlightedScale);

            particles.Draw(
                opacity * multiplier,
                position + this.position,
                relativeScale,
                relativeScale,
                true,
                GameWorld.EnableDarkWorlds && Text.Contains(":") ? SpriteEffects.FlipHorizontally : SpriteEffects.None,
                Color.White
            );
        }
    }
}
