/*
 * Hosts FilterExpressionControl as a dialog window. Table and FilterExpression pass straight
 * through to the control, and when the control reports OK the window sets DialogResult to true and
 * closes, so ShowDialog returns true. The window manager creates it under the FilterExpression
 * key, the same string FilterTableControl passes to WindowManager.GetWindow.
 */
namespace Zenlelio.Micro.Processing.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using Zenlelio.Micro.CoreControls;
    using Zenlelio.Micro.Data;
    using Zenlelio.Micro.Reflection;

    [Window("FilterExpression", true)]
    public partial class FilterExpressionWindow : Window
    {
        public FilterExpressionWindow()
        {
            this.InitializeComponent();

            this.filterExpressionCtrl.OnButtonClick += new FilterExpressionControl.FilterExpressionControlEventHandler(this.filterExpressionCtrl_OnButtonClick);
            this.Title = Zenlelio.Micro.Localizer.Instance.GetString("FilterExpressionWindow_Title", "Filter Expression Window default");
        }

        /// <summary>
        /// A raise with IsOK false leaves the window open and DialogResult unset.
        /// </summary>
        void filterExpressionCtrl_OnButtonClick(object sender, FilterExpressionControlEventArgs args)
        {
            if (args.IsOK)
            {
                this.FilterExpression = this.filterExpressionCtrl.FilterExpression;
                this.DialogResult = true;
                this.Close();
            }
        }

        public TableDocument Table
        {
            get { return this.filterExpressionCtrl.Table; }
            set { this.filterExpressionCtrl.Table = value; }
        }

        public string FilterExpression
        {
            get { return this.filterExpressionCtrl.FilterExpression; }
            set { this.filterExpressionCtrl.FilterExpression = value; }
        }
    }
}
