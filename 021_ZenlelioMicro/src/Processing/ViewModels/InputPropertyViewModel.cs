/*
 * View model for a function's input parameter that takes an image or a data table; a two-way
 * binding links the parameter's Value to a DocumentDependencyContainer. A nested factory checks
 * the property's category flags to decide whether it handles the property. It also decides whether
 * the container must be a BlockSelector, which is used for image inputs of functions that cannot
 * process multi-block images. With a BlockSelector, Value is bound to the selected single block
 * while MultiBlockDocument exposes the whole document. The user picks a document and the selector
 * narrows it to one block.
 */
using System;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.ViewModels
{
    #region Using Directives

    using System;
    using Document;
    using Imaging;
    using Imaging.ViewModels;
    using Reflection;
    using System.Windows;
    using System.Windows.Data;
    using Application;

    #endregion

    public sealed class InputPropertyViewModel : DocumentPropertyViewModelBase
    {
        public InputPropertyViewModel([NotNull]IFunctionProperty functionProperty,
                                      [NotNull]DocumentDependencyContainer documentDependencyContainer)
            : base(functionProperty, documentDependencyContainer)
        {
            IsUserSettable = true;
            // For a BlockSelector, Value follows SingleBlockImage, so the function receives the
            // chosen block; otherwise Value follows Document directly.
            DependencyProperty dp = documentDependencyContainer is BlockSelector
                                        ? BlockSelector.SingleBlockImageProperty
                                        : DocumentDependencyContainer.DocumentProperty;

            // Two-way: a value set on the function property reaches the container, and a document
            // chosen through the container flows back into Value.
            var binding = new Binding { Path = new PropertyPath("Value"), Source = this, Mode = BindingMode.TwoWay };
            BindingOperations.SetBinding(documentDependencyContainer, dp, binding);
        }

        /// <summary>
        /// Raised only from SetUserSelectedDocument, after the chosen document has been applied.
        /// </summary>
        public event EventHandler ManualDocumentSelected;

        [UsedImplicitly]
        private sealed class Factory : IFunctionPropertyViewModelFactory
        {
            /// <summary>
            /// Categories are combined with OR and tested with AND, so a category matches when it
            /// shares any bit with these sets.
            /// </summary>
            private const FunctionPropertyCategories InputImageFlags = FunctionPropertyCategories.MandatoryInputImage
                                                                       |
                                                                       FunctionPropertyCategories.OptionalInputImage;

            /// <summary>
            /// Plain Image and DataTable and the processed-input categories are not in this set;
            /// the output factory's set covers them.
            /// </summary>
            private const FunctionPropertyCategories InputFlags = InputImageFlags
                                                                  | FunctionPropertyCategories.MandatoryInputDataTable
                                                                  |
                                                                  FunctionPropertyCategories.OptionalInputDataTable;

            #region Implementation of IFunctionPropertyViewModelFactory
            
            /// <summary>
            /// Returns null for properties this factory does not handle. Metadata is assigned to
            /// the container here, which brings its Visibility binding to life.
            /// </summary>
            public FunctionPropertyViewModel TryCreateViewModel(IFunctionProperty functionProperty)
            {
                FunctionPropertyViewModel viewModel;
                FunctionPropertyCategories category = functionProperty.Category;
                if (CanCreateViewModel(functionProperty)) {
                    var functionBase = functionProperty.FunctionInstance as FunctionBase;
                    DocumentDependencyContainer documentDependencyContainer = GetNeedsBlockSelector(functionBase, category)
                                                                                  ? new BlockSelector()
                                                                                  : new DocumentDependencyContainer();
                    documentDependencyContainer.AcceptedDocumentCategory = category;
                    documentDependencyContainer.Name = functionProperty.Name;
                    documentDependencyContainer.Metadata = functionProperty.Metadata;
                    viewModel = new InputPropertyViewModel(functionProperty, documentDependencyContainer);
                }
                else {
                    viewModel = null;
                }

                return viewModel;
            }

            public bool CanCreateViewModel(IFunctionProperty functionProperty)
            {
                FunctionPropertyCategories category = functionProperty.Category;
                return (category & InputFlags) != 0;
            }

            /// <summary>
            /// A block selector is needed only for an image input category on a FunctionBase. With
            /// an image processing attribute, the result is whether that attribute says multi-block
            /// images cannot be processed. Without one, every ImageProcessingFunction gets a
            /// selector and other functions do not. Example: OptionalInputImage on an
            /// ImageProcessingFunction with no attribute gives true, and MandatoryInputDataTable
            /// always gives false.
            /// </summary>
            private static bool GetNeedsBlockSelector(FunctionBase functionBase,
                                                      FunctionPropertyCategories category)
            {
                if ((category & InputImageFlags) == 0 || functionBase == null) {
                    return false;
                }

                var attr = functionBase.GetImageProcessingAttribute();

                return attr == null
                           ? functionBase is ImageProcessingFunction
                           : !attr.CanProcessMultiBlockImages;
            }
            #endregion
        }

        #region Properties

        public override bool IsPrimary
        {
            get { return this.IsPrimaryInput(); }
        }

        public override string UidPrefix
        {
            get { return "ProcessingInput"; }
        }

        /// <summary>
        /// Always the container's full Document; on a BlockSelector this differs from Value, which
        /// holds only the selected block.
        /// </summary>
        public DocumentBase MultiBlockDocument
        {
            get { return DocumentDependencyContainer.Document; }
            set { DocumentDependencyContainer.Document = value; }
        }

        #endregion

        #region Methods and especially the factory

        /// <summary>
        /// Lazy builds the factory on the first GetFactory call, thread-safely in its default mode,
        /// so all callers share one instance.
        /// </summary>
        private static readonly Lazy<Factory> factory = new Lazy<Factory>();

        [NotNull]
        public static IFunctionPropertyViewModelFactory GetFactory()
        {
            return factory.Value;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// The argument goes to the container first, and the container's bindings react to it
        /// synchronously. The base call then receives this view model's Document rather than the
        /// argument itself.
        /// </summary>
        public override void SetUserSelectedDocument(DocumentBase value)
        {
            MultiBlockDocument = value;
            base.SetUserSelectedDocument(Document);

            var em = ManualDocumentSelected; 
            if (em != null)
            {
                em(this, EventArgs.Empty);
            }

        }

        #endregion


    }
}
