/*
 * Holds the two image memories allocated in the camera and records which one was last handed over,
 * asking the camera to make the other one active so the two alternate. AllocateMemory must run
 * before SetActiveImageMemId is called with a nonzero ID, and Free releases both. Reads and writes
 * of the active ID share one lock, so capture and consumer threads see a consistent value.
 */
using System;
using Zenlelio.Micro.Cameras.CydaViaEL.Cameras.CydaViaEL;

namespace Zenlelio.Micro.Cameras.CydaViaEL
{
    internal class ImageBuffer
    {
        private readonly uc480.Camera camera;
        /// <summary>
        /// Optional status checker; when it is null, failed allocations go unreported.
        /// </summary>
        private readonly CydaViaELDriver.CheckOperationResultDelegate checkResult;

        private int activeImageMemId;
        private object imageMemIdSyncObject = new object();
        private readonly int[] imageMemIds = new int[2];
        private const int UsedImageMemId = 2;

        public ImageBuffer(uc480.Camera camera, CydaViaELDriver.CheckOperationResultDelegate checkResult)
        {
            if (camera == null)
                throw new TypeInitializationException("ImageBuffer", new ArgumentNullException("camera"));

            this.camera = camera;
            this.checkResult = checkResult;
        }

        public void AllocateMemory()
        {
            // Zeroed first so that any slot that does not get allocated stays 0.
            Array.Clear(imageMemIds, 0, imageMemIds.Length);

            for (int memIdIndex = 0; memIdIndex < imageMemIds.Length; memIdIndex++)
                CheckResult("Allocate", camera.Memory.Allocate(ref imageMemIds[memIdIndex], true));
        }

        public void Free()
        {
            // A first slot of 0 means nothing was allocated, and Free then does nothing.
            if (imageMemIds[0] > 0)
            {
                camera.Memory.Free(imageMemIds);
                Array.Clear(imageMemIds, 0, imageMemIds.Length);
            }
        }

        public int GetActiveImageMemId()
        {
            lock (imageMemIdSyncObject)
            {
                return activeImageMemId;
            }
        }

        public void SetActiveImageMemId(int imageMemId, bool nextActive)
        {
            lock (imageMemIdSyncObject)
            {
                // we will set next buffer, but not when a value already was set. this is indicated by the flag parameter

                if (nextActive == false)
                {
                    activeImageMemId = imageMemId;
                }
                else
                {
                    // Picks the slot after the given ID and wraps around. With IDs {5, 6}, passing
                    // 5 activates 6 and passing 6 activates 5, while 0 activates the first slot.
                    // An unknown ID activates nothing and records 0.
                    int index = -1;
                    if (imageMemId == 0)
                    {
                        index = 0;
                    }
                    else
                    {
                        for (int idx = 0; idx < imageMemIds.Length; idx++)
                        {
                            if (imageMemId == imageMemIds[idx])
                            {
                                index = idx + 1;
                                if (index == imageMemIds.Length)
                                    index = 0;
                                break;
                            }
                        }
                    }

                    if (index >= 0)
                        camera.Memory.SetActive(imageMemIds[index]);
                    else
                        imageMemId = 0;

                    // The recorded ID is the one passed in, not the one just made active in the
                    // camera.
                    activeImageMemId = imageMemId;
                }
            }
        }

        private void CheckResult(string context, uc480.Defines.Status result, bool doesThrowException = true, string userData = "")
        {
            if (checkResult != null)
                checkResult(context, result, doesThrowException, userData);
        }
    }
}
