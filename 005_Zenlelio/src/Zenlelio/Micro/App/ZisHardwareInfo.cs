#region System references
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
#endregion

// Zenlelio.Micro references
using Zenlelio.Micro.App;
using Zenlelio.Micro.Common;
using Zenlelio.Micro.Interface;
using Zenlelio.Micro.UI;
using Zenlelio.Micro.Win32;

namespace Zenlelio.Micro.App {
  /// <summary>
  /// Class to hold hardware Informations
  /// </summary>
  public class ZisHardwareInfo : ObservableCollection<DataHolder> {
    #region Private Members

    /// <summary>
    /// Each figure is held in a DataHolder that is also an entry of this collection, so the typed
    /// properties and bound lists read the same objects.
    /// </summary>
    DataHolder totalPhysicalMemory;
    DataHolder availablePhysicalMemory;

    // Hard Disk
    DataHolder totalDiskSpace;
    DataHolder freeDiskSpace;

    // Memory Resources
    DataHolder resources;

    DataHolder tmpDirectory;
    DataHolder tempDirectory;
    DataHolder swapDirectory;
    #endregion Private Members

    #region Public Methods

    /// <summary>
    /// Initializes a new instance of the <see cref="ZisHardwareInfo"/> class.
    /// </summary>
    public ZisHardwareInfo() {
      totalPhysicalMemory = new DataHolder("TotalPhysicalMemory");
      availablePhysicalMemory = new DataHolder("AvailablePhysicalMemory");

      // Hard Disk
      totalDiskSpace = new DataHolder("TotalDiskSpace");
      freeDiskSpace = new DataHolder("FreeDiskSpace");

      // Memory Resources
      resources = new DataHolder("Resources");

      tmpDirectory = new DataHolder("TmpDirectory");
      tempDirectory = new DataHolder("TempDirectory");
      swapDirectory = new DataHolder("SwapDirectory");

      // Fill our collection
      this.Add(totalPhysicalMemory);
      this.Add(availablePhysicalMemory);

      this.Add(totalDiskSpace);
      this.Add(freeDiskSpace);
      this.Add(resources);

      this.Add(tmpDirectory);
      this.Add(tempDirectory);
      this.Add(swapDirectory);

      // Runs after every holder is added, so the first values land in entries already in the
      // collection. Call Update again to refresh the figures.
      this.Update();
    }


    /// <summary>
    /// Update values of the spport data holder
    /// </summary>
    public void Update() {
      // The memory figures are divided by 1048576 (2^20) and rounded down to whole megabytes, e.g.
      // 2,147,483,648 bytes gives "2048 MB".
      MemoryInfo status = new MemoryInfo();
      long tmpMemory;
      tmpMemory = status.TotalPhysicalMemory / 1048576;
      totalPhysicalMemory.Data = tmpMemory.ToString() + " MB";
      tmpMemory = status.AvailablePhysicalMemory / 1048576;
      availablePhysicalMemory.Data = tmpMemory.ToString() + " MB";

      String sTotalDiskSpace = null;
      String sFreeDiskSpace = null;

			Int64 totalSize = 0;
			Int64 totalFree = 0;
 
			// Only fixed drives count; removable, optical and network drives are skipped and never
			// queried.
			foreach (String drive in Environment.GetLogicalDrives()) {
				DriveInfo di = new DriveInfo(drive);
				if (di.DriveType == DriveType.Fixed && di.IsReady) {
					Int64 diTotal = di.TotalSize / 1048576;
					// The separator is added only from the second drive on, giving e.g. "100 MB
					// (C:\) + 50 MB (D:\) = 150 MB Total".
					if ((sTotalDiskSpace != null) && (sTotalDiskSpace.Length > 0)) sTotalDiskSpace += " + ";
          sTotalDiskSpace += diTotal + " MB (" + di.Name + ") ";
    
					// Sums megabytes already rounded down per drive, so the total can be a little
					// below the combined bytes divided once.
					totalSize += diTotal;
					Int64 diTotalFree = di.TotalFreeSpace / 1048576;
					if ((sFreeDiskSpace != null) && (sFreeDiskSpace.Length > 0)) sFreeDiskSpace += " + ";
					sFreeDiskSpace += diTotalFree + " MB (" + di.Name + ") ";
					totalFree += diTotalFree;
				}
			}
			
      // With no fixed drive both strings are still null here, and concatenation yields just "= 0
      // MB Total".
      sTotalDiskSpace += "= " + totalSize + " MB Total";
      sFreeDiskSpace += "= " + totalFree + " MB Total";
     
      totalDiskSpace.Data = sTotalDiskSpace;
      freeDiskSpace.Data = sFreeDiskSpace;
     
      // Get handle to own process
      IntPtr handle = Process.GetCurrentProcess().Handle;
      // Query USER resources
      UInt32 gdiUserResources = API.GetGuiResources(handle, 1);
      // Query GDI resources
      UInt32 gdiResources = API.GetGuiResources(handle, 0);

      // Example: 120 GDI and 45 USER objects give "120 Gdi + 45 User = 165 Total".
      resources.Data = gdiResources + " Gdi + " + gdiUserResources + " User = " + (gdiResources + gdiUserResources) + " Total";

             // Get tmp, temp and swap directory
      string directoryName = Environment.ExpandEnvironmentVariables("%TMP%");
      // ExpandEnvironmentVariables leaves an undefined variable's reference unchanged, so an
      // unchanged result means the variable is unset and an empty string is stored.
      if (directoryName != "%TMP%")
        tmpDirectory.Data = directoryName;
      else
        tmpDirectory.Data = "";
      directoryName = Environment.ExpandEnvironmentVariables("%TEMP%");
      if (directoryName != "%TEMP%")
        tempDirectory.Data = directoryName;
      else
        tempDirectory.Data = "";
      directoryName = Environment.ExpandEnvironmentVariables("%SWAP%");
      if (directoryName != "%SWAP%")
        swapDirectory.Data = directoryName;
      else
        swapDirectory.Data = "";
    }


    /// <summary>
    /// Total physical memory installed
    /// </summary>
    public string TotalPhysicalMemory {
      get { return totalPhysicalMemory.Data as string; }
    }

   
    /// <summary>
    /// Available physical memory installed
    /// </summary>
    public string AvailablePhysicalMemory {
      get { return availablePhysicalMemory.Data as string; }
    }


    /// <summary>
    /// Total disk space
    /// </summary>
    public string TotalDiskSpace {
      get { return totalDiskSpace.Data as string; }
    }


    /// <summary>
    /// Free disk space
    /// </summary>
    public string FreeDiskSpace {
      get { return freeDiskSpace.Data as string; }
    }


    /// <summary>
    /// Resources for current process
    /// </summary>
    public string Resources {
      get { return resources.Data as string; }
    }


    /// <summary>
    /// Temp directory of user
    /// </summary>
    public string TmpDirectory {
      get { return tmpDirectory.Data as string; }
    }


    /// <summary>
    /// Temp directory of user
    /// </summary>
    public string TempDirectory {
      get { return tempDirectory.Data as string; }
    }


    /// <summary>
    /// Swap directory of user
    /// </summary>
    public string SwapDirectory {
      get { return swapDirectory.Data as string; }
    }

    #endregion
  }
}
