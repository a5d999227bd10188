/*
 * Holds the start and stop settings of one timeline block: two offsets, two flags that say whether
 * a condition governs the start or the stop, and the condition texts. The constructor sets both
 * offsets to 0 and both flags to false. The condition texts start empty rather than null. Clone
 * returns a new instance carrying the two offsets, both flags and both condition texts.
 */
namespace Zenlelio.Micro.Acquisition.Controls.TimeLineEditor
{
	#region Using Directives
	using System;
	using System.Windows;
	#endregion
	
	public class TimeLineBlockData : DependencyObject, ICloneable
	{
		private string startCondition = string.Empty; 
		private string stopCondition = string.Empty;

		#region Constructors
		public TimeLineBlockData()
		{
			StopExperimentBlockOffset = 0;
			StartExperimentBlockOffset = 0;
			StopWithCondition = false;
			StartWithCondition = false;
		}
		#endregion Constructors
			
		public double StartExperimentBlockOffset
		{
			get;set;
		}

		public double StopExperimentBlockOffset
		{
			get;set;
		}
		public bool StartWithCondition
		{
			get;set;
		}
		
		public string StartCondition
		{
			get{ return startCondition; }
			set{ startCondition = value; }
		}
		public bool StopWithCondition
		{
			get;set;
		}
		
		public string StopCondition
		{
			get{ return stopCondition; }
			set{ stopCondition = value; }
		}
		#region ICloneable Members

		public object Clone()
		{
			return new TimeLineBlockData()
			{
				StartExperimentBlockOffset = this.StartExperimentBlockOffset,
				StopExperimentBlockOffset = this.StopExperimentBlockOffset,
				StartWithCondition = this.StartWithCondition,
				StartCondition = this.StartCondition,
				StopCondition = this.StopCondition,
				StopWithCondition = this.StopWithCondition				
			};
		}

		#endregion ICloneable Members
	}
}
