/*
 * Models one answer to a decision: its localized text, an optional pictogram, and a result file or
 * a nested decision that asks the next question. Loading reads the text and attributes from the
 * option's own element. When a SubDecision element is present, it also builds a
 * FileSelectionDecision from it, so the tree nests as deep as the XML does. Properties announce
 * changes by name for binding.
 */
using System;
using System.Diagnostics;
using System.Globalization;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    public sealed class FileSelectionOption : BindableObject, IXPersistable
    {
        string text;
        string resultFile;
        string pictogram;
        FileSelectionDecision subDecision;

        public string Text
        {
            get { return text; }
            set
            {
                if (text != value)
                {
                    text = value;
                    OnPropertyChanged("Text");
                }
            }
        }

        public string ResultFile
        {
            get { return resultFile; }
            set
            {
                if (resultFile != value)
                {
                    resultFile = value;
                    OnPropertyChanged("ResultFile");
                }
            }
        }

        public string Pictogram
        {
            get { return pictogram; }
            set
            {
                if (pictogram != value)
                {
                    pictogram = value;
                    OnPropertyChanged("Pictogram");
                }
            }
        }

        public FileSelectionDecision SubDecision
        {
            get { return subDecision; }
            set
            {
                // Reference comparison: assigning a different decision object always notifies,
                // even if its content matches.
                if (!object.ReferenceEquals(subDecision, value))
                {
                    subDecision = value;
                    OnPropertyChanged("SubDecision");
                }
            }
        }

        #region IXPersistable interface implementation

        void IXPersistable.LoadFromXml(IXStorage st)
        {
            Debug.Assert(st != null);

            // A decision's title and text come from child elements, but an option's text
            // attributes sit on the option element itself.
            Text = FileSelectionDecisionTree.GetLocalizedOrDefaultString(st);
            // Both attributes fall back to null when absent, so an option without them carries
            // null rather than empty text.
            ResultFile = st.GetAttributeValue("ResultFile", null);
            Pictogram = st.GetAttributeValue("Pictogram", null);

            IXStorage subDecisionStorage = st.GetElement("SubDecision");
            if (subDecisionStorage != null)
            {
                // The sub-decision is fully loaded before it is assigned, so the notification
                // raised here exposes an already populated decision.
                var subDecision = new FileSelectionDecision();
                subDecisionStorage.LoadElementData(subDecision);
                SubDecision = subDecision;
            }
        }

        void IXPersistable.SaveToXml(IXStorage st)
        {
            throw new NotImplementedException("The FileSelectionOption can currently not be persisted to XML.");
        }

        #endregion

        public override string ToString()
        {
            return String.Format(CultureInfo.InvariantCulture, "Option: Text = '{0}', ResultFile = '{1}', Pictogram = '{2}'",
                text, resultFile, pictogram);
        }
    }
}
