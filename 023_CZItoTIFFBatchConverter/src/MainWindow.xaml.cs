/*
 * Runs the batch window. The user picks an input folder, which fills the grid from FileList, and
 * an output folder, and sets options bound to a CZItoTIFFOptions instance. Start marks the first
 * pending, selected file as converting and runs CZItoTIFFConverterConsole.exe for it on a task
 * thread, waiting until the process exits. Done is then raised on that thread. Its handler stores
 * the elapsed time and either posts Button_Click again for the next file or shows the finished
 * state. A one-second DispatcherTimer refreshes the running file's duration, and the saved folders
 * are loaded at startup and saved when the window closes.
 */
using CZItoTIFFConverter;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using CZItoTIFFBatchConverter.Properties;
using System.Windows.Threading;

using System.ComponentModel;
using System.Collections.ObjectModel;

using System.IO;
using System.Xml.Serialization;
using System.Reflection;


namespace CZItoTIFFBatchConverter
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Set only by FileChooser. Start is enabled once both this and the output folder are
        /// non-empty.
        /// </summary>
        private string srcPath = "";

        /// <summary>
        /// Times one file's conversion. It is started in BackgroundConvert, then stopped and reset
        /// in converter_Done.
        /// </summary>
        private Stopwatch localTimer;
        private DispatcherTimer HeartBeat;

        public FileList fileList;
        public delegate void DoUIWorkHandler();
        public CZItoTIFFOptions options;

        /// <summary>
        /// The running converter, shared between the task thread and the close handlers so closing
        /// the window can kill it.
        /// </summary>
        private Process exeProcess;

        /// <summary>
        /// Raised from BackgroundConvert on the task thread, so converter_Done must marshal UI work
        /// through Dispatcher.
        /// </summary>
        public event DoneEventHandler Done;

        /// <summary>
        /// Bound through ZoomSelector's DataContext. Changes to its Div are copied into
        /// options.Zoom by the handler in the constructor.
        /// </summary>
        ZoomViewModelEnum viewModelEnum = new ZoomViewModelEnum();

        public ZoomViewModelEnum ViewModelEnum
        {
            get
            {
                return viewModelEnum;
            }
            set
            {
                viewModelEnum = value;
            }
        }

        /// <summary>
        /// Filled in the constructor with one entry per divisor, from d1 up to d256.
        /// </summary>
        public List<DivisorClass> DivisorList { get; set; }

        public ObservableCollection<FileListItem> internalList;

        private Defaults defaults;


        #region Window closure events
        /// <summary>
        /// The process is copied to a local first so that BackgroundConvert setting exeProcess to
        /// null cannot intervene between the check and Kill. InvalidOperationException covers a
        /// process that has already exited.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            Process p = exeProcess;
            if (p != null)
            {
                try { p.Kill(); } catch (InvalidOperationException) { } catch (Win32Exception) { }
            }

            // Defaults are saved only when at least one folder was chosen, so an empty set never
            // overwrites a saved file.
            if(defaults.DefaultInputPath != "" || defaults.DefaultOutputPath != "") {
                defaults.Save();
            }

        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            Process p = exeProcess;
            if (p != null)
            {
                try { p.Kill(); } catch (InvalidOperationException) { } catch (Win32Exception) { }
            }
        }
        #endregion

        /// <summary>
        /// Order matters here. The DataContext is set before InitializeComponent so XAML bindings
        /// resolve against options, and ZoomSelector only exists after InitializeComponent.
        /// </summary>
        public MainWindow()
        {
            options = new CZItoTIFFOptions();

            DivisorList = new List<DivisorClass>(){
                         new DivisorClass(Divisor.d1),
                         new DivisorClass(Divisor.d2),
                         new DivisorClass(Divisor.d4),
                         new DivisorClass(Divisor.d8),
                         new DivisorClass(Divisor.d16),
                         new DivisorClass(Divisor.d32),
                         new DivisorClass(Divisor.d64),
                         new DivisorClass(Divisor.d128),
                         new DivisorClass(Divisor.d256)};

            // options start values
            options.BigTIFF = true;

            this.DataContext = options;

            InitializeComponent();

            this.ViewModelEnum.PropertyChanged += (a,b) => { 
                ZoomViewModelEnum zvm = (ZoomViewModelEnum)a;

                options.Zoom = zvm.Div;
            };

            ZoomSelector.DataContext = this;

            localTimer = new Stopwatch();
            fileList = new FileList();

            // The grid binds to the BindingList directly, so items added by Fill and removed after
            // failed reads appear at once.
            dataGrid.ItemsSource = fileList;

            Done += converter_Done;

            // Writers comes from the Writers setting when it parses to a value from 1 to 98. "4"
            // gives 4, while "0", "120" and non-numeric text all fall back to 1.
            int writers = 1;

            try
            {
                string sWriters = Properties.Settings.Default.Writers;

                int iWriters = System.Convert.ToInt32(sWriters);

                if (iWriters > 0 && iWriters < 99)
                    writers = iWriters;
            }
            catch
            {
                writers = 1;
            }

            options.Writers = writers;

            HeartBeat = new DispatcherTimer();
            HeartBeat.Tick += HeartBeat_Tick;
            HeartBeat.Interval = new TimeSpan(0,0,1);

            defaults = new Defaults();

            // Loaded here so both folder dialogs can open at the saved paths.
            defaults.Load();
        }

        /// <summary>
        /// Formats with zero padding, so 75 seconds shows as "00:01:15".
        /// </summary>
        private void HeartBeat_Tick(object sender, EventArgs e)
        {
            fileList.ConversionUpdate(localTimer.Elapsed.ToString(@"hh\:mm\:ss"));
        }

        public void DisableUI()
        {
            OptionsGroupBox.IsEnabled = false;
        }

        public void EnableUI()
        {
            OptionsGroupBox.IsEnabled = true;
        }

        /// <summary>
        /// Also re-entered through converter_Done for each following file, so it must leave the
        /// choosers disabled while a batch runs.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Label1.Content = "Converting. Please wait ...";
            StartButton.IsEnabled = false;
            FileChooser.IsEnabled = false;
            PathChooser.IsEnabled = false;

            DisableUI();

            int nextidx = fileList.NextIndex;

            // With no selected pending file no Done event follows, so the controls are re-enabled
            // here.
            if (nextidx != -1)
            {
                FileListItem fi = fileList[nextidx];

                // The item is marked converting before the task starts, so NextIndex skips it and
                // the update and completion calls can find it.
                fi.conversionState = CZItoTIFFConverter.conversionStates.converting;

                // The task runs on the thread pool, so WaitForExit blocks that thread and not the
                // UI.
                Task task = Task.Factory.StartNew(() =>
                {
                    BackgroundConvert(fi.fullFilename);
                });
            }
            else
            {
                ShowAllConverted();
            }
        }

        /// <summary>
        /// Touches controls, so it must run on the UI thread. converter_Done reaches it through
        /// Dispatcher.Invoke.
        /// </summary>
        private void ShowAllConverted()
        {
            Label1.Content = "All requested files converted.";
            StartButton.IsEnabled = true;
            FileChooser.IsEnabled = true;
            PathChooser.IsEnabled = true;

            EnableUI();
        }

        protected virtual void OnDone(EventArgs e)
        {
            if (Done != null)
            {
                Done(this, e);
            }
        }

        private void BackgroundConvert(string srcFilename)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo();

	        string fullPath = Path.GetDirectoryName (System.Reflection.Assembly.GetExecutingAssembly ().Location);

            startInfo.WorkingDirectory = fullPath;
            startInfo.CreateNoWindow = true;
            startInfo.UseShellExecute = false;

            startInfo.FileName = "CZItoTIFFConverterConsole.exe";
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;

            // With Quality 90, Writers 2, Zoom d1, and NoJPEG and BigTIFF set, the command
            // becomes: CL -i "in.czi" -t "out" -q 90 -w 2 -z d1 -nb. Zoom is written by its enum
            // name.
            string arguments = string.Format("CL -i \"{0}\" -t \"{1}\" -q {2} -w {3} -z {4} ",
                srcFilename, options.OutputFolder, options.Quality, options.Writers, options.Zoom);

            // The flag letters are added in a fixed order and are case-sensitive, so "S" (scene
            // names) differs from "s" (split scenes).
            string optionsArg = "";

            if (options.NoJPEG == true)
                optionsArg += "n";

            if (options.UseLZW == true)
                optionsArg += "l";

            if (options.BigTIFF == true)
                optionsArg += "b";

            if (options.ApplyDisplaySettingBF == true)
                optionsArg += "c";

            if (options.OriginalFL == true)
                optionsArg += "o";

            if (options.SplitScenes == true)
                optionsArg += "s";

            if (options.Pyramid == true)
                optionsArg += "p";

            if (options.Attachments == true)
                optionsArg += "a";

            if (options.SceneNames == true)
                optionsArg += "S";

            if (options.ChannelNames == true)
                optionsArg += "f";

            // The dash is added only when at least one flag is set, so no bare "-" is passed.
            if (optionsArg != "")
            {
                optionsArg = "-" + optionsArg;
                arguments += optionsArg;
            }

            startInfo.Arguments = arguments;

            try
            {
                // Both timers start before the launch, so the time shown includes process startup.
                localTimer.Start();
                HeartBeat.Start();

                // The process is disposed at the end of using, and the reference is cleared below
                // so the close handlers find null and skip Kill.
                using(exeProcess = Process.Start(startInfo)) {
                    exeProcess.WaitForExit();
                }

                if (exeProcess != null)
                {
                    exeProcess.Dispose();
                    exeProcess = null;
                }      
            }
            catch
            {
            }

            // Raised even when launching fails, so the batch moves on to the next file.
            OnDone(new EventArgs());
        }

        /// <summary>
        /// Runs on the task thread that raised Done.
        /// </summary>
        private void converter_Done(object sender, EventArgs e)
        {
            localTimer.Stop();
            HeartBeat.Stop();

            // The time is recorded only if the stopwatch actually ran.
            if (localTimer.ElapsedTicks > 0)
            {
                fileList.ConversionComplete(localTimer.Elapsed.ToString(@"hh\:mm\:ss"));
            }

            // Reset so the next file starts from zero and is not added to this one.
            localTimer.Reset();

            int nextidx = fileList.NextIndex;

            if (nextidx == -1)
            {
                Dispatcher.Invoke(new Action(ShowAllConverted));
            }else
            {
                // BeginInvoke posts the next start to the UI thread without blocking, so the
                // current task can finish.
                Dispatcher.BeginInvoke(new Action(()=>
                {
                    Button_Click(this, new RoutedEventArgs());
                }));
            }

        }

        /// <summary>
        /// Uses no zero padding, so 1 hour 5 minutes 3 seconds gives "1:5:3".
        /// </summary>
        private static string FormattedTimespan(TimeSpan t)
        {
            string returnVal;
            returnVal = t.Hours + ":" + t.Minutes + ":" + t.Seconds;
            return returnVal;
        }

        /// <summary>
        /// Wraps the WPF window handle as a WinForms IWin32Window so FolderBrowserDialog opens
        /// owned by this window.
        /// </summary>
        public class OldWindow : System.Windows.Forms.IWin32Window
        {
            private IntPtr _handle;

            public OldWindow(IntPtr handle)
            {
                _handle = handle;
            }

            #region IWin32Window Members

            IntPtr System.Windows.Forms.IWin32Window.Handle
            {
                get { return _handle; }
            }
            #endregion
        }

        /// <summary>
        /// On OK, the folder is stored in defaults, which are written when the window closes, and
        /// the grid is refilled. On cancel, the previous folder and list stay.
        /// </summary>
        private void FileChooser_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog fd = new System.Windows.Forms.FolderBrowserDialog();


            if (defaults.DefaultInputPath != "")
            {
                fd.SelectedPath = defaults.DefaultInputPath;
            }

            IntPtr h = new System.Windows.Interop.WindowInteropHelper(this).Handle;

            var result = fd.ShowDialog(new OldWindow(h));

            if (result == System.Windows.Forms.DialogResult.OK )
            {
                defaults.DefaultInputPath = fd.SelectedPath;
                srcPath = fd.SelectedPath;
                FileNameLabel.Content = srcPath;
                fileList.Fill(srcPath);

                this.UpdateLayout();
            }

            

            // Checked after either outcome, so Start becomes available as soon as both folders are
            // known.
            if (srcPath != "" && srcPath != null && options.OutputFolder != "" && options.OutputFolder != null)
            {
                StartButton.IsEnabled = true;
            }

        }

        /// <summary>
        /// Sets the output folder in options, which BackgroundConvert passes as -t, and remembers
        /// it for the next session.
        /// </summary>
        private void PathChooser_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog fd = new System.Windows.Forms.FolderBrowserDialog();

            IntPtr h = new System.Windows.Interop.WindowInteropHelper(this).Handle;

            if (defaults.DefaultOutputPath != "")
            {
                fd.SelectedPath = defaults.DefaultOutputPath;
            }

            var result = fd.ShowDialog(new OldWindow(h));

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                options.OutputFolder = fd.SelectedPath;
                PathLabel.Content = fd.SelectedPath;

                defaults.DefaultOutputPath = fd.SelectedPath;
            }

            if (srcPath != "" && srcPath != null && options.OutputFolder != "" && options.OutputFolder != null)
            {
                StartButton.IsEnabled = true;
            }
        }
    }
}
