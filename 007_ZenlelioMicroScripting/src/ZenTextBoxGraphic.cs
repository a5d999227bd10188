/*
 * Wraps a text box graphic, giving scripts its text and the choice of placing its Custom text
 * element relative to the text or at a fixed position.
 */
using Zenlelio.Micro.Scripting.Enumerations;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Scripting
{
    public class ZenTextBoxGraphic : ZenGraphic
    {
        public ZenTextBoxGraphic()
            : base(ZenGraphicCategory.TextBox)
        {
        }

        public ZenTextBoxGraphic(string text)
            : base(ZenGraphicCategory.TextBox)
        {
            // The constructor sets the text on the new element without calling SetModified, unlike
            // the Text setter.
            TextBoxGraphics textBox = Core as TextBoxGraphics;
            textBox.Text = text;
        }

        public string Text
        {
            get
            {
                TextBoxGraphics textBox = Core as TextBoxGraphics;
                return textBox.Text;
            }
            set
            {
                TextBoxGraphics textBox = Core as TextBoxGraphics;
                textBox.Text = value;
                textBox.SetModified();
            }
        }

        /// <summary>
        /// Set the text box to be placed relative to text
        /// </summary>
        public bool SetBoundRelativeToText
        {
            get
            {
                TextBoxGraphics textBox = Core as TextBoxGraphics;
                GraphicElementText customText = textBox.TextCollection.GetTextElement("Custom");

                // Returns true only when a Custom text element exists and uses Relative
                // positioning; a missing Custom element reads as false.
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
                // With no Custom text element nothing changes and SetModified is not called;
                // otherwise true selects Relative and false selects FixedPosition.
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
    }
}
