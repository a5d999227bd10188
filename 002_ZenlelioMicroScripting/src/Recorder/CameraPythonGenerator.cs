/*
 * Turns recorded camera actions into lines of Python that call the Zen.Acquisition API, and
 * returns them with a status that the base class turns into output. GenerateCodeCore handles the
 * named acquisition actions itself. Any other action name falls through to
 * GenerateCameraParameterCode, which turns a changed camera parameter into Python code. Document
 * and setting variables are named through the host, so later lines reuse a name the script already
 * declared. The oldDeviceValue field lives as long as the instance and suppresses a parameter
 * change identical to the last one emitted.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Scripting.Core;
using DocumentContainerArea = Zenlelio.Micro.Application.DocumentContainerArea;

namespace Zenlelio.Micro.Scripting.Recorder
{
    [System.Runtime.InteropServices.ComVisible(false)]
    [PlugIn(typeof(PythonGenerator))]
    public class CameraPythonGenerator : PythonGeneratorPlugInBase<Camera>
    {
        /// <summary>
        /// Holds the name and value of the last parameter that produced code, joined as one string,
        /// so a repeat of the same change yields no new line.
        /// </summary>
        string oldDeviceValue = string.Empty;

        protected override PythonGeneratorPlugInBase<Camera>.CodeGenerationResult GenerateCodeCore(RecordedAction action)
        {
	        string code = string.Empty;
	        CodeGenerationStatus status = CodeGenerationStatus.Success;
	        string generatedVariable = String.Empty;

	        DocumentBase document = null;
            switch (action.ActionName)
	        {
                case "StartSnap":
                    bool closeLiveAfterSnap;
                    // The parameters are keyed pairs, and SingleOrDefault picks the pair whose key
                    // matches.
                    Pair<string, object> param = action.Parameters.SingleOrDefault(i => i.First == "CloseLiveAfterSnap");

                    closeLiveAfterSnap = (bool)param.Second;
                    param = action.Parameters.SingleOrDefault(i => i.First == "SnapDocument");
                    document = param.Second as DocumentBase;
		            // If the host already has a variable for this document it is reused; otherwise
		            // a new name is derived from the document's name and type.
		            generatedVariable = host.CheckDocumentVariableName(document);
		            if (string.IsNullOrEmpty(generatedVariable))
		            {
			            generatedVariable = host.GetNewVariableName(document.Name, document.DocumentType, document);
		            }

                    // Live is stopped first in the script, so the snap runs with live closed.
                    if (closeLiveAfterSnap)
                    {
                        code = code + "Zen.Acquisition.StopLive()" + Environment.NewLine;
                    }
		            // With a variable named image1, this emits "image1 =
		            // Zen.Acquisition.AcquireImage()" and then
		            // "Zen.Application.Documents.Add(image1)".
		            code = code + generatedVariable + " = Zen.Acquisition.AcquireImage()" + Environment.NewLine +
				           "Zen.Application.Documents.Add(" + generatedVariable + ")";
				    break;

				case "StartLive":
					code = code + "Zen.Acquisition.StartLive()";
					break;

				case "StopLive":
					code = code + "Zen.Acquisition.StopLive()";
					break;

                case "StartContinuous":
                    code = code + "Zen.Acquisition.StartContinuous()";
                    break;

		        case "StopContinuous":
                    // The document comes from the application's current document, not from the
                    // action parameters.
                    document = DocumentContainerArea.Instance.CurrentDocument;
                    generatedVariable = host.CheckDocumentVariableName(document);
                    if (string.IsNullOrEmpty(generatedVariable))
		            {
                        generatedVariable = host.GetNewVariableName(document.Name, document.DocumentType, document);
		            }

                    code = code + "Zen.Acquisition.StopContinuous()" + Environment.NewLine +
                        generatedVariable + " = Zen.Application.Documents.ActiveDocument";
                    break;

                case "StartAutoFocus":
                    code = code + "Zen.Acquisition.FindAutofocus()";
                    break;

                case "StopAutoFocus":
                    // NotRecorded makes the base class emit an empty string for this action.
                    status = CodeGenerationStatus.NotRecorded;
                    break;

                case "StartAutoExposure":
	                code = code + "Zen.Acquisition.AutoExposure()";
	                break;

				case "StopAutoExposure":
					status = CodeGenerationStatus.NotRecorded;
					break;

				case "ResetCameraParameters":
					code = code + "Zen.Acquisition.ActiveCamera.SetDefaultSetting()";
					break;

				default:
					// Check if a camera parameter was recorded.
					code = code + GenerateCameraParameterCode(action);
					break;
	        }

	        return new PythonGeneratorPlugInBase<Camera>.CodeGenerationResult(code, status);
        }

        /// <summary>
        /// Generate code for camera parameters.
        /// </summary>
        private string GenerateCameraParameterCode(RecordedAction action)
        {
            Device camera = action.Sender as Device;
	        String code = string.Empty;
			// With no parameters there is nothing to look up, so nothing is emitted.
			if (action.Parameters.Count == 0)
			{
				return string.Empty;
			}

            // Get parameter data from Tuple.
	        Tuple<string, string, ComponentId> param = action.Parameters[0].Second as Tuple<string, string, ComponentId>;

            // Get device parameter.
            Parameter cameraParam = ((Camera)action.Sender).FindParameter(param.Item3, param.Item2, true);
	        if (cameraParam != null)
	        {
		        // Name and value are joined and compared with the last emitted pair. For example,
		        // "Exposure" with value 20 gives "Exposure20", and an identical change right after
		        // it yields an empty string.
		        if (cameraParam.Name + cameraParam.Value != oldDeviceValue)
		        {
			        // Check whether device property exists directly on camera object.
					System.Reflection.PropertyInfo cameraProperty = typeof(ZenCamera).GetProperty(param.Item2);
					if (cameraProperty != null)
					{
						string value = host.ValueConverter(cameraParam.Value);
						double valueDouble;
						// Values that parse as double stay bare, and any other value is quoted as
						// a Python string. For example, 12.5 stays 12.5, while Auto becomes
						// "Auto".
						if (!double.TryParse(value, out valueDouble))
						{
							value = "\"" + value + "\"";
						}

						code = code + "Zen.Acquisition.ActiveCamera." + param.Item2 + " = " + value;
					}
					else
					{
                        // Property item is not a direct member of the camera, so create a Python camera setting object.

						// Try to determine whether camera is currently a camera setting item.
                        Camera cameraSetting = camera as Camera;

                        // By default a fresh ZenCameraSetting is created and applied after
                        // SetParameter.
                        string cameraSettingName = "cameraSetting" + param.Item2;
                        string cameraStatement = " = ZenCameraSetting()";
                        bool applyFlag = true;
                        // If the camera carries a setting and the CameraSetting category has
                        // entries, the active setting is read and named after that setting, and no
                        // apply line follows.
                        if (cameraSetting != null && cameraSetting.cameraSetting != null &&
                            ApplicationDocumentManager.Instance.Categories["CameraSetting"].Count > 0)
                        {
                            cameraSettingName = cameraSetting.cameraSetting.Name;
                            cameraStatement = " = Zen.Acquisition.ActiveCamera.ReadCameraSetting()";
                            applyFlag = false;
                        }
                        
                        string variableName = host.CheckDocumentVariableName(cameraSettingName);
                        // The creating statement is emitted only when the host has no variable for
                        // this name yet, so later parameter changes reuse the same object.
                        if (string.IsNullOrEmpty(variableName))
			            {
                            variableName = host.GetNewVariableName(cameraSettingName, "CameraSetting", string.Empty);
                            code = code + variableName + cameraStatement + Environment.NewLine;
			            }

                        // Here the value is always passed as a quoted string, unlike the direct
                        // property path.
                        code = code + variableName + ".SetParameter('" + param.Item2 + "', '" + host.ValueConverter(cameraParam.Value) + "')";
                        if (applyFlag)
                        {
                            code = code + Environment.NewLine + "Zen.Acquisition.ActiveCamera.ApplyCameraSetting(" + variableName + ")";
                        }
					}

			        // This is recorded only when the parameter was found and differed from the
			        // last pair.
			        oldDeviceValue = cameraParam.Name + cameraParam.Value;
		        }
	        }

	        return code;
        }
	}
}
