/*
 * Class part type that adds no state to ClassifierBasePart. It only forwards its two constructors,
 * the second passing class ID and name to the base.
 */
using Zenlelio.Micro.Analyzing.Mathematics;
using Zenlelio.Micro.Analyzing.Regions;

namespace Zenlelio.Micro.Analyzing.Classify
{
	/// <summary>
	/// Zusammenfassung für ClassifierPartNNBackprop.
	/// </summary>
	internal class ClassifierPartNNBackprop : ClassifierBasePart
	{
        public ClassifierPartNNBackprop() : base()
        {
        }

        public ClassifierPartNNBackprop(int classID, string className)
            : base(classID, className)
        {
		}
	}
}
