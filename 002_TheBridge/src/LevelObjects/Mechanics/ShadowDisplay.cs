/*
 * Builds a soft drop shadow for a dynamic body as a list of small rotated texture stamps. Their
 * positions come from ray casts into static geometry, both along a fixed light direction and along
 * the body's own facing. The first constructor starts two background threads. Each owns a
 * stripped-down static copy of the level's physics world and keeps recomputing the stamps of every
 * display registered in a shared 64-slot table. Draw registers the display, builds the world
 * copies when they are missing, and paints whatever the render buffer holds, or computes on the
 * calling thread when synchronous mode or the apple flag applies. StopThread and ResumeThread
 * bracket every change to the shared statics so the workers are idle meanwhile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Factories;
using FarseerPhysics.Collision;
using TheBridge.Levels;
using TheBridge.Rendering;
using TheBridge.Mathematics;
using TheBridge.GameElements;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TheBridge.LevelObjects.Platforms;
using TheBridge.LevelObjects.PhysicalObjects;
using TheBridge.LevelObjects.Platforms.Standard;
using TheBridge.LevelObjects.Gravity;
using TheBridge.LevelObjects.Platforms.Death;

namespace TheBridge.LevelObjects.Mechanics
{
	class ShadowDisplay
	{
		/// <summary>
		/// One queued stamp. Terminate marks the end of the valid entries, and when DrawnRelative
		/// is set, DrawSpot is an offset from the body position rather than a world point.
		/// </summary>
		private struct RenderingData
		{
			public bool Terminate;
			public Vector2 DrawSpot;
			public bool DrawnRelative;
			public Color Color;
			public float Angle;
			public float Scale;
			public float LayerDepth;
		}

		/// <summary>
		/// The first NumberOfVerticalPoints entries are cast along the light, and the rest are cast
		/// across the shadow width along the facing direction.
		/// </summary>
		private ShadowPoint[] points;
		/// <summary>
		/// Scratch point for the extra occlusion cast from the body centre in ComputeDrawSpots;
		/// only its layer depth is read afterwards.
		/// </summary>
		private ShadowPoint reverseCast;
		/// <summary>
		/// Valid entry counts for the four lists in leftRightHorizontalPoints, written by
		/// DivideLeftAndRight.
		/// </summary>
		private FixedArray4<int> leftRightHLeftHRightPointsLength;
		/// <summary>
		/// Opacity factor per list: indices 0 and 1 start at 0.25 and indices 2 and 3 at 1, and
		/// ComputeDrawSpots recomputes them on each pass.
		/// </summary>
		private FixedArray4<float> leftRightHLeftHRightPointsTransparencies;
		/// <summary>
		/// Lists 0 and 1 hold the vertical samples split at the one nearest the body, and lists 2
		/// and 3 hold the horizontal samples; each list starts at that nearest sample and runs
		/// outward.
		/// </summary>
		private FixedArray4<ShadowPoint[]> leftRightHorizontalPoints;
		public Vector2 LightDirection;
		PhysicalObjects.DynamicBody body;
		PhysicalObjects.Key bodyAsKey;
		Player bodyAsPlayer;
		bool bodyIsBall;
		/// <summary>
		/// Distances from the body position to the two ends of the vertical sample line; when both
		/// are zero, ComputeDrawSpots does nothing.
		/// </summary>
		float normalAverageHalfHeightTop;
		float normalAverageHalfHeightBottom;
		float shadowWidth;
		public float Scale;
		/// <summary>
		/// Set for apples, death balls and keys: only the vertical lists are cast and drawn, and
		/// the horizontal samples are never ray cast.
		/// </summary>
		bool skipDropedShadow;
		/// <summary>
		/// A sample farther than 200 units from the body is faded out and held at its previous
		/// position.
		/// </summary>
		readonly float MaxDistanceSqaured = 200 * 200;
		readonly int NumberOfHorizontalPoints;
		static bool HasInitiallizedThread = false;
		/// <summary>
		/// Registry scanned by the worker threads and indexed by the body's DynamicBodyIndex; a
		/// slot is filled on the first asynchronous Draw.
		/// </summary>
		static ShadowDisplay[] allShadowDisplays = new ShadowDisplay[64];
		/// <summary>
		/// Claimed flag per registry slot, set under inUseLock, so the two workers never compute
		/// the same display at once.
		/// </summary>
		static bool[] shadowDisplaysInUse = new bool[64];
		static object inUseLock = new object();
		/// <summary>
		/// One cloned world per worker id, plus the last block body found in the source world and
		/// its clone; the block's position is copied into the clone before each computation.
		/// </summary>
		static World[] physicsSimulators = new World[2];
		static Body[] realWorldBlockReferences = new Body[2];
		static Body[] shadowWorldBlockReferences = new Body[2];
		/// <summary>
		/// Nesting count of StopThread calls; workers sit idle while it is above zero.
		/// </summary>
		static int ThreadWaitCalls = 0;
		/// <summary>
		/// Whether each worker is inside its work loop; StopThread waits until all are false.
		/// </summary>
		static bool[] IsThreadRunning = new bool[2];
		/// <summary>
		/// Fallback layer depth for segments with no hit nearby. Each computation resets it to -1,
		/// and GetRayCast replaces it when a hit body supplies an override.
		/// </summary>
		float layerDepthOverride;
		readonly int NumberOfVerticalPoints;
		Texture2D texture;
		bool isApple;
		Rectangle? clip;
		Vector2 origin;
		public Vector2 AppliedOffset;
		public TheBridge.Mathematics.tfloat Transparency;
		public float TransparencyOverride;
		/// <summary>
		/// Remaining Draw calls that compute on the calling thread; the workers skip this display
		/// while it is above zero.
		/// </summary>
		int timesToDrawSync;
		float pointSimplificationTransparencyMultiplier;
		
		/// <summary>
		/// Up to 128 stamps, written by ComputeDrawSpots (possibly on a worker thread) and read by
		/// Draw; extra stamps are dropped.
		/// </summary>
		RenderingData[] renderBuffer;
		/// <summary>
		/// ComputeDrawSpots returns at once until the first Draw has run.
		/// </summary>
		bool hasDrawBeenCalled;

		public static bool SleepSecondShadowThread = false;

		/// <summary>
		/// Scratch values reused per stamp so the inner loop allocates nothing.
		/// </summary>
		private Vector2 tempV2pos;
		private Vector2 tempV2rot;
		private Color tempColor = new Color(1, 1, 1, 1);
		private readonly Vector2[] tempSingleArray = new Vector2[1];

		public ShadowDisplay(PhysicalObjects.DynamicBody body, float normalAverageHalfHeightTop, float normalAverageHalfHeightBottom, float shadowWidth, float shadowScale)
		{
			// Every construction idles the workers and wipes the registry and the cloned worlds;
			// the next asynchronous Draw rebuilds them.
			ClearStatics();

			hasDrawBeenCalled = false;

			renderBuffer = new RenderingData[128];
			// Starts as an empty buffer, so Draw paints nothing until a computation fills it.
			renderBuffer[0].Terminate = true;

			// Happens once per process; the ids 0 and 1 passed to the workers choose which cloned
			// world each one uses.
			if(HasInitiallizedThread == false)
			{
				Thread firstShadowPathThread = new Thread(new ParameterizedThreadStart(ShadowFinderThread));
				firstShadowPathThread.Start(0);

				Thread secondShadowPathThread = new Thread(new ParameterizedThreadStart(ShadowFinderThread));
				secondShadowPathThread.Start(1);

				HasInitiallizedThread = true;
			}	

			// A unit vector, since 0.25 + 0.75 = 1, pointing 60 degrees from the X axis; every
			// light ray and light offset below uses it.
			LightDirection = new Vector2(0.5f, (float)Math.Sqrt(0.75f));

			isApple = (shadowWidth != 0) && (shadowWidth <= 18);

			// Example: half heights of 52.5 each give a total of 1.0.
			float totalHalfHeight = (normalAverageHalfHeightTop + normalAverageHalfHeightBottom) / 105.0f;

			int facingPoints;

			if((isApple == true) || (body is PhysicalObjects.Key))
				facingPoints = 32;
			else
				facingPoints = 64;

			// Continuing the example with 64 facing points and shadowScale 1: (int)(64 * 1 * 0.65)
			// = 41 vertical samples.
			NumberOfVerticalPoints = (int)(facingPoints * totalHalfHeight * 0.65f * shadowScale);

			float totalWidth = shadowWidth / 50.0f;

			// A width of 50 gives 12 horizontal samples, and a width of 0 gives none.
			NumberOfHorizontalPoints = (int)(12 * totalWidth);

			this.shadowWidth = shadowWidth;
			

			MaxDistanceSqaured = 200 * 200;
			pointSimplificationTransparencyMultiplier = 1.0f;
			TransparencyOverride = 1.0f;
			Scale = 1.0f;

			AppliedOffset = Vector2.Zero;

			timesToDrawSync = 0;

			// Players start fully transparent and other bodies fully opaque; the value is advanced
			// on each computation.
			if(body is Player)
				Transparency = new TheBridge.Mathematics.tfloat(0);
			else
				Transparency = new TheBridge.Mathematics.tfloat(1.0f);

			this.body = body;
			this.normalAverageHalfHeightTop = normalAverageHalfHeightTop;
			this.normalAverageHalfHeightBottom = normalAverageHalfHeightBottom;

			// Horizontal samples follow the vertical ones in one array, so the layer-depth search
			// in ComputeDrawSpots can scan all of them together.
			points = new ShadowPoint[NumberOfVerticalPoints + NumberOfHorizontalPoints];
			reverseCast = new ShadowPoint();

			leftRightHorizontalPoints = new FixedArray4<ShadowPoint[]>();
			// Each split list is sized for the worst case: when the nearest sample is at one end,
			// a single half holds every sample.
			leftRightHorizontalPoints[0] = new ShadowPoint[NumberOfVerticalPoints];
			leftRightHorizontalPoints[1] = new ShadowPoint[NumberOfVerticalPoints];
			leftRightHorizontalPoints[2] = new ShadowPoint[NumberOfHorizontalPoints];
			leftRightHorizontalPoints[3] = new ShadowPoint[NumberOfHorizontalPoints];

			for(int i = 0; i < points.Length; i++)
				points[i] = new ShadowPoint();

			leftRightHLeftHRightPointsTransparencies = new FixedArray4<float>();
			leftRightHLeftHRightPointsTransparencies[0] = leftRightHLeftHRightPointsTransparencies[1] = 0.25f;
			leftRightHLeftHRightPointsTransparencies[2] = leftRightHLeftHRightPointsTransparencies[3] = 1.0f;

			bodyAsKey = body as PhysicalObjects.Key;
			bodyAsPlayer = body as Player;

			bodyIsBall = (body is TheBridge.LevelObjects.Platforms.Death.DeathBall);

			skipDropedShadow = isApple || bodyIsBall || (bodyAsKey != null);

			//shadow stuff
			texture = TextureStatic.Get(ImageType.PlayerShadow);
			clip = TextureStatic.GetClipRectangle(ImageType.PlayerShadow);
			origin = TextureStatic.GetOrigin(ImageType.PlayerShadow);
		}



		#region thread stuff

		/// <summary>
		/// True while any worker still reports itself inside its work loop.
		/// </summary>
		private static bool HasRunningThread()
		{
			for(int i = 0; i < IsThreadRunning.Length; i ++)
				if(IsThreadRunning[i])
					return true;
			
			return false;
		}

		/// <summary>
		/// Calls nest, and each one must be matched by a ResumeThread. Before the threads exist,
		/// all flags are false, so this returns at once.
		/// </summary>
		public static void StopThread()
		{
			//wait for them all to be done. "frozen threads"
			ThreadWaitCalls ++;

			while(HasRunningThread())
				Thread.Sleep(10);
		}

		/// <summary>
		/// Undoes one StopThread. When the count reaches zero, the running flags are set again
		/// (once threads exist), and a count driven below zero is reset to zero.
		/// </summary>
		public static void ResumeThread()
		{
			ThreadWaitCalls --;
			
			if(ThreadWaitCalls <= 0)
			{
				if(HasInitiallizedThread == true)
				{
					for(int i = 0; i < IsThreadRunning.Length; i ++)
						IsThreadRunning[i] = true;
				}

				ThreadWaitCalls = 0;
			}
		}

		/// <summary>
		/// Worker for one id. It idles while the wait count is positive and runs about one pass per
		/// 50 ms. Each pass computes every registered display that is not in synchronous mode and
		/// not claimed by the other worker, using this id's world.
		/// </summary>
		static void ShadowFinderThread(object input)
		{
			int id = (int)input;

			long ticksStart = DateTime.UtcNow.Ticks;

			while(GameWorld.HasExitedGame == false)
			{
				while(ThreadWaitCalls > 0)
				{
					IsThreadRunning[id] = false;
					Thread.Sleep(50);

					if(GameWorld.HasExitedGame == true)
						return;
				}

				IsThreadRunning[id] = true;

				long ticksNow = DateTime.UtcNow.Ticks;

				// DateTime ticks are 100 ns, so 500000 ticks is 50 ms. If 20 ms (200000 ticks)
				// have passed since the previous timestamp, this sleeps (500000 - 200000) / 10000
				// = 30 ms.
				long ticksToSleep = ((500000 * 1) - (ticksNow - ticksStart)) / 10000;

				if(ticksToSleep > 0)
				{
					Thread.Sleep((int)ticksToSleep);
				}

				ticksStart = ticksNow;

				for(int i = 0; i < allShadowDisplays.Length; i ++)
				{
					ShadowDisplay sd = allShadowDisplays[i];

					if(sd != null)
					{
						// Until ClonePhysicsSimulator has filled this id's world, the worker has
						// nothing to cast against.
						if(physicsSimulators[id] != null)
						{
							if(sd.timesToDrawSync <= 0)
							{
								bool isInUse = false;

								// A slot the other worker has claimed is skipped for this pass
								// rather than waited on.
								lock(inUseLock)
								{
									if(shadowDisplaysInUse[i])
									{
										isInUse = true;
									}
									else
									{
										shadowDisplaysInUse[i] = true;
									}
								}

								if(isInUse == false)
								{
									sd.ComputeDrawSpots(physicsSimulators[id], realWorldBlockReferences[id], shadowWorldBlockReferences[id]);

									shadowDisplaysInUse[i] = false;
								}
							}
						}
					}
				}
			}

			IsThreadRunning[id] = false;
		}

		#endregion

		/// <summary>
		/// Clears the cloned worlds, block references and registry while the workers are idle,
		/// which forces a re-clone and re-registration on the next asynchronous Draw.
		/// </summary>
		public static void ClearStatics()
		{
			StopThread();

			for(int i = 0; i < physicsSimulators.Length; i ++)
			{
				physicsSimulators[i] = null;
				realWorldBlockReferences[i] = null;
				shadowWorldBlockReferences[i] = null;
			}

			for(int i = 0; i < allShadowDisplays.Length; i ++)
			{
				allShadowDisplays[i] = null;
			}

			ResumeThread();
		}

		/// <summary>
		/// Casts from start to end and writes the nearest qualifying hit's position, normal and
		/// layer depth into shadowPoint, returning whether anything was hit. On a miss the point is
		/// left at end with layer depth -1.
		/// </summary>
		bool GetRayCast(World physicsSimulator, ShadowPoint shadowPoint, Vector2 start, Vector2 end)
		{			
			shadowPoint.Position = end;

			RaycastCallbackData raycastCallbackData = new RaycastCallbackData();

			raycastCallbackData.raycastCallbackType = 0;		

			raycastCallbackData.activeCallbackBooleanToReturn = false;
			raycastCallbackData.activeCallbackBestValue = float.MaxValue;
			raycastCallbackData.activeCallbackBestDepth = -1;
			raycastCallbackData.activeCallbackShadowPoint = shadowPoint;
			raycastCallbackData.activeCallbackBody = this.body;
			// Sentinel that is checked after the cast to tell whether the callback supplied a
			// layer-depth override.
			raycastCallbackData.activeCallbackLayerDepthOverride = -5674.592f;

			physicsSimulator.RayCast(ref raycastCallbackData, start, end);

			raycastCallbackData.activeCallbackShadowPoint = null;
			raycastCallbackData.activeCallbackBody = null;

			if(raycastCallbackData.activeCallbackLayerDepthOverride != -5674.592f)
				this.layerDepthOverride = raycastCallbackData.activeCallbackLayerDepthOverride;

			shadowPoint.LayerDepth = raycastCallbackData.activeCallbackBestDepth;

			return raycastCallbackData.activeCallbackBooleanToReturn;
		}

		/// <summary>
		/// Accepts a fixture only if its body carries a PhysicalBody, is static or not marked
		/// SkipShadowIfDynamic, passes the caster's first-fixture filter (or the caster is in the
		/// inside part of PRR), and is not shadow-ignored. It keeps the smallest fraction seen. It
		/// always returns -1, Farseer's value for ignoring a fixture and continuing, so every
		/// fixture on the segment is visited.
		/// </summary>
		public static float StandardRaycastCallback(Fixture fixture, Vector2 point, Vector2 normal, float fraction, ref RaycastCallbackData callbackData)
		{
			PhysicalBody physicalBody = fixture.Body.UserData as PhysicalBody;

			if(physicalBody != null)
			{
				if((fixture.Body.BodyType == BodyType.Static) || (physicalBody.SkipShadowIfDynamic == false))
				{
					if((callbackData.activeCallbackBody.body.FixtureList[0].CollisionFilter.IsFixtureIgnored(fixture) == false) || ((callbackData.activeCallbackBody.IsInInsidePartOfPRR) && (physicalBody.SkipShadowIfDynamic == false)))
					{
						if(physicalBody.IsShadowIgnored == false)
						{
							if(fraction < callbackData.activeCallbackBestValue)
							{
								callbackData.activeCallbackBooleanToReturn = true;
								callbackData.activeCallbackBestValue = fraction;
								callbackData.activeCallbackShadowPoint.Position = point;
								callbackData.activeCallbackShadowPoint.Normal = normal;

								if(physicalBody.DisregardShadowLayerDepthCalculation == true)
								{
									if(physicalBody.UseThisLayerDepthForShadowsIfNoOtherPlatformFound == true)
									{
										callbackData.activeCallbackLayerDepthOverride = physicalBody.LayerDepth;
										callbackData.activeCallbackBestDepth = physicalBody.LayerDepth;
									}

									callbackData.activeCallbackBestDepth = -1;
								}
								else if (physicalBody.SkipShadowIfDynamic == false)
								{
									callbackData.activeCallbackBestDepth = ((fixture.Body.UserData as PhysicalBody).LayerDepth);
								}
								else if(physicalBody.collidableFriends != null)
								{
									callbackData.activeCallbackBestDepth = -1;

									if((physicalBody.collidableFriends.Count) > 0 && (physicalBody.collidableFriends[0].body.FixtureList.Count > 0) && (callbackData.activeCallbackBody.body.FixtureList.Count > 0) && (callbackData.activeCallbackBody.body.FixtureList[0].CollisionFilter.IsFixtureIgnored(physicalBody.collidableFriends[0].body.FixtureList[0]) == false))
									{									
										callbackData.activeCallbackBestDepth = ((fixture.Body.UserData as PhysicalBody).LayerDepth);
									}
								}
							}
						}
					}
				}
			}
			
			return -1;
		}

		/// <summary>
		/// Casts 400 units against the light from start and returns the squared distance to the
		/// nearest static blocker, or float.MaxValue if there is none.
		/// </summary>
		float GetClosestOppositeDistanceSquared(World physicsSimulator, Vector2 start)
		{
			RaycastCallbackData raycastCallbackData = new RaycastCallbackData();

			raycastCallbackData.raycastCallbackType = 1;
			raycastCallbackData.activeCallbackBestValue = float.MaxValue;
			raycastCallbackData.activeCallbackBody = this.body;
			raycastCallbackData.activeCallbackStart = start;

			physicsSimulator.RayCast(ref raycastCallbackData, start, start - 400 * this.LightDirection);

			raycastCallbackData.activeCallbackBody = null;

			return raycastCallbackData.activeCallbackBestValue;
		}

		public static float ClosestOppositeDistanceSquaredCallback(Fixture fixture, Vector2 point, ref RaycastCallbackData callbackData)
		{
			// Only static fixtures that the caster's filter does not ignore and whose collision
			// group is not -2 count, and the body must not be flagged NeverUseAsShadowBlocker.
			if((fixture.Body.BodyType == BodyType.Static) && (callbackData.activeCallbackBody.body.FixtureList[0].CollisionFilter.IsFixtureIgnored(fixture) == false) && (fixture.CollisionFilter.CollisionGroup != -2))
			{
				PhysicalBody physicalBody = fixture.Body.UserData as PhysicalBody;

				if((physicalBody != null) && (physicalBody.NeverUseAsShadowBlocker == false))
				{
					float lengthSquared = (point - callbackData.activeCallbackStart).LengthSquared();

					if(lengthSquared < callbackData.activeCallbackBestValue)
					{
						callbackData.activeCallbackBestValue = lengthSquared;
					}
				}
			}
			
			return -1;
		}

		/// <summary>
		/// Splits a run of samples at the one nearest the body into two lists that both start at
		/// that sample. Example: lowerIndex 0, length 5, nearest index 2 gives the lists (2,1,0)
		/// and (2,3,4), each of length 3.
		/// </summary>
		void DivideLeftAndRight(int lowerIndex, int arraylength, int zIndex)
		{
			float distanceSquaredClosestSoFar = float.MaxValue;
			int indexClosestToDrawSpotCenter = lowerIndex;
			int arraylengthPlusOffset = lowerIndex + arraylength;

			for(int i = lowerIndex; i < arraylengthPlusOffset; i ++)
			{
				float currentDistanceSquared = (points[i].Position - body.body.Position).LengthSquared();

				if(currentDistanceSquared < distanceSquaredClosestSoFar)
				{
					distanceSquaredClosestSoFar = currentDistanceSquared;
					indexClosestToDrawSpotCenter = i;
				}
			}

			leftRightHLeftHRightPointsLength[zIndex] = indexClosestToDrawSpotCenter + 1 - lowerIndex;
			leftRightHLeftHRightPointsLength[zIndex + 1] = arraylength - indexClosestToDrawSpotCenter + lowerIndex;

			for(int i = lowerIndex; i <= indexClosestToDrawSpotCenter; i ++)
			{
				leftRightHorizontalPoints[zIndex][indexClosestToDrawSpotCenter - i] = points[i];
			}

			for(int i = indexClosestToDrawSpotCenter; i < arraylengthPlusOffset; i ++)
			{
				leftRightHorizontalPoints[zIndex + 1][i - indexClosestToDrawSpotCenter] = points[i];
			}
		}

		/// <summary>
		/// False when the point falls inside any of the body's shadow-ignore regions; the hash
		/// count gives a quick exit when there are none.
		/// </summary>
		bool CanDrawAtWorldPoint(ref Vector2 point)
		{
			if(this.body.ShadowIgnoreRegionIndexHash.Count == 0)
				return true;

			LinkedListNode<ShadowIgnoreRegion> region = this.body.ShadowIgnoreRegions.First;

			while(region != null)
			{
				if(region.Value.IsInsideRegion(ref point) == true)
					return false;

				region = region.Next;
			}

			return true;
		}

		/// <summary>
		/// Fills both worker worlds with static copies of the source world's static enabled bodies
		/// and its non-DeathBall blocks. A second call with another source world adds its bodies to
		/// the same worlds instead of replacing them.
		/// </summary>
		static void ClonePhysicsSimulator(World world)
		{
			if(world == null)
				return;

			if(world.BodyList == null)
				return;

			// An empty world is stepped once, and the method gives up if it is still empty.
			if(world.BodyList.Count == 0)
				world.Step((float)(1.0f / 60.0f));

			if(world.BodyList.Count == 0)
				return;

			StopThread();

			for(int p = 0; p < physicsSimulators.Length; p ++)
			{
				if(physicsSimulators[p] == null)
				{
					// The gravity array is copied element by element, so the clone does not share
					// the source array.
					Vector2[] gravity = new Vector2[world.Gravity.Length];

					for(int i = 0; i < gravity.Length; i ++)
						gravity[i] = world.Gravity[i];

					physicsSimulators[p] = new World(gravity);
				}

				for(int i = 0; i < world.BodyList.Count; i ++)
				{
					Body body = world.BodyList[i];

					bool createLiteVersion = body.IsStatic && body.Enabled;
					bool addToShadowWorldBlockReferences = false;

					// A block is cloned even when it is not static. Only the last block found is
					// kept as the reference pair whose position ComputeDrawSpots syncs.
					if((body.UserData is Block) && (!(body.UserData is DeathBall)))
					{
						realWorldBlockReferences[p] = body;

						createLiteVersion = true;
						addToShadowWorldBlockReferences = true;
					}

					if(createLiteVersion)
					{
						Body clone = new Body(physicsSimulators[p], body.UserData, body.gravityPlane);
						clone.Position = body.Position;
						clone.Rotation = body.Rotation;
						clone.IsStatic = true;

						for(int j = 0; j < body.FixtureList.Count; j ++)
						{
							Fixture fixture = body.FixtureList[j];

							// Shapes are cloned and keep their collision filter and fixture id, so
							// the callbacks' filter checks behave as they do in the source world.
							Fixture cloneFixture = clone.CreateFixture(fixture.Shape.Clone());
							cloneFixture.CollisionFilter = fixture.CollisionFilter;
							cloneFixture.FixtureId = fixture.FixtureId;
						}

						if(addToShadowWorldBlockReferences == true)
						{
							clone.AlwaysCalculateValuesWhenSet = true;
							shadowWorldBlockReferences[p] = clone;
						}
					}
				}

				// A tiny step, presumably to settle the new bodies before the workers cast into
				// the world.
				physicsSimulators[p].Step(0.001f);
			}

			GC.Collect();

			ResumeThread();
		}

		/// <summary>
		/// Recomputes the render buffer in five stages: it casts samples from the body's end line
		/// along the light and across its width along the facing direction, splits them at the
		/// body, corrects layer depths with an occlusion cast, and then walks each list emitting
		/// stamps whose opacity and size fall off with distance.
		/// </summary>
		void ComputeDrawSpots(World physicsSimulator, Body realWorldBlockReference, Body shadowWorldBlockReference)
		{
			int currentRenderingIndex = 0;

			// On these early returns, the previous buffer contents are left as they were.
			if((normalAverageHalfHeightBottom == 0 && normalAverageHalfHeightTop == 0) || (hasDrawBeenCalled == false) || physicsSimulator == null)
				return;

			Vector2 position = body.body.Position;

			this.layerDepthOverride = -1;

			if (realWorldBlockReference != null)
			{
				// The cloned block is moved to where the real block is now; on the synchronous
				// path both are null and this is skipped.
				shadowWorldBlockReference.Position = realWorldBlockReference.Position;
			}


			Vector2 direction;

			// Keys face along their rotation and apples straight down the Y axis; other bodies use
			// their normalised average vector.
			if(this.bodyAsKey != null)
			{
				direction = RotationHelper.AngleToVector2(this.bodyAsKey.body.Rotation);
				direction.Normalize();
			}
			else if(this.isApple == true)
			{
				direction = new Vector2(0, 1);
			}
			else
			{
				direction = body.AverageVector;
				direction.Normalize();
			}

			Vector2 normalAdjustedDirection = direction;
			
			if(this.bodyAsPlayer != null)
			{
				normalAdjustedDirection *= this.bodyAsPlayer.positionalOffset;
			}

			// This offset is added to every stamp: the facing direction (scaled by the player's
			// positional offset), pulled 6 units against the light, plus AppliedOffset.
			normalAdjustedDirection -= 6 * LightDirection;

			normalAdjustedDirection += AppliedOffset;

			Transparency.Update();

			for(int i = 0; i < points.Length; i ++)
				points[i].Update();


			Vector2 orthogonal = RotationHelper.GetOrthogonal(ref direction);

			// The sign of the angle between facing and light picks the rotation used for the
			// occlusion search below.
			bool clockwise = MathUtils.VectorAngle(ref direction, ref LightDirection) > 0;

			Vector2 topRightPoint, topPosition, bottomLeftPoint;

			// A ball's end line is perpendicular to the light, and a key's is perpendicular to its
			// rotation; for other bodies the line runs along the facing direction.
			if(bodyIsBall)
			{
				var ortho = RotationHelper.GetOrthogonal(ref LightDirection);

				topRightPoint = position + normalAverageHalfHeightBottom * ortho;
				topPosition = position;
				bottomLeftPoint = position - normalAverageHalfHeightTop * ortho;
			}
			else if(bodyAsKey != null)
			{
				topRightPoint = position + normalAverageHalfHeightBottom * orthogonal;
				topPosition = position;
				bottomLeftPoint = position - normalAverageHalfHeightTop * orthogonal;
			}
			else
			{
				topRightPoint = position + normalAverageHalfHeightBottom * direction;
				topPosition = position; 
				bottomLeftPoint = position - normalAverageHalfHeightTop * direction;
			}


			Vector2 halfWayPoint = (bottomLeftPoint + topRightPoint) * 0.5f;

			// The nearest blocker behind any of the three end points sets a factor: under 30 units
			// gives 0, 30 to 70 units ramps as (d - 30) * 0.025, and 70 units or more gives 1.
			// Example: d = 50 gives 0.5.
			float closestOppositeDistanceSquared = Math.Min(GetClosestOppositeDistanceSquared(physicsSimulator, halfWayPoint), Math.Min(GetClosestOppositeDistanceSquared(physicsSimulator, topRightPoint), GetClosestOppositeDistanceSquared(physicsSimulator, bottomLeftPoint)));

			if(closestOppositeDistanceSquared < 70 * 70)
			{
				if(closestOppositeDistanceSquared < 30 * 30)
				{
					closestOppositeDistanceSquared = 0;
				}
				else
				{
					closestOppositeDistanceSquared = (((float)Math.Sqrt(closestOppositeDistanceSquared) - 30) * 0.025f);
				}
			}
			else
			{
				closestOppositeDistanceSquared = 1;
			}

			for(int i = 0; i < this.NumberOfVerticalPoints; i ++)
			{
				ShadowPoint p = this.points[i];
				// Samples are spread evenly from topRightPoint to bottomLeftPoint, and each one is
				// cast 300 units along the light.
				Vector2 temp = Vector2.Lerp(topRightPoint, bottomLeftPoint, (float)i / (NumberOfVerticalPoints - 1));

				Vector2 reverseStart = temp;
				Vector2 reverseEnd = reverseStart + LightDirection * 300;
				
				if(this.GetRayCast(physicsSimulator, p, reverseStart, reverseEnd) == true)
				{
					p.Angle = TheBridge.Mathematics.RotationHelper.Vector2ToAngle(p.Normal.X, p.Normal.Y);
				}
			}


			if(skipDropedShadow == true)
			{
				leftRightHLeftHRightPointsTransparencies[0] = leftRightHLeftHRightPointsTransparencies[1] = (isApple ? 1.0f : 0.5f);
			}
			else
			{
				float t;

				Vector2.Dot(ref direction, ref LightDirection, out t);

				// The angle between facing and light, divided by pi, lies in 0 to 1; the vertical
				// opacity is 0 when facing along the light and reaches 0.5 at 90 degrees or more.
				t = (float)Math.Acos(t) / 3.14159265f;
				leftRightHLeftHRightPointsTransparencies[0] = leftRightHLeftHRightPointsTransparencies[1] = 0.5f * MathHelper.Clamp(t * 2, 0, 1);
			}
			
			if(skipDropedShadow == false)
			{
				// Horizontal samples span shadowWidth across the facing direction, and each is
				// cast 300 units along the facing direction.
				Vector2 beginPoint = position - shadowWidth * 0.5f * orthogonal;
				Vector2 endPoint = position + shadowWidth * 0.5f * orthogonal;

				for(int i = this.NumberOfVerticalPoints; i < points.Length; i ++)
				{
					ShadowPoint p = points[i];

					Vector2 temp = Vector2.Lerp(beginPoint, endPoint, (float)(i - this.NumberOfVerticalPoints) / (NumberOfHorizontalPoints - 1));

					Vector2 reverseStart = temp;
					Vector2 reverseEnd = reverseStart + 300 * direction;
					
					if(this.GetRayCast(physicsSimulator, p, reverseStart, reverseEnd) == true)
					{
						p.Angle = TheBridge.Mathematics.RotationHelper.Vector2ToAngle(p.Normal.X, p.Normal.Y);
					}
				}

				// The horizontal opacity is the complement: a vertical value of 0.5 gives 1 - 0.4
				// = 0.6.
				leftRightHLeftHRightPointsTransparencies[3] = leftRightHLeftHRightPointsTransparencies[2] = 1 - (leftRightHLeftHRightPointsTransparencies[0] * 0.8f);
			}

			// Maps the blocker factor into 0.5 to 1, so a nearby blocker halves the shadow at
			// most. Example: 0.5 becomes 0.75.
			closestOppositeDistanceSquared = (closestOppositeDistanceSquared * 0.5f) + 0.5f;

			float finalTransparency = this.Transparency.Value * closestOppositeDistanceSquared * this.TransparencyOverride * this.pointSimplificationTransparencyMultiplier;

			DivideLeftAndRight(0, NumberOfVerticalPoints, 0);

			if(skipDropedShadow == false)
				DivideLeftAndRight(NumberOfVerticalPoints, NumberOfHorizontalPoints, 2);

			Vector2 temp1;

			// The facing direction is rotated by pi/8 or 7pi/8, depending on clockwise, and scaled
			// to 300; the samples below are ranked by squared distance to this vector.
			direction = RotationHelper.AngleToVector2(RotationHelper.Vector2ToAngle(direction.X, direction.Y) + ((clockwise ? 7 : 1) * (float)Math.PI * 0.25f * 0.5f)) * 300;

			for(int i = 0; i < (skipDropedShadow ? 1 : 2); i ++)
			{
				ShadowPoint p = null;
				float distancesquared = float.MaxValue;
				ShadowPoint p1 = null;
				float distancesquared1 = float.MaxValue;

				// Among the samples of this pair of lists that lie within 100 units of
				// topRightPoint, this keeps the nearest (p) and second-nearest (p1) to that
				// vector.
				for(int j = (i == 0) ? 0 : 2; j < ((i == 0) ? 2 : 4); j ++)
				{
					ShadowPoint[] points = leftRightHorizontalPoints[j];

					for(int k = 0, length = leftRightHLeftHRightPointsLength[j]; k < length; k ++)
					{
						if((points[k].Position - topRightPoint).LengthSquared() < (100 * 100))
						{
							float currentLengthSquared = (points[k].Position - direction).LengthSquared();

							if(currentLengthSquared < distancesquared)
							{
								distancesquared1 = distancesquared;
								p1 = p;

								distancesquared = currentLengthSquared;
								p = points[k];
							}
							else if((currentLengthSquared < distancesquared1) && (currentLengthSquared != distancesquared))
							{
								distancesquared1 = currentLengthSquared;
								p1 = points[k];
							}
						}
					}
				}

				if(p != null && p1 != null)
				{
					// Extends 35 units beyond p, away from p1, and casts from the body centre to
					// twice that distance to find anything that covers the edge.
					Vector2 offsetPerTransparency = p.Position - p1.Position;

					if(offsetPerTransparency.LengthSquared() > 0)
					{
						offsetPerTransparency.Normalize();

						offsetPerTransparency *= (35);
					}
					
					Vector2 reverseStart = p.Position + offsetPerTransparency;
					temp1 = reverseStart - halfWayPoint;
					Vector2 reverseEnd = (halfWayPoint) + 2 * temp1;
			
					if(this.GetRayCast(physicsSimulator, reverseCast, halfWayPoint, reverseEnd) == true)
					{
						// The two edge samples are placed just above the covering hit's depth.
						p.LayerDepth = Math.Max(p.LayerDepth, reverseCast.LayerDepth + 0.0001f);
				
						p1.LayerDepth = p.LayerDepth;
					}
				}
			}

			for(int i = 0; i < (skipDropedShadow ? 2 : 4); i ++)
			{
				// The base opacity is about 230.77 for the vertical lists and 150 for the
				// horizontal lists, scaled by the combined transparency.
				float transparencyCoefficient = ((i < 2) ? 230.7692f : 150f) * finalTransparency;

				int length = leftRightHLeftHRightPointsLength[i];

				if(length > 2)
				{
					ShadowPoint[] points = leftRightHorizontalPoints[i];

					// A middle sample whose normal angle differs more from either neighbour than
					// the neighbours differ from each other is replaced by the midpoint of its
					// neighbours.
					for(int j = 1; j < length - 1; j ++)
					{
						float tempA = RotationHelper.AngleDifference(points[j - 1].Angle, points[j + 1].Angle);

						if((RotationHelper.AngleDifference(points[j - 1].Angle, points[j].Angle) > tempA) || (RotationHelper.AngleDifference(points[j].Angle, points[j + 1].Angle) > tempA))
						{
							points[j].Position = Vector2.Lerp(points[j - 1].Position, points[j + 1].Position, 0.5f);
							points[j].Normal = Vector2.Lerp(points[j - 1].Normal, points[j + 1].Normal, 0.5f);
						}
					}

					// When the first two normals differ by at least this many radians, the first
					// sample takes the second one's normal.
					if(RotationHelper.AngleDifference(points[0].Angle, points[1].Angle) >= 1.555088427f)
					{
						points[0].Normal = points[1].Normal;
					}


					float layerDepth = 0;

					float distanceRemainderCarry = 0;

					for(int j = 0; j < (length - 1); j ++)
					{
						// A segment takes the highest layer depth of any sample within squared
						// distance 3000 of its start; if none is at or above zero it falls back to
						// layerDepthOverride. Either way it is nudged up by 0.0001.
						float iLayerDepthCoefficient = -1;

						for(int k = 0; k < this.points.Length; k ++)
						{
							ShadowPoint p = this.points[k];

							if(p.LayerDepth > iLayerDepthCoefficient)
							{
								if((p.Position - points[j].Position).LengthSquared() < 3000)
								{
									iLayerDepthCoefficient = p.LayerDepth;
								}
							}
						}

						if(iLayerDepthCoefficient < 0)
						{
							iLayerDepthCoefficient = layerDepthOverride;
						}

						iLayerDepthCoefficient += 0.0001f;

						// Beyond MaxDistanceSqaured, the sample fades toward 0 and is held at its
						// previous position.
						if((points[j + 1].Position - position).LengthSquared() > this.MaxDistanceSqaured)
						{
							if(j == 0)
							{
								points[j].RelativeTransparency.GoTo(0, 0.25f);
								points[j].RelativeTransparency.GoTo(0, 0.25f);
							}
							else
							{
								points[j + 1].RelativeTransparency.GoTo(0, 0.4f);
							}
							
							// When a previous position is recorded, a bend between the last two
							// previous segments where both the angle and pi minus it exceed pi/4
							// ends this list.
							if(points[j + 1].PreviousPosition.X != -100000000)
							{
								if(j > 0)
								{
									Vector2 tempV1 = points[j].PreviousPosition - points[j - 1].PreviousPosition;
									Vector2 tempV2 = points[j + 1].PreviousPosition - points[j].PreviousPosition;

									double angle = MathUtils.VectorAngle(ref tempV1, ref tempV2);

									double flipped = (Math.PI) - angle;

									if(Math.Min(flipped, MathUtils.VectorAngle(ref tempV1, ref tempV2)) > (Math.PI / 4))
									{
										break;
									}
								}

								Vector2 firstvector = (points[j + 1].Position - points[j + 1].PreviousPosition);

								// A jump of more than 200 units resets the held position to the
								// current one.
								if(firstvector.LengthSquared() > (200 * 200))
								{
									points[j + 1].PreviousPosition = points[j + 1].Position;
								}

								points[j + 1].Position = points[j + 1].PreviousPosition;
							}
							else if(j > 0)
							{
								break;
							}
						}
						else
						{
							points[j + 1].RelativeTransparency.GoTo(1, 0.25f);
						}

						float distance = (points[j].Position - points[j + 1].Position).Length();

						// Stamps are spaced about every 2 units, and the rounding error carries to
						// the next segment. Example: two segments of length 7 give 3.5, rounded to
						// 4 with a carry of -0.5, then 3.5 - 0.5 = 3.
						float distanceRemainder = Math.Max(1, distance * 0.5f) + distanceRemainderCarry;

						int distanceDivisions = (int)Math.Round(distanceRemainder);

						distanceRemainderCarry = distanceRemainder - distanceDivisions;

						bool flagged = false;

						float spotTransparencyMultiplier = (bodyAsKey == null) ? 1 : Math.Max(0.2f, distance * 0.2f);

						float spotLargenessMultiplier = (bodyAsKey == null) ? 1 : 1.3f;

						// For segments longer than 1.55 units the opacity is scaled by 1.55 /
						// distance, and for segments shorter than 1 unit by the distance itself.
						// Example: a length of 3 gives about 0.517. Keys of length 1 or less and
						// apples are exempt from one or both factors.
						float internalTransparencyCoefficient = transparencyCoefficient * leftRightHLeftHRightPointsTransparencies[i] * ((distance == 0 || isApple || (bodyAsKey != null && distance <= 1)) ? 1 : Math.Min(1.0f, (1.55f / distance))) * ((bodyAsKey != null && distance <= 1) ? 1 : Math.Min(1.0f, distance));

						for(int k = 0; k < distanceDivisions; k ++)
						{
							tempV2pos = Vector2.Lerp(points[j].Position, points[j + 1].Position, (float)k / distanceDivisions);

							// Each stamp is pushed along the light by 12% of its distance from
							// topRightPoint, stretching the shadow away from the body.
							tempV2pos += (tempV2pos - topRightPoint).Length() * LightDirection * 0.12f;

							tempV2rot = Vector2.Lerp(points[j].Normal, points[j + 1].Normal, (float)k / distanceDivisions);

							// Full strength within 50 units of the body, falling with the inverse
							// square beyond that. Example: at 100 units the value is 2500 / 10000
							// = 0.25.
							float transparencyMultiply = MathHelper.Clamp(2500.0f / (tempV2pos - position).LengthSquared() * spotTransparencyMultiplier, 0, 1);

							// Only the right horizontal list is reshaped: x = 0.25 gives 0.0625 *
							// 1.75 * 0.75 + 0.0625, about 0.145.
							if(i > 2)
							{
								float tempTransparencyMultiply = transparencyMultiply * transparencyMultiply;
								float tempTransparencyMultiply1 = 1.0f - transparencyMultiply;
	
								transparencyMultiply = ((tempTransparencyMultiply * (tempTransparencyMultiply1 + 1)) * tempTransparencyMultiply1) + tempTransparencyMultiply;
							}

							// Once a stamp is this faint, the rest of the list is skipped.
							if(transparencyMultiply < 0.0005f)
							{
								flagged = true;
								break;
							}

							float transparency = MathHelper.Lerp(points[j].RelativeTransparency.Value, points[j + 1].RelativeTransparency.Value, (float)k / distanceDivisions);

							float rotation = RotationHelper.Vector2ToAngle(tempV2rot.X, tempV2rot.Y) + (float)(Math.PI * 0.5f);

							// The opacity goes into all four colour channels, and a stamp that
							// rounds to 0 is not queued.
							byte opacity = (byte)Math.Round((internalTransparencyCoefficient) * transparency * transparencyMultiply);

							if(opacity > 0)
							{
								tempColor.R = tempColor.G = tempColor.B = tempColor.A = opacity;
							
								Vector2 adaptedPosition = tempV2pos + body.drawOffset + normalAdjustedDirection;

								// Fainter stamps are drawn larger, from 0.2 up to 0.5 times Scale;
								// players never go below 0.375.
								float multiplySmallness = Scale * (0.2f + (1 - transparencyMultiply) * 0.3f) * spotLargenessMultiplier;

								if(this.bodyAsPlayer != null)
								{
									multiplySmallness = Math.Max(multiplySmallness, 0.375f);
								}
								else if(this.bodyIsBall)
								{
									float lengthSquared = (topPosition - tempV2pos).LengthSquared();
									
									// Ball stamps near the centre are enlarged. Example: at the
									// centre the factor is 1 + 3 * (8000 / 20000) = 2.2.
									multiplySmallness *= 1 + 3 * MathHelper.Clamp(((8000 - lengthSquared) / 20000), 0, 1);
								}

								if(currentRenderingIndex < renderBuffer.Length)
								{
									renderBuffer[currentRenderingIndex].Terminate = false;

									renderBuffer[currentRenderingIndex].DrawSpot = adaptedPosition;
									
									// Even entries are stored relative to the body, so Draw adds
									// the body's position at draw time and they follow it between
									// computations; odd entries stay in world space.
									if((currentRenderingIndex % 2) == 0)
									{
										renderBuffer[currentRenderingIndex].DrawnRelative = true;
										renderBuffer[currentRenderingIndex].DrawSpot = renderBuffer[currentRenderingIndex].DrawSpot - position;
									}
									else
									{
										renderBuffer[currentRenderingIndex].DrawnRelative = false;
									}
									
									renderBuffer[currentRenderingIndex].Color = tempColor;
									renderBuffer[currentRenderingIndex].Angle = rotation;
									renderBuffer[currentRenderingIndex].Scale = multiplySmallness;
									renderBuffer[currentRenderingIndex].LayerDepth = iLayerDepthCoefficient + layerDepth;

									currentRenderingIndex ++;
								}
										
							}

							// Each step lowers the depth slightly so later stamps sort beneath
							// earlier ones, whether or not a stamp was queued.
							layerDepth -= 0.0000001f;
						}

						if(flagged == true)
						{
							break;
						}
					}
				}
			}

			// When the buffer is full there is no terminator, and Draw stops at its end instead.
			if(currentRenderingIndex < renderBuffer.Length)
			{
				renderBuffer[currentRenderingIndex].Terminate = true;
			}
		}

		/// <summary>
		/// The next three Draw calls compute on the calling thread, and the workers skip this
		/// display until then.
		/// </summary>
		public void TemporarilyDrawSync()
		{
			timesToDrawSync = 3;
		}

		public void Draw(Vector2 drawOffset)
		{
			tempSingleArray[0] = drawOffset;

			Draw(tempSingleArray);
		}

		/// <summary>
		/// The normal path only registers the display and makes sure the worker worlds exist.
		/// Apples and synchronous mode compute here against the live level world. Either way, the
		/// current buffer is then drawn once per offset.
		/// </summary>
		public void Draw(Vector2[] drawOffsets)
		{
			if((isApple == false) && (timesToDrawSync == 0))
			{
				// The alternate simulator is cloned first, and then the body's level world is
				// added into the same worker worlds.
				if(physicsSimulators[0] == null)
				{
					if(GameWorld.player.level is LevelBase)
					{
						if ((GameWorld.player.level as LevelBase).alternatePhysicsSimulator != null)
							ClonePhysicsSimulator((GameWorld.player.level as LevelBase).alternatePhysicsSimulator);
					}

					ClonePhysicsSimulator(this.body.level.physicsSimulator);
				}

				if(allShadowDisplays[this.body.DynamicBodyIndex] == null)
					allShadowDisplays[this.body.DynamicBodyIndex] = this;
			}
			else
			{
				// The synchronous path needs a live level world to cast into.
				if(body.level == null || body.level.physicsSimulator == null)
					return;

				ComputeDrawSpots(body.level.physicsSimulator, null, null);	
				
				if(timesToDrawSync > 0)
					timesToDrawSync--;
			}

			for(int i = 0; i < this.renderBuffer.Length; i ++)
			{
				RenderingData currentIndex = this.renderBuffer[i];

				if(currentIndex.Terminate) break;

				for(int j = 0; j < drawOffsets.Length; j++)
				{
					Vector2 point = currentIndex.DrawSpot + drawOffsets[j];

					// Relative entries get the body's current position, not the one it had when
					// they were computed.
					if(currentIndex.DrawnRelative == true)
						point += this.body.body.Position;

					if(CanDrawAtWorldPoint(ref point) == true)
						Drawer.Draw(
							texture,
							point,
							clip,
							currentIndex.Color,
							currentIndex.Angle,
							origin,
							currentIndex.Scale,
							SpriteEffects.None,
							currentIndex.LayerDepth
						);
				}
			}

			// Marks the display as drawn, which allows ComputeDrawSpots to run on later calls.
			hasDrawBeenCalled = true;
		}
	}
}
