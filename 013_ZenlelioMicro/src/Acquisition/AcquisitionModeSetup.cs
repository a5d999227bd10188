/*
 * Holds the camera settings, the settings of further devices and the selected imaging device of
 * one acquisition mode, and stores them as XML. Each camera's parameters form one collection
 * inside DetectorsParameterGroup. LoadFromXmlCore reads the "Detectors" and "Devices" elements
 * into these groups and locks every loaded camera parameter. SaveToXmlCore writes stripped copies,
 * so the live groups are left intact. The groups are created lazily by their getters, which also
 * attach the handlers that re-raise child changes as routed events prefixed
 * "AcquisitionModeCamera_" or "AcquisitionModeDevice_"; Clone and loading go through those
 * getters, so copies and reloaded setups report changes the same way.
 */
using System;
using Zenlelio.Micro;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.Document;
using CyriTix;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Acquisition
{
    /// <summary>
    /// This setup contains all settings for an acquisition mode.
    /// </summary>
    [HelperSetup("AcquisitionModeSetup", HelperSetupAttribute.ContextMode.AcquisitionModeEditor)]
    public class AcquisitionModeSetup : HelperSetup
	{
		#region fields

		/// <summary> Holds the DetectorsParameterGroup which contains the Detector camera settings. </summary>
		private ParameterCollectionGroup detectorsParameterGroup;

		/// <summary> Holds all the parameters for Detectors. </summary>
		private ParameterCollectionGroup detectorsAllParametersGroup;

		/// <summary> Holds the devices of the setup for this acquisition mode </summary>
		private HardwareSetting additionalDevicesSetting;

		/// <summary> Holds the selected camera device. </summary>
		private ComponentId selectedImagingDevice;

		#endregion fields

		#region Properties

		/// <summary>
		///  Gets the DetectorsParameterGroup which contains the camera settings. </summary>
		public ParameterCollectionGroup DetectorsParameterGroup
        {
			get
			{
				if (detectorsParameterGroup == null)
				{
					// Event routing is switched on so that changes of parameters inside the nested
					// camera collections reach DetectorsParameterGroup_PropertyChanged as routed
					// events that carry the changed parameter.
					detectorsParameterGroup = new ParameterCollectionGroup {IsEventRoutingEnabled = true};
					// The handler is attached only when the group is created, and the field has no
					// setter, so the group keeps this single subscription for the life of the
					// setup.
					detectorsParameterGroup.PropertyChanged += DetectorsParameterGroup_PropertyChanged;
				}
				
				return detectorsParameterGroup;
			}
        }

		/// <summary>
		///  Gets the DetectorsAllParametersGroup which contains all camera settings. </summary>
		public ParameterCollectionGroup DetectorsAllParametersGroup
		{
			get
			{
				if (detectorsAllParametersGroup == null)
				{
					// Unlike the detectors group, no change handler is attached here, so edits in
					// this group raise no event on the setup.
					detectorsAllParametersGroup = new ParameterCollectionGroup();
				}

				return detectorsAllParametersGroup;
			}
		}

		/// <summary> Gets the additional devices setting which contains additional devices. </summary>
		public HardwareSetting AdditionalDevicesSetting
        {
            get
            {
	            if (additionalDevicesSetting == null)
	            {
		            additionalDevicesSetting = new HardwareSetting {Name = "AdditionalDevicesSetting"};
		            // Attached once at creation, so every change inside the device setting is
		            // forwarded through AdditionalDevicesSetting_PropertyChanged.
		            additionalDevicesSetting.PropertyChanged += AdditionalDevicesSetting_PropertyChanged;
	            }
				
				return additionalDevicesSetting;
            }
        }

		/// <summary>
		/// Gets or sets the ComponentId of the selected Imaging device (camera or analog input device).
		/// </summary>
		public ComponentId SelectedImagingDevice
		{
			get { return selectedImagingDevice; }
			set
			{
				// The event is raised only when the value differs, so assigning the same id again
				// is silent.
				if (value != selectedImagingDevice)
				{
					selectedImagingDevice = value;
					OnRoutedPropertyChanged("SelectedImagingDevice", this, null, false);
				}
			}
		}

		#endregion Properties

		#region Methods

		/// <summary> Remove the parameters which do not share within camera settings. </summary>
		/// <param name="parameters"> The parameters. </param>
		/// <param name="removeReadOnly"> if set to <c>true</c> [remove read only]. </param>
		public static void RemoveAllMetaParameter(ParameterCollection parameters, bool removeReadOnly)
		{
			// lets store all parameters to remove from the list first.
			var parametersToRemove = new ParameterCollection();

			// Matching parameters are collected first and removed in a second loop, because
			// removing from the collection while enumerating it would break the foreach.
			foreach (var parameter in parameters)
			{
				//modules as sub collection we have named "modulename.subparameter" as subparameters in collection
				if (parameter.Name.Contains(".") || (removeReadOnly) && parameter.IsReadOnly)
				{
					// Because && binds tighter than ||, a parameter is taken when its name
					// contains a dot, or when removeReadOnly is true and the parameter is
					// read-only; dotted names are removed even when removeReadOnly is false.
					parametersToRemove.Add(parameter);
				}
			}

			// now remove the parameters really
			foreach (var parameter in parametersToRemove)
			{
				parameters.Remove(parameter);
			}
		}

		/// <summary> Remove the parameters which do not share between camera and the imaging part. </summary>
		/// <param name="devicesParametersGroup"> The devices parameters. </param>
		public static void RemoveUnwantedDeviceParameters(ParameterCollectionGroup devicesParametersGroup)
		{
			// The loop runs from the last index down because RemoveAt shifts later entries;
			// walking upward would skip the entry after each removed one.
			for (int iDevice = devicesParametersGroup.Count - 1; iDevice >= 0; iDevice--)
			{
				// For this id only one parameter is dropped and the device stays in the group. For
				// the six ids of the next branch the whole device collection is removed. For the
				// last id only its rotation parameter is dropped.
				if (devicesParametersGroup[iDevice].Id == ComponentIds.VivaTome)
				{
					devicesParametersGroup[iDevice].Remove("ButtonIlluminationMode");
				}

				else if (devicesParametersGroup[iDevice].Id == ComponentIds.VivaTomeCalibrationOnOffChanger
						|| devicesParametersGroup[iDevice].Id == ComponentIds.VivaTomeFilterChanger
						|| devicesParametersGroup[iDevice].Id == ComponentIds.VivaTomeGridChanger
						|| devicesParametersGroup[iDevice].Id == ComponentIds.VivaTomeLEDOnOffChanger
						|| devicesParametersGroup[iDevice].Id == ComponentIds.VivaTomeOnOffChanger
						|| devicesParametersGroup[iDevice].Id == ComponentIds.VivaTomeShutter)
				{
					devicesParametersGroup.RemoveAt(iDevice);
				}
				else if (devicesParametersGroup[iDevice].Id == ComponentIds.CSUSpinningDisk)
				{
					devicesParametersGroup[iDevice].Remove("IsRotationOff");
				}
			}
		}

		/// <summary>  Creates a copy of this instance. </summary>
		/// <returns></returns>
		public override object Clone()
		{
			var result = new AcquisitionModeSetup();
			// SetClone copies the base setup state first; the members of this type are added
			// afterwards.
			SetClone(result, this);

			// clone additional properties of this type
			if (!ComponentId.IsNullOrEmpty(SelectedImagingDevice))
			{
				// Only a non-empty id is cloned, so an empty selection stays unset on the copy.
				result.SelectedImagingDevice = SelectedImagingDevice.Clone();
			}
			

			if ((detectorsParameterGroup != null) && (detectorsParameterGroup.Count > 0))
			{
				// The copy's getter creates its group with event routing and the change handler
				// before the cloned collections are merged in. Empty or never-created groups are
				// skipped and stay uncreated on the copy.
				result.DetectorsParameterGroup.Merge(detectorsParameterGroup.Clone());
			}

			if ((detectorsAllParametersGroup != null) && (detectorsAllParametersGroup.Count > 0))
			{
				result.DetectorsAllParametersGroup.Merge(detectorsAllParametersGroup.Clone());
			}

			if ((additionalDevicesSetting != null) && (additionalDevicesSetting.ParameterCollections.Count > 0))
			{
				// Only the parameter collections are merged into the copy; the copy's setting
				// otherwise keeps what its getter gave it, including the name.
				result.AdditionalDevicesSetting.ParameterCollections.Merge(additionalDevicesSetting.ParameterCollections.Clone());
			}

			return result;
		}

		/// <summary> Loads from XML. </summary>
		/// <param name="st"> The Xml storage to load from. </param>
		protected override void LoadFromXmlCore(IXStorage st)
		{
			base.LoadFromXmlCore(st);

            // Clearing first makes loading replace any camera collections already held instead of
            // adding to them, and the getter creates the group if needed; the additional devices
            // setting is not cleared.
            DetectorsParameterGroup.Clear();

			var storageTarget = st.GetElement("Devices");

			// Load "Devices" - Group
			if (storageTarget != null)
			{
				// Data is loaded into the existing setting object, so its change handler stays
				// attached.
				storageTarget.LoadElementData(AdditionalDevicesSetting);
			}

			var storageDetectors = st.GetElement("Detectors");

            //Load "Detectors" - Group
            if ((storageDetectors != null) && storageDetectors.HasElements)
			{
				// Every child element of "Detectors" is read as one camera collection, whatever
				// its element name.
				var storageCameras = storageDetectors.GetElements(null);

				for (var i = 0; i < storageCameras.Length; i++)
				{
					// Each the detectors collection contains a camera parameter collection
					var parameters = new ParameterCollection {IsEventRoutingEnabled = DetectorsParameterGroup.IsEventRoutingEnabled};

					storageCameras[i].LoadElementData(parameters);

					// If an parameter was modified we prohibit any synchronization to the opened camera with this parameter.
					// To get this we set the status to ManualLocked.

                    foreach (var parameter in parameters)
					{
						parameter.Status = ParameterStatus.ManuallyLocked;
                    }

                    // Remove meta parameters like the device parameters and read only ones.
                    RemoveAllMetaParameter(parameters, true);
                    // Meta and read-only parameters are stripped before this check, and a
                    // collection whose id string is empty is dropped instead of being added.
                    if (!string.IsNullOrEmpty(parameters.Id.Id))
                    {
                        DetectorsParameterGroup.Add(parameters);
                    }
                }
			}

			var selected = string.Empty;

			// "SelectedCamera" takes precedence. Without it the value comes from
			// "SelectedDetector", the element SaveToXmlCore writes, and a missing value yields an
			// empty string.
			if (st.HasElement("SelectedCamera"))
			{
				selected = st.GetElementValue("SelectedCamera", string.Empty);
			}
			else
			{
				selected = st.GetElementValue("SelectedDetector", string.Empty);
			}

            // Convert Old camera Names
            selected = CameraCalibrationBase.ReplaceOldCameraName(selected);
            // The setter is used, so loading a different id raises the SelectedImagingDevice
            // change event.
            SelectedImagingDevice = ComponentId.FromString(selected);

            // Convert Old camera Names
            foreach (ParameterCollection parameters in DetectorsParameterGroup)
			{
                selected = parameters.Id.ToString();
                // Each loaded camera collection's id is renamed the same way as the selection, so
                // collection ids and SelectedImagingDevice stay comparable.
                parameters.Id = ComponentId.FromString(CameraCalibrationBase.ReplaceOldCameraName(selected));
            }
		}

		/// <summary> Saves to XML. </summary>
		/// <param name="st"> The Xml storage to save to. </param>
		protected override void SaveToXmlCore(IXStorage st)
		{
			base.SaveToXmlCore(st);

			// Only "SelectedDetector" is written, holding an empty string when no device is
			// selected.
			st.SetElementValue("SelectedDetector", ComponentId.IsNullOrEmpty(selectedImagingDevice) ? string.Empty : selectedImagingDevice.Id);

			//Main element for our detectors and their current settings.
			var storageCameras = st.AddElement("Detectors");

			//Save the detector field
			foreach (var parameters in DetectorsParameterGroup)
			{
				// The clone, not the live collection, is stripped and locked, so saving leaves the
				// in-memory parameters and their statuses unchanged.
				var clone = parameters.Clone();

				// Remove meta parameters like the device parameters and read only ones.
				RemoveAllMetaParameter(clone, true);
                //Create an element for each camera
                var storageCamera = storageCameras.AddElement("Camera");

				// Set all parameters to manually locked
				foreach (var parameter in clone)
				{
					parameter.Status = ParameterStatus.ManuallyLocked;
				}

				storageCamera.SaveElementData(clone);
			}

			// Save 'Devices'
			var storageDevices = st.AddElement("Devices");
            {
				// The "Devices" element is always added, but it gets content only when the setting
				// exists and holds collections.
				if (additionalDevicesSetting != null && (additionalDevicesSetting.ParameterCollections.Count > 0))
				{
					var parameters = additionalDevicesSetting.GetAsShortenedHardwareSetting().ParameterCollections;

					// The listed device entries and parameters are removed from the shortened
					// collections before they are written.
					RemoveUnwantedDeviceParameters(parameters);

					storageDevices.SaveElementData(parameters);
				}
            }
        }

		#endregion Methods

		#region Event handling

		/// <summary> Reaction on parameter change events of detectors parameter group. </summary>
		/// <param name="sender"> The sender. </param>
		/// <param name="e"> The <see cref="System.ComponentModel.PropertyChangedEventArgs" /> instance containing the event data. </param>
		private void DetectorsParameterGroup_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			var detectorArg = e as RoutedPropertyChangedEventArgs;
			if (detectorArg != null)
			{
				// Only changes whose original source is a Parameter are forwarded; other routed
				// changes and plain PropertyChanged events from the group are ignored.
				var parameter = detectorArg.OriginalSource as Parameter;
				if (parameter != null)
				{
					// The event name is the parameter name with a prefix; a parameter named
					// "Exposure" becomes "AcquisitionModeCamera_Exposure", with the parameter as
					// source and the user state passed through.
					OnRoutedPropertyChanged("AcquisitionModeCamera_" + parameter.Name, parameter, detectorArg.UserState, false);
				}
			}
		}

		/// <summary> Reaction on parameter change events of additional devices setting. </summary>
		/// <param name="sender"> The sender. </param>
		/// <param name="e"> The <see cref="System.ComponentModel.PropertyChangedEventArgs" /> instance containing the event data. </param>
		private void AdditionalDevicesSetting_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			var routedPropertyChangedEventArgs = e as RoutedPropertyChangedEventArgs;
			if (null != routedPropertyChangedEventArgs)
			{
				// Routed changes keep their original source and user state, while the else branch
				// reports plain changes with this setup as the source.
				OnRoutedPropertyChanged("AcquisitionModeDevice_" + routedPropertyChangedEventArgs.PropertyName, routedPropertyChangedEventArgs.OriginalSource, routedPropertyChangedEventArgs.UserState);
			}
			else
			{
				OnRoutedPropertyChanged("AcquisitionModeDevice_" + e.PropertyName, this);
			}
		}

		#endregion Event handling
	}
}
