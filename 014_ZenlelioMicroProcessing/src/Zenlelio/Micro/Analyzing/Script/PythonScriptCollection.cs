/*
 * Makes PythonScript the document type of a collection, creating empty scripts on demand and
 * limiting both loading and saving to the .py extension.
 */
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Data;

namespace Zenlelio.Micro.Analyzing.Script
{
	/// <summary>
	/// Zenlelio IronPython Script コレクション
	/// </summary>
	public class PythonScriptCollection : DocumentCollection<PythonScript>
	{
		public PythonScriptCollection()
			: base("PythonScript", "PythonScript")
		{
		}

		#region DocumentCollection<PythonScript> メンバ

		protected override PythonScript CreateNewItemCore()
		{
			return new PythonScript();
		}

		protected override string[] GetLoadFileExtensionsCore()
		{
			// Each call builds a new one-element array.
			return new string[]
			{
				PythonScript.Extension,
			};
		}

		protected override string[] GetSaveFileExtensionsCore()
		{
			return new string[]
			{
				PythonScript.Extension,
			};
		}

		#endregion
	}
}
