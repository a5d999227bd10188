/*
 * Record pairing a service proxy and instance with a service index and an instance index.
 */
namespace Zenlelio.Micro.UI.Service
{
	public class ZisUiProviderAccessListEntry
	{		
		public ZisUiServiceProviderProxy providerProxy;
		public ZisUIServiceInstance instance;
        public int serviceIndex;
        public int instanceIndex;
	}
}
