/*
 * Registers the data tools as an application extension. Only the InitializeUI mode does anything:
 * it builds a "Data" tab holding two groups, one with a new-document tool and one with a test
 * datagrid tool, and adds the tab to the left tool area of the shared configuration.
 * Uninitializing removes nothing.
 */

namespace Zenlelio.Micro.Data.Controls
{
    using System.Windows;
    using Zenlelio.Micro.Application;
    using Zenlelio.Micro.UI.Configuration;

    public class DataModule : ApplicationExtension
    {
        public DataModule()
        {
            this.Name = "DataModule";
            this.Description = "Data module";
        }

        protected override void InitializeCore(object application, ExtensionInitializeMode moduleInitializeMode, object parameters)
        {
            if (moduleInitializeMode == ExtensionInitializeMode.InitializeUI)
            {
                // Each call builds new tab, group and item objects, so initializing the UI twice
                // adds two Data tabs.
                UIToolAreaTabItem dataToolAreaGroup = new UIToolAreaTabItem("Data");
                UIToolGroup addToolGroup = new UIToolGroup("Data");
                // Source holds an assembly name and a full type name separated by a semicolon.
                UIToolItem dataToolAreaItem = new UIToolItem("NewZDTDocumentControl")
                {
                    Header = "Data",
                    Source = "Zenlelio.Micro.Data;Zenlelio.Micro.Data.GUI.Controls.NewZDTDocumentControl"
                };

                UIToolGroup additionalFeaturesGroup = new UIToolGroup("DataTableStartIndependentTestControl");
                UIToolItem testGridItem = new UIToolItem("DataTableStartIndependentTestControl")
                {
                    Header = "Test independent datagrid control",
                    Source = "Zenlelio.Micro.Data;Zenlelio.Micro.Data.GUI.Controls.DataTableStartIndependentTestControl"
                };

                addToolGroup.Items.Add(dataToolAreaItem);
                additionalFeaturesGroup.Items.Add(testGridItem);
                dataToolAreaGroup.Items.Add(addToolGroup);

                dataToolAreaGroup.Items.Add(additionalFeaturesGroup);

                if (!dataToolAreaGroup.Items.Contains(addToolGroup.Name))
                {
                    dataToolAreaGroup.Items.Add(addToolGroup);
                }

                // The tab becomes visible only by being added to the singleton configuration's
                // LeftToolArea.
                ConfigurationManager.Instance.UIConfiguration.LeftToolArea.Items.Add(dataToolAreaGroup);
            }
        }

        protected override void UninitializeCore(ExtensionUninitializeMode moduleUninitializeMode)
        {
        }
    }
}
