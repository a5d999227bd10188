using System;
using System.Globalization;
using System.IO;
using Microsoft.Win32;

namespace Zenlelio.Micro
{
	/// <summary>
	/// This class supports the User Interface to log messages.
	/// </summary>
	public class UILogger
	{
		// ######################################################################

		// Member (data) variables
		//
		private const string LogFileSuffix	= "txt";
		protected static UILogger logger;
		private bool InitializedSuccessfully;
		private string userDataPath;
		private string LogFileFullNameAndPath;
		private string LogFilePath;
		private string LogFileStartTime;
		private int LogFileFileNumber = 1;
		private string lastServiceName;
		private DateTime lastServiceTime;
		private bool outputInConsole;
		private bool printTime;
		private string purpose= "UiLoggingZEN2011";
		private double valueDelayTime = 5;
		private long maxFileSize = 100000;

		public bool OutputInConsole
		{
			get { return this.outputInConsole; }
			set { this.outputInConsole = value; }
		}

		public bool PrintTime
		{
			get { return this.printTime; }
			set { this.printTime = value; }
		}

		public string Purpose
		{
			get { return this.purpose; }
			set { this.purpose = value; }
		}

		public double ValueDelayTime
		{
			get { return this.valueDelayTime; }
			set { this.valueDelayTime = value; }
		}
		
		public long MaxFileSize
		{
			get { return this.maxFileSize; }
			set { this.maxFileSize = value; }
		}

		///
		/// The Singleton constructor has no parameters so we need to tell the logger what the purpose of the log file is
		/// via the public property 
		/// <see cref="Purpose">
		///	
		/// This can also couple the error logger directly to the class for which we want to log error messages and we can
		/// omit the temporary initializatoin in the constructor of the respective class.
		/// The property
		/// <see cref="Purpose">
		///
		///
		protected UILogger()
		{
			// Initialization of class specific member variables
			//

			this.InitializedSuccessfully = false;
			this.printTime = true;
		}

		public static UILogger Current
		{
			get
			{
				if (logger == null)
				{
					logger = new UILogger();
				}
				// This runs again on every access while initialization has not succeeded. That
				// includes after WriteString cleared the flag, so logging then resumes under a new
				// start-time folder with file number unchanged.
				if (!logger.InitializedSuccessfully)
				{
					try
					{
						logger.userDataPath= System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
						logger.userDataPath= Path.Combine(logger.userDataPath, "Carl Zenlelio");
						logger.userDataPath= Path.Combine(logger.userDataPath, "AimApplication");
						logger.userDataPath= Path.Combine(logger.userDataPath, "Data");

						// We name the log files with the date and time of the begin of the log file.
						//
						logger.LogFileStartTime = DateTime.Now.ToString("yyyy-MM-dd HH-mm");
						// Purpose and the start time are fixed into the path here, so Purpose must
						// be set before the first access to Current. Changing it later does not
						// move an already initialized log.
						logger.LogFilePath= logger.userDataPath + @"\" + logger.Purpose + @"\" + logger.LogFileStartTime;

						// This gives, for example, Data\UiLoggingZEN2011\yyyy-MM-dd
						// HH-mm\yyyy-MM-dd HH-mm_UiLoggingZEN2011_1.txt.
						logger.LogFileFullNameAndPath = BuildFileNameString(logger.LogFilePath, logger.LogFileStartTime + "_" + logger.Purpose, logger.LogFileFileNumber.ToString(), UILogger.LogFileSuffix);
						logger.lastServiceTime = DateTime.Now;
						logger.lastServiceName = "Unknown";
						logger.InitializedSuccessfully = true;
						logger.ValueDelayTime = ReadOrKeep(GetValueDelayTime, logger.ValueDelayTime);
						logger.MaxFileSize = ReadOrKeep(GetMaxFileSize, logger.MaxFileSize);
					}
					catch (IOException)
					{
						// Ignore
						// We would loose the logging capability.
						//
						logger.LogFileFullNameAndPath = String.Empty;
						logger.InitializedSuccessfully = false;
					}
				}

				return logger;
			}
		}

