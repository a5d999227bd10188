/*
 * Regions setup that records, after loading, whether scenes are split into separate files.
 */
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.AcquisitionEngine;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    /// <summary>
    /// The region dimension parameter set. 
    /// See MHscanIntManager::fetchRegions. 
    /// </summary>
    [DimensionSetup("RegionsSetup", ExperimentBlockAttribute.ContextMode.Acquisition, DimensionSetupAttribute.DimensionIndex.Scene)]
    public sealed class RegionsData : Acquisition.RegionsSetup
    {
        public bool SplitScenes { get; private set; }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            // A UserState is created and attached when the storage has none, and ProtocolPacket is
            // added at most once, all before the base loading runs.
            var state = st.UserState as UserState;
            if (state == null)
            {
                state = new UserState();
                st.UserState = state;
            }

            if (state.ContainsState("ProtocolPacket") == false)
            {
                state.AddState("ProtocolPacket");
            }

            base.LoadFromXmlCore(st);
            // True only when the sample holder asks for separate files and has more than one
            // scene.
            SplitScenes = SampleHolder.SplitScenesInSeparateFiles && SampleHolder.HasMultipleScenes();
        }
    }
}
