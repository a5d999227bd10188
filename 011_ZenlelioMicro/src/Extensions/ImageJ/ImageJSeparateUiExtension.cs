/*
 * Registers a singleton extension that persists its settings and adds ImageJ tools to the Analysis
 * tab of the left tool area. On initialization the base setup runs first. Then an embedded
 * UI.config resource is merged into the application's UI configuration, and the processing view
 * model is assigned by hand as the data context of every tool in the ImageJ group. On
 * uninitialization that group is removed before the base teardown. The view model is looked up
 * under a fixed key in a shared object namespace dictionary, so the property, the function tree
 * and the tool data contexts all resolve to the same registered object.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Processing.ViewModels;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.UI.Configuration;

namespace Zenlelio.Micro.Extensions.ImageJ
{
    [ApplicationExtension(
        "FD82738E-E54F-4321-BCB7-58FE8E444CC1",
        "ImageJExtension",
        ExtensionFlags.SingletonSharedApplicationBound | ExtensionFlags.PersistSettings,
        "ImageJ processing integration")]
    public class ImageJSeparateUiExtension : ImageJExtensionBase
    {
        public const string ImageJProcessingViewModelKey = "ImageJProcessingViewModel";

        private const string TabName = "Analysis";
        private const string ToolGroupName = "ImageJ";

        public override ProcessingViewModel ProcessingViewModel
        {
            get { return GetProcessingViewModel(); }
        }

        protected override FunctionTreeItem ImageJRoot
        {
            // This property relies on a view model being registered under the key, because it
            // reads FunctionsTree from the lookup result without checking it.
            get { return ProcessingViewModel.FunctionsTree; }
        }

        /// <summary>
        /// Returns null when the entry for the key is not an ObjectDataProvider, and also when that
        /// provider's Data is not a ProcessingViewModel.
        /// </summary>
        internal static ProcessingViewModel GetProcessingViewModel()
        {
            var dataProvider = ObjectNamespaceDictionary.Instance[ImageJProcessingViewModelKey] as ObjectDataProvider;
            if (dataProvider != null)
            {
                return dataProvider.Data as ProcessingViewModel;
            }

            return null;
        }

        protected override void InitializeCore(object application, ExtensionInitializeMode extensionInitializeMode, object parameters)
        {
            // The base initialization runs before the UI is merged, and UninitializeCore mirrors
            // this by removing the UI before the base teardown.
            base.InitializeCore(application, extensionInitializeMode, parameters);
            CreateUi();
        }

        protected override void UninitializeCore(ExtensionUninitializeMode extensionUninitializeMode)
        {
            RemoveUi();
            base.UninitializeCore(extensionUninitializeMode);
        }

        private static void CreateUi()
        {
            // The embedded stream is opened and disposed whether or not an application context
            // exists, but the merge happens only when one does.
            using (var src = GetResource("UI.config"))
            {
                if (ApplicationContext.Current != null)
                {
                    UIConfiguration uiConfig = ConfigurationManager.Instance.UIConfiguration;
                    string fileName = "UI.config";
                    // A UI.config in the current working directory takes precedence; otherwise the
                    // name is resolved under the user settings folder, and that path is passed
                    // along with the embedded stream.
                    if (!File.Exists(fileName))
                        fileName = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.UserPreferences), fileName);
                    uiConfig.MergeFromStream(fileName, src);
                }
            }
            // This runs after the merge so that the ImageJ group and its tool items exist when
            // their data contexts are assigned.
            FixDataContexts();
        }

        private static void FixDataContexts()
        {
            if (ApplicationContext.Current != null)
            {
                // re userscript002 > due to DataContext problems of Zenlelio ModernTabHeaders, we need to assign
                // dataContexts of tools manually here
                UIConfiguration uiConfig = ConfigurationManager.Instance.UIConfiguration;
                UIToolArea uiToolArea = uiConfig.LeftToolArea;
                // Indexing by tab and group name assumes the merged configuration contains an
                // Analysis tab that holds an ImageJ group.
                UIToolAreaTabItem analysisTabItem = uiToolArea.Items[TabName];

                UIToolGroup userScriptGroup = analysisTabItem.Items[ToolGroupName];

                ProcessingViewModel model = GetProcessingViewModel();
                foreach (UIToolItem toolItem in userScriptGroup.Items)
                {
                    // Every tool item gets the same view model instance, or null for all of them
                    // if none is registered.
                    toolItem.DataContextInstance = model;
                }
            }
        }

        private static void RemoveUi()
        {
            if (ApplicationContext.Current != null)
            {
                UIConfiguration uiConfig = ConfigurationManager.Instance.UIConfiguration;
                UIToolArea uiToolArea = uiConfig.LeftToolArea;
                UIToolAreaTabItem analysisTabItem = uiToolArea.Items[TabName];
                // Only the ImageJ group is removed; the Analysis tab itself stays in place.
                analysisTabItem.Items.Remove(ToolGroupName);
            }
        }

        private static Stream GetResource(string name)
        {
            Assembly ass = typeof(ImageJSeparateUiExtension).Assembly;
            // Takes the first resource whose name ends with the given name, ignoring case, so the
            // namespace prefix of the resource need not be known; if no name matches, resourceName
            // is null.
            string resourceName = ass.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(name, StringComparison.InvariantCultureIgnoreCase));
            return ass.GetManifestResourceStream(resourceName);
        }
    }
}
