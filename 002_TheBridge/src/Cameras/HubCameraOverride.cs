/*
 * Steers the hub camera from the player's position on each Update: MaintainCamera sorts the player
 * into a region by fixed thresholds shifted by the hub offset, and SetTarget turns that region
 * into a goal position and zoom held in the shared static target and tscale. A change of region ID
 * starts a cubic transition toward the new goal, while inside the same region the goal simply
 * follows. The camera is then blended toward those values by the two smoothness multipliers. Reset
 * seeds target and tscale from the camera's current position and scale. Update also decides
 * whether the player counts as standing on grass.
 */
using System;
using System.Linq;
using TheBridge.GameElements;
using TheBridge.Levels.Hub;
using TheBridge.LevelObjects.Mechanics.Enums;
using Microsoft.Xna.Framework;
using TheBridge.Mathematics;
using TheBridge.Storage;
using TheBridge.Clock;

namespace TheBridge.Cameras
{
	internal static class HubCameraOverride
	{
		public static tVector2 target;
		public static tfloat tscale;//just "scale" was too easily mixed up in the code
		/// <summary>
		/// Region ID from the last SetTarget call; a different ID starts a new position transition.
		/// </summary>
		static byte lastRegionID;
		static Vector2 previousCameraPosition;
		static float previousCameraScale;

		public static float PositionSmoothnessMultiplier, ScaleSmoothnessMultiplier;
		
		public static void Reset(Camera camera)
		{
			target = new tVector2(camera.Position.X, camera.Position.Y);
			tscale = new tfloat(camera.Scale);
			// Byte.MaxValue matches none of the region IDs MaintainCamera passes (2, 3, 5, 6, 7,
			// 8), so the first Update always starts a transition.
			lastRegionID = Byte.MaxValue;
			previousCameraPosition = new Vector2();
			previousCameraScale = 1;
			// At 1 the camera lands exactly on the target each frame; lower values make
			// MaintainCamera blend and then grow back toward 1.
			PositionSmoothnessMultiplier = 1;
			ScaleSmoothnessMultiplier = 1;
		}

		public static void Update(Camera camera, Vector2 offset)
		{

			MaintainCamera(camera, ref offset);
			MaintainFloorType(ref offset);

			previousCameraPosition = camera.Position;
			previousCameraScale = camera.Scale;
		}

		private static void MaintainFloorType(ref Vector2 offset)
		{
			if (HubWorld.IsPlayerOnTheBridge() && GameWorld.player.body.Position.Y < 0)
			{
				GameWorld.player.IsOnGrass = false;
				return;
			}

			// With a horizontal hub shift the first strip starts 75 units further right; with no
			// shift it spans 275 to 1000.
			float offsetFixForX = offset.X == 0 ? 0 : 75;

			// Three non-grass zones relative to offset: a vertical strip, a band above y 520
			// between x 185 and 1125, and everything below y 600 right of x 185; anywhere else is
			// grass.
			if ((GameWorld.player.body.Position.X > (275 + offset.X) + offsetFixForX && GameWorld.player.body.Position.X < (1000 + offset.X) + offsetFixForX) ||
			    (GameWorld.player.body.Position.Y < (520 + offset.Y) && GameWorld.player.body.Position.X > (185 + offset.X) && GameWorld.player.body.Position.X < (1125 + offset.X)) ||
			    (GameWorld.player.body.Position.Y > (600 + offset.Y) & GameWorld.player.body.Position.X > (185 + offset.X)))
			{
				GameWorld.player.IsOnGrass = false;

				return;
			}
			GameWorld.player.IsOnGrass = true;
		}

