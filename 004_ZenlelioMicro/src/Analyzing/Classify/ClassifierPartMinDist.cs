/*
 * Statistical class part with nothing beyond an ID, name and mean; Bayes XML loading creates
 * these.
 */
namespace Zenlelio.Micro.Analyzing.Classify
{
	internal class ClassifierPartMinDist : ClassifierPartStat
    {
        public ClassifierPartMinDist() { }

		public ClassifierPartMinDist(int classID, string className) : base(classID, className)
		{
		}
    }
}
