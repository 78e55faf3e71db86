/*
 * Emits and recycles smoke puffs for a level from one or two spawn points and keeps them in step
 * with time backtracking. Puffs move between a pool of spares (deadSmoke), the live list
 * (activeSmoke) and a stack of expired puffs (finishedSmoke) that a rewind can bring back. Update
 * spawns on a random timer while the plane's gravity is valid, revives expired puffs a rewind has
 * reached, steps the live ones, then files away those that expired or were rewound past their
 * creation. On the start screen the first Update pre-simulates 4s of smoke.
 */
using System.Collections.Generic;
using TheBridge.Clock;
using TheBridge.GameElements;
using TheBridge.LevelObjects;
using TheBridge.Mathematics;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using TheBridge.Rendering;
using TheBridge.Screens;

namespace TheBridge.Levels.Hub
{
    class SmokeContainer : LevelObject
    {
        /// <summary>
        /// Base spawn gap in clock ticks; each real gap is this times a random factor in [1, 2.5),
        /// so 0.05s to 0.125s.
        /// </summary>
        private const long IntermediateTime = 500000; // .05s
        private readonly List<Smoke> activeSmoke;
        /// <summary>
        /// Spare puffs; 800 are made up front, and new ones are allocated only when this is empty.
        /// </summary>
        private readonly Stack<Smoke> deadSmoke;
        private readonly AngleRange downAngles;
        /// <summary>
        /// Later removal times sit on top, so a rewind pops puffs back in reverse order of expiry.
        /// </summary>
        private readonly Stack<Smoke> finishedSmoke;
        private readonly int gravityPlaneIndex;
        private readonly Vector2 spawnPoint1;
        private readonly bool veilMode;
        private bool hasDoneInitialSmokeIteration;
        private long nextSpawnTime;
        /// <summary>
        /// Flipped before each spawn: alternates spawn points, or in veil mode lets only every
        /// other spawn through.
        /// </summary>
        private bool spawnFrom1;
        private Vector2 spawnPoint2;

        public SmokeContainer(Level level, Vector2 position1, Vector2 position2, float layerDepth,
                              GravityPlane gravityPlane)
            : base(level, layerDepth)
        {
            // A zero second position selects veil mode, in which only spawnPoint1 emits.
            veilMode = position2.Equals(Vector2.Zero);
            gravityPlaneIndex = (int) gravityPlane;
            spawnPoint1 = position1;
            spawnPoint2 = position2;
            spawnFrom1 = false;

            activeSmoke = new List<Smoke>(100);
            deadSmoke = new Stack<Smoke>(5000);
            finishedSmoke = new Stack<Smoke>(5000);
            for (int i = 0; i < 800; i++)
            {
                deadSmoke.Push(new Smoke(Vector2.Zero, 0, 0, LayerDepth, gravityPlaneIndex, 0, 0));
            }

            downAngles = new AngleRange();
            // Gravity angles inside this range allow spawning and drawing the emitters, unless in
            // veil mode.
            downAngles.Add(3.2986724f,
                           6.1261060f);

            Reset();
        }

        /// <summary>
        /// Returns all live and expired puffs to the pool and rearms the start-screen
        /// pre-simulation, with the next spawn due at once.
        /// </summary>
        public override void Reset()
        {
            nextSpawnTime = GameClock.Now;
            while (activeSmoke.Count > 0)
            {
                deadSmoke.Push(activeSmoke[activeSmoke.Count - 1]);
                activeSmoke.RemoveAt(activeSmoke.Count - 1);
            }
            while (finishedSmoke.Count > 0)
            {
                deadSmoke.Push(finishedSmoke.Pop());
            }
            hasDoneInitialSmokeIteration = false;
        }

        /// <summary>
        /// Sets the backtrack clock 4s back and steps it forward in 166667-tick frames, calling
        /// Update each time, so puffs begin play already aged. GameClock.Now does not move inside
        /// the loop, so spawns are paced by nextAllowedTimeToSpawn, 3 to 7.5 frames apart.
        /// </summary>
        private void DoInitialSmokeIteration()
        {
            long previousTime = GameClock.BacktrackNow;
            GameClock.BacktrackNow = -40000000; // 4s
            float nextAllowedTimeToSpawn = 0;
            for (int i = 0; i < 1000; i++)
            {
                if (i >= nextAllowedTimeToSpawn)
                {
                    // Lets Update's spawn test, which compares nextSpawnTime with GameClock.Now,
                    // fire on this frame.
                    nextSpawnTime = 0;
                    nextAllowedTimeToSpawn += (long) (IntermediateTime*((float) level.random.NextDouble()*1.5f + 1))/166667f;
                }
                Update();
                GameClock.BacktrackNow += 166667;
                // From -40,000,000 the clock passes zero after 240 frames (-40,000,000 + 240 ×
                // 166,667 = 80), well before 1000.
                if (GameClock.BacktrackNow > 0)
                {
                    break;
                }
            }
            GameClock.BacktrackNow = previousTime;
        }

