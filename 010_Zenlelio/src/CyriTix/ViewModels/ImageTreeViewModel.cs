/*
 * Shows a document's data sources as a tree built from the current image accessor. When the
 * licensor enables development internals, it also shows the metadata as an XML element. Mass data
 * changes and document data changes rebuild the tree from scratch. Channel or accessor bounds
 * changes are merged into a shallow clone of the existing tree while the view is active; while
 * inactive they only set a flag, which OnActivated applies once. Each rebuild or merge assigns a
 * new root object, so every change notification refers to a different instance.
 */
using System.ComponentModel;
using Options = Zenlelio.Micro.Options;
using System.Windows;
using System.Xml.Linq;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Reflection;

namespace CyriTix.ViewModels
{
    using XStorage = Zenlelio.Micro.XStorage;
    using ZENLicensor = Zenlelio.Micro.ZENLicensor;
    [DataContextEntry("ImageTreeViewModel")]
    public class ImageTreeViewModel : ImageViewModel
    {
        #region Private Fields

        private XElement metadataElement;
        private DataSourceTreeViewNode dataSourceRoot;
        private bool isMetadataTree;
        /// <summary>
        /// Changes seen while inactive accumulate here as flags, which UpdateInvalidatedProperties
        /// processes and clears on activation.
        /// </summary>
        private InvalidatedProperties invalidatedProperties;

        #endregion

        #region Constructors

        public ImageTreeViewModel() : base(true)
        {
            // We don't need any display/graphics options for this vm
            this.OptionsVisibilities.RegisterDataContext("Display", Visibility.Collapsed);
            this.OptionsVisibilities.RegisterDataContext("Graphics", Visibility.Collapsed);
            this.OptionsVisibilities.RegisterDataContext("Player", Visibility.Collapsed);

            // Zoom and tools are switched off alongside the hidden option panels.
            this.IsZoomEnabled = false;
            this.AreToolsEnabled = false;
        }

        #endregion
        
        #region Public Properties

        /// <summary>
        /// Set only by Update; it keeps its last value when the metadata tree is unavailable or
        /// Data is not an ImageDocument.
        /// </summary>
        public XElement MetadataElement
        {
            get { return this.metadataElement; }
            private set
            {
                this.metadataElement = value;
                this.OnPropertyChanged("MetadataElement");
            }
        }

        public DataSourceTreeViewNode DataSourceRoot
        {
            get { return this.dataSourceRoot; }
            set
            {
                this.dataSourceRoot = value;
                this.OnPropertyChanged("DataSourceRoot");
            }
        }

        /// <summary>
        /// Plain flag with notification; nothing in this class reads it when deciding what to
        /// build.
        /// </summary>
        public bool IsMetadataTree
        {
            get { return this.isMetadataTree; }
            set
            {
                this.isMetadataTree = value;
                this.OnPropertyChanged("IsMetadataTree");
            }
        }

        /// <summary>
        /// Read from the licensor on every get and never notified, so a licensing change shows only
        /// when bindings read it again.
        /// </summary>
        public bool IsMetadataTreeAvailable
        {
            get { return ZENLicensor.Instance.IsEnabledDevelopmentInternals; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Query if 'document' really supports this view model.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <returns></returns>
        public new static bool SupportsDocument(DocumentBase document)
        {
            // Ignores the document: every document qualifies when the IsTreeViewEnabled option is
            // true, and none does when it is unset, since the default is false.
            return Options.Instance.GetValue("IsTreeViewEnabled", false);
        }

        #endregion

        #region Protected Methods

        protected override void OnDocumentDataChanged(SubsetBounds bounds, DataChangeHints hints)
        {
            base.OnDocumentDataChanged(bounds, hints);

            // Prevent any mass-changed event handlers from running if we're shutting down.
            if (this.IsDisposed)
                return;

            // Only mass changes trigger a rebuild here; other hints are left to the base handling.
            if (hints.HasFlag(DataChangeHints.MassChanged))
                this.Update();
        }

        protected override void OnDocDataChanged()
        {
            // Rebuilds unconditionally, with no disposal or activity check.
            this.Update();
        }

        protected override void OnObservedObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnObservedObjectPropertyChanged(sender, e);

            // A channel switch reuses the ImageAccessorBounds flag, so it is handled exactly like
            // a bounds change.
            if (sender == this.DisplaySetting && e.PropertyName == "SelectedChannel")
            {
                if (this.IsActive)
                    this.UpdateMerge();
                else
                    this.invalidatedProperties |= InvalidatedProperties.ImageAccessorBounds;
            }
        }

        protected override void OnImageAccessorBoundsChanged()
        {
            base.OnImageAccessorBoundsChanged();

            if (IsActive)
                UpdateMerge();
            else
                this.invalidatedProperties |= InvalidatedProperties.ImageAccessorBounds;
        }

        protected override void OnActivated()
        {
            base.OnActivated();

            // Base activation runs first, then any changes recorded while inactive are applied.
            this.UpdateInvalidatedProperties();
        }

        /// <summary>
        /// Recalculate the underlying visual.
        /// NOTE: Do not try/catch here.
        /// </summary>
        protected override void RecalcVisualCore()
        {
        }
        #endregion

        #region Private Methods

        private void Update()
        {
            // A fresh root is built each time, so old nodes are dropped rather than updated.
            var root = new DataSourceTreeViewNode("Root", "Root");
            root.Parse(this.CurrentImageAccessor);
            this.DataSourceRoot = root;

            if (this.IsMetadataTreeAvailable)
            {
                var imageDocument = Data as ImageDocument;
                if (imageDocument != null)
                {
                    // Serializes the metadata into a new XStorage named Metadata and exposes its
                    // element; if StorageElement is not an XElement, MetadataElement becomes null.
                    var storage = new XStorage("Metadata");
                    imageDocument.Metadata.SaveToXml(storage);
                    this.MetadataElement = storage.StorageElement as XElement;
                }
            }
        }

        private void UpdateMerge()
        {
            if (this.DataSourceRoot != null)
            {
                // Merging into a clone rather than the live root gives bindings a new
                // DataSourceRoot instance and leaves the old tree intact until it is replaced.
                var cloned = this.DataSourceRoot.ShallowClone();
                cloned.MergeParse(this.CurrentImageAccessor);
                this.DataSourceRoot = cloned;
            }
            else
            {
                // With no tree yet there is nothing to merge into, so a full rebuild is done
                // instead.
                Update();
            }
        }

        private void UpdateInvalidatedProperties()
        {
            if (invalidatedProperties == InvalidatedProperties.None)
                return;

            if (invalidatedProperties.HasFlag(InvalidatedProperties.ImageAccessorBounds))
                UpdateMerge();

            // All flags are cleared together after processing, so a change recorded many times
            // while inactive is applied only once.
            this.invalidatedProperties = InvalidatedProperties.None;
        }
        #endregion
    }
}
