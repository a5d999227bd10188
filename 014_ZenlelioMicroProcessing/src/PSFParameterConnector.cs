/*
 * Translates between an image document's metadata and a flat PSF parameter store. SaveToXml reads
 * the scaling, PSF processing metadata, SIM grating period and per-channel PSF settings from the
 * document and writes them as invariant strings under fixed element names. LoadFromXml reads those
 * names back into the same metadata. Both methods act on the unwrapped document captured at
 * construction, and the "PSF" document subtype switches both to different scaling and coverslip
 * rules. Matches compares this connector's saved form against another persistable or storage using
 * the tolerance list in constraintList. LoadFromXml ends by comparing against InitialStore, so
 * that store must be set beforehand for the modified flag to be updated.
 */
namespace Zenlelio.Micro.Processing{
  using System;
  using CyriTix.View;
  using Zenlelio.Micro.Metadata;
  using Zenlelio.Micro.Utilities;

  public class PSFParameterConnector : IXPersistable{
    /// <summary>
    /// Written when a channel has no attached PSF name, and substituted on load when the stored
    /// name is empty.
    /// </summary>
    const string DefaultExtPsfName = "None";
    /// <summary>
    /// Serves both as the storage root name used by Matches and as the DocumentSubType value that
    /// marks a PSF document.
    /// </summary>
    const string RootNode = "PSF";
    /// <summary>
    /// Decimal places for most numeric values written by SaveToXml; the two scales use six instead.
    /// </summary>
    const int Digits = 4;

    /// <summary>
    /// Always the unwrapped document: both constructors replace an ImageDocumentWrapper by its
    /// WrappedDocument, so metadata edits land on the underlying document.
    /// </summary>
    Imaging.ImageDocument imageDocument;
    /// <summary>
    /// Tolerances used by Matches; LoadFromXml swaps in a default list while comparing and then
    /// puts this one back.
    /// </summary>
    XPersistableComparer.ConstrainingElements constraintList;

    /// <summary>
    /// Starts with an empty constraint list, so Matches compares with no constraining elements
    /// until Constraints is assigned.
    /// </summary>
    public PSFParameterConnector( Imaging.ImageDocument imageDocument ){
      if( imageDocument is Imaging.ImageDocumentWrapper ){
        this.imageDocument = ((Imaging.ImageDocumentWrapper)imageDocument).WrappedDocument;
      }else{
        this.imageDocument = imageDocument;
      }
      this.constraintList = new XPersistableComparer.ConstrainingElements();
    }

    /// <summary>
    /// Same unwrapping as the other constructor, but the caller's constraint list is stored as
    /// given.
    /// </summary>
    public PSFParameterConnector( Imaging.ImageDocument imageDocument, XPersistableComparer.ConstrainingElements constraintList ){
      if( imageDocument is Imaging.ImageDocumentWrapper ){
        this.imageDocument = ((Imaging.ImageDocumentWrapper)imageDocument).WrappedDocument;
      }else{
        this.imageDocument = imageDocument;
      }
      this.constraintList = constraintList;
    }

    /// <summary>
    /// When set, LoadFromXml also writes coverslip and embedding values into a non-PSF document;
    /// PSF documents receive them regardless of this flag.
    /// </summary>
    public bool WritePermissionForAberrationSpecificValues { get; set; }

    /// <summary>
    /// When set, LoadFromXml returns at once without touching the document.
    /// </summary>
    public bool DocumentReadOnly { get; set; }

    public XPersistableComparer.ConstrainingElements Constraints { 
      get{ return constraintList; }
      set{ constraintList = value; }
    }

    /// <summary>
    /// Reference store for LoadFromXml: after loading, the document state is compared to it to
    /// decide IsMetadataModified; null skips that step.
    /// </summary>
    public IXStorage InitialStore {get; set;}

