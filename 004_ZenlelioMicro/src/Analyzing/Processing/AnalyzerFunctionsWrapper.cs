/*
 * Gives macros one-call entry points for image analysis: segmenting and measuring an image,
 * storing the results in the image, in files or in tables, running whole folders, and labeling
 * regions or contours into an output image. Every analysis overload only picks a mask, a result
 * sink and an AnalyzerModes value, then hands off to one of the private helpers. Each helper
 * checks its inputs, configures an Analyzer or batch function and starts it asynchronously. It
 * then blocks in PostProcessing, which pumps dispatcher events until the function signals
 * completion, and finally rethrows any fault the function recorded. The labeling overloads
 * configure a LabelRegions function and run it directly with Execute.
 */
using System.Windows;
using System;
using System.IO;
using System.Windows.Media.Effects;
using System.Windows.Media;
using System.ServiceModel;
using Zenlelio.Micro;
using CyriTix;
using Zenlelio.Micro.Data;

namespace Zenlelio.Micro.Analyzing.Processing
{
    /// <summary>
    /// Wrapper class around Functions of the Zenlelio.Micro.Analyzing.Processing
    /// group to allow simple function calls from macros.
    /// </summary>
    public class AnalyzerFunctionsWrapper
    {
        /// <summary>
        /// Specifies how region classes are labeled.
        /// </summary>
        public enum LabelClassMode
        {
            RegionClass = 0,
            RegionClassColor = 1,
        }

        /// <summary>
        /// Specifies how unique regions are labeled.
        /// </summary>
        public enum LabelUniqueMode
        {
            /// <summary>
            /// The unique-mode LabelRegions and LabelContours overloads take this value and convert
            /// it through GetLabelRegionsValue before handing it to the LabelRegions function.
            /// </summary>
            RegionID = 0,
            Color = 1,
        }

	  	/// <summary>
		/// Intensity Thresholding 
		/// </summary>
        /// <param name="inputImage">Specifies the input image.</param>
 	    public static void Segment( ImageDocument inputImage)
	    {
            // This upper bound is passed for all three threshold pairs, each with a lower bound of
            // 1. GetAnalysisSetting truncates both bounds to int, so the range becomes 1..65536,
            // just above the largest 16-bit gray value of 65535.
            double max = 65536d;

            // Builds a setting with a single class named "Region", class ID 1 and color red, so
            // the collection class is named "Regions" and gets the dummy ID 2.
            Regions.ImageAnalysisSetting ias = GetAnalysisSetting(inputImage, "Region", 1, 
                System.Windows.Media.Colors.Red, 1, max, 1, max, 1, max);

            // GetAnalysisSetting returns null when the image is null or a region class could not
            // be added; in that case the call does nothing and reports nothing.
            if (ias == null)
                return;

            // Segments only, with no mask; because the sink is Embed, the resulting regions are
            // stored in the input image itself.
            Analyze1(inputImage, null, ias, AnalyzerModes.SegmentOnly);
        }

        /// <summary>
        /// Segmentation. 
        /// </summary>
        /// <param name="inputImage">Specifies the input image.</param>
        /// <param name="ias">Specifies image analysis setting.</param>
	    public static void Segment( ImageDocument inputImage, Regions.ImageAnalysisSetting ias)
	    {
            // Uses the caller's own setting unchanged, without a mask; a null setting or image
            // makes Analyze1 return silently.
            Analyze1(inputImage, null, ias, AnalyzerModes.SegmentOnly);
        }

		/// <summary>
		/// Segmentation using second mask image. 
		/// </summary>
        /// <param name="inputImage">Specifies the input image.</param>
        /// <param name="maskImage">Specifies the mask image.</param>
        /// <param name="ias">Specifies image analysis setting.</param>
        public static void Segment(ImageDocument inputImage, ImageDocument maskImage,
            Regions.ImageAnalysisSetting ias)
        {
            // The mask document is passed through to the Analyzer as its MaskDocument.
            Analyze1(inputImage, maskImage, ias, AnalyzerModes.SegmentOnly);
        }

        /// <summary>
        /// Measurement of regions and objects, stored in a embedded table document.
        /// </summary> 
        /// <param name="inputImage">Specifies the input image.</param>
        /// <param name="ias">Specifies image analysis setting.</param>
        public static void Measure(ImageDocument inputImage, Regions.ImageAnalysisSetting ias)
        {
            // MeasureOnly measures without segmenting again, so the image presumably needs regions
            // from an earlier segmentation; the results are embedded in the image.
            Analyze1(inputImage, null, ias, AnalyzerModes.MeasureOnly);
        }

