/*
 * Holds one raindrop's position, speed and timing; RaindropManager moves and draws it. A drop
 * falls along the given direction until a hit sets LastDropAngle, and it then shows a splash for a
 * single Draw. All times come from GameClock.BacktrackNow. When backtracking runs the clock back,
 * a drop that had aged out can return, and a drop whose creation lies in the future is flagged for
 * recycling.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TheBridge.Clock;
using TheBridge.Mathematics;
using TheBridge.Rendering;

namespace TheBridge.LevelObjects.Mechanics
{
    class Raindrop
    {
        /// <summary>
        /// Sentinel meaning the drop has not hit anything yet.
        /// </summary>
        const float NullLastDrop = float.MinValue;
        public long CreationTime;
        public float LastDropAngle;
        public float LayerDepth;
        public Vector2 Position;
        /// <summary>
        /// Holds -1 while the drop is visible; otherwise it is the time after which the drop may be
        /// recycled.
        /// </summary>
        public long RemovedTime;
        public float Speed;
        public bool CreatedDuringBacktracking;

        public Raindrop(Vector2 position, float speed, float LayerDepth)
        {
            Reset(position, speed, LayerDepth);
        }

        /// <summary>
        /// Pooled drops are reused through this method, so every field is set here.
        /// </summary>
        public void Reset(Vector2 position, float speed, float LayerDepth)
        {
            Position = position;
            CreationTime = GameClock.BacktrackNow;
            RemovedTime = -1;
            Speed = speed;
            LastDropAngle = NullLastDrop;
            this.LayerDepth = LayerDepth;
            CreatedDuringBacktracking = false;
        }

        public bool ShouldRecycleDrop()
        {
            // A drop can be recycled once its removal time has passed, or once the clock has been
            // rewound to before its creation.
            return (RemovedTime != -1 && RemovedTime < GameClock.BacktrackNow) || CreationTime > GameClock.BacktrackNow;
        }

        public const long AfterDeathWaitTime = 50000000;
        public const long MaxFallTime = 50000000;

        public void Update(ref Vector2 velocityDirection)
        {
            if (LastDropAngle == NullLastDrop)
            {
                Position += velocityDirection*Speed;
            }
            // After MaxFallTime of falling, the drop is hidden and becomes recyclable
            // AfterDeathWaitTime later.
            if (RemovedTime == -1 && GameClock.BacktrackNow > CreationTime + MaxFallTime)
            {
                RemovedTime = GameClock.BacktrackNow + AfterDeathWaitTime;
            }
            // If backtracking rewinds the clock to before the moment removal was scheduled, the
            // drop becomes visible again.
            if (RemovedTime != -1 && TimeBacktracker.IsActive() && RemovedTime > GameClock.BacktrackNow + AfterDeathWaitTime)
            {
                RemovedTime = -1;
            }
        }

        public void Draw(ref float rotation, ref bool useBlue)
        {
            if (RemovedTime != -1)
            {
                return;
            }
            // Speed doubles as size: a speed of 0.06 draws at a scale of about 0.92.
            float scale = Speed*15.384615f;
            if (LastDropAngle == NullLastDrop)
            {
                ImageType type = useBlue ? ImageType.WaterDropGlowBlue : ImageType.WaterDropGlow;
                Drawer.Draw(TextureStatic.Get(type), Position, TextureStatic.GetClipRectangle(type, 0), Color.White, rotation, TextureStatic.GetOrigin(type, 0), scale, SpriteEffects.None, LayerDepth);
            }
            else
            {
                ImageType type = useBlue ? ImageType.RipplesDropHit_Blue : ImageType.RipplesDropHit;
                ImageType type2 = useBlue ? ImageType.RipplesMovingOut_Blue : ImageType.RipplesMovingOut;

                Drawer.Draw(TextureStatic.Get(type), Position, TextureStatic.GetClipRectangle(type, 0), Color.White, rotation, TextureStatic.GetOrigin(type, 0), scale, SpriteEffects.None, LayerDepth);
                // The ripple ring turns with the surface angle and sits just above the splash in
                // layer depth.
                Drawer.Draw(TextureStatic.Get(type2), Position, TextureStatic.GetClipRectangle(type2, 0), Color.White, LastDropAngle, TextureStatic.GetOrigin(type2, 0), scale, SpriteEffects.None, LayerDepth + 0.00001f);
                // A splash shows for one Draw only. In normal play the drop is then hidden and
                // scheduled for recycling; during backtracking the hit is cleared so the drop
                // moves again.
                if (TimeBacktracker.IsActive())
                {
                    LastDropAngle = NullLastDrop;
                }
                else
                {
                    RemovedTime = GameClock.BacktrackNow + AfterDeathWaitTime;
                }
            }
        }
    }
}
