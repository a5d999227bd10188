/*
 * Presents one before-experiment or after-experiment hardware setting as a node. The node stores
 * no setting name of its own. HardwareSettingName reads and writes either the Before or the After
 * name on the reference holder, depending on the node's HardwareSettingType. It then reports the
 * new name and type through the settingChanged callback. Header and indentation are fixed at
 * construction.
 */
namespace Zenlelio.Micro.Acquisition.ViewModels
{
    using Zenlelio.Micro.Acquisition.Controls;
    using System;

    /// <summary>
    /// Represents a simple hardware setting item of the real before or after hardware setting.
    /// </summary>
    public class HardwareSettingNode : BindableObject, IDisposable
    {
        /// <summary>The <see cref="HardwareSettingType"/> that is represented by the <see cref="HardwareSettingNode"/>.</summary>
        private HardwareSettingType hardwareSettingType;

        /// <summary>Backing store of <see cref="IsIndented" />.</summary>
        private bool isIndented;

        /// <summary>
        /// Backing store of <see cref="HardwareSettingReferenceHolder" />.
        /// </summary>
        private IHardwareSettingReferenceHolder hardwareSettingReferenceHolder;

        /// <summary>The delegate to handle the hardware setting items setting changed invocation.</summary>
        private Action<string, HardwareSettingType> settingChanged;

        /// <summary>Backing store of <see cref="Header" /></summary>
        private string header;

        /// <summary>
        /// Initializes a new instance of the <see cref="HardwareSettingNode" /> class.
        /// </summary>
        /// <param name="hardwareSettingReferenceHolder"><see cref="HardwareSettingReferenceHolder" /> in question.</param>
        /// <param name="hardwareSettingType">Specifies the <see cref="HardwareSettingType"/> that is represented by the <see cref="HardwareSettingNode"/>.</param>
        /// <param name="settingChanged">The delegate to handle the hardware setting items setting changed invocation.</param>
        /// <param name="header"><see cref="Header" /> of tooltip.</param>
        /// <param name="isIndented">
        ///   <see cref="IsIndented" />.
        /// </param>
        public HardwareSettingNode(IHardwareSettingReferenceHolder hardwareSettingReferenceHolder, HardwareSettingType hardwareSettingType, Action<string, HardwareSettingType> settingChanged, string header, bool isIndented)
        {
            // The holder and the callback are stored as given, without null checks; only the
            // getter of HardwareSettingName tolerates a null holder.
            this.hardwareSettingReferenceHolder = hardwareSettingReferenceHolder;
            this.hardwareSettingType = hardwareSettingType;
            this.settingChanged = settingChanged;
            this.header = header;
            this.isIndented = isIndented;
        }

        /// <summary>
        /// Gets the header of the node.
        /// </summary>
        public string Header
        {
            // Set only in the constructor, so no change notification is needed.
            get
            {
                return this.header;
            }
        }

        /// <summary>
        /// Gets or sets the hardware setting name.
        /// </summary>
        /// <value>
        /// The name of the hardware setting.
        /// </value>
        public string HardwareSettingName
        {
            get
            {
                // A node without a holder shows an empty name. Only HardwareSettingType.After
                // reads the after name; every other type value reads the before name.
                return this.HardwareSettingReferenceHolder == null ? string.Empty :
                    (this.hardwareSettingType == HardwareSettingType.After
                        ? this.HardwareSettingReferenceHolder.AfterHardwareSettingName
                        : this.HardwareSettingReferenceHolder.BeforeHardwareSettingName);
            }

            set
            {
                // Unlike the getter, the setter needs both a holder and a settingChanged delegate;
                // with either one null it throws a NullReferenceException.
                if (this.hardwareSettingType == HardwareSettingType.After)
                {
                    this.HardwareSettingReferenceHolder.AfterHardwareSettingName = value;
                }
                else
                {
                    this.HardwareSettingReferenceHolder.BeforeHardwareSettingName = value;
                }

                // The callback runs after the holder has been updated, so the holder already
                // carries the new name when the callback runs. The old value is never compared, so
                // assigning the same name still invokes the callback and raises the notification.
                this.settingChanged(value, this.hardwareSettingType);

                // Raised last, after the holder and the callback, so bindings read the new name
                // back from the holder.
                this.OnPropertyChanged("HardwareSettingName");
            }
        }

        /// <summary>
        /// Gets the reference holder of the hardware setting references.
        /// </summary>
        public IHardwareSettingReferenceHolder HardwareSettingReferenceHolder
        {
            get
            {
                // Returns the instance passed to the constructor. Nodes built on the same holder
                // each read and write only the name of their own type.
                return this.hardwareSettingReferenceHolder;
            }
        }

        /// <summary>
        /// Gets the <see cref="Controls.HardwareSettingType" />.
        /// </summary>
        public HardwareSettingType HardwareSettingType
        {
            get
            {
                return this.hardwareSettingType;
            }
        }

        /// <summary>Gets whether the <see cref="HardwareSettingNode"/> shall be indented.</summary>
        public bool IsIndented
        {
            get
            {
                return this.isIndented;
            }
        }

        /// <summary>
        /// Member of the IDisposable interface.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
