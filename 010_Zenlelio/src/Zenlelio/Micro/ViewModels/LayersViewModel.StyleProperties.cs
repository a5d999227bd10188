/*
 * Holds the drawing state for graphic overlays on image viewers: the layer collections, which
 * layer is active, the selected elements, the shape type to draw next, and every formatting value
 * the format chooser shows. Most formatting properties follow one pattern: a backing field, a
 * change check, then a notification through OnSelectionPropertyChanged, while status flags such as
 * HasFill and the list-item selections notify through OnPropertyChanged. Each *ListItem setter
 * unwraps the chosen MetadataListItem into its typed property, so picking an entry both stores the
 * item and updates the value. Several getters are derived, not stored, so the setters of the
 * values they read also raise their names. NextNewShapeCategory is kept in step across open
 * viewers by pushing each new value to the overlay of every other current image viewer.
 */
namespace Zenlelio.Micro.ViewModels
{
    using Imaging = CyriTix;
    using Zenlelio.Micro.Resources;
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Resources;
    using System.Security.Permissions;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Media;
    using Zenlelio.Micro.Graphics;
    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.CoreControls;
    using Zenlelio.Micro.Application;
    using Zenlelio.Micro.Interfaces;
    using CyriTix.ViewModels;
    using System.Linq;
    public partial class LayersViewModel : ExtendedViewModelBase, IFontSelectorData
    {
        /// <summary>
        /// A snapshot of the layers taken on first read. The getter copies the layer references
        /// once and keeps that copy, so later changes to the layer collection do not appear here
        /// until the setter replaces the contents.
        /// </summary>
        public GraphicLayerCollection OldLayers
        {
            get
            {
                if (this.oldLayers == null)
                {
                    this.oldLayers = new GraphicLayerCollection();
                    // With no layers at the time of the first read, the snapshot starts empty and
                    // stays empty until it is assigned.
                    if (this.layers != null)
                    {
                        foreach (GraphicLayer item in this.layers)
                        {
                            this.oldLayers.Add(item);
                        }
                    }
                }
                return this.oldLayers;
            }
            // Assigning null does nothing. Otherwise the existing collection instance is cleared
            // and refilled rather than replaced, so anything holding a reference to OldLayers sees
            // the new contents. Reading OldLayers here first creates and fills the collection if
            // it was never read, and the Clear then discards that copy.
            protected set
            {
                if (value != null)
                {
                    this.OldLayers.Clear();
                    foreach (GraphicLayer item in value)
                    {
                        this.OldLayers.Add(item);
                    }
                }
            }
        }

        public GraphicLayerCollection FixedLayers
        {
            get
            {
                // Built once on first read and never rebuilt, so the flag set below stays on the
                // same layer object for the life of this view model.
                if (this.fixedLayers == null)
                {
					// avoid rasterization of imagelibrary shapes
                    this.fixedLayers = new GraphicLayerCollection();
                    this.fixedLayers.EnsureLayer(GraphicLayerUsage.ScreenRoi);
                    // The collection was empty before EnsureLayer, so index 0 is expected to be
                    // the screen ROI layer that EnsureLayer just created; the flag is OR-ed in,
                    // leaving any flags that layer already had.
                    this.fixedLayers[0].LayerFlags |= GraphicLayerFlags.NoRasterize;
                }
                return this.fixedLayers;
            }
        }

        /// <summary>
        /// These three data source lists are returned straight from their backing fields; the
        /// getters never create them.
        /// </summary>
        public MetadataListItemCollection DataSourceListItems
        {
            get
            {
                return this.dataSourceListItems;
            }
        }

        public MetadataListItemCollection FrequentDataSourceListItems
        {
            get
            {
                return this.frequentDataSourceListItems;
            }
        }

        public MetadataListItemCollection RecentlyUsedDataSourceListItems
        {
            get
            {
                return this.recentlyUsedDataSourceListItems;
            }
        }

