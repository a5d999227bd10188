/*
 * A list of document containers that also carries a DocumentViewConnector. Assigning a non-null
 * connector raises PropertyChanged for "DocumentOptions", while assigning null stores it without
 * notice.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Zenlelio.Micro.Document
{
    public class DocumentContainerCollection : ObservableCollection<DocumentContainer>
    {
        private DocumentViewConnector documentOptions;
        public DocumentViewConnector DocumentOptions
        {
            get { return documentOptions; }
            set
            {
                documentOptions = value;

                if (value != null)
                {
                    OnPropertyChanged(new PropertyChangedEventArgs("DocumentOptions"));
                }
            }
        }
	}
}
