// Stand-in for the STL/CLR vector (cliext::vector of Object^) that cliext.VectorIterator (029) walks: a list of elements with its size.
using System.Collections.Generic;

namespace cliext
{
    internal class SizedContainer
    {
        private readonly List<object> items = new List<object>();

        public int size()
        {
            return items.Count;
        }

        public object this[int index]
        {
            get { return items[index]; }
            set { items[index] = value; }
        }
    }
}