		/// <summary>
		/// Builds LogFileName string.
		/// </summary>
		/// <param name="BasePath">
		/// class for log file path
		/// </param>
		/// <param name="BaseFileName">
		/// class for base file name
		/// </param>
		/// <param name="FileNameNumber">
		/// class for file name number
		/// </param>
		/// <param name="FileNameSuffix">
		/// class for file suffix
		/// </param>
		private static string BuildFileNameString(string BasePath, string BaseFileName, string FileNameNumber, string FileNameSuffix)
		{
			string LogFileNameString;

			LogFileNameString = BasePath + @"\" + BaseFileName + "_" + FileNameNumber + "." + FileNameSuffix;
			return(LogFileNameString);
		}
       
		/// <summary>
		/// Reads a registry setting through read; a value that can't be converted keeps current.
		/// </summary>
		private static T ReadOrKeep<T>(Func<T> read, T current)
		{
			try
			{
				return read();
			}
			catch (FormatException) { }
			catch (InvalidCastException) { }
			catch (OverflowException) { }
			return current;
		}

		private static double GetValueDelayTime()
		{
			double	valueDelayTime = 5;	// default, [sec]
			RegistryKey microKey= null;

			microKey =Registry.LocalMachine.OpenSubKey(@"Software\Carl Zenlelio Jena GmbH\UI", false);
			if (microKey != null)
			{
				// The registry value is converted with the invariant culture, so a string value
				// must use '.' as the decimal separator. A value that cannot be converted throws.
				try
				{
					valueDelayTime = Convert.ToDouble(microKey.GetValue("ValueDelayTime", valueDelayTime), CultureInfo.InvariantCulture);
				}
				finally
				{
					microKey.Close();
				}
			}
			return valueDelayTime;
		}

		private static long GetMaxFileSize()
		{
			double	valueLength = 100000;	// default, [characters]
			RegistryKey microKey= null;

			microKey =Registry.LocalMachine.OpenSubKey(@"Software\Carl Zenlelio Jena GmbH\UI", false);
			if (microKey != null)
			{
				try
				{
					valueLength = Convert.ToDouble(microKey.GetValue("SingleLogFileSize", valueLength), CultureInfo.InvariantCulture);
				}
				finally
				{
					microKey.Close();
				}
			}
			// The fraction is truncated, so 1500.9 becomes 1500.
			return (long)valueLength;
		}
		
		
		
		public bool WriteString(string serviceName, string LogString)
		{
			DateTime actualTime= DateTime.Now;

			// A message is skipped only when it comes from the same service as the previous one
			// and within ValueDelayTime seconds of it. Duration() makes the gap absolute, so a
			// clock set backwards also counts as a gap. With a 5 s delay, a repeat at 3 s is
			// dropped and one at 6 s is written.
			if (!serviceName.Equals(this.lastServiceName) || (actualTime - logger.lastServiceTime).Duration() > TimeSpan.FromSeconds(logger.ValueDelayTime))
			{
				this.lastServiceName = serviceName;
				// The time is only refreshed when a message is written. Steady repeats every 3 s
				// therefore still get one line about every 6 s.
				logger.lastServiceTime= actualTime;
				return WriteString(LogString);
			}
			this.lastServiceName = serviceName;
			// False here means the message was suppressed, not that logging failed.
			return (false);
		} // End of WriteString(...) 

