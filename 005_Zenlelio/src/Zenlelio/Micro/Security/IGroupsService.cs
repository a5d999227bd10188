/*
 * Defines a service that creates, fetches, copies, deletes and updates groups and manages which
 * users belong to them. Users and groups are referred to by Guid, except in the name lookup and
 * CanRemoveMember. The add and remove calls take lists of user ids, so one call can change many
 * memberships. AddUsersToGroups takes many groups, but RemoveUsersFromGroup takes only one.
 */
using System;
using System.Collections.Generic;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Security
{
	public interface IGroupsService : IService
	{
		void AddUsersToGroups(IList<Guid> userIds, IList<Guid> groupIds);

		IGroup CreateGroup();

		bool DeleteGroup(Guid groupId);

		ICollection<IGroup> GetAllGroups();

		IGroup GetGroup(Guid groupId);

		IGroup GetGroup(string groupName);

		IGroup GetAdminGroup();

		IList<Guid> GetGroupsForUser(Guid userId);

		IList<Guid> GetUsersInGroup(Guid groupId);

		bool IsUserInGroup(Guid userId, Guid groupId);

		bool CanRemoveMember(IGroup group, IUser user);

		void RemoveUsersFromGroup(IList<Guid> userIds, Guid groupId);

		IGroup CopyGroup(Guid groupId);

		void Update();
	}
}
