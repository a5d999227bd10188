/*
 * Wraps a combo box of stored documents, grouped by the special folder they live in, with a menu
 * button of routed commands and an Apply button. When ItemsSource is an IDocumentCollection,
 * RefreshItems fills a grouped, filterable view of DocumentInfo entries. Selection changes are
 * mapped to loaded DocumentBase objects, which are exposed through SelectedItem. Each command
 * first raises a direct routed event: a handler that marks it Handled replaces the built-in
 * behavior, otherwise default implementations copy, rename, delete or save files and then
 * reselect. Naming operations open an in-place edit adorner whose mode flags decide, on commit,
 * which operation runs with the typed name, and finished operations are logged to Recorder while
 * it is recording.
 */
namespace Zenlelio.Micro.Controls
{
  using System;
  using System.Collections;
  using System.ComponentModel;
  using System.IO;
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Data;
  using System.Windows.Documents;
  using System.Windows.Input;
  using System.Windows.Threading;
  using Microsoft.Win32;
  using Zenlelio.Micro.CoreControls;
  using Zenlelio.Micro.Document;
  using Zenlelio.Micro.Interfaces;
  using Zenlelio.Micro.Utilities;
  using Zenlelio.Micro.Win32;

  /// <summary>
  /// Interaktionslogik für DataCategoryControl.xaml
  /// </summary>
  public partial class DataCategoryControl : ExtendedUserControl
  {
    /// <summary>
    /// Identifies the <see cref="DataCategoryControl.MenuVisibility"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty MenuVisibilityProperty = DependencyProperty.Register(nameof(DataCategoryControl.MenuVisibility), typeof(Visibility), typeof(DataCategoryControl), new FrameworkPropertyMetadata(Visibility.Visible));

    /// <summary>
    /// Identifies the <see cref="DataCategoryControl.ApplyVisibility"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty ApplyVisibilityProperty = DependencyProperty.Register(nameof(DataCategoryControl.ApplyVisibility), typeof(Visibility), typeof(DataCategoryControl), new FrameworkPropertyMetadata(Visibility.Visible));

    /// <summary>
    /// Identifies the <see cref="DataCategoryControl.NewVisibility"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty NewVisibilityProperty = DependencyProperty.Register(nameof(DataCategoryControl.NewVisibility), typeof(Visibility), typeof(DataCategoryControl), new FrameworkPropertyMetadata(Visibility.Visible));

    /// <summary>
    /// Identifies the <see cref="DataCategoryControl.NewHeader"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty NewHeaderProperty = DependencyProperty.Register(nameof(DataCategoryControl.NewHeader), typeof(string), typeof(DataCategoryControl), new FrameworkPropertyMetadata(Localizer.Instance.GetString("S_New", "New")));

    /// <summary>
    /// Identifies the <see cref="DataCategoryControl.NewToolTip"/> dependency property.
    /// </summary>
#pragma warning disable SA1202 // Elements should be ordered by access
    public static readonly DependencyProperty NewToolTipProperty = DependencyProperty.Register(nameof(DataCategoryControl.NewToolTip), typeof(string), typeof(DataCategoryControl), new FrameworkPropertyMetadata(null));
#pragma warning restore SA1202 // Elements should be ordered by access

    /// <summary>
    /// Identifies the <see cref="DataCategoryControl.New1Visibility"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty New1VisibilityProperty = DependencyProperty.Register(nameof(DataCategoryControl.New1Visibility), typeof(Visibility), typeof(DataCategoryControl), new FrameworkPropertyMetadata(Visibility.Collapsed));

    /// <summary>
    /// Identifies the <see cref="DataCategoryControl.New1Header"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty New1HeaderProperty = DependencyProperty.Register(nameof(DataCategoryControl.New1Header), typeof(string), typeof(DataCategoryControl), new FrameworkPropertyMetadata(Localizer.Instance.GetString("S_New", "New")));

    /// <summary>
    /// Identifies the <see cref="DataCategoryControl.New1ToolTip"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty New1ToolTipProperty = DependencyProperty.Register(nameof(DataCategoryControl.New1ToolTip), typeof(string), typeof(DataCategoryControl), new FrameworkPropertyMetadata(null));

    /// <summary>
    /// Identifies the <see cref="DataCategoryControl.New2Visibility"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty New2VisibilityProperty = DependencyProperty.Register(nameof(DataCategoryControl.New2Visibility), typeof(Visibility), typeof(DataCategoryControl), new FrameworkPropertyMetadata(Visibility.Collapsed));

    /// <summary>
    /// Identifies the <see cref="DataCategoryControl.New2Header"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty New2HeaderProperty = DependencyProperty.Register(nameof(DataCategoryControl.New2Header), typeof(string), typeof(DataCategoryControl), new FrameworkPropertyMetadata(Localizer.Instance.GetString("S_New", "New")));

    /// <summary>
    /// Identifies the <see cref="DataCategoryControl.New2ToolTip"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty New2ToolTipProperty = DependencyProperty.Register(nameof(DataCategoryControl.New2ToolTip), typeof(string), typeof(DataCategoryControl), new FrameworkPropertyMetadata(null));

    /// <summary>
    /// Identifies the <see cref="DataCategoryControl.EditVisibility"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty EditVisibilityProperty = DependencyProperty.Register(nameof(DataCategoryControl.EditVisibility), typeof(Visibility), typeof(DataCategoryControl), new FrameworkPropertyMetadata(Visibility.Collapsed));

    /// <summary>
    /// Identifies the <see cref="DataCategoryControl.EditHeader"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty EditHeaderProperty = DependencyProperty.Register(nameof(DataCategoryControl.EditHeader), typeof(string), typeof(DataCategoryControl), new FrameworkPropertyMetadata(Localizer.Instance.GetString("S_Edit", "Edit")));

    /// <summary>
    /// Identifies the <see cref="DataCategoryControl.EditToolTip"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty EditToolTipProperty = DependencyProperty.Register(nameof(DataCategoryControl.EditToolTip), typeof(string), typeof(DataCategoryControl), new FrameworkPropertyMetadata(null));

    /// <summary>
    /// Identifies the <see cref="DataCategoryControl.Edit1Visibility"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty Edit1VisibilityProperty = DependencyProperty.Register(nameof(DataCategoryControl.Edit1Visibility), typeof(Visibility), typeof(DataCategoryControl), new FrameworkPropertyMetadata(Visibility.Collapsed));

    /// <summary>
    /// Identifies the <see cref="DataCategoryControl.Edit1Header"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty Edit1HeaderProperty = DependencyProperty.Register(nameof(DataCategoryControl.Edit1Header), typeof(string), typeof(DataCategoryControl), new FrameworkPropertyMetadata(Localizer.Instance.GetString("S_Edit", "Edit")));

    /// <summary>
    /// Identifies the <see cref="DataCategoryControl.Edit1ToolTip"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty Edit1ToolTipProperty = DependencyProperty.Register(nameof(DataCategoryControl.Edit1ToolTip), typeof(string), typeof(DataCategoryControl), new FrameworkPropertyMetadata(null));

    /// <summary>
    /// Identifies the <see cref="DataCategoryControl.Edit2Visibility"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty Edit2VisibilityProperty = DependencyProperty.Register(nameof(DataCategoryControl.Edit2Visibility), typeof(Visibility), typeof(DataCategoryControl), new FrameworkPropertyMetadata(Visibility.Collapsed));

    /// <summary>
    /// Identifies the <see cref="DataCategoryControl.Edit2Header"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty Edit2HeaderProperty = DependencyProperty.Register(nameof(DataCategoryControl.Edit2Header), typeof(string), typeof(DataCategoryControl), new FrameworkPropertyMetadata(Localizer.Instance.GetString("S_Edit", "Edit")));

    /// <summary>
    /// Identifies the <see cref="DataCategoryControl.Edit2ToolTip"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty Edit2ToolTipProperty = DependencyProperty.Register(nameof(DataCategoryControl.Edit2ToolTip), typeof(string), typeof(DataCategoryControl), new FrameworkPropertyMetadata(null));

    /// <summary>
    /// Identifies the <see cref="DataCategoryControl.RenameVisibility"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty RenameVisibilityProperty = DependencyProperty.Register(nameof(DataCategoryControl.RenameVisibility), typeof(Visibility), typeof(DataCategoryControl), new FrameworkPropertyMetadata(Visibility.Visible));

    /// <summary>
    /// Identifies the <see cref="DataCategoryControl.DeleteVisibility"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty DeleteVisibilityProperty = DependencyProperty.Register(nameof(DataCategoryControl.DeleteVisibility), typeof(Visibility), typeof(DataCategoryControl), new FrameworkPropertyMetadata(Visibility.Visible));

    /// <summary>
    /// Identifies the <see cref="DataCategoryControl.SaveVisibility"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty SaveVisibilityProperty = DependencyProperty.Register(nameof(DataCategoryControl.SaveVisibility), typeof(Visibility), typeof(DataCategoryControl), new FrameworkPropertyMetadata(Visibility.Visible));

    /// <summary>
    /// Identifies the <see cref="DataCategoryControl.SaveAsVisibility"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty SaveAsVisibilityProperty = DependencyProperty.Register(nameof(DataCategoryControl.SaveAsVisibility), typeof(Visibility), typeof(DataCategoryControl), new FrameworkPropertyMetadata(Visibility.Visible));

    /// <summary>
    /// Identifies the <see cref="DataCategoryControl.UndoAllVisibility"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty UndoAllVisibilityProperty = DependencyProperty.Register(nameof(DataCategoryControl.UndoAllVisibility), typeof(Visibility), typeof(DataCategoryControl), new FrameworkPropertyMetadata(Visibility.Collapsed));

    /// <summary>
    /// Identifies the <see cref="DataCategoryControl.ImportVisibility"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty ImportVisibilityProperty = DependencyProperty.Register(nameof(DataCategoryControl.ImportVisibility), typeof(Visibility), typeof(DataCategoryControl), new FrameworkPropertyMetadata(Visibility.Visible));

#pragma warning restore SA1202 // Elements should be ordered by access

    /// <summary>
    /// Identifies the <see cref="DataCategoryControl.ExportVisibility"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty ExportVisibilityProperty = DependencyProperty.Register(nameof(DataCategoryControl.ExportVisibility), typeof(Visibility), typeof(DataCategoryControl), new FrameworkPropertyMetadata(Visibility.Visible));

    /// <summary>
    /// Identifies the <see cref="DataCategoryControl.IsEditorVisible"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty IsEditorVisibleProperty = DependencyProperty.Register(nameof(DataCategoryControl.IsEditorVisible), typeof(bool), typeof(DataCategoryControl), new FrameworkPropertyMetadata(false));

    /// <summary>
    /// Identifies the <see cref="DataCategoryControl.SaveAsSavesAlwaysToUserFolder"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty SaveAsSavesAlwaysToUserFolderProperty = DependencyProperty.Register(nameof(DataCategoryControl.SaveAsSavesAlwaysToUserFolder), typeof(bool), typeof(DataCategoryControl), new FrameworkPropertyMetadata(false));

