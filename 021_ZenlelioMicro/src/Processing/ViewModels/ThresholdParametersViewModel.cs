/*
 * Backs the threshold function's parameter panel. It offers the ThresholdingMethod values as a
 * selectable list and computes thresholds for the chosen method on a background task, either when
 * the selection changes or when the command runs. While that task runs, one write-only flag
 * disables the parameters, hides them and shows a progress bar, and a progress job is registered
 * with the application job manager. When the task ends, a continuation on the captured
 * synchronization context notifies the parent function view model, restores the panel and removes
 * the job. Update keeps a current selection and records the first input weakly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using CyriTix;
using Zenlelio.Micro.Processing.Controls;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.ViewModels
{
	/// <summary>
	/// Default implementation for the <see cref="FunctionParametersViewModel"/>
	/// of the <see cref="Threshold"/> function.
	/// </summary>
	[DataContextEntry("ThresholdParametersViewModel")]
	public class ThresholdParametersViewModel : FunctionParametersViewModel
	{
		#region Construction & Destruction

		/// <summary>
		/// Initializes a new instance of the <see cref="ThresholdParametersViewModel"/> class.
		/// </summary>
		/// <param name="functionViewModel">Parent function view model.</param>
		public ThresholdParametersViewModel(FunctionViewModel functionViewModel)
			: base(functionViewModel)
		{
			AssignAutoThresholdsCommand = new RelayCommand(ApplyAutoThresholds, CanApplyAutoThresholds);
			// Builds the list items from the ThresholdingMethod enum; the default collection view
			// adds the current-item tracking that drives selection.
			MetadataListItemCollection autoThresholdMethodCollection = MetadataListItemCollection.ForEnum(typeof(ThresholdingMethod), "Thresholds");
			ICollectionView autoThresholdMethods = CollectionViewSource.GetDefaultView(autoThresholdMethodCollection);
			autoThresholdMethods.MoveCurrentToFirst();
			AutoThresholdMethods = autoThresholdMethods;
			MetadataListItem selectedMethod = AutoThresholdMethods.CurrentItem as MetadataListItem;
			// Because currentMethod starts at the enum default, this assignment only starts a
			// calculation when the first list value differs from that default.
			CurrentMethod = selectedMethod?.Value;
			// The handler is wrapped, and the lambda tells the wrapper how to unsubscribe itself
			// from the view.
			autoThresholdMethods.CurrentChanged += WeakEventHandler.Wrap(OnCurrentMethodChanged, h => { autoThresholdMethods.CurrentChanged -= h; });

			Type sourceType = typeof(ThresholdParametersControl);
			// Joins the assembly's full name and the type's namespace-qualified name with a
			// semicolon, as "<assembly full name>;<type full name>".
			FunctionParametersControlSource = sourceType.Assembly + ";" + sourceType;
		}

		#endregion

		#region Properties

		#region AssignAutoThresholdsCommand

		/// <summary>
		/// Gets the AssignAutoThresholdsCommand property.
		/// </summary>
		public ICommand AssignAutoThresholdsCommand { get; private set; }

		#endregion AssignAutoThresholdsCommand

		#region AutoThresholdMethods

		/// <summary>
		/// Gets the AutoThresholdMethods property.
		/// </summary>
		public ICollectionView AutoThresholdMethods { get; private set; }

		#endregion AutoThresholdMethods

		#region ProgressBarVisibility

		private Visibility progressBarVisibility = Visibility.Collapsed;

		/// <summary>
		/// Gets or sets the ProgressBarVisibility property.
		/// </summary>
		public Visibility ProgressBarVisibility
		{
			get
			{
				return this.progressBarVisibility;
			}
			set
			{
				if (value != this.ProgressBarVisibility)
				{
					this.progressBarVisibility = value;
					this.OnPropertyChanged("ProgressBarVisibility");
				}
			}
		}

		#endregion ProgressBarVisibility

		#region IsEnabled

		private bool isEnabled = true;

		/// <summary>
		/// Gets or sets the IsEnabled property.
		/// </summary>
		public bool IsEnabled
		{
			get
			{
				return this.isEnabled;
			}
			set
			{
				if (this.IsEnabled != value)
				{
					this.isEnabled = value;
					this.OnPropertyChanged("IsEnabled");
				}
			}
		}
		#endregion IsEnabled

		#region ParameterVisibility

		/// <summary>
		/// Left at the enum default, which is Visibility.Visible, so the parameters show until a
		/// calculation starts.
		/// </summary>
		private Visibility parameterVisibility;

		/// <summary>
		/// Gets or sets the ParameterVisibility property.
		/// </summary>
		public Visibility ParameterVisibility
		{
			get
			{
				return this.parameterVisibility;
			}
			set
			{
				if (value != this.ParameterVisibility)
				{
					this.parameterVisibility = value;
					this.OnPropertyChanged("ParameterVisibility");
				}
			}
		}

		/// <summary>
		/// Keeps three bound properties consistent: true disables input, shows the progress bar and
		/// collapses the parameters, and false reverses all three.
		/// </summary>
		private bool IsCalculatingThresholds
		{
			set
			{
				this.IsEnabled = !value;
				this.ProgressBarVisibility = value ? Visibility.Visible : Visibility.Collapsed;
				this.ParameterVisibility = value ? Visibility.Collapsed : Visibility.Visible;
			}
		}

		private object currentMethod = default(ThresholdingMethod);
		private object CurrentMethod
		{
			get
			{
				return this.currentMethod;
			}
			set
			{
				// Assigning the same method again does nothing, so re-selecting an item starts no
				// second calculation; any new value recalculates at once.
				if (!value.Equals(this.CurrentMethod))
				{
					this.currentMethod = value;
					this.ApplyAutoThresholds(this.currentMethod);
				}
			}
		}
		#endregion

		#region Input

		/// <summary>
		/// Held weakly so the view model does not keep the input alive.
		/// </summary>
		private WeakReference input;

		private object Input
		{
			get
			{
				return this.input != null ? this.input.Target : null;
			}
			set
			{
				if (value != this.Input)
				{
					this.input = value == null
								 	? null
								 	: new WeakReference(value);
					// Asks WPF to re-query CanExecute so the command's enabled state follows the
					// new input.
					CommandManager.InvalidateRequerySuggested();
				}
			}
		}

		#endregion Input
		#endregion Properties

		#region Methods
		/// <summary>
		/// Updates the view model.
		/// </summary>
		protected override void Update()
		{
			// Restores a selection if the view has lost its current item.
			if (this.AutoThresholdMethods.CurrentItem == null)
				this.AutoThresholdMethods.MoveCurrentToFirst();

			var function = this.FunctionViewModel.Function as Threshold;
			if (function != null)
			{
				// Only done when the parent function is a Threshold; otherwise Input keeps its
				// previous value.
				this.Input = this.FunctionViewModel.Inputs.FirstOrDefault();
			}
		}
		#endregion Methods

		#region EventHandler
		private void OnCurrentMethodChanged(object sender, EventArgs e)
		{
			// Re-queries first, so the command reflects the new selection even when the item is
			// not a MetadataListItem.
			CommandManager.InvalidateRequerySuggested();
			MetadataListItem selectedMethod = this.AutoThresholdMethods.CurrentItem as MetadataListItem;
			if (selectedMethod != null)
				this.CurrentMethod = selectedMethod.Value;
		}

		private void ApplyAutoThresholds(object parameter)
		{
			// Both the command and the selection path enter here, so the precondition is checked
			// again; it also ensures parameter is a ThresholdingMethod for the unboxing cast
			// below.
			if (!this.CanApplyAutoThresholds(parameter))
				return;

			var method = (ThresholdingMethod)parameter;
			var threshold = this.FunctionViewModel.Function as Threshold;
			if (threshold == null)
				return;
			this.IsCalculatingThresholds = true;
			// The threshold work runs on a thread-pool task so the UI stays responsive, and it
			// uses only the captured threshold and method.
			var task = System.Threading.Tasks.Task.Factory.StartNew(() =>
				{
					threshold.AssignAutoThresholds(method);
				});
			var job = ProgressJob.Create(task);
			job.Name = Localizer.Instance.GetString("ThresholdParametersControl_assignAutoThresholdsButtonSetThresholds", "Set Thresholds");
			job.Message = Localizer.Instance.GetString("ThresholdParametersControl_CalculatingThresholds", "Calculating thresholds...");
			ApplicationJobManager.Instance.Add(job);

			// The continuation runs however the task ended and is scheduled on the synchronization
			// context current at this call, so the bound properties change there; the panel is
			// re-enabled only after the parent has been told the function's values changed.
			task.ContinueWith(param0 =>
			{
				this.FunctionViewModel.OnFunctionPropertyValueChanged();
				this.IsCalculatingThresholds = false;
				ApplicationJobManager.Instance.Remove(job);
			}, System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
		}

		private bool CanApplyAutoThresholds(object parameter)
		{
			var function = this.FunctionViewModel.Function as Threshold;
			// False for a parameter that is not a ThresholdingMethod, such as null, when the
			// function is not a Threshold, or when it has no input.
			return parameter is ThresholdingMethod && function != null && function.Input != null;
		}
		#endregion EventHandler

	}
}
