/*
 * Declares an empty ClassifierBox with no state or behaviour.
 */
using BOOL = System.Boolean;

namespace Zenlelio.Micro.Analyzing.Measurement
{
	internal class ClassifierBox
	{
		public ClassifierBox()
		{
		}
	}
}
