namespace Zenlelio.Micro.Win32
{
    using System;
    using System.Windows;
    using System.Windows.Interop;

    /// <summary>
    /// Lets the user choose a folder, in the manner of the WPF file dialogs: ShowDialog returns true
    /// when a folder was chosen (then in <see cref="SelectedPath"/>), false when the user cancelled.
    /// </summary>
    public class FolderBrowserDialog
    {
        public FolderBrowserDialog()
        {
            this.ShowNewFolderButton = true;
        }

        /// <summary>
        /// Gets or sets the folder shown first, and after the dialog the folder chosen.
        /// </summary>
        public string SelectedPath { get; set; }

        /// <summary>
        /// Gets or sets the text shown above the folder tree.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets whether the user may create a new folder.
        /// </summary>
        public bool ShowNewFolderButton { get; set; }

        public bool? ShowDialog()
        {
            return this.ShowDialog(null);
        }

        /// <summary>
        /// Shows the dialog in front of <paramref name="owner"/>.
        /// </summary>
        public bool? ShowDialog(Window owner)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                dialog.SelectedPath = this.SelectedPath ?? string.Empty;
                dialog.Description = this.Description ?? string.Empty;
                dialog.ShowNewFolderButton = this.ShowNewFolderButton;

                IntPtr handle = owner == null ? IntPtr.Zero : new WindowInteropHelper(owner).Handle;
                System.Windows.Forms.DialogResult result = handle == IntPtr.Zero
                    ? dialog.ShowDialog()
                    : dialog.ShowDialog(new OwnerWindow(handle));
                if (result != System.Windows.Forms.DialogResult.OK)
                {
                    return false;
                }

                this.SelectedPath = dialog.SelectedPath;
                return true;
            }
        }

        /// <summary>
        /// Shows the dialog in front of <paramref name="owner"/>; the same as <see cref="ShowDialog(Window)"/>.
        /// </summary>
        public bool? OpenFolderDialog(Window owner)
        {
            return this.ShowDialog(owner);
        }

        private sealed class OwnerWindow : System.Windows.Forms.IWin32Window
        {
            public OwnerWindow(IntPtr handle)
            {
                this.Handle = handle;
            }

            public IntPtr Handle { get; private set; }
        }
    }
}
