/*
 * Paints a scrolling overlay pattern through per-frame masks onto textures for one physics body,
 * using background worker threads for frame 0 and the caller's thread for other frames. Each mask
 * is decoded once into alpha values. Each worker owns two texture sets, paints into the one not
 * being shown, hands the pixels back through pendingUpload and flips which set GetTexture returns.
 * Two counters pace the workers: PostDrawUpdate raises textureQueryCount once per draw, and a
 * worker only runs a pass while that count has reached its processingCount, so since the last
 * Reset no worker has painted more passes than there have been draws. Update moves the scroll
 * offset along the body's gravity direction; when the game stops running smoothly the offset
 * freezes and each mask is repainted just once more.
 */
using System;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TheBridge.Clock;
using TheBridge.GameElements;
using TheBridge.LevelObjects.Mechanics;
using TheBridge.LevelObjects.Platforms.Death;
using TheBridge.LevelObjects.SceneryObjects;
using TheBridge.Rendering;



namespace TheBridge.OverlayPainting
{
    class DynamicBodyOverlay
    {
        /// <summary>
        /// Counts live workers of every overlay, not just this one, and is changed only under
        /// activeThreadsLock; OverlayPainter.LevelConstruct waits for it to reach zero.
        /// </summary>
        public static int ActiveThreads = 0;
        private static object activeThreadsLock = new object();

        /// <summary>
        /// Indexed by GetArrayIndex and shared by all workers; a slot's dimensions and mask alpha
        /// are filled once, the first time that mask and frame is added.
        /// </summary>
        private readonly Point[] allDimensions;
        /// <summary>
        /// Set once a worker has painted a slot; while the game runs poorly, a slot already painted
        /// is skipped until Update clears these flags.
        /// </summary>
        private readonly bool[] hasDrawnOnce;
        private readonly float[][] allMaskData;
        /// <summary>
        /// One scratch pixel buffer per slot, reused by every pass that paints that slot.
        /// </summary>
        private readonly uint[][] temp;

        /// <summary>
        /// Scroll position of the pattern in overlay pixels; it may go negative, and
        /// PopulateActiveBuffer wraps it.
        /// </summary>
        private Vector2 offset;
        private bool isActive;
        /// <summary>
        /// When true, the overlay stops for good after the second switch from smooth to poor
        /// running, as counted in hasEvenRunPoorlyCount.
        /// </summary>
        private readonly bool neverReenableIfNotRunningSmoothly;

        private PerThreadObjects[] threadObjects;
        /// <summary>
        /// Worker whose buffers the next GetTexture call uses; it advances round-robin after each
        /// call.
        /// </summary>
        private int currentThreadIndex;


        /// <summary>
        /// State of one worker, written both by that worker and by the thread calling GetTexture
        /// and PostDrawUpdate; pendingUpload is the field swapped with Interlocked.
        /// </summary>
        private class PerThreadObjects
        {
            /// <summary>
            /// Two texture sets, each indexed like the shared arrays; renderingImageIndex picks the
            /// set GetTexture returns, and the worker paints the other.
            /// </summary>
            public Texture2D[][] allImages;
            public int renderingImageIndex;
            public ImageType threadedBaseImageType;
            public ImageType threadedMaskImageType;
            /// <summary>
            /// Frame handed over by GetTexture; the -1 that Reset writes keeps the worker idle
            /// until a frame-0 request arrives.
            /// </summary>
            public int threadedFrame;
            /// <summary>
            /// Raised once per PostDrawUpdate; a pass may start only while this is at least
            /// processingCount.
            /// </summary>
            public int textureQueryCount;
            public int processingCount;
            /// <summary>
            /// Set by Reset to pause the worker.
            /// </summary>
            public bool stoppedThread;
            /// <summary>
            /// True while a pass is under way; Reset waits until it is false on every worker.
            /// </summary>
            public bool runningThread;
            // Pixels a worker painted, uploaded by PostDrawUpdate on the UI thread, which the
            // graphics device needs; a worker that waited for the UI thread could deadlock it.
            public Tuple<Texture2D, uint[]> pendingUpload;
        }

