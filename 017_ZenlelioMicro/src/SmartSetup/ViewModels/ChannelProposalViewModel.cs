/*
 * Presents a channel proposal as its illumination and acquisition paths plus its spectra and
 * ratings. SetData fills the base data, subscribes to the proposal's rating events and takes the
 * matching path view models from a shared PathProposalCollectionViewModel index, so channels that
 * refer to the same path proposal get the same path view model. The spectrum and rating lists are
 * built on first read and cached. The spectra caches are never reset, while the two rating event
 * handlers drop the rating caches and raise change notifications so bindings read freshly built
 * lists.
 */
namespace Zenlelio.Micro.SmartSetup.ViewModels {
    using Zenlelio.Micro.LM;
    using System.Collections.Generic;


    public class ChannelProposalViewModel : ProposalViewModel {
        
        /// <summary>
        /// This default empty path view model stays in place when SetData finds no index entry for
        /// the channel's illumination path.
        /// </summary>
        private PathProposalViewModel illuminationPath = new PathProposalViewModel();
        
        /// <summary>
        /// This default is likewise kept when the acquisition path has no index entry.
        /// </summary>
        private PathProposalViewModel acquisitionPath = new PathProposalViewModel();

        /// <summary>
        /// Built on the first read of BandSpectra and never reset, so it keeps the path spectra
        /// that were current at that moment.
        /// </summary>
        private List<SpectrumViewModel2> bandSpectra;
        
        private List<SpectrumViewModel2> sampledSpectra;
        
        /// <summary>
        /// Set back to null by Proposal_SpectrumRatingsCreated so that the next read rebuilds it.
        /// </summary>
        private List<SpectrumViewModel2> bandSpectrumRatings;
        
        private List<SpectrumViewModel2> sampledSpectrumRatings;
        
        /// <summary>
        /// Set back to null by Proposal_CrosstalkRatingsCreated.
        /// </summary>
        private List<CrosstalkRatingViewModel> bandCrosstalkRatings;
        
        private List<CrosstalkRatingViewModel> sampledCrosstalkRatings;
        
        /// <summary>
        ///   Erstellt eine neue Instanz der <see cref="ChannelProposalViewModel"/>-Klasse.
        /// </summary>
        public ChannelProposalViewModel() {
        }
        
        /// <summary>
        /// Hides the base Proposal with the ChannelProposal type. The as cast yields null before
        /// SetData or when a different proposal type was stored.
        /// </summary>
        public ChannelProposal Proposal {
            get {
                return base.Proposal as ChannelProposal;
            }
        }
        
        /// <summary>
        /// The private setter raises a change notification, but SetData writes the field directly,
        /// so replacing the path there raises none.
        /// </summary>
        public PathProposalViewModel IlluminationPath {
            get {
                return this.illuminationPath;
            }
            private set {
                this.illuminationPath = value;
                this.OnPropertyChanged("IlluminationPath");
            }
        }
        
        public PathProposalViewModel AcquisitionPath {
            get {
                return this.acquisitionPath;
            }
            private set {
                this.acquisitionPath = value;
                this.OnPropertyChanged("AcquisitionPath");
            }
        }
        
        /// <summary>
        /// Reads through to the current path view model on every access, unlike the cached
        /// BandSpectra list.
        /// </summary>
        public SpectrumViewModel2 BandIlluminationSpectrum {
            get {
                return this.illuminationPath.BandPathSpectrum;
            }
        }
        
        public SpectrumViewModel2 SampledIlluminationSpectrum {
            get {
                return this.illuminationPath.SampledPathSpectrum;
            }
        }
        
        public SpectrumViewModel2 BandAcquisitionSpectrum {
            get {
                return this.acquisitionPath.BandPathSpectrum;
            }
        }
        
        public SpectrumViewModel2 SampledAcquisitionSpectrum {
            get {
                return this.acquisitionPath.SampledPathSpectrum;
            }
        }
        
        /// <summary>
        /// Always holds two entries, illumination first and acquisition second, fixed at the first
        /// read. Reading it before SetData caches the default paths' spectra.
        /// </summary>
        public List<SpectrumViewModel2> BandSpectra {
            get {
                if ((this.bandSpectra == null)) {
                    this.bandSpectra = new List<SpectrumViewModel2>();
                    this.bandSpectra.Add(this.BandIlluminationSpectrum);
                    this.bandSpectra.Add(this.BandAcquisitionSpectrum);
                }
                return this.bandSpectra;
            }
        }
        
        public List<SpectrumViewModel2> SampledSpectra {
            get {
                if ((this.sampledSpectra == null)) {
                    this.sampledSpectra = new List<SpectrumViewModel2>();
                    this.sampledSpectra.Add(this.SampledIlluminationSpectrum);
                    this.sampledSpectra.Add(this.SampledAcquisitionSpectrum);
                }
                return this.sampledSpectra;
            }
        }
        
