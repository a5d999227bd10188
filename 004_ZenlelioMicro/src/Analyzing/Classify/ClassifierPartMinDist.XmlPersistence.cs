/*
 * Holds one class of the minimum-distance classifier. Both XML hooks only call ClassifierPartStat,
 * so a part persists exactly what its base writes. The two constructors mirror the base ones, and
 * ClassifierMinDist uses the parameterless one when loading parts from XML.
 */
using Zenlelio.Micro.Analyzing.Mathematics;
using Zenlelio.Micro.Analyzing.Regions;

namespace Zenlelio.Micro.Analyzing.Classify
{
	/// <summary>
	/// Zusammenfassung für ClassifierPartMinDist.
	/// </summary>
	internal class ClassifierPartMinDist : ClassifierPartStat
	{
		//////////////////////////////////////////////////////////////////////
		// IXPersistable-Interface
		//////////////////////////////////////////////////////////////////////
		#region IXPersistable Members


		protected override void LoadFromXmlCore(Zenlelio.Micro.IXStorage st)
		{
			base.LoadFromXmlCore (st);
		}


		protected override void SaveToXmlCore(Zenlelio.Micro.IXStorage st)
		{
			base.SaveToXmlCore (st);			
		}

		#endregion

		public ClassifierPartMinDist() : base()
		{
		}


        public ClassifierPartMinDist(int classID, string className)
            : base(classID, className)
        {
        }
    }
}
