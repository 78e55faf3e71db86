/*
 * Collectible wisp that fades in while uncollected, and after the player's body comes within range
 * reports the pickup to WispManager and fades out. Draw animates it from GameClock.BacktrackNow
 * and points it along gravity unless ForcedRotation is set. With IsOn false, the wisp is hidden
 * and cannot be picked up, but its fading still runs.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TheBridge.Clock;
using TheBridge.GameElements;
using TheBridge.LevelObjects.Mechanics;
using TheBridge.LevelObjects;
using TheBridge.Levels;
using TheBridge.Mathematics;
using TheBridge.Rendering;

namespace TheBridge.WispManagement
{
   /// <summary>
   /// Describes a wisp which may appear in some levels and can be picked up by the player.
   /// </summary>
   class Wisp : LevelObject
   {
      #region Fields

      readonly float initialLayerDepth;

      public Vector2 Position;

      public bool IsOn;

      public float Transparency;

      readonly WispType wispType;

      public float ForcedRotation;

      public bool pickedUp;

      #endregion

      #region Constructor

      public Wisp (Level level, float layerDepth, Vector2 position, WispType wispType)
         : base (level, layerDepth)
      {
         // Record the LayerDepth.
         initialLayerDepth = layerDepth;

         this.wispType = wispType;
         pickedUp      = false;
         IsOn          = true;

         // Record the position.
         Position = position;

         // float.MinValue is the sentinel that tells Draw to derive rotation from gravity.
         ForcedRotation = float.MinValue;
      }

      #endregion

      #region Public Methods

      public override void Reset ()
      {
         base.Reset ();

         LayerDepth   = initialLayerDepth;

         // pickedUp survives Reset, so a collected wisp restarts fully visible and fades out
         // again, while an uncollected one fades in from 0.
         Transparency = pickedUp ? 1 : 0;
      }

      void PickUp ()
      {
         if (!IsOn)
         {
            return;
         }

         pickedUp = true;
         WispManager.SetWispPickUp (wispType);
      }

      /// <summary>
      /// Allows the object to update itself.
      /// </summary>
      public override void Update ()
      {
         if (pickedUp)
         {
            // Fade out
            Transparency = Transparency * 0.98f - 0.01f;
         }
         else
         {
            // Fade in
            Transparency = (Transparency + 0.01f) / 0.98f;
         }

         Transparency = MathHelper.Clamp (Transparency, 0, 1);
        
         if (!IsOn)
         {
            return;
         }

         if (!pickedUp)
         {
            // A squared distance under 3500 means within about 59 units of the player's body.
            if ((GameWorld.player.body.Position - Position).LengthSquared () < 3500f)
            {
               PickUp ();
            }
         }
      }

      int GetFrame ()
      {
         // The frame advances every 800,000 clock units and wraps at the texture's frame count; a
         // negative clock yields a negative frame, which Draw skips.
         return (int) (GameClock.BacktrackNow / 800000L) % TextureStatic.GetFrames (ImageType.Wisp);
      }

      /// <summary>
      /// Allows the object to draw itself.
      /// </summary>
      public override void Draw ()
      {
         if (!IsOn)
         {
            return;
         }

         int frame = GetFrame ();
         
         if (frame < 0)
         {
            return;
         }

         // Without a forced value, the wisp is turned to gravity entry 0's angle plus a quarter
         // turn.
         float rotation = ForcedRotation == float.MinValue ?
                          RotationHelper.Vector2ToAngle (level.physicsSimulator.Gravity [0].X, level.physicsSimulator.Gravity [0].Y) + MathHelper.PiOver2 : ForcedRotation;

         // The origin is shifted 80 units and the sprite drawn at half scale, 0.0001 above the
         // object's layer depth.
         Drawer.Draw (TextureStatic.Get (ImageType.Wisp, frame), Position,
                      TextureStatic.GetClipRectangle (ImageType.Wisp, frame),
                      Color.White * Transparency, rotation, TextureStatic.GetOrigin (ImageType.Wisp, frame) + new Vector2 (0, 80), 0.5f, SpriteEffects.None, LayerDepth + 0.0001f);
      }

      #endregion
   }
}
