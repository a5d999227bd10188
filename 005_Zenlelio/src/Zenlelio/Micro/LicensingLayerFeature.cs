/*
 * Holds one licensed feature: its name, a version list parsed from a pipe-separated string, a
 * single version that can be set separately, and an expiry day count that defaults to zero.
 */
using System;

namespace Zenlelio.Micro
{
	public class LicensingLayerFeature
	{
		public LicensingLayerFeature(string feature, string availableVersions, long expireDays = 0)
		{
			this.feature = feature;
			// Empty segments are dropped, so "a||b" gives two entries; a null availableVersions
			// throws here.
			this.versions = availableVersions.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
		    this.expireDays = expireDays;
		}

        private string feature;
        
        private string version;
		public string Feature
		{
			get { return feature; }
		}

		private string[] versions;

		public string[] Versions
		{
			get { return versions; }
		}

	    public string Version
	    {
	        get { return version; }
	        set { version = value; }
	    }

	    private long expireDays = 0;
	    public long ExpireDays 
        {
	       get { return expireDays; }
           set { expireDays = value; }
	    }
	}
}
