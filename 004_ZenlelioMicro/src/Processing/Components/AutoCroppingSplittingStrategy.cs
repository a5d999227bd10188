/*
 * Wraps another splitting strategy and post-processes its sub images. Each sub image returned by
 * the core strategy is auto-cropped, and crops whose bounds turn out empty are dropped. The core
 * split runs when Split is called, while the cropping and filtering happen lazily as the result is
 * enumerated.
 */
namespace Zenlelio.Micro.Processing.Components
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using CyriTix;

    /// <summary>
    /// Provides an implementation of <see cref="ISplittingStrategy" /> that
    /// executes a core strategy and auto crops the resulting image sub block accessors.
    /// </summary>
    internal class AutoCroppingSplittingStrategy : ISplittingStrategy
    {
        /// <summary>
        /// Crops the specified image.
        /// </summary>
        private static readonly Func<ImageAccessor, ImageAccessor> AutoCrop = result => result.AutoCrop();

        /// <summary>
        /// Determines if the specified image is not empty.
        /// </summary>
        private static readonly Func<ImageAccessor, bool> IsNotEmpty = result => !result.GetBounds().IsEmpty();

        /// <summary>
        /// The core strategy.
        /// </summary>
        private readonly ISplittingStrategy coreStrategy;

        /// <summary>
        /// Initializes a new instance of the <see cref="AutoCroppingSplittingStrategy"/> class.
        /// </summary>
        /// <param name="coreStrategy">
        /// The splitting strategy that provides the sub block collection.
        /// </param>
        public AutoCroppingSplittingStrategy(ISplittingStrategy coreStrategy)
        {
            // The field is assigned before the check, but a null argument still throws, so no
            // instance is created without a core strategy.
            this.coreStrategy = coreStrategy;
            if (coreStrategy == null)
            {
                throw new ArgumentNullException("coreStrategy");
            }
        }

        /// <summary>
        /// Gets the core strategy.
        /// </summary>
        public ISplittingStrategy CoreStrategy
        {
            get
            {
                return this.coreStrategy;
            }
        }

        /// <summary>
        /// Splits the specified image.
        /// </summary>
        /// <param name="image">
        /// The image.
        /// </param>
        /// <returns>
        /// The splitted sub images.
        /// </returns>
        public IEnumerable<ImageAccessor> Split(ImageAccessor image)
        {
            if (image == null)
            {
                throw new ArgumentNullException("image");
            }

            // The let clause calls AutoCrop once per sub image and uses that crop for both the
            // emptiness test and the result. A returned element is therefore always the cropped
            // accessor, never the one from the core strategy.
            return
                from result in this.coreStrategy.Split(image)
                let autoCrop = AutoCrop(result)
                where IsNotEmpty(autoCrop)
                select autoCrop;
        }
    }
}
