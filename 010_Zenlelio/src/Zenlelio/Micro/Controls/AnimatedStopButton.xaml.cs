/*
 * Switches the button's content between a start design and a stop design, both looked up in
 * resources by key, according to IsStarted. A diagonally hatched tile brush is built in code
 * before InitializeComponent and added to the button's resources. Once the button has loaded, that
 * brush is also exposed through StopImageBrush. Content is set when the button loads and again on
 * every change of IsStarted.
 */
#region References

using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Zenlelio.Micro.Resources;

#endregion //References

namespace Zenlelio.Micro.Controls
{
  /// <summary>
  /// A button with a start icon and animated stop icon.
  /// If the value of <see cref="IsStartedProperty"/> is set to true the start icon
  /// will be switched to the animated stop icon.
  /// </summary>
  public partial class AnimatedStopButton : Button
  {
    #region Attributes

    /// <summary>
    /// Built once by CreateHatching and frozen, so it cannot change afterwards.
    /// </summary>
    private ImageBrush imageBrush;
    
    #endregion

    #region Dependency Properties

    public static readonly DependencyProperty StartIconProperty =
        DependencyProperty.Register("StartIcon", typeof(UIElement),
                                    typeof(AnimatedStopButton));

    public static readonly DependencyProperty StopImageBrushProperty =
      DependencyProperty.Register("StopImageBrush", typeof(ImageBrush),
                                  typeof(AnimatedStopButton));

    public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register("Text", typeof(string),
                                    typeof(AnimatedStopButton), 
                                    new PropertyMetadata(null));

    /// <summary>
    /// The default is false, and the callback runs only when the value actually changes.
    /// </summary>
    public static readonly DependencyProperty IsStartedProperty =
        DependencyProperty.Register("IsStarted", typeof(bool),
                                    typeof(AnimatedStopButton), 
                                    new PropertyMetadata(IsStarted_Changed));

    public static readonly DependencyProperty AdditionalRightContentProperty =
        DependencyProperty.Register("AdditionalRightContent", typeof(UIElement),
                                    typeof(AnimatedStopButton));

    public static readonly DependencyProperty AdditionalLeftContentProperty =
        DependencyProperty.Register("AdditionalLeftContent", typeof(UIElement),
                                    typeof(AnimatedStopButton));

    #endregion //Dependency Propoerties

    #region Constructor

    public AnimatedStopButton()
    {
      CreateHatching();
      InitializeComponent();
      this.Loaded += new RoutedEventHandler(OnLoaded);
    }

    #endregion //Constructor

    #region Properties

    //Gets or sets the text content on the button
    public string Text
    {
      get { return this.GetValue(AnimatedStopButton.TextProperty) as string; }
      set { this.SetValue(AnimatedStopButton.TextProperty, value); }
    }

    //Gets or sets the icon content show if the button is not started
    public UIElement StartIcon
    {
      get { return this.GetValue(AnimatedStopButton.StartIconProperty) as UIElement; }
      set { this.SetValue(AnimatedStopButton.StartIconProperty, value); }
    }

    /// <summary>
    /// Gets or sets the image brush for rendering of the running state. 
    /// </summary>
    public ImageBrush StopImageBrush
    {
      get { return this.GetValue(AnimatedStopButton.StopImageBrushProperty) as ImageBrush; }
      set { this.SetValue(AnimatedStopButton.StopImageBrushProperty, value); }
    }


    //Gets or sets whether the button is started or not 
    public bool IsStarted
    {
      get { return (bool)this.GetValue(AnimatedStopButton.IsStartedProperty); }
      set { this.SetValue(AnimatedStopButton.IsStartedProperty, value); }
    }

    //Gets or sets an additional content shown on the right side of the
    //button
    public UIElement AdditionalRightContent
    {
      get { return this.GetValue(AnimatedStopButton.AdditionalRightContentProperty) as UIElement; }
      set { this.SetValue(AnimatedStopButton.AdditionalRightContentProperty, value); }
    }

    //Gets or sets an additional content shown on the left side of the button
    public UIElement AdditionalLeftContent
    {
      get { return this.GetValue(AnimatedStopButton.AdditionalLeftContentProperty) as UIElement; }
      set { this.SetValue(AnimatedStopButton.AdditionalLeftContentProperty, value); }
    }

    #endregion //Properties

    #region Private Methods

    private static void IsStarted_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      AnimatedStopButton button = d as AnimatedStopButton;

      //Change the content because the value of the IsStarted 
      //dependency property changed
      button.UpdateContent();
    }

