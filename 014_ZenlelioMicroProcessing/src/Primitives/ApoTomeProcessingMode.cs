/*
 * What the ApoTome processing gives: the raw phase images, the sectioned image, the widefield
 * image or both.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    public enum ApoTomeProcessingMode
    {
        RawData,
        Sectioned,
        Widefield,
        Basic,
        Complex,
    }
}
