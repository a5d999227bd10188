/*
 * Builds a panel of editable controls for the interactive parameters of the analysis setting held
 * by the shared MeasureFeedback, and runs that analysis on the current images. The constructor
 * subscribes to MeasureFeedback, so each time its ImageAnalysisSetting is replaced,
 * UpdateParameters rebuilds the slider and text controls. Each double parameter is watched as
 * well, so a change to its Value re-runs the analysis through ExecuteOnScroll while the check box
 * is ticked. A run copies the input and display images and their accessors from MeasureFeedback
 * into one reused Analyzer2dParameter and passes it to MeasureFeedback.Execute.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Zenlelio.Micro.Analyzing.Parameters;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Analyzing.ViewModels;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.CoreControls;
using CyriTix;

namespace Zenlelio.Micro.Analyzing.Controls
{
    public partial class HierarchyControl : ExtendedUserControl
    {
        #region fields
        /// <summary>
        /// One parameter object reused by every ExecutePythonCode call; its image fields are
        /// overwritten on each run, so between runs it holds the images of the latest one.
        /// </summary>
        Zenlelio.Micro.Analyzing.Apl.Analyzer2dParameter para= new Zenlelio.Micro.Analyzing.Apl.Analyzer2dParameter();
        /// <summary>
        /// Double parameters whose Value changes are currently watched by aRange_PropertyChanged.
        /// </summary>
        List<AnalysisParameterDouble> subscribedRanges = new List<AnalysisParameterDouble>();
        #endregion fields

        #region constructors
        public HierarchyControl()
        {
            // FeatureManager must supply a MeasureFeedback of exactly this type, because a failed
            // as-cast yields null and the subscription on the next line would then throw.
            this.MeasureFeedback = FeatureManager.Instance.MeasureFeedback as Zenlelio.Micro.Analyzing.Extra.MeasureFeedback;
            this.MeasureFeedback.PropertyChanged += new PropertyChangedEventHandler(measureFeedback_PropertyChanged);
            InitializeComponent();
            // This has to follow InitializeComponent, since the check box only exists once the
            // XAML is loaded; the control starts with re-run on change switched on.
            this.ExecuteOnScrollCheckBox.IsChecked = true;
            // Setting DataContext to the control itself lets the XAML bindings reach
            // MeasureFeedback and ClassViewModel directly.
            this.DataContext = this;
        }
        #endregion constructors

        #region public
        public void Execute()
        {
            ExecutePythonCode();
        }

        /// <summary>
        /// Executes the scroll.
        /// </summary>
        public void ExecuteOnScroll()
        {
            // IsChecked is a nullable bool, so comparing with true treats an indeterminate state
            // the same as unchecked.
            if (this.ExecuteOnScrollCheckBox.IsChecked == true)
            {
                ExecutePythonCode();
            }
        }

        public Zenlelio.Micro.Analyzing.Extra.MeasureFeedback MeasureFeedback
        {
            get;
            set;
        }

        private void ExecutePythonCode()
        {
            // Without an input image nothing runs, and para keeps the images from the previous
            // run.
            if (MeasureFeedback.InputImage == null)
            {
                return;
            }
            para.InputImage = MeasureFeedback.InputImage;
            para.InputImageAccessor = MeasureFeedback.InputImageAccessor;
            para.DisplayImage = MeasureFeedback.DisplayImage;
            para.DisplayImageAccessor = MeasureFeedback.DisplayImageAccessor;
            MeasureFeedback.Execute(para);

        }

        public void ExecuteParallel()
        {
            // The first two documents of this collection are used: item 0 as the input image and
            // item 1 as the display image. With fewer than two items, or when either one is not an
            // ImageDocument, the call ends without running.
            var list = DocumentContainerArea.Instance.DocumentContainerCollection1.Items;
            if (list == null || list.Count < 2)
                return;

            var inputImage = list[0].Document as ImageDocument;
            if (inputImage == null) return;
            // Only the first accessor returned by Split2d is analysed; a null or empty result ends
            // the call.
            var        splitAccessorsInput = inputImage.CreateAccessor().Split2d();
            if (splitAccessorsInput == null || splitAccessorsInput.Count < 1) return;

            var inputImageAccessor = splitAccessorsInput[0];

            var displayImage = list[1].Document as ImageDocument;
            if (displayImage == null) return;
            var splitAccessorsDisplay = displayImage.CreateAccessor().Split2d();
            if (splitAccessorsDisplay == null || splitAccessorsDisplay.Count < 1) return;
            var displayImageAccessor = splitAccessorsDisplay[0];

            // A fresh parameter object is built here instead of reusing para, so this run shares
            // no parameter state with ExecutePythonCode.
            var      aNewPara = new Zenlelio.Micro.Analyzing.Apl.Analyzer2dParameter {InputImage =inputImage, InputImageAccessor = inputImageAccessor, DisplayImage = displayImage, DisplayImageAccessor = displayImageAccessor };

            MeasureFeedback.ExecuteParallel(aNewPara);

        }

        public void Measure1()
        {
            
        }
        #endregion public

        #region events handling
        private void measureFeedback_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            // Only replacing the analysis setting rebuilds the controls; every other property
            // change is ignored.
            if (e.PropertyName == "ImageAnalysisSetting")
            {
                UpdateParameters();
            }
        }
        #endregion events handling


        public void UpdateParameters()
        {
            RegionClass Root = (MeasureFeedback.ImageAnalysisSetting).Root;

            // The controls are rebuilt from scratch: the old ones are cleared first, then one
            // control is added per interactive parameter of every region class in the list, in
            // list order.
            this.parameterControls.Children.Clear();
            foreach (AnalysisParameterDouble oldRange in subscribedRanges)
            {
                oldRange.PropertyChanged -= aRange_PropertyChanged;
            }
            subscribedRanges.Clear();
            IList<RegionClass> paraList = Root.GetRegionClassList(true, true);

            foreach (RegionClass oneClass in paraList)
            {
                ObservableKeyedCollection<string, AnalysisParameterBase> paras = oneClass.Parameters; //Dictionary with key-AnalysisParameterBase
                if (paras == null)
                {
                    continue;
                }
                foreach (AnalysisParameterBase oPara in paras)
                {
                    // Double parameters become sliders and text parameters become text fields;
                    // interactive parameters of any other type get no control.
                    if (oPara.IsInteractive == true)
                    {
                        AnalysisParameterDouble aRange = oPara as AnalysisParameterDouble;
                        if (aRange != null)
                        {
                            ParaSliderControl paraControl = new ParaSliderControl();
                            paraControl.DataContext = aRange;
                            // The Uid is made from the parameter key. A key of "Area" gives
                            // "HierarchyControl_Area_SliderUid", and a null key gives
                            // "HierarchyControl__SliderUid".
                            paraControl.Uid = "HierarchyControl_" + (oPara.Key ?? string.Empty) + "_SliderUid";
                            // This subscription is what makes moving a slider re-run the analysis,
                            // through aRange_PropertyChanged.
                            aRange.PropertyChanged += aRange_PropertyChanged;
                            subscribedRanges.Add(aRange);
                            this.parameterControls.Children.Add(paraControl);
                        }
                        else if (oPara as AnalysisParameterText != null)
                        {
                            ParaTextControl aPara = new ParaTextControl();
                            aPara.DataContext = oPara as AnalysisParameterText;
                            aPara.Uid = "HierarchyControl_" + (oPara as AnalysisParameterText).Key + "_ParaTextUid";
                            this.parameterControls.Children.Add(aPara);
                        }
                    }
                }
            }
        }

        private void aRange_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes to Value start a run; other notifications from the parameter are
            // ignored.
            if (e.PropertyName == "Value")//this value stands for the attribute value in AnalysisParameterDouble
            {
                ExecuteOnScroll();
            }
        }


        public Zenlelio.Micro.Analyzing.ViewModels.ClassViewModel ClassViewModel
        {
            get
            {
                // The view model is created on first read and then kept for the lifetime of the
                // control.
                if (classViewModel == null)
                {
                    classViewModel = new ClassViewModel();
                }
                return classViewModel;
            }
        }

        private Zenlelio.Micro.Analyzing.ViewModels.ClassViewModel classViewModel;
    }
}
