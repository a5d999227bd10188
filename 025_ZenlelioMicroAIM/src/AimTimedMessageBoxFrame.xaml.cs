/*
 * Shows a short-lived notification window that pins itself to the bottom-right corner of its owner
 * and then closes on its own. Show hooks the owner's move and resize events so the box follows the
 * owner, and the Closed handler unhooks them. OpenMessageBox chains three storyboards through
 * their Completed events: fade in, hold, fade out, then Close.
 */
namespace Zenlelio.Micro.AIM
{
  using System;
  using System.Windows;
  using System.Windows.Media.Animation;

  /// <summary>
  /// Interaction logic for AimTimedMessageBoxFrame.xaml
  /// </summary>
  public partial class AimTimedMessageBoxFrame : Window
  {
    public AimTimedMessageBoxFrame()
    {
      this.InitializeComponent();
    }

    /// <summary>
    /// Declared with new, so it hides Window.Show, and only calls made through this type run this
    /// wiring. Owner must be set first, because every step here uses it.
    /// </summary>
    public new void Show()
    {
      this.Loaded += new RoutedEventHandler(this.AimTimedMessageBoxFrame_Loaded);
      // Removing with newly created delegates works because delegate equality compares target and
      // method, so they match the ones added below.
      this.Closed += new EventHandler((sender, e) =>
      {
        this.Owner.SizeChanged -= new SizeChangedEventHandler(this.Owner_SizeChanged);
        this.Owner.LocationChanged -= new EventHandler(this.Owner_LocationChanged);
      });
      this.Owner.SizeChanged += new SizeChangedEventHandler(this.Owner_SizeChanged);
      this.Owner.LocationChanged += new EventHandler(this.Owner_LocationChanged);      
      // Aligning before base.Show sets the first position, but ActualWidth and ActualHeight can
      // still be zero before layout, so the Loaded handler aligns again.
      this.AllignMessageBox();
      base.Show();      
      this.OpenMessageBox();
    }

    private void AllignMessageBox()
    {
     
      Rect rectOwner = new Rect();
      rectOwner.X = Owner.Left;
      rectOwner.Y = Owner.Top;
      rectOwner.Width = Owner.ActualWidth;
      rectOwner.Height = Owner.ActualHeight;
      // Adjust Rectangle's position to the bottom right of the owner window
      rectOwner.X = rectOwner.X + rectOwner.Width - this.ActualWidth;
      // Example: an owner at Left 100, Top 50, sized 800 by 600, and a box of 300 by 120 give Left
      // 100 + 800 - 300 = 600 and Top 50 + 600 - 120 - 40 = 490.
      rectOwner.Y = rectOwner.Y + rectOwner.Height - this.ActualHeight - 40; // 40px space for windows taskbars

      WindowStartupLocation = WindowStartupLocation.Manual;
      this.Left = rectOwner.Left;
      this.Top = rectOwner.Top;
    }

    private void AimTimedMessageBoxFrame_Loaded(object sender, RoutedEventArgs e)
    {
      AllignMessageBox();
    }

    private void Owner_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      AllignMessageBox();
    }

    private void Owner_LocationChanged(object sender, EventArgs e)
    {
      AllignMessageBox();
    }

    public void OpenMessageBox()
    {

      DoubleAnimation animFadeIn = new DoubleAnimation(this.Opacity, 1, new Duration(new TimeSpan(0, 0, 0, 0, 1000)));
      Storyboard.SetTargetProperty(animFadeIn, new PropertyPath("Opacity"));
      Storyboard storyBoard = new Storyboard();
      storyBoard.Children.Add(animFadeIn);

      // Animating from 1 to 1 changes nothing visible and acts as a 10000 ms timer between the two
      // fades.
      DoubleAnimation animShow = new DoubleAnimation(1, 1, new Duration(new TimeSpan(0, 0, 0, 0, 10000)));
      Storyboard.SetTargetProperty(animShow, new PropertyPath("Opacity"));
      Storyboard storyBoard1 = new Storyboard();
      storyBoard1.Children.Add(animShow);

      DoubleAnimation animFadeOut = new DoubleAnimation(1, this.Opacity, new Duration(new TimeSpan(0, 0, 0, 0, 1000)));
      Storyboard.SetTargetProperty(animFadeOut, new PropertyPath("Opacity"));
      Storyboard storyBoard2 = new Storyboard();
      storyBoard2.Children.Add(animFadeOut);

      storyBoard.Completed += new EventHandler((sender, e) =>
      {
        storyBoard.Children.Clear();
        storyBoard1.Begin(this);
      });

      storyBoard1.Completed += new EventHandler((sender, e) =>
      {
        storyBoard1.Children.Clear();
        storyBoard2.Begin(this);
      });

      storyBoard2.Completed += new EventHandler((sender, e) =>
      {
        storyBoard2.Children.Clear();    
        // Closing ends the sequence. The owner event handlers added in Show are removed when the
        // window closes.
        this.Close();    
      });

      // Only the first stage starts here, and the window closes about 12 seconds later.
      storyBoard.Begin(this);
    }
  
  }
}