        /// <summary>
        /// Analysis, stored in a embedded table document.
        /// </summary>
        /// <param name="inputImage">Specifies the input image.</param>
        /// <param name="ias">Specifies image analysis setting.</param>
        public static void Analyze(ImageDocument inputImage, Regions.ImageAnalysisSetting ias)
        {
            // Segments and then measures in one Analyzer run, embedding both the regions and the
            // measurement table in the image.
            Analyze1(inputImage, null, ias, AnalyzerModes.SegmentAndMeasure);
        }

        /// <summary>
        /// Analysis using second mask image. 
        /// </summary>
        /// <param name="inputImage">Specifies the input image.</param>
        /// <param name="maskImage">Specifies the mask image.</param>
        /// <param name="ias">Specifies image analysis setting.</param>
        public static void Analyze(ImageDocument inputImage, ImageDocument maskImage,
            Regions.ImageAnalysisSetting ias)
        {
            // Same as the single-image Analyze, but the mask document is forwarded to the
            // Analyzer.
            Analyze1(inputImage, maskImage, ias, AnalyzerModes.SegmentAndMeasure);
        }


        /// <summary>
        /// Measurement of regions and objects.
        /// </summary> 
        /// <param name="inputImage">Specifies the input image.</param>
        /// <param name="ias">Specifies image analysis setting.</param>
        /// <param name="folderPath">Specifies the output folder to save file(s).</param>
        /// <param name="fileBaseName">Specifies the file base name.</param>
        /// <param name="appendData">Specifies whether append data in the file(s) or override results.</param>
        public static void MeasureToFile(ImageDocument inputImage,
            Regions.ImageAnalysisSetting ias, string folderPath, string fileBaseName, bool appendData)
        {
            // Measures only and writes the results to files under folderPath, named from
            // fileBaseName; appendData decides whether existing results are extended or replaced.
            AnalyzeToFile1(inputImage, null, ias, folderPath, fileBaseName, appendData, AnalyzerModes.MeasureOnly);
        }

        /// <summary>
        /// Analysis.
        /// </summary>
        /// <param name="inputImage">Specifies the input image.</param>
        /// <param name="ias">Specifies image analysis setting.</param>
        /// <param name="folderPath">Specifies the output folder to save file(s).</param>
        /// <param name="fileBaseName">Specifies the file base name.</param>
        /// <param name="appendData">Specifies whether append data in the file(s) or override results.</param>
        public static void AnalyzeToFile(ImageDocument inputImage,
            Regions.ImageAnalysisSetting ias, string folderPath, string fileBaseName, bool appendData)
        {
            // Segments and measures without a mask, sending the results to files instead of
            // embedding them.
            AnalyzeToFile1(inputImage, null, ias, folderPath, fileBaseName, appendData, AnalyzerModes.SegmentAndMeasure);
        }

        /// <summary>
        /// Analysis using second mask image. 
        /// </summary>
        /// <param name="inputImage">Specifies the input image.</param>
        /// <param name="maskImage">Specifies the mask image.</param>
        /// <param name="ias">Specifies image analysis setting.</param>
        /// <param name="folderPath">Specifies the output folder to save file(s).</param>
        /// <param name="fileBaseName">Specifies the file base name.</param>
        /// <param name="appendData">Specifies whether append data in the file(s) or override results.</param>
        public static void AnalyzeToFile(ImageDocument inputImage, ImageDocument maskImage,
            Regions.ImageAnalysisSetting ias, string folderPath, string fileBaseName, bool appendData)
        {
            // File-sink analysis with a mask; the Analyzer receives the folder, base name and
            // append flag unchanged.
            AnalyzeToFile1(inputImage, maskImage, ias, folderPath, fileBaseName, appendData, 
                AnalyzerModes.SegmentAndMeasure);
        }

