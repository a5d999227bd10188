/*
 * Exposes morphological image operations to scripts, each in up to four overloads that all funnel
 * into one full overload per operation. The full overload either runs the operation at once
 * through ZenProcessing.ProcessingCore and wraps the returned core image in a new ZenImage, or
 * builds a processing function object, seeds it with the last-used parameters, overwrites them
 * with the caller's values and hands it to InteractiveFunctionExecute so a dialog can edit them.
 * The short overloads read the last-used parameters from a temporary function object, dispose it,
 * and forward those values to the full overload. Structure elements cross between the scripting
 * enum and the processing enum by member name through Enum.Parse.
 */
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Scripting.Enumerations;
using System;
using System.Runtime.InteropServices;
using Zenlelio.Micro.Processing;
using CyriTix;
using Zenlelio.Micro.Scripting.ProcessingSettings;

namespace Zenlelio.Micro.Scripting.Core
{
	/// <summary>
	/// Morphological Form Processing
	/// </summary>
	public class Morphology : StandardOleMarshalObject
	{
		#region Open
		/// <summary>
		/// The following functions operate on (multi-channel) grayscale images with at most two dimensions Z and T. Morphological
		/// transformations are a set of operations with the main goal of extracting structures of a given geometry and size from an image.
		/// The operations are usually performed on binary or grayscale images.
		/// Applying the Open function performs an erosion followed by a dilation with the same number of iterations.
		/// </summary>
		/// <returns>Returns Input image after the function operation</returns>
		/// <param name="structureElement">Structure Element accessing a filled circle, a square a 3x3 rhombus/cross shape</param>
		/// <param name="input">Input image</param>
		/// <param name="count">Number of iterations 1..n </param>
		/// <param name="binary">Binary images on or off</param>
		/// <param name="interactive">Opens dialog box, which allows you to modify the parameters</param>
		public ZenImage Open (
		ZenImage input,
		int count, 
		bool binary, 
		ZenStructureElement structureElement,
		bool interactive)
		{
			
				
			// Checked before anything else because both branches dereference input.Core; a null
			// input never reaches the processing core, and the caller gets ArgumentNullException
			// naming the parameter.
			if (input == null)
			{throw new System.ArgumentNullException("input");}
			
			
			// The flag picks one of two paths that return differently: the dialog path returns
			// whatever InteractiveFunctionExecute yields, while the direct path wraps a new core
			// image in a fresh ZenImage.
			if (interactive)
			{
				// Names the processing-layer function type, whose Input, StructureElement, Count
				// and Binary properties carry the operation's state into the dialog.
				Zenlelio.Micro.Processing.Open function = new Zenlelio.Micro.Processing.Open();
				
				// The image is assigned first, then stored parameters, then the caller's values;
				// this order is kept in every dialog path here except Dilate.
				function.Input = input.Core;
				// Loads the last-used settings into the function; any property not overwritten
				// below keeps its stored value when the dialog opens.
				ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);

				// Overwrites the stored structure element with the caller's. The two enums are
				// matched by member name, not numeric value: ToString gives the name and
				// Enum.Parse looks it up in the processing enum, throwing ArgumentException if no
				// member has that name. A value with no name in ZenStructureElement yields its
				// digits, which Enum.Parse accepts as a raw number.
				function.StructureElement = (Zenlelio.Micro.Processing.Primitives.StructureElement) Enum.Parse(typeof(Zenlelio.Micro.Processing.Primitives.StructureElement), structureElement.ToString());
				// The caller's count replaces the stored one as given; no range check happens
				// here.
				function.Count = count;
				// Binary replaces the stored value too; together these three assignments make the
				// dialog open with the caller's settings rather than the last-used ones.
				function.Binary = binary;
				
				
				
				// Returns the dialog's result directly, without wrapping it in a new ZenImage as
				// the direct path does.
				return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function);
			}
			else
			{	
				// Same name-based enum conversion as in the dialog path, but the result goes
				// straight into the core call instead of onto a function object.
				Zenlelio.Micro.Processing.Primitives.StructureElement st = (Zenlelio.Micro.Processing.Primitives.StructureElement) Enum.Parse(typeof(Zenlelio.Micro.Processing.Primitives.StructureElement), structureElement.ToString());
				// Runs the operation at once on the core image with exactly the given values and
				// wraps the resulting core image; this path reads no stored parameters and shows
				// no dialog.
				return new ZenImage(ZenProcessing.ProcessingCore.Open(input.Core, st, count, binary));	
				
			}
			
		}
		/// <summary>
		/// The following functions operate on (multi-channel) grayscale images with at most two dimensions Z and T. Morphological
		/// transformations are a set of operations with the main goal of extracting structures of a given geometry and size from an image.
		/// The operations are usually performed on binary or grayscale images.
		/// Applying the Open function performs an erosion followed by a dilation with the same number of iterations.
		/// </summary>
		/// <returns>Returns Input image after the function operation</returns>
		/// <param name="structureElement">Structure Element</param>
		/// <param name="input">Input image</param>
		/// <param name="count">Number of iterations 1..n </param>
		/// <param name="binary">Binary images on or off</param>
		public ZenImage Open(
			ZenImage input,
			int count, 
			bool binary, 
			ZenStructureElement structureElement)
		{
			// Explicit values without a dialog: interactive false sends them down the direct path
			// of the full overload.
			return Open(input, count, binary, structureElement, false);
		}

		/// <summary>
		/// The following functions operate on (multi-channel) grayscale images with at most two dimensions Z and T. Morphological
		/// transformations are a set of operations with the main goal of extracting structures of a given geometry and size from an image.
		/// The operations are usually performed on binary or grayscale images.
		/// Applying the Open function performs an erosion followed by a dilation with the same number of iterations.
		/// </summary>
		/// <returns>Returns Input image after the function operation</returns>
		/// <param name="input">Input image</param>
		public ZenImage Open(ZenImage input)
		{
			// Start of a chain: Open(input) calls Open(input, false), which reads the stored
			// settings and calls the full overload with interactive false, so the operation runs
			// with the last-used settings and no dialog.
			return Open(input, false);	
		}

		/// <summary>
		/// The following functions operate on (multi-channel) grayscale images with at most two dimensions Z and T. Morphological
		/// transformations are a set of operations with the main goal of extracting structures of a given geometry and size from an image.
		/// The operations are usually performed on binary or grayscale images.
		/// Applying the Open function performs an erosion followed by a dilation with the same number of iterations.
		/// </summary>
		/// <returns>Returns Input image after the function operation</returns>
		/// <param name="input">Input image</param>
		/// <param name="interactive">Opens dialog box, which allows you to modify the parameters</param>
		public ZenImage Open(ZenImage input, bool interactive)
		{
			// The null check comes before the temporary function object is created, so nothing
			// needs disposing on this failure.
			if (input == null)
			{throw new System.ArgumentNullException("input");}
			
			
			
			// Temporary function object used only to read the last-used parameters; the code here
			// never runs it, and the finally block disposes it.
			Open open = new Open();
			// try/finally makes Dispose run whether the forwarded call returns or throws, for
			// example from Enum.Parse or from the processing core.
			try
			{
				open.Input = input.Core;
				// Fills Count, Binary and StructureElement with the stored values that the
				// forwarded call will use.
				ZenProcessing.ProcessingCore.InitializeWithLastParameters(open);
				// Converts the processing enum back to the scripting enum by name, the reverse of
				// the conversion in the full overload. Example: if the stored member is named
				// Square, ToString gives "Square", Enum.Parse finds ZenStructureElement.Square,
				// and the full overload later parses it back the same way.
				ZenStructureElement structureElement = (ZenStructureElement) Enum.Parse(typeof(ZenStructureElement), open.StructureElement.ToString());
				// Forwards the stored values. With interactive true the full overload loads the
				// stored parameters again into a new function object and overwrites them with
				// these same values, so the dialog opens on the last-used settings. Example:
				// stored Count 3 and Binary true arrive as count 3, binary true.
				return Open(input, open.Count, open.Binary, structureElement, interactive);
			}
			finally
			{
				// Releases the temporary object only after the forwarded call has finished,
				// including any dialog it showed.
				open.Dispose();
			}
		}
		#endregion

		#region Close
		/// <summary>
		/// The following functions operate on (multi-channel) grayscale images with at most
		/// two dimensions Z and T. Morphological transformations are a set of operations
		/// with the main goal of extracting structures of a given geometry and size from an image.
		/// The operations are usually performed on binary or grayscale images.
		/// Applying the Close function performs a dilation followed by an erosion with the same number of iterations.
		/// </summary>
		/// <returns>Returns Input image after the function operation</returns>
		/// <param name="structureElement">Structure Element accessing a filled circle, a square a 3x3 rhombus/cross shape</param>
		/// <param name="input">Input image</param>
		/// <param name="count">Number of iterations 1..n </param>
		/// <param name="binary">Binary images on or off</param>
		/// <param name="interactive">Opens dialog box, which allows you to modify the parameters</param>
		public ZenImage Close (
			ZenImage input,
			int count, 
			bool binary, 
			ZenStructureElement structureElement,
			bool interactive)
		{
			
				
			// Same guard as in Open; input.Core is dereferenced on both paths below.
			if (input == null)
			{throw new System.ArgumentNullException("input");}
			
			
			// true builds a Close function object for the dialog; false calls ProcessingCore.Close
			// directly.
			if (interactive)
			{
				// The processing-layer Close type, not this class's Close methods; its properties
				// hold what the dialog shows.
				Zenlelio.Micro.Processing.Close function = new Zenlelio.Micro.Processing.Close();
				
				function.Input = input.Core;
				// Stored settings come in after the image is set and before the caller's values,
				// so the caller's values win.
				ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);

				// By-name conversion; a ZenStructureElement member with no same-named member in
				// the processing enum makes Enum.Parse throw here, before any dialog opens.
				function.StructureElement = (Zenlelio.Micro.Processing.Primitives.StructureElement) Enum.Parse(typeof(Zenlelio.Micro.Processing.Primitives.StructureElement), structureElement.ToString());
				// No validation of count happens in this method; it is passed on as given.
				function.Count = count;
				// The three overwrites make the dialog start from the caller's arguments, not the
				// stored ones.
				function.Binary = binary;
				
				
				
				// The dialog's ZenImage is returned as is, unlike the direct path, which wraps a
				// new one.
				return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function);
			}
			else
			{	
				// Conversion for the direct path; the same ArgumentException applies if the name
				// has no match.
				Zenlelio.Micro.Processing.Primitives.StructureElement st = (Zenlelio.Micro.Processing.Primitives.StructureElement) Enum.Parse(typeof(Zenlelio.Micro.Processing.Primitives.StructureElement), structureElement.ToString());
				
				// Dilation then erosion with the given count and binary flag, done at once; the
				// result is wrapped in a new ZenImage.
				return new ZenImage(ZenProcessing.ProcessingCore.Close(input.Core, st, count, binary));	
				
			}
			
		}
		/// <summary>
		/// The following functions operate on (multi-channel) grayscale images with at most
		/// two dimensions Z and T. Morphological transformations are a set of operations
		/// with the main goal of extracting structures of a given geometry and size from an image.
		/// The operations are usually performed on binary or grayscale images.
		/// Applying the Close function performs a dilation followed by an erosion with the same number of iterations.
		/// </summary>
		/// <returns>Returns Input image after the function operation</returns>
		/// <param name="structureElement">Structure Element accessing a filled circle, a square a 3x3 rhombus/cross shape</param>
		/// <param name="input">Input image</param>
		/// <param name="count">Number of iterations 1..n </param>
		/// <param name="binary">Binary images on or off</param>
		public ZenImage Close(
			ZenImage input,
			int count, 
			bool binary, 
			ZenStructureElement structureElement)
		{
			// Explicit-values entry without a dialog; forwards with interactive false.
			return Close(input, count, binary, structureElement, false);
		}

		/// <summary>
		/// The following functions operate on (multi-channel) grayscale images with at most
		/// two dimensions Z and T. Morphological transformations are a set of operations
		/// with the main goal of extracting structures of a given geometry and size from an image.
		/// The operations are usually performed on binary or grayscale images.
		/// Applying the Close function performs a dilation followed by an erosion with the same number of iterations.
		/// </summary>
		/// <returns>Returns Input image after the function operation</returns>
		/// <param name="input">Input image</param>
		public ZenImage Close(ZenImage input)
		{
			// Runs Close with the last-used settings and no dialog by way of Close(input, false).
			return Close(input, false);	
		}

		/// <summary>
		/// The following functions operate on (multi-channel) grayscale images with at most
		/// two dimensions Z and T. Morphological transformations are a set of operations
		/// with the main goal of extracting structures of a given geometry and size from an image.
		/// The operations are usually performed on binary or grayscale images.
		/// Applying the Close function performs a dilation followed by an erosion with the same number of iterations.
		/// </summary>
		/// <returns>Returns Input image after the function operation</returns>
		/// <param name="input">Input image</param>
		/// <param name="interactive">Opens dialog box, which allows you to modify the parameters</param>
		public ZenImage Close(ZenImage input, bool interactive)
		{
			// Throws before the temporary object exists, so the finally below never sees an
			// unassigned object.
			if (input == null)
			{throw new System.ArgumentNullException("input");}
			
			
			
			// Temporary object only for reading stored parameters; disposed in the finally block.
			Close close = new Close();
			try
			{
				close.Input = input.Core;
				// Fills the stored Count, Binary and StructureElement so they can be read out
				// below.
				ZenProcessing.ProcessingCore.InitializeWithLastParameters(close);
				// Processing enum to scripting enum by member name, so the value can pass through
				// the public overload's signature.
				ZenStructureElement structureElement = (ZenStructureElement) Enum.Parse(typeof(ZenStructureElement), close.StructureElement.ToString());
				// With interactive false these stored values drive the direct core call; with true
				// they pre-fill the dialog.
				return Close(input, close.Count, close.Binary, structureElement, interactive);
			}
			finally
			{
				// Disposed after the forwarded call has returned or thrown, so it outlives any
				// dialog the call opened.
				close.Dispose();
			}
		}
		#endregion
		
		#region Dilate

		/// <summary>
		/// Performs a dilating operation. The transformed point is set to value 1 if
		/// the structuring element or kernel hits the point, else
		/// it stays 0.
		/// The following functions operate on (multi-channel) grayscale images
		/// with at most two dimensions Z and T. Morphological transformations
		/// are a set of operations with the main goal of extracting structures
		/// of a given geometry and size from an image.
		/// The operations are usually performed on binary or grayscale images.
		/// </summary>
		/// <returns>Returns Input image after the function operation</returns>
		/// <param name="structureElement">Structure Element accessing a filled circle, a square a 3x3 rhombus/cross shape</param>
		/// <param name="input">Input image</param>
		/// <param name="count">Number of iterations 1..n </param>
		/// <param name="binary">Binary images on or off</param>
		/// <param name="interactive">Opens dialog box, which allows you to modify the parameters</param>
		public ZenImage Dilate (
			ZenImage input,
			int count, 
			bool binary, 
			ZenStructureElement structureElement,
			bool interactive)
		{
			
				
			// Guard for the same reason as in Open: both branches use input.Core.
			if (input == null)
			{throw new System.ArgumentNullException("input");}
			
			
			// Chooses between the dialog and the direct ProcessingCore.Dilate call.
			if (interactive)
			{
				// Function object for the dialog; it carries the image and the three settings
				// below.
				Zenlelio.Micro.Processing.Dilate function = new Zenlelio.Micro.Processing.Dilate();
				
				// The image is assigned and the caller's three values follow directly, so those
				// are the values the dialog shows for these properties.
				function.Input = input.Core;
				
				
				// By-name conversion from the scripting enum to the processing enum; throws
				// ArgumentException when no same-named member exists.
				function.StructureElement = (Zenlelio.Micro.Processing.Primitives.StructureElement) Enum.Parse(typeof(Zenlelio.Micro.Processing.Primitives.StructureElement), structureElement.ToString());
				// Count goes in unchecked.
				function.Count = count;
				// Binary flag for the dialog's initial state.
				function.Binary = binary;
				
				
				
				// Returns the dialog's image directly, not wrapped.
				return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function);
			}
			else
			{	
				// Same by-name conversion for the direct path.
				Zenlelio.Micro.Processing.Primitives.StructureElement st = (Zenlelio.Micro.Processing.Primitives.StructureElement) Enum.Parse(typeof(Zenlelio.Micro.Processing.Primitives.StructureElement), structureElement.ToString());
				
				
				// Dilates at once with the given element, count and binary flag, wrapping the
				// resulting core image.
				return new ZenImage(ZenProcessing.ProcessingCore.Dilate(input.Core, st, count, binary));	
				
			}
			
		}
		
		/// <summary>
		/// Performs a dilating operation. The transformed point is set to value 1 if
		/// the structuring element or kernel hits the point, else
		/// it stays 0.
		/// The following functions operate on (multi-channel) grayscale images
		/// with at most two dimensions Z and T. Morphological transformations
		/// are a set of operations with the main goal of extracting structures
		/// of a given geometry and size from an image.
		/// The operations are usually performed on binary or grayscale images.
		/// </summary>
		/// <returns>Returns Input image after the function operation</returns>
		/// <param name="structureElement">Structure Element accessing a filled circle, a square a 3x3 rhombus/cross shape</param>
		/// <param name="input">Input image</param>
		/// <param name="count">Number of iterations 1..n </param>
		/// <param name="binary">Binary images on or off</param>
		public ZenImage Dilate(
			ZenImage input,
			int count, 
			bool binary, 
			ZenStructureElement structureElement)
		{
			// Explicit values, no dialog: forwards with interactive false.
			return Dilate(input, count, binary, structureElement, false);
		}

		/// <summary>
		/// Performs a dilating operation. The transformed point is set to value 1 if
		/// the structuring element or kernel hits the point, else
		/// it stays 0.
		/// The following functions operate on (multi-channel) grayscale images
		/// with at most two dimensions Z and T. Morphological transformations
		/// are a set of operations with the main goal of extracting structures
		/// of a given geometry and size from an image.
		/// The operations are usually performed on binary or grayscale images.
		/// </summary>
		/// <returns>Returns Input image after the function operation</returns>
		/// <param name="input">Input image</param>
		public ZenImage Dilate(ZenImage input)
		{
			// Uses the last-used settings without a dialog, through Dilate(input, false).
			return Dilate(input, false);	
		}

		/// <summary>
		/// The following functions operate on (multi-channel) grayscale images with at most
		/// two dimensions Z and T. Morphological transformations are a set of operations
		/// with the main goal of extracting structures of a given geometry and size from an image.
		/// The operations are usually performed on binary or grayscale images.
		/// </summary>
		/// <returns>Returns Input image after the function operation</returns>
		/// <param name="input">Input image</param>
		/// <param name="interactive">Opens dialog box, which allows you to modify the parameters</param>
		public ZenImage Dilate(ZenImage input, bool interactive)
		{
			// Rejects null before the temporary object is made.
			if (input == null)
			{throw new System.ArgumentNullException("input");}
			
			
			
			// Temporary Dilate object; here, unlike the full overload's dialog path, it does
			// receive the stored parameters.
			Dilate dilate = new Dilate();
			try
			{
				// The image is set before the stored parameters are loaded, as in the other short
				// overloads.
				dilate.Input = input.Core;
				// After this call Count, Binary and StructureElement hold the last-used values
				// read below.
				ZenProcessing.ProcessingCore.InitializeWithLastParameters(dilate);
				// Processing enum back to scripting enum by name so the value fits the public
				// overload.
				ZenStructureElement structureElement = (ZenStructureElement) Enum.Parse(typeof(ZenStructureElement), dilate.StructureElement.ToString());
				// Forwards the stored values; with interactive true the dialog then opens on
				// exactly these values, since the full overload assigns them directly.
				return Dilate(input, dilate.Count, dilate.Binary, structureElement, interactive);
			}
			finally
			{
				// Released after the forwarded call finishes, on success or exception.
				dilate.Dispose();
			}
		}
		#endregion
		#region Erode
		
		/// <summary>
		/// Performs an erosion operation. The transformed point is set to value 1 if
		/// the structuring element or kernel fits into the point, else
		/// it stays 0.
		/// The following functions operate on (multi-channel) grayscale images
		/// with at most two dimensions Z and T. Morphological transformations
		/// are a set of operations with the main goal of extracting structures
		/// of a given geometry and size from an image.
		/// The operations are usually performed on binary or grayscale images.
		/// </summary>
		/// <returns>Returns Input image after the function operation</returns>
		/// <param name="structureElement">Structure Element accessing a filled circle, a square a 3x3 rhombus/cross shape</param>
		/// <param name="input">Input image</param>
		/// <param name="count">Number of iterations 1..n </param>
		/// <param name="binary">Binary images on or off</param>
		/// <param name="interactive">Opens dialog box, which allows you to modify the parameters</param>
		public ZenImage Erode (
			ZenImage input,
			int count, 
			bool binary, 
			ZenStructureElement structureElement,
			bool interactive)
		{
			
				
			// Both branches dereference input.Core, so null is rejected first.
			if (input == null)
			{throw new System.ArgumentNullException("input");}
			
			
			// true opens the dialog through a function object; false erodes at once.
			if (interactive)
			{
				// Processing-layer Erode function that holds the dialog's image and settings.
				Zenlelio.Micro.Processing.Erode function = new Zenlelio.Micro.Processing.Erode();
				
				function.Input = input.Core;
				// Stored settings load after the image is set; the caller's values then replace
				// them.
				ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);

				// Name-based conversion; a name missing from the processing enum throws before the
				// dialog appears.
				function.StructureElement = (Zenlelio.Micro.Processing.Primitives.StructureElement) Enum.Parse(typeof(Zenlelio.Micro.Processing.Primitives.StructureElement), structureElement.ToString());
				// Count is passed through with no check here.
				function.Count = count;
				// Binary overwrite; after this the dialog's starting values are exactly the
				// caller's arguments.
				function.Binary = binary;
				
				
				
				// The dialog's result is returned as it comes back.
				return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function);
			}
			else
			{	
				// Name-based conversion for the direct call.
				Zenlelio.Micro.Processing.Primitives.StructureElement st = (Zenlelio.Micro.Processing.Primitives.StructureElement) Enum.Parse(typeof(Zenlelio.Micro.Processing.Primitives.StructureElement), structureElement.ToString());
				
				// Erodes at once with the given values and wraps the new core image in a ZenImage.
				return new ZenImage(ZenProcessing.ProcessingCore.Erode(input.Core, st, count, binary));	
				
			}
			
		}
		/// <summary>
		/// Performs an erosion operation. The transformed point is set to value 1 if
		/// the structuring element or kernel fits into the point, else
		/// it stays 0.
		/// The following functions operate on (multi-channel) grayscale images
		/// with at most two dimensions Z and T. Morphological transformations
		/// are a set of operations with the main goal of extracting structures
		/// of a given geometry and size from an image.
		/// The operations are usually performed on binary or grayscale images.
		/// </summary>
		/// <returns>Returns Input image after the function operation</returns>
		/// <param name="structureElement">Structure Element accessing a filled circle, a square a 3x3 rhombus/cross shape</param>
		/// <param name="input">Input image</param>
		/// <param name="count">Number of iterations 1..n </param>
		/// <param name="binary">Binary images on or off</param>
		public ZenImage Erode(
			ZenImage input,
			int count, 
			bool binary, 
			ZenStructureElement structureElement)
		{
			// Explicit values, no dialog.
			return Erode(input, count, binary, structureElement, false);
		}

		/// <summary>
		/// Performs an erosion operation. The transformed point is set to value 1 if
		/// the structuring element or kernel fits into the point, else
		/// it stays 0.
		/// The following functions operate on (multi-channel) grayscale images
		/// with at most two dimensions Z and T. Morphological transformations
		/// are a set of operations with the main goal of extracting structures
		/// of a given geometry and size from an image.
		/// The operations are usually performed on binary or grayscale images.
		/// </summary>
		/// <returns>Returns Input image after the function operation</returns>
		/// <param name="input">Input image</param>
		public ZenImage Erode(ZenImage input)
		{
			// Last-used settings, no dialog: Erode(input) to Erode(input, false) to the full
			// overload.
			return Erode(input, false);	
		}

		/// <summary>
		/// Performs an erosion operation. The transformed point is set to value 1 if
		/// the structuring element or kernel fits into the point, else
		/// it stays 0.
		/// The following functions operate on (multi-channel) grayscale images
		/// with at most two dimensions Z and T. Morphological transformations
		/// are a set of operations with the main goal of extracting structures
		/// of a given geometry and size from an image.
		/// The operations are usually performed on binary or grayscale images.
		/// </summary>
		/// <returns>Returns Input image after the function operation</returns>
		/// <param name="input">Input image</param>
		/// <param name="interactive">Opens dialog box, which allows you to modify the parameters</param>
		public ZenImage Erode(ZenImage input, bool interactive)
		{
			// Null is rejected before the temporary object exists.
			if (input == null)
			{throw new System.ArgumentNullException("input");}
			
			
			
			// Temporary object for reading the stored Erode parameters only.
			Erode erode = new Erode();
			try
			{
				erode.Input = input.Core;
				// Loads the stored settings, which become the arguments of the forwarded call.
				ZenProcessing.ProcessingCore.InitializeWithLastParameters(erode);
				// Stored processing enum converted to the scripting enum by member name.
				ZenStructureElement structureElement = (ZenStructureElement) Enum.Parse(typeof(ZenStructureElement), erode.StructureElement.ToString());
				// Example: stored Count 2, Binary false and a member named Square become
				// Erode(input, 2, false, ZenStructureElement.Square, interactive).
				return Erode(input, erode.Count, erode.Binary, structureElement, interactive);
			}
			finally
			{
				// Disposed after the forwarded call, even if that call throws.
				erode.Dispose();
			}
		}
		#endregion
		
		#region Gradient
		
		
		/// <summary>
		/// The following functions operate on (multi-channel) grayscale images
		/// with at most two dimensions Z and T. Morphological transformations
		/// are a set of operations with the main goal of extracting structures
		/// of a given geometry and size from an image.
		/// The operations are usually performed on binary or grayscale images.
		/// Applying the Gradient operation results in the difference of the dilation
		/// of the specified image minus the erosion of this image (with the same number
		/// of iterations).
		/// </summary>
		/// <returns>Returns Input image after the function operation</returns>
		/// <param name="structureElement">Structure Element accessing a filled circle, a square a 3x3 rhombus/cross shape</param>
		/// <param name="input">Input image</param>
		/// <param name="count">Number of iterations 1..n </param>
		/// <param name="interactive">Opens dialog box, which allows you to modify the parameters</param>
		public ZenImage Gradient(
			ZenImage input,
			int count, 
			ZenStructureElement structureElement,
			bool interactive)
		{
			
				
			// Both branches dereference input.Core, so null is rejected here.
			if (input == null)
			{throw new System.ArgumentNullException("input");}
			
			
			// Gradient has no binary flag, so only the structure element and count are overridden
			// on the dialog path.
			if (interactive)
			{
				// Processing-layer Gradient function object for the dialog.
				Zenlelio.Micro.Processing.Gradient function = new Zenlelio.Micro.Processing.Gradient();
				
				function.Input = input.Core;
				// Stored settings are loaded after the image and before the caller's overrides.
				ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);

				// By-name enum conversion, throwing ArgumentException on a name with no match.
				function.StructureElement = (Zenlelio.Micro.Processing.Primitives.StructureElement) Enum.Parse(typeof(Zenlelio.Micro.Processing.Primitives.StructureElement), structureElement.ToString());
				// The count overwrite is the last caller value; any other Gradient setting keeps
				// its stored value.
				function.Count = count;
				
				
				
				// Returns the dialog's ZenImage directly.
				return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function);
			}
			else
			{	
				// By-name conversion for the direct core call.
				Zenlelio.Micro.Processing.Primitives.StructureElement st = (Zenlelio.Micro.Processing.Primitives.StructureElement) Enum.Parse(typeof(Zenlelio.Micro.Processing.Primitives.StructureElement), structureElement.ToString());
				
				// The core Gradient takes no binary flag; it receives the image, element and count
				// and its result is wrapped.
				return new ZenImage(ZenProcessing.ProcessingCore.Gradient(input.Core, st, count));	
				
			}
			
		}

		
		/// <summary>
		/// The following functions operate on (multi-channel) grayscale images
		/// with at most two dimensions Z and T. Morphological transformations
		/// are a set of operations with the main goal of extracting structures
		/// of a given geometry and size from an image.
		/// The operations are usually performed on binary or grayscale images.
		/// Applying the Gradient operation results in the difference of the dilation
		/// of the specified image minus the erosion of this image (with the same number
		/// of iterations).
		/// </summary>
		/// <returns>Returns Input image after the function operation</returns>
		/// <param name="structureElement">Structure Element accessing a filled circle, a square a 3x3 rhombus/cross shape</param>
		/// <param name="input">Input image</param>
		/// <param name="count">Number of iterations 1..n </param>
		public ZenImage Gradient(
			ZenImage input,
			int count, 
			ZenStructureElement structureElement)
		{
			// Explicit values, no dialog.
			return Gradient(input, count, structureElement, false);
		}

		/// <summary>
		/// The following functions operate on (multi-channel) grayscale images
		/// with at most two dimensions Z and T. Morphological transformations
		/// are a set of operations with the main goal of extracting structures
		/// of a given geometry and size from an image.
		/// The operations are usually performed on binary or grayscale images.
		/// Applying the Gradient operation results in the difference of the dilation
		/// of the specified image minus the erosion of this image (with the same number
		/// of iterations).
		/// </summary>
		/// <returns>Returns Input image after the function operation</returns>
		/// <param name="input">Input image</param>
		public ZenImage Gradient(ZenImage input)
		{
			// Last-used settings without a dialog, through Gradient(input, false).
			return Gradient(input, false);	
		}

		/// <summary>
		/// The following functions operate on (multi-channel) grayscale images
		/// with at most two dimensions Z and T. Morphological transformations
		/// are a set of operations with the main goal of extracting structures
		/// of a given geometry and size from an image.
		/// The operations are usually performed on binary or grayscale images.
		/// Applying the Gradient operation results in the difference of the dilation
		/// of the specified image minus the erosion of this image (with the same number
		/// of iterations).
		/// </summary>
		/// <returns>Returns Input image after the function operation</returns>
		/// <param name="input">Input image</param>
		/// <param name="interactive">Opens dialog box, which allows you to modify the parameters</param>
		public ZenImage Gradient(ZenImage input, bool interactive)
		{
			// Guard before the temporary object is created.
			if (input == null)
			{throw new System.ArgumentNullException("input");}
			
			
			
			// Temporary Gradient object, used only to read stored parameters.
			Gradient gradient = new Gradient();
			try
			{
				gradient.Input = input.Core;
				// After this, Count and StructureElement hold the stored values; no binary value
				// is read because Gradient takes none.
				ZenProcessing.ProcessingCore.InitializeWithLastParameters(gradient);
				// Converts the stored element to the scripting enum by name.
				ZenStructureElement structureElement = (ZenStructureElement) Enum.Parse(typeof(ZenStructureElement), gradient.StructureElement.ToString());
				// Forwards the stored count and element; the interactive flag decides between
				// dialog and direct call.
				return Gradient(input, gradient.Count, structureElement, interactive);
			}
			finally
			{
				// Disposed after the forwarded call returns or throws.
				gradient.Dispose();
			}
		}
		#endregion
		
		#region GrayReconstruction
		
		
		/// <summary>
		/// Performs a gray reconstruction operation. There are two grayscale images that are needed. 
		/// The first image (Input ) provides the marker image that specifies the mask image (Input2) starting points.
		/// The following functions operate on (multi-channel) grayscale images
		/// with at most two dimensions Z and T. Morphological transformations
		/// are a set of operations with the main goal of extracting structures
		/// of a given geometry and size from an image.
		/// The operations are usually performed on binary or grayscale images.
		/// </summary>
		/// <returns>Returns Input image after the function operation</returns>
		/// <param name="structureElement">Structure Element accessing a filled circle, a square a 3x3 rhombus/cross shape</param>
		/// <param name="input1">Input image</param>
		/// <param name="input2">Input image</param>
		/// <param name="interactive">Opens dialog box, which allows you to modify the parameters</param>
		public ZenImage GrayReconstruction (
			ZenImage input1,
			ZenImage input2, 
			ZenStructureElement structureElement,
			bool interactive)
		{
			
				
			// Both images are required; input1 is checked first, so when both are null the
			// exception names input1.
			if (input1 == null)
			{throw new System.ArgumentNullException("input1");}
			
			// input2 is dereferenced on both paths just like input1, hence its own guard.
			if (input2 == null)
			{throw new System.ArgumentNullException("input2");}
			
			// There is no count here; the dialog path overrides only the structure element.
			if (interactive)
			{
				// Processing-layer function with two image slots, Input and Input2.
				Zenlelio.Micro.Processing.GrayReconstruction function = new Zenlelio.Micro.Processing.GrayReconstruction();
				
				// input1 fills Input, the marker image according to the summary above.
				function.Input = input1.Core;
				// input2 fills Input2, the mask; swapping the two arguments swaps their roles.
				function.Input2 = input2.Core;
				// Stored settings load only after both images are assigned.
				ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);

				// The structure element is the one caller value applied over the stored settings.
				function.StructureElement = (Zenlelio.Micro.Processing.Primitives.StructureElement) Enum.Parse(typeof(Zenlelio.Micro.Processing.Primitives.StructureElement), structureElement.ToString());
				
				
				
				// Returns the dialog's result directly.
				return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function);
			}
			else
			{	
				// By-name conversion for the direct call.
				Zenlelio.Micro.Processing.Primitives.StructureElement st = (Zenlelio.Micro.Processing.Primitives.StructureElement) Enum.Parse(typeof(Zenlelio.Micro.Processing.Primitives.StructureElement), structureElement.ToString());
				            
				
				// Argument order matches the dialog path: input1 first as marker, input2 second as
				// mask.
				return new ZenImage(ZenProcessing.ProcessingCore.GrayReconstruction(input1.Core, input2.Core, st));	
				
			}
			
		}

		/// <summary>
		/// Performs a gray reconstruction operation. There are two grayscale images that are needed. 
		/// The first image (Input ) provides the marker image that specifies the mask image (Input2) starting points.
		/// The following functions operate on (multi-channel) grayscale images
		/// with at most two dimensions Z and T. Morphological transformations
		/// are a set of operations with the main goal of extracting structures
		/// of a given geometry and size from an image.
		/// The operations are usually performed on binary or grayscale images.
		/// </summary>
		/// <returns>Returns Input image after the function operation</returns>
		/// <param name="structureElement">Structure Element accessing a filled circle, a square a 3x3 rhombus/cross shape</param>
		/// <param name="input1">Input image</param>
		/// <param name="input2">Input image</param>
		public ZenImage GrayReconstruction(
			ZenImage input1,
			ZenImage input2, 
			ZenStructureElement structureElement)
		{
			// Explicit structure element, no dialog.
			return GrayReconstruction(input1, input2, structureElement, false);
		}

		/// <summary>
		/// Performs a gray reconstruction operation. There are two grayscale images that are needed. 
		/// The first image (Input ) provides the marker image that specifies the mask image (Input2) starting points.
		/// The following functions operate on (multi-channel) grayscale images
		/// with at most two dimensions Z and T. Morphological transformations
		/// are a set of operations with the main goal of extracting structures
		/// of a given geometry and size from an image.
		/// The operations are usually performed on binary or grayscale images.
		/// </summary>
		/// <returns>Returns Input image after the function operation</returns>
		/// <param name="input1">Input image</param>
		/// <param name="input2">Input image</param>
		public ZenImage GrayReconstruction(ZenImage input1, ZenImage input2)
		{
			// Last-used structure element, no dialog: GrayReconstruction(input1, input2, false).
			return GrayReconstruction(input1, input2, false);	
		}

		/// <summary>
		/// Performs a gray reconstruction operation. There are two grayscale images that are needed. 
		/// The first image (Input ) provides the marker image that specifies the mask image (Input2) starting points.
		/// The following functions operate on (multi-channel) grayscale images
		/// with at most two dimensions Z and T. Morphological transformations
		/// are a set of operations with the main goal of extracting structures
		/// of a given geometry and size from an image.
		/// The operations are usually performed on binary or grayscale images.
		/// </summary>
		/// <returns>Returns Input image after the function operation</returns>
		/// <param name="input1">Input image</param>
		/// <param name="input2">Input image</param>
		/// <param name="interactive">Opens dialog box, which allows you to modify the parameters</param>
		public ZenImage GrayReconstruction(ZenImage input1, ZenImage input2, bool interactive)
		{
			// Checked in the same order as the full overload, before the temporary object exists.
			if (input1 == null)
			{throw new System.ArgumentNullException("input1");}
			
			// Second image guard; nothing has been allocated yet when either check throws.
			if (input2 == null)
			{throw new System.ArgumentNullException("input2");}
			
			
			// Temporary object for reading the stored structure element only.
			GrayReconstruction grayReconstruction = new GrayReconstruction();
			try
			{
				grayReconstruction.Input = input1.Core;
				// Both images are assigned before the stored parameters load, matching the order
				// in the full overload.
				grayReconstruction.Input2 = input2.Core;
				// After this, StructureElement holds the last-used value.
				ZenProcessing.ProcessingCore.InitializeWithLastParameters(grayReconstruction);
				// By-name conversion to the scripting enum for the public overload.
				ZenStructureElement structureElement = (ZenStructureElement) Enum.Parse(typeof(ZenStructureElement), grayReconstruction.StructureElement.ToString());
				// The images are forwarded unchanged in the same order; only the structure element
				// comes from storage.
				return GrayReconstruction(input1, input2, structureElement, interactive);
			}
			finally
			{
				// Disposed once the forwarded call has finished.
				grayReconstruction.Dispose();
			}
		}
		#endregion
		
		
		#region TopHatBlack

	
		/// <summary>
		/// The following functions operate on (multi-channel) grayscale images
		/// with at most two dimensions Z and T. Morphological transformations
		/// are a set of operations with the main goal of extracting structures
		/// of a given geometry and size from an image.
		/// The operations are usually performed on binary or grayscale images.
		/// The TopHat function will result in the difference between
		/// the input image and the 'Open'ed image for black top hats.
		/// </summary>
		/// <returns>Returns Input image after the function operation</returns>
		/// <param name="structureElement">Structure Element accessing a filled circle, a square a 3x3 rhombus/cross shape</param>
		/// <param name="input">Input image</param>
		/// <param name="count">Number of iterations 1..n </param>
		/// <param name="interactive">Opens dialog box, which allows you to modify the parameters</param>
		public ZenImage TopHatBlack (
			ZenImage input,
			int count, 
			ZenStructureElement structureElement,
			bool interactive)
		{
			
				
			// Guard against null, since both branches use input.Core.
			if (input == null)
			{throw new System.ArgumentNullException("input");}
			
			
			// Like Gradient, there is no binary flag; only element and count are overridden on the
			// dialog path.
			if (interactive)
			{
				// Processing-layer TopHatBlack function object for the dialog.
				Zenlelio.Micro.Processing.TopHatBlack function = new Zenlelio.Micro.Processing.TopHatBlack();
				
				function.Input = input.Core;
				// Stored settings load after the image and are then partly replaced by the
				// caller's values.
				ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);

				// Name-based enum conversion; an unmatched name throws before the dialog opens.
				function.StructureElement = (Zenlelio.Micro.Processing.Primitives.StructureElement) Enum.Parse(typeof(Zenlelio.Micro.Processing.Primitives.StructureElement), structureElement.ToString());
				// Count override, passed on without a range check.
				function.Count = count;
				
				
				
				// Returns the dialog's image directly.
				return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function);
			}
			else
			{	
				// Same by-name conversion for the direct path.
				Zenlelio.Micro.Processing.Primitives.StructureElement st = (Zenlelio.Micro.Processing.Primitives.StructureElement) Enum.Parse(typeof(Zenlelio.Micro.Processing.Primitives.StructureElement), structureElement.ToString());
				
				// Runs the black top-hat at once with element and count and wraps the resulting
				// core image.
				return new ZenImage(ZenProcessing.ProcessingCore.TopHatBlack(input.Core, st, count));	
				
			}
			
		}
		
		/// <summary>
		/// The following functions operate on (multi-channel) grayscale images
		/// with at most two dimensions Z and T. Morphological transformations
		/// are a set of operations with the main goal of extracting structures
		/// of a given geometry and size from an image.
		/// The operations are usually performed on binary or grayscale images.
		/// The TopHat function will result in the difference between
		/// the input image and the 'Open'ed image for black top hats.
		/// </summary>
		/// <returns>Returns Input image after the function operation</returns>
		/// <param name="structureElement">Structure Element accessing a filled circle, a square a 3x3 rhombus/cross shape</param>
		/// <param name="input">Input image</param>
		/// <param name="count">Number of iterations 1..n </param>
		public ZenImage TopHatBlack(
			ZenImage input,
			int count, 
			ZenStructureElement structureElement)
		{
			// Explicit values, no dialog.
			return TopHatBlack(input, count, structureElement, false);
		}
		
		/// <summary>
		/// The following functions operate on (multi-channel) grayscale images
		/// with at most two dimensions Z and T. Morphological transformations
		/// are a set of operations with the main goal of extracting structures
		/// of a given geometry and size from an image.
		/// The operations are usually performed on binary or grayscale images.
		/// The TopHat function will result in the difference between
		/// the input image and the 'Open'ed image for black top hats.
		/// </summary>
		/// <returns>Returns Input image after the function operation</returns>
		/// <param name="input">Input image</param>
		public ZenImage TopHatBlack(ZenImage input)
		{
			// Last-used settings without a dialog, through TopHatBlack(input, false).
			return TopHatBlack(input, false);	
		}

		/// <summary>
		/// The following functions operate on (multi-channel) grayscale images
		/// with at most two dimensions Z and T. Morphological transformations
		/// are a set of operations with the main goal of extracting structures
		/// of a given geometry and size from an image.
		/// The operations are usually performed on binary or grayscale images.
		/// The TopHat function will result in the difference between
		/// the input image and the 'Open'ed image for black top hats.
		/// </summary>
		/// <returns>Returns Input image after the function operation</returns>
		/// <param name="input">Input image</param>
		/// <param name="interactive">Opens dialog box, which allows you to modify the parameters</param>
		public ZenImage TopHatBlack(ZenImage input, bool interactive)
		{
			// Null rejected before the temporary object is made.
			if (input == null)
			{throw new System.ArgumentNullException("input");}
			
			
			
			// Temporary TopHatBlack object for reading the stored count and element.
			TopHatBlack topHatBlack = new TopHatBlack();
			try
			{
				topHatBlack.Input = input.Core;
				// Fills Count and StructureElement with the last-used values.
				ZenProcessing.ProcessingCore.InitializeWithLastParameters(topHatBlack);
				// Processing enum back to scripting enum by name.
				ZenStructureElement structureElement = (ZenStructureElement) Enum.Parse(typeof(ZenStructureElement), topHatBlack.StructureElement.ToString());
				// Forwards the stored values; interactive true opens the dialog pre-filled with
				// them.
				return TopHatBlack(input, topHatBlack.Count, structureElement, interactive);
			}
			finally
			{
				// Disposed after the forwarded call, on success or failure.
				topHatBlack.Dispose();
			}
		}
		#endregion
		
		#region TopHatWhite

		
		/// <summary>
		/// The following functions operate on (multi-channel) grayscale images
		/// with at most two dimensions Z and T. Morphological transformations
		/// are a set of operations with the main goal of extracting structures
		/// of a given geometry and size from an image.
		/// The operations are usually performed on binary or grayscale images.
		/// The TopHat function will result in the difference between
		/// the input image and the 'Close'd image for white top hats.
		/// </summary>
		/// <returns>Returns Input image after the function operation</returns>
		/// <param name="structureElement">Structure Element accessing a filled circle, a square a 3x3 rhombus/cross shape</param>
		/// <param name="input">Input image</param>
		/// <param name="count">Number of iterations 1..n </param>
		/// <param name="interactive">Opens dialog box, which allows you to modify the parameters</param>
		
		public ZenImage TopHatWhite (
			ZenImage input,
			int count, 
			ZenStructureElement structureElement,
			bool interactive)
		{
			
				
			// Both branches dereference input.Core, so null is rejected first.
			if (input == null)
			{throw new System.ArgumentNullException("input");}
			
			
			// Dialog path overrides element and count; there is no binary flag.
			if (interactive)
			{
				// Processing-layer TopHatWhite function object for the dialog.
				Zenlelio.Micro.Processing.TopHatWhite function = new Zenlelio.Micro.Processing.TopHatWhite();
				
				function.Input = input.Core;
				// Loads stored settings after the image is set, before the caller's overrides.
				ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);

				// By-name conversion; ArgumentException if the name has no match in the processing
				// enum.
				function.StructureElement = (Zenlelio.Micro.Processing.Primitives.StructureElement) Enum.Parse(typeof(Zenlelio.Micro.Processing.Primitives.StructureElement), structureElement.ToString());
				// Count passed through as given.
				function.Count = count;
				
				
				
				// Returns the dialog's ZenImage directly.
				return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function);
			}
			else
			{	
				// By-name conversion for the direct call.
				Zenlelio.Micro.Processing.Primitives.StructureElement st = (Zenlelio.Micro.Processing.Primitives.StructureElement) Enum.Parse(typeof(Zenlelio.Micro.Processing.Primitives.StructureElement), structureElement.ToString());
				
				// Runs the white top-hat at once and wraps the resulting core image.
				return new ZenImage(ZenProcessing.ProcessingCore.TopHatWhite(input.Core, st, count));	
				
			}
			
		}

		/// <summary>
		/// The following functions operate on (multi-channel) grayscale images
		/// with at most two dimensions Z and T. Morphological transformations
		/// are a set of operations with the main goal of extracting structures
		/// of a given geometry and size from an image.
		/// The operations are usually performed on binary or grayscale images.
		/// The TopHat function will result in the difference between
		/// the input image and the 'Close'd image for white top hats.
		/// </summary>
		/// <returns>Returns Input image after the function operation</returns>
		/// <param name="structureElement">Structure Element accessing a filled circle, a square a 3x3 rhombus/cross shape</param>
		/// <param name="input">Input image</param>
		/// <param name="count">Number of iterations 1..n </param>
		public ZenImage TopHatWhite(
			ZenImage input,
			int count, 
			ZenStructureElement structureElement)
		{
			// Explicit values, no dialog.
			return TopHatWhite(input, count, structureElement, false);
		}

		/// <summary>
		/// The following functions operate on (multi-channel) grayscale images
		/// with at most two dimensions Z and T. Morphological transformations
		/// are a set of operations with the main goal of extracting structures
		/// of a given geometry and size from an image.
		/// The operations are usually performed on binary or grayscale images.
		/// The TopHat function will result in the difference between
		/// the input image and the 'Close'd image for white top hats.
		/// </summary>
		/// <returns>Returns Input image after the function operation</returns>
		/// <param name="input">Input image</param>
		public ZenImage TopHatWhite(ZenImage input)
		{
			// Last-used settings without a dialog, through TopHatWhite(input, false).
			return TopHatWhite(input, false);	
		}

		/// <summary>
		/// The following functions operate on (multi-channel) grayscale images
		/// with at most two dimensions Z and T. Morphological transformations
		/// are a set of operations with the main goal of extracting structures
		/// of a given geometry and size from an image.
		/// The operations are usually performed on binary or grayscale images.
		/// The TopHat function will result in the difference between
		/// the input image and the 'Close'd image for white top hats.
		/// </summary>
		/// <returns>Returns Input image after the function operation</returns>
		/// <param name="input">Input image</param>
		/// <param name="interactive">Opens dialog box, which allows you to modify the parameters</param>
		public ZenImage TopHatWhite(ZenImage input, bool interactive)
		{
			// Guard before the temporary object is created.
			if (input == null)
			{throw new System.ArgumentNullException("input");}
			
			
			
			// Temporary TopHatWhite object used only to read stored parameters.
			TopHatWhite topHatWhite = new TopHatWhite();
			try
			{
				topHatWhite.Input = input.Core;
				// After this, Count and StructureElement hold the last-used values.
				ZenProcessing.ProcessingCore.InitializeWithLastParameters(topHatWhite);
				// Converts the stored element to the scripting enum by member name.
				ZenStructureElement structureElement = (ZenStructureElement) Enum.Parse(typeof(ZenStructureElement), topHatWhite.StructureElement.ToString());
				// Forwards stored count and element with the caller's interactive flag.
				return TopHatWhite(input, topHatWhite.Count, structureElement, interactive);
			}
			finally
			{
				// Disposed after the forwarded call completes or throws.
				topHatWhite.Dispose();
			}
		}
		#endregion
		
		#region Watersheds

		/// <summary>
		/// This function performs a Watershed segmentation . 
		/// </summary>
		/// <returns>Returns Input image after the processing operation </returns>
		/// <param name="input">Input image</param>
		/// <param name="basins">If true, the minimum regions in the image are used as start labels.</param>
		/// <param name="interactive">Opens dialog box, which allows you to modify the parameters</param>
		public ZenImage Watersheds(
			ZenImage input,
			bool basins,
			bool interactive)
		{
			// Both branches dereference input.Core, so null is rejected here.
			if (input == null)
			{throw new System.ArgumentNullException("input");}
			
			// Watersheds takes no structure element or count, so no enum conversion happens on
			// either path.
			if (interactive)
			{
				
				// Processing-layer Watersheds function object that holds the image and the Basins
				// setting for the dialog.
				Zenlelio.Micro.Processing.Watersheds function = new Zenlelio.Micro.Processing.Watersheds();
				function.Input = input.Core;
				// Loads stored settings after the image is assigned.
				ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);
				
				// basins is the only caller value applied over the stored settings.
				function.Basins = basins;
				
				// Returns the dialog's result directly.
				return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function);
			}
			else
			{
				// Segments at once with the given basins flag and wraps the resulting core image.
				return new ZenImage(ZenProcessing.ProcessingCore.Watersheds(input.Core, basins));	
			}
		}
 
		/// <summary>
		/// This function performs a Watershed segmentation . 
		/// </summary>
		/// <returns>Returns Input image after the processing operation </returns>
		/// <param name="input">Input image</param>
		
		public ZenImage Watersheds(ZenImage input)
		{
			// Last-used Basins setting without a dialog: Watersheds(input, false) reads the stored
			// flag and forwards it.
			return Watersheds(input, false);	
		}
		
		/// <summary>
		/// This function performs a Watershed segmentation . 
		/// </summary>
		/// <returns>Returns Input image after the processing operation </returns>
		/// <param name="input">Input image</param>
		/// <param name="interactive">Opens dialog box, which allows you to modify the parameters</param>
		public ZenImage Watersheds(ZenImage input, bool interactive)
		{
			// Null is rejected before the temporary object exists.
			if (input == null)
			{throw new System.ArgumentNullException("input");}
			
			
			// Temporary object used only to read the stored Basins flag.
			Zenlelio.Micro.Processing.Watersheds watersheds = new Zenlelio.Micro.Processing.Watersheds();
			try
			{
				watersheds.Input = input.Core;
				// Fills Basins with its last-used value.
				ZenProcessing.ProcessingCore.InitializeWithLastParameters(watersheds);
				// Example: a stored Basins of true becomes Watersheds(input, true, interactive).
				return Watersheds(input, watersheds.Basins, interactive);
			}
			finally
			{
				// Disposed after the forwarded call returns or throws.
				watersheds.Dispose();
			}
		}
		#endregion
	}
}
