/*
 * Lists FeatureSubsetDocument files kept in the Measure Features Subset folder. It creates empty
 * documents and limits both loading and saving to the .czmss extension.
 */
using Zenlelio.Micro.Document;

namespace Zenlelio.Micro.Analyzing
{
	public class FeatureSubsetDocumentCollection : DocumentCollection<FeatureSubsetDocument>
	{
		public static readonly string SubFolder = "Measure Features Subset";

		public FeatureSubsetDocumentCollection() : base("FeatureSubsetDocument", SubFolder) { }

		protected override FeatureSubsetDocument CreateNewItemCore()
		{
			return new FeatureSubsetDocument();
		}

		protected override string[] GetLoadFileExtensionsCore()
		{
			return new string[] { FeatureSubsetDocument.Extension };
		}

		protected override string[] GetSaveFileExtensionsCore()
		{
			return new string[] { FeatureSubsetDocument.Extension };
		}
	}
}