		public GraphicLayer ActiveLayer
        {
            get
            {
                // This getter has a side effect. The first read with no active layer and a
                // non-empty Layers goes through the setter, so Layers[0] gets its Active flag and
                // both change notifications fire during the read.
                if (this.activeLayer == null &&
                    this.Layers != null &&
                    this.Layers.Count > 0)
                {
                    this.ActiveLayer = this.Layers[0];
                }
                return this.activeLayer;
            }
            set
            {
                // Only a different reference does anything; assigning the layer that is already
                // active raises no notifications.
                if (this.activeLayer != value)
                {
                    // The old layer is cleared on its own because it may no longer be in Layers,
                    // and the loop below would then miss it.
                    if (this.activeLayer != null)
                    {
                        this.activeLayer.Active = false;
                    }
                    this.activeLayer = value;
                    
                    // Every layer in Layers is rewritten, so afterwards at most one layer in the
                    // collection carries Active. This requires Layers to be non-null whenever the
                    // active layer changes.
                    foreach (GraphicLayer graphicLayer in this.Layers)
                    {
                        if (graphicLayer == this.activeLayer)
                        {
                            graphicLayer.Active = true;
                        }
                        else
                        {
                            graphicLayer.Active = false;
                        }
                    }

                    // This reads through the getter, not the field. If value was null while Layers
                    // still holds items, the getter assigns Layers[0] again, so a null active
                    // layer cannot stick while layers exist, and the nested setter raises its own
                    // notifications before the ones below.
                    if (this.ActiveLayer != null)
                    {
                        this.ActiveLayer.Active = true;
                        // CollectionViewSource.GetDefaultView returns the default view WPF keeps
                        // for that element collection, so this view shares current item, sorting
                        // and filtering with any control bound directly to the same collection.
                        // The as-cast gives null if that view is not a CollectionView.
                        this.activeLayerElements = CollectionViewSource.GetDefaultView(this.ActiveLayer.Elements) as CollectionView;
                    }
                    else
                    {
                        this.activeLayerElements = null;
                    }

                    // Both names are raised because ActiveLayerElements is a cached view that is
                    // swapped whenever the layer changes.
                    this.OnPropertyChanged("ActiveLayer");
                    this.OnPropertyChanged("ActiveLayerElements");
                }
            }
        }
        public CollectionView ActiveLayerElements
        {
            get
            {
                return this.activeLayerElements;
            }
        }
        /// <summary>
        /// The focused element, kept apart from SelectedElements; only a changed reference raises a
        /// notification.
        /// </summary>
        public GraphicElement ActiveElement
        {
            get
            {
                return this.activeElement;
            }
            set
            {
                if (this.activeElement != value)
                {
                    this.activeElement = value;
                    this.OnPropertyChanged("ActiveElement");
                }
            }
        }
        /// <summary>
        /// The getter returns the field, but the setter never stores value itself: it passes any
        /// real change to AdjustSelectedElements.
        /// </summary>
        public GraphicElementCollection SelectedElements
        {
            get
            {
                return this.selectedElements;
            }
            set
            {
                if (this.selectedElements != value)
                {
                    // Starts as changed, so switching from null to a collection or from a
                    // collection to null always counts as a change.
                    bool hasChanged = true;
                    if (this.selectedElements != null && value != null)
                    {
                        // With two collections, the check ignores order and instance identity of
                        // the collection: equal counts plus every old element found in value means
                        // the same selection. Example: old {A, B} and new {B, A} give counts 2 and
                        // 2 with both found, so nothing happens; new {A, C} fails on B and
                        // triggers the update.
                        hasChanged = false;
                        if (this.selectedElements.Count != value.Count)
                        {
                            hasChanged = true;
                        }
                        else
                        {
                            foreach (GraphicElement element in this.selectedElements)
                            {
                                if (!value.Contains(element))
                                {
                                    hasChanged = true;
                                    break;
                                }
                            }
                        }
                    }

                    if (hasChanged)
                    {
                        this.AdjustSelectedElements(value);
                    }
                }
            }
        }
        /// <summary>
        /// Plain flag with no change check and no notification.
        /// </summary>
        public bool SelectedElementsUpdateEnabled
        {
            get
            {
                return selectedElementsUpdateEnabled;
            }
            set
            {
                selectedElementsUpdateEnabled = value;
            }
        }
        public string NextNewShapeCategory
        {
            get
            {
                return this.nextNewShapeCategory;
            }
            set
            {
                if(this.nextNewShapeCategory != value)
                {
                    string category = value;
                    // Values with the CustomGraphics prefix are mapped to their base category only
                    // for the availability check and the layer lookup; the field keeps the full
                    // value that was assigned.
                    if (value != null && value.StartsWith("CustomGraphics", StringComparison.Ordinal))
                    {
                        category = GetCustomGraphicsCategory(value);
                    }
                    // Only a category listed in AvailableShapeCategories is accepted, and the
                    // matching layer is made active before the value is stored. Anything else,
                    // null or an unknown name included, sets the next shape to null, so the getter
                    // can return something other than what was assigned.
                    if (this.availableShapeCategories != null && this.availableShapeCategories.Contains(category))
                    {
                        SetActiveLayer(GetGraphicLayerUsage(category), this.IsActiveLayerAutomaticSet);
                        this.nextNewShapeCategory = value;
                    }
                    else
                    {
                        this.nextNewShapeCategory = null;
                    }

                    // Syncing with other viewers runs only when more than one container collection
                    // is open and only from the outermost call on this instance; the flag keeps
                    // this instance from re-entering the loop while it pushes the value into other
                    // overlays.
                    if (!inUpdateAllContainerCollection && DocumentContainerArea.Instance.DocumentContainerCollectionCount > 1)
                    {
                        inUpdateAllContainerCollection = true;
                        foreach (DocumentContainerCollection container in DocumentContainerArea.Instance.Collections)
                        {
                            // Only containers whose current view already has a created viewer are
                            // touched; a viewer created afterwards does not receive the value from
                            // this loop.
                            if (container.CurrentDocumentContainer != null &&
                                container.CurrentDocumentContainer.ViewInfos.CurrentItem != null &&
                                container.CurrentDocumentContainer.ViewInfos.CurrentItem.IsViewerCreated)
                            {
                                ImageViewModel imageViewModel = container.CurrentDocumentContainer.ViewInfos.CurrentItem.Viewer as ImageViewModel;
                                // Viewers that are not image view models are skipped, as is this
                                // overlay itself. Each other overlay runs its own setter, whose
                                // equality check makes it a no-op once it already holds the value,
                                // which bounds any calls back into this instance.
                                if (imageViewModel != null && imageViewModel.Overlay != this)
                                {
                                    // Passes the stored result, not value, so a category this
                                    // instance did not accept is sent to the other viewers as
                                    // null.
                                    imageViewModel.Overlay.NextNewShapeCategory = NextNewShapeCategory;
                                }
                            }
                        }
                        inUpdateAllContainerCollection = false;
                    }
                    // Raised last, after the layer switch and the updates to the other viewers.
                    this.OnPropertyChanged("NextNewShapeCategory");
                }
            }
        }
        /// <summary>
        /// Plain flag without change notification.
        /// </summary>
        public bool PixelDrawing
        {
            get
            {
                return this.pixelDrawing;
            }
            set
            {
                this.pixelDrawing = value;
            }
        }
        /// <summary>
        /// AvailableShapeCategories is the list NextNewShapeCategory checks against; both this and
        /// the dictionary below are returned straight from their fields.
        /// </summary>
        public StringCollection AvailableShapeCategories
        {
            get
            {
                return this.availableShapeCategories;
            }
        }
        public Dictionary<string, MetadataListItemCollection> LayerShapeCategoryDir
        {
            get
            {
                return this.layerShapeCategoryDir;
            }
        }

