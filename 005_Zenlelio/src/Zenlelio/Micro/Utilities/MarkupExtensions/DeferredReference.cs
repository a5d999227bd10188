/*
 * Abstract base for a value produced later: subclasses return the value for a given value source
 * and report its type.
 */
using System;
using System.Windows;

namespace Zenlelio.Micro.Utilities.MarkupExtensions
{
    internal abstract class DeferredReference
    {
        protected DeferredReference()
        {
        }

        internal abstract object GetValue(BaseValueSourceInternal valueSource);

        internal abstract Type GetValueType();
    }
}
