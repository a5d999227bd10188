using System.Collections.Generic;

namespace Zenlelio.Micro.Interfaces
{
    /// <summary>
    /// Options given to initialize
    /// </summary>
    public class MmfStorageManagerInitializeOptions
    {
        public enum AllocatorMode { Fat, Custom, Buddy };
        public enum KeepFilesMode { All, First, None };
        public enum Mode { PersistentMapping, OnDemandMapping };

        /// <summary>
        /// Always set in the constructor; the nullable marking only leads to the '!' below.
        /// </summary>
        private readonly Dictionary<string, object>? propBag;

        /// <summary>
        /// Construct with an empty bag
        /// </summary>
        public MmfStorageManagerInitializeOptions()
        {
            propBag = new Dictionary<string, object>();
        }

        /// <summary>
        /// Folder to use as storage
        /// </summary>
        public string? Folder { get; set; } = null;
        /// <summary>
        /// Zero is the default when no initial size is configured.
        /// </summary>
        public ulong InitialSize { get; set; } = 0;
        public Mode ModeOfOperation { get; set; }
        public AllocatorMode ModeOfAllocation { get; set; } = AllocatorMode.Fat;
        public KeepFilesMode FilesMode { get; set; }

        /// <summary>
        /// Keep live statistics of the allocated items: stored in the additional properties under
        /// this name (MmfStorageManagerInitializeOptionsPropBagKeys.LiveItemStatistics).
        /// </summary>
        public bool DoLiveItemStatistics
        {
            get { return this.propBag!.TryGetValue(nameof(DoLiveItemStatistics), out var o) && o is bool b && b; }
            set { this.propBag![nameof(DoLiveItemStatistics)] = value; }
        }

        /// <summary>
        /// Log every allocation: stored in the additional properties under this name
        /// (MmfStorageManagerInitializeOptionsPropBagKeys.LogAllocations).
        /// </summary>
        public bool LogAllocations
        {
            get { return this.propBag!.TryGetValue(nameof(LogAllocations), out var o) && o is bool b && b; }
            set { this.propBag![nameof(LogAllocations)] = value; }
        }

        /// <summary>
        /// Get / Set (already stored) additional properties
        /// </summary>
        public IDictionary<string, object> AdditionalPropertiesWrite => this.propBag!;

        /// <summary>
        /// Read-only view over the same dictionary as AdditionalPropertiesWrite, so writes show up
        /// here.
        /// </summary>
        public IReadOnlyDictionary<string, object> AdditionalProperties => this.propBag!;
    }
}