        /// <summary>
        /// Measurement of regions and objects.
        /// </summary> 
        /// <param name="inputImage">Specifies the input image.</param>
        /// <param name="ias">Specifies image analysis setting.</param>
        /// <param name="tableDocumentCollection">Specifies the output table document.</param>
        /// <param name="appendData">Specifies whether append data in the file(s) or override results.</param>
        public static TableDocumentCollection MeasureToTable(ImageDocument inputImage, Regions.ImageAnalysisSetting ias,
            TableDocumentCollection tableDocumentCollection, bool appendData)
        {
            // Measures only into the given table collection; when it is null, AnalyzeToTable1
            // creates a new one and returns that instead.
            return AnalyzeToTable1(inputImage, null, ias, tableDocumentCollection, appendData, AnalyzerModes.MeasureOnly);
        }

        /// <summary>
        /// Analysis.
        /// </summary>
        /// <param name="inputImage">Specifies the input image.</param>
        /// <param name="maskImage">Specifies the mask image.</param>
        /// <param name="ias">Specifies image analysis setting.</param>
        /// <param name="tableDocumentCollection">Specifies the output table document.</param>
        /// <param name="appendData">Specifies whether append data in the file(s) or override results.</param>
        public static TableDocumentCollection AnalyzeToTable(ImageDocument inputImage, ImageDocument maskImage,
            Regions.ImageAnalysisSetting ias, TableDocumentCollection tableDocumentCollection, 
            bool appendData)
        {
            // Segments and measures with a mask, filling the caller's collection; the returned
            // reference is the caller's collection, or a new one if null was passed.
            return AnalyzeToTable1(inputImage, maskImage, ias, tableDocumentCollection, appendData, 
                AnalyzerModes.SegmentAndMeasure);
        }

        /// <summary>
        /// Analysis.
        /// </summary>
        /// <param name="inputImage">Specifies the input image.</param>
        /// <param name="ias">Specifies image analysis setting.</param>
        /// <param name="tableDocumentCollection">Specifies the output table document.</param>
        /// <param name="appendData">Specifies whether append data in the file(s) or override results.</param>
        public static TableDocumentCollection AnalyzeToTable(ImageDocument inputImage, Regions.ImageAnalysisSetting ias,
            TableDocumentCollection tableDocumentCollection, bool appendData)
        {
            // Same as the masked table overload, but without a mask.
            return AnalyzeToTable1(inputImage, null, ias, tableDocumentCollection, appendData, AnalyzerModes.SegmentAndMeasure);
        }

        /// <summary>
        /// Analysis.
        /// </summary> 
        /// <param name="inputImage">Specifies the input image.</param>
        /// <param name="ias">Specifies image analysis setting.</param>
        public static TableDocumentCollection AnalyzeToTable(ImageDocument inputImage, Regions.ImageAnalysisSetting ias)
        {
            // Passing null and false means a fresh collection is created and returned each time,
            // with no appending.
            return AnalyzeToTable1(inputImage, null, ias, null, false, AnalyzerModes.SegmentAndMeasure);
        }

        /// <summary>
        /// Analysis using second mask image. 
        /// </summary> 
        /// <param name="inputImage">Specifies the input image.</param>
        /// <param name="maskImage">Specifies the mask image.</param>
        /// <param name="ias">Specifies image analysis setting.</param>
        public static TableDocumentCollection AnalyzeToTable(ImageDocument inputImage,
            ImageDocument maskImage, Regions.ImageAnalysisSetting ias)
        {
            // Masked variant of the overload above; it always returns a newly created collection.
            return AnalyzeToTable1(inputImage, maskImage, ias, null, false, AnalyzerModes.SegmentAndMeasure);
        }

        /// <summary>
        /// Analysis.
        /// </summary> 
        /// <param name="imageFolderPath">Specifies the image input folder path.</param> 
        /// <param name="ias">Specifies image analysis setting.</param>
        public static void AnalyzeBatch(Regions.ImageAnalysisSetting ias, string imageFolderPath)
        {
            // Runs the folder-level AnalyzeBatch function over every image found in
            // imageFolderPath, with the given setting.
            AnalyzeBatch1(ias, imageFolderPath, AnalyzerModes.SegmentAndMeasure);
        }

        /// <summary>
        /// Analysis.
        /// </summary> 
        /// <param name="imageFolderPath">Specifies the image input folder path.</param> 
        /// <param name="ias">Specifies image analysis setting.</param>
        /// <param name="dataFolderPath">Specifies the output data folder path.</param>
        /// <param name="dataBaseName">Specifies the file base name.</param>
        /// <param name="appendData">Specifies whether append data in the file(s) or override results.</param>
        public static void AnalyzeToFileBatch(Regions.ImageAnalysisSetting ias, string imageFolderPath, 
            string dataFolderPath, string dataBaseName, bool appendData)
        {
            // Folder-level analysis whose results go to data files in dataFolderPath, named from
            // dataBaseName.
            AnalyzeToFileBatch1(ias, imageFolderPath, dataFolderPath, dataBaseName, appendData,
                AnalyzerModes.SegmentAndMeasure);
        }

