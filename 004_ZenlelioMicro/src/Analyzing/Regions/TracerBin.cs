/*
 * Gives callers the tracer settings and Trace calls through ITracerBase and passes each one on to
 * a private TracerBinInternal instance. Only part of TracerBase's settings is exposed: the region
 * output state is reached only through the callback. Trace(Image2d), like the other overloads,
 * lets exceptions through to the caller.
 */
using System;
using System.Diagnostics;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Analyzing.Regions
{
	internal class TracerBin : ITracerBase
	{
		/// <summary>
		/// Created when the wrapper is created and used for the wrapper's whole lifetime, so all
		/// settings and callbacks apply to this single instance.
		/// </summary>
		TracerBase tracer = new TracerBinInternal();

		#region ITracer 

		public int CurrentID
		{
			get { return tracer.CurrentID; }
			set { tracer.CurrentID = value; }
		}

		public double ThresholdLow
		{
			get { return tracer.ThresholdLow; }
			set { tracer.ThresholdLow = value; }
		}

		public double ThresholdLow2
		{
			get { return tracer.ThresholdLow2; }
			set { tracer.ThresholdLow2 = value; }
		}

		public double ThresholdLow3
		{
			get { return tracer.ThresholdLow3; }
			set { tracer.ThresholdLow3 = value; }
		}

		public double ThresholdHigh
		{
			get { return tracer.ThresholdHigh; }
			set { tracer.ThresholdHigh = value; }
		}

		public double ThresholdHigh2
		{
			get { return tracer.ThresholdHigh2; }
			set { tracer.ThresholdHigh2 = value; }
		}

		public double ThresholdHigh3
		{
			get { return tracer.ThresholdHigh3; }
			set { tracer.ThresholdHigh3 = value; }
		}

		public long MinArea
		{
			get { return tracer.MinArea; }
			set { tracer.MinArea = value; }
		}

		public bool Connectivity8
		{
			get { return tracer.Connectivity8; }
			set { tracer.Connectivity8 = value; }
		}

		public bool TraceBackground
		{
			get { return tracer.TraceBackground; }
			set { tracer.TraceBackground = value; }
		}

		public MeasureFrame MeasureFrame
		{
			get { return tracer.MeasureFrame; }
			set { tracer.MeasureFrame = value; }
		}

		#endregion

		public Int32 Trace(ImageAccessor maskImage)
		{
			return tracer.Trace(maskImage);
		}

		public Int32 Trace(Image2d image)
		{
			return tracer.Trace(image);
		}

		public int Trace(Image2d image, Image2d image2, Image2d image3)
		{
			return tracer.Trace(image, image2, image3);
		}

		public Int32 Trace(Chord[] chords)
		{
			return tracer.Trace(chords);
		}

		public Int32 Trace(Regions2d regions)
		{
			return tracer.Trace(regions);
		}

		public Int32 Trace(ChordHarp chordharp)
		{
			return tracer.Trace(chordharp);
		}

		/// <summary>
		/// The callback is stored on the inner tracer and receives it, not this wrapper.
		/// </summary>
		public void SetOutRegionCallback(OutRegionCallback callback)
		{
			tracer.SetOutRegionCallback(callback);
		}

	}
}
