/*
 * A menu entry that shows and changes the sound or music volume. The constructor makes sure its
 * actions include a left, a right and a select action, each bound to a VolumeControlDelegate for
 * the same volume, with left lowering it and right and select raising it. Each Update compares the
 * volume to the last value shown, rebuilds the text and its particle text when it differs, and
 * treats a new touch on the entry as one run of the first action.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using TheBridge.GameElements;
using TheBridge.Input.Enums;
using TheBridge.Menus.MenuDelegates;
using TheBridge.Input;

namespace TheBridge.Menus
{
    class NumericControlMenuEntry : MenuEntry
    {
        private readonly bool isSound;
        /// <summary>
        /// Last volume shown; -1 until the first Update, so that call always builds the text.
        /// </summary>
        private float previousValue;
        /// <summary>
        /// Highest touch index already handled, so each touch triggers the first action once.
        /// </summary>
        private int previousMaxTouchIndex;

        /// <summary>
        /// The base text is number followed by " - 10"; the first Update replaces it, since -1
        /// differs from any volume.
        /// </summary>
        public NumericControlMenuEntry(string number, MenuAction[] actions, bool isSound, Vector2 position)
            : base(number + " - 10", actions, position)
        {
            this.isSound = isSound;
            // With no actions given, only SelectionRight (raise) at index 0 and SelectionLeft
            // (lower) at index 1 are created; this path adds no Select action.
            if (this.actions == null)
            {
                this.actions = new MenuAction[2];
                this.actions[0] = new MenuAction(ActionType.SelectionRight,
                                      new VolumeControlDelegate(isSound, true));
                this.actions[1] = new MenuAction(ActionType.SelectionLeft, new VolumeControlDelegate(isSound, false));
            }
            else
            {
                /*
                 * Modify actions so that left/right selections are factored in
                 * For instance, traditional mixed menus use Select delegate to trigger change
                 */
                bool selectAction = false, rightAction = false, leftAction = false;
                // Each right, select or left action is replaced at the same index by a volume
                // delegate of that type, so a delegate passed in for those types is dropped; other
                // types and null slots stay.
                for (int i = 0; i < actions.Length; i++)
                {
                    if (actions[i] != null)
                    {
                        if (actions[i].actionType == ActionType.SelectionRight)
                        {
                            rightAction = true;
                            this.actions[i] = new MenuAction(ActionType.SelectionRight,
                                                             new VolumeControlDelegate(isSound, true));
                        }
                        if (actions[i].actionType == ActionType.Select)
                        {
                            selectAction = true;
                            this.actions[i] = new MenuAction(ActionType.Select,
                                                             new VolumeControlDelegate(isSound, true));
                        }
                        if (actions[i].actionType == ActionType.SelectionLeft)
                        {
                            leftAction = true;
                            this.actions[i] = new MenuAction(ActionType.SelectionLeft,
                                                             new VolumeControlDelegate(isSound, false));
                        }
                    }
                }

                if (!leftAction || !rightAction || !selectAction)
                {
                    // Missing types are added after the given actions in the order left, right,
                    // select; e.g. an array holding only a Select action grows to length 3, with
                    // left at index 1 and right at index 2.
                    int bound = actions.Length + (leftAction ? 0 : 1) + (rightAction ? 0 : 1) + (selectAction ? 0 : 1);
                    MenuAction[] more = new MenuAction[bound];
                    for (int i = 0; i < actions.Length; i++)
                        more[i] = actions[i];
                    if (!leftAction)
                        more[actions.Length] = new MenuAction(ActionType.SelectionLeft,
                                                              new VolumeControlDelegate(isSound, false));
                    if (!rightAction)
                        more[actions.Length + (leftAction ? 0 : 1)] = new MenuAction(ActionType.SelectionRight,
                                                                                     new
                                                                                         VolumeControlDelegate(isSound,
                                                                                                               true));
                    if (!selectAction)
                        more[actions.Length + (leftAction ? 0 : 1) + (rightAction ? 0 : 1)] = new MenuAction(ActionType.Select,
                                                                                     new
                                                                                         VolumeControlDelegate(isSound,
                                                                                                               true));
                    this.actions = more;
                }
            }
            previousValue = -1;
            // Taken at construction, so a touch already recorded when the entry is built is not
            // treated as a press.
            previousMaxTouchIndex = GameWorld.controller.TouchManager.GetMostRecentIndex();
        }

		public override void Update(bool highlighted)
        {
            bool update = false;
            if (isSound)
            {
                // Exact float comparison, so any change in the volume, however small, rebuilds the
                // text.
                if (GameWorld.audioManager.SoundVolume != previousValue)
                {
                    // Shows the volume as a 0 to 10 count; e.g. 0.70000005 times 10 rounds to 7.
                    Text = StringManager.GetString(Phrase.SoundVolume) + " - " + ((int)Math.Round(GameWorld.audioManager.SoundVolume * 10f)).ToString();
                    previousValue = GameWorld.audioManager.SoundVolume;
                    update = true;
                }
            }
            else
            {
                if (GameWorld.audioManager.MusicVolume != previousValue)
                {
                    Text = StringManager.GetString(Phrase.MusicVolume) + " - " + ((int)Math.Round(GameWorld.audioManager.MusicVolume * 10f)).ToString();
                    previousValue = GameWorld.audioManager.MusicVolume;
                    update = true;
                }
            }
            if (update)
            {
                // The old particle text is cleared before the new text is added at the highlighted
                // scale.
                particles.ClearText();
				particles.AddText(Text, Vector2.Zero, HighlightedScale, true, false);
            }
            int newMaxTouchIndex;
            // The touch index is read only while the entry is touched, and the action runs only
            // when that index exceeds the last one handled, so holding a touch does not repeat it.
            if (IsBeingTouched() && (newMaxTouchIndex = GameWorld.controller.TouchManager.GetMostRecentIndex()) >
                previousMaxTouchIndex)
            {
                previousMaxTouchIndex = newMaxTouchIndex;
                // In the layout built when no actions were given, index 0 is SelectionRight, so a
                // tap raises the volume and wraps from 1 to 0.
                actions[0].TryRunDelegate(true);
            }
			// Runs after the text update, so the base sees the current text.
			base.Update(highlighted);
		}
    }
}
