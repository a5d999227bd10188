/*
 * Loads the emitter control and filters its available emitter classes view. Null items and strings
 * that are empty or only whitespace are hidden from the list.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Controls {
    /// <summary>
    /// Interaction logic for ExemlEmitterControl.xaml
    /// </summary>
    public partial class ExemlEmitterControl : ExtendedUserControl {
        public ExemlEmitterControl() {
            InitializeComponent();
            if (FindResource("availableEmitterClasses") is CollectionViewSource availableEmitterClasses) {
                availableEmitterClasses.Filter += (sender, args) => args.Accepted = !IsNullOrEmpty(args.Item);
            }
        }


        static bool IsNullOrEmpty(object item) {
            // A string is hidden when it is blank after trimming, so "  " is filtered out. Any
            // other item is hidden only when it is null.
            return item is string stringItem ? stringItem.Trim().Length == 0 : item == null;
        }
    }
}