    /// <summary>
    /// Builds the tolerance list for comparing saved parameter sets; each element pairs a store
    /// element name with an allowed difference, and the optional boolean third argument is passed
    /// as true in chosen cases. With psfParameter, that flag is true for the condenser aperture
    /// unless some channel is diascopic, for the light-sheet aperture unless the instrument is
    /// LightSheet, and for the pinhole unless it is Confocal2. Without psfParameter, those three
    /// get no flag. ignoreAberrations sets the flag on working distance and on all coverslip and
    /// embedding values.
    /// </summary>
    public static XPersistableComparer.ConstrainingElements GetDefaultConstraintList( bool ignoreAberrations, PSFParameter psfParameter = null ) {
      XPersistableComparer.ConstrainingElements retVal = new XPersistableComparer.ConstrainingElements();
      if ( psfParameter != null ){
        // Stays true only if no channel uses diascopic illumination; a single diascopic channel
        // clears it.
        bool condenserDependend = true;
        foreach( var ch in psfParameter.ChannelParameters ){
          if (ch.Illumination == Illumination.Diascopic){
            condenserDependend = false;
            break;
          }
        }
        retVal.Add( new ConstrainingElement( "NACondensor", 0.01, condenserDependend ) );  
        retVal.Add( new ConstrainingElement( "NALightSheet", 0.01, psfParameter.Instrument != Instrument.LightSheet ) );  
        retVal.Add( new ConstrainingElement( "PinholeSize", 0.005, psfParameter.Instrument != Instrument.Confocal2 ) );  
      } else {
        retVal.Add( new ConstrainingElement( "NACondensor", 0.01) );  
        retVal.Add( new ConstrainingElement( "NALightSheet", 0.01 ) );  
        retVal.Add( new ConstrainingElement( "PinholeSize", 0.005 ) );  
      }
      // Elements from here on are added in both branches; the thickness tolerance of 1 and the
      // wavelength tolerance of 0.5 are far coarser than the index tolerances of 0.0005.
      retVal.Add( new ConstrainingElement( "AxialScale", 0.0001 ) );  
      retVal.Add( new ConstrainingElement( "TransverseScale", 0.0001 ) );  
      retVal.Add( new ConstrainingElement( "NAObjective", 0.01 ) );  
      retVal.Add( new ConstrainingElement( "DesignWorkingDistance", 0.001, ignoreAberrations ) );  
      retVal.Add( new ConstrainingElement( "DesignImmersionRefractiveIndex", 0.0005 ) );  
      retVal.Add( new ConstrainingElement( "ImmersionRefractiveIndex", 0.0005 ) );  
      retVal.Add( new ConstrainingElement( "DesignCoverSlipRefractiveIndex", 0.0005, ignoreAberrations ) );  
      retVal.Add( new ConstrainingElement( "CoverSlipRefractiveIndex", 0.0005, ignoreAberrations ) );  
      retVal.Add( new ConstrainingElement( "EmbeddingRefractiveIndex", 0.0005, ignoreAberrations ) );  
      retVal.Add( new ConstrainingElement( "DesignCoverSlipThickness", 1, ignoreAberrations ) );  
      retVal.Add( new ConstrainingElement( "CoverSlipThickness", 1, ignoreAberrations ) );  
      retVal.Add( new ConstrainingElement( "IlluminationWavelength", 0.5 ) );  
      retVal.Add( new ConstrainingElement( "DetectionWavelength", 0.5 ) );  
      return retVal;
    }

    /// <summary>
    /// Accepts either a persistable, compared through the comparer's persistable overload under
    /// RootNode, or a storage, compared after saving this connector into a fresh store named
    /// RootNode. The result is a match when no NotEqual bit is set. Any other argument, null
    /// included, fails both type tests and throws NotSupportedException.
    /// </summary>
    public bool Matches( object other ){
      if( other is IXPersistable ){
        CompareResults result = XPersistableComparer.CompareElements( this, other as IXPersistable, RootNode, constraintList );
        return (result & CompareResults.NotEqual) == 0;
      } else if( other is IXStorage ){
        var tmp = new XStorage( RootNode );
        // SaveToXml can initialize PSF or SIM metadata and pads the PSF channel list, so matching
        // against a storage also changes the document.
        SaveToXml( tmp );
        CompareResults result = XPersistableComparer.CompareElements( tmp, other as IXStorage, constraintList );
        return (result & CompareResults.NotEqual) == 0;
      } 
      throw new NotSupportedException();
    }

