/*
 * Parses command-line arguments into one or more conversion jobs and runs each job through
 * Converter, one after another. The "CL" verb builds a single job straight from the arguments. The
 * "XML" verb loads a job or a job list from an XML file, and non-empty input and output paths
 * given on the command line replace the file's values. Each job is validated first. While a valid
 * job converts on the main thread, a background task animates a spinner on the console.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using CommandLine;
using CommandLine.Text;
using System.IO;
using CZItoTIFFConverter;
using System.Timers;
using System.Threading;


namespace CZItoTIFFConverterConsole
{
    /// <summary>
    /// Console interface into the CZItoTIFFConverter
    /// </summary>
	class Program
	{
        static void Main(string[] args)
        {
            // Verb and option names must match case exactly, and parser help and errors are
            // written to standard error.
            var options = new Action<CommandLine.ParserSettings>(settings =>
            {
                settings.CaseSensitive = true;
                settings.HelpWriter = Console.Error;
            });
            Options.JobList allJobs = null;
            CZItoTIFFOptions oneJob = null;
            string invokedVerb = "";
            object invokedVerbInstance = null;

            //NORMAL OPTIONS
            Options allOptions = new Options();
            Parser parser = new Parser(options);

            // The callback records which verb was used and its parsed options object, and the code
            // below branches on that verb. A parse failure ends the process with exit code 1.
            if (!parser.ParseArguments(args, allOptions,
                (verb, subOptions) =>
                {
                    // if parsing succeeds the verb name and correct instance
                    // will be passed to onVerbCommand delegate (string,object)
                    invokedVerb = verb;
                    invokedVerbInstance = subOptions;
                }))
            {
                Environment.Exit(1);
            }

            if (invokedVerb == "CL")
            {
                oneJob = (CZItoTIFFOptions)invokedVerbInstance;
                allJobs = new Options.JobList(oneJob);
            }
            else if (invokedVerb == "XML")
            {
                XMLOptions xmlFile = (XMLOptions)invokedVerbInstance;
                var fi = new FileInfo(xmlFile.XMLFile);
                if (!fi.Exists)
                {
                    Console.WriteLine("XML input file does not exist");
                    Environment.Exit(1);
                }
                else
                {
                    var newOptions = Options.Deserialize(xmlFile.XMLFile);
                    // Deserialize returns an object whose runtime type picks the case: a string is
                    // an error message that is printed before exiting, a single Job is wrapped in
                    // a one-item list, and a JobList is used as loaded.
                    if (newOptions.GetType() == typeof(string))
                    {
                        Console.WriteLine(newOptions);
                        Environment.Exit(1);
                    }
                    else if (newOptions.GetType() == typeof(Options.Job))
                    {
                        var opt = newOptions as CZItoTIFFOptions;
                        // Only a non-null, non-empty path from the command line replaces the value
                        // read from the XML file.
                        if (xmlFile.InputFile != "" && xmlFile.InputFile != null)
                        {
                            opt.InputFile = xmlFile.InputFile;
                        }
                        if (xmlFile.OutputFolder != "" && xmlFile.OutputFolder != null)
                        {
                            opt.OutputFolder = xmlFile.OutputFolder;
                        }

                        allJobs = new Options.JobList(opt);
                    }
                    else if (newOptions.GetType() == typeof(Options.JobList))
                    {
                        allJobs = newOptions as Options.JobList;
                    }
                    else
                    {
                        Environment.Exit(1);
                    }
                }
            }

            //MORE THAN ONE JOB CAN BE PROCESSED IN FILE
            for(int i=0;i<allJobs.ConverterJobs.Length;i++)
            {
                var job = allJobs.ConverterJobs[i];
                var checkError = Options.CheckOptions(job);
                if(checkError != "")
                {
                    // A failed check stops the whole run, showing usage text, when the job came
                    // from the command line or is the only job. In a multi-job list, only that job
                    // is skipped and the loop continues.
                    if (invokedVerb == "CL" || allJobs.ConverterJobs.Length == 1)
                    {
                        var errMessage = allOptions.GetUsage(invokedVerb);
                        errMessage += Environment.NewLine;
                        errMessage += "ERROR(S):";
                        errMessage += Environment.NewLine;
                        errMessage += checkError;

                        Console.Write(errMessage);
                        Environment.Exit(1);
                    }
                    else
                    {
                        Console.Error.WriteLine(string.Format("Ignoring converter job #{0}", i));
                        var errMessage = "ERROR(S):";
                        errMessage += Environment.NewLine;
                        errMessage += checkError;

                        Console.Write(errMessage);
                    }
                }
                else
                {
                    CZItoTIFFConverter.Converter nc = new Converter(job);

                    var f = new FileInfo(job.InputFile);

                    var fName = f.Name;
                    // Long names keep only their last 35 characters after a "..." prefix. For
                    // example, a 50-character name is shown as 38 characters.
                    if(fName.Length>35)
                    {
                        fName = "..." + fName.Substring(fName.Length - 35);
                    }

                    int counter = 0;
                    bool stopTask = false;

                    Task t = Task.Factory.StartNew(() =>
                    {
                        System.Timers.Timer aTimer = new System.Timers.Timer();
                        // The timer uses its default interval of 100 ms. Each tick redraws the
                        // status line in place with the next spinner glyph.
                        aTimer.Elapsed += new ElapsedEventHandler((o, a) =>
                        {
                            string prog = "";
                            // counter cycles 0 to 3 and picks one of four glyphs, so the line
                            // looks like a rotating bar.
                            switch (counter)
                            {
                                case 0:
                                    prog = "-";
                                    break;
                                case 1:
                                    prog = "\\";
                                    break;
                                case 2:
                                    prog = "|";
                                    break;
                                case 3:
                                    prog = "/";
                                    break;
                            }
                            counter++;
                            if(counter==4)
                            {
                                counter = 0;
                            }
                            Console.CursorLeft = 0;
                            Console.Write("\rConverting File: " + fName + " " + prog + "  ");
                            Console.CursorLeft = 0;
                        });
                        aTimer.Enabled = true;
                        aTimer.Start();

                        // This keeps the task, and with it the timer, alive until the main thread
                        // sets stopTask. It is checked once a second, so the spinner may run up to
                        // a second after conversion ends.
                        while(!stopTask)
                            Thread.Sleep(1000);

                        aTimer.Stop();
                        aTimer.Dispose();
                    });
                    
                    // Conversion runs synchronously on the main thread, and the spinner task only
                    // displays progress.
                    nc.Convert(false);

                    nc = null;

                    stopTask = true;
                    GC.WaitForPendingFinalizers();
                   
                    // The main thread waits for the spinner task to stop its timer before printing
                    // the result, so a late tick cannot overwrite the final message.
                    while(!t.IsCompleted)
                        Thread.Sleep(100);

                    t.Dispose();   

                    // Setting the cursor position throws IOException when output is not an
                    // interactive console, so the error is ignored here.
                    try
                    {
                        Console.CursorLeft = 0;
                    }
                    catch (IOException)
                    {
                    }
                    // The trailing spaces cover any leftover spinner text on the same line.
                    Console.WriteLine("File " + fName + " converted.                ");
                }
            }
        }
	}
}
