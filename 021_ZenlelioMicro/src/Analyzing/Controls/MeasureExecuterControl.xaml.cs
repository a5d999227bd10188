/*
 * Runs scripted image analysis on one 2D image plane at a time and shows the regions it finds.
 * Most of the state lives in the FeatureManager singleton: the measure feedback object,
 * AnalyzerData, carries the images, the analysis setting and the results, and the executer view
 * model holds the list of plane accessors. UpdateImage prepares the current document by setting
 * the display image, the measurement image size and the slider range. A slider change then selects
 * a plane, builds an Analyzer2dParameter from AnalyzerData and executes it. On load the control
 * takes the shared Python scripter and places Message and Watch objects in the engine's globals,
 * where scripts can reach them.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;

using IronPython.Hosting;

using Microsoft.Scripting.Hosting;

using Zenlelio.Micro.Application;
using Zenlelio.Micro.Analyzing;
using Zenlelio.Micro.Analyzing.Apl;
using Zenlelio.Micro.Analyzing.Extra;
using Zenlelio.Micro.Analyzing.Parameters;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Analyzing.Script;
using Zenlelio.Micro.Analyzing.ViewModels;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.CoreControls;
using CyriTix;


namespace Zenlelio.Micro.Analyzing.Controls
{
  public partial class MeasureExecuterControl : ExtendedUserControl, INotifyPropertyChanged
  {
    PythonScripter pythonScripter = null;
    PythonScriptCollection pythonScriptCollection = null;

    #region INotifyPropertyChanged Members
    public event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged(string name)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(name));
      }
    }
    #endregion

    /// <summary>
    /// Both properties use as-casts, so they return null when the singleton holds an object of some
    /// other type.
    /// </summary>
    public AnalyzerExecuterViewModel AnalyzerExecuterViewModel
    {
      get
      {
        return FeatureManager.Instance.AnalyzerExecuterViewModel as AnalyzerExecuterViewModel;
      }
    }

    public MeasureFeedback AnalyzerData
    {
      get
      {
        return FeatureManager.Instance.MeasureFeedback as MeasureFeedback;
      }
    }

    /// <summary>
    /// Holds the plane index of the last slider change. The value -1 means none has run yet, so the
    /// first change always triggers an analysis.
    /// </summary>
    int lastImageAccessorIndex = -1;

    /// <summary>
    /// When FeatureManager has no MeasureFeedback the constructor returns at once, without setting
    /// DataContext or calling InitializeComponent.
    /// </summary>
    public MeasureExecuterControl()
    {
      if (AnalyzerData == null)
      {
        return;
      }
      this.DataContext = FeatureManager.Instance.AnalyzerDataViewModel;

      AnalyzerData.PropertyChanged += new PropertyChangedEventHandler(this.measureFeedback_PropertyChanged);

      InitializeComponent();
    }


    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
      // FeatureManager's Scripter must be a non-null PythonScripter, because the setter
      // dereferences the value immediately.
      PythonScripter = FeatureManager.Instance.Scripter as PythonScripter;
      AnalyzerData.PropertyChanged -= new PropertyChangedEventHandler(this.measureFeedback_PropertyChanged);
      AnalyzerData.PropertyChanged += new PropertyChangedEventHandler(this.measureFeedback_PropertyChanged);
    }

    private void UserControl_Unloaded(object sender, RoutedEventArgs e)
    {
      var item = dataCategoryControl.SelectedItem;
      AnalyzerData.PropertyChanged -= new PropertyChangedEventHandler(this.measureFeedback_PropertyChanged);
    }

    /// <summary>
    /// A change of PythonScriptName reinitializes AnalyzerData. A change of PythonScript trims
    /// ScriptName to its file name when the extension is exactly ".py": "scripts/cells.py" becomes
    /// "cells.py", while ".PY" or any other extension is left unchanged.
    /// </summary>
    private void measureFeedback_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "PythonScriptName")
      {
        AnalyzerData.Initialize();
      }

      if (e.PropertyName == "PythonScript")
      {
        var scriptName = AnalyzerData.ScriptName;
        var extension = Path.GetExtension(scriptName);
        var name = Path.GetFileName(scriptName);
        if (extension == ".py")
        {
          AnalyzerData.ScriptName = name;
        }
      }
    }

    private void PythonScripter_ScriptEngineReset(object sender, EventArgs e)
    {
    }

    public PythonScripter PythonScripter
    {
      get
      {
        return pythonScripter;
      }
      set
      {
        // Message and Watch are added to the runtime globals only when they are absent. A later
        // assignment therefore keeps the objects that scripts already hold, and the newly made
        // TextBlock and WatchVariables go unused.
        pythonScripter = value;
        var scope = pythonScripter.PythonEngine.Runtime.Globals;
        System.Windows.Controls.TextBlock tb = new System.Windows.Controls.TextBlock();
        object var;
        if (!scope.TryGetVariable("Message", out var))
        {
          scope.SetVariable("Message", tb);
        }
        WatchVariables wvs = new WatchVariables();
        if (!scope.TryGetVariable("Watch", out var))
        {
          scope.SetVariable("Watch", wvs);
        }

      }
    }

    /// <summary>
    /// Created on the first read and reused afterwards.
    /// </summary>
    public PythonScriptCollection PythonScriptCollection
    {
      get
      {
        if (pythonScriptCollection == null)
        {
          pythonScriptCollection = new PythonScriptCollection();
        }
        return pythonScriptCollection;
      }
    }

    /// <summary>
    /// The getter returns null when no scripter is set. The setter needs both the scripter and
    /// AnalyzerData, hands the same script to each, and then notifies bindings.
    /// </summary>
    public PythonScript PythonScript
    {
      get
      {
        if (PythonScripter == null)
        {
          return null;
        }
        else
        {
          return PythonScripter.PythonScript;
        }
      }
      set
      {
        PythonScripter.PythonScript = value;
        AnalyzerData.PythonScript = value;
        OnPropertyChanged("PythonScript");
      }
    }

    /// <summary>
    /// Called from the data category panel's Apply event. Builds a region collection from the
    /// current ImageAnalysisSetting and assigns it while feedback notifications are switched off.
    /// </summary>
    public void Start()
    {
      AnalyzerData.EnableFeedbackNotifications = false;
      Region2dInstanceCollection newRoot = Instantiate(AnalyzerData.ImageAnalysisSetting);
      AnalyzerData.Region2dInstanceCollection = newRoot;

      AnalyzerData.EnableFeedbackNotifications = true;
    }

    /// <summary>
    /// Starts from the setting's Root, so both rch and Root must be non-null, and returns a newly
    /// created collection.
    /// </summary>
    public static Region2dInstanceCollection Instantiate(ImageAnalysisSetting rch)
    {
      RegionClass rcSet = rch.Root;
      Region2dInstanceCollection ricNew = new Region2dInstanceCollection();

        int count = rcSet.Parts.Count;
        if (count != 0)
        {
          for (int index = 0; index < 20; ++index)
          {
          }
        }
      
      return ricNew;

    }

    private void dataCategoryControl_Apply(object sender, RoutedEventArgs e)
    {
      Start();
    }

    /// <summary>
    /// A repeated index returns early, so only a real change of plane triggers an analysis. The
    /// index must lie inside InputImageAccessorCollection, and UpdateImage matches the slider to
    /// it: 5 accessors give the range 0 to 4.
    /// </summary>
    private void imageAccessorSliderControl_ValueChangedEvent(object sender, ImageAccessorSliderEventArgs e)
    {
      ImageAccessorSliderControl control = (sender as ImageAccessorSliderControl);
      int newIndex = control.VariableValue;
      if (lastImageAccessorIndex == newIndex)
      {
        return;
      }
      lastImageAccessorIndex = newIndex;
      if (AnalyzerExecuterViewModel.InputImageAccessorCollection == null)
      {
        return;
      }
      AnalyzerData.InputImageAccessor = AnalyzerExecuterViewModel.InputImageAccessorCollection[newIndex];

      // Every run gets a fresh parameter object filled from AnalyzerData's current input and
      // display images; the analysis returns its results in RegionsCollection.
      Analyzer2dParameter parameter = new Analyzer2dParameter();
      parameter.InputImage = AnalyzerData.InputImage;
      parameter.InputImageAccessor = AnalyzerData.InputImageAccessor;
      parameter.DisplayImage = AnalyzerData.DisplayImage;
      parameter.DisplayImageAccessor = AnalyzerData.DisplayImageAccessor;

      AnalyzerData.Execute(parameter);
      // ShowRegions runs only when at least one region was found, so a null or empty result draws
      // nothing.
      if (parameter.RegionsCollection == null || parameter.RegionsCollection.Count < 1)
      {
        return;
      }
      parameter.ShowRegions(AnalyzerData.ImageAnalysisSetting);
    }





    /// <summary>
    /// Works on the current document container. It returns early when the container's document is
    /// not an ImageDocument.
    /// </summary>
    public void UpdateImage()
    {
      DocumentContainer container = DocumentContainerArea.Instance.CurrentDocumentContainer;
      ViewInfo viewInfo = container.ViewInfos.CurrentItem;
      ViewerBase viewer = viewInfo.Viewer;
      ImageDocument doc = container.Document as ImageDocument;
      if (doc == null)
      {
        return;
      }
      AnalyzerData.SetDisplayImage(doc);
      // Splits the document into 2D accessors. Only the first one sets the measurement image size,
      // together with BorderSize, and nothing further happens when the split yields none.
      var accessors = doc.CreateAccessor().Split2d();
      if (accessors.Count < 1)
      {
        return;
      }
      AnalyzerData.Measure.SetImageSize(accessors[0], AnalyzerData.BorderSize);
      // The slider's maximum comes from the view model's accessor collection rather than from the
      // split above. Resetting lastImageAccessorIndex lets the next slider change run the analysis
      // even if the index is unchanged.
      imageAccessorSliderControl.manipulateSlider.Minimum = 0;
      imageAccessorSliderControl.manipulateSlider.Maximum = AnalyzerExecuterViewModel.InputImageAccessorCollection.Count - 1;
      lastImageAccessorIndex = -1;

    }
  }
}
