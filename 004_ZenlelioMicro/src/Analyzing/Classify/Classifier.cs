/*
 * Defines the base classifier, whose single-vector Classify subclasses override. The batch
 * overload calls it once per vector and returns one class index per input row.
 */
namespace Zenlelio.Micro.Analyzing.Classify
{
	internal class Classifier
	{
		public virtual bool CanClassifySingle
		{
			get
			{
				return true;
			}
		}

		public virtual int FeatureCount { get; set; }

		public virtual int ClassCount { get; set; }

		public virtual int Classify(double[] values)
		{
			return 0;
		}

		public virtual int[] Classify(double[][] values)
		{
		    // A null outer array throws on Length, and an empty one gives an empty result.
		    var n = values.Length;
		    var result = new int[n];
            for(int i = 0; i < n; i++)
            {
                result[i] = Classify(values[i]);
            }
		    return result;
		}
	}
}
