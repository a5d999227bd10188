/*
 * Holds the movie export choices: output size, frame timing, resize and aspect mode, writer type,
 * dimension order, file prefix and the options of the chosen writer. Setting MovieWriterClsid to a
 * new value asks the writer factory for that writer and replaces ImageWriterOptions with its
 * default options, so options set earlier are lost. LoadFromXml reads each element, then rebuilds
 * writer options from the stored writer id and overlays any saved options. SaveToXml writes the
 * same element names, adding writer options as a child element only when present.
 */
using System;

namespace Zenlelio.Micro.Processing
{
    using Zenlelio.Micro.Interfaces;
    using Zenlelio.Micro.Utilities;

    public class MovieExportSettings : ExportBaseSettings, IXPersistable
    {
        private VideoFormatDeterminationMode videoFormatDeterminationMode;
        private Int32 width;
        private Int32 height;
        private Double frameDuration;

        // Not necessary to add a new property page to set this
        private MovieAspectRatio aspectRatio;  

        private MovieResizeMode resizeMode;
        
        private SourceFrameDurationMode sourceFrameDurationMode;
        private double sourceFrameDuration;
        private Guid movieWriterClsid;
        private string exportSequenceOrder;

        private ExportImageWriterOptions imgWriterOptions;

        private string prefix;

        /// <summary>
        /// Starts from SetDefaultCore, which applies the base defaults before this class's own.
        /// </summary>
        public MovieExportSettings()
        {
            SetDefaultCore();
        }

        /// <summary>
        /// Builds the copy through DeepCopyFrom; CloneCore relies on this constructor.
        /// </summary>
        public MovieExportSettings(MovieExportSettings other)
        {
            DeepCopyFrom(other);
        }
        
        public VideoFormatDeterminationMode VideoFormatDeterminationMode
        {
            get { return videoFormatDeterminationMode; }
            set { videoFormatDeterminationMode = value; }
        }

        public MovieResizeMode ResizeMode
        {
            get { return resizeMode; }
            set { resizeMode = value; }
        }

        public MovieAspectRatio AspectRatio
        {
            get { return aspectRatio; }
            set { aspectRatio = value; }
        }

        public Guid MovieWriterClsid
        {
            get { return movieWriterClsid; }

            // Work happens only when the id changes; assigning the same id keeps the current
            // options. A missing factory, or a writer the factory cannot create, sets
            // ImageWriterOptions to null.
            set
            {
                if (movieWriterClsid != value)
                {
                    movieWriterClsid = value;

                    ExportImageWriterFactory expImgWDictSvc = ExportImageWriterFactory.Instance;

                    ExportImageWriterOptions expImgWriterOptions = null;

                    if (expImgWDictSvc != null)
                    {
                        IExportImageWriter expImgWriter = expImgWDictSvc.CreateImageWriter(movieWriterClsid);

                        if (expImgWriter != null)
                        {
                            expImgWriterOptions = expImgWriter.GetOptions();
                        }
                    }

                    ImageWriterOptions = expImgWriterOptions;
                }
            }
        }

        public Int32 Height
        {
            get { return height; }
            set { height = value; }
        }

        public Int32 Width
        {
            get { return width; }
            set { width = value; }
        }

        public Double FrameDuration90kHz
        {
            get { return frameDuration; }
            set { frameDuration = value; }
        }

        public double SourceFrameDuration90kHz
        {
            get { return sourceFrameDuration;  }
            set { sourceFrameDuration = value;  }
        }
        public SourceFrameDurationMode SourceFrameDurationMode
        {
            get { return sourceFrameDurationMode; }
            set { sourceFrameDurationMode = value; }
        }

        public string ExportSequenceOrder
        {
            get { return exportSequenceOrder; }

            set { exportSequenceOrder = value; }
        }

        public ExportImageWriterOptions ImageWriterOptions
        {
            get { return imgWriterOptions; }
            set { imgWriterOptions = value; }
        }

        public string Prefix
        {
            get{ return prefix; }
            set { prefix = value; }
        }

