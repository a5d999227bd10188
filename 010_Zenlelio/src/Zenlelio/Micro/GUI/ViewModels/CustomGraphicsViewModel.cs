/*
 * Backs the window where users build a palette of custom graphic tools, and the format window that
 * edits one tool's lines, fill, font and alignment. Two source lists, built-in tools and frequent
 * annotations, are built lazily from fixed name lists. Each entry comes from a matching stored
 * default in the configuration, or is freshly created when none matches. The palette view comes
 * from the active layer's CustomGraphics, while copy, delete and reorder act on the
 * configuration's UserGraphics collection. Commands read their selection from shared default
 * collection views. Opening the format window points ActiveCustomElement at the chosen element,
 * and every formatting property reads and writes that one element until the window closes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Xml.Serialization;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Resources;
using System.IO;
using System.ComponentModel;
using Microsoft.Win32;
using System.Windows.Threading;
using System.Windows.Controls;
using Zenlelio.Micro.ViewModels;
using Zenlelio.Micro.Application;
using System.Windows.Media;
using System.Windows.Data;
using System.Windows;

namespace Zenlelio.Micro.GUI.ViewModels
{
	/// <summary>
	/// View model for the custom graphics and format windows. It also implements IFontSelectorData,
	/// so a font selector bound to it edits the font of the element being formatted.
	/// </summary>
	[DataContextEntry("CustomGraphicsViewModel")]
	public class CustomGraphicsViewModel : ViewModelBase, IFontSelectorData
	{
        /// <summary>
        /// Default view over CustomGraphics. Its CurrentItem and CurrentPosition are the palette
        /// selection used by the delete, move and format commands.
        /// </summary>
        private CollectionView customGraphicsCollectionView;
        /// <summary>
        /// Built lazily by the Graphics getter. The same instance is kept once created, so the view
        /// made in InitializeCollections stays attached when the list is cleared and refilled.
        /// </summary>
        private GraphicElementCollection graphics;
        /// <summary>
        /// Default view over Graphics. Its CurrentItem is the built-in tool used by copy, format
        /// and reset-selected, and its Filter is driven by FilterString.
        /// </summary>
        private CollectionView graphicsCollectionView;
        /// <summary>
        /// Built lazily by the FrequentAnnotations getter and, like graphics, kept as one instance
        /// across refills.
        /// </summary>
        private GraphicElementCollection frequentAnnotations;
        private CollectionView frequentAnnotationsCollectionView;
        private String filterString;
        private LayersViewModel activeLayer;
        private GraphicElement activeCustomElement;
        /// <summary>
        /// Fixed order of built-in tools. Each name is matched against stored defaults by Category
        /// or passed to GraphicElementManager.CreateInstance, and the Graphics list keeps this
        /// order.
        /// </summary>
        private String[] availableGraphics = new String[]
        {
			"RectRoiGraphics",
			"TextBoxGraphics",
			"ScaleBarGraphics",
			"LineGraphics",
			"ArrowGraphics",
			"RectangleGraphics",
			"CircleGraphics",
			"OpenBezierGraphics",
			"ProfileGraphics",
			"RectangleProfileGraphics",
			"LengthGraphics",
			"DistanceGraphics",
			"BezierGraphics",
			"ActivePolylineGraphics",
			"PolylineGraphics",
			"CaliperGraphics",
			"MultiDistanceGraphics",
			"MultiCalipersGraphics",
			"PolygonGraphics",
			"ActivePolygonGraphics",
            "MultiPolygonGraphics",
			"TiltRectangleGraphics",
			"InOutCircleGraphics",
			"OutInCircleGraphics",
			"PointsCircleGraphics",
			"ConnectedAngleGraphics",
			"DisconnectedAngleGraphics",
			"EventsGraphics",
			"MarkerGraphics",
			"PointsRelativeGraphics"
		};
        /// <summary>
        /// Each entry becomes the DataSource of one frequent-annotation element and the suffix of
        /// its "DataSource_" localization key.
        /// </summary>
        private String[] availableFrequentAnnotations = new String[]
        {
            "ImageRelativeTime",
            "AcquisitionTime",
            "ImageRelFocusPosition",
            "FocusPosition",
            "ExposureTime",
            "MultiChannelName",
            "other..."
        };
        /// <summary>
        /// These visibility flags raise no change notification, so the format methods set them
        /// before the format window is shown.
        /// </summary>
        private Boolean isSetAsDefaultButtonVisible = true;
        private Boolean isResetDefaultButtonVisible = true;
        private Boolean isOkButtonVisible = true;
        private Boolean isCancelButtonVisible = true;
        private Boolean isCancelFormatCustomGraphicButtonVisible = true;
        
        #region Construction
        /// <summary>
        /// Without a layer, CustomGraphics is null and Graphics is built empty, which is why the
        /// Can... properties check each view for null.
        /// </summary>
        public CustomGraphicsViewModel()
        {
            InitializeCollections();
        }
        public CustomGraphicsViewModel(LayersViewModel layer)
        {
            // The layer must be set before InitializeCollections, because the CustomGraphics and
            // Graphics getters only produce layer-based content once activeLayer is non-null.
            ActiveLayer = layer;
            InitializeCollections();
        }
        #endregion
		
        #region Properties
        public GraphicElementCollection CustomGraphics
        {
            get
            {
                if (this.activeLayer != null)
                    return this.activeLayer.CustomGraphics;
                else
                    return null;
            }
        }
        /// <summary>
        /// True only when the palette view exists and shows at least one element.
        /// </summary>
        public Boolean IsCustomGraphicsListSet
        {
            get { return customGraphicsCollectionView != null && customGraphicsCollectionView.Count > 0; }
        }
        /// <summary>
        /// Rebuilds whenever the collection is null or empty, so clearing it and raising a change,
        /// as UpdateGraphics does, makes the next read refill it from the current stored defaults.
        /// Nothing is added while there is no active layer.
        /// </summary>
        public GraphicElementCollection Graphics
        {
            get 
            {
                if (graphics == null || graphics.Count == 0)
                {
                    if(graphics == null)
                        graphics = new GraphicElementCollection();
                    GraphicElementCollection graphicsList = Application.ConfigurationManager.Instance.DefaultGraphics.Graphics;
                    if (this.activeLayer != null)
                    {
                        // A working copy lets measurement-module tools be dropped without changing
                        // the field.
                        List<String> availableList = new List<string>(availableGraphics);
                        // With measurement not enabled, every name in
                        // LayersViewModel.MeasurementModuleGraphics is removed, so those tools
                        // never appear in the list.
                        if (!ZENLicensor.Instance.IsEnabledMeasurement)
                        {
                            foreach (String graphic in LayersViewModel.MeasurementModuleGraphics)
                            {
                                availableList.Remove(graphic);
                            }
                        }
                        // Per name, the first stored default with the same Category is cloned. For
                        // example, if only a customized LineGraphics is stored, the list holds
                        // that clone at LineGraphics' place and fresh instances everywhere else.
                        for (int i = 0; i < availableList.Count; i++)
                        {
                            Boolean exists = false;
                            foreach (GraphicElement el in graphicsList)
                            {
                                if (el.Category == availableList[i])
                                {
                                    exists = true;
                                    graphics.Add(el.Clone());
                                    break;
                                }
                            }
                            if (!exists)
                            {
                                // A name CreateInstance cannot build (null result) is skipped, so
                                // the list can hold fewer entries than availableList.
                                GraphicElement newEl = GraphicElementManager.CreateInstance(availableList[i]);
                                if(newEl != null)
                                {
                                    // Measurement display ends up on when the element can enable
                                    // measuring or already had it on, and stays off otherwise.
                                    newEl.IsMeasurementVisible = (newEl.CanMeasureEnable == true || newEl.IsMeasurementVisible == true);
                                    graphics.Add(newEl);
                                }
                            }
                        }
                    }
                }
                return graphics; 
            }
        }
        /// <summary>
        /// Rebuilt under the same null-or-empty rule as Graphics. A template element is prepared
        /// first, then one copy of it is made per entry in availableFrequentAnnotations.
        /// </summary>
        public GraphicElementCollection FrequentAnnotations
        {
            get
            {
                if (frequentAnnotations == null || frequentAnnotations.Count == 0)
                {
                    if (frequentAnnotations == null)
                        frequentAnnotations = new GraphicElementCollection();
                    GraphicElement freqAnno = GraphicElementManager.CreateInstance("FrequentAnnotationsGraphics");
                    // Yellow is a special default font color for frequent annotations
                    freqAnno.Foreground = Brushes.Yellow;
                    // A stored default of the template's category has its properties copied over
                    // the template, so stored settings are applied after the yellow start value.
                    GraphicElementCollection graphicsList = Application.ConfigurationManager.Instance.DefaultGraphics.Graphics;
                    foreach (GraphicElement ge in graphicsList)
                    {
                        if (ge.Category == freqAnno.Category)
                        {
                            freqAnno.CopyAllPropertiesFrom(ge);
                            break;
                        }
                    }

                    for (int i = 0; i < availableFrequentAnnotations.Length; i++)
                    {
                        GraphicElement el = GraphicElementManager.CreateInstance("FrequentAnnotationsGraphics");
                        if (el != null)
                        {
                            el.CopyAllPropertiesFrom(freqAnno);
                            el.DataSource = availableFrequentAnnotations[i];
                            // The name starts as the localized "DataSource_" text, falling back to
                            // the raw data source string. A FrequentDataSourceItems entry whose
                            // Value equals the data source then overrides it with that item's
                            // Text.
                            el.Name = Localizer.Instance.GetString("DataSource_" + availableFrequentAnnotations[i], availableFrequentAnnotations[i]);
                            foreach (MetadataListItem item in Zenlelio.Micro.Metadata.MetadataPathPool.FrequentDataSourceItems)
                            {
                                if ((string)item.Value == el.DataSource)
                                {
                                    el.Name = item.Text;
                                    break;
                                }
                            }
                            frequentAnnotations.Add(el);
                        }
                    }
                }
                return frequentAnnotations;
            }
        }
        public LayersViewModel ActiveLayer
        {
            get { return activeLayer; }
            // Moves the PropertyChanged subscription from the old layer to the new one, so only
            // one layer's DataSource changes reach the element being formatted. Assigning the same
            // layer again does nothing, so the handler is never attached twice.
            set
            {
                if (activeLayer != value)
                {
                    if (activeLayer != null)
                    {
                        activeLayer.PropertyChanged -= OnActiveLayerPropertyChanged;
                    }
                    activeLayer = value;
                    if (activeLayer != null)
                    {
                        activeLayer.PropertyChanged += OnActiveLayerPropertyChanged;
                    }
                }
            }
        }
        /// <summary>
        /// Raises no change notification. The format methods assign it before setting the format
        /// window's DataContext, and all the Has..., font, fill, line and alignment properties read
        /// it.
        /// </summary>
        public GraphicElement ActiveCustomElement
        {
            get { return activeCustomElement; }
            set 
            {
                if (value != activeCustomElement)
                {
                    activeCustomElement = value;
                }
            }
        }
        public Boolean IsSetAsDefaultButtonVisible
        {
            get { return isSetAsDefaultButtonVisible; }
            set { isSetAsDefaultButtonVisible = value; }
        }
        public Boolean IsResetDefaultButtonVisible
        {
            get { return isResetDefaultButtonVisible; }
            set { isResetDefaultButtonVisible = value; }
        }
        public Boolean IsOkButtonVisible
        {
            get { return isOkButtonVisible; }
            set { isOkButtonVisible = value; }
        }
        public Boolean IsCancelButtonVisible
        {
            get { return isCancelButtonVisible; }
            set { isCancelButtonVisible = value; }
        }
        public Boolean IsCancelFormatCustomGraphicButtonVisible
        {
            get { return isCancelFormatCustomGraphicButtonVisible; }
            set { isCancelFormatCustomGraphicButtonVisible = value; }
        }

        /// <summary>
        /// Each Has... flag is false with no active element and otherwise comes from that element's
        /// Metadata.
        /// </summary>
        public Boolean HasLines
        {
            get { return activeCustomElement != null && activeCustomElement.Metadata.HasLines;  }
        }
        public Boolean HasLineEnd
        {
            get { return activeCustomElement != null && activeCustomElement.Metadata.HasLineEnd;  }
        }
        public Boolean HasLineBegin
        {
            get { return activeCustomElement != null && activeCustomElement.Metadata.HasLineBegin; }
        }
        public Boolean HasText
        {
            get { return activeCustomElement != null && activeCustomElement.Metadata.HasText; }
        }
        public Boolean HasFill
        {
            get { return activeCustomElement != null && activeCustomElement.Metadata.HasFill; }
        }
        public Boolean HasAnnotation
        {
            get { return activeCustomElement != null && activeCustomElement.Metadata.HasAnnotation; }
        }
        public Boolean HasMeasure
        {
            get { return activeCustomElement != null && activeCustomElement.Metadata.HasMeasure; }
        }

        /// <summary>
        /// Maps between the element's enum value and the entry of the layer's shared list that
        /// carries it. The setter ignores a null item and writes the enum only when the item's
        /// Value is non-null.
        /// </summary>
        public MetadataListItem LineDrawStyleListItem
        {
            get
            {
                if (this.activeLayer != null && activeCustomElement != null)
                    return this.ActiveLayer.LineDrawStyleListItems.GetAtValue(activeCustomElement.LineDrawStyle);
                return null;
            }
            set
            {
                if (value != null)
                {
                    if (value.Value != null)
                        this.activeCustomElement.LineDrawStyle = (LineDrawStyle)value.Value;
                    this.OnPropertyChanged("LineDrawStyleListItem");
                }
            }
        }

        public MetadataListItem LineEndStyleListItem
        {
            get
            {
                if (this.activeLayer != null && activeCustomElement != null)
                    return this.ActiveLayer.LineEndStyleListItems.GetAtValue(activeCustomElement.LineEndStyle);
                return null;
            }
            // Unlike the other list-item setters, this one raises its notification even when the
            // item is null.
            set
            {
                if (value != null && value.Value != null)
                    this.activeCustomElement.LineEndStyle = (LineEndingsStyle)value.Value;
                this.OnPropertyChanged("LineEndStyleListItem");
            }
        }

        public MetadataListItem FontFamilyListItem
        {
            get
            {
                if (this.activeLayer != null && activeCustomElement != null)
                    return this.ActiveLayer.FontFamilyListItems.GetAtValue(activeCustomElement.FontFamily);
                return null;
            }
            // A changed family also changes the summary text, so FontFormatDisplayText is notified
            // along with the family.
            set
            {
                if (value != null && value.Value != null)
                {
                    this.activeCustomElement.FontFamily = (FontFamily)value.Value;
                    this.OnPropertyChanged("FontFamilyListItem");
                    this.OnPropertyChanged("FontFormatDisplayText");
                }
            }
        }

        /// <summary>
        /// Names longer than 14 characters are cut to 12 plus "..", and the size is cast to an
        /// integer, which drops any fraction. For example, "Times New Roman" at 12.7 gives "Times
        /// New Ro.., 12pt", while a 14-character name is kept whole.
        /// </summary>
        public String FontFormatDisplayText
        {
            get
            {
                if (this.activeCustomElement != null)
                {
                    String fontTypFace = this.ActiveCustomElement.FontFamily.ToString();
                    if (fontTypFace.Length > 14)
                        fontTypFace = fontTypFace.Substring(0, 12) + "..";
                    fontTypFace = fontTypFace + ", " + ((Int32)this.ActiveCustomElement.FontSize).ToString() + "pt";
                    return fontTypFace;
                }
                return string.Empty;
            }
        }
        
        public MetadataListItemCollection FontFamilyListItems
        {
            get
            {
                if (this.activeLayer != null)
                    return this.ActiveLayer.FontFamilyListItems;
                return null;
            }
        }
        
        
        /// <summary>
        /// The font getters fall back to Normal style, Normal weight, size 12 and false flags when
        /// no element is active. Their setters notify only when the value actually changes.
        /// </summary>
        public FontStyle FontStyle
        {
            get
            {
                if (this.activeCustomElement != null)
                    return this.activeCustomElement.FontStyle;
                return FontStyles.Normal;
            }
            set
            {
                if (this.activeCustomElement.FontStyle != value)
                {
                    this.activeCustomElement.FontStyle = value;
                    this.OnPropertyChanged("FontStyle");
                }
            }
        }
        public FontWeight FontWeight 
        {
            get
            {
                if (this.activeCustomElement != null)
                    return this.activeCustomElement.FontWeight;
                return FontWeights.Normal;
            }
            set
            {
                if (this.activeCustomElement.FontWeight != value)
                {
                    this.activeCustomElement.FontWeight = value;
                    this.OnPropertyChanged("FontWeight");
                }
            }
        }
        public Brush Fill 
        {
            get
            {
                if (this.activeCustomElement != null)
                    return this.activeCustomElement.Fill;
                return null;
            }
            // The fill style previews are drawn with the current Fill, so FillStyleListItem is
            // notified to rebuild them, but only for a non-null brush.
            set
            {
                if (this.activeCustomElement.Fill != value)
                {
                    this.activeCustomElement.Fill = value;
                    if(value != null)
                        this.OnPropertyChanged("FillStyleListItem");
                }
            }
        }

        /// <summary>
        /// Every read clears and refills the layer's shared FillStyleListItems. The list always
        /// holds the same eight styles, each with a preview brush built by FillBrush.Create from
        /// the element's Fill over DarkGray. It returns the entry matching the element's FillStyle.
        /// </summary>
        public MetadataListItem FillStyleListItem
        {
            get
            {
                if (this.activeLayer != null && this.activeCustomElement != null)
                {

                    this.activeLayer.FillStyleListItems.Clear();
                    this.activeLayer.FillStyleListItems.Add(
                         new MetadataListItem(FillStyle.None, "None", "OverlayFormatChooser_None", FillBrush.Create(this.activeCustomElement.Fill, Brushes.DarkGray, FillStyle.None)));
                    this.activeLayer.FillStyleListItems.Add(
                        new MetadataListItem(FillStyle.Solid, "Solid", "OverlayFormatChooser_Solid", FillBrush.Create(this.activeCustomElement.Fill, Brushes.DarkGray, FillStyle.Solid)));
                    this.activeLayer.FillStyleListItems.Add(
                         new MetadataListItem(FillStyle.HorizontalLine, "Horizontal Line", "OverlayFormatChooser_HorizontalLine", FillBrush.Create(this.activeCustomElement.Fill, Brushes.DarkGray, FillStyle.HorizontalLine)));
                    this.activeLayer.FillStyleListItems.Add(
                        new MetadataListItem(FillStyle.VerticalLine, "Vertical Line", "OverlayFormatChooser_VerticalLine", FillBrush.Create(this.activeCustomElement.Fill, Brushes.DarkGray, FillStyle.VerticalLine)));
                    this.activeLayer.FillStyleListItems.Add(
                        new MetadataListItem(FillStyle.Cross, "Cross", "OverlayFormatChooser_Cross", FillBrush.Create(this.activeCustomElement.Fill, Brushes.DarkGray, FillStyle.Cross)));
                    this.activeLayer.FillStyleListItems.Add(
                        new MetadataListItem(FillStyle.DiagonalCross, "Diagonal Cross", "OverlayFormatChooser_DiagonalCross", FillBrush.Create(this.activeCustomElement.Fill, Brushes.DarkGray, FillStyle.DiagonalCross)));
                    this.activeLayer.FillStyleListItems.Add(
                        new MetadataListItem(FillStyle.DownwardsDiagonal, "Downwards Diagonal", "OverlayFormatChooser_DownwardsDiagonal", FillBrush.Create(this.activeCustomElement.Fill, Brushes.DarkGray, FillStyle.DownwardsDiagonal)));
                    this.activeLayer.FillStyleListItems.Add(
                        new MetadataListItem(FillStyle.UpwardsDiagonal, "Upwards Diagonal", "OverlayFormatChooser_UpwardsDiagonal", FillBrush.Create(this.activeCustomElement.Fill, Brushes.DarkGray, FillStyle.UpwardsDiagonal)));
                    return this.activeLayer.FillStyleListItems.GetAtValue(activeCustomElement.FillStyle);
                }
                return null;
            }
            // The setter only writes the style. The preview list is rebuilt when the raised
            // notification makes bindings read the getter again.
            set
            {
                if (value != null)
                {
                    if (value.Value != null)
                        this.activeCustomElement.FillStyle = (FillStyle)value.Value;
                    this.OnPropertyChanged("FillStyleListItem");
                }
            }
        }
        
        public MetadataListItem LineBeginStyleListItem
        {
            get
            {
                if (this.activeLayer != null && activeCustomElement != null)
                    return this.ActiveLayer.LineBeginStyleListItems.GetAtValue(activeCustomElement.LineBeginStyle);
                return null;
            }
            set
            {
                if (value != null)
                {
                    if (value.Value != null)
                        this.activeCustomElement.LineBeginStyle = (LineEndingsStyle)value.Value;
                    this.OnPropertyChanged("LineBeginStyleListItem");
                }
            }
        }
        public MetadataListItem HorizontalAlignmentListItem
        {
            get
            {
                if (this.activeLayer != null && activeCustomElement != null)
                    return this.ActiveLayer.HorizontalAlignmentListItems.GetAtValue(activeCustomElement.HorizontalAlignment);
                return null;
            }
            set
            {
                if (value != null)
                {
                    if (value.Value != null)
                        activeCustomElement.HorizontalAlignment = (HorizontalAlignment)value.Value;
                    OnPropertyChanged("HorizontalAlignmentListItem");
                }
            }
        }
        public MetadataListItem VerticalAlignmentListItem
        {
            get
            {
                if (this.activeLayer != null && activeCustomElement != null)
                    return this.ActiveLayer.VerticalAlignmentListItems.GetAtValue(activeCustomElement.VerticalAlignment);
                return null;
            }
            set
            {
                if (value != null)
                {
                    if (value.Value != null)
                        activeCustomElement.VerticalAlignment = (VerticalAlignment)value.Value;
                    OnPropertyChanged("VerticalAlignmentListItem");
                }
            }
        }

        public Boolean IsFontUnderline
        { 
            get 
            {
                if (activeCustomElement != null)
                    return ActiveCustomElement.IsFontUnderline;
                else
                    return false;
            }
            set
            {
                if (ActiveCustomElement.IsFontUnderline != value)
                {
                    ActiveCustomElement.IsFontUnderline = value;
                    OnPropertyChanged("IsFontUnderline");
                }
            }
        }

        /// <summary>
        /// The default size of 12 is also what FontFormatDisplayText would show as "12pt" for an
        /// element at that size.
        /// </summary>
        public Double FontSize
        {
            get
            {
                if (activeCustomElement != null)
                    return ActiveCustomElement.FontSize;
                else
                    return 12;
            }
            set
            {
                // The size is part of the summary text, so FontFormatDisplayText is notified
                // together with FontSize.
                if (ActiveCustomElement.FontSize != value)
                {
                    ActiveCustomElement.FontSize = value;
                    OnPropertyChanged("FontSize");
                    OnPropertyChanged("FontFormatDisplayText");
                }
            }
        }
        public Boolean IsFontStrikethrough
        {
            get 
            {
                if (activeCustomElement != null)
                    return ActiveCustomElement.IsFontStrikethrough;
                else
                    return false;
            }
            set
            {
                if (ActiveCustomElement.IsFontStrikethrough != value)
                {
                    ActiveCustomElement.IsFontStrikethrough = value;
                    OnPropertyChanged("IsFontStrikethrough");
                }
            }
        }
        public Boolean IsFontUppercase
        {
            get
            {
                if (activeCustomElement != null)
                    return ActiveCustomElement.IsFontUppercase;
                else
                    return false;
            }
            set
            {
                if (ActiveCustomElement.IsFontUppercase != value)
                {
                    ActiveCustomElement.IsFontUppercase = value;
                    OnPropertyChanged("IsFontUppercase");
                }
            }
        }
        public Boolean IsFontSmallCaps
        {
            get 
            {
                if (activeCustomElement != null)
                    return ActiveCustomElement.IsFontSmallCaps;
                else
                    return false;
            }
            set
            {
                if (ActiveCustomElement.IsFontSmallCaps != value)
                {
                    ActiveCustomElement.IsFontSmallCaps = value;
                    OnPropertyChanged("IsFontSmallCaps");
                }
            }
        }

        /// <summary>
        /// Every assignment re-applies the filter through FilterCollections, which touches only the
        /// built-in tool and frequent annotation views. The palette view is never filtered here.
        /// </summary>
        public String FilterString
        {
            get { return filterString; }
            set { 
                filterString = value;
                OnPropertyChanged("FilterString");
                FilterCollections();
            }
        }
        public Boolean CanDeleteCustomGraphics
        {
            get { return customGraphicsCollectionView != null && customGraphicsCollectionView.CurrentItem != null; }
        }
        public Boolean CanDeleteAllCustomGraphics
        {
            get { return customGraphicsCollectionView != null && customGraphicsCollectionView.Count != 0; }
        }
        /// <summary>
        /// With 3 items, moving up is allowed at positions 1 and 2, and moving down only at 0 and
        /// 1. A CurrentPosition of -1, meaning no selection, rules out both.
        /// </summary>
        public Boolean CanMoveUpCustomGraphics
        {
            get { return customGraphicsCollectionView != null && customGraphicsCollectionView.Count >= 1 && customGraphicsCollectionView.CurrentPosition > 0; }
        }
        public Boolean CanMoveDownCustomGraphics
        {
            get { return customGraphicsCollectionView != null && customGraphicsCollectionView.Count != 0 && customGraphicsCollectionView.CurrentPosition != customGraphicsCollectionView.Count - 1 && customGraphicsCollectionView.CurrentPosition != -1; }
        }
        public Boolean CanResetSelectedDefaultGraphics
        {
            get { return graphicsCollectionView != null && graphicsCollectionView.CurrentItem != null; }
        }
        /// <summary>
        /// True only for a selected palette element whose Metadata does not report HasNone, meaning
        /// it has some formatting section to edit.
        /// </summary>
        public Boolean CanFormatCustomGraphics
        {
            get
            {
                if (customGraphicsCollectionView != null && customGraphicsCollectionView.CurrentItem != null)
                {
                    GraphicElement current = customGraphicsCollectionView.CurrentItem as GraphicElement;
                    if (current != null && !current.Metadata.HasNone)
                        return true;
                    return false;
                }
                return false;

            }
        }
        public Boolean CanFormatGraphics
        {
            get
            {
                if (graphicsCollectionView != null && graphicsCollectionView.CurrentItem != null)
                {
                    GraphicElement current = graphicsCollectionView.CurrentItem as GraphicElement;
                    if (current != null && !current.Metadata.HasNone)
                        return true;
                    return false;
                }
                return false;

            }
        }
        public Boolean CanCopyToCustomGraphics
        {
            get { return graphicsCollectionView != null && graphicsCollectionView.CurrentItem != null; }
        }
        public Boolean CanCopyFrequentAnnotationToCustomGraphics
        {
            get { return frequentAnnotationsCollectionView != null && frequentAnnotationsCollectionView.CurrentItem != null; }
        }
        public Boolean IsGridSelected
        {
            get { return ActiveCustomElement is GridGraphics; }
        }

        #region IFontSelectorData
        /// <summary>
        /// Returns the foreground only when it is a SolidColorBrush and null for any other brush
        /// type. The setter writes straight to the active element.
        /// </summary>
        public SolidColorBrush FontColor
        {
            get
            {
                if (activeCustomElement != null)
                    return ActiveCustomElement.Foreground as SolidColorBrush;
                return null;
            }
            set { ActiveCustomElement.Foreground = value; }
        }
        /// <summary>
        /// The font selector is told that every style toggle is always available.
        /// </summary>
        public Boolean IsBoldVisible
        {
            get { return true; }
        }
        public Boolean IsItalicVisible
        {
            get { return true; }
        }
        public Boolean IsUnderlineVisible
        {
            get { return true; }
        }
        public Boolean IsStrikethroughVisible
        {
            get { return true; }
        }
        public Boolean IsUppercaseVisible
        {
            get { return true; }
        }
        public Boolean IsSmallCapsVisible
        {
            get { return true; }
        }

        #endregion
        #endregion

        #region Command Functions

        /// <summary>
        /// Removes the selected palette element from the configuration's UserGraphics collection.
        /// It then raises CustomGraphics0 through CustomGraphics7 on the layer.
        /// </summary>
        public void DeleteCustomGraphics()
        {
            if (customGraphicsCollectionView != null && customGraphicsCollectionView.CurrentItem != null)
            {
				Application.ConfigurationManager.Instance.UserGraphics.Graphics.Remove((GraphicElement)customGraphicsCollectionView.CurrentItem);

                // tell all other instances about the changed properties
                OnPropertyChanged("CustomGraphics");

                //display the overlays in the signal controls immediately.
                for (int i = 0; i < 8; i++)
                {
                    activeLayer.RaisePropertyChanged("CustomGraphics" + i);
                }
            }
        }
        /// <summary>
        /// Empties UserGraphics entirely. For each of CustomGraphics0 to CustomGraphics7 it raises
        /// both the value and its "Enable" companion property on the layer.
        /// </summary>
        public void DeleteAllCustomGraphics()
        {
            if (customGraphicsCollectionView != null)
            {
                Application.ConfigurationManager.Instance.UserGraphics.Graphics.Clear();

                // tell all other instances bin Layerview.xaml about the changed properties
                OnPropertyChanged("CustomGraphics");

                //display the overlays in the signal controls immediately.
                for (int i = 0; i < 8; i++)
                {
                    activeLayer.RaisePropertyChanged("CustomGraphics" + i);
                    activeLayer.RaisePropertyChanged("CustomGraphics" + i + "Enable");
                }
            }
        }

        /// <summary>
        /// Closes the window registered under "CustomGraphicsWindow".
        /// </summary>
        public void CloseContrastBaseWindow()
        {
            WindowManager.GetWindow("CustomGraphicsWindow").Close();
        }

        /// <summary>
        /// Inserts a clone of the selected built-in tool at the top of UserGraphics, named with the
        /// tool's localized category. The palette view then moves to its first item so the new
        /// entry is selected. Nothing happens when no built-in tool is selected.
        /// </summary>
        public void CopyToCustomGraphics()
        {
            GraphicElement element = null;
            if (graphicsCollectionView != null && graphicsCollectionView.CurrentItem != null)
            {
                GraphicElement current = graphicsCollectionView.CurrentItem as GraphicElement;
                if (current != null)
                {
                    element = current.Clone();
                    element.Name = current.LocalizedCategory;
                }
            }
            if (element == null)
                return;
            Application.ConfigurationManager.Instance.UserGraphics.Graphics.Insert(0, element);
            customGraphicsCollectionView.MoveCurrentToFirst();
        }

        /// <summary>
        /// Same as CopyToCustomGraphics, but for the selected frequent annotation. The copy keeps
        /// the source element's Name, which already reflects its data source.
        /// </summary>
        public void CopyFrequentAnnotationToCustomGraphics()
        {
            GraphicElement element = null;
            if (frequentAnnotationsCollectionView != null && frequentAnnotationsCollectionView.CurrentItem != null)
            {
                GraphicElement current = frequentAnnotationsCollectionView.CurrentItem as GraphicElement;
                if (current != null)
                {
                    element = current.Clone();
                    element.Name = current.Name;
                }
            }
            if (element == null)
                return;
            Application.ConfigurationManager.Instance.UserGraphics.Graphics.Insert(0, element);
            customGraphicsCollectionView.MoveCurrentToFirst();
        }
        /// <summary>
        /// Clearing all stored defaults leaves both builders with no matches. Every built-in tool
        /// therefore comes back from CreateInstance, and the frequent annotation template keeps its
        /// yellow start color.
        /// </summary>
        public void ResetDefaultGraphics()
        {
			Application.ConfigurationManager.Instance.DefaultGraphics.Graphics.Clear();
            UpdateGraphics();
            UpdateFrequentAnnotations();
        }
        /// <summary>
        /// Removes only the first stored default whose Category equals the selected tool's, then
        /// rebuilds the list so that tool reverts to a fresh instance. If none matches, the list is
        /// still rebuilt unchanged.
        /// </summary>
        public void ResetSelectedDefaultGraphics()
        {
            if (graphicsCollectionView != null && graphicsCollectionView.CurrentItem != null)
            {
                Boolean found = false;
                GraphicElement current = (GraphicElement)graphicsCollectionView.CurrentItem;
                GraphicElement currentInDefaultList = null;
                foreach (GraphicElement element in Application.ConfigurationManager.Instance.DefaultGraphics.Graphics)
                {
                    if (element.Category == current.Category)
                    {
                        currentInDefaultList = element;
                        found = true;
                        break;
                    }
                }
                if (found)
                {
                    Application.ConfigurationManager.Instance.DefaultGraphics.Graphics.Remove(currentInDefaultList);
                }
                UpdateGraphics();
            }
        }
        public void ResetFrequentAnnotation()
        {
            // The break right after Remove ends the loop, so enumeration never continues over the
            // changed collection. Only the first matching default is removed.
            foreach (GraphicElement element in Application.ConfigurationManager.Instance.DefaultGraphics.Graphics)
            {
                if (element.Category == "FrequentAnnotationsGraphics")
                {
                    Application.ConfigurationManager.Instance.DefaultGraphics.Graphics.Remove(element);
                    break;
                }
            }
            UpdateFrequentAnnotations();
        }
        /// <summary>
        /// Saves the selected index, empties the list and raises Graphics so bindings read the
        /// getter again, which refills it because it is empty. The same index is then selected
        /// again. Since the order follows availableGraphics, index 4 before the refresh is the same
        /// tool afterwards, provided the filter shows the same set.
        /// </summary>
        public void UpdateGraphics()
        {
            int pos = graphicsCollectionView.CurrentPosition;
            this.Graphics.Clear();
            // tell all other instances about the changed list
            OnPropertyChanged("Graphics");
            graphicsCollectionView.MoveCurrentToPosition(pos);
        }
        /// <summary>
        /// Same refresh as UpdateGraphics, applied to the frequent annotations list and its view.
        /// </summary>
        public void UpdateFrequentAnnotations()
        {
            int pos = frequentAnnotationsCollectionView.CurrentPosition;
            this.FrequentAnnotations.Clear();
            // tell all other instances about the changed list
            OnPropertyChanged("FrequentAnnotations");
            frequentAnnotationsCollectionView.MoveCurrentToPosition(pos);
        }
        /// <summary>
        /// When the view and UserGraphics have the same count, view positions are used directly as
        /// collection indexes. Otherwise both items are looked up in the full collection. For
        /// example, with [A,B,C,D] and B hidden, the view shows [A,C,D]; selecting C at position 1
        /// makes A the neighbour, and the loop finds C at 2 and A at 0, giving Move(2, 0).
        /// </summary>
        public void MoveUpCustomGraphics()
        {
            if (customGraphicsCollectionView != null && customGraphicsCollectionView.CurrentItem != null)
            {
                int oldIndex = customGraphicsCollectionView.CurrentPosition;
                int newIndex = oldIndex - 1;
                if (customGraphicsCollectionView.Count != Application.ConfigurationManager.Instance.UserGraphics.Graphics.Count)
                {
                    object visibleObject = customGraphicsCollectionView.GetItemAt(newIndex);
                    int c = 0;
                    foreach (GraphicElement obj in Application.ConfigurationManager.Instance.UserGraphics.Graphics)
                    {
                        if (obj == customGraphicsCollectionView.CurrentItem)
                        {
                            oldIndex = c;
                        }
                        else if (obj == visibleObject)
                        {
                            newIndex = c;
                        }
                        c++;
                    }
                }
                Application.ConfigurationManager.Instance.UserGraphics.Graphics.Move(oldIndex, newIndex);
            }
        }
        /// <summary>
        /// Mirror of MoveUpCustomGraphics, using the visible item below. With [A,B,C,D], B hidden
        /// and C selected at view position 1, the neighbour D is found at 3 and C at 2, giving
        /// Move(2, 3).
        /// </summary>
        public void MoveDownCustomGraphics()
        {
            if (customGraphicsCollectionView != null && customGraphicsCollectionView.CurrentItem != null)
            {
                int oldIndex = customGraphicsCollectionView.CurrentPosition;
                int newIndex = oldIndex + 1;
                if (customGraphicsCollectionView.Count != Application.ConfigurationManager.Instance.UserGraphics.Graphics.Count)
                {
                    object visibleObject = customGraphicsCollectionView.GetItemAt(newIndex);
                    int c = 0;
                    foreach (GraphicElement obj in Application.ConfigurationManager.Instance.UserGraphics.Graphics)
                    {
                        if (obj == customGraphicsCollectionView.CurrentItem)
                        {
                            oldIndex = c;
                        }
                        else if (obj == visibleObject)
                        {
                            newIndex = c;
                        }
                        c++;
                    }
                }
                Application.ConfigurationManager.Instance.UserGraphics.Graphics.Move(oldIndex, newIndex);
            }
        }
        /// <summary>
        /// Only acts when the format window is registered. A selected built-in tool takes
        /// precedence over a selected frequent annotation, and the window title says which kind is
        /// being edited.
        /// </summary>
        public void FormatGraphics()
        {
            Window owindow = WindowManager.GetWindow("CustomOverlayFormatWindow");
            if (owindow != null)
            {
                GraphicElement element = null;
                if (graphicsCollectionView != null && graphicsCollectionView.CurrentItem != null)
                {
                    element = graphicsCollectionView.CurrentItem as GraphicElement;
                    owindow.Title = Localizer.Instance.GetGroupedString("OverlayFormatChooser", "TitelFormatGraphicTool", "Format graphic tool");
                }
                else if (frequentAnnotationsCollectionView != null && frequentAnnotationsCollectionView.CurrentItem != null)
                {
                    element = frequentAnnotationsCollectionView.CurrentItem as GraphicElement;
                    owindow.Title = Localizer.Instance.GetGroupedString("OverlayFormatChooser", "TitelFormatFrequentAnnotationTool", "Format frequent annotation tool");
                }
                if (element != null)
                {
                    // Default-editing mode shows the reset and cancel buttons and hides OK and the
                    // custom cancel button. The chosen element is the list's own item, not a copy.
                    IsResetDefaultButtonVisible = true;
                    IsCancelButtonVisible = true;
                    IsCancelFormatCustomGraphicButtonVisible = false;
                    IsOkButtonVisible = false;

                    ActiveCustomElement = element;
                    owindow.DataContext = this;
                    owindow.Tag = this;
                    // The main window stays disabled while formatting. The Closed handler that
                    // re-enables it is attached only when that main window exists.
                    Window win = WindowManager.GetWindow("CustomGraphicsWindow");
                    if (win != null)
                    {
                        win.IsEnabled = false;
                        owindow.Closed += OnCustomOverlayFormatWindowClosed;
                    }
                    WindowManager.Show("CustomOverlayFormatWindow");
                }
            }
        }
        /// <summary>
        /// Palette-editing mode is the reverse of FormatGraphics: OK and the custom cancel button
        /// are shown, reset and cancel are hidden. The element edited is the palette's current
        /// item.
        /// </summary>
        public void FormatCustomGraphics()
        {
            Window window = WindowManager.GetWindow("CustomOverlayFormatWindow");
            if (window != null)
            {
                window.Title = "Format new custom graphic tool";
                IsResetDefaultButtonVisible = false;
                IsCancelButtonVisible = false;
                IsCancelFormatCustomGraphicButtonVisible = true;
                IsOkButtonVisible = true;

                ActiveCustomElement = customGraphicsCollectionView.CurrentItem as GraphicElement;
                window.DataContext = this;
                window.Tag = this;
                Window win = WindowManager.GetWindow("CustomGraphicsWindow");
                if (win != null)
                {
                    win.IsEnabled = false;
                    window.Closed += OnCustomOverlayFormatWindowClosed;
                }
                WindowManager.Show("CustomOverlayFormatWindow");
            }
        }

        /// <summary>
        /// Both format methods attach this handler each time, so detaching it here keeps each
        /// open-and-close cycle to a single call. The field is cleared directly, so no change
        /// notification is raised and the formatting properties fall back to their defaults.
        /// </summary>
        private void OnCustomOverlayFormatWindowClosed(object sender, EventArgs e)
        {
            Window win = sender as Window;
            if (win != null) // unregister from event
                win.Closed -= OnCustomOverlayFormatWindowClosed;
            Window owin = WindowManager.GetWindow("CustomGraphicsWindow");
            if (owin != null)
                owin.IsEnabled = true;
            activeCustomElement = null;
        }
        #endregion

        #region Collection Functions

        private void FilterCollections()
        {
            if (graphicsCollectionView != null)
            {
                graphicsCollectionView.Filter = FilterGraphicsByString;
            }
            if (frequentAnnotationsCollectionView != null)
            {
                frequentAnnotationsCollectionView.Filter = FilterGraphicsByString;
            }
        }
        /// <summary>
        /// A null or empty filter passes everything and non-GraphicElement items are rejected.
        /// Otherwise an item passes if its Name or Category contains the text, ignoring case. For
        /// example, "line" matches LineGraphics and PolylineGraphics.
        /// </summary>
        private Boolean FilterGraphicsByString(object item)
        {
            if (String.IsNullOrEmpty(filterString))
                return true;

            GraphicElement current = item as GraphicElement;
            if (current == null)
                return false;
            if (current.Name.IndexOf(filterString, StringComparison.OrdinalIgnoreCase) >= 0
                || current.Category.IndexOf(filterString, StringComparison.OrdinalIgnoreCase) >= 0)
                return true;
            return false;
        }
        /// <summary>
        /// Default views are shared by everything bound to the same collection, so CurrentItem here
        /// is the selection the window's lists show. This requires the property getters to return
        /// the same collection instances later.
        /// </summary>
        private void InitializeCollections()
        {
            customGraphicsCollectionView = CollectionViewSource.GetDefaultView(CustomGraphics) as CollectionView;
            graphicsCollectionView = CollectionViewSource.GetDefaultView(Graphics) as CollectionView;
            frequentAnnotationsCollectionView = CollectionViewSource.GetDefaultView(FrequentAnnotations) as CollectionView;
        }

        /// <summary>
        /// Only a DataSource change on the layer matters. It is copied into the element being
        /// formatted, if there is one.
        /// </summary>
        private void OnActiveLayerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DataSource")
            {
                if (activeCustomElement != null)
                    activeCustomElement.DataSource = this.activeLayer.DataSource;
            }
        }
        #endregion
    }
}
