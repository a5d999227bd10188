/*
 * Backs a theme resource dictionary whose window-template buttons close, maximize or restore, and
 * minimize the window. Its title text toggles maximize on a double click and otherwise starts a
 * native drag-move of the borderless window. The first dictionary built becomes the shared
 * instance, and Instance creates one on demand if none exists. Each handler finds its window as
 * the sender's TemplatedParent, so each control must sit directly in a Window's template.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Resources;
using System.Windows.Input;
using System.Windows.Interop;
using System.Runtime.InteropServices;


namespace Zenlelio.Micro.Resources.Themes
{
  public partial class ObbevikTheme : ResourceDictionary
  {
    private static ResourceDictionary sharedInstance;

    public ObbevikTheme()
    {
      InitializeComponent();
      if (sharedInstance == null)
      {
        sharedInstance = this;
      }
    }

    /// <summary>
    /// Later constructions do not replace the first instance, so Instance keeps returning whichever
    /// one was built first.
    /// </summary>
    public static ResourceDictionary Instance
    {
      get
      {
        if (sharedInstance == null)
        {
          sharedInstance = new ObbevikTheme();
        }
        return sharedInstance;
      }
    }

    //Window Control Button
    private void CloseWindow(object sender, RoutedEventArgs e)
    {
      Button btn = sender as Button;
      Window window = btn.TemplatedParent as Window;
      window.Close();
    }

    private void MaximizeWindow(object sender, RoutedEventArgs e)
    {
      Button btn = sender as Button;
      Window window = btn.TemplatedParent as Window;

      if (window.WindowState == WindowState.Normal)
      {
        window.WindowState = WindowState.Maximized;
      }
      else
      {
        window.WindowState = WindowState.Normal;
      }
    }

    private void MinimizeWindow(object sender, RoutedEventArgs e)
    {
      Button btn = sender as Button;
      Window window = btn.TemplatedParent as Window;
      window.WindowState = WindowState.Minimized;
    }


    //Moving the Borderless Window
    [DllImport("user32.dll")]
    static extern bool ReleaseCapture();

    [DllImport("user32.dll")]
    static extern IntPtr SendMessage(IntPtr hWnd, UInt32 Msg, IntPtr wParam, IntPtr lParam);

    const int WM_NCLBUTTONDOWN = 0xA1;
    const int HTCAPTION = 0x2;

    void MouseDown(object sender, MouseButtonEventArgs e)
    {
      TextBlock tb = sender as TextBlock;
      Window window = tb.TemplatedParent as Window;

      if (e.ClickCount == 2)
      {
        if (window.WindowState == WindowState.Normal)
        {
          window.WindowState = WindowState.Maximized;
        }
        else
        {
          window.WindowState = WindowState.Normal;
        }

        return;
      }

      WindowInteropHelper helper = new WindowInteropHelper(window);
      IntPtr hwnd = helper.Handle;

      // This drops the capture that the press took, then sends the window a left-button press in
      // the caption area, so Windows runs its own move loop and the window follows the pointer.
      ReleaseCapture();
      SendMessage(hwnd, WM_NCLBUTTONDOWN, (IntPtr)HTCAPTION, (IntPtr)0);


    }
  }
}
