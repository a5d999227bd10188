/*
 * Hosts a test panel where a user picks an image processing function, feeds it the current input
 * image and sees the result beside it. Choosing a list entry creates a fresh function instance for
 * the property grid to edit. A run attaches the shared input and output documents to the
 * function's image properties by reflection and then executes it directly or in the background.
 * The completion handler refreshes the output, detaches the documents and can recompute a
 * checksum. Images come from bundled samples, dropped files or a whitespace-separated text format
 * that can also be written out, and three converters at the end map documents, document infos,
 * display names and icons for bindings.
 */
namespace Zenlelio.Micro.Controls
{
    using Zenlelio.Micro.Core;
    using Microsoft.Win32;
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Controls;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Collections.Generic;
    using Zenlelio.Micro.Diagnostics;
    using CyriTix;
    using CyriTix.Controls;
    using CyriTix.ViewModels;
    using Zenlelio.Micro.Document;
    using Zenlelio.Micro.Processing;
    using Zenlelio.Micro.Processing.Reflection;
    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Utilities;
    using Zenlelio.Micro.Application;

    /// <summary>
    /// Contains the method to test image processing functions.
    /// </summary>
    public partial class FunctionDemoControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Each function is handed to this watcher through BeginWatch at the start of a run; it can
        /// be replaced through Watcher.
        /// </summary>
        FunctionWatcher watcher = new FunctionWatcher();
        /// <summary>
        /// Both documents start empty, so the bound viewers and the checksum always have a
        /// document, even before any image is loaded; the output document is shared by every run
        /// and written into in place.
        /// </summary>
        ImageDocument inputImage = new ImageDocument();
        ImageDocument outputImage = new ImageDocument();

        FunctionInfo selectedFunctionInfo;
        FunctionBase activeFunction;
        /// <summary>
        /// Holds the cursor captured at construction; a synchronous run swaps in the wait cursor
        /// and the completion handler puts this one back.
        /// </summary>
        Cursor myCursor;

        ObservableKeyedCollection<string, FunctionInfo> availableFunctionInfos;
        /// <summary>
        /// A deferred LINQ query, so each enumeration re-reads the shared function collection
        /// instead of a snapshot taken at construction.
        /// </summary>
        IEnumerable<FunctionInfo> availableImageProcessingFunctionInfos;

        private double crc;

        private bool isInterpolationEnabled;

        /// <summary>
        /// Starts hidden to match the CRC check box, which starts unchecked.
        /// </summary>
        private Visibility crcVisibility = Visibility.Hidden;

        public Visibility CrcVisibility
        {
            get
            {
                return this.crcVisibility;
            }
            // Turning visibility on computes the checksum of the current output right away, so the
            // value is current as soon as the box is checked; turning it off leaves the last value
            // in Crc.
            internal set
            {
                this.crcVisibility = value;
                if (this.crcVisibility == Visibility.Visible)
                {
                    CRC c = new CRC();
                    c.Input = this.outputImage;
                    c.UseTiling = false;
                    c.Execute();
                    this.Crc = c.CRCValue;
                }
                this.OnPropertyChanged("CrcVisibility");
            }
        }

