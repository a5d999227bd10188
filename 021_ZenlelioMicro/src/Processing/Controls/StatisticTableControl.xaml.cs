/*
 * Lets the user tick any set of statistical operations for a StatisticTable function through a
 * ComboBox whose items are CheckBoxes. It keeps the ticks, the function's Operations flags and a
 * tooltip listing the ticked names in step. When the DataContext becomes a
 * StatisticTableViewModel, the control attaches to that view model's function and builds the
 * CheckBoxes inside the ComboBox found in FuncProperties; it builds them again on Loaded. A click
 * sets or clears one flag in Operations, and a PropertyChanged notification for Operations
 * re-ticks every box. Closing the drop-down refreshes the tooltip from the boxes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Processing.Controls
{
	/// <summary>
	/// Interaction logic for StatisticTableControl.xaml
	/// </summary>
	public partial class StatisticTableControl : ExtendedUserControl
	{
		#region Member

		/// <summary>
		/// holds the related StatisticTable function
		/// </summary>
		StatisticTable statisticTableFunc;

		/// <summary>
		/// holds the statistical ComboBox
		/// </summary>
		ComboBox statisticalOperationComboBox = null;

		/// <summary>
		/// holds the collection of all available statistical operations
		/// </summary>
		Zenlelio.Micro.MetadataListItemCollection statistics = new MetadataListItemCollection();

		#endregion

		#region Constructors

		public StatisticTableControl()
		{
			InitializeComponent();

				  
			// initialize the collection of available operations
			StatisticalParameters[] values = new StatisticalParameters[]	{
		StatisticalParameters.Min,
		StatisticalParameters.Max,
		StatisticalParameters.Mean,
		StatisticalParameters.Count,
		StatisticalParameters.Sum,
		StatisticalParameters.StdDev,
		StatisticalParameters.Range,
		StatisticalParameters.SumSquare,
		StatisticalParameters.Variance,
		StatisticalParameters.Quartile25,
		StatisticalParameters.Quartile50,
		StatisticalParameters.Quartile75,
		StatisticalParameters.Percentile10,
		StatisticalParameters.Percentile90,
		StatisticalParameters.Percentile1,
		StatisticalParameters.Percentile99,
		StatisticalParameters.Kurtosis,
		StatisticalParameters.Skewness,
			};

			// The display strings follow the same order as values. The CheckBoxes are created by
			// walking this collection, and the PropertyChanged handler indexes them by the same
			// position, so the two orders must stay aligned.
			statistics.AddItems(values
				, new string[] { 
					"@StatisticalParameters_minParam|minimum",  
					"@StatisticalParameters_maxParam|maximum",  
					"@StatisticalParameters_meanParam|mean", 
					"@StatisticalParameters_countParam|count", 
					"@StatisticalParameters_sumParam|sum", 
					"@StatisticalParameters_stdDevParam|stdDev", 
					"@StatisticalParameters_rangeParam|range", 
					"@StatisticalParameters_sumSquareParam|sumSquare", 
					"@StatisticalParameters_varianceParam|variance", 
					"@StatisticalParameters_quartile25Param|25quartile", 
					"@StatisticalParameters_quartile50Param|50quartile", 
					"@StatisticalParameters_quartile75Param|75quartile", 
					"@StatisticalParameters_percentile10Param|10percentile", 
					"@StatisticalParameters_percentile90Param|90percentile", 
					"@StatisticalParameters_percentile1Param|1percentile", 
					"@StatisticalParameters_percentile99Param|99percentile", 
					"@StatisticalParameters_kurtosisParam|kurtosis", 
					"@StatisticalParameters_skewnessParam|skewness" 
				});
		}

		/// <summary>
		/// Initializes the ComboBox with CheckBoxes
		/// </summary>
		void InitComboBoxCheckBoxes()
		{
			// FindName searches the name scope of FuncProperties, and nothing is built unless a
			// Grid named mainGrid is found. Every ComboBox among the grid's direct children is
			// rebuilt, and the last one is remembered for later syncing.
			object obj = FuncProperties.FindName("mainGrid");
			if (obj is Grid)
			{
				var mainGrid = (Grid)obj;

				// find the combobox in the Grid children
				foreach (UIElement elem in mainGrid.Children)
				{
					var comboBox = elem as ComboBox;
					if (comboBox != null)
					{
						statisticalOperationComboBox = comboBox;
						// register PopUp Closing handler
						comboBox.DropDownClosed -= operationsComboBox_DropDownClosed;
						comboBox.DropDownClosed += operationsComboBox_DropDownClosed;

						// initialize the CheckBoxes
						List<CheckBox> boxes = new List<CheckBox>();
						string tipContent = String.Empty;
						foreach (var m in statistics)
						{
							CheckBox cb = new CheckBox();

							cb.Content = m.Text;
							cb.Tag = (StatisticalParameters)m.Value;

							// A box is ticked only when all bits of its flag are set in
							// Operations. For example, with Operations = minParam | meanParam the
							// minimum and mean boxes are ticked, and the tooltip lists their texts
							// separated by ", ".
							if ((statisticTableFunc.Operations & (StatisticalParameters)m.Value) == (StatisticalParameters)m.Value)
							{
								cb.IsChecked = true;

								if (tipContent.Length > 0)
									tipContent += ", ";
								tipContent += m.Text;
							}

							boxes.Add(cb);
						}

						// clear combobox items
						comboBox.Items.Clear();

						// define apropriate bindings
						var src = new ObjectDataProvider();
						// DeferRefresh holds back the provider's query until the using block ends,
						// so Enum.GetValues runs once with the Operations enum type instead of
						// after each assignment.
						using (src.DeferRefresh())
						{
							src.ObjectType = typeof(System.Enum);
							src.MethodName = "GetValues";
							src.MethodParameters.Add(statisticTableFunc.Operations.GetType());
						}
						var binding = new Binding(statisticTableFunc.Operations.ToString());
						binding.Source = this.statisticTableFunc;
						binding.ValidatesOnExceptions = true;

						// Empty paths make the ComboBox show and select each item itself, and here
						// each item is a CheckBox.
						comboBox.DisplayMemberPath = String.Empty;
						comboBox.SelectedValuePath = String.Empty;

						BindingOperations.SetBinding(comboBox, Selector.SelectedItemProperty, binding);
						var itemsBinding = new Binding();
						itemsBinding.Source = src;
						BindingOperations.SetBinding(comboBox, ItemsControl.ItemsSourceProperty, itemsBinding);

						// Items was cleared above because WPF does not allow ItemsSource to be set
						// while Items holds items directly. The CheckBoxes become the items, which
						// the DropDownClosed handler relies on when it casts each item.
						comboBox.ItemsSource = boxes;

						foreach (var item in boxes)
						{
							// Each click writes that box's Tag flag back into the function.
							item.Click += checkBox_Click;
						}

						ToolTip tip = new ToolTip();
						tip.Content = tipContent;
						comboBox.ToolTip = tip;
					}
				}
			}
		}

		#endregion

		#region Event Handling Methods

		/// <summary>
		/// Popup was closed event occured.
		/// </summary>
		/// <remarks>
		/// Used to update combo box text according to selection.
		/// </remarks>
		void operationsComboBox_DropDownClosed(object sender, EventArgs e)
		{
			var comboBox = sender as ComboBox;

			// update ComboBox caption and ToolTip
			string tipContent = String.Empty;
			foreach (CheckBox item in comboBox.Items)
			{
				if (item.IsChecked == true)
				{
					if (tipContent.Length > 0)
						tipContent += ", ";
					tipContent += item.Content;
				}
			}
			// Clearing the selection and text keeps the closed ComboBox from showing one CheckBox
			// as if it were chosen; the summary of ticks appears only in the tooltip.
			comboBox.SelectedItem = null;
			comboBox.Text = String.Empty;
			ToolTip tip = new ToolTip();
			tip.Content = tipContent;
			comboBox.ToolTip = tip;
		}

		/// <summary>
		/// CheckBox was clicked event occured.
		/// </summary>
		/// <remarks>
		/// Used to process the CheckBox click event.
		/// </remarks>
		void checkBox_Click(object sender, RoutedEventArgs e)
		{
			if (statisticTableFunc == null)
				return;

			// remove PropertyChanged event handler to discard feedback
			this.statisticTableFunc.PropertyChanged -= statisticTableFunc_PropertyChanged;

			// update StatisticTableFunction
			CheckBox cb = sender as CheckBox;
			if (cb.IsChecked == true)
			{
				// OR adds the flag. For example, minParam becomes minParam | meanParam when the
				// mean box is ticked.
				statisticTableFunc.Operations |= (StatisticalParameters)cb.Tag;
			}
			else
			{
				// Subtracting the flag's value clears its bit when that bit is set. For example,
				// (minParam | meanParam) - meanParam leaves minParam.
				statisticTableFunc.Operations -= (StatisticalParameters)cb.Tag;
			}

			// reattach PropertyChanged event handler 
			this.statisticTableFunc.PropertyChanged += statisticTableFunc_PropertyChanged;
		}

		/// <summary>
		/// The UserControl's Datacontext was changed entry event occured.
		/// </summary>
		private void StatisticTableControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// The type must match StatisticTableViewModel exactly, so a derived view model or any
			// other DataContext leaves the current function attached.
			if ((this.DataContext != null) && (this.DataContext.GetType() == typeof(Processing.ViewModels.StatisticTableViewModel)))
			{
				Processing.ViewModels.StatisticTableViewModel VM = this.DataContext as Processing.ViewModels.StatisticTableViewModel;
				if (VM != null)
				{
					// The previous function is detached first so that its later changes no longer
					// re-tick this control's boxes.
					if (statisticTableFunc != null)
							statisticTableFunc.PropertyChanged -= statisticTableFunc_PropertyChanged;

					// reference related media processing function 
					this.statisticTableFunc = VM.Function as StatisticTable;
					this.statisticTableFunc.PropertyChanged += statisticTableFunc_PropertyChanged;
					// Building here covers a DataContext that arrives after the control has
					// loaded.
					InitComboBoxCheckBoxes();
				}
			}
		}

		/// <summary>
		/// A property changed event occured.
		/// </summary>
		private void statisticTableFunc_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName.Equals("Operations"))
			{
				if (statisticalOperationComboBox != null)
				{
					// The boxes list was built from statistics in the same order, so ItemIndex
					// points at the box for the current operation. Every box is set or cleared,
					// not only the changed ones.
					var boxes = statisticalOperationComboBox.ItemsSource as List<CheckBox>;
					string tipContent = String.Empty;

					int ItemIndex = 0;
					foreach (var m in statistics)
					{
						if ((statisticTableFunc.Operations & (StatisticalParameters)m.Value) == (StatisticalParameters)m.Value)
						{
							boxes[ItemIndex].IsChecked = true;

							if (tipContent.Length > 0)
								tipContent += ", ";
							tipContent += m.Text;
						}
						else
						{
							boxes[ItemIndex].IsChecked = false;
						}
						ItemIndex++;
					}

					ToolTip tip = new ToolTip();
					tip.Content = tipContent;
					statisticalOperationComboBox.ToolTip = tip;
				}
			}

		}

		/// <summary>
		/// The UserControl was added to visual tree.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void StatisticTableControl_Loaded(object sender, RoutedEventArgs e)
		{
			// Rebuilds the boxes when the control enters the visual tree, in addition to the
			// rebuild on a DataContext change.
			if (statisticTableFunc != null)
				InitComboBoxCheckBoxes();
		}

		#endregion

	}
}
