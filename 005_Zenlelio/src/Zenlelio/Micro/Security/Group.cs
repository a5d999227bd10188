using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Security
{
  /// <summary>
  /// A user group.
  /// </summary>
  internal sealed class Group : IGroup, IXPersistable
  {
    #region basic fields
    /// <remarks>
    /// <li>USER_MANAGEMENT.XML/Groups_xml/USER_MANAGEMENT/Groups/Group/@Description</li>
    /// </remarks>
    private string description;

    /// <remarks>
    /// <li>USER_MANAGEMENT.XML/Groups_xml/USER_MANAGEMENT/Groups/Group/@IsDeletable</li>
    /// </remarks>
    private bool isDeletable;

    /// <remarks>
    /// <li>USER_MANAGEMENT.XML/Groups_xml/USER_MANAGEMENT/Groups/Group/@SID</li>
    /// </remarks>
    private string sid;

    /// <summary>
    /// Never assigned in the code shown, so it stays at the default State value.
    /// </summary>
    private State state;

    /// <remarks>
    /// <li>USER_MANAGEMENT.XML/Groups_xml/USER_MANAGEMENT/Groups/Group/@Name</li>
    /// </remarks>
    private string name;
    #endregion

    #region extended fields
    /// <remarks>
    /// <li>USER_MANAGEMENT.XML/Groups_xml/USER_MANAGEMENT/Groups/Group/@ID</li>
    /// </remarks>
    private Guid id;

    /// <summary>
    /// Group's users.
    /// </summary>
    /// <remarks>
    /// <li>USER_MANAGEMENT.XML/Groups_xml/USER_MANAGEMENT/Groups/Group/@Users</li>
    /// </remarks>
    private Collection<Guid> users = new Collection<Guid>();
    #endregion

    /// <summary>
    /// Initializes a new instance of the <see cref="Group"/> class.
    /// </summary>
    internal Group()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Group"/> class.
    /// </summary>
    /// <param name="id">The id.</param>
    internal Group(Guid id)
      : this()
    {
      this.id = id;
    }

    #region IGroup Members

    /// <summary>
    /// Gets or sets the description.
    /// </summary>
    /// <value>The description.</value>
    public string Description
    {
      get
      {
        return description;
      }
      set
      {
        if (description != value)
        {
          description = value;
        }
      }
    }

    /// <summary>
    /// Gets the id.
    /// </summary>
    /// <value>The id.</value>
    public Guid Id
    {
      get
      { 
        return id;
      }
    }
    
    /// <summary>
    /// Gets or sets a value indicating whether this instance is deletable.
    /// </summary>
    /// <value><c>true</c> if this instance is deletable; otherwise, <c>false</c>.</value>
    public bool IsDeletable
    {
      get
      {
        return this.isDeletable;
      }
      set
      {
        if (isDeletable != value)
        {
          isDeletable = value;
        }
      }
    }

    /// <summary>
    /// This method is not supported, as for a user.
    /// </summary>
    /// <param name="field">The name of the field.</param>
    /// <returns>Never returns; the call always fails.</returns>
    public bool IsDirty(string field)
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// Gets or sets the SID.
    /// </summary>
    /// <value>The SID.</value>
    public string Sid
    {
      get
      {
        return sid;
      }
      set
      {
        if (sid != value)
        {
          sid = value;
        }
      }
    }

    /// <summary>
    /// Gets the state.
    /// </summary>
    /// <value>The state.</value>
    public State State
    {
      get
      {
        return state;
      }
    }

    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    /// <value>The name.</value>
    public string Name
    {
      get
      {
        return name;
      }
      set
      {
        if (name != value)
        {
          name = value;
        }
      }
    }

    /// <summary>
    /// Gets the users.
    /// </summary>
    /// <value>The users.</value>
    public ICollection<Guid> Users
    {
      get
      {
        return this.users;
      }
    }
    #endregion

    #region IXPersistable Members

    /// <summary>
    /// Loads from XML.
    /// </summary>
    /// <param name="st">The storage.</param>
    public void LoadFromXml(IXStorage st)
    {
      // Users are cleared first so that loading twice does not merge the lists.
      users.Clear();

      string token = st.GetAttributeValue("ID", string.Empty);
      // The ID may be a Guid or a legacy positive Int64; both map to a Guid.
      this.id = GetPrincipalGuidByHeuristik(token, true);
      // A missing or unreadable ID gets a fresh Guid, so every loaded group has a non-empty id,
      // but it differs on each load.
      this.id = (this.id == Guid.Empty) ? Guid.NewGuid() : this.id;

      // Each current field value serves as the default, so a missing attribute keeps what was
      // there.
      name = st.GetAttributeValue("Name", name);
      description = st.GetAttributeValue("Description", description);
      isDeletable = st.GetAttributeValue("IsDeletable", isDeletable);
      sid = st.GetAttributeValue("SID", sid);

      string usersToken = st.GetAttributeValue("Users", null);
      if (!string.IsNullOrEmpty(usersToken))
      {
        // Empty entries from stray commas are skipped, and ids that cannot be parsed are dropped
        // without an error.
        string[] userIds = usersToken.Split(',');
        foreach (string userId in userIds)
        {
          if (!string.IsNullOrEmpty(userId))
          {
            // Member ids are converted as user principals (false), whereas the group's own ID uses
            // true, so legacy numbers map to different Guids.
            Guid parsedId = GetPrincipalGuidByHeuristik(userId, false);
            if (parsedId != Guid.Empty)
            {
              users.Add(parsedId);
            }
          }
        }
      }
    }

    /// <summary>
    /// Saves to XML.
    /// </summary>
    /// <param name="st">The storage.</param>
    public void SaveToXml(IXStorage st)
    {
      st.SetAttributeValue("ID", PropertyConverter.GetInvariantStringFromGuid(id));
      if (!string.IsNullOrEmpty(name))
      {
        st.SetAttributeValue("Name", name);
      }
      if (!string.IsNullOrEmpty(description))
      {
        st.SetAttributeValue("Description", description);
      }
      // False is not written, since it is the default when the attribute is missing on load.
      if (isDeletable)
      {
        st.SetAttributeValue("IsDeletable", isDeletable);
      }

      if (!string.IsNullOrEmpty(sid))
      {
        st.SetAttributeValue("SID", sid);
      }

      if (users.Count > 0)
      {
        // Empty Guids are filtered out, so the list round-trips through LoadFromXml, which drops
        // them anyway.
        var tokens = users.Where(uid => uid != Guid.Empty).Select<Guid, string>(PropertyConverter.GetInvariantStringFromGuid);
        st.SetAttributeValue("Users", string.Join(",", tokens));
      }
    }
    #endregion

    /// <summary>
    /// Accepts a Guid string or a legacy Int64 id and returns Guid.Empty for anything else,
    /// including zero or negative numbers.
    /// </summary>
    internal static Guid GetPrincipalGuidByHeuristik(string token, bool isGroupPrincipal)
    {
      // is token a GUID?
      Guid guidGroupOrPrincipal = PropertyConverter.GetGuidFromString(token, Guid.Empty);
      if (guidGroupOrPrincipal != Guid.Empty)
        return guidGroupOrPrincipal;

      // is token a legacy Int64 value?
      var longGroup = PropertyConverter.GetInt64FromString(token, 0);
      // Only positive legacy numbers are converted; 0 is also the parse failure default, so it
      // cannot be told apart.
      if (longGroup > 0)
        return UserManagement.LongIdToGuid(longGroup, isGroupPrincipal);

      return Guid.Empty;
    }
  }
}
