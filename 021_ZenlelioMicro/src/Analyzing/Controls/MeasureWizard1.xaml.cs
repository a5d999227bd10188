/*
 * A wizard window whose pages are handled by Python. The engine's global scope must define
 * setPage(current, previous), and CallPythonFromWizard can be called there too. Each page change
 * runs setPage, so the script fills the pages. Next and Back keep the index within 0 to
 * pageCount-1 and enable each button according to whether an end has been reached. The window
 * tracks only the index.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Scripting.Hosting;
using Zenlelio.Micro.Application;

namespace Zenlelio.Micro.Analyzing.Controls
{
    /// <summary>
    /// Interaction logic for MeasureWizard1.xaml
    /// </summary>
    public partial class MeasureWizard1 : Window
    {
        private ScriptEngine scriptEngine;
        private int pageCount;
        /// <summary>
        /// This is the zero-based index of the page shown, kept within 0 to pageCount-1 by Next and
        /// Back.
        /// </summary>
        private int curPage;

        private string wizardTitle = null;

        /// <summary>
        /// Back starts disabled because the wizard opens on page 0, and Next starts enabled only
        /// when there is more than one page.
        /// </summary>
        public MeasureWizard1(ScriptEngine scriptEngine, int pageCount)
            : base()
        {
            this.DataContext = this;
            InitializeComponent();
            this.scriptEngine = scriptEngine;
            this.pageCount = pageCount;
            this.curPage = 0;
            this.ButtonBack.IsEnabled = false;
            this.ButtonNext.IsEnabled = pageCount > 1;
        }

        public Grid PageArea { get { return this.pageArea; } }

        public string WizardTitle
        {
            get
            {
                return wizardTitle;
            }

            set
            {
                wizardTitle = value;
            }
        }

        #region routed event handler
        private void RoutedCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ApplicationCommandManager.InvokeRoutedCommand(sender, e);
        }
        #endregion
        #region methods
        /// <summary>
        /// With pageCount 3, Next from page 1 moves to page 2, disables Next and enables Back. From
        /// page 2 it stays on page 2 but still runs setPage(2,2).
        /// </summary>
        public void Next()
        {
            int lastPage = this.curPage;
            this.curPage = Math.Min(this.curPage + 1, this.pageCount - 1);
            if (curPage >= this.pageCount - 1)
                this.ButtonNext.IsEnabled = false;
            else
                this.ButtonNext.IsEnabled = true;

            if (curPage > 0)
                this.ButtonBack.IsEnabled = true;

            else
                this.ButtonBack.IsEnabled = false;
            SetPage(curPage, lastPage);

        }

        /// <summary>
        /// Back from page 0 stays on page 0 and still runs setPage(0,0), so the script receives
        /// repeated calls for the same page.
        /// </summary>
        public void Back()
        {
            int lastPage = this.curPage;
            this.curPage = Math.Max(this.curPage - 1, 0);
            if (curPage <= 0)
                this.ButtonBack.IsEnabled = false;
            else
                this.ButtonBack.IsEnabled = true;

            if (curPage < this.pageCount - 1)
                this.ButtonNext.IsEnabled = true;
            else
                this.ButtonNext.IsEnabled = false;

            SetPage(curPage, lastPage);

        }


        #endregion
        #region python interface
        public void CallPythonFromWizard()
        {
            Execute("CallPythonFromWizard()");
        }
        #endregion

        /// <summary>
        /// The first page is drawn only once the window has loaded, as setPage(0,0), with 0 also
        /// given as the previous page.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SetPage(0, 0);
        }
        /// <summary>
        /// Each statement runs in the runtime's Globals scope, so it sees and can change names
        /// shared with other scripts run there. Script errors reach the caller.
        /// </summary>
        private void Execute(string stmt)
        {
            ScriptSource source = this.scriptEngine.CreateScriptSourceFromString(stmt);
            source.Execute(this.scriptEngine.Runtime.Globals);
        }

        /// <summary>
        /// The statement is built from curPage and lastPage; moving from page 1 to page 2 runs
        /// setPage(2,1).
        /// </summary>
        private void SetPage(int index, int lastPage)
        {
            string stmt = string.Format("setPage({0},{1})", this.curPage, lastPage);
            Execute(stmt);
        }
    }

}
