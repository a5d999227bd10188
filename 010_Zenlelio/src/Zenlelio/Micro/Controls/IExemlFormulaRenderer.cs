using System.Windows.Media;
using Formula = Purl.Net.Exeml.Formula;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Renders the formulas of the content types that it supports as visuals.
    /// </summary>
    public interface IExemlFormulaRenderer
    {
        bool IsMimeTypeSupported(string mimetype);

        Visual Render(Formula formula);
    }
}
