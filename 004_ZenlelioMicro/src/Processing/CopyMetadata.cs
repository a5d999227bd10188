/*
 * Copies a clone of the input document's metadata onto the output document, and leaves the image
 * data alone. All of the work happens in the pre-execution hook, which first checks that both
 * documents are set; the execution step itself does nothing.
 */
using CyriTix;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Copies the metadata from the input to the ouput document.
    /// </summary>
    [Function("CopyMetadata")]
    [ImageProcessing(1, 1, AffectedImageParts.ImageMetadata)]
    public class CopyMetadata : FunctionBase
    {
        #region Parameters

        /// <summary>
        /// Gets or sets the input document.
        /// </summary>
        /// <value>The input document.</value>
        [FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
        public ImageDocument Input { get; set; }

        /// <summary>
        /// Gets or sets the output document.
        /// </summary>
        /// <value>The output document.</value>
        [FunctionProperty(FunctionPropertyCategories.PrimaryOutputImage)]
        public ImageDocument Output { get; set; }

        #endregion

        #region Override

        /// <summary>
        /// Called when this activity is execution.
        /// </summary>
        protected override void ExecuteCore()
        {
        }

        /// <summary>
        /// Provides a hook for derived instances to implement custom pre-execution behavior.
        /// </summary>
        protected override void PreExecuteOverride()
        {
            // The input is checked before the output, so if both are missing only the missing
            // input is reported.
            if (Input == null)
            {
                throw ProcessingExceptionHelper.MissingInput(Name);
            }

            if (Output == null)
            {
                throw ProcessingExceptionHelper.MissingOutput(Name);
            }

            // This runs before execution, so the output already holds the input's metadata (as a
            // clone, not the same object) by the time execution starts.
            Output.SetMetadata(Input.Metadata.Clone());
        }

        #endregion
    }
}
