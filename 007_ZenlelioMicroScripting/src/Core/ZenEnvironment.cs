/*
 * Gives scripts read-only facts about the running program: its full name, a version number, and
 * special folder paths found by converting the scripting folder enum to the application's enum.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Scripting.Enumerations;
using Zenlelio.Micro.Scripting.Core;

namespace Zenlelio.Micro.Scripting.Core
{
    public class ZenEnvironment : StandardOleMarshalObject
    {
        /// <summary>
        /// Nothing in the class reassigns this field, so Version always reports 10.
        /// </summary>
        private int version = 10;

        public string ProgramFullName
        {
            get { return Application.ApplicationContext.ProgramFullName; }
        }

        public int Version
        {
            get { return version; }
        }

        public string GetFolderPath(ZenSpecialFolder folder)
        {
            return ApplicationEnvironment.Instance.GetFolderPath(folder.ToBaseEnum());
        }
    }
}
