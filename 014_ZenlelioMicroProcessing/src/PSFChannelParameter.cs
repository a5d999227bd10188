/*
 * Keeps one channel's wavelengths, pinhole and aperture values, classifies them into illumination,
 * image formation and instrument, and builds from that a detection diffraction integral and, where
 * needed, an illumination one. Every PropertyChanged event that reaches the handler wired in the
 * constructor runs Update. Update rebuilds the integrals from the owning container's settings,
 * reruns CompleteAndVerify and asks the container for fresh channel info, and skips all of it when
 * neither this object's nor the container's ModificationId has moved. The container is held only
 * through a weak reference and supplies refractive indices, objective NA, grating period and pupil
 * geometry. Matches, Clone, CopyPropertiesTo and the XML pair compare, duplicate and persist
 * channels, and PSFChannelParameterCollection looks channels up by index.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using CyriTix;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Represents a generalized point spread function parameter set used in the PSF Calculator.
    /// </summary>    
    public partial class PSFChannelParameter : BindableObject, IXPersistable
    {
        /// <summary>
        /// Gets the default extpsf name as "None".
        /// </summary>
        /// <value>The default extpsf name.</value>
        private const String DefaultExtPsfName = "None";

        /// <summary>
        /// Backing field for containing PSFParameter set.
        /// </summary>
        private WeakReference container;

        /// <summary>
        /// Backing field for PSF source.
        /// </summary>
        private PsfSource source;

        /// <summary>
        /// Backing field for Instrument.
        /// </summary>
        private Instrument instrument;

        /// <summary>
        /// Backing field for Imaging.
        /// </summary>
        private ImageFormation imaging;
        
        /// <summary>
        /// Backing field for Illumination.
        /// </summary>
        private Illumination illumination;

        /// <summary>
        /// Backing field for information about PSF.
        /// </summary>
        private PSFChannelInfo channelInfo;

        /// <summary>
        /// Backing field for diffraction integral to illumination PSF.
        /// </summary>
        private DiffractionIntegral illuminationDistribution;

        /// <summary>
        /// Backing field for diffraction integral to detection PSF.
        /// </summary>
        private DiffractionIntegral detectionDistribution;

        /// <summary>
        /// Backing field for external optical point spread function.
        /// </summary>
        private ImageDocument externalPsf;

        /// <summary>
        /// Backing field for illumination wavelength in nm.
        /// </summary>
        private Double illuminationWavelength;

        /// <summary>
        /// Backing field for detection wavelength in nm.
        /// </summary>
        private Double detectionWavelength;

        /// <summary>
        /// Backing field for size of confocal pinhole.
        /// </summary>
        private Double pinholeSize;

        /// <summary>
        /// Backing field for numerical aperture of condensor.
        /// </summary>        
        private Double nACondensor;

        /// <summary>
        /// Backing field for effective numerical aperture used in instrument.
        /// </summary>
        private Double effectiveNA;

        /// <summary>
        /// Backing field for numerical aperture of light sheet.
        /// </summary>        
        private Double naLightSheet;

        /// <summary>
        /// Backing field for last numerical aperture of light sheet.
        /// </summary>        
        private Double naLastLightSheet;

        /// <summary>
        /// Backing field whether external psf or theoretical psf will be used.
        /// </summary>
        private Boolean useExternalPsf;

        /// <summary>
        /// Backing field whether data description is complete and parameters are valid.
        /// </summary>
        private Boolean isValid;

        /// <summary>
        /// Backing field for channel index.
        /// </summary>
        private Int32 channelIndex;
        
        /// <summary>
        /// Backing field for last modification id.
        /// </summary>
        private Int32 lastModificationId;

        /// <summary>
        /// Backing field for last modification id container.
        /// </summary>
        private Int32 lastModificationIdContainer;

        /// <summary>
        /// Backing field for channel name.
        /// </summary>
        private String channelName;
        /// <summary>
        /// Gets or sets a value indicating whether is a axial symmetric channel
        /// </summary>
        private bool isAxialSymmetric = true;

        /// <summary>
        /// Backing field for external channel info
        /// </summary>
        private PSFChannelInfo externalChannelInfo;

        /// <summary>
        /// backing field for saving attached psf name.
        /// </summary>
        private string attachedPsfName = DefaultExtPsfName;

        /// <summary>
        /// Initializes a new instance of the PSFChannelParameter class using default channel name.
        /// </summary>
        /// <param name="container">Container PSFParameter ran the PSF Calculator.</param>
        /// <param name="channelIndex">Index of the channel</param>
        public PSFChannelParameter(PSFParameter container, Int32 channelIndex)
        {
            this.AllowDelayedInvokation = false;
            // Wiring the handler here means every later PropertyChanged event on this instance
            // runs Update, except for the four names the handler filters.
            this.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(PSFChannelParameter_PropertyChanged);
            // Held weakly, so this channel does not keep its container alive;
            // GetDiffractionParameters, CompleteAndVerify and Update all dereference the target
            // and need it still alive.
            this.container = new WeakReference(container);
            this.channelIndex = channelIndex;
            // The default name is built from the index, e.g. index 2 gives "Channel 2";
            // ResetIndizes later renumbers the index but never touches this name.
            this.channelName = "Channel " + channelIndex.ToString();
            // NaN marks every optical value as unset: CompleteAndVerify returns false while a
            // wavelength is NaN because NaN > 0 is false, and the setters' NaN guards and Matches
            // treat NaN as empty.
            illuminationWavelength = detectionWavelength = pinholeSize = nACondensor = naLightSheet = naLastLightSheet = Double.NaN;
            // The container must not be null here, because it is dereferenced directly even though
            // the weak reference alone would accept null.
            isAxialSymmetric = container.IsAxialSymmetric;

            // -1 stands for no completed Update run, so the early return in Update compares
            // against values that no real run has stored.
            lastModificationId = lastModificationIdContainer = -1; //Overwrite any value
        }

        /// <summary>
        /// Initializes a new instance of the PSFChannelParameter class using user channel name.
        /// </summary>
        /// <param name="container">Container PSFParameter ran the PSF Calculator.</param>
        /// <param name="channelIndex">Index of the channel</param>
        /// <param name="channelName">Name of the channel</param>
        public PSFChannelParameter(PSFParameter container, Int32 channelIndex, String channelName)
        {
            // Same setup as the other constructor, except that the caller's name is kept as given
            // instead of being built from the index.
            this.AllowDelayedInvokation = false;
            this.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(PSFChannelParameter_PropertyChanged);
            this.container = new WeakReference(container);
            this.channelIndex = channelIndex;
            this.channelName = channelName;
            illuminationWavelength = detectionWavelength = pinholeSize = nACondensor = naLightSheet = naLastLightSheet = Double.NaN;
            isAxialSymmetric = container.IsAxialSymmetric;

            lastModificationId = lastModificationIdContainer = -1; //Overwrite any value
        }

        /// <summary>
        /// Invokes Update to make sure that illumination and detection PSF are both uptodate.
        /// </summary>
        /// <param name="sender">Not needed</param>
        /// <param name="e">Not needed</param>
        private void PSFChannelParameter_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The first group returns early. Info is raised by Update itself, so reacting to it
            // would call Update again from inside Update, and the other three carry no optical
            // change. Every other name, including AttachedPsfName and ExternalPsfChannel, runs
            // Update.
            switch (e.PropertyName)
            {
                case "Info": //Will be autoamtically updated - otherwise recursion is experienced
                case "ModificationId": //Just for auto load reasons - no influence on Info
                case "ResetIllumination": //Is just a reset call, not an indiciation for changed values
                case "UseExternalPsf": //Is just a reset call, not an indiciation for changed values
                    return;
                default:
                    this.Update();
                    break;
            }           
        }

        /// <summary>
        /// Gets the channel name.
        /// </summary>
        /// <value>The name of the channel.</value>
        public String ChannelName
        {
            get { return channelName; }
        }

        /// <summary>
        /// Gets the channel index.
        /// </summary>
        /// <value>The index of the channel.</value>
        public Int32 ChannelIndex
        {
            get { return channelIndex; }
        }

        /// <summary>
        /// Indicates whether source is external or theoretical.
        /// </summary>
        public PsfSource Source
        {
            get { return source; }
            set
            {
                // While LockPsfSource is true, assignments are dropped without notice;
                // ExternalPsfChannel, CompleteAndVerify and CopyPropertiesTo write the field
                // directly and are not held back by the lock.
                if (!this.LockPsfSource)
                {
                    source = value;
                }
            }
        }

        /// <summary>
        /// Indicates instrument type.
        /// </summary>
        public Instrument Instrument
        {
            // Instrument, Imaging and Illumination have no setters; CompleteAndVerify assigns
            // them, and only when both wavelengths and the objective NA are positive.
            get { return this.instrument; }
        }

        /// <summary>
        /// Indicates Image formation.
        /// </summary>
        public ImageFormation Imaging
        {
            get { return this.imaging; }
        }

        /// <summary>
        /// Indicates type of illumination.
        /// </summary>
        public Illumination Illumination
        {
            get { return this.illumination; }
        }

        /// <summary>
        /// Gets the observation mode which describes if the configuration is a singleview (i.e. conventional) or multiview.
        /// </summary>
        public ObservationModes ObservationMode
        {
            get
            {
                // MultiView needs a first item with more than one entry; a null collection, an
                // empty one or a first item holding a single entry all give SingleView. For
                // example, a first item of three views gives MultiView.
                if (MultiviewParameter != null && MultiviewParameter.Count > 0 && MultiviewParameter[0].Count > 1)
                {
                    return ObservationModes.MultiView;
                }
                else
                {
                    return ObservationModes.SingleView;
                }
            }
        }

        /// <summary>
        /// Indicates the apsect of simulationg a complete multiview system.
        /// </summary>
        public TransformableItemsCollection MultiviewParameter { get; set; }

        /// <summary>
        /// Gets or sets illuminationWavelength.
        /// </summary>
        public Double IlluminationWavelength
        {
            get { return illuminationWavelength; }
            set
            {
                // After a real change, validity and classification are recomputed before
                // SetModified and the notification, so the Update triggered by the notification
                // already sees the new isValid.
                if (illuminationWavelength != value)
                {
                    illuminationWavelength = value;
                    isValid = CompleteAndVerify();
                    SetModified(); //Indicate new parameter reqiured
                    OnPropertyChanged("IlluminationWavelength");
                }
            }
        }

        /// <summary>
        /// Gets or sets detectionWavelength.
        /// </summary>
        public Double DetectionWavelength
        {
            get { return detectionWavelength; }
            set
            {
                // Same order as the illumination wavelength setter: recompute validity, then
                // SetModified, then notify.
                if (detectionWavelength != value)
                {
                    detectionWavelength = value;
                    isValid = CompleteAndVerify();
                    SetModified(); //Indicate new parameter reqiured
                    OnPropertyChanged("DetectionWavelength");
                }
            }
        }

        /// <summary>
        /// Gets or sets a size of confocal pinhole.
        /// </summary>
        public Double PinholeSize
        {
            get { return pinholeSize; }
            set
            {
                // Needed because NaN != NaN: without it, assigning NaN over NaN would count as a
                // change, call SetModified and raise PinholeSize, which runs Update. LoadFromXml
                // assigns NaN for every missing element, so such loads stay quiet here.
                if (Double.IsNaN(pinholeSize) && Double.IsNaN(value)) return;
                if (pinholeSize != value )
                {
                    pinholeSize = value;
                    isValid = CompleteAndVerify();
                    SetModified(); //Indicate new parameter reqiured
                    OnPropertyChanged("PinholeSize");
                }
            }
        }

        /// <summary>
        /// Gets or sets a numerical aperture of condensor.
        /// </summary>        
        public Double NACondensor
        {
            get { return nACondensor; }
            set
            {
                // Same NaN-over-NaN guard as PinholeSize.
                if (Double.IsNaN(nACondensor) && Double.IsNaN(value)) return;
                if (nACondensor != value)
                {
                    // Unlike the wavelength and pinhole setters, this one does not recompute
                    // isValid or the classification here; they are refreshed when Update runs
                    // CompleteAndVerify from the handler.
                    nACondensor = value;
                    SetModified(); //Indicate new parameter reqiured
                    OnPropertyChanged("NACondensor");
                }
            }
        }

        /// <summary>
        /// Gets or sets a numerical aperture of light sheet.
        /// </summary>        
        public Double NALightSheet
        {
            get { return naLightSheet; }
            set
            {
                if (Double.IsNaN(naLightSheet) && Double.IsNaN(value)) return;
                if (naLightSheet != value)
                {
                    // GetDiffractionParameters uses this NA for the light sheet illumination path,
                    // and CompleteAndVerify needs it to be a number before it picks
                    // Instrument.LightSheet.
                    naLightSheet = value;
                    SetModified(); //Indicate new parameter reqiured
                    OnPropertyChanged("NALightSheet");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether external psf is used.
        /// </summary>
        public Boolean UseExternalPsf
        {
            get { return useExternalPsf; }
            set
            {
                if (useExternalPsf != value)
                {
                    // The handler filters the UseExternalPsf name, so this change does not run
                    // Update; Info switches between channel and external info at once because it
                    // reads the flag on every get.
                    useExternalPsf = value;
                    SetModified(); //Indicate new parameter reqiured
                    OnPropertyChanged("UseExternalPsf");
                }
            }
        }

        /// <summary>
        /// The following indicates that useExternalPsf is set and external psf channel is available.
        /// </summary>
        public Boolean CurrentlyUsingExternalPsf
        {
            // True only when the flag is set and an external document is attached; UseExternalPsf
            // alone can be true with no document.
            get { return externalPsf != null && useExternalPsf; }
        }

        /// <summary>
        /// Gets or sets the external psf channel the channel is linked to.
        /// </summary>
        public ImageDocument ExternalPsfChannel
        {
            get { return externalPsf; }
            private set
            {
                // There is no equality check, so every assignment notifies, even when the same
                // document is assigned again.
                externalPsf = value;
                if (externalPsf == null)
                {
                    // Clearing the document reruns the classification, which may set source back
                    // to Debye or Richards when a detection integral exists and the external PSF
                    // is off.
                    CompleteAndVerify();
                }
                else
                {
                    // Attaching a document forces the source to External through the field,
                    // bypassing LockPsfSource.
                    source = PsfSource.External;
                }
                OnPropertyChanged("ExternalPsfChannel");
            }
        }

        /// <summary>
        /// Gets informative data about the channel specific PSF.
        /// </summary>
        public PSFChannelInfo Info
        {
            // Falls back to the computed channelInfo whenever the external PSF is off or no
            // external info exists, so a flag set without external info still reports theoretical
            // values.
            get { return (!this.useExternalPsf || externalChannelInfo == null) ? channelInfo : externalChannelInfo; }
        }

        /// <summary>
        /// Valid information provided to perform correct PSF calculation.
        /// </summary>
        public Boolean IsValid
        {
            get { return isValid; }
        }

        /// <summary>
        /// Gets a value indicating whether PSF is axial symmetric
        /// </summary>
        /// <remarks>
        /// PSFs can have phase rings and phase plates or cylindrical light sheet
        /// </remarks>
        public Boolean IsAxialSymmetric
        {
            // The value taken from the container at construction is overwritten each time
            // GetDiffractionParameters runs, with the axial symmetry of the parameters it builds.
            get { return this.isAxialSymmetric; }
        }

        /// <summary>
        /// PSF kernel in frequency domain.
        /// </summary>
        public DiffractionIntegral IlluminationDistribution
        {
            get { return illuminationDistribution; }
        }

        /// <summary>
        /// PSF kernel in frequency domain.
        /// </summary>
        public DiffractionIntegral DetectionDistribution
        {
            get { return detectionDistribution; }
        }

        /// <summary>
        /// Gets/sets the lock psf source.
        /// </summary>
        /// <value>The lock psf source.</value>
        /// <remarks>
        /// Prevents change from external to theoretical psf source.
        /// </remarks>
        public Boolean LockPsfSource { get; set; }

        /// <summary>
        /// Gets/sets the attached psf name, which will be loaded together with the current PsfChannelParameter
        /// </summary>
        public string AttachedPsfName
        {
            get { return this.attachedPsfName; }
            set
            {
                // This name does not enter the optical model, but the handler does not filter its
                // notification, so a change still runs Update, which skips its work when neither
                // modification id has moved.
                if (this.attachedPsfName != value)
                {
                    this.attachedPsfName = value;
                    this.OnPropertyChanged("AttachedPsfName");
                }
            }
        }

        /// <summary>
        /// Copy proerpties to other PsfChannelParameter
        /// </summary>
        /// <param name="other">target parameter</param>
        public void CopyPropertiesTo(PSFChannelParameter other)
        {
            // The source is written to the field, so the copy ignores the target's LockPsfSource.
            other.source = source;
            // The numeric values go through the target's setters, so each real change runs
            // SetModified, raises a notification and runs Update on the target; the guards on
            // pinhole and the two apertures skip NaN-over-NaN.
            other.DetectionWavelength = detectionWavelength;
            other.IlluminationWavelength = illuminationWavelength;
            other.NACondensor = nACondensor;
            other.NALightSheet = naLightSheet;
            other.PinholeSize = pinholeSize;
            // The info objects are copied as references after the setters have run, so whatever
            // Update computed on the target is replaced by this channel's info, and both instances
            // share it.
            other.channelInfo = channelInfo;
            other.externalChannelInfo = externalChannelInfo;
            // Info is raised explicitly because the handler filters that name, so listeners
            // refresh without another Update.
            other.RaisePropertyChanged("Info");
        }

        /// <summary>
        /// Reset last light sheet NA.
        /// </summary>
        public void ResetLastLightSheetNa()
        {
            // Restores the NA saved by SetLightSheetNaN, and keeps the current value if nothing
            // was saved. It writes the field directly, so no SetModified or notification follows
            // and the integrals are not rebuilt here.
            if (!Double.IsNaN(naLastLightSheet))
            {
                naLightSheet = naLastLightSheet;
            }
        }

        /// <summary>
        /// Set light sheet NA value to NaN.
        /// </summary>
        public void SetLightSheetNaN()
        {
            // Saves the current NA before clearing it, but only when it is a number, so calling
            // this twice keeps the first saved value: 0.1, then NaN, then NaN again leaves 0.1 for
            // ResetLastLightSheetNa.
            if (!Double.IsNaN(naLightSheet))
            {
                naLastLightSheet = naLightSheet;
            }

            // With the NA at NaN, CompleteAndVerify can no longer pick Instrument.LightSheet and
            // chooses Widefield when no pinhole or grating is set. No notification follows this
            // direct write.
            naLightSheet = Double.NaN;
        }

        /// <summary>
        /// Gets diffraction parameter set given container properties using this.
        /// </summary>
        /// <param name="isDetection">True - returns diffraction parameters for detection path; false - for illumination path - not allwoed for light sheet 3D system.</param>
        /// <param name="useAplanaticCorrection">True - use apalantic correction; false - do not use apalanatic correction to achieve more robust illumination PSF - used for Structured Illumination.</param>
        /// <returns>Diffraction parameters for detection or illumination paths.</returns>
        public DiffractionParameters GetDiffractionParameters(Boolean isDetection, Boolean useAplanaticCorrection = true)
        {
            // The container must still be alive and be a PSFParameter, because its properties are
            // read without a null check.
            PSFParameter ct = container.Target as PSFParameter;
            // Only the illumination path of a light sheet instrument is special; its detection
            // path is built like any other.
            bool islightSheet = (this.instrument == Instrument.LightSheet && !isDetection);

            // Light sheet illumination uses the sheet NA; every other case uses effectiveNA from
            // the last CompleteAndVerify. Wavelengths are held in nm and scaled by 0.001, e.g. 520
            // nm becomes 0.52, i.e. µm. The remaining optical values come from the container.
            DiffractionParameters diffractionParameters = new DiffractionParameters(   
                islightSheet ? naLightSheet : effectiveNA, 
                (isDetection ? DetectionWavelength : IlluminationWavelength) * 0.001,
                ct.ImmersionRefractiveIndex, 
                ct.CoverSlipRefractiveIndex, 
                ct.EmbeddingRefractiveIndex, 
                ct.CoverSlipThickness, 
                ct.EmbeddingThickness, 
                ct.DesignImmersionRefractiveIndex, 
                ct.DesignCoverSlipRefractiveIndex,
                ct.DesignWorkingDistance,
                ct.DesignCoverSlipThickness,
                isDetection ? DiffractionParameters.Propagation.FromSample : DiffractionParameters.Propagation.ToSample);

            // Aplanatic correction is always off for the light sheet illumination path, whatever
            // the caller passes; otherwise the argument decides, and Update uses it to switch the
            // correction off for Spim illumination.
            diffractionParameters.UseAplanaticCorrection = islightSheet ? false : useAplanaticCorrection;
            // Every call overwrites this channel's IsAxialSymmetric with the built parameters'
            // value, so the last call wins; in Update that is the illumination call whenever one
            // is made.
            this.isAxialSymmetric = diffractionParameters.IsAxialSymmetric;

            // Light sheet illumination returns before a pupil function is chosen, so the
            // container's phase ring setting never applies to it.
            if (islightSheet) return diffractionParameters;

            // The pupil delegates are bound to this instance and read effectiveNA whenever the
            // integral evaluates them, not when they are assigned here. RingPhase9 maps to
            // PhaseRing0, and any geometry not listed gets no pupil function.
            switch (ct.PupilGeometry)
            {
                case PupilGeometry.RingPhase9:
                    diffractionParameters.PupilFunction = PhaseRing0;
                    break;
                case PupilGeometry.PhaseRing1:
                    diffractionParameters.PupilFunction = PhaseRing1;
                    break;
                case PupilGeometry.PhaseRing2:
                    diffractionParameters.PupilFunction = PhaseRing2;
                    break;
                case PupilGeometry.PhaseRing3:
                    diffractionParameters.PupilFunction = PhaseRing3;
                    break;
                default:
                    diffractionParameters.PupilFunction = null;
                    break;
            }

            return diffractionParameters;
        }

        /// <summary>
        /// Completes the instance as much as possible using backfield information. Verifies that data is valid for 3D psf calculation.
        /// </summary>
        /// <returns>Indicating if data is valid.</returns>
        public Boolean CompleteAndVerify()
        {
            // The direct cast needs a live PSFParameter; the objective NA and grating period come
            // from it, and everything else comes from this channel.
            PSFParameter ct = (PSFParameter)container.Target;
            Double wexc = illuminationWavelength;
            Double wdet = detectionWavelength;
            Double na = ct.NAObjective;
            Double nacond = NACondensor;
            Double nals = naLightSheet;
            Double grat = ct.GratingPeriod;
            Double pin = pinholeSize;                      

            // All three must be positive. NaN fails each comparison, so any unset wavelength or
            // objective NA returns false and leaves instrument, imaging, illumination, effectiveNA
            // and source as they were.
            if (wdet > 0 && wexc > 0 && na > 0)
            {
                //Illumination
                if (wexc < wdet)
                {
                    // Excitation shorter than detection is classed as light sheet, e.g. 488 nm
                    // excitation with 520 nm detection.
                    illumination = Illumination.LightSheet;
                } 
                else if (wexc >= 1.2 * wdet)
                {
                    // Excitation at least 1.2 times the detection wavelength is classed as TPE.
                    // With 520 nm detection the cut is 624 nm, so 900 nm qualifies, while 560 nm
                    // falls through to the condenser test.
                    illumination = Illumination.TPE;
                }                
                else if (!Double.IsNaN(nacond) && !Double.IsNaN(na))
                {
                    // Condenser and objective NA less than 0.2 apart count as Wide, e.g. 1.3
                    // against 1.4; further apart, e.g. 0.5 against 1.4, count as Generalized. A
                    // NaN condenser NA gives Unknown.
                    if (Math.Abs(nacond - na) < 0.2)
                    {
                        illumination = Illumination.Wide;
                    }
                    else
                    {
                        illumination = Illumination.Generalized;
                    }
                }
                else
                {
                    illumination = Illumination.Unknown;
                }

                //Image Formation
                switch (illumination)
                {
                    // Image formation follows directly from the illumination class chosen just
                    // above, and Unknown illumination gives Unknown formation.
                    case Illumination.LightSheet:                                                                        
                    case Illumination.TPE:
                        imaging = ImageFormation.Incoherent;
                        break;
                    case Illumination.Generalized:
                        imaging = ImageFormation.Partial;
                        break;
                    case Illumination.Wide:
                        imaging = ImageFormation.Coherent;
                        break;
                    default:
                        imaging = ImageFormation.Unknown;
                        break;
                }

                //Instrument Type
                if (Double.IsNaN(pin) || pin <= 0)
                {
                    // A positive pinhole always wins and gives Confocal. Without one, a positive
                    // grating period gives Spim; otherwise light sheet illumination with a set
                    // sheet NA gives LightSheet, and everything else gives Widefield. NaN or
                    // values at or below zero count as absent.
                    if (Double.IsNaN(grat) || grat <= 0)
                    {
                        if (illumination == Illumination.LightSheet && !Double.IsNaN(nals))
                        {
                            instrument = Instrument.LightSheet;
                        }
                        else
                        {
                            instrument = Instrument.WideField;
                        }
                    }
                    else
                    {
                        instrument = Instrument.SPIMMicroscope;
                    }
                }
                else
                {
                    instrument = Instrument.Confocal;
                }

                //Effective NA - Luer/Hell - Confocal & Nipkow
                if (this.Illumination == Illumination.Generalized)
                {
                    // Generalized illumination averages objective and condenser NA, e.g. (1.4 +
                    // 0.5) * 0.5 = 0.95; every other class uses the objective NA unchanged. This
                    // value feeds GetDiffractionParameters and the phase ring radii.
                    effectiveNA = (ct.NAObjective + this.NACondensor) * 0.5;
                }
                else
                {
                    effectiveNA = ct.NAObjective;
                }

                //Set source to Theory if detectionPsf is available and External not set
                if (detectionDistribution != null && !useExternalPsf)
                {
                    // The source follows the detection integral's theory, which Update sets just
                    // before calling here; an external source is left alone while UseExternalPsf
                    // is on. This write also bypasses LockPsfSource.
                    source = detectionDistribution.Theory == DiffractionTheory.Scalar ? PsfSource.Debye : PsfSource.Richards;
                }

                // true means only that the three required values are positive; the classes chosen
                // above may still be Unknown.
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Updates diffraction integrals and psf channel info.
        /// </summary>
        public void Update()
        {
            // Update does work only when the container is a TheoreticalPSF; for any other
            // container, or a collected one, the cast yields null and nothing changes.
            TheoreticalPSF ct = container.Target as TheoreticalPSF;
            
            if (ct is TheoreticalPSF)
            {
                // Skips the rebuild when neither this channel's nor the container's ModificationId
                // differs from the values stored at the end of the last completed run.
                if (this.lastModificationId == this.ModificationId &&
                    this.lastModificationIdContainer == ct.ModificationId)
                    return;
                
                // The integral object is created once and reused; later runs replace only its
                // settings.
                if (this.detectionDistribution == null)
                {
                    this.detectionDistribution = new DiffractionIntegral();
                }
                // These parameters are built before CompleteAndVerify, so they use effectiveNA and
                // instrument from the previous classification; the classification is refreshed
                // below, before the illumination parameters are built.
                this.detectionDistribution.Parameters = this.GetDiffractionParameters(true);
                this.detectionDistribution.MaxPoints = ct.MaxPoints;
                this.detectionDistribution.Rule = ct.IntegrationRule;
                // Theory is set before CompleteAndVerify, so the Debye or Richards source it
                // derives matches the theory now in use.
                this.detectionDistribution.Theory = ct.Theory;
                isValid = CompleteAndVerify();

                // Only these instruments need an illumination PSF; for widefield channels, an
                // illumination integral left by an earlier run stays as it was.
                if (instrument == Instrument.Confocal || instrument == Instrument.LightSheet || instrument == Instrument.SPIMMicroscope)
                {
                    if (this.illuminationDistribution == null)
                    {
                        this.illuminationDistribution = new DiffractionIntegral();
                    }

                    // Aplanatic correction is requested for every instrument here except Spim; for
                    // LightSheet, GetDiffractionParameters turns it off anyway.
                    this.illuminationDistribution.Parameters = this.GetDiffractionParameters(false, instrument != Instrument.SPIMMicroscope);
                    this.illuminationDistribution.MaxPoints = ct.MaxPoints;
                    this.illuminationDistribution.Rule = ct.IntegrationRule;
                    this.illuminationDistribution.Theory = ct.Theory;
                    // The container's cache is cleared only when an illumination integral has just
                    // been rebuilt.
                    ct.ClearCache();
                }

                // The container computes the channel info from the refreshed integrals; raising
                // Info afterwards does not recurse, because the handler filters that name.
                this.channelInfo = ct.GetPSFChannelInfo(this);
                OnPropertyChanged("Info");
                // The ids are stored last, so if an earlier step throws they stay stale and the
                // next Update tries again.
                lastModificationId = ModificationId;
                lastModificationIdContainer = ct.ModificationId;
            }
        }

        /// <summary>
        /// Resets channel indices of contained channel parameters.
        /// </summary>
        public void ResetIndizes()
        {
            // Does nothing if the container has been collected or is not a PSFParameter.
            PSFParameter ct = container.Target as PSFParameter;

            if (ct is PSFParameter)
            {
                // Renumbers every channel to its list position, e.g. after the middle of three
                // channels is removed, indices 0 and 2 become 0 and 1. The private field is
                // written directly, so names stay unchanged and no notification or Update follows.
                for (int i = 0; i < ct.ChannelParameters.Count; ++i)
                    ct.ChannelParameters[i].channelIndex = i;
            }
        }

        /// <summary>
        /// Clones object by copying every field of this class into a newly constructed instance.
        /// </summary>
        /// <param name="container">Container PSFParameter ran the PSF Calculator.</param>
        /// <returns>Cloned instance of PSFChannelParameter.</returns>
        public PSFChannelParameter Clone(Object container)
        {
            // A memberwise clone would share BindableObject's notification strategy, which raises
            // this instance's events, so the clone's changes would run Update here. The
            // constructor gives the clone its own, with the handler bound to the clone. Every
            // field of this class is then copied, so references such as channelInfo,
            // externalChannelInfo, the external PSF document and MultiviewParameter are shared
            // with the original.
            PSFChannelParameter chan = new PSFChannelParameter((PSFParameter)container, this.channelIndex, this.channelName);
            foreach (System.Reflection.FieldInfo field in typeof(PSFChannelParameter).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
            {
                field.SetValue(chan, field.GetValue(this));
            }
            // The clone's ModificationId starts anew, so the ids of the last Update are dropped.
            chan.lastModificationId = chan.lastModificationIdContainer = -1;
            // The clone points weakly at the container passed in, which may differ from this
            // channel's; Update on the clone does work only if that container is a TheoreticalPSF.
            chan.container = new WeakReference(container);
            // Each integral that exists is replaced by the result of its own Clone, and a null
            // integral stays null.
            if (detectionDistribution != null) chan.detectionDistribution = this.detectionDistribution.Clone();
            if (illuminationDistribution != null) chan.illuminationDistribution = illuminationDistribution.Clone();
            return chan;
        }

        /// <summary>
        /// Compares this-PSFChannelParameter to another one in an optimized fashion i.e. avoiding property timestamp update in PSFParameter.
        /// </summary>
        /// <param name="other">Other instance of PSFChannelParameter.</param>
        /// <returns>True if load model parameters of both channel parameters are equal; false otherwise.</returns>
        public Boolean Matches(PSFChannelParameter other)
        {
            // The classifications are compared first as plain enum checks.
            if (source != other.source ||
                instrument != other.instrument ||
                imaging != other.imaging ||
                illumination != other.illumination)
                return false;

            // The three optional values are compared one way: a NaN on this side matches anything,
            // but a number here fails against a NaN there, so a.Matches(b) can differ from
            // b.Matches(a).
            if (!(Double.IsNaN(nACondensor) || nACondensor == other.nACondensor))
                return false;

            if (!(Double.IsNaN(naLightSheet) || naLightSheet == other.naLightSheet))
                return false;

            if (!(Double.IsNaN(pinholeSize) || pinholeSize == other.pinholeSize))
                return false;

            // Wavelengths and effectiveNA use plain inequality, so a NaN on either side fails the
            // match. The channel index must agree as well, so identical optics at different
            // positions do not match.
            if (illuminationWavelength != other.illuminationWavelength ||
                detectionWavelength != other.detectionWavelength ||
                effectiveNA != other.effectiveNA ||
                useExternalPsf != other.useExternalPsf ||
                isValid != other.isValid ||
                isAxialSymmetric != other.isAxialSymmetric ||
                channelIndex != other.channelIndex)
                return false;

            // A channel without a detection integral never matches, not even another channel
            // without one; an illumination integral is compared only when this channel has one.
            if (detectionDistribution == null || !detectionDistribution.Matches(other.detectionDistribution))
                return false;

            if (illuminationDistribution != null && !illuminationDistribution.Matches(other.illuminationDistribution))
                return false;

            return true;
        }
        /// <summary>
        /// Loads parameters from Xml.
        /// </summary>     
        /// <param name="st">Store to load parameters from.</param>
        public void LoadFromXml(IXStorage st)
        {
            // Each value goes through its public setter, so every real change calls SetModified,
            // raises a notification and runs Update, and missing elements load as NaN. Name,
            // Index, the classifications, IsValid and Info written by SaveToXml are not read back;
            // they are recomputed.
            this.IlluminationWavelength = st.GetElementValue<Double>("IlluminationWavelength", Double.NaN);
            this.DetectionWavelength = st.GetElementValue<Double>("DetectionWavelength", Double.NaN);
            this.PinholeSize = st.GetElementValue<Double>("PinholeSize", Double.NaN);
            this.NACondensor = st.GetElementValue<Double>("NACondensor", Double.NaN);
            this.NALightSheet = st.GetElementValue<Double>("NALightSheet", Double.NaN);
            this.AttachedPsfName = st.GetElementValue("AttachedPsfName", DefaultExtPsfName);

            // Goes through the Source setter, so a locked source keeps its current value; the
            // check below reads the resulting field, not the stored text.
            this.Source = st.GetConvertedElementValue<PsfSource>("PSFSource", PsfSource.Unknown);
            // An Unknown or missing source leaves UseExternalPsf as it was; any known source sets
            // the flag to whether that source is External.
            if (this.source != PsfSource.Unknown)
            {
                this.UseExternalPsf = (this.Source == PsfSource.External);
            }

            IXStorage m = st.GetElement("MultiviewParameter");
            // Cleared first so that a store without this element does not keep a previous
            // collection.
            this.MultiviewParameter = null;
            if (m != null)
            {
                TransformableItemsCollection transformItemsCollection = new TransformableItemsCollection();
                transformItemsCollection.LoadFromXml(m);
                // A loaded collection is kept only if it would give MultiView, i.e. its first item
                // has more than one entry; otherwise the channel is left single view with null.
                this.MultiviewParameter = (transformItemsCollection.Count > 0 && transformItemsCollection[0].Count > 1) ? transformItemsCollection : null;
            }
        }

        /// <summary>
        /// Serializes parameters to Xml.
        /// </summary>
        /// <param name="st">Store to load parameters to.</param>
        /// <remarks>Serialization order is intended for use in GUI representation.</remarks>
        public void SaveToXml(IXStorage st)
        {            
            st.RemoveNodes();
            
            st.AddElementValue("Name", channelName);
            // Name, Index and the four classifications are written for display; LoadFromXml reads
            // none of them back.
            st.AddElementValue("Index", PropertyConverter.GetInvariantStringFromInt32(channelIndex));

            st.AddElementValue("PSFSource", PropertyConverter.GetInvariantStringFromEnum<PsfSource>(source));
            st.AddElementValue("Instrument", PropertyConverter.GetInvariantStringFromEnum<Instrument>(instrument));
            st.AddElementValue("ImageFormation", PropertyConverter.GetInvariantStringFromEnum<ImageFormation>(imaging));
            st.AddElementValue("Illumination", PropertyConverter.GetInvariantStringFromEnum<Illumination>(illumination));
            st.AddElementValue("IlluminationWavelength", PropertyConverter.GetInvariantStringFromDouble(illuminationWavelength));
            st.AddElementValue("DetectionWavelength", PropertyConverter.GetInvariantStringFromDouble(detectionWavelength));
            st.AddElementValue("PinholeSize", PropertyConverter.GetInvariantStringFromDouble(pinholeSize));
            st.AddElementValue("NACondensor", PropertyConverter.GetInvariantStringFromDouble(nACondensor));
            st.AddElementValue("NALightSheet", PropertyConverter.GetInvariantStringFromDouble(naLightSheet));
            st.AddElementValue("AttachedPsfName", attachedPsfName);
            // The element is written only when a collection exists, which matches LoadFromXml
            // leaving MultiviewParameter null when the element is absent.
            if (this.MultiviewParameter != null)
            {
                var m = st.AddElement("MultiviewParameter");
                this.MultiviewParameter.SaveToXml(m);
            }

            st.AddElementValue("IsValid", PropertyConverter.GetInvariantStringFromBoolean(isValid));
            st.AddElementValue("IsAxialSymmetric", PropertyConverter.GetInvariantStringFromBoolean(isAxialSymmetric));

            // Info returns the external info when the external PSF is active, so the saved figures
            // describe whichever PSF the channel currently reports. The length values get a µm
            // suffix and the two sampling values do not.
            if (this.Info != null)
            {
                var i = st.AddElement("Info");
                i.AddElementValue("AxialAiryUnit", PropertyConverter.GetInvariantStringFromDouble(Info.AxialAU, 4) + " µm");
                i.AddElementValue("TransverseAiryUnit", PropertyConverter.GetInvariantStringFromDouble(Info.TransverseAU, 4) + " µm");
                i.AddElementValue("AxialFWHM", PropertyConverter.GetInvariantStringFromDouble(Info.AxialFWHM, 4) + " µm");
                i.AddElementValue("TransverseFWHM", PropertyConverter.GetInvariantStringFromDouble(Info.TransverseFWHM, 4) + " µm");
                i.AddElementValue("TransverseRayleigh", PropertyConverter.GetInvariantStringFromDouble(Info.TransverseRayleigh, 4) + " µm");
                i.AddElementValue("AxialSampling", PropertyConverter.GetInvariantStringFromDouble(Info.AxialSampling, 4));
                i.AddElementValue("TransverseSampling", PropertyConverter.GetInvariantStringFromDouble(Info.TransverseSampling, 4));
                i.AddElementValue("FocusShiftDueToSA", PropertyConverter.GetInvariantStringFromDouble(Info.FocusShift, 4) + " µm");
            }
        }

        /// <summary>
        /// Returns string representation of the container based on current property values.
        /// </summary>
        public override string ToString()
        {
            // Shows channel info only for a valid channel that an Update has given info; otherwise
            // it shows "Indeterminate". It reads channelInfo directly, not Info, so an external
            // PSF's info never appears here.
            return isValid && channelInfo != null ? channelInfo.ToString() : "Indeterminate";
        }

        /// <summary>
        /// Phase ring #9, implementing the phase related factor of the pupil function.
        /// </summary>
        /// <param name="r">Normalized radius - NA(r) = NA * r.</param>
        /// <returns>Phase exp(i*phi) describing the phase ring.</returns>
        Number PhaseRing0(Double r)
        {
            // The ring edges are given as NA values and divided by effectiveNA to get normalized
            // radii, e.g. with effectiveNA 1.4 the ring spans r ≈ 0.0386 to 0.0523. effectiveNA is
            // read on every call, so it follows the latest CompleteAndVerify.
            Double inner = (0.0541 / effectiveNA);
            Double outer = (0.07325 / effectiveNA);
            Double phase = -0.86; 
            Double sharp = 1000;
            // Each arctangent is a smoothed step, about +π/2 for r inside its edge and −π/2
            // outside; sharp = 1000 makes the transition roughly 0.001 wide in r.
            Double p1 = Math.Atan(sharp * (inner - r));
            Double p2 = Math.Atan(sharp * (outer - r));
            // Inside the inner edge both steps are +π/2, and outside the outer edge both are −π/2,
            // so psi = 0 and rho = 1. Between the edges p1 ≈ −π/2 and p2 ≈ +π/2, so psi = π/2 and
            // rho = (π − 0.86π)/π = 0.14.
            Double psi = 0.5 * (p2 - p1);            
            Double rho = (Math.PI + (phase * p2 - phase * p1)) / Math.PI;
            // Returns rho at angle psi as real and imaginary parts, so outside the ring the factor
            // is 1, and inside it is about 0 + 0.14i, scaling amplitude as well as shifting phase.
            return new Number(rho * Math.Cos(psi), rho * Math.Sin(psi));
        }

        /// <summary>
        /// Phase ring #1, implementing the phase related factor of the pupil function.
        /// </summary>
        /// <param name="r">Normalized radius - NA(r) = NA * r.</param>
        /// <returns>Phase exp(i*phi) describing the phase ring.</returns>
        Number PhaseRing1(Double r)
        {
            // Same smoothed ring as PhaseRing0 with wider edges; with effectiveNA 1.4 it spans r =
            // 0.08 to about 0.103.
            Double inner = (0.112 / effectiveNA);
            Double outer = (0.144 / effectiveNA);
            Double phase = -0.86;
            Double sharp = 1000;
            Double p1 = Math.Atan(sharp * (inner - r));
            Double p2 = Math.Atan(sharp * (outer - r));
            Double psi = 0.5 * (p2 - p1);
            Double rho = (Math.PI + (phase * p2 - phase * p1)) / Math.PI;
            return new Number(rho * Math.Cos(psi), rho * Math.Sin(psi));
        }

        /// <summary>
        /// Phase ring #2, implementing the phase related factor of the pupil function.
        /// </summary>
        /// <param name="r">Normalized radius - NA(r) = NA * r.</param>
        /// <returns>Phase exp(i*phi) describing the phase ring.</returns>
        Number PhaseRing2(Double r)
        {
            // Same formula again; with effectiveNA 1.4 the edges lie at r = 0.1575 and 0.2025.
            Double inner = (0.2205 / effectiveNA);
            Double outer = (0.2835 / effectiveNA);
            Double phase = -0.86;
            Double sharp = 1000;
            Double p1 = Math.Atan(sharp * (inner - r));
            Double p2 = Math.Atan(sharp * (outer - r));
            Double psi = 0.5 * (p2 - p1);
            Double rho = (Math.PI + (phase * p2 - phase * p1)) / Math.PI;
            return new Number(rho * Math.Cos(psi), rho * Math.Sin(psi));
        }

        /// <summary>
        /// Phase ring #3, implementing the phase related factor of the pupil function.
        /// </summary>
        /// <param name="r">Normalized radius - NA(r) = NA * r.</param>
        /// <returns>Phase exp(i*phi) describing the phase ring.</returns>
        Number PhaseRing3(Double r)
        {
            // Same formula again; with effectiveNA 1.4 the edges lie at r = 0.3125 and about
            // 0.402, and below effectiveNA 0.5625 the outer edge moves past r = 1.
            Double inner = (0.4375 / effectiveNA);
            Double outer = (0.5625 / effectiveNA);
            Double phase = -0.86;
            Double sharp = 1000;
            Double p1 = Math.Atan(sharp * (inner - r));
            Double p2 = Math.Atan(sharp * (outer - r));
            Double psi = 0.5 * (p2 - p1);
            Double rho = (Math.PI + (phase * p2 - phase * p1)) / Math.PI;
            return new Number(rho * Math.Cos(psi), rho * Math.Sin(psi));
        }
    }

    /// <summary>
    /// Collection of PSFChannelParameter.
    /// </summary>
    public class PSFChannelParameterCollection : ObservableCollection<PSFChannelParameter>
    {
        /// <summary>
        /// Indicates if channel index is contained.
        /// </summary>
        /// <param name="channelIndex">Index of the channel.</param>
        /// <returns>True if collection contains instance with given channelindex; False otherwise.</returns>
        internal Boolean Contains(Int32 channelIndex)
        {
            // A linear scan that stops at the first channel with this index; duplicate indices are
            // allowed, and any one of them gives true. Taking an Int32 makes this an overload
            // beside the inherited Contains(PSFChannelParameter), not a replacement.
            foreach (var par in this)
            {
                if (par.ChannelIndex == channelIndex) return true;
            }

            // An empty collection, or one where no channel carries the index, gives false.
            return false;
        }
    }
}
