/*
 * Supplies the line buffers and pointer wrappers that 2D morphology sweeps run on.
 * ReWritable2dBuffer keeps a bordered image as two arrays of line wrappers, and each
 * GetNewSweepBuffers call rotates one array's wrappers into the other so a sweep reads one array
 * while writing the other. GetOutputLines then yields the latest result, which CopyOutputLines or
 * the subtraction methods strip of its border and write into a destination line table.
 * TemporaryMemory hands out line tables of extra images and has to be disposed only after every
 * user of those tables is finished. The EmbdPtr family wraps raw 8-bit, 16-bit, float and
 * packed-binary pointers so one array type can carry any pixel type, with the concrete pixel type
 * checked at run time.
 */
using System;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Ipp;
using PixelType = CyriTix.PixelType;

namespace Zenlelio.Micro.Processing.Primitives
{
    // ReSharper disable once InconsistentNaming
    internal unsafe partial class MorphologyImplementation2d
    {
        #region Subclasses    
        private sealed partial class ReWritable2dBuffer
        {
            /// <summary>
            /// Shared by reference with every buffer made by CopyWithContent; a copy never gets
            /// memory of its own here.
            /// </summary>
            private TemporaryMemory temporaryMemory;
            private PixelTypeInt pixelTypeInt;
            private PixelType pixelType;
            private int height;
            private int width;
            private int numberOfLines;
            private int numberOfPixels;
            private int bordersize;
            private void ** imageData;
            private int totalNumberOfLines;
            /// <summary>
            /// Spare lines beyond the bordered image; GetNewSweepBuffers shifts lines by exactly
            /// this count, so the rotation depends on it.
            /// </summary>
            private int numberOfExtraLines = 2;

            /// <summary>
            /// The two arrays swap roles on each sweep: the parity of pendingSweepNumber decides
            /// which one is input and which is output.
            /// </summary>
            private EmbdPtr[] buffer0;
            private EmbdPtr[] buffer1;
            /// <summary>
            /// Counts GetNewSweepBuffers calls and starts at zero, so before any sweep
            /// GetOutputLines returns buffer0.
            /// </summary>
            private int pendingSweepNumber;

            /// <summary>
            /// Sizes include the border on both sides: height 100, width 200 and bordersize 3 give
            /// 106 lines of 206 pixels, and totalNumberOfLines becomes 108 with the two extra
            /// lines.
            /// </summary>
            public ReWritable2dBuffer(TemporaryMemory temporaryMemory, PixelTypeInt pixelTypeInt, int height,
                                      int width, int bordersize, void ** imageData)
            {
                this.temporaryMemory = temporaryMemory;
                this.pixelTypeInt = pixelTypeInt;
                this.pixelType = PixelTypeFromPixelTypeInt(pixelTypeInt);
                this.height = height;
                this.width = width;
                this.numberOfLines = height + 2 * bordersize;
                this.numberOfPixels = width + 2 * bordersize;
                this.bordersize = bordersize;
                this.imageData = imageData;
                totalNumberOfLines = numberOfLines + numberOfExtraLines;
                AssignTypedBuffers(numberOfLines, numberOfExtraLines);
            }

            /// <summary>
            /// Borderless variant: height and width equal the line and pixel counts and bordersize
            /// is 0, so CopyOutputLines and the subtractions cover every stored line and pixel.
            /// </summary>
            public ReWritable2dBuffer(TemporaryMemory temporaryMemory, PixelTypeInt pixelTypeInt, int numberOfLines,
                                      int numberOfPixels, void ** imageData)
            {
                this.temporaryMemory = temporaryMemory;
                this.pixelTypeInt = pixelTypeInt;
                this.pixelType = PixelTypeFromPixelTypeInt(pixelTypeInt);
                this.height = numberOfLines;
                this.width = numberOfPixels;
                this.numberOfLines = numberOfLines;
                this.numberOfPixels = numberOfPixels;
                bordersize = 0;
                this.imageData = imageData;
                totalNumberOfLines = this.numberOfLines + numberOfExtraLines;
                AssignTypedBuffers(this.numberOfLines, numberOfExtraLines);
            }

            /// <summary>
            /// Only CopyWithContent uses this constructor, and it sets every field itself.
            /// </summary>
            private ReWritable2dBuffer() { }