        /// <summary>
        /// Labeling region id
        /// </summary> 
        /// <param name="inputImage">Specifies the input image.</param>
        /// <param name="outputImage">Specifies the output image.</param>
        /// <param name="value">Specifies the constant gray value.</param>
        /// <returns>Specifies the image document.</returns>
        public static ImageDocument LabelRegions(ImageDocument inputImage, ImageDocument outputImage, double value)
        {
            // Region kind with a Constant value fills each region with one value; putting the same
            // value into all three channel fields gives the same result for gray and color
            // outputs.
            LabelRegions function = new LabelRegions()
            {
                Input = inputImage,
                Output = outputImage,
                LabelRegionsKind = LabelRegionsKind.Region,
                LabelRegionsValue = LabelRegionsValue.Constant,
                Value = value, ValueG = value, ValueB = value
            };

            // Runs through Execute directly, without the completion polling that the Analyzer
            // helpers use.
            function.Execute();

            // Returns the same output document the caller passed in, which the function wrote
            // into; no new document is created here.
            return outputImage;
        }

        /// <summary>
        /// Labeling region id
        /// </summary> 
        /// <param name="inputImage">Specifies the input image.</param>
        /// <param name="outputImage">Specifies the output image.</param>
        /// <param name="valueRed">Specifies the constant gray value for red channel.</param>
        /// <param name="valueGreen">Specifies the constant gray value for green channel.</param>
        /// <param name="valueBlue">Specifies the constant gray value for blue channel.</param>
        /// <returns>Specifies the image document.</returns>
        public static ImageDocument LabelRegions(ImageDocument inputImage, ImageDocument outputImage, 
            double valueRed, double valueGreen, double valueBlue)
        {
            // Same constant-value region labeling, but each color channel gets its own value, for
            // example 255, 0, 0 for red.
            LabelRegions function = new LabelRegions()
            {
                Input = inputImage,
                Output = outputImage,
                LabelRegionsKind = LabelRegionsKind.Region,
                LabelRegionsValue = LabelRegionsValue.Constant,
                Value = valueRed, ValueG = valueGreen, ValueB = valueBlue
            };

            function.Execute();

            return outputImage;
        }

        /// <summary>
        /// Labeling region id
        /// </summary> 
        /// <param name="inputImage">Specifies the input image.</param>
        /// <param name="outputImage">Specifies the output image.</param>
        /// <param name="color">Specifies the color.</param>
        /// <returns>Specifies the image document.</returns>
        public static ImageDocument LabelRegions(ImageDocument inputImage, ImageDocument outputImage, 
            System.Windows.Media.Color color)
        {
            // ConstantColor takes the WPF color through the Color property instead of the three
            // numeric Value fields.
            LabelRegions function = new LabelRegions()
            {
                Input = inputImage,
                Output = outputImage,
                LabelRegionsKind = LabelRegionsKind.Region,
                LabelRegionsValue = LabelRegionsValue.ConstantColor,
                Color = color
            };

            function.Execute();

            return outputImage;
        }


        /// <summary>
        /// Labeling region id
        /// </summary> 
        /// <param name="inputImage">Specifies the input image.</param>
        /// <param name="outputImage">Specifies the output image.</param>
        /// <param name="mode">Specifies the unique mode.</param>
        /// <returns>Specifies the image document.</returns>
        public static ImageDocument LabelRegions(ImageDocument inputImage, ImageDocument outputImage, LabelUniqueMode mode)
        {
            // This overload assigns properties one by one rather than with an object initializer,
            // because the labeling value must first be computed from mode.
            LabelRegions function = new LabelRegions();
            {
                function.Input = inputImage;
                function.Output = outputImage;
                function.LabelRegionsKind = LabelRegionsKind.Region;
                // The wrapper's LabelUniqueMode is converted into the LabelRegionsValue that the
                // LabelRegions function expects.
                LabelRegionsValue regionsMode = GetLabelRegionsValue(mode);
                function.LabelRegionsValue = regionsMode;
            }

            function.Execute();

            return outputImage;
        }

