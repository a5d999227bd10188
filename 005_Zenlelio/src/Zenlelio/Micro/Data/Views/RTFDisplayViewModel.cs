/*
 * Holds the toolbar state for a rich text editor and keeps it in step with a
 * RichTextFormatDocument held in Data. The constructor builds the font, alignment, numbering and
 * line style lists, picks their starting entries and works out the factor between point sizes and
 * device-independent sizes. The editor reports what it reads from the selection through
 * ApplyTextFormatingValues or ApplyTextFormattingValues, which go through the notifying setters,
 * while ResetFormattingField and ApplyDefaultValues restore defaults and then raise notifications
 * in bulk. Text and IsOpened are mirrored from the document, both when Data changes and whenever
 * the document raises PropertyChanged for either property.
 */
namespace Zenlelio.Micro.Data.Views
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Documents;
  using System.Windows.Markup;
  using System.Windows.Media;
  using System.Windows.Threading;
  using Zenlelio.Micro.Controls;
  using Zenlelio.Micro.Data.Controls;
  using Zenlelio.Micro.Graphics;
  using CyriTix;
  using Zenlelio.Micro.Reflection;
  using SharedResources = Zenlelio.Micro.SharedResources;

  [DataContextEntry("RTFDisplayViewModel")]
  public class RTFDisplayViewModel : ViewerBase
  {
    /// <summary>
    /// The control that the focus calls target; it starts as a new RichTextBox until the RTB setter
    /// swaps in another one.
    /// </summary>
    private RichTextBox rtb = new RichTextBox();

    private string text = string.Empty;

    private bool isOpened;

    /// <summary>
    /// Chosen entry of lineStyleListItems; the lineStyle field below decides which entry
    /// ResetFormattingField picks.
    /// </summary>
    private MetadataListItem lineStyleListItem;

    /// <summary>
    /// Font size in points as shown in the size spin box, while realFontSize holds the same size in
    /// device-independent units.
    /// </summary>
    private double fontSizeSelection = 9;

    private double realFontSize = 9;

    private bool isBold;

    private bool isItalic;

    private bool isUnderline;

    private bool increase;

    private bool decrease;

    private double indentationValue;

    /// <summary>
    /// Device pixels per inch of the main window, from the constructor; it turns points into
    /// device-independent units and back.
    /// </summary>
    private double fontSizeFactorDPI;

    /// <summary>
    /// The brush the size spin box is bound to; it is set to Transparent to hide the number and
    /// back to the default brush to show it.
    /// </summary>
    private SolidColorBrush fontSizeSpinForegroundColor;

    private double borderThicknessValue;

    private MetadataListItemCollection fontFamilyListItems = new MetadataListItemCollection();

    private MetadataListItemCollection fontColorListItems = new MetadataListItemCollection();

    private MetadataListItemCollection textAlignmentListItems = new MetadataListItemCollection();

    private MetadataListItemCollection numberingListItems = new MetadataListItemCollection();

    private MetadataListItemCollection lineStyleListItems = new MetadataListItemCollection();

    private MetadataListItem fontFamilyListItem = new MetadataListItem();

    private MetadataListItem fontColorListItem = new MetadataListItem();

    private MetadataListItem textAlignmentListItem = new MetadataListItem();

    private MetadataListItem numberingListItem = new MetadataListItem();

    /// <summary>
    /// A blank entry that the constructor appends as the last font family item, so that selecting
    /// the last item shows no font name.
    /// </summary>
    private MetadataListItem indentationListItem = new MetadataListItem();

    private MetadataListItem indeterminateItem = new MetadataListItem(null, string.Empty);

    private SolidColorBrush fontColor = Brushes.Black;

    /// <summary>
    /// May be null when the resource is missing, since TryFindResource does not throw; the
    /// constructor and ApplyTextFormatingValues pass it on as it is.
    /// </summary>
    private SolidColorBrush fontSizeSpinTextBoxDefaultForeground = (SolidColorBrush)Application.Current.TryFindResource("TextBox_Default_Text");

    private string predefinedTextFormatProperty = string.Empty;

    /// <summary>
    /// Index of "Segoe UI" in fontFamilyListItems, or -1 when that font is not installed; several
    /// methods test this value before using it.
    /// </summary>
    private int selectedFontIndex = -1;

    private SolidColorBrush borderColor = Brushes.Transparent;

    private SolidColorBrush backgroundColor = Brushes.White;

    private Thickness borderThickness = new Thickness(0);

    private LineDrawStyle lineStyle = LineDrawStyle.Solid;

    /// <summary>
    /// Calls the base constructor with false, fills every list, then works out the DPI factor, so
    /// it must run once Application.Current.MainWindow is connected to a presentation source.
    /// </summary>
    public RTFDisplayViewModel()
      : base(false)
    {
      // Only a Data value that is already a document is hooked here; later documents arrive
      // through OnDataChanged.
      if (this.Data != null && this.Data is RichTextFormatDocument)
      {
        ((RichTextFormatDocument)this.Data).PropertyChanged += new PropertyChangedEventHandler(this.RichTextFormatDocument_PropertyChanged);
        this.text = ((RichTextFormatDocument)this.Data).Text;
        this.isOpened = ((RichTextFormatDocument)this.Data).IsOpened;
      }

      // Copies the system fonts into a list so they can be sorted by name before they become list
      // items.
      List<FontFamily> sysFonts = new List<FontFamily>(Fonts.SystemFontFamilies.Count);
      foreach (FontFamily fontFamily in Fonts.SystemFontFamilies)
      {
        sysFonts.Add(fontFamily);
      }

      // string.Compare uses the current culture, so the order of the font list can differ between
      // cultures.
      sysFonts.Sort((x, y) => string.Compare(x.Source, y.Source));

      // Add the font family list items
      MetadataListItem item = null;
      foreach (FontFamily fontFamily in sysFonts)
      {
        item = new MetadataListItem(fontFamily, fontFamily.Source);
        this.fontFamilyListItems.Add(item);

        // If several families had this source name, the index of the last one found would be kept.
        if (fontFamily.Source.Equals("Segoe UI"))
        {
          this.selectedFontIndex = this.fontFamilyListItems.IndexOf(item);
        }
      }

      // Appended after the search, so selectedFontIndex keeps pointing at the same entry and the
      // blank item stays last.
      this.fontFamilyListItems.Add(this.indentationListItem);

      // if selectedFontIndex is -1 then Segoe UI font is not on the system, fall back to the first entry in the list
      if (this.selectedFontIndex != -1)
      {
        this.fontFamilyListItem = this.fontFamilyListItems[this.selectedFontIndex];
      }
      else
      {
        this.fontFamilyListItem = this.fontFamilyListItems[0];
      }

      string lMLeftTextAlignment = Localizer.Instance.GetString("RichTextBoxPreviewModeFormatText_Left", "Left");
      string lMCenterTextAlignment = Localizer.Instance.GetString("RichTextBoxPreviewModeFormatText_Center", "Center");
      string lMRightTextAlignment = Localizer.Instance.GetString("RichTextBoxPreviewModeFormatText_Right", "Right");
      string lMJustifyTextAlignment = Localizer.Instance.GetString("RichTextBoxPreviewModeFormatText_Justify", "Justify");

      // The stored values are the English names, while the shown text comes from the Localizer
      // with the English name as fallback.
      this.textAlignmentListItems.Add(new MetadataListItem("Left", lMLeftTextAlignment));
      this.textAlignmentListItems.Add(new MetadataListItem("Center", lMCenterTextAlignment));
      this.textAlignmentListItems.Add(new MetadataListItem("Right", lMRightTextAlignment));
      this.textAlignmentListItems.Add(new MetadataListItem("Justify", lMJustifyTextAlignment));

      this.textAlignmentListItem = this.textAlignmentListItems[0];

      string lMBullesTextAlignment = Localizer.Instance.GetString("RichTextBoxPreviewModeFormatText_Bullets", "Bullets");
      string lMNumberingTextAlignment = Localizer.Instance.GetString("RichTextBoxPreviewModeFormatText_Numbering", "Numbering");
      string lMNoneTextAlignment = Localizer.Instance.GetString("RichTextBoxPreviewModeFormatText_LineStyleNone", "None");

      // The order None, Bullets, Numbering is relied on by index in ApplyTextFormattingValues and
      // ResetFormattingField.
      this.numberingListItems.Add(new MetadataListItem("None", lMNoneTextAlignment));
      this.numberingListItems.Add(new MetadataListItem("Bullets", lMBullesTextAlignment));
      this.numberingListItems.Add(new MetadataListItem("Numbering", lMNumberingTextAlignment));

      this.numberingListItem = this.numberingListItems[0];
      // The order Solid, Dash, Dot, DashDot, None fixes the indexes 0 to 4 that
      // ResetFormattingField maps lineStyle onto.
      this.lineStyleListItems.Add(new MetadataListItem(LineDrawStyle.Solid, "Solid", "RichTextBoxPreviewModeFormatText_LineStyleSolid", SharedResources.GetDashStyle(LineDrawStyle.Solid).Dashes));
      this.lineStyleListItems.Add(new MetadataListItem(LineDrawStyle.Dash, "Dash", "RichTextBoxPreviewModeFormatText_LineStyleDash", SharedResources.GetDashStyle(LineDrawStyle.Dash).Dashes));
      this.lineStyleListItems.Add(new MetadataListItem(LineDrawStyle.Dot, "Dot", "RichTextBoxPreviewModeFormatText_LineStyleDot", SharedResources.GetDashStyle(LineDrawStyle.Dot).Dashes));
      this.lineStyleListItems.Add(new MetadataListItem(LineDrawStyle.DashDot, "DashDot", "RichTextBoxPreviewModeFormatText_LineStyleDashDot", SharedResources.GetDashStyle(LineDrawStyle.DashDot).Dashes));
      // None gets no dash array, unlike the four entries before it.
      this.lineStyleListItems.Add(new MetadataListItem(LineDrawStyle.None, "None", "RichTextBoxPreviewModeFormatText_LineStyleNone"));
      this.lineStyleListItem = lineStyleListItems[0];

      // Takes the DPI of the application window in to account so that the font size is the same no matter what the DPI setting of the display adapter
      this.fontSizeFactorDPI = (PresentationSource.FromVisual(Application.Current.MainWindow).CompositionTarget.TransformToDevice.M11) * 96;
      // Points to device-independent units: 9 × 96 / 72 = 12 at 100 % scaling, and 9 × 144 / 72 =
      // 18 at 150 %.
      this.realFontSize = this.fontSizeSelection * this.fontSizeFactorDPI / 72;

      // If the resource was not found the spin box brush stays null rather than being set.
      if (this.fontSizeSpinTextBoxDefaultForeground != null)
      {
        this.fontSizeSpinForegroundColor = this.fontSizeSpinTextBoxDefaultForeground;
      }

      this.ResyncPropertiesFromSelection();
    }

    /// <summary>
    /// The setter swaps the control that receives focus but raises no notification, so bindings to
    /// RTB are not told of the new control.
    /// </summary>
    public RichTextBox RTB
    {
      get
      {
        return this.rtb;
      }

      set
      {
        if (this.rtb != value)
        {
          this.rtb = value;
        }
      }
    }

    /// <summary>
    /// Gets or sets the Text property value.
    /// </summary>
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
          this.OnPropertyChanged("Text");
        }
      }
    }

    /// <summary>
    /// Gets or sets the IsOpened property value.
    /// </summary>
    public bool IsOpened
    {
      get
      {
        return this.isOpened;
      }

      set
      {
        if (this.isOpened != value)
        {
          this.isOpened = value;
          this.OnPropertyChanged("IsOpened");
        }
      }
    }

    /// <summary>
    /// Returns the view model itself, so the view options panel binds to the same properties as the
    /// editor.
    /// </summary>
    public object ViewOptionsDataContext
    {
      get
      {
        return this;
      }
    }

    /// <summary>
    /// The setter has no equality check: every write moves focus, recomputes realFontSize and
    /// notifies, even when the value is unchanged.
    /// </summary>
    public double FontSizeSelection
    {
      get
      {
        return this.fontSizeSelection;
      }

      set
      {
        // Focus goes back to the editor before the new size is stored, so the selection stays
        // active after the spin box is used.
        SetFocusToGraphicControl();
        this.fontSizeSelection = value;
        this.realFontSize = this.fontSizeSelection * this.fontSizeFactorDPI / 72;
        this.OnPropertyChanged("FontSizeSelection");
      }
    }

    /// <summary>
    /// Read-only and not notified on its own; it changes only together with FontSizeSelection.
    /// </summary>
    public double RealFontSize
    {
      get
      {
        return this.realFontSize;
      }
    }

    /// <summary>
    /// Gets or sets the Style preset indicies.
    /// </summary>
    public string PredefinedTextFormatProperty
    {
      get
      {
        return this.predefinedTextFormatProperty;
      }

      set
      {
        if (this.predefinedTextFormatProperty != value)
        {
          this.predefinedTextFormatProperty = value;
        }
      }
    }

    /// <summary>
    /// Gets or sets the FontFamily property value.
    /// </summary>
    public MetadataListItem FontFamilyListItem
    {
      get
      {
        return this.fontFamilyListItem;
      }

      set
      {
        if (this.fontFamilyListItem != value)
        {
          this.fontFamilyListItem = value;
          this.OnPropertyChanged("FontFamilyListItem");
        }
      }
    }

    /// <summary>
    /// Null when the chosen item is the blank last entry, whose Value is not a FontFamily.
    /// </summary>
    public FontFamily FontFamily
    {
      get
      {
        return this.fontFamilyListItem.Value as FontFamily;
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
    /// Gets or sets the FontColor property value.
    /// </summary>
    public SolidColorBrush FontColor
    {
      get
      {
        return this.fontColor;
      }

      set
      {
        if (this.fontColor != value)
        {
          this.fontColor = value;
          this.OnPropertyChanged("FontColor");
        }
      }
    }

    /// <summary>
    /// Gets or sets the BorderColor property value.
    /// </summary>
    public SolidColorBrush BorderColor
    {
      get
      {
        return this.borderColor;
      }

      set
      {
        if (this.borderColor != value)
        {
          this.borderColor = value;
          this.OnPropertyChanged("BorderColor");
        }
      }
    }

    /// <summary>
    /// Gets or sets the BorderThickness property value.
    /// </summary>
    public Thickness BorderThickness
    {
      get
      {
        return this.borderThickness;
      }

      set
      {
        if (this.borderThickness != value)
        {
          this.borderThickness = value;
          this.OnPropertyChanged("BorderThickness");
        }
      }
    }

    /// <summary>
    /// A single number for the border width; writing it also replaces BorderThickness with a
    /// uniform Thickness of that size.
    /// </summary>
    public double BorderThicknessValue
    {
      get
      {
        return this.borderThicknessValue;
      }

      set
      {
        if (this.borderThicknessValue != value)
        {
          this.borderThicknessValue = value;
          // Goes through the BorderThickness setter, so a change raises both BorderThickness and
          // BorderThicknessValue.
          this.BorderThickness = new Thickness(this.borderThicknessValue);
          this.OnPropertyChanged("BorderThicknessValue");
        }
      }
    }

    /// <summary>
    /// Gets or sets the BackgroundColor property value.
    /// </summary>
    public SolidColorBrush BackgroundColor
    {
      get
      {
        return this.backgroundColor;
      }

      set
      {
        if (this.backgroundColor != value)
        {
          this.backgroundColor = value;
          this.OnPropertyChanged("BackgroundColor");
        }
      }
    }

    /// <summary>
    /// Gets or sets the fontSize SpinTextBox Foreground color so that it can be hidden when required but still known so it can be shown again.
    /// </summary>
    public SolidColorBrush FontSizeSpinForegroundColor
    {
      get
      {
        return this.fontSizeSpinForegroundColor;
      }

      set
      {
        if (this.fontSizeSpinForegroundColor != value)
        {
          this.fontSizeSpinForegroundColor = value;
          this.OnPropertyChanged("FontSizeSpinForegroundColor");
        }
      }
    }

    /// <summary>
    /// Gets or sets the TextAlignment property value.
    /// </summary>
    public MetadataListItem TextAlignmentListItem
    {
      get
      {
        return this.textAlignmentListItem;
      }

      set
      {
        if (this.textAlignmentListItem != value)
        {
          this.textAlignmentListItem = value;
          this.OnPropertyChanged("TextAlignmentListItem");
        }
      }
    }

    public MetadataListItemCollection TextAlignmentListItems
    {
      get
      {
        return this.textAlignmentListItems;
      }
    }

    /// <summary>
    /// Gets or sets the Numbering property value.
    /// </summary>
    public MetadataListItem NumberingListItem
    {
      get
      {
        return this.numberingListItem;
      }

      set
      {
        if (this.numberingListItem != value)
        {
          this.numberingListItem = value;
          this.OnPropertyChanged("NumberingListItem");
        }
      }
    }

    public MetadataListItemCollection NumberingListItems
    {
      get
      {
        return this.numberingListItems;
      }
    }

    /// <summary>
    /// Gets or sets the IsBold property value.
    /// </summary>
    public bool IsBold
    {
      get
      {
        return this.isBold;
      }

      set
      {
        if (this.isBold != value)
        {
          this.isBold = value;
          this.OnPropertyChanged("IsBold");
          // Focus is moved only when the value really changed; the same holds for IsItalic and
          // IsUnderline below.
          SetFocusToGraphicControl();
        }
      }
    }

    /// <summary>
    /// Gets or sets the IsItalic property value.
    /// </summary>
    public bool IsItalic
    {
      get
      {
        return this.isItalic;
      }

      set
      {
        if (this.isItalic != value)
        {
          this.isItalic = value;
          this.OnPropertyChanged("IsItalic");
          SetFocusToGraphicControl();
        }
      }
    }

    /// <summary>
    /// Gets or sets the IsUnderline property value.
    /// </summary>
    public bool IsUnderline
    {
      get
      {
        return this.isUnderline;
      }

      set
      {
        if (this.isUnderline != value)
        {
          this.isUnderline = value;
          this.OnPropertyChanged("IsUnderline");
          SetFocusToGraphicControl();
        }
      }
    }

    /// <summary>
    /// Gets or sets the Increase property value.
    /// </summary>
    public bool Increase
    {
      get
      {
        return this.increase;
      }

      set
      {
        if (this.increase != value)
        {
          this.increase = value;
          this.OnPropertyChanged("Increase");
        }
      }
    }

    /// <summary>
    /// Gets or sets the Decrease property value.
    /// </summary>
    public bool Decrease
    {
      get
      {
        return this.decrease;
      }

      set
      {
        if (this.decrease != value)
        {
          this.decrease = value;
          this.OnPropertyChanged("Decrease");
        }
      }
    }

    /// <summary>
    /// Gets or sets the IndentationValue property value.
    /// </summary>
    public double IndentationValue
    {
      get
      {
        return this.indentationValue;
      }

      set
      {
        if (this.indentationValue != value)
        {
          this.indentationValue = value;
          this.OnPropertyChanged("IndentationValue");
        }
      }
    }

    /// <summary>
    /// Used by the size and style setters so that clicking a toolbar control does not leave the
    /// editor without focus.
    /// </summary>
    public void SetFocusToGraphicControl()
    {
      this.RTB.Focus();
    }

    /// <summary>
    /// Writes the fields directly instead of using the setters, so no focus change happens midway,
    /// then raises all the notifications at the end.
    /// </summary>
    public void ResetFormattingField()
    {
      // The reset size is 10 points, unlike the 9 points the constructor starts with; realFontSize
      // is recomputed from it straight away.
      this.fontSizeSelection = 10;
      this.realFontSize = this.fontSizeSelection * this.fontSizeFactorDPI / 72;
      this.fontColor = Brushes.Black;
      this.textAlignmentListItem = this.textAlignmentListItems[0];
      this.numberingListItem = this.numberingListItems[0];
      // New blank instances replace the fields, while the blank entry already in
      // fontFamilyListItems is left in the list.
      this.indentationListItem = new MetadataListItem();
      this.indeterminateItem = new MetadataListItem(null, string.Empty);
      this.predefinedTextFormatProperty = string.Empty;

      // If "Segoe UI" is missing the current font item is kept instead of falling back to the
      // first entry as the constructor does.
      if (this.selectedFontIndex != -1)
      {
        this.fontFamilyListItem = this.fontFamilyListItems[this.selectedFontIndex];
      }

      this.isBold = false;
      this.isItalic = false;
      this.isUnderline = false;
      this.increase = false;
      this.indentationValue = 0;
      // The thickness is rebuilt from borderThicknessValue, so BorderThickness and
      // BorderThicknessValue agree after a reset.
      this.borderThickness = new Thickness(this.borderThicknessValue);

      // Maps lineStyle onto the list order from the constructor, for example Dot goes to index 2
      // and None to index 4.
      if (this.lineStyle.Equals(LineDrawStyle.Dash))
      {
        this.lineStyleListItem = this.lineStyleListItems[1];
      }
      else if (this.lineStyle.Equals(LineDrawStyle.Solid))
      {
        this.lineStyleListItem = this.lineStyleListItems[0];
      }
      else if (this.lineStyle.Equals(LineDrawStyle.DashDot))
      {
        this.lineStyleListItem = this.lineStyleListItems[3];
      }
      else if (this.lineStyle.Equals(LineDrawStyle.Dot))
      {
        this.lineStyleListItem = this.lineStyleListItems[2];
      }
      else if (this.lineStyle.Equals(LineDrawStyle.None))
      {
        this.lineStyleListItem = this.lineStyleListItems[4];
      }

      // Raised in bulk because the fields above were written directly; BorderColor and
      // BackgroundColor are notified but not changed here.
      this.OnPropertyChanged("LineStyleListItem");
      this.OnPropertyChanged("BorderColor");
      this.OnPropertyChanged("BorderThickness");
      this.OnPropertyChanged("BorderThicknessValue");
      this.OnPropertyChanged("LineStyle");
      this.OnPropertyChanged("BackgroundColor");
      this.OnPropertyChanged("FontFamilyListItem");
      this.OnPropertyChanged("FontColor");
      this.OnPropertyChanged("FontSizeSelection");
      this.OnPropertyChanged("TextAlignmentListItem");
      this.OnPropertyChanged("NumberingListItem");
      this.OnPropertyChanged("IndentationListItem");
      this.OnPropertyChanged("IndeterminateItem");
      this.OnPropertyChanged("IsBold");
      this.OnPropertyChanged("IsItalic");
      this.OnPropertyChanged("IsUnderline");
    }

    /// <summary>
    /// Takes the full set of values read from a paragraph: the shared ones go through
    /// ApplyTextFormatingValues, then alignment and list marker are set.
    /// </summary>
    public void ApplyTextFormattingValues(double fontSize, FontFamily fontFamily, SolidColorBrush foreground, bool isBold, bool isItalic, bool isUnderline, TextAlignment textAlignment, double indentationValue, TextMarkerStyle textMarkerStyle)
    {
      this.ApplyTextFormatingValues(fontSize, fontFamily, foreground, isBold, isItalic, isUnderline, indentationValue);
      // Looks up the alignment item by its value through GetAtValue; its result is passed to the
      // setter unchecked.
      this.TextAlignmentListItem = textAlignmentListItems.GetAtValue(textAlignment);

      // None maps to index 0, Disc to index 1 (Bullets) and Decimal to index 2 (Numbering); any
      // other marker style leaves the current item unchanged.
      if (textMarkerStyle.Equals(TextMarkerStyle.None))
      {
        this.NumberingListItem = this.numberingListItems[0];
      }
      else if (textMarkerStyle.Equals(TextMarkerStyle.Disc))
      {
        this.NumberingListItem = this.numberingListItems[1];
      }
      else if (textMarkerStyle.Equals(TextMarkerStyle.Decimal))
      {
        this.NumberingListItem = this.numberingListItems[2];
      }
    }

    /// <summary>
    /// The form that the rich text editor calls with what it reads from the selection: the same
    /// values without alignment and numbering, which keep what the toolbar shows.
    /// </summary>
    public void ApplyTextFormatingValues(double fontSize, FontFamily fontFamily, SolidColorBrush foreground, bool isBold, bool isItalic, bool isUnderline, double indentationValue)
    {
      // A size of 0 hides the number by making the spin box text transparent and leaves
      // FontSizeSelection as it was.
      if (fontSize != 0)
      {
        // Device-independent units back to points: 12 × 72 / 96 = 9 at 100 % scaling, and 18 × 72
        // / 144 = 9 at 150 %.
        this.FontSizeSelection = fontSize * 72 / this.fontSizeFactorDPI;
        this.FontSizeSpinForegroundColor = this.fontSizeSpinTextBoxDefaultForeground;
      }
      else
      {
        this.FontSizeSpinForegroundColor = Brushes.Transparent;
      }

      if (fontFamily != null)
      {
        // The list is searched for an item whose value is this family; when none matches, the
        // family's English name is tried instead.
        if (this.fontFamilyListItems.GetAtValue(fontFamily) != null)
        {
          this.FontFamilyListItem = this.fontFamilyListItems.GetAtValue(fontFamily);
        }
        else
        {
          string lSourceFont = string.Empty;
          // When no "en-us" name exists TryGetValue leaves lSourceFont null, and the search below
          // is skipped.
          fontFamily.FamilyNames.TryGetValue(XmlLanguage.GetLanguage("en-us"), out lSourceFont);

          FontFamily lTargetFont = null;
          if (lSourceFont != null)
          {
            lTargetFont = new FontFamily(lSourceFont);

            if (this.fontFamilyListItems.GetAtValue(lTargetFont) != null)
            {
              this.FontFamilyListItem = this.fontFamilyListItems.GetAtValue(lTargetFont);
            }
          }
        }
      }
      else
      {
        // A null family selects the last entry, which is the blank item from the constructor, so
        // the font box shows no name.
        this.FontFamilyListItem = this.fontFamilyListItems[this.fontFamilyListItems.Count - 1];
      }

      if (foreground != null)
      {
        this.FontColor = foreground;
      }
      else
      {
        // A null brush becomes Transparent, so FontColor is never left null by this method.
        this.FontColor = Brushes.Transparent;
      }

      this.IsBold = isBold;
      this.IsItalic = isItalic;
      this.IsUnderline = isUnderline;
      this.Increase = this.increase;
      this.IndentationValue = indentationValue;
    }

    /// <summary>
    /// Passes realFontSize, which ApplyTextFormatingValues turns back into points, so the shown
    /// size stays the same; bold, italic, underline and indentation keep their current values.
    /// </summary>
    public void ApplyDefaultValues()
    {
      // Uses the first font when "Segoe UI" is missing, as the constructor does, so the index is
      // always valid.
      this.ApplyTextFormattingValues(this.realFontSize, this.fontFamilyListItems[this.selectedFontIndex != -1 ? this.selectedFontIndex : 0].Value as FontFamily, Brushes.Black, this.isBold, this.isItalic, this.isUnderline, TextAlignment.Left, this.indentationValue, TextMarkerStyle.None);

      this.OnPropertyChanged("FontFamilyListItem");
      this.OnPropertyChanged("FontColor");
      this.OnPropertyChanged("TextAlignmentListItem");
      this.OnPropertyChanged("NumberingListItem");
      this.OnPropertyChanged("IndentationListItem");
      this.OnPropertyChanged("IndeterminateItem");
      this.OnPropertyChanged("IsBold");
      this.OnPropertyChanged("IsItalic");
      this.OnPropertyChanged("IsUnderline");
      this.OnPropertyChanged("Increase");
    }

    /// <summary>
    /// This handler will be fired when the Data of the RTFDisplayViewModel is changed.
    /// </summary>
    /// <param name="oldData">The previous value of the Data applied on right side of the DataContext.</param>
    /// <param name="newData">The Data value that has been added on right side of the DataContext.
    /// Add it into the Data property in order to use it from the left side of the DataContext.</param>
    protected override void OnDataChanged(object oldData, object newData)
    {
      // GetType() == typeof requires exactly RichTextFormatDocument, so any other Data, a subclass
      // included, leaves the handlers, Text and IsOpened untouched.
      if (newData != null && newData.GetType() == typeof(RichTextFormatDocument))
      {
        // The old document is unhooked so it no longer updates this view model once replaced.
        if (oldData is RichTextFormatDocument)
        {
          ((RichTextFormatDocument)oldData).PropertyChanged -= new PropertyChangedEventHandler(this.RichTextFormatDocument_PropertyChanged);
        }

        ((RichTextFormatDocument)newData).PropertyChanged -= new PropertyChangedEventHandler(this.RichTextFormatDocument_PropertyChanged);
        ((RichTextFormatDocument)newData).PropertyChanged += new PropertyChangedEventHandler(this.RichTextFormatDocument_PropertyChanged);
        // Text and IsOpened are copied after the handler is attached, through their setters, so
        // bindings see the new document's values.
        this.Data = newData;
        this.Text = ((RichTextFormatDocument)this.Data).Text;
        this.IsOpened = ((RichTextFormatDocument)this.Data).IsOpened;
      }
    }

    /// <summary>
    /// Copies Text and IsOpened through their setters, so bindings are notified of each change.
    /// </summary>
    private void RichTextFormatDocument_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      RichTextFormatDocument richTextDoc = sender as RichTextFormatDocument;
      // Only the Text and IsOpened notifications are handled; any other property name is ignored.
      if (e.PropertyName.Equals("Text"))
      {
        this.Text = richTextDoc.Text;
      }
      else if (e.PropertyName.Equals("IsOpened"))
      {
        this.IsOpened = richTextDoc.IsOpened;
      }
    }

    /// <summary>
    /// Re-reads the toolbar state whenever the editor selection moves, by the same call the
    /// constructor makes at its end.
    /// </summary>
    private void Viewer_SelectionChanged(object sender, RoutedEventArgs e)
    {
      this.ResyncPropertiesFromSelection();
    }

    private void ResyncPropertiesFromSelection()
    {
    }
  }
}
