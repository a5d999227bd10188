/*
 * Shows a slides document's tray items for binding, and opens a chosen file as a document. The
 * file is added to the recent files list only when opening it succeeds. The view reads its data as
 * a PolluxSlidesDocument each time it is asked. When that data is absent or of another type, both
 * the document and the tray items come back null, so bindings show nothing instead of throwing.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Zenlelio.Micro;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.App;
using Zenlelio.Micro.Application;
//---------------------------------------------------------------------------
namespace Zenlelio.Micro.Acquisition.ViewModels
{
    //-----------------------------------------------------------------------
    public class PolluxSlidesView : Zenlelio.Micro.ViewerBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:PolluxSlidesView" /> class.
        /// </summary>
        public PolluxSlidesView() 
            : 
            base(false) 
        { 
        }

        /// <summary>
        /// Gets the view model document.
        /// </summary>
        /// <value>The view model document.</value>
        public PolluxSlidesDocument PolluxSlidesDocument
        {
            // The as cast yields null rather than throwing when Data holds something other than a
            // PolluxSlidesDocument.
            get { return (this.Data as PolluxSlidesDocument); }
        }

        /// <summary>
        /// Gets the tray items.
        /// </summary>
        /// <value>The tray items.</value>
        public ObservableCollection<TrayItem> TrayItems
        {
            get
            {
                // Fetched once into a local so the null check and the read use the same document.
                PolluxSlidesDocument polluxSlidesDocument = this.PolluxSlidesDocument;
                if (polluxSlidesDocument != null)
                {
                    return polluxSlidesDocument.TrayItems;
                }
                return null;
            }
        }

        public void OpenSelectedDocument(string fileName)
        {
            // A null file name does nothing at all, not even an open attempt.
            if (fileName != null)
            {
                var document = DocumentContainerArea.Instance.Open(fileName);
                if (document != null)
                {
                    // Reached only when Open returned a document, so files that failed to open
                    // never appear among the recent files.
                    ConfigurationManager.Instance.RecentFiles.Add(new RecentFile(fileName));
                }
            }
        }

        /// <summary>
        /// Gets the print visual.
        /// </summary>
        protected override Visual GetPrintVisual()
        {
            // No visual is offered for printing this view.
            return null;
        }
    }
}
