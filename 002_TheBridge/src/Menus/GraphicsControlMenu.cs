/*
 * Builds and runs the display-settings menu, linked for directional navigation. It holds a
 * windowed entry, a full-screen entry, one entry for each Drawer.Resolutions size that fits the
 * current screen bounds, a border toggle and a go-back entry. Each Update compares a sum of the
 * fitting sizes with the last one, and rebuilds the menu whenever that sum changes. While full
 * screen is selected, the resolution and border entries fade out; selecting anything else except
 * go-back fades them back in. The windowed and full-screen entries act as tabs whose highlight
 * follows the selection.
 */
using TheBridge.Audio.Enums;
using Enums = TheBridge.Input.Enums;
using GameWorld = TheBridge.GameElements.GameWorld;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using System.Collections.Generic;
using TheBridge.Rendering;
using TheBridge.Screens;
using MenuDelegates = TheBridge.Menus.MenuDelegates;

namespace TheBridge.Menus
{
    internal class GraphicsControlMenu : Menu
    {
        private readonly Vector2 basePosition;

        private readonly MenuDelegates.IMenuDelegate exitingDelegate;

        private MenuEntry fullScreen, windowed, showBorders, goback, lastRes;
        private int previousComparisonValue;

        private int goBackIndex;

        public GraphicsControlMenu(Vector2 basePosition, MenuAction[] actions, MenuDelegates.IMenuDelegate exitingDelegate)
            : base(basePosition, actions)
        {
            this.basePosition = basePosition;

            this.exitingDelegate = exitingDelegate;

            CreateMenu();

            previousComparisonValue = GetResolutionComparisonValue();
        }

