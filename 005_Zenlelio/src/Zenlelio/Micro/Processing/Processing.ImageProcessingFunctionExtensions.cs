namespace Zenlelio.Micro.Processing
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;

	using Zenlelio.Micro.Document;
	using CyriTix;
	using Zenlelio.Micro.Reflection;

	/// <summary>
	/// Defines extension methods for image processing functions.
	/// </summary>
	public static class ImageProcessingFunctionExtensions
	{
		/// <summary>
		/// Creates a new function of the same type as <paramref name="imageProcessingFunction"/> and copies its parameters into it.
		/// </summary>
		/// <param name="imageProcessingFunction">The image processing function to clone.</param>
		/// <param name="copyInputReference">Whether the input references are copied.</param>
		/// <param name="copyOutputReference">Whether the output references are copied.</param>
		/// <returns>The newly created function.</returns>
		public static ImageProcessingFunction CloneParameters(this ImageProcessingFunction imageProcessingFunction, bool copyInputReference, bool copyOutputReference)
		{
			// The function type needs a public parameterless constructor, or
			// Activator.CreateInstance throws.
			var clone = Activator.CreateInstance(imageProcessingFunction.GetType()) as ImageProcessingFunction;
			imageProcessingFunction.CloneParameters(clone, copyInputReference, copyOutputReference);
			return clone;
		}

		/// <summary>
		/// Gets the <see cref="ImageProcessingAttribute"/>, if any, that is associated with <paramref name="function"/>.
		/// </summary>
		/// <param name="function">The image processing function.</param>
		/// <returns>The image processing attribute associated with <paramref name="function"/>, or null.</returns>
		public static ImageProcessingAttribute GetImageProcessingAttribute(this FunctionBase function)
		{
			if (function == null)
			{
				throw new ArgumentNullException("function");
			}

			return ImageProcessingAttribute.GetAttribute(function);
		}


		/// <summary>
		/// Returns a value indicating whether <paramref name="function"/> can process images with more than one SubBlock.
		/// </summary>
		/// <param name="function">The image processing function.</param>
		/// <returns><c>true</c> if multi-SubBlock images are supported; otherwise, <c>false</c>.</returns>
		public static bool CanProcessMultiBlockImages(this FunctionBase function)
		{
			var attr = function.GetImageProcessingAttribute();
			// A function without the attribute is assumed not to handle multi-SubBlock images.
			return attr == null ? false : attr.CanProcessMultiBlockImages;
		}

		/// <summary>
		/// Returns a value indicating whether <paramref name="function"/> natively supports pixels of type <paramref name="pixelType"/>.
		/// </summary>
		/// <param name="function">The image processing function.</param>
		/// <param name="pixelType">The pixel type.</param>
		/// <returns><c>true</c> if the image can be processed; <c>false</c> if the image will fail to process; <c>null</c> if the support cannot be determined.</returns>
		public static bool? NativelySupports(this ImageProcessingFunction function, PixelType pixelType)
		{
			var att = function.GetImageProcessingAttribute();
			// A missing attribute is treated the same as Unspecified, so the result is null rather
			// than false.
			var nsptAttr = att == null ? SupportedPixelTypes.Unspecified : att.NativelySupportedPixelTypes;
			if (nsptAttr == SupportedPixelTypes.Unspecified)
			{
				return null;
			}

			var nspt = pixelType.ToSupportedPixelTypes();
			// The pixel type's flags must all be contained in the supported set. An unmapped pixel
			// type becomes All, so it is true only if the attribute lists every flag.
			return (nsptAttr & nspt) == nspt;
		}

		/// <summary>
		/// Returns a value indicating whether <paramref name="function"/> supports images of type <paramref name="imageType"/>.
		/// </summary>
		/// <param name="function">The image processing function.</param>
		/// <param name="imageType">The type of the image.</param>
		/// <returns><c>true</c> if the image can be processed; <c>false</c> if the image will fail to process; <c>null</c> if the support cannot be determined.</returns>
		public static bool? SupportsImageType(this ImageProcessingFunction function, Type imageType)
		{
			if (imageType == null)
			{
				throw new ArgumentNullException("imageType");
			}

			var att = function.GetImageProcessingAttribute();
			var supportedImageTypes = att == null ? SupportedImageTypes.Unspecified : att.SupportedImageTypes;
			if (supportedImageTypes == SupportedImageTypes.Unspecified)
			{
				return null;
			}

			// Checks run in this order and the first matching base type wins, so a type deriving
			// from more than one of these is judged by the earliest one.
			if (typeof(ImageDocument).IsAssignableFrom(imageType))
			{
				return !((supportedImageTypes & SupportedImageTypes.ImageDocument) == SupportedImageTypes.Unspecified);
			}
			else if (typeof(ImageAccessor).IsAssignableFrom(imageType))
			{
				return !((supportedImageTypes & SupportedImageTypes.ImageAccessor) == SupportedImageTypes.Unspecified);
			}
			else if (typeof(ImageSubBlock).IsAssignableFrom(imageType))
			{
				return !((supportedImageTypes & SupportedImageTypes.SubBlock) == SupportedImageTypes.Unspecified);
			}
			else if (typeof(ImageSubBlockCollection).IsAssignableFrom(imageType))
			{
				return !((supportedImageTypes & SupportedImageTypes.SubBlockCollection) == SupportedImageTypes.Unspecified);
			}

			// A type outside these four families is reported as unsupported, not as undetermined.
			return false;
		}

		/// <summary>
		/// Returns a value indicating whether <paramref name="function"/> supports the given <paramref name="image"/>.
		/// </summary>
		/// <param name="function">The image processing function.</param>
		/// <param name="image">The image.</param>
		/// <returns><c>true</c> if the image can be processed; <c>false</c> if the image will fail to process; <c>null</c> if the support cannot be determined.</returns>
		public static bool? SupportsImage(this ImageProcessingFunction function, IImage image)
		{
			if (image == null)
			{
				throw new ArgumentNullException("image");
			}

			var att = function.GetImageProcessingAttribute();
			var supportedImageTypes = att == null ? SupportedImageTypes.Unspecified : att.SupportedImageTypes;
			if (supportedImageTypes == SupportedImageTypes.Unspecified)
			{
				return null;
			}

			// Same order and rules as SupportsImageType, but applied to the runtime type of the
			// instance.
			if (image is ImageDocument)
			{
				return !((supportedImageTypes & SupportedImageTypes.ImageDocument) == SupportedImageTypes.Unspecified);
			}
			else if (image is ImageAccessor)
			{
				return !((supportedImageTypes & SupportedImageTypes.ImageAccessor) == SupportedImageTypes.Unspecified);
			}
			else if (image is ImageSubBlock)
			{
				return !((supportedImageTypes & SupportedImageTypes.SubBlock) == SupportedImageTypes.Unspecified);
			}
			else if (image is ImageSubBlockCollection)
			{
				return !((supportedImageTypes & SupportedImageTypes.SubBlockCollection) == SupportedImageTypes.Unspecified);
			}

			return false;
		}

		/// <summary>
		/// Gets all of the output images initialized on the provided function.
		/// </summary>
		/// <param name="imageProcessingFunction">The image processing function</param>
		/// <returns>List of image documents that are the output images</returns>
		public static IList<IImage> GetOutputImages(this FunctionBase imageProcessingFunction)
		{
			var outputImages = new List<IImage>();
			// A null function gives an empty list instead of an exception.
			if (imageProcessingFunction != null)
			{
				foreach (var propInfo in imageProcessingFunction.GetPropertiesAndAttributesOrderedMulti(FunctionPropertyCategories.PrimaryOutputImage, FunctionPropertyCategories.OutputImage))
				{
					if (propInfo.Prop.CanRead)
					{
						// Null property values are kept, so the list stays position-aligned with
						// the output properties. GetNonNullOutputs drops them.
						outputImages.Add((IImage)propInfo.Prop.GetValue(imageProcessingFunction, null));
					}
				}
			}

			return outputImages;
		}

		/// <summary>
		/// Gets a list containing all non-null output images or raw tables.
		/// </summary>
		/// <typeparam name="T">Specific type of output image/raw table to acquire.</typeparam>
		/// <param name="function">Image processing function whose outputs should be examined.</param>
		/// <returns>A list containing all non-null output images or raw tables of the given type.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="function"/> is null.</exception>
		public static IList<T> GetNonNullOutputs<T>(this FunctionBase function)
			where T : class
		{
			if (function == null)
			{
				throw new ArgumentNullException("function");
			}

			// Tables are included here, unlike GetOutputImages. The as T cast silently drops
			// values of other types, as well as nulls.
			return function.GetPropertiesAndAttributesOrderedMulti(FunctionPropertyCategories.PrimaryOutputImage, FunctionPropertyCategories.OutputImage, FunctionPropertyCategories.PrimaryOutputTable, FunctionPropertyCategories.OutputTable)
				.Where(item => item.Prop.CanRead)
				.Select(item => new { propAttrPair = item, output = item.Prop.GetValue(function, null) as T })
				.Where(a => a.output != null)
				.Select(a => a.output)
				.ToList();
		}

		/// <summary>
		/// Gets a list containing all non-null input images or raw tables.
		/// </summary>
		/// <typeparam name="T">Specific type of input image/raw table to acquire.</typeparam>
		/// <param name="function">Image processing function whose inputs should be examined.</param>
		/// <returns>A list containing all non-null input images or raw tables of the given type.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="function"/> is null.</exception>
		public static IList<T> GetNonNullInputs<T>(this FunctionBase function)
			where T : class
		{
			if (function == null)
			{
				throw new ArgumentNullException("function");
			}

			return function.GetPropertiesAndAttributesOrderedMulti(FunctionPropertyCategories.PrimaryInputImage, FunctionPropertyCategories.InputImage, FunctionPropertyCategories.PrimaryInputTable, FunctionPropertyCategories.InputTable)
				.Where(item => item.Prop.CanRead)
				.Select(item => new { propAttrPair = item, output = item.Prop.GetValue(function, null) as T })
				.Where(a => a.output != null)
				.Select(a => a.output)
				.ToList();
		}

		/// <summary>
		/// Used by <see cref="Zenlelio.Micro.Processing.AutoExecutionHandler"/> to get modified images
		/// </summary>
		/// <param name="function">Image processing function</param>
		/// <returns>List of image documents that have been modified</returns>
		public static IEnumerable<ImageDocument> GetModifiedImages(this FunctionBase function)
		{
			var imageProcFunction = function as ImageProcessingFunction;
			IEnumerable<object> imageDocs;

			if (imageProcFunction == null)
			{
				// If a FunctionAttribute is present, the category must be ImageProcessing.

				var functionAttribute = function.GetType().GetCustomAttributes(typeof(FunctionAttribute), false).Cast<FunctionAttribute>().FirstOrDefault();
				// A function with no FunctionAttribute is still examined; only one that declares a
				// different category is excluded.
				if (functionAttribute != null && functionAttribute.Category != FunctionCategory.ImageProcessing)
				{
					return Enumerable.Empty<ImageDocument>();
				}

				// Since processing functions may not necessarily modify their inputs, look at the number of outputs first.
				imageDocs = function.GetNonNullOutputs<ImageDocument>();
				// Inputs count as modified only when no output is set and the attribute allows no
				// output images at all, meaning the function works in place.
				if (!imageDocs.Any() && ImageProcessingAttribute.GetAttribute(function).MaxOutputImageCount == 0)
				{
					imageDocs = function.GetNonNullInputs<ImageDocument>();
				}
			}
			else
			{
				imageDocs = imageProcFunction.GetModifiedImages();
			}

			// ToArray takes a snapshot, so the wrapper lookup below sees a fixed set. Each wrapper
			// adds its wrapped document as well, so both are reported as modified.
			IEnumerable<ImageDocument> modifiedDocs = imageDocs.OfType<ImageDocument>().ToArray();
			modifiedDocs = modifiedDocs.Concat(modifiedDocs
				.OfType<ImageDocumentWrapper>()
				.Select(w => w.WrappedDocument)
				);

			/* filter out disposed or null image docs */
			modifiedDocs = modifiedDocs.Where(doc => doc != null && !doc.IsDisposed).Distinct();

			return modifiedDocs;
		}

		/// <summary>
		/// Sets the inputs of <paramref name="imageProcessingFunction"/> to the images in <paramref name="inputs"/>.
		/// </summary>
		/// <param name="imageProcessingFunction">Function whose inputs should be set.</param>
		/// <param name="inputs">Input images to use.</param>
		public static void SetInputs(this ImageProcessingFunction imageProcessingFunction, IList<IImage> inputs)
		{
			var inputProps = imageProcessingFunction.GetPropertiesAndAttributesOrderedMulti(FunctionPropertyCategories.PrimaryInputImage, FunctionPropertyCategories.InputImage, FunctionPropertyCategories.PrimaryInputTable, FunctionPropertyCategories.InputTable);
			// Extra images or extra properties are ignored. A read-only property still uses up its
			// index, so later images stay paired with their own slots.
			for (int i = 0; i < Math.Min(inputs.Count, inputProps.Count); i++)
			{
				if (inputProps[i].Prop.CanWrite)
				{
					inputProps[i].Prop.SetValue(imageProcessingFunction, inputs[i], null);
				}
			}
		}

		/// <summary>
		/// Sets the outputs of <paramref name="imageProcessingFunction"/> to the images in <paramref name="outputs"/>.
		/// </summary>
		/// <param name="imageProcessingFunction">Function whose outputs should be set.</param>
		/// <param name="outputs">Output images to use.</param>
		public static void SetOutputs(this ImageProcessingFunction imageProcessingFunction, IList<IImage> outputs)
		{
			var outputProps = imageProcessingFunction.GetPropertiesAndAttributesOrderedMulti(FunctionPropertyCategories.PrimaryOutputImage, FunctionPropertyCategories.OutputImage, FunctionPropertyCategories.PrimaryOutputTable, FunctionPropertyCategories.OutputTable);
			// Same pairing as SetInputs. The index counts across image and table outputs in
			// category order.
			for (int i = 0; i < Math.Min(outputs.Count, outputProps.Count); i++)
			{
				if (outputProps[i].Prop.CanWrite)
				{
					outputProps[i].Prop.SetValue(imageProcessingFunction, outputs[i], null);
				}
			}
		}

		/// <summary>
		/// Returns all of the input images of the image processing function
		/// </summary>
		/// <param name="imageProcessingFunction">Image processing function</param>
		/// <returns>List of image documents that are the input images</returns>
		public static IList<IImage> GetInputImages(this FunctionBase imageProcessingFunction)
		{
			// Null values are kept, so positions match the input properties.
			var inputImages = new ObservableCollection<IImage>();

			foreach (var propInfo in imageProcessingFunction.GetPropertiesAndAttributesOrderedMulti(FunctionPropertyCategories.PrimaryInputImage, FunctionPropertyCategories.InputImage))
			{
				if (propInfo.Prop.CanRead)
				{
					inputImages.Add((IImage)propInfo.Prop.GetValue(imageProcessingFunction, null));
				}
			}

			return inputImages;
		}

		/// <summary>
		/// Sets the inputs of <paramref name="imageProcessingFunction"/> to the images in <paramref name="inputs"/>.
		/// </summary>
		/// <param name="imageProcessingFunction">Function whose inputs should be set.</param>
		/// <param name="inputs">Inputs to use.</param>
		public static void SetInputImages(this FunctionBase imageProcessingFunction, IList<IImage> inputs)
		{
			if (imageProcessingFunction == null)
			{
				throw new ArgumentNullException("imageProcessingFunction");
			}

			if (inputs == null || inputs.Count < 1)
			{
				return;
			}

			int inputPosition = 0;
			// Never 0 here, because the check above returns on an empty list. This keeps the
			// clamped index below from going negative.
			int lastInputPosition = inputs.Count;

			var inputProps = imageProcessingFunction.GetPropertiesAndAttributesOrderedMulti(FunctionPropertyCategories.PrimaryInputImage, FunctionPropertyCategories.InputImage);

			foreach (var propInfo in inputProps)
			{
				// When there are fewer images than input properties, the last image is repeated.
				// For example, with 2 images and 3 input properties, the properties get inputs[0],
				// inputs[1], inputs[1].
				propInfo.Prop.SetValue(imageProcessingFunction, inputs[Math.Min(inputPosition, lastInputPosition - 1)], null);

				inputPosition++;
			}
		}

		/// <summary>
		/// Sets up the <see cref="ImageProcessingFunction.PrimaryOutputImage"/> and <see cref="ImageProcessingFunction.OutputImages"/> fields using a list.
		/// </summary>
		/// <param name="imageProcessingFunction">The image processing function</param>
		/// <param name="outputs">List of images to set as the output images</param>
		public static void SetOutputImages(this ImageProcessingFunction imageProcessingFunction, IList<IImage> outputs)
		{
			if (outputs == null || outputs.Count < 1)
			{
				return;
			}

			var type = imageProcessingFunction.GetType();

			/* note that if they returned a 3-output image processing function, and there are 2 images
				* after this, the 3rd will be set to the last one. If the function is merely setting
				* up a 2-output image processing processing function, the last image will equal the previous image values. */
			int outputPosition = 0;
			// Never 0, because of the early return above. Primary outputs use the first images,
			// then plain outputs continue from the same position, and the last image is repeated
			// once the list runs out.
			int lastOutputPosition = outputs.Count;

			var publicProperties = type.GetProperties();

			foreach (var publicProperty in publicProperties)
			{
				if (publicProperty.CanRead)
				{
					var customAttributes = publicProperty.GetCustomAttributes(false);
					if (customAttributes.Length >= 1)
					{
						foreach (var customAttribute in customAttributes)
						{
							var myAttribute = customAttribute as FunctionPropertyAttribute;
							if (myAttribute != null && myAttribute.Category == FunctionPropertyCategories.PrimaryOutputImage)
							{
								publicProperty.SetValue(imageProcessingFunction, outputs[Math.Min(outputPosition, lastOutputPosition - 1)], null);
								outputPosition++;
								// Stops at the first matching attribute, so a property carrying
								// several is set only once.
								break;
							}
						}
					}
				}
			}

			// This second pass runs after the primary outputs are done, so outputPosition carries
			// on past them. For example, with 1 primary, 2 outputs and images [a, b], the primary
			// gets a and the outputs get b and b.
			foreach (var publicProperty in publicProperties)
			{
				if (publicProperty.CanRead)
				{
					var customAttributes = publicProperty.GetCustomAttributes(false);
					if (customAttributes.Length >= 1)
					{
						foreach (var customAttribute in customAttributes)
						{
							var myAttribute = customAttribute as FunctionPropertyAttribute;
							if (myAttribute != null && myAttribute.Category == FunctionPropertyCategories.OutputImage)
							{
								publicProperty.SetValue(imageProcessingFunction, outputs[Math.Min(outputPosition, lastOutputPosition - 1)], null);
								outputPosition++;
								break;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Throws an <see cref="OperationCanceledException"/> exception if cancellation pending.
		/// </summary>
		/// <param name="executer">The execution site.</param>
		public static void CheckCancel(this IFunctionExecuteSite executer)
		{
			// Lets long steps stop cooperatively. Callers should let OperationCanceledException
			// propagate.
			if (executer.CancellationPending)
			{
				throw new OperationCanceledException();
			}
		}

		/// <summary>
		/// Gets the primary output image from an image processing function. This will be the image that is designated as the primary output, otherwise it is the first output.
		/// </summary>
		/// <param name="imageProcessingFunction">The image processing function</param>
		/// <returns>The image object</returns>
		public static object GetPrimaryOutputImage(this ImageProcessingFunction imageProcessingFunction)
		{
			object primaryOutputImg = null;
			var type = imageProcessingFunction.GetType();

			var publicProperties = type.GetProperties();
			// Type.GetProperties does not guarantee any order, so with several candidates the one
			// picked here is not fixed.
			foreach (var publicProperty in publicProperties)
			{
				if (publicProperty.CanRead)
				{
					var customAttributes = publicProperty.GetCustomAttributes(false);
					if (customAttributes.Length >= 1)
					{
						foreach (var customAttribute in customAttributes)
						{
							var myAttribute = customAttribute as FunctionPropertyAttribute;
							if (myAttribute != null && myAttribute.Category == FunctionPropertyCategories.PrimaryOutputImage)
							{
								primaryOutputImg = publicProperty.GetValue(imageProcessingFunction, null);
								break;
							}
						}

						// A primary property whose value is null does not end the search, so the
						// first non-null plain output is used instead.
						if (primaryOutputImg != null)
						{
							break;
						}
					}
				}
			}

			// Falls back to plain outputs only when no primary output has a value. The result is
			// still null if none are set.
			if (primaryOutputImg == null)
			{
				foreach (var publicProperty in publicProperties)
				{
					if (publicProperty.CanRead)
					{
						var customAttributes = publicProperty.GetCustomAttributes(false);
						if (customAttributes.Length >= 1)
						{
							foreach (var customAttribute in customAttributes)
							{
								var myAttribute = customAttribute as FunctionPropertyAttribute;
								if (myAttribute != null && myAttribute.Category == FunctionPropertyCategories.OutputImage)
								{
									primaryOutputImg = publicProperty.GetValue(imageProcessingFunction, null);
									break;
								}
							}

							if (primaryOutputImg != null)
							{
								break;
							}
						}
					}
				}
			}

			return primaryOutputImg;
		}

		/// <summary>
		/// Gets the primary input image from an image processing function. This will be the image that is designated as the primary input, otherwise it is the first input.
		/// </summary>
		/// <param name="imageProcessingFunction">The image processing function</param>
		/// <returns>The image object</returns>
		public static object GetPrimaryInputImage(this ImageProcessingFunction imageProcessingFunction)
		{
			object primaryInputImg = null;
			var type = imageProcessingFunction.GetType();

			var publicProperties = type.GetProperties();
			foreach (var publicProperty in publicProperties)
			{
				if (publicProperty.CanRead)
				{
					var customAttributes = publicProperty.GetCustomAttributes(false);
					if (customAttributes.Length >= 1)
					{
						foreach (var customAttribute in customAttributes)
						{
							var myAttribute = customAttribute as FunctionPropertyAttribute;
							if (myAttribute != null && myAttribute.Category == FunctionPropertyCategories.PrimaryInputImage)
							{
								primaryInputImg = publicProperty.GetValue(imageProcessingFunction, null);
								break;
							}
						}

						if (primaryInputImg != null)
						{
							break;
						}
					}
				}
			}

			// Falls back to plain inputs when no primary input has a value.
			if (primaryInputImg == null)
			{
				foreach (var publicProperty in publicProperties)
				{
					if (publicProperty.CanRead)
					{
						var customAttributes = publicProperty.GetCustomAttributes(false);
						if (customAttributes.Length >= 1)
						{
							foreach (var customAttribute in customAttributes)
							{
								var myAttribute = customAttribute as FunctionPropertyAttribute;
								if (myAttribute != null && myAttribute.Category == FunctionPropertyCategories.InputImage)
								{
									primaryInputImg = publicProperty.GetValue(imageProcessingFunction, null);
									break;
								}
							}

							if (primaryInputImg != null)
							{
								break;
							}
						}
					}
				}
			}

			return primaryInputImg;
		}

		/// <summary>
		/// Converts the <see cref="CyriTix.PixelType"/> to <see cref="Zenlelio.Micro.Processing.SupportedPixelTypes"/>.
		/// </summary>
		/// <param name="pixelType">The pixel type to convert.</param>
		/// <returns>The pixel type as <see cref="Zenlelio.Micro.Processing.SupportedPixelTypes"/>.</returns>
		internal static SupportedPixelTypes ToSupportedPixelTypes(this PixelType pixelType)
		{
			switch (pixelType)
			{
				case PixelType.Gray8: return SupportedPixelTypes.Gray8;
				case PixelType.Gray16: return SupportedPixelTypes.Gray16;
				case PixelType.Gray32Float: return SupportedPixelTypes.Gray32Float;
				case PixelType.Bgr24: return SupportedPixelTypes.Bgr24;
				case PixelType.Bgr48: return SupportedPixelTypes.Bgr48;
				case PixelType.Bgr96Float: return SupportedPixelTypes.Bgr96Float;
				case PixelType.Bgra32: return SupportedPixelTypes.Bgra32;
				case PixelType.Gray64ComplexFloat: return SupportedPixelTypes.Gray64ComplexFloat;
				case PixelType.Bgr192ComplexFloat: return SupportedPixelTypes.Bgr192ComplexFloat;
				// Unknown pixel types map to All. NativelySupports then reports them as supported
				// only when every type is declared.
				default: return SupportedPixelTypes.All;
			}
		}

		/// <summary>
		/// Gets the dimensions other than X and Y.
		/// </summary>
		/// <param name="bounds">The bounds whose dimensions should be examined.</param>
		/// <returns>A <see cref="Dimensions"/> indicating which non-spatial dimensions are present in the bounds.</returns>
		internal static Dimensions GetExtendedDimensions(this SubsetBounds bounds)
		{
			Dimensions result = Dimensions.None;
			// Only dimensions with more than one element are reported. A dimension of size 1 is
			// treated as absent.
			foreach (var dim in bounds.Where(dim => dim.Size > 1))
			{
				result |= dim.Dimension.ToDimensions();
			}

			return result;
		}

		/// <summary>
		/// Converts the given <see cref="ImageDimension"/> to the equivalent <see cref="Dimensions"/> value.
		/// </summary>
		/// <param name="dimension">Dimension to convert</param>
		/// <returns>The equivalent <see cref="Dimensions"/> value.</returns>
		/// <exception cref="ArgumentException"><paramref name="dimension"/> is unknown.</exception>
		internal static Dimensions ToDimensions(this ImageDimension dimension)
		{
			switch (dimension)
			{
				case ImageDimension.None: return Dimensions.None;
				case ImageDimension.X: return Dimensions.X;
				case ImageDimension.Y: return Dimensions.Y;
				case ImageDimension.Z: return Dimensions.Z;
				case ImageDimension.C: return Dimensions.C;
				case ImageDimension.T: return Dimensions.T;
				case ImageDimension.R: return Dimensions.R;
				case ImageDimension.S: return Dimensions.S;
				case ImageDimension.I: return Dimensions.I;
				case ImageDimension.B: return Dimensions.B;
				case ImageDimension.M: return Dimensions.M;
				case ImageDimension.H: return Dimensions.H;
				case ImageDimension.V: return Dimensions.V;
				// Throws for values not listed above, so a new ImageDimension member needs a case
				// here.
				default: throw new ArgumentException("Unknown ImageDimension: " + dimension, "dimension");
			}
		}

		/// <summary>
		/// Converts the given <see cref="Dimensions"/> value to an array of <see cref="ImageDimension"/>.
		/// </summary>
		/// <param name="dimensions">Dimensions to convert.</param>
		/// <returns>An array of equivalent <see cref="ImageDimension"/>.</returns>
		internal static ImageDimension[] ToImageDimensions(this Dimensions dimensions)
		{
			if (dimensions == Dimensions.None)
			{
				return new ImageDimension[0];
			}

			// None is left out because it maps to the empty flag. For example, Z | T gives [Z, T]
			// in enum order.
			return ((ImageDimension[])Enum.GetValues(typeof(ImageDimension)))
				.Where(d => d != ImageDimension.None && (d.ToDimensions() & dimensions) != Dimensions.None)
				.ToArray();
		}

		/// <summary>
		/// Gets the <see cref="ImageDocument"/> that contains <paramref name="image"/>, or null if it cannot be determined.
		/// </summary>
		/// <param name="image">The image to look up.</param>
		/// <returns>The <see cref="ImageDocument"/> that contains <paramref name="image"/>, or null if it cannot be determined.</returns>
		public static ImageDocument GetDocument(IImage image)
		{
			var doc = image as ImageDocument;
			if (doc == null)
			{
				var acsr = image as ImageAccessor;
				if (acsr != null)
				{
					// An accessor whose container is not an ImageDocument gives null.
					doc = acsr.Container as ImageDocument;
				}
			}

			return doc;
		}

		/// <summary>
		/// Locks all inputs of <paramref name="function"/> as for an update.
		/// </summary>
		/// <param name="function">The function whose inputs should be locked.</param>
		/// <returns>A collection of objects that will unlock the inputs when disposed.</returns>
		public static IEnumerable<IDisposable> LockInputs(this ImageProcessingFunction function)
		{
			// The timestamp is taken when the locks are requested and is stored in each lock's
			// info text.
			string lockInfo = Localizer.Instance.GetStringFormat(
				"ImageProcessing_InputLockInfo", "Input document acquired at {0}", DateTime.Now);
			return function.Lock(
				function.GetInputImages(), lockInfo,
				(index, message) =>
					new ImageProcessingInputException(index, function.Name, message, null, null));
		}

		/// <summary>
		/// Locks all inputs of <paramref name="function"/> as for an update.
		/// </summary>
		/// <param name="function">The function whose inputs should be locked.</param>
		/// <returns>A collection of objects that will unlock the inputs when disposed.</returns>
		public static IEnumerable<IDisposable> LockInputs(this FunctionBase function)
		{
			string lockInfo = Localizer.Instance.GetStringFormat(
				"ImageProcessing_InputLockInfo", "Input document acquired at {0}", DateTime.Now);
			return function.Lock(
				function.GetInputImages(), lockInfo,
				(index, message) =>
					new ImageProcessingInputException(index, function.Name, message, null, null));
		}

		/// <summary>
		/// Unlocks all inputs of <paramref name="function"/>.
		/// </summary>
		/// <param name="function">The function whose inputs should be unlocked.</param>
		public static void UnlockInputs(this FunctionBase function)
		{
			function.Unlock(function.GetInputImages());
		}

		/// <summary>
		/// Locks all outputs of <paramref name="function"/> as for an update.
		/// </summary>
		/// <param name="function">The function whose outputs should be locked.</param>
		/// <returns>A collection of objects that will unlock the outputs when disposed.</returns>
		public static IEnumerable<IDisposable> LockOutputs(this FunctionBase function)
		{
			string lockInfo = Localizer.Instance.GetStringFormat(
				"ImageProcessing_OutputLockInfo", "Output document acquired at {0}", DateTime.Now);
			return function.Lock(
				function.GetOutputImages(), lockInfo,
				(index, message) =>
					new ImageProcessingOutputException(index, function.Name, message, null, null));
		}

		/// <summary>
		/// Unlocks all outputs of <paramref name="function"/>.
		/// </summary>
		/// <param name="function">The function whose outputs should be unlocked.</param>
		public static void UnlockOutputs(this FunctionBase function)
		{
			function.Unlock(function.GetOutputImages());
		}

		/// <summary>
		/// Gets a value indicating which dimensions are present for all subblocks in the collection.
		/// </summary>
		/// <param name="blocks">List of image sub blocks to analyze</param>
		/// <returns>A collection of dimensions</returns>
		public static SubsetBounds GetBounds(this IEnumerable<ImageSubBlock> blocks)
		{
			if (!blocks.Any())
			{
				// An empty sequence gives empty bounds, since First would throw on it.
				return new SubsetBounds();
			}

			// The seed is a clone, so Union does not alter the first block's own bounds.
			return blocks.Aggregate(blocks.First().Bounds.Clone(), (seed, nextBlock) =>
			{
				seed.Union(nextBlock.Bounds);
				return seed;
			});
		}

		/// <summary>
		/// Unlocks <paramref name="inputs"/>.
		/// </summary>
		/// <param name="function">The owner of the lock.</param>
		/// <param name="inputs">The images to unlock.</param>
		private static void Unlock(this FunctionBase function, IEnumerable<IImage> inputs)
		{
			// Inputs that are not documents or accessors inside a document give null and are
			// passed over.
			foreach (var docW in inputs.Select(GetDocument).Where(doc => doc != null))
			{
				/* although DocumentLock objects are disposable, Document.EndUpdate must be called,
					 * as the disposible will not unlock a locked document that was set to not unlock when disposed */
				docW.EndUpdate(function);

				// A wrapper was locked on itself and on its wrapped document in Lock, so both need
				// EndUpdate here.
				var wrapper = docW as ImageDocumentWrapper;
				if (wrapper != null)
				{
					wrapper.WrappedDocument.EndUpdate(function);
				}
			}
		}

		/// <summary>
		/// Locks <paramref name="inputs"/> for updating.
		/// </summary>
		/// <param name="function">The owner of the lock.</param>
		/// <param name="inputs">The images to lock.</param>
		/// <param name="lockInfo">The lock info string for the newly created locks.</param>
		/// <param name="error">A function used to transform failure messages into exceptions.</param>
		/// <returns>A collection containing all newly acquired locks.</returns>
		private static IEnumerable<IDisposable> Lock(
			this FunctionBase function,
			IList<IImage> inputs, string lockInfo,
			Func<int, string, Exception> error)
		{
			// Collects every lock taken so far, so that a failure part way through can release
			// them all before throwing. The caller owns the returned locks and must dispose them.
			var result = new List<IDisposable>();
			for (int i = 0; i < inputs.Count; i++)
			{
				var doc = GetDocument(inputs[i]);
				// A document this function already holds a lock on is skipped, so calling this
				// twice, or listing the same document under two inputs, never asks for a second
				// lock from the same owner. Inputs that resolve to no document are ignored.
				if (doc != null && !doc.DocumentLocks.Any(documentLock => documentLock.Owner == function))
				{
					var docLock = doc.BeginUpdate(function, function.ToString(), lockInfo);
					if (docLock != null)
					{
						// A wrapper needs two locks, one on itself and one on the document it
						// wraps. The wrapper's lock goes into the result first, so it is released
						// even if the inner lock then fails.
						var wrapper = doc as ImageDocumentWrapper;
						if (wrapper != null)
						{
							result.Add(docLock);
							docLock = wrapper.WrappedDocument.BeginUpdate(function, function.ToString(), lockInfo);
						}
					}

					// A null lock, from either the document or the wrapped document, counts as a
					// failure for the whole call. Nothing acquired so far is kept.
					if (docLock == null)
					{
						foreach (var ld in result)
						{
							// Disposal errors are swallowed so that the lock failure below is
							// always the exception the caller sees.
							try
							{
								ld.Dispose();
							}
							catch
							{
							}
						}

						string message = Localizer.Instance.GetString("ImageProcessingException_FailedToLockImage", "Failed to lock image.");
						// Only the first existing lock is added to the message, to show who holds
						// the document.
						var lastLock = doc.DocumentLocks.FirstOrDefault();
						if (lastLock != null)
						{
							message += "\n" + Localizer.Instance.GetStringFormat("ImageProcessingException_ImageLockInfo", "Previous lock: {0}", lastLock);
						}

						// The index passed out is the position in inputs, so the exception points
						// at the input or output slot that failed.
						throw error(i, message);
					}

					result.Add(docLock);
				}
			}

			return result;
		}
	}
}
