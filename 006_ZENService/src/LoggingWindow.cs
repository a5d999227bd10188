/*
 * Shows service traffic in a read-only monospaced text box. The constructor subscribes to the
 * ServiceManager singleton's request and response events. Each handler turns its event into a
 * string for AddEntry, which stamps it with the time and appends it on the UI thread. Dispose
 * removes both subscriptions, and closing the form reports back to the tray helper passed in.
 */
using System.Windows.Forms;
using Zenlelio.Micro.Hardware;
using Zenlelio.Micro;

namespace ZENService
{
    public class LoggingWindow : Form
    {
        private System.ComponentModel.IContainer components = null;

        private SystemTrayHelper trayIconHelper;

        private TextBox text;

        /// <summary>
        /// Ctor
        /// </summary>
        public LoggingWindow(SystemTrayHelper trayIconHelper)
        {
            InitializeComponent();
            this.trayIconHelper = trayIconHelper;
            this.FormClosed += LoggingWindow_FormClosed;

            // subscribe to events so that we can log these events.
            ServiceManager.Instance.ServiceResponseAvailable += Instance_ServiceResponseAvailable;
            ServiceManager.Instance.SerializedServiceRequestAvailable += Instance_SerializedServiceRequestAvailable;
        }

        /// <summary>
        /// Unsubscribes from the service events and releases the components.
        /// </summary>
        /// <param name="disposing">if true the components are disposed.</param>
        protected override void Dispose(bool disposing)
        {
            // unsubscribe from everything we subscribed to avoid crash when we close this log window
            ServiceManager.Instance.ServiceResponseAvailable -= Instance_ServiceResponseAvailable;
            // Both subscriptions are removed whatever the disposing flag is, so the singleton
            // stops calling into this form however it is disposed.
            ServiceManager.Instance.SerializedServiceRequestAvailable -= Instance_SerializedServiceRequestAvailable;

            // remove from container
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        ///  Initializes all component items.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();

            // setup multi text TextBox and configure for read only.
            text = new TextBox();
            text.Multiline = true;
            text.ScrollBars = ScrollBars.Both;
            text.ReadOnly = true;
            text.AcceptsReturn = true;
            text.WordWrap = false;
            text.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 8.0f);
            text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            text.Left = 5;
            text.Top = 5;
            text.Width = Width - 25;
            text.Height = Height - 50;
            this.Controls.Add(text);

            this.Text = "Traffic Logging";
            this.Width = 800;
            this.Height = 600;

            // context menu allowing copy to clip board and clear the log
            ContextMenu cm = new ContextMenu();
            MenuItem copyMenu = new MenuItem();
            MenuItem selectAllMenu = new MenuItem();
            MenuItem lineSeperate1 = new MenuItem();
            MenuItem clearMenu = new MenuItem();
            cm.MenuItems.AddRange(new MenuItem[] { copyMenu, selectAllMenu, lineSeperate1, clearMenu });

            copyMenu.Index = 0;
            copyMenu.Text = "Copy";
            copyMenu.Visible = true;
            copyMenu.Click += CopyMenu_Click;

            selectAllMenu.Index = 1;
            selectAllMenu.Text = "Select All";
            selectAllMenu.Visible = true;
            selectAllMenu.Click += SelectAllMenu_Click;

            lineSeperate1.Index = 2;
            lineSeperate1.Text = "-";

            clearMenu.Index = 3;
            clearMenu.Text = "Clear";
            clearMenu.Visible = true;
            clearMenu.Click += ClearMenu_Click;

            text.ContextMenu = cm;

        }

        /// <summary>
        /// Thread safe add entry to log
        /// </summary>
        /// <param name="text">string to entry</param>
        private void AddEntry(string text)
        {
            // Any exception, such as Invoke failing once the window's handle is gone, is
            // discarded, so logging never throws back into the code raising the service event.
            try
            {
                // Each entry is a line break, the time, the text and a closing line break; at
                // 14:05:09.123 the time prints as 14:5:9.123, without zero padding.
                string requestText = string.Format("\r\n{0}\r\n{1}\r\n",
                    System.DateTime.Now.ToString("%H:%m:%s.fff"),
                    text);

                // Invoke runs the append on the text box's thread and blocks the raising thread
                // until it finishes, so the control is never touched from a worker thread.
                this.text.Invoke(new System.Threading.ThreadStart(() =>
                  {
                      this.text.AppendText(requestText);
                      // AppendText leaves the caret at the end, so this keeps the newest entry in
                      // view.
                      this.text.ScrollToCaret();
                  }));
            }
            catch (System.Exception)
            {
            }
        }


        private void LoggingWindow_FormClosed(object sender, FormClosedEventArgs e)
        {
            trayIconHelper.ClosedLoggingWindow();
        }

        /// <summary>
        /// Called when a ServiceResponse is available.
        /// </summary>
        private void Instance_ServiceResponseAvailable(object sender, Zenlelio.Micro.Devices.ServiceResponseAvailableEventArgs e)
        {
            // Responses are turned into XML text here, while requests already arrive as serialized
            // strings; both go into the same log.
            AddEntry(e.Response.GetXmlString("ServiceResponse"));
        }

        /// <summary>
        /// Called when a Request has been serialized and is about to be sent.
        /// </summary>
        private void Instance_SerializedServiceRequestAvailable(object sender, Zenlelio.Micro.Devices.SerializedServiceRequestAvailableEventArgs e)
        {
            AddEntry(e.Request);
        }

        private void CopyMenu_Click(object sender, System.EventArgs e)
        {
            text.Copy();
        }

        private void SelectAllMenu_Click(object sender, System.EventArgs e)
        {
            text.SelectAll();
        }

        private void ClearMenu_Click(object sender, System.EventArgs e)
        {
            // Only the display is emptied; the subscriptions stay, so new traffic keeps appending.
            text.Clear();
        }
    }
}
