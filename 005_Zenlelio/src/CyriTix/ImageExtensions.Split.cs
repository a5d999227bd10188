using System;

namespace CyriTix
{
    /// <summary>
    /// Splitting of image accessors into the subsets a processing function runs on, and running a
    /// function's executer over paired input and output subsets.
    /// </summary>
    public static partial class ImageExtensions
    {
        /// <summary>
        /// Splits the accessor into 3D blocks along the processing dimension, or into 2D planes when
        /// the dimension is None; by sub-blocks when the split mode asks for it.
        /// </summary>
        public static ImageAccessorCollection GetImageAccessorCollection(this ImageAccessor imageAccessor, ImageSubsetSplitMode splitMode, ImageDimension processingDimension)
        {
            if (processingDimension != ImageDimension.None)
            {
                return splitMode == ImageSubsetSplitMode.BySubBlocks
                    ? imageAccessor.Split3dBySubBlocks(processingDimension)
                    : imageAccessor.Split3d(processingDimension);
            }

            return splitMode == ImageSubsetSplitMode.BySubBlocks
                ? imageAccessor.Split2dBySubBlocks()
                : imageAccessor.Split2d();
        }

        /// <summary>
        /// Splits each accessor of the array the same way.
        /// </summary>
        public static ImageAccessorCollection[] GetImageAccessorCollection(this ImageAccessor[] imageAccessors, ImageSubsetSplitMode splitMode, ImageDimension processingDimension)
        {
            var collections = new ImageAccessorCollection[imageAccessors.Length];
            for (int index = 0; index < imageAccessors.Length; index++)
            {
                collections[index] = imageAccessors[index].GetImageAccessorCollection(splitMode, processingDimension);
            }

            return collections;
        }

        /// <summary>
        /// Runs the executer on the nth input subset with the nth output subset.
        /// </summary>
        public static void ExecuteImageAccessorCollection(this ImageAccessorCollection input, ImageAccessorCollection output, Action<ImageAccessor[], ImageAccessor[]> executer)
        {
            ExecuteImageAccessorCollections(new[] { input }, new[] { output }, executer);
        }

        /// <summary>
        /// Runs the executer on the nth subset of every input collection with the nth subset of every
        /// output collection. All collections are split alike; the first input sets the count.
        /// </summary>
        public static void ExecuteImageAccessorCollections(this ImageAccessorCollection[] inputs, ImageAccessorCollection[] outputs, Action<ImageAccessor[], ImageAccessor[]> executer)
        {
            int count = inputs.Length > 0 ? inputs[0].Count : 0;
            for (int subset = 0; subset < count; subset++)
            {
                var inputArray = new ImageAccessor[inputs.Length];
                for (int index = 0; index < inputs.Length; index++)
                {
                    inputArray[index] = inputs[index][subset];
                }

                var outputArray = new ImageAccessor[outputs.Length];
                for (int index = 0; index < outputs.Length; index++)
                {
                    outputArray[index] = outputs[index][subset];
                }

                executer(inputArray, outputArray);
            }
        }
    }
}
