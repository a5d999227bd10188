/*
 * Turns recorded device parameter changes into Python lines that set a Zen.Devices target and
 * apply it. Stage axes, objective changer, optovar, reflector and lamp map to typed properties.
 * Other devices go through a hardware setting object. A fixed list of component and parameter keys
 * filters out secondary parameters of listed components. The last emitted name and value suppress
 * repeats until recording stops, and stopping clears them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Scripting.Recorder
{
    [System.Runtime.InteropServices.ComVisible(false)]
    [PlugIn(typeof(PythonGenerator))]
    public class DevicePythonGenerator : PythonGeneratorPlugInBase<Device>
    {
	    /// <summary>
	    /// Keys in the form component.parameter that count as the main feature of a component, and
	    /// the only ones recorded for components named here.
	    /// </summary>
	    private static List<string> deviceParameterList = new List<string>()
		    {
			    "MTBObjectiveChanger.Position",
			    "MTBOptovarChanger.Position",
			    "MTBStageAxisX.Position",
			    "MTBStageAxisY.Position",
			    "MTBReflectorChanger.Position",
			    "MTBCondenserContrastChanger.Position",
			    "MTBRLExtFilterChanger.Position",
			    "MTBTLHalogenLamp.Intensity",
			    "MTBTubeVisCamChanger.Position",
			    "MTBRLRearportChanger.Position",
			    "MTBBaseportChanger.Position",
			    "MTBSideportChanger.Position",
			    "MTBRLFilterChanger1.Position",
			    "MTBRLFilterChanger2.Position",
			    "MTBInfinitySpacePortChanger.Position",
			    "MTBFocus.Position"
		    };
        /// <summary>
        /// Last emitted parameter name and value, joined, and compared on each call to drop an
        /// identical change.
        /// </summary>
        string oldDeviceValue = string.Empty;

        protected override PythonGeneratorPlugInBase<Device>.CodeGenerationResult GenerateCodeCore(RecordedAction action)
        {
	        Device device = action.Sender as Device;
	        // Senders that are not devices produce no output.
	        if (device == null)
	        {
				return new PythonGeneratorPlugInBase<Device>.CodeGenerationResult(string.Empty, PythonGeneratorPlugInBase<Device>.CodeGenerationStatus.NotRecorded);
	        }

            string code = string.Empty;
            CodeGenerationStatus status = CodeGenerationStatus.NotImplemented;

            // The first parameter holds a tuple whose Item2 is the parameter name and whose Item3
            // is the component id.
            Tuple<string, string, ComponentId> param = action.Parameters[0].Second as Tuple<string, string, ComponentId>;

	        bool isDeviceExtension = false;

	        foreach (string p in deviceParameterList)
	        {
		        // This is a prefix match on the component only. If Item3 prints as "MTBFocus", it
		        // matches "MTBFocus.Position" whatever the parameter is.
		        if (p.StartsWith(param.Item3.ToString() + "."))
		        {
			        isDeviceExtension = true;
			        break;
		        }
	        }

			// For devices that contain extended functionality, this code snippet will check whether
			// the user has changed the main feature (e.g 'Position') or whether any sub-feature was changed.
			// Without this check, the code would generate two lines for each device movement.
	        if (isDeviceExtension && !deviceParameterList.Contains(param.Item3.ToString() + "." + param.Item2.ToString()))
	        {
		        // A listed component with an unlisted parameter, such as MTBFocus with something
		        // other than Position, yields no output.
		        status = PythonGeneratorPlugInBase<Device>.CodeGenerationStatus.NotRecorded;
	        }
	        else
	        {
		        // If the parameter cannot be found, the action is dropped as NotRecorded.
		        Parameter deviceParam = device.FindParameter(param.Item3, param.Item2, true);
				if (deviceParam != null)
				{
					// Repeating the same name and value as the last emitted change is dropped, so
					// one movement reported twice gives one script line.
					if (deviceParam.Name + deviceParam.Value != oldDeviceValue)
					{
						// Known device types get a typed target assignment followed by Apply.
						if (device is Stage)
						{
							// A stage component other than the X or Y axis emits no code but still
							// reaches Success.
							if (param.Item3 == ComponentIds.StageAxisX)
							{
								code = code + "Zen.Devices.Stage.TargetPositionX = " + host.ValueConverter(deviceParam.Value);
								code = code + Environment.NewLine + "Zen.Devices.Stage.Apply()";
							}
							else if (param.Item3 == ComponentIds.StageAxisY)
							{
								code = code + "Zen.Devices.Stage.TargetPositionY = " + host.ValueConverter(deviceParam.Value);
								code = code + Environment.NewLine + "Zen.Devices.Stage.Apply()";
							}
						}
						else if (device is ObjectiveChanger)
						{
							code = code + "Zen.Devices.ObjectiveChanger.TargetPosition = " + host.ValueConverter(deviceParam.Value);
							code = code + Environment.NewLine + "Zen.Devices.ObjectiveChanger.Apply()";
						}
						else if (device is Optovar)
						{
							code = code + "Zen.Devices.Optovar.TargetPosition = " + host.ValueConverter(deviceParam.Value);
							code = code + Environment.NewLine + "Zen.Devices.Optovar.Apply()";
						}
						else if (device is ReflectorChanger)
						{
							code = code + "Zen.Devices.Reflector.TargetPosition = " + host.ValueConverter(deviceParam.Value);
							code = code + Environment.NewLine + "Zen.Devices.Reflector.Apply()";
						}
						else if (device is Lamp)
						{
							code = code + "Zen.Devices.Lamp.TargetIntensity = " + host.ValueConverter(deviceParam.Value);
							code = code + Environment.NewLine + "Zen.Devices.Lamp.Apply()";
						}
						else
						{
                            // Check if hardware setting exists in the document manager.
							DocumentBase hardwareSetting =
                                ApplicationDocumentManager.Instance.Categories[DocumentCategories.HardwareSettings].CurrentItem;
							// Without a current hardware setting document, the variable base name
							// is built from the component id.
							string name = "hardwareSetting" + param.Item3;
							if (hardwareSetting != null)
							{
								name = hardwareSetting.Name;
							}

							// A new variable first reads the hardware setting into it. Later
							// changes reuse the variable, setting one parameter and applying it
							// again.
							string variableName = host.CheckDocumentVariableName(name);
							if (string.IsNullOrEmpty(variableName))
							{
								variableName = host.GetNewVariableName(name, "HardwareSetting", string.Empty);
								code = code + variableName + " = Zen.Devices.ReadHardwareSetting()" + Environment.NewLine;
							}

							code = code + variableName + ".SetParameter('" + param.Item3 + "', '" + param.Item2 + "', '" + host.ValueConverter(deviceParam.Value) + "')" +
                                   Environment.NewLine;
							code = code + "Zen.Devices.ApplyHardwareSetting(" + variableName + ")";
						}

						// Only emitted changes update the last value, so a dropped action does not
						// affect the next comparison.
						oldDeviceValue = deviceParam.Name + deviceParam.Value;
						status = CodeGenerationStatus.Success;
					}
					else
					{
						status = CodeGenerationStatus.NotRecorded;
					}
				}
				else
				{
					status = CodeGenerationStatus.NotRecorded;
				}
	        }

	        return new PythonGeneratorPlugInBase<Device>.CodeGenerationResult(code, status);
        }

        /// <summary>
        /// Clearing this means the first change of the next recording is not dropped as a repeat of
        /// the last one from the previous recording.
        /// </summary>
        protected override void OnRecordingStopped()
        {
            oldDeviceValue = string.Empty;
        }
	}
}
