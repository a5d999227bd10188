/*
 * Backs a settings panel for regions of interest: it lazily builds a layered overlay whose ROI
 * layer supplies the editable region list, plus a hidden layer holding a protected crosshair. The
 * delete, cut, copy and paste methods are passed on to the overlay's command object, and they do
 * nothing until Overlay has been read once, because they test the backing field. Selection flows
 * back through the overlay's PropertyChanged event into ActiveElement. The remaining properties
 * hold limits for position, size, rotation and line width, plus option lists for line style,
 * colour, fill, colour mode and creation mode, and each setter raises change notification for
 * bindings.
 */
using System.Windows.Data;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.ViewModels;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
    /// <summary>
    /// Every setter here calls SetupViewModelBase.OnPropertyChanged, and scrolling relies on the
    /// collection view captured in the constructor.
    /// </summary>
    public class AcquisitionRoisViewModel : SetupViewModelBase
    {
        private bool areROIsShown = true;
        private bool areLabelsShown = true;

        /// <summary>
        /// Bounds offered to the editor: centres run from 0 to 10000, and widths and heights from 0
        /// to 20000. The setters store any value without checking that a minimum stays below its
        /// maximum.
        /// </summary>
        private int minCenterX;
        private int maxCenterX = 10000;
        private int minWidth;
        private int maxWidth = 20000;
        private int minCenterY;
        private int maxCenterY = 10000;
        private int minHeight;
        private int maxHeight = 20000;

        /// <summary>
        /// Rotation spans 0 to 360 and line width 0 to 10, under the same unchecked setters.
        /// </summary>
        private int minRotation;
        private int maxRotation = 360;
        private int minLineWidth;
        private int maxLineWidth = 10;
        /// <summary>
        /// Each array alternates a key string with its entry, so eight elements hold four key/entry
        /// pairs keyed 1 to 4.
        /// </summary>
        private MetadataListItemCollection lineStyles = new MetadataListItemCollection(new object[8] { "1", "solid", "2", "dotted", "3", "dashed", "4", "dot-dash" });
        /// <summary>
        /// Colour entries are #AARRGGBB strings, all with FF alpha, so they are fully opaque.
        /// </summary>
        private MetadataListItemCollection toolColors = new MetadataListItemCollection(new object[8] {"1", "#FFFFAC06", "2", "#FF30F606", "3", "#FF2750D8", "4", "#FFFF06FE" });
        private MetadataListItemCollection shapeFills = new MetadataListItemCollection(new object[8] { "1", "none", "2", "checked", "3", "???", "4", "???" });

        private bool isScanningFrameFitted = true;
        private bool isROIHidden = true;
        private bool isBleachingZoomed = true;

        /// <summary>
        /// The selected modes default to key 1, the first pair in each list: Auto assignment and
        /// Switch to selection.
        /// </summary>
        private MetadataListItemCollection colorModes = new MetadataListItemCollection(new object[6] { "1", "Auto assignment", "2", "Manual", "3", "????" });
        private string selectedColorMode = "1";
        private MetadataListItemCollection creationModes = new MetadataListItemCollection(new object[6] { "1", "Switch to selection", "2", "....", "3", "????" });
        private string selectedCreationMode = "1";

        /// <summary>
        /// Holds the last element of the overlay's selection and is kept current by
        /// Overlay_PropertyChanged.
        /// </summary>
        private GraphicElement activeElement;

        private LayersViewModel overlay;
        private GraphicElementCollection roiElements;

        /// <summary>
        /// The scroll methods use this view without a null check, so they assume the constructor
        /// obtained one.
        /// </summary>
        private CollectionView collectionView;
        public AcquisitionRoisViewModel(TransactedExperimentViewModel owner)
        {
            this.OwnerViewModel = owner;
            this.HardwareExperiment = (HardwareExperiment)TransactedExperimentViewModel.ActiveExperiment;

            // The field is passed here, not the RoiElements property, and collectionView is never
            // reassigned, so a later RoiElements assignment does not replace this view.
            this.collectionView = CollectionViewSource.GetDefaultView(this.roiElements) as CollectionView;
            // Positioning is skipped when no CollectionView is obtained.
            if (this.collectionView != null)
            {
                this.collectionView.MoveCurrentToFirst();
            }
        }

        public GraphicElementCollection RoiElements
        {
            get
            {
                // The getter never returns null: it creates an empty collection on demand, which
                // Overlay later replaces with the active layer's elements.
                if (roiElements == null) { this.roiElements = new GraphicElementCollection(); }
                return roiElements;
            }
            set
            {
                // Notifies only when the reference actually changes.
                if (roiElements != value) { this.roiElements = value; OnPropertyChanged("RoiElements"); }
            }
        }

        public LayersViewModel Overlay
        {
            get
            {
                // The overlay is built once, and later reads return the same instance, so the
                // event handler below is attached only a single time.
                if (this.overlay == null)
                {
                    overlay = new LayersViewModel();
                    if (overlay.Layers == null) { overlay.Layers = new GraphicLayerCollection(); }

                    // EnsureLayer makes sure both the ROI and HiddenROI layers exist before they
                    // are flagged and filled.
                    GraphicLayer ROI = overlay.Layers.EnsureLayer(GraphicLayerUsage.ROI);
                    GraphicLayer HiddenROI = overlay.Layers.EnsureLayer(GraphicLayerUsage.HiddenROI);

                    ROI.LayerFlags |= GraphicLayerFlags.ListEditable;

                    // InitShapeCategory reads Overlay again, but the field is already set, so that
                    // re-entry returns this instance and does not build another.
                    InitShapeCategory();
                    // The active layer is chosen by position, as the first layer in the
                    // collection, and its elements become RoiElements below.
                    this.overlay.ActiveLayer = overlay.Layers[0];

                    // The crosshair is marked protected and placed on the HiddenROI layer, which,
                    // unlike the ROI layer, is not flagged ListEditable here.
                    CrossHairsGraphics ch = new CrossHairsGraphics();
                    ch.Stroke = System.Windows.Media.Brushes.Blue;
                    ch.IsProtected = true;
                    HiddenROI.Elements.Add(ch);

                    RoiElements = overlay.ActiveLayer.Elements;
                    // Subscribed last, so none of the setup steps above run the selection handler.
                    overlay.PropertyChanged += this.Overlay_PropertyChanged;
                }
                return this.overlay;
            }
        }

        public GraphicElement ActiveElement
        {
            get { return this.activeElement; }
            set
            {
                // Change notification fires only when the reference changes, so repeated selection
                // events with the same last element stay silent.
                if (activeElement != value)
                {
                    this.activeElement = value;
                    OnPropertyChanged("ActiveElement");
                }
            }
        }

        public static void SaveROIList()
        {
            System.Windows.MessageBox.Show("ToDo: Save ROI List ");
        }

        public static void OpenROIList()
        {
            System.Windows.MessageBox.Show("ToDo: Open ROI List ");
        }

        /// <summary>
        /// These display toggles default to true, and like the other setters they notify even when
        /// the value is unchanged.
        /// </summary>
        public bool AreROIsShown
        {
            get
            {
                return this.areROIsShown;
            }
            set
            {
                this.areROIsShown = value;
                OnPropertyChanged("AreROIsShown");
            }
        }

        public bool AreLabelsShown
        {
            get
            {
                return this.areLabelsShown;
            }
            set
            {
                this.areLabelsShown = value;
                OnPropertyChanged("AreLabelsShown");
            }
        }

        public int MinCenterX
        {
            get
            {
                return this.minCenterX;
            }
            set
            {
                this.minCenterX = value;
                OnPropertyChanged("MinCenterX");
            }
        }

        public int MaxCenterX
        {
            get
            {
                return this.maxCenterX;
            }
            set
            {
                this.maxCenterX = value;
                OnPropertyChanged("MaxCenterX");
            }
        }

        public int MinWidth
        {
            get
            {
                return this.minWidth;
            }
            set
            {
                this.minWidth = value;
                OnPropertyChanged("MinWidth");
            }
        }

        public int MaxWidth
        {
            get
            {
                return this.maxWidth;
            }
            set
            {
                this.maxWidth = value;
                OnPropertyChanged("MaxWidth");
            }
        }

        public int MinCenterY
        {
            get
            {
                return this.minCenterY;
            }
            set
            {
                this.minCenterY = value;
                OnPropertyChanged("MinCenterY");
            }
        }

        public int MaxCenterY
        {
            get
            {
                return this.maxCenterY;
            }
            set
            {
                this.maxCenterY = value;
                OnPropertyChanged("MaxCenterY");
            }
        }

        public int MinHeight
        {
            get
            {
                return this.minHeight;
            }
            set
            {
                this.minHeight = value;
                OnPropertyChanged("MinHeight");
            }
        }

        public int MaxHeight
        {
            get
            {
                return this.maxHeight;
            }
            set
            {
                this.maxHeight = value;
                OnPropertyChanged("MaxHeight");
            }
        }

        public int MinRotation
        {
            get
            {
                return this.minRotation;
            }
            set
            {
                this.minRotation = value;
                OnPropertyChanged("MinRotation");
            }
        }

        public int MaxRotation
        {
            get
            {
                return this.maxRotation;
            }
            set
            {
                this.maxRotation = value;
                OnPropertyChanged("MaxRotation");
            }
        }

        public int MinLineWidth
        {
            get
            {
                return this.minLineWidth;
            }
            set
            {
                this.minLineWidth = value;
                OnPropertyChanged("MinLineWidth");
            }
        }

        public int MaxLineWidth
        {
            get
            {
                return this.maxLineWidth;
            }
            set
            {
                this.maxLineWidth = value;
                OnPropertyChanged("MaxLineWidth");
            }
        }

        public MetadataListItemCollection LineStyles
        {
            get
            {
                return this.lineStyles;
            }
        }

        public MetadataListItemCollection ToolColors
        {
            get
            {
                return this.toolColors;
            }
        }

        public MetadataListItemCollection ShapeFills
        {
            get
            {
                return this.shapeFills;
            }
        }

        /// <summary>
        /// Three more toggles, all starting as true.
        /// </summary>
        public bool IsScanningFrameFitted
        {
            get
            {
                return this.isScanningFrameFitted;
            }
            set
            {
                this.isScanningFrameFitted = value;
                OnPropertyChanged("IsScanningFrameFitted");
            }
        }

        public bool IsROIHidden
        {
            get
            {
                return this.isROIHidden;
            }
            set
            {
                this.isROIHidden = value;
                OnPropertyChanged("IsROIHidden");
            }
        }

        public bool IsBleachingZoomed
        {
            get
            {
                return this.isBleachingZoomed;
            }
            set
            {
                this.isBleachingZoomed = value;
                OnPropertyChanged("IsBleachingZoomed");
            }
        }

        public MetadataListItemCollection ColorModes
        {
            get
            {
                return this.colorModes;
            }
        }

        public string SelectedColorMode
        {
            get
            {
                return this.selectedColorMode;
            }
            set
            {
                this.selectedColorMode = value;
                OnPropertyChanged("SelectedColorMode");
            }
        }

        public MetadataListItemCollection CreationModes
        {
            get
            {
                return this.creationModes;
            }
        }

        public string SelectedCreationMode
        {
            get
            {
                return this.selectedCreationMode;
            }
            set
            {
                this.selectedCreationMode = value;
                OnPropertyChanged("SelectedCreationMode");
            }
        }

        /// <summary>
        /// Steps the current item forward, and a step past the end snaps back: with three items at
        /// position 2, the move to 3 returns to 2.
        /// </summary>
        public void ScrollROIListDown()
        {
            this.collectionView.MoveCurrentToNext();
            if (this.collectionView.IsCurrentAfterLast)
            {
                this.collectionView.MoveCurrentToLast();
            }
        }

        /// <summary>
        /// Works like ScrollROIListDown in reverse: a step before the first item returns to
        /// position 0.
        /// </summary>
        public void ScrollROIListUp()
        {
            this.collectionView.MoveCurrentToPrevious();
            if (this.collectionView.IsCurrentBeforeFirst)
            {
                this.collectionView.MoveCurrentToFirst();
            }
        }

        /// <summary>
        /// Before Overlay has been read the field is null, so this call does nothing.
        /// </summary>
        public void DeleteROIListItem()
        {
            if (this.overlay != null)
            {
                this.overlay.Command.Delete();
            }
        }

        /// <summary>
        /// Adds no element itself: it makes the ROI layer active again and reapplies ListEditable,
        /// while RoiElements stays as Overlay set it.
        /// </summary>
        public void AddROIListItem()
        {
            if (this.overlay != null)
            {
                // Reading the Overlay property here returns the same instance, because the field
                // is already set.
                this.overlay.ActiveLayer = Overlay.Layers.EnsureLayer(GraphicLayerUsage.ROI);
                this.overlay.ActiveLayer.LayerFlags |= GraphicLayerFlags.ListEditable;
            }
        }

        public void CutROIListItem()
        {
            if (this.overlay != null)
            {
                // Copy runs before Delete, so whatever Copy takes is captured before Delete
                // removes it.
                this.overlay.Command.Copy();
                this.overlay.Command.Delete();
            }
        }

        public void CopyROIListItem()
        {
            if (this.overlay != null)
            {
                this.overlay.Command.Copy();
            }
        }

        public void PasteROIListItem()
        {
            if (this.overlay != null)
            {
                this.overlay.Command.Paste();
            }
        }

        private void Overlay_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only selection changes matter here, and all other overlay properties are ignored.
            if (e.PropertyName.Equals("SelectedElements"))
            {
                if (overlay.SelectedElements != null && overlay.SelectedElements.Count > 0)
                {
                    // The last entry in the selection wins: a selection of A, B and C makes C the
                    // active element.
                    ActiveElement = overlay.SelectedElements[overlay.SelectedElements.Count - 1];
                }
                else
                {
                    // A null or empty selection clears ActiveElement.
                    ActiveElement = null;
                }
            }
        }

        private void InitShapeCategory()
        {
            // Four shape choices, each built from two strings.
            MetadataListItemCollection items = new MetadataListItemCollection();
            items.Add(new MetadataListItem("RectangleGraphics", "Rectangle"));
            items.Add(new MetadataListItem("EllipseGraphics", "Ellipse"));
            items.Add(new MetadataListItem("PolygonGraphics", "Polygon"));
            items.Add(new MetadataListItem("BezierGraphics", "Cl.Bezier"));

            // Both lists are cleared first, so a repeated call rebuilds them instead of appending
            // duplicates.
            this.Overlay.NextNewShapeCategoryListItems.Clear();
            this.Overlay.AvailableShapeCategories.Clear();
            foreach (MetadataListItem item in items)
            {
                this.Overlay.NextNewShapeCategoryListItems.Add(item);
                // The two lists are filled in the same order, and this one gets each item's Value
                // as a string, or null if Value is not a string.
                this.Overlay.AvailableShapeCategories.Add(item.Value as string);
            }
        }
    }
}
