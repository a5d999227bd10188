/*
 * Class part that owns a sample matrix, created empty with the part. SampleMatrix exposes the same
 * instance read-only, so callers can fill it but not replace it.
 */
using Zenlelio.Micro.Analyzing.Mathematics;
using Zenlelio.Micro.Analyzing.Regions;

namespace Zenlelio.Micro.Analyzing.Classify
{
	internal class ClassifierPartNearNeighbor : ClassifierBasePart
	{
        private MyMatrix sampleMatrix = new MyMatrix();

        public MyMatrix SampleMatrix
        {
            get
            {
                return sampleMatrix;
            }
        }



        public ClassifierPartNearNeighbor() : base()
        {
        }

        public ClassifierPartNearNeighbor(int classID, string className)
            : base(classID, className)
        {
        }
	}
}
