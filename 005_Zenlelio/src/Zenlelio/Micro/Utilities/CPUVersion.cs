/*
 * Names the CPU targets: Unknown, AnyCPU, x86 or x64.
 */
namespace Zenlelio.Micro.Utilities
{
	public enum CPUVersion {
		Unknown,
		AnyCPU,
		x86,
		x64
	}
}
