/*
 * Backs the image calculator panel, where users compose an arithmetic formula over images S1 and
 * S2 (S is an alias for S1), pick one channel or all channels of each input, and set the options
 * for multiple-image calculations. Reads go straight to the ImageCalculator returned by Function.
 * Every write goes through functionProxy by dynamic dispatch, and the proxy's PropertyChanged
 * events come back into imageCalculatorFunction_PropertyChanged, which refreshes dependent
 * properties and re-parses the formula. Formula texts passed to UpdateBuffer are kept in an undo
 * list that BackFormulaExpression walks backwards, and checkExpression reports parse errors
 * through ParserErrorMessage.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ServiceModel.Channels;

namespace Zenlelio.Micro.Processing.ViewModels
{
    using Zenlelio.Micro.Diagnostics;
    using CyriTix;
    using CyriTix.View;
    using Zenlelio.Micro.Reflection;

    /// <summary>
    /// Image calculator gui
    /// Executions of formula and combining of channels for multiple images. 
    /// </summary>
    [DataContextEntry("ImageCalculatorViewModel")]
    public class ImageCalculatorViewModel : ViewModelBase, IGetFunction
    {
        /// <summary>
        /// Undo history of formula texts, newest last; UpdateBuffer adds to it and
        /// BackFormulaExpression trims it.
        /// </summary>
        private List<string> listUndo = null;
        /// <summary>
        /// True only while BackFormulaExpression runs, so an UpdateBuffer call arriving during an
        /// undo doesn't record the restored text as a new step.
        /// </summary>
        bool lockBuffer = false;
        MetadataListItemCollection mdlic1Channel;
        /// <summary>
        /// Position in the formula at which UpdateFormulaExpression inserts text; 0 means append at
        /// the end.
        /// </summary>
        int insertIndex = 0;
        /// <summary>
        /// Held in this view model rather than in the function; checkExpression sets it.
        /// </summary>
        string parserErrorMessage;
        private readonly FunctionViewModel functionViewModel;
        /// <summary>
        /// Declared as object so the setters can write to it through dynamic dispatch; a property
        /// the proxy lacks only shows up at run time, as a binder exception.
        /// </summary>
        private readonly object functionProxy;

        /// <summary>
        /// common used function to calculate and combine a set of images.
        /// </summary>
        private readonly ImageCalculator imageCalculatorFunction = new ImageCalculator();

        public ImageCalculatorViewModel(FunctionViewModel functionViewModel)
        {
            this.functionViewModel = functionViewModel;
            
            // Field initializers run before this body, so imageCalculatorFunction already exists
            // here: the view model keeps its function if that is already an ImageCalculator, and
            // otherwise receives this view model's own calculator.
            functionViewModel.Function = Function;

            // The proxy wraps the same FunctionViewModel and is created after the function is
            // assigned; its PropertyChanged is how changes to inputs and formula reach this view
            // model.
            this.functionProxy = new FunctionProxy(functionViewModel);
            this.listUndo = new List<string>();

            ((FunctionProxy)this.functionProxy).PropertyChanged += this.imageCalculatorFunction_PropertyChanged;

            this.mdlic1Channel = new MetadataListItemCollection();


            // Registers with the observer only when tracking of UI elements is switched on.
            if (ObjectObserver.Instance.TrackUIElements)
            {
                ObjectObserver.Instance.Register(this);
            }
        }

        /// <summary>
        /// Builds the view model around a new batch FunctionViewModel.
        /// </summary>
        public ImageCalculatorViewModel()
            : this(FunctionViewModel.CreateBatchFunctionViewModel())
        {

        }

        public FunctionViewModel FunctionViewModel
        {
            get
            {
                return this.functionViewModel;
            }
        }

        /// <summary>
        /// Input changes refresh the matching channel list and reset its channel choice, and
        /// formula changes trigger a re-parse.
        /// </summary>
        private void imageCalculatorFunction_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Because Function falls back to the private calculator, this holds only when the view
            // model's current function is itself an ImageCalculator; notifications are ignored
            // while it holds another function or none.
            if (this.functionViewModel.Function == this.Function)
            {
                if (e.PropertyName.Equals("Input"))
                {
                    this.OnPropertyChanged("IsInput1Selected");
                    this.OnPropertyChanged("ChannelList1");
                    // Index 0 is the synthetic "All" entry of ChannelList1, so a new input starts
                    // with all channels selected.
                    this.SelectedChannel1 = 0;
                }
                else if (e.PropertyName.Equals("Input2"))
                {
                    this.OnPropertyChanged("IsInput2Selected");
                    this.OnPropertyChanged("ChannelList2");
                    this.SelectedChannel2 = 0;
                    // MaxT is derived from the second input's time size, so it is refreshed with
                    // it.
                    this.OnPropertyChanged("MaxT");
                }
                else if (e.PropertyName.Equals("ParserErrorMessage"))
                {
                    this.OnPropertyChanged("ParserErrorMessage");
                }
                else if (e.PropertyName.Equals("FormulaExpression"))
                {
                    // Re-parsing sets ParserErrorMessage as a side effect; the returned success
                    // flag is not used here.
                    this.checkExpression();
                }
            }
        }

        #region properties that are directly bound to controls in the xaml file

        /// <summary>
        /// formula expression
        /// </summary>
        public string FormulaExpression
        {
            get
            {
                return this.Function.FormulaExpression;
            }
            set
            {
                // Writes go through the proxy rather than through Function, while the getter reads
                // the value from Function.
                dynamic proxy = this.functionProxy;
                proxy.FormulaExpression =  value;
                this.OnPropertyChanged("FormulaExpression");
            }
        }
        /// <summary>
        /// use absolute value calculation instead
        /// </summary>
        public bool IsAbsoluteValues
        {
            get { return this.Function.IsAbsoluteValues; }
            set
            {
                dynamic proxy = this.functionProxy;
                proxy.IsAbsoluteValues = value;
                this.OnPropertyChanged("IsAbsoluteValues");
            }
        }

        /// <summary>
        /// True when the first input image is a multi-channel image
        /// </summary>
        public bool IsInput1Selected
        {
            get
            {
                // True only when a first input is set and its bounds report multiple channels.
                if (this.Function.Input != null && (this.Function.Input as ImageDocument).Bounds.IsMultiChannel) { return true; }
                return false;
            }
        }

        /// <summary>
        /// True when the second input image is a multi-channel image
        /// </summary>
        public bool IsInput2Selected
        {
            get
            {
                if (this.Function.Input2 != null && (this.Function.Input2 as ImageDocument).Bounds.IsMultiChannel) { return true; }
                return false;
            }
        }

        /// <summary>
        /// All channels for multiple channel image of the first operand
        /// </summary>
        public List<ChannelSetting> ChannelList1
        {
            get
            {
                // Null when no first input is set, which a bound list shows as empty.
                if (this.Function.Input == null)
                {
                    return null;
                }
                // A new list is built on every read: the "All" entry first, then the document's
                // display channels in order, so document channel k sits at index k+1. For example,
                // a three-channel image gives four entries, and SelectedChannel1 = 2 picks the
                // second channel.
                List<ChannelSetting> cslist = new List<ChannelSetting>();
                ChannelSetting csChannelAll = new ChannelSetting();
                csChannelAll.Name = "All";
                csChannelAll.Color = System.Windows.Media.Colors.Transparent;
                cslist.Add(csChannelAll);
                ImageDocument imdoc = this.Function.Input as ImageDocument;
                foreach (ChannelSetting cs in imdoc.Metadata.DisplaySetting.Channels)
                {
                    cslist.Add(cs);
                }
                return cslist;
            }
        }

        /// <summary>
        ///  current channel selected over channels of  the first image of the function
        ///  Input channel "[All]" represents selection of all channel 
        /// </summary>
        public int SelectedChannel1
        {
            get
            {
                return this.Function.SelectedChannel1;
            }
            set
            {
                dynamic proxy = this.functionProxy;
                proxy.SelectedChannel1 =  value;
                this.OnPropertyChanged("SelectedChannel1");
            }
        }

        /// <summary>
        /// All channels for multiple channel image of the second operand
        /// </summary>
        public List<ChannelSetting> ChannelList2
        {
            get
            {
                // Same layout as ChannelList1, built from the second input.
                if (this.Function.Input2 == null)
                {
                    return null;
                }
                List<ChannelSetting> cslist = new List<ChannelSetting>();
                ChannelSetting csChannelAll = new ChannelSetting();
                csChannelAll.Name = "All";
                csChannelAll.Color = System.Windows.Media.Colors.Transparent;
                cslist.Add(csChannelAll);
                ImageDocument imdoc = this.Function.Input2 as ImageDocument;
                foreach (ChannelSetting cs in imdoc.Metadata.DisplaySetting.Channels)
                {
                    cslist.Add(cs);
                }
                return cslist;
            }
        }

        /// <summary>
        /// current channel selected over channels of  the second image of the function
        /// Input channel "[All]" represents selection of all channel 
        /// </summary>
        public int SelectedChannel2
        {
            get
            {
                return this.Function.SelectedChannel2;
            }
            set
            {
                dynamic proxy = this.functionProxy;
                proxy.SelectedChannel2 =  value;
                this.OnPropertyChanged("SelectedChannel2");
            }
        }

        /// <summary>
        /// Use first or last input images for a multiple image calculation
        /// When IsFirstImages true than the operator does work with the first images 
        /// not for the other images in the function set: input set or input2 set
        /// </summary>
        public bool IsFirstImages
        {
            get
            {
                return this.Function.IsFirstImages;
            }
            set
            {
                dynamic proxy = this.functionProxy;
                proxy.IsFirstImages =  value;
                this.OnPropertyChanged("IsFirstImages");
            }
        }

        /// <summary>
        /// for multiple images: first, specified input is applied to the first (n) images.
        /// Count of first images to be calculated for a multiple image calculation.
        /// Repeat value for larger input images until all images used in the calculation.
        /// The are different repeat scenarios for several multiple input images
        /// </summary>
        public int FirstTImages
        {
            get
            {
                return this.Function.FirstTImages;
            }
            set
            {
                dynamic proxy = this.functionProxy;
                proxy.FirstTImages =  value;
                this.OnPropertyChanged("FirstTImages");
            }
        }

        /// <summary>
        /// Maximal t to calculate a multiple image calculation
        /// </summary>
        public int MaxT
        {
            get
            {
                // Depends only on the second input. Its time size is used when it is an image
                // document with more than one time point, otherwise 1; for example, SizeT 10 gives
                // 10, while a single time point, no input or a non-ImageDocument input gives 1.
                if (this.Function.Input2 != null)
                {
                    ImageDocument imageDocument = this.Function.Input2 as ImageDocument;
                    if (imageDocument != null && imageDocument.Bounds.SizeT > 1)
                    {
                        return imageDocument.Bounds.SizeT;
                    }
                }
                return 1;
            }
        }

        /// <summary>
        /// description for all parser operators
        /// </summary>
        public List<CalcOperatorDescription> OperatorDescriptionList
        {
            get
            {
                return this.Function.OperatorDescriptionList;
            }
            set
            {
                dynamic proxy = this.functionProxy;
                proxy.OperatorDescriptionList =  value;
                this.OnPropertyChanged("OperatorDescriptionList");
            }
        }

        /// <summary>
        /// Index in the expression to insert (index was clicked by the user)
        /// </summary>
        public int InsertIndex
        {
            get
            {
                return this.insertIndex;
            }
            set
            {
                this.insertIndex = value;
                this.OnPropertyChanged("InsertIndex");
            }
        }

        /// <summary>
        /// error message of expression parser
        /// </summary>
        public string ParserErrorMessage
        {
            get
            {
                return this.parserErrorMessage;
            }
            set
            {
                this.parserErrorMessage = value;
                this.OnPropertyChanged("ParserErrorMessage");
            }
        }

        #endregion // properties that are directly bound to controls in the xaml file

        public ImageCalculator Function
        {
            get
            {
                // Never null: it uses the view model's function when that is an ImageCalculator
                // and otherwise this view model's own calculator, so reads work whatever function
                // is loaded.
                return (this.FunctionViewModel.Function as ImageCalculator) ?? this.imageCalculatorFunction;
            }
        }

        FunctionBase IGetFunction.GetFunction()
        {
            return this.Function;
        }

        /// <summary>
        /// slot for UI buttons to call for append text pice to the formula expression
        /// </summary>
        /// <param name="parameter"></param>
        public void UpdateFormulaExpression(object parameter)
        {
            string operatorString;
            try
            {
                // Convert.ToString turns null into an empty string, which appends nothing; only a
                // conversion that throws ends the call without a change.
                operatorString = Convert.ToString(parameter);
            }
            catch (Exception)
            {
                return; // not a string or a string parseable object
            }

            // Zero means no insertion point was clicked, so the text is appended at the end;
            // position 0 itself is therefore handled as append.
            if (this.insertIndex == 0)
            {
                this.FormulaExpression = this.FormulaExpression + operatorString;
            }
            else
            {
                // The position is captured before the assignment, so the advance is based on where
                // the text went, even if notifications raised by the assignment change
                // InsertIndex.
                int newInsertIndex = Math.Min(this.insertIndex, this.FormulaExpression.Length);
                // An insertion point past the end of a shorter expression inserts at the end.
                this.FormulaExpression = this.FormulaExpression.Insert(newInsertIndex, operatorString);
                // Moving the insertion point past the new text keeps consecutive pieces in order;
                // for example, "S1+S2" with InsertIndex 2 and "*2" becomes "S1*2+S2" with
                // InsertIndex 4.
                this.InsertIndex = newInsertIndex + operatorString.Length;
            }
        }

        /// <summary>
        /// reset clear the formula expression to empty
        /// </summary>
        public void ClearFormulaExpression()
        {
            // Goes through the FormulaExpression setter, so the proxy and change notification see
            // the cleared text; the undo list is left as it is.
            this.FormulaExpression = string.Empty;
        }

        /// <summary>
        /// for formula undo purposes
        /// </summary>
        /// <param name="newBufferElement"></param>
        public void UpdateBuffer(string newBufferElement)
        {
            // The expression is always set; the history is only extended outside an undo.
            this.FormulaExpression = newBufferElement;
            if (!this.lockBuffer)
            {
                this.listUndo.Add(newBufferElement);
            }
        }

        /// <summary>
        /// back the history for unlimited undo functionality
        /// </summary>
        public void BackFormulaExpression()
        {
            // Stops UpdateBuffer from recording for the duration of the undo.
            this.lockBuffer = true;
            if (this.listUndo.Count > 0)
            {
                // The last entry is the text currently shown, so it is dropped first and the one
                // before it becomes current; for example, the history "S1", "S1+", "S1+S2" becomes
                // "S1", "S1+" and shows "S1+".
                this.listUndo.RemoveAt(this.listUndo.Count - 1);
            }
            if (this.listUndo.Count > 0)
            {
                this.FormulaExpression = this.listUndo[this.listUndo.Count - 1];
            }
            else
            {
                // With no history left the formula is cleared, which also happens when this is
                // called on an empty history.
                this.FormulaExpression = string.Empty;
            }
            this.lockBuffer = false;
        }

        /// <summary>
        /// try to parse the formala expression
        /// </summary>
        /// <returns>succeeded parsing</returns>
        private bool checkExpression()
        {
            // An empty formula counts as valid and clears any earlier error message.
            if (string.IsNullOrEmpty(this.FormulaExpression))
            {
                this.ParserErrorMessage = string.Empty;
                return true;
            }
            try
            {
                ExpressionTree tree = new ExpressionTree();

                // Blank image documents are bound to the variables, so parsing and evaluation test
                // the formula's syntax and variable names rather than real pixel data.
                ImageDocument image1 = new ImageDocument();
                ImageDocument image2 = new ImageDocument();

                // Setup variables 
                ImageOperand imgOperand = new ImageOperand(image1, true);
                // S and S1 share one operand, so both names refer to the first image, and S2 names
                // the second; the variables are added to the environment reached through the
                // ExpressionTree type on every check.
                ExpressionTree.Environment.AddVariable("S", imgOperand);
                ExpressionTree.Environment.AddVariable("S1", imgOperand);
                ExpressionTree.Environment.AddVariable("S2", new ImageOperand(image2, true));

                tree.SetExpression(this.FormulaExpression);
                tree.ParseExpression();

                // Evaluation runs after parsing, so failures raised while operators are applied to
                // the operands are caught as well, provided they are ParserExceptions.
                tree.Evaluate();

                this.ParserErrorMessage = string.Empty;
            }
            catch (ParserException pe)
            {
                // Only a ParserException becomes a message; any other exception passes to the
                // caller.
                this.ParserErrorMessage = pe.Message;
                return false;
            }
            return true;
        }
    }
}
