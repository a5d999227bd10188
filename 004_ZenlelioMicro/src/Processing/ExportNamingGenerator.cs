/*
 * Builds every output path for an export from the destination folder, an optional subfolder and a
 * user naming format. Init stores the options and creates the subfolder, so it must run before any
 * name is requested. Image file names join the naming format with a dimension text built in
 * GetAsStringForFilename. That text maps the picture's subset bounds through per-dimension offsets
 * and digit counts, shows the enabled channels or a channel name, and adds macro position indices.
 * The sidecar, metadata and archive names use the same folder and format prefix.
 */
namespace Zenlelio.Micro.Processing
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;

    using Zenlelio.Micro;
    using CyriTix;
    using CyriTix.View;
    using Zenlelio.Micro.Metadata;

    /// <summary>
    /// The export naming generator.
    /// </summary>
    internal class ExportNamingGenerator : IExportNamingGenerator
    {
        /// <summary>
        /// The init options.
        /// </summary>
        private ExportNamingGeneratorInitOptions initopts;

        /// <summary>
        /// Gets the complete path, (dest path with subfolder if given)
        /// </summary>
        /// <returns>The complete path.</returns>
        private string CompletePath
        {
            // Every generated path is rooted here, so a subfolder set in the options applies to
            // image, sidecar, metadata and archive files alike.
            get
            {
                if (string.IsNullOrEmpty(this.initopts.NamingOptions.SubFolder))
                {
                    return this.initopts.DestPath;
                }

                var complPath = Path.Combine(this.initopts.DestPath, this.initopts.NamingOptions.SubFolder);

                return complPath;
            }
        }

        /// <summary>
        /// Inits this instance.
        /// </summary>
        public void Init(ExportNamingGeneratorInitOptions initoptions)
        {
            this.initopts = initoptions;

            // Directory.CreateDirectory also creates any missing intermediate folders, so a nested
            // subfolder works in one call; with no subfolder, the destination folder itself is not
            // created here.
            if (!string.IsNullOrEmpty(this.initopts.NamingOptions.SubFolder))
            {
                // Create multi subfolders is subfolders are given with FOLDER-SEPARATOR as separator
                var completeSubFolder = Path.Combine(this.initopts.DestPath, this.initopts.NamingOptions.SubFolder);
                if (!Directory.Exists(completeSubFolder))
                {
                    Directory.CreateDirectory(completeSubFolder);
                }
            }
        }

        public string GenerateFilename(ExportNamingPictureInfo picInfo, string fileExtension)
        {
            string dimInfo;
            // There are three cases: the format and the dimension text joined by an underscore,
            // the dimension text alone when no format is set, or the format alone when the picture
            // lacks naming info or bounds; for example format Sample and dimension text X
            // give Sample_X.
            if (picInfo.NamingDimensionInfo != null && picInfo.Bounds != null)
            {
                if (!string.IsNullOrEmpty(this.initopts.NamingOptions.NamingFormat))
                {
                    // An empty dimension text leaves just the format, so no dangling underscore is
                    // added.
                    string dimInfoAsString = this.GetAsStringForFilename(picInfo);
                    if (!string.IsNullOrEmpty(dimInfoAsString))
                    {
                        // also add dimension info
                        dimInfo = this.initopts.NamingOptions.NamingFormat + "_" + dimInfoAsString;
                    }
                    else
                    {
                        dimInfo = this.initopts.NamingOptions.NamingFormat;
                    }
                }
                else
                {
                    // use only dimension info without user naming format
                    // no user naming given
                    dimInfo = this.GetAsStringForFilename(picInfo);
                }
            }
            else
            {
                // only user naming format given
                dimInfo = this.initopts.NamingOptions.NamingFormat;
            }           

            // add postfix if enabled
            if (picInfo.ImgProcessingInfo.ExportMode == ImageProcessingInfo.Mode.ExportRaw)
            {
                // Raw exports are marked with _ORG, so a raw export and a processed export of the
                // same subset get different names; for example Sample becomes Sample_ORG.
                dimInfo += "_ORG";
            }

            if (string.IsNullOrEmpty(dimInfo))
            {
                // A lone underscore is used when neither the format nor the dimension text
                // produced anything, so the file name never consists of just an extension.
                dimInfo = "_";
            }

            var retFile = Path.Combine(this.CompletePath, dimInfo);

            // The extension is accepted with or without its dot: both .tif and tif yield name.tif.
            var toDoFileList = new StringBuilder(retFile);

            // add extension
            if (fileExtension.StartsWith(".", StringComparison.Ordinal))
            {
                toDoFileList.Append(fileExtension);
            }
            else
            {
                toDoFileList.AppendFormat(".{0}", fileExtension);
            }

            return toDoFileList.ToString();
        }

        public string GetFilenameForFileSpecificMetaInfo()
        {
            string baseFile;
            if (!string.IsNullOrEmpty(this.initopts.NamingOptions.NamingFormat))
            {
                // With format Sample the sidecar is Sample_info.xml, otherwise plain info.xml; it
                // lies in the same folder as the images, and FileSpecificMDWriter writes image
                // paths relative to that folder.
                baseFile = this.initopts.NamingOptions.NamingFormat + "_info.xml";
            }
            else
            {
                baseFile = "info.xml";
            }

            return Path.Combine(this.CompletePath, baseFile);
        }

        /// <summary>
        /// Gets the filename for metadata xml.
        /// </summary>
        /// <returns>The filename for metadata xml.</returns>
        public string GetFilenameForMetaDataXML()
        {
            string baseFile;
            if (!string.IsNullOrEmpty(this.initopts.NamingOptions.NamingFormat))
            {
                // Uses the same scheme as the sidecar name with _meta in place of _info, so both
                // XML files share the format prefix.
                baseFile = this.initopts.NamingOptions.NamingFormat + "_meta.xml";
            }
            else
            {
                baseFile = "meta.xml";
            }

            return Path.Combine(this.CompletePath, baseFile);
        }

        /// <summary>
        /// Generates the name of the archive.
        /// </summary>
        /// <param name="fileExtension"> The file type. </param>
        /// <returns> The complete path to the archive file name. </returns>
        public string GetFilenameForArchive(string fileExtension)
        {
            var archiveFileName = new StringBuilder();

            // The extension is joined after a literal dot, so it is expected without one; format
            // Sample with zip gives Sample.zip.
            archiveFileName.Append(this.initopts.NamingOptions.NamingFormat);
            archiveFileName.Append(".");
            archiveFileName.Append(fileExtension);

            return Path.Combine(this.CompletePath, archiveFileName.ToString());
        }

        /// <summary>
        /// Calculates the max number of digits.
        /// </summary>
        /// <param name="dimInfo">The dim info.</param>
        /// <returns>The max number of digits.</returns>
        private static int CalcMaxNumberOfDigits(ExportNamingDimensionInfo.DimensionInfo dimInfo)
        {
            // The largest index that can appear in a name is Start + Size - 1 + Offset; for
            // example Start 0, Size 12 and Offset 1 give 12, and 1 + floor(log10 12) = 2 digits.
            var maxNumber = dimInfo.Start + dimInfo.Size - 1 + dimInfo.Offset;
            if (maxNumber < 10)
            {
                // Any maximum below 10, including zero and negatives, gets one digit, which also
                // keeps Log10 away from non-positive input.
                return 1;
            }

            return 1 + (int)Math.Log10(maxNumber);
        }

        /// <summary>
        /// Gets the enabled channels within range.
        /// </summary>
        /// <param name="startC">The start c.</param>
        /// <param name="sizeC">The size c.</param>
        /// <param name="dispSetting">The display setting.</param>
        /// <returns>A collection of enabled channels.</returns>
        private static List<int> GetEnabledChannelsWithinRange(int startC, int sizeC, DisplaySetting dispSetting)
        {
            var retList = new List<int>();
            for (int i = startC; i < (startC + sizeC); i++)
            {
                // Channels with no display entry count as enabled, and so do all channels when
                // there is no display setting; for example range 0..3 with two display entries, of
                // which only entry 1 is selected, gives 1, 2 and 3.
                if (dispSetting == null || i >= dispSetting.Channels.Count)
                {
                    // channels range is not visible, 
                    // important for fpms or other psd channels which can have a greater range than the channel subset
                    retList.Add(i);
                    continue;
                }

                if (dispSetting.Channels[i].IsSelected)
                {
                    retList.Add(i);
                }
            }

            return retList;
        }

        /// <summary>
        /// Creates the channel numbers string.
        /// </summary>
        /// <param name="channelNos">The channel nos.</param>
        /// <param name="dimensionInfo">The channel dimension info.</param>
        /// <returns></returns>
        private static string CreateChannelNumbersString(IEnumerable<int> channelNos, ExportNamingDimensionInfo.DimensionInfo dimensionInfo)
        {
            var retString = new StringBuilder();
            bool isStart = true;
            int noOfDigits = CalcMaxNumberOfDigits(dimensionInfo);

            // Each channel is shifted by the dimension offset, zero-padded and joined with +;
            // channels 0, 2 and 3 with offset 1 and one digit give 1+3+4.
            foreach (int i in channelNos)
            {
                if (!isStart)
                {
                    retString.Append("+");
                }

                retString.Append(FormatWithLeadingZeroes(i + dimensionInfo.Offset, noOfDigits));
                isStart = false;
            }

            return retString.ToString();
        }

        /// <summary>
        /// Formats with leading zeroes.
        /// </summary>
        /// <param name="i">The i.</param>
        /// <param name="noOfDigits">The no of digits.</param>
        /// <returns>The formatted string.</returns>
        private static string FormatWithLeadingZeroes(int i, int noOfDigits)
        {
            // A non-positive digit count means no padding; otherwise D pads, so 5 with 3 digits
            // gives 005, and longer numbers are never truncated.
            if (noOfDigits <= 0)
            {
                return i.ToString("D");
            }

            return i.ToString("D" + noOfDigits.ToString());
        }

        /// <summary>
        /// Gets the data as string for filename.
        /// </summary>
        /// <param name="picInfo">The picture info.</param>
        /// <returns>The data as string.</returns>
        private string GetAsStringForFilename(ExportNamingPictureInfo picInfo)
        {
            // Bounds supply every index used below, so without them the method throws rather than
            // producing a partial name.
            if (picInfo.Bounds == null)
            {
                // programming mistake
                throw new InvalidOperationException("no bounds given");
            }

            var retString = new StringBuilder();
            // A fresh bounds object holds only the indices meant for the name, already shifted by
            // their naming offsets, and stays separate from the picture's own bounds.
            var bounds = new SubsetBounds();
            List<int> enabChannels = null;

            // 1. create a bounds sheme which represents hard the user naming scheme
            
            foreach (var dim in picInfo.NamingDimensionInfo.DimensionInfos)
            {
                // In this loop only dimensions listed in the naming info are considered; any other
                // dimension in the picture's bounds is not copied here.
                if (dim.Key == ImageDimension.C)
                {
                    // keep a copy of the enabled channels
                    enabChannels = GetEnabledChannelsWithinRange(
                        picInfo.Bounds.GetStart(dim.Key),
                        picInfo.Bounds.GetSize(dim.Key),
                        picInfo.DispSetting);

                    // fix bounds if channel is not to be included by reasonable means
                    if (!picInfo.UseChannelNames || enabChannels.Count > 1)
                    {
                        // The channel range is written unless channel names are used for a single
                        // enabled channel. It spans the lowest to the highest enabled channel:
                        // enabled 0, 2 and 3 with offset 1 give start 1 and size 4, and the regex
                        // step below restores the gaps.
                        if (enabChannels.Count >= 1)
                        {
                            // Fix the range, see also: Tech_Doc_File_Name_Export
                            var rangeEnd = enabChannels.Max() + dim.Value.Offset;
                            var rangeStart = enabChannels.Min() + dim.Value.Offset;
                            
                            bounds.SetStart(ImageDimension.C, rangeStart);
                            bounds.SetSize(ImageDimension.C, rangeEnd - rangeStart + 1);
                        }
                        else
                        {
                            // With no enabled channel in range, the subset's own start channel is
                            // named.
                            bounds.StartC = (picInfo.Bounds.StartC + dim.Value.Offset);
                            bounds.SizeC = 1;
                        }
                    }

                    continue;
                }

                // The macro index is skipped here and added only in the XY block below, which
                // applies its own offset and size rule.
                if (dim.Key == ImageDimension.MacroImage)
                {
                    // M-Index is not denoted in the way defined by NamingDimensionInfo
                    // see also: File_Naming_Export_Tech_Doc, chapter 2.8
                    
                    continue;
                }

                // only take the start index and set it as export id
                // thus for instance the size of a normal dimension is not influencing the bound naming scheme.
                bounds.SetStart(dim.Key, picInfo.Bounds.GetStart(dim.Key) + dim.Value.Offset);
            }

            if (picInfo.UseXYForNaming)
            {
                if (picInfo.Bounds.ValidM)
                {
                    int offset = 0;
                    bool skip = false;
                    ExportNamingDimensionInfo.DimensionInfo mDim;
                    // The M index uses the offset from its naming info when present and is left
                    // out when that info reports a size of zero or less; with no M naming info it
                    // is written without an offset.
                    if (picInfo.NamingDimensionInfo.DimensionInfos.TryGetValue(ImageDimension.MacroImage, out mDim))
                    {
                        offset = mDim.Offset;
                        if (mDim.Size <= 0)
                        {
                            // don't write 'M' if number of SubImages = 0
                            skip = true;
                        }
                    }

                    if (!skip)
                    {
                        bounds.SetStart(ImageDimension.MacroImage, picInfo.Bounds.StartM + offset);
                    }
                }
                else
                {
                    // no valid M index -> export X/Y Indices instead
                    var xStart = picInfo.Bounds.GetStart(ImageDimension.MacroX);
                    var xSize = picInfo.Bounds.GetSize(ImageDimension.MacroX);

                    // Macro X and Y keep their raw start and size with no offset, unlike the other
                    // dimensions.
                    bounds.SetStart(ImageDimension.MacroX, xStart);
                    bounds.SetSize(ImageDimension.MacroX, xSize);

                    var yStart = picInfo.Bounds.GetStart(ImageDimension.MacroY);
                    var ySize = picInfo.Bounds.GetSize(ImageDimension.MacroY);

                    bounds.SetStart(ImageDimension.MacroY, yStart);
                    bounds.SetSize(ImageDimension.MacroY, ySize);
                }
            }

            string lambda = string.Empty;

            // set start lambda only if we have only one channel
            if (picInfo.UseChannelNames && enabChannels != null && enabChannels.Count == 1)
            {
                // The Channel key is present, because enabChannels is only set while handling that
                // key above; a plain DimensionInfo stored there fails the cast, and then no
                // channel name is added.
                var chDimInfo = picInfo.NamingDimensionInfo.DimensionInfos[ImageDimension.C] as ExportNamingDimensionInfo.ChannelDimensionInfo;
                if (chDimInfo != null)
                {
                    int minPhysCh = enabChannels.Min();
                    DimensionChannelMetadata activeChannel = chDimInfo.ChannelMetadataCollection[minPhysCh];
                    // The single enabled channel names the file, by its metadata name or, when
                    // that is blank, by its id; characters invalid in file names are removed and
                    // an underscore follows.
                    string chName = !string.IsNullOrWhiteSpace(activeChannel.Name) ? activeChannel.Name : activeChannel.Id;

                    // Check for invalid character while exporting the lsm
                    char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
                    foreach (var character in invalidFileNameChars)
                    {
                        if (chName.IndexOf(character) >= 0)
                        {
                            chName = chName.Replace(character.ToString(CultureInfo.InvariantCulture), string.Empty);
                        }
                    }

                    lambda += chName + "_";
                }
            }

            // create a storage suffix from our bounds, digits per dimension taken from the naming dimension infos
            var naming = bounds.GetStorageSuffix(
                true,
                dimension =>
                {
                    ExportNamingDimensionInfo.DimensionInfo namingDimInfo;
                    // Each dimension's digit count comes from CalcMaxNumberOfDigits, and -1 is
                    // passed for dimensions absent from the naming info.
                    return picInfo.NamingDimensionInfo.DimensionInfos.TryGetValue(dimension, out namingDimInfo) ? CalcMaxNumberOfDigits(namingDimInfo) : -1;
                });

            lambda += naming;

            // and replace all possible channel dimension infos with our valid channels (like c2-3 -> c2+3)
            if (bounds.ValidC && bounds.SizeC > 1 && (!picInfo.UseChannelNames || enabChannels.Count > 1))
            {
                var chDimInfo = picInfo.NamingDimensionInfo.DimensionInfos[ImageDimension.C];

                // Paste all enabled channels
                string channelNos = CreateChannelNumbersString(enabChannels, chDimInfo);
                // A range such as c1-4, written for enabled channels 0, 2 and 3 with offset 1, is
                // replaced by c1+3+4, the explicit list built by CreateChannelNumbersString.
                lambda = Regex.Replace(lambda, @"(?'ch'[c|C])\d+-\d+", "${ch}" + channelNos);
            }

            retString.Append(lambda);

            // remove a trailing '_'-char
            if (retString.Length > 0 && retString[retString.Length - 1] == '_')
            {
                // One trailing underscore is dropped, for example when a channel name was added
                // but the suffix came out empty.
                retString.Remove(retString.Length - 1, 1);
            }

            return retString.ToString();
        }
    }
}
