/*
 * Application extension named Analysis. On start it installs a fresh Python scripter item list and
 * creates a PythonScripter if none exists yet. It then deletes DynFeatures*.dll files from the
 * program folder, ensures a MeasureFeedback exists and adds an Analysis Wizard item to the
 * Analysis tab of the left tool area. On shutdown it saves the current measurement script's file
 * name and folder under the Measurement settings section.
 */
using System.IO;
using Zenlelio.Micro.Analyzing.Extra;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Analyzing.Script;
using Zenlelio.Micro.UI.Configuration;

namespace Zenlelio.Micro.Analyzing
{
    public class AnalysisModule : ApplicationExtension
    {
        public AnalysisModule()
        {
            this.Name = "Analysis";
            this.Description = "Analysis module"; 
        }

        protected override void InitializeCore(object application, ExtensionInitializeMode moduleInitializeMode, object parameters)
        {
            // ProcList is always replaced, but an existing Scripter is kept. If another module has
            // already set one, that instance stays in use.
            FeatureManager.Instance.ProcList = new PythonScripterItems();
            if (FeatureManager.Instance.Scripter == null)
            {
                FeatureManager.Instance.Scripter = new PythonScripter();
            }

            // Deletes every file in the program folder matching DynFeatures*.dll before the
            // environment and GUI are set up.
            var directoryInfo = new DirectoryInfo(ApplicationEnvironment.ProgramPath);
            foreach (var fileInfo in directoryInfo.GetFiles("DynFeatures*.dll"))
            {
                fileInfo.Delete();
            }
            InitializeEnvironment();
            InitializeGui();
        }

        /// <summary>
        /// Any exception while creating MeasureFeedback is traced and not rethrown, so initialization
        /// goes on to the GUI setup regardless.
        /// </summary>
        private static void InitializeEnvironment()
        {
            try
            { // this is needed for IronPython Scripting environment, so we need to initialize it here
                if (FeatureManager.Instance.MeasureFeedback == null)
                {
                    FeatureManager.Instance.MeasureFeedback = new MeasureFeedback();
                }
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.TraceError("Creating MeasureFeedback failed: " + ex);
            }
        }

        /// <summary>
        /// Adds nothing when the left tool area has no Analysis tab. Otherwise it uses the tab's
        /// AnalysisToolGroup if one exists, or adds a new group keyed AnalysisToolGroup2 with a
        /// collapsed header.
        /// </summary>
        private static void InitializeGui()
        {
            UIToolArea uiToolArea = ConfigurationManager.Instance.UIConfiguration.LeftToolArea;
            if(uiToolArea.Items.Contains("Analysis"))
            {
                UIToolAreaTabItem uiToolAreaTabItem = uiToolArea.Items["Analysis"];
                //Look for existing tool group
                UIToolGroup uiToolGroup;
                if (uiToolAreaTabItem.Items.Contains("AnalysisToolGroup"))
                {
                    uiToolGroup = uiToolAreaTabItem.Items["AnalysisToolGroup"];
                }
                else
                {
                    uiToolGroup = new UIToolGroup("AnalysisToolGroup2");
                    uiToolGroup.Header = "AnalysisTool";
                    uiToolGroup.HeaderVisibility = System.Windows.Visibility.Collapsed;
                    uiToolAreaTabItem.Items.Add(uiToolGroup);
                }
                // Adds the wizard entry; the strings give the icon resource and the control to
                // load, WizardStartControl.
                UIToolItem testItem2 = new UIToolItem("Analysis Wizard");
                testItem2.IconSource = "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.TabsAnalysis";
                testItem2.Source = "Zenlelio.Micro.Processing.GUI;Zenlelio.Micro.Analyzing.Controls.WizardStartControl";
                uiToolGroup.Items.Add(testItem2);
            }
            
        }

        /// <summary>
        /// Each setting is written only when its value exists. A script with no FileInfo still
        /// saves its directory if GetDirectoryName returns one, and nothing is written when the
        /// scripter is not a PythonScripter.
        /// </summary>
        protected override void UninitializeCore(ExtensionUninitializeMode moduleUninitializeMode)
        {
            PythonScripter scripter = FeatureManager.Instance.Scripter as PythonScripter;
            if (scripter != null)
            {
                if (scripter.PythonScript.FileInfo != null)
                {
                    string ps1FileName = scripter.PythonScript.FileInfo.FullName;
                    InitializationSettings.Instance.SetValue("Measurement", "FileName", ps1FileName);
                }
                string directoryName = scripter.PythonScript.GetDirectoryName();
                if (directoryName != null)
                {
                    InitializationSettings.Instance.SetValue("Measurement", "DirectoryName", scripter.PythonScript.GetDirectoryName());
                }
            }
        }

    }
}
