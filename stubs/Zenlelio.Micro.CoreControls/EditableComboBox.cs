// Stand-in for EditableComboBox of the absent control library Zenlelio.Micro.CoreControls: a combo box whose text the user may type as well as pick from its list.
using System.Windows.Controls;

namespace Zenlelio.Micro.CoreControls
{
    public class EditableComboBox : ComboBox
    {
        public EditableComboBox()
        {
            IsEditable = true;
        }
    }
}
