/*
 * Maintains one colour in two synchronised forms: the Red/Green/Blue dependency properties and the
 * Color dependency property. A change to either side is mirrored to the other in
 * OnPropertyChanged, guarded by a re-entry flag. ColorBitmap holds a 200×150 rendered
 * saturation/brightness field for the current hue. Clicking that bitmap samples a pixel into
 * Color. Clicking a palette swatch first rebuilds the field around the swatch's hue and then
 * selects the swatch colour.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Zenlelio.Micro.CoreControls;

namespace CyriTix.Controls
{
	public partial class ColorSelectorControl : ExtendedUserControl
	{
		/// <summary>
		/// True while one side of the RGB/Color pair is being pushed into the other, so that the
		/// writes this causes do not echo back.
		/// </summary>
		private bool lockUpdate;

		public int Red
		{
			get { return (int)GetValue( RedProperty ); }
			set { SetValue( RedProperty, value ); }
		}

		public int Green
		{
			get { return (int)GetValue( GreenProperty ); }
			set { SetValue( GreenProperty, value ); }
		}

		public int Blue
		{
			get { return (int)GetValue( BlueProperty ); }
			set { SetValue( BlueProperty, value ); }
		}

		public BitmapSource ColorBitmap
		{
			get { return (BitmapSource)GetValue( ColorBitmapProperty ); }
			set { SetValue( ColorBitmapProperty, value ); }
		}

		public double ColorValue
		{
			get { return (double)GetValue( ColorValueProperty ); }
			set { SetValue( ColorValueProperty, value ); }
		}

		public Color Color
		{
			get { return (Color)GetValue( ColorProperty ); }
			set { SetValue( ColorProperty, value ); }
		}

		/// <summary>
		/// The defaults (255, 0, 0) agree with Color's default Colors.Red and with the bitmap the
		/// constructor builds, so the control starts consistent.
		/// </summary>
		public static readonly DependencyProperty RedProperty = DependencyProperty.Register( "Red", typeof( int ), typeof( ColorSelectorControl ), new UIPropertyMetadata( 255 ) );
		public static readonly DependencyProperty GreenProperty = DependencyProperty.Register( "Green", typeof( int ), typeof( ColorSelectorControl ), new UIPropertyMetadata( 0 ) );
		public static readonly DependencyProperty BlueProperty = DependencyProperty.Register( "Blue", typeof( int ), typeof( ColorSelectorControl ), new UIPropertyMetadata( 0 ) );
		public static readonly DependencyProperty ColorBitmapProperty = DependencyProperty.Register( "ColorBitmap", typeof( BitmapSource ), typeof( ColorSelectorControl ), new UIPropertyMetadata( null ) );

		public static readonly DependencyProperty ColorValueProperty = DependencyProperty.Register( "ColorValue", typeof( double ), typeof( ColorSelectorControl ), new UIPropertyMetadata( 0.5 ) );
		public static readonly DependencyProperty ColorProperty = DependencyProperty.Register( "Color", typeof( Color ), typeof( ColorSelectorControl ), new UIPropertyMetadata( Colors.Red ) );

		public ColorSelectorControl()
		{
			InitializeComponent();
			UpdateColorBitmap( 255, 0, 0 );
		}

		/// <summary>
		/// The lock matters most for the Color-to-RGB path. Take a change from red to blue. Without
		/// the lock, setting Red to 0 would call UpdateColor with the old Green and Blue, giving
		/// black (0, 0, 0). That in turn would rewrite Red, Green and Blue before Blue ever reached
		/// 255. With the lock, the three writes land silently and Color stays blue.
		/// </summary>
		protected override void OnPropertyChanged( DependencyPropertyChangedEventArgs e )
		{
			base.OnPropertyChanged( e );

			switch( e.Property.Name )
			{
				case "Red":
				case "Green":
				case "Blue":
					if (lockUpdate) break;
					this.lockUpdate = true;
					this.UpdateColor();
					this.lockUpdate = false;
					break;

				case "Color":
					if (!lockUpdate)
					{ 
						this.lockUpdate = true;
						this.Red = this.Color.R;
						this.Green = this.Color.G;
						this.Blue = this.Color.B;
						this.lockUpdate = false;
					}
					break;
			}
		}

		/// <summary>
		/// Layers two gradients in the same area. The bottom one runs from white on the left to the
		/// given colour on the right. The top one runs from transparent at the top to opaque black
		/// at the bottom. So x controls saturation and y darkens toward black, for example
		/// top-right is the pure colour and the whole bottom row is black.
		/// </summary>
		private void UpdateColorBitmap( int red, int green, int blue )
		{
			LinearGradientBrush HS = new LinearGradientBrush();
			HS.StartPoint = new Point( 0, 0.5 );
			HS.EndPoint = new Point( 1, 0.5 );
			HS.GradientStops.Add( new GradientStop( Colors.White, 0f ) );
			HS.GradientStops.Add( new GradientStop( Color.FromRgb( (byte)red, (byte)green, (byte)blue ), 1 ) );
			HS.Freeze();

			LinearGradientBrush VS = new LinearGradientBrush();
			VS.StartPoint = new Point( 0.5, 0 );
			VS.EndPoint = new Point( 0.5, 1 );
			VS.GradientStops.Add( new GradientStop( Color.FromArgb( 0, 255, 255, 255 ), 0f ) );
			VS.GradientStops.Add( new GradientStop( Color.FromArgb( 255, 0, 0, 0 ), 1 ) );
			VS.Freeze();

			Grid gr = new Grid();
			gr.Uid = "ColorSelector_Grid_Uid";
			gr.Width = 200;
			gr.Height = 150;
			Rectangle r1 = new Rectangle();
			r1.Width = 200;
			r1.Height = 150;
			r1.Fill = HS;
			gr.Children.Add( r1 );
			Rectangle r2 = new Rectangle();
			r2.Width = 200;
			r2.Height = 150;
			r2.Fill = VS;
			gr.Children.Add( r2 );
			// Pbgra32 stores each pixel as blue, green, red, alpha bytes. The white-to-colour
			// layer is opaque, so every rendered pixel has alpha 255 and its premultiplied bytes
			// equal the plain colour.
			RenderTargetBitmap bmp = new RenderTargetBitmap( 200, 150, 96, 96, PixelFormats.Pbgra32 );
			gr.Measure( new Size( 200, 150 ) );
			gr.Arrange( new Rect( 0, 0, 200, 150 ) );
			bmp.Render( gr );
            byte[] r = new byte[5000];
            bmp.CopyPixels(new Int32Rect(0, 0, 100, 10), r, 400, 0);
			// Freezing makes the bitmap read-only and lets it be shared with bindings without
			// further change notifications.
			bmp.Freeze();

			this.ColorBitmap = bmp;
		}

		private void UpdateColor()
		{
			this.Color = Color.FromRgb( (byte)this.Red, (byte)this.Green, (byte)this.Blue );
		}

		/// <summary>
		/// Maps the click from the Image's displayed size back to bitmap pixels. If the image is
		/// shown at 400×300, the scale is 2 on both axes, and a click at (100, 60) reads pixel (50,
		/// 30). Clicks outside the pixel range are ignored.
		/// </summary>
		private void MouseDownColorBitmap( object sender, MouseButtonEventArgs e )
		{
			Image img = sender as Image;
			if( img != null && this.ColorBitmap != null )
			{
				double scaleX = img.ActualWidth / this.ColorBitmap.PixelWidth;
				double scaleY = img.ActualHeight / this.ColorBitmap.PixelHeight;
				Point p = Mouse.GetPosition( img );
				p = new Point( p.X / scaleX, p.Y / scaleY );
				if( p.X >= 0 && p.X < this.ColorBitmap.PixelWidth && p.Y >= 0 && p.Y < this.ColorBitmap.PixelHeight )
				{
					byte[] pixels = new byte[4];
					this.ColorBitmap.CopyPixels( new Int32Rect( (int)p.X, (int)p.Y, 1, 1 ), pixels, 4, 0 );
					// The bytes are reordered from B, G, R in the buffer to FromRgb's R, G, B
					// order. Alpha is dropped because it is always 255.
					this.Color = Color.FromRgb( pixels[2], pixels[1], pixels[0] );
				}
			}
		}

		private void MouseMoveColorBitmap( object sender, MouseEventArgs e )
		{

		}

		/// <summary>
		/// Only swatches filled with a SolidColorBrush respond. The gradient is rebuilt before
		/// Color is set, so the field always shows the hue of the chosen swatch.
		/// </summary>
		private void MouseDownTable( object sender, MouseButtonEventArgs e )
		{
			Rectangle rect = sender as Rectangle;
			if( rect != null )
			{
				SolidColorBrush brush = rect.Fill as SolidColorBrush;
				if( brush != null )
				{
					this.UpdateColorBitmap( brush.Color.R, brush.Color.G, brush.Color.B );
					this.Color = Color.FromRgb( brush.Color.R, brush.Color.G, brush.Color.B );
				}
			}
		}
	}
}
