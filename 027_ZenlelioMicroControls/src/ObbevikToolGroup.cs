/*
 * Stacks tool windows and forwards margin reset, position saving and position loading to each
 * ObbevikToolWindow among its children, skipping any other element. Next, Prev and PanelIndex let
 * groups be linked in order. HistoTest and HistoContainerTest supply fixed sample data for
 * histogram rendering.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Container for ToolWindows in ToolWindowApplications.
    /// One group corrsponds to one Panel / Monitor in the mode of MoveAround.
    /// It can be embedded into a ToolWindowFrame.
    /// </summary>
    public partial class ObbevikToolGroup : StackPanel
    {
        /// <summary>
        /// Public fields with no change notification; both neighbours are null until assigned.
        /// </summary>
        public ObbevikToolGroup Next;
        public ObbevikToolGroup Prev;
        public long PanelIndex;

        public ObbevikToolGroup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Remove margins used for positioning.
        /// </summary>
        public void SetContentToZero()
        {
            // Only ObbevikToolWindow children are touched; other children are skipped.
            foreach (UIElement uiElement in Children)
            {
                if (uiElement is ObbevikToolWindow)
                {
                    (uiElement as ObbevikToolWindow).SetContentToZero();
                }
            }
        }

        /// <summary>
        /// Save
        /// </summary>
        public void SaveToolWindowPositions()
        {
            // Uses the same type filter as SetContentToZero, so only ObbevikToolWindow children
            // store or restore positions.
            foreach (UIElement uiElement in Children)
            {
                if (uiElement is ObbevikToolWindow)
                {
                    (uiElement as ObbevikToolWindow).SavePosition();
                }
            }
        }
        public void LoadToolWindowPositions()
        {
            foreach (UIElement uiElement in Children)
            {
                if (uiElement is ObbevikToolWindow)
                {
                    (uiElement as ObbevikToolWindow).LoadPosition();
                }
            }
        }
    }



    ///<summary>
    ///helper class for Histo rendering
    ///</summary>
    public class HistoTest
    {
        /// <summary>
        /// Both series get the same 21 values, 0 to 10 in steps of 0.5, so the sample curve is the
        /// line y = x.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<double> xvalues = new System.Collections.ObjectModel.ObservableCollection<double>();
        private System.Collections.ObjectModel.ObservableCollection<double> yvalues = new System.Collections.ObjectModel.ObservableCollection<double>();
        public HistoTest()
        {
            // Dividing by 2.0 keeps the half steps; i / 2 would use integer division and repeat
            // whole numbers.
            for (int i = 0; i < 21; i++ )
            {
                xvalues.Add(i / 2.0);
                yvalues.Add(i / 2.0);
            }
        }
        /// <summary>
        /// The class raises no property-change notification, so a binding follows edits inside the
        /// collection but not a new collection assigned through this setter.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<double> XValues
        {
            get { return xvalues; }
            set { xvalues = value; }
        }
        public System.Collections.ObjectModel.ObservableCollection<double> YValues
        {
            get { return yvalues; }
            set { yvalues = value; }
        }

    }

    public class HistoContainerTest
    {
        private System.Collections.ObjectModel.ObservableCollection<HistoTest> curves =
            new System.Collections.ObjectModel.ObservableCollection<HistoTest>();
        /// <summary>
        /// Starts with exactly one HistoTest curve.
        /// </summary>
        public HistoContainerTest()
        {
            curves.Add(new HistoTest());
        }
        public System.Collections.ObjectModel.ObservableCollection<HistoTest> Curves
        {
            get { return curves; }
            set { curves = value; }
        }
    }

}
