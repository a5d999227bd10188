/*
 * Carries the results of a segmentation call back to its caller: the names of the images that were
 * thresholded, the threshold values and a rectangle. Each set method replaces the whole name
 * array. A colour run therefore leaves three names, in red, green, blue order, and a gray run
 * leaves one.
 */
using System;
using System.Windows;

namespace Zenlelio.Micro.Analyzing.Processing
{
    public class SegmentReturnPara
    {
        public void SetImageNames(String imname1, String imname2, String imname3)
        {
            SegmentImageNames = new String[] { imname1, imname2, imname3 };
        }

        public void SetImageName(String imname)
        {
            SegmentImageNames = new String[] { imname };
        }

        #region Public Properties
        /// <summary>
        /// Gets or sets the name of the segment image.
        /// </summary>
        /// <value>The name of the segment image.</value>
        public String[] SegmentImageNames { get { return segmentImageNames; } set { segmentImageNames = value; } }

        /// <summary>
        /// Gets or sets the thresholds.
        /// </summary>
        /// <value>The thresholds.</value>
        public double[] Thresholds { get { return thresholds; } set { thresholds = value; } }

        public System.Windows.Int32Rect Roi { get { return roi; } set { roi = value; } }
        #endregion
        #region Private Variables
        private String[] segmentImageNames;
        private double[] thresholds;
        private Int32Rect roi;
        #endregion
    }
}
