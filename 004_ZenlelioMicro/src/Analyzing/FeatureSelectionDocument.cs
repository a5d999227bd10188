/*
 * A saveable document holding its own collection of graphic measurement elements, shown grouped by
 * their LocalizedFeatureGroup property. On first access, the collection is filled with Clone
 * results of FeatureSelectionManager.Instance's elements and then kept, so later additions to the
 * manager do not appear. CurrentElement tracks selection through the WPF default view of that
 * collection. The DocumentBase overrides route saving and opening through XML files.
 */
using System;
using System.Linq;
using System.Windows.Data;

using Zenlelio.Micro.Document;
using Zenlelio.Micro.Controls;

namespace Zenlelio.Micro.Analyzing
{
    #region FeatureSelectionDocument

    public class FeatureSelectionDocument : DocumentBase, IXPersistable
    {

        public static readonly string Extension = ".czmsf";

        #region Properties

        /// <summary>
        /// Stays null until the getter first runs, or after the setter stores null. In either case,
        /// the next read rebuilds the collection from the manager.
        /// </summary>
        GraphicElementInfoCollection availableGraphicElements;
        /// <summary>
        /// Gets an observable collection of available graphic elements.
        /// </summary>
        public GraphicElementInfoCollection AvailableGraphicElements
        {
            get
            {
                if (availableGraphicElements == null)
                {
                    availableGraphicElements = new GraphicElementInfoCollection();

                    foreach (var item in FeatureSelectionManager.Instance.AvailableGraphicElements)
                    {
                        availableGraphicElements.Add(item.Clone() as GraphicElementInfo);
                    }

                    // Grouping is set on the default view, which WPF shares among all bindings to
                    // this collection instance, so the groups appear wherever it is bound. A
                    // collection assigned through the setter gets no grouping.
                    var view = CollectionViewSource.GetDefaultView(availableGraphicElements) as CollectionView;
                    if (view != null)
                    {
                        view.GroupDescriptions.Clear();
                        view.GroupDescriptions.Add(new PropertyGroupDescription("LocalizedFeatureGroup"));
                    }
                }
                return availableGraphicElements;
            }
            set
            {
                availableGraphicElements = value;
            }
        }

        /// <summary>
        /// Gets or sets the currently selected element;
        /// </summary>
        public GraphicElementInfo CurrentElement
        {
            get
            {
                // Reading can change state: when no item is current, the view moves to the first
                // item. A non-empty collection therefore never reports a null element here.
                var hierarchicalView = CollectionViewSource.GetDefaultView(AvailableGraphicElements) as CollectionView;
                if (hierarchicalView == null)
                    return null;

                if (hierarchicalView.CurrentItem == null)
                {
                    hierarchicalView.MoveCurrentToFirst();
                }
                return hierarchicalView.CurrentItem as GraphicElementInfo;
            }
            set
            {
                var current = CurrentElement;
                // Returns early, raising no notification, when both are null or when value is the
                // instance already current.
                if (current == null && value == null || current != null && object.ReferenceEquals(current, value))
                    return;

                var collectionView = CollectionViewSource.GetDefaultView(AvailableGraphicElements) as CollectionView;
                // A value not in the collection leaves the view's current item unchanged, but
                // PropertyChanged is still raised.
                if (collectionView != null && AvailableGraphicElements.Contains(value))
                {
                    collectionView.MoveCurrentTo(value);
                }
                OnPropertyChanged("CurrentElement");
            }
        }

        #endregion

        #region Methods


        public void LoadFromXml(IXStorage st)
        {
            IXStorage storage = st.GetElement("AvailableGraphicElements");
            // A missing AvailableGraphicElements element leaves the existing collection untouched
            // rather than clearing it.
            if (storage == null)
                return;

            IXStorage[] elements = storage.GetElements(null);
            if (elements != null)
            {
                // Keeps the value FreezeEvents returns and passes it back after the reload, so the
                // clear and the re-adds happen while events are frozen.
                var isFrozen = AvailableGraphicElements.FreezeEvents(true);
                AvailableGraphicElements.Clear();
                foreach (IXStorage child in elements)
                {
                    GraphicElementInfo info = new GraphicElementInfo();
                    child.LoadElementData(info);
                    AvailableGraphicElements.Add(info);
                }
                AvailableGraphicElements.FreezeEvents(isFrozen);
            }
        }

        public void SaveToXml(IXStorage st)
        {
            IXStorage storage = st.AddElement("AvailableGraphicElements");

            foreach (var info in AvailableGraphicElements)
            {
                storage.SaveAddElementData(info.Name, info);
            }
        }

        #endregion

        #region DocumentBase

        protected override void SaveCore(string fileName, bool saveCopy)
        {
            this.SaveToXmlFile("FeatureSelectionDocument", fileName);
        }

        protected override void OpenCore(string fileName, bool readOnly, bool loadOnDemand)
        {
            this.LoadFromXmlFile(fileName);
        }

        protected override bool CanSaveAsCore(string fileName)
        {
            // Only names whose extension equals .czmsf, ignoring case, may be saved. For example,
            // Sel.CZMSF passes, while Sel.xml and a name with no extension fail.
            if (string.Compare(System.IO.Path.GetExtension(fileName), Extension, StringComparison.OrdinalIgnoreCase) != 0)
                return false;

            return true;
        }

        #endregion
        #region IXPersistable

        public FeatureSelectionDocument()
            : base("FeatureSelectionDocument")
        {
 
        }

        #endregion

    }
    #endregion
}
