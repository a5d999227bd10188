/*
 * Defines a service that creates, fetches, deletes and updates user accounts. It also handles
 * login, logoff, password checks and changes, and unlocking. Every call except the name lookup
 * identifies the user by Guid.
 */
using System;
using System.Collections.Generic;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Security
{
	public interface IUsersService : IService
	{
		/// <summary>
		/// The password and login policy values are read-only here.
		/// </summary>
		int MaxInvalidPasswordAttempts { get; }

		int MinRequiredNonAlphanumericCharacters { get; }

		int MinRequiredPasswordLength { get; }

		int PasswordAttemptWindow { get; }

		bool SingleLogin { get; }

		bool Login(Guid userId, string password);

		bool Logoff(Guid userId);

		IList<Guid> GetLoggedInUsers();

		bool ChangePassword(Guid userId, string oldPassword, string newPassword);

		IUser CreateUser();

		bool DeleteUser(Guid userId);

		ICollection<IUser> GetAllUsers();

		IUser GetUser(Guid userId);

		IUser GetUser(string username);

		bool UnlockUser(Guid userId);

		void Update();

		bool ValidateUser(Guid userId, string password);
	}
}
