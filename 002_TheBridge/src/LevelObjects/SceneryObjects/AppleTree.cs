/*
 * Drives a tree whose fourteen apples are shaken loose by rocking gravity back and forth. Each
 * active Update pushes the player's current gravity angle into a 55-sample queue. Once the queue
 * is full, a window holding angles both below and above the last sample counts as one rock. Enough
 * rocks plus unequal trigger input drop the next apple in DropOrder and start a 1.5 s cooldown.
 * When the third apple is due and the player sleeps, a wake-up sequence runs instead, guarded by
 * static flags that every instance shares and ResetStatics clears.
 */
using System;
using System.Linq;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using TheBridge.Clock;
using TheBridge.GameElements;
using TheBridge.Levels;
using TheBridge.Levels.Hub;
using TheBridge.LevelObjects.Mechanics.Enums;
using TheBridge.Rendering;
using TheBridge.Mathematics;
using TheBridge.Audio.Enums;
using TheBridge.Mathematics.AreaRegions;
using TheBridge.LevelObjects.PhysicalObjects;

namespace TheBridge.LevelObjects.SceneryObjects {
    class AppleTree : Tree {
        /// <summary>
        /// Apple indices in the order they fall. appleDropIndex walks this array, so it must stay a
        /// permutation of 0..13 for each apple to drop once.
        /// </summary>
        private static readonly int[] DropOrder = { 1, 11, 13, 3, 0, 7, 2, 10, 12, 4, 9, 6, 8, 5 };
        public const int GravityQueueLength = 55, NumberOfApples = 14;
        private const long MinTimeBetweenDrops = 15000000; //1.5s
        /// <summary>
        /// Recent gravity angles, one per active Update. Rocking is judged only once all 55 slots
        /// are filled.
        /// </summary>
        private readonly TheBridge.Mathematics.FixedQueue<float> previousGravity;
        private readonly bool introTree;
        /// <summary>
        /// Static, so the wake-up apple falls once across all trees. The second flag guards the
        /// one-shot fall sound.
        /// </summary>
        private static bool droppedWakingApple, droppedWakingApple2;
        public Apple[] apples;
        private Vector2[] appleDrawOffsets;
        /// <summary>
        /// Number of apples dropped so far, and also the position in DropOrder of the next apple.
        /// </summary>
        private int appleDropIndex;
        private float[] appleLayerDepthOffsets;
        private long lastRustleSoundPlayTime, nextDropTime;
        /// <summary>
        /// Consecutive frames of rocking, counted toward TreeRocksRequired.
        /// </summary>
        private int treeRocks;

        public AppleTree(Level level, float layerDepth, ImageType treeTop, ImageType treeBase, Vector2 worldPosition, long leafFallRate, ContainingArea leafSpawnArea, bool introTree)
            : base(level, layerDepth, treeTop, treeBase, worldPosition, leafFallRate, leafSpawnArea, true) {
            this.introTree = introTree;
            // Reset runs last, so drop state starts with nextDropTime at the current time.
            CreateApples();
            previousGravity = new FixedQueue<float>(GravityQueueLength);
            Reset();
        }

