/*
 * Guard helpers throw ArgumentNullException for a null argument and ArgumentException, naming the
 * parameter, for empty, whitespace, negative, null-containing or empty-Guid values. The emptiness
 * checks call ThrowIfNull first, so null always yields ArgumentNullException before any emptiness
 * test.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Zenlelio.Micro
{
    public static class CheckArgument
    {
        /// <summary>
        /// NoEnumeration tells JetBrains analyzers that the value is not enumerated here, so
        /// passing a sequence triggers no multiple-enumeration warning.
        /// </summary>
        public static void ThrowIfNull<T>([NoEnumeration] T value, string paramName) where T : class
        {
            if (value == null)
            {
                throw new ArgumentNullException(paramName);
            }
        }

        /// <summary>
        /// Only length zero is rejected; a whitespace string such as "  " passes.
        /// </summary>
        public static void ThrowIfNullOrEmpty(string value, string paramName)
        {
            ThrowIfNull(value, paramName);

            if (value.Length == 0)
            {
                throw new ArgumentException($"{paramName} must not be empty", paramName);
            }
        }

        /// <summary>
        /// Rejects "", "  " and any other all-whitespace string.
        /// </summary>
        public static void ThrowIfNullOrWhitespace(string value, string paramName)
        {
            ThrowIfNull(value, paramName);

            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException($"{paramName} must not be empty", paramName);
            }
        }

        /// <summary>
        /// Zero is allowed; only values below zero throw.
        /// </summary>
        public static void ThrowIfNegative(int value, string paramName)
        {
            if (value < 0)
            {
                throw new ArgumentException($"{paramName} must not be negative", paramName);
            }
        }

        /// <summary>
        /// NaN is not below zero, so it passes.
        /// </summary>
        public static void ThrowIfNegative(double value, string paramName)
        {
            if (value < 0)
            {
                throw new ArgumentException($"{paramName} must not be negative", paramName);
            }
        }

        public static void ThrowIfNegative(long value, string paramName)
        {
            if (value < 0)
            {
                throw new ArgumentException($"{paramName} must not be negative", paramName);
            }
        }

        /// <summary>
        /// Uses Count, so the collection is not enumerated.
        /// </summary>
        public static void ThrowIfNullOrEmpty<T>(IReadOnlyCollection<T> value, string paramName)
        {
            ThrowIfNull(value, paramName);

            if (value.Count == 0)
            {
                throw new ArgumentException($"{paramName} must not be empty", paramName);
            }
        }

        public static void ThrowIfNullOrEmpty(IEnumerable value, string paramName)
        {
            ThrowIfNull(value, paramName);

            // Reads only the first element, but a one-shot sequence is consumed by it; the
            // enumerator is disposed afterwards.
            var enumerator = value.GetEnumerator();
            bool hasAny;
            try
            {
                hasAny = enumerator.MoveNext();
            }
            finally
            {
                (enumerator as IDisposable)?.Dispose();
            }

            if (!hasAny)
            {
                throw new ArgumentException($"{paramName} must not be empty", paramName);
            }
        }

        /// <summary>
        /// Enumerates the whole sequence, and the message carries the zero-based index of the first
        /// null, so {a, null, c} reports index 1.
        /// </summary>
        public static void ThrowIfAnyElementIsNull(IEnumerable value, string paramName)
        {
            ThrowIfNull(value, paramName);

            var idx = 0;
            foreach (var item in value)
            {
                if (item == null)
                {
                    throw new ArgumentException($"{paramName} must not contain null values, but contains null value at index {idx}", paramName);
                }

                idx++;
            }
        }

        public static void ThrowIfEmpty(Guid value, string paramName)
        {
            if (value == Guid.Empty)
            {
                throw new ArgumentException(paramName);
            }
        }
    }
}
