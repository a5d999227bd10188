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
    public class PlugInAttribute : Attribute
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
        /// Gets the contract type.
        /// </summary>
        public Type ContractType { get; }

        /// <summary>
        /// Used to select plug-in resource.
        /// </summary>
        public string Key { get; }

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
    }
}
