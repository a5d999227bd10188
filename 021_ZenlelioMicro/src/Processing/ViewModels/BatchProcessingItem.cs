/*
 * Represents one input file of a batch, with its observable info set and an XML parameter storage.
 * The storage has separate sections for function parameters and view-model parameters. The
 * constructor reads the file size at once. The input document is loaded lazily on the first Input
 * read or PreloadDocument call. IsValid is null until a load attempt is made, and then true or
 * false. DisposeDoc releases the loaded document and clears it, so a later Input read loads the
 * file again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.ViewModels
{
    /// <summary>
    /// A single work item of an image processing batch.
    /// </summary>
    [DebuggerDisplay("BatchItem {DataContextName} {Id}")]
    public sealed class BatchProcessingItem : IBatchProcessingItem, IDisposable
    {
        /// <summary>
        /// Name of the parameters xml tag of an function parameter storage.
        /// </summary>
        public const string FunctionParametersXmlElementName = "FunctionParameters";

        /// <summary>
        /// Name of the view model parameter xml tag of an function parameter storage.
        /// </summary>
        public const string ViewModelParametersXmlElementName = "ViewModelParameters";

        /// <summary>
        /// Function name xml attribute name of an function parameter storage.
        /// </summary>
        public const string FunctionNameXmlAttributeName = "Function";

        private readonly IBatchItemInfoSet infoSet;
        private readonly XStorage parameterStorage;
        private readonly IXStorage fnParamStorage;
        private readonly IXStorage viewModelParamStorage;

        private DocumentBase input;
        /// <summary>
        /// Null means no load attempt yet, true means the document loaded, and false means the last
        /// attempt failed.
        /// </summary>
        private bool? isValid;

        /// <summary>
        /// Instance for view model and function parameters storage.
        /// </summary>
        /// <param name="inputFileName">path and filename of the input image.</param>
        /// <param name="outputPathOpt">
        /// path of the output image. If this parameter isnt set,
        /// it is assumed that the output image will be created in auto mode.
        /// </param>
        /// <param name="dataContextName">Name of the data context in which function will be executed.</param>
        public BatchProcessingItem(
            string inputFileName,
            string outputPathOpt,
            string dataContextName)
        {
            infoSet = new BatchItemInfoSet(inputFileName);

            // get the size of the input file in bytes
            long length = new FileInfo(infoSet.FullPath).Length;
            // FileInfo.Length throws when the file does not exist, so an item can only be created
            // for an existing file.
            infoSet.Size = length;
            // The first assignment memorizes the initial empty path as the previous output path.
            infoSet.OutputStoragePath = outputPathOpt;
            DataContextName = dataContextName;

            parameterStorage = new XStorage("BatchProcessing");
            // This reads the ParameterStorage property, so it must run after parameterStorage has
            // been assigned.
            fnParamStorage = ParameterStorage.OpenElement(FunctionParametersXmlElementName);
            viewModelParamStorage = ParameterStorage.OpenElement(ViewModelParametersXmlElementName);
        }

        /// <summary>
        ///     Unique id. The file name can be used.
        /// </summary>
        public string Id
        {
            get
            {
                // The full path serves as the id. An empty or null path throws, and so does
                // ToString, which returns Id.
                if (!string.IsNullOrEmpty(InfoSet.FullPath))
                {
                    return InfoSet.FullPath;
                }
                throw new InvalidOperationException("Property 'Id' is in an invalid state.");
            }
        }

        /// <summary>
        ///     Gets the input image.
        /// </summary>
        public DocumentBase Input
        {
            get
            {
                // While the document is not loaded, every read tries to load it again.
                PreloadDocument();
                return input;
            }
        }

        /// <summary>
        ///     Type to use as the DataContext when instantiating the UserControl
        ///     associated with the IDataTemplateInfo.
        /// </summary>
        public string DataContextName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the item is selected for processing.
        /// </summary>
        public bool IsSelected { get; set; }

        /// <summary>
        /// <see cref="IBatchItemInfoSet">InfoSet</see>
        /// </summary>
        public IBatchItemInfoSet InfoSet
        {
            get { return infoSet; }
        }

        /// <summary>
        /// Parameter storage dedicated to this item.
        /// </summary>
        [NotNull]
        public IXStorage ParameterStorage
        {
            get { return parameterStorage; }
        }

        /// <summary>
        /// Read from/ Write to parameters to/from the batch item
        /// section of the function parameter storage.
        /// </summary>
        [NotNull]
        public IXStorage ViewModelParamStorage
        {
            get { return viewModelParamStorage; }
        }

        /// <summary>
        /// Read from/ Write to parameters to/from the function parameter section
        /// of the function parameter storage.
        /// </summary>
        [NotNull]
        public IXStorage FnParamStorage
        {
            get { return fnParamStorage; }
        }

        /// <summary>
        /// Determines the set validity of the instance.
        /// </summary>
        public bool? IsValid
        {
            get { return isValid; }
        }

        /// <summary>
        /// Dispose this instance and release allocated resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Dispose all documents of the instance and release allocated resources.
        /// </summary>
        public void DisposeDoc()
        {
            // The field is read once into a local. It is then reset to null, so the next Input
            // read reloads the document from the file.
            var doc = input;
            if (doc != null)
            {
                doc.Dispose();
                input = null;
            }
        }

        /// <summary>
        /// Diagnostic helper.
        /// </summary>
        public override string ToString()
        {
            return Id;
        }

        /// <summary>
        /// Pre loads the document and sets <see cref="IBatchProcessingItem.IsValid"/>
        /// depending on whether loading was successful.
        /// </summary>
        public void PreloadDocument()
        {
            // Once loaded, the document is not loaded again and isValid keeps its value until
            // DisposeDoc clears the document.
            if (input == null)
            {
                IList<DocumentBase> documents;
                if (TryPreLoadDocuments(new[] { infoSet.FullPath }, out documents) && documents.Count > 0)
                {
                    // Only one file name is passed, so the first document is the input.
                    input = documents[0];
                    isValid = true;

                    return;
                }

                isValid = false;
            }
        }

        /// <summary>
        /// Documents are released only on the disposing path, which Dispose always uses.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeDoc();
            }
        }

        static bool TryPreLoadDocuments(
            IEnumerable<string> fileNames,
            out IList<DocumentBase> documents)
        {
            documents = new List<DocumentBase>();
            try
            {
                foreach (string filename in fileNames)
                {
                    DocumentBase document = DocumentBase.OpenDocumentFromFile(filename);
                    if (document != null)
                    {
                        documents.Add(document);
                    }
                }
                return true;
            }
            catch
            {
                // Any exception while opening a file makes the method return false, and
                // PreloadDocument then sets IsValid to false.
                return false;
            }
        }
    }
}
