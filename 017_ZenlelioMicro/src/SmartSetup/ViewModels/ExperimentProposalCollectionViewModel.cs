/*
 * Builds an ExperimentProposalViewModel for every experiment proposal, wiring each one to shared
 * track view models from a TrackProposalCollectionViewModel. The view models go into the full list
 * and into three illumination lists that mirror the source collection's own groupings, and the
 * index maps each proposal to its view model. SetData begins by clearing everything, so each call
 * replaces the previous contents, and a null collection leaves all lists empty. InitializeCore
 * does nothing in this class.
 */
namespace Zenlelio.Micro.SmartSetup.ViewModels {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    public class ExperimentProposalCollectionViewModel : ProposalCollectionViewModel {
        
        private ExperimentProposalCollection experimentProposals;
        
        private Dictionary<ExperimentProposal, ExperimentProposalViewModel> index = new Dictionary<ExperimentProposal, ExperimentProposalViewModel>();
        
        private ObservableCollection<ExperimentProposalViewModel> items = new ObservableCollection<ExperimentProposalViewModel>();
        
        private ObservableCollection<ExperimentProposalViewModel> transmittedLightItems = new ObservableCollection<ExperimentProposalViewModel>();
        
        private ObservableCollection<ExperimentProposalViewModel> reflectedLightItems = new ObservableCollection<ExperimentProposalViewModel>();
        
        private ObservableCollection<ExperimentProposalViewModel> fluorescenceItems = new ObservableCollection<ExperimentProposalViewModel>();
        
        /// <summary>
        ///   Erstellt eine neue Instanz der <see cref="ExperimentProposalCollectionViewModel"/>-Klasse.
        /// </summary>
        public ExperimentProposalCollectionViewModel() {
        }
        
        public Dictionary<ExperimentProposal, ExperimentProposalViewModel> Index {
            get {
                return this.index;
            }
        }
        
        public ObservableCollection<ExperimentProposalViewModel> Items {
            get {
                return this.items;
            }
        }
        
        public ObservableCollection<ExperimentProposalViewModel> TransmittedLightItems {
            get {
                return this.transmittedLightItems;
            }
        }
        
        public ObservableCollection<ExperimentProposalViewModel> ReflectedLightItems {
            get {
                return this.reflectedLightItems;
            }
        }
        
        public ObservableCollection<ExperimentProposalViewModel> FluorescenceItems {
            get {
                return this.fluorescenceItems;
            }
        }
        
        /// <summary>
        /// Clears all five structures together so that the group lists never hold view models that
        /// are missing from Items.
        /// </summary>
        public void Clear() {
            this.index.Clear();
            this.items.Clear();
            this.transmittedLightItems.Clear();
            this.reflectedLightItems.Clear();
            this.fluorescenceItems.Clear();
        }
        
        /// <summary>
        /// Group membership follows the source's TransmittedLightItems, ReflectedLightItems and
        /// FluorescenceItems, not the view model's own IsTransmittedLight-style flags. A proposal
        /// may land in several groups or in none, and each list keeps the source Items order.
        /// </summary>
        public void SetData(ExperimentProposalCollection experimentProposals, TrackProposalCollectionViewModel trackProposals) {
            this.Clear();
            this.experimentProposals = experimentProposals;
            if ((experimentProposals == null)) {
                return;
            }
            foreach (ExperimentProposal experimentProposal in experimentProposals.Items) {
                ExperimentProposalViewModel viewModel = new ExperimentProposalViewModel();
                viewModel.SetData(experimentProposal, trackProposals);
                // Assigning through the indexer lets a duplicate proposal replace its earlier
                // index entry, while Items and the group lists receive both view models.
                this.index[experimentProposal] = viewModel;
                this.items.Add(viewModel);
                if (experimentProposals.TransmittedLightItems.Contains(experimentProposal)) {
                    this.transmittedLightItems.Add(viewModel);
                }
                if (experimentProposals.ReflectedLightItems.Contains(experimentProposal)) {
                    this.reflectedLightItems.Add(viewModel);
                }
                if (experimentProposals.FluorescenceItems.Contains(experimentProposal)) {
                    this.fluorescenceItems.Add(viewModel);
                }
            }
        }
        
        protected override void InitializeCore(SmartSetupEngine engine) {
        }
    }
}