    /// <summary>
    /// Identifies the <see cref="DataCategoryControl.AlwaysCanSave"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty AlwaysCanSaveProperty = DependencyProperty.Register(nameof(DataCategoryControl.AlwaysCanSave), typeof(bool), typeof(DataCategoryControl), new FrameworkPropertyMetadata(false));

    /// <summary>
    /// Identifies the <see cref="IDataCategoryControl.ItemsSource"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(nameof(DataCategoryControl.ItemsSource), typeof(IEnumerable), typeof(DataCategoryControl), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnItemsSourceChanged)));

    /// <summary>
    /// Identifies the <see cref="IDataCategoryControl.SelectedItem"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(nameof(DataCategoryControl.SelectedItem), typeof(object), typeof(DataCategoryControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(OnSelectedItemChanged)));

    /// <summary>
    /// Identifies the <see cref="DataCategoryControl.DeleteCommandCanExecute"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty DeleteCommandCanExecuteProperty = DependencyProperty.Register(nameof(DataCategoryControl.DeleteCommandCanExecute), typeof(bool), typeof(DataCategoryControl), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>
    /// Identifies the <see cref="DataCategoryControl.Apply"/> event.
    /// </summary>
    public static readonly RoutedEvent ApplyEvent = EventManager.RegisterRoutedEvent(nameof(DataCategoryControl.Apply), RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(DataCategoryControl));

    /// <summary>
    /// Identifies the <see cref="IDataCategoryControl.New"/> event.
    /// </summary>
    public static readonly RoutedEvent NewEvent = EventManager.RegisterRoutedEvent(nameof(DataCategoryControl.New), RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(DataCategoryControl));

    /// <summary>
    /// Identifies the <see cref="DataCategoryControl.New1"/> event.
    /// </summary>
    public static readonly RoutedEvent New1Event = EventManager.RegisterRoutedEvent(nameof(DataCategoryControl.New1), RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(DataCategoryControl));

    /// <summary>
    /// Identifies the <see cref="DataCategoryControl.New2"/> event.
    /// </summary>
    public static readonly RoutedEvent New2Event = EventManager.RegisterRoutedEvent(nameof(DataCategoryControl.New2), RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(DataCategoryControl));

    /// <summary>
    /// Identifies the <see cref="IDataCategoryControl.NewNameSet"/> event.
    /// </summary>
    public static readonly RoutedEvent NewNameSetEvent = EventManager.RegisterRoutedEvent(nameof(DataCategoryControl.NewNameSet), RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(DataCategoryControl));

    /// <summary>
    /// Identifies the <see cref="IDataCategoryControl.Edit"/> event.
    /// </summary>
    public static readonly RoutedEvent EditEvent = EventManager.RegisterRoutedEvent(nameof(DataCategoryControl.Edit), RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(DataCategoryControl));

#pragma warning disable SA1202 // Elements should be ordered by access
    /// <summary>
    /// Identifies the <see cref="IDataCategoryControl.Edit1"/> event.
    /// </summary>
    public static readonly RoutedEvent Edit1Event = EventManager.RegisterRoutedEvent(nameof(DataCategoryControl.Edit1), RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(DataCategoryControl));

    /// <summary>
    /// Identifies the <see cref="IDataCategoryControl.Edit2"/> event.
    /// </summary>
    public static readonly RoutedEvent Edit2Event = EventManager.RegisterRoutedEvent(nameof(DataCategoryControl.Edit2), RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(DataCategoryControl));
#pragma warning restore SA1202 // Elements should be ordered by access

    /// <summary>
    /// Identifies the <see cref="IDataCategoryControl.ItemAdded"/> event.
    /// </summary>
    public static readonly RoutedEvent ItemAddedEvent = EventManager.RegisterRoutedEvent(nameof(DataCategoryControl.ItemAdded), RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(DataCategoryControl));

    /// <summary>
    /// Identifies the <see cref="IDataCategoryControl.Rename"/> event.
    /// </summary>
    public static readonly RoutedEvent RenameEvent = EventManager.RegisterRoutedEvent(nameof(DataCategoryControl.Rename), RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(DataCategoryControl));

    /// <summary>
    /// Identifies the <see cref="IDataCategoryControl.Delete"/> event.
    /// </summary>
    public static readonly RoutedEvent DeleteEvent = EventManager.RegisterRoutedEvent(nameof(DataCategoryControl.Delete), RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(DataCategoryControl));

    /// <summary>
    /// Identifies the <see cref="IDataCategoryControl.Save"/> event.
    /// </summary>
    public static readonly RoutedEvent SaveEvent = EventManager.RegisterRoutedEvent(nameof(DataCategoryControl.Save), RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(DataCategoryControl));

    /// <summary>
    /// Identifies the <see cref="IDataCategoryControl.SaveAs"/> event.
    /// </summary>
    public static readonly RoutedEvent SaveAsEvent = EventManager.RegisterRoutedEvent(nameof(DataCategoryControl.SaveAs), RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(DataCategoryControl));

    /// <summary>
    /// Identifies the <see cref="IDataCategoryControl.SaveAsNameSet"/> event.
    /// </summary>
    public static readonly RoutedEvent SaveAsNameSetEvent = EventManager.RegisterRoutedEvent(nameof(DataCategoryControl.SaveAsNameSet), RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(DataCategoryControl));

    /// <summary>
    /// Identifies the <see cref="IDataCategoryControl.RenameNameSet"/> event.
    /// </summary>
    public static readonly RoutedEvent RenameNameSetEvent = EventManager.RegisterRoutedEvent(nameof(DataCategoryControl.RenameNameSet), RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(DataCategoryControl));

    /// <summary>
    /// Identifies the <see cref="IDataCategoryControl.UndoAll"/> event.
    /// </summary>
    public static readonly RoutedEvent UndoAllEvent = EventManager.RegisterRoutedEvent(nameof(DataCategoryControl.UndoAll), RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(DataCategoryControl));

    /// <summary>
    /// Identifies the <see cref="IDataCategoryControl.Import"/> event.
    /// </summary>
    public static readonly RoutedEvent ImportEvent = EventManager.RegisterRoutedEvent(nameof(DataCategoryControl.Import), RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(DataCategoryControl));

    /// <summary>
    /// Identifies the <see cref="IDataCategoryControl.Export"/> event.
    /// </summary>
    public static readonly RoutedEvent ExportEvent = EventManager.RegisterRoutedEvent(nameof(DataCategoryControl.Export), RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(DataCategoryControl));

    /// <summary>
    /// Identifies the <see cref="IDataCategoryControl.NewCommand"/> command.
    /// </summary>
    public static readonly RoutedCommand NewCommand = new RoutedCommand(nameof(DataCategoryControl.New), typeof(DataCategoryControl));

    /// <summary>
    /// Identifies the <see cref="IDataCategoryControl.New1Command"/> command.
    /// </summary>
    public static readonly RoutedCommand New1Command = new RoutedCommand(nameof(DataCategoryControl.New1), typeof(DataCategoryControl));

    /// <summary>
    /// Identifies the <see cref="IDataCategoryControl.New2Command"/> command.
    /// </summary>
    public static readonly RoutedCommand New2Command = new RoutedCommand(nameof(DataCategoryControl.New2), typeof(DataCategoryControl));

    /// <summary>
    /// Identifies the <see cref="IDataCategoryControl.EditCommand"/> command.
    /// </summary>
    public static readonly RoutedCommand EditCommand = new RoutedCommand(nameof(DataCategoryControl.Edit), typeof(DataCategoryControl));

#pragma warning disable SA1202 // Elements should be ordered by access
    /// <summary>
    /// Identifies the <see cref="IDataCategoryControl.Edit1Command"/> command.
    /// </summary>
    public static readonly RoutedCommand Edit1Command = new RoutedCommand(nameof(DataCategoryControl.Edit1), typeof(DataCategoryControl));

    /// <summary>
    /// Identifies the <see cref="IDataCategoryControl.Edit2Command"/> command.
    /// </summary>
    public static readonly RoutedCommand Edit2Command = new RoutedCommand(nameof(DataCategoryControl.Edit2), typeof(DataCategoryControl));
#pragma warning restore SA1202 // Elements should be ordered by access

    /// <summary>
    /// Identifies the <see cref="IDataCategoryControl.RenameCommand"/> command.
    /// </summary>
    public static readonly RoutedCommand RenameCommand = new RoutedCommand(nameof(DataCategoryControl.Rename), typeof(DataCategoryControl));

    /// <summary>
    /// Identifies the <see cref="IDataCategoryControl.DeleteCommand"/> command.
    /// </summary>
    public static readonly RoutedCommand DeleteCommand = new RoutedCommand(nameof(DataCategoryControl.Delete), typeof(DataCategoryControl));

    /// <summary>
    /// Identifies the <see cref="IDataCategoryControl.SaveCommand"/> command.
    /// </summary>
    public static readonly RoutedCommand SaveCommand = new RoutedCommand(nameof(DataCategoryControl.Save), typeof(DataCategoryControl));

    /// <summary>
    /// Identifies the <see cref="IDataCategoryControl.SaveAsCommand"/> command.
    /// </summary>
    public static readonly RoutedCommand SaveAsCommand = new RoutedCommand(nameof(DataCategoryControl.SaveAs), typeof(DataCategoryControl));

    /// <summary>
    /// Identifies the <see cref="IDataCategoryControl.UndoAllCommand"/> command.
    /// </summary>
    public static readonly RoutedCommand UndoAllCommand = new RoutedCommand(nameof(DataCategoryControl.UndoAll), typeof(DataCategoryControl));

    /// <summary>
    /// Identifies the <see cref="IDataCategoryControl.ImportCommand"/> command.
    /// </summary>
    public static readonly RoutedCommand ImportCommand = new RoutedCommand(nameof(DataCategoryControl.Import), typeof(DataCategoryControl));

    /// <summary>
    /// Identifies the <see cref="IDataCategoryControl.ExportCommand"/> command.
    /// </summary>
    public static readonly RoutedCommand ExportCommand = new RoutedCommand(nameof(DataCategoryControl.Export), typeof(DataCategoryControl));

    /// <summary>
    /// Inline text editor laid over the combo box while a name is being typed. It is null whenever
    /// no edit is in progress, and ShowEditAdorner and CloseEditAdorner both rely on that.
    /// </summary>
    private ComboBoxEditAdorner editAdorner;

    /// <summary>
    /// Folder that the typed name is checked against for duplicates and, for New, New-from and Save
    /// As, saved into. Each command sets it right after the editor is shown.
    /// </summary>
    private SpecialFolder editAdornerSpecialFolder;

    /// <summary>
    /// Edit mode flags: at most one is set per edit, and CloseEditAdorner clears them all.
    /// DoSelectedAction tests rename first, then Save As, then New-from, and treats none set as a
    /// plain New.
    /// </summary>
    private bool isInRenameMode = false;

    /// <summary>
    /// Set by a click in the New-from submenu; pairs with newFromFileName, which holds the template
    /// path.
    /// </summary>
    private bool isInNewFromMode = false;

