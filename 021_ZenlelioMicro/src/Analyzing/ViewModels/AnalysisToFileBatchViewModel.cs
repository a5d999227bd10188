/*
 * Exposes an analysis-to-file function as a batch step. It holds an AnalyzerToFile and lets the
 * user pick a saved analysis setting from the documents folder and copy it into the function.
 * Batch context, consistency checks, XML persistence and the input image are all forwarded to that
 * function. Every member reaches the function through the Function property, which prefers the
 * analyzer held by the function view model and otherwise uses the one built in the constructor.
 * Picking an entry only selects it; ApplySelectedCommand must run for the function to use it.
 */
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Analyzing.Regions;
using CyriTix;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Analyzing.Processing;
using Zenlelio.Micro.Processing.ViewModels;

namespace Zenlelio.Micro.Analyzing.ViewModels
{
    [Reflection.DataContextEntry("AnalysisToFileBatchViewModel")]
    public class AnalysisToFileBatchViewModel : ExtendedViewModelBase, Zenlelio.Micro.Processing.ViewModels.IBatchableFunctionViewModel
	{
		#region Members

        /// <summary>
        /// Shared with the batch framework; the constructor assigns the new analyzer to it.
        /// </summary>
        private readonly FunctionViewModel functionViewModel;

		private ImageAnalysisSettingCollection imageAnalysisSettingCollection;
        private ImageAnalysisSetting selectedRegionClassHierachyItem;

        #endregion

        #region Constructors

        public AnalysisToFileBatchViewModel(FunctionViewModel functionViewModel)
		{
            this.functionViewModel = functionViewModel;
			
            AnalyzerToFile function = new AnalyzerToFile();
            function.Input = null;
			function.UseTiling = false;

            this.function = function;
            // Function resolves through the view model first, so this assigns the new analyzer
            // unless the view model already holds an AnalyzerToFile.
            this.functionViewModel.Function = Function;
		}

        public AnalysisToFileBatchViewModel()
            : this(FunctionViewModel.CreateBatchFunctionViewModel())
        {
		}
		#endregion

        /// <summary>
        /// Applies a clone rather than the listed entry itself. Reading the selected property first
        /// calls Open on it, so the clone is taken after the entry is reopened.
        /// </summary>
        public void ApplySelectedCommand()
        {
            if (this.SelectedRegionClassHierachyItem != null)
                this.ImageAnalysisSetting =	this.SelectedRegionClassHierachyItem.Clone() as ImageAnalysisSetting;
        }

        public ImageAnalysisSetting SelectedRegionClassHierachyItem
        {
            get
            {
                // Each read calls Open with Documents\<SubFolder>\<Name>, so every binding read of
                // this property reopens the entry.
                if (this.selectedRegionClassHierachyItem != null)
                {
                    string folder;
                    string path;

                    //Selsceite wird immer neu geladen
                    folder = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.Documents);
                    folder += "\\" + ImageAnalysisSettingCollection.SubFolder + "\\";
                    folder += this.selectedRegionClassHierachyItem.Name;

                    ImageAnalysisSetting totSertest;

                    totSertest = new ImageAnalysisSetting();

                    this.selectedRegionClassHierachyItem.Open(folder);
                }

                return this.selectedRegionClassHierachyItem;
            }
            set
            {
                // Setting the same entry again raises no notification.
                if (this.selectedRegionClassHierachyItem != value)
                {
                    this.selectedRegionClassHierachyItem = value;
                    this.OnPropertyChanged("SelectedRegionClassHierachyItem");
                }
            }
        }

		public ImageAnalysisSettingCollection ImageAnalysisSettingCollection
		{
			get
			{
				// Created on first read and filled from the data files found with FilterInternal.
				// Later reads return the same collection, so files saved afterwards do not appear
				// in it.
				if (this.imageAnalysisSettingCollection == null)
				{
					this.imageAnalysisSettingCollection = new ImageAnalysisSettingCollection();
					DocumentInfoCollection infos = this.imageAnalysisSettingCollection.FindDataFiles(FindFileModes.FilterInternal);

					this.imageAnalysisSettingCollection.RefreshFromFileInfos(infos);
				}

				return this.imageAnalysisSettingCollection;
			}
		}

		public ImageAnalysisSetting ImageAnalysisSetting
		{
			get
			{
				// The setting lives on the function itself, so it follows whatever Function
				// resolves to at the time.
				return this.Function.ImageAnalysisSetting;
			}
			
			set
			{
				if (this.ImageAnalysisSetting == value)
					return;

				this.Function.ImageAnalysisSetting = value;
				
				this.OnPropertyChanged("ImageAnalysisSetting");
			}
		}

        public Analyzer Function
        {
            // Uses the view model's function when it is an AnalyzerToFile. Otherwise, for example
            // when another function type was assigned, it uses the analyzer from the constructor.
            get { return this.functionViewModel.Function as AnalyzerToFile ?? this.function; }
        }

        private readonly Analyzer function;
		#region IBatchableFunction

		IBatchInfoBlock IBatchableFunction.BatchContext
		{
			get
			{
                return this.Function.BatchContext;
			}
			set
			{
                this.Function.BatchContext = value;
			}
		}

		IConsistencyInfo IBatchableFunction.ConsistencyInfo
		{
			get
			{
                return this.Function.ConsistencyInfo;
			}
			set
			{
                this.Function.ConsistencyInfo = value;
                // Only this setter raises a notification; setting BatchContext does not.
                this.OnPropertyChanged("ConsistencyInfo");
			}
		}

        public void ResetFunctionParameters()
        {
            // A fresh Analyzer supplies the defaults: its state is written to a temporary storage,
            // read back into Function, and then every binding is refreshed.
            var f = new Analyzer();

            var st = new XStorage("defaultValues");
            ((IXPersistable)f).SaveToXml(st);

            this.Function.LoadFromXml(st);
            this.RaiseAllPropertiesChanged();
        }

		IConsistencyInfo IBatchableFunction.CheckConsistency()
		{
			return this.Function.CheckConsistency();
		}
        

        #region IGetFunction

        FunctionBase IGetFunction.GetFunction()
        {
            return this.Function;
        }

        #endregion IGetFunction

        #region IXPersistable

        void IXPersistable.LoadFromXml(IXStorage st)
        {
            // The callback lets the helper refresh all bindings after loading.
            BatchXmlHelper.LoadFromXml(st, Function, RaiseAllPropertiesChanged);
        }

        void IXPersistable.SaveToXml(IXStorage st)
        {
            BatchXmlHelper.SaveToXml(st, Function);
        }

        #endregion

        bool IBatchableFunction.MergeAndApplyParameters(IXStorage parameters)
		{
            // Returns the helper's result; the callback again refreshes all bindings.
            return BatchXmlHelper.MergeAndApplyParameters(parameters, Function, RaiseAllPropertiesChanged);
		}

        #region IBatchableFunctionViewModel

        void IBatchableFunctionViewModel.SetInput(ImageDocument image)
        {
            // Each call replaces the input, which starts as null from the constructor.
            this.Function.Input = image;
        }

        #endregion IBatchableFunctionViewModel

        #endregion //IBatchableFunction
    }
}