        /// <summary>
        /// Writer options are cloned so the two instances never share one options object; the other
        /// fields are values or strings. Fields are written directly, so the MovieWriterClsid
        /// setter does not run and cannot reset the copied options.
        /// </summary>
        public void DeepCopyFrom(MovieExportSettings other)
        {
            this.width = other.width;
            this.height = other.height;
            frameDuration = other.frameDuration;
            aspectRatio = other.aspectRatio;
            resizeMode = other.resizeMode;

            movieWriterClsid = other.movieWriterClsid;
            sourceFrameDurationMode = other.sourceFrameDurationMode;
            sourceFrameDuration = other.sourceFrameDuration;
            exportSequenceOrder = other.exportSequenceOrder;
            videoFormatDeterminationMode = other.videoFormatDeterminationMode;

            // deep copy imgWriterOptions.
            imgWriterOptions = other.imgWriterOptions != null ? (ExportImageWriterOptions)other.imgWriterOptions.Clone() : null;

            prefix = other.prefix;
        }

        /// <summary>
        /// Sealed, so derived classes cannot change what SetDefault resets.
        /// </summary>
        public override sealed void SetDefault()
        {
            this.SetDefaultCore();
        }

        /// <summary>
        /// Sets members of this instance to default values.
        /// </summary>
        protected void SetDefaultCore()
        {
            // Base defaults run first, so the destination folder assigned below replaces any base
            // value.
            base.SetDefaultCore();

            // set up this instance's own defaults
            this.DestinationFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
            this.width = 720;
            this.height = 576;
            this.frameDuration = 18000;
            this.aspectRatio = MovieAspectRatio.SixteenByNine;
            this.resizeMode = MovieResizeMode.FitAll;
            this.sourceFrameDurationMode = SourceFrameDurationMode.OneToOne;
            this.sourceFrameDuration = 18000;
            // An empty writer id with null options means no writer is chosen yet; the fields are
            // set directly so the MovieWriterClsid setter is not triggered.
            this.movieWriterClsid = Guid.Empty;
            this.exportSequenceOrder = string.Empty;
            this.videoFormatDeterminationMode = VideoFormatDeterminationMode.DetermineFromImageDocument;
            this.imgWriterOptions = null;
            this.prefix = string.Empty;
        }

        protected override object CloneCore()
        {
            return new MovieExportSettings(this);
        }

        /// <summary>
        /// Element names used in XML; two of them are shortened forms, and changing any constant
        /// stops previously saved elements from being read.
        /// </summary>
        private static class IXPersistableNames
        {
            public const string ResizeMode = "ResizeMode";
            public const string AspectRatio = "AspectRatio";
            public const string MovieWriterClsid = "MovieWriterClsid";
            public const string Height = "Height";
            public const string Width = "Width";
            public const string FrameDuration90kHz = "FrameDuration90kHz";
            public const string SourceFrameDuration90kHz = "SourceFrameDuration90kHz";
            public const string SourceFrameDurationMode = "SourceFrameDurationMode";
            public const string ExportSequenceOrder = "ExportSeqOrder";
            public const string ExportImageWriterOptions = "ExportImageWriterOptions";
            public const string VideoFormatDeterminationMode = "VFDeterminationMode";
            public const string Prefix = "Prefix";
        }

