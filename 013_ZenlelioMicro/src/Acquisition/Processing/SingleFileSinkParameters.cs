/*
 * Holds and persists the settings for writing each image to its own file: the output folder, the
 * file format and the image dimensions that get their own subfolders. LoadFromXml and SaveToXml
 * map these to three named elements of an IXStorage. The format is stored as the enum name. The
 * dimension list is stored as one character per dimension, with the characters joined by
 * semicolons.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CyriTix;

namespace Zenlelio.Micro.Acquisition.Processing
{
	public class SingleFileSinkParameters : IXPersistable
	{
		public enum FileType
		{
			JPG = 0,
			JPGXR = 1,
			TIFF = 2,
			BMP = 3,
			PNG = 4,
		};

		private string destinationFolder;
		private List<ImageDimension> separateFolders;
		private FileType fileType;

		/// <summary>
		/// Defaults to PNG and leaves the folder list null; SaveToXml then writes an empty
		/// dimension string.
		/// </summary>
		public SingleFileSinkParameters () : this (string.Empty, FileType.PNG, null)
		{
		}

		public SingleFileSinkParameters (string destinationFolder, FileType fileType, IEnumerable<ImageDimension> seperateFolders)
		{
			this.destinationFolder = destinationFolder;
			if (seperateFolders != null) {
				// The sequence is copied to a list, so later changes to the caller's sequence do
				// not affect these settings.
				this.separateFolders = seperateFolders.ToList ();
			}
			this.fileType = fileType;
		}


		public string DestinationFolder
		{
			get
			{
				return this.destinationFolder;
			}
			private set
			{
				this.destinationFolder = value;
			}
		}

		public FileType Type
		{
			get
			{
				return this.fileType;
			}
			private set
			{
				this.fileType = value;
			}
		}

		public IEnumerable<ImageDimension> SeparateFoldersForDimensions
		{
			get { return this.separateFolders; }
			private set
			{
				this.separateFolders = value.ToList();
			}
		}

        public static FileType FileFormatFromString(string str)
        {
            FileType type;
            // The parse ignores case, so "tiff" and "TIFF" both give TIFF. Any value that does not
            // parse falls back to JPGXR, not to the constructor's PNG default.
            if(!FileType.TryParse(str, true, out type))
            {
                return FileType.JPGXR;
            }

            return type;
        }

        public static string StringFromFileFormat(FileType fileType)
        {
            return fileType.ToString();
        }

		public void LoadFromXml (IXStorage st)
		{
			string str = st.GetElementValue (XmlSerializationNames.FileType, string.Empty);
			this.Type = FileFormatFromString (str);

			str = st.GetElementValue (XmlSerializationNames.DestinationFolder, string.Empty);
			this.DestinationFolder = str;

			str = st.GetElementValue (XmlSerializationNames.SeparateFoldersForDimensions, string.Empty);
			// StringToDimensionList never returns null, so the setter's ToList call always has a
			// list to copy.
			this.SeparateFoldersForDimensions = StringToDimensionList (str);
		}

		public void SaveToXml (IXStorage st)
		{
			st.SetElementValue (XmlSerializationNames.FileType, StringFromFileFormat (this.Type));
			st.SetElementValue (XmlSerializationNames.DestinationFolder, this.DestinationFolder);
			string dimensions = DimensionListToString (this.SeparateFoldersForDimensions);
			st.SetElementValue (XmlSerializationNames.SeparateFoldersForDimensions, dimensions);
		}

		static string DimensionListToString (IEnumerable<ImageDimension> enumerable)
		{
			if (enumerable == null)
				return string.Empty;

			StringBuilder sb = new StringBuilder ();
			bool first = true;

			// The separator goes before every item except the first, so three dimensions give
			// "c1;c2;c3", where each c is that dimension's ToChar value.
			foreach (ImageDimension dim in enumerable) {
				if (first == false)
				{
					sb.Append (";");
				}
				else
				{
					first = false;
				}

				sb.Append (dim.ToChar ());
			}

			return sb.ToString ();
		}

		static List<ImageDimension> StringToDimensionList (string s)
		{
			// Blank or whitespace-only input gives an empty list rather than null.
			if (string.IsNullOrWhiteSpace (s))
			{
				return new List<ImageDimension> ();
			}

			List<ImageDimension> result = new List<ImageDimension> ();
			string[] dims = s.Split (';');

			foreach (string d in dims)
			{
				string trimmed = d.Trim ();

				// Empty pieces, such as those from ";;" or a trailing ';', are skipped. Only the
				// first character of each trimmed piece is read, so "ab" is read the same as "a".
				if (trimmed.Length >= 1)
				{
                    result.Add (ImageDimensionHelper.FromChar (trimmed [0]));
				}
			}

			return result;
		}

		static class XmlSerializationNames
		{
			public const string FileType = "FileType";
			public const string DestinationFolder = "DestinationFolder";
			public const string SeparateFoldersForDimensions = "SeparateFoldersForDimensions";
		};
	}
}
