/*
 * Animates a lock drawn over a goal through 13 frames, from closed at frame 0 to fully open at
 * frame 12, and plays lock and unlock sounds. Callers change isOpen. TryPlaySound then notices the
 * change, plays the sound and schedules a frame step for now. Update then steps one frame per
 * interval toward the end that matches isOpen, and parks the schedule at long.MaxValue once it
 * gets there. Every Update also records or restores state through previousStates, so the lock
 * follows time backtracking.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TheBridge.Clock;
using TheBridge.GameElements;
using TheBridge.Rendering;
using TheBridge.Audio.Enums;
using TheBridge.LevelObjects.Mechanics.Enums;

namespace TheBridge.LevelObjects.Mechanics
{
    class GoalLockAnimation
    {
        /// <summary>
        /// Added to the goal position when drawing; it is zero unless the five-argument constructor
        /// supplies it.
        /// </summary>
        readonly Vector2 drawOffset;
        public float LayerDepth;
        /// <summary>
        /// Ranges from 0 to 12; Update and ForceLockOpenOrClosed clamp it to that range.
        /// </summary>
        public int currentLockAnimationFrame;
        public Goal goal;
        bool hasGottenTextureFromDraw;
        public bool hasPlayedInitialUnlockNoise, isOpen, previouslyOpen;
        public ImageType imageType;
        /// <summary>
        /// Clock time of the next frame step; long.MaxValue means the animation is at rest and
        /// Update leaves the frame alone.
        /// </summary>
        public long nextLockAnimationFrameChange;
        public GoalBacktrackStateManager previousStates;

        // Private data
        const int numLockAnimationFrames = 13;

        /// <summary>
        /// Runs the four-argument constructor first, then replaces the zero offset it set.
        /// </summary>
        public GoalLockAnimation(Goal goal, bool isOpen, ImageType imageType, float layerDepth, Vector2 drawOffset)
            : this(goal, isOpen, imageType, layerDepth)
        {
            this.drawOffset = drawOffset;
        }

        public GoalLockAnimation(Goal goal, bool isOpen, ImageType imageType, float layerDepth)
        {
            this.goal = goal;
            drawOffset = Vector2.Zero;
            // Starts at rest, so Update does not move the frame until TryPlaySound sees a change.
            nextLockAnimationFrameChange = long.MaxValue;
            currentLockAnimationFrame = (isOpen ? (numLockAnimationFrames - 1) : 0);
            this.imageType = imageType;
            this.isOpen = isOpen;
            // Because previouslyOpen starts true, a lock built closed counts as changed on the
            // first TryPlaySound call, while a lock built open does not.
            previouslyOpen = true;
            previousStates = new GoalBacktrackStateManager(this);
            LayerDepth = layerDepth;
            // An open lock starts with its noise treated as played; a closed one leaves it pending
            // so Update can fake a change for its first sound.
            hasPlayedInitialUnlockNoise = isOpen;
            hasGottenTextureFromDraw = false;
        }

        // Forces the lock to be open or closed, usually because backtracking is starting.
        public void ForceLockOpenOrClosed()
        {
            if (isOpen)
            {
                currentLockAnimationFrame = 12;
            }
            else
            {
                this.currentLockAnimationFrame = 0;
            }
            // Syncing previouslyOpen stops TryPlaySound from treating the forced state as a
            // change, and marking the noise played stops Update from faking one.
            this.previouslyOpen = isOpen;
            this.hasPlayedInitialUnlockNoise = true;
        }

        // Plays the open/close sounds based on if isOpen has changed.
        public void TryPlaySound()
        {
            if (previouslyOpen != isOpen) //if it's opening or closing then this is true, else false
            {
                previouslyOpen = isOpen;
                nextLockAnimationFrameChange = GameClock.Now; //updated to now so it starts updating next tick
                bool downstairs = GameWorld.screens.ContainsWorldHub();
                
                // LastDoorOpenSoundPlayedTime is static, so all goals share one throttle and a
                // second lock change inside the window stays silent. The timestamp is taken even
                // when the check below suppresses the sound.
                if (!downstairs && goal.AllowDoorLockAnimation && GameClock.DTNow > Goal.LastDoorOpenSoundPlayedTime + 1000000/*100ms*/)
                {
                    Goal.LastDoorOpenSoundPlayedTime = GameClock.DTNow;
                    if (!TimeBacktracker.IsActive() && GameWorld.player.state != PlayerState.Sleeping)
                    {
                        // Unlocking plays at full volume, locking at 0.4.
                        if (isOpen)
                        {
                            goal.level.camera.PlaySpatialSound(false, goal.position, SoundType.DoorUnlock, 1.0f, 0f);
                        }
                        else
                        {           
                            goal.level.camera.PlaySpatialSound(false, goal.position, SoundType.DoorLock, 0.4f, 0f);
                        }
                    }
                }
            }
        }

        // Updates the locks based off the current clock mode.
        public void Update() 
        {
            if (!TimeBacktracker.IsActive() && goal.AllowDoorLockAnimation && GameClock.Now >= nextLockAnimationFrameChange)
            {
                // For a pending noise, previouslyOpen is flipped so that TryPlaySound sees a
                // change and plays the sound for the current state. That call also resets the
                // schedule to now, which the next assignment overwrites.
                if (!hasPlayedInitialUnlockNoise)
                {
                    previouslyOpen = !isOpen;
                    this.TryPlaySound();
                    this.hasPlayedInitialUnlockNoise = true;
                }
                nextLockAnimationFrameChange = GameClock.Now + 1000000; //updates every 100ms
                if (isOpen)
                {
                    if (currentLockAnimationFrame >= 12) //12 is the last frame (0-based)
                    {
                        // Reaching an end stops further steps until the lock state changes again.
                        currentLockAnimationFrame = 12;
                        nextLockAnimationFrameChange = long.MaxValue;
                    }
                    else
                    {
                        currentLockAnimationFrame += 1;
                    }
                }
                else
                {
                    if (currentLockAnimationFrame <= 0)
                    {
                        currentLockAnimationFrame = 0;
                        nextLockAnimationFrameChange = long.MaxValue;
                    }
                    else
                    {
                        currentLockAnimationFrame -= 1;
                    }
                }
            }
            // Maintain state history even if we don't change.
            MaintainPreviousStates();
        }

        /// <summary>
        /// Pushes a snapshot on each tick of normal play and pops one back on each tick of
        /// backtracking, so the history moves one entry per tick. Nothing is recorded before the
        /// backtracker is initialized.
        /// </summary>
        void MaintainPreviousStates()
        {
            if (TimeBacktracker.HasInitiallized)
            {
                if (!TimeBacktracker.IsActive())
                {
                    previousStates.Push();
                }
                else
                {
                    previousStates.PopAndSet();
                }
            }
        }

        public void Draw()
        {
            // The first Draw fetches the frame-12 texture once, even though that frame is never
            // drawn.
            if (!hasGottenTextureFromDraw)
            {
                TextureStatic.Get(imageType, 12);
                hasGottenTextureFromDraw = true;
            }
            // Frame 12 is the fully open lock and is not drawn. Other frames are scaled by 0.3,
            // rotated with the goal and faded by its transparency.
            if (currentLockAnimationFrame != 12)
            {
                Drawer.Draw(TextureStatic.Get(imageType, currentLockAnimationFrame), goal.position + drawOffset, TextureStatic.GetClipRectangle(imageType, currentLockAnimationFrame), Color.White * goal.Transparency, goal.rotation, TextureStatic.GetOrigin(imageType, currentLockAnimationFrame), 0.3F, SpriteEffects.None, this.LayerDepth);
            }
        }
    }
}