        /// <summary>
        /// Base elements are read first. Each own read passes the current value as its fallback, so
        /// whatever the instance held before loading decides what missing elements become.
        /// </summary>
        public void LoadFromXml(IXStorage st)
        {
            BaseSettingsLoadFromXml(st);

            ResizeMode = st.GetConvertedElementValue(IXPersistableNames.ResizeMode, this.ResizeMode);
            AspectRatio = st.GetConvertedElementValue(IXPersistableNames.AspectRatio, this.AspectRatio);
            // Goes through the property setter, so a changed id already replaces
            // ImageWriterOptions with fresh defaults before the writer options are rebuilt below.
            MovieWriterClsid = st.GetConvertedElementValue(IXPersistableNames.MovieWriterClsid, this.movieWriterClsid);
            Height = st.GetElementValue(IXPersistableNames.Height, this.Height);
            Width = st.GetElementValue(IXPersistableNames.Width, this.Width);
            this.FrameDuration90kHz = st.GetElementValue(IXPersistableNames.FrameDuration90kHz, this.FrameDuration90kHz);
            this.SourceFrameDuration90kHz = st.GetElementValue (IXPersistableNames.SourceFrameDuration90kHz,
                                                                                                SourceFrameDuration90kHz);
            this.SourceFrameDurationMode = st.GetConvertedElementValue(IXPersistableNames.SourceFrameDurationMode,
                                                                                                SourceFrameDurationMode);
            this.ExportSequenceOrder = st.GetElementValue(IXPersistableNames.ExportSequenceOrder, ExportSequenceOrder);
            this.VideoFormatDeterminationMode = st.GetConvertedElementValue(IXPersistableNames.VideoFormatDeterminationMode,
                                                                                                VideoFormatDeterminationMode);
            this.Prefix = st.GetElementValue(IXPersistableNames.Prefix, this.Prefix);

            
            ExportImageWriterFactory expImgWDictSvc = ExportImageWriterFactory.Instance;
 
            // A fresh writer supplies default options, which the saved ExportImageWriterOptions
            // element then overrides. If no writer is created for the id, the options end up null
            // and any saved ones are dropped.
            IExportImageWriter expImgWriter = expImgWDictSvc.CreateImageWriter(MovieWriterClsid);

            ExportImageWriterOptions expImgWriterOptions = null;

            if (expImgWriter != null)
            {
                // creates default options
                expImgWriterOptions = expImgWriter.GetOptions();

                if (expImgWriterOptions != null)
                {
                    IXStorage expImgWOptStorage = st.GetElement(IXPersistableNames.ExportImageWriterOptions);
                    // override default options
                    if(expImgWOptStorage != null)
                    {
                        expImgWriterOptions.LoadFromXml(expImgWOptStorage);
                    }
                }
            }
          
            ImageWriterOptions = expImgWriterOptions;
        }

        /// <summary>
        /// Base settings are written first, then the own values, converted through
        /// PropertyConverter's invariant-string helpers where they are not already strings.
        /// </summary>
        public void SaveToXml(IXStorage st)
        {
            BaseSettingsSaveToXml(st);

            st.AddElementValue(IXPersistableNames.ResizeMode, PropertyConverter.GetInvariantStringFromEnum(ResizeMode));
            st.AddElementValue(IXPersistableNames.AspectRatio, PropertyConverter.GetInvariantStringFromEnum(AspectRatio));
            st.AddElementValue(IXPersistableNames.MovieWriterClsid, PropertyConverter.GetInvariantStringFromGuid(MovieWriterClsid));
            st.AddElementValue(IXPersistableNames.Height, PropertyConverter.GetInvariantStringFromInt32(Height));
            st.AddElementValue(IXPersistableNames.Width, PropertyConverter.GetInvariantStringFromInt32(Width));
            st.AddElementValue(IXPersistableNames.FrameDuration90kHz,  PropertyConverter.GetInvariantStringFromDouble (FrameDuration90kHz));
            st.AddElementValue(IXPersistableNames.SourceFrameDuration90kHz,  PropertyConverter.GetInvariantStringFromDouble(SourceFrameDuration90kHz));
            st.AddElementValue(IXPersistableNames.SourceFrameDurationMode,  PropertyConverter.GetInvariantStringFromEnum(SourceFrameDurationMode));
            st.AddElementValue(IXPersistableNames.ExportSequenceOrder,  ExportSequenceOrder);
            st.AddElementValue(IXPersistableNames.VideoFormatDeterminationMode,  PropertyConverter.GetInvariantStringFromEnum(VideoFormatDeterminationMode));
            st.AddElementValue(IXPersistableNames.Prefix, Prefix);
            // Nested only when options exist; on load, a missing element leaves the writer's
            // default options in place.
            if(ImageWriterOptions != null)
            {
                IXStorage expImgWOptStorage = st.AddElement(IXPersistableNames.ExportImageWriterOptions);
                ImageWriterOptions.SaveToXml(expImgWOptStorage);
            }            

        }

    }
}
