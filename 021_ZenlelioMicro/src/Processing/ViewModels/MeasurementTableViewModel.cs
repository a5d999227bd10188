/*
 * Builds a table from a MeasurementDataProvider with one row per time point: a time column, an
 * optional markers column, one column per shown channel and valid non-background ROI, and one
 * column per ratio ROI. The two UpdateTableData overloads take a lock and run their core method on
 * the table document's creating dispatcher when it has one. The core method rebuilds the whole
 * table when the expected column count differs from the current one; otherwise it rewrites only
 * the requested time points through AddTableRows. AddTableRows adds any missing columns, then
 * appends a row or overwrites the existing one. Event handling on the config view is locked during
 * bulk writes, and NotifyDataChanged only signals while the table is visible.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Data.Views;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Graphics;
using CyriTix;
using Localizer_Micro = Zenlelio.Micro.Localizer;

namespace Zenlelio.Micro.Processing.ViewModels {
    public class MeasurementTableViewModel : DataGridViewModel {
        /// <summary>
        /// Column keys for the time and markers columns; their captions are localized separately
        /// and shown to the user.
        /// </summary>
        private const string TIME_COLUMN_NAME = "Time";
        private const string MARKERS_COLUMN_NAME = "Markers";
        /// <summary>
        /// These three strings are only labels passed to TimingSection.
        /// </summary>
        private const string UPDATE_TABLE_DATA_CORE_ADD_TABLE_COLUMN_NAME = "AddTableColumn";
        private const string ADD_TABLE_ROWS_ROI_FEATURES_NAME = "ROI-Features";
        private const string ADD_TABLE_ROWS_ROI_RATIOS_NAME = "ROI-Ratios";
        /// <summary>
        /// Drives NotifyDataChanged and the event-handling lock in OnTableVisibleChanged.
        /// </summary>
        private bool isTableVisible;
        /// <summary>
        /// Makes the dispatch decision in both UpdateTableData overloads one call at a time; when a
        /// dispatcher is present the core work runs later, after the lock is released.
        /// </summary>
        private readonly object syncObject = new object();
        private string id = string.Empty;

        /// <summary>
        /// Table manipulation is switched off, so users cannot edit the table's structure; columns
        /// and rows come only from the update methods.
        /// </summary>
        public MeasurementTableViewModel() {
            Data = new TableDocument();
            EnableTableManipulation = false;
        }

        /// <summary>
        /// Channels that AddTableRows and IsTableColumnChanged walk, from Start up to Start + Size
        /// - 1; both use it without a null check, so it must be set before any table update.
        /// </summary>
        public ImageDimensionRange ImageChannelRange {
            get;
            set;
        }

        /// <summary>
        /// Built on first read from the channel range and then cached; if ImageChannelRange is
        /// still null the result is empty, so the next read tries again.
        /// </summary>
        public string ID {
            get {
                if (string.IsNullOrEmpty(id)) {
                    id = GetBoundsString();
                }

                return id;
            }
            set {
                id = value;
                OnPropertyChanged("ID");
            }
        }

        /// <summary>
        /// Re-entrancy guard for SelectRoisItems: while it is true, further selection requests
        /// return at once.
        /// </summary>
        public bool IsItemSelectionSuspending {
            get;
            set;
        }
        /// <summary>
        /// Acts only on a real change, and updates locking and rows before raising the property
        /// change.
        /// </summary>
        public bool IsTableVisible {
            get {
                return isTableVisible;
            }
            set {
                if (isTableVisible != value) {
                    isTableVisible = value;
                    OnTableVisibleChanged();
                    OnPropertyChanged("IsTableVisible");
                }
            }
        }

        /// <summary>
        /// Returns the names of columns whose Select value is zero or more, in column order; an
        /// empty collection means nothing is selected.
        /// </summary>
        public Collection<string> GetAnySelectedColumns() {
            Collection<string> result = new Collection<string>();
            for (int i = 0; i < DataTableConfigView.Columns.Count; i++) {
                if (DataTableConfigView.Columns[i].Select >= 0) {
                    result.Add(DataTableConfigView.Columns[i].ColumnName);
                }
            }

            return result;
        }

        /// <summary>
        /// Applies the same Init(0, 0) reset that the core update methods use before a full
        /// rebuild.
        /// </summary>
        public void InitializeTableData() {
            if (DataTableConfigView != null) {
                DataTableConfigView.Init(0, 0);
            }
        }

        private delegate void UpdateTableDataCoreDelegate(
            MeasurementDataProvider measurementDataProvider,
            ImageDimensionRange displayTimeRange);

        /// <summary>
        /// With a creating dispatcher the core runs asynchronously through BeginInvoke, so this
        /// returns before any rows are written and the timing covers only the dispatch; otherwise
        /// it runs synchronously on the calling thread.
        /// </summary>
        public void UpdateTableData(
            MeasurementDataProvider measurementDataProvider,
            ImageDimensionRange displayTimeRange) {
            TimingSection ts1 = new TimingSection(this, 3, "UpdateTableData");
            lock (syncObject) {
                TableDocument tableDocument = Data as TableDocument;
                if (tableDocument == null) {
                    return;
                }

                if (tableDocument.CreatingDispatcher != null) {
                    UpdateTableDataCoreDelegate updateTableDataCoreDelegate = UpdateTableDataCore;
                    tableDocument.CreatingDispatcher.BeginInvoke(
                        updateTableDataCoreDelegate,
                        new object[] { measurementDataProvider, displayTimeRange });
                } else {
                    UpdateTableDataCore(measurementDataProvider, displayTimeRange);
                }
            }
            ts1.Stop();
        }

        /// <summary>
        /// Row index equals time point, because AddTableRows appends only when no row exists at
        /// that index. After a reset the rows before the display range must therefore be refilled
        /// first. Example: Start 5 and Size 3 with changed columns refills rows 0 to 4 and then
        /// writes 5, 6 and 7; without a column change only 5 to 7 are rewritten.
        /// </summary>
        private void UpdateTableDataCore(
            MeasurementDataProvider measurementDataProvider,
            ImageDimensionRange displayTimeRange) {
            // Locked so the many per-cell writes do not each fire events; it is unlocked only
            // after NotifyDataChanged.
            DataTableConfigView.LockEventHandling(true);
            if (IsTableColumnChanged(measurementDataProvider)) {
                DataTableConfigView.Init(0, 0);
                for (int i = 0; i < displayTimeRange.Start; i++) {
                    AddTableRows(measurementDataProvider, i);
                }
            }

            for (int i = displayTimeRange.Start; i < displayTimeRange.Start + displayTimeRange.Size; i++) {
                AddTableRows(measurementDataProvider, i);
            }

            // Refreshes the row collection after the writes.
            DataTableConfigView.UpdateRowsCollection();

            NotifyDataChanged();
            DataTableConfigView.LockEventHandling(false);
        }

        private delegate void UpdateTableDataCoreDelegate2(
            MeasurementDataProvider measurementDataProvider,
            int currentTimePoint,
            TableDocument tableDocument);

        /// <summary>
        /// Single time point overload used while measuring; it follows the same dispatch rule as
        /// the range overload.
        /// </summary>
        public void UpdateTableData(
            MeasurementDataProvider measurementDataProvider,
            int currentTimePoint) {
            TimingSection ts1 = new TimingSection(this, 2, "UpdateTableData");
            lock (syncObject) {
                TableDocument tableDocument = Data as TableDocument;
                if (tableDocument == null) {
                    return;
                }

                if (tableDocument.CreatingDispatcher != null) {
                    UpdateTableDataCoreDelegate2 updateTableDataCoreDelegate = UpdateTableDataCore2;
                    tableDocument.CreatingDispatcher.BeginInvoke(
                        updateTableDataCoreDelegate,
                        new object[] { measurementDataProvider, currentTimePoint, tableDocument });
                } else {
                    UpdateTableDataCore2(measurementDataProvider, currentTimePoint, tableDocument);
                }
            }
            ts1.Stop();
        }

        /// <summary>
        /// On a column change the table is rebuilt from 0 through currentTimePoint inclusive.
        /// Otherwise only that one row is appended or overwritten. Unlike the range version, this
        /// does not call UpdateRowsCollection.
        /// </summary>
        private void UpdateTableDataCore2(
            MeasurementDataProvider measurementDataProvider,
            int currentTimePoint,
            TableDocument tableDocument) {
            DataTableConfigView.LockEventHandling(true);
            if (IsTableColumnChanged(measurementDataProvider)) {
                DataTableConfigView.Init(0, 0);
                for (int i = 0; i <= currentTimePoint; i++) {
                    AddTableRows(measurementDataProvider, i);
                }
            } else {
                AddTableRows(measurementDataProvider, currentTimePoint);
            }

            NotifyDataChanged();
            DataTableConfigView.LockEventHandling(false);
        }

        /// <summary>
        /// Matches columns whose key ends with a ROI's UniqueName and replaces the caption text
        /// from its last underscore onward. Example: "GFP_ROI 2" becomes "GFP_" plus the new
        /// display name. Captions without an underscore are left alone, and the first matching ROI
        /// ends the search for that column.
        /// </summary>
        public void UpdateRoisDisplayNames(
            IList<GraphicElement> rois) {
            if (rois == null) {
                return;
            }

            TableDocument tableDocument = Data as TableDocument;
            if (tableDocument == null) {
                return;
            }

            foreach (DataColumn dataColumn in tableDocument.Columns) {
                foreach (GraphicElement roi in rois) {
                    if (!dataColumn.ColumnName.EndsWith(roi.UniqueName)) {
                        continue;
                    }
                    
                    string caption = dataColumn.Caption;
                    int index = caption.LastIndexOf("_");
                    if (index < 0) {
                        continue;
                    }

                    // Replace swaps every occurrence of the tail string, not only the last one.
                    string strTail = caption.Substring(index);
                    dataColumn.Caption = caption.Replace(strTail, "_" + PhysiologyHelper.GetRoiDisplayNameFromId(roi.DisplayId));
                    break;
                }
            }
        }

        /// <summary>
        /// Column keys are collected first and deleted afterwards, so the deletions cannot shift
        /// the indices being scanned. A column is removed when its key ends with any listed ROI's
        /// UniqueName. Data changed is raised even when the table is hidden, unlike
        /// NotifyDataChanged.
        /// </summary>
        public void RemoveTableData(
            IList rois) {
            TableDocument tableDocument = Data as TableDocument;
            if (tableDocument == null) {
                return;
            }
            
            List<string> removedColumns = new List<string>();
            int columnCount = tableDocument.ColumnCount;
            for (int i = 0; i < columnCount; i++) {
                foreach (GraphicElement roi in rois) {
                    if (tableDocument.Columns[i].ColumnName.EndsWith(roi.UniqueName)) {
                        removedColumns.Add(tableDocument.Columns[i].ColumnName);
                        break;
                    }
                }
            }

            foreach (string column in removedColumns) {
                tableDocument.AccessDataView.DeleteColumn(column);
            }

            tableDocument.RaiseDataChanged();
        }

        /// <summary>
        /// Same as the IList overload; the ROI sequence is enumerated once for each column.
        /// </summary>
        public void RemoveTableData(
            IEnumerable<GraphicElement> rois) {
            TableDocument tableDocument = Data as TableDocument;
            if (tableDocument == null) {
                return;
            }

            List<string> removedColumns = new List<string>();
            int columnCount = tableDocument.ColumnCount;
            for (int i = 0; i < columnCount; i++) {
                foreach (GraphicElement roi in rois) {
                    if (tableDocument.Columns[i].ColumnName.EndsWith(roi.UniqueName)) {
                        removedColumns.Add(tableDocument.Columns[i].ColumnName);
                        break;
                    }
                }
            }

            foreach (string column in removedColumns) {
                tableDocument.AccessDataView.DeleteColumn(column);
            }

            tableDocument.RaiseDataChanged();
        }

        /// <summary>
        /// Selects the cells of the current time-point row in every column whose key contains a
        /// selected ROI's UniqueName. The flag is set before SelectRows so that selection events
        /// raised from inside return early, and it is cleared on both exit paths.
        /// </summary>
        public void SelectRoisItems(
            IList<GraphicElement> selectedRois,
            int currentTimePoint) {
            if (selectedRois == null
                || selectedRois.Count < 1
                || currentTimePoint < 0
                || currentTimePoint >= DataTableAccessView.RowCount
                || IsItemSelectionSuspending) {
                return;
            }

            IsItemSelectionSuspending = true;
            List<int> rows = new List<int> { currentTimePoint };
            List<string> columnNames = new List<string>();
            List<int> columns = GetColumns(selectedRois, columnNames);
            // GetColumns returns null only for a null ROI list, which the guard above already
            // rejects, so this branch just restores the flag.
            if (columns == null) {
                IsItemSelectionSuspending = false;
                return;
            }

            int i;
            for (i = 0; i < columns.Count; i++) {
                // columns and columnNames are filled in parallel by GetColumns, so index i refers
                // to the same column in both.
                SelectRows(columns[i], rows, columnNames[i]);
            }

            IsItemSelectionSuspending = false;
        }

        /// <summary>
        /// Sets the time column's unit label to the provider's current unit and recomputes every
        /// row's relative time from the base time. Row i is taken to be time point i. It does
        /// nothing when there is no time column.
        /// </summary>
        public void ChangeDisplayTimeUnit(
            MeasurementDataProvider measurementDataProvider) {
            if (measurementDataProvider == null) {
                return;
            }

            if (!DataTableConfigView.Columns.Contains(TIME_COLUMN_NAME)) {
                return;
            }

            DataTableConfigView.LockEventHandling(true);
            DataTableConfigView.Columns[TIME_COLUMN_NAME].ColumnUnit = EnumExtensions.ToLocalizedString(
                measurementDataProvider.XAxisUnit);
            int rowCount = DataTableConfigView.Rows.Count;
            int columnId = DataTableConfigView.Columns.IndexOf(
                DataTableConfigView.Columns[TIME_COLUMN_NAME]);
            DateTime baseTime = measurementDataProvider.GetBaseTime();
            for (int i = 0; i < rowCount; i++) {
                DataTableAccessView.SetValue(
                    i,
                    columnId,
                    measurementDataProvider.GetRelativeTime(i, baseTime));
            }

            DataTableConfigView.LockEventHandling(false);
            NotifyDataChanged();
        }
        /// <summary>
        /// Does nothing for a null document or an existing key, so repeated calls for each row are
        /// harmless. The unit is written through TableConfigView under the same key, so that view
        /// must already contain the new column.
        /// </summary>
        private static void AddTableColumn(
            TableDocument tableDocument,
            string columnName,
            string columnCaption,
            Type columnDataType,
            string columnUnit) {
            if (tableDocument != null
                && !tableDocument.Columns.Contains(columnName)) {
                DataColumn column = tableDocument.Columns.Add(columnName, columnDataType);
                column.Caption = columnCaption;
                tableDocument.TableConfigView.Columns[columnName].ColumnUnit = columnUnit;
            }
        }

        /// <summary>
        /// Hidden tables get no data-changed signal; OnTableVisibleChanged refreshes the rows when
        /// the table is shown again.
        /// </summary>
        private void NotifyDataChanged() {
            if (IsTableVisible) {
                TableDocument tableDocument = Data as TableDocument;
                if (tableDocument != null) {
                    tableDocument.RaiseDataChanged();
                }
            }
        }

        /// <summary>
        /// Adds the time column only when neither its key nor its localized caption is already
        /// present; the caption check is ordinal and case sensitive.
        /// </summary>
        private void AddTimeColumn(
            MeasurementDataProvider measurementDataProvider) {
            if (measurementDataProvider == null) {
                return;
            }

            string columnCaption = Localizer_Micro.Instance.GetString("S_Time", "Time");
            if (!DataTableConfigView.Columns.Contains(TIME_COLUMN_NAME)) {
                bool conflict = false;
                foreach (DataTableColumnView dataTableColumnView in DataTableConfigView.Columns) {
                    if (string.Equals(dataTableColumnView.ColumnCaption, columnCaption, StringComparison.Ordinal)) {
                        conflict = true;
                        break;
                    }
                }
                if (!conflict) {
                    AddTableColumn(
                       Data as TableDocument,
                       TIME_COLUMN_NAME,
                       columnCaption,
                       typeof(double),
                       measurementDataProvider.XAxisUnit.ToLocalizedString());
                }
            }
        }

        /// <summary>
        /// Values are positional: time, then markers if present, then ROI values channel by
        /// channel, then ratios. They are written to columns 0, 1, 2 and so on, so their order must
        /// match the order in which the columns were first added. If the table has no row at this
        /// index, a new row is appended; otherwise that row is overwritten cell by cell.
        /// </summary>
        private void AddTableRows(
            MeasurementDataProvider measurementDataProvider,
            int currentTimePoint) {
            if (measurementDataProvider == null
                || measurementDataProvider.TimeSeriesMeasurementsStorage == null) {
                return;
            }

            TimingSection ts1 = new TimingSection(this, 1, "AddTableRows");
            AddTimeColumn(measurementDataProvider);

            TimingSection ts1_sub1 = new TimingSection(
                this,
                10,
                "GetRelativeTime");
            List<object> dataColumnList = new List<object>();
            double relativeTime = measurementDataProvider.GetRelativeTime(currentTimePoint, measurementDataProvider.GetBaseTime());
            dataColumnList.Add(relativeTime);
            ts1_sub1.Stop();

            // Once the provider has any markers, every row gets a marker string, which is empty at
            // time points without markers.
            if (measurementDataProvider.EventMarkersStorage != null
                && measurementDataProvider.EventMarkersStorage.EventMarkers.Count > 0) {
                string columnCaption = Localizer_Micro.Instance.GetString("S_Markers", "Markers");
                if (!DataTableConfigView.Columns.Contains(MARKERS_COLUMN_NAME)) {
                    AddTableColumn(Data as TableDocument, MARKERS_COLUMN_NAME, columnCaption, typeof(string), string.Empty);
                }

                string markersStr = string.Empty;
                List<CustomEventMarker> eventsMarker = measurementDataProvider.GetEventMarkersAt(currentTimePoint);
                if (eventsMarker != null
                    && eventsMarker.Count > 0) {
                    for (int i = 0; i < eventsMarker.Count; i++) {
                        // Entries are joined by newlines. Example: markers A "start" and B "stim"
                        // give "A: start\nB: stim".
                        markersStr = markersStr + eventsMarker[i].Name + ": " + eventsMarker[i].Description;
                        if (i != eventsMarker.Count - 1) {
                            markersStr += "\n";
                        }
                    }
                }
                dataColumnList.Add(markersStr);
            }

            TimingSection ts1_sub2 = new TimingSection(
                this,
                11,
                ADD_TABLE_ROWS_ROI_FEATURES_NAME);
            // Channels with no measurements in storage are skipped entirely.
            int displayEndIndex = ImageChannelRange.Start + ImageChannelRange.Size;
            for (int j = ImageChannelRange.Start; j < displayEndIndex; j++) {
                if (!measurementDataProvider.TimeSeriesMeasurementsStorage.ChannelRoisMeasurements.ContainsKey(j)) {
                    continue;
                }
                // One-based channel number, used only in the fallback caption.
                int channelPos = j + 1;
                string channelName = measurementDataProvider.GetLocalizedChannelName(j);
                RoiFeaturesMeasurements roiFeatureMeasurements = measurementDataProvider.TimeSeriesMeasurementsStorage.ChannelRoisMeasurements[j];
                int roiCount = roiFeatureMeasurements.Keys.Count;
                // The keys are copied to an array and indexed from it.
                string[] keys = new string[roiCount];
                roiFeatureMeasurements.Keys.CopyTo(keys, 0);
                for (int k = 0; k < roiCount; k++) {
                    string roiId = keys[k];
                    if (!measurementDataProvider.IsValidNonBackgoundRoi(roiId)) {
                        continue;
                    }

                    // A ROI with no measurement at this time point adds no value to this row.
                    if (!measurementDataProvider.ContainsMeasurement(roiId, j, currentTimePoint)) {
                        continue;
                    }

                    string roiDisplayName = measurementDataProvider.GetRoiDisplayName(roiId);

                    string columnName = PhysiologyHelper.GetChannelRoiKey(j, roiId);
                    // Without a channel name the caption uses the localized "Channel", the
                    // one-based number and the ROI name. Example: channel index 1 with ROI name
                    // "R3" gives "Channel_2_R3".
                    string columnCaption = string.IsNullOrEmpty(channelName)
                        ? Localizer_Micro.Instance.GetString("S_Channel", "Channel") + "_" + channelPos + "_" + roiDisplayName
                        : channelName + "_" + roiDisplayName;
                    if (!DataTableConfigView.Columns.Contains(columnName)) {
                        TimingSection ts1_sub2_sub1 = new TimingSection(
                            this,
                            4,
                            UPDATE_TABLE_DATA_CORE_ADD_TABLE_COLUMN_NAME);
                        AddTableColumn(
                            Data as TableDocument,
                            columnName,
                            columnCaption,
                            typeof(double),
                            string.Empty);
                        ts1_sub2_sub1.Stop();
                    }

                    dataColumnList.Add(
                        measurementDataProvider.GetCorrectedMeasurementValue(
                            roiId,
                            j,
                            currentTimePoint));
                }
            }
            ts1_sub2.Stop();

            TimingSection ts1_sub3 = new TimingSection(
               this,
               12,
               ADD_TABLE_ROWS_ROI_RATIOS_NAME);
            if (measurementDataProvider.RatioMeasurementsStorage != null
                && measurementDataProvider.RatioMeasurementsStorage.RoiFeaturesMeasurements.Count > 0) {
                int roiCount = measurementDataProvider.RatioMeasurementsStorage.RoiFeaturesMeasurements.Keys.Count;
                string[] keys = new string[roiCount];
                measurementDataProvider.RatioMeasurementsStorage.RoiFeaturesMeasurements.Keys.CopyTo(keys, 0);
                for (int j = 0; j < roiCount; j++) {
                    string roiId = keys[j];
                    if (!measurementDataProvider.IsValidNonBackgoundRoi(roiId)) {
                        continue;
                    }

                    string roiDisplayName = measurementDataProvider.GetRoiDisplayName(roiId);

                    string columnName = "Ratio_" + roiId;
                    string columnCaption = Localizer_Micro.Instance.GetString("Physiology_Ratio", "Ratio")
                        + "_" + roiDisplayName;
                    if (!DataTableConfigView.Columns.Contains(columnName)) {
                        TimingSection ts1_sub2_sub1 = new TimingSection(
                           this,
                           5,
                           UPDATE_TABLE_DATA_CORE_ADD_TABLE_COLUMN_NAME);
                        AddTableColumn(
                            Data as TableDocument,
                            columnName,
                            columnCaption,
                            typeof(double),
                            string.Empty);
                        ts1_sub2_sub1.Stop();
                    }

                    // Clamps to the last stored ratio value. Example: with 4 values and time point
                    // 6, index 3 is used.
                    int measurementPos = Math.Min(
                        measurementDataProvider.RatioMeasurementsStorage.RoiFeaturesMeasurements[roiId]["Ratio"].Count - 1,
                        currentTimePoint);
                    object measurementValue = measurementDataProvider.RatioMeasurementsStorage.RoiFeaturesMeasurements[roiId]["Ratio"][measurementPos];
                    dataColumnList.Add(measurementValue);
                }
            }
            ts1_sub3.Stop();

            TimingSection ts1_sub4 = new TimingSection(
                this,
                6,
                UPDATE_TABLE_DATA_CORE_ADD_TABLE_COLUMN_NAME);
            // Appending puts the row at index RowCount, which equals currentTimePoint when time
            // points are written in order starting from 0.
            if (DataTableAccessView.RowCount <= currentTimePoint) {
                object[] dataRows = new object[dataColumnList.Count];
                dataColumnList.CopyTo(dataRows, 0);
                DataTableAccessView.AddDataRow(dataRows);
            } else {
                for (int j = 0; j < dataColumnList.Count; j++) {
                    DataTableAccessView.SetValue(currentTimePoint, j, dataColumnList[j]);
                }
            }
            ts1_sub4.Stop();
            ts1.Stop();
        }

        /// <summary>
        /// Predicts the column count from the storage and compares it with the table's. The count
        /// starts at 1 for the time column and adds each valid non-background ROI in every shown
        /// channel, plus each valid ratio ROI. Example: two channels with 3 valid ROIs each and no
        /// ratios give 7, so a 7-column table counts as unchanged. A missing provider or storage
        /// always counts as changed.
        /// </summary>
        private bool IsTableColumnChanged(MeasurementDataProvider measurementDataProvider) {
            if (measurementDataProvider == null
                || measurementDataProvider.TimeSeriesMeasurementsStorage == null) {
                return true;
            }

            int count = 1;
            int displayEndIndex = ImageChannelRange.Start + ImageChannelRange.Size;
            for (int j = ImageChannelRange.Start; j < displayEndIndex; j++) {
                if (measurementDataProvider.TimeSeriesMeasurementsStorage.ChannelRoisMeasurements.ContainsKey(j)) {
                    RoiFeaturesMeasurements roiFeatureMeasurements =
                        measurementDataProvider.TimeSeriesMeasurementsStorage.ChannelRoisMeasurements[j];
                    foreach (string roiId in roiFeatureMeasurements.Keys) {
                        if (!measurementDataProvider.IsValidNonBackgoundRoi(roiId)) {
                            continue;
                        }

                        count++;
                    }
                }
            }

            if (measurementDataProvider.RatioMeasurementsStorage != null
                && measurementDataProvider.RatioMeasurementsStorage.RoiFeaturesMeasurements.Count > 0) {
                foreach (string roiId in measurementDataProvider.RatioMeasurementsStorage.RoiFeaturesMeasurements.Keys) {
                    if (!measurementDataProvider.IsValidNonBackgoundRoi(roiId)) {
                        continue;
                    }

                    count++;
                }
            }

            return count != DataTableAccessView.ColumnCount;
        }

        /// <summary>
        /// Lists the one-based channel numbers joined by "+", after the localized "Channel_".
        /// Example: Start 0 and Size 3 give "Channel_1+2+3".
        /// </summary>
        private string GetBoundsString() {
            if (ImageChannelRange == null) {
                return string.Empty;
            }

            int start = ImageChannelRange.Start;
            int end = ImageChannelRange.Size + start;
            string str = Localizer_Micro.Instance.GetString("S_Channel", "Channel") + "_";
            for (int i = start; i < end; i++) {
                str += i + 1;
                if (i < end - 1) {
                    str += "+";
                }
            }

            return str;
        }

        /// <summary>
        /// Matches by substring with Contains, which is looser than the EndsWith test used when
        /// removing columns. Each column index is added only once, even when several ROIs match it.
        /// Indices and keys are appended to the two lists in the same order.
        /// </summary>
        private List<int> GetColumns(
            IList<GraphicElement> selectedRois,
            List<string> columnNames) {
            if (selectedRois == null) {
                return null;
            }

            if (columnNames == null) {
                columnNames = new List<string>();
            }
            List<int> columns = new List<int>();
            List<string> columnKeys = DataTableAccessView.GetColumnKeys();
            foreach (GraphicElement selectedRoi in selectedRois) {
                for (int j = 0; j < columnKeys.Count; j++) {
                    if (!columnKeys[j].Contains(selectedRoi.UniqueName) || columns.Contains(j)) {
                        continue;
                    }

                    columns.Add(j);
                    columnNames.Add(columnKeys[j]);
                }
            }

            return columns;
        }

        /// <summary>
        /// While hidden, config-view events stay locked. Showing the table unlocks them and
        /// refreshes the rows, which also picks up updates that were skipped by NotifyDataChanged.
        /// </summary>
        private void OnTableVisibleChanged() {
            if (IsTableVisible) {
                DataTableConfigView.LockEventHandling(false);
                DataTableConfigView.UpdateRowsCollection();
            } else {
                DataTableConfigView.LockEventHandling(true);
            }
        }
    }
}
