/*
 * Wraps one Proposal for display. SetData stores the proposal and flattens its own and context
 * tags and its before and after parameter collections into observable lists the view binds to.
 * Most other properties read the stored proposal directly on every access, so they reflect its
 * current state. The light path, illumination and contrast properties turn the proposal's enum and
 * flag values into booleans for binding. Subclasses call SetData with their own proposal type and
 * expose it through a typed Proposal property that hides this one.
 */
namespace Zenlelio.Micro.SmartSetup.ViewModels {
    using Zenlelio.Micro.Devices;
    using System.Collections.ObjectModel;
    using System.Runtime.CompilerServices;
    using Zenlelio.Micro;
    
    
    /// <summary>
    /// Has no abstract members. The device, channel, experiment and general subclasses add only a
    /// typed Proposal, extra data and, where needed, a different Name.
    /// </summary>
    public abstract class ProposalViewModel : ViewModelBase {
        
        /// <summary>
        /// Null until SetData runs. Before then Id, Name, the flag properties and
        /// CombinedNameTokens throw a NullReferenceException, while Proposal itself just returns
        /// null.
        /// </summary>
        private Proposal proposal;
        
        /// <summary>
        /// Holds the proposal's own tags followed by its context tags; a tag present in both lists
        /// appears twice.
        /// </summary>
        private ObservableCollection<string> tags = new ObservableCollection<string>();
        
        /// <summary>
        /// Holds every parameter from the proposal's before collections, then from its context
        /// before collections. The grouping into collections is lost, and each entry carries its
        /// collection id instead.
        /// </summary>
        private ObservableCollection<ParameterViewModel> beforeParameters = new ObservableCollection<ParameterViewModel>();
        
        /// <summary>
        /// Built the same way as beforeParameters, from the after and context after collections.
        /// </summary>
        private ObservableCollection<ParameterViewModel> afterParameters = new ObservableCollection<ParameterViewModel>();
        
        private ObservableCollection<string> contrasts = new ObservableCollection<string>();
        
        /// <summary>
        /// Creates a new <see cref="ProposalViewModel"/> instance.
        /// </summary>
        public ProposalViewModel() {
        }
        
        /// <summary>
        /// Subclasses hide this with a property typed to their own proposal class.
        /// </summary>
        public Proposal Proposal {
            get {
                return this.proposal;
            }
        }
        
        public int Id {
            get {
                return this.proposal.Id;
            }
        }
        
        /// <summary>
        /// By default this is the joined name tokens; subclasses override it to show a device name
        /// or a fixed text.
        /// </summary>
        public virtual string Name {
            get {
                return this.CombinedNameTokens;
            }
        }
        
        public bool IsRejected {
            get {
                return this.proposal.IsRejected;
            }
        }
        
        public bool IsSealed {
            get {
                return this.proposal.IsSealed;
            }
        }
        
        public ObservableCollection<string> Tags {
            get {
                return this.tags;
            }
        }
        
        public ObservableCollection<ParameterViewModel> BeforeParameters {
            get {
                return this.beforeParameters;
            }
        }
        
        public ObservableCollection<ParameterViewModel> AfterParameters {
            get {
                return this.afterParameters;
            }
        }
        
        /// <summary>
        /// The three path properties compare one LightPathType value, so at most one of them is
        /// true at a time.
        /// </summary>
        public bool IsTransmittedLightPath {
            get {
                return (this.proposal.LightPathType == LightPathType.Transmitted);
            }
        }
        
        public bool IsReflectedLightPath {
            get {
                return (this.proposal.LightPathType == LightPathType.Reflected);
            }
        }
        
        public bool IsObservationPath {
            get {
                return (this.proposal.LightPathType == LightPathType.Observation);
            }
        }
        
        /// <summary>
        /// Illumination type is a separate value from the light path type, so these three
        /// properties are not tied to the path properties above.
        /// </summary>
        public bool IsTransmittedLight {
            get {
                return (this.proposal.IlluminationType == IlluminationType.Transmitted);
            }
        }
        
        public bool IsReflectedLight {
            get {
                return (this.proposal.IlluminationType == IlluminationType.Reflected);
            }
        }
        
        public bool IsFluorescence {
            get {
                return (this.proposal.IlluminationType == IlluminationType.Fluorescence);
            }
        }
        
