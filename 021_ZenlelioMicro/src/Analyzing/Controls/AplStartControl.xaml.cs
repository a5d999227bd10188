/*
 * Runs a sample analysis on the image that is currently open: StartDemo takes the first time/Z
 * stack of the active image document, splits it into 2D planes, and picks a mono, RGB or
 * multi-channel demo class from the plane count and pixel type. Each demo class inherits from
 * MyAnalyzingAppBase, which lazily creates one analyzer and one function set bound to it. Images
 * are registered in that analyzer, filtered, split into regions, measured, and classified,
 * filtered or labelled, either through delegates or script strings. Results go to the console
 * through ShowValue, or into named image documents through ShowImage, which reuses a document with
 * the same name.
 */
namespace Zenlelio.Micro.Analyzing.Controls
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;
    using Zenlelio.Micro;
    using Zenlelio.Micro.Analyzing.Apl;
    using Zenlelio.Micro.Analyzing.Extra;
    using Zenlelio.Micro.Analyzing.Measurement;
    using Zenlelio.Micro.Analyzing.Regions;
    using Zenlelio.Micro.Application;
    using Zenlelio.Micro.CoreControls;
    using Zenlelio.Micro.Graphics;
    using CyriTix;
    using CyriTix.Primitives;

    public partial class AplStartControl : ExtendedUserControl
    {
        /// <summary>
        /// Shared by every StartDemo call; only InputImageAccessor is overwritten, so any other
        /// setting on it carries over from one run to the next.
        /// </summary>
        private Analyzer2dParameter para = new Analyzer2dParameter();

        /// <summary>
        /// Initializes a new instance of the <see cref="AplStartControl"/> class.
        /// </summary>
        public AplStartControl()
        {
            this.InitializeComponent();

            // Makes the control its own binding source, so bindings in the markup resolve against
            // this control's public members.
            this.DataContext = this;
        }

        public void GenerateDocu()
        {
            // Delegates all work to the static generator; this control passes it no state.
            AplDocumentationGenerator.Execute();
        }

        public void ImageAnalysisSettingCheck()
        {
        }

        /// <summary>
        /// Starts the demo.
        /// </summary>
        public void StartDemo()
        {
            // The as-cast gives null both when no document is open and when the active document is
            // not an image, and either case ends the demo silently.
            ImageDocument imagedocument = DocumentContainerArea.Instance.CurrentDocument as ImageDocument;
            if (imagedocument == null)
            {
                return;
            }

            // Splits along time and Z; only the first result is analysed below, so later time
            // points or Z positions are never looked at.
            ImageAccessorCollection images = imagedocument.CreateAccessor().Split3d(ImageDimension.T | ImageDimension.Z);
            if (images.Count < 1)
            {
                return;
            }

            ImageAccessor image3d = images[0];
            // The plane count decides the branch: exactly one plane goes to the mono or RGB demo,
            // more than one goes to the multi-channel demo.
            var image2d = image3d.Split2d();
            if (image2d.Count < 1)
            {
                return;
            }

            if (image2d.Count == 1)
            {
                // A scalar single plane goes to the mono demo; a plane that is neither scalar nor
                // colour matches no branch, and nothing runs.
                if (PixelHelper.IsScalar(image2d[0].PixelType))
                {
                    MyAnalyzingAppSingleChannelMono ap = new MyAnalyzingAppSingleChannelMono();
                    para.InputImageAccessor = image2d[0];
                    ap.Segment(para);
                }
                else if (PixelHelper.GetIsColor(image2d[0].PixelType))
                {
                    MyAnalyzingAppSingleChannelRGB ap = new MyAnalyzingAppSingleChannelRGB();
                    para.InputImageAccessor = image2d[0];
                    ap.Segment(para);
   
                }
            }
            else if (image2d.Count > 1)
            {
                // The multi-channel path needs scalar planes; checking only the first plane
                // assumes all channels share its pixel type.
                if (!PixelHelper.IsScalar(image2d[0].PixelType))
                {
                    return;
                }

                MyAnalyzingAppMultiChannel ap = new MyAnalyzingAppMultiChannel();
                // Passes the whole 3D accessor rather than a plane, because
                // MyAnalyzingAppMultiChannel.Segment calls Split2d itself and needs at least two
                // channels.
                para.InputImageAccessor = image3d;
                ap.Segment(para);
            }
        }

        #region classes
        /// <summary>
        /// Shared base for the demo classes: owns one lazily created analyzer, a function set bound
        /// to it, two-letter shortcuts to the function groups, a sample pixel loop, and output
        /// helpers for image documents and console values.
        /// </summary>
        public class MyAnalyzingAppBase
        {
            /// <summary>
            /// Created on first read of Analyzer and kept for the life of the object; Functions is
            /// built from this same instance.
            /// </summary>
            private MeasureFeedback analyzer;

            private Analyzer2dFunctions functions;

            /// <summary>
            /// Gets the analyzer.
            /// </summary>
            /// <value>The analyzer.</value>
            public MeasureFeedback Analyzer
            {
                // Lazy creation: the first read allocates the instance, and every later read
                // returns that same instance.
                get { return this.analyzer ?? (this.analyzer = new MeasureFeedback()); }
            }

            /// <summary>
            /// Gets the functions.
            /// </summary>
            /// <value>The functions.</value>
            public Analyzer2dFunctions Functions
            {
                // Reading Functions first also creates Analyzer, so the function groups and
                // Analyzer always refer to the same analyzer object.
                get { return this.functions ?? (this.functions = new Analyzer2dFunctions(this.Analyzer)); }
            }

            /// <summary>
            /// Shortcut to Functions.FunctionsImageToImage; the first use creates the analyzer and
            /// the function set.
            /// </summary>
            public Functions2dImageToImage ii
            {
                get { return this.Functions.FunctionsImageToImage; }
            }

            /// <summary>
            /// Shortcut to the group that turns images into regions, such as SplitBinary.
            /// </summary>
            public Functions2dImageToRegions ir
            {
                get { return this.Functions.FunctionsImageToRegions; }
            }

            /// <summary>
            /// Shortcut to the region-to-region group that holds Classify, Filter and Iterate.
            /// </summary>
            public Functions2dRegionsToRegions rr
            {
                get { return this.Functions.FunctionsRegionsToRegions; }
            }

            /// <summary>
            /// Shortcut to the group that writes regions into images, such as LabelRegions.
            /// </summary>
            public Functions2dRegionsToImage ri
            {
                get { return this.Functions.FunctionsRegionsToImage; }
            }

            /// <summary>
            /// Shortcut to the region-to-data group.
            /// </summary>
            public Functions2dRegionsToData rd
            {
                get { return this.Functions.FunctionsRegionsToData; }
            }

            /// <summary>
            /// my function.
            /// </summary>
            public unsafe void MyFunctionDemo(Image2d imin, Image2d imout)
            {
                // Adds 50 to every pixel of imin and writes the result to imout. Width and height
                // come from imin only, so imout must be at least as large. Pixel types other than
                // Gray8, Gray16 and Gray32Float fall into the default case and leave imout
                // unchanged.
                PixelType type = imin.PixelType;
                int width = imin.Width;
                int height = imin.Height;

                // Returns before BeginAccess, so a type mismatch never leaves an access open, and
                // imout is not touched.
                if (type != imout.PixelType)
                {
                    return;
                }

                // Each BeginAccess is paired with the EndAccess at the end of the method, and the
                // line pointers are only used between the two calls.
                imin.BeginAccess();
                imout.BeginAccess();

                switch (type)
                {
                    case PixelType.Gray8:
                        {
                            // GetDataLines gives an array of per-line pointers. Each row is
                            // fetched by its own pointer and never by adding a stride, so row
                            // padding does not matter.
                            byte** pdatout = (byte**)imout.GetDataLines().ToPointer();
                            byte** pdatin = (byte**)imin.GetDataLines().ToPointer();
                            for (int y = 0; y < height; y++)
                            {
                                // Both row pointers are fetched again for every y, and then
                                // advanced by one element per x within the row.
                                byte* plineout = *(pdatout + y);
                                byte* plinein = *(pdatin + y);

                                for (int x = 0; x < width; x++)
                                {
                                    // Process pixel.
                                    *plineout = (byte)(*plinein + 50);

                                    plinein++;
                                    plineout++;
                                }
                            }

                            break;
                        }
                    case PixelType.Gray16:
                        {
                            ushort** pdatout = (ushort**)imout.GetDataLines().ToPointer();
                            ushort** pdatin = (ushort**)imin.GetDataLines().ToPointer();
                            for (int y = 0; y < height; y++)
                            {
                                ushort* plineout = *(pdatout + y);
                                ushort* plinein = *(pdatin + y);

                                for (int x = 0; x < width; x++)
                                {
                                    // Process pixel.
                                    *plineout = (ushort)(*plinein + 50);

                                    plinein++;
                                    plineout++;
                                }
                            }

                            break;
                        }
                    case PixelType.Gray32Float:
                        {
                            float** pdatout = (float**)imout.GetDataLines().ToPointer();
                            float** pdatin = (float**)imin.GetDataLines().ToPointer();
                            for (int y = 0; y < height; y++)
                            {
                                float* plineout = *(pdatout + y);
                                float* plinein = *(pdatin + y);

                                for (int x = 0; x < width; x++)
                                {
                                    // Process pixel.
                                    *plineout = *plinein + 50f;

                                    plinein++;
                                    plineout++;
                                }
                            }

                            break;
                        }

                    default:
                        break;
                }

                imin.EndAccess();
                imout.EndAccess();
            }

            /// <summary>
            /// Shows the image.
            /// </summary>
            /// <param name="image">The image.</param>
            public void ShowImage(Image2d image)
            {
                // A null name makes the other overload fall back to image.Name.
                this.ShowImage(image, null);
            }

            /// <summary>
            /// Shows the image.
            /// </summary>
            /// <param name="image">The image.</param>
            /// <param name="name">The name.</param>
            public void ShowImage(Image2d image, string name)
            {
                // Two calls with the same name, or with unnamed images that share a Name, write
                // into the same document, and the second replaces the first's content.
                if (name == null)
                {
                    name = image.Name;
                }

                DocumentContainerArea container = DocumentContainerArea.Instance;
                // Looks for an existing document by name in the "Image" category, so repeated
                // calls update one document instead of opening new ones.
                ImageDocument document = container.TryFindItemByName("Image", name) as ImageDocument;
                if (document == null)
                {
                    document = new ImageDocument();
                    document.Name = name;
                    container.Add(document);
                }

                // Copies the image content into the found or new document; RaiseDataChanged then
                // tells any views of the document to refresh.
                Analyzer2dData.GetImageDocument(image, document);

                document.RaiseDataChanged();
            }

            /// <summary>
            /// Shows the image.
            /// </summary>
            /// <param name="image0">The image0.</param>
            /// <param name="image1">The image1.</param>
            /// <param name="image2">The image2.</param>
            /// <param name="name">The name.</param>
            public void ShowImage(Image2d image0, Image2d image1, Image2d image2, string name)
            {
                if (name == null)
                {
                    // The default name comes from the first image only; the RGB demo passes its
                    // three images here under the name "www".
                    name = image0.Name;
                }

                DocumentContainerArea container = DocumentContainerArea.Instance;
                ImageDocument document = container.TryFindItemByName("Image", name) as ImageDocument;
                if (document == null)
                {
                    document = new ImageDocument();
                    document.Name = name;
                    container.Add(document);
                }

                // Hands all three images to one document, unlike the single-image overload.
                Analyzer2dData.GetImageDocument(image0, image1, image2, document);

                document.RaiseDataChanged();
            }

            /// <summary>
            /// Shows the value.
            /// </summary>
            /// <param name="value">The value.</param>
            public void ShowValue(double value)
            {
                // Prints to the console only; nothing is shown in the application UI.
                Console.WriteLine("Value = {0}", value);
            }

            /// <summary>
            /// Shows the value.
            /// </summary>
            /// <param name="text">The text.</param>
            /// <param name="value">The value.</param>
            public void ShowValue(string text, double value)
            {
                Console.WriteLine("{0} = {1}", text, value);
            }
        }
        #endregion

        #region classes
        public class MyAnalyzingAppSingleChannelMono : MyAnalyzingAppBase
        {
            /// <summary>
            /// Handles the analyzing.
            /// </summary>
            public void Segment(Analyzer2dParameter ap)
            {
                // Builds a rectangle region and measures its area, perimeter and intensity
                // statistics. It then walks through several ways of creating analyzer data and
                // filters, and finally splits a Sobel edge image into regions and measures each
                // one. Results are printed through ShowValue or kept in local variables.
                ImageAccessor image = ap.InputImageAccessor;
                if (image == null)
                {
                    return;
                }

                double value;

                Region2d region = new Region2d();
                // This one region object is reused throughout: by the geometric and intensity
                // measures, by meas and measure, and as the single region added to myRegions.
                region.SetRectangle(100, 100, 100, 100);

                Measure2dGeometric geometric = new Measure2dGeometric();
                geometric.Region = region;
                value = geometric.Area();
                this.ShowValue("Area", value);

                value = geometric.Perimeter();
                this.ShowValue("Perimeter", value);

                // The same region is measured again after SetScale(2.0, 2.0), so the two printed
                // Area/Perimeter pairs differ only by the scale.
                geometric.SetScale(2.0, 2.0);
                value = geometric.Area();
                this.ShowValue("Area", value);

                value = geometric.Perimeter();
                this.ShowValue("Perimeter", value);

                Analyzer2dData data = new Analyzer2dData();
                data.SetImageSize(image, 8);
                // im1 holds the intensity component of the input image; later intensity measures,
                // including int8U in the Sobel loop, read from this image.
                Image2d im1 = data.Images.Add("grayImage", image, ImageComponent.Gray);

                // The intensity measure has its own Geometric object, so its Area comes from the
                // region set on it, not from the geometric object above.
                Measure2dIntensity intensity = new Measure2dIntensity(im1);
                intensity.Region = region;
                var geo2 = intensity.Geometric;
                var profile = intensity.IntensityProfile();

                var pts2 = intensity.Geometric.GetPolygonSample();

                value = intensity.Geometric.Area();
                this.ShowValue("Area", value);

                value = intensity.IntensityMean();
                this.ShowValue("Mean", value);

                value = intensity.IntensityStd();
                this.ShowValue("Std", value);

                /*********************************************************************************/
                /*********************************************************************************/

                Measure2d meas = new Measure2d();
                // meas, data, analyzerdata2D and this.Analyzer are four separate holders; images
                // added to one are not in the others' collections.
                meas.SetImageSize(image, 8);
                Image2d imGray = data.Images.Add("imGray11", image, ImageComponent.Gray);
                Image2d imTemp = data.Images.Add("imTemp11");
                Image2d imDisplay = data.Images.Add("imDisplay");

                Regions2dCollection regions2dCollection = new Regions2dCollection();
                regions2dCollection.Add("myRegions1");
                regions2dCollection.Add("myRegions2");

                // Get the area of the region.
                meas.Region = region;
                value = meas.Geometric.Area();
                this.ShowValue("Area", value);

                // Process image.
                Analyzer2dData analyzerdata2D = new Analyzer2dData();
                // functions2D is bound to analyzerdata2D, while imGray and imTemp were registered
                // in data.
                Analyzer2dFunctions functions2D = new Analyzer2dFunctions(analyzerdata2D);

                // This lowpass writes imTemp. The ProcessingI2I and ProcessingCustom calls below
                // return imTemp without changing it, so imTemp keeps this result.
                functions2D.FunctionsImageToImage.Lowpass(imGray, imTemp, 17);

                ProcessingI2I functions2 = new ProcessingI2I(data);
                functions2.Lowpass(imGray, imTemp, 11);
                functions2.Erode(imGray, imTemp);

                ProcessingCustom functions3 = new ProcessingCustom(data);
                functions3.MyLowpass(imGray, imTemp, 11);

                // These locals hide the base-class shortcut properties with the same names; both
                // read the same function groups from this.Functions.
                Functions2dImageToImage ii = this.Functions.FunctionsImageToImage;
                Functions2dImageToRegions ir = this.Functions.FunctionsImageToRegions;
                Functions2dRegionsToRegions rr = this.Functions.FunctionsRegionsToRegions;
                Functions2dRegionsToImage ri = this.Functions.FunctionsRegionsToImage;
                Functions2dRegionsToData rd = this.Functions.FunctionsRegionsToData;

                // Reading Measure through this.Analyzer makes measure share the analyzer behind
                // the ii/ir/rr/ri/rd functions.
                Measure2d measure = this.Analyzer.Measure;

                /*********************************************************************************/
                /*********************************************************************************/

                analyzerdata2D.SetImageSize(image, 8);
                // Images added with AddImage on analyzerdata2D are the ones intensity1 and
                // intensity2 measure below.
                Image2d imGray1 = analyzerdata2D.AddImage("imGray", image, ImageComponent.Gray);
                Image2d imTemp1 = analyzerdata2D.AddImage("imTemp1");

                Measure2dIntensity intensity1 = new Measure2dIntensity(imGray1);
                Measure2dIntensity intensity2 = new Measure2dIntensity(imTemp1);

                analyzerdata2D.AddRegions("regionsWholeImage", 0);
                Regions2d regionsMy = analyzerdata2D.AddRegions("myRegions", 0);
                regionsMy.Regions.Add(region);

                // Applies a size-17 lowpass from imGray1 into imTemp1, using the function group of
                // this.Functions.
                ii.Lowpass(imGray1, imTemp1, 17);

                ShowImage(imGray1);
                ShowImage(imTemp1);

                // Fill overwrites imTemp1. It is shown under "Filled" so that it lands in its own
                // document, leaving the lowpass result from the previous ShowImage in the imTemp1
                // document.
                ii.Fill(imTemp1, 222);
                ShowImage(imTemp1, "Filled");
                /*********************************************************************************/
                /*********************************************************************************/

                // Get the area of the region.
                measure.Region = region;
                // measure is the analyzer's shared Measure2d, so assigning Region here changes the
                // region for every user of this.Analyzer.Measure.
                value = measure.Geometric.Area();
                this.ShowValue(value);

                // Calculate the mean and standard deviation of intensity of the region.
                intensity1.Region = region;
                // IntensityProfile and GetPolygonSample both work from the region just assigned;
                // assigning Region first is required for them to see it.
                var sample = intensity1.IntensityProfile();
                var samples = intensity1.Geometric.GetPolygonSample();

                // Reads the histogram once before and once after; HistogramUnifiedBitCount is then
                // set to 16, and later reads of the unified histogram use that setting.
                uint[] histunif = intensity1.Histogram;
                double histcnt = intensity1.HistogramBitCount;

                histunif = intensity1.Histogram;
                intensity1.HistogramUnifiedBitCount = 16;
                

                value = intensity1.IntensityMean();
                this.ShowValue(value);

                value = intensity1.IntensityStd();
                this.ShowValue(value);

                intensity2.Region = region;
                // intensity2 reads imTemp1, which at this point holds the fill value, not the
                // lowpass output.
                value = intensity2.IntensityMean();
                this.ShowValue(value);

                value = intensity1.IntensityMean();
                this.ShowValue(value);

                value = intensity1.IntensityStd();
                this.ShowValue(value);

                // Calculate the moments of this region
                for (int n = 0; n < 10; n++)
                {
                    // Prints Moment1 for orders 0 through 9 of the region set on measure above.
                    value = measure.Geometric.Moment1(n);
                    this.ShowValue(value);
                }

                // Calculate the intensity-profiles  of this region
                intensity.IntensityProfile();

                /*********************************************************************************/
                /*********************************************************************************/

                Image2d imOriginal = data.Images.Add("imOrg1", image, ImageComponent.Gray);
                // imSobel is registered as empty; Sobel fills it, and Clip (negative values to 0)
                // is passed as the normalize mode.
                Image2d imSobel = data.Images.Add("imSobel1");
                ii.Sobel(imOriginal, imSobel, NormalizeModes.Clip);

                // The empty name means this region set is not referred to by name; it exists only
                // through this variable.
                Regions2d regionsResult = new Regions2d(string.Empty, 0);
                // The accuracy must be set before SplitBinary fills the set, because it applies to
                // the polygons made during the split.
                regionsResult.SetPolygonAccuracy(4);
                double thresholdLower = 128;
                double thresholdUpper = 255.0;
                // Regions are built from edge pixels whose values fall in the 128 to 255 band of
                // the Sobel image.
                ir.SplitBinary(imSobel, regionsResult, thresholdLower, thresholdUpper);
                // geom and int8U are created once and retargeted per region by assigning Region in
                // the loop, instead of creating new measures for each region.
                Measure2dGeometric geom = new Measure2dGeometric();
                geom.SetScale(2.0, 2.0);
                // int8U reads im1, the intensity image, so the statistics are of the original grey
                // values inside each edge region, not of the Sobel values.
                Measure2dIntensity int8U = new Measure2dIntensity(im1);
                int8U.SetScale(2.0, 2.0);

                int numberRegions = regionsResult.Count;
                // If SplitBinary found no regions, numberRegions is zero and the loop body never
                // runs.
                for (int idregionsResult = 0; idregionsResult < numberRegions; idregionsResult++)
                {
                    Region2d regionResult = regionsResult[idregionsResult];
                    int8U.Region = regionResult;
                    geom.Region = regionResult;
                    // Each measure overwrites value, and nothing is printed, so after the loop
                    // only the last region's maximum remains.
                    value = geom.Area();
                    value = geom.Perimeter();
                    value = int8U.IntensityMean();
                    value = int8U.IntensityStd();
                    value = int8U.IntensityMinimum();
                    value = int8U.IntensityMaximum();
                    // The inner coordinates and polygon are fetched per region and dropped at the
                    // end of each iteration.
                    var coordinates1 = regionResult.GetInnerCoordinates();
                    var poly1 = regionResult.GetPolygon();
                    // Set after this region's measures are taken, so the new distance only applies
                    // to regions from the next iteration on.
                    geom.PolygonDistance = 4;
                }
            }
        }
        #endregion

        #region classes
        public class MyAnalyzingAppSingleChannelRGB : MyAnalyzingAppBase
        {
            /// <summary>
            /// Handles the analyzing.
            /// </summary>
            public void Segment(Analyzer2dParameter ap)
            {
                // The same analyzer object that Functions and the shortcuts are bound to, so
                // images and regions added through it can be passed to ii, ir, rr and ri.
                Analyzer2dData analyzer = this.Analyzer;
                Measure2d measure = this.Analyzer.Measure;
                double value;

                ImageAccessor image = ap.InputImageAccessor;
                if (image == null)
                {
                    return;
                }

                // Registers grey, red, green and blue component images, plus empty work images.
                // Later code refers to these by their registered names, such as "imTemp1" and
                // "imBlue", which differ from some variable names.
                analyzer.SetImageSize(image, 13);
                Image2d imGray = analyzer.AddImage("imGray", image, ImageComponent.Gray);
                Image2d imRed = analyzer.AddImage("imRed", image, ImageComponent.Red);
                Image2d imTemp = analyzer.AddImage("imTemp1");
                Image2d imGreen = analyzer.AddImage("imGreen", image, ImageComponent.Green);
                Image2d imBlue = analyzer.AddImage("imBlue", image, ImageComponent.Blue);
                Image2d imTemp1 = analyzer.AddImage("imTemp2", PixelType.Gray8);

                // Sets the image size on the collection twice: once from the accessor, and once
                // from its explicit width and height with the same 13.
                analyzer.Images.SetImageSize(image, 13);
                analyzer.Images.SetImageSize(image.Bounds.SizeX, image.Bounds.SizeY, 13);
                // Adds "imGreen" and "imTemp1" through the collection, under names already used by
                // the AddImage calls above.
                Image2d im1 = analyzer.Images.Add("imGreen", image, ImageComponent.Green);
                Image2d im2 = analyzer.Images.Add("imTemp1");

                // Two deflates by 10 are followed by two inflates by 10, in that order.
                analyzer.Images.DeflateImages(10);
                analyzer.Images.DeflateImages(10);
                analyzer.Images.InflateImages(10);
                analyzer.Images.InflateImages(10);

                Region2d region = new Region2d();
                region.SetRectangle(100, 100, 100, 100);

                Region2d region1 = new Region2d();
                region1.SetRectangle(100, 100, 200, 200);

                // Assigning a region to the shared measure comes before reading
                // measure.IntensityCollection by index below.
                measure.Region = region;
                Measure2dIntensity intensity = new Measure2dIntensity(im1);
                Measure2dIntensity intensity1 = new Measure2dIntensity(imGreen);
                intensity.IntensityMean();
                intensity1.IntensitySum1();

                // Takes the image behind the third entry of the shared intensity collection and
                // measures the larger region1 on it.
                Image2d im4 = measure.IntensityCollection[2].Image;
                Measure2dIntensity intensityNew = new Measure2dIntensity(im4);
                intensityNew.Region = region1;
                intensityNew.IntensityMean();

                // A size-27 lowpass of the red component goes into imTemp, which is then shown
                // alone and as the first of three images.
                this.ii.Lowpass(imRed, imTemp, 27);

                ShowImage(imTemp);

                ShowImage(imTemp, imGreen, imBlue, "www");

                // fill imout with a given value
                ii.Fill(imTemp1, 222);

                /*********************************************************************************/
                /*********************************************************************************/
                Regions2d regions1 = analyzer.AddRegions("regionsBolt", 0);
                Regions2d regions2 = analyzer.AddRegions("regionsCell", 0);
                Regions2d regions3 = analyzer.AddRegions("regionsWholeImage", 0);
                Regions2d regions4 = analyzer.AddRegions("myRegions", 0);

                Regions2d myRegions = new Regions2d(string.Empty, 0);

                // Red pixels in the 100 to 200 band become regionsBolt, and green pixels in the
                // 200 to 255 band become regionsCell.
                ir.SplitBinary(imRed, regions1, 100, 200);

                ir.SplitBinary(imGreen, regions2, 200, 255);

                // The region-only overload fills regionsWholeImage without a source image or
                // thresholds.
                ir.SplitBinary(regions3);

                // myRegions is not registered in the analyzer; it only feeds the labelling and
                // graphics calls below.
                ir.SplitBinary(imRed, myRegions, 1, 255);

                // Labels myRegions into imGreen twice: first with the value 123, then with the
                // colour Magenta.
                ri.LabelRegions(myRegions, imGreen, 123);

                ri.LabelRegions(myRegions, imGreen, Colors.Magenta);

                GraphicElementCollection graphics = new GraphicElementCollection();

                // Copies myRegions into a separate graphics collection that nothing else in this
                // method reads.
                Regions2dOperations.AddGraphicsFromRegions(graphics, myRegions);

                // Region counts are read after all the splits, so each one reflects its own
                // SplitBinary call.
                int numberRed = regions1.Count;
                int numnerGreen = regions2.Count;
                int numnerBoth = regions3.Count;

                this.ShowValue(numberRed);
                this.ShowValue(numnerGreen);
                this.ShowValue(numnerBoth);

                string command = "";

                // The identifiers in this script are not C# variables of this method. imTemp1 here
                // matches the registered name "imTemp1", which the variable imTemp holds, not the
                // variable imTemp1. A region gets 2 when any of the three tests holds, and 3
                // otherwise.
                command = @"

if(Feature.AcpX()>256 || Feature.Mean(imBlue) >45 || Feature.Mean(imTemp1) < 56 )
{
    return 2;
}

return 3;
";
                rr.Classify(regions1, command);

                // Analyze features of single regions

                this.ShowValue(image.Bounds.SizeX);
                // Prints the accessor's size next to imBlue's size, so the two can be compared.
                this.ShowValue(image.Bounds.SizeY);
                this.ShowValue(imBlue.Width);
                this.ShowValue(imBlue.Height);
                // Assumes the whole-image split produced at least one region, since index 0 is
                // read with no count check.
                measure.Region = regions3.Regions[0];

                this.ShowValue(measure.Geometric.BoundWidth());
                this.ShowValue(measure.Geometric.BoundHeight());
                this.ShowValue(measure.Geometric.Area());

                // These measures read images by position in the analyzer's collection, and have no
                // Region of their own assigned before IntensityMean is called.
                Measure2dIntensity int8U = new Measure2dIntensity(analyzer.Images[0]);
                Measure2dIntensity int8U1 = new Measure2dIntensity(analyzer.Images[1]);
                Measure2dIntensity int8U2 = new Measure2dIntensity(analyzer.Images[2]);
                Measure2dIntensity int8U3 = new Measure2dIntensity(analyzer.Images[3]);
                Measure2dIntensity int8U4 = new Measure2dIntensity(analyzer.Images[4]);
                Measure2dIntensity int8U5 = new Measure2dIntensity(analyzer.Images[5]);
                Measure2dIntensity int32F6 = new Measure2dIntensity(analyzer.Images[5]);

                this.ShowValue(int8U.IntensityMean());
                this.ShowValue(int8U1.IntensityMean());
                this.ShowValue(int8U2.IntensityMean());
                this.ShowValue(int8U3.IntensityMean());
                this.ShowValue(int8U4.IntensityMean());
                this.ShowValue(int8U5.IntensityMean());
                this.ShowValue(int32F6.IntensityMean());

                /*********************************************************************************/
                // Analyze features of single regions

                Region2d region2 = new Region2d();
                // region2 has the same bounds as region, and is added to regions4 so that
                // LabelRegions can write it later.
                region2.SetRectangle(100, 100, 100, 100);
                regions4.Regions.Add(region2);
                measure.Region = region2;

                // int8U9 reads imTemp, which holds the red lowpass result at this point.
                Measure2dIntensity int8U9 = new Measure2dIntensity(imTemp);
                Measure2dIntensity int8U10 = new Measure2dIntensity(imGray);
                Measure2dIntensity int32F11 = new Measure2dIntensity(imGreen);

                this.ShowValue(measure.Geometric.Area());
                this.ShowValue(int8U9.IntensityMean());

                // int8U10 reads imGray and int32F11 reads imGreen, which was labelled earlier in
                // this method.
                int8U10.Region = region2;
                int32F11.Region = region2;

                // Calculate the intensity-profiles  of this region
                int8U10.IntensityProfile();
                // Profile and polygon sample come from region2 as set on int8U10.
                var pts = int8U10.Geometric.GetPolygonSample();

                // Reads the plain histogram and its bit count and entry count, then the unified
                // histogram at its current bit count.
                uint[] hist = int8U10.Histogram;
                double hist1 = int8U10.HistogramBitCount;
                this.ShowValue(hist1);
                double hist2 = int8U10.HistogramCount;
                this.ShowValue(hist2);
                uint[] hist3 = int8U10.HistogramUnified;
                double hist4 = int8U10.HistogramUnifiedBitCount;
                this.ShowValue("HistogramBitCount", hist4);
                double hist5 = int8U10.HistogramUnifiedCount;
                this.ShowValue("HistogramCount", hist5);
                // After each bit-count change the unified histogram and its count are read again,
                // so hist6 and hist9 reflect the settings 10 and 14.
                int8U10.HistogramUnifiedBitCount = 10;
                uint[] hist6 = int8U10.HistogramUnified;
                double hist7 = int8U10.HistogramUnifiedBitCount;
                this.ShowValue("HistogramUnifiedBitCount", hist7);
                double hist8 = int8U10.HistogramUnifiedCount;
                this.ShowValue("HistogramUnifiedCount", hist8);
                int8U10.HistogramUnifiedBitCount = 14;
                uint[] hist9 = int8U10.HistogramUnified;
                double hist10 = int8U10.HistogramUnifiedBitCount;
                this.ShowValue("HistogramUnifiedBitCount", hist10);
                double hist11 = int8U10.HistogramUnifiedCount;
                this.ShowValue("HistogramUnifiedCount", hist11);

                // Fills imTemp with 100, then reshapes region2 into a band 100 high across the
                // full image width before labelling regions4 with 200.
                ii.Fill(imTemp, 100);
                region2.SetRectangle(0, 0, imTemp.Width, 100);
                measure.Region = region2;
                // Writes the regions of regions4 into imTemp with the value 200, so the shown
                // image has those regions at 200 on a background of 100.
                ri.LabelRegions(regions4, imTemp, 200);
                ShowImage(imTemp);

                // Turns region2 into a line from (50, 50) to (150, 150) and prints the area the
                // geometric measure reports for it.
                region2.SetLine(50, 50, 150, 150);
                measure.Region = region2;
                value = measure.Geometric.Area();
                this.ShowValue("lineArea", value);

                // Calculate the intensity-profiles  of this region
                int8U10.IntensityProfile();
                // Prints the number of polygon sample points along the profile of int8U10.
                pts = int8U10.Geometric.GetPolygonSample();
                this.ShowValue("lineArea", pts.Length);

                // One-pixel sample spacing and a 20-wide sampling band; the printed length is the
                // number of sample points.
                int8U9.Geometric.PolygonSampleDelta = 1;
                int8U9.Geometric.PolygonSampleWidth = 20;
                int8U9.IntensityProfile();
                pts = int8U9.Geometric.GetPolygonSample();
                this.ShowValue("length (PolygonSampleWidth = 20)", pts.Length);

                int8U9.Geometric.PolygonSampleWidth = 7;
                // Three points make a polyline with a corner at (50, 50); the band width was set
                // to 7 just before.
                var ppts = new[] { new Point(150, 150), new Point(50, 50), new Point(150, 50) };
                region2.SetPolyline(ppts);
                measure.Region = region2;
                value = measure.Geometric.Area();
                this.ShowValue("lineArea", value);

                // Re-runs the profile on int8U9 with the 7-wide band and prints how many sample
                // points result.
                int8U9.IntensityProfile();
                pts = int8U9.Geometric.GetPolygonSample();
                this.ShowValue("length", pts.Length);
            }

            /// <summary>
            /// Assigns a class to each region twice: first with a C# delegate that writes
            /// classCode1 or 22, then with a script that writes 11 or 22 under the same tests. The
            /// measures come from the shared analyzer's collection by key, so "Fitsi" and "Futsi"
            /// must already exist there.
            /// </summary>
            private void IterateTest(Regions2d regions, int classCode, Func<Region2d, bool> condition, int classCode1)
            {
                Measure2dGeometric geom1 = this.Analyzer.Measure.Geometric;
                Measure2dIntensity dens1 = this.Analyzer.Measure.IntensityCollection["Fitsi"];
                Measure2dIntensity dens2 = this.Analyzer.Measure.IntensityCollection["Futsi"];
                double thrs1 = 200;

                // All three measures must be pointed at reg before any value is read; otherwise
                // they would still describe the region from the previous call.
                Action<Region2d> action = (Region2d reg) =>
                {
                    geom1.Region = reg;
                    dens1.Region = reg;
                    dens2.Region = reg;

                    // && short-circuits, so Perimeter1 and the two means are computed only when
                    // the area exceeds 100. For example, area 150 with perimeter 180 gives class
                    // 22 without reading either mean.
                    if (reg.Area > 100 && geom1.Perimeter1() > thrs1 && dens1.IntensityMean() > dens2.IntensityMean())
                    {
                        reg.Class = classCode1;
                    }
                    else
                    {
                        reg.Class = 22;
                    }
                };

                // rr.Iterate is given the action and the regions; the same action object keeps
                // working on the shared geom1, dens1 and dens2.
                this.rr.Iterate(regions, action);

                // The script version writes a fixed class 11 instead of classCode1, with the same
                // thresholds of 100 and 200.
                string command = @"
            if(Feature.Area()>100 && Feature.Perimeter()>200 && dens1.IntensityMean(""Fitsi"") > dens2.IntensityMean(""Futsi"")) 
                reg.Class = 11; 
            else 
                reg.Class = 22;
            ";

                // The script run on the same regions follows the delegate run, so it reclassifies
                // the regions after the delegate has.
                this.rr.Iterate(regions, command);
            }

            /// <summary>
            /// Filters regsIn into regsOut using a predicate, then again using an
            /// equivalent-looking script. The predicate reads the area against the fixed 200 and
            /// the perimeter against the thrs2 argument.
            /// </summary>
            private void FilterTest(Regions2d regsIn, Regions2d regsOut, int classCode, Func<Region2d, bool> condition, double thrs2)
            {
                Measure2dGeometric geom1 = this.Analyzer.Measure.Geometric;
                Measure2dIntensity dens1 = this.Analyzer.Measure.IntensityCollection["Fitsi"];
                Measure2dIntensity dens2 = this.Analyzer.Measure.IntensityCollection["Futsi"];
                double thrs1 = 200;

                // All three measures are retargeted to reg before any feature is read.
                Func<Region2d, bool> condition1 = (Region2d reg) =>
                {
                    geom1.Region = reg;
                    dens1.Region = reg;
                    dens2.Region = reg;

                    // With thrs2 at 150, a region of area 250 and perimeter 160 passes the first
                    // two tests, and the mean comparison then decides.
                    if (reg.Area > thrs1 && geom1.Perimeter1() > thrs2 && dens1.IntensityMean() > dens2.IntensityMean())
                    {
                        return true;
                    }
                    return false;
                };

                this.rr.Filter(regsIn, regsOut, condition1);

                // The script uses fixed limits of 100 for area and 200 for perimeter, unlike the
                // delegate's 200 and thrs2.
                string command = @"
            if(Feature.Area()>100 && Feature.Perimeter()>200 && dens1.IntensityMean(""Fitsi"") > dens2.IntensityMean(""Futsi"")) 
                return true;
            else 
                return false;
            ";

                this.rr.Filter(regsIn, regsOut, command);
            }

            /// <summary>
            /// Hands classCode with a predicate to rr.Classify, then with a script. The delegate's
            /// perimeter limit is 100 and the script's is 200, so the same region can pass one and
            /// fail the other.
            /// </summary>
            private void ClassifyTest(Regions2d regions, int classCode, Func<Region2d, bool> condition)
            {
                Measure2dGeometric geom1 = this.Analyzer.Measure.Geometric;
                Measure2dIntensity dens1 = this.Analyzer.Measure.IntensityCollection["Fitsi"];
                Measure2dIntensity dens2 = this.Analyzer.Measure.IntensityCollection["Futsi"];

                // All three measures are retargeted to reg before any feature is read.
                Func<Region2d, bool> condition1 = (Region2d reg) =>
                {
                    geom1.Region = reg;
                    dens1.Region = reg;
                    dens2.Region = reg;

                    if (reg.Area > 100 && geom1.Perimeter1() > 100 && dens1.IntensityMean() > dens2.IntensityMean())
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                };

                this.rr.Classify(regions, classCode, condition1);

                string command = @"
            if(Feature.Area()>100 && Feature.Perimeter()>200 && dens1.IntensityMean(""Fitsi"") > dens2.IntensityMean(""Futsi"")) 
                return true;
            else 
                return false;
            ";

                this.rr.Classify(regions, classCode, command);
            }

            private void LabelTest(Regions2d regions, int classCode, Func<Region2d, bool> condition, int classCode1)
            {
                // Looks up "DisplayImage" by name in the shared analyzer; LabelRegions writes into
                // this image.
                Image2d im1 = this.Analyzer.Images["DisplayImage"];

                Measure2dGeometric geom1 = this.Analyzer.Measure.Geometric;
                Measure2dIntensity dens1 = this.Analyzer.Measure.IntensityCollection["Fitsi"];
                Measure2dIntensity dens2 = this.Analyzer.Measure.IntensityCollection["Futsi"];
                double thrs1 = 200;

                // Returns the label value per region: 111 when all three tests pass, 222
                // otherwise.
                Func<Region2d, double> condition1 = (Region2d reg) =>
                {
                    geom1.Region = reg;
                    dens1.Region = reg;
                    dens2.Region = reg;

                    if (reg.Area > 100 && geom1.Perimeter1() > thrs1 && dens1.IntensityMean() > dens2.IntensityMean())
                    {
                        return 111;
                    }
                    else
                    {
                        return 222;
                    }
                };

                // Same tests as condition1, but it returns a colour: Beige when they pass,
                // Aquamarine otherwise.
                Func<Region2d, Color> condition2 = (Region2d reg) =>
                {
                    geom1.Region = reg;
                    dens1.Region = reg;
                    dens2.Region = reg;

                    if (reg.Area > 100 && geom1.Perimeter1() > thrs1 && dens1.IntensityMean() > dens2.IntensityMean())
                    {
                        return Colors.Beige;
                    }
                    else
                    {
                        return Colors.Aquamarine;
                    }
                };

                // condition3 uses a perimeter limit of 100, lower than the 200 (thrs1) in
                // condition1 and condition2.
                Func<Region2d, bool> condition3 = (Region2d reg) =>
                {
                    geom1.Region = reg;
                    dens1.Region = reg;
                    dens2.Region = reg;

                    if (reg.Area > 100 && geom1.Perimeter1() > 100 && dens1.IntensityMean() > dens2.IntensityMean())
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                };

                // The value overload runs first and the colour overload second, both into im1 with
                // condition3 passed as the second delegate.
                this.ri.LabelRegions(regions, im1, condition1, condition3);

                this.ri.LabelRegions(regions, im1, condition2, condition3);

                string command = @"
            if(Feature.Area()>100 && Feature.Perimeter()>200 && dens1.IntensityMean(""Fitsi"") > dens2.IntensityMean(""Futsi"")) 
                reg.Class = 11; 
            else 
                reg.Class = 22;
            ";

                this.rr.Iterate(regions, command);
            }

            /// <summary>
            /// Replaces pixel values strictly between the two bounds. With bounds 10 and 20 and a
            /// replacement of 0, a value of 15 becomes 0, while 10 and 20 stay as they are.
            /// </summary>
            private void PixelTransformTest(Image2d im1, int thrsLower, int thrsUpper, int replace)
            {
                Func<int, int> condition = delegate(int value)
                {
                    // Both comparisons are strict, so values equal to either bound pass through
                    // unchanged.
                    if (thrsLower < value && value < thrsUpper)
                    {
                        return replace;
                    }
                    else
                    {
                        return value;
                    }
                };

                this.ii.PixelTransform(im1, condition);
            }

            /// <summary>
            /// Same exclusive-band rule as the in-place overload, but the result is written into
            /// imout.
            /// </summary>
            private void PixelTransformTest(Image2d im1, Image2d imout, int thrsLower, int thrsUpper, int replace)
            {
                Func<int, int> condition = delegate(int value)
                {
                    if (thrsLower < value && value < thrsUpper)
                    {
                        return replace;
                    }
                    else
                    {
                        return value;
                    }
                };

                this.ii.PixelTransform(im1, imout, condition);
            }

            /// <summary>
            /// Combines two images pixel by pixel into imageOut1, keeping val1 unless the
            /// replacement rule applies.
            /// </summary>
            private void CombineTest(Image2d imageIn1, Image2d imageIn2, Image2d imageOut1, int thrsLower, int thrsUpper, int replace)
            {
                Func<int, int, int> condition = delegate(int val1, int val2)
                {
                    // This is an OR of two separate tests, not a band. With thrsLower 50 and
                    // thrsUpper 100, the pair (40, 120) keeps 40, while (60, 120) or (40, 90)
                    // gives the replacement.
                    if (thrsLower < val1 || val2 < thrsUpper)
                    {
                        return replace;
                    }
                    else
                    {
                        return val1;
                    }
                };

                this.ii.PixelCombine2(imageIn1, imageIn2, imageOut1, condition);
            }

            /// <summary>
            /// Maps each input value through an integer lookup table into imout.
            /// </summary>
            private void PixelTransformTest(Image2d im1, Image2d imout, int[] lut)
            {
                Func<int, int> condition = delegate(int value)
                {
                    // The table must have an entry for every input value, for example 256 entries
                    // for Gray8. A negative or larger value throws IndexOutOfRangeException.
                    return lut[value];
                };

                this.ii.PixelTransform(im1, imout, condition);
            }

            /// <summary>
            /// Float-table variant: integer inputs map to float outputs, with the same indexing
            /// rule as the integer table.
            /// </summary>
            private void PixelTransformTest(Image2d im1, Image2d imout, float[] lut)
            {
                Func<int, float> condition = delegate(int value)
                {
                    return lut[value];
                };

                this.ii.PixelTransform(im1, imout, condition);
            }
        }
        #endregion

        #region classes
        public class MyAnalyzingAppMultiChannel : MyAnalyzingAppBase
        {
            /// <summary>
            /// Handles the analyzing.
            /// </summary>
            public void Segment(Analyzer2dParameter ap)
            {
                // Fetches every function group and the shared measure up front; the body only
                // registers images, so none of these locals is used further.
                Analyzer2dFunctions functions = this.Functions;
                Functions2dImageToImage ii = functions.FunctionsImageToImage;
                Functions2dImageToRegions ir = functions.FunctionsImageToRegions;
                Functions2dRegionsToRegions rr = functions.FunctionsRegionsToRegions;
                Functions2dRegionsToImage ri = functions.FunctionsRegionsToImage;
                Functions2dRegionsToData rd = functions.FunctionsRegionsToData;

                Measure2d measure = this.Analyzer.Measure;

                // The accessor here is the whole 3D stack from StartDemo, not a single plane.
                ImageAccessor image = ap.InputImageAccessor;
                if (image == null)
                {
                    return;
                }

                // Splits the stack into planes, and returns when there are fewer than two, because
                // the two channel images below need indices 0 and 1.
                ImageAccessorCollection imageac = image.Split2d();
                if (imageac.Count < 2)
                {
                    return;
                }

                // Get reasonable image dimensions for the analysis
                this.Analyzer.SetImageSize(imageac[0], 0);

                // Add an image to the analysis functions
                this.Analyzer.AddImage("imChannel1", imageac[0], ImageComponent.Gray);

                // Add an image to the analysis functions
                this.Analyzer.AddImage("imChannel2", imageac[1], ImageComponent.Gray);

                // Add an image to the analysis functions
                this.Analyzer.AddImage("temp1");

                // Add an image to the analysis functions
                this.Analyzer.AddImage("temp2", PixelType.Gray16);
            }
        }
        #endregion

        #region classes
        /// <summary>
        /// Base for the Processing classes; it stores the analyzer it receives, in a private field
        /// that the derived classes do not reach.
        /// </summary>
        public class ProcessingBase
        {
            private Analyzer2dData analyzer;

            /// <summary>
            /// Initializes a new instance of the <see cref="ProcessingBase"/> class.
            /// </summary>
            /// <param name="analyzer">The analyzer.</param>
            public ProcessingBase(Analyzer2dData analyzer)
            {
                // The reference is kept as given; a null analyzer is accepted without a check.
                this.analyzer = analyzer;
            }
        }
        #endregion

        #region classes
        public class ProcessingI2I : ProcessingBase
        {
            public ProcessingI2I(Analyzer2dData analyzer) : base (analyzer)
            {
            }
        
            /// <summary>
            /// Returns the imOut it was given; imIn and kernelSize are not read, and no pixels are
            /// written.
            /// </summary>
            public Image2d Lowpass(Image2d imIn, Image2d imOut, int kernelSize)
            {
                return imOut;
            }

            /// <summary>
            /// Returns imOut as passed, without reading imIn.
            /// </summary>
            public Image2d Erode(Image2d imIn, Image2d imOut)
            {
                return imOut;
            }
        }
        #endregion

        #region classes
        public class ProcessingI2R : ProcessingBase
        {
            public ProcessingI2R(Analyzer2dData analyzer) : base (analyzer)
            {
            }
        
            /// <summary>
            /// Returns imOut as passed; despite the region-like name, it takes and returns images.
            /// </summary>
            public Image2d SplitBinary(Image2d imIn, Image2d imOut, int kernelSize)
            {
                return imOut;
            }
        }
        #endregion

        public class ProcessingCustom : ProcessingBase
        {
            public ProcessingCustom(Analyzer2dData analyzer) : base (analyzer)
            {
            }
        
            /// <summary>
            /// Returns imOut as passed, so in the mono demo imTemp keeps the earlier lowpass result
            /// after this call.
            /// </summary>
            public Image2d MyLowpass(Image2d imIn, Image2d imOut, int kernelSize)
            {
                return imOut;
            }
        }
    }
}
