/*
 * Keeps the hub backdrop in step with the camera: Update turns camera movement into a parallax
 * draw position, a cloud height offset and the shared positionVector, and Draw reads
 * positionVector to tile two background copies, the clouds and, off the bridge, a sky gradient.
 * Horizontal parallax shrinks with zoom through the factor (0.1176 * scale + 0.87647) / scale.
 * Large one-frame jumps in camera X count as warps: the parallax step is skipped and only the
 * clouds' target height changes. yCorrectiveMultiplier blends the vertical placement between a
 * spot fixed to the camera and one driven by the parallax position, and Reset seeds it from
 * underTree.
 */
using System;
using System.Linq;
using TheBridge.Cameras;
using TheBridge.GameElements;
using TheBridge.LevelObjects.Mechanics.Enums;
using TheBridge.Levels.Enums;
using TheBridge.Mathematics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TheBridge.Rendering;
using TheBridge.Storage;

namespace TheBridge.Levels.Hub
{
	internal static class HubBackgroundDisplay
	{
		private const float FasterYParallax = 2f;
		//The height the camera draws the clouds at.  It changes, so this is their "normal" height.
		private const float drawSpotY = 50f;
		/// <summary>
		/// drawPosition starts at center + (0, 250) = (960, 790) and then accumulates the reverse
		/// of camera motion scaled by parallax.
		/// </summary>
		private static Vector2 parallax = new Vector2(.1f, FasterYParallax), previousCameraPosition = new Vector2(-2971.241f, 300f), offset = new Vector2(-203.07076f, -620.1f), center = new Vector2(960f, 540f), drawPosition = center + new Vector2(0, 250);
		private static CloudCollection clouds = new CloudCollection();
		private static Vector2 positionVector;
		/// <summary>
		/// Starts at 1 under the tree, decays toward 0 while awake and is recomputed from camera
		/// height while sleeping.
		/// </summary>
		private static float yCorrectiveMultiplier = 1f;
		/// <summary>
		/// yOffset eases toward yTarget, and warps move yTarget, so the cloud height changes
		/// gradually after a warp.
		/// </summary>
		private static float yOffset, yTarget;

		public static void Reset(bool underTree)
		{
			if(!underTree)
				yCorrectiveMultiplier = 0;
			else
				yCorrectiveMultiplier = 1f;
			parallax = new Vector2(.1f, FasterYParallax);
			previousCameraPosition = new Vector2(-2971.241f, 300f);
			offset = new Vector2(-203.07076f, -620.1f);
			center = new Vector2(960f, 540f);
			drawPosition = center + new Vector2(0, 250);
			clouds = new CloudCollection();
			
			positionVector = Vector2.Zero;
			yOffset = 0;
			yTarget = 0;
		}
		
		/// <summary>
		/// Called once per frame when the player is active, to update
		/// the positions of the various background images.
		/// </summary>
		public static void Update(HubWorld hub, Vector2 offset)
		{
			Vector2 cameraPosition = hub.camera.Position;
			
			// The factor falls as zoom rises: scale 1 gives about 0.994, scale 2 about 0.556.
			var currentParallax = (0.1176f * hub.camera.Scale + 0.87647f) / hub.camera.Scale;
			
			//When in the intro screen, turn off vertical parallax,
			//since the screen is scrolling vertically as well.
			//Also do this for the jump back to the idle screen that happens for
			//a split second after you finish the opening.
			if (cameraPosition.Y < 0 ||
			    GameWorld.player.state == PlayerState.Sleeping ||
			    yCorrectiveMultiplier > 0.025f)
			{
				// Near zero, so vertical camera motion barely moves drawPosition.
				parallax.Y = 0.0001f;
			}
			else
			{
				parallax.Y = FasterYParallax;
			}
			
			var offsetXAmount = offset.X;
			var offsetDifference = 1000;

			// Camera X crossing one of these gaps within one frame is a warp; the last two pairs,
			// about 29000 to 31000 past offset, pass this test but change no yTarget below, so
			// they only skip the parallax step.
			if (previousCameraPosition.X < -offsetDifference * 4 + offsetXAmount && cameraPosition.X > -offsetDifference * 3 + offsetXAmount ||
			    previousCameraPosition.X > -offsetDifference * 3 + offsetXAmount && cameraPosition.X < -offsetDifference * 4 + offsetXAmount ||
			    previousCameraPosition.X > offsetDifference + offsetXAmount && cameraPosition.X < offsetXAmount ||
			    previousCameraPosition.X < 30 * offsetDifference + offsetXAmount && cameraPosition.X > 31 * offsetDifference + offsetXAmount ||
			    previousCameraPosition.X > 30 * offsetDifference + offsetXAmount && cameraPosition.X < 29 * offsetDifference + offsetXAmount)
			{
				//When warping, only the clouds' target height changes.
				if(previousCameraPosition.X < -offsetDifference * 4 + offsetXAmount && cameraPosition.X > -offsetDifference * 3 + offsetXAmount ||
				   previousCameraPosition.X > -offsetDifference * 3 + offsetXAmount && cameraPosition.X < -offsetDifference * 4 + offsetXAmount)
				{
					// 1 for a jump rightwards from below -4000 to above -3000, -1 for the reverse.
					var direction = (previousCameraPosition.X < -offsetDifference * 4 + offsetXAmount && cameraPosition.X > -offsetDifference * 3 + offsetXAmount ? 1 : -1);
					if(hub.enableFakeTree)
						yTarget = yTarget - HubWorld.Warp1Offset.Y * Drawer.ScreenRatio * direction;
					else
						yTarget = yTarget + HubWorld.Warp2Offset.Y * Drawer.ScreenRatio * direction;
				}
				else if(previousCameraPosition.X > offsetDifference + offsetXAmount && cameraPosition.X < offsetXAmount)//Center warp
				{
					yTarget = yTarget - HubWorld.Warp2Offset.Y * Drawer.ScreenRatio;
				}
			}
			else if (previousCameraPosition.X != -100000000f)
			{
				// Not run on warp frames, so the background does not scroll by the warp distance.
				drawPosition.X -= (cameraPosition.X - previousCameraPosition.X) * parallax.X;
				drawPosition.Y -= (cameraPosition.Y - previousCameraPosition.Y) * parallax.Y;
				var cameraMovementX = Math.Abs(cameraPosition.X - previousCameraPosition.X);
				if (cameraMovementX > 0.1f)
					yOffset -= Math.Min(1, Math.Min(Math.Abs(yOffset - yTarget), cameraMovementX * .3f)) * Math.Sign(yOffset - yTarget);
			}
			previousCameraPosition = cameraPosition;
			
			float backgroundInterval = currentParallax * 1998;

			if(GameWorld.player.state == PlayerState.Sleeping)
			{
				// While sleeping, camera Y -300 gives 1, 0 gives 0.5 and 300 or more gives 0.
				yCorrectiveMultiplier = 1 - MathHelper.Clamp((cameraPosition.Y + 300) / 600, 0, 1);
			}
			else
			{
				// Awake decay: from 1 it falls below the 0.025 parallax cutoff after about 736
				// updates.
				yCorrectiveMultiplier *= .995f;
			}
			
			//Clouds
			clouds.Update();
			// At multiplier 0 this is camera Y + 50; at 1 it is camera Y plus drawPosition.Y,
			// offset.Y and yOffset.
			positionVector.Y = cameraPosition.Y + drawSpotY * (1 - yCorrectiveMultiplier) +
				(drawPosition.Y + offset.Y + yOffset) * yCorrectiveMultiplier;

			// Adding 1000000 intervals keeps the dividend positive, since C# % keeps the
			// dividend's sign, so the remainder lies in 0..interval before being placed at camera
			// X minus two intervals.
			positionVector.X = ((currentParallax * (drawPosition.X + offset.X) + 1000000 * backgroundInterval) % backgroundInterval + cameraPosition.X) - 2 * backgroundInterval;
		}