    /// <summary>
    /// Copies values from the store into the document's scaling and PSF processing metadata, then
    /// recomputes the modified flag. A missing numeric element reads as NaN and usually leaves the
    /// metadata as it was. Per-channel values and the used immersion index, however, are cleared to
    /// null when missing. Does nothing with no document or when DocumentReadOnly is set.
    /// </summary>
    public void LoadFromXml( IXStorage st ) {
      if( imageDocument == null || DocumentReadOnly ) {
        return;
      }

      var bounds = imageDocument.Bounds.Clone();
      // Number of planes counted from StartZ; the Z scale is written only when this exceeds 1.
      int sizeZ = bounds.SizeZ - bounds.StartZ;

      double tmpTransverse = st.GetElementValue( "TransverseScale", Double.NaN );

      // transverse feeds only Y, while X always takes the raw TransverseScale value.
      double transverse = tmpTransverse;
      double axial = st.GetElementValue( "AxialScale", Double.NaN );
      PsfTypes psfType;
      // For a convolved PSF document, Y takes the axial value instead of the transverse one.
      if (imageDocument.DocumentSubType == RootNode) {
        psfType = PSFAdaptationHelper.CheckPSF(imageDocument);
        if ((psfType & PsfTypes.Convolved) == PsfTypes.Convolved) {
          transverse = axial;
        }
      }
      // Stored scales are in micrometres and are converted to metres by the 1e-6 factor, e.g. 0.1
      // becomes 1e-7. Missing items are created with a micrometre display format.
      var x = imageDocument.Metadata.Scaling["X"] as DistanceUnitItem;
      var y = imageDocument.Metadata.Scaling["Y"] as DistanceUnitItem;
      var z = imageDocument.Metadata.Scaling["Z"] as DistanceUnitItem;
      if( !Double.IsNaN( tmpTransverse ) ) {
        if( x == null ) {
          x = new DistanceUnitItem( tmpTransverse * 1e-6 );
          imageDocument.Metadata.Scaling["X"] = x;
          x.DefaultUnitFormat = "µm";
        } else {
          x.Value = tmpTransverse * 1e-6;
        }
      }
      if( !Double.IsNaN( transverse ) ) {
        if( y == null ) {
          y = new DistanceUnitItem( transverse * 1e-6 );
          imageDocument.Metadata.Scaling["Y"] = y;
          y.DefaultUnitFormat = "µm";
        } else {
          y.Value = transverse * 1e-6;
        }
      }
      if (!Double.IsNaN(axial) && (sizeZ > 1)) {
        if (z == null) {
          z = new DistanceUnitItem( axial * 1e-6);
          imageDocument.Metadata.Scaling["Z"] = z;
          z.DefaultUnitFormat = "µm";
        } else {
          z.Value = axial * 1e-6;
        }
      }
      // A missing dimension reads as None, which changes no scaling and leaves the metadata
      // dimension as it was.
      var psfDimension = st.GetConvertedElementValue( "PsfDimension", PsfDimension.None );

      switch(psfDimension){
      case PsfDimension.More:
      case PsfDimension.None:
        break;
      case PsfDimension.OneDim:
        break;
      // Mirrors SaveToXml: for TwoDimXZ the Y axis carries the axial scale and for ThreeDim the X
      // axis does, so the stored axial value is put back on that axis.
      case PsfDimension.TwoDimXZ:
        if(y != null)
          y.Value = axial * 1e-6;
        break;
      case PsfDimension.ThreeDim:
        if (x != null)
          x.Value = axial * 1e-6;
        break;
      }
      imageDocument.Metadata.Scaling = imageDocument.Metadata.Scaling.Clone();
      var sourdceMetadata = imageDocument.Metadata.Information.Processing.PSF;

      if( psfDimension != PsfDimension.None ) {
        sourdceMetadata.Dimension = psfDimension;
      }

      // The grating period goes into the SIM metadata rather than the PSF metadata, and only when
      // present.
      double workVar = st.GetElementValue( "GratingPeriod", Double.NaN );
      if(!Double.IsNaN(workVar)) {
        imageDocument.Metadata.Information.Processing.SIM.GratingPeriod = workVar;
      }

      workVar = st.GetElementValue( "NAObjective", Double.NaN );
      if( !Double.IsNaN( workVar ) ) {
        sourdceMetadata.NAObjective = workVar;
      }
      workVar = st.GetElementValue( "ObjectiveMagnification", Double.NaN );
      if( !Double.IsNaN( workVar ) ) {
        sourdceMetadata.LateralMagnification = workVar;
      }

      workVar = st.GetElementValue( "OptovarMagnification", Double.NaN );
      if(!Double.IsNaN(workVar)) {
        sourdceMetadata.OptovarMagnification = workVar;
      }

      double workingDistance = st.GetElementValue( "DesignWorkingDistance", Double.NaN );
      if( !Double.IsNaN( workingDistance ) ) {
        sourdceMetadata.WorkingDistance = workingDistance;
      }       
      
      // Orientation always overwrites the metadata; without the element it becomes StageOutLensIn.
      var zStackOrientation = st.GetConvertedElementValue( "Orientation", ZStackOrientation.StageOutLensIn );
      sourdceMetadata.ZStackDirection = zStackOrientation;

      // The used immersion index falls back to the design value; when both are missing it is
      // cleared to null.
      double designImmersionWorkVar = st.GetElementValue( "DesignImmersionRefractiveIndex", Double.NaN );
      workVar = st.GetElementValue( "ImmersionRefractiveIndex", designImmersionWorkVar);
      if(!Double.IsNaN(workVar)) {
        sourdceMetadata.UsedImmersionIndex = workVar;
      } else {
        sourdceMetadata.UsedImmersionIndex = null;
      }

      // PSF documents take every coverslip and embedding value from the store. Design coverslip
      // index and thickness default to 1.5150 and 170. Used values default to the design ones,
      // embedding index to the used immersion index, and embedding thickness to 0. The working
      // distance is assigned here even when it read as NaN.
      if (imageDocument.DocumentSubType == RootNode) {
        if (!Double.IsNaN(designImmersionWorkVar)) {
          sourdceMetadata.DesignImmersionIndex = designImmersionWorkVar;
        } else {
          sourdceMetadata.DesignImmersionIndex = sourdceMetadata.UsedImmersionIndex;
        }
        sourdceMetadata.DesignCoverglassIndex = st.GetElementValue("DesignCoverSlipRefractiveIndex", 1.5150);
        sourdceMetadata.UsedCoverglassIndex = st.GetElementValue("CoverSlipRefractiveIndex", (double)sourdceMetadata.DesignCoverglassIndex);
        sourdceMetadata.DesignCoverglassThickness = st.GetElementValue("DesignCoverSlipThickness", 170d);
        sourdceMetadata.UsedCoverglassThickness = st.GetElementValue("CoverSlipThickness", (double)sourdceMetadata.DesignCoverglassThickness);
        sourdceMetadata.EmbeddingIndex = st.GetElementValue("EmbeddingRefractiveIndex", workVar);
        sourdceMetadata.EmbeddingThickness = st.GetElementValue("EmbeddingThickness", 0d);
        sourdceMetadata.PupilGeometry = st.GetConvertedElementValue( "PupilGeometry", PupilGeometry.LinearXY );
        sourdceMetadata.WorkingDistance = workingDistance;
      }else if (WritePermissionForAberrationSpecificValues) {
        double wv = Double.NaN;
        // Take value of Design-Element, if already set.
        if(sourdceMetadata.HasDesignCoverglassIndex) {
          wv = (double)sourdceMetadata.DesignCoverglassIndex;
          if(Double.IsNaN(wv)) {
            sourdceMetadata.DesignCoverglassIndex = null;
          }
        }
        // The used coverslip index falls back to the current design index, not to the current used
        // index.
        wv = st.GetElementValue("CoverSlipRefractiveIndex", wv);
        if(!Double.IsNaN(wv)) {
          sourdceMetadata.UsedCoverglassIndex = wv;
        } else {
          sourdceMetadata.UsedCoverglassIndex = null;
        }

        wv = sourdceMetadata.HasUsedCoverglassThickness ? (double)sourdceMetadata.UsedCoverglassThickness : Double.NaN;
        wv = st.GetElementValue("CoverSlipThickness", wv);
        if(!Double.IsNaN(wv)) {
          sourdceMetadata.UsedCoverglassThickness = wv;
        } else {
          sourdceMetadata.UsedCoverglassThickness = null;
        }               
        
        wv = sourdceMetadata.HasEmbeddingIndex ? (double)sourdceMetadata.EmbeddingIndex : Double.NaN;
        wv = st.GetElementValue("EmbeddingRefractiveIndex", wv);
        if(!Double.IsNaN(wv)) {
          sourdceMetadata.EmbeddingIndex = wv;
        } else {
          sourdceMetadata.EmbeddingIndex = null;
        }
        wv = sourdceMetadata.HasEmbeddingThickness ? (double)sourdceMetadata.EmbeddingThickness : Double.NaN;
        wv = st.GetElementValue("EmbeddingThickness", wv);
        if (!Double.IsNaN(wv)) {
          sourdceMetadata.EmbeddingThickness = wv;
        } else {
          sourdceMetadata.EmbeddingThickness = null;
        }
      }

      // Load Channel settings.
      var channelsStore = st.GetElement( "Channels" );

      // Without a Channels element the method returns here, so the constraint swap, change
      // notification and modified-flag update below are skipped.
      if( channelsStore == null)
      {
        return;
      }
      // Iterates over the existing metadata channels. Store entries c0, c1, … beyond that count
      // are ignored, and a missing entry leaves its channel unchanged.
      for( int c = 0; c < sourdceMetadata.Channels.Count; c++ )
      {
        var channelStore = channelsStore.GetElement( "c" + c );

        if( channelStore != null )
        {
          var psfChannel = sourdceMetadata.Channels[c];

          // A PSFSource of None, or a missing one, clears the channel source to null.
          var psfSource = channelStore.GetConvertedElementValue( "PSFSource", PsfSource.None );
          if( psfSource != PsfSource.None ) {
            psfChannel.Source = psfSource;
          } else {
            psfChannel.Source = null;
          }

          // PSF settings.
          var attachedPSF = channelStore.GetElementValue( "AttachedPsfName", DefaultExtPsfName );
          if( !String.IsNullOrEmpty( attachedPSF ) ) {
            psfChannel.AttachedPsfName = attachedPSF;
          } else {
            psfChannel.AttachedPsfName = DefaultExtPsfName;
          }

          // For a Model source the optical per-channel values are left untouched; otherwise each
          // missing value is cleared to null.
          if(psfSource != PsfSource.Model) {
            workVar = channelStore.GetElementValue( "NACondensor", Double.NaN );
            if( !Double.IsNaN( workVar ) ) {
              psfChannel.NACondenser = workVar;
            } else {
              psfChannel.NACondenser = null;
            }

            workVar = channelStore.GetElementValue( "NALightSheet", Double.NaN );
            if (!Double.IsNaN(workVar)) {
              psfChannel.NALightSheet = workVar;
            } else {
              psfChannel.NALightSheet = null;
            }

            workVar = channelStore.GetElementValue( "PinholeSize", Double.NaN );
            if( !Double.IsNaN( workVar ) ) {
              psfChannel.PinholeSize = workVar;
            } else {
              psfChannel.PinholeSize = null;
            }

            workVar = channelStore.GetElementValue( "IlluminationWavelength", Double.NaN );
            if(!Double.IsNaN(workVar)) {
              psfChannel.IlluminationWavelength = workVar;
            } else {
              psfChannel.IlluminationWavelength = null;
            }

            workVar = channelStore.GetElementValue( "DetectionWavelength", Double.NaN );
            if( !Double.IsNaN( workVar ) ) {
              psfChannel.DetectionWavelength = workVar;
            } else {
              psfChannel.DetectionWavelength = null;
            }
          }

          var mvpStore = channelStore.GetElement("MultiviewParameter");
          // Cleared first, so a multiview parameter survives only when the store holds a
          // collection whose first item has more than one entry, matching what SaveToXml writes.
          psfChannel.SetMultiviewParameter(null);
          if( mvpStore != null ){
            var transformableItemsCollection = new TransformableItemsCollection();
            transformableItemsCollection.LoadFromXml( mvpStore );
            psfChannel.SetMultiviewParameter((transformableItemsCollection.Count > 0 ) && (transformableItemsCollection[0].Count > 1)
              ? transformableItemsCollection 
              : null );
          }
        }
      }

      // The comparison uses the default tolerances, plus a flagged PSFSource element for non-PSF
      // documents. The caller's list is restored after the InitialStore branch.
      var psfParam = constraintList;
      constraintList = GetDefaultConstraintList( false );
      if( imageDocument.DocumentSubType != RootNode){
        constraintList.Add( new ConstrainingElement( "PSFSource", 0.0, true ) );
      }

      //Notify document that metadata changed.
      imageDocument.RaiseDataChanged( new Document.DataChangedEventArgs( Document.DataChangeHints.OverlayChanged ) );

      // Matches saves the state just loaded and compares it with InitialStore; equality within
      // tolerance clears IsMetadataModified and any difference sets it.
      if( this.InitialStore != null ) {
        var equalState = this.Matches(this.InitialStore);

        if( equalState == true) {
          imageDocument.IsMetadataModified = false;
        } else {
          imageDocument.IsMetadataModified = true;
        }
      }
      constraintList = psfParam;
    }

