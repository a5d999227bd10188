/*
 * Wraps a GeneralProposal for display under a fixed name. SetData only forwards to the base, which
 * stores the proposal and fills its tags and parameters.
 */
namespace Zenlelio.Micro.SmartSetup.ViewModels {
    using System.Runtime.CompilerServices;
    using Zenlelio.Micro;
    
    
    public class GeneralProposalViewModel : ProposalViewModel {
        
        public GeneralProposalViewModel() {
        }
        
        public GeneralProposal Proposal {
            get {
                return (base.Proposal as GeneralProposal);
            }
        }
        
        public override string Name {
            get {
                return "General Proposal";
            }
        }
        
        public void SetData(GeneralProposal generalProposal) {
            base.SetData(generalProposal);
        }
    }
}
