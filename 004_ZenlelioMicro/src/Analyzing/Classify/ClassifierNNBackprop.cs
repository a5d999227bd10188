/*
 * Registers a classifier of type NNBackprop whose members return fixed values. Creating or looking
 * up a part yields null. Learn and Classify report 0 with index 0, and ClassifyMatrix sets pCount
 * to 0 and returns 0 without reading pFeatures or writing pClasses.
 */
using Zenlelio.Micro.Analyzing.Mathematics;
using Zenlelio.Micro.Analyzing.Regions;

namespace Zenlelio.Micro.Analyzing.Classify
{
	/// <summary>
	/// Zusammenfassung für ClassifierNNBackprop.
	/// </summary>
	internal class ClassifierNNBackprop : ClassifierBase
	{
        /// <summary>
        /// Delegates to AddClassPartNNBackprop, which returns null, so no part is stored.
        /// </summary>
        public override void AddClassPart(int classID, string className)
        {
            this.AddClassPartNNBackprop(classID, className);
        }


        internal ClassifierPartNNBackprop AddClassPartNNBackprop()
        {
            return null;
        }

        internal ClassifierPartNNBackprop AddClassPartNNBackprop(int ClassID, string className)
        {
            return null;
        }

        internal ClassifierPartNNBackprop ClassPartBox(int i)
        {
            return null;
        }



        internal ClassifierNNBackprop()
            : base()
        {
            ClassifierType = ClassifierTypes.NNBackprop;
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



        public override int ClassifyMatrix(MyMatrix pFeatures, int[] pClasses, out int pCount)
        {
            pCount = 0;
            return 0;
        }


    }
}
