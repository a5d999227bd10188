/*
 * Lets the user build a filter expression as text. A list of the table's column captions and a
 * grid of operator buttons each put a token into the text box, either at the caret or in place of
 * the selected text, and the user may also type freely. The owner sets Table and FilterExpression
 * before the control loads; the Loaded handler then copies the expression into the text box and
 * fills the column list. Edits stay in the text box until OK, which copies the text back to
 * FilterExpression and raises OnButtonClick with IsOK set to true.
 */
namespace Zenlelio.Micro.Processing.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Data;
    using System.Data.Common;
    using Zenlelio.Micro;
    using Zenlelio.Micro.Data;
    using Zenlelio.Micro.CoreControls;
    using System.Windows.Input;

    public partial class FilterExpressionControl : ExtendedUserControl
    {
        /// <summary>
        /// Source of the column captions; may be null, in which case the column list stays empty.
        /// </summary>
        private TableDocument table;
        /// <summary>
        /// Holds the initial expression until OK is pressed; typing in the text box does not change
        /// it before then.
        /// </summary>
        private string filterExpression;

        public FilterExpressionControl()
        {
            InitializeComponent();
        }

        public TableDocument Table
        {
            get { return this.table; }
            set { this.table = value; }
        }

        public string FilterExpression
        {
            get { return this.filterExpression; }
            set { this.filterExpression = value; }
        }

        #region controls gui

        /// <summary>
        /// Runs when the control enters the visual tree, so Table and FilterExpression must already
        /// be set; values assigned after loading are not shown.
        /// </summary>
        private void Control_Loaded(object sender, RoutedEventArgs e)
        {
            this.filterStringText.Text = this.filterExpression;
            this.InitColumnList();
        }

        void FinishBtn_Click(object sender, RoutedEventArgs e)
        {
            // The edited text becomes the result only here; no other path writes the text box back
            // to the field.
            this.filterExpression = this.filterStringText.Text;

            FilterExpressionControlEventArgs arg = new FilterExpressionControlEventArgs(true);

            // The argument is always created with true, so a listener such as
            // FilterExpressionWindow treats every raise of this event as confirmation.
            this.OnButtonClick(this, arg);
        }

        /// <summary>
        /// Inserts the keyword with a trailing space, and also with a leading space unless the
        /// caret is at the very start, then moves the caret just past it; the OR, NOT, CONTAINS, BW
        /// and EW handlers follow the same pattern.
        /// </summary>
        void AndBtn_Click(object sender, RoutedEventArgs e)
        {
            string tmpl = this.filterStringText.Text;
            int position = this.filterStringText.SelectionStart;
            int length = this.filterStringText.SelectionLength;

            if (position == 0 && length == 0)
            {
                this.filterStringText.Text = tmpl.Insert(position, "AND ");
            }
            else if (position != 0 && length == 0)
            {
                this.filterStringText.Text = tmpl.Insert(position, " AND ");
            }
            else if (length > 0)
            {
                this.filterStringText.Text = tmpl.Remove(position, length).Insert(position, "AND ");
            }

            // Searches for the keyword from the old caret position and skips its three letters
            // plus the following space. Example: text "A" with the caret at 1 becomes "A AND ";
            // IndexOf finds AND at 2, so the caret goes to 6, the end of the text.
            this.filterStringText.SelectionStart = this.filterStringText.Text.IndexOf("AND", position) + 4;
            this.filterStringText.Focus();
        }

        void OrBtn_Click(object sender, RoutedEventArgs e)
        {
            string tmpl = this.filterStringText.Text;
            int position = this.filterStringText.SelectionStart;
            int length = this.filterStringText.SelectionLength;

            if (position == 0 && length == 0)
            {
                this.filterStringText.Text = tmpl.Insert(position, "OR ");
            }
            else if (position != 0 && length == 0)
            {
                this.filterStringText.Text = tmpl.Insert(position, " OR ");
            }
            else if (length > 0)
            {
                this.filterStringText.Text = tmpl.Remove(position, length).Insert(position, "OR ");
            }
            // Skips the two letters and the space after OR. For an empty text, "OR " gives IndexOf
            // 0 and a caret at 3.
            this.filterStringText.SelectionStart = this.filterStringText.Text.IndexOf("OR", position) + 3;
            this.filterStringText.Focus();
        }

        void NotBtn_Click(object sender, RoutedEventArgs e)
        {
            string tmpl = this.filterStringText.Text;
            int position = this.filterStringText.SelectionStart;
            int length = this.filterStringText.SelectionLength;

            if (position == 0 && length == 0)
            {
                this.filterStringText.Text = tmpl.Insert(position, "NOT ");
            }
            else if (position != 0 && length == 0)
            {
                this.filterStringText.Text = tmpl.Insert(position, " NOT ");
            }
            else if (length > 0)
            {
                this.filterStringText.Text = tmpl.Remove(position, length).Insert(position, "NOT ");
            }
            // Skips NOT and its trailing space, as for AND.
            this.filterStringText.SelectionStart = this.filterStringText.Text.IndexOf("NOT", position) + 4;
            this.filterStringText.Focus();
        }

        /// <summary>
        /// Inserts CONTAINS followed by an empty pair of quotes that will receive the search text.
        /// </summary>
        void ContainsBtn_Click(object sender, RoutedEventArgs e)
        {
            string tmpl = this.filterStringText.Text;
            int position = this.filterStringText.SelectionStart;
            int length = this.filterStringText.SelectionLength;

            if (position == 0 && length == 0)
            {
                this.filterStringText.Text = tmpl.Insert(position, "CONTAINS \"\"");
            }
            else if (position != 0 && length == 0)
            {
                this.filterStringText.Text = tmpl.Insert(position, " CONTAINS \"\"");
            }
            else if (length > 0)
            {
                this.filterStringText.Text = tmpl.Remove(position, length).Insert(position, "CONTAINS \"\"");
            }

            // "CONTAINS \"" is ten characters long, so the caret lands between the two quotes.
            // Example: an empty text becomes CONTAINS "" (11 characters), IndexOf returns 0 and
            // the caret is set to 10.
            this.filterStringText.SelectionStart = this.filterStringText.Text.IndexOf("CONTAINS \"", position) + 10;
            this.filterStringText.Focus();
        }

        /// <summary>
        /// Same pattern as ContainsBtn_Click with the BW keyword. BW, the space and the opening
        /// quote make four characters, so the caret ends between the quotes.
        /// </summary>
        void BWBtn_Click(object sender, RoutedEventArgs e)
        {
            string tmpl = this.filterStringText.Text;
            int position = this.filterStringText.SelectionStart;
            int length = this.filterStringText.SelectionLength;

            if (position == 0 && length == 0)
            {
                this.filterStringText.Text = tmpl.Insert(position, "BW \"\"");
            }
            else if (position != 0 && length == 0)
            {
                this.filterStringText.Text = tmpl.Insert(position, " BW \"\"");
            }
            else if (length > 0)
            {
                this.filterStringText.Text = tmpl.Remove(position, length).Insert(position, "BW \"\"");
            }

            this.filterStringText.SelectionStart = this.filterStringText.Text.IndexOf("BW \"", position) + 4;
            this.filterStringText.Focus();
        }

        /// <summary>
        /// Like BWBtn_Click, with EW; the offset 4 again places the caret inside the quotes.
        /// </summary>
        void EWBtn_Click(object sender, RoutedEventArgs e)
        {
            string tmpl = this.filterStringText.Text;
            int position = this.filterStringText.SelectionStart;
            int length = this.filterStringText.SelectionLength;

            if (position == 0 && length == 0)
            {
                this.filterStringText.Text = tmpl.Insert(position, "EW \"\"");
            }
            else if (position != 0 && length == 0)
            {
                this.filterStringText.Text = tmpl.Insert(position, " EW \"\"");
            }
            else if (length > 0)
            {
                this.filterStringText.Text = tmpl.Remove(position, length).Insert(position, "EW \"\"");
            }

            this.filterStringText.SelectionStart = this.filterStringText.Text.IndexOf("EW \"", position) + 4;
            this.filterStringText.Focus();
        }

        /// <summary>
        /// The comparison and parenthesis buttons all go through InsertOperator, which adds no
        /// spaces around the token.
        /// </summary>
        void LessBtn_Click(object sender, RoutedEventArgs e)
        {
            this.InsertOperator("<");
        }

        void GreatBtn_Click(object sender, RoutedEventArgs e)
        {
            this.InsertOperator(">");
        }

        void LessEqualBtn_Click(object sender, RoutedEventArgs e)
        {
            this.InsertOperator("<=");
        }

        void GreatEqualBtn_Click(object sender, RoutedEventArgs e)
        {
            this.InsertOperator(">=");
        }

        void EqualBtn_Click(object sender, RoutedEventArgs e)
        {
            this.InsertOperator("==");
        }

        void InequalBtn_Click(object sender, RoutedEventArgs e)
        {
            this.InsertOperator("!=");
        }

        void QuotBtn_Click(object sender, RoutedEventArgs e)
        {
            this.InsertOperator("(");
        }

        void QuotBtn2_Click(object sender, RoutedEventArgs e)
        {
            this.InsertOperator(")");
        }

        /// <summary>
        /// Shared by the comparison buttons, the parenthesis buttons and the column list. The token
        /// goes in at the caret with no surrounding spaces, or in place of the selected text.
        /// </summary>
        void InsertOperator(string operatorString)
        {
            string tmpl = this.filterStringText.Text;
            int position = this.filterStringText.SelectionStart;
            int length = this.filterStringText.SelectionLength;

            if (position == 0 && length == 0)
            {
                this.filterStringText.Text = tmpl.Insert(position, operatorString);
            }
            else if (position != 0 && length == 0)
            {
                this.filterStringText.Text = tmpl.Insert(position, operatorString);
            }
            else if (length > 0)
            {
                this.filterStringText.Text = tmpl.Remove(position, length).Insert(position, operatorString);
            }

            // The space is added at the end of the whole text, not directly after the inserted
            // token, so a token inserted in the middle of the text is not followed by a space.
            this.filterStringText.Text += " ";

            this.filterStringText.SelectionStart = this.filterStringText.Text.IndexOf(operatorString, position) + operatorString.Length;
            this.filterStringText.Focus();
        }

        void ClearBtn_Click(object sender, RoutedEventArgs e)
        {
            // Only the text box is cleared; FilterExpression keeps its value until OK is pressed.
            this.filterStringText.Clear();
            this.filterStringText.Focus();
        }

        /// <summary>
        /// Adds each column's Caption, not its name, followed by a &lt;RowIndex&gt; entry; with a
        /// null table the list stays empty. Items are appended without clearing the list first.
        /// </summary>
        void InitColumnList()
        {
            if (table != null)
            {
                foreach (DataColumn col in table.Columns)
                {
                    this.ColumnList.Items.Add(col.Caption);
                }
                // Pseudo-column shown in angle brackets; ColumnList_MouseUp turns it into the bare
                // word RowIndex.
                this.ColumnList.Items.Add("<RowIndex>");
            }
        }

        /// <summary>
        /// Uses MouseUp rather than SelectionChanged, so clicking an already selected item inserts
        /// it again; when nothing is selected the click is ignored.
        /// </summary>
        private void ColumnList_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (this.ColumnList.SelectedItems.Count == 0)
            {
                return;
            }

            string tmpls = this.ColumnList.SelectedItems[0] as string;
            if (tmpls.Equals("<RowIndex>"))
            {
                this.InsertOperator("RowIndex");
                return;
            }

            // The caption is inserted exactly as shown, without quotes or brackets, so captions
            // that contain spaces or operator characters appear in the expression as they are.
            this.InsertOperator(tmpls);
        }

        #endregion

        public delegate void FilterExpressionControlEventHandler(object sender, FilterExpressionControlEventArgs args);

        public event FilterExpressionControlEventHandler OnButtonClick;
    }

    /// <summary>
    /// Carries the outcome of a button press in the control; only FinishBtn_Click raises it, and
    /// always with true.
    /// </summary>
    public class FilterExpressionControlEventArgs : EventArgs
    {
        private bool isOK;

        public FilterExpressionControlEventArgs(bool result)
        {
            this.isOK = result;
        }

        public bool IsOK
        {
            get { return this.isOK; }
            set { this.isOK = value; }
        }
    }
}
