using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;

namespace Zenlelio.Micro.Security
{
	/// <summary>
	/// This class provides basic management operations for users.
	/// </summary>
	internal sealed class UsersService : IUsersService, IXPersistable
	{
		#region Constants

		const string UsersFileName = "Users.xml";
		const int MaxInvalidPasswordAttemptsNumber = 3;
		const int MinRequiredNonAlphanumericCharactersNumber = 0;
		const int MinRequiredPasswordLengthNumber = 0;
		const int PasswordAttemptWindowNumber = 3;
		const bool SingleLoginValue = true;

		#endregion Constants

		#region Fields

		private readonly string usersFileName;
		private readonly Dictionary<Guid, IUser> users = new Dictionary<Guid, IUser>();
		private IUser adminUser;
		private Guid loggedInUserId = Guid.Empty;

		#endregion Fields
		
		#region Construction

		public UsersService()
		{
			this.usersFileName = Path.Combine( UserManagement.Instance.DataFolder, UsersFileName );

			// Create users from file
			if( File.Exists( this.usersFileName ) )
			{
				this.LoadFromXmlFile( this.usersFileName );
			}
		}

		#endregion Construction

		#region Properties
		/// <summary>
		/// Gets the number of allowed attempts to check the password.
		/// </summary>
		public int MaxInvalidPasswordAttempts
		{
			[SuppressMessage( "Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations" )]
			get { return MaxInvalidPasswordAttemptsNumber; }
		}

		/// <summary>
		/// Gets the minimum count of non alphanumeric chars mandatory in the password.
		/// </summary>
		public int MinRequiredNonAlphanumericCharacters
		{
			[SuppressMessage( "Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations" )]
			get { return MinRequiredNonAlphanumericCharactersNumber; }
		}

		/// <summary>
		/// Gets the minimum length of a password.
		/// </summary>
		public int MinRequiredPasswordLength
		{
			[SuppressMessage( "Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations" )]
			get { return MinRequiredPasswordLengthNumber; }
		}

		/// <summary>
		/// Gets the minimum time between checking the password.
		/// </summary>
		public int PasswordAttemptWindow
		{
			[SuppressMessage( "Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations" )]
			get { return PasswordAttemptWindowNumber; }
		}

		/// <summary>
		/// Gets a value indicating whether only a single user can be logged in at a time.
		/// </summary>
		public bool SingleLogin
		{
			[SuppressMessage( "Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations" )]
			get { return SingleLoginValue; }
		}
		#endregion Properties

		#region Methods
		#region Public Methods

        public IList<Guid> GetLoggedInUsers()
        {
            return loggedInUserId == Guid.Empty ? null : new Guid[] {loggedInUserId};
        }

        public bool Login(Guid userId, string password)
        {
            if (loggedInUserId != Guid.Empty)
            {
                // User already logged in
                return false;
            }

            bool ret = ValidateUser(userId, password);
            if (ret == false)
            {
                // Could not login user with credentials
                return false;
            }

            loggedInUserId = userId;
            User user = users[userId] as User;
            if (user != null) user.IsOnline = true;
			return true;
		}

        public bool Logoff(Guid userId)
        {
            if (loggedInUserId != userId)
            {
                return false;
            }

            loggedInUserId = Guid.Empty;
            User user = (users.ContainsKey(userId) ? users[userId] : null) as User;
            if (user != null) user.IsOnline = false;
			return true;
		}
		#endregion Public Methods

		#region Interface Implementations
		///<summary>
		///Sets a new password for a User principal.
		///</summary>
		///<param name="userId">The Guid of the User principal.</param>
		///<param name="oldPassword">The old password of the User principal.</param>
		///<param name="newPassword">The new password of the User principal.</param>
		///<returns>Returns true if the password of the User principal could be changed.</returns>
		public bool ChangePassword( Guid userId, string oldPassword, string newPassword )
		{
			if( !users.ContainsKey( userId ) )
			{
				// Could not change password because user could not be found
				return false;
			}

			User user = users[userId] as User;
		    if (user != null && string.Compare(user.Password, oldPassword, false, CultureInfo.InvariantCulture) != 0)
			{
				// Could not change password because password is wrong
				return false;
			}

		    if (user != null) user.Password = newPassword;
			return true;
		}

