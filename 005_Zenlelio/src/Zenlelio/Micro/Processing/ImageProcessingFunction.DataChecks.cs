using CyriTix;
using System.Windows.Interop;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using Imaging;
    using Reflection;
    using Utilities;

    partial class ImageProcessingFunction
    {
        /// <summary>
        /// Data checks for a specific class
        /// </summary>
        public class DataCheck
        {
            /// <summary>
            /// There is one check set per function type, shared by all instances and created on
            /// first use.
            /// </summary>
            private static readonly Dictionary<Type, DataCheck> instances = new Dictionary<Type, DataCheck>();

            private readonly List<ImageCheck<IImage>> inputIImageChecks = new List<ImageCheck<IImage>>();
            /// <summary>
            /// The lazy lists stay uncreated until a check of that kind is added, which lets the
            /// getters below return an empty sequence cheaply.
            /// </summary>
            private readonly Lazy<List<ImageCheck<ImageDocument>>> inputDocumentChecks = new Lazy<List<ImageCheck<ImageDocument>>>();
            private readonly Lazy<List<ImageCheck<ImageAccessor>>> inputImageAccessorChecks = new Lazy<List<ImageCheck<ImageAccessor>>>();
            private readonly Lazy<List<PropertyCheck>> propertyChecks = new Lazy<List<PropertyCheck>>();
            private readonly ImageProcessingAttribute attribute;
            private readonly string functionName;
            private DataCheck(ImageProcessingAttribute attribute, string functionName)
            {
                this.attribute = attribute;
                this.functionName = functionName;

                if (this.attribute != null && this.attribute.SupportedImageTypes != SupportedImageTypes.Unspecified)
                {
                    // The image type check reports the index of the input's position.
                    this.AddInputCheck((int index, IImage image) => { return IsSupported(this.attribute.SupportedImageTypes, image.GetType()); }, (string function, int index, IImage image) => { return ProcessingExceptionHelper.UnsupportedInputType(function, image.GetType(), index, null); });
                }

                if (this.attribute != null && !this.attribute.CanProcessMultiBlockImages)
                {
                    // The test passes for images that are not multi-block, so a multi-block input
                    // fails it.
                    this.AddInputCheck((int index, IImage image) => { return IsMultiBlock(image); }, (string function, int index, IImage image) => ProcessingExceptionHelper.CannotProcessMultiBlockImages(function, index, null));
                }

                if (this.attribute != null && this.attribute.SupportedPixelTypes != SupportedPixelTypes.Unspecified)
                {
                    this.AddInputCheck((int index, IImage image) => { return IsSupported(this.attribute.SupportedPixelTypes, image); }, (string function, int index, IImage image) => { return ProcessingExceptionHelper.UnsupportedInputPixelType(function, image.PixelType, index, null); });
                }

                if (this.attribute != null && this.attribute.RequiredImageDimensions != Dimensions.None)
                {
                    this.Require(this.attribute.RequiredImageDimensions);
                }

                // Reset because the attribute-derived checks above went through AddInputCheck,
                // which sets the flag; only checks added later count as custom.
                this.HasCustomRules = false;
            }

            /// <summary>
            /// Gets or sets a value indicating the use of function property metadata
            /// </summary>
            public bool UseFunctionPropertyMetadata { get; set; }

            /// <summary>
            /// Gets a value indicating whether this instance has custom rules.
            /// </summary>
            /// <value><c>true</c> if this instance has custom rules; otherwise, <c>false</c>.</value>
            public bool HasCustomRules { get; private set; }

            /// <summary>
            /// Gets the input I image checks.
            /// </summary>
            /// <value>The input I image checks.</value>
            private IEnumerable<ImageCheck<IImage>> InputIImageChecks
            {
                get { return this.inputIImageChecks; }
            }

            /// <summary>
            /// Gets the input document checks.
            /// </summary>
            /// <value>The input document checks.</value>
            private IEnumerable<ImageCheck<ImageDocument>> InputDocumentChecks
            {
                get { return this.inputDocumentChecks.IsValueCreated ? this.inputDocumentChecks.Value : Enumerable.Empty<ImageCheck<ImageDocument>>(); }
            }

            /// <summary>
            /// Gets the input image accessor checks.
            /// </summary>
            /// <value>The input image accessor checks.</value>
            private IEnumerable<ImageCheck<ImageAccessor>> InputImageAccessorChecks
            {
                get { return this.inputImageAccessorChecks.IsValueCreated ? this.inputImageAccessorChecks.Value : Enumerable.Empty<ImageCheck<ImageAccessor>>(); }
            }

            /// <summary>
            /// Gets the property checks.
            /// </summary>
            /// <value>The property checks.</value>
            private IEnumerable<PropertyCheck> PropertyChecks
            {
                get { return this.propertyChecks.IsValueCreated ? this.propertyChecks.Value : Enumerable.Empty<PropertyCheck>(); }
            }

            /// <summary>
            /// Gets a value indicating whether [supports i image].
            /// </summary>
            /// <value><c>true</c> if [supports i image]; otherwise, <c>false</c>.</value>
            private bool SupportsIImage
            {
                // Functions that accept any IImage skip the per-type checks and the mixed-type
                // checks.
                get { return this.attribute != null && (this.attribute.SupportedImageTypes & SupportedImageTypes.IImage) != 0; }
            }

            /// <summary>
            /// Check the data of the given funtion
            /// </summary>
            /// <param name="function">The function to be checked.</param>
            public static void Check(ImageProcessingFunction function)
            {
                function.ClassDataChecks.CheckData(function);
            }

            /// <summary>
            /// Check the data for a specific function
            /// </summary>
            /// <param name="function">The function to be checked.</param>
            public void CheckData(ImageProcessingFunction function)
            {
                if (function == null)
                {
                    throw new ArgumentNullException("function");
                }

                IImage[] inputs, outputs;
                // Inputs and outputs are gathered from the FunctionProperty-tagged image
                // properties, in order of their Order value.
                FunctionPropertyAccessor.GetInputsAndOutputs(function, out inputs, out outputs);
                this.CheckData(function, inputs, outputs);
            }

            /// <summary>
            /// Check data for the specified function and inputs and outputs.
            /// </summary>
            /// <param name="function">The function.</param>
            /// <param name="inputs">The inputs.</param>
            /// <param name="outputs">The outputs.</param>
            /// <exception cref="ArgumentNullException">Is thrown if any of the parameters is null.</exception>
            public void CheckData(FunctionBase function, IList<IImage> inputs, IList<IImage> outputs)
            {
                if (function == null)
                {
                    throw new ArgumentNullException("function");
                }

                if (inputs == null)
                {
                    throw new ArgumentNullException("inputs");
                }

                if (outputs == null)
                {
                    throw new ArgumentNullException("outputs");
                }

                // Without an attribute, no count or in-place checks are made.
                if (this.attribute != null)
                {
                    this.CheckInputCount(inputs);
                    this.CheckOutputCount(outputs);
                }

                // Shared between inputs and outputs, so outputs must be of the same kind as the
                // inputs.
                Type imageType = null;
                for (int index = 0; index < inputs.Count; index++)
                {
                    this.CheckInputImage(index, inputs[index], ref imageType);
                }

                for (int index = 0; index < outputs.Count; index++)
                {
                    this.CheckOutputImage(index, outputs[index], ref imageType);
                }

                CheckInPlace(function, inputs, outputs);

                // The check runs when at least one property check has been added, or when the
                // function property metadata is used.
                if (this.propertyChecks.IsValueCreated || this.UseFunctionPropertyMetadata)
                {
                    this.CheckProperties(function);
                }
            }

            /// <summary>
            /// Add property check.
            /// </summary>
            /// <param name="propertyName">Name of the property.</param>
            /// <param name="test">The test.</param>
            /// <param name="exceptionFunction">The exception function.</param>
            /// <exception cref="ArgumentNullException">Is thrown if any of the parameters is null.</exception>
            public void AddPropertyCheck(string propertyName, Func<object, bool> test, Func<string, object, ImageProcessingParameterException> exceptionFunction)
            {
                PropertyCheck propertyCheck = new PropertyCheck(propertyName, test, exceptionFunction);
                this.propertyChecks.Value.Add(propertyCheck);
                this.HasCustomRules = true;
            }

            /// <summary>
            /// Add check for any image based on IImage.
            /// </summary>
            /// <param name="test">The test. The int is the index of the input image, the IImage the input image itself.</param>
            /// <param name="exceptionFunction">The exception function. The strng is the functionname name, the int is the index of the image and the  IImage the image.</param>
            /// <exception cref="ArgumentNullException">Is thrown if any of the parameters is null.</exception>
            public void AddInputCheck(Func<int, IImage, bool> test, Func<string, int, IImage, ImageProcessingInputException> exceptionFunction)
            {
                var inputImageCheck = new ImageCheck<IImage>(test, exceptionFunction);
                this.inputIImageChecks.Add(inputImageCheck);
                this.HasCustomRules = true;
            }

            /// <summary>
            /// Add check for image documents as input.
            /// </summary>
            /// <param name="test">The test. The int is the index of the input image, the ImageDocument is the input image itself.</param>
            /// <param name="exceptionFunction">The exception function. The strng is the functionname name, the int is the index of the image and the  ImageDocument is the image.</param>
            /// <exception cref="ArgumentNullException">Is thrown if any of the parameters is null.</exception>
            public void AddInputCheck(Func<int, ImageDocument, bool> test, Func<string, int, ImageDocument, ImageProcessingInputException> exceptionFunction)
            {
                var documentCheck = new ImageCheck<ImageDocument>(test, exceptionFunction);
                this.inputDocumentChecks.Value.Add(documentCheck);
                this.HasCustomRules = true;
            }

            /// <summary>
            /// The addition of checks for image accessors as inputs.
            /// </summary>
            /// <param name="test">The test. The int is the index of the input image, the ImageAccessor is the input image itself.</param>
            /// <param name="exceptionFunction">The exception function. The strng is the functionname name, the int is the index of the image and the  ImageAccessor is the image.</param>
            /// <exception cref="ArgumentNullException">Is thrown if any of the parameters is null.</exception>
            public void AddInputCheck(Func<int, ImageAccessor, bool> test, Func<string, int, ImageAccessor, ImageProcessingInputException> exceptionFunction)
            {
                var imageAccessorCheck = new ImageCheck<ImageAccessor>(test, exceptionFunction);
                this.inputImageAccessorChecks.Value.Add(imageAccessorCheck);
                this.HasCustomRules = true;
            }

            /// <summary>
            /// Gets the check data instance for the given function.
            /// </summary>
            /// <param name="function">The function, the check data will be returned for.</param>
            /// <returns>The check instance according to the given function.</returns>
            public static DataCheck GetClassChecks(FunctionBase function)
            {
                if (function == null)
                {
                    throw new ArgumentNullException("function");
                }

                Type functionType = function.GetType();
                lock (instances)
                {
                    DataCheck result;
                    // The first instance of a type fixes the function name that appears in error
                    // messages for that type.
                    if (!instances.TryGetValue(functionType, out result))
                    {
                        result = new DataCheck(function.GetImageProcessingAttribute(), function.Name);
                        instances.Add(functionType, result);
                    }

                    return result;
                }
            }

            /// <summary>
            /// Gets the check data instance for the given function type.
            /// </summary>
            /// <param name="functionType">The type of the function, the check data will be returned for.</param>
            /// <exception cref="ArgumentException">Is thrown if the functionType is is not derived from <see cref="FunctionBase"/>.</exception>
            /// <returns>The check instance according to the given function.</returns>
            public static DataCheck GetClassChecks(Type functionType)
            {
                // Any FunctionBase type is accepted, although the message names
                // ImageProcessingFunction.
                if (!typeof(FunctionBase).IsAssignableFrom(functionType))
                {
                    throw new ArgumentException("functionType must be a subclass of ImageProcessingFunction.");
                }

                lock (instances)
                {
                    DataCheck result;
                    if (!instances.TryGetValue(functionType, out result))
                    {
                        FunctionAttribute functionAttribute = (FunctionAttribute)functionType.GetCustomAttributes(typeof(FunctionAttribute), false).FirstOrDefault();
                        string functionName = functionAttribute == null ? functionType.Name : functionAttribute.Key;

                        result = new DataCheck((ImageProcessingAttribute)functionType.GetCustomAttributes(typeof(ImageProcessingAttribute), false).FirstOrDefault(), functionName.LocalizeFunctionName());
                        instances.Add(functionType, result);
                    }

                    return result;
                }
            }

            #region Internal data

            /// <summary>
            /// Tests that an image is not a multi-block image.
            /// </summary>
            /// <param name="image">The image to test.</param>
            /// <returns><c>true</c> if the image has no more than one block; otherwise, <c>false</c>.</returns>
            private static bool IsMultiBlock(IImage image)
            {
                SubsetBounds bounds = image.Bounds;
                // Returns true when the image has no valid B dimension or a B size of at most 1.
                return !bounds.ValidB || !(bounds.SizeB > 1);
            }

            private static bool IsSupported(SupportedImageTypes supportedImageTypes, Type imageType)
            {
                if (typeof(ImageDocument).IsAssignableFrom(imageType))
                {
                    return (supportedImageTypes & SupportedImageTypes.ImageDocument) == SupportedImageTypes.ImageDocument;
                }
                if (typeof(ImageAccessor).IsAssignableFrom(imageType))
                {
                    return (supportedImageTypes & SupportedImageTypes.ImageAccessor) == SupportedImageTypes.ImageAccessor;
                }
                if (typeof(ImageSubBlock).IsAssignableFrom(imageType))
                {
                    return (supportedImageTypes & SupportedImageTypes.SubBlock) == SupportedImageTypes.SubBlock;
                }
                if (typeof(ImageSubBlockCollection).IsAssignableFrom(imageType))
                {
                    return (supportedImageTypes & SupportedImageTypes.SubBlockCollection) == SupportedImageTypes.SubBlockCollection;
                }
                if (typeof(IImage).IsAssignableFrom(imageType))
                {
                    const SupportedImageTypes allImageTypes = SupportedImageTypes.ImageDocument | SupportedImageTypes.ImageAccessor | SupportedImageTypes.SubBlock | SupportedImageTypes.SubBlockCollection | SupportedImageTypes.IImage;
                    // A plain IImage passes only when every image type flag is set.
                    return (supportedImageTypes & allImageTypes) == allImageTypes;
                }

                return false;
            }

            private static bool IsSupported(SupportedPixelTypes supportedPixelTypes, IImage image)
            {
                PixelType pixelType = image.PixelType;

                // Passes when any bit of the pixel type's flag overlaps the supported set.
                return (supportedPixelTypes & pixelType.ToSupportedPixelTypes()) != 0;
            }

            /// <summary>
            /// Check properties
            /// </summary>
            /// <param name="function"></param>
            private void CheckProperties(FunctionBase function)
            {
                FunctionMetadataDictionary metadata = function.Metadata;
                var properties = function.GetType().GetProperties();
                // Checks are grouped by property name, so several checks can apply to one
                // property.
                ILookup<string, PropertyCheck> checks = this.PropertyChecks.ToLookup(pc => pc.PropertyName);

                foreach (PropertyInfo propertyInfo in properties)
                {
                    var curProName = propertyInfo.Name;
                    foreach (PropertyCheck t in checks[curProName])
                    {
                        t.Check(this.functionName, propertyInfo.GetValue(function, null));
                    }

                    // Value-range checks against the metadata run only when this option is
                    // enabled.
                    if (!this.UseFunctionPropertyMetadata)
                    {
                        continue;
                    }

                    FunctionPropertyMetadata propertyMetadata;
                    if (!metadata.TryGetValue(propertyInfo.Name, out propertyMetadata) || propertyMetadata == null || propertyMetadata.ValueMetadata == null)
                    {
                        continue;
                    }

                    var listItemMetaData = propertyMetadata.ValueMetadata as MetadataListItemCollection;
                    var currentValue = propertyInfo.GetValue(function, null);

                    if (listItemMetaData != null)
                    {
                        // Values are compared with the list item values using their default
                        // equality.
                        if (!listItemMetaData.Select(v => v.Value).Contains(currentValue))
                        {
                            throw ProcessingExceptionHelper.UnsupportedParameterValue(this.functionName, curProName, currentValue);
                        }
                    }

                    var rangeMetaData = propertyMetadata.ValueMetadata as RangeMetadata;
                    if (rangeMetaData != null)
                    {
                        var d = Convert.ToDouble(currentValue);
                        if (d < rangeMetaData.Minimum || d > rangeMetaData.Maximum)
                        {
                            throw ProcessingExceptionHelper.UnsupportedParameterValue(this.functionName, curProName, currentValue);
                        }

                        if (rangeMetaData.IsDiscrete)
                        {
                            var v = d - rangeMetaData.Minimum;
                            // Discrete values must lie on the step grid from the minimum. For
                            // example, with minimum 0 and step 0.5, 1.25 gives a ratio of 2.5 and
                            // is rejected.
                            var intRation = v / rangeMetaData.SmallChange;
                            if (Math.Abs(intRation - Math.Round(intRation)) > 1e-05)
                            {
                                throw ProcessingExceptionHelper.UnsupportedParameterValue(this.functionName, curProName, currentValue);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Check input image according to the image type
            /// </summary>
            /// <param name="index">The index.</param>
            /// <param name="image">The input image.</param>
            /// <param name="expectedImageType">Type of the expected image.</param>
            private void CheckInputImage(int index, IImage image, ref Type expectedImageType)
            {
                // Null inputs are skipped; missing required inputs are reported by
                // CheckInputCount.
                if (image == null)
                {
                    return;
                }

                foreach (ImageCheck<IImage> p in this.InputIImageChecks)
                {
                    p.Check(this.functionName, index, image);
                }

                if (!this.SupportsIImage)
                {
                    var document = image as ImageDocument;
                    if (document != null)
                    {
                        this.CheckInputType(index, typeof(ImageDocument), ref expectedImageType);
                        foreach (ImageCheck<ImageDocument> t in this.InputDocumentChecks)
                        {
                            t.Check(this.functionName, index, document);
                        }

                        return;
                    }

                    var imageAccessor = image as ImageAccessor;
                    if (imageAccessor != null)
                    {
                        this.CheckInputType(index, typeof(ImageAccessor), ref expectedImageType);
                        foreach (ImageCheck<ImageAccessor> t1 in this.InputImageAccessorChecks)
                        {
                            t1.Check(this.functionName, index, imageAccessor);
                        }

                        return;
                    }

                    if (image is ImageSubBlock)
                    {
                        this.CheckInputType(index, typeof(ImageSubBlock), ref expectedImageType);
                    }
                }
            }

            /// <summary>
            /// Checks that all input images have the same image type.
            /// </summary>
            /// <param name="index">The index of the input image.</param>
            /// <param name="found">The type of the input image.</param>
            /// <param name="expectedImageType">The expected image type; set by the first image.</param>
            private void CheckInputType(int index, Type found, ref Type expectedImageType)
            {
                if (expectedImageType == null)
                {
                    expectedImageType = found;
                    return;
                }

                if (expectedImageType != found)
                {
                    throw ProcessingExceptionHelper.MixedInputImageTypes(index, this.functionName, null);
                }
            }

            /// <summary>
            /// Check the output image according to the image type
            /// </summary>
            /// <param name="index">The index.</param>
            /// <param name="image">The input image.</param>
            /// <param name="expectedImageType">Type of the expected image.</param>
            private void CheckOutputImage(int index, IImage image, ref Type expectedImageType)
            {
                if (image == null)
                {
                    return;
                }

                if (!this.SupportsIImage)
                {
                    var document = image as ImageDocument;
                    if (document != null)
                    {
                        this.CheckOutputType(index, typeof(ImageDocument), ref expectedImageType);
                        return;
                    }

                    var imageAccessor = image as ImageAccessor;
                    if (imageAccessor != null)
                    {
                        this.CheckOutputType(index, typeof(ImageAccessor), ref expectedImageType);
                        return;
                    }

                    if (image is ImageSubBlock)
                    {
                        this.CheckOutputType(index, typeof(ImageSubBlock), ref expectedImageType);
                    }
                }
            }

            /// <summary>
            /// Checks that all output images have the same image type.
            /// </summary>
            /// <param name="index">The index of the output image.</param>
            /// <param name="found">The type of the output image.</param>
            /// <param name="expectedImageType">The expected image type; set by the first image.</param>
            private void CheckOutputType(int index, Type found, ref Type expectedImageType)
            {
                if (expectedImageType == null)
                {
                    expectedImageType = found;
                    return;
                }

                if (expectedImageType != found)
                {
                    throw ProcessingExceptionHelper.MixedOutputImageTypes(index, this.functionName, null);
                }
            }

            /// <summary>
            /// Checks whether the input size is correct for the function.
            /// </summary>
            /// <param name="inputs">The inputs.</param>
            private void CheckInputCount(IList<IImage> inputs)
            {
                if (this.attribute.MinInputImageCount > 0)
                {
                    // The first required input produces the message without an index; later
                    // missing inputs include their index.
                    if ((inputs.Count == 0) || (inputs[0] == null))
                    {
                        throw ProcessingExceptionHelper.MissingInput(this.functionName);
                    }
                }

                for (int index = 1; index < this.attribute.MinInputImageCount; index++)
                {
                    // Short lists are caught by reaching their end; the index check comes first,
                    // so the list is never read past its end.
                    if ((inputs.Count == index) || (inputs[index] == null))
                    {
                        throw ProcessingExceptionHelper.MissingInput(this.functionName, index, null);
                    }
                }

                // Extra entries past the maximum are allowed when they are null.
                for (int index = this.attribute.MaxInputImageCount; index < inputs.Count; index++)
                {
                    if (inputs[index] != null)
                    {
                        throw ProcessingExceptionHelper.TooManyInputs(this.functionName, index + 1);
                    }
                }
            }

            /// <summary>
            /// Checks whether the output size is correct.
            /// </summary>
            /// <param name="outputs">The outputs.</param>
            private void CheckOutputCount(IList<IImage> outputs)
            {
                if (this.attribute.MinOutputImageCount > 0)
                {
                    if ((outputs.Count == 0) || (outputs[0] == null))
                    {
                        throw ProcessingExceptionHelper.MissingOutput(this.functionName);
                    }
                }

                for (int index = 1; index < this.attribute.MinOutputImageCount; index++)
                {
                    if ((outputs.Count == index) || (outputs[index] == null))
                    {
                        throw ProcessingExceptionHelper.MissingOutput(this.functionName, index, null);
                    }
                }

                for (int index = this.attribute.MaxOutputImageCount; index < outputs.Count; index++)
                {
                    if (outputs[index] != null)
                    {
                        // The reported count is index + 1, a 1-based position.
                        throw ProcessingExceptionHelper.TooManyOutputs(this.functionName, index + 1);
                    }
                }
            }

            /// <summary>
            /// Check that input and output images are not the same image if the function cannot process inplace.
            /// </summary>
            /// <param name="function">The function.</param>
            /// <param name="inputs">The list of input images.</param>
            /// <param name="outputs">The list of output images.</param>
            private void CheckInPlace(FunctionBase function, IList<IImage> inputs, IList<IImage> outputs)
            {
                if (this.attribute != null && !this.attribute.CanProcessInPlace)
                {
                    for (int index = 0; index < outputs.Count; index++)
                    {
                        // Compares with the list's equality, which is reference equality unless
                        // the image type overrides it.
                        if (outputs[index] != null && inputs.Contains(outputs[index]))
                        {
                            throw ProcessingExceptionHelper.InputAndOutputMayNotBeTheSameImage(function.Name, index, null);
                        }
                    }
                }
            }

            /// <summary>
            /// Require the given dimensions operations from the function.
            /// </summary>
            /// <param name="requiredDimensions">The required dimensions.</param>
            private void Require(Dimensions requiredDimensions)
            {
                this.AddInputCheck(
                    (int index, IImage image) => { return (image.Bounds.Clone().GetExtendedDimensions() & requiredDimensions) == requiredDimensions; },
                    (string function, int index, IImage image) => { return this.MissingRequiredDimension(function, index, image, requiredDimensions); }

                    );
            }

            /// <summary>
            /// Creates the exception for an input that lacks a required dimension.
            /// </summary>
            /// <param name="function"> The function.</param>
            /// <param name="index">The index of the input element in the input element collection.</param>
            /// <param name="image">The input image.</param>
            /// <param name="requiredDimensions">The required dimensions.</param>
            /// <returns>the exception that has to be thrown if check fails.</returns>
            private ImageProcessingInputException MissingRequiredDimension(string function, int index, IImage image, Dimensions requiredDimensions)
            {
                SubsetBounds bounds = image.Bounds.Clone();
                Dimensions imageDimensions = bounds.GetExtendedDimensions();
                Dimensions dimensions = requiredDimensions & ~imageDimensions;

                // Reports only the first missing dimension.
                ImageDimension firstComparibleDimension = (dimensions.ToImageDimensions()).First();
                return ProcessingExceptionHelper.WrongInputSize(function, firstComparibleDimension, bounds.GetRange(firstComparibleDimension).Size, null, index, null);
            }

            #endregion

            private sealed class ImageCheck<T>
            {
                private readonly Func<int, T, bool> test;
                private readonly Func<string, int, T, ImageProcessingException> exceptionFunction;

                public ImageCheck(Func<int, T, bool> test, Func<string, int, T, ImageProcessingException> exceptionFunction)
                {
                    if (test == null)
                    {
                        throw new ArgumentNullException("test");
                    }

                    if (exceptionFunction == null)
                    {
                        throw new ArgumentNullException("exceptionFunction");
                    }

                    this.test = test;
                    this.exceptionFunction = exceptionFunction;
                }

                public void Check(string function, int index, T image)
                {
                    if (!test(index, image))
                    {
                        throw exceptionFunction(function, index, image);
                    }
                }
            }

            private sealed class PropertyCheck
            {
                private readonly string propertyName;
                private readonly Func<object, bool> test;
                private readonly Func<string, object, ImageProcessingParameterException> exceptionFunction;

                public PropertyCheck(string propertyName, Func<object, bool> test, Func<string, object, ImageProcessingParameterException> exceptionFunction)
                {
                    if (propertyName == null)
                    {
                        throw new ArgumentNullException("propertyName");
                    }

                    if (test == null)
                    {
                        throw new ArgumentNullException("test");
                    }

                    if (exceptionFunction == null)
                    {
                        throw new ArgumentNullException("exceptionFunction");
                    }

                    this.propertyName = propertyName;
                    this.test = test;
                    this.exceptionFunction = exceptionFunction;
                }

                public string PropertyName
                {
                    get { return propertyName; }
                }

                public void Check(string function, object propertyValue)
                {
                    if (!test(propertyValue))
                    {
                        throw exceptionFunction(function, propertyValue);
                    }
                }
            }

            private sealed class FunctionPropertyAccessor
            {
                #region cache management and accessor


                //Circular cache of the function property accessors
                private const int cacheLength = 20;
                /// <summary>
                /// Starts at the length so the first entry goes into the last slot; entries are
                /// filled downward and wrap around.
                /// </summary>
                private static int cacheIndex = cacheLength;
                private static readonly FunctionPropertyAccessor[] cache = new FunctionPropertyAccessor[cacheLength];

                public static void GetInputsAndOutputs(FunctionBase function, out IImage[] inputs, out IImage[] outputs)
                {
                    FunctionPropertyAccessor details = GetInstance(function);
                    inputs = GetValues(details.Inputs, function);
                    outputs = GetValues(details.Outputs, function);
                }

                private static IImage[] GetValues(PropertyInfo[] propertyInfos, FunctionBase function)
                {
                    IImage[] result = new IImage[propertyInfos.Length];
                    for (int i = 0; i < propertyInfos.Length; i++)
                    {
                        result[i] = (IImage)propertyInfos[i].GetValue(function, null);
                    }
                    return result;
                }

                private static FunctionPropertyAccessor GetInstance(FunctionBase function)
                {
                    FunctionPropertyAccessor result = null;

                    //Probe cache for matching function
                    Type functionType = function.GetType();

                    // Read without the lock. The scan stops at the first empty slot, which is
                    // correct only while the slots fill downward from the end.
                    for (int i = cacheLength; i-- != 0; )
                    {
                        FunctionPropertyAccessor candidate = cache[i];

                        if (candidate == null)
                        {
                            break;
                        }

                        if (candidate.FunctionType == functionType)
                        {
                            result = candidate;
                        }
                    }

                    if (result == null)
                    {
                        // Creation happens outside the lock, so two threads can both add an entry
                        // for the same type; either entry works the same.
                        result = new FunctionPropertyAccessor(function.GetType());

                        lock (cache)
                        {
                            if (cacheIndex == 0)
                            {
                                cacheIndex = cache.Length;
                            }
                            cache[--cacheIndex] = result;
                        }
                    }

                    return result;
                }

                #endregion

                private FunctionPropertyAccessor(Type functionType)
                {
                    this.FunctionType = functionType;

                    var propertiesWithAttributes = from propertyInfo in functionType.GetProperties()
                                                   let attribute = (FunctionPropertyAttribute)propertyInfo.GetCustomAttributes(typeof(FunctionPropertyAttribute), false).FirstOrDefault()
                                                   where attribute != null && propertyInfo.CanRead
                                                   orderby attribute.Order
                                                   select new { propertyInfo, attribute.Category };

                    List<PropertyInfo> inputs = new List<PropertyInfo>();
                    List<PropertyInfo> outputs = new List<PropertyInfo>();
                    foreach (var pc in propertiesWithAttributes)
                    {
                        // A property flagged as both input and output counts only as an input.
                        if ((pc.Category & FunctionPropertyCategories.InputImage) != 0 || (pc.Category & FunctionPropertyCategories.PrimaryInputImage) != 0)
                        {
                            inputs.Add(pc.propertyInfo);
                        }
                        else if ((pc.Category & FunctionPropertyCategories.OutputImage) != 0 || (pc.Category & FunctionPropertyCategories.PrimaryOutputImage) != 0)
                        {
                            outputs.Add(pc.propertyInfo);
                        }
                    }

                    this.Inputs = inputs.ToArray();
                    this.Outputs = outputs.ToArray();
                }

                private PropertyInfo[] Inputs { get; set; }

                private PropertyInfo[] Outputs { get; set; }

                private Type FunctionType { get; set; }

                public override string ToString()
                {
                    return typeof(FunctionPropertyAccessor) + " for " + this.FunctionType;
                }
            }
        }
    }
}
