/*
 * Holds the container-level optical and sampling settings of an acquisition together with one
 * PSFChannelParameter per image channel, and mirrors them into an image document through a
 * PSFParameterConnector. SetBinding creates the connector, has it write the document's values into
 * an XStorage and loads that store here with events frozen. After that, every property change
 * passes through the OnPropertyChanged override, which saves this object to a fresh store and
 * hands it to the connector whenever the two no longer match, then updates every channel.
 * ForceToNonAberrated swaps the aberration-specific values for their design values and keeps
 * backups for restoring and saving. GetParameters exports everything as ProcessingPSFMetadata, and
 * throughout NaN marks a value that is not set.
 */
using System;
using System.ComponentModel;

using Zenlelio.Micro;
using CyriTix;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Processing.Numerics;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// The main demand structure for a PSFProvider.
    /// </summary>
    /// <remarks>It contains all parameters that are used for psf generation.</remarks>
    public class PSFParameter : BindableObject, IXPersistable
    {
        /// <summary>
        /// Creates psf parameters bound to the given image document.
        /// </summary>
        /// <param name="imageDocument"></param>
        public PSFParameter(ImageDocument imageDocument)
            : base()
        {
            // Unlike the protected constructor, both public constructors switch delayed invocation
            // off before anything else happens.
            this.AllowDelayedInvokation = false;
            this.PropertyChanged += new PropertyChangedEventHandler(PSFParameter_PropertyChanged);

            // Binding can fail for a null document or one whose bounds total one element; Clear is
            // not called on this path, so the object then keeps its field initializers: no
            // channels, zero in most numeric fields and the initial value of
            // embeddingRefractiveIndex.
            SetBinding(imageDocument);
        }
        /// <summary>
        /// Copies another parameter set into a new, unbound instance; the connector is not copied,
        /// so no document receives write-backs until SetBinding or ConnectorUpdateNow with an image
        /// is called.
        /// </summary>
        public PSFParameter(PSFParameter p)
            : base()
        {
            this.AllowDelayedInvokation = false;
            this.PropertyChanged += new PropertyChangedEventHandler(PSFParameter_PropertyChanged);

            // Clear(true) empties the channel list and sets the numeric fields to NaN first; the
            // direct field assignments below bypass the setters, so no SetModified call and no
            // change event happens during copying.
            Clear(true);

            this.axialScale = p.axialScale;
            this.transverseScale = p.transverseScale;

            for (int i = 0; i < p.channelParameters.Count; i++)
            {
                // Each channel goes through Clone with this instance passed in, instead of p's
                // channel object being added to the new list.
                channelParameters.Add(p.channelParameters[i].Clone(this));
            }

            coverSlipRefractiveIndex = p.coverSlipRefractiveIndex;
            coverSlipThickness = p.coverSlipThickness;
            designCoverSlipRefractiveIndex = p.designCoverSlipRefractiveIndex;
            designCoverSlipThickness = p.designCoverSlipThickness;
            designImmersionRefractiveIndex = p.designImmersionRefractiveIndex;
            designWorkingDistance = p.designWorkingDistance;
            embeddingRefractiveIndex = p.embeddingRefractiveIndex;
            embeddingThickness = p.embeddingThickness;
            gratingPeriod = p.gratingPeriod;
            immersionRefractiveIndex = p.immersionRefractiveIndex;
            objectiveNA = p.objectiveNA;
            objectiveMagnification = p.objectiveMagnification;
            objectiveString = p.objectiveString;
            optovarMagnification = p.optovarMagnification;
            orientation = p.orientation;
            pinholeGeometry = p.pinholeGeometry;
            pupilGeometry = p.pupilGeometry;
            // forceToNonAberrated, isOrientationForced and the five backup fields are not copied
            // and keep their defaults here.
            dimension = p.dimension;
        }
        /// <summary>
        /// For derived types: no binding is made, and Clear(true) leaves an empty channel list with
        /// NaN in the container numbers.
        /// </summary>
        protected PSFParameter()
            : base()
        {
            this.PropertyChanged += new PropertyChangedEventHandler(PSFParameter_PropertyChanged);

            Clear(true);
        }

        void PSFParameter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
         
        }

        /// <summary>
        /// Illumination type -  defines how a theoretical PSF is built in x-y dimension.
        /// </summary>
        public PupilGeometry PupilGeometry
        {
            get
            {
                return pupilGeometry;
            }
            // Like most setters here it only acts on a real change, then calls SetModified and
            // raises the event; the OnPropertyChanged override may then push the new state into
            // the bound document and updates all channels.
            set
            {
                if (pupilGeometry != value)
                {
                    pupilGeometry = value;
                    SetModified();
                    OnPropertyChanged("PupilGeometry");
                }
            }
        }

        /// <summary>
        /// Detection type -  defines how a theoretical PSF is built in x-y dimension.
        /// </summary>
        public PinholeGeometry PinholeGeometry
        {
            get
            {
                return pinholeGeometry;
            }
            // GetParameters exports this geometry only when the combined Instrument of all
            // channels is SpotScanning; otherwise it reports null.
            set
            {
                if (pinholeGeometry != value)
                {
                    pinholeGeometry = value;
                    SetModified();
                    OnPropertyChanged("PinholeGeometry");
                }
            }
        }

        /// <summary>
        /// Defines whether the odd Z section is or should be positioned above or below the image focus.
        /// </summary>
        public ZStackOrientation Orientation
        {
            get
            {
                return orientation;
            }
            // Private: from outside the only way in is ForceOrientation. Any real change made
            // through here sets isOrientationForced, while LoadFromXml writes the field directly
            // and clears the flag instead.
            private set
            {
                if (orientation != value)
                {
                    orientation = value;
                    isOrientationForced = true;
                    SetModified();
                    OnPropertyChanged("Orientation");
                }
            }
        }

        /// <summary>
        /// Indicates that the orientation is forced by instruments that don't have control about the col or row
        /// dimension, so do force the Z direction.
        /// </summary>
        public bool IsOrientationForced
        {
            // Becomes true only through an actual change in the Orientation setter; LoadFromXml
            // resets it, and both the copy and the protected constructor leave it false.
            get
            {
                return isOrientationForced;
            }
        }

        /// <summary>
        /// Only defined if all channels are synchronized
        /// </summary>
        public PsfSource Source
        {
            get
            {
                // Starts at None, so a null or empty channel list yields None.
                PsfSource src = PsfSource.None;
                if (channelParameters != null && channelParameters.Count > 0)
                {
                    int idx = 0;
                    foreach (PSFChannelParameter c in channelParameters)
                    {
                        // idx++ > 0 skips the comparison for the first channel, whose source only
                        // seeds src; e.g. sources Theoretical, Theoretical give Theoretical, while
                        // Theoretical, SigmaTh give None.
                        if (idx++ > 0 && src != c.Source)
                        {
                            // only if ALL are the same, we have a valid source here...
                            src = PsfSource.None;
                            break;
                        }
                        src = c.Source;
                    }
                }
                return src;
            }
        }

        /// <summary>
        /// Only defined if all channels are synchronized
        /// </summary>
        public Instrument Instrument
        {
            get
            {
                // Same scheme as Source: the first channel's instrument is kept unless a later
                // channel differs, which turns the result into None.
                Instrument ins = Instrument.NotSet;
                if (channelParameters != null && channelParameters.Count > 0)
                {
                    int idx = 0;
                    foreach (PSFChannelParameter c in channelParameters)
                    {

                        // The first channel only seeds ins; every later one must equal it, e.g.
                        // SpotScanning, SpotScanning gives SpotScanning, and any mix gives None.
                        if (idx++ > 0 && ins != c.Instrument)
                        {
                            // only if ALL are the same, we have a valid instrument here...
                            ins = Instrument.NotSet;
                            break;
                        }
                        ins = c.Instrument;
                    }
                }
                return ins;
            }
        }
        /// <summary>
        /// How many dimensions has the PSF
        /// </summary>
        public PsfDimension Dimension
        {
            get
            {
                return dimension;
            }
            set
            {
                // Dimension decides whether ForceOrientation has any effect: for XYOnly it is
                // ignored.
                if (dimension != value)
                {
                    dimension = value;
                    SetModified();
                    OnPropertyChanged("Dimension");
                }
            }
        }

        // a list of the parameters for each channel in the image
        private PSFChannelParameterCollection channelParameters = new PSFChannelParameterCollection();
        /// <summary>
        /// Collection of channel parameters
        /// </summary>
        public PSFChannelParameterCollection ChannelParameters
        {
            get
            {
                return channelParameters;
            }
            // Replacing the collection does not call SetModified, but the event still goes through
            // the OnPropertyChanged override, which may write back and then updates the channels
            // of the new collection.
            set
            {
                channelParameters = value;
                OnPropertyChanged("ChannelParameters");
            }
        }

        /// <summary>
        /// Like the other container numbers, NaN means unset here: Clear and LoadFromXml (for a
        /// missing element) put NaN into it.
        /// </summary>
        private double objectiveNA;
        /// <summary>
        /// The numerical aperture of the objective that was used during aquisition....
        /// </summary>
        public double NAObjective
        {
            get
            {
                return objectiveNA;
            }
            set
            {
                if (objectiveNA != value)
                {
                    objectiveNA = value;
                    SetModified();
                    OnPropertyChanged("NAObjective");
                }
            }
        }

        private double optovarMagnification;
        /// <summary>
        /// The optovar magnification of the optics system....
        /// </summary>
        public double OptovarMagnification
        {
            get
            {
                return optovarMagnification;
            }
            set
            {
                // Needed because NaN != NaN is true: without this check, assigning NaN to an
                // already unset value would count as a change and raise an event on every load of
                // a store lacking the element.
                if (double.IsNaN(optovarMagnification) && double.IsNaN(value)) return;

                if (optovarMagnification != value)
                {
                    // No SetModified call here, and the OnPropertyChanged override excludes this
                    // property name, so the change reaches listeners but is neither written back
                    // nor followed by a channel update.
                    optovarMagnification = value;
                    // no need for saving...
                    OnPropertyChanged("OptovarMagnification");
                }
            }
        } // OptovarMagnification

        private double objectiveMagnification;
        /// <summary>
        /// The magnification of the objective that was used during aquisition....
        /// </summary>
        public double ObjectiveMagnification
        {
            get
            {
                return objectiveMagnification;
            }
            set
            {
                // Same both-NaN check as for the optovar magnification, so loading a missing value
                // twice does not raise events.
                if (double.IsNaN(objectiveMagnification) && double.IsNaN(value)) return;

                if (objectiveMagnification != value)
                {
                    // Unlike OptovarMagnification, this name is not excluded in the
                    // OnPropertyChanged override, so even without SetModified the change can still
                    // be written back to the document and updates the channels.
                    objectiveMagnification = value;
                    // no need for saving...
                    OnPropertyChanged("ObjectiveMagnification");
                }
            }
        } // ObjectiveMagnification

        private double transverseScale;
        /// <summary>
        /// The pixel distance in transverse direction...
        /// </summary>
        public double TransverseScale
        {
            get
            {
                return transverseScale;
            }
            set
            {
                if (transverseScale != value)
                {
                    transverseScale = value;
                    SetModified();
                    OnPropertyChanged("TransverseScale");
                    // GratingFrequency is derived from this scale, so its listeners are told too,
                    // but only while a grating period is set; with a NaN period the frequency is
                    // NaN regardless of the scale.
                    if (!double.IsNaN(gratingPeriod)) OnPropertyChanged("GratingFrequency");
                }
            }
        }

        private double axialScale;
        /// <summary>
        /// The pixel distance in axial direction...
        /// </summary>
        public double AxialScale
        {
            get
            {
                return axialScale;
            }
            set
            {
                if (axialScale != value)
                {
                    axialScale = value;
                    SetModified();
                    OnPropertyChanged("AxialScale");
                }
            }
        } // AxialScale

        /// <summary>
        /// The grating period in [nm]
        /// </summary>
        private double gratingPeriod;
        /// <summary>
        /// The grating period in [nm]
        /// </summary>
        public double GratingPeriod
        {
            get
            {
                return gratingPeriod;
            }
            set
            {
                // Both-NaN check keeps repeated loads of a missing grating period from raising
                // change events.
                if (double.IsNaN(gratingPeriod) && double.IsNaN(value)) return;

                if (gratingPeriod != value)
                {
                    gratingPeriod = value;
                    SetModified();
                    OnPropertyChanged("GratingPeriod");
                }
            }
        }

        /// <summary>
        /// The grating frequency, derived from the grating period and the transverse scale.
        /// </summary>
        public double GratingFrequency
        {
            get
            {
                // Computed, not stored: e.g. period 400 and transverse scale 0.1 give 1000 / 40 =
                // 25. A NaN period or scale gives NaN, and a zero product gives infinity under
                // double arithmetic.
                return 1000.0 / (gratingPeriod * transverseScale);
            }
            set
            {
                // Inverts the getter: frequency 25 with scale 0.1 gives 1000 / 2.5 = 400 as the
                // new period.
                double p = 1000.0 / (value * transverseScale);
                // The period is only reassigned when IpMath.Compare, given 0.001, reports it
                // differs from the current one; the GratingPeriod setter then marks the object
                // modified and raises its own event before GratingFrequency is raised.
                if (!IpMath.Compare(gratingPeriod, p, 0.001))
                {
                    GratingPeriod = p;
                    OnPropertyChanged("GratingFrequency");
                }
            }
        }

        private double immersionRefractiveIndex;
        /// <summary>
        /// The immersion refractive index measured at ambient temperature.
        /// </summary>
        public double ImmersionRefractiveIndex
        {
            get
            {
                return immersionRefractiveIndex;
            }
            set
            {
                // Changing this affects IsAxialSymmetric, which compares it both with the design
                // immersion index and with the embedding index.
                if (immersionRefractiveIndex != value)
                {
                    immersionRefractiveIndex = value;
                    SetModified();
                    OnPropertyChanged("ImmersionRefractiveIndex");
                }
            }
        }


        private double coverSlipRefractiveIndex;
        /// <summary>
        /// The cover slip refractive index measured at ambient temperature.
        /// </summary>
        public double CoverSlipRefractiveIndex
        {
            get
            {
                return coverSlipRefractiveIndex;
            }
            set
            {
                if (coverSlipRefractiveIndex != value)
                {
                    // ForceToNonAberrated sets this to the design cover slip index through this
                    // setter while forcing and restores it from its backup afterwards.
                    coverSlipRefractiveIndex = value;
                    SetModified();
                    OnPropertyChanged("CoverSlipRefractiveIndex");
                }
            }
        }

        /// <summary>
        /// The refracive index of the embedding (inside the well) at ambient temperature.
        /// </summary>
        private double embeddingRefractiveIndex = 1.334;
        /// <summary>
        /// The refracive index of the embedding (inside the well) at ambient temperature.
        /// </summary>
        public double EmbeddingRefractiveIndex
        {
            get
            {
                return embeddingRefractiveIndex;
            }
            set
            {
                if (embeddingRefractiveIndex != value)
                {
                    // ForceToNonAberrated replaces this with the design immersion index while
                    // forcing, and Clear leaves it untouched, so it can survive a Clear with its
                    // previous value.
                    embeddingRefractiveIndex = value;
                    SetModified();
                    OnPropertyChanged("EmbeddingRefractiveIndex");
                }
            }
        }

        private double coverSlipThickness;
        /// <summary>
        /// The cover slip thickness at ambient temperature measured in [nm].
        /// </summary>
        public double CoverSlipThickness
        {
            get
            {
                return coverSlipThickness;
            }
            set
            {
                // ForceToNonAberrated sets this to the design thickness while forcing and restores
                // the backed-up value when forcing ends.
                if (coverSlipThickness != value)
                {
                    coverSlipThickness = value;
                    SetModified();
                    OnPropertyChanged("CoverSlipThickness");
                }
            }
        }

        private double embeddingThickness;
        /// <summary>
        /// The distance between cover slip and object plane measured in [nm].
        /// </summary>
        public double EmbeddingThickness
        {
            get
            {
                return embeddingThickness;
            }
            set
            {
                // Zero matters: IsAxialSymmetric accepts any embedding index when the thickness is
                // 0, and ForceToNonAberrated sets it to 0 while forcing.
                if (embeddingThickness != value)
                {
                    embeddingThickness = value;
                    SetModified();
                    OnPropertyChanged("EmbeddingThickness");
                }
            }
        }

        private double designImmersionRefractiveIndex;
        /// <summary>
        /// The immersion refractive index at standard temperature for which the objective was designed.
        /// </summary>
        public double DesignImmersionRefractiveIndex
        {
            get
            {
                return designImmersionRefractiveIndex;
            }
            set
            {
                if (designImmersionRefractiveIndex != value)
                {
                    designImmersionRefractiveIndex = value;
                    SetModified();
                    OnPropertyChanged("DesignImmersionRefractiveIndex");
                }
            }
        }


        private double designCoverSlipRefractiveIndex;
        /// <summary>
        /// The cover slip refractive index at standard temperature for which the objective was designed.
        /// </summary>
        public double DesignCoverSlipRefractiveIndex
        {
            get
            {
                return designCoverSlipRefractiveIndex;
            }
            set
            {
                if (designCoverSlipRefractiveIndex != value)
                {
                    designCoverSlipRefractiveIndex = value;
                    SetModified();
                    OnPropertyChanged("DesignCoverSlipRefractiveIndex");
                }
            }
        }

        private double designCoverSlipThickness;
        /// <summary>
        /// The cover slip thickness at standard temperature for which the objective was designed and measured in [nm].
        /// </summary>
        public double DesignCoverSlipThickness
        {
            get
            {
                return designCoverSlipThickness;
            }
            set
            {
                if (designCoverSlipThickness != value)
                {
                    designCoverSlipThickness = value;
                    SetModified();
                    OnPropertyChanged("DesignCoverSlipThickness");
                }
            }
        }

        private double designWorkingDistance;
        /// <summary>
        /// The max. working distance of the objective for which  it was designed an measured in [nm].
        /// </summary>
        public double DesignWorkingDistance
        {
            get
            {
                return designWorkingDistance;
            }
            set
            {
                // ForceToNonAberrated backs this value up when switched on and reassigns it from
                // that backup when switched off.
                if (designWorkingDistance != value)
                {
                    designWorkingDistance = value;
                    SetModified();
                    OnPropertyChanged("DesignWorkingDistance");
                }
            }
        }

        /// <summary>
        /// It must be assured that the PSF is rotational symmetric if dimension<=2.
        /// </summary>
        public bool IsAxialSymmetric
        {
            get
            {
                // True only when the used immersion index, cover slip index and cover slip
                // thickness equal their design values and the embedding either has the used
                // immersion index or zero thickness. Plain == is used, so a NaN in any compared
                // field makes its term false; e.g. after ForceToNonAberrated is switched on with
                // equal used and design immersion indices, the thickness is 0 and the cover slip
                // values equal the design ones, so this becomes true.
                return designImmersionRefractiveIndex == immersionRefractiveIndex // ni = ni0
                    && designCoverSlipRefractiveIndex == coverSlipRefractiveIndex // n0 = n00
                    && designCoverSlipThickness == coverSlipThickness // t0=t00
                    && (embeddingRefractiveIndex == ImmersionRefractiveIndex || embeddingThickness == 0.0); // ni0 = ns or d0 = 0
            }
        }

        /// <summary>
        /// Returns if this psf is valid (will produce an psf with all needed infomation for it).
        /// </summary>
        public bool IsValid
        {
            get
            {
                // A null or empty list gives false; otherwise the result is the AND of every
                // channel's IsValid, so one invalid channel invalidates the whole set.
                bool valid = false;
                if (channelParameters != null && channelParameters.Count > 0)
                {
                    valid = true;
                    foreach (PSFChannelParameter p in channelParameters)
                    {
                        valid = valid && p.IsValid;
                    }
                }

                return valid;
            }
        }

        /// <summary>
        /// Indicates if the PSF parameters are based on theoretical PSF or experimentally derived
        /// PSF values.
        /// </summary>
        public bool IsTheoretical
        {
            get
            {
                // Relies on the combined Source, so channels with mixed sources give None and
                // therefore false.
                return (Source == PsfSource.Theoretical || Source == PsfSource.SigmaTh);
            }
        }

        /// <summary>
        /// In case of some PSF data are aberration specific (aberration and immersion index / coverslip index changes..)
        /// we want this values to be halted. If 'forceToNonAberrated=true' this should me set to this value..
        /// </summary>
        private bool forceToNonAberrated;
        /// <summary>
        /// In case of some PSF data are aberration specific (aberration and immersion index / coverslip index changes..)
        /// we want this values to be halted. If 'forceToNonAberrated=true' this should me set to this value..
        /// </summary>
        public bool ForceToNonAberrated
        {
            get
            {
                return forceToNonAberrated;
            }
            set
            {
                // Raises ForceToNonAberratedBegin before any value changes and ForceToNonAberrated
                // after they are settled, so the OnPropertyChanged override can turn write
                // permission for aberration-specific values off while forcing begins and back on
                // once it ends.
                if (forceToNonAberrated != value)
                {
                    forceToNonAberrated = value;
                    OnPropertyChanged("ForceToNonAberratedBegin");
                    if (value)
                    {
                        // The current values are saved before being overwritten; the restore
                        // branch reads these backups, and SaveToXml writes
                        // embeddingThicknessBackup in place of the forced zero.
                        embeddingThicknessBackup = embeddingThickness;
                        coverSlipRefractiveIndexBackup = coverSlipRefractiveIndex;
                        embeddingRefractiveIndexBackup = embeddingRefractiveIndex;
                        coverSlipThicknessBackup = coverSlipThickness;
                        workingDistanceBackup = designWorkingDistance;

                        // These go through the setters, so each assignment raises its own change
                        // event and may write back to the document under the permission set for
                        // the Begin event.
                        EmbeddingThickness = 0;
                        CoverSlipRefractiveIndex = designCoverSlipRefractiveIndex;
                        // The design immersion index is taken only if it is above 1; e.g. a design
                        // index of 1.518 replaces the embedding index, while a NaN or 1.0 design
                        // index keeps the current one, since NaN > 1 is false.
                        EmbeddingRefractiveIndex = designImmersionRefractiveIndex > 1 ? designImmersionRefractiveIndex : embeddingRefractiveIndex;
                        CoverSlipThickness = designCoverSlipThickness;
                    }
                    else
                    {
                        // Restores from the backups taken when forcing was switched on; when the
                        // flag was first set by SetBinding or LoadFromXml paths, the backups hold
                        // whatever those paths stored.
                        EmbeddingThickness = embeddingThicknessBackup;
                        CoverSlipRefractiveIndex = coverSlipRefractiveIndexBackup;
                        EmbeddingRefractiveIndex = embeddingRefractiveIndexBackup;
                        CoverSlipThickness = coverSlipThicknessBackup;
                        DesignWorkingDistance = workingDistanceBackup;
                    }
                    SetModified();
                    OnPropertyChanged("ForceToNonAberrated");

                    // Finally the connector keeps write permission only when not forced, the same
                    // value the OnPropertyChanged override assigns before each write-back.
                    if (connector != null)
                    {
                        connector.WritePermissionForAberrationSpecificValues = !forceToNonAberrated;
                    }

                }
            }
        }

        /// <summary>
        /// Indicates whether the bound document is read only.
        /// </summary>
        public bool ReadOnlyBinding
        {
            get
            {
                // False while unbound; the setter is ignored without a connector, so the flag
                // cannot be set before a binding exists.
                return connector != null && connector.DocumentReadOnly;
            }
            set
            {
                if (connector != null)
                {
                    connector.DocumentReadOnly = value;
                }
            }
        }


        /// <summary>
        /// Indicates that the experiment contains multiview channels..
        /// </summary>
        public bool HasMultiviewChannels
        {
            get
            {
                // True as soon as any channel's ObservationMode is MultiView; an empty list gives
                // false.
                foreach (PSFChannelParameter ch in channelParameters)
                {
                    if (ch.ObservationMode == ObservationModes.MultiView) 
                        return true;
                }

                return false;
            }
        }


        /// <summary>
        /// Indicates that the channels have different psf sources..
        /// </summary>
        public bool HasMultipleSources
        {
            get
            {
                // Compares each channel with the combined Source, recomputed on every pass; when
                // channels disagree Source is None, so any channel with a real source yields true,
                // and when all agree every comparison is equal and the result is false.
                foreach (PSFChannelParameter ch in channelParameters)
                {
                    if (ch.Source != Source)
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Returns theoretical psf parameters for the channels that were not read from document, but
        /// created by theoretical psf parameters (this is usefull for OCM data, that contain multiview images).
        /// </summary>
        /// <returns></returns>
        public PSFParameter GetInitalPSFParameterClone()
        {
            // Precondition: this instance must be a TheoreticalPSF or derived from it, otherwise
            // the cast throws InvalidCastException.
            TheoreticalPSF clone = ((TheoreticalPSF)this).Clone();

            // With a connector that holds an initial store, the clone is reloaded from that store
            // while its channels have LockPsfSource set, which is reset afterwards; without one
            // the clone keeps this instance's current values.
            if (this.connector != null && this.connector.InitialStore != null)
            {
                clone.LockPsfSource(true);
                clone.LoadFromXml(this.connector.InitialStore);
                clone.LockPsfSource(false);
            }

            return clone;
        }

        /// <summary>
        /// Applies the flag only to the channels currently in the list; channels added later are
        /// not affected.
        /// </summary>
        public void LockPsfSource(bool lockPsfSource)
        {
            // this needs to lock channel source during data loading to set psf geometry correct on fill document
            foreach (PSFChannelParameter ch in channelParameters)
            {
                ch.LockPsfSource = lockPsfSource;
            }
        }

        /// <summary>
        /// This method gets the indizes of the channels of the image document
        /// and sets the psf channel parameters accordingly (in case of multiview images..)
        /// </summary>
        public void ResetIndizes()
        {
            // Only the first channel's ResetIndizes is called; nothing happens for an empty list.
            if (channelParameters.Count > 0)
            {
                channelParameters[0].ResetIndizes();
            }
        }


        /// <summary>
        /// Returns the array index for a given image channel index.
        /// This is important for multiview cases, where the index of the
        /// array could be invalid.
        /// </summary>
        /// <param name="imageChannelIndex"></param>
        /// <returns></returns>
        public int GetPSFChannelArrayIndex(int imageChannelIndex)
        {
            // Linear search by ChannelIndex that returns the list position; e.g. channels with
            // indices 0, 2, 3 map image channel 2 to position 1 and image channel 1 to -1.
            for (int i = 0; i < channelParameters.Count; i++)
            {
                if (channelParameters[i].ChannelIndex == imageChannelIndex)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Returns a channel parameter for the image channel index parameter.
        /// </summary>
        /// <param name="channelIndex"></param>
        /// <returns></returns>
        public PSFChannelParameter GetPSFChannelParameter(int channelIndex)
        {
            // Returns null when the collection does not report channelIndex as contained;
            // otherwise whatever its int indexer yields for that value.
            if (channelParameters.Contains(channelIndex)) return channelParameters[channelIndex];
            return null;
        }

        /// <summary>
        /// Return a suitable psf info for the image channel parameter.
        /// </summary>
        /// <param name="channelIndex"></param>
        /// <returns></returns>
        public PSFChannelInfo GetPSFChannelInfo(int channelIndex)
        {
            PSFChannelParameter pcp = GetPSFChannelParameter(channelIndex);

            // Null passes through for unknown channels, so callers must check the result before
            // using it.
            if (pcp != null) return pcp.Info;

            return null;
        }

        /// <summary>
        /// Sets the initial metadata from the image, reads from it and is allowed to write to it..
        /// </summary>
        /// <param name="imageDocument"></param>
        /// <returns></returns>
        public bool SetBinding(ImageDocument imageDocument)
        {
            // early exit...
            if (imageDocument == null || imageDocument.Bounds.GetTotalSize() == 1) return false;

            // The early exit returns false and keeps the current state; past it, a new connector
            // replaces any previous one without that one being disconnected or written back.
            connector = new PSFParameterConnector(imageDocument);
            // Permission is set from the flag as it stands before the connector serializes the
            // document.
            connector.WritePermissionForAberrationSpecificValues = !forceToNonAberrated;
            // from here on psf integrity is guaranteed, this makes no sense to be marked..
            XStorage st = new XStorage("PSF");
            // The document's values are read into a fresh store, which is both loaded into this
            // object and, if the connector has none yet, kept as its InitialStore for
            // GetInitalPSFParameterClone.
            connector.SaveToXml(st);

            // so we don't have to remember...
            bool f = this.forceToNonAberrated;
            // Cleared directly, without the setter, so LoadFromXml stores the real embedding
            // thickness instead of moving it to the backup and zeroing it.
            this.forceToNonAberrated = false;

            FreezeEvents(true);
            LoadFromXml(st);
            // Set again after LoadFromXml, which clears it on its last line, so whatever change
            // events follow, from unfreezing or from the ForceToNonAberrated setter, skip the
            // write-back in the OnPropertyChanged override.
            this.isXMLLoading = true;
            FreezeEvents(false);

            // now we have this...
            this.ForceToNonAberrated = f;
            this.isXMLLoading = false;

            if (connector.InitialStore == null)
            {
                connector.InitialStore = st;
            }

            // The result reflects the loaded channels: true only with at least one channel and
            // every channel valid.
            return IsValid;
        }

        /// <summary>
        /// Optionally pushes the current state into the document once more, then drops the
        /// connector; the push is skipped when saving is not requested, the document is read-only,
        /// or the connector already matches this object. Afterwards property changes reach no
        /// document.
        /// </summary>
        public void DisconnectBinding(bool saveCurrenteState)
        {
            if (connector != null)
            {
                if (saveCurrenteState && !ReadOnlyBinding && !connector.Matches(this))
                {
                    // from here on psf integrity is guaranteed, this makes no sense to be marked..
                    connector.WritePermissionForAberrationSpecificValues = !forceToNonAberrated;
                    XStorage st = new XStorage("PSF");
                    this.SaveToXml(st);
                    connector.LoadFromXml(st);
                }

                connector = null;
            }
        }

        /// <summary>
        /// Returns parameters that are needed to build the transformation and the index of the
        /// channel that appers.
        /// </summary>
        /// <param name="imageChannelIndex"></param>
        /// <param name="includeContainerParameter"></param>
        /// <returns></returns>
        public ProcessingPSFMetadata GetParameters(int imageChannelIndex, bool includeContainerParameter)
        {
            // Container values go in only when includeContainerParameter is true; the pinhole
            // geometry is set only when every channel reports SpotScanning and is null otherwise.
            ProcessingPSFMetadata psfParameters = new ProcessingPSFMetadata();

            if (includeContainerParameter)
            {
                psfParameters.NAObjective = objectiveNA;
                psfParameters.PupilGeometry = pupilGeometry;
                psfParameters.PinholeGeometry = this.Instrument == Instrument.SpotScanning ? pinholeGeometry : default(PinholeGeometry?);
                psfParameters.LateralMagnification = objectiveMagnification;
                psfParameters.OptovarMagnification = optovarMagnification;
                psfParameters.DesignCoverglassIndex = designCoverSlipRefractiveIndex;
                psfParameters.UsedCoverglassIndex = coverSlipRefractiveIndex;
                psfParameters.DesignCoverglassThickness = designCoverSlipThickness;
                psfParameters.UsedCoverglassThickness = coverSlipThickness;
                psfParameters.DesignImmersionIndex = designImmersionRefractiveIndex;
                psfParameters.UsedImmersionIndex = immersionRefractiveIndex;
                psfParameters.WorkingDistance = designWorkingDistance;
                psfParameters.EmbeddingIndex = embeddingRefractiveIndex;
                psfParameters.EmbeddingThickness = embeddingThickness;
                psfParameters.Dimension = dimension;
                psfParameters.ZStackDirection = orientation;
            }

            // The image channel index is translated to a list position; an unknown or invalid
            // channel returns the metadata without any channel entries.
            int idx = GetPSFChannelArrayIndex(imageChannelIndex);

            if (idx < 0 || !ChannelParameters[idx].IsValid) return psfParameters;

            // One blank entry is created per channel so that position idx exists, but only the
            // entry at idx is filled; e.g. three channels and a channel found at position 2 leave
            // entries 0 and 1 blank.
            for (int c = 0; c < ChannelParameters.Count; c++)
            {
                psfParameters.Channels.Add(new ProcessingPSFChannelMetadata());
            }

            // instruments can differe in channel to channel, woud be a bit strange
            // but could be used to describe which PSF data.
            Instrument ins = ChannelParameters[idx].Instrument;
            Illumination vrg = ChannelParameters[idx].Illumination;

            psfParameters.Channels[idx].Instrument = ins;
            psfParameters.Channels[idx].Illumination = vrg;
            psfParameters.Channels[idx].TransverseResolution = ChannelParameters[idx].Info.TransverseRayleigh;
            psfParameters.Channels[idx].AxialResolution = ChannelParameters[idx].Info.AxialFWHM;
            psfParameters.Channels[idx].DetectionWavelength = ChannelParameters[idx].DetectionWavelength;
            psfParameters.Channels[idx].IlluminationWavelength = ChannelParameters[idx].IlluminationWavelength;
            psfParameters.Channels[idx].ImageFormation = ChannelParameters[idx].Imaging;
            psfParameters.Channels[idx].Source = ChannelParameters[idx].Source;
            // Optional values are set only where they apply: pinhole size for SpotScanning,
            // condenser NA for Experimental illumination, light-sheet NA for ConfocalLineScanning;
            // otherwise they are null.
            psfParameters.Channels[idx].PinholeSize = ins == Instrument.SpotScanning ? ChannelParameters[idx].PinholeSize : null;
            psfParameters.Channels[idx].NACondenser = vrg == Illumination.Experimental ? ChannelParameters[idx].NACondensor : null;
            psfParameters.Channels[idx].NALightSheet = ins == Instrument.ConfocalLineScanning ? ChannelParameters[idx].NALightSheet : null;
            psfParameters.Channels[idx].SetMultiviewParameter(ChannelParameters[idx].MultiviewParameter);

            return psfParameters;
        }

        /// <summary>
        /// Returns a metadata object with all channel metadata that can be gotten by the psf parameters.
        /// </summary>
        /// <param name="psfParameters"></param>
        /// <returns></returns>
        public ProcessingPSFMetadata GetParameters(ProcessingPSFMetadata psfParameters)
        {
            // Reuses the given object after RemoveNodes on its Storage, or creates one when null;
            // unlike the other overload, the container values are always written.
            if (psfParameters == null)
                psfParameters = new ProcessingPSFMetadata();
            else
                psfParameters.Storage.RemoveNodes();

            psfParameters.NAObjective = objectiveNA;
            psfParameters.PupilGeometry = pupilGeometry;
            psfParameters.PinholeGeometry = this.Instrument == Instrument.SpotScanning ? pinholeGeometry : default(PinholeGeometry?);
            psfParameters.LateralMagnification = objectiveMagnification;
            psfParameters.OptovarMagnification = optovarMagnification;
            psfParameters.DesignCoverglassIndex = designCoverSlipRefractiveIndex;
            psfParameters.UsedCoverglassIndex = coverSlipRefractiveIndex;
            psfParameters.DesignCoverglassThickness = designCoverSlipThickness;
            psfParameters.UsedCoverglassThickness = coverSlipThickness;
            psfParameters.DesignImmersionIndex = designImmersionRefractiveIndex;
            psfParameters.UsedImmersionIndex = immersionRefractiveIndex;
            psfParameters.WorkingDistance = designWorkingDistance;
            psfParameters.EmbeddingIndex = embeddingRefractiveIndex;
            psfParameters.EmbeddingThickness = embeddingThickness;
            psfParameters.Dimension = dimension;
            psfParameters.ZStackDirection = orientation;

            // Channels are cleared and refilled with one blank entry per channel, so the result
            // has as many entries as this object has channels.
            psfParameters.Channels.Clear();
            
            for (int c = 0; c < ChannelParameters.Count; c++)
            {
                psfParameters.Channels.Add(new ProcessingPSFChannelMetadata());
            }

            for (int i = 0; i < ChannelParameters.Count; i++)
            {
                // The loop value i is treated as an image channel index and mapped to a position;
                // channels that are unmapped or invalid keep their blank entry.
                int idx = GetPSFChannelArrayIndex(i);

                if (idx < 0 || !ChannelParameters[idx].IsValid) continue;

                // instruments can differe in channel to channel, woud be a bit strange
                // but could be used to describe which PSF data.
                Instrument ins = ChannelParameters[idx].Instrument;
                Illumination vrg = ChannelParameters[idx].Illumination;

                psfParameters.Channels[idx].Instrument = ins;
                psfParameters.Channels[idx].Illumination = vrg;
                psfParameters.Channels[idx].TransverseResolution = ChannelParameters[idx].Info.TransverseRayleigh;
                psfParameters.Channels[idx].AxialResolution = ChannelParameters[idx].Info.AxialFWHM;
                psfParameters.Channels[idx].DetectionWavelength = ChannelParameters[idx].DetectionWavelength;
                psfParameters.Channels[idx].IlluminationWavelength = ChannelParameters[idx].IlluminationWavelength;
                psfParameters.Channels[idx].ImageFormation = ChannelParameters[idx].Imaging;
                psfParameters.Channels[idx].Source = ChannelParameters[idx].Source;
                // Same rules as in the single-channel overload: each optional value is filled only
                // for its matching instrument or illumination and is null otherwise.
                psfParameters.Channels[idx].PinholeSize= ins ==  Instrument.SpotScanning ? ChannelParameters[idx].PinholeSize : null;
                psfParameters.Channels[idx].NACondenser= vrg == Illumination.Experimental ? ChannelParameters[idx].NACondensor : null;
                psfParameters.Channels[idx].NALightSheet = ins == Instrument.ConfocalLineScanning ? ChannelParameters[idx].NALightSheet : null;
                psfParameters.Channels[idx].SetMultiviewParameter(ChannelParameters[idx].MultiviewParameter);
            }

            return psfParameters;
        }

        /// <summary>
        /// We need this for testig purposes only...
        /// </summary>
        public void CreateDebugDummyPSF()
        {
            // Fields are set directly, so no events fire and nothing is written back; values not
            // listed here, such as the magnifications and grating period, keep what they had.
            channelParameters.Clear();

            objectiveNA = 0.75;
            pupilGeometry = PupilGeometry.Conventional;
            transverseScale = 0.2;
            axialScale = 0.4;
            coverSlipRefractiveIndex = 1.515;
            designCoverSlipRefractiveIndex = 1.515;
            coverSlipThickness = 170;
            designCoverSlipThickness = 170;
            immersionRefractiveIndex = 1.0;
            designImmersionRefractiveIndex = 1.0;
            designWorkingDistance = 60;
            embeddingRefractiveIndex = 1.333;
            embeddingThickness = 0;

            PSFChannelParameter ch = new PSFChannelParameter(this, 0);
            ch.IlluminationWavelength = 540; // green
            ch.DetectionWavelength =  580;

            // The channel is added only if CompleteAndVerify returns true, so the list may end up
            // empty.
            if (ch.CompleteAndVerify())
            {
                channelParameters.Add(ch);
            }
        }

        /// <summary>
        /// Some devices are forcing the PSF orientation.
        /// </summary>
        /// <param name="forcedOrientation"></param>
        public void ForceOrientation(ZStackOrientation forcedOrientation)
        {
            // Ignored for XY-only PSFs; otherwise goes through the private setter, which marks the
            // orientation forced only when the value actually changes.
            if (dimension != PsfDimension.XYOnly)
                this.Orientation = forcedOrientation;
        }

        /// <summary>
        /// Compares a psf parameter with antoherone, used for dirty flag in PSFCompare...
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Matches(PSFParameter other)
        {
            // Grating period and both magnifications are skipped when NaN on this side, so e.g. a
            // NaN objective magnification matches any value in other; every other field uses plain
            // ==, so a NaN there makes the result false even against an identical object. After
            // the counts agree, channels are compared pairwise by position.
            if (
                axialScale == other.axialScale &&
                transverseScale == other.transverseScale &&
                coverSlipRefractiveIndex == other.coverSlipRefractiveIndex &&
                coverSlipThickness == other.coverSlipThickness &&
                designCoverSlipRefractiveIndex == other.designCoverSlipRefractiveIndex &&
                designCoverSlipThickness == other.designCoverSlipThickness &&
                designImmersionRefractiveIndex == other.designImmersionRefractiveIndex &&
                designWorkingDistance == other.designWorkingDistance &&
                embeddingRefractiveIndex == other.embeddingRefractiveIndex &&
                embeddingThickness == other.embeddingThickness &&
                (double.IsNaN(gratingPeriod) || gratingPeriod == other.gratingPeriod) &&
                immersionRefractiveIndex == other.immersionRefractiveIndex &&
                objectiveNA == other.objectiveNA &&
                (double.IsNaN(objectiveMagnification) ||  objectiveMagnification == other.objectiveMagnification) &&
                objectiveString == other.objectiveString &&
                (double.IsNaN(optovarMagnification) || optovarMagnification == other.optovarMagnification) &&
                orientation == other.orientation &&
                pinholeGeometry == other.pinholeGeometry && 
                pupilGeometry == other.pupilGeometry &&
                channelParameters.Count == other.channelParameters.Count
               )
            {

                for (int i = 0; i < channelParameters.Count; i++)
                {
                    if (!channelParameters[i].Matches(other.channelParameters[i])) return false;
                }

                return true;
            }

            return false;
        }

        #region IXPersistable Members

        public void LoadFromXml(IXStorage st)
        {
            // isXMLLoading keeps the setters below from writing back. Channels are deleted only
            // when the store has no Channels element; otherwise they are kept but reset so the
            // channel loop below can refill them.
            isXMLLoading = true;
            bool hasChannels = st.HasElement("Channels");
            Clear(!hasChannels);

            // Every value goes through its setter with NaN as the fallback for a missing element,
            // so unset values become NaN and changed ones raise events; DesignWorkingDistance
            // falls back to 0 instead.
            NAObjective = st.GetElementValue("NAObjective", double.NaN);
            OptovarMagnification = st.GetElementValue("OptovarMagnification", double.NaN);
            ObjectiveMagnification = st.GetElementValue("ObjectiveMagnification", double.NaN);
            TransverseScale = st.GetElementValue("TransverseScale", double.NaN);
            AxialScale = st.GetElementValue("AxialScale", double.NaN);
            GratingPeriod = st.GetElementValue("GratingPeriod", double.NaN);
            ImmersionRefractiveIndex = st.GetElementValue("ImmersionRefractiveIndex", double.NaN);
            CoverSlipRefractiveIndex = st.GetElementValue("CoverSlipRefractiveIndex", double.NaN);
            EmbeddingRefractiveIndex = st.GetElementValue("EmbeddingRefractiveIndex", double.NaN);
            CoverSlipThickness = st.GetElementValue("CoverSlipThickness", double.NaN);
            // While forced, the stored thickness goes only into the backup and the live value
            // stays 0, matching SaveToXml, which writes the backup in that state.
            if (ForceToNonAberrated)
            {
                embeddingThicknessBackup = st.GetElementValue("EmbeddingThickness", double.NaN);
                EmbeddingThickness = 0;
            }
            else
            {
                EmbeddingThickness = st.GetElementValue("EmbeddingThickness", double.NaN);
            }
            DesignImmersionRefractiveIndex = st.GetElementValue("DesignImmersionRefractiveIndex", double.NaN);
            DesignCoverSlipRefractiveIndex = st.GetElementValue("DesignCoverSlipRefractiveIndex", double.NaN);
            DesignCoverSlipThickness = st.GetElementValue("DesignCoverSlipThickness", double.NaN);
            DesignWorkingDistance = st.GetElementValue("DesignWorkingDistance", 0.0);

            // Enums are read with 0 passed as the fallback for a missing element, except the
            // pinhole geometry, which a document's connector store lacks and so keeps its value.
            PupilGeometry = st.GetConvertedElementValue<PupilGeometry>("PupilGeometry", 0);
            PinholeGeometry = st.GetConvertedElementValue<PinholeGeometry>("PinholeGeometry", pinholeGeometry);

            // Written to the field, bypassing the private setter, so loading never marks the
            // orientation forced, and the flag is cleared explicitly.
            orientation = st.GetConvertedElementValue<ZStackOrientation>("Orientation", 0);
            isOrientationForced = false;
            Dimension = st.GetConvertedElementValue<PsfDimension>("PsfDimension", 0);
            objectiveString = st.GetElementValue("ObjectiveString", string.Empty);
            
            // only channel settings are stored in this...
            if (!hasChannels) return;

            // we haven't found some channels after a xml read error to get an "old" version
            // of the channels
            IXStorage[] stChannels = st.GetElement("Channels").GetElements(null);
            // psfChannels collects channels in store order. A channel the collection reports for
            // the stored index is reloaded in place, or first replaced when the stored name
            // differs; unknown or negative indices get a new channel appended.
            PSFChannelParameterCollection psfChannels = new PSFChannelParameterCollection();
            foreach (IXStorage x in stChannels)
            {
                // A missing Index defaults to -1, and a missing Name becomes "Channel" plus the
                // index, e.g. "Channel2" for index 2.
                int channelIndex = PropertyConverter.GetInt32FromString(x.GetElementValue("Index", "-1"), -1);
                string channelName = x.GetElementValue("Name", "Channel" + channelIndex.ToString());

                if (channelIndex >= 0 && channelParameters.Contains(channelIndex))
                {
                    if (channelName != channelParameters[channelIndex].ChannelName)
                    {
                        channelParameters[channelIndex] = new PSFChannelParameter(this, channelIndex, channelName);
                    }
                    this.channelParameters[channelIndex].LoadFromXml(x);
                    psfChannels.Add(channelParameters[channelIndex]);
                }
                else
                {
                    PSFChannelParameter p = new PSFChannelParameter(this, channelIndex, channelName);
                    p.LoadFromXml(x);
                    psfChannels.Add(p);
                    channelParameters.Add(p);
                }
            }

            // When the store holds fewer channels than the list now does, the list is rebuilt from
            // psfChannels alone, dropping channels not in the store; e.g. 3 existing channels and
            // a store with 2 leave only those 2.
            if (stChannels.Length < channelParameters.Count)
            {
                channelParameters.Clear();

                foreach (PSFChannelParameter c in psfChannels)
                {
                    channelParameters.Add(c);
                }

            }
            // The "Update" event goes through the OnPropertyChanged override while isXMLLoading is
            // still true, so channels are updated but nothing is written back.
            OnPropertyChanged("Update");
            isXMLLoading = false;
        }

        public void SaveToXml(IXStorage st)
        {
            // The store is emptied first, so it holds only this object's values afterwards.
            // Doubles are written in invariant form, with 6 passed for the scales and 4 for NA,
            // magnifications and grating period.
            st.RemoveNodes();
            st.AddElementValue("NAObjective", PropertyConverter.GetInvariantStringFromDouble(objectiveNA, 4));
            st.AddElementValue("OptovarMagnification", PropertyConverter.GetInvariantStringFromDouble(optovarMagnification, 4));
            st.AddElementValue("ObjectiveMagnification", PropertyConverter.GetInvariantStringFromDouble(objectiveMagnification, 4));
            st.AddElementValue("TransverseScale", PropertyConverter.GetInvariantStringFromDouble(transverseScale, 6));
            st.AddElementValue("AxialScale", PropertyConverter.GetInvariantStringFromDouble(axialScale, 6));
            st.AddElementValue("GratingPeriod", PropertyConverter.GetInvariantStringFromDouble(gratingPeriod, 4));
            st.AddElementValue("ImmersionRefractiveIndex", PropertyConverter.GetInvariantStringFromDouble(immersionRefractiveIndex));
            st.AddElementValue("CoverSlipRefractiveIndex", PropertyConverter.GetInvariantStringFromDouble(coverSlipRefractiveIndex));
            st.AddElementValue("CoverSlipThickness", PropertyConverter.GetInvariantStringFromDouble(coverSlipThickness));
            // While forced, the backed-up real thickness is saved instead of the forced 0, so the
            // store keeps the acquisition value.
            if (ForceToNonAberrated)
            {
                st.AddElementValue("EmbeddingThickness", PropertyConverter.GetInvariantStringFromDouble(embeddingThicknessBackup));
            }
            else
            {
                st.AddElementValue("EmbeddingThickness", PropertyConverter.GetInvariantStringFromDouble(embeddingThickness));
            }
            st.AddElementValue("EmbeddingRefractiveIndex", PropertyConverter.GetInvariantStringFromDouble(embeddingRefractiveIndex));
            st.AddElementValue("DesignImmersionRefractiveIndex", PropertyConverter.GetInvariantStringFromDouble(designImmersionRefractiveIndex));
            st.AddElementValue("DesignCoverSlipRefractiveIndex", PropertyConverter.GetInvariantStringFromDouble(designCoverSlipRefractiveIndex));
            st.AddElementValue("DesignCoverSlipThickness", PropertyConverter.GetInvariantStringFromDouble(designCoverSlipThickness));
            st.AddElementValue("DesignWorkingDistance", PropertyConverter.GetInvariantStringFromDouble(designWorkingDistance));
            // IsAxialSymmetric, IsTheoretical, Source and Instrument are derived values written
            // for readers of the store; LoadFromXml does not read them back.
            st.AddElementValue("IsAxialSymmetric", PropertyConverter.GetInvariantStringFromBoolean(IsAxialSymmetric));
            st.AddElementValue("IsTheoretical", PropertyConverter.GetInvariantStringFromBoolean(IsTheoretical));
            st.AddElementValue("PupilGeometry", PropertyConverter.GetInvariantStringFromEnum(pupilGeometry));
            st.AddElementValue("PinholeGeometry", PropertyConverter.GetInvariantStringFromEnum(pinholeGeometry));
            st.AddElementValue("Orientation", PropertyConverter.GetInvariantStringFromEnum(orientation));
            st.AddElementValue("Source", PropertyConverter.GetInvariantStringFromEnum(Source));
            st.AddElementValue("Instrument", PropertyConverter.GetInvariantStringFromEnum(Instrument));
            
            st.AddElementValue("PsfDimension", PropertyConverter.GetInvariantStringFromEnum(dimension));
            st.AddElementValue("ObjectiveString", objectiveString);

            {
                IXStorage sub = st.AddElement("Channels");
                foreach (PSFChannelParameter pcp in channelParameters)
                {
                    // Each channel gets its own child element named "c" plus its ChannelIndex,
                    // e.g. "c2".
                    pcp.SaveToXml(sub.AddElement("c" + pcp.ChannelIndex.ToString()));
                }
            }
        }

        /// <summary>
        /// Null while unbound; set by SetBinding or ConnectorUpdateNow and cleared by
        /// DisconnectBinding, and every write-back path checks it for null first.
        /// </summary>
        private PSFParameterConnector connector;
        /// <summary>
        /// True while XML is loaded into this object; the OnPropertyChanged override and
        /// ConnectorUpdateNow skip write-back while it is set.
        /// </summary>
        private bool isXMLLoading = false;
        private bool isOrientationForced = false;
        #endregion

        public void ConnectorUpdateNow(IImage image = null)
        {

            // An image is used only to create a connector when none exists; the as cast gives null
            // for an image that is not an ImageDocument. Unlike SetBinding, no values are loaded
            // from the document and no InitialStore is recorded.
            if (this.connector == null && image != null)
            {
                this.connector = new PSFParameterConnector(image as ImageDocument);
            }


            // from here on psf integrity is guaranteed, this makes no sense to be marked..
            if (connector != null && !this.isXMLLoading && !ReadOnlyBinding)
            {
                // Pushes this object's state into the document when the two differ, under the same
                // conditions as the OnPropertyChanged override but without channel updates or
                // events.
                connector.WritePermissionForAberrationSpecificValues = !forceToNonAberrated;

                if (!connector.Matches(this))
                {
                    XStorage st = new XStorage("PSF");
                    this.SaveToXml(st);
                    connector.LoadFromXml(st);
                }
            }
        }

        #region Object overrides.

        /// <summary>
        /// Needed to make readable output string for PSF to be shown in GUI...
        /// </summary>
        /// <returns>string</returns>
        public override string ToString()
        {
            string ret;

            // An empty list gives "Indeterminate"; otherwise the channels' texts are joined with
            // newlines and no trailing newline, e.g. two channels give "A\nB".
            ret = channelParameters.Count > 0 ? string.Empty : "Indeterminate";

            for (int i = 0; i < channelParameters.Count; i++)
            {
                ret += channelParameters[i].ToString();
                if (i < channelParameters.Count - 1)
                    ret += "\n";
            }

            return ret;
        }

        /// <summary>
        /// Writes changed values back to the bound document and updates the channel parameters.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // Bookkeeping names are excluded from write-back and channel updates; all others,
            // including derived names like GratingFrequency and the "Update" event from
            // LoadFromXml, can reach the document.
            if (e.PropertyName != "ModificationId" &&
                e.PropertyName != "OptovarMagnification" &&
                e.PropertyName != "OptovarMagnification" &&
                e.PropertyName != "UpdatePsfProviderMetadata")
            {

                // Writes back only when bound, not loading and not read-only, and only if the
                // connector no longer matches this object.
                if (connector != null && !this.isXMLLoading && !ReadOnlyBinding)
                {
                    // Permission is reset from the flag on every write-back; the two checks below
                    // override it during a switch of ForceToNonAberrated, off while forcing begins
                    // and on once forcing has ended.
                    connector.WritePermissionForAberrationSpecificValues = !forceToNonAberrated;

                    if (!connector.Matches(this))
                    {
                        IXStorage st = new XStorage("PSF");
                        this.SaveToXml(st);

                        if (e.PropertyName == "ForceToNonAberratedBegin" && forceToNonAberrated)
                        {
                            connector.WritePermissionForAberrationSpecificValues = false;
                        }
                        if (e.PropertyName == "ForceToNonAberrated" && !forceToNonAberrated)
                        {
                            connector.WritePermissionForAberrationSpecificValues = true;
                        }

                        connector.LoadFromXml(st);
                    }
                }

                // Channels are updated even when nothing was written back, e.g. while loading or
                // unbound.
                Update();
            }

            // The base class is called last, after the document and the channels have been brought
            // in line.
            base.OnPropertyChanged(e);
        }

        protected void Update()
        {
            // Forwards to every channel in list order; called from the OnPropertyChanged override
            // for every name it does not exclude.
            foreach (PSFChannelParameter p in channelParameters)
            {
                p.Update();
            }
        }

        private void Clear(bool deleteChannelParameters)
        {
            // With deleteChannelParameters the list is emptied; otherwise each channel object is
            // kept but has its wavelengths, pinhole size, condenser and light-sheet NA set to NaN
            // and its source to None, with events frozen and RememberMissedEventsWhileFrozen false
            // during the reset.
            if (deleteChannelParameters)
            {
                channelParameters.Clear();
            }
            else
            {
                foreach (PSFChannelParameter chp in channelParameters)
                {
                    chp.RememberMissedEventsWhileFrozen = false;
                    chp.FreezeEvents(true);
                    chp.DetectionWavelength = chp.IlluminationWavelength = chp.PinholeSize = chp.NACondensor = chp.NALightSheet = double.NaN;
                    chp.Source = PsfSource.None;
                    chp.FreezeEvents(false);
                    chp.RememberMissedEventsWhileFrozen = true;
                }
            }


            // All container numbers except embeddingRefractiveIndex become NaN, written straight
            // to the fields so no events or write-back happen; enums, objectiveString and the
            // force flags stay as they are.
            objectiveNA = objectiveMagnification = optovarMagnification = gratingPeriod = immersionRefractiveIndex = coverSlipRefractiveIndex
                = coverSlipThickness = embeddingThickness = transverseScale = axialScale = designImmersionRefractiveIndex = designCoverSlipRefractiveIndex
                = designCoverSlipThickness = designWorkingDistance = Double.NaN;
        }


        #endregion

        /// <summary>
        /// Only copied, loaded, saved and compared here; no property exposes it.
        /// </summary>
        private string objectiveString = "Unknown";
        /// <summary>
        /// Backups filled when ForceToNonAberrated is switched on and read back when it is switched
        /// off; embeddingThicknessBackup is also written by LoadFromXml and read by SaveToXml while
        /// forced.
        /// </summary>
        private double coverSlipThicknessBackup;
        private double coverSlipRefractiveIndexBackup;
        private double embeddingRefractiveIndexBackup;
        private double embeddingThicknessBackup;
        private double workingDistanceBackup;

        /// <summary>
        /// Both geometries start at these values, and Clear does not reset them.
        /// </summary>
        private PupilGeometry pupilGeometry = PupilGeometry.Conventional;
        private PinholeGeometry pinholeGeometry = PinholeGeometry.Linear;
        /// <summary>
        /// orientation and dimension start at their enums' zero value.
        /// </summary>
        private ZStackOrientation orientation;
        private PsfDimension dimension;

    }
}
