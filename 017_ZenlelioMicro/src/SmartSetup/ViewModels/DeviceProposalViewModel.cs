/*
 * Shows one device proposal, with its parameter sets as numbered variants. SetData fills the base
 * data, then turns each non-empty ParameterCollection into its own list of parameter view models,
 * keyed by a 1-based variant number.
 */
namespace Zenlelio.Micro.SmartSetup.ViewModels {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Xml.Serialization;
    using Zenlelio.Micro;
    
    
    public class DeviceProposalViewModel : ProposalViewModel {
        
        private Dictionary<int, ObservableCollection<ParameterViewModel>> parameterVariants = new Dictionary<int, ObservableCollection<ParameterViewModel>>();

        public DeviceProposalViewModel() {
        }
        
        public DeviceProposal Proposal {
            get {
                return base.Proposal as DeviceProposal;
            }
        }
        
        /// <summary>
        /// With no collections, or one empty collection, only the device name is shown. Otherwise
        /// the collection count is appended: three collections give "DeviceName (3)". Empty
        /// collections still count toward that number.
        /// </summary>
        public override string Name {
            get {
                int collectionCount = this.Proposal.ParameterCollections.Count;
                if (collectionCount == 0) {
                    return string.Format("{0}", this.DeviceName);
                }
                else if (collectionCount == 1 && this.Proposal.ParameterCollections[0].Count == 0) {
                    return string.Format("{0}", this.DeviceName);
                }
                return string.Format("{0} ({1})", this.DeviceName, collectionCount);
            }
        }
        
        public string DeviceId {
            get {
                return this.Proposal.Device.ComponentId.Id;
            }
        }
        
        public string DeviceName {
            get {
                return this.Proposal.Device.ComponentName;
            }
        }
        
        public string DeviceNameAndId {
            get {
                return string.Format("{0} ({1})", this.Proposal.Device.ComponentName, this.Proposal.Device.ComponentId);
            }
        }
        
        public Dictionary<int, ObservableCollection<ParameterViewModel>> ParameterVariants {
            get {
                return this.parameterVariants;
            }
        }
        
        /// <summary>
        /// Keys are variantIndex + 1, and empty collections are skipped, so collection counts of 2,
        /// 0 and 1 give keys 1 and 3 only. On a repeat call an existing key is overwritten.
        /// </summary>
        public void SetData(DeviceProposal deviceProposal) {
            base.SetData(deviceProposal);
            for (int variantIndex = 0; (variantIndex < this.Proposal.ParameterCollections.Count); variantIndex = (variantIndex + 1)) {
                ParameterCollection pc = this.Proposal.ParameterCollections[variantIndex];
                if ((pc.Count > 0)) {
                    ObservableCollection<ParameterViewModel> vms = new ObservableCollection<ParameterViewModel>();
                    foreach (Parameter p in pc) {
                        ParameterViewModel vm = new ParameterViewModel();
                        vm.SetData(pc.Id.Id, p.Name, p.Value, false);
                        vms.Add(vm);
                    }
                    this.parameterVariants[(variantIndex + 1)] = vms;
                }
            }
            // One notification covers the whole dictionary, because a Dictionary raises no change
            // events of its own.
            this.OnPropertyChanged("ParameterVariants");
        }
    }
}
