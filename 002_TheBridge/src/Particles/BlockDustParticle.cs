using System;
using TheBridge.Clock;
using TheBridge.Rendering;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TheBridge.Particles
{
    /// <summary>Contains state data for the block smash dust particle system.</summary>
    class BlockDustParticle
    {
        #region Data

        public bool Flip;
        public float FloorLayerDepth;
        public int Index;
        public Vector2 InitialBodyPosition;
        public Vector2 InitialDustPosition;
        public float LayerDepth;
        public Vector2 Position;
        public long ResetBTTime;
        public float SmashForce;
        public float speed;
        public Vector2 velocityDirection;

        #endregion

        #region Constructor

        /// <summary>Constructor for the block dust particles.</summary>
        /// <param name="index">Initial particle index.</param>
        /// <param name="floorLayerDepth">z-order used when the particle is drawn on the floor layer. Less in value = more on top.</param>
        public BlockDustParticle(int index, float floorLayerDepth)
        {
            Index = index;
            Flip = false;
            FloorLayerDepth = floorLayerDepth;
        }

        #endregion

        #region Logic Methods

        /// <summary>Resets the particle during an upcoming update duration (DT).</summary>
        /// <param name="position">Where the particle should spawn.</param>
        /// <param name="bodyPosition">The position of the sticker that should spawn particles. (used for backtrack offsets)</param>
        /// <param name="speed">Speed of launch.</param>
        /// <param name="velocityDirection">To where the particle should launch.</param>
        /// <param name="smashForce">Multiplies this to the transparency.</param>
        /// <param name="resetTime">The backtrackable time this reset happens.</param>
        public void Reset(Vector2 position, Vector2 bodyPosition, float speed, Vector2 velocityDirection, float smashForce, long resetTime)
        {
            Position = position;
            InitialBodyPosition = bodyPosition;
            InitialDustPosition = position;
            this.velocityDirection = velocityDirection;
            this.speed = speed;
            SmashForce = smashForce;
            ResetBTTime = resetTime;
        }

        /// <summary>Updates the particle's state.</summary>
        public void Update()
        {
            // Rewinding to before the reset time zeroes SmashForce, which hides the particle in
            // Draw until the next Reset sets a new force.
            if (GameClock.BacktrackNow < ResetBTTime)
                SmashForce = 0;
        }

        #endregion

        #region Rendering

        /// <summary>Draws the particle.</summary>
        /// <param name="transparency">Transparency of the draw. (0-1)</param>
        /// <param name="bodyPosition">The position of the sticker that should spawn particles. (used for backtrack offsets)</param>
        /// <param name="color">Color of the particle.</param>
        /// <param name="offsets">The offsets to draw at.</param>
        /// <param name="thisIsDeathball">Affects drawing in rare conditions.</param>
        public void Draw(float transparency, Vector2 bodyPosition, ref Color color, ref Vector2[] offsets, bool thisIsDeathball)
        {
            // Divisors for the fade and travel curves. The fade lasts 5,000,000 clock units after
            // ResetBTTime.
            const float im200 = 1f / 5000000;
            const float im1 = 1f / 25000;

            // This is backtrack time, so dt goes negative when time is rewound past the reset.
            float dt = GameClock.BacktrackNow - ResetBTTime;
            float sqrtInput = dt * im200;
            float u = 0;
            // u falls from 1 at dt=0 to 0 at dt=5,000,000; for example dt=2,500,000 gives
            // 2/1.5-1≈0.333. Outside that range u stays 0.
            if (sqrtInput >= 0 && sqrtInput <= 1)
                u = 2 / (sqrtInput + 1) - 1;

            float a = u * transparency * SmashForce;

            // With alpha at zero or below, or above 1, nothing is drawn. This covers expired,
            // rewound and zero-force particles.
            if (a <= 0 || a > 1)
                return;

            // For example, dt=2,500,000 and speed 1 give distance 100. The square root below turns
            // that into 10 units of travel.
            float distance = speed == 0 ? 0 : dt * im1 * Math.Abs(speed);

            // The sign of speed sets the direction along velocityDirection. The body term moves
            // the dust by however far the sticker has moved since the reset.
            Vector2 progPos = InitialDustPosition + velocityDirection * (float)Math.Sqrt(distance) * Math.Sign(speed) + (bodyPosition - InitialBodyPosition);

            // Spin grows with distance: 100 gives 10 radians.
            float rotation = distance * 0.1f;

            for (var i = 0; i < offsets.Length; i++)
            {
                bool flipResult = false;
                if (!thisIsDeathball)
                {
                    // Odd and even indices land on opposite layers, and Flip swaps which set goes
                    // to the floor layer. Deathball particles always use LayerDepth.
                    if (Flip == false && Index % 2 != 0 || Flip == true && Index % 2 == 0)
                        flipResult = true;
                }

                // Alpha is capped at 0.75 of a. Scale grows from 0.25 at u=1 to 0.3125 at u=0.
                Drawer.Draw(
                    TextureStatic.Get(ImageType.Smoke, 0),
                    progPos + offsets[i],
                    TextureStatic.GetClipRectangle(ImageType.Smoke, 0),
                    color * a * 0.75f,
                    rotation,
                    TextureStatic.GetOrigin(ImageType.Smoke, 0),
                    0.25f * (1.25f - u * 0.25f),
                    SpriteEffects.None,
                    flipResult ? FloorLayerDepth : LayerDepth);
            }
        }

        #endregion
    }
}