        /// <summary>
        /// Initializes a new instance of the FunctionDemoControl class. 
        /// </summary>
        public FunctionDemoControl()
        {
            // The collection comes from the shared function manager singleton rather than being
            // built here.
            this.availableFunctionInfos = FunctionManager.Instance.AvailableFunctions;

            // Keeps only entries in the "ImageProcessing" category, sorted by key, for the list
            // box.
            this.availableImageProcessingFunctionInfos = from info in this.AvailableFunctionInfos
                                                         where info.Category == "ImageProcessing"
                                                         orderby info.Key
                                                         select info;

            InitializeComponent();

            this.myCursor = this.Cursor;

            // Must follow InitializeComponent, since it reaches into the two viewer controls that
            // the markup creates.
            UpdateInterpolationMode();
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;


        public FunctionWatcher Watcher
        {
            get
            {
                return this.watcher;
            }

            set
            {
                this.watcher = value;
                OnPropertyChanged("Watcher");
            }
        }

        public FunctionBase ActiveFunction
        {
            get
            {
                return this.activeFunction;
            }

            set
            {
                // The property grid is bound to this property, so the notification swaps the
                // edited object.
                this.activeFunction = value;
                OnPropertyChanged("ActiveFunction");
            }
        }


        public FunctionInfo SelectedFunctionInfo
        {
            get
            {
                return selectedFunctionInfo;
            }
            // Each selection builds a new instance from the entry's type information, so the grid
            // starts from that function's defaults and settings made under an earlier selection
            // are lost. An entry without type information leaves ActiveFunction as it was.
            set
            {
                selectedFunctionInfo = value;
                var name = selectedFunctionInfo.Key;

                if (
                        this.availableFunctionInfos.Contains(name)
                        &&
                        null != this.availableFunctionInfos[name].TypeInformation
                   )
                {
                    this.ActiveFunction =
                        this.availableFunctionInfos[name].TypeInformation.CreateInstance() as FunctionBase;
                }
            }
        }

        public ObservableKeyedCollection<string, FunctionInfo> AvailableFunctionInfos
        {
            get
            {
                return this.availableFunctionInfos;
            }
        }

        public IEnumerable<FunctionInfo> AvailableImageProcessingFunctionInfos
        {
            get
            {
                return this.availableImageProcessingFunctionInfos;
            }
        }

        public ImageDocument InputImage
        {
            get
            {
                return inputImage;
            }
            set
            {
                // Assigning through this setter is what makes the bound input viewer pick up a new
                // document.
                inputImage = value;
                OnPropertyChanged("InputImage");
            }
        }

        public ImageDocument OutputImage
        {
            get
            {
                return outputImage;
            }
            set
            {
                outputImage = value;
                OnPropertyChanged("OutputImage");
            }
        }

        public double Crc
        {
            get
            {
                return this.crc;
            }
            internal set
            {
                this.crc = value;
                this.OnPropertyChanged("Crc");
            }
        }

        public bool IsInterpolationEnabled
        {
            get
            {
                return this.isInterpolationEnabled;
            }
            set
            {
                // The new flag is pushed to both viewers at once, before listeners are notified.
                this.isInterpolationEnabled = value;
                UpdateInterpolationMode();
                OnPropertyChanged("IsInterpolationEnabled");
            }
        }

        void Execute(bool async)
        {
            // Both Execute buttons route here; nothing runs until a list entry is selected and it
            // produced an active function.
            if (this.selectedFunctionInfo != null)
            {
                FunctionBase func = this.ActiveFunction;
                if (func != null)
                {
                    ExecuteFunction(func, async);
                }
            }
        }

        /// <summary>
        /// Called when a property value is changed.
        /// </summary>
        /// <param name="name">The name of the changed property.</param>
        void OnPropertyChanged(
                                    string name
                              )
        {
            // The markup uses this control as its data context, so these notifications are what
            // refresh the list, grid, viewers and checksum text.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        void ExecuteAsync(object sender, RoutedEventArgs e)
        {
            Execute(true);
        }

        void Execute(object sender, RoutedEventArgs e)
        {
            Execute(false);
        }


        /// <summary>
        /// Reached through the Completed subscription made in ExecuteFunction, after both
        /// synchronous and background runs.
        /// </summary>
        void Function_Completed(object sender, FunctionCompletedEventArgs e)
        {
            if (this.Cursor != myCursor)
            {
                this.Cursor = myCursor;
            }

            FunctionBase func = e.Function;

            // The function wrote into the existing output document, so only this event tells the
            // viewer that its pixels changed.
            if (this.outputImage != null)
            {
                this.outputImage.RaiseDataChanged();
            }

            // Clearing the image properties keeps the still-selected function instance from
            // holding on to the documents; the next run assigns them again.
            if (func is ImageProcessingFunction1In1Out)
            {
                ImageProcessingFunction1In1Out improc = func as ImageProcessingFunction1In1Out;
                improc.Input = null;
                improc.Output = null;
            }
            if (func is ImageProcessingFunction2In1Out)
            {
                ImageProcessingFunction2In1Out improc = func as ImageProcessingFunction2In1Out;
                improc.Input = null;
                improc.Input2 = null;
                improc.Output = null;
            }

            if (e.Error != null)
            {
                // The message shows the sender's text and the error message, with the stack trace
                // passed as the detail.
                ErrorMessageBox.ShowDialog(sender.ToString() + "\n" + e.Error.Message, e.Error.StackTrace);
            }

            // Recomputed after every run so the shown checksum matches the new output.
            if (this.CrcVisibility == Visibility.Visible)
            {
                CRC c = new CRC();
                c.Input = this.outputImage;
                c.UseTiling = false;
                c.Execute();
                this.Crc = c.CRCValue;

            }

            // Pairs with the subscription in ExecuteFunction, so each run yields one call of this
            // handler.
            func.Completed -= Function_Completed;
        }

        /// <summary>
        /// Event Handler for clicking on the Load button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnLoad(object sender, RoutedEventArgs e)
        {
            // The Tag is set in the markup; for example the third sample button carries
            // "Image3.tif".
            Button b = sender as Button;
            if (b.Tag != null)
            {
                this.LoadImageFile(b.Tag.ToString());
            }
        }

        void OnBreak(object sender, RoutedEventArgs e)
        {
            if (this.ActiveFunction != null)
            {
                // Cancel is requested on the active function whether or not it is running.
                this.ActiveFunction.Cancel();
            }
        }

        void OnPause(object sender, RoutedEventArgs e)
        {
            if (this.ActiveFunction != null)
            {
                IJobControl jobControl = this.ActiveFunction;
                // The function's IsPauseRequested flag decides whether this click pauses or
                // resumes, and the button label flips between Pause and Continue to match.
                if (!ActiveFunction.IsPauseRequested)
                {
                    jobControl.Pause();
                    pauseButton.Content = "Continue";
                }
                else
                {
                    pauseButton.Content = "Pause";
                    jobControl.Resume();
                }
            }
        }

        void UpdateInterpolationMode()
        {
            // The same flag goes to both viewers so input and output are rendered alike.
            ((ImageViewModel)this.inputDisplay.Viewer).IsInterpolationEnabled = this.isInterpolationEnabled;
            ((ImageViewModel)this.outputDisplay.Viewer).IsInterpolationEnabled = this.isInterpolationEnabled;
        }

        private void CheckBox_Click_1(object sender, RoutedEventArgs e)
        {
            CheckBox c = sender as CheckBox;
            this.CrcVisibility = (c.IsChecked.Value) ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Event Handler for drop event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDrop(object sender, DragEventArgs e)
        {
            // Only file drops are handled, and the loop stops after the first path, so dropping
            // several files loads just the first one.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var item = e.Data.GetData(DataFormats.FileDrop);
                if (item is string[])
                {
                    foreach (var i in item as string[])
                    {
                        this.LoadImageFileUsingFullPath(i);
                        break;
                    }
                }
            }
        }

        void LoadImageFile(string name)
        {
            // Probes DemoImages under the application folder, then etc\DemoImages one, two and
            // three levels up. Example: for "Image2.tif" it tries DemoImages\Image2.tif, then
            // ..\etc\DemoImages\Image2.tif, and so on. The last candidate is used without a check,
            // and a missing file is reported by LoadImageFileUsingFullPath.
            var special = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.Application);
            var fullName = Path.Combine(special, @"DemoImages\" + name);

            if (!File.Exists(fullName))
            {
                fullName = Path.Combine(special, @"..\etc\DemoImages\" + name);
                if (!File.Exists(fullName))
                {
                    fullName = Path.Combine(special, @"..\..\etc\DemoImages\" + name);
                    if (!File.Exists(fullName))
                    {
                        fullName = Path.Combine(special, @"..\..\..\etc\DemoImages\" + name);
                    }
                }
            }

            this.LoadImageFileUsingFullPath(fullName);
        }

        /// <summary>
        /// Load Image File into Document
        /// </summary>
        /// <param name="path">Path to Image Document</param>
        void LoadImageFileUsingFullPath(string path)
        {
            // A missing file is reported and leaves both images untouched.
            if (!File.Exists(path))
            {
                ExtendedMessageBox.Show("Cannot find " + path);
                return;
            }

            try
            {
                // The previous input document is closed once the new one has been opened.
                ImageDocument tmp = new ImageDocument();
                tmp.Open(path, true);
                if (this.InputImage != null)
                {
                    this.InputImage.Close();
                }
                this.InputImage = tmp;
            }
            catch
            {
                ExtendedMessageBox.Show("Cannot load " + path);
            }

            // A separate try gives input and output failures distinct messages; the output step
            // still runs after a failed input load, using whatever inputImage then holds.
            try
            {
                // The output gets a new document shaped like the input, assigned through
                // OutputImage so the output viewer rebinds.
                ImageDocument newOutputImage = new ImageDocument();
                newOutputImage.InitializeFrom(inputImage);
                Zenlelio.Micro.Processing.Fill initializer = new Fill();
                initializer.Input = newOutputImage;
                initializer.Output = newOutputImage;
                initializer.Red = 100;
                initializer.Green = 100;
                initializer.Blue = 200;
                this.OutputImage = newOutputImage;
            }
            catch
            {
                ExtendedMessageBox.Show("Failed to initialize output");
            }
        }

        void ExecuteFunction(FunctionBase function, bool async)
        {
            // Removing before adding keeps exactly one Completed subscription, even when the same
            // instance is run again or is still subscribed from a run whose completion never
            // arrived.
            function.Completed -= Function_Completed;
            function.Completed += Function_Completed;

            ImageProcessingFunction imgproc = function as ImageProcessingFunction;

            if (imgproc != null)
            {
                // Set first because the reflection loop below writes into activeFunction, which
                // must be the function being run.
                ActiveFunction = imgproc;
                int propCount = 0;
                // Scans the public readable properties for FunctionPropertyAttribute to find image
                // inputs and outputs.
                PropertyInfo[] propertyInfos = imgproc.GetType().GetProperties();
                foreach (PropertyInfo p in propertyInfos)
                {
                    if (!p.CanRead)
                    {
                        continue;
                    }

                    object[] attributes = p.GetCustomAttributes(false);

                    if (attributes == null || attributes.Length < 1)
                    {
                        continue;
                    }

                    foreach (object o in attributes)
                    {
                        FunctionPropertyAttribute attr = o as FunctionPropertyAttribute;

                        if (attr != null)
                        {
                            if (attr.Category == FunctionPropertyCategories.InputImage ||
                                attr.Category == FunctionPropertyCategories.InputImage)
                            {
                                // propCount counts input properties across the whole type.
                                // Example: for a function with two input image properties, the
                                // first met in reflection order gets the loaded input image, and
                                // the second gets a blank document initialized from the output
                                // with all modes.
                                propCount++;

                                if (propCount > 1)
                                {
                                    ImageDocument dynamicInputImage = new ImageDocument();
                                    dynamicInputImage.InitializeFrom(this.outputImage, ImageInitializeModes.All);
                                    p.SetValue(this.activeFunction, dynamicInputImage, null);
                                    // Moves on to the next attribute, skipping the assignment of
                                    // the shared input.
                                    continue;
                                }

                                p.SetValue(this.activeFunction, this.inputImage, null);
                            }

                            if (attr.Category == FunctionPropertyCategories.OutputImage ||
                                attr.Category == FunctionPropertyCategories.OutputImage)
                            {
                                Stopwatch watch1 = Stopwatch.StartNew();
                                // The output is zeroed before every run, so pixels a function
                                // leaves untouched read as zero rather than as a previous result.
                                this.outputImage.CreateAccessor().Fill(0);
                                watch1.Stop();
                                p.SetValue(this.activeFunction, this.outputImage, null);
                            }
                        }
                    }
                }
            }

            // The watcher receives the function before it starts.
            this.watcher.BeginWatch(function);

            // Wraps the function so that exceptions it raises are added to the local event log as
            // errors.
            GeneralizedFunction gfunc = new GeneralizedFunctionBuilder(function)
                .WithErrorHandler(delegate(Exception e) { LocalEventLog.Instance.Add(LocalEventType.Error, e); })
                .GetFunction();

            // A background run returns at once and keeps the normal cursor; a synchronous run
            // shows the wait cursor until Function_Completed restores it.
            if (async)
            {
                gfunc.ExecuteAsync();
                return;
            }

            Cursor = Cursors.Wait;

            gfunc.Execute();
        }

        void SaveIMFile(object sender, RoutedEventArgs e)
        {
            // Writes the output image as text. The header line holds the token 42, then sizeX,
            // sizeY, sizeZ and the numeric pixel type, and is followed by a blank line. Each plane
            // then follows as sizeY lines of stride space-separated byte values and a closing blank
            // line. Example: a 2 by 2 single-plane image gives the header, a blank line, two lines
            // of two numbers and a final blank line.
            string path = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.Application);
            path = Path.Combine(path, "DemoImages");

            SaveFileDialog dlg = new SaveFileDialog();
            dlg.InitialDirectory = path;
            dlg.Filter = "IM files (*.im_out)|*.im_out";
            dlg.FilterIndex = 0;

            if (dlg.ShowDialog(System.Windows.Application.Current.MainWindow).Value)
            {
                ImageDocument doc = this.outputImage;

                StreamWriter writer = new StreamWriter(dlg.FileName);
                
                SubsetBounds bounds = doc.Bounds;
                ImageSubBlockCollection subBlocks = doc.SubBlocks;

                int sizeX = bounds.SizeX;
                int sizeY = bounds.SizeY;
                int sizeZ = bounds.SizeZ;
                PixelType pixelType = doc.PixelType;

                // Row length in bytes; the buffer holds one whole plane and is reused for every z.
                int stride = sizeX*PixelHelper.GetBytesPerPixel(pixelType);
                byte[] buffer = new byte[stride * sizeY];
		

                string s =          "42 ";
                s = s + sizeX + " ";
                s = s + sizeY + " ";
                s = s + sizeZ + " ";
                s = s + (int)pixelType + " ";
                writer.WriteLine(s);
                writer.WriteLine(string.Empty);
		
                for (int z=0; z < sizeZ; z++)
                {
                    // Expects sub-block z to hold plane z; its full local bounds are copied into
                    // the buffer.
                    subBlocks[z].CopyPixelsToArray(
                                                    new SubsetBounds (0, 0, sizeX, sizeY), Int32Rect.Empty,
                                                    buffer, stride, 0, pixelType, Int32Rect.Empty, Int32Rect.Empty,
                                                    null, BoundsOrigin.LocalBounds
                                                  );

                    for (int y=0; y<sizeY; y++)
                    {
                        string zeile = string.Empty;
                        for (int x=0; x<stride; x++)
                        {
                            // Row y is read from element y*stride onward, and each element is
                            // written as a decimal number followed by a space.
                            zeile = zeile + buffer[x + y*stride] + " ";
                        }
                        writer.WriteLine(zeile);
                    }

                    writer.WriteLine(string.Empty);
                }

                writer.Close();
            }
        }

        void LoadIMFile(object sender, RoutedEventArgs e)
        {
            // Reads the text format back in as the input image; the dialog filters on .im, while
            // SaveIMFile offers .im_out.
            string path = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.Application);
            path = Path.Combine(path, "DemoImages");

            OpenFileDialog dialog = new OpenFileDialog();
            dialog.InitialDirectory = path;
            dialog.Filter = "IM files (*.im)|*.im";
            dialog.FilterIndex = 0;

            if (dialog.ShowDialog(System.Windows.Application.Current.MainWindow).Value)
            {
                StreamReader reader = new StreamReader(dialog.FileName);
                string line = null;
                List<string> lines = new List<string>();

                line = reader.ReadLine();
                while (line != null)
                {
                    lines.Add(line);
                    line = reader.ReadLine();
                }
                reader.Close();

                int length = lines.Count;

                if (length < 1)
                {
                    ExtendedMessageBox.Show("File was empty.");
                    return;
                }

                // Only the first line is checked, and it must begin with "42"; whatever else that
                // line holds is read as header tokens.
                if (!(lines[0].StartsWith("42")))
                {
                    ExtendedMessageBox.Show("Wrong fileformat.");
                    return;
                }

                // All non-blank lines are trimmed and joined with single spaces into one token
                // stream, so line breaks and blank lines in the file carry no meaning; only token
                // order does.
                line = string.Empty;
                foreach (string l in lines)
                {
                    Console.WriteLine(l);
                    string x = l.Trim();
                    if (x != string.Empty)
                    {
                        line = line + x + " ";
                    }
                }

                line = line.Trim();

                Console.WriteLine(line);

                var words = line.Split(' ');
                
                var dwords = new double[words.Length];

                for (int i=0; i<words.Length; i++)
                {
                    dwords[i] = ObjectToConverters.ObjectToDouble(words[i]);
                }

                if (dwords.Length < 5)
                {
                    ExtendedMessageBox.Show("Wrong fileformat.");
                    return;
                }

                // Tokens 1 to 4 are the sizes and the pixel type, in the order SaveIMFile writes
                // them; token 0 is the 42.
                int sizeX = (int)dwords[1];
                int sizeY = (int)dwords[2];
                int sizeZ = (int)dwords[3];
                PixelType pixelType = (PixelType)dwords[4] ;
                if (dwords.Length < 5 + (long)sizeZ * sizeY * sizeX * PixelHelper.GetBytesPerPixel(pixelType))
                {
                    ExtendedMessageBox.Show("Wrong fileformat.");
                    return;
                }

                ImageDocument doc = new ImageDocument();
		

                int stride = sizeX * PixelHelper.GetBytesPerPixel(pixelType);
		        // Pixel tokens begin after the five header tokens.
		        int start = 5;

                for (int z=0; z<sizeZ; z++)
                {
                    // Each plane becomes its own sub-block starting at depth z.
                    var sb = new ImageSubBlock();
                    sb.Bounds.StartZ = z;
                    var buffer = new byte[stride * sizeY];

                    for (int i=0; i<stride*sizeY; i++)
                    {
                        // Plane z starts at token 5 + z*stride*sizeY. Example: sizeX 2, sizeY 2
                        // and one byte per pixel give a stride of 2 and four tokens per plane, so
                        // plane 1 starts at token 9. Each value is cast to byte.
                        buffer[i] = (byte)dwords[start+i+z*stride*sizeY];
                    }

                    sb.Initialize(pixelType, sizeX, sizeY);
                    sb.CopyPixelsFromArray(
                                                    new SubsetBounds(0, 0, sizeX, sizeY), Int32Rect.Empty,
                                                    buffer, stride, 0, pixelType, Int32Rect.Empty, Int32Rect.Empty,
                                                    BoundsOrigin.LocalBounds
                                          );

                    doc.SubBlocks.Add(sb);
                    // Bounds are recalculated after each plane so that the document bounds cover
                    // every plane added so far.
                    doc.RecalculateBounds();
                }

                if (this.InputImage != null)
                {
                    this.InputImage.Close();
                }
                this.InputImage = doc;

                
                // The output document is reshaped in place from the new input rather than
                // replaced, keeping the instance the output viewer is bound to.
                this.outputImage.InitializeFrom(this.InputImage);


            }
        }
    }

    /// <summary>
    /// Converter that turns a (@Micro) Document Info to a display name.
    /// </summary>
    public class DocumentInfoToDisplayNameConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns the file name without extension, adding " *" when the second value is true.
            // Example: an info for Sample.tif with true gives "Sample *". Anything other than a
            // document info in the first value gives null, and a missing or non-bool second value
            // counts as false.
            if (values == null || values.Length < 1 || values[0] == null || !typeof(DocumentInfo).IsAssignableFrom(values[0].GetType()))
            {
                return null;
            }

            DocumentInfo info = values[0] as DocumentInfo;
            bool isOpened = false;

            if (values.Length > 1 && values[1] != null && values[1] is bool)
            {
                isOpened = (bool)values[1];
            }

            string displayName = System.IO.Path.GetFileNameWithoutExtension(info.FileInfo.FullName);

            if (isOpened)
            {
                displayName += " *";
            }

            return displayName;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only: always returns null.
            return null;
        }
    }

