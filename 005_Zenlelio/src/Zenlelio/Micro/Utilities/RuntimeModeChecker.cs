using System;
using System.Collections.Generic;

namespace Zenlelio.Micro.Utilities;

public static class RuntimeModeChecker
{
    /// <summary>
    /// Re-reads and scans the command line on every access, while IsInUnitTestMode is computed only
    /// once.
    /// </summary>
    public static bool IsInDesignMode { get { return SafeGetIsInDesignMode(); } }
    
    private static bool SafeGetIsInDesignMode()
    {
        // It would probably be nice to use System.ComponentModel.DesignerProperties.IsInDesignMode here,
        // but DesignerProperties is not a .net core supported type.
        
        var commandLine = Environment.CommandLine.ToLowerInvariant();

        // Each name is a case-insensitive substring test against the whole command line, so it
        // also matches inside paths or arguments.
        var designModeExeNames = new List<string> { "psl.exe", "xdesproc.exe", };

        foreach (var designModeExeName in designModeExeNames)
        {
            if (commandLine.Contains(designModeExeName))
            {
                return true;
            }
        }

        return false;
    }

    private static bool SafeGetIsInUnitTestMode()
    {
        // Unit test mode will cause the command line to reference 'testhost.dll' or 'testhost.exe'
        var commandLine = Environment.CommandLine.ToLowerInvariant();

        var unitTestExeNames = new List<string> { "testhost.", "resharpertestrunner", "dtaexecutionhost.exe" };

        foreach (var unitTestExeName in unitTestExeNames)
        {
            if (commandLine.Contains(unitTestExeName))
            {
                return true;
            }
        }

        // Or it will cause the command line to reference 'vstest.?.exe', which is the driver for unit tests from VS.
        return commandLine.Contains("vstest.");
    }

    /// <summary>
    /// Evaluated once when the type is initialized, so later reads cost nothing.
    /// </summary>
    public static bool IsInUnitTestMode { get; } = SafeGetIsInUnitTestMode();
}