        public override void Update()
        {
            // Runs once per Reset; the flag is set before DoInitialSmokeIteration, so that
            // method's own Update calls do not recurse.
            if (!hasDoneInitialSmokeIteration)
            {
                bool isOnStartScreen = false;
                for (int i = 0; i < GameWorld.screens.Count; i++)
                {
                    if (GameWorld.screens[i] is StartScreen)
                    {
                        isOnStartScreen = true;
                        break;
                    }
                }
                hasDoneInitialSmokeIteration = true;
                if (isOnStartScreen)
                {
                    DoInitialSmokeIteration();
                }
            }
            // No spawns while rewinding; with no player level the timer still advances, but
            // nothing spawns.
            if (!TimeBacktracker.IsActive() && nextSpawnTime <= GameClock.Now)
            {
                nextSpawnTime = GameClock.Now + (long) (IntermediateTime*((float) level.random.NextDouble()*1.5f + 1));

                bool spawnDuringValidGravity = false;
                if (GameWorld.player.level != null)
                {
                    spawnDuringValidGravity = veilMode ||
                                              downAngles.IsInRange(
                                                  RotationHelper.Vector2ToAngle(
                                                      GameWorld.player.level.physicsSimulator.Gravity[gravityPlaneIndex].
                                                          X, GameWorld.player.level.physicsSimulator.Gravity[
                                                              gravityPlaneIndex].Y));
                }

                if (spawnDuringValidGravity)
                {
                    spawnFrom1 = !spawnFrom1;

                    // In veil mode, only the spawns on which spawnFrom1 has just turned true go
                    // ahead, all from spawnPoint1.
                    if (spawnFrom1 || !veilMode)
                    {
                        if (deadSmoke.Count == 0)
                        {
                            activeSmoke.Add(new Smoke(spawnFrom1 ? spawnPoint1 : spawnPoint2,
                                                      (float) (level.random.NextDouble()*MathHelper.TwoPi),
                                                      0.01f*(float) (level.random.NextDouble()*MathHelper.TwoPi -
                                                             MathHelper.Pi), LayerDepth, gravityPlaneIndex,
                                                      0.175f + (float) level.random.NextDouble()*0.35f,
                                                      (1 - MathUtilities.GetFakeGuassian((float) level.random.NextDouble()))*0.5f - 0.25f));
                        }
                        else
                        {
                            // Random start: any rotation, angular velocity within ±0.01π per
                            // update, scale 0.175 to 0.525, and an offset angle from
                            // GetFakeGuassian.
                            Smoke smoke = deadSmoke.Pop();
                            smoke.Reset(spawnFrom1 ? spawnPoint1 : spawnPoint2,
                                        (float) (level.random.NextDouble()*MathHelper.TwoPi),
                                        0.01f*(float) (level.random.NextDouble()*MathHelper.TwoPi - MathHelper.Pi),
                                        0.175f + (float) level.random.NextDouble()*0.35f,
                                        (1 - MathUtilities.GetFakeGuassian((float) level.random.NextDouble()))*0.5f - 0.25f);
                            activeSmoke.Add(smoke);
                        }
                    }
                }
            }

            while (finishedSmoke.Count > 0)
            {
                // A rewind at or before a puff's expiry time makes it live again; the loop stops
                // at the first top entry still in the future.
                if (finishedSmoke.Peek().RemovedTime >= GameClock.BacktrackNow)
                {
                    Smoke smoke = finishedSmoke.Pop();
                    smoke.RemovedTime = -1;
                    activeSmoke.Add(smoke);
                }
                else
                {
                    break;
                }
            }

            for (int i = 0; i < activeSmoke.Count; i++)
            {
                activeSmoke[i].Update();
            }
            // Walking backwards keeps RemoveAt from skipping entries; expired puffs go to
            // finishedSmoke for a later rewind.
            for (int i = activeSmoke.Count - 1; i >= 0; i--)
            {
                if (activeSmoke[i].RemovedTime != -1)
                {
                    finishedSmoke.Push(activeSmoke[i]);
                    activeSmoke.RemoveAt(i);
                }
                else if (activeSmoke[i].CreationTime > GameClock.BacktrackNow)
                {
                    // A rewind has gone back before this puff was created, so it returns to the
                    // pool.
                    deadSmoke.Push(activeSmoke[i]);
                    activeSmoke.RemoveAt(i);
                }
            }
        }

        public override void Draw()
        {
            if (GameWorld.player.level != null)
            {
                if (veilMode || downAngles.IsInRange(
                                                  RotationHelper.Vector2ToAngle(
                                                      GameWorld.player.level.physicsSimulator.Gravity[gravityPlaneIndex].
                                                          X, GameWorld.player.level.physicsSimulator.Gravity[
                                                              gravityPlaneIndex].Y)))
                {
                    // Emitters turn with the backtrack clock at 1 radian per 10,000,000 ticks, so
                    // they turn back during a rewind.
                    Drawer.Draw(TextureStatic.Get(ImageType.Smoke), spawnPoint1,
                            TextureStatic.GetClipRectangle(ImageType.Smoke, 0), Color.White,
                            GameClock.BacktrackNow*0.00000010f,
                            TextureStatic.GetOrigin(ImageType.Smoke, 0), 0.25f, 0, LayerDepth);
                    if (!spawnPoint2.Equals(Vector2.Zero))
                    {
                        Drawer.Draw(TextureStatic.Get(ImageType.Smoke), spawnPoint2,
                                TextureStatic.GetClipRectangle(ImageType.Smoke, 0), Color.White,
                                GameClock.BacktrackNow*0.00000010f,
                                TextureStatic.GetOrigin(ImageType.Smoke, 0), 0.25f, 0, LayerDepth);
                    }
                }
            }

            // Live puffs are drawn whatever the gravity, so existing smoke stays visible after
            // gravity leaves the valid range.
            for (int i = 0; i < activeSmoke.Count; i++)
            {
                activeSmoke[i].Draw();
            }
        }
    }
}