        public void ResetDrawOffsets() {
            for (int n = 0; n < appleDrawOffsets.Length; n++) {
                // Intro and dark-world trees spread apples along the perspective vector, scaled by
                // 0.2245*(n+6): 1.347 for n=0 up to 4.2635 for n=13. All but the first two get ±40
                // horizontal jitter. Other trees stack every apple at the same offset.
                if (introTree || GameWorld.EnableDarkWorlds) {
                    appleDrawOffsets[n] = PerspectiveFinder.GetOffsetVector() * (0.2245f * (n + 6)) + new Vector2(n < 2 ? 0 : (float)level.random.NextDouble() * 80 - 40, 10);
                } else {
                    appleDrawOffsets[n] = PerspectiveFinder.GetOffsetVector() * 1.5f + new Vector2(0, -60);
                }
                // Earlier apples get larger depth offsets, from 0.00014 for n=0 down to 0.00001
                // for n=13.
                appleLayerDepthOffsets[n] = 0.00001f * (appleDrawOffsets.Length - n);
            }
            // Swaps each of indices 2..13 with a random partner from the same range. Offset and
            // depth move together, so each pair stays matched, while apples 0 and 1 keep their
            // place.
            for (int n = 2; n < appleDrawOffsets.Length; n++) {
                int shufflen = level.random.Next(appleDrawOffsets.Length - 2) + 2;
                Vector2 temp = appleDrawOffsets[shufflen];
                appleDrawOffsets[shufflen] = appleDrawOffsets[n];
                appleDrawOffsets[n] = temp;
                var float_temp = appleLayerDepthOffsets[shufflen];
                appleLayerDepthOffsets[shufflen] = appleLayerDepthOffsets[n];
                appleLayerDepthOffsets[n] = float_temp;
            }
            // apples is null during construction. Afterwards, the existing apples are moved to the
            // new offsets and spawn points.
            if (apples != null) {
                ImageType imageToUse = introTree ? ImageType.TreeApplesWorld1 : ImageType.AppleTree;
                for (int n = 0; n < apples.Length; n++) {
                    Vector2 appleOrigin, spawnPoint;
                    GetAppleProperties(imageToUse, n, out appleOrigin, out spawnPoint);
                    apples[n].LayerDepth = LayerDepth + 0.001f - appleLayerDepthOffsets[n];
                    apples[n].drawOffsetOverride = appleDrawOffsets[n];
                    apples[n].body.Position = spawnPoint;
                }
            }
        }

        private void CreateApples() {
            appleDrawOffsets = new Vector2[NumberOfApples];
            appleLayerDepthOffsets = new float[NumberOfApples];
            // Offsets are filled before any apple exists, because GetAppleProperties reads
            // appleDrawOffsets for each spawn point.
            ResetDrawOffsets();
            apples = new Apple[NumberOfApples];
            ImageType imageToUse = introTree ? ImageType.TreeApplesWorld1 : ImageType.AppleTree;
            for (int n = 0; n < apples.Length; n++) {
                Vector2 appleOrigin, spawnPoint;
                GetAppleProperties(imageToUse, n, out appleOrigin, out spawnPoint);
                apples[n] = new Apple(level, LayerDepth + 0.001f, appleLayerDepthOffsets[n], n, spawnPoint, GravityPlane.Normal,
                    appleDrawOffsets[n], appleOrigin, false);
            }
            ResetApples();
        }

        private void GetAppleProperties(ImageType imageToUse, int index, out Vector2 forcedOrigin, out Vector2 spawnPoint) {
            // .Value throws if the image has no clip rectangle for this index.
            Rectangle spriteBounds = TextureStatic.GetClipRectangle(imageToUse, index).Value;
            forcedOrigin = new Vector2(spriteBounds.Width * 0.5f, spriteBounds.Height * 0.5f);
            Vector2 actualOrigin = TextureStatic.GetOrigin(imageToUse, index);
            Vector2 difference = new Vector2(500 - actualOrigin.X * 0.5f + spriteBounds.Width * 0.5f,
                500 - actualOrigin.Y * 0.5f + spriteBounds.Height * 0.5f);
            // The 500 terms cancel, leaving Position - actualOrigin/2 + size/4 - drawOffset. For
            // example, a 40x40 sprite with origin (200,100) and zero offset spawns at Position +
            // (-90,-40).
            spawnPoint = Position - new Vector2(500, 500) + difference - appleDrawOffsets[index] - forcedOrigin * 0.5f;
        }

        public static void ResetStatics() {
            droppedWakingApple = droppedWakingApple2 = false;
        }

        public override void Reset() {
            base.Reset();
            // Setting nextDropTime to now lets the first drop happen without waiting for a
            // cooldown.
            nextDropTime = GameClock.Now;
            lastRustleSoundPlayTime = 0;
            treeRocks = 0;
            appleDropIndex = 0;
            ResetApples();
        }

