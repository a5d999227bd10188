/*
 * Base view model for a function property bound to a document, paired with its
 * DocumentDependencyContainer. The document lives in the inherited Value, and users set it by
 * selection or by drag and drop. Drops are gated by CanDrop on IsUserSettable and the container's
 * accepted document types, and a successful drop also derives a short display name from the file
 * name. Turning IsUserSettable off clears the document and the name, and Update drops a disposed
 * document before the base update runs.
 */
using Zenlelio.Micro.Document;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using Zenlelio.Micro.Application;
using DocumentContainer = Zenlelio.Micro.Application.DocumentContainer;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing.ViewModels
{
    public abstract class DocumentPropertyViewModelBase : FunctionPropertyViewModel
    {
        /// <summary>
        /// Strips a leading "Input" or "Output" together with any following digits and spaces. For
        /// example, "Input2 Image" becomes "Image", and "Output" alone becomes empty.
        /// </summary>
        private static readonly Regex propNameRe = new Regex(@"^(?:Out|In)put\d* *");
        private readonly DocumentDependencyContainer documentDependencyContainer;
        private bool isUserSettable;
        /// <summary>
        /// The untruncated name last passed to SetShortName, kept so that repeating the same name
        /// is skipped.
        /// </summary>
        private string lastName;
        private string shortName;
        private string localizedName;

        protected DocumentPropertyViewModelBase(
            [NotNull] Reflection.IFunctionProperty functionProperty,
            [NotNull] DocumentDependencyContainer documentDependencyContainer)
            : base(functionProperty)
        {
            if (documentDependencyContainer == null)
            {
                throw new ArgumentNullException("documentDependencyContainer");
            }

            this.documentDependencyContainer = documentDependencyContainer;
        }

        public abstract bool IsPrimary { get; }

        public abstract string UidPrefix { get; }

        public virtual IEnumerable<string> AcceptedDocTypeFilter
        {
            get { return this.DocumentDependencyContainer.GetAcceptedDocTypeFilter(); }
        }

        public Zenlelio.Micro.Document.DocumentBase Document
        {
            get { return this.Value as Zenlelio.Micro.Document.DocumentBase; }
            set { this.Value = value; }
        }

        [NotNull]
        public DocumentDependencyContainer DocumentDependencyContainer
        {
            get { return this.documentDependencyContainer; }
        }

        public bool IsUserSettable
        {
            get { return this.isUserSettable; }
            set
            {
                if (this.isUserSettable != value)
                {
                    this.isUserSettable = value;
                    // When the property stops being settable, the name and the document are
                    // cleared before Update and OnIsUserSettableChanged run.
                    if (!value)
                    {
                        this.ShortName = string.Empty;
                        this.lastName = null;
                        this.Document = null;
                    }

                    this.Update();
                    this.OnIsUserSettableChanged();
                }
            }
        }

        [NotNull]
        public string ShortName
        {
            // Never null for bindings; an unset name reads as empty.
            get { return this.shortName ?? string.Empty; }
            set
            {
                if (value != this.shortName)
                {
                    this.shortName = value;
                    this.OnPropertyChanged("ShortName");
                }
            }
        }

        public virtual string FileName
        {
            get 
            { 
                if (this.Document != null)
                {
                    return this.Document.FileName;
                }
                
                return string.Empty;
            }
        }

        public string LocalizedName
        {
            get
            {
                if (this.localizedName == null)
                {
                    // Computed from the base name on first read and then cached, so later changes
                    // to the base name are not picked up.
                    string name = base.LocalizedName;
                    this.localizedName = propNameRe.Replace(name, string.Empty);
                }

                return this.localizedName;
            }
        }

        public virtual object Thumbnail
        {
            get
            {
                if (this.Document != null)
                {
                    return this.Document.Thumbnail;
                }

                return null;
            }
        }

        public bool CanDrop(DocumentContainer documentContainer)
        {
            return documentContainer != null
                && this.IsUserSettable
                && this.AcceptedDocTypeFilter.Contains(documentContainer.Document.DocumentType);
        }

        public virtual void SetUserSelectedDocument(Document.DocumentBase value)
        {
            this.Document = value;
            // Reads Document back, which yields null when the stored Value is not a DocumentBase,
            // and no name is set in that case. The name drops folder and extension, so
            // "sample.tif" becomes "sample".
            Document.DocumentBase doc = this.Document;

            if (doc != null)
            {
                this.SetShortName(Path.GetFileNameWithoutExtension(doc.Name ?? string.Empty));
            }
        }

        public bool TryDrop(DocumentContainer documentContainer)
        {
            if (this.CanDrop(documentContainer))
            {
                this.SetUserSelectedDocument(documentContainer.Document);
                return true;
            }

            return false;
        }
        public override void Update()
        {
            Document.DocumentBase doc = this.Document;

            // A disposed document is cleared before base.Update, so nothing downstream reads it.
            if (doc != null && doc.IsDisposed)
            {
                this.Document = null;
            }

            base.Update();
        }

        protected virtual void OnIsUserSettableChanged()
        {
        }

        private void SetShortName(string value)
        {
            if (value != this.lastName)
            {
                // The display name is passed through LimitLength(210), while lastName keeps the
                // full value.
                string truncated = value.LimitLength(210);
                this.ShortName = truncated;
                this.lastName = value;
            }
        }
    }
}
