/*
 * Connects a deconvolution function to a WPF settings screen. The outer view model owns one
 * DeconvolutionApplication, listens to its property changes and rebuilds its nested contexts
 * whenever the function reports a new input image. DcvDataContext shows the whole-image settings.
 * DcvChannelDataContext shows the same settings for one channel by briefly switching the
 * function's MultiChannelParameterIndex, which every context shares and must restore.
 * PsfDataContext wraps the PSF parameters of the function's PSF provider and keeps an XML snapshot
 * to fall back to when override mode ends, while PsfChannelDataContext drives a cloned one-channel
 * provider that renders a preview. Settings persist as XML in a function section and a view-model
 * section, and copy and paste put that same view-model section on the clipboard as text.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Windows;
using Zenlelio.Micro.Application;
using DocumentContainer = Zenlelio.Micro.Application.DocumentContainer;
using Zenlelio.Micro.Document;
using CyriTix;
using CyriTix.Primitives;
using CyriTix.ViewModels;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Resources;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing.ViewModels
{
  /// <summary>
  ///   The view model for use by views that are associated with a deconvolution function.
  /// </summary>
  [DataContextEntry("DeconvolutionViewModel")]
  public class DeconvolutionViewModel : ExtendedViewModelBase, IBatchableFunctionViewModel, IGetFunction, ICopyPaste
  {
    #region fields

    /// <summary>
    /// Set only by the batch constructor. When it is set, UpdateMetadata also refreshes its input
    /// view models.
    /// </summary>
    private FunctionViewModel defaultFunctionViewModel;
    /// <summary>
    /// Backing field for Function. Always assign through the property so that the listener
    /// registration follows the instance.
    /// </summary>
    private DeconvolutionApplication deconvolutionFunction;
    /// <summary>
    /// Created lazily by PsfContext and replaced with a new instance each time the function reports
    /// "Input".
    /// </summary>
    private PsfDataContext psfContext;
    /// <summary>
    /// Created lazily by DcvContext and replaced together with psfContext on "Input".
    /// </summary>
    private DcvDataContext dcvContext;
    /// <summary>
    /// One slot per PSF channel parameter, filled on demand by GetPsfChannelContext. The array is
    /// rebuilt when the channel count changes or a new input arrives.
    /// </summary>
    private PsfChannelDataContext[] psfChannelDataContexts;
    /// <summary>
    /// One slot per channel, filled on demand by GetDcvChannelContext. It is re-sized and reset the
    /// same way as the PSF array.
    /// </summary>
    private DcvChannelDataContext[] dcvChannelDataContexts;
    /// <summary>
    /// Set when the function reports "DisconnectEvents" and cleared on "Input". While it is set,
    /// UpdateMetadata stops refreshing the batch input view models.
    /// </summary>
    private bool lockUpdateMetadata;

    #endregion

    #region interface IBatchableFunction

    /// <summary>
    /// The batch context belongs to the function, so this view model only forwards it.
    /// </summary>
    IBatchInfoBlock IBatchableFunction.BatchContext
    {
      get { return Function.BatchContext; }
      set
      {
        Function.BatchContext = value;
        // DefaultButtonVisibility reads Function.UsesBatching, so bound views are told to query it
        // again. This happens only when the DCV context already exists, because a context created
        // later reads the current value anyway.
        if (dcvContext != null)
        {
          // [MICROTASK-17207]
          // Special handling of DefaultButtonVisibility Property.
          // It would be better if there are listeners reacting on this->BatchContext property change.
          dcvContext.RaisePropertyChanged("DefaultButtonVisibility");
        }
      }
    }

    /// <summary>
    /// Consistency info lives on the function; this property only forwards it.
    /// </summary>
    IConsistencyInfo IBatchableFunction.ConsistencyInfo
    {
      get { return Function.ConsistencyInfo; }
      set { Function.ConsistencyInfo = value; }
    }

    IConsistencyInfo IBatchableFunction.CheckConsistency()
    {
      return Function.CheckConsistency();
    }

    bool IBatchableFunction.MergeAndApplyParameters(IXStorage parameters)
    {
      // Merges the given batch parameters into the function. RaiseAllPropertiesChanged is passed
      // as the callback the helper can use to refresh every binding afterwards.
      return BatchXmlHelper.MergeAndApplyParameters(parameters, Function, RaiseAllPropertiesChanged);
    }

    #endregion

    #region interface IBatchableFunctionViewModel

    void IBatchableFunctionViewModel.ResetFunctionParameters()
    {
      ResetFunctionParameters();
    }

    void IBatchableFunctionViewModel.SetInput(ImageDocument image)
    {
      SetInput(image);
    }

    #endregion

    #region interface IXPersistable

    /// <summary>
    /// Reads the two sections that IXPersistable.SaveToXml writes. The private SaveToXml also
    /// writes the function's own values into the view-model section, so the function is loaded a
    /// second time there, after FunctionParameters.
    /// </summary>
    void IXPersistable.LoadFromXml(IXStorage st)
    {
      // load function
      IXStorage funcSt = st.GetElement("FunctionParameters");
      Function.LoadFromXml(funcSt);

      // load view model
      IXStorage vmSt = st.GetElement("ViewModelParameters");
      LoadFromXml(vmSt);
    }

    /// <summary>
    /// Writes the function and the view model as sibling sections. Because the private SaveToXml
    /// repeats the function state, the function data ends up in both sections.
    /// </summary>
    void IXPersistable.SaveToXml(IXStorage st)
    {
      // save function
      IXStorage funcSt = st.OpenElement("FunctionParameters");
      Function.SaveToXml(funcSt);

      // save view model
      IXStorage vmSt = st.OpenElement("ViewModelParameters");
      SaveToXml(vmSt);
    }

    #endregion

    #region public methods

    public FunctionBase GetFunction()
    {
      return Function;
    }

    #endregion

    #region private

    /// <summary>
    /// Saves a freshly built instance to XML and loads that XML into the existing function. The
    /// Function object stays the same, so listener registrations and the weak references held by
    /// the contexts stay valid.
    /// </summary>
    private void ResetFunctionParameters()
    {
      var defaults = new DeconvolutionApplication();
      var xStorage = new XStorage("defaultValues");
      defaults.SaveToXml(xStorage);
      Function.LoadFromXml(xStorage);
    }

    /// <summary>
    /// Writes the function values at the root, followed by three child elements whose names
    /// LoadFromXml looks up. Copy uses this same layout for the clipboard.
    /// </summary>
    private void SaveToXml(IXStorage st)
    {
      Function.SaveToXml(st);
      DcvContext.SaveToXml(st.AddElement("DcvDataContext"));
      PsfContext.SaveToXml(st.AddElement("PsfDataContext"));
      PsfParameter.SaveToXml(st.AddElement("PSFParameters"));
    }

    /// <summary>
    /// The function loads first because DcvContext.LoadFromXml rebuilds its list items from the
    /// function's algorithm and likelihood. PSFParameters is optional, so XML that lacks it still
    /// restores the function and both contexts.
    /// </summary>
    private void LoadFromXml(IXStorage st)
    {
      Function.LoadFromXml(st);
      DcvContext.LoadFromXml(st.GetElement("DcvDataContext"));
      PsfContext.LoadFromXml(st.GetElement("PsfDataContext"));

      if (st.HasElement("PSFParameters"))
      {
        PsfParameter.LoadFromXml(st.GetElement("PSFParameters"));
      }

      // In override mode the PSF context shows its own instrument and each channel context holds
      // its own illumination. Both are copied from the loaded parameters here. Channels whose
      // context has not been created yet are skipped, and index i assumes the context array is in
      // step with ChannelParameters.
      if (PsfContext.IsOverridable)
      {
        // [MICROTASK-23854] :
        // If PSFParameter has been generated from input image acquisition metadata and function state
        // was saved within overridden mode, it may happen that we got different instrument type and
        // different count of channels than loaded PSFParameters.
        // To ensure correct state we load data gain to DataContext.
        PsfContext.Instrument = PsfParameter.Instrument;
        for (int i = 0; i < PsfParameter.ChannelParameters.Count; i++)
        {
          if (PsfChannelContexts[i] != null)
          {
            PsfChannelContexts[i].Illumination = PsfParameter.ChannelParameters[i].Illumination;
          }
        }
      }
    }

    /// <summary>
    /// Suppresses the local event log only while the input is assigned, then restores the caller's
    /// previous flag. Assigning Input makes the function raise "Input", which rebuilds all contexts
    /// in OnObservedObjectPropertyChanged.
    /// </summary>
    private void SetInput(ImageDocument image)
    {
      bool avoidLocalEventLog = Function.AvoidLocalEventLog;
      Function.AvoidLocalEventLog = true;
      Function.Input = image;
      Function.AvoidLocalEventLog = avoidLocalEventLog;
    }

    #endregion
    
    #region ICopyPaste

    /// <summary>
    /// Copying needs only a function; an input image is required for pasting but not for copying.
    /// </summary>
    bool ICopyPaste.CanCopy
    {
      get
      {
        return Function != null;
      }
    }

    /// <summary>
    /// Reads and parses the clipboard on every query, and the parsed XML is discarded here.
    /// </summary>
    bool ICopyPaste.CanPaste
    {
      get
      {
        IXStorage xml;
        return CanPasteImpl(out xml);
      }
    }

    /// <summary>
    /// The root element carries the function key as the "Function" attribute. CanPasteImpl compares
    /// that attribute, so settings paste back only into a function with the same key.
    /// </summary>
    void ICopyPaste.Copy()
    {
      var xml = new XStorage("ViewModelParameters");
      string key = Function?.Key;
      if (!string.IsNullOrEmpty(key))
      {
        xml.SetAttributeValue("Function", key);
      }
      // Writes the function values and the three context sections under the tagged root. The
      // clipboard receives this as plain text.
      SaveToXml(xml);
      Clipboard.SetText(xml.ToString());
    }

    void ICopyPaste.Paste()
    {
      IXStorage xml;
      if (CanPasteImpl(out xml))
      {
        // The clipboard root written by Copy is itself named ViewModelParameters. When no child of
        // that name exists, the root is used as the view-model section.
        IXStorage xmlVm = xml.GetElement("ViewModelParameters") ?? xml;
        LoadFromXml(xmlVm);
      }
    }

    /// <summary>
    /// Paste is allowed only when there is a function, it has an input, the clipboard holds XML and
    /// the XML's "Function" attribute equals the function key. The parsed XML is returned so Paste
    /// can use it without reading the clipboard again.
    /// </summary>
    private bool CanPasteImpl(out IXStorage storage)
    {
      storage = ClipboardHelper.GetXml();
      var function = Function;
      return function != null && function.Input != null && storage != null &&
        storage.GetAttributeValue<string>("Function", null) == function.Key;
    }

    #endregion

    #region Constructor & Destructor

    /// <summary>
    /// Initializes a new instance of the <see cref="DeconvolutionViewModel"/> class.
    /// </summary>
    public DeconvolutionViewModel()
    {
      // The assignment goes through the Function setter, so listening starts before
      // SetHasViewModel is called on the new instance.
      Function = new DeconvolutionApplication();
      Function.SetHasViewModel();

      // We set delayed execution of property changes to false.
      // Reason: We avoid flickering gui controls for value changes and hide positive controls if functions forbids execution.
      // If we batch more than one changes together we lose immediately stated not allowed execution state, so that's
      // why we should avoid it.
      AllowDelayedInvokation = false;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DeconvolutionViewModel"/> class.
    /// This constructor is for batch support.
    /// </summary>
    /// <param name="defaultFunctionViewModel">The default function view model.</param>
    public DeconvolutionViewModel([NotNull] FunctionViewModel defaultFunctionViewModel)
    {
      // The batch constructor shares one function between this view model and the default function
      // view model, so both edit and show the same object.
      Function = new DeconvolutionApplication();
      this.defaultFunctionViewModel = defaultFunctionViewModel;
      this.defaultFunctionViewModel.Function = Function;
      Function.SetHasViewModel();

      // We set delayed execution of property changes to false.
      // Reason: We avoid flickering gui controls for value changes and hide positive controls if functions forbids execution.
      // If we batch more than one changes together we lose immediately stated not allowed execution state, so that's
      // why we should avoid it.
      AllowDelayedInvokation = false;
    }

    #endregion

    #region Properties

    /// <summary>
    ///   Gets the deconvolution application function.
    /// </summary>
    /// <value> The deconvolution function. </value>
    public DeconvolutionApplication Function
    {
      // The getter returns the field directly, with no lazy creation.
      get { return deconvolutionFunction; }
      // The old function is unsubscribed before the swap and the new one subscribed after it. This
      // way OnObservedObjectPropertyChanged only hears from the current function, and "Function"
      // is raised between the two steps.
      protected set
      {
        FunctionBase function = Function;
        if (function != null)
        {
          StopListening(function);
        }

        deconvolutionFunction = value;
        OnPropertyChanged("Function");
        StartListening(Function);
      }
    }

    /// <summary>
    ///   Gets the table of PSF parameters. Attention: this method returns always the same instance.
    /// </summary>        
    /// <value> The PSF parameter. </value>
    public PSFParameter PsfParameter
    {
      // Reads through the PSF provider on every call, so it follows whatever instance the provider
      // holds.
      get { return Function.PsfProvider.PsfParameter; }
    }

    /// <summary>
    /// Gets the input image.
    /// </summary>
    /// <value>The input image.</value>
    public object Image
    {
      // Typed as object for binding. Views learn about changes through the "Image" notification
      // raised when the function reports "Input".
      get { return Function.Input; }
    }

    /// <summary>
    ///   Gets or sets the PSF data context.
    /// </summary>
    /// <value> The PSF data context. </value>
    public PsfDataContext PsfContext
    {
      // The first read has side effects: the PsfDataContext constructor binds the PSF parameters
      // to the input image and takes the XML snapshot used later for resets.
      get
      {
        if (psfContext == null)
        {
          psfContext = new PsfDataContext(Function);
        }

        return psfContext;
      }
    }

    /// <summary>
    ///   Gets or sets the DCV data context.
    /// </summary>
    /// <value> The DCV data context. </value>
    public DcvDataContext DcvContext
    {
      // Constructing the context can change the function's algorithm. For non-3D or SIM input it
      // forces Regularized.
      get
      {
        if (dcvContext == null)
        {
          dcvContext = new DcvDataContext(Function);
        }

        return dcvContext;
      }
    }

    /// <summary>
    /// Gets the dcv channel contexts.
    /// </summary>
    /// <value>The dcv channel contexts.</value>
    public DcvChannelDataContext[] DcvChannelContexts
    {
      // Null until the first "Input" event or GetDcvChannelContext call; entries stay null until
      // requested.
      get { return dcvChannelDataContexts; }
    }

    /// <summary>
    /// Gets the psf channel contexts.
    /// </summary>
    /// <value>The psf channel contexts.</value>
    public PsfChannelDataContext[] PsfChannelContexts
    {
      // Null until the first "Input" event or GetPsfChannelContext call; LoadFromXml relies on
      // this array being indexable by channel.
      get { return psfChannelDataContexts; }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is locked for GUI edit access.
    /// It returns true if deconvolution function or its watcher is busy.
    /// </summary>
    /// <value><c>true</c> if lock; otherwise, <c>false</c>.</value>
    public bool LockGUIAccess
    {
      // Returns the negation of Function.IsBusy. It is re-raised when the function reports IsBusy
      // or @IsBusy.
      get { return !Function.IsBusy; }
    }

    /// <summary>
    /// Gets the channel context of a given parameter.
    /// </summary>
    /// <param name="channelIndex">The channel index.</param>
    /// <returns>The channel context.</returns>
    /// <exception cref="System.ArgumentException">This must be a programming error</exception>
    public DcvChannelDataContext GetDcvChannelContext(int channelIndex)
    {
      // Throws when the PSF parameters list no channels, so callers must ask only after an input
      // with channels is set.
      if (PsfParameter.ChannelParameters.Count == 0)
      {
        throw new ArgumentException("This must be a programming error");
      }

      // With zero channels excluded above, Math.Max leaves the count equal to the channel count.
      var count = Math.Max(1, PsfParameter.ChannelParameters.Count);
      if (dcvChannelDataContexts == null)
      {
        dcvChannelDataContexts = new DcvChannelDataContext[count];
      }

      // A count mismatch means a different channel layout. Old contexts are disconnected from the
      // function and the array is replaced, for example a 3-slot array becomes a fresh 2-slot one
      // when the image now has 2 channels.
      if (dcvChannelDataContexts.Length != PsfParameter.ChannelParameters.Count)
      {
        foreach (DcvChannelDataContext item in dcvChannelDataContexts)
        {
          if (item != null)
          {
            item.DisconnectEvents();
          }
        }

        dcvChannelDataContexts = new DcvChannelDataContext[count];
      }
      
      // Creates the channel context on first request. Every channel context wraps the same
      // DcvContext, and an index outside the array throws IndexOutOfRangeException.
      return dcvChannelDataContexts[channelIndex] ??
        (dcvChannelDataContexts[channelIndex] = new DcvChannelDataContext(channelIndex, DcvContext));
    }

    /// <summary>
    /// Gets the PSF channel context.
    /// </summary>
    /// <param name="channelParameter">The channel index.</param>
    /// <returns>The psf channel data context.</returns>
    public PsfChannelDataContext GetPsfChannelContext(PSFChannelParameter channelParameter)
    {
      // Same caching scheme as GetDcvChannelContext but keyed by the parameter's ChannelIndex.
      // There is no zero-channel guard here, so an empty channel list gives an empty array and any
      // lookup throws.
      if (psfChannelDataContexts == null)
      {
        psfChannelDataContexts = new PsfChannelDataContext[PsfParameter.ChannelParameters.Count];
      }

      // A changed channel count disconnects the existing PSF channel contexts, which stops their
      // listeners, and starts a new array.
      if (psfChannelDataContexts.Length != PsfParameter.ChannelParameters.Count)
      {
        foreach (PsfChannelDataContext item in psfChannelDataContexts)
        {
          if (item != null)
          {
            item.DisconnectEvents();
          }
        }

        psfChannelDataContexts = new PsfChannelDataContext[PsfParameter.ChannelParameters.Count];
      }

      // Lazily creates the context for this channel parameter, tied to the shared PsfContext.
      return psfChannelDataContexts[channelParameter.ChannelIndex] ??
        (psfChannelDataContexts[channelParameter.ChannelIndex] = new PsfChannelDataContext(channelParameter, PsfContext));
    }

    /// <summary>
    /// This method forces update of input image metadata if there are outdated values.
    /// </summary>
    public void UpdateMetadata()
    {
      // Asks the PSF provider to refresh its metadata from the input whenever a provider exists.
      if (Function.PsfProvider != null)
      {
        Function.PsfProvider.UpdateMetadata();
      }

      if (defaultFunctionViewModel != null)
      {
        // The lock is set during function teardown ("DisconnectEvents") so metadata updates fired
        // while shutting down do not refresh batch inputs. It is released on the next "Input".
        if (!lockUpdateMetadata)
        {
          // This is a special handling for batch scenario to manually 
          // raise the ValueChanged event from inputs in order to update
          // view help text especially
          foreach (InputPropertyViewModel input in defaultFunctionViewModel.Inputs)
          {
            input.Update();
          }
        }
      }
    }

    /// <summary>
    /// Sets all parameters back to default.
    /// </summary>
    public void ResetToDefault()
    {
      // Resets only contexts that already exist. PSF settings are not touched, and a context
      // created later reads the function values directly.
      if (dcvContext != null)
      {
        dcvContext.ResetToDefault();
      }

      if (dcvChannelDataContexts != null)
      {
        // WhereNotNull skips channel slots that were never requested.
        foreach (DcvChannelDataContext channelContext in dcvChannelDataContexts.WhereNotNull())
        {
          channelContext.ResetToDefault();
        }
      }
    }

    #endregion

    #region protected

    /// <summary>
    /// Overridden. Called when observed [object property changed].
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
    protected override void OnObservedObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // The base handler runs first. The switch then reacts only to events from this view model's
      // own function.
      base.OnObservedObjectPropertyChanged(sender, e);
      if (Function != null && sender == Function)
      {
        switch (e.PropertyName)
        {
          // Both notifications lead to the same metadata refresh of the PSF provider and, in batch
          // mode, of the input view models.
          case "Update":
          case "UpdatePsfProviderMetadata":
            UpdateMetadata();
            break;
          // Teardown: the lock keeps metadata updates triggered during disconnection from reaching
          // batch inputs. The channel contexts are then unsubscribed.
          case "DisconnectEvents":
            // [MICROTASK-23258] ForceInstrumentType has been triggered at this point
            // and it causes a metada update. This lead to a false unchangable
            // modification state in the input image.
            lockUpdateMetadata = true;

            if (dcvChannelDataContexts != null)
            {
              foreach (DcvChannelDataContext item in dcvChannelDataContexts)
              {
                if (item != null)
                {
                  item.DisconnectEvents();
                }
              }
            }

            if (psfContext != null)
            {
              // Turning override mode off first reloads the PSF snapshot and releases the image
              // binding (see OnIsOverridableChanged). Only then does the PSF context stop
              // listening and restore the snapshot again.
              psfContext.IsOverridable = false;
              psfContext.DisconnectEvents();
            }

            if (psfChannelDataContexts != null)
            {
              foreach (PsfChannelDataContext item in psfChannelDataContexts)
              {
                if (item != null)
                {
                  item.DisconnectEvents();
                }
              }
            }

            break;
          // A new input makes every context stale. Metadata updates are unlocked, both contexts
          // are rebuilt for the new image and the channel arrays are emptied so the Get methods
          // refill them on demand.
          case "Input":
            lockUpdateMetadata = false;
            // Reads the raw scaling flag, not IsScalingOverridable, so the user's choice carries
            // over to the new context even when override mode was off.
            bool oldScalingState = (psfContext != null) && psfContext.ScalingOverridableState;
            psfContext = new PsfDataContext(Function);
            dcvContext = new DcvDataContext(Function);
            psfContext.IsScalingOverridable = oldScalingState;

            // The new input must yield at least one PSF channel. Otherwise the channel arrays
            // cannot be sized and the state counts as a programming error.
            if (PsfParameter.ChannelParameters.Count == 0)
            {
              throw new ArgumentException("This must be a programming error");
            }

            var count = Math.Max(1, PsfParameter.ChannelParameters.Count);
            dcvChannelDataContexts = new DcvChannelDataContext[count];
            psfChannelDataContexts = new PsfChannelDataContext[count];

            // Views bound to any of these properties rebind to the new contexts and image.
            OnPropertyChanged("DataContext");
            OnPropertyChanged("PsfContext");
            OnPropertyChanged("PsfParameter");
            OnPropertyChanged("DcvContext");
            OnPropertyChanged("Image");
            break;
          // LockGUIAccess is derived from IsBusy, so both spellings of the busy notification
          // refresh it.
          case "IsBusy":
          case "@IsBusy":
            OnPropertyChanged("LockGUIAccess");
            break;

          // Strength is a derived property on every context, so a strength change in the function
          // is re-raised on the global context and on each channel context created so far.
          // dcvContext must exist at this point, because it is dereferenced without a check.
          case "@Strength":
            dcvContext.RaisePropertyChanged("Strength");
            if (dcvChannelDataContexts != null)
            {
              foreach (DcvChannelDataContext item in dcvChannelDataContexts)
              {
                if (item != null)
                {
                  item.RaisePropertyChanged("Strength");
                }
              }
            }

            break;

          // Each existing channel context may drop Recalculate from its execution options. Nothing
          // here adds it back once removed.
          case "IsExecutionRestricted":
            if (dcvChannelDataContexts != null)
            {
              foreach (DcvChannelDataContext item in dcvChannelDataContexts)
              {
                if (item != null)
                {
                  item.UpdateExecutionOptions();
                }
              }
            }

            break;
        }
      }
    }

    #endregion

    #region inner classes

    /// <summary>
    /// Class to illustrate deconvolution parameters
    /// </summary>
    public class DcvParameterBase : BindableObject
    {
      /// <summary>
      /// List item collections are replaced wholesale by SetAlgorithm and
      /// SetAvailableRegularizationItems rather than edited, so views only see the change through
      /// the raised notifications.
      /// </summary>
      private MetadataListItemCollection algorithmListItems;
      private MetadataListItemCollection simCorrectionListItems;
      private MetadataListItemCollection normalizationListItems;
      private MetadataListItemCollection likelihoodListItems;
      private MetadataListItemCollection regularizationListItems;
      private MetadataListItemCollection firstEstimateListItems;
      private MetadataListItemCollection executionOptionListItems;
      private MetadataListItemCollection optimizationOptionListItems;
      /// <summary>
      /// Every option group starts collapsed until SetAlgorithm decides which groups the chosen
      /// algorithm uses.
      /// </summary>
      private Visibility likelihoodVisibility = Visibility.Collapsed;
      private Visibility regularizationVisibility = Visibility.Collapsed;
      private Visibility firstEstimateVisibility = Visibility.Collapsed;
      private Visibility iterativeVisibility = Visibility.Collapsed;
      private Visibility intermediateSavingVisibility = Visibility.Collapsed;
      private Visibility simCorrectionVisibility = Visibility.Collapsed;

      /// <summary>
      /// Initializes a new instance of the <see cref="DcvParameterBase"/> class.
      /// </summary>
      public DcvParameterBase()
      {
        // The algorithm, execution, SIM correction and normalization lists are filled before any
        // derived context adjusts them in its constructor.
        InitializeMetaDataItems();        

        // We set delayed execution of property changes to false.
        // Reason: We avoid flickering gui controls for value changes and hide positive controls if functions forbids execution.
        // If we batch more than one changes together we lose immediately stated not allowed execution state, so that's
        // why we should avoid it.
        AllowDelayedInvokation = false;
      }

      /// <summary>
      /// Gets the execution option list items.
      /// </summary>
      /// <value>The execution option list items.</value>
      public MetadataListItemCollection ExecutionOptionListItems
      {
        get { return executionOptionListItems; }
      }

      /// <summary>
      /// Gets the algorithm list items.
      /// </summary>
      /// <value>The algorithm list items.</value>
      public MetadataListItemCollection AlgorithmListItems
      {
        get { return algorithmListItems; }
      }

      /// <summary>
      /// Gets the normalization list items.
      /// </summary>
      /// <value>The normalization list items.</value>
      public MetadataListItemCollection NormalizationListItems
      {
        get { return normalizationListItems; }
      }

      /// <summary>
      /// Gets the sim correction list items.
      /// </summary>
      /// <value>The sim correction list items.</value>
      public MetadataListItemCollection SimCorrectionListItems
      {
        get { return simCorrectionListItems; }
      }

      /// <summary>
      /// Gets the sim correction visibility.
      /// </summary>
      /// <value>The sim correction visibility.</value>
      public Visibility SimCorrectionVisibility
      {
        // The only setter in this file is the DcvDataContext constructor, which shows the SIM
        // correction group for SIM input.
        get { return simCorrectionVisibility; }
        protected set
        {
          simCorrectionVisibility = value;
          OnPropertyChanged("SimCorrectionVisibility");
        }
      }

      /// <summary>
      /// Gets the likelihood list items.
      /// </summary>
      /// <value>The likelihood list items.</value>
      public MetadataListItemCollection LikelihoodListItems
      {
        get { return likelihoodListItems; }
      }

      /// <summary>
      /// Gets the likelihood visibility.
      /// </summary>
      /// <value>The likelihood visibility.</value>
      public Visibility LikelihoodVisibility
      {
        get { return likelihoodVisibility; }
      }

      /// <summary>
      /// Gets the regularization list items.
      /// </summary>
      /// <value>The regularization list items.</value>
      public MetadataListItemCollection RegularizationListItems
      {
        get { return regularizationListItems; }
      }

      /// <summary>
      /// Gets the regularization visibility.
      /// </summary>
      /// <value>The regularization visibility.</value>
      public Visibility RegularizationVisibility
      {
        get { return regularizationVisibility; }
      }

      /// <summary>
      /// Gets the first estimate list items.
      /// </summary>
      /// <value>The first estimate list items.</value>
      public MetadataListItemCollection FirstEstimateListItems
      {
        get { return firstEstimateListItems; }
      }

      /// <summary>
      /// Gets the first estimate visibility.
      /// </summary>
      /// <value>The first estimate visibility.</value>
      public Visibility FirstEstimateVisibility
      {
        get { return firstEstimateVisibility; }
      }

      /// <summary>
      /// Gets the iterative visibility.
      /// </summary>
      /// <value>The iterative visibility.</value>
      public Visibility IterativeVisibility
      {
        get { return iterativeVisibility; }
      }

      /// <summary>
      /// Gets the intermediate saving visibility.
      /// </summary>
      /// <value>The intermediate saving visibility.</value>
      public Visibility IntermediateSavingVisibility
      {
        get { return intermediateSavingVisibility; }
      }

      /// <summary>
      /// Gets the optimization option list items.
      /// </summary>
      /// <value>The optimization list items.</value>
      public MetadataListItemCollection OptimizationListItems
      {
        get { return optimizationOptionListItems; }
      }

      /// <summary>
      /// Sets the available regularization items.
      /// </summary>
      /// <param name="likelihood">The likelihood.</param>
      protected void SetAvailableRegularizationItems(Likelihood likelihood)
      {
        // Builds the regularization choices from the likelihood. Gauss or Poisson give four
        // orders, PoissonMeinel gives None, ZeroOrder and TotalVariation, PoissonRichardsonLucy
        // gives None and TotalVariation, and any other value leaves the list empty.
        // RegularizationVisibility is not changed here.
        regularizationListItems = new MetadataListItemCollection();

        switch (likelihood)
        {
          case Likelihood.Gauss:
          case Likelihood.Poisson:
            regularizationListItems.Add(new MetadataListItem(Regularization.None, "None", "Regularization_None"));
            regularizationListItems.Add(new MetadataListItem(Regularization.ZeroOrder, "ZeroOrder", "Regularization_ZeroOrder"));
            regularizationListItems.Add(new MetadataListItem(Regularization.FirstOrder, "FirstOrder", "Regularization_FirstOrder"));
            regularizationListItems.Add(new MetadataListItem(Regularization.SecondOrder, "SecondOrder", "Regularization_SecondOrder"));
            break;
          case Likelihood.PoissonMeinel:
            regularizationListItems.Add(new MetadataListItem(Regularization.None, "None", "Regularization_None"));
            regularizationListItems.Add(new MetadataListItem(Regularization.ZeroOrder, "ZeroOrder", "Regularization_ZeroOrder"));
            regularizationListItems.Add(new MetadataListItem(Regularization.TotalVariation, "TotalVariation", "Regularization_TotalVariation"));
            break;
          case Likelihood.PoissonRichardsonLucy:
            regularizationListItems.Add(new MetadataListItem(Regularization.None, "None", "Regularization_None"));
            regularizationListItems.Add(new MetadataListItem(Regularization.TotalVariation, "TotalVariation", "Regularization_TotalVariation"));
            break;
        }

        // Regularization is raised so a bound combo box re-reads the current selection against the
        // new list. The constructors call this after SetAlgorithm, so for Regularized with Gauss
        // the two-item list is replaced by four items.
        OnPropertyChanged("RegularizationListItems");
        OnPropertyChanged("RegularizationVisibility");
        OnPropertyChanged("Regularization");
      }

      /// <summary>
      /// Sets the algorithm.
      /// </summary>
      /// <param name="algorithm">The algorithm.</param>
      protected void SetAlgorithm(DcvAlgorithm algorithm)
      {
        // Rebuilds the option lists and visibilities for the chosen algorithm and raises a
        // notification for each, so views rebind to the new collections. Values not listed in the
        // switch change nothing.
        switch (algorithm)
        {
          // None hides and empties likelihood, regularization and first estimate and collapses the
          // iterative group. The optimization list is left as it was.
          case DcvAlgorithm.NearestNeighbour:
            likelihoodListItems = new MetadataListItemCollection();
            likelihoodVisibility = Visibility.Collapsed;
            OnPropertyChanged("LikelihoodListItems");
            OnPropertyChanged("LikelihoodVisibility");

            regularizationListItems = new MetadataListItemCollection();
            regularizationVisibility = Visibility.Collapsed;
            OnPropertyChanged("RegularizationListItems");
            OnPropertyChanged("RegularizationVisibility");
            
            firstEstimateListItems = new MetadataListItemCollection();
            firstEstimateVisibility = Visibility.Collapsed;
            OnPropertyChanged("FirstEstimateListItems");
            OnPropertyChanged("FirstEstimateVisibility");

            iterativeVisibility = Visibility.Collapsed;
            OnPropertyChanged("IterativeVisibility");
            break;

          // Regularized offers Gauss as its only likelihood, kept hidden, and exposes ZeroOrder
          // and FirstOrder regularization. First estimate is hidden but its list is kept, and the
          // optimization list is not rebuilt.
          case DcvAlgorithm.RegularizedInverse:
            likelihoodListItems = new MetadataListItemCollection();
            likelihoodListItems.Add(new MetadataListItem(Likelihood.Gauss, "Gauss", "Likelihood_Gauss"));
            likelihoodVisibility = Visibility.Collapsed;
            OnPropertyChanged("LikelihoodListItems");
            OnPropertyChanged("LikelihoodVisibility");
            OnPropertyChanged("Likelihood");

            regularizationListItems = new MetadataListItemCollection();
            regularizationListItems.Add(new MetadataListItem(Regularization.ZeroOrder, "ZeroOrder", "Regularization_ZeroOrder"));
            regularizationListItems.Add(new MetadataListItem(Regularization.FirstOrder, "FirstOrder", "Regularization_FirstOrder"));
            regularizationVisibility = Visibility.Visible;
            OnPropertyChanged("RegularizationListItems");
            OnPropertyChanged("RegularizationVisibility");
            OnPropertyChanged("Regularization");

            firstEstimateVisibility = Visibility.Collapsed;
            OnPropertyChanged("FirstEstimateVisibility");

            iterativeVisibility = Visibility.Collapsed;
            OnPropertyChanged("IterativeVisibility");
            break;

          // FastIterative offers the two Poisson variants, regularization None, first estimates Input,
          // Last and Mean, optimization None or NumericalGradient, and shows the iterative group.
          case DcvAlgorithm.FastIterative:
            likelihoodListItems = new MetadataListItemCollection();
            likelihoodListItems.Add(new MetadataListItem(Likelihood.PoissonMeinel, "PoissonMeinel", "Likelihood_PoissonMeinel"));
            likelihoodListItems.Add(new MetadataListItem(Likelihood.PoissonRichardsonLucy, "PoissonRichardsonLucy", "Likelihood_PoissonRichardsonLucy"));
            likelihoodVisibility = Visibility.Visible;
            OnPropertyChanged("LikelihoodListItems");
            OnPropertyChanged("LikelihoodVisibility");
            OnPropertyChanged("Likelihood");

            regularizationListItems = new MetadataListItemCollection();
            regularizationListItems.Add(new MetadataListItem(Regularization.None, "None", "Regularization_None"));
            regularizationVisibility = Visibility.Visible;
            OnPropertyChanged("RegularizationListItems");
            OnPropertyChanged("RegularizationVisibility");
            OnPropertyChanged("Regularization");

            firstEstimateListItems = new MetadataListItemCollection();
            firstEstimateListItems.Add(new MetadataListItem(EstimatePrecondition.Input, "Input", "EstimatePrecondition_Input"));
            firstEstimateListItems.Add(new MetadataListItem(EstimatePrecondition.Last, "Last", "EstimatePrecondition_Last"));
            firstEstimateListItems.Add(new MetadataListItem(EstimatePrecondition.Mean, "Mean", "EstimatePrecondition_Mean"));
            firstEstimateVisibility = Visibility.Visible;
            OnPropertyChanged("FirstEstimateListItems");
            OnPropertyChanged("FirstEstimateVisibility");
            OnPropertyChanged("FirstEstimate");

            optimizationOptionListItems = new MetadataListItemCollection();
            optimizationOptionListItems.Add(new MetadataListItem(DcvOptimization.None, "None", "DcvOptimization_None"));
            optimizationOptionListItems.Add(new MetadataListItem(DcvOptimization.NumericalGradient, "NumericalGradient", "DcvOptimization_NumericalGradient"));
            OnPropertyChanged("OptimizationListItems");
            OnPropertyChanged("Optimization");

            iterativeVisibility = Visibility.Visible;
            OnPropertyChanged("IterativeVisibility");
            break;

          // Iterative offers Gauss or Poisson, all four regularization orders and four first
          // estimates including Zero, with LineSearch or Analytical optimization.
          case DcvAlgorithm.ConstrainedIterative:
            likelihoodListItems = new MetadataListItemCollection();
            likelihoodListItems.Add(new MetadataListItem(Likelihood.Gauss, "Gauss", "Likelihood_Gauss"));
            likelihoodListItems.Add(new MetadataListItem(Likelihood.Poisson, "Poisson", "Likelihood_Poisson"));
            likelihoodVisibility = Visibility.Visible;
            OnPropertyChanged("LikelihoodListItems");
            OnPropertyChanged("LikelihoodVisibility");
            OnPropertyChanged("Likelihood");

            regularizationListItems = new MetadataListItemCollection();
            regularizationListItems.Add(new MetadataListItem(Regularization.None, "None", "Regularization_None"));
            regularizationListItems.Add(new MetadataListItem(Regularization.ZeroOrder, "ZeroOrder", "Regularization_ZeroOrder"));
            regularizationListItems.Add(new MetadataListItem(Regularization.FirstOrder, "FirstOrder", "Regularization_FirstOrder"));
            regularizationListItems.Add(new MetadataListItem(Regularization.SecondOrder, "SecondOrder", "Regularization_SecondOrder"));
            regularizationVisibility = Visibility.Visible;
            OnPropertyChanged("RegularizationListItems");
            OnPropertyChanged("RegularizationVisibility");
            OnPropertyChanged("Regularization");

            firstEstimateListItems = new MetadataListItemCollection();
            firstEstimateListItems.Add(new MetadataListItem(EstimatePrecondition.Input, "Input", "EstimatePrecondition_Input"));
            firstEstimateListItems.Add(new MetadataListItem(EstimatePrecondition.Last, "Last", "EstimatePrecondition_Last"));
            firstEstimateListItems.Add(new MetadataListItem(EstimatePrecondition.Zero, "Zero", "EstimatePrecondition_Zero"));
            firstEstimateListItems.Add(new MetadataListItem(EstimatePrecondition.Mean, "Mean", "EstimatePrecondition_Mean"));
            firstEstimateVisibility = Visibility.Visible;
            OnPropertyChanged("FirstEstimateListItems");
            OnPropertyChanged("FirstEstimateVisibility");
            OnPropertyChanged("FirstEstimate");

            optimizationOptionListItems = new MetadataListItemCollection();
            optimizationOptionListItems.Add(new MetadataListItem(DcvOptimization.LineSearch, "LineSearch", "DcvOptimization_LineSearch"));
            optimizationOptionListItems.Add(new MetadataListItem(DcvOptimization.Analytical, "Analytical", "DcvOptimization_Analytical"));
            OnPropertyChanged("OptimizationListItems");
            OnPropertyChanged("Optimization");

            iterativeVisibility = Visibility.Visible;
            OnPropertyChanged("IterativeVisibility");
            break;
        }
      }

      /// <summary>
      /// Removes the algorithm item.
      /// </summary>
      /// <param name="algorithm">The algorithm.</param>
      protected void RemoveAlgorithmItem(DcvAlgorithm algorithm)
      {
        // Removes the first item whose boxed value equals the algorithm. If the algorithm is
        // absent nothing happens, so repeated calls are harmless, and the list belongs to this
        // instance only.
        for (int i = 0; i < algorithmListItems.Count; i++)
        {
          if (algorithmListItems[i].Value.Equals(algorithm))
          {
            algorithmListItems.RemoveAt(i);
            return;
          }
        }
      }

      private void InitializeMetaDataItems()
      {
        // GetMetaDataFromEnumeration is handed one value of each enum type. The specific value
        // passed is not what the list is filtered on here.
        algorithmListItems = DeconvolutionApplication.GetMetaDataFromEnumeration(DcvAlgorithm.NearestNeighbour);
        executionOptionListItems = DeconvolutionApplication.GetMetaDataFromEnumeration(DcvExecutionOption.Execute);
        simCorrectionListItems = DeconvolutionApplication.GetMetaDataFromEnumeration(SimCorrectionMode.Fast);

        // Normalization is restricted to Clip and Auto, built by hand instead of from the
        // enumeration.
        normalizationListItems = new MetadataListItemCollection();
        normalizationListItems.Add(new MetadataListItem(NormalizeMode.Clip, "Clip", "Normalization_Clip"));
        normalizationListItems.Add(new MetadataListItem(NormalizeMode.Auto, "Auto", "Normalization_Auto"));

        OnPropertyChanged("AlgorithmListItems");
        OnPropertyChanged("SimCorrectionMode");
        OnPropertyChanged("NormalizationListItems");
        OnPropertyChanged("ExecutionOptionListItems");
      }
    }

    /// <summary>
    ///  This class illustrates global (non channel related) deconvolution parameters.
    /// </summary>
    public class DcvDataContext : DcvParameterBase, IXPersistable
    {
      /// <summary>
      /// A weak reference keeps this context from holding the function alive after the view model
      /// drops it. Function reads its Target.
      /// </summary>
      private readonly WeakReference dcvFunction;

      // this reference is necessary if ViewModel has no DataContext (attached Puma-Microscope in XDocumentManager)
      // this is causing a batch context problem see [MICROTASK-19374]
      private readonly FunctionBase dcvStrongReference;
      
      /// <summary>
      /// The expander states and channel selection flag are view-only. They are persisted by
      /// SaveToXml and are not read from the function.
      /// </summary>
      private bool isCorrectionsExpanded;
      private bool isAdvancedSettingsExpanded;
      private bool isDiagnosticsExpanded;
      private bool useChannelSelection;
      
      /// <summary>
      /// Initializes a new instance of the <see cref="DcvDataContext"/> class.
      /// </summary>
      /// <param name="dcvFunction">The DCV function.</param>
      /// <param name="useStrongReference">If set to <c>true</c> the function is additionally held by a strong reference.</param>
      public DcvDataContext(FunctionBase dcvFunction, bool useStrongReference = false)
      {
        // The constructor body reads Dimension, Algorithm and PsfParameter through the weak
        // reference. That works because the caller's argument keeps the function alive for the
        // duration of the call.
        this.dcvFunction = new WeakReference(dcvFunction);

        if (dcvFunction != null)
        {
          // Only R-DCV and I-DCV may be used with images that don't have 3d shape 
          if (Dimension != PsfDimension.Dimension3d && Dimension != PsfDimension.MultiviewDimension3d)
          {
            // Non-3D input cannot use None. The item is removed and a current None is switched to
            // Regularized through the Algorithm setter, which keeps the shown strength.
            RemoveAlgorithmItem(DcvAlgorithm.NearestNeighbour);
            if (Algorithm == DcvAlgorithm.NearestNeighbour)
            {
              Algorithm = DcvAlgorithm.RegularizedInverse;
            }
          }

          // For SIM microscopy let us exclude all algorithms except regularized
          if (PsfDataContext.IsSimMicroscope(Function) || PsfParameter.Instrument == Instrument.Sim)
          {
            // SIM input, recognised by document subtype or by the PSF instrument, keeps only
            // Regularized and shows the SIM correction options.
            RemoveAlgorithmItem(DcvAlgorithm.NearestNeighbour);
            RemoveAlgorithmItem(DcvAlgorithm.FastIterative);
            RemoveAlgorithmItem(DcvAlgorithm.ConstrainedIterative);

            // Force Regularized 
            Algorithm = DcvAlgorithm.RegularizedInverse;
            SimCorrectionVisibility = Visibility.Visible;
          }
        }

        // The lists are built after any forced algorithm change so they match the final algorithm.
        // The regularization list is then overridden by the likelihood-based one.
        SetAlgorithm(Algorithm);
        SetAvailableRegularizationItems(Function.Likelihood);
        if (useStrongReference)
        {
          // The strong reference keeps a temporary function alive, such as the defaults instance
          // built in ResetToDefault, which nothing else holds while the context is read.
          this.dcvStrongReference = dcvFunction;
        }
      }

      /// <summary>
      /// Determines whether to use channel selection (only possible when having more than 1 channel).
      /// </summary>
      /// <value><c>true</c> if use channel selection; otherwise, <c>false</c>.</value>
      public bool UseChannelSelection
      {
        get { return useChannelSelection; }
        set
        {
          useChannelSelection = value;
          OnPropertyChanged("UseChannelSelection");
        }
      }

      /// <summary>
      /// This property indicates that the corrections group box is expanded 
      /// </summary>
      /// <value><c>true</c> if corrections are expanded; otherwise, <c>false</c>.</value>
      public bool IsCorrectionsExpanded
      {
        get { return isCorrectionsExpanded; }
        set
        {
          isCorrectionsExpanded = value;
          OnPropertyChanged("IsCorrectionsExpanded");
        }
      }

      /// <summary>
      /// This property indicates the advanced settings group box is expanded 
      /// </summary>
      /// <value><c>true</c> if advanced parameters are expanded; otherwise, <c>false</c>.</value>
      public bool IsAdvancedSettingsExpanded
      {
        get { return isAdvancedSettingsExpanded; }
        set
        {
          isAdvancedSettingsExpanded = value;
          OnPropertyChanged("IsAdvancedSettingsExpanded");
        }
      }

      /// <summary>
      /// This property indicates the diagnostics group box is expanded
      /// </summary>
      /// <value><c>true</c> if diagnostics are expanded; otherwise, <c>false</c>.</value>
      public bool IsDiagnosticsExpanded
      {
        get { return isDiagnosticsExpanded; }
        set
        {
          isDiagnosticsExpanded = value;
          OnPropertyChanged("IsDiagnosticsExpanded");
        }
      }

      /// <summary>
      /// Gets or sets the algorithm.
      /// </summary>
      /// <value>The algorithm.</value>
      public DcvAlgorithm Algorithm
      {
        // The algorithm is not per channel. Channel contexts read and write this same property.
        get { return Function.Algorithm; }
        set
        {
          // Strength is shown as a number whose conversion depends on the algorithm. It is read
          // before the switch and written back after it, so the displayed strength stays the same
          // while RegularizationValue is recalculated, for example when moving between "Beta" and
          // "NN" conversion.
          if (Function.Algorithm != value)
          {
            // Store strength, because it can change when changing the algorithm
            double strength = Strength;

            Function.Algorithm = value;
            Strength = strength;
            OnPropertyChanged("Algorithm");
            OnPropertyChanged("CanGcv");
            OnPropertyChanged("UseManualStrength");

            // The option lists follow the new algorithm. If the function's likelihood is now
            // PoissonMeinel, the PSF is forced non-aberrated, and the correction checkbox state is
            // re-evaluated either way.
            this.SetAlgorithm(value);

            // Note that Poisson likelihood forces to non aberrated mode. 
            if (Function.Likelihood == Likelihood.PoissonMeinel)
            {
              PsfParameter.ForceToNonAberrated = true;
            }

            PsfParameter.RaisePropertyChanged("IsCorrectionCheckboxEnabled");
          }
        }
      }

      /// <summary>
      /// Gets the visibility of algorithm combobox.
      /// </summary>
      /// <value>The algorithm visibility.</value>
      public Visibility AlgorithmVisibility
      {
        get
        {
          // Compares type names only. A new instance of that type is built on every read just to
          // obtain its name, and the combo box hides when the function is of that type.
          var type = new ApoTomeDeconvolution().GetType().Name;
          return Function.GetType().Name != type ? Visibility.Visible : Visibility.Collapsed;
        }
      }

      /// <summary>
      /// Gets the visibility of default button.
      /// </summary>
      /// <value>The default button visibility.</value>
      public Visibility DefaultButtonVisibility
      {
        get
        {
          // Shown outside batch mode and collapsed while the function uses batching.
          if (!Function.UsesBatching)
          {
            return Visibility.Visible;
          }

          return Visibility.Collapsed; // in batch only
        }
      }

      /// <summary>
      /// Gets or sets the SIM correction setting.
      /// </summary>
      /// <value>The SIM correction setting.</value>
      public SimCorrectionMode SimCorrectionMode
      {
        get { return Function.SimCorrectionMode; }
        set
        {
          if (Function.SimCorrectionMode != value)
          {
            Function.SimCorrectionMode = value;
            OnPropertyChanged("SimCorrectionMode");
          }
        }
      }

      /// <summary>
      /// Gets the dimension.
      /// </summary>
      /// <value>The dimension.</value>
      public PsfDimension Dimension
      {
        // Dimension comes from the PSF parameters, which are derived from the input image. The
        // constructors use it to decide whether None stays available.
        get { return PsfParameter.Dimension; }
      }

      /// <summary>
      /// Defines the regularization mode.
      /// </summary>
      /// <remarks>This property is obsolete.
      /// E.g. we have removed GCV support from RDCV in V1.1.
      /// Instead we will use a special "manual strength" flag 
      /// </remarks>
      public bool? UseManualStrength
      {
        // Nullable so the view can show an indeterminate state. Strength is re-raised because its
        // meaning depends on this flag.
        get { return Function.UseManualStrength; }
        set
        {
          if (Function.UseManualStrength != value)
          {
            Function.UseManualStrength = value;
            OnPropertyChanged("UseManualStrength");
            OnPropertyChanged("Strength");
          }
        }
      }

      /// <summary>
      /// Strength as Value
      /// </summary>
      public double Strength
      {
        // Converts the stored regularization value for display. See GetStrength for the formula.
        get { return GetStrength(Function.RegularizationValue, Algorithm); }
        set
        {
          // The comparison is made on the converted value, so typing a strength that maps to the
          // current regularization value raises nothing.
          double regularizationValue = GetRegularizationValue(value, Algorithm);
          if (Function.RegularizationValue != regularizationValue)
          {
            Function.RegularizationValue = regularizationValue;
            OnPropertyChanged("Strength");
          }
        }
      }

      /// <summary>
      /// A value indicating if the GCV function can be started from GUI 
      /// </summary>
      public bool CanGcv
      {
        get
        {
          // GCV can be started for Regularized and Iterative and for no other algorithm.
          if (Algorithm == DcvAlgorithm.RegularizedInverse || Algorithm == DcvAlgorithm.ConstrainedIterative)
          {
            return true;
          }
          else
          {
            return false;
          }
        }
      }

      /// <summary>
      /// Gets the normalization.
      /// </summary>
      /// <value>The normalization.</value>
      public NormalizeMode Normalization
      {
        get { return Function.Normalization; }
        set
        {
          if (Function.Normalization != value)
          {
            Function.Normalization = value;
            OnPropertyChanged("Normalization");
          }
        }
      }

      /// <summary>
      /// Gets or sets the DCV function.
      /// </summary>
      /// <value>The DCV function.</value>
      public DeconvolutionApplication Function
      {
        // Returns null once the weakly held function has been collected, unless the strong
        // reference was set. That reference keeps the Target alive.
        get
        {
          // we prefer weak reference for other instances. 
          // Also no null checked needed here (see class attribute comment)
          if (dcvFunction == null)
          {
            return dcvStrongReference != null ? (DeconvolutionApplication)dcvStrongReference : null;
          }

          return (DeconvolutionApplication)dcvFunction.Target;
        }
      }

      /// <summary>
      /// Gets or sets the PSF parameters.
      /// </summary>
      /// <value>The PSF parameter.</value>
      public PSFParameter PsfParameter
      {
        // Null when the function is gone. PsfProvider itself is dereferenced without a check.
        get { return Function?.PsfProvider.PsfParameter; }
      }

      /// <summary>
      /// Gets or sets the current likelihood.
      /// </summary>
      /// <value>The likelihood.</value>
      public Likelihood Likelihood
      {
        get { return Function.Likelihood; }
        set
        {
          // A likelihood change rebuilds the regularization choices. PoissonMeinel forces the PSF
          // to non-aberrated mode, and the correction checkbox state is re-evaluated in every
          // case.
          if (Function.Likelihood != value)
          {
            Function.Likelihood = value;
            OnPropertyChanged("Likelihood");
            this.SetAvailableRegularizationItems(value);
            OnPropertyChanged("UseManualStrength");

            // Note that Poisson likelihood forces to non aberrated mode. 
            if (Function.Likelihood == Likelihood.PoissonMeinel)
            {
              PsfParameter.ForceToNonAberrated = true;
            }

            PsfParameter.RaisePropertyChanged("IsCorrectionCheckboxEnabled");
          }
        }
      }

      /// <summary>
      /// Gets or sets the current regularization.
      /// </summary>
      /// <value>The regularization.</value>
      public Regularization Regularization
      {
        // Regularization also affects whether manual strength applies, so UseManualStrength is
        // re-raised.
        get { return Function.Regularization; }
        set
        {
          if (Function.Regularization != value)
          {
            Function.Regularization = value;
            OnPropertyChanged("Regularization");
            OnPropertyChanged("UseManualStrength");
          }
        }
      }

      /// <summary>
      /// Gets or sets the current first estimate.
      /// </summary>
      /// <value>The first estimate.</value>
      public EstimatePrecondition FirstEstimate
      {
        get { return Function.FirstEstimate; }
        set
        {
          if (Function.FirstEstimate != value)
          {
            Function.FirstEstimate = value;
            OnPropertyChanged("FirstEstimate");
          }
        }
      }

      /// <summary>
      /// Gets or sets the current optimization.
      /// </summary>
      /// <value>The optimization.</value>
      public DcvOptimization Optimization
      {
        get { return Function.Optimization; }
        set
        {
          if (Function.Optimization != value)
          {
            Function.Optimization = value;
            OnPropertyChanged("Optimization");
          }
        }
      }

      /// <summary>
      /// Gets or sets the saving option after n iterations.
      /// </summary>
      /// <value>The save after n iterations.</value>
      public int SaveAfterNIterations
      {
        get { return Function.SaveAfterNIterations; }
        set
        {
          if (Function.SaveAfterNIterations != value)
          {
            Function.SaveAfterNIterations = value;
            OnPropertyChanged("SaveAfterNIterations");
          }
        }
      }

      /// <summary>
      /// Gets or sets maximum number of iterations.
      /// </summary>
      /// <value>The maximum number of iterations.</value>
      public int MaximumNumberOfIterations
      {
        get { return Function.MaximumNumberOfIterations; }
        set
        {
          if (Function.MaximumNumberOfIterations != value)
          {
            Function.MaximumNumberOfIterations = value;
            OnPropertyChanged("MaximumNumberOfIterations");
          }
        }
      }

      /// <summary>
      /// Gets or sets the auto stop percentage.
      /// </summary>
      /// <value>The auto stop percentage.</value>
      public double AutoStopPercentage
      {
        get { return Function.AutoStopPercentage; }
        set
        {
          if (Function.AutoStopPercentage != value)
          {
            Function.AutoStopPercentage = value;
            OnPropertyChanged("AutoStopPercentage");
          }
        }
      }

      /// <summary>
      /// Gets or sets a value indicating whether image flicker should be corrected.
      /// </summary>
      /// <value><c>true</c> if flicker correction is enabled; otherwise, <c>false</c>.</value>
      public bool? IsFlickerEnabled
      {
        // Each correction checkbox maps to one bit of the function's CorrectionMode flags.
        get { return ((Function.CorrectionMode & ImageCorrectionModes.Flicker) != 0); }
        set
        {
          // A null value always passes the check and then clears the bit, because only true sets
          // it. Indeterminate therefore ends as unchecked, and the notification tells the view.
          if (((Function.CorrectionMode & ImageCorrectionModes.Flicker) != 0) != value ||
            value == null)
          {
            if (value == true)
            {
              Function.CorrectionMode |= ImageCorrectionModes.Flicker;
            }
            else
            {
              Function.CorrectionMode &= ~ImageCorrectionModes.Flicker;
            }

            OnPropertyChanged("IsFlickerEnabled");
          }
        }
      }

      /// <summary>
      /// Gets or sets a value indicating whether image decay should be corrected.
      /// </summary>
      /// <value><c>true</c> if decay correction is enabled; otherwise, <c>false</c>.</value>
      public bool? IsDecayEnabled
      {
        get { return ((Function.CorrectionMode & ImageCorrectionModes.Decay) != 0); }
        set
        {
          if (((Function.CorrectionMode & ImageCorrectionModes.Decay) != 0) != value ||
            value == null)
          {
            if (value == true)
            {
              Function.CorrectionMode |= ImageCorrectionModes.Decay;
            }
            else
            {
              Function.CorrectionMode &= ~ImageCorrectionModes.Decay;
            }

            OnPropertyChanged("IsDecayEnabled");
          }
        }
      }

      /// <summary>
      /// Gets or sets a value indicating whether background intensity should be corrected.
      /// </summary>
      /// <value><c>true</c> if background intensity correction is enabled; otherwise, <c>false</c>.</value>
      public bool? IsBkgrndEnabled
      {
        get { return ((Function.CorrectionMode & ImageCorrectionModes.Background) != 0); }
        set
        {
          if (((Function.CorrectionMode & ImageCorrectionModes.Background) != 0) != value ||
            value == null)
          {
            if (value == true)
            {
              Function.CorrectionMode |= ImageCorrectionModes.Background;
            }
            else
            {
              Function.CorrectionMode &= ~ImageCorrectionModes.Background;
            }

            OnPropertyChanged("IsBkgrndEnabled");
          }
        }
      }

      /// <summary>
      /// Gets the diagnostic information.
      /// </summary>
      /// <value>The diagnostics.</value>
      public DeconvolutionDiagnostics Diagnostics
      {
        get { return Function.Diagnostics; }
      }

      /// <summary>
      /// Strength as double value.
      /// </summary>
      /// <param name="regularizationValue">The regularization value.</param>
      /// <param name="algorithm">The algorithm.</param>
      /// <returns>System.Double.</returns>
      public static double GetStrength(double regularizationValue, DcvAlgorithm algorithm)
      {
        // Formula: 10 × (0.5 + converter result). With the "NN" parameter for None and "Beta"
        // otherwise, a converter result of 0 shows as 5 and a result of 0.2 shows as 7.
        var converter = new DoubleToDcvStrengthConverter();
        string strengthParam = algorithm == DcvAlgorithm.NearestNeighbour ? "NN" : "Beta";

        return 10.0 * (0.5 + (double)converter.Convert(regularizationValue, null, strengthParam, null));
      }

      /// <summary>
      /// The helper converts explicit strength to one of 4 formats above.
      /// </summary>
      /// <param name="strength">The strength.</param>
      /// <param name="algorithm">The algorithm.</param>
      /// <returns>System.Double.</returns>
      public static double GetRegularizationValue(double strength, DcvAlgorithm algorithm)
      {
        // Reverses the shift and scale before ConvertBack. For example strength 7 becomes 7 / 10 −
        // 0.5 = 0.2, which the converter turns into a regularization value under the algorithm's
        // parameter.
        var converter = new DoubleToDcvStrengthConverter();
        string strengthParam = algorithm == DcvAlgorithm.NearestNeighbour ? "NN" : "Beta";
        return (double)converter.ConvertBack(strength / 10.0 - 0.5, null, strengthParam, null);
      }

      /// <summary>
      /// Sets the current values to all channels
      /// </summary>
      public void SetAllChannels()
      {
        // Index −1 makes the writes below apply to every channel. The previous index is saved so
        // the view's current channel comes back afterwards.
        var savedIndex = Function.MultiChannelParameterIndex;
        Function.MultiChannelParameterIndex = -1; // set all channels
        // Each right-hand side is read through this context's getters while the index is already
        // −1, so the values are read at that index.
        Function.Normalization = Normalization;
        Function.UseManualStrength = UseManualStrength;
        Function.Likelihood = Likelihood;
        Function.Regularization = Regularization;
        Function.FirstEstimate = FirstEstimate;
        Function.Optimization = Optimization;
        // Execution option is reset to Recalculate for every channel.
        Function.ExecutionOption = DcvExecutionOption.Execute;
        // CorrectionMode is rebuilt from the three checkbox bits alone. Any other flag in it is
        // not carried to the channels, and indeterminate checkboxes count as off.
        Function.CorrectionMode =
          ((IsFlickerEnabled == true ? ImageCorrectionModes.Flicker : 0) |
           (IsDecayEnabled == true ? ImageCorrectionModes.Decay : 0) |
           (IsBkgrndEnabled == true ? ImageCorrectionModes.Background : 0));

        // RegularizationValue is copied only with manual strength, converted from the shown
        // Strength under the current algorithm.
        if (UseManualStrength == true)
        {
          Function.RegularizationValue = GetRegularizationValue(Strength, Algorithm);
        }

        // The index is restored before notifying, so bindings re-read values for the channel the
        // view had selected.
        Function.MultiChannelParameterIndex = savedIndex;
        OnPropertyChanged("Strength");
        OnPropertyChanged("Likelihood");
        OnPropertyChanged("Optimization");
        OnPropertyChanged("Regularization");
        OnPropertyChanged("FirstEstimate");
        OnPropertyChanged("IsFlickerEnabled");
        OnPropertyChanged("IsDecayEnabled");
        OnPropertyChanged("IsBkgrndEnabled");
        OnPropertyChanged("ExecutionOption");
        OnPropertyChanged("Normalization");
      }

      /// <summary>
      /// Sets all parameters to default.
      /// </summary>
      public void ResetToDefault()
      {
        // Defaults come from a fresh function. Its initial algorithm is remembered so it can be
        // restored once each algorithm's settings have been applied.
        var defaults = new DeconvolutionApplication();

        DcvAlgorithm algorithm = defaults.Algorithm;

        // switch first to regularized algorithm
        defaults.Algorithm = DcvAlgorithm.RegularizedInverse;
        // Each pass creates a context around the defaults with a strong reference, since
        // `defaults` is otherwise only held by weak references, then copies its values.
        this.SetDefaults(new DcvDataContext(defaults, useStrongReference: true));

        // Only R-DCV and I-DCV may be used with images that don't have 3d shape 
        if (!PsfDataContext.IsSimMicroscope(Function) && PsfParameter.Instrument != Instrument.Sim)
        {
          // switch to none algorithm
          defaults.Algorithm = DcvAlgorithm.NearestNeighbour;
          // Outside SIM, the defaults are also applied while None, Iterative and FastIterative are
          // selected in turn, so values are written under each of these algorithms.
          this.SetDefaults(new DcvDataContext(defaults, useStrongReference: true));

          // switch to I-DCV algorithm
          defaults.Algorithm = DcvAlgorithm.ConstrainedIterative;
          this.SetDefaults(new DcvDataContext(defaults, useStrongReference: true));

          // switch to I-YYBEGIN algorithm
          defaults.Algorithm = DcvAlgorithm.FastIterative;
          this.SetDefaults(new DcvDataContext(defaults, useStrongReference: true));

          // Finally selects the default function's initial algorithm. For SIM the context stays on
          // Regularized.
          Algorithm = algorithm;
        }
      }

      /// <summary>
      /// Loads the DCV parameters from XML.
      /// </summary>
      /// <param name="st">The XML element context.</param>
      public void LoadFromXml(IXStorage st)
      {
        // A missing element is ignored. Flags absent from the element fall back to false.
        if (st != null)
        {
          UseChannelSelection = st.GetElementValue("UseChannelSelection", false);
          IsCorrectionsExpanded = st.GetElementValue("IsCorrectionsExpanded", false);
          IsAdvancedSettingsExpanded = st.GetElementValue("IsAdvancedSettingsExpanded", false);
          IsDiagnosticsExpanded = st.GetElementValue("IsDiagnosticsExpanded", false);
          
          // The lists are rebuilt from the function, which the outer LoadFromXml has already
          // loaded, so they match the restored algorithm and likelihood.
          SetAlgorithm(Algorithm);
          SetAvailableRegularizationItems(Function.Likelihood);
          OnPropertyChanged(string.Empty);
        }
      }

      /// <summary>
      /// Saves the DCV parameters to XML.
      /// </summary>
      /// <param name="st">The XML element context.</param>
      public void SaveToXml(IXStorage st)
      {
        // The element is cleared first, so saving twice into the same storage does not duplicate
        // values.
        st.RemoveNodes();
        
        st.AddElementValue("UseChannelSelection", UseChannelSelection);
        st.AddElementValue("IsCorrectionsExpanded", IsCorrectionsExpanded);
        st.AddElementValue("IsAdvancedSettingsExpanded", IsAdvancedSettingsExpanded);
        st.AddElementValue("IsDiagnosticsExpanded", IsDiagnosticsExpanded);
      }

      /// <summary>
      /// The algorithm is set first because it rebuilds the option lists and changes how Strength
      /// converts. Likelihood comes before Regularization because setting Likelihood replaces the
      /// regularization list.
      /// </summary>
      private void SetDefaults(DcvDataContext defaultContext)
      {
        Algorithm = defaultContext.Algorithm;
        UseManualStrength = defaultContext.UseManualStrength;
        SimCorrectionMode = defaultContext.SimCorrectionMode;
        Strength = defaultContext.Strength;
        Normalization = defaultContext.Normalization;
        Likelihood = defaultContext.Likelihood;
        Regularization = defaultContext.Regularization;
        FirstEstimate = defaultContext.FirstEstimate;

        SaveAfterNIterations = defaultContext.SaveAfterNIterations;
        MaximumNumberOfIterations = defaultContext.MaximumNumberOfIterations;
        AutoStopPercentage = defaultContext.AutoStopPercentage;
        IsFlickerEnabled = defaultContext.IsFlickerEnabled;
        IsDecayEnabled = defaultContext.IsDecayEnabled;
        IsBkgrndEnabled = defaultContext.IsBkgrndEnabled;

        // Optimization is copied only for FastIterative and Iterative, the algorithms that have an
        // optimization list.
        if (Algorithm == DcvAlgorithm.FastIterative || Algorithm == DcvAlgorithm.ConstrainedIterative)
        {
          Optimization = defaultContext.Optimization;
        }
      }
    }

    /// <summary>
    /// This class illustrates channel related deconvolution parameters.
    /// </summary>
    public class DcvChannelDataContext : DcvParameterBase
    {
      /// <summary>
      /// All channel contexts share this global context and reach the function only through
      /// DcvContext.Function.
      /// </summary>
      private readonly DcvDataContext containerContext;
      /// <summary>
      /// Fixed at construction. Every accessor switches the function to this index for the duration
      /// of one read or write.
      /// </summary>
      private readonly int channelIndex;

      /// <summary>
      /// Initializes a new instance of the <see cref="DcvChannelDataContext"/> class.
      /// </summary>
      /// <param name="channelIndex">Index of the channel.</param>
      /// <param name="dcvDataContext">The DCV data context.</param>
      public DcvChannelDataContext(int channelIndex, DcvDataContext dcvDataContext)
      {
        containerContext = dcvDataContext;
        this.channelIndex = channelIndex;

        if (DcvContext.Function != null)
        {
          // Drops Recalculate when the function restricts execution for this channel.
          UpdateExecutionOptions();

          // Only R-DCV and I-DCV may be used with images that don't have 3d shape 
          if (Dimension != PsfDimension.Dimension3d && Dimension != PsfDimension.MultiviewDimension3d)
          {
            // Same non-3D rule as the global context. The algorithm is global, so forcing
            // Regularized here changes it for every channel.
            RemoveAlgorithmItem(DcvAlgorithm.NearestNeighbour);
            if (Algorithm == DcvAlgorithm.NearestNeighbour)
            {
              Algorithm = DcvAlgorithm.RegularizedInverse;
            }

            // For SIM microscopy let us exclude all algorithms except regularized
            if (PsfDataContext.IsSimMicroscope(DcvContext.Function) || DcvContext.PsfParameter.Instrument == Instrument.Sim)
            {
              // Reached only for non-3D input. SIM input keeps only Regularized and forces it.
              this.RemoveAlgorithmItem(DcvAlgorithm.NearestNeighbour);
              this.RemoveAlgorithmItem(DcvAlgorithm.FastIterative);
              this.RemoveAlgorithmItem(DcvAlgorithm.ConstrainedIterative);

              // Force Regularized 
              this.Algorithm = DcvAlgorithm.RegularizedInverse;
            }
          }
        }

        // Subscribes to the function so its changes reach OnObservedObjectPropertyChanged.
        // DisconnectEvents undoes this and must be called before the context is dropped.
        StartListening(DcvContext.Function);
        SetAlgorithm(Algorithm);
      }

      /// <summary>
      /// Gets the DCV data context.
      /// </summary>
      /// <value>The DCV data context.</value>
      public DcvDataContext DcvContext
      {
        get { return containerContext; }
      }

      /// <summary>
      /// Gets or sets the algorithm.
      /// </summary>
      /// <value>The algorithm.</value>
      public DcvAlgorithm Algorithm
      {
        // The algorithm is read and written at the global level with no channel switch, and
        // SetAlgorithm rebuilds this context's own lists.
        get { return DcvContext.Algorithm; }
        set
        {
          if (DcvContext.Algorithm != value)
          {
            DcvContext.Algorithm = value;
            OnPropertyChanged("Algorithm");
            OnPropertyChanged("CanGcv");
            this.SetAlgorithm(value);
          }
        }
      }

      /// <summary>
      /// Gets the dimension.
      /// </summary>
      /// <value>The dimension.</value>
      public PsfDimension Dimension
      {
        get { return DcvContext.Dimension; }
      }

      /// <summary>
      /// Defines the regularization mode.
      /// </summary>
      /// <remarks>This property is obsolete.
      /// E.g. we have removed GCV support from RDCV in V1.1.
      /// Instead we will use a special "manual strength" flag 
      /// </remarks>
      public bool? UseManualStrength
      {
        get
        {
          // MultiChannelParameterIndex is shared state on the function. Each accessor saves it,
          // points it at this channel, reads or writes and restores it before returning, so other
          // contexts still see their own channel.
          int index = DcvContext.Function.MultiChannelParameterIndex;
          DcvContext.Function.MultiChannelParameterIndex = channelIndex;
          var value = DcvContext.UseManualStrength;
          DcvContext.Function.MultiChannelParameterIndex = index;
          return value;
        }
        set
        {
          int index = DcvContext.Function.MultiChannelParameterIndex;
          // The comparison and write both happen at this channel's index, and the index is
          // restored even when nothing changed.
          DcvContext.Function.MultiChannelParameterIndex = channelIndex;
          if (DcvContext.Function.UseManualStrength != value)
          {
            DcvContext.Function.UseManualStrength = value;
            OnPropertyChanged("UseManualStrength");
            OnPropertyChanged("Strength");
          }

          DcvContext.Function.MultiChannelParameterIndex = index;
        }
      }

      /// <summary>
      /// Gets or sets the regularization strength of current channel.
      /// </summary>
      /// <value>The strength.</value>
      public double Strength
      {
        get
        {
          // Reads this channel's regularization value and converts it with the global algorithm,
          // using the same formula as the whole-image context.
          int index = DcvContext.Function.MultiChannelParameterIndex;
          DcvContext.Function.MultiChannelParameterIndex = channelIndex;
          double strength = DcvDataContext.GetStrength(DcvContext.Function.RegularizationValue, Algorithm);
          DcvContext.Function.MultiChannelParameterIndex = index;
          return strength;
        }
        set
        {
          int index = DcvContext.Function.MultiChannelParameterIndex;
          DcvContext.Function.MultiChannelParameterIndex = channelIndex;
          // Converts first. Only a changed regularization value is written and notified.
          double regularizationValue = DcvDataContext.GetRegularizationValue(value, Algorithm);
          if (DcvContext.Function.RegularizationValue != regularizationValue)
          {
            DcvContext.Function.RegularizationValue = regularizationValue;
            OnPropertyChanged("Strength");
          }

          DcvContext.Function.MultiChannelParameterIndex = index;
        }
      }

      /// <summary>
      /// A value indicating if the GCV function can be started from GUI 
      /// </summary>
      public bool CanGcv
      {
        get
        {
          if (Algorithm == DcvAlgorithm.RegularizedInverse || Algorithm == DcvAlgorithm.ConstrainedIterative)
          {
            return true;
          }
          else
          {
            return false;
          }
        }
      }

      /// <summary>
      /// Gets or sets the normalization.
      /// </summary>
      /// <value>The normalization.</value>
      public NormalizeMode Normalization
      {
        get
        {
          int index = DcvContext.Function.MultiChannelParameterIndex;
          DcvContext.Function.MultiChannelParameterIndex = channelIndex;
          var value = DcvContext.Function.Normalization;
          DcvContext.Function.MultiChannelParameterIndex = index;
          return value;
        }
        set
        {
          int index = DcvContext.Function.MultiChannelParameterIndex;
          DcvContext.Function.MultiChannelParameterIndex = channelIndex;
          if (DcvContext.Function.Normalization != value)
          {
            DcvContext.Function.Normalization = value;
            OnPropertyChanged("Normalization");
          }

          DcvContext.Function.MultiChannelParameterIndex = index;
        }
      }

      /// <summary>
      /// Gets or sets the likelihood.
      /// </summary>
      /// <value>The likelihood.</value>
      public Likelihood Likelihood
      {
        get
        {
          int index = DcvContext.Function.MultiChannelParameterIndex;
          DcvContext.Function.MultiChannelParameterIndex = channelIndex;
          var value = DcvContext.Function.Likelihood;
          DcvContext.Function.MultiChannelParameterIndex = index;
          return value;
        }
        set
        {
          int index = DcvContext.Function.MultiChannelParameterIndex;
          DcvContext.Function.MultiChannelParameterIndex = channelIndex;
          // A per-channel likelihood change rebuilds this context's regularization list, just as
          // the global setter does.
          if (DcvContext.Function.Likelihood != value)
          {
            DcvContext.Function.Likelihood = value;
            OnPropertyChanged("Likelihood");
            this.SetAvailableRegularizationItems(value);
            OnPropertyChanged("UseManualStrength");
          }

          DcvContext.Function.MultiChannelParameterIndex = index;
        }
      }

      /// <summary>
      /// Gets or sets the regularization.
      /// </summary>
      /// <value>The regularization.</value>
      public Regularization Regularization
      {
        get
        {
          int index = DcvContext.Function.MultiChannelParameterIndex;
          DcvContext.Function.MultiChannelParameterIndex = channelIndex;
          var value = DcvContext.Function.Regularization;
          DcvContext.Function.MultiChannelParameterIndex = index;
          return value;
        }
        set
        {
          int index = DcvContext.Function.MultiChannelParameterIndex;
          DcvContext.Function.MultiChannelParameterIndex = channelIndex;
          if (DcvContext.Function.Regularization != value)
          {
            DcvContext.Function.Regularization = value;
            OnPropertyChanged("Regularization");
          }

          DcvContext.Function.MultiChannelParameterIndex = index;
        }
      }

      /// <summary>
      /// Gets or sets the first estimate.
      /// </summary>
      /// <value>The first estimate.</value>
      public EstimatePrecondition FirstEstimate
      {
        get
        {
          int index = DcvContext.Function.MultiChannelParameterIndex;
          DcvContext.Function.MultiChannelParameterIndex = channelIndex;
          var value = DcvContext.Function.FirstEstimate;
          DcvContext.Function.MultiChannelParameterIndex = index;
          return value;
        }
        set
        {
          int index = DcvContext.Function.MultiChannelParameterIndex;
          DcvContext.Function.MultiChannelParameterIndex = channelIndex;
          if (DcvContext.Function.FirstEstimate != value)
          {
            DcvContext.Function.FirstEstimate = value;
            OnPropertyChanged("FirstEstimate");
          }

          DcvContext.Function.MultiChannelParameterIndex = index;
        }
      }

      /// <summary>
      /// Gets or sets the optimization.
      /// </summary>
      /// <value>The optimization.</value>
      public DcvOptimization Optimization
      {
        get
        {
          int index = DcvContext.Function.MultiChannelParameterIndex;
          DcvContext.Function.MultiChannelParameterIndex = channelIndex;
          var value = DcvContext.Function.Optimization;
          DcvContext.Function.MultiChannelParameterIndex = index;
          return value;
        }
        set
        {
          int index = DcvContext.Function.MultiChannelParameterIndex;
          DcvContext.Function.MultiChannelParameterIndex = channelIndex;
          if (DcvContext.Function.Optimization != value)
          {
            DcvContext.Function.Optimization = value;
            OnPropertyChanged("Optimization");
          }

          DcvContext.Function.MultiChannelParameterIndex = index;
        }
      }

      /// <summary>
      /// Gets or sets the saving option after n iterations.
      /// </summary>
      /// <value>The save after n iterations.</value>
      public int SaveAfterNIterations
      {
        get
        {
          int index = DcvContext.Function.MultiChannelParameterIndex;
          DcvContext.Function.MultiChannelParameterIndex = channelIndex;
          var value = DcvContext.Function.SaveAfterNIterations;
          DcvContext.Function.MultiChannelParameterIndex = index;
          return value;
        }
        set
        {
          int index = DcvContext.Function.MultiChannelParameterIndex;
          DcvContext.Function.MultiChannelParameterIndex = channelIndex;
          if (DcvContext.Function.SaveAfterNIterations != value)
          {
            DcvContext.Function.SaveAfterNIterations = value;
            OnPropertyChanged("SaveAfterNIterations");
          }

          DcvContext.Function.MultiChannelParameterIndex = index;
        }
      }

      /// <summary>
      /// Gets or sets maximum number of iterations.
      /// </summary>
      /// <value>The maximum number of iterations.</value>
      public int MaximumNumberOfIterations
      {
        get
        {
          int index = DcvContext.Function.MultiChannelParameterIndex;
          DcvContext.Function.MultiChannelParameterIndex = channelIndex;
          var value = DcvContext.Function.MaximumNumberOfIterations;
          DcvContext.Function.MultiChannelParameterIndex = index;
          return value;
        }
        set
        {
          int index = DcvContext.Function.MultiChannelParameterIndex;
          DcvContext.Function.MultiChannelParameterIndex = channelIndex;
          if (DcvContext.Function.MaximumNumberOfIterations != value)
          {
            DcvContext.Function.MaximumNumberOfIterations = value;
            OnPropertyChanged("MaximumNumberOfIterations");
          }

          DcvContext.Function.MultiChannelParameterIndex = index;
        }
      }

      /// <summary>
      /// Gets or sets the auto stop percentage.
      /// </summary>
      /// <value>The auto stop percentage.</value>
      public double AutoStopPercentage
      {
        get
        {
          int index = DcvContext.Function.MultiChannelParameterIndex;
          DcvContext.Function.MultiChannelParameterIndex = channelIndex;
          var value = DcvContext.Function.AutoStopPercentage;
          DcvContext.Function.MultiChannelParameterIndex = index;
          return value;
        }
        set
        {
          int index = DcvContext.Function.MultiChannelParameterIndex;
          DcvContext.Function.MultiChannelParameterIndex = channelIndex;
          if (DcvContext.Function.AutoStopPercentage != value)
          {
            DcvContext.Function.AutoStopPercentage = value;
            OnPropertyChanged("AutoStopPercentage");
          }

          DcvContext.Function.MultiChannelParameterIndex = index;
        }
      }

      /// <summary>
      /// Gets or sets a value indicating whether image flicker should be corrected.
      /// </summary>
      /// <value><c>true</c> if flicker correction is enabled; otherwise, <c>false</c>.</value>
      public bool? IsFlickerEnabled
      {
        get
        {
          int index = DcvContext.Function.MultiChannelParameterIndex;
          DcvContext.Function.MultiChannelParameterIndex = channelIndex;
          bool res = ((DcvContext.Function.CorrectionMode & ImageCorrectionModes.Flicker) != 0);
          DcvContext.Function.MultiChannelParameterIndex = index;
          return res;
        }
        set
        {
          int index = DcvContext.Function.MultiChannelParameterIndex;
          DcvContext.Function.MultiChannelParameterIndex = channelIndex;
          // As in the global context, a null value passes the check and clears the bit for this
          // channel.
          bool item = ((DcvContext.Function.CorrectionMode & ImageCorrectionModes.Flicker) != 0);
          if (item != value || value == null)
          {
            if (value == true)
            {
              DcvContext.Function.CorrectionMode |= ImageCorrectionModes.Flicker;
            }
            else
            {
              DcvContext.Function.CorrectionMode &= ~ImageCorrectionModes.Flicker;
            }

            OnPropertyChanged("IsFlickerEnabled");
          }

          DcvContext.Function.MultiChannelParameterIndex = index;
        }
      }

      /// <summary>
      /// Gets or sets a value indicating whether image decay should be corrected.
      /// </summary>
      /// <value><c>true</c> if decay correction is enabled; otherwise, <c>false</c>.</value>
      public bool? IsDecayEnabled
      {
        get
        {
          int index = DcvContext.Function.MultiChannelParameterIndex;
          DcvContext.Function.MultiChannelParameterIndex = channelIndex;
          bool res = ((DcvContext.Function.CorrectionMode & ImageCorrectionModes.Decay) != 0);
          DcvContext.Function.MultiChannelParameterIndex = index;
          return res;
        }
        set
        {
          int index = DcvContext.Function.MultiChannelParameterIndex;
          DcvContext.Function.MultiChannelParameterIndex = channelIndex;
          bool item = ((DcvContext.Function.CorrectionMode & ImageCorrectionModes.Decay) != 0);
          if (item != value || value == null)
          {
            if (value == true)
            {
              DcvContext.Function.CorrectionMode |= ImageCorrectionModes.Decay;
            }
            else
            {
              DcvContext.Function.CorrectionMode &= ~ImageCorrectionModes.Decay;
            }

            OnPropertyChanged("IsDecayEnabled");
          }

          DcvContext.Function.MultiChannelParameterIndex = index;
        }
      }

      /// <summary>
      /// Gets or sets a value indicating whether background intensity should be corrected.
      /// </summary>
      /// <value><c>true</c> if background intensity correction is enabled; otherwise, <c>false</c>.</value>
      public bool? IsBkgrndEnabled
      {
        get
        {
          int index = DcvContext.Function.MultiChannelParameterIndex;
          DcvContext.Function.MultiChannelParameterIndex = channelIndex;
          bool res = ((DcvContext.Function.CorrectionMode & ImageCorrectionModes.Background) != 0);
          DcvContext.Function.MultiChannelParameterIndex = index;
          return res;
        }
        set
        {
          int index = DcvContext.Function.MultiChannelParameterIndex;
          DcvContext.Function.MultiChannelParameterIndex = channelIndex;
          bool item = ((DcvContext.Function.CorrectionMode & ImageCorrectionModes.Background) != 0);
          if (item != value || value == null)
          {
            if (value == true)
            {
              DcvContext.Function.CorrectionMode |= ImageCorrectionModes.Background;
            }
            else
            {
              DcvContext.Function.CorrectionMode &= ~ImageCorrectionModes.Background;
            }

            OnPropertyChanged("IsBkgrndEnabled");
          }

          DcvContext.Function.MultiChannelParameterIndex = index;
        }
      }

      /// <summary>
      /// Gets or sets the execution option.
      /// </summary>
      /// <value>The execution option.</value>
      public DcvExecutionOption ExecutionOption
      {
        get
        {
          int index = DcvContext.Function.MultiChannelParameterIndex;
          DcvContext.Function.MultiChannelParameterIndex = channelIndex;
          var value = DcvContext.Function.ExecutionOption;
          DcvContext.Function.MultiChannelParameterIndex = index;
          return value;
        }
        set
        {
          int index = DcvContext.Function.MultiChannelParameterIndex;
          DcvContext.Function.MultiChannelParameterIndex = channelIndex;
          // Execution option is per channel. UpdateExecutionOptions may already have removed
          // Recalculate from this context's list.
          if (DcvContext.Function.ExecutionOption != value)
          {
            DcvContext.Function.ExecutionOption = value;
            OnPropertyChanged("ExecutionOption");
          }

          DcvContext.Function.MultiChannelParameterIndex = index;
        }
      }

      /// <summary>
      /// Gets the diagnostic information.
      /// </summary>
      /// <value>The diagnostics.</value>
      public DeconvolutionDiagnostics Diagnostics
      {
        get 
        {
          // Diagnostics are taken at this channel's index. DisconnectEvents clears them through
          // this getter.
          int index = DcvContext.Function.MultiChannelParameterIndex;
          DcvContext.Function.MultiChannelParameterIndex = channelIndex;
          var value = DcvContext.Function.Diagnostics;
          DcvContext.Function.MultiChannelParameterIndex = index;
          return value;
        }
      }

      /// <summary>
      /// Unregisters PropertyChanged listener. This method must be called before GC collection.
      /// </summary>
      public void DisconnectEvents()
      {
        // Stops the subscription made in the constructor, then clears this channel's diagnostics
        // if there are any.
        StopListening(DcvContext.Function);
        if (this.Diagnostics != null)
        {
          this.Diagnostics.Clear();
        }
      }

      /// <summary>
      /// Sets all parameters to default.
      /// </summary>
      public void ResetToDefault()
      {
        // Same sequence as the global reset, but written through this channel's index. Because
        // Algorithm is global, resetting one channel also moves the algorithm for all.
        var defaults = new DeconvolutionApplication();

        DcvAlgorithm algorithm = defaults.Algorithm;

        // switch first to regularized algorithm
        defaults.Algorithm = DcvAlgorithm.RegularizedInverse;
        this.SetDefaults(new DcvDataContext(defaults, useStrongReference: true));

        // Only R-DCV and I-DCV may be used with images that don't have 3d shape 
        if (!PsfDataContext.IsSimMicroscope(DcvContext.Function) && DcvContext.PsfParameter.Instrument != Instrument.Sim)
        {
          // switch to none algorithm
          defaults.Algorithm = DcvAlgorithm.NearestNeighbour;
          this.SetDefaults(new DcvDataContext(defaults, useStrongReference: true));

          // switch to I-DCV algorithm
          defaults.Algorithm = DcvAlgorithm.ConstrainedIterative;
          this.SetDefaults(new DcvDataContext(defaults, useStrongReference: true));

          // switch to I-YYBEGIN algorithm
          defaults.Algorithm = DcvAlgorithm.FastIterative;
          this.SetDefaults(new DcvDataContext(defaults, useStrongReference: true));

          Algorithm = algorithm;
        }
      }

      /// <summary>
      /// Updates the execution options.
      /// </summary>
      public void UpdateExecutionOptions()
      {
        // Removes Recalculate only when the restriction array covers this channel and flags it.
        // With a restriction array of [false, true], channel 1 loses Recalculate while channel 2
        // is outside the array and keeps it.
        if (DcvContext.Function != null && 
          DcvContext.Function.IsExecutionRestricted != null &&
          DcvContext.Function.IsExecutionRestricted.Length > channelIndex &&
          DcvContext.Function.IsExecutionRestricted[channelIndex])
        {
          ExecutionOptionListItems.RemoveByEnum(DcvExecutionOption.Execute);
        }
      }

      /// <summary>
      /// Overridden. Called when observed [object property changed].
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
      protected override void OnObservedObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
      {
        // Every function notification is routed on under its own property name before the specific
        // refreshes below.
        base.OnObservedObjectPropertyChanged(sender, e);
        this.OnRoutedPropertyChanged(e.PropertyName, sender, null);

        // The algorithm is global, so a change made anywhere rebuilds this channel's lists and its
        // GCV and manual-strength state.
        if (e.PropertyName == "Algorithm")
        {
          OnPropertyChanged("CanGcv");
          OnPropertyChanged("UseManualStrength");
          this.SetAlgorithm(Algorithm);
        }

        if (e.PropertyName == "UseGCV")
        {
          OnPropertyChanged("UseManualStrength");
        }

        // The likelihood may have changed for this channel, so its regularization list is rebuilt
        // from the value at this index.
        if (e.PropertyName == "Likelihood")
        {
          this.SetAvailableRegularizationItems(Likelihood);
          OnPropertyChanged("UseManualStrength");
        }

        // One CorrectionMode change can flip any of the three checkboxes, so all are re-raised.
        if (e.PropertyName == "CorrectionMode")
        {
          OnPropertyChanged("IsFlickerEnabled");
          OnPropertyChanged("IsDecayEnabled");
          OnPropertyChanged("IsBkgrndEnabled");
        }
      }

      /// <summary>
      /// Same order as the global SetDefaults, plus the execution option reset to Recalculate for
      /// this channel.
      /// </summary>
      private void SetDefaults(DcvDataContext defaultContext)
      {
        Algorithm = defaultContext.Algorithm;
        UseManualStrength = defaultContext.UseManualStrength;
        Strength = defaultContext.Strength;
        Normalization = defaultContext.Normalization;
        Likelihood = defaultContext.Likelihood;
        Regularization = defaultContext.Regularization;
        FirstEstimate = defaultContext.FirstEstimate;
        
        SaveAfterNIterations = defaultContext.SaveAfterNIterations;
        MaximumNumberOfIterations = defaultContext.MaximumNumberOfIterations;
        AutoStopPercentage = defaultContext.AutoStopPercentage;
        IsFlickerEnabled = defaultContext.IsFlickerEnabled;
        IsDecayEnabled = defaultContext.IsDecayEnabled;
        IsBkgrndEnabled = defaultContext.IsBkgrndEnabled;
        ExecutionOption = DcvExecutionOption.Execute;

        if (Algorithm == DcvAlgorithm.FastIterative || Algorithm == DcvAlgorithm.ConstrainedIterative)
        {
          Optimization = defaultContext.Optimization;
        }
      }
    }

    /// <summary>
    /// This class illustrates PSF meta parameters.
    /// </summary>
    public class PsfDataContext : BindableObject, IXPersistable
    {
      /// <summary>
      /// A weak reference, so the PSF context does not keep the function alive. Function returns
      /// null once it is collected.
      /// </summary>
      private WeakReference dcvFunction;
      /// <summary>
      /// The instrument shown in the view. It can differ from PSFParameter.Instrument while the
      /// user edits and is synced back in OnIsOverridableChanged.
      /// </summary>
      private Instrument forceInstrument;
      /// <summary>
      /// XML snapshot of the PSF parameters as bound to the input. The parameters are reloaded from
      /// it when override mode ends or the view disconnects, and ResetPsfProcessingMetadata
      /// replaces it.
      /// </summary>
      private XStorage initialParameters;
      private MetadataListItemCollection instrumentListItems;
      private MetadataListItemCollection dimensionListItems;
      private MetadataListItemCollection illuminationListItems;
      private MetadataListItemCollection theoryListItems;
      private MetadataListItemCollection pupilListItems;
      private MetadataListItemCollection manufacturerList;
      private MetadataListItemCollection orientationItems;
      /// <summary>
      /// Each connector keeps a combo box selection and a continuous refractive index or thickness
      /// in step, and pushes changes into PSFParameter.
      /// </summary>
      private DualPropertyConnector embeddingConnector;
      private DualPropertyConnector immersionConnector;
      private DualPropertyConnector coverSlipThicknessConnector;
      private DualPropertyConnector coverSlipMaterialConnector;

      private bool isMicroscopeInfoExpanded;
      private bool isChannelSelectorExpanded;
      private bool isPsfViewExpanded;
      private bool isOverridable;
      /// <summary>
      /// Set while the PSF parameters change as a side effect of forcing, so per-channel refreshes
      /// are held back until ForceToNonAberrated arrives.
      /// </summary>
      private bool lockViewer;
      /// <summary>
      /// The user's choice on scaling override. It takes effect only while override mode is on (see
      /// IsScalingOverridable).
      /// </summary>
      private bool isScalingOverridable;
      /// <summary>
      /// Grating period set aside when a SIM input is switched to another instrument, and restored
      /// when switching back to SIM.
      /// </summary>
      private double savedGratingPeriod;

      /// <summary>
      /// Initializes a new instance of the <see cref="PsfDataContext"/> class.
      /// </summary>
      /// <param name="dcvFunction">The DCV function.</param>
      public PsfDataContext(FunctionBase dcvFunction)
      {
        AllowDelayedInvokation = false;
        this.dcvFunction = new WeakReference(dcvFunction);

        // The snapshot is taken with ForceToNonAberrated off and the binding read-only. It
        // therefore stores the values derived from the image, and the live parameters then switch
        // forced mode on.
        PSFParameter.ForceToNonAberrated = false;
        PSFParameter.SetBinding(InputImage);
        PSFParameter.ReadOnlyBinding = true;
        initialParameters = new XStorage("PSF");
        PSFParameter.SaveToXml(initialParameters);
        PSFParameter.ForceToNonAberrated = true;

        // Must run after the binding, because the list and connector setup reads the bound PSF
        // parameters.
        InitializeMetaDataItems();

        // Listening starts before the binding becomes writable again, so changes made from now on
        // reach OnObservedObjectPropertyChanged.
        StartListening(PSFParameter);
        StartListening(InputImage);

        PSFParameter.ReadOnlyBinding = false;

        // both parameters initialized
        isScalingOverridable = true;
      }

      /// <summary>
      /// Gets the instrument list items.
      /// </summary>
      /// <value>The instrument list items.</value>
      public MetadataListItemCollection InstrumentListItems
      {
        get { return instrumentListItems; }
      }

      /// <summary>
      /// Gets the PSF dimension list items.
      /// </summary>
      /// <value>The dimension list items.</value>
      public MetadataListItemCollection DimensionListItems
      {
        get { return dimensionListItems; }
      }

      /// <summary>
      /// Gets the illumination list items.
      /// </summary>
      /// <value>The illumination list items.</value>
      public MetadataListItemCollection IlluminationListItems
      {
        get { return illuminationListItems; }
      }

      /// <summary>
      /// Gets the immersion media list items.
      /// </summary>
      /// <value>The immersion list items.</value>
      public MetadataListItemCollection ImmersionListItems
      {
        // The connectors are created in InitializeMetaDataItems, so these list getters rely on the
        // constructor having run it.
        get { return immersionConnector.ListItems; }
      }

      /// <summary>
      /// Gets the theory list items.
      /// </summary>
      /// <value>The theory list items.</value>
      public MetadataListItemCollection TheoryListItems
      {
        get { return theoryListItems; }        
      }

      /// <summary>
      /// Gets the orientation metadata items.
      /// </summary>
      /// <value>The orientation list items.</value>
      public MetadataListItemCollection OrientationItems
      {
        get { return orientationItems; }
      }

      /// <summary>
      /// Gets the pupil list items.
      /// </summary>
      /// <value>The pupil list items.</value>
      public MetadataListItemCollection PupilListItems
      {
        get { return pupilListItems; }
      }

      /// <summary>
      /// Gets the embedding material list items.
      /// </summary>
      /// <value>The embedding list items.</value>
      public MetadataListItemCollection EmbeddingListItems
      {
        get { return embeddingConnector.ListItems; }
      }

      /// <summary>
      /// Gets the coverslip thickness list items.
      /// </summary>
      /// <value>The cover slip thickness list items.</value>
      public MetadataListItemCollection CoverSlipThicknessListItems
      {
        get { return coverSlipThicknessConnector.ListItems; }
      }

      /// <summary>
      /// Gets the coverslip material list items.
      /// </summary>
      /// <value>The cover slip material list items.</value>
      public MetadataListItemCollection CoverSlipMaterialListItems
      {
        get { return coverSlipMaterialConnector.ListItems; }
      }

      /// <summary>
      /// Gets or sets the coverslip thickness selection.
      /// </summary>
      /// <value>The cover slip thickness selection.</value>
      public object CoverSlipThicknessSelection
      {
        get { return coverSlipThicknessConnector.SelectedObjectValue; }
        set
        {
          // The selection values are compared as objects, by reference. The list value is then
          // written to the PSF parameters, and the resulting parameter change feeds the same
          // number back into the connector, where it makes no change.
          if (coverSlipThicknessConnector.SelectedObjectValue != value)
          {
            coverSlipThicknessConnector.SelectedObjectValue = value;
            PSFParameter.CoverSlipThickness = coverSlipThicknessConnector.ContinuousValue;
            OnPropertyChanged("CoverSlipThicknessSelection");
          }
        }
      }

      /// <summary>
      /// Gets or sets the coverslip material selection.
      /// </summary>
      /// <value>The cover slip material selection.</value>
      public object CoverSlipMaterialSelection
      {
        get { return coverSlipMaterialConnector.SelectedObjectValue; }
        set
        {
          if (coverSlipMaterialConnector.SelectedObjectValue != value)
          {
            coverSlipMaterialConnector.SelectedObjectValue = value;
            PSFParameter.CoverSlipRefractiveIndex = coverSlipMaterialConnector.ContinuousValue;
            OnPropertyChanged("CoverSlipMaterialSelection");
          }
        }
      }
      
      /// <summary>
      /// Gets or sets the immersion media selection.
      /// </summary>
      /// <value>The immersion selection.</value>
      public object ImmersionSelection
      {
        get { return immersionConnector.SelectedObjectValue; }
        set
        {
          if (immersionConnector.SelectedObjectValue != value)
          {
            immersionConnector.SelectedObjectValue = value;
            PSFParameter.ImmersionRefractiveIndex = immersionConnector.ContinuousValue;
            OnPropertyChanged("ImmersionSelection");
          }
        }
      }

      /// <summary>
      /// Gets or sets the embedding selection index.
      /// </summary>
      /// <value>The embedding selection index.</value>
      public int EmbeddingSelectionIndex
      {
        get { return embeddingConnector.SelectedIndexValue; }
        set
        {
          // Selecting by index sets the continuous value directly inside the connector. That value
          // is written to the PSF parameters, and the manufacturer text is refreshed because it is
          // looked up by the same index.
          if (embeddingConnector.SelectedIndexValue != value)
          {
            embeddingConnector.SelectedIndexValue = value;
            PSFParameter.EmbeddingRefractiveIndex = embeddingConnector.ContinuousValue;
            OnPropertyChanged("EmbeddingManufacturer");
            OnPropertyChanged("EmbeddingSelectionIndex");
          }
        }
      }

      /// <summary>
      /// Gets the embedding manufacturer.
      /// </summary>
      /// <value>The embedding manufacturer.</value>
      public string EmbeddingManufacturer
      {
        get
        {
          // The manufacturer list is loaded lazily from the same resource category as the
          // embedding connector, so indexes line up.
          if (manufacturerList == null)
          {
            manufacturerList = DeconvolutionApplication.LoadMetaDataFromStringResource(
              "EmbeddingMaterials", "Manufacturer", "Unknown");
          }
          
          // An index outside the list, for example −1 with no selection, gives "Unknown".
          if (EmbeddingSelectionIndex < 0 || EmbeddingSelectionIndex >= manufacturerList.Count)
          {
            return "Unknown";
          }
          
          return manufacturerList[EmbeddingSelectionIndex].Value.ToString();
        }
      }

      /// <summary>
      /// Gets the orientation loc text.
      /// </summary>
      /// <value>The orientation loc text.</value>
      public string OrientationLocText
      {
        get
        {
          // Builds a temporary list item only to obtain the localized text for the current
          // orientation.
          var item = new MetadataListItem(
            PSFParameter.Orientation,
            "ZStackOrientation",
            "ZStackOrientation_" + PSFParameter.Orientation);
          
          return item.Text;
        }
      }

      /// <summary>
      /// Gets a value indicating whether orientation can be forced.
      /// </summary>
      /// <value><c>true</c> if allow force orientation; otherwise, <c>false</c>.</value>
      public bool AllowForceOrientation
      {
        get { return true; }
      }

      /// <summary>
      /// Gets or sets the orientation.
      /// </summary>
      /// <value>The orientation.</value>
      public ZStackOrientation Orientation
      {
        get { return PSFParameter == null ? ZStackOrientation.Automatic : PSFParameter.Orientation; }
        set
        {
          // AllowForceOrientation is constant, so only an actual change passes.
          if (AllowForceOrientation && PSFParameter.Orientation != value)
          {
            // Going back to Automatic first turns correction off. Per-channel refreshes are held
            // back by lockViewer while the orientation is forced, then released.
            if (value == ZStackOrientation.Automatic)
            {
              IsCorrectionEnabled = false;
              lockViewer = true;
              PSFParameter.ForceOrientation(value);
              OnPropertyChanged("Orientation");
              lockViewer = false;
            }
            else
            {
              PSFParameter.ForceOrientation(value);

              OnPropertyChanged("Orientation");
            }

            // The correction checkbox depends on orientation, so it is re-evaluated after every
            // change.
            OnPropertyChanged("IsCorrectionCheckboxEnabled");
          }
        }
      }

      /// <summary>
      /// Gets the DCV function.
      /// </summary>
      /// <value>The function.</value>
      public DeconvolutionApplication Function
      {
        get { return dcvFunction == null ? null : dcvFunction.Target as DeconvolutionApplication; }
      }

      /// <summary>
      /// Gets the input image.
      /// </summary>
      /// <value>The input image.</value>
      public ImageDocument InputImage
      {
        // Null when the function is gone or its input is not an ImageDocument.
        get { return Function == null ? null : Function.Input as ImageDocument; }
      }

      /// <summary>
      /// Gets the PSF provider.
      /// </summary>
      /// <value>The PSF provider.</value>
      public PSFProvider PsfProvider
      {
        get { return Function == null ? null : Function.PsfProvider; }
      }

      /// <summary>
      /// Gets or sets the dimension.
      /// </summary>
      /// <value>The dimension.</value>
      public PsfDimension Dimension
      {
        // Falls back to 3D when there are no PSF parameters. The setter is a no-op in that case.
        get { return PSFParameter == null ? PsfDimension.Dimension3d : PSFParameter.Dimension; }
        set
        {
          if (PSFParameter != null && PSFParameter.Dimension != value)
          {
            PSFParameter.Dimension = value;
            OnPropertyChanged("Dimension");
          }
        }
      }

      /// <summary>
      /// Gets the PSF parameters.
      /// </summary>
      /// <value>The PSF parameter.</value>
      public PSFParameter PSFParameter
      {
        get { return PsfProvider == null ? null : PsfProvider.PsfParameter; }
      }

      /// <summary>
      /// Gets the visibility of pinhole.
      /// </summary>
      /// <value>The pinhole visibility.</value>
      public Visibility PinholeVisibility
      {
        get
        {
          // Reading this property while Confocal is shown also expands the channel selector. That
          // side effect happens during binding.
          if (forceInstrument == Instrument.Confocal)
          {
            if (!isChannelSelectorExpanded)
            {
              IsChannelSelectorExpanded = true;
            }

            return Visibility.Visible;
          }
          else
          {
            return Visibility.Collapsed;
          }
        }
      }

      /// <summary>
      /// Gets the visibility of grating period control.
      /// </summary>
      /// <value>The grating visibility.</value>
      public Visibility GratingVisibility
      {
        get
        {
          if (forceInstrument == Instrument.Sim)
          {
            return Visibility.Visible;
          }
          else
          {
            return Visibility.Collapsed;
          }
        }
      }

      /// <summary>
      /// Gets the visibility of theory combobox.
      /// </summary>
      /// <value>The theory visibility.</value>
      public Visibility TheoryVisibility
      {
        get
        {
          // The theory combo box is shown when at least one channel uses a bead or model PSF.
          bool modelBased = false;
          foreach (PSFChannelParameter item in PSFParameter.ChannelParameters)
          {
            if (item.Source == PsfSource.Bead || item.Source == PsfSource.Model)
            {
              modelBased = true;
            }
          }

          return modelBased ? Visibility.Visible : Visibility.Collapsed;
        }
      }

      /// <summary>
      /// Gets or sets a value indicating whether this PSF data context should be overridden.
      /// </summary>
      /// <value><c>true</c> if psf is overridable; otherwise, <c>false</c>.</value>
      public bool IsOverridable
      {
        get { return isOverridable; }
        set
        {
          // Switching override mode on binds the PSF parameters to the input. Switching it off
          // reloads the snapshot; see OnIsOverridableChanged.
          if (isOverridable != value)
          {
            isOverridable = value;
            OnIsOverridableChanged();
          }
        }
      }

      /// <summary>
      /// Gets the instrument information expander,
      /// </summary>
      /// <value><c>true</c> if microscope info is expanded; otherwise, <c>false</c>.</value>
      public bool IsMicroscopeInfoExpanded
      {
        get { return isMicroscopeInfoExpanded; }
        set
        {
          if (isMicroscopeInfoExpanded != value)
          {
            isMicroscopeInfoExpanded = value;
            OnPropertyChanged("IsMicroscopeInfoExpanded");
          }
        }
      }

      /// <summary>
      /// Gets the PSF viewing expander
      /// </summary>
      /// <value><c>true</c> if PSF view is expanded; otherwise, <c>false</c>.</value>
      public bool IsPsfViewExpanded
      {
        get { return isPsfViewExpanded; }
        set
        {
          if (isPsfViewExpanded != value)
          {
            isPsfViewExpanded = value;
            OnPropertyChanged("IsPsfViewExpanded");
          }
        }
      }

      /// <summary>
      /// Gets the channel selector expander.
      /// </summary>
      /// <value><c>true</c> if channel selector is expanded; otherwise, <c>false</c>.</value>
      public bool IsChannelSelectorExpanded
      {
        // No equality check here, so every assignment raises a notification.
        get { return isChannelSelectorExpanded; }
        set
        {
          isChannelSelectorExpanded = value;
          OnPropertyChanged("IsChannelSelectorExpanded");
        }
      }

      /// <summary>
      /// Gets or sets the instrument.
      /// </summary>
      /// <value>The instrument.</value>
      public Instrument Instrument
      {
        get { return forceInstrument; }
        set
        {
          // Changing the instrument adjusts every channel: the light-sheet NA is cleared outside
          // SPIM, and under SPIM it is restored, with 0.0 used when the restored value is NaN.
          if (forceInstrument != value)
          {
            forceInstrument = value;

            // Purge LightSheet NA in all other cases
            foreach (PSFChannelParameter parameter in PSFParameter.ChannelParameters)
            {
              if (value != Instrument.SPIMMicroscope)
              {
                parameter.SetLightSheetNaN();
              }
              else
              {
                parameter.ResetLastLightSheetNa();

                // Control if LightSheetNA isn't a number set it to 0.0
                if (double.IsNaN(parameter.NALightSheet))
                {
                  parameter.NALightSheet = 0.0;
                }
              }

              // Purge grating period except from SIM Microscope saved values 
              if (IsSimMicroscope(dcvFunction.Target) && forceInstrument != Instrument.Sim)
              {
                // On a SIM input, leaving SIM stores the grating period once and sets it to NaN.
                // The NaN check stops later loop passes from overwriting the stored value.
                if (!double.IsNaN(PSFParameter.GratingPeriod))
                {
                  savedGratingPeriod = PSFParameter.GratingPeriod;
                  PSFParameter.GratingPeriod = double.NaN;
                }
              }
              else if (forceInstrument == Instrument.Sim)
              {
                // Returning to SIM restores the stored grating period. This runs once per channel,
                // with the same result each time.
                PSFParameter.GratingPeriod = savedGratingPeriod;
              }

              // Each channel context listens for "Instrument" and switches its pinhole size
              // accordingly.
              parameter.RaisePropertyChanged("Instrument");
            }

            // Illumination choices depend on the instrument and are rebuilt, and channels reset
            // their shown illumination.
            SetIlluminationListItems();
            OnPropertyChanged("Instrument");
            OnPropertyChanged("PinholeVisibility");
            OnPropertyChanged("GratingVisibility");
          }
        }
      }

      /// <summary>
      /// This method specifies PSF view control visibility
      /// </summary>
      /// <value>The instrument visibility.</value>
      public Visibility InstrumentVisibility
      {
        get
        {
          // Same type-name comparison as AlgorithmVisibility. It builds a throwaway instance on
          // each read.
          var type = new ApoTomeDeconvolution().GetType().Name;
          return Function.GetType().Name != type ? Visibility.Visible : Visibility.Collapsed;
        }
      }

      /// <summary>
      /// Gets the name of the toggle button content.
      /// </summary>
      /// <value>The name of the toggle button content.</value>
      public string OverrideButtonText
      {
        get
        {
          // The localization key is built from the state word, which also serves as fallback text:
          // "Reset" while overriding and "Override" otherwise.
          string state = isOverridable ? "Reset" : "Override";
          string key = "PSFDataContext_OverrideButtonText_" + state;
          return Localizer.Instance.GetString(key, state);
        }
      }

      /// <summary>
      /// Gets a bool value indicating if current orientation and current likelihood allows forceToNonAberratedState-checkbox enabling.
      /// </summary>
      public bool IsCorrectionCheckboxEnabled
      {
        get
        {
          // Enabled only with a fixed orientation, a likelihood other than PoissonMeinel and a
          // model or bead PSF on some channel.
          return Orientation != ZStackOrientation.Automatic
            && Function.Likelihood != Likelihood.PoissonMeinel
            && TheoryVisibility == Visibility.Visible;
        }
      }

      /// <summary>
      /// Determines whether psf correction mode is enabled in view model is enabled
      /// </summary>
      public bool IsCorrectionEnabled
      {
        // The inverse of ForceToNonAberrated.
        get { return !PSFParameter.ForceToNonAberrated; }
        set
        {
          // The two flags are inverses, so equal values mean a change is requested. For example,
          // with ForceToNonAberrated true, setting true writes false.
          if (PSFParameter.ForceToNonAberrated == value)
          {
            PSFParameter.ForceToNonAberrated = !value;
            OnPropertyChanged("IsCorrectionEnabled");
            OnPropertyChanged("IsWorkingDistanceEnabled");
          }
        }
      }

      /// <summary>
      /// Determines whether working distance can be modified and corrected
      /// </summary>
      public bool IsWorkingDistanceEnabled
      {
        // The working distance can be edited only while overriding with correction on.
        get { return isOverridable && IsCorrectionEnabled; }
      }

      /// <summary>
      /// Determines if the value of IsMasterResetButtonEnabled
      /// </summary>
      public bool IsMasterResetButtonEnabled
      {
        get
        {
          // Builds PSF metadata afresh from the image's acquisition data and compares it with the
          // stored PSF metadata. The stored dimension is copied over first, so a dimension-only
          // difference does not enable reset.
          if (InputImage != null && InputImage.Metadata.Information.Processing.HasPSF)
          {
            ProcessingPSFMetadata psf = InputImage.Metadata.Information.Processing.PSF;
            var metadataPsf = new ProcessingPSFMetadata();
            metadataPsf.InitializeFromAcquisitionData(InputImage, true);
            metadataPsf.Dimension = psf.Dimension;
            var res = XPersistableComparer.CompareElements(metadataPsf, psf, "tmp", null);
            return res != CompareResults.AllEqual;
          }

          return false;
        }
      }

      /// <summary>
      /// Gets a value indicating whether [scaling is overridable]. 
      /// Determines whether psf parameters will be updated with metadata if modification occurs.
      /// </summary>
      /// <value><c>true</c> if [scaling overridable state]; otherwise, <c>false</c>.</value>
      public bool IsScalingOverridable
      {
        // The stored choice takes effect only while override mode is on.
        get { return isOverridable && isScalingOverridable; }
        set
        {
          if (isScalingOverridable != value)
          {
            isScalingOverridable = value;
            OnPropertyChanged("IsScalingOverridable");
            OnPropertyChanged("ScalingOverridableState");
          }
        }
      }

      /// <summary>
      /// Gets the scaling overridable state.
      /// </summary>
      /// <value>The scaling overridable state.</value>
      public bool ScalingOverridableState
      {
        // The raw flag, which the outer view model carries over to the context it builds for a new
        // input.
        get { return isScalingOverridable; }
      }

      /// <summary>
      /// Gets the initial parameters.
      /// </summary>
      /// <value>The initial parameters.</value>
      public XStorage InitialParameters
      {
        get { return initialParameters; }
        set
        {
          initialParameters = value;
        }
      }

      /// <summary>
      /// Determines whether the give function is sim microscopy.
      /// </summary>
      /// <param name="function">The function.</param>
      /// <returns><c>true</c> if implementation is sim microscopy;
      /// otherwise, <c>false</c>.</returns>
      public static bool IsSimMicroscope(object function)
      {
        var dcvFunction = function as DeconvolutionApplication;
        // True when the function's input is an ImageDocument whose subtype is "SIM".
        return dcvFunction != null && dcvFunction.Input is ImageDocument &&
          dcvFunction.Input as ImageDocument != null && (dcvFunction.Input as ImageDocument).DocumentSubType == "SIM";
      }

      /// <summary>
      /// Must be called by the PSF view when is closed.
      /// </summary>
      public void DisconnectEvents()
      {
        // Stops both subscriptions and restores the snapshot with events frozen, so views see no
        // intermediate values, then releases the binding to the image.
        StopListening(PSFParameter);
        StopListening(InputImage);
        PSFParameter.FreezeEvents(true);
        PSFParameter.LoadFromXml(initialParameters);
        PSFParameter.DisconnectBinding(false);
        PSFParameter.FreezeEvents(false);
      }

      /// <summary>
      /// Resets the PSF processing Metadata back to its initial state and prepares all necessary objects like 
      /// <see cref="InitialParameters"/>
      /// </summary>
      public void ResetPsfProcessingMetadata()
      {
        // The old reset-button state decides at the end whether the image is marked modified.
        bool oldMasterResetState = IsMasterResetButtonEnabled;

        // Turning override off reloads the old snapshot and releases the binding before the stored
        // PSF metadata and PSF attachments are removed from the image.
        IsOverridable = false; // This calls automatically DisconnectBindings
        initialParameters = null;
        PSFParameter.DisconnectBinding(false);
        InputImage.Metadata.Information.Processing.PSF = null;
        PSFParameter.ForceToNonAberrated = false;
        PsfProvider.RemovePsfAttachments(InputImage);
        // Rebinds to the cleaned image and takes a new snapshot in the same order as the
        // constructor, so later resets fall back to image-derived values.
        PSFParameter.SetBinding(InputImage);
        PSFParameter.ReadOnlyBinding = true;
        initialParameters = new XStorage("PSF");
        PSFParameter.SaveToXml(initialParameters);
        PSFParameter.ForceToNonAberrated = true;
        PSFParameter.ReadOnlyBinding = false;

        OnPropertyChanged("IsMasterResetButtonEnabled");
        // The image is marked modified only if it held PSF metadata that differed from its
        // acquisition data.
        if (oldMasterResetState)
        {
          InputImage.SetModified();
        }
      }

      /// <summary>
      /// Loads the PSF parameters from XML.
      /// </summary>
      /// <param name="st">The element context.</param>
      public void LoadFromXml(IXStorage st)
      {
        if (st != null)
        {
          // IsOverridable is restored first because turning it off reloads the snapshot. Setting
          // correction afterwards keeps that reload from overwriting the correction flag.
          IsOverridable = st.GetElementValue("IsOverridable", false);
          IsCorrectionEnabled = st.GetElementValue("IsCorrectionEnabled", false);
          IsMicroscopeInfoExpanded = st.GetElementValue("IsMicroscopeInfoExpanded", false);
          IsPsfViewExpanded = st.GetElementValue("IsPsfViewExpanded", false);
          IsChannelSelectorExpanded = st.GetElementValue("IsChannelSelectorExpanded", false);
        }
      }

      /// <summary>
      /// Saves the PSF parameters to XML.
      /// </summary>
      /// <param name="st">The element context.</param>
      public void SaveToXml(IXStorage st)
      {
        // Clears the element first so repeated saves replace the values.
        st.RemoveNodes();

        st.AddElementValue("IsOverridable", IsOverridable);
        st.AddElementValue("IsCorrectionEnabled", IsCorrectionEnabled);
        st.AddElementValue("IsMicroscopeInfoExpanded", IsMicroscopeInfoExpanded);
        st.AddElementValue("IsPsfViewExpanded", IsPsfViewExpanded);
        st.AddElementValue("IsChannelSelectorExpanded", IsChannelSelectorExpanded);
      }

      /// <summary>
      /// Overloaded - change some variables that depend on PSFParameter
      /// </summary>
      /// <param name="sender">sender object</param>
      /// <param name="e">property changed eventargs</param>
      protected override void OnObservedObjectPropertyChanged(object sender,
        PropertyChangedEventArgs e)
      {
        if (PSFParameter != null && sender == PSFParameter)
        {
          // Any PSF change may make the stored metadata differ from the acquisition data, so the
          // reset button is re-evaluated.
          OnPropertyChanged("IsMasterResetButtonEnabled");
          // Especially for restricted NA in combination with immersion fluid
          if (e.PropertyName == "ImmersionRefractiveIndex" || e.PropertyName == "NAObjective")
          {
            // The immersion refractive index is kept at least as high as the objective NA. With NA
            // 1.4 and immersion 1.33, immersion becomes 1.4, and that triggers this handler again
            // without further change.
            if (PSFParameter.ImmersionRefractiveIndex < PSFParameter.NAObjective)
            {
              PSFParameter.ImmersionRefractiveIndex = PSFParameter.NAObjective;
            }

            OnPropertyChanged("ImmersionSelection");
          }

          switch (e.PropertyName)
          {
            // External changes to a PSF value move the matching connector, which re-selects the
            // nearest list item or "Other".
            case "EmbeddingRefractiveIndex":
              embeddingConnector.ContinuousValue = PSFParameter.EmbeddingRefractiveIndex;
              OnPropertyChanged("EmbeddingSelectionIndex");
              OnPropertyChanged("EmbeddingManufacturer");
              break;

            case "ImmersionRefractiveIndex":
              immersionConnector.ContinuousValue = PSFParameter.ImmersionRefractiveIndex;
              OnPropertyChanged("ImmersionSelection");
              break;

            case "CoverSlipThickness":
              coverSlipThicknessConnector.ContinuousValue = PSFParameter.CoverSlipThickness;
              OnPropertyChanged("CoverSlipThicknessSelection");
              break;

            case "CoverSlipRefractiveIndex":
              coverSlipMaterialConnector.ContinuousValue = PSFParameter.CoverSlipRefractiveIndex;
              OnPropertyChanged("CoverSlipMaterialSelection");
              break;

            case "Orientation":
              OnPropertyChanged("OrientationLocText");
              OnPropertyChanged("AllowForceOrientation");
              break;

            case "IsCorrectionCheckboxEnabled":
              OnPropertyChanged("IsCorrectionCheckboxEnabled");
              break;
          }

          #region Special handling of block-notification based events

          // we use notification blocks here
          switch (e.PropertyName)
          {
            // Begins a block of forced changes. Channels are told so that they suspend their own
            // reactions, and the early return skips the base handler.
            case "ForceToNonAberratedBegin":
              // Disable subsequent view updates if changes mayr occur as side-effect of BeginForceUpdate
              lockViewer = true;

              foreach (PSFChannelParameter channelParameter in PSFParameter.ChannelParameters)
              {
                channelParameter.RaisePropertyChanged(e.PropertyName);
              }

              return;

            // These notifications are ignored entirely, including by the base handler.
            case "ModificationId":
            case "Info":
              return;

            case "ForceToNonAberrated":
            case "EmbeddingThickness":
            case "ImmersionRefractiveIndex":
            case "CoverSlipRefractiveIndex":
            case "EmbeddingRefractiveIndex":
            case "CoverSlipThickness":
            case "DesignWorkingDistance":
            case "Orientation":
              // ForceToNonAberrated ends the block begun above. The change is then forwarded to
              // every channel so its preview can refresh.
              if (lockViewer && e.PropertyName == "ForceToNonAberrated")
              {
                lockViewer = false;
              }

              if (!lockViewer)
              {
                foreach (PSFChannelParameter channelParameter in PSFParameter.ChannelParameters)
                {
                  channelParameter.RaisePropertyChanged(e.PropertyName);
                }
              }

              if (e.PropertyName == "ForceToNonAberrated")
              {
                OnPropertyChanged("IsCorrectionEnabled");
              }

              return;
          }
          #endregion
        }
        else if (InputImage != null && sender == InputImage)
        {
          // When the image is saved, the snapshot is refreshed from the current parameters and
          // override mode ends. The reload in OnIsOverridableChanged then keeps the saved values
          // instead of older ones.
          if (e.PropertyName == "IsSaving")
          {
            // We must set Initial parameters otherwise we have xml losses for NA Condensor when using standard override function.
            PSFParameter.SaveToXml(initialParameters);
            IsOverridable = false;
          }
        }

        // Reached only for events that were not returned from above.
        base.OnObservedObjectPropertyChanged(sender, e);
      }

      private void OnIsOverridableChanged()
      {
        // Every property derived from override mode is re-raised before the binding changes.
        OnPropertyChanged("IsOverridable");
        OnPropertyChanged("IsScalingOverridable");
        OnPropertyChanged("OverrideButtonText");
        OnPropertyChanged("IsWorkingDistanceEnabled");
        if (!isOverridable)
        {
          // Leaving override mode reloads the snapshot with events frozen and the PSF source
          // locked, then releases the binding. Dimension and Orientation are raised afterwards so
          // the viewer updates at once.
          PSFParameter.FreezeEvents(true);
          PSFParameter.LockPsfSource(true);
          PSFParameter.LoadFromXml(initialParameters);
          PSFParameter.LockPsfSource(false);
          PSFParameter.DisconnectBinding(false);
          PSFParameter.FreezeEvents(false);

          // Force immediate update of viewer
          OnPropertyChanged("Dimension");
          OnPropertyChanged("Orientation");
        }
        else
        {
          // Entering override mode binds the parameters to the input image.
          PSFParameter.SetBinding(InputImage);
        }
        
        // Syncs the shown instrument with the parameters. The setter acts only if they differ.
        Instrument = PSFParameter.Instrument; // overridable channels behave the same

        // force immediate update of viewer
        foreach (PSFChannelParameter channelParameter in PSFParameter.ChannelParameters)
        {
          // Channels react to "UseExternalPsf" by updating their provider channel and preview.
          channelParameter.RaisePropertyChanged("UseExternalPsf");
        }
      }

      /// <summary>
      /// Initializes the meta data items.
      /// Call this method from constructor after all meta data has been loaded!
      /// </summary>
      private void InitializeMetaDataItems()
      {
        // Fill instrument items
        forceInstrument = PSFParameter.Instrument;
        // The base instrument list holds conventional, confocal and SPIM microscopes. SIM is added
        // below only for SIM input.
        instrumentListItems = new MetadataListItemCollection();
        instrumentListItems.Add(new MetadataListItem(
          Instrument.WideField, "ConventionalMicroscope", "Instrument_ConventionalMicroscope"));
        instrumentListItems.Add(new MetadataListItem(
          Instrument.Confocal, "ConfocalMicroscope", "Instrument_ConfocalMicroscope"));

        instrumentListItems.Add(new MetadataListItem(
          Instrument.SPIMMicroscope, "SPIMMicroscope", "Instrument_SPIMMicroscope"));

        // Multiview data marks every listed instrument with a " (MV)" suffix.
        if (PSFParameter.HasMultiviewChannels)
        {
          foreach (MetadataListItem item in instrumentListItems)
          {
            item.Text += " (MV)";
          }
        }
        
        // Add sim-microscop if appropriate
        if (IsSimMicroscope(Function) || PSFParameter.Instrument == Instrument.Sim)
        {
          // SIM input, by subtype or PSF instrument, adds the SIM microscope and makes it the
          // shown instrument.
          instrumentListItems.Add(new MetadataListItem(
            Instrument.Sim, "SIMMicroscope", "Instrument_SIMMicroscope"));

          forceInstrument = Instrument.Sim;
        }

        dimensionListItems = DeconvolutionApplication.GetMetaDataFromEnumeration(PsfDimension.Dimension3d);

        illuminationListItems = new MetadataListItemCollection();
        // Needs forceInstrument, which is already set above.
        SetIlluminationListItems();

        // Invisible group should be always opened in order to synchronize variables 
        // if we switch between combinaton tf instruments. Needed for Confocal laser control, 
        // because this panel isn't updated if expander isn't opened
        isChannelSelectorExpanded = true;

        // Fill theory items
        theoryListItems = new MetadataListItemCollection();
        theoryListItems.Add(new MetadataListItem(DiffractionTheory.Scalar, "ScalarTheory", "PSFSource_ScalarTheory"));
        theoryListItems.Add(new MetadataListItem(DiffractionTheory.Vectorial, "VectorialTheory", "PSFSource_VectorialTheory"));

        orientationItems = DeconvolutionApplication.GetMetaDataFromEnumeration(ZStackOrientation.Inverted);

        // Fill Pupil items
        pupilListItems = DeconvolutionApplication.GetMetaDataFromEnumeration(PupilGeometry.Circular);

        // Now initialize connector for immersion and embedding medias
        immersionConnector = new DualPropertyConnector(0.002);
        // Each connector loads its list from a string resource category and starts from the
        // current PSF value. The first argument is the tolerance used for matching continuous
        // values to list items.
        immersionConnector.LoadMetaDataFromStringResource("ImmersionMedia", "RefractiveIndex", double.NaN);
        immersionConnector.ContinuousValue = PSFParameter.ImmersionRefractiveIndex;

        embeddingConnector = new DualPropertyConnector(0.002);
        embeddingConnector.LoadMetaDataFromStringResource("EmbeddingMaterials", "RefractiveIndex", double.NaN);
        embeddingConnector.ContinuousValue = PSFParameter.EmbeddingRefractiveIndex;

        coverSlipThicknessConnector = new DualPropertyConnector(0.5);
        coverSlipThicknessConnector.LoadMetaDataFromStringResource("CoverSlipTypes", "Thickness", double.NaN);
        coverSlipThicknessConnector.ContinuousValue = PSFParameter.CoverSlipThickness;
        
        coverSlipMaterialConnector = new DualPropertyConnector(0.002);
        coverSlipMaterialConnector.LoadMetaDataFromStringResource("CoverSlipMaterials", "RefractiveIndex", double.NaN);
        coverSlipMaterialConnector.ContinuousValue = PSFParameter.CoverSlipRefractiveIndex;
      }

      private void SetIlluminationListItems()
      {
        // Epifluorescence is offered for every instrument. Conventional microscopy adds
        // multiphoton and transmitted light, SIM adds transmitted light, and other instruments
        // offer epifluorescence alone.
        illuminationListItems.Clear();
        illuminationListItems.Add(new MetadataListItem(Illumination.Reflected, "EpiFluorescent", "Illumination_EpiFluorescent"));
        switch (forceInstrument)
        {
          case Instrument.WideField:
            illuminationListItems.Add(new MetadataListItem(Illumination.TPE, "MultiPhoton", "Illumination_MultiPhoton"));
            illuminationListItems.Add(new MetadataListItem(Illumination.Transmitted, "Transmitted", "Illumination_Transmitted"));
            break;
          case Instrument.Sim:
            illuminationListItems.Add(new MetadataListItem(Illumination.Transmitted, "Transmitted", "Illumination_Transmitted"));
            break;
        }

        // Update value according to displayed list item
        foreach (PSFChannelParameter parameter in PSFParameter.ChannelParameters)
        {
          // Each channel context answers "ResetIllumination" by selecting epifluorescence, the one
          // item every list contains.
          parameter.RaisePropertyChanged("ResetIllumination");
        }
      }

      /// <summary>
      /// Keeps a list selection (as object and as index) and a continuous value in agreement. A
      /// continuous value matching a list item within the tolerance selects it, and any other value
      /// selects the item whose text is "Other".
      /// </summary>
      internal class DualPropertyConnector
      {
        private readonly double tolerance;
        private MetadataListItemCollection listItems;
        private double continuousValue;
        private object selectedObjectValue;
        private int selectedIndexValue;
        /// <summary>
        /// The two flags stop the value and selection updates from re-entering each other.
        /// </summary>
        private bool lockValue;
        private bool lockObjValue;

        public DualPropertyConnector(double tolerance)
        {
          this.tolerance = tolerance;
        }

        public MetadataListItemCollection ListItems
        {
          get 
          {
            // Created empty on first read when no resource was loaded.
            if (listItems == null)
            {
              listItems = new MetadataListItemCollection();
            }

            return  listItems;
          }
        }
        
        public int SelectedIndexValue
        {
          get { return selectedIndexValue; }
          set
          {
            // An index change is handled in OnPropertyChanged, which copies the item's value into
            // the continuous value without a notification.
            if (selectedIndexValue != value)
            {
              selectedIndexValue = value;
              OnPropertyChanged("SelectedIndexValue");
            }
          }
        }

        public object SelectedObjectValue
        {
          get { return selectedObjectValue; }
          set
          {
            // Choosing the "Other" item itself is ignored, because it stands for a value not in
            // the list. The check compares object references.
            foreach (MetadataListItem item in listItems)
            {
              if (item.Text == "Other" && item.Value == value)
              {
                return;
              }
            }

            selectedObjectValue = value;
            OnPropertyChanged("SelectedObjectValue");
          }
        }

        public double ContinuousValue
        {
          get { return continuousValue; }
          set
          {
            // Only a real change re-runs the matching against the list.
            if (continuousValue != value)
            {
              continuousValue = value;
              OnPropertyChanged("ContinuousValue");
            }
          }
        }

        public void LoadMetaDataFromStringResource(string category, string valueName, object defaultValue)
        {
          // Replaces the whole list. The current selection is not re-matched until the next value
          // change.
          listItems = DeconvolutionApplication.LoadMetaDataFromStringResource(category, valueName, defaultValue);
        }

        private void OnPropertyChanged(string propertyName)
        {
          MetadataListItem otherItem = null;
          switch (propertyName)
          {
            case "ContinuousValue":
              // The lock stops this search when the value is being set from a selection. A
              // matching item sets both selection fields and, through SelectedObjectValue, snaps
              // the continuous value to the item's exact number.
              if (!lockObjValue)
              {
                foreach (MetadataListItem item in listItems)
                {
                  if (IpMath.Compare(continuousValue, (double)item.Value, tolerance))
                  {
                    lockObjValue = true;
                    SelectedObjectValue = item.Value;
                    SelectedIndexValue = listItems.IndexOf(item);
                    lockObjValue = false;

                    // Return here, because we have found a match
                    return;
                  }

                  if (item.Text == "Other")
                  {
                    otherItem = item;
                  }
                }

                // Couldn't find a match. Hence, we update to "Other" selection.
                if (otherItem != null)
                {
                  selectedObjectValue = otherItem.Value;
                  selectedIndexValue = listItems.IndexOf(otherItem);
                }
              }

              break;

            case "SelectedObjectValue":
              // When the continuous value is the source of the change, this handler stops here.
              if (lockValue)
              {
                break;
              }

              foreach (MetadataListItem item in listItems)
              {
                // Matching is by object reference. A matching item's value becomes the continuous
                // value, and the lock stops the change from searching the list again.
                if (item.Value == selectedObjectValue)
                {
                  lockValue = true;
                  ContinuousValue = (double)item.Value;
                  lockValue = false;
                  break;
                }
              }

              break;

            case "SelectedIndexValue":
              // An index outside the list leaves the continuous value unchanged.
              if (selectedIndexValue >= 0 && selectedIndexValue < listItems.Count)
              {
                continuousValue = (double)listItems[selectedIndexValue].Value;
              }

              break;
          }
        }
      }
    }

    /// <summary>
    /// This class illustrates psf meta parameters
    /// </summary>
    public class PsfChannelDataContext : BindableObject
    {
      private readonly PSFChannelParameter channelParameter;
      private readonly PsfDataContext containerContext;
      /// <summary>
      /// Watches the cloned channel provider after its first creation in ChannelPSFProvider.
      /// </summary>
      private readonly FunctionWatcher functionWatcher;
      private DocumentContainer psfViewContainer;
      /// <summary>
      /// Cloned lazily from the main provider for this channel only. It renders into the preview
      /// document.
      /// </summary>
      private PSFProvider channelPSFProvider;
      /// <summary>
      /// The illumination chosen in the view, which may differ from the channel parameter. The
      /// brushes highlight the difference.
      /// </summary>
      private Illumination forceIllumination;
      /// <summary>
      /// Last known pinhole size, restored when the instrument switches back to Confocal.
      /// </summary>
      private double forcePinholeSize;
      /// <summary>
      /// When set, every relevant change regenerates the preview PSF.
      /// </summary>
      private bool isViewAutoUpdated;
      /// <summary>
      /// Set between "ForceToNonAberratedBegin" and "ForceToNonAberrated", and while generating a
      /// PSF, so that intermediate changes do nothing.
      /// </summary>
      private bool lockEvents;
      /// <summary>
      /// Starts at Success so the first GeneratePsf runs. It is Undefined while a run is pending,
      /// and the provider's completion events set it again.
      /// </summary>
      private CompletionStatus psfProviderStatus;

      /// <summary>
      /// Initializes a new instance of the <see cref="PsfChannelDataContext"/> class.
      /// </summary>
      /// <param name="channelParameter">The channel parameter.</param>
      /// <param name="container">The container.</param>
      public PsfChannelDataContext(PSFChannelParameter channelParameter, PsfDataContext container)
      {
        AllowDelayedInvokation = false;

        this.containerContext = container;
        this.channelParameter = channelParameter;
        this.forceIllumination = channelParameter.Illumination;
        this.forcePinholeSize = PSFChannelParameter.PinholeSize;
        this.psfProviderStatus = CompletionStatus.Success;
        this.functionWatcher = new FunctionWatcher();

        // The context listens to itself, so its own property changes, such as "Illumination", pass
        // through OnObservedObjectPropertyChanged like external ones.
        StartListening(this);
        StartListening(PSFChannelParameter);
        OnPropertyChanged("IsExternalPsfCheckBoxEnabled");
        OnPropertyChanged("UseExternalPsf");
      }

      /// <summary>
      /// Gets the psf context.
      /// </summary>
      /// <value>The psf context.</value>
      public PsfDataContext PsfContext
      {
        get { return containerContext; }
      }

      /// <summary>
      /// Protected variable, which references the psf parameters.
      /// </summary>
      /// <value>The PSF parameter.</value>
      public PSFParameter PSFParameter
      {
        get { return PsfContext.PSFParameter; }
      }

      /// <summary>
      /// Gets a value indicating whether automatically update psf view.
      /// </summary>
      /// <value><c>true</c> if view automatic update; otherwise, <c>false</c>.</value>
      public bool IsViewAutoUpdated
      {
        get { return isViewAutoUpdated; }
        set
        {
          isViewAutoUpdated = value;
          OnPropertyChanged("IsViewAutoUpdated");
        }
      }

      /// <summary>
      /// Gets the psf channel parameter.
      /// </summary>
      /// <value>The psf channel parameter.</value>
      public PSFChannelParameter PSFChannelParameter
      {
        get { return channelParameter; }
      }

      /// <summary>
      /// Gets a value indicating whether this channels setting can be overridden individually.
      /// </summary>
      /// <value><c>true</c> if overridable; otherwise, <c>false</c>.</value>
      public bool IsOverridable
      {
        // A channel using an external PSF cannot be overridden individually, even in override
        // mode.
        get { return PsfContext.IsOverridable && !PSFChannelParameter.UseExternalPsf; }
      }

      /// <summary>
      /// Gets or sets the force illumination.
      /// </summary>
      /// <value>The force illumination.</value>
      public Illumination Illumination
      {
        get { return forceIllumination; }
        set
        {
          forceIllumination = value;
          OnPropertyChanged("Illumination");
        }
      }

      /// <summary>
      /// Gets the detection brush.
      /// </summary>
      /// <value>The detection brush.</value>
      public System.Windows.Media.Brush DetectionBrush
      {
        get
        {
          // The detection brush turns red when the chosen illumination differs from the
          // parameter's illumination.
          if (forceIllumination != PSFChannelParameter.Illumination)
          {
            return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
          }
          else
          {
            return new System.Windows.Media.SolidColorBrush(
              new System.Windows.Media.Color() { A = 255, R = 133, G = 140, B = 157 });
          }
        }
      }

      /// <summary>
      /// Gets the imaging brush.
      /// </summary>
      /// <value>The imaging brush.</value>
      public System.Windows.Media.Brush ImagingBrush
      {
        get
        {
          // The imaging brush is removed (null) while the illumination differs.
          if (forceIllumination != PSFChannelParameter.Illumination)
          {
            return null;
          }
          else
          {
            return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
          }
        }
      }

      /// <summary>
      /// Gets the Visibility Parameter for NA-Condensor Control
      /// </summary>
      /// <value>The NA condensor visibility.</value>
      public Visibility NACondensorVisibility
      {
        get
        {
          // Follows the chosen illumination, not the parameter's. The NA condenser applies only to
          // transmitted light.
          if (Illumination != Illumination.Transmitted)
          {
            return Visibility.Collapsed;
          }

          return Visibility.Visible;
        }
      }

      /// <summary>
      /// Gets the NA light sheet visibility.
      /// </summary>
      /// <value>The NA light sheet visibility.</value>
      public Visibility NALightSheetVisibility
      {
        get
        {
          // The light-sheet NA is shown only for SPIM.
          if (PsfContext.Instrument != Instrument.SPIMMicroscope)
          {
            return Visibility.Collapsed;
          }

          return Visibility.Visible;
        }
      }  

      /// <summary>
      /// Gets the external psf check box visibility.
      /// </summary>
      /// <value>The external psf check box visibility.</value>
      public Visibility ExternalPsfCheckBoxVisibility
      {
        get
        {
          // The external PSF option is offered for conventional and confocal microscopes, and not
          // for multiview channels.
          switch (PsfContext.Instrument)
          {
            case Instrument.WideField:
            case Instrument.Confocal:
              if (PSFChannelParameter.MultiviewParameter != null)
              {
                return Visibility.Collapsed; // Not supported yet
              }

              return Visibility.Visible;

            default:
              // Supported only by ConventionalMicroscopy and ConfocalMicroscopy
              return Visibility.Collapsed;
          }
        }
      }

      /// <summary>
      /// Gets a value indicating whether ExternPSFCheckBox is enabled.
      /// </summary>
      /// <value><c>true</c> if extern psf check box is enabled; otherwise, <c>false</c>.</value>
      public bool IsExternalPsfCheckBoxEnabled
      { 
        get
        {
          // Requires an input, no batching and an input with total size greater than one.
          return PsfContext.Function.Input != null && !PsfContext.Function.UsesBatching
            && PsfContext.Function.Input.Bounds.GetTotalSize() > 1;
        }
      }

      /// <summary>
      /// Gets the psf view info.
      /// </summary>
      /// <value>The psf view info.</value>
      public ViewInfo PsfViewInfo
      {
        get
        {
          // The preview container is created lazily around an empty image document. The view whose
          // viewer is a 2D image view model is returned, or null if there is none.
          if (psfViewContainer == null)
          {
            var doc = new ImageDocument();
            psfViewContainer = new DocumentContainer(doc);
          }

          foreach (ViewInfo item in psfViewContainer.ViewInfos)
          {
            if (item.Viewer is Image2dViewModel)
            {
              return item;
            }
          }

          return null;
        }
      }

      /// <summary>
      /// Gets the channel PSF provider.
      /// </summary>
      /// <value>The channel PSF provider.</value>
      public PSFProvider ChannelPSFProvider
      {
        get
        {
          // We ensure that psf provider never recalculating synchronously.
          // This ensures that PSF recalculation wont influence setting of ExecutionOption.
          // This means ExecutionOption setting independents from PSF cloning and synchronizing process.
          if (channelPSFProvider == null)
          {
            // Cloned once. Its output goes to the preview document, and its events are both
            // listened to and watched. Cloning never recalculates here, so the ExecutionOption
            // settings are not affected by it.
            channelPSFProvider = (PSFProvider)PsfContext.PsfProvider.CloneChannel(ChannelIndex);
            if (channelPSFProvider != null)
            {
              channelPSFProvider.Output = PsfViewInfo.Document as IImage;
              StartListening(channelPSFProvider);
              functionWatcher.BeginWatch(channelPSFProvider);
            }
          }

          return channelPSFProvider;
        }
      }

      /// <summary>
      /// method for creating the image formation text
      /// </summary>
      /// <value>The image formation loc text.</value>
      public string ImageFormationLocText
      {
        get
        {
          var item =
            new MetadataListItem(
              PSFChannelParameter.Imaging,
              "ImageFormation",
              "ImageFormation_" + PSFChannelParameter.Imaging);
          return item.Text;
        }
      }

      /// <summary>
      /// Gets a value indicating whether the current external psf view can be attached to input image without pdding-information.
      /// </summary>
      /// <value><c>true</c> if is psf attachable; otherwise, <c>false</c>.</value>
      public bool IsPsfAttachable
      {
        get
        {
          // Attachable only when an external PSF is used, its name is not "None" and no attachment
          // with the same name is already on the input.
          if (PSFChannelParameter.UseExternalPsf)
          {
            var attachment =
              PsfContext.InputImage.GetPsfAttachment(ChannelIndex) as ImageDocument;
            string name = PsfContext.PsfProvider.GetExternalPsfChannelName(ChannelIndex);
            if (name == "None" || (attachment != null && attachment.Name == name))
            {
              return false;
            }

            return true;
          }
          else
          {
            return false;
          }
        }
      }

      /// <summary>
      /// Gets the psf attach button visibility.
      /// </summary>
      /// <value>The psf attach button visibility.</value>
      public Visibility PsfAttachButtonVisibility
      {
        get
        {
          // The attach button appears only with an external PSF and where the external PSF
          // checkbox itself is shown.
          if (!PSFChannelParameter.UseExternalPsf)
          {
            return Visibility.Collapsed;
          }
          else
          {
            return ExternalPsfCheckBoxVisibility;
          }
        }
      }

      /// <summary>
      /// Gets the index of the channel.
      /// </summary>
      /// <value>The index of the channel.</value>
      private int ChannelIndex
      {
        get { return PSFChannelParameter.ChannelIndex; }
      }

      /// <summary>
      /// This function attaches current external psf to input image
      /// </summary>
      public void AttachPsfToInput()
      {
        if (IsPsfAttachable)
        {
          // Any existing attachment for this channel is removed before the current external PSF is
          // attached, so each channel keeps one.
          PsfContext.PsfProvider.RemovePsfChannelAttachment(PsfContext.InputImage, ChannelIndex);
          PsfContext.PsfProvider.AttachPsfTo(PsfContext.InputImage, ChannelIndex);
          OnPropertyChanged("IsPsfAttachable");
        }
      }

      /// <summary>
      /// Must be called by PsfView when channel context is no longer valid.
      /// </summary>
      public void DisconnectEvents()
      {
        // Ends all three subscriptions, including the cloned provider's if one was created.
        StopListening(this);
        StopListening(PSFChannelParameter);
        StopListening(channelPSFProvider);
      }

      /// <summary>
      /// Generates the PSF and updates the PSF Graphics if neccessary
      /// </summary>
      public void GeneratePsf()
      {
        // Runs only when the previous run completed successfully, so calls during a pending run
        // are dropped. The status is set to Undefined until the provider reports completion.
        PSFProvider provider = ChannelPSFProvider;
        if (provider != null && psfProviderStatus == CompletionStatus.Success)
        {
          psfProviderStatus = CompletionStatus.Unknown;
          SynchonizeChannelPSFProvider();
          // Parameters whose text contains "Indeterminate" are not rendered, and the status is
          // reset so the next call can try again.
          if (!PSFParameter.ToString().Contains("Indeterminate"))
          {
            provider.ExecuteAsync(true);
          }
          else
          {
            psfProviderStatus = CompletionStatus.Success;
          }
        }
      }

      /// <summary>
      /// Creates a psf snapshot in an extra document.
      /// </summary>
      public void CreatePsfSnapshot()
      {
        var provider = ChannelPSFProvider;
        if (provider != null && psfProviderStatus == CompletionStatus.Success)
        {
          // Snapshots the rendered PSF. Nothing happens while a run is pending or when there is no
          // image output.
          var psfDoc = provider.Output as ImageDocument;
          if (psfDoc != null)
          {
            var snapshot = psfDoc.Clone();
            // The clone is renamed and marked modified so it appears as a new, unsaved PSF
            // document.
            snapshot.Name = snapshot.Name.Replace("Untitled", "Psf");
            snapshot.SetModified();

            // Poses snapshot in sync mode, because we need the snapshot as valid reference later.
            ThreadStart method = () =>
              {
                // show document
                OpenDocumentsManager.Instance.AddDocument(snapshot);
              };

            // Send priority with a synchronous Invoke means the document has been added before
            // this method returns.
            System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, method);
          }
        }
      }

      /// <summary>
      /// Overloaded - change some variables that depend on PSFParameter
      /// </summary>
      /// <param name="sender">sender object</param>
      /// <param name="e">property changed eventargs</param>
      protected override void OnObservedObjectPropertyChanged(object sender,
        PropertyChangedEventArgs e)
      {
        base.OnObservedObjectPropertyChanged(sender, e);
        // Switching to or from an external PSF updates the provider channel and the correction and
        // theory state. An external PSF is loaded from the input when the provider lacks one for
        // this channel.
        if (e.PropertyName == "UseExternalPsf")
        {
          PSFParameter.RaisePropertyChanged("UpdatePsfProviderMetadata");
          PsfContext.PsfProvider.UpdateChannel(ChannelIndex);
          // Without a model or bead PSF on any channel, correction has no meaning and is turned
          // off.
          if (PsfContext.TheoryVisibility != Visibility.Visible)
          {
            PsfContext.IsCorrectionEnabled = false;
          }

          PsfContext.RaisePropertyChanged("TheoryVisibility");
          PsfContext.RaisePropertyChanged("IsCorrectionCheckboxEnabled");

          OnPropertyChanged("IsOverridable");
          if (PSFChannelParameter.UseExternalPsf
            && !PsfContext.PsfProvider.HasExternalPsfChannel(ChannelIndex))
          {
            PsfContext.PsfProvider.LoadPsfFrom(PsfContext.InputImage);
          }

          OnPropertyChanged("IsPsfAttachable");
          OnPropertyChanged("PsfAttachButtonVisibility");
          PSFParameter.RaisePropertyChanged("Source");
        }

        // Treat feedback from PSFProviders
        if (sender is PSFProvider)
        {
          // Provider events only update the completion status that gates GeneratePsf. Every other
          // provider notification is ignored.
          if (e.PropertyName == "CompletionStatus")
          {
            psfProviderStatus = ChannelPSFProvider.CompletionStatus;
          }

          // Block all other change notifications from provider 
          return;
        }

        switch (e.PropertyName)
        {
          case "ModificationId":
            return;

          // The forcing block started by PsfDataContext is mirrored here. Changes in between are
          // ignored until ForceToNonAberrated arrives.
          case "ForceToNonAberratedBegin":
            lockEvents = true;
            break;

          case "ForceToNonAberrated":
            lockEvents = false;
            break;
        }

        if (lockEvents)
        {
          return;
        }

        #region special handling for notification changes

        switch (e.PropertyName)
        {
          // calls itself with arguments UpdatePsf and ...
          case "Imaging":
            OnPropertyChanged("ImageFormationLocText");
            break;

          // The illumination list was rebuilt, so the chosen illumination returns to
          // epifluorescence, which every list contains.
          case "ResetIllumination":
            Illumination = Illumination.Reflected;
            break;

          // Illumination or wavelength affects the brushes and the visible NA fields, and the
          // channel parameter re-raises "Imaging" to refresh the image formation text.
          case "Illumination":
          case "DetectionWavelength":
            OnPropertyChanged("DetectionBrush");
            OnPropertyChanged("ImagingBrush");
            OnPropertyChanged("NACondensorVisibility");
            OnPropertyChanged("NALightSheetVisibility");
            PSFChannelParameter.RaisePropertyChanged("Imaging");
            break;

          // calls itself with arguments UpdatePsf and ...
          case "Instrument":
            // Switching to Confocal restores the last pinhole size, or 1.5 when none is known. Any
            // other instrument sets the pinhole to NaN.
            if (PsfContext.Instrument == Instrument.Confocal) // this event is fired when Property Instrument changes.
            {
              if (double.IsNaN(forcePinholeSize))
              {
                PSFChannelParameter.PinholeSize = 1.5;
              }
              else
              {
                // Set forced value if Confocal is set as Instrument
                PSFChannelParameter.PinholeSize = forcePinholeSize;
              }
            }
            else
            {
             // this event is fired when Property Instrument changes to NaN. Pinhole will be set to NaN as well.
              PSFChannelParameter.PinholeSize = double.NaN;
            }

            break;

          // Only real sizes are remembered, so the NaN written when leaving Confocal keeps the
          // earlier value for a later return.
          case "PinholeSize":
            if (!double.IsNaN(PSFChannelParameter.PinholeSize))
            {
              // Set forced value if no Confocal is set as Instrument
              forcePinholeSize = PSFChannelParameter.PinholeSize;
            }

            break;
        }
        #endregion

        // Parameters that change the PSF ask the PSF parameters for an "Update", which the outer
        // view model answers with a metadata refresh when the function raises it.
        switch (e.PropertyName)
        {
          // need to include documentName and changed in proper place for next if block (Is Psf Attachable solution)
          case "AttachedPsfName":
            PSFParameter.RaisePropertyChanged("Update");
            break;

          case "IlluminationWavelength":
          case "DetectionWavelength":
          case "NACondensor":
          case "NALightSheet":
          case "PinholeSize":
          case "PSFSource":
            PSFParameter.RaisePropertyChanged("Update");
            break;
        }

        // perform psf provider update 
        if (isViewAutoUpdated && !containerContext.PSFParameter.AreEventsFrozen)
        {
          lockEvents = true;
          GeneratePsf();
          lockEvents = false;
        }
      }

      private void SynchonizeChannelPSFProvider()
      {
        // Copies this channel's parameters from the main provider into channel 0 of the clone,
        // which holds only this channel, before the provider-level update and synchronization.
        PSFProvider mainProvider = PsfContext.PsfProvider;
        PSFProvider channelProvider = this.ChannelPSFProvider;
        PSFChannelParameter mainChannelParameter = mainProvider.ChannelParameters[ChannelIndex];
        PSFChannelParameter channelChannelParameter = channelProvider.ChannelParameters[0];
        channelChannelParameter.DetectionWavelength = mainChannelParameter.DetectionWavelength;
        channelChannelParameter.IlluminationWavelength = mainChannelParameter.IlluminationWavelength;
        channelChannelParameter.NACondensor = mainChannelParameter.NACondensor;
        channelChannelParameter.NALightSheet = mainChannelParameter.NALightSheet;
        channelChannelParameter.PinholeSize = mainChannelParameter.PinholeSize;
        channelChannelParameter.UseExternalPsf = mainChannelParameter.UseExternalPsf;
        channelChannelParameter.Source = mainChannelParameter.Source;
        channelProvider.UpdatePsfParameterChannel(mainProvider, ChannelIndex);
        channelProvider.Synchronize(mainProvider);
      }
    }
    #endregion
  }
}
