/*
 * Forms the shared base of export view models that wrap a FunctionViewModel around a batchable
 * export function of type T. The constructor creates the function, installs it in the wrapped view
 * model and subscribes weakly to its update requests. Each update request re-reads the first input
 * image and raises a blanket property change. The input image is held only weakly, so it reads as
 * null once it has been collected, and derived classes react to changes by overriding
 * OnImageChanged. The helpers turn an image document name into a default file prefix that contains
 * only characters allowed in file names. The batch interface members all delegate to Function and
 * BatchXmlHelper.
 */
using System;
using System.Linq;
using System.IO;
using System.Text;
using Zenlelio.Micro.Document;
using CyriTix;
using Zenlelio.Micro.Processing.Reflection;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.ViewModels
{
    /// <summary>
    /// Base ViewModel class for the export classes
    /// </summary>
    public abstract class ExportBaseViewModel<T> : ViewModelBase, IBatchableFunctionViewModel where T : ImageProcessingFunction, IBatchableFunction, new()
    {
        /// <summary>
        /// This is the instance created in the constructor. The Function property falls back to it
        /// whenever the wrapped view model does not currently hold a T.
        /// </summary>
        private readonly T function;

        /// <summary>
        /// Weak reference to the input image document. Holding a true reference would cause the image to stay alive as long as this viewmodel is active.
        /// </summary>
        /// <remarks>NB: always access it via the Image property.</remarks>
        [CanBeNull]
        protected WeakReference imageReference;

        /// <summary>
        /// The wrapped function view model 
        /// </summary>
        private readonly FunctionViewModel functionViewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportBaseViewModel{T}"/> class.
        /// </summary>        
        protected ExportBaseViewModel(FunctionViewModel functionViewModel)
        {
            // The new() constraint on T is what allows the function to be created here without a
            // factory.
            function = new T();

            this.functionViewModel = functionViewModel;
            // This replaces whatever function the passed view model held, so from this point on
            // Function resolves to this instance until something else is assigned.
            this.functionViewModel.Function = function;
            
            // unsubscribe from event on shutdown of the functionviewmodel.
            this.functionViewModel.ChildViewModelUpdateRequested +=
                WeakEventHandler.Wrap(
                    new EventHandler(OnUpdateRequested),
                    handler => functionViewModel.ChildViewModelUpdateRequested -= handler);

            // The first input's Document is captured whatever its type. If it is not an
            // ImageDocument, the Image property reads null. OnImageChanged is not raised for this
            // initial value.
            var doc = functionViewModel.Inputs.Select(input => input.Document).FirstOrDefault();
            if( doc != null )
                imageReference = new WeakReference( doc );
        }

        /// <summary>
        /// Gets the T function.
        /// </summary>
        /// <value>
        /// The T function.
        /// </value>
        public T Function
        {
            // When the wrapped view model holds a T, that instance is returned. When it holds null
            // or a function of another type, the original instance is returned instead.
            get { return functionViewModel.Function as T ?? function; }
        }

        /// <summary>
        /// Gets the function view model.
        /// </summary>
        /// <value>
        /// The function view model.
        /// </value>
        public FunctionViewModel FunctionViewModel
        {
            get { return functionViewModel; }
        }

        /// <summary>
        /// Gets the ImageDocument.
        /// </summary>
        /// <value>
        /// The image.
        /// </value>
        public ImageDocument Image
        {
            get
            {
                // Reads null both when no image was ever set and when the referenced document has
                // been collected or is not an ImageDocument.
                return (imageReference == null) ? null : imageReference.Target as ImageDocument;
            }

            set
            {
                // Clearing calls OnImageChanged only if a reference existed. Setting a value calls
                // it only when the new document is a different instance from the current target,
                // so assigning the same document twice raises it once.
                if (value == null)
                {
                    if (imageReference != null)
                    {
                        imageReference = null;
                        OnImageChanged();
                    }
                }
                else if (!ReferenceEquals(Image, value))
                {
                    // A collected target compares unequal to the new value, so assigning any
                    // document after the old one was collected always raises OnImageChanged.
                    imageReference = new WeakReference(value);
                    OnImageChanged();
                }
            }
        }


        /// <summary>
        /// Normalizes the prefix by removing and replacing all not allowed characters.
        /// </summary>
        /// <param name="str">The unnormalized string.</param>
        /// <returns></returns>
        protected static string NormalizePrefix(string str)
        {
            // Normalize the prefix: no invalid filename chars.
            foreach (char c in str)
            {
                // The input string is copied only when it contains at least one disallowed
                // character. Otherwise the same instance is returned, so a clean prefix costs no
                // allocation. A null argument throws in the foreach.
                if (!IsAllowedCharForPrefix(c))
                {
                    var builder = new StringBuilder(str.Length);
                    foreach (char c2 in str)
                    {
                        // Each disallowed character is replaced by an underscore, for example
                        // "cell:1" gives "cell_1" on Windows, where ':' is an invalid file name
                        // character.
                        builder.Append(IsAllowedCharForPrefix(c2) ? c2 : '_');
                    }

                    return builder.ToString();
                }
            }

            // Nothing to do
            return str;
        }


        /// <summary>
        /// Determines whether a character is allowed for prefixes.
        /// </summary>
        /// <param name="c">The character.</param>
        /// <returns>
        ///   <c>true</c> if [is allowed character for prefix] [the specified c]; otherwise, <c>false</c>.
        /// </returns>
        protected static bool IsAllowedCharForPrefix(char c)
        {
            // The set of invalid characters is fetched again on every call. NormalizePrefix
            // therefore queries it once per character, and twice per character when a replacement
            // is needed.
            char[] invalidFilenameChars = Path.GetInvalidFileNameChars();
            if (invalidFilenameChars.Any(invalidFilenameChar => invalidFilenameChar == c))
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Gets the default file prefix from image document.
        /// </summary>
        /// <param name="imgDoc">The img doc.</param>
        /// <returns></returns>
        protected static string GetDefaultPrefixFromImageDoc(ImageDocument imgDoc)
        {
            // A null document gives an empty prefix. A document whose Name is null throws on the
            // next lines.
            if (imgDoc == null)
                return string.Empty;
            string sName = imgDoc.Name;
            int nPos = sName.LastIndexOf(Path.DirectorySeparatorChar);
            // Both separator styles are considered, and whichever occurs last marks where the
            // directory part ends.
            nPos = Math.Max(nPos, sName.LastIndexOf(Path.AltDirectorySeparatorChar));
            if (nPos >= 0)
                sName = sName.Substring(nPos + 1);

            // The extension is searched for only after the directory has been removed, so a dot
            // inside a folder name is never taken as the extension. For example
            // "C:\img.v2\scan.01.tif" gives "scan.01".
            nPos = sName.LastIndexOf('.');
            // A dot at position 0 is kept, so ".hidden" stays ".hidden" and does not become an
            // empty prefix.
            if (nPos > 0)
                sName = sName.Substring(0, nPos);

            // The result is not normalized here. Callers that need a valid file name pass it
            // through NormalizePrefix.
            return sName;
        }


        /// <summary>
        /// Called when the image changed.
        /// </summary>
        protected virtual void OnImageChanged()
        {
        }

        #region IBatchableFunctionViewModel Implementation

        /// <summary>
        /// Applies the function parameters from an
        /// xml storage
        /// </summary>
        /// <param name="st">The storage object which stores the parameters.</param>
        public virtual void LoadFromXml(IXStorage st)
        {
            // The view model's property-changed handler is passed as the callback, so values
            // loaded into Function can be reported through the wrapped view model.
            BatchXmlHelper.LoadFromXml(st,Function, this.FunctionViewModel.OnFunctionPropertyValueChanged);
        }

        /// <summary>
        /// Resets the function paramters to default values
        /// </summary>
        public virtual void ResetFunctionParameters()
        {
            FunctionViewModel.ResetParameters();
        }

        /// <summary>
        /// Saves the function settings into an xml storage
        /// </summary>
        /// <param name="st">The storage where the settings are stored</param>
        public virtual void SaveToXml(IXStorage st)
        {
            BatchXmlHelper.SaveToXml(st, Function);
        }

        /// <summary>
        /// Updates the UI from the function.
        /// </summary>
        protected virtual void Update()
        {
            // Image is re-read from the current inputs, which raises OnImageChanged only if the
            // first image input has changed.
            Image = GetFunctionInputImage();
            // notify about property changes. We don't know exactly what needs to be updated, so just use an empty string.
            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Gets the first image document among the function inputs.
        /// </summary>
        private ImageDocument GetFunctionInputImage()
        {
            // Inputs that hold no document or a non-image document are skipped, and the first
            // ImageDocument wins. The constructor, by contrast, uses the first input's document
            // whatever its type.
            return
                functionViewModel.Inputs.Select(input => input.Document).OfType<ImageDocument>().FirstOrDefault();
        }



        IConsistencyInfo IBatchableFunction.CheckConsistency()
        {
            // All IBatchableFunction members delegate to Function, so they act on whichever T
            // instance the wrapped view model currently holds.
            return Function.CheckConsistency();
        }

        IBatchInfoBlock IBatchableFunction.BatchContext
        {
            get { return Function.BatchContext; }
            set { Function.BatchContext = value; }
        }

        IConsistencyInfo IBatchableFunction.ConsistencyInfo
        {
            get { return Function.ConsistencyInfo; }
            set { Function.ConsistencyInfo = value;
            // A change notification is raised only when the value is set through this interface,
            // not when Function changes its ConsistencyInfo by itself.
            OnPropertyChanged("ConsistencyInfo");
            }
        }

        FunctionBase IGetFunction.GetFunction()
        {
            return Function;
        }

        bool IBatchableFunction.MergeAndApplyParameters(Zenlelio.Micro.IXStorage parameters)
        {
            // Returns whatever BatchXmlHelper reports, and as in LoadFromXml the view model's
            // property-changed handler is passed along for the merged values.
            return BatchXmlHelper.MergeAndApplyParameters(parameters, Function, this.FunctionViewModel.OnFunctionPropertyValueChanged);
        }

        /// <summary>
        /// Requires at least one input slot on the wrapped view model, or the index throws. The
        /// Image property is not set here; it follows on the next Update.
        /// </summary>
        void IBatchableFunctionViewModel.SetInput(ImageDocument image)
        {
            // Set function input
            this.FunctionViewModel.Inputs[0].Document = image;
        }



        #endregion // IBatchableFunctionViewModel Implementation

        /// <summary>
        /// Called on update requested. Filters only this viewmodel's events and updates.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnUpdateRequested(object sender, EventArgs e)
        {
            // Events from other function view models are ignored, and so is the case where the
            // wrapped view model no longer holds a T. In that case Function falls back to the
            // original instance, which differs from the current one.
            if (sender != functionViewModel || functionViewModel.Function != Function)
                return;

            Update();
        }
    }

}
