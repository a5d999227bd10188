/*
 * Carries a parameter's name and new string value for ParameterValueChanged handlers.
 */
using System;

namespace Zenlelio.Micro
{
  public class ValueChangedEventArgs : EventArgs
  {
    public ValueChangedEventArgs(string name, string value)
    {
      this.Name = name;
      this.Value = value;
    }
    public string Name { get; set; }
    public string Value { get; set; }
  }
}
