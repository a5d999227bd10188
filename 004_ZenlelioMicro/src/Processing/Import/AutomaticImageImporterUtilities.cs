/*
 * Works out and checks the dimension indexes encoded in image file names. TryDetermineDimensions,
 * TryGetPrefix and the list-based DetermineEndIndexes guess dimensions, prefix and index ranges
 * from a set of names. CheckDimensions marks files whose indexes fall outside the ranges in the
 * settings. The settings-based DetermineEndIndexes then stores each consistent file's positions
 * and channel and derives the tile rectangle. Every index comes from GetDimension, which requires
 * its char-and-digits token to occur exactly once, and the prefix is removed first so its letters
 * cannot pass for a dimension.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using CyriTix;
using CyriTix.Codecs;

namespace Zenlelio.Micro.Processing.Import
{
    public static class AutomaticImageImporterUtilities
    {
        #region ##### Static methods

        /// <summary>
        /// Returns the dimensions found in the names, ordered as they occur in a sampled name. Each
        /// has Step 1, and its StartIndex and MinIndex are taken from the first file.
        /// </summary>
        public static IList<AutomaticImageDimension> TryDetermineDimensions(IList<ImageFileInfo> files, IList<ImageDimension> availableDimensions)
        {
            SortedDictionary<int, AutomaticImageDimension> dimensions = new SortedDictionary<int, AutomaticImageDimension>();

            if (files == null || files.Count == 0)
            {
                return new List<AutomaticImageDimension>();
            }

            Random r = new Random();

            // Random.Next excludes its upper bound, so the sample is any file but the last; with a
            // single file Next(0, 0) returns 0.
            ImageFileInfo firstFile = files[r.Next(0, files.Count - 1)];

            foreach (var value in availableDimensions)
            {
                var dimensionName = Enum.GetName(typeof(ImageDimension), value);
                // Builds a character class from the lower and upper forms of the enum name,
                // followed by digits. The dimension is kept only when this yields exactly one
                // match.
                var regexPattern = "[" + dimensionName.ToLower() + "-" + dimensionName.ToLower() + dimensionName.ToUpper() + "-" + dimensionName.ToUpper() + "]{1}[0-9]+";
                MatchCollection matches = Regex.Matches(firstFile.File.Name, regexPattern);

                if (matches.Count == 1)
                {
                    var az = new AutomaticImageDimension { Dimension = value, StartIndex = 0, Step = 1 };

                    // The start index is read from files[0], not from the sampled file. A missing
                    // token gives -1, which Math.Max lifts to 0.
                    var dim = GetDimension(az, files[0].File.Name);
                    az.StartIndex = Math.Max(dim, 0);
                    az.MinIndex = az.StartIndex;
                   
                    // Keyed by match position so the SortedDictionary orders dimensions as they
                    // appear. Add throws if two dimensions match at the same position.
                    dimensions.Add(matches[0].Index, az);
                }
            }

            return new List<AutomaticImageDimension>(dimensions.Values);
        }

        /// <summary>
        /// Sets prefix to the text before the earliest dimension token: "img_Z003_T01.tif" with
        /// dimensions Z and T gives "img_", since Z is at 4 and T at 9. It returns false with the
        /// whole name when no token is found or the earliest starts at 0, because 0 also means not
        /// found yet.
        /// </summary>
        public static bool TryGetPrefix(string fileName, IList<AutomaticImageDimension> dimensions, out string prefix)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                prefix = string.Empty;
                return false;
            }

            int startOfDimensionRegion = 0;
            foreach (var dimension in dimensions)
            {
                var dimensionRegexPattern = "[" + dimension.DimensionChar.ToLower() + dimension.DimensionChar.ToUpper() + "]{1}[0-9]+";
                MatchCollection matches = Regex.Matches(fileName, dimensionRegexPattern);

                if (matches.Count == 1)
                {
                    // IndexOf returns the first occurrence of the matched text, which can lie
                    // before the match itself.
                    var index = fileName.IndexOf(matches[0].Value);
                    if (index < startOfDimensionRegion || startOfDimensionRegion == 0)
                    {
                        startOfDimensionRegion = index;
                    }
                }
                else
                {
                    foreach (Match match in matches)
                    {
                        var index = fileName.IndexOf(match.Value);
                        // When a token occurs several times, occurrences at positions 0 and 1 are
                        // ignored.
                        if (index > 1)
                        {
                            if (index < startOfDimensionRegion || startOfDimensionRegion == 0)
                            {
                                startOfDimensionRegion = index;
                            }
                        }
                    }
                }              
            }

            if (startOfDimensionRegion != 0)
            {
                prefix = fileName.Substring(0, startOfDimensionRegion);
                return true;
            }
            prefix = fileName;
            return false;
        }

        /// <summary>
        /// Raises EndIndex and MaxIndex to the highest index above StartIndex, kept as the raw
        /// file-name number: StartIndex 1 with files Z001 to Z010 gives 10. Indexes at or below
        /// StartIndex, including -1 for a missing token, change nothing.
        /// </summary>
        public static void DetermineEndIndexes(IList<ImageFileInfo> files, string prefix, IList<AutomaticImageDimension> dimensions)
        {
            if (string.IsNullOrEmpty(prefix))
            {
                // Determine endindexes isn't possible without a prefix
                return;
            }

            foreach (var file in files)
            {
                foreach (var dimension in dimensions)
                {
                    // If the dimensionstring contains a letter, that is within the prefix string, the IndexOf command would not extract the correct index from the filename
                    var substringWithoutPrefix = file.File.Name.Replace(prefix, string.Empty);
                    var dim = GetDimension(dimension, substringWithoutPrefix);
                    if (dim > dimension.StartIndex)
                    {
                        dimension.EndIndex = dim > dimension.EndIndex ? dim : dimension.EndIndex;
                        dimension.MaxIndex = dimension.EndIndex;
                    }
                }
            }
        }

        /// <summary>
        /// Runs CheckDimensions again first so out-of-range files become inconsistent and are
        /// skipped. For the rest it records positions and channel on each file and tracks EndIndex
        /// as an offset from StartIndex. Finally it computes the tile rectangle.
        /// </summary>
        public static void DetermineEndIndexes(ImageImporterSettings settings)
        {
            CheckDimensions(settings);

            foreach (var file in settings.Files)
            {
                if (!file.IsConsistent.HasValue || !file.IsConsistent.Value)
                {
                    continue;
                }

                foreach (var dimension in settings.Dimensions)
                {
                    // If the dimensionstring contains a letter, that is within the prefix string, the IndexOf command would not extract the correct index from the filename                    
                    if (dimension.Dimension == ImageDimension.C && settings.Channels != null && settings.Channels.Count > 0
                        && settings.UseMultiChannelDefinition)
                    {
                        // In multi-channel mode the channel comes from the channel name below, not
                        // from digits in the name.
                        continue;
                    }

                    var substringWithoutPrefix = file.File.Name;
                    if (!string.IsNullOrEmpty(settings.Prefix))
                    {
                        // Replace removes every occurrence of the prefix, not only the leading
                        // one.
                        substringWithoutPrefix = file.File.Name.Replace(settings.Prefix, string.Empty);
                    }

                    var dim = GetDimension(dimension, substringWithoutPrefix);
                    // Stores the position along the dimension: StartIndex 1, Step 2 and number 5
                    // give (5 - 1) / 2 = 2. A missing token gives -1, so the stored value is (-1 -
                    // StartIndex) / Step.
                    file.AddDimensionIndex(dimension.Dimension.GetValueOrDefault(), (dim - dimension.StartIndex) / dimension.Step);

                    if (dim > dimension.StartIndex)
                    {
                        // Unlike the list overload, EndIndex here is the offset from StartIndex,
                        // not the raw number.
                        dimension.EndIndex = (dim - dimension.StartIndex) > dimension.EndIndex ? (dim - dimension.StartIndex) : dimension.EndIndex;
                    }
                }

                if (settings.Channels != null)
                {
                    for (var i = 0; i < settings.Channels.Count; i++)
                    {
                        // The first channel whose name occurs in the file name wins, compared
                        // case-sensitively; its list position becomes the channel index.
                        if (file.File.Name.Contains(settings.Channels[i].ChannelSetting.Name) && settings.UseMultiChannelDefinition)
                        {
                            file.Channel = settings.Channels[i];
                            file.AddDimensionIndex(ImageDimension.C, i);
                            break;
                        }
                        // With one channel and no multi-channel definition, a file with a non-zero
                        // channel index is moved to channel 0. Files at 0 or without an index keep
                        // Channel unset here.
                        if (!settings.UseMultiChannelDefinition && settings.Channels.Count == 1)
                        {
                            if (file.GetDimensionIndex(ImageDimension.C).GetValueOrDefault(0) != 0) // ImageDimension.C is already part of the ImageDimension list! 
                            {
                                file.Channel = settings.Channels[0];
                                file.AddDimensionIndex(ImageDimension.C, 0);
                                break;
                            }
                        }
                    }
                }
            }

            // Runs once, after all files have their indexes.
            GetTileRect(settings);
        }

        /// <summary>
        /// Only files still consistent are checked, so pattern failures keep their message. Each
        /// dimension present in the name must lie in [StartIndex, StartIndex + count). The count is
        /// the channels, positions, Slices * Step, tiles or PointsInTime * Step. All dimensions are
        /// checked, so a later failure overwrites an earlier ConsistencyInfo.
        /// </summary>
        public static void CheckDimensions(ImageImporterSettings settings, ImageFileInfo fileInfo)
        {
            if (!fileInfo.IsConsistent.HasValue || !fileInfo.IsConsistent.Value)
            {
                return;
            }

            var tempString = fileInfo.File.Name;
            if (!string.IsNullOrEmpty(settings.Prefix))
            {
                tempString = fileInfo.File.Name.Replace(settings.Prefix, string.Empty);
            }

            foreach (var dimension in settings.Dimensions)
            {
                var index = GetDimension(dimension, tempString);
                if (index < 0) // Invalid dimension
                {
                    continue;
                }

                switch (dimension.Dimension)
                {
                    case ImageDimension.C:
                        // ChannelHack: is just needed because the Scene Dimension in the Dimensions list is currently not immutable
                        if (settings.Channels == null || settings.Channels.Count == 0)
                        {
                            // A channel index with no channels configured is always a failure;
                            // continue moves to the next dimension.
                            fileInfo.IsConsistent = false;
                            fileInfo.ConsistencyInfo = Zenlelio.Micro.Localizer.Instance.GetString("ImageImport_NoChannelsSpecified", "No channels are specified");
                            continue;
                        }
                        if (index < dimension.StartIndex || index >= (dimension.StartIndex + settings.Channels.Count))
                        {
                            fileInfo.IsConsistent = false;
                            fileInfo.ConsistencyInfo = Zenlelio.Micro.Localizer.Instance.GetStringFormat("ImageImport_DimensionIndexOutOfBounds", "C index of file is not within the given C identifier bounds.", "C");
                        }
                        break;
                    case ImageDimension.S: 
                        // fallback
                        if (settings.PositionSettings.Positions == null || settings.PositionSettings.Positions.Count == 0)
                        {
                            fileInfo.IsConsistent = false;
                            fileInfo.ConsistencyInfo = Zenlelio.Micro.Localizer.Instance.GetString("ImageImport_NoPositionsSpecified", "No positions are specified");
                        }
                        else if (index < dimension.StartIndex || index >= (dimension.StartIndex + settings.PositionSettings.Positions.Count))
                        {
                            fileInfo.IsConsistent = false;
                            fileInfo.ConsistencyInfo = Zenlelio.Micro.Localizer.Instance.GetStringFormat("ImageImport_DimensionIndexOutOfBounds", "S index of file is not within the given S identifier bounds.", "S");
                        }
                        break;
                    case ImageDimension.Zeta:
                        // StartIndex 1, Slices 5 and Step 2 accept 1 to 10. Only the range is
                        // checked, not whether the index falls on a step.
                        if (index < dimension.StartIndex || index >= (dimension.StartIndex + (settings.ZStackSettings.Slices * dimension.Step)))
                        {
                            fileInfo.IsConsistent = false;
                            fileInfo.ConsistencyInfo = Zenlelio.Micro.Localizer.Instance.GetStringFormat("ImageImport_DimensionIndexOutOfBounds", "Z index of file is not within the given Z identifier bounds.", "Z");
                        }
                        break;
                    case ImageDimension.Tile:
                        // Tiles use no Step: a 3 x 2 grid with StartIndex 0 accepts 0 to 5.
                        var indexCount = settings.TilesSettings.TilesX * settings.TilesSettings.TilesY;
                        if (index < dimension.StartIndex || index >= (dimension.StartIndex + indexCount))
                        {
                            fileInfo.IsConsistent = false;
                            fileInfo.ConsistencyInfo = Zenlelio.Micro.Localizer.Instance.GetStringFormat("ImageImport_DimensionIndexOutOfBounds", "M index of file is not within the given M identifier bounds.", "M");
                        }
                        break;
                    case ImageDimension.T:
                        if (index < dimension.StartIndex || index >= (dimension.StartIndex + (settings.TimeSeriesSettings.PointsInTime * dimension.Step)))
                        {
                            fileInfo.IsConsistent = false;
                            fileInfo.ConsistencyInfo = Zenlelio.Micro.Localizer.Instance.GetStringFormat("ImageImport_DimensionIndexOutOfBounds", "T index of file is not within the given T identifier bounds.", "T");
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Applies the single-file check to every file in Settings.Files.
        /// </summary>
        public static void CheckDimensions(ImageImporterSettings settings)
        {
            foreach (var file in settings.Files)
            {
                CheckDimensions(settings, file);
            }
        }

        /// <summary>
        /// Returns the number after the dimension char, or -1 when the token occurs zero times or
        /// more than once. "Z0012" loses its char and leading zeros down to "12", giving 12, and
        /// "Z000" becomes "0". If int.TryParse fails, as on a digit run too long for int, dim ends
        /// as 0.
        /// </summary>
        private static int GetDimension(AutomaticImageDimension dimension, string fileName)
        {
            var dim = -1;
            var dimensionChar = dimension.DimensionChar;
            var regexPattern = "[" + dimensionChar.ToLower() + "-" + dimensionChar.ToLower() + dimensionChar.ToUpper() + "-" + dimensionChar.ToUpper() + "]{1}[0-9]+";
            MatchCollection matches = Regex.Matches(fileName, regexPattern);

         
            if (matches.Count == 1)
            {
                var dimString = matches[0].Value;
                if (dimString.Length > 1)
                {
                    // Both cases are removed because the regex accepts either.
                    dimString = dimString.Replace(dimensionChar, string.Empty);
                    dimString = dimString.Replace(dimensionChar.ToLower(), string.Empty);
                    while (dimString.StartsWith("0") && dimString.Length > 1)
                    {
                        dimString = dimString.Remove(0, 1);
                    }
                }
                int.TryParse(dimString, out dim);
            }

            return dim;
        }

        /// <summary>
        /// For mosaic imports whose file count equals TilesX * TilesY, sets TileRect to the average
        /// tile size. It sums the widths of the first TilesX files and the heights of every
        /// TilesX-th file, so Files must be ordered row by row. A 2 x 2 grid of 512 x 512 files
        /// gives 512 x 512; otherwise TileRect stays Empty.
        /// </summary>
        private static void GetTileRect (ImageImporterSettings settings)
        {
            if (!settings.IsMosaicImage || settings.TilesSettings == null)
            {
                return;
            }

            // first, initialize with empty
            settings.TilesSettings.TileRect = System.Windows.Rect.Empty;

            // we have to estimate the size of a tile, if we couldn't read it out from the image header
            if (settings.TilesSettings.TilesX * settings.TilesSettings.TilesY == settings.Files.Count)
            {
                double width = 0;
                double height = 0;

                // compute world size of a tile
                for (int x = 0; x < settings.TilesSettings.TilesX; x++)
                {
                    width += settings.Files[x].ImageSize.Width;
                }
                for (int y = 0; y < settings.TilesSettings.TilesY; y++)
                {
                    height += settings.Files[y * settings.TilesSettings.TilesX].ImageSize.Height;
                }

                // assign to rect
                if (width > 0 && height > 0)
                {
                    settings.TilesSettings.TileRect = new System.Windows.Rect(new System.Windows.Size(width / settings.TilesSettings.TilesX, height / settings.TilesSettings.TilesY));
                }
            }
        }

        /// <summary>
        /// Counts the digits after the dimension char, e.g. "T007" gives 3. It returns 1 when the
        /// token is missing, repeated or has no digits.
        /// </summary>
        private static int GetNumberOfDigits(AutomaticImageDimension dimension, string fileName)
        {
            var numberOfDigits = 0;
            var dimensionChar = dimension.DimensionChar;
            var regexPattern = "[" + dimensionChar.ToLower() + "-" + dimensionChar.ToLower() + dimensionChar.ToUpper() + "-" + dimensionChar.ToUpper() + "]{1}[0-9]+";
            MatchCollection matches = Regex.Matches(fileName, regexPattern);

            if (matches.Count == 1)
            {
                var dimString = matches[0].Value;
                if (dimString.Length > 0)
                {
                    dimString = dimString.Replace(dimensionChar, string.Empty);
                    dimString = dimString.Replace(dimensionChar.ToLower(), string.Empty);
                    while (dimString.Length > 0)
                    {
                        var substr = dimString.Substring(0, 1);
                        dimString = dimString.Remove(0, 1);
                        int num;
                        if (!int.TryParse(substr, out num))
                        {
                            break;
                        }
                        numberOfDigits++;
                    }
                }
            }


            return numberOfDigits != 0 ? numberOfDigits : 1;
        }

        #endregion ##### Static methods
    }
}
