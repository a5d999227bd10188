/*
 * Wraps a frequent-annotation graphic whose content is chosen by a data source, given either as a
 * string or as a FrequentAnnotationDataSource member. It also controls whether the graphic's
 * Custom text element is positioned relative to the text.
 */
using Zenlelio.Micro.Scripting.Enumerations;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Scripting
{
    public class ZenFrequentAnnotationGraphic : ZenGraphic
    {
        public ZenFrequentAnnotationGraphic()
            : base(ZenGraphicCategory.FrequentAnnotations)
        {
        }

        public ZenFrequentAnnotationGraphic(string dataSource)
            : base(ZenGraphicCategory.FrequentAnnotations)
        {
            FrequentAnnotationsGraphics fa = Core as FrequentAnnotationsGraphics;
            fa.DataSource = dataSource;
        }

        public ZenFrequentAnnotationGraphic(FrequentAnnotationDataSource dataSource)
            : base(ZenGraphicCategory.FrequentAnnotations)
        {
            FrequentAnnotationsGraphics fa = Core as FrequentAnnotationsGraphics;
            // The enum member's name is stored as the data source string, the same way
            // SetDataSource stores it.
            fa.DataSource = dataSource.ToString();
        }
        /// <summary>
        /// Set the frequent annotation bounding box to be placed relative to text
        /// </summary>
        public bool SetBoundRelativeToText
        {
            get
            {
                // The element is cast to TextBoxGraphics to reach its text collection; the result
                // is true only when a Custom text element exists and its position type is
                // Relative.
                TextBoxGraphics textBox = Core as TextBoxGraphics;
                GraphicElementText customText = textBox.TextCollection.GetTextElement("Custom");

                if (customText != null && customText.PositionType == GraphicElementText.TextPositionType.Relative)
                {
                    return true;
                }

                return false;
            }
            set
            {
                TextBoxGraphics textBox = Core as TextBoxGraphics;
                GraphicElementText customText = textBox.TextCollection.GetTextElement("Custom");
                // Without a Custom text element the setter does nothing. Otherwise it switches
                // between Relative and FixedPosition and marks the element modified.
                if (customText != null)
                {
                    if (value)
                        customText.PositionType = GraphicElementText.TextPositionType.Relative;
                    else
                        customText.PositionType = GraphicElementText.TextPositionType.FixedPosition;

                    textBox.SetModified();
                }
            }
        }
        
        public void SetDataSource(FrequentAnnotationDataSource dataSource)
        {
            FrequentAnnotationsGraphics fa = Core as FrequentAnnotationsGraphics;
            fa.DataSource = dataSource.ToString();
        }
    }
}
