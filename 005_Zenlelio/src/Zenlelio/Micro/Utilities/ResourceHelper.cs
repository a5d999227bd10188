using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Zenlelio.Micro.Utilities
{
	/// <summary>
	/// Methods to help managing resources.
	/// </summary>   
	public static class ResourceHelper
	{
		/// <summary>
		/// Loads a bitmap embedded in the specified assembly.
		/// </summary>
		/// <param name="assembly">Assembly containing the resource</param>
		/// <param name="key">Key of resource</param>
		/// <returns>The loaded bitmap.</returns>
		public static BitmapSource LoadBitmapFromResource(Assembly assembly, string key)
		{
			Uri resourceUri = GetResourceUri(assembly, key);
			Stream stream = System.Windows.Application.GetResourceStream(resourceUri).Stream;
			var image = new BitmapImage();
			image.BeginInit();
			image.StreamSource = stream;
			image.EndInit();
			return image;
		}

		/// <summary>
		/// Retrieves the Uri to a resource embedded in the specified assembly.
		/// </summary>
		/// <param name="assembly">Assembly containing the resource</param>
		/// <param name="key">Key of resource</param>
		/// <returns>The Uri of the resource.</returns>
		public static Uri GetResourceUri(Assembly assembly, string key)
		{
			string assemblyName = assembly.GetName().Name;
			string s = string.Format("{0};component/Resources/{1}", assemblyName, key);
			return new Uri(s, UriKind.RelativeOrAbsolute);
		}
	}
}