            /// <summary>
            /// Copies the sizes and shares temporaryMemory and imageData, then fills lines from
            /// this buffer's buffer0 through CopyContentFrom. pendingSweepNumber is not copied, so
            /// the copy starts at sweep zero and its output lines are its buffer0.
            /// </summary>
            public ReWritable2dBuffer CopyWithContent()
            {
                var bufferCopy = new ReWritable2dBuffer();
                bufferCopy.temporaryMemory = temporaryMemory;
                bufferCopy.pixelTypeInt = pixelTypeInt;
                bufferCopy.pixelType = pixelType;
                bufferCopy.height = height;
                bufferCopy.width = width;
                bufferCopy.numberOfLines = numberOfLines;
                bufferCopy.numberOfPixels = numberOfPixels;
                bufferCopy.bordersize = bordersize;
                bufferCopy.imageData = imageData;
                bufferCopy.totalNumberOfLines = totalNumberOfLines;
                bufferCopy.AssignTypedBuffers(0, bufferCopy.totalNumberOfLines);

                bufferCopy.CopyContentFrom(this);
                return bufferCopy;
            }

            public void GetNewSweepBuffers(out EmbdPtr[] inputLines, out EmbdPtr[] outputLines)
            {
                pendingSweepNumber++;
                var oldBuffer = (pendingSweepNumber%2 == 1) ? buffer0 : buffer1;
                var newBuffer = (pendingSweepNumber%2 == 1) ? buffer1 : buffer0;
                for (var i = 0; i < numberOfExtraLines; i++)
                    newBuffer[i] = oldBuffer[i - numberOfExtraLines + totalNumberOfLines];
                for (var i = numberOfExtraLines; i < totalNumberOfLines; i++)
                    newBuffer[i] = oldBuffer[i - numberOfExtraLines];

                inputLines = oldBuffer;
                outputLines = newBuffer;
            }

            /// <summary>
            /// Packed-binary form of the rotation: it performs the same rotation, then returns
            /// fresh raw uint pointer arrays. Every entry must be an EmbdPtrPackedBin, because the
            /// as-cast yields null otherwise and Get then fails.
            /// </summary>
            public void GetNewSweepBuffers(out uint *[] inputLines, out uint *[] outputLines)
            {
                EmbdPtr[] oldBuffer, newBuffer;
                GetNewSweepBuffers(out oldBuffer, out newBuffer);
                var n = oldBuffer.Length;
                inputLines = new uint*[n];
                outputLines = new uint*[n];
                for (var i = 0; i < n; i++)
                {
                    inputLines[i] = (oldBuffer[i] as EmbdPtrPackedBin).Get();
                    outputLines[i] = (newBuffer[i] as EmbdPtrPackedBin).Get();
                }
            }

            /// <summary>
            /// Returns the array written by the latest sweep: buffer1 after an odd number of
            /// sweeps, buffer0 after an even number, including none.
            /// </summary>
            public EmbdPtr[] GetOutputLines()
            {
                return (pendingSweepNumber%2 == 0) ? buffer0 : buffer1;
            }

            /// <summary>
            /// Copies the height by width interior of the latest result into destination line i,
            /// leaving out the border rows and columns. The runtime element type of the line array
            /// and the destination wrapper type must match; otherwise ArgumentException is thrown
            /// and nothing is written.
            /// </summary>
            public void CopyOutputLines(EmbdPtr destination)
            {
                var outputLines = GetOutputLines();

                if (outputLines is EmbdPtr8[] && destination is EmbdPPtr8)
                    for (var i = 0; i < height; i++)
                    {
                        var src = ((EmbdPtr8) outputLines[i + bordersize]).Get() + bordersize;
                        var dst = ((EmbdPPtr8)destination).ReadGet(i);
                        for (var j = 0; j < width; j++)
                            dst[j] = src[j];
                    }

                else if (outputLines is EmbdPtr16[] && destination is EmbdPPtr16)
                    for (var i = 0; i < height; i++)
                    {
                        var src = ((EmbdPtr16) outputLines[i + bordersize]).Get() + bordersize;
                        var dst = ((EmbdPPtr16) destination).ReadGet(i);
                        for (var j = 0; j < width; j++)
                            dst[j] = src[j];
                    }

                else if (outputLines is EmbdPtrFloat[] && destination is EmbdPPtrFloat)
                    for (var i = 0; i < height; i++)
                    {
                        var src = ((EmbdPtrFloat) outputLines[i + bordersize]).Get() + bordersize;
                        var dst = ((EmbdPPtrFloat) destination).ReadGet(i);
                        for (var j = 0; j < width; j++)
                            dst[j] = src[j];
                    }

                else
                    throw new ArgumentException("Pixel Type Mismatch");
            }

