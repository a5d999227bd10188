/*
 * Puts a native licensing library behind ILicensingLayer. Each public member calls a private
 * static dispatcher, which chooses the 32-bit or 64-bit DLL import by pointer size. The result
 * then becomes a bool, a log entry or a LicensingLayerException. Native calls report through an
 * error text buffer and a status integer passed by reference. The instance keeps both, plus the
 * feature count, in fields that each call resets first, so concurrent calls on one instance share
 * and overwrite them. Status is preset to 100 and only 0 counts as success, so a call that never
 * writes status is treated as failed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;

namespace Zenlelio.Micro
{
	public class LicensingLayerWrapper : ILicensingLayer
	{

		#region P/Invoke for 32bit version

	    /// <summary>
	    /// Imports from the 32-bit library; each one has a 64-bit twin below with the same entry
	    /// point and signature. .NET loads a DLL only when one of its imports is first called, so
	    /// only the DLL that matches the process bitness is loaded.
	    /// </summary>
	    [DllImport("CommonLicensingLayer32.dll", EntryPoint = "ZenlelioFnpHaspGetHostId", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern Int64 ZenlelioFnpHaspGetHostId32([MarshalAs(UnmanagedType.LPStr)] StringBuilder hostId);

		/// <summary>
		/// Out-parameters follow one pattern: a StringBuilder receives text up to its capacity, and
		/// status is passed by ref so the native side can overwrite it.
		/// </summary>
		[DllImport("CommonLicensingLayer32.dll", EntryPoint = "consume", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern void Consume32(string feature, string version, [MarshalAs(UnmanagedType.LPStr)] StringBuilder error, ref int status);

		/// <summary>
		/// Same as consume plus vendor and notice buffers and an expiry day count passed by ref, so
		/// a value written natively reaches the caller.
		/// </summary>
		[DllImport("CommonLicensingLayer32.dll", EntryPoint = "consumeKeys", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern void ConsumeKeys32(string feature, string version, [MarshalAs(UnmanagedType.LPStr)] StringBuilder error, ref int status, [MarshalAs(UnmanagedType.LPStr)] StringBuilder vendor, [MarshalAs(UnmanagedType.LPStr)] StringBuilder notice, ref Int64 expireDays);

		[DllImport("CommonLicensingLayer32.dll", EntryPoint = "getAvailableFeatureCount", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern void GetAvailableFeatureCount32(ref int i, [MarshalAs(UnmanagedType.LPStr)] StringBuilder error, ref int status);

		[DllImport("CommonLicensingLayer32.dll", EntryPoint = "getAvailableFeatureByIndex", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern void GetAvailableFeatureByIndex32(int i, [MarshalAs(UnmanagedType.LPStr)] StringBuilder feature, [MarshalAs(UnmanagedType.LPStr)] StringBuilder version, [MarshalAs(UnmanagedType.LPStr)] StringBuilder error, ref int status);

		[DllImport("CommonLicensingLayer32.dll", EntryPoint = "getConsumedFeatureCount", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern void GetConsumedFeatureCount32(ref int i, [MarshalAs(UnmanagedType.LPStr)] StringBuilder error, ref int status);

		[DllImport("CommonLicensingLayer32.dll", EntryPoint = "getConsumedFeatureByIndex", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern void GetConsumedFeatureByIndex32(int i, [MarshalAs(UnmanagedType.LPStr)] StringBuilder feature, [MarshalAs(UnmanagedType.LPStr)] StringBuilder version, [MarshalAs(UnmanagedType.LPStr)] StringBuilder error, ref int status);
		
		[DllImport("CommonLicensingLayer32.dll", EntryPoint = "release", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern void Release32([MarshalAs(UnmanagedType.LPStr)] string feature, [MarshalAs(UnmanagedType.LPStr)] StringBuilder error, ref int status);

		[DllImport("CommonLicensingLayer32.dll", EntryPoint = "enableDebugLog", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern void EnableDebugLog32([MarshalAs(UnmanagedType.LPStr)] string path, [MarshalAs(UnmanagedType.LPStr)] string fileName, [MarshalAs(UnmanagedType.LPStr)] StringBuilder error, ref int status);
		
		/// <summary>
		/// Takes a key string and writes its answer into val; unlike the other imports it has no
		/// status parameter.
		/// </summary>
		[DllImport("CommonLicensingLayer32.dll", EntryPoint = "initialize", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern void Initialize32([MarshalAs(UnmanagedType.LPStr)] string key, [MarshalAs(UnmanagedType.LPStr)] StringBuilder val);
		
		[DllImport("CommonLicensingLayer32.dll", EntryPoint = "destroy", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern void Destroy32();
		
		[DllImport("CommonLicensingLayer32.dll", EntryPoint = "heartbeat", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern void Heartbeat32();

		[DllImport("CommonLicensingLayer32.dll", EntryPoint = "getFeatureState", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern void GetFeatureState32(string feature, [MarshalAs(UnmanagedType.LPStr)] StringBuilder error, ref int status);
		

		#endregion P/Invoke for 32bit version

		#region P/Invoke for 64bit version

		/// <summary>
		/// The 64-bit imports mirror the 32-bit block one for one, so a signature change has to be
		/// made in both blocks and in the matching dispatcher.
		/// </summary>
		[DllImport("CommonLicensingLayer64.dll", EntryPoint = "ZenlelioFnpHaspGetHostId", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern Int64 ZenlelioFnpHaspGetHostId64([MarshalAs(UnmanagedType.LPStr)] StringBuilder hostId);

		[DllImport("CommonLicensingLayer64.dll", EntryPoint = "consume", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern void Consume64(string feature, string version, [MarshalAs(UnmanagedType.LPStr)] StringBuilder error, ref int status);

		[DllImport("CommonLicensingLayer64.dll", EntryPoint = "consumeKeys", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern void ConsumeKeys64(string feature, string version, [MarshalAs(UnmanagedType.LPStr)] StringBuilder error, ref int status, [MarshalAs(UnmanagedType.LPStr)] StringBuilder vendor, [MarshalAs(UnmanagedType.LPStr)] StringBuilder notice, ref Int64 expireDays);

		[DllImport("CommonLicensingLayer64.dll", EntryPoint = "getAvailableFeatureCount", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern void GetAvailableFeatureCount64(ref int i, [MarshalAs(UnmanagedType.LPStr)] StringBuilder error, ref int status);

		[DllImport("CommonLicensingLayer64.dll", EntryPoint = "getAvailableFeatureByIndex", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern void GetAvailableFeatureByIndex64(int i, [MarshalAs(UnmanagedType.LPStr)] StringBuilder feature, [MarshalAs(UnmanagedType.LPStr)] StringBuilder version, [MarshalAs(UnmanagedType.LPStr)] StringBuilder error, ref int status);

		[DllImport("CommonLicensingLayer64.dll", EntryPoint = "getConsumedFeatureCount", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern void GetConsumedFeatureCount64(ref int i, [MarshalAs(UnmanagedType.LPStr)] StringBuilder error, ref int status);

		[DllImport("CommonLicensingLayer64.dll", EntryPoint = "getConsumedFeatureByIndex", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern void GetConsumedFeatureByIndex64(int i, [MarshalAs(UnmanagedType.LPStr)] StringBuilder feature, [MarshalAs(UnmanagedType.LPStr)] StringBuilder version, [MarshalAs(UnmanagedType.LPStr)] StringBuilder error, ref int status);
		
		[DllImport("CommonLicensingLayer64.dll", EntryPoint = "release", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern void Release64([MarshalAs(UnmanagedType.LPStr)] string feature, [MarshalAs(UnmanagedType.LPStr)] StringBuilder error, ref int status);

		[DllImport("CommonLicensingLayer64.dll", EntryPoint = "enableDebugLog", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern void EnableDebugLog64([MarshalAs(UnmanagedType.LPStr)] string path, [MarshalAs(UnmanagedType.LPStr)] string fileName, [MarshalAs(UnmanagedType.LPStr)] StringBuilder error, ref int status);
		
		[DllImport("CommonLicensingLayer64.dll", EntryPoint = "initialize", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern void Initialize64([MarshalAs(UnmanagedType.LPStr)] string key, [MarshalAs(UnmanagedType.LPStr)] StringBuilder val);
		
		[DllImport("CommonLicensingLayer64.dll", EntryPoint = "destroy", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern void Destroy64();
		
		[DllImport("CommonLicensingLayer64.dll", EntryPoint = "heartbeat", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern void Heartbeat64();

		[DllImport("CommonLicensingLayer64.dll", EntryPoint = "getFeatureState", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern void GetFeatureState64(string feature, [MarshalAs(UnmanagedType.LPStr)] StringBuilder error, ref int status);
		

		#endregion P/Invoke for 64bit version


		#region P/empty Invoke

		/// <summary>
		/// Capacity of most StringBuilders passed to native code; the interop marshaler hands the
		/// callee a buffer sized from that capacity.
		/// </summary>
		private const int BufferSize = 1024;
		/// <summary>
		/// Multiplier used by LocalHash; it is static, so changing it affects every instance.
		/// </summary>
		private static long hashSeed = 33;

		/// <summary>
		/// Each dispatcher below calls the 64-bit import when IntPtr.Size is greater than 4 (8 in a
		/// 64-bit process) and the 32-bit import otherwise.
		/// </summary>
		private static long ZenlelioFnpHaspGetHostId(StringBuilder hostId)
		{
			if (IntPtr.Size > 4)
				return ZenlelioFnpHaspGetHostId64(hostId);
			else
				return ZenlelioFnpHaspGetHostId32(hostId);
		}

		private static void Consume(string feature, string version, StringBuilder error, ref int status)
		{
			if (IntPtr.Size > 4)
				Consume64(feature, version, error, ref status);
			else
				Consume32(feature, version, error, ref status);
		}
		
		private static void ConsumeKeys(string feature, string version, StringBuilder error, ref int status, StringBuilder vendor, StringBuilder notice, ref long expireDays)
		{
			if (IntPtr.Size > 4)
				ConsumeKeys64(feature, version, error, ref status, vendor, notice, ref expireDays);
			else
				ConsumeKeys32(feature, version, error, ref status, vendor, notice, ref expireDays);
		}


		private static void GetAvailableFeatureCount(ref int i, StringBuilder error, ref int status)
		{
			if (IntPtr.Size > 4)
				GetAvailableFeatureCount64(ref i, error, ref status);
			else
				GetAvailableFeatureCount32(ref i, error, ref status);
		}

		private static void GetAvailableFeatureByIndex(int i, StringBuilder feature, StringBuilder version, StringBuilder error, ref int status)
		{
			if (IntPtr.Size > 4)
				GetAvailableFeatureByIndex64(i, feature, version, error, ref status);
			else
				GetAvailableFeatureByIndex32(i, feature, version, error, ref status);
		}

		private static void GetConsumedFeatureCount(ref int i, StringBuilder error, ref int status)
		{
			if (IntPtr.Size > 4)
				GetConsumedFeatureCount64(ref i, error, ref status);
			else
				GetConsumedFeatureCount32(ref i, error, ref status);
		}

		private static void GetConsumedFeatureByIndex(int i, StringBuilder feature, StringBuilder version, StringBuilder error, ref int status)
		{
			if (IntPtr.Size > 4)
				GetConsumedFeatureByIndex64(i, feature, version, error, ref status);
			else
				GetConsumedFeatureByIndex32(i, feature, version, error, ref status);
		}

		private static void Release(string feature, StringBuilder error, ref int status)
		{
			if (IntPtr.Size > 4)
				Release64(feature, error, ref status);
			else
				Release32(feature, error, ref status);
		}


		private static void EnableDebugLog(string path, string fileName, StringBuilder error, ref int status)
		{
			if (IntPtr.Size > 4)
				EnableDebugLog64(path, fileName, error, ref status);
			else
				EnableDebugLog32(path, fileName, error, ref status);
		}

		/// <summary>
		/// Has no error or status output, so a failure can only surface as an exception, which the
		/// public Initialize turns into false.
		/// </summary>
		private static void Initialize(string key, StringBuilder val)
		{
			if (IntPtr.Size > 4)
				Initialize64(key, val);
			else
				Initialize32(key, val);
		}

		private static void Destroy()
		{
			if (IntPtr.Size > 4)
				Destroy64();
			else
				Destroy32();
		}

		private static void Heartbeat()
		{
			if (IntPtr.Size > 4)
				Heartbeat64();
			else
				Heartbeat32();
		}

		/// <summary>
		/// Reports the state only through status, which VerifyFeatureState passes straight back to
		/// its caller.
		/// </summary>
		private static void GetFeatureState(string feature, StringBuilder error, ref int status)
		{
			if (IntPtr.Size > 4)
				GetFeatureState64(feature, error, ref status);
			else
				GetFeatureState32(feature, error, ref status);
		}

		#endregion

		/// <summary>
		/// Output buffer for the last native call; it is replaced with a fresh empty builder before
		/// each call, so text from an earlier call is not mixed in.
		/// </summary>
		private StringBuilder error;
		/// <summary>
		/// Status of the last native call, where 0 means success; members that check it preset it
		/// to 100 first.
		/// </summary>
		private int status;
		/// <summary>
		/// Feature count from the last AvailableFeatures or ConsumedFeatures query; Uninitialize
		/// resets it to 0.
		/// </summary>
		private int count;

		/// <summary>
		/// Presets status to the same non-zero value each call uses, so nothing reads as success
		/// before a native call has run.
		/// </summary>
		public LicensingLayerWrapper()
		{
			status = 100;
		}

		public int AvailableFeatureCount
		{
			get
			{
				// On a non-zero status the error text is logged as a warning, but returnValue is
				// still returned; it stays 0 unless the native side wrote it.
				error = new StringBuilder(BufferSize);
				status = 100;
				int returnValue = 0;
				GetAvailableFeatureCount(ref returnValue, error, ref status);
				if (status != 0)
				{
					Diagnostics.LocalEventLog.Instance.Add(Diagnostics.LocalEventType.Warning, "Licensor: " + error);
				}
				return returnValue;
			}
		}

		public string HostID
		{
			get
			{
				// The builder has the default capacity. Only its leading digits are kept, up to 10
				// and stopping at the first non-digit, so "12345-AB" gives "12345". An empty
				// result or one starting with a non-digit gives "Not found".
				var builder = new StringBuilder();
				ZenlelioFnpHaspGetHostId(builder);

				int len = 0;
				if (builder.Length > 0)
				{
					for (int i = 0; i < Math.Min(10, builder.Length); i++)
					{
						if (!Char.IsDigit(builder[i]))
							break;
						++len;
					}
				}

				if (len > 0)
					return builder.ToString().Substring(0, len);

				return "Not found";
			}
		}

		public List<LicensingLayerFeature> AvailableFeatures
		{
			get
			{
				// Failures here do not throw. A count failure logs the error text with the status
				// appended and returns the empty list. A failure at one index logs and skips that
				// entry, so the list can be shorter than count.
				List<LicensingLayerFeature> ret = new List<LicensingLayerFeature>();
				error = new StringBuilder(BufferSize);
				status = 100;
				count = 0;

				try
				{
					GetAvailableFeatureCount(ref count, error, ref status);
					if (status != 0)
					{
						Diagnostics.LocalEventLog.Instance.Add(Diagnostics.LocalEventType.Warning, "Licensor: " + error.ToString() + status.ToString());
						return ret;
					}
					// n takes count once, so the loop bound stays at the value read above.
					for (int i = 0, n = count; i < n; i++)
					{
						var feature = new StringBuilder(BufferSize);
						var version = new StringBuilder(BufferSize);
						// Error is replaced for each index so every log entry holds only that
						// index's message. Status is not preset here and still holds the 0 from
						// the previous successful call.
						error = new StringBuilder(BufferSize);
						GetAvailableFeatureByIndex(i, feature, version, error, ref status);
						if (status != 0)
						{
							Diagnostics.LocalEventLog.Instance.Add(Diagnostics.LocalEventType.Warning, "Licensor: " + error.ToString() + status.ToString());
							continue;
						}

						// Each entry gets the default expireDays of 0, and its constructor splits
						// the version text on '|'.
						ret.Add(new LicensingLayerFeature(feature.ToString(), version.ToString()));
					}
				}
				catch (LicensingLayerException exception)
				{
					// Only LicensingLayerException is caught; it is written to the console and
					// rethrown with throw, which keeps the original stack trace.
					Console.WriteLine(exception.Message);
					throw;
				}
				return ret;
			}
		}

		public List<LicensingLayerFeature> ConsumedFeatures
		{
			get
			{
				// Unlike AvailableFeatures, any non-zero status throws a LicensingLayerException
				// with the error text and status, so callers get the full list or an exception.
				List<LicensingLayerFeature> ret = new List<LicensingLayerFeature>();
				error = new StringBuilder(BufferSize);
				status = 100;
				count = 0;
				try
				{
					GetConsumedFeatureCount(ref count, error, ref status);
					if (status != 0)
					{
						throw new LicensingLayerException(error.ToString(), status);
					}

					for (int i = 0, n = count; i < n; i++)
					{
						// These name and version buffers hold 50 and 20 characters, smaller than
						// the 1024 used for available features.
						var feature = new StringBuilder(50);
						var version = new StringBuilder(20);
						error = new StringBuilder(BufferSize);
						GetConsumedFeatureByIndex(i, feature, version, error, ref status);

						if (status != 0)
						{
							throw new LicensingLayerException(error.ToString(), status);
						}

						ret.Add(new LicensingLayerFeature(feature.ToString(), version.ToString()));
					}
				}
				catch (Exception exception)
				{
					// Every exception, including the ones thrown above, is echoed to the console
					// and rethrown unchanged.
					Console.WriteLine(exception.Message);
					throw;
				}
				return ret;
			}
		}

		/// <summary>
		/// Sends a new GUID string as the key and compares the text written into sb with the
		/// decimal form of LocalHash of that GUID. A match or any exception returns false, and any
		/// other answer returns true.
		/// </summary>
		public bool Initialize()
		{
			status = 100;
			try
			{
				// A new GUID on every call gives the native side a different key each time.
				string val = Guid.NewGuid().ToString();
				StringBuilder sb = new StringBuilder(BufferSize);
				Initialize(val, sb);
				if (sb.ToString().ToString().Equals(LocalHash(val).ToString()))
					return false;
			}
			catch (Exception)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Calls the native heartbeat directly; there is no status to check, and exceptions reach
		/// the caller.
		/// </summary>
		public void SendHeartbeat()
		{
		    Heartbeat();
		}

		/// <summary>
		/// Exceptions from the native destroy call are swallowed, so the method always goes on to
		/// reset status and count.
		/// </summary>
		public void Uninitialize()
		{
			try
			{
				Destroy();
			}
			catch
			{
				// there is nothing we can do anyway
			}

			status = 100;
			count = 0;
		}

		/// <summary>
		/// Returns true only when the native call sets status to 0; the error text stays in the
		/// error field and is not reported.
		/// </summary>
		public bool Consume(string feature, string version)
		{
			error = new StringBuilder(BufferSize);
			status = 100;
			Consume(feature, version, error, ref status);
			if (status == 0)
				return true;

			return false;
		}

		/// <summary>
		/// ExpireDays is both input and output, while vendor and notice are filled locally and then
		/// discarded; success again means status 0.
		/// </summary>
		public bool ConsumeKeys(string feature, string version, ref Int64 expireDays)
		{
			error = new StringBuilder(BufferSize);
			status = 100;
			StringBuilder vendor = new StringBuilder(BufferSize);
			StringBuilder notice = new StringBuilder(BufferSize);
			ConsumeKeys(feature, version, error, ref status, vendor, notice, ref expireDays);
			if (status == 0)
				return true;

			return false;
		}

		/// <summary>
		/// A non-zero status throws LicensingLayerException with the native error text, which is
		/// echoed to the console and rethrown.
		/// </summary>
		public void EnableDebugLog(string path, string fileName)
		{
			try
			{
				error = new StringBuilder(BufferSize);
				status = 100;
				EnableDebugLog(path, fileName, error, ref status);
				if (status != 0)
				{
					throw new LicensingLayerException(error.ToString(), status);
				}
			}
			catch (Exception exception)
			{
				Console.WriteLine(exception.Message);
				throw;
			}
		}

		/// <summary>
		/// Returns the raw native status rather than a bool. LmResult starts at 0, not 100, so a
		/// call that leaves it unwritten reads as 0. The local error buffer shadows the field,
		/// leaving the field and shared status untouched and dropping the error text.
		/// </summary>
		public int VerifyFeatureState(string feature)
		{
			int lmResult = 0;
			StringBuilder error = new StringBuilder(BufferSize);
			GetFeatureState(feature, error, ref lmResult);
			return lmResult;
		}

		/// <summary>
		/// Failures are handled as in EnableDebugLog: a non-zero status throws, the message goes to
		/// the console and the exception is rethrown.
		/// </summary>
		public void Release(string feature)
		{
			try
			{
				error = new StringBuilder(BufferSize);
				status = 100;
				Release(feature, error, ref status);
				if (status != 0)
				{
					throw new LicensingLayerException(error.ToString(), status);
				}
			}
			catch (Exception exception)
			{
				Console.WriteLine(exception.Message);
				throw;
			}
		}

		/// <summary>
		/// Polynomial rolling hash over the string's UTF-16 code units with multiplier hashSeed;
		/// for "ab" it gives 33 * 97 + 98 = 3299.
		/// </summary>
		private static Int64 LocalHash(string uuid)
		{
			Int64 hash = 0;

			foreach (char c in uuid)
			{
				// For a 36-character GUID the product goes far beyond the Int64 range, and in an
				// unchecked context it wraps instead of throwing.
				hash = hashSeed * hash + c;
			}

			return hash;
		}
	}
}
