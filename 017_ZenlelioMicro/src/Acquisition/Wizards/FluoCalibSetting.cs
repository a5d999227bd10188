/*
 * Models one candidate fluorescence setting (lamp plus filters at wheel or reflector positions)
 * for a calibration slide, along with a sortable list of such settings and the calibration slides
 * themselves. A setting is built up by AddSlide, AddLed or AddOtherLamp, and one AddFilterElement
 * call per changer element. CalcSettingScore then multiplies the lamp, filter and beam splitter
 * spectra with each dye spectrum of the slide to produce a score. The static comparisons order
 * settings so that RemoveNotUniqueByScore can keep the first of each run of equal ones.
 * RealizeSetting drives the hardware into a chosen setting, and the IXPersistable members write
 * slides and settings to XML and read them back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.LM;


namespace Zenlelio.Micro.Acquisition.Wizards
{
	public partial class FluoCalibSetting : IComparable<FluoCalibSetting>, IXPersistable
	{
		/// <summary>
		/// Shared counter across all instances, so every new setting, clones included, gets the
		/// next number starting at 1; that number identifies settings in ToString, XML and remove
		/// reasons.
		/// </summary>
		static internal int instanceCount = 0;

		public FluoCalibSetting()
		{
			InstanceNr = ++instanceCount;
		}

		/// <summary>
		/// Copies the optical configuration, score and removal state, but the copy gets a fresh
		/// InstanceNr and leaves Intensity, Exposure and Spectrum unset. Slide and the spectra are
		/// assigned by reference, so the copy shares them with the source.
		/// </summary>
		public FluoCalibSetting Clone()
		{
			FluoCalibSetting result = new FluoCalibSetting();
			result.Slide = Slide;
			result.IsCombinedReflector = IsCombinedReflector;
			result.ExcitationWheelPos = ExcitationWheelPos;
			result.BeamsplitterWheelPos = BeamsplitterWheelPos;
			result.EmissionWheelPos = EmissionWheelPos;
			result.FilterWheelPos = FilterWheelPos;
			result.ReflectorChangerPos = ReflectorChangerPos;

			result.ExcitationFilter = ExcitationFilter;
			result.BeamsplitterEmission = BeamsplitterEmission;
			result.BeamsplitterExcitation = BeamsplitterExcitation;
			result.EmissionFilter = EmissionFilter;
			result.LampEmission = LampEmission;
			result.Lamp = Lamp;
			result.Score = Score;
			result.IsRemoved = IsRemoved;
			result.RemoveReason = RemoveReason;

			return result;
		}


		/// <summary>
		/// Null means the score has not been computed for the current slide and filters; AddSlide
		/// and AddFilterElement reset it, and SaveToXml recomputes it on demand.
		/// </summary>
		internal double? Score { get; private set; }
		internal int InstanceNr { get; private set; }

		internal double? Intensity { get; set; }
		internal double? Exposure { get; set; }
		internal BandSpectrum Spectrum { get; set; }
		internal FluoCalibSlide Slide { get; private set; }

		internal bool IsRemoved { get; set; }
		internal string RemoveReason { get; set; }


		/// <summary>
		/// True when a single reflector cube provides excitation, emission and splitting
		/// (ReflectorChangerPos applies); false when three separate wheels are used.
		/// </summary>
		internal bool IsCombinedReflector { get; set; }
		internal int ExcitationWheelPos { get; private set; }
		internal int BeamsplitterWheelPos { get; private set; }
		internal int EmissionWheelPos { get; private set; }
		internal int FilterWheelPos { get; private set; }
		internal int ReflectorChangerPos { get; private set; }

		internal BandSpectrum ExcitationFilter { get; private set; }
		internal BandSpectrum BeamsplitterExcitation { get; private set; }
		internal BandSpectrum BeamsplitterEmission { get; private set; }
		internal BandSpectrum EmissionFilter { get; private set; }
		internal BandSpectrum LampEmission { get; private set; }
		internal LightPathDevice Lamp { get; private set; }


		/// <summary>
		/// Recomputes the score on every call, so the slide, lamp, lamp emission and excitation
		/// filter must already be set. Settings on separate wheels are valid only when all three
		/// wheels sit at the same position; for example excitation 2, splitter 2, emission 3
		/// returns false. That early return leaves the computed score in place.
		/// </summary>
		public bool IsValidConfiguration()
		{
			CalcSettingScore();
			// A multi-band excitation filter paired with a lamp whose name contains HXP is
			// rejected, and its score is forced to zero so it sorts last by score.
			if (ExcitationFilter.Bands.Length > 1 && Lamp.Name.Contains("HXP"))
			{
				Score = 0;
				return false;
			}

			if (!IsCombinedReflector)
			{
				if (BeamsplitterWheelPos != EmissionWheelPos || BeamsplitterWheelPos != ExcitationWheelPos)
				{
					return false;
				}
			}
			return Score >= 1;
		}


		/// <summary>
		/// Excitation light reaching the sample is the lamp emission multiplied by the excitation
		/// filter and, on wheel setups, by the beam splitter's reflected band. A combined reflector
		/// nulls the beam splitter fields, so only lamp and filter count.
		/// </summary>
		private BandSpectrum CalcExciatation()
		{
			BandSpectrum exciatation = LampEmission * ExcitationFilter;
			if (BeamsplitterExcitation != null)
			{
				exciatation *= BeamsplitterExcitation;
			}
			return exciatation;
		}

		/// <summary>
		/// Detected light is the emission filter, multiplied by the beam splitter transmission when
		/// one is set.
		/// </summary>
		private BandSpectrum CalcEmission()
		{
			BandSpectrum emission = EmissionFilter;
			if (BeamsplitterEmission != null)
			{
				emission *= BeamsplitterEmission;
			}
			return emission;
		}

		/// <summary>
		/// Dye n contributes its excitation spectrum (Item1) and emission spectrum (Item2). Both
		/// overlap integrals must reach 10 for the dye to count; for example exInt 40 and emInt 25
		/// give 65, while exInt 8 gives 0 whatever emInt is.
		/// </summary>
		private Tuple<BandSpectrum, double> CalcDyeScore(int n, BandSpectrum exciatation, BandSpectrum emission)
		{
			BandSpectrum dyeEx = exciatation * Slide.DyeSpectren[n].Item1;
			BandSpectrum dyeEm = emission * Slide.DyeSpectren[n].Item2;

			double exInt = dyeEx.Integrate();
			double emInt = dyeEm.Integrate();
			double peakSize = 0;
			if (exInt < 10 || emInt < 10)
			{
				peakSize = 0;
			}
			else
			{
				peakSize = (exInt + emInt);
			}
			return new Tuple<BandSpectrum, double>((dyeEx + dyeEm), peakSize);
		}

		/// <summary>
		/// Keeps the dye with the largest peak size; ties keep the earlier dye because the test is
		/// strictly greater. With a best of 65, a non-bleaching slide makes 325, and an HXP lamp
		/// name then makes 1625.
		/// </summary>
		private void CalcSettingScore()
		{
			Score = 0;
			BandSpectrum exciatation = CalcExciatation();
			BandSpectrum emission = CalcEmission();

			List<Tuple<BandSpectrum, double>> result = new List<Tuple<BandSpectrum, double>>();

			for (int i = 0; i < Slide.DyeSpectren.Count; i++)
			{
				Tuple<BandSpectrum, double> item = CalcDyeScore(i, exciatation, emission);
				if (item.Item2 > 0)
				{
					result.Add(item);
				}
			}
			// No dye passed both thresholds, so the setting scores 0 and gets an empty spectrum,
			// which later fails IsValidConfiguration.
			if (result.Count == 0)
			{
				Score = 0;
				Spectrum = BandSpectrum.Zero;
			}
			else
			{
				Tuple<BandSpectrum, double> best = result[0];
				for (int i = 1; i < result.Count; i++)
				{
					if (result[i].Item2 > best.Item2)
					{
						best = result[i];
					}
				}
				Spectrum = best.Item1;
				Score = best.Item2;

				if (!Slide.IsBleaching)
				{
					Score *= 5;
				}

				if (Lamp.Name.Contains("HXP"))
				{
					Score *= 5;
				}
			}
		}

		/// <summary>
		/// Steps run in order: load the slide, settle the HXP lamp, the TL lamp and the LEDs, set
		/// the changers, then route the light path to the chosen lamp. Finally, on request, the
		/// stage moves to the slide's shading position.
		/// </summary>
		internal void RealizeSetting(SlideScannerWizardDevices devices, bool moveToCenter = false)
		{
			if (Slide != null && Slide.LoaderPosition != null)
			{
				devices.MoveToScanPosition(Slide.LoaderPosition, false, false);
			}
			// The lamps this setting does not use are given the shutter and intensity values
			// below, so only the chosen source stays in its working state.
			if (Lamp != devices.HxpLamp)
			{
				devices.SetShutter(devices.HxpShutter, true);
				devices.SetLampIntensity(devices.HxpLamp, 1, false);
			}

			if (Lamp != devices.TlLamp)
			{
				devices.SetLampIntensity(devices.TlLamp, 0, false);
				devices.SetShutter(devices.TLShutter, true);
			}
			else
			{
				devices.SetShutter(devices.TLShutter, false);
			}
			if (!(Lamp is FluorescenceLED))
			{
				devices.SetSingleLed(null, 0, false);
			}

			// Only the changers that belong to the active mode are moved; the other mode's
			// positions are left as they are.
			if (IsCombinedReflector)
			{
				devices.SetChanger("reflector", devices.Reflector, ReflectorChangerPos, false);
			}
			else
			{
				devices.SetChanger("emission wheel", devices.EmissionWheel, EmissionWheelPos, false);
				devices.SetChanger("beam splitter wheel", devices.BeamsplitterWheel, BeamsplitterWheelPos, false);
				devices.SetChanger("excitation wheel", devices.ExcitationWheel, ExcitationWheelPos, false);
			}
			if (Lamp != null)
			{
				devices.SetLightPathToDevice(Lamp, false);
			}
			// Slide must be non-null when moveToCenter is true, because ShadingPos is read without
			// a null check.
			if (moveToCenter && Slide.ShadingPos != null)
			{
				devices.MoveAbs(Slide.ShadingPos.Value, false);
			}
		}

		/// <summary>
		/// LEDs and Mtb lamps are driven through different device calls; any other lamp type
		/// ignores the intensity.
		/// </summary>
		internal void SetLamp(SlideScannerWizardDevices devices, double intensity)
		{
			if (Lamp is FluorescenceLED)
			{
				devices.SetSingleLed(Lamp as FluorescenceLED, intensity, false);
			}
			else if (Lamp is Micro.Devices.Mtb.Lamp)
			{
				devices.SetLampIntensity(Lamp as Zenlelio.Micro.Devices.Mtb.Lamp, intensity, false);
			}
		}


		/// <summary>
		/// Transmitted-light setting with every changer at position 1 and no slide or spectra, so
		/// it cannot be scored.
		/// </summary>
		internal static FluoCalibSetting CreateBrightfiledSetting(SlideScannerWizardDevices devices)
		{
			return new FluoCalibSetting()
			{
				Lamp = devices.TlLamp,
				ReflectorChangerPos = 1,
				EmissionWheelPos = 1,
				ExcitationWheelPos = 1,
				BeamsplitterWheelPos = 1
			};
		}

		internal void AddLed(FluorescenceLED led)
		{
			LampEmission = led.Configuration.BandSpectrum;
			Lamp = led;
		}

		internal void AddOtherLamp(LightPathDevice otherLamp)
		{
			LampEmission = otherLamp.GetBandSpectrum();
			Lamp = otherLamp;
		}

		public void AddSlide(FluoCalibSlide slide)
		{
			Slide = slide;
			Score = null;
		}

		/// <summary>
		/// Applies one changer element to the matching fields and returns false for unsupported
		/// types without changing anything. Any accepted element clears Score because the spectra
		/// changed.
		/// </summary>
		public bool AddFilterElement(Zenlelio.Micro.Devices.Mtb.ChangerElementConfiguration elem)
		{
			switch (elem.Type)
			{
				case ChangerElementType.FluoReflector:
					{
						var zh = elem as Zenlelio.Micro.Devices.Mtb.ReflectorConfiguration;
						IsCombinedReflector = true;
						ExcitationFilter = zh.ExcitationBandSpectrum;
						EmissionFilter = zh.EmissionBandSpectrum;
						BeamsplitterEmission = null;
						BeamsplitterExcitation = null;
						ReflectorChangerPos = zh.Position;
					}
					break;
				// This splitter type passes all excitation light (BandSpectrum.One) and uses its
				// successor transmittance for emission.
				case ChangerElementType.PmDsc:
					var zhPMDSC = elem as Zenlelio.Micro.Devices.Mtb.BeamSplitterConfiguration;
					BeamsplitterExcitation = BandSpectrum.One;
					BeamsplitterEmission = zhPMDSC.TransmittanceBandSpectrumSuccessor1;
					BeamsplitterWheelPos = zhPMDSC.Position;
					break;

				case ChangerElementType.ExSeg:
				case ChangerElementType.ExSegS:
				case ChangerElementType.EmSegS:
				case ChangerElementType.EmSeg:
				case ChangerElementType.ApoTome:
				case ChangerElementType.Reserved1:
				case ChangerElementType.Reserved2:
				case ChangerElementType.Tl:
				case ChangerElementType.Empty:
				default:
					return false;

				case ChangerElementType.EmissionFilter:
					Zenlelio.Micro.Devices.Mtb.EmissionFilterConfiguration zhGruen = elem as Zenlelio.Micro.Devices.Mtb.EmissionFilterConfiguration;
					EmissionFilter = zhGruen.EmissionBandSpectrum;
					EmissionWheelPos = zhGruen.Position;
					break;
				case ChangerElementType.ExcitationFilter:
					Zenlelio.Micro.Devices.Mtb.ExcitationFilterConfiguration zhBlau = elem as Zenlelio.Micro.Devices.Mtb.ExcitationFilterConfiguration;
					ExcitationFilter = zhBlau.ExcitationBandSpectrum;
					ExcitationWheelPos = zhBlau.Position;
					break;
				// Sets IsCombinedReflector to false. The feature flags are tested in order
				// (emission filter, then excitation filter, then beam splitter), so an element
				// with several flags fills only the first matching role.
				case ChangerElementType.SpectralInfluencer:
					var zh3 = elem as Zenlelio.Micro.Devices.Mtb.SpectralInfluencerConfiguration;
					IsCombinedReflector = false;
					if ((zh3.Features & Zenlelio.Micro.Devices.Mtb.SpectralInfluencerFeatures.EmissionFilter) != 0)
					{
						EmissionFilter = zh3.TransmissionBandSpectrum;
						EmissionWheelPos = zh3.Position;
					}
					else if ((zh3.Features & Zenlelio.Micro.Devices.Mtb.SpectralInfluencerFeatures.ExcitationFilter) != 0)
					{
						ExcitationFilter = zh3.TransmissionBandSpectrum;
						ExcitationWheelPos = zh3.Position;
					}
					else if ((zh3.Features & (Zenlelio.Micro.Devices.Mtb.SpectralInfluencerFeatures.BeamSplitterEm | Zenlelio.Micro.Devices.Mtb.SpectralInfluencerFeatures.BeamSplitterEx)) != 0)
					{
						BeamsplitterEmission = zh3.TransmissionBandSpectrum;
						BeamsplitterExcitation = zh3.ReflectionBandSpectrum;
						BeamsplitterWheelPos = zh3.Position;
					}
					break;
			}
			Score = null;
			return true;
		}

		#region Comparision
		/// <summary>
		/// Groups settings by optical path, then orders each group by descending score.
		/// </summary>
		public static int CompareByReflectorThenScore(FluoCalibSetting left, FluoCalibSetting right)
		{
			int res = CompareByReflector(left, right);
			if (res != 0)
			{
				return res;
			}

			res = CompareByScore(left, right);
			if (res != 0)
			{
				return res;
			}
			return 0;
		}

		/// <summary>
		/// Separate-wheel settings come before combined-reflector ones. Within a mode the raw
		/// position differences decide, so emission 3 versus 1 returns 2 and the left setting sorts
		/// later; the wheels are tested in the order emission, excitation, splitter.
		/// </summary>
		public static int CompareByReflector(FluoCalibSetting left, FluoCalibSetting right)
		{
			if (left.IsCombinedReflector != right.IsCombinedReflector)
			{
				if (!left.IsCombinedReflector)
				{
					return -1;
				}
				else
				{
					return 1;
				}
			}

			if (left.IsCombinedReflector)
			{
				int c = left.ReflectorChangerPos - right.ReflectorChangerPos;
				if (c != 0)
				{
					return c;
				}
			}
			else
			{
				int d = left.EmissionWheelPos - right.EmissionWheelPos;
				if (d != 0)
				{
					return d;
				}

				d = left.ExcitationWheelPos - right.ExcitationWheelPos;
				if (d != 0)
				{
					return d;
				}

				d = left.BeamsplitterWheelPos - right.BeamsplitterWheelPos;
				if (d != 0)
				{
					return d;
				}
			}

			return 0;
		}

		/// <summary>
		/// Orders by loader tray, then by position within the tray; both settings need a slide with
		/// a LoaderPosition.
		/// </summary>
		public static int CompareBySlide(FluoCalibSetting left, FluoCalibSetting right)
		{
			int c = left.Slide.LoaderPosition.Item1 - right.Slide.LoaderPosition.Item1;
			if (c != 0)
			{
				return c;
			}
			c = left.Slide.LoaderPosition.Item2 - right.Slide.LoaderPosition.Item2;
			if (c != 0)
			{
				return c;
			}
			return 0;
		}

		public static int CompareBySlideThenReflector(FluoCalibSetting left, FluoCalibSetting right)
		{
			int res = CompareBySlide(left, right);
			if (res != 0)
			{
				return res;
			}

			res = CompareIgnoreSlide(left, right);
			if (res != 0)
			{
				return res;
			}
			return 0;
		}

		/// <summary>
		/// Orders higher scores first. If either score is null, both lifted comparisons are false
		/// and the result is 0.
		/// </summary>
		public static int CompareByScore(FluoCalibSetting left, FluoCalibSetting right)
		{
			if (left.Score > right.Score)
			{
				return -1;
			}

			if (left.Score < right.Score)
			{
				return 1;
			}
			return 0;
		}

		/// <summary>
		/// Settings with zero score, no spectrum or a removed flag are pushed toward the end; the
		/// rest are compared by the lower edge of their first spectral band.
		/// </summary>
		public static int CompareBySpectrum(FluoCalibSetting left, FluoCalibSetting right)
		{
			bool leftInvalid = left.Score == 0 || left.Spectrum == null || left.IsRemoved;
			bool rightInvalid = right.Score == 0 || right.Spectrum == null || right.IsRemoved;
			if (leftInvalid && rightInvalid)
			{
				return 0;
			}
			if (leftInvalid)
			{
				return 1;
			}
			if (rightInvalid)
			{
				return -1;
			}
			var leftLower = left.Spectrum.Bands[0].Lower;
			var rightLower = right.Spectrum.Bands[0].Lower;
			if (leftLower < rightLower)
			{
				return -1;
			}
			if (leftLower > rightLower)
			{
				return 1;
			}
			return 0;
		}

		/// <summary>
		/// Equality here means the same optical path, the same lamp component ID, the same filter
		/// wheel and the same score.
		/// </summary>
		public static int CompareIgnoreSlide(FluoCalibSetting left, FluoCalibSetting right)
		{
			int res = CompareByReflector(left, right);
			if (res != 0)
			{
				return res;
			}
			res = left.Lamp.ComponentId.Id.CompareTo(right.Lamp.ComponentId.Id);
			if (res != 0)
			{
				return res;
			}

			res = left.FilterWheelPos - right.FilterWheelPos;
			if (res != 0)
			{
				return res;
			}

			res = CompareByScore(left, right);
			if (res != 0)
			{
				return res;
			}
			return 0;
		}

		/// <summary>
		/// Ignores lamp and score, so settings that differ only in light source compare as equal;
		/// CompareWithScoreIgnoreLamp then breaks the tie by descending score.
		/// </summary>
		public static int CompareIgnoreLamp(FluoCalibSetting left, FluoCalibSetting right)
		{
			int res = CompareByReflector(left, right);
			if (res != 0)
			{
				return res;
			}
			res = CompareBySlide(left, right);
			if (res != 0)
			{
				return res;
			}

			res = left.FilterWheelPos - right.FilterWheelPos;
			if (res != 0)
			{
				return res;
			}

			return 0;
		}

		public static int CompareWithScoreIgnoreLamp(FluoCalibSetting left, FluoCalibSetting right)
		{
			int res = CompareIgnoreLamp(left, right);
			if (res != 0)
			{
				return res;
			}

			res = CompareByScore(left, right);
			if (res != 0)
			{
				return res;
			}
			return 0;
		}

		/// <summary>
		/// Default sort order: by slide, then by CompareIgnoreSlide.
		/// </summary>
		public int CompareTo(FluoCalibSetting other)
		{
			int res = CompareBySlide(this, other);
			if (res != 0)
			{
				return res;
			}

			res = CompareIgnoreSlide(this, other);
			if (res != 0)
			{
				return res;
			}
			return 0;
		}

		#endregion 

		#region IXPersistable Members

		/// <summary>
		/// Computing a missing score here needs the slide and the spectra to be set, otherwise the
		/// call fails. Only the positions of the active mode are written, and IsBleaching only when
		/// true.
		/// </summary>
		public void SaveToXml(IXStorage st)
		{
			st.SetAttributeValue("InstanceNr", InstanceNr);
			if (Score == null)
			{
				CalcSettingScore();
			}
			if (Score != null)
			{
				st.SetAttributeValue("Score", Score.Value);
			}
			st.SetAttributeValue("IsRemoved", IsRemoved);
			if (!String.IsNullOrWhiteSpace(RemoveReason))
			{
				st.SetAttributeValue("RemoveReason", RemoveReason);
			}

			st.SetAttributeValue("IsCombinedReflector", IsCombinedReflector);
			if (Slide != null)
			{
				st.SetAttributeValue("SlideName", Slide.Name);
				st.SetAttributeValue("SlideDye", Slide.Dye);
				if (Slide.IsBleaching)
				{
					st.SetAttributeValue("IsBleaching", Slide.IsBleaching);
				}
			}
			if (IsCombinedReflector)
			{
				st.SetAttributeValue("ReflectorChangerPos", ReflectorChangerPos);
			}
			else
			{
				st.SetAttributeValue("ExcitationWheelPos", ExcitationWheelPos);
				st.SetAttributeValue("BeamsplitterWheelPos", BeamsplitterWheelPos);
				st.SetAttributeValue("EmissionWheelPos", EmissionWheelPos);
			}
			if (ExcitationFilter != null)
			{
				IXStorage exFName = st.AddElement("ExcitationFilter");
				ExcitationFilter.SaveToXml(exFName);
			}
			if (EmissionFilter != null)
			{
				IXStorage emFName = st.AddElement("EmissionFilter");
				EmissionFilter.SaveToXml(emFName);
			}
			if (BeamsplitterExcitation != null)
			{
				IXStorage bsExFName = st.AddElement("BeamsplitterExcitation");
				BeamsplitterExcitation.SaveToXml(bsExFName);
			}
			if (BeamsplitterEmission != null)
			{
				IXStorage bsEmFName = st.AddElement("BeamsplitterEmission");
				BeamsplitterEmission.SaveToXml(bsEmFName);
			}
			if (Lamp != null)
			{
				st.SetAttributeValue("Lamp", Lamp.Name);
			}
			if (LampEmission != null)
			{
				IXStorage emFName = st.AddElement("LampEmission");
				LampEmission.SaveToXml(emFName);
			}
		}

		#endregion

		/// <summary>
		/// Produces text such as "12 Lamp= X Reflector= 3" or, for wheels, "12 Lamp= X Excitation=
		/// 2 Splitter= 2 Emission= 2"; Lamp must be set.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendFormat("{0}", InstanceNr);
			if (Slide != null)
			{
				sb.Append(" Slide= ");
				sb.Append(Slide.Dye);
			}

			sb.Append(" Lamp= ");
			sb.Append(Lamp.Name.Trim());

			if (IsCombinedReflector)
			{
				sb.Append(" Reflector= ");
				sb.Append(ReflectorChangerPos);
			}
			else
			{
				sb.Append(" Excitation= ");
				sb.Append(ExcitationWheelPos);
				sb.Append(" Splitter= ");
				sb.Append(BeamsplitterWheelPos);
				sb.Append(" Emission= ");
				sb.Append(EmissionWheelPos);
			}
			return sb.ToString();
		}
	}

	public class FluoCalibSettingList : List<FluoCalibSetting>, IXPersistable
	{
		public FluoCalibSettingList()
			: base()
		{
		}


		public FluoCalibSettingList(int capacity)
						: base(capacity)
		{

		}

		public FluoCalibSettingList(IEnumerable<FluoCalibSetting> collection)
			: base(collection)
		{

		}

		/// <summary>
		/// Expects the list to be sorted with the same comparison, so equal settings sit next to
		/// each other. The first setting of a run is kept in the returned list; later equal ones
		/// stay in this list but are flagged as removed, with the reason formatted using the kept
		/// setting's InstanceNr as {0}.
		/// </summary>
		public FluoCalibSettingList RemoveNotUniqueByScore(Comparison<FluoCalibSetting> comparison, string reason)
		{
			FluoCalibSettingList settingList = new FluoCalibSettingList(Count);
			for (int i = 0; i < Count; i++)
			{
				FluoCalibSetting setting1 = this[i];
				for (int j = i + 1; j < Count; j++)
				{
					if (comparison(setting1, this[j]) == 0)
					{
						this[j].IsRemoved = true;
						this[j].RemoveReason = String.Format(reason, setting1.InstanceNr);
						i = j;
					}
					else
					{
						// Setting i to j-1 lets the outer increment resume at j, the first setting
						// that differs, so each run is scanned once.
						i = j - 1;
						break;
					}
				}
				settingList.Add(setting1);
			}
			return settingList;
		}

		#region IXPersistable Members

		/// <summary>
		/// Appends to the existing items without clearing them first.
		/// </summary>
		public void LoadFromXml(IXStorage st)
		{
			IXStorage[] settings = st.GetElements("FluoCalibSetting");
			for (int i = 0; i < settings.Length; i++)
			{
				FluoCalibSetting setting = new FluoCalibSetting();
				setting.LoadFromXml(settings[i]);
				Add(setting);
			}
		}

		public void SaveToXml(IXStorage st)
		{
			foreach (FluoCalibSetting setting in this)
			{
				IXStorage setting_st = st.AddElement("FluoCalibSetting");
				setting.SaveToXml(setting_st);
			}
		}

		#endregion
	}

	public class FluoCalibSlide : IXPersistable
	{
		public double ZPositionOnMarker { get; set; }

		public FluoCalibSlide()
		{
		}

		public FluoCalibSlide(string name)
		{
			Name = name;
		}

		#region IXPersistable Members

		/// <summary>
		/// Missing attributes fall back to defaults; a missing Tray or Position becomes -1, which
		/// makes IsPresent false.
		/// </summary>
		public void LoadFromXml(IXStorage st)
		{
			Name = st.GetAttributeValue("Name", "Unknown");
			Barcode = st.GetAttributeValue("Barcode", "no Barcode");
			IsBleaching = st.GetAttributeValue("Bleaching", false);
			Dye = st.GetAttributeValue("Dye", "unknown");
			Producer = st.GetAttributeValue("Producer", "unknown");
			Fluorescence = st.GetAttributeValue("Fluorescence", 1000.0);

			int x = st.GetAttributeValue("Tray", -1);
			int y = st.GetAttributeValue("Position", -1);

			LoaderPosition = new Tuple<int, int>(x, y);
			var cx = st.GetAttributeValue("CenterX", Double.NaN);
			var cy = st.GetAttributeValue("CenterY", Double.NaN);

			// CenterPos is set only when both coordinates are present, otherwise it keeps the
			// default Vector.
			if (!Double.IsNaN(cx) && !Double.IsNaN(cy))
			{
				CenterPos = new Vector(cx, cy);
			}
			// Dye pairs are read both from the slide element itself and from each Dye child, so
			// either layout loads.
			DyeSpectren = new List<Tuple<BandSpectrum, BandSpectrum>>();

			LoadDye(st);
			IXStorage[] DyeSpectras = st.GetElements("Dye");
			for (int i = 0; i < DyeSpectras.Length; i++)
			{
				LoadDye(DyeSpectras[i]);
			}
		}

		/// <summary>
		/// Adds a pair only when both Excitation and Emission are present; a dye with just one of
		/// them is skipped.
		/// </summary>
		internal void LoadDye(IXStorage stDye)
		{
			BandSpectrum ex = null;
			BandSpectrum em = null;

			IXStorage bs = stDye.GetElement("Excitation");
			if (bs != null)
			{
				ex = new BandSpectrum(new BandSpectrum.Band[0]);
				ex.LoadFromXml(bs);
			}

			bs = stDye.GetElement("Emission");
			if (bs != null)
			{
				em = new BandSpectrum(new BandSpectrum.Band[0]);
				em.LoadFromXml(bs);
			}
			if (ex != null && em != null)
			{
				DyeSpectren.Add(new Tuple<BandSpectrum, BandSpectrum>(ex, em));
			}

		}

		/// <summary>
		/// Always writes dye pairs as Dye children, which LoadFromXml reads back through its child
		/// loop. LoaderPosition and DyeSpectren must be non-null.
		/// </summary>
		public void SaveToXml(IXStorage st)
		{
			st.SetAttributeValue("Name", Name);
			st.SetAttributeValue("Barcode", Barcode);
			st.SetAttributeValue("Dye", Dye);
			st.SetAttributeValue("Bleaching", IsBleaching);
			st.SetAttributeValue("Producer", Producer);
			st.SetAttributeValue("Fluorescence", Fluorescence);

			st.SetAttributeValue("Tray", LoaderPosition.Item1);
			st.SetAttributeValue("Position", LoaderPosition.Item2);
			st.SetAttributeValue("CenterX", CenterPos.X);
			st.SetAttributeValue("CenterY", CenterPos.Y);
			if (DyeSpectren.Count > 0)
			{
				for (int i = 0; i < DyeSpectren.Count; i++)
				{
					IXStorage dye_st = st.AddElement("Dye");

					IXStorage ex_st = dye_st.AddElement("Excitation");
					DyeSpectren[i].Item1.SaveToXml(ex_st);

					IXStorage em_st = dye_st.AddElement("Emission");
					DyeSpectren[i].Item2.SaveToXml(em_st);
				}
			}
		}

		#endregion

		public class CalibSlideList : List<FluoCalibSlide>, IXPersistable
		{
			internal double ShadingStrength { get; private set; }

			#region IXPersistable Members

			public void LoadFromXml(IXStorage st)
			{
				// ShadingStrength is stored as an element value rather than an attribute, and
				// defaults to 1.0.
				ShadingStrength = st.GetElementValue("ShadingStrength", 1.0);
				IXStorage[] slideStorages = st.GetElements("CalibrationSlide");
				for (int i = 0; i < slideStorages.Length; i++)
				{
					FluoCalibSlide slide = new FluoCalibSlide();
					slide.LoadFromXml(slideStorages[i]);
					Add(slide);
				}
			}

			public void SaveToXml(IXStorage st)
			{
				st.AddElementValue("ShadingStrength", ShadingStrength);
				for (int i = 0; i < Count; i++)
				{
					IXStorage elem = st.AddElement("CalibrationSlide");
					this[i].SaveToXml(elem);
				}
			}

			/// <summary>
			/// Counts slides whose tray and position are both positive, as IsPresent does, but
			/// without its null check on LoaderPosition.
			/// </summary>
			public int CountPresent()
			{
				int result = 0;
				foreach (FluoCalibSlide slide in this)
				{
					if (slide.LoaderPosition.Item1 > 0 && slide.LoaderPosition.Item2 > 0)
					{
						result++;
					}
				}
				return result;
			}


			#endregion
		}

		#region More Setup
		public bool IsPresent
		{
			get
			{
				return LoaderPosition != null && LoaderPosition.Item1 > 0 && LoaderPosition.Item2 > 0;
			}
		}
		/// <summary>
		/// True once at least one complete excitation/emission pair has been loaded.
		/// </summary>
		public bool IsFLuoSlide
		{
			get
			{
				return DyeSpectren.Count > 0;
			}
		}

		public string Name { get; set; }
		public string Dye { get; set; }
		public string Barcode { get; set; }
		public string Producer { get; set; }
		public double Fluorescence { get; set; }
		public Vector CenterPos { get; set; }
		public Vector? ShadingPos { get; set; }
		public bool IsBleaching { get; set; }
		public Tuple<int, int> LoaderPosition { get; set; }
		public List<Tuple<BandSpectrum, BandSpectrum>> DyeSpectren { get; set; }

		#endregion
	}
}