        public DynamicBodyOverlay(bool neverReenableIfNotRunningSmoothly, int threadsToUse)
        {

            // Seven frames per image type: slot = frame * __DimArraySize + type, so frames 0 to 6
            // fit.
            int typesCount = (int)ImageType.__DimArraySize * 7;
            this.allMaskData = new float[typesCount][];
            this.allDimensions = new Point[typesCount];
            this.temp = new uint[typesCount][];
            this.offset = Vector2.Zero;
            this.isActive = true;
            this.previouslyWasRunningSmoothly = true;
            this.hasEvenRunPoorlyCount = 0;

            hasDrawnOnce = new bool[typesCount];
            this.neverReenableIfNotRunningSmoothly = neverReenableIfNotRunningSmoothly;

            this.currentThreadIndex = 0;
            this.threadObjects = new PerThreadObjects[threadsToUse];
            for (int i = 0; i < this.threadObjects.Length; i++)
            {
                this.threadObjects[i] = new PerThreadObjects();
                // Two sets form a double buffer: one is shown while the other is painted.
                this.threadObjects[i].allImages = new Texture2D[2][];
                for (int j = 0; j < this.threadObjects[i].allImages.Length; j++)
                {
                    this.threadObjects[i].allImages[j] = new Texture2D[typesCount];
                }
                this.threadObjects[i].stoppedThread = false;
                this.threadObjects[i].runningThread = false;
            }

            // Reset runs before the threads start, so each worker begins with threadedFrame at -1
            // and its counters set, idling until GetTexture hands it a frame.
            Reset();

            for (int i = 0; i < threadObjects.Length; i++)
            {
                // The index is passed as the start argument so each worker reads only its own
                // PerThreadObjects.
                Thread thread = new Thread(this.ProcessingThread);
                thread.Start(i);
            }
        }

