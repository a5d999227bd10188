/*
 * Gives the ImageJ extension the application's current processing view model and the tree item
 * that serves as root for ImageJ functions. The root is resolved once, on the first read of
 * ImageJRoot, by reusing an existing tree item whose internal name is ImageJ or creating a new one
 * whose type string points at ImageJIcon. ProcessingViewModel, by contrast, is looked up again on
 * every read.
 */
namespace Zenlelio.Micro.Extensions.ImageJ
{
    using System;
    using System.Linq;
    using Zenlelio.Micro.Processing.ViewModels;
    using Zenlelio.Micro.ViewModels;

    /// <summary>
    /// Extension access point for ImageJ
    /// </summary>
    public class ImageJInProcessingExtension : ImageJExtensionBase
    {
        /// <summary>
        /// tree internal name for imageJ root item
        /// </summary>
        private const string ImagejRoot = "ImageJ";

        /// <summary>
        /// lazy for root item
        /// </summary>
        private readonly Lazy<FunctionTreeItem> imageJRoot;

        /// <summary>Initializes a new instance of the <see cref="ImageJInProcessingExtension"/> class.</summary>
        public ImageJInProcessingExtension()
        {
            // Lazy defers the tree lookup until ImageJRoot is first read, then returns the same
            // item for the life of this instance even if the tree changes later.
            this.imageJRoot = new Lazy<FunctionTreeItem>(this.GetImageJRoot);
        }

        /// <inheritdoc/>
        public override ProcessingViewModel ProcessingViewModel
        {
            get
            {
                // Fetched on each read, so it follows whichever processing view model is current
                // at that moment.
                return ProcessingViewModelsAccessor.GetCurrent().ProcessingViewModel;
            }
        }

        /// <inheritdoc/>
        protected override FunctionTreeItem ImageJRoot
        {
            get
            {
                return this.imageJRoot.Value;
            }
        }

        /// <summary>
        /// gets the root element of the ImageJ functions.
        /// </summary>
        /// <returns>imagej root element</returns>
        private FunctionTreeItem GetImageJRoot()
        {
            Type defaultType = typeof(ImageJIcon);
            // Joins the assembly's full name and the type's full name with a semicolon; this
            // string is passed to the new root item.
            var defaultTypeAssembly = string.Concat(defaultType.Assembly, ";", defaultType);

            // An existing item is reused when present; a newly created one is only returned, not
            // added to FunctionsTree here.
            FunctionTreeItem root = this.ProcessingViewModel.FunctionsTree.FirstOrDefault(item => item.InternalName == ImagejRoot)
                                   ?? new FunctionTreeItem(
                                          null, ImagejRoot, false, null, defaultTypeAssembly, null)
                                   {
                                       Name = ImagejRoot
                                   };

            return root;
        }
    }
}
