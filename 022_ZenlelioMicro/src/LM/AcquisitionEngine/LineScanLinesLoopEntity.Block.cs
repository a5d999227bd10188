/*
 * The rest of the line scan's camera event sink: the line scan takes whole images only (one per
 * trigger step), so a camera delivering blocks is not supported, as in the focus map loop.
 */
using System;
using CyriTix;
using Zenlelio.Micro.Hardware;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    public partial class LineScanLinesLoopEntity
    {
        public bool NotifyBlockAvailable(int imageId, object userData, object eventData, SubsetBounds bounds)
        {
            throw new NotSupportedException();
        }
    }
}