    /// <summary>
    /// Set by RunSaveAs before the editor appears, so validation and dispatch already see Save As
    /// mode.
    /// </summary>
    private bool isInSaveAsMode = false;

    /// <summary>
    /// DocumentInfo list for the current ItemsSource. It is created on the first refresh and
    /// refilled in place afterwards. It is reset to null when ItemsSource changes, so the next
    /// refresh builds a new one.
    /// </summary>
    private DocumentInfoCollection documentInfoCollection;

    /// <summary>
    /// Grouping and filtering view over documentInfoCollection; created once and kept across
    /// ItemsSource changes.
    /// </summary>
    private CollectionViewSource collectionViewSource;

    /// <summary>
    /// Full path of the template chosen from the New-from submenu, taken from the clicked menu
    /// item's Tag.
    /// </summary>
    private string newFromFileName;

    /// <summary>
    /// Name typed in the editor, held only while DoSelectedAction runs so that name-set handlers
    /// can read it through NewFileName.
    /// </summary>
    private string newFileName;

    /// <summary>
    /// Initializes a new instance of the <see cref="DataCategoryControl"/> class.
    /// </summary>
    public DataCategoryControl()
    {
      this.InitializeComponent();
      // The menu items bind NewHeader, NewVisibility and the other properties without a source, so
      // the menu's data context must be this control.
      if (this.menuButton.ContextMenu != null)
      {
        this.menuButton.ContextMenu.DataContext = this;
      }
    }

    /// <summary>
    /// This event appends a Filter method to the current CollectionView object's filter event.
    /// </summary>
    public event FilterEventHandler Filter;

    /// <summary>
    /// Occurs when the data is data to be validated.
    /// </summary>
    public event RoutedEventHandler Apply
    {
      // Raised by the Apply button. Direct routing means only handlers attached to this control
      // hear it; marking it Handled stops the selected document from being executed as
      // IExecutable.
      add
      {
        this.AddHandler(DataCategoryControl.ApplyEvent, value);
      }

      remove
      {
        this.RemoveHandler(DataCategoryControl.ApplyEvent, value);
      }
    }

    /// <summary>
    /// Occurs when the new item is requested.
    /// </summary>
    public event RoutedEventHandler New
    {
      // Handled skips the built-in name editor. Unhandled, the editor opens empty, targeting
      // UserDATA, or UserDATAReportTemplates for a ReportTemplates collection.
      add
      {
        this.AddHandler(DataCategoryControl.NewEvent, value);
      }

      remove
      {
        this.RemoveHandler(DataCategoryControl.NewEvent, value);
      }
    }

#pragma warning disable SA1202 // Elements should be ordered by access

    /// <summary>
    /// Occurs when the new item is requested.
    /// </summary>
    public event RoutedEventHandler New1
    {
      // Raised by New1Command, which is always enabled; there is no built-in behavior after it, so
      // the Handled flag has no effect.
      add
      {
        this.AddHandler(DataCategoryControl.New1Event, value);
      }

      remove
      {
        this.RemoveHandler(DataCategoryControl.New1Event, value);
      }
    }

    /// <summary>
    /// Occurs when the new item is requested.
    /// </summary>
    public event RoutedEventHandler New2
    {
      // Same contract as New1, driven by New2Command and the New2 menu item, which is collapsed by
      // default.
      add
      {
        this.AddHandler(DataCategoryControl.New2Event, value);
      }

      remove
      {
        this.RemoveHandler(DataCategoryControl.New2Event, value);
      }
    }

    /// <summary>
    /// Occurs when the new item is requested.
    /// </summary>
    public event RoutedEventHandler NewNameSet
    {
      // Raised when a valid name is committed in plain New or New-from mode. While handlers run,
      // NewFileName holds the typed name and, for New-from, NewFromFileName holds the template
      // path. Handled skips both CreateNewDocument and the ItemAdded event.
      add
      {
        this.AddHandler(DataCategoryControl.NewNameSetEvent, value);
      }

      remove
      {
        this.RemoveHandler(DataCategoryControl.NewNameSetEvent, value);
      }
    }

    /// <summary>
    /// Occurs when the edit item is requested.
    /// </summary>
    public event RoutedEventHandler Edit
    {
      // Raised by EditCommand, which is enabled only while the combo box has a DocumentInfo
      // selected; no built-in behavior follows.
      add
      {
        this.AddHandler(DataCategoryControl.EditEvent, value);
      }

      remove
      {
        this.RemoveHandler(DataCategoryControl.EditEvent, value);
      }
    }
#pragma warning restore SA1202 // Elements should be ordered by access

    /// <summary>
    /// Occurs when the Edit1 item is requested.
    /// </summary>
    public event RoutedEventHandler Edit1
    {
      // Same as Edit, driven by Edit1Command, with the same selection requirement and no default.
      add
      {
        this.AddHandler(DataCategoryControl.Edit1Event, value);
      }

      remove
      {
        this.RemoveHandler(DataCategoryControl.Edit1Event, value);
      }
    }

    /// <summary>
    /// Occurs when the Edit2 item is requested.
    /// </summary>
    public event RoutedEventHandler Edit2
    {
      // Same as Edit, driven by Edit2Command, with the same selection requirement and no default.
      add
      {
        this.AddHandler(DataCategoryControl.Edit2Event, value);
      }

      remove
      {
        this.RemoveHandler(DataCategoryControl.Edit2Event, value);
      }

    }

    /// <summary>
    /// Occurs when the new item is added.
    /// </summary>
    public event RoutedEventHandler ItemAdded
    {
      // Raised only after the built-in Save As or New path has run, never when a name-set handler
      // took over. It follows the default call unconditionally, whatever that call did.
      add
      {
        this.AddHandler(DataCategoryControl.ItemAddedEvent, value);
      }

      remove
      {
        this.RemoveHandler(DataCategoryControl.ItemAddedEvent, value);
      }
    }

    /// <summary>
    /// Occurs when the rename process is initiated.
    /// </summary>
    public event RoutedEventHandler Rename
    {
      // Handled prevents the name editor from opening. Unhandled, the editor opens only when a
      // DocumentInfo is selected and its file still exists on disk.
      add
      {
        this.AddHandler(DataCategoryControl.RenameEvent, value);
      }

      remove
      {
        this.RemoveHandler(DataCategoryControl.RenameEvent, value);
      }
    }

    /// <summary>
    /// Occurs when source data gets deleted.
    /// </summary>
    public event RoutedEventHandler Delete
    {
      // Handled replaces the built-in delete entirely. DeleteCommandCanExecute decides only
      // whether the command is enabled, not whether this event is raised.
      add
      {
        this.AddHandler(DataCategoryControl.DeleteEvent, value);
      }

      remove
      {
        this.RemoveHandler(DataCategoryControl.DeleteEvent, value);
      }
    }

    /// <summary>
    /// Occurs when source data gets saved.
    /// </summary>
    public event RoutedEventHandler Save
    {
      // Handled skips SaveChanges. Unhandled, the selected loaded document is saved only if it
      // reports IsModified.
      add
      {
        this.AddHandler(DataCategoryControl.SaveEvent, value);
      }

      remove
      {
        this.RemoveHandler(DataCategoryControl.SaveEvent, value);
      }
    }

    /// <summary>
    /// Occurs when source data gets saved under an alternate name.
    /// </summary>
    public event RoutedEventHandler SaveAs
    {
      // Raised at the start of RunSaveAs, before any selection check. Handled stops the editor
      // from opening, even when RunSaveAs is called with force.
      add
      {
        this.AddHandler(DataCategoryControl.SaveAsEvent, value);
      }

      remove
      {
        this.RemoveHandler(DataCategoryControl.SaveAsEvent, value);
      }
    }

    /// <summary>
    /// Occurs when the file name is set for saving under an alternate name.
    /// </summary>
    public event RoutedEventHandler SaveAsNameSet
    {
      // Raised when a valid Save As name is committed, with NewFileName set; Handled skips the
      // built-in copy and the ItemAdded event.
      add
      {
        this.AddHandler(DataCategoryControl.SaveAsNameSetEvent, value);
      }

      remove
      {
        this.RemoveHandler(DataCategoryControl.SaveAsNameSetEvent, value);
      }
    }

    /// <summary>
    /// Occurs when the source data gets renamed.
    /// </summary>
    public event RoutedEventHandler RenameNameSet
    {
      // Raised when a valid rename name is committed, with NewFileName set; Handled skips the
      // built-in file rename and reselection.
      add
      {
        this.AddHandler(DataCategoryControl.RenameNameSetEvent, value);
      }

      remove
      {
        this.RemoveHandler(DataCategoryControl.RenameNameSetEvent, value);
      }
    }

    /// <summary>
    /// Occurs when the source data shall be reloaded from the source disregarding any modification.
    /// </summary>
    public event RoutedEventHandler UndoAll
    {
      // Handled skips the built-in reload, which applies only to loaded HardwareSetting and
      // Experiment documents.
      add
      {
        this.AddHandler(DataCategoryControl.UndoAllEvent, value);
      }

      remove
      {
        this.RemoveHandler(DataCategoryControl.UndoAllEvent, value);
      }
    }

    /// <summary>
    /// Occurs when source data shall be imported.
    /// </summary>
    public event RoutedEventHandler Import
    {
      // Handled skips the built-in open-file dialog and the copy into the user data folder.
      add
      {
        this.AddHandler(DataCategoryControl.ImportEvent, value);
      }

      remove
      {
        this.RemoveHandler(DataCategoryControl.ImportEvent, value);
      }
    }

    /// <summary>
    /// Occurs when source data shall be exported.
    /// </summary>
    public event RoutedEventHandler Export
    {
      // Handled skips the built-in save-file dialog and the copy of the selected file.
      add
      {
        this.AddHandler(DataCategoryControl.ExportEvent, value);
      }

      remove
      {
        this.RemoveHandler(DataCategoryControl.ExportEvent, value);
      }
    }

    /// <summary>
    /// Gets or sets the property used to change the menu visibility.
    /// </summary>
    public Visibility MenuVisibility
    {
      // Bound by element name from the menu button in XAML, so it hides the whole command menu at
      // once.
      get { return (Visibility)this.GetValue(DataCategoryControl.MenuVisibilityProperty); }
      set { this.SetValue(DataCategoryControl.MenuVisibilityProperty, value); }
    }

    /// <summary>
    /// Gets or sets the property used to change the apply button visibility.
    /// </summary>
    public Visibility ApplyVisibility
    {
      // Bound by element name to the Apply button in the third grid column.
      get { return (Visibility)this.GetValue(DataCategoryControl.ApplyVisibilityProperty); }
      set { this.SetValue(DataCategoryControl.ApplyVisibilityProperty, value); }
    }

    /// <summary>
    /// Gets or sets the property used to change the new item command.
    /// </summary>
    public Visibility NewVisibility
    {
      // The menu items read this and the other Visibility properties through the context menu's
      // data context. Hiding an item does not disable its command.
      get { return (Visibility)this.GetValue(DataCategoryControl.NewVisibilityProperty); }
      set { this.SetValue(DataCategoryControl.NewVisibilityProperty, value); }
    }

