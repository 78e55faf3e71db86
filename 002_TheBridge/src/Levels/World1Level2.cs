/*
 * Builds one level: four platforms along y 500 form a middle row, one sliding block moves across
 * that row, and a key and goal door are placed at spots chosen by GameWorld.EnableDarkWorlds. The
 * constructor pauses ShadowDisplay, scripts a camera fly-over, then calls the Add overrides in a
 * set order. AddGoal comes before the key, which takes the goal, and the block exists before
 * Update reads it. Reset, music and resuming ShadowDisplay follow. Each frame, Update pushes the
 * block with forces based on where the player and key are, and moves player and key layer depth to
 * either side of the block's 0.121.
 */
using System;
using Microsoft.Xna.Framework;
using TheBridge.Audio;
using TheBridge.Audio.Enums;
using TheBridge.Cameras;
using TheBridge.Clock;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using TheBridge.GameElements;
using TheBridge.Levels.Enums;
using TheBridge.LevelObjects;
using TheBridge.LevelObjects.Gravity;
using TheBridge.LevelObjects.Mechanics;
using TheBridge.LevelObjects.PhysicalObjects;
using TheBridge.LevelObjects.Platforms.Standard;
using TheBridge.LevelObjects.SceneryObjects;
using TheBridge.Mathematics;
using TheBridge.Rendering;

namespace TheBridge.Levels {
	class World1Level2 : LevelBase {
		/// <summary>
		/// Static, so it is shared by every instance; it is cleared both at construction and on
		/// each Reset.
		/// </summary>
		public static bool HasMadeNoise = false;

		private Block block;
		private Goal goal;
		/// <summary>
		/// Null until AddAdditionalLevelObjects runs. Update uses key, block and goal without null
		/// checks, so it relies on the constructor having finished.
		/// </summary>
		private Key key;
		
		// @ World1Level2
		public World1Level2() :  base( LevelTitle.World1Level2, 0.0075f, new Vector2( 0, 1 ) ) {
			// Paused here and resumed at the end of the constructor. Reset, called in between,
			// pauses and resumes it again inside this span.
			ShadowDisplay.StopThread();

			HasMadeNoise = false;

			camera = new Camera( new Vector2( 520f, 520f ), 610f );
			camera.cinematics.Add( new Vector2( 259f, 281.3f ), 0, 2, initialPause: 0f );
			camera.cinematics.Add( new Vector2( 259f, 281.3f ), 0, 2, initialPause: 0.4f );
			// After two Add calls Count is 2, so the door-unlock frame is the third cinematic
			// entry, the one that follows.
			camera.cinematics.DoorUnlockFrame = camera.cinematics.Count;
			camera.cinematics.Add( new Vector2( 259f, 281.3f ), 0, 2, initialPause: 0.4f );

			// These targets equal the key's two spawn positions in AddAdditionalLevelObjects, so
			// each pair of entries must change along with them.
			camera.cinematics.Add( GameWorld.EnableDarkWorlds ? new Vector2( 199.9855f, 617.5239f ) : new Vector2( 133.884f, 382.4794f ), 0, 2, initialPause: 0.75f );
			camera.cinematics.Add( GameWorld.EnableDarkWorlds ? new Vector2( 199.9855f, 617.5239f ) : new Vector2( 133.884f, 382.4794f ), 0, 2, initialPause: GameWorld.EnableDarkWorlds ? 0.9f : 0.5f );

			// This is PlayerStartPosition; the last entry returns to the camera's own start of
			// (520, 520).
			camera.cinematics.Add( new Vector2( 99.9855f, 823.2191f ), 0f, 2.5f, initialPause: 1f );
			camera.cinematics.Add( new Vector2( 520f, 520f ), 0, 1.1815f, initialPause: 1.5f );
			camera.cinematics.Run();

			background = new BackgroundManager( this, ImageType.BackgroundValley );
			// Order matters: AddGoal must set goal before AddAdditionalLevelObjects hands it to
			// the Key, and Reset comes last so key is already non-null.
			AddGoal();
			SetPlayerSpawnPoint();
			AddStaticPlatforms();
			AddNonStaticBlocks();
			AddAdditionalLevelObjects();
			Reset();

			GameWorld.audioManager.LoadSong( "Wizardtorium", "Music\\Wizardtorium" );
			GameWorld.audioManager.SongPlay( "Wizardtorium", loop: true );

			ShadowDisplay.ResumeThread();
		}

		// @ AddGoal
		public override void AddGoal() {
			base.AddGoal();
			goal = new Goal( this, new Vector2( 259f, 281.3f ), 0, 0.16f, LevelManager.GetNextLevel( levelTitle ), ImageType.DoorwayNoBricks, false );
			LevelObjects.Add( goal );
		}

