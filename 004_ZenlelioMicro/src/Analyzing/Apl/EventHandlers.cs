/*
 * Event argument types for image and region updates: one carries a name and an execution time kept
 * as a string, the other a name and an integer ID; their setters are internal, so only this
 * assembly can change values after construction.
 */
using System;

namespace Zenlelio.Micro.Analyzing.Apl
{
    public class ImageDataUpdatedEventArgs : EventArgs
    {
        public ImageDataUpdatedEventArgs(string name, string executionTime)
        {
            Name = name;
            ExecutionTime = executionTime;
        }

        public string Name { get; internal set; }

        public string ExecutionTime { get; internal set; }
    }

    public class RegionsUpdatedEventArgs : EventArgs
    {
        public RegionsUpdatedEventArgs(string name, int id)
        {
            Name = name;
            ID = id;
        }

        public string Name { get; internal set; }

        public int ID { get; internal set; }
    }
}
