/*
 * Turns a TrackProposalCollection into one view model per track proposal and sorts these into a
 * list of all tracks plus transmitted-light, reflected-light and fluorescence lists for binding.
 * SetData always starts with Clear, so the dictionary and the four collections describe only the
 * latest data. Index maps each track proposal to its view model, which lets other view models pick
 * up the same instance instead of making their own. Each track view model receives the channel
 * collection view model so it can reuse the channel view models indexed there.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Zenlelio.Micro.Devices;
using CyriTix;
using Zenlelio.Micro.Resources;

namespace Zenlelio.Micro.SmartSetup.ViewModels
{
    public class TrackProposalCollectionViewModel : ProposalCollectionViewModel
    {
        private TrackProposalCollection trackProposals;
        /// <summary>
        /// Filled alongside items in SetData. It is written with the indexer, so a proposal listed
        /// twice keeps only its last view model, while Items gets both.
        /// </summary>
        private Dictionary<TrackProposal, TrackProposalViewModel> index = new Dictionary<TrackProposal, TrackProposalViewModel>();
        private ObservableCollection<TrackProposalViewModel> items = new ObservableCollection<TrackProposalViewModel>();
        /// <summary>
        /// Subsets of items. A track goes into each category list whose counterpart in the model
        /// collection contains it, so it may sit in several of them or in none.
        /// </summary>
        private ObservableCollection<TrackProposalViewModel> transmittedLightItems = new ObservableCollection<TrackProposalViewModel>();
        private ObservableCollection<TrackProposalViewModel> reflectedLightItems = new ObservableCollection<TrackProposalViewModel>();
        private ObservableCollection<TrackProposalViewModel> fluorescenceItems = new ObservableCollection<TrackProposalViewModel>();

        public TrackProposalCollectionViewModel()
        {

        }

        public Dictionary<TrackProposal, TrackProposalViewModel> Index
        {
            get { return index; }
        }

        public ObservableCollection<TrackProposalViewModel> Items
        {
            get { return items; }
        }

        public ObservableCollection<TrackProposalViewModel> TransmittedLightItems
        {
            get { return transmittedLightItems; }
        }

        public ObservableCollection<TrackProposalViewModel> ReflectedLightItems
        {
            get { return reflectedLightItems; }
        }

        public ObservableCollection<TrackProposalViewModel> FluorescenceItems
        {
            get { return fluorescenceItems; }
        }

        /// <summary>
        /// Empties all five together so the index and the lists never refer to different tracks;
        /// clearing the observable collections notifies bound views.
        /// </summary>
        public void Clear()
        {
            index.Clear();
            items.Clear();
            transmittedLightItems.Clear();
            reflectedLightItems.Clear();
            fluorescenceItems.Clear();
        }

        public void SetData(TrackProposalCollection trackProposals, ChannelProposalCollectionViewModel channelProposals)
        {
            this.Clear();

            // Stored even when null, before the check below.
            this.trackProposals = trackProposals;

            // A null collection leaves everything empty, as Clear left it.
            if (trackProposals == null)
                return;
            foreach (TrackProposal trackProposal in trackProposals.Items)
            {
                TrackProposalViewModel trackProposalViewModel = new TrackProposalViewModel();
                // Channel view models have to be in channelProposals.Index already, since the
                // track links only the channels it finds there.
                trackProposalViewModel.SetData(trackProposal, channelProposals);
                index[trackProposal] = trackProposalViewModel;
                items.Add(trackProposalViewModel);
                // The three checks are independent rather than else-if, following membership in
                // the model's own category lists.
                if (trackProposals.TransmittedLightItems.Contains(trackProposal))
                    transmittedLightItems.Add(trackProposalViewModel);
                if (trackProposals.ReflectedLightItems.Contains(trackProposal))
                    reflectedLightItems.Add(trackProposalViewModel);
                if (trackProposals.FluorescenceItems.Contains(trackProposal))
                    fluorescenceItems.Add(trackProposalViewModel);
            }
        }

        /// <summary>
        /// Starts the engine in the Execute state; this is the only engine setup this collection
        /// does.
        /// </summary>
        protected override void InitializeCore(SmartSetupEngine engine)
        {
            engine.InitializeEngine(SmartSetupEngineState.TrackProposalsMade);
        }
    }
}
