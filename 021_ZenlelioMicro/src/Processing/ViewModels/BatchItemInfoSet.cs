/*
 * Observable per-file record of one batch item: result state, file size, chosen method and its
 * localized text, parameters, output name and paths, and consistency information. Every setter
 * raises PropertyChanged for its property. Changing Method also resets ConsistencyInfo and State
 * to their undefined values. OutputStoragePath remembers its previous value in
 * MemorizedOutputStoragePath.
 */
using System.ComponentModel;

namespace Zenlelio.Micro.Processing.ViewModels
{

    public class BatchItemInfoSet : IBatchItemInfoSet, INotifyPropertyChanged
    {
        private BatchProcessingResult state = BatchProcessingResult.Undefined;
        private long size;
        private string method = string.Empty;
        /// <summary>
        /// Stays null until Method is first set to a value different from its current one.
        /// </summary>
        private string methodtext;
        private string parameter = string.Empty;
        private string outputName = string.Empty;
        private string memorizedOutputStoragePath = string.Empty;
        private string outputStoragePath = string.Empty;
        private string fullPath = string.Empty;
        private IConsistencyInfo consistencyInfo;

        public BatchItemInfoSet(string filename)
        {
            FullPath = filename;
        }

        #region IBatchItemInfoSet implementation and INotifyPropertyChanged

        public BatchProcessingResult State
        {
            get { return state; }
            set
            {
                state = value;
                OnPropertyChanged("State");
            }
        }

        /// <summary>
        /// ConsistencyState is computed from this value, so both properties are notified.
        /// </summary>
        public IConsistencyInfo ConsistencyInfo
        {
            get { return consistencyInfo; }
            set
            {
                consistencyInfo = value;
                OnPropertyChanged("ConsistencyInfo");
                OnPropertyChanged("ConsistencyState");
            }
        }

        public BatchProcessingParameterConsistencyState ConsistencyState
        {
            get
            {
                // For example, right after Method changes, ConsistencyInfo is null and the state
                // reads Undefined.
                if (ConsistencyInfo == null)
                {
                    return BatchProcessingParameterConsistencyState.Undefined;
                }
                return ConsistencyInfo.IsConsistent
                    ? BatchProcessingParameterConsistencyState.Ok
                    : BatchProcessingParameterConsistencyState.Inconsistent;
            }
        }

        public long Size
        {
            get { return size; }
            set
            {
                size = value;
                OnPropertyChanged("Size");
            }
        }

        public string Method
        {
            get { return method; }
            set
            {
                // Assigning the same method again keeps the localized text, the consistency
                // information and the state.
                if (value != method)
                {
                    method = value;

                    methodtext = value.LocalizeFunctionName();

                    // These are set through their properties, so ConsistencyInfo, ConsistencyState
                    // and State also raise notifications.
                    ConsistencyInfo = null;
                    State = BatchProcessingResult.Undefined;
                    OnPropertyChanged("Method");
                    OnPropertyChanged("MethodText");
                }
            }
        }

        public string MethodText
        {
            get { return methodtext; }
        }

        public string Parameter
        {
            get { return parameter; }
            set
            {
                parameter = value;
                OnPropertyChanged("Parameter");
            }
        }

        public string OutputName
        {
            get { return outputName; }
            set
            {
                outputName = value;
                OnPropertyChanged("OutputName");
            }
        }

        public string OutputStoragePath
        {
            get { return outputStoragePath; }
            set
            {
                // For example, setting the path to "A" and then to "B" memorizes "A". Setting "B"
                // again changes nothing, so the memorized value stays "A".
                if (value != OutputStoragePath)
                {
                    MemorizedOutputStoragePath = OutputStoragePath;
                    outputStoragePath = value;
                    OnPropertyChanged("OutputStoragePath");
                }
            }
        }

        public string MemorizedOutputStoragePath
        {
            get { return memorizedOutputStoragePath; }
            // Unlike the other properties, this setter raises no notification.
            set { memorizedOutputStoragePath = value; }
        }

        public string FullPath
        {
            get { return fullPath; }
            set
            {
                fullPath = value;
                OnPropertyChanged("FullPath");
            }
        }

        /// <summary>
        /// The empty initial handler lets the event be raised even when nobody has subscribed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = (param0, param1) => { };

        /// <summary>
        /// This method is public, so callers can raise notifications for any property name.
        /// </summary>
        public void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion IBatchItemInfoSet implementation
    }
}
