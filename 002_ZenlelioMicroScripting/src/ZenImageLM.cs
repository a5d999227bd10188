/*
 * Builds light-microscopy script images in two ways. Most constructors pass their arguments
 * straight to the ZenImage base constructors. The two grey-value constructors instead run the
 * empty base constructor, replace the document with one produced by CreateImage, and copy that
 * document's file name into the instance. CreateImage converts the scripting pixel type and
 * pattern enums to their processing counterparts by member name and asks
 * ProcessingCore.ImageGeneratorSimple for the pixels. It then wraps the result for the caller to
 * store. A uniform image is the generator called with equal minimum and maximum grey values.
 */
using System;
using System.Linq;
using CyriTix;
using Zenlelio.Micro.Scripting.Core;
using Zenlelio.Micro.Scripting.Enumerations;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Scripting.ProcessingSettings;
using Zenlelio.Micro.Processing;
namespace Zenlelio.Micro.Scripting
{
    /// <summary>
    /// Creates an image.
    /// Can load an image from a given file or create an image with given width and height.
    /// </summary>
	/// <example>
	/// [!Image_(LM)_Open.cs]
	/// </example>
	/// <category>Image</category>
  /// <templateId>da8f76e7-7d85-4d3c-806f-27a70f32f72f</templateId>
    public class ZenImageLM : ZenImage
    {
        /// <summary>
        /// Creates an empty image. The image can then be loaded with an existing file.
        /// </summary>
        /// <example>
        /// [!Image_(LM)_Open_Create.cs]
        /// </example>
        public ZenImageLM() : base() { }
        
        /// <summary>
        /// Opens an image file from a given file name.
        /// </summary>
        /// <param name="name">Image file</param>
        /// <example>
        /// [!Image_(LM)_Open.cs]
        /// </example>
        public ZenImageLM(string name) : base(name) { }
        
        /// <summary>
        /// Creates an image with width and height.
        /// </summary>
        /// <param name="width">Image width</param>
        /// <param name="height">Image height</param>
        /// <example>
        /// [!Image_(LM)_Create.cs]
        /// </example>
        public ZenImageLM(int width, int height) : base(width, height) { }
        
        /// <summary>
        /// Creates an image with width and height and pixel type.
        /// </summary>
        /// <param name="width">Image width</param>
        /// <param name="height">Image height</param>
        /// <param name="pixelType">Pixel type</param>
        public ZenImageLM(int width, int height, ZenPixelType pixelType) : base(width, height, pixelType) { }
        
		/// <summary>
		/// Creates an image with width and height and pixel type.
		/// All pixels are filled with the given grey value.
		/// </summary>
		/// <param name="width">Image width</param>
        /// <param name="height">Image height</param>
		/// <param name="pixelType">The pixel type.</param>
		/// <param name="greyValue">Grey value</param>
		public ZenImageLM(int width, int height, ZenPixelType pixelType, int greyValue) : base()
		{
		    // The same greyValue is passed as both minimum and maximum with the Uniform pattern,
		    // so one value is used for the whole range; for example, greyValue 100 gives a range
		    // of 100 to 100. The document set up by base() is replaced here.
		    this.document = CreateImage(pixelType, width, height, greyValue, greyValue, ZenImageGeneratorPattern.Uniform);
            // The file name is read from the new document, so the instance's fileName follows the
            // generated image.
            this.fileName = this.document.FileName;
		}
		
        /// <summary>
        /// Creates an image with width and height and pixel type.
        /// All pixels are evaluated with the given minimum/maximum grey value.
        /// </summary>
        /// <param name="width">Image width</param>
        /// <param name="height">Image height</param>
        /// <param name="pixelType">The pixel type.</param>
        /// <param name="minGreyValue">Minimum grey value</param>
        /// <param name="maxGreyValue">Maximum grey value</param>
        /// <param name="pattern">The pattern.</param>
        public ZenImageLM(int width, int height, ZenPixelType pixelType, int minGreyValue, int maxGreyValue, ZenImageGeneratorPattern pattern) : base()
        {
            // Width and height become sizeX and sizeY. The grey range and pattern are passed to
            // the generator unchanged, with no check of their values here.
            this.document = CreateImage(pixelType, width, height, minGreyValue, maxGreyValue, pattern);
            this.fileName = this.document.FileName;
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ZenImageLM"/> class with
        /// width and height and pixel type and given number of channels.
        /// </summary>
        /// <param name="width">Image width</param>
        /// <param name="height">Image height</param>
        /// <param name="pixelType">Pixel type</param>
        /// <param name="zSlices">Number of ZSlices dimension</param>
        /// <param name="timeSlices">Number of TimeSlices dimension</param>
        /// <param name="channels">Number of Channels dimension</param>
        public ZenImageLM(int width, int height, ZenPixelType pixelType, int zSlices, int timeSlices, int channels)
            : base(width, height, pixelType, zSlices, timeSlices, channels) { }

        /// <summary>
        /// Enums are converted by member name, not by numeric value, so each scripting enum member
        /// needs a processing enum member with the same name. If none exists, Enum.Parse throws
        /// ArgumentException.
        /// </summary>
        private ImageDocument CreateImage(ZenPixelType pixelType, int sizeX, int sizeY, int minGreyValue, int maxGreyValue, ZenImageGeneratorPattern pattern)
        {
            PixelType px = (PixelType)Enum.Parse(typeof(PixelType), pixelType.ToString());
            var pat = (Zenlelio.Micro.Processing.Primitives.ImageGeneratorPattern)Enum.Parse(typeof(Zenlelio.Micro.Processing.Primitives.ImageGeneratorPattern), pattern.ToString());
            // The generator takes the sizes first and the pixel type last, a different order from
            // this method's own parameters.
            var img = new ZenImage(
                Zenlelio.Micro.Scripting.Core.ZenProcessingLM.ProcessingCore.ImageGeneratorSimple(sizeX, sizeY, minGreyValue, maxGreyValue, pat, px)
                );
            // The wrapper is cast to ImageDocument, which is the type both generating constructors
            // assign to document.
            return (ImageDocument)img;
        }
    }
}
