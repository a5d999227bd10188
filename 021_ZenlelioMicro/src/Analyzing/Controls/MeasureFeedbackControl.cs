/*
 * Shows the regions picked in a list, lets the user recolour a region class through a popup colour
 * picker, and turns the script text selected in the shared Python scripter into sliders. The view
 * model, the measurement data and the scripter are fetched from FeatureManager.Instance on every
 * access. Every display change ends in ShowRegions, which redraws the regions held in
 * RegionsCollectionShow over the input image. When the selection changes, integer assignments
 * become variable sliders that rewrite their own line and rerun the selected lines, and each
 * distinct digit after ".User" becomes a parameter slider that reruns the selection when moved.
 * The scripter's selection event is hooked at Initialized, so sliders only appear if a scripter
 * exists by then.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

using IronPython;
using IronPython.Hosting;
using IronPython.Runtime;
using IronPython.Compiler;
using IronPython.Compiler.Ast;
using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;

using Zenlelio.Micro.Analyzing;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Analyzing.ViewModels;
using Zenlelio.Micro.Analyzing.Extra;
using Zenlelio.Micro.Analyzing.Measurement;
using Zenlelio.Micro.Analyzing.Script;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Document;
using CyriTix;
using CyriTix.Primitives;
using DocumentContainerArea = Zenlelio.Micro.Application.DocumentContainerArea;

namespace Zenlelio.Micro.Analyzing.Controls
{
    /// <summary>
    /// Interaction logic for MeasureFeedbackControl.xaml
    /// </summary>
    public partial class MeasureFeedbackControl : Zenlelio.Micro.CoreControls.ExtendedUserControl
    {
        /// <summary>
        /// The measurement data is subscribed to before the XAML loads, so later changes to its
        /// display properties trigger a redraw.
        /// </summary>
        public MeasureFeedbackControl()
            : base()
        {
            // When FeatureManager holds no MeasureFeedback yet, the constructor returns before
            // setting DataContext and before InitializeComponent, so no XAML content is loaded in
            // that case.
            if (AnalyzerData == null)
                return;

            this.AnalyzerData.PropertyChanged += new PropertyChangedEventHandler(measureFeedback_PropertyChanged);
            this.DataContext = AnalyzerDataViewModel;
            InitializeComponent();
        }

        /// <summary>
        /// Three display properties all lead to the same full redraw, and any other property name
        /// is ignored.
        /// </summary>
        void measureFeedback_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DisplayExpression")
            {
                ShowRegions();
            }

            else if (e.PropertyName == "DisplayRegionsMode")
            {
                this.ShowRegions();
            }

            else if (e.PropertyName == "DisplayContoursMode")
            {
                this.ShowRegions();
            }
        }

        /// <summary>
        /// This is looked up anew on each access, so it follows whatever view model FeatureManager
        /// holds at that moment; the "as" cast yields null when that object is not an
        /// Analyzer2dDataViewModel.
        /// </summary>
        public Analyzer2dDataViewModel AnalyzerDataViewModel
        {
            get
            {
                return FeatureManager.Instance.AnalyzerDataViewModel as Analyzer2dDataViewModel;
            }
        }

        /// <summary>
        /// This is looked up anew on each access as well, and it is null when FeatureManager's
        /// object is not a MeasureFeedback.
        /// </summary>
        public MeasureFeedback AnalyzerData
        {
            get
            {
                return FeatureManager.Instance.MeasureFeedback as MeasureFeedback;
            }
        }

        #region events
        /// <summary>
        /// The scripter's selection event is hooked only here, once the control is built; if no
        /// PythonScripter is registered at that point, no sliders are ever built for this control.
        /// </summary>
        private void UserControl_Initialized(object sender, EventArgs e)
        {
            if (Scripter == null)
                return;

            Scripter.ScriptEngineSelectedTextChanged += Scripter_ScriptEngineSelectedTextChanged;
        }

        private void RegionsCollection_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Nothing happens while the data has DisableUpdateEvent set. A Reset redraws. An Add
        /// selects the first new item in the list, which through regionsList_SelectionChanged adds
        /// it to the shown set, and then redraws again.
        /// </summary>
        private void RegionsCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (AnalyzerData.DisableUpdateEvent)
                return;

            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                this.ShowRegions();
            }

            if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems.Count > 0)
            {
                Regions2d r = e.NewItems[0] as Regions2d;
                regionsList.SelectedItem = r;
                this.ShowRegions();
            }
        }
        #endregion

        #region scripter
        PythonScripter scripter = null;
        /// <summary>
        /// Each read also stores the result in the scripter field. psc_Click and vsc_ValueChanged
        /// use that field directly, which works because Scripter has always been read before them:
        /// in psc_Click just above, and for the sliders in the handler that created them.
        /// </summary>
        private PythonScripter Scripter
        {
            get
            {
                return scripter = FeatureManager.Instance.Scripter as PythonScripter;
            }
        }
        #endregion

        #region color
        /// <summary>
        /// This field is static, so one pending toggle button is shared by every instance of this
        /// control. It is set when the popup opens and cleared once a colour is applied.
        /// </summary>
        private static ToggleButton tb = null;

        /// <summary>
        /// Opens the colour popup at the mouse position with a 200 by 200 placement rectangle. It
        /// remembers the pressed toggle button so that the picker handler knows which region class
        /// to recolour.
        /// </summary>
        private void ColorButton_Click(object sender, RoutedEventArgs e)
        {
            tb = e.Source as ToggleButton;
            // take the current, absolute mouse position
            System.Windows.Point mousePosition = Mouse.GetPosition(this);
            // position the placement rectangle accordingly...
            Rect newPPRect = new System.Windows.Rect(mousePosition.X, mousePosition.Y, 200.0, 200.0);
            colorPopup.PlacementRectangle = newPPRect;
            colorPopup.IsOpen = true;
        }

        /// <summary>
        /// A colour is applied only while the left button is held, so colour changes that arrive
        /// without a press leave the popup open. The button's DataContext must be a RegionClass for
        /// the colour to be stored.
        /// </summary>
        private void cPicker_ColorChangedEvent(object sender, ColorChangedEventArgs e)
        {
            if (Mouse.LeftButton != MouseButtonState.Pressed)
                return;

            if (tb == null)
                return;

            colorPopup.IsOpen = false;
            RegionClass rgnCls = tb.DataContext as RegionClass;
            if (rgnCls == null)
                return;
            rgnCls.Color = e.newColor.Color;
            tb = null;
            this.ShowRegions();
        }
        #endregion

        #region regionDataGrid
        /// <summary>
        /// Every generated column is made read-only, so the grid only displays values.
        /// </summary>
        private void regionsList_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            DataGridColumn column = e.Column;
            column.IsReadOnly = true;
        }

        /// <summary>
        /// Splits the grid's current width evenly, so 600 pixels over 4 columns gives each column
        /// 150. The widths are set once here and are not recomputed when the grid later resizes.
        /// </summary>
        private void regionsList_AutoGeneratedColumns(object sender, EventArgs e)
        {
            DataGrid grid = sender as DataGrid;

            double width = grid.ActualWidth / grid.Columns.Count;
            for (int i = 0; i < grid.Columns.Count; i++)
            {
                grid.Columns[i].Width = width;
            }
        }

        private RegionClass selectedRegionClass = null;
        public RegionClass SelectedRegionClass
        {
            get { return selectedRegionClass; }
            internal set { selectedRegionClass = value; }
        }

        Regions2d Regions
        {
            get { return null; }
        }
        #endregion

        /// <summary>
        /// Mirrors the list selection into RegionsCollectionShow. Items that left the selection are
        /// removed first, then newly selected ones are added, and one redraw follows.
        /// </summary>
        private void regionsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            for (int i = 0; i < e.RemovedItems.Count; i++)
            {
                Regions2d r = e.RemovedItems[i] as Regions2d;
                AnalyzerDataViewModel.RegionsCollectionShow.Remove(r);
            }

            for (int i = 0; i < e.AddedItems.Count; i++)
            {
                Regions2d r = e.AddedItems[i] as Regions2d;
                AnalyzerDataViewModel.RegionsCollectionShow.Add(r);
            }

            ShowRegions();
        }

        /// <summary>
        /// Every handler redraws through this method, which draws the regions in
        /// RegionsCollectionShow over the analyzer's input image.
        /// </summary>
        private void ShowRegions()
        {
            AnalyzerDataViewModel.ShowRegions(AnalyzerDataViewModel.RegionsCollectionShow, AnalyzerDataViewModel.AnalyzerData.InputImage);
        }

        #region routed commands
        /// <summary>
        /// Collects the name of every NameExpression it visits, in visiting order and with repeats.
        /// Returning true lets the walk continue into child nodes.
        /// </summary>
        public class ExpressionWalker : PythonWalker
        {
            public List<string> names = new List<string>();
            public override bool Walk(NameExpression node)
            {
                names.Add(node.Name);
                return true;
            }
        }

        /// <summary>
        /// Records where an integer assignment sits in the selected text. StartPos and EndPos are
        /// the character positions reported by the analyzer, and LineIndex is the scripter line
        /// that contains StartPos.
        /// </summary>
        private class VariableSlider
        {
            public VariableSlider(string name, int startPos, int endPos, int lineIndex)
            {
                Name = name;
                StartPos = startPos;
                EndPos = endPos;
                LineIndex = lineIndex;
            }
            public string Name { get; set; }
            public int StartPos { get; set; }
            public int EndPos { get; set; }
            public int LineIndex { get; set; }
        }
        /// <summary>
        /// Pairs a display name such as "User3" with the single digit it was parsed from.
        /// </summary>
        private sealed class ParaSlider
        {
            public ParaSlider(string name, int id)
            {
                Name = name;
                ID = id;
            }
            public string Name
            {
                get;
                set;
            }
            public int ID
            {
                get;
                set;
            }
        }

        private void UpdateUser(int value, int unumber)
        {
            Scripter.ExecuteSelectedText();
            this.ShowRegions();
        }

        /// <summary>
        /// Rebuilds both slider panels from the current selection each time it changes.
        /// </summary>
        void Scripter_ScriptEngineSelectedTextChanged(object sender, EventArgs e)
        {
            if (Scripter == null)
                return;

            string selectedText = Scripter.SelectedText;

            // The selection is parsed and analysed for assignments before the old sliders are
            // removed.
            PythonAst ast = Scripter.GetAst(selectedText);
            PythonExprAnalyzer exprAn = new PythonExprAnalyzer(ast);
            exprAn.Analyze();

            // Old variable sliders are unhooked before the panel is cleared, so discarded controls
            // no longer call vsc_ValueChanged.
            foreach (VariableSliderControl vsc in variableSliderControls.Children)
            {
                vsc.ValueChanged -= new EventHandler<VariableSliderEventArgs>(vsc_ValueChanged);
            }
            variableSliderControls.Children.Clear();

            List<PythonExprAnalyzer.AssignmentNode> assignments = exprAn.AssignmentLine;

            if (assignments.Count > 0)
            {
                List<VariableSlider> variableSliders = new List<VariableSlider>();
                Int32 dummy;

                foreach (PythonExprAnalyzer.AssignmentNode node in assignments)
                {
                    // Only assignments whose value text parses as a 32-bit integer get a slider.
                    // "x = 5" qualifies, while "x = 5.0", "x = a + 1" and any value beyond the
                    // Int32 range do not.
                    if (Int32.TryParse(node.ValueText, out dummy))
                    {
                        // The line index is taken now from the start position, so that
                        // vsc_ValueChanged can later replace that whole line.
                        Int32 ln = Scripter.GetLineIndexFromCharacterIndex(node.StartPos);
                        variableSliders.Add(new VariableSlider(node.VarName, node.StartPos, node.EndPos, ln));
                    }
                }

                for (int i = 0; i < variableSliders.Count; i++)
                {
                    VariableSliderControl vsc = new VariableSliderControl();
                    variableSliderControls.Children.Add(vsc);
                    VariableSlider vs = variableSliders[i];
                    vsc.VariableName = vs.Name;
                    vsc.StartPos = vs.StartPos;
                    vsc.EndPos = vs.EndPos;
                    vsc.LineIndex = vs.LineIndex;
                    vsc.ValueChanged += new EventHandler<VariableSliderEventArgs>(vsc_ValueChanged);
                    // The Uid joins the name and the position; for example, a slider for "radius"
                    // at index 2 gets MeasureFeedback_radius2_VSliderUid.
                    vsc.Uid = "MeasureFeedback_" + vs.Name + i + "_VSliderUid";
                }
            }

            // Parameter sliders are built only when the data holds a Measure2d. Otherwise the
            // method stops after the variable sliders and the previous parameter sliders stay in
            // place.
            Measure2d meas = AnalyzerData.Measure;
            if (meas == null)
                return;

            List<ParaSlider> parameterSliders = new List<ParaSlider>();

            Int32 dummyUser;
            // RemoveEmptyEntries guarantees that every piece has a first character, and only that
            // character is tested. "a.User1 b.User2" splits into "a", "1 b" and "2", giving IDs 1
            // and 2, while "User12" yields ID 1. The text before the first match is tested too.
            string[] parameters = selectedText.Split(new string[] { ".User" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string item in parameters)
            {
                var stringValue = new string(item[0], 1);
                // check is parameterslider exists
                if (Int32.TryParse(stringValue, out dummyUser))
                {
                    // Repeated IDs are dropped, so each digit gets one slider, in order of first
                    // appearance.
                    Boolean exists = false;
                    foreach (var item2 in parameterSliders)
                    {
                        if (item2.ID == dummyUser)
                            exists = true;
                    }
                    if (!exists)
                        parameterSliders.Add(new ParaSlider("User" + dummyUser, dummyUser));
                }
            }

            // Both the value and click handlers are unhooked before the old parameter sliders are
            // discarded.
            foreach (ParameterSliderControl psc in parameterSliderControls.Children)
            {
                psc.ValueChanged -= new EventHandler<ParameterSliderEventArgs>(psc_ValueChanged);
                psc.Click -= psc_Click;
            }
            parameterSliderControls.Children.Clear();

            for (int i = 0; i < parameterSliders.Count; i++)
            {
                ParameterSliderControl psc = new ParameterSliderControl();
                parameterSliderControls.Children.Add(psc);
                ParaSlider ps = parameterSliders[i];
                psc.ParameterName = ps.Name;
                psc.ParameterID = ps.ID;

                switch (ps.ID)
                {
                    case 1:
                        break;
                    case 2:
                        break;

                    default:
                        break;
                }
                psc.ValueChanged += new EventHandler<ParameterSliderEventArgs>(psc_ValueChanged);
                psc.Click += psc_Click;
                // The Uid joins the ID and the index without a separator, so ID 2 at index 0 gives
                // MeasureFeedback_20_PSliderUid.
                psc.Uid = "MeasureFeedback_" + ps.ID + i + "_PSliderUid";
            }
        }

        /// <summary>
        /// Inserts an assignment line built from the slider's current value before the scripter's
        /// selection start and replaces the whole script text with the result. For example, a value
        /// of 7 on the User1 slider inserts "meas1.MeasureGeom.User1=7"; the script is not run here.
        /// </summary>
        void psc_Click(object sender, EventArgs e)
        {
            ParameterSliderControl psc = sender as ParameterSliderControl;
            Int32 value = psc.ParameterValue;
            if (Scripter == null)
                return;
            string substitute = string.Format("meas1.MeasureGeom.User{0}={1}\r\n", psc.ParameterID, value.ToString());
            string longString = PythonScripter.InsertTextBefore(scripter.TextPublic, substitute, scripter.SelectStart);
            Scripter.SetText(longString);
        }

        /// <summary>
        /// Reruns the current selection and redraws, but only while the data holds a Measure2d.
        /// </summary>
        void psc_ValueChanged(object sender, ParameterSliderEventArgs e)
        {
            Measure2d meas = AnalyzerData.Measure;
            if (meas == null)
                return;

            ParameterSliderControl psc = sender as ParameterSliderControl;
            Int32 id = psc.ParameterID;
            switch (id)
            {
                case 1:
                    break;
                case 2:
                    break;

                default:
                    break;
            }
            Scripter.ExecuteSelectedText();
            this.ShowRegions();
        }

        private void vsc_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Rewrites the slider's recorded line as name=value, so "radius" at 12 becomes "radius=12"
        /// followed by CRLF. It then replaces the script text and reruns the selected lines.
        /// </summary>
        void vsc_ValueChanged(object sender, VariableSliderEventArgs e)
        {
            VariableSliderControl vsc = sender as VariableSliderControl;
            Int32 value = vsc.VariableValue;
            string name = vsc.VariableName;

            string substitute = string.Format("{0}={1}\r\n", name, value.ToString());
            string longString = PythonScripter.SubstituteText(scripter.TextPublic, substitute, vsc.LineIndex, scripter.SelectStart);
            Scripter.SetText(longString);
            Scripter.ExecuteSelectedTextLines();
        }

        /// <summary>
        /// The display expression is committed only when the box loses focus, not on each
        /// keystroke.
        /// </summary>
        private void showFeatureTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            AnalyzerData.DisplayExpression = showFeatureTextBox.Text;
        }

        /// <summary>
        /// Each newly chosen snippet's text is put into the script between the marker lines "##
        /// begin insert test code" and "## end insert test code".
        /// </summary>
        private void insertStatementCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            for (int i = 0; i < e.AddedItems.Count; i++)
            {
                CodeSnippet cs = e.AddedItems[i] as CodeSnippet;
                if (Scripter == null)
                    return;
                string substitute = cs.Text;
                Scripter.SubstituteTextBetween(substitute, "## begin insert test code", "## end insert test code");
            }
        }

        private void OnToggleDisplayMode(object sender, EventArgs e)
        {
            this.AnalyzerDataViewModel.ToggleDisplayRegionsMode();
        }
        #endregion

        #region clear display
        /// <summary>
        /// Remove overlay layers ...
        /// </summary>
        public void ClearDisplay()
        {
            // Closes every open image document that matches one of the analyzer's images; images
            // with no open document are skipped.
            if (AnalyzerData == null)
                return;

            DocumentContainerArea area = DocumentContainerArea.Instance;
            foreach (Image2d img in AnalyzerData.Images)
            {
                // Documents are matched by the "Image" kind together with the image's Name.
                ImageDocument doc = area.TryFindItemByName("Image", img.Name) as ImageDocument;
                if (doc != null)
                    area.CloseItem(doc);
            }
        }
        #endregion

        #region test 
        /// <summary>
        /// Opens a sample image, adds two blank Gray8 documents sized like it, and then computes
        /// the area and perimeter of a rectangle region.
        /// </summary>
        public void Test()
        {
            string file = "d:\\images\\Tutor6.zvi";
            // create document from file name string
            DocumentContainerArea dca = DocumentContainerArea.Instance;
            ApplicationContext ac = ApplicationContext.Current;
            dca.CloseAll(false);
            ImageDocument imageSource = DocumentBase.CreateDocumentInstanceForFileType(file) as ImageDocument;
            imageSource.Open(file);

            // The two new documents take only their size from the opened image.
            ImageDocument imageSrc = new ImageDocument();
            imageSrc.Initialize(PixelType.Gray8,
                new SubsetBounds(imageSource.Bounds.SizeX, imageSource.Bounds.SizeY));
            dca.Add(imageSrc);

            ImageDocument imageDst = new ImageDocument();
            imageDst.Initialize(PixelType.Gray8,
                new SubsetBounds(imageSource.Bounds.SizeX, imageSource.Bounds.SizeY));
            dca.Add(imageDst);

            // create regions
            Regions2d regions = new Regions2d("", 0);
            Region2d region = regions[0];

            region = new Region2d();
            region.SetRectangle(100, 100, 100, 100);

            Measure2d m = new Measure2d();
            m.Region = region;

            m.Geometric.Area();
            m.Geometric.Perimeter();
        }
        #endregion test
    }
}
