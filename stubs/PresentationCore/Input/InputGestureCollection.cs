// Stand-in for WPF's System.Windows.Input.InputGestureCollection under Mono (runtime only): the input gestures of a command.
using System.Collections.Generic;

namespace System.Windows.Input
{
    public sealed class InputGestureCollection
    {
        private readonly List<InputGesture> gestures = new List<InputGesture>();

        public int Count { get { return gestures.Count; } }

        public InputGesture this[int index] { get { return gestures[index]; } }

        public int Add(InputGesture inputGesture)
        {
            gestures.Add(inputGesture);
            return gestures.Count - 1;
        }

        public void Clear()
        {
            gestures.Clear();
        }
    }
}
