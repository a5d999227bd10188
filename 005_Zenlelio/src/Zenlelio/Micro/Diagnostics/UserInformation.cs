namespace Zenlelio.Micro.Diagnostics
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Diagnostics;
    using System.Globalization;
    using System.Text;
    using System.Threading;
    using Zenlelio.Micro.Localization;
    using Zenlelio.Micro.Resources;
    using Zenlelio.Micro.Utilities;

    #endregion

    /// <summary>
    /// Represents information for a user in a prepared form. There are several constructors available to customize the
    /// user information text, add choices and so on.
    /// </summary>
    public class UserInformation : IXPersistable
    {
        #region Fields

        /// <summary>
        /// Shared by all instances and advanced with Interlocked.Increment, so ids stay distinct
        /// when several threads create items at once.
        /// </summary>
        private static int globalID = 0;
        private string title;
        private object data;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="UserInformation"/> class with the specified
        /// <see cref="UserInformationType"/> and a <see cref="message"/>.
        /// </summary>
        /// <param name="type"> The type of the <see cref="UserInformation"/>. </param>
        /// <param name="message"> The message to display. </param>
        public UserInformation(UserInformationType type, string message)
            : this(type)
        {
            // Trimming here means leading and trailing white space never reaches the display or
            // the stored XML; a null message stays null.
            Message = message?.Trim();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UserInformation"/> class with the specified
        /// <paramref name="type"/>, <paramref name="message"/> and <paramref name="title"/>.
        /// </summary>
        /// <param name="type">The type of the <see cref="UserInformation"/>.</param>
        /// <param name="title">The title.</param>
        /// <param name="message">The message to display.</param>
        public UserInformation(UserInformationType type, string title, string message)
            : this(title, type)
        {
            Message = message?.Trim();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UserInformation"/> class with the specified
        /// <see cref="UserInformationType.Choice"/> with an unset title and the message <paramref name="message"/>.
        /// The <paramref name="buttons"/> that the user sees
        /// must be added in the array for each message with a number that starts with 0. To return the user selection,
        /// pass the variable encapsulated in a <see cref="UserInformation"/> object and return the value with the
        /// <see cref="UserInformation"/> function.
        /// </summary>
        /// <param name="message">The message to display.</param>
        /// <param name="buttons">The user buttons to display.</param>
        public UserInformation(string message, params string[] buttons)
           : this(null, message, buttons)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UserInformation"/> class with the specified
        /// <see cref="UserInformationType.Choice"/> and the title <paramref name="title"/> and the message
        /// <paramref name="message"/>. The <paramref name="buttons"/> that the user sees must be added in the array for
        /// each message with a number that starts with 0. To return the user selection, pass the variable encapsulated
        /// in a <see cref="UserInformation"/> object and return the value with the <see cref="UserInformation"/>
        /// function.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="message">The message to display.</param>
        /// <param name="buttons">The user buttons to display.</param>
        public UserInformation(string title, string message, params string[] buttons)
           : this(title, message, null, buttons)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UserInformation"/> class with the specified message and return choice
        /// function.
        /// </summary>
        /// <param name="message">The message to display.</param>
        /// <param name="function">The function to return in future reguests.</param>
        /// <param name="buttons">The user buttons to display.</param>
        public UserInformation(string message, ReturnChoice function, params string[] buttons)
           : this(null, message, function, buttons)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UserInformation"/> class with the specified <paramref name="title"/>,
        /// <paramref name="buttons"/> and return choice function.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="message">The message to display.</param>
        /// <param name="function">The function to return in future reguests.</param>
        /// <param name="buttons">The user buttons to display.</param>
        public UserInformation(string title, string message, ReturnChoice function, params string[] buttons)
            : this(title, UserInformationType.Choice)
        {
            // Every choice constructor lands here, so a choice item always has DefaultButtonIndex
            // 0 and ButtonText holds the buttons in the order passed.
            Message = message?.Trim();
            ReturnFunction = function;
            DefaultButtonIndex = 0;
            // A null buttons array throws here; an empty one gives a choice with no buttons.
            foreach (string button in buttons)
            {
                ButtonText.Add(button);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UserInformation"/> class with the specified message and return
        /// choice function. Supports button ids.
        /// </summary>
        /// <param name="message">The message to display.</param>
        /// <param name="buttons">The user buttons to display.</param>
        public UserInformation(string message, params NotificationAnswerChoice[] buttons)
            : this(null, message, buttons)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UserInformation"/> class with the specified <paramref name="title"/>,
        /// <paramref name="buttons"/> and return choice function. Supports button ids.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="message">The message to display.</param>
        /// <param name="buttons">The user buttons to display.</param>
        public UserInformation(string title, string message, params NotificationAnswerChoice[] buttons)
            : this(title, message, null, buttons)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UserInformation"/> class with the specified message and return
        /// choice function. Supports button ids.
        /// </summary>
        /// <param name="message">The message to display.</param>
        /// <param name="function">The function to return in future reguests.</param>
        /// <param name="buttons">The user buttons to display.</param>
        public UserInformation(string message, ReturnChoice function, params NotificationAnswerChoice[] buttons)
            : this(null, message, function, buttons)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UserInformation"/> class with the specified <paramref name="title"/>,
        /// <paramref name="buttons"/> and return choice function. Supports button ids.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="message">The message to display.</param>
        /// <param name="function">The function to return in future reguests.</param>
        /// <param name="buttons">The user buttons to display.</param>
        public UserInformation(string title, string message, ReturnChoice function, params NotificationAnswerChoice[] buttons)
            : this(title, UserInformationType.Choice)
        {
            Message = message?.Trim();
            ReturnFunction = function;
            DefaultButtonIndex = 0;
            // Each choice fills both collections, so ButtonText index i and the i-th added id
            // describe the same button.
            foreach (var button in buttons)
            {
                ButtonText.Add(button.DisplayText);
                // Dictionary.Add throws on a repeated Id, so two choices with the same Id abort
                // construction.
                ButtonTextWithId.Add(button.Id, button.DisplayText);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UserInformation"/> class with the specified
        /// <see cref="UserInformation"/> and identifier to close.
        /// </summary>
        /// <param name="closeId">The identifier to close.</param>
        public UserInformation(string closeId) 
            : this(UserInformationType.Close)
        {
            // A Close item carries the id of the item to close instead of its own generated id.
            UniqueId = closeId;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UserInformation"/> class with the default type of
        /// <see cref="UserInformationType.Info"/> and an empty description.
        /// </summary>
        public UserInformation() 
            : this(string.Empty, UserInformationType.Info)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UserInformation"/> class with the specified
        /// <paramref name="messageType"/>.
        /// </summary>
        /// <param name="messageType">The type of the <see cref="UserInformation"/>.</param>
        private UserInformation(UserInformationType messageType)
            : this(string.Empty, messageType)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UserInformation"/> class with the specified
        /// <paramref name="title"/> and <paramref name="messageType"/>. 
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="messageType">The type of the <see cref="UserInformation"/>.</param>
        private UserInformation(string title, UserInformationType messageType)
        {
            // Every other constructor chains to this one, so all defaults are set here before the
            // caller's own values.
            using (var process = Process.GetCurrentProcess())
            {
                // The id joins process name, process id and a per-process counter, e.g. "app1234_7",
                // so items from different processes running at once do not collide.
                UniqueId = process.ProcessName + process.Id.ToString() + "_" + Interlocked.Increment(ref globalID).ToString(CultureInfo.InvariantCulture);
            }
            MessageType = messageType;
            this.title = title;
            Created = DateTime.Now;
            Message = string.Empty;
            PossibleSolution = string.Empty;
            PossibleSolutionTitle = ResourceStrings.UserInformation_PossibleSolutionTitle;
            ButtonText = new StringCollection();
            ButtonTextWithId = new Dictionary<Guid, string>();
            DefaultButtonIndex = 0;
            // With no title given, the localized text of the type is used, so Title is not empty
            // for a type that has such text.
            if (string.IsNullOrEmpty(this.title))
            {
                this.title = LocalizedEnumHelper.GetTextFromEnum(MessageType);
            }
        }

        /// <summary>
        /// Gets or sets if the user information item has to be added to the Application Log.
        /// 
        /// If true is set the user information will be added, if false it will not,
        /// if null is set the default behaviour per user information type is used.
        /// </summary>
        public bool? AddUserUnformationToLog { get; set; } = null;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the <see cref="UserInformationType"/> of the <see cref="UserInformation"/>.
        /// </summary>
        public UserInformationType MessageType { get; set; }

        /// <summary>
        /// Gets or sets the title. If missing, the type should be used instead.
        /// </summary>
        public string Title
        {
            get
            {
                return this.title;
            }

            set
            {
                this.title = value;
            }
        }

        /// <summary>
        /// Gets the created. Automatically set when created.
        /// </summary>
        ///
        /// <value> The created at. </value>
        public DateTime Created { get; private set; }

        /// <summary>
        /// Gets or sets the message. Required!
        /// </summary>
        ///
        /// <value> The message to display. </value>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets an (optional) description of a possible solution to the problem.
        /// </summary>
        ///
        /// <value> The possible solution. </value>
        public string PossibleSolution { get; set; }

        /// <summary>
        /// Gets or sets the title to display as part of the displayed information.
        /// </summary>
        ///
        /// <value> The title of the possible solution. </value>
        public string PossibleSolutionTitle { get; set; }

        /// <summary>
        /// Gets the button text. The array includes the buttons to display to the user. The first item is 0 for the
        /// <see cref="UserInformationType"/> <see cref="UserInformationType.Choice"/>.
        /// </summary>
        ///
        /// <value> The buttons. </value>
        public StringCollection ButtonText { get; private set; }

        /// <summary>
        /// Gets the button text. The dictionary includes the buttons to display to the user. The first item is 0 for the
        /// <see cref="UserInformationType"/> <see cref="UserInformationType.Choice"/>.
        /// </summary>
        /// <value> The dictionary. </value>
        public IDictionary<Guid, string> ButtonTextWithId { get; private set; }

        /// <summary>
        /// Gets or sets the default button index of ButtonText that should be used. Default is 0.
        /// 
        /// This property is currently only supported in ZEN via smallpopup.
        /// </summary>
        ///
        /// <value> The default button index. </value>
        public int DefaultButtonIndex { get; set; }

        /// <summary>
        /// Gets a unique id for this information item.
        /// </summary>
        public string UniqueId { get; private set; }

        /// <summary>
        /// Gets or sets a unique identification of a notification.
        /// </summary>
        public Guid NotificationId { get; set; }

        /// <summary>
        /// Gets or sets a function to call to return a choice made by the user.
        /// </summary>
        /// <value> The return function. </value>
        public ReturnChoice ReturnFunction { get; set; }

        /// <summary>
        /// Gets or sets the alternative type of the icon to display with the notification.
        /// </summary>
        /// <value> The type of the message icon. </value>
        public UserInformationType? AlternativeMessageIconType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the application that shows the notifications should do its best to
        /// keep the related window open, even if the user tries to close it.
        /// </summary>
        /// <value> True to keep the window open. </value>
        public bool DoNotCloseWindow { get; set; }

        #endregion

        // Assigns user data to used for UserInformation.Choice
        public object Data
        {
            get => data;
            set
            {
                // Setting Data on a non-choice item throws; reading it never does.
                if (MessageType != UserInformationType.Choice)
                {
                    throw new InvalidOperationException("You can set this property only for user information items of type Choice.");
                }
                data = value;
            }

        }

        #region Public Methods and Operators

        /// <summary>
        /// Serializes this instance to the storage object.
        /// </summary>
        /// <param name="st"> The storage object to load the settings from. </param>
        public virtual void SaveToXml(IXStorage st)
        {
            // Clears existing child nodes first so repeated saves into the same storage do not
            // accumulate content.
            st.RemoveNodes();
            st.SetAttributeValue("Created", PropertyConverter.GetRoundTripFormatStringFromDateTime(Created));
            st.SetAttributeValue("Type", PropertyConverter.GetInvariantStringFromEnum(MessageType));
            st.SetAttributeValue("Title", Title);
            st.SetAttributeValue("Message", Message);
            st.SetAttributeValue("UniqueId", UniqueId);
            st.SetAttributeValue("NotificationId", PropertyConverter.GetInvariantStringFromGuid(NotificationId));
            // Optional values are written only when set; LoadFromXml reads absent ones back as
            // empty.
            if (!string.IsNullOrEmpty(PossibleSolution))
            {
                st.SetAttributeValue("PossibleSolution", PossibleSolution);
            }

            if (!string.IsNullOrEmpty(PossibleSolutionTitle))
            {
                st.SetAttributeValue("PossibleSolutionTitle", PossibleSolutionTitle);
            }

            if (ButtonText.Count > 0)
            {
                st.SetAttributeValue("Buttons", PropertyConverter.GetInvariantStringFromStringCollection(this.ButtonText));
            }

            if (ButtonTextWithId.Count > 0)
            {
                st.SetAttributeValue("ButtonsWithId", UserInformationPropertyConverter.GetInvariantStringFromDictionary(this.ButtonTextWithId));
            }

            if (AlternativeMessageIconType != null)
            {
                st.SetAttributeValue("AlternativeMessageIconType", PropertyConverter.GetInvariantStringFromEnum(AlternativeMessageIconType.Value));
            }
        }

        /// <summary>
        /// Deserializes the settings of this instance using the specified storage object.
        /// </summary>
        /// <param name="st"> The storage object to load the settings from. </param>
        public virtual void LoadFromXml(IXStorage st)
        {
            // A missing Created attribute becomes the load time, not the original creation time.
            Created = st.GetAttributeValue("Created", DateTime.Now);
            // An unknown or missing type string falls back to Info.
            MessageType = PropertyConverter.GetEnumFromString(st.GetAttributeValue("Type", string.Empty), UserInformationType.Info);
            Title = st.GetAttributeValue("Title", string.Empty);
            Message = st.GetAttributeValue("Message", string.Empty);
            UniqueId = st.GetAttributeValue("UniqueId", string.Empty);
            NotificationId = PropertyConverter.GetGuidFromString(st.GetAttributeValue("NotificationId", string.Empty), Guid.Empty);
            PossibleSolution = st.GetAttributeValue("PossibleSolution", string.Empty);
            PossibleSolutionTitle = st.GetAttributeValue("PossibleSolutionTitle", string.Empty);
            // These replace the collections built by the constructor rather than merging into
            // them.
            ButtonText = PropertyConverter.GetStringCollectionFromString(st.GetAttributeValue("Buttons", string.Empty), new StringCollection());
            ButtonTextWithId = UserInformationPropertyConverter.GetDictionaryFromString(st.GetAttributeValue("ButtonsWithId", string.Empty), new Dictionary<Guid, string>());
            // Items loaded from XML are never sent to the log by default.
            AddUserUnformationToLog = false;
            // Without the attribute AlternativeMessageIconType keeps its earlier value; with an
            // unreadable one it falls back to the loaded MessageType.
            if (st.HasAttribute("AlternativeMessageIconType"))
            {
                AlternativeMessageIconType = PropertyConverter.GetEnumFromString(st.GetAttributeValue("AlternativeMessageIconType", string.Empty), MessageType);
            }
        }

        /// <summary>
        /// Overrides object.ToString, so a call through an object reference or string formatting
        /// uses it too.
        /// </summary>
        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            if(!string.IsNullOrWhiteSpace(Title))
            {
                stringBuilder.AppendLine(Title);
                stringBuilder.AppendLine();
            }
            if (!string.IsNullOrWhiteSpace(Message))
            {
                stringBuilder.AppendLine(Message);
                stringBuilder.AppendLine();
            }
            // The solution title is printed only together with a non-blank solution.
            if (!string.IsNullOrWhiteSpace(PossibleSolution))
            {
                stringBuilder.AppendLine(PossibleSolutionTitle);
                stringBuilder.AppendLine();
                stringBuilder.AppendLine(PossibleSolution);
            }
            return stringBuilder.ToString();
        }
        #endregion
    }
}
