/*
 * Draws a decorative aura at a fixed position as two sprites rotating in opposite directions.
 * Their angle comes from GameClock.BacktrackNow, and the first sprite sits 0.00001 below the
 * object's layer depth.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

using TheBridge.Cameras;
using TheBridge.Clock;
using TheBridge.GameElements;
using TheBridge.LevelObjects.PhysicalObjects;
using TheBridge.Levels;
using TheBridge.Mathematics;
using TheBridge.Rendering;

namespace TheBridge.LevelObjects.SceneryObjects
{
   class Aura : LevelObject
    {
      #region Fields

      readonly Vector2 position;

      #endregion

      #region Constructor

      public Aura (Level level, float layerDepth, Vector2 position)
         : base (level, layerDepth)
      {
         this.position = position;
      }

      #endregion

      #region Private Methods

      long GetCurrentTicks ()
      {
         // Scaling by 1200 gives one full turn in GetAngle for every 30,000,000 units of
         // BacktrackNow (36,000,000,000 / 1200).
         return (long) (GameClock.BacktrackNow * 1200f);
      }

      #endregion

      #region Public Methods

      public float GetAngle()
      {
         // Worked example: BacktrackNow of 7,500,000 gives 9,000,000,000 ticks, a quarter turn
         // (π/2).
         return MathHelper.TwoPi * (GetCurrentTicks() / (60 * 60 * 10000000f));
      }

      /// <summary>
      /// Allows the object to draw itself.
      /// </summary>
      public override void Draw ()
      {
         // Default draw: no offset, fully opaque.
         Draw (Vector2.Zero, 1);
      }

      /// <summary>
      /// Allows the object to draw itself (given a transparency).
      /// </summary>
      public void Draw (Vector2 offset, float transparency)
      {
         Draw (offset, 1, transparency);
      }

      /// <summary>
      /// Allows the object to draw itself (given a transparency).
      /// </summary>
      public void Draw(Vector2 offset, float scale, float transparency)
      {
         base.Draw ();

         // The scale argument is halved for both sprites, and the second sprite turns by the
         // negated angle.
         Drawer.Draw (TextureStatic.Get (ImageType.CubeAura1), position + offset,
                      TextureStatic.GetClipRectangle (ImageType.CubeAura1, 0), Color.White * transparency, GetAngle (), 
                      TextureStatic.GetOrigin (ImageType.CubeAura1, 0), scale / 2, SpriteEffects.None, LayerDepth - 0.00001f); 
         Drawer.Draw (TextureStatic.Get (ImageType.CubeAura2), position + offset,
                 TextureStatic.GetClipRectangle (ImageType.CubeAura2, 0), Color.White * transparency, -GetAngle (), 
                 TextureStatic.GetOrigin (ImageType.CubeAura2, 0), scale / 2, SpriteEffects.None, LayerDepth); 
      }

      #endregion
   }
}