            /// <summary>
            /// Writes result minus argument per pixel into destination. All three must carry the
            /// same pixel type, and packed-binary data is rejected with ArgumentException.
            /// </summary>
            public void SubtractArgumentFromResult(EmbdPtr argument, EmbdPtr destination)
            {
                var outputLines = GetOutputLines();

                if (outputLines is EmbdPtr8[] && argument is EmbdPPtr8 && destination is EmbdPPtr8)
                    for (var i = 0; i < height; i++)
                    {
                        var src1 = ((EmbdPtr8) outputLines[i + bordersize]).Get() + bordersize;
                        var src2 = ((EmbdPPtr8) argument).ReadGet(i);
                        var dst = ((EmbdPPtr8) destination).ReadGet(i);
                        // In the default unchecked context a negative difference wraps: 10 - 20
                        // gives -10, stored as 246.
                        for (var j = 0; j < width; j++)
                            dst[j] = (byte) (src1[j] - src2[j]);
                    }

                else if (outputLines is EmbdPtr16[] && argument is EmbdPPtr16 && destination is EmbdPPtr16)
                    for (var i = 0; i < height; i++)
                    {
                        var src1 = ((EmbdPtr16) outputLines[i + bordersize]).Get() + bordersize;
                        var src2 = ((EmbdPPtr16) argument).ReadGet(i);
                        var dst = ((EmbdPPtr16) destination).ReadGet(i);
                        // Wraps the same way: 100 - 300 is stored as 65336.
                        for (var j = 0; j < width; j++)
                            dst[j] = (ushort) (src1[j] - src2[j]);
                    }

                else if (outputLines is EmbdPtrFloat[] && argument is EmbdPPtrFloat && destination is EmbdPPtrFloat)
                    for (var i = 0; i < height; i++)
                    {
                        var src1 = ((EmbdPtrFloat) outputLines[i + bordersize]).Get() + bordersize;
                        var src2 = ((EmbdPPtrFloat) argument).ReadGet(i);
                        var dst = ((EmbdPPtrFloat) destination).ReadGet(i);
                        for (var j = 0; j < width; j++)
                            dst[j] = src1[j] - src2[j];
                    }

                else
                    throw new ArgumentException("Pixel Type Mismatch");
            }

