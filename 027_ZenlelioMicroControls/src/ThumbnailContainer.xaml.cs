/*
 * Fills itself, once, with a thumbnail view for the DocumentContainer given as its DataContext.
 * The view comes from the Thumbnail source of the UI configuration's window template for the
 * document's type. It falls back to a ThumbnailControl when that source does not yield a
 * FrameworkElement. The view's DataContext is the document's own DataContext when set, otherwise
 * an ObjectDataProvider wrapping the document.
 */
namespace Zenlelio.Micro.Controls {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;

    using Zenlelio.Micro.App;
    using Zenlelio.Micro.Document;
    using Zenlelio.Micro.UI.Configuration;
    using Zenlelio.Micro.Utilities;

    public partial class ThumbnailContainer : ContentControl {
        public static readonly DependencyProperty ThumbnailPreviewModeProperty = DependencyProperty.Register(
            "ThumbnailPreviewMode",
            typeof(ThumbnailPreviewMode),
            typeof(ThumbnailContainer),
            new UIPropertyMetadata(ThumbnailPreviewMode.Non)
        );

        /// <summary>
        /// A single provider per container, used as the data source only when the document has no
        /// DataContext of its own.
        /// </summary>
        private readonly ObjectDataProvider objectDataProvider = new ObjectDataProvider();

        public ThumbnailContainer() {
            this.InitializeComponent();
            this.DataContextChanged += this.ThumbnailContainer_DataContextChanged;
        }

        public ThumbnailPreviewMode ThumbnailPreviewMode {
            get { return (ThumbnailPreviewMode)this.GetValue(ThumbnailPreviewModeProperty); }
            set { this.SetValue(ThumbnailPreviewModeProperty, value); }
        }

        private void ThumbnailContainer_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
            // Existing Content means a thumbnail was already built, so later DataContext changes
            // keep the first one.
            if (this.Content != null) { return; }

            DocumentContainer container = e.NewValue as DocumentContainer;
            if (container == null) { return; }
            ObbevikDocument document = container.Document;
            if (document == null) { return; }
            // A document whose type has no window template gets no thumbnail at all, not even the
            // fallback control.
            if (!ZisApplication.Current.UIConfiguration.DocumentWindowTemplates.Contains(document.DocumentType)) { return; }
            UIDocumentWindowTemplate template = ZisApplication.Current.UIConfiguration.DocumentWindowTemplates[document.DocumentType];
            if (template == null) { return; }

            FrameworkElement control = Helpers.UIElementFromSource(template.Thumbnail) as FrameworkElement;
            if (control == null) {
                control = new ThumbnailControl();
            }

            if (document.DataContext != null) {
                control.DataContext = document.DataContext;
            } else {
                // DeferRefresh batches the ObjectInstance change so the provider refreshes once,
                // when the using block ends.
                using (this.objectDataProvider.DeferRefresh()) {
                    this.objectDataProvider.ObjectInstance = document;
                }

                control.DataContext = this.objectDataProvider;
            }

            this.Content = control;
        }
    }
}