    /// <summary>
    /// Gets or sets the property used to change the new item command.
    /// </summary>
    public Visibility New1Visibility
    {
      get { return (Visibility)this.GetValue(DataCategoryControl.New1VisibilityProperty); }
      set { this.SetValue(DataCategoryControl.New1VisibilityProperty, value); }
    }

    /// <summary>
    /// Gets or sets the property used to change the new item header.
    /// </summary>
    public string NewHeader
    {
      // The localized default is read once, when the static metadata is created, so later language
      // changes do not alter it; setting the property does.
      get { return (string)this.GetValue(DataCategoryControl.NewHeaderProperty); }
      set { this.SetValue(DataCategoryControl.NewHeaderProperty, value); }
    }

    /// <summary>
    /// Gets or sets the property used to change the new item tool tip.
    /// </summary>
    public string NewToolTip
    {
      get { return (string)this.GetValue(DataCategoryControl.NewToolTipProperty); }
      set { this.SetValue(DataCategoryControl.NewToolTipProperty, value); }
    }

    /// <summary>
    /// Gets or sets the property used to change the new item header.
    /// </summary>
    public string New1Header
    {
      get { return (string)this.GetValue(DataCategoryControl.New1HeaderProperty); }
      set { this.SetValue(DataCategoryControl.New1HeaderProperty, value); }
    }

    /// <summary>
    /// Gets or sets the property used to change the new item tool tip.
    /// </summary>
    public string New1ToolTip
    {
      get { return (string)this.GetValue(DataCategoryControl.New1ToolTipProperty); }
      set { this.SetValue(DataCategoryControl.New1ToolTipProperty, value); }
    }

    /// <summary>
    /// Gets or sets the property used to change the new item header.
    /// </summary>
    public string New2Header
    {
      get { return (string)this.GetValue(DataCategoryControl.New2HeaderProperty); }
      set { this.SetValue(DataCategoryControl.New2HeaderProperty, value); }
    }

    /// <summary>
    /// Gets or sets the property used to change the new item tool tip.
    /// </summary>
    public string New2ToolTip
    {
      get { return (string)this.GetValue(DataCategoryControl.New2ToolTipProperty); }
      set { this.SetValue(DataCategoryControl.New2ToolTipProperty, value); }
    }

    /// <summary>
    /// Gets or sets the property used to change the edit item header.
    /// </summary>
    public string EditHeader
    {
      get { return (string)this.GetValue(DataCategoryControl.EditHeaderProperty); }
      set { this.SetValue(DataCategoryControl.EditHeaderProperty, value); }
    }

    /// <summary>
    /// Gets or sets the property used to change the edit item tool tip.
    /// </summary>
    public string EditToolTip
    {
      get { return (string)this.GetValue(DataCategoryControl.EditToolTipProperty); }
      set { this.SetValue(DataCategoryControl.EditToolTipProperty, value); }
    }

    /// <summary>
    /// Gets or sets the property used to change the edit item header.
    /// </summary>
    public string Edit1Header
    {
      get { return (string)this.GetValue(DataCategoryControl.Edit1HeaderProperty); }
      set { this.SetValue(DataCategoryControl.Edit1HeaderProperty, value); }
    }

    /// <summary>
    /// Gets or sets the property used to change the edit item tool tip.
    /// </summary>
    public string Edit1ToolTip
    {
      get { return (string)this.GetValue(DataCategoryControl.Edit1ToolTipProperty); }
      set { this.SetValue(DataCategoryControl.Edit1ToolTipProperty, value); }
    }

    /// <summary>
    /// Gets or sets the property used to change the edit item header.
    /// </summary>
    public string Edit2Header
    {
      get { return (string)this.GetValue(DataCategoryControl.Edit2HeaderProperty); }
      set { this.SetValue(DataCategoryControl.Edit2HeaderProperty, value); }
    }

    /// <summary>
    /// Gets or sets the property used to change the edit item tool tip.
    /// </summary>
    public string Edit2ToolTip
    {
      get { return (string)this.GetValue(DataCategoryControl.Edit2ToolTipProperty); }
      set { this.SetValue(DataCategoryControl.Edit2ToolTipProperty, value); }
    }

    /// <summary>
    /// Gets or sets the property used to change the new item command.
    /// </summary>
    public Visibility New2Visibility
    {
      get { return (Visibility)this.GetValue(DataCategoryControl.New2VisibilityProperty); }
      set { this.SetValue(DataCategoryControl.New2VisibilityProperty, value); }
    }

    /// <summary>
    /// Gets or sets the property used to change the edit item command.
    /// </summary>
    public Visibility EditVisibility
    {
      get { return (Visibility)this.GetValue(DataCategoryControl.EditVisibilityProperty); }
      set { this.SetValue(DataCategoryControl.EditVisibilityProperty, value); }
    }

    /// <summary>
    /// Gets or sets the property used to change the edit item command.
    /// </summary>
    public Visibility Edit1Visibility
    {
      get { return (Visibility)this.GetValue(DataCategoryControl.Edit1VisibilityProperty); }
      set { this.SetValue(DataCategoryControl.Edit1VisibilityProperty, value); }
    }

    /// <summary>
    /// Gets or sets the property used to change the edit item command.
    /// </summary>
    public Visibility Edit2Visibility
    {
      get { return (Visibility)this.GetValue(DataCategoryControl.Edit2VisibilityProperty); }
      set { this.SetValue(DataCategoryControl.Edit2VisibilityProperty, value); }
    }

    /// <summary>
    /// Gets or sets the property used to change the rename command.
    /// </summary>
    public Visibility RenameVisibility
    {
      get { return (Visibility)this.GetValue(DataCategoryControl.RenameVisibilityProperty); }
      set { this.SetValue(DataCategoryControl.RenameVisibilityProperty, value); }
    }

    /// <summary>
    /// Gets or sets the property used to change the delete command.
    /// </summary>
    public Visibility DeleteVisibility
    {
      get { return (Visibility)this.GetValue(DataCategoryControl.DeleteVisibilityProperty); }
      set { this.SetValue(DataCategoryControl.DeleteVisibilityProperty, value); }
    }

    /// <summary>
    /// Gets or sets the property used to change the save command.
    /// </summary>
    public Visibility SaveVisibility
    {
      get { return (Visibility)this.GetValue(DataCategoryControl.SaveVisibilityProperty); }
      set { this.SetValue(DataCategoryControl.SaveVisibilityProperty, value); }
    }

    /// <summary>
    /// Gets or sets the property used to change the save as command.
    /// </summary>
    public Visibility SaveAsVisibility
    {
      get { return (Visibility)this.GetValue(DataCategoryControl.SaveAsVisibilityProperty); }
      set { this.SetValue(DataCategoryControl.SaveAsVisibilityProperty, value); }
    }

    /// <summary>
    /// Gets or sets the property used to change the undo all command.
    /// </summary>
    public Visibility UndoAllVisibility
    {
      // Overwritten every time the context menu opens, based on whether the selected document
      // allows Undo All and is modified, so a value set by a host lasts only until then.
      get { return (Visibility)this.GetValue(DataCategoryControl.UndoAllVisibilityProperty); }
      set { this.SetValue(DataCategoryControl.UndoAllVisibilityProperty, value); }
    }

    /// <summary>
    /// Gets or sets the property used to change the import command.
    /// </summary>
    public Visibility ImportVisibility
    {
      get { return (Visibility)this.GetValue(DataCategoryControl.ImportVisibilityProperty); }
      set { this.SetValue(DataCategoryControl.ImportVisibilityProperty, value); }
    }

    /// <summary>
    /// Gets or sets the property used to change the export command.
    /// </summary>
    public Visibility ExportVisibility
    {
      get { return (Visibility)this.GetValue(DataCategoryControl.ExportVisibilityProperty); }
      set { this.SetValue(DataCategoryControl.ExportVisibilityProperty, value); }
    }

    /// <summary>
    /// Gets or sets the flag which indicates wheter or not the editor is shown.
    /// </summary>
    public bool IsEditorVisible
    {
      // Written by the control itself: true from ShowEditAdorner and false in CloseEditAdorner.
      // Setting it from outside neither opens nor closes the editor.
      get { return (bool)this.GetValue(DataCategoryControl.IsEditorVisibleProperty); }
      set { this.SetValue(DataCategoryControl.IsEditorVisibleProperty, value); }
    }

    /// <summary>
    /// Gets or sets the flag which indicates wheter or not the save as command always targets the user folder.
    /// </summary>
    public bool SaveAsSavesAlwaysToUserFolder
    {
      // Read by Save As and rename. When true, both check duplicate names against UserDATA, and
      // Save As also writes there instead of into the selected document's folder.
      get { return (bool)this.GetValue(DataCategoryControl.SaveAsSavesAlwaysToUserFolderProperty); }
      set { this.SetValue(DataCategoryControl.SaveAsSavesAlwaysToUserFolderProperty, value); }
    }

    /// <summary>
    /// Gets or sets the flag which indicates wheter or not the document save command will always be allowed.
    /// </summary>
    public bool AlwaysCanSave
    {
      // True enables Save regardless of selection or changes; without a handler, SaveChanges still
      // does nothing unless the selected document is modified.
      get { return (bool)this.GetValue(DataCategoryControl.AlwaysCanSaveProperty); }
      set { this.SetValue(DataCategoryControl.AlwaysCanSaveProperty, value); }
    }

    /// <summary>
    /// Gets or sets the currently selected item of the drop-down menu.
    /// </summary>
    public object SelectedItem
    {
      // Holds the DocumentBase, not the DocumentInfo shown in the combo box. Setting it moves the
      // combo selection through OnSelectedItemChanged, and picking in the combo sets it; it binds
      // two-way by default.
      get { return this.GetValue(DataCategoryControl.SelectedItemProperty); }
      set { this.SetValue(DataCategoryControl.SelectedItemProperty, value); }
    }

    /// <summary>
    /// Gets or sets an enumerable that is used to generate the content of the control's drop-down list.
    /// </summary>
    public IEnumerable ItemsSource
    {
      // An IDocumentCollection gets the grouped view and the full menu. Another ICollection is
      // handed to the combo box as is, and any other enumerable leaves the list unchanged.
      get { return (IEnumerable)this.GetValue(DataCategoryControl.ItemsSourceProperty); }
      set { this.SetValue(DataCategoryControl.ItemsSourceProperty, value); }
    }

    /// <summary>
    /// Gets or sets the flag which indicates wheter the delete command will be actually executed if the <see cref="DataCategoryControl.DeleteEvent"/> routed event has been handled. 
    /// </summary>
    public bool DeleteCommandCanExecute
    {
      // Consulted only by RoutedCommandCanExecute: false disables Delete whatever is selected, and
      // true enables it once an item is selected.
      get { return (bool)this.GetValue(DataCategoryControl.DeleteCommandCanExecuteProperty); }
      set { this.SetValue(DataCategoryControl.DeleteCommandCanExecuteProperty, value); }
    }

    /// <summary>
    /// Gets the file name entered in the editor.
    /// </summary>
    public string NewFileName
    {
      get
      {
        // Non-null only while DoSelectedAction runs, so name-set event handlers are the place to
        // read it.
        return this.newFileName;
      }
    }

