/*
 * Edits a DirectoryInfo function parameter as a folder path string, mapping between the stored
 * directory object and the text a view binds to. The nested factory picks this view model for
 * properties that are parameters of type DirectoryInfo.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;

using Zenlelio.Micro.Processing.Reflection;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.ViewModels
{
    public class FolderParameterViewModel : SingleFunctionParameterViewModel
    {
        public FolderParameterViewModel(IFunctionProperty functionProperty)
            : base(functionProperty)
        {
        }

        public DirectoryInfo Folder
        {
            // Value must be null or a DirectoryInfo; any other type makes the cast throw.
            get { return (DirectoryInfo)Value; }
            set
            {
                Value = value;
            }
        }

        public string FolderPath
        {
            get
            {
                // No folder reads as an empty string; otherwise the absolute full name is
                // returned.
                return this.Folder != null ? this.Folder.FullName : string.Empty;
            }

            set
            {
                // Unchanged text is ignored. An empty or null path clears the folder, and any
                // other text becomes a new DirectoryInfo, whose constructor resolves relative
                // paths against the current directory and throws on invalid paths.
                if (this.FolderPath != value)
                {
                    this.Folder = string.IsNullOrEmpty(value) ? null : new DirectoryInfo(value);
                }
            }
        }

        public static IFunctionPropertyViewModelFactory GetFactory()
        {
            return factory.Value;
        }

        static readonly Lazy<Factory> factory = new Lazy<Factory>();

        [UsedImplicitly]
        class Factory : IFunctionPropertyViewModelFactory
        {
            public bool CanCreateViewModel(IFunctionProperty functionProperty)
            {
                // Both conditions are required, so a DirectoryInfo property that is not a
                // parameter gets no folder view model.
                bool canCreate = functionProperty.IsParameter();
                canCreate = canCreate && functionProperty.PropertyType == typeof(DirectoryInfo);
                return canCreate;
            }

            public FunctionPropertyViewModel TryCreateViewModel(IFunctionProperty functionProperty)
            {
                SingleFunctionParameterViewModel newViewModel = null;
                if (this.CanCreateViewModel(functionProperty))
                {
                    newViewModel = new FolderParameterViewModel(functionProperty);
                }
                return newViewModel;
            }
        }
    }
}
