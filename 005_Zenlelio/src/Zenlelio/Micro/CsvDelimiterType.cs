/*
 * Lists three CSV field separators; the enum carries the LocalizedEnum attribute.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro
{
    [LocalizedEnum]
    public enum CSVDelimiterType
	{
		Comma,
		Semicolon,
		Tab
	}
}
