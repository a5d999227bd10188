/*
 * Speed preset that adjusts a proposed acquisition setup for fast imaging. For the whole mode it
 * writes the calculator's speed binning into the camera's "BinningList" parameter. For each track
 * it sets the LED intensity and removes attenuators. For each channel it sets exposure time,
 * exposure adjust and gain from the illumination type. Its tuning values and the per-model gain
 * table are read from and written to XML, and a loaded file replaces the built-in table
 * completely.
 */
using System;
using System.Collections.Generic;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.LM;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.SmartSetup
{
	public class SpeedAcquisitionMode : SmartAcquisitionMode
	{
		public const string PersistenceElement = "SpeedMode";

		/// <summary>
		/// Passed to AdjustLEDIntensity for every track; XML can override it.
		/// </summary>
		private double colibriLEDIntensity = 100;
		/// <summary>
		/// Exposure adjust chosen by illumination type in AdaptChannelCore; e.g. a fluorescence
		/// channel gets 0.2 in place of the camera's current value.
		/// </summary>
		private double transmittedLightExposureAdjust = 0.5;
		private double reflectedLightExposureAdjust = 0.5;
		private double fluorescenceExposureAdjust = 0.2;
		/// <summary>
		/// Keyed by the Secondary part of the camera's ComponentId. A camera model that is not
		/// listed gets 300 when the camera's maximum allows it.
		/// </summary>
		private Dictionary<string, double> cameraModelSpecificEMGain = new Dictionary<string, double>
		{
			{ "PvCamRolera_EMC2", 0 },
			{ "PvCamQuantEM_512SC", 300 },
			{ "PvCamEvolve_512_Delta", 300 },
			{ "PvCamEvolve_512", 300 },
			{ "PvCamEvolve_128", 300 },
			{ "AndorCamIxonEm885", 150 },
			{ "AndorCamIxonEm888", 150 },
			{ "AndorCamIxonEm897", 150 },
			{ "HDCamC9100-13", 300 },
			{ "HDCamC9100-13 with M10354-01", 300 },
			{ "HDCamC9100-14", 300 },
			{ "HDCamC9100-14 with M10354-02", 300 },
		};

		public SpeedAcquisitionMode() : base("Speed")
		{
		}

		/// <summary>
		/// Returns without touching the setup when there is no calculator or no speed binning, so
		/// the camera keeps its current binning.
		/// </summary>
		protected override void AdaptAcquisitionModeCore(AcquisitionModeSetup acquisitionModeSetup, ImagingDevice camera)
		{
			var calculator = SetupResolutionCalculator(camera);
			if (calculator == null)
			{
				return;
			}
			var speedBinning = calculator.FindSpeedBinning();
			if (speedBinning == null)
			{
				return;
			}
			var componentId = camera.ComponentId;
			// The parameter holds a string, so the binning index is written in invariant form,
			// e.g. index 2 becomes "2".
			var binningModeInt32 = speedBinning.CameraItem.Index;
			var binningModeString = PropertyConverter.GetInvariantStringFromInt32(binningModeInt32);
			var cameraParameterGroup = acquisitionModeSetup.DetectorsParameterGroup;
			var cameraParameters = cameraParameterGroup.OpenById(componentId);
			var binningParameter = cameraParameters.Open("BinningList");
			binningParameter.Value = binningModeString;
		}

		protected override void AdaptTrackCore(TrackProposal trackProposal, TrackSetup trackSetup, HardwareSetting beforeTrackSetting, HardwareSetting afterTrackSetting)
		{
			AdjustLEDIntensity(beforeTrackSetting, colibriLEDIntensity);
			RemoveAttenuators(beforeTrackSetting, trackProposal);
		}

		/// <summary>
		/// Starts from the values the camera has now and replaces only some of them. Auto exposure
		/// always passes through unchanged. Illumination types other than the three handled keep
		/// the gathered adjust and gain.
		/// </summary>
		protected override void AdaptChannelCore(ChannelProposal channelProposal, ChannelSetup channelSetup, ImagingDevice imagingDevice, ParameterCollection immediateCameraParameters, CameraFrameSetup cameraFrameSetup)
		{
			double exposureTime;
			double exposureAdjust;
			bool isAutoExposureChecked;
			double emGain;
			GatherChannelCameraParameters(immediateCameraParameters, out exposureTime, out exposureAdjust, out isAutoExposureChecked, out emGain);
			var camera = imagingDevice as Camera;
			if (camera == null)
			{
				throw new InvalidOperationException("The specified imaging device must be a Camera");
			}
			// Exposure at or below the camera minimum is lifted to 20 ms, e.g. a gathered 0.1 with
			// minimum 0.1 becomes 20. Longer exposures are kept.
			if (exposureTime <= camera.MinExposureTime)
			{
				exposureTime = 20; // 20ms
			}
			var contrastObject = channelSetup.SelectedChannelContrastObject;
			var illuminationType = contrastObject.IlluminationType;
			switch (illuminationType)
			{
			case IlluminationType.Transmitted:
				exposureAdjust = transmittedLightExposureAdjust;
				break;
			case IlluminationType.Reflected:
				exposureAdjust = reflectedLightExposureAdjust;
				break;
			case IlluminationType.Fluorescence:
				exposureAdjust = fluorescenceExposureAdjust;
				// Gain changes only when the camera reports it available. Example: a listed 150
				// with maximum 1000 gives 150. An unlisted model with maximum 1000 gives 300. A
				// camera with maximum 200 cannot reach 300 and gets 100.
				if (camera.IsEMGainAvailable)
				{
					var modelSpecificGain = GetModelSpecificGain(camera);
					if (double.IsNaN(modelSpecificGain))
					{
						modelSpecificGain = 300;
					}
					if (camera.MaxEMGain >= modelSpecificGain)
					{
						emGain = modelSpecificGain;
					}
					else
					{
						// use the half
						emGain = camera.MaxEMGain / 2.0;
					}
				}
				break;
			}

			cameraFrameSetup.ExposureTime = exposureTime;
			cameraFrameSetup.ExposureAdjust = exposureAdjust;
			cameraFrameSetup.IsAutoExposureChecked = isAutoExposureChecked;
			cameraFrameSetup.EMGain = emGain;
		}

		/// <summary>
		/// The gain table is emptied before reading, so a file without CameraModelSpecificEMGain
		/// leaves it empty and every model gets the 300 fallback. Each scalar keeps its current
		/// value when its element is missing.
		/// </summary>
		protected override void LoadFromXmlCore(IXStorage st)
		{
			base.LoadFromXmlCore(st);

			cameraModelSpecificEMGain.Clear();

			colibriLEDIntensity = st.GetElementValue("ColibriLEDIntensity", colibriLEDIntensity);
			transmittedLightExposureAdjust = st.GetElementValue("TransmittedLightExposureAdjust", transmittedLightExposureAdjust);
			reflectedLightExposureAdjust = st.GetElementValue("ReflectedLightExposureAdjust", reflectedLightExposureAdjust);
			fluorescenceExposureAdjust = st.GetElementValue("FluorescenceExposureAdjust", fluorescenceExposureAdjust);
			var cameraModelSpecificEMGainStore = st.GetElement("CameraModelSpecificEMGain");
			if (cameraModelSpecificEMGainStore != null)
			{
				var cameraModelSpecificEMGainStores = cameraModelSpecificEMGainStore.GetElements("EMGain");
				foreach (var store in cameraModelSpecificEMGainStores)
				{
					var model = store.GetAttributeValue("model", string.Empty);
					var value = store.GetAttributeValue("value", double.NaN);
					// Entries with no model or no numeric value are skipped. A repeated model
					// keeps the last value read.
					if (!string.IsNullOrEmpty(model) && !double.IsNaN(value))
					{
						cameraModelSpecificEMGain[model] = value;
					}
				}
			}
		}

		protected override void SaveToXmlCore(IXStorage st)
		{
			base.SaveToXmlCore(st);

			st.SetElementValue("ColibriLEDIntensity", colibriLEDIntensity);
			st.SetElementValue("TransmittedLightExposureAdjust", transmittedLightExposureAdjust);
			st.SetElementValue("ReflectedLightExposureAdjust", reflectedLightExposureAdjust);
			st.SetElementValue("FluorescenceExposureAdjust", fluorescenceExposureAdjust);
			// An empty table writes no element, which loads back as an empty table because loading
			// always clears it first.
			if (cameraModelSpecificEMGain.Count > 0)
			{
				var cameraModelSpecificEMGainStore = st.AddElement("CameraModelSpecificEMGain");
				foreach (var pair in cameraModelSpecificEMGain)
				{
					var store = cameraModelSpecificEMGainStore.AddElement("EMGain");
					store.SetAttributeValue("model", pair.Key);
					store.SetAttributeValue("value", pair.Value);
				}
			}
		}

		/// <summary>
		/// Returns NaN as the "not listed" marker, which AdaptChannelCore replaces with 300.
		/// </summary>
		private double GetModelSpecificGain(Camera camera)
		{
			var componentId = camera.ComponentId;
			var model = componentId.Secondary;
			if (cameraModelSpecificEMGain.ContainsKey(model))
			{
				return cameraModelSpecificEMGain[model];
			}
			return double.NaN;
		}

	}
}
