using System;

namespace Zenlelio.Micro
{
	/// <summary>
	/// Carries the native status code alongside the native error text.
	/// </summary>
	public class LicensingLayerException : Exception
	{
		/// <summary>
		/// Fixed result code used only by LicensingLayerSpoofException. It must not collide with
		/// codes that the native layer returns.
		/// </summary>
		private static int spoofCLL = -9001;
		/// <summary>
		/// LicensingLayer return code to indicate that a license was 
		/// requested that isn't actually provided in the XML license file.
		/// </summary>
		static public int SPOOFCLL
		{
			get { return spoofCLL; }
		}

		private int resultCode;

		public int ResultCode
		{
			get
			{ return resultCode; }
		}

		/// <summary>
		/// Creates a new instance of the <see cref="LicensingLayerException"/> class with the specified message.
		/// </summary>
		/// <param name="message">The error message.</param>
		/// <param name="resultCode">The status code.</param>
		public LicensingLayerException(string message, int resultCode)
			: base(message)
		{
			this.resultCode = resultCode;
		}
	}

	/// <summary>
	/// Always raised with the SPOOFCLL code, so handlers can recognise it by ResultCode.
	/// </summary>
	class LicensingLayerSpoofException : LicensingLayerException
	{
		public LicensingLayerSpoofException()
			: base("Suspected Spoof", SPOOFCLL)
		{
		}
	}
}
