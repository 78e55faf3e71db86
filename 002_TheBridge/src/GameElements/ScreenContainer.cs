/*
 * Holds the stack of game screens, index 0 at the bottom and the last entry on top, and runs them
 * once per Update. Each Update first repairs the stack (pause state, screens beneath the lowest
 * level, text overlays), switches level once a queued switch reaches the smoothing midpoint,
 * removes disposed screens, adds the one screen queued by Play, then updates screens from the top
 * down. The skipNextUpdate flag is set when Kill, Add or Pause change the list, or by a screen
 * during its own Update, and makes that frame skip the per-screen updates. DrawLevels and
 * DrawMenus split the screens so each is drawn by exactly one of them.
 */
using System;
using System.Collections.Generic;
using TheBridge.Mathematics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TheBridge.Screens;
using TheBridge.Levels;
using TheBridge.Input;
using TheBridge.Input.Enums;
using TheBridge.Clock;
using TheBridge.Levels.Hub;
using TheBridge.Menus;
using TheBridge.Levels.Enums;
namespace TheBridge.GameElements {
    class ScreenContainer:List<GameScreen> {

        /// <summary>
        /// Pause adds a pause screen only while this is true.
        /// </summary>
        public bool AllowPause;
        public bool HasEverPaused;
        /// <summary>
        /// Set by Pause and cleared by Kill, but also recomputed at the start of each Update from
        /// whether a non-fading pause screen is present.
        /// </summary>
        public bool IsPaused;
        /// <summary>
        /// Cover-up opacity kept in 0..1 and stepped by .02 per Update, so going from 0 to 1 takes
        /// 50 Updates.
        /// </summary>
        public float PauseScreenCoverupTransparency;

        /// <summary>
        /// While true, Update waits for GaussianSmoothing.IsHalfway, then disposes every screen and
        /// switches to nextLevelTitle.
        /// </summary>
        private bool killOnFadeOut;
        private LevelTitle nextLevelTitle;

        /// <summary>
        /// If true when the per-screen loop is reached, that frame's screen updates are skipped;
        /// Update clears it afterwards.
        /// </summary>
        public bool skipNextUpdate;

        /// <summary>
        /// Refreshed to GameClock.DTNow on every Update while IsPaused.
        /// </summary>
        public long lastPauseTime;
        /// <summary>
        /// Only one screen can be pending, so a second Play before the next Update replaces the
        /// first.
        /// </summary>
        public GameScreen toAdd;

        // Constructor.
        public ScreenContainer(){
            lastPauseTime = 0;
            IsPaused = false;
            HasEverPaused = false;
            toAdd = null;
            skipNextUpdate = false;
            killOnFadeOut = false;
            PauseScreenCoverupTransparency = 0f;
            AllowPause = true;
        }
        /// <summary>
        /// The screen joins the list in the next Update, after disposed screens are removed, and
        /// that Update skips all screen updates.
        /// </summary>
        public void Play(GameScreen toAdd) {
            this.toAdd = toAdd;
            skipNextUpdate = true;
        }
        private void Add() {
            if (toAdd != null) {
                skipNextUpdate = true;
                Add(toAdd);
                toAdd = null;
            }
        }
        /// <summary>
        /// Walks backwards so a removal doesn't shift indices still to be visited. A disposed pause
        /// screen clears IsPaused only when no pause screen is queued and no other pause screen,
        /// even a disposed one, is still in the list.
        /// </summary>
        private void Kill() {
            for (int i = this.Count - 1; i >= 0; i--) {
                if (this[i].Disposed) {
                    if (this[i].IsPauseScreen) {
                        if (toAdd == null || !toAdd.IsPauseScreen) {
                            bool existsAnotherPauseScreen = false;
                            for (int j=0;j<Count;j++) {
                                if (i!=j && this[j].IsPauseScreen) {
                                        existsAnotherPauseScreen = true;
                                        break;
                                    }
                            }
                            if (existsAnotherPauseScreen == false) {
                                IsPaused = false;
                            }
                        }
                    }
                    skipNextUpdate = true;
                    Remove(this[i]);
                }
            }
        }
        public void KillOnFadeOutAndLaunchLevel(LevelTitle levelTitleNext) {
            nextLevelTitle = levelTitleNext;
            killOnFadeOut = true;
        }
        /// <summary>
        /// With a level switch pending, screens are disposed at once so the following Kill removes
        /// them all; otherwise each only begins a fade-out and stays in the list until Disposed is
        /// set.
        /// </summary>
        public void KillAll() {
            for(int i = 0; i < Count; i++){
                GameScreen screen = this[i];
                if (!killOnFadeOut) {
                    screen.BeginFadeOut();
                } else {
                    screen.Disposed = true;
                }
            }
        }

