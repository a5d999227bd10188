/*
 * Stores the last chosen input and output folders as an XML file in the user's roaming
 * application-data folder, under a fixed subfolder and then a folder named after the resource
 * assembly. Load deserializes the file into a temporary instance and copies the two paths into
 * this one. Save creates the folder if needed and writes a fresh instance that holds only those
 * two paths. Every I/O or XML error is swallowed, so a missing or unreadable file leaves both
 * paths at their empty defaults.
 */
using System;
using System.Windows;

using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace CZItoTIFFBatchConverter
{
    public class Defaults
    {
        public string DefaultInputPath { get; set; }
        public string DefaultOutputPath { get; set; }

        /// <summary>
        /// Private fields are not written by XmlSerializer, so only the two public properties
        /// appear in the XML.
        /// </summary>
        private string fName = "Defaults.xml";

        /// <summary>
        /// XmlSerializer needs this parameterless constructor, and callers test for "" to mean "no
        /// saved path". Elements missing from the XML therefore stay "".
        /// </summary>
        public Defaults()
        {
            DefaultInputPath = "";
            DefaultOutputPath = "";
        }

        public void Load()
        {
            string appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string assemblyName = Application.ResourceAssembly.GetName().Name;

            // The path takes the form <roaming AppData>\<fixed folder>\<assembly
            // name>\Defaults.xml. Save builds it the same way, so the two must stay in step.
            string appDataPath = Path.Combine(appDataFolder, "Example Optics", assemblyName, fName);

            FileInfo fin = new FileInfo(appDataPath);

            if (fin.Exists)
            {
                // file exists, read it!e

                try
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(Defaults));
                    // The reader prohibits DTDs and has no resolver, so the file cannot pull in
                    // external content.
                    using (FileStream fS = new FileStream(appDataPath, FileMode.Open, FileAccess.Read))
                    using (XmlReader reader = XmlReader.Create(fS, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                    {
                        Defaults read = (Defaults)serializer.Deserialize(reader);

                        // The deserializer returns a new object, so its values are copied into
                        // this instance, which the window keeps using.
                        DefaultInputPath = read.DefaultInputPath;
                        DefaultOutputPath = read.DefaultOutputPath;
                    }
                }
                catch
                {
                }
            }
        }


        public void Save()
        {
            string appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string assemblyName = Application.ResourceAssembly.GetName().Name;

            string appDataPath = Path.Combine(appDataFolder, "Example Optics", assemblyName, fName);

            DirectoryInfo dIN = new DirectoryInfo(Path.Combine(appDataFolder, "Example Optics", assemblyName));

            // A failed Create is ignored. The write below then fails and is swallowed as well.
            if(!dIN.Exists) {
                try
                {
                    dIN.Create();
                }
                catch 
                {
                }
            }


            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Defaults));
                // FileMode.Create replaces any earlier file, so each save rewrites the whole
                // document.
                using (FileStream fS = new FileStream(appDataPath, FileMode.Create, FileAccess.Write))
                {
                    Defaults write = new Defaults();

                    write.DefaultInputPath= this.DefaultInputPath;
                    write.DefaultOutputPath = this.DefaultOutputPath;

                    serializer.Serialize(fS, write);
                }
            }
            catch
            {

            }
        }

    }

}
