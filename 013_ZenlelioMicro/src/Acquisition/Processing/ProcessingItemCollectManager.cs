/*
 * Holds one finished or leftover group as a pair: its collection identifier and the processing
 * items gathered for it. The manager's GetFinishedTiles and GetAllRemainingItems hand these out.
 * The constructor stores both values as given, and the two read-only properties return them
 * unchanged.
 */
using System.Collections.Generic;
using Zenlelio.Micro.Logging;

namespace Zenlelio.Micro.Acquisition.Processing
{
    public partial class ProcessingItemCollectManager<TWaitForId, TCollectionId>
    {
        /// <summary>
        /// Intermediate result type for collected tiles
        /// </summary>
        /// <typeparam name="TCollectionId">The type of the identifier </typeparam>
        public class CompletedTileResult
        {
            private readonly TCollectionId collectionIdentifier;
            /// <summary>
            /// The list is stored by reference. The manager always passes a fresh list built by
            /// GetProcessingItemsList, which has already dropped the entries refused by the
            /// intersect check.
            /// </summary>
            private readonly IList<IProcessingItem> processingItems;

            /// <summary>
            /// CompletedTileResult
            /// </summary>
            /// <param name="id">Identifier</param>
            /// <param name="processingItems">The processing items to store</param>
            public CompletedTileResult(TCollectionId id, IList<IProcessingItem> processingItems)
            {
                this.collectionIdentifier = id;
                this.processingItems = processingItems;
            }

            /// <summary>
            /// Gets the identifier for the result
            /// </summary>
            public TCollectionId CollectionIdentifier
            {
                get { return this.collectionIdentifier; }
            }

            /// <summary>
            /// Gets the processing items
            /// </summary>
            public IList<IProcessingItem> ProcessingItems
            {
                get { return this.processingItems; }
            }
        }
    }
}
