/*
 * A plain dictionary of graphic element descriptions keyed by string.
 */
using System.Collections.Generic;

namespace Zenlelio.Micro.Analyzing
{
	public class GraphicElementInfoDictionary : Dictionary<string, GraphicElementInfo>
	{
	}
}
