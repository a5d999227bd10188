namespace Zenlelio.Micro.Metadata {
    using System;
    using System.Collections.Generic;

    using CyriTix;
    using CyriTix.View;

    //-------------------------------------------------------------------------
    internal class HardwareDataHelper {
        public const string MagnificationName        = "Magnification";
        public const string NumericalApertureName    = "NumericalAperture";
        public const string ImmersionsName           = "Immersions";
        public const string WorkingDistanceName      = "WorkingDistance";
        public const string PinholeSizeName          = "PinholeSize";
        public const string DepthOfFieldName         = "DepthOfField";
        public const string ContrastMethodName       = "ObjectiveContrastMethod";
        public const string LSMScanningMode          = "ScanningMode";
        public const string LSMZoom                  = "Zoom";
        public const string LSMRotation              = "Rotation";
        public const string LSMPixelPeriod           = "PixelTime";
        public const string LSMDetectorType          = "DetectorType";

        /// <summary>
        /// Node every storage lookup starts from; null leaves all Get/Open methods returning null.
        /// </summary>
        private ImageMetadataNodeStore imageNode;          // Pointer to the metadata node
        /// <summary>
        /// -1 means the whole image; 0 or more selects that channel. ChannelSetting and the dye
        /// properties treat -1 as channel 0.
        /// </summary>
        private int channelIndex = -1;                     // Am I on the C-axis (e.g. 2) or on the whole?

        /// <summary>
        /// These caches are only cleared by ResetCachedStorages, which the ImageNode and
        /// ChannelIndex setters and Reinitialize call. Changing the metadata tree behind this
        /// helper's back leaves them stale.
        /// </summary>
        private ChannelSetting channelSetting;             // Cached ChannelSetting
        private IXStorage hardwareSettingStorage;          // Cached HardwareSetting/Storage
        private IXStorage microscopeStorage;               // Cached HardwareSetting/Microscope node
        private IXStorage objectiveStorage;                // Cached HardwareSetting objective storage
        private IXStorage optovarStorage;                  // Cached HardwareSetting optovar storage
        private IXStorage condenserContrastStorage;        // Cached HardwareSetting contrast storage
        private IXStorage reflectorStorage;                // Cached HardwareSetting/ReflectorChanger
        private IXStorage cameraStorage;                   // Cached HardwareSetting/Camera
        private IXStorage cameraAdapterStorage;            // Cached HardwareSetting/CameraAdapter
        private IXStorage lsmStorage;                      // Cached HardwareSetting/LSM
        private IXStorage condenserStorage;                // Cached HardwareSetting condenser storage
        private IXStorage eyePieceStorage;                 // Cached HardwareSetting eyepiece storage
        private IXStorage experimentStorage;               // Cached Experiment storage

        // Data not stored in the ImageMetadataNodeStore are not cached.

        private System.WeakReference imageDocumentReference;


        /// <summary>
        /// No node and no document: every Get returns null and every Open returns null until
        /// ImageNode is set.
        /// </summary>
        public HardwareDataHelper() {
        }

        public HardwareDataHelper(ImageMetadataNodeStore node) {
            this.imageNode = node;
        }

        public HardwareDataHelper(ImageMetadataNodeStore node, int channelIndex) {
            this.imageNode = node;
            this.channelIndex = channelIndex;
        }

        /// <summary>
        /// Reinitialize sets the fields directly, so the cache reset happens only once.
        /// </summary>
        public HardwareDataHelper(ImageDocument imageDocument, int channelIndex = -1) {
            Reinitialize(imageDocument, channelIndex);
        }

        public ImageMetadataNodeStore ImageNode {
            get {
                return this.imageNode;
            }

            set {
                // Reset before assigning so no storage from the old node survives.
                ResetCachedStorages();
                this.imageNode = value;
            }
        }

        public int ChannelIndex {
            get {
                return this.channelIndex;
            }

            set {
                ResetCachedStorages();
                this.channelIndex = value;
            }
        }

        public ChannelSetting ChannelSetting {
            get {
                if (this.channelSetting != null) {
                    return this.channelSetting;
                }

                // For the channelIndex use -1 or 0 since we refer only to the single image here:
                int docChannelIndex = (this.channelIndex >= 0) ? this.channelIndex : 0;

                this.channelSetting = GetChannelSetting(docChannelIndex);

                return this.channelSetting;
            }
        }

        public bool HasMicroscopeName {
            get {
                var microscopeNode = GetMicroscopeStorage();
                // Either the Name attribute or a Model element counts, matching the order
                // MicroscopeName reads them in.
                var hasName = (microscopeNode != null && (microscopeNode.HasAttribute("Name") || microscopeNode.HasElement("Model")));
                return hasName;
            }
        }

        public string MicroscopeName {
            get {
                var retVal = string.Empty;

                var microscopeNode = GetMicroscopeStorage();
                if (microscopeNode != null) {
                    // Name wins over Model when both exist; the setter writes only Name, so a
                    // written name always takes precedence.
                    if (microscopeNode.HasAttribute("Name")) {
                        return microscopeNode.GetAttributeValue("Name", retVal);
                    }
                    if (microscopeNode.HasElement("Model")) {
                        return microscopeNode.GetElementValue("Model", retVal);
                    }
                }

                return retVal;
            }

            set {
                // Open creates HardwareSetting/Microscope if absent; the value is silently dropped
                // only when there is no image node.
                var microscopeNode = OpenMicroscopeStorage();
                if (microscopeNode != null) {
                    microscopeNode.SetAttributeValue("Name", value);
                }
            }
        }

        public bool HasObjectiveName {
            get {
                var objectiveNode = GetObjectiveStorage();
                var hasName = (objectiveNode != null && (objectiveNode.HasAttribute("Name") || objectiveNode.HasElement("Model")));
                return hasName;
            }
        }

        public string ObjectiveName {
            get {
                var retVal = string.Empty;

                var objectiveNode = GetObjectiveStorage();
                if (objectiveNode != null) {
                    if (objectiveNode.HasAttribute("Name")) {
                        return objectiveNode.GetAttributeValue("Name", retVal);
                    }
                    if (objectiveNode.HasElement("Model")) {
                        return objectiveNode.GetElementValue("Model", retVal);
                    }
                }

                return retVal;
            }

            set {
                var objectiveNode = OpenObjectiveStorage();
                if (objectiveNode != null) {
                    objectiveNode.SetAttributeValue("Name", value);
                }
            }
        }


        public bool HasDepthOfField {
            get {
                bool hasDOF = false;
                var eyePieceNode = GetEyePieceStorage();
                if (eyePieceNode != null) {
                    var dof = eyePieceNode.GetElementValue(DepthOfFieldName, double.NaN);
                    // Zero or negative values count as absent, same rule as in DepthOfField.
                    hasDOF = (!double.IsNaN(dof) && dof > 0);
                }

                // Falls back to the objective because DepthOfField can compute a value from its
                // numerical aperture.
                if (!hasDOF) {
                    var objectiveNode = GetObjectiveStorage();
                    if (objectiveNode != null) {
                        var na = objectiveNode.GetElementValue(NumericalApertureName, double.NaN);
                        hasDOF = (!double.IsNaN(na) && na > 0);
                    }
                }

                return hasDOF;
            }
        }

        /// <summary>
        /// Eyepiece value wins when positive; otherwise derived from the objective NA; NaN if
        /// neither is usable.
        /// </summary>
        public double DepthOfField {
            get {
                var eyePieceNode = GetEyePieceStorage();
                if (eyePieceNode != null) {
                    double dof = eyePieceNode.GetElementValue(DepthOfFieldName, double.NaN);
                    if (!double.IsNaN(dof) && dof > 0) {
                        return dof;
                    }
                }

                var objectiveNode = GetObjectiveStorage();
                if (objectiveNode != null) {
                    double objNA = objectiveNode.GetElementValue(NumericalApertureName, double.NaN);
                    if (!double.IsNaN(objNA) && objNA > 0) {
                        // Computed as 0.55 / NA², e.g. NA 0.5 gives 0.55 / 0.25 = 2.2.
                        double dof = 0.55 / (objNA * objNA);
                        return dof;
                    }
                }

                return double.NaN;
            }
        }

        public bool HasEmission {
            get {
                // Dye is stored in the DisplaySetting - ChannelSettings in ImageDocument.Metadata:
                var docChannelIndex = (this.channelIndex >= 0) ? this.channelIndex : 0;

                var channelSetting = GetChannelSetting(docChannelIndex);

                var emission = GetEmission(channelSetting);

                // GetEmission turns a missing setting and a non-positive maximum into NaN, so both
                // read as absent.
                return !double.IsNaN(emission);
            }
        }

        public double Emission {
            get {
                return GetEmission(this.ChannelSetting);
            }
        }

        public bool HasExcitation {
            get {
                // Dye is stored in the DisplaySetting - ChannelSettings in ImageDocument.Metadata:
                var docChannelIndex = (this.channelIndex >= 0) ? this.channelIndex : 0;

                var channelSetting = GetChannelSetting(docChannelIndex);

                var excitation = GetExcitation(channelSetting);

                return !double.IsNaN(excitation);
            }
        }

        public double Excitation {
            get {
                return GetExcitation(this.ChannelSetting);
            }
        }

        /// <summary>
        /// Reinitialize this HardwareDataHelper based on the given imageDocument and an optional channelIndex.
        /// </summary>
        /// <param name="imageDocument">Source image document</param>
        /// <param name="channelIndex">Optional index of channel</param>
        ///
        public void Reinitialize(ImageDocument imageDocument, int channelIndex = -1) {
            // Cache reset and document reference cleared first so that an early return on null
            // leaves no stale state.
            ResetCachedStorages();
            this.imageDocumentReference = null;

            if (imageDocument == null) {
                // Goes through the setters, which reset caches again; harmless but keeps both
                // fields consistent.
                this.ImageNode = null;
                this.ChannelIndex = -1;
                return;
            }

            this.imageDocumentReference = new WeakReference(imageDocument);

            if (channelIndex < 0) {
                // Assigns fields directly to avoid the setters' second cache reset.
                this.imageNode = imageDocument.Metadata;
                this.channelIndex = -1;
            }
            else {
                var subsetBounds = new SubsetBounds();
                subsetBounds.StartC = channelIndex;
                // Only StartC is set, so the lookup is for the node whose C-start matches; other
                // dimensions are left at their defaults.
                var nodeColl = imageDocument.Metadata.MetadataNodes.GetExactSubset(subsetBounds);
                if (nodeColl != null && nodeColl.Count > 0) {
                    this.imageNode = nodeColl[0];
                }
                else {
                    // No per-channel node: use the document-wide metadata so lookups still find
                    // hardware settings.
                    this.imageNode = imageDocument.Metadata;
                }

                this.channelIndex = channelIndex;
            }
        }

        /// <summary>
        /// Gets an enumerable list of ImageMetadataNodeStores, one of each channel
        /// of the source image. If there are no channels in the source image, it will
        /// return an enumerable list with one member.
        /// </summary>
        /// <returns>A list of ImageMetadataNodeStores, one for each channel in the source image.</returns>
        ///
        public List<ImageMetadataNodeStore> GetChannelImageNodes() {
            var retVal = new List<ImageMetadataNodeStore>();

            if (this.imageDocumentReference != null && this.imageDocumentReference.Target is ImageDocument) {
                var imageDocument = (ImageDocument)this.imageDocumentReference.Target;
                var startChannel = 0;
                // Loop runs from channel 0, not from Bounds.StartC, up to the last channel; e.g.
                // StartC 0 and SizeC 3 gives channels 0 to 2.
                var endChannel   = imageDocument.Bounds.StartC + imageDocument.Bounds.SizeC - 1;
                var subsetBounds = new SubsetBounds();
                subsetBounds.SizeC = 1;

                // Each channel gets one entry, either its own node or the whole-document metadata
                // as fallback, so the list length equals the channel count.
                for (subsetBounds.StartC = startChannel; subsetBounds.StartC <= endChannel; ++subsetBounds.StartC) {
                    var nodeColl = imageDocument.Metadata.MetadataNodes.GetExactSubset(subsetBounds);
                    if (nodeColl != null && nodeColl.Count > 0) {
                        retVal.Add(nodeColl[0]);
                    }
                    else {
                        retVal.Add(imageDocument.Metadata);
                    }
                }
            }

            // Also covers a collected document or one with SizeC of zero, so callers never get an
            // empty list.
            if (retVal.Count == 0) { // We still want something to work with.
                var node = new ImageMetadataNodeStore();
                retVal.Add(node);
            }

            return retVal;
        }

        /// <summary>
        /// Gets the IXStorage that represents the hardware setting node in the
        /// image metadata store. This returns a cached reference that becomes invalid
        /// if the image document becomes invalidated.
        /// </summary>
        /// <returns></returns>
        ///
        public IXStorage GetHardwareSettingStorage() {
            // Get only returns an existing storage; HasHardwareSettingStorage is checked so
            // reading does not create the node.
            if (this.hardwareSettingStorage == null && this.imageNode != null && this.imageNode.HasHardwareSettingStorage) {
                this.hardwareSettingStorage = this.imageNode.HardwareSettingStorage;
            }

            return this.hardwareSettingStorage;
        }

        /// <summary>
        /// Opens the IXStorage that represents the hardware setting node in the
        /// image metadata store. This returns a cached reference that becomes invalid
        /// if the image document becomes invalidated.
        /// </summary>
        /// <returns></returns>
        ///
        public IXStorage OpenHardwareSettingStorage() {
            // Unlike Get, this reads HardwareSettingStorage without the existence check, which is
            // how Open variants obtain a writable node.
            if (this.hardwareSettingStorage == null && this.imageNode != null) {
                this.hardwareSettingStorage = this.imageNode.HardwareSettingStorage;
            }

            return this.hardwareSettingStorage;
        }

        /// <summary>
        /// Gets the IXStorage that represents the microscope node in the metadata
        /// store. This returns a cached reference that becomes invalid when the
        /// image document becomes invalidated.
        /// </summary>
        /// <returns></returns>
        ///
        public IXStorage GetMicroscopeStorage() {
            // A null result is not cached, so a later call retries after Open has created the
            // node.
            if (this.microscopeStorage == null) {
                IXStorage storage = GetHardwareSettingStorage();
                if (storage != null) {
                    this.microscopeStorage = storage.GetElement("Microscope");
                }
            }

            return this.microscopeStorage;
        }

        /// <summary>
        /// Opens the IXStorage that represents the microscope node in the metadata
        /// store. This returns a cached reference that becomes invalid when the
        /// image document becomes invalidated.
        /// </summary>
        /// <returns></returns>
        ///
        public IXStorage OpenMicroscopeStorage() {
            var storage = GetMicroscopeStorage();
            if (storage != null) {
                return storage;
            }

            // Open path: creates HardwareSetting and then the Microscope element when Get found
            // nothing.
            var hardwareSetting = OpenHardwareSettingStorage();
            if (hardwareSetting != null) {
                this.microscopeStorage = hardwareSetting.OpenElement("Microscope");
            }

            return this.microscopeStorage;
        }

        /// <summary>
        /// Gets the IXStorage that represents the objective node in the metadata
        /// store. This returns a cached reference that becomes invalid when the
        /// image document becomes invalidated.
        /// </summary>
        /// <returns></returns>
        ///
        public IXStorage GetObjectiveStorage() {
            if (this.objectiveStorage == null) {
                // The objective is the changer element at the changer's current position, not a
                // fixed child.
                this.objectiveStorage = GetCurrentStorage("ObjectiveChanger", "ChangerElements");
            }

            return this.objectiveStorage;
        }

        /// <summary>
        /// Opens the IXStorage that represents the objective node in the metadata
        /// store. This returns a cached reference that becomes invalid when the
        /// image document becomes invalidated.
        /// </summary>
        /// <returns></returns>
        ///
        public IXStorage OpenObjectiveStorage() {
            var storage = GetObjectiveStorage();
            if (storage != null) {
                return storage;
            }

            // Creates the changer with a single Objective entry if it has none, then resolves the
            // current position again.
            this.objectiveStorage = CreateCurrentStorage("ObjectiveChanger", "ChangerElements", "Objective");

            return this.objectiveStorage;
        }

        /// <summary>
        /// Gets the IXStorage that represents the optovar node in the metadata
        /// store. This returns a cached reference that becomes invalid when the
        /// image document becomes invalidated.
        /// </summary>
        /// <returns></returns>
        ///
        public IXStorage GetOptovarStorage() {
            if (this.optovarStorage == null) {
                this.optovarStorage = GetCurrentStorage("OptovarChanger", "ChangerElements");
            }

            return this.optovarStorage;
        }

        /// <summary>
        /// Opens the IXStorage that represents the optovar node in the metadata
        /// store. This returns a cached reference that becomes invalid when the
        /// image document becomes invalidated.
        /// </summary>
        /// <returns></returns>
        ///
        public IXStorage OpenOptovarStorage() {
            var storage = GetOptovarStorage();
            if (storage != null) {
                return storage;
            }

            this.optovarStorage = CreateCurrentStorage("OptovarChanger", "ChangerElements", "OptovarLens");
            if (this.optovarStorage != null) {
                // Type is set only on newly created optovar entries; an existing one is returned
                // untouched.
                this.optovarStorage.SetAttributeValue("Type", "Optovar");
            }

            return this.optovarStorage;
        }

        /// <summary>
        /// Gets the IXStorage that represents the reflector node in the metadata
        /// store. This returns a cached reference that becomes invalid when the
        /// image document becomes invalidated.
        /// </summary>
        /// <returns></returns>
        ///
        public IXStorage GetReflectorStorage() {
            if (this.reflectorStorage == null) {
                this.reflectorStorage = GetCurrentStorage("ReflectorChanger", "ChangerElements");
            }

            return this.reflectorStorage;
        }

        /// <summary>
        /// Opens the IXStorage that represents the reflector node in the metadata
        /// store. This returns a cached reference that becomes invalid when the
        /// image document becomes invalidated.
        /// </summary>
        /// <returns></returns>
        ///
        public IXStorage OpenReflectorStorage() {
            var storage = GetReflectorStorage();
            if (storage != null) {
                return storage;
            }

            this.reflectorStorage = CreateCurrentStorage("ReflectorChanger", "ChangerElements", "ChangerElement");

            return this.reflectorStorage;
        }

        /// <summary>
        /// Gets the IXStorage that represents the condenserContrast node in the metadata
        /// store. This returns a cached reference that becomes invalid when the
        /// image document becomes invalidated.
        /// </summary>
        /// <returns></returns>
        ///
        public IXStorage GetCondenserContrastStorage() {
            if (this.condenserContrastStorage == null) {
                this.condenserContrastStorage = GetCurrentStorage("CondenserContrastChanger", "ChangerElements");
            }

            return this.condenserContrastStorage;
        }

        /// <summary>
        /// Opens the IXStorage that represents the condenserContrast node in the metadata
        /// store. This returns a cached reference that becomes invalid when the
        /// image document becomes invalidated.
        /// </summary>
        /// <returns></returns>
        ///
        public IXStorage OpenCondenserContrastStorage() {
            var storage = GetCondenserContrastStorage();
            if (storage != null) {
                return storage;
            }

            this.condenserContrastStorage = CreateCurrentStorage("CondenserContrastChanger", "ChangerElements", "Contrast");
            if (this.condenserContrastStorage != null) {
                // Type is set only on newly created contrast entries; an existing one is returned
                // untouched.
                this.condenserContrastStorage.SetAttributeValue("Type", "Contrast");
            }

            return this.condenserContrastStorage;
        }

        /// <summary>
        /// Gets the IXStorage that represents the camera node in the metadata
        /// store. This returns a cached reference that becomes invalid when the
        /// image document becomes invalidated.
        /// </summary>
        /// <returns></returns>
        ///
        public IXStorage GetCameraStorage() {
            if (this.cameraStorage == null) {
                var hardwareSetting = GetHardwareSettingStorage();
                if (hardwareSetting != null) {
                    this.cameraStorage = hardwareSetting.GetElement("Camera");
                }
            }

            return this.cameraStorage;
        }

        /// <summary>
        /// Opens the IXStorage that represents the camera node in the metadata
        /// store. It automatically creates one if it does not exist already.
        /// This returns a cached reference that becomes invalid when the
        /// image document becomes invalidated.
        /// </summary>
        /// <returns></returns>
        ///
        public IXStorage OpenCameraStorage() {
            var storage = GetCameraStorage();
            if (storage != null) {
                return storage;
            }

            var hardwareSetting = OpenHardwareSettingStorage();
            if (hardwareSetting != null) {
                this.cameraStorage = hardwareSetting.OpenElement("Camera");
            }

            return this.cameraStorage;
        }

        /// <summary>
        /// Gets the IXStorage that represents the camera adapter node in the metadata
        /// store. This returns a cached reference that becomes invalid when the
        /// image document becomes invalidated.
        /// </summary>
        /// <returns></returns>
        ///
        public IXStorage GetCameraAdapterStorage() {
            if (this.cameraAdapterStorage == null) {
                var hardwareSetting = GetHardwareSettingStorage();
                if (hardwareSetting != null) {
                    this.cameraAdapterStorage = hardwareSetting.GetElement("CameraAdapter");
                }
            }

            return this.cameraAdapterStorage;
        }

        /// <summary>
        /// Opens the IXStorage that represents the camera adapter node in the metadata
        /// store. This returns a cached reference that becomes invalid when the
        /// image document becomes invalidated.
        /// </summary>
        /// <returns></returns>
        ///
        public IXStorage OpenCameraAdapterStorage() {
            var storage = GetCameraAdapterStorage();
            if (storage != null) {
                return storage;
            }

            var hardwareSetting = OpenHardwareSettingStorage();
            if (hardwareSetting != null) {
                this.cameraAdapterStorage = hardwareSetting.OpenElement("CameraAdapter");
            }

            return this.cameraAdapterStorage;
        }

        /// <summary>
        /// Gets the IXStorage that represents the LSM node in the metadata
        /// store. This returns a cached reference that becomes invalid when the
        /// image document becomes invalidated.
        /// </summary>
        /// <returns></returns>
        ///
        public IXStorage GetLSMStorage() {
            if (this.lsmStorage == null) {
                var hardwareSetting = GetHardwareSettingStorage();
                if (hardwareSetting != null) {
                    this.lsmStorage = hardwareSetting.GetElement("LSM");
                }
            }

            return this.lsmStorage;
        }

        /// <summary>
        /// Opens the IXStorage that represents the LSM node in the metadata
        /// store. This returns a cached reference that becomes invalid when the
        /// image document becomes invalidated.
        /// </summary>
        /// <returns></returns>
        ///
        public IXStorage OpenLSMStorage() {
            var storage = GetLSMStorage();
            if (storage != null) {
                return storage;
            }

            var hardwareSetting = OpenHardwareSettingStorage();
            if (hardwareSetting != null) {
                this.lsmStorage = hardwareSetting.OpenElement("LSM");
            }

            return this.lsmStorage;
        }

        /// <summary>
        /// Gets the IXStorage that represents the Condenser/TransmittedLightApertureStop node in the metadata
        /// store. This returns a cached reference that becomes invalid when the
        /// image document becomes invalidated.
        /// </summary>
        /// <returns></returns>
        ///
        public IXStorage GetCondenserStorage() {
            if (this.condenserStorage == null) {
                var hardwareSetting = GetHardwareSettingStorage();
                if (hardwareSetting != null) {
                    // The condenser is stored under TransmittedLightApertureStop, not under a
                    // Condenser element.
                    this.condenserStorage = hardwareSetting.GetElement("TransmittedLightApertureStop");
                }
            }

            return this.condenserStorage;
        }

        /// <summary>
        /// Opens the IXStorage that represents the Condenser/TransmittedLightApertureStop node in the metadata
        /// store. This returns a cached reference that becomes invalid when the
        /// image document becomes invalidated.
        /// </summary>
        /// <returns></returns>
        ///
        public IXStorage OpenCondenserStorage() {
            var storage = GetCondenserStorage();
            if (storage != null) {
                return storage;
            }

            var hardwareSetting = OpenHardwareSettingStorage();
            if (hardwareSetting != null) {
                this.condenserStorage = hardwareSetting.OpenElement("TransmittedLightApertureStop");
            }

            return this.condenserStorage;
        }

        /// <summary>
        /// Gets the IXStorage that represents the EyePiece node in the metadata
        /// store. This returns a cached reference that becomes invalid when the
        /// image document becomes invalidated.
        /// </summary>
        /// <returns></returns>
        ///
        public IXStorage GetEyePieceStorage() {
            if (this.eyePieceStorage == null) {
                var hardwareSetting = GetHardwareSettingStorage();
                if (hardwareSetting != null) {
                    this.eyePieceStorage = hardwareSetting.GetElement("EyePiece");
                }
            }

            return this.eyePieceStorage;
        }

        /// <summary>
        /// Opens the IXStorage that represents the EyePiece node in the metadata
        /// store. This returns a cached reference that becomes invalid when the
        /// image document becomes invalidated.
        /// </summary>
        /// <returns></returns>
        ///
        public IXStorage OpenEyePieceStorage() {
            var storage = GetEyePieceStorage();
            if (storage != null) {
                return storage;
            }

            var hardwareSetting = OpenHardwareSettingStorage();
            if (hardwareSetting != null) {
                this.eyePieceStorage = hardwareSetting.OpenElement("EyePiece");
            }

            return this.eyePieceStorage;
        }

        /// <summary>
        /// Gets the IXStorage that represents the Experiment node in the metadata
        /// store. This returns a cached reference that becomes invalid when the
        /// image document becomes invalidated.
        /// </summary>
        /// <returns></returns>
        ///
        public IXStorage GetExperimentStorage() {
            if (this.experimentStorage == null && this.imageNode != null) {
                // Experiment sits on the node storage itself, outside HardwareSetting.
                this.experimentStorage = this.imageNode.Storage.GetElement("Experiment");
            }

            return this.experimentStorage;
        }

        /// <summary>
        /// Opens the IXStorage that represents the Experiment node in the metadata
        /// store. This returns a cached reference that becomes invalid when the
        /// image document becomes invalidated.
        /// </summary>
        /// <returns></returns>
        ///
        public IXStorage OpenExperimentStorage() {
            // Unlike the other Open methods this does not try Get first; OpenElement both finds
            // and creates.
            if (this.experimentStorage == null && this.imageNode != null) {
                this.experimentStorage = this.imageNode.Storage.OpenElement("Experiment");
            }

            return this.experimentStorage;
        }


        static double GetEmission(ChannelSetting channelSetting) {
            if (channelSetting == null) {
                return double.NaN;
            }

            double emission = channelSetting.DyeMaxEmission;

            // Non-positive wavelengths mean no dye data and are reported as NaN.
            if (emission <= 0) {
                emission = double.NaN;
            }

            return emission;
        }

        static double GetExcitation(ChannelSetting channelSetting) {
            if (channelSetting == null) {
                return double.NaN;
            }

            double excitation = channelSetting.DyeMaxExcitation;
            // Non-positive wavelengths mean no dye data and are reported as NaN.
            if (excitation <= 0) {
                excitation = double.NaN;
            }

            return excitation;
        }

        /// <summary>
        /// Returns the changer element selected by Position, or null when the changer, collection
        /// or index is missing.
        /// </summary>
        IXStorage GetCurrentStorage(string rootName, string collectionName) {
            var hardwareSetting = GetHardwareSettingStorage();
            if (hardwareSetting == null) {
                return null;
            }

            IXStorage currentStorage = null;

            var changer = hardwareSetting.GetElement(rootName);
            if (changer != null) {
                var changerElements = changer.GetElement(collectionName);
                if (changerElements != null) {
                    // Null name returns all child elements of the collection.
                    var elements = changerElements.GetElements(null);
                    long count = elements.Length;

                    if (count > 0) {
                        // Both positions default to 1, so a changer without them selects the first
                        // element.
                        var minPos = changer.GetElementValue("MinPosition", 1);
                        var currPos = changer.GetElementValue("Position", 1);
                        // Position is offset by MinPosition, e.g. MinPosition 1 and Position 3
                        // select the element at index 2.
                        var currIndex = currPos - minPos;
                        // Out-of-range positions yield null rather than throwing.
                        if (currIndex >= 0 && currIndex < count) {
                            currentStorage = elements[currIndex];
                        }
                    }
                }
            }

            return currentStorage;
        }

        IXStorage CreateCurrentStorage(string rootName, string collectionName, string itemName) {
            var hardwareSetting = OpenHardwareSettingStorage();
            if (hardwareSetting == null) {
                return null;
            }

            var changerStorage = hardwareSetting.OpenElement(rootName);
            // An entry is added only when the collection is empty; an existing collection whose
            // Position is out of range still makes the final lookup return null.
            var storageElements = changerStorage.OpenElement(collectionName).GetElements(null);
            if (storageElements.Length <= 0)
            {
                changerStorage.OpenElement(collectionName).AddElement(itemName);
            }

            // Re-reads through GetCurrentStorage so the result follows the stored Position, which
            // may not be the element just added.
            return GetCurrentStorage(rootName, collectionName);
        }

        void ResetCachedStorages() {
            this.channelSetting = null;
            this.hardwareSettingStorage = null;
            this.microscopeStorage = null;
            this.objectiveStorage = null;
            this.optovarStorage = null;
            this.condenserContrastStorage = null;
            this.reflectorStorage = null;
            this.cameraStorage = null;
            this.cameraAdapterStorage = null;
            this.lsmStorage = null;
            this.condenserStorage = null;
            this.eyePieceStorage = null;
            this.experimentStorage = null;
        }

        /// <summary>
        /// Returns null for a negative index, a collected document or an index past the display
        /// channel count.
        /// </summary>
        ChannelSetting GetChannelSetting(int channelIndex) {
            if (channelIndex < 0 || this.imageDocumentReference == null) {
                return null;
            }

            var imgDoc = this.imageDocumentReference.Target as ImageDocument;
            if (imgDoc == null) {
                return null;
            }

            if (channelIndex >= imgDoc.Metadata.DisplaySetting.Channels.Count) {
                return null;
            }

            return imgDoc.Metadata.DisplaySetting.Channels[channelIndex];
        }
    }
}
