namespace Zenlelio.Micro.Application
{
    /// <summary>
    /// Names of the document categories in <see cref="ApplicationDocumentManager.Categories"/>:
    /// each is the document type of the collection registered for it.
    /// </summary>
    public static class DocumentCategories
    {
        public const string Experiments = "HardwareExperiment";
        public const string HardwareSettings = "HardwareSetting";
        public const string FeatureSelections = "FeatureSelectionDocument";
        public const string FeatureSubsets = "FeatureSubsetDocument";
        public const string InteractiveMeasurementSequences = "InteractiveMeasurementSequence";
        public const string ScanProfiles = "ScanProfile";
        public const string Scripts = "PythonScript";
        public const string SampleHolders = "SampleHolder";
        public const string SampleHolderTemplates = "SampleHolderTemplate";
        public const string Render3dSeries = "Render series";
        public const string Render2_5dSeries = "Render series 2_5D";
    }
}
