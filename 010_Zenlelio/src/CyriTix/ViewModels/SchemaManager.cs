/*
 * The shared set of XML schemas that XmlSerializableDocument validates its files against. The schemas
 * are the .xsd files of the Schemas folder beside the program, loaded once on first use; without such a
 * folder the set stays empty and documents are read without schema checks.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;

namespace CyriTix.ViewModels
{
    public sealed class SchemaManager
    {
        private static readonly SchemaManager instance = new SchemaManager();

        private readonly XmlSchemaSet schemaSet = new XmlSchemaSet();

        private readonly object syncRoot = new object();

        private bool loaded;

        private SchemaManager()
        {
        }

        public static SchemaManager Instance
        {
            get { return instance; }
        }

        public XmlSchemaSet SchemaSet
        {
            get { return this.schemaSet; }
        }

        /// <summary>
        /// Loads and compiles the schema files the first time; later calls do nothing. A schema that
        /// can't be read throws (the caller then reads without validation).
        /// </summary>
        public void EnsureSchemasLoaded()
        {
            lock (this.syncRoot)
            {
                if (this.loaded)
                {
                    return;
                }

                this.loaded = true;
                string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schemas");
                if (Directory.Exists(folder))
                {
                    foreach (string file in Directory.GetFiles(folder, "*.xsd"))
                    {
                        using (XmlReader reader = XmlReader.Create(file))
                        {
                            this.schemaSet.Add(null, reader);
                        }
                    }
                }

                this.schemaSet.Compile();
            }
        }
    }
}
