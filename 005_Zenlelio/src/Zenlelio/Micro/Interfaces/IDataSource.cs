/*
 * Holder exposing settable object, string, Int32 and double values, enabled and selected flags, a
 * minimum and maximum, and a list of items.
 */
using System.Collections.Generic;

namespace Zenlelio.Micro.Interfaces;

public interface IDataSource
{
	object Value { get; set; }

	string StringValue { get; set; }

	int Int32Value { get; set; }

	double DoubleValue { get; set; }

	bool IsEnabled { get; set; }

	bool IsSelected { get; set; }

	double Minimum { get; set; }

	double Maximum { get; set; }

	List<object> ListItems { get; set; }
}
