/*
 * Holds the export options that every exporter shares, and moves them between instances and XML
 * storage. The default constructor applies defaults through SetDefaultCore, and the copy
 * constructor copies through DeepCopyFrom instead. Clone leaves making the copy to the derived
 * class's CloneCore. LoadFromXmlCore and SaveToXmlCore read and write one element per setting, and
 * derived classes extend them by overriding and calling the base version first. The
 * BaseSettingsLoadFromXml and BaseSettingsSaveToXml pair handle exactly the same elements without
 * virtual dispatch, so a derived class can process only the base part.
 */
using System;
using System.Windows;
using System.Runtime.Serialization;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing
{
	/// <summary>
	/// Base Class for Export Settings
	/// </summary>
	public abstract class ExportBaseSettings : System.ICloneable
	{
		#region IXPersistableNames
		/// <summary>
		/// XML element names for IXPersistable methods of this class.
		/// </summary>
		private static class IXPersistableNames
		{
			/// <summary>
			/// These strings are the element names in saved XML, so renaming one means older saved
			/// settings no longer supply that value on load.
			/// </summary>
			public const string DestinationFolder			 = "DestFolder";
			public const string SubSetSelectionMode			 = "SubsetSelectionMode";
			public const string SubSetString				 = "SubSetString";
			public const string MultichannelMode			 = "MultichannelMode";
			public const string ProcessingModeFlags			 = "ProcessingModeFlags";
			public const string MultichannelChannelSelectionMode = "MCSelectionMode";
			public const string UseChannelNames				 = "UseChannelNames";
		}
		#endregion

		#region fields
		private string destinationFolder;
		private SubSetSelectionMode subSetSelection;
		private string subsetString;
		private MultichannelMode multiChannelMode;
		private ProcessingModeFlags processingMode;
        private MultichannelChannelSelectionMode multichChannelSelectionMode;
		/// <summary>
		/// Neither the XML methods nor SetDefaultCore touch this flag, so it lives only in memory
		/// and starts as false.
		/// </summary>
		private bool tryToOverwrite;
		#endregion

		#region abstract methods
		/// <summary>
		/// Each concrete settings class creates its own copy here; Clone only forwards to this
		/// method, so the copy's runtime type is decided by the derived class.
		/// </summary>
		protected abstract object CloneCore();
		#endregion

		#region constructor
		/// <summary>
		/// SetDefaultCore is non-virtual, so this always runs the base version even when a derived
		/// constructor later applies its own defaults.
		/// </summary>
		protected ExportBaseSettings()
		{
			SetDefaultCore();
		}
		/// <summary>
		/// Defaults are not applied first, as DeepCopyFrom assigns every field.
		/// </summary>
		protected ExportBaseSettings(ExportBaseSettings other)
		{
			DeepCopyFrom(other);
        }
        #endregion

        #region properties
        [DataMember]
        public string DestinationFolder
        { get { return destinationFolder; } set { destinationFolder = value; } }

        [DataMember]
        public SubSetSelectionMode SubSetSelection
        { get { return subSetSelection; } set { subSetSelection = value; } }

        [DataMember]
        public MultichannelChannelSelectionMode MCChannelSelectionMode
		{ get { return multichChannelSelectionMode; } set { multichChannelSelectionMode = value; } }

		[DataMember]
        public string SubsetString
        { get { return subsetString; } set { subsetString = value; } }

        [DataMember]
        public MultichannelMode MultiChannelMode
        { get { return multiChannelMode; } set { multiChannelMode = value; } }

		[DataMember]
		public ProcessingModeFlags ProcessingMode
		{ get { return processingMode; } set { processingMode = value; } }

		/// <summary>
		/// This property has no DataMember attribute, unlike its neighbours, but it is still
		/// written to and read from XML by the IXPersistable methods.
		/// </summary>
		public bool UseChannelNames { get; set; }

		[DataMember]
		public bool TryToOverwrite
		{ get { return tryToOverwrite; } set { tryToOverwrite = value; } }
		#endregion

		#region methods
		/// <summary>
		/// Accepts any derived instance but copies only fields declared here; a null other throws
		/// NullReferenceException on the first field access.
		/// </summary>
		public void DeepCopyFrom( ExportBaseSettings other )
		{
			// logically we can't copy settings from the derived class to a base class instance... but ok, apparently we must.
			destinationFolder		= other.destinationFolder != null ? (string)other.destinationFolder.Clone() : null;
			subSetSelection			= other.subSetSelection;
			subsetString			= other.subsetString;
            multichChannelSelectionMode = other.multichChannelSelectionMode;
            multiChannelMode		= other.multiChannelMode;
			processingMode			= other.processingMode;
			UseChannelNames			= other.UseChannelNames;
			tryToOverwrite			= other.tryToOverwrite;
		}
		#endregion

		#region ICloneable
		public object Clone()
		{
			return CloneCore();
        }
        #endregion

        #region IXPersistable
		/// <summary>
		/// Derived classes override this so that SetDefault resets their own fields as well as
		/// these.
		/// </summary>
		public virtual void SetDefault()
		{
			SetDefaultCore();
		}
		/// <summary>
		/// Default output is the whole subset (empty subset string), a channel composite over all
		/// channels, rendered with display settings and burned-in annotations.
		/// </summary>
		protected void SetDefaultCore()
		{
            destinationFolder = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.CommonExportedImagesFolder);
			subSetSelection	= SubSetSelectionMode.All;
			subsetString	= string.Empty;
            multiChannelMode = MultichannelMode.ChannelComposite;
            processingMode = ProcessingModeFlags.WithDisplaySettings | ProcessingModeFlags.BurnInAnnotations;
            multichChannelSelectionMode = MultichannelChannelSelectionMode.AllChannels;
        }

		/// <summary>
		/// Enum-valued elements are read through GetConvertedElementValue because SaveToXmlCore
		/// stores them as invariant strings rather than as typed values.
		/// </summary>
		protected virtual void LoadFromXmlCore(IXStorage st)
		{
			DestinationFolder = st.GetElementValue( IXPersistableNames.DestinationFolder, DestinationFolder );
			SubSetSelection		= st.GetConvertedElementValue( IXPersistableNames.SubSetSelectionMode, SubSetSelection );
			SubsetString		= st.GetElementValue( IXPersistableNames.SubSetString, SubsetString );
            MultiChannelMode    = st.GetConvertedElementValue(IXPersistableNames.MultichannelMode, MultiChannelMode);
            ProcessingMode      = st.GetConvertedElementValue( IXPersistableNames.ProcessingModeFlags, ProcessingMode );
            MCChannelSelectionMode = st.GetConvertedElementValue(IXPersistableNames.MultichannelChannelSelectionMode, MCChannelSelectionMode);
            UseChannelNames     = st.GetElementValue( IXPersistableNames.UseChannelNames, UseChannelNames );
        }
		
		/// <summary>
		/// Enums and the boolean are written through the invariant-string helpers, so
		/// LoadFromXmlCore can convert them back by element name.
		/// </summary>
		protected virtual void SaveToXmlCore(IXStorage st)
		{
			st.AddElementValue( IXPersistableNames.DestinationFolder, DestinationFolder );
            st.AddElementValue( IXPersistableNames.SubSetSelectionMode, SubSetSelection.GetInvariantStringFromEnum() );
			st.AddElementValue( IXPersistableNames.SubSetString, SubsetString );
            st.AddElementValue( IXPersistableNames.MultichannelMode, MultiChannelMode.GetInvariantStringFromEnum());
			st.AddElementValue( IXPersistableNames.ProcessingModeFlags, ProcessingMode.GetInvariantStringFromEnum() );
            st.AddElementValue( IXPersistableNames.MultichannelChannelSelectionMode, MCChannelSelectionMode.GetInvariantStringFromEnum() );
            st.AddElementValue( IXPersistableNames.UseChannelNames, UseChannelNames.GetInvariantStringFromBoolean() );
        }
		#endregion

		#region backward compatibility
		/// <summary>
		/// Handles the same elements as LoadFromXmlCore but cannot be overridden, so a caller that
		/// needs only the base part never reaches a derived override.
		/// </summary>
		protected void BaseSettingsLoadFromXml(IXStorage st)
		{
			DestinationFolder = st.GetElementValue( IXPersistableNames.DestinationFolder, DestinationFolder );
			SubSetSelection = st.GetConvertedElementValue( IXPersistableNames.SubSetSelectionMode, SubSetSelection );
			SubsetString = st.GetElementValue( IXPersistableNames.SubSetString, SubsetString );
			MultiChannelMode = st.GetConvertedElementValue( IXPersistableNames.MultichannelMode, MultiChannelMode );
			ProcessingMode = st.GetConvertedElementValue( IXPersistableNames.ProcessingModeFlags, ProcessingMode );
			MCChannelSelectionMode = st.GetConvertedElementValue( IXPersistableNames.MultichannelChannelSelectionMode, MCChannelSelectionMode );
			UseChannelNames = st.GetElementValue( IXPersistableNames.UseChannelNames, UseChannelNames );
		}

		/// <summary>
		/// Mirror of SaveToXmlCore without virtual dispatch; keep both in step when a base setting
		/// is added, or the two paths write different XML.
		/// </summary>
		protected void BaseSettingsSaveToXml(IXStorage st)
		{
			st.AddElementValue( IXPersistableNames.DestinationFolder, DestinationFolder );
			st.AddElementValue( IXPersistableNames.SubSetSelectionMode, SubSetSelection.GetInvariantStringFromEnum() );
			st.AddElementValue( IXPersistableNames.SubSetString, SubsetString );
			st.AddElementValue( IXPersistableNames.MultichannelMode, MultiChannelMode.GetInvariantStringFromEnum() );
			st.AddElementValue( IXPersistableNames.ProcessingModeFlags, ProcessingMode.GetInvariantStringFromEnum() );
			st.AddElementValue( IXPersistableNames.MultichannelChannelSelectionMode, MCChannelSelectionMode.GetInvariantStringFromEnum() );
			st.AddElementValue( IXPersistableNames.UseChannelNames, UseChannelNames.GetInvariantStringFromBoolean() );
		}
		#endregion
	}
}
