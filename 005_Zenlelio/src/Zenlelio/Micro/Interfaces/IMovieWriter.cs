using System;
using System.Collections.Generic;

namespace Zenlelio.Micro.Interfaces
{
    /// <summary>
    /// Writes movie frames. Call Initialize before AddFrame, then Close.
    /// </summary>
    public interface IMovieWriter : IDisposable
    {
        MovieWriterInfo GetInfo();
        void Initialize ( MovieWriterInitOptions initOpts );
        /// <summary>
        /// Reports running out of memory as a return value rather than an exception, so check the
        /// result.
        /// </summary>
        AddFrameRV AddFrame ( AddFrameInfo info );
        void Close ();
    }

    /// <summary>
    /// Lists the available movie writer classes and creates one by its class id.
    /// </summary>
    public interface IMovieWriterEnumerator
    {
        List<MovieWriterClassInfo> GetMovieWriterClasses ();
        IMovieWriter CreateInstance ( Guid clsid );
    }

    public enum AddFrameRV
    {
        /// <summary>
        /// Value zero; the trailing comment names the matching native value.
        /// </summary>
        AddFrameOK,                 // W_AddFrame_RV_AddFrame_OK = 0,
        AddFrameOutOfMemory         // W_AddFrame_RV_OutOfMemory
    }

    /// <summary>
    /// Categories of actions captured by the macro recorder.
    /// </summary>
    public enum RecordedActionType
    {
        ProcessingFunctionExecution,
        FileCommand,
		DeviceAction,
		ExperimentExecution,
        GUIAction,
        GraphicElementAction,
        WizardExecution,
        SettingsExecution,
        AnalysisExecution,
        InteractiveMeasurementExecution,
        // Names that callers of another version use: they act as the default
        NullValue,
        // Names that callers of another version use
        ScriptOnlyAction = 11,
        DisplaySetting = 12,
        HandledDocumentAction = 13,
        PropertyChanged = 14,
        PropertySet = 15,
        FunctionCompleted = 16,
        RecordAsManual = 17,
        RecordAsModification = 18,
        LayerAction = 19,
    }

    public enum MovieResizeMode
    {
        /// <summary>
        /// Fit all images into the movie frame.  The background will be patterned
        /// with the given background color.
        /// </summary>
        FitAll = 0,

        /// <summary>
        /// Fit all images into the movie frame, cropping the rest. 
        /// </summary>
        FitAndCrop = 1,

        /// <summary>
        /// Fit all images as good as possible into the movie frame, distorting the images.
        /// </summary>
        FitAndStretch = 2,

        /// <summary>
        /// Do not resize the images at all. 
        /// </summary>
        Crop = 3
    }

    public enum MovieAspectRatio
    {
        /// <summary>
        /// The trailing comments give the width-to-height ratio.
        /// </summary>
        FourByThree,        //!< 4/3
        SixteenByNine,      //!< 16/9
        SquarePixels,       //!< 1/1
    };

}
