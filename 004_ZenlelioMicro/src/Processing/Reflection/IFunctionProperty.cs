/*
 * Wraps one property of a function object. It can be read, written when CanWrite allows, and
 * described by name, category, metadata and attributes.
 */
using System;
using System.ComponentModel;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.Reflection
{
    public interface IFunctionProperty
    {
      bool CanWrite { get; }

      FunctionPropertyCategories Category { get; }

      [NotNull]
      string LocalizedName { get; }

      [NotNull]
      FunctionPropertyMetadata Metadata { get; }

      [NotNull]
      object FunctionInstance { get; }

      [NotNull]
      string Name { get; }

      [NotNull]
      Type PropertyType { get; }

      /// <summary>
      /// Boxed as object: a double property reads and writes a boxed double. Check CanWrite before
      /// setting it.
      /// </summary>
      object Value { get; set; }

      object[] GetCustomAttributes(Type attributeType, bool inherit);
  }
}
