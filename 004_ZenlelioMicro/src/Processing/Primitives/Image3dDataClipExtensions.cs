/*
 * Image3dData.Clip (absent; FFT3d calls it): runs an action on a view of the data restricted to a
 * box given in the data's own coordinates (the view's first voxel is the box's corner; the voxels
 * around it within the data serve as its border). The view shares the buffer; its slice and line
 * tables live only for the call.
 */
using System;
using System.Runtime.InteropServices;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    internal static class Image3dDataClipExtensions
    {
        public static unsafe void Clip(this Image3dData data, Int32Box box, Action<Image3dData> action)
        {
            int x0 = Math.Max(0, Math.Min(data.width, box.X));
            int y0 = Math.Max(0, Math.Min(data.height, box.Y));
            int z0 = Math.Max(0, Math.Min(data.depth, box.Z));
            int width = Math.Min(data.width - x0, box.Width);
            int height = Math.Min(data.height - y0, box.Height);
            int depth = Math.Min(data.depth - z0, box.Depth);
            int bytesPerPixel = data.GetBytesPerPixel();
            byte*** slices = (byte***)data.dataSlices;
            var lineTables = new IntPtr[depth][];
            var handles = new GCHandle[depth + 1];
            var sliceTable = new IntPtr[depth];
            try
            {
                for (int z = 0; z < depth; z++)
                {
                    lineTables[z] = new IntPtr[height];
                    for (int y = 0; y < height; y++)
                    {
                        lineTables[z][y] = (IntPtr)(slices[z0 + z][y0 + y] + x0 * bytesPerPixel);
                    }

                    handles[z] = GCHandle.Alloc(lineTables[z], GCHandleType.Pinned);
                    sliceTable[z] = handles[z].AddrOfPinnedObject();
                }

                handles[depth] = GCHandle.Alloc(sliceTable, GCHandleType.Pinned);
                var view = data;
                view.width = width;
                view.height = height;
                view.depth = depth;
                view.border = Image3dBorder.Empty;
                view.dataSlices = handles[depth].AddrOfPinnedObject();
                action(view);
            }
            finally
            {
                foreach (var handle in handles)
                {
                    if (handle.IsAllocated)
                    {
                        handle.Free();
                    }
                }
            }
        }
    }
}
