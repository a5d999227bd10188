/*
 * Decides pyramid creation for images opened from scripts, using the multiple resolution recursive
 * pyramid passed to the base handler. Huge images are always pyramidized. For large images, the
 * scripting preference ZenProcessingOptions.IsImagePyramidEnabledCore is read again on every call.
 */
using System.Runtime.InteropServices;
using CyriTix;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Scripting.Core
{
    /// <summary>
    /// In order to ensure that pyramids will be created for scripted images only if the related processing option setting is enabled 
    /// this class exists. Please see ZenProcessingOptions.IsImagePyramidEnabled for more information.
    /// </summary>
    internal sealed class ScriptingPyramidHandler : PyramidHandler
    {
        public ScriptingPyramidHandler()
            : base(new MultipleResolutionRecursivePyramid())
        {
        }

        protected override void AddHugeImageToQueue(ImageDocument doc)
        {
            // Huge images should always get pyramidized.
            base.Pyramidize(doc);
        }

        protected override void AddLargeImageToQueue(ImageDocument doc)
        {
            // Pyramidize large images only if corresponding preference setting has been enabled.
            bool? enabled = ZenProcessingOptions.IsImagePyramidEnabledCore;

            // If enabled is null nothing has been set so far. This means that these are the
            // Generic processing preference settings which we use as default.
            if (!enabled.HasValue)
            {
                // No scripting preference has been set, so the base class's default handling for
                // large images applies.
                base.AddLargeImageToQueue(doc);
                return;
            }

            // Depending on the current preference setting we pyramidize the image.
            if (enabled.Value)
            {
                // The preference is explicitly true, so the large image is pyramidized directly
                // rather than queued.
                base.Pyramidize(doc);
            }
            else
            {
                // The preference is explicitly false, so the image goes to DoNotPyramidize
                // instead.
                base.DoNotPyramidize(doc, false);
            }
        }        
    }
}