        public string Category
        {
            get
            {
                return this.category;
            }
            set
            {
                if (this.category != value)
                {
                    this.category = value;
                    this.OnPropertyChanged("Category");
                }
            }
        }

        /// <summary>
        /// From here on the formatting values notify through OnSelectionPropertyChanged rather than
        /// OnPropertyChanged, and only when the new value differs from the stored one.
        /// </summary>
        public Visibility Visibility
        {
            get
            {
                return this.visibility;
            }
            set
            {
                if (this.visibility != value)
                {
                    this.visibility = value;
                    this.OnSelectionPropertyChanged("Visibility");
                }
            }
        }
        public bool Use
        {
            get
            {
                return this.use;
            }
            set
            {
                if (this.use != value)
                {
                    this.use = value;
                    this.OnSelectionPropertyChanged("Use");
                }
            }
        }
        public bool BleachUsage
        {
            get
            {
                return this.bleachUsage;
            }
            set
            {
                if (this.bleachUsage != value)
                {
                    this.bleachUsage = value;
                    this.OnSelectionPropertyChanged("BleachUsage");
                }
            }
        }
        public bool ScanUsage
        {
            get
            {
                return this.scanUsage;
            }
            set
            {
                if (this.scanUsage != value)
                {
                    this.scanUsage = value;
                    this.OnSelectionPropertyChanged("ScanUsage");
                }
            }
        }
        public string NumberFormat
        {
            get
            {
                return this.numberFormat;
            }
            set
            {
                if (this.numberFormat != value)
                {
                    this.numberFormat = value;
                    this.OnSelectionPropertyChanged("NumberFormat");
                }
            }
        }
        public Brush Background
        {
            get
            {
                return this.background;
            }
            set
            {
                if (this.background != value)
                {
                    this.background = value;
                    this.OnSelectionPropertyChanged("Background");
                }
            }
        }
        /// <summary>
        /// Besides storing the brush, a non-null fill rebuilds the fill style list so each entry
        /// previews its pattern in the current fill color over dark gray.
        /// </summary>
        public Brush Fill
        {
            get
            {
                return this.fill;
            }
            set
            {
                if (this.fill != value)
                {
                    this.fill = value;
                    this.OnSelectionPropertyChanged("Fill");

                    // A null fill is stored and announced but leaves the previous previews and the
                    // selected item in place.
                    if (value != null)
                    {
                        Brush brush = value;
                        // Brush does not override ==, so this is a reference check: only the
                        // shared Brushes.Transparent instance is swapped, and only for the
                        // previews; Fill itself keeps the transparent brush.
                        if (brush == Brushes.Transparent)
                        {
                            brush = Brushes.White;
                        }

                        // The list is cleared and refilled in place so bound controls keep the
                        // same collection; the eight entries always appear in this order, starting
                        // with None.
                        this.fillStyleListItems.Clear();
                        this.fillStyleListItems.Add(new MetadataListItem(FillStyle.None, "None", "OverlayFormatChooser_None", FillBrush.Create(brush, Brushes.DarkGray, FillStyle.None)));
                        this.fillStyleListItems.Add(new MetadataListItem(FillStyle.Solid, "Solid", "OverlayFormatChooser_Solid", FillBrush.Create(brush, Brushes.DarkGray, FillStyle.Solid)));
                        this.fillStyleListItems.Add(new MetadataListItem(FillStyle.HorizontalLine, "Horizontal Line", "OverlayFormatChooser_HorizontalLine", FillBrush.Create(brush, Brushes.DarkGray, FillStyle.HorizontalLine)));
                        this.fillStyleListItems.Add(new MetadataListItem(FillStyle.VerticalLine, "Vertical Line", "OverlayFormatChooser_VerticalLine", FillBrush.Create(brush, Brushes.DarkGray, FillStyle.VerticalLine)));
                        this.fillStyleListItems.Add(new MetadataListItem(FillStyle.DiagonalCross, "Cross", "OverlayFormatChooser_Cross", FillBrush.Create(brush, Brushes.DarkGray, FillStyle.DiagonalCross)));
                        this.fillStyleListItems.Add(new MetadataListItem(FillStyle.DiagonalCross, "Diagonal Cross", "OverlayFormatChooser_DiagonalCross", FillBrush.Create(brush, Brushes.DarkGray, FillStyle.DiagonalCross)));
                        this.fillStyleListItems.Add(new MetadataListItem(FillStyle.DownwardsDiagonal, "Downwards Diagonal", "OverlayFormatChooser_DownwardsDiagonal", FillBrush.Create(brush, Brushes.DarkGray, FillStyle.DownwardsDiagonal)));
                        this.fillStyleListItems.Add(new MetadataListItem(FillStyle.UpwardsDiagonal, "Upwards Diagonal", "OverlayFormatChooser_UpwardsDiagonal", FillBrush.Create(brush, Brushes.DarkGray, FillStyle.UpwardsDiagonal)));

                        // The previously selected item was removed by the rebuild, so the entry is
                        // looked up again by the current fillStyle. Its value equals fillStyle, so
                        // FillStyle does not change; if the lookup returns null, the list-item
                        // setter ignores it.
                        this.FillStyleListItem = this.FillStyleListItems.GetAtValue(this.fillStyle);
                    }
                }
            }
        }
        public Brush Foreground
        {
            get
            {
                return this.foreground;
            }
            set
            {
                if (this.foreground != value)
                {
                    this.foreground = value;
                    this.OnSelectionPropertyChanged("Foreground");
                }
            }
        }
        /// <summary>
        /// The getter yields null whenever Foreground is not a SolidColorBrush, for example a
        /// gradient brush.
        /// </summary>
        public SolidColorBrush FontColor
        {
            get
            {
                return this.Foreground as SolidColorBrush;
            }

            // Always raises FontColor, even when Foreground was unchanged and raised nothing
            // itself.
            set
            {
                this.Foreground = value;
                OnPropertyChanged("FontColor");
            }
        }
        /// <summary>
        /// FontFormatDisplayText includes the size, so it is raised along with FontSize.
        /// </summary>
        public double FontSize
        {
            get
            {
                return this.fontSize;
            }
            set
            {
                if (this.fontSize != value)
                {
                    this.fontSize = value;
                    this.OnSelectionPropertyChanged("FontSize");
                    this.OnPropertyChanged("FontFormatDisplayText");
                }
            }
        }
        public FontStretch FontStretch
        {
            get
            {
                return this.fontStretch;
            }
            set
            {
                if (this.fontStretch != value)
                {
                    this.fontStretch = value;
                    this.OnSelectionPropertyChanged("FontStretch");
                }
            }
        }
        public FontWeight FontWeight
        {
            get
            {
                return this.fontWeight;
            }
            set
            {
                if (this.fontWeight != value)
                {
                    this.fontWeight = value;
                    this.OnSelectionPropertyChanged("FontWeight");
                }
            }
        }
        public FontStyle FontStyle
        {
            get
            {
                return this.fontStyle;
            }
            set
            {
                if (this.fontStyle != value)
                {
                    this.fontStyle = value;
                    this.OnSelectionPropertyChanged("FontStyle");
                }
            }
        }

