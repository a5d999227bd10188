/*
 * Wizard step that offers two XML descriptions of the microscope hardware configuration and
 * switches between them. The constructor registers the step with ObjectObserver, creates an
 * ImmediateTLRLActivator and takes the full merged XML from DeviceManager. It then builds a
 * reduced XML limited to the transmitted light path and starts on the reduced one. Both strings
 * are computed only in the constructor, and toggling IsFullLightPathVisible just swaps which
 * cached string MicroscopeDataXml exposes, raising change notifications for binding.
 */
using System;
using System.Xml;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Devices;

namespace Zenlelio.Micro.Acquisition.Wizards
{
	/// <summary>
	/// Wizard step specialized for sample holder illumination setup calibration.
	/// </summary>
	public class SampleHolderIlluminationSetupCalibrationStep : WizardStepBase
	{
		private ImmediateTLRLActivator immediateTLRLActivator;
		private string reducedMicroscopeDataXml;
		private string fullMicroscopeDataXml;
		private string microscopeDataXml;
		private bool isFullLightPathVisible;


		/// <summary>
		/// Called by the derived class to instantiate a wizard step
		/// </summary>
		/// <param name="parentWizard">Wizard that holds this instance</param>
		/// <param name="control">Class of the UI element to host</param>
		/// <param name="title">Name tag for UI</param>
		public SampleHolderIlluminationSetupCalibrationStep(WizardBase parentWizard, Type control, string title)
			: base(parentWizard, control, title)
		{
			ObjectObserver.Instance.Register(this);

			immediateTLRLActivator = new ImmediateTLRLActivator();

			fullMicroscopeDataXml = DeviceManager.Instance.GetMergedConfigurationXml();
			reducedMicroscopeDataXml = CreateReducedMicroscopeDataXml();
			// The reduced view is the starting state, matching isFullLightPathVisible's default of
			// false.
			microscopeDataXml = reducedMicroscopeDataXml;
		}


		#region Properties

		public ImmediateTLRLActivator ImmediateTLRLActivator
		{
			get
			{
				return immediateTLRLActivator;
			}
		}


		public ComponentId RootDeviceId
		{
			get
			{
				// Hardcoded startpoint for the configuration view model.
				return ComponentIds.Specimen;
			}
		}


		public IDeviceManager MicroscopeDeviceManager
		{
			get
			{
				return DeviceManager.Instance;
			}
		}


		public string MicroscopeDataXml
		{
            get
            {
                return microscopeDataXml;
            }
            private set
            {
				// The equality check stops a PropertyChanged event when the same cached string is
				// assigned again.
				if (microscopeDataXml != value)
				{
					microscopeDataXml = value;
					OnPropertyChanged("MicroscopeDataXml");
				}
            }
		}


		public bool IsFullLightPathVisible
		{
			get
			{
				return isFullLightPathVisible;
			}
			private set
			{
				if (isFullLightPathVisible != value)
				{
					isFullLightPathVisible = value;
					// MicroscopeDataXml is updated and announced before this property's own event,
					// so listeners reacting to the toggle already see the matching XML.
					UpdateMicroscopeDataXml();
					OnPropertyChanged("IsFullLightPathVisible");
				}
			}
		}


		#endregion


		/// <summary>
		/// Prunes the object returned by CloneViaXml. Devices outside the transmitted light path
		/// are dropped and only that beam path is kept. The result is written as one
		/// HardwareSetting document: the configuration first, then one Device element per kept
		/// device.
		/// </summary>
		static string CreateReducedMicroscopeDataXml()
		{
			var config = Microscope.Instance.Configuration.CloneViaXml();
			var lightPaths = new System.Collections.Generic.List<LightPathDevice>();

			// Make sure that only light path devices of the actual transmitted light path is included in the ui.
			for (int index = config.Devices.Count - 1; index >= 0; index--)
			{
				// Walking indices from the end lets RemoveAt drop an entry without shifting the
				// ones still to visit. As a side effect, lightPaths ends up holding the kept
				// devices in reverse configuration order.
				var id = config.Devices[index];
				// A location that does not resolve to a LightPathDevice yields null, which
				// IsInTransmittedLightPath reports as outside the path, so that entry is removed.
				var device = Microscope.Instance.GetDeviceByLocation(id.Primary) as LightPathDevice;
				if (IsInTransmittedLightPath(device))
				{
					lightPaths.Add(device);
				}
				else
				{
					config.Devices.RemoveAt(index);
				}
			}

			// The node is read before Clear so it can be put back; when it reads null, the
			// configuration is left with no beam paths at all.
			var transmittedLightPathNode = config.BeamPaths[LightPathId.TransmittedLightPath];
			config.BeamPaths.Clear();
			if (transmittedLightPathNode != null)
			{
				config.BeamPaths.Add(LightPathId.TransmittedLightPath, transmittedLightPathNode);
			}

            IXStorage reducedDataOut = new XStorage("HardwareSetting");

			reducedDataOut.SaveAddElementData(config.Id, config);

			foreach (var device in lightPaths)
			{
				reducedDataOut.SaveAddElementData("Device", device.Configuration);
			}

			return reducedDataOut.Xml;
		}


		/// <summary>
		/// True when the device's transmitted light path node has a predecessor or at least one
		/// successor. A null device or a null path gives false through the null-conditional chain,
		/// because a null count never compares greater than zero.
		/// </summary>
		static bool IsInTransmittedLightPath(LightPathDevice device)
		{
			var lightPath = device?.TransmittedLightPath;
			return (lightPath?.Predecessor != null || (lightPath?.Successors.Count > 0));
		}


		void UpdateMicroscopeDataXml()
		{
			if (isFullLightPathVisible)
			{
				MicroscopeDataXml = fullMicroscopeDataXml;
			}
			else
			{
				MicroscopeDataXml = reducedMicroscopeDataXml;
			}
		}
	}
}
