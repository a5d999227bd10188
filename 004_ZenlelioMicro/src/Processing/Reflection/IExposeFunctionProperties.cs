/*
 * Lets a function list its properties and signal when that list changes.
 */
using System.Collections.Generic;
using System;
using Zenlelio.Micro.Reflection;
namespace Zenlelio.Micro.Processing.Reflection
{
  public interface IExposeFunctionProperties
  {
    event EventHandler FunctionPropertiesChanged;

    [NotNull]
    IList<IFunctionProperty> GetFunctionProperties();
  }
}
