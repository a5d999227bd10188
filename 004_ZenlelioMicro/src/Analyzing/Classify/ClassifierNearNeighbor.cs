/*
 * Registers a classifier of type NearNeighbor whose members return fixed values. Adding or looking
 * up a part yields null and stores nothing. Learn reports 0, and Classify sets index to 0 and
 * reports 0 for any input.
 */
using Zenlelio.Micro.Analyzing.Mathematics;
using Zenlelio.Micro.Analyzing.Regions;

namespace Zenlelio.Micro.Analyzing.Classify
{
	/// <summary>
	/// Zusammenfassung für ClassifierNearNeighbor.
	/// </summary>
	internal class ClassifierNearNeighbor : ClassifierBase
	{
		private const int NNSAMPLES_MAX = 8;



        /// <summary>
        /// Delegates to AddClassPartNearNeighbor, which returns null, so ClassifierParts stays
        /// unchanged.
        /// </summary>
        public override void AddClassPart(int classID, string className)
        {
            AddClassPartNearNeighbor(classID, className);
        }

        internal ClassifierPartNearNeighbor AddClassPartNearNeighbor()
        {
            return null;
        }

        internal ClassifierPartNearNeighbor AddClassPartNearNeighbor(int ClassID, string className)
        {
            return null;
        }

        internal ClassifierPartNearNeighbor ClassPartNearNeighbor(int i)
        {
            return null;
        }

        internal ClassifierNearNeighbor()
            : base()
        {
            ClassifierType = ClassifierTypes.NearNeighbor;
        }




        public override int Learn(LearnSamples pLearnSamples, int para)
        {
            return 0;
        }




        public override int Classify(VectorCol feats, out int index)
        {
            index = 0;
            return 0;
        }
    }
}
