/*
 * Selects the region-labelling operation, which passes LabelBackground and LocalLabels to its
 * label function, and shows both settings read-only.
 */
using Zenlelio.Micro;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    [Function("LabelImage")]
    public class LabelImage : FillScrapMarkBasics
    {
        public LabelImage()
        {
            FunctionSelect = "LabelImage";

            // Set member visibility
            Metadata["LabelBackground"].ShowAll = ShowAllMode.ShowReadOnly;
            Metadata["LocalLabels"].ShowAll = ShowAllMode.ShowReadOnly;
        }
    }
}