        /// <summary>
        /// Labeling region id
        /// </summary> 
        /// <param name="inputImage">Specifies the input image.</param>
        /// <param name="outputImage">Specifies the output image.</param>
        /// <param name="ias">Specifies image analysis setting.</param>
        /// <param name="mode">Specifies the class mode.</param>
        /// <returns>Specifies the image document.</returns>
        public static ImageDocument LabelRegions(ImageDocument inputImage, ImageDocument outputImage,
            Regions.ImageAnalysisSetting ias, LabelClassMode mode)
        {
            // Class-based labeling needs the analysis setting, since the function reads the region
            // classes and their colors from it.
            LabelRegions function = new LabelRegions();
            {
                // parameters from imageAnalysisSetting
                function.Input = inputImage;
                function.Output = outputImage;
                function.LabelRegionsKind = LabelRegionsKind.Region;
                // Uses the LabelClassMode overload of GetLabelRegionsValue, which chooses between
                // the class-based labeling values.
                LabelRegionsValue regionsMode = GetLabelRegionsValue(mode);
                function.LabelRegionsValue = regionsMode;
                // Without this setting the class-based modes would have no class definitions to
                // label by.
                function.ImageAnalysisSetting = ias;
            }

            function.Execute();

            return outputImage;
        }

        /// <summary>
        /// Labeling contours
        /// </summary> 
        /// <param name="inputImage">Specifies the input image.</param>
        /// <param name="outputImage">Specifies the output image.</param>
        /// <param name="value">Specifies the constant gray value.</param>
        /// <returns>Specifies the image document.</returns>
        public static ImageDocument LabelContours(ImageDocument inputImage, ImageDocument outputImage, double value)
        {
            // InnerContour draws only the region outlines rather than filling the regions; apart
            // from that it works like LabelRegions with a constant value.
            LabelRegions function = new LabelRegions()
            {
                Input = inputImage,
                Output = outputImage,
                LabelRegionsKind = LabelRegionsKind.InnerContour,
                LabelRegionsValue = LabelRegionsValue.Constant,
                Value = value, ValueG = value, ValueB = value
            };

            function.Execute();

            return outputImage;
        }

        /// <summary>
        /// Labeling contours
        /// </summary> 
        /// <param name="inputImage">Specifies the input image.</param>
        /// <param name="outputImage">Specifies the output image.</param>
        /// <param name="valueRed">Specifies the constant gray value for red channel.</param>
        /// <param name="valueGreen">Specifies the constant gray value for green channel.</param>
        /// <param name="valueBlue">Specifies the constant gray value for blue channel.</param>
        /// <returns>Specifies the image document.</returns>
        public static ImageDocument LabelContours(ImageDocument inputImage, ImageDocument outputImage, 
            double valueRed, double valueGreen, double valueBlue)
        {
            // Contour labeling with a separate constant value for each color channel.
            LabelRegions function = new LabelRegions()
            {
                Input = inputImage,
                Output = outputImage,
                LabelRegionsKind = LabelRegionsKind.InnerContour,
                LabelRegionsValue = LabelRegionsValue.Constant,
                Value = valueRed, ValueG = valueGreen, ValueB = valueBlue
            };

            function.Execute();

            return outputImage;
        }

        /// <summary>
        /// Labeling contours
        /// </summary> 
        /// <param name="inputImage">Specifies the input image.</param>
        /// <param name="outputImage">Specifies the output image.</param>
        /// <param name="color">Specifies the color.</param>
        /// <returns>Specifies the image document.</returns>
        public static ImageDocument LabelContours(ImageDocument inputImage, ImageDocument outputImage, 
            System.Windows.Media.Color color)
        {
            // Contour labeling in a single WPF color given through the Color property.
            LabelRegions function = new LabelRegions()
            {
                Input = inputImage,
                Output = outputImage,
                LabelRegionsKind = LabelRegionsKind.InnerContour,
                LabelRegionsValue = LabelRegionsValue.ConstantColor,
                Color = color
            };

            function.Execute();

            return outputImage;
        }

