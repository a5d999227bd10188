/*
 * The chunks of a persisted analysis result.
 */
namespace Zenlelio.Micro.Analyzing
{
    /// <summary>
    /// Kinds of chunk in a persisted analysis result; members take implicit values 0 to 10 in
    /// declaration order, so inserting or reordering renumbers later ones.
    /// </summary>
    public enum Analyzer2dChunkType
    {
        Header,
        DataVectorsDescription,
        DataVectors,
        DataVectorsCollection,
        DataVectorsCollectionList,
        Regions2dItem,
        Regions2dItemCollection,
        Region2dInstanceItemCollection,
        ShapeItemsCollectionList,
        AnalysisRelationCollection,
        EndOfData,
    }
}
