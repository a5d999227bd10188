/*
 * Turns an image document into files ImageJ can open, writes an ImageJ macro around the user's
 * routine, runs it and reads the saved result back. Process drives the main path. ConvertForImageJ
 * picks a format and writes the temporary input files, then the Append helpers add open
 * statements, the script or a run command, and a saveAs statement to one macro text.
 * ImageJProcessCaller runs that macro and WaitForImageAndLoad opens the result. The Retrieve
 * methods take a second path: they ask ImageJ to save its current image, then load it through
 * WaitAndLoad. Every waiting step polls through the CheckCancel action, and Process, WaitAndLoad
 * and the Retrieve methods call it without a null check, so Validate must pass before any of them
 * runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

using Zenlelio.Micro;
using CyriTix;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Utilities;
using Localizer = Zenlelio.Micro.Localizer;
using Zenlelio.Micro.ImageJPlugin;
using Zenlelio.Micro.ImageJPlugin._Core;

namespace Zenlelio.Micro.Extensions.ImageJ
{
    /// <summary>
    /// Executes a routine (macro/module) in <c>ImageJ</c> passing to it, possibly, an image.
    /// </summary>
    public abstract class ImageJRoutineBase : IXPersistable, IGetProgressInfo
    {
        /// <summary>
        /// Both backing fields stay null until a value is assigned. While null, the matching
        /// property returns the extension-wide default from ImageJExtensionBase, read again on
        /// every access, so a change to that default reaches every routine whose own value was
        /// never set.
        /// </summary>
        private ImagejConversionStrategy? conversionStrategy;
        private ImagejPreferredFormat? preferredFormat;

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageJRoutineBase" /> class.
        /// </summary>
        protected ImageJRoutineBase()
        {
            HasInput = HasOutput = false;
        }

        /// <summary>
        /// Gets or sets the path of the file containing the macro.
        /// </summary>
        /// <value>
        /// The full path of the file (macro, .class or .jar).
        /// </value>
        public string FilePath { get; set; }

        /// <summary>
        /// Gets or sets the command to be executed.
        /// </summary>
        /// <value>
        /// The name of the command.
        /// </value>
        public string Command { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the image given as input has to be passed to the ImageJ routine.
        /// </summary>
        /// <value>
        /// <c>true</c> if an image has to be passed to the routine; otherwise, <c>false</c>.
        /// </value>
        [DefaultValue(false)]
        public bool HasInput { get; set; }

        /// <summary>
        /// Gets or sets whether the routine outputs an image.
        /// </summary>
        /// <value>
        /// a value indicating whether the routine outputs an image.
        /// </value>
        [DefaultValue(false)]
        public bool HasOutput { get; set; }

        /// <summary>
        /// Gets or sets the type conversion strategy: to ImagJ ome.tiff or to czi or follow ImageJ.
        /// </summary>
        /// <value>
        /// The image JMacro type.
        /// </value>
        [DefaultValue(ImagejConversionStrategy.Automatic)]
        public ImagejConversionStrategy ConversionStrategy
        {
            get
            {
                if (conversionStrategy.HasValue)
                {
                    return conversionStrategy.Value;
                }
                else
                {
                    return ImageJExtensionBase.DefaultConversionStrategy;
                }
            }
            set
            {
                conversionStrategy = value;
            }
        }

        /// <summary>
        /// Gets or sets the preferred format that will be sent to ImageJ
        /// </summary>
        /// <value>
        /// The type of the image J macro.
        /// </value>
        [DefaultValue(ImagejPreferredFormat.Automatic)]
        public ImagejPreferredFormat PreferredFormat
        {
            get
            {
                if (preferredFormat.HasValue)
                {
                    return preferredFormat.Value;
                }
                else
                {
                    return ImageJExtensionBase.DefaultPreferredFormat;
                }
            }
            set
            {
                preferredFormat = value;
            }
        }

        /// <summary>
        /// Gets or sets the current progress message
        /// </summary>
        protected string ProgressMessage { get; set; }

        /// <summary>
        /// Action that should be called regularly by processing for long operation to allow cancellation.
        /// </summary>
        internal Action CheckCancel { get; set; }

        /// <summary>
        /// Processes the image in ImageJ.
        /// </summary>
        protected abstract void ProcessImageInImageJ();

        /// <summary>
        /// Returns the progress information for an ImageJ procedure
        /// </summary>
        /// <returns>The description of the progress</returns>
        public virtual ProgressInfo GetProgressInfo()
        {
            // The value passed is NaN, so the progress carries no fraction, only the message that
            // Process updates before each stage.
            return new ProgressInfo(double.NaN, ProgressMessage);
        }

        /// <summary>
        /// Loads the parameters for a xml storage.
        /// </summary>
        /// <param name="st">The xml stored parameters.</param>
        /// <exception cref="System.ArgumentNullException">if st is null</exception>
        public virtual void LoadFromXml(IXStorage st)
        {
            if (st == null)
            {
                throw new ArgumentNullException("st");
            }

            // Each absent element falls back: both flags to false, FilePath and Command to null.
            HasInput = st.GetElementValue<bool>("HasInput", false);
            HasOutput = st.GetElementValue<bool>("HasOutput", false);
            FilePath = st.GetElementValue<string>("FilePath", null);
            Command = st.GetElementValue<string>("Command", null);
            // The enums are read as strings. An absent element yields an empty string, which
            // GetEnumFromString receives with Automatic as its fallback. Because these setters
            // always assign, a loaded routine holds an explicit value from then on and no longer
            // follows the extension default.
            ConversionStrategy = PropertyConverter.GetEnumFromString(st.GetElementValue("ConversionStrategy", string.Empty), ImagejConversionStrategy.Automatic);
            PreferredFormat = PropertyConverter.GetEnumFromString(st.GetElementValue("PreferredFormat", string.Empty), ImagejPreferredFormat.Automatic);
        }

        /// <summary>
        /// Saves the current parameters to the xml stored given as input.
        /// </summary>
        /// <param name="st">The xml storage where the parameters are saved.</param>
        /// <exception cref="System.ArgumentNullException">if st is null</exception>
        public virtual void SaveToXml(IXStorage st)
        {
            if (st == null)
            {
                throw new ArgumentNullException("st");
            }

            st.SetElementValue("HasInput", HasInput);
            st.SetElementValue("HasOutput", HasOutput);
            st.SetElementValue("FilePath", FilePath);
            st.SetElementValue("Command", Command);
            // The properties are written, not the backing fields. A routine that was following the
            // extension default therefore saves that default's current value and is pinned to it
            // when loaded again.
            st.SetElementValue("ConversionStrategy", ConversionStrategy);
            st.SetElementValue("PreferredFormat", PreferredFormat);
        }

        /// <summary>
        /// Returns the path ImageJ should open for an image kept in its own format. That is the
        /// file on disk when the document is unchanged, otherwise whatever AskUserForSave returns
        /// after the user is asked to save the edits.
        /// </summary>
        private string SaveIfModified(ImageDocument input)
        {
            if (input.IsModified)
            {
                return ImageJUtils.AskUserForSave(input);
            }
            else
            {
                return input.FileInfo.FullName;
            }
        }

        /// <summary>
        /// Images that Is16BitRgb flags are converted with ChangePixelType into a new temporary
        /// .czi document. Everything else goes through SaveAsNewType, where forceConversion decides
        /// whether an image already named .czi is rewritten or passed by its own path.
        /// </summary>
        private List<string> SaveAsCzi(ImageDocument image, bool forceConversion)
        {
            var extension = Path.GetExtension(image.Name);
            //ImageJ does not currently supports 16bits RGB tiff images.
            if (ImageJUtils.Is16BitRgb(image))
            {
                var tempInput = ImageJUtils.GetTempName(".czi", image);
                var scaled = new ImageDocument() { Name = tempInput };
                ImageDocument intermediate = null;
                if (ImageJExtensionBase.EnableShift)
                {
                    //if the image is 16 bit but it is not filling it fully, shift the bits to the highest part wkrather then rescaling
                    if (image.PixelType == PixelType.Gray16)
                    {
                        var info = image.Metadata.Information.Image;
                        var bits = info.ComponentBitCount;
                        var shift = 16 - bits;
                        if (shift > 0)
                        {
                            intermediate = new ImageDocument();
                            // For 12 bits of data, shift is 16 - 12 = 4 and the operand 2 << 3 is
                            // 16, so every value is multiplied by 2^4, which moves the data into
                            // the top bits. The shift > 0 test keeps the shift count in 2 <<
                            // (shift - 1) from going negative when the data already fills 16 bits.
                            var mult = new MultiplyConstant() { Input = image, Output = intermediate, Operand = (2 << (shift - 1)) };
                            mult.Execute();
                        }
                    }
                }

                // Converts the multiplied copy when one was made, otherwise the original; the
                // target type comes from ConvertTargetPixelType of the original pixel type.
                var saveCzi = new ChangePixelType()
                {
                    Input = intermediate ?? image,
                    Output = scaled,
                    PixelType = ImageJUtils.ConvertTargetPixelType(image.PixelType)
                };

                saveCzi.Execute();
                // The converted document is saved under the temporary name with the default
                // options and registered as a temporary file, and that single path is returned.
                scaled.Save(tempInput, ImageJUtils.DefaultSaveOptions);
                ImageJUtils.AddTmpFile(tempInput);
                return ImageJUtils.MakeList(tempInput);
            }

            return SaveAsNewType(image, ".czi", ImageJUtils.DefaultSaveOptions, forceConversion);
        }

        private List<string> SaveAsOmeTiff(ImageDocument image)
        {
            var extension = Path.GetExtension(image.Name);

            // The comparison is exact and case-sensitive, so a name ending in ".TIF" is not
            // treated as native and gets exported like any other format.
            if (extension == ".tiff" || extension == ".tif")
            {
                //Native format, no conversion needed
                return ImageJUtils.MakeList(SaveIfModified(image));
            }

            ImageDocument transform = null;
            //ImageJ does not correctly display some 12 bit tiff images. Pass them to ImageJ
            if (ImageJExtensionBase.EnableShift)
            {
                //if the image is 16 bit but it is not filling it fully, shift the bits to the highest part wkrather then rescaling
                if (image.PixelType == PixelType.Gray16)
                {
                    var info = image.Metadata.Information.Image;
                    var bits = info.ComponentBitCount;
                    var shift = 16 - bits;
                    if (shift > 0)
                    {
                        transform = new ImageDocument();
                        // Same bit shift as in SaveAsCzi; the multiplied copy, not the original,
                        // is handed to the exporter.
                        var mult = new MultiplyConstant() { Input = image, Output = transform, Operand = (2 << (shift - 1)) };
                        mult.Execute();
                    }
                }
            }

            var tempInput = ImageJUtils.GetTempName(".ome.tiff", image);
            var destinationFolder = Path.GetDirectoryName(tempInput);
            // Strips two extensions to get the exporter prefix: a temporary name ending in
            // "name.ome.tiff" becomes "name.ome" and then "name".
            var expectedFile = Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(tempInput));

            var saveOmeTiff = new OmeTiffExport()
             {
                 Input = transform ?? image
             };
            //TIFF format is old and not supporting >4Gb files
            saveOmeTiff.OmeTiffExportSettings.UseBIGTiffFormat = true;
            saveOmeTiff.OmeTiffExportSettings.DestinationFolder = destinationFolder;
            saveOmeTiff.OmeTiffExportSettings.Prefix = expectedFile;

            saveOmeTiff.Execute();
            // A faulted export is turned into an exception here, before the folder is scanned.
            ProcessingExceptionHelper.ThrowIfFaulted(typeof(ImageJUtils), saveOmeTiff);
            // The exporter may write several files from one prefix, so every "prefix*.ome.tiff" in
            // the folder is collected. An empty result reaches Process as an empty list, which it
            // treats as an abandoned operation, returning null.
            var detectionResults = Directory.EnumerateFiles(destinationFolder, expectedFile + "*.ome.tiff").ToList();
            ImageJUtils.AddTmpFiles(detectionResults);
            return detectionResults;
        }

        private List<string> SearchOmeTifOutput(string folder, string basename)
        {
            var output = new List<string>();
            //if there is an associated .XML to the saved TIFF, search for the file
            var detectionResults = Directory.EnumerateDirectories(folder, basename + "tiff_files").ToList();
            if (detectionResults.Count > 0)
            {
                output.AddRange(detectionResults);
            }

            return null;
        }

        /// <summary>
        /// Saves the image under a temporary name with the given extension and options. The
        /// exception is an image that already has that extension while force is false: its own path
        /// is used through SaveIfModified instead. GetExtension returns only the last extension,
        /// case-sensitively, so a name ending in ".ome.tiff" counts as ".tiff".
        /// </summary>
        private List<string> SaveAsNewType(ImageDocument image, string extension, ImageSavingOptions options, bool force)
        {
            var currExtension = Path.GetExtension(image.Name);

            if (currExtension == extension && !force)
            {
                //Native format, no conversion needed
                return ImageJUtils.MakeList(SaveIfModified(image));
            }

            var tempInput = ImageJUtils.GetTempName(extension, image);
            ImageJUtils.AddTmpFile(tempInput);
            image.Save(tempInput, options);
            return ImageJUtils.DetectGeneratedFiles(tempInput);
        }

        /// <summary>
        /// Returns the file paths ImageJ should open, chosen by strategy first and preferred format
        /// second.
        /// </summary>
        private List<string> ConvertForImageJ(ImageDocument image, ImagejConversionStrategy strategy, ImagejPreferredFormat preferred)
        {
            switch (strategy)
            {
                case ImagejConversionStrategy.Always:
                    {
                        if (preferred == ImagejPreferredFormat.Automatic)
                        {
                            // Always with no preferred format is handled exactly as Automatic, so
                            // in that case no rewrite is forced.
                            return ConvertForImageJ(image, ImagejConversionStrategy.Automatic, preferred);
                        }

                        switch (preferred)
                        {
                            case ImagejPreferredFormat.Czi:
                                return SaveAsCzi(image, true);
                            case ImagejPreferredFormat.OmeTiff:
                                return SaveAsOmeTiff(image);
                            case ImagejPreferredFormat.Tiff:
                                // Both TIFF choices pass force as false, so an image already named
                                // ".tiff" is handed over unchanged even under Always. The burn-in
                                // options of the display-mapping variant only apply when a new
                                // file is written.
                                return SaveAsNewType(image, ".tiff", ImageJUtils.DefaultSaveOptions, false);
                            case ImagejPreferredFormat.TiffWithDisplayMapping:
                                return SaveAsNewType(image, ".tiff", ImageJUtils.BurnInSaveOptions, false);
                            case ImagejPreferredFormat.Automatic:
                            default:
                                throw new ArgumentOutOfRangeException("preferred");
                        }
                    }

                case ImagejConversionStrategy.Keep:
                    //expect a tiff
                    return ImageJUtils.MakeList(SaveIfModified(image));

                case ImagejConversionStrategy.Automatic:
                    //ImageJ is improving support for CZI, however, RGB and 3D still goes through OME-TIF
                    if (ImageJUtils.IsRgbOrFloat(image) && image.Bounds.Dimensionality > 1)
                    {
                        // For example, an RGB image with Dimensionality 2 takes this OME-TIFF
                        // path. A gray image of any dimensionality, or an RGB image with
                        // Dimensionality 1, goes to SaveAsCzi without a forced rewrite, so an
                        // unmodified .czi is passed by its own path.
                        return SaveAsOmeTiff(image);
                    }
                    else
                    {
                        return SaveAsCzi(image, false);
                    }

                default:
                    throw new ArgumentOutOfRangeException("strategy");
            }
        }

        /// <summary>
        /// Processes the specified input image.
        /// </summary>
        /// <param name="input">The input image.</param>
        /// <returns>The modified image</returns>
        public virtual ImageDocument Process(ImageDocument input)
        {
            // Temporary files from the previous call are cleared before this call creates new
            // ones.
            ImageJUtils.CleanupTmpFiles();
            ImageDocument output;

            // define file names for input and output images
            string tempOutputName = string.Empty;

            //build process as a macro command list that consists of 4 parts
            //1. expanded macro file with some added comments for debugging. Here protected ampersands and backslashes
            var preamble = new StringBuilder().AppendLine("// ZEN plugin for ImageJ wrapper ");

            if (HasInput)
            {
                //Step 2. Definition of the image to process. Inssert an open command to load the temporary file created from he ZEN image
                CheckCancel();
                // The progress text is set before each stage, so GetProgressInfo reports the
                // current stage.
                ProgressMessage = Localizer.Instance.GetString("ImageJ_ProgressSendingImage", "Sending input image to ImageJ...");
                var candidatesFiles = ConvertForImageJ(input, ConversionStrategy, PreferredFormat);
                if (candidatesFiles.Count == 0)
                { //operation abandonned by user
                    return null;
                }

                // The files must exist and be unlocked by their writer before their paths go into
                // open statements; both waits poll CheckCancel.
                ImageJUtils.WaitFileExist(CheckCancel, candidatesFiles);
                ImageJUtils.WaitForUnlock(candidatesFiles, CheckCancel);
                AppendReadImage(preamble, candidatesFiles);
            }

            CheckCancel();
            ProgressMessage = Localizer.Instance.GetString("ImageJ_ProgressInvokingImageJProcedure", "Processing...");
            // A blank FilePath adds nothing, so the macro then only opens the input and, with
            // HasOutput, saves ImageJ's active image.
            if (!string.IsNullOrWhiteSpace(FilePath))
            {
                //Step 3. Append the content of the user script.
                //Allow importing java class and ImageJ jar aside from simple macro scripts
                if (Path.GetExtension(FilePath) == ".class")
                {
                    // For .class and .jar files the file itself is not read. Only a run statement
                    // built from Command is added, so Command must hold the ImageJ command to run.
                    // The extension test is case-sensitive.
                    AppendCommandCall(preamble);
                }
                else if (Path.GetExtension(FilePath) == ".jar")
                {
                    AppendCommandCall(preamble);
                }
                else
                {
                    // Any other extension is copied in as macro text.
                    AppendToMacroFromFile(preamble, FilePath);
                }
            }

            if (HasOutput)
            {
                //Step 4. Save ImageJ output image in a 16bit scaled tiff image, so no loss of data occurs according to
                //ImageJ documentation
                var sourceName = input != null ? input.Name : ImageJUtils.GetTempName(".tif");
                // For example, an input named "cells.czi" gives the base name "cellsOut" for a
                // temporary .tif. With no input document, the base comes from a fresh temporary
                // .tif name.
                tempOutputName = ImageJUtils.GetTempName(".tif", Path.GetFileNameWithoutExtension(sourceName) + "Out");
                AppendSaveOutput(preamble, tempOutputName);
            }

            //Run the script by calling imagej/fiji
            string tempMacroName = ImageJProcessCaller.CreateMacroFile(preamble.ToString());

            ImageJProcessCaller.ExecuteMacro(tempMacroName, "-macro");
            CheckCancel();

            //Retrieve output image
            Thread.Sleep(200);

            CheckCancel();
            // When HasOutput is false, the same input instance the caller passed in is returned.
            if (HasOutput && !string.IsNullOrWhiteSpace(tempOutputName))
            {
                ProgressMessage = Localizer.Instance.GetString("ImageJ_ProgressRetrievingImage", "Retrieving output image from ImageJ...");
                output = WaitForImageAndLoad(CheckCancel, ImageJUtils.MakeList(tempOutputName));
            }
            else
            {//if there is not output, there is no need to retrieve it back from ImageJ, return the input.
                output = input;
            }

            return output;
        }

        /// <summary>
        /// Waits for a candidate file to appear, then opens the first one that exists into a new
        /// document. If none appears, it throws ImageProcessingParameterException listing all
        /// candidates, joined by commas.
        /// </summary>
        private ImageDocument WaitForImageAndLoad(Action check, List<string> candidateFiles)
        {
            var loadedIMage = new ImageDocument();

            if (ImageJUtils.WaitFileExist(check, candidateFiles))
            {
                //The operation always produces a file with the given name only...
                foreach (var file in candidateFiles)
                {
                    if (File.Exists(file))
                    {
                        // This unlock wait receives no cancel action, unlike the existence wait
                        // before it.
                        ImageJUtils.WaitForUnlock(candidateFiles, null);
                        loadedIMage.Open(file);
                        return loadedIMage;
                    }
                }
            }

            //files not found
            string files = string.Join(",", candidateFiles);
            var message = Localizer.Instance.GetStringFormat("File0NotFound", "output image(s) not found: {0}", files);
            throw new ImageProcessingParameterException(
                 "return paramater on the function call",
                 this.GetType().Name,
                 message);
        }

        /// <summary>
        /// Adds one open statement per path, skipping paths that end in ".xml" or ".tiff_files".
        /// </summary>
        private void AppendReadImage(StringBuilder text, List<string> imageNames)
        {
            foreach (string currImage in imageNames)
            {
                if (!currImage.EndsWith(".xml") && !currImage.EndsWith(".tiff_files"))
                {
                    // Backslashes are doubled because the macro language reads a backslash in a
                    // string literal as an escape; "C:\tmp\a.czi" becomes "C:\\tmp\\a.czi".
                    var nImageName = currImage.Replace("\\", "\\\\");
                    text.AppendLine(Environment.NewLine);
                    //insert an open statement
                    text.AppendFormat("\nopen(\"{0}\");\n", nImageName);
                }
            }

            text.AppendLine(Environment.NewLine);
        }

        private void AppendSaveOutput(StringBuilder text, string filename)
        {
            //store always on tiff format
            text.AppendLine(Environment.NewLine);
            // Adds one saveAs statement that writes ImageJ's active image as TIFF to filename,
            // with backslashes doubled as in AppendReadImage.
            string saveStatement = string.Format("\tsaveAs(\"Tiff\", \"{0}\");", filename.Replace("\\", "\\\\"));
            text.Append(saveStatement);
        }

        /// <summary>
        /// Copies the macro file line by line and ends with a lone ";" so its last statement is
        /// closed before any saveAs that follows. A missing file adds nothing and raises no error.
        /// </summary>
        private void AppendToMacroFromFile(StringBuilder text, string filename)
        {
            if (File.Exists(filename))
            {
                StreamReader tStreamRdr = new StreamReader(filename);
                while (!tStreamRdr.EndOfStream)
                {
                    string macroLine = tStreamRdr.ReadLine();
                    text.AppendLine(macroLine);
                }

                text.AppendLine(";");
                tStreamRdr.Close();
            }
        }

        private void AppendCommandCall(StringBuilder text)
        {
            // Command is inserted as written, so ImageJ runs the command with exactly that name.
            text.AppendLine("run(\"" + Command + "\")");
        }

        /// <inheritdoc /> 
        public virtual void Validate()
        {
            // Process, the Retrieve methods and WaitAndLoad invoke CheckCancel directly, so a
            // missing action is rejected here.
            if (CheckCancel == null)
            {
                throw ProcessingExceptionHelper.MissingParameter(GetType().Name, "CheckCancel");
            }
        }

        /// <summary>
        /// Loads the output image from ImageJ as 2d image
        /// </summary>
        /// <param name="tempFileName">Name of the temporary file.</param>
        /// <returns>A new image</returns>
        public ImageDocument Retrieve2DOutputImageFromImageJ(string tempFileName)
        {
            try
            {
                // Forces a .tif extension, so "out.czi" becomes "out.tif". ImageJ then saves its
                // current image there through a small macro, and the file is awaited and loaded.
                // IOExceptions from these steps are rethrown as ImageProcessingException carrying
                // the class name.
                tempFileName = Path.ChangeExtension(tempFileName, "tif");
                SaveOnImageJas2D(tempFileName);
                return WaitAndLoad(ImageJUtils.MakeList(tempFileName));
            }
            catch (IOException e)
            {
                throw new ImageProcessingException(GetType().Name, e.Message, e);
            }
        }

        /// <summary>
        /// Loads the output image from ImageJ as n-dimensional images
        /// </summary>
        /// <remarks>As bio-formats does not support loading and saving of multiple files, we have to load the resulting file in two steps.</remarks>
        /// <param name="basename">Name of the temporary file.</param>
        /// <param name="tempFileNames">The temp file list.</param>
        /// <returns>A new image</returns>
        public ImageDocument RetrieveMultiDimensionalOutputImageFromImageJ(string basename, out List<string> tempFileNames)
        {
            try
            {
                // Exports through Bio-Formats under basename and returns the written files through
                // tempFileNames, then loads the first file not ending in ".xml". IOExceptions are
                // wrapped as in Retrieve2DOutputImageFromImageJ.
                tempFileNames = SaveOnImageJAsBioFormat(basename);
                return this.WaitAndLoad(tempFileNames);
            }
            catch (IOException e)
            {
                throw new ImageProcessingException(GetType().Name, e.Message, e);
            }
        }

        private static List<string> SaveOnImageJAsBioFormat(string tempOutputName)
        {
            //This indirection is necessary due because using macro it is not possible to write ".ome" literal in a file (interpreted as marko escape open)
            var tempOutputMacroStatement = "run(\"Bio-Formats Exporter\", \"save=[" + tempOutputName + "] compression=Uncompressed\");";
            var tempOutputMacroStatementTranslated = tempOutputMacroStatement.Replace("\\", "\\\\");
            //ImageJ the removal of backslashes except for ending insertions \n..
            ImageJCaller.Eval(tempOutputMacroStatementTranslated);
            return ImageJUtils.DetectGeneratedFiles(tempOutputName);
        }

        private ImageDocument WaitAndLoad(List<string> tempFileNames)
        {
            try
            {
                // Cancellation is checked before and after the wait; an OperationCanceledException
                // is rethrown as is.
                this.CheckCancel();
                var imageAvailable = ImageJUtils.WaitFileExist(this.CheckCancel, tempFileNames);

                // A false result from the wait becomes an ImageProcessingException with the
                // localized message.
                if (!imageAvailable)
                {
                    throw new ImageProcessingException(
                        this.ToString(), Localizer.Instance.GetString("ImageJ_DidNotProduceAnOutputImage", "Failed to retrieve the image from ImageJ."));
                }

                this.CheckCancel();

                ImageJUtils.WaitForUnlock(tempFileNames, null);

                // Loads the first path not ending in ".xml". If the wait succeeds but every listed
                // path ends in ".xml", the loop finishes and null is returned.
                foreach (string tmp in tempFileNames)
                {
                    if (tmp.EndsWith(".xml"))
                    {
                        continue;
                    }

                    return ImageJUtils.LoadImage(tmp);
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }

            return null;
        }

        /// <summary>
        /// Retrieves the ImageJ output image
        /// </summary>
        /// <param name="input">The input image.</param>
        /// <param name="imageJName">Temp image name.</param>
        /// <returns>the output image</returns>
        public ImageDocument RetrieveOutput(IImage input, string imageJName)
        {
            // Returns null without contacting ImageJ when the routine has no output. With input, a
            // Dimensionality of 2 or less takes the TIFF path and anything higher the Bio-Formats
            // path, whose file list is discarded. Without input, the TIFF path is always used and
            // input is not read.
            if (!this.HasOutput)
            {
                return null;
            }

            ImageDocument output1;

            if (this.HasInput)
            {
                if (input.Bounds.Dimensionality <= 2)
                {
                    output1 = this.Retrieve2DOutputImageFromImageJ(imageJName);
                }
                else
                {
                    List<string> outputs;
                    output1 = this.RetrieveMultiDimensionalOutputImageFromImageJ(imageJName, out outputs);
                }
            }
            else
            {
                output1 = this.Retrieve2DOutputImageFromImageJ(imageJName);
            }

            return output1;
        }

        /// <summary>
        /// Saves the internal image on ImageJ under the given name.
        /// </summary>
        /// <param name="tempOutputName">The name the resulting image will have when process has finished.</param>
        /// <remarks>As bio-formats does not support loading and saving of multiple files, we have to load the resulting file in two steps.
        /// See <see cref="Retrieve2DOutputImageFromImageJ"/> and <see cref="RetrieveMultiDimensionalOutputImageFromImageJ"/>.</remarks>
        internal static void SaveOnImageJas2D(string tempOutputName)
        {
            // In the format string "{{" and "}}" produce literal braces for the macro block named
            // ZENmacro, and {0} receives the path where the active image is saved as TIFF.
            string macroContent = string.Format(
                "\r\nmacro 'ZENmacro' {{\r\n    saveAs('Tiff',\"{0}\");\r\n    }}\r\n",
                tempOutputName.Replace("\\", "\\\\")); //store always on tiff format

            var macroFileName = ImageJProcessCaller.CreateMacroFile(macroContent);

            ImageJProcessCaller.ExecuteMacro(macroFileName, "-macro");

            // The macro file is registered as temporary only after Execute returns.
            ImageJUtils.AddTmpFile(macroFileName);
        }
    }
}
