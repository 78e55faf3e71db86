/*
 * Menu entry for choosing a language from StringManager.Languages. The static CurrentSelected is
 * the shared pending choice: ToggleSelectedLanguageDelegate moves it, MakeSelectedLanguageDelegate
 * applies it, and this entry rebuilds its label whenever it changes. A touch steps forward and
 * applies at once.
 */
using Microsoft.Xna.Framework;
using TheBridge.Audio.Enums;
using TheBridge.GameElements;
using TheBridge.Input;
using TheBridge.Input.Enums;
using TheBridge.Menus.MenuDelegates;

namespace TheBridge.Menus
{
    class LanguageControlMenuEntry : MenuEntry
    {
        /// <summary>
        /// Static, so it is shared by every instance and by the delegates.
        /// </summary>
        public static int CurrentSelected;
        private int previouslySelected;
        private bool previouslyBeingTouched;

        public LanguageControlMenuEntry(Vector2 position) : base(StringManager.RemoveRomanceAccents(StringManager.GetString(Phrase.Language) + " - " + StringManager.Languages[CurrentSelected]), new[] { new MenuAction(ActionType.Select, new MakeSelectedLanguageDelegate()), new MenuAction(ActionType.SelectionRight, new ToggleSelectedLanguageDelegate(true)), new MenuAction(ActionType.SelectionLeft, new ToggleSelectedLanguageDelegate(false)) }, position)
        {
            CurrentSelected = StringManager.CurrentLanguageIndex;
            previouslySelected = CurrentSelected;
            // The base constructor built its label before CurrentSelected was synced to the active
            // language, so the label is rebuilt here.
            CreateText();
            // Taken at creation so that a touch already held doesn't fire straight away.
            previouslyBeingTouched = IsBeingTouched();
        }

        private void CreateText()
        {
            Text = StringManager.RemoveRomanceAccents(StringManager.GetString(Phrase.Language) + " - " + StringManager.Languages[CurrentSelected]);
            particles.ClearText();
            particles.AddText(Text, Vector2.Zero, HighlightedScale, true, false);
        }


        public override void Update(bool highlighted)
        {
            // Once this entry loses focus without touch input, the pending choice falls back to
            // the active language, dropping any browsing that was never applied.
            if (!highlighted && !PCIntegrator.IsUsingTouch()) CurrentSelected = StringManager.CurrentLanguageIndex;
            if (previouslySelected != CurrentSelected)
            {
                previouslySelected = CurrentSelected;
                CreateText();
            }

            if (IsBeingTouched())
            {
                // Fires only on the first frame of a touch, advancing one language and applying
                // it.
                if (!previouslyBeingTouched)
                {
                    previouslyBeingTouched = true;
                    new ToggleSelectedLanguageDelegate(true).Run();
                    new MakeSelectedLanguageDelegate().Run();
                }
            }
            else previouslyBeingTouched = false;

            base.Update(highlighted);
        }
    }
}
