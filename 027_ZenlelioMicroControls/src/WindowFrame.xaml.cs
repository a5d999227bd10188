/*
 * Top-level window whose size and position are restored from the application Profile when its
 * native window is created. They are written back to the same Profile when the window closes.
 */
using System;
using System.Windows;
using System.Windows.Input; 

using Zenlelio.Micro.Interface;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.App;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Interaction logic for WindowFrame.xaml
    /// </summary>
    public partial class WindowFrame : Window, IZisUIObject
    {
        /// <summary>
        /// Read once, at construction time.
        /// </summary>
        private Profile profile = ZisApplication.Current.Profile;
        private string key;

        public WindowFrame()
        {
            InitializeComponent();
            Closed += new EventHandler(WindowFrame_Closed);
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // Runs once the native window handle exists, before the window is first shown.
            profile.RestoreWindow(this);
        }

        void WindowFrame_Closed(object sender, EventArgs e)
        {
            profile.StoreWindow(this);
        }

        #region IZisUIObject Members

        /// <summary>
        /// Explicit interface implementation: the key can be read and set only through an
        /// IZisUIObject reference.
        /// </summary>
        string IZisUIObject.Key
        {
            get
            {
                return key;
            }
            set
            {
                key = value;
            }
        }

        #endregion
    }
}
