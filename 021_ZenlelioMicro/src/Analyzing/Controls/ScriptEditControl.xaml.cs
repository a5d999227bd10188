/*
 * Runs a WPF editor for Python scripts: a TextBox holds the source, a ListBox beside it shows one
 * number per line, one popup offers member completion and another shows variable values on hover,
 * and a separate horizontal scroll bar mirrors the TextBox's own. Every text change goes through
 * SetTextModified, which resizes the number list and re-parses the text into globalAst through
 * PythonScripter. Stepping, line-number selection, completion and hover all read that cached tree
 * to map a line or character position onto a top-level statement or a name or member expression.
 * Runs go through PythonScripter after the text is cut at a stop marker, and each run raises
 * ScriptExecuted. PythonScripter must be assigned before Loaded fires, because the Loaded handler
 * subscribes to it and parses at once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

using IronPython.Compiler.Ast;

using Microsoft.Scripting.Hosting;

using Zenlelio.Micro.Analyzing.Script;
using System.Collections.ObjectModel;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Acquisition;



namespace Zenlelio.Micro.Analyzing.Controls
{
    /// <summary>
    /// Interaction logic for ScriptEditControl.xaml
    /// </summary>
    public partial class ScriptEditControl : IScriptEditView
    {
        /// <summary>
        /// Backing field for Numbers, created on first access, so the binding and SetTextModified
        /// always get the same instance.
        /// </summary>
        NumberColl numbers;
        /// <summary>
        /// UpdateAst compares this with modCount and then copies modCount into it. The constructor
        /// sets it to -1 so that the first comparison differs from modCount's default of 0.
        /// </summary>
        private int modCountTextChanged;
        private int modCount;
        PythonScripter pythonScripter;
        /// <summary>
        /// Backing field for Methods, created on first access; the completion popup's ListBox is
        /// bound to it.
        /// </summary>
        PyMethodCollection methods;
        /// <summary>
        /// selStart and selEnd hold 1-based line numbers of the range picked in the number column.
        /// They persist between SelectionChanged events so that a Shift-click extends from the line
        /// clicked earlier, and stay -1 until the first click.
        /// </summary>
        private int selStart = -1;
        private int selEnd = -1;

        /// <summary>
        /// Raised through OnWatchAdded by AddWatch, carrying the expression found at the caret.
        /// </summary>
        public event EventHandler<AddWatchEventArgs> WatchAdded;
        /// <summary>
        /// Raised after Start, Step and SetProgram have handed text to the engine, whether or not
        /// the run threw.
        /// </summary>
        public event EventHandler<EventArgs> ScriptExecuted;

        #region public  Funcionality
        public ScriptEditControl()
        {
            // The control is its own DataContext, so the markup's bindings to Numbers and Methods
            // resolve against these properties. It is set before InitializeComponent so that the
            // bindings find it as they are created.
            this.DataContext = this;
            this.InitializeComponent();
            this.modCountTextChanged = -1;
        }

        /// <summary>
        /// Raises WatchAdded only when a handler is attached, so calling it with no subscribers
        /// does nothing.
        /// </summary>
        public void OnWatchAdded(string expression)
        {
            if (this.WatchAdded != null)
            {
                this.WatchAdded(this, new AddWatchEventArgs(expression));
            }
        }

        public void OnScriptExecuted()
        {
            if (this.ScriptExecuted != null)
            {
                this.ScriptExecuted(this, new EventArgs());
            }
        }

        #endregion

        #region DependencyProp IsTextPublic - Windows.Xaml
        static void IsTextPublic1(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        /// <summary>
        /// Defaults to true. It decides whether each edit is copied to PythonScripter.TextPublic or
        /// TextHidden, and whether text updates from the engine replace the editor content.
        /// </summary>
        public static readonly DependencyProperty IsTextPublicProperty = DependencyProperty.Register("IsTextPublic", typeof(bool), typeof(ScriptEditControl), new PropertyMetadata(true, IsTextPublic1));
        public bool IsTextPublic
        {
            get { return (bool)GetValue(IsTextPublicProperty); }
            set { SetValue(IsTextPublicProperty, value); }
        }

        /// <summary>
        /// Subscribed in the Loaded handler. Assigning Text raises TextChanged, which writes the
        /// same text back to TextPublic because IsTextPublic is true here; it then re-parses once
        /// more through the Text setter.
        /// </summary>
        void PythonScripter_ScriptEngineTextUpdate(object sender, EventArgs e)
        {
            if (this.IsTextPublic)
            {
                Text = PythonScripter.TextPublic;
            }
        }
        #endregion

        /// <summary>
        /// While true, TextChanged still mirrors the text and re-parses, but it skips
        /// PythonScript.SetModified.
        /// </summary>
        public bool DisableTextChangedEvent { get; set; }
        /// <summary>
        /// Reads and writes the TextBox directly. Setting it raises TextChanged, which already
        /// calls SetTextModified, and the setter then calls it a second time.
        /// </summary>
        public string Text
        {
            get
            {
                return this.TextBox1.Text;
            }
            set
            {
                this.TextBox1.Text = value;
                SetTextModified();
            }
        }

        /// <summary>
        /// sets the text without marking the script as modified (used for file loading)
        /// </summary>
        public string TextNoTextChangedEvent
        {
            set
            {
                // TextChanged runs during the assignment below, so the flag has to be set before
                // it and cleared after it for the load to leave the script unmodified.
                DisableTextChangedEvent = true;
                this.TextBox1.Text = value;
                DisableTextChangedEvent = false;
                // Called explicitly because TextChanged skips the re-parse when the loaded text is
                // a single '.' or '('.
                SetTextModified();
            }
        }
        public PythonScripter PythonScripter
        {
            get { return pythonScripter; }
            set { this.pythonScripter = value; }
        }

        /// <summary>
        /// The tree parsed from the latest text; it is read by CalculateSelectedLines, FillMethods,
        /// GetWatchExpression and AddWatch. If the current text does not parse, it holds whatever
        /// PythonScripter.GetAst returned.
        /// </summary>
        PythonAst globalAst;
        /// <summary>
        /// Returns the cached globalAst in both branches; only SetTextModified replaces it. Callers
        /// get the tree as of the last re-parse. During completion after a '.' or '(', that is the
        /// tree from before the character was typed.
        /// </summary>
        public PythonAst UpdateAst()
        {
            if (modCountTextChanged == modCount)
            {
                return this.globalAst;
            }

            modCountTextChanged = modCount;

            return this.globalAst;
        }

        /// <summary>
        /// Keeps the number column and the parse tree in step with the text. It is called on load,
        /// on every TextChanged except a typed '.' or '(', and from both text setters.
        /// </summary>
        public void SetTextModified()
        {
            // TextBox.LineCount is -1 while layout information is not available; NumberColl.Init
            // treats a negative count separately.
            Numbers.Init(this.TextBox1.LineCount);
            PythonAst ast = PythonScripter.GetAst(TextBox1.Text);
            this.globalAst = ast;
        }

        public NumberColl Numbers
        {
            get
            {
                if (this.numbers == null)
                {
                    this.numbers = new NumberColl();
                }
                return this.numbers;
            }
        }


        #region Processing Control: Start, F5-Command, Step, F10-Command, F12-Command, Stop

        /// <summary>
        /// Ctrl+L is bound to CustomRoutedCommand on this control, so the gesture works from any
        /// focused child. The CommandBinding in the markup names the handler.
        /// </summary>
        private void UserControl_Initialized(object sender, EventArgs e)
        {
            KeyGesture keyGesture1 = new KeyGesture(Key.L, ModifierKeys.Control);
            KeyBinding keyBinding1 = new KeyBinding(CustomRoutedCommand, keyGesture1);
            this.InputBindings.Add(keyBinding1);
        }

        /// <summary>
        /// Static so that the markup can reference it through x:Static in its CommandBinding.
        /// </summary>
        public static RoutedCommand CustomRoutedCommand = new RoutedCommand();
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // This dereferences PythonScripter, so the owner must set it before the control is
            // loaded.
            this.PythonScripter.ScriptEngineTextUpdate -= new EventHandler(PythonScripter_ScriptEngineTextUpdate);
            this.PythonScripter.ScriptEngineTextUpdate += new EventHandler(PythonScripter_ScriptEngineTextUpdate);

            // Builds the number list and the first tree for any text that was assigned before the
            // control loaded.
            SetTextModified();
            // Runs here because the TextBox's inner ScrollViewer only exists once its template has
            // been applied, which has happened by Loaded.
            UpdateScrollBarEvent();
        }
        #endregion



        #region CMD ######################################################################################
        /// <summary>
        /// Allows the command whenever the event source is any Control and refuses it otherwise.
        /// </summary>
        public void CanExecuteCustomCommand(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            Control targetControl = e.Source as Control;
            if (targetControl != null)
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = false;
            }
        }
        #endregion

        #region TextBox1 --- Execute code - TextChanged + Tab + Enter
        /// <summary>
        /// Only the first entry of e.Changes is examined. A typed '.' or '(' opens completion and
        /// skips the re-parse. A typed line break copies the previous line's indentation. Every
        /// change then marks the script modified, unless that is disabled, and copies the text to
        /// the engine.
        /// </summary>
        private void TextBox1_TextChanged(object sender, TextChangedEventArgs e)
        {
            bool incModCount = true;
            if ((e.Changes != null) && (e.Changes.Count > 0))
            {
                TextChange change = e.Changes.ElementAt(0);

                // The line holding the change offset. For an Enter key this is the line on which
                // Enter was pressed, whose leading spaces are copied below.
                int lineIndex = this.TextBox1.GetLineIndexFromCharacterIndex(change.Offset);
                if (change.AddedLength == 1)
                {
                    int ipos = change.Offset;
                    // The text already contains the new character, so it can be read at
                    // change.Offset. FillMethods is wrapped so that a failed lookup never disturbs
                    // typing.
                    if (TextBox1.Text[ipos] == '.')
                    {
                        incModCount = false;
                        try
                        {
                            this.FillMethods(TextBox1.Text, ipos);
                        }
                        catch
                        {
                        }
                    }
                    if (TextBox1.Text[ipos] == '(')
                    {
                        incModCount = false;
                        try
                        {
                            this.FillMethods(TextBox1.Text, ipos);
                        }
                        catch
                        {
                        }
                    }
                }
                else if (change.AddedLength == 2)
                {
                    // The two added characters are selected temporarily so that they can be
                    // compared with a CRLF. The caret is set again right after the comparison.
                    this.TextBox1.Select(change.Offset, change.AddedLength);
                    if (this.TextBox1.SelectedText == "\r\n")
                    {
                        int lineLength = TextBox1.GetLineLength(lineIndex);
                        string lastline = this.TextBox1.GetLineText(lineIndex);
                        int blankCount = 0;
                        // Counts only leading space characters and stops at the first other
                        // character; tab characters are not counted. Example: for "    x = 1",
                        // blankCount is 4.
                        for (int i = 0; i < lineLength; i++)
                        {
                            if (lastline[i] != ' ')
                            {
                                break;
                            }
                            blankCount++;
                        }

                        // Offset + 2 is the start of the new line, just past the inserted "\r\n".
                        int cursorPosition = change.Offset + 2;
                        this.TextBox1.Select(cursorPosition, 0);
                        if (blankCount > 0)
                        {
                            StringBuilder sb = new StringBuilder();
                            sb.Append(' ', blankCount);
                            // Inserting the spaces raises TextChanged again, with AddedLength
                            // equal to blankCount. Neither branch above handles that length, so
                            // the nested call only marks the script modified, mirrors the text and
                            // re-parses.
                            this.TextBox1.SelectedText = sb.ToString();
                            this.TextBox1.Select(cursorPosition + blankCount, 0);
                        }

                    }
                    else
                    {
                        this.TextBox1.Select(change.Offset + change.AddedLength, 0);
                    }
                }

                // File loads set DisableTextChangedEvent so that assigning text does not mark the
                // script as modified.
                if (this.DisableTextChangedEvent == false)
                {
                    this.PythonScripter.PythonScript.SetModified();
                }

                // Keeps the engine's copy of the text equal to the editor on every edit; which
                // copy it writes depends on IsTextPublic.
                if (this.IsTextPublic)
                {
                    this.PythonScripter.TextPublic = this.TextBox1.Text;
                }
                else
                {
                    this.PythonScripter.TextHidden = this.TextBox1.Text;
                }
            }

            // False only after a typed '.' or '(', so the completion popup works from the tree
            // parsed before that character was typed.
            if (incModCount)
            {
                SetTextModified();
            }
        }
        /// <summary>
        /// Tab, Detab, Comment and Decomment all go through Tab1. Tab and Detab use a four-space
        /// prefix, and Comment and Decomment use a single '#'.
        /// </summary>
        public void Tab()
        {
            Tab1(false, ' ', 4);
        }
        public void Detab()
        {
            Tab1(true, ' ', 4);
        }
        public void Comment()
        {
            Tab1(false, '#', 1);
        }
        public void Decomment()
        {
            Tab1(true, '#', 1);
        }

        /// <summary>
        /// Works on whole lines. The lines from the one holding the selection start to the one
        /// holding its end are rebuilt in a StringBuilder and written back in a single SelectedText
        /// assignment, then the selection is set again. back removes the prefix and !back adds it.
        /// GetLineText returns each line with its line break, so joining the lines keeps the
        /// breaks.
        /// </summary>
        private void Tab1(bool back, char tabspacechar, int tabspacecount)
        {
            var selstart = this.TextBox1.SelectionStart;
            var sellength = this.TextBox1.SelectionLength;
            var selend = selstart + sellength;
            var linestart = this.TextBox1.GetLineIndexFromCharacterIndex(selstart);
            var lineend = this.TextBox1.GetLineIndexFromCharacterIndex(selend);
            // Character index where the first affected line begins; both the replacement and the
            // new selection start there.
            var selstart0 = this.TextBox1.GetCharacterIndexFromLineIndex(linestart);
            var linecount = lineend - linestart + 1;
            // Collapsing the selection means that the single-line insert below goes in at the
            // caret instead of replacing selected text.
            this.TextBox1.SelectionLength = 0;
            // The prefix: tabspacecount copies of tabspacechar, for example "    " for Tab or "#"
            // for Comment.
            var commentstart = String.Empty;
            int nr;
            for (nr = 0; nr < tabspacecount; nr++)
            {
                commentstart += tabspacechar;
            }

            // iCountText sums the lengths of the affected lines, which is the span to replace.
            // iCountTab counts the characters removed, which is used to adjust the selection
            // afterwards.
            if (back)
            {
                int iCountText = 0;
                int iCountTab = 0;
                StringBuilder stringBuilder = new StringBuilder();
                for (int nline = linestart; nline <= lineend; nline++)
                {
                    string line = this.TextBox1.GetLineText(nline);
                    int iLen = this.TextBox1.GetLineLength(nline);

                    iCountText += this.TextBox1.GetLineLength(nline);

                    int icount = 0;
                    // Leading spaces are kept, and one '#' directly after them is dropped if
                    // present. Example: "  # x" becomes "   x"; that line adds 1 to iCountTab, and
                    // a line without a '#' adds nothing.
                    if (tabspacechar == '#')
                    {
                        for (icount = 0; icount< iLen; icount++)
                        {
                            if (line[icount] != ' ')
                            {
                                break;
                            }
                            stringBuilder.Append(' ');
                        }
                        
                        // The bound check guards lines made only of spaces, where icount reaches
                        // iLen.
                        if (icount < iLen && line[icount] == '#')
                        {
                            icount++;

                            iCountTab++;
                        }

                        stringBuilder.Append(line, icount, iLen - icount);
                    }
                    else
                    {
                        // Counts leading tabspacechar characters but stops at tabspacecount, so
                        // one Detab removes at most four spaces. Example: "      x" with 6 spaces
                        // loses 4, and "  x" loses 2.
                        for (icount = 0; icount < iLen; icount++)
                        {
                            if (line[icount] != tabspacechar)
                            {
                                break;
                            }
                            if (icount >= tabspacecount)
                            {
                                break;
                            }
                        }

                        iCountTab += icount;
                        string text = line.Substring(icount);
                        stringBuilder.Append(text);
                    }
                }
                // For several lines, the selection covers the rebuilt block minus its last two
                // characters, so the final line break is not selected. For one line, the caret
                // moves left by the number of characters removed.
                if (linecount > 1)
                {
                    this.TextBox1.Select(selstart0, iCountText);
                    this.TextBox1.SelectedText = stringBuilder.ToString();
                    this.TextBox1.Select(selstart0, iCountText - iCountTab - 2);
                }
                else
                {
                    this.TextBox1.Select(selstart0, iCountText);
                    this.TextBox1.SelectedText = stringBuilder.ToString();
                    this.TextBox1.Select(selstart - iCountTab, 0);
                }
            }
            else
            {
                // Indent or comment. Several lines each get the prefix. A single line gets it at
                // the line start only when the caret is there, and otherwise at the caret.
                if (linecount > 1)
                {
                    int iLen = 0;
                    StringBuilder stringBuilder = new StringBuilder();
                    for (int nline = linestart; nline <= lineend; nline++)
                    {
                        string commentstartstring = commentstart;
                        string linestartstring = this.TextBox1.GetLineText(nline);

                        iLen += this.TextBox1.GetLineLength(nline);
                        // The prefix goes before each line's own text, which includes that line's
                        // break.
                        stringBuilder.Append(commentstartstring);
                        stringBuilder.Append(linestartstring);
                    }
                    this.TextBox1.Select(selstart0, iLen);
                    this.TextBox1.SelectedText = stringBuilder.ToString();
                    {
                        // Example: indenting "a\r\n" and "b\r\n" gives iLen 6 and a 14-character
                        // replacement. iDiff is 4*2-2 = 6, so the selection covers 12 characters,
                        // up to and including "b" but not the final "\r\n".
                        int iotherlinelen = tabspacecount * linecount;
                        int iDiff = iotherlinelen - 2;
                        this.TextBox1.Select(selstart0, iLen + iDiff);
                    }
                }
                else
                {
                    // Since SelectionLength was set to 0 above, SelectedText inserts the prefix at
                    // the caret. In the else branch this means mid-line, not at the line start.
                    if (selstart == selstart0)
                    {
                        // insert space at start
                        this.TextBox1.SelectedText = commentstart;

                        this.TextBox1.Select(selstart0 + tabspacecount, 0);
                    }
                    else
                    {
                        // The caret is moved past the inserted characters so that typing continues
                        // after them.
                        this.TextBox1.SelectedText = commentstart;

                        this.TextBox1.SelectionStart = this.TextBox1.SelectionStart + tabspacecount;
                    }
                    this.TextBox1.SelectionLength = 0;
                }
            }
        }


        #endregion

        #region PYTHON: ExecuteAll, SetProgram, Watch, Step, SetProgram
        private void Execute(string text)
        {
            try
            {
                if (PythonScripter == null)
                {
                    return;
                }
                // Example: for "a=1\n@stop\nb=2", only "a=1\n" is run.
                int i = text.IndexOf("@stop");
                if (i >= 0)
                {
                    text = text.Substring(0, i);
                }
                PythonScripter.Execute(text);
            }
            catch (Exception ex)
            {
                ExtendedMessageBox.Show(ex.ToString());
            }
        }


        /// <summary>
        /// Same cut and error handling as Execute, but the text goes to PythonScripter.SetProgram
        /// instead of being run.
        /// </summary>
        private void SetProgram(string text)
        {
            try
            {
                if (PythonScripter == null)
                {
                    return;
                }
                int i = text.IndexOf("@stop");
                if (i >= 0)
                {
                    text = text.Substring(0, i);
                }
                PythonScripter.SetProgram(text);
            }
            catch (Exception ex)
            {
                ExtendedMessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Backing field for Watch; the hover handler returns at once while it is false.
        /// </summary>
        private bool watch;
        /// <summary>
        /// Turning it off also closes a hover popup that is still open, because the popup has
        /// StaysOpen set to true.
        /// </summary>
        public bool Watch
        {
            get
            {
                return watch;
            }
            set
            {
                watch = value;
                if (!watch)
                {
                    watchPopup.IsOpen = false;
                }
            }
        }

        const string stopString = "##stop";
        public void Start()
        {
            string text = TextBox1.Text;
            // StringSplitOptions.None keeps the first element even when the text begins with the
            // marker, so strus[0] always exists and is empty in that case.
            string[] strus = text.Split(new string[] { stopString }, StringSplitOptions.None);
            text = strus[0];
            Execute(text);
            OnScriptExecuted();
        }

        /// <summary>
        /// Runs the top-level statements touched by the selection or the caret, expanded to whole
        /// statements. With incline, it then puts the caret at the start of the next statement, so
        /// repeated F10 presses walk through the script.
        /// </summary>
        public void Step(bool incline)
        {
            UpdateAst();

            // These are converted to 1-based line numbers to match the source locations in the
            // parse tree; CalculateSelectedLines hands them back 0-based.
            int iSelStartLine = TextBox1.GetLineIndexFromCharacterIndex(TextBox1.SelectionStart) + 1;
            int iSelEndLine = TextBox1.GetLineIndexFromCharacterIndex(TextBox1.SelectionStart + TextBox1.SelectionLength) + 1;
            int lineNext = 0;
            // When no statement covers the start line, both line numbers come back as -1.
            // GetSelectedText then yields an empty string, which is still passed to Execute.
            CalculateSelectedLines(ref iSelStartLine, ref iSelEndLine, ref lineNext);
            {
                Execute(GetSelectedText(iSelStartLine, iSelEndLine));
            }


            if (incline && lineNext > 0)
            {
                int linecount = TextBox1.LineCount;
                // The caret only moves when lineNext is an existing line after the first, so
                // stepping never puts it past the last line.
                if (0 < lineNext && lineNext < linecount)
                {
                    int charIndex = TextBox1.GetCharacterIndexFromLineIndex(lineNext);
                    this.TextBox1.SelectionLength = 0;
                    TextBox1.SelectionStart = charIndex;
                }
            }
            TextBox1.Focus();
            OnScriptExecuted();
        }

        public void SetProgram()
        {
            var text = TextBox1.Text;

            SetProgram(text);
            OnScriptExecuted();
        }
        #endregion

        #region Key Events at Control
        /// <summary>
        /// F5 runs everything, F10 steps and moves the caret, F12 runs the current statement and
        /// leaves the caret where it is, F9 toggles a breakpoint, F6 hands over the program, and
        /// Tab or Shift+Tab indents or outdents. Handled keys return at once.
        /// </summary>
        void TextBox1_KeyDown(object sender, KeyEventArgs e)
        {
            // WPF treats F10 as a system key, reporting Key.System with the real key in SystemKey,
            // so it has to be checked there, unlike the other keys.
            if (e.SystemKey == Key.F10)
            {
                Step(true);
                e.Handled = true;
                return;
            }
            if (e.Key == Key.F12)
            {
                Step(false);
                e.Handled = true;
                return;
            }
            if (e.Key == Key.F5)
            {
                this.Start();
                e.Handled = true;
                return;
            }
            // Toggling IsBreak colours the caret line's number IndianRed through the DataTrigger
            // in the markup.
            if (e.Key == Key.F9)
            {
                int lineIndex = this.TextBox1.GetLineIndexFromCharacterIndex(this.TextBox1.SelectionStart);
                // Items of the number list are indexed by 0-based line, which matches
                // GetLineIndexFromCharacterIndex.
                NumberItem item = this.LineNumbers2.Items[lineIndex] as NumberItem;
                if (item != null)
                {
                    item.IsBreak = !item.IsBreak;
                }
                e.Handled = true;
                return;
            }
            if (e.Key == Key.F6)
            {
                SetProgram();
                e.Handled = true;
                return;
            }
            if (e.Key == Key.Tab)
            {
                // Shift state is read from the keyboard itself; either Shift key turns Tab into
                // Detab.
                KeyStates lks = Keyboard.GetKeyStates(Key.LeftShift);
                KeyStates rks = Keyboard.GetKeyStates(Key.RightShift);

                bool backTab = (((lks & KeyStates.Down) != 0) || ((rks & KeyStates.Down) != 0));

                if (backTab)
                {
                    Detab();
                    e.Handled = true;
                }
                else
                {
                    Tab();
                    e.Handled = true;
                }
                return;
            }
        }

        private void TextBox1_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
        }
        /// <summary>
        /// Clicking a number selects the whole top-level statements around that line, or with Left
        /// Shift held, the statements up to that line. It highlights their numbers, selects their
        /// text and passes the range to PythonScripter.
        /// </summary>
        private void LineNumbers2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignored while completion is open, so that interacting with the popup does not move
            // the selection.
            if (this.codePopup.IsOpen)
            {
                return;
            }

            if (LineNumbers2.SelectedIndex < 0)
            {
                return;
            }

            // Only LeftShift is checked here. With it held, selEnd moves and selStart keeps the
            // earlier click; without it, both are set to the clicked line.
            if (Keyboard.IsKeyDown(Key.LeftShift))
            {
                selEnd = LineNumbers2.SelectedIndex + 1;
            }
            else
            {
                selStart = LineNumbers2.SelectedIndex + 1;
                selEnd = LineNumbers2.SelectedIndex + 1;
            }
            // Swapping keeps selStart not greater than selEnd when the Shift-click lands above the
            // first click.
            if (selStart > selEnd)
            {
                Common.Swap(ref selStart, ref selEnd);
            }
            // The ListBox selection is cleared so that the same number can be clicked again. The
            // SelectionChanged this raises returns at the SelectedIndex check above.
            LineNumbers2.SelectedIndex = -1;

            int iSelStartLine = selStart;
            int iSelEndLine = selEnd;
            int lineNext = 0;
            CalculateSelectedLines(ref iSelStartLine, ref iSelEndLine, ref lineNext);

            if (iSelStartLine < 0 || iSelEndLine < 0)
            {
                return;
            }
            // iSelEnd is the end of the last line including its line break, because GetLineLength
            // counts it.
            int iSelStart = this.TextBox1.GetCharacterIndexFromLineIndex(iSelStartLine);
            int iSelEnd = this.TextBox1.GetCharacterIndexFromLineIndex(iSelEndLine) + TextBox1.GetLineLength(iSelEndLine);

            int selLen = iSelEnd - iSelStart;
            // Trailing CRLF pairs are dropped from the selected text. Example: for "a=1\r\n" at
            // index 0, selLen is first 5; text[4] is '\n' and text[3] is '\r', so selLen becomes
            // 3.
            while (this.TextBox1.Text[iSelStart + selLen - 1] == 0xa && this.TextBox1.Text[iSelStart + selLen - 2] == 0xd)
            {
                selLen -= 2;
            }

            // Marks numbers iSelStartLine to iSelEndLine as selected, which colours them
            // LightSteelBlue, and clears all the others.
            Numbers.Select(iSelStartLine, iSelEndLine);
            {
                this.TextBox1.SelectionStart = iSelStart;
                this.TextBox1.SelectionLength = selLen;
                this.TextBox1.Focus();
                // PythonScripter receives the untrimmed line text, the character start and the
                // 0-based line range.
                PythonScripter.SelectedText = GetSelectedText(iSelStartLine, iSelEndLine);
                PythonScripter.SelectStart = iSelStart;
                PythonScripter.SelectStartLine = iSelStartLine;
                PythonScripter.SelectEndLine = iSelEndLine;
            }
        }


        /// <summary>
        /// Takes 1-based first and last lines and returns them 0-based, widened to the top-level
        /// statements of globalAst that they touch. lineNext is set to the 0-based line where the
        /// caret should go afterwards. It returns false only for negative input, after collapsing
        /// the selection.
        /// </summary>
        bool CalculateSelectedLines(ref int lineStartSel, ref int lineEndSel, ref int lineNext)
        {
            if (lineStartSel < 0 || lineEndSel < 0)
            {
                this.TextBox1.SelectionLength = 0;
                TextBox1.Focus();
                return false;
            }

            int lineStartRun = 0;
            int lineEndRun = 0;

            // Only direct children of the module body are considered, so stepping inside a def or
            // loop always runs the whole outer statement.
            SuiteStatement suite = globalAst.Body as SuiteStatement;
            for (int i = 0; suite != null && i < suite.Statements.Count; i++)
            {
                Statement st = suite.Statements[i];

                if (st != null)
                {
                    Microsoft.Scripting.SourceLocation start = st.Start;
                    Microsoft.Scripting.SourceLocation end = st.End;
                    int linenoend = end.Line;

                    // A statement whose end location is column 1 ends at the start of the next
                    // line, so its last real line is the one before.
                    if (end.Column == 1)
                    {
                        linenoend -= 1;
                    }

                    // The first statement whose line range holds lineStartSel becomes the run. The
                    // loop below adds each following statement until one starts after lineEndSel;
                    // that statement's start becomes lineNext.
                    if (start.Line <= lineStartSel && lineStartSel <= linenoend)
                    {
                        lineStartRun = start.Line;
                        lineEndRun = linenoend;
                        lineNext = lineEndRun + 1;
                        i++;
                        while (i < suite.Statements.Count)
                        {
                            Statement runstat = suite.Statements[i];
                            if (runstat != null)
                            {
                                Microsoft.Scripting.SourceLocation startrun = runstat.Start;
                                Microsoft.Scripting.SourceLocation endrun = runstat.End;
                                int lineendrun = endrun.Line;
                                if (endrun.Column == 1)
                                {
                                    lineendrun -= 1;
                                }
                                if (lineEndSel < startrun.Line)
                                {
                                    lineNext = startrun.Line;
                                    break;
                                }
                                else
                                {
                                    lineEndRun = lineendrun;
                                }
                            }
                            i++;
                        }
                        break;
                    }
                }
            }

            if (lineStartRun > 0)
            {
                lineNext = lineNext - 1;
                lineStartSel = lineStartRun - 1;
                lineEndSel = lineEndRun - 1;
                return true;
            }
            else
            {
                // No statement holds the line, for example a blank line or a comment line. Both
                // lines become -1, and the 1-based start reused as a 0-based index points the
                // caret at the following line.
                lineNext = lineStartSel;
                lineStartSel = lineStartRun - 1;
                lineEndSel = lineEndRun - 1;
                return true;
            }
        }

        /// <summary>
        /// Joins lines iSelStart to iSelEnd, both 0-based and inclusive, with their line breaks. It
        /// returns an empty string when either index is negative.
        /// </summary>
        string GetSelectedText(int iSelStart, int iSelEnd)
        {
            if (iSelStart < 0 || iSelEnd < 0)
            {
                return string.Empty;
            }

            StringBuilder stringBuilder = new StringBuilder(1024);
            for (int i = iSelStart; i <= iSelEnd; i++)
            {
                stringBuilder.Append(this.TextBox1.GetLineText(i));
            }
            return stringBuilder.ToString();
        }
        #endregion

        #region CodeLine Comming --- Popup from preceeding String bevor cursor after '.' --- CanExecute, Execute, InsertText
        /// <summary>
        /// Replaces the current selection with text and places the caret right after it.
        /// </summary>
        private void InsertText(string text)
        {
            this.TextBox1.SelectedText = text;

            this.TextBox1.SelectionLength = 0;
            this.TextBox1.SelectionStart += text.Length;
        }
        /// <summary>
        /// Escape closes completion and returns focus to the editor. Tab inserts the selected
        /// entry's Name. Other keys, such as the arrows, are left to the ListBox.
        /// </summary>
        private void codePopupListBox_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    codePopup.IsOpen = false;
                    TextBox1.Focus();
                    break;
                // Handled stops the Tab from moving focus away. The popup is closed and the editor
                // focused first, so the insert lands at the editor's caret.
                case Key.Tab:
                    codePopup.IsOpen = false;
                    TextBox1.Focus();
                    e.Handled = true;
                    ListBox lb = e.Source as ListBox;
                    var method = lb.SelectedItem as PyMethod;
                    InsertText(method.Name);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// A selection made while the left mouse button is down counts as a click and inserts the
        /// entry. Selection changes from the keyboard only move the highlight.
        /// </summary>
        private void codePopupListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.codePopupListBox.SelectedIndex < 0)
            {
                return;
            }
            var item = codePopupListBox.Items[codePopupListBox.SelectedIndex];
            var method = item as PyMethod;

            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                InsertText(method.Name);

                codePopup.IsOpen = false;

                TextBox1.Focus();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Bound as the ItemsSource of the completion list, which displays NameLocalized and
        /// inserts Name.
        /// </summary>
        public PyMethodCollection Methods
        {
            get
            {
                if (this.methods == null)
                {
                    this.methods = new PyMethodCollection();
                }
                return this.methods;
            }
        }

        /// <summary>
        /// Fills Methods for the '.' or '(' at ofs and opens the popup there. If Init finds
        /// nothing, it closes the popup. Exceptions are swallowed, so a failed lookup just shows no
        /// popup.
        /// </summary>
        private void FillMethods(string text, int ofs)
        {
            // This is the tree from before the character was typed, because TextChanged skipped
            // the re-parse.
            PythonAst ast = UpdateAst();

            ScriptEngine pe = PythonScripter.PythonEngine;
            try
            {
                #region Sort
                // Sorting the ListBox view by Name lists completions alphabetically without
                // reordering Methods itself.
                this.codePopupListBox.Items.SortDescriptions.Clear();
                SortDescription sd = new SortDescription();
                sd.Direction = ListSortDirection.Ascending;
                sd.PropertyName = "Name";
                this.codePopupListBox.Items.SortDescriptions.Add(sd);
                #endregion
                if (Methods.Init(pe, ast, text, ofs) == false)
                {
                    codePopup.IsOpen = false;
                    TextBox1.Focus();
                    return;
                }

                // The popup is placed under the typed character's rectangle.
                Rect pos = TextBox1.GetRectFromCharacterIndex(ofs);
                this.codePopup.PlacementRectangle = pos;
                codePopup.IsOpen = true;
                // Selecting the first entry and focusing the list lets the arrows, Tab and Escape
                // go straight to codePopupListBox_KeyDown.
                codePopupListBox.SelectedIndex = 0;
                codePopupListBox.Focus();
            }
            catch
            {
            }
        }


        /// <summary>
        /// Compares a member's name with the string in arg; it has the shape of a
        /// System.Reflection.MemberFilter.
        /// </summary>
        private static bool checkMember(System.Reflection.MemberInfo mi, object arg)
        {
            bool ret;

            ret = (mi.Name == (string)arg);
            return ret;
        }
        #endregion
        #region Watch
        /// <summary>
        /// While Watch is on, it finds the expression under the mouse and asks PythonScripter for
        /// its value. The value is shown 20 pixels below the start of the expression, and the popup
        /// closes when the value is empty. Any exception leaves the popup as it was.
        /// </summary>
        private void TextBox1_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                if (!Watch)
                {
                    return;
                }

                Point pos = e.GetPosition(TextBox1);
                // snapToText true returns the nearest character even when the pointer is beside
                // the text.
                int charindex = this.TextBox1.GetCharacterIndexFromPoint(pos, true);

                string expr = GetWatchExpression(ref charindex);
                // When no expression covers the point, expr is empty, because WatchSearchNamer
                // reports the span 0 to 0.
                string value = PythonScripter.GetWatchValue(expr, true);

                if (value.Length > 0)
                {
                    Rect rect = TextBox1.GetRectFromCharacterIndex(charindex);
                    rect.Location = new Point(rect.Left, rect.Top + 20);
                    this.watchPopup.PlacementRectangle = rect;
                    this.watchPopupText.Text = value;
                    watchPopup.IsOpen = true;
                }
                else
                {
                    watchPopup.IsOpen = false;
                }
            }
            catch
            {

            }

        }
        #endregion

        #region Watch: GetWatchExpression, AddWatch, FindControl
        /// <summary>
        /// charindex is moved to the start of the expression so that the popup lines up with the
        /// expression and not with the mouse.
        /// </summary>
        private string GetWatchExpression(ref int charindex)
        {
            PythonAst ast = UpdateAst();
            {
                int iStart, iEnd;
                WatchSearchNamer fs = new WatchSearchNamer(ast);
                fs.Find(charindex, out iStart, out iEnd);
                string expr = this.TextBox1.Text.Substring(iStart, iEnd - iStart);
                charindex = iStart;
                return expr;
            }
        }

        /// <summary>
        /// Uses the same search as hovering, but at the caret. It raises WatchAdded only when a
        /// non-empty expression is found.
        /// </summary>
        public void AddWatch()
        {
            int index = this.TextBox1.SelectionStart;

            PythonAst ast = UpdateAst();
            {
                int iStart, iEnd;
                WatchSearchNamer fs = new WatchSearchNamer(ast);
                fs.Find(index, out iStart, out iEnd);
                string expr = this.TextBox1.Text.Substring(iStart, iEnd - iStart);
                if (expr.Length > 0)
                {
                    OnWatchAdded(expr);
                }
            }
        }

        /// <summary>
        /// Walks the visual tree depth-first and adds every element whose type is exactly type;
        /// subclasses do not match. Where an element has no visual children, it walks its logical
        /// children instead.
        /// </summary>
        public static void FindVisualChild(DependencyObject reference, Type type, List<DependencyObject> list)
        {
            int iCnt = (reference is Visual || reference is System.Windows.Media.Media3D.Visual3D) ? VisualTreeHelper.GetChildrenCount(reference) : 0;
            if (iCnt < 1)
            {
                System.Collections.IEnumerable rr = LogicalTreeHelper.GetChildren(reference);
                foreach (var r in rr)
                {
                    DependencyObject dep = r as DependencyObject;
                    if (dep != null)
                    {
                        FrameworkElement de = r as FrameworkElement;
                        if (de != null)
                        {
                            if (de.GetType() == type)
                            {
                                list.Add(dep);
                            }
                        }
                        FindVisualChild(dep, type, list);
                    }
                }
            }
            else
            {
                for (int nr = 0; nr < iCnt; nr++)
                {
                    DependencyObject dep = VisualTreeHelper.GetChild(reference, nr);
                    if (dep != null)
                    {
                        FrameworkElement de = dep as FrameworkElement;
                        if (de != null)
                        {
                            if (de.GetType() == type)
                            {
                                list.Add(dep);
                            }
                        }
                        FindVisualChild(dep, type, list);
                    }
                }
            }
        }

        /// <summary>
        /// The TextBox's own horizontal bar is hidden in the markup. Its ScrollViewer's scroll
        /// events drive HScroll, which sits in a row outside the vertical ScrollViewer and so stays
        /// visible however far the text is scrolled down.
        /// </summary>
        void UpdateScrollBarEvent()
        {
            DependencyObject scrollViewer = Zenlelio.Micro.CoreControls.ExtendedVisualTreeHelper.FindVisualChild(this.TextBox1, typeof(ScrollViewer));

            if (!(scrollViewer is ScrollViewer))
            {
                return;
            }

            ScrollViewer scr = scrollViewer as ScrollViewer;
            scr.ScrollChanged -= new ScrollChangedEventHandler(sv_ScrollChanged);
            scr.ScrollChanged += new ScrollChangedEventHandler(sv_ScrollChanged);
        }
        /// <summary>
        /// Copies range, viewport and position from the TextBox's inner horizontal ScrollBar to
        /// HScroll on every scroll change, including scrolls caused by the caret moving.
        /// </summary>
        void sv_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            List<DependencyObject> scrollbars = new List<DependencyObject>();
            FindVisualChild(TextBox1, typeof(ScrollBar), scrollbars);
            for(int nr = 0; nr < scrollbars.Count; nr++)
            {
                ScrollBar scrollbar = scrollbars[nr] as ScrollBar;

                if (scrollbar.Orientation == System.Windows.Controls.Orientation.Horizontal)
                {
                    HScroll.Minimum = scrollbar.Minimum;
                    HScroll.Maximum = scrollbar.Maximum;
                    HScroll.ViewportSize = scrollbar.ViewportSize;
                    HScroll.Value = scrollbar.Value;
                }

            }
        }

        #endregion
        void HScroll_Scroll(object sender, ScrollEventArgs e)
        {
            DependencyObject scrollViewer = Zenlelio.Micro.CoreControls.ExtendedVisualTreeHelper.FindVisualChild(this.TextBox1, typeof(ScrollViewer));
            if (!(scrollViewer is ScrollViewer))
            {
                return;
            }
            ScrollViewer scr = scrollViewer as ScrollViewer;
            // Sends a drag on HScroll back to the inner ScrollViewer. Its ScrollChanged then
            // copies the values back to HScroll, which keeps the two in step.
            scr.ScrollToHorizontalOffset(e.NewValue);
        }

        void LineNumbers2_LostFocus(object sender, RoutedEventArgs e)
        {
        }


        /// <summary>
        /// One completion entry. Name is the text inserted into the script, and NameLocalized is
        /// the text shown in the list. Equality compares Name only.
        /// </summary>
        public class PyMethod : IEquatable<PyMethod>
        {
            string name;
            string nameLocalized;
            bool isProperty;
            bool isEvent;

            /// <summary>
            /// With this constructor the displayed text equals the inserted name.
            /// </summary>
            public PyMethod(string name, bool isProperty, bool isEvent)
            {
                this.name = name;
                this.nameLocalized = name;
                this.isProperty = isProperty;
                this.isEvent = isEvent;
            }
            public PyMethod(string name, string nameLocalized, bool isProperty, bool isEvent)
            {
                this.name = name;
                this.nameLocalized = nameLocalized;
                this.isProperty = isProperty;
                this.isEvent = isEvent;
            }
            public string Name
            {
                get
                {
                    return name;
                }
            }
            public string NameLocalized
            {
                get
                {
                    return nameLocalized;
                }
            }
            public bool IsProperty
            {
                get
                {
                    return isProperty;
                }
            }
            public bool IsEvent
            {
                get
                {
                    return isEvent;
                }
            }

            public bool Equals(PyMethod method)
            {
                if (name == method.Name)
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Collection of methods and properties which should be available in python script
        /// </summary>
        public class PyMethodCollection : ObservableCollection<PyMethod>
        {
            /// <summary>
            /// Walks left from the '.' or '(' at ofs along a dotted chain such as "img.Size" and
            /// collects its identifiers from right to left. ofs is moved to the first character of
            /// the leftmost identifier, where SearchNamer later looks for the root name.
            /// </summary>
            internal static List<string> ParseIdentifier(ScriptEngine pe, PythonAst ast, string text, ref int ofs)
            {
                List<string> ids = new List<string>();

                int ip;
                int length = text.Length;

                // With a '.' or '(' at ofs, this loop breaks at once, so after the decrement ip is
                // on the character just before it.
                for (ip = ofs; ip < length; ip++)
                {
                    if (Char.IsLetterOrDigit(text[ip]) || text[ip] != '_')
                    {
                        break;
                    }
                }
                ip--;

                // Each pass skips spaces, reads one identifier backwards, and continues only if a
                // '.' comes before it. Example: for "img.Size." with ofs 8, "Size" and then "img"
                // are read, so ids is ["Size","img"].
                for (; ; )
                {
                    while (ip >= 0 && text[ip] == ' ')
                    {
                        ip--;
                    }
                    int nkey;
                    int iend;
                    for (nkey = 0; ip >= 0 && (Char.IsLetterOrDigit(text[ip]) || text[ip] == '_'); ip--)
                    {
                        nkey++;
                    }
                    if (nkey == 0)
                    {
                        break;
                    }

                    // iend scans forward from the identifier's first character, so the substring
                    // is the whole word. Example: "Size" spans 4 to 8, and Substring(4, 8-3-1) is
                    // "Size".
                    for (iend = ip + 1; iend < length; iend++)
                    {
                        if (Char.IsLetterOrDigit(text[iend]) == false && text[iend] != '_')
                        {
                            break;
                        }
                    }
                    // An identifier that starts with a digit ends the chain, so "3.x" yields no
                    // root.
                    string IdentifierString = text.Substring(ip + 1, iend - ip - 1);

                    // check first char
                    if (Char.IsLetter(IdentifierString[0]) == false && IdentifierString[0] != '_')
                    {
                        break;
                    }

                    ids.Add(IdentifierString);
                    while (ip >= 0 && text[ip] == ' ')
                    {
                        ip--;
                    }
                    // Spaces around a dot are allowed, so "img . Size" parses like "img.Size".
                    if (ip >= 0 && text[ip] == '.')
                    {
                        ip--;
                        continue;
                    }
                    else
                    {
                        break;
                    }
                }
                // ip is moved forward past any spaces to the leftmost identifier's first
                // character. In the example ip ends at -1, so ofs becomes 0.
                ip++;
                while (true)
                {
                    if (ip >= length || text[ip] != ' ')
                    {
                        ip--;
                        break;
                    }
                    ip++;
                }
                ofs = ip + 1;
                return ids;
            }

            /// <summary>
            /// Clears Methods and fills it for the chain before ofs. Returns false when there is
            /// nothing to list.
            /// </summary>
            public bool Init(ScriptEngine pe, PythonAst ast, string text, int ofs)
            {
                this.Clear();

                // A '(' switches from listing members to listing call signatures of the named
                // callable.
                bool startbrackets = true;
                if (text[ofs] == '(')
                {
                    startbrackets = false;
                }

                List<string> ids = ParseIdentifier(pe, ast, text, ref ofs);

                #region Check if Feature.xy
                // An empty chain, such as a dot after a number or a closing bracket, gives no
                // completion.
                if (ids.Count < 1)
                {
                    return false;
                }

                // A chain rooted at "Feature" lists every available feature instead of reflecting
                // on an engine object. The two type names below get an argument list appended, and
                // the display text is "name: localized name".
                if (ids[0] == "Feature")
                {
                    var Fs = FeatureManager.Instance.AvailableFeatures;
                    foreach (var ae in Fs)
                    {
                        var ti = ae.TypeInformation;
                        var sName = ae.Name;

                        if (ti.TypeName == "Zenlelio.Micro.Analyzing.Measurement.Measure2dGeometric")
                        {
                            sName = sName + "()";
                        }
                        else if (ti.TypeName == "Zenlelio.Micro.Analyzing.Measurement.MeasureDensitometric2d")
                        {
                            sName = sName + "( image )";
                        }

                        var sNameLocalized = sName + ": " + ae.NameLocalized;

                        PyMethod md = new PyMethod(sName, sNameLocalized, false, false);
                        this.Add(md);
                    }

                    return true;
                }
                #endregion

                // The root name is looked up in the tree at the leftmost identifier's position, so
                // a name missing from the last parsed tree gives no completion.
                SearchNamer fs = new SearchNamer(ast);
                string identifier = fs.Find(ofs);
                if (identifier == null)
                {
                    return false;
                }

                // Values are read from the runtime's global scope; a root that is not defined
                // there gives no completion.
                ScriptScope Scope = pe.Runtime.Globals;
                object value;
                if (Scope.TryGetVariable(identifier, out value) == false)
                {
                    return false;
                }
                ObjectOperations op = pe.Operations;
                // ids is in reverse order and its last entry is the root, so the remaining members
                // are applied from the back. Example: for ["Size","img"], img.Size is read; for
                // ["img"], the loop does not run.
                for (int nr = ids.Count - 2; nr >= 0; nr--)
                {
                    op.TryGetMember(value, ids[nr], out value);
                }
                Type t;
                // Dot mode. Python class objects list their member names from the engine; any
                // other value lists the methods and properties of its .NET type.
                if (startbrackets)
                {
                    t = value.GetType();
                    if (t == typeof(IronPython.Runtime.Types.PythonType))
                    {
                        var mns = op.GetMemberNames(value);
                        foreach (string m in mns)
                        {
                            // Names starting with an underscore, such as dunder methods, are left
                            // out.
                            if (m[0] == '_')
                            {
                                continue;
                            }
                            PyMethod md = new PyMethod(m, false, false);
                            this.Add(md);
                        }
                    }
                    else
                    {
                        foreach(var m in t.GetMembers())
                        {
                            string sign;
                            if (m.MemberType == System.Reflection.MemberTypes.Method || m.MemberType == System.Reflection.MemberTypes.Property)
                            {
                                sign = m.Name;
                                // Accessor prefixes are stripped, so get_X, set_X, add_X and
                                // remove_X all collapse onto X. Together with the duplicate check
                                // below, each property or event appears once.
                                if (sign.StartsWith("get_"))
                                {
                                    sign = sign.Substring(4);
                                }
                                else if (sign.StartsWith("set_"))
                                {
                                    sign = sign.Substring(4);
                                }
                                else if (sign.StartsWith("add_"))
                                {
                                    sign = sign.Substring(4);
                                }
                                else if (sign.StartsWith("remove_"))
                                {
                                    sign = sign.Substring(7);
                                }
                                // These four members common to every object are skipped.
                                switch (sign)
                                {
                                    case "Equals":
                                    case "GetType":
                                    case "GetHashCode":
                                    case "ToString":
                                        continue;
                                    default:
                                        break;
                                }
                                PyMethod md = new PyMethod(sign, false, false);

                                // Overloads and accessors share a name, so a name is added only if
                                // no entry has it yet.
                                bool bol = false;
                                for (int nr = 0; nr < this.Count; nr++)
                                {
                                    PyMethod pym = this[nr];
                                    if (pym.Name == sign)
                                    {
                                        bol = true;
                                    }
                                }
                                if (bol == false)
                                {
                                    this.Add(md);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // '(' mode: one entry per call signature, showing only what follows the
                    // opening parenthesis. Example: "Resize(self, width)" loses "self," and
                    // becomes " width)".
                    var signatures = op.GetCallSignatures(value);
                    foreach (string s in signatures)
                    {
                        string sig;
                        // The three replacements cover the usual spacings of a leading self
                        // parameter.
                        sig = s.Replace("(self ,", "(");
                        sig = sig.Replace("(self,", "(");
                        sig = sig.Replace("(self", "(");

                        // ids[0] is the identifier just before the '('. The entry starts one
                        // character past its first occurrence in the signature, which is past the
                        // parenthesis.
                        string id = ids[0];
                        int ipos = sig.IndexOf(id);
                        sig = sig.Substring(ipos + id.Length + 1);
                        PyMethod md = new PyMethod(sig, false, false);
                        this.Add(md);
                    }
                }
                return true;
            }
        }
        #region SearchNamer clas [Walker]
        /// <summary>
        /// Finds the NameExpression whose source span holds a character index;
        /// PyMethodCollection.Init uses it to get the root of a dotted chain.
        /// </summary>
        private class SearchNamer : PythonWalker
        {
            bool found;
            string name;
            int index;
            PythonAst ast;

            public SearchNamer(PythonAst ast)
            {
                this.ast = ast;
            }

            /// <summary>
            /// Gets the name that is found for defining at the specified index.
            /// </summary>
            public string Find(int index)
            {
                // The whole tree is walked on every call; name ends as the matched name, or null
                // when no name covers index.
                found = false;
                this.index = index;
                ast.Walk(this);
                return name;
            }

            /// <summary>
            /// Start is inclusive and End exclusive. Example: a name at indices 0 to 3 matches
            /// index 0 but not index 3.
            /// </summary>
            public override bool Walk(NameExpression node)
            {
                string name = node.Name;
                Microsoft.Scripting.SourceLocation start = node.Start;
                if (start.Index <= this.index)
                {
                    if (this.index < node.End.Index)
                    {
                        this.name = name;
                        this.found = true;
                        // Returning false skips the children of the matched node; found stays true
                        // for the rest of the walk, so name is not cleared again.
                        return false;
                    }
                }

                // Until a match is found, each name visited resets name to null, so a walk without
                // a match returns null.
                if (!found)
                {
                    this.name = null;
                }
                return true;
            }
        }
        #endregion
        /// <summary>
        /// Finds the span of the smallest name or member expression covering an index, for hovering
        /// and AddWatch. Callers read startIndex and endIndex and cut the text themselves. Without
        /// a match both are 0, which gives an empty expression.
        /// </summary>
        private class WatchSearchNamer : PythonWalker
        {
            string name = string.Empty;
            bool found;
            int index;
            PythonAst ast;
            int startIndex;
            int endIndex;

            public WatchSearchNamer(PythonAst ast)
            {
                this.ast = ast;
            }

            /// <summary>
            /// Gets the name that is found for defining at the specified index.
            /// </summary>
            public string Find(int index)
            {
                int startIndex;
                int endIndex;
                return Find(index, out startIndex, out endIndex);
            }

            /// <summary>
            /// Gets the name that is found for defining at the specified index.
            /// </summary>
            public string Find(int index, out int startIndex, out int endIndex)
            {
                found = false;
                this.index = index;
                ast.Walk(this);
                if (found)
                {
                    startIndex = this.startIndex;
                    endIndex = this.endIndex;
                }
                else
                {
                    startIndex = 0;
                    endIndex = 0;
                }
                return name;
            }

            /// <summary>
            /// Children are walked first and the member expression is checked in PostWalk, so an
            /// inner match wins. Example: in "a.b.c", hovering on "a" gives "a", on "b" gives
            /// "a.b", and on "c" gives "a.b.c".
            /// </summary>
            public override bool Walk(MemberExpression node)
            {
                return true;
            }
            public override void PostWalk(MemberExpression node)
            {
                if (!found)
                {
                    if (node.Start.Index <= this.index)
                    {
                        if (this.index < node.End.Index)
                        {
                            found = true;
                            startIndex = node.Start.Index;
                            endIndex = node.End.Index;
                        }
                    }
                }
            }

            /// <summary>
            /// A name is checked before its enclosing member expressions get their PostWalk, and
            /// the first match blocks them all.
            /// </summary>
            public override bool Walk(NameExpression node)
            {
                if (!found)
                {
                    if (node.Start.Index <= this.index)
                    {
                        if (this.index < node.End.Index)
                        {
                            found = true;
                            startIndex = node.Start.Index;
                            endIndex = node.End.Index;
                        }
                    }
                }
                return true;
            }

            /// <summary>
            /// These overrides only let the walk go into assignment and expression statements.
            /// </summary>
            public override bool Walk(AssignmentStatement node)
            {
                return true;
            }

            public override void PostWalk(AssignmentStatement node)
            {
            }

            public override bool Walk(ExpressionStatement node)
            {
                return true;
            }

            public override void PostWalk(ExpressionStatement node)
            {
            }
        }

        // Used by LineNumbers
        public class NumberItem : INotifyPropertyChanged
        {
            /// <summary>
            /// iLine is the 1-based number shown; isBreak and isSelected drive the background
            /// triggers in the markup.
            /// </summary>
            int iLine;
            bool isBreak;
            bool isSelected;

            public event PropertyChangedEventHandler PropertyChanged;
            public NumberItem(int i)
            {
                iLine = i;
                this.IsBreak = false;
            }
            protected void OnPropertyChanged(string name)
            {
                if (this.PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(name));
                }
            }

            #region IPropertyChanged: Number, IsBreak, IsSelected    
            public int Number
            {
                get
                {
                    return iLine;
                }
                set
                {
                    iLine = value;
                    OnPropertyChanged("Number");
                }
            }

            /// <summary>
            /// Colours the number IndianRed. That trigger comes after the IsSelected one in the
            /// markup, so a breakpoint colour wins when both are true.
            /// </summary>
            public bool IsBreak
            {
                get
                {
                    return isBreak;
                }
                set
                {
                    isBreak = value;
                    OnPropertyChanged("IsBreak");
                }
            }
            /// <summary>
            /// Colours the number LightSteelBlue; NumberColl.Select sets it.
            /// </summary>
            public bool IsSelected
            {
                get
                {
                    return isSelected;
                }
                set
                {
                    isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
            #endregion
        }

        /// <summary>
        /// Holds one NumberItem per text line, numbered from 1; SetTextModified resizes it.
        /// </summary>
        public class NumberColl : ObservableCollection<NumberItem>
        {
            /// <summary>
            /// The number of lines the list currently represents.
            /// </summary>
            int CurLineCount;
            /// <summary>
            /// Keeps the list at linecount items. Growth appends new numbers, but any shrink
            /// rebuilds the list from scratch, which clears every breakpoint. Example: 10 to 12
            /// appends 11 and 12, while 10 to 8 rebuilds items 1 to 8. An equal count changes
            /// nothing.
            /// </summary>
            public void Init(int linecount)
            {
                // The TextBox reports -1 when layout information is not ready; this branch
                // resets the count and clears the items with it.
                if (linecount < 0)
                {
                    this.Clear();
                    this.CurLineCount = 0;
                }
                else if (linecount < CurLineCount)
                {
                    this.Clear();
                    for (int nr = 1; nr <= linecount; nr++)
                    {
                        this.Add(new NumberItem(nr));
                    }
                    CurLineCount = linecount;
                }
                else if (CurLineCount < linecount)
                {
                    // Only the missing numbers are appended, so existing items keep their IsBreak
                    // flags.
                    for (int nr = CurLineCount + 1; nr <= linecount; nr++)
                    {
                        this.Add(new NumberItem(nr));
                    }
                    CurLineCount = linecount;
                }
            }

            /// <summary>
            /// start and end are 0-based and inclusive. The items between them are marked selected
            /// and all the others unmarked; the indices must lie within Count.
            /// </summary>
            public void Select(int start, int end)
            {
                for (int nr = 0; nr < start; nr++)
                {
                    Items[nr].IsSelected = false;
                }
                for (int nr = start; nr <= end; nr++)
                {
                    Items[nr].IsSelected = true;
                }
                for (int nr = end + 1; nr < Count; nr++)
                {
                    Items[nr].IsSelected = false;
                }
            }
            public void DeslectAll()
            {
                for (int nr = 0; nr < Count; nr++)
                {
                    Items[nr].IsSelected = false;
                }
            }
        }
    }
}