        public bool IsFontUnderline
        {
            get
            {
                return this.isFontUnderline;
            }
            set
            {
                if (this.isFontUnderline != value)
                {
                    this.isFontUnderline = value;
                    this.OnSelectionPropertyChanged("IsFontUnderline");
                }
            }
        }
        public bool IsFontStrikethrough
        {
            get
            {
                return this.isFontStrikethrough;
            }
            set
            {
                if (this.isFontStrikethrough != value)
                {
                    this.isFontStrikethrough = value;
                    this.OnSelectionPropertyChanged("IsFontStrikethrough");
                }
            }
        }
        public bool IsFontUppercase
        {
            get
            {
                return this.isFontUppercase;
            }
            set
            {
                if (this.isFontUppercase != value)
                {
                    this.isFontUppercase = value;
                    this.OnSelectionPropertyChanged("IsFontUppercase");
                    // IsFontMixedCase is derived from this flag and IsFontSmallCaps, so it is
                    // raised whenever either one changes.
                    this.OnPropertyChanged("IsFontMixedCase");
                }
            }
        }
        public bool IsFontSmallCaps
        {
            get
            {
                return this.isFontSmallCaps;
            }
            set
            {
                if (this.isFontSmallCaps != value)
                {
                    this.isFontSmallCaps = value;
                    this.OnSelectionPropertyChanged("IsFontSmallCaps");
                    this.OnPropertyChanged("IsFontMixedCase");
                }
            }
        }
        /// <summary>
        /// True only when neither uppercase nor small caps is set. Both can be true at once,
        /// because the two setters do not clear each other.
        /// </summary>
        public bool IsFontMixedCase
        {
            get
            {
                return !this.isFontSmallCaps && !this.isFontUppercase;
            }
        }
        /// <summary>
        /// FontFormatDisplayText takes the name from FontFamilyListItem, not from this field, so
        /// setting FontFamily directly raises the summary text without changing the name it shows.
        /// </summary>
        public FontFamily FontFamily
        {
            get
            {
                return this.fontFamily;
            }
            set
            {
                if (this.fontFamily != value)
                {
                    this.fontFamily = value;
                    this.OnSelectionPropertyChanged("FontFamily");
                    this.OnPropertyChanged("FontFormatDisplayText");
                }
            }
        }
        /// <summary>
        /// Builds the short font summary: the family name from the selected list item, shortened
        /// when long, then the size rounded to whole points. Example: Times New Roman at 12 gives
        /// Times New R.., 12pt; Arial at 10 gives Arial, 10pt.
        /// </summary>
        public string FontFormatDisplayText
        {
            get
            {
                string fontName = this.fontFamilyListItem.Text;
                if (String.IsNullOrEmpty(fontName))
                {
                    // An empty name falls back to the placeholder with its trailing space, so the
                    // result reads n/a , 12pt when a size is set.
                    fontName = "n/a ";
                }
                else if (fontName.Length > 13)
                {
                    // Names of 14 or more characters are cut to 11 characters plus two dots, 13
                    // characters in all; a name of exactly 13 characters is kept whole.
                    fontName = fontName.Substring(0, 11) + "..";
                }

                string fontSizeText = String.Empty;
                // Double.Epsilon is the same value MinimumForSpinTextBox exposes. A size exactly
                // equal to it is treated as unset and only the name is shown. N0 rounds to whole
                // points and inserts the current culture's group separator.
                if (this.fontSize != Double.Epsilon)
                {
                    fontSizeText = ", " + this.FontSize.ToString("N0") + "pt";
                }

                return fontName + fontSizeText;
            }
        }
        public Brush Stroke
        {
            get
            {
                return this.stroke;
            }
            set
            {
                if (this.stroke != value)
                {
                    this.stroke = value;
                    this.OnSelectionPropertyChanged("Stroke");
                }
            }
        }
        public double StrokeThickness
        {
            get
            {
                return this.strokeThickness;
            }
            set
            {
                if (this.strokeThickness != value)
                {
                    this.strokeThickness = value;
                    this.OnSelectionPropertyChanged("StrokeThickness");
                }
            }
        }
        /// <summary>
        /// Nullable: the lifted != treats null as different from both true and false, so moving
        /// between null and a value still notifies.
        /// </summary>
        public bool? StrokeZoomWithImage
        {
            get
            {
                return this.strokeZoomWithImage;
            }
            set
            {
                if (this.strokeZoomWithImage != value)
                {
                    this.strokeZoomWithImage = value;
                    this.OnSelectionPropertyChanged("StrokeZoomWithImage");
                }
            }
        }
        public bool ReadOnly
        {
            get
            {
                return this.readOnly;
            }
            set
            {
                if (this.readOnly != value)
                {
                    this.readOnly = value;
                    this.OnSelectionPropertyChanged("ReadOnly");
                }
            }
        }
        public string Text
        {
            get
            {
                return this.text;
            }
            set
            {
                if (this.text != value)
                {
                    this.text = value;
                    this.OnSelectionPropertyChanged("Text");
                }
            }
        }
        public double Opacity
        {
            get
            {
                return this.opacity;
            }
            set
            {
                if (this.opacity != value)
                {
                    this.opacity = value;
                    this.OnSelectionPropertyChanged("Opacity");
                }
            }
        }
        public double ShaderOpacity
        {
            get
            {
                return this.shaderOpacity;
            }
            set
            {
                if (this.shaderOpacity != value)
                {
                    this.shaderOpacity = value;
                    this.OnSelectionPropertyChanged("ShaderOpacity");
                }
            }
        }
        /// <summary>
        /// Unlike the other formatting setters, the two alignment setters have no change check and
        /// notify on every assignment.
        /// </summary>
        public HorizontalAlignment HorizontalAlignment
        {
            get
            {
                return this.horizontalAlignment;
            }
            set
            {
                    this.horizontalAlignment = value;
                    this.OnSelectionPropertyChanged("HorizontalAlignment");
            }
        }
        public VerticalAlignment VerticalAlignment
        {
            get
            {
                return this.verticalAlignment;
            }
            set
            {
                    this.verticalAlignment = value;
                    this.OnSelectionPropertyChanged("VerticalAlignment");
            }
        }
        public FillStyle FillStyle
        {
            get
            {
                return this.fillStyle;
            }
            set
            {
                if (this.fillStyle != value)
                {
                    this.fillStyle = value;
                    this.OnSelectionPropertyChanged("FillStyle");
                }
            }
        }
        public BorderEffect BorderEffect
        {
            get
            {
                return this.borderEffect;
            }
            set
            {
                if (this.borderEffect != value)
                {
                    this.borderEffect = value;
                    this.OnSelectionPropertyChanged("BorderEffect");
                }
            }
        }
        public LineDrawStyle LineDrawStyle
        {
            get
            {
                return this.lineDrawStyle;
            }
            set
            {
                if (this.lineDrawStyle != value)
                {
                    this.lineDrawStyle = value;
                    this.OnSelectionPropertyChanged("LineDrawStyle");
                }
            }
        }
        public LineEndingsStyle LineBeginStyle
        {
            get
            {
                return this.lineBeginStyle;
            }
            set
            {
                if (this.lineBeginStyle != value)
                {
                    this.lineBeginStyle = value;
                    this.OnSelectionPropertyChanged("LineBeginStyle");
                }
            }
        }
        public LineEndingsStyle LineEndStyle
        {
            get
            {
                return this.lineEndStyle;
            }
            set
            {
                if (this.lineEndStyle != value)
                {
                    this.lineEndStyle = value;
                    this.OnSelectionPropertyChanged("LineEndStyle");
                }
            }
        }

