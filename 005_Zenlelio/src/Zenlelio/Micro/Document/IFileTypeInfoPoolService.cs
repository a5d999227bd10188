/*
 * Service pooling FileTypeInfo entries: AddInfo adds one, and GetInfo looks one up by file name.
 */
using System.Collections.Generic;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Document;

public interface IFileTypeInfoPoolService : IService
{
	IEnumerable<FileTypeInfo> Items { get; }

	FileTypeInfo GetInfo(string fileName);

	void AddInfo(FileTypeInfo info);
}
