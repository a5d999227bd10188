/*
 * Saves an ImageDocument to FileName in the ZVI format through ZviImageCodec, and keeps the
 * destination folder and file prefix for such exports, with XML persistence. Do checks CanExport
 * first. It returns without saving or reporting anything when the document is missing or when the
 * codec rejects the zvi extension for it.
 */
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.Codecs;

namespace Zenlelio.Micro.Processing
{
	internal class ZviExporter
	{
		public string FileName { get; set; }

		public ImageDocument ImageDocument { get; set; }

		public void Do()
		{
			// CanExport attaches its own codec, so a second one is created below for the actual
			// save.
			if (CanExport() == false)
			{
				return;
			}

			ZviImageCodec codec = new ZviImageCodec();
			codec.AttachTo(ImageDocument);

			ImageSavingOptions options = new ImageSavingOptions();
			options.FileExtension = "zvi";

			codec.Save(FileName, options);
		}

		public bool CanExport()
		{
			if (ImageDocument == null)
			{
				return false;
			}

			ZviImageCodec codec = new ZviImageCodec();
			codec.AttachTo(ImageDocument);

			if (codec.VerifySaveExtension(ImageDocument, "zvi"))
			{
				return true;
			}

			return false;
		}
	}

	public class ZviExportSettings : IXPersistable, System.ICloneable
	{
		private static class IXPersistableNames
		{
			public const string DestinationFolder = "DestFolder";
			public const string Prefix = "Prefix";
		}

		private string destinationFolder;

		private string prefix;

		public ZviExportSettings()
		{
			SetDefault();
		}

		public ZviExportSettings(ZviExportSettings other)
		{
			DeepCopyFrom(other);
		}

		public string Prefix
		{
			get
			{
				return prefix;
			}
			set
			{
				prefix = value;
			}
		}

		public string DestinationFolder
		{
			get
			{
				return destinationFolder;
			}
			set
			{
				destinationFolder = value;
			}
		}

		public void SetDefault()
		{
			prefix = string.Empty;
			// The defaults are an empty prefix and the documents folder as resolved by
			// ApplicationEnvironment.
			destinationFolder = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.UserDocuments);
		}


		#region ICloneable Members

		public object Clone()
		{
			return CloneCore();
		}

		/// <summary>
		/// Used by the copy constructor, which does not call SetDefault, so both fields come only
		/// from other.
		/// </summary>
		public void DeepCopyFrom(ZviExportSettings other)
		{
			this.prefix = other.prefix;
			this.destinationFolder = other.destinationFolder != null ? (string)other.destinationFolder.Clone() : null;
		}

		protected object CloneCore()
		{
			return new ZviExportSettings(this);
		}

		#endregion ICloneable Members


		#region IXPersistable Members

		/// <summary>
		/// Missing elements keep the current values, which after construction are the defaults from
		/// SetDefault.
		/// </summary>
		public void LoadFromXml(IXStorage st)
		{
			DestinationFolder = st.GetElementValue(IXPersistableNames.DestinationFolder, DestinationFolder);
			Prefix = st.GetElementValue(IXPersistableNames.Prefix, Prefix);
		}

		public void SaveToXml(IXStorage st)
		{
			st.AddElementValue(IXPersistableNames.DestinationFolder, DestinationFolder);
			st.AddElementValue(IXPersistableNames.Prefix, Prefix);
		}

		#endregion
	}
}
