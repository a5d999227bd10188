using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace Zenlelio.Micro
{
	/// <summary>
	/// Contains a list of parameters.
	/// </summary>
	[DebuggerDisplay("ParameterCollection: {Name} {Id}")]
    public class ParameterCollection : ParameterCollectionBase<Parameter>
    {
        #region fields

        /// <summary>
        /// Collections built without an id keep an empty ComponentId.
        /// </summary>
        private ComponentId id = new ComponentId(String.Empty);

        #endregion

        #region constructors

        /// <summary>
        /// Initializes a new instance of the ParameterCollection class
        /// </summary>
        public ParameterCollection()
        {
        }

        /// <summary>
        /// Initializes a new instance of the ParameterCollection class
        /// </summary>
        public ParameterCollection(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Initializes a new instance of the ParameterCollection class
        /// </summary>
        /// <param name="id">The id of the component.</param>
        public ParameterCollection(ComponentId id)
        {
            // Constructors assign the field, so no Id event is raised.
            this.id = id;
        }

        /// <summary>
        /// Initializes a new instance of the ParameterCollection class
        /// </summary>
        /// <param name="id">The id of the component.</param>
        /// <param name="parameter">The parameter to add.</param>
        public ParameterCollection(ComponentId id, Parameter parameter)
        {
            this.id = id;
            Add(parameter);
        }

        /// <summary>
        /// Initializes a new instance of the ParameterCollection class
        /// </summary>
        /// <param name="isPassive">Indicates whether this parameter collection is should be passive, i.e. not fire any events.</param>
        [Obsolete("This constructor has been deprecated and will be removed soon")]
        public ParameterCollection(bool isPassive)
        {
            IsEventRoutingEnabled = !isPassive;
        }

        /// <summary>
        /// Initializes a new instance of the ParameterCollection class
        /// </summary>
        /// <param name="name">The name of the parameter collection.</param>
        /// <param name="isPassive">Indicates whether this parameter collection is should be passive, i.e. not fire any events.</param>
        [Obsolete("This constructor has been deprecated and will be removed soon")]
        public ParameterCollection(string name, bool isPassive)
        {
            Name = name;
            IsEventRoutingEnabled = !isPassive;
        }

        /// <summary>
        /// Initializes a new instance of the ParameterCollection class
        /// </summary>
        /// <param name="name">The name of the parameter collection.</param>
        /// <param name="isPassive">Indicates whether this parameter collection is should be passive, i.e. not fire any events.</param>
        /// <param name="parameters">The preloaded parameters.</param>
        [Obsolete("This constructor has been deprecated and will be removed soon")]
        public ParameterCollection(string name, bool isPassive, params Parameter[] parameters)
        {
            Name = name;
            IsEventRoutingEnabled = !isPassive;

            foreach (Parameter p in parameters)
            {
                Add(p);
            }
        }


        /// <summary>
        /// Initializes a new instance of the ParameterCollection class
        /// </summary>
        /// <param name="id">The id of the component.</param>
        /// <param name="isPassive">Indicates whether this parameter collection is should be passive, i.e. not fire any events.</param>
        [Obsolete("This constructor has been deprecated and will be removed soon")]
        public ParameterCollection(ComponentId id, bool isPassive)
        {
            this.id = id;
            IsEventRoutingEnabled = !isPassive;
        }

        /// <summary>
        /// Initializes a new instance of the ParameterCollection class
        /// </summary>
        /// <param name="id">The id of the component.</param>
        /// <param name="parameter">The parameter to add.</param>
        /// <param name="isPassive">Indicates whether this parameter collection is should be passive, i.e. not fire any occuring events.</param>
        [Obsolete("This constructor has been deprecated and will be removed soon")]
        public ParameterCollection(ComponentId id, Parameter parameter, bool isPassive)
            : this(id, isPassive)
        {
            this.id = id;
            IsEventRoutingEnabled = !isPassive;
            Add(parameter);
        }

        #endregion

        #region properties

        /// <summary>
        /// Indicate whether one parameter in this collection is true.
        /// </summary>
        /// <value><c>true</c> if at least one parameter has its IsActivated flag set to true; <c>false</c> otherwise.</value>
        public bool IsActivated
        {
            get
            {
                // True when any parameter is activated; an empty collection reports false.
                return GetParameterActivations();
            }
            set
            {
                WritePreamble();
                // Applies the flag to every parameter. The collection event is raised only if at
                // least one changed, so setting it on an empty collection is silent.
                if (SetParameterActivations(value))
                {
                    OnPropertyChanged("IsActivated");
                }
            }
        }

        /// <summary>
        /// Gets or sets the identifier of this parameter collection.
        /// </summary>
        public ComponentId Id
        {
            get { return id; }
            set
            {
                // Raises the event even for the same id and does no frozen check; ChangeId adds
                // that check.
                id = value;
                OnPropertyChanged("Id");
            }
        }

        #endregion

        #region methods

        /// <summary>
        /// Switches the parameter collection from the old id to a new one.
        /// </summary>
        /// <param name="id">The new id of the collection.</param>
        /// <remarks>
        /// <para>Do not use this method unless you really know what you are doing. No Dictionaries that are depending on the key will 
        /// be updated with this method!</para>
        /// <para>This method is useful if you only want to change the local edit parameter collection and assign it to another device 
        /// afterwards.</para>
        /// </remarks>
        public void ChangeId(ComponentId id)
        {
            WritePreamble();
            Id = id;
        }

        /// <summary>
        /// Returns the parameter stored at the given index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>The parameter at the given index</returns>
        public Parameter GetItemAt(int index)
        {
            return this[index];
        }

        /// <summary>
        /// Gets all parameters in this collection matching the given status and change their status to a new value.
        /// </summary>
        /// <param name="status">The status parameters must belong to.</param>
        /// <param name="newStatus">The new status value to apply to matching parameters.</param>
        /// <returns>A new <c>ParameterCollection</c> which contains all matching elements.</returns>
        public ParameterCollection GetItemsByStatus(ParameterStatus status, ParameterStatus newStatus)
        {
            // The result holds the same Parameter instances, not clones, and their status is
            // changed after they are added. Result items therefore show newStatus, and the change
            // is visible through this collection too. For example, status Pending with newStatus
            // Valid returns the pending parameters, now all Valid.
            var result = new ParameterCollection(Id)
                             {
                                 Name = Name,
                                 IsEventRoutingEnabled = IsEventRoutingEnabled
                             };
            for (int i = 0; i < Count; i++)
            {
                Parameter p = this[i];

                ParameterStatus s = p.Status;

                if (s == status)
                {
                    result.Add(p);

                    if (s != newStatus)
                    {
                        // A frozen parameter throws here, leaving earlier matches already changed.
                        p.Status = newStatus;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Merges all parameters of the given parameter collection into this collection.
        /// </summary>
        /// <param name="other">The other parameter collection containing the new values.</param>
        /// <remarks>All parameters in this object are updated or added (if not present in this object) to become update to date. No other changes are made.</remarks>
        public void Merge(ParameterCollection other)
        {
        	// WritePreamble runs before the null check. With isDirtyIncluded false, every merged
        	// parameter ends up dirty even when nothing differed.
        	WritePreamble();

            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            Merge(other, false, false);
        }

        /// <summary>
        /// Merges all parameters of the given parameter collection into this collection.
        /// </summary>
        /// <param name="other">The other parameter collection containing the new values.</param>
        /// <param name="isDirtyIncluded">Indicates whether the dirty flag has to be included or skipped.</param>
        public void Merge(ParameterCollection other, bool isDirtyIncluded)
        {
            Merge(other, isDirtyIncluded, false);
        }

        /// <summary>
        /// Merges all parameters of the given parameter collection into this collection.
        /// </summary>
        /// <param name="other">The other parameter collection containing the new values.</param>
        /// <param name="isDirtyIncluded">Indicates whether the dirty flag must be included or skipped.</param>
        /// <param name="activeOnly">Indicates whether only active parameters should be merged.</param>
        public void Merge(ParameterCollection other, bool isDirtyIncluded, bool activeOnly)
        {
        	WritePreamble();

            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            foreach (Parameter p in other)
            {
                // activeOnly tests the source parameter's flag. Parameters that exist only in this
                // collection are never touched.
                if (activeOnly && !p.IsActivated)
                {
                    continue;
                }

                Parameter original = Open(p.Name);
                original.Merge(p, isDirtyIncluded);
            }
        }

        /// <summary>
        /// Expand this parameter collection with the given parameters.
        /// </summary>
        /// <param name="other">The other parameter collection containing the values.</param>
        /// <remarks>Adds new parameters to this collection or adds values (if not already present) to already present parameters.</remarks>
        public void Expand(ParameterCollection other)
        {
        	WritePreamble();

            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            foreach (Parameter p in other)
            {
                // New parameters are cloned, so this collection never holds other's instances, and
                // they are marked dirty. An existing parameter takes other's value only when its
                // own is null or empty; flags, status and metadata are not merged. For example, ""
                // with "5" becomes "5", while "3" stays "3".
                Parameter current = Find(p.Name);
                if (current == null)
                {
                    // add new one
                    current = p.Clone();
                    current.IsDirty = true;
                    Add(current);
                }
                else if (String.IsNullOrEmpty(current.Value))
                {
                    // overwrite empty values
                    current.Value = p.Value;
                    current.IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Determines whether the specified instance is equal to this instance.
        /// </summary>
        /// <param name="other">The other instance.</param>
        /// <returns>A value indicating whether the specified instance is equal to this instance.</returns>
        public bool IsEqual(ParameterCollection other)
        {
            // By default the value is compared but the status is not.
            return IsEqual(other, true, false);
        }

        /// <summary>
        /// Determines whether the specified instance is equal to this instance.
        /// </summary>
        /// <param name="other">The other instance.</param>
        /// <param name="considerValue">Determine whether the value should be considered or not.</param>
        /// <returns>A value indicating whether the specified instance is equal to this instance.</returns>
        public bool IsEqual(ParameterCollection other, bool considerValue)
        {
            return IsEqual(other, considerValue, false);
        }

        /// <summary>
        /// Determines whether the specified instance is equal to this instance.
        /// </summary>
        /// <param name="other">The other instance.</param>
        /// <param name="considerValue">Determine whether the value should be considered or not.</param>
        /// <param name="considerStatus">Determine whether the status should be considered or not.</param>
        /// <returns>A value indicating whether the specified instance is equal to this instance.</returns>
        public bool IsEqual(ParameterCollection other, bool considerValue, bool considerStatus)
        {
            if (other == null)
            {
                return false;
            }

            if (Id != other.Id)
            {
                return false;
            }

            // different number of elements?
            if (Count != other.Count)
            {
                return false;
            }

            // compare individual elements
            foreach (Parameter p in other)
            {
                // Equal counts, plus every name of other found here, mean the same set of names as
                // long as names are unique. Metadata and flags are never compared, and values
                // compare ordinally.
                Parameter current = Find(p.Name);

                if (current == null)
                {
                    // parameter missing?
                    return false;
                }

                if (considerValue)
                {
                    // changed value?
                    if (!String.Equals(current.Value, p.Value, StringComparison.Ordinal))
                    {
                        return false;
                    }
                }

                if (considerStatus)
                {
                    // changed status?
                    if (current.Status != p.Status)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Clones this ParameterCollection.
        /// </summary>
        /// <returns>The cloned ParameterCollection.</returns>
        public ParameterCollection Clone()
        {
            // Parameters are cloned through Parameter.Clone. Id is assigned before any listener
            // can be attached.
            var newCollection = new ParameterCollection(Name) {Id = Id};

		    newCollection.IsEventRoutingEnabled = IsEventRoutingEnabled;
			
            foreach (Parameter p in this)
            {
                newCollection.Add(p.Clone());
            }

            return newCollection;
        }

        /// <summary>
        /// Creates an instance of a parameter with the given name.
        /// </summary>
        /// <param name="name">The name of the parameter to create.</param>
        /// <returns>The created parameter with the given name.</returns>
        protected override Parameter CreateItemInstance(string name)
        {
            return new Parameter(name);
        }

        /// <summary>
        /// See <see cref="XStorage.AddElement(IXPersistable,string)"/>
        /// </summary>
        protected override void LoadFromXmlCore(IXStorage st)
        {
        	// Runs before anything is read. An empty element name keeps the current name.
        	WritePreamble();

            // change name
			if (!String.IsNullOrEmpty(st.Name))
				Name = st.Name;
			// A missing Id attribute replaces the current id with an empty one.
			Id = new ComponentId(st.GetAttributeValue("Id", String.Empty));
            foreach (IXStorage s in st.GetElements())
            {
                // Each child element name is a parameter name. Parameters absent from the XML keep
                // their current state; loading never removes any.
                Parameter p = Open(s.Name);
                s.LoadElementData(p);
            }

            // With event routing off, the activation state is announced once after all parameters
            // are loaded.
            if (!IsEventRoutingEnabled)
            {
                UpdateActivationState();
            }

        }
        
        /// <summary>
        /// See <see cref="XStorage.AddElement(IXPersistable,string)"/>
        /// </summary>
        protected override void SaveToXmlCore(IXStorage st)
        {
            // Same "keepNodes" rule as in Parameter.SaveToXml.
            if (st.UserState == null || !st.UserState.ToString().Contains("keepNodes"))
            {
                st.RemoveNodes();
            }

            st.SetAttributeValue("Id", Id);

            bool activeOnlySave = false;

            // we have no user state, be careful
            UserState us = st.UserState as UserState;

            // "activeOnly" is honoured only when UserState is a UserState, whereas "keepNodes" is
            // read from the text of any object.
            if (us != null)
            {
                activeOnlySave = us.ContainsState("activeOnly");
            }

            for (int i = 0; i < Count; ++i)
            {
                Parameter p = this[i];

                // skip not activated parameters if save active only
                if (activeOnlySave && !p.IsActivated)
                {
                    // Skipped parameters are absent from the XML, so loading it back leaves them
                    // untouched here.
                    continue;
                }

				st.SaveAddElementData(p.Name, p);
			}
        }

        /// <summary>
        /// Called when at least one observed object or the collection itself wants to notify us of a property change.
        /// </summary>
        /// <param name="sender">The object wanting to notify a property change.</param>
        /// <param name="e">Event arguments that contain the name of the property being changed.</param>
        protected override void OnObservedObjectPropertyChangedCore(object sender, PropertyChangedEventArgs e)
        {
            // Senders that are not a Parameter are ignored.
            Parameter p = sender as Parameter;

            if (p != null)
            {
                // A parameter's activation change also changes the collection's aggregate flag, so
                // the collection-level event is raised before the parameter's own event is
                // forwarded.
                if (e.PropertyName == "IsActivated")
                {
                    UpdateActivationState();
                }

                OnPropertyChanged(e.PropertyName, p, id);
            }
        }

        /// <summary>
        /// Updates the IsActivated event
        /// </summary>
        protected override void UpdateActivationState()
        {
            OnPropertyChanged("IsActivated", this, id);
        }

        private bool GetParameterActivations()
        {
            // Stops at the first activated parameter.
            foreach (Parameter p in this)
            {
                if (p.IsActivated)
                {
                    return true;
                }
            }

            return false;
        }

        private bool SetParameterActivations(bool newActivationState)
        {
            bool dirty = false;
            // Each change goes through the parameter setter and raises its event. A frozen
            // parameter with a different flag throws, leaving earlier ones changed.
            foreach (Parameter p in this)
            {
                if (p.IsActivated != newActivationState)
                {
                    p.IsActivated = newActivationState;
                    dirty = true;
                }
            }
            return dirty;
        }

        #endregion
    }
}
