/*
 * Lets the compiler infer T when creating a Lazy<T> from a factory.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Zenlelio.Micro.Utilities
{
    public static class Lazy
    {
        public static Lazy<T> Create<T>([DisallowNull]Func<T> valueFactory) => new Lazy<T>(valueFactory);
    }
}
