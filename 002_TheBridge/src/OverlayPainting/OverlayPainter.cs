/*
 * Keeps one DynamicBodyOverlay per registered physics body for the current level and routes the
 * game loop's calls to them. LevelConstruct ends the previous level's workers, AddDynamicBody
 * registers bodies, and Update feeds each overlay its body's gravity and rotation. GetTexture
 * returns the painted overlay for an image, and PostDrawUpdate lets the workers upload and run
 * again. A static table maps each base image type to its mask, and the pattern's pixels are loaded
 * once and read by every worker.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using TheBridge.GameElements;
using TheBridge.Rendering;
using TheBridge.LevelObjects.PhysicalObjects;
using TheBridge.LevelObjects.Platforms.Death;
using TheBridge.LevelObjects.SceneryObjects;
using System.Threading;

namespace TheBridge.OverlayPainting
{
    static class OverlayPainter
    {
        /// <summary>
        /// Load runs its body only once per process; later levels reuse the arrays and the pattern.
        /// </summary>
        static bool hasLoaded;

        static DynamicBodyOverlay[] allOverlays;
        /// <summary>
        /// Bodies in registration order; only the first arrayIndex entries are live.
        /// </summary>
        static DynamicBody[] allDynamicBodies;
        /// <summary>
        /// Count of bodies added since LevelConstruct, and so the next free slot.
        /// </summary>
        static int arrayIndex;

        /// <summary>
        /// Indexed by base image type; Blank means that type gets no overlay.
        /// </summary>
        public static ImageType[] masks;

        public static int overlayWidth;
        public static int overlayHeight;
        /// <summary>
        /// Pattern pixels, read at the same time by the worker threads of every overlay;
        /// overlayWidth and overlayHeight give its wrap size.
        /// </summary>
        public static uint[] overlayData;


        public static void Load()
        {
            if (!hasLoaded)
            {
                hasLoaded = true;

                // Fixed capacity of 16 slots; overlays are indexed by DynamicBodyIndex, bodies by
                // arrival order.
                int dynamicBodiesToUse = 16;

                OverlayPainter.allOverlays = new DynamicBodyOverlay[dynamicBodiesToUse];
                OverlayPainter.allDynamicBodies = new DynamicBody[dynamicBodiesToUse];
                OverlayPainter.arrayIndex = 0;

                Texture2D overlayTemp = GameWorld.SharedContent.Load<Texture2D>(TextureStatic.GetImageLocation(ImageType.OverlayTexture));
                OverlayPainter.overlayWidth = overlayTemp.Width;
                OverlayPainter.overlayHeight = overlayTemp.Height;
                OverlayPainter.overlayData = new uint[overlayWidth * overlayHeight];
                overlayTemp.GetData<uint>(overlayData);

                OverlayPainter.masks = new ImageType[(int)ImageType.__DimArraySize];

                for (int i = 0; i < OverlayPainter.masks.Length; i++)
                {
                    OverlayPainter.masks[i] = ImageType.Blank;
                }

                OverlayPainter.masks[(int)ImageType.DeathBallBlinkBottom] = ImageType.DeathBallBlinkBottomMask;
                OverlayPainter.masks[(int)ImageType.DeathBallBlinkTop] = ImageType.DeathBallBlinkTopMask;
                OverlayPainter.masks[(int)ImageType.KeyNormal] = ImageType.KeyNormalMask;
                OverlayPainter.masks[(int)ImageType.BasementBlockBackground] = ImageType.BasementBlockBackgroundMask;
                OverlayPainter.masks[(int)ImageType.W4LDBlockCollide] = ImageType.W4LDBlockCollideMask;
                OverlayPainter.masks[(int)ImageType.HangingPlanter] = ImageType.HangingPlanterMask;
                OverlayPainter.masks[(int)ImageType.HangingLantern] = ImageType.HangingLanternMask;
            }
        }

        /// <summary>
        /// Must run before a level's bodies are added. It empties both tables, kills every overlay
        /// and blocks, polling every 50 ms, until the workers of all overlays have exited, so no
        /// old worker is still reading shared state when new overlays start.
        /// </summary>
        static public void LevelConstruct()
        {
            OverlayPainter.Load();

            OverlayPainter.arrayIndex = 0;

            if (OverlayPainter.allDynamicBodies != null)
            {
                for (int i = 0; i < OverlayPainter.allDynamicBodies.Length; i++)
                {
                    OverlayPainter.allDynamicBodies[i] = null;
                }
            }

            if (OverlayPainter.allOverlays != null)
            {
                for (int i = 0; i < OverlayPainter.allOverlays.Length; i++)
                {
                    if (OverlayPainter.allOverlays[i] != null)
                    {
                        OverlayPainter.allOverlays[i].Kill();
                        OverlayPainter.allOverlays[i] = null;
                    }
                }
            }

            while (DynamicBodyOverlay.ActiveThreads > 0)
            {
                System.Threading.Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Blocks until each overlay's workers are idle, then rewinds them; unlike LevelConstruct,
        /// the overlays stay alive.
        /// </summary>
        static public void LevelReset()
        {
            if (OverlayPainter.allOverlays != null)
            {
                for (int i = 0; i < OverlayPainter.allOverlays.Length; i++)
                {
                    if (OverlayPainter.allOverlays[i] != null)
                    {
                        OverlayPainter.allOverlays[i].Reset();
                    }
                }
            }
        }

        static public void PostDrawUpdate()
        {
            if (OverlayPainter.allOverlays != null)
            {
                for (int i = 0; i < OverlayPainter.allOverlays.Length; i++)
                {
                    if (OverlayPainter.allOverlays[i] != null)
                    {
                        OverlayPainter.allOverlays[i].PostDrawUpdate();
                    }
                }
            }
        }

        public static void Update()
        {
            // Only the first arrayIndex entries are set, so the loop stops there.
            for (int i = 0; i < OverlayPainter.arrayIndex; i++)
            {
                DynamicBody toUpdate = OverlayPainter.allDynamicBodies[i];

                // A body that has no level, simulator or gravity yet keeps its overlay still for
                // this update.
                if (toUpdate.body != null && toUpdate.level != null
                    && toUpdate.level.physicsSimulator != null && toUpdate.level.physicsSimulator.Gravity != null)
                {
                    // DeathBall, Key and Chandelier scroll at half speed.
                    float speedMult = (toUpdate is DeathBall || toUpdate is Key || toUpdate is Chandelier) ? 0.5f : 1.0f;
                    OverlayPainter.allOverlays[toUpdate.DynamicBodyIndex].Update(toUpdate.level.physicsSimulator.Gravity[(int)toUpdate.body.gravityPlane], speedMult, toUpdate.body.Rotation + toUpdate.OverlayOffsetRotation);
                }
            }
        }

        public static void AddDynamicBody(DynamicBody dynamicBody)
        {
            // A 17th body since LevelConstruct throws IndexOutOfRangeException here.
            OverlayPainter.allDynamicBodies[OverlayPainter.arrayIndex++] = dynamicBody;

            // The overlay goes in the slot named by the body's own DynamicBodyIndex, not by
            // arrayIndex; Chandeliers stop for good after their second slow spell, and DeathBalls
            // get two workers.
            OverlayPainter.allOverlays[dynamicBody.DynamicBodyIndex] = new DynamicBodyOverlay(dynamicBody is Chandelier, (dynamicBody is DeathBall) ? 2 : 1);

            if (dynamicBody is DeathBall)
            {
                // Prepares both blink masks for frames 0 to 6 on both workers in advance, so
                // GetTexture finds them ready.
                for (int i = 0; i < 7; i++)
                {
                    for (int j = 0; j < 2; j++)
                    {
                        OverlayPainter.allOverlays[dynamicBody.DynamicBodyIndex].TryAddImageData(j, ImageType.DeathBallBlinkBottomMask, i);
                        OverlayPainter.allOverlays[dynamicBody.DynamicBodyIndex].TryAddImageData(j, ImageType.DeathBallBlinkTopMask, i);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for types with no mask; the mask is passed by ref into the masks array
        /// element itself.
        /// </summary>
        public static Texture2D GetTexture(DynamicBody dynamicBody, ImageType imageType, int frame)
        {
            int imageInt = (int)imageType;

            if (OverlayPainter.masks[imageInt] == ImageType.Blank)
            {
                return null;
            }

            return OverlayPainter.allOverlays[dynamicBody.DynamicBodyIndex].GetTexture(ref imageType, ref OverlayPainter.masks[imageInt], ref frame);
        }
    }
}
