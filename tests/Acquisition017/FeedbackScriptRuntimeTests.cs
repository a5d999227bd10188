using System;
using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Acquisition.Windows;
using Zenlelio.Micro.AcquisitionFeedback;
using Zenlelio.Micro.Devices;

namespace Tests.Acquisition017
{
    /// <summary>
    /// The runtime behind the experiment feedback window's script editors: its start-up text gives a
    /// feedback script the service library, the time units and the names of devices and parameters.
    /// </summary>
    public class FeedbackScriptRuntimeTests
    {
        [Fact]
        public void AFeedbackScriptFindsTheServiceTheTimeUnitsAndTheDeviceAndParameterNames()
        {
            // Mono throws the first type load error of the library (WPF types) on the first GetTypes only.
            try
            {
                typeof(FeedbackPythonRuntime).Module.GetTypes();
            }
            catch (Exception)
            {
            }

            var runtime = new FeedbackPythonRuntime();

            var error = runtime.Execute("unit = TimeUnit.s\ndevice = DeviceNames.ApoTome\nparameter = ParameterNames.ExposureTime\n");

            Assert.True(error == null, error == null ? null : error.Message + " (line " + error.Line + ")");
            Assert.IsType<FeedbackLibrary>(runtime.Scope.GetVariable<object>("ZenService"));
            Assert.Equal(TimeUnit.s, runtime.Scope.GetVariable<TimeUnit>("unit"));
            Assert.Equal(ComponentIds.ApoTome, runtime.Scope.GetVariable<ComponentId>("device"));
            Assert.Equal(ParameterConstants.ExposureTime, runtime.Scope.GetVariable<string>("parameter"));
        }
    }
}