    /// <summary>
    /// Converter that turns an (@Micro) Document into a (@Micro) Document Info.
    /// </summary>
    public class DocumentToDocumentInfoConverter : IValueConverter
    {
        /// <summary>
        /// Read only by ConvertBack, while documentInfoCollection is read only by Convert; each
        /// conversion returns null while its collection is unset.
        /// </summary>
        private IDocumentCollection documentCollection;
        private DocumentInfoCollection documentInfoCollection;

        public DocumentInfoCollection DocumentInfoCollection
        {
            get
            {
                return documentInfoCollection;
            }
            set
            {
                documentInfoCollection = value;
            }
        }

        public Zenlelio.Micro.Document.IDocumentCollection DocumentCollection
        {
            get
            {
                return documentCollection;
            }
            set
            {
                documentCollection = value;
            }
        }

        //
        // Summary:
        //     Modifies the source data before passing it to the target for display in the
        //     UI.
        //
        // Parameters:
        //   value:
        //     The source data being passed to the target.
        //
        //   targetType:
        //     The System.Type of data expected by the target dependency property.
        //
        //   parameter:
        //     An optional parameter to be used in the converter logic.
        //
        //   culture:
        //     The culture of the conversion.
        //
        // Returns:
        //     The value to be passed to the target dependency property.
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Accepts a document info or a document and requires the document's file to exist on
            // disk. It then returns the entry in DocumentInfoCollection whose full path matches
            // ignoring case, so the result may be a different info instance from the one passed
            // in.
            if (value == null)
            {
                return null;
            }