            /// <summary>
            /// Same as SubtractArgumentFromResult with the operands swapped, so the destination
            /// gets argument minus result, with the same wrapping for 8-bit and 16-bit pixels.
            /// </summary>
            public void SubtractResultFromArgument(EmbdPtr argument, EmbdPtr destination)
            {
                var outputLines = GetOutputLines();

                if (outputLines is EmbdPtr8[] && argument is EmbdPPtr8 && destination is EmbdPPtr8)
                    for (var i = 0; i < height; i++)
                    {
                        var src1 = ((EmbdPtr8) outputLines[i + bordersize]).Get() + bordersize;
                        var src2 = ((EmbdPPtr8) argument).ReadGet(i);
                        var dst = ((EmbdPPtr8) destination).ReadGet(i);
                        for (var j = 0; j < width; j++)
                            dst[j] = (byte) (src2[j] - src1[j]);
                    }

                else if (outputLines is EmbdPtr16[] && argument is EmbdPPtr16 && destination is EmbdPPtr16)
                    for (var i = 0; i < height; i++)
                    {
                        var src1 = ((EmbdPtr16) outputLines[i + bordersize]).Get() + bordersize;
                        var src2 = ((EmbdPPtr16) argument).ReadGet(i);
                        var dst = ((EmbdPPtr16) destination).ReadGet(i);
                        for (var j = 0; j < width; j++)
                            dst[j] = (ushort) (src2[j] - src1[j]);
                    }

                else if (outputLines is EmbdPtrFloat[] && argument is EmbdPPtrFloat && destination is EmbdPPtrFloat)
                    for (var i = 0; i < height; i++)
                    {
                        var src1 = ((EmbdPtrFloat) outputLines[i + bordersize]).Get() + bordersize;
                        var src2 = ((EmbdPPtrFloat) argument).ReadGet(i);
                        var dst = ((EmbdPPtrFloat) destination).ReadGet(i);
                        for (var j = 0; j < width; j++)
                            dst[j] = src2[j] - src1[j];
                    }

                else
                    throw new ArgumentException("Pixel Type Mismatch");
            }
            /// <summary>
            /// Writes this buffer's latest result minus the other buffer's latest result. The other
            /// buffer is indexed with this buffer's height, width and bordersize, so both must have
            /// been built with the same sizes.
            /// </summary>
            public void SubtractBuffer(ReWritable2dBuffer buffer, EmbdPtr destination)
            {
                var outputLines = GetOutputLines();
                var otherOutpuLines = buffer.GetOutputLines();

                if (outputLines is EmbdPtr8[] && otherOutpuLines is EmbdPtr8[] && destination is EmbdPPtr8)
                    for (var i = 0; i < height; i++)
                    {
                        var src1 = ((EmbdPtr8)outputLines[i + bordersize]).Get() + bordersize;
                        var src2 = ((EmbdPtr8)otherOutpuLines[i + bordersize]).Get() + bordersize;
                        var dst = ((EmbdPPtr8)destination).ReadGet(i);
                        for (var j = 0; j < width; j++)
                            dst[j] = (byte)(src1[j] - src2[j]);
                    }

                else if (outputLines is EmbdPtr16[] && otherOutpuLines is EmbdPtr16[] && destination is EmbdPPtr16)
                    for (var i = 0; i < height; i++)
                    {
                        var src1 = ((EmbdPtr16)outputLines[i + bordersize]).Get() + bordersize;
                        var src2 = ((EmbdPtr16)otherOutpuLines[i + bordersize]).Get() + bordersize;
                        var dst = ((EmbdPPtr16)destination).ReadGet(i);
                        for (var j = 0; j < width; j++)
                            dst[j] = (ushort)(src1[j] - src2[j]);
                    }

                else if (outputLines is EmbdPtrFloat[] && otherOutpuLines is EmbdPtrFloat[] && destination is EmbdPPtrFloat)
                    for (var i = 0; i < height; i++)
                    {
                        var src1 = ((EmbdPtrFloat)outputLines[i + bordersize]).Get() + bordersize;
                        var src2 = ((EmbdPtrFloat)otherOutpuLines[i + bordersize]).Get() + bordersize;
                        var dst = ((EmbdPPtrFloat)destination).ReadGet(i);
                        for (var j = 0; j < width; j++)
                            dst[j] = (float)(src1[j] - src2[j]);
                    }

                else
                    throw new ArgumentException("Pixel Type Mismatch");
            }

            /// <summary>
            /// Copies every line, including the extra lines, of numberOfPixels values each from
            /// source.buffer0 into this buffer0, index by index. buffer1 is not touched. The type
            /// test on this buffer0 picks the branch, so source must hold the same pixel type.
            /// Packed-binary and any other type throw ArgumentException on the first line.
            /// </summary>
            private void CopyContentFrom(ReWritable2dBuffer source)
            {
                for (var i = 0; i < totalNumberOfLines; i++)
                {
                    if (buffer0 is EmbdPtr8[])
                    {
                        var me = ((EmbdPtr8) buffer0[i]).Get();
                        var other = ((EmbdPtr8) source.buffer0[i]).Get();
                        for (var j = 0; j < numberOfPixels; j++)
                            me[j] = other[j];
                    }
                    else if (buffer0 is EmbdPtr16[])
                    {
                        var me = ((EmbdPtr16) buffer0[i]).Get();
                        var other = ((EmbdPtr16) source.buffer0[i]).Get();
                        for (var j = 0; j < numberOfPixels; j++)
                            me[j] = other[j];
                    }
                    else if (buffer0 is EmbdPtrFloat[])
                    {
                        var me = ((EmbdPtrFloat) buffer0[i]).Get();
                        var other = ((EmbdPtrFloat) source.buffer0[i]).Get();
                        for (var j = 0; j < numberOfPixels; j++)
                            me[j] = other[j];
                    }
                    else
                        throw new ArgumentException("Pixel Type");
                }
            }
        }

