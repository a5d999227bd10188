/*
 * Holds process-wide settings behind one lazily created instance, and opens resource files with a
 * fallback to resources embedded in an assembly. Until a value is assigned, UseIpp and
 * TableDecimalPlaces read the shared Options store on every get. After an assignment, the assigned
 * value wins for the rest of the process, and nothing resets it. GetResource prefers a file on
 * disk; otherwise it resolves a manifest resource name through the private overload, which accepts
 * an exact match or a single suffix match.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Scripting;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
	/// <summary>
	/// Provides access to global application values.
	/// </summary>
	public sealed class ProcessingGlobals
	{
		private static readonly ILog2 logger = Log4NetWrapper.GetLogger(typeof(ProcessingGlobals));
		/// <summary>
		/// Lazy with the default constructor creates the instance on first access to Instance, and
		/// this creation is thread-safe by default.
		/// </summary>
		private static readonly Lazy<ProcessingGlobals> Self = new Lazy<ProcessingGlobals>();
		private bool useIPP;
		/// <summary>
		/// Records that UseIpp was assigned, so even an assigned false overrides the option's
		/// default of true.
		/// </summary>
		private bool useIPPset;

		/// <summary>
		/// Gets the self instance.
		/// </summary>
		public static ProcessingGlobals Instance => Self.Value;

		/// <summary>
		/// Gets or sets a value indicating whether IPP should be used.
		/// </summary>
		public bool UseIpp
		{
			get
			{
				if (useIPPset)
				{
					return useIPP;
				}
				else
				{
					return Options.Instance.GetValue("UseIpp", true);
				}
			}
			set
			{
				useIPPset = true;
				this.useIPP = value;
			}
		}

		/// <summary>
		/// Gets the application root path.
		/// </summary>
		public string AppRootPath => ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.UserData);

		/// <summary>
		/// Opens the given resource file, or a matching embedded resource if the file does not exist.
		/// </summary>
		/// <returns>A stream with the resource content.</returns>
		public static Stream GetResource(FileInfo file, Assembly? assembly = null, string? resourceName = null)
		{
			if (file == null)
			{
				throw new ArgumentNullException(nameof(file));
			}

			Stream? stream = null;
			if (file.Exists)
			{
				logger.DebugFormat("Loading resource file {0}.", file.FullName);
				// The caller owns the returned stream and must dispose it.
				return File.OpenRead(file.FullName);
			}

			if (resourceName == null)
			{
				// Without an explicit name, the file name without its directory is matched.
				resourceName = file.Name;
			}

			if (assembly == null)
			{
				assembly = typeof(ProcessingGlobals).Assembly;
			}

			logger.WarnFormat("Loading embedded resource {0} from assembly {1} as a fallback for the missing file {2}.", resourceName, assembly, file.FullName);
			string? matchedResource = GetResource(assembly, resourceName);
			if (matchedResource == null)
			{
				string message = string.Format("Failed to find resource {0} in assembly {1}.", resourceName, assembly);
				var e = new FileNotFoundException(message, resourceName);
				logger.Error(e);
				throw e;
			}

			// matchedResource comes from GetManifestResourceNames of the same assembly, so it
			// names a resource that exists.
			stream = assembly.GetManifestResourceStream(matchedResource);

			return stream!;
		}

		[CanBeNull]
		private static string? GetResource(Assembly assembly, string embeddedResource)
		{
			var resources = assembly.GetManifestResourceNames();
			if (resources.Length == 0)
			{
				return null;
			}

			// First try exact match. The actual name should be like: "namespace.subnamespace.embeddedResource"
			string? matchedResource = resources.SingleOrDefault(r => r == embeddedResource);
			if (matchedResource != null)
			{
				return matchedResource;
			}

			// Find multiple matches
			var matches = resources.Where(resource => resource.EndsWith(embeddedResource, StringComparison.OrdinalIgnoreCase));
			foreach (string match in matches)
			{
				if (matchedResource == null)
				{
					matchedResource = match;
				}
				else
				{
					var e = new AmbiguousFileNameException(matchedResource, match, "Found more than one resource with name " + embeddedResource);
					logger.Error(e);
					throw e;
				}
			}

			// This is null when no resource ends with the name, and the public overload turns that
			// into a FileNotFoundException.
			return matchedResource;
		}

		/// <summary>
		/// Gets or sets the table decimal places.
		/// </summary>
		public int TableDecimalPlaces
		{
			get
			{
				if (tableDecimalPlacesSet)
				{
					return tableDecimalPlaces;
				}
				else
				{
					// Uses the same override rule as UseIpp: the option NumberOfDecimalPlaces,
					// with a default of 3, is read only until a value is assigned.
					return Options.Instance.GetValue("NumberOfDecimalPlaces", 3);
				}
			}
			set
			{
				tableDecimalPlacesSet = true;
				tableDecimalPlaces = value;
			}
		}

		private int tableDecimalPlaces;
		private bool tableDecimalPlacesSet;
	}
}
