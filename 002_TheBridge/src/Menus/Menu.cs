using System.Collections.Generic;
using Microsoft.Xna.Framework;
using TheBridge.Audio.Enums;
using TheBridge.GameElements;
using TheBridge.Input.Enums;

namespace TheBridge.Menus
{
    /// <summary>
    /// A list of menu entries drawn around one position. The selected entry moves along the
    /// entries' Upper/Lower/Left/Right links; the highlighted entry runs its own actions, and the
    /// menu's actions (such as going back) run whichever entry is selected.
    /// </summary>
    class Menu : List<MenuEntry>
    {
        /// <summary>Distance between entries laid out by CreateLinking.</summary>
        const float VerticalSpacing = 90f, HorizontalSpacing = 500f;

        protected Vector2 position;
        readonly MenuAction[] actions;

        public int CurrentSelected { get; set; }

        public Menu(Vector2 position, MenuAction[] actions)
        {
            this.position = position;
            this.actions = actions;
        }

        /// <summary>
        /// Lays the entries out in a column (vertical) or a row centred on the menu position, links
        /// each to its neighbours, and snaps the highlight to the selected entry.
        /// </summary>
        public void CreateLinking(bool vertical)
        {
            for (int i = 0; i < Count; i++)
            {
                float offset = i - (Count - 1) / 2f;
                this[i].position = vertical ? new Vector2(0, offset * VerticalSpacing) : new Vector2(offset * HorizontalSpacing, 0);
                MenuEntry previous = i > 0 ? this[i - 1] : null, next = i < Count - 1 ? this[i + 1] : null;
                if (vertical)
                {
                    this[i].UpperMenu = previous;
                    this[i].LowerMenu = next;
                }
                else
                {
                    this[i].LeftMenu = previous;
                    this[i].RightMenu = next;
                }
            }
            SetHighlightScales();
        }

        /// <summary>Sets every entry's scale at once, with no transition.</summary>
        protected void SetHighlightScales()
        {
            for (int i = 0; i < Count; i++)
            {
                this[i].SetInstantlyHighlightedValues(i == CurrentSelected);
            }
        }

        public virtual void Update()
        {
            if (Count > 0)
            {
                CurrentSelected = MathHelper.Clamp(CurrentSelected, 0, Count - 1);
                MenuEntry current = this[CurrentSelected], next = null;
                if (GameWorld.controller.ContainsAsBool(ActionType.SelectionUp))
                    next = current.UpperMenu;
                else if (GameWorld.controller.ContainsAsBool(ActionType.SelectionDown))
                    next = current.LowerMenu;
                else if (GameWorld.controller.ContainsAsBool(ActionType.SelectionLeft))
                    next = current.LeftMenu;
                else if (GameWorld.controller.ContainsAsBool(ActionType.SelectionRight))
                    next = current.RightMenu;
                if (next != null && IndexOf(next) >= 0)
                {
                    CurrentSelected = IndexOf(next);
                    GameWorld.audioManager.PlaySound(false, SoundType.MenuScroll, .35f);
                }
                // Entries are updated by index, so an action that rebuilds the menu ends the loop.
                for (int i = 0; i < Count; i++)
                {
                    this[i].Update(i == CurrentSelected);
                }
            }
            if (actions != null)
            {
                foreach (MenuAction action in actions)
                {
                    if (action != null)
                        action.TryRunDelegate(false);
                }
            }
        }

        public void Draw()
        {
            foreach (MenuEntry entry in this)
            {
                entry.Draw(position);
            }
        }
    }
}
