/*
 * Holds one selectable choice of automatic display mapping. The name, mode value and tool tip are
 * set once in a constructor and only have getters. The selection flag is the only state that
 * changes, and it is the only property that raises PropertyChanged, so bound list views update
 * when the selection moves.
 */
using System.ComponentModel;

namespace CyriTix.ViewModels
{
    /// <summary>A view model item representing an automapping mode.</summary>
    public class AutoMappingModeItem : INotifyPropertyChanged
    {
        /// <summary>Represent change event
		/// <para>(Last updated in Cydavia version Z08 SP1)</para>
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>Name of this mode</summary>
        private string name;

        /// <summary>Value of this mode</summary>
        private AutoMappingMode autoMode;

        /// <summary>Tool tip text for this mode</summary>
        private string toolTipText;

        /// <summary>Whether or not this mode is selected</summary>
        private bool isSelected;

        /// <summary>
        /// Initializes a new instance of the <see cref="AutoMappingModeItem"/> class.
        /// <para>Default is: isSelected = false</para>
		/// <para>(Last updated in Cydavia version Z08 SP1)</para>
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="autoMode">The automatic mode.</param>
        /// <param name="toolTipText">The tool tip text.</param>
        public AutoMappingModeItem(string name, AutoMappingMode autoMode, string toolTipText)
        {
            // The three-argument constructor leaves isSelected at its default of false, so an item
            // built this way always starts unselected.
            this.name = name;
            this.autoMode = autoMode;
            this.toolTipText = toolTipText;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AutoMappingModeItem"/> class.
		/// <para>(Last updated in Cydavia version Z08 SP1)</para>
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="autoMode">The automatic mode.</param>
        /// <param name="toolTipText">The tool tip text.</param>
        /// <param name="isSelected">if set to <c>true</c> [is selected].</param>
        public AutoMappingModeItem(string name, AutoMappingMode autoMode, string toolTipText, bool isSelected)
        {
            this.name = name;
            this.autoMode = autoMode;
            this.toolTipText = toolTipText;
            // The field is set directly rather than through IsSelected, so building an item raises
            // no change event; no handler could be attached yet anyway.
            this.isSelected = isSelected;
        }

        /// <summary>Gets the name of this mode.</summary>
        /// <value>The name of this mode.</value>
        public string Name
        {
            get
            {
                return this.name;
            }
        }

        /// <summary>Gets the value.</summary>
        /// <value>The value.</value>
        public AutoMappingMode AutoMode
        {
            get
            {
                return this.autoMode;
            }
        }

        /// <summary>Gets the tool tip text.</summary>
        /// <value>The tool tip text.</value>
        public string ToolTipText
        {
            get
            {
                return this.toolTipText;
            }
        }

        /// <summary>Gets or sets a value indicating whether this instance is selected.</summary>
        /// <value><c>true</c> if this instance is selected; otherwise, <c>false</c>.</value>
        public bool IsSelected
        {
            get
            {
                return this.isSelected;
            }

            set
            {
                // Compares before assigning, so setting true on an item that is already selected
                // raises nothing. Each real change therefore produces exactly one notification.
                if (this.isSelected != value)
                {       
                    this.isSelected = value;
                    this.OnPropertyChanged("IsSelected");
                }
            }
        }
     
        /// <summary>
        /// Public, so other code can raise a change for any name. The name must match a property
        /// exactly, as "IsSelected" does, or bindings will not refresh.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            // Copies the delegate to a local before the null test, so a handler removed between
            // the test and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
