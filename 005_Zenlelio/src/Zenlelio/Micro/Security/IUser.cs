/*
 * Describes a user account: its identity, contact details, password and login flags, and activity
 * dates. Id, CreationDate, IsLockedOut, IsOnline, LastLockoutDate, LastPasswordChangedDate and
 * State have only getters, so they cannot be set through this interface. IsDirty and State have
 * the same signatures as on IGroup.
 */
using System;

namespace Zenlelio.Micro.Security
{
	public interface IUser
	{
		DateTime CreationDate { get; }

		string Description { get; set; }

		string Email { get; set; }

		Guid Id { get; }

		bool IsApproved { get; set; }

		bool IsDeletable { get; set; }

		bool CanChangePwd { get; set; }

		bool MustChangePwd { get; set; }

		bool IsLockedOut { get; }

		bool IsOnline { get; }

		DateTime LastActivityDate { get; set; }

		DateTime LastLockoutDate { get; }

		DateTime LastLoginDate { get; set; }

		DateTime LastPasswordChangedDate { get; }

		bool MustLogin { get; set; }

		string Password { get; set; }

		string Sid { get; set; }

		State State { get; }

		string Name { get; set; }

		bool IsDirty(string field);

		string Company { set; get; }

		string Address { set; get; }

		string Phone { set; get; }
	}
}