        /// <summary>
        /// Hands out up to MaximalNumberOfImages extra images, kept open in additionalImages until
        /// Dispose.
        /// </summary>
        private class TemporaryMemory
        {
            private Image2d[] additionalImages = new Image2d[MaximalNumberOfImages];
            private const int MaximalNumberOfImages = 10;
            private int nextImageIndex;

            /// <summary>
            /// Creates an image of the given size and type, begins access on it and returns its
            /// line table cast to void**. Each call uses the next slot, and slots are never reused.
            /// </summary>
            public void** AdditionalLines(int numberOfPixels, int numberOfLines, PixelType pixelType)
            {
                // Past the limit, reports through MorphologyError and returns null instead of a
                // line table, so callers must handle a null result.
                if (nextImageIndex >= MaximalNumberOfImages)
                {
                    MorphologyError("TemporaryMemory: Too many images");
                    return null;
                }
                // Takes the pixel count first and the line count second, the reverse of this
                // method's own parameter order.
                additionalImages[nextImageIndex] = new Image2d(numberOfPixels,numberOfLines, pixelType);
                additionalImages[nextImageIndex].BeginAccess();
                var buffer = (void**)(void*)additionalImages[nextImageIndex].Data.dataLines;
                nextImageIndex++;
                return buffer;
            }

            /// <summary>
            /// Ends access and disposes the handed-out images in reverse order of creation. Every
            /// line table returned by AdditionalLines must be out of use before this runs.
            /// </summary>
            public void Dispose()
            {
                for(var i = nextImageIndex-1; i>=0; i--)
                {
                    additionalImages[i].EndAccess();
                    additionalImages[i].Dispose();
                }
            }
        }

        internal partial class MorphologyState
        {
            // ReSharper disable once ClassNeverInstantiated.Local
            private class LocalTileData
            {
                /// <summary>
                /// Sizes start at -1, the four point lists start empty, and TopPointsOfLastLeap
                /// starts null.
                /// </summary>
                public LocalTileData()
                {
                    SizeX = -1;
                    SizeY = -1;
                    MaximumPoints = new System.Collections.Generic.List<ushort[]>();
                    PlateauPoints = new System.Collections.Generic.List<ushort[]>();
                    BigsidePoints = new System.Collections.Generic.List<ushort[]>();
                    DebugSavedUpperPoints = new System.Collections.Generic.List<ushort[]>();
                }

                public int SizeX { get; set;}
                public int SizeY { get; set;}
                public bool IsConverged { get; set;}
                public System.Collections.Generic.List<ushort[]> MaximumPoints { get; set;}
                public System.Collections.Generic.List<ushort[]> PlateauPoints { get; set;}
                public System.Collections.Generic.List<ushort[]> BigsidePoints { get; set;}
                public System.Collections.Generic.List<ushort[]> DebugSavedUpperPoints { get; set;}
                public ushort[] TopPointsOfLastLeap { get; set;}
                public bool AreThereAnyMarkedPoints { get; set;}
            }
        }

        /// <summary>
        /// Integer tags for pixel types. PixelTypeFromPixelTypeInt turns them into PixelType. The
        /// copy and subtraction code handles only the 8-bit, 16-bit and float tags, and the
        /// packed-binary tag is served by the uint overload of GetNewSweepBuffers.
        /// </summary>
        private enum PixelTypeInt
        {
            Gray8Int,
            Gray16Int,
            Gray32Int,
            Float32Int,
            PackedBinInt
        }

        /// <summary>
        /// Common base so one array can hold lines of any pixel type. Read and WriteMinMaxInc throw
        /// NotImplementedException unless a derived class overrides them.
        /// </summary>
        private abstract class EmbdPtr
        {
            public virtual EmbdPtr Read(int index)
            {
                throw new NotImplementedException("EmbdPtr");
            }

            public virtual void WriteMinMaxInc(bool max)
            {
                throw new NotImplementedException("EmbdPtr");
            }
        }
        /// <summary>
        /// Wraps one 8-bit line pointer. Set lets the same wrapper be pointed at another line
        /// without replacing the object in the line arrays.
        /// </summary>
        private class EmbdPtr8 : EmbdPtr
        {
            private byte* ptr;