        private void CreateMenu()
        {
            Clear();

            // hackFactor widens the gap between the two mode entries by 25% when language index 9
            // is active, giving ±431.25 instead of ±345.
            var hackFactor = GameElements.StringManager.CurrentLanguageIndex == 9 ? 1.25f : 1f;
            
            windowed = new MenuEntry(GameElements.StringManager.GetString(GameElements.Phrase.Windowed), new[] { new MenuAction(Enums.ActionType.Select, new MenuDelegates.WindowResizeDelegate(false, 0, 0)) }, basePosition+new Vector2(-345f*hackFactor, 0f));
            fullScreen = new MenuEntry(GameElements.StringManager.GetString(GameElements.Phrase.FullScreen), new[] { new MenuAction(Enums.ActionType.Select, new MenuDelegates.WindowResizeDelegate(true, 0, 0)) }, basePosition+new Vector2(345f*hackFactor, 0));
            
            var resolutions = new List<MenuEntry>();

            // Resolutions are laid out in two columns at x = ∓270. xOffset flips after each entry,
            // and after each right-hand entry the row moves down 100, so entries land at
            // (-270,150), (270,150), (-270,250).
            float xOffset = -1;
            float yOffset = 150;
            for (var i = 0; i < Rendering.Drawer.Resolutions.Length; i++)
            {
                if (Rendering.Drawer.Resolutions[i].X <= Rendering.Drawer.CurrentScreenBounds.X && Rendering.Drawer.Resolutions[i].Y <= Rendering.Drawer.CurrentScreenBounds.Y)
                {
                    resolutions.Add(new MenuEntry(Rendering.Drawer.Resolutions[i].X + " x " + Rendering.Drawer.Resolutions[i].Y, new[] { new MenuAction(Enums.ActionType.Select, new MenuDelegates.WindowResizeDelegate(false, Rendering.Drawer.Resolutions[i].X, Rendering.Drawer.Resolutions[i].Y)) }, basePosition + new Vector2(270*xOffset, yOffset)));
                    xOffset *= -1;
                    if (xOffset == -1)
                        yOffset += 100;
                }
            }
            // With an odd count, xOffset ends at 1 and the last row is half full, so the border
            // and go-back entries drop one more row. With three resolutions the last row is at
            // 250, the border toggle at 350 and go-back at 450.
            showBorders = new BorderControlMenuEntry(basePosition+new Vector2(0, yOffset+(xOffset == 1 ? 100 : 0)));
            goback = new MenuEntry(GameElements.StringManager.GetString(GameElements.Phrase.GoBack), new[] { new MenuAction(Enums.ActionType.Select, exitingDelegate) }, basePosition + new Vector2(0, yOffset + 100 + (xOffset == 1 ? 100 : 0)));

            // If there are no resolutions, lastRes stays fullScreen, and Update then uses it as
            // go-back's upper neighbour.
            lastRes = fullScreen;
            
            if (resolutions.Count > 0)
            {
                resolutions[0].UpperMenu = windowed;

                lastRes = showBorders;
                
                // The last resolution, the border toggle and go-back are chained vertically.
                resolutions[resolutions.Count - 1].LowerMenu = showBorders;
                showBorders.UpperMenu = resolutions[resolutions.Count - 1];
                lastRes.LowerMenu = goback;
                goback.UpperMenu = lastRes;
            }
            // With an even count, the second-to-last entry sits in the bottom row, so down leads
            // to the border toggle. With an odd count it sits in the row above the last entry, so
            // down leads to that last entry.
            if (resolutions.Count > 1)
            {
                resolutions[1].UpperMenu = fullScreen;

                if (resolutions.Count % 2 == 0)
                    resolutions[resolutions.Count - 2].LowerMenu = showBorders;
                else
                    resolutions[resolutions.Count - 2].LowerMenu = resolutions[resolutions.Count - 1];
            }
            // Left and right follow list order, so they cross between rows. Up and down move two
            // places, which is one row in the same column. This loop covers the inner rows, while
            // the blocks above set the first row's up links and the last two entries' down links.
            for(var i = 0; i < resolutions.Count; i++)
            {
                if (i < resolutions.Count - 1)
                    resolutions[i].RightMenu = resolutions[i + 1];
                if (i > 0)
                    resolutions[i].LeftMenu = resolutions[i - 1];
                if (i <= resolutions.Count - 3)
                    resolutions[i].LowerMenu = resolutions[i + 2];
                if (i > 1)
                    resolutions[i].UpperMenu = resolutions[i - 2];
            }
             
            // The two mode entries wrap left and right onto each other, and full screen's down
            // link always goes to go-back.
            windowed.LeftMenu = fullScreen;
            windowed.RightMenu = fullScreen;
            if (resolutions.Count > 0)
                windowed.LowerMenu = resolutions[0];
            fullScreen.LeftMenu = windowed;
            fullScreen.RightMenu = windowed;
            fullScreen.LowerMenu = goback;

            // Entries are added in a fixed order: windowed at 0, full screen at 1, resolutions
            // from 2, then the border toggle, then go-back, whose index goBackIndex records.
            Add(windowed);
            Add(fullScreen);
            foreach (var resolution in resolutions)
                Add(resolution);
            Add(showBorders);
            goBackIndex = Count;
            Add(goback);

            if (GameWorld.graphicsManager.IsFullScreen)
                CurrentSelected = IndexOf(fullScreen);
            else
            {
                // Index i of Drawer.Resolutions is taken as menu index i+2. The bound keeps the
                // pick below Count-2, the border toggle's index.
                for (var i = 0; i < Drawer.Resolutions.Length; i++)
                {
                    if (Drawer.Resolutions[i].X == GameWorld.graphicsManager.PreferredBackBufferWidth && Drawer.Resolutions[i].Y == GameWorld.graphicsManager.PreferredBackBufferHeight && i + 2 < Count - 2)
                    {
                        CurrentSelected = i + 2;
                        break;
                    }
                }
            }
            // When full screen starts out selected, entries from index 2 through the border toggle
            // are hidden at once, without a fade; go-back stays visible.
            if (CurrentSelected == IndexOf(fullScreen))
                for (var i = 2; i < Count - 1; i++)
                    this[i].transparency.Set(0f);

            foreach (var menuEntry in this)
            {
                menuEntry.DisallowTouchOverride = true;
            }

            SetTabHighlights();
            
            SetHighlightScales();
        }

