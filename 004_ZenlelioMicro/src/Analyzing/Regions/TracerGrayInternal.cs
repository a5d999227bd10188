/*
 * Traces the contours of regions of equal gray level, or equal top bits, in an 8-bit image.
 * Line2Chords splits each line wherever the level changes, so every boundary both closes one
 * region's run and opens the next. The Code methods therefore chain, at one x, the closing and
 * opening steps that the binary tracer makes separately. They keep two pending start positions:
 * Curxl for TL extensions and curxl2 for HR extensions. OutRegionCB labels each finished region
 * with gray8, and IsValidMean can reject level-0 regions.
 */
using System;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Analyzing.Regions
{
    internal partial class TracerGrayInternal : Tracer<TracerPearl>
    {
        public TracerGrayInternal()
        {
            levelBitCount = 0;
        }

        public int LevelBitCount
        {
            get
            {
                return (levelBitCount);
            }
            set
            {
                levelBitCount = value;
            }
        }

        public bool ExcludeZero
        {
            get
            {
                return (excludeZero);
            }
            set
            {
                excludeZero = value;
            }
        }

        public override int Trace(ImageAccessor maskImage)
        {
            Image2d image2d = new Image2d();
            image2d.InitializeFrom(maskImage, System.Windows.Int32Rect.Empty, Image2dBorder.Empty, Image2dInitializeModes.CopyContent, PixelType.Gray8);
            return (Trace(image2d));
        }

        public override int Trace(Chord[] chords)
        {
            return (0);
        }

        public override int Trace(Regions2d regions)
        {
            return (0);
        }

        public override int Trace(ChordHarp chordharp)
        {
            return (0);
        }

        public override int Trace(Image2d image, Image2d image2, Image2d image3)
        {
            return (0);
        }

        /// <summary>
        /// Without ExcludeZero every region is accepted. With it, objects need a non-zero gray8 and
        /// holes need a zero gray8; other contour types are accepted.
        /// </summary>
        protected override bool IsValidMean
        {
            get
            {
                if (excludeZero)
                {
                    bool result = true;
                    if (this.ContourType == ContourType.Object)
                    {
                        result = gray8 != 0;
                    }
                    else if (this.ContourType == ContourType.Hole)
                    {
                        result = gray8 == 0;
                    }

                    return (result);
                }

                return (true);
            }
        }

        /// <summary>
        /// gray8 becomes the region's label before the region is filed as a child of CurrentID.
        /// </summary>
        protected override void OutRegionCB()
        {
            CurrentLabel = gray8;
            AddChild(CurrentID, CurOutRegionPearl);
        }

        /// <summary>
        /// Closes the run ending here on both arcs and opens the next. The steps are: TL steps over
        /// the stretch since Curxl, n-1 HR steps over the stretch since curxl2, a TU step and an
        /// Object join, then a new HR start and a south arc. Both start positions then move to this
        /// x.
        /// </summary>
        private int Code1()
        {
            CurPearl = CurPearl.Next;
            int n = CurrentStartX - Curxl;
            while ((n--) != 0)
            {
                ExtendArcTL(CurPearl);
            }

            TracerPearl tp = CurPearl.Next;
            n = CurrentStartX - curxl2;
            while (((n = n - 1)) != 0)
            {
                ExtendArcHR(tp);
            }

            ExtendArcTU(tp.Next);
            ConcatArc(ContourType.Object, CurPearl);
            ExtendArcHR(CurPearl.Next);
            curxl2 = CurrentStartX;
            CreateArc(CrackCode.S);
            CurPearl = CurPearl.Next;
            Curxl = CurrentStartX;
            return (1);
        }

        /// <summary>
        /// Closes the HR arc two pearls ahead as in Code1 and joins it as an Object, but makes no
        /// TL steps and opens no arc; only curxl2 moves.
        /// </summary>
        private int Code3()
        {
            TracerPearl tp = CurPearl.Next.Next;
            int n = CurrentStartX - curxl2;
            while (((n = n - 1)) != 0)
            {
                ExtendArcHR(tp);
            }

            ExtendArcTU(tp.Next);
            ConcatArc(ContourType.Object, CurPearl.Next);
            ExtendArcHR(CurPearl.Next.Next);
            curxl2 = CurrentStartX;
            return (3);
        }

        /// <summary>
        /// No horizontal stretch: one TU step on the next pearl and one HD step on the pearl after
        /// it, advancing CurPearl twice.
        /// </summary>
        private int Code4()
        {
            CurPearl = CurPearl.Next;
            ExtendArcTU(CurPearl);
            CurPearl = CurPearl.Next;
            ExtendArcHD(CurPearl);
            return (4);
        }

        /// <summary>
        /// Like Code1 up to the Object join, then one HD step on the following pearl instead of
        /// opening new arcs; neither start position moves.
        /// </summary>
        private int Code5()
        {
            CurPearl = CurPearl.Next;
            int n = CurrentStartX - Curxl;
            while ((n--) != 0)
            {
                ExtendArcTL(CurPearl);
            }

            TracerPearl tp = CurPearl.Next;
            n = CurrentStartX - curxl2;
            while (((n = n - 1)) != 0)
            {
                ExtendArcHR(tp);
            }

            ExtendArcTU(tp.Next);
            ConcatArc(ContourType.Object, CurPearl);
            CurPearl = CurPearl.Next;
            ExtendArcHD(CurPearl);

            return (5);
        }

        /// <summary>
        /// Joins twice: first the HR arc two pearls ahead as an Object, then, after TL steps since
        /// Curxl, the current arc as a Hole.
        /// </summary>
        private int Code7()
        {
            TracerPearl tp = CurPearl.Next.Next;
            int n = CurrentStartX - curxl2;
            while (((n = n - 1)) != 0)
            {
                ExtendArcHR(tp);
            }

            ExtendArcTU(tp.Next);
            ConcatArc(ContourType.Object, CurPearl.Next);
            TracerPearl tp2 = CurPearl.Next;
            n = CurrentStartX - Curxl;
            while ((n--) != 0)
            {
                ExtendArcTL(tp2);
            }

            ConcatArc(ContourType.Hole, CurPearl);
            return (7);
        }

        /// <summary>
        /// One TU step and one HR step, then curxl2 and Curxl restart at this x and a new south arc
        /// opens.
        /// </summary>
        private int Code10()
        {
            CurPearl = CurPearl.Next;
            ExtendArcTU(CurPearl);
            ExtendArcHR(CurPearl.Next);
            curxl2 = CurrentStartX;
            CreateArc(CrackCode.S);
            CurPearl = CurPearl.Next;
            Curxl = CurrentStartX;
            return (10);
        }

        /// <summary>
        /// One TU step and one HR step on the two pearls ahead; both start positions reset to this
        /// x.
        /// </summary>
        private int Code11()
        {
            ExtendArcTU(CurPearl.Next);
            Curxl = CurrentStartX;
            ExtendArcHR(CurPearl.Next.Next);
            curxl2 = CurrentStartX;
            return (11);
        }

        /// <summary>
        /// Adds the TL stretch since Curxl, then opens a south arc at this x.
        /// </summary>
        private int Code12()
        {
            CurPearl = CurPearl.Next;
            int n = CurrentStartX - Curxl;
            while ((n--) != 0)
            {
                ExtendArcTL(CurPearl);
            }

            CreateArc(CrackCode.S);
            CurPearl = CurPearl.Next;
            Curxl = CurrentStartX;
            return (12);
        }

        /// <summary>
        /// Adds the TL stretch, then n-1 HR steps and one HD step on the next pearl.
        /// </summary>
        private int Code13()
        {
            CurPearl = CurPearl.Next;
            int n = CurrentStartX - Curxl;
            while ((n--) != 0)
            {
                ExtendArcTL(CurPearl);
            }

            CurPearl = CurPearl.Next;
            n = CurrentStartX - curxl2;
            while (((n = n - 1)) != 0)
            {
                ExtendArcHR(CurPearl);
            }

            ExtendArcHD(CurPearl);

            return (13);
        }

        /// <summary>
        /// Opens an east arc and a south arc at the same x, restarting curxl2 and Curxl.
        /// </summary>
        private int Code14()
        {
            CreateArc(CrackCode.E);
            CurPearl = CurPearl.Next;
            curxl2 = CurrentStartX;
            CreateArc(CrackCode.S);
            CurPearl = CurPearl.Next;
            Curxl = CurrentStartX;
            return (14);
        }

        private struct ChordGray
        {
            public int X;
            public int Gray;
        }

        private unsafe int Line2Chords(byte* line, int width, int height, ref ChordGray[] chords)
        {
            int ix;
            int ich = 0;
            if (LevelBitCount == 0)
            {
                // For a line at or past height nothing is added, so the caller gets only the
                // sentinel and a count of 0.
                if (CurrentStartY < height)
                {
                    int grayLeft = traceBorder;
                    int gray = traceBorder;
                    ix = 0;
                    for (; ix < width; ix++)
                    {
                        gray = line[ix];
                        if (gray < 0)
                        {
                            gray = labelBackground;
                        }

                        if (gray != grayLeft)
                        {
                            chords[ich].X = ix;
                            chords[ich].Gray = gray;
                            ich++;
                            grayLeft = gray;
                        }
                    }
                    if (gray != traceBorder)
                    {
                        chords[ich].X = ix;
                        chords[ich].Gray = traceBorder;
                        ich++;
                    }
                }
            }
            else
            {
                // Shift that drops the low bits. LevelBitCount 3 gives a shift of 5, so 200
                // becomes 6 and then 192, and all of 192 to 223 share one level.
                int mask = 8 - LevelBitCount;
                if (CurrentStartY < height)
                {
                    int grayLeft = traceBorder;
                    int gray = traceBorder;
                    ix = 0;
                    for (; ix < width; ix++)
                    {
                        gray = line[ix];
                        gray >>= (mask);
                        gray <<= (mask);
                        if (gray < 0)
                        {
                            gray = labelBackground;
                        }

                        if (gray != grayLeft)
                        {
                            chords[ich].X = ix;
                            chords[ich].Gray = gray;
                            ich++;
                            grayLeft = gray;
                        }
                    }
                    if (gray != traceBorder)
                    {
                        chords[ich].X = ix;
                        chords[ich].Gray = traceBorder;
                        ich++;
                    }
                }
            }
            // The sentinel with X = int.MaxValue is not counted in the result.
            chords[ich].X = int.MaxValue;
            chords[ich].Gray = traceBorder;
            return (ich);
        }

        /// <summary>
        /// Start x of the pending HR stretch, the counterpart of Curxl.
        /// </summary>
        private int curxl2;

        private int labelBackground;

        /// <summary>
        /// Level of the region being output, read by IsValidMean and OutRegionCB.
        /// </summary>
        private int gray8;

        private int gray1;

        private int levelBitCount;

        private bool excludeZero;

        /// <summary>
        /// int.MaxValue lies outside every 8-bit level, so it marks the area beyond the line's
        /// ends.
        /// </summary>
        private int traceBorder = int.MaxValue;
    }
}