        /// <summary>
        /// Labeling contours
        /// </summary> 
        /// <param name="inputImage">Specifies the input image.</param>
        /// <param name="outputImage">Specifies the output image.</param>
        /// <param name="mode">Specifies the unique mode.</param>
        /// <returns>Specifies the image document.</returns>
        public static ImageDocument LabelContours(ImageDocument inputImage, ImageDocument outputImage, LabelUniqueMode mode)
        {
            LabelRegions function = new LabelRegions();
            {
                function.Input = inputImage;
                function.Output = outputImage;
                // Contour counterpart of the unique-mode LabelRegions overload; only the kind
                // differs.
                function.LabelRegionsKind = LabelRegionsKind.InnerContour;
                LabelRegionsValue regionsMode = GetLabelRegionsValue(mode);
                function.LabelRegionsValue = regionsMode;
            }

            function.Execute();

            return outputImage;
        }

        /// <summary>
        /// Labeling contours
        /// </summary> 
        /// <param name="inputImage">Specifies the input image.</param>
        /// <param name="outputImage">Specifies the output image.</param>
        /// <param name="ias">Specifies image analysis setting.</param>
        /// <param name="mode">Specifies the class mode.</param>
        /// <returns>Specifies the image document.</returns>
        public static ImageDocument LabelContours(ImageDocument inputImage, ImageDocument outputImage,
            Regions.ImageAnalysisSetting ias, LabelClassMode mode)
        {
            LabelRegions function = new LabelRegions();
            {
                // parameters from imageAnalysisSetting
                function.Input = inputImage;
                function.Output = outputImage;
                // Contour counterpart of the class-based LabelRegions overload; it reads its
                // classes from ias.
                function.LabelRegionsKind = LabelRegionsKind.InnerContour;
                LabelRegionsValue regionsMode = GetLabelRegionsValue(mode);
                function.LabelRegionsValue = regionsMode;
                function.ImageAnalysisSetting = ias;
            }

            function.Execute();

            return outputImage;
        }
        
        //---------------------------------------------------------
        private static void Analyze1(ImageDocument inputImage, ImageDocument maskImage, 
            Regions.ImageAnalysisSetting ias, AnalyzerModes mode)
        {
            // Without the image analysis license the call returns silently, so macros see no error
            // and get no result.
            if (!ZENLicensor.Instance.IsEnabledImageAnalysis)
                return;

            // A missing setting or input image is also a silent no-op rather than an exception.
            if (ias == null || inputImage == null)
                return;

            try
            {
                Analyzer function = new Analyzer();
                function.Input = inputImage;
                function.MaskDocument = maskImage;
                function.ImageAnalysisSetting = ias;
                function.AnalyzerMode = mode;
                // Embed stores the results in the input image document, not in files or tables.
                function.AnalyzerResultSinkType = AnalyzerResultSinkType.Embed;

                bool useAsync = true;
                if (useAsync)
                {
                    // ExecuteAsync starts the work and returns; PostProcessing then blocks until
                    // completion, so the fault check below sees the final state.
                    function.ExecuteAsync();
                    PostProcessing(function);
                }
                else
                    function.Execute();

                // Turns any failure the Analyzer recorded during its run into an exception for the
                // macro, tagged with this helper's name.
                Micro.Processing.ProcessingExceptionHelper.ThrowIfFaulted("Analyze1", function);
            }
            catch (Exception excp)
            {
                throw excp;
            }
        }

