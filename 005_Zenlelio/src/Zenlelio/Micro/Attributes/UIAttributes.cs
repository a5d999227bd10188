/*
 * Attribute classes that tag code with document kinds, data-context keys and feature flags. Each
 * one stores its constructor arguments in public readonly fields so they can be read back through
 * reflection.
 */
using System;

namespace Zenlelio.Micro.Attributes {

    /// <summary>
    /// Marks an application that can open some specific file(s).
    /// </summary>
    public class InputDocumentPropertyAttribute : Attribute {
        public readonly string Type;

        public InputDocumentPropertyAttribute(string type) {
            this.Type = type;
        }
    }

    public class OutputDocumentPropertyAttribute : Attribute {
        public readonly string Type;

        public OutputDocumentPropertyAttribute(string type) {
            this.Type = type;
        }
    }

    public class DocumentAttribute : Attribute {
        /// <summary>
        /// All extensions arrive in one string and are stored as given, without splitting.
        /// </summary>
        public readonly string Extensions;

        public DocumentAttribute(string extensions) {
            Extensions = extensions;
        }
    }

    public class DataContextEntryAttribute : Attribute {
        public readonly string Key;
        /// <summary>
        /// Stays 0 when the single-argument constructor is used.
        /// </summary>
        public readonly int Priority;

        public DataContextEntryAttribute(string key) {
            Key = key;
        }

        public DataContextEntryAttribute(string key, int priority) {
            Key = key;
            Priority = priority;
        }
    }

    /// <summary>
    /// Marks if a UIServer/CoreServer supports multiple asociated documents
    /// selection for use.
    /// </summary>
    public class SupportsUsedAttribute : Attribute {
        public readonly Boolean IsUsed;

        /// <summary>
        /// The flag is stored exactly as passed, so a present attribute can still say false.
        /// </summary>
        public SupportsUsedAttribute(Boolean isUsed) {
            IsUsed = isUsed;
        }
    }

    public class SupportsAdvancedModeAttribute : Attribute {
        public readonly Boolean IsSupported;

        public SupportsAdvancedModeAttribute(Boolean isSupported) {
            IsSupported = isSupported;
        }
    }
}
