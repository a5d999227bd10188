/*
 * Implementers add their FileTypeInfo entries to the pool service they are given.
 */
using Zenlelio.Micro.Document;

namespace Zenlelio.Micro.Interfaces;

public interface IRegisterFileTypeInfos
{
	void RegisterFileTypeInfos(IFileTypeInfoPoolService fileTypeInfoPoolService);
}
