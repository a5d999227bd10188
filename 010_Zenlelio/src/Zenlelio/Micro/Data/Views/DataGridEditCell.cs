/*
 * A one-cell grid editor: Initialize wires events, styles the box from the grid's view model and
 * calls SetValue, which reads the cell's value from the data table and formats it with the
 * column's rounding and separators. As the user types, TextChanged checks the text against the
 * column's data type and shows an error tooltip with a red border. Enter, Tab and losing focus
 * write valid text back through SetNewValue, while Escape restores the stored value. Enter, Escape
 * and focus loss detach the handlers, so an editing session ends once.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Zenlelio.Micro.Application;

namespace Zenlelio.Micro.Data.Views
{
    public class DataGridEditCell : TextBox
    {
        /// <summary>
        /// Shown in the error tooltip for any rejected text, whatever the column's data type.
        /// </summary>
        private string errorMessage = "Only number characters are allowed !";
        private DataGridViewModel dataGridViewModel;
        private int columnIndex;
        private string columnName;
        private int rowIndex;
        /// <summary>
        /// Set by SetValue; IsTextAllowed parses against double and int and accepts any text for
        /// other types.
        /// </summary>
        private Type dataType;
        /// <summary>
        /// Decides read-only state, border, brushes and whether EndTextInput writes back.
        /// </summary>
        private bool editable;

        /// <summary>
        /// Created lazily and reused; while open it marks the text as invalid, which UpdateBrushes
        /// reads to paint a red border.
        /// </summary>
        private ToolTip textBoxToolTip;

        /// <summary>
        /// Gets or sets the name of te column for this cell.
        /// </summary>
        public string ColumnName
        {
            get
            {
                return columnName;
            }
            set
            {
                columnName = value;
            }
        }

        /// <summary>
        /// Contains the index of the row for this cell.
        /// </summary>
        public int RowIndex
        {
            get
            {
                return rowIndex;
            }
            set
            {
                rowIndex = value;
            }
        }

        /// <summary>
        /// Initializes the cell.
        /// </summary>
        /// <param name="dataGridViewModel">ViewModel of the DataGrid.</param>
        /// <param name="columnIndex">Index of the column of this cell.</param>
        /// <param name="rowIndex">Index of the row of this cell.</param>
        /// <param name="editable">Editable flag.</param>
        public void Initialize(DataGridViewModel dataGridViewModel, int columnIndex, int rowIndex, bool editable)
        {
            this.dataGridViewModel = dataGridViewModel;
            // Removing before adding keeps a single subscription when Initialize runs again on the
            // same view model.
            this.dataGridViewModel.PropertyChanged -= new PropertyChangedEventHandler(DataGridViewModel_PropertyChanged);
            this.dataGridViewModel.PropertyChanged += new PropertyChangedEventHandler(DataGridViewModel_PropertyChanged);
            this.editable = editable;

            FontSize = dataGridViewModel.FontSize;

            FontFamily = new FontFamily(ApplicationOptions.FontFamily);

            VerticalContentAlignment = VerticalAlignment.Center;

            TextChanged += new TextChangedEventHandler(DataGridEditCell_TextChanged);

            // Read-only cells get no border and no focus-loss handler, so they never commit a
            // value.
            if (!editable)
            {
                IsReadOnly = true;
                BorderThickness = new Thickness(0);
            }
            else
            {
                IsReadOnly = false;
                BorderThickness = new Thickness(1);

                Focusable = true;
                LostFocus -= TextBox_LostFocus;
                LostFocus += TextBox_LostFocus;
                Loaded -= new RoutedEventHandler(DataGridEditCell_Loaded);
                Loaded += new RoutedEventHandler(DataGridEditCell_Loaded);
            }
            Focus();

            UpdateBrushes();

            // editable is already stored here, so SetValue selects all text for editable cells.
            SetValue(columnIndex, rowIndex);

            Focus();

            // Set up a context menu with only a the copy command
            ContextMenu contextMenu = new ContextMenu();
            MenuItem copyMenu = new MenuItem();
            copyMenu.Header = "Copy";
            copyMenu.Command = ApplicationCommands.Copy;
            contextMenu.Items.Add(copyMenu);
            // This menu replaces the TextBox's default one, so only Copy is offered.
            ContextMenu = contextMenu;
        }

        /// <summary>
        /// Reads and formats the value at the given position and stores the indexes that the key
        /// handlers and EndTextInput use to read and write the same cell.
        /// </summary>
        public void SetValue(int columnIndex, int rowIndex)
        {
            columnName = dataGridViewModel.DataTableAccessView.GetColumnKeys()[columnIndex];
            DataTableColumnView dataTableColumnView = dataGridViewModel.DataTableConfigView.Columns[columnName];
            // The invariant format is read-only, so a clone is changed; e.g. Round 2, decimal
            // separator ',' and thousands separator '.' render 1234.5 as '1.234,50'.
            NumberFormatInfo numberFormatInfo = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
            numberFormatInfo.NumberDecimalDigits = dataTableColumnView.Round;
            numberFormatInfo.NumberDecimalSeparator = dataTableColumnView.DecimalSeparator;
            numberFormatInfo.NumberGroupSeparator = dataTableColumnView.ThousandsSeparator;
            dataType = dataGridViewModel.DataTableConfigView.Columns[columnName].DataType;
            // Initialize all parameters
            this.columnIndex = columnIndex;
            this.rowIndex = rowIndex;
            Width = dataGridViewModel.GetColumnWidth(columnName);
            Height = dataGridViewModel.GetRowHeight(rowIndex);
            HorizontalAlignment horizontalAlignment = dataGridViewModel.DataTableConfigView.Columns[columnName].Justification;

            // Read the value from the data table.
            object value = dataGridViewModel.DataTableAccessView.GetValue(rowIndex, columnIndex);

            // Correct display of double values, TFS 4061
            string valueAsString;
            try
            {
                if (Convert.IsDBNull(value))
                {
                    valueAsString = string.Empty;
                }
                else
                {
                    Type valueType = value.GetType();
                    // Only double and int get the 'n' format; other values use their own ToString,
                    // and database nulls show as an empty cell.
                    if (valueType == typeof(double) || valueType == typeof(int))
                    {
                        double doubleValue = Convert.ToDouble(value);
                        if (valueType == typeof(int))
                        {
                            // Integers never show decimals, whatever Round says: 1234 becomes
                            // '1.234' with a '.' thousands separator.
                            numberFormatInfo.NumberDecimalDigits = 0;
                        }
                        valueAsString = doubleValue.ToString("n", numberFormatInfo);
                    }
                    else
                    {
                        valueAsString = value.ToString();
                    }
                }
            }
            catch (Exception)
            {
                // A formatting failure, such as a null separator that NumberFormatInfo rejects,
                // leaves the cell empty instead of throwing.
                valueAsString = string.Empty;
            }

            Text = valueAsString;

            // Set the horizontal alignment of the Cell control.
            if (horizontalAlignment == HorizontalAlignment.Left)
            {
                TextAlignment = TextAlignment.Left;
            }
            else if (horizontalAlignment == HorizontalAlignment.Center)
            {
                TextAlignment = TextAlignment.Center;
            }
            else if (horizontalAlignment == HorizontalAlignment.Right)
            {
                TextAlignment = TextAlignment.Right;
            }
            else if (horizontalAlignment == HorizontalAlignment.Stretch)
            {
                // Stretch has no text equivalent, so it maps to justified text.
                TextAlignment = TextAlignment.Justify;
            }
            if (editable)
            {
                // Selecting all lets the first keystroke replace the shown value.
                SelectAll();
            }
        }

        /// <summary>
        /// Key down handling.
        /// Handles editing keys
        /// </summary>
        /// <param name="e">Event data.</param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Detaching first keeps the restored text from being validated and the coming
                // focus loss from committing it.
                LostFocus -= TextBox_LostFocus;
                TextChanged -= DataGridEditCell_TextChanged;
                // Recall Text input 
                Text = dataGridViewModel.DataTableAccessView.GetValue(rowIndex, columnIndex).ToString();
                // Focusable false ends this cell's editing, as EndTextInput does on Enter.
                Focusable = false;
                // Don´t handle the escape key : bubble this one now to the parent control
                // in oder to close the SemanticEditor
                e.Handled = false;
            }
            else if (e.Key == Key.Return)
            {
                // Detached as for Escape, so the commit below runs once and isn't repeated on
                // focus loss.
                LostFocus -= TextBox_LostFocus;
                TextChanged -= DataGridEditCell_TextChanged;
                if (textBoxToolTip != null)
                {
                    textBoxToolTip.IsOpen = false;
                }
                EndTextInput();
                // Don´t handle the Enter key : bubble this one now to the parent control
                // in oder to close the SemanticEditor and to start a measurement
                e.Handled = false;
            }
            else if (e.Key == Key.Tab)
            {
                // Tab commits valid text in editable cells but keeps the handlers attached and
                // leaves the key unhandled.
                if (editable && IsTextAllowed())
                {
                    dataGridViewModel.SetNewValue(rowIndex, columnIndex, GetTextToCommit());
                }
            }
            // handle up / down / left / right keys
            else if (e.Key == Key.Left || e.Key == Key.Up || e.Key == Key.Right || e.Key == Key.Down)
            {
                // Marking arrow keys handled stops them bubbling to parent controls.
                e.Handled = true;
            }
            else if (e.Key == Key.Decimal)
            {
                // The keypad decimal key inserts the current culture's separator at the caret,
                // replacing any selection as a typed character does, then puts the caret after
                // it; e.g. '12' with caret 1 becomes '1.2' with caret 2 in en-US.
                TextBox textBox = e.Source as TextBox;
                int caretIndex = textBox.CaretIndex;
                string separator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                Text = Text.Remove(caretIndex, textBox.SelectionLength).Insert(caretIndex, separator);
                e.Handled = true;
                textBox.CaretIndex = caretIndex + separator.Length;
            }
        }

        // Shows an error tooltip when the text does not match the data type of the column
        private void DataGridEditCell_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Invalid text opens the tooltip and repaints, turning the border red since
            // UpdateBrushes checks for an open tooltip.
            if (!IsTextAllowed())
            {
                if (textBoxToolTip == null)
                {
                    textBoxToolTip = new ToolTip();
                    this.ToolTip = textBoxToolTip;
                    textBoxToolTip.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                    textBoxToolTip.PlacementTarget = this;
                }

                textBoxToolTip.IsOpen = true;
                textBoxToolTip.Content = errorMessage;
            }
            else
            {
                if (textBoxToolTip != null)
                {
                    textBoxToolTip.IsOpen = false;
                }
            }

            UpdateBrushes();
        }

        /// <summary>
        /// Each branch returns on the first pass, so empty text is always allowed and other text is
        /// parsed whole: double columns use double.TryParse in the current culture, int columns use
        /// int.TryParse allowing the column's thousands separator, so '12' passes, and other types
        /// accept anything.
        /// </summary>
        private bool IsTextAllowed()
        {
            char[] txt = Text.ToCharArray();

            for (int i = 0; i < txt.Length; i++)
            {
                if (dataType == typeof(double))
                {
                    double result;
                    bool test = double.TryParse(Text, out result);
                    if (test == true)
                    {
                        return true;
                    }
                    return false;
                }
                if (dataType == typeof(int))
                {
                    int result;
                    NumberFormatInfo intFormat = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
                    string groupSeparator = dataGridViewModel.DataTableConfigView.Columns[columnName].ThousandsSeparator;
                    if (!string.IsNullOrEmpty(groupSeparator))
                    {
                        intFormat.NumberGroupSeparator = groupSeparator;
                    }
                    bool test = int.TryParse(Text, NumberStyles.Integer | NumberStyles.AllowThousands, intFormat, out result);
                    if (test == true)
                    {
                        return true;
                    }
                    return false;
                }

                return true;
            }
            return true;
        }

        /// <summary>
        /// Writes back only editable, valid text and drops invalid text; Focusable is cleared
        /// either way, ending the edit.
        /// </summary>
        private void EndTextInput()
        {
            if (editable)
            {
                if (IsTextAllowed())
                {
                    dataGridViewModel.SetNewValue(rowIndex, columnIndex, GetTextToCommit());
                }
            }
            Focusable = false;
        }

        /// <summary>
        /// Int columns show the column's thousands separator, which IsTextAllowed accepts but the
        /// data table cannot parse, so it is removed before the text is written back.
        /// </summary>
        private string GetTextToCommit()
        {
            string groupSeparator = dataGridViewModel.DataTableConfigView.Columns[columnName].ThousandsSeparator;
            if (dataType == typeof(int) && !string.IsNullOrEmpty(groupSeparator))
            {
                return Text.Replace(groupSeparator, string.Empty);
            }
            return Text;
        }

        /// <summary>
        /// Runs once when the cell is loaded: editable cells take keyboard focus and get their
        /// tooltip early, which TextBox_LostFocus relies on when it closes it.
        /// </summary>
        private void DataGridEditCell_Loaded(object sender, RoutedEventArgs e)
        {
            Focus();
            if (editable)
            {
                Keyboard.Focus(sender as TextBox);
                if (textBoxToolTip == null)
                {
                    textBoxToolTip = new ToolTip();
                    this.ToolTip = textBoxToolTip;
                    textBoxToolTip.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                    textBoxToolTip.PlacementTarget = this;
                }
            }

            Loaded -= new RoutedEventHandler(DataGridEditCell_Loaded);
        }

        /// <summary>
        /// Leaving the cell commits through EndTextInput and detaches both handlers, so later text
        /// changes or focus loss do nothing.
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            textBoxToolTip.IsOpen = false;
            EndTextInput();
            TextChanged -= DataGridEditCell_TextChanged;
            LostFocus -= TextBox_LostFocus;
        }

        private void DataGridViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("UpdateBrushes"))
            {
                UpdateBrushes();
            }
        }

        private void UpdateBrushes()
        {
            // Brushes come from application resources keyed by edit state; FindResource throws for
            // an absent key, and a resource that is not a SolidColorBrush yields null.
            if (!editable)
            {
                BorderBrush = System.Windows.Application.Current.FindResource("DataGrid_StandardList_SelectedText_Layer5_Case1") as SolidColorBrush;
                Background = System.Windows.Application.Current.FindResource("DataGrid_StandardList_SelectedText_Layer4_Case1") as SolidColorBrush;
                Foreground = System.Windows.Application.Current.FindResource("DataGrid_StandardList_SelectedText_Text_Case1") as SolidColorBrush;
            }
            else
            {
                BorderBrush = System.Windows.Application.Current.FindResource("DataGrid_StandardList_EditCell_Layer5_Case1") as SolidColorBrush;
                Background = System.Windows.Application.Current.FindResource("DataGrid_StandardList_EditCell_Layer4_Case1") as SolidColorBrush;
                Foreground = System.Windows.Application.Current.FindResource("DataGrid_StandardList_EditCell_Text_Case1") as SolidColorBrush;

                // An open tooltip means the text failed validation, so the border turns red and
                // layout is updated at once.
                if (textBoxToolTip != null && textBoxToolTip.IsOpen)
                {
                    BorderBrush = Brushes.Red;
                    Console.WriteLine("Red");
                    UpdateLayout ();
                }
            }
        } 
    }
}
