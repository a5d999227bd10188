/*
 * Lets the user pick a font through a modal dialog and keeps the result in the TypefaceFont
 * dependency property. Button_Click gives the dialog the current font, keeps a copy, and listens
 * to TypefaceFontChanged while the dialog is open, so the property follows each change live. Only
 * an explicit cancel puts the copy back. The handler is removed once ShowDialog returns, so later
 * changes in the dialog no longer reach this control.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Data.GUI.Windows;

namespace Zenlelio.Micro.Data.Controls
{
	/// <summary>
	/// Interaction logic for FontChooserControl.xaml
	/// </summary>
	public partial class FontChooserControl: ExtendedUserControl
	{
		public FontChooserControl()
		{
			InitializeComponent();
		}
		#region Dependency Properties

		public static readonly DependencyProperty TypefaceFontProperty =
			DependencyProperty.Register("TypefaceFont", typeof(TypefaceFont), typeof(FontChooserControl), null);

		public TypefaceFont TypefaceFont
		{
			get { return (TypefaceFont)GetValue(TypefaceFontProperty); }
			set { SetValue(TypefaceFontProperty, value); }
		}

		#endregion

		#region Event Handlers

		private FontChooserDialog fontChooserDialog;
		private TypefaceFont oldTypefaceFont;

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			this.fontChooserDialog = (FontChooserDialog)Micro.Application.WindowManager.GetWindow("FontChooserDialog");
			this.fontChooserDialog.Owner = System.Windows.Application.Current.MainWindow;
			this.fontChooserDialog.TypefaceFont = this.TypefaceFont;

			this.oldTypefaceFont = new TypefaceFont(this.TypefaceFont);

			this.fontChooserDialog.TypefaceFontChanged += new EventHandler(this.FontChooserDialog_TypefaceFontChanged);

			var result = fontChooserDialog.ShowDialog();
			// A false result restores the copy, while a null result keeps the live changes.
			if (!result.HasValue || result.Value == false)
			{
				if (result != null && result == false)
				this.TypefaceFont = new TypefaceFont(this.oldTypefaceFont);
			}

			this.fontChooserDialog.TypefaceFontChanged -= this.FontChooserDialog_TypefaceFontChanged;
		}

		private void FontChooserDialog_TypefaceFontChanged(object sender, EventArgs e)
		{
			// Builds a new TypefaceFont from the dialog's parts instead of sharing the dialog's
			// instance.
			this.TypefaceFont = new TypefaceFont(this.fontChooserDialog.TypefaceFont.Typeface, this.fontChooserDialog.TypefaceFont.FontSize, this.fontChooserDialog.TypefaceFont.Color);
		}

		private void ColorChanged(RoutedPropertyChangedEventArgs<System.Windows.Media.Color> eventArgs)
		{
			// Only a real colour change replaces the font, keeping its typeface and size; the
			// event is marked handled either way.
			if (!Object.Equals(eventArgs.NewValue, eventArgs.OldValue))
			{
				Brush brush = new SolidColorBrush(eventArgs.NewValue);
				this.TypefaceFont = new TypefaceFont(this.TypefaceFont.Typeface, this.TypefaceFont.FontSize, brush);
			}

			eventArgs.Handled = true;
		}

		#endregion
	}
}
