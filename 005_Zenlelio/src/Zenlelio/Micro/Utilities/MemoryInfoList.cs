/*
 * Observable collection of measurement items; bound WPF views see additions and removals.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using
 System.Windows.Documents;


namespace Zenlelio.Micro.Utilities
{
    public class MemoryInfoList : ObservableCollection<MemoryInfoItem>
    {}
}
