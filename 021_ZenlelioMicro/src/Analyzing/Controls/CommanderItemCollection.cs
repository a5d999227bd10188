/*
 * Searches the collection for an item by name and returns the first item whose Name equals the
 * given string, or null.
 */
namespace Zenlelio.Micro.Analyzing.Controls
{
    using System.Collections.ObjectModel;
    using Zenlelio.Micro.Reflection;

    /// <summary>
    /// コマンダーの集合クラス
    /// </summary>
    internal class CommanderItemCollection : ObservableCollection<CommanderItem>
    {
       public CommanderItem ComFind(string name)
        {
            // The scan is linear and the equality check is ordinal and case-sensitive.
            foreach (CommanderItem item in this)
            {
                if (item.Name == name)
                {
                    return item;
                }
            }

            return null;
        }
    }
}