        /// <summary>
        /// Holds one entry per rated contrast object, in RatedContrastObjects order, each looked up
        /// in the proposal's BandSpectrumRatings by that object. The view model gets the rating's
        /// spectrum and its reference spectrum and is labelled with the object's name.
        /// </summary>
        public List<SpectrumViewModel2> BandSpectrumRatings {
            get {
                if ((this.bandSpectrumRatings == null)) {
                    this.bandSpectrumRatings = new List<SpectrumViewModel2>();
                    foreach (ChannelContrastObject channelContrastObject in this.Proposal.RatedContrastObjects) {
                        BandSpectrumRating bandSpectrumRating = this.Proposal.BandSpectrumRatings[channelContrastObject];
                        this.bandSpectrumRatings.Add(new SpectrumViewModel2("Channel", channelContrastObject.Name, bandSpectrumRating.Spectrum, bandSpectrumRating.ReferenceSpectrum, true));
                    }
                }
                
                return this.bandSpectrumRatings;
            }
        }
        
        /// <summary>
        /// Mirrors BandSpectrumRatings but reads the proposal's SampledSpectrumRatings.
        /// </summary>
        public List<SpectrumViewModel2> SampledSpectrumRatings {
            get {
                if ((this.sampledSpectrumRatings == null)) {
                    this.sampledSpectrumRatings = new List<SpectrumViewModel2>();
                    foreach (ChannelContrastObject channelContrastObject in this.Proposal.RatedContrastObjects) {
                        SampledSpectrumRating sampledSpectrumRating = this.Proposal.SampledSpectrumRatings[channelContrastObject];
                        this.sampledSpectrumRatings.Add(new SpectrumViewModel2("Channel", channelContrastObject.Name, sampledSpectrumRating.Spectrum, sampledSpectrumRating.ReferenceSpectrum, true));
                    }
                }

                return this.sampledSpectrumRatings;
            }
        }
        
        /// <summary>
        /// Holds one entry per rated set of contrast objects, in RatedContrastObjectSets order,
        /// each looked up in BandCrosstalkRatings by that set.
        /// </summary>
        public List<CrosstalkRatingViewModel> BandCrosstalkRatings {
            get {
                if ((this.bandCrosstalkRatings == null)) {
                    this.bandCrosstalkRatings = new List<CrosstalkRatingViewModel>();
                    foreach (List<ChannelContrastObject> contrastObjectSet in this.Proposal.RatedContrastObjectSets) {
                        BandCrosstalkRating bandCrosstalkRating = this.Proposal.BandCrosstalkRatings[contrastObjectSet];
                        this.bandCrosstalkRatings.Add(new CrosstalkRatingViewModel(bandCrosstalkRating));
                    }
                }
                
                return this.bandCrosstalkRatings;
            }
        }
        
        public List<CrosstalkRatingViewModel> SampledCrosstalkRatings {
            get {
                if ((this.sampledCrosstalkRatings == null)) {
                    this.sampledCrosstalkRatings = new List<CrosstalkRatingViewModel>();
                    foreach (List<ChannelContrastObject> contrastObjectSet in this.Proposal.RatedContrastObjectSets) {
                        SampledCrosstalkRating sampledCrosstalkRating = this.Proposal.SampledCrosstalkRatings[contrastObjectSet];
                        this.sampledCrosstalkRatings.Add(new CrosstalkRatingViewModel(sampledCrosstalkRating));
                    }
                }

                return this.sampledCrosstalkRatings;
            }
        }
        
        /// <summary>
        /// The base SetData must run first, because the typed Proposal used for the event
        /// subscriptions is null until then. Both rating handlers are subscribed, and then the
        /// shared path view models are swapped in where the index has them.
        /// </summary>
        public void SetData(ChannelProposal channelProposal, PathProposalCollectionViewModel pathProposals) {
            this.SetData(channelProposal);
            this.Proposal.SpectrumRatingsCreated += this.Proposal_SpectrumRatingsCreated;
            this.Proposal.CrosstalkRatingsCreated += this.Proposal_CrosstalkRatingsCreated;
            if (pathProposals.Index.ContainsKey(channelProposal.IlluminationPath)) {
                illuminationPath = pathProposals.Index[channelProposal.IlluminationPath];
            }
            if (pathProposals.Index.ContainsKey(channelProposal.AcquisitionPath)) {
                acquisitionPath = pathProposals.Index[channelProposal.AcquisitionPath];
            }
        }
        
        /// <summary>
        /// Both spectrum rating caches are set to null before notifying, so a binding that rereads
        /// the property gets a list rebuilt from the new ratings instead of the old cached one.
        /// </summary>
        private void Proposal_SpectrumRatingsCreated(object sender, SpectrumRating.SpectrumRatingEventArgs args) {
            this.bandSpectrumRatings = null;
            this.sampledSpectrumRatings = null;
            this.OnPropertyChanged("BandSpectrumRatings");
            this.OnPropertyChanged("SampledSpectrumRatings");
        }
        
        /// <summary>
        /// Works the same way for the two crosstalk rating caches.
        /// </summary>
        private void Proposal_CrosstalkRatingsCreated(object sender, CrosstalkRating.CrosstalkRatingEventArgs args) {
            this.bandCrosstalkRatings = null;
            this.sampledCrosstalkRatings = null;
            this.OnPropertyChanged("BandCrosstalkRatings");
            this.OnPropertyChanged("SampledCrosstalkRatings");
        }
    }
}
