/*
 * Plays a sprite-sheet animation that steps through frames over game-clock time, counts completed
 * loops and draws the current frame in several ways. Update either advances the frame and records
 * the state in an AnimationBacktrackStateManager, or, while TimeBacktracker is active, restores
 * recorded states instead. Start must be called before frames advance, and Cycles limits how many
 * loops play. Draw reads the current frame's texture, clip rectangle and origin from
 * TextureStatic, or from OverlayPainter for painted bodies.
 */
#region Using Directives


using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

using TheBridge.Clock;
using TheBridge.OverlayPainting;
using TheBridge.LevelObjects.PhysicalObjects;

#endregion

namespace TheBridge.Rendering
{
    class Animation
    {
        /// <summary>
        /// Number of full loops to play; IsActive is false once currentCycles reaches it.
        /// </summary>
        public int Cycles;
        public int currentCycles;

        public Vector2 Position;
        public float Rotation;

        public int Frames;
        public int CurrentIndex;

        public ImageType imageType;

        /// <summary>
        /// Game-clock time of the last frame change; Update compares it against Speed.
        /// </summary>
        private long lastSwitch = 0;
        private long speed;

        public bool start;

        private readonly AnimationBacktrackStateManager previousStates;

        private bool reversed;

        public Animation(Vector2 position, float rotation, long speed, ImageType image, int frames, int cycles)
        {
            this.Position = position;
            this.Rotation = rotation;
            this.Speed = speed;
            this.imageType = image;
            this.Frames = frames;
            // An animation starts inactive; Start must be called before frames advance.
            this.lastSwitch = GameClock.Now;
            this.CurrentIndex = 0;

            this.Cycles = cycles;
            this.currentCycles = 0;

            this.start = false;
            this.previousStates = new AnimationBacktrackStateManager(this);
        }

        /// <summary>
        /// A negative value plays frames backwards at the magnitude's rate, so -100 stores 100 with
        /// reversed set. Zero also sets reversed, with a speed of 0.
        /// </summary>
        public long Speed
        {
            get { return this.speed; }
            set
            {
                if (value > 0)
                {
                    this.speed = value;
                    reversed = false;
                }
                else
                {
                    this.speed = -value;
                    reversed = true;
                }
            }
        }

        /// <summary>
        /// Setting Cycles to 0 as well keeps IsActive false until Cycles is assigned again.
        /// </summary>
        public void ResetCycles()
        {
            this.currentCycles = 0;
            this.Cycles = 0;
        }

        public void Start()
        {
            this.start = true;
            // Resetting the timestamp makes the first frame stay for a full Speed interval after
            // Start.
            this.lastSwitch = GameClock.Now;
        }

        public bool IsActive()
        {
            return start && this.currentCycles < this.Cycles;
        }

        public void Update()
        {
            Update(false);
        }

        public void Update(bool ignoreBacktrackStates)
        {
            // Passing true advances and records the state even while time is being rewound.
            if (!TimeBacktracker.IsActive()||ignoreBacktrackStates)
            {
                if (this.IsActive())
                {
                    // The check is strict, so a frame stays on screen for more than Speed clock
                    // units.
                    if (this.lastSwitch + this.Speed < GameClock.Now)
                    {
                        if (reversed)
                        {
                            // Adding Frames keeps the operand non-negative: with index 0 and 4
                            // frames this gives 3.
                            this.CurrentIndex = (this.CurrentIndex + this.Frames - 1) % this.Frames;
                        }
                        else
                        {
                            this.CurrentIndex = (this.CurrentIndex + 1) % this.Frames;
                        }
                        this.lastSwitch = GameClock.Now;
                        // A loop counts whenever the index returns to 0, going either way: with 4
                        // frames that is every 4 switches.
                        if (CurrentIndex == 0) { this.currentCycles += 1; }
                    }
                }
                // A state is pushed on every unrewound update, including inactive ones.
                previousStates.Push();
            }
            else
            {
                previousStates.PopAndSet();
            }
        }

        public void Draw(Vector2 offset, float transparency, float scale, float layerDepth)
        {
            Drawer.Draw(TextureStatic.Get(imageType, CurrentIndex), this.Position + offset, TextureStatic.GetClipRectangle(imageType, CurrentIndex), Color.White * transparency, Rotation, TextureStatic.GetOrigin(imageType, CurrentIndex), scale, SpriteEffects.None, layerDepth);
        }

        public void Draw(float transparency, float scale, float layerDepth)
        {
            Drawer.Draw(TextureStatic.Get(imageType, CurrentIndex), this.Position, TextureStatic.GetClipRectangle(imageType, CurrentIndex), Color.White * transparency, Rotation, TextureStatic.GetOrigin(imageType, CurrentIndex), scale, SpriteEffects.None, layerDepth);
        }

        public void Draw(float scale, float layerDepth, DynamicBody bodyForOverlayPainter)
        {
            Draw(scale,layerDepth,bodyForOverlayPainter,1.0f);
        }

        public void Draw(float scale, float layerDepth, DynamicBody bodyForOverlayPainter,float transparency)
        {
            // A null clip draws the whole painted texture, and the origin comes from the overlay
            // mask image.
            Drawer.Draw(OverlayPainter.GetTexture(bodyForOverlayPainter, imageType, CurrentIndex), this.Position, null, Color.White * transparency, Rotation, TextureStatic.GetOrigin(OverlayPainter.masks[(int)imageType], CurrentIndex), scale, SpriteEffects.None, layerDepth);
        }
    }
}
