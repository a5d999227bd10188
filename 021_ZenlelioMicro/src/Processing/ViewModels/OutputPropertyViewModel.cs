/*
 * View model for a function property in the plain or processed-input image and data-table
 * categories, linking its Value to a DocumentDependencyContainer. The base class's IsUserSettable
 * flag is exposed as two opposite choices: overwrite the linked document or create a new one.
 * While a new document is to be created, FileName and Thumbnail are blanked. Every change of the
 * flag re-raises all four properties that depend on it.
 */
using System;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.ViewModels
{
    using System;
    using Reflection;
    using System.Windows.Data;
    using System.Windows;

    public sealed class OutputPropertyViewModel : DocumentPropertyViewModelBase
    {
        public OutputPropertyViewModel([NotNull]IFunctionProperty functionProperty,
                                      [NotNull]DocumentDependencyContainer documentDependencyContainer)
            : base(functionProperty, documentDependencyContainer)
        {
            // Mode: only if functionProperty.CanWrite it can be two-way
            var binding = new Binding { Path = new PropertyPath("Value"), Source = this, 
                Mode = functionProperty.CanWrite? BindingMode.TwoWay: BindingMode.OneWay };
            // A read-only property gets a one-way binding, so a document picked in the container
            // never writes back into Value.
            BindingOperations.SetBinding(documentDependencyContainer,
                                         DocumentDependencyContainer.DocumentProperty,
                                         binding);
        }

        [UsedImplicitly]
        private sealed class Factory : IFunctionPropertyViewModelFactory
        {
            /// <summary>
            /// Plain and processed-input image and data-table categories; the input-only categories
            /// are left to the input factory.
            /// </summary>
            private const FunctionPropertyCategories OutputFlags = FunctionPropertyCategories.InputImage
                                                                  | FunctionPropertyCategories.MandatoryProcessedInputImage
                                                                  | FunctionPropertyCategories.InputTable
                                                                  | FunctionPropertyCategories.MandatoryProcessedInputDataTable;

            #region Implementation of IFunctionPropertyViewModelFactory

            /// <summary>
            /// Unlike the input factory, this always uses a plain container and sets neither Name
            /// nor Metadata. The container's Visibility binding therefore finds no metadata and
            /// Visibility stays at its default.
            /// </summary>
            public FunctionPropertyViewModel TryCreateViewModel(IFunctionProperty functionProperty)
            {
                FunctionPropertyViewModel viewModel = null;
                if (CanCreateViewModel(functionProperty)) {
                    var documentDependencyContainer = new DocumentDependencyContainer();
                    documentDependencyContainer.AcceptedDocumentCategory = functionProperty.Category;
                    viewModel = new OutputPropertyViewModel(functionProperty, documentDependencyContainer);
                }

                return viewModel;
            }

            public bool CanCreateViewModel(IFunctionProperty functionProperty)
            {
                bool canCreateViewModel = (functionProperty.Category & OutputFlags) != 0;
                return canCreateViewModel;
            }
            #endregion
        }

        private static readonly Lazy<Factory> factory = new Lazy<Factory>();

        #region Properties

        public override bool IsPrimary
        {
            get { return this.IsPrimaryOutput(); }
        }

        [NotNull]
        public static IFunctionPropertyViewModelFactory GetFactory()
        {
            return factory.Value;
        }

        /// <summary>
        /// CreateNewDocument and OverwriteDocument are two views of one flag, so setting either one
        /// to true makes the other false.
        /// </summary>
        public bool CreateNewDocument
        {
            get { return !IsUserSettable; }
            set { IsUserSettable = !value; }
        }

        public bool OverwriteDocument
        {
            get { return IsUserSettable; }
            set { IsUserSettable = value; }
        }

        /// <summary>
        /// Empty while CreateNewDocument is true, so the file of the currently linked document is
        /// not shown for an output headed for a new document.
        /// </summary>
        public override string FileName
        {
            get
            {
                if (! CreateNewDocument)
                    return base.FileName;
                else
                    return String.Empty;
            }
        }

        /// <summary>
        /// Null while CreateNewDocument is true, for the same reason as FileName.
        /// </summary>
        public override object Thumbnail
        {
            get
            {
                if (!CreateNewDocument)
                    return base.Thumbnail;
                else
                    return null;
            }
        }

        [NotNull]
        public override string UidPrefix
        {
            get { return "ProcessingOutput"; }
        }
        #endregion

        /// <summary>
        /// All four properties are derived from IsUserSettable and have no notifying setters of
        /// their own. They must be raised here, or bound views keep showing stale values.
        /// </summary>
        protected override void OnIsUserSettableChanged()
        {
            base.OnIsUserSettableChanged();
            OnPropertyChanged("OverwriteDocument");
            OnPropertyChanged("CreateNewDocument");
            OnPropertyChanged("FileName");
            OnPropertyChanged("Thumbnail");
        }
    }
}