        public string DataSource
        {
            get
            {
                return this.dataSource;
            }
            set
            {
                if (this.dataSource != value)
                {
                    this.dataSource = value;
                    // DataSourceType and the format list are both derived from the data source, so
                    // they are raised here as well and bound format lists read again.
                    this.OnSelectionPropertyChanged("DataSource");
                    this.OnPropertyChanged("DataSourceType");
                    this.OnPropertyChanged("DataSourceFormatListItems");
                }
            }
        }
        public string DataSourceFormat
        {
            get
            {
                return this.dataSourceFormat;
            }
            set
            {
                if (this.dataSourceFormat != value)
                {
                    this.dataSourceFormat = value;
                    this.OnSelectionPropertyChanged("DataSourceFormat");
                    // Raised through both paths, once as a selection property and once as a plain
                    // property change.
                    this.OnPropertyChanged("DataSourceFormat");
                }
            }
        }
        /// <summary>
        /// Computed on every read from DataSourceType. TimeSpan and Temperature build a new
        /// collection each time, Distance takes the unit formats of a new DistanceUnitItem, and any
        /// other type, including the empty string for an unknown source, yields null. Each read
        /// therefore returns a different collection instance.
        /// </summary>
        public MetadataListItemCollection DataSourceFormatListItems
        {
            get
            {
                MetadataListItemCollection items = null;
                switch (this.DataSourceType)
                {
                    case "TimeSpan":
                        items = new MetadataListItemCollection();
                        // Apart from msec, the time values use .NET custom TimeSpan format syntax,
                        // where a backslash marks a literal separator; for example mm\:ss formats
                        // 75 seconds as 01:15. This first value is a regular string, so its
                        // doubled backslashes give the same text as the verbatim strings below.
                        items.Add(new MetadataListItem("hh\\:mm\\:ss\\.fff", "Generic Format: hh:mm:ss:msec ", "OverlayFormatChooser_ComboBoxItemHhMmSsFff"));
                        items.Add(new MetadataListItem(@"msec", "Miliseconds: msec", "OverlayFormatChooser_ComboBoxItemMsec"));
                        items.Add(new MetadataListItem(@"ss\.fff", "Seconds: ss.fff", "OverlayFormatChooser_ComboBoxItemSsFff"));
                        items.Add(new MetadataListItem(@"mm\:ss", "Minutes: mm:ss", "OverlayFormatChooser_ComboBoxItemMmSs"));
                        items.Add(new MetadataListItem(@"hh\:mm", "Hours: hh:mm", "OverlayFormatChooser_ComboBoxItemHhMm"));
                        items.Add(new MetadataListItem(@"d\:hh", "Days: d:hh", "OverlayFormatChooser_ComboBoxItemDayHh"));
                        return items;
                    case "Distance":
                        DistanceUnitItem distanceUnitItem = new DistanceUnitItem();
                        return distanceUnitItem.AvailableUnitFormats;
                    case "Temperature":
                        items = new MetadataListItemCollection();
                        items.Add(new MetadataListItem("Celsius", "Celsius", "OverlayFormatChooser_ComboBoxItemCelsius"));
                        items.Add(new MetadataListItem("Farenheit", "Farenheit", "OverlayFormatChooser_ComboBoxItemFarenheit"));
                        return items;
                }
                return null;
            }
        }