            public EmbdPtr8()
            {
                ptr = null;
            }

            public EmbdPtr8(byte* ptr)
            {
                this.ptr = ptr; 
            }

            public byte* Get() { return ptr; }

            public void Set(byte* ptr) { this.ptr = ptr; }

            public override void WriteMinMaxInc(bool max) { *ptr++ = max ? byte.MaxValue : (byte)0; }
        }

        /// <summary>
        /// Wraps a table of 8-bit line pointers, such as a destination or argument image, rather
        /// than a single line.
        /// </summary>
        private class EmbdPPtr8: EmbdPtr
        {
            private byte** ptr;
            public EmbdPPtr8()
            {
                ptr = null;
            }

            public EmbdPPtr8(byte** ptr)
            {
                this.ptr = ptr;
            }
            public override EmbdPtr Read(int index) { return new EmbdPtr8(ptr[index]); }

            public byte* ReadGet(int index)
            {
                return (Read(index) as EmbdPtr8).Get();
            }
        }
        /// <summary>
        /// Wraps one 16-bit line pointer, like EmbdPtr8.
        /// </summary>
        private class EmbdPtr16 : EmbdPtr
        {
            private ushort* ptr;

            public EmbdPtr16()
            {
                ptr = null;
            }

            public EmbdPtr16(ushort* ptr)
            {
                this.ptr = ptr; 
            }
            public ushort* Get() { return ptr; }

            public void Set(ushort* ptr) { this.ptr = ptr; }

            public override void WriteMinMaxInc(bool max) { *ptr++ = max ? ushort.MaxValue : (ushort)0; }
        }
        /// <summary>
        /// Wraps a table of 16-bit line pointers.
        /// </summary>
        private class EmbdPPtr16 : EmbdPtr
        {
            private ushort** ptr;
            public EmbdPPtr16()
            {
                ptr = null;
            }

            public EmbdPPtr16(ushort** ptr)
            {
                this.ptr = ptr;
            }
            public override EmbdPtr Read(int index) { return new EmbdPtr16(ptr[index]); }

            public ushort* ReadGet(int index)
            {
                return (Read(index) as EmbdPtr16).Get();
            }
        }
        /// <summary>
        /// Wraps one float line pointer, like EmbdPtr8.
        /// </summary>
        private class EmbdPtrFloat : EmbdPtr
        {
            private float* ptr;
            public EmbdPtrFloat()
            {
                ptr = null;
            }
            public  EmbdPtrFloat(float* ptr)
            {
                this.ptr = ptr;
            }
            public float* Get() { return ptr; }

            public void Set(float* ptr) { this.ptr = ptr; }

            public override void WriteMinMaxInc(bool max) { *ptr++ = max ? 1f : 0f; }
        }
        /// <summary>
        /// Wraps a table of float line pointers.
        /// </summary>
        private class EmbdPPtrFloat : EmbdPtr
        {
            private float** ptr;
            public EmbdPPtrFloat()
            {
                ptr = null;
            }
            public EmbdPPtrFloat(float** ptr)
            {
                this.ptr = ptr;
            }
            public override EmbdPtr Read(int index) { return new EmbdPtrFloat(ptr[index]); }

            public float* ReadGet(int index)
            {
                return (Read(index) as EmbdPtrFloat).Get();
            }
        }
        /// <summary>
        /// Wraps one packed-binary line as uint words. Unlike the other single-line wrappers it has
        /// no Set, so the pointer is fixed at construction.
        /// </summary>
        private class EmbdPtrPackedBin : EmbdPtr
        {
            private uint* ptr;

            public EmbdPtrPackedBin()
            {
                ptr = null;
            }

            public EmbdPtrPackedBin(uint* ptr)
            {
                this.ptr = ptr;
            }

            public uint* Get() { return ptr; }
        }
        /// <summary>
        /// Wraps a table of packed-binary lines and exposes no accessor of its own.
        /// </summary>
        private class EmbdPPtrPackedBin : EmbdPtr
        {
            private uint** ptr;
            public EmbdPPtrPackedBin()
            {
                ptr = null;
            }

            public EmbdPPtrPackedBin(uint** ptr)
            {
                this.ptr = ptr;
            }
        }

        #endregion Subclasses
    }
}
