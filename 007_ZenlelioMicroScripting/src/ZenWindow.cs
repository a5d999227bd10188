/*
 * Collects a script's dialog as an ordered list of control descriptors plus a few window settings,
 * then hands both to a shared provider and reads back what the user entered. Initialize and the
 * Add* overloads only reset or append to the private controls list, and nothing is shown until
 * Show is called. Show packs the settings into a dictionary, sends a "ShowWindow" request through
 * InteractiveScriptingProvider.Instance, and after that call returns it collects each named
 * control's ReturnValue. The shorter Add* overloads all forward to one full overload per control
 * kind, which fixes that kind's metadata array layout.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Zenlelio.Micro.Scripting.Core;
namespace Zenlelio.Micro.Scripting
{
  public class ZenWindow : StandardOleMarshalObject
  {
    /// <summary>
    /// Kept in insertion order, which is the order Show sends and the order in which it collects
    /// results; duplicate names are not rejected here.
    /// </summary>
    private List<InteractiveScriptingControl> controls = new List<InteractiveScriptingControl>();

    /// <summary>
    /// Applies the same defaults as parameterless Initialize: title "Scripting", both buttons, no
    /// explicit size and no controls.
    /// </summary>
    public ZenWindow()
    {
      this.Initialize();
    }

    public String Title { get; set; }
    public bool HasCancelButton { get; set; }
    public bool HasOkButton { get; set; }
    public double Width { get; set; }
    public double Height { get; set; }
    /// <summary>
    /// Passed as the "Focus" entry in Show without being checked against the controls list, and no
    /// Initialize overload resets it, so a name set earlier survives re-initialisation.
    /// </summary>
    public String FocusControl { get; set; }

    #region Document Commands

    /// <summary>
    /// NaN width and height mean no size entries are sent; see Show.
    /// </summary>
    public void Initialize()
    {
      Title = "Scripting";
      HasOkButton = true;
      HasCancelButton = true;
      Width = double.NaN;
      Height = double.NaN;
      controls.Clear();
    }

    public void Initialize(string title)
    {
      Title = title;
      HasOkButton = true;
      HasCancelButton = true;
      Width = double.NaN;
      Height = double.NaN;
      controls.Clear();
    }

    /// <summary>
    /// Keeps both buttons; passing double.NaN for either dimension still leaves that dimension out
    /// of the window metadata.
    /// </summary>
    public void Initialize(string title, double width, double height)
    {
      Title = title;
      HasOkButton = true;
      HasCancelButton = true;
      Width = width;
      Height = height;
      controls.Clear();
    }

    /// <summary>
    /// The only overload that lets the caller hide the OK or Cancel button.
    /// </summary>
    public void Initialize(string title, double width, double height, Boolean hasOkButton, Boolean hasCancelButton)
    {
      Title = title;
      HasCancelButton = hasCancelButton;
      HasOkButton = hasOkButton;
      Width = width;
      Height = height;
      controls.Clear();
    }

    #endregion

    #region Control Commands

    public void ClearContent()
    {
      this.controls.Clear();
    }

    public void SetFocus(String controlName)
    {
      this.FocusControl = controlName;
    }

    /// <summary>
    /// Removes only the first control whose Name matches, so later duplicates stay. Labels, text
    /// blocks, image views and dimensions all have an empty name, so passing string.Empty removes
    /// the first of those.
    /// </summary>
    public void RemoveContent(String name)
    {
      InteractiveScriptingControl control = null;
      foreach (InteractiveScriptingControl current in controls)
      {
        if (current.Name == name)
        {
          control = current;
          break;
        }
      }
      if (control != null)
      {
        this.controls.Remove(control);
      }
    }

    #region MultiLine Textbox

    /// <summary>
    /// Defaults to tab index 0, whereas the single-line AddTextBox overloads default to 1.
    /// </summary>
    public void AddMultiLineTextBox(String name, String labelText, Object defaultValue)
    {
      AddMultiLineTextBox(name, labelText, defaultValue, 0);
    }

    public void AddMultiLineTextBox(String name, String labelText, Object defaultValue, int tabIndex)
    {
      AddMultiLineTextBox(name, labelText, defaultValue, null, null, tabIndex);
    }

    public void AddMultiLineTextBox(String name, String labelText, Object defaultValue, String row, String column, int tabIndex)
    {
      // A null default becomes an empty string so GetType below works, which makes the control's
      // value type string.
      if (defaultValue == null)
      {
        defaultValue = string.Empty;
      }
      // Metadata layout is label, multi-line flag, tab index; this true flag is the only thing
      // that tells it apart from AddTextBox, since both use ControlType.TextBox.
      var metaData = new object[] { labelText, true, tabIndex };

      // The value type comes from the default's runtime type: passing 5 gives int, so Show later
      // converts the returned value with Convert.ToInt32.
      var control = new InteractiveScriptingControl(name, InteractiveScriptingControl.ControlType.TextBox, defaultValue.GetType(), defaultValue, metaData, row, column);
      this.controls.Add(control);
    }

    #endregion

    #region Textbox

    public void AddTextBox(String name, String labelText, Object defaultValue)
    {
      AddTextBox(name, labelText, defaultValue, null, null, 1);
    }

    public void AddTextBox(String name, String labelText, Object defaultValue, int tabIndex)
    {
      AddTextBox(name, labelText, defaultValue, null, null, tabIndex);
    }

    public void AddTextBox(String name, String labelText, Object defaultValue, String row, String column)
    {
      AddTextBox(name, labelText, defaultValue, row, column, 1);
    }

    public void AddTextBox(String name, String labelText, Object defaultValue, String row, String column, int tabIndex)
    {
      if (defaultValue == null)
      {
        defaultValue = string.Empty;
      }
      // Same layout as the multi-line version, with the flag false.
      var metaData = new object[] { labelText, false, tabIndex };

      var control = new InteractiveScriptingControl(name, InteractiveScriptingControl.ControlType.TextBox, defaultValue.GetType(), defaultValue, metaData, row, column);
      this.controls.Add(control);
    }

    #endregion

    #region FolderBrowser

    public void AddFolderBrowser(String name, String labelText)
    {
      AddFolderBrowser(name, labelText, null, null, null, 0);
    }

    public void AddFolderBrowser(String name, String labelText, String defaultValue)
    {
      AddFolderBrowser(name, labelText, defaultValue, null, null, 0);
    }

    public void AddFolderBrowser(String name, String labelText, String defaultValue, int tabIndex)
    {
      AddFolderBrowser(name, labelText, defaultValue, null, null, tabIndex);
    }

    public void AddFolderBrowser(String name, String labelText, String defaultValue, String row, String column)
    {
      AddFolderBrowser(name, labelText, defaultValue, row, column, 0);
    }

    /// <summary>
    /// Metadata is just label and tab index; the null value type makes Show return ReturnValue
    /// unconverted, and the default path may be null.
    /// </summary>
    public void AddFolderBrowser(String name, String labelText, String defaultValue, String row, String column, int tabIndex)
    {
      var metaData = new object[] { labelText, tabIndex };
      var control = new InteractiveScriptingControl(name, InteractiveScriptingControl.ControlType.FolderBrowser, null, defaultValue, metaData, row, column);
      this.controls.Add(control);
    }

    #endregion

    #region DropDown

    public void AddDropDown(String name, String labelText, Object list, int defaultIndex, String row, String column)
    {
      AddDropDown(name, labelText, list, defaultIndex, row, column, 1);
    }

    public void AddDropDown(String name, String labelText, Object list, int defaultIndex, int tabIndex)
    {
      AddDropDown(name, labelText, list, defaultIndex, null, null, tabIndex);
    }

    public void AddDropDown(String name, String labelText, Object list, int defaultIndex)
    {
      AddDropDown(name, labelText, list, defaultIndex, null, null, 1);
    }

    /// <summary>
    /// A null list adds nothing, so Show's result has no entry for this name.
    /// </summary>
    public void AddDropDown(String name, String labelText, Object list, int defaultIndex, String row, String column, int tabIndex)
    {
      if (list == null)
        return;

      // The list goes into the metadata as given and defaultIndex is not checked against it; with
      // a null value type, Show returns the result without conversion.
      var metaData = new object[] { labelText, list, tabIndex };

      var control = new InteractiveScriptingControl(name, InteractiveScriptingControl.ControlType.DropDown, null, defaultIndex, metaData, row, column);
      this.controls.Add(control);
    }

    #endregion

    #region Label

    /// <summary>
    /// Labels get an empty name, so Show never reports them; null or empty text adds nothing.
    /// </summary>
    public void AddLabel(String text, String row, String column)
    {
      if (string.IsNullOrEmpty(text))
        return;

      var control = new InteractiveScriptingControl(string.Empty, InteractiveScriptingControl.ControlType.Label, null, text, null, row, column);
      this.controls.Add(control);
    }

    public void AddLabel(String text)
    {
      AddLabel(text, null, null);
    }

    #endregion

    #region TextBlock

    public void AddTextBlock(String text, String row, String column)
    {
      if (string.IsNullOrEmpty(text))
        return;

      var control = new InteractiveScriptingControl(string.Empty, InteractiveScriptingControl.ControlType.TextBlock, null, text, null, row, column);
      this.controls.Add(control);
    }

    public void AddTextBlock(String text)
    {
      AddTextBlock(text, null, null);
    }

    #endregion

    #region Image2DView

    /// <summary>
    /// Does nothing when the image or its Core is null; the Core travels in the metadata slot
    /// rather than as a value.
    /// </summary>
    public void AddImage2dView(ZenImage image, Boolean showDimensions, String row, String column)
    {
      if (image == null || image.Core == null)
        return;

      var imageControl = new InteractiveScriptingControl(string.Empty, InteractiveScriptingControl.ControlType.Image2dView, null, null, image.Core, row, column);
      this.controls.Add(imageControl);

      if (showDimensions)
      {
        // The companion dimension control reuses the column but passes a null row.
        var dimControl = new InteractiveScriptingControl(string.Empty, InteractiveScriptingControl.ControlType.Dimension, null, null, image.Core, null, column);
        this.controls.Add(dimControl);
      }
    }

    public void AddImage2dView(ZenImage image, Boolean showDimensions)
    {
      this.AddImage2dView(image, showDimensions, null, null);
    }

    public void AddImage2dView(ZenImage image)
    {
      this.AddImage2dView(image, false, null, null);
    }

    #endregion

    #region Dimensions

    public void AddDimension(ZenImage image)
    {
      if (image == null || image.Core == null)
        return;

      // The overload repeats the same null check, so the one above only returns early.
      AddDimension(image, null, null);
    }

    public void AddDimension(ZenImage image, String row, String column)
    {
      if (image == null || image.Core == null)
        return;

      var control = new InteractiveScriptingControl(string.Empty, InteractiveScriptingControl.ControlType.Dimension, null, null, image.Core, row, column);
      this.controls.Add(control);
    }

    #endregion

    #region Ranges

    #region double values

    public void AddDoubleRange(String name, String labelText, double defaultValue, double minimum, double maximum)
    {
      // Defaults: step 0.1, tab index 1, no row or column.
      this.AddDoubleRange(name, labelText, defaultValue, minimum, maximum, null, null, 0.1, 1);
    }

    public void AddDoubleRange(String name, String labelText, double defaultValue, double minimum, double maximum, int tabIndex)
    {
      this.AddDoubleRange(name, labelText, defaultValue, minimum, maximum, null, null, 0.1, tabIndex);
    }

    public void AddDoubleRange(String name, String labelText, double defaultValue, double minimum, double maximum, String row, String column)
    {
      this.AddDoubleRange(name, labelText, defaultValue, minimum, maximum, row, column, 0.1, 1);
    }

    public void AddDoubleRange(String name, String labelText, double defaultValue, double minimum, double maximum, String row, String column, double smallChange)
    {
      this.AddDoubleRange(name, labelText, defaultValue, minimum, maximum, row, column, smallChange, 1);
    }

    public void AddDoubleRange(String name, String labelText, double defaultValue, double minimum, double maximum, String row, String column, double smallChange, int tabIndex)
    {
      var metaData = new object[] { labelText, new RangeMetadata(minimum, maximum, smallChange), tabIndex };
      var control = new InteractiveScriptingControl(name, InteractiveScriptingControl.ControlType.Range, typeof(double), defaultValue, metaData, row, column);
      this.controls.Add(control);
    }

    #endregion

    #region int values

    public void AddIntegerRange(String name, String labelText, int defaultValue, int minimum, int maximum)
    {
      // Defaults: step 1, tab index 1, no row or column.
      this.AddIntegerRange(name, labelText, defaultValue, minimum, maximum, null, null, 1, 1);
    }

    public void AddIntegerRange(String name, String labelText, int defaultValue, int minimum, int maximum, int tabIndex)
    {
      this.AddIntegerRange(name, labelText, defaultValue, minimum, maximum, null, null, 1, tabIndex);
    }

    public void AddIntegerRange(String name, String labelText, int defaultValue, int minimum, int maximum, String row, String column)
    {
      this.AddIntegerRange(name, labelText, defaultValue, minimum, maximum, row, column, 1, 1);
    }

    public void AddIntegerRange(String name, String labelText, int defaultValue, int minimum, int maximum, String row, String column, int smallChange)
    {
      this.AddIntegerRange(name, labelText, defaultValue, minimum, maximum, row, column, smallChange, 1);
    }

    /// <summary>
    /// typeof(int) makes Show use Convert.ToInt32; if a double comes back it is rounded to nearest
    /// with ties to even, so 2.5 becomes 2 and 3.5 becomes 4.
    /// </summary>
    public void AddIntegerRange(String name, String labelText, int defaultValue, int minimum, int maximum, String row, String column, int smallChange, int tabIndex)
    {
      var metaData = new object[] { labelText, new RangeMetadata(minimum, maximum, smallChange), tabIndex };
      var control = new InteractiveScriptingControl(name, InteractiveScriptingControl.ControlType.Range, typeof(int), defaultValue, metaData, row, column);
      this.controls.Add(control);
    }

    #endregion

    #endregion

    #region Checkbox

    public void AddCheckbox(String name, String labelText, Boolean defaultValue)
    {
      AddCheckbox(name, labelText, defaultValue, null, null, 1);
    }

    public void AddCheckbox(String name, String labelText, Boolean defaultValue, int tabIndex)
    {
      AddCheckbox(name, labelText, defaultValue, null, null, tabIndex);
    }

    public void AddCheckbox(String name, String labelText, Boolean defaultValue, String row, String column)
    {
      AddCheckbox(name, labelText, defaultValue, row, column, 1);
    }

    /// <summary>
    /// Boolean is neither int nor double, so Show passes the returned value through unconverted.
    /// </summary>
    public void AddCheckbox(String name, String labelText, Boolean defaultValue, String row, String column, int tabIndex)
    {
      var metaData = new object[] { labelText, tabIndex };

      var control = new InteractiveScriptingControl(name, InteractiveScriptingControl.ControlType.Checkbox, typeof(Boolean), defaultValue, metaData, row, column);
      this.controls.Add(control);
    }


    #endregion

    #endregion

    #region Show

    /// <summary>
    /// Blocks on the provider call, then builds the result from the same control objects that were
    /// sent.
    /// </summary>
    public ZenResult Show()
    {
      Dictionary<String, object> windowMetaData = new Dictionary<string, object>();
      windowMetaData.Add("Title", this.Title);
      windowMetaData.Add("Focus", this.FocusControl);
      windowMetaData.Add("HasOkButton", this.HasOkButton);
      windowMetaData.Add("HasCancelButton", this.HasCancelButton);
      // Width and Height keys exist only when a number was set, so a NaN size is simply absent
      // from the dictionary.
      if (!double.IsNaN(this.Width))
      {
        windowMetaData.Add("Width", this.Width);
      }
      if (!double.IsNaN(this.Height))
      {
        windowMetaData.Add("Height", this.Height);
      }

      // Sends the live controls list, not a copy, together with the window metadata.
      var request = new InteractiveScriptingRequest(this.Title,
                                                    "ShowWindow",
                                                    new object[] { this.controls, windowMetaData });

      InteractiveScriptingProvider.Instance.ProcessRequest(request);

      var result = new ZenResult();
      // With no controls the result is marked canceled and stays empty.
      if (this.controls.Count == 0)
      {
        result.HasCanceled = true;
      }
      foreach (InteractiveScriptingControl control in controls)
      {
        // Unnamed controls are skipped, and for duplicate names only the first control's value is
        // kept.
        if (!string.IsNullOrEmpty(control.Name) && !result.Results.ContainsKey(control.Name))
        {
          if (control.ValueType == typeof(int))
          {
            result.Results.Add(control.Name, Convert.ToInt32(control.ReturnValue));
          }
          else if (control.ValueType == typeof(double))
          {
            result.Results.Add(control.Name, Convert.ToDouble(control.ReturnValue));
          }
          else
          {
            result.Results.Add(control.Name, control.ReturnValue);
          }
        }
      }
      return result;
    }

    #endregion
  }
}
