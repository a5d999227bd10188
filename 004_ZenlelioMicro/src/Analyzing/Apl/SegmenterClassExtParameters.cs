/*
 * Holds the functions, region class, input image and regions handed together to a segmentation
 * step. Each property only reads or writes its backing field, with no checks, so any of them may
 * be null.
 */
using Zenlelio.Micro.Analyzing.Regions;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Analyzing.Apl
{
    public class SegmenterClassExtParameters
    {
        public Analyzer2dFunctions Functions { get { return functions; } set { functions = value; } }
        public RegionClass RegionClass { get { return regionClass; } set { regionClass = value; } }
        public Image2d InputImage { get { return inputImage; } set { inputImage = value; } }
        public Regions2d Regions { get { return regions; } set { regions = value; } }

        private RegionClass regionClass;
        private Image2d inputImage;
        private Regions2d regions;
        private Analyzer2dFunctions functions;
    }
}
