/*
 * Describes one named function property for display and editing: a localized Text, Visibility,
 * IsEnabled, a default value and an untyped value-metadata object. Changes to Text, Visibility,
 * IsEnabled and ValueMetadata are reported through PropertyChanged so bound views can update.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Windows;
using Zenlelio.Micro;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro
{
  public class FunctionPropertyMetadata : INotifyPropertyChanged
  {
    #region private member
    private string name;
    private string text;
    private Visibility visibility;
    private bool isEnabled = true;
    private object valueMetadata;
    private ShowAllMode showAll;
    #endregion

    #region constructor
    /// <summary>
    /// Rejects a null or empty name with ArgumentNullException; the check reads the field just set.
    /// Text is looked up under "FunctionProperty_&lt;name&gt;" with the name passed as the second
    /// argument.
    /// </summary>
    public FunctionPropertyMetadata(string name)
    {
      Name = name;

      if (String.IsNullOrEmpty(this.name))
      {
        throw new ArgumentNullException("name");
      }

      this.text = Localizer.Instance.GetString("FunctionProperty_" + name, name);
    }

    public FunctionPropertyMetadata(string name, IValueMetaData valueMetadata) : this(name)
    {
      ValueMetadata = valueMetadata;
    }

    public FunctionPropertyMetadata(string name, object defaultValue)
      : this(name)
    {
      this.DefaultValue = defaultValue;
    }

    public FunctionPropertyMetadata(string name, IValueMetaData valueMetadata, object defaultValue, ShowAllMode showall = ShowAllMode.ShowAlways)
      : this(name, valueMetadata)
    {
      this.DefaultValue = defaultValue;
      this.ShowAll = showall;
    }

    /// <summary>
    /// Does not chain to the other constructors, so Text uses the caller's locId instead of the
    /// "FunctionProperty_" key.
    /// </summary>
    public FunctionPropertyMetadata(string name, string locId, IValueMetaData valueMetadata, object defaultValue, ShowAllMode showAll = ShowAllMode.ShowAlways)
    {
      if (String.IsNullOrEmpty(name))
      {
        throw new ArgumentNullException("name");
      }

      this.Name = name;
      this.ValueMetadata = valueMetadata;
      this.DefaultValue = defaultValue;
      this.ShowAll = showAll;

      this.text = Localizer.Instance.GetString(locId, name);
    }
    #endregion

    #region public properties
    public ShowAllMode ShowAll
    {
      get { return showAll; }
      set { showAll = value; }
    }

    /// <summary>
    /// Never set by the constructors, so it stays 0 until assigned.
    /// </summary>
    public int Id { get; set; }
    public object DefaultValue { get; set; }

    public string Name
    {
      get { return name; }
      private set { name = value; }
    }

    public string Text
    {
      get { return text; }

      set
      {
        if (this.text != value)
        {
          this.text = value;
          this.OnPropertyChanged("Text");
        }
      }
    }

    /// <summary>
    /// Starts as Visible, the zero value of Visibility.
    /// </summary>
    public Visibility Visibility
    {
      get { return visibility; }

      set
      {
        if (this.visibility != value)
        {
          this.visibility = value;
          this.OnPropertyChanged("Visibility");
        }
      }
    }

    /// <summary>
    /// Unlike Text and Visibility, this setter and ValueMetadata's raise PropertyChanged even when
    /// the value is unchanged.
    /// </summary>
    public bool IsEnabled
    {
      get
      {
        return this.isEnabled;
      }
      set
      {
        this.isEnabled = value;
        this.OnPropertyChanged("IsEnabled");
      }
    }

    public object ValueMetadata
    {
      get { return valueMetadata; }

      set
      {
        this.valueMetadata = value;
        this.OnPropertyChanged("ValueMetadata");
      }
    }
    #endregion

    #region public methods
    /// <summary>
    /// Example: "FunctionPropertyMetadata Gain (Default:1 Enabled:True Visibility:Visible
    /// ValueMetadata:)"; a subclass prints its own type name.
    /// </summary>
    public override string ToString()
    {
      return new StringBuilder(this.GetType().Name).Append(' ')
        .Append(this.Name)
        .Append(" (Default:").Append(this.DefaultValue)
        .Append(" Enabled:").Append(this.IsEnabled)
        .Append(" Visibility:").Append(this.Visibility)
        .Append(" ValueMetadata:").Append(this.ValueMetadata)
        .Append(')')
        .ToString();
    }

    /// <summary>
    /// Returns ValueMetadata as T, replacing it with a new T when it is null or of another type;
    /// the replacement discards the old object and raises PropertyChanged.
    /// </summary>
    [NotNull]
    public T GetValueMetadata<T>() where T : class, new()
    {
      T typedValue = (ValueMetadata as T);
      if (typedValue == null)
      {
        typedValue = new T();
        ValueMetadata = typedValue;
      }

      return typedValue;
    }

    /// <summary>
    /// Returns default(T) unless DefaultValue is a T: a boxed int 5 read as double gives 0.0, not
    /// 5.0.
    /// </summary>
    public T GetDefaultValue<T>()
    {
      if ((this.DefaultValue is T) == false)
      {
        return default(T);
      }
      return (T)this.DefaultValue;
    }
    #endregion

    #region protected

    protected void OnPropertyChanged(string name)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(name));
      }
    }
    #endregion

    #region INotifyPropertyChanged

    public event PropertyChangedEventHandler PropertyChanged;
    #endregion
  }
}
