/*
 * Record pairing a service instance with a window index and an instance index.
 */
namespace Zenlelio.Micro.UI.Service
{	
	public class ZisUiWindowAccessListEntry
	{
		public ZisUIServiceInstance instance ;
		public int windowIndex;
        public int instanceIndex;	
	}

}
