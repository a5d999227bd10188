/*
 * A palette of colours shown as swatches; picking one raises ColorChangedEvent with the brush of
 * that colour. The pick is then cleared, so the same colour can be picked again. The measure
 * feedback view shows it in a popup to recolour a region class.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Zenlelio.Micro.Analyzing.Controls
{
  public class ColorPicker : ListBox
  {
    private static readonly Color[] PaletteColors =
    {
      Colors.Red, Colors.Green, Colors.Blue, Colors.Yellow, Colors.Cyan, Colors.Magenta,
      Colors.Orange, Colors.Purple, Colors.Brown, Colors.Pink, Colors.Lime, Colors.Navy,
      Colors.White, Colors.LightGray, Colors.Gray, Colors.Black,
    };

    public event ColorChangedEventHandler ColorChangedEvent;

    public ColorPicker()
    {
      var swatch = new FrameworkElementFactory(typeof(Rectangle));
      swatch.SetValue(FrameworkElement.WidthProperty, 16.0);
      swatch.SetValue(FrameworkElement.HeightProperty, 16.0);
      swatch.SetValue(Shape.StrokeProperty, Brushes.DarkGray);
      swatch.SetBinding(Shape.FillProperty, new Binding());
      this.ItemTemplate = new DataTemplate { VisualTree = swatch };

      var panel = new FrameworkElementFactory(typeof(UniformGrid));
      panel.SetValue(UniformGrid.ColumnsProperty, 4);
      this.ItemsPanel = new ItemsPanelTemplate(panel);

      foreach (Color color in PaletteColors)
      {
        this.Items.Add(new SolidColorBrush(color));
      }
    }

    protected override void OnSelectionChanged(SelectionChangedEventArgs e)
    {
      base.OnSelectionChanged(e);
      var brush = this.SelectedItem as SolidColorBrush;
      ColorChangedEventHandler handler = this.ColorChangedEvent;
      if (brush != null && handler != null)
      {
        handler(this, new ColorChangedEventArgs(brush));
      }
      if (brush != null)
      {
        this.SelectedIndex = -1;
      }
    }
  }
}
