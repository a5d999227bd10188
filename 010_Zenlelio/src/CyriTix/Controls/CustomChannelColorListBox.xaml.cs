/*
 * A list box for custom channel colors that also owns a separate Popup instance, created with the
 * control.
 */
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Zenlelio.Micro.CoreControls;
using CyriTix.View;
using Zenlelio.Micro.ViewModels;

namespace CyriTix.Controls
{
    public partial class CustomChannelColorListBox : ListBox
    {
        public CustomChannelColorListBox()
        {
            InitializeComponent();
            // The field initializer has already created the popup before this body runs, so its
            // Uid can be set directly here.
            textEditPopup.Uid = "CustomChannelColorTextEditPopupUid";
        }

        private readonly Popup textEditPopup = new Popup();
    }
}
