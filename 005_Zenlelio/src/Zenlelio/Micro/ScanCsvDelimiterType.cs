/*
 * Four CSV separators: comma, semicolon, tab and space; the enum carries the LocalizedEnum
 * attribute.
 */
using Zenlelio.Micro.Reflection;
using System.Diagnostics.CodeAnalysis;

namespace Zenlelio.Micro
{
    [LocalizedEnum]
    public enum ScanCSVDelimiterType
	{
		Comma,
		Semicolon,
		Tab,
		Space
	}
}
