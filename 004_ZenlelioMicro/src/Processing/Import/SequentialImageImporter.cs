/*
 * Imports images into an ImageDocument, either from a list of separate files or from the frames of
 * one multi-page file, chosen by Settings.IsMultiPageImage. Both paths decode each image, record
 * its metadata, pass 16-bit grey TIFF data through NormalizeTiffTo8BitImage, give it indices from
 * a MultiFrameDimensionCounter and append it as a sub-block. Each path reports progress and stops
 * when CancellationPending is set. The consistency check applies only to separate files; it flags
 * names that lack the prefix and files beyond the number of index combinations.
 */
namespace Zenlelio.Micro.Processing.Import
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    using Zenlelio.Micro.Diagnostics;
    using Zenlelio.Micro.Document;
    using CyriTix;
    using CyriTix.Codecs;
    using Zenlelio.Micro.Metadata;

    public class SequentialImageImporter : ImageImporter
    {
        public SequentialImageImporter(ImageImporterSettings settings) 
            : base(settings)
        {
        }

        protected override IList<ConsistencyCheckResult> CheckConsistencyCore(int progressSteps)
        {
            IList<ConsistencyCheckResult> result = new List<ConsistencyCheckResult>();

            if (!this.Settings.IsMultiPageImage)
            {
                // Each file advances progress by an equal share of one step: with 2 steps and 10
                // files that is 100 / 2 / 10 = 5. Math.Max keeps an empty list from dividing by
                // zero.
                double baseValue = 100.0 / progressSteps / Math.Max(this.Settings.Files.Count, 1);
                // With one step the check covers 0 to 100; with more steps it starts after the
                // first one, for example at 50 for 2 steps.
                double startValue = progressSteps == 1 ? 0 : 100.0 / progressSteps;

                int index = 0;
                // The product of every EndIndex, seeded with 1. EndIndex 3 and 4 give 12, so a
                // 13th file that has the prefix is flagged as out of index.
                int maxIndex = this.Settings.Dimensions.Aggregate(1, (current, automaticImageDimension) => current * automaticImageDimension.EndIndex);

                foreach (ImageFileInfo fileInfo in this.Settings.Files)
                {
                    // Every file starts as consistent and is only lowered by the checks below.
                    fileInfo.IsConsistent = true;
                    string name = fileInfo.File.Name.Replace(fileInfo.File.Extension, string.Empty);
                   
                    if (!string.IsNullOrEmpty(this.Settings.Prefix) && !name.StartsWith(this.Settings.Prefix))
                    {
                        ConsistencyCheckResult ccr = new ConsistencyCheckResult 
                            { 
                                File = fileInfo.File, 
                                Message = Micro.Localizer.Instance.GetString("ImageImport_FileNameWithoutPrefix", "Filename does not contain prefix.") 
                            };

                        result.Add(ccr);
                        fileInfo.IsConsistent = false;
                        fileInfo.ConsistencyInfo = ccr.Message;

                        startValue += baseValue;
                        OnProgressChanged((int)startValue);
                        // Skips the index count, so files without the prefix do not use up a slot
                        // among the maxIndex combinations.
                        continue;
                    }

                    // Unlike the prefix case, this does not skip: the file is still counted and
                    // progress still advances.
                    if (index >= maxIndex)
                    {
                        ConsistencyCheckResult ccr = new ConsistencyCheckResult
                            {
                                File = fileInfo.File,
                                Message = Micro.Localizer.Instance.GetString("ImageImport_FileOutOfIndex", "File is out of index.")
                            };

                        result.Add(ccr);
                        fileInfo.IsConsistent = false;
                        fileInfo.ConsistencyInfo = ccr.Message;
                    }

                    index++;
                    startValue += baseValue;
                    OnProgressChanged((int)startValue);
                }
            }

            return result;
        }

        protected override bool ImportCore(ImageDocument reference, int progressSteps)
        {
            if (this.Settings.IsMultiPageImage)
            {
                return this.ImportMultiPageFile(reference, progressSteps);
            }

            return this.ImportFiles(reference, progressSteps);
        }

        private bool ImportMultiPageFile(ImageDocument reference, int progressSteps)
        {
            var codec = new StandardFileCodec();

            // documents of Codec-Type StandardFileCodec can be imported
            FileTypeInfo info = FileTypeInfoPool.GetInfo(this.Settings.MultiPageFile.File.Name);
            // Only files whose registered codec type is StandardFileCodec are decoded; any other
            // type imports nothing, and the method still returns true.
            bool isConvertibleFile = info != null && info.CodecType == codec.GetType();

            if (isConvertibleFile)
            {
                using (Stream stream = new FileStream(this.Settings.MultiPageFile.File.FullName, FileMode.Open, FileAccess.Read))
                {
                    BitmapDecoder decoder = BitmapDecoder.Create(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
                    // Checked once for the whole stream and reused for every frame.
                    bool hasTiffSignature = ImageConverter.IsTiffImage(stream);
                    var counter = new MultiFrameDimensionCounter(new List<AutomaticImageDimension>(this.Settings.Dimensions));

                    double baseValue = 100.0 / progressSteps / Math.Max(decoder.Frames.Count, 1);
                    // Import covers the last step: with 2 steps, progress runs from 50 to 100.
                    double startValue = 100.0 - 100.0 / progressSteps;

                    foreach (BitmapFrame currentFrame in decoder.Frames)
                    {
                        BitmapSource frame = currentFrame;
                        // Metadata is taken from the frame as decoded, before any conversion to 8
                        // bits.
                        this.UpdateMetadata(frame, stream);

                        if (currentFrame.Format == PixelFormats.Gray16)
                        {
                            if (hasTiffSignature)
                            {
                                frame = ImageConverter.NormalizeTiffTo8BitImage(currentFrame);
                            }
                        }

                        var frameInfo = new SequentialMultiImageFrame(this.Settings.MultiPageFile.File) { Frame = frame };
                        foreach (AutomaticImageDimension dimension in this.Settings.Dimensions)
                        {
                            // Indices are read before Increment, so the first frame gets 0 in
                            // every dimension.
                            frameInfo.AddDimensionIndex(dimension.Dimension.GetValueOrDefault(), counter.GetDimensionIndex(dimension.Dimension.GetValueOrDefault()));
                        }

                        var block = new ImageSubBlock();
                        block.InitializeFromBitmapSource(frameInfo.Frame);
                        this.SetBlockBounds(block, frameInfo, new Size(frameInfo.Frame.PixelWidth, frameInfo.Frame.PixelHeight));

                        this.AppendSubBlock(block, reference);

                        counter.Increment();
                        startValue += baseValue;
                        this.OnProgressChanged((int)startValue);

                        // Checked after the frame is appended, so cancelling keeps the frames
                        // already added and returns false.
                        if (this.CancellationPending)
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        private bool ImportFiles(ImageDocument reference, int progressSteps)
        {
            var codec = new StandardFileCodec();
            var counter = new MultiFrameDimensionCounter(new List<AutomaticImageDimension>(this.Settings.Dimensions));

            double baseValue = 100.0 / progressSteps / Math.Max(this.Settings.Files.Count, 1);
            double startValue = 100.0 - 100.0 / progressSteps;

            int imagesprocessed = 0;
            foreach (ImageFileInfo file in this.Settings.Files)
            {
                FileTypeInfo info = FileTypeInfoPool.GetInfo(file.File.Name);
                // Files whose type is not registered with StandardFileCodec are still tried, but a
                // decoder failure for them only counts the file and skips it. For registered types
                // a failure propagates to the caller.
                bool isConvertibleFile = info != null && info.CodecType == codec.GetType();

                BitmapDecoder decoder = null;
                using (Stream stream = new FileStream(file.File.FullName, FileMode.Open, FileAccess.Read))
                {
                    if (!isConvertibleFile)
                    {
                        try
                        {
                            decoder = BitmapDecoder.Create(stream, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
                        }
                        catch
                        {
                            imagesprocessed++;
                            // The continue leaves the using block, so the stream is still closed.
                            // The counter is not incremented, so the next file takes the skipped
                            // file's indices.
                            continue;
                        }
                    }
                    else
                    {
                        decoder = BitmapDecoder.Create(stream, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
                    }

                    foreach (AutomaticImageDimension dimension in this.Settings.Dimensions)
                    {
                        file.AddDimensionIndex(dimension.Dimension.GetValueOrDefault(), counter.GetDimensionIndex(dimension.Dimension.GetValueOrDefault()));
                    }

                    // Only the first frame of each file is imported.
                    BitmapSource source = decoder.Frames[0];
                    this.UpdateMetadata(source, stream);

                    // Unlike the multi-page path, the TIFF check runs for each file on that file's
                    // own stream.
                    if (source.Format == PixelFormats.Gray16 && ImageConverter.IsTiffImage(stream))
                    {
                        source = ImageConverter.NormalizeTiffTo8BitImage(source);
                    }

                    var imageBlock = new ImageSubBlock();
                    imageBlock.InitializeFromBitmapSource(source);
                    this.SetBlockBounds(imageBlock, file, new Size(source.PixelWidth, source.PixelHeight));
                    this.AppendSubBlock(imageBlock, reference);

                    counter.Increment();
                    startValue += baseValue;
                    this.OnProgressChanged((int)startValue);

                    // Stops after the current file is appended; files already added stay in the
                    // document.
                    if (this.CancellationPending)
                    {
                        return false;
                    }
                }
            }

            // add a log entry if any image could not be read
            if (imagesprocessed > 0)
            {
                // Logged once as a trace entry carrying the count, rather than once per file.
                this.AddLocalEventLogEntry(UserInformationType.Trace, 
                    Micro.Localizer.Instance.GetStringFormat("ImageImport_NoAppropriateDecoderFound",
                        imagesprocessed + " Files could not be read, because no appropriate decoder was found.",
                        imagesprocessed));
            }

            return true;
        }
    }
}
