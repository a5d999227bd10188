/*
 * Models one question of the profile-selection tree: a localized title and text, the options
 * offered for it, and the option currently chosen. Loading from XML storage fills the title and
 * text through the tree's shared localization helper. It then creates one FileSelectionOption per
 * stored option and hands each to its storage element to fill, which may in turn build a nested
 * decision. After loading, the first option is selected. Every property change is announced by
 * name, so bound views and the step listening for "SelectedOption" can react.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    public sealed class FileSelectionDecision : BindableObject, IXPersistable
    {
        string title;
        string text;
        ObservableCollection<FileSelectionOption> options;
        FileSelectionOption selectedOption;

        public string Title
        {
            get { return title; }
            set
            {
                if (title != value)
                {
                    title = value;
                    OnPropertyChanged("Title");
                }
            }
        }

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

        /// <summary>
        /// Created on first read, so callers never get null; a decision that was never loaded
        /// reports an empty collection.
        /// </summary>
        public ObservableCollection<FileSelectionOption> Options
        {
            get
            {
                if (options == null)
                    options = new ObservableCollection<FileSelectionOption>();
                return options;
            }
        }

        public FileSelectionOption SelectedOption
        {
            get { return selectedOption; }
            set
            {
                // Compared by reference, so picking a different option object with identical text
                // still counts as a change and raises the notification.
                if (!object.ReferenceEquals(selectedOption, value))
                {
                    selectedOption = value;
                    OnPropertyChanged("SelectedOption");
                }
            }
        }

        #region IXPersistable interface implementation

        void IXPersistable.LoadFromXml(IXStorage st)
        {
            Debug.Assert(st != null);

            Title = FileSelectionDecisionTree.GetLocalizedOrDefaultString(st.GetElement("Title"));
            Text = FileSelectionDecisionTree.GetLocalizedOrDefaultString(st.GetElement("Text"));

            IXStorage optionsStorage = st.GetElement("Options");
            // Without an Options element, or with one that has no children, the decision keeps
            // zero options and no selection.
            if (optionsStorage != null && optionsStorage.HasElements)
            {
                var optionStorages = optionsStorage.GetElements(null);
                for (int optionIndex = 0; optionIndex < optionStorages.Length; optionIndex++)
                {
                    FileSelectionOption option = new FileSelectionOption();
                    Options.Add(option);
                    optionStorages[optionIndex].LoadElementData(option);
                }
            }

            // Select the first option automatically, if any exist
            if (Options.Count > 0)
                SelectedOption = Options[0];
        }

        void IXPersistable.SaveToXml(IXStorage st)
        {
            throw new NotImplementedException("The FileSelectionDecision can currently not be persisted to XML.");
        }

        #endregion

        public override string ToString()
        {
            // Reads the field directly and formats with the invariant culture, so the result does
            // not vary with the machine's regional settings.
            return String.Format(CultureInfo.InvariantCulture, "Decision: Title = '{0}'", title);
        }
    }
}
