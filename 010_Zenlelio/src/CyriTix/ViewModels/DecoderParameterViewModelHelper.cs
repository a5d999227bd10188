/*
 * Reads and writes named raw decoder parameters kept in the metadata of the first pixel sub-block
 * of the current image in the assigned Viewer, and re-decodes the image after they change. Lookups
 * go through _GetDecoderParameters and _GetElementStorage, which search the root parameter storage
 * first and then a sub-storage at the path given to the constructor. SetValue only changes stored
 * values; a caller must then call Invalidate or InvalidateEx so the image is decoded again and its
 * document raises DataChanged. Every lookup yields nothing until Viewer is set, and
 * DecoderValuesChanged fires whenever the viewer's CurrentImageAccessor changes.
 */
using Zenlelio.Micro;
using System;
using System.ComponentModel;

using Zenlelio.Micro.Document;
using Zenlelio.Micro.Utilities;

namespace CyriTix.ViewModels
{
    /// <summary>
    /// This class helps view models which use the decoder parameters
    /// An Image View Model is necessary but can be "late" bound.
    /// </summary>
    public class DecoderParameterViewModelHelper
    {
        #region Data

        /// <summary>
        /// Runs _Worker_DoInvalidateDecodedData off the calling thread; one worker is reused, so
        /// only one asynchronous re-decode runs at a time.
        /// </summary>
        private BackgroundWorker backgroundHelper = new BackgroundWorker();
        private ImageViewModel imageView;
        /// <summary>
        /// Path of the sub-storage searched when a parameter is not a direct child of the root
        /// decoder parameter storage.
        /// </summary>
        private string processingStorageName;

        #endregion

        #region Constructor(s) and Destructore

        /// <summary>
        /// Default constructor
        /// </summary>
        public DecoderParameterViewModelHelper(string processingStorageName) {
            this.processingStorageName = processingStorageName;

            this.backgroundHelper.DoWork += _Worker_DoInvalidateDecodedData;
        }

        #endregion

        #region Event handler

        /// <summary>
        /// The following is triggered, if the parameters have changed and the 
        /// raw data has been re-decoded
        /// </summary>
        public event EventHandler DecoderValuesChanged;
        #endregion

        #region Instance Properties and Indexers

        public ImageViewModel Viewer {
            get {
                return this.imageView;
            }

            // Only one PropertyChanged subscription exists at a time: the old viewer is unhooked
            // before the new one is stored, and assigning the same viewer again removes and
            // re-adds the handler rather than doubling it.
            set {
                // Remove the current listener
                if (this.imageView != null) {
                    this.imageView.PropertyChanged -= _ImageView_PropertyChanged;
                }

                // Store the view
                this.imageView = value;

                // Add an event handler
                if (this.imageView != null) {
                    this.imageView.PropertyChanged -= _ImageView_PropertyChanged;
                    this.imageView.PropertyChanged += _ImageView_PropertyChanged;
                }
            }
        }
        #endregion

        #region Instance Methods


        public string GetValue(string parameterName) {
            // ProcessingMode is answered through NoProcessing first. When NoProcessing reads as
            // true the result is "None" whatever ProcessingMode holds; otherwise the stored
            // ProcessingMode value is returned.
            if (parameterName == "ProcessingMode") {
                Boolean forceMerging = PropertyConverter.GetBooleanFromString(_GetElementValue("NoProcessing"), true);
                if (forceMerging) {
                    return "None";
                }
            }
            IXStorage storage = this._GetElementStorage(parameterName);
            if (storage == null) {
                // An empty string means no image, no decoder parameters, or no element of that
                // name.
                return string.Empty;
            }

            return storage.Value.ToString();
        }

        public bool SetValue(string parameterName, string newParameterValue) {
            // Returns true when a stored value was changed, and false when nothing changed or the
            // parameter was not found.
            bool result = false;

            // ProcessingMode maps onto NoProcessing. "None" only sets NoProcessing to true and
            // returns that result. Any other mode sets NoProcessing to false and then also stores
            // the mode itself, with result keeping whether NoProcessing changed.
            if (parameterName == "ProcessingMode") {
                if (newParameterValue == "None") {
                    return SetValue("NoProcessing", "true");
                } else {

                    result = SetValue("NoProcessing", "false");
                }
            }

            IXStorage storage = this._GetElementStorage(parameterName);
            if (storage == null) {
                // A missing storage gives whether the NoProcessing write above changed a value.
                return result;
            }

            string originalValue = storage.Value;
            // The comparison is exact and case-sensitive, so "True" replacing "true" counts as a
            // change.
            if (originalValue == newParameterValue) {
                return result;
            }

            storage.SetValue(newParameterValue);
            return true;
        }

        public void Invalidate() {
            // A request made while the worker is busy is dropped, not queued.
            if (this.backgroundHelper.IsBusy) {
                return;
            }

            // Run the task
            this.backgroundHelper.RunWorkerAsync(null);
        }

