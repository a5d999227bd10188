/*
 * Turns absolute link URIs into web addresses. http and ftp links come back unchanged, DOI paths
 * are appended to a fixed resolver address, URN links are dispatched by namespace, and any other
 * scheme gives null. Null or relative links are returned as they are.
 */
namespace Zenlelio.Micro.ViewModels
{
	using System;

	public class UriResolver
	{
		public virtual Uri Resolve(Uri href)
		{
			if (href == null || !href.IsAbsoluteUri)
			{
				return href;
			}

			switch (href.Scheme)
			{
				case "http":
				case "ftp":
					return href;
				case "doi":
					return new Uri("http://dx.doi.org/" + href.AbsolutePath);
				default:
					if (!"URN".Equals(href.Scheme, StringComparison.OrdinalIgnoreCase))
					{
						return null;
					}

					return ResolveUrn(href);
			}
		}

		protected static string GetUrnNamespace(Uri urn)
		{
			string nss;
			// Only the namespace is returned; the namespace-specific part is discarded.
			return ParseUrn(urn, out nss);
		}

		protected static string ParseUrn(Uri urn, out string namespaceSpecificString)
		{
			string ns = string.Empty;
			namespaceSpecificString = string.Empty;

			// For "urn:nbn:de:abc" the path is "nbn:de:abc", and the first colon at index 3 gives
			// namespace "nbn" and rest "de:abc". A missing colon or a non-URN scheme gives an
			// empty namespace, and a trailing colon gives an empty rest.
			if ("urn".Equals(urn.Scheme, StringComparison.OrdinalIgnoreCase))
			{
				string text = urn.AbsolutePath;
				int colon = text.IndexOf(':');

				if (colon == -1)
				{
					return ns;
				}

				ns = text.Substring(0, colon);

				if (text.Length > colon + 1)
				{
					namespaceSpecificString = text.Substring(colon + 1);
				}
			}

			return ns;
		}

		private static Uri ResolveUrn(Uri urn)
		{
			string nss;
			// Upper-cased so the namespace match ignores case.
			string ns = ParseUrn(urn, out nss).ToUpperInvariant();
			string url = null;

			switch (ns)
			{
				case "ISBN":
					// Hyphens are removed and a lowercase x check digit is upper-cased before
					// appending.
					url = "http://www.worldcat.org/isbn/" + nss.Replace("-", string.Empty).Replace('x', 'X');
					break;
				case "ISSN":
					url = "http://www.worldcat.org/issn/" + nss.Replace("-", string.Empty).Replace('x', 'X');
					break;
				case "NBN":
					url = "http://nbn-resolving.de/urn:nbn:" + nss;
					break;
				case "OID":
					url = "http://www.oid-info.com/get/urn:oid:" + nss;
					break;
			}

			// Unknown namespaces give null.
			return url == null ? null : new Uri(url);
		}
	}
}
