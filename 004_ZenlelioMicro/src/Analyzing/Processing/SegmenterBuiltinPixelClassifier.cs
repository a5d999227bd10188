/*
 * Implements a pixel-classifier segmenter that turns one or more image channels into traced
 * regions, one region set per region class that has an image channel. Initialize builds the region
 * class templates and the shared parameters. Segment derives the feature images: the raw channel,
 * a low-pass copy, or hue/lightness/saturation planes. It classifies them into one 16-bit class
 * image per class and traces each of those into regions. UpdateSegmenter first runs Segment with
 * classification switched off, so that the feature images exist. It then trains a classifier on
 * them and stores it in the TeachClassifier1 parameter, where later Segment calls pick it up. The
 * allowSegmentation field decides whether a Segment call reads and uses that stored classifier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Zenlelio.Micro.Analyzing;
using Zenlelio.Micro.Analyzing.Apl;
using Zenlelio.Micro.Analyzing.Parameters;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Analyzing.Mathematics;
using Zenlelio.Micro.Analyzing.Measurement;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Analyzing.Classify;
using Zenlelio.Micro.Analyzing.Processing;

namespace Zenlelio.Micro.Analyzing.Processing
{
    [Segmenter("SegmenterBuiltinPixelClassifier", typeof(SegmenterBuiltinPixelClassifier))]
    public class SegmenterBuiltinPixelClassifier : SegmenterBase
    {
        /// <summary>
        /// Gates classification in Segment. UpdateSegmenter clears it while it rebuilds the images
        /// and sets it again once a classifier is stored. Segment clears it when the stored
        /// classifier is null or invalid, and it stays cleared until the next UpdateSegmenter run
        /// reaches its end.
        /// </summary>
        private bool allowSegmentation = true;

        /// <summary>
        /// Feature images handed to the classifier, both for learning and for classifying. Segment
        /// refills this list on every call, and the learn-sample builders read it, so they depend
        /// on a prior Segment call having filled it.
        /// </summary>
        private ImagesUniqueName imagesFeat = new ImagesUniqueName();

        /// <summary>
        /// One Unsigned16 result image per segmentation parameter, in the same order as the
        /// parameters and regCollection, so index i pairs a class image with its region set.
        /// </summary>
        private List<Image2d> imagesClass = new List<Image2d>();

        private ClassifierFCM classifier = new ClassifierFCM();

        public SegmenterBuiltinPixelClassifier()
        {
        }

        /// <summary>
        /// Returns without changes for a null setting; otherwise it replaces whatever template the
        /// setting held.
        /// </summary>
        public override void Initialize(ImageAnalysisSetting ias)
        {
            if (ias == null)
            {
                return;
            }

            // Clears the existing root template before the Classes collection and its first single
            // class are added beneath it.
            RegionClass newRc = ias.RootTemplate;
            newRc.Clear();

            const string defRootName = "Root";
            const string defClassesName = "Classes";
            const string defClassName = "Class";

            // Each localized base name falls back to its English constant when the key has no
            // translation.
            string baseNameRoot = Localizer.Instance.GetString("ImageAnalysisWizard_BaseNameRoot", defRootName);
            string baseNameClasses = Localizer.Instance.GetString("ImageAnalysisWizard_BaseNameClasses", defClassesName);
            string baseNameClass = Localizer.Instance.GetString("ImageAnalysisWizard_BaseNameClass", defClassName);

            string ClassesBaseName = string.Format(baseNameClasses);
            string FirstClassBaseName = string.Format(baseNameClass);

            // The collection template is hung under "RootTemplate" and the single class under the
            // collection's name, so the parent must exist before its child is added.
            ias.Root.Name = baseNameRoot;

            // mind order (root--> 1. class --> 2. class  .....

            newRc = ias.AddRegionClassTemplate("RootTemplate", ClassesBaseName, 11, System.Windows.Media.Color.FromRgb(180, 0, 0));
            newRc.RegionClassType = RegionClassType.Collection;

            newRc = ias.AddRegionClassTemplate(ClassesBaseName, FirstClassBaseName, 12, System.Windows.Media.Color.FromRgb(255, 0, 0));
            newRc.RegionClassType = RegionClassType.Single;

            // MinArea1 and Fill1 are per-class parameters; GetRegionClassParameters reads them
            // back by these keys to set the minimum region area and the fill trace mode.
            AnalysisParameterMinArea para = new AnalysisParameterMinArea("MinArea1");

            para.Minimum = 1;
            para.Value = 1;
            para.Maximum = 1000;
            para.MustExecute = true;
            newRc.Parameters.Add(para);

            AnalysisParameterBoolean paraBool = new AnalysisParameterBoolean("Fill1");
            paraBool.Name = "@ImageAnalysisWizard_SegmentationFill";
            paraBool.Value = false;
            paraBool.MustExecute = true;
            newRc.Parameters.Add(paraBool);

            // Lowpass filter size shared by all classes. At the default and minimum of 3 it passes
            // the greater-than-one test in GetRegionClassParameters, which turns smoothing on.
            AnalysisParameterInteger paraInt = new AnalysisParameterInteger("Smoothing1");
            paraInt.Name = "Lowpass";
            paraInt.Minimum = 3;
            paraInt.Value = 3;
            paraInt.Maximum = 99;
            paraInt.IsInteractive = true;
            ias.CommonParameters.Add(paraInt);

            // Only Boolean among the common parameters; GetRegionClassParameters takes any Boolean
            // common parameter as the HLS switch.
            AnalysisParameterBoolean paraBool2 = new AnalysisParameterBoolean("IsHLS1");
            paraBool2.Name = "HLS";
            paraBool2.Value = false;
            paraBool2.MustExecute = true;
            ias.CommonParameters.Add(paraBool2);

            // Holds the trained classifier between UpdateSegmenter, which writes it, and Segment,
            // which reads it.
            AnalysisParameterTeachClassifier paraClassifier = new AnalysisParameterTeachClassifier("TeachClassifier1");
            paraClassifier.Name = "Teach Classifier";
            paraClassifier.MustExecute = true;
            ias.CommonParameters.Add(paraClassifier);

            AnalysisInteractiveParameterEdit paraEdit = new AnalysisInteractiveParameterEdit("RegionEdit1");
            newRc.InteractiveParameters.Add(paraEdit);

            ias.ScriptDescription = new ScriptDescription("Builtin Multichannel", "SegmenterBuiltinPixelClassifier");

            // XYScAc appears to pick the accessor dimension used when SegmenterHelper builds the
            // per-channel accessors that Segment reads; the analysis steps are set up only after
            // all templates and parameters exist.
            ias.ImageAccessorDimension = ImageDimension.XYScAc;
            ImageAnalysisSettingHelper.InitializeAnalysisSteps(ias);
        }

        /// <summary>
        /// Discards the trained classifier. The next Segment call then finds no classifier, clears
        /// allowSegmentation and produces empty region sets until UpdateSegmenter trains again.
        /// </summary>
        public override void ResetSegmenter(Analyzer2dParameter ap)
        {
            ImageAnalysisSetting ias = this.AnalyzerData.ImageAnalysisSetting;

            if (ias == null)
            {
                return;
            }

            AnalysisParameterTeachClassifier pc = ias.CommonParameters["TeachClassifier1"] as AnalysisParameterTeachClassifier;
            pc.ClassifierData = null;
        }

        #region UI update the Segmenter

        /// <summary>
        /// Runs Segment with classification disabled, so it only builds the feature images, then
        /// trains the classifier type chosen in the settings on them. Any early return leaves
        /// allowSegmentation false, which disables classification until a later update succeeds.
        /// </summary>
        public override void UpdateSegmenter(Analyzer2dParameter ap)
        {
            allowSegmentation = false;

            // Drops all images so that Segment re-adds them for the current parameters instead of
            // reusing images from an earlier layout.
            AnalyzerData.Images.Clear();

            // With allowSegmentation false, this call fills imagesFeat and imagesClass and runs
            // smoothing and HLS conversion, but classifies nothing; the learners below read
            // imagesFeat.
            if (Segment(ap, true) == null)
            {
                return;
            }

            SegmenterHelper initResult = new SegmenterHelper();
            if (!initResult.Initialize(this.AnalyzerData, ap))
            {
                return;
            }

            ImageAnalysisSetting ias = AnalyzerData.ImageAnalysisSetting;
            if (ias == null)
            {
                return;
            }

            int smoothBorderSize = 0;

            // Reads the classifier type plus the smoothing and HLS settings; a null result means
            // no region class has an image channel.
            ImageAnalyzingSettingParaSegmentation settingPara =
                GetRegionClassParameters(ias, out smoothBorderSize, initResult.IsColor);

            if (settingPara == null)
            {
                return;
            }

            List<RegionClassParaSegmentation> parameters = settingPara.Parameters;

            if (parameters == null)
            {
                return;
            }

            AnalysisParameterTeachClassifier pc = ias.CommonParameters["TeachClassifier1"] as AnalysisParameterTeachClassifier;

            ClassifierDataBase pixelClassifier = null;

            // CMeans learns without supervision from a sample of the whole image. MinDist, Maha,
            // Bayes and RandomForest learn from regions the user drew per class. An unrecognized
            // type leaves pixelClassifier null, and Segment then treats the classifier as invalid.
            switch (settingPara.ClassifierType)
            {
                case "CMeans": pixelClassifier = CreateClassifierCMeans(ap); break;
                case "KMeans": pixelClassifier = CreateClassifierKMeans(ap); break;

                case "MinDist": pixelClassifier = CreateClassifierMinDist(ap); break;
                case "Maha": pixelClassifier = CreateClassifierMaha(ap); break;
                case "Bayes": pixelClassifier = CreateClassifierBayes(ap); break;
                case "RandomForest": pixelClassifier = CreateClassifierRandomForest(ap); break;
            }

            // Stored even when null, which replaces any earlier classifier.
            pc.ClassifierData = pixelClassifier;

            // Re-enables classification so that the next Segment call fetches this classifier and
            // checks IsClassifierValid.
            allowSegmentation = true;
        }

        /// <summary>
        /// Builds one sample matrix for a single class, where each row is one pixel and each column
        /// one feature image. Returns null when there is no setting or no feature images.
        /// </summary>
        private MyMatrix GetLearnSamplesFromWholeImage()
        {
            ImageAnalysisSetting ias = this.AnalyzerData.ImageAnalysisSetting;
            if (ias == null)
            {
                return null;
            }

            int chanCnt = imagesFeat.Count;

            if (chanCnt < 1)
            {
                return null;
            }

            LearnSamples learnSample = new LearnSamples();
            learnSample.Initialize(chanCnt);
            // Unsupervised learning needs only one pool of samples, so every pixel goes into one
            // placeholder class with ID 1.
            learnSample.AddClass("Test", 1);

            MyMatrix matrix = learnSample.Matrices[0];

            Measure2dIntensity[] measurers = new Measure2dIntensity[chanCnt];

            for (int i = 0; i < chanCnt; i++)
            {
                measurers[i] = new Measure2dIntensity();
            }

            // Due to Performance only use a maximum of 20000 pixels.
            int cnt = imagesFeat[0].Width * imagesFeat[0].Height;
            int maxCount = 20000;

            // Subsampling is used only when the image has more than 20000 pixels. Example: 400x300
            // gives 120000 pixels, a ratio of 6, so scaling is on and the factor becomes 1/6. A
            // 100x100 image (10000 pixels) gives 0.5, so all pixels are kept.
            double scalingFactorInv = (double)cnt / maxCount;
            bool scaling = false;
            if (scalingFactorInv > 1)
            {
                scaling = true;
            }
            // From here on scalingFactorInv is samples per pixel, at most 1 when scaling applies.
            scalingFactorInv = 1.0 / scalingFactorInv;

            int[] indices = null;
            if (scaling)
            {
                indices = new int[cnt];

                for (int i = 0; i < cnt; i++)
                {
                    // Maps each pixel index to one of the 20000 sample slots. With factor 1/6,
                    // pixels 0 to 5 go to slot 0, 6 to 11 to slot 1, and pixel 119999 to slot
                    // 19999. Later pixels overwrite earlier ones in a slot, so each slot keeps the
                    // last pixel of its run.
                    indices[i] = (int)(i * scalingFactorInv);
                }

                if (indices[cnt - 1] > cnt - 1)
                {
                    indices[cnt - 1] = cnt - 1;
                }
            }

            // The measuring region covers the whole feature image, so GetPixelValues yields one
            // value per pixel, as many as the index table has entries.
            Region2d wrRegion = new Region2d();
            wrRegion.SetRectangle(0, 0, imagesFeat[0].Width, imagesFeat[0].Height);

            double[][] matrixValues = new double[chanCnt][];

            for (int i = 0; i < chanCnt; i++)
            {
                Image2d im = imagesFeat[i];

                measurers[i].Image = im;
                measurers[i].Region = wrRegion;

                double[] values = measurers[i].GetPixelValues();

                // Every channel goes through the same index table, so a row still holds the values
                // of one pixel across all channels after subsampling.
                if (scaling)
                {
                    int length = values.Length;
                    double[] newValues = new double[maxCount];

                    for (int k = 0; k < length; k++)
                    {
                        newValues[indices[k]] = values[k];
                    }

                    matrixValues[i] = newValues;
                }
                else
                {
                    matrixValues[i] = values;
                }
            }

            // Row count comes from the first channel; all feature images share one size, so every
            // channel yields the same count.
            int rowCount = matrixValues[0].Length;

            for (int i = 0; i < rowCount; i++)
            {
                VectorRow row = new VectorRow(chanCnt);

                for (int j = 0; j < chanCnt; j++)
                {
                    row[j] = matrixValues[j][i];
                }

                matrix.AddRow(row);
            }

            return matrix;
        }

        /// <summary>
        /// Fuzzy c-means clusters the sampled pixels into as many groups as there are single region
        /// classes, without using any drawn regions.
        /// </summary>
        private ClassifierDataBase CreateClassifierCMeans(Analyzer2dParameter ap)
        {
            MyMatrix matrix = GetLearnSamplesFromWholeImage();

            ImageAnalysisSetting ias = AnalyzerData.ImageAnalysisSetting;
            if (ias == null)
            {
                return null;
            }

            int clazzCnt = ImageAnalysisSettingHelper.GetSingleRegionClassCount(ias);

            ClassifierFCM classifier = new ClassifierFCM();
            classifier.Learn(matrix, clazzCnt);

            ClassifierDataCMeans cmeans = new ClassifierDataCMeans();
            cmeans.Classifier = classifier;

            return cmeans;
        }

        /// <summary>
        /// Builds labelled samples from the drawn graphics: each drawn region adds its pixels, one
        /// row per pixel and one column per feature image, to the matrix of the class whose ID
        /// matches the region's class. Returns null without a setting, without graphics or without
        /// feature images.
        /// </summary>
        private LearnSamples GetLearnSamplesFromGraphicElements(Analyzer2dParameter ap)
        {
            ImageAnalysisSetting ias = AnalyzerData.ImageAnalysisSetting;
            if (ias == null)
            {
                return null;
            }

            GraphicElementCollection gs = ap.GraphicElementCollection;

            if (gs == null || gs.Count < 1)
            {
                return null;
            }

            // The graphics are in whole-image coordinates, while the feature images cover only the
            // region of interest, hence the translation by the ROI origin below.
            Regions2d regions = Regions2dOperations.CreateRegionsFromGraphics(gs);

            int chanCnt = imagesFeat.Count;

            if (chanCnt < 1)
            {
                return null;
            }

            LearnSamples learnSample = new LearnSamples();
            learnSample.Initialize(chanCnt);

            int clazzCount = 0;

            // One sample matrix per region class, keyed by class ID, so GetMatrixAtID can route
            // each drawn region to its class.
            IList<RegionClass> regionClasses = ias.GetRegionClassList(false, true);

            foreach (RegionClass rc in regionClasses)
            {
                clazzCount++;
                learnSample.AddClass(rc.Name, rc.ID);
            }

            Measure2dIntensity[] measurers = new Measure2dIntensity[chanCnt];

            for (int i = 0; i < chanCnt; i++)
            {
                measurers[i] = new Measure2dIntensity();
            }

            int rgnCnt = regions.Count;

            for (int rgnIdx = 0; rgnIdx < rgnCnt; rgnIdx++)
            {
                Region2d reg = regions[rgnIdx];

                // Translate coordinates channel
                reg.Translate(-ap.Roi.X, -ap.Roi.Y);

                int x, y, w, h;

                reg.GetBoundingRectangle(out x, out y, out w, out h);

                MyMatrix matrix = learnSample.GetMatrixAtID(reg.Class);

                // Regions whose class ID matches none of the region classes contribute no samples.
                if (matrix == null)
                {
                    continue;
                }

                double[][] matrixValues = new double[chanCnt][];

                for (int i = 0; i < chanCnt; i++)
                {
                    Image2d im = imagesFeat[i];

                    measurers[i].Image = im;
                    measurers[i].Region = reg;

                    // Measures only the pixels inside the drawn region, in the same pixel order
                    // for every channel, so values at the same index form one pixel's feature
                    // vector.
                    matrixValues[i] = measurers[i].GetPixelValues();
                }

                int rowCount = matrixValues[0].Length;

                for (int i = 0; i < rowCount; i++)
                {
                    VectorRow row = new VectorRow(chanCnt);

                    for (int j = 0; j < chanCnt; j++)
                    {
                        row[j] = matrixValues[j][i];
                    }

                    matrix.AddRow(row);
                }
            }

            return learnSample;
        }

        /// <summary>
        /// Wraps a minimum-distance classifier trained on the drawn samples; returns null when no
        /// samples could be built, which Segment treats as an invalid classifier.
        /// </summary>
        private ClassifierDataBase CreateClassifierMinDist(Analyzer2dParameter ap)
        {
            LearnSamples learnSample = GetLearnSamplesFromGraphicElements(ap);

            if (learnSample == null)
            {
                return null;
            }

            ClassifierMinDist classifier = new ClassifierMinDist();
            classifier.Learn(learnSample, 0);

            ClassifierDataMinDist pmd = new ClassifierDataMinDist();
            pmd.Classifier = classifier;

            return pmd;
        }

        /// <summary>
        /// Same flow as the minimum-distance builder, with a Mahalanobis-distance classifier.
        /// </summary>
        private ClassifierDataBase CreateClassifierMaha(Analyzer2dParameter ap)
        {
            LearnSamples learnSample = GetLearnSamplesFromGraphicElements(ap);

            if (learnSample == null)
            {
                return null;
            }

            ClassifierMaha classifier = new ClassifierMaha();
            classifier.Learn(learnSample, 0);

            ClassifierDataMaha dm = new ClassifierDataMaha();
            dm.Classifier = classifier;

            return dm;
        }

        /// <summary>
        /// Same flow as the minimum-distance builder, with a Bayes classifier.
        /// </summary>
        private ClassifierDataBase CreateClassifierBayes(Analyzer2dParameter ap)
        {
            LearnSamples learnSample = GetLearnSamplesFromGraphicElements(ap);

            if (learnSample == null)
            {
                return null;
            }

            ClassifierBayes classifier = new ClassifierBayes();
            classifier.Learn(learnSample, 0);

            ClassifierDataBayes db = new ClassifierDataBayes();
            db.Classifier = classifier;

            return db;
        }

        private ClassifierDataBase CreateClassifierKMeans(Analyzer2dParameter ap)
        {
            return null;
        }

        /// <summary>
        /// Same flow as the minimum-distance builder, with a random forest classifier.
        /// </summary>
        private ClassifierDataBase CreateClassifierRandomForest(Analyzer2dParameter ap)
        {
            LearnSamples learnSample = GetLearnSamplesFromGraphicElements(ap);

            if (learnSample == null)
            {
                return null;
            }

            ClassifierRandomForest classifier = new ClassifierRandomForest();
            classifier.Learn(learnSample, 0);

            ClassifierDataRandomForest rfc = new ClassifierDataRandomForest();
            rfc.Classifier = classifier;

            return rfc;
        }
        #endregion

        #region Segment
        /// <summary>
        /// Rebuilds the working images for every class that has an image channel and smooths or
        /// converts them. When allowed, it classifies the feature images and traces each class
        /// image into that class's regions. It returns null when initialization fails, the setting
        /// is missing or no class has an image channel.
        /// </summary>
        public override SegmentReturnPara Segment(Analyzer2dParameter ap, bool interactive)
        {
            SegmentReturnPara segRet = new SegmentReturnPara();

            SegmenterHelper initResult = new SegmenterHelper();
            if (!initResult.Initialize(this.AnalyzerData, ap))
            {
                return null;
            }

            ImageAnalysisSetting ias = AnalyzerData.ImageAnalysisSetting;
            if (ias == null)
            {
                return null;
            }

            // Get Classifier
            ClassifierDataBase classifier = null;

            // The stored classifier is read only while allowSegmentation is set. If the classifier
            // is null or reports itself invalid, the flag is cleared, so this and all later calls
            // skip classification until UpdateSegmenter succeeds.
            if (allowSegmentation)
            {
                AnalysisParameterTeachClassifier pc = ias.CommonParameters["TeachClassifier1"] as AnalysisParameterTeachClassifier;
                classifier = pc.ClassifierData;

                allowSegmentation = false;

                if (classifier != null)
                {
                    allowSegmentation = classifier.IsClassifierValid;
                }
            }

            RegionClass selRc = ias.SelectedRegionClass;

            int smoothBorderSize = 0;

            ImageAnalyzingSettingParaSegmentation settingPara =
                GetRegionClassParameters(ias, out smoothBorderSize, initResult.IsColor);

            if (settingPara == null)
            {
                return null;
            }

            List<RegionClassParaSegmentation> parameters = settingPara.Parameters;

            if (parameters == null)
            {
                return null;
            }

            // The lowpass size becomes a border of half the kernel, rounded down. For example, a
            // size of 3 gives 1 and a size of 5 gives 2. SetImageSize receives this border,
            // presumably so that filtering at the ROI edge has pixels to read.
            if (smoothBorderSize != 0)
            {
                smoothBorderSize = smoothBorderSize / 2;
            }

            AnalyzerData.SetImageSize(initResult.ImageAccessor2d, smoothBorderSize);

            AnalyzerData.Measure.ImageOffset = ap.ImageOffset;
            AnalyzerData.Measure.ImageOffsetW = ap.ImageOffsetW;
            AnalyzerData.MeasureFrame = ias.MeasureFrame;

            // remove old regions
            AnalyzerData.RemoveAllRegions();

            // Holds one region set per parameter, in parameter order, so index i matches
            // imagesClass[i] in the tracing loop.
            Regions2dCollection regCollection = new Regions2dCollection();

            for (int i = 0; i < parameters.Count; i++)
            {
                RegionClassParaSegmentation para = parameters[i];
                RegionClass rc = ias.GetRegionClass(para.RegionId);

                // Each class gets its own region set via a separate AddRegions call, as the
                // existing comment requires for overlapping instances.
                Regions2d reg = AnalyzerData.AddRegions(rc.Name, rc.ID);

                reg.ImageAnalysisSetting = ias;
                reg.ID = para.RegionClass.ID;

                // add directly because of performance
                // needed to handle potential overlap on
                // instance level that means one AddRegions
                // for each class.
                regCollection.Add(reg);
            }

            // Three parallel per-component lists: raw channel data, the selected input (raw or
            // smoothed), and the final feature (selected or HLS). A colour channel adds three
            // entries to each list, a grey channel adds one.
            List<Image2d> imagesRaw = new List<Image2d>();
            List<Image2d> imagesSelect = new List<Image2d>();
            List<Image2d> imagesFeature = new List<Image2d>();

            // imagesFeat holds only the stage that the classifier reads: the HLS planes when HLS
            // is on, otherwise the smoothed planes when smoothing is on, otherwise the raw planes.
            // It is added with AddUnique, as several classes may read the same channel.
            imagesFeat.Clear();
            imagesClass.Clear();

            for (int i = 0; i < parameters.Count; i++)
            {
                RegionClassParaSegmentation para = parameters[i];

                ImageAccessor ia = GetImageAccessor2d(initResult.ImageAccessor2dCollection, para.ImageChannelName);

                if (ia == null)
                {
                    return null;
                }

                // IsColor is set here, not when the parameters are gathered, and the filtering
                // loop below relies on it.
                para.IsColor = PixelHelper.GetIsColor(ia.PixelType);

                PixelType pt = PixelHelper.GetComponentPixelType(ia.PixelType);

                // Image keys derive from the channel name, so two classes using the same channel
                // ask AnalyzerData for images under the same keys.
                string key = "$Channel$" + para.ImageChannelName;

                if (para.IsColor)
                {
                    bool mustLearnHLS = false;
                    bool mustLearnxyz = false;
                    bool mustLearnSelect = false;

                    // Exactly one of the three flags is set: HLS takes precedence over smoothing.
                    // With both on, the smoothed planes feed the HLS conversion but are not
                    // themselves features.
                    if (settingPara.IsHLS)
                    {
                        mustLearnHLS = true;
                    }
                    else if (settingPara.MustSmooth)
                    {
                        mustLearnxyz = true;
                    }
                    else
                    {
                        mustLearnSelect = true;
                    }

                    // Returns the red, green and blue component images of the colour channel, in
                    // that order.
                    Image2d[] imgDefsRGB = AnalyzerData.AddImages(key, ia);

                    // original
                    Image2d r1 = imgDefsRGB[0];
                    Image2d g1 = imgDefsRGB[1];
                    Image2d b1 = imgDefsRGB[2];

                    imagesRaw.Add(r1);
                    imagesRaw.Add(g1);
                    imagesRaw.Add(b1);

                    if (mustLearnSelect)
                    {
                        imagesFeat.AddUnique(r1);
                        imagesFeat.AddUnique(g1);
                        imagesFeat.AddUnique(b1);
                    }

                    // maybe smoothed
                    Image2d r2 = r1;
                    Image2d g2 = g1;
                    Image2d b2 = b1;

                    // Only allocates the smoothed images here; they are filled by the lowpass
                    // calls in the next loop.
                    if (settingPara.MustSmooth)
                    {
                        r2 = AnalyzerData.AddImage(r1.Name + "Smooth", pt);
                        g2 = AnalyzerData.AddImage(g1.Name + "Smooth", pt);
                        b2 = AnalyzerData.AddImage(b1.Name + "Smooth", pt);

                        if (mustLearnxyz)
                        {
                            imagesFeat.AddUnique(r2);
                            imagesFeat.AddUnique(g2);
                            imagesFeat.AddUnique(b2);
                        }
                    }

                    imagesSelect.Add(r2);
                    imagesSelect.Add(g2);
                    imagesSelect.Add(b2);

                    // xyz or hsl
                    Image2d r3 = r2;
                    Image2d g3 = g2;
                    Image2d b3 = b2;

                    // Allocated here and filled by ConvertRGB2HLS in the next loop. Without
                    // smoothing they are computed from the raw planes, because r2 to b2 still
                    // point at r1 to b1.
                    if (settingPara.IsHLS)
                    {
                        r3 = AnalyzerData.AddImage(r2.Name + "EdgeOrHLS", pt);
                        g3 = AnalyzerData.AddImage(g2.Name + "EdgeOrHLS", pt);
                        b3 = AnalyzerData.AddImage(b2.Name + "EdgeOrHLS", pt);

                        if (mustLearnHLS)
                        {
                            imagesFeat.AddUnique(r3);
                            imagesFeat.AddUnique(g3);
                            imagesFeat.AddUnique(b3);
                        }
                    }

                    imagesFeature.Add(r3);
                    imagesFeature.Add(g3);
                    imagesFeature.Add(b3);
                }
                else
                {
                    // A grey channel has no HLS stage: the feature is the smoothed image when
                    // smoothing is on, otherwise the raw one.
                    bool mustLearnx = false;
                    bool mustLearnSelect = false;

                    if (settingPara.MustSmooth)
                    {
                        mustLearnx = true;
                    }
                    else
                    {
                        mustLearnSelect = true;
                    }

                    // original
                    Image2d r1 = AnalyzerData.AddImage(key, ia, ImageComponent.Red);
                    imagesRaw.Add(r1);

                    if (mustLearnSelect)
                    {
                        imagesFeat.AddUnique(r1);
                    }

                    Image2d r2 = r1;

                    // maybe smoothed
                    if (settingPara.MustSmooth)
                    {
                        // Appending to the key gives the smoothed image its own name, separate
                        // from the raw channel image.
                        key += "Smooth";

                        r2 = AnalyzerData.AddImage(key, pt);

                        if (mustLearnx)
                        {
                            imagesFeat.AddUnique(r2);
                        }
                    }

                    imagesSelect.Add(r2);
                    imagesFeature.Add(r2);
                }

                // One result image per class, named by the class ID; the classifier writes into it
                // and SplitBinary traces it.
                string keyc = "imageClass" + para.RegionClass.ID;
                Image2d imgClassResult = AnalyzerData.AddImage(keyc, PixelType.Gray16);
                imagesClass.Add(imgClassResult);
            }

            // Fills the images allocated above. Smoothing must run before the HLS conversion,
            // which reads the smoothed planes.
            int index = 0;
            for (int i = 0; i < parameters.Count; i++)
            {
                RegionClassParaSegmentation para = parameters[i];

                if (para.IsColor)
                {
                    // The running index addresses this parameter's red, green and blue entries. For
                    // example, with two colour channels the second one uses entries 3, 4 and 5 of
                    // each list.
                    int index1 = index;
                    int index2 = index + 1;
                    int index3 = index + 2;
                    index += 3;

                    if (settingPara.MustSmooth)
                    {
                        ii.Lowpass(imagesRaw[index1], imagesSelect[index1], settingPara.SmoothSize);
                        ii.Lowpass(imagesRaw[index2], imagesSelect[index2], settingPara.SmoothSize);
                        ii.Lowpass(imagesRaw[index3], imagesSelect[index3], settingPara.SmoothSize);
                    }

                    // ValidBitsPerPixel gives the conversion the value range of the source
                    // channel.
                    if (settingPara.IsHLS)
                    {
                        ii.ConvertRGB2HLS(imagesSelect[index1], imagesSelect[index2], imagesSelect[index3],
                            imagesFeature[index1], imagesFeature[index2], imagesFeature[index3], initResult.ValidBitsPerPixel);
                    }
                }
                else
                {
                    if (settingPara.MustSmooth)
                    {
                        ii.Lowpass(imagesRaw[index], imagesSelect[index], settingPara.SmoothSize);
                    }

                    index++;
                }
            }

            // Without a valid classifier this block is skipped, and the caller still receives one
            // empty region set per class. Otherwise all feature images are classified at once into
            // the per-class result images.
            if (allowSegmentation)
            {
                // classification 
                classifier.Classify(imagesFeat.ToArray(), imagesClass.ToArray());

                // Vectorization and finalization
                for (int i = 0; i < parameters.Count; i++)
                {
                    // SplitBinary traces class image i into region set i using the 1.0 to 255
                    // threshold range, the class's minimum area, its trace mode (fill or not) and
                    // the measure frame.
                    RegionClassParaSegmentation para = parameters[i];

                    // create regions binary algorithm
                    ir.SplitBinary(imagesClass[i], regCollection[i],
                        1.0, 255, TraceImageThresholdMode.Default, para.MinArea, true, para.TraceImageMode, ias.MeasureFrame);

                    // classification for regions and graphics
                    int rcid = regCollection[i].ID;
                    // Labels every traced region with the class ID so that regions and their
                    // graphics belong to that class.
                    Regions2dOperations.Classify(regCollection[i], rcid);
                }
            }

            // set regions UI
            ap.RegionsCollection = regCollection;
            // The returned object carries no data; results reach the caller through
            // ap.RegionsCollection and AnalyzerData.
            return segRet;
        }

        /// <summary>
        /// Settings gathered once per call by GetRegionClassParameters: classifier type, smoothing
        /// size and switch, HLS switch, and one entry per region class that has an image channel.
        /// </summary>
        private class ImageAnalyzingSettingParaSegmentation
        {
            public string ClassifierType
            {
                get;
                set;
            }

            public int SmoothSize
            {
                get;
                set;
            }

            public bool MustSmooth
            {
                get;
                set;
            }

            public bool IsHLS
            {
                get;
                set;
            }

            /// <summary>
            /// Created together with the object and read-only, so callers fill it in place and it
            /// is never null.
            /// </summary>
            public List<RegionClassParaSegmentation> Parameters
            {
                get
                {
                    return parameters;
                }
            }

            private List<RegionClassParaSegmentation> parameters =
                new List<RegionClassParaSegmentation>();
        }

        /// <summary>
        /// Per-class segmentation settings. IsColor is filled in later by Segment, from the pixel
        /// type of the channel's accessor.
        /// </summary>
        private class RegionClassParaSegmentation
        {
            public RegionClass RegionClass
            {
                get;
                set;
            }

            public int RegionId
            {
                get;
                set;
            }

            public string ImageChannelName
            {
                get;
                set;
            }

            public long MinArea
            {
                get;
                set;
            }

            public TraceImageModes TraceImageMode
            {
                get;
                set;
            }

            public bool IsColor
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Builds the settings for all region classes that have an image channel, or returns null
        /// when there is no setting or no such class. borderSize receives the largest lowpass size
        /// found and stays 0 when there is none.
        /// </summary>
        private static ImageAnalyzingSettingParaSegmentation GetRegionClassParameters(
            ImageAnalysisSetting ias, out int borderSize, bool isColor)
        {
            ImageAnalyzingSettingParaSegmentation ret = new ImageAnalyzingSettingParaSegmentation();
            List<RegionClassParaSegmentation> parameters = ret.Parameters;

            borderSize = 0;

            if (ias == null)
            {
                return null;
            }

            // The order of this list fixes the order of parameters, and so of the class images and
            // region sets in Segment.
            IList<RegionClass> rcs = ias.GetRegionClassList(false, true);

            foreach (RegionClass rc in rcs)
            {
                if (!rc.HasImageChannel)
                {
                    // only supports a one channel classifier
                    continue;
                }

                RegionClassParaSegmentation pl = new RegionClassParaSegmentation();
                parameters.Add(pl);

                pl.RegionClass = rc;
                pl.RegionId = rc.ID;

                pl.ImageChannelName = rc.ImageChannelName;
            }

            // no region

            if (parameters.Count == 0)
            {
                return null;
            }

            foreach (RegionClassParaSegmentation pl in parameters)
            {
                RegionClass rc = pl.RegionClass;

                // A class without MinArea1 gets a minimum area of 0.
                AnalysisParameterMinArea paraMinArea = rc.Parameters["MinArea1"] as AnalysisParameterMinArea;

                pl.MinArea = 0;
                if (paraMinArea != null)
                {
                    pl.MinArea = (int)paraMinArea.Value;
                }

                AnalysisParameterBoolean paraFill = rc.Parameters["Fill1"] as AnalysisParameterBoolean;

                pl.TraceImageMode = TraceImageModes.Default;

                if (paraFill != null)
                {
                    bool b = paraFill.Value;

                    if (b)
                    {
                        // With Fill1 set, level-1 regions are added to the trace result.
                        pl.TraceImageMode |= TraceImageModes.AddLevel1Regions;
                    }
                }
            }

            // Defaults hold when no common parameter overrides them: size 1 leaves smoothing off.
            ret.SmoothSize = 1;
            ret.MustSmooth = false;

            ret.IsHLS = false;

            // ULTRA easy parameter passing for whole  algorithm
            foreach (AnalysisParameterBase para in ias.CommonParameters)
            {
                // Any integer common parameter is taken as the lowpass size, and the last one
                // wins. For example, a value of 3 sets SmoothSize to 3, borderSize to 3 and
                // MustSmooth to true; a value of 1 leaves smoothing off.
                AnalysisParameterInteger paraInt = para as AnalysisParameterInteger;
                if (paraInt != null)
                {
                    ret.SmoothSize = paraInt.Value;
                    borderSize = Math.Max(borderSize, ret.SmoothSize);

                    if (ret.SmoothSize > 1)
                    {
                        ret.MustSmooth = true;
                    }
                }

                AnalysisParameterBoolean paraBool = para as AnalysisParameterBoolean;

                if (paraBool != null)
                {
                    // Any Boolean common parameter is taken as the HLS switch, and the last one
                    // wins.
                    ret.IsHLS = paraBool.Value;
                }

                AnalysisParameterTeachClassifier paraClassifier = para as AnalysisParameterTeachClassifier;

                if (paraClassifier != null)
                {
                    // This ClassifierType string is what the switch in UpdateSegmenter matches
                    // against.
                    ret.ClassifierType = paraClassifier.ClassifierType;                          
                }
            }

            return ret;
        }
        #endregion
    }
}