        public void InvalidateEx(bool doAsync) {
            if (doAsync) {
                if (this.backgroundHelper.IsBusy) {
                    return;
                }
                this.backgroundHelper.RunWorkerAsync(null);
            }
            else {
                // With doAsync false the work runs on the calling thread and returns only after
                // decoding and the DataChanged event are done; null sender and arguments are fine
                // because the work method reads neither.
                _Worker_DoInvalidateDecodedData(null, null);
            }
        }
        #endregion

        #region Helper methods

        /// <summary>
        /// Returns the first suitable image sub block, which is the
        /// predecessor of an accessor
        /// </summary>
        /// <returns>The image sub block or null</returns>
        private ImageSubBlock _GetImageSubBlock() {
            if (this.imageView == null) {
                return null;
            }

            ImageAccessor accessor = this.imageView.CurrentImageAccessor;
            // An accessor without sub-blocks is treated like no image at all.
            if (accessor == null || accessor.GetSubBlocks().Count < 1) {
                return null;
            }

            return accessor.FirstPixelSubBlock;
        }

        /// <summary>
        /// Returns all existing image sub blocks
        /// sub block, which is the
        /// predecessor of an accessor
        /// </summary>
        /// <returns>The image sub block or null</returns>
        private ImageSubBlockCollection _GetImageSubBlocks() {
            if (this.imageView == null) {
                return null;
            }

            ImageAccessor accessor = this.imageView.CurrentImageAccessor;
            if (accessor == null || accessor.GetSubBlocks().Count < 1) {
                return null;
            }

            return accessor.GetSubBlocks();
        }

        // The name is confusing!
        // This method returns the storage or null
        // If the storage does not exist, the return value of the following method:
        // Storage Image.Metadata.DataSchema.RawDecoderParameters, will be null
        private IXStorage _GetDecoderParameters() {
            ImageSubBlock subBlock = this._GetImageSubBlock();
            if (subBlock == null) {
                return null;
            }

            // Metadata is read only after BeginImageMetadataAccess has been called on the
            // sub-block.
            subBlock.BeginImageMetadataAccess();
            return subBlock.Metadata.DataSchema.RawDecoderParameters;
        }

        /// <summary>
        /// Returns the storage of the named raw decoder parameter
        /// </summary>
        /// <param name="name">The name of the storage</param>
        /// <returns>The storage or null</returns>
        private IXStorage _GetElementStorage(string name) {
            IXStorage rootStorage = this._GetDecoderParameters();
            if (rootStorage == null) {
                return null;
            }

            // Direct children of the root win: a name present both there and under
            // processingStorageName resolves to the root element.
            IXStorage storage = rootStorage.GetElement(name);
            if (storage != null) {
                return storage;
            }

            IXStorage subStorage = rootStorage.FindPath(this.processingStorageName);
            if (subStorage == null) {
                return null;
            }

            storage = subStorage.GetElement(name);
            return storage;
        }

        /// <summary>
        /// Turns a missing element into an empty string, which GetValue then hands to the boolean
        /// parser for NoProcessing.
        /// </summary>
        private string _GetElementValue(string name) {
            var storage = _GetElementStorage(name);

            if (storage == null)
                return string.Empty;
            return storage.Value;
        }

        /// <summary>
        /// The work method that invalidates the decoded data
        /// </summary>
        private void _Worker_DoInvalidateDecodedData(object sender, DoWorkEventArgs e) {
            // Get the parameter storage
            IXStorage parameters = this._GetDecoderParameters();
            // Returns quietly when there is no viewer, image or parameter storage, so an early
            // Invalidate does nothing.
            if (parameters == null) {
                return;
            }

            ImageDocument doc = this.imageView.Data as ImageDocument;
            ImageAccessor accessor = doc != null ? doc.CreateAccessor() : null;
            // The current accessor's sub-blocks serve only as a check that an image is loaded; the
            // re-decode below works on a fresh accessor created from the document.
            ImageSubBlockCollection subBlocks = this._GetImageSubBlocks();
            if (doc == null || accessor == null || subBlocks == null) {
                return;
            }

            // Invalidate the decoding
            accessor.InvalidateDecodedData(parameters);

            // Force re-decoding in all sub blocks
            foreach (ImageSubBlock subBlock in accessor.GetSubBlocks()) {
                // Done for every sub-block before RecalculateBounds, which then runs over the
                // re-decoded data.
                subBlock.BeginImageDataAccess();
            }

            // Update the bounds
            doc.RecalculateBounds();

            // Now update the view, so that every change is visible
            doc.RaiseDataChanged(new DataChangedEventArgs(DataChangeHints.Bounds | DataChangeHints.Pixels));
        }

        /// <summary>
        /// Whenever the current image access changes, we'll assume that the
        /// actual decoded data has changed and fire an event
        /// </summary>
        private void _ImageView_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            // DecoderValuesChanged is raised only here, not by SetValue or by the re-decode;
            // listeners can then read the new image's parameters through GetValue.
            if (e.PropertyName == "CurrentImageAccessor") {
                if (this.DecoderValuesChanged != null) {
                    this.DecoderValuesChanged(this, EventArgs.Empty);
                }
            }
        }
        #endregion
    }
}
