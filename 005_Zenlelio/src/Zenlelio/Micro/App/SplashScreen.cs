using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace Zenlelio.Micro.App
{
    /// <summary>
    /// Borderless start window with the application's name and version, shown while the
    /// application initializes; CloseSplash closes it once the main window is complete.
    /// </summary>
    public class SplashScreen : Form
    {
        public SplashScreen()
        {
            AssemblyName name = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName();

            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            TopMost = true;
            BackColor = Color.Black;
            ClientSize = new Size(400, 120);

            Label title = new Label();
            title.Dock = DockStyle.Fill;
            title.TextAlign = ContentAlignment.MiddleCenter;
            title.ForeColor = Color.White;
            title.Font = new Font(FontFamily.GenericSansSerif, 16f);
            title.Text = name.Name + Environment.NewLine + name.Version;
            Controls.Add(title);
        }

        public void CloseSplash()
        {
            Close();
        }
    }
}
