/*
 * Bleaching setup loaded from a stored experiment: after the base loading it normalises the
 * repetition count and reads the bleaching hardware parameters into BeforeBleachingParameters,
 * while AfterBleachingParameters is only created empty.
 */
using System.Diagnostics.CodeAnalysis;
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Devices;
using CyriTix;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    /// <summary>
    /// The LM specific bleaching parameter set. 
    /// </summary>
    /// See MHscanIntManager::fetchBleachingAoptSettings() for details.
    [HelperSetup("BleachingSetup", ExperimentBlockAttribute.ContextMode.Acquisition)]
    public sealed class BleachingData : Acquisition.BleachingSetup
    {
        public BleachingData()
        {
            // Both groups exist from construction, so they are never null even when the stored
            // element is missing.
            BeforeBleachingParameters = new ParameterCollectionGroup();
            AfterBleachingParameters = new ParameterCollectionGroup();
        }

        public ParameterCollectionGroup BeforeBleachingParameters { get; private set; }

        public ParameterCollectionGroup AfterBleachingParameters { get; private set; }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Yes, must safe-guard against that possibility.")]
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            // A stored repetition of 0 is read as a single run, so 0 and 1 behave the same.
            if (Repetition == 0)
            {
                Repetition = 1;
            }

            IXStorage el;
            // An AOTF element takes precedence; BleachingSetting is read only when AOTF is absent.
            if (st.HasElement("AOTF"))
            {
                el = st.GetElement("AOTF");
            }
            else
            {
                el = st.GetElement("BleachingSetting");
            }

            if (el != null)
            {
                el.LoadElementData(BeforeBleachingParameters);
            }
        }
    }
}
