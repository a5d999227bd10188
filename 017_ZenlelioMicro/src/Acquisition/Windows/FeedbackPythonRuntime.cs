/*
 * Python runtime for feedback scripts. Its start-up text loads the program's library (core,
 * acquisition engine and devices in one), imports the time units and feedback types, and defines
 * the names ZenService, DeviceNames and ParameterNames, which scripts can use without setting them
 * up themselves.
 */

namespace Zenlelio.Micro.Acquisition.Windows {
    public class FeedbackPythonRuntime : PythonRuntime {
        public FeedbackPythonRuntime()
            : base() {
        }

        protected override string GetInitText() {
            return @"
import clr
clr.AddReferenceByPartialName(""Zenlelio.Micro"")
# Zenlelio.Micro holds the acquisition engine and the devices as well

import Zenlelio.Micro
import Zenlelio.Micro.LM.AcquisitionEngine

from Zenlelio.Micro import TimeUnit, TimeUnitExtended
from Zenlelio.Micro.AcquisitionFeedback import *

ZenService = FeedbackLibrary()
DeviceNames = Zenlelio.Micro.Devices.ComponentIds
ParameterNames = Zenlelio.Micro.Devices.ParameterConstants
";
        }
    }
}
