/*
 * The sink of an acquisition's processing graph that writes the acquired sub-blocks into the
 * experiment's CZI file set (the storage helper's file, handed on in SetFileAndDocument). Each
 * block goes in as it arrives, through a task queue, in the compression the settings choose
 * (JPEG XR, lossless or at a quality level, or none); with split scenes every scene goes to a file
 * part of its own. Channel indices are mapped through MapChannelIndexDelegate where one is set.
 * With updates enabled the file is flushed after each block and readers of the shared image
 * information are told that the image has grown.
 */
using System;
using CyriTix;
using CyriTix.Codecs;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition.Processing
{
    [PlugIn(typeof(IProcessingFilter))]
    public class CziFileSinkFilter : SinkProcessingFilterBase
    {
        private readonly object fileLock = new object();

        private IZisRawFileSet file;

        private SharedImageInformation sharedImageInformation;

        public CziFileSinkFilter(string filterName)
            : base(filterName, new TaskQueueHelperLimitConcurrencyLevel<IProcessingItem>())
        {
            this.JpegXrQualityLevel = 100;
        }

        /// <summary>
        /// Every scene into a file part of its own.
        /// </summary>
        public bool IsSplitScenes { get; set; }

        /// <summary>
        /// Flush the file after each block and tell readers of the shared image information.
        /// </summary>
        public bool IsUpdateEnabled { get; set; }

        public bool IsCompressWithJpegXr { get; set; }

        public bool IsJpegXrLossless { get; set; }

        /// <summary>
        /// JPEG XR quality in percent, for lossy compression.
        /// </summary>
        public double JpegXrQualityLevel { get; set; }

        /// <summary>
        /// Maps the channel index of an acquired block to its index in the file.
        /// </summary>
        public Func<int, int> MapChannelIndexDelegate { get; set; }

        public void SetFileAndDocument(IZisRawFileSet file, ImageDocument document, SharedImageInformation sharedImageInformation)
        {
            lock (this.fileLock)
            {
                // The storage helper writes the document's metadata into the file itself.
                this.file = file;
                this.sharedImageInformation = sharedImageInformation;
            }
        }

        protected override void SinkDataItem(IProcessingItem dataItem)
        {
            ImageSubBlock block = dataItem.DataBlock;
            if (block == null)
            {
                return;
            }

            Func<int, int> mapChannelIndex = this.MapChannelIndexDelegate;
            if (mapChannelIndex != null && block.Bounds.ValidC)
            {
                block = block.ShallowClone();
                block.Bounds.StartC = mapChannelIndex(block.Bounds.StartC);
            }

            int filePart = this.IsSplitScenes && block.Bounds.ValidS ? block.Bounds.StartS : 0;
            ZisRawCompression compression = this.IsCompressWithJpegXr ? ZisRawCompression.JpegXrFile : ZisRawCompression.Uncompressed;
            int quality = this.IsJpegXrLossless ? 100 : (int)Math.Round(this.JpegXrQualityLevel);

            dataItem.Lock();
            try
            {
                lock (this.fileLock)
                {
                    if (this.file == null)
                    {
                        return;
                    }

                    this.file.AppendSubBlock(block, filePart, compression, false, quality);
                    if (this.IsUpdateEnabled)
                    {
                        this.file.Flush();
                        if (this.sharedImageInformation != null)
                        {
                            this.sharedImageInformation.NotifyImageStructureChanged();
                        }
                    }
                }
            }
            finally
            {
                dataItem.Unlock();
            }
        }

        protected override void StopCore(bool cancelPending)
        {
            base.StopCore(cancelPending);
            lock (this.fileLock)
            {
                if (this.file != null)
                {
                    this.file.Flush();
                }
            }
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            this.IsSplitScenes = st.GetAttributeValue("IsSplitScenes", this.IsSplitScenes);
            this.IsUpdateEnabled = st.GetAttributeValue("IsUpdateEnabled", this.IsUpdateEnabled);
            this.IsCompressWithJpegXr = st.GetAttributeValue("IsCompressWithJpegXr", this.IsCompressWithJpegXr);
            this.IsJpegXrLossless = st.GetAttributeValue("IsJpegXrLossless", this.IsJpegXrLossless);
            this.JpegXrQualityLevel = st.GetAttributeValue("JpegXrQualityLevel", this.JpegXrQualityLevel);
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            st.SetAttributeValue("IsSplitScenes", this.IsSplitScenes);
            st.SetAttributeValue("IsUpdateEnabled", this.IsUpdateEnabled);
            st.SetAttributeValue("IsCompressWithJpegXr", this.IsCompressWithJpegXr);
            st.SetAttributeValue("IsJpegXrLossless", this.IsJpegXrLossless);
            st.SetAttributeValue("JpegXrQualityLevel", this.JpegXrQualityLevel);
        }
    }
}
