/*
 * Keeps the five acquisition presets both in the ordered Modes list and in one typed property
 * each, and stores them as XML in a file under the common application data folder. CreateModes
 * builds a fresh set of defaults. LoadModes empties everything and then reads the file, and
 * SaveModes writes it back. While loading, a preset is created and added to Modes only if its
 * element is present, so Modes keeps the order automatic, speed, signal, default, current but can
 * be shorter. A preset with no element reads as null.
 */
using System.Collections.Generic;
using System.IO;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.SmartSetup
{
	public class SmartSetupModes : IXPersistable
	{
		private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(Rulebook));

		public const string Extension = ".czss";
		/// <summary>
		/// Name of the root element that SaveModes passes to SaveToXmlFile.
		/// </summary>
		public const string PersistenceElement = "SmartSetupModes";

		// Diesen Dateinamen nie mehr ändern, sonst gehen gespeicherte Einstellungen verloren.
		private const string PersistenceFileName = "SmartSetupModes";

		// Don't forget to update PersistenceFileVersion, when the PersistenceFileName is modified.
		private const string PersistenceFileExtension = "xml";
		/// <summary>
		/// The version is part of the file name, so changing it points load and save at a different
		/// file, and a file written under the old value is no longer read.
		/// </summary>
		private const string PersistenceFileVersion = "1.1_SP2";

		public SmartSetupModes()
		{
			Modes = new List<SmartAcquisitionMode>();
		}

		/// <summary>
		/// Holds the same instances as the typed properties below, not copies.
		/// </summary>
		public List<SmartAcquisitionMode> Modes { get; private set; }

		public AutomaticAcquisitionMode AutomaticMode { get; private set; }

		public SpeedAcquisitionMode SpeedMode { get; private set; }

		public SignalAcquisitionMode SignalMode { get; private set; }

		public DefaultAcquisitionMode DefaultMode { get; private set; }

		public CurrentAcquisitionMode CurrentMode { get; private set; }

		/// <summary>
		/// Joins the folder with the name built from the constants, e.g.
		/// "SmartSetupModes_1.1_SP2.xml" in the common application data folder.
		/// </summary>
		public static string GetPersistenceFilePath()
		{
			var commonApplicationDataPath = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.CommonApplicationDataUser);
			var persistenceFileName = string.Format("{0}_{1}.{2}", PersistenceFileName, PersistenceFileVersion, PersistenceFileExtension);
			return Path.Combine(commonApplicationDataPath, persistenceFileName);
		}

		/// <summary>
		/// Nulls the typed properties along with the list, so none of them still points at a preset
		/// from an earlier load.
		/// </summary>
		public void Clear()
		{
			Modes.Clear();

			AutomaticMode = null;
			SpeedMode = null;
			SignalMode = null;
			DefaultMode = null;
			CurrentMode = null;
		}

		/// <summary>
		/// Adds to Modes without emptying it first, so call Clear before this when replacing an
		/// existing set, or Modes will hold both sets.
		/// </summary>
		public void CreateModes()
		{
			AutomaticMode = new AutomaticAcquisitionMode();
			SpeedMode = new SpeedAcquisitionMode();
			SignalMode = new SignalAcquisitionMode();
			DefaultMode = new DefaultAcquisitionMode();
			CurrentMode = new CurrentAcquisitionMode();

			Modes.Add(AutomaticMode);
			Modes.Add(SpeedMode);
			Modes.Add(SignalMode);
			Modes.Add(DefaultMode);
			Modes.Add(CurrentMode);
		}

		public void LoadModes()
		{
			var persistenceFilePath = GetPersistenceFilePath();
			LoadModes(persistenceFilePath);
		}

		/// <summary>
		/// Clear runs first because LoadFromXml only assigns the presets whose element it finds.
		/// Without it, a preset missing from the file would keep its previous instance while Modes
		/// no longer lists it.
		/// </summary>
		public void LoadModes(string fileName)
		{
			Clear();
			this.LoadFromXmlFile(fileName);
		}

		public void SaveModes()
		{
			var persistenceFilePath = GetPersistenceFilePath();
			SaveModes(persistenceFilePath);
		}

		public void SaveModes(string fileName)
		{
			this.SaveToXmlFile(PersistenceElement, fileName);
		}

		/// <summary>
		/// Each preset is read by its own LoadFromXml from the element of the same name that
		/// SaveToXml writes. An absent element is skipped, not treated as an error.
		/// </summary>
		public void LoadFromXml(IXStorage st)
		{
			Modes.Clear();

			var automaticModeStore = st.GetElement("AutomaticMode");
			if (automaticModeStore != null)
			{
				AutomaticMode = new AutomaticAcquisitionMode();
				AutomaticMode.LoadFromXml(automaticModeStore);
				Modes.Add(AutomaticMode);
			}

			var speedModeStore = st.GetElement("SpeedMode");
			if (speedModeStore != null)
			{
				SpeedMode = new SpeedAcquisitionMode();
				SpeedMode.LoadFromXml(speedModeStore);
				Modes.Add(SpeedMode);
			}

			var signalModeStore = st.GetElement("SignalMode");
			if (signalModeStore != null)
			{
				SignalMode = new SignalAcquisitionMode();
				SignalMode.LoadFromXml(signalModeStore);
				Modes.Add(SignalMode);
			}

			var defaultModeStore = st.GetElement("DefaultMode");
			if (defaultModeStore != null)
			{
				DefaultMode = new DefaultAcquisitionMode();
				DefaultMode.LoadFromXml(defaultModeStore);
				Modes.Add(DefaultMode);
			}

			var currentModeStore = st.GetElement("CurrentMode");
			if (currentModeStore != null)
			{
				CurrentMode = new CurrentAcquisitionMode();
				CurrentMode.LoadFromXml(currentModeStore);
				Modes.Add(CurrentMode);
			}
		}

		/// <summary>
		/// These element names must stay the same as the ones read in LoadFromXml, or saved presets
		/// are not found on the next load.
		/// </summary>
		public void SaveToXml(IXStorage st)
		{
			st.SaveAddElementData("AutomaticMode", AutomaticMode);
			st.SaveAddElementData("SpeedMode", SpeedMode);
			st.SaveAddElementData("SignalMode", SignalMode);
			st.SaveAddElementData("DefaultMode", DefaultMode);
			st.SaveAddElementData("CurrentMode", CurrentMode);
		}
	}
}
