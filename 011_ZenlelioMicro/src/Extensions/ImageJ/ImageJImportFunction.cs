/*
 * An ImageJ function for the import routine that works without an input image. SendInput defaults
 * to false, and both the SendInput setting and the Input property are hidden in the function's
 * metadata.
 */
using System.Windows;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Processing;
using CyriTix;

namespace Zenlelio.Micro.Extensions.ImageJ
{
    [Function("__ImageJImport__")]
    [ImageProcessing(0, 1, 0, 1, AffectedImageParts.Unspecified,
        CanProcessInPlace = true,
        CanProcessRois = false)]
    public class ImageJImportFunction : ImageJFunction<ImageJImport>
    {
        internal const string FunctionKey = "__ImageJImport__";

        public ImageJImportFunction()
        {
            // The base constructor registered this entry with the value true, so its default is
            // changed to false here.
            FunctionPropertyMetadata meta = Metadata["SendInput"];
            meta.Visibility = Visibility.Hidden;
            meta.DefaultValue = false;

            // set the default to false
            SendInput = false;
            // UpdateMetadataCore may later set this visibility again from the routine's HasInput.
            Metadata["Input"].Visibility = Visibility.Hidden;
        }
    }
}
