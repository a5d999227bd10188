/*
 * Marks classes, enums, methods, properties and events for script use, and can carry an override
 * name and the name of a core instance for the script. Only the two-argument constructor sets
 * these values, and their setters are private. The IXPersistable members do nothing, while the
 * IXmlSerializable members hand reading and writing to ReadXmlContent and WriteXmlContent.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Zenlelio.Micro.Reflection
{
    /// <summary>
    /// Marks an API class, property or method to be used inside a Python script
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Event)]
    public sealed class ScriptingAPIAttribute : Attribute, IXPersistable, IXmlSerializable
    {
        /// <summary>
        /// Leaves OverrideName and CoreInstance null.
        /// </summary>
        public ScriptingAPIAttribute()
        {
        }

        /// <summary>
        /// Either argument may be null or empty; the constructor stores them as given, without
        /// checks.
        /// </summary>
        public ScriptingAPIAttribute(string overrideName, string coreInstance)
        {
            OverrideName = overrideName;
            CoreInstance = coreInstance;
        }

        /// <summary>
        /// Name of the attribute, class or property override
        /// </summary>
        public string OverrideName { get; private set; }

        /// <summary>
        /// Name of the instance of the core in a script
        /// </summary>
        public string CoreInstance { get; private set; }

        #region IXPersistable Members

        /// <summary>
        /// Empty, so loading through IXStorage leaves both properties unchanged.
        /// </summary>
        void IXPersistable.LoadFromXml(IXStorage st)
        {
        }

        /// <summary>
        /// Empty as well, so saving through IXStorage writes nothing for this attribute.
        /// </summary>
        void IXPersistable.SaveToXml(IXStorage st)
        {
        }

        #endregion

        #region IXmlSerializable Members

        [SuppressMessage(category: "ReSharper", checkId: "RedundantNameQualifier", Justification = "Link to ScriptingAPIAttribute class"), SuppressMessage(category: "ReSharper", checkId: "BuiltInTypeReferenceStyle", Justification = "Link to ScriptingAPIAttribute class")]
        XmlSchema IXmlSerializable.GetSchema()
        {
            // Returning null is what the IXmlSerializable contract expects from GetSchema.
            return null;
        }

        [SuppressMessage(category: "ReSharper", checkId: "RedundantNameQualifier", Justification = "Link to ScriptingAPIAttribute class"), SuppressMessage(category: "ReSharper", checkId: "BuiltInTypeReferenceStyle", Justification = "Link to ScriptingAPIAttribute class")]
        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            // All XML reading for this attribute goes through ReadXmlContent on this instance.
            this.ReadXmlContent(reader);
        }

        [SuppressMessage(category: "ReSharper", checkId: "RedundantNameQualifier", Justification = "Link to ScriptingAPIAttribute class"), SuppressMessage(category: "ReSharper", checkId: "BuiltInTypeReferenceStyle", Justification = "Link to ScriptingAPIAttribute class")]
        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            this.WriteXmlContent(writer);
        }

        #endregion
    }
}
