/*
 * Selects the MarkRegions operation, the only one that passes the second input image on to the
 * tile worker, and adjusts how SelectMarked and Input2 are shown.
 */
using System.Windows;
using Zenlelio.Micro;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    [Function("MarkRegions")]
    public class MarkRegions : FillScrapMarkBasics
    {
        public MarkRegions()
        {
            FunctionSelect = "MarkRegions";

            // Set member visibility
            Metadata["SelectMarked"].ShowAll = ShowAllMode.ShowReadOnly;
            Metadata["Input2"].ShowAll = ShowAllMode.ShowNo;
            Metadata["Input2"].Visibility = Visibility.Visible;
        }
    }
}
