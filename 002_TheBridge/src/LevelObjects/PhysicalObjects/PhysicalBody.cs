using System;
using System.Collections.Generic;

using FarseerPhysics.Dynamics;
using FarseerPhysics.Common;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

using TheBridge.Audio;
using TheBridge.Clock;
using TheBridge.GameElements;
using TheBridge.LevelObjects.Gravity;
using TheBridge.LevelObjects.Mechanics;
using TheBridge.LevelObjects.Platforms.Death;
using TheBridge.OverlayPainting;
using TheBridge.Levels;
using TheBridge.Mathematics;
using FarseerPhysics.Collision;

namespace TheBridge.LevelObjects.PhysicalObjects
{
    /// <summary>
    /// Base for objects that own a physics body; it caches an integer bounding box of all fixtures
    /// after the first update.
    /// </summary>
    class PhysicalBody : LevelObject
   {
      #region Fields

      public Body body;

      /// <summary>
      /// A collision is ignored if the bounding boxes of this object and
      /// the body this object collides with do not intersect.
      /// </summary>
      public Rectangle boundingBox;

      public List<PhysicalBody> collidableFriends;

      /// <summary>
      /// If true, this object does not create a shadow.
      /// </summary>
      public bool IsShadowIgnored;

      bool hasFoundBoundingBox;

      /// <summary>
      /// If true, this object never ignores its collision with another object.
      /// </summary>
      public bool NeverIgnoreCollisionWithAnything;

      /// <summary>
      /// If true, never uses this object as a shadow blocker.
      /// </summary>
      public bool NeverUseAsShadowBlocker;

      /// <summary>
      /// If true, no platform is considered as the 'attachor' to the shadow
      /// of this object. A blank layer-depth is used.
      /// </summary>
      public bool DisregardShadowLayerDepthCalculation;

      /// <summary>
      /// If true, creates no shadow if the platform is dynamic, behaving the same
      /// as though there is no collisions with shadows.
      /// </summary>
      public bool SkipShadowIfDynamic;

      public bool UseThisLayerDepthForShadowsIfNoOtherPlatformFound;

      #endregion

      #region Constructor

      public PhysicalBody (Level level, float layerDepth)
         : base (level, layerDepth)
      {
         IsShadowIgnored                             = false;
         hasFoundBoundingBox                         = false;
         NeverIgnoreCollisionWithAnything            = false;
         NeverUseAsShadowBlocker                     = false;
         DisregardShadowLayerDepthCalculation        = false;
         UseThisLayerDepthForShadowsIfNoOtherPlatformFound = false;
      }

      #endregion

      #region Public Methods

      public virtual void ResetCollisionWith (Body body)
      {
         // Either body may not exist yet, and then nothing is restored.
         if (this.body != null && body != null)
         {
            for (int i = 0; i < this.body.FixtureList.Count; i++)
            {
               for (int j = 0; j < body.FixtureList.Count; j++)
               {
                  Fixture fixture2 = body.FixtureList [j];

                  // Restored in both directions so neither fixture's filter keeps ignoring the
                  // other.
                  fixture2.CollisionFilter.RestoreCollisionWith (this.body.FixtureList [i]);
                  this.body.FixtureList [i].CollisionFilter.RestoreCollisionWith (fixture2);
               }
            }
         }
      }

      public virtual void IgnoreCollisionWith (Body body)
      {
         if (this.body != null && body != null)
         {
            for (int i = 0; i < this.body.FixtureList.Count; i++)
            {
               for (int j = 0; j < body.FixtureList.Count; j++)
               {
                  Fixture fixture2 = body.FixtureList [j];
                  
                  // Ignored in both directions, for every fixture pair of the two bodies.
                  fixture2.CollisionFilter.IgnoreCollisionWith (this.body.FixtureList [i]);
                  this.body.FixtureList [i].CollisionFilter.IgnoreCollisionWith (fixture2);
               }
            }
         }
      }

      void FindBoundingBox ()
      {
         // Starting at int.MaxValue makes the first fixture's corner win the min tests; width and
         // height then grow to cover each fixture.
         boundingBox = new Rectangle (int.MaxValue, int.MaxValue, 0, 0);

         if (body != null && body.FixtureList != null)
         {
            for (int i = 0; i < body.FixtureList.Count; i++)
            {
               AABB aabb;

               body.FixtureList [i].GetAABB (out aabb, 0);

               if (boundingBox.X > aabb.Center.X - aabb.Extents.X)
               {
                  // Truncation toward zero can move a negative corner right by under a unit.
                  int left = (int) (aabb.Center.X - aabb.Extents.X);
                  if (i > 0) boundingBox.Width += boundingBox.X - left;
                  boundingBox.X = left;
               }

               if (boundingBox.Y > aabb.Center.Y - aabb.Extents.Y)
               {
                  int top = (int) (aabb.Center.Y - aabb.Extents.Y);
                  if (i > 0) boundingBox.Height += boundingBox.Y - top;
                  boundingBox.Y = top;
               }

               if (boundingBox.X + boundingBox.Width < aabb.Center.X + aabb.Extents.X)
               {
                  // Growing by the rounded-up gap keeps the right edge at or past the fixture's
                  // edge; for example X=10, Width=0 and a max of 14.2 gives Width 5.
                  boundingBox.Width += (int) Math.Ceiling (aabb.Center.X + aabb.Extents.X - (boundingBox.X + boundingBox.Width));
               }

               if (boundingBox.Y + boundingBox.Height < aabb.Center.Y + aabb.Extents.Y)
               {
                  boundingBox.Height += (int) Math.Ceiling (aabb.Center.Y + aabb.Extents.Y - (boundingBox.Y + boundingBox.Height));
               }
            }
         }
      }

      /// <summary>
      /// Allows the body to update itself.
      /// </summary>
      public override void Update ()
      {
         if (!hasFoundBoundingBox)
         {
            // Computed once, on the first update, presumably after fixtures exist; later changes
            // to the fixtures are not reflected.
            FindBoundingBox ();

            hasFoundBoundingBox = true;
         }

         base.Update ();
      }

      #endregion
   }
}
