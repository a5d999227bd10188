/*
 * Reports progress for an operation that may delegate to a child. The state holds a base
 * percentage, an optional child progress and the child's weight. GetProgressInfo combines them as
 * the child's percent times the weight plus the base.
 */
using System;
using Zenlelio.Micro;

namespace Zenlelio.Micro.Processing
{
	#region DelegatingProgress
	internal class DelegatingProgress : IGetProgressInfo
	{
		private DelegatingProgressState state;

		public DelegatingProgressState State
		{
			get
			{
				return state;
			}

			set
			{
				state = value;
			}
		}

		/// <summary>
		/// Reads State once into a local so that one report uses a single state's values. For
		/// example, child 50, weight 0.4 and base 20 give 40, keeping the child's message and
		/// times. Before any state is set, the default state reports 0.
		/// </summary>
		public ProgressInfo GetProgressInfo()
		{
			DelegatingProgressState localState = this.State;
			IGetProgressInfo localChildProgress = localState.ChildProgress;
			double localBaseProgress = localState.BaseProgress;
			double localChildProgressWeight = localState.ChildProgressWeight;
			ProgressInfo result;
			if (localChildProgress == null)
			{
				result = new ProgressInfo(localBaseProgress);
			}
			else
			{
				result = localChildProgress.GetProgressInfo();
				double overallPercent = result.PercentComplete * localChildProgressWeight + localBaseProgress;
				if (overallPercent != result.PercentComplete)
				{
					result = new ProgressInfo(overallPercent, result.Message, result.TimeStarted,
						result.ExpectedRemainingTime, result.LastError);
				}
			}
			return result;
		}
	}
	#endregion

	internal struct DelegatingProgressState
	{
		/// <summary>
		/// Rejects a weight given without a child, a base outside 0..100 and a weight outside 0..1,
		/// so every constructed state stays within these ranges.
		/// </summary>
		public DelegatingProgressState(double baseProgress, IGetProgressInfo childProgress, double childProgressWeight)
			: this()
		{
			if (childProgress == null && childProgressWeight != 0.0)
			{
				string paramName = "childProgressWeight";
				throw new ArgumentException("childProgressWeight must be 0.0 when childProgress is null.", paramName);
			}
			if (baseProgress < 0.0 || baseProgress > 100.0)
			{
				throw new ArgumentOutOfRangeException("baseProgress", "baseProgress must be between 0.0 and 100.0.");
			}
			if (childProgressWeight < 0.0 || childProgressWeight > 1.0)
			{
				throw new ArgumentOutOfRangeException("childProgressWeight", "childProgressWeight must be between 0.0 and 1.0.");
			}
			this.ChildProgress = childProgress;
			this.BaseProgress = baseProgress;
			this.ChildProgressWeight = childProgressWeight;
		}

		public IGetProgressInfo ChildProgress { get; private set; }
		public double ChildProgressWeight { get; private set; }
		public double BaseProgress { get; private set; }
	}
}
