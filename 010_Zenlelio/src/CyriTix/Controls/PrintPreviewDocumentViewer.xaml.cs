/*
 * A DocumentViewer whose XAML holds a single FixedDocument. Once its template is applied, it
 * collapses the template's find toolbar host, leaving the search bar hidden. Printing keeps the
 * base DocumentViewer behaviour.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;
using Zenlelio.Micro.CoreControls;

namespace CyriTix.Controls
{
  /// <summary>
  /// Represents a control that displays a FixedDocument with a print button.
  /// </summary>
  public partial class PrintPreviewDocumentViewer : DocumentViewer
  {
    #region Private Fields

    private PrintDialog printDialog;

    #endregion  //Private Fields

    #region Constructors
    /// <summary>
    /// Initializes a new instance of the <see cref="CyriTix.Controls.PrintPreviewDocumentViewer"/> class.
    /// </summary>
    public PrintPreviewDocumentViewer()
    {
        this.InitializeComponent();
    }
    #endregion  //Constructors

    #region Public Properties

    /// <summary>
    /// Gets or sets the <see cref="PrintDialog"/> for the printing.
    /// </summary>
    protected PrintDialog PrintDialog
    {
      get { return printDialog; }
      set { printDialog = value; }
    }

    #endregion //Public Properties

    #region Overrides

    /// <summary>
    /// Called when the System.Windows.Controls.Control.Template property changes.
    /// </summary>
    public override void OnApplyTemplate()
    {
      // The find toolbar is collapsed only if the template has a part named PART_FindToolBarHost
      // that is a ContentControl. With any other template, nothing is hidden and no error is
      // raised.
      base.OnApplyTemplate();

      // switch off the find toolbar
      if (this.GetTemplateChild("PART_FindToolBarHost") is ContentControl)
      {
        // hide the search dialog
        ((ContentControl)this.GetTemplateChild("PART_FindToolBarHost")).Visibility = Visibility.Collapsed;
      }
    }

    /// <summary>
    /// Called in the handler for the System.Windows.Input.ApplicationCommands.Print command.
    /// </summary>
    protected override void OnPrintCommand()
    {
      // Printing is left entirely to DocumentViewer.
      base.OnPrintCommand();
    }

    #endregion //Overrides
  }
}
