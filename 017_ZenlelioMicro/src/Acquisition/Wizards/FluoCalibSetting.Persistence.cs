// Added (absent from the first commit): the reading half of FluoCalibSetting's IXPersistable, the counterpart of its SaveToXml.
namespace Zenlelio.Micro.Acquisition.Wizards
{
	using System;
	using Zenlelio.Micro.LM;

	public partial class FluoCalibSetting
	{
		/// <summary>
		/// Reads what SaveToXml writes: number, score, removal state, slide, changer positions and spectra.
		/// Only the lamp's name is stored, so the lamp device stays unset until AddLed or AddOtherLamp.
		/// </summary>
		public void LoadFromXml(IXStorage st)
		{
			InstanceNr = st.GetAttributeValue("InstanceNr", InstanceNr);
			double score = st.GetAttributeValue("Score", Double.NaN);
			Score = Double.IsNaN(score) ? null : score;
			IsRemoved = st.GetAttributeValue("IsRemoved", false);
			RemoveReason = st.GetAttributeValue("RemoveReason", null);

			IsCombinedReflector = st.GetAttributeValue("IsCombinedReflector", false);
			string slideName = st.GetAttributeValue("SlideName", null);
			if (slideName != null)
			{
				Slide = new FluoCalibSlide(slideName)
				{
					Dye = st.GetAttributeValue("SlideDye", null),
					IsBleaching = st.GetAttributeValue("IsBleaching", false)
				};
			}

			if (IsCombinedReflector)
			{
				ReflectorChangerPos = st.GetAttributeValue("ReflectorChangerPos", 0);
			}
			else
			{
				ExcitationWheelPos = st.GetAttributeValue("ExcitationWheelPos", 0);
				BeamsplitterWheelPos = st.GetAttributeValue("BeamsplitterWheelPos", 0);
				EmissionWheelPos = st.GetAttributeValue("EmissionWheelPos", 0);
			}

			ExcitationFilter = LoadSpectrum(st, "ExcitationFilter");
			EmissionFilter = LoadSpectrum(st, "EmissionFilter");
			BeamsplitterExcitation = LoadSpectrum(st, "BeamsplitterExcitation");
			BeamsplitterEmission = LoadSpectrum(st, "BeamsplitterEmission");
			LampEmission = LoadSpectrum(st, "LampEmission");
		}

		private static BandSpectrum LoadSpectrum(IXStorage st, string name)
		{
			IXStorage element = st.GetElement(name);
			if (element == null)
			{
				return null;
			}

			var spectrum = new BandSpectrum(new BandSpectrum.Band[0]);
			spectrum.LoadFromXml(element);
			return spectrum;
		}
	}
}
