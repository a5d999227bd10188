/*
 * Builds localized exceptions for image-processing failures and returns them as
 * ImageProcessingException or its parameter, input and output subtypes. Each message is fetched
 * from Localizer.Instance by a resource key, with English default text passed alongside. Most
 * members are factories that return the exception instead of throwing it, so callers write "throw
 * ProcessingExceptionHelper.X(...)"; several of them reject contradictory arguments, such as found
 * equal to expected, with their own ArgumentException. The Verify methods compare an input with an
 * output and throw on the first mismatch, using the output factories. The subroutine helpers turn
 * a FunctionBase's LastError into a cancellation, a SubroutineError or a log entry.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;

using Zenlelio.Micro.Diagnostics;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing
{
	/// <summary>
	/// Helper methods to construct ImageProcessingExceptions.
	/// </summary>
	public static class ProcessingExceptionHelper
	{
		#region general

		/// <summary>
		/// Creates an ImageProcessingException for the case that a null function is passed to ImageProcessor.Execute.
		/// </summary>
		/// <returns></returns>
		public static ImageProcessingException MissingFunction ()
		{
			// An empty string is passed as the function name, so this exception identifies no
			// function, only the localized message.
			string message = Localizer.Instance.GetString ( "ImageProcessingException_MissingFunction", "No image processing function selected." );
			return new ImageProcessingException ( string.Empty, message );
		}

		/// <summary>
		/// Verifies that input-data and output-data have the same pixel type.
		/// Throws an exception if this is not the case.
		/// </summary>
		public static void VerifySamePixelType ( object primitive,
			ref Image2dData input,
			ref Image2dData output )
		{
			// The input is the reference: a mismatch reports the output's pixel type as found and
			// the input's as expected. Because this branch runs only when the two differ, the
			// "found equals expected" guard in WrongOutputPixelType can never fire from here.
			// primitive is dereferenced only on a mismatch.
			if ( input.pixelType != output.pixelType )
			{
				throw ProcessingExceptionHelper.WrongOutputPixelType ( primitive.ToString (),
					output.PixelType,
					input.PixelType );
			}
		}

		/// <summary>
		/// Verifies that input-data and output-data have the same size.
		/// Throws an exception if this is not the case.
		/// </summary>
		public static void VerifySameSize ( object primitive,
			ref Image2dData input,
			ref Image2dData output )
		{
			// Width is tested before height, so an output wrong in both is reported for X only.
			// Example: input 640x480 and output 320x240 give WrongOutputSize for X with size 320
			// and expected 640.
			if ( input.Width != output.Width )
			{
				throw ProcessingExceptionHelper.WrongOutputSize ( primitive.ToString (),
					ImageDimension.X,
					output.Width,
					input.Width );
			}

			if ( input.Height != output.Height )
			{
				throw ProcessingExceptionHelper.WrongOutputSize ( primitive.ToString (),
					ImageDimension.Y,
					output.Height,
					input.Height );
			}
		}

		/// <summary>
		/// Verifies that input-data and output-data have the same size and pixel type.
		/// Throws an exception if this is not the case.
		/// </summary>
		public static void VerifySameSizeAndPixelType ( object primitive,
			ref Image2dData input,
			ref Image2dData output )
		{
			// The checks run in a fixed order: pixel type, then width, then height. Only the first
			// failure is thrown, so fixing one mismatch can reveal the next on a later call.
			if ( input.PixelType != output.PixelType )
			{
				throw ProcessingExceptionHelper.WrongOutputPixelType ( primitive.ToString (),
					output.PixelType,
					input.PixelType );
			}

			if ( input.Width != output.Width )
			{
				throw ProcessingExceptionHelper.WrongOutputSize ( primitive.ToString (),
					ImageDimension.X,
					output.Width,
					input.Width );
			}

			if ( input.Height != output.Height )
			{
				throw ProcessingExceptionHelper.WrongOutputSize ( primitive.ToString (),
					ImageDimension.Y,
					output.Height,
					input.Height );
			}
		}

		/// <summary>
		/// Verifies that the input image and the output image have the same size and pixel type.
		/// Throws an exception if this is not the case.
		/// </summary>
		public static void VerifySameSizeAndPixelType ( object primitive,
			Image2d input,
			Image2d output )
		{
			// Same order and same found/expected convention as the Image2dData overloads, applied
			// to Image2d objects.
			if ( input.PixelType != output.PixelType )
			{
				throw ProcessingExceptionHelper.WrongOutputPixelType ( primitive.ToString (),
					output.PixelType,
					input.PixelType );
			}

			if ( input.Width != output.Width )
			{
				throw ProcessingExceptionHelper.WrongOutputSize ( primitive.ToString (),
					ImageDimension.X,
					output.Width,
					input.Width );
			}

			if ( input.Height != output.Height )
			{
				throw ProcessingExceptionHelper.WrongOutputSize ( primitive.ToString (),
					ImageDimension.Y,
					output.Height,
					input.Height );
			}
		}

		/// <summary>
		/// Verifies that two input images and output-data have the same size and pixel type.
		/// Throws an exception if this is not the case.
		/// </summary>
		public static void VerifySameSizeAndPixelType ( object primitive,
			Image2d input,
			Image2d input2,
			Image2d output )
		{
			// verify pixel types
			if ( input.PixelType != output.PixelType )
			{
				// Each input is compared with the output, not with the other input. Two inputs
				// that both match the output therefore also match each other. All pixel types are
				// checked before any size, so a wrong pixel type on input2 is reported ahead of a
				// width mismatch on input.
				throw ProcessingExceptionHelper.WrongOutputPixelType ( primitive.ToString (),
					output.PixelType,
					input.PixelType );
			}

			if ( input2.PixelType != output.PixelType )
			{
				throw ProcessingExceptionHelper.WrongOutputPixelType ( primitive.ToString (),
					output.PixelType,
					input2.PixelType );
			}

			// verify dimensions
			if ( input.Width != output.Width )
			{
				// Both widths are checked before either height. With input2 too narrow and input
				// too short, the X error for input2 is the one thrown.
				throw ProcessingExceptionHelper.WrongOutputSize ( primitive.ToString (),
					ImageDimension.X,
					output.Width,
					input.Width );
			}

			if ( input2.Width != output.Width )
			{
				throw ProcessingExceptionHelper.WrongOutputSize ( primitive.ToString (),
					ImageDimension.X,
					output.Width,
					input2.Width );
			}

			if ( input.Height != output.Height )
			{
				throw ProcessingExceptionHelper.WrongOutputSize ( primitive.ToString (),
					ImageDimension.Y,
					output.Height,
					input.Height );
			}

			if ( input2.Height != output.Height )
			{
				throw ProcessingExceptionHelper.WrongOutputSize ( primitive.ToString (),
					ImageDimension.Y,
					output.Height,
					input2.Height );
			}
		}

		/// <summary>
		/// Creates an ImageProcessingException for the case that the processing function failed because
		/// of an algorithmic problem.
		/// </summary>
		public static ImageProcessingException AlgorithmicProblem ( string functionOrPrimitive, object details )
		{
			// Details count as present unless they are null or the empty string. Any non-string
			// object, even one whose ToString is empty, is appended. The localized text goes
			// through string.Format together with the appended "\n{0}", so it must contain no
			// other braces. Example: details 42 gives the message plus a new line and "42".
			string message = Localizer.Instance.GetString ( "ImageProcessingException_AlgorithmicProblem", "The function failed because of an algorithmic problem." );
			bool hasDetails = details != null && !string.Empty.Equals ( details );
			if ( hasDetails )
			{
				message += "\n{0}";
				message = string.Format ( CultureInfo.CurrentCulture, message, details );
			}

			ImageProcessingException result = new ImageProcessingException ( functionOrPrimitive, message );

			if ( hasDetails )
			{
				// The raw details object is also stored under the "details" key of Exception.Data,
				// so a handler can read it without parsing the message. The exception is new, so
				// Data.Add cannot meet a duplicate key.
				result.Data.Add ( "details", details );
			}

			return result;
		}

		/// <summary>
		/// Creates an ImageProcessingException for the case that the processing function failed because
		/// of heterogeneous inputs.
		/// </summary>
		public static ImageProcessingException HeterogeneousImagesCannotBeProcessed ( string functionOrPrimitive, object details )
		{
			// Same details handling as AlgorithmicProblem: newline-appended text in the current
			// culture, plus the "details" Data entry, both only when details is neither null nor
			// "".
			string message = Localizer.Instance.GetString ( "ImageProcessingException_HeterogenousImagesCannotBeProcessed", "Heterogeneous images cannot be processed." );
			bool hasDetails = details != null && !string.Empty.Equals ( details );
			if ( hasDetails )
			{
				message += "\n{0}";
				message = string.Format ( CultureInfo.CurrentCulture, message, details );
			}

			ImageProcessingException result = new ImageProcessingException ( functionOrPrimitive, message );

			if ( hasDetails )
			{
				result.Data.Add ( "details", details );
			}

			return result;
		}

		/// <summary>
		/// Creates an ImageProcessingException for the case that the processing function cannot process inputs
		/// that are the same image.
		/// </summary>
		public static ImageProcessingException InputAndOutputMayNotBeTheSameImage ( string functionOrPrimitive, object details )
		{
			// With or without details, the result is an ImageProcessingOutputException fixed at
			// output index 0, with null for the last two constructor arguments. Storing it in a
			// variable of the base type compiles because that type derives from
			// ImageProcessingException.
			string message = Localizer.Instance.GetString ( "ImageProcessingException_InputAndOutputMayNotBeTheSameImage", "The function cannot handle the case that input and output image are the same. Please use a different output image." );
			bool hasDetails = details != null && !string.Empty.Equals ( details );
			if ( hasDetails )
			{
				message += "\n{0}";
				message = string.Format ( CultureInfo.CurrentCulture, message, details );
			}

			ImageProcessingException result = new ImageProcessingOutputException ( 0, functionOrPrimitive, message, null, null );

			if ( hasDetails )
			{
				result.Data.Add ( "details", details );
			}

			return result;
		}

		/// <summary>
		/// Creates an ImageProcessingException for the case that the processing function cannot process inputs
		/// that are the same image.
		/// </summary>
		public static ImageProcessingException InputAndOutputMayNotBeTheSameImage ( string functionOrPrimitive, int index = 0, string imageName = null )
		{
			// Overload resolution decides which variant runs. A call with only the function name
			// or with an int binds here. A call whose second argument is a string or another
			// non-int object, including null, binds to the details overload. This variant adds no
			// Data entry.
			string message = Localizer.Instance.GetString ( "ImageProcessingException_InputAndOutputMayNotBeTheSameImage", "The function cannot handle the case that input and output image are the same. Please use a different output image." );
			return new ImageProcessingOutputException ( index, functionOrPrimitive, message, null, imageName );
		}

		/// <summary>
		/// Creates an ImageProcessingException for the case that the processing function image cannot be accessed
		/// because they are still used by another process.
		/// </summary>
		public static ImageProcessingException ImageCannotBeAccessed ( string functionOrPrimitive, object details )
		{
			// Same optional-details pattern as AlgorithmicProblem, under its own resource key.
			string message = Localizer.Instance.GetString ( "ImageProcessingException_ImageCannotBeAccessed", "The function cannot access all images because they are used by another process (e.g. acquisition)." );
			bool hasDetails = details != null && !string.Empty.Equals ( details );
			if ( hasDetails )
			{
				message += "\n{0}";
				message = string.Format ( CultureInfo.CurrentCulture, message, details );
			}

			ImageProcessingException result = new ImageProcessingException ( functionOrPrimitive, message );

			if ( hasDetails )
			{
				result.Data.Add ( "details", details );
			}

			return result;
		}

		public static ImageProcessingException CannotCreateOutputFile ( string fuctionOrPrimitive, string filename )
		{
			// The filename is appended only when it is not null, empty or whitespace, and the
			// identical test guards the Data entry, so the message and Data["details"] always
			// agree. AppendFormat formats only the "\n{0}" suffix; the localized text itself is
			// not used as a format string here.
			StringBuilder message = new StringBuilder ( Localizer.Instance.GetString ( "ImageProcessingException_CannotCreateOutputFile",
				"The function cannot create the output file." ) );

			if ( !string.IsNullOrWhiteSpace ( filename ) )
			{
				message.AppendFormat ( "\n{0}", filename );
			}

			ImageProcessingException result = new ImageProcessingException ( fuctionOrPrimitive, message.ToString () );

			if ( !string.IsNullOrWhiteSpace ( filename ) )
			{
				result.Data.Add ( "details", filename );
			}

			return result;
		}

		public static ImageProcessingException IoErrorWithFile ( string fuctionOrPrimitive, string filename )
		{
			// Same filename handling as CannotCreateOutputFile; only the resource key and default
			// text differ.
			StringBuilder message = new StringBuilder ( Localizer.Instance.GetString ( "ImageProcessingException_IoErrorWithFile",
				"An I/O-error occurred with the output-file." ) );

			if ( !string.IsNullOrWhiteSpace ( filename ) )
			{
				message.AppendFormat ( "\n{0}", filename );
			}

			ImageProcessingException result = new ImageProcessingException ( fuctionOrPrimitive, message.ToString () );

			if ( !string.IsNullOrWhiteSpace ( filename ) )
			{
				result.Data.Add ( "details", filename );
			}

			return result;
		}

		public static ImageProcessingException RequiredExternalComponentNotFound ( string fuctionOrPrimitive, string externalComponentName )
		{
			StringBuilder message = new StringBuilder ();
			// The name is quoted and followed by a space so that it fills the {0} slot right
			// before "required". Example: "codec" yields 'An external component "codec" required
			// for encoding the movie was not found.' A blank name leaves the slot empty, which
			// closes the gap. No Data entry is added.
			string name = string.IsNullOrWhiteSpace ( externalComponentName ) ? string.Empty : "\"" + externalComponentName + "\" ";
			message.AppendFormat ( Localizer.Instance.GetString ( "ImageProcessingException_ExternalComponentNotFound",
				"An external component {0}required for encoding the movie was not found."
			), name );
			return new ImageProcessingException ( fuctionOrPrimitive, message.ToString () );
		}

		public static ImageProcessingException NotEnoughMemory ( string functionOrPrimitive )
		{
			// A message-only factory; it neither checks available memory nor records any amount.
			string message = Localizer.Instance.GetString ( "ImageProcessingException_NotEnoughMemory", "There is not enough memory available to execute this function." );
			return new ImageProcessingException ( functionOrPrimitive, message );
		}

		#endregion general

		#region parameters

		public static ImageProcessingParameterException UnsupportedParameterValue ( string functionOrPrimitive, string parameter, object illegalValue )
		{
			// A named parameter is required. A null value is refused because MissingParameter is
			// the factory for that case.
			if ( string.IsNullOrEmpty ( parameter ) )
			{
				throw new ArgumentException ( "parameter must not be null or empty", "parameter" );
			}
			if ( illegalValue == null )
			{
				throw new ArgumentNullException ( "illegalValue", "Use MissingParameter when the illegal value is null." );
			}


			string message = Localizer.Instance.GetString ( "ImageProcessingException_UnsupportedParameterValue", "Unsupported value for parameter {0}: {1}" );
			// The display name is looked up under "FunctionProperty_" plus the parameter name,
			// with the raw name as default. Example: "Radius" is looked up as
			// "FunctionProperty_Radius".
			string parameterMbcsName = Localizer.Instance.GetString ( "FunctionProperty_" + parameter, parameter );
			Enum enumValue = illegalValue as Enum;
			// Enum values are shown through the display text from MetadataListItem.ForEnum. Any
			// other value is formatted by string.Format in the current culture, so 2.5 prints as
			// "2,5" under a culture with a decimal comma.
			object illegalValueText = enumValue == null ? illegalValue : MetadataListItem.ForEnum ( enumValue ).Text;
			return new ImageProcessingParameterException ( parameter, functionOrPrimitive, string.Format ( CultureInfo.CurrentCulture, message, parameterMbcsName, illegalValueText ), null );
		}

		public static ImageProcessingParameterException MissingParameter ( string functionOrPrimitive, string parameter )
		{
			if ( string.IsNullOrEmpty ( parameter ) )
			{
				throw new ArgumentException ( "parameter must not be null or empty", "parameter" );
			}

			// Uses the same "FunctionProperty_" display-name lookup as UnsupportedParameterValue,
			// but the message carries only the parameter name.
			string message = Localizer.Instance.GetString ( "ImageProcessingException_MissingParameter", "Missing required parameter {0}." );
			string parameterMbcsName = Localizer.Instance.GetString ( "FunctionProperty_" + parameter, parameter );
			return new ImageProcessingParameterException ( parameter, functionOrPrimitive, string.Format ( CultureInfo.CurrentCulture, message, parameterMbcsName ), null );
		}

		public static ImageProcessingParameterException WrongArrayLength ( string functionOrPrimitive, string parameter, int found, int expected )
		{
			if ( string.IsNullOrEmpty ( parameter ) )
			{
				throw new ArgumentException ( "parameter must not be null or empty", "parameter" );
			}
			// Equal counts are refused because the message would contradict itself. Example:
			// parameter "Weights" with found 3 and expected 4 gives "Wrong array length for
			// parameter Weights: 3 (expected: 4)." with the default text.
			if ( found == expected )
			{
				throw new ArgumentException ( "Found and expected must be different." );
			}

			string message = Localizer.Instance.GetString ( "ImageProcessingException_WrongArrayLength", "Wrong array length for parameter {0}: {1} (expected: {2})." );
			string parameterMbcsName = Localizer.Instance.GetString ( "FunctionProperty_" + parameter, parameter );
			return new ImageProcessingParameterException ( parameter, functionOrPrimitive, string.Format ( CultureInfo.CurrentCulture, message, parameterMbcsName, found, expected ), null );
		}

		public static ImageProcessingParameterException WrongParameterProperty ( string functionOrPrimitive, string parameter, string propertyName, object found, object expected )
		{
			if ( string.IsNullOrEmpty ( parameter ) )
			{
				throw new ArgumentException ( "parameter must not be null or empty", "parameter" );
			}
			if ( string.IsNullOrEmpty ( propertyName ) )
			{
				throw new ArgumentException ( "propertyName must not be null or empty", "propertyName" );
			}
			// object.Equals treats two nulls as equal, so found and expected may not both be null,
			// although one of them may be. In string.Format a null argument prints as an empty
			// string.
			if ( object.Equals ( found, expected ) )
			{
				throw new ArgumentException ( "Found and expected must be different." );
			}

			string message = Localizer.Instance.GetString ( "ImageProcessingException_WrongParameterProperty", "Parameter {0} has wrong {1}: {2} (expected: {3})." );
			string parameterMbcsName = Localizer.Instance.GetString ( "FunctionProperty_" + parameter, parameter );
			return new ImageProcessingParameterException ( parameter, functionOrPrimitive, string.Format ( CultureInfo.CurrentCulture, message, parameterMbcsName, propertyName, found, expected ), null );
		}

		#endregion parameters

		#region inputs

		public static ImageProcessingInputException WrongNumberOfInputs ( string functionOrPrimitive, int found, int expected )
		{
			// Equal counts are refused. When too few inputs are given, the loop stops at the first
			// v above found, which is found + 1 for a non-negative found. Example: found 1 and
			// expected 3 stop at v = 2 and return MissingInput for index 1, shown as "Input 2 is
			// missing."
			if ( found == expected )
			{
				throw new ArgumentException ( "found may not equal expected." );
			}

			if ( found < expected )
			{
				for ( int v = 1; v <= expected; v++ )
				{
					if ( found < v )
					{
						return ProcessingExceptionHelper.MissingInput ( functionOrPrimitive, v - 1 );
					}
				}
			}

			// Reached when found exceeds expected, or when found is below expected but the loop
			// never runs because expected is 0 or less. Example: found 3 and expected 2 give
			// TooManyInputs(3). A found below 1 makes TooManyInputs throw
			// ArgumentOutOfRangeException instead.
			return ProcessingExceptionHelper.TooManyInputs ( functionOrPrimitive, found );
		}

		public static ImageProcessingInputException MissingInput ( string functionOrPrimitive )
		{
			// Index-less overload for the case where no input at all has been selected; the
			// message names no position.
			string message = Localizer.Instance.GetString ( "ImageProcessingException_MissingInput", "No input has been selected." );
			return new ImageProcessingInputException ( functionOrPrimitive, message, null );
		}

		public static ImageProcessingInputException MissingInput ( string functionOrPrimitive, int index, string imageName = null )
		{
			string message = Localizer.Instance.GetString ( "ImageProcessingException_MissingInput1", "Input {0} is missing." );
			// The index is stored zero-based but displayed one-based: index 0 produces "Input 1 is
			// missing."
			return new ImageProcessingInputException ( index, functionOrPrimitive, string.Format ( CultureInfo.CurrentCulture, message, index + 1 ), null, imageName );
		}

		public static ImageProcessingInputException TooManyInputs ( string functionOrPrimitive, int number )
		{
			// number is the count actually supplied and must be at least 1. The exception index is
			// number - 1, the last supplied input. Example: 3 gives index 2 and "Too many inputs:
			// 3".
			if ( number < 1 )
			{
				throw new ArgumentOutOfRangeException ( "number" );
			}

			string message = Localizer.Instance.GetString ( "ImageProcessingException_TooManyInputs", "Too many inputs: {0}" );
			return new ImageProcessingInputException ( number - 1, functionOrPrimitive, string.Format ( CultureInfo.CurrentCulture, message, number ), null );
		}

		public static ImageProcessingInputException UnsupportedInputType ( string functionOrPrimitive, Type found, int index = 0, string imageName = null )
		{
			// Type.Name is the short name without namespace. Example: typeof(string) shows as
			// "String".
			if ( found == null )
			{
				throw new ArgumentNullException ( "found" );
			}

			string message = Localizer.Instance.GetString ( "ImageProcessingException_UnsupportedInputType", "This function does not support {0} input." );
			return new ImageProcessingInputException ( index, functionOrPrimitive, string.Format ( CultureInfo.CurrentCulture, message, found.Name ), null, imageName );
		}

		public static ImageProcessingInputException UnsupportedInputPixelType ( string functionOrPrimitive, PixelType pixelType, int index = 0, string imageName = null )
		{
			string message = Localizer.Instance.GetString ( "ImageProcessingException_UnsupportedInputPixelType", "Unsupported input pixel type {0}." );
			// The pixel type is shown through its display text from MetadataListItem.ForEnum, not
			// through the enum's ToString.
			string pixelTypeMbcs = MetadataListItem.ForEnum ( pixelType ).Text;
			return new ImageProcessingInputException ( index, functionOrPrimitive, string.Format ( CultureInfo.CurrentCulture, message, pixelTypeMbcs ), null, imageName );
		}

		public static ImageProcessingInputException WrongInputPixelType ( string functionOrPrimitive, PixelType found, PixelType expected, int index, string imageName = null )
		{
			// Equal pixel types are refused. Unlike the neighbouring input factories, index has no
			// default, so the caller must name the input.
			if ( found == expected )
			{
				throw new ArgumentException ( "Parameter 'found' may not be equal to 'expected'." );
			}

			string message = Localizer.Instance.GetString ( "ImageProcessingException_WrongInputPixelType", "Input has the wrong pixel type: {0} (expected: {1})." );
			string foundMbcs = MetadataListItem.ForEnum ( found ).Text;
			string expectedMbcs = MetadataListItem.ForEnum ( expected ).Text;
			string details = string.Format ( CultureInfo.CurrentCulture, message, foundMbcs, expectedMbcs );
			return new ImageProcessingInputException ( index, functionOrPrimitive, details, null, imageName );
		}

		public static ImageProcessingInputException CannotProcessColorImages ( string functionOrPrimitive, int index = 0, string imageName = null )
		{
			// A fixed message with no pixel-type detail; only the index and image name identify
			// the offending input.
			string message = Localizer.Instance.GetString ( "ImageProcessingException_CannotProcessColorImages", "This function cannot process color images. Please convert to gray scale first." );
			return new ImageProcessingInputException ( index, functionOrPrimitive, message, null, imageName );
		}

		public static ImageProcessingInputException CannotProcessMultiBlockImages ( string functionOrPrimitive, int index = 0, string imageName = null )
		{
			// A fixed message like CannotProcessColorImages, under its own resource key.
			string message = Localizer.Instance.GetString ( "ImageProcessingException_CannotProcessMultiBlockImages", "This function cannot process multi-block images." );
			return new ImageProcessingInputException ( index, functionOrPrimitive, message, null, imageName );
		}

		public static ImageProcessingInputException WrongInputSize ( string functionOrPrimitive, ImageDimension dim, int size, object expectedSize = null, int index = 0, string imageName = null )
		{
			// expectedSize is an object so that it can be null (no expected value), an int, or any
			// other value, which is printed as it is. The equality guard applies only to a boxed
			// int, so a boxed long equal to size is accepted.
			if ( expectedSize is int && (int)expectedSize == size )
			{
				throw new ArgumentException ( "size must be different from expectedSize." );
			}

			// is the error condition "expected 1"?
			if ( expectedSize == null )
			{
				// try to find a meaningful well-known name for the problem

				string message = null;
				// With no expected size, a size of 1 on Z, C, T or M means the image lacks that
				// dimension and gets a specific message. Example: T with size 1 gives "Input image
				// is not a time series." Any other dimension, or any other size, falls through to
				// the generic text.
				if ( size == 1 )
				{
					switch ( dim )
					{
						case ImageDimension.Z:
							message = Localizer.Instance.GetString ( "ImageProcessingException_InputNoZStack", "Input image is not a Z-stack." );
							break;
						case ImageDimension.C:
							message = Localizer.Instance.GetString ( "ImageProcessingException_InputNoMultiChannel", "Input image is not a multichannel image." );
							break;
						case ImageDimension.T:
							message = Localizer.Instance.GetString ( "ImageProcessingException_InputNoTStack", "Input image is not a time series." );
							break;
						case ImageDimension.M:
							message = Localizer.Instance.GetString ( "ImageProcessingException_InputNoMosaic", "Input is not a tiled image." );
							break;
					}
				}

				// default to generic message
				if ( message == null )
				{
					message = Localizer.Instance.GetString ( "ImageProcessingException_WrongInputSize", "Input dimension {0} has incorrect size: {1}."
					);
					string dimMbcs = MetadataListItem.ForEnum ( dim ).Text;
					message = string.Format ( CultureInfo.CurrentCulture, message, dimMbcs, size );
				}

				return new ImageProcessingInputException ( index, functionOrPrimitive, message, null, imageName );
			}

			// is the expected number 1?
			{
				// An expected size of 1 means the dimension must be absent. The guard above
				// already ensures that size differs from 1. Example: C with size 3 and expected 1
				// gives "The input image must not be a multichannel image." Any other expected
				// value, including a boxed long 1, uses the generic three-value message.
				string message = null;
				if ( (expectedSize is int && (int)expectedSize == 1) )
				{
					switch ( dim )
					{
						case ImageDimension.Z:
							message = Localizer.Instance.GetString ( "ImageProcessingException_InputIsZStack", "The input image must not be a Z-stack." );
							break;
						case ImageDimension.C:
							message = Localizer.Instance.GetString ( "ImageProcessingException_InputIsMultiChannel", "The input image must not be a multichannel image." );
							break;
						case ImageDimension.T:
							message = Localizer.Instance.GetString ( "ImageProcessingException_InputIsTStack", "The input image must not be a time series." );
							break;
						case ImageDimension.M:
							message = Localizer.Instance.GetString ( "ImageProcessingException_InputIsMosaic", "The input image must not be a tiled image." );
							break;
					}
				}

				// default to generic message
				if ( message == null )
				{
					message = Localizer.Instance.GetString ( "ImageProcessingException_WrongInputSize1", "Input dimension {0} has incorrect size: {1} (expected: {2})." );
					string dimMbcs = MetadataListItem.ForEnum ( dim ).Text;
					message = string.Format ( CultureInfo.CurrentCulture, message, dimMbcs, size, expectedSize );
				}

				return new ImageProcessingInputException ( index, functionOrPrimitive, message, null, imageName );
			}
		}

		public static ImageProcessingInputException MixedInputImageTypes ( int index, string functionOrPrimitive, string imageName = null )
		{
			string message = Localizer.Instance.GetString ( "ImageProcessingException_MixedImageTypes", "All input and output images must be of the same type." );
			return new ImageProcessingInputException ( index, functionOrPrimitive, message, null, imageName );
		}

		#endregion inputs

		#region outputs

		/// <summary>
		/// Same routing as WrongNumberOfInputs. Example: found 0 and expected 1 return
		/// MissingOutput for index 0, shown as "Output 1 is missing."; found 2 and expected 1
		/// return TooManyOutputs(2).
		/// </summary>
		public static ImageProcessingOutputException WrongNumberOfOutputs ( string functionOrPrimitive, int found, int expected )
		{
			if ( found == expected )
			{
				throw new ArgumentException ( "found may not equal expected." );
			}

			if ( found < expected )
			{
				for ( int index = 1; index <= expected; index++ )
				{
					if ( found < index )
					{
						return ProcessingExceptionHelper.MissingOutput ( functionOrPrimitive, index - 1 );
					}
				}
			}

			return ProcessingExceptionHelper.TooManyOutputs ( functionOrPrimitive, found );
		}

		public static ImageProcessingOutputException MissingOutput ( string functionOrPrimitive )
		{
			string message = Localizer.Instance.GetString ( "ImageProcessingException_MissingOutput", "No output has been selected." );
			// Index-less overload for the case where no output has been selected at all.
			return new ImageProcessingOutputException ( functionOrPrimitive, message, null );
		}

		public static ImageProcessingOutputException MissingOutput ( string functionOrPrimitive, int index, string imageName = null )
		{
			string message = Localizer.Instance.GetString ( "ImageProcessingException_MissingOutput1", "Output {0} is missing." );
			// Zero-based index, one-based display: index 1 produces "Output 2 is missing."
			return new ImageProcessingOutputException ( index, functionOrPrimitive, string.Format ( CultureInfo.CurrentCulture, message, index + 1 ), null, imageName );
		}

		public static ImageProcessingOutputException TooManyOutputs ( string functionOrPrimitive, int number )
		{
			if ( number < 1 )
			{
				// number must be at least 1; the exception index number - 1 points at the last
				// supplied output.
				throw new ArgumentOutOfRangeException ( "number" );
			}

			string message = Localizer.Instance.GetString ( "ImageProcessingException_TooManyOutputs", "Too many outputs: {0}" );
			return new ImageProcessingOutputException ( number - 1, functionOrPrimitive, string.Format ( CultureInfo.CurrentCulture, message, number ), null );
		}

		public static ImageProcessingOutputException UnsupportedOutputType ( string functionOrPrimitive, Type found, int index = 0, string imageName = null )
		{
			if ( found == null )
			{
				throw new ArgumentNullException ( "found" );
			}

			string message = Localizer.Instance.GetString ( "ImageProcessingException_UnsupportedOutputType", "This function does not support {0} output." );
			// Reports the output's Type.Name and rejects a null type before any lookup.
			return new ImageProcessingOutputException ( index, functionOrPrimitive, string.Format ( CultureInfo.CurrentCulture, message, found.Name ), null, imageName );
		}

		public static ImageProcessingOutputException UnsupportedOutputPixelType ( string functionOrPrimitive, PixelType pixelType, int index = 0, string imageName = null )
		{
			string message = Localizer.Instance.GetString ( "ImageProcessingException_UnsupportedOutputPixelType", "Unsupported output pixel type {0}." );
			string pixelTypeMbcs = MetadataListItem.ForEnum ( pixelType ).Text;
			return new ImageProcessingOutputException ( index, functionOrPrimitive, string.Format ( CultureInfo.CurrentCulture, message, pixelTypeMbcs ), null, imageName );
		}

		public static ImageProcessingOutputException WrongOutputSize ( string functionOrPrimitive, ImageDimension dim, int size, object expectedSize = null, int index = 0, string imageName = null )
		{
			// Unlike WrongInputSize, there are no dimension-specific messages, only two generic
			// ones chosen by whether expectedSize is null. Example from VerifySameSize: output
			// width 320 against input 640 reports size 320 with expected 640 for X.
			if ( expectedSize is int && (int)expectedSize == size )
			{
				throw new ArgumentException ( "size must be different from expectedSize." );
			}

			string message;
			if ( expectedSize == null )
			{
				message = Localizer.Instance.GetString ( "ImageProcessingException_WrongOutputSize", "Output dimension {0} has incorrect size: {1}."
				);
				string dimMbcs = MetadataListItem.ForEnum ( dim ).Text;
				message = string.Format ( CultureInfo.CurrentCulture, message, dimMbcs, size );
			}
			else
			{
				message = Localizer.Instance.GetString ( "ImageProcessingException_WrongOutputSize2", "Output dimension {0} has incorrect size: {1} (expected: {2})." );
				string dimMbcs = MetadataListItem.ForEnum ( dim ).Text;
				message = string.Format ( CultureInfo.CurrentCulture, message, dimMbcs, size, expectedSize );
			}

			return new ImageProcessingOutputException ( index, functionOrPrimitive, message, null, imageName );
		}

		public static ImageProcessingOutputException WrongOutputPixelType ( string functionOrPrimitive, PixelType found, PixelType expected )
		{
			// Equal types are refused. No index or image name is taken, so the exception is built
			// with the index-less constructor. The Verify methods pass the output's type as found
			// and the input's as expected.
			if ( found == expected )
			{
				throw new ArgumentException ( "Parameter 'found' may not be equal to 'expected'." );
			}
			string message = Localizer.Instance.GetString ( "ImageProcessingException_WrongOutputPixelType", "Output has the wrong pixel type: {0} (expected: {1})." );
			string foundMbcs = MetadataListItem.ForEnum ( found ).Text;
			string expectedMbcs = MetadataListItem.ForEnum ( expected ).Text;
			return new ImageProcessingOutputException ( functionOrPrimitive, string.Format ( CultureInfo.CurrentCulture, message, foundMbcs, expectedMbcs ), null );
		}

		public static ImageProcessingOutputException MixedOutputImageTypes ( int index, string functionOrPrimitive, string imageName = null )
		{
			// Shares the resource key and text of MixedInputImageTypes; only the exception type
			// and its output index differ.
			string message = Localizer.Instance.GetString ( "ImageProcessingException_MixedImageTypes", "All input and output images must be of the same type." );
			return new ImageProcessingOutputException ( index, functionOrPrimitive, message, null, imageName );
		}

		public static ImageProcessingOutputException OutputImageIsNotWritable ( int index, string functionOrPrimitive, string imageName = null )
		{
			string message = Localizer.Instance.GetString ( "ImageProcessingException_OutputImageIsNotWritable", "The output image is not writable." );
			// A fixed message; index and image name identify which output cannot be written.
			return new ImageProcessingOutputException ( index, functionOrPrimitive, message, null, imageName );
		}

		#endregion outputs

		#region subroutines

		public static ImageProcessingException SubroutineError ( string functionOrPrimitive, string subroutineName, Exception subroutineError )
		{
			// The subroutine's name is formatted into the localized text. Its exception is handed
			// to the constructor as a third argument, so it travels with the new exception.
			return new ImageProcessingException ( functionOrPrimitive, Localizer.Instance.GetStringFormat ( "ImageProcessingException_ErrorInSubroutine", "Error in Subroutine {0}.", subroutineName ), subroutineError );
		}

		public static void ThrowIfFaulted ( object caller, FunctionBase subfunction )
		{
			// The object overload uses caller.ToString() as the name and then defers to the string
			// overload, which holds all the logic.
			if ( caller == null )
			{
				throw new ArgumentNullException ( "caller" );
			}

			ThrowIfFaulted ( caller.ToString (), subfunction );
		}

		public static void ThrowIfFaulted ( string caller, FunctionBase subfunction )
		{
			// Nothing is thrown when LastError is null, so a successful subfunction passes
			// silently.
			if ( subfunction == null )
			{
				throw new ArgumentNullException ( "subfunction" );
			}

			if ( subfunction.LastError != null )
			{
				// Cancellation is rethrown as a fresh OperationCanceledException rather than
				// wrapped, so callers that catch OperationCanceledException still see a
				// cancellation. The "is" test also matches its subclasses. That message is built
				// without a culture and is not localized.
				if ( subfunction.LastError is OperationCanceledException )
				{
					throw new OperationCanceledException ( string.Format ( "{0} was cancelled because subroutine {1} was cancelled.", caller, subfunction.Name ) );
				}
				else
				{
					// Any other error is wrapped through SubroutineError, keeping the caller's
					// name as the function and the subfunction's name in the message.
					throw ProcessingExceptionHelper.SubroutineError ( caller, subfunction.Name, subfunction.LastError );
				}
			}
		}

		public static void ThrowIfFaulted ( FunctionBase caller, FunctionBase subfunction )
		{
			if ( caller == null )
			{
				// The FunctionBase overload names the caller by its Name property instead of
				// ToString().
				throw new ArgumentNullException ( "caller" );
			}

			ThrowIfFaulted ( caller.Name, subfunction );
		}

		[Conditional ( "DEBUG" )]
		public static void FixmeThrowIfFaulted ( object caller, FunctionBase subfunction )
		{
			// do nothing
		}

		[Conditional ( "DEBUG" )]
		public static void FixmeThrowIfFaulted ( string caller, FunctionBase subfunction )
		{
			// do nothing
		}

		[Conditional ( "DEBUG" )]
		public static void FixmeThrowIfFaulted ( FunctionBase caller, FunctionBase subfunction )
		{
			// do nothing
		}

		/// <summary>
		/// The same exception that ThrowIfFaulted would build, cancellation or SubroutineError, is
		/// logged as an Error instead of propagated. The object overload is the one called. A null
		/// caller therefore raises ArgumentNullException inside the try, and that exception is
		/// logged too.
		/// </summary>
		public static void LogIfFaulted ( object caller, FunctionBase subfunction )
		{
			if ( subfunction.LastError != null )
			{
				try
				{
					ThrowIfFaulted ( caller, subfunction );
				}
				catch ( Exception exc )
				{
					LocalEventLog.Instance.Add ( LocalEventType.Error, exc );
				}
			}
		}

		#endregion subroutines
	}
}
