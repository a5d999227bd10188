// Stand-in for the autofocus component's exception: an autofocus run or a sharpness measurement that failed, with its message.
using System;

namespace Zenlelio.Micro.Components.Compounds
{
    public class AutofocusException : Exception
    {
        public AutofocusException(string message)
            : base(message)
        {
        }
    }
}
