/*
 * Holds the stack correction settings in two types. A per-channel object stores an optional
 * correction mode and records each change. A function-level object groups those channel objects
 * through the ThirdDimensionSetting base and exposes them through IStackCorrectionSetting.
 */
using System;
using Zenlelio.Micro.Scripting.ProcessingSettings;
using Zenlelio.Micro.Processing;
using System.Runtime.InteropServices;
using Zenlelio.Micro.Scripting.Enumerations;

namespace Zenlelio.Micro.Scripting.ProcessingSettings
{
    /// <summary>
    /// Channel based settings holding the individual parameters.
    /// </summary>
    /// <seealso cref="Zenlelio.Micro.Scripting.ProcessingSettings.ChannelSettingBase"/>
	/// <category>Image Processing Functions</category>
  /// <templateId>c9f08324-aecd-4e8d-9734-98b0959533ca</templateId>
    public class StackCorrectionChannelSetting : ChannelSettingBase
    {
        /// <summary>
        /// Bleaching correction changes the grey values of all slices in a stack image for their grey value sum to be the same.
        /// </summary>
        public ZenImageCorrectionModes CorrectionMode
        {
            // The getter is internal: scripts can set the mode, but only code inside this assembly
            // reads it. Reading it before any value is set throws InvalidOperationException,
            // because Nullable.Value has no value at that point.
            internal get
            {
                return correctionMode.Value;
            }
            set
            {
                // Marks the parameter as modified, under the property's own name, before the new
                // value is stored.
                SetParameterModified("CorrectionMode");
                correctionMode = value;
            }
        }

        #region Privates
        /// <summary>
        /// Nullable, so an unset mode can be told apart from any real enum member.
        /// </summary>
        private System.Nullable<ZenImageCorrectionModes> correctionMode;
        #endregion
    }

    /// <summary>
    /// Function settings class grouping all channel settings.
    /// </summary>
    /// <seealso cref="Zenlelio.Micro.Scripting.ProcessingSettings.ThirdDimensionSetting"/>
    /// <seealso cref="Zenlelio.Micro.Scripting.Internal.IStackCorrectionSetting"/>
	/// <category>Image Processing Functions</category>
  /// <templateId>6e32b776-9c1f-4be7-8fca-e5fccfec9767</templateId>
    [ClassInterface(ClassInterfaceType.None)]
    public class StackCorrectionSetting : ThirdDimensionSetting<StackCorrectionChannelSetting>, IStackCorrectionSetting
    {
        /// <summary>
        /// Gets the channel based settings for the requested channel index.
        /// </summary>
        /// <param name="index">Index of requested channel</param>
        /// <returns>Channel settings</returns>
        StackCorrectionChannelSetting IStackCorrectionSetting.GetChannel(int index)
        {
            // An explicit interface implementation, reachable only through an
            // IStackCorrectionSetting reference; it returns the entry at that index in Channels.
            return Channels[index];
        }
    }
}
