/*
 * Names the .NET framework versions: Unknown, Net2_0 or Net4_0.
 */
namespace Zenlelio.Micro.Utilities
{
	public enum FrameworkVersion {
		Unknown,
		Net2_0,
		Net4_0
	}
}
