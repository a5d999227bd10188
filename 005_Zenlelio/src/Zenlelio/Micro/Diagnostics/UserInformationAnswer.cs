using System;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Diagnostics
{
    /// <summary>
    /// Class to communicate a user answer to a closed user information with the type <see cref="UserInformationType.Choice"/>.
    /// </summary>
    public class UserInformationAnswer : IXPersistable
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="UserInformationAnswer"/> class with the specified <paramref name="uniqueId"/>
        /// and <paramref name="choice"/>. Choice is the index of the button starting with 0.
        /// </summary>
        /// <param name="uniqueId">The unique identifier.</param>
        /// <param name="choice">The choice identifier starting with 0 counting the <see cref="UserInformationButtonIndex"/>.</param>
        public UserInformationAnswer(string uniqueId, int choice)
            : this()
        {
            UniqueId = uniqueId;
            Choice = choice;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UserInformationAnswer"/> class with the specified <paramref name="uniqueId"/>
        /// and <paramref name="choice"/>. Choice is the index of the button starting with 0.
        /// </summary>
        /// <param name="uniqueId">The unique identifier.</param>
        /// <param name="choice">The choice identifier starting with 0 counting the <see cref="UserInformationButtonIndex"/>.</param>
        /// <param name="data"> Optional data object to deliver with the reply. </param>
        public UserInformationAnswer(string uniqueId, int choice, object data)
            : this()
        {
            UniqueId = uniqueId;
            Choice = choice;
            this.Data = data;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UserInformationAnswer"/> class with the specified <paramref name="uniqueId"/>
        /// and <paramref name="choice"/>. Choice is the id  of the button.
        /// </summary>
        /// <param name="uniqueId">The unique identifier.</param>
        /// <param name="choice">The choice identifier.</param>
        public UserInformationAnswer(string uniqueId, Guid choice)
            : this()
        {
            UniqueId = uniqueId;
            ChoiceId = choice;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UserInformationAnswer"/> class with the specified <paramref name="uniqueId"/>
        /// and <paramref name="choice"/>. Choice is the id  of the button.
        /// </summary>
        /// <param name="uniqueId">The unique identifier.</param>
        /// <param name="choice">The choice identifier.</param>
        /// <param name="data"> Optional data object to deliver with the reply. </param>
        public UserInformationAnswer(string uniqueId, Guid choice, object data)
            : this()
        {
            UniqueId = uniqueId;
            ChoiceId = choice;
            this.Data = data;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UserInformationAnswer"/> class.
        /// </summary>
        public UserInformationAnswer()
        {
            // -1 marks "no index choice", which keeps it apart from the first button, index 0.
            Choice = -1;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the choice identifier starting with 0 counting the <see cref="UserInformationButtonIndex"/>.
        /// </summary>
        public int Choice { get; set; }

        /// <summary>
        /// Gets or sets the choice identifier.
        /// </summary>
        public Guid ChoiceId { get; set; }

        /// <summary>
        /// Gets the unique identifier.
        /// </summary>
        public string UniqueId { get; private set; }

        /// <summary>
        /// Gets data. Supports passing optional data.
        /// </summary>
        public object Data { get; private set; }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Serializes this instance to the storage object.
        /// </summary>
        /// <param name="st">The storage object to load the settings from.</param>
        public void SaveToXml(IXStorage st)
        {
            // ChoiceId is always written, as the empty Guid when only an index was chosen; Data is
            // never persisted.
            st.RemoveNodes();
            st.SetAttributeValue("Choice", Choice);
            st.SetAttributeValue("ChoiceId", PropertyConverter.GetInvariantStringFromGuid(ChoiceId));
            st.SetAttributeValue("UniqueId", UniqueId);
        }

        /// <summary>
        /// Deserializes the settings of this instance using the specified storage object.
        /// </summary>
        /// <param name="st">The storage object to load the settings from.</param>
        public void LoadFromXml(IXStorage st)
        {
            // A missing Choice reads back as -1, the same as an unset answer.
            Choice = st.GetAttributeValue("Choice", -1);
            ChoiceId = PropertyConverter.GetGuidFromString(st.GetAttributeValue("ChoiceId", string.Empty), Guid.Empty);
            UniqueId = st.GetAttributeValue("UniqueId", string.Empty);
        }

        /// <summary>
        /// Overrides object.ToString; prints the id and index, e.g. "app1234_7: 1", and never ChoiceId.
        /// </summary>
        public override string ToString()
        {
            return $"{UniqueId}: {Choice}";
        }

        #endregion
    }
}