		// @ AddNonStaticBlocks
		public override void AddNonStaticBlocks() {
			base.AddNonStaticBlocks();

			// Layer depth 0.121 is the reference the player's 0.1204 and 0.2 and the key's 0.1208
			// and 0.21 are set against in Update.
			DynamicBodies.Add( block = new Block( this, 0.121f, new Vector2( 430.0149f, 644.9851f ), 0f, ImageType.W1L2BlockCollide, ImageType.W1L2BlockOverlay, GravityPlane.Normal, new MovementSoundData( SoundType.WallMoving, SoundType.WallStop, 500f, 80f, 500f ), 0f, 0f, 0f, 1f, Vector2.Zero, 108f, new Color( 170, 170, 170 ), 0.1205f ) );
			block.ExpectedSmashForceVector = new Vector2( 0, 1 );
			block.UseCurrentLangaugeAsOverlayIndex = true;
			block.SetDustParticlesFlip( true );

			// Both shadows track the same block, with its two positions 644.98 and 355.02 given in
			// opposite order.
			LevelObjects.Add( new BlockShadow( this, 0.11049f, block, new Vector2( 430.0024f, 644.9819f ), new Vector2( 429.9992f, 355.0185f ), new Vector2( 588f, 888f ), new Vector2( 815f, 888f ), ImageType.W1L2BlockShadow ) );
			LevelObjects.Add( new BlockShadow( this, 0.12000001f, block, new Vector2( 429.9992f, 355.0185f ), new Vector2( 430.0024f, 644.9819f ), new Vector2( 610f, 399f ), new Vector2( 610f, 399f ), ImageType.W1L2BlockShadow ) );
		}

		// @ AddStaticPlatforms
		public override void AddStaticPlatforms() {
			base.AddStaticPlatforms();

			PhysicalBodies.Add( new Platform( this, 0.11f, new Vector2( 740.1f, 500f ), 0f, ObjectStatic.GetVertices( ImageType.BlockCircleCollide ), new Vector2( 240, 280 ), 0.625f, ImageType.W1L2Piece4 ) );
			PhysicalBodies.Add( new Platform( this, 0.12f, new Vector2( 540.1f, 500f ), 0f, ObjectStatic.GetVertices( ImageType.BlockCollide ), ImageType.W1L2Piece3, Vector2.Zero, 0.625f ) );
			PhysicalBodies.Add( new Platform( this, 0.14f, new Vector2( 320f, 500f ), 0f, ObjectStatic.GetVertices( ImageType.BlockCollide ), ImageType.W1L2Piece2, Vector2.Zero, 0.625f ) );
			PhysicalBodies.Add( new Platform( this, 0.15f, new Vector2( 120f, 500f ), 0f, ObjectStatic.GetVertices( ImageType.BlockCollide ), ImageType.W1L2Piece1, Vector2.Zero, 0.625f ) );

			PhysicalBodies.Add( new Platform( this, 0.12f, new Vector2( 200f, 900f ), 0f, ObjectStatic.GetVertices( ImageType.PlatformHorzCollide ), ImageType.W1L2Piece5, Vector2.Zero, 0.625f ) );
			PhysicalBodies.Add( new Platform( this, 0.11f, new Vector2( 560f, 900f ), 0f, ObjectStatic.GetVertices( ImageType.PlatformHorzCollide ), ImageType.W1L2Piece6, Vector2.Zero, 0.625f ) );
			// Count - 1 indexes the platform just added, so the flag lands on this invisible
			// ceiling piece only.
			PhysicalBodies.Add( new Platform( this, 0.21f, new Vector2( 560f, 100f ), 0f, ObjectStatic.GetVertices( ImageType.PlatformHorzCollide ), ImageType.Blank, Vector2.Zero, 0.625f ) );  PhysicalBodies[PhysicalBodies.Count - 1].DisregardShadowLayerDepthCalculation = true;
			PhysicalBodies.Add( new Platform( this, 0.22f, new Vector2( 200, 100 ), 0f, ObjectStatic.GetVertices( ImageType.PlatformHorzCollide ), ImageType.Blank, Vector2.Zero, 0.625f ) ); PhysicalBodies[PhysicalBodies.Count - 1].DisregardShadowLayerDepthCalculation = true;

			// Three blank vertical pieces at x 10 make an invisible left wall; depth 0.001 keeps
			// them below everything drawn.
			PhysicalBodies.Add( new Platform( this, 0.001f, new Vector2( 10, 730 ), 0f, ObjectStatic.GetVertices( ImageType.PlatformVertCollide ), ImageType.Blank, Vector2.Zero, 0.625f ) );
			PhysicalBodies.Add( new Platform( this, 0.001f, new Vector2( 10, 500 ), 0f, ObjectStatic.GetVertices( ImageType.PlatformVertCollide ), ImageType.Blank, Vector2.Zero, 0.625f ) );
			PhysicalBodies.Add( new Platform( this, 0.001f, new Vector2( 10, 270 ), 0f, ObjectStatic.GetVertices( ImageType.PlatformVertCollide ), ImageType.Blank, Vector2.Zero, 0.625f ) );

			PhysicalBodies.Add( new Platform( this, 0.09f, new Vector2( 945, 499.5f ), 0f, ObjectStatic.GetVertices( ImageType.HalfLoopCollide ), new Vector2( 450, 900 ), 0.625f, ImageType.W1L2Piece7 ) );
		}

