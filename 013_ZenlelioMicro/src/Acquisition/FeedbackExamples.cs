/*
 * Provides sixteen sample feedback scripts as a list that is built on the first read of Examples
 * and then cached. Each entry carries a numbered title, a description and three script texts. By
 * their own comments, these run once on experiment start, again whenever an observed value
 * changes, and once on experiment stop; an empty string leaves that field blank. The scripts call
 * the signatures kept by FeedbackActionsList through its Actions. and Xtra.System. prefixes, and
 * they read hardware, experiment and environment values as observables. Nothing here parses or
 * runs them; they are plain text.
 */
using System.Collections.Generic;

namespace Zenlelio.Micro.Acquisition
{
    /// <summary>
    /// Static, so there is one set of examples per application domain, shared by every reader and
    /// holding no per-instance state.
    /// </summary>
    public static class FeedbackExamples
    {
        /// <summary>
        /// Stays null until the first read of Examples, then points at the one list handed out from
        /// then on; nothing in this class resets it.
        /// </summary>
        private static List<FeedbackExample> examples;

        /// <summary>
        /// List of examples for hardware feedback scripting.
        /// </summary>
        public static List<FeedbackExample> Examples
        {
            get
            {
                // Only the first read builds the list. Later reads return the same mutable
                // instance, so an entry a caller adds, removes or reorders is seen by every other
                // reader, and the examples are never rebuilt to undo it.
                if (examples == null)
                {
                    // The field is assigned only after CreateExamplesList returns. If the build
                    // throws, the field stays null and the next read tries again.
                    examples = CreateExamplesList();
                }
                return examples;
            }
        }

