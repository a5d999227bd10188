/*
 * Holds an integer label image of width by height in a row-major buffer, with pixel (x, y) at
 * index y * width + x. LabelImage splits the regions into groups and processes the groups in
 * parallel. For each region it writes the region's ID into every pixel its chords cover, clipped
 * to the image bounds. The elapsed time is printed to the console.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Zenlelio.Micro.Diagnostics;
namespace Zenlelio.Micro.Analyzing.Regions
{
    class ImageInt32
    {
        #region "Private variables"
        int width = 0;
        int height = 0;
        int[] buffer = null;
        #endregion

        #region "Constructor"
        public ImageInt32(int width, int height)
        {
            this.width = width;
            this.height = height;

            buffer = new int[width * height];
        }
        #endregion

        #region "Methods"
        /// <summary>
        /// Zeroes the size and drops the buffer, so Buffer returns null afterwards.
        /// </summary>
        public void Reset()
        {
            this.width = 0;
            this.height = 0;
            buffer = null;
        }
        #endregion

        #region "Properties"
        public int[] Buffer { get { return buffer; } }
        public int Width { get { return width; } }
        public int Height { get { return height; } }
        #endregion

        #region "Methods"
        public void LabelImage(Regions2d regions)
        {
            LabelImagePar(regions, 8);
        }

        void LabelImagePar(Regions2d regions, int parCount)
        {
            StopwatchTracer trace1 = new StopwatchTracer();

            // Asks SubDivide for parCount groups (8 when called from LabelImage). ForAll then runs
            // each group's regions on PLINQ worker threads.
            List<Regions2d> regionsList = regions.SubDivide(parCount);

            var query = from x in regionsList.AsParallel()
                                select x;

            query.ForAll((regs) =>
                {
                    regs.Regions.ForEach((reg) =>
                        {
                            LabelRegion(reg);
                        }
                    );
                }
            );

            Console.WriteLine(trace1.StopMessage("LabelImagePar"));
        }

        void LabelRegion(Region2d reg)
        {
            int regId = reg.ID;
            int iwidth = width;
            int[] ibuffer = buffer;

            // Each chord is a horizontal run starting at X on row Y and spanning Length pixels. A
            // null result means the region has nothing to paint.
            Chord[] chds = reg.GetChords();
            if (chds == null)
            {
                return;
            }

            int chdsCount = chds.Length;
            int chdyColIndex;
            for (int ci = 0; ci < chdsCount; ci++)
            {
                int y = chds[ci].Y;
                //
                // Is Y out-of-bounds
                //
                if (y < 0 || height <= y)
                {
                    continue;
                }
                int x = chds[ci].X;
                // nextX is the exclusive end of the run.
                int nextX = x + chds[ci].Length;
                //
                // Clip x
                //
                if (x < 0)
                {
                    x = 0;
                }

                // Example: with width 5, a chord with X = -3 and Length 10 gives x = 0 and nextX =
                // 7, which is clamped to 5, so columns 0 to 4 get the ID. A chord that starts at
                // or past the width writes nothing, because x is never less than nextX.
                if (width <= nextX)
                {
                    nextX = width;
                }
                // This is the offset of row y in the row-major buffer.
                chdyColIndex = y * iwidth;
                for (; x < nextX; x++)
                {
                    ibuffer[chdyColIndex + x] = regId;
                }
            }
        }
        #endregion
    }
}
