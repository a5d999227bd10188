using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace Zenlelio.Micro.Reflection
{
    /// <summary>
    /// Attribute class to mark a class as a plug-in component
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    [MeansImplicitUse]
    public class PlugInAttribute : Attribute, IXPersistable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PlugInAttribute"/> class.
        /// </summary>
        public PlugInAttribute(Type contractType)
        {
            this.ContractType = contractType;
            // Key becomes empty rather than null, so IsOfKey(string.Empty) matches and
            // TypeInformation.ContractName adds no key suffix.
            Key = string.Empty;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlugInAttribute"/> class.
        /// </summary>
        public PlugInAttribute(Type contractType, string key)
        {
            this.ContractType = contractType;
            // Unlike the one-argument form, this takes the key as given, and it may be null.
            this.Key = key;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlugInAttribute"/> class.
        /// </summary>
        public PlugInAttribute(Type contractType, Type keyType)
        {
            this.ContractType = contractType;
            // keyType must not be null. The key is the full type name plus the module file name
            // without extension: type "Ns.Res" in module "Res.Lib.dll" gives "Ns.Res,Res.Lib".
            // IsOfKey(Type) must build it the same way.
            this.Key = keyType.FullName + "," + Path.GetFileNameWithoutExtension(keyType.Module.Name);
            this.KeyType = keyType;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlugInAttribute"/> class for a contract that is named
        /// by a string (e.g. "DirectDevice") instead of a type.
        /// </summary>
        public PlugInAttribute(string contractName)
            : this(contractName, string.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlugInAttribute"/> class for a contract that is named
        /// by a string, with a key.
        /// </summary>
        public PlugInAttribute(string contractName, string key)
        {
            this.contractName = contractName;
            this.Key = key;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlugInAttribute"/> class for a contract that is named
        /// by a string, with a key type (the key is built as in the typed form).
        /// </summary>
        public PlugInAttribute(string contractName, Type keyType)
            : this((Type)null, keyType)
        {
            this.contractName = contractName;
        }

        private readonly string contractName;

        /// <summary>
        /// Gets the contract type.
        /// </summary>
        public Type ContractType { get; }

        /// <summary>
        /// Used to select plug-in resource.
        /// </summary>
        public string Key { get; protected set; }

        /// <summary>
        /// Gets the type of the key resource.
        /// </summary>
        [MaybeNull]
        public Type KeyType { get; }

        /// <summary>
        /// Id of the online help topic.
        /// </summary>
        public string HelpId { get; set; }

        /// <summary>
        /// Determines whether the specified key name is of key.
        /// </summary>
        /// <param name="keyName">Name of the key.</param>
        public bool IsOfKey(string keyName)
        {
            // Ordinal, case-sensitive comparison; a null Key matches only a null name.
            return Key == keyName;
        }

        /// <summary>
        /// Determines whether the specified key type is of key.
        /// </summary>
        /// <param name="keyType">Type of the key.</param>
        [SuppressMessage(category: "ReSharper", checkId: "RedundantNameQualifier"), SuppressMessage(category: "ReSharper", checkId: "BuiltInTypeReferenceStyle")]
        public bool IsOfKey(Type keyType)
        {
            string key = keyType.FullName + "," + Path.GetFileNameWithoutExtension(keyType.Module.Name);
            return Key == key;
        }

        /// <summary>
        /// Gets or sets a value indicating whether to use an instance property or an instance class type.
        /// </summary>
        public bool UseInstanceProperty { get; set; }

        /// <summary>
        /// Gets the name under which plug-ins of this contract are looked up: the full name of the contract type,
        /// or the contract name given as a string.
        /// </summary>
        public string ContractName => ContractType != null ? ContractType.FullName : contractName;

        /// <summary>
        /// Gets or sets a value indicating whether the plug-in is left out of the assembly scan and registered by
        /// its host (AssemblyAttributeReflector.RegisterPlugInType) instead.
        /// </summary>
        public bool RegisterManually { get; set; }

        void IXPersistable.LoadFromXml(IXStorage st)
        {
            OnLoadFromXml(st);
        }

        void IXPersistable.SaveToXml(IXStorage st)
        {
            OnSaveToXml(st);
        }

        /// <summary>
        /// Reads the base data of the attribute from the attribute cache: the key and, when set, the help id and
        /// <see cref="UseInstanceProperty"/>. The contract type is that of the attribute class.
        /// </summary>
        protected virtual void OnLoadFromXml(IXStorage st)
        {
            this.Key = st.GetAttributeValue("Key", this.Key);
            this.HelpId = st.GetAttributeValue("HelpId", this.HelpId);
            this.UseInstanceProperty = st.GetAttributeValue("UseInstanceProperty", this.UseInstanceProperty);
        }

        /// <summary>
        /// Writes the base data of the attribute to the attribute cache; values that are not set are left out.
        /// </summary>
        protected virtual void OnSaveToXml(IXStorage st)
        {
            if (!string.IsNullOrEmpty(this.Key))
            {
                st.SetAttributeValue("Key", this.Key);
            }

            if (!string.IsNullOrEmpty(this.HelpId))
            {
                st.SetAttributeValue("HelpId", this.HelpId);
            }

            if (this.UseInstanceProperty)
            {
                st.SetAttributeValue("UseInstanceProperty", this.UseInstanceProperty);
            }
        }
    }
}
