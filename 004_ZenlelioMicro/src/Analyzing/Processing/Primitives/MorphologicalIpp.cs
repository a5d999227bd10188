/*
 * Runs a morphological erosion or dilation through native IPP routines, either from one image into
 * another or in place. The static Execute has a StructureElementIpp fill a binary mask for the
 * requested shape and size, pins that mask and passes its pointer, dimensions and centre anchor to
 * the matching IppPrimitives call. A plain 3x3 square skips the mask and uses the dedicated 3x3
 * routines instead. Both images are opened with BeginAccess before any pixel work and closed in a
 * finally block.
 */
using CyriTix.Primitives;
using CyriTix;
using Ipp = Zenlelio.Micro.Processing.Ipp;

namespace Zenlelio.Micro.Analyzing.Processing.Primitives
{
    internal class MorphologicalIpp : ImageProcessingPrimitive2d1In1Out
    {
        /// <summary>
        /// Holds one structuring element as a byte mask, one byte per kernel cell with 1 marking a
        /// cell that takes part, plus the width, height and anchor the native calls need.
        /// </summary>
        private class StructureElementIpp
        {
            private int kernelWidth;
            private int kernelHeight;
            private int anchorX;
            private int anchorY;

            public StructureElementIpp()
            {
            }

            public int KernelWidth
            {
                get { return kernelWidth; }
            }
            public int KernelHeight
            {
                get { return kernelHeight; }
            }
            public int AnchorX
            {
                get { return anchorX; }
            }
            public int AnchorY
            {
                get { return anchorY; }
            }

            /// <summary>
            /// Read together with KernelWidth and KernelHeight; stays null until Initialize runs.
            /// </summary>
            public byte[] Kernel { get; set; }

            /// <summary>
            /// Filled only for Octagon, where it holds a cross; null for every other shape.
            /// </summary>
            public byte[] Kernel2 { get; set; }

