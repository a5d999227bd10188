/*
 * Builds the default definition of one camera setting at a time, chosen by its key, inside a
 * shared parameter collection. The static CreateStandardParameter takes a collection and a key and
 * finds the matching case. That case registers the setting with a typed start value through one of
 * several create overloads, then decorates the same key with a display hint, mode, label, section,
 * read-only flag or display order. The type of the start value decides which overload runs: bool,
 * int, double, string, Size, Rect or Point, or an int plus an item list. Each case touches only
 * the key it was given, so calls for different keys do not affect each other. A key with no case
 * becomes a string setting.
 */
namespace Zenlelio.Micro.Cameras
{
	using System;
	using System.Windows;

	using Zenlelio.Micro.Devices;
	using Zenlelio.Micro.LM;
	using Zenlelio.Micro.Utilities;

	public partial class CameraParameterCollection : ParameterCollectionSlim
	{
		#region methods

		/// <summary>
		/// Adds the default definition for one key to the given collection. C# requires every case
		/// label of a string switch to be a compile-time constant and rejects duplicate labels, so
		/// each key has at most one definition here. Within every case the create call comes first
		/// and the setters follow on the same key, so each setter addresses the entry made a moment
		/// earlier in that case. Calling this again for the same key runs the whole case again.
		/// </summary>
		public static void CreateStandardParameter(CameraParameterCollection parameters, string key)
		{
			// A C# switch on a string compares by exact, case-sensitive equality. A key that
			// differs only in letter case or by extra spaces therefore reaches the default branch.
			switch (key)
			{
				case AbortOnMissedFramesParameterKey:
					// The literal true selects the bool overload of the create call.
					CameraParameterCollection.CreateStandardParameter(parameters, key, true);
					parameters.SetGuiHint(key, GuiHintType.CheckBox);
					parameters.SetMode(key, ParameterMode.SpecialVisible);
					// The default is given again here as text from the converter, on top of the
					// true already passed to the create call. Both carry true, so changing one
					// without the other leaves the two disagreeing.
					parameters.SetDefaultValue(key, PropertyConverter.GetInvariantStringFromBoolean(true));
					// A fixed English label with no section, unlike the localized, sectioned
					// labels that several acquire settings below receive.
					parameters.SetLabel(key, "Abort on missed frames");
					break;

				case AdjustParameterKey:
					// In every four-number call here, the numbers go in the order start, low end,
					// high end, step, and the start lies between the two ends. Here (2.0 - 0.05) /
					// 0.05 = 39 steps, which gives 40 reachable values, with the start 1.0 at the
					// twentieth.
					CameraParameterCollection.CreateStandardParameter(parameters, key, 1.0, 0.05, 2.0, 0.05);
					parameters.SetGuiHint(key, GuiHintType.TrackBar);
					break;

				case AdjustFrameRateParameterKey:
					// Starts off. The frame-rate value it pairs with is
					// FrameRateTargetParameterKey further down, which is defined separately.
					CameraParameterCollection.CreateStandardParameter(parameters, key, false);
					// The label text is looked up through the localizer with a resource key, and
					// the English wording is passed beside it. The label is placed in the acquire
					// section.
					parameters.SetLabelInSection(key, CameraParameterCollection.AcquireSectionKey(), Localizer.Instance.GetString("CameraControl_AdjustFrameRate", "Adjust Live Framerate"));
					parameters.SetGuiHint(key, GuiHintType.CheckBox);
					parameters.SetMode(key, ParameterMode.SpecialVisible);
					break;

				case AnalogGainParameterKey:
					// The range 0 to 5 in whole steps gives six values, and the start sits at the
					// low end.
					CameraParameterCollection.CreateStandardParameter(parameters, key, 0.0, 0.0, 5.0, 1.0);
					parameters.SetGuiHint(key, GuiHintType.TrackBar);
					break;

				case AnalogGainLockParameterKey:
					CameraParameterCollection.CreateStandardParameter(parameters, key, false);
					parameters.SetGuiHint(key, GuiHintType.CheckBox);
					break;

				case AnalogGainModeListParameterKey:
					// A list setting is built as an item collection plus an int start. The single
					// item carries 0 as its first argument, the same 0 passed as the start, so the
					// start refers to that one item.
					CameraItemCollection analogGainModeList = new CameraItemCollection();
					analogGainModeList.Add(new CameraItem(0, "0", "Default"));
					// The int 0 plus the collection selects the list overload. Extra items can be
					// added to the collection before this call.
					CameraParameterCollection.CreateStandardParameter(parameters, key, 0, analogGainModeList);
					parameters.SetGuiHint(key, GuiHintType.ComboBox);
					break;

				case AnalogOffsetParameterKey:
					// 0 to 255 in steps of 1 gives 256 values, starting at 0.
					CameraParameterCollection.CreateStandardParameter(parameters, key, 0.0, 0.0, 255.0, 1.0);
					parameters.SetGuiHint(key, GuiHintType.TrackBar);
					break;

				case AutoExposureParameterKey:
					CameraParameterCollection.CreateStandardParameter(parameters, key, false);
					parameters.SetGuiHint(key, GuiHintType.CheckBox);
					break;

				case AutoExposureFrameParameterKey:
					// WPF's Rect.Empty is not a zero-size rectangle at the origin. Its IsEmpty is
					// true, its position is positive infinity and its width and height are
					// negative infinity, so any code reading this start value as coordinates has
					// to test IsEmpty first.
					CameraParameterCollection.CreateStandardParameter(parameters, key, Rect.Empty);
					// The hint names unsigned integers, while the Rect stored as the start holds
					// doubles.
					parameters.SetGuiHint(key, GuiHintType.RectangleUInt);
					break;

				case AutoExposureTimeIncrementParameterKey:
					// The literal 1 is an int, so the int overload runs. Writing 1.0 would pick
					// the single-double overload and store another kind of value.
					CameraParameterCollection.CreateStandardParameter(parameters, key, 1);
					break;

				case AutomaticTriggerControlParameterKey:
					// No hint, mode or label is set, so this entry keeps whatever the bool
					// overload gives it.
					CameraParameterCollection.CreateStandardParameter(parameters, key, true);
					break;

				case BertParameterKey:
					CameraParameterCollection.CreateStandardParameter(parameters, key, false);
					parameters.SetGuiHint(key, GuiHintType.CheckBox);
					break;

				case BertThresholdParameterKey:
					// 0.0 is a double, so the single-double overload runs, and it takes no range.
					// The four-number form used for Brightness carries the bounds and step.
					CameraParameterCollection.CreateStandardParameter(parameters, key, 0.0);
					parameters.SetGuiHint(key, GuiHintType.TrackBar);
					break;

				case BiasParameterKey:
					// This start is int 0, while BertThresholdParameterKey above starts at double
					// 0.0. The type of the literal alone picks the overload, and with it the kind
					// of setting.
					CameraParameterCollection.CreateStandardParameter(parameters, key, 0);
					parameters.SetGuiHint(key, GuiHintType.TrackBar);
					break;

				case BiasEnabledParameterKey:
					CameraParameterCollection.CreateStandardParameter(parameters, key, false);
					parameters.SetGuiHint(key, GuiHintType.CheckBox);
					break;

				case BinningParameterKey:
					// WPF Size with width 1 and height 1, shown through the String hint rather
					// than a list.
					CameraParameterCollection.CreateStandardParameter(parameters, key, new Size(1, 1));
					parameters.SetGuiHint(key, GuiHintType.String);
					break;

				case BinningListParameterKey:
					CameraItemCollection binningList = new CameraItemCollection();
					// The list offers one item whose last text is 1x1, the same shape as the
					// Size(1, 1) start of the Binning setting. The two keys are defined
					// separately, and nothing here links them.
					binningList.Add(new CameraItem(0, "0", "1x1"));
					CameraParameterCollection.CreateStandardParameter(parameters, key, 0, binningList);
					parameters.SetGuiHint(key, GuiHintType.ComboBox);
					break;

				case BlackLockParameterKey:
					CameraParameterCollection.CreateStandardParameter(parameters, key, 0);
					parameters.SetGuiHint(key, GuiHintType.TrackBar);
					break;

				case BlackLockEnabledParameterKey:
					CameraParameterCollection.CreateStandardParameter(parameters, key, false);
					parameters.SetGuiHint(key, GuiHintType.CheckBox);
					break;

				case BlackoutModeParameterKey:
					CameraParameterCollection.CreateStandardParameter(parameters, key, false);
					parameters.SetGuiHint(key, GuiHintType.CheckBox);
					break;

				case BlackReferenceParameterKey:
					// A bool setting with no hint, mode or label of its own.
					CameraParameterCollection.CreateStandardParameter(parameters, key, false);
					break;

				case BrightnessParameterKey:
					// From -10 to 10 in steps of 0.01 gives 2000 steps. The start 0.0 is the
					// midpoint, 1000 steps from either end.
					CameraParameterCollection.CreateStandardParameter(parameters, key, 0.0, -10.0, 10.0, 0.01);
					parameters.SetGuiHint(key, GuiHintType.TrackBar);
					break;

				case BusSpeedParameterKey:
					// A single double with no range, shown as a track bar. The range has to come
					// from somewhere other than this call.
					CameraParameterCollection.CreateStandardParameter(parameters, key, 1.0);
					parameters.SetGuiHint(key, GuiHintType.TrackBar);
					break;

				case CameraDisplayNameParameterKey:
					// Uses the information create call instead of the standard one, with an empty
					// text start. This case also sets mode Advanced, the only case here that does.
					CameraParameterCollection.CreateInformationParameter(parameters, key, string.Empty);
					parameters.SetGuiHint(key, GuiHintType.String);
					parameters.SetMode(key, ParameterMode.Advanced);
					break;

				case CameraGeometryParameterKey:
					// Shown with the Read hint, but no read-only flag is set. FrameRate further
					// down sets both.
					CameraParameterCollection.CreateStandardParameter(parameters, key, string.Empty);
					parameters.SetGuiHint(key, GuiHintType.Read);
					break;

				case CameraIdentifierParameterKey:
					CameraParameterCollection.CreateInformationParameter(parameters, key, string.Empty);
					parameters.SetGuiHint(key, GuiHintType.Read);
					// The only case that sets a display order. The value is -999, and the start is
					// an empty text through the information create call.
					parameters.SetDisplayOrder(key, -999);
					break;

				case CameraProfileParameterKey:
					// The start is the literal text shown, stored through the string overload and
					// displayed with the Read hint.
					CameraParameterCollection.CreateStandardParameter(parameters, key, "*srgb");
					parameters.SetGuiHint(key, GuiHintType.Read);
					break;

				case ClearCountParameterKey:
					CameraParameterCollection.CreateStandardParameter(parameters, key, 0);
					parameters.SetGuiHint(key, GuiHintType.TrackBar);
					break;

				case ClearModeParameterKey:
					CameraItemCollection clearModeList = new CameraItemCollection();
					// Clear, clock, trigger, readout and similar list settings all follow this
					// pattern: one item with 0 and the text "0", and start 0.
					clearModeList.Add(new CameraItem(0, "0", "Default"));
					CameraParameterCollection.CreateStandardParameter(parameters, key, 0, clearModeList);
					parameters.SetGuiHint(key, GuiHintType.ComboBox);
					break;

				case ClockModeParameterKey:
					CameraItemCollection clockModeList = new CameraItemCollection();
					clockModeList.Add(new CameraItem(0, "0", "Default"));
					CameraParameterCollection.CreateStandardParameter(parameters, key, 0, clockModeList);
					parameters.SetGuiHint(key, GuiHintType.ComboBox);
					break;

				case ColorModeParameterKey:
					CameraItemCollection colorModes = new CameraItemCollection();
					// Each item's first argument is the mode constant, and its string is converted
					// from that same constant, so the two stay in step if the constant's value
					// changes.
					colorModes.Add(new CameraItem(CameraParameterCollection.BWColorMode, PropertyConverter.GetInvariantStringFromInt32(CameraParameterCollection.BWColorMode), "Monochrome"));
					colorModes.Add(new CameraItem(CameraParameterCollection.RGBColorMode, PropertyConverter.GetInvariantStringFromInt32(CameraParameterCollection.RGBColorMode), "Color"));
					// The start is RGBColorMode, so the second item, labelled Color, is the
					// default rather than Monochrome.
					CameraParameterCollection.CreateStandardParameter(parameters, key, CameraParameterCollection.RGBColorMode, colorModes);
					parameters.SetGuiHint(key, GuiHintType.ComboBox);
					break;

				case ColorSaturationParameterKey:
					// From -1 to 1 in steps of 0.1 gives 20 steps. The start 0.0 is the midpoint.
					CameraParameterCollection.CreateStandardParameter(parameters, key, 0.0, -1.0, 1.0, 0.1);
					parameters.SetGuiHint(key, GuiHintType.TrackBar);
					break;

				case ContrastParameterKey:
					// From 0 to 10 in steps of 0.01 gives 1000 steps. The start 1.0 lies 100 steps
					// above the low end.
					CameraParameterCollection.CreateStandardParameter(parameters, key, 1.0, 0.0, 10.0, 0.01);
					parameters.SetGuiHint(key, GuiHintType.TrackBar);
					break;

				case DefectPixelCorrectionParameterKey:
					// Starts switched on, and this is one of the few settings given a plain label
					// here.
					CameraParameterCollection.CreateStandardParameter(parameters, key, true);
					parameters.SetGuiHint(key, GuiHintType.CheckBox);
					parameters.SetLabel(key, "Defect Pixel Correction");
					break;

				case DoPostProcessingParameterKey:
					CameraParameterCollection.CreateStandardParameter(parameters, key, true);
					// Hidden with mode SpecialHidden and given no hint. The start is true.
					parameters.SetMode(key, ParameterMode.SpecialHidden);
					break;

				case DualCameraCalibrationParameterKey:
					CameraParameterCollection.CreateStandardParameter(parameters, key, false);
					parameters.SetGuiHint(key, GuiHintType.CheckBox);
					break;

				case DualCameraCalibrationIdParameterKey:
					// A text setting with an empty start and no hint or mode.
					CameraParameterCollection.CreateStandardParameter(parameters, key, string.Empty);
					break;

				case EMGainParameterKey:
					// 256 whole values from 0 to 255, starting at 0. AnalogOffset above and
					// LinearGain below have the same range.
					CameraParameterCollection.CreateStandardParameter(parameters, key, 0.0, 0.0, 255.0, 1.0);
					parameters.SetGuiHint(key, GuiHintType.TrackBar);
					break;

				case EMGainModeParameterKey:
					CameraItemCollection emGainModeList = new CameraItemCollection();
					emGainModeList.Add(new CameraItem(0, "0", "Default"));
					CameraParameterCollection.CreateStandardParameter(parameters, key, 0, emGainModeList);
					parameters.SetGuiHint(key, GuiHintType.ComboBox);
					// Grouped under the EM gain section together with EMGainDirect,
					// EMGainProtection and PhotonImagingMode.
					parameters.SetLabelInSection(key, CameraParameterCollection.EMGainSectionKey(), "EM Gain Mode");
					break;

				case EMGainStateParameterKey:
					// Starts true, unlike EMGainLockParameterKey below, which starts false.
					CameraParameterCollection.CreateStandardParameter(parameters, key, true);
					parameters.SetGuiHint(key, GuiHintType.CheckBox);
					break;

				case EMGainDirectParameterKey:
					CameraParameterCollection.CreateStandardParameter(parameters, key, true);
					parameters.SetGuiHint(key, GuiHintType.CheckBox);
					parameters.SetLabelInSection(key, CameraParameterCollection.EMGainSectionKey(), "Direct EM Gain");
					break;

				case EMGainLockParameterKey:
					CameraParameterCollection.CreateStandardParameter(parameters, key, false);
					parameters.SetGuiHint(key, GuiHintType.CheckBox);
					break;

				case EMGainLockGainParameterKey:
					// A double start of 1.0 with no range, shown through the String hint.
					CameraParameterCollection.CreateStandardParameter(parameters, key, 1.0);
					parameters.SetGuiHint(key, GuiHintType.String);
					break;

				case EMGainProtectionParameterKey:
					CameraParameterCollection.CreateStandardParameter(parameters, key, true);
					parameters.SetGuiHint(key, GuiHintType.CheckBox);
					parameters.SetLabelInSection(key, CameraParameterCollection.EMGainSectionKey(), "EM Gain Protection");
					break;

				case ExposureBufferSizeParameterKey:
					// An int start of 0 through the information create call, shown as text.
					CameraParameterCollection.CreateInformationParameter(parameters, key, 0);
					parameters.SetGuiHint(key, GuiHintType.String);
					break;

				case ExposureDelayParameterKey:
					// A double start with no range, shown through the String hint.
					CameraParameterCollection.CreateStandardParameter(parameters, key, 0.0);
					parameters.SetGuiHint(key, GuiHintType.String);
					break;

				case ExposureModeParameterKey:
					CameraItemCollection exposureModeList = new CameraItemCollection();
					// The only item is labelled Normal, and start 0 refers to it. Live and snap
					// mode follow the same pattern.
					exposureModeList.Add(new CameraItem(0, "0", "Normal"));
					CameraParameterCollection.CreateStandardParameter(parameters, key, 0, exposureModeList);
					parameters.SetGuiHint(key, GuiHintType.ComboBox);
					parameters.SetLabelInSection(key, CameraParameterCollection.AcquireSectionKey(), "Exposure Mode");
					parameters.SetMode(key, ParameterMode.SpecialVisible);
					break;

				case FanModeParameterKey:
					CameraItemCollection fanModes = new CameraItemCollection();
					// This item is built with two arguments, an int and one text, where most lists
					// here pass an int and two texts. Photon imaging, ring shutter and sensor
					// cooling use the same two-argument form.
					fanModes.Add(new CameraItem(0, "Default"));
					CameraParameterCollection.CreateStandardParameter(parameters, key, 0, fanModes);
					parameters.SetGuiHint(key, GuiHintType.ComboBox);
					// The label is localized and grouped under the temperature section, next to
					// the sensor cooling, target temperature and state settings.
					parameters.SetLabelInSection(key, CameraParameterCollection.TemperatureSectionKey(), Localizer.Instance.GetString("CameraControl_Fan", "Fan"));
					break;

				case FrameRateParameterKey:
					CameraParameterCollection.CreateStandardParameter(parameters, key, 0.0);
					parameters.SetLabelInSection(key, CameraParameterCollection.AcquireSectionKey(), Localizer.Instance.GetString("CameraControl_FrameRate", "Live Framerate"));
					// Marked read-only and shown with the Read hint, so it is displayed rather
					// than edited. Its start is 0.0.
					parameters.SetReadonly(key, true);
					parameters.SetGuiHint(key, GuiHintType.Read);
					parameters.SetMode(key, ParameterMode.SpecialVisible);
					break;

				case FrameRateTargetParameterKey:
					// From 1 to 100 in whole steps gives 100 values, with the start at 30.
					// AdjustFrameRateParameterKey is defined separately.
					CameraParameterCollection.CreateStandardParameter(parameters, key, 30.0, 1.0, 100.0, 1.0);
					parameters.SetLabelInSection(key, CameraParameterCollection.AcquireSectionKey(), Localizer.Instance.GetString("CameraControl_FrameRateTarget", "Live Framerate Target"));
					parameters.SetGuiHint(key, GuiHintType.TrackBar);
					parameters.SetMode(key, ParameterMode.SpecialVisible);
					break;

				case GammaParameterKey:
					// From 0.3 to 3.0 in steps of 0.01 gives 270 steps. The start 1.0 lies 70
					// steps above the low end.
					CameraParameterCollection.CreateStandardParameter(parameters, key, 1.0, 0.3000, 3.0, 0.01);
					parameters.SetGuiHint(key, GuiHintType.TrackBar);
					break;

				case HDRBitsParameterKey:
					// An int start of 2 shown as a track bar, with no range passed in this call.
					CameraParameterCollection.CreateStandardParameter(parameters, key, 2);
					parameters.SetGuiHint(key, GuiHintType.TrackBar);
					break;

				case HueParameterKey:
					// The same range as Contrast and Sharpness: 0 to 10 in steps of 0.01, starting
					// at 1.0.
					CameraParameterCollection.CreateStandardParameter(parameters, key, 1.0, 0.0, 10.0, 0.01);
					parameters.SetGuiHint(key, GuiHintType.TrackBar);
					break;

				case ICCProfileParameterKey:
					CameraItemCollection iccProfiles = new CameraItemCollection();
					// The only item is labelled None, and start 0 selects it.
					iccProfiles.Add(new CameraItem(0, "0", "None"));
					CameraParameterCollection.CreateStandardParameter(parameters, key, 0, iccProfiles);
					parameters.SetGuiHint(key, GuiHintType.ComboBox);
					break;

				case ImageCountParameterKey:
					// Starts at 3, the same as ReferenceImageCountParameterKey below. The two are
					// separate settings.
					CameraParameterCollection.CreateStandardParameter(parameters, key, 3);
					parameters.SetGuiHint(key, GuiHintType.TrackBar);
					parameters.SetMode(key, ParameterMode.SpecialVisible);
					break;

				case ImageFormatParameterKey:
					CameraItemCollection imageFormatList = new CameraItemCollection();
					imageFormatList.Add(new CameraItem(0, "0", "Default"));
					CameraParameterCollection.CreateStandardParameter(parameters, key, 0, imageFormatList);
					parameters.SetGuiHint(key, GuiHintType.ComboBox);
					break;

				case InternalTriggerParameterKey:
					CameraParameterCollection.CreateStandardParameter(parameters, key, false);
					parameters.SetGuiHint(key, GuiHintType.CheckBox);
					// A fixed English label in the acquire section.
					parameters.SetLabelInSection(key, CameraParameterCollection.AcquireSectionKey(), "Internal Trigger for Fast Acq.");
					break;

				case InternalTriggerMinExposureParameterKey:
					// An int start of 0, marked read-only and shown with the Read hint.
					CameraParameterCollection.CreateStandardParameter(parameters, key, 0);
					parameters.SetGuiHint(key, GuiHintType.Read);
					parameters.SetReadonly(key, true);
					parameters.SetLabelInSection(key, CameraParameterCollection.AcquireSectionKey(), "Min. Exposure Int. Trigger");
					break;

				case ISOSpeedParameterKey:
					CameraItemCollection isoSpeedList = new CameraItemCollection();
					// This item's middle text is Auto, not the digit string that most lists here
					// use.
					isoSpeedList.Add(new CameraItem(0, "Auto", "Auto"));
					CameraParameterCollection.CreateStandardParameter(parameters, key, 0, isoSpeedList);
					parameters.SetGuiHint(key, GuiHintType.ComboBox);
					break;

				case LinearGainParameterKey:
					// It carries a 0 to 255 range, yet it is shown as text, made SpecialVisible
					// and marked read-only.
					CameraParameterCollection.CreateStandardParameter(parameters, key, 0.0, 0.0, 255.0, 1.0);
					parameters.SetGuiHint(key, GuiHintType.String);
					parameters.SetMode(key, ParameterMode.SpecialVisible);
					parameters.SetReadonly(key, true);
					break;

				case LiveModeParameterKey:
					CameraItemCollection liveModeList = new CameraItemCollection();
					liveModeList.Add(new CameraItem(0, "0", "Normal"));
					CameraParameterCollection.CreateStandardParameter(parameters, key, 0, liveModeList);
					parameters.SetGuiHint(key, GuiHintType.ComboBox);
					parameters.SetLabelInSection(key, CameraParameterCollection.AcquireSectionKey(), "Live Mode");
					parameters.SetMode(key, ParameterMode.SpecialVisible);
					break;

				case LiveProcessingGraphParameterKey:
					CameraParameterCollection.CreateStandardParameter(parameters, key, string.Empty);
					parameters.SetGuiHint(key, GuiHintType.String);
					break;

				case LiveSpeedParameterKey:
					CameraParameterCollection.CreateStandardParameter(parameters, key, 0);
					parameters.SetGuiHint(key, GuiHintType.ComboBox);
					break;

				case LiveShutterParameterKey:
					CameraParameterCollection.CreateStandardParameter(parameters, key, false);
					parameters.SetGuiHint(key, GuiHintType.CheckBox);
					break;

				case LostFramesParameterKey:
					// An int start of 0, read-only and shown with the Read hint.
					CameraParameterCollection.CreateStandardParameter(parameters, key, 0);
					parameters.SetGuiHint(key, GuiHintType.Read);
					parameters.SetMode(key, ParameterMode.SpecialVisible);
					parameters.SetReadonly(key, true);
					break;

				case MeteringModeParameterKey:
					CameraItemCollection meteringModeList = new CameraItemCollection();
					// A single item with Default in both text slots, the same form as the shutter
					// time and white balance preset lists.
					meteringModeList.Add(new CameraItem(0, "Default", "Default"));
					CameraParameterCollection.CreateStandardParameter(parameters, key, 0, meteringModeList);
					parameters.SetGuiHint(key, GuiHintType.ComboBox);
					break;
				
				case MultiCameraSetupSizeParameterKey:
					// An int start of 1 shown as text.
					CameraParameterCollection.CreateStandardParameter(parameters, key, 1);
					parameters.SetGuiHint(key, GuiHintType.String);
					break;

				case NIRModeParameterKey:
					CameraParameterCollection.CreateStandardParameter(parameters, key, false);
					parameters.SetGuiHint(key, GuiHintType.CheckBox);
					break;

				case NoiseFilterParameterKey:
					CameraParameterCollection.CreateStandardParameter(parameters, key, false);
					parameters.SetGuiHint(key, GuiHintType.CheckBox);
					break;

				case NoiseFilterThresholdParameterKey:
					// From 0 to 10 in steps of 0.1 gives 100 steps. The start 1.5 lies 15 steps
					// above the low end.
					CameraParameterCollection.CreateStandardParameter(parameters, key, 1.5, 0.0, 10.0, 0.1);
					parameters.SetGuiHint(key, GuiHintType.TrackBar);
					break;

				case OutputTriggerKindParameterKey:
					CameraItemCollection outputTriggerKindList = new CameraItemCollection();
					outputTriggerKindList.Add(new CameraItem(0, "0", "Default"));
					CameraParameterCollection.CreateStandardParameter(parameters, key, 0, outputTriggerKindList);
					parameters.SetGuiHint(key, GuiHintType.ComboBox);
					// The label has no section, as with the abort flag and the readout speed.
					parameters.SetLabel(key, "Output Trigger Kind");
					break;

				case PhotonImagingModeParameterKey:
					CameraItemCollection photonImagingModeList = new CameraItemCollection();
					photonImagingModeList.Add(new CameraItem(0, "Default"));
					CameraParameterCollection.CreateStandardParameter(parameters, key, 0, photonImagingModeList);
					parameters.SetGuiHint(key, GuiHintType.ComboBox);
					// Shares the EM gain section with the EM gain settings above.
					parameters.SetLabelInSection(key, CameraParameterCollection.EMGainSectionKey(), "Photon Imaging Mode");
					break;

				case PreProcessingLUTParameterKey:
					// An empty text start, hidden with mode SpecialHidden and marked read-only.
					CameraParameterCollection.CreateStandardParameter(parameters, key, string.Empty);
					parameters.SetGuiHint(key, GuiHintType.String);
					parameters.SetMode(key, ParameterMode.SpecialHidden);
					parameters.SetReadonly(key, true);
					break;

				case QuantViewParameterKey:
					CameraParameterCollection.CreateStandardParameter(parameters, key, false);
					parameters.SetGuiHint(key, GuiHintType.CheckBox);
					break;

				case QuantViewEPCParameterKey:
					// An int start of 0 shown as a track bar, with no range passed.
					CameraParameterCollection.CreateStandardParameter(parameters, key, 0);
					parameters.SetGuiHint(key, GuiHintType.TrackBar);
					break;

				case RawProcessingGraphParameterKey:
					CameraParameterCollection.CreateStandardParameter(parameters, key, string.Empty);
					parameters.SetGuiHint(key, GuiHintType.String);
					break;

				case ReadoutPortParameterKey:
					CameraItemCollection readoutPorts = new CameraItemCollection();
					readoutPorts.Add(new CameraItem(0, "0", "Default"));
					CameraParameterCollection.CreateStandardParameter(parameters, key, 0, readoutPorts);
					parameters.SetGuiHint(key, GuiHintType.ComboBox);
					break;

				case ReadoutSpeedParameterKey:
					CameraItemCollection readoutSpeedList = new CameraItemCollection();
					readoutSpeedList.Add(new CameraItem(0, "0", "Default"));
					CameraParameterCollection.CreateStandardParameter(parameters, key, 0, readoutSpeedList);
					// Here the label is set before the hint. The other cases in this method set
					// the hint before the label.
					parameters.SetLabel(key, "Readout Speed");
					parameters.SetGuiHint(key, GuiHintType.ComboBox);
					break;

				case ReferenceImageCountParameterKey:
					CameraParameterCollection.CreateStandardParameter(parameters, key, 3);
					parameters.SetGuiHint(key, GuiHintType.TrackBar);
					// The only setting here placed in the post-processing section. Its label is
					// localized.
					parameters.SetLabelInSection(key, CameraParameterCollection.PostProcessingSectionKey(), Localizer.Instance.GetString("CameraControl_ReferenceImageCount", "Reference Image Count"));
					break;

				case ResolutionParameterKey:
					CameraItemCollection resolutionModeList = new CameraItemCollection();
					resolutionModeList.Add(new CameraItem(0, "0", "Default"));
					CameraParameterCollection.CreateStandardParameter(parameters, key, 0, resolutionModeList);
					parameters.SetGuiHint(key, GuiHintType.ComboBox);
					break;

				case RingShutterParameterKey:
					CameraItemCollection ringShutterModes = new CameraItemCollection();
					// Built with the two-argument item form, like the fan mode list.
					ringShutterModes.Add(new CameraItem(0, "Default"));
					CameraParameterCollection.CreateStandardParameter(parameters, key, 0, ringShutterModes);
					parameters.SetGuiHint(key, GuiHintType.ComboBox);
					break;

				case SensorCoolingModeParameterKey:
					CameraItemCollection sensorCoolingModes = new CameraItemCollection();
					sensorCoolingModes.Add(new CameraItem(0, "Default"));
					CameraParameterCollection.CreateStandardParameter(parameters, key, 0, sensorCoolingModes);
					parameters.SetGuiHint(key, GuiHintType.ComboBox);
					// The label is localized and grouped under the temperature section.
					parameters.SetLabelInSection(key, CameraParameterCollection.TemperatureSectionKey(), Localizer.Instance.GetString("CameraControl_SensorCooling", "Sensor Cooling"));
					break;

				case SequenceCountParameterKey:
					CameraParameterCollection.CreateStandardParameter(parameters, key, 0);
					parameters.SetGuiHint(key, GuiHintType.TrackBar);
					parameters.SetMode(key, ParameterMode.SpecialVisible);
					break;

				case SequenceProgressParameterKey:
					CameraParameterCollection.CreateStandardParameter(parameters, key, true);
					parameters.SetGuiHint(key, GuiHintType.String);
					break;

				case SequenceTriggerParameterKey:
					CameraItemCollection sequenceTriggerList = new CameraItemCollection();
					// Two items with ids 0 and 1 and matching digit strings. Start 0 selects the
					// TriggerImage item.
					sequenceTriggerList.Add(new CameraItem(0, "0", "TriggerImage"));
					sequenceTriggerList.Add(new CameraItem(1, "1", "TriggerOnce"));
					CameraParameterCollection.CreateStandardParameter(parameters, key, 0, sequenceTriggerList);
					parameters.SetGuiHint(key, GuiHintType.String);
					// Hidden with mode SpecialHidden even though it has a list, and shown through
					// the String hint rather than ComboBox.
					parameters.SetMode(key, ParameterMode.SpecialHidden);
					break;

				case ShadingReferenceParameterKey:
					CameraParameterCollection.CreateStandardParameter(parameters, key, false);
					parameters.SetGuiHint(key, GuiHintType.CheckBox);
					break;

				case ShadingReferenceIdParameterKey:
					CameraParameterCollection.CreateStandardParameter(parameters, key, string.Empty);
					// An empty text start, hidden with mode SpecialHidden and given no hint.
					parameters.SetMode(key, ParameterMode.SpecialHidden);
					break;

				case ShadingStrengthParameterKey:
					// From 0.1 to 2.0 in steps of 0.01 gives 190 steps. The start 1.0 lies 90
					// steps above the low end.
					CameraParameterCollection.CreateStandardParameter(parameters, key, 1.0, 0.1, 2.0, 0.01);
					parameters.SetGuiHint(key, GuiHintType.TrackBar);
					parameters.SetMode(key, ParameterMode.SpecialVisible);
					break;

				case ShadingUseBiasParameterKey:
					// Starts true and is shown as a visible check box.
					CameraParameterCollection.CreateStandardParameter(parameters, key, true);
					parameters.SetGuiHint(key, GuiHintType.CheckBox);
					parameters.SetMode(key, ParameterMode.SpecialVisible);
					break;

				case SharpnessParameterKey:
					CameraParameterCollection.CreateStandardParameter(parameters, key, 1.0, 0.0, 10.0, 0.01);
					parameters.SetGuiHint(key, GuiHintType.TrackBar);
					break;

				case ShutterCloseDelayParameterKey:
					// From 0 to 100 in whole steps gives 101 values, starting at 0. The open delay
					// below uses the same range and section.
					CameraParameterCollection.CreateStandardParameter(parameters, key, 0.0, 0.0, 100.0, 1.0);
					parameters.SetGuiHint(key, GuiHintType.TrackBar);
					parameters.SetLabelInSection(key, CameraParameterCollection.AcquireSectionKey(), "Shutter Close Delay");
					parameters.SetMode(key, ParameterMode.SpecialVisible);
					break;

				case ShutterModeParameterKey:
					CameraItemCollection shutterModeList = new CameraItemCollection();
					shutterModeList.Add(new CameraItem(0, "0", "Default"));
					CameraParameterCollection.CreateStandardParameter(parameters, key, 0, shutterModeList);
					parameters.SetGuiHint(key, GuiHintType.ComboBox);
					parameters.SetLabelInSection(key, CameraParameterCollection.AcquireSectionKey(), "Shutter Mode");
					parameters.SetMode(key, ParameterMode.SpecialVisible);
					break;

				case ShutterOpenDelayParameterKey:
					CameraParameterCollection.CreateStandardParameter(parameters, key, 0.0, 0.0, 100.0, 1.0);
					parameters.SetGuiHint(key, GuiHintType.TrackBar);
					parameters.SetLabelInSection(key, CameraParameterCollection.AcquireSectionKey(), "Shutter Open Delay");
					parameters.SetMode(key, ParameterMode.SpecialVisible);
					break;

				case ShutterTimeParameterKey:
					CameraItemCollection shutterTimeList = new CameraItemCollection();
					// A single item with Default in both text slots.
					shutterTimeList.Add(new CameraItem(0, "Default", "Default"));
					CameraParameterCollection.CreateStandardParameter(parameters, key, 0, shutterTimeList);
					parameters.SetGuiHint(key, GuiHintType.ComboBox);
					break;

				case SnapModeParameterKey:
					CameraItemCollection snapModeList = new CameraItemCollection();
					snapModeList.Add(new CameraItem(0, "0", "Normal"));
					CameraParameterCollection.CreateStandardParameter(parameters, key, 0, snapModeList);
					parameters.SetGuiHint(key, GuiHintType.ComboBox);
					// Placed in the acquire section and made SpecialVisible, like live mode and
					// trigger mode.
					parameters.SetLabelInSection(key, CameraParameterCollection.AcquireSectionKey(), "Snap Mode");
					parameters.SetMode(key, ParameterMode.SpecialVisible);
					break;

				case SnapProcessingGraphParameterKey:
					CameraParameterCollection.CreateStandardParameter(parameters, key, string.Empty);
					parameters.SetGuiHint(key, GuiHintType.String);
					break;

				case SnapShutterParameterKey:
					CameraParameterCollection.CreateStandardParameter(parameters, key, false);
					parameters.SetGuiHint(key, GuiHintType.CheckBox);
					break;

				case TargetTemperatureParameterKey:
					// From -100 to 30 in whole steps gives 131 values. The start -20 lies 80 steps
					// above the low end.
					CameraParameterCollection.CreateStandardParameter(parameters, key, -20.0, -100.0, 30.0, 1.0);
					parameters.SetGuiHint(key, GuiHintType.TrackBar);
					parameters.SetLabelInSection(key, CameraParameterCollection.TemperatureSectionKey(), Localizer.Instance.GetString("CameraControl_TargetTemperature", "Target Temperature"));
					break;

				case TemperatureParameterKey:
					// Starts at -20, the same as the target start above. It is read-only and shown
					// with the Read hint.
					CameraParameterCollection.CreateStandardParameter(parameters, key, -20.0);
					parameters.SetReadonly(key, true);
					parameters.SetGuiHint(key, GuiHintType.Read);
					parameters.SetLabelInSection(key, CameraParameterCollection.TemperatureSectionKey(), Localizer.Instance.GetString("CameraControl_Temperature", "Current Temperature"));
					break;

				case TemperatureStateParameterKey:
					// A text start of Unknown, read-only and shown with the Read hint.
					CameraParameterCollection.CreateStandardParameter(parameters, key, "Unknown");
					parameters.SetReadonly(key, true);
					parameters.SetGuiHint(key, GuiHintType.Read);
					parameters.SetLabelInSection(key, CameraParameterCollection.TemperatureSectionKey(), Localizer.Instance.GetString("CameraControl_TargetTemperatureState", "Temperature State"));
					break;

				case TopLockEnabledParameterKey:
					// Like the black-lock pair above, the top-lock pair is a bool enable flag
					// starting false and an int value starting at 0.
					CameraParameterCollection.CreateStandardParameter(parameters, key, false);
					parameters.SetGuiHint(key, GuiHintType.CheckBox);
					break;

				case TopLockParameterKey:
					CameraParameterCollection.CreateStandardParameter(parameters, key, 0);
					parameters.SetGuiHint(key, GuiHintType.TrackBar);
					break;

				case TriggerParameterKey:
					CameraParameterCollection.CreateStandardParameter(parameters, key, false);
					parameters.SetGuiHint(key, GuiHintType.CheckBox);
					break;

				case TriggerModeParameterKey:
					CameraItemCollection triggerModeList = new CameraItemCollection();
					triggerModeList.Add(new CameraItem(0, "0", "Default"));
					CameraParameterCollection.CreateStandardParameter(parameters, key, 0, triggerModeList);
					parameters.SetGuiHint(key, GuiHintType.ComboBox);
					parameters.SetLabelInSection(key, CameraParameterCollection.AcquireSectionKey(), "Trigger Mode");
					parameters.SetMode(key, ParameterMode.SpecialVisible);
					break;

				case UnsharpMaskParameterKey:
					CameraParameterCollection.CreateStandardParameter(parameters, key, false);
					parameters.SetGuiHint(key, GuiHintType.CheckBox);
					break;

				case UnsharpMaskStateParameterKey:
					CameraParameterCollection.CreateStandardParameter(parameters, key, string.Empty);
					break;

				case VariBitsParameterKey:
					// An int start of 16, labelled in the acquire section and shown as a track bar
					// with no range passed.
					CameraParameterCollection.CreateStandardParameter(parameters, key, 16);
					parameters.SetLabelInSection(key, CameraParameterCollection.AcquireSectionKey(), "Vari Bits Value");
					parameters.SetGuiHint(key, GuiHintType.TrackBar);
					break;

				case VariBitsEnabledParameterKey:
					CameraParameterCollection.CreateStandardParameter(parameters, key, false);
					parameters.SetLabelInSection(key, CameraParameterCollection.AcquireSectionKey(), "Vari Bits Enabled");
					parameters.SetGuiHint(key, GuiHintType.CheckBox);
					break;

				case WhiteBalanceParameterKey:
					// The white balance default is turned into text through ToString, so the
					// string overload stores it. Code reading this setting gets text back, not the
					// values object.
					CameraParameterCollection.CreateStandardParameter(parameters, key, CameraWhiteBalanceValues.Default().ToString());
					parameters.SetGuiHint(key, GuiHintType.WhiteBalance);
					break;
					
				case WhiteBalanceOffsetParameterKey:
					// From -2 to 2 in steps of 0.1 gives 40 steps. The start 0.0 is the midpoint.
					CameraParameterCollection.CreateStandardParameter(parameters, key, 0.0, -2.0, 2.0, 0.1);
					parameters.SetGuiHint(key, GuiHintType.TrackBar);
					break;

				case WhiteBalanceMeasurementPointParameterKey:
					// A WPF Point at (0, 0) with no hint, mode or label.
					CameraParameterCollection.CreateStandardParameter(parameters, key, new Point(0.0, 0.0));
					break;

				case WhiteBalancePresetsParameterKey:
					CameraItemCollection whiteBalanceModeList = new CameraItemCollection();
					// A single item with Default in both text slots, and start 0.
					whiteBalanceModeList.Add(new CameraItem(0, "Default", "Default"));
					CameraParameterCollection.CreateStandardParameter(parameters, key, 0, whiteBalanceModeList);
					parameters.SetGuiHint(key, GuiHintType.ComboBox);
					break;

				default:
					// Any key without a case becomes a string setting with an empty start and no
					// hint. An unknown or misspelled key therefore still creates an entry and
					// raises no error.
					CameraParameterCollection.CreateStandardParameter(parameters, key, string.Empty);
					break;
			}
		}

		#endregion methods
	}
}
