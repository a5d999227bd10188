/*
 * Application extension named Analysis2. It runs the same start-up and shutdown steps as
 * AnalysisModule: it replaces the scripter item list, keeps an existing scripter, deletes
 * DynFeatures*.dll files, ensures MeasureFeedback and saves the measurement script location on
 * shutdown. In the GUI it differs: it gives the Analysis tab an icon and an action control and
 * adds three tool items (Analysis Expert, Region Classes and Apl Demo) instead of the wizard.
 */
using System.IO;
using Zenlelio.Micro.Analyzing.Extra;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Analyzing.Script;
using Zenlelio.Micro.UI.Configuration;

namespace Zenlelio.Micro.Analyzing
{
    public class AnalysisModule2 : ApplicationExtension
    {
        public AnalysisModule2()
        {
            this.Name = "Analysis2";
            this.Description = "Analysis2 module"; 
        }

        protected override void InitializeCore(object application, ExtensionInitializeMode moduleInitializeMode, object parameters)
        {
            // If both modules are loaded, the ProcList installed by whichever initializes last
            // stays in place. The Scripter created by whichever ran first is kept, because
            // creation only happens when none exists.
            FeatureManager.Instance.ProcList = new PythonScripterItems();
            if (FeatureManager.Instance.Scripter == null)
            {
                FeatureManager.Instance.Scripter = new PythonScripter();
            }

            // Deletes every DynFeatures*.dll file in the program folder. Any exception from
            // listing or deleting the files is not caught in this method.
            var directoryInfo = new DirectoryInfo(ApplicationEnvironment.ProgramPath);
            foreach (var fileInfo in directoryInfo.GetFiles("DynFeatures*.dll"))
            {
                fileInfo.Delete();
            }
            InitializeEnvironment();
            InitializeGui();
        }

        /// <summary>
        /// Wrapped in a catch-all, so a failure creating MeasureFeedback does not stop the GUI from
        /// being set up.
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
                System.Diagnostics.Trace.TraceError("MeasureFeedback could not be created: {0}", ex);
            }
        }

        /// <summary>
        /// Nothing is added when there is no Analysis tab. Unlike AnalysisModule, this also sets
        /// the tab's icon and its action control, MeasureExecuterControl, before filling the group.
        /// </summary>
        private static void InitializeGui()
        {
            UIToolArea uiToolArea = ConfigurationManager.Instance.UIConfiguration.LeftToolArea;
            if (uiToolArea.Items.Contains("Analysis"))
            {
                UIToolAreaTabItem uiToolAreaTabItem = uiToolArea.Items["Analysis"];
                uiToolAreaTabItem.IconSource = "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.TabsAnalysis";
                uiToolAreaTabItem.ActionControlSource = "Zenlelio.Micro.Processing.GUI;Zenlelio.Micro.Analyzing.Controls.MeasureExecuterControl";
           
                //Look for existing tool group
                UIToolGroup uiToolGroup;
                // Reuses AnalysisToolGroup when the tab has one. Otherwise it adds a group keyed
                // AnalysisToolGroup2 with a collapsed header, so the items appear without a group
                // title.
                if (uiToolAreaTabItem.Items.Contains("AnalysisToolGroup"))
                {
                    uiToolGroup = uiToolAreaTabItem.Items["AnalysisToolGroup"];
                }
                else
                {
                    uiToolGroup = new UIToolGroup("AnalysisToolGroup2");
                    uiToolGroup.Name = "AnalysisTool";
                    uiToolGroup.Header = "AnalysisTool";
                    uiToolGroup.HeaderVisibility = System.Windows.Visibility.Collapsed;
                    uiToolAreaTabItem.Items.Add(uiToolGroup);
                }
                // Three items go into the group in this order, and that order is kept when they
                // are added: Analysis Expert, Region Classes and Apl Demo. Each uses the same tab
                // icon and names its own control.
                UIToolItem testItem1 = new UIToolItem("Analysis Expert"); 
                testItem1.IconSource = "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.TabsAnalysis";
                testItem1.Source = "Zenlelio.Micro.Processing.GUI;Zenlelio.Micro.Analyzing.Controls.AnalyzingExpertControl";
                uiToolGroup.Items.Add(testItem1);
                UIToolItem testItem2 = new UIToolItem("Region Classes");
                testItem2.IconSource = "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.TabsAnalysis";
                testItem2.Source = "Zenlelio.Micro.Processing.GUI;Zenlelio.Micro.Analyzing.Controls.HierarchyControl";
                uiToolGroup.Items.Add(testItem2);

                UIToolItem testItem3 = new UIToolItem("Apl Demo");
                testItem3.IconSource = "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.TabsAnalysis";
                testItem3.Source = "Zenlelio.Micro.Processing.GUI;Zenlelio.Micro.Analyzing.Controls.AplStartControl";
                uiToolGroup.Items.Add(testItem3);
            }

        }

        /// <summary>
        /// Stores the script's full file name only when FileInfo is set, and its directory only
        /// when GetDirectoryName returns non-null. GetDirectoryName is called a second time for the
        /// value that is written.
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
