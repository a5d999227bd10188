using System;
using System.Collections.Generic;

namespace Zenlelio.Micro.Security
{
	/// <summary>
	/// This class provides basic management operations for groups.
	/// </summary>
	public sealed class Groups : ServiceProxy<IGroupsService>
	{
		#region Construction
		static readonly Lazy<Groups> lazy = new Lazy<Groups>( () => new Groups() );

	    /// <summary>
		/// Prevents a default instance of the <see cref="Groups"/> class from being created.
		/// </summary>
		Groups()
			: base( () => new GroupsService() )
		{
		}
		#endregion Construction

		#region Properties
		/// <summary>
		/// Gets the only instance of the <see cref="Groups"/>.
		/// </summary>
		public static Groups Instance
		{
			get { return lazy.Value; }
		}
		#endregion Properties

		#region Methods
		#region Interface Implementations
		/// <summary>
		/// Adds users to a group principal.
		/// </summary>
		/// <param name="userIds">The list of the user principals.</param>
		/// <param name="groupIds">The list of the group principals.</param>
		public void AddUsersToGroups(Guid[] userIds, Guid[] groupIds)
		{
			IGroupsService service = this.GetService();
			service.AddUsersToGroups(userIds, groupIds);
		}

		///<summary>
		///Creates a group principal.
		///</summary>
		///<returns>Returns a group principal.</returns>
		public IGroup CreateGroup()
		{
			IGroupsService service = this.GetService();
			return service.CreateGroup();
		}

		///<summary>
		///Deletes a group principal.
		///</summary>
		///<param name="groupId">The Guid of the group principal.</param>
		///<returns>Returns true if the deletion was successful.</returns>
		public bool DeleteGroup(Guid groupId)
		{
			IGroupsService service = this.GetService();
			IGroup group = service.GetGroup(groupId);

			return (group != null && group.IsDeletable && service.DeleteGroup(groupId));
		}

		///<summary>
		///Gets a collection of all group principals.
		///</summary>
		///<returns>Returns a collection of all group principals.</returns>
		public ICollection<IGroup> GetAllGroups()
		{
			IGroupsService service = this.GetService();
			return service.GetAllGroups();
		}

		///<summary>
		///Gets a group principal.
		///</summary>
		///<param name="groupId">The Guid of the group principal.</param>
		///<returns>Returns a group principal.</returns>
		public IGroup GetGroup(Guid groupId)
		{
			IGroupsService service = this.GetService();
			return service.GetGroup(groupId);
		}

	    public IGroup GetGroup(string groupname)
		{
			IGroupsService service = this.GetService();
			return service.GetGroup(groupname);
		}

        public IGroup GetAdminGroup()
        {
            IGroupsService service = this.GetService();
            return service.GetAdminGroup();
        }

        ///<summary>
		///Gets a collection of group principals a user belongs to.
		///</summary>
		///<param name="userId">The Guid of the user principal.</param>
		///<returns>Returns a collection of group principals.</returns>
		public IList<Guid> GetGroupsForUser(Guid userId)
		{
			IGroupsService service = this.GetService();
			return service.GetGroupsForUser(userId);
		}

		///<summary>
		///Gets a collection user principals belonging to a group principals.
		///</summary>
		///<param name="groupId">The Guid of the group principal.</param>
		///<returns>Returns a collection user principals.</returns>
		public IList<Guid> GetUsersInGroup(Guid groupId)
		{
			IGroupsService service = this.GetService();
			return service.GetUsersInGroup(groupId);
		}
		///<summary>
		///Checks if a user belongs to a group.
		///</summary>
		///<param name="userId">The Guid of the User Principal.</param>
		///<param name="groupId">The Guid of the Group Principal.</param>
		///<returns>sreturns true if the user belongs to the group.</returns>
		public bool IsUserInGroup(Guid userId, Guid groupId)
		{
			IGroupsService service = this.GetService();
			return service.IsUserInGroup(userId, groupId);
		}

		/// <summary>
		/// Validates if a membership can be removed
		/// </summary>
		/// <param name="group">The group principal.</param>
		/// <param name="user">The user principal.</param>
		/// <returns>Returns true if the user can be removed from the group.</returns>
		public bool CanRemoveMember(IGroup group, IUser user)
		{
			IGroupsService service = this.GetService();
			return service.CanRemoveMember(group, user);
		}

		///<summary>
		///Removes users from a group.
		///</summary>
		///<param name="userIds">A collection off the user principals, to remove from the group principal.</param>
		///<param name="groupId">The Guid of the group principal.</param>
		public void RemoveUsersFromGroup(IList<Guid> userIds, Guid groupId)
		{
			IGroupsService service = this.GetService();
			service.RemoveUsersFromGroup(userIds, groupId);
		}

        public IGroup CopyGroup(Guid groupId)
        {
            IGroupsService service = this.GetService();
            return service.CopyGroup(groupId);
        }

        ///<summary>
        ///Updates the Users related to a group principal.
        ///</summary>
        public void Update()
		{
			IGroupsService service = this.GetService();
			service.Update();
		}
		#endregion Interface Implementations
		#endregion Methods
	}
}
