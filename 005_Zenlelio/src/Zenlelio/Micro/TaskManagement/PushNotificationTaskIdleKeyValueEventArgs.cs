/*
 * Idle event arguments whose LatestData is the dictionary given at construction, shown typed,
 * while the base property still returns it as Object.
 */
namespace Zenlelio.Micro.TaskManagement;

using System.Collections.Generic;

public class PushNotificationTaskIdleKeyValueEventArgs<TKey, TData> : PushNotificationTaskIdleEventArgs
{
    public PushNotificationTaskIdleKeyValueEventArgs( IDictionary<TKey, TData> data )
        : base( data )
    { }

    public new IDictionary<TKey, TData> LatestData => (IDictionary<TKey, TData>)base.LatestData;
}
