/*
 * The data types of measured feature values.
 */
namespace Zenlelio.Micro.Analyzing
{
    public enum FeatureDataType
    {
        Double,
        Integer,
        String,
        DateTime,
        TimeSpan,
    }
}