        public string DataSourceType
        {
            get
            {
                // Looks up the current data source among DataSourceListItems by value and returns
                // that item's ValueType; a source with no matching item gives the empty string.
                MetadataListItem listItem = this.DataSourceListItems.GetAtValue(this.dataSource);
                if (listItem != null)
                {
                    return listItem.ValueType;
                }
                return string.Empty;
            }
        }

        public Brush NewElementColor
        {
            // The getter returns GetNewElementColor rather than the field, so reading back can
            // differ from what was assigned; assigning null is ignored.
            get { return this.GetNewElementColor(); }
            set
            {
                if (value != null && this.newElementColor != value)
                {
                    this.newElementColor = value;
                    this.OnPropertyChanged("NewElementColor");
                }
            }
        }
        public MetadataListItemCollection NextNewShapeCategoryListItems
        {
            get
            {
                return this.nextNewShapeCategoryListItems;
            }
        }
        public MetadataListItemCollection FontFamilyListItems
        {
            get
            {
                return this.fontFamilyListItems;
            }
        }
        /// <summary>
        /// Same pattern as the list-item setters below: null is ignored; the indeterminate
        /// placeholder or an item without a value becomes the selection without touching
        /// FontFamily; any other item has its Value applied first, then is stored and announced.
        /// </summary>
        public MetadataListItem FontFamilyListItem
        {
            get
            {
                return this.fontFamilyListItem;
            }
            set
            {
                if (value != null)
                {
                    if (value.Value != null && value != this.indeterminateItem)
                    {
                        // A class cast: Value must hold a FontFamily, otherwise an
                        // InvalidCastException is thrown.
                        this.FontFamily = (FontFamily)value.Value;
                    }
                    this.fontFamilyListItem = value;
                    this.OnPropertyChanged("FontFamilyListItem");
                    // The summary text reads its name from this item, so it is raised after the
                    // field has been updated.
                    this.OnPropertyChanged("FontFormatDisplayText");
                }
            }
        }
        public MetadataListItemCollection FontStretchListItems
        {
            get
            {
                return this.fontStretchListItems;
            }
        }
        public MetadataListItem FontStretchListItem
        {
            get
            {
                return this.fontStretchListItem;
            }
            set
            {
                if (value != null)
                {
                    if (value.Value != null && value != this.indeterminateItem)
                    {
                        // FontStretch is a struct, so this unboxes and needs Value to hold a boxed
                        // FontStretch; FontStyle and FontWeight below work the same way.
                        this.FontStretch = (FontStretch)value.Value;
                    }
                    this.fontStretchListItem = value;
                    this.OnPropertyChanged("FontStretchListItem");
                }
            }
        }
        public MetadataListItemCollection FontStyleListItems
        {
            get
            {
                return this.fontStyleListItems;
            }
        }
        public MetadataListItem FontStyleListItem
        {
            get
            {
                return this.fontStyleListItem;
            }
            set
            {
                if (value != null)
                {
                    if (value.Value != null && value != this.indeterminateItem)
                    {
                        this.FontStyle = (FontStyle)value.Value;
                    }
                    this.fontStyleListItem = value;
                    this.OnPropertyChanged("FontStyleListItem");
                }
            }
        }
        public MetadataListItemCollection FontWeightListItems
        {
            get
            {
                return this.fontWeightListItems;
            }
        }
        public MetadataListItem FontWeightListItem
        {
            get
            {
                return this.fontWeightListItem;
            }
            set
            {
                if (value != null)
                {
                    if (value.Value != null && value != this.indeterminateItem)
                    {
                        this.FontWeight = (FontWeight)value.Value;
                    }
                    this.fontWeightListItem = value;
                    this.OnPropertyChanged("FontWeightListItem");
                }
            }
        }
        /// <summary>
        /// Double.Epsilon is the smallest positive double, so as a minimum it lies just above zero.
        /// FontFormatDisplayText treats a font size equal to it as having no size.
        /// </summary>
        public double MinimumForSpinTextBox
        {
            get
            {
                return Double.Epsilon;
            }
        }
        public MetadataListItemCollection FillStyleListItems
        {
            get
            {
                return this.fillStyleListItems;
            }
        }
        public MetadataListItem FillStyleListItem
        {
            get
            {
                return this.fillStyleListItem;
            }
            set
            {
                if (value != null)
                {
                    if (value.Value != null && value != this.indeterminateItem)
                    {
                        this.FillStyle = (FillStyle)value.Value;
                    }
                    this.fillStyleListItem = value;
                    this.OnPropertyChanged("FillStyleListItem");
                }
            }
        }
        public MetadataListItemCollection LineBeginStyleListItems
        {
            get
            {
                return this.lineBeginStyleListItems;
            }
        }
        public MetadataListItem LineBeginStyleListItem
        {
            get
            {
                return this.lineBeginStyleListItem;
            }
            set
            {
                if (value != null)
                {
                    // The line style setters skip indeterminateStringItem rather than
                    // indeterminateItem, so the placeholder they ignore is a different object from
                    // the one the font, fill and alignment setters ignore.
                    if (value.Value != null && value != this.indeterminateStringItem)
                    {
                        LineBeginStyle = (LineEndingsStyle)value.Value;
                    }
                    this.lineBeginStyleListItem = value;
                    this.OnPropertyChanged("LineBeginStyleListItem");
                }
            }
        }
        public MetadataListItemCollection LineDrawStyleListItems
        {
            get
            {
                return this.lineDrawStyleListItems;
            }
        }
        public MetadataListItem LineDrawStyleListItem
        {
            get
            {
                return this.lineDrawStyleListItem;
            }
            set
            {
                if (value != null)
                {
                    if (value != this.indeterminateStringItem && value.Value != null)
                    {
                        this.LineDrawStyle = (LineDrawStyle)value.Value;
                    }
                    this.lineDrawStyleListItem = value;
                    this.OnPropertyChanged("LineDrawStyleListItem");
                }
            }
        }
        public MetadataListItemCollection LineEndStyleListItems
        {
            get
            {
                return this.lineEndStyleListItems;
            }
        }
        public MetadataListItem LineEndStyleListItem
        {
            get
            {
                return this.lineEndStyleListItem;
            }
            set
            {
                // A null item is ignored, as in the other list-item setters.
                if (value != null)
                {
                    if (value.Value != null && value != this.indeterminateStringItem)
                    {
                        LineEndStyle = (LineEndingsStyle)value.Value;
                    }
                    this.lineEndStyleListItem = value;
                    this.OnPropertyChanged("LineEndStyleListItem");
                }
            }
        }
        public MetadataListItemCollection BorderEffectListItems
        {
            get
            {
                return this.borderEffectListItems;
            }
        }
        public MetadataListItem BorderEffectListItem
        {
            get
            {
                return this.borderEffectListItem;
            }
            set
            {
                if (value != null)
                {
                    if (value.Value != null && value != this.indeterminateItem)
                    {
                        BorderEffect = (BorderEffect)value.Value;
                    }
                    this.borderEffectListItem = value;
                    this.OnPropertyChanged("BorderEffectListItem");
                }
            }
        }
        /// <summary>
        /// This flag and the ones after it, through IsGrouped, only store a value and notify on
        /// change; none of these properties derives them from the selection.
        /// </summary>
        public bool HasNone
        {
            get
            {
                return this.hasNone;
            }
            set
            {
                if (this.hasNone != value)
                {
                    this.hasNone = value;
                    this.OnPropertyChanged("HasNone");
                }
            }
        }
        public bool HasLines
        {
            get
            {
                return this.hasLines;
            }
            set
            {
                if (this.hasLines != value)
                {
                    this.hasLines = value;
                    this.OnPropertyChanged("HasLines");
                }
            }
        }
        public bool HasLineEnd
        {
            get
            {
                return this.hasLineEnd;
            }
            set
            {
                if (this.hasLineEnd != value)
                {
                    this.hasLineEnd = value;
                    this.OnPropertyChanged("HasLineEnd");
                }
            }
        }
        public bool HasLineBegin
        {
            get
            {
                return this.hasLineBegin;
            }
            set
            {
                if (this.hasLineBegin != value)
                {
                    this.hasLineBegin = value;
                    this.OnPropertyChanged("HasLineBegin");
                }
            }
        }
        public bool HasText
        {
            get
            {
                return this.hasText;
            }
            set
            {
                if (this.hasText != value)
                {
                    this.hasText = value;
                    this.OnPropertyChanged("HasText");
                }
            }
        }
        public bool HasAnnotation
        {
            get
            {
                return this.hasAnnotation;
            }
            set
            {
                if (this.hasAnnotation != value)
                {
                    this.hasAnnotation = value;
                    this.OnPropertyChanged("HasAnnotation");
                }
            }
        }
        public bool HasFill
        {
            get
            {
                return this.hasFill;
            }
            set
            {
                if (this.hasFill != value)
                {
                    this.hasFill = value;
                    this.OnPropertyChanged("HasFill");
                }
            }
        }
        public bool MultipleSelected
        {
            get
            {
                return this.multipleSelected;
            }
            set
            {
                if (this.multipleSelected != value)
                {
                    this.multipleSelected = value;
                    this.OnPropertyChanged("MultipleSelected");
                }
            }
        }
        public bool IsGrouped
        {
            get
            {
                return this.isGrouped;
            }
            set
            {
                if (this.isGrouped != value)
                {
                    this.isGrouped = value;
                    this.OnPropertyChanged("IsGrouped");
                }
            }
        }
        public MetadataListItemCollection HorizontalAlignmentListItems
        {
            get
            {
                return this.horizontalAlignmentListItems;
            }
        }
        public MetadataListItemCollection VerticalAlignmentListItems
        {
            get
            {
                return this.verticalAlignmentListItems;
            }
        }
        public MetadataListItem HorizontalAlignmentListItem
        {
            get
            {
                return this.horizontalAlignmentListItem;
            }
            set
            {
                if (value != null)
                {
                    if (value.Value != null && value != this.indeterminateItem)
                    {
                        // HorizontalAlignment has no change check, so every pick that is not the
                        // placeholder notifies, even when the alignment is unchanged; the vertical
                        // setter below behaves the same.
                        this.HorizontalAlignment = (HorizontalAlignment)value.Value;
                    }

                    this.horizontalAlignmentListItem = value;
                    this.OnPropertyChanged("HorizontalAlignmentListItem");
                }
            }
        }
        public MetadataListItem VerticalAlignmentListItem
        {
            get
            {
                return this.verticalAlignmentListItem;
            }
            set
            {
                if (value != null)
                {
                    if (value.Value != null && value != this.indeterminateItem)
                    {
                        this.VerticalAlignment = (VerticalAlignment)value.Value;
                    }
                    this.verticalAlignmentListItem = value;
                    this.OnPropertyChanged("VerticalAlignmentListItem");
                }
            }
        }
        public MetadataListItemCollection DistributeListItems
        {
            get
            {
                return this.distributeListItems;
            }
        }
    }
}
