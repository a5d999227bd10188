/*
 * Sets up the annotation layers of one image document and keeps the formatting state that the
 * overlay editor binds to. Initialize() resets every backing field to a default and rebuilds the
 * choice lists. Initialize(ImageDocument) then binds the document's layer collection and brings
 * its scaling and data values up to date. Every AddElement overload may also copy the new element
 * to the following subsets. The lookup methods walk Layers in order and return the first hit. The
 * data-source helpers pair the numbered "ImageRelativeTime" and "ImageRelFocusPosition" sources
 * with matching numbered base-time and base-focus names.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.ViewModels;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Metadata;

namespace Zenlelio.Micro.ViewModels
{
    using Application = System.Windows.Application;
    public partial class LayersViewModel : ExtendedViewModelBase, IFontSelectorData
    {
        /// <summary>
        /// A null document leaves everything untouched. Otherwise the steps run in a fixed order:
        /// the bleach layer is put into the metadata first, the document's collection is then taken
        /// as Layers, and only after that do InsertBleachROI, the scaling update and the data
        /// update run against those layers.
        /// </summary>
        public void Initialize(ImageDocument imageDocument)
        {
            if (imageDocument != null)
            {
                // The flag stays false for the whole set-up and becomes true only after the last
                // step. Nothing resets it if a step throws, so an exception leaves it false.
                this.isReadyForMeasurement = false;

                AddBleachRoisLayerInImageMetadata(imageDocument);

                // The bleach-regions layer is requested from the document's own layer collection
                // before that collection becomes Layers, so the layer is present in what this
                // view-model exposes.
                imageDocument.Metadata.Layers.EnsureLayer(GraphicLayerUsage.BleachRois);

                this.Layers = imageDocument.Metadata.Layers;

                if (this.IsBleachROIVisible)
                {
                    this.Command.InsertBleachROI();
                }

                // Scaling is pushed into the layers before their data is refreshed from the view's
                // current image accessor.
                GraphicsHelper.UpdateScaling(this.Layers, imageDocument.Metadata.Scaling);

                GraphicsHelper.UpdateDataFrom(this.Layers, this.View.CurrentImageAccessor);

                isReadyForMeasurement = true;
            }
        }

        /// <summary>
        /// Writes the backing fields directly instead of going through the properties, then
        /// rebuilds each choice list. The only property set here is FontFamily, which is left null
        /// at this point and then receives the first system font. The data-source lists are filled
        /// only while they are empty.
        /// </summary>
        public void Initialize()
        {
            layers = null;
            layersSource = GraphicLayersSource.ImageMetadata;


            activeLayer = null;

            activeElement = null;
            selectedElements = new GraphicElementCollection();
            nextNewShapeCategory = null;

            visibility = Visibility.Visible;
            category = null;
            bleachUsage = false;
            scanUsage = false;
            // Standard .NET numeric format: two decimals with group separators. For example,
            // 1234.5 shows as "1,234.50" under an English or invariant culture.
            numberFormat = "N2";


            background = Brushes.Transparent;
            fill = Brushes.White;
            foreground = Brushes.Red;
            fontSize = 10.0d;
            newElementColor = Brushes.Red;
            fontStretch = FontStretches.Normal;
            fontWeight = FontWeights.Normal;
            fontStyle = FontStyles.Normal;
            fontFamily = null;
            stroke = Brushes.Black;
            strokeThickness = 1.0d;
            dataSource = string.Empty;

            readOnly = false;
            text = null;
            opacity = 1.0d;
            shaderOpacity = 1.0d;
            horizontalAlignment = HorizontalAlignment.Left;
            verticalAlignment = VerticalAlignment.Top;

            fillStyle = FillStyle.Solid;
            borderEffect = BorderEffect.None;
            lineDrawStyle = LineDrawStyle.Solid;
            lineEndStyle = LineEndingsStyle.Flat;
            lineBeginStyle = LineEndingsStyle.Flat;

            backgroundListItem = new MetadataListItem();
            fillListItem = new MetadataListItem();
            foregroundListItem = new MetadataListItem();
            strokeListItem = new MetadataListItem();
            fontFamilyListItem = new MetadataListItem();
            fontStretchListItem = new MetadataListItem();
            fontStyleListItem = new MetadataListItem();
            fontWeightListItem = new MetadataListItem();
            fillStyleListItem = new MetadataListItem();
            lineBeginStyleListItem = new MetadataListItem();
            lineDrawStyleListItem = new MetadataListItem();
            lineEndStyleListItem = new MetadataListItem();
            borderEffectListItem = new MetadataListItem();
            verticalAlignmentListItem = new MetadataListItem();
            horizontalAlignmentListItem = new MetadataListItem();
            distributeListItem = new MetadataListItem();
            layerShapeCategoryDir = new Dictionary<string, MetadataListItemCollection>();
            availableShapeCategories = new StringCollection();

            lockSelectionPropertyUpdate = false;
            hasNone = false;
            hasLines = false;
            hasText = false;
            hasFill = false;
            multipleSelected = false;
            isGrouped = false;

            isShapeSelectionKept = false;
            isUnRedoEnabled = true;
            viewReference = null;
            autoMeasureElement = null;
            fixedLayers = null;
            variableLayers = null;
            graphicManipulator = null;
            isGraphicStateChangeRecordable = true;
            newGraphicElementDrawn = true;
            isAutoColor = false;
            frontViewLayer = null;
            changedElements = null;
            use = false;
            isActiveLayerAutomaticSet = true;

            this.fontFamilyListItems.Clear();
            // fontFamily was nulled above, so the FontFamily check succeeds only on the first
            // pass, and the default becomes whichever system family the enumeration yields first.
            foreach (FontFamily fontFamily in Fonts.SystemFontFamilies)
            {
                this.fontFamilyListItems.Add(new MetadataListItem(fontFamily, fontFamily.Source, fontFamily.Source, fontFamily));

                if (this.FontFamily == null)
                {
                    this.FontFamily = fontFamily;
                }
            }

            this.fontStretchListItems.Clear();
            // The stretch list and the weight list both begin with the shared indeterminateItem.
            // The style list built next does not.
            this.fontStretchListItems.Add(indeterminateItem);
            this.fontStretchListItems.Add(new MetadataListItem(FontStretches.Normal, "Normal", "OverlayFormatChooser_Normal"));
            this.fontStretchListItems.Add(new MetadataListItem(FontStretches.Medium, "Medium", "OverlayFormatChooser_Medium"));
            this.fontStretchListItems.Add(new MetadataListItem(FontStretches.Condensed, "Condensed", "OverlayFormatChooser_Condensed"));

            this.fontStyleListItems.Clear();
            this.fontStyleListItems.Add(new MetadataListItem(FontStyles.Normal, "Normal", "OverlayFormatChooser_Normal", FontStyles.Normal));
            this.fontStyleListItems.Add(new MetadataListItem(FontStyles.Italic, "Italic", "OverlayFormatChooser_Italic", FontStyles.Italic));
            this.fontStyleListItems.Add(new MetadataListItem(FontStyles.Oblique, "Oblique", "OverlayFormatChooser_Oblique", FontStyles.Oblique));

            this.fontWeightListItems.Clear();
            this.fontWeightListItems.Add(indeterminateItem);
            this.fontWeightListItems.Add(new MetadataListItem(FontWeights.Normal, "Normal", "OverlayFormatChooser_Normal"));
            this.fontWeightListItems.Add(new MetadataListItem(FontWeights.Light, "Light", "OverlayFormatChooser_Light"));
            this.fontWeightListItems.Add(new MetadataListItem(FontWeights.Bold, "Bold", "OverlayFormatChooser_Bold"));

            this.fillStyleListItems.Clear();
            // Each preview brush is built once here from the fill value set above (white) over
            // DarkGray. The previews are not rebuilt when fill changes later.
            this.fillStyleListItems.Add(new MetadataListItem(FillStyle.None, "None", "OverlayFormatChooser_None", FillBrush.Create(fill, Brushes.DarkGray, FillStyle.None)));
            this.fillStyleListItems.Add(new MetadataListItem(FillStyle.Solid, "Solid", "OverlayFormatChooser_Solid", FillBrush.Create(fill, Brushes.DarkGray, FillStyle.Solid)));
            this.fillStyleListItems.Add(new MetadataListItem(FillStyle.HorizontalLine, "Horizontal Line", "OverlayFormatChooser_HorizontalLine", FillBrush.Create(fill, Brushes.DarkGray, FillStyle.HorizontalLine)));
            this.fillStyleListItems.Add(new MetadataListItem(FillStyle.VerticalLine, "Vertical Line", "OverlayFormatChooser_VerticalLine", FillBrush.Create(fill, Brushes.DarkGray, FillStyle.VerticalLine)));
            this.fillStyleListItems.Add(new MetadataListItem(FillStyle.Cross, "Cross", "OverlayFormatChooser_Cross", FillBrush.Create(fill, Brushes.DarkGray, FillStyle.Cross)));
            this.fillStyleListItems.Add(new MetadataListItem(FillStyle.DiagonalCross, "Diagonal Cross", "OverlayFormatChooser_DiagonalCross", FillBrush.Create(fill, Brushes.DarkGray, FillStyle.DiagonalCross)));
            this.fillStyleListItems.Add(new MetadataListItem(FillStyle.DownwardsDiagonal, "Downwards Diagonal", "OverlayFormatChooser_DownwardsDiagonal", FillBrush.Create(fill, Brushes.DarkGray, FillStyle.DownwardsDiagonal)));
            this.fillStyleListItems.Add(new MetadataListItem(FillStyle.UpwardsDiagonal, "Upwards Diagonal", "OverlayFormatChooser_UpwardsDiagonal", FillBrush.Create(fill, Brushes.DarkGray, FillStyle.UpwardsDiagonal)));

            this.lineBeginStyleListItems.Clear();
            // The fourth argument is WPF path markup, where M moves and L draws a line. Begin
            // styles put their mark at x=0 and end styles put it at the right end. For example,
            // "M0,4 L8,4 M0,2 L0,6" draws a line from (0,4) to (8,4) plus a tick at x=0 from y=2
            // to y=6.
            this.lineBeginStyleListItems.Add(new MetadataListItem(LineEndingsStyle.Flat, "Flat", "OverlayFormatChooser_Flat", "M0,4 L6,4"));
            this.lineBeginStyleListItems.Add(new MetadataListItem(LineEndingsStyle.SmallBar, "SmallBar", "OverlayFormatChooser_SmallBar", "M0,4 L8,4 M0,2 L0,6"));
            this.lineBeginStyleListItems.Add(new MetadataListItem(LineEndingsStyle.LargeBar, "LargeBar", "OverlayFormatChooser_LargeBar", "M0,4 L8,4 M0,0 L0,8"));
            this.lineBeginStyleListItems.Add(new MetadataListItem(LineEndingsStyle.Arrow2Open, "Arrow Open", "OverlayFormatChooser_ArrowOpen", "M13,4 L0,4 M7,0 L0,4 M7,8 L0,4"));
            this.lineBeginStyleListItems.Add(new MetadataListItem(LineEndingsStyle.Arrow2Closed, "Arrow Closed", "OverlayFormatChooser_ArrowClosed", "M13,4 L7,4 M7,0 L0,4 L7,8 L7,0"));

            this.lineEndStyleListItems.Clear();
            this.lineEndStyleListItems.Add(new MetadataListItem(LineEndingsStyle.Flat, "Flat", "OverlayFormatChooser_Flat", "M0,4 L6,4"));
            this.lineEndStyleListItems.Add(new MetadataListItem(LineEndingsStyle.SmallBar, "SmallBar", "OverlayFormatChooser_SmallBar", "M0,4 L8,4 M8,2 L8,6"));
            this.lineEndStyleListItems.Add(new MetadataListItem(LineEndingsStyle.LargeBar, "LargeBar", "OverlayFormatChooser_LargeBar", "M0,4 L8,4 M8,0 L8,8"));
            this.lineEndStyleListItems.Add(new MetadataListItem(LineEndingsStyle.Arrow2Open, "Arrow Open", "OverlayFormatChooser_ArrowOpen", "M0,4 L13,4 M13,4 L6,0 M13,4 L6,8"));
            this.lineEndStyleListItems.Add(new MetadataListItem(LineEndingsStyle.Arrow2Closed, "Arrow Closed", "OverlayFormatChooser_ArrowClosed", "M0,4 L6,4 M6,0 L13,4 L6,8 L6,0"));

            this.lineDrawStyleListItems.Clear();
            this.lineDrawStyleListItems.Add(new MetadataListItem(LineDrawStyle.None, "None", "OverlayFormatChooser_None"));
            // None is always added. Solid, Dashed and Dotted are added only when a WPF Application
            // exists; without one the list holds just None.
            if (Application.Current != null)
            {
                // Invoke runs the dash-style lookups and the additions on the application's
                // dispatcher thread. It waits for them to finish, so the list is complete before
                // Initialize continues.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(() =>
                {
                    this.lineDrawStyleListItems.Add(new MetadataListItem(LineDrawStyle.Solid, "Solid", "OverlayFormatChooser_Solid", SharedResources.GetDashStyle(LineDrawStyle.Solid).Dashes));
                    this.lineDrawStyleListItems.Add(new MetadataListItem(LineDrawStyle.Dash, "Dashed", "OverlayFormatChooser_Dash", SharedResources.GetDashStyle(LineDrawStyle.Dash).Dashes));
                    this.lineDrawStyleListItems.Add(new MetadataListItem(LineDrawStyle.Dotted, "Dotted", "OverlayFormatChooser_Dotted", SharedResources.GetDashStyle(LineDrawStyle.Dotted).Dashes));
                }));
            }

            this.horizontalAlignmentListItems.Clear();
            this.horizontalAlignmentListItems.Add(new MetadataListItem(HorizontalAlignment.Left, "Left", "OverlayFormatChooser_Left"));
            this.horizontalAlignmentListItems.Add(new MetadataListItem(HorizontalAlignment.Center, "Center", "OverlayFormatChooser_Center"));
            this.horizontalAlignmentListItems.Add(new MetadataListItem(HorizontalAlignment.Right, "Right", "OverlayFormatChooser_Right"));

            this.verticalAlignmentListItems.Clear();
            // This list runs Center, Top, Bottom, while the horizontal list runs Left, Center,
            // Right. Anything that picks an item by position depends on these orders.
            this.verticalAlignmentListItems.Add(new MetadataListItem(VerticalAlignment.Center, "Center", "OverlayFormatChooser_Center"));
            this.verticalAlignmentListItems.Add(new MetadataListItem(VerticalAlignment.Top, "Top", "OverlayFormatChooser_Top"));
            this.verticalAlignmentListItems.Add(new MetadataListItem(VerticalAlignment.Bottom, "Bottom", "OverlayFormatChooser_Bottom"));

            this.distributeListItems.Clear();
            this.distributeListItems.Add(new MetadataListItem("Horizontal"));
            this.distributeListItems.Add(new MetadataListItem("Vertical"));

            // Unlike the lists above, this one is not cleared. It is replaced with the pool's
            // collection only while empty, so repeated Initialize calls keep whatever it already
            // holds.
            if (this.dataSourceListItems.Count == 0)
            {
                this.dataSourceListItems = MetadataPathPool.DataSourceItems;
            }

            if (this.frequentDataSourceListItems.Count == 0)
            {
                // Each frequent item is cloned, and Text and TextLocalizeId are then copied onto
                // the clone explicitly. The list always ends with a "..." entry followed by
                // indeterminateStringItem.
                foreach (MetadataListItem listItem in MetadataPathPool.FrequentDataSourceItems)
                {
                    var cloned = (MetadataListItem)listItem.Clone();
                    cloned.Text = listItem.Text;
                    cloned.TextLocalizeId = listItem.TextLocalizeId;

                    this.frequentDataSourceListItems.Add(cloned);
                }
                this.frequentDataSourceListItems.Add(new MetadataListItem("...", "..."));
                this.frequentDataSourceListItems.Add(indeterminateStringItem);
            }
        }

        /// <summary>
        /// Does nothing unless all three arguments are non-empty. The categories are kept per layer
        /// usage in LayerShapeCategoryDir. An item is skipped only when that usage's list already
        /// holds an item whose Value equals elementCategory. NextNewShapeCategoryListItems and
        /// AvailableShapeCategories are appended without any check, so the same category registered
        /// under two usages appears in them twice.
        /// </summary>
        public void AddShapeCategory(string graphicLayerUsage, string elementCategory, string elementName)
        {
            if (!string.IsNullOrEmpty(graphicLayerUsage) && !string.IsNullOrEmpty(elementCategory) && !string.IsNullOrEmpty(elementName))
            {
                var listItem = new MetadataListItem(elementCategory, elementName);
                // The first category for a usage creates that usage's list with the new item
                // already in it.
                if (!this.LayerShapeCategoryDir.ContainsKey(graphicLayerUsage))
                {
                    this.LayerShapeCategoryDir.Add(graphicLayerUsage, new MetadataListItemCollection()
                    {
                        listItem
                    });

                    this.NextNewShapeCategoryListItems.Add(listItem);
                    this.AvailableShapeCategories.Add(listItem.Value as string);
                }
                else
                {
                    var currentList = this.LayerShapeCategoryDir[graphicLayerUsage];
                    bool itemExist = false;
                    // Values are compared with the string == operator, which is ordinal and
                    // case-sensitive.
                    foreach (MetadataListItem item in currentList)
                    {
                        if ((string)item.Value == elementCategory)
                        {
                            itemExist = true;
                            break;
                        }
                    }

                    if (!itemExist)
                    {
                        currentList.Add(listItem);
                        this.NextNewShapeCategoryListItems.Add(listItem);
                        this.AvailableShapeCategories.Add(listItem.Value as string);
                    }
                }
            }
        }

        /// <summary>
        /// AddElementCore does the placement. When NewGraphicElementDrawn is true, the element is
        /// also copied to every following subset under the active layer's usage, so ActiveLayer
        /// must not be null in that case.
        /// </summary>
        public void AddElement(GraphicElement element)
        {
            this.AddElementCore(element);
            if (NewGraphicElementDrawn)
                this.SubsetOverlayViewModel.CopyElementToAllNextSubsets(element, true, this.ActiveLayer.Usage);
        }

        public void AddElement(GraphicElement element, ref System.Windows.Point startPoint)
        {
            // startPoint is passed by reference, so AddElementCore can change the caller's point.
            this.AddElementCore(element, ref startPoint);
            if (NewGraphicElementDrawn)
                this.SubsetOverlayViewModel.CopyElementToAllNextSubsets(element, true, this.ActiveLayer.Usage);
        }

        public void AddElement(GraphicElement element, string graphicLayerUsage)
        {
            // A null element is ignored.
            if (element != null)
            {
                // The active layer is used when its Usage contains the requested usage. Otherwise
                // the element goes to whatever layer EnsureLayer returns for that usage.
                // ActiveLayer is dereferenced without a check, so it must not be null.
                GraphicLayer layer = ActiveLayer.Usage.Contains(graphicLayerUsage) ? ActiveLayer
                                                                                   : Layers.EnsureLayer(graphicLayerUsage);

                layer.Elements.Add(element);

                // The copy to later subsets uses the requested usage, not the usage of the layer
                // that actually received the element.
                if (NewGraphicElementDrawn)
                    this.SubsetOverlayViewModel.CopyElementToAllNextSubsets(element, true, graphicLayerUsage);
            }
        }

        public void AddElement(GraphicElement element, GraphicLayerUsage graphicLayerUsage)
        {
            // ToString gives the enum member's name, so this behaves like the string overload
            // called with that name.
            this.AddElement(element, graphicLayerUsage.ToString());
        }

        public void AddElementInFixedLayer(GraphicElement element)
        {
            // Always adds to the first fixed layer, so FixedLayers must be non-null and hold at
            // least one layer.
            this.FixedLayers[0].Elements.Add(element);
        }

        public virtual void RemoveElement(GraphicElement element)
        {
            this.RemoveElementCore(element);
        }

        public void RemoveElement(GraphicElement element, string graphicLayerUsage)
        {
            // A null element, or a usage for which FindLayers returns null, does nothing.
            if (element != null)
            {
                GraphicLayerCollection usageHostLayers = Layers.FindLayers(graphicLayerUsage);

                if (usageHostLayers != null)
                {
                    // The element is removed from every layer found for the usage, not only the
                    // first one that holds it.
                    foreach (GraphicLayer layer in usageHostLayers)
                    {
                        if (layer.Elements.Contains(element))
                        {
                            layer.Elements.Remove(element);
                        }
                    }
                }
            }
        }

        public void RemoveElements(GraphicElementCollection elements)
        {
            this.RemoveElementsCore(elements);
        }

        public void RemoveElements(GraphicLayer hostLayer, GraphicElementCollection elements)
        {
            this.RemoveElementsCore(hostLayer, elements);
        }

        public void RemoveElement(GraphicElement element, GraphicLayerUsage graphicLayerUsage)
        {
            this.RemoveElement(element, graphicLayerUsage.ToString());
        }

        public void RemoveElementFromFixedLayer(GraphicElement element)
        {
            // FixedLayers is not null-checked here. The element leaves every fixed layer that
            // contains it.
            foreach (GraphicLayer layer in this.FixedLayers)
            {
                if (layer.Elements.Contains(element))
                {
                    layer.Elements.Remove(element);
                }
            }
        }

        /// <summary>
        /// Walks the layers in order and the elements within each layer in order, returning the
        /// first element whose Category equals the argument (ordinal, case-sensitive). A null
        /// category matches an element whose Category is null. Returns null when there is no match
        /// or no Layers.
        /// </summary>
        public GraphicElement FindFirstGraphicElement(string category)
        {
            if (this.Layers != null)
            {
                foreach (GraphicLayer layer in this.Layers)
                {
                    foreach (GraphicElement element in layer.Elements)
                    {
                        if (element.Category == category)
                        {
                            return element;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the same reference that was passed in when any layer holds it, and null
        /// otherwise, so the result works as a membership test. Layers with null Elements are
        /// skipped here, but the other searches do not skip them.
        /// </summary>
        public GraphicElement FindGraphicElement(GraphicElement element)
        {
            if (this.Layers != null)
            {
                foreach (GraphicLayer layer in this.Layers)
                {
                    if (layer.Elements != null && layer.Elements.Contains(element))
                    {
                        return element;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first element, in layer order and then element order, whose Name equals the
        /// argument exactly.
        /// </summary>
        public GraphicElement FindGraphicElement(string name)
        {
            if (this.Layers != null)
            {
                foreach (GraphicLayer layer in this.Layers)
                {
                    foreach (GraphicElement element in layer.Elements)
                    {
                        if (element.Name == name)
                        {
                            return element;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Finds next index in suffix of data source
        /// </summary>
        /// <param name="dataSource">is one of  ImageRelativeTime, ImageRelFocusPosition</param>
        public int FindNextDataSourceIndex(string dataSource)
        {
            // Only these two exact base names are handled; any other value returns 0. The result
            // is the largest numeric suffix found on any element's DataSource, plus one. Example:
            // "ImageRelativeTime1" and "ImageRelativeTime3" present gives 4, and none present
            // gives 1.
            if (dataSource == "ImageRelativeTime" || dataSource == "ImageRelFocusPosition")
            {
                int nextIndex = 0;
                if (this.Layers != null)
                {
                    foreach (GraphicLayer layer in this.Layers)
                    {
                        foreach (GraphicElement element in layer.Elements)
                        {
                            if (element.DataSource != null && element.DataSource.StartsWith(dataSource, StringComparison.Ordinal))
                            {
                                string indexString = element.DataSource.Substring(dataSource.Length);
                                // A DataSource equal to the bare base name has an empty suffix and
                                // is skipped. A suffix that is not an integer makes int.Parse
                                // throw.
                                if (!string.IsNullOrEmpty(indexString))
                                {
                                    int index = int.Parse(indexString, CultureInfo.InvariantCulture);
                                    // nextIndex starts at 0, so negative suffixes never raise it.
                                    if (index > nextIndex)
                                    {
                                        nextIndex = index;
                                    }
                                }
                            }
                        }
                    }
                }

                return nextIndex + 1;
            }

            return 0;
        }

        public void SetBaseToRelativeDataSource(string dataSource)
        {
            // The numeric suffix is carried over to the matching base name. For example,
            // "ImageRelativeTime2" calls SetImageBaseTime("ImageBaseTime2"). Because the suffix is
            // parsed to an int, "ImageRelativeTime02" also gives "ImageBaseTime2". Any other
            // prefix does nothing, and a null argument throws.
            if (dataSource.StartsWith("ImageRelativeTime", StringComparison.Ordinal))
            {
                ImageViewModel ivm = View;
                // The suffix is parsed before View is checked for null. A bare "ImageRelativeTime"
                // gives an empty string, which int.Parse rejects with an exception even when there
                // is no view.
                int dataSourceSuffix = int.Parse(dataSource.Substring("ImageRelativeTime".Length), CultureInfo.InvariantCulture);

                if (ivm != null)
                {
                    ivm.SetImageBaseTime("ImageBaseTime" + dataSourceSuffix);
                }
            }
            else if (dataSource.StartsWith("ImageRelFocusPosition", StringComparison.Ordinal))
            {
                ImageViewModel ivm = View;
                // Same mapping for focus: "ImageRelFocusPosition1" calls
                // SetImageBaseFocus("ImageBaseFocusPosition1").
                int dataSourceSuffix = int.Parse(dataSource.Substring("ImageRelFocusPosition".Length), CultureInfo.InvariantCulture);

                if (ivm != null)
                {
                    ivm.SetImageBaseFocus("ImageBaseFocusPosition" + dataSourceSuffix);
                }
            }
        }

        public GraphicElement FindGraphicElement(GraphicElement element, GraphicLayer layer)
        {
            // Only the given layer is searched. Layers must be non-null, but the layer is not
            // checked for membership in Layers.
            if (this.Layers != null && layer != null && layer.Elements != null && layer.Elements.Contains(element))
            {
                return element;
            }

            return null;
        }

        /// <summary>
        /// An element is selectable when some visible layer holds it and that layer lacks the
        /// Protected flag. When the active layer is chosen automatically, any such layer qualifies.
        /// Otherwise only the layer that activeLayer references does, and the loop keeps looking at
        /// the other layers until one qualifies.
        /// </summary>
        public bool IsElementSelectable(GraphicElement element)
        {
            if (this.Layers != null)
            {
                foreach (GraphicLayer layer in this.Layers)
                {
                    if (layer.Visibility == Visibility.Visible
                        && layer.Elements.Contains(element)
                        && (layer.LayerFlags & GraphicLayerFlags.Protected) == 0)
                    {
                        if (this.isActiveLayerAutomaticSet || !isActiveLayerAutomaticSet && this.activeLayer == layer)
                            return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true as soon as one element in the collection can change, not only when all of
        /// them can. A null or empty collection gives false.
        /// </summary>
        public bool CanElementsAttributeChange(GraphicElementCollection elements)
        {
            if (elements != null && elements.Count > 0)
            {
                foreach (GraphicElement element in elements)
                {
                    if (CanElementAttributeChange(element))
                        return true;
                }
            }
            return false;
        }
    }
}
