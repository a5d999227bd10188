/*
 * Acts as the plug-in provider named Tiles, which creates and edits sample holder templates kept
 * in its own SampleHolderTemplateCollection. Both creating and editing fetch the
 * RegularSampleHolderTemplate window and bind a new TilesSampleHolderTemplateViewModel to it. The
 * main window is disabled while that modal dialog runs, and SaveTemplate is called on OK.
 * Afterwards the window is detached and the view model is uninitialized and released. Templates
 * from the plug-in folder open read-only, and cancelling an edit of any other template removes it
 * from the collection.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Acquisition.Windows;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.ViewModels;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
    /// <summary>
    /// This class serves the creation and editing of a type of sample holder templates (e.g. multiwell or dish). The supported templates for tiles scanning are created/edited by this class.
    /// </summary>
    [PlugIn("SampleHolderTemplateEditProvider")]
    public class TilesSampleHolderTemplateEditProvider: SampleHolderTemplateEditProvider
    {
        /// <summary>
        /// Collection of all templates used by this provider.
        /// </summary>
        private SampleHolderTemplateCollection sampleHolderTemplateCollection = new SampleHolderTemplateCollection();

        /// <summary>
        /// Gets the unique identifying name of this template provider.
        /// </summary>
        public override string Name
        {
            // Unlike DisplayName, this value is not localized.
            get { return "Tiles"; }
        }

        /// <summary>
        /// Gets the formatted name which is used for display in the UI controls.
        /// </summary>
        public override string DisplayName
        {
            get { return Localizer.Instance.GetString("ToolAreaItem_Tiles", "Tiles"); }
        }

        /// <summary>
        /// Gets the document collection used to store the templates handled by this template provider.
        /// </summary>
        public override IDocumentCollection TemplatesCollection
        {
            get { return this.sampleHolderTemplateCollection; }
        }

        /// <summary>
        /// Creates a new template which is managed by this template provider.
        /// </summary>
        /// <returns>New template or null (creation has failed).</returns>
        public override DocumentBase CreateNewSampleHolderTemplate()
        {
            // Get the window used to edit the template.
            RegularSampleHolderTemplateWindow templateWindow = WindowManager.GetWindow("RegularSampleHolderTemplate") as RegularSampleHolderTemplateWindow;
            // Without the registered window, no template or view model is created and null is
            // returned.
            if (templateWindow == null)
            {
                return null;
            }

            // Create a template.
            SampleHolderTemplate template = this.sampleHolderTemplateCollection.CreateNewItem();
            // The new item gets default shape values before it is bound to the view model.
            template.SetDefaultShapeValues();

            TilesSampleHolderTemplateViewModel viewModel = this.CreateNewTemplateViewModel(template);
            ModifyMode modifyMode = ModifyMode.New;

            templateWindow.Title = Localizer.Instance.GetString("TilesSampleHolderTemplateEditProvider_NewTemplateWindowTitle", "New Sample Carrier Template");
            // The window's initial template name is the display text of the template's category.
            // If the lookup finds no entry, the category value's string form is used instead.
            MetadataListItem category = TilesSampleHolderTemplateViewModel.Categories.GetAtValue(template.Category);
            templateWindow.TemplateName = category != null ? category.Text : template.Category.ToString();
            templateWindow.TemplatesCollection = this.TemplatesCollection;
            templateWindow.ModifyMode = modifyMode;
            templateWindow.DataContext = viewModel;

            // Make sure the main window is disabled while the template window is displayed.
            System.Windows.Application.Current.MainWindow.IsEnabled = false;
            // ShowDialog blocks until the window closes; the main window is re-enabled right
            // after.
            bool? dialogResult = templateWindow.ShowDialog();
            System.Windows.Application.Current.MainWindow.IsEnabled = true;

            // Only a true result saves; false or null skips saving.
            if (dialogResult == true)
            {
                // Save the template.
                SaveTemplate(this.TemplatesCollection, viewModel, templateWindow.TemplateName, modifyMode);
            }
            else
            {
                template = null;
            }

            // The data context is cleared before Uninitialize, so the window stops binding to the
            // view model being torn down. The view model then drops its template reference.
            templateWindow.DataContext = null;
            viewModel.Uninitialize();
            viewModel.Template = null;
            viewModel = null;

            // The created template is returned only after OK; a cancel gives null.
            return template;
        }

        /// <summary>
        /// Creates the UI control which is used to edit a template. The actual content is set (binding) later through the <see cref="Zenlelio.Micro.ViewModels.SampleHolderTemplateViewModel"/>.
        /// </summary>
        /// <returns>Created UI control.</returns>
        public override FrameworkElement CreateEditControl()
        {
            Zenlelio.Micro.Acquisition.Controls.SampleHolderTemplateControl sampleHolderTemplateControl = new Zenlelio.Micro.Acquisition.Controls.SampleHolderTemplateControl();

            // The background uses a dynamic resource reference, so it follows later changes to
            // that resource key.
            sampleHolderTemplateControl.SetResourceReference(Control.BackgroundProperty, "SampleHolderTemplateControl_Background");

            //// Not yet supported by this template provider.
            sampleHolderTemplateControl.IsSelectionEnabled = false;

            return sampleHolderTemplateControl;
        }

        /// <summary>
        /// Creates a new view model for a template.
        /// </summary>
        /// <param name="templateDocumentInfo">DocumentInfo object which describes the template.</param>
        /// <returns>Created view model.</returns>
        public override SampleHolderTemplateViewModel CreateNewTemplateViewModel(DocumentInfo templateDocumentInfo)
        {
            SampleHolderTemplateViewModel viewModel = null;
            // The template is opened from its full file path through the provider's own
            // collection. A null result gives a null view model.
            DocumentBase template = this.sampleHolderTemplateCollection.Open(templateDocumentInfo.FileInfo.FullName);

            if (template != null)
            {
                viewModel = this.CreateNewTemplateViewModel(template);
            }

            return viewModel;
        }

        /// <summary>
        /// Edits the information about a template. The display name is used to generate a dialog window title, the description is displayed in the UI.
        /// </summary>
        /// <param name="documentInfo">DocumentInfo object which describes the template.</param>
        /// <returns>Edited template document. Null is returned when editing process has been canceled.</returns>
        public override DocumentBase EditSampleHolderTemplate(DocumentInfo documentInfo)
        {
            // Get the window used to edit the template.
            RegularSampleHolderTemplateWindow templateWindow = WindowManager.GetWindow("RegularSampleHolderTemplate") as RegularSampleHolderTemplateWindow;
            if (templateWindow == null)
            {
                return null;
            }

            // The cast gives null when no view model was created or it has another type, and in
            // either case editing ends with null.
            TilesSampleHolderTemplateViewModel viewModel = this.CreateNewTemplateViewModel(documentInfo) as TilesSampleHolderTemplateViewModel;
            if (viewModel == null)
            {
                return null;
            }

            // Templates from the plug-in special folder are read-only; those from other folders
            // can be edited.
            viewModel.IsReadOnly = (documentInfo.SpecialFolder == SpecialFolder.Plugins);

            string templateNameDescription = viewModel.Template.DisplayName;

            if (viewModel.IsReadOnly)
            {
                // For example, a plug-in template displayed as Plate A gets the window title
                // "Plate A (Read Only)", while TemplateName stays the plain display name.
                System.Text.StringBuilder builder = new System.Text.StringBuilder(" (");
                builder.Append(Localizer.Instance.GetString("TilesSampleHolderTemplateEditProvider_EditTemplateWindowTitleReadOnlySuffix", "Read Only"));
                builder.Append(")");

                templateNameDescription += builder.ToString();
            }

            ModifyMode modifyMode = ModifyMode.Edit;

            templateWindow.Title = templateNameDescription;
            templateWindow.TemplateName = viewModel.Template.DisplayName;
            templateWindow.TemplatesCollection = this.TemplatesCollection;
            templateWindow.ModifyMode = modifyMode;
            templateWindow.DataContext = viewModel;

            // Make sure the main window is disabled while the template window is displayed.
            System.Windows.Application.Current.MainWindow.IsEnabled = false;
            bool? dialogResult = templateWindow.ShowDialog();
            System.Windows.Application.Current.MainWindow.IsEnabled = true;

            DocumentBase resultTemplate = null;

            if (dialogResult == true)
            {
                // On OK, the template is saved under the name entered in the window, and the
                // edited template is returned.
                SaveTemplate(this.TemplatesCollection, viewModel, templateWindow.TemplateName, modifyMode);
                resultTemplate = viewModel.Template;
            }
            else if (! viewModel.IsReadOnly)
            {
                // A cancelled edit of a writable template removes it from the provider's
                // collection, while read-only templates are left alone. Both cancelled cases
                // return null.
                this.sampleHolderTemplateCollection.Remove(viewModel.Template);
            }

            templateWindow.DataContext = null;
            viewModel.Uninitialize();
            viewModel.Template = null;
            viewModel = null;

            return resultTemplate;
        }

        /// <summary>
        /// Gets the information text which may be shown for description of this template provider.
        /// </summary>
        /// <returns>Information text or null when no information available.</returns>
        public override string GetOptionalInfoText()
        {
            return Localizer.Instance.GetString("TilesSampleHolderTemplateEditProvider_InfoTextSupportPoints", "To add or edit global support points open the editor window.");
        }

        /// <summary>
        /// Creates a new view model for a template.
        /// </summary>
        /// <param name="template">Document of a template.</param>
        /// <returns>Created view model.</returns>
        private TilesSampleHolderTemplateViewModel CreateNewTemplateViewModel(DocumentBase template)
        {
            TilesSampleHolderTemplateViewModel viewModel = new TilesSampleHolderTemplateViewModel();
            // The reference point is always shown for templates edited through this provider.
            viewModel.IsReferencePointVisible = true;
            // The as cast leaves Template null for documents that are not a SampleHolderTemplate.
            viewModel.Template = template as SampleHolderTemplate;
            return viewModel;
        }
    }
}
