/*
 * Defines the base for per-class segmenters, a processing object that pairs a region class with
 * its segmenter, and a list of those objects. A segmenter creates a processing object through
 * GetSegmenterClassProc and later receives it back in Segment. The base versions return null and
 * do nothing. The collection reports the largest border that any of its segmenters needs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro.Analyzing.Regions;
using CyriTix;
using Zenlelio.Micro.Analyzing.Apl;

namespace Zenlelio.Micro.Analyzing.Processing
{
	public abstract class SegmenterClassBase
	{
		private int borderSize = 0;

		public SegmenterClassBase(string name)
		{
			this.Name = name;
		}

		public virtual int BorderSize
		{
			get
			{
				return this.borderSize;
			}
			set
			{
				this.borderSize = value;
			}
		}

		public string Name
		{
			get;
			set;
		}

		/// <summary>
		/// Discards every existing parameter set on the class and installs one "Segmentation" set,
		/// which the abstract overload then fills.
		/// </summary>
		public void InitializeParameters(RegionClass rc)
		{
			rc.AnalysisParametersCollection.Clear();
			Zenlelio.Micro.Analyzing.Parameters.AnalysisParameters ap = new Zenlelio.Micro.Analyzing.Parameters.AnalysisParameters("Segmentation", "SegmenterClassBuiltinDefault");
			rc.AnalysisParametersCollection.Add(ap);

			this.InitializeParameters(ap);
		}

		public abstract void InitializeParameters(Micro.Analyzing.Parameters.AnalysisParameters parameters);

		public virtual void Segment(SegmenterClassProcBase scp, ImageAccessor subimage, Analyzer2dData analyzerData, Analyzer2dFunctions functions,
			bool interactive, int validBitsPerPixel, Regions2dCollection regionsCollection, RegionClass regionClass, int borderSize, int particleSize, SegmentReturnPara segmentReturnPara)
		{

		}

		public virtual SegmenterClassProcBase GetSegmenterClassProc(RegionClass rc, bool isColor)
		{
			return null;
		}
	}

	public class SegmenterClassProcBase
	{
		public SegmenterClassProcBase(RegionClass rc, SegmenterClassBase segmenter)
		{
			this.RegionClass = rc;
			this.Segmenter = segmenter;
		}

		public RegionClass RegionClass
		{
			get;
			set;
		}

		public SegmenterClassBase Segmenter
		{
			get;
			set;
		}
	}

	public class SegmenterClassProcCollection : List<SegmenterClassProcBase>
	{
		public SegmenterClassProcCollection()
		{

		}

		/// <summary>
		/// Returns the largest BorderSize over all entries, or 0 when the list is empty. For
		/// example, sizes 0, 3 and 2 give 3.
		/// </summary>
		public int GetBorderSize()
		{
			int border = 0;
			foreach (SegmenterClassProcBase sc in this)
			{
				border = Math.Max(border, sc.Segmenter.BorderSize);
			}
			return border;
		}
	}
}
