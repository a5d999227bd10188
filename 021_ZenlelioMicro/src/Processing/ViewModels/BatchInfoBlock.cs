/*
 * Bundles the relay dictionary, the global dictionary, the current output path and an optional
 * IndexedName for use at batch level. All properties are set only in the constructors.
 */
using Zenlelio.Micro.App;
using System.Collections.Generic;
using Zenlelio.Micro.Document;

namespace Zenlelio.Micro.Processing.ViewModels
{
    /// <summary>
    /// Class containing data to exchange on the processing global level.
    /// </summary>
    internal sealed class BatchInfoBlock : IBatchInfoBlock
    {
        public BatchInfoBlock(
            Dictionary<string, object> relayset, 
            Dictionary<string, object> globalstore, 
            string outputStoragePath)
        {
            // The dictionaries are stored by reference, so changes made through RelaySet or
            // GlobalSet are seen by every holder of the same dictionaries.
            RelaySet = relayset;
            CurrentOutputPath = outputStoragePath;
            GlobalSet = globalstore;
        }

        public BatchInfoBlock(Dictionary<string, object> relayset,
            Dictionary<string,object> globalstore,
            string outputStoragePath,
            IndexedName indexedName)
            : this(relayset, globalstore, outputStoragePath)
        {
            // With the three-argument constructor, IndexedNameGenerator stays null.
            IndexedNameGenerator = indexedName;
        }

        public Dictionary<string,object> RelaySet { get; private set; }

        public Dictionary<string, object> GlobalSet { get; private set; }

        public string CurrentOutputPath { get; private set; }

        public IndexedName IndexedNameGenerator { get; private set;  }
    }
}
