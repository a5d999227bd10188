/*
 * Reads the root of the decision tree from XML storage and provides the text helper that decisions
 * and options use for their localized strings. The expected shape is a DecisionTree element whose
 * Decision child becomes RootDecision. Further levels are read by the decision and option classes
 * themselves.
 */
using System;
using System.Diagnostics;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    public sealed class FileSelectionDecisionTree : IXPersistable
    {
        public FileSelectionDecision RootDecision { get; private set; }

        #region IXPersistable interface implementation

        void IXPersistable.LoadFromXml(IXStorage st)
        {
            Debug.Assert(st != null);

            // assume compatible structure of XML content
            IXStorage decisionTreeStorage = st.GetElement("DecisionTree");
            // If the DecisionTree element is missing or has no children, or has no Decision child,
            // RootDecision stays null.
            if (decisionTreeStorage != null && decisionTreeStorage.HasElements)
            {
                IXStorage decisionStorage = decisionTreeStorage.GetElement("Decision");
                if (decisionStorage != null)
                {
                    RootDecision = new FileSelectionDecision();
                    decisionStorage.LoadElementData(RootDecision);
                }
            }
        }

        void IXPersistable.SaveToXml(IXStorage st)
        {
            throw new NotImplementedException("The XML persistence of FileSelectionDecisionTree is not implemented.");
        }

        #endregion

        /// <summary>
        /// Returns the DefaultText attribute, replaced through the localizer when a LocalizerId is
        /// given, and never returns null or empty. A null element, or an element with neither
        /// attribute, yields "[Untitled]".
        /// </summary>
        internal static string GetLocalizedOrDefaultString(IXStorage textElement)
        {
            string text = null;

            if (textElement != null)
            {
                text = textElement.GetAttributeValue("DefaultText", String.Empty);

                // process localizer ID after getting the default value
                string localizerID = textElement.GetAttributeValue("LocalizerId", String.Empty);
                if (!String.IsNullOrEmpty(localizerID))
                    text = Localizer.Instance.GetString(localizerID, text);
            }

            if (String.IsNullOrEmpty(text))
                text = "[Untitled]";

            return text;
        }
    }
}