    /// <summary>
    /// Gets the file name associated with the "New from" operation.
    /// </summary>
    public string NewFromFileName
    {
      get
      {
        // Set by a New-from menu click and cleared when the editor closes; null for a plain New.
        return this.newFromFileName;
      }
    }

    /// <summary>
    /// Refreshes the drop-down list by reloading the source items from the file system being associated with the defined <see cref="IDocumentCollection"/>.
    /// </summary>
    public void RefreshItems()
    {
      // Without an IDocumentCollection there is nothing to search, so a plain ICollection is shown
      // directly. It is reassigned only when the source differs, which keeps the combo box's
      // current items.
      var source = this.ItemsSource as IDocumentCollection;
      if (source == null)
      {
        if (this.ItemsSource is ICollection && this.itemsComboBox.ItemsSource != this.ItemsSource)
        {
          this.itemsComboBox.ItemsSource = this.ItemsSource;
        }

        return;
      }

      // The view source is built once. Grouping by the SpecialFolder property produces the groups
      // whose Name the XAML GroupStyle header shows.
      if (this.collectionViewSource == null)
      {
        this.collectionViewSource = new CollectionViewSource();
        this.collectionViewSource.GroupDescriptions.Add(new PropertyGroupDescription("SpecialFolder"));
        // This adds the Filter event's delegate as it is at this moment; handlers attached to
        // Filter afterwards are not passed on to the view source.
        this.collectionViewSource.Filter += this.Filter;
      }

      // A fresh source gets a new collection from a search. Later refreshes pass the existing
      // collection to the overload that takes one, so the view source keeps pointing at the same
      // object.
      if (this.documentInfoCollection == null)
      {
        // ReportTemplates collections list template files, and every other document type lists
        // data files; New, Import and Export split on the same name.
        if (!source.DocumentType.Equals("ReportTemplates"))
        {
          this.documentInfoCollection = source.FindDataFiles(FindFileModes.None);
        }
        else
        {
          this.documentInfoCollection = source.FindTemplateFiles(FindFileModes.None);
        }

        this.collectionViewSource.Source = this.documentInfoCollection;
      }
      else
      {
        if (!source.DocumentType.Equals("ReportTemplates"))
        {
          source.FindDataFiles(FindFileModes.None, this.documentInfoCollection);
        }
        else
        {
          source.FindTemplateFiles(FindFileModes.None, this.documentInfoCollection);
        }
      }

      // Reassigned on every refresh, which also replaces a plain collection that was shown before.
      this.itemsComboBox.ItemsSource = this.collectionViewSource.View;

      // A converter resource reachable from this control is kept pointing at the current lists;
      // when no such resource is found, this step is skipped.
      if (this.TryFindResource("DocumentToDocumentInfoConverter") is DocumentToDocumentInfoConverter converter)
      {
        converter.DocumentInfoCollection = this.documentInfoCollection;
        converter.DocumentCollection = source;
      }
    }

    /// <summary>
    /// Runs the save as command.
    /// </summary>
    public void RunSaveAs(bool force = false)
    {
      // A handler marking SaveAs Handled takes over entirely, even when nothing is selected.
      if (this.RaiseEvent(DataCategoryControl.SaveAsEvent))
      {
        // Handled routed event
        return;
      }

      var selDocInfo = this.itemsComboBox.SelectedItem as DocumentInfo;
      // force lets Save As open with no selection; the name box then starts empty and the target
      // folder is UserDATA.
      if (!force && selDocInfo == null)
      {
        return;
      }

      // The mode flag is set before the editor appears, so ValidateText and DoSelectedAction both
      // see Save As mode.
      this.isInSaveAsMode = true;
      this.ShowEditAdorner();

      // With the property false and an item selected, duplicates are checked against the selected
      // item's own folder and the copy is written there; otherwise both use UserDATA.
      if (!this.SaveAsSavesAlwaysToUserFolder && selDocInfo != null)
      {
        this.editAdornerSpecialFolder = selDocInfo.SpecialFolder;
      }
      else
      {
        this.editAdornerSpecialFolder = SpecialFolder.UserData;
      }

      if (selDocInfo != null)
      {
        // The current name without its extension is offered and selected, so typing replaces it;
        // DefaultSaveAsImplementation adds the extension back.
        this.editAdorner.Text = Path.GetFileNameWithoutExtension(selDocInfo.Name);
      }

      this.editAdorner.SelectDisplayedText();
    }

    /// <summary>
    /// Verifies whether or not a routed command is allowed to get executed.
    /// </summary>
    protected void RoutedCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      // Anything not matched below, including commands this control does not define, stays
      // disabled.
      e.CanExecute = false;

      // New, New1, New2 and Import need no selection and are always enabled.
      if (e.Command == DataCategoryControl.NewCommand)
      {
        e.CanExecute = true;
        return;
      }

      if (e.Command == DataCategoryControl.New1Command)
      {
        e.CanExecute = true;
        return;
      }

      if (e.Command == DataCategoryControl.New2Command)
      {
        e.CanExecute = true;
        return;
      }

      // The Edit commands, Save As, Export and Rename need a DocumentInfo selected in the combo
      // box; a loaded document is not required.
      if (e.Command == DataCategoryControl.EditCommand)
      {
        e.CanExecute = this.IsCurrentItemNotNull();
        return;
      }

      if (e.Command == DataCategoryControl.Edit1Command)
      {
        e.CanExecute = this.IsCurrentItemNotNull();
        return;
      }

      if (e.Command == DataCategoryControl.Edit2Command)
      {
        e.CanExecute = this.IsCurrentItemNotNull();
        return;
      }

      // Both conditions must hold: the flag is true and an item is selected.
      if (e.Command == DataCategoryControl.DeleteCommand)
      {
        if (this.DeleteCommandCanExecute)
        {
          e.CanExecute = this.IsCurrentItemNotNull();
        }

        return;
      }

      // Example: with AlwaysCanSave false, a loaded but unchanged document gives false, and after
      // an edit sets IsModified it gives true.
      if (e.Command == DataCategoryControl.SaveCommand)
      {
        if (this.AlwaysCanSave)
        {
          e.CanExecute = true;
          return;
        }

        // GetSelectedDocument returns null when the selected file has not been loaded into the
        // collection, which leaves Save disabled.
        var doc = this.GetSelectedDocument();
        if (doc != null)
        {
          e.CanExecute = doc.IsModified;
        }

        return;
      }

      if (e.Command == DataCategoryControl.SaveAsCommand)
      {
        e.CanExecute = this.IsCurrentItemNotNull();
        return;
      }

      // Enabled only for a loaded HardwareSetting or Experiment document with unsaved changes.
      if (e.Command == DataCategoryControl.UndoAllCommand)
      {
        var doc = this.GetSelectedDocument();
        if (DataCategoryControl.AllowsUndoAll(doc))
        {
          e.CanExecute = doc.IsModified;
        }
        else
        {
          e.CanExecute = false;
        }

        return;
      }

      if (e.Command == DataCategoryControl.ImportCommand)
      {
        e.CanExecute = true;
        return;
      }

      if (e.Command == DataCategoryControl.ExportCommand)
      {
        e.CanExecute = this.IsCurrentItemNotNull();
        return;
      }

      if (e.Command == DataCategoryControl.RenameCommand)
      {
        e.CanExecute = this.IsCurrentItemNotNull();
      }
    }

    /// <summary>
    /// Undo All reloads a document from its file. Only these two document types take part, and a
    /// null document never does.
    /// </summary>
    private static bool AllowsUndoAll(DocumentBase document)
    {
      if (document == null)
      {
        return false;
      }

      if (document.DocumentType == "HardwareSetting" || document.DocumentType == "Experiment")
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// A false result covers an unchanged selection and a document missing from the list alike, so
    /// in either case the list is reloaded and the match is tried once more. Example: a host sets a
    /// document whose file appeared since the last refresh; the refresh adds its entry and the
    /// second call selects it.
    /// </summary>
    private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      if (d is DataCategoryControl dataCategoryControl && !dataCategoryControl.SetSelectedDocument(e.NewValue as DocumentBase))
      {
        dataCategoryControl.RefreshItems();
        dataCategoryControl.SetSelectedDocument(e.NewValue as DocumentBase);
      }
    }

