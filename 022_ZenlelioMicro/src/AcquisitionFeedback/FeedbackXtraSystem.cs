/*
 * Carries out the system-level actions available to experiment feedback scripts. These are
 * appending text lines to a log file placed next to the experiment's storage file, starting
 * external programs, and playing a beep or a wave file. Each action writes an info entry to the
 * application log before it runs, and failures propagate to the calling script.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Media;
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.AcquisitionFeedback
{
    // ReSharper disable once ClassNeverInstantiated.Global
    public class FeedbackXtraSystem
    {
        /// <summary>
        /// Supplies the storage file name that fixes the folder and the default name of log files.
        /// </summary>
        private readonly ExperimentContext context;

        private static readonly ILog2 Logger = Log4NetWrapper.GetLogger(typeof(FeedbackXtraSystem));

        public FeedbackXtraSystem(ExperimentContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// Derives the default log name from the storage file: for a storage file Scan.img the line
        /// goes to Scan_Log.txt in the same folder.
        /// </summary>
        public string AppendLogLine(string logMessage)
        {
            return AppendLogLine(logMessage, Path.GetFileNameWithoutExtension(context.StorageHelper.FileName) + "_Log");
        }

        public string AppendLogLine(string logMessage, string logFileName)
        {
            // Whatever extension logFileName carries is replaced by .txt, so notes.log becomes
            // notes.txt; a rooted logFileName makes Path.Combine ignore the storage folder.
            string fullLogPath = Path.Combine(Path.GetDirectoryName(context.StorageHelper.FileName), Path.ChangeExtension(logFileName, "txt"));
            try
            {
                Logger.Info("FeedbackXtraSystemAction executed: AppendLogLine");
                // Opens in append mode, creating the file when missing, and closes it after every
                // line, so each call reopens the file.
                using (StreamWriter logFile = new StreamWriter(fullLogPath, true))
                {
                    logFile.WriteLine(logMessage);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return fullLogPath;
        }

        /// <summary>
        /// The int, bool and double overloads format with ToString, so a bool is written as True or
        /// False and a double uses the current culture's decimal separator.
        /// </summary>
        public string AppendLogLine(int logMessage)
        {
            return AppendLogLine(logMessage.ToString());
        }

        public string AppendLogLine(bool logMessage)
        {
            return AppendLogLine(logMessage.ToString());
        }

        public string AppendLogLine(double logMessage)
        {
            return AppendLogLine(logMessage.ToString());
        }

        public void ExecuteExternalProgram(string exeFilePath)
        {
            ExecuteExternalProgram(exeFilePath, string.Empty);
        }

        public void ExecuteExternalProgram(string exeFilePath, string arguments)
        {
            try
            {
                using (Process processToExecute = new Process())
                {
                    processToExecute.StartInfo.FileName = exeFilePath;
                    processToExecute.StartInfo.Arguments = arguments;
                    Logger.InfoFormat("FeedbackXtraSystemAction executed: ExecuteExternalProgram {0} {1}", exeFilePath, arguments);
                    // Start returns once the program is launched; the script does not wait for it to
                    // exit.
                    processToExecute.Start();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void PlaySound()
        {
            Logger.InfoFormat("FeedbackXtraSystemAction executed: PlaySound");
            SystemSounds.Beep.Play();
        }

        public void PlaySound(string waveFilePath)
        {
            try
            {
                Logger.InfoFormat("FeedbackXtraSystemAction executed: PlaySound of wave file {0}", waveFilePath);
                SoundPlayer soundPlayer = new SoundPlayer { SoundLocation = waveFilePath };
                // Play loads and plays the file on another thread, so the call returns before
                // playback ends; a missing or invalid file raises its exception here.
                soundPlayer.Play();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