        /// <summary>
        /// Scans from the top, passing over overlay, level-over, hint and restarting screens.
        /// Example: [Level, TextOverlayScreen, LevelOverScreen] gives true, while [Level,
        /// PauseScreen] gives false because the pause screen is reached first.
        /// </summary>
        public bool HasLevelOnTopWithRegardsToBacktrackingRules() {
            for (int i = Count-1; i >=0; i--) {
                if (this[i] is Level) {
                    return true;
                } else if (!(this[i] is TextOverlayScreen) && !(this[i] is LevelOverScreen) && !(this[i] is TheVortexHintScreen) && !(this[i] is TheLoftHintScreen) && !(this[i] is RestartingScreen)) {
                    return false;
                }
            }
            return false;
        }
        public void Pause() {
            if (!IsPaused && GaussianSmoothing.IsDone() && StartScreen.HasStartedGame && AllowPause) {
                bool containsNonLevelOverPauseScreen = false;
                for (int i = 0; i < Count; i++) {
                    GameScreen screen = this[i];
                    // A pause screen that is already fading out doesn't block a new one, so
                    // pausing during its fade-out adds a second PauseScreen.
                    if (screen.IsPauseScreen && !screen.FadingOut) {
                        containsNonLevelOverPauseScreen = true;
                        break;
                    }
                }
                if (!containsNonLevelOverPauseScreen) {
                    PauseMenu.LastIndex = 0;
                    PauseOptionsMenu.LastIndex = 0;
                    // Added directly rather than through Play, so it is in the list immediately.
                    Add(new PauseScreen());
                    GameWorld.audioManager.PauseSounds();
                    GameWorld.audioManager.PlaySound(false, TheBridge.Audio.Enums.SoundType.MenuSelect,.35f);
                    skipNextUpdate = true;
                    IsPaused = true;
                    GC.Collect();
                }
            }
        }
        public bool ContainsLevel(){
            for (int i = 0; i < Count; i++)
            {
                GameScreen screen = this[i];
                // HubWorld screens don't count as levels here.
                if (screen is Level && screen is HubWorld == false) {
                    return true;
                }
            }
            return false;
        }
        public bool ContainsLevelOverScreenThatIsntFadingOut()
        {
            for (int i = 0; i < Count; i++)
            {
                GameScreen screen = this[i];
                if (screen is LevelOverScreen && screen.FadingOut == false)
                {
                    return true;
                }
            }
            return false;
        }
        public bool ContainsLoadingScreen()
        {
            for (int i = 0; i < Count; i++)
            {
                GameScreen screen = this[i];
                // Start and explosion screens count as loading screens for every caller of this
                // check.
                if (screen is LoadingScreen || screen is W3L2ExplosionScreen || screen is StartScreen)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// True only when the list holds no HubWorld, including when it is empty.
        /// </summary>
        public bool ContainsHintlessHubWorldConfiguration()
        {
            for (int i = 0; i < Count; i++)
            {
                GameScreen screen = this[i];
                HubWorld world = screen as HubWorld;
                if (world != null)
                {
                    return false;
                }
            }
            return true;
        }
        public bool ContainsWorldHub()
        {
            return ContainsWorldHub(true);
        }
        public bool ContainsWorldHub(bool includeChapterOverScreens)
        {
            for (int i = 0; i < Count; i++)
            {
                GameScreen screen = this[i];
                if (screen is World1Hub || screen is World2Hub || screen is World3Hub || screen is World4Hub || screen is TrialOverHallway)
                {
                    // With the flag false, hubs whose levelTitle is one of the four ...HubDone
                    // titles are passed over and the search goes on.
                    if (!includeChapterOverScreens)
                    {
                        Level level = screen as Level;
                        if (level.levelTitle == LevelTitle.World1HubDone || level.levelTitle == LevelTitle.World2HubDone || level.levelTitle == LevelTitle.World3HubDone || level.levelTitle == LevelTitle.World4HubDone)
                        {
                        }
                        else
                        {
                            return true;
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        public bool ContainsHub()
        {
            for (int i = 0; i < Count; i++)
            {
                GameScreen screen = this[i];
                if (screen is HubWorld)
                {
                    return true;
                }
            }
            return false;
        }
        public bool ContainsHallway()
        {
            for (int i = 0; i < Count; i++)
            {
                GameScreen screen = this[i];
                if (screen is Hallway)
                {
                    return true;
                }
            }
            return false;
        }
        public bool ContainsLevelWithCinematicsRunning(){
        if (GameWorld.player != null && GameWorld.player.level != null && GameWorld.player.level.camera != null && GameWorld.player.level.camera.cinematics != null && !GameWorld.player.level.camera.cinematics.IsDone())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Rebuilds IsPaused from the list on every Update, so changes made elsewhere last only
        /// until the next Update.
        /// </summary>
        private void MaintainPausedIntegrety() {

            IsPaused = false;

            bool containsLevel = false;
            for (int i = 0; i < Count; i++) {
                GameScreen screen = this[i];
                if (screen.IsPauseScreen && !screen.FadingOut) {
                    this.IsPaused = true;
                } else if (IsPaused && screen is Level) {
                    containsLevel = true; break;
                }
            }

            if (containsLevel) {
                for (int i = Count - 1; i >= 0; i--) {
                    if (this[i].IsPauseScreen) {
                        this.RemoveAt(i);
                    }
                }
            }

            // While GameClock.Now is below this threshold and no loading-type screen is present,
            // the cover-up is forced fully opaque.
            if (GameClock.Now < 10 * 1000 * 1000 && !ContainsLoadingScreen()) {
                PauseScreenCoverupTransparency = 1f;

            }else if (ContainsNonLevelOverMenu(false) &&
                ContainsNonPauseScreenThatNeedsCoveredUp() && ContainsFadingOutPauseScreenAndNotOneThatIsnt()==false) {
                    // Rises only while a pause screen exists, something needing cover-up is
                    // present, and not every pause screen is fading out.
                    PauseScreenCoverupTransparency += .02f;
            } else if (PauseScreenCoverupTransparency == 1f) {
                // Moves the value just below 1, so on the next frame, if the cover-up conditions
                // still fail, the .02 decrease branch is taken instead of this one.
                PauseScreenCoverupTransparency -= .0000001f;
            } else {
                PauseScreenCoverupTransparency -= .02f;
            }
            PauseScreenCoverupTransparency = MathHelper.Clamp(PauseScreenCoverupTransparency,0f,1f);
        }

        public bool ContainsNonPauseScreenThatNeedsCoveredUp() {
            // Checked before the list, so being on the bridge alone asks for the cover-up.
            if (HubWorld.IsPlayerOnTheBridge()) {return true;}
            for (int i = Count - 1; i >= 0; i--) {
                if (this[i] is LevelOverScreen) {return true;}
                if (this[i] is TheVortexHintScreen) { return true; }
                if (this[i] is TheLoftHintScreen) { return true; }
            }
            if (ContainsLoadingScreen()) { return true; }
            if (ContainsHallway()) { return true; }
            return false;
        }
        /// <summary>
        /// Any pause screen gives true; a text overlay does too, but only when countTextOverlay is
        /// set.
        /// </summary>
        public bool ContainsNonLevelOverMenu(bool countTextOverlay) {
            for (int i = Count - 1; i >= 0; i--) {
                if (this[i].IsPauseScreen) { return true; }
                else { if (countTextOverlay && this[i] is TextOverlayScreen) { return true; } }
            }
            return false;
        }
        public void Update() {

            #region integrety checks
            MaintainPausedIntegrety();
            MaintainLevelIntegrety();
            MaintainJustOneTextOverlayScreen();
            #endregion

            // KillAll reads killOnFadeOut, so the flag is cleared only after it; the screens it
            // disposes are removed by the Kill call below.
            if (killOnFadeOut && GaussianSmoothing.IsHalfway()) {
                KillAll();
                GameWorld.ResetLevelContent();
                killOnFadeOut = false;
                LevelManager.SwitchToLevel(nextLevelTitle);
                
            }
            //for each screen in this container (screen-container)
            Kill();
            Add();
            if (!skipNextUpdate) {
                bool fadedOut = false;
                // From the top, a screen is updated if it is fading out or no non-fading screen
                // has been seen yet. Example: [Level, PauseScreen] updates only the pause screen;
                // [Level, fading PauseScreen] updates both.
                for (int i = this.Count - 1; i >= 0; i--) {
                    // These bounds checks cover the list shrinking during a screen's Update.
                    if (i < this.Count && i>=0) {
                        if (this[i].FadingOut || !fadedOut) {
                            this[i].Update();
                            // Returning here also skips clearing the flag, so the next Update
                            // skips screen updates unless it is cleared earlier.
                            if (this.skipNextUpdate) { return; }
                        }
                    }
                    if (i < this.Count && i >= 0 && !this[i].FadingOut) {
                        fadedOut = true;
                    }
                }
            }
            skipNextUpdate = false;
            if (GameWorld.player != null) {
                // DontBacktrack is cleared once the Backtrack action is no longer reported by the
                // controller.
                if (!GameWorld.controller.ContainsAsBool(ActionType.Backtrack)) {
                    GameWorld.player.DontBacktrack = false;
                }
            }
            if (IsPaused) {
                lastPauseTime = GameClock.DTNow;
            }

        }

        /// <summary>
        /// True only when at least one pause screen exists and all of them are fading out; an empty
        /// list gives false.
        /// </summary>
        public bool ContainsFadingOutPauseScreenAndNotOneThatIsnt()
        {
            bool thirdCondition = false;
            for (int i = 0; i < Count; i++)
            {
                GameScreen screen = this[i];
                if (screen.IsPauseScreen)
                {
                    if (!screen.FadingOut)
                    {
                        return false;
                    }
                    else if (screen.FadingOut)
                    {
                        thirdCondition = true;
                    }
                }
            }
            return thirdCondition;
        }
        private void MaintainJustOneTextOverlayScreen() {
            bool maintainIntegrety = false;
            int numberOfTextOverlaysHave = 0;

            for (int i = 0; i < Count; i++) {
                GameScreen screen = this[i];
                if (screen is TextOverlayScreen) { numberOfTextOverlaysHave++; }

                // Text overlays are handled only while a pause, loading or explosion screen is
                // present.
                if (screen.IsPauseScreen || screen is LoadingScreen || screen is W3L2ExplosionScreen) {
                    maintainIntegrety = true;
                }
            }
            if (!maintainIntegrety) {return;}
            for (int i = 0; i < Count;i++) {
                GameScreen screen = this[i];
                // The count covers every overlay, so once each has begun fading out the loop stops
                // early.
                if (numberOfTextOverlaysHave <= 0) { break; }
                if (screen is TextOverlayScreen) {
                    if (!(screen as TextOverlayScreen).hasStartedManualFadeOut) {
                        screen.BeginFadeOut();
                        numberOfTextOverlaysHave--;
                    } else {
                        // An overlay already fading by hand gets an extra Update when a screen
                        // above it is neither fading nor disposed, since the main loop only
                        // reaches screens below the topmost non-fading one if they report
                        // FadingOut.
                        bool kill = false;
                        for (int j = Count-1; j >= 0; j--) {
                            if (this[j].Equals(screen)) {
                                break;
                            } else {
                                if (!this[j].FadingOut && !this[j].Disposed) {
                                    kill = true;
                                    break;
                                }
                            }
                        }

                        if (kill) {
                            screen.Update();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Marks every screen below the lowest Level as disposed. Example: [TextOverlayScreen,
        /// Level, PauseScreen] disposes the overlay, and the next Kill removes it.
        /// </summary>
        private void MaintainLevelIntegrety() {

            bool foundLevelAtIndex = false;
            int i = 0;
            for (; i < Count; i++) {
                if (this[i] is Level) {foundLevelAtIndex = true;break;}
            }

            if (foundLevelAtIndex) {
                for (int j = 0; j < i; j++) {
                    this[j].Disposed = true;
                }
            }
        }
        public void DrawLevels() {
            // Nothing is drawn here while a credits screen on top is fully opaque.
            if (Count > 0) {
                CreditsScreen screen = this[Count - 1] as CreditsScreen;
                if (screen != null && screen.transparency.Value == 1) { return; }
            }
            for (int i = 0; i < Count; i++)
            {
                GameScreen screen = this[i];
                // Overlays are drawn here only when DrawWithEffect is set; DrawMenus uses the
                // inverse test, so each overlay is drawn exactly once.
                if (screen is Level | (TextOverlayScreen.DrawWithEffect && screen is TextOverlayScreen))
                {
                    screen.Draw();
                }
            }
        }
        public void DrawMenus() {
            for (int i = 0; i < Count; i++) {
                GameScreen screen = this[i];
                if (screen is Level == false) {
                    if (!TextOverlayScreen.DrawWithEffect || screen is TextOverlayScreen == false) {
                        screen.Draw();
                    }
                }
            }
        }
    }
}
