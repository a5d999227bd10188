/*
 * What the SIM viewer shows.
 */
namespace CyriTix.View
{
    public enum SimViewMode
    {
        RawData,
        Sectioned,
        Widefield,
    }
}
