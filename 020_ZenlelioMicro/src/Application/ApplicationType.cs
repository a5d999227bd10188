namespace Zenlelio.Micro.Application
{
    /// <summary>
    /// An edition of the application (plug-in type of the editions). An edition says whether its
    /// licence offers it, which tabs of the left tool area it brings and which of them are
    /// visible, and it sets the application up when it is started.
    /// </summary>
    public abstract class ApplicationType
    {
        /// <summary>
        /// Gets whether the licence offers this edition.
        /// </summary>
        public abstract bool IsAvailable { get; }

        /// <summary>
        /// Gets the name of the edition.
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// Gets the key of the localized name; null when the edition has none.
        /// </summary>
        public virtual string LocalizerKey
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the names of the tabs of the left tool area that this edition brings.
        /// </summary>
        public abstract string[] AvailableLeftToolAreaTabs { get; }

        /// <summary>
        /// Gets whether a tab of the left tool area is visible; every tab is, unless the edition
        /// says otherwise.
        /// </summary>
        public virtual bool IsLeftToolAreaTabVisible(string tabName)
        {
            return true;
        }

        /// <summary>
        /// Sets the application up for this edition when it is started.
        /// </summary>
        public abstract void Initialize();

        /// <summary>
        /// Finishes the set-up once the user interface is configured.
        /// </summary>
        public virtual void FinishInitialization()
        {
        }

        /// <summary>
        /// Undoes the set-up when the edition is left.
        /// </summary>
        public virtual void Uninitialize()
        {
        }
    }
}
