// Added (absent from the first commit): marks a calibration document class with its document type, the name shown for its category and its file extension.
using System;

namespace Zenlelio.Micro.Reflection
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class CalibrationDocumentAttribute : Attribute
    {
        public CalibrationDocumentAttribute(string documentType, string displayName, string fileExtension)
        {
            this.DocumentType = documentType;
            this.DisplayName = displayName;
            this.FileExtension = fileExtension;
        }

        public string DocumentType { get; private set; }

        public string DisplayName { get; private set; }

        public string FileExtension { get; private set; }
    }
}
