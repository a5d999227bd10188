namespace Zenlelio.Micro.Controls
{
  using System;
  using System.Collections.Generic;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Controls.Primitives;
  using System.Windows.Media.Animation;
  using System.Windows.Shapes;

  /// <summary>
  /// Provides an extended WPF ProgressBar.
  /// </summary>
  public partial class ExtendedProgressBar : ProgressBar
  {

    #region Dependecy properies

    /// <summary>
    /// Identifies the Text dependency property.
    /// </summary>
    public static readonly DependencyProperty TextProperty =
      DependencyProperty.Register("Text", typeof(string), typeof(ExtendedProgressBar), 
          new UIPropertyMetadata("Progress:", new PropertyChangedCallback(Text_Changed)));

    /// <summary>
    /// Identifies the SubText dependency property.
    /// </summary>
    public static readonly DependencyProperty SubTextProperty =
      DependencyProperty.Register("SubText", typeof(string), typeof(ExtendedProgressBar),
          new UIPropertyMetadata("Subprogress:", new PropertyChangedCallback(Text_Changed)));

    /// <summary>
    /// Identifies the IsSubProgressEnabled dependency property.
    /// </summary>
    public static readonly DependencyProperty IsSubProgressEnabledProperty =
      DependencyProperty.Register("IsSubProgressEnabled", typeof(bool), typeof(ExtendedProgressBar), new UIPropertyMetadata(false));

    #endregion Dependecy properies

    /// <summary>
    /// Identifies the ProgressTextProperty dependency property.
    /// </summary>
    public static readonly DependencyProperty ProgressTextProperty =
      DependencyProperty.Register("ProgressText", typeof(string), typeof(ExtendedProgressBar), new UIPropertyMetadata(""));

    /// <summary>
    /// Identifies the SubProgressTextProperty dependency property.
    /// </summary>
    public static readonly DependencyProperty SubProgressTextProperty =
      DependencyProperty.Register("SubProgressText", typeof(string), typeof(ExtendedProgressBar), new UIPropertyMetadata(""));
    
    /// <summary>
    /// Created in code rather than in the template; OnApplyTemplate places it into
    /// PART_SubProgressBar.
    /// </summary>
    private ProgressBar subProgressBar = new ProgressBar();

    private List<Ellipse> ellipseList = new List<Ellipse>();
    private List<Storyboard> storyboardList = new List<Storyboard>();
   
    /// <summary>
    /// Constructor of ExtendedProgressBar
    /// </summary>
    public ExtendedProgressBar()
    {
      this.InitializeComponent();
      // TryFindResource returns null if the template is missing, which leaves the default
      // ProgressBar template in place.
      this.SubProgressBar.Template = this.TryFindResource("subProgressBarTemplate") as ControlTemplate;
      // The sub bar's value changes must refresh the text and dots just as the main value changes
      // do.
      this.SubProgressBar.ValueChanged += new RoutedPropertyChangedEventHandler<double>(SubProgressBar_ValueChanged);
    }

    private void SubProgressBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
      this.SetProgressText();
    }

    /// <summary>
    /// Method is called whenever the visual tree of the class is completely established.
    /// </summary>
    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();

      // Parts missing from the template are stored as null and skipped in SetProgressText. Running
      // this again replaces the entries of the previous template.
      for (int i = 0; i < this.storyboardList.Count; i++)
      {
        if (this.storyboardList[i] != null)
        {
          this.storyboardList[i].Remove(this.ellipseList[i]);
        }
      }
      this.ellipseList.Clear();
      this.storyboardList.Clear();
      this.ellipseList.Add(this.GetTemplateChild("PART_Ellipse1") as Ellipse);
      this.ellipseList.Add(this.GetTemplateChild("PART_Ellipse2") as Ellipse);
      this.ellipseList.Add(this.GetTemplateChild("PART_Ellipse3") as Ellipse);
      this.ellipseList.Add(this.GetTemplateChild("PART_Ellipse4") as Ellipse);
      this.ellipseList.Add(this.GetTemplateChild("PART_Ellipse5") as Ellipse);
      this.ellipseList.Add(this.GetTemplateChild("PART_Ellipse6") as Ellipse);
      this.ellipseList.Add(this.GetTemplateChild("PART_Ellipse7") as Ellipse);
      this.ellipseList.Add(this.GetTemplateChild("PART_Ellipse8") as Ellipse);

      ContentControl ctrlSubProgressBar = this.GetTemplateChild("PART_SubProgressBar") as ContentControl;
      if (ctrlSubProgressBar != null)
      {
        ctrlSubProgressBar.Content = this.SubProgressBar;
      }

      this.SetProgressText();
    }

    /// <summary>
    /// Method is called whenever the value of the progress has changed.
    /// </summary>
    protected override void OnValueChanged(double oldValue, double newValue)
    {
      base.OnValueChanged(oldValue, newValue);

      this.SetProgressText();
    }

    /// <summary>
    /// Method is called whenever a dependency property has changed.
    /// </summary>
    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
      base.OnPropertyChanged(e);

      // Compared case-insensitively; IsIndeterminate affects both the text suffix and the dot
      // animation.
      if (string.Compare(e.Property.Name, "IsIndeterminate", true) == 0)
      {
        this.SetProgressText();
      }
    }

    /// <summary>
    /// Gets the sub progress bar.
    /// </summary>
    public ProgressBar SubProgressBar
    {
      get { return this.subProgressBar; }
    }

    /// <summary>
    /// Gets or sets the main text of the progress bar.
    /// </summary>
    public string Text
    {
      get { return (string)GetValue(TextProperty); }
      set { SetValue(TextProperty, value); }
    }

    /// <summary>
    /// Gets or sets the sub text of the progress bar.
    /// </summary>
    public string SubText
    {
      get { return (string)GetValue(SubTextProperty); }
      set { SetValue(SubTextProperty, value); }
    }

    /// <summary>
    /// Gets or sets the whether the sub progress bar is enabled.
    /// </summary>
    public bool IsSubProgressEnabled
    {
      get { return (bool)GetValue(IsSubProgressEnabledProperty); }
      set { SetValue(IsSubProgressEnabledProperty, value); }
    }

    /// <summary>
    /// Notifies changes of the text.
    /// </summary>
    private static void Text_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ExtendedProgressBar _this = d as ExtendedProgressBar;
      if (_this == null)
      {
        return;
      }

      _this.SetProgressText();
    }

    internal void SetProgressText()
    {
      // The text is the Text value, with a " ..." suffix while indeterminate.
      string strProgressText = this.Text;
      if (this.IsIndeterminate)
      {
        if (this.Text != "")
        {
          strProgressText += " ...";
        }
      }
      this.SetValue(ProgressTextProperty, strProgressText);

      strProgressText = this.SubText;
      if (this.SubProgressBar.IsIndeterminate)
      {
        strProgressText += " ...";
      }
      this.SetValue(SubProgressTextProperty, strProgressText);

      // Dots animate while there is progress or while indeterminate; otherwise their storyboards
      // are paused.
      if (this.Value > 0 || this.IsIndeterminate)
      {
        TimeSpan aniTime = new TimeSpan(0, 0, 0, 1, 600);
        TimeSpan interval = new TimeSpan(0, 0, 0, 0, 0);
        long milliseconds = 0;
        for (int i = 0; i < this.ellipseList.Count; i++)
        {
          Ellipse ellipse = this.ellipseList[i];
          if (ellipse == null && this.storyboardList.Count <= i)
          {
            this.storyboardList.Add(null);
          }
          if (ellipse != null)
          {
            // A storyboard that already exists is resumed instead of rebuilt. This relies on the
            // storyboard index matching the ellipse index, which null entries for missing
            // ellipses keep aligned.
            if (this.storyboardList.Count > i)
            {
              this.storyboardList[i].Resume(ellipse);
            }
            else
            {
              DoubleAnimation animation = new DoubleAnimation(1, 0, new Duration(aniTime));
              Storyboard.SetTargetProperty(animation, new PropertyPath("Opacity"));
              Storyboard storyboard = new Storyboard();
              storyboardList.Add(storyboard);

              storyboard.Children.Add(animation);
              // Starts are staggered by 200 ms, so eight dots span 0 to 1400 ms, inside the 1.6 s
              // fade, which gives a running-light effect.
              storyboard.BeginTime = interval;
              // Ten frames per second is enough for a slow opacity fade and keeps rendering cost
              // low.
              Timeline.SetDesiredFrameRate(storyboard, 10);
              storyboard.RepeatBehavior = RepeatBehavior.Forever;
              // The true argument makes the storyboard controllable, which Pause and Resume
              // require.
              storyboard.Begin(ellipse, true);

              milliseconds += 200;
              interval = TimeSpan.FromMilliseconds(milliseconds);
            }
          }
        }
        return;
      }
      for (int i = 0; i < this.storyboardList.Count; i++)
      {
        Storyboard storyboard = this.storyboardList[i];
        if (storyboard != null)
        {
          // Uses the same index into ellipseList, so both lists must stay aligned.
          storyboard.Pause(this.ellipseList[i]);
        }
      }
    }
  }
}
