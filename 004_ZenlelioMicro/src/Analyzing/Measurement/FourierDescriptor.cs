namespace Zenlelio.Micro.Analyzing.Measurement
{
	/// <summary>
	/// A Fourier descriptor.
	/// </summary>
	public struct FourierDescriptor
	{
		/// <summary>
		/// The A value.
		/// </summary>
		public double A;
		/// <summary>
		/// The B value.
		/// </summary>
		public double B;
		/// <summary>
		/// The C value.
		/// </summary>
		public double C;
		/// <summary>
		/// The D value.
		/// </summary>
		public double D;
	}
}
