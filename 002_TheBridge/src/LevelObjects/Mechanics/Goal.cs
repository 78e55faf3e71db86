/*
 * Implements a level exit door. Each Update it syncs its lock animations and animates a randomly
 * chosen sketch frame. It lets the player enter when every lock is open or the last key is flying
 * in, and plays error feedback otherwise. Entering puts the player into EnteringDoorway and starts
 * a fade; in later Updates, once the fade is halfway, the goal nearest the player switches to
 * nextLevel. IsPlayerAtDoor serves entry, error and button logic, and also records when the player
 * first arrived, which times the button fade-in. Static fields hold timestamps shared by all
 * goals, so popups and sounds are throttled across doors.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TheBridge.Rendering;
using TheBridge.GameElements;
using TheBridge.Levels;
using TheBridge.Levels.Enums;
using TheBridge.LevelObjects.PhysicalObjects;
using TheBridge.LevelObjects.Mechanics.Enums;
using TheBridge.Mathematics;
using TheBridge.Clock;
using TheBridge.Storage;
using TheBridge.Levels.Hub;
using TheBridge.Screens;
using TheBridge.Input;
using TheBridge.Input.Enums;
using TheBridge.Audio.Enums;


namespace TheBridge.LevelObjects.Mechanics
{
    class Goal : LevelObject
    {
        /// <summary>
        /// When set, Reset ends by calling ForceLockOpenOrClosed on every lock.
        /// </summary>
        public bool ForcedLockOpenOrClosedOnReset = false;

        public Player targetPlayer;
        /// <summary>
        /// Squared radius for the at-door test; 5800 means the player's body must be within about
        /// 76 units of position.
        /// </summary>
        public float EnterDistanceSquared;
        /// <summary>
        /// Maximum angle in radians between the door's and the player's rotation, accepted on both
        /// sides of the 2π wrap.
        /// </summary>
        public float EnterAngle;
        /// <summary>
        /// Animated alpha of the button prompt, multiplied by Transparency when drawn.
        /// </summary>
        private tfloat tTransparency;
        public bool HasBeenOpened;
        /// <summary>
        /// When false, IsPlayerAtDoor reports false after its null checks, which blocks both
        /// entering and the error feedback.
        /// </summary>
        public bool CanDoorBeOpened;
        private ImageType doorImage;
        /// <summary>
        /// Lets the enter sound play on a press even when nextLevel is default and no switch
        /// follows.
        /// </summary>
        public bool PlayEnterDoorNoiseIfLevelIsNull;



        /// <summary>
        /// True only when every lock is open, so a goal with an empty lock list counts as open; the
        /// setter writes the same state to all locks, including the holder entry of multi-lock
        /// doors.
        /// </summary>
        public bool IsOpen { get { 
                for(int i = 0; i < GoalLocks.Count; i++) {
                    if (!GoalLocks[i].isOpen) return false;
                }
                return true;
            }
            set {
                for (int i = 0; i < GoalLocks.Count; i++) {
                    GoalLocks[i].isOpen = value;
                }
            }
        }

        /// <summary>
        /// Shared by all goals. It is set by the first door entry, or once Update sees the clock
        /// well past start outside the intro hub. Together with LastNeverOpenedDoorDTNow it ends
        /// the pulsing button hint in Draw.
        /// </summary>
        public static bool HasOpenedDoor = false;
        /// <summary>
        /// DTNow of the first door entry; starting at half of long.MaxValue keeps Draw's +30000000
        /// comparison far in the future without overflowing.
        /// </summary>
        public static long LastNeverOpenedDoorDTNow = long.MaxValue / 2;
        /// <summary>
        /// These static throttle timestamps mean a sound or popup from one door suppresses the same
        /// one from any other door for the interval.
        /// </summary>
        public static long LastDoorOpenSoundPlayedTime = 0;
        public static long LastOppositeInversionPopupTime = 0;
        public static long LastDoorLockedPopupTime = 0;

        /// <summary>
        /// Base interval, in GameClock units, for lock frame changes and for the sketch animation.
        /// </summary>
        public const long TimeBetweenLockFrames = 1000000L;
        /// <summary>
        /// True from construction when the door starts open, otherwise only after
        /// SetAllowAnimationTrue.
        /// </summary>
        public bool AllowDoorLockAnimation;

        private bool previouslyAllowedDoorLockAnimation;

        /// <summary>
        /// Picks the single lock's image at construction; Reset later re-derives it from Inverted
        /// or the first key.
        /// </summary>
        public bool InvertedLock;
        /// <summary>
        /// Selects a tutorial overlay drawn on the door: 0 draws none, 2 to 6 pick specific images,
        /// and any other value draws the space overlay.
        /// </summary>
        public int OverlayNumber;
        /// <summary>
        /// For two or four locks the last entry is the holder image, whose open state Update
        /// derives from the other entries.
        /// </summary>
        public List<GoalLockAnimation> GoalLocks;
        /// <summary>
        /// Gravity side of the door; the player must share it to enter, and otherwise gets the
        /// opposite-inversion popup.
        /// </summary>
        public bool Inverted;

        public List<Key> keys;
        public LevelTitle nextLevel;
        public int GoalLockIndexForKeyAssignment;

        /// <summary>
        /// Makes Reset push every lock to frame 12 only the first time it runs.
        /// </summary>
        private bool hasResetOnce;
        /// <summary>
        /// GameClock time of the next random change of currentSketchAnimation, a frame index into
        /// DoorSketchyAnimation.
        /// </summary>
        private long nextSketchAnimationFrameChange;
        private int currentSketchAnimation;
        /// <summary>
        /// Open state that every lock returns to on Reset.
        /// </summary>
        private readonly bool initiallyOpen;

        public Vector2 position;
        public float rotation;

        /// <summary>
        /// Set only by IsPlayerAtDoor(true) on arrival, and cleared by any failed distance, angle
        /// or state test; drives the button fades.
        /// </summary>
        private bool previouslyAtDoor;
        /// <summary>
        /// Time of the latest arrival; the near-long.MaxValue start value keeps TryShowXButton's
        /// +30000000 check from passing, or overflowing, before a first arrival.
        /// </summary>
        private long lastPlayerCloseTime;

        /// <summary>
        /// Overall alpha for every part this goal draws itself, and a factor on the button alpha.
        /// </summary>
        public float Transparency;

        /// <summary>
        /// The button sits 25 units from the door centre along the direction of (0, -25) turned by
        /// the door's rotation, so it keeps its side on a rotated door.
        /// </summary>
        private readonly Vector2 buttonImageOffset;
        /// <summary>
        /// GameClock time before which TryPlayErrorNoise stays silent for this door.
        /// </summary>
        private long nextErrorSound;

        /// <summary>
        /// DTNow when the player last entered; TrySwitchLevel keeps trying for 30000000 after it.
        /// </summary>
        public long enterDoorTime;

        /// <summary>
        /// Remembers that the enter input was already down, so holding it enters only once.
        /// </summary>
        private bool previousPressX;

        public bool NeverDrawShadow;


        /// <summary>
        /// The shorter constructors fill in: not inverted, one lock, and a zero offset for the
        /// lower lock of a two-lock door.
        /// </summary>
        public Goal(Level level, Vector2 position, float rotation, float layerDepth, LevelTitle nextLevel, ImageType imageType, bool isOpen) : this(level, position, rotation, layerDepth, nextLevel, imageType, isOpen, false)
        {

        }

        public Goal(Level level, Vector2 position, float rotation, float layerDepth, LevelTitle nextLevel, ImageType imageType, bool isOpen, bool inverted) : this(level, position, rotation, layerDepth, nextLevel, imageType, isOpen, inverted, 1)
        {

        }

        public Goal(Level level, Vector2 position, float rotation, float layerDepth, LevelTitle nextLevel, ImageType imageType, bool isOpen, bool inverted, int numberOfLocks)
            : this(level, position, rotation, layerDepth, nextLevel, imageType, isOpen, inverted, numberOfLocks, Vector2.Zero)
        {

        }

        /// <summary>
        /// numberOfLocks of 1, 2 or 4 builds one, three or five lock animations; any other count
        /// builds none.
        /// </summary>
        public Goal(Level level, Vector2 position, float rotation, float layerDepth, LevelTitle nextLevel, ImageType imageType, bool isOpen, bool inverted, int numberOfLocks, Vector2 topRightMiniLockOffset)
            : base(level, layerDepth)
        {
            targetPlayer = GameWorld.player;
            PlayEnterDoorNoiseIfLevelIsNull = true;
            GoalLockIndexForKeyAssignment = 0;

            EnterDistanceSquared = 5800;
            EnterAngle = 0.65f;

            InvertedLock = inverted;
            OverlayNumber = 0;
            this.doorImage = imageType;
            this.initiallyOpen = isOpen;
            previouslyAtDoor = false;
            this.nextLevel = nextLevel;
            lastPlayerCloseTime = long.MaxValue - 60000000L;
            this.tTransparency = new tfloat(0f);
            this.Inverted = inverted;

            buttonImageOffset = 25 * RotationHelper.AngleToVector2(RotationHelper.Vector2ToAngle(0f, -25f) + rotation);

            nextErrorSound = 0;

            NeverDrawShadow = false;

            this.position = position;
            this.rotation = rotation;
            previousPressX = false;

            currentSketchAnimation = 0;
            // The first sketch frame change waits one interval from construction.
            nextSketchAnimationFrameChange = GameClock.Now + TimeBetweenLockFrames;

            // A door built open may animate its locks at once; a closed one waits for
            // SetAllowAnimationTrue.
            AllowDoorLockAnimation = isOpen;
            previouslyAllowedDoorLockAnimation = AllowDoorLockAnimation;



            hasResetOnce = false;

            Transparency = 1f;
            keys = new List<Key>();
            GoalLocks = new List<GoalLockAnimation>();

            CanDoorBeOpened = true;

            HasBeenOpened = false;

            // Small depth offsets keep the lock and holder images in a fixed order relative to
            // each other and to the door.
            if (numberOfLocks == 1) {
                GoalLocks.Add(new GoalLockAnimation(this, isOpen, InvertedLock ? ImageType.SmallLockUpperInverted : ImageType.SmallLockLowerInverted, LayerDepth + 1e-6f));
            } else if (numberOfLocks == 2) {
                // Only the lower lock of a two-lock door takes topRightMiniLockOffset.
                GoalLocks.Add(new GoalLockAnimation(this, isOpen, ImageType.SmallLockLower, LayerDepth + 2e-6f, topRightMiniLockOffset));
                GoalLocks.Add(new GoalLockAnimation(this, isOpen, ImageType.SmallLockUpper, LayerDepth + 3e-6f));
                GoalLocks.Add(new GoalLockAnimation(this, isOpen, ImageType.SmallLockHolderTwo, LayerDepth + 1e-6f));
            } else if (numberOfLocks == 4) {
                GoalLocks.Add(new GoalLockAnimation(this, isOpen, ImageType.SmallLockLowerInverted, LayerDepth + 2e-6f));
                GoalLocks.Add(new GoalLockAnimation(this, isOpen, ImageType.SmallLockLower, LayerDepth + 2e-6f));
                GoalLocks.Add(new GoalLockAnimation(this, isOpen, ImageType.SmallLockUpper, LayerDepth + 3e-6f));
                GoalLocks.Add(new GoalLockAnimation(this, isOpen, ImageType.SmallLockUpperInverted, LayerDepth + 3e-6f));
                GoalLocks.Add(new GoalLockAnimation(this, isOpen, ImageType.SmallLockHolderFour, LayerDepth + 1e-6f));
            }
        }

        /// <summary>
        /// Restores the door's start state on a level restart: fades, flags, lock frames, lock open
        /// state and the single lock's image.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            nextErrorSound = 0;
            nextSketchAnimationFrameChange = 0;
            tTransparency.Set(0f);
            HasBeenOpened = false;
            CanDoorBeOpened = true;
            if (!hasResetOnce)
            {
                // the only time where we will look to close the locks (in addition to when the levels start)
                hasResetOnce = true;
                for (int i = 0; i < GoalLocks.Count;i++) {
                    GoalLocks[i].currentLockAnimationFrame = 12;
                }
            }

            for (int i = 0; i < GoalLocks.Count; i++) {
                GoalLockAnimation goalLock = GoalLocks[i];
                // Example: on a door built closed, a lock at frame 5 goes back to 12 and is due
                // for a change at once. A lock already at 0, or any lock of a door built open,
                // gets long.MaxValue and is not scheduled.
                if (goalLock.currentLockAnimationFrame != 0 && !initiallyOpen)
                {
                    goalLock.currentLockAnimationFrame = 12;
                    goalLock.nextLockAnimationFrameChange = 0;
                }
                else {
                    goalLock.nextLockAnimationFrameChange = long.MaxValue;
                }
                goalLock.isOpen = initiallyOpen;
                goalLock.previousStates.Clear();
            }

            // The holder of a multi-lock door starts closed and is forced into that state; a
            // single lock takes its image from the first key's inversion, or from the door's own
            // when there are no keys.
            if (GoalLocks.Count > 1) {
                GoalLocks[GoalLocks.Count - 1].isOpen = false;
                GoalLocks[GoalLocks.Count - 1].ForceLockOpenOrClosed();
            } else if (keys.Count > 0) {
                GoalLocks[0].imageType = keys[0].body.Inverted ? ImageType.SmallLockUpperInverted : ImageType.SmallLockLowerInverted;
            } else {
                GoalLocks[0].imageType = Inverted ? ImageType.SmallLockUpperInverted : ImageType.SmallLockLowerInverted;
            }
            previousPressX = false;

            enterDoorTime = 0;
            Transparency = 1f;
            if (ForcedLockOpenOrClosedOnReset) {
                ForceLockOpenOrClosed();
            }
        }

        /// <summary>
        /// Starts lock animation once and reports whether this call changed anything. Locks are
        /// staggered by 12 intervals each: lock 0 is due now, lock 1 after 12 intervals, lock 2
        /// after 24.
        /// </summary>
        public bool SetAllowAnimationTrue() {
            if (!AllowDoorLockAnimation)
            {
                AllowDoorLockAnimation = true;

                for (int i = 0; i < GoalLocks.Count; i++) {
                    GoalLocks[i].nextLockAnimationFrameChange = GameClock.Now + (12*i)*TimeBetweenLockFrames;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs once per frame. The holder is derived first so that IsOpen already includes it in
        /// this frame. Both button fades are requested before tTransparency.Update applies them,
        /// and the locks update last.
        /// </summary>
        public override void Update()
        {
            base.Update();

          
            // With several locks, the holder opens exactly when every other lock is open.
            if (GoalLocks.Count > 1) {
                bool allOpen = true;
                for (int i = 0; i < GoalLocks.Count - 1; i++) {
                    if (!GoalLocks[i].isOpen) {
                        allOpen = false;
                        break;
                    }
                }
                GoalLocks[GoalLocks.Count - 1].isOpen = allOpen;
            }
            
            previouslyAllowedDoorLockAnimation = AllowDoorLockAnimation;

            //If we're at the right time, change animation frames
            if (GameClock.Now >= nextSketchAnimationFrameChange)
            {
                // Redraws until the frame differs from the previous one, so every change is
                // visible.
                int lastSketch = currentSketchAnimation;
                do
                {
                    //Get a new frame until we get a different frame than we were on last time
                    currentSketchAnimation = level.random.Next(TextureStatic.GetFrames(ImageType.DoorSketchyAnimation));
                } while (lastSketch == currentSketchAnimation);

                // Divides the interval by the backtrack speed; at speed 2 the frame changes every
                // half interval.
                nextSketchAnimationFrameChange = GameClock.Now + (long)(TimeBetweenLockFrames / TimeBacktracker.GetBacktrackSpeed());
            }



            // Outside the intro hub, once the clock passes 100000000 and the fade has finished,
            // the first-door hint counts as done.
            if (level.levelTitle != LevelTitle.HubWorldConfigurationIntro  && GameClock.Now > 100000000L  && GaussianSmoothing.IsDone()) {
                HasOpenedDoor = true;
            }

            for (int i = 0; i < GoalLocks.Count; i++) {
                GoalLocks[i].TryPlaySound();
            }

            // Entry also works while the last key is still flying into the lock, so the player
            // need not wait for that animation.
            if (IsOpenOrKeyInTransition()) TryEnterDoorway();

            // Switching is suspended while time is being rewound.
            if (!TimeBacktracker.IsActive()) TrySwitchLevel();

            if (IsOpenOrKeyInTransition())
            {
                TryShowXButton();
            }

            //Hide the 'x' button if player not around anymore
            if (!IsPlayerAtDoor(false))
            {
                // IsPlayerAtDoor just cleared previouslyAtDoor unless it returned at a null or
                // CanDoorBeOpened check, so this fade-out normally starts whenever no transition
                // is running.
                if ((previouslyAtDoor && tTransparency.Value == 1f) || !previouslyAtDoor)
                {
                    if (!tTransparency.IsTransitioning)
                    {
                        tTransparency.GoTo(0f, 2.0f, false, TransitionType.Cubic);
                    }
                }
            }

            tTransparency.Update();

            if(!TimeBacktracker.IsActive())
                TryPlayErrorNoise();

            for (int i = 0; i < GoalLocks.Count; i++) {
                GoalLocks[i].Update();
            }
        }

        /// <summary>
        /// True when all locks are open, or when some key is transitioning and every other key has
        /// been picked up. Example: with keys A and B, A flying to the door and B collected gives
        /// true; if B is still floating it gives false. A locked door with no keys gives false.
        /// </summary>
        private bool IsOpenOrKeyInTransition()
        {
            if (IsOpen) return true;

            for (int i = 0; i < keys.Count; i++)
            {
                Key key = keys[i];
                if (key != null && key.transitionPosition.IsTransitioning)
                {
                    
                    for (int j = 0; j < keys.Count; j++)
                    {
                        Key key2 = keys[j];
                        if (key2 != null && !key2.Equals(key) && !key2.HasBeenPickedUp)
                        {
                            //Some of the other keys are floating still, return false
                            return false;
                        }
                    }

	                //All other keys have been picked up, return true
                    return true;
                }
            }

            //Not open, nor any keys active or in transition
            return false;
        }

        /// <summary>
        /// Pushes every lock to its end state and records the current animation permission as
        /// already seen.
        /// </summary>
        public void ForceLockOpenOrClosed() {
            for (int i = 0; i < GoalLocks.Count; i++) {
                GoalLocks[i].ForceLockOpenOrClosed();
            }
            previouslyAllowedDoorLockAnimation = AllowDoorLockAnimation;
        }


        /// <summary>
        /// True when the door action is held, or on a touch tap within 90 units (compared squared
        /// as 8100) of this door. In two-player mode a tap near any of the helper's goals counts
        /// for every goal.
        /// </summary>
        private bool IsPlayerTryingToEnterDoor()
        {

           if(GameWorld.controller.ContainsAsBool(ActionType.DoorOrInvert))
           {
               return true;
           }
           else if (TwoPlayerHelper.Instance == null || TwoPlayerHelper.Instance.goals == null)
           {
               return GameWorld.controller.TouchManager.TapWithinRange(position, 90 * 90);
           }
           else
           {
               foreach(Goal g in TwoPlayerHelper.Instance.goals)
               {
                   if (GameWorld.controller.TouchManager.TapWithinRange(g.position, 90 * 90))
                       return true;
               }
               return false;
           }
           
        }

        /// <summary>
        /// Runs while the player stands at the door pressing the action but cannot enter, because
        /// the gravity side is wrong or no lock is open and no final key is in flight. The
        /// opposite-inversion popup shows at most once per 250000000 of DTNow, and the locked popup
        /// at most once per 150000000, both shared by all goals.
        /// </summary>
        private void TryPlayErrorNoise()
        {
            if (IsPlayerTryingToEnterDoor() && IsPlayerAtDoor(false))
            {
                // When the door is locked, the locked popup is chosen even if the inversion also
                // differs.
                if (Inverted != targetPlayer.body.Inverted || !IsOpenOrKeyInTransition())
                {
                    if (IsOpen && Inverted != targetPlayer.body.Inverted && GameClock.DTNow > LastOppositeInversionPopupTime + 250000000L)
                    {
                        LastOppositeInversionPopupTime = GameClock.DTNow;
                        List<Phrase> phrases = new List<Phrase>();
                        List<Vector2> positions = new List<Vector2>();
                        phrases.Add(Inverted ? Phrase.OppositeInversionInverted : Phrase.OppositeInversionNotInverted);
                        positions.Add(new Vector2(960f, 930f));
                        GameWorld.screens.Play(new TextOverlayScreen(TextOverlayScreen.ConvertPhraseListToStringList(phrases), positions, 100000000L, false));
                    }
                    else if (!IsOpen && GameClock.DTNow > LastDoorLockedPopupTime + 150000000L)
                    {
                        LastDoorLockedPopupTime = GameClock.DTNow;
                        List<Phrase> phrases = new List<Phrase>();
                        List<Vector2> positions = new List<Vector2>();

                        phrases.Add(Phrase.EnterDoorErrorLocked);
                        positions.Add(new Vector2(960f, 930f));

                        GameWorld.screens.Play(new TextOverlayScreen(TextOverlayScreen.ConvertPhraseListToStringList(phrases), positions, 50000000L, false));
                    }
                    // The error sound has its own per-door limit of one per 10000000 of GameClock
                    // time.
                    if (GameClock.Now >= nextErrorSound)
                    {
                        level.camera.PlaySpatialSound(false, position, SoundType.DoorError, 0.75f, -1f);
                        nextErrorSound = GameClock.Now + 10000000L;
                    }
                }
            }
        }

        /// <summary>
        /// Fades the button in once the player has stayed more than 30000000 since arriving; an
        /// arrival only counts when recorded by IsPlayerAtDoor(true), that is, with matching
        /// gravity.
        /// </summary>
        public void TryShowXButton()
        {
            if ((lastPlayerCloseTime + 30000000L) < GameClock.Now && previouslyAtDoor && !tTransparency.IsTransitioning && tTransparency.Value != 1f)
            {
                tTransparency.GoTo(1f, 2.0f, false, TransitionType.Cubic);
            }
        }

        /// <summary>
        /// Completes a door entry. It acts while the player is entering, or for 30000000 of DTNow
        /// after enterDoorTime, once the fade is halfway. It finds the goal closest to the player
        /// among the level's objects and the hub's World4Door. Only that goal records the win and
        /// switches, so several goals in one level cannot all switch.
        /// </summary>
        public void TrySwitchLevel()
        {
            if (targetPlayer == null)
                return;
            // A goal without a next level never switches.
            if (nextLevel == default(LevelTitle))
                return;

            if (targetPlayer.state == PlayerState.EnteringDoorway || (enterDoorTime + 30000000 > GameClock.DTNow)) {
                if (GaussianSmoothing.IsHalfway() && targetPlayer.body != null) {
                    float closestDistance = float.MaxValue;
                    Goal closestImportantDoor = this;

                    float dist;
                    if (level is HubWorld) {
                        dist = ((level as HubWorld).World4Door.position - targetPlayer.body.Position).LengthSquared();
                        if (dist < closestDistance) {
                            closestDistance = dist;
                            closestImportantDoor = (level as HubWorld).World4Door;
                        }
                    }

                    for (int i = 0; i < level.LevelObjects.Count; i++) {
                        LevelObject levelObject = level.LevelObjects[i];
                        if (levelObject is Goal) {
                            dist = ((levelObject as Goal).position - targetPlayer.body.Position).LengthSquared();
                            if (dist < closestDistance) {
                                closestDistance = dist;
                                closestImportantDoor = levelObject as Goal;
                            }
                        }
                    }

                    // Example: goals at squared distances 400 and 9000 both run this, but only the
                    // one at 400 switches.
                    if (closestImportantDoor.Equals(this)) {
                        LevelManager.RecordWinLevel(level.levelTitle);
                        LevelManager.SwitchToLevel(nextLevel);
                    }
                }
            }
        }

        /// <summary>
        /// Tests distance, facing and player state. With checkInverted it also needs matching
        /// gravity, and stamps the arrival time on the first true result. Any failure after the
        /// early returns clears previouslyAtDoor.
        /// </summary>
        public bool IsPlayerAtDoor(bool checkInverted) {
            if (targetPlayer == null)
            {
                return false;
            }
            if (targetPlayer.body == null) {
                return false;
            }

            if (!CanDoorBeOpened) {
                return false;
            }

            if (checkInverted && targetPlayer.body.Inverted != Inverted) {
                return false;
            }

            // Adding 6283.1853, a multiple of 2π, does not change the remainder. Example: door 0.1
            // and player 6.2 give 6.1, above 2π − 0.65 ≈ 5.63, so nearly equal directions across
            // the wrap still pass.
            float angleDifference = (Math.Abs(rotation - targetPlayer.body.Rotation) + 6283.1853f) % 6.2831853f;

            if ((position - targetPlayer.body.Position).LengthSquared() < EnterDistanceSquared)
            {
                if ((angleDifference < EnterAngle || angleDifference > 6.2831853f - EnterAngle))
                {
                    // Any player state other than these four fails the test.
                    if (targetPlayer.state == PlayerState.Idle || targetPlayer.state == PlayerState.Walking || targetPlayer.state == PlayerState.Trudging || targetPlayer.state == PlayerState.Waiting)
                    {
                        if (checkInverted && !previouslyAtDoor)
                        {
                            lastPlayerCloseTime = GameClock.Now;
                            previouslyAtDoor = true;
                        }

                        return true;
                    }
                }
            }


            previouslyAtDoor = false;
            return false;
        }

        /// <summary>
        /// Begins entry on a fresh press at the door. The press is edge-triggered through
        /// previousPressX, and the enter sound is limited to one per 5000000 of DTNow across all
        /// doors.
        /// </summary>
        private void TryEnterDoorway()
        {
            if (!IsPlayerAtDoor(true))
            {
                return;
            }
            if (TimeBacktracker.IsActive())
            {
                return;
            }
            if (targetPlayer == null)
            {
                return;
            }
            if (GameWorld.controller == null)
            {
                return;
            }
            if (targetPlayer.body == null)
            {
                return;
            }

            if (targetPlayer.state == PlayerState.EnteringDoorway || targetPlayer.state == PlayerState.Dying)
            {
                return;
            }

            if (targetPlayer.state == PlayerState.Idle || targetPlayer.state == PlayerState.Walking || targetPlayer.state == PlayerState.Trudging || targetPlayer.state == PlayerState.Waiting)
            {

                //If we're in a level independent of space, and we're holding a key, we don't want to progress, because we can still drop the key in this level.
                if (targetPlayer.intersectingRegions.WorldPoints.Count > 0)
                {
                    return;
                }


                if (IsPlayerTryingToEnterDoor())
                {
                    if (!previousPressX)
                    {
                        previousPressX = true;

                        if (nextLevel != default(LevelTitle) || PlayEnterDoorNoiseIfLevelIsNull)
                        {
                            if (GameClock.DTNow > LastDoorOpenSoundPlayedTime + 5000000L)
                            {
                                LastDoorOpenSoundPlayedTime = GameClock.DTNow;
                                level.camera.PlaySpatialSound(false, position, SoundType.DoorEnter, 1f, 0f);
                            }
                        }
                        // HasBeenOpened is set even when nextLevel is default and nothing else
                        // happens.
                        HasBeenOpened = true;

                        // Freezes the player and starts the fade; TrySwitchLevel finishes the
                        // switch once the fade is halfway, using enterDoorTime.
                        if (nextLevel != default(LevelTitle))
                        {
                            targetPlayer.state = PlayerState.EnteringDoorway;
                            targetPlayer.body.LinearVelocity = Vector2.Zero;
                            LevelManager.NextLevel = nextLevel;

                            // The first door ever entered stamps the time Draw uses to stop the
                            // button hint 30000000 later.
                            if (!HasOpenedDoor)
                            {
                                HasOpenedDoor = true;
                                LastNeverOpenedDoorDTNow = GameClock.DTNow;
                            }

                            GaussianSmoothing.SetFadeOut(0.75f);
                            LevelManager.TryFadeMusic(level.levelTitle);
                            enterDoorTime = GameClock.DTNow;
                        }
                    }
                }
                else
                {
                    // Releasing the input rearms the press.
                    previousPressX = false;
                }
            }
        }




        /// <summary>
        /// Parts are layered by offsets from LayerDepth: shadow −1e-6, sketch +3.3e-7, overlay
        /// +6.6e-7, locks +1e-6 to +3e-6, and button +0.001.
        /// </summary>
        public override void Draw()
        {
            //Don't draw things that are out of viewing range!
            if(!level.camera.IsInRange(ref position))
                return;
            


            // DoorwayInverted draws its fixed frame 0 and gets the sketch animation as a separate
            // layer; other door images use the sketch frame index directly.
            int currentFrame = doorImage == ImageType.DoorwayInverted ? 0 : currentSketchAnimation;
            Drawer.Draw(TextureStatic.Get(doorImage,currentFrame), position, TextureStatic.GetClipRectangle(doorImage,currentFrame), Color.White * Transparency, rotation, TextureStatic.GetOrigin(doorImage,currentFrame), .3f, SpriteEffects.None, LayerDepth);

            if (doorImage == ImageType.DoorwayInverted || doorImage == ImageType.DoorwayInvertedNoBricks)
            {
                Drawer.Draw(TextureStatic.Get(ImageType.DoorSketchyAnimation,currentSketchAnimation),position,TextureStatic.GetClipRectangle(ImageType.DoorSketchyAnimation,currentSketchAnimation),Color.White*Transparency, rotation, TextureStatic.GetOrigin(ImageType.DoorSketchyAnimation, currentSketchAnimation), .3f, SpriteEffects.None, LayerDepth + 3.3e-7f);   
            }

            if (OverlayNumber != 0) {
                // Mirrored screens use the Left variant of each overlay.
                ImageType overlayImageType = Drawer.MirrorScreen ? ImageType.SmallTutorialSpaceOverlayLeft : ImageType.SmallTutorialSpaceOverlayRight;

                if (OverlayNumber == 2) {
                    overlayImageType = Drawer.MirrorScreen ? ImageType.SmallTutorialGravityOverlayLeft : ImageType.SmallTutorialGravityOverlayRight;
                } else if (OverlayNumber == 3) {
                    overlayImageType = Drawer.MirrorScreen ? ImageType.SmallTutorialHelperShadowOverlayLeft : ImageType.SmallTutorialHelperShadowOverlayRight;
                } else if (OverlayNumber == 4) {
                    overlayImageType = Drawer.MirrorScreen ? ImageType.SmallTutorialHelperMapOverlayLeft : ImageType.SmallTutorialHelperMapOverlayRight;
                } else if (OverlayNumber == 5) {
                    overlayImageType = Drawer.MirrorScreen ? ImageType.SmallTutorialHelperRotationOverlayLeft : ImageType.SmallTutorialHelperRotationOverlayRight;
                } else if (OverlayNumber == 6) {
                    overlayImageType = Drawer.MirrorScreen ? ImageType.SmallTutorialHelperCombinationOverlayLeft : ImageType.SmallTutorialHelperCombinationOverlayRight;
                }
                Drawer.Draw(TextureStatic.Get(overlayImageType), position, TextureStatic.GetClipRectangle(overlayImageType, 0), Color.White * Transparency, rotation, TextureStatic.GetOrigin(overlayImageType, 0), .3f, SpriteEffects.None, LayerDepth + 6.6e-7f);   
            }

            for (int i = 0; i < GoalLocks.Count; i++) {
                GoalLocks[i].Draw();
            }

            // The button's alpha combines its own fade with the door's overall Transparency.
            float tempTransparency = tTransparency.Value * this.Transparency;
            // Until the first door is entered and for 30000000 after, an open door in the intro
            // hub pulses the button while world 1 is unfinished and dark worlds are off.
            // (cos(t/3000000) + 1)/2 swings between 0 and 1: t = 0 gives 1, and t ≈ 9424778 gives
            // 0.
            if (!HasOpenedDoor || GameClock.DTNow < LastNeverOpenedDoorDTNow + 30000000L)
            {
                if (IsOpen && (level.levelTitle == LevelTitle.HubWorldConfigurationIntro && !LevelTimesManager.HasCompletedWorld(1) && !GameWorld.EnableDarkWorlds))
                {
                    //change alpha
                    tempTransparency = (float)((Math.Cos(GameClock.Now / 3000000f) + 1) * 0.5f);
                }
            }

            //Draw the 'x' button near the door!
            if(tempTransparency != 0f)
                PCIntegrator.DrawAOrW(position + buttonImageOffset, tempTransparency, rotation, 0.7f, LayerDepth + 0.001f);

            // Only the Doorway and DoorwayInverted images get a shadow, and NeverDrawShadow turns
            // it off.
            if (doorImage == ImageType.Doorway || doorImage == ImageType.DoorwayInverted) {
                if (!NeverDrawShadow) {
                    Drawer.Draw(TextureStatic.Get(ImageType.DoorwayShadow), position, TextureStatic.GetClipRectangle(ImageType.DoorwayShadow, 0), Color.White * Transparency, rotation, TextureStatic.GetOrigin(ImageType.DoorwayShadow, 0), .3f, SpriteEffects.None, LayerDepth - 1e-6f);
                }
            }

            base.Draw();
        }
    }
}
