namespace Zenlelio.Micro.Metadata
{
    using System;
    using System.ComponentModel;

    using Zenlelio.Micro.Interfaces;
    using Zenlelio.Micro.Utilities;

    /// <summary>
    /// Each property is a named element in the base storage; the getters return the given default
    /// when the element is absent.
    /// </summary>
    public class InformationDocumentMetadata : MetadataStore
    {
        /// <summary>
        /// Gets or sets the document name.
        /// </summary>
        public string Name
        {
            get { return GetValue("Name", string.Empty); }
            set { SetValue("Name", value); }
        }

        /// <summary>
        /// Gets or sets the author.
        /// </summary>
        public string Author
        {
            get { return GetValue("Author", string.Empty); }
            set { SetValue("Author", value); }
        }

        /// <summary>
        /// Gets or sets the user name.
        /// </summary>
        public string UserName
        {
            get { return GetValue("UserName", string.Empty); }
            set { SetValue("UserName", value); }
        }

        /// <summary>
        /// Gets or sets the subtype, e.g. Xml, Exe, Ez3db, Uc2gd, Lsm, Czi, Leif, etc.
        /// </summary>
        public string SubType
        {
            get { return GetValue("SubType", string.Empty); }
            set { SetValue("SubType", value); }
        }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        public string Title
        {
            get { return GetValue("Title", string.Empty); }
            set { SetValue("Title", value); }
        }

        /// <summary>
        /// Gets or sets the creation date.
        /// </summary>
        public DateTime CreationDate
        {
            // DateTime.MinValue stands for "not set"; check HasCreationDate to tell that apart
            // from a stored value.
            get { return GetValue("CreationDate", DateTime.MinValue); }
            set { SetValue("CreationDate", value); }
        }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        public string Description
        {
            get { return GetValue("Description", string.Empty); }
            set { SetValue("Description", value); }
        }

        /// <summary>
        /// Gets or sets the thumbnail.
        /// </summary>
        public string Thumbnail
        {
            get { return GetValue("Thumbnail", string.Empty); }
            set { SetValue("Thumbnail", value); }
        }

        /// <summary>
        /// Gets or sets a comment.
        /// </summary>
        public string Comment
        {
            get { return GetValue("Comment", string.Empty); }
            set { SetValue("Comment", value); }
        }

        /// <summary>
        /// Gets whether rating is defined or not.
        /// </summary>
        public bool HasRating
        {
            get { return HasValue("Rating"); }
        }

        /// <summary>
        /// Gets whether creation date is defined or not.
        /// </summary>
        public bool HasCreationDate
        {
            get { return HasValue("CreationDate"); }
        }

        /// <summary>
        /// Gets or sets the rating.
        /// </summary>
        public int Rating
        {
            get { return GetValue("Rating", 0); }
            // Clamped to 0..5 on write, e.g. 7 is stored as 5 and -2 as 0; values already in
            // loaded XML are not clamped on read.
            set { SetValue("Rating", Math.Max(0, Math.Min(value, 5))); }
        }

        /// <summary>
        /// Gets or sets the Keywords.
        /// </summary>
        public string Keywords
        {
            get { return GetValue("Keywords", string.Empty); }
            set { SetValue("Keywords", value); }
        }

        /// <summary>
        /// Clone to a new object.
        /// </summary>
        public new InformationDocumentMetadata Clone()
        {
            // Creates this concrete type directly, and 'new' hides the base Clone, so a call
            // through a MetadataStore reference goes to CloneCore instead.
            InformationDocumentMetadata retData = new InformationDocumentMetadata();
            this.AddClonedItems(retData);
            return retData;
        }

        /// <summary>
        /// Gets the schema path.
        /// </summary>
        protected override string[] GetSchemaPath()
        {
            return new string[] { "Document" };
        }
    }
}