		/// <summary>
		/// Applies only for a camera at x 675 or in the box y ≥ 600, x 489 to 675, which holds
		/// HubCameraOverride's fixed goals when its offset is zero; the backdrop then moves by -0.9
		/// times the camera's distance below y 190, divided by zoom, so y 600 at scale 1.4 gives
		/// about -263.6.
		/// </summary>
		private static Vector2 GetBackgroundOffset(Camera camera)
		{
			if ((camera.Position.X == 675) ||
				(camera.Position.Y >= 600 && camera.Position.X <= 675 && camera.Position.X >= 489))
			{
				var backgroundOffsetMultiplier = -0.9f;
				var verticalOffsetEffectTargetYValue = 190;

				var offsetOfBackgroundToCamera = new Vector2(0,
				                                             backgroundOffsetMultiplier * (camera.Position.Y - verticalOffsetEffectTargetYValue) / camera.Scale);
				return offsetOfBackgroundToCamera;
			}
			return Vector2.Zero;
		}
	   
		/// <summary>
		/// Called once per frame when the player is active, to draw
		/// the background images.
		/// </summary>
		public static void Draw(Camera camera, Vector2 backgroundAndCloudOffset)
		{
			Vector2 cameraPosition = camera.Position;
			var backgroundImage = HubWorld.IsPlayerOnTheBridge() ? ImageType.HubBackgroundWorldDarkside : ImageType.HubBackgroundWorldPrism;
			//using this in multiple places, so cache it
			var backgroundOffsetOfBackgroundsToCamera = GetBackgroundOffset(camera);

			var cloudDrawSpotAtScale = drawSpotY;
			// Clouds use the same zoom-based factor and combined offset as the background copies,
			// so the layers stay aligned.
			clouds.Draw(cameraPosition, 0, cloudDrawSpotAtScale, (0.1176f * camera.Scale + 0.87647f) / camera.Scale, backgroundAndCloudOffset + backgroundOffsetOfBackgroundsToCamera);

			// The loop adds this before each draw, so copy 1 sits one interval right of
			// positionVector and copy 2 two intervals right, at layer depths .00145 and .0014.
			float backgroundInterval = (0.1176f * camera.Scale + 0.87647f) / camera.Scale * 2000;
			var offsetPositionVector = positionVector + backgroundAndCloudOffset + backgroundOffsetOfBackgroundsToCamera;
			for (var i = 1; i < 3; i++)
			{
				offsetPositionVector.X += backgroundInterval;
				Drawer.Draw(TextureStatic.Get(backgroundImage), offsetPositionVector, TextureStatic.GetClipRectangle(backgroundImage), Color.White, 0, TextureStatic.GetOrigin(backgroundImage), (0.1176f * camera.Scale + 0.87647f) / camera.Scale * 1.25f, SpriteEffects.None, .0015f - .00005f * i);
			}
			
			offsetPositionVector.X = cameraPosition.X;
			// The sky gradient is centred on camera X and raised by 302 times the parallax factor.
			offsetPositionVector.Y = cameraPosition.Y + -302 * ((0.1176f * camera.Scale + 0.87647f) / camera.Scale);

			if(!HubWorld.IsPlayerOnTheBridge())
			{
				Drawer.Draw(TextureStatic.Get(ImageType.SkyGradientHalf), offsetPositionVector, TextureStatic.GetClipRectangle(ImageType.SkyGradientHalf), Color.White, 0, TextureStatic.GetOrigin(ImageType.SkyGradientHalf), 3.7f / camera.Scale, SpriteEffects.None, .000001f);
			}
		}
	}
}
