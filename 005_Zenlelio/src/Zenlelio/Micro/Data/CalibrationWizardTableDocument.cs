/*
 * Holds three chart settings for a table document (chart type, display options and the x-axis
 * column) and raises a separate event when each one actually changes. All three setters go through
 * one generic helper that compares the old and new values, stores the new one and only then builds
 * and sends the event args. The x-axis setter first checks the index against the raw table's
 * column count.
 */
using System;

namespace Zenlelio.Micro.Data
{
	public class CalibrationWizardTableDocument : TableDocument
	{
		public class ChartTypeEventArgs : EventArgs
		{
			public ChartTypeEventArgs(ChartType chartType)
			{
				ChartType = chartType;
			}

			public ChartType ChartType { get; private set; }
		}

		public class DisplayOptionsEventArgs : EventArgs
		{
			public DisplayOptionsEventArgs(ChartAndTableDisplayOptions displayOptions)
			{
				DisplayOptions = displayOptions;
			}

			public ChartAndTableDisplayOptions DisplayOptions { get; private set; }
		}

		public class XAxisColumnEventArgs : EventArgs
		{
			public XAxisColumnEventArgs(int xAxisColumn)
			{
				XAxisColumn = xAxisColumn;
			}

			public int XAxisColumn { get; private set; }
		}

		public event EventHandler<ChartTypeEventArgs> ChartTypeChanged;
		public event EventHandler<DisplayOptionsEventArgs> DisplayOptionsChanged;
		public event EventHandler<XAxisColumnEventArgs> XAxisColumnChanged;

		private ChartType chartType = ChartType.CategoryLine;
		private ChartAndTableDisplayOptions displayOptions = ChartAndTableDisplayOptions.ChartOnly;
		/// <summary>
		/// -1 is the default and, as the setter's error text says, stands for auto increment rather
		/// than a real column.
		/// </summary>
		private int xAxisColumn = -1;

		public CalibrationWizardTableDocument(string tableName, System.Data.DataTable dataTable)
			: base(tableName, dataTable)
		{
		}

		/// <summary>
		/// object.Equals decides the change, so assigning the current value raises no event; the
		/// field is written before the handler runs, so handlers reading the property see the new
		/// value, and the args factory runs only when a handler is attached.
		/// </summary>
		private void SetValue<T1, T2>(ref T1 target, T1 value, EventHandler<T2> handler, Func<T2> eventArgsFunc)
		{
			if (object.Equals(target, value) == false) {
				target = value;
				if (handler != null)
					handler.Invoke(this, eventArgsFunc());
			}
		}

		public ChartType ChartType
		{
			get
			{
				return chartType;
			}
			set
			{
				SetValue(ref chartType, value, ChartTypeChanged, () => new ChartTypeEventArgs(value));
			}
		}

		public ChartAndTableDisplayOptions DisplayOptions
		{
			get
			{
				return displayOptions;
			}
			set
			{
				SetValue(ref displayOptions, value, DisplayOptionsChanged, () => new DisplayOptionsEventArgs(value));
			}
		}

		public int XAxisColumn
		{
			get
			{
				return xAxisColumn;
			}
			set
			{
                // Valid values are -1 through Count-1: with 3 columns, 2 and -1 pass and 3 throws;
                // with zero columns only -1 passes. The check comes before SetValue, so a rejected
                // value leaves the field and events untouched.
                if (value < -1 || value >= RawTable.Columns.Count)
					throw new IndexOutOfRangeException(String.Format("Invalid index for XAxisColumn ({0}); valid range: 0 .. {1} or -1 for auto increment.", value, RawTable.Columns.Count - 1));

				SetValue(ref xAxisColumn, value, XAxisColumnChanged, () => new XAxisColumnEventArgs(value));
			}
		}
	}
}
