/*
 * Wraps ZenWindow in one-call dialogs for scripts. Each method builds a fresh window, calls an
 * Initialize overload, sets which buttons appear, adds one control and then calls Show. The input
 * dialogs register their control under the key "Value", read the same key back from the result of
 * Show, and return null when that key is absent. Every method keeps the order initialize,
 * configure, add, show, because the result can only be read after Show returns.
 */
namespace Zenlelio.Micro.Scripting.Core {
	using System;
	using System.Runtime.InteropServices;
	using System.Windows.Interop;

    public class ZenWindows : StandardOleMarshalObject {
        public ZenWindow CreateWindow() {
            var window = new ZenWindow();
            window.Initialize();
            return window;
        }

        public ZenWindow CreateWindow(string title) {
            var window = new ZenWindow();
            window.Initialize(title);
            return window;
        }

        public ZenWindow CreateWindow(string title, double width, double height) {
            var window = new ZenWindow();
            window.Initialize(title, width, height);
            return window;
        }

        #region Show
        /// <summary>
        /// Shows the text with only an OK button. The result of Show is ignored, so nothing is
        /// returned to the script.
        /// </summary>
        public void Show(string value) {
            var window = new ZenWindow();
            window.Initialize();
            window.HasCancelButton = false;
            window.HasOkButton = true;
            window.AddTextBlock(value);
            window.Show();
        }

        public void Show(double value) { this.Show(value.ToString()); }

        public void Show(int value) { this.Show(value.ToString()); }

        public void Show(bool value) { this.Show(value.ToString()); }

        /// <summary>
        /// Unlike the typed overloads, a null object shows no window at all.
        /// </summary>
        public void Show (object value) {
            if (value == null) return;
            this.Show(value.ToString());
        }
        #endregion

        /// <summary>
        /// The key passed to AddTextBox must match the key checked in the result. Renaming one
        /// without the other makes every call return null.
        /// </summary>
        public object ShowTextBox(string labelText, object defaultValue) {
            var window = new ZenWindow();
            window.Initialize();
            window.HasOkButton = true;
            window.HasCancelButton = true;
            window.AddTextBox("Value", labelText, defaultValue);
            var result = window.Show();
            if (result.Contains("Value")){
                return result.GetValue("Value");
            } else {
                return null;
            }
        }

        /// <summary>
        /// ComVisible(false) hides the int and double overloads from COM clients, which see only
        /// the object version.
        /// </summary>
        [ComVisible(false)]
        public int? ShowTextBox(string labelText, int defaultValue) {
            var window = new ZenWindow();
            window.Initialize();
            window.HasOkButton = true;
            window.HasCancelButton = true;
            window.AddTextBox("Value", labelText, defaultValue);
            var result = window.Show();
            if (result.Contains("Value")){
                // The as int? conversion yields null whenever GetValue returns something other
                // than a boxed int, for example a string. A caller then cannot tell that case from
                // a cancelled dialog.
                return result.GetValue("Value") as int?;
            } else {
                return null;
            }
        }

        [ComVisible(false)]
        public double? ShowTextBox(string labelText, double defaultValue) {
            var window = new ZenWindow();
            window.Initialize();
            window.HasOkButton = true;
            window.HasCancelButton = true;
            window.AddTextBox("Value", labelText, defaultValue);
            var result = window.Show();
            if (result.Contains("Value")){
                return result.GetValue("Value") as double?;
            } else {
                return null;
            }
        }


        /// <summary>
        /// defaultIndex selects the entry of list that starts out chosen. The returned object is
        /// whatever ZenWindow stored under "Value" for the user's choice.
        /// </summary>
        public object ShowDropDown (string labelText, object list, int defaultIndex) {
            var window = new ZenWindow();
            window.Initialize();
            window.HasOkButton = true;
            window.HasCancelButton = true;
            window.AddDropDown("Value", labelText, list, defaultIndex);
            var result = window.Show();
            if (result.Contains("Value")){
                return result.GetValue("Value");
            } else {
                return null;
            }

        }


        /// <summary>
        /// Shows the image with only an OK button, and passes showDimension straight through to
        /// AddImage2dView.
        /// </summary>
        public void ShowImage2d(ZenImage image, bool showDimension) {
            var window = new ZenWindow();
            window.Initialize();
            window.HasCancelButton = false;
            window.HasOkButton = true;
            window.AddImage2dView(image, showDimension);
            window.Show();
        }
    }
}
