using System;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Scripting.Recorder
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public abstract class PythonGeneratorPlugInBase<T> : ICodeGenerator, IPlugInInitialize
    {
        /// <summary>
        /// Overridden implementation of ICodeGenerator interface method GenerateCode for a specific generator class.
        /// </summary>
        protected abstract CodeGenerationResult GenerateCodeCore(RecordedAction action);

        /// <summary>
        /// Enumeration of code generation result status.
        /// </summary>
        protected enum CodeGenerationStatus
        {
            NotImplemented,
            NotRecorded,
            Success,
        }

        /// <summary>
        /// Class to hold code generation status and generated output code.
        /// </summary>
        protected class CodeGenerationResult
        {
            public CodeGenerationResult(string code, CodeGenerationStatus status)
            {
                Status = status;
                Code = code;
            }

            public CodeGenerationStatus Status { get; private set; }
            public string Code { get; private set; }
        }

        /// <summary>
        /// Invokes the code generator plug-in to generate code for a recorded action.
        /// </summary>
        public string GenerateCode(RecordedAction action)
        {
            string output = "";

            // Get code generation result.
            CodeGenerationResult result = GenerateCodeCore(action);
            if (result.Status == CodeGenerationStatus.NotImplemented)
            {
                output = GenerateNotImplementedMessage(action);
            }
            else if (result.Status == CodeGenerationStatus.NotRecorded)
            {
                output = string.Empty;
            }
            else
            {
                output = result.Code;
            }

            return output;
        }

        /// <summary>
        /// Override this method to inject custom code generation.
        /// </summary>
        protected virtual void OnRecordingStarted()
        {
        }

        /// <summary>
        /// Override this method to inject custom code generation.
        /// </summary>
        protected virtual void OnRecordingStopped()
        {
        }

        /// <summary>
        /// Checks that the RecordedAction for which code should be generated actually applies to this plug-in.
        /// </summary>
        private void CheckActionArgument(RecordedAction action)
        {
            if (action.Sender.GetType() != typeof(T))
            {
                throw new ArgumentException("Class " + this.GetType().ToString() + " cannot generate code for action with sender type " + action.Sender.GetType().ToString());
            }
        }

        /// <summary>
        /// Generates a comment that indicates that no action is implemented for a specified recorded event.
        /// </summary>
        private string GenerateNotImplementedMessage(RecordedAction action)
        {
            string output = "# Not implemented: " + action.ActionName + " [" + action.Sender.ToString() + "]";

            return output;
        }

        // Recording was started or stopped.
        protected IRecorderService recorder;

        private void Recoder_RecordingStatusChanged(object sender, EventArgs e)
        {
            if (!recorder.IsRecording)
            {
                OnRecordingStopped();
                return;
            }
            OnRecordingStarted();
        }

        protected PythonGenerator host;

        #region IPlugInInitialize Members

        bool IPlugInInitialize.InitializeAsPlugIn(object context)
        {
            // Get recorder service.
            recorder = Micro.ApplicationServiceProvider.Instance.GetService<IRecorderService>();
            if (recorder != null)
            {
                recorder.RecordingStatusChanged -= Recoder_RecordingStatusChanged;
                recorder.RecordingStatusChanged += Recoder_RecordingStatusChanged;
            }

            // Store host.
            if (context is PythonGenerator)
            {
                this.host = context as PythonGenerator;
            }
            else
            {
                throw new System.InvalidOperationException("Cannot initialize an instance of type " + this.GetType().ToString() + " with a context object of type " + context.GetType().ToString());
            }
            return true;
        }

        void IPlugInInitialize.UninitializeAsPlugIn()
        {
            if (recorder != null)
            {
                recorder.RecordingStatusChanged -= Recoder_RecordingStatusChanged;
            }
        }

        #endregion
    }
}
