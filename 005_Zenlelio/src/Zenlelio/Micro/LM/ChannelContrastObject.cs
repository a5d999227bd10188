/*
 * Models the contrast methods a channel can use, with a fluorescence variant backed by a dye data
 * set. The base class holds display data and raises PropertyChanged from every setter. It persists
 * through IXPersistable via protected virtual Core methods, and its Clone makes a copy by
 * round-tripping through XML. The fluorescence subclass takes its name, short name and color from
 * its dye. It computes sampled spectra and peak-based band spectra on first read and caches them
 * until the dye is replaced. Loading resolves the stored dye through the DyeManager singleton.
 */
using System;
using System.ComponentModel;
using System.Linq;

using System.Windows.Media;

using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.LM
{
    /// <summary>
    /// Represents a tool of contrasting: e.g. Phase, DIC, Fluorescence and so on.
    /// </summary>
    public class ChannelContrastObject : INotifyPropertyChanged, IXPersistable, ICloneable
    {
        #region Private Fields

        // Human readable construction method Name
        private string name;

        // Human readable construction method Short Name
        private string shortName;

        // Human readable construction method Description
        private string description;

        // Current Construction method illumination type
        private IlluminationType illuminationType;

        // Contained Construction methods
        private ContrastManagerContrastMethods contrastMethods = ContrastManagerContrastMethods.Unknown;

        // Current contrast x
        private ContrastTypes contrastTypes;

        // Current Construction method color
        private Color color = Colors.White;

        #endregion Private Fields

        #region Constructors

        /// <summary>
        /// Leaves the name null and the color white; contrastMethods keeps its Unknown initializer,
        /// and illuminationType and contrastTypes keep their enum default values.
        /// </summary>
        public ChannelContrastObject()
        {
        }

        public ChannelContrastObject(string name)
        {
            this.name = name;
        }

        public ChannelContrastObject(string name, IlluminationType illuminationType)
        {
            this.name = name;
            this.illuminationType = illuminationType;
        }

        public ChannelContrastObject(string name, IlluminationType illuminationType, ContrastManagerContrastMethods contrastMethods)
        {
            this.name = name;
            this.illuminationType = illuminationType;
            this.contrastMethods = contrastMethods;
        }

        /// <summary>
        /// Sets every field except description and color, so the color stays at its white
        /// initializer.
        /// </summary>
        public ChannelContrastObject(string name, string shortName, IlluminationType illuminationType, ContrastManagerContrastMethods contrastMethods, ContrastTypes contrastTypes)
        {
            this.name = name;
            this.shortName = shortName;
            this.illuminationType = illuminationType;
            this.contrastMethods = contrastMethods;
            this.contrastTypes = contrastTypes;
        }

        #endregion Constructors

        #region Public Events

        /// <summary>
        /// Raised only through OnPropertyChanged, once per setter call.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Public Events

        #region Public Properties

        /// <summary>
        /// Each property setter assigns the field and then raises PropertyChanged with its own
        /// name, with no equality check, so assigning an unchanged value still notifies.
        /// </summary>
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                this.OnPropertyChanged("Name");
            }
        }

        public string ShortName
        {
            get { return shortName; }
            set
            {
                shortName = value;
                this.OnPropertyChanged("ShortName");
            }
        }

        public string Description
        {
            get { return description; }
            set
            {
                description = value;
                this.OnPropertyChanged("Description");
            }
        }

        public IlluminationType IlluminationType
        {
            get { return illuminationType; }
            set
            {
                illuminationType = value;
                this.OnPropertyChanged("IlluminationType");
            }
        }

        public ContrastManagerContrastMethods ContrastMethods
        {
            get { return contrastMethods; }
            set
            {
                contrastMethods = value;
                this.OnPropertyChanged("ContrastMethods");
            }
        }

        public ContrastTypes ContrastTypes
        {
            get { return contrastTypes; }
            set
            {
                contrastTypes = value;
                this.OnPropertyChanged("ContrastTypes");
            }
        }

        public Color Color
        {
            get { return color; }
            set
            {
                color = value;
                this.OnPropertyChanged("Color");
            }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// The base returns the same white used by the color field initializer; the fluorescence
        /// override returns the dye's emission color, so callers can restore Color to its starting
        /// value.
        /// </summary>
        public virtual Color GetOriginalColor()
        {
            return Colors.White;
        }

        /// <summary>
        /// Raises the event only when at least one handler is subscribed.
        /// </summary>
        public void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Identity is the Name alone, so two objects named "TL Phase" are equal even if their
        /// illumination differs. A FluorescenceContrastObject argument always yields false, so a
        /// plain object never equals a fluorescence one.
        /// </summary>
        public override bool Equals(object obj)
        {
            ChannelContrastObject that = obj as ChannelContrastObject;
            if (that == null || obj is FluorescenceContrastObject)
                return false;

            return this.Name == that.Name;
        }

        /// <summary>
        /// Hashes the same Name that Equals compares, so equal objects land in the same hash
        /// bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Name.GetHashCode();
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Copies by writing this object to XML under the element name "ChannelContrastObject" and
        /// loading that text into a fresh instance, so every persisted field carries over;
        /// PropertyChanged handlers stay behind on the original.
        /// </summary>
        public virtual object Clone()
        {
            var clonedObj = new ChannelContrastObject();
            return clonedObj.LoadFromXmlString<ChannelContrastObject>(this.GetXmlString("ChannelContrastObject"));
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Both interface members forward to protected virtual Core methods, so subclasses can
        /// extend persistence while the interface methods stay off the public surface.
        /// </summary>
        void IXPersistable.LoadFromXml(IXStorage st)
        {
            this.LoadFromXmlCore(st);
        }

        void IXPersistable.SaveToXml(IXStorage st)
        {
            this.SaveToXmlCore(st);
        }

        /// <summary>
        /// Missing elements fall back to the defaults passed in: empty strings, None or Unknown
        /// enums, and white. Values are assigned through the properties, so each one raises
        /// PropertyChanged.
        /// </summary>
        protected virtual void LoadFromXmlCore(IXStorage st)
        {
            this.Name = st.GetElementValue("Name", string.Empty);
            this.ShortName = st.GetElementValue("ShortName", string.Empty);
            this.Description = st.GetElementValue("Description", string.Empty);
            this.IlluminationType =
                PropertyConverter.GetEnumFromString(
                    st.GetElementValue("IlluminationType", string.Empty), IlluminationType.None);
            this.ContrastMethods =
                PropertyConverter.GetEnumFromString(
                    st.GetElementValue("ContrastMethods", string.Empty), ContrastManagerContrastMethods.Unknown);
            this.ContrastTypes =
                PropertyConverter.GetEnumFromString(
                    st.GetElementValue("ContrastTypes", string.Empty), ContrastTypes.Unknown);
            this.Color =
                PropertyConverter.GetColorFromInvariantString(
                    st.GetElementValue("Color", Colors.White.ToString()),
                    Colors.White);
        }

        /// <summary>
        /// Reads the fields directly, so no notifications fire; enums and the color are written as
        /// invariant strings in the form LoadFromXmlCore parses back.
        /// </summary>
        protected virtual void SaveToXmlCore(IXStorage st)
        {
            st.AddElementValue("Name", this.name);
            st.AddElementValue("ShortName", this.shortName);
            st.AddElementValue("Description", this.description);
            st.AddElementValue("IlluminationType", PropertyConverter.GetInvariantStringFromEnum(this.illuminationType));
            st.AddElementValue(
                "ContrastMethods", PropertyConverter.GetInvariantStringFromEnum(this.contrastMethods));
            st.AddElementValue(
                "ContrastTypes", PropertyConverter.GetInvariantStringFromEnum(this.contrastTypes));
            st.SetElementValue("Color", PropertyConverter.GetInvariantStringFromColor(this.color));
        }

        #endregion Private Methods
    }

    /// <summary>
    /// Fluorescence tool of contrasting
    /// </summary>
    public class FluorescenceContrastObject : ChannelContrastObject
    {
        /// <summary>
        /// Chooses which sampled peak CreateBandSpectrum centres its band on.
        /// </summary>
        private enum DyeComponent
        {
            Excitation,
            Emission
        }

        #region private data members

        /// <summary>
        /// The constructor and the Dye setter both reject null.
        /// </summary>
        private Purl.Net.Exeml.ExemlDataSet dye;
        /// <summary>
        /// These flags are set on the first read of the band or sampled properties, so each kind of
        /// loading runs at most once per dye; the Dye setter clears them.
        /// </summary>
        private bool bandSpectraLoaded;
        private bool sampledSpectraLoaded;

        /// <summary>
        /// The two band fields and their integrals are filled together by LoadBandSpectra; the
        /// sampled fields and their integrals are filled by LoadSampledSpectra.
        /// </summary>
        private BandSpectrum excitationBandSpectrum;
        private BandSpectrum emissionBandSpectrum;
        private Purl.Net.Exeml.SpectrumDataCollection excitationSampledSpectrum;
        private Purl.Net.Exeml.SpectrumDataCollection emissionSampledSpectrum;

        private double excitationBandIntegral;
        private double emissionBandIntegral;
        private double excitationSampledIntegral;
        private double emissionSampledIntegral;

        #endregion private data members

        #region Constructors

        /// <summary>
        /// Starts from a new, empty dye data set, so the null check in the next constructor passes
        /// and UpdatePropertiesFromDye reads from that empty set.
        /// </summary>
        public FluorescenceContrastObject()
            : this(new Purl.Net.Exeml.ExemlDataSet())
        {
        }

        /// <summary>
        /// The base receives a null name, which UpdatePropertiesFromDye then replaces with the
        /// dye's display name.
        /// </summary>
        public FluorescenceContrastObject(Purl.Net.Exeml.ExemlDataSet dye)
            : base(null, IlluminationType.Fluorescence, ContrastManagerContrastMethods.ReflectedLightFluorescence)
        {
            if (dye == null)
            {
                throw new ArgumentNullException("dye");
            }

            this.dye = dye;
            this.UpdatePropertiesFromDye();
        }

        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// The setter rejects null and ignores a value that compares equal to the current dye. It
        /// clears both load flags so the next spectrum read recomputes. It does not call
        /// UpdatePropertiesFromDye, so Name, ShortName and Color keep their old values until a
        /// caller does that, as LoadFromXmlCore does.
        /// </summary>
        public Purl.Net.Exeml.ExemlDataSet Dye
        {
            get { return dye; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                if (this.Dye != value)
                {
                    dye = value;
                    this.bandSpectraLoaded = false;
                    this.sampledSpectraLoaded = false;
                    this.OnPropertyChanged("Dye");
                }
            }
        }

        /// <summary>
        /// All four band accessors share bandSpectraLoaded, so the first read of any of them builds
        /// both band spectra and both integrals.
        /// </summary>
        public BandSpectrum ExcitationBandSpectrum
        {
            get
            {
                if (!this.bandSpectraLoaded)
                {
                    this.LoadBandSpectra();
                }
                return this.excitationBandSpectrum;
            }
        }

        public BandSpectrum EmissionBandSpectrum
        {
            get
            {
                if (!this.bandSpectraLoaded)
                {
                    this.LoadBandSpectra();
                }
                return this.emissionBandSpectrum;
            }
        }

        public double ExcitationBandIntegral
        {
            get
            {
                if (!this.bandSpectraLoaded)
                {
                    this.LoadBandSpectra();
                }
                return this.excitationBandIntegral;
            }
        }

        public double EmissionBandIntegral
        {
            get
            {
                if (!this.bandSpectraLoaded)
                {
                    this.LoadBandSpectra();
                }
                return this.emissionBandIntegral;
            }
        }

        /// <summary>
        /// All four sampled accessors share sampledSpectraLoaded in the same way, through
        /// LoadSampledSpectra.
        /// </summary>
        public double ExcitationSampledIntegral
        {
            get
            {
                if (!this.sampledSpectraLoaded)
                {
                    this.LoadSampledSpectra();
                }
                return this.excitationSampledIntegral;
            }
        }

        public double EmissionSampledIntegral
        {
            get
            {
                if (!this.sampledSpectraLoaded)
                {
                    this.LoadSampledSpectra();
                }
                return this.emissionSampledIntegral;
            }
        }

        public Purl.Net.Exeml.SpectrumDataCollection ExcitationSampledSpectrum
        {
            get
            {
                if (!this.sampledSpectraLoaded)
                {
                    this.LoadSampledSpectra();
                }
                return this.excitationSampledSpectrum;
            }
        }

        public Purl.Net.Exeml.SpectrumDataCollection EmissionSampledSpectrum
        {
            get
            {
                if (!this.sampledSpectraLoaded)
                {
                    this.LoadSampledSpectra();
                }
                return this.emissionSampledSpectrum;
            }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Name always follows the dye. ShortName is taken from the first non-null emitter name
        /// whose type is "short", and stays unchanged when there is none. Color is reset to the
        /// dye's emission color.
        /// </summary>
        public void UpdatePropertiesFromDye()
        {
            this.Name = this.Dye.DisplayName;

            var shortNameElement =
                this.Dye.Emitter.Names.FirstOrDefault(n => n != null && n.NameType == "short");
            if (shortNameElement != null)
            {
                this.ShortName = shortNameElement.Value;
            }

            this.Color = Purl.Net.Exeml.Color.RgbColor.ToColor(this.Dye.EmissionColor);
        }

        /// <summary>
        /// Converts the dye's emission color again on each call instead of returning Color, so a
        /// color the user has changed can be reset.
        /// </summary>
        public override Color GetOriginalColor()
        {
            Color originalColor = Purl.Net.Exeml.Color.RgbColor.ToColor(this.Dye.EmissionColor);
            return originalColor;
        }

        /// <summary>
        /// Identity is the dye's Id plus its Collection, and the name is ignored. Together with the
        /// base check, plain and fluorescence objects never compare equal in either direction.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as FluorescenceContrastObject;
            if (other == null)
                return false;

            return this.Dye.Id == other.Dye.Id && this.Dye.Collection == other.Dye.Collection;
        }

        /// <summary>
        /// XORs the hashes of the same two values Equals compares, so equal objects hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            if (this.Dye == null)
                return base.GetHashCode();
            return this.Dye.Id.GetHashCode() ^ this.Dye.Collection.GetHashCode();
        }

        /// <summary>
        /// Does not use the base XML round trip: it clones the dye and builds a new object from it.
        /// Name, ShortName and Color come from the dye, while Description, ContrastTypes and any
        /// Color change on this instance are not copied.
        /// </summary>
        public override object Clone()
        {
            var dyeClone = (Purl.Net.Exeml.ExemlDataSet)this.dye.Clone();
            return new FluorescenceContrastObject(dyeClone);
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Appends the dye id and the collection Guid as text after the base fields;
        /// LoadFromXmlCore parses them back with Guid.TryParse.
        /// </summary>
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            st.AddElementValue("dye_id", this.Dye.Id);

            st.AddElementValue("collection_id", this.Dye.Collection.ToString());
        }

        /// <summary>
        /// With no dye_id stored, the method returns before the base fields are read. The dye is
        /// resolved first and the base load runs last, so stored Name, ShortName and Color override
        /// the values UpdatePropertiesFromDye derived. If the collection id is not a valid Guid,
        /// AllDyes is searched by id, with built-in dyes ahead of user dyes. A dye that is found is
        /// cloned, so this object holds its own copy. If none is found, the current dye is kept.
        /// </summary>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            var dyeId = st.GetElementValue("dye_id", string.Empty);
            if (string.IsNullOrWhiteSpace(dyeId))
            {
                return;
            }

            Guid collectionId;
            Purl.Net.Exeml.ExemlDataSet dye;
            if (Guid.TryParse(st.GetElementValue("collection_id", string.Empty), out collectionId))
            {
                dye = DyeManager.Instance.FindDye(collectionId, dyeId);
            }
            else
            {
                dye = DyeManager.Instance.AllDyes.FirstOrDefault(d => d != null && d.Id == dyeId);
            }

            if (dye != null)
            {
                this.Dye = (Purl.Net.Exeml.ExemlDataSet)dye.Clone();
                this.UpdatePropertiesFromDye();
            }

            base.LoadFromXmlCore(st);
        }

        /// <summary>
        /// Builds a single band centred on the chosen sampled peak, with a half width equal to the
        /// distance between the excitation and emission peaks, clamped to the Band wavelength
        /// limits. For example, peaks at 490 and 520 give a half width of 30, so the excitation
        /// band is 460 to 520 and the emission band is 490 to 550. Reading the sampled spectra here
        /// triggers LoadSampledSpectra if it has not run yet.
        /// </summary>
        private static BandSpectrum CreateBandSpectrum(
        FluorescenceContrastObject dye,
        DyeComponent component)
        {
            var bands = new System.Collections.Generic.List<BandSpectrum.Band>();

            double ex = dye.ExcitationSampledSpectrum.Maximum.X;
            double em = dye.EmissionSampledSpectrum.Maximum.X;

            double peakDelta = Math.Abs(ex - em);

            const double bandHalfWidthOfPeakDistance = 1.0;
            double halfWidth = bandHalfWidthOfPeakDistance * peakDelta;

            switch (component)
            {
                case DyeComponent.Excitation:
                    {
                        double xMin = Math.Max(BandSpectrum.Band.MinWavelength, ex - halfWidth);
                        double xMax = Math.Min(BandSpectrum.Band.MaxWavelength, ex + halfWidth);

                        bands.Add(new BandSpectrum.Band(xMin, xMax));
                        break;
                    }

                case DyeComponent.Emission:
                    {
                        double xMin = Math.Max(BandSpectrum.Band.MinWavelength, em - halfWidth);
                        double xMax = Math.Min(BandSpectrum.Band.MaxWavelength, em + halfWidth);

                        bands.Add(new BandSpectrum.Band(xMin, xMax));
                        break;
                    }
            }

            var spectrum = new BandSpectrum(bands.ToArray());
            return spectrum;
        }

        /// <summary>
        /// The flag is set only after both spectra and both integrals are computed, so an exception
        /// part way through leaves it false and the next read tries again.
        /// </summary>
        private void LoadBandSpectra()
        {
            this.excitationBandSpectrum = CreateBandSpectrum(this, DyeComponent.Excitation);
            this.emissionBandSpectrum = CreateBandSpectrum(this, DyeComponent.Emission);

            this.excitationBandIntegral = this.excitationBandSpectrum.Integrate();
            this.emissionBandIntegral = this.emissionBandSpectrum.Integrate();
            this.bandSpectraLoaded = true;
        }

        /// <summary>
        /// Excitation falls back from ExcitationSpectrum to ExtinctionSpectrum, then to
        /// TransmittanceDataCollection.Zero, which spans 200 to 1000 nm at zero and so integrates
        /// to 0. Emission is taken directly from the dye.
        /// </summary>
        private void LoadSampledSpectra()
        {
            if (this.dye.ExcitationSpectrum != null)
            {
                this.excitationSampledSpectrum = this.dye.ExcitationSpectrum;
            }
            else if (this.dye.ExtinctionSpectrum != null)
            {
                this.excitationSampledSpectrum = this.dye.ExtinctionSpectrum;
            }
            else
            {
                this.excitationSampledSpectrum = TransmittanceDataCollection.Zero;
            }

            this.emissionSampledSpectrum = this.dye.EmissionSpectrum;

            this.excitationSampledIntegral = this.excitationSampledSpectrum.Integrate();
            this.emissionSampledIntegral = this.emissionSampledSpectrum.Integrate();
            this.sampledSpectraLoaded = true;
        }

        #endregion Private Methods
    }
}