        private bool HasRunningThread()
        {
            for (int i = 0; i < this.threadObjects.Length; i++)
            {
                if (this.threadObjects[i].runningThread)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Blocks the caller, polling every 50 ms, until no worker is mid-pass, then rewinds every
        /// worker's frame, buffer and counters before letting them run again. processingCount
        /// starts at 1 and textureQueryCount at 0, so the first pass waits for the next
        /// PostDrawUpdate.
        /// </summary>
        public void Reset()
        {
            for (int i = 0; i < threadObjects.Length; i++)
            {
                this.threadObjects[i].stoppedThread = true;
            }
            while (HasRunningThread())
            {
                Thread.Sleep(50);
            }

            for (int i = 0; i < threadObjects.Length; i++)
            {
                threadObjects[i].threadedFrame = -1;
                threadObjects[i].renderingImageIndex = 0;
                threadObjects[i].textureQueryCount = 0;
                threadObjects[i].processingCount = 1;
            }

            for (int i = 0; i < threadObjects.Length; i++)
            {
                this.threadObjects[i].runningThread = true;
                this.threadObjects[i].stoppedThread = false;
            }
        }

        private void ProcessingThread(Object input)
        {
            // Thread registration
            int priorityLevel = 3;
            // The lock keeps the parity read and the increment together across all overlays'
            // workers; a worker that registers while an odd number are active gets level 4 and
            // sets ShadowDisplay.SleepSecondShadowThread.
            lock (activeThreadsLock)
            {
                priorityLevel = priorityLevel + (ActiveThreads % 2);
                ActiveThreads++;
            }

            if (priorityLevel == 4)
            {
                ShadowDisplay.SleepSecondShadowThread = true;
            }

            int thisThreadIndex = (int)input;
            // Clears the flag that Reset set before the start, marking this worker idle.
            threadObjects[thisThreadIndex].runningThread = false;

            while (isActive && !GameWorld.HasExitedGame)
            {
                while (threadObjects[thisThreadIndex].stoppedThread)
                {
                    // A paused worker runs no pass, so Reset, which waits for that, goes on even
                    // when no frame was handed to this worker since the last Reset.
                    threadObjects[thisThreadIndex].runningThread = false;
                    Thread.Sleep(7);

                    if (!isActive || GameWorld.HasExitedGame)
                    {
                        lock (activeThreadsLock)
                        {
                            ActiveThreads--;
                        }

                        return;
                    }
                }

                // No frame has been handed over since Reset, so the worker polls slowly.
                if (threadObjects[thisThreadIndex].threadedFrame < 0)
                {
                    Thread.Sleep(250);
                    continue;
                }

                // Pacing: the worker waits for another PostDrawUpdate. For example, after Reset
                // processingCount is 1 and textureQueryCount is 0; one draw makes the count 1,
                // this pass runs, and processingCount rises to 2.
                if (threadObjects[thisThreadIndex].textureQueryCount < threadObjects[thisThreadIndex].processingCount)
                {
                    Thread.Sleep(50);
                    continue;
                }

                threadObjects[thisThreadIndex].runningThread = true;
                threadObjects[thisThreadIndex].processingCount = threadObjects[thisThreadIndex].processingCount + 1;

                int frame = threadObjects[thisThreadIndex].threadedFrame;
                ImageType maskImageType = threadObjects[thisThreadIndex].threadedMaskImageType;
                ImageType baseImageType = threadObjects[thisThreadIndex].threadedBaseImageType;

                // Wraps the handed frame into the base image's frame count before computing the
                // mask slot.
                frame %= TextureStatic.GetFrames(baseImageType);
                int maskArrayIndex = GetArrayIndex(maskImageType, frame);


                // While the game runs poorly, or after a permanent stop, a slot already painted is
                // left as is and the worker backs off for 500 ms; a slot not yet painted still
                // gets one pass.
                if (!GameWorld.IsRunningSmoothly() || (this.neverReenableIfNotRunningSmoothly && this.hasEvenRunPoorlyCount >= 2))
                {
                    if (this.hasDrawnOnce[maskArrayIndex])
                    {
                        threadObjects[thisThreadIndex].runningThread = false;
                        Thread.Sleep(500);
                        continue;
                    }
                }

                // The set not currently shown: with two sets and renderingImageIndex 0, this is (0
                // + 2 - 1) % 2 = 1.
                int index = (threadObjects[thisThreadIndex].renderingImageIndex + threadObjects[thisThreadIndex].allImages.Length - 1) % threadObjects[thisThreadIndex].allImages.Length;
                PopulateActiveBuffer(threadObjects[thisThreadIndex].allImages[index], ref baseImageType, ref maskImageType, ref frame, threadObjects[thisThreadIndex]);

                // Makes the set just painted the shown one, although its pixels reach the texture
                // only at the next PostDrawUpdate.
                threadObjects[thisThreadIndex].renderingImageIndex = (threadObjects[thisThreadIndex].renderingImageIndex + 1) % threadObjects[thisThreadIndex].allImages.Length;
                this.hasDrawnOnce[maskArrayIndex] = true;

                threadObjects[thisThreadIndex].runningThread = false;
            }

            lock (activeThreadsLock)
            {
                ActiveThreads--;
            }
        }

        /// <summary>
        /// Fills the slot's scratch buffer from the overlay through the mask. With a worker it
        /// queues a copy for PostDrawUpdate; without one, as GetTexture calls it, it uploads at
        /// once. Returns without painting when the slot has no texture yet.
        /// </summary>
        private void PopulateActiveBuffer(Texture2D[] bufferToUse, ref ImageType baseImageType, ref ImageType maskImageType, ref int frame, PerThreadObjects worker = null)
        {
            int maskIndex = GetArrayIndex(maskImageType, frame);

            if (bufferToUse[maskIndex] == null)
            {
                return;
            }

            try
            {
                var data = this.allMaskData[maskIndex];

                int index = 0;
                // C# % keeps the sign of the dividend, so a large multiple of the size is added
                // first to wrap negative offsets into range: with width 512 and offset -10, (-10 +
                // 51,200,000) % 512 = 502.
                int left = ((int)this.offset.X + 100000 * OverlayPainter.overlayWidth) % OverlayPainter.overlayWidth;
                // DeathBallBlinkBottom reads the pattern 107 rows lower than the other types.
                int top = ((int)this.offset.Y + (baseImageType == ImageType.DeathBallBlinkBottom ? 107 : 0) + 100000 * OverlayPainter.overlayHeight) % OverlayPainter.overlayHeight;

                var dimensions = this.allDimensions[maskIndex];

                uint[] temp = this.temp[maskIndex];

                for (int j = 0; j < dimensions.Y; j++)
                {
                    for (int i = 0; i < dimensions.X; i++)
                    {
                        float alpha = data[index];
                        // A fully opaque mask pixel copies the overlay pixel unchanged. Both
                        // coordinates wrap, so the pattern repeats as a tile.
                        if (alpha == 1)
                        {
                            temp[index] = (uint)OverlayPainter.overlayData[((i + left) % OverlayPainter.overlayWidth) + OverlayPainter.overlayWidth * ((j + top) % OverlayPainter.overlayHeight)];
                        }
                        else
                        {
                            // Otherwise the overlay's low byte is scaled by the mask alpha and
                            // written to all four bytes. For example, low byte 200 and alpha 0.5
                            // give 200/255 * 0.5 * 255 = 100, so the pixel becomes 0x64646464.
                            float intensity = (float)((byte)(OverlayPainter.overlayData[((i + left) % OverlayPainter.overlayWidth) + OverlayPainter.overlayWidth * ((j + top) % OverlayPainter.overlayHeight)] & 255)) / 255.0f;

                            uint color = (uint)(intensity * alpha * 255.0f);
                            temp[index] = (color << 24) | (color << 16) | (color << 8) | color;
                        }
                        index++;
                    }
                }

                if (worker != null)
                {
                    // Cloned because temp is reused by the next pass while this copy waits for
                    // PostDrawUpdate; a newer pass overwrites an upload that has not yet been
                    // taken.
                    worker.pendingUpload = Tuple.Create(bufferToUse[maskIndex], (uint[])temp.Clone());
                    return;
                }
                try
                {
                    bufferToUse[maskIndex].SetData<uint>(temp);
                }
                catch (InvalidOperationException e)
                {
                    GameWorld.DebugException(e);
                }
            }
            catch(NullReferenceException e)
            {
                GameWorld.DebugException(e);
            }
        }

        /// <summary>
        /// Only clears the flag; each worker notices it at its next loop check and exits,
        /// decrementing ActiveThreads, so a caller that needs the workers gone must wait on
        /// ActiveThreads.
        /// </summary>
        public void Kill()
        {
            this.isActive = false;
        }

        /// <summary>
        /// Frame 2 of a type with value 5 lands at 2 * __DimArraySize + 5; frames above 6 fall
        /// outside the arrays.
        /// </summary>
        private static int GetArrayIndex(ImageType imageType, int frame)
        {
            return (frame * (int)ImageType.__DimArraySize) + (int)imageType;
        }

        private bool previouslyWasRunningSmoothly;
        private int hasEvenRunPoorlyCount;
        /// <summary>
        /// While running smoothly, moves the offset by 1.75 * speedMultiplier per call along the
        /// gravity angle less the body's rotation, turned by pi. While TimeBacktracker is active
        /// the move is reversed and scaled by the backtrack speed.
        /// </summary>
        public void Update(Vector2 gravityVector, float speedMultiplier, float rotation)
        {
            if (GameWorld.IsRunningSmoothly())
            {
                if (!this.neverReenableIfNotRunningSmoothly || this.hasEvenRunPoorlyCount < 2)
                {
                    this.offset += ((TimeBacktracker.IsActive() ? -TimeBacktracker.GetBacktrackSpeed() : 1.0f) * 1.75f * speedMultiplier) * Mathematics.RotationHelper.AngleToVector2(Mathematics.RotationHelper.Vector2ToAngle(gravityVector.X, gravityVector.Y) - rotation + (float)Math.PI);
                    this.previouslyWasRunningSmoothly = true;
                    return;
                }
            }


            // On each switch from smooth to poor running, this counts the switch and clears
            // hasDrawnOnce, so every slot gets one fresh pass at the frozen offset.
            if (this.previouslyWasRunningSmoothly)
            {
                this.hasEvenRunPoorlyCount++;

                this.previouslyWasRunningSmoothly = false;
                for (int i = 0; i < this.allDimensions.Length; i++)
                {
                    this.hasDrawnOnce[i] = false;
                }
            }
        }

        /// <summary>
        /// Allocates this worker's two textures for the slot at the clip size. The mask is decoded
        /// only the first time the slot is seen: the clipped pixels are copied row by row, and each
        /// low byte becomes an alpha from 0 to 1. Returns false when TextureStatic has no image for
        /// that type and frame.
        /// </summary>
        private bool AddImageData(int threadIndex, ImageType imageType, int frame)
        {
            TextureStatic.Get(imageType, frame);
            Texture2D image = TextureStatic.Get(imageType, frame);

            if (image == null)
            {
                return false;
            }

            Rectangle? clip = TextureStatic.GetClipRectangle(imageType, frame);

            if (!clip.HasValue)
            {
                // No clip rectangle means the whole image is the mask.
                clip = new Rectangle(0, 0, image.Width, image.Height);
            }

            Rectangle temp = clip.Value;

            int maskIndex = GetArrayIndex(imageType, frame);

            this.allDimensions[maskIndex] = new Point(temp.Width, temp.Height);

            for (int i = 0; i < this.threadObjects[threadIndex].allImages.Length; i++)
            {
                this.threadObjects[threadIndex].allImages[i][maskIndex] = new Texture2D(image.GraphicsDevice, temp.Width, temp.Height);
            }

            // Mask data is shared by all workers, so a second worker reuses it and only gets
            // textures of its own.
            if (this.allMaskData[maskIndex] == null)
            {
                uint[] x = new uint[image.Width * image.Height];
                image.GetData<uint>(x);
                uint[] temp2 = new uint[temp.Width * temp.Height];

                this.temp[maskIndex] = temp2;
                this.hasDrawnOnce[maskIndex] = false;

                int index = 0;
                for (int j = temp.Top; j < temp.Top + temp.Height; j++)
                {
                    for (int i = temp.Left; i < temp.Left + temp.Width; i++)
                    {
                        temp2[index++] = x[i + (j * image.Width)];
                    }
                }

                float[] z = new float[temp2.Length];

                for (int i = 0; i < temp2.Length; i++)
                {
                    z[i] = MathHelper.Clamp(((float)((byte)(temp2[i] & 255)) / 255.0f), 0, 1);
                }

                this.allMaskData[maskIndex] = z;
            }

            return true;
        }

        /// <summary>
        /// Adds nothing when the slot already has mask data and this worker already has a texture
        /// for it.
        /// </summary>
        public void TryAddImageData(int threadIndex, ImageType maskImageType, int frame)
        {
            int maskIndex = GetArrayIndex(maskImageType, frame);

            if (this.allMaskData[maskIndex] == null || threadObjects[threadIndex].allImages[0] == null || threadObjects[threadIndex].allImages[0][maskIndex] == null)
            {
                this.AddImageData(threadIndex, maskImageType, frame);
            }
        }

        /// <summary>
        /// Called once per draw, on the UI thread. It uploads what the workers painted and lets every
        /// worker make one more pass.
        /// </summary>
        public void PostDrawUpdate()
        {
            for (int i = 0; i < threadObjects.Length; i++)
            {
                // Interlocked.Exchange takes the pending pixels and clears the field in one step,
                // so an upload stored by a worker at the same moment is kept for the next call.
                Tuple<Texture2D, uint[]> upload = Interlocked.Exchange(ref this.threadObjects[i].pendingUpload, null);
                if (upload != null)
                {
                    try
                    {
                        upload.Item1.SetData<uint>(upload.Item2);
                    }
                    catch (InvalidOperationException e)
                    {
                        GameWorld.DebugException(e);
                    }
                }
                this.threadObjects[i].textureQueryCount++;
            }
        }

        /// <summary>
        /// Frame 0 is handed to the current worker, and the set it last finished is returned, so
        /// the picture may be one pass behind. Other frames are painted on the caller's thread into
        /// the shown set before returning. The next worker is chosen afterwards, so with two
        /// workers, consecutive calls alternate between them.
        /// </summary>
        public Texture2D GetTexture(ref ImageType baseImageType, ref ImageType maskImageType, ref int frame)
        {
            int maskIndex = GetArrayIndex(maskImageType, frame);

            this.TryAddImageData(currentThreadIndex, maskImageType, frame);

            int drawingIndex = this.threadObjects[currentThreadIndex].renderingImageIndex;

            Texture2D toReturn = null;
            if (frame == 0)
            {
                this.threadObjects[currentThreadIndex].threadedBaseImageType = baseImageType;
                this.threadObjects[currentThreadIndex].threadedMaskImageType = maskImageType;
                this.threadObjects[currentThreadIndex].threadedFrame = frame;
                toReturn = this.threadObjects[currentThreadIndex].allImages[drawingIndex][maskIndex];
            }
            else
            {
                this.PopulateActiveBuffer(this.threadObjects[currentThreadIndex].allImages[drawingIndex], ref baseImageType, ref maskImageType, ref frame);
                toReturn = this.threadObjects[currentThreadIndex].allImages[drawingIndex][maskIndex];
            }

            currentThreadIndex = (currentThreadIndex + 1) % threadObjects.Length;

            return toReturn;
        }
    }
}
