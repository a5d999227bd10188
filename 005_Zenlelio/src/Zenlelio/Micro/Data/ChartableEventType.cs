/*
 * Kinds of change a chartable source reports: values changed, objects inserted or objects deleted.
 */
namespace Zenlelio.Micro.Data
{
    public enum ChartableEventType
	{
		ValuesChanged,
		ObjectsInserted,
		ObjectsDeleted
	}
}
