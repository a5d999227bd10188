using System.Collections.Generic;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Document;

/// <summary>
/// The service of the file type pool: hands each call to the static <see cref="FileTypeInfoPool"/>.
/// </summary>
[RegisterService(typeof(IFileTypeInfoPoolService))]
public class FileTypeInfoPoolService : IFileTypeInfoPoolService
{
	public IEnumerable<FileTypeInfo> Items => FileTypeInfoPool.Items;

	public FileTypeInfo GetInfo(string fileName) => FileTypeInfoPool.GetInfo(fileName);

	public void AddInfo(FileTypeInfo info) => FileTypeInfoPool.AddInfo(info);
}
