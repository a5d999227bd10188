/*
 * Box class part holding per-feature lower and upper bounds as row vectors. They start empty and
 * learning sizes them through Initialize.
 */
using Zenlelio.Micro.Analyzing.Mathematics;

namespace Zenlelio.Micro.Analyzing.Classify
{
    internal class ClassifierBoxPart : ClassifierBasePart
    {
        private VectorRow min = new VectorRow();
        private VectorRow max = new VectorRow();

        public ClassifierBoxPart() { }
		public ClassifierBoxPart(int classID, string className) : base(classID, className)
		{
		}

		/// <summary>
		/// Getter-only, so callers change the contents but never the reference.
		/// </summary>
		internal VectorRow Min
        {
			get { return min; }

        }

		internal VectorRow Max
        {
			get { return max; }
        }
    }
}
