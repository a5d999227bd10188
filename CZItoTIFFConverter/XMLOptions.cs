using CommandLine;

namespace CZItoTIFFConverter
{
    /// <summary>
    /// Options of the XML verb: a job file, and an input file and output folder that replace those
    /// of a file holding a single job.
    /// </summary>
    public class XMLOptions
    {
        [Option('x', "xml", Required = true, HelpText = "XML job file holding one job (Job) or several (JobList).")]
        public string XMLFile { get; set; }

        [Option('i', "input", HelpText = "Input CZI file; replaces the one of a single job.")]
        public string InputFile { get; set; }

        [Option('t', "target", HelpText = "Output folder; replaces the one of a single job.")]
        public string OutputFolder { get; set; }
    }
}