		// @ AddAdditionalLevelObjects
		public override void AddAdditionalLevelObjects() {
			base.AddAdditionalLevelObjects();

			LevelObjects.Add( new SingleImageScenery( this, 0.05f, ImageType.W1L2Background1, new Vector2( 577, 495 ), 0f, 0.8333334f ) );

			LevelObjects.Add( new SingleImageScenery( this, 0.9001f, ImageType.W1L2Overlay1, new Vector2( -219.1f, -249.35f ), 0, 0.8333334f ) );
			LevelObjects.Add( new SingleImageScenery( this, 0.9002f, ImageType.W1L2Overlay2, new Vector2( 664.35f, -254.15f ), 0, 0.8333334f ) );
			LevelObjects.Add( new SingleImageScenery( this, 0.9003f, ImageType.W1L2Overlay3, new Vector2( 1454f, -244.8f ), 0, 1.25f ) );

			LevelObjects.Add( new SingleImageScenery( this, 0.9004f, ImageType.W1L2Overlay4, new Vector2( 1449.551f, 683.2f ), 0, 0.8333334f ) );
			LevelObjects.Add( new SingleImageScenery( this, 0.9005f, ImageType.W1L2Overlay5, new Vector2( 652.65f, 699.75f ), 0, 0.8333334f ) );
			LevelObjects.Add( new SingleImageScenery( this, 0.9006f, ImageType.W1L2Overlay6, new Vector2( -235.25f, 708.95f ), 0, 0.8333334f ) );

			LevelObjects.Add( new SingleImageScenery( this, 0.9007f, ImageType.W1L2Overlay7, new Vector2( -225.4f, 1457 ), 0, 1.25f ) );
			LevelObjects.Add( new SingleImageScenery( this, 0.9008f, ImageType.W1L2Overlay8, new Vector2( 604.9f, 1457 ), 0, 1.25f ) );
			LevelObjects.Add( new SingleImageScenery( this, 0.9009f, ImageType.W1L2Overlay9, new Vector2( 1416.9f, 1395 ), 0, 1.25f ) );

			if( GameWorld.EnableDarkWorlds ) {
				key = new Key( this, 0.51f, goal, new Vector2( 199.9855f, 617.5239f ), MathHelper.PiOver2, GravityPlane.PlaneC, false ) { DrawBlue = true };

				// The key is the normal one mirrored about the middle row's centre line (500), so
				// the veil pulls it up against the row's underside.
				LevelObjects.Add( new GravityPlaneController(
					this,
					new Vector2( 0f, -1f ),
					GravityPlane.PlaneC
				) );

				LevelObjects.Add( new RaindropManager( this, 0.03f, GravityPlane.PlaneC, 1f, true, null ) );
			} else {
				key = new Key( this, 0.51f, goal, new Vector2( 133.884f, 382.4794f ), 4.712389f, GravityPlane.Normal, false );
			}
			DynamicBodies.Add( key );

			Vertices vertices = new Vertices();
			const int EDGES = 30;
			// Builds the outer arc from 31 points (i from 0 to 30), 6 degrees apart, sweeping from
			// -π/2 to π/2. For example, i = 0 gives (0, -390), i = 15 gives (390, 0) and i = 30
			// gives (0, 390).
			for( int i = 0; i <= EDGES; i++ ) {
				float angle = i * MathHelper.TwoPi / (EDGES * 2);
				vertices.Add( new Vector2(
					390 * (float) Math.Cos( angle - MathHelper.PiOver2 ),
					390 * (float) Math.Sin( angle - MathHelper.PiOver2 )
				) );
			}
			// Walks back along a 290-radius arc in reverse, so the 62 points outline a closed
			// right half-ring 100 units thick.
			for( int i = EDGES; i >= 0; i-- ) {
				float angle = i * MathHelper.TwoPi / (EDGES * 2);
				vertices.Add( new Vector2(
					290 * (float) Math.Cos( angle - MathHelper.PiOver2 ),
					290 * (float) Math.Sin( angle - MathHelper.PiOver2 )
				) );
			}
			// Its centre (958, 500) sits beside the half-loop platform at 945, and (740.1, 500) is
			// the circle platform's position.
			LevelObjects.Add( new PlayerRetentionRegion( this, vertices, new Vector2( 958f, 500f ), new Vector2( 740.1f, 500f ), 100000f, 100000f ) );

			// A 200 by 400 rectangle centred at (840.1, 500), sharing the same second point as the
			// ring region.
			LevelObjects.Add( new PlayerRetentionRegion( this, new Vertices( new Vector2[] { new Vector2( -100f, -200f ), new Vector2( 100f, -200f ), new Vector2( 100f, 200f ), new Vector2( -100f, 200f ) } ), new Vector2( 840.1f, 500f ), new Vector2( 740.1f, 500f ), 0f, MathHelper.PiOver2 / 4f ) );
		}

