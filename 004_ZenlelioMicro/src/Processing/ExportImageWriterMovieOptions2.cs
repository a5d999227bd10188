/*
 * The options every movie writer shares: frame size, frame duration in 90 kHz units and how a frame
 * is fitted into that size. SetFrom takes them over from the movie export settings; Clone copies them.
 * Each value is persisted under its own element, and a missing element keeps the current value.
 */
namespace Zenlelio.Micro.Processing
{
    using System;
    using Zenlelio.Micro;
    using Zenlelio.Micro.Interfaces;
    using Zenlelio.Micro.Utilities;

    /// <summary>
    /// Options for writing movie files.
    /// </summary>
    public class ExportImageWriterMovieOptions2 : ExportImageWriterOptions
    {
        /// <summary>
        /// Width and height start at 0 until they are set, loaded or copied.
        /// </summary>
        private int width;
        private int height;
        /// <summary>
        /// For example, 3000 units make 1/30 s a frame, which is 30 frames per second.
        /// </summary>
        private double frameDuration90kHz;
        /// <summary>
        /// FitAll is kept when neither SetFrom, a setter nor a stored ResizeMode element changes
        /// it.
        /// </summary>
        private MovieResizeMode resizeMode = MovieResizeMode.FitAll;

        public ExportImageWriterMovieOptions2()
        {
        }

        /// <summary>
        /// Copies only the four fields of this class. It assigns them directly, so no change
        /// notification fires; base-class state and a derived Quality are not taken over here.
        /// </summary>
        public ExportImageWriterMovieOptions2(ExportImageWriterMovieOptions2 other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            this.width = other.width;
            this.height = other.height;
            this.frameDuration90kHz = other.frameDuration90kHz;
            this.resizeMode = other.resizeMode;
        }

        public int Width
        {
            get { return this.width; }
            set
            {
                // The comparison before assigning means NotifyPropertyChanged fires only on a real
                // change, so setting the same value is silent.
                if (this.width != value)
                {
                    this.width = value;
                    this.NotifyPropertyChanged("Width");
                }
            }
        }

        public int Height
        {
            get { return this.height; }
            set
            {
                if (this.height != value)
                {
                    this.height = value;
                    this.NotifyPropertyChanged("Height");
                }
            }
        }

        /// <summary>
        /// The duration of one frame in units of 1/90000 s.
        /// </summary>
        public double FrameDuration90kHz
        {
            get { return this.frameDuration90kHz; }
            set
            {
                // An exact double comparison: NaN never equals itself, so setting NaN notifies
                // every time.
                if (this.frameDuration90kHz != value)
                {
                    this.frameDuration90kHz = value;
                    this.NotifyPropertyChanged("FrameDuration90kHz");
                }
            }
        }

        public MovieResizeMode ResizeMode
        {
            get { return this.resizeMode; }
            set
            {
                if (this.resizeMode != value)
                {
                    this.resizeMode = value;
                    this.NotifyPropertyChanged("ResizeMode");
                }
            }
        }

        /// <summary>
        /// Takes over the frame size, frame duration and resize mode of the export settings.
        /// </summary>
        public void SetFrom(MovieExportSettings settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }

            // Goes through the setters, so each value that differs raises its own notification, in
            // the order Width, Height, FrameDuration90kHz, ResizeMode.
            this.Width = settings.Width;
            this.Height = settings.Height;
            this.FrameDuration90kHz = settings.FrameDuration90kHz;
            this.ResizeMode = settings.ResizeMode;
        }

        #region IXPersistable

        /// <summary>
        /// These names are the stored element names; renaming one means a value saved under the old
        /// name is no longer found, and loading then keeps the current value.
        /// </summary>
        private static class IXPersistableNames
        {
            public const string Width = "Width";
            public const string Height = "Height";
            public const string FrameDuration90kHz = "FrameDuration90kHz";
            public const string ResizeMode = "ResizeMode";
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            // Each read passes the current value as the fallback, so a missing element leaves it
            // unchanged; assigning through the setters raises notifications for values that
            // differ.
            this.Width = st.GetElementValue(IXPersistableNames.Width, this.Width);
            this.Height = st.GetElementValue(IXPersistableNames.Height, this.Height);
            this.FrameDuration90kHz = st.GetElementValue(IXPersistableNames.FrameDuration90kHz, this.FrameDuration90kHz);
            // The enum is read with the converting getter, the counterpart of the enum string that
            // SaveToXmlCore writes.
            this.ResizeMode = st.GetConvertedElementValue(IXPersistableNames.ResizeMode, this.ResizeMode);
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            // Every value is written as a string from PropertyConverter, under the same element
            // names that LoadFromXmlCore reads.
            st.AddElementValue(IXPersistableNames.Width, PropertyConverter.GetInvariantStringFromInt32(this.Width));
            st.AddElementValue(IXPersistableNames.Height, PropertyConverter.GetInvariantStringFromInt32(this.Height));
            st.AddElementValue(IXPersistableNames.FrameDuration90kHz, PropertyConverter.GetInvariantStringFromDouble(this.FrameDuration90kHz));
            st.AddElementValue(IXPersistableNames.ResizeMode, PropertyConverter.GetInvariantStringFromEnum(this.ResizeMode));
        }

        #endregion
    }
}
