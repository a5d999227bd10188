namespace Zenlelio.Micro.Diagnostics
{
    using System.Collections.Generic;

    /// <summary>
    /// LiveInfoCategories is a helper class that contains the default category names.
    /// </summary>
    public static class LiveInfoCategories
    {
        /// <summary>
        /// General items.
        /// </summary>
        public static readonly string General = "General";

        /// <summary>
        /// Imaging items.
        /// </summary>
        public static readonly string Imaging = "Imaging";

        /// <summary>
        /// Memory items.
        /// </summary>
        public static readonly string Memory = "Memory";

        /// <summary>
        /// Processing items.
        /// </summary>
        public static readonly string Processing = "Processing";
        
        /// <summary>
        /// Acquisition items.
        /// </summary>
        public static readonly string Acquisition = "Acquisition";

        /// <summary>
        /// Online processing items.
        /// </summary>
        public static readonly string OnlineProcessing = "OnlineProcessing";

        /// <summary>
        /// Camera items.
        /// </summary>
        public static readonly string Camera = "Camera";

        #region Inner helper classes

        /// <summary>
        /// Counters helper class for the general counter category.
        /// </summary>
        public static class GeneralCounters
        {
            /// <summary>
            /// # Events
            /// </summary>
            public static readonly string NumEvents = "# Events";

            /// <summary>
            /// GlobalMutexWaitTicks
            /// </summary>
            public static readonly string GlobalMutexWaitTicks = "Global Mutex Wait ticks";

            /// <summary>
            /// Network File Lock Wait ticks.
            /// </summary>
            public static readonly string NetworkFileLockWaitTicks = "Network File Lock Wait ticks";
        }

        /// <summary>
        /// Counters helper class for the imaging counter category.
        /// </summary>
        public static class ImagingCounters
        {
            /// <summary>
            /// # SubBlockCollection caching.
            /// </summary>
            public static readonly string NumSubBlockCollectionCaching = "# SubBlockCollection caching";

            /// <summary>
            /// SubBlockCollection caching ticks.
            /// </summary>
            public static readonly string SubBlockCollectionCachingTicks = "SubBlockCollection caching ticks";

            /// <summary>
            /// # SubsetRetrieval.
            /// </summary>
            public static readonly string NumSubsetRetrieval = "# SubsetRetrieval";

            /// <summary>
            /// SubsetRetrieval ticks.
            /// </summary>
            public static readonly string SubsetRetrievalTicks = "SubsetRetrieval ticks";

            /// <summary>
            /// CZI Bytes written.
            /// </summary>
            public static readonly string CziBytesWritten = "CZI Bytes written";

            /// <summary>
            /// CZI Bytes read.
            /// </summary>
            public static readonly string CziBytesRead = "CZI Bytes read";

            /// <summary>
            /// # CreateBitmapSource.
            /// </summary>
            public static readonly string NumCreateBitmapSource = "# CreateBitmapSource";

            /// <summary>
            /// CreateBitmapSource ticks.
            /// </summary>
            public static readonly string CreateBitmapSourceTicks = "CreateBitmapSource ticks";
        }

        /// <summary>
        /// Counters helper class for the acquisition counter category.
        /// </summary>
        public static class AcquisitionCounters
        {
            /// <summary>
            /// # queued client requests
            /// </summary>
            public static readonly string NumQueuedClientRequests = "# queued client requests";

            /// <summary>
            /// # queued client responses
            /// </summary>
            public static readonly string NumQueuedClientResponses = "# queued client responses";

            /// <summary>
            /// # queued server requests
            /// </summary>
            public static readonly string NumQueuedServerRequests = "# queued server requests";

            /// <summary>
            /// # queued server responses
            /// </summary>
            public static readonly string NumQueuedServerResponses = "# queued server responses";
        }

        /// <summary>
        /// Counters helper class for the memory counter category.
        /// </summary>
        public static class MemoryCounters
        {
            /// <summary>
            /// Swapped out Bytes.
            /// </summary>
            public static readonly string SwappedOutBytes = "Swapped out Bytes";

            /// <summary>
            /// # of Swap out requests.
            /// </summary>
            public static readonly string NumSwapOut = "# of Swap out requests";

            /// <summary>
            /// Swap out - ticks.
            /// </summary>
            public static readonly string SwapOutTicks = "Swap out - ticks";

            /// <summary>
            /// # Global memory handles.
            /// </summary>
            public static readonly string NumGlobalHandles = "# Global memory handles";

            /// <summary>
            /// Global Handle bytes allocated.
            /// </summary>
            public static readonly string GlobalHandleBytes = "Global Handle bytes allocated";

            /// <summary>
            /// # Fixed managed (GC) handles.
            /// </summary>
            public static readonly string NumFixedHandles = "# Fixed managed (GC) handles";

            /// <summary>
            /// Fixed managed bytes.
            /// </summary>
            public static readonly string FixedHandleBytes = "Fixed managed bytes";

            /// <summary>
            /// #SubBlocks in SwapOut Dictionary
            /// </summary>
            public static readonly string SubBlockSwapOutServiceDictionarySize = "#SubBlocks in SwapOut Dictionary";
        }

        /// <summary>
        ///  Counters helper class for the processing counter category.
        /// </summary>
        public static class ProcessingCounters
        {
            /// <summary>
            /// # processing function calls
            /// </summary>
            public static readonly string NumFunctionCalls = "# processing function calls";

            /// <summary>
            /// Total Proc. Function ticks
            /// </summary>
            public static readonly string FunctionCallTicks = "Total Proc. Function ticks";

            /// <summary>
            /// # Processing Items.
            /// </summary>
            public static readonly string ProcessingItemsCount = "# Processing Items";

            /// <summary>
            /// Processing Items data size (bytes).
            /// </summary>
            public static readonly string ProcessingItemsDataSize = "Processing Items data size (bytes)";
        }

        /// <summary>
        /// Counters helper class for the online processing category.
        /// </summary>
        public static class OnlineProcessingCounters
        {
            /// <summary>
            /// # of PIs held by stitcher (N-Maintainer)
            /// </summary>
            public static readonly string Stitcher2NumberOfItemsHeldNeighborhoodM = "# of PIs held by stitcher (N-Maintainer)";

            /// <summary>
            /// # of PIs held by stitcher (C-Maintainer)
            /// </summary>
            public static readonly string Stitcher2NumberOfItemsHeldCorrelationM = "# of PIs held by stitcher (C-Maintainer)";

            /// <summary>
            /// # if PIs held by stitcher (OffRef-Maintainer) 
            /// </summary>
            public static readonly string Stitcher2NumberOfItemsHeldOffRefPlaneM = "# if PIs held by stitcher (OffRef-Maintainer)";

            /// <summary>
            /// # of layer0-PIs received
            /// </summary>
            public static readonly string PyramidizerNumberOfLayer0ItemsReceived = "# of layer0-PIs received";

            /// <summary>
            /// # of PIs held by pyramidizer (layer0)
            /// </summary>
            public static readonly string PyramidizerNumberOfItemsHeldLayer0 = "# of PIs held by pyramidizer (layer0)";

            /// <summary>
            /// # of distinct layer0-PIs held by pyramid
            /// </summary>
            public static readonly string PyramidizerNumberOfDistinctItemsHeldLayer0 = "# of distinct layer0-PIs held by pyramid";

            /// <summary>
            /// # of items in flight (layer0)
            /// </summary>
            public static readonly string PyramidizerNumberOfItemsInFlightLayer0 = "# of items in flight (layer0)";

            /// <summary>
            /// CziFileSinkCompressor Outgoing Data (bytes/s)
            /// </summary>
            public static readonly string CompressionThroughput = "CziFileSinkCompressor Outgoing Data (bytes/s)";

            /// <summary>
            /// CziFileSinkCompressor Compression Ratio (%)
            /// </summary>
            public static readonly string CompressionRatio = "CziFileSinkCompressor Compression Ratio (%)";

            /// <summary>
            /// # of items in flight (Czi-Filesink)
            /// </summary>
            public static readonly string CziFileSinkNumberOfItemsInFlight = "# of items in flight (Czi-Filesink)";

            /// <summary>
            /// # of items in buffer (Czi-Filesink)
            /// </summary>
            public static readonly string CziFileSinkNumberOfItemsInBuffer = "# of items in buffer (Czi-Filesink)";

            /// <summary>
            /// mean time for append [ms] (Czi-Filesink)
            /// </summary>
            public static readonly string CziFileSinkMeanTimeForAppendingItem = "mean time for append [ms] (Czi-Filesink)";

            /// <summary>
            /// mean time for flush [ms] (Czi-Filesink)
            /// </summary>
            public static readonly string CziFileSinkMeanTimeForFlushingItem = "mean time for flush [ms] (Czi-Filesink)";

            /// <summary>
            /// mean time for encoding [ms] (Filesink)
            /// </summary>
            public static readonly string CziFileSinkMeanTimeForEncodingItem = "mean time for encoding [ms] (Filesink)";
            
            /// <summary>
            /// mean time for setData [ms] (Filesink)
            /// </summary>
            public static readonly string CziFileSinkMeanTimeForSetDataItem = "mean time for setData [ms] (Filesink)";
            
            /// <summary>
            /// datarate setData [byte/s] (Filesink)
            /// </summary>
            public static readonly string CziFileSinkDataRateForSetDataItem = "datarate setData [byte/s] (Filesink)";
            
            /// <summary>
            /// # of open subblocks (Filesink)
            /// </summary>
            public static readonly string CziFileSinkNumberOfOpenSubBlocks = "# of open subblocks (Filesink)";

            /// <summary>
            /// data-rate (moving av. 10s) [bytes/s]
            /// </summary>
            public static readonly string CziFileSinkDataWriteRateMovingAverage = "data-rate (moving av. 10s) [bytes/s]";

            /// <summary>
            /// data-rate (overall) [bytes/s]
            /// </summary>
            public static readonly string CziFileSinkDataWriteRateOverall = "data-rate (overall) [bytes/s]";

            /// <summary>
            /// # of items in flight (Preview)
            /// </summary>
            public static readonly string PreviewFileSinkNumberOfItemsInFlight = "# of items in flight (Preview)";

            /// <summary>
            /// # of items in buffer (Preview)
            /// </summary>
            public static readonly string PreviewFileSinkNumberOfItemsInBuffer = "# of items in buffer (Preview)";

            /// <summary>
            /// mean time for append [ms] (Preview)
            /// </summary>
            public static readonly string PreviewFileSinkMeanTimeForAppendingItem = "mean time for append [ms] (Preview)";

            /// <summary>
            /// mean time for flush [ms] (Preview)
            /// </summary>
            public static readonly string PreviewFileSinkMeanTimeForFlushingItem = "mean time for flush [ms] (Preview)";

            /// <summary>
            /// mean time for encoding [ms] (Preview)
            /// </summary>
            public static readonly string PreviewFileSinkMeanTimeForEncodingItem = "mean time for encoding [ms] (Preview)";

            /// <summary>
            /// mean time for setData [ms] (Preview)
            /// </summary>
            public static readonly string PreviewFileSinkMeanTimeForSetDataItem = "mean time for setData [ms] (Preview)";

            /// <summary>
            /// datarate setData [byte/s] (Preview)
            /// </summary>
            public static readonly string PreviewFileSinkDataRateForSetDataItem = "datarate setData [byte/s] (Preview)";

            /// <summary>
            /// # of open subblocks (Preview)
            /// </summary>
            public static readonly string PreviewFileSinkNumberOfOpenSubBlocks = "# of open subblocks (Preview)";

            /// <summary>
            /// # bounds buffer (FullFrameAggregator)
            /// </summary>
            public static readonly string FullFrameAggregatorNumberOfItemsInBoundsBuffer = "# bounds buffer (FullFrameAggregator)";

            /// <summary>
            /// # timer buffer (FullFrameAggregator)
            /// </summary>
            public static readonly string FullFrameAggregatorNumberOfItemsInTimerBuffer = "# timer buffer (FullFrameAggregator)";

            /// <summary>
            /// # open tasks in ItemAggregator
            /// </summary>
            public static readonly string ItemAggregatorNumberTasks = "# open tasks in ItemAggregator";

            /// <summary>
            /// # requests (ProcessingGraphHelper)
            /// </summary>
            public static readonly string NumberOfImageAvailableRequests = "# requests (ProcessingGraphHelper)";
        }

        #endregion
    }
}
