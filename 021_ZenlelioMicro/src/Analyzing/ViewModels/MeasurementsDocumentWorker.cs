/*
 * Builds a measurements table for an image view on a background worker and opens a copy of a
 * non-empty result as a new document. MeasurementsDocumentWorker is given a view and a creator. On
 * the worker thread it runs initWork and then the creator's CreateMeasurementsDocument. On
 * completion it publishes the copy, disposes the worker, runs postWork and reports any exception.
 * The two creators override the document update and the row/item mapping hooks: the list variant
 * writes one row per measurement result, and the table variant writes one row per measure item
 * with a column per distinct measurement name. Each creator rebuilds its table when the shape no
 * longer matches the items, and otherwise overwrites cells in place under its own lock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;

using Zenlelio.Micro.Analyzing.InteractiveMeasurement;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Data.Views;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Graphics;
using CyriTix.ViewModels;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Analyzing.ViewModels
{
    #region MeasurementsDocumentWorker

    /// <summary>
    /// Holds the two callbacks fixed at construction, plus the worker and creator of the latest
    /// Run. From Run on, the creator is treated as owned, since Dispose disposes it.
    /// </summary>
    public class MeasurementsDocumentWorker : IDisposable
    {
        #region Ctor

        /// <summary>
        /// initWork runs on the worker thread before the document is built. postWork runs in
        /// CompleteWork after the worker is disposed and before any error message. Either may be
        /// null and is then skipped.
        /// </summary>
        public MeasurementsDocumentWorker(Action initWork, Action postWork)
        {
            this.initWork = initWork;
            this.postWork = postWork;
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// CompleteWork nulls the worker field after a finished run, so the worker is disposed here
        /// only while a run is still pending. The creator from the last Run is always disposed.
        /// </summary>
        public void Dispose()
        {
            if (backgroundWorkerWithProgress != null)
            {
                backgroundWorkerWithProgress.Dispose();
            }

            if (creator != null)
            {
                creator.Dispose();
            }
        }

        #endregion

        #region Public methodes

        /// <summary>
        /// The view travels as the worker argument and is read back in DoWork through an 'as' cast.
        /// The creator field is assigned before RunWorkerAsync because DoWork reads it on the
        /// worker thread.
        /// </summary>
        public void Run(ImageViewModel view, MeasurementsDocumentCreator measurementsDocumentCreator)
        {
            backgroundWorkerWithProgress = new BackgroundWorkerWithProgress("Create Measurements Table", true, DoWork, CompleteWork, null);
            creator = measurementsDocumentCreator;
            backgroundWorkerWithProgress.RunWorkerAsync(view);
        }

        /// <summary>
        /// The chosen origin stays in the field, so later Runs through the two-argument overload on
        /// this instance keep using it rather than the AllViews default.
        /// </summary>
        public void Run(ImageViewModel view, MeasurementsDocumentCreator measurementsDocumentCreator, DataOrigin dataOrigin)
        {
            this.dataOrigin = dataOrigin;
            Run(view, measurementsDocumentCreator);
        }

        /// <summary>
        /// Only requests cancellation. When the completion then reports Cancelled, CompleteWork
        /// skips publishing. Before the first Run, or after a run has completed, the field is null
        /// and nothing happens.
        /// </summary>
        public void Stop()
        {
            if (backgroundWorkerWithProgress != null && backgroundWorkerWithProgress.WorkerSupportsCancellation && backgroundWorkerWithProgress.IsBusy)
            {
                backgroundWorkerWithProgress.CancelAsync();
            }
        }

        #endregion

        #region Private fields, event handling

        private readonly Action initWork;
        private readonly Action postWork;

        private BackgroundWorkerWithProgress backgroundWorkerWithProgress;
        private MeasurementsDocumentCreator creator;
        /// <summary>
        /// Passed to the creator by DoWork; stays AllViews unless the three-argument Run sets it.
        /// </summary>
        private DataOrigin dataOrigin = DataOrigin.AllViews;

        /// <summary>
        /// Runs on the worker thread. If no creator is set, Result stays null and CompleteWork
        /// publishes nothing. An exception thrown here reaches CompleteWork as eventArgs.Error.
        /// </summary>
        private void DoWork(DoWorkEventArgs eventArgs, BackgroundWorker backgroundWorker)
        {
            if (initWork != null)
            {
                initWork();
            }

            if (creator != null)
            {
                // The layer usage is passed as the enum member's name string. The worker itself is
                // handed to the creator along with the view, which is null if the argument was not
                // an ImageViewModel.
                TableDocument tableDocument = creator.CreateMeasurementsDocument(eventArgs.Argument as ImageViewModel, GraphicLayerUsage.Measurement.ToString(), dataOrigin, false, backgroundWorker);
                eventArgs.Result = tableDocument;
            }
        }

        /// <summary>
        /// Called when the worker finishes. Results are published only when there was no error and
        /// no cancellation; cleanup, postWork and the error message run in every case.
        /// </summary>
        private void CompleteWork(RunWorkerCompletedEventArgs eventArgs)
        {
            if (eventArgs.Error == null && !eventArgs.Cancelled)
            {
                TableDocument measurementResultsDocument = eventArgs.Result as TableDocument;
                if (measurementResultsDocument != null)
                {
                    // A table without columns or without rows is not opened. For example, a result
                    // with 4 columns but 0 rows is dropped silently.
                    if (measurementResultsDocument.ColumnCount > 0 && measurementResultsDocument.RowCount > 0)
                    {
                        // The opened document is a new TableDocument filled through CopyTo rather
                        // than the creator's own instance. Both creators keep their
                        // MeasurementsDocument and rewrite it in place on later updates.
                        TableDocument documentCopy = new TableDocument();
                        measurementResultsDocument.CopyTo(ref documentCopy);
                        DocumentContainerArea.Instance.Add(documentCopy);
                    }
                }
            }
            
            // Nulling the field after disposal makes Stop a no-op and keeps Dispose from touching
            // this worker again.
            backgroundWorkerWithProgress.Dispose();
            backgroundWorkerWithProgress = null;

            if (postWork != null)
            {
                postWork();
            }

            // Shown after postWork has run, and only for an exception. A cancelled run ends
            // without any message.
            if (eventArgs.Error != null)
            {
                ExtendedMessageBox.Show(Localizer.Instance.GetString("ErrorMessages_MeasurementsDocumentWorker", "Failed to create document due to the exception."), string.Empty, MessageBoxButton.OK);
            }
        }

        #endregion
    }

    #endregion

    #region MeasurementsListCreator

    /// <summary>
    /// Lists every non-null measurement result as its own row: item name, optional 1-based time and
    /// Z position, localized feature name, value text and unit.
    /// </summary>
    public class MeasurementsListCreator : MeasurementsDocumentCreator
    {
        #region Ctor

        public MeasurementsListCreator() : base() { }

        #endregion

        #region protected overrides

        /// <summary>
        /// Lets FillTableWithMeasureItems build identical row values for both paths. AddNewRow
        /// appends them to a new table, while UpdateRow overwrites the row at rowId in the existing
        /// one.
        /// </summary>
        private delegate void SetTableRow(TableDocument tableDocument, int rowId, object[] rowValues);

        /// <summary>
        /// Rebuilds when createNew is set or the total result count differs from the table's row
        /// count; otherwise the existing rows are overwritten in place. For example, items with 3
        /// and 2 results give 5 rows. If one item gains a result, the count of 6 no longer matches
        /// and a new table is built.
        /// </summary>
        protected override void UpdateMeasurementsDocument(bool createNew)
        {
            if (createNew || IsDataTableChanged(MeasurementsDocument, MeasureItems))
            {
                using (new TimingSection(typeof(MeasurementsTableCreator), TimingId.CreateNewMeasurementsList, "UpdateMeasurementsDocument", "CreateNewMeasurementsList"))
                {
                    // The new table is filled outside the lock and only the assignment happens
                    // under it. Code that takes the lock therefore sees either the old table or a
                    // finished new one.
                    TableDocument taleDocument = new TableDocument();
                    taleDocument.TableConfigView.Init(0, 0);

                    SetTableColumns(taleDocument, MeasureItems);
                    FillTableWithMeasureItems(taleDocument, MeasureItems, AddNewRow);

                    lock (updateDableLock)
                        MeasurementsDocument = taleDocument;
                }
            }
            else
            {
                using (new TimingSection(typeof(MeasurementsTableCreator), TimingId.UpdateMeasurementsList, "UpdateMeasurementsDocument", "UpdateMeasurementsList"))
                {
                    lock (updateDableLock)
                    {
                        // The in-place path writes row i from the i-th result, which relies on the
                        // matching row count checked above, and then raises the data-changed
                        // notification once for the whole pass.
                        FillTableWithMeasureItems(MeasurementsDocument, MeasureItems, UpdateRow);
                        MeasurementsDocument.RaiseDataChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Walks the items while summing their result counts until rowId falls inside one item's
        /// range. With counts 3 and 2, rows 0–2 map to item 0 and rows 3–4 to item 1. Row 5, or a
        /// negative row, returns null.
        /// </summary>
        protected override MeasureItem GetMeasureItemFromTableRowIndex(int rowId)
        {
            lock (updateDableLock)
            {
                int itemRowCount = 0;
                for (int i = 0; i < MeasureItems.Count; ++i)
                {
                    int rowCount = (MeasureItems[i].Measurements != null) ? MeasureItems[i].Measurements.Count : 0;
                    if ((rowId >= itemRowCount) && (rowId < itemRowCount + rowCount))
                        return MeasureItems[i];

                    itemRowCount += rowCount;
                }
            }

            return null;
        }

        /// <summary>
        /// The first row of an item is the sum of result counts of all items before it, and one
        /// index is added per result. With counts 3 and 2, the second item yields rows 3 and 4.
        /// Null arguments, a null Measurements list, or an item not in MeasureItems add nothing.
        /// </summary>
        protected override void GetTableRowIndexFromMeasureItem(MeasureItem measureItem, IList<int> tableRowIds)
        {
            lock (updateDableLock)
            {
                if (measureItem != null && measureItem.Measurements != null && tableRowIds != null)
                {
                    int measurementItemIndex = MeasureItems.IndexOf(measureItem);
                    if ((measurementItemIndex >= 0) && (measurementItemIndex < MeasureItems.Count))
                    {
                        int index = 0;
                        for (int i = 0; i < measurementItemIndex; i++)
                            if (MeasureItems[i].Measurements != null)
                                index += MeasureItems[i].Measurements.Count;

                        for (int storedIndex = index; storedIndex < index + measureItem.Measurements.Count; storedIndex++)
                            tableRowIds.Add(storedIndex);
                    }
                }
            }
        }

        #endregion

        #region Private fields, event handling

        /// <summary>
        /// Guards the swap of MeasurementsDocument, the in-place rewrites, and the row/item index
        /// lookups against each other.
        /// </summary>
        private readonly object updateDableLock = new object();

        /// <summary>
        /// Only the row count is compared, not the columns. A null table or null item collection
        /// counts as changed, which forces the creation path.
        /// </summary>
        private static bool IsDataTableChanged(TableDocument tableDocument, MeasureItemCollection measureItems)
        {
            if (tableDocument == null || measureItems == null)
                return true;

            int rowCount = 0;
            foreach (MeasureItem measureItem in measureItems)
                rowCount += (measureItem.Measurements != null) ? measureItem.Measurements.Count : 0;

            return !(tableDocument.AccessDataView.RowCount == rowCount);
        }

        /// <summary>
        /// Columns are added in the order Name, then Time and Z-Position when IsTimeLapse or
        /// IsZStack report them, then Feature, Value and Unit. FillTableWithMeasureItems depends on
        /// exactly this order.
        /// </summary>
        private static void SetTableColumns(TableDocument tableDocument, IList<MeasureItem> measureItems)
        {
            if (tableDocument != null)
            {
                AddTableColumn(tableDocument, "Name", Localizer.Instance.GetString("S_Name", "Name"), typeof(string), string.Empty);
                if (IsTimeLapse(measureItems)) AddTableColumn(tableDocument, "Time", Localizer.Instance.GetString("S_Time", "Time"), typeof(int), string.Empty);
                if (IsZStack(measureItems)) AddTableColumn(tableDocument, "Z-Position", Localizer.Instance.GetString("S_Z-Position", "Z-Position"), typeof(int), string.Empty);

                AddTableColumn(tableDocument, "Feature", Localizer.Instance.GetString("Image2dMeasureOptionsControl_Feature", "Feature"), typeof(string), string.Empty);
                AddTableColumn(tableDocument, "Value", Localizer.Instance.GetString("Image2dMeasureOptionsControl_Value", "Value"), typeof(string), string.Empty);
                AddTableColumn(tableDocument, "Unit", Localizer.Instance.GetString("Image2dMeasureOptionsControl_Unit", "Unit"), typeof(string), string.Empty);

                foreach (DataTableColumnView columnView in tableDocument.TableConfigView.Columns)
                {
                    // Every column is right-aligned, including the text columns Name, Feature and
                    // Unit.
                    columnView.Justification = HorizontalAlignment.Right;

                    // Set column types always to string to get correct formating of floating point numbers.
                    // But this breaks the sorting order of numeric values in the table, because all numbers are handled as strings.
                    columnView.DataType = typeof(string);
                }
            }
        }

        /// <summary>
        /// One value array is built per item. Name, Time and Z are filled once, and the three
        /// feature cells are overwritten for each result before the row callback is called. Returns
        /// without changes when the table or the item collection is null.
        /// </summary>
        private static void FillTableWithMeasureItems(TableDocument tableDocument, MeasureItemCollection measureItems, SetTableRow setTableRowFunction)
        {
            if (tableDocument == null || measureItems == null)
                return;

            List<string> columnKeys = tableDocument.AccessDataView.GetColumnKeys();
            string numberFormat = StringFormatHelper.DoubleStringFormat(ApplicationOptions.TableDecimalPlaces);

            int tableRowIndex = 0;
            foreach (MeasureItem measureItem in measureItems)
            {
                var measurements = measureItem.Measurements;
                if (measurements != null)
                {
                    // The array is sized from the table's columns, so it has 4 to 6 entries
                    // depending on which optional columns exist.
                    object[] featureValues = new object[columnKeys.Count];

                    // The index walk tracks the last fixed column. With keys Name, Time, Feature,
                    // Value, Unit: index 0 is Name; 1 is Time and stays; 2 is not Z-Position so it
                    // steps back to 1, and the features go to 2, 3 and 4. Without Time and Z the
                    // index ends at 0 and the features go to 1–3.
                    int columnIndex = 0;
                    if (columnKeys[columnIndex] == "Name")
                        featureValues[columnIndex] = measureItem.Name;

                    columnIndex++;
                    if (columnKeys[columnIndex] == "Time")
                        featureValues[columnIndex] = measureItem.SubsetBounds.StartT + 1;
                    else
                        columnIndex--;

                    columnIndex++;
                    if (columnKeys[columnIndex] == "Z-Position")
                        featureValues[columnIndex] = measureItem.SubsetBounds.StartZ + 1;
                    else
                        columnIndex--;

                    foreach (var measurement in measurements)
                    {
                        if (measurement != null)
                        {
                            int featureColumnIndex = columnIndex;
                            featureColumnIndex++; featureValues[featureColumnIndex] = measurement.LocalizedName;
                            // The value is stored as text formatted with the configured table
                            // decimal places, matching the string column type forced in
                            // SetTableColumns.
                            featureColumnIndex++; featureValues[featureColumnIndex] = (measurement.Value != null) ? ConvertToString(measurement.Value, numberFormat) : null;
                            featureColumnIndex++; featureValues[featureColumnIndex] = measurement.Unit;

                            // tableRowIndex counts only non-null results across all items, and
                            // gives UpdateRow its target row.
                            setTableRowFunction(tableDocument, tableRowIndex, featureValues);
                            tableRowIndex++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Doubles are formatted with the given format and the current culture, so the decimal
        /// separator follows the user's settings. Null becomes an empty string, and any other type
        /// uses its own ToString.
        /// </summary>
        private static string ConvertToString(object value, string format)
        {
            if (value == null)
                return string.Empty;

            if (value is double)
                return ((double)value).ToString(format, CultureInfo.CurrentCulture);

            return value.ToString();
        }

        /// <summary>
        /// rowId is ignored: rows are appended in call order, which is the same order
        /// FillTableWithMeasureItems counts them in.
        /// </summary>
        private static void AddNewRow(TableDocument tableDocument, int rowId, object[] rowValues)
        {
            if (tableDocument != null)
                tableDocument.AccessDataView.AddDataRow(rowValues);
        }

        /// <summary>
        /// Overwrites every cell of the row. rowValues always has one entry per column because
        /// FillTableWithMeasureItems sizes it from the table's column keys.
        /// </summary>
        private static void UpdateRow(TableDocument tableDocument, int rowId, object[] rowValues)
        {
            for (int columnIdx = 0; columnIdx < tableDocument.AccessDataView.ColumnCount; ++columnIdx)
                tableDocument.AccessDataView.SetValue(rowId, columnIdx, rowValues[columnIdx]);
        }

        /// <summary>
        /// Fills a fixed four-column layout: name, feature, value text and unit, with no Time or
        /// Z-Position column. The same array is reused for every result of an item.
        /// </summary>
        private static void AddTableRowsWithMeasureItems(TableDocument tableDocument, MeasureItemCollection measureItems)
        {
            if (tableDocument == null || measureItems == null)
                return;

            string numberFormat = StringFormatHelper.DoubleStringFormat(ApplicationOptions.TableDecimalPlaces);

            foreach (MeasureItem measureItem in measureItems)
            {
                IList<MeasureResult> measurements = measureItem.Measurements;
                if (measurements != null)
                {
                    object[] featureValues = new object[4];

                    featureValues[0] = measureItem.Name;
                    foreach (MeasureResult measurement in measurements)
                    {
                        if (measurement != null)
                        {
                            featureValues[1] = measurement.LocalizedName;
                            featureValues[2] = (measurement.Value != null) ? ConvertToString(measurement.Value, numberFormat) : null;
                            featureValues[3] = measurement.Unit;

                            tableDocument.AccessDataView.AddDataRow(featureValues);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites rows in place for the same four-column layout and leaves the table untouched
        /// when it has any other column count. measurementIndex counts non-null results across
        /// items and serves as the row number.
        /// </summary>
        private static void UpdateTableRowsWithMeasureItems(TableDocument tableDocument, MeasureItemCollection measureItems)
        {
            if (tableDocument == null || measureItems == null)
                return;

            if (tableDocument.AccessDataView.ColumnCount != 4)
                return;
            
            string numberFormat = StringFormatHelper.DoubleStringFormat(ApplicationOptions.TableDecimalPlaces);

            int measurementIndex = 0;
            foreach (MeasureItem measureItem in measureItems)
            {
                IList<MeasureResult> measurements = measureItem.Measurements;
                if (measurements != null)
                {
                    object[] featureValues = new object[4];

                    featureValues[0] = measureItem.Name;
                    foreach (MeasureResult measurement in measurements)
                    {
                        if (measurement != null)
                        {
                            featureValues[1] = measurement.LocalizedName;
                            featureValues[2] = (measurement.Value != null) ? ConvertToString(measurement.Value, numberFormat) : null;
                            featureValues[3] = measurement.Unit;

                            for (int columnIndex = 0; columnIndex < tableDocument.AccessDataView.ColumnCount; columnIndex++)
                                tableDocument.AccessDataView.SetValue(measurementIndex, columnIndex, featureValues[columnIndex]);

                            measurementIndex++;
                        }
                    }
                }
            }
        }

        #endregion
    }

    #endregion

    #region MeasurementsTableCreator

    /// <summary>
    /// Gives one row per measure item, in MeasureItems order. After Name and the optional Time and
    /// Z-Position columns come one column per distinct measurement Name, with raw values rather
    /// than formatted text.
    /// </summary>
    public class MeasurementsTableCreator : MeasurementsDocumentCreator
    {
        #region Ctor

        public MeasurementsTableCreator() : base() { }

        #endregion

        #region protected overrides

        /// <summary>
        /// Does nothing when there are no items. A changed shape or createNew builds a fresh table;
        /// otherwise each row is rewritten in place.
        /// </summary>
        protected override void UpdateMeasurementsDocument(Boolean createNew)
        {
            if (MeasureItems == null)
                return;

            if (createNew || IsDataTableChanged(MeasurementsDocument, MeasureItems))
            {
                using (new TimingSection(typeof(MeasurementsTableCreator), TimingId.CreateNewMeasurementsTable, "UpdateMeasurementsDocument", "CreateNewMeasurementsTable"))
                {
                    TableDocument taleDocument = new TableDocument();
                    taleDocument.TableConfigView.Init(0, 0);

                    // Columns must exist before any row is added, because AddNewMeasurementColumn
                    // sets column data types, which a DataTable only allows while the column holds
                    // no data.
                    SetTableColumnsFromMeasureItems(taleDocument, MeasureItems);

                    List<string> columnKeys = taleDocument.AccessDataView.GetColumnKeys();
                    foreach (MeasureItem measureItem in MeasureItems)
                    {
                        object[] featureValues = new object[columnKeys.Count];
                        GetMeasurementsValues(columnKeys, measureItem, featureValues);
                        taleDocument.AccessDataView.AddDataRow(featureValues);
                    }

                    lock (updateDableLock)
                        MeasurementsDocument = taleDocument;
                }
            }
            else
            {
                using (new TimingSection(typeof(MeasurementsTableCreator), TimingId.UpdateMeasurementsTable, "UpdateMeasurementsDocument", "UpdateMeasurementsTable"))
                {
                    lock (updateDableLock)
                    {
                        List<string> columnKeys = MeasurementsDocument.AccessDataView.GetColumnKeys();
                        foreach (MeasureItem measureItem in MeasureItems)
                        {
                            object[] featureValues = new object[columnKeys.Count];
                            GetMeasurementsValues(columnKeys, measureItem, featureValues);

                            // The row index is the item's position in MeasureItems. This matches
                            // the creation path, which appended rows in the same order, and
                            // IsDataTableChanged has confirmed the row count.
                            int rowIndex = MeasureItems.IndexOf(measureItem);
                            for (int columnIndex = 0; columnIndex < columnKeys.Count; ++columnIndex)
                            {
                                // Missing values are written as DBNull.Value, the DataTable form
                                // of an empty cell. An item that lost a result therefore gets its
                                // old cell cleared rather than left stale.
                                if (featureValues[columnIndex] != null)
                                    MeasurementsDocument.AccessDataView.SetValue(rowIndex, columnIndex, featureValues[columnIndex]);
                                else
                                    MeasurementsDocument.AccessDataView.SetValue(rowIndex, columnIndex, DBNull.Value);
                            }
                        }

                        MeasurementsDocument.RaiseDataChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Rows and items correspond one to one, so the row index is the item index. Out-of-range
        /// indices return null.
        /// </summary>
        protected override MeasureItem GetMeasureItemFromTableRowIndex(Int32 rowId)
        {
            lock (updateDableLock)
            {
                if (rowId < 0 || rowId >= MeasureItems.Count)
                    return null;

                return MeasureItems[rowId];
            }
        }

        /// <summary>
        /// Adds exactly one row index, the item's position in MeasureItems. Null arguments add
        /// nothing.
        /// </summary>
        protected override void GetTableRowIndexFromMeasureItem(MeasureItem measureItem, IList<Int32> tableRowIds)
        {
            lock (updateDableLock)
            {
                if (measureItem != null && tableRowIds != null)
                {
                    int index = MeasureItems.IndexOf(measureItem);
                    tableRowIds.Add(index);
                }
            }
        }

        #endregion

        #region Private fields, event handling

        private readonly object updateDableLock = new object();

        /// <summary>
        /// Checks in order: row count against item count; column keys against distinct measurement
        /// names plus "Name"; column captions against distinct localized names plus the localized
        /// Name caption; and distinct column units against distinct measurement units. The first
        /// mismatch reports a change. For example, a new feature on any item adds a name, the key
        /// sets differ, and the table is rebuilt.
        /// </summary>
        private static bool IsDataTableChanged(TableDocument tableDocument, MeasureItemCollection measureItems)
        {
            if (tableDocument == null || measureItems == null)
                return true;

            if (tableDocument.AccessDataView.RowCount != measureItems.Count)
                return true;

            List<string> columnKeys = tableDocument.AccessDataView.GetColumnKeys();
            IList<string> measurementNames = GetMeasurementsNames(measureItems);

            if (columnKeys == null || measurementNames == null)
                return true;

            measurementNames.Add("Name");
            if (!Compare(columnKeys, measurementNames))
                return true;

            List<string> columnNames = tableDocument.AccessDataView.GetColumnNames();
            IList<string> measurementLocalizedNames = GetMeasurementsLocalizedNames(measureItems);

            if (columnNames == null || measurementLocalizedNames == null)
                return true;

            string nameColumnCaption = Localizer.Instance.GetString("S_Name", "Name");
            measurementLocalizedNames.Add(nameColumnCaption);
            if (!Compare(columnNames, measurementLocalizedNames))
                return true;

            // Duplicates are removed because several columns can share a unit, and
            // GetMeasurementsUnits also returns each unit only once.
            List<string> columnUnits = tableDocument.AccessDataView.GetColumnUnits();
            List<string> columnDistinctUnits = new List<string>();
            foreach (var unit in columnUnits)
            {
                if (!columnDistinctUnits.Contains(unit))
                    columnDistinctUnits.Add(unit);
            }
            IList<string> measurementUnits = GetMeasurementsUnits(measureItems);
            if (!Compare(columnDistinctUnits, measurementUnits))
                return true;

            return false;
        }

        /// <summary>
        /// Treats the lists as sets of equal size and ignores order. {"A","B"} and {"B","A"}
        /// compare equal. {"A","A"} and {"A","B"} pass the count and first check but fail the
        /// second, because B is missing from the first list. A null list always compares unequal.
        /// </summary>
        private static bool Compare(IList<string> list1, IList<string> list2)
        {
            if (list1 == null || list2 == null)
                return false;

            if (list1.Count != list2.Count)
                return false;

            if (list1.Any(s => !list2.Contains(s)))
                return false;

            return list2.All(list1.Contains);
        }

        /// <summary>
        /// Collects distinct result names in first-seen order, skipping null results. It returns
        /// null for a null or empty item list, which IsDataTableChanged treats as a change.
        /// </summary>
        private static IList<string> GetMeasurementsNames(IList<MeasureItem> measureItems)
        {
            if (measureItems == null || measureItems.Count < 1)
                return null;

            var measurementResults = new List<string>();
            foreach (MeasureItem measureItem in measureItems)
            {
                if (measureItem.Measurements != null)
                {
                    foreach (MeasureResult measurment in measureItem.Measurements)
                    {
                        if (measurment != null &&
                            !measurementResults.Contains(measurment.Name))
                            measurementResults.Add(measurment.Name);
                    }
                }
            }

            return measurementResults;
        }

        /// <summary>
        /// Same walk as GetMeasurementsNames, collecting distinct localized names instead.
        /// </summary>
        private static IList<string> GetMeasurementsLocalizedNames(IList<MeasureItem> measureItems)
        {
            if (measureItems == null || measureItems.Count < 1)
                return null;

            var measurementResults = new List<string>();
            foreach (MeasureItem measureItem in measureItems)
            {
                if (measureItem.Measurements != null)
                {
                    foreach (MeasureResult measurment in measureItem.Measurements)
                    {
                        if (measurment != null && 
                            !measurementResults.Contains(measurment.LocalizedName))
                            measurementResults.Add(measurment.LocalizedName);
                    }
                }
            }

            return measurementResults;
        }

        /// <summary>
        /// Same walk again, collecting distinct units. A null unit can appear once in the list.
        /// </summary>
        private static IList<string> GetMeasurementsUnits(IList<MeasureItem> measureItems)
        {
            if (measureItems == null || measureItems.Count < 1)
                return null;

            var measurementResults = new List<string>();
            foreach (MeasureItem measureItem in measureItems)
            {
                if (measureItem.Measurements != null)
                {
                    foreach (MeasureResult measurment in measureItem.Measurements)
                    {
                        if (measurment != null && 
                            !measurementResults.Contains(measurment.Unit))
                            measurementResults.Add(measurment.Unit);
                    }
                }
            }

            return measurementResults;
        }

        /// <summary>
        /// Fills each cell by column key. Name, Time and Z come from the item itself. Any other key
        /// takes the value of the first result whose Name equals the key, and a key with no
        /// matching result leaves its cell null. Returns false without filling anything when an
        /// argument is null.
        /// </summary>
        private static bool GetMeasurementsValues(List<string> tableColumnNames, MeasureItem measureItem, object[] featureValues)
        {
            if (tableColumnNames == null || measureItem == null || featureValues == null)
                return false;
            
            for (int columnIndex = 0; columnIndex < tableColumnNames.Count; columnIndex++)
            {
                if (tableColumnNames[columnIndex] == "Name")
                    featureValues[columnIndex] = measureItem.Name;
                else if (tableColumnNames[columnIndex] == "Time")
                    featureValues[columnIndex] = measureItem.SubsetBounds.StartT + 1;
                else if (tableColumnNames[columnIndex] == "Z-Position")
                    featureValues[columnIndex] = measureItem.SubsetBounds.StartZ + 1;
                else
                {
                    IList<MeasureResult> measurements = measureItem.Measurements;
                    if (measurements != null)
                    {
                        foreach (MeasureResult measurement in measurements)
                        {
                            if (measurement != null && measurement.Name == tableColumnNames[columnIndex])
                            {
                                featureValues[columnIndex] = measurement.Value;
                                break;
                            }
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// The measurement columns follow first-seen order across all items. For example, item 1
        /// with Area and Perimeter and item 2 with Area and Length give the columns Area,
        /// Perimeter, Length. An empty or null item list adds no columns at all.
        /// </summary>
        private static void SetTableColumnsFromMeasureItems(TableDocument tableDocument, IList<MeasureItem> measureItems)
        {
            if (tableDocument != null && measureItems != null && measureItems.Count > 0)
            {
                string nameColumnCaption = Localizer.Instance.GetString("S_Name", "Name");
                AddTableColumn(tableDocument, "Name", nameColumnCaption, typeof(string), string.Empty);
                if (IsTimeLapse(measureItems)) AddTableColumn(tableDocument, "Time", Localizer.Instance.GetString("S_Time", "Time"), typeof(int), string.Empty);
                if (IsZStack(measureItems)) AddTableColumn(tableDocument, "Z-Position", Localizer.Instance.GetString("S_Z-Position", "Z-Position"), typeof(int), string.Empty);

                foreach (MeasureItem measureItem in measureItems)
                {
                    if (measureItem.Measurements != null)
                    {
                        foreach (MeasureResult measurement in measureItem.Measurements)
                            AddNewMeasurementColumn(tableDocument, measurement);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a column only the first time a measurement name appears. Its data type and unit
        /// come from that first result only when its value is non-null, and later results with the
        /// same name do not revisit the column.
        /// </summary>
        private static void AddNewMeasurementColumn(TableDocument tableDocument, MeasureResult measurement)
        {
            if (tableDocument != null && measurement != null)
            {
                if (!tableDocument.Columns.Contains(measurement.Name))
                {
                    // The column is added by name with the DataColumnCollection default type. Its
                    // type is then replaced here, before any rows exist, which is when a DataTable
                    // still allows that change.
                    System.Data.DataColumn column = tableDocument.Columns.Add(measurement.Name);

                    if (measurement.Value != null)
                    {
                        column.DataType = measurement.Value.GetType();
                        tableDocument.TableConfigView.Columns[measurement.Name].ColumnUnit = measurement.Unit;
                    }

                    // The localized name becomes the caption, which IsDataTableChanged later
                    // compares against. The column name stays the measurement's Name, used as the
                    // key for value lookup.
                    column.Caption = measurement.LocalizedName;
                    column.ColumnName = measurement.Name;
                }
            }
        }

        #endregion
    }

    #endregion
}
