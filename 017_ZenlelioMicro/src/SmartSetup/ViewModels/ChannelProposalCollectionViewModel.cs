/*
 * Holds channel proposals as view models, in one full list and three lists grouped by illumination
 * type, plus a lookup from each proposal to its view model. SetData rebuilds all of this from a
 * ChannelProposalCollection. Each view model is given the path proposal view models, so channels
 * can link to their paths. Initialize, inherited from the base, times the engine's
 * channel-proposal step, and SetData then loads the result separately.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.SmartSetup.ViewModels
{
    public class ChannelProposalCollectionViewModel : ProposalCollectionViewModel
    {
        private ChannelProposalCollection channelProposals;
        /// <summary>
        /// Maps a proposal to the view model built for it. If a proposal occurs twice in Items, the
        /// later view model replaces the earlier one here, while Items keeps both.
        /// </summary>
        private Dictionary<ChannelProposal, ChannelProposalViewModel> index =
            new Dictionary<ChannelProposal, ChannelProposalViewModel>();

        private ObservableCollection<ChannelProposalViewModel> items =
            new ObservableCollection<ChannelProposalViewModel>();

        private ObservableCollection<ChannelProposalViewModel> transmittedLightItems =
            new ObservableCollection<ChannelProposalViewModel>();

        private ObservableCollection<ChannelProposalViewModel> reflectedLightItems =
            new ObservableCollection<ChannelProposalViewModel>();

        private ObservableCollection<ChannelProposalViewModel> fluorescenceItems =
            new ObservableCollection<ChannelProposalViewModel>();

        #region Constructors

        public ChannelProposalCollectionViewModel()
            : base()
        {
        }

        #endregion

        #region Properties

        public Dictionary<ChannelProposal, ChannelProposalViewModel> Index
        {
            get { return this.index; }
        }

        public ObservableCollection<ChannelProposalViewModel> Items
        {
            get { return this.items; }
        }

        public ObservableCollection<ChannelProposalViewModel> TransmittedLightItems
        {
            get { return this.transmittedLightItems; }
        }

        public ObservableCollection<ChannelProposalViewModel> ReflectedLightItems
        {
            get { return this.reflectedLightItems; }
        }

        public ObservableCollection<ChannelProposalViewModel> FluorescenceItems
        {
            get { return this.fluorescenceItems; }
        }

        #endregion

        #region Methods

        public void Clear()
        {
            this.index.Clear();
            this.items.Clear();
            this.transmittedLightItems.Clear();
            this.reflectedLightItems.Clear();
            this.fluorescenceItems.Clear();
        }

        /// <summary>
        /// Always clears first, so passing null leaves every list empty.
        /// </summary>
        public void SetData(
            ChannelProposalCollection channelProposals,
            PathProposalCollectionViewModel pathProposals)
        {
            this.Clear();

            this.channelProposals = channelProposals;

            if (channelProposals == null)
            {
                return;
            }

            // Every proposal goes into Items. It is then added to each illumination list whose
            // source collection contains it, so it can appear in several of these lists or in
            // none. Example: a proposal found only in FluorescenceItems appears in Items and
            // FluorescenceItems.
            foreach (ChannelProposal channelProposal in channelProposals.Items)
            {
                ChannelProposalViewModel viewModel = new ChannelProposalViewModel();
                viewModel.SetData(channelProposal, pathProposals);

                this.index[channelProposal] = viewModel;

                this.items.Add(viewModel);

                if (channelProposals.TransmittedLightItems.Contains(channelProposal))
                {
                    this.transmittedLightItems.Add(viewModel);
                }

                if (channelProposals.ReflectedLightItems.Contains(channelProposal))
                {
                    this.reflectedLightItems.Add(viewModel);
                }

                if (channelProposals.FluorescenceItems.Contains(channelProposal))
                {
                    this.fluorescenceItems.Add(viewModel);
                }
            }
        }

        /// <summary>
        /// Only drives the engine to its channel-proposal state; the base class times this call,
        /// and the view models are filled later through SetData.
        /// </summary>
        protected override void InitializeCore(SmartSetupEngine engine)
        {
            engine.InitializeEngine(SmartSetupEngineState.ChannelProposalsMade);
        }

        #endregion
    }
}