            if (this.documentInfoCollection == null)
            {
                return null;
            }

            DocumentBase document;
            if (value is DocumentInfo)
            {
                document = ((DocumentInfo)value).DocumentReference as DocumentBase;
            }
            else if (value is DocumentBase)
            {
                document = ((DocumentBase)value);
            }
            else
            {
                return null;
            }

            // A document whose file is not on disk never matches.
            if (!File.Exists(document.FileName))
            {
                return null;
            }

            foreach (DocumentInfo info in this.documentInfoCollection)
            {
                if (StringComparer.OrdinalIgnoreCase.Equals(info.FileInfo.FullName, document.FileName))
                {
                    // An entry that has no document reference yet is given this one, so later
                    // lookups through that entry reach the open document.
                    if (info.DocumentReference == null)
                    {
                        info.DocumentReference = document;
                    }
                    return info;
                }
            }

            return null;
        }
        //
        // Summary:
        //     Modifies the target data before passing it to the source object.  This method
        //     is called only in System.Windows.Data.BindingMode.TwoWay bindings.
        //
        // Parameters:
        //   value:
        //     The target data being passed to the source.
        //
        //   targetType:
        //     The System.Type of data expected by the source object.
        //
        //   parameter:
        //     An optional parameter to be used in the converter logic.
        //
        //   culture:
        //     The culture of the conversion.
        //
        // Returns:
        //     The value to be passed to the source object.
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns the first document in DocumentCollection whose FileName matches the info's
            // full path ignoring case, or null when none does.
            if (value == null)
            {
                return null;
            }

