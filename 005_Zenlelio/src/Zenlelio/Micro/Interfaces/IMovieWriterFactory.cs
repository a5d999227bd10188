using System;
using System.Collections.Generic;

namespace Zenlelio.Micro.Interfaces
{
    /// <summary>
    /// MovieWriterInfo contains all information about a movie writer class (i.e. one codec).
    /// </summary>
    public class MovieWriterInfo
    {
        /// <summary>
        /// Gets or sets: the video output file extension if this specific movie writer is used. For example: AVI/WMV/MOV etc. 
        /// </summary>
        public string SuggestedExtension { get; set; }
    }

    /// <summary>
    /// Each supported fixed video dimension is described in the MovieWriterVideoInfo structure with all the parameters that are valid for it.
    /// </summary>
    public struct MovieWriterVideoInfo
    {
        /// <summary>
        /// Gets or sets the width. 
        /// </summary>
        public int Width;

        /// <summary>
        /// Gets or sets the height.
        /// </summary>
        public int Height;

        /// <summary>
        /// Gets or sets the suggested frame duration.
        /// </summary>
        public int FrameDuration;

        /// <summary>
        /// If this is NOT Undefined, this very video resolution has a known and 
        /// supported aspect ratio associated with it.
        /// </summary>
        public MovieAspectRatio AspectRatio { get; set; }
    }

    /// <summary>
    /// The size and frame-duration limits for free-format output, as opposed to the fixed formats.
    /// </summary>
    public struct MovieWriterFreeVideoInfo
    {
        /// <summary>
        /// Gets or sets the minimum allowed width.
        /// </summary>
        public int MinWidth;

        /// <summary>
        /// Gets or sets the maximum allowed width.
        /// </summary>
        public int MaxWidth;

        /// <summary>
        /// Gets or sets the minimum allowed height.
        /// </summary>
        public int MinHeight;

        /// <summary>
        /// Gets or sets the maximum allowed height.
        /// </summary>
        public int MaxHeight;

        /// <summary>
        /// Gets or sets the minimum allowed frame duration.
        /// </summary>
        public int MinFrameDuration;

        /// <summary>
        /// Gets or sets the maximum allowed frame duration.
        /// </summary>
        public int MaxFrameDuration;

        /// <summary>
        /// Checks only the width: are the free format limits valid?
        /// </summary>
        public bool IsValid()
        {
            // Only the width limits are checked; the height and duration limits may hold any
            // values and still pass.
            if (MinWidth > MaxWidth || MaxWidth <= 0)
                return false;

            return true;
        }

        /// <summary>
        /// Clear the entire structure.
        /// </summary>
        public void Clear()
        {           
            // Resets only the width limits; the height and duration fields keep their values.
            SetInvalid();
        }

        /// <summary>
        /// Sets minimum and maximum width to an invalid state.
        /// </summary>
        public void SetInvalid()
        {
            // A zero MaxWidth makes IsValid return false.
            MinWidth = MaxWidth = 0;
        }
    }

    /// <summary>
    /// MovieWriterClassInfo contains all information about a movie writer class (i.e. one codec).
    /// </summary>
    public struct MovieWriterClassInfo
    {
        /// <summary>
        /// Describes one movie writer class, with its fixed formats and its free-format limits.
        /// </summary>
        public Guid ClsId;
        public string WriterType;
        public string DisplayName;
        public string SuggestedExtension;
        public List<MovieWriterVideoInfo> FixedFormats;
        public MovieWriterFreeVideoInfo FreeFormatLimits;

        /// <summary>
        /// FixedFormats becomes null, not empty, so readers must check for null before using it.
        /// </summary>
        public void Clear()
        {
            ClsId = Guid.Empty;
            WriterType = DisplayName = SuggestedExtension = null;
            FixedFormats = null;
            // FreeFormatLimits is a struct field, so this clears it in place.
            FreeFormatLimits.Clear();
        }
    }
}