    /// <summary>
    /// Dropping the old DocumentInfo list forces RefreshItems to search the new source from scratch
    /// instead of refilling the old list.
    /// </summary>
    private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      if (d is DataCategoryControl dataCategoryControl)
      {
        dataCategoryControl.documentInfoCollection = null;
        dataCategoryControl.RefreshItems();
      }
    }

    /// <summary>
    /// Checks only the combo box selection. Entries that are not DocumentInfo, as with a plain
    /// ICollection source, count as no selection.
    /// </summary>
    private bool IsCurrentItemNotNull()
    {
      var selDoc = this.itemsComboBox.SelectedItem as DocumentInfo;
      if (selDoc == null)
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Every command goes through this: the event is raised on this control, and the Handled flag
    /// tells the caller whether a handler took over from the built-in behavior.
    /// </summary>
    private bool RaiseEvent(RoutedEvent routedEvent)
    {
      var args = new RoutedEventArgs(routedEvent, this);
      this.RaiseEvent(args);
      return args.Handled;
    }

    /// <summary>
    /// Each branch raises the matching routed event first and runs a default only when no handler
    /// set Handled; New1, New2 and the Edit commands have no default.
    /// </summary>
    private void ExecutedRoutedEvent(object sender, ExecutedRoutedEventArgs e)
    {
      if (e.Command == DataCategoryControl.NewCommand)
      {
        if (!this.RaiseEvent(DataCategoryControl.NewEvent))
        {
          // No mode flag is set, which DoSelectedAction reads as a plain New without a template.
          this.ShowEditAdorner();
          var iDocumentCollection = ItemsSource as IDocumentCollection;
          if (!iDocumentCollection.DocumentType.Equals("ReportTemplates"))
          {
            this.editAdornerSpecialFolder = SpecialFolder.UserData;
          }
          else
          {
            this.editAdornerSpecialFolder = SpecialFolder.UserDATAReportTemplates;
          }

          // Starts empty; ValidateText rejects an empty name, so a name must be typed before it
          // can be committed.
          this.editAdorner.Text = string.Empty;
        }
      }
      else if (e.Command == DataCategoryControl.New1Command)
      {
        this.RaiseEvent(DataCategoryControl.New1Event);
      }
      else if (e.Command == DataCategoryControl.New2Command)
      {
        this.RaiseEvent(DataCategoryControl.New2Event);
      }
      else if (e.Command == DataCategoryControl.EditCommand)
      {
        this.RaiseEvent(DataCategoryControl.EditEvent);
      }
      else if (e.Command == DataCategoryControl.Edit1Command)
      {
        this.RaiseEvent(DataCategoryControl.Edit1Event);
      }
      else if (e.Command == DataCategoryControl.Edit2Command)
      {
        this.RaiseEvent(DataCategoryControl.Edit2Event);
      }
      else if (e.Command == DataCategoryControl.DeleteCommand)
      {
        if (!this.RaiseEvent(DataCategoryControl.DeleteEvent))
        {
          this.DefaultDeleteImplementation();
        }
      }
      else if (e.Command == DataCategoryControl.SaveCommand)
      {
        if (!this.RaiseEvent(DataCategoryControl.SaveEvent))
        {
          this.SaveChanges();
        }
      }
      else if (e.Command == DataCategoryControl.SaveAsCommand)
      {
        // RunSaveAs raises the SaveAs event itself, so this branch does not raise it.
        this.RunSaveAs();
      }
      else if (e.Command == DataCategoryControl.UndoAllCommand)
      {
        if (!this.RaiseEvent(DataCategoryControl.UndoAllEvent))
        {
          var doc = this.GetSelectedDocument();
          if (DataCategoryControl.AllowsUndoAll(doc))
          {
            // Reopens the document from its own file name, the reload that Undo All stands for.
            doc.Open(doc.FileName);
          }
        }
      }
      else if (e.Command == DataCategoryControl.ImportCommand)
      {
        if (!this.RaiseEvent(DataCategoryControl.ImportEvent))
        {
          this.DefaultImportImplementation();
        }
      }
      else if (e.Command == DataCategoryControl.ExportCommand)
      {
        if (!this.RaiseEvent(DataCategoryControl.ExportEvent))
        {
          this.DefaultExportImplementation();
        }
      }
      else if (e.Command == DataCategoryControl.RenameCommand)
      {
        if (!this.RaiseEvent(DataCategoryControl.RenameEvent))
        {
          var docInfo = this.itemsComboBox.SelectedItem as DocumentInfo;
          if (docInfo == null)
          {
            return;
          }

          // A listed entry whose file was removed outside the program is not offered for renaming.
          if (!File.Exists(docInfo.FileInfo.FullName))
          {
            return;
          }

          this.ShowEditAdorner();
          // The rename always stays in the file's directory; this folder only decides which
          // entries the duplicate check compares against.
          if (!this.SaveAsSavesAlwaysToUserFolder)
          {
            this.editAdornerSpecialFolder = docInfo.SpecialFolder;
          }
          else
          {
            this.editAdornerSpecialFolder = SpecialFolder.UserData;
          }

          this.editAdorner.Text = Path.GetFileNameWithoutExtension(docInfo.Name);
          this.editAdorner.SelectDisplayedText();
          // The flag makes ValidateText skip the entry being renamed, so its current name does not
          // count as a duplicate.
          this.isInRenameMode = true;
        }
      }
    }

    /// <summary>
    /// Recomputed on every opening, because modification state and the set of template files can
    /// change while the menu is closed.
    /// </summary>
    private void OnContextMenuOpened(object sender, RoutedEventArgs e)
    {
      if (!(sender is ContextMenu contextMenu))
      {
        return;
      }

      var doc = this.GetSelectedDocument();

      // Example: a modified Experiment document shows Undo All; an unmodified one, or any other
      // document type, hides it.
      if (DataCategoryControl.AllowsUndoAll(doc) && doc.IsModified)
      {
        this.UndoAllVisibility = Visibility.Visible;
      }
      else
      {
        this.UndoAllVisibility = Visibility.Collapsed;
      }

      // NewFrom menu items
      if (!(this.ItemsSource is IDocumentCollection iDocumentCollection))
      {
        // For other sources the New-from submenu keeps whatever state it had before.
        return;
      }

      // Template files are searched anew on each opening.
      var coll = iDocumentCollection.FindTemplateFiles(FindFileModes.None);
      if (coll == null || coll.Count < 1)
      {
        this.NewFromMenuItem.Visibility = Visibility.Collapsed;
      }
      else
      {
        this.NewFromMenuItem.Visibility = Visibility.Visible;
        // Click handlers are removed before the items are cleared so the discarded items no longer
        // point at this control's handler; each rebuilt item gets exactly one.
        foreach (MenuItem menuItem in this.NewFromMenuItem.Items)
        {
          menuItem.Click -= this.OnNewFromClick;
        }

        this.NewFromMenuItem.Items.Clear();
        foreach (var docInfo in coll)
        {
          // The template's full path travels in Tag for OnNewFromClick, and the header shows the
          // item name.
          var newItem = new MenuItem { Header = docInfo.ItemName, Tag = docInfo.FileInfo.FullName };
          newItem.Click += this.OnNewFromClick;
          this.NewFromMenuItem.Items.Add(newItem);
        }
      }
    }

    /// <summary>
    /// Starts a New-from edit: it remembers the template path, opens an empty name editor aimed at
    /// UserDATA, and sets the mode flag that DoSelectedAction checks. A ReportTemplates collection
    /// targets UserDATA here as well.
    /// </summary>
    private void OnNewFromClick(object sender, RoutedEventArgs e)
    {
      if (!(sender is MenuItem menu))
      {
        return;
      }

      this.newFromFileName = menu.Tag as string;

      this.ShowEditAdorner();
      this.editAdornerSpecialFolder = SpecialFolder.UserData;
      this.editAdorner.Text = string.Empty;

      this.isInNewFromMode = true;
    }

    /// <summary>
    /// Copies the selected document's file to a location chosen in a save dialog; the stored
    /// document and the list are not changed.
    /// </summary>
    private void DefaultExportImplementation()
    {
      if (!(this.ItemsSource is IDocumentCollection iDocumentCollection))
      {
        return;
      }

      DocumentInfo selectedItem = this.itemsComboBox.SelectedItem as DocumentInfo;
      if (selectedItem == null)
      {
        return;
      }

      var source = selectedItem.FileInfo.FullName;

      // Entries whose file no longer exists are not exported.
      if (!File.Exists(source))
      {
        return;
      }

      var folderBrowser = new SaveFileDialog();
      if (!iDocumentCollection.DocumentType.Equals("ReportTemplates"))
      {
        folderBrowser.InitialDirectory = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.User);
      }
      else
      {
        folderBrowser.InitialDirectory = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.UserReportTemplates);
      }

      folderBrowser.Title = Localizer.Instance.GetString("S_Export", "Export") + " - " + iDocumentCollection.DocumentType;

      // Builds a pattern list from the save extensions. Example: extensions .a and .b give
      // *.a;*.b, and an empty list leaves ext null.
      string ext = null;
      foreach (var saveFileExtension in iDocumentCollection.GetSaveFileExtensions())
      {
        if (!string.IsNullOrEmpty(ext))
        {
          ext += ";";
        }

        ext += "*" + saveFileExtension;
      }

      var filter = new CommonFileDialogFilterCollection
                   {
                     new CommonFileDialogFilter(iDocumentCollection.DocumentType, ext)
                   };

      folderBrowser.Filter = filter.ToString();
      // The dialog proposes the source's file name.
      folderBrowser.FileName = Path.GetFileName(source);

      var result = folderBrowser.ShowDialog(Application.Current.MainWindow);
      if (result.GetValueOrDefault() && result.HasValue)
      {
        // The extension typed in the dialog is replaced with the first save extension. Example:
        // copy.txt with first extension .a becomes copy.a.
        var newFileName = Path.ChangeExtension(folderBrowser.FileName, iDocumentCollection.GetSaveFileExtensions()[0]);

        var op = new ShellFileOperation
                 {
                   From = source,
                   To = newFileName,
                   FileOperation = FileOperation.Copy,
                   FileOperationFlags = FileOperationFlags.AllowUndo
                 };

        if (!op.Execute())
        {
          ExtendedMessageBox.Show(Localizer.Instance.GetString("S_FileCopyError", "Error while copying the specified file!"), folderBrowser.Title);
        }

        // The recorded action carries the selected document and, as OtherFileName, the destination
        // path.
        if (Recorder.Instance.IsRecording)
        {
          var action = new RecordedAction("Export", RecordedActionType.HandledDocumentAction, this.SelectedItem);
          action.Parameters.Add(new Pair<string, object>("OtherFileName", newFileName));
          Recorder.Instance.TryRecordAction(action);
        }
      }
    }

    /// <summary>
    /// Copies a file chosen in an open dialog into the user data area under the collection's
    /// subfolder, keeping its file name, then opens and selects it.
    /// </summary>
    private void DefaultImportImplementation()
    {
      if (!(this.ItemsSource is IDocumentCollection iDocumentCollection))
      {
        return;
      }

      var fileDialog = new OpenFileDialog();
      if (!iDocumentCollection.DocumentType.Equals("ReportTemplates"))
      {
        fileDialog.InitialDirectory = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.User);
      }
      else
      {
        fileDialog.InitialDirectory = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.UserReportTemplates);
      }

      fileDialog.Title = Localizer.Instance.GetString("S_Import", "Import") + " - " + iDocumentCollection.DocumentType;

      // Import accepts the load extensions, which can differ from the save extensions that Export
      // uses.
      string ext = null;
      foreach (var loadFileExtension in iDocumentCollection.GetLoadFileExtensions())
      {
        if (!string.IsNullOrEmpty(ext))
        {
          ext += ";";
        }

        ext += "*" + loadFileExtension;
      }

      var filter = new CommonFileDialogFilterCollection
      {
        new CommonFileDialogFilter(iDocumentCollection.DocumentType, ext)
      };

      fileDialog.Filter = filter.ToString();
      var result = fileDialog.ShowDialog(Application.Current.MainWindow);
      if (result.GetValueOrDefault() && result.HasValue)
      {
        // Destination: UserDATA for data documents or UserDATATemplates for ReportTemplates, each
        // joined with SubFolder. Example: a file x.a picked anywhere lands in that folder as x.a.
        string documentPath = string.Empty;

        if (!iDocumentCollection.DocumentType.Equals("ReportTemplates"))
        {
          documentPath = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.UserData);
        }
        else
        {
          documentPath = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.UserDATATemplates);
        }

        documentPath = Path.Combine(documentPath, iDocumentCollection.SubFolder);
        var source = Path.Combine(documentPath, Path.GetFileName(fileDialog.FileName));

        var op = new ShellFileOperation
        {
          From = fileDialog.FileName,
          To = source,
          FileOperation = FileOperation.Copy,
          FileOperationFlags = FileOperationFlags.AllowUndo
        };

        if (!op.Execute())
        {
          ExtendedMessageBox.Show(Localizer.Instance.GetString("S_FileCopyError", "Error while copying the specified file!"), fileDialog.Title);
          // After a failed copy nothing is refreshed, opened or recorded.
          return;
        }

        // The previous lock state is kept so it can be restored in finally; the recorder stays
        // locked while the list is refreshed and the copy is opened and selected.
        var isLocked = false;
        if (Recorder.Instance.IsRecording)
        {
          isLocked = Recorder.Instance.IsLocked;
          Recorder.Instance.IsLocked = true;
        }

        try
        {
          this.RefreshItems();
          // Setting SelectedItem goes through OnSelectedItemChanged, which selects the matching
          // entry from the refreshed list.
          this.SelectedItem = iDocumentCollection.Open(source);
        }
        finally
        {
          if (Recorder.Instance.IsRecording)
          {
            // The action is built after the selection, so it refers to the imported document. The
            // lock is restored before recording, even when refresh or open throws.
            var action = new RecordedAction("Import", RecordedActionType.HandledDocumentAction, this.SelectedItem);
            action.Parameters.Add(new Pair<string, object>("OtherFileName", fileDialog.FileName));
            Recorder.Instance.IsLocked = isLocked;
            Recorder.Instance.TryRecordAction(action);
          }
        }
      }
    }

    /// <summary>
    /// Renames the selected file within its own directory through a shell rename. It then replaces
    /// the old document in the collection with one opened from the new path and selects it.
    /// </summary>
    private void DefaultRenameImplementation(string name)
    {
      // ValidateText rejects empty names before this point; this guards direct calls.
      if (string.IsNullOrEmpty(name))
      {
        throw new ArgumentNullException(nameof(name));
      }

      if (!(this.ItemsSource is IDocumentCollection iDocumentCollection))
      {
        return;
      }

      DocumentInfo selectedItem = this.itemsComboBox.SelectedItem as DocumentInfo;
      if (selectedItem == null)
      {
        return;
      }

      if (!File.Exists(selectedItem.FileInfo.FullName))
      {
        return;
      }

      // Pending edits are written to the old file before it is renamed.
      this.SaveChanges();

      // The original extension is kept. Example: report.a renamed to Summary gives Summary.a, and
      // typing Summary.txt gives Summary.txt.a.
      string fileName = Path.Combine(selectedItem.FileInfo.DirectoryName, name);
      if (Path.GetExtension(fileName) != selectedItem.FileInfo.Extension)
      {
        fileName += selectedItem.FileInfo.Extension;
      }

      var op = new ShellFileOperation
      {
        From = selectedItem.FileInfo.FullName,
        To = fileName,
        FileOperation = FileOperation.Rename,
        FileOperationFlags = FileOperationFlags.AllowUndo
      };

      // When the rename fails, nothing else changes.
      if (op.Execute())
      {
        iDocumentCollection.Remove(this.GetSelectedDocument());
        // The old document object has just been removed from the collection; a new one is opened
        // from the renamed file.
        var newDocument = iDocumentCollection.Open(fileName);
        var isLocked = false;
        if (Recorder.Instance.IsRecording)
        {
          isLocked = Recorder.Instance.IsLocked;
          Recorder.Instance.IsLocked = true;
        }

        try
        {
          this.RefreshItems();
          this.SetSelectedDocument(newDocument);
        }
        finally
        {
          if (Recorder.Instance.IsRecording)
          {
            // Recorded against the newly opened document, with the lock state restored first.
            var action = new RecordedAction("Rename", RecordedActionType.HandledDocumentAction, newDocument);
            Recorder.Instance.IsLocked = isLocked;
            Recorder.Instance.TryRecordAction(action);
          }
        }
      }
    }

    /// <summary>
    /// Writes a copy of the selected document under the typed name in editAdornerSpecialFolder,
    /// reloads the original, then opens the copy and selects it.
    /// </summary>
    private void DefaultSaveAsImplementation()
    {
      var doc = this.GetSelectedDocument();
      if (doc == null)
      {
        return;
      }

      if (!(this.ItemsSource is IDocumentCollection iDocumentCollection))
      {
        // Reaching Save As without an IDocumentCollection source is reported as an exception
        // rather than ignored.
        throw new InvalidCastException(nameof(IDocumentCollection));
      }

      var extensions = iDocumentCollection.GetSaveFileExtensions();
      if (extensions == null || extensions.Length < 1)
      {
        return;
      }

      // Example: the folder's path, then SubFolder, then the typed Copy1, with the first save
      // extension appended unless the typed name already ends in it.
      string name = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(this.editAdornerSpecialFolder), iDocumentCollection.SubFolder + Path.DirectorySeparatorChar + this.editAdorner.Text);
      if (Path.GetExtension(name) != extensions[0])
      {
        name += extensions[0];
      }

      // The copy is written from the current, possibly modified contents before the original is
      // reopened from its own file, so the order cannot be swapped.
      doc.SaveCopy(name);
      doc.Open(doc.FileName);

      var isLocked = false;
      if (Recorder.Instance.IsRecording)
      {
        isLocked = Recorder.Instance.IsLocked;
        Recorder.Instance.IsLocked = true;
      }

      // The new document is opened from the copy's path and becomes the selection.
      var newDocument = iDocumentCollection.Open(name);
      try
      {
        this.RefreshItems();
        this.SetSelectedDocument(newDocument);
      }
      finally
      {
        if (Recorder.Instance.IsRecording)
        {
          var action = new RecordedAction("SaveAs", RecordedActionType.HandledDocumentAction, newDocument);
          // OtherFileName records the name of the document the copy came from.
          action.Parameters.Add(new Pair<string, object>("OtherFileName", doc.Name));
          Recorder.Instance.IsLocked = isLocked;
          Recorder.Instance.TryRecordAction(action);
        }
      }
    }

    /// <summary>
    /// Deletes the selected file through a shell delete, drops its document from the collection,
    /// and moves the selection one entry up.
    /// </summary>
    private void DefaultDeleteImplementation()
    {
      // The index is taken before deletion, because the refresh below changes the list.
      int idx = this.itemsComboBox.SelectedIndex;
      var selectedItem = this.itemsComboBox.SelectedItem as DocumentInfo;
      // Both the list entry and a loaded document are required; an entry whose file was never
      // opened is not deleted by this path.
      var doc = this.GetSelectedDocument();
      if (selectedItem == null || doc == null)
      {
        return;
      }

      if (!File.Exists(selectedItem.FileInfo.FullName))
      {
        return;
      }

      var op = new ShellFileOperation
      {
        From = selectedItem.FileInfo.FullName,
        FileOperation = FileOperation.Delete,
        FileOperationFlags = FileOperationFlags.AllowUndo
      };

      // Success is judged by the file being gone afterwards, not by Execute's result; if the file
      // still exists, nothing else happens.
      op.Execute();
      if (!File.Exists(selectedItem.FileInfo.FullName))
      {
        if (this.ItemsSource is IDocumentCollection iDocumentCollection)
        {
          iDocumentCollection.Remove(doc);
        }

        this.RefreshItems();

        var isLocked = false;
        if (Recorder.Instance.IsRecording)
        {
          isLocked = Recorder.Instance.IsLocked;
          Recorder.Instance.IsLocked = true;
        }

        try
        {
          // Example: deleting index 3 selects index 2, deleting index 0 selects the new first
          // entry, and deleting the last remaining entry clears the selection.
          if (this.collectionViewSource.View.IsEmpty)
          {
            this.itemsComboBox.SelectedIndex = -1;
          }
          else
          {
            this.itemsComboBox.SelectedIndex = Math.Max(idx - 1, 0);
          }
        }
        finally
        {
          if (Recorder.Instance.IsRecording)
          {
            var action = new RecordedAction("Delete", RecordedActionType.HandledDocumentAction, doc);
            Recorder.Instance.IsLocked = isLocked;
            Recorder.Instance.TryRecordAction(action);
          }
        }
      }
    }

    /// <summary>
    /// Shared by New and New-from: makes a new item, fills it from a template file when one is
    /// given, saves it under the typed name, and selects the saved file.
    /// </summary>
    private void CreateNewDocument(string name, SpecialFolder specialFolder, string fileName = null)
    {
      if (string.IsNullOrEmpty(name))
      {
        throw new ArgumentNullException(nameof(name));
      }

      if (!(this.ItemsSource is IDocumentCollection iDocumentCollection))
      {
        throw new InvalidCastException(nameof(IDocumentCollection));
      }

      var doc = iDocumentCollection.CreateNewItem();
      if (doc == null)
      {
        return;
      }

      // fileName is a template path for New-from. A plain New passes null, which File.Exists
      // reports as false, so the new item keeps its initial contents.
      if (File.Exists(fileName))
      {
        doc.Open(fileName);
      }

      var extensions = iDocumentCollection.GetSaveFileExtensions();
      if (extensions == null || extensions.Length < 1)
      {
        return;
      }

      // Built the same way as in Save As, with the first save extension appended unless the typed
      // name already ends in it.
      string savePath = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(specialFolder), iDocumentCollection.SubFolder + Path.DirectorySeparatorChar + name);
      if (Path.GetExtension(savePath) != extensions[0])
      {
        savePath += extensions[0];
      }

      // The document decides whether the path may be written; a refusal ends the operation without
      // any message.
      if (!doc.CanSaveAs(savePath))
      {
        return;
      }

      var isLocked = false;
      if (Recorder.Instance.IsRecording)
      {
        isLocked = Recorder.Instance.IsLocked;
        Recorder.Instance.IsLocked = true;
      }

      try
      {
        doc.SaveAs(savePath);
        this.RefreshItems();
        // The selection becomes a document opened from the saved path, while the recorded action
        // refers to the item created above.
        this.SelectedItem = iDocumentCollection.Open(savePath);
      }
      finally
      {
        if (Recorder.Instance.IsRecording)
        {
          Recorder.Instance.IsLocked = isLocked;

          var action = new RecordedAction("New", RecordedActionType.HandledDocumentAction, doc);
          Recorder.Instance.TryRecordAction(action);
        }
      }
    }

    /// <summary>
    /// Maps the combo's DocumentInfo to an already loaded DocumentBase by case-insensitive full
    /// path. It never opens a file, so null means either no selection or a file not yet loaded.
    /// </summary>
    private DocumentBase GetSelectedDocument()
    {
      var selDoc = this.itemsComboBox.SelectedItem as DocumentInfo;
      if (selDoc == null)
      {
        return null;
      }

      var iDocumentCollection = this.ItemsSource as IDocumentCollection;
      if (iDocumentCollection == null)
      {
        return null;
      }

      foreach (DocumentBase doc in iDocumentCollection)
      {
        if (string.Compare(selDoc.FileInfo.FullName, doc.FileName, true) == 0)
        {
          return doc;
        }
      }

      return null;
    }

    /// <summary>
    /// Moves the combo box to the entry whose file matches the document. Returns true only when an
    /// entry was newly selected, and false when the document is null, already selected, or not in
    /// the list.
    /// </summary>
    private bool SetSelectedDocument(DocumentBase document)
    {
      if (document == null)
      {
        // Clearing the combo selection raises SelectionChanged with no added item, which sets
        // SelectedItem to null.
        this.itemsComboBox.SelectedIndex = -1;
        return false;
      }

      var sel = this.itemsComboBox.SelectedItem as DocumentInfo;
      // This reference check ends the loop in which the combo selection sets SelectedItem and the
      // change callback arrives back here with the same document.
      if (sel != null && sel.DocumentReference == document)
      {
        return false;
      }

      foreach (var docInfo in this.itemsComboBox.Items.OfType<DocumentInfo>())
      {
        if (string.Compare(docInfo.FileInfo.FullName, document.FileName, true) == 0)
        {
          // An existing link is kept, so the first document bound to an entry stays its reference.
          if (docInfo.DocumentReference == null)
          {
            docInfo.DocumentReference = document;
          }

          // Setting the selection re-enters ItemsComboBox_SelectionChanged, which finds this
          // document and sets SelectedItem to the same value again.
          this.itemsComboBox.SelectedItem = docInfo;

          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Saves the selected loaded document only if it is modified, and records a Save action; used
    /// by the Save command and before a rename.
    /// </summary>
    private void SaveChanges()
    {
      var doc = this.GetSelectedDocument();
      if (doc == null)
      {
        return;
      }

      if (!doc.IsModified)
      {
        return;
      }

      doc.Save();
      if (Recorder.Instance.IsRecording)
      {
        var action = new RecordedAction("Save", RecordedActionType.HandledDocumentAction, doc);
        Recorder.Instance.TryRecordAction(action);
      }
    }

    #region event

    /// <summary>
    /// Turns a combo box pick into SelectedItem: a loaded document with the same path is reused,
    /// otherwise the file is opened through the collection. Sources other than IDocumentCollection
    /// leave SelectedItem untouched.
    /// </summary>
    private void ItemsComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (!(this.ItemsSource is IDocumentCollection iDocumentCollection))
      {
        return;
      }

      // No added item means the selection was cleared.
      if (e.AddedItems.Count == 0)
      {
        this.SelectedItem = null;
        return;
      }

      if (!(e.AddedItems[0] is DocumentInfo docInfo))
      {
        return;
      }

      DocumentBase doc = null;
      foreach (DocumentBase curDoc in iDocumentCollection)
      {
        if (StringComparer.OrdinalIgnoreCase.Equals(docInfo.FileInfo.FullName, curDoc.FileName))
        {
          doc = curDoc;
          break;
        }
      }

      // Reusing the loaded instance keeps any modifications made to it.
      if (doc != null)
      {
        this.SelectedItem = doc;
      }
      else
      {
        // When opening fails and there was a previous selection, that entry is restored, which
        // raises this handler again for it.
        doc = iDocumentCollection.Open(docInfo.FileInfo.FullName);

        if (doc != null)
        {
          if (docInfo.DocumentReference == null)
          {
            docInfo.DocumentReference = doc;
          }

          this.SelectedItem = doc;
        }
        else
        {
          if (sender is ComboBox comboBox && e.RemovedItems.Count > 0)
          {
            this.itemsComboBox.SelectedItem = e.RemovedItems[0];
          }
        }
      }

      // Marked handled so the bubbling selection change stops at this control.
      e.Handled = true;
    }
    #endregion

    #region EditAdorner implementation

    /// <summary>
    /// Opens the inline name editor over the combo box. A second call while it is open reuses it,
    /// so callers only set Text and the target folder afterwards.
    /// </summary>
    private void ShowEditAdorner()
    {
      // The flag is set before the layer check, so it becomes true even when no adorner layer is
      // found.
      this.IsEditorVisible = true;

      var layer = AdornerLayer.GetAdornerLayer(this);
      if (layer == null)
      {
        return;
      }

      if (this.editAdorner != null)
      {
        return;
      }

      // The last argument is the width the control has beyond the combo box, which the menu button
      // and Apply columns take.
      this.editAdorner = new ComboBoxEditAdorner(this.itemsComboBox, 0.0, this.ActualWidth - this.itemsComboBox.ActualWidth);
      layer.Add(this.editAdorner);
      this.editAdorner.Cancel += this.EditAdorner_Cancel;
      this.editAdorner.Save += this.EditAdorner_Save;
      // ValidateText runs on the typed text; null means valid, and any other value is the message
      // to show.
      this.editAdorner.TextValidation = this.ValidateText;
      this.editAdorner.IsKeyboardFocusWithinChanged += this.EditAdorner_IsKeyboardFocusWithinChanged;
      this.editAdorner.Uid = "DataCategory_Edit_ComboUid";
      // Disabling the control also disables its commands and the combo box until CloseEditAdorner
      // enables it again.
      this.IsEnabled = false;
    }

    /// <summary>
    /// Returns null for an acceptable name, or a localized message. Checks run in order: empty,
    /// longer than 100 characters, invalid file name characters, only spaces, then duplicate.
    /// Example: three spaces pass the first three checks and fail on blanks, and 101 letters fail
    /// on length.
    /// </summary>
    private string ValidateText(string text)
    {
      if (string.IsNullOrEmpty(text))
      {
        return Localizer.Instance.GetString("DataCategoryControl_ErrorNameEmpty", "The file name must be a least one character long!");
      }

      if (text.Length > 100)
      {
        return Localizer.Instance.GetString("DataCategoryControl_ErrorNameTooLong", "The file name is too long. It must be less than or equal to 100 characters.");
      }

      if (text.IndexOfAny(Path.GetInvalidFileNameChars()) > -1)
      {
        // The listed characters are appended to the localized text exactly as shown to the user.
        return Localizer.Instance.GetString("DataCategoryControl_ErrorNameInvalidChar", "A file name cannot contain any of the following characters: ") + "\\/:*?\"<>|";
      }

      // Only the space character counts as blank in this check.
      var charactersFound = false;
      for (var position = 0; position < text.Length; position++)
      {
        if (text[position].CompareTo(' ') != 0)
        {
          charactersFound = true;
        }
      }

      if (!charactersFound)
      {
        return Localizer.Instance.GetString("DataCategoryControl_ErrorNameContainsOnlyBlanks", "A file name cannot contain only blanks");
      }

      // Duplicates are names without extension, compared case-insensitively within
      // editAdornerSpecialFolder; in rename mode the entry being renamed is skipped. Example:
      // REPORT is rejected when report.a exists in that folder, but the same name in another
      // folder is accepted.
      DocumentInfo curDocInfo = this.itemsComboBox.SelectedItem as DocumentInfo;
      if (this.itemsComboBox.ItemsSource is ICollectionView view)
      {
        foreach (DocumentInfo docInfo in view)
        {
          if (!this.isInRenameMode || docInfo != curDocInfo)
          {
            if (docInfo.SpecialFolder == this.editAdornerSpecialFolder)
            {
              var docName = Path.GetFileNameWithoutExtension(docInfo.Name);
              if (string.Compare(text, docName, StringComparison.OrdinalIgnoreCase) == 0)
              {
                return Localizer.Instance.GetString("DataCategoryControl_ErrorNameAlreadyExists", "The specified file name already exists!");
              }
            }
          }
        }
      }
      else
      {
        // Without a grouped view, the check runs over loaded document names, with no folder
        // restriction.
        if (this.itemsComboBox.ItemsSource is IDocumentCollection docCollection)
        {
          foreach (DocumentBase doc in docCollection)
          {
            if (!this.isInRenameMode || doc.Name != curDocInfo.FileInfo.FullName)
            {
              var docName = Path.GetFileNameWithoutExtension(doc.Name);
              if (string.Compare(text, docName, StringComparison.OrdinalIgnoreCase) == 0)
              {
                return Localizer.Instance.GetString("DataCategoryControl_ErrorNameAlreadyExists", "The specified document name already exists!");
              }
            }
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Removes and disposes the editor, re-enables the control, and resets every mode flag and
    /// stored name; it does nothing when no editor is open.
    /// </summary>
    private void CloseEditAdorner()
    {
      if (this.editAdorner != null)
      {
        var layer = AdornerLayer.GetAdornerLayer(this);
        // Handlers are detached before disposal so a late Cancel, Save or focus change from the
        // discarded editor cannot reach this control.
        this.editAdorner.Cancel -= this.EditAdorner_Cancel;
        this.editAdorner.Save -= this.EditAdorner_Save;
        this.editAdorner.IsKeyboardFocusWithinChanged -= this.EditAdorner_IsKeyboardFocusWithinChanged;
        if (layer != null)
        {
          layer.Remove(this.editAdorner);
        }

        this.editAdorner.Dispose();
        this.editAdorner = null;

        this.IsEnabled = true;
        this.isInRenameMode = false;
        this.isInSaveAsMode = false;
        this.IsEditorVisible = false;

        this.isInNewFromMode = false;
        this.newFromFileName = null;

        this.newFileName = null;
      }
    }

    /// <summary>
    /// The action runs before closing because it reads the editor text and the mode flags, which
    /// CloseEditAdorner clears.
    /// </summary>
    private void EditAdorner_Save(object sender, EventArgs e)
    {
      this.DoSelectedAction();
      this.CloseEditAdorner();
    }

    /// <summary>
    /// When keyboard focus leaves the editor, a valid name is committed and the editor closes; an
    /// invalid name closes it without action. While the mouse is over the adorner layer, the editor
    /// stays open.
    /// </summary>
    private void EditAdorner_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if (!(bool)e.NewValue && (bool)e.OldValue)
      {
        var layer = AdornerLayer.GetAdornerLayer(this);
        if (layer != null && !layer.IsMouseOver)
        {
          if (this.ValidateText(this.editAdorner.Text) == null)
          {
            this.DoSelectedAction();
          }

          this.CloseEditAdorner();
        }
      }
    }

    /// <summary>
    /// Cancelling discards the typed name without raising any event.
    /// </summary>
    private void EditAdorner_Cancel(object sender, EventArgs e)
    {
      this.CloseEditAdorner();
    }

    /// <summary>
    /// Dispatches the committed name by mode, raising the matching name-set event first and running
    /// the default only when it is unhandled.
    /// </summary>
    private void DoSelectedAction()
    {
      this.newFileName = this.editAdorner.Text;

      if (this.isInRenameMode)
      {
        if (!this.RaiseEvent(DataCategoryControl.RenameNameSetEvent))
        {
          this.DefaultRenameImplementation(this.newFileName);
        }
      }
      else if (this.isInSaveAsMode)
      {
        if (!this.RaiseEvent(DataCategoryControl.SaveAsNameSetEvent))
        {
          this.DefaultSaveAsImplementation();
          // ItemAdded is raised only on the default path, after the copy has been written and
          // selected.
          this.RaiseEvent(DataCategoryControl.ItemAddedEvent);
        }
      }
      else if (this.isInNewFromMode)
      {
        if (!this.RaiseEvent(DataCategoryControl.NewNameSetEvent))
        {
          this.CreateNewDocument(this.newFileName, this.editAdornerSpecialFolder, this.newFromFileName);
          this.RaiseEvent(DataCategoryControl.ItemAddedEvent);
        }
      }
      else if (!this.RaiseEvent(DataCategoryControl.NewNameSetEvent))
      {
        // No mode flag means a plain New, which passes no template.
        this.CreateNewDocument(this.newFileName, this.editAdornerSpecialFolder);
        this.RaiseEvent(DataCategoryControl.ItemAddedEvent);
      }

      // NewFileName is exposed only for the duration of this dispatch.
      this.newFileName = null;
    }
    #endregion

    /// <summary>
    /// Handled replaces execution. Otherwise the selected loaded document is executed if it
    /// implements IExecutable; nothing happens when it does not, or when nothing is loaded.
    /// </summary>
    private void ApplyButton_Click(object sender, RoutedEventArgs e)
    {
      if (!this.RaiseEvent(DataCategoryControl.ApplyEvent))
      {
        if (!(this.GetSelectedDocument() is IExecutable iExecutable))
        {
          return;
        }

        iExecutable.Execute();
      }
    }

    private void ComboBox_DropDownOpened(object sender, EventArgs e)
    {
      // Refresh the list on open to get the current files
      this.RefreshItems();
    }
  }
}
