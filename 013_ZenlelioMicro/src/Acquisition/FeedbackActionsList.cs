/*
 * Supplies two fixed, sorted lists of call signatures for feedback scripts: experiment and
 * hardware actions under the Actions. prefix, and system extras under the Xtra.System. prefix.
 * Each list is built on the first read of its property and kept in a static field. Every later
 * read returns that same instance.
 */
using System.Collections.Generic;

namespace Zenlelio.Micro.Acquisition
{
    public static class FeedbackActionsList
    {
        /// <summary>
        /// Prefixed to each entry when the list is built, so the stored strings already contain it,
        /// e.g. "Actions.StopExperiment()". The example scripts call these members through the same
        /// prefix.
        /// </summary>
        public static readonly string ActionsString = "Actions.";
        public static readonly string XtraSystemString = "Xtra.System.";

        /// <summary>
        /// Null until Actions is first read, and from then on holds the one shared list.
        /// </summary>
        private static List<string> actions;
        public static List<string> Actions
        {
            get
            {
                // Only the first read builds the list. Later reads hand out the same mutable
                // instance, so an entry a caller adds or removes is seen by every later reader.
                if (actions == null)
                {
                    actions = CreateActionsList();
                }                    
                return actions;
            }
        }

        private static List<string> xtras;
        public static List<string> Xtras
        {
            get
            {
                if (xtras == null)
                {
                    // Uses the same build-once caching as Actions, with its own field, so each
                    // list is created independently on its own first read.
                    xtras = CreateXtrasList();
                }
                return xtras;
            }
        }

        /// <summary>
        /// Overloads are listed as separate entries, so both SetTimeSeriesInterval forms and both
        /// SetExposureTime forms appear. Parameter types and names are part of the shown text.
        /// </summary>
        private static List<string> CreateActionsList()
        {
            var actionsList = new List<string>();
            actionsList.Add(FeedbackActionsList.ActionsString + "SetTimeSeriesInterval(double intervalInMs)");
            actionsList.Add(FeedbackActionsList.ActionsString + "SetTimeSeriesInterval(double interval, TimeUnit unit)");
            actionsList.Add(FeedbackActionsList.ActionsString + "StopExperiment()");
            actionsList.Add(FeedbackActionsList.ActionsString + "PauseExperiment()");
            actionsList.Add(FeedbackActionsList.ActionsString + "ContinueExperiment()");
            actionsList.Add(FeedbackActionsList.ActionsString + "SetMarker(string markerText)");
            actionsList.Add(FeedbackActionsList.ActionsString + "SetStagePosition(double positionXInMicrometer, double positionYInMicrometer)");
            actionsList.Add(FeedbackActionsList.ActionsString + "SetFocusPosition(double positionInMicrometer)");
            actionsList.Add(FeedbackActionsList.ActionsString + "SetExposureTime(int channelIndex, double exposureTimeInMs)");
            actionsList.Add(FeedbackActionsList.ActionsString + "SetExposureTime(int trackIndex, int channelIndex, double exposureTimeInMs)");
            actionsList.Add(FeedbackActionsList.ActionsString + "ExecuteHardwareSetting(string settingNameInExperimentSettingsPool)");
            actionsList.Add(FeedbackActionsList.ActionsString + "ExecuteHardwareSettingFromFile(string hardwareSettingFilePath)");
            actionsList.Add(FeedbackActionsList.ActionsString + "RunRepetitionScript()");
            actionsList.Add(FeedbackActionsList.ActionsString + "JumpToBlock(int newBlockIndex)");
            actionsList.Add(FeedbackActionsList.ActionsString + "JumpToNextBlock()");
            actionsList.Add(FeedbackActionsList.ActionsString + "JumpToPreviousBlock()");

            // CompareTo is a culture-aware comparison, not an ordinal one. Because every entry
            // shares the prefix, the member name decides the order: Actions.ContinueExperiment()
            // comes before Actions.StopExperiment(). The two SetExposureTime overloads stay
            // adjacent, with the channelIndex form first because c precedes t.
            actionsList.Sort((action1, action2) => action1.CompareTo(action2));
            return actionsList;
        }

        private static List<string> CreateXtrasList()
        {
            var xtrasList = new List<string>();
            xtrasList.Add(FeedbackActionsList.XtraSystemString + "AppendLogLine(string logMessage)");
            xtrasList.Add(FeedbackActionsList.XtraSystemString + "AppendLogLine(string logMessage, string logFileName)");
            xtrasList.Add(FeedbackActionsList.XtraSystemString + "PlaySound()");
            xtrasList.Add(FeedbackActionsList.XtraSystemString + "PlaySound(string waveFilePath)");
            xtrasList.Add(FeedbackActionsList.XtraSystemString + "ExecuteExternalProgram(string exeFilePath)");
            xtrasList.Add(FeedbackActionsList.XtraSystemString + "ExecuteExternalProgram(string exeFilePath, string arguments)");

            // Sorted the same way, so the AppendLogLine, ExecuteExternalProgram and PlaySound
            // pairs each end up next to each other, in that order.
            xtrasList.Sort((action1, action2) => action1.CompareTo(action2));
            return xtrasList;
        }
    }
}