    /// <summary>
    /// Clears the store, then writes scales, objective, immersion, coverslip, embedding, pupil and
    /// SIM values, plus a Channels element with one c&lt;n&gt; child per PSF channel. Missing
    /// metadata is replaced by defaults rather than omitted. The document itself is altered along
    /// the way: PSF metadata is initialized when absent, SIM metadata is initialized for SIM
    /// documents, and PSF channels are padded up to the image channel count.
    /// </summary>
    public void SaveToXml( IXStorage st ) {
      st.RemoveNodes();
      if( imageDocument == null ) {
        return;
      }

      var bounds = imageDocument.Bounds.Clone();
      int sizeZ = bounds.SizeZ - bounds.StartZ;

      var distanceX = imageDocument.Metadata.Scaling[ "X" ] as DistanceUnitItem;
      var distanceY = imageDocument.Metadata.Scaling[ "Y" ] as DistanceUnitItem;
      var distanceZ = imageDocument.Metadata.Scaling[ "Z" ] as DistanceUnitItem;

      double transverse = Double.NaN;     
      double axial = Double.NaN;

      // For PSF documents the scaling comes from the converter for the detected PSF type rather
      // than from the metadata scaling. Transverse is the mean of X and Y, e.g. 0.1 and 0.12 give
      // 0.11.
      if (imageDocument.DocumentSubType == RootNode) {
        var psfType = PSFAdaptationHelper.CheckPSF(imageDocument);
        var cnv = new Primitives.PSFConverterPrimitive();
        cnv.SourcePSFType = psfType;
        var sc = cnv.GetSpatialScaling(imageDocument);
        distanceX = sc["X"] as DistanceUnitItem;
        distanceY = sc["Y"] as DistanceUnitItem;
        distanceZ = sc["Z"] as DistanceUnitItem;
        if ((distanceX != null) && (distanceY != null)) {
          transverse = (distanceX.TotalMicrometers + distanceY.TotalMicrometers) / 2.0;
        } else {
          transverse = Double.NaN;
        }
        if (distanceZ != null) {
          axial = distanceZ.TotalMicrometers;
        } else {
          axial = Double.NaN;
        }
      } else {
        // Non-PSF documents: a stack averages X and Y. A single plane whose X and Y differ by more
        // than 20 percent takes the smaller scale as transverse, the larger as axial, and that
        // axis's pixel count as the Z size. E.g. X 0.1 and Y 0.5 give 1 − 0.2 = 0.8 > 0.2, so
        // transverse is 0.1, axial is 0.5 and sizeZ becomes SizeY.
        if ((distanceX != null) && (distanceY != null)) {
          if (sizeZ > 1) {
            transverse = (distanceX.TotalMicrometers + distanceY.TotalMicrometers) / 2.0;
          } else if (Math.Abs(1.0 - distanceX.TotalMicrometers / distanceY.TotalMicrometers) > 0.2) {
            transverse = Math.Min(distanceX.TotalMicrometers, distanceY.TotalMicrometers);
            axial = Math.Max(distanceX.TotalMicrometers, distanceY.TotalMicrometers);
            sizeZ = (axial == distanceX.TotalMicrometers) ? bounds.SizeX : bounds.SizeY;
          } else if (distanceZ != null) {
            axial = distanceZ.TotalMicrometers;
            transverse = Math.Max(distanceX.TotalMicrometers, distanceY.TotalMicrometers);
          } else {
            transverse = Math.Max(distanceX.TotalMicrometers, distanceY.TotalMicrometers);
          }
        }
        // The Z scale is used as axial only for real stacks; a single plane keeps NaN here.
        if ((distanceZ != null) && Double.IsNaN(axial)) {
          axial = (sizeZ > 1) ? distanceZ.TotalMicrometers : Double.NaN;
        }
      }

      // A NaN axial becomes 0, so AxialScale is written as 0 and the derived embedding thickness
      // is 0.
      if (Double.IsNaN(axial)) {
        axial = 0;
      }
      // The default embedding thickness is half the stack depth in micrometres, e.g. 20 planes at
      // 0.5 give 5; an embedding thickness already in the metadata overrides it.
      var workingDistReady = sizeZ * axial / 2.0;

      var imageMetaData = imageDocument.Metadata.Information.Processing;

      // Fills PSF metadata from acquisition data when absent, then applies the detected dimension
      // unless it is None.
      if (!imageMetaData.HasPSF) {
        var detectedDim = PSFAdaptationHelper.DetectDimension(imageDocument);
        imageMetaData.PSF.InitializeFromAcquisitionData( imageDocument, false );
        if (detectedDim != PsfDimension.None) {
          imageMetaData.PSF.Dimension = detectedDim;
        }
      }

      // Non-SIM, non-PSF documents that carry a SIM processing mode of LowNoise have their
      // wide-field channels relabelled as Fluorescence in the metadata itself.
      if (!imageMetaData.HasSIM && imageDocument.DocumentSubType == "SIM") {
        imageMetaData.SIM.InitializeFromAcquisitionData(imageDocument);
      } else if (imageDocument.DocumentSubType != "SIM" && imageDocument.DocumentSubType != RootNode && imageMetaData.HasSIM && imageMetaData.SIM.HasProcessingMode) {
        var processingMode = imageMetaData.SIM.ProcessingMode;
        foreach (var ch in imageMetaData.PSF.Channels) {
          if (ch.Instrument == Instrument.WideField && ch.Instrument.HasValue) {
            if (processingMode == ApoTomeCameraMode.LowNoise && processingMode.HasValue) {
              ch.Instrument = Instrument.Fluorescence;
            }
          }
        }
      }

      st.AddElementValue( "Orientation", GetOrientation().GetInvariantStringFromEnum() );

      var sourceMetadata = imageMetaData.PSF;
      if (sourceMetadata.HasEmbeddingThickness) {
        workingDistReady = (double)sourceMetadata.EmbeddingThickness;
      }
      // A stored dimension reassigns scales from the raw axes, mirroring LoadFromXml. ThreeDim
      // takes axial from X and transverse from Y; TwoDimXZ takes transverse from X and axial from
      // Y; OneDim averages X and Y. Without a stored dimension, the detected one is written and
      // the scales stay as computed.
      if (sourceMetadata.HasDimension) {
        var d = sourceMetadata.Dimension.Value;
        if (d != PsfDimension.None && d != PsfDimension.More) {
          switch (d) {
          case PsfDimension.OneDim:
            transverse = ((distanceX != null) && (distanceY != null)) ? (distanceX.TotalMicrometers + distanceY.TotalMicrometers) / 2.0 : Double.NaN;
            break;
          case PsfDimension.ThreeDim:
            axial = (distanceX != null) ? distanceX.TotalMicrometers : Double.NaN;
            transverse = (distanceY != null) ? distanceY.TotalMicrometers : Double.NaN;
            break;
          case PsfDimension.TwoDimXZ:
            transverse = (distanceX != null) ? distanceX.TotalMicrometers : Double.NaN;
            axial = (distanceY != null) ? distanceY.TotalMicrometers : Double.NaN;
            break;
          }
        }
        st.AddElementValue("PsfDimension", d.GetInvariantStringFromEnum());
      } else {
        var detectedDim = PSFAdaptationHelper.DetectDimension(imageDocument);
        st.AddElementValue("PsfDimension", detectedDim.GetInvariantStringFromEnum());
      }
      // Both scales are written in micrometres with six decimals.
      st.AddElementValue( "TransverseScale", transverse.GetInvariantStringFromDouble( 6 ) ); // µm
      st.AddElementValue( "AxialScale", axial.GetInvariantStringFromDouble( 6 ) );  // µm

      double tmpNA = sourceMetadata.HasNAObjective ? (double)sourceMetadata.NAObjective : Double.NaN;
      st.AddElementValue( "NAObjective", tmpNA.GetInvariantStringFromDouble( Digits ) );

      double mag = sourceMetadata.HasLateralMagnification ? (double)sourceMetadata.LateralMagnification : Double.NaN;
      st.AddElementValue( "ObjectiveMagnification", mag.GetInvariantStringFromDouble( Digits ) );

      double optovarMag = sourceMetadata.HasOptovarMagnification ? (double)sourceMetadata.OptovarMagnification : Double.NaN;
      // A stored optovar magnification below 1 is written as 1.
      st.AddElementValue( "OptovarMagnification", Math.Max(1, optovarMag).GetInvariantStringFromDouble( Digits ) );

      // A missing working distance is written as 0.
      double distance = sourceMetadata.HasWorkingDistance ? (double)sourceMetadata.WorkingDistance : 0d;
      st.AddElementValue("DesignWorkingDistance", distance.GetInvariantStringFromDouble(Digits));

      var designImmersionIndex = Double.NaN;
      var pupilGeom = PupilGeometry.LinearXY;
      if(string.IsNullOrEmpty(imageDocument.DocumentSubType)){
        designImmersionIndex = sourceMetadata.HasDesignImmersionIndex ? (double)sourceMetadata.DesignImmersionIndex : Double.NaN;
      }

      // PSF documents rewrite the objective values with SetElementValue. They take the embedding
      // thickness only from metadata, defaulting to 0 instead of the stack-derived value.
      if (imageDocument.DocumentSubType == RootNode) {
        tmpNA = sourceMetadata.HasNAObjective ? (double)sourceMetadata.NAObjective : tmpNA;
        st.SetElementValue("NAObjective", tmpNA.GetInvariantStringFromDouble(Digits));
        mag = sourceMetadata.HasLateralMagnification ? (double)sourceMetadata.LateralMagnification : mag;
        st.SetElementValue("ObjectiveMagnification", mag.GetInvariantStringFromDouble(Digits));
        distance = sourceMetadata.HasWorkingDistance ? (double)sourceMetadata.WorkingDistance : distance;
        st.SetElementValue("DesignWorkingDistance", distance.GetInvariantStringFromDouble(Digits));
        workingDistReady = sourceMetadata.HasEmbeddingThickness ? (double)sourceMetadata.EmbeddingThickness : 0d;
      }


      // The design immersion index resolves to the metadata design value when present, otherwise
      // to the used index, otherwise to 1.0.
      var immersionWorkVar = sourceMetadata.HasUsedImmersionIndex
        ? (double)sourceMetadata.UsedImmersionIndex
        : 1.0;
      designImmersionIndex = double.IsNaN(designImmersionIndex) ? immersionWorkVar : designImmersionIndex;
      designImmersionIndex = sourceMetadata.HasDesignImmersionIndex ? (double)sourceMetadata.DesignImmersionIndex : designImmersionIndex;
      st.AddElementValue( "DesignImmersionRefractiveIndex", designImmersionIndex.GetInvariantStringFromDouble( Digits ) );

      // The used immersion index falls back to the design index and then to 1.0.
      var immersionUsed = sourceMetadata.HasUsedImmersionIndex
        ? (double)sourceMetadata.UsedImmersionIndex
        : designImmersionIndex;
      immersionUsed = double.IsNaN( immersionUsed ) ? designImmersionIndex : immersionUsed;
      immersionUsed = double.IsNaN( immersionUsed ) ? 1.0 : immersionUsed;
      st.AddElementValue( "ImmersionRefractiveIndex", immersionUsed.GetInvariantStringFromDouble( Digits ) );

      // Coverslip defaults are a design index of 1.5150 and a thickness of 170, with used values
      // falling back to the design ones; LoadFromXml applies the same defaults for PSF documents.
      var designCoverslipIndex = sourceMetadata.HasDesignCoverglassIndex
        ? (double)sourceMetadata.DesignCoverglassIndex
        : 1.5150;
      st.AddElementValue( "DesignCoverSlipRefractiveIndex", designCoverslipIndex.GetInvariantStringFromDouble( Digits ) );

      var coverslipIndexReady = sourceMetadata.HasUsedCoverglassIndex
        ? (double)sourceMetadata.UsedCoverglassIndex
        : designCoverslipIndex;
      st.AddElementValue( "CoverSlipRefractiveIndex", coverslipIndexReady.GetInvariantStringFromDouble( Digits ) );

      var coverslipThicknessDesign = sourceMetadata.HasDesignCoverglassThickness
        ? (double)sourceMetadata.DesignCoverglassThickness
        : 170;
      st.AddElementValue( "DesignCoverSlipThickness", coverslipThicknessDesign.GetInvariantStringFromDouble( Digits ) );

      var coverslipThicknessReady = sourceMetadata.HasUsedCoverglassThickness
        ? (double)sourceMetadata.UsedCoverglassThickness
        : coverslipThicknessDesign;
      st.AddElementValue( "CoverSlipThickness", coverslipThicknessReady.GetInvariantStringFromDouble( Digits ) );

      // The embedding index falls back to the used immersion index, including when the metadata
      // holds NaN.
      var embeddingIndex = sourceMetadata.HasEmbeddingIndex
        ? (double)sourceMetadata.EmbeddingIndex
        : immersionUsed;
      var embeddingIndexReady = double.IsNaN( embeddingIndex ) ? immersionUsed : embeddingIndex;
      st.AddElementValue( "EmbeddingThickness", workingDistReady.GetInvariantStringFromDouble( Digits ) );
      st.AddElementValue( "EmbeddingRefractiveIndex", embeddingIndexReady.GetInvariantStringFromDouble( Digits ) );

      pupilGeom = sourceMetadata.HasPupilGeometry ? sourceMetadata.PupilGeometry.Value : pupilGeom;
      st.AddElementValue( "PupilGeometry", pupilGeom.GetInvariantStringFromEnum() );

      // The grating period is written only for documents that have SIM metadata with a non-NaN
      // period.
      var simMetaData = imageDocument.Metadata.Information.Processing.HasSIM ? imageDocument.Metadata.Information.Processing.SIM : null;
      if( simMetaData != null && !double.IsNaN( simMetaData.GratingPeriod ) ) {
        st.AddElementValue( "GratingPeriod", simMetaData.GratingPeriod.GetInvariantStringFromDouble( Digits ) );
      }

      if( double.IsNaN( designImmersionIndex ) ) {
        st.SetElementValue( "DesignImmersionRefractiveIndex", immersionUsed.GetInvariantStringFromDouble( Digits ) );
      }

      var channelsStore = st.AddElement( "Channels" );

      // Pads the PSF channel list with empty channels up to the image channel count. The list is
      // never shortened, so surplus metadata channels are still written.
      for( int c = imageMetaData.PSF.Channels.Count; c < imageDocument.Bounds.SizeC; c++ ) {
        imageMetaData.PSF.Channels.Add( new ProcessingPSFChannelMetadata() );
      }

      for( int c = 0; c < imageMetaData.PSF.Channels.Count; c++ ) {
        var metadata = imageMetaData.PSF.Channels[ c ];
        var channelStore = channelsStore.AddElement( "c" + c );
        ChannelSetting channelSetting = null;
        // Name is written only when a display setting exists at this index.
        if (c < imageDocument.Metadata.DisplaySetting.Channels.Count) {
          channelSetting = imageDocument.Metadata.DisplaySetting.Channels[c];
        }
        if (channelSetting != null) {
          channelStore.AddElementValue("Name", imageDocument.Metadata.DisplaySetting.Channels[c].Name);
        }

        channelStore.AddElementValue( "Index", c.GetInvariantStringFromInt32() );

        // Multiview parameters are stored only when the first item holds more than one entry, the
        // same condition LoadFromXml needs to restore them.
        if (metadata.HasMultiviewParameter) {
          var tmv = metadata.MultiviewParameter as TransformableItemsCollection;

          if ( tmv != null && tmv.Count > 0 && tmv[0].Count > 1) {
            // Store Multiview-Parameters only for Multiviews
            var multiViewStore = channelStore.AddElement("MultiviewParameter");
            tmv.SaveToXml(multiViewStore);
          }
        }

        // Absent values are written explicitly, as the default name or the string NaN, so every
        // channel entry carries the same elements; only PSFSource is omitted when unset.
        if( metadata.HasAttachedPsfName ) {
          channelStore.AddElementValue( "AttachedPsfName", metadata.AttachedPsfName );
        } else {
          channelStore.AddElementValue( "AttachedPsfName", DefaultExtPsfName );
        }

        if( metadata.HasSource ) {
          channelStore.AddElementValue( "PSFSource", metadata.Source.Value.GetInvariantStringFromEnum() );
        }

        if( metadata.HasNACondenser ) {
          channelStore.AddElementValue( "NACondensor", ( (double)metadata.NACondenser ).GetInvariantStringFromDouble( Digits ) );
        } else { 
          channelStore.AddElementValue( "NACondensor", "NaN" );
        }

        if( metadata.HasNALightSheet ) {
          channelStore.AddElementValue( "NALightSheet", ( (double)metadata.NALightSheet ).GetInvariantStringFromDouble( Digits ) );
        } else { 
          channelStore.AddElementValue( "NALightSheet", "NaN" );
        }

        if( metadata.HasPinholeSize ) {
          channelStore.AddElementValue( "PinholeSize", ( (double)metadata.PinholeSize ).GetInvariantStringFromDouble( Digits ) );
        } else { 
          channelStore.AddElementValue( "PinholeSize", "NaN" );
        }

        if( metadata.HasIlluminationWavelength ) {
          channelStore.AddElementValue( "IlluminationWavelength", ( (double)metadata.IlluminationWavelength ).GetInvariantStringFromDouble( Digits ) );
        } else { 
          channelStore.AddElementValue( "IlluminationWavelength", "NaN" );
        }

        if( metadata.HasDetectionWavelength ) {
          channelStore.AddElementValue( "DetectionWavelength", ( (double)metadata.DetectionWavelength ).GetInvariantStringFromDouble( Digits ) );
        } else{ 
          channelStore.AddElementValue( "DetectionWavelength", "NaN" );
        }
      }
    }

