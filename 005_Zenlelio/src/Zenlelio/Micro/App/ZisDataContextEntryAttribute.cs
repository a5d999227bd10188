/*
 * Attribute holding a string key and an integer priority; the one-argument constructor leaves
 * Priority at zero.
 */
using System;

namespace Zenlelio.Micro.App
{
    public class ZisDataContextEntryAttribute : Attribute
    {
        public readonly String Key;
        public readonly int Priority;

        public ZisDataContextEntryAttribute(string key)
        {
            Key = key;
        }
        public ZisDataContextEntryAttribute(string key, int priority)
        {
            Key = key;
            Priority = priority;
        }

    }
}