        /// <summary>
        /// Adds width plus height over the resolutions that fit the screen. For example, 1280x720
        /// and 1920x1080 give 2000 + 3000 = 5000, and any change in this sum means the set of
        /// fitting sizes changed.
        /// </summary>
        private int GetResolutionComparisonValue()
        {
            int value = 0;

            foreach (var resolution in Drawer.Resolutions)
                if (resolution.X <= Drawer.CurrentScreenBounds.X && resolution.Y <= Drawer.CurrentScreenBounds.Y)
                    value += resolution.X + resolution.Y;
            return value;
        }

        public override void Update()
        {
            var newComparisonValue = GetResolutionComparisonValue();
            if (newComparisonValue != previousComparisonValue)
            {
                CreateMenu();
                previousComparisonValue = newComparisonValue;
                // After the rebuild, the selection is clamped into the new list at or below the
                // border toggle's index.
                CurrentSelected = (int)MathHelper.Clamp(CurrentSelected, 0, Count - 2);
            }
            
            // When go-back is selected, neither branch below runs, so the entries keep whatever
            // visibility they had.
            if (CurrentSelected == IndexOf(fullScreen))
            {
                for (var i = 0; i < Count; i++)
                {
                    var menuItem = this[i];
                    // Entries are matched by their displayed text so that the two mode entries and
                    // go-back are left alone. The IsTransitioning check starts each 0.25 s
                    // real-time fade once instead of on every frame.
                    if (!menuItem.transparency.IsTransitioning && menuItem.transparency.Value != 0f && !menuItem.Text.Equals(GameElements.StringManager.GetString(GameElements.Phrase.Windowed)) && !menuItem.Text.Equals(GameElements.StringManager.GetString(GameElements.Phrase.FullScreen)) && !menuItem.Text.Equals(GameElements.StringManager.GetString(GameElements.Phrase.GoBack)))
                        menuItem.transparency.GoTo(0f, 0.25f, true, Mathematics.TransitionType.Cubic);
                }
                // Go-back's up link skips over the hidden entries.
                goback.UpperMenu = fullScreen;
            }
            else if (CurrentSelected != IndexOf(goback))
            {
                for (var i = 0; i < Count; i++)
                {
                    var menuItem = this[i];
                    if (!menuItem.transparency.IsTransitioning && menuItem.transparency.Value != 1f && !menuItem.Text.Equals(GameElements.StringManager.GetString(GameElements.Phrase.Windowed)) && !menuItem.Text.Equals(GameElements.StringManager.GetString(GameElements.Phrase.FullScreen)) && !menuItem.Text.Equals(GameElements.StringManager.GetString(GameElements.Phrase.GoBack)))
                        menuItem.transparency.GoTo(1f, 0.25f, true, Mathematics.TransitionType.Cubic);
                }
                goback.UpperMenu = lastRes;
            }
                
            base.Update();
            
            // Runs after base.Update so the tab highlight reflects any selection change made
            // there.
            SetTabHighlights();
        }

        private void SetTabHighlights()
        {
            // Windowed is lit when the selection is below the two mode entries; on go-back it is
            // lit only if the entry at index 2 is visible. Otherwise full screen takes the
            // highlight on go-back, so the lit tab matches the mode whose options are showing.
            windowed.ForceHighlighted = CurrentSelected > 1 && (CurrentSelected != goBackIndex || (Count > 3 && goBackIndex != 2 && this[2].transparency.Value > 0f));
            fullScreen.ForceHighlighted = CurrentSelected == goBackIndex && !windowed.ForceHighlighted;
        }
    }
}