            if (this.documentCollection == null)
            {
                return null;
            }

            DocumentInfo element = value as DocumentInfo;

            if (element == null)
            {
                return null;
            }

            DocumentBase document = null;

            foreach (DocumentBase candidate in this.documentCollection)
            {
                if (StringComparer.OrdinalIgnoreCase.Equals(element.FileInfo.FullName, candidate.FileName))
                {
                    document = candidate;
                    break;
                }
            }
            return document;
        }
    }

    /// <summary>
    /// Converter that turns a (@Micro) Graphic Category into a resource.
    /// </summary>
    public class GraphicCategoryToIconConverter : IValueConverter
    {

        public System.Object Convert(
                                    System.Object value,
                                    System.Type targetType,
                                    System.Object parameter,
                                    System.Globalization.CultureInfo culture
                               )
        {
            // Builds the element's icon from its IconName and binds the icon's Foreground to the
            // element's Stroke, so the icon colour follows later stroke changes. Values that are
            // not graphic elements, and names with no icon, give null.
            if (value is Graphics.GraphicElement)
            {
                Graphics.GraphicElement annoElement = value as Graphics.GraphicElement;

                var icon = ResourceLocator.CreateIcon(annoElement.IconName);

                if (icon != null)
                {
                    Binding binding = new Binding();
                    binding.Source = annoElement;
                    binding.Path = new PropertyPath("Stroke");

                    icon.SetBinding(Control.ForegroundProperty, binding);

                    return icon;
                }

            }
            return null;
        }

        //
        // Summary:
        //     Modifies the target data before passing it to the source object.  This method
        //     is called only in System.Windows.Data.BindingMode.TwoWay bindings.
        //
        // Parameters:
        //   value:
        //     The target data being passed to the source.
        //
        //   targetType:
        //     The System.Type of data expected by the source object.
        //
        //   parameter:
        //     An optional parameter to be used in the converter logic.
        //
        //   culture:
        //     The culture of the conversion.
        //
        // Returns:
        //     The value to be passed to the source object.
        public System.Object ConvertBack(
                                            System.Object value,
                                            System.Type targetType,
                                            System.Object parameter,
                                            System.Globalization.CultureInfo culture
                                        )
        {
            // Passes the value back unchanged.
            return value;
        }
    }
}
