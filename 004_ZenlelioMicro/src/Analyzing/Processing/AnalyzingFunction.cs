/*
 * Wraps the analyzer chosen for an image analysis setting and forwards each wizard operation to
 * it. When no analyzer was found, every operation is a no-op and the data and channel queries
 * return null. Segment, ChannelSegmentWizard and SegmentWizard pass the interactive flag through
 * and always give false as the third argument. The lazily created AnalyzingParameter is a separate
 * object from the parameter the wizards keep.
 */
using System.Collections.Generic;
using Zenlelio.Micro.Analyzing.Apl;
using Zenlelio.Micro.Analyzing.Regions;
using System.Windows;

namespace Zenlelio.Micro.Analyzing.Processing
{
	public class AnalyzingFunction
	{
		private Analyzer2dParameter analyzingParameter;

		private IAnalyzer2d analyzer;

		public AnalyzingFunction(ImageAnalysisSetting ias)
		{
			// May be null; every member below checks for that instead of calling through.
			this.analyzer = Analyzer2dHelper.GetAnalyzer(ias);
		}


		public Analyzer2dParameter AnalyzingParameter
		{
			get
			{
				// Created on first access and reused afterwards, so values written by one caller
				// remain for the next.
				if (this.analyzingParameter == null)
				{
					this.analyzingParameter = new Analyzer2dParameter();
				}
				return this.analyzingParameter;
			}
		}


		public Analyzer2dData AnalyzerData
		{
			get
			{
				if (this.Analyzer == null)
				{
					return null;
				}
				return this.Analyzer.AnalyzerData;
			}
		}


		public IAnalyzer2d Analyzer
		{
			get
			{
				return this.analyzer;
			}
		}


		public System.Collections.Generic.List<ImageChannelInformation> GetAdditionalChannels()
		{
			if (this.analyzer == null)
			{
				return null;
			}
			return this.analyzer.GetAdditionalChannels();
		}

		public void ResetSegmenter(Analyzer2dParameter ap)
		{
			if (this.analyzer == null)
			{
				return;
			}
			this.analyzer.ResetSegmenter(ap);
		}

		public void UpdateSegmenter(Analyzer2dParameter ap)
		{
			if (this.analyzer == null)
			{
				return;
			}
			this.analyzer.UpdateSegmenter(ap);
		}


		public void Segment(Analyzer2dParameter ap, bool interactive)
		{
			if (this.analyzer == null)
			{
				return;
			}
			this.analyzer.Segment(ap, interactive, false);
		}


		public void ChannelSegmentWizard(Analyzer2dParameter ap, bool interactive)
		{
			if (this.analyzer == null)
			{
				return;
			}
			this.analyzer.ChannelSegmentWizard(ap, interactive, false);
		}


		public void SegmentWizard(Analyzer2dParameter ap, bool interactive)
		{
			if (this.analyzer == null)
			{
				return;
			}
			this.analyzer.SegmentWizard(ap, interactive, false);
		}


		public void Connect(Analyzer2dParameter ap)
		{
			if (this.analyzer == null)
			{
				return;
			}
			this.analyzer.Connect(ap);
		}


		public void SemiSegment(Analyzer2dParameter ap, double x, double y, Parameters.AnalysisInteractiveParameterBase interactiveParameters)
		{
			if (this.analyzer == null)
			{
				return;
			}
			this.analyzer.SemiSegment(ap, x, y, interactiveParameters);
		}


		public void MeasureAll(Analyzer2dParameter ap)
		{
			if (this.analyzer == null)
			{
				return;
			}
			this.analyzer.MeasureAll(ap);
		}
	}
}
