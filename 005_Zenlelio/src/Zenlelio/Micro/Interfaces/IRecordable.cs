/*
 * Objects that raise Record events carrying RecordEventArgs for recording.
 */
using System;

namespace Zenlelio.Micro.Interfaces
{
    public interface IRecordable
    {
        event EventHandler<RecordEventArgs> Record;
    }
}
