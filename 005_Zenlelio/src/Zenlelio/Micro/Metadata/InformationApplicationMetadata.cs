/*
 * Holds an application's Name and Version in the inherited value store; both read as empty strings
 * until set, and Clone copies them through AddClonedItems.
 */
using System;

namespace Zenlelio.Micro.Metadata
{
    public class InformationApplicationMetadata : MetadataStore
    {
        #region Properties

        public string Name
        {
            get { return this.GetValue<string>("Name", string.Empty); }
            set { this.SetValue("Name", value); }
        }

        public string Version
        {
            get { return this.GetValue<string>("Version", string.Empty); }
            set { this.SetValue("Version", value); }
        }

        #endregion


        public InformationApplicationMetadata Clone()
        {
            InformationApplicationMetadata imcm = new InformationApplicationMetadata();
            this.AddClonedItems(imcm);
            return imcm;
        }

        protected override string[] GetSchemaPath()
        {
            // Overrides the base schema path with the single entry "Application".
            return new string[] { "Application" };
        }

    }




}
