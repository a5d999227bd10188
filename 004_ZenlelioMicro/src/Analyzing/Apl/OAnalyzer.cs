/*
 * Holds an image document, a processing dimension and a z, c and t position stored by
 * SetCoordinates. Initialize splits the document's accessor in 3D along the processing dimension
 * and asks Analyzer2dPersister for the Analyzer2dResult that matches the first slice's container
 * and bounds. The parameterless constructor sets the dimension to YX. The constructor that takes a
 * document does not set it, so the dimension stays at the enum's default value.
 */
using System;
using Zenlelio.Micro.Analyzing.Apl;
using Zenlelio.Micro.Analyzing.Measurement;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Primitives;

namespace Zenlelio.Micro.Analyzing.Apl
{
    /// <summary>
    /// OAnalyzer is the most abstract pipeline for a simple 2d analysis.
    /// OAnalyzer represents the API of the 2d analysis APL.
    /// </summary>
    public class OAnalyzer
    {
        #region fields

        private ImageDocument imageDocument;

        private ImageDimension processingDimension;

        //actual iterator on analyzer collection
        private int iz;
        private int ic;
        private int it;

        #endregion fields

        #region constructor

        public OAnalyzer()
        {
            ProcessingDimension = ImageDimension.YX;
        }

        public OAnalyzer(ImageDocument image)
        {
            ImageDocument = image;
        }
        #endregion constructor

        #region properties

        public ImageDocument ImageDocument
        {
            get { return imageDocument; }
            set { imageDocument = value; }
        }

        protected ImageDimension ProcessingDimension
        {
            get { return processingDimension; }
            set { processingDimension = value; }
        }

        #endregion properties

        #region methods

        #region setCoordinates

        /// <summary>
        /// set the actual coordinates
        /// </summary>
        public void SetCoordinates(int iz, int ic, int it)
        {
            // The parameters have the same names as the fields, so this. is needed to assign to
            // the fields.
            this.iz = iz;
            this.ic = ic;
            this.it = it;
        }
        #endregion

        #region Regions2d

        /// <summary>
        /// Returns without doing anything when there is no document, no accessor collection or an
        /// empty collection.
        /// </summary>
        public void Initialize()
        {
            if (ImageDocument == null)
                return;

            ImageAccessorCollection accessor = ImageDocument.CreateAccessor().Split3d(ProcessingDimension);

            if (accessor == null)
                return;

            if (accessor.Count < 1)
                return;

            // Only the first slice of the split is used; any other slices are ignored.
            ImageAccessor ac = accessor[0];

            // The as cast yields null when the slice's container is not an ImageDocument.
            Analyzer2dResult res = Analyzer2dPersister.GetAnalyzer2dResult(ac.Container as ImageDocument, ac.Bounds);
        }

        #endregion

        #endregion
    }
}
