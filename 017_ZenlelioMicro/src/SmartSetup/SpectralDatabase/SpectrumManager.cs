/*
 * Loads and saves spectral databases. SpectralDatabase is the application's database, read on
 * first use from Resources\SpectralDatabase\SpectralDatabase.xml in the program folder (the file the
 * spectral database window saves by default); without that file it is empty.
 */
using System.IO;

namespace Zenlelio.Micro.Devices
{
    public sealed class SpectrumManager
    {
        private const string RootElementName = "SpectralDatabase";

        private static readonly SpectrumManager instance = new SpectrumManager();

        private SpectralDatabase spectralDatabase;

        private SpectrumManager()
        {
        }

        public static SpectrumManager Instance
        {
            get { return instance; }
        }

        public SpectralDatabase SpectralDatabase
        {
            get
            {
                if (spectralDatabase == null)
                {
                    string fileName = Path.Combine(
                        ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.Program),
                        @"Resources\SpectralDatabase\SpectralDatabase.xml");
                    spectralDatabase = File.Exists(fileName) ? LoadFromFile(fileName) : new SpectralDatabase();
                }

                return spectralDatabase;
            }
        }

        public SpectralDatabase LoadFromFile(string fileName)
        {
            var storage = new XStorage(RootElementName);
            storage.Load(fileName);
            var database = new SpectralDatabase();
            database.LoadFromXml(storage);
            return database;
        }

        public void SaveToFile(string fileName, SpectralDatabase database)
        {
            var storage = new XStorage(RootElementName);
            database.SaveToXml(storage);
            storage.Save(fileName);
        }
    }
}