        /// <summary>
        /// Each contrast property passes a single ContrastTypes value to the proposal's
        /// HasContrastTypes and is evaluated on every read, with no caching.
        /// </summary>
        public bool IsTlBrightfield {
            get {
                return this.proposal.HasContrastTypes(ContrastTypes.BrightField);
            }
        }
        
        public bool IsTlDarkfield {
            get {
                return this.proposal.HasContrastTypes(ContrastTypes.DarkField);
            }
        }
        
        public bool IsTlPol {
            get {
                return this.proposal.HasContrastTypes(ContrastTypes.TLPol);
            }
        }
        
        public bool IsTlDIC0 {
            get {
                return this.proposal.HasContrastTypes(ContrastTypes.DIC0);
            }
        }
        
        public bool IsTlDIC1 {
            get {
                return this.proposal.HasContrastTypes(ContrastTypes.DIC1);
            }
        }
        
        public bool IsTlDIC2 {
            get {
                return this.proposal.HasContrastTypes(ContrastTypes.DIC2);
            }
        }
        
        public bool IsTlDIC3 {
            get {
                return this.proposal.HasContrastTypes(ContrastTypes.DIC3);
            }
        }
        
        public bool IsTlPH0 {
            get {
                return this.proposal.HasContrastTypes(ContrastTypes.PH0);
            }
        }
        
        public bool IsTlPH1 {
            get {
                return this.proposal.HasContrastTypes(ContrastTypes.PH1);
            }
        }
        
        public bool IsTlPH2 {
            get {
                return this.proposal.HasContrastTypes(ContrastTypes.PH2);
            }
        }
        
        public bool IsTlPH3 {
            get {
                return this.proposal.HasContrastTypes(ContrastTypes.PH3);
            }
        }
        
        public bool IsRlBrightfield {
            get {
                return this.proposal.HasContrastTypes(ContrastTypes.RLBrightField);
            }
        }
        
        public bool IsRlDarkfield {
            get {
                return this.proposal.HasContrastTypes(ContrastTypes.RLDarkField);
            }
        }
        
        public bool IsRlPol {
            get {
                return this.proposal.HasContrastTypes(ContrastTypes.RLPol);
            }
        }
        
        public bool IsRlDIC {
            get {
                return this.proposal.HasContrastTypes(ContrastTypes.RLDIC);
            }
        }
        
        public bool IsRlCDIC {
            get {
                return this.proposal.HasContrastTypes(ContrastTypes.RLCDIC);
            }
        }
        
        public bool IsRlCDIC1 {
            get {
                return this.proposal.HasContrastTypes(ContrastTypes.RLCDIC1);
            }
        }
        
        public bool IsRlCDIC2 {
            get {
                return this.proposal.HasContrastTypes(ContrastTypes.RLCDIC2);
            }
        }
        
        /// <summary>
        /// Unlike the other contrast properties, reflected-light fluorescence is detected from a
        /// proposal tag rather than a ContrastTypes flag, as in the RL FL label of
        /// FindContrastTypes.
        /// </summary>
        public bool IsRlFluorescence {
            get {
                return this.proposal.HasTag("Reflector.Fluorescence");
            }
        }
        
        public ObservableCollection<string> Contrasts {
            get {
                return this.contrasts;
            }
        }
        
        /// <summary>
        /// Tokens ["A", "B", "C"] give "A --&gt; B --&gt; C". A single token gives that token with
        /// no arrow, and no tokens give an empty string.
        /// </summary>
        public string CombinedNameTokens {
            get {
                return string.Join(" --> ", this.proposal.NameTokens.ToArray());
            }
        }
        
