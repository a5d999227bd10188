/*
 * Adds DataGrid text columns that check an edit before committing it. ExtendedDataGridTextColumn
 * pushes the edited text to its source itself. This lets a column bind to the whole row item (an
 * empty binding path) and write the new value back into the list at the selected row's index. It
 * also refuses to commit while the editor shows a validation error. DataGridNumericColumn and
 * DataGridUriColumn first parse the text; when parsing or the range check fails, they cancel the
 * edit instead, passing the text obtained by evaluating the column's binding on a temporary
 * TextBox. The numeric column also serves as its own converter, formatting and parsing with its
 * NumberStyle and FormatProvider.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Zenlelio.Micro.Application;
using DynamicResourceExtension = Zenlelio.Micro.CoreControls.DynamicResourceExtension;
using Zenlelio.Micro.CoreControls;
using System.Windows.Media.Animation;
using Zenlelio.Micro.Resources;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Controls
{
  public class ExtendedDataGridTextColumn : DataGridTextColumn
  {
    /// <summary>
    /// True when the column's Binding is a Binding whose path is missing or blank, meaning each
    /// cell binds to the whole row item.
    /// </summary>
    private bool IsBindingPathEmpty
    {
      get
      {
        Binding binding = Binding as Binding;
        return (binding != null) && ((binding.Path == null) || string.IsNullOrWhiteSpace(binding.Path.Path));
      }
    }

    protected override bool CommitCellEdit(FrameworkElement editingElement)
    {
      TextBox textBox = editingElement as TextBox;
      if (textBox != null)
      {
        UpdateSource(textBox, TextBox.TextProperty);
        // Returning false keeps the cell in edit mode while the TextBox reports a validation
        // error; editors other than a TextBox always commit.
        return !System.Windows.Controls.Validation.GetHasError(textBox);
      }

      return true;
    }
    protected override bool OnCoerceIsReadOnly(bool baseValue)
    {
      // A path-less binding skips the base coercion and keeps the read-only value as set, because
      // UpdateSource writes such cells itself.
      if (IsBindingPathEmpty)
        return baseValue;

      return base.OnCoerceIsReadOnly(baseValue);
    }
    protected virtual void UpdateSource(FrameworkElement element, DependencyProperty dp)
    {
      // The edited row is taken to be the selected row. The index is -1 when there is no owning
      // grid or no selection, and then no item is replaced.
      int index = (this.DataGridOwner == null) ? -1 : GetSourceIndex(this.DataGridOwner.SelectedIndex);
      if (IsBindingPathEmpty)
      {
        if (index != -1)
        {
          object newValue = element.GetValue(dp) as string;
          var binding = Binding as Binding;
          var converter = binding.Converter;
          if (converter != null)
          {
            // With an item-level binding, the text becomes the new row item, converted back first
            // when the binding has a converter.
            object sourceItem = binding.Source ?? element.DataContext;
            newValue = converter.ConvertBack(newValue, (sourceItem != null) ? sourceItem.GetType() : typeof(object), binding.ConverterParameter, binding.ConverterCulture);
          }
          UpdateItem(index, newValue);
        }
      }
      else
      {
        BindingExpressionBase bindingExpression = BindingOperations.GetBindingExpressionBase(element, dp);
        if (bindingExpression != null)
        {
          bindingExpression.UpdateSource();
        }
        if (index != -1)
        {
          var dataContext = element.DataContext;
          if (dataContext != null)
          {
            var type = dataContext.GetType();
            // For a value-type row item, the binding updates the boxed copy held as the data
            // context, so that box is written back into the list.
            if (type.IsValueType)
              UpdateItem(index, dataContext);
          }
        }
      }
    }
    private int GetSourceIndex(int viewIndex)
    {
      var itemsSource = this.DataGridOwner.ItemsSource as IList;
      if ((viewIndex == -1) || (itemsSource == null))
        return viewIndex;
      object item = this.DataGridOwner.Items[viewIndex];
      // An unsorted view keeps the source order, where IndexOf would find the first of equal items.
      if ((viewIndex < itemsSource.Count) && Equals(itemsSource[viewIndex], item))
        return viewIndex;
      return itemsSource.IndexOf(item);
    }
    private void UpdateItem(int index, object value)
    {
      // Any pending edit on the view is committed before the element is replaced.
      var editableView = this.DataGridOwner.Items as System.ComponentModel.IEditableCollectionView;
      if ((editableView != null) && editableView.IsEditingItem)
      {
        editableView.CommitEdit();
      }

      // Writes through ItemsSource when it is an IList, otherwise through Items; an ItemsSource
      // that is not an IList leaves the list unchanged.
      var source = (this.DataGridOwner.ItemsSource != null) ? (this.DataGridOwner.ItemsSource as IList) : this.DataGridOwner.Items;
      if (source != null)
      {
        source[index] = value;
      }
    }
  }
  public class DataGridNumericColumn : ExtendedDataGridTextColumn, IValueConverter
  {
    public DataGridNumericColumn()
    {
      // The defaults set no bounds and allow NaN, with text parsed as floating point in the
      // current culture.
      MinInclusive = MinExclusive = double.NegativeInfinity;
      MaxExclusive = MaxInclusive = double.PositiveInfinity;
      AllowNaN = true;
      NumberStyle = NumberStyles.Float;
      FormatProvider = CultureInfo.CurrentCulture;
    }

    public double MinInclusive { get; set; }
    public double MinExclusive { get; set; }
    public double MaxInclusive { get; set; }
    public double MaxExclusive { get; set; }
    public bool AllowNaN { get; set; }
    public IFormatProvider FormatProvider { get; set; }
    public NumberStyles NumberStyle { get; set; }

    object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return Convert(value, targetType, parameter, culture);
    }
    object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return ConvertBack(value, targetType, parameter, culture);
    }

    protected override bool CommitCellEdit(FrameworkElement editingElement)
    {
      TextBox textBox = editingElement as TextBox;
      if (textBox != null)
      {
        double newValue;
        if (double.TryParse(textBox.Text, NumberStyle, FormatProvider, out newValue))
        {
          // NaN fails every comparison, so it passes only through AllowNaN. All four bounds must
          // hold: with MinInclusive 0 and MaxExclusive 10, "0" and "9.5" commit, while "10" is
          // rejected.
          if (AllowNaN && double.IsNaN(newValue) || (newValue > MinExclusive && newValue >= MinInclusive && newValue < MaxExclusive && newValue <= MaxInclusive))
          {
            return base.CommitCellEdit(editingElement);
          }
        }

        // For unparsable or out-of-range text, the binding is evaluated on a throwaway TextBox and
        // that text goes to CancelCellEdit. The method then returns true without committing the
        // edit.
        BindingBase binding = BindingOperations.GetBindingBase(editingElement, TextBox.TextProperty);
        TextBox tempTextBox = new TextBox();
        BindingExpressionBase bindingExpression = tempTextBox.SetBinding(TextBox.TextProperty, binding);
        bindingExpression.UpdateTarget();
        CancelCellEdit(editingElement, tempTextBox.Text);
      }
      return true;
    }
    protected override void OnBindingChanged(BindingBase oldBinding, BindingBase newBinding)
    {
      Binding binding = newBinding as Binding;
      // This column becomes the converter only when the binding has none, so an explicitly set
      // converter is kept.
      if (FormatProvider != null && binding != null && binding.Converter == null)
      {
        binding.Converter = this;
      }
      base.OnBindingChanged(oldBinding, newBinding);
    }
    protected virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      var result = value;
      if (value is string == false)
      {
        // Formattable values such as double, int and decimal are formatted with FormatProvider.
        var formattable = value as IFormattable;
        result = (formattable != null) ? formattable.ToString(null, FormatProvider) : value;
      }
      return result;
    }
    protected virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      var result = value;
      var text = value as string;
      if (text != null && targetType != typeof(string))
      {
        // Looks up a static Parse(string, NumberStyles, IFormatProvider) on the target type, which
        // double, int and decimal all provide; for int, "42" gives 42. Types without such a method
        // get the text back unchanged.
        MethodInfo parse = targetType.GetMethod("Parse", new Type[] { typeof(string), typeof(NumberStyles), typeof(IFormatProvider) });
        if ((parse != null) && parse.IsStatic)
        {
          result = parse.Invoke(null, new object[] { text, NumberStyle, FormatProvider });
        }
      }
      return result;
    }
  }
  public class DataGridUriColumn : ExtendedDataGridTextColumn
  {
    /// <summary>
    /// Shared converter for binding a Uri property: a Uri shows as its original string, and blank
    /// or unparsable text converts back to null.
    /// </summary>
    public static readonly IValueConverter UriToStringConverter = new UriToStringConverterImpl();
    private sealed class UriToStringConverterImpl : IValueConverter
    {
      public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
      {
        object result = null;
        Uri uri = value as Uri;
        if (uri != null)
        {
          result = uri.OriginalString;
        }
        return result;
      }
      public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
      {
        object result = null;
        Uri uri;
        string s = value as string;
        if (string.IsNullOrWhiteSpace(s) == false && Uri.TryCreate(s, UriKind.RelativeOrAbsolute, out uri))
        {
          result = uri;
        }
        return result;
      }
    }

    public DataGridUriColumn()
    {
    }

    /// <summary>
    /// When left unset, this is UriKind.RelativeOrAbsolute, the enum's zero value, so both relative
    /// and absolute text pass.
    /// </summary>
    public UriKind UriKind { get; set; }

    protected override bool CommitCellEdit(FrameworkElement editingElement)
    {
      var textbox = editingElement as TextBox;
      if (textbox != null)
      {
        Uri newUri;
        if (Uri.TryCreate(textbox.Text, this.UriKind, out newUri))
        {
          return base.CommitCellEdit(editingElement);
        }

        // Invalid text leads to CancelCellEdit with the text the binding yields on a temporary
        // TextBox, whose bindings are then cleared; true is returned without committing.
        var oldBinding = BindingOperations.GetBindingBase(editingElement, TextBox.TextProperty);
        object originalValue = null;
        if (oldBinding != null)
        {
          var tempTextBox = new TextBox();
          tempTextBox.SetBinding(TextBox.TextProperty, oldBinding);
          originalValue = tempTextBox.Text;
          BindingOperations.ClearAllBindings(tempTextBox);
        }
        this.CancelCellEdit(editingElement, originalValue);
      }
      return true;
    }
  }
}
