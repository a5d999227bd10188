/*
 * A List<object> that can be filled through its constructor, e.g. new ObjectList(1, "a").
 */
using System.Collections.Generic;

namespace Zenlelio.Micro.Core
{
    public class ObjectList : List<object>
    {
        public ObjectList()
        {
        }

        public ObjectList(params object[] items)
        {
            AddRange(items);
        }
    }
}
