/*
 * Holds a Python script document whose text is split by a fixed marker line into a hidden part and
 * a public part. It plugs into the document framework so .py files can be opened and saved. Text
 * joins the two parts when read and splits them when written, so opening and saving both go
 * through the same marker.
 */
using System;
using System.Linq;

using Zenlelio.Micro.Document;
using System.IO;

namespace Zenlelio.Micro.Analyzing.Script
{
	/// <summary>
	/// Zenlelio Python Script
	/// </summary>
	public class PythonScript : DocumentBase
	{
		internal const string Extension = ".py";

		private string text;

		public PythonScript()
			: base("PythonScript")
		{
		}
		public string TextPublic
		{
			get;
			set;
		}
		public string TextHidden
		{
			get;
			set;
		}

		public string SelectedText
		{
			get;
			set;
		}
		/// <summary>
		/// スクリプト全体を参照・設定する
		/// </summary>
		public string Text
		{
			get
			{
				// With an empty hidden part and a public part of "x=1", this gives CRLF, the
				// marker, CRLF, then "x=1". Reading that back splits into "" and "x=1".
				text = TextHidden + "\r\n## public section\r\n" + TextPublic;
				return text;
			}
			set
			{
				text = value;
				string[] separetor = { "\r\n## public section\r\n" };
				// The marker only matches with CRLF breaks, so a file without it, or with LF only,
				// becomes entirely public. Only the first marker splits; any later marker stays
				// in the public part.
				string[] textSplit = text.Split(separetor,2,StringSplitOptions.None);
				switch (textSplit.Length)
				{
					case 0:
						TextHidden=string.Empty;
						TextPublic = value;
						break;
					case 1:
						TextHidden=string.Empty;
						TextPublic = textSplit[0];
						break;
					case 2:
						TextHidden=textSplit[0];
						TextPublic = textSplit[1];
						break;
				}
			}

		}

		public string GetDisplayName()
		{
			return Path.GetFileNameWithoutExtension(Name);
		}
		public string GetDirectoryName()
		{
			return Path.GetDirectoryName(Name);
		}
		#region IDocument メンバ

		protected override bool CanOpenCore(string fileName)
		{
			// The extension is lower-cased first, so "Script.PY" is accepted too.
			string ext = Path.GetExtension(fileName).ToLower();
			switch(ext){
				case PythonScript.Extension:
					return true;
			}
			return false;
		}

		protected override bool CanSaveAsCore(string fileName)
		{
			string ext = Path.GetExtension(fileName).ToLower();
			switch(ext){
				case PythonScript.Extension:
					return true;
			}
			return false;
		}

		protected override void OpenCore(string fileName, bool readOnly, bool loadOnDemand)
		{
			if (!File.Exists(fileName))
				throw new FileNotFoundException(fileName);

			DocumentOpenEventArgs args = new DocumentOpenEventArgs(fileName, readOnly);
			OnOpening(args);

			// use .Net Framework API from this line to enable long file name access.
			using (TextReader reader = File.OpenText(fileName))
			{
				Text = reader.ReadToEnd();
			}
			SetFileInfo(new FileInfo(fileName));
		}

		protected override void SaveCore(string fileName, bool saveCopy)
		{
			string previousFileName = (this.FileInfo != null) ?
				this.FileInfo.FullName : null;
			DocumentSaveEventArgs args = new DocumentSaveEventArgs(
				previousFileName, fileName);
			OnSaving(args);

			// If a Saving handler cancels, nothing is written and OnSaved is not raised. Otherwise
			// OnSaved runs even when the write throws.
			if (args.Cancel)
				return;

			// use .Net Framework API from this line to enable long file name access.
			try
			{
				File.WriteAllText(fileName, Text);
			}
			finally
			{
				OnSaved(args);
			}
		}

		#endregion
	}
}
