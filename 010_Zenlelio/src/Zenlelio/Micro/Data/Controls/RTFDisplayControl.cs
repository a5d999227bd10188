/*
 * Hosts a WPF RichTextBox for an RTF view model: it loads the model's RTF text into the box and
 * applies toolbar changes from the view model to the current selection. View-model PropertyChanged
 * notifications are the main control path. Each formatting property is applied to the selection,
 * and most notifications then flag the underlying RichTextFormatDocument as modified and store a
 * XAML round-tripped copy of the FlowDocument on it. In the other direction, selection changes,
 * caret moves and pastes read formatting back out of the text and report it through
 * ApplyTextFormatingValues, so the toolbar shows what is under the cursor. Pastes go through the
 * hidden helper RichTextBox, whose first paragraph's formatting is copied onto matching text in
 * the visible box. The isPaste flag is state shared between OnPaste and the SelectionChanged
 * handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Markup;
using Zenlelio.Micro.Reflection;
using System.Windows.Threading;
using Zenlelio.Micro.Data.Views;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Data.Controls
{
    [ViewControl("RTFDisplay", typeof(RTFDisplayViewModel))]
    public partial class RTFDisplayControl : ViewControl
    {
        /// <summary>
        /// True while a paste is being handled, so RichTextBox_SelectionChanged reports the
        /// formatting of the whole document instead of the caret's. It is cleared at the end of
        /// OnPaste's custom branch and by the next SelectionChanged event.
        /// </summary>
        private bool isPaste = false;

        #region Constructor

        /// <summary>
        /// Passes a null viewer to the main constructor; a viewer assigned later reaches this
        /// control through OnViewerChanged.
        /// </summary>
        public RTFDisplayControl()
            : this(null)
        {
        }

        /// <summary>
        /// Wires every handler the control depends on. The pasting handler is registered on the
        /// visible box only, so pastes into the hidden helper are not intercepted.
        /// </summary>
        public RTFDisplayControl(ViewerBase viewer)
            : base(viewer)
        {
            // Must run before the subscriptions below, because richTextBox and richTextBoxHelper
            // are created from the XAML and are null until then.
            InitializeComponent();

            // subscribe to events
            richTextBox.SelectionChanged += new RoutedEventHandler(RichTextBox_SelectionChanged);
            // PreviewTextInput fires before typed text is inserted, which lets a pending
            // predefined format be applied to the insertion point first.
            richTextBox.PreviewTextInput += new TextCompositionEventHandler(RichTextBox_PreviewTextInput);
            // A new DataContext re-subscribes to the model and reloads its text.
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(RTFDisplayControl_DataContextChanged);
            // Becoming visible resets document-level defaults and gives the box focus.
            richTextBox.IsVisibleChanged += new DependencyPropertyChangedEventHandler(RichTextBox_IsVisibleChanged);
            // add paste event handler
            DataObject.AddPastingHandler(richTextBox, OnPaste);

        }

        /// <summary>
        /// Typed view of the base Viewer; it yields null when the viewer is not an
        /// RTFDisplayViewModel. Most handlers dereference it without a check, so they expect such a
        /// model to be set.
        /// </summary>
        private RTFDisplayViewModel InternalViewer
        {
            get { return this.Viewer as RTFDisplayViewModel; }
        }

        /// <summary>
        /// flow document of the RichTextBox
        /// </summary>
        public FlowDocument Doc
        {
            get
            {
                // Returns the live document, not a copy. Callers that keep it serialize it first,
                // as ViewModel_PropertyChanged does.
                return this.richTextBox.Document;
            }
        }

        #endregion

        #region Event Handler

        /// <summary>
        /// Paste event handler for inserting the pasted content at the caret position of RichTextBox
        /// and applying the formatting of the pasted content to the matching text
        /// </summary>
        /// <param name="sender">sender of RichTextBox</param>
        /// <param name="e">data object reference</param>
        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            // The flag is set before anything else so that SelectionChanged events raised while
            // the content is inserted are treated as part of the paste. The custom handling below
            // runs only when the document has blocks and the selection is empty. Otherwise the
            // default paste goes ahead and the flag stays set until the next SelectionChanged
            // clears it.
            this.isPaste = true;

            #region Step1 : Initialize

            // check if RichTextBox has content and nothing is selected
            if (this.richTextBox.Document.Blocks.Count > 0 && richTextBox.Selection.IsEmpty)
            {
                // paste content in helper rich text box
                this.richTextBoxHelper.Paste();

                // cancel the command
                e.CancelCommand();

                // add document to RichTextBox
                TextRange destination = new TextRange(richTextBox.CaretPosition, richTextBox.CaretPosition);
                // The helper's content is inserted through a XamlPackage stream in place of the
                // default paste, which was cancelled above. The destination range is empty at the
                // caret, so loading into it inserts rather than replaces.
                AddDocument(this.richTextBoxHelper.Document, destination);

                #region Step2: change attributes of paste text

                // Set when the first matching inline has been restyled. It stops every nested
                // loop, so at most one inline receives the pasted formatting per paste.
                bool done = false;

                //remove empty paragraph after paste
                RemoveEmptyParagraph();

                // fetch the first paragraph in helper text box
                Paragraph pastedParagraph = this.richTextBoxHelper.Document.Blocks.FirstBlock as Paragraph;
                // pastedListTextRange holds the text of the first pasted paragraph in both
                // branches, not only when a list was pasted.
                List pastedList = null;
                TextRange pastedListTextRange = null;
                // Null means the pasted content does not start with a Paragraph. When that block
                // is a List, this branch takes the first paragraph of its first item as the
                // formatting source.
                if (pastedParagraph == null && this.richTextBoxHelper.Document.Blocks.FirstBlock is List)
                {
                    pastedList = this.richTextBoxHelper.Document.Blocks.FirstBlock as List;
                    pastedParagraph = pastedList.ListItems.FirstListItem.Blocks.FirstBlock as Paragraph;
                    pastedListTextRange = new TextRange(pastedParagraph.ContentStart, pastedParagraph.ContentEnd);
                    // Searches the visible document for the text just inserted. Paragraphs inside
                    // top-level lists and plain top-level paragraphs are both searched, and the
                    // two use opposite containment tests.
                    foreach (Block block in this.richTextBox.Document.Blocks)
                    {
                        List list = block as List;
                        if (list != null)
                        {
                            foreach (ListItem listItem in list.ListItems)
                            {
                                foreach (Block listItemblock in listItem.Blocks)
                                {
                                    Paragraph paragraph = listItemblock as Paragraph;
                                    if (paragraph != null)
                                    {
                                        foreach (Inline inline in paragraph.Inlines)
                                        {
                                            TextRange tr = new TextRange(inline.ContentStart, inline.ContentEnd);
                                            // Only inlines whose exact type is Span qualify; Run,
                                            // Bold and other subclasses fail the GetType test. In
                                            // lists, the existing Span must contain the pasted
                                            // text: pasted "abc" matches an existing Span reading
                                            // "xabcx".
                                            if ((inline.GetType().Equals(typeof(Span)) && tr.Text.Contains(pastedListTextRange.Text)))
                                            {
                                                // The first Span in the pasted paragraph supplies
                                                // the formatting. Its font family, size, foreground,
                                                // weight, style and decorations are copied onto the
                                                // whole matched inline.
                                                foreach (Inline inl in pastedParagraph.Inlines)
                                                {
                                                    if (inl.GetType().Equals(typeof(Span)) )
                                                    {
                                                        tr.ApplyPropertyValue(TextElement.FontFamilyProperty, inl.FontFamily);
                                                        tr.ApplyPropertyValue(TextElement.FontSizeProperty, inl.FontSize);
                                                        tr.ApplyPropertyValue(TextElement.ForegroundProperty, inl.Foreground);
                                                        tr.ApplyPropertyValue(TextElement.FontWeightProperty, inl.FontWeight);
                                                        tr.ApplyPropertyValue(TextElement.FontStyleProperty, inl.FontStyle);
                                                        tr.ApplyPropertyValue(Run.TextDecorationsProperty, inl.TextDecorations);
                                                        done = true;
                                                        break;
                                                    }
                                                }
                                            }
                                            // Propagates the stop outward one loop level at a time
                                            // after a match.
                                            if (done)
                                                break;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            Paragraph paragraph = block as Paragraph;
                            if (paragraph != null)
                            {
                                foreach (Inline inline in paragraph.Inlines)
                                {
                                    TextRange tr = new TextRange(inline.ContentStart, inline.ContentEnd);
                                    // Here the test is reversed: the existing Span's text must be
                                    // contained in the pasted text. A Span with empty text matches
                                    // any pasted text, since every string contains the empty
                                    // string.
                                    if (inline.GetType().Equals(typeof(Span)) && pastedListTextRange.Text.Contains(tr.Text))
                                    {
                                        foreach (Inline inl in pastedParagraph.Inlines)
                                        {
                                            if (inl.GetType().Equals(typeof(Span)))
                                            {
                                                tr.ApplyPropertyValue(TextElement.FontFamilyProperty, inl.FontFamily);
                                                tr.ApplyPropertyValue(TextElement.FontSizeProperty, inl.FontSize);
                                                tr.ApplyPropertyValue(TextElement.ForegroundProperty, inl.Foreground);
                                                tr.ApplyPropertyValue(TextElement.FontWeightProperty, inl.FontWeight);
                                                tr.ApplyPropertyValue(TextElement.FontStyleProperty, inl.FontStyle);
                                                tr.ApplyPropertyValue(Run.TextDecorationsProperty, inl.TextDecorations);
                                                done = true;
                                                break;
                                            }
                                        }
                                    }
                                    if (done)
                                        break;
                                }
                            }
                        }
                        // Ends the block scan once any branch has restyled an inline.
                        if (done)
                            break;
                    }
                }
                else if (pastedParagraph != null)
                {
                    // The pasted content starts with a paragraph, so only top-level paragraphs of
                    // the visible document are searched, using the Span-contains-pasted-text test
                    // from the list branch.
                    pastedListTextRange = new TextRange(pastedParagraph.ContentStart, pastedParagraph.ContentEnd);
                    foreach (Block block in this.richTextBox.Document.Blocks)
                    {
                        Paragraph paragraph = block as Paragraph;
                        if (paragraph != null)
                        {
                            foreach (Inline inline in paragraph.Inlines)
                            {
                                TextRange tr = new TextRange(inline.ContentStart, inline.ContentEnd);
                                // Example: pasted paragraph "Total", existing Span "Grand Total:".
                                // The Span contains the pasted text, so it takes the pasted Span's
                                // formatting.
                                if (inline.GetType().Equals(typeof(Span)) && tr.Text.Contains(pastedListTextRange.Text))
                                {
                                    foreach (Inline inl in pastedParagraph.Inlines)
                                    {
                                        if (inl.GetType().Equals(typeof(Span)))
                                        {
                                            tr.ApplyPropertyValue(TextElement.FontFamilyProperty, inl.FontFamily);
                                            tr.ApplyPropertyValue(TextElement.FontSizeProperty, inl.FontSize);
                                            tr.ApplyPropertyValue(TextElement.ForegroundProperty, inl.Foreground);
                                            tr.ApplyPropertyValue(TextElement.FontWeightProperty, inl.FontWeight);
                                            tr.ApplyPropertyValue(TextElement.FontStyleProperty, inl.FontStyle);
                                            tr.ApplyPropertyValue(Run.TextDecorationsProperty, inl.TextDecorations);
                                            done = true;
                                            break;
                                        }
                                    }
                                }
                                if (done)
                                    break;
                            }
                        }
                        if (done)
                            break;
                    }
                }
                
                done = false;
                #endregion

                #region step 3: clear helper rich text box
                // Cleared so the next paste into the helper starts from an empty document. Its
                // content has already been inserted into the visible box and read for formatting.
                this.richTextBoxHelper.Document.Blocks.Clear();
                #endregion

                #region Step5: set formatting values for pasted text
                // Reports the formatting shared across the whole document to the view model, then
                // ends the paste state.
                this.SetFormatingFieldValuesOnPaste();
                this.isPaste = false;
                // A pending predefined format is dropped after a paste, so it is not applied to
                // the next typed character.
                if(!InternalViewer.PredefinedTextFormatProperty.Equals(string.Empty))
                {
                    InternalViewer.PredefinedTextFormatProperty = string.Empty;
                }
                #endregion 

            #endregion
            }
        }

        /// <summary>
        /// Applies a pending predefined format once, on the first text input after it was set, then
        /// clears it so later keystrokes keep the text's own formatting. FormatRTBText works on the
        /// selection; with an empty selection WPF holds the values for the text about to be typed.
        /// </summary>
        private void  RichTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!InternalViewer.PredefinedTextFormatProperty.Equals(string.Empty))
            {
                FormatRTBText();
                InternalViewer.PredefinedTextFormatProperty = string.Empty;
            }
        }

        /// <summary>
        /// Runs whenever the visible box is shown or hidden; only showing it does any work.
        /// </summary>
        private void RichTextBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
           
            // NewValue is a boxed bool, and its string form "True" means the box has just become
            // visible.
            if (e.NewValue.ToString().Equals("True"))
            {
                if (richTextBox.Document.Blocks.Count == 0)
                {
                    ResetFormattingFields();
                }

                if (this.richTextBox.Document != null)
                {
                    // When the document holds no text, the view model's current family, size and
                    // colour are set on the FlowDocument itself. The first typed text then
                    // inherits them.
                    TextRange tr = new TextRange(this.richTextBox.Document.ContentStart, this.richTextBox.Document.ContentEnd);
                    if (tr.Text.Length == 0)
                    {
                        this.richTextBox.Document.SetValue(TextElement.FontFamilyProperty, this.InternalViewer.FontFamilyListItem.Value as FontFamily);
                        this.richTextBox.Document.SetValue(TextElement.FontSizeProperty, this.InternalViewer.RealFontSize);
                        this.richTextBox.Document.SetValue(TextElement.ForegroundProperty, this.InternalViewer.FontColor);
                    }
                }
                else
                {
                    this.richTextBox.Document.SetValue(TextElement.FontFamilyProperty, this.InternalViewer.FontFamilyListItem.Value as FontFamily);
                    this.richTextBox.Document.SetValue(TextElement.FontSizeProperty, this.InternalViewer.RealFontSize);
                    this.richTextBox.Document.SetValue(TextElement.ForegroundProperty, this.InternalViewer.FontColor);
                }
                
                // Focus is moved into the editor so the user can type as soon as it appears.
                richTextBox.Focus();
            }
            
        }

        /// <summary>
        /// Subscribes to the new data context only when it is an RTFDisplayViewModel; any other
        /// value is ignored.
        /// </summary>
        private void RTFDisplayControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext != null && (this.DataContext is RTFDisplayViewModel))
            {
                var viewerModel = this.DataContext as RTFDisplayViewModel;
                if (viewerModel != null)
                {
                    // Removing before adding keeps exactly one subscription when the same model is
                    // assigned again. A new delegate for the same method and target compares
                    // equal, so -= removes the earlier one.
                    viewerModel.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(ViewModel_PropertyChanged);
                    viewerModel.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(ViewModel_PropertyChanged);
                }
                // LoadTextFromFileToRTB reads the text through InternalViewer, i.e. the Viewer,
                // not the DataContext just assigned.
                LoadTextFromFileToRTB();
            }
        }

        /// <summary>
        /// Runs when the viewer is replaced. It uses the same remove-then-add subscription as the
        /// DataContext handler, so the two paths never subscribe twice to one model.
        /// </summary>
        protected override void OnViewerChanged(ViewerBase oldViewer, ViewerBase newViewer)
        {
            base.OnViewerChanged(oldViewer, newViewer);
            var viewerModel = this.Viewer as RTFDisplayViewModel;
            if (viewerModel != null)
            {
                viewerModel.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(ViewModel_PropertyChanged);
                viewerModel.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(ViewModel_PropertyChanged);
                // Only non-empty text is loaded here, so the box keeps its current content when
                // the new model has no text.
                if (!string.IsNullOrEmpty(viewerModel.Text))
                {
                    LoadTextFromFileToRTB();
                }
            }
        }

        /// <summary>
        /// Load the RTF text of the view model in the RichTextBox
        /// </summary>
        private void LoadTextFromFileToRTB()
        {
            // Empty text becomes a single space, so the stream handed to Load is never empty.
            string txt = InternalViewer.Text;
            if (txt == string.Empty)
            {
                txt = " ";
            }
            // Encoding.Default on .NET Framework is the system ANSI code page, so the RTF string
            // is turned into bytes in that encoding.
            MemoryStream ms = new MemoryStream(Encoding.Default.GetBytes(txt));
            TextRange range = new TextRange(this.richTextBox.Document.ContentStart, this.richTextBox.Document.ContentEnd);
            // Loading into a range that spans the whole document replaces all existing content
            // with the parsed RTF.
            range.Load(ms, DataFormats.Rtf);
        }

        /// <summary>
        /// Every change on the view model arrives here by property name. Formatting names are
        /// applied to the selection, and almost all names then store a fresh document copy on the
        /// model.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Switching the view stores a snapshot of the document. The XamlWriter/XamlReader
            // round trip produces a separate FlowDocument, so later edits in the box do not change
            // the stored copy.
            if(e.PropertyName.Equals("CurrentViewName"))
            {
                MemoryStream ms = new MemoryStream();
                XamlWriter.Save(this.Doc, ms);
                ms.Seek(0, SeekOrigin.Begin);
                FlowDocument temp = XamlReader.Load(ms) as FlowDocument;
#pragma warning disable 612, 618
                (InternalViewer.Data as RichTextFormatDocument).RTFFlowDocument = temp;
#pragma warning restore 612, 618
            }
            switch (e.PropertyName)
            {
                case "FontSizeSelection":
                    {
                        // The value comes from RealFontSize, not from the FontSizeSelection
                        // property that was reported.
                        this.richTextBox.Selection.ApplyPropertyValue(TextElement.FontSizeProperty, this.InternalViewer.RealFontSize);
                    }
                    break;
                case "FontFamilyListItem":
                    {
                        // An empty family name is ignored, so clearing the family choice leaves
                        // the selection's font unchanged.
                        if (!InternalViewer.FontFamilyListItem.Text.Equals(string.Empty))
                        {
                            this.richTextBox.Selection.ApplyPropertyValue(TextElement.FontFamilyProperty, InternalViewer.FontFamilyListItem.Text);
                        }
                    }
                    break;
                case "FontColor":
                    {
                        // Transparent is treated as no colour chosen, both here and in
                        // FormatRTBText.
                        if (!InternalViewer.FontColor.Equals(Brushes.Transparent))
                        {
                            this.richTextBox.Selection.ApplyPropertyValue(TextElement.ForegroundProperty, this.InternalViewer.FontColor);
                        }
                    }
                    break;
                // Border and background changes only restyle the box. They still fall through to
                // the modified flag and document copy below.
                case "BorderColor":
                    {
                        this.richTextBox.BorderBrush = this.InternalViewer.BorderColor;
                    }
                    break;
                case "BorderThickness":
                    {
                        this.richTextBox.BorderThickness = this.InternalViewer.BorderThickness;
                    }
                    break;
                case "BackgroundColor":
                    {
                        this.richTextBox.Background = this.InternalViewer.BackgroundColor;
                    }
                    break;
                case "TextAlignmentListItem":
                    {
                        // The alignment commands act on every paragraph touched by the selection.
                        // Texts other than the four names do nothing.
                        switch (InternalViewer.TextAlignmentListItem.Text)
                        {
                            case "Left":
                                {
                                    EditingCommands.AlignLeft.Execute(null, this.richTextBox);
                                }
                                break;
                            case "Center":
                                {
                                    EditingCommands.AlignCenter.Execute(null, this.richTextBox);
                                }
                                break;
                            case "Right":
                                {
                                    EditingCommands.AlignRight.Execute(null, this.richTextBox);

                                }
                                break;
                            case "Justify":
                                {
                                    EditingCommands.AlignJustify.Execute(null, this.richTextBox);
                                }
                                break;
                        }
                    }
                    break;
                case "NumberingListItem":
                    {
                        // An empty numbering choice turns list formatting off. The first top-level
                        // List in the document, not the one at the selection, decides which toggle
                        // runs. Example: a Disc list runs ToggleBullets, which switches bullets
                        // off for the selection; lists with other marker styles are left alone.
                        switch (InternalViewer.NumberingListItem.Text)
                        {
                            case "":
                                {
                                    List l = null;
                                    foreach (var item in richTextBox.Document.Blocks)
                                    {
                                        if (item is List)
                                        {
                                            l = (List)item;
                                            break;
                                        }
                                    }
                                    if (l != null)
                                    {
                                        TextMarkerStyle bullet = l.MarkerStyle;
                                        if (bullet.Equals(TextMarkerStyle.Disc))
                                        {
                                            EditingCommands.ToggleBullets.Execute(null, this.richTextBox);
                                        }
                                        else if (bullet.Equals(TextMarkerStyle.Decimal))
                                        {
                                            EditingCommands.ToggleNumbering.Execute(null, this.richTextBox);
                                        }
                                    }
                                }
                                break;
                            case "Bullets":
                                {
                                    // Toggle commands switch list formatting on or off for the
                                    // selected paragraphs, so the same choice made twice in a row
                                    // removes the list again.
                                    EditingCommands.ToggleBullets.Execute(null, this.richTextBox);
                                }
                                break;
                            case "Numbering":
                                {
                                    EditingCommands.ToggleNumbering.Execute(null, this.richTextBox);
                                    
                                }
                                break;
                        }
                    }
                    break;

                case "IsBold":
                    {
                        // Bold, italic and underline copy the view-model flags straight onto the
                        // selection. With an empty selection they apply to the next typed text.
                        if (!InternalViewer.IsBold)
                        {
                            this.richTextBox.Selection.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Normal);
                        }
                        else
                        {
                            this.richTextBox.Selection.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Bold);
                        }
                    }
                    break;
                case "IsItalic":
                    {
                        if (!InternalViewer.IsItalic)
                        {
                            this.richTextBox.Selection.ApplyPropertyValue(TextElement.FontStyleProperty, FontStyles.Normal);
                        }
                        else
                        {
                            this.richTextBox.Selection.ApplyPropertyValue(TextElement.FontStyleProperty, FontStyles.Italic);
                        }
                    }
                    break;
                case "IsUnderline":
                    {
                        if (!InternalViewer.IsUnderline)
                        {
                            // Applying null removes every text decoration from the selection.
                            this.richTextBox.Selection.ApplyPropertyValue(TextBlock.TextDecorationsProperty, null);
                        }
                        else
                        {
                            this.richTextBox.Selection.ApplyPropertyValue(TextBlock.TextDecorationsProperty, TextDecorations.Underline);
                        }
                    }
                    break;
                case "Increase":
                    {
                        // Increase works as a one-shot trigger. While true, the selected
                        // paragraphs' first-line indent becomes IndentationValue + 65, the stored
                        // value is advanced, and the flag is reset so the next true triggers
                        // again. Example: 0 becomes 65, then 130. The base is the model's stored
                        // value, not the paragraph's current indent.
                        if (this.InternalViewer.Increase)
                        {
                            this.richTextBox.Selection.ApplyPropertyValue(Paragraph.TextIndentProperty, InternalViewer.IndentationValue + 65);
                            this.InternalViewer.IndentationValue = InternalViewer.IndentationValue + 65;
                            this.InternalViewer.Increase = false;
                        }
                    }
                    break;
                case "Decrease":
                    {
                        if (this.InternalViewer.Decrease)
                        {
                            // Decrease only steps down while the stored value is above zero.
                            // Example: 130 becomes 65, then 0, and at 0 nothing changes. The flag
                            // is reset either way.
                            if (this.InternalViewer.IndentationValue > 0)
                            {
                                this.richTextBox.Selection.ApplyPropertyValue(Paragraph.TextIndentProperty, InternalViewer.IndentationValue - 65);
                                this.InternalViewer.IndentationValue = InternalViewer.IndentationValue - 65;
                            }
                            this.InternalViewer.Decrease = false;
                        }
                    }
                    break;
            }
            // Every notification except Data, CurrentViewName and IsActive counts as an edit,
            // including border and background changes. The document is flagged modified, a fresh
            // detached copy is stored on it, and the model is given the live RichTextBox.
            if (!e.PropertyName.Equals("Data") && !e.PropertyName.Equals("CurrentViewName") && !e.PropertyName.Equals("IsActive"))
            {
#pragma warning disable 612, 618
                (InternalViewer.Data as RichTextFormatDocument).IsModified = true;
#pragma warning restore 612, 618
                MemoryStream ms = new MemoryStream();
                XamlWriter.Save(this.Doc, ms);
                ms.Seek(0, SeekOrigin.Begin);
                FlowDocument temp = XamlReader.Load(ms) as FlowDocument;
#pragma warning disable 612, 618
                (InternalViewer.Data as RichTextFormatDocument).RTFFlowDocument = temp;
                
#pragma warning restore 612, 618
                InternalViewer.RTB = richTextBox;
            }
            
        }

        /// <summary>
        /// event handler for selection changes in RichTextBox
        /// </summary>
        /// <param name="sender">mouse selection object</param>
        /// <param name="e">routed event</param>
        private void RichTextBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            #region before paste by using ctrl + v
            // During a paste, the whole document's formatting is reported before the selection or
            // caret is considered.
            if (isPaste)
            {
                this.SetFormatingFieldValuesOnPaste();
            }
            #endregion
           
            #region if text is selected then start formatting text
            // A non-empty selection reports formatting common to all selected text, with mixed
            // values shown as empty.
            if (!richTextBox.Selection.IsEmpty)
            {
                this.SetFormatingValueOnSelection(new TextRange(richTextBox.Selection.Start, richTextBox.Selection.End));
            }
            #endregion
           
            #region if text is not selected then fill all the text formatting fields with active style at the caret or text inserted form toolbox
            else if(!this.isPaste && InternalViewer.PredefinedTextFormatProperty.Equals(string.Empty))
            {
                // Runs only for a caret with no selection, outside a paste and with no pending
                // predefined format. A pending format therefore stays on the toolbar until typed
                // text applies it.
                this.SetFormatingValuesOnCaret();
            }
            #endregion

            #region after the paste is done reset the bool value
            if (isPaste)
            {
                // The paste state ends with the first selection change after a paste.
                isPaste = false;
            }
            #endregion
        }
        #endregion

        #region Functionalities
        /// <summary>
        /// Method to load a copy of a flow document in Rich Text Box
        /// </summary>
        /// <param name="doc">flow document to load</param>
        public void LoadRTFile(FlowDocument doc)
        {
            // A null document keeps the current content, though the formatting below is still
            // reported.
            if (doc != null)
            {
                // A XAML round-trip copy is loaded, so the caller's document is not attached to
                // this box and stays usable elsewhere.
                MemoryStream ms = new MemoryStream();
                XamlWriter.Save(doc, ms);
                ms.Seek(0, SeekOrigin.Begin);
                richTextBox.Document = XamlReader.Load(ms) as FlowDocument;
            }

            // Formatting is reported only when the loaded document has blocks.
            if (richTextBox.Document.Blocks.Count > 0)
            {
                this.SetFormatingFieldValuesOnPaste();
            }
        }

        private void ResetFormattingFields()
        {
        }

        /// <summary>
        /// method to set formatting field values to the values used in RichTextBox after paste command is used
        /// </summary>
        private void SetFormatingFieldValuesOnPaste()
        {
            // Works out the formatting shared by the whole document and reports it. Values that
            // differ are reported as mixed: size 0, family null, colour null, and bold, italic and
            // underline false. An empty document reports nothing.
            if (this.richTextBox.Document.Blocks.Count > 0)
            {
                // The reference element is the first top-level paragraph with at least one inline.
                // Lists are used only when no such paragraph exists.
                Paragraph paragraph = null;
                foreach (Block block in richTextBox.Document.Blocks)
                {
                    Paragraph p = block as Paragraph;
                    if (p != null)
                    {
                        if (p.Inlines.FirstInline != null)
                        {
                            paragraph = p;
                            break;
                        }
                    }
                }

                List list = null;
                if (paragraph == null)
                {
                    foreach (Block block in richTextBox.Document.Blocks)
                    {
                        List li = block as List;   
                        if (li != null)
                        {
                            if (li.ListItems.FirstListItem != null)
                            {
                                list = li;
                                break;
                            }
                        }
                    }
                }

                // first paragraph
                if (paragraph != null)
                {
                    // Reference values come from the first inline of the reference paragraph. The
                    // indent comes from that paragraph alone.
                    double fontSize = paragraph.Inlines.FirstInline.FontSize;
                    FontFamily fontFamily = paragraph.Inlines.FirstInline.FontFamily;
                    SolidColorBrush foreground = paragraph.Inlines.FirstInline.Foreground as SolidColorBrush;
                    bool bold = paragraph.Inlines.FirstInline.FontWeight.Equals(FontWeights.Bold);
                    bool italic = paragraph.Inlines.FirstInline.FontStyle.Equals(FontStyles.Italic);
                    double indent = Convert.ToDouble(paragraph.TextIndent);
                    TextDecorationCollection underLine = paragraph.Inlines.FirstInline.TextDecorations;
                    // The underline flag starts true when the reference inline has any decoration.
                    bool underLineCheck = underLine.Count > 0;

                    // loop through all paragraphs in RichTextBox to check if all the paste component had same formatting
                    // as a check for fields to be filled in formatting area
                    foreach (Block block in richTextBox.Document.Blocks)
                    {
                        Paragraph p = block as Paragraph;
                        if (p != null)
                        {
                            foreach (Inline l in p.Inlines)
                            {
                                // Example: reference size 12 and a later inline of size 14 set
                                // fontSize to 0. Every later inline then differs from 0, so the
                                // value stays 0.
                                if (l.FontSize != fontSize)
                                {
                                    fontSize = 0;
                                }
                                // Families that differ as objects still count as equal when one's
                                // en-us family name equals the other's Source, checked in both
                                // directions. Only then is fontFamily cleared.
                                if (!l.FontFamily.Equals(fontFamily) && fontFamily != null)
                                {
                                    string r = string.Empty;
                                    fontFamily.FamilyNames.TryGetValue(System.Windows.Markup.XmlLanguage.GetLanguage("en-us"), out r);
                                    if (!(r.Equals(l.FontFamily.Source)))
                                    {
                                        string tagetName = string.Empty;
                                        l.FontFamily.FamilyNames.TryGetValue(System.Windows.Markup.XmlLanguage.GetLanguage("en-us"), out tagetName);
                                        if (!(tagetName.Equals(fontFamily.Source)))
                                        {
                                            fontFamily = null;
                                        }
                                    }
                                }
                                SolidColorBrush textColor = l.Foreground as SolidColorBrush;
                                // Colours are compared by Color value, so two brush objects with
                                // the same colour match. Once cleared, the colour is not checked
                                // again.
                                if (foreground != null)
                                {
                                    if (!(textColor.Color.Equals(foreground.Color)))
                                    {
                                        foreground = null;
                                    }
                                }
                                // Bold stays true only while every inline's weight equals the
                                // reference weight. If the reference is not bold, it is false from
                                // the start.
                                if (!l.FontWeight.Equals(paragraph.Inlines.FirstInline.FontWeight))
                                {
                                    bold = false;
                                }
                                if (!l.FontStyle.Equals(paragraph.Inlines.FirstInline.FontStyle))
                                {
                                    italic = false;
                                }
                                // Underline compares only the number of decorations, not their
                                // kinds.
                                if (l.TextDecorations.Count != underLine.Count)
                                {
                                    underLineCheck = false;
                                }
                            }
                            // The scan stops once size, family and colour are all mixed and bold,
                            // italic and underline are all off. Paragraphs inside lists are not
                            // compared in this branch.
                            if (fontSize == 0 && fontFamily == null && foreground == null && !bold && !italic && !underLineCheck)
                            {
                                break;
                            }
                        }
                    }
                    // The indent reported is that of the reference paragraph, whatever the other
                    // paragraphs use.
                    InternalViewer.ApplyTextFormatingValues(fontSize, fontFamily, foreground, bold, italic, underLineCheck, indent);
                }
                else
                {
                    if (list != null && (list.ListItems.FirstListItem != null))
                    {
                            // List branch: reference values are the inherited properties of the
                            // first ListItem rather than of an inline, and the reported indent is
                            // always 0.
                            double fontSize = list.ListItems.FirstListItem.FontSize;
                        FontFamily fontFamily = list.ListItems.FirstListItem.FontFamily;
                        SolidColorBrush foreground = list.ListItems.FirstListItem.Foreground as SolidColorBrush;
                        bool bold = list.ListItems.FirstListItem.FontWeight.Equals(FontWeights.Bold);
                        bool italic = list.ListItems.FirstListItem.FontStyle.Equals(FontStyles.Italic);
                        TextDecorationCollection underLine = (TextDecorationCollection)list.ListItems.FirstListItem.GetValue(Paragraph.TextDecorationsProperty);
                        bool underLineCheck = underLine.Count > 0;


                        // Only inlines in paragraphs inside top-level lists are compared here,
                        // using the same rules as the paragraph branch.
                        foreach (Block block in richTextBox.Document.Blocks)
                        {
                            List li = block as List;

                            if (li != null)
                            {
                                foreach (ListItem l in li.ListItems)
                                {
                                    foreach (Block listItemBlock in l.Blocks)
                                    {
                                        Paragraph p = listItemBlock as Paragraph;

                                        if (p != null)
                                        {
                                            foreach (Inline il in p.Inlines)
                                            {
                                                TextRange InlineRange = new TextRange(il.ContentStart, il.ContentEnd);
                                                if (il.FontSize != fontSize)
                                                {
                                                    fontSize = 0;
                                                }
                                                if (!il.FontFamily.Equals(fontFamily) && fontFamily != null)
                                                {
                                                    string r = string.Empty;
                                                    fontFamily.FamilyNames.TryGetValue(System.Windows.Markup.XmlLanguage.GetLanguage("en-us"), out r);
                                                    if (!(r.Equals(il.FontFamily.Source)))
                                                    {
                                                        string tagetName = string.Empty;
                                                        il.FontFamily.FamilyNames.TryGetValue(System.Windows.Markup.XmlLanguage.GetLanguage("en-us"), out tagetName);
                                                        if (!(tagetName.Equals(fontFamily.Source)))
                                                        {
                                                            fontFamily = null;
                                                        }
                                                    }
                                                }
                                                SolidColorBrush textColor = il.Foreground as SolidColorBrush;

                                                if (foreground != null)
                                                {
                                                    if (!(textColor.Color.Equals(foreground.Color)))
                                                    {
                                                        foreground = null;
                                                    }
                                                }
                                                if (!il.FontWeight.Equals(list.ListItems.FirstListItem.FontWeight))
                                                {
                                                    bold = false;
                                                }
                                                if (!il.FontStyle.Equals(list.ListItems.FirstListItem.FontStyle))
                                                {
                                                    italic = false;
                                                }
                                                if (il.TextDecorations.Count != underLine.Count)
                                                {
                                                    underLineCheck = false;
                                                }
                                            }
                                            if (fontSize == 0 && fontFamily == null && foreground == null && !bold && !italic && !underLineCheck)
                                            {
                                                // This break leaves only the loop over one
                                                // ListItem's blocks. The loops over list items and
                                                // top-level blocks keep going.
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        InternalViewer.ApplyTextFormatingValues(fontSize, fontFamily, foreground, bold, italic, underLineCheck, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Reads each formatting property of the range as a whole. When the range holds differing
        /// values, GetPropertyValue returns DependencyProperty.UnsetValue, whose string form is
        /// tested below to detect mixed values.
        /// </summary>
        private void SetFormatingValueOnSelection(TextRange range)
        {
            string vfontSize = range.GetPropertyValue(TextElement.FontSizeProperty).ToString();
            string vforeground = range.GetPropertyValue(TextElement.ForegroundProperty).ToString();
            string vfontFamily = range.GetPropertyValue(TextElement.FontFamilyProperty).ToString();
            string vunderLine = range.GetPropertyValue(Inline.TextDecorationsProperty).ToString();
            string vbold = range.GetPropertyValue(TextElement.FontWeightProperty).ToString();
            string vitalic = range.GetPropertyValue(TextElement.FontStyleProperty).ToString();
            string vindent = range.GetPropertyValue(Paragraph.TextIndentProperty).ToString();

            double fontSize = 0;
            SolidColorBrush foreground = null;
            TextDecorationCollection underLine = null;
            FontFamily fontFamily = null;
            double indent = 0;
            bool bold = false;
            bool italic = false;
            bool underLineCheck = false;

            // Each property is read only when it is not mixed. Otherwise it keeps its default:
            // size 0, colour, family and decorations null, flags false, indent 0.
            if (!(vfontSize.Equals("{DependencyProperty.UnsetValue}")))
            {
                fontSize = (double)range.GetPropertyValue(TextElement.FontSizeProperty);
            }
            if (!vforeground.Equals("{DependencyProperty.UnsetValue}"))
            {
                foreground = (SolidColorBrush)range.GetPropertyValue(TextElement.ForegroundProperty);
            }
            if (!vfontFamily.Equals("{DependencyProperty.UnsetValue}"))
            {
                fontFamily = (FontFamily)range.GetPropertyValue(TextElement.FontFamilyProperty);
            }
            if (!vunderLine.Equals("{DependencyProperty.UnsetValue}"))
            {
                underLine = (TextDecorationCollection)range.GetPropertyValue(Inline.TextDecorationsProperty);
                underLineCheck = underLine.Count > 0;
            }
            if (!vbold.Equals("{DependencyProperty.UnsetValue}"))
            {
                // A FontWeight's string is "Bold" only for the bold weight, so SemiBold, Black and
                // the like count as not bold.
                bold = vbold.Equals("Bold");
            }
            if (!vitalic.Equals("{DependencyProperty.UnsetValue}"))
            {
                // Likewise only the Italic style counts. Oblique is reported as not italic.
                italic = vitalic.Equals("Italic");
            }
            if (!vindent.Equals("{DependencyProperty.UnsetValue}"))
            {
                indent = Convert.ToDouble(range.GetPropertyValue(Paragraph.TextIndentProperty));
            }

            // The toolbar receives the selection's values, with mixed ones already turned into
            // their empty forms.
            this.InternalViewer.ApplyTextFormatingValues(fontSize, fontFamily, foreground, bold, italic, underLineCheck, indent);
        }

        /// <summary>
        /// Applies the view model's whole current format to the selection, in this order:
        /// alignment, size, family, colour, then italic, bold and underline. PreviewTextInput calls
        /// it once for a pending predefined format.
        /// </summary>
        private void FormatRTBText()
        {
            switch (InternalViewer.TextAlignmentListItem.Text)
            {
                case "Left":
                    {
                        this.richTextBox.Selection.ApplyPropertyValue(Block.TextAlignmentProperty, TextAlignment.Left);
                    }
                    break;
                case "Center":
                    {
                        this.richTextBox.Selection.ApplyPropertyValue(Block.TextAlignmentProperty, TextAlignment.Center);
                    }
                    break;
                case "Right":
                    {
                        this.richTextBox.Selection.ApplyPropertyValue(Block.TextAlignmentProperty, TextAlignment.Right);
                    }
                    break;
                case "Justify":
                    {
                        this.richTextBox.Selection.ApplyPropertyValue(Block.TextAlignmentProperty, TextAlignment.Justify);
                    }
                    break;
            }

            // Size is always applied first from RealFontSize. It is overwritten below when no
            // colour is chosen.
            this.richTextBox.Selection.ApplyPropertyValue(TextElement.FontSizeProperty, InternalViewer.RealFontSize);

            if (InternalViewer.FontFamilyListItem.Value != null)
            {
                this.richTextBox.Selection.ApplyPropertyValue(TextElement.FontFamilyProperty, InternalViewer.FontFamilyListItem.Value as FontFamily);
            }
            else
            {
                // With no family chosen, the family of the element holding the caret is applied
                // again, keeping the text's current font.
                FontFamily ff = (FontFamily)this.richTextBox.CaretPosition.Parent.GetValue(TextElement.FontFamilyProperty);
                this.richTextBox.Selection.ApplyPropertyValue(TextElement.FontFamilyProperty, ff);
            }

            if (!InternalViewer.FontColor.Equals(Brushes.Transparent))
            {
                this.richTextBox.Selection.ApplyPropertyValue(TextElement.ForegroundProperty, InternalViewer.FontColor);
            }
            else
            {
                // With no colour chosen (Transparent), both colour and size are taken from the
                // element holding the caret. This replaces the RealFontSize applied above.
                SolidColorBrush color = (SolidColorBrush)this.richTextBox.CaretPosition.Parent.GetValue(TextElement.ForegroundProperty);
                this.richTextBox.Selection.ApplyPropertyValue(TextElement.ForegroundProperty, color);
                double fontSize = (double)this.richTextBox.CaretPosition.Parent.GetValue(TextElement.FontSizeProperty);
                this.richTextBox.Selection.ApplyPropertyValue(TextElement.FontSizeProperty, fontSize);
            }
            // The "off" values (normal style, normal weight, no underline) are applied only when
            // the selection starts inside a paragraph. The "on" values always apply.
            var paragraph = richTextBox.Selection.Start.Paragraph;
            if (InternalViewer.IsItalic)
            {
                this.richTextBox.Selection.ApplyPropertyValue(TextElement.FontStyleProperty, FontStyles.Italic);
            }
            else if (paragraph != null)
            {
                this.richTextBox.Selection.ApplyPropertyValue(TextElement.FontStyleProperty, FontStyles.Normal);
            }

            if (InternalViewer.IsBold)
            {
                this.richTextBox.Selection.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Bold);
            }
            else if (paragraph != null)
            {
                this.richTextBox.Selection.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Normal);
            }
            if (InternalViewer.IsUnderline)
            {
                this.richTextBox.Selection.ApplyPropertyValue(Paragraph.TextDecorationsProperty, TextDecorations.Underline);
            }
            else if (paragraph != null)
            {
                // An empty decoration collection removes underline from the selection.
                this.richTextBox.Selection.ApplyPropertyValue(Paragraph.TextDecorationsProperty, new TextDecorationCollection());
            }
        }

        /// <summary>
        /// Reports the formatting of the element that holds the caret. CaretPosition.Parent is the
        /// text element or document around the caret, and GetValue returns its inherited values.
        /// </summary>
        private void SetFormatingValuesOnCaret()
        {
            double fontSize = (double)this.richTextBox.CaretPosition.Parent.GetValue(TextElement.FontSizeProperty);
            FontFamily fontFamily = (FontFamily)this.richTextBox.CaretPosition.Parent.GetValue(TextElement.FontFamilyProperty);
            SolidColorBrush foreground = (SolidColorBrush)this.richTextBox.CaretPosition.Parent.GetValue(TextElement.ForegroundProperty);
            // FontWeight and FontStyle are matched through their strings, as in
            // SetFormatingValueOnSelection.
            bool bold = this.richTextBox.CaretPosition.Parent.GetValue(TextElement.FontWeightProperty).ToString().Equals("Bold") ? true : false;
            bool italic = this.richTextBox.CaretPosition.Parent.GetValue(TextElement.FontStyleProperty).ToString().Equals("Italic") ? true : false;
            TextDecorationCollection underLine = (TextDecorationCollection)this.richTextBox.CaretPosition.Parent.GetValue(Paragraph.TextDecorationsProperty);
            bool underLineCheck = underLine.Count > 0 ? true : false;
            // The indent is read from the selection, while every other value comes from the
            // caret's parent element.
            double indent = (double)this.richTextBox.Selection.GetPropertyValue(Paragraph.TextIndentProperty);

            this.InternalViewer.ApplyTextFormatingValues(fontSize, fontFamily, foreground, bold, italic, underLineCheck, indent);
            // Focus goes back to the editor after the toolbar is updated, so typing continues in
            // the text.
            richTextBox.Focus();
        }

        /// <summary>
        /// Copies the whole content of source into dest through an in-memory XamlPackage stream.
        /// Loading replaces dest's content, so an empty dest range receives the content at its
        /// position.
        /// </summary>
        private void AddDocument(FlowDocument source, TextRange dest)
        {
            TextRange s = new TextRange(source.ContentStart, source.ContentEnd);
            MemoryStream m = new MemoryStream();
            s.Save(m, DataFormats.XamlPackage);
            m.Seek(0, SeekOrigin.Begin);
            dest.Load(m, DataFormats.XamlPackage);
        }

        /// <summary>
        /// Removes the first top-level paragraph whose text is empty and that contains a Run. At
        /// most one paragraph is removed per call.
        /// </summary>
        private void RemoveEmptyParagraph()
        {
            Paragraph para = null;
            foreach (Block block in this.richTextBox.Document.Blocks)
            {
                Paragraph paragraph = block as Paragraph;
                if (paragraph != null)
                {
                    TextRange range = new TextRange(paragraph.ContentStart, paragraph.ContentEnd);
                    foreach (Inline inline in paragraph.Inlines)
                    {
                        TextRange inlineRange = new TextRange(inline.ContentStart, inline.ContentEnd);
                        // The emptiness test uses the whole paragraph's text, so any Run in an
                        // empty paragraph selects that paragraph through the Run's parent.
                        if (range.Text.Equals(string.Empty) && inline as Run != null)
                        {
                            para = (inline as Run).Parent as Paragraph;
                            break;
                        }
                        if(para != null)
                        {
                            break;
                        }
                    }
                }
                if (para != null)
                {
                    break;
                }
            }
            if (para != null)
            {
                // Removal waits until the loops are done, because changing Blocks while it is
                // being enumerated would break the enumeration.
                this.richTextBox.Document.Blocks.Remove(para);
            }
        }
        #endregion
    }
}
