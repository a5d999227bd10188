/*
 * Diagnostic form for the shared debugging instance of the low-level protocol client. UpdateUI
 * rebuilds the connection list, fills the labels from the connection in use and switches the
 * controls between connected and disconnected states. The connect and disconnect handlers change
 * the client's state and then call UpdateUI, and the update button calls it on demand, because the
 * window does not follow the client by itself.
 */
using System;
using System.Windows.Forms;
using Zenlelio.Micro.Components.RTServer;
using Zenlelio.Micro.Diagnostics;

namespace ZENService.Resources
{
    internal partial class LLPWindow : Form
    {
        #region Logger

        private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(LLPWindow));

        #endregion Logger

        /// <summary>
        /// The instance is read once when the window is built and never replaced, so every action
        /// here works on that same shared client.
        /// </summary>
        private readonly LowLevelProtocolClient myLowLevelProtocolClient =
            LowLevelProtocolClient.DebuggingInstance;

        private Button buttonConnect;
        private Button buttonDisconnect;
        private Button buttonUpdateUI;
        private GroupBox groupBox1;
        private ComboBox comboBoxSlowConnections;
        private Label labelConnectionInfo;
        private Label label3;
        private Label labelConnectionType;
        private Label label1;
        private Label labelConnectionConnected;
        private Label label4;

        public LLPWindow()
        {
            InitializeComponent();
            // This runs after InitializeComponent because it writes to the controls that method
            // creates.
            UpdateUI();
        }

        private LowLevelProtocolClient MyLowLevelProtocolClient
        {
            get { return myLowLevelProtocolClient; }
        }

        private void UpdateUI()
        {
            var isClientConnected = false;
            if (MyLowLevelProtocolClient != null)
            {
                isClientConnected = MyLowLevelProtocolClient.IsConnected;
                // Redrawing is suspended while the list is cleared and refilled from
                // AvailableSlowConnections.
                comboBoxSlowConnections.BeginUpdate();
                comboBoxSlowConnections.Items.Clear();
                for (var i = 0; i < MyLowLevelProtocolClient.AvailableSlowConnections.Count; i++)
                {
                    comboBoxSlowConnections.Items.Add(MyLowLevelProtocolClient.AvailableSlowConnections[i]);
                }
                // When connected, the connection in use is selected by its name. Otherwise the
                // first available connection, if any, is selected.
                comboBoxSlowConnections.SelectedItem = isClientConnected ?
                    (object)MyLowLevelProtocolClient.UsedSlowConnection.Name :
                    (MyLowLevelProtocolClient.AvailableSlowConnections.Count > 0 ? (object)MyLowLevelProtocolClient.AvailableSlowConnections[0] : null);
                comboBoxSlowConnections.EndUpdate();
                // With no connection in use, the labels keep their previous text, which starts as
                // "unknown".
                if (MyLowLevelProtocolClient.UsedSlowConnection != null)
                {
                    labelConnectionType.Text = MyLowLevelProtocolClient.UsedSlowConnection.ConnectionType.ToString();
                    labelConnectionInfo.Text = MyLowLevelProtocolClient.UsedSlowConnection.Info;
                    labelConnectionConnected.Text = MyLowLevelProtocolClient.UsedSlowConnection.Connected.ToString();
                }
            }
            // Connected means only Disconnect is usable and the list is locked. If the client is
            // null, isClientConnected stays false, so only Connect and the list are enabled.
            buttonConnect.Enabled = !isClientConnected;
            buttonDisconnect.Enabled = isClientConnected;
            comboBoxSlowConnections.Enabled = !isClientConnected;
        }

        private void OnClickedConnectButton(object sender, EventArgs e)
        {
            if (!MyLowLevelProtocolClient.IsConnected)
            {
                // A failed Initialize is only logged. The UpdateUI that follows still shows the
                // client's actual state.
                if (!MyLowLevelProtocolClient.Initialize())
                {
                    Log.Warn("failed to initialize low level protocol client.");
                }
            }
            UpdateUI();
        }

        private void OnClickedDisconnectButton(object sender, EventArgs e)
        {
            MyLowLevelProtocolClient.Uninitialize();
            UpdateUI();
        }

        private void OnClickedUpdateUiButton(object sender, EventArgs e)
        {
            UpdateUI();
        }
    }
}