        private void ResetApples() {
            if (apples != null) {
                for (int n = 0; n < apples.Length; n++) {
                    apples[n].Reset();
                }
            }
        }

        public override void Update() {
            if (!introTree) {
                onlyDropLeavesWhenClose = !HubWorld.IsPlayerOnTheBridge();
            }
            base.Update();
            // Outside dark worlds, the regular tree only reacts while the player is on the bridge
            // and the bridge has no apple drop time yet. The intro tree only reacts while the
            // player is off the bridge. An early return also skips gravity sampling and apple
            // updates.
            if ((!introTree && (!HubWorld.IsPlayerOnTheBridge() || ((HubWorld)level).theBridge.appleDropTime != long.MaxValue) && !GameWorld.EnableDarkWorlds) ||
                (introTree && HubWorld.IsPlayerOnTheBridge() && !GameWorld.EnableDarkWorlds)) {
                return;
            }
            // After a time rewind, the drop count is rebuilt by counting apples with enabled
            // bodies, both loose in the level and still in this tree, excluding the one that falls
            // on the head. Rocking history then starts over.
            if (TimeBacktracker.JustGotDone()) {
                appleDropIndex = 0;
                treeRocks = 0;
                previousGravity.Clear();
                for (int n = 0; n < level.LevelObjects.Count; n++) {
                    var apple = level.LevelObjects[n] as Apple;
                    if (apple != null && !apple.isAppleThatFallsOnHead && apple.body.Enabled) {
                        appleDropIndex++;
                    }
                }
                if (apples != null) {
                    for (int n = 0; n < apples.Length; n++) {
                        Apple apple = apples[n];
                        if (!apple.isAppleThatFallsOnHead && apple.body.Enabled) {
                            appleDropIndex++;
                        }
                    }
                }
            }
            if (previousGravity.Count == GravityQueueLength) {
                // The sample in the last position is the reference. Any spread on both sides of it
                // within the window counts as rocking.
                float currentGravityAngle = previousGravity.ElementAt(GravityQueueLength - 1);
                bool registeredUp = false, registeredDown = false;
                for (int n = 0; n < previousGravity.Count; n++) {
                    float a = previousGravity.ElementAt(n);
                    if (a < currentGravityAngle) {
                        registeredDown = true;
                    } else if (a > currentGravityAngle) {
                        registeredUp = true;
                    }
                }
                if (registeredUp && registeredDown) {
                    // Rocking adds to the count only while apples remain and the cooldown has
                    // passed, which keeps the later DropOrder lookup below 14. Otherwise the count
                    // restarts.
                    if (appleDropIndex < NumberOfApples && GameClock.Now >= nextDropTime) {
                        treeRocks++;
                    } else {
                        treeRocks = 0;
                    }

                    // The rustle sound is throttled to one per 150 ms of game clock.
                    if (GameClock.Now - lastRustleSoundPlayTime > 1500000 /*150ms*/) {
                        lastRustleSoundPlayTime = GameClock.Now;
                        level.camera.PlaySpatialSound(false, Position, SoundType.TreeRustle, 0.2f, -0.15f - 0.15f * (float)level.random.NextDouble());
                    }
                }
            }
            // Even past the threshold, a drop still waits for the two triggers to differ by more
            // than 0.1.
            if (treeRocks >= TreeRocksRequired()) {
                // The third apple doubles as the wake-up apple while the player sleeps.
                if (appleDropIndex == 2 && GameWorld.player.state == PlayerState.Sleeping) {
                    // Fires only on frame 9 of the wake-up animation, looped by taking the frame
                    // index modulo its frame count.
                    if (!droppedWakingApple && GameWorld.player.GetFrameIndex() % TextureStatic.GetFrames(HubWorld.IsPlayerOnTheBridge() ? ImageType.PlayerWakesUpNearHub : ImageType.PlayerWakesUpOnTree)
                        == 9 && Math.Abs(GameWorld.controller.Contains(Input.Enums.ActionType.RightTrigger) - GameWorld.controller.Contains(Input.Enums.ActionType.LeftTrigger)) > 0.1f) {
                        if (introTree) {
                            if (HubWorld.AppleFall != null) {
                                HubWorld.AppleFall.Start();
                                level.camera.PlaySpatialSound(false, Position, SoundType.AppleSnap, 1.0f, -0.15f - 0.15f * (float)level.random.NextDouble());
                                droppedWakingApple = true;
                            }
                        } else {
                            ((HubWorld)level).theBridge.appleDropTime = GameClock.DTNow;
                            // Once appleDropTime is set, the early-return check stops this tree
                            // outside dark worlds.
                            droppedWakingApple = true;
                            if (!GameWorld.EnableDarkWorlds) {
                                return; //Don't tickle the player in the bright outside world, return and let the bridge handle in on its own
                            }
                        }
                    }

                    // The fall sound plays once on the sleeping frame equal to NumberOfApples. The
                    // player wakes on frame 15, which clears rocking state and starts the cooldown
                    // so the next apple does not drop at once.
                    if (introTree || GameWorld.EnableDarkWorlds) {
                        if (droppedWakingApple && !droppedWakingApple2 && GameWorld.player.GetFrameIndex() % TextureStatic.GetFrames(ImageType.PlayerSleeping) == AppleTree.NumberOfApples) {
                            GameWorld.audioManager.StopAllSounds();
                            level.camera.PlaySpatialSound(false, Position, SoundType.AppleFall, 1.0f, -0.15f - 0.15f * (float)level.random.NextDouble());
                            droppedWakingApple2 = true;
                        }
                        if (droppedWakingApple && GameWorld.player.GetFrameIndex() % TextureStatic.GetFrames(ImageType.PlayerSleeping) == 15) {
                            GameWorld.player.WakeUp();
                            treeRocks = 0;
                            previousGravity.Clear();
                            nextDropTime = GameClock.Now + AppleTree.MinTimeBetweenDrops;
                        }
                    }
                } else if (Math.Abs(GameWorld.controller.Contains(Input.Enums.ActionType.RightTrigger) - GameWorld.controller.Contains(Input.Enums.ActionType.LeftTrigger)) > 0.1f) {
                    // The cooldown starts even when the camera is too far for a drop, and the rock
                    // count resets either way.
                    nextDropTime = GameClock.Now + AppleTree.MinTimeBetweenDrops;
                    // Apples drop only when the camera is within 2300 units.
                    if ((level.camera.Position - Position).LengthSquared() < 2300 * 2300 && apples != null) {
                        apples[DropOrder[appleDropIndex]].Drop();
                        appleDropIndex++;
                    }
                    treeRocks = 0;
                }
            }
            // Sampled after the checks above, so this frame's angle joins the window on the next
            // Update.
            previousGravity.Push(RotationHelper.Vector2ToAngle(level.physicsSimulator.Gravity[(int)GameWorld.player.body.gravityPlane].X,
                level.physicsSimulator.Gravity[(int)GameWorld.player.body.gravityPlane].Y));
            if (apples != null) {
                for (int n = 0; n < apples.Length; n++) {
                    apples[n].Update();
                }
            }
        }

        private int TreeRocksRequired() {
            // The intro tree is effectively locked until the tree content has loaded.
            if (introTree && !HubContentManager.HasLoadedTree())
                return 100000;
            // Required rocks grow quadratically after the fourth drop: 5 for indices 0 to 3, 6 at
            // 4, 9 at 5 and 105 at 13.
            int extra = Math.Max(0, appleDropIndex - 3);
            return 5 + extra * extra;
        }

        public override void Draw() {
            // Apples draw after the tree.
            base.Draw();
            if (apples != null) {
                for (int n = 0; n < apples.Length; n++) {
                    apples[n].Draw();
                }
            }
        }
    }
}