    /// <summary>
    /// Needed because IsStarted_Changed never fires for a button left at false, so the start design
    /// would otherwise never be set. If either design resource is missing or is not a Border, the
    /// as cast gives null and the button shows no content. StopImageBrush stays null until this
    /// runs.
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      UpdateContent();
      
      //Assign the hatching animated animation background
      this.StopImageBrush = this.imageBrush;
    }

    /// <summary>
    /// Updates the content of the button.
    /// </summary>
    private void UpdateContent()
    {
      //Check if the button is started
      if (IsStarted == true)
      {
        //Use the stop icon
        this.Content = this.TryFindResource("stopButtonDesign") as Border;
      }
      else
      {
        //Use the start icon
        this.Content = this.TryFindResource("startButtonDesign") as Border;
      }
    }

    /// <summary>
    /// Runs before InitializeComponent, so the brush is already under its resource key when the
    /// XAML is applied. The null check stops it from being added twice, since adding an existing
    /// key throws.
    /// </summary>
    private void CreateHatching()
    {
      if (this.imageBrush == null)
      {
        //Use a 32-bit RGBA pixelformat to handle alpha values correctly
        PixelFormat format = PixelFormats.Bgra32;

        //Create the source colors
        Color baseColor = Color.FromArgb(0xff, 115, 63, 78);

        //Create the bitmap data
        int imageWidth = 12;
        int imageHeight = 12;
        // Four bytes per pixel give a 48-byte stride, and 12 rows give 576 bytes.
        int stride = imageWidth * 4;
        byte[] data = new byte[stride * imageHeight];

        int arrayPos = 0;

        int whitePixelSpace = 3;
        int rowMod = 0;

        //Iterate the rows
        for (int i = 0; i < imageHeight; i++)
        {
          // Each row begins its cycle at i % 4, which shifts the pattern one pixel per row and
          // forms diagonal stripes.
          rowMod = 0;
          rowMod += i % (whitePixelSpace +1);

          //Iterate the pixels of the row
          for (int j = 0; j < imageWidth; j++)
          {

            // rowMod cycles through 0, 1, 2 and 3. Values 0 and 1 give transparent pixels, 2 and 3
            // give base-colour pixels, and 3 resets to 0. Row 0 reads T T C C, row 1 reads T C C T
            // and row 3 reads C T T C. Because 12 is a multiple of 4, the stripes line up across
            // tile edges in both directions.
            if (rowMod == whitePixelSpace)
            {
              // The bytes are written in B, G, R, A order to match Bgra32.
              data[arrayPos] = baseColor.B;
              data[arrayPos + 1] = baseColor.G;
              data[arrayPos + 2] = baseColor.R;
              data[arrayPos + 3] = baseColor.A;
              rowMod = 0;
            }
            else if (rowMod == (whitePixelSpace-1))
            {
              data[arrayPos] = baseColor.B;
              data[arrayPos + 1] = baseColor.G;
              data[arrayPos + 2] = baseColor.R;
              data[arrayPos + 3] = baseColor.A;
              rowMod++;
            }
            else
            {
              // All-zero bytes give a fully transparent pixel.
              data[arrayPos] = 0;
              data[arrayPos + 1] = 0;
              data[arrayPos + 2] = 0;
              data[arrayPos + 3] = 0;
              rowMod++;
            }

            

            //Next pixel
            arrayPos += 4;
          }
        }

        //Create the bitmapSource from the source array
        BitmapSource bitmapSource = BitmapSource.Create(imageWidth, imageHeight,
                                                        96.0, 96.0, format, null,
                                                        data, stride);

        //Assign the image to an image brush and set the tile mode to repeat
        this.imageBrush = new ImageBrush(bitmapSource);
        // The brush repeats the tile through an absolute 12 by 12 viewport with no stretching, so
        // the stripe spacing stays the same whatever size the area is.
        this.imageBrush.TileMode = TileMode.Tile;
        this.imageBrush.Stretch = Stretch.None;
        this.imageBrush.Viewport = new Rect(0, 0, imageWidth, imageHeight);
        this.imageBrush.ViewportUnits = BrushMappingMode.Absolute;

        //Freeze the brush
        if (this.imageBrush.CanFreeze) this.imageBrush.Freeze();

        //Assign the ressource
        this.Resources.Add("animationStopButtonHatchingBrush", imageBrush);
      }
    }

    #endregion //Private Methods

  }//End of class AnimatedStopButton
}
