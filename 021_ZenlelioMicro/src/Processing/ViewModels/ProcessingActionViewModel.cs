/*
 * Drives the apply button of the processing panel. The single or batch mode is stored in the
 * accessor, and the command and localized text follow that mode. Mode and active view model
 * changes from the accessor are re-raised to the view. Leaving the Processing tool area switches
 * back to single mode. Each function or image change is checked for fragility, which shows or
 * hides a warning and logs it.
 */
namespace Zenlelio.Micro.Processing.ViewModels
{
	using System.ComponentModel;
	using System.Windows.Input;
	using Application;
	using Application.Configuration;
	using Diagnostics;
	using Graphics;
	using Imaging;
	using Zenlelio.Micro.UI.Configuration;



	public class ProcessingActionViewModel : INotifyPropertyChanged
	{
		string fragilityWarningText = string.Empty;
		readonly ProcessingViewModelsAccessor accessor;
		bool fragilityWarningVisible;

		public ProcessingActionViewModel(ProcessingViewModelsAccessor accessor)
		{
			this.accessor = accessor;
			// This event is subscribed to directly, while the accessor and tool-area events use
			// weak wrappers that remove their own handlers.
			this.accessor.ProcessingViewModel.FunctionViewModel.FunctionOrSelectedImageChanged += FunctionViewModel_FunctionOrSelectedImageChanged;
			this.accessor.PropertyChanged += WeakEventHandler.Wrap<PropertyChangedEventHandler>(OnAccessorPropertyChanged, h => this.accessor.PropertyChanged -= h);
			// The mode is written to the accessor, so a new instance always resets the shared mode
			// to single.
			IsInSingleMode = true;
			// The tool-area subscription is made only when an application context exists.
			if (ApplicationContext.Current != null)
			{
				ConfigurationManager.Instance.UIConfiguration.LeftToolArea.CurrentItemChanged += WeakEventHandler.Wrap<ToolAreaCurrentItemChangedArgs>(OnLeftToolAreaCurrentItemChanged, h => ConfigurationManager.Instance.UIConfiguration.LeftToolArea.CurrentItemChanged -= h);
			}
		}

		/// <summary>
		/// Uses the current accessor.
		/// </summary>
		public ProcessingActionViewModel() : this(ProcessingViewModelsAccessor.GetCurrent())
		{
		}

	    public event PropertyChangedEventHandler PropertyChanged;

		public ProcessingViewModelsAccessor Accessor
		{
			get { return accessor; }
		}

		public ProcessingViewModelBase ActiveViewModel
		{
			get { return Accessor.ActiveViewModel; }
		}

		public RoutedCommand ApplyButtonCommand
		{
			// Batch mode binds the button to RunBatchProcessing, and single mode binds it to
			// ApplyProcessingFunction.
			get { return !IsInSingleMode ? ExtendedCommands.RunBatchProcessing : ExtendedCommands.ApplyProcessingFunction; }
		}

		public string ApplyButtonText
		{
			get
			{
				var finalKey = IsInSingleMode ? "ImageProcessing_Apply" : "ImageProcessing_RunBatch";
				// Falls back to "Apply" when no localized string is found.
				return Localizer.Instance.GetString(finalKey, "Apply");
			}
		}

		public bool IsInBatchMode
		{
			get { return Accessor.IsInBatchMode; }
			set { Accessor.IsInBatchMode = value; }
		}

		public bool IsInSingleMode
		{
			get { return Accessor.IsInSingleMode; }
			set { Accessor.IsInSingleMode = value; }
		}

		public bool FragilityWarningVisible
		{
			get
			{
				return fragilityWarningVisible;
			}
			set
			{
				fragilityWarningVisible = value;
				OnPropertyChanged("FragilityWarningVisible");
			}
		}

		public string FragilityWarningText
		{
			get
			{
				return fragilityWarningText;
			}
			set
			{
				fragilityWarningText = value;
				OnPropertyChanged("FragilityWarningText");
			}
		}

		/// <summary>
		/// The batch run is started asynchronously and is not awaited.
		/// </summary>
		public void ApplyProcessingFunction()
		{
			if (IsInSingleMode)
			{
				Accessor.ProcessingViewModel.ApplyProcessingFunction();
			}
			else
			{
				Accessor.BatchProcessingViewModel.ApplyBatchAsync();
			}
		}

	    protected void OnPropertyChanged(string name)
		{
			var handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(name));
			}
		}

		protected void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			var handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		void OnAccessorPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "IsInSingleMode":
				case "IsInBatchMode":
				case "ActiveViewModel":
					// The accessor's own event args are passed on, and ApplyButtonText and
					// ApplyButtonCommand are raised as well, because both depend on the mode.
					OnPropertyChanged(e);
					OnPropertyChanged("ApplyButtonText");
					OnPropertyChanged("ApplyButtonCommand");
					break;
			}
		}

        void OnLeftToolAreaCurrentItemChanged(object sender, ToolAreaCurrentItemChangedArgs e)
		{
			// Only leaving the Processing item, not entering it, resets the mode.
			if (e.OldItem != null && e.OldItem.Name == "Processing")
			{
				IsInSingleMode = true;
			}
		}

		private void FunctionViewModel_FunctionOrSelectedImageChanged(object sender, FunctionViewModel.FunctionOrSelectedImageChangedEventArgs e)
		{
			// The third argument is true only when the function alone changed and Right Alt is
			// held down at that moment.
			var message = FunctionFragilityChecker.Check(e.FunctionName, e.ImageDocument, e.OnlyFunctionHasChanged && Keyboard.IsKeyDown(Key.RightAlt));
			// A null or empty message hides the warning and clears its text.
			if (string.IsNullOrEmpty(message))
			{
				FragilityWarningText = string.Empty;
				FragilityWarningVisible = false;

			}
			else
			{
				FragilityWarningText = message;
				FragilityWarningVisible = true;
				// Besides being shown, each warning is added to the local event log.
				UserInformation info = new UserInformation(UserInformationType.Warning, message);
			    LocalEventLog.Instance.Add(info);
			}
		}
	}
}
