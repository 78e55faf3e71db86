/*
 * A tree drawn as a top image (through SingleImageScenery, half a layer above the given depth)
 * over a trunk, with falling leaves spawned inside spawnArea. Leaves move between three
 * collections: activeLeafs are simulated and drawn, finishedleafs keeps leaves that finished
 * dropping so a rewind can restore them, and deadLeafs is a reuse pool. The first Update after
 * construction or Reset prewarms the leaves. Every Update then restores rewound leaves, steps and
 * recycles active ones, spawns new ones, and plays a rustle when a dynamic body moves quickly
 * through the spawn area.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TheBridge.Rendering;
using TheBridge.LevelObjects.PhysicalObjects;
using TheBridge.Levels;
using TheBridge.Mathematics;
using TheBridge.Mathematics.AreaRegions;
using TheBridge.Clock;
using TheBridge.Audio.Enums;
using TheBridge.GameElements;

namespace TheBridge.LevelObjects.SceneryObjects
{
    class Tree : SingleImageScenery
    {
        /// <summary>
        /// While rewinding, leaves that are back within sqrt(250), about 15.8 units, of their
        /// starting point go to the dead pool.
        /// </summary>
        public bool KillReversedLeaves = false;
        
        private readonly bool collideLeavesWithStuff;
        private readonly Stack<Leaf> deadLeafs;
        private readonly Stack<Leaf> finishedleafs;
        private readonly long leafFallRate;
        private readonly ImageType treeBase;
        public List<Leaf> activeLeafs;
        public bool hasDoneInitialLeafIteration;
        private bool isDoingInitialIteration = false;
        private long lastLeafSpawnTime;
        private int nextLeafDropSpot;
        private long nextRustleTime;
        public ContainingArea NoLeafKillZone;
        protected bool onlyDropLeavesWhenClose = true;
        public PhysicalBody PhysicalBodyToIgnoreForLeafCollision;
        /// <summary>
        /// When true, the prewarm keeps finished leaves and advances BacktrackNow as it runs. When
        /// false, it runs 300 steps and discards finished leaves without storing them.
        /// </summary>
        public bool SaveFinishedLeafStatesWhenDoingInitialIteration = false;
        protected ContainingArea spawnArea;

        public Tree(Level level, float layerDepth, ImageType treeTop, ImageType treeBase, Vector2 worldPosition,
                    long leafFallRate, ContainingArea spawnRegion, bool collideLeavesWithStuff)
            : base(level, layerDepth + 0.5f, treeTop, worldPosition, 0, 1f)
        {
            // This field is static, so the value is shared by all leaves: 150 normally, lowered to
            // 3 only during the prewarm.
            Leaf.FramesBetweenBoundingBoxChecks = 150;
            this.collideLeavesWithStuff = collideLeavesWithStuff;
            this.treeBase = treeBase;
            this.nextRustleTime = 0;
            this.nextLeafDropSpot = 0;
            this.leafFallRate = leafFallRate;
            this.spawnArea = spawnRegion;
            this.lastLeafSpawnTime = GameClock.Now + this.leafFallRate;
            this.activeLeafs = new List<Leaf>(200);
            this.finishedleafs = new Stack<Leaf>(1000);
            this.deadLeafs = new Stack<Leaf>(1000);
            this.isDoingInitialIteration = false;
        }

        /// <summary>
        /// All active and finished leaves return to the dead pool, and the prewarm runs again on
        /// the next Update.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            this.nextRustleTime = 0;
            this.lastLeafSpawnTime = GameClock.Now + this.leafFallRate;
            while (activeLeafs.Count > 0)
            {
                this.deadLeafs.Push(activeLeafs[activeLeafs.Count - 1]);
                activeLeafs.RemoveAt(activeLeafs.Count - 1);
            }

            while (finishedleafs.Count > 0)
                this.deadLeafs.Push(finishedleafs.Pop());

            this.hasDoneInitialLeafIteration = false;
        }

        public void DoInitialLeafIteration()
        {
            this.isDoingInitialIteration = !this.SaveFinishedLeafStatesWhenDoingInitialIteration;
            // Each prewarm step moves leaves dt times as far as a normal frame. dt is roughly
            // leafFallRate / 100000 truncated toward zero, so any rate below 100000 gives 0.
            int dt = (int)(this.leafFallRate * 0.00001f);
            Leaf.FramesBetweenBoundingBoxChecks = 3;
            long now = GameClock.BacktrackNow;
            // BacktrackNow is moved far back for the prewarm and restored afterwards. In saving
            // mode it advances 166667 * dt per step, and the loop ends early once it passes the
            // saved value.
            GameClock.BacktrackNow = -300000000L;
            long htf = this.SaveFinishedLeafStatesWhenDoingInitialIteration ? 300000L : 300L;
            for (int i = 0; i < htf; ++i)
            {
                // Pushing the last spawn time far into the past lets every step try to spawn a
                // leaf, still subject to the 200-leaf cap and the camera distance check.
                this.lastLeafSpawnTime = -10000000000L;
                this.DoLeafUpdateAddAndRemoval(dt);
                if (this.SaveFinishedLeafStatesWhenDoingInitialIteration)
                {
                    GameClock.BacktrackNow += 166667L * dt;
                    if (GameClock.BacktrackNow > now)
                        break;
                }
            }

            GameClock.BacktrackNow = now;
            Leaf.FramesBetweenBoundingBoxChecks = 150;
            this.isDoingInitialIteration = false;
            this.hasDoneInitialLeafIteration = true;
        }

        public override void Update()
        {
            if (!this.hasDoneInitialLeafIteration)
                this.DoInitialLeafIteration();
            base.Update();
            // finishedleafs is a stack with the latest finisher on top. Leaves are reactivated
            // from the top while their RemovedTime is not earlier than BacktrackNow, stopping at
            // the first that is.
            while (this.finishedleafs.Count > 0)
            {
                if (this.finishedleafs.Peek().RemovedTime < GameClock.BacktrackNow)
                    break;
                Leaf l = this.finishedleafs.Pop();
                l.RemovedTime = -1;
                this.activeLeafs.Add(l);
            }
            this.DoLeafUpdateAddAndRemoval();

            int dbnum = this.level.DynamicBodies.Count;
            for (int i = 0; i < dbnum; ++i)
            {
                DynamicBody b = this.level.DynamicBodies[i];
                float vel = b.body.LinearVelocity.Length();

                // All bodies share one cooldown: after a rustle plays, none can trigger another
                // until DTNow passes 6750000 units later. Volume grows from 0 at speed 30 to full
                // at 130; for example, speed 80 gives half the camera's relative volume.
                if (nextRustleTime <= GameClock.DTNow && this.spawnArea.Contains(b.body.Position) && vel > 30f)
                {
                    float vol = level.camera.GetRelativeVolume(ref this.Position) * MathHelper.Clamp((vel - 30f) * 0.01f, 0f, 1f);
                    if (vol > 0)
                        TheBridge.GameElements.GameWorld.audioManager.PlaySound(false, SoundType.TreeRustle, vol, 0f,
                            level.camera.GetHorizontalPan(ref this.Position));

                    this.nextRustleTime = GameClock.DTNow + 6750000L;
                }
            }
        }

        private void DoLeafUpdateAddAndRemoval()
        {
            this.DoLeafUpdateAddAndRemoval(1f);
        }

        private void DoLeafUpdateAddAndRemoval(float velocityMultiplier)
        {
            // Maps the camera rotation (x, y) to (-500y, -500x), so (1, 0) becomes (0, -500).
            // While rewinding, the result is scaled by minus the backtrack speed.
            Vector2 perpendicularGrav = level.camera.Rotation;
            {
                float x = perpendicularGrav.X;
                perpendicularGrav.X = perpendicularGrav.Y * -500f;
                perpendicularGrav.Y = x * -500f;
            }
            perpendicularGrav *= TimeBacktracker.IsActive() ? -TimeBacktracker.GetBacktrackSpeed() : 1f;
            // Falls back to 3π/2 when X is zero, undoes the rewind sign flip before taking the
            // angle, and adds π/4.
            float orientation = (perpendicularGrav.X == 0 ? MathHelper.PiOver2 + MathHelper.Pi :
                RotationHelper.Vector2ToAngle(perpendicularGrav.X * (TimeBacktracker.IsActive() ? -1 : 1), perpendicularGrav.Y *
                (TimeBacktracker.IsActive() ? -1 : 1))) + MathHelper.PiOver2 / 2;
            int al = this.activeLeafs.Count;
            for (int i = al - 1; i >= 0; --i)
            {
                this.activeLeafs[i].Update(ref level, ref perpendicularGrav, orientation, this.PhysicalBodyToIgnoreForLeafCollision, velocityMultiplier, this.NoLeafKillZone);
                if (!this.collideLeavesWithStuff)
                    this.activeLeafs[i].ResetTicker();
                if (this.activeLeafs[i].HasFinishedDropping)
                {
                    if (!this.isDoingInitialIteration)
                        this.finishedleafs.Push(this.activeLeafs[i]);
                    this.activeLeafs.RemoveAt(i);
                    continue;
                }
                // A leaf created at or before BacktrackNow stays; one created later than
                // BacktrackNow goes back to the dead pool.
                if (this.activeLeafs[i].CreationTime <= GameClock.BacktrackNow)
                {
                    if (this.KillReversedLeaves && TimeBacktracker.IsActive())
                    {
                        Vector2 dif = this.activeLeafs[i].Position - this.activeLeafs[i].InitialPosition;
                        if (dif.LengthSquared() < 250)
                        {
                            this.deadLeafs.Push(this.activeLeafs[i]);
                            this.activeLeafs.RemoveAt(i);
                        }
                    }
                    continue;
                }
                this.deadLeafs.Push(this.activeLeafs[i]);
                this.activeLeafs.RemoveAt(i);
            }
            // The spawn timer restarts even when the camera is too far away to drop a leaf, so
            // distance skips a spawn rather than delaying it.
            if (!TimeBacktracker.IsActive() && this.lastLeafSpawnTime + this.leafFallRate < GameClock.Now &&
                this.activeLeafs.Count < 200)
            {
                this.lastLeafSpawnTime = GameClock.Now;
                if (!onlyDropLeavesWhenClose || (level.camera.Position - this.Position).LengthSquared() < 2000f * 2000f)
                {
                    // Each leaf sits up to 0.002 below the tree top's depth. It gets a random
                    // point from spawnArea, a random value in [0.2, 0.4) and a random integer from
                    // 0 to 10, and a pooled leaf is reused when one is available.
                    float layerDepth = this.LayerDepth - 0.002f * (float)level.random.NextDouble();
                    Vector2 myPos = new Vector2();
                    this.spawnArea.RandomPoint(ref myPos, level.random, this.nextLeafDropSpot++);
                    if (this.deadLeafs.Count > 0)
                    {
                        Leaf tl = this.deadLeafs.Pop();
                        tl.Reset(layerDepth, myPos, 0.2f + 0.2f * (float)level.random.NextDouble(),
                                        level.random.Next(11));
                        this.activeLeafs.Add(tl);
                        return;
                    }
                    this.activeLeafs.Add(new Leaf(layerDepth, myPos, 0.2f + 0.2f * (float)level.random.NextDouble(),
                                                  this.level.random.Next(11)));
                }
            }
        }

        public override void Draw()
        {
            base.Draw();
            // The trunk is drawn at LayerDepth - 0.501, which is 0.001 below the depth passed to
            // the constructor, at scale 1 and in plain white.
            Drawer.Draw(TextureStatic.Get(this.treeBase), this.Position, TextureStatic.GetClipRectangle(this.treeBase, 0),
                        Color.White, this.Rotation, TextureStatic.GetOrigin(this.treeBase, 0), 1f,
                        SpriteEffects.None, this.LayerDepth - 0.501f);
            for (int i = 0; i < this.activeLeafs.Count; ++i)
                this.activeLeafs[i].Draw();
        }
    }
}
