/*
 * What kind of image a document container holds; the document area picks the container's template
 * by it (a live or control document is shown differently from a plain image).
 */
namespace Zenlelio.Micro.Application
{
    public enum ImageDocumentType
    {
        /// <summary>
        /// A plain image (the default).
        /// </summary>
        Main,

        /// <summary>
        /// The live image of a camera.
        /// </summary>
        Live,

        /// <summary>
        /// An image selected as the target of a tool.
        /// </summary>
        Selected,

        /// <summary>
        /// A document that shows a control instead of an image.
        /// </summary>
        Control,

        /// <summary>
        /// A live image that a helper (e.g. the tiles setup) shows.
        /// </summary>
        HelperLive,

        /// <summary>
        /// A continuously acquired image that a helper (e.g. the tiles setup) shows.
        /// </summary>
        HelperContinuous,

        // Missing in this version (the slide scanner's magazine document asks for it); consumers act through their default branches
        Image16,

        /// <summary>
        /// The name that other callers give to the live image.
        /// </summary>
    }
}
