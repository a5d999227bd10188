/*
 * Shows the tree of processing functions and keeps its selection in step with the view model's
 * SelectedFunctionTreeItem in both directions. The constructor binds the dependency property
 * two-way to the DataContext. A change coming from the view model reaches FunctionTreeItemChanged,
 * which selects the item in the tree. A user selection in the tree reaches
 * TreeView_SelectedItemChanged, which writes only leaf items back. Both paths compare the current
 * values first, so they do not keep feeding each other. The same file also holds the converters
 * used by the batch screens: consistency state to traffic light colour, selected item to batch
 * item, and full path to file name.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Processing.ViewModels;
using Zenlelio.Micro.Reflection;
using System.Globalization;
using Zenlelio.Micro.Resources;

namespace Zenlelio.Micro.Processing.Controls
{
    /// <summary>
    /// Control that displays function selection panel in CenterScreenControl
    /// </summary>
    [SupportsAdvancedMode(true)]
    public partial class BatchProcessingFunctionControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BatchProcessingFunctionControl"/> class.
        /// </summary>
        public BatchProcessingFunctionControl()
        {
            InitializeComponent();
            // The binding has no explicit Source, so it resolves against whichever DataContext the
            // control inherits. TwoWay mode lets a selection made in the tree flow back to the
            // view model.
            var binding = new Binding("SelectedFunctionTreeItem") { Mode = BindingMode.TwoWay };
            SetBinding(SelectedFunctionTreeItemProperty,binding);
        }

        #region ImagingFunctionTreeItem Property

        /// <summary>
        /// DP to store SelectedFunctionTreeItem
        /// </summary>
        public static readonly DependencyProperty SelectedFunctionTreeItemProperty =
            DependencyProperty.Register("SelectedFunctionTreeItem", typeof(FunctionTreeItem),
                                        typeof(BatchProcessingFunctionControl),
                                        new UIPropertyMetadata(FunctionTreeItemChanged));

        /// <summary>
        /// Gets or sets the selected ImagingFunctionTreeItem
        /// </summary>
        /// <value>ImagingFunctionTreeItem </value>
        public FunctionTreeItem SelectedFunctionTreeItem
        {
            // The value is either null or a FunctionTreeItem, and the cast throws for any other
            // type.
            get { return (FunctionTreeItem)GetValue(SelectedFunctionTreeItemProperty); }
            set { SetValue(SelectedFunctionTreeItemProperty, value); }
        }

        /// <summary>
        /// Function ImagingFunctionTreeItem changed event
        /// </summary>
        private static void FunctionTreeItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // This callback runs for every change, whether it comes from the binding or from a
            // tree selection, because both go through the dependency property.
            var control = (BatchProcessingFunctionControl)d;
            // When the change came from the tree itself, the tree already shows the item, so it is
            // not selected again. This keeps the two directions from repeatedly triggering each
            // other.
            if (control.processingTreeView.SelectedItem != e.NewValue)
            {
                // The tree is selected through TreeViewHelper rather than directly, because
                // TreeView.SelectedItem is read-only.
                TreeViewHelper.SelectItem(control.processingTreeView, e.NewValue);
            }
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// Selected Item changed event
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedPropertyChangedEventArgs<System.Object>" /> instance containing the event data.</param>
        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Non-tree senders and selections that are not FunctionTreeItem objects are ignored,
            // so the bound value stays as it was.
            var treeView = sender as TreeView;
            if (treeView == null)
            {
                return;
            }
            var item = treeView.SelectedItem as FunctionTreeItem;
            if (item == null)
            {
                return;
            }

            // Items with children are group nodes. Selecting one leaves SelectedFunctionTreeItem
            // unchanged, so only leaf functions ever reach the view model.
            if (item.Count > 0)
            {
                return;
            }
            // Writing the property pushes the item to the view model through the TwoWay binding
            // and then triggers FunctionTreeItemChanged. There the equality check skips selecting
            // the item again.
            SelectedFunctionTreeItem = item;
        }

        /// <summary>
        /// Handles the Loaded event of the ProcessingTreeView control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void ProcessingTreeView_Loaded(object sender, RoutedEventArgs e)
        {
            // The sender is assumed to be a TreeView, and a different sender would cause a
            // NullReferenceException on the next line.
            var tree = sender as TreeView;
            // The selection is applied again when the tree loads, so the tree shows the bound
            // value even if it was set before the tree was loaded.
            if (tree.SelectedItem != SelectedFunctionTreeItem)
                TreeViewHelper.SelectItem(tree, SelectedFunctionTreeItem);
        }

        #endregion Event Handling
    }
}

#region Converters



namespace Zenlelio.Micro.Processing.Windows
{
    /// <summary>
    /// Converts a BatchProcessingParameterState to a traffic light color
    /// </summary>
    public class ConsistencyStateToTrafficColor : global::System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Converts a state to traffic light color
        /// </summary>
        /// <param name="value">The state to be converted</param>
        /// <param name="targetType">Traffic Color</param>
        /// <param name="parameter">The converter posibility</param>
        /// <param name="culture">The culture</param>
        /// <returns>Traffic light color</returns>
        public object Convert(object value, global::System.Type targetType, object parameter, global::System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed BatchProcessingParameterConsistencyState. Null or any
            // other type makes this unboxing cast throw.
            Zenlelio.Micro.Processing.ViewModels.BatchProcessingParameterConsistencyState inputState = (Zenlelio.Micro.Processing.ViewModels.BatchProcessingParameterConsistencyState) value;
            // Ok maps to Green and Inconsistent maps to Red. Every other state, including any
            // added to the enum later, falls through to Amber.
            switch (inputState)
            {
                case Zenlelio.Micro.Processing.ViewModels.BatchProcessingParameterConsistencyState.Ok:
                    return Zenlelio.Micro.Resources.Icons.TrafficLightColor.Green;
                case Zenlelio.Micro.Processing.ViewModels.BatchProcessingParameterConsistencyState.Inconsistent:
                    return Zenlelio.Micro.Resources.Icons.TrafficLightColor.Red;
                default:
                    return Zenlelio.Micro.Resources.Icons.TrafficLightColor.Yellow;
            }
        }


        /// <summary>
        /// Converts the back.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">The target type.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        /// <exception cref="System.NotSupportedException"></exception>
        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // The colour is display-only, so the binding must be one-way.
            throw new System.NotSupportedException();
        }
    }


    /// <summary>
    /// Converter that converts the selected item to an IBatchProcessingItem
    /// </summary>
    public class SelectedItemToBatchProcessing : global::System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Converts the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // The value passes through unchanged if it is an IBatchProcessingItem. Anything else,
            // such as a tree item of another type, becomes null.
            return value as Zenlelio.Micro.Processing.ViewModels.IBatchProcessingItem;
        }

        /// <summary>
        /// Converts the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // The reverse direction applies the same filter, so the source only ever receives an
            // IBatchProcessingItem or null.
            return value as Zenlelio.Micro.Processing.ViewModels.IBatchProcessingItem;
        }
    }


    /// <summary>
    /// Converter that converts the input paths to filenames
    /// </summary>
    [ValueConversion(typeof(string), typeof(string))]
    public class StringToFileNameConverter : Zenlelio.Micro.CoreControls.Converters.ForwardOnlyConverterBase
    {
        /// <summary>
        /// Converts the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        public override object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // A null value stays null, so the bound text shows nothing.
            if (value == null)
            {
                return null;
            }
            var valueStr = value as string;
            if (valueStr != null)
            {
                // Only the part after the last directory separator is kept, for example
                // "C:\data\scan01.tif" gives "scan01.tif".
                return global::System.IO.Path.GetFileName(valueStr);
            }
            // Values that are not strings are shown by their ToString text, with no path handling.
            return value.ToString();
        }
    }
    #endregion Converters
}
