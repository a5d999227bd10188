/*
 * Shows a point-spread-function image as PSF, OTF or slice OTF, in lateral or axial view, by
 * running the nested PSFDisplay function on the source document and presenting its output as
 * ViewImage. When the source is already an OTF of exactly the selected type, the DFT viewer base
 * class draws it instead. GetRenderImageAccessor starts the computation and subscribes to the
 * source document, so that later edits invalidate the view. OnPSFDisplayCompleted then collects
 * the result and marks the view valid. ReadPixel maps view positions back to source pixels where
 * it can, and CensorInfoItemValues filters the acquisition parameters it reads from the PSF
 * metadata through reflection.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using CyriTix;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro;

namespace CyriTix.View
{
  internal partial class PSFViewerPlugin : DFTViewerPlugin
  {
    /// <summary>
    /// Shared validity flag read by IsRenderedViewValid and IsViewValid. It becomes true only when
    /// a computation completes, and is cleared by mode changes or source data changes so that the
    /// next render request recomputes.
    /// </summary>
    private bool isViewValid = false;
    /// <summary>
    /// Set while OnPSFDisplayCompleted raises the new-bitmap notification, so DocumentDataChanged
    /// ignores data events from that refresh instead of invalidating the result just produced.
    /// </summary>
    private bool lockDocumentChanged = false;
    /// <summary>
    /// Prevents a second PSFDisplay run from starting until OnPSFDisplayCompleted clears it.
    /// </summary>
    private bool isRunning = false;
    /// <summary>
    /// Set when the view is invalidated while a run of this plugin or of its DFT base is in
    /// progress, so its result is not marked valid.
    /// </summary>
    private bool invalidatedWhileRunning = false;
    /// <summary>
    /// Flat copy of an OTF result, built in OnPSFDisplayCompleted; ReadPixel reads from it while
    /// the base DFT view is valid.
    /// </summary>
    private ImageDocument intermediateImage;
    /// <summary>
    /// The processing function; its Input is the current source document, and its ViewMode flags
    /// hold both the selected mode and the Axial bit.
    /// </summary>
    private PSFDisplay psfDisplayFunction;
    private MetadataListItemCollection viewModeListItems;
    /// <summary>
    /// Parameter rows exposed through InfoItems, created once in the constructor in display order.
    /// </summary>
    private ObservableCollection<InfoItem> infoItems;

    public PSFViewerPlugin()
      : base()
    {
      psfDisplayFunction = new PSFDisplay();
      // Entries alternate between a mode value and its label, three modes in all; Axial is not
      // offered here because AxialView toggles it separately.
      viewModeListItems = new MetadataListItemCollection( new object[] { PSFViewModes.PSF, "@PSFViewerPlugin_PSF|PSF", PSFViewModes.OTF, "@PSFViewerPlugin_OTF|OTF", 
        PSFViewModes.SliceOTF, "@PSFViewerPlugin_SliceOTF|SliceOTF" } );
      infoItems = new ObservableCollection<InfoItem>();
      FillInfoItems();
    }

    ~PSFViewerPlugin()
    {
      // Detaches the handlers from the last source document so its events no longer reach this
      // instance.
      var document = psfDisplayFunction.Input as DocumentBase;
      if( document != null )
      {
        document.DataChanged -= DocumentDataChanged;
        document.PropertyChanged -= DocumentPropertyChanged;
        document.Closed -= DocumentClosed;
      }
    }

    public override MetadataListItemCollection ViewModeListItems
    {
      get { return viewModeListItems; }
    }

    public override object InfoItems
    {
      get { return infoItems; }
    }

    public override bool IsRenderedViewValid
    {
      get { return isViewValid; }
    }

    /// <summary>
    /// Raises the change notification only on an actual change; base.IsViewValid is a separate flag
    /// for the DFT rendering, and the setters below clear both.
    /// </summary>
    public override bool IsViewValid
    {
      get { return isViewValid; }
      set
      {
        if( !value && ( isRunning || IsRunning ) )
          invalidatedWhileRunning = true;
        if( isViewValid != value )
        {
          isViewValid = value;
          OnPropertyChanged( "IsViewValid" );
        }
      }
    }

    public override object ViewMode
    {
      // The getter strips the Axial bit, so PSF | Axial reads as PSF and matches an entry of
      // ViewModeListItems.
      get { return psfDisplayFunction.ViewMode & (PSFViewModes.PSF | PSFViewModes.OTF | PSFViewModes.SliceOTF); }
      set
      {
        var oldValue = psfDisplayFunction.ViewMode;
        if( oldValue != (PSFViewModes)value )
        {
          IsViewValid = false;
          base.IsViewValid = false;
          psfDisplayFunction.ViewMode = (PSFViewModes)value;
          // Assigning the new mode replaces all flags, so the Axial bit of the old value is copied
          // over; switching from PSF | Axial to OTF yields OTF | Axial.
          if( ( oldValue & PSFViewModes.Axial ) != 0 )
            psfDisplayFunction.ViewMode |= PSFViewModes.Axial;
          OnPropertyChanged( "ViewMode" );

          // Both validity flags were cleared above, so the bitmap request that follows leads to a
          // fresh computation.
          RaiseNewBitmapAvailable();
        }
      }
    }

    public bool AxialView
    {
      get { return ( psfDisplayFunction.ViewMode & PSFViewModes.Axial ) != 0; }
      set
      {
        // Compares the current Axial bit with the requested value, so assigning the same value
        // again triggers no recomputation.
        if( ( ( psfDisplayFunction.ViewMode & PSFViewModes.Axial ) != 0 ) != value )
        {
          IsViewValid = false;
          base.IsViewValid = false;
          if( value )
            psfDisplayFunction.ViewMode |= PSFViewModes.Axial;
          else
            psfDisplayFunction.ViewMode &= ~PSFViewModes.Axial;
          OnPropertyChanged( "AxialView" );

          RaiseNewBitmapAvailable();
        }
      }
    }

    /// <summary>
    /// True makes the next run export a 16-bit PSF instead of building a view;
    /// OnPSFDisplayCompleted resets it to false after that run. The setter invalidates the view
    /// even when the value is unchanged.
    /// </summary>
    public bool ExportedPSF
    {
      get { return psfDisplayFunction.CreateExportPSF; }
      set
      {
        IsViewValid = false;
        base.IsViewValid = false;
        psfDisplayFunction.CreateExportPSF = value;
        OnPropertyChanged( "ExportedPSF" );

        RaiseNewBitmapAvailable();
      }
    }

    /// <summary>
    /// The view image can be wider than the source, as with the mirrored axial PSF, so its size
    /// replaces the original extent once it exists.
    /// </summary>
    public override System.Windows.Size ChangeExtent( System.Windows.Size originalSize )
    {
      if( ViewImage != null )
        return new System.Windows.Size( ViewImage.Bounds.SizeX, ViewImage.Bounds.SizeY );

      return base.ChangeExtent( originalSize );
    }

    /// <summary>
    /// Keeps the start of the requested bounds but takes the size from the view image; returns null
    /// until a view image exists.
    /// </summary>
    public override ImageAccessor GetRenderImageAccessor( SubsetBounds bounds )
    {
      if( ViewImage != null )
      {
        var newBounds = bounds.Clone();
        newBounds.SizeX = ViewImage.Bounds.SizeX;
        newBounds.SizeY = ViewImage.Bounds.SizeY;

        return ViewImage.CreateAccessor().CreateAccessor( newBounds );
      }

      return null;
    }

    public override System.Windows.Media.Imaging.BitmapSource GetThumbnail( ImageAccessor imageAccessor, int size, DisplaySetting displaySetting )
    {
      // A source with fewer than 10 rows forces lateral view; GetRenderImageAccessor and
      // DocumentDataChanged use the same threshold.
      if( imageAccessor.Bounds.SizeY < 10 )
        this.AxialView = false;

      // An OTF source whose type equals the selected mode is drawn by the DFT viewer base class.
      if( RequiresDFTView( imageAccessor.Metadata.Information.Processing.PSF ) )
        return base.GetThumbnail( imageAccessor, size, displaySetting );

      // Requests a render of the whole source; a thumbnail is produced below only if ViewImage is
      // present and valid afterwards.
      this.GetBitmapSource( imageAccessor.Container.CreateAccessor( null ), imageAccessor.Bounds, displaySetting, 1.0, false );
      if( ( ViewImage != null ) && ( isViewValid == true ) )
      {
        var bounds = ViewImage.Bounds.Clone();
        // Each side is clamped to s_MaximumThumbnailSize and the larger side is scaled to size: a
        // 512 x 256 view with size 128 gets the factor 128 / 512 = 0.25.
        bounds.SizeX = System.Math.Min( s_MaximumThumbnailSize, bounds.SizeX );
        bounds.SizeY = System.Math.Min( s_MaximumThumbnailSize, bounds.SizeY );
        var bitmap = ViewImage.CreateAccessor().GetBitmapSource( bounds, ViewImage.Metadata.DisplaySetting, (double)size / System.Math.Max( bounds.SizeX, bounds.SizeY ) );
        // The view is then discarded and marked invalid, so the next render request for the main
        // view computes it afresh.
        isViewValid = false;
        base.IsViewValid = false;
        ViewImage = null;

        return bitmap;
      }

      return null;
    }

    public override ImageAccessor GetRenderImageAccessor( ImageAccessor imageAccessor, SubsetBounds bounds, bool asynchronous )
    {
      // No accessor is handed out while IsRunning reports true.
      if( IsRunning )
        return null;

      if( !isViewValid )
      {
        // Before a recompute, short images are forced to lateral view, and the parameter list is
        // gathered again when the source is a different document from the view image.
        if( imageAccessor.Bounds.SizeY < 10 )
          this.AxialView = false;
        if( imageAccessor.Container != ViewImage )
          GatherInfoItemValues( imageAccessor.Container as ImageDocument );
      }

      // Checked only after the info items are gathered, so the parameter list is filled for OTF
      // sources as well.
      if( RequiresDFTView( imageAccessor.Metadata.Information.Processing.PSF ) )
        return base.GetRenderImageAccessor( imageAccessor, bounds, asynchronous );

      if( !isViewValid )
      {
        // Moves the three event subscriptions from the previous source to the new one, so only one
        // document at a time can invalidate the view.
        var document = psfDisplayFunction.Input as DocumentBase;
        if( document != null )
        {
          document.DataChanged -= DocumentDataChanged;
          document.PropertyChanged -= DocumentPropertyChanged;
          document.Closed -= DocumentClosed;
        }
        psfDisplayFunction.Input = imageAccessor.Container;
        // Passing the existing view image as output lets PSFDisplay write into it; otherwise
        // PreExecuteOverride creates a new document.
        if( ViewImage != null )
          psfDisplayFunction.Output = ViewImage;
        // Removing the handler before adding it keeps exactly one Completed subscription, since
        // OnPSFDisplayCompleted removes it after each run.
        psfDisplayFunction.Completed -= OnPSFDisplayCompleted;
        psfDisplayFunction.Completed += OnPSFDisplayCompleted;
        document = psfDisplayFunction.Input as DocumentBase;
        if( document != null )
        {
          document.DataChanged += DocumentDataChanged;
          document.PropertyChanged += DocumentPropertyChanged;
          document.Closed += DocumentClosed;
        }
        // isRunning stays true until OnPSFDisplayCompleted, so repeated render requests during an
        // asynchronous run do not start the function again.
        if( !isRunning )
        {
          isRunning = true;
          invalidatedWhileRunning = false;
          if( asynchronous )
            psfDisplayFunction.ExecuteAsync( true );
          else
            psfDisplayFunction.Execute();
        }
      }

      // ViewImage is returned only after completion has marked the view valid; while an
      // asynchronous run is still going, this returns null.
      if( ( ViewImage != null ) && ( isViewValid == true ) )
        return ViewImage.CreateAccessor( bounds );

      return null;
    }

    public override object ReadPixel( ImageAccessor imageAccessor, int positionX, int positionY )
    {
      // A position outside the view, or a missing view, reads as the string "-" rather than a
      // pixel.
      if( ( ViewImage == null ) || ( positionX >= ViewImage.Bounds.SizeX ) || ( positionY >= ViewImage.Bounds.SizeY ) || ( positionX < 0 ) || ( positionY < 0 ) )
        return "-";

      if( RequiresDFTView( imageAccessor.Metadata.Information.Processing.PSF ) )
        return base.ReadPixel( imageAccessor, positionX, positionY );

      // base.IsViewValid means the DFT base class has rendered the view, so values come from the
      // flat copy built in OnPSFDisplayCompleted; a stack with more than one Z plane reads as
      // "-h-".
      if( base.IsViewValid && ( intermediateImage != null ) )
      {
        var containerImageAccessor = intermediateImage.CreateAccessor( imageAccessor.Bounds );
        if( containerImageAccessor.Bounds.SizeZ == 1 )
          return base.ReadPixel( containerImageAccessor, positionX, positionY );

        return "-h-";
      }

      if( ViewImage != null )
      {
        var viewAccessor = ViewImage.CreateAccessor( imageAccessor.Bounds );
        if( viewAccessor.Bounds.SizeZ == 1 )
        {
          // calulate the pixel position
          var posBounds = imageAccessor.Bounds.Clone();
          // Narrows the caller's bounds to a 1 x 1 region at the pointed pixel and keeps its other
          // dimensions.
          posBounds.StartX = positionX;
          posBounds.SizeX = 1;
          posBounds.StartY = positionY;
          posBounds.SizeY = 1;

          var viewPSFType = GetContainerPSFType( imageAccessor );
          // When the source already holds the displayed type (Axial bit ignored),
          // GetContainerPixel reads the value from the source pixels. The lateral PSF view,
          // exactly PSF without Axial, skips this and reads the view image.
          if( ( viewPSFType & ~PsfTypes.Axial ) == (PsfTypes)ViewMode && psfDisplayFunction.ViewMode != PSFViewModes.PSF ) // read directly from the pixels
            return this.GetContainerPixel( imageAccessor, posBounds );

          // Float values are divided by the maximum of DisplayPixelType, so a stored value equal
          // to that maximum reads as 1; other pixel types are returned as read.
          var pixelValue = viewAccessor.ReadPixel( posBounds );
          switch( pixelValue.GetType().Name )
          {
            case "Gray64ComplexFloatPixel":
              var pixelComplex = (Gray64ComplexFloatPixel)pixelValue;
              var maximum = PixelHelper.GetMaxValue( psfDisplayFunction.DisplayPixelType );
              pixelComplex.Real = pixelComplex.Real / (float)maximum;
              pixelComplex.Imaginary = pixelComplex.Imaginary / (float)maximum;
              return pixelComplex;

            case "Gray32FloatPixel":
              var pixelFloat = (Gray32FloatPixel)pixelValue;
              var maximum2 = PixelHelper.GetMaxValue( psfDisplayFunction.DisplayPixelType );
              pixelFloat.Value = pixelFloat.Value / (float)maximum2;
              return pixelFloat;
          }

          return pixelValue;
        }
        else
          return "-h-";
      }

      return "--";
    }

    #region overrides

    protected override void OnDFTDisplayCompleted( object sender, FunctionCompletedEventArgs e )
    {
      // Gives the DFT result a 0 to 1 mapping with gamma 0.4 before the base class finishes;
      // PSFDisplay applies the same mapping in PostExecuteOverride.
      SetDataMapping( ViewImage, 0d, 1d, 0.4 );
      base.OnDFTDisplayCompleted( sender, e );
      IsViewValid = !invalidatedWhileRunning;
      invalidatedWhileRunning = false;
    }

    private static void SetDataMapping( ImageDocument image, double low, double high, double gamma )
    {
      // Applies the same low, high and gamma values to every channel of the display setting.
      foreach( var channel in image.Metadata.DisplaySetting.Channels )
      {
        channel.Low = low;
        channel.High = high;
        channel.Gamma = gamma;
      }
    }

    #endregion

    private void OnPSFDisplayCompleted( object sender, FunctionCompletedEventArgs e )
    {
      // The export flag is one-shot: it is cleared after each run, and the change is announced so
      // bound controls update.
      if( psfDisplayFunction.CreateExportPSF )
      {
        psfDisplayFunction.CreateExportPSF = false;
        OnPropertyChanged( "ExportedPSF" );
      }

      // Removed here and added again by GetRenderImageAccessor before the next run.
      psfDisplayFunction.Completed -= OnPSFDisplayCompleted;

      if( e.Error != null )
        ErrorMessageBox.ShowDialog( sender.ToString() + "\n" + e.Error.Message, e.Error.StackTrace );

      // Output is cleared once its result is taken, so the next run either receives ViewImage
      // again or creates a fresh document.
      if( psfDisplayFunction.Output != null )
        ViewImage = psfDisplayFunction.Output as ImageDocument;
      psfDisplayFunction.Output = null;

      // When the result is itself an OTF of the displayed type, a flat copy is kept for ReadPixel
      // and the base class renders the result through its DFT path.
      if( ( ViewImage != null ) && RequiresDFTView( ViewImage.Metadata.Information.Processing.PSF ) )
      {
        var copyFlat = new CopyImageFlat();
        copyFlat.Input = ViewImage;
        copyFlat.Output = new ImageDocument();
        copyFlat.Execute();
        intermediateImage = copyFlat.Output as ImageDocument;

        base.GetRenderImageAccessor( ViewImage.CreateAccessor(), ViewImage.Bounds, true );
        IsViewValid = !invalidatedWhileRunning;
        isRunning = false;
      }
      else
      {
        IsViewValid = !invalidatedWhileRunning;
        isRunning = false;
        invalidatedWhileRunning = false;

        // lockDocumentChanged brackets the notification, so data events raised by the refresh do
        // not clear isViewValid.
        lockDocumentChanged = true;
        this.RaiseNewBitmapAvailable();
        lockDocumentChanged = false;
      }
    }

    private void DocumentDataChanged( object sender, EventArgs e )
    {
      if( !lockDocumentChanged )
      {
        // Sets the field directly, so no IsViewValid notification is raised; the next render
        // request recomputes.
        if( isRunning || IsRunning )
          invalidatedWhileRunning = true;
        isViewValid = false;

        // The axial flag is checked against the new height: 10 or more rows allow axial view,
        // fewer force lateral.
        var document = sender as ImageDocument;
        if( document != null && document.Bounds.SizeY < 10 )
          AxialView = false;
      }
    }

    private void DocumentPropertyChanged( object sender, PropertyChangedEventArgs e )
    {
    }

    private void DocumentClosed( object sender, DocumentCloseEventArgs e )
    {
      // Detaches all three handlers when the source document closes, since no further events from
      // it are needed.
      var document = sender as DocumentBase;
      if( document != null )
      {
        document.DataChanged -= DocumentDataChanged;
        document.PropertyChanged -= DocumentPropertyChanged;
        document.Closed -= DocumentClosed;
      }
    }

    #region private members

    private void FillInfoItems()
    {
      // Each value is a string whose part after '|' names a PSF metadata property, such as
      // NAObjective; CensorInfoItemValues looks values up by that name. Rows given a unit use the
      // two-argument constructor.
      infoItems.Clear();

      infoItems.Add( new InfoItem( "@PSFViewerPlugin_Type|Type" ) );
      infoItems.Add( new InfoItem( "@PSFViewerPlugin_Source|Source" ) );
      infoItems.Add( new InfoItem( "@PSFViewerPlugin_Dimension|Dimension" ) );
      infoItems.Add( new InfoItem( "@PSFViewerPlugin_Instrument|Instrument" ) );
      infoItems.Add( new InfoItem( "@PSFViewerPlugin_ImageFormation|ImageFormation" ) );
      infoItems.Add( new InfoItem( "@PSFViewerPlugin_Illumination|Illumination" ) );
      infoItems.Add( new InfoItem( "@PSFViewerPlugin_PupilGeometry|PupilGeometry" ) );
      infoItems.Add( new InfoItem( "@PSFViewerPlugin_PinholeGeometry|PinholeGeometry" ) );
      infoItems.Add( new InfoItem( "@PSFViewerPlugin_NAObjective|NAObjective" ) );
      infoItems.Add( new InfoItem( "@PSFViewerPlugin_NACondensor|NACondensor" ) );
      infoItems.Add( new InfoItem( "@PSFViewerPlugin_LateralMagnification|LateralMagnification" ) );
      infoItems.Add( new InfoItem( "@PSFViewerPlugin_Optovar|Optovar" ) );
      infoItems.Add( new InfoItem( "@PSFViewerPlugin_UsedCoverglassIndex|UsedCoverglassIndex" ) );
      infoItems.Add( new InfoItem( "@PSFViewerPlugin_DesignCoverglassIndex|DesignCoverglassIndex" ) );
      infoItems.Add( new InfoItem( "@PSFViewerPlugin_UsedCoverglassThickness|UsedCoverglassThickness", "µm" ) );
      infoItems.Add( new InfoItem( "@PSFViewerPlugin_DesignCoverglassThickness|DesignCoverglassThickness", "µm" ) );
      infoItems.Add( new InfoItem( "@PSFViewerPlugin_UsedImmersionIndex|UsedImmersionIndex" ) );
      infoItems.Add( new InfoItem( "@PSFViewerPlugin_DesignImmersionIndex|DesignImmersionIndex" ) );
      infoItems.Add( new InfoItem( "@PSFViewerPlugin_WorkingDistance|WorkingDistance", "µm" ) );
      infoItems.Add( new InfoItem( "@PSFViewerPlugin_EmbeddingIndex|EmbeddingIndex" ) );
      infoItems.Add( new InfoItem( "@PSFViewerPlugin_EmbeddingThickness|EmbeddingThickness", "µm" ) );
      infoItems.Add( new InfoItem( "@PSFViewerPlugin_PinholeSize|PinholeSize", "AU" ) );
      infoItems.Add( new InfoItem( "@PSFViewerPlugin_IlluminationWavelength|IlluminationWavelength", "nm" ) );
      infoItems.Add( new InfoItem( "@PSFViewerPlugin_DetectionWavelength|DetectionWavelength", "nm" ) );
      infoItems.Add( new InfoItem( "@PSFViewerPlugin_TransverseResolution|TransverseResolution", "µm" ) );
      infoItems.Add( new InfoItem( "@PSFViewerPlugin_AxialResolution|AxialResolution", "µm" ) );
      infoItems.Add( new InfoItem( "@PSFViewerPlugin_ReferenceSphereSize|ReferenceSphereSize", "µm" ) );
    }

    /// <summary>
    /// One parameter row: Value holds the key string, and Text1 lives in the wrapped
    /// MetadataListItem. Text2 is the shown value text and starts as "-" with the one- and
    /// two-argument constructors; Unit is shown next to it.
    /// </summary>
    public class InfoItem
    {
      private MetadataListItem listItem;
      private string text2;
      private string unit;

      /// <summary>
      /// Per-channel texts, empty until filled.
      /// </summary>
      private Collection<string> channelText = new Collection<string>();

      public InfoItem( object value, string text1, string text2, string unit )
      {
        listItem = new MetadataListItem( value, text1 );
        this.text2 = text2;
        this.unit = unit;
      }

      /// <summary>
      /// Leaves the unit null.
      /// </summary>
      public InfoItem( object value, string text1, string text2 )
      {
        listItem = new MetadataListItem( value, text1 );
        this.text2 = text2;
      }

      /// <summary>
      /// Text1 starts empty, and Text2 holds "-" until a value is filled in.
      /// </summary>
      public InfoItem( object value, string unit )
      {
        listItem = new MetadataListItem( value, string.Empty );
        this.text2 = "-";
        this.unit = unit;
      }

      public InfoItem( object value )
      {
        listItem = new MetadataListItem( value, string.Empty );
        this.text2 = "-";
      }

      public string Unit
      {
        get { return unit; }
        set { unit = value; }
      }

      public Collection<string> ChannelText
      {
        get { return channelText; }
        set { channelText = value; }
      }

      #region public properties

      public object Value
      {
        get { return listItem.Value; }
        set { listItem.Value = value; }
      }

      public string Text1
      {
        get { return listItem.Text; }
        set { listItem.Text = value; }
      }

      public string Text2
      {
        get { return text2; }
        set { text2 = value; }
      }

      #endregion
    }

    #region PSFDisplay

    /// <summary>
    /// Processing function behind the view. PreExecuteOverride wires a PSFConverter to the same
    /// input and output documents, and ExecuteCore runs it, or the 16-bit export, inside a
    /// FunctionComposer. PostExecuteOverride then takes the converter's output and applies the
    /// display mapping.
    /// </summary>
    internal class PSFDisplay : ImageProcessingFunction1In1Out
    {
      #region private members

      private FunctionComposer composer;
      private PSFConverter psfConverter;
      private PSF16BitExport psfExport;
      private BorderUtility mirrorExtension;
      private PsfTypes inputType = PsfTypes.None;
      /// <summary>
      /// Defaults to axial PSF, the one mode that ExecuteCore mirrors.
      /// </summary>
      private PSFViewModes viewMode = PSFViewModes.PSF | PSFViewModes.Axial;

      #endregion

      #region ctor

      public PSFDisplay()
      {
        // Registers ViewMode as a function property, matching the attribute on the property below.
        this.Metadata.Add( new FunctionPropertyMetadata( "ViewMode" ) );

        this.psfConverter = new PSFConverter( this ) { IsJobmanagerVisible = false };

        this.psfExport = new PSF16BitExport( this ) { IsJobmanagerVisible = false, UseDirtyHandling = false };

        // Only Left is set, per run in ExecuteCore; the other borders stay 0, so the image grows
        // on the left only.
        this.mirrorExtension = new BorderUtility
        {
          IsJobmanagerVisible = false,
          UseDirtyHandling = false,
          Dimension3rd = ThirdProcessingDimension.Ignore,
          BorderMode = Imaging.Primitives.BorderMode.Reflect,
          ShowTiles = false,
          Top = 0,
          Right = 0,
          Bottom = 0,
        };

        this.psfConverter.UseDirtyHandling = false;
        this.UseDirtyHandling = false;
      }

      #endregion

      #region public members

      [FunctionProperty]
      public PSFViewModes ViewMode
      {
        get { return this.viewMode; }
        set { this.viewMode = value; }
      }

      public Imaging.PixelType DisplayPixelType
      {
        // Always Gray8; ReadPixel divides float view values by this type's maximum.
        get { return Imaging.PixelType.Gray8; }
      }

      public bool CreateExportPSF
      {
        get;
        set;
      }

      #endregion

      #region overrides

      public override ProgressInfo GetProgressInfo()
      {
        // Copied to a local because ExecuteCore sets the field to null in its finally block;
        // progress is delegated to the composer only while a run is active.
        var composer = this.composer;
        var progressInfo = base.GetProgressInfo();
        return composer == null ? progressInfo : composer.GetProgressInfo( progressInfo );
      }

      protected override void PreExecuteOverride()
      {
        var inputImage = this.Input as ImageDocument;
        if( inputImage != null )
        {
          var psfMetadata = inputImage.Metadata.Information.Processing.PSF;
          // Without a type in the metadata, inputType keeps its previous value.
          if( psfMetadata.HasType ) this.inputType = psfMetadata.Type.Value;
        }

        // Reuses an output supplied by the viewer, otherwise creates one; the converter writes
        // into this same document.
        if( this.Output == null ) this.Output = new ImageDocument();

        // The view mode flags are passed on as the converter's destination type.
        psfConverter.DestinationType = (PsfTypes)viewMode;
        psfConverter.Input = this.Input;
        psfConverter.Output = this.Output;
      }

      protected override void ExecuteCore()
      {
        composer = new FunctionComposer( this );
        try
        {
          if( this.CreateExportPSF )
          {
            this.psfExport.Input = this.Input;
            this.composer.ExecuteSubFunction( this.psfExport, 1 );
            this.psfExport.Input = null;
          }
          else
          {
            // Only the axial PSF view is mirrored; progress is then split 0.5 for conversion and
            // 0.5 for mirroring, otherwise conversion counts fully.
            var mirror = this.Output != null && this.viewMode == ( PSFViewModes.PSF | PSFViewModes.Axial );
            var processingRatio = mirror ? 0.5 : 1;

            this.composer.ExecuteSubFunction( this.psfConverter, processingRatio );

            if( mirror )
            {
              // The width is saved first because the extension changes the output's bounds.
              var bounds = this.Output.Bounds.Clone(); //save bounds
              mirrorExtension.Input = this.Output;
              mirrorExtension.Output = this.Output;
              mirrorExtension.Dimension3rd = ThirdProcessingDimension.Ignore;
              // Mirroring SizeX - 1 columns onto the left gives a symmetric image 2 * SizeX - 1
              // wide: for SizeX 64 the width becomes 127 and source column 0 lands at column 63.
              mirrorExtension.Left = bounds.SizeX - 1;
              composer.ExecuteSubFunction( mirrorExtension, processingRatio );

              var scaling = ( this.Output as ImageDocument ).Metadata.Scaling;
              // Sets the X origin to SizeX - 0.5, which is 63.5 for SizeX 64, next to the mirror
              // column.
              scaling[ "X" ].Origin = bounds.SizeX - 0.5;
            }
          }
        }
        finally
        {
          // Cleared even on failure, so GetProgressInfo falls back to the base progress.
          composer = null;
        }
      }

      protected override void PostExecuteOverride()
      {
        // Takes the converter's output as this function's result and detaches the converter from
        // both documents.
        this.Output = psfConverter.Output;
        psfConverter.Input = null;
        psfConverter.Output = null;

        if( Output != null )
          SetDataMapping( Output as ImageDocument, 0d, 1d, 0.4 );
      }
      #endregion
    }

    #endregion

    /// <summary>
    /// Upper bound per side for the region rendered into a thumbnail.
    /// </summary>
    private const int s_MaximumThumbnailSize = 10000;

    /// <summary>
    /// Returns NotSet when the source metadata carries no PSF type.
    /// </summary>
    private Zenlelio.Micro.Processing.PsfTypes GetContainerPSFType( ImageAccessor image )
    {
      ProcessingPSFMetadata psfMetadata = image.Container.Metadata.Information.Processing.PSF;
      return psfMetadata.HasType ? psfMetadata.Type.Value : PsfTypes.None;
    }

    /// <summary>
    /// Maps a view position to the source image and reads the value there; posBounds is modified in
    /// place.
    /// </summary>
    private object GetContainerPixel( ImageAccessor imageAccessor, SubsetBounds posBounds )
    {
      // "-c-" marks a missing container.
      if( imageAccessor.Container == null )
        return "-c-";

      var posX = posBounds.StartX;
      var posY = posBounds.StartY;

      var imageWidth = imageAccessor.Container.Bounds.SizeX;
      var imageHeight = imageAccessor.Container.Bounds.SizeY;

      var viewPSFType = GetContainerPSFType( imageAccessor );

      var image = imageAccessor.Container.CreateAccessor(imageAccessor.Container.Bounds);

      #region calculate the positions and read from the image

      // A composite axial source is shown mirrored, so the view X is folded back: for width 64,
      // view column 63 maps to 0, column 10 to 53, and column 70 to 7.
      if( AxialView )
      {
        // A non-composite source is a lateral stack, so row y of the axial view stands for plane
        // y, read at the middle row; with 64 rows that is row 32.
        if( ( viewPSFType & PsfTypes.Axial ) == 0 ) //ie. not composite 
        {
          posBounds.StartY = imageHeight / 2;
          posBounds.StartZ = posY;
          posBounds.SizeZ = 1;
        }
        else
          posBounds.StartX = posX < imageWidth ? imageWidth - posX - 1 : posX - imageWidth + 1;
      }
      else
      {
        // A single-row source holds a radial profile: both coordinates are folded about column
        // imageWidth - 1 as above, and the distance from that centre indexes the profile.
        if( imageHeight == 1 ) //ie. the image is not a 3d object !!!
        {
          posX = posX < imageWidth ? imageWidth - posX - 1 : posX - imageWidth + 1;
          posY = posY < imageWidth ? imageWidth - posY - 1 : posY - imageWidth + 1;
          var radiusFloat = (float)System.Math.Sqrt( posX * posX + posY * posY );
          var radiusInt = (int)radiusFloat;

          #region read the integer values

          posBounds.StartX = radiusInt;
          posBounds.StartY = 0;
          var pixel1 = image.CreateAccessor( posBounds ).ReadPixel( posBounds );

          posBounds.StartX = radiusInt + 1;
          var pixel2 = image.CreateAccessor( posBounds ).ReadPixel( posBounds );

          if( ( pixel1 is Gray32FloatPixel ) && ( pixel2 is Gray32FloatPixel ) )
          {
            // Linear interpolation between neighbouring samples: folded (1, 1) gives a radius of
            // about 1.414, so samples 1 and 2 are weighted 0.586 and 0.414; (3, 4) gives exactly
            // 5, so only sample 5 counts.
            var factorFrac = radiusFloat - radiusInt;
            var factorInt = 1f - factorFrac;

            return ( ( (Gray32FloatPixel)pixel1 ).Value * factorInt ) + ( ( (Gray32FloatPixel)pixel2 ).Value * factorFrac );
          }
          // A profile that is not float reads as "-".
          return "-";

          #endregion
        }
      }

      // All other cases read the source at the position as adjusted above.
      return image.CreateAccessor( posBounds ).ReadPixel( posBounds );

      #endregion
    }

    /// <summary>
    /// True only for an OTF or slice OTF source whose type equals the selected view mode exactly,
    /// Axial bit included; in every other case PSFDisplay computes the view.
    /// </summary>
    private bool RequiresDFTView( ProcessingPSFMetadata parameter )
    {
      if( parameter.HasType )
      {
        PsfTypes inputType = parameter.Type.Value;
        if( ( inputType & ( PsfTypes.SliceOtf | PsfTypes.Otf ) ) != 0 )
        {
          PsfTypes selectedMode = (PsfTypes)this.psfDisplayFunction.ViewMode;
          if( selectedMode != inputType )
            return false;

          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Returns a new collection of the rows worth showing. A row is dropped when its Has property
    /// is false, its value is null, or a rule below applies; some kept rows get a localized warning
    /// appended to Text2.
    /// </summary>
    private ObservableCollection<InfoItem> CensorInfoItemValues( ObservableCollection<InfoItem> rawItems, ProcessingPSFMetadata parameters )
    {
      var censored = new ObservableCollection<InfoItem>();

      foreach( var item in rawItems )
      {
        var keepItem = true;

        string valueName = item.Value as string;
        // The property name is the text after the first '|'; without a '|', IndexOf returns -1 and
        // the whole string is used.
        valueName = valueName.Substring( valueName.IndexOf( '|' ) + 1 );
        // A null result means no Has property was found, and the row is then kept.
        var hasProperty = GetParameterValue( parameters, "Has" + valueName );

        // filter items which are not given in the file
        if( hasProperty != null && !(bool)hasProperty )
        {
          keepItem = false;
        }
        else
        {
          var value = GetParameterValue( parameters, valueName );

          // also remove empty values
          if( value == null )
          {
            keepItem = false;
          }
          else
          {
            switch( valueName )
            {
              #region wavelengths and magnifications

              // These are hidden when NaN.
              case "IlluminationWavelength":
              case "TransverseResolution":
              case "AxialResolution":
              case "NAObjective":
              case "LateralMagnification":
                if( double.IsNaN( (double)value ) )
                  keepItem = false;
                break;

              #endregion

              #region source

              case "Source":
                if( (Zenlelio.Micro.Processing.PsfSource)value == Zenlelio.Micro.Processing.PsfSource.NotSet )
                  keepItem = false;
                break;

              #endregion

              #region instruments

              case "Instrument":
                if( (Instrument)value == Zenlelio.Micro.Processing.Instrument.NotSet )
                  keepItem = false;
                break;

              #endregion

              #region image formation

              case "ImageFormation":
                if( (ImageFormation)value == ImageFormation.NotSet )
                  keepItem = false;
                break;

              #endregion

              #region illumination

              case "Illumination":
                if( (Illumination)value == Illumination.NotSet )
                  keepItem = false;
                break;

              #endregion

              #region detection wavelength

              case "DetectionWavelength":
                // The detection wavelength is hidden when it equals the illumination wavelength,
                // so one value shows when both match.
                var illWavelength = GetParameterValue( parameters, "IlluminationWavelength" );
                // don't show identical illumination wavelengths
                if( illWavelength != null && (double)value == (double)illWavelength )
                  keepItem = false;
                break;

              #endregion

              #region optovar

              case "Optovar":
                // An optovar of 1 or below is hidden; 1.25 would be shown.
                if( (double)value <= 1 ) // don't show optovar factors less or equal than 1
                  keepItem = false;
                break;

              #endregion

              #region working distance

              case "WorkingDistance":
              case "EmbeddingThickness":
                if( (double)value == 0 )
                  keepItem = false;
                break;

              #endregion

              #region embedding index

              // Shown, with a sample-index warning, only when it differs from the used immersion
              // index and that index is at least 1.1; an immersion index of 1.0 hides it.
              case "EmbeddingIndex":
                var immersionIndex = GetParameterValue( parameters, "UsedImmersionIndex" );
                if( immersionIndex == null || ( (double)value == (double)immersionIndex ) || (double)immersionIndex < 1.1 )
                  keepItem = false;
                else
                  item.Text2 += " " + Localizer.Instance.GetString( "PSFWarning_SampleIndex", "warning" );
                break;

              #endregion

              #region pupli geometry

              // The back focal plane geometry is hidden; every other geometry is shown.
              case "PupilGeometry":
                if( (PupilGeometry)value == PupilGeometry.BackFocalPlane )
                  keepItem = false;
                break;

              #endregion

              #region pinhole size / geometry

              case "PinholeSize":
                if( double.IsNaN( (double)value ) || (double)value == 0 )
                  keepItem = false;
                break;

              case "PinholeGeometry":
                // Geometry is kept only when a nonzero, non-NaN pinhole size exists.
                var pinholeSize = GetParameterValue( parameters, "PinholeSize" );

                // only show pinhole geometry parameters if a pinhole size was used
                if( pinholeSize == null || double.IsNaN( (double)pinholeSize ) || (double)pinholeSize == 0 )
                  keepItem = false;
                break;

              #endregion

              #region NA condensor

              case "NACondensor":
                // The condenser NA is kept only for wide-field illumination.
                var illMode = GetParameterValue( parameters, "Illumination" );
                // don't show the value if it was used with wide field illinmination
                if( (Illumination)illMode != Illumination.Wide )
                  keepItem = false;
                break;

              #endregion

              #region used coverglass index

              case "UsedCoverglassIndex":
                // A used index that differs from the design index is shown with a coverslip
                // warning. The DesignCoverglassIndex case hides the design value when both match,
                // so a mismatch shows both rows and a match shows only the design row.
                var designCoverglassIndex = GetParameterValue( parameters, "DesignCoverglassIndex" );
                // don't show identical values
                if( designCoverglassIndex == null || ( (double)value == (double)designCoverglassIndex ) )
                  keepItem = false;
                else
                  item.Text2 += " " + Localizer.Instance.GetString( "PSFWarning_CoverslipIndex", "warning" );
                break;

              #endregion

              #region design coverglass index

              case "DesignCoverglassIndex":
                // done't show if identical to used coverglass index
                var usedCoverglassIndex = GetParameterValue( parameters, "UsedCoverglassIndex" );
                if( usedCoverglassIndex != null && (double)value == (double)usedCoverglassIndex )
                  keepItem = false;
                break;

              #endregion

              #region used coverglass thickness

              case "UsedCoverglassThickness":
                // Same pairing as the coverglass index: on a mismatch both thicknesses show and
                // the used one carries a warning.
                var designCoverglassThickness = GetParameterValue( parameters, "DesignCoverglassThickness" );
                // don't show identical values
                if( designCoverglassThickness == null || ( (double)value == (double)designCoverglassThickness ) )
                  keepItem = false;
                else
                  item.Text2 += " " + Localizer.Instance.GetString( "PSFWarning_CoverslipThickness", "warning" );

                break;

              #endregion

              #region design coverglass thickness

              case "DesignCoverglassThickness":
                // don't show if identical to used coverglass thickness
                var usedCoverglassThickness = GetParameterValue( parameters, "UsedCoverglassThickness" );
                if( usedCoverglassThickness != null && (double)value == (double)usedCoverglassThickness )
                  keepItem = false;
                break;

              #endregion

              #region user immersion index

              case "UsedImmersionIndex":
                // With an equal or missing design index, the row is kept only at 1.1 or above, so
                // 1.518 is shown and 1.0 hidden; a differing design index keeps it with an
                // immersion warning.
                var designImmersionIndex = GetParameterValue( parameters, "DesignImmersionIndex" );
                // don't show identical values
                if( designImmersionIndex == null || ( (double)value == (double)designImmersionIndex ) )
                {
                  if( (double)value < 1.1 )
                    keepItem = false;
                }
                else
                  item.Text2 += " " + Localizer.Instance.GetString( "PSFWarning_ImmersionIndex", "warning" );
                break;

              #endregion

              #region desing immersion index

              case "DesignImmersionIndex":
                // don't show identical values
                var usedImmersionIndex = GetParameterValue( parameters, "UsedImmersionIndex" );
                if( usedImmersionIndex != null && (double)value == (double)usedImmersionIndex )
                  keepItem = false;
                break;

              #endregion

            }
          }
        }

        if( keepItem )
          censored.Add( item );
      }

      return censored;
    }

    /// <summary>
    /// Finds a public property by name through reflection and returns its value, or null when
    /// nothing matches. On ProcessingPSFMetadata, every property whose name does not match triggers
    /// a search of the channel metadata, where the first non-null value wins.
    /// </summary>
    private object GetParameterValue( object parameter, string name )
    {
      Type parameterType = parameter.GetType();
      System.Reflection.PropertyInfo[] pis = parameterType.GetProperties();
      foreach( var pi in pis )
      {
        if( pi.Name == name )
        {
          // Both branches read the value, so a property qualifies if it has either a setter or a
          // getter.
          var sm = pi.GetSetMethod();
          if( sm != null )
            return pi.GetValue( parameter, null );
          var gm = pi.GetGetMethod();
          if( gm != null )
            return pi.GetValue( parameter, null );
        }
        else
        {
          if( !( parameter is ProcessingPSFChannelMetadata ) )
            foreach( ProcessingPSFChannelMetadata psfc in ( parameter as ProcessingPSFMetadata ).Channels )
            {
              object returnValue = GetParameterValue( psfc, name );
              if( returnValue != null )
                return returnValue;
            }
        }
      }

      return null;
    }

    #endregion

    /// <summary>
    /// Converts a Gray32Float PSF stack to Gray16 slice by slice, scaling by ushort.MaxValue /
    /// the stack's largest value and clipping to the 16-bit range.
    /// </summary>
    internal class PSF16BitExport : ImageProcessingFunction
    {
      private FunctionComposer composer;
      private PSFConverter psfConverter;

      #region ctor

      public PSF16BitExport( object containerFunction = null )
      {
        this.IsJobmanagerVisible = false;
        this.psfConverter = new PSFConverter( containerFunction )
        {
          IsJobmanagerVisible = false,
          DestinationType = PsfTypes.Float,
        };

        // Frame block mode, with ProcessingDimension set to Z in PreExecuteOverride, decides the
        // blocks handed to Execute3d, which walks them slice by slice.
        this.BlockMode = Imaging.Primitives.Image3dTileMode.Frame;
        this.UseTiling = true;
      }

      #endregion

      #region accessors

      public IImage Input
      {
        get { return this.InputImages.GetItemSafe<IImage>( 0 ); }
        set { this.InputImages.SetItemSafe<IImage>( 0, value ); }
      }

      public override bool SupportsInputPixelType( PixelType pixelType )
      {
        // Only Gray32Float input is accepted, matching the float pointer reads in Execute3d.
        return pixelType == PixelType.Gray32Float;
      }

      public override ProgressInfo GetProgressInfo()
      {
        var composer = this.composer;
        var progressInfo = base.GetProgressInfo();
        return composer == null ? progressInfo : composer.GetProgressInfo( progressInfo );
      }

      protected override void PreExecuteOverride()
      {
        ProcessingDimension = ImageDimension.Z;
      }

      protected override unsafe void Execute3d( Imaging.Primitives.Image3d[] inputs3d, Imaging.Primitives.Image3d[] outputs3d, BlockContext blockContext )
      {
        var input = inputs3d[ 0 ];

        var output = outputs3d[ 0 ];
        // The output takes the input's geometry with Gray16 pixels.
        output.InitializeFrom( input, Imaging.Primitives.Image3dInitializeModes.Extent, Imaging.PixelType.Gray16 );

        var slices = input.Depth;
        // The pixel count per slice is taken from slice 0 and used for every slice.
        var pixels = input[ 0 ].BufferSize / input[ 0 ].GetBytesPerPixel();

        // A float equal to the largest input value maps to 65535, and half of it to 32767.5 before ClipWord.
        float gray32Scaling;
        int slice;

        // Holds both images' buffers locked while the raw pointers are in use.
        using( var locks = new Imaging.Primitives.ImageDataLock( input, output ) )
        {
          var blockMaximum = 0f;
          for( slice = 0; slice < slices; slice++ )
          {
            var maxPixels = (float*)input[ slice ].GetDataBuffer();
            for( int pixel = 0; pixel < pixels; pixel++ )
              if( maxPixels[ pixel ] > blockMaximum )
                blockMaximum = maxPixels[ pixel ];
          }
          gray32Scaling = blockMaximum > 0f ? ushort.MaxValue / blockMaximum : 0f;
          for( slice = 0; slice < slices; slice++ )
          {
            var gray32Pixels = (float*)input[ slice ].GetDataBuffer();
            var gray16Pixels = (ushort*)output[ slice ].GetDataBuffer();

            for( int pixel = 0; pixel < pixels; pixel++ )
            {
              gray16Pixels[ pixel ] = Zenlelio.Micro.Processing.Numerics.IpMath.ClipWord( gray32Pixels[ pixel ] * gray32Scaling );
            }
          }
        }
      }

      #endregion
    }
  }
}
