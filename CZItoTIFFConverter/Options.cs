using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using CommandLine;
using CommandLine.Text;

namespace CZItoTIFFConverter
{
    /// <summary>
    /// The verbs of the console: CL converts one file given on the command line, XML the jobs of
    /// an XML job file.
    /// </summary>
    public class Options
    {
        public Options()
        {
            CLVerb = new CZItoTIFFOptions();
            XMLVerb = new XMLOptions();
        }

        [VerbOption("CL", HelpText = "Convert one CZI file with the options given on the command line.")]
        public CZItoTIFFOptions CLVerb { get; set; }

        [VerbOption("XML", HelpText = "Convert the jobs of an XML job file.")]
        public XMLOptions XMLVerb { get; set; }

        /// <summary>
        /// The usage text of a verb, or the list of verbs when the verb is unknown.
        /// </summary>
        [HelpVerbOption]
        public string GetUsage(string verb)
        {
            return HelpText.AutoBuild(this, verb);
        }

        /// <summary>
        /// Reads an XML job file whose root is a Job or a JobList. Returns the Job or the JobList,
        /// or the error message when the file can't be used.
        /// </summary>
        public static object Deserialize(string path)
        {
            try
            {
                var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                string root;
                using (XmlReader reader = XmlReader.Create(path, settings))
                {
                    reader.MoveToContent();
                    root = reader.LocalName;
                }

                Type type;
                if (root == "Job")
                {
                    type = typeof(Job);
                }
                else if (root == "JobList")
                {
                    type = typeof(JobList);
                }
                else
                {
                    return string.Format("XML file {0}: the root element must be Job or JobList, not {1}.", path, root);
                }

                using (XmlReader reader = XmlReader.Create(path, settings))
                {
                    object result = new XmlSerializer(type).Deserialize(reader);
                    var list = result as JobList;
                    if (list != null && (list.ConverterJobs == null || list.ConverterJobs.Length == 0))
                    {
                        return string.Format("XML file {0} holds no job.", path);
                    }

                    return result;
                }
            }
            catch (Exception ex)
            {
                string message = ex.InnerException != null ? ex.Message + " " + ex.InnerException.Message : ex.Message;
                return string.Format("XML file {0} can't be read: {1}", path, message);
            }
        }

        /// <summary>
        /// Checks one job. Returns "" when the job can run, else its errors, one a line.
        /// </summary>
        public static string CheckOptions(CZItoTIFFOptions job)
        {
            var errors = new StringBuilder();
            if (string.IsNullOrEmpty(job.InputFile))
            {
                errors.AppendLine("No input file given (-i).");
            }
            else if (!File.Exists(job.InputFile))
            {
                errors.AppendLine(string.Format("Input file {0} does not exist.", job.InputFile));
            }
            else if (!string.Equals(Path.GetExtension(job.InputFile), ".czi", StringComparison.OrdinalIgnoreCase))
            {
                errors.AppendLine(string.Format("Input file {0} is no CZI file.", job.InputFile));
            }

            if (string.IsNullOrEmpty(job.OutputFolder))
            {
                errors.AppendLine("No output folder given (-t).");
            }
            else if (!Directory.Exists(job.OutputFolder))
            {
                errors.AppendLine(string.Format("Output folder {0} does not exist.", job.OutputFolder));
            }

            if (job.Quality < 1 || job.Quality > 100)
            {
                errors.AppendLine(string.Format("JPEG quality {0} is not within 1 to 100 (-q).", job.Quality));
            }

            if (job.Writers < 1 || job.Writers > 98)
            {
                errors.AppendLine(string.Format("Number of writers {0} is not within 1 to 98 (-w).", job.Writers));
            }

            if (!Enum.IsDefined(typeof(Divisor), job.Zoom))
            {
                errors.AppendLine(string.Format("Zoom divisor {0} is not one of d1, d2, d4 ... d256 (-z).", job.Zoom));
            }

            return errors.ToString();
        }

        /// <summary>
        /// One job of an XML job file (root element Job).
        /// </summary>
        public class Job : CZItoTIFFOptions
        {
        }

        /// <summary>
        /// The jobs of an XML job file (root element JobList, the jobs as Job elements in
        /// ConverterJobs), or the one job given on the command line.
        /// </summary>
        public class JobList
        {
            public JobList()
            {
            }

            public JobList(CZItoTIFFOptions job)
            {
                ConverterJobs = new CZItoTIFFOptions[] { job };
            }

            [XmlArrayItem("Job", typeof(Job))]
            public CZItoTIFFOptions[] ConverterJobs { get; set; }
        }
    }
}
