/*
 * Exception type for smart setup failures that carries a message, optionally an inner exception,
 * and optionally a separate title.
 */
using System;

namespace Zenlelio.Micro.SmartSetup
{
	[Serializable()]
	public class SmartException : Exception
	{
		string title = null;

		public SmartException()
			: base()
		{
		}
	
		public SmartException(string message)
			: base(message)
		{
		}

		/// <summary>
		/// The title comes first, and only the message goes to the base exception.
		/// </summary>
		public SmartException(string title, string message)
			: base(message)
		{
			this.title = title;
		}

		public SmartException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		public SmartException(string title, string message, Exception innerException)
			: base(message, innerException)
		{
			this.title = title;
		}
	}
}