        /// <summary>
        /// Runs one Analyzer with the File sink; the folder, base name and append flag pass
        /// straight through to it.
        /// </summary>
        private static void AnalyzeToFile1(ImageDocument inputImage, ImageDocument maskImage,
            Regions.ImageAnalysisSetting ias, string folderPath, string fileBaseName, 
            bool appendData, AnalyzerModes mode)
        {
            if (!ZENLicensor.Instance.IsEnabledImageAnalysis)
                return;

            if (ias == null || inputImage == null)
                return;

            try
            {
                Analyzer function = new Analyzer();
                function.Input = inputImage;
                function.MaskDocument = maskImage;
                function.ImageAnalysisSetting = ias;
                function.AnalyzerMode = mode;
                // File sink: the Analyzer writes its results under FolderPath, and AppendData
                // decides whether to extend or overwrite existing results.
                function.AnalyzerResultSinkType = AnalyzerResultSinkType.File;
                function.FolderPath = folderPath;
                function.FileBaseName = fileBaseName;
                function.AppendData = appendData;

                bool useAsync = true;
                if (useAsync)
                {
                    function.ExecuteAsync();
                    PostProcessing(function);
                }
                else
                    function.Execute();

                // Rethrows a recorded failure only after PostProcessing has waited for completion.
                Micro.Processing.ProcessingExceptionHelper.ThrowIfFaulted("AnalyzeToFile1", function); 
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Runs one Analyzer with the Table sink and returns the collection it filled, which is
        /// never null.
        /// </summary>
        private static TableDocumentCollection AnalyzeToTable1(ImageDocument inputImage, ImageDocument maskImage,
            Regions.ImageAnalysisSetting ias, TableDocumentCollection tableDocumentCollection, bool appendData, AnalyzerModes mode)
        {
            // Creating the collection here guarantees the return value is never null, even for
            // null input.
            if (tableDocumentCollection == null)
                tableDocumentCollection = new TableDocumentCollection();

            // With a null setting or image, the collection is returned untouched, so it is empty
            // if it was just created above.
            if (ias == null || inputImage == null)
                return tableDocumentCollection;

            try
            {
                Analyzer function = new Analyzer();
                function.Input = inputImage;
                function.MaskDocument = maskImage;
                function.ImageAnalysisSetting = ias;
                function.AnalyzerMode = mode;     
                function.AnalyzerResultSinkType = AnalyzerResultSinkType.Table;
                // The Analyzer fills this same collection instance, which is why returning it
                // afterwards gives the caller the results.
                function.TableDocumentCollection = tableDocumentCollection; 
                function.AppendData = appendData;

                bool useAsync = true;
                if (useAsync)
                {
                    function.ExecuteAsync();
                    PostProcessing(function);
                }
                else
                    function.Execute();

                Micro.Processing.ProcessingExceptionHelper.ThrowIfFaulted("AnalyzeToTable1", function);
            }
            catch (Exception)
            {
                throw;
            }

            // Returns the collection that was filled, or the caller's own instance when one was
            // passed in.
            return tableDocumentCollection;
        }

        /// <summary>
        /// Wraps the AnalyzeBatch function, which takes only the image folder, the setting and the
        /// mode.
        /// </summary>
        private static void AnalyzeBatch1(Regions.ImageAnalysisSetting ias, string imageFolder, AnalyzerModes mode)
        {
            if (!ZENLicensor.Instance.IsEnabledImageAnalysis)
                return;

            try
            {
                AnalyzeBatch function = new AnalyzeBatch();
                function.ImageFolder = imageFolder;
                function.ImageAnalysisSetting = ias;
                function.AnalyzerMode = mode;

                // Like the single-image helpers, this starts asynchronously and polls for
                // completion, so the macro waits until the whole folder is done.
                bool useAsync = true;
                if (useAsync)
                {
                    function.ExecuteAsync();
                    PostProcessing(function);
                }
                else
                    function.Execute();

                Micro.Processing.ProcessingExceptionHelper.ThrowIfFaulted("AnalyzeToFileBatch1", function);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Wraps AnalyzeToFileBatch, which also needs the data folder, the base name and the append
        /// flag.
        /// </summary>
        private static void AnalyzeToFileBatch1(Regions.ImageAnalysisSetting ias, string imageFolder, string dataFolder,
            string baseName, bool appendData, AnalyzerModes mode)
        {
            if (!ZENLicensor.Instance.IsEnabledImageAnalysis)
                return;

            try
            {
                AnalyzeToFileBatch function = new AnalyzeToFileBatch();
                function.ImageFolder = imageFolder;
                function.ImageAnalysisSetting = ias;
                // Results for the whole folder go to files in dataFolder, named from baseName.
                function.DataFolder = dataFolder;
                function.BaseName = baseName;
                function.AppendData = appendData;
                function.AnalyzerMode = mode;

                bool useAsync = true;
                if (useAsync)
                {
                    function.ExecuteAsync();
                    PostProcessing(function);
                }
                else
                    function.Execute();

                Micro.Processing.ProcessingExceptionHelper.ThrowIfFaulted("AnalyzeToFileBatch1", function);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Maps the public LabelUniqueMode onto the LabelRegionsValue members the LabelRegions
        /// function understands.
        /// </summary>
        private static LabelRegionsValue GetLabelRegionsValue(LabelUniqueMode mode)
        {
            LabelRegionsValue value = LabelRegionsValue.Unique;
            if (mode == LabelUniqueMode.Color)
                value = LabelRegionsValue.UniqueColor;

            return value;
        }

        /// <summary>
        /// Maps the public LabelClassMode onto the class-based LabelRegionsValue members.
        /// </summary>
        private static LabelRegionsValue GetLabelRegionsValue(LabelClassMode mode)
        {
            LabelRegionsValue value = LabelRegionsValue.Class;
            if (mode == LabelClassMode.RegionClassColor)
                value = LabelRegionsValue.ClassColor;

            return value;
        }

       

        /// <summary>
        /// Builds a complete analysis setting for plain threshold segmentation: a whole-image
        /// frame, a Collection class, a Single class tied to the image's first channel, and one
        /// histogram threshold parameter. It returns null when the image is null or a class cannot
        /// be added.
        /// </summary>
        private static Regions.ImageAnalysisSetting GetAnalysisSetting(ImageDocument image, string className, int classID,
            System.Windows.Media.Color color, double thresholdLower1, double thresholdUpper1, 
            double thresholdLower2, double thresholdUpper2,
            double thresholdLower3, double thresholdUpper3)
        {
            if (image == null)
                return null;

            Regions.ImageAnalysisSetting ias = new Regions.ImageAnalysisSetting();
            if (ias == null)
                return null;

            // setup ROI to whole image
            Int32Rect roi = new Int32Rect(0, 0, image.Bounds.SizeX, image.Bounds.SizeY);
            // The frame starts at 0,0 and spans the full image, e.g. 1024 by 768, so the whole
            // image is measured.
            ias.MeasureFrame.Roi = roi;

            // define channel name as first channel name
            string firstChannelName = Regions.ImageAnalysisSettingHelper.GetFirstChannelName(image);

            // A null or empty name falls back to "Class1".
            if (String.IsNullOrEmpty(className))
                className = "Class1"; // default

            // The collection class is named by appending "s", e.g. "Region" becomes "Regions".
            string classNameSingle = className + "s";

            // IDs below 1 are replaced by 2, e.g. 0 or -3 both become 2.
            classID = classID >= 1 ? classID : 2;   // set defaylt value as 2
            // The collection class needs an ID different from the single class: classID 1 gives 1
            // + 1 = 2, while any other ID, e.g. 2 or 5, gives 1.
            int dummyClassID = classID == 1 ? classID + 1 : 1; // the dummy class ID must be different fom class

            // The collection class is added first, with the dummy ID and the same color as the
            // single class.
            Regions.RegionClass regionDummyClass = ias.AddRegionClass(classNameSingle, dummyClassID, color);
            if (regionDummyClass == null)
                return null;

            regionDummyClass.RegionClassType = Regions.RegionClassType.Collection;

            // The single class is added with the collection name as its first argument, together
            // with its own name and ID.
            Regions.RegionClass regionClass = ias.AddRegionClass(classNameSingle, className, classID, color);
            if (regionClass == null)
                return null;

            regionClass.RegionClassType = Regions.RegionClassType.Single;
            // The threshold is applied to the first channel of the image, whatever that channel is
            // called.
            regionClass.ImageChannelName = firstChannelName;

            // defines a simple gray channel threshold filter
            Analyzing.Parameters.AnalysisParameterThresholdHistogram parameter =
                new Analyzing.Parameters.AnalysisParameterThresholdHistogram("ThresholdHistogram1");

            // The casts truncate toward zero, e.g. 1.9 becomes 1 and 65536d becomes 65536.
            parameter.ValueLower1 = (int)thresholdLower1; 
            parameter.ValueUpper1 = (int)thresholdUpper1;
            parameter.ValueLower2 = (int)thresholdLower2; 
            parameter.ValueUpper2 = (int)thresholdUpper2;
            parameter.ValueLower3 = (int)thresholdLower3;
            parameter.ValueUpper3 = (int)thresholdUpper3;

            // The threshold parameter is attached to the single class only; the collection class
            // gets no parameters.
            regionClass.Parameters.Add(parameter);

            return ias;
        }

        /// <summary>
        /// Blocks the caller until the function finishes while keeping the dispatcher running, so
        /// the WPF UI stays responsive during long analyses.
        /// </summary>
        private static void PostProcessing(FunctionBase function)
        {
            // Waits at most 10 ms per loop; each time the handle is not yet signaled, DoEvents
            // processes pending dispatcher messages before the next wait.
            while (!((IGetJobHandles)function).GetIsCompleteHandle().WaitOne(10))
                Zenlelio.Micro.Utilities.DispatcherHelper.DoEvents();
        }
    }
}
