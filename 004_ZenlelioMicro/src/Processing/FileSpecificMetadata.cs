/*
 * Answers the exporter's metadata questions for one exported image from a
 * FileSpecificMetadataInfo, which pairs the image document with the exported subset bounds and the
 * enabled channel list. Document-wide values such as title, author, keywords and creation date
 * come from the document's information block. Bounds, channels and Z or time positions are
 * specific to the subset. FileSpecificMDWriter queries bounds, channels and physical coordinates
 * through this class when it writes each sidecar entry.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
namespace Zenlelio.Micro.Processing
{
    using System.Linq;
    using CyriTix;
    using Zenlelio.Micro.Metadata;

    /// <summary>
    /// Class for getting exporter releveant info from a metdata document
    /// </summary>
    internal class FileSpecificMetadata
    {
        private FileSpecificMetadataInfo metaDataInfo;

        /// <summary>
        /// Initializes a new instance of the <see cref="FileSpecificMetadata"/> class.
        /// </summary>
        /// <param name="metadatainfo">The doc.</param>
        public FileSpecificMetadata(FileSpecificMetadataInfo metadatainfo)
        {
            // Init may also be called later to point the same instance at another image's info
            // without creating a new one.
            this.Init(metadatainfo);
        }

        /// <summary>
        ///  Sets the files specific info.
        /// </summary>
        /// <param name="metadatainfo">The doc.</param>
        public void Init(FileSpecificMetadataInfo metadatainfo)
        {
            this.metaDataInfo = metadatainfo;
        }

        /// <summary>
        /// Gets the rating.
        /// </summary>
        /// <returns>The rating.</returns>
        public int? GetRating()
        {
            return this.metaDataInfo.Document.Rating;
        }

        /// <summary>
        /// Gets the name of the application.
        /// </summary>
        /// <returns>The application name.</returns>
        public string GetApplicationName()
        {
            // Read from the process-wide ApplicationInfo singleton, so it is the same for every
            // exported image.
            return ApplicationInfo.Instance.Product;
        }
        
        /// <summary>
        /// Gets the file specific comment.
        /// </summary>
        /// <returns>The comment.</returns>
        public string GetComment()
        {
            return this.metaDataInfo.Document.Metadata.Information.Document.Comment;
        }

        /// <summary>
        /// Gets the title of the file specific meta data.
        /// </summary>
        /// <returns>The title.</returns>
        public string GetTitle()
        {
            return this.metaDataInfo.Document.Metadata.Information.Document.Title;
        }

        /// <summary>
        /// Gets the author.
        /// </summary>
        /// <returns>The author.</returns>
        public ReadOnlyCollection<string> GetAuthor()
        {
            // The author is taken in this order: the document author, then the user display name,
            // then a name built from the user's first and last names; the result is wrapped as a
            // one-element list.
            string author = this.metaDataInfo.Document.Metadata.Information.Document.Author;

            if (string.IsNullOrEmpty(author))
            {
                author = this.metaDataInfo.Document.Metadata.Information.User.DisplayName;

                if (string.IsNullOrEmpty(author))
                {
                    author = this.metaDataInfo.Document.Metadata.Information.User.CreateDisplayNameFromFirstAndLastName();
                }
            }

            if (!string.IsNullOrEmpty(author))
            {
                string[] authors = new string[] { author };
                return new ReadOnlyCollection<string>(authors);
            }

            // Null, not an empty list, when no source yields a name, so callers must test for
            // null.
            return null;
        }

        /// <summary>
        /// Gets the keywords.
        /// </summary>
        /// <returns>The keywords.</returns>
        public ReadOnlyCollection<string> GetKeywords()
        {
            string keywords = this.metaDataInfo.Document.Metadata.Information.Document.Keywords;
           
            if (!string.IsNullOrEmpty(keywords))
            {
                // Commas and semicolons both separate keywords; for example "cells; mitosis,, GFP
                // " gives cells, mitosis and GFP, because empty and whitespace-only pieces are
                // dropped after trimming.
                string[] splitted = keywords.Split(new char[] { ',', ';' });
                var keywordList = new List<string>(splitted.Count());
                foreach (string key in splitted)
                {
                    if (key.Length > 0)
                    {
                        string result = key.Trim();
                        if (result.Length > 0)
                        {
                            keywordList.Add(result);
                        }
                    }
               }

                if (keywordList.Count > 0)
                {
                    return new ReadOnlyCollection<string>(keywordList);
                }                
            }

            // Null is returned both when the keyword text is empty and when every piece is blank.
            return null;
        }

        /// <summary>
        /// Gets the description of the file specific metadata.
        /// </summary>
        /// <returns>The description.</returns>
        public string GetSubject()
        {
            return this.metaDataInfo.Document.Metadata.Information.Document.Description;
        }

        /// <summary>
        /// Gets the date taken try for file specific metadata.
        /// </summary>
        /// <returns>The date</returns>
        public DateTime? GetDateTaken()
        {
            return this.metaDataInfo.Document.Metadata.Information.Document.CreationDate;
        }

        /// <summary>
        /// Gets the date taken as iso 8601.
        /// </summary>
        /// <returns>The iso 8601 conform date</returns>
        public string GetDateTaken_ISO8601()
        {
            var date = this.GetDateTaken();
            if (date.HasValue)
            {
                // Only a set date is formatted; a missing creation date yields null rather than a
                // default date.
                return FormatData_ISO8601(date.Value);
            }

            return null;
        }

        public SubsetBounds GetDimensionIndexBounds()
        {
            // These three members read straight from the info passed to Init; the channel list may
            // be null, which WriteBounds and IsMultiChannelComposite check for.
            return metaDataInfo.Bounds;
        }

        public IList<int> GetEnabledChannels()
        {
            return metaDataInfo.EnabledChannelsList;
        }

        public bool IsMultiChannelComposite()
        {
            // A null list, or one with zero or one entry, is not a composite, so it takes at least
            // two enabled channels.
            if (metaDataInfo.EnabledChannelsList == null || metaDataInfo.EnabledChannelsList.Count <= 1)
            {
                return false;
            }

            return true;
        }

        public UnitItem GetPhysicalCoordinate(ImageDimension imgDim)
        {
            switch(imgDim)
            {
                case ImageDimension.T:
                    {
                        // The accessor is created for the exported subset bounds, so the time is
                        // that of the subset's image rather than of the whole document.
                        var imgAccessor = metaDataInfo.Document.CreateAccessor(metaDataInfo.Bounds);
                        if (imgAccessor != null)
                        {
                            var timeData = imgAccessor.GetData("ImageRelativeTime");
                            // A missing or non-TimeSpan ImageRelativeTime value is reported as
                            // zero time rather than null, so T is still written whenever an
                            // accessor exists.
                            var timeSpan = timeData is TimeSpan ? (TimeSpan)timeData : TimeSpan.Zero;

                            return TimeSpanUnitItem.FromTimeSpan(timeSpan);
                        }

                        break;
                    }

                case ImageDimension.Z:
                    {
                        // The physical Z dimension for views should represent the physical position (=trinocular value) 
                        // of the respective sample plane at which the image is taken. 
                        var imgAccessor = metaDataInfo.Document.CreateAccessor(metaDataInfo.Bounds);
                        if (imgAccessor != null)
                        {
                            // Z is the accessor's focus position, taken as micrometers.
                            return DistanceUnitItem.FromMicrometers(imgAccessor.FocusPosition);
                        }

                        break;
                    }
            }

            // Dimensions other than Time and Z, or a null accessor, give null, which makes the
            // sidecar leave out that element.
            return null;
        }

        /// <summary>
        /// The "s" format is the invariant sortable pattern yyyy-MM-ddTHH:mm:ss, with no fractional
        /// seconds and no time zone offset.
        /// </summary>
        private string FormatData_ISO8601(DateTime date)
        {
            // here we use the sortable date format with combined time
            return date.ToString("s", CultureInfo.InvariantCulture);
        }
    }
}
