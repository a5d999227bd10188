/*
 * Declares a class part type that adds nothing to ClassifierBasePart beyond a parameterless
 * constructor.
 */
using Zenlelio.Micro.Analyzing.Mathematics;
using Zenlelio.Micro.Analyzing.Regions;

namespace Zenlelio.Micro.Analyzing.Classify
{
	/// <summary>
	/// Klasse für  ClassifierNearNeighbor2.
	/// </summary>
	internal class ClassifierNearNeighbor2 : ClassifierBasePart
	{
		public ClassifierNearNeighbor2() : base()
		{
		}
	}
}
