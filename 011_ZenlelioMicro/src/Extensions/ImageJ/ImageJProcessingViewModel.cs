/*
 * Processing view model for ImageJ functions; the base receives no preset methods and the key
 * RecentlyUsedImageJFunctions.
 */
namespace Zenlelio.Micro.Extensions.ImageJ
{
    using System.Linq;

    using Zenlelio.Micro.Processing.ViewModels;
    using Zenlelio.Micro.Reflection;

    /// <summary>
    /// ImageJ processing view model
    /// </summary>
    [DataContextEntry("ImageJProcessingViewModel")]
    public class ImageJProcessingViewModel : ProcessingViewModel
    {
        /// <summary>Initializes a new instance of the <see cref="ImageJProcessingViewModel"/> class.</summary>
        public ImageJProcessingViewModel()
            : base(Enumerable.Empty<Application.Configuration.UIProcessingMethodsItem>(), "RecentlyUsedImageJFunctions")
        {
        }

        /// <summary>
        /// Gets the active view model
        /// </summary>
        public ProcessingViewModel ActiveViewModel
        {
            // ActiveViewModel and ProcessingViewModel both return this same instance, so bindings
            // through either property reach this object and not a separate copy.
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Gets a copy of all methods of the current tree view
        /// </summary>
        public ProcessingViewModel ProcessingViewModel
        {
            get
            {
                return this;
            }
        }
    }
}
