/*
 * Dialog that edits a caller-supplied TypefaceFont object in place: its Typeface and FontSize are
 * rewritten as the user picks a family, size, bold or italic. The size, weight and style are also
 * kept in dependency properties, which the XAML binds to sizeList and to the preview text box.
 * Every change raises TypefaceFontChanged, so listeners see it before OK is pressed. TypefaceFont
 * must be set before the window loads, because the Loaded handler and every change handler read
 * it.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Data.GUI.Windows
{
    /// <summary>
    /// Interaction logic for FontChooserDialog.xaml
    /// </summary>
    [Window("FontChooserDialog", true)]
    public partial class FontChooserDialog : Window
    {
        /// <summary>
        /// Holds the object the dialog edits; the handlers change its Typeface and FontSize members
        /// rather than assigning a new value, so the caller's instance carries each change.
        /// </summary>
        public static readonly DependencyProperty TypefaceFontProperty = DependencyProperty.Register("TypefaceFont",
                                                                                                     typeof (TypefaceFont),
                                                                                                     typeof (FontChooserDialog));

        /// <summary>
        /// Size, weight and style are kept apart from TypefaceFont so the preview text box and
        /// sizeList can bind to them directly.
        /// </summary>
        public static readonly DependencyProperty TypefaceFontSizeProperty = DependencyProperty.Register("TypefaceFontSize",
                                                                                                         typeof (double),
                                                                                                         typeof (FontChooserDialog));

        public static readonly DependencyProperty TypefaceFontWeightProperty = DependencyProperty.Register("TypefaceFontWeight",
                                                                                                         typeof(FontWeight),
                                                                                                         typeof(FontChooserDialog));

        public static readonly DependencyProperty TypefaceFontStyleProperty = DependencyProperty.Register("TypefaceFontStyle",
                                                                                                         typeof(FontStyle),
                                                                                                         typeof(FontChooserDialog));

        /// <summary>
        /// Point sizes offered in sizeList, ascending, from 3 up to 72 with half-point steps
        /// between 6 and 14.
        /// </summary>
        private List<double> commonlyUsedFontSizes = new List<double>() { 3, 4, 5, 6, 6.5, 7, 7.5, 8, 8.5, 9, 9.5, 10, 10.5, 11, 11.5, 12, 12.5, 13, 13.5, 14, 15, 16, 17, 18, 19, 20, 22, 24, 26, 28, 30, 32, 34, 36, 38, 40, 44, 48, 52, 56, 60, 64, 68, 72};

        /// <summary>
        /// Raised after every family, size, bold or italic change, while the dialog is still open.
        /// </summary>
        public event EventHandler TypefaceFontChanged;

        public TypefaceFont TypefaceFont
        {
            get
            {
                return (TypefaceFont)GetValue(TypefaceFontProperty);
            }
            // Weight and style are copied before the value is stored, and the size is read back
            // through the getter after SetValue, so it comes from the new value.
            set
            {
                TypefaceFontWeight = value.Typeface.Weight;
                TypefaceFontStyle = value.Typeface.Style;
                SetValue(TypefaceFontProperty, value);
                TypefaceFontSize = TypefaceFont.FontSize;
            }
        }

        public double TypefaceFontSize
        {
            get
            {
                return (double)GetValue(TypefaceFontSizeProperty);
            }
            set
            {
                SetValue(TypefaceFontSizeProperty, value);
            }
        }

        public FontWeight TypefaceFontWeight
        {
            get
            {
                return (FontWeight)GetValue(TypefaceFontWeightProperty);
            }
            set
            {
                SetValue(TypefaceFontWeightProperty, value);
            }
        }

        public FontStyle TypefaceFontStyle
        {
            get
            {
                return (FontStyle)GetValue(TypefaceFontStyleProperty);
            }
            set
            {
                SetValue(TypefaceFontStyleProperty, value);
            }
        }

        public List<double> CommonlyUsedFontSizes
        {
            get
            {
                return commonlyUsedFontSizes;
            }
            set
            {
                commonlyUsedFontSizes = value;
            }
        }

        public FontChooserDialog()
        {
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        private void OnOKButtonClicked(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// DialogResult stays unset here, so ShowDialog returns false for Cancel.
        /// </summary>
        private void OnCancelButtonClicked(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void TypefaceList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CreateTypefaceFont();
        }

        /// <summary>
        /// TypefaceFontSize already holds the picked entry through the two-way SelectedItem
        /// binding; it is copied into the edited object because the XAML binding does not reach it.
        /// </summary>
        private void TypefaceFontSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TypefaceFont.FontSize = TypefaceFontSize;

            if(TypefaceFontChanged != null)
            {
                TypefaceFontChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// The weight is either Bold or Normal; any other weight in the incoming typeface is
        /// replaced once bold is toggled.
        /// </summary>
        private void FontWeightExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            TypefaceFontWeight = Bold.IsChecked.Value ? FontWeights.Bold : FontWeights.Normal;            
            CreateTypefaceFont();
        }

        private void FontStyleExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            TypefaceFontStyle = Italic.IsChecked.Value ? FontStyles.Italic : FontStyles.Normal;
            
            CreateTypefaceFont();
        }

        /// <summary>
        /// Rebuilds the typeface from the selected family's name and the current style and weight.
        /// Stretch is always set to Normal, so a stretch in the incoming typeface is lost at the
        /// first change.
        /// </summary>
        private void CreateTypefaceFont()        
        {
            TypefaceFont.Typeface = new Typeface(new FontFamily(fontFamilyList.SelectedValue.ToString()),
                TypefaceFontStyle,
                TypefaceFontWeight,
                FontStretches.Normal);

            if(TypefaceFontChanged != null)
            {
                TypefaceFontChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Both toggle commands are reported as always executable, so the bold and italic buttons
        /// stay enabled.
        /// </summary>
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Syncs the toggles with the incoming typeface; only an exact Bold weight or Italic style
        /// checks them, so SemiBold or Oblique leave them unchecked.
        /// </summary>
        private void ThisWindow_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            Italic.IsChecked = TypefaceFont.Typeface.Style == FontStyles.Italic;
            Bold.IsChecked = TypefaceFont.Typeface.Weight == FontWeights.Bold;
        }
    }
}
