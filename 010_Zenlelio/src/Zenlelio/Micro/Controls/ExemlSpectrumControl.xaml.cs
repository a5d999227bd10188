/*
 * Code-behind for a spectrum point table. It routes copy, cut, delete and new commands either to
 * the selected rows of dataGrid or to the application's command manager, and it implements pasting
 * from clipboard text. Paste works on the SpectrumDataCollection kept in dataGrid.Tag. Depending
 * on the selection and on whether the first clipboard line holds one token or two, it replaces the
 * whole set, adds wavelength/value points, or writes a column of numbers starting at the selected
 * row. Format and argument errors are shown in a warning box, and the mouse cursor is overridden
 * while work runs and restored afterwards.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Purl.Net.Exeml;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Resources;
using System.Collections.Generic;
using Zenlelio.Micro.Application;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Provides UI for a <see cref="ExemlSpectrum">spectral data set</see>.
    /// </summary>
    public partial class ExemlSpectrumControl : ExtendedUserControl
    {
        /// <summary>
        /// Initializes a new instance of <see cref="ExemlSpectrumControl"/>.
        /// </summary>
        public ExemlSpectrumControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// <see cref="Zenlelio.Micro.Application.ApplicationCommandManager">Command binding</see> event handler.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void RoutedCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // When the event is already handled, nothing runs here. Handled is still set at the
            // end, so the command stops routing.
            if (!e.Handled)
            {
                // update cursor
                Cursor oldCursor = Mouse.OverrideCursor;
                Mouse.OverrideCursor = Zenlelio.Micro.Resources.Cursors.Working; // update the cursor until new cursor is ready to show
                // The finally block restores the previous override cursor even when a command
                // throws.
                try
                {
                    // Copy, delete and cut without a parameter are raised again with the selected
                    // rows as the parameter. If that call reaches this handler again, its non-null
                    // parameter sends it to the command manager instead of looping. New without a
                    // parameter is raised again with "Experiment" when it came from
                    // experimentGrid, and with "Point" otherwise.
                    if (e.Parameter == null && (e.Command == ApplicationCommands.Copy || e.Command == ApplicationCommands.Delete || e.Command == ApplicationCommands.Cut))
                    {
                        if (dataGrid.SelectedItems != null)
                            ((RoutedCommand)e.Command).Execute(dataGrid.SelectedItems, e.OriginalSource as IInputElement);
                    }
                    else if (e.Parameter == null && e.Command == ApplicationCommands.New)
                        ApplicationCommands.New.Execute(e.Source == experimentGrid ? "Experiment" : "Point", e.OriginalSource as IInputElement);
                    else
                        ApplicationCommandManager.InvokeRoutedCommand(sender, e);
                }
                finally
                {
                    // upon completion of event handling revert to original cursor
                    Mouse.OverrideCursor = oldCursor;
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// <see cref="Zenlelio.Micro.Application.ApplicationCommandManager">Command binding</see> event handler.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void RoutedCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!e.Handled)
            {
                // Only copy and delete are decided from the selection here. Cut, like every other
                // command, gets its availability from the command manager.
                if ((e.Command == ApplicationCommands.Copy || e.Command == ApplicationCommands.Delete) && e.Parameter == null && dataGrid.SelectedItems != null)
                    e.CanExecute = ((RoutedCommand)e.Command).CanExecute(dataGrid.SelectedItems, e.OriginalSource as IInputElement);
                else
                    ApplicationCommandManager.CanInvokeRoutedCommand(sender, e);

            }
            e.Handled = true;
        }

        private bool CanPaste
        {
            get
            {
                // Any other selection, such as three cells or two cells in one column, disables
                // paste.
                IList<DataGridCellInfo> selection = dataGrid.SelectedCells;

                // a) Nothing is currently selected. The clipboard replaces the whole data set.
                // b) A single cell is selected.
                // c) Two cells of different columns are selected.
                return (
                    selection.Count == 0 ||
                    selection.Count == 1 ||
                    selection.Count == 2 && selection[0].Column != selection[1].Column);
            }
        }

        /// <summary>
        /// The collection lives in the grid's Tag. The cast throws if Tag holds another type, and
        /// both Paste overloads return early when it is null.
        /// </summary>
        private SpectrumDataCollection Data
        {
            get { return (SpectrumDataCollection)dataGrid.Tag; }
        }

        /// <summary>
        /// Expects one number per line, all parsed in the culture GuessCulture picks for the whole
        /// text. The first unparsable line, including a blank line between values, aborts with a
        /// FormatException that names its 1-based line number. Empty text gives an empty array.
        /// </summary>
        private static double[] GetClipboardAsDoubles()
        {
            string text = Clipboard.GetText();
            var culture = GuessCulture(text);
            var values = new System.Collections.Generic.List<double>();
            using (System.IO.StringReader reader = new System.IO.StringReader(text))
            {
                int lineIndex = 0;
                string line = reader.ReadLine();
                while (line != null)
                {
                    lineIndex++;
                    try
                    {
                        values.Add(double.Parse(line.Trim(), culture));
                    }
                    catch (FormatException ex)
                    {
                        throw new FormatException("Cannot parse line " + lineIndex + " (" + line + ")  as a double." + ex.Message);
                    }
                    line = reader.ReadLine();
                }
            }
            return values.ToArray();
        }

        /// <summary>
        /// Each trimmed line must split on white space into exactly two tokens, X then Y; for
        /// example, "488 0.93" becomes (488, 0.93). A blank line splits into one empty token and
        /// fails the count check.
        /// </summary>
        private static Point[] GetClipboardAsPoints()
        {
            string text = Clipboard.GetText();
            CultureInfo culture = GuessCulture(text);

            var points = new System.Collections.Generic.List<Point>();
            using (System.IO.StringReader reader = new System.IO.StringReader(text))
            {
                Regex regex = new Regex(@"\s+");
                int lineIndex = 0;
                string line = reader.ReadLine();
                while (line != null)
                {
                    lineIndex++;
                    string[] tokens = regex.Split(line.Trim());
                    if (tokens.Length != 2)
                        throw new FormatException("Line " + lineIndex + " (" + line + ") does not consist of exactly two white-space-separated tokens.");
                    else
                    {
                        var point = new Point();
                        try
                        {
                            point.X = double.Parse(tokens[0], culture);
                            point.Y = double.Parse(tokens[1], culture);
                        }
                        catch (FormatException ex)
                        {
                            throw new FormatException("Cannot parse line " + lineIndex + " (" + line + ")  as a pair of doubles." + ex.Message);
                        }
                        points.Add(point);
                    }
                    line = reader.ReadLine();
                }
            }
            return points.ToArray();
        }

        /// <summary>
        /// Text made only of digits, signs, e/E, dots and white space is read in the invariant
        /// culture, so "488.5" stays 488.5 even where the current culture uses a decimal comma. Any
        /// other character, such as the comma in "488,5", switches to the current culture. When the
        /// current culture is the invariant one, the result is always invariant.
        /// </summary>
        private static CultureInfo GuessCulture(string text)
        {
            if (CultureInfo.CurrentCulture != CultureInfo.InvariantCulture)
            {
                if (!Regex.IsMatch(text, @"^[\+\-eE\s\d\.]+$"))
                    return CultureInfo.CurrentCulture;
            }
            return CultureInfo.InvariantCulture;
        }

        /// <summary>
        /// Marks the query as handled, so paste availability is decided only by CanPaste.
        /// </summary>
        private void CanPasteExecute(Object sender, CanExecuteRoutedEventArgs args)
        {
            args.CanExecute = CanPaste;
            args.Handled = true;
        }

        private void PasteExecuted(object sender, ExecutedRoutedEventArgs args)
        {
            // The selection rule is checked again here; with a selection it rejects, the command
            // does nothing.
            if (CanPaste)
            {
                IList<DataGridCellInfo> selection = dataGrid.SelectedCells;

                // update cursor
                Cursor oldCursor = Mouse.OverrideCursor;
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                try
                {
                    try
                    {
                        // With no cell selected, every line must be a wavelength/value pair, and
                        // Reset puts the pasted points in place of the whole set.
                        if (selection.Count == 0)
                        { // pasting into empty dataset
                            Data.Reset(GetClipboardAsPoints());
                        }
                        else
                        {
                            // Only the first line of the trimmed text decides the format. Trimming
                            // after the cut also removes the carriage return of a Windows line
                            // end. Two tokens, such as "488 0.93", mean points; a single token,
                            // such as "0.93", means a column of numbers.
                            string firstLine = Clipboard.GetText().Trim();
                            int lineFeedIndex = firstLine.IndexOf('\n');
                            if (lineFeedIndex > 0)
                            {
                                firstLine = firstLine.Substring(0, lineFeedIndex).Trim();
                            }
                            MatchCollection lineMatches = Regex.Matches(firstLine, @"^\S+\s+\S+$");
                            if (lineMatches.Count > 0)
                            {
                                Paste(GetClipboardAsPoints());
                            }
                            else
                            {
                                // The current column decides the meaning: the X column takes
                                // wavelengths, and any other column takes Y values.
                                Paste(GetClipboardAsDoubles(), dataGrid.CurrentColumn);
                            }
                        }
                    }
                    catch (FormatException ex)
                    {
                        // Parse errors and non-positive wavelengths reach the user as a warning
                        // box instead of propagating.
                        ShowPasteError(ex);
                    }
                    catch (ArgumentException ex)
                    {
                        ShowPasteError(ex);
                    }
                }
                finally
                {
                    Mouse.OverrideCursor = oldCursor;
                }
            }
        }

        private void Paste(double[] values, DataGridColumn column)
        {
            // Caution: The values must be first converted to Point array.
            // Inserting both X and Y into the grid would result in grid being refreshed twice
            // which would lead to loss of selection.

            var data = this.Data;
            if (data == null)
                return;
            // Values are applied from the selected row downward.
            int index = dataGrid.SelectedIndex;

            // Wavelengths replace the X of the points from the selected row onward, keeping their
            // Y, and values past the end become new points with Y 0. The old points are then
            // removed and the rebuilt ones added, rather than edited in place. Example: with
            // (400,1), (410,2), (420,3), row 1 selected and clipboard 500, 510, 520, the points
            // (410,2) and (420,3) are removed and (500,2), (510,3), (520,0) are added.
            if (column == dataGridX)
            {
                var newPoints = new System.Collections.Generic.List<Point>(values.Length);
                var oldPoints = new System.Collections.Generic.List<Point>();
                for (int i = index, iOfValues = 0; i < data.Count && iOfValues < values.Length; ++i, ++iOfValues)
                {
                    // Every value is checked before any point is removed, so a non-positive
                    // wavelength leaves the data unchanged.
                    if (values[iOfValues] <= 0)
                        throw new ArgumentException("Wavelengths must be positive.");
                    oldPoints.Add(data[i]);
                    newPoints.Add(new Point(values[iOfValues], data[i].Y));
                }
                for (int iOfValues = oldPoints.Count; iOfValues < values.Length; ++iOfValues)
                {
                    if (values[iOfValues] <= 0)
                        throw new ArgumentException("Wavelengths must be positive.");
                    newPoints.Add(new Point(values[iOfValues], 0));
                }
                // Fewer than ten old points are removed one at a time; larger sets go through the
                // array overload of Remove.
                if (oldPoints.Count < 10)
                    foreach (Point point in oldPoints) data.Remove(point);
                else
                    data.Remove(oldPoints.ToArray());
                Paste(newPoints.ToArray());
            }
            else
            {
                IList<Point> points;
                // Ten or more values are written into a copy, which is added back in one call;
                // fewer values are written straight into the collection.
                if (values.Length >= 10)
                {
                    // import into temporary array
                    points = new System.Collections.Generic.List<Point>(data);
                }
                else
                {
                    // import directly
                    points = data;
                }
                int iOfValues = 0;
                for (int iOfPoint = index; iOfPoint < points.Count && iOfValues < values.Length; ++iOfPoint, ++iOfValues)
                {
                    // let the values overwrite the Y of the existing points
                    Point point = points[iOfPoint];
                    // Point is a struct, so the copy is changed and then stored back through the
                    // indexer.
                    point.Y = values[iOfValues];
                    points[iOfPoint] = point;
                }
                // add new points for remaining values
                double step = data.Count >= 2 ? data[data.Count - 1].X - data[data.Count - 2].X : 1;
                double x = data.Count == 0 ? 200 : data[data.Count - 1].X + step;
                while (iOfValues < values.Length)
                {
                    Point point = new Point(x, values[iOfValues]);
                    points.Add(point);
                    ++iOfValues; // to next, unprocessed value
                    x += step; // to next wavelength
                }
                // only copy back if new array was used
                if (!ReferenceEquals(points, data))
                    data.Add(points);
            }

        }

        private void Paste(IList<Point> values)
        {
            // More than ten points are added in one call without an X check. Up to ten are added
            // one by one, and any point whose X is not above zero is skipped.
            var data = this.Data;
            if (data == null)
                return;
            if (values.Count > 10)
            {
                data.Add(values);
            }
            else
            {
                foreach (Point point in values)
                    if (point.X > 0)
                        data.Add(point);
            }
        }

        private void ShowPasteError(Exception ex)
        {
            // The warning box is owned by the nearest ancestor Window of this control.
            Window owner = Zenlelio.Micro.CoreControls.ExtendedVisualTreeHelper.FindAncestor<Window>(this);

            // update cursor
            Cursor oldCursor = Mouse.OverrideCursor;
            // The override cursor is cleared while the box is open so the normal pointer shows,
            // and it is put back once the box closes.
            Mouse.OverrideCursor = null;

            ExtendedMessageBox.Show(owner, ex.Message, "Cannot paste data from clipboard", MessageBoxButton.OK, MessageBoxImage.Warning);

            // upon completion of event handling revert to original cursor
            Mouse.OverrideCursor = oldCursor;
        }
    }
}
