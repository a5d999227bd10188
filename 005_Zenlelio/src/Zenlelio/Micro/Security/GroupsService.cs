using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Zenlelio.Micro;

namespace Zenlelio.Micro.Security
{
	/// <summary>
	/// This class provides basic management operations for groups.
	/// </summary>
	internal sealed class GroupsService : IGroupsService, IXPersistable
	{
		#region Constants
		/// <summary>
		/// Defines the name of the groups file.
		/// </summary>
		const string GroupsFileName = "Groups.xml";
		/// <summary>
		/// Defines the Guid of the Administator Group.
		/// </summary>
		static readonly Guid AdministratorGroupGuid = new Guid( "53a9be81-88b3-3888-0000-000000000001" );
		#endregion Constants
		#region Fields
		private string groupsFileName;
		private readonly Dictionary<Guid, IGroup> groups = new Dictionary<Guid, IGroup>();
		#endregion Fields
		#region Construction

	    /// <summary>
		/// Initializes a new instance of the <see cref="GroupsService"/> class.
		/// </summary>
		public GroupsService()
		{
			this.groupsFileName = Path.Combine(UserManagement.Instance.DataFolder, GroupsFileName);

			// Create groups from file
			if (File.Exists(this.groupsFileName))
			{
				this.LoadFromXmlFile(this.groupsFileName);
			}
		}
		#endregion Construction
		#region Methods
		#region Interface Implementations
		/// <summary>
		/// Adds users to a group principal.
		/// </summary>
		/// <param name="userIds">The list of the user principals.</param>
		/// <param name="groupIds">The list of the group principals.</param>
		public void AddUsersToGroups( IList<Guid> userIds, IList<Guid> groupIds )
		{
			foreach( var groupId in groupIds )
			{
				if( groups.ContainsKey( groupId ) )
				{
					Group group = groups[groupId] as Group;
					foreach( var userId in userIds )
					{
					    if (!@group.Users.Contains(userId))
					        @group.Users.Add(userId);
					}
				}
			}
		}

		///<summary>
		///Creates a group principal.
		///</summary>
		///<returns>Returns a group principal.</returns>
		public IGroup CreateGroup()
		{
			var groupId = Guid.NewGuid();
			var group = new Group( groupId );
			this.groups.Add( groupId, group );
			return group;
		}

		public IGroup CreateGroup( Guid guid )
		{
			var group = new Group( guid );
			this.groups.Add( guid, group );
			return group;
		}


		///<summary>
		///Deletes a group principal.
		///</summary>
		///<param name="groupId">The Guid of the group principal.</param>
		///<returns>Returns true if the deletion was successful.</returns>
		public bool DeleteGroup(Guid groupId)
		{
			return this.groups.Remove(groupId);
		}

		///<summary>
		///Gets a collection of all group principals.
		///</summary>
		///<returns>Returns a collection of all group principals.</returns>
		public ICollection<IGroup> GetAllGroups()
		{
			return this.groups.Values;
		}

		///<summary>
		///Gets a group principal.
		///</summary>
		///<param name="groupId">The Guid of the group principal.</param>
		///<returns>Returns a group principal.</returns>
		public IGroup GetGroup(Guid groupId)
		{
			IGroup ret;
			bool haveGroup = this.groups.TryGetValue( groupId, out ret );
			if( haveGroup == false )
			{
				return null;
			}
			return ret;
		}

		///<summary>
		///Gets a group principal.
		///</summary>
		///<param name="groupName">The group name.</param>
		///<returns>Returns a group principal.</returns>
		public IGroup GetGroup(string groupName)
		{
			foreach (Group group in this.groups.Values)
			{
				if (group.Name == groupName)
				{
					return group;
				}
			}

			return null;
		}

		public IGroup GetAdminGroup()
		{
            // Administrator group not found, create a new one
		    if (!this.groups.ContainsKey(AdministratorGroupGuid))
		    {
		        var grp = CreateGroup(AdministratorGroupGuid);
		        grp.Name = Localizer.Instance.GetString("Security_AdminGroup", "Administrators");
		        grp.IsDeletable = false;
		        grp.Description = Localizer.Instance.GetString("Security_AdminGroupDesc", "Standard group of Administrators");
		    }

            return this.groups[AdministratorGroupGuid];
		}

		///<summary>
		///Gets a collection of group principals a user belongs to.
		///</summary>
		///<param name="userId">The Guid of the user principal.</param>
		///<returns>Returns a collection of group principals.</returns>
		public IList<Guid> GetGroupsForUser(Guid userId)
		{
			var retgroups = new Collection<Guid>();
			foreach( Group group in this.groups.Values )
			{
				if( group.Users.Contains( userId ) )
				{
					retgroups.Add( group.Id );
				}
			}
			return retgroups.ToArray();
		}