		///<summary>
		///Creates a User Principal.
		///</summary>
		///<returns>Returns a User Principal.</returns>
		public IUser CreateUser()
		{
			var userId = Guid.NewGuid();
			var user = new User( userId );
			this.users.Add( userId, user );
			return user;
		}

		///<summary>
		///Deletes a User Principal.
		///</summary>
		///<param name="userId">The Guid of the User Principal.</param>
		/// <returns>Returns true if the deletion of the User Principal was successful.</returns>
		public bool DeleteUser( Guid userId )
		{
			var groupIds = Groups.Instance.GetGroupsForUser( userId );
			bool ret = this.users.Remove( userId );

			// Remove user from all groups
			if( ret && groupIds != null )
			{
				foreach( Guid groupId in groupIds )
				{
					Groups.Instance.RemoveUsersFromGroup( new List<Guid> { userId }, groupId );
				}
			}

			return ret;
		}

		/// <summary>
		/// Gets a collection of all User Principals available.
		/// </summary>
		/// <returns>Returns a collection of User Principals available.</returns>
		public ICollection<IUser> GetAllUsers()
		{
			return this.users.Values;
		}

		/// <summary>
		/// Gets a User Principal.
		/// </summary>
		/// <param name="userId">The Guid of the User Principal.</param>
		/// <returns>Returns a User Principal.</returns>
		public IUser GetUser( Guid userId )
		{
			IUser ret;
			users.TryGetValue( userId, out ret );
			return ret;
		}

		/// <summary>
		/// Gets a User Principal.
		/// </summary>
		/// <param name="username">The name of the User Principal.</param>
		/// <returns>Returns a User Principal.</returns>
		public IUser GetUser( string username )
		{
			foreach( User user in users.Values )
			{
				if( string.Compare( user.Name, username, false, CultureInfo.InvariantCulture ) == 0 )
				{
					return user;
				}
			}
			return null;
		}

		///<summary>
		///Unlocks a User Principal.
		///</summary>
		/// <param name="userId">The Guid of the User Principal.</param>
		/// <returns>Returns true if the unlock of the User Principal was successful.</returns>
		public bool UnlockUser( Guid userId )
		{
			if( !this.users.ContainsKey( userId ) )
			{
				return false;
			}
			User user = this.users[userId] as User;
		    if (user != null) user.IsLockedOut = false;
		    return true;
		}

		/// <summary>
		/// Validates a user with username and password.
		/// </summary>
		/// <param name="userId">The Guid of the User principal.</param>
		/// <param name="password">The password of the User principal.</param>
		/// <returns>Returns true if the User principal is validated.</returns>
		public bool ValidateUser( Guid userId, string password )
		{
			if( !this.users.ContainsKey( userId ) )
			{
				return false;
			}
			User user = this.users[userId] as User;
			if( string.IsNullOrEmpty( password ) && string.IsNullOrEmpty( user.Password ) )
			{
				return true;
			}

		    return user != null && user.Password == password;
		}

		/// <summary>
		/// The service will save the required data to a storage device using the xml based storage mechanism.
		/// </summary>
		public void Update()
		{
			this.SaveToXmlFile( this.GetType().Name, this.usersFileName );
		}

		/// <summary>
		/// The service will load the required data from a storage device using the xml based storage mechanism.
		/// </summary>
		/// <param name="st">Provides access to the XML service.</param>
		public void LoadFromXml( IXStorage st )
		{
			this.users.Clear();
			IXStorage[] usersXml = st.GetElements( null );
			foreach( IXStorage userXml in usersXml )
			{
				var u = new User();
				IXPersistable persistableUser = u;
				userXml.LoadElementData( persistableUser );

				Guid userId = u.Id;
			    if (!this.users.ContainsKey(u.Id))
			        this.users.Add(userId, u);
			}
		}

		/// <summary>
		/// The service will save the required data to a storage device using the xml based storage mechanism.
		/// </summary>
		/// <param name="st">Provides access to the XML service.</param>
		public void SaveToXml( IXStorage st )
		{
			foreach( User u in this.users.Values )
			{
				IXPersistable pUser = u;
				if( pUser != null )
				{
					st.SaveAddElementData( typeof( User ).Name, pUser );
				}
			}
		}
		#endregion Interface Implementations
		#endregion Methods
	}
}
