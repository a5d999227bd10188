/*
 * Represents one class of the Mahalanobis classifier. It adds nothing to ClassifierPartStat, whose
 * Mean ClassifierMaha fills during learning and measures against when classifying.
 */
using Zenlelio.Micro.Analyzing.Mathematics;
using Zenlelio.Micro.Analyzing.Regions;

namespace Zenlelio.Micro.Analyzing.Classify
{
	/// <summary>
	/// Zusammenfassung für ClassifierMahaPart.
	/// </summary>
	internal class ClassifierMahaPart : ClassifierPartStat
	{
		/// <summary>
		/// LoadFromXml uses this constructor before reading the part's data.
		/// </summary>
		public ClassifierMahaPart() : base()
		{
		}
        public ClassifierMahaPart(int classID, string className)
            : base(classID, className)
        {
		}
    }
}
