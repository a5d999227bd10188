/*
 * Sets the physical pixel spacing and unit of an image along X, Y and Z by writing distance items
 * into the scaling metadata of the input document. Each axis is applied only when its unit goal is
 * non-null; a null unit leaves that axis as it was. All changes are made in PreExecuteOverride on
 * the Input document itself, and Output returns that same document. Whenever Input is replaced,
 * the current scaling is snapshotted into the Orig properties. The goals are persisted through
 * SaveToXml, LoadFromXml and MergeAndApplyParameters as paired unit and scaling elements.
 */
using System;
using CyriTix;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing.BatchProcessing;
using Zenlelio.Micro;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing
{
/// <exclude/>
/// <summary>
/// Provide function to change the scalings of a image document.
/// </summary>
[Function("ChangeScaling", "Modifies scaling information as pixel spacing type of an image.")]
[ImageProcessing(
    1,
    1,
    AffectedImageParts.ImageMetadata,
    SupportedImageTypes = SupportedImageTypes.Image2d,
    CanProcessMultiBlockImages = false,
    CanExecuteAsync = false,
    CanUseDirtyHandling = false,
    CanProcessInPlace = true,
    CanProcessRois = false)]
public sealed class ChangeScaling : FunctionBase, IBatchableFunction, IXPersistable
{
    /// <summary>
    /// The image document to hold the data.
    /// </summary>
    private ImageDocument input;

    /// <summary>
    /// The scaling goal of this function, which will be set to the input document.
    /// </summary>
    private double xScalingGoal;

    /// <summary>
    /// The scaling goal of this function, which will be set to the input document.
    /// </summary>
    private double yScalingGoal;

    /// <summary>
    /// The scaling goal of this function, which will be set to the input document.
    /// </summary>
    private double zScalingGoal;

    /// <summary>
    /// The unit goal of this function, which will be set to the input document.
    /// </summary>
    private string xUnitGoal;

    /// <summary>
    /// The unit goal of this function, which will be set to the input document.
    /// </summary>
    private string yUnitGoal;

    /// <summary>
    /// The unit goal of this function, which will be set to the input document.
    /// </summary>
    private string zUnitGoal;

    /// <summary>
    /// The original Scaling of the input document, used for undo.
    /// </summary>
    private UnitItem xScalingOrig;

    /// <summary>
    /// The original Scaling of the input document, used for undo.
    /// </summary>
    private UnitItem yScalingOrig;

    /// <summary>
    /// The original Scaling of the input document, used for undo.
    /// </summary>
    private UnitItem zScalingOrig;

    /// <summary>
    /// Initializes a new instance of the <see cref="ChangeScaling"/> class.
    /// </summary>
    public ChangeScaling()
    {
        // Output is hidden in the property panel because it is the same document as Input.
        Metadata["Output"] = new FunctionPropertyMetadata("Output")
        {
            Visibility = System.Windows.Visibility.Collapsed,
        };
    }

    #region Properties

    /// <summary>
    /// Gets or sets the input image document.
    /// </summary>
    /// <value>The input.</value>
    [FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
    public ImageDocument Input
    {
        get
        {
            return input;
        }

        set
        {
            // The snapshot is retaken only when a different document is assigned; assigning the
            // same instance again keeps the earlier originals.
            if (input != value)
            {
                input = value;

                OnInputChanged();
            }
        }
    }

    /// <summary>
    /// Output is the same image document, not to do serialize job here.
    /// </summary>
    [FunctionProperty(FunctionPropertyCategories.PrimaryOutputImage)]
    public ImageDocument Output
    {
        get
        {
            // Returns the input instance itself, so the scaling written in PreExecuteOverride is
            // visible through Output without any copy.
            return Input;
        }
    }

    /// <summary>
    /// Gets or sets the X scaling goal after executing, one can change the scaling property any way.
    /// </summary>
    [FunctionProperty]
    public double XScaling
    {
        get
        {
            return xScalingGoal;
        }

        set
        {
            // This value is applied only if XUnit is non-null at execution; a scaling set without
            // a unit is ignored there. The same holds for YScaling and ZScaling.
            xScalingGoal = value;
        }
    }

    /// <summary>
    /// Gets or sets the Y scaling goal after executing, one can change the scaling property any way.
    /// </summary>
    [FunctionProperty]
    public double YScaling
    {
        get
        {
            return yScalingGoal;
        }

        set
        {
            yScalingGoal = value;
        }
    }

    /// <summary>
    /// Gets or sets the Z scaling goal after executing, one can change the scaling property any way.
    /// </summary>
    [FunctionProperty]
    public double ZScaling
    {
        get
        {
            return zScalingGoal;
        }

        set
        {
            zScalingGoal = value;
        }
    }

    /// <summary>
    /// Gets or sets the X unit after executing, one can change the unit property any way.
    /// </summary>
    [FunctionProperty]
    public string XUnit
    {
        get
        {
            return xUnitGoal;
        }

        set
        {
            // A null unit marks the X axis to be left untouched, both when executing and when
            // saving.
            xUnitGoal = value;
        }
    }

    /// <summary>
    /// Gets or sets the Y unit after executing, one can change the unit property any way.
    /// </summary>
    [FunctionProperty]
    public string YUnit
    {
        get
        {
            return yUnitGoal;
        }

        set
        {
            yUnitGoal = value;
        }
    }

    /// <summary>
    /// Gets or sets the Z unit after executing, one can change the unit property any way.
    /// </summary>
    [FunctionProperty]
    public string ZUnit
    {
        get
        {
            return zUnitGoal;
        }

        set
        {
            zUnitGoal = value;
        }
    }

    /// <summary>
    /// Gets the original scaling in the X direction.
    /// </summary>
    public UnitItem XScalingOrig
    {
        get
        {
            // Holds one of three things: a clone of the document's X item, a pixel unit item when
            // X has no scaling but the bounds are valid, or null. See SetScalingOrig.
            return xScalingOrig;
        }
    }

    /// <summary>
    /// Gets the original scaling in the Y direction.
    /// </summary>
    public UnitItem YScalingOrig
    {
        get
        {
            return yScalingOrig;
        }
    }

    /// <summary>
    /// Gets the original scaling in the Z direction.
    /// </summary>
    public UnitItem ZScalingOrig
    {
        get
        {
            return zScalingOrig;
        }
    }

    /// <summary>
    /// Gets or sets the batch context.
    /// </summary>
    /// <value>The batch context.</value>
    public IBatchInfoBlock BatchContext { get; set; }

    /// <summary>
    /// Gets or sets the consistency info.
    /// </summary>
    /// <value>The consistency info.</value>
    public IConsistencyInfo ConsistencyInfo { get; set; }
    #endregion

    #region Methods

    /// <summary>
    /// Checks the consistency.
    /// </summary>
    /// <returns>A collection of consistency issues.</returns>
    public IConsistencyInfo CheckConsistency()
        {
            // A null Input is the only issue reported; with an input, the returned info has no
            // issues.
            ConsistencyInfoGeneral ginfo = new ConsistencyInfoGeneral();
            if (this.Input == null)
            {
                ginfo.Issues.Add(new Zenlelio.Micro.Processing.BatchProcessing.Issue("Input is null", "Can't work"));
            }

            return ginfo;
        }

    /// <summary>
    /// Called for every node of the function for implementing special parameters fetching strategies.
    /// </summary>
    /// <param name="storage">The storage and object providing the parameters for the model instance.</param>
    /// <returns>
    ///   <c>true</c> if the method parsed successfully the parameters of the model by itself; otherwise <c>false</c>
    ///   to indicate the default mechanism should be applied.
    /// </returns>
    public bool MergeAndApplyParameters(IXStorage storage)
    {
        // Unlike LoadFromXml, an axis is overwritten only when its unit element is present, so
        // axes missing from storage keep their current goals. For example, storage holding only
        // XUnit and XScaling changes X and leaves Y and Z alone.
        string unit = storage.GetElementValue("XUnit", null);
        if (unit != null)
        {
            xUnitGoal = unit;
            // A unit that is present with no scaling element falls back to a spacing of 1.0.
            xScalingGoal = storage.GetElementValue("XScaling", 1.0);
        }

        unit = storage.GetElementValue("YUnit", null);
        if (unit != null)
        {
            yUnitGoal = unit;
            yScalingGoal = storage.GetElementValue("YScaling", 1.0);
        }

        unit = storage.GetElementValue("ZUnit", null);
        if (unit != null)
        {
            zUnitGoal = unit;
            zScalingGoal = storage.GetElementValue("ZScaling", 1.0);
        }

        // Always returning true means the default parameter mechanism is never applied to this
        // function.
        return true;
    }

    /// <summary>
    /// Invoked by this instance when the input image has changed
    /// </summary>
    private void OnInputChanged()
    {
        // Recaptures the originals from the newly assigned document, before PreExecuteOverride can
        // write new scaling into it.
        SetScalingOrig();
    }

    /// <summary>
    /// Invoked before actually running the function.
    /// </summary>
    protected override void PreExecuteOverride()
    {
        if (Input == null)
        {
            // Fails before any metadata is touched, so no partial scaling change happens without
            // an input.
            throw ProcessingExceptionHelper.MissingInput(Name);
        }

        ImageDocument document = Input;
        bool modified = false;

        if (xUnitGoal != null)
        {
            // The spacing value and unit string are combined into one distance item, which
            // replaces any existing X entry.
            DistanceUnitItem xPixelSpacing = DistanceUnitItem.FromSpecified(xScalingGoal, xUnitGoal);

            document.Metadata.Scaling["X"] = xPixelSpacing;
            modified = true;
        }

        if (yUnitGoal != null)
        {
            DistanceUnitItem yPixelSpacing = DistanceUnitItem.FromSpecified(yScalingGoal, yUnitGoal);

            document.Metadata.Scaling["Y"] = yPixelSpacing;
            modified = true;
        }

        if (zUnitGoal != null)
        {
            DistanceUnitItem zPixelSpacing = DistanceUnitItem.FromSpecified(zScalingGoal, zUnitGoal);

            document.Metadata.Scaling["Z"] = zPixelSpacing;
            modified = true;
        }

        // The flag is only ever set here, never cleared: if no axis had a unit, IsModified keeps
        // its earlier value.
        document.IsModified = modified || document.IsModified;
    }

    /// <summary>
    /// Does the processor function-dependent main job.
    /// </summary>
    protected override void ExecuteCore()
    {
    }

    /// <summary>
    /// Saves to XML.
    /// </summary>
    /// <param name="storage">The storage.</param>
    public void SaveToXml(IXStorage storage)
    {
        // Each axis writes its unit and scaling as a pair, and only when the unit is set, matching
        // how MergeAndApplyParameters reads them back.
        if (xUnitGoal != null)
        {
            storage.SetElementValue("XUnit", xUnitGoal);
            storage.SetElementValue("XScaling", xScalingGoal);
        }

        if (yUnitGoal != null)
        {
            storage.SetElementValue("YUnit", yUnitGoal);
            storage.SetElementValue("YScaling", yScalingGoal);
        }

        if (zUnitGoal != null)
        {
            storage.SetElementValue("ZUnit", zUnitGoal);
            storage.SetElementValue("ZScaling", zScalingGoal);
        }
    }

    /// <summary>
    /// Loads from XML.
    /// </summary>
    public void LoadFromXml(IXStorage storage)
    {
        // Every axis is overwritten here. A missing unit element yields null, which turns that
        // axis off, and a missing scaling element yields 1.0.
        string unit = storage.GetElementValue("XUnit", null);
        xUnitGoal = unit;
        xScalingGoal = storage.GetElementValue("XScaling", 1.0);

        unit = storage.GetElementValue("YUnit", null);
        yUnitGoal = unit;
        yScalingGoal = storage.GetElementValue("YScaling", 1.0);

        unit = storage.GetElementValue("ZUnit", null);
        zUnitGoal = unit;
        zScalingGoal = storage.GetElementValue("ZScaling", 1.0);
    }

    /// <summary>
    /// Stores the initial state used for undo
    /// </summary>
    private void SetScalingOrig()
    {
        // One PixelUnitItem instance is shared by every axis that falls back to it.
        PixelUnitItem pixel = new PixelUnitItem();

        // Input is already typed as ImageDocument, so document is null only when Input is null; in
        // that case all three originals keep their previous values.
        ImageDocument document = Input;

        if (document != null)
        {
            // Each axis takes the first case that applies. An existing scaling entry is cloned, so
            // the original is a separate object from the one kept in the document. With no entry
            // but valid bounds along that axis, the shared pixel item is used. Otherwise the
            // original is null. For example, an image with only X scaling and valid Y bounds gets
            // a clone for X and the pixel item for Y.
            xScalingOrig = document.Metadata.Scaling.Items.Contains("X") ? document.Metadata.Scaling["X"].Clone() : 
                document.Bounds.ValidX ? pixel : null;
            yScalingOrig = document.Metadata.Scaling.Items.Contains("Y") ? document.Metadata.Scaling["Y"].Clone() : 
                document.Bounds.ValidY ? pixel : null;
            zScalingOrig = document.Metadata.Scaling.Items.Contains("Z") ? document.Metadata.Scaling["Z"].Clone() : 
                document.Bounds.ValidZ ? pixel : null;
        }
    }
    #endregion
}
}