		// @ SetPlayerSpawnPoint
		public override void SetPlayerSpawnPoint() {
			base.SetPlayerSpawnPoint();

			PlayerStartPosition = new Vector2( 99.9855f, 823.2191f );
			PlayerStartRotation = 0f;
		}

		// @ Reset
		public override void Reset() {
			ShadowDisplay.StopThread();

			base.Reset();
			HasMadeNoise = false;

			// Guards against a Reset that runs before AddAdditionalLevelObjects has created the
			// key.
			if( key != null ) {
				key.IgnoreCollisionWith( GameWorld.player.body );
			}

			ShadowDisplay.ResumeThread();
		}

		// @ Update
		public override void Update() {
			base.Update();

			// Only in dark worlds, with time not being rewound, and with player x between 300 and
			// 550 and key x between 300 and 500.
			if( GameWorld.EnableDarkWorlds && !TimeBacktracker.IsActive() && GameWorld.player.body.Position.X < 550 && GameWorld.player.body.Position.X > 300 && key.body.Position.X < 500 && key.body.Position.X > 300 ) {
				Vector2 direction;
				const float MAX_STRENGTH = 150f;

				// Comparing squared length avoids a square root; the key must be within 150 units
				// of the player.
				if( ( key.body.Position - GameWorld.player.body.Position ).LengthSquared() < MAX_STRENGTH * MAX_STRENGTH ) {
					// Adding 10000 full turns before the modulo brings a negative angle into [0,
					// 2π). For example, -π/2 becomes 3π/2, which is above π and gives +5,000,000
					// on Y; any angle at or below π gives -5,000,000.
					direction = new Vector2( 0f, (5000000) * ( ( ( RotationHelper.Vector2ToAngle( physicsSimulator.Gravity[0].X, physicsSimulator.Gravity[0].Y ) ) + MathHelper.TwoPi * 10000f ) % MathHelper.TwoPi > MathHelper.Pi ? 1 : -1 ) );
					block.body.ApplyForce( direction );
				}
			}

			// Within x 365 to 500, a block low in its slot (y over 530) with the player at the
			// bottom (y over 835) is pushed up. The mirrored case, block above 470 and player
			// above 165, pushes it down.
			if( GameWorld.player.body.Position.X > 365 && GameWorld.player.body.Position.X < 500 ) {
				if( block.body.Position.Y > 530 && GameWorld.player.body.Position.Y > 835 ) {
					block.body.ApplyForce( new Vector2( 0, -5500000 ) );
				} else if( block.body.Position.Y < 470 && GameWorld.player.body.Position.Y < 165 ) {
					block.body.ApplyForce( new Vector2( 0, 5500000 ) );
				}
			}

			// && binds before ||, so this reads (A or (B and C)) and not (D and E), or (F and G).
			// For example, with the player at (400, 900) and the block at y 645, A holds but D and
			// E also hold (900 - 645 = 255 > 180), and G fails, so the else branch runs.
			if( ( GameWorld.player.body.Position.X < 430.0149f || block.body.Position.Y > 630 && GameWorld.player.body.Position.Y < 500 ) && !( GameWorld.player.body.Position.X > 378 && GameWorld.player.body.Position.Y - block.body.Position.Y > 180 ) || GameWorld.player.body.Position.X < 500 && block.body.Position.Y - GameWorld.player.body.Position.Y > 280 ) {
				// 0.2 sits above the block's 0.121 and 0.1204 just below it, so this choice
				// decides which side of the block the player sorts to.
				GameWorld.player.LayerDepth = 0.2f;
				block.DisregardShadowLayerDepthCalculation = false;
			} else {
				GameWorld.player.LayerDepth = 0.1204f;
				block.DisregardShadowLayerDepthCalculation = true;
			}

			// Layer depth is left alone while the key moves to the door or once the goal is open.
			// Otherwise it uses the same split as the player test, without the exclusions.
			if( !key.transitionPosition.IsTransitioning && !goal.IsOpen ) {
				if( key.body.Position.X < 430.0149f || block.body.Position.Y > 630 && key.body.Position.Y < 500 ) {
					key.LayerDepth = 0.21f;
				} else {
					key.LayerDepth = 0.1208f;
				}
			}

		}
	}
}
