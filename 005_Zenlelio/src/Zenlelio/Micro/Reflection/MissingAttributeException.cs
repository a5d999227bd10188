/*
 * Exception with only the parameterless and message constructors, adding no data of its own to the
 * base Exception.
 */
using System;

namespace Zenlelio.Micro.Reflection
{
    public class MissingAttributeException : Exception
    {
        public MissingAttributeException()
            : base()
        {
        }

        public MissingAttributeException(string message)
            : base(message)
        {
        }
    }
}