            /// <summary>
            /// The shape argument only matters when both sizes are 3; any other size gives a solid
            /// rectangle.
            /// </summary>
            public void Initialize(Zenlelio.Micro.Analyzing.Apl.StructureElementTypes se, int kernelSizeX, int kernelSizeY)
            {
                // A 5x7 request ignores se and yields a 35-byte mask of ones with anchor (2, 3),
                // the integer halves of the sizes.
                if (kernelSizeX != 3 || kernelSizeY != 3)
                {
                    kernelWidth = kernelSizeX;
                    kernelHeight = kernelSizeY;
                    anchorX = kernelSizeX / 2;
                    anchorY = kernelSizeY / 2;
                    Kernel = new byte[kernelSizeX * kernelSizeY];
                    for (int i = 0; i < kernelSizeX * kernelSizeY; ++i)
                        Kernel[i] = 1;
                    return;
                }
                // This switch only fixes the mask dimensions: Horizontal shrinks it to 3x1 and
                // Vertical to 1x3, so both get a 3-byte mask and later share the same fill.
                switch (se)
                {
                    case Zenlelio.Micro.Analyzing.Apl.StructureElementTypes.Horizontal:
                        kernelSizeX = 3;
                        kernelSizeY = 1;
                        break;
                    case Zenlelio.Micro.Analyzing.Apl.StructureElementTypes.Vertical:
                        kernelSizeX = 1;
                        kernelSizeY = 3;
                        break;
                    case Zenlelio.Micro.Analyzing.Apl.StructureElementTypes.Diagonal45:
                    case Zenlelio.Micro.Analyzing.Apl.StructureElementTypes.Diagonal135:
                    case Zenlelio.Micro.Analyzing.Apl.StructureElementTypes.Cross:
                    case Zenlelio.Micro.Analyzing.Apl.StructureElementTypes.Square:
                    case Zenlelio.Micro.Analyzing.Apl.StructureElementTypes.Octagon:
                        kernelSizeX = 3;
                        kernelSizeY = 3;
                        break;
                }

                Kernel = new byte[kernelSizeX * kernelSizeY];
                kernelWidth = kernelSizeX;
                kernelHeight = kernelSizeY;
                // The anchor is the integer centre: (1,1) for 3x3, (1,0) for Horizontal and (0,1)
                // for Vertical.
                anchorX = kernelSizeX / 2;
                anchorY = kernelSizeY / 2;
                switch (se)
                {
                    case Zenlelio.Micro.Analyzing.Apl.StructureElementTypes.Horizontal:
                    case Zenlelio.Micro.Analyzing.Apl.StructureElementTypes.Vertical:
                        // These shapes have only three cells, so setting all three gives a line
                        // along the row or the column.
                        Kernel[0] = 1; Kernel[1] = 1; Kernel[2] = 1;
                        return;
                    case Zenlelio.Micro.Analyzing.Apl.StructureElementTypes.Diagonal45:
                        // With width 3, cells 2, 4 and 6 are top-right, centre and bottom-left, a
                        // line rising to the right.
                        Kernel[2] = 1; Kernel[4] = 1; Kernel[6] = 1;
                        return;
                    case Zenlelio.Micro.Analyzing.Apl.StructureElementTypes.Diagonal135:
                        // Cells 0, 4 and 8 run from top-left through the centre to bottom-right.
                        Kernel[0] = 1; Kernel[4] = 1; Kernel[8] = 1;
                        return;
                    case Zenlelio.Micro.Analyzing.Apl.StructureElementTypes.Cross:
                        // Cells 1, 3, 4, 5 and 7 are the centre and its four direct neighbours.
                        Kernel[1] = 1; Kernel[3] = 1; Kernel[4] = 1; Kernel[5] = 1; Kernel[7] = 1;
                        return;
                    case Zenlelio.Micro.Analyzing.Apl.StructureElementTypes.Square:
                        for (int i = 0; i < kernelSizeX * kernelSizeY; ++i) Kernel[i] = 1;
                        return;
                    case Zenlelio.Micro.Analyzing.Apl.StructureElementTypes.Octagon:
                        // Octagon keeps a full square in Kernel and a cross in Kernel2; Execute
                        // picks one per call, so repeated passes alternate between them.
                        Kernel2 = new byte[kernelSizeX * kernelSizeY];
                        for (int i = 0; i < kernelSizeX * kernelSizeY; ++i) Kernel[i] = 1;
                        Kernel2[1] = 1; Kernel2[3] = 1; Kernel2[4] = 1; Kernel2[5] = 1; Kernel2[7] = 1;
                        return;
                }
            }
        }

        public MorphologicalIpp() : base() { }

        public MorphologicalIpp(Image2d input, Image2d output)
            : base(input, output)
        {
        }

        public MorphologicalOperationMode Mode { get; set; }

