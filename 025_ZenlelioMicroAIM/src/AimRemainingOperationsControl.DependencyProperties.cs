/*
 * Closes the WindowFrame that hosts this control once its Open property changes to false, while
 * Title is a plain string dependency property. Open starts as true, and its change callback calls
 * UpdateStyle. UpdateStyle does nothing while Open is true; otherwise it searches the visual
 * ancestors for a WindowFrame and closes it.
 */
namespace Zenlelio.Micro.AIM;

using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Utilities;

public partial class AimRemainingOperationsControl : UserControl
{
	public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(AimRemainingOperationsControl), new UIPropertyMetadata());

    /// <summary>
    /// With a default of true, no close can happen until something sets Open to false.
    /// </summary>
    public static readonly DependencyProperty OpenProperty = DependencyProperty.Register("Open", typeof(bool), typeof(AimRemainingOperationsControl), new UIPropertyMetadata(true, StyleChanged));

    public string Title
    {
        get { return (string)GetValue(TitleProperty); }
        set { SetValue(TitleProperty, value); }
    }

    public bool Open
    {
        get { return (bool)GetValue(OpenProperty); }
        set { SetValue(OpenProperty, value); }
    }
    
    public AimRemainingOperationsControl()
    {
        InitializeComponent();
	}

    private static void StyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
    	var control = d as AimRemainingOperationsControl;

        control.UpdateStyle(e.Property.Name);
   	}

    private void UpdateStyle(string a_PropertyName)
	{
		// Setting Open back to true after a close request has no effect here.
		if (Open) {
			return;
		}

        ContentControl root = this;
		if (root == null) {
			return;
		}

        // When no enclosing WindowFrame is found, the method returns and nothing closes.
        var parentFrame = VisualTreeHelperEx.FindVisualParent(root, typeof(Zenlelio.Micro.Controls.WindowFrame));
        if (!(parentFrame is Zenlelio.Micro.Controls.WindowFrame win)) {
			return;
		}
        win.Close();
    }
}
