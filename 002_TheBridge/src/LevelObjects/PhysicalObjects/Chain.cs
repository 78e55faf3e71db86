/*
 * Builds and runs a hanging chain of jointed physics bodies, pinned at one or two world points and
 * optionally ending on a moving body. Each constructor lays out the links along a path, filters
 * their collisions, and joins neighbours with revolute joints. Each Update applies vortex forces,
 * records or replays link states for time backtracking, toggles the bodies on camera range or
 * rewind, retunes layer depths, and plays a bend sound. Draw then tiles alternating rope sprites
 * along each gap between consecutive anchors.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using FarseerPhysics;
using FarseerPhysics.Common;
using FarseerPhysics.Common.Decomposition;
using FarseerPhysics.Factories;
using FarseerPhysics.Collision;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Dynamics.Joints;
using Microsoft.Xna.Framework.Graphics;
using TheBridge.Rendering;
using TheBridge.Levels;
using TheBridge.Mathematics;
using TheBridge.Audio;
using TheBridge.Audio.Enums;
using TheBridge.GameElements;
using TheBridge.Clock;
using TheBridge.LevelObjects.Gravity;
using TheBridge.Levels.Hub;

namespace TheBridge.LevelObjects.PhysicalObjects
{
	/// <summary>
	/// The links array is the shared state: constructors fill it, Update and the helpers move or
	/// toggle its bodies, and Draw reads their positions each frame.
	/// </summary>
	class Chain : LevelObject
	{
		/// <summary>
		/// Links within 60 units of the connecting body (60 squared is 3600) may be pushed behind
		/// it in depth by Update.
		/// </summary>
		private const float DistSqToCheckForChainLinkLayerDepth = 3600; // 60 * 60

		/// <summary>
		/// Draw spaces sprites about this many units apart on the end segments; the height is the
		/// spacing used to work out how many links fit a span.
		/// </summary>
		private const float ChainLinkWidth = 10f;
		private const float ChainLinkHeight = 25f;

		/// <summary>
		/// Filled once per constructor, one entry per physics body; index 0 is the link pinned at
		/// the first attach point.
		/// </summary>
		public ChainLink[] links;
		private Vector2 worldAttachPoint;

		/// <summary>
		/// When set, Update reassigns each link's layer depth from whichever escherian trigger
		/// region contains it, and Draw uses the connecting body's draw offset.
		/// </summary>
		public Boolean EnableETRChecking;

		public float Transparency;

		public DynamicBody connectingBody;
		private Boolean previouslyInRange;
		/// <summary>
		/// Squared distance between the chain's two ends at construction time.
		/// </summary>
		public float initialDS;

		/// <summary>
		/// The two sprite types Draw alternates between; the first constructor picks weight images
		/// instead of rope pieces when the connecting body is inverted.
		/// </summary>
		private readonly ImageType imageType0;
		private readonly ImageType imageType1;

		public Boolean ForceDrawOffset;
		public Vector2 ForcedDrawOffset;

		public Boolean DrawEvenIfNotEnabled;

		private Boolean previouslyBacktracking;

		/// <summary>
		/// Reused by Draw as the position of each sprite.
		/// </summary>
		private Vector2 tempVector;

		/// <summary>
		/// When set, the proximity check at the end of Update leaves link depths alone.
		/// </summary>
		public Boolean NeverChangeLDIfNotEnableETRChecking;

		/// <summary>
		/// Optional; when set, MaintainVortexForces pushes links inside its region.
		/// </summary>
		public Vortex vortex;

		public Chain(Level level, DynamicBody connectingBody, Vector2 worldAttachPoint) : this(level, connectingBody, worldAttachPoint, 1f) { }
		public Chain(Level level, DynamicBody connectingBody, Vector2 worldAttachPoint, float chainMassMultiplier) : this(level, connectingBody, worldAttachPoint, chainMassMultiplier, 1f) { }
		/// <summary>
		/// Chain from a fixed point down to a dynamic body; the chain draws just behind that body,
		/// 0.001 lower in layer depth.
		/// </summary>
		public Chain(Level level, DynamicBody connectingBody, Vector2 worldAttachPoint, float chainMassMultiplier, float additionalChainMassMultiplierForLast10)
			: base(level, connectingBody.LayerDepth - 0.001f) {
			ForceDrawOffset = false;
			ForcedDrawOffset = Vector2.Zero;
			imageType0 = connectingBody.body.Inverted ? ImageType.RopeWeight0 : ImageType.RopePiece0;
			imageType1 = connectingBody.body.Inverted ? ImageType.RopeWeight1 : ImageType.RopePiece1;
			EnableETRChecking = false;
			previouslyInRange = true;
			tempVector = new Vector2();

			this.worldAttachPoint = worldAttachPoint;

			this.connectingBody = connectingBody;

			DrawEvenIfNotEnabled = false;

			// The unit vector points from the body toward the attach point, so subtracting it
			// moves the stored attach point 8.59 units toward the body.
			Vector2 unitDelta = this.worldAttachPoint - this.connectingBody.body.Position;
			unitDelta.Normalize();
			this.worldAttachPoint -= 8.59f * unitDelta;
			float distance = (this.worldAttachPoint - this.connectingBody.body.Position).Length();
			// One link per 25 units, rounded up: a 100-unit gap gives 4 links, a 101-unit gap
			// gives 5.
			int linkCount = (int)Math.Ceiling(distance / (ChainLinkHeight));
		
			Path pathOfPoints = new Path();

			// The path starts half a link (12.5) below the attach point and spans linkCount - 1
			// link heights, so link centres sit one link height apart.
			pathOfPoints.Add(worldAttachPoint - 12.5f * unitDelta);
			pathOfPoints.Add(worldAttachPoint - 12.5f * unitDelta - unitDelta * ChainLinkHeight * (linkCount - 1));
			pathOfPoints.Closed = false;

			// The anchors at plus and minus 12.5 used below lie at the ends of each 25-unit link.
			Vertices rectangle = PolygonTools.CreateRectangle(5f, 12.5f);
			PolygonShape rectPoly = new PolygonShape(rectangle, 5000f);
			Body[] chainLinkBodies = PathManager.EvenlyDistributeShapesAlongPath(level.physicsSimulator,
				pathOfPoints, rectPoly, BodyType.Dynamic, linkCount, connectingBody.body.gravityPlane).ToArray();

			// Each entry is filled in place with its body and the starting pose Reset returns to.
			links = new ChainLink[chainLinkBodies.Length];
			for (int i = 0; i < links.Length; i++) {
				links[i].Body = chainLinkBodies[i];
				links[i].InitialPosition = chainLinkBodies[i].Position;
				links[i].InitialRotation = chainLinkBodies[i].Rotation;
				links[i].LayerDepth = LayerDepth;

				links[i].Body.Mass *= chainMassMultiplier;
				// With fewer than 10 links, links.Length - 10 is negative, so every link gets the
				// extra multiplier; with 14 links, indices 4 through 13 do.
				if ((i >= (links.Length - 10))) {
					links[i].Body.Mass *= additionalChainMassMultiplierForLast10;
				}
				links[i].PreviousStates = new ChainBodyBacktrackStateManager(this, i);
			}

			// Links share the same negative collision group, which in Farseer stops them colliding
			// with one another; they also skip the connecting body's fixtures.
			for (int i = 0; i < chainLinkBodies.Length; i++)
			{
				Body currentBody = chainLinkBodies[i];
				currentBody.Inverted = connectingBody.body.Inverted;
				for (int j = 0; j < currentBody.FixtureList.Count; j++)
				{
					Fixture currentFixture = currentBody.FixtureList[j];
					currentFixture.CollisionFilter.CollisionGroup = -2;
					for (int k = 0; k < connectingBody.body.FixtureList.Count; k++) {
						currentFixture.CollisionFilter.IgnoreCollisionWith(connectingBody.body.FixtureList[k]);
					}
				}
			}


			// Pins the top end of link 0 to the attach point passed in.
			JointFactory.CreateFixedRevoluteJoint(level.physicsSimulator, chainLinkBodies[0], new Vector2(0, 12.5f), worldAttachPoint);

			// Joins the top of each link to the bottom of the one before; link 0 has no such
			// joint, so its Joint field stays unset.
			for (int i = 1; i < chainLinkBodies.Length; i++)
			{
				RevoluteJoint currentRevJoint = new RevoluteJoint(chainLinkBodies[i], chainLinkBodies[i - 1], new Vector2(0, 12.5f), new Vector2(0, -12.5f));
				currentRevJoint.CollideConnected = false;
				level.physicsSimulator.AddJoint(currentRevJoint);
				links[i].Joint = currentRevJoint;
				links[i].InitialJointImpulse = currentRevJoint._impulse;
			}

			// Hangs the connecting body's centre from the bottom of the last link.
			RevoluteJoint lastRevJoint = new RevoluteJoint(chainLinkBodies[chainLinkBodies.Length - 1], connectingBody.body, new Vector2(0, -12.5f), new Vector2(0));
			lastRevJoint.CollideConnected = false;
			level.physicsSimulator.AddJoint(lastRevJoint);

			initialDS = (worldAttachPoint - this.connectingBody.body.Position).LengthSquared();

			// The connecting body's damping is set first, then copied to every link so the whole
			// chain settles at the same rate.
			this.connectingBody.body.AngularDamping = 8f;
			this.connectingBody.body.LinearDamping = 0.8f;

			for (int i = 0; i < chainLinkBodies.Length; i++)
			{
				Body currentBody = chainLinkBodies[i];
				currentBody.LinearDamping = this.connectingBody.body.LinearDamping;
				currentBody.AngularDamping = this.connectingBody.body.AngularDamping;
			}

			NeverChangeLDIfNotEnableETRChecking = false;
		}
		public Chain(Level level, float layerDepth, Vector2 worldAttachPointA, Vector2 intermediateWorldPoint, Vector2 worldAttachPointB) : this(level, layerDepth, worldAttachPointA, intermediateWorldPoint, worldAttachPointB, 1f) { }
		/// <summary>
		/// Chain pinned at both ends, optionally bending at an intermediate point; no connecting
		/// body is set, so the chain is laid out in the normal gravity plane.
		/// </summary>
		public Chain(Level level, float layerDepth, Vector2 worldAttachPointA, Vector2 intermediateWorldPoint, Vector2 worldAttachPointB, float chainMassMultiplier)
			: base(level, layerDepth)
		{
			ForceDrawOffset = false;
			ForcedDrawOffset = Vector2.Zero;
			imageType0 = ImageType.RopePiece0;
			imageType1 = ImageType.RopePiece1;
			worldAttachPoint = worldAttachPointA;
			EnableETRChecking = false;
			previouslyInRange = true;
			tempVector = new Vector2();

			Vector2 unitDelta = worldAttachPointA - intermediateWorldPoint;
			unitDelta.Normalize();
			worldAttachPointA -= 8.59f * unitDelta;
			float distance = (worldAttachPointA - intermediateWorldPoint).Length();
			int linkCount = (int)Math.Ceiling(distance / (ChainLinkHeight));

			Path pathOfPoints = new Path();

			pathOfPoints.Add(worldAttachPointA - 12.5f * unitDelta);
			pathOfPoints.Add(worldAttachPointA - 12.5f * unitDelta - unitDelta * ChainLinkHeight * (linkCount - 1));

			// When the intermediate point equals B, the chain is a single straight run from A;
			// otherwise a second run to B is added with its own link count.
			if (!intermediateWorldPoint.Equals(worldAttachPointB))
			{
				unitDelta = intermediateWorldPoint - worldAttachPointB;
				unitDelta.Normalize();
				intermediateWorldPoint -= 8.59f * unitDelta;
				distance = (intermediateWorldPoint - worldAttachPointB).Length();
				int linkCount2 = (int)Math.Ceiling(distance / (ChainLinkHeight));
				linkCount += linkCount2;
				// The third path point ends the second run, and the distributor spreads all
				// linkCount links over the whole bent path.
				pathOfPoints.Add(intermediateWorldPoint - 12.5f * unitDelta - unitDelta * ChainLinkHeight * (linkCount2 - 1));
			}

			pathOfPoints.Closed = false;

			Vertices rectangle = PolygonTools.CreateRectangle(5f, 12.5f);
			PolygonShape rectPoly = new PolygonShape(rectangle, 5000f);
			Body[] chainLinkBodies = PathManager.EvenlyDistributeShapesAlongPath(level.physicsSimulator,
				pathOfPoints, rectPoly, BodyType.Dynamic, linkCount, connectingBody == null ? GravityPlane.Normal : connectingBody.body.gravityPlane).ToArray();

			links = new ChainLink[chainLinkBodies.Length];
			for (int i = 0; i < links.Length; i++)
			{
				links[i].Body = chainLinkBodies[i];
				links[i].InitialPosition = chainLinkBodies[i].Position;
				links[i].InitialRotation = chainLinkBodies[i].Rotation;
				links[i].LayerDepth = LayerDepth;

				links[i].Body.Mass *= chainMassMultiplier;
				links[i].PreviousStates = new ChainBodyBacktrackStateManager(this, i);
			}

			for (int i = 0; i < chainLinkBodies.Length; i++)
			{
				for (int j = 0; j < chainLinkBodies[i].FixtureList.Count; j++)
				{
					chainLinkBodies[i].FixtureList[j].CollisionFilter.CollisionGroup = -2;
				}
			}


			JointFactory.CreateFixedRevoluteJoint(level.physicsSimulator, chainLinkBodies[0], new Vector2(0, 12.5f), worldAttachPointA);
			// Both end links are pinned, so the chain hangs between A and B.
			JointFactory.CreateFixedRevoluteJoint(level.physicsSimulator, chainLinkBodies[chainLinkBodies.Length - 1], new Vector2(0, 12.5f), worldAttachPointB);

			for (int i = 1; i < chainLinkBodies.Length; i++)
			{
				RevoluteJoint currentRevJoint = new RevoluteJoint(chainLinkBodies[i], chainLinkBodies[i - 1], new Vector2(0, 12.5f), new Vector2(0, -12.5f));
				currentRevJoint.CollideConnected = false;
				level.physicsSimulator.AddJoint(currentRevJoint);
				links[i].Joint = currentRevJoint;
				links[i].InitialJointImpulse = currentRevJoint._impulse;
			}

			initialDS = (worldAttachPointA - worldAttachPointB).LengthSquared();

			for (int i = 0; i < chainLinkBodies.Length; i++)
			{
				Body currentBody = chainLinkBodies[i];
				currentBody.LinearDamping = 0.8f;
				currentBody.AngularDamping = 8f;
			}

			NeverChangeLDIfNotEnableETRChecking = false;
		}
		public Chain(Level level, float layerDepth, Vector2 worldAttachPointA, Vector2 nonStaticEndPoint) : this(level, layerDepth, worldAttachPointA, nonStaticEndPoint, 1f) { }
		public Chain(Level level, float layerDepth, Vector2 worldAttachPointA, Vector2 nonStaticEndPoint, float chainMassMultiplier) : this(level, layerDepth, worldAttachPointA, nonStaticEndPoint, chainMassMultiplier, GravityPlane.Normal) { }
		/// <summary>
		/// Chain pinned only at A with its far end hanging free; link density here is 1 rather than
		/// the 5000 used by the other constructors.
		/// </summary>
		public Chain(Level level, float layerDepth, Vector2 worldAttachPointA, Vector2 nonStaticEndPoint, float chainMassMultiplier, GravityPlane gravityPlane)
			: base(level, layerDepth)
		{
			ForceDrawOffset = false;
			ForcedDrawOffset = Vector2.Zero;
			imageType0 = ImageType.RopePiece0;
			imageType1 = ImageType.RopePiece1;
			worldAttachPoint = worldAttachPointA;
			EnableETRChecking = false;
			previouslyInRange = true;
			tempVector = new Vector2();

			Vector2 unitDelta = worldAttachPointA - nonStaticEndPoint;
			unitDelta.Normalize();
			worldAttachPointA -= 8.59f * unitDelta;
			float distance = (worldAttachPointA - nonStaticEndPoint).Length();
			int linkCount = (int)Math.Ceiling(distance / (ChainLinkHeight));

			Path pathOfPoints = new Path();

			pathOfPoints.Add(worldAttachPointA - 12.5f * unitDelta);
			pathOfPoints.Add(worldAttachPointA - 12.5f * unitDelta - unitDelta * ChainLinkHeight * (linkCount - 1));
			pathOfPoints.Closed = false;

			Vertices rectangle = PolygonTools.CreateRectangle(5f, 12.5f);
			PolygonShape rectPoly = new PolygonShape(rectangle, 1f);
			Body[] chainLinkBodies = PathManager.EvenlyDistributeShapesAlongPath(level.physicsSimulator,
				pathOfPoints, rectPoly, BodyType.Dynamic, linkCount, gravityPlane).ToArray();

			links = new ChainLink[chainLinkBodies.Length];
			for (int i = 0; i < links.Length; i++)
			{
				links[i].Body = chainLinkBodies[i];
				links[i].InitialPosition = chainLinkBodies[i].Position;
				links[i].InitialRotation = chainLinkBodies[i].Rotation;
				links[i].LayerDepth = LayerDepth;

				links[i].Body.Mass *= chainMassMultiplier;
				links[i].PreviousStates = new ChainBodyBacktrackStateManager(this, i);
			}

			for (int i = 0; i < chainLinkBodies.Length; i++)
			{
				for (int j = 0; j < chainLinkBodies[i].FixtureList.Count; j++)
				{
					chainLinkBodies[i].FixtureList[j].CollisionFilter.CollisionGroup = -2;
				}
			}


			JointFactory.CreateFixedRevoluteJoint(level.physicsSimulator, chainLinkBodies[0], new Vector2(0, 12.5f), worldAttachPointA);

			for (int i = 1; i < chainLinkBodies.Length; i++)
			{
				RevoluteJoint currentRevJoint = new RevoluteJoint(chainLinkBodies[i], chainLinkBodies[i - 1], new Vector2(0, 12.5f), new Vector2(0, -12.5f));
				currentRevJoint.CollideConnected = false;
				level.physicsSimulator.AddJoint(currentRevJoint);
				links[i].Joint = currentRevJoint;
				links[i].InitialJointImpulse = currentRevJoint._impulse;
			}



			// Squared distance from the shifted A to the free end point.
			initialDS = (worldAttachPointA - nonStaticEndPoint).LengthSquared();

			for (int i = 0; i < chainLinkBodies.Length; i++)
			{
				Body currentBody = chainLinkBodies[i];
				currentBody.LinearDamping = 0.8f;
				currentBody.AngularDamping = 8f;
			}

			NeverChangeLDIfNotEnableETRChecking = false;
		}

		/// <summary>
		/// Restores every link's starting state, then makes the end links ignore all bodies in the
		/// simulator.
		/// </summary>
		public override void Reset()
		{
			base.Reset();

			for (int i = 0; i < links.Length; i++)
			{
				links[i].Reset();
			}

			// For every body in the world, both directions of the filter are set so the first and
			// last link collide with nothing; with an empty chain this step is skipped.
			if (links.Length > 0) {
				for (int k = 0; k < level.physicsSimulator.BodyList.Count; k++) {
					Body otherBody = level.physicsSimulator.BodyList[k];

					for (int i = 0; i < links[0].Body.FixtureList.Count; i++) {
						Fixture firstFixture = links[0].Body.FixtureList[i];

						for (int j = 0; j < otherBody.FixtureList.Count; j++) {
							Fixture otherFixture = otherBody.FixtureList[j];

							firstFixture.CollisionFilter.IgnoreCollisionWith(otherFixture);
							otherFixture.CollisionFilter.IgnoreCollisionWith(firstFixture);
						}
					}

					for (int i = 0; i < links[links.Length - 1].Body.FixtureList.Count; i++) {
						Fixture lastFixture = links[links.Length - 1].Body.FixtureList[i];

						for (int j = 0; j < otherBody.FixtureList.Count; j++) {
							Fixture otherFixture = otherBody.FixtureList[j];

							lastFixture.CollisionFilter.IgnoreCollisionWith(otherFixture);
							otherFixture.CollisionFilter.IgnoreCollisionWith(lastFixture);
						}
					}
				}
			}

			// Full opacity, and the rewind flag cleared so the next Update treats the chain as not
			// rewinding.
			Transparency = 1f;

			previouslyBacktracking = false;
		}

		/// <summary>
		/// Order matters: forces and state history come first, then body enabling, then the bend
		/// check, then layer depths.
		/// </summary>
		public override void Update()
		{
			base.Update();

			MaintainVortexForces();

			MaintainPreviousStates();

            // In the hub only, the chain is enabled or disabled when the connecting body moves
            // into or out of camera range; the flag makes each change happen once per crossing
            // rather than every frame.
            if (this.level is HubWorld && connectingBody != null)
			{
				if (!previouslyInRange && level.camera.IsInRange(connectingBody.body.Position))
				{
					previouslyInRange = true;
					this.Enable();
				}
				else if (previouslyInRange && !level.camera.IsInRange(connectingBody.body.Position))
				{
					previouslyInRange = false;
					this.Disable();
				}
			}

			// On the first frame after a rewind ends, bodies are re-enabled and the stored
			// previous angles reset, so the bend check does not treat the replayed jump as a bend.
			if (!TimeBacktracker.IsActive())
			{
				if (previouslyBacktracking)
				{
					for (int i = 0; i < links.Length; i++) {
						ChainLink link = links[i];

						link.Body.Enabled = true;
						link.ResetPreviousAngleAfterBacktrack();
					}
				}

				UpdateAnglesAndBendSounds();

				previouslyBacktracking = false;
			}
			else {
				// While rewinding, the bodies are disabled once on entry so the physics step does
				// not fight the states written by MaintainPreviousStates.
				if (!previouslyBacktracking) {
					for (int i = 0; i < links.Length; i++) {
						links[i].Body.Enabled = false;
					}
				}
				previouslyBacktracking = true;
			}

			// A link keeps its cached region while it stays inside it; otherwise the first region
			// in the global list that contains it wins, and a link in no region keeps its old
			// depth.
			if (this.EnableETRChecking)
			{
				for (int i = 0; i < links.Length; i++)
				{
					Vector2 link2link1center = links[i].Body.Position;
					if (links[i].EscherianTriggerRegion == null || !links[i].EscherianTriggerRegion.IsInsideRegion(ref link2link1center)) {
						links[i].EscherianTriggerRegion = null;

						for (int j = 0; j < EscherianTriggerRegion.AllRegions.Count; j++) {
							EscherianTriggerRegion region = EscherianTriggerRegion.AllRegions[j];

							if (region.IsInsideRegion(ref link2link1center)) {
								links[i].EscherianTriggerRegion = region;
								break;
							}
						}

						if (links[i].EscherianTriggerRegion != null) {
							links[i].LayerDepth = links[i].EscherianTriggerRegion.LayerDepth;
						}
					}
				}
			}

			// A link at or in front of the connecting body and within 60 units of it is set to
			// 0.0001 behind it.
			if (this.connectingBody != null && !this.NeverChangeLDIfNotEnableETRChecking) {
				for (int i = 0; i < this.links.Length; i++) {
					if (links[i].LayerDepth >= connectingBody.LayerDepth) {
						if ((links[i].Body.Position - connectingBody.body.Position).LengthSquared() <= Chain.DistSqToCheckForChainLinkLayerDepth) {
							links[i].LayerDepth = this.connectingBody.LayerDepth - 0.0001f;
						}
					}
				}
			}
		}

		/// <summary>
		/// Finds the interior link whose angle changed most among those whose velocity changed
		/// sharply, and plays one chain sound there, scaled by that bend and by camera distance.
		/// </summary>
		private void UpdateAnglesAndBendSounds() {
			float maxBend = -1f;
			Vector2 maxBendPos = new Vector2();

			// The first and last links are skipped because the angle needs a neighbour on each
			// side.
			for (int i = 1; i < links.Length - 1; i++) {
				// A squared change above 100 means the velocity changed by more than 10 units
				// since the last stored value.
				bool hasAccelerated = (links[i].Body.LinearVelocity - links[i].PreviousVelocity).LengthSquared() > 100f;
				links[i].CalculateAngleAndStorePreviousValues(ref links[i - 1], ref links[i + 1]);

				if (hasAccelerated) {
					float possibleMaxBend = Math.Abs(links[i].Angle - links[i].PreviousAngle);
					if (possibleMaxBend > maxBend) {
						maxBend = possibleMaxBend;
						maxBendPos = links[i].Body.Position;
					}
				}
			}

			// If no link qualified, maxBend stays at -1 and no sound plays. A bend of 0.1 becomes
			// 0.095, passes the 0.01 check, and gives 0.5 × 0.095 = 0.0475 before the camera
			// volume factor; the clamp caps the bend term at 0.2.
			maxBend -= 0.005f;
			if (maxBend > 0.01f) {
				// Pitch varies randomly within plus or minus 0.03, and pan follows the loudest
				// link's screen side.
				float chainBendSoundAmount = 0.5f * MathHelper.Clamp(maxBend, 0f, 0.2f) * level.camera.GetRelativeVolume(ref maxBendPos);
				if (chainBendSoundAmount > 0) {
					GameWorld.audioManager.PlaySound(false, SoundType.Chain, chainBendSoundAmount, ((float)level.random.NextDouble()) * 0.06f - 0.03f, level.camera.GetHorizontalPan(ref maxBendPos));
				}
			}
		}

		/// <summary>
		/// Inside an active vortex, links drop gravity and get the vortex force scaled by mass;
		/// links outside it get gravity back.
		/// </summary>
		public void MaintainVortexForces() {
			if (vortex != null) {
				Boolean anyForcesApplied = false;

				for (int i = 0; i < links.Length; i++) {
					ChainLink link = links[i];
					Vector2 linkPosition = link.Body.Position;

					if (vortex.IsOn && vortex.IsInsideRegion(ref linkPosition)) {
						link.Body.IgnoreGravity = true;
						// Multiplying by mass makes the vortex force act like an acceleration that
						// is the same for heavy and light links.
						link.Body.ApplyForce(this.vortex.GetForce(linkPosition, link.Body.LinearVelocity) * link.Body.Mass);

						anyForcesApplied = true;
					}
					else {
						link.Body.IgnoreGravity = false;
					}
				}

				// When the vortex is acting on the chain, or the connecting body's intersecting
				// region has points, links outside the vortex are pushed against gravity.
				if (this.connectingBody != null) {
					if (anyForcesApplied || this.connectingBody.intersectingRegions.WorldPoints.Count > 0) {
						Vector2 gravity = level.physicsSimulator.Gravity[(int)this.connectingBody.body.gravityPlane];
						gravity.Normalize();

						// The push is 425 times the first link's mass in the direction opposite to
						// the connecting body's gravity plane.
						Vector2 extraForce = -425f * gravity * links[0].Body.Mass;

						for (int i = 0; i < links.Length; i++) {
							ChainLink link = links[i];
							Vector2 linkPosition = link.Body.Position;

							if (!vortex.IsInsideRegion(ref linkPosition)) {
								link.Body.ApplyForce(ref extraForce);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Before the time backtracker has initialised, nothing is recorded. Otherwise each frame
		/// either pushes every link's state or pops one and applies it while rewinding, so history
		/// and replay stay frame-aligned.
		/// </summary>
		private void MaintainPreviousStates() {
			if (TimeBacktracker.HasInitiallized) {
				if (!TimeBacktracker.IsActive()) {
					for (int i = 0; i < this.links.Length; i++) {
						links[i].PreviousStates.Push();
					}
				}
				else {
					for (int i = 0; i < this.links.Length; i++) {
						links[i].PreviousStates.PopAndSet();
					}
				}
			}
		}

		/// <summary>
		/// Stops collisions in both directions between the given body and every link, and the
		/// connecting body if there is one; ResetCollision undoes exactly these pairs.
		/// </summary>
		public void IgnoreCollision(Body body)
		{
			for (int i = 0; i < links.Length; i++)
			{
				ChainLink link = links[i];

				for (int j = 0; j < link.Body.FixtureList.Count; j++)
				{
					Fixture linkFixture = link.Body.FixtureList[j];

					for (int k = 0; k < body.FixtureList.Count; k++)
					{
						Fixture bodyFixture = body.FixtureList[k];

						linkFixture.CollisionFilter.IgnoreCollisionWith(bodyFixture);
						bodyFixture.CollisionFilter.IgnoreCollisionWith(linkFixture);
					}
				}
			}

			if (connectingBody != null) {
				for (int j = 0; j < connectingBody.body.FixtureList.Count; j++) {
					Fixture connectingFixture = connectingBody.body.FixtureList[j];

					for (int k = 0; k < body.FixtureList.Count; k++) {
						Fixture bodyFixture = body.FixtureList[k];

						connectingFixture.CollisionFilter.IgnoreCollisionWith(bodyFixture);
						bodyFixture.CollisionFilter.IgnoreCollisionWith(connectingFixture);
					}
				}
			}
		}
		/// <summary>
		/// Mirror of IgnoreCollision, restoring the same fixture pairs in both directions.
		/// </summary>
		public void ResetCollision(Body body)
		{
			for (int i = 0; i < links.Length; i++)
			{
				ChainLink link = links[i];

				for (int j = 0; j < link.Body.FixtureList.Count; j++)
				{
					Fixture linkFixture = link.Body.FixtureList[j];

					for (int k = 0; k < body.FixtureList.Count; k++)
					{
						Fixture bodyFixture = body.FixtureList[k];

						linkFixture.CollisionFilter.RestoreCollisionWith(bodyFixture);
						bodyFixture.CollisionFilter.RestoreCollisionWith(linkFixture);
					}
				}
			}

			if (connectingBody != null) {
				for (int j = 0; j < connectingBody.body.FixtureList.Count; j++) {
					Fixture connectingFixture = connectingBody.body.FixtureList[j];

					for (int k = 0; k < body.FixtureList.Count; k++) {
						Fixture bodyFixture = body.FixtureList[k];

						connectingFixture.CollisionFilter.RestoreCollisionWith(bodyFixture);
						bodyFixture.CollisionFilter.RestoreCollisionWith(connectingFixture);
					}
				}
			}
		}

		/// <summary>
		/// Only link bodies are switched; the connecting body is left as it is.
		/// </summary>
		public void Enable()
		{
			for (int i = 0; i < links.Length; i++)
			{
				links[i].Body.Enabled = true;
			}
		}
		public void Disable()
		{
			for (int i = 0; i < links.Length; i++)
			{
				links[i].Body.Enabled = false;
			}
		}

		/// <summary>
		/// Index 0 measures from the attach point to link 0, and index links.Length from the last
		/// link to the connecting body. Other indices measure between consecutive links. A quarter
		/// turn is added to the direction angle.
		/// </summary>
		private float GetAngle(int index)
		{
			Vector2 point1 = index == 0 ? worldAttachPoint : links[index - 1].Body.Position;
			Vector2 point2 = index == links.Length ? connectingBody.body.Position : links[index].Body.Position;
			return MathHelper.PiOver2 + RotationHelper.Vector2ToAngle(point2.X - point1.X, point2.Y - point1.Y);
		}

		public override void Draw()
		{
			base.Draw();

			// The first link's enabled state decides for the whole chain.
			if (!links[0].Body.Enabled && !DrawEvenIfNotEnabled)
			{
				return;
			}

			float currentLayerDepth = this.links[0].LayerDepth;
			
			// A forced offset wins; otherwise, with region checking on and a connecting body
			// present, that body's offset is used; otherwise 0.3 of the perspective offset.
			Vector2 offsetVector = ForceDrawOffset ? ForcedDrawOffset : EnableETRChecking && connectingBody != null ? 
				connectingBody.drawOffset : 0.3f * PerspectiveFinder.GetOffsetVector();

			bool flippedFlop = true;
			if (connectingBody != null)
			{
				// The step is a fraction of the segment, so sprites fall about 10 units apart: a
				// 50-unit gap gives a step of 0.2 and five sprites at 0, 0.2, 0.4, 0.6 and 0.8.
				float drawGap = ChainLinkWidth / (this.worldAttachPoint - this.links[0].Body.Position).Length();

				// Draws the first portion of the chain, not a chain link
				for (float i = 0f; i < 1f; i += drawGap)
				{
					tempVector.X = MathHelper.Lerp(worldAttachPoint.X, links[0].Body.Position.X, i);
					tempVector.Y = MathHelper.Lerp(worldAttachPoint.Y, links[0].Body.Position.Y, i);

					Drawer.Draw(TextureStatic.Get(flippedFlop ? imageType0 : imageType1), tempVector + offsetVector,
						TextureStatic.GetClipRectangle(flippedFlop ? imageType0 : imageType1, 0), Color.White * Transparency,
						GetAngle(0),
						TextureStatic.GetOrigin(flippedFlop ? imageType0 : imageType1, 0),
						0.25f, SpriteEffects.None, currentLayerDepth + (flippedFlop ? 0 : 0.000025f));

					// Each later sprite sits slightly further back, and every second one is nudged
					// 0.000025 forward, so overlapping pieces stack in a steady order.
					currentLayerDepth -= 0.00001f;
					flippedFlop = !flippedFlop;
				}
			}

			for (int i = 1; i < this.links.Length; i++)
			{
				currentLayerDepth = this.links[i].LayerDepth;

				// Fixed step between links: j takes 0, 0.3589 and 0.7177 before reaching 1.0766,
				// so three sprites are drawn per link gap. Each gap starts again from that link's
				// own layer depth.
				float drawGap = 0.35885137f;

				// Draws each link of the chain
				for (float j = 0f; j < 1f; j += drawGap)
				{
					tempVector.X = MathHelper.Lerp(links[i - 1].Body.Position.X, links[i].Body.Position.X, j);
					tempVector.Y = MathHelper.Lerp(links[i - 1].Body.Position.Y, links[i].Body.Position.Y, j);

					Drawer.Draw(TextureStatic.Get(flippedFlop ? imageType0 : imageType1), tempVector + offsetVector,
						TextureStatic.GetClipRectangle(flippedFlop ? imageType0 : imageType1, 0), Color.White * Transparency,
						GetAngle(i),
						TextureStatic.GetOrigin(flippedFlop ? imageType0 : imageType1, 0),
						0.25f, SpriteEffects.None, currentLayerDepth + (flippedFlop ? 0 : 0.000025f));

					currentLayerDepth -= 0.00001f;
					flippedFlop = !flippedFlop;
				}

			}

			if (connectingBody != null && connectingBody.body.Enabled)
			{
				// The tail segment to the connecting body is drawn only while that body is
				// enabled, continuing the depth and image alternation from the last link.
				float drawGap = ChainLinkWidth / (this.links[links.Length - 1].Body.Position - connectingBody.body.Position).Length();

				// Draws the last portion of the chain, not a chain link
				for (float i = 0f; i < 1f; i += drawGap)
				{
					tempVector.X = MathHelper.Lerp(links[links.Length - 1].Body.Position.X, connectingBody.body.Position.X, i);
					tempVector.Y = MathHelper.Lerp(links[links.Length - 1].Body.Position.Y, connectingBody.body.Position.Y, i);

					Drawer.Draw(TextureStatic.Get(flippedFlop ? imageType0 : imageType1), tempVector + offsetVector,
						TextureStatic.GetClipRectangle(flippedFlop ? imageType0 : imageType1, 0), Color.White * Transparency,
						GetAngle(links.Length), TextureStatic.GetOrigin(flippedFlop ? imageType0 : imageType1, 0),
						0.25f, SpriteEffects.None, currentLayerDepth + (flippedFlop ? 0 : 0.000025f));

					currentLayerDepth -= 0.00001f;
					flippedFlop = !flippedFlop;
				}
			}
		}
	}
}
