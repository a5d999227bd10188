/*
 * Builds one DeviceProposalViewModel per device proposal and keeps them both in source order and
 * in an index keyed by the proposal. SetData always starts from an empty state, and a null
 * collection leaves it empty.
 */
namespace Zenlelio.Micro.SmartSetup.ViewModels {
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    public class DeviceProposalCollectionViewModel : ProposalCollectionViewModel {
        
        private DeviceProposalCollection deviceProposals;

        private Dictionary<DeviceProposal, DeviceProposalViewModel> index = new Dictionary<DeviceProposal, DeviceProposalViewModel>();

        private ObservableCollection<DeviceProposalViewModel> items = new ObservableCollection<DeviceProposalViewModel>();
        
        /// <summary>
        ///   Erstellt eine neue Instanz der <see cref="DeviceProposalCollectionViewModel"/>-Klasse.
        /// </summary>
        public DeviceProposalCollectionViewModel() {
        }
        
        public Dictionary<DeviceProposal, DeviceProposalViewModel> Index {
            get {
                return this.index;
            }
        }
        
        public ObservableCollection<DeviceProposalViewModel> Items {
            get {
                return this.items;
            }
        }
        
        /// <summary>
        /// Clears the index and the list together so that they always hold the same view models.
        /// </summary>
        public void Clear() {
            this.index.Clear();
            this.items.Clear();
        }
        
        public void SetData(DeviceProposalCollection deviceProposals) {
            this.Clear();
            this.deviceProposals = deviceProposals;
            if ((deviceProposals == null)) {
                return;
            }
            foreach (DeviceProposal deviceProposal in deviceProposals.Items) {
                DeviceProposalViewModel viewModel = new DeviceProposalViewModel();
                viewModel.SetData(deviceProposal);
                // Assigning through the indexer, rather than calling Add, means a proposal listed
                // twice replaces its earlier index entry without throwing, while Items receives
                // both view models.
                this.index[deviceProposal] = viewModel;
                this.Items.Add(viewModel);
            }
        }
        
        /// <summary>
        /// Moves the engine to the InitializedSmartSetup state.
        /// </summary>
        protected override void InitializeCore(SmartSetupEngine engine) {
            engine.InitializeEngine(SmartSetupEngineState.Initialized);
        }
    }
}