		public bool WriteString(string LogString)
		{
			if (logger.InitializedSuccessfully)
			{
				try
				{
					string LogStringWithTimestamp;
					if (this.printTime)
					{
						LogStringWithTimestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " - " + LogString.Clone();
					}
					else
					{
						LogStringWithTimestamp = LogString;
					}

					#region Check if the Log file size is exceeded and open a new log file, if necessary
					try
					{
						// Determine if the path already exists, and create it only if it haven't.
						//
						if (!Directory.Exists(logger.LogFilePath))
						{
							Directory.CreateDirectory(logger.LogFilePath);
						}
						if (File.Exists(logger.LogFileFullNameAndPath))
						{
							FileInfo fileInfo= new FileInfo(logger.LogFileFullNameAndPath);
							long fileLength = fileInfo.Length;
							// The size is checked before the write, so a file always exceeds the
							// limit by up to one line before rolling over. With a limit of 100000
							// and a file of 100001 bytes, the next line goes to file _2.
							if (fileLength > logger.MaxFileSize)
							{
								logger.LogFileFileNumber++;
								logger.LogFileFullNameAndPath = BuildFileNameString(logger.LogFilePath, logger.LogFileStartTime + "_" + logger.Purpose, logger.LogFileFileNumber.ToString(), UILogger.LogFileSuffix);
								// atomatic read out of the registry settings
								logger.ValueDelayTime = ReadOrKeep(GetValueDelayTime, logger.ValueDelayTime);
								// Determine if the path already exists, and create it only if it haven't.
								//
								if (!Directory.Exists(logger.LogFilePath))
								{
									Directory.CreateDirectory(logger.LogFilePath);
								}
							}
						}
					}
					catch (UnauthorizedAccessException ex)
					{
						Console.WriteLine("The caller does not have the required permission.  -or- path specified aread-only file or directory. " + ex);
						// Clearing the flag stops writing until the next access to Current
						// re-initializes.
						logger.InitializedSuccessfully = false;
					}
					catch (ArgumentException ex)
					{
						Console.WriteLine("path is a zero-length string, contains only white space, or contains one or more invalid characters as defined by System.IO.Path.InvalidPathChars. " + ex);
						logger.InitializedSuccessfully = false;
					}
					catch (PathTooLongException ex)
					{
						Console.WriteLine("The specified path, file name, or both exceed the system-defined maximum ... " + ex);
						logger.InitializedSuccessfully = false;
					}
					catch (DirectoryNotFoundException ex)
					{
						Console.WriteLine("path is a zero-length string, contains only white space, or contains one or more invalid characters as defined by System.IO.Path.InvalidPathChars. " + ex);
						// A missing folder is recreated and logging stays enabled.
						Directory.CreateDirectory(logger.LogFilePath);
						logger.InitializedSuccessfully = true;
					}
					catch (FileNotFoundException ex)
					{
						Console.WriteLine("The file specified in path was not found. " + ex);
						Directory.CreateDirectory(logger.LogFilePath);
						logger.InitializedSuccessfully = true;
					}
					catch (NotSupportedException ex)
					{
						Console.WriteLine("NotSupportedException... " + ex);
						logger.InitializedSuccessfully = false;
					}
					#endregion
					if (logger.InitializedSuccessfully)
					{
						// The file is opened in append mode and closed after every line. No handle
						// is held between calls.
						using (StreamWriter sw = new StreamWriter(logger.LogFileFullNameAndPath, true))
						{
							sw.WriteLine(LogStringWithTimestamp);
						}

						// debugging only
						if (logger.OutputInConsole)
						{
							Console.WriteLine(LogStringWithTimestamp);
						}
					}
				}
				catch (UnauthorizedAccessException ex)
				{
					Console.WriteLine("The caller does not have the required permission.  -or- path specified aread-only file or directory. " + ex);
				}
				catch (ArgumentException ex)
				{
					Console.WriteLine("path is a zero-length string, contains only white space, or contains one or more invalid characters as defined by System.IO.Path.InvalidPathChars. " + ex);
				}
				catch (PathTooLongException ex)
				{
					Console.WriteLine("The specified path, file name, or both exceed the system-defined maximum ... " + ex);
				}
				catch (DirectoryNotFoundException ex)
				{
					Console.WriteLine("path is a zero-length string, contains only white space, or contains one or more invalid characters as defined by System.IO.Path.InvalidPathChars. " + ex);
				}
				catch (FileNotFoundException ex)
				{
					Console.WriteLine("The file specified in path was not found. " + ex);
				}
				catch (NotSupportedException ex)
				{
					Console.WriteLine("NotSupportedException... " + ex);
				}
				catch (IOException ex)
				{
					Console.WriteLine("IOException... " + ex);
				}
				// True only means the logger was initialized on entry. Write failures caught above
				// still return true.
				return (true);
			}
			return (false);
		} // End of WriteString(string LogString) 
		// ######################################################################
	}
}
