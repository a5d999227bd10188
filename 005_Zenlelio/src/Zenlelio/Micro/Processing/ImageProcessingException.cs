using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Zenlelio.Micro.Processing
{
	/// <summary>
	/// Represents errors that occur during image procession.
	/// </summary>
	[Serializable]
	public class ImageProcessingException : Exception
	{
		/// <summary>
		/// Function name, part of serialized data under "functionName".
		/// </summary>
		private readonly string function;

		public ImageProcessingException()
		{
		}

		public ImageProcessingException(string message)
			: base(message)
		{
		}

		public ImageProcessingException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		public ImageProcessingException(string functionOrPrimitive, string message)
			: this(functionOrPrimitive, message, null)
		{
		}

		public ImageProcessingException(string functionOrPrimitive, string message, Exception innerException)
			: base(message, innerException)
		{
			function = functionOrPrimitive;
		}

		/// <summary>
		/// Constructor required for serialization.
		/// </summary>
		/// <param name="info">The serialization info.</param>
		/// <param name="context">The streaming context.</param>
		protected ImageProcessingException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			if (info != null)
			{
				// Must match the key in GetObjectData or the name is lost in transit.
				function = info.GetString("functionName");
			}
		}

		/// <summary>
		/// Gets the function name.
		/// </summary>
		public string FunctionName
		{
			get { return function; }
		}

		public const string ImageNameKey = "image";

		/// <summary>
		/// Gets the title.
		/// </summary>
		public string Title
		{
			get { return GetTitle(FunctionName, GetType().Name); }
		}

		/// <summary>
		/// When overridden in a derived class, sets the <see cref="T:System.Runtime.Serialization.SerializationInfo"></see> with information about the exception.
		/// </summary>
		/// <param name="info">The serialization info.</param>
		/// <param name="context">The streaming context.</param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("functionName", function);
		}

		private static string GetTitle(string functionName, string prefix)
		{
			// An empty type name falls back to this class's name for the lookup key.
			if (string.IsNullOrEmpty(prefix))
			{
				prefix = typeof(ImageProcessingException).Name;
			}

			string result;
			if (string.IsNullOrEmpty(functionName))
			{
				// The key is type name plus suffix, so subclasses can have their own titles, with
				// the English text as fallback.
				result = Localizer.Instance.GetGroupedString("ImageProcessingException", prefix + "Title", "Image processing exception");
			}
			else
			{
				result = Localizer.Instance.GetGroupedString("ImageProcessingException", prefix + "TitleWithFunctionName", "Image processing exception in {0}");
				result = string.Format(CultureInfo.CurrentCulture, result, functionName);
			}

			return result;
		}
	}
}