		private static void MaintainCamera(Camera camera, ref Vector2 offset)
		{
			camera.HubCamera = true;
		    
            // Upper band, above y 620 or left of x 300; the X ranges below split it, each
            // SetTarget giving goal x, goal y, zoom and region ID.
            if (GameWorld.player.body.Position.Y < (620 + offset.Y) || GameWorld.player.body.Position.X < (300 + offset.X))
			{
			    if (GameWorld.player.body.Position.X < (-3500 + offset.X))
				{
					//Warp3
					SetTarget(GameWorld.player.body.Position.X, 398 + offset.Y, 1.9f, 3);
				}
				else
				{
					if (GameWorld.player.body.Position.X >= (-3500 + offset.X) && GameWorld.player.body.Position.X < (-2500 + offset.X))
					{
						//Warp4
						SetTarget(GameWorld.player.body.Position.X, 300 + offset.Y, 1.4f, 2);
					}
					else
					{
						// Warp3, Warp8 and Warp9 all pass region 3, so moving between two of them
						// without entering another region keeps following instead of starting a
						// transition.
						if (GameWorld.player.body.Position.X >= (-2500 + offset.X) && GameWorld.player.body.Position.X < (100 + offset.X))
						{
							//Warp8
							SetTarget(GameWorld.player.body.Position.X, 500 + offset.Y, 1.9f, 3);
						}
						else
						{
							// A fixed goal for the whole span, so the camera holds still while the
							// player moves inside it.
							if (GameWorld.player.body.Position.X >= (100 + offset.X) && GameWorld.player.body.Position.X <  (1200 + offset.X))
							{
								//Upper middle level
								SetTarget(675 + offset.X, 190 + offset.Y, 1.05f, 5);
							}
							else if (GameWorld.player.body.Position.X >=  (1200 + offset.X))
							{
								//Warp9
								SetTarget(GameWorld.player.body.Position.X, 554 + offset.Y, 1.9f, 3);
							}
						}
					}
				}
			}
			else
			    if (GameWorld.player.body.Position.Y < (840 + offset.Y))
				{
					//Warp1
					SetTarget(675 + offset.X, 600 + offset.Y, 1.4f, 6);
			    }
				else
				    if (GameWorld.player.body.Position.X < (628 + offset.X))
					{
					    //Lower left level
					    SetTarget(489 + offset.X, 1101.5f + offset.Y, 1.4f, 7);
					}
					else
					{
						//Warp2
						SetTarget(GameWorld.player.body.Position.X, GameWorld.player.body.Position.Y + 22.2828f, 1.7f, 8);
					}
			target.Update();
			tscale.Update();
			// Linear blend: with multiplier 0.5, camera x 100 and target x 200 the camera goes to
			// 150.
			camera.ForcePosition(PositionSmoothnessMultiplier * target.X.Value + (1 - PositionSmoothnessMultiplier) * camera.Position.X, PositionSmoothnessMultiplier * target.Y.Value + (1 - PositionSmoothnessMultiplier) * camera.Position.Y);
			camera.Scale = ScaleSmoothnessMultiplier * tscale.Value * GetFinaleHypercubeZoomInMultiplier() + (1 - ScaleSmoothnessMultiplier) * camera.Scale;
			// Growth is multiplicative: from 0.5, position needs about 70 calls and scale about
			// 139 to reach the cap of 1, and a value of 0 stays 0.
			PositionSmoothnessMultiplier *= 1.01f;
			ScaleSmoothnessMultiplier *= 1.005f;
			PositionSmoothnessMultiplier = Math.Min(1, PositionSmoothnessMultiplier);
			ScaleSmoothnessMultiplier = Math.Min(1, ScaleSmoothnessMultiplier);
		}
		
		private static float GetFinaleHypercubeZoomInMultiplier()
		{
			// Squared distance, compared with the squared radius so the square root is only taken
			// inside it.
			var difference = (GameWorld.player.body.Position - new Vector2(65125f, 3190f)).LengthSquared();
			const float ArrivalRadiusWhereMultiplierUseStarts = 300;
			if(difference >= ArrivalRadiusWhereMultiplierUseStarts * ArrivalRadiusWhereMultiplierUseStarts)
				return 1;
			// Linear from 1 at the radius to 3 at the point; at distance 150 it gives (1 - 0.5) *
			// 2 + 1 = 2.
			return (1 - (float)Math.Sqrt(difference) / ArrivalRadiusWhereMultiplierUseStarts) * 2 + 1;
		}

		public static void Shift(Vector2 value)
		{
			// Value, Target and Previous move together, so the goal and any running transition
			// shift by value with no jump between them.
			target.X.Value += value.X;
			target.X.Target += value.X;
			target.X.Previous += value.X;

			target.Y.Value += value.Y;
			target.Y.Target += value.Y;
			target.Y.Previous += value.Y;
		}

		private static void SetTarget(float x, float y, float scale, byte lastRegion)
		{
			// The zoom transition restarts only when the goal zoom changes, so calling this every
			// frame does not keep restarting it.
			if (tscale.Target != scale)
				tscale.GoTo(scale, 1 / TimeBacktracker.GetBacktrackSpeed(), false, TransitionType.Cubic);
			if (lastRegion == lastRegionID)
			{
				// Same region with no transition running: the goal snaps to the new point each
				// frame, so it tracks the player.
				if (!target.IsTransitioning)
				{
					target.Set(x, y);
				}
				else
				{
					// Mid-transition only the end point moves, so the running transition finishes
					// on the latest point.
					target.X.Target = x;
					target.Y.Target = y;
				}
			}
			else
			{
				lastRegionID = lastRegion;
				// A new region is recorded and reached over 12 or 24 while sleeping, depending on
				// whether world 1 is completed, otherwise over the inverse of the backtrack speed.
				target.GoTo(x, y, GameWorld.player.state == PlayerState.Sleeping ? (LevelTimesManager.HasCompletedWorld(1) ? 12 : 24f) : (1 / TimeBacktracker.GetBacktrackSpeed()), false, TransitionType.Cubic);
			}
		}
	}
}
