// Stand-in for the acquisition engine's string resources (absent resource assembly): each text is looked up under its key in the library's resource pool; keys without a text read as null, like the other keys of the pool.
namespace StringResources
{
    public static class LMAcquisitionEngineLibrary
    {
        public static string LowLevelProtocolPossibleSolution
        {
            get { return GetString("LowLevelProtocolPossibleSolution"); }
        }

        public static string LowLevelProtocolPossibleSolution2
        {
            get { return GetString("LowLevelProtocolPossibleSolution2"); }
        }

        public static string LowLevelProtocolPossibleSolution3
        {
            get { return GetString("LowLevelProtocolPossibleSolution3"); }
        }

        public static string LowLevelProtocolExperimentTriggerErrorExceeded
        {
            get { return GetString("LowLevelProtocolExperimentTriggerErrorExceeded"); }
        }

        public static string LowLevelProtocolExperimentExposureStartExceeded
        {
            get { return GetString("LowLevelProtocolExperimentExposureStartExceeded"); }
        }

        public static string LowLevelProtocolExperimentExposureEndExceeded
        {
            get { return GetString("LowLevelProtocolExperimentExposureEndExceeded"); }
        }

        private static string GetString(string key)
        {
            return Zenlelio.Micro.Resources.ResourceStrings.ResourceManager.GetString("LMAcquisitionEngineLibrary." + key);
        }
    }
}
