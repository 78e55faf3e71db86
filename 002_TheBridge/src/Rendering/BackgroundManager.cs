/*
 * Draws a full-screen background image that drifts slightly against camera movement to give a
 * parallax effect. Update must run each frame to accumulate the camera's motion into an offset,
 * which Draw adds to the camera position. The drawn scale follows the camera's zoom only partly,
 * and the rotation undoes the camera's rotation. The most recently constructed background type is
 * kept in a static field.
 */
#region Using Statements

using TheBridge.Levels;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

#endregion

namespace TheBridge.Rendering
{
    class BackgroundManager
    {
        public static ImageType MostRecentBackground = ImageType.Backdrop;

        /// <summary>
        /// Fraction of the camera's movement by which the background shifts the other way.
        /// </summary>
        private const float Parallax = 0.05f;

        private readonly Level level;

        private ImageType background;

        private Vector2 center;

        private Vector2 drawPosition;
        private Vector2 previousCameraPosition;

        private float relativeScale;

        public BackgroundManager(Level level, ImageType background, float scale)
        {
            this.relativeScale = scale;
            this.level = level;
            this.background = background;

            // Starts at zero, so the first Update shifts the offset by 5% of the camera's whole
            // initial position.
            this.previousCameraPosition = new Vector2();
            this.center = new Vector2(960, 540);
            this.drawPosition = Vector2.Zero;
            MostRecentBackground = this.background;
        }

        public BackgroundManager(Level level, ImageType background) : this(level, background, 1.15f)
        {
            
        }

        public void Update()
        {
            // A camera move of +100 in x lowers the offset by 5, so on screen the background
            // drifts 5 units against the motion.
            this.drawPosition -= (this.level.camera.Position - this.previousCameraPosition) * Parallax;
            this.previousCameraPosition = this.level.camera.Position;
        }

        public void Draw()
        {
            if (this.background == ImageType.Blank)
            {
                return;
            }

            // With the default 1.15 and a camera scale of 2, this gives 1.15 × 1.06 ≈ 1.219, which
            // is then divided by 2 to about 0.61. Zoom therefore changes the background's apparent
            // size only a little.
            var scale = this.relativeScale*(0.1f*this.level.camera.Scale + 0.86f);

            // Drawing at the camera position plus the offset keeps the background fixed to the
            // view, apart from the parallax drift.
            Drawer.Draw(TextureStatic.Get(this.background), 
                        this.drawPosition + this.level.camera.Position,
                        TextureStatic.GetClipRectangle(this.background,0), Color.White, 
                        -this.level.camera.GetTransformedRotation(0.0f),
                        TextureStatic.GetOrigin(this.background,0),
                        scale / this.level.camera.Scale,
                        SpriteEffects.None,
                        0.00001f);
        }
    }
}
