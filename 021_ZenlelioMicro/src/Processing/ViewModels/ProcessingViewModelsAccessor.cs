/*
 * Holds the single-image and batch processing view models together with the shared action view
 * model, and tracks which of the two is active. Setting IsInSingleMode switches the IsActive flags
 * of both view models. It then raises change notifications for IsInSingleMode, IsInBatchMode and
 * ActiveViewModel, so bindings re-read all three derived values. IsInBatchMode is only the
 * negation of IsInSingleMode and writes through it. GetCurrent finds the live instance by its
 * data-context entry name and returns null when nothing usable is registered under that name.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Data;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.ViewModels
{
    /// <summary>
    /// This class provides access to sub-viewmodels in a processing context.
    /// </summary>
    [DataContextEntry(DataContextEntryNameAttribute)]
    public sealed class ProcessingViewModelsAccessor : ViewModelBase
    {
        /// <summary>
        /// The same constant is passed to the DataContextEntry attribute and used as the lookup key
        /// in GetCurrent, so registration and lookup always use one name.
        /// </summary>
        private const string DataContextEntryNameAttribute =
            "ProcessingViewModelsAccessor";

        /// <summary>
        /// Starts false, so ActiveViewModel returns BatchProcessingViewModel until IsInSingleMode
        /// is first set to true.
        /// </summary>
        private bool isInSingleMode;

        private ProcessingCommandHandlers processingCommandHandlers;

        /// <summary>
        /// Constructor.
        /// </summary>
        public ProcessingViewModelsAccessor()
        {
            // Created inactive, which matches the initial value false of isInSingleMode.
            ProcessingViewModel = new ProcessingViewModel {IsActive = false};

            BatchProcessingViewModel = new BatchProcessingViewModel {};

            // init action view model
            ActionViewModel = new ProcessingActionViewModel(this);

            // The handlers are created and initialized once per accessor and kept in a field for
            // its lifetime.
            processingCommandHandlers = new ProcessingCommandHandlers();
            processingCommandHandlers.Initialize();
        }

        /// <summary>
        ///     Gets access to the ActionViewModel. This vm contains all commands.
        /// </summary>
        public ProcessingActionViewModel ActionViewModel { get; private set; }

        /// <summary>
        ///     Gets access to the single processing mode viewmodel.
        /// </summary>
        public ProcessingViewModel ProcessingViewModel { get; private set; }

        /// <summary>
        ///     Gets access to the batch processing mode viewmodel.
        /// </summary>
        public BatchProcessingViewModel BatchProcessingViewModel { get; private set; }

        /// <summary>
        /// Return the ProcessingViewModel corresponding to the current IsInSingleMode boolean value.
        /// One of : ProcessingViewModel or BatchProcessingViewModel.
        /// </summary>
        public ProcessingViewModelBase ActiveViewModel
        {
            get { return IsInSingleMode ? ProcessingViewModel : BatchProcessingViewModel; }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether single or batch processing mode is active.
        /// </summary>
        public bool IsInSingleMode
        {
            get { return isInSingleMode; }
            set
            {
                // Assigning the current value again changes no IsActive flag and raises no
                // notifications.
                if (value != isInSingleMode)
                {
                    isInSingleMode = value;
                    if (isInSingleMode)
                    {
                        ProcessingViewModel.IsActive = true;
                        BatchProcessingViewModel.IsActive = false;
                    }
                    else
                    {
                        ProcessingViewModel.IsActive = false;
                        BatchProcessingViewModel.IsActive = true;
                    }
                    // All three are raised because IsInBatchMode and ActiveViewModel are both
                    // computed from isInSingleMode.
                    OnPropertyChanged("IsInSingleMode");
                    OnPropertyChanged("IsInBatchMode");
                    OnPropertyChanged("ActiveViewModel");
                }
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether single or batch processing mode is active.
        /// </summary>
        public bool IsInBatchMode
        {
            get { return !IsInSingleMode; }
            // For example, setting IsInBatchMode to true sets IsInSingleMode to false, which
            // passes through the same change guard and notifications.
            set { IsInSingleMode = !value; }
        }

        /// <summary>
        ///     Gets the current ProcessingViewModelsAccessor entry.
        ///     returns null if no ProcessingViewModelAccessor is set.
        /// </summary>
        /// <remarks>
        ///     Null can occur if the user already closed the 'ProcessingViewModelAccessorData' (see 'ProcessingManager.cs')
        ///     This happens on application shutdown, to control ProcessingViewModelAccessor and all its children vm's will
        ///     be cleaned up.
        /// </remarks>
        public static ProcessingViewModelsAccessor GetCurrent()
        {
            // The as-cast yields null when the stored entry is not an ObjectDataProvider.
            var withElementName = ObjectNamespaceDictionary.Instance[DataContextEntryNameAttribute] as ObjectDataProvider;

            if (withElementName != null)
            {
                // Null is also returned when the provider's Data holds an object of another type.
                return withElementName.Data as ProcessingViewModelsAccessor;
            }

            return null;
        }
    }
}