        /// <summary>
        /// Creates new FeedbackExample objects on each call, but only the Examples getter calls it,
        /// so it runs once while the cache is set. Readers see the entries in this order. The
        /// numbers in the titles are typed text, not derived from position, so adding or removing
        /// an entry means renumbering the later titles by hand. Entries 4 to 7, 11, 15 and 16
        /// assign a variable in the start script that the repeated script then tests or updates.
        /// Their texts belong together, so renaming a variable in one field means renaming it in
        /// the others.
        /// </summary>
        private static List<FeedbackExample> CreateExamplesList()
        {
            // The five strings go, in order, to the title, the description, the start script, the
            // repeated script and the stop script, as example 3's texts show. The scripts use
            // Python syntax, whose if blocks depend on indentation, so they are written as
            // verbatim strings that keep line breaks and leading spaces. A doubled quote inside
            // one yields a single quote. Backslashes are not escapes in a verbatim string, so a
            // separator written as \\ reaches the script as two backslashes, which the script
            // language then reads as one.
            return new List<FeedbackExample>
                {
                    new FeedbackExample(
                        "1. Simple example for an observable and a conditionally executed action",
                        "An action is executed when the value of a specified observable fulfills a specified condition. The action is executed repeatedly as long as the conditiion is fulfilled.",
                        "",
                        @"# Express a condition with an observable in an if statement and specify the action which should be executed when the condition is fulfilled. The condition needs to result in a True/False statement. The action is executed everytime when script runs and the condition is fulfilled. Without any observable no script run will be triggered. Script will be executed when the value of an observable has changed.
if ZenService.Hardware.IncubationChannel1Temperature > 22:
    ZenService.Actions.ExecuteHardwareSetting(""EmptyBeforeSetting"")",
                        ""),
                        
                    new FeedbackExample(
                        "2. Simple example with two or more conditions for an action",
                        "The 'Simple example' specified only condition which needed to be fulfilled. But conditions can be combined with 'and', 'or' and 'not(condition)'",
                        "",
                        @"# Example for 'and' combination -> both/all conditions need to be fulfilled
if ZenService.Hardware.IncubationChannel1Temperature > 22 and ZenService.Experiment.CurrentTimePointIndex < 10:
    ZenService.Actions.ExecuteHardwareSetting(""EmptyBeforeSetting"")

# Example for 'or' combination -> only one condition needs to be fulfilled
if ZenService.Hardware.IncubationChannel1Temperature > 22 or ZenService.Experiment.IsExperimentPaused:
    ZenService.Actions.ExecuteHardwareSetting(""EmptyBeforeSetting"")

# Example for 'not(condition)' combination -> the condition in brackets is not allowed to be fulfilled
if ZenService.Hardware.IncubationChannel1Temperature > 22 and not(ZenService.Experiment.IsExperimentPaused):
    ZenService.Actions.ExecuteHardwareSetting(""EmptyBeforeSetting"")
    
# With brackes any number of conditions can be combined
if (ZenService.Hardware.IncubationChannel1Temperature > 22 or ZenService.Experiment.CurrentTimePointIndex > 10) and not (ZenService.Experiment.IsExperimentPaused):
    ZenService.Actions.ExecuteHardwareSetting(""EmptyBeforeSetting"")",
                        ""),
                        
                        new FeedbackExample(
                        "3. Differences between the three script editor text fields",
                        "The script editor consists of 3 text fields where code of the middle one is executed repeatedly and the other two only once on experiment start/stop.",
                        @"# This script code is executed only once on experiment start. You can execute any action.
ZenService.Hardware.IncubationChannel1IsEnabled = True",
                        @"# This script code is executed repeatedly when the value of an observable has changed. As long as the condition is fulfilled the action is executed repeatedly.
if ZenService.Hardware.IncubationChannel1Temperature > 22:
    ZenService.Actions.ExecuteHardwareSetting(""EmptyBeforeSetting"")",
                        @"# This script code is executed only once on experiment stop. You can execute any action.
ZenService.Hardware.IncubationChannel1IsEnabled = False"),

                    new FeedbackExample(
                        "4. Using global variables for intial values and storage (e.g. counting)",
                        "The editor field for single execution on experiment start can be used to name global storage variables",
                        @"ZenService.Hardware.IncubationChannel1IsEnabled = True
# Name a global variable like a counter and set an initial value
counter = 0",
                        @"# Define an observable whose value changes so a script run is triggered
if ZenService.Hardware.IncubationChannel1Temperature > 22:
    # Increase counter everytime when temperature is above 22
    counter = counter + 1

# Stop Experiment when temperature was 100 times above 22
if counter >= 100:
    ZenService.Actions.StopExperiment()",
                        "ZenService.Hardware.IncubationChannel1IsEnabled = False"),

                    new FeedbackExample(
                        "5. Singular action execution with lock variable",
                        "Example for an action which is executed only once when the observable value is reached the first time. This is done with a global lock variable.",
                        @"ZenService.Hardware.IncubationChannel1IsEnabled = True

# Specify a global variable as an lock indicator that an action has already been executed and set it initally to False.
alreadyDone = False",
                        @"# Use the not(alreadyDone) lock statement to determine that the action hasn't been executed yet. Don't forget to set alreadyDone to True when action is executed!
if ZenService.Hardware.IncubationChannel1Temperature > 22 and not(alreadyDone):
    ZenService.Actions.ExecuteHardwareSetting(""EmptyBeforeSetting"")
    alreadyDone = True",
                        "ZenService.Hardware.IncubationChannel1IsEnabled = False"),

                    new FeedbackExample(
                        "6. Singular action execution with reset",
                        "Same as the 'Singular action execution' example but this time with the possibility to reenable the execution of the locked action.",
                        @"ZenService.Hardware.IncubationChannel1IsEnabled = True

# Specify a global variable as an lock indicator that an action has already been executed and set it initally to False.
alreadyDone = False",
                        @"# Use the not(alreadyDone) lock statement to determine that the action hasn't been executed yet. Don't forget to set alreadyDone to True when action is executed!
if ZenService.Hardware.IncubationChannel1Temperature > 22 and not(alreadyDone):
    ZenService.Actions.ExecuteHardwareSetting(""EmptyBeforeSetting"")
    alreadyDone = True

# Reenable possibility of action being executed by setting variable alreadyDone back to False in dependency of any condition.
if ZenService.Hardware.IncubationChannel1Temperature < 19 and alreadyDone:
    alreadyDone = False",
                        "ZenService.Hardware.IncubationChannel1IsEnabled = False"),

                    new FeedbackExample(
                        "7. All together: Counting and Locking",
                        "This example counts how often an experiment is paused. Counting is used to count the number of pauses and locking is used to prevent that the counter is increased while beeing paused.",
                        @"ZenService.Hardware.IncubationChannel1IsEnabled = True
# Use a global variable to count the number of pauses
pausedCounter = 0
# Specify a global lock to prevent that the counter is increased while experiment is paused for a longer time. Only name the real switches to paused state should be counted.
oldPausedState = False",
                        @"# Use the lock to check that counter is increased only when experiment is switched to pause. Reset lock when experiment is continued so next pause can be counted again!
if ZenService.Experiment.IsExperimentPaused and not(oldPausedState):
    pausedCounter = pausedCounter + 1
    oldPausedState = True
elif not(ZenService.Experiment.IsExperimentPaused) and oldPausedState:
    oldPausedState = False
    
# Another observable causes the experiment to be paused and causes the script to be executed repeatedly as long as condition is fulfilled.
if ZenService.Hardware.IncubationChannel1Temperature > 22:
    ZenService.Actions.PauseExperiment()
else:
    ZenService.Actions.ContinueExperiment()

# Make any condition for the counter variable to execute an action. In this case the experiment is stopped when it was paused 5 times.
if pausedCounter >= 5:
    ZenService.Actions.StopExperiment()",
                        "ZenService.Hardware.IncubationChannel1IsEnabled = False"),

                    new FeedbackExample(
                        "8. Executing an action only on value change",
                        "Using the HasChanged(\"observaleId\") method to execute an action only on value change",
                        "# Use a global variable to count the number of pauses\r\npausedCounter = 0",
                        @"# On simple occurances it is possible to use the HasChanged(""observableId"") method instead of a custom lock mechanism. Where available the HasChanged(""observableId"") method takes an observable name as parameter. HasChanged(""observableId"") returns true whenever the specified observable has changed since last script run; otherwise false. So it might not be suitable for situations when an observable changes very often and/or when really a singular execution is desired.

# The observable id can be passed with or without the 'ZenService' or 'Experiment' prefix when the correct method is called; e.g. ZenService.Hardware.HasChanged(""IsExperimentPaused"") wouldn't work because 'IsExperimentPaused' is not a member of 'Hardware'.
if ZenService.Experiment.IsExperimentPaused and ZenService.Experiment.HasChanged(""IsExperimentPaused""):
    pausedCounter = pausedCounter + 1

# Example with 'Experiment' prefix    
if ZenService.Experiment.IsExperimentPaused and ZenService.Experiment.HasChanged(""Experiment.IsExperimentPaused""):
    pausedCounter = pausedCounter + 1

# Example with full id and 'ZenService.Experiment' prefix    
if ZenService.Experiment.IsExperimentPaused and ZenService.Experiment.HasChanged(""ZenService.Experiment.IsExperimentPaused""):
    pausedCounter = pausedCounter + 1
    
# Make any condition for the counter variable to execute an action. In this case the experiment is stopped when it was paused 3 times.
if pausedCounter >= 9:
    ZenService.Actions.StopExperiment()",
                        ""),

                    new FeedbackExample(
                        "9. Log any information into a text file",
                        "Any information can be logged into a text file which is placed in the image output folder",
                        @"ZenService.Hardware.IncubationChannel1IsEnabled = True
ZenService.Hardware.IncubationChannel1Temperature = 40;",
                        @"# Use the AppendLogLine() action to create a log file of any information. Each call appends a new line to a text file. The text file is created if necessary. The text file is put into the image output folder. When no log file name is specified a standard name is used. The standard name consists of the output image name and a ""_Log"" suffix.
ZenService.Xtra.System.AppendLogLine(str(ZenService.Hardware.IncubationChannel1Temperature))

# AppendLogLine() with a specified log file name. The text file is still put into the image output folder. 
ZenService.Xtra.System.AppendLogLine(str(ZenService.Hardware.IncubationChannel1Temperature), ""MyLogFileName"")

# You can store as much information as you want into one line by string concatenation with the '+' operator.  
ZenService.Xtra.System.AppendLogLine(""Temperature: "" + str(ZenService.Hardware.IncubationChannel1Temperature), ""MyLogFileName2"")

# You can use the concatenation to create tables as comma separated value text files. These csv text files can be openend with programs like Excel for further evaluation
ZenService.Xtra.System.AppendLogLine(str(ZenService.Experiment.CurrentTimePointIndex) + "";"" + str(ZenService.Hardware.IncubationChannel1Temperature), ""TimepointTemperatureLog"")",
                        "ZenService.Hardware.IncubationChannel1IsEnabled = False"),

                    new FeedbackExample(
                        "10. String composition and formatting of numbers (e.g. Time and Date)",
                        "Using python script string operators to compose a formatted output string of current time and date",
                        "",
                        @"# The current time and date is fractioned into elemental components of hour, minute, second, year, month and day. If you want to log the current time and date then you have to concatenate those values to a time string of your formatation. In python script you have several possibilities to concatenate strings and to format numbers with leading zeros. One possibility is to use str(yourValue).zfill(numberOfDigits) and concatenate the parts with the '+' operator.
ZenService.Xtra.System.AppendLogLine(""1. "" + str(ZenService.Environment.CurrentTimeHour).zfill(2) + "":"" + str(ZenService.Environment.CurrentTimeMinute).zfill(2) + "":"" + str(ZenService.Environment.CurrentTimeSecond).zfill(2) + "" on "" + str(ZenService.Environment.CurrentDateYear).zfill(4) + ""-"" + str(ZenService.Environment.CurrentDateMonth).zfill(2) + ""-"" + str(ZenService.Environment.CurrentDateDay).zfill(2))

# A second possibility is to use the python string formatting (%) operator. The usage is: '""yourFormatString"" % (yourValuesInOrderOfUsageInYouFormatString)'. 
ZenService.Xtra.System.AppendLogLine(""2. %02d:%02d:%02d on %04d-%02d-%02d"" % (ZenService.Environment.CurrentTimeHour, ZenService.Environment.CurrentTimeMinute, ZenService.Environment.CurrentTimeSecond, ZenService.Environment.CurrentDateYear, ZenService.Environment.CurrentDateMonth, ZenService.Environment.CurrentDateDay))",
                        ""),
                        
                    new FeedbackExample(
                        "11. Execute an external program",
                        "Execute an external program by passing the exe file path and optionally any arguments the program would accept.",
                        @"# Create global variable to store the log file path. This is needed to be able to pass the log file path to the ExecuteExternalProgram() method as optional argument
logFilePath = """"
ZenService.Hardware.IncubationChannel1IsEnabled = True
ZenService.Hardware.IncubationChannel1Temperature = 40;",
                        @"# Create a text file with a table of comma separated values and store the log file path.
logFilePath = ZenService.Xtra.System.AppendLogLine(str(ZenService.Experiment.CurrentTimePointIndex) + "";"" + str(ZenService.Hardware.IncubationChannel1Temperature))

# CAUTION: This example code is located here in the repetitive script editor field for better readability. In real usage this example code would be placed in the bottom script editor field so it is executed only once on experiment stop.

# You can execute any program by passing the full program exe file path. Be aware that backslash '\' is an escape character in python (see http://docs.python.org/reference/lexical_analysis.html#literals). So a path like ""C:\Windows\notepad.exe"" would result in an error because '\n' is the literal for a linefeed. So either you have to use two backslashes '\\' for folder separation or you have to use the rawstring 'r' operator to indicate that the path string should be used as raw string.
ZenService.Xtra.System.ExecuteExternalProgram(""C:\\Windows\\notepad.exe"")
ZenService.Xtra.System.ExecuteExternalProgram(r""C:\Windows\notepad.exe"")

# Optionally a string of command line arguments can be passed to the execute method. This arguments string strongly depends on the possible command line parameters of the exe file. 
# e.g. Notepad can be started with a text file path as command line parameter
ZenService.Xtra.System.ExecuteExternalProgram(r""C:\Windows\notepad.exe"", str(logFilePath))

# e.g. Excel can also be started with a file path as command line parameter but also with an additional '/r' flag to indicate that this file must be opened as readonly.
ZenService.Xtra.System.ExecuteExternalProgram(r""C:\Program Files (x86)\Microsoft Office\Office14\EXCEL.EXE"", ""/r "" + str(logFilePath))",
                        "ZenService.Hardware.IncubationChannel1IsEnabled = False"),

                    new FeedbackExample(
                        "12. Play a sound file",
                        "Play a sound file for any information about the occurance of an event",
                        "",
                        @"# Play warning beep. Keep in mind that sound hardware and speakers are required.
if ZenService.Hardware.IncubationChannel1Temperature > 35:
    ZenService.Xtra.System.PlaySound()
    ZenService.Actions.SetMarker(""Temperature too high!"")",
                        @"# It is possible to play a custom wave file by passing the full file path to the PlaySound method (remember the two '\\' for folder separation in Python)
ZenService.Xtra.System.PlaySound(""D:\\OBBEVIK\\Main\\Source\\Zenlelio.Micro.Resources\\sounds\\ringin.wav"")"),

                    new FeedbackExample(
                        "13. Set the exposure time of a specific channel",
                        "The exposure time can be set for every channel independently",
                        "",
                        @"# To set the exposure time you need to specify which channel is meant. This is done with a 1-based channel index parameter passed to the SetExposureTime method. The index depends on the channels list of the channels control. The exposure time itself is set in milliseconds. If you want to set the exposure time of 2 or more channels then you need to call the SetExposureTime method for each channel separately.
if ZenService.Experiment.CurrentTimePointIndex > 10:
    ZenService.Actions.SetExposureTime(1, 200)
    ZenService.Actions.SetExposureTime(2, 200)
    
# For multi camera usage (e.g. DualCamera) there is a SetExposureTime method with an additional track index (also 1-based) parameter. With this method you specify the track first and then the index of the channel within the track; e.g. if you have 2 tracks with 2 channels each and you want to set the exposure time of the 2nd channel of the 2nd track then you have to use the SetExposureTime method with 3 parameter - SetExposureTime(trackIndex, channelIndex, exposureTime)
if ZenService.Experiment.CurrentTimePointIndex > 10:
    ZenService.Actions.SetExposureTime(2, 2, 200)",
                        ""),

                    new FeedbackExample(
                        "14. Executing a hardware setting",
                        "Executing a hardware setting located in experiment settings pool or as file on disk.",
                        "",
                        @"# Possibility 1: Execute an hardware setting which is located in the local settings pool of this experiment: Specifiy the name of the hardware setting and call ExecuteHardwareSetting.
if ZenService.Experiment.CurrentTimePointIndex > 5:
    ZenService.Actions.ExecuteHardwareSetting(""SettingAsPartOfThisExperiment"")

# Possibility 2: Execute an hardware setting which is located as file on disk: Specify the full file path (including file extension) and call ExecuteHardwareSettingFromFile (two '\\' for folder separation in Python).
if ZenService.Experiment.CurrentTimePointIndex > 10:
    ZenService.Actions.ExecuteHardwareSettingFromFile(""C:\\Users\\jsmith\\Documents\\Carl Zenlelio\\ZEN\\Documents\\Hardware Settings\\FromFile.czhws"")",
                        ""),

                    new FeedbackExample(
                        "15. Deferred experiment start on any hardware or environment occasion",
                        "The experiment can be paused immediately on start and then continued when any hardware or environemnt condition is fullfilled.",
                        @"ZenService.Hardware.IncubationChannel1IsEnabled = True

# Pause experiment immediately
ZenService.Actions.PauseExperiment()
alreadyStarted = False",
                        @"# Deferred experiment continuation on temperature reaching desired level
if ZenService.Hardware.IncubationChannel1Temperature >= 30 and not(alreadyStarted):
    alreadyStarted = True
    ZenService.Actions.ContinueExperiment()",
                        "ZenService.Hardware.IncubationChannel1IsEnabled = False"),

                    new FeedbackExample(
                        "16. Changing the time series interval and usage of the TimeUnit enumeration",
                        "The time series interval can be set by passing a number and a TimeUnit",
                        @"ZenService.Hardware.IncubationChannel1IsEnabled = True
alreadyExecuted1 = False
alreadyExecuted2 = False",
                        @"# SetTimeSeriesInterval is available in 2 variants: The first one uses a default time unit of milliseconds and the second one lets you specify the unit by using 'TimeUnit'
# Available units are: TimeUnit.ms, TimeUnit.s, TimeUnit.min, TimeUnit.h, TimeUnit.days

if ZenService.Hardware.IncubationChannel1Temperature > 25 and not(alreadyExecuted1):
    # Set TimeSeries Interval to 200 ms (the parameter less method has ms has default unit)
    ZenService.Actions.SetTimeSeriesInterval(200)
    alreadyExecuted1 = True
    
if ZenService.Hardware.IncubationChannel1Temperature > 30 and alreadyExecuted1 and not(alreadyExecuted2):
    # Set TimeSeries interval to 2 minutes by passing TimeUnit.min as second parameter
    ZenService.Actions.SetTimeSeriesInterval(2, TimeUnit.min)
    alreadyExecuted2 = True",
                        "ZenService.Hardware.IncubationChannel1IsEnabled = False")
                };
        }
    }
}
