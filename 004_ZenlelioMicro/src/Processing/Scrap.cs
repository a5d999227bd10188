/*
 * Selects the area-range Scrap operation; the base constructor has already created the metadata
 * entries, so only their visibility is changed here.
 */
using Zenlelio.Micro;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    [Function("Scrap")]
    public class Scrap : FillScrapMarkBasics
    {
        public Scrap()
        {
            FunctionSelect = "Scrap";

            // Set member visibility
            Metadata["MinArea"].ShowAll = ShowAllMode.ShowNo;
            Metadata["MaxArea"].ShowAll = ShowAllMode.ShowNo;
            Metadata["SelectInRange"].ShowAll = ShowAllMode.ShowReadOnly;
        }
    }
}
