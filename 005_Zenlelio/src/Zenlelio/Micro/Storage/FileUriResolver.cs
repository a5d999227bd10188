using Zenlelio.Micro.Reflection;
using System;

namespace Zenlelio.Micro.Storage
{
    [PlugIn(typeof(IUriResolver))]
    public class FileUriResolver : IUriResolver
    {
        public const string UriScheme = "file";

        string IUriResolver.UriScheme => UriScheme;

        /// <summary>
        /// Any file URI resolves, whether or not the file exists. Its LocalPath becomes the file
        /// name.
        /// </summary>
        public bool TryResolve(Uri uri, out IStorageItem? storageItem)
        {
            if (uri != null && uri.IsFile)
            {
                storageItem = new FileStorageItem(uri.LocalPath);
                return true;
            }

            storageItem = null;
            return false;
        }
    }
}
