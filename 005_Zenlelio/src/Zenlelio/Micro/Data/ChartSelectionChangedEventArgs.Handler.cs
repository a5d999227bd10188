/*
 * Delegate signature for handlers of chart selection change notifications.
 */
namespace Zenlelio.Micro.Data
{
    public delegate void ChartSelectionChangedEventHandler(object sender, ChartSelectionChangedEventArgs e);
}