        /// <summary>
        /// Runs one pass. The shape se is honoured only when sevalid is true and the size is 3x3,
        /// and curIndex is the pass number used to alternate Octagon masks. The Width and Height of
        /// imageIn are used for both images.
        /// </summary>
        public unsafe static void Execute(Image2d imageIn, Image2d imageOut, MorphologicalOperationMode mode, int kernelSizeX = 3, int kernelSizeY = 3, int curIndex = 0, bool sevalid = false, Zenlelio.Micro.Analyzing.Apl.StructureElementTypes se = Zenlelio.Micro.Analyzing.Apl.StructureElementTypes.Square)
        {
            // When set, the dedicated 3x3 native routines run and take no mask.
            bool isSquare = false;
            StructureElementIpp sei = new StructureElementIpp();
            if (kernelSizeX == 3 && kernelSizeY == 3)
            {
                // Without sevalid the requested shape is discarded, so a default call lands on the
                // square routines.
                if (!sevalid) se = Zenlelio.Micro.Analyzing.Apl.StructureElementTypes.Square;
                sei.Initialize(se, kernelSizeX, kernelSizeY);
                if (se == Zenlelio.Micro.Analyzing.Apl.StructureElementTypes.Square) isSquare = true;
            }
            else
                sei.Initialize(Zenlelio.Micro.Analyzing.Apl.StructureElementTypes.Square, kernelSizeX, kernelSizeY);
            var kernel = sei.Kernel;
            if (se == Zenlelio.Micro.Analyzing.Apl.StructureElementTypes.Octagon && sei.Kernel2 != null)
            {
                // Odd curIndex uses the cross and even uses the full square: passes 0, 1, 2 give
                // square, cross, square.
                kernel = curIndex % 2 != 0 ? sei.Kernel2 : sei.Kernel;
            }
            // Opened before try, so the finally block closes both images even if a native call
            // throws.
            imageIn.BeginAccess();
            imageOut.BeginAccess();

            try
            {
                // A mode outside the four cases leaves both images unchanged.
                switch (mode)
                {
                    case MorphologicalOperationMode.Erode:
                        if (isSquare)
                            Ipp.IppPrimitives.Erode3x3(imageIn.PixelType, imageIn.GetDataBufferAtOffset(), imageIn.Stride, imageOut.GetDataBufferAtOffset(), imageOut.Stride, imageIn.Width, imageIn.Height);
                        else
                            fixed (byte* pKernel = kernel)
                            {
                                // fixed pins the managed mask so its pointer stays valid for the
                                // native call; the pin ends with the block.
                                Ipp.IppPrimitives.Erode(imageIn.PixelType, imageIn.GetDataBufferAtOffset(), imageIn.Stride, imageOut.GetDataBufferAtOffset(), imageOut.Stride, pKernel, sei.KernelWidth, sei.KernelHeight, sei.AnchorX, sei.AnchorY, imageIn.Width, imageIn.Height);
                            }
                        break;
                    // The in-place modes read and write imageIn only; imageOut is still opened and
                    // closed but never passed on.
                    case MorphologicalOperationMode.ErodeInplace:
                        if (isSquare)
                            Ipp.IppPrimitives.Erode3x3Inplace(imageIn.PixelType, imageIn.GetDataBufferAtOffset(), imageIn.Stride, imageIn.Width, imageIn.Height);
                        else
                            fixed (byte* pKernel = kernel)
                            {
                                Ipp.IppPrimitives.ErodeInplace(imageIn.PixelType, imageIn.GetDataBufferAtOffset(), imageIn.Stride, pKernel, sei.KernelWidth, sei.KernelHeight, sei.AnchorX, sei.AnchorY, imageIn.Width, imageIn.Height);
                            }
                        break;
                    case MorphologicalOperationMode.Dilate:
                        if (isSquare)
                            Ipp.IppPrimitives.Dilate3x3(imageIn.PixelType, imageIn.GetDataBufferAtOffset(), imageIn.Stride, imageOut.GetDataBufferAtOffset(), imageOut.Stride, imageIn.Width, imageIn.Height);
                        else
                            fixed (byte* pKernel = kernel)
                            {
                                Ipp.IppPrimitives.Dilate(imageIn.PixelType, imageIn.GetDataBufferAtOffset(), imageIn.Stride, imageOut.GetDataBufferAtOffset(), imageOut.Stride, pKernel, sei.KernelWidth, sei.KernelHeight, sei.AnchorX, sei.AnchorY, imageIn.Width, imageIn.Height);
                            }
                        break;
                    case MorphologicalOperationMode.DilateInplace:
                        if (isSquare)
                            Ipp.IppPrimitives.Dilate3x3Inplace(imageIn.PixelType, imageIn.GetDataBufferAtOffset(), imageIn.Stride, imageIn.Width, imageIn.Height);
                        else
                            fixed (byte* pKernel = kernel)
                            {
                                Ipp.IppPrimitives.DilateInplace(imageIn.PixelType, imageIn.GetDataBufferAtOffset(), imageIn.Stride, pKernel, sei.KernelWidth, sei.KernelHeight, sei.AnchorX, sei.AnchorY, imageIn.Width, imageIn.Height);
                            }
                        break;
                }
            }
            finally
            {
                imageIn.EndAccess();
                imageOut.EndAccess();
            }
        }

        public override void Execute()
        {
        }

        /// <summary>
        /// Reports every pixel type as accepted; the type is handed to the native call unchanged.
        /// </summary>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return true;
        }
    }
}
