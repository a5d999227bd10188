/*
 * Decodes compressed raw camera frames in each processing item and passes the item on whether or
 * not decoding happened. Camera items have their Image replaced. Other items must carry a wrapped
 * camera image stream, which is decoded and rewrapped with the item's bounds and metadata.
 */
using System.Threading;
using Zenlelio.Micro.Cameras.Primitives;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.RawImageDecoders;

namespace Zenlelio.Micro.Acquisition.Processing
{
    using Zenlelio.Micro.Reflection;

    [Zenlelio.Micro.Reflection.PlugIn(typeof(IProcessingFilter))]
    public class RawDecodeImageFilter : TransformProcessingFilterBase
    {
	private static ILog2 log = Log4NetWrapper.GetLogger(typeof(RawDecodeImageFilter));

	public RawDecodeImageFilter(string filterName) : base(filterName) { }

	protected override void Process(IProcessingItem item, CancellationToken token)
	{
	    // Checked outside the try, so a cancelled item is not delivered downstream.
	    token.ThrowIfCancellationRequested();
	    // An inactive filter forwards items without locking or decoding them.
	    if(!this.IsActive) {
		this.DeliverDownStream(item);
		return;
	    }
	    try {
		this.Update();
		item.Lock();
		if(item is ICameraProcessingItem) { //IPCam processing, PreAcquisitionData
		    var cameraProcessingItem = (item as ICameraProcessingItem);
		    if((cameraProcessingItem.Image != null) && (cameraProcessingItem.Image.DecoderId != CyriTix.Codecs.ZisRawCompression.Uncompressed)) {
			var imgStreamReturn = new CameraImageStream();
			DecoderFactory.DecodeImage(imgStreamReturn, cameraProcessingItem.Image);
			cameraProcessingItem.Image = imgStreamReturn;
		    }
		} else {
		    var camImageStrm = CameraImageStreamToImageSubBlockAdapter.TryUnwrap(item.DataBlock);
		    if(camImageStrm != null) {
			if(camImageStrm.DecoderId != CyriTix.Codecs.ZisRawCompression.Uncompressed) {
			    var imgStreamReturn = new CameraImageStream();
			    DecoderFactory.DecodeImage(imgStreamReturn, camImageStrm);
			    // The acquisition time is copied onto the decoded stream before rewrapping.
			    imgStreamReturn.AcquisitionTime = camImageStrm.AcquisitionTime;
			    item.DataBlock = CameraImageStreamToImageSubBlockAdapter.Wrap(imgStreamReturn, item.Bounds, item.Metadata);
			}
		    } else
			throw new System.NotImplementedException("RawDecodeImageFilter needs CameraImageStream data.");
		}
	    } catch(System.Exception e) {
		// Any failure, including non-camera data, is only logged; the finally block then unlocks
		// the item and delivers it with its data as it was.
		log.ErrorFormat("Process: caught and ignored exception {0}", e.Message);
	    } finally {
		item.Unlock();
		this.DeliverDownStream(item);
	    }
	}
    }
}
