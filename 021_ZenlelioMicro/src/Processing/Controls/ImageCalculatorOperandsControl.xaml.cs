/*
 * Lists the view model's operator descriptions with each row's name and parameter count, and shows
 * a row's description when that row is selected. Double-clicking a row sets SelectedOperand, which
 * raises SelectedOperandChanged so the host can read the picked name.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Data;

using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Processing.ViewModels;

namespace Zenlelio.Micro.Processing.Controls
{
    public partial class ImageCalculatorOperandsControl 
    {
		#region // Private Member
		#region :::: Control-Referenzen::::
		#endregion

		#region  :::: Andere Objekt-Referenzen ::::
		private ImageCalculatorViewModel imageCalculatorViewModel = null;
		#endregion

		#region  :::: Andere Attribute ::::
		/// <summary>
		/// Holds the name from the last double-clicked row and is null until a row is
		/// double-clicked.
		/// </summary>
		private string selectedOperand = null;
		#endregion
		#endregion

        #region :::: Constructors :::::::::::::::::::::::::::::::::::::
        public ImageCalculatorOperandsControl()
        {
            InitializeComponent();
        }
        #endregion

		#region // Public Events
		public event EventHandler SelectedOperandChanged;

		#endregion

        #region// public properties
		public string SelectedOperand
		{
			get
			{
				return selectedOperand;
			}
			// Raises the event on every set, even when the name is the same, so each double-click
			// counts as a new pick.
			private set
			{
				selectedOperand = value;
				if (SelectedOperandChanged != null)
				{
					SelectedOperandChanged(this, new EventArgs());
				}
			}
		}
        #endregion

		#region // Event Handler:
		#region  :::: Selber feuernd :::
		#endregion

		#region :::: KeyEvents ::::
		#endregion

		#region -=( Eigene Controls )=-
		#region :::: Gemeinsame Events ::::

		protected void OperandsDoubleClick(object sender, MouseButtonEventArgs e)
		{ 
			// The sender is the row container from the item style's event setter, and its
			// DataContext is that row's CalcOperatorDescription.
			var control = sender as ListViewItem;
			var selectedItem = control.DataContext as CalcOperatorDescription;
			SelectedOperand = selectedItem.Name;
		}

		private void ImageCalculatorOperandsControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{

			if (DataContext != null && DataContext.GetType() == typeof(ImageCalculatorViewModel))
			{
				imageCalculatorViewModel = DataContext as ImageCalculatorViewModel;
				if (imageCalculatorViewModel != null)
				{
					this.operandsListView.ItemsSource = imageCalculatorViewModel.OperatorDescriptionList;
					this.operandsListView.SelectionChanged += OperandsListView_SelectionChanged;

					// Columns are matched by position in the order the markup declares them: the
					// first shows Name and the second shows ParamCount.
					GridView gridView = this.operandsListView.View as GridView;

					GridViewColumn nameColumn = gridView.Columns[0];
 					nameColumn.DisplayMemberBinding = new Binding("Name");

					GridViewColumn paramCountColumn = gridView.Columns[1];
					paramCountColumn.DisplayMemberBinding = new Binding("ParamCount");
				}
			}
		}

		private void OperandsListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (imageCalculatorViewModel != null && this.operandsListView.SelectedIndex >= 0)
			{
				// SelectedIndex maps straight into OperatorDescriptionList because that same list
				// is the ItemsSource.
				this.descriptionText.Text = imageCalculatorViewModel.OperatorDescriptionList[this.operandsListView.SelectedIndex].Description;
			}
		}
		#endregion
		#endregion
		#endregion

	}
}
