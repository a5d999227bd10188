/*
 * Supports the selection and styling side of a layer-based editor view model. It expands a
 * selection to whole groups, copies the style values the selected shapes share into bindable
 * properties, and writes panel edits back into the selection. ResyncPropertiesFromSelection reads
 * every selected element and gives each panel property either the common value or an indeterminate
 * marker, adding or removing marker entries in the matching list items. Edits go the other way
 * through OnSelectionPropertyChanged, which writes into the selection unless
 * lockSelectionPropertyUpdate is set and then raises change notification. Other helpers pick the
 * active layer by usage, combine fixed layers with others, lock all shapes, gate tools by tool
 * lists and licence, and merge measurement refreshes into one idle-time dispatcher call.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.GUI.Windows;
using CyriTix;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;
using System.Windows.Threading;
using System.Collections.Specialized;

namespace Zenlelio.Micro.ViewModels
{
    /// <summary>
    /// Layer-based viewmodel for experiments and other applications.
    /// </summary>
    public partial class LayersViewModel : ExtendedViewModelBase, IFontSelectorData
    {
        #region Private Methods

        /// <summary>
        /// Expands a selection so that each grouped element brings in the rest of its group. Group
        /// members are taken only from the first layer in Layers that holds any of the given
        /// elements, so a group is completed only within that layer. The method returns the input
        /// unchanged when it is null or empty, and null when no layer holds any of the elements.
        /// Otherwise it returns a new collection without duplicates. Example: selecting one shape
        /// with GroupId 3, in a layer whose shapes have GroupIds 3, 3 and -1, returns the two
        /// shapes with GroupId 3.
        /// </summary>
        private GraphicElementCollection FindGroupedElements(GraphicElementCollection elements)
        {
            if (elements == null || elements.Count < 1)
                return elements;

            GraphicLayer hitLayer = null;
            foreach (GraphicLayer layer in Layers)
            {
                foreach (GraphicElement element in elements)
                {
                    if (layer.Elements.Contains(element))
                    {
                        hitLayer = layer;
                        break;
                    }
                }
                // The inner break only leaves the element loop, so this second break is needed to
                // keep the first matching layer rather than a later one.
                if (hitLayer != null)
                    break;
            }

            if (hitLayer == null)
                return null;

            GraphicElementCollection selectElements = new GraphicElementCollection();
            List<int> groupIds = new List<int>();
            foreach (GraphicElement element in elements)
            {
                // A negative GroupId marks an ungrouped element, which is added by itself and
                // skips the group search.
                if (element.GroupId < 0 && !selectElements.Contains(element))
                {
                    selectElements.Add(element);
                    continue;
                }
                if (!groupIds.Contains(element.GroupId))
                    groupIds.Add(element.GroupId);
                // Scans the hit layer for every element that shares this GroupId. The Contains
                // check adds each element once, even when several selected elements belong to the
                // same group. A grouped element is added only through this scan, so it appears in
                // the result only if it is in the hit layer.
                foreach (GraphicElement tempElement in hitLayer.Elements)
                {
                    if (tempElement.GroupId == element.GroupId && !selectElements.Contains(tempElement))
                    {
                        selectElements.Add(tempElement);
                    }
                }
            }
            return selectElements;
        }

        /// <summary>
        /// A null EnabledTools means no restriction, so every category is enabled. Otherwise the
        /// category is wrapped in pipe characters before the lookup, so Text is searched for as
        /// |Text|.
        /// </summary>
        private bool ViewEnabledToolsContains(string category)
        {
            return View.EnabledTools == null || View.EnabledTools.Contains("|" + category + "|");
        }

        /// <summary>
        /// Follows the same rule as ViewEnabledToolsContains, applied to VisibleTools: a null list
        /// makes every category visible.
        /// </summary>
        private bool ViewVisibleToolsContains(string category)
        {
            return View.VisibleTools == null || View.VisibleTools.Contains("|" + category + "|");
        }

        /// <summary>
        /// The index runs from 1 through 7. Raising both names for each index keeps a bound
        /// button's content and its enabled state in step.
        /// </summary>
        private void UpdateCustomGraphicsToolbar()
        {
            // There are hard coded 7 custom graphics toolbar buttons.
            for (int i = 1; i < 8; i++)
            {
                this.OnPropertyChanged("CustomGraphics" + i);
                this.OnPropertyChanged("CustomGraphics" + i + "Enable");
            }
        }

        /// <summary>
        /// Blocks a category only when all four conditions hold: an application context exists, the
        /// measurement licence is not enabled, the category is listed in MeasurementModuleGraphics,
        /// and the active layer's usage is Measurement. If any one of them fails, the category
        /// stays available, for example when no layer is active or the active layer has another
        /// usage. The licence check therefore only restricts drawing on measurement layers.
        /// </summary>
        private bool IsMeasurementCategoryAvailable(string category)
        {
            if (Zenlelio.Micro.Application.ApplicationContext.Current != null &&
               !ZENLicensor.Instance.IsEnabledMeasurement &&
               MeasurementModuleGraphics.Contains(category) &&
               activeLayer != null && activeLayer.Usage == GraphicLayerUsage.Measurement.ToString())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Merges repeated requests into one. The first call made while nothing is pending queues
        /// one update and sets updateMeasurementPending. Later calls return at once until that
        /// update has run. Nothing is queued while View is null or isReadyForMeasurement is false.
        /// </summary>
        private void StartUpdateDataBoundElementsAndMeasurementOnIdle()
        {
            if (View == null || !isReadyForMeasurement)
                return;

            if (!updateMeasurementPending)
            {
                updateMeasurementPending = true;
                // The work is queued on the calling thread's dispatcher at ApplicationIdle
                // priority, so it runs only after pending input and rendering work. A burst of
                // edits therefore leads to a single refresh of data-bound elements.
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new ThreadStart(() =>
                {
                    // View is checked again because it may have been cleared between scheduling
                    // and the idle callback. The pending flag is reset in either case, so later
                    // calls can schedule again.
                    if (View != null)
                        this.overlayCommand.UpdateDataBoundElements(View.CurrentImageAccessor);
                    this.updateMeasurementPending = false;
                }));
            }
        }

        /// <summary>
        /// Sets IsProtected to the given value on every element of every layer. A null result from
        /// GetAllElements leaves nothing to change.
        /// </summary>
        private void LockGraphicElements(bool locked)
        {
            List<GraphicElement> allElements = Layers.GetAllElements();
            if (allElements == null)
                return;

            foreach (GraphicElement element in allElements)
            {
                element.IsProtected = locked;
            }
        }

        #region Selection, Active Layer and Property Update

        /// <summary>
        /// Null or empty names are ignored. The selection is written before the notification is
        /// raised, unless UpdatePropertyInSelection skips the write.
        /// </summary>
        private void OnSelectionPropertyChanged(string name)
        {
            if (!string.IsNullOrEmpty(name))
            {
                UpdatePropertyInSelection(name);
                this.OnPropertyChanged(name);
            }
        }

        /// <summary>
        /// Only the property name is passed to Command.ChangeSelectionProperty, together with the
        /// selection. Nothing is written while lockSelectionPropertyUpdate is set or when
        /// SelectedElements is null.
        /// </summary>
        private void UpdatePropertyInSelection(string name)
        {
            if (string.IsNullOrEmpty(name))
                return;

            if (lockSelectionPropertyUpdate)
                return;

            if (this.SelectedElements != null)
            {
                // Update property in selected elements
                Command.ChangeSelectionProperty(this.SelectedElements, name);
            }
        }

        /// <summary>
        /// Uses the current selection and the IsActiveLayerAutomaticSet setting, so callers pass no
        /// arguments.
        /// </summary>
        private void SetActiveLayerFromSelection()
        {
            SetActiveLayerFromSelection(SelectedElements, IsActiveLayerAutomaticSet);
        }

        /// <summary>
        /// Copies a selection's shared values into the panel properties. Each property of the
        /// second and later elements is compared with the first element, and the common value is
        /// kept when all agree. When any element differs, a marker is used instead: Transparent for
        /// brushes, double.Epsilon for sizes, thickness and opacity, false for flags, null for
        /// StrokeZoomWithImage, and an indeterminate entry for list choices.
        /// </summary>
        private void ResyncPropertiesFromSelection(GraphicElementCollection collection)
        {
            int count = 0;
            // count is assigned inside the condition only when collection is not null. Every loop
            // below runs from 1 up to this count.
            if (collection == null || ((count = collection.Count) < 1))
            {
                // With nothing selected, only HasNone stays true among the capability flags. The
                // unit and geometry properties are notified again so their displays refresh, and
                // MultipleSelected is cleared before the early return.
                HasNone = true;
                HasLines = false;
                HasText = false;
                HasFill = false;
                HasLineBegin = false;
                HasLineEnd = false;
                //reset UI units
                OnPropertyChanged("ScaleUnit");
                OnPropertyChanged("ActiveCenterX");
                OnPropertyChanged("ActiveCenterY");
                OnPropertyChanged("ActiveWidth");
                OnPropertyChanged("ActiveHeight");
                OnPropertyChanged("ActiveRotation");
                OnPropertyChanged("ActiveFieldsEnable");
                OnPropertyChanged("ActiveRotationFieldEnable");
                MultipleSelected = false;
                return;
            }
            GraphicElement first = collection[0];
            MetadataListItem item;
            bool notsame = false;
            // Data sources are compared in the form returned by GetDataSourceWithoutIndex, and
            // that same form is what DataSource receives.
            string dataSource = GetDataSourceWithoutIndex(first.DataSource);
            for (int i = 1; i < count; i++)
            {
                if (GetDataSourceWithoutIndex(collection[i].DataSource) != dataSource)
                {
                    notsame = true;
                    break;
                }
            }
            if (!notsame)
            {
                // A shared data source that is not yet in FrequentDataSourceListItems is added to
                // it. The item is taken from DataSourceListItems when found there, or else wrapped
                // in a new MetadataListItem. Empty sources and CustomFrequentAnnotation are never
                // added.
                if (!string.IsNullOrEmpty(dataSource) && dataSource != "CustomFrequentAnnotation")
                {
                    item = FrequentDataSourceListItems.GetAtValue(dataSource);
                    if (item == null)
                    {
                        item = DataSourceListItems.GetAtValue(dataSource);
                        if (item == null)
                            item = new MetadataListItem(dataSource);
                        FrequentDataSourceListItems.Add(item);
                    }
                }
                DataSource = dataSource;
                // DataSourceFormat is taken from the first element only and is not compared across
                // the selection.
                DataSourceFormat = first.DataSourceFormat;
            }
            else
            {
                // Mixed data sources set both DataSource and DataSourceFormat to empty strings.
                DataSource = string.Empty;
                DataSourceFormat = string.Empty;
            }

            notsame = false;
            //Fill
            for (int i = 1; i < count; i++)
            {
                // Two brushes count as equal when they are the same instance, or when
                // PropertyConverter.GetInvariantStringFromBrush gives the same string for both.
                // Distinct brush objects therefore match when their invariant strings agree.
                if (!ReferenceEquals(collection[i].Fill, first.Fill) && PropertyConverter.GetInvariantStringFromBrush(collection[i].Fill) != PropertyConverter.GetInvariantStringFromBrush(first.Fill))
                {
                    notsame = true;
                    break;
                }
            }
            if (!notsame)
                this.Fill = first.Fill;
            else
                this.Fill = Brushes.Transparent;

            //FillStyle
            notsame = false;
            item = null;
            for (int i = 1; i < count; i++)
            {
                if (collection[i].FillStyle != first.FillStyle)
                {
                    notsame = true;
                    break;
                }
            }
            if (!notsame)
            {
                // When the selection agrees, any indeterminate entry left over from an earlier
                // mixed selection is removed before the value is looked up.
                if (this.FillStyleListItems.Contains(indeterminateStringItem))
                {
                    this.FillStyleListItems.Remove(indeterminateStringItem);
                }
                item = FillStyleListItems.GetAtValue(first.FillStyle);
            }
            // The indeterminate entry is also used when GetAtValue finds no list entry for the
            // shared value. It is inserted at index 0, and the Contains check keeps it from being
            // added twice.
            if (notsame || item == null)
            {
                if (!this.FillStyleListItems.Contains(indeterminateStringItem))
                {
                    // Add indeterminate
                    this.FillStyleListItems.Insert(0, indeterminateStringItem);
                }
                item = indeterminateStringItem;
            }
            FillStyleListItem = item;

            //FontFamily
            notsame = false;
            item = null;
            for (int i = 1; i < count; i++)
            {
                // Font families are compared by reference only, without the string comparison used
                // for brushes.
                if (!ReferenceEquals(collection[i].FontFamily, first.FontFamily))
                {
                    notsame = true;
                    break;
                }
            }
            if (!notsame)
            {
                if (this.FontFamilyListItems.Contains(indeterminateStringItem))
                {
                    this.FontFamilyListItems.Remove(indeterminateStringItem);
                }
                item = FontFamilyListItems.GetAtValue(first.FontFamily);
            }
            if (notsame || item == null)
            {
                if (!this.FontFamilyListItems.Contains(indeterminateStringItem))
                {
                    // Add indeterminate
                    this.FontFamilyListItems.Insert(0, indeterminateStringItem);
                }
                item = indeterminateStringItem;
            }
            FontFamilyListItem = item;

            //FontSize
            item = null;
            notsame = false;
            for (int i = 1; i < count; i++)
            {
                if (collection[i].FontSize != first.FontSize)
                {
                    notsame = true;
                    break;
                }
            }
            if (!notsame)
            {
                this.FontSize = first.FontSize;
            }
            else
            {
                // double.Epsilon, the smallest positive double, marks a mixed font size. The same
                // marker is used for Opacity and StrokeThickness below.
                this.FontSize = double.Epsilon;
            }

            //FontStretch
            notsame = false;
            item = null;
            for (int i = 1; i < count; i++)
            {
                if (collection[i].FontStretch != first.FontStretch)
                {
                    notsame = true;
                    break;
                }
            }
            if (!notsame)
            {
                // For font stretch, indeterminateItem is only assigned. Unlike the font style list
                // below, FontStretchListItems is neither given the marker entry nor stripped of
                // it.
                item = FontStretchListItems.GetAtValue(first.FontStretch);
            }
            if (notsame || item == null)
            {
                item = indeterminateItem;
            }
            FontStretchListItem = item;

            //FontStyle
            notsame = false;
            item = null;
            for (int i = 1; i < count; i++)
            {
                if (collection[i].FontStyle != first.FontStyle)
                {
                    notsame = true;
                    break;
                }
            }
            if (!notsame)
            {
                // Font style uses indeterminateItem as its marker, not the indeterminateStringItem
                // used for fill, font family and line ends. The marker is removed here and
                // inserted below on the same terms.
                if (FontStyleListItems.Contains(indeterminateItem))
                {
                    FontStyleListItems.Remove(indeterminateItem);
                }
                item = FontStyleListItems.GetAtValue(first.FontStyle);
            }
            if (notsame || item == null)
            {
                if (!FontStyleListItems.Contains(indeterminateItem))
                {
                    FontStyleListItems.Insert(0, indeterminateItem);
                }
                item = indeterminateItem;
            }
            FontStyleListItem = item;

            //FontWeight
            notsame = false;
            item = null;
            for (int i = 1; i < count; i++)
            {
                if (collection[i].FontWeight != first.FontWeight)
                {
                    notsame = true;
                    break;
                }
            }
            if (!notsame)
            {
                // As with stretch, font weight assigns indeterminateItem without editing
                // FontWeightListItems.
                item = FontWeightListItems.GetAtValue(first.FontWeight);
            }
            if (notsame || item == null)
            {
                item = indeterminateItem;
            }
            FontWeightListItem = item;

            //Foreground
            notsame = false;
            for (int i = 1; i < count; i++)
            {
                // Foreground uses the same instance-or-invariant-string comparison as Fill, and
                // shows Transparent when mixed.
                if (!ReferenceEquals(collection[i].Foreground, first.Foreground) && PropertyConverter.GetInvariantStringFromBrush(collection[i].Foreground) != PropertyConverter.GetInvariantStringFromBrush(first.Foreground))
                {
                    notsame = true;
                    break;
                }
            }
            if (!notsame)
                this.Foreground = first.Foreground;
            else
                this.Foreground = Brushes.Transparent;

            //IsFontUnderline
            notsame = false;
            for (int i = 1; i < count; i++)
            {
                if (collection[i].IsFontUnderline != first.IsFontUnderline)
                {
                    notsame = true;
                    break;
                }
            }
            // Underline, uppercase and strikethrough all show false when mixed. A mixed selection
            // then looks the same as one where the flag is off on every element.
            if (!notsame)
                this.IsFontUnderline = first.IsFontUnderline;
            else
                this.IsFontUnderline = false;

            //IsFontUppercase
            notsame = false;
            for (int i = 1; i < count; i++)
            {
                if (collection[i].IsFontUppercase != first.IsFontUppercase)
                {
                    notsame = true;
                    break;
                }
            }
            if (!notsame)
                this.IsFontUppercase = first.IsFontUppercase;
            else
                this.IsFontUppercase = false;

            //HorizontalAlignment
            notsame = false;
            item = null;
            bool isTextAlignmentCaseChecked = false;
            // Alignment depends on how the Annotation text is placed. If the first element has no
            // Annotation text, or its text is placed by Bounds, the HorizontalAlignment values are
            // compared. Otherwise only the position types are compared, and the selection counts
            // as mixed as soon as another element lacks Annotation text or uses Bounds.
            GraphicElementText firstGraphicTextElement = first.TextCollection.GetTextElement("Annotation");
            if (firstGraphicTextElement == null || firstGraphicTextElement.PositionType == GraphicElementText.TextPositionType.Bounds)
            {
                for (int i = 1; i < count; i++)
                {
                    if (collection[i].HorizontalAlignment != first.HorizontalAlignment)
                    {
                        notsame = true;
                        break;
                    }
                }
            }
            else
            {
                isTextAlignmentCaseChecked = true;
                for (int i = 1; i < count; i++)
                {
                    GraphicElementText otherTextElement = collection[i].TextCollection.GetTextElement("Annotation");
                    if (otherTextElement == null || otherTextElement.PositionType == GraphicElementText.TextPositionType.Bounds)
                    {
                        notsame = true;
                        break;
                    }
                }
            }
            if (!notsame)
            {
                if (HorizontalAlignmentListItems.Contains(indeterminateItem))
                {
                    HorizontalAlignmentListItems.Remove(indeterminateItem);
                }
                // When every element places its Annotation text other than by Bounds,
                // indeterminateStringNoneItem is shown at index 0 instead of an alignment value.
                // Example: two shapes with such placement select that item. If the second shape
                // used Bounds instead, indeterminateItem would be chosen below.
                if (!isTextAlignmentCaseChecked)
                {
                    if (HorizontalAlignmentListItems.Contains(indeterminateStringNoneItem))
                    {
                        HorizontalAlignmentListItems.Remove(indeterminateStringNoneItem);
                    }
                    item = HorizontalAlignmentListItems.GetAtValue(first.HorizontalAlignment);
                }
                else
                {
                    if (!HorizontalAlignmentListItems.Contains(indeterminateStringNoneItem))
                    {
                        HorizontalAlignmentListItems.Insert(0, indeterminateStringNoneItem);
                    }
                    item = indeterminateStringNoneItem;
                }
            }
            // The mixed case keeps only indeterminateItem in the list and removes the none entry.
            // Both branches together ensure the two markers are never in the list at the same
            // time.
            if (notsame || item == null)
            {
                if (!HorizontalAlignmentListItems.Contains(indeterminateItem))
                {
                    HorizontalAlignmentListItems.Insert(0, indeterminateItem);
                }
                if (HorizontalAlignmentListItems.Contains(indeterminateStringNoneItem))
                {
                    HorizontalAlignmentListItems.Remove(indeterminateStringNoneItem);
                }
                item = indeterminateItem;
            }
            HorizontalAlignmentListItem = item;

            //LineBeginStyle
            notsame = false;
            item = null;
            for (int i = 1; i < count; i++)
            {
                if (collection[i].LineBeginStyle != first.LineBeginStyle)
                {
                    notsame = true;
                    break;
                }
            }
            if (!notsame)
            {
                if (this.LineBeginStyleListItems.Contains(indeterminateStringItem))
                {
                    this.LineBeginStyleListItems.Remove(indeterminateStringItem);
                }
                item = LineBeginStyleListItems.GetAtValue(first.LineBeginStyle);
            }
            if (notsame || item == null)
            {
                if (!this.LineBeginStyleListItems.Contains(indeterminateStringItem))
                {
                    // Add indeterminate
                    this.LineBeginStyleListItems.Insert(0, indeterminateStringItem);
                }
                item = indeterminateStringItem;
            }
            LineBeginStyleListItem = item;

            //LineDrawStyle
            notsame = false;
            item = null;
            for (int i = 1; i < count; i++)
            {
                if (collection[i].LineDrawStyle != first.LineDrawStyle)
                {
                    notsame = true;
                    break;
                }
            }
            if (!notsame)
            {
                // LineDrawStyle has its own indeterminateLineDrawStyleItem. That marker is added
                // to and removed from lineDrawStyleListItems, while the value lookup goes through
                // LineDrawStyleListItems.
                if (lineDrawStyleListItems.Contains(indeterminateLineDrawStyleItem))
                {
                    lineDrawStyleListItems.Remove(indeterminateLineDrawStyleItem);
                }
                item = LineDrawStyleListItems.GetAtValue(first.LineDrawStyle);
            }
            if (notsame || item == null)
            {
                if (!lineDrawStyleListItems.Contains(indeterminateLineDrawStyleItem))
                {
                    lineDrawStyleListItems.Insert(0, indeterminateLineDrawStyleItem);
                }
                item = indeterminateLineDrawStyleItem;
            }
            LineDrawStyleListItem = item;
            //LineEndStyle
            notsame = false;
            item = null;
            for (int i = 1; i < count; i++)
            {
                if (collection[i].LineEndStyle != first.LineEndStyle)
                {
                    notsame = true;
                    break;
                }
            }
            if (!notsame)
            {
                if (this.LineEndStyleListItems.Contains(indeterminateStringItem))
                {
                    this.LineEndStyleListItems.Remove(indeterminateStringItem);
                }
                item = LineEndStyleListItems.GetAtValue(first.LineEndStyle);
            }
            if (notsame || item == null)
            {
                if (!this.LineEndStyleListItems.Contains(indeterminateStringItem))
                {
                    // Add indeterminate
                    this.LineEndStyleListItems.Insert(0, indeterminateStringItem);
                }
                item = indeterminateStringItem;
            }
            LineEndStyleListItem = item;

            //Opacity
            notsame = false;
            for (int i = 1; i < count; i++)
            {
                if (collection[i].Opacity != first.Opacity)
                {
                    notsame = true;
                    break;
                }
            }
            if (!notsame)
            {
                this.Opacity = first.Opacity;
            }
            else
            {
                // A mixed opacity uses the double.Epsilon marker, as font size does.
                this.Opacity = double.Epsilon;
            }
            // IsFontStrikethrough
            notsame = false;
            for (int i = 1; i < count; i++)
            {
                if (collection[i].IsFontStrikethrough != first.IsFontStrikethrough)
                {
                    notsame = true;
                    break;
                }
            }
            if (!notsame)
                this.IsFontStrikethrough = first.IsFontStrikethrough;
            else
                this.IsFontStrikethrough = false;

            //Stroke
            notsame = false;
            for (int i = 1; i < count; i++)
            {
                if (!ReferenceEquals(collection[i].Stroke, first.Stroke) && PropertyConverter.GetInvariantStringFromBrush(collection[i].Stroke) != PropertyConverter.GetInvariantStringFromBrush(first.Stroke))
                {
                    notsame = true;
                    break;
                }
            }
            if (!notsame)
                this.Stroke = first.Stroke;
            else
                this.Stroke = Brushes.Transparent;

            //StrokeThickness
            notsame = false;
            for (int i = 1; i < count; i++)
            {
                if (collection[i].StrokeThickness != first.StrokeThickness)
                {
                    notsame = true;
                    break;
                }
            }
            if (!notsame)
            {
                this.StrokeThickness = first.StrokeThickness;
            }
            else
            {
                this.StrokeThickness = double.Epsilon;
            }

            //StrokeZoomWithImage
            notsame = false;
            for (int i = 1; i < count; i++)
            {
                if (collection[i].StrokeZoomWithImage != first.StrokeZoomWithImage)
                {
                    notsame = true;
                    break;
                }
            }
            if (!notsame)
            {
                this.StrokeZoomWithImage = first.StrokeZoomWithImage;
            }
            else
            {
                // StrokeZoomWithImage is set to null, not false, when the elements differ.
                this.StrokeZoomWithImage = null;
            }

            //VerticalAlignment
            notsame = false;
            item = null;
            isTextAlignmentCaseChecked = false;
            // Vertical alignment repeats the horizontal rules. The first element's Annotation text
            // decides whether values or position types are compared, and the same markers are
            // chosen.
            firstGraphicTextElement = first.TextCollection.GetTextElement("Annotation");
            if (firstGraphicTextElement == null || firstGraphicTextElement.PositionType == GraphicElementText.TextPositionType.Bounds)
            {
                for (int i = 1; i < count; i++)
                {
                    if (collection[i].VerticalAlignment != first.VerticalAlignment)
                    {
                        notsame = true;
                        break;
                    }
                }
            }
            else
            {
                isTextAlignmentCaseChecked = true;
                for (int i = 1; i < count; i++)
                {
                    GraphicElementText otherTextElement = collection[i].TextCollection.GetTextElement("Annotation");
                    if (otherTextElement == null || otherTextElement.PositionType == GraphicElementText.TextPositionType.Bounds)
                    {
                        notsame = true;
                        break;
                    }
                }
            }
            if (!notsame)
            {
                if (VerticalAlignmentListItems.Contains(indeterminateItem))
                {
                    VerticalAlignmentListItems.Remove(indeterminateItem);
                }
                if (!isTextAlignmentCaseChecked)
                {
                    if (VerticalAlignmentListItems.Contains(indeterminateStringNoneItem))
                    {
                        VerticalAlignmentListItems.Remove(indeterminateStringNoneItem);
                    }
                    item = VerticalAlignmentListItems.GetAtValue(first.VerticalAlignment);
                }
                else
                {
                    if (!VerticalAlignmentListItems.Contains(indeterminateStringNoneItem))
                    {
                        VerticalAlignmentListItems.Insert(0, indeterminateStringNoneItem);
                    }
                    item = indeterminateStringNoneItem;
                }
            }
            if (notsame || item == null)
            {
                if (!VerticalAlignmentListItems.Contains(indeterminateItem))
                {
                    VerticalAlignmentListItems.Insert(0, indeterminateItem);
                }
                if (VerticalAlignmentListItems.Contains(indeterminateStringNoneItem))
                {
                    VerticalAlignmentListItems.Remove(indeterminateStringNoneItem);
                }
                item = indeterminateItem;
            }
            VerticalAlignmentListItem = item;

            //Visibility
            Visibility = first.Visibility;


            // Visibility above is copied from the first element without comparison. Each
            // capability flag below is an OR over all selected elements, and hasNone only holds
            // the running result. Example: if only the second of three elements has HasFill in its
            // Metadata, HasFill becomes true.
            bool hasNone = first.Metadata.HasLines;
            for (int i = 1; i < count; i++)
            {
                hasNone |= collection[i].Metadata.HasLines;
            }
            HasLines = hasNone;

            hasNone = first.Metadata.HasLineBegin;
            for (int i = 1; i < count; i++)
            {
                hasNone |= collection[i].Metadata.HasLineBegin;
            }
            HasLineBegin = hasNone;

            hasNone = first.Metadata.HasLineEnd;
            for (int i = 1; i < count; i++)
            {
                hasNone |= collection[i].Metadata.HasLineEnd;
            }
            HasLineEnd = hasNone;

            hasNone = first.Metadata.HasText;
            for (int i = 1; i < count; i++)
            {
                hasNone |= collection[i].Metadata.HasText;
            }
            HasText = hasNone;

            // HasAnnotation is gathered like the other flags but is not part of the HasNone test
            // below.
            hasNone = first.Metadata.HasAnnotation;
            for (int i = 1; i < count; i++)
            {
                hasNone |= collection[i].Metadata.HasAnnotation;
            }
            HasAnnotation = hasNone;

            hasNone = first.Metadata.HasFill;
            for (int i = 1; i < count; i++)
            {
                hasNone |= collection[i].Metadata.HasFill;
            }
            HasFill = hasNone;

            //reset UI units
            OnPropertyChanged("ScaleUnit");
            OnPropertyChanged("ActiveCenterX");
            OnPropertyChanged("ActiveCenterY");
            OnPropertyChanged("ActiveWidth");
            OnPropertyChanged("ActiveHeight");
            OnPropertyChanged("ActiveRotation");
            OnPropertyChanged("ActiveFieldsEnable");
            OnPropertyChanged("ActiveRotationFieldEnable");
            // HasNone is true only when no element reports lines, line begins, line ends, text or
            // fill.
            HasNone = !(HasLines || HasLineBegin || HasLineEnd || HasText || HasFill);
            // The test reads SelectedElements rather than the collection passed in, and clears
            // MultipleSelected when a single element is selected.
            MultipleSelected = SelectedElements.Count > 1;
        }

        /// <summary>
        /// Sets ActiveLayer to the layer that Layers.EnsureLayer returns for the given usage.
        /// Nothing happens when automatic setting is off, or when the current active layer already
        /// has that usage, so ActiveLayer is not reassigned needlessly.
        /// </summary>
        private void SetActiveLayer(string usage, bool isActiveLayerAutomaticSet)
        {
            if (!isActiveLayerAutomaticSet)
                return;

            if (ActiveLayer != null && ActiveLayer.Usage == usage)
                return;

            ActiveLayer = Layers.EnsureLayer(usage);
        }

        /// <summary>
        /// Applies the usage as if automatic setting were on, so the layer switch is never skipped
        /// because of that setting.
        /// </summary>
        private void SetActiveLayer(string usage)
        {
            SetActiveLayer(usage, true);
        }

        /// <summary>
        /// Returns the FixedLayers instance itself when otherLayers is null, so a caller that
        /// changes the result changes FixedLayers. Otherwise it returns a new collection into which
        /// the fixed layers are merged first and the other layers second.
        /// </summary>
        private GraphicLayerCollection MergeWithFixedLayers(GraphicLayerCollection otherLayers)
        {
            if (otherLayers == null)
                return FixedLayers;
            GraphicLayerCollection returnLayers = new GraphicLayerCollection();
            returnLayers.Merge(FixedLayers);
            returnLayers.Merge(otherLayers);
            return returnLayers;
        }

        /// <summary>
        /// Ignores the change details and re-adjusts from the whole SelectedElements collection, so
        /// additions, removals and resets are all handled the same way.
        /// </summary>
        private void OnSelectedElementsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            AdjustSelectedElements(SelectedElements);
        }

        #endregion

        #endregion
    }
}