        /// <summary>
        /// Stores the proposal and appends its data to the collections, which this method never
        /// clears, so a repeat call adds new entries after the old ones. Own tags and parameters
        /// come first and context ones after. The last argument to ParameterViewModel.SetData is
        /// false for own parameters and true for context ones. For example, one before collection
        /// with two parameters and one context before collection with one parameter yield three
        /// BeforeParameters entries, and only the last is flagged true. Each Add raises
        /// CollectionChanged on the observable collection.
        /// </summary>
        public void SetData(Proposal proposal) {
            this.proposal = proposal;
            
            foreach (string t in proposal.Tags) {
                this.tags.Add(t);
            }
            foreach (string t in proposal.ContextTags) {
                this.tags.Add(t);
            }
            foreach (ParameterCollection c in proposal.BeforeParameters) {
                foreach (Parameter p in c) {
                    ParameterViewModel vm = new ParameterViewModel();
                    vm.SetData(c.Id.Id, p.Name, p.Value, false);
                    this.beforeParameters.Add(vm);
                }
            }
            foreach (ParameterCollection c in proposal.AfterParameters) {
                foreach (Parameter p in c) {
                    ParameterViewModel vm = new ParameterViewModel();
                    vm.SetData(c.Id.Id, p.Name, p.Value, false);
                    this.afterParameters.Add(vm);
                }
            }
            foreach (ParameterCollection c in proposal.ContextBeforeParameters) {
                foreach (Parameter p in c) {
                    ParameterViewModel vm = new ParameterViewModel();
                    vm.SetData(c.Id.Id, p.Name, p.Value, true);
                    this.beforeParameters.Add(vm);
                }
            }
            foreach (ParameterCollection c in proposal.ContextAfterParameters) {
                foreach (Parameter p in c) {
                    ParameterViewModel vm = new ParameterViewModel();
                    vm.SetData(c.Id.Id, p.Name, p.Value, true);
                    this.afterParameters.Add(vm);
                }
            }
        }
        
        /// <summary>
        /// Appends one short label per flag set in contrastTypes, transmitted labels first and then
        /// reflected, always in this fixed order; TlBrightfield | TlPH1 appends "TL BF" then "TL
        /// PH1". The target collection is not cleared first. The final RL FL label ignores
        /// contrastTypes and depends only on the stored proposal's tag, so SetData must have run.
        /// </summary>
        private void FindContrastTypes(ContrastTypes contrastTypes, ObservableCollection<string> contrastStrings) {
            if ((contrastTypes & ContrastTypes.BrightField) != ContrastTypes.Unknown) {
                contrastStrings.Add("TL BF");
            }
            if ((contrastTypes & ContrastTypes.DarkField) != ContrastTypes.Unknown) {
                contrastStrings.Add("TL DF");
            }
            if ((contrastTypes & ContrastTypes.TLPol) != ContrastTypes.Unknown) {
                contrastStrings.Add("TL Pol");
            }
            if ((contrastTypes & ContrastTypes.DIC0) != ContrastTypes.Unknown) {
                contrastStrings.Add("TL DIC0");
            }
            if ((contrastTypes & ContrastTypes.DIC1) != ContrastTypes.Unknown) {
                contrastStrings.Add("TL DIC1");
            }
            if ((contrastTypes & ContrastTypes.DIC2) != ContrastTypes.Unknown) {
                contrastStrings.Add("TL DIC2");
            }
            if ((contrastTypes & ContrastTypes.DIC3) != ContrastTypes.Unknown) {
                contrastStrings.Add("TL DIC3");
            }
            if ((contrastTypes & ContrastTypes.PH0) != ContrastTypes.Unknown) {
                contrastStrings.Add("TL PH0");
            }
            if ((contrastTypes & ContrastTypes.PH1) != ContrastTypes.Unknown) {
                contrastStrings.Add("TL PH1");
            }
            if ((contrastTypes & ContrastTypes.PH2) != ContrastTypes.Unknown) {
                contrastStrings.Add("TL PH2");
            }
            if ((contrastTypes & ContrastTypes.PH3) != ContrastTypes.Unknown) {
                contrastStrings.Add("TL PH3");
            }
            if ((contrastTypes & ContrastTypes.RLBrightField) != ContrastTypes.Unknown) {
                contrastStrings.Add("RL BF");
            }
            if ((contrastTypes & ContrastTypes.RLDarkField) != ContrastTypes.Unknown) {
                contrastStrings.Add("RL DF");
            }
            if ((contrastTypes & ContrastTypes.RLPol) != ContrastTypes.Unknown) {
                contrastStrings.Add("RL Pol");
            }
            if ((contrastTypes & ContrastTypes.RLDIC) != ContrastTypes.Unknown) {
                contrastStrings.Add("RL DIC");
            }
            if ((contrastTypes & ContrastTypes.RLCDIC) != ContrastTypes.Unknown) {
                contrastStrings.Add("RL CDIC");
            }
            if ((contrastTypes & ContrastTypes.RLCDIC1) != ContrastTypes.Unknown) {
                contrastStrings.Add("RL CDIC1");
            }
            if ((contrastTypes & ContrastTypes.RLCDIC2) != ContrastTypes.Unknown) {
                contrastStrings.Add("RL CDIC2");
            }
            if (this.proposal.HasTag("Reflector.Fluorescence")) {
                contrastStrings.Add("RL FL");
            }
        }
    }
}
