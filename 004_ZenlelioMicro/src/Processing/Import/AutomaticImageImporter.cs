/*
 * Imports image files into an ImageDocument in two passes driven by the base ImageImporter.
 * CheckConsistencyCore matches each file name against regular expressions built from Settings and
 * range-checks its dimension indexes. ImportCore then decodes every file left consistent and
 * appends it as a sub-block. The check pass must run first, because ImportCore imports only files
 * whose IsConsistent is true and skips files it was never set on. Both passes report progress in
 * equal per-file shares and honour CancellationPending. GetFileRegexes returns one uppercase
 * pattern, or one per channel built by BuildChannelRegex, and names are uppercased before
 * matching.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using CyriTix;
using CyriTix.Codecs;
using Zenlelio.Micro.Processing.Ipp;

namespace Zenlelio.Micro.Processing.Import
{
    public class AutomaticImageImporter : ImageImporter
    {
        #region ##### Constructor

        public AutomaticImageImporter(ImageImporterSettings settings)
            : base(settings)
        { }

        #endregion

        #region ##### Inherited methods

        /// <summary>
        /// Checks if the image files are consistent to the settings
        /// </summary>
        protected override IList<ConsistencyCheckResult> CheckConsistencyCore(int progressSteps)
        {
            // Collects only files whose name matches none of the patterns. Files later rejected by
            // the range check are flagged on their ImageFileInfo through IsConsistent and
            // ConsistencyInfo, but they are not added to this list.
            IList<ConsistencyCheckResult> checkedFiles = new List<ConsistencyCheckResult>();

            // Each file advances progress by an equal share of one step: with progressSteps 2 and
            // 4 files the share is 100 / 2 / 4 = 12.5. Math.Max keeps an empty file list from
            // dividing by zero.
            double smallProgressStepSize = 100.0 / progressSteps / Math.Max(this.Settings.Files.Count, 1);
            // A single-step run starts at 0; otherwise the first step's share counts as already
            // done, so with progressSteps 2 this pass runs from 50 to 100.
            double progress = progressSteps == 1 ? 0 : (100.0 / progressSteps);

            // Built once before the loop because the patterns depend only on Settings, not on the
            // file.
            var regexPatterns = this.GetFileRegexes();

            foreach (var imageFileInfo in this.Settings.Files)
            {
                if (this.CancellationPending)
                {
                    // Returns the results gathered so far; the remaining files keep whatever
                    // IsConsistent they had before.
                    return checkedFiles;
                }

                // Removes every occurrence of the extension text, so "scan.tif" becomes "scan".
                // The extension has to go because the patterns end with the suffix followed by $.
                var psaFilenameWithoutExtension = imageFileInfo.File.Name.Replace(imageFileInfo.File.Extension, string.Empty);

                // Reset first so a file judged in an earlier run is judged again; matching any one
                // pattern makes it consistent.
                imageFileInfo.IsConsistent = false;

                foreach (var regexPattern in regexPatterns)
                {
                    // Upper-casing the name makes the match case-insensitive against the uppercase
                    // patterns, e.g. "img_z003" is tested as "IMG_Z003".
                    if (Regex.IsMatch(psaFilenameWithoutExtension.ToUpper(), regexPattern))
                    {
                        imageFileInfo.IsConsistent = true;
                    }
                }

                if (imageFileInfo.IsConsistent != true)
                {
                    var consistencyCheckResult = new ConsistencyCheckResult();
                    consistencyCheckResult.Message = Zenlelio.Micro.Localizer.Instance.GetString("ImageImport_WrongPattern", "Filename does not match file pattern");
                    consistencyCheckResult.File = imageFileInfo.File;
                    // The same message is kept on the file info so it can be shown per file.
                    imageFileInfo.ConsistencyInfo = consistencyCheckResult.Message;
                    checkedFiles.Add(consistencyCheckResult);
                }
                else
                {
                    // All files are checked properly.
                    // Detect if a file is out of the configured z / t bounds,
                    // otherwise, we would run into exceptions of array bounds
                    AutomaticImageImporterUtilities.CheckDimensions(Settings, imageFileInfo);
                }

                progress += smallProgressStepSize;

                // The cast truncates fractional progress, e.g. 62.5 is reported as 62.
                this.OnProgressChanged((int)progress);
            }

            return checkedFiles;
        }

        /// <summary>
        /// Import the images in Settings.Files to the document.
        /// </summary>
        /// <param name="reference">The document the imported images are appended to.</param>
        protected override bool ImportCore(ImageDocument reference, int progressSteps)
        {
            if (reference == null)
            {
                // Nothing is imported without a target document.
                return false;
            }

            double smallProgressStepSize = 100.0 / progressSteps / Math.Max(Settings.Files.Count, 1);
            // Starts at the beginning of the last step: with progressSteps 2 import runs from 50
            // to 100, with 1 from 0 to 100.
            double progress = 100 - (100.0 / progressSteps);
            // Counts files skipped for lack of a matching codec; it is reported once as a warning
            // after the loop.
            int counter = 0;
            // Runs the range check again and stores each consistent file's dimension positions and
            // channel, so every file carries them before any block is built here.
            AutomaticImageImporterUtilities.DetermineEndIndexes(Settings);

            foreach (var file in Settings.Files)
            {
                // Equivalent to IsConsistent != true. Files that failed the check or were never
                // checked are skipped but still advance the progress.
                if ((file.IsConsistent.HasValue && !file.IsConsistent.Value) || (!file.IsConsistent.HasValue))
                {
                    progress += smallProgressStepSize;
                    OnProgressChanged((int)progress);
                    continue;
                }

                // Only files whose registered codec type is exactly StandardFileCodec are decoded
                // here; the instance serves only to get that type.
                var codec = new StandardFileCodec();
                var info = FileTypeInfoPool.GetInfo(file.File.Name);
                if (info == null || info.CodecType != codec.GetType())
                {
                    // These skips do not advance the progress.
                    counter++;
                    continue;
                }

                // The stream stays open for the whole block because UpdateMetadata and the TIFF
                // test receive it after decoding.
                using (var decoderStream = new FileStream(file.File.FullName, FileMode.Open, FileAccess.Read))
                {
                    //load the image
                    BitmapDecoder bmp = System.Windows.Media.Imaging.BitmapDecoder.Create(decoderStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None);
                    // A file with no frames aborts the whole import, and blocks already appended
                    // stay in the document.
                    if (bmp.Frames.Count == 0)
                    {
                        return false;
                    }

                    // Only the first frame is imported; further frames of multi-page files are
                    // ignored.
                    BitmapSource image = bmp.Frames[0];              
                    UpdateMetadata(image, decoderStream);

                    // We have to convert tiff images to gray8 bitmaps, because 16 bit images will lead to strange colors when displayed with wpf
                    if (image.Format == PixelFormats.Gray16 && ImageConverter.IsTiffImage(decoderStream))
                    {
                        // Replaces the 16-bit frame with a Gray8 copy, so the grayscale step below
                        // leaves it unchanged.
                        image = ImageConverter.NormalizeTiffTo8BitImage(image);
                    }

                    // The bounds are still not set
                    if (reference.Bounds.SizeX == 0 && reference.Bounds.SizeY == 0)
                    {
                        // The first imported image fixes the document size; later images of other
                        // sizes do not change it.
                        reference.Bounds.SizeX = image.PixelWidth;
                        reference.Bounds.SizeY = image.PixelHeight;

                        // If the image is a mosaic image, we have to extend the image size by the number of tiles
                        if (Settings.IsMosaicImage)
                        {
                            // For a mosaic, 512 x 512 tiles in a 4 x 3 grid give 2048 x 1536
                            // before overlap.
                            reference.Bounds.SizeX *= Settings.TilesSettings.TilesX;
                            reference.Bounds.SizeY *= Settings.TilesSettings.TilesY;

                            //overlapping should be regarded
                            if (Settings.TilesSettings.TileOverlap > 0)
                            {
                                // TileOverlap is applied as a percentage of the whole mosaic
                                // extent, e.g. 10 removes about a tenth of the 2048 width.
                                reference.Bounds.SizeX -= (reference.Bounds.SizeX / 100) * Settings.TilesSettings.TileOverlap;
                                reference.Bounds.SizeY -= (reference.Bounds.SizeY / 100) * Settings.TilesSettings.TileOverlap;
                            }
                        }
                    }

                    //load the buffer
                    var block = new ImageSubBlock();
                    // Colour images are converted only when channels are configured. Gray8 and
                    // Gray16 pass unchanged, and without channels the decoded format is kept.
                    if (Settings.Channels != null && Settings.Channels.Count > 0 && image.Format != PixelFormats.Gray16 && image.Format != PixelFormats.Gray8)
                    {
                        image = ImageConverter.ConvertToGrayScale(image);
                    }
                    
                    // Fills the block from the possibly converted image, whose pixel size is also
                    // what SetBlockBounds receives.
                    block.InitializeFromBitmapSource(image);

                    // compute the block bounds and identifiers
                    SetBlockBounds(block, file, new System.Windows.Size(image.PixelWidth, image.PixelHeight));

                    // append the sub block to the data collection
                    AppendSubBlock(block, reference);

                    progress += smallProgressStepSize;
                    this.OnProgressChanged((int)progress);

                    if (this.CancellationPending)
                    {
                        // Cancellation is checked only after a file is fully appended. It returns
                        // false while earlier blocks remain in the document.
                        return false;
                    }
                }                
            }

            if (counter > 0)
            {
                // counter is passed as the format argument; the English fallback text already has
                // it concatenated in.
                AddLocalEventLogEntry(UserInformationType.Warning, Zenlelio.Micro.Localizer.Instance.GetStringFormat("ImageImport_NoAppropriateDecoderFound", counter + " Files could not be read, because no appropriate decoder was found.", counter));
            }
           
	        // True even when files were skipped as inconsistent or undecodable.
	        return true;
        }

        #endregion ##### Inherited methods

        #region ##### Private methods

        /// <summary>
        /// Escapes only '(', ')' and '+' in prefix, suffix and channel names; other characters such
        /// as '.' keep their regex meaning. Null or empty input comes back as is, and "^"
        /// concatenated with null is just "^".
        /// </summary>
        private static string EscapeSpecialChars(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return s;
            }

            s = s.Replace("(", "\\(");
            s = s.Replace(")", "\\)");
            s = s.Replace("+", "\\+");
            return s;
        }

        /// <summary>
        /// Each dimension adds its uppercase char and one or more digits. Every dimension but the
        /// last is followed by a separator class excluding all dimension chars and every channel
        /// name's characters; inside a character class \b is the backspace character. The channel
        /// name stands where Channel sits in Settings.Dimensions, or before the suffix when Channel
        /// is absent.
        /// </summary>
        private string BuildChannelRegex(ImportChannelSettings channel)
        {
            var upperPrefix = string.IsNullOrEmpty(this.Settings.Prefix) ? null : this.Settings.Prefix.ToUpper();
            var fileRegex = new StringBuilder("^" + EscapeSpecialChars(upperPrefix));           
            // Decides where the channel name goes: in place of the Channel dimension if one is
            // listed, otherwise after all indexed dimensions.
            if (this.Settings.Dimensions.Any(automaticImageDimension => automaticImageDimension.Dimension == ImageDimension.C && automaticImageDimension.Dimension != null))
            {
                foreach (var imageDimension in this.Settings.Dimensions)
                {
                    if (imageDimension.Dimension == ImageDimension.C && imageDimension.Dimension != null)
                    {
                        fileRegex.Append(EscapeSpecialChars(channel.ChannelSetting.Name.ToUpper()));
                        // IndexOf gives this dimension's position in the list. Only the last one
                        // gets no separator, so the channel name or suffix must follow it
                        // directly.
                        if (this.Settings.Dimensions.IndexOf(imageDimension) != (this.Settings.Dimensions.Count - 1))
                        {
                            fileRegex.Append("[^");
                            foreach (var dim in this.Settings.Dimensions)
                            {
                                fileRegex.Append(dim.DimensionChar.ToUpper());
                            }
                            foreach (var ch in this.Settings.Channels)
                            {
                                fileRegex.Append(@"\b" + EscapeSpecialChars(ch.ChannelSetting.Name.ToUpper()) + @"\b");
                            }
                            fileRegex.Append("]*");
                        }
                        // The Channel dimension contributes the channel name only, not a
                        // char-and-digits token.
                        continue;
                    }
                    var dimensionIdentifier = imageDimension.DimensionChar;
                    fileRegex.Append("[" + dimensionIdentifier.ToUpper() + "]{1}");
                    fileRegex.Append("[0-9]+");
                    if (this.Settings.Dimensions.IndexOf(imageDimension) != (this.Settings.Dimensions.Count - 1))
                    {
                        fileRegex.Append("[^");
                        foreach (var dim in this.Settings.Dimensions)
                        {
                            fileRegex.Append(dim.DimensionChar.ToUpper());
                        }
                        foreach (var ch in this.Settings.Channels)
                        {
                            fileRegex.Append(@"\b" + EscapeSpecialChars(ch.ChannelSetting.Name.ToUpper()) + @"\b");
                        }
                        fileRegex.Append("]*");
                    }
                }
                var upperSuffix = string.IsNullOrEmpty(this.Settings.Suffix) ? null : this.Settings.Suffix.ToUpper();
                // Anchored at both ends, so nothing may follow the suffix.
                fileRegex.Append(EscapeSpecialChars(upperSuffix) + "$");   
                return fileRegex.ToString();
            }
            else
            {
                // With dimension chars Z and T, no Channel dimension, prefix IMG, no suffix and
                // channel DAPI, this branch yields
                // ^IMG[Z]{1}[0-9]+[^ZT\bDAPI\b]*[T]{1}[0-9]+DAPI$.
                foreach (var imageDimension in this.Settings.Dimensions)
                {
                    var dimensionIdentifier = imageDimension.DimensionChar;
                    fileRegex.Append("[" + dimensionIdentifier.ToUpper() + "]{1}");
                    fileRegex.Append("[0-9]+");
                    if (this.Settings.Dimensions.IndexOf(imageDimension) != (this.Settings.Dimensions.Count - 1))
                    {
                        fileRegex.Append("[^");
                        foreach (var dim in this.Settings.Dimensions)
                        {
                            fileRegex.Append(dim.DimensionChar.ToUpper());
                        }
                        foreach (var ch in this.Settings.Channels)
                        {
                            fileRegex.Append(@"\b" + EscapeSpecialChars(ch.ChannelSetting.Name.ToUpper()) + @"\b");
                        }
                        fileRegex.Append("]*");
                    }
                }
                // The channel name must directly follow the last dimension's digits, since no
                // separator is appended after the last dimension.
                fileRegex.Append(EscapeSpecialChars(channel.ChannelSetting.Name.ToUpper()));
                var upperSuffix = string.IsNullOrEmpty(this.Settings.Suffix) ? null : this.Settings.Suffix.ToUpper();
                fileRegex.Append(EscapeSpecialChars(upperSuffix) + "$");    
                return fileRegex.ToString();                
            }
        }

        /// <summary>
        /// Returns one pattern per channel when channels exist and UseMultiChannelDefinition is
        /// set. Otherwise it returns a single pattern with one char-and-digits token per dimension.
        /// </summary>
        private IEnumerable<string> GetFileRegexes()
        {
            var fileRegexes = new List<string>();
            var upperPrefix = string.IsNullOrEmpty(this.Settings.Prefix) ? null : this.Settings.Prefix.ToUpper();
            var fileRegex = new StringBuilder("^" + EscapeSpecialChars(upperPrefix));

            if (this.Settings.Channels != null && this.Settings.Channels.Count > 0 && this.Settings.UseMultiChannelDefinition)
            {
                // Each channel gets its own pattern, so a name is consistent if it fits any
                // channel.
                fileRegexes.AddRange(this.Settings.Channels.Select(BuildChannelRegex));                                              
                return fileRegexes;
            }

            foreach (var imageDimension in this.Settings.Dimensions)
            {
                // Reached only when no channels are configured, so with UseMultiChannelDefinition
                // set the Channel dimension is left out of the single pattern.
                if (imageDimension.Dimension == ImageDimension.C && this.Settings.UseMultiChannelDefinition)
                {
                    continue;
                }

                var dimensionIdentifier = imageDimension.DimensionChar;
                fileRegex.Append("[" + dimensionIdentifier.ToUpper() + "]{1}");
                fileRegex.Append("[0-9]+");
                if (this.Settings.Dimensions.IndexOf(imageDimension) != (this.Settings.Dimensions.Count - 1))
                {
                    // Here the separator excludes only dimension chars, not channel names. With
                    // chars C and Z, prefix PRE and suffix SUF the result is
                    // ^PRE[C]{1}[0-9]+[^CZ]*[Z]{1}[0-9]+SUF$, which matches "PREC01_Z005SUF".
                    fileRegex.Append("[^");
                    foreach (var dim in this.Settings.Dimensions)
                    {
                        if (dim.Dimension == ImageDimension.C && this.Settings.UseMultiChannelDefinition)
                        {
                            continue;
                        }
                        fileRegex.Append(dim.DimensionChar.ToUpper());
                    }
                    fileRegex.Append("]*");
                }
            }
            var upperSuffix = string.IsNullOrEmpty(this.Settings.Suffix) ? null : this.Settings.Suffix.ToUpper();
            fileRegex.Append(EscapeSpecialChars(upperSuffix) + "$");
            fileRegexes.Add(fileRegex.ToString());

            return fileRegexes;
        }
        #endregion ##### Private methods
    }
}