    /// <summary>
    /// Adds one zero-tolerance, flagged constraint per element of each multiview matrix, walking
    /// every parameter of every node. A name already in the list gets the running counter n
    /// appended. n is incremented once per parameter and returned, so a caller can continue the
    /// numbering.
    /// </summary>
    private static int AddMvConstraints(TransformableItemsCollection mvp, XPersistableComparer.ConstrainingElements constraints, int n = 1) {
      if( mvp != null ){
        foreach (var nodes in mvp) {
          foreach (var mvParam in nodes) {
            var mvMatrixStorage = new XStorage();
            mvParam.Matrix.SaveToXml(mvMatrixStorage);
            foreach (var element in mvMatrixStorage.GetElements(null)) {
              string name = element.Name;
              if (constraints.Contains(name)) {
                name += n.ToString();
              }
              constraints.Add(new ConstrainingElement(name, 0, true));
            }
            n++;
          }
        }
      }
      return n;
    }

    /// <summary>
    /// Prefers the orientation stored in PSF metadata. Failing that, PSF documents default to
    /// StageOutLensIn, and other documents derive the orientation from the Z positions: a ReverseE
    /// flag gives StageNotMoved, ReverseC gives StageInLensOut, and anything else gives
    /// StageOutLensIn.
    /// </summary>
    private ZStackOrientation GetOrientation(){
      if( imageDocument == null ) {
        return ZStackOrientation.StageOutLensIn;
      }
      var imageMetadata = imageDocument.Metadata.Information.Processing;
      if (imageMetadata.HasPSF && imageMetadata.PSF.HasZStackDirection) {
        return imageDocument.Metadata.Information.Processing.PSF.ZStackDirection.Value;
      }
      if (imageDocument.DocumentSubType == RootNode) {
        return ZStackOrientation.StageOutLensIn;
      }
      var dimMeta = imageDocument.Metadata.Information.Image.Dimensions;

      if( dimMeta.HasZ ) {
        var zStackMetaData = dimMeta.Z;
        // Invalid Z dimension data is first synchronized from the document; if it stays invalid,
        // the default orientation is returned.
        if( !zStackMetaData.HasValidData ) {
          zStackMetaData.SynchronizeFrom( imageDocument );
        }
        if( zStackMetaData.HasValidData ) {
          var analyzeFlags = zStackMetaData.Positions.Analyze();
          if( ( analyzeFlags & ListCategory.ReverseE ) == 0 ) {
            if( ( analyzeFlags & ListCategory.ReverseC ) == 0 ) {
              return ZStackOrientation.StageOutLensIn;
            } else {
              return ZStackOrientation.StageInLensOut;
            }
          } else {
            return ZStackOrientation.StageNotMoved;
          }
        }
      }
      return ZStackOrientation.StageOutLensIn;
    }
  }
}
