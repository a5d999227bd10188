/*
 * Turns the full-resolution pixel blocks of one CZI document into TIFF files and writes its
 * attachments beside them. Convert opens the document and filters the blocks, and PlanFiles groups
 * them into OutputFile records, one per channel (and per scene when split), each holding its pages
 * ordered by T then Z. WriteFile then handles the records in parallel, writing one TIFF directory
 * per page and pyramid level, with WritePlane averaging source pixels and stretching them by the
 * per-file range from GetRange. Attachments follow once every TIFF file is written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BitMiracle.LibTiff.Classic;
using CyriTix;
using Zenlelio.Micro;

namespace CZItoTIFFConverter
{
    /// <summary>
    /// Converts one CZI file to TIFF files as its job says: one file per channel (and per scene
    /// with SplitScenes), one page per Z and T plane, reduced by the zoom divisor, with the pyramid
    /// levels after each page, and the attachments as files of their own.
    /// </summary>
    public class Converter
    {
        /// <summary>
        /// Rows of a TIFF strip; a multiple of 16, as JPEG compression needs.
        /// </summary>
        private const int StripRows = 64;

        /// <summary>
        /// Pyramid levels are added until a level fits within this size.
        /// </summary>
        private const int PyramidTileSize = 256;

        /// <summary>
        /// Only read, never changed by this class, so the parallel writers share it.
        /// </summary>
        private readonly CZItoTIFFOptions options;

        public Converter(CZItoTIFFOptions options)
        {
            this.options = options;
        }

        /// <summary>
        /// Converts the input file of the job into its output folder.
        /// </summary>
        /// <param name="reportProgress">Writes the name of each file written to the console.</param>
        public void Convert(bool reportProgress)
        {
            var document = new ImageDocument();
            try
            {
                // Documents open URIs, so a relative path is made absolute first.
                document.Open(Path.GetFullPath(this.options.InputFile), true);
                // The base name is the input file name without extension, e.g. scans/slide.czi
                // gives slide, and starts every output name.
                string baseName = Path.GetFileNameWithoutExtension(this.options.InputFile);

                // Only the full resolution sub blocks are converted; the pyramid sub blocks of the
                // file are left out, the pyramid is computed again from the full resolution.
                var blocks = document.SubBlocks
                    .Where(block => block.PixelBounds.SizeX == block.Bounds.SizeX && block.PixelBounds.SizeY == block.Bounds.SizeY)
                    .ToList();

                // An input with no full-resolution blocks gives no files when scenes are split;
                // otherwise Min in PlanFiles throws InvalidOperationException on the empty list.
                var files = this.PlanFiles(document, blocks, baseName);
                // Each file holds blocks of a single channel and scene, so no two writers read the
                // same block.
                var parallelOptions = new ParallelOptions { MaxDegreeOfParallelism = Math.Max(1, this.options.Writers) };
                // An exception in any writer stops new iterations and reaches the caller wrapped
                // in an AggregateException; files already finished stay on disk.
                Parallel.ForEach(files, parallelOptions, file =>
                {
                    this.WriteFile(file);
                    if (reportProgress)
                    {
                        // Writers finish in any order, so these lines come in no fixed order.
                        Console.WriteLine("Written " + file.FileName);
                    }
                });

                // Runs on the calling thread after every TIFF file, so a failed TIFF file means no
                // attachments are written.
                if (this.options.Attachments)
                {
                    this.WriteAttachments(document, baseName, reportProgress);
                }
            }
            finally
            {
                // Runs also when opening, planning or writing throws, so the document is closed in
                // each case.
                document.Close();
            }
        }

        #region Planning

        /// <summary>
        /// One TIFF file: the blocks of one channel (and scene), within one XY region.
        /// </summary>
        private sealed class OutputFile
        {
            public string FileName;
            /// <summary>
            /// Taken from the first block; the writer reads every block of the channel with this
            /// one format.
            /// </summary>
            public PixelType PixelType;
            /// <summary>
            /// X, Y, Width and Height span the whole scene over all channels, so every channel file
            /// of a scene has the same page size and the pages line up.
            /// </summary>
            public int X;
            public int Y;
            public int Width;
            public int Height;
            /// <summary>
            /// Planes holds the blocks of each page in page order; Blocks holds all of them, for
            /// the range scan over the whole file.
            /// </summary>
            public List<List<ImageSubBlock>> Planes;
            public List<ImageSubBlock> Blocks;
        }

        private List<OutputFile> PlanFiles(ImageDocument document, List<ImageSubBlock> blocks, string baseName)
        {
            var files = new List<OutputFile>();
            // Without SplitScenes the single scene -1 stands for all blocks and adds no scene part
            // to the name.
            var scenes = this.options.SplitScenes
                ? blocks.Select(block => Index(block, ImageDimension.S)).Distinct().OrderBy(s => s).ToList()
                : new List<int> { -1 };
            // Channels are collected over all scenes; a scene without blocks of a channel gets no
            // file for it, through the Count check below.
            var channels = blocks.Select(block => Index(block, ImageDimension.C)).Distinct().OrderBy(c => c).ToList();

            foreach (int scene in scenes)
            {
                var sceneBlocks = scene < 0 ? blocks : blocks.Where(block => Index(block, ImageDimension.S) == scene).ToList();
                // E.g. tiles starting at x 0 and 1024, each 1024 wide, give x0 0, x1 2048 and so
                // Width 2048.
                int x0 = sceneBlocks.Min(block => block.Bounds.StartX);
                int y0 = sceneBlocks.Min(block => block.Bounds.StartY);
                int x1 = sceneBlocks.Max(block => block.Bounds.StartX + block.Bounds.SizeX);
                int y1 = sceneBlocks.Max(block => block.Bounds.StartY + block.Bounds.SizeY);

                foreach (int channel in channels)
                {
                    var channelBlocks = sceneBlocks.Where(block => Index(block, ImageDimension.C) == channel).ToList();
                    if (channelBlocks.Count == 0)
                    {
                        continue;
                    }

                    // Blocks of the same T and Z, such as the tiles of one plane, form one page;
                    // pages go T first, then Z, e.g. T0Z0, T0Z1, T1Z0, T1Z1.
                    var planes = channelBlocks
                        .GroupBy(block => new { T = Index(block, ImageDimension.T), Z = Index(block, ImageDimension.Z) })
                        .OrderBy(group => group.Key.T).ThenBy(group => group.Key.Z)
                        .Select(group => group.ToList())
                        .ToList();

                    string name = baseName;
                    if (scene >= 0)
                    {
                        name += "_" + this.SceneName(document, scene);
                    }

                    // The channel part is left out only for a single channel without ChannelNames;
                    // e.g. slide with two channels and split scenes gives slide_s0_c0.tif and
                    // slide_s0_c1.tif.
                    if (channels.Count > 1 || this.options.ChannelNames)
                    {
                        name += "_" + this.ChannelName(document, channel);
                    }

                    files.Add(new OutputFile
                    {
                        FileName = Path.Combine(this.options.OutputFolder, name + ".tif"),
                        PixelType = channelBlocks[0].PixelType,
                        X = x0,
                        Y = y0,
                        Width = x1 - x0,
                        Height = y1 - y0,
                        Planes = planes,
                        Blocks = channelBlocks
                    });
                }
            }

            return files;
        }

        private static int Index(ImageSubBlock block, ImageDimension dimension)
        {
            // A block without the dimension counts as index 0, so it joins scene 0, channel 0, or
            // T 0 and Z 0.
            return block.Bounds.GetValid(dimension) ? block.Bounds.GetStart(dimension) : 0;
        }

        private string SceneName(ImageDocument document, int scene)
        {
            if (this.options.SceneNames)
            {
                var scenes = document.Metadata.Information.Image.Dimensions.S.Scenes;
                // The metadata entry is matched by its Index value, not by position; a missing
                // entry or an empty name falls back to s plus the index.
                var metadata = scenes.FirstOrDefault(s => s.Index == scene);
                if (metadata != null && !string.IsNullOrEmpty(metadata.Name))
                {
                    return CleanFileName(metadata.Name);
                }
            }

            return "s" + scene;
        }

        private string ChannelName(ImageDocument document, int channel)
        {
            if (this.options.ChannelNames)
            {
                var channels = document.Metadata.Information.Image.Dimensions.Channels;
                // Here the channel index is a position in the metadata list; an index past its end
                // or an empty name falls back to c plus the index.
                if (channel < channels.Count && !string.IsNullOrEmpty(channels[channel].Name))
                {
                    return CleanFileName(channels[channel].Name);
                }
            }

            return "c" + channel;
        }

        private static string CleanFileName(string name)
        {
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                // Each character the file system rejects becomes an underscore, e.g. DAPI/405
                // gives DAPI_405.
                name = name.Replace(c, '_');
            }

            return name;
        }

        #endregion

        #region Pixels

        /// <summary>
        /// How the pixels of a source pixel type are read (components in R, G, B order) and
        /// written.
        /// </summary>
        private sealed class PixelFormat
        {
            /// <summary>
            /// Components counts the samples written, which can be fewer than the source holds:
            /// Bgra32 has four bytes per pixel but three components, so alpha is skipped.
            /// </summary>
            public int Components;
            public int SourceBytesPerPixel;
            public int SourceBytesPerComponent;
            public bool IsFloat;
            public bool IsColor;
            /// <summary>
            /// Maps each output component (R, G, B) to its position within the source pixel; for
            /// the Bgr types R is the third value.
            /// </summary>
            public int[] SourceOrder;

            public double Read(byte[] data, int offset, int component)
            {
                // E.g. Bgr48 at offset 60, component 0 (R): 60 + 2 * 2 = 64, the position of the
                // red ushort.
                int position = offset + this.SourceOrder[component] * this.SourceBytesPerComponent;
                if (this.IsFloat)
                {
                    return BitConverter.ToSingle(data, position);
                }

                // Any non-float width other than 2 is read as a single byte.
                return this.SourceBytesPerComponent == 2 ? BitConverter.ToUInt16(data, position) : data[position];
            }
        }

        private static PixelFormat GetFormat(PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Gray8:
                    return new PixelFormat { Components = 1, SourceBytesPerPixel = 1, SourceBytesPerComponent = 1, SourceOrder = new[] { 0 } };
                case PixelType.Gray16:
                    return new PixelFormat { Components = 1, SourceBytesPerPixel = 2, SourceBytesPerComponent = 2, SourceOrder = new[] { 0 } };
                case PixelType.Gray32Float:
                    return new PixelFormat { Components = 1, SourceBytesPerPixel = 4, SourceBytesPerComponent = 4, IsFloat = true, SourceOrder = new[] { 0 } };
                case PixelType.Bgr24:
                    return new PixelFormat { Components = 3, SourceBytesPerPixel = 3, SourceBytesPerComponent = 1, IsColor = true, SourceOrder = new[] { 2, 1, 0 } };
                case PixelType.Bgra32:
                    return new PixelFormat { Components = 3, SourceBytesPerPixel = 4, SourceBytesPerComponent = 1, IsColor = true, SourceOrder = new[] { 2, 1, 0 } };
                case PixelType.Bgr48:
                    return new PixelFormat { Components = 3, SourceBytesPerPixel = 6, SourceBytesPerComponent = 2, IsColor = true, SourceOrder = new[] { 2, 1, 0 } };
                case PixelType.Bgr96Float:
                    return new PixelFormat { Components = 3, SourceBytesPerPixel = 12, SourceBytesPerComponent = 4, IsFloat = true, IsColor = true, SourceOrder = new[] { 2, 1, 0 } };
                default:
                    // Thrown on a writer thread, this ends the whole conversion like any other
                    // failure in WriteFile.
                    throw new NotSupportedException(string.Format("Pixels of type {0} can't be written to TIFF.", pixelType));
            }
        }

        /// <summary>
        /// The stored pixels of a sub block, rows of PixelBounds.SizeX pixels.
        /// </summary>
        private static byte[] ReadPixels(ImageSubBlock block)
        {
            using (var stream = new MemoryStream())
            {
                // Callers call SafeDisposeImageData on the block once the bytes are copied out.
                block.WritePixelsToStream(stream);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// The smallest and largest value of each component in the blocks: the range that the
        /// display mapping stretches to 0 … 255.
        /// </summary>
        private static void GetRange(OutputFile file, PixelFormat format, out double[] low, out double[] high)
        {
            // Starting at MaxValue and MinValue lets the first value set both ends; with no
            // pixels, low stays above high and the mapping in WritePlane writes 0.
            low = Enumerable.Repeat(double.MaxValue, format.Components).ToArray();
            high = Enumerable.Repeat(double.MinValue, format.Components).ToArray();
            // The range covers every page of the file, so all Z and T pages share one mapping and
            // keep their relative brightness.
            foreach (ImageSubBlock block in file.Blocks)
            {
                byte[] data = ReadPixels(block);
                block.SafeDisposeImageData();
                // The loop stops before a partial trailing pixel, so a short buffer is never read
                // past its end.
                for (int offset = 0; offset + format.SourceBytesPerPixel <= data.Length; offset += format.SourceBytesPerPixel)
                {
                    for (int component = 0; component < format.Components; component++)
                    {
                        double value = format.Read(data, offset, component);
                        low[component] = Math.Min(low[component], value);
                        high[component] = Math.Max(high[component], value);
                    }
                }
            }
        }

        #endregion

        #region Writing

        private void WriteFile(OutputFile file)
        {
            PixelFormat format = GetFormat(file.PixelType);

            // Gray (fluorescence) channels are written with the display mapping to 8 bit unless
            // their original data is asked for; color (brightfield) images keep their data unless
            // the display mapping is asked for.
            bool mapTo8Bit = format.IsColor ? this.options.ApplyDisplaySettingBF : !this.options.OriginalFL;
            // Left null when no mapping is done; WritePlane reads them only when mapTo8Bit is set.
            double[] low = null;
            double[] high = null;
            if (mapTo8Bit)
            {
                GetRange(file, format, out low, out high);
            }

            // E.g. Gray16 with OriginalFL gives 16 bits, unmapped Gray32Float 32 bits and Bgr24 8
            // bits; mapped data is always 8.
            int bitsPerSample = mapTo8Bit ? 8 : format.SourceBytesPerComponent * 8;
            Compression compression = Compression.NONE;
            // JPEG is chosen only for 8-bit samples, so 16- and 32-bit data without LZW is stored
            // uncompressed.
            if (this.options.UseLZW)
            {
                compression = Compression.LZW;
            }
            else if (!this.options.NoJPEG && bitsPerSample == 8)
            {
                compression = Compression.JPEG;
            }

            int divisor = (int)this.options.Zoom;
            // Mode w8 makes LibTiff write BigTIFF; Open returns null when the file can't be
            // created, which the check below turns into an IOException.
            using (Tiff tiff = Tiff.Open(file.FileName, this.options.BigTIFF ? "w8" : "w"))
            {
                if (tiff == null)
                {
                    throw new IOException("Can't create " + file.FileName);
                }

                foreach (var plane in file.Planes)
                {
                    int level = 0;
                    int width = 0;
                    int height = 0;
                    do
                    {
                        // Each level doubles the divisor, and sizes round up so partly covered
                        // edge pixels still get an output pixel. E.g. width 10000 at divisor 2
                        // gives 5000, 2500, 1250, 625, 313, 157; with Pyramid set, 157 is the
                        // first size within 256, so it is the last level written.
                        int levelDivisor = divisor << level;
                        width = Math.Max(1, (file.Width + levelDivisor - 1) / levelDivisor);
                        height = Math.Max(1, (file.Height + levelDivisor - 1) / levelDivisor);

                        // All tags are set again for each directory, since WriteDirectory starts a
                        // new, empty one.
                        tiff.SetField(TiffTag.IMAGEWIDTH, width);
                        tiff.SetField(TiffTag.IMAGELENGTH, height);
                        tiff.SetField(TiffTag.SAMPLESPERPIXEL, format.Components);
                        tiff.SetField(TiffTag.BITSPERSAMPLE, bitsPerSample);
                        // Float data keeps IEEEFP only when unmapped; mapped floats are written as
                        // unsigned 8-bit.
                        tiff.SetField(TiffTag.SAMPLEFORMAT, format.IsFloat && !mapTo8Bit ? SampleFormat.IEEEFP : SampleFormat.UINT);
                        tiff.SetField(TiffTag.PHOTOMETRIC, format.IsColor ? Photometric.RGB : Photometric.MINISBLACK);
                        tiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
                        tiff.SetField(TiffTag.ROWSPERSTRIP, StripRows);
                        tiff.SetField(TiffTag.COMPRESSION, compression);
                        if (compression == Compression.JPEG)
                        {
                            // The quality tag is accepted only once JPEG compression is set, so it
                            // must follow the COMPRESSION tag.
                            tiff.SetField(TiffTag.JPEGQUALITY, this.options.Quality);
                        }

                        if (level > 0)
                        {
                            // Full-resolution pages leave SUBFILETYPE unset; each page's reduced
                            // levels follow it directly, before the next page.
                            tiff.SetField(TiffTag.SUBFILETYPE, FileType.REDUCEDIMAGE);
                        }

                        tiff.SetField(TiffTag.SOFTWARE, "CZItoTIFFConverter");
                        // Each level is computed afresh from the full-resolution blocks, which are
                        // read again for every level.
                        this.WritePlane(tiff, file, plane, format, levelDivisor, width, height, mapTo8Bit, low, high);
                        tiff.WriteDirectory();
                        level++;
                    }
                    while (this.options.Pyramid && Math.Max(width, height) > PyramidTileSize);
                }
            }
        }

        /// <summary>
        /// Writes one plane strip by strip. Each output pixel is the mean of the divisor x divisor
        /// source pixels it covers.
        /// </summary>
        private void WritePlane(Tiff tiff, OutputFile file, List<ImageSubBlock> plane, PixelFormat format, int divisor, int width, int height, bool mapTo8Bit, double[] low, double[] high)
        {
            int components = format.Components;
            int bytesPerSample = mapTo8Bit ? 1 : format.SourceBytesPerComponent;
            // One output row, reused for each scanline; every byte is overwritten before the row
            // is written.
            var row = new byte[width * components * bytesPerSample];
            // Blocks already read and still needed by a later strip, so a tall block is read once
            // per level, not once per strip.
            var loaded = new Dictionary<ImageSubBlock, byte[]>();

            for (int stripTop = 0; stripTop < height; stripTop += StripRows)
            {
                int rows = Math.Min(StripRows, height - stripTop);
                // For each output pixel of the strip, sum holds the component totals and count the
                // number of source pixels added.
                var sum = new double[rows * width * components];
                var count = new int[rows * width];
                // E.g. file.Y 1000, divisor 4, stripTop 64 and 64 rows give source rows 1256 up to
                // 1512.
                int sourceTop = file.Y + stripTop * divisor;
                int sourceBottom = file.Y + (stripTop + rows) * divisor;

                foreach (ImageSubBlock block in plane)
                {
                    SubsetBounds bounds = block.Bounds;
                    int top = Math.Max(bounds.StartY, sourceTop);
                    int bottom = Math.Min(bounds.StartY + bounds.SizeY, sourceBottom);
                    // Skips blocks wholly above or below the strip, including those released in an
                    // earlier strip.
                    if (top >= bottom)
                    {
                        continue;
                    }

                    byte[] data;
                    if (!loaded.TryGetValue(block, out data))
                    {
                        data = ReadPixels(block);
                        loaded[block] = data;
                    }

                    // Uses the stored width, which equals Bounds.SizeX for the full-resolution
                    // blocks that Convert keeps.
                    int stride = block.PixelBounds.SizeX * format.SourceBytesPerPixel;
                    for (int y = top; y < bottom; y++)
                    {
                        // E.g. file.Y 1000, divisor 4, stripTop 64, y 1259: 259 / 4 = 64, minus 64
                        // gives row 0 of the strip.
                        int outRow = (y - file.Y) / divisor - stripTop;
                        int sourceOffset = (y - bounds.StartY) * stride;
                        // The whole block width is taken, since a strip spans the full width of
                        // the file region.
                        for (int x = bounds.StartX; x < bounds.StartX + bounds.SizeX; x++)
                        {
                            int outColumn = (x - file.X) / divisor;
                            int pixel = outRow * width + outColumn;
                            int offset = sourceOffset + (x - bounds.StartX) * format.SourceBytesPerPixel;
                            for (int component = 0; component < components; component++)
                            {
                                sum[pixel * components + component] += format.Read(data, offset, component);
                            }

                            // Where blocks overlap, both add to the same pixel, so the result is
                            // their mean.
                            count[pixel]++;
                        }
                    }

                    // A block below this strip is needed again; one that ends within it is not.
                    if (bounds.StartY + bounds.SizeY <= sourceBottom)
                    {
                        loaded.Remove(block);
                        block.SafeDisposeImageData();
                    }
                }

                for (int r = 0; r < rows; r++)
                {
                    for (int column = 0; column < width; column++)
                    {
                        int pixel = r * width + column;
                        for (int component = 0; component < components; component++)
                        {
                            // Pixels that no block covers, such as gaps between tiles, get 0.
                            // Math.Round rounds halves to even, e.g. a mean of 2.5 gives 2 and 3.5
                            // gives 4.
                            double value = count[pixel] == 0 ? 0 : sum[pixel * components + component] / count[pixel];
                            int index = (column * components + component) * bytesPerSample;
                            if (mapTo8Bit)
                            {
                                double range = high[component] - low[component];
                                // E.g. low 100, high 4195, value 1100: 1000 * 255 / 4095 = 62.3,
                                // written as 62; a flat range with high equal to low gives 0.
                                double mapped = range > 0 ? (value - low[component]) * 255.0 / range : 0;
                                row[index] = (byte)Math.Max(0, Math.Min(255, Math.Round(mapped)));
                            }
                            else if (format.IsFloat)
                            {
                                // BitConverter yields the bytes in the machine's byte order.
                                Buffer.BlockCopy(BitConverter.GetBytes((float)value), 0, row, index, 4);
                            }
                            else if (bytesPerSample == 2)
                            {
                                Buffer.BlockCopy(BitConverter.GetBytes((ushort)Math.Round(value)), 0, row, index, 2);
                            }
                            else
                            {
                                row[index] = (byte)Math.Round(value);
                            }
                        }
                    }

                    // Rows go in increasing order, which LibTiff needs for compressed data; a
                    // false result means the row was not written.
                    if (!tiff.WriteScanline(row, stripTop + r))
                    {
                        throw new IOException("Can't write " + file.FileName);
                    }
                }
            }

            // Releases the blocks still held after the last strip.
            foreach (ImageSubBlock block in loaded.Keys)
            {
                block.SafeDisposeImageData();
            }
        }

        /// <summary>
        /// Writes each attachment as a file named after the input file and the attachment, with
        /// the extension of its data format.
        /// </summary>
        private void WriteAttachments(ImageDocument document, string baseName, bool reportProgress)
        {
            int index = 0;
            foreach (BinaryData attachment in document.Attachments)
            {
                // index counts every attachment, named or not, so an unnamed third one is
                // attachment2.
                string name = string.IsNullOrEmpty(attachment.Name) ? "attachment" + index : CleanFileName(attachment.Name);
                string format = string.IsNullOrEmpty(attachment.DataFormat) ? "bin" : attachment.DataFormat.ToLowerInvariant();
                // E.g. base slide, name Label and format JPG give slide_Label.jpg in the output
                // folder.
                string fileName = Path.Combine(this.options.OutputFolder, baseName + "_" + name + "." + CleanFileName(format));
                // FileMode.Create replaces an existing file, so two attachments with the same name
                // and format leave only the later one.
                using (var stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                {
                    attachment.WriteToStream(stream);
                }

                if (reportProgress)
                {
                    Console.WriteLine("Written " + fileName);
                }

                index++;
            }
        }

        #endregion
    }
}
