/*
 * The processing container of the scripting API (Zen.Processing). It hands out the function
 * containers, each built on first read, and the one ProcessingCore that runs the functions. It puts a
 * script's settings object onto a processing function (FunctionSettingsHelper): the values the script
 * set, function-wide ones first, then those for all channels, then those of single channels; a name in
 * the type map is converted to the processing type it names (enums by member name). ProcessingCore
 * registers each run before starting it and then waits here until the run, with the work its wrappers
 * do when it ends, has completed; a thread with a message loop keeps pumping it while it waits, since
 * the completion is posted to that thread.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Threading;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Reflection;
using Zenlelio.Micro.Scripting.Enumerations;
using Zenlelio.Micro.Scripting.ProcessingSettings;

namespace Zenlelio.Micro.Scripting.Core
{
    /// <summary>
    /// A common container class for image processing methods.
    /// </summary>
    public class ZenProcessing : StandardOleMarshalObject
    {
        #region Members
        static ProcessingCore processingCore;
        Adjust adjust;
        Arithmetics arithmetics;
        Binary binary;
        Filtering filtering;
        Morphology morphology;
        Segmentation segmentation;
        Transformation transformation;
        Utilities utilities;

        /// <summary>
        /// One completion signal per registered run, set when the run's Completed event arrives.
        /// </summary>
        readonly Dictionary<GeneralizedFunction, ManualResetEvent> runs = new Dictionary<GeneralizedFunction, ManualResetEvent>();
        #endregion Members

        #region Properties
        /// <summary>
        /// Container class for adjustment methods.
        /// </summary>
        public Adjust Adjust
        {
            get { if (adjust == null) adjust = new Adjust(); return adjust; }
        }

        /// <summary>
        /// Container class for arithmetic methods.
        /// </summary>
        public Arithmetics Arithmetics
        {
            get { if (arithmetics == null) arithmetics = new Arithmetics(); return arithmetics; }
        }

        /// <summary>
        /// Container class for binary methods.
        /// </summary>
        public Binary Binary
        {
            get { if (binary == null) binary = new Binary(); return binary; }
        }

        /// <summary>
        /// Container class for filtering.
        /// </summary>
        public Filtering Filter
        {
            get { if (filtering == null) filtering = new Filtering(); return filtering; }
        }

        /// <summary>
        /// Container class for morphology methods.
        /// </summary>
        public Morphology Morphology
        {
            get { if (morphology == null) morphology = new Morphology(); return morphology; }
        }

        /// <summary>
        /// Container class for segmentation methods.
        /// </summary>
        public Segmentation Segmentation
        {
            get { if (segmentation == null) segmentation = new Segmentation(); return segmentation; }
        }

        /// <summary>
        /// Container class for transformations.
        /// </summary>
        public Transformation Transformation
        {
            get { if (transformation == null) transformation = new Transformation(); return transformation; }
        }

        /// <summary>
        /// Container class for utilities.
        /// </summary>
        public Utilities Utilities
        {
            get { if (utilities == null) utilities = new Utilities(); return utilities; }
        }

        /// <summary>
        /// The shared processing core that runs the processing functions.
        /// </summary>
        internal static ProcessingCore ProcessingCore
        {
            get { if (processingCore == null) processingCore = new ProcessingCore(); return processingCore; }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Puts the values a script set in a settings object onto the function.
        /// </summary>
        /// <param name="setting">The script's settings.</param>
        /// <param name="function">The function, its inputs already set (they give the channel count).</param>
        /// <param name="typeMap">Setting name to the processing type its value must be converted to; may be null.</param>
        internal static void FunctionSettingsHelper(FunctionSetting setting, ImageProcessingFunction function, Dictionary<string, object> typeMap)
        {
            if (setting == null)
            {
                throw new ArgumentNullException("setting");
            }
            if (function == null)
            {
                throw new ArgumentNullException("function");
            }

            int previousIndex = function.MultiChannelParameterIndex;
            try
            {
                ApplyModifiedValues(setting, function, typeMap);

                int channelCount = function.MultiChannelCount;
                ChannelSettingBase allChannels = setting.GetAllChannels();
                for (int channel = 0; channel < channelCount; channel++)
                {
                    function.MultiChannelParameterIndex = channel;
                    ApplyChannelValues(allChannels, function, typeMap);
                }

                foreach (KeyValuePair<int, ChannelSettingBase> item in setting.GetChannelDictionary())
                {
                    if (item.Key < 0 || item.Key >= channelCount)
                    {
                        throw new ArgumentOutOfRangeException("setting", item.Key, "The image has no channel " + item.Key + ".");
                    }
                    function.MultiChannelParameterIndex = item.Key;
                    ApplyChannelValues(item.Value, function, typeMap);
                }
            }
            finally
            {
                function.MultiChannelParameterIndex = previousIndex;
            }
        }

        /// <summary>
        /// Registers a run before it starts, so that its completion is seen however soon it comes.
        /// </summary>
        internal void RegisterPostProcessing(GeneralizedFunction function)
        {
            ManualResetEvent done = new ManualResetEvent(false);
            EventHandler<FunctionCompletedEventArgs> onCompleted = null;
            onCompleted = (sender, e) =>
            {
                function.Completed -= onCompleted;
                done.Set();
            };
            lock (runs)
            {
                runs[function] = done;
            }
            function.Completed += onCompleted;
        }

        /// <summary>
        /// Waits until a registered run has completed.
        /// </summary>
        internal void WaitOnPostProcessing(GeneralizedFunction function)
        {
            ManualResetEvent done;
            lock (runs)
            {
                if (!runs.TryGetValue(function, out done))
                {
                    throw new InvalidOperationException("The function run was not registered.");
                }
            }

            try
            {
                SynchronizationContext context = SynchronizationContext.Current;
                while (!done.WaitOne(context == null ? Timeout.Infinite : 20))
                {
                    // The completion is posted to this thread's context: let its loop run.
                    if (context is DispatcherSynchronizationContext)
                    {
                        global::Zenlelio.Micro.Utilities.DispatcherHelper.DoEvents();
                    }
                    else if (context is System.Windows.Forms.WindowsFormsSynchronizationContext)
                    {
                        System.Windows.Forms.Application.DoEvents();
                    }
                }
            }
            finally
            {
                lock (runs)
                {
                    runs.Remove(function);
                }
                done.Close();
            }
        }

        /// <summary>
        /// The function-wide values of the settings (all but the channel settings).
        /// </summary>
        static void ApplyModifiedValues(ParameterModifiedCache values, ImageProcessingFunction function, Dictionary<string, object> typeMap)
        {
            foreach (PropertyInfo property in values.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                MethodInfo getter = property.GetGetMethod(true);
                if (getter == null || property.GetIndexParameters().Length > 0 || !values.IsParameterModified(property.Name))
                {
                    continue;
                }
                SetFunctionValue(function, property.Name, getter.Invoke(values, null), typeMap);
            }
        }

        /// <summary>
        /// The values of one channel setting, onto the function's current channel.
        /// </summary>
        static void ApplyChannelValues(ChannelSettingBase channel, ImageProcessingFunction function, Dictionary<string, object> typeMap)
        {
            ApplyModifiedValues(channel, function, typeMap);
            // The processing mode carries no modified mark: a mode other than the default is applied.
            if (channel.ChannelProcessingMode != ZenChannelProcessingMode.ProcessChannel)
            {
                function.ChannelProcessingMode = channel.ChannelProcessingMode.ToBaseEnum();
            }
        }

        static void SetFunctionValue(ImageProcessingFunction function, string name, object value, Dictionary<string, object> typeMap)
        {
            PropertyInfo target = FindProperty(function.GetType(), name);
            if (target == null)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "The function {0} has no parameter {1}.", function.Name, name));
            }

            object typeEntry;
            Type type = typeMap != null && typeMap.TryGetValue(name, out typeEntry) && typeEntry is Type ? (Type)typeEntry : target.PropertyType;
            target.SetValue(function, Convert(value, type), null);
        }

        /// <summary>
        /// The writable public property of that name nearest to the function's own type (a
        /// derived class may hide a base property under the same name).
        /// </summary>
        static PropertyInfo FindProperty(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                PropertyInfo property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property != null && property.CanWrite && property.GetSetMethod() != null)
                {
                    return property;
                }
            }
            return null;
        }

        static object Convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }
            if (type.IsEnum)
            {
                // Scripting enums and processing enums match by member name only.
                return Enum.Parse(type, value.ToString());
            }
            return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
        #endregion Methods
    }
}