		///<summary>
		///Gets a collection user principals belonging to a group principals.
		///</summary>
		///<param name="groupId">The Guid of the group principal.</param>
		///<returns>Returns a collection user principals.</returns>
		public IList<Guid> GetUsersInGroup(Guid groupId)
		{
			if( !groups.ContainsKey( groupId ) )
			{
				return null;
			}
			Group group = groups[groupId] as Group;

			if( group != null )
				return group.Users.ToArray();
			return new Guid[0];
		}

		///<summary>
		///Checks if a user belongs to a group.
		///</summary>
		///<param name="userId">The Guid of the User Principal.</param>
		///<param name="groupId">The Guid of the Group Principal.</param>
		///<returns>sreturns true if the user belongs to the group.</returns>
		public bool IsUserInGroup(Guid userId, Guid groupId)
		{
			if( !this.groups.ContainsKey( groupId ) )
			{
				return false;
			}
			Group group = this.groups[groupId] as Group;
			return group.Users.Contains( userId );
		}

		/// <summary>
		/// Validates if a membership can be removed
		/// </summary>
		/// <param name="group">The group principal.</param>
		/// <param name="user">The user principal.</param>
		/// <returns>Returns true if the user can be removed from the group.</returns>
		public bool CanRemoveMember(IGroup group, IUser user)
		{
			Group typedgroup = group as Group;
			if (typedgroup == null || user == null)
			{
				return false;
			}

			if( !typedgroup.Users.Contains( user.Id ) )
			{
				return true;
			}

			if( typedgroup.Id == AdministratorGroupGuid && typedgroup.Users.Count == 1 )
			{
				return false;
			}

			return true;
		}

		///<summary>
		///Removes users from a group.
		///</summary>
		///<param name="userIds">A collection off the user principals, to remove from the group principal.</param>
		///<param name="groupId">The Guid of the group principal.</param>
		public void RemoveUsersFromGroup(IList<Guid> userIds, Guid groupId)
		{
			if( !this.groups.ContainsKey( groupId ) )
			{
				return;
			}
			Group group = this.groups[groupId] as Group;
			foreach( Guid userId in userIds )
			{
				if( @group != null && group.Users.Contains( userId ) )
				{
					group.Users.Remove( userId );
				}
			}
		}

        public IGroup CopyGroup(Guid groupId)
        {
            IGroup groupToCopy = this.GetGroup(groupId);
            if (groupToCopy == null)
            {
                return null;
            }
            var usersInGroup = this.GetUsersInGroup(groupId);

            IGroup newGroup = this.CreateGroup();
            newGroup.Description = groupToCopy.Description;
            newGroup.Name = groupToCopy.Name + "_" + DateTime.UtcNow.Millisecond;
            newGroup.Sid = groupToCopy.Sid;
            newGroup.IsDeletable = true;

            this.AddUsersToGroups(usersInGroup, new[] {newGroup.Id});

            return newGroup;
        }

        ///<summary>
        ///Updates the Users related to a group principal.
        ///</summary>
        public void Update()
		{
			this.SaveToXmlFile( this.GetType().Name, this.groupsFileName );
		}

		/// <summary>
		/// The service will load the required data from a storage device using the xml based storage mechanism.
		/// </summary>
		/// <param name="st">Provides access to the XML service.</param>
		public void LoadFromXml( IXStorage st )
		{
			this.groups.Clear();
			IXStorage[] groupsXml = st.GetElements( null );
			foreach( IXStorage groupXml in groupsXml )
			{
				var g = new Group();
				IXPersistable persistableGroup = g;
				groupXml.LoadElementData( persistableGroup );

				Guid groupId = g.Id;
				if( !this.groups.ContainsKey( g.Id ) )
				{
					this.groups.Add( groupId, g );
				}

			}
		}

		/// <summary>
		/// The service will save the required data to a storage device using the xml based storage mechanism.
		/// </summary>
		/// <param name="st">Provides access to the XML service.</param>
		public void SaveToXml( IXStorage st )
		{
			foreach( Group u in this.groups.Values )
			{
				IXPersistable pUser = u;
				if( pUser != null )
				{
					st.SaveAddElementData( typeof( Group ).Name, pUser );
				}
			}
		}
		#endregion Interface Implementations
		#endregion Methods
	}
}
