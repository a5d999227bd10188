using Zenlelio.Micro.Analyzing.Processing;

namespace Zenlelio.Micro.Analyzing.Measurement
{
    /// <summary>
    /// The ADD image modes for the Processor Measure2D class.
    /// </summary>
    public enum AddImageMode
    {
        /// <summary>
        /// Depends on the images type.
        /// </summary>
        Default,
        /// <summary>
        /// Do an RGB conversion.
        /// </summary>
        RGB,
        /// <summary>
        /// Do an HLS conversion.
        /// </summary>
        HLS,
        /// <summary>
        /// Do an Gray conversion.
        /// </summary>
        Gray,
    }

		/// <summary>
		/// The fourier normalize modes for the Measure2D class.
		/// </summary>
		public enum FourierNormalize
		{
			/// <summary>
			/// Fourier preserving original orientation and range.
			/// </summary>
			Original = 0,

			/// <summary>
			/// Fourier range normalized (size is 1.0).
			/// </summary>
			Scale = 1,

			/// <summary>
			/// Fourier ange normalized (normal direction 0 degree).
			/// </summary>
			Angle = 2,

			/// <summary>
			/// Fourier both normalized.
			/// </summary>
			AngleAndScale = 3
		}

		/// <summary>
		/// The draw shapes modes for the Measure2D class.
		/// </summary>
		public enum DrawShapesType
		{
				/// <summary>
				/// The regions polygon drawing option
				/// </summary>
				Polygon,
				/// <summary>
				/// The regions bounding polygon drawing option
				/// </summary>
				BoundingPolygon,
				/// <summary>
				/// The regions outer bounding polygon drawing option
				/// </summary>
				OuterBoundingPolygon,
				/// <summary>
				/// The regions oriented rectangle drawing option
				/// </summary>
				OrientedRectangle,
				/// <summary>
				/// The regions Octangle drawing option
				/// </summary>
				Octangle,
				/// <summary>
				/// The regions Fourier polygon drawing option
				/// </summary>
				FourierPolygon,
				/// <summary>
				/// The regions diameter polygon drawing option
				/// </summary>
				Circle,
				/// <summary>
				/// The regions center drawing option
				/// </summary>
				Center,
				/// <summary>
				/// The regions minimum feret drawing option
				/// </summary>
				FeretMin,
				/// <summary>
				/// The regions maximum feret drawing option
				/// </summary>
				FeretMax,
				/// <summary>
				/// The regions text drawing option
				/// </summary>
				Text,
		}
}
