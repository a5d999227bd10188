using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Zenlelio.Micro;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Security
{
  /// <summary>
  /// Manages the application users by providing access to the user service instance.
  /// </summary>
  public sealed class Users : ServiceProxy<IUsersService>
  {
    /// <summary>
    /// Lazy gives a single thread-safe instance, created on first access to Instance.
    /// </summary>
    private static readonly Lazy<Users> lazy = new Lazy<Users>(() => new Users());

    /// <summary>
    /// Holds the reason from the last IsValidPassword call, which makes it shared state across all
    /// callers of the singleton.
    /// </summary>
    private string invalidPasswordErrorMessage = string.Empty;

    /// <summary>
    /// Gets the instance.
    /// </summary>
    /// <value>The instance.</value>
    public static Users Instance { get { return lazy.Value; } }

    /// <summary>
    /// Initializes a new instance of the <see cref="Users"/> class.
    /// </summary>
    private Users() : base(() => new UsersService())
    {}

    #region Public properties

    /*  [XML:MaxInvalidPasswordAttempts]
     *
     *  The maximum allowed number of invalid password attempts before the user is locked out.
     *  
     *  <UnitTestCase>
     *  <Criterion.0>
     *    <Description>
     *    (a) Read permission(s) in the user service storage must be granted.
     *    (b) Initial configuration is as specified in the user service storage.
     *    
     *    Expected result:
     *    (a) No exception is thrown.
     *    (b) MaxInvalidPasswordAttempts equals the value as specified in the user service storage.
     *    </Description>
     *  </Criterion.0>
     *  </UnitTestCase>
     */ 
    
    /// <summary>
    /// The maximum allowed number of invalid password attempts before the user is locked out.
    /// </summary>
    public int MaxInvalidPasswordAttempts 
    { 
      get 
      { 
        // Each read goes to the current service, so a newly registered service takes effect right
        // away.
        var userSrv = GetService();

        // maximum allowed attempts before user lockout occurs:
        return userSrv.MaxInvalidPasswordAttempts;
      } 
    }

    /*  [XML:MinRequiredNonAlphanumericCharacters]
    *
    *  The minimum number of nonalphanumeric characters that must be in a password for a user to be valid.
    *  
    *  <UnitTestCase>
    *  <Criterion.0>
    *    <Description>
    *    (a) Read permission(s) in the user service storage must be granted.
    *    (b) Initial configuration is as specified in the user service storage.
    *    
    *    Expected result:
    *    (a) No exception is thrown.
    *    (b) MinRequiredNonAlphanumericCharacters equals the value as specified in the user service storage.
    *    </Description>
    *  </Criterion.0>
    *  </UnitTestCase>
    */ 
    /// <summary>
    /// The minimum number of nonalphanumeric characters that must be in a password for a
    /// user to be valid.
    /// </summary>
    public int MinRequiredNonAlphanumericCharacters 
    { 
      get 
      { 
        // Read from the service on every access and never cached here.
        var userSrv = GetService();
        
        // minimum count of non-alphanumeric characters in a user's password:
        return userSrv.MinRequiredNonAlphanumericCharacters;
      } 
    }

    /*  [XML:MinRequiredPasswordLength]
     *
     *  The minimum allowed number of characters in a user password.
     *  
     *  <UnitTestCase>
     *  <Criterion.0>
     *    <Description>
     *    (a) Read permission(s) in the user service storage must be granted.
     *    (b) Initial configuration is as specified in the user service storage.
     *    
     *    Expected result:
     *    (a) No exception is thrown.
     *    (b) MinRequiredPasswordLength equals the value as specified in the user service storage.
     *    </Description>
     *  </Criterion.0>
     *  </UnitTestCase>
     */ 
    /// <summary>
    /// The minimum allowed number of characters in a user password.
    /// </summary>
    public int MinRequiredPasswordLength 
    { 
      get 
      { 
        // The service is queried on each access, so policy changes in the service take effect at
        // once.
        var userSrv = GetService();

        // minimum length for a user's password:
        return userSrv.MinRequiredPasswordLength;
      } 
    }

    /*  [XML:InvalidPasswordErrorMessage]
     *
     *  Messages detailing what is invalid with a given user password.
     *  
     *  <UnitTestCase>
     *  <Criterion.0>
     *    <Description>
     *    (a) Read permission(s) in the user service storage must be granted.
     *    (b) Initial configuration is as specified in the user service storage.
     *    (c) ValidateUser() has not been called before accessing this property.
     *    
     *    Expected result:
     *    (a) No exception is thrown.
     *    (b) InvalidPasswordErrorMessage is the empty string.
     *    (c) InvalidPasswordErrorMessage is the empty string.
     *    </Description>
     *  </Criterion.0>
     *  
     *  <Criterion.1>
     *    <Description>
     *    (a) Read permission(s) in the user service storage must be granted.
     *    (b) Write permission(s) in the user service storage must be granted.
     *    (c) Initial configuration is as specified in the user service storage.
     *    (d) A user exists whose Id equals userId.
     *    (e) MinRequiredPasswordLength exceeds the constant PasswordLength.
     *    (f) A valid, unused user id ('<usedId>') exists.
     *    
     *    Expected result:
     *    (a) No exception is thrown.
     *    (b) No exception is thrown.
     *    (c) Login(userId, notLongEnoughPassword) evaluates to False.
     *    (d) Get(userId) evaluates to False.
     *    (e) InvalidPasswordErrorMessage is the empty string.
     *    (f) InvalidPasswordErrorMessage is not the empty string.
     *    </Description>
     *  </Criterion.1>
     *  
     *  <Criterion.2>
     *    <Description>
     *    (a) Read permission(s) in the user service storage must be granted.
     *    (b) Write permission(s) in the user service storage must be granted.
     *    (c) Initial configuration is as specified in the user service storage.
     *    (d) A user exists whose Id equals userId.
     *    (e) MinRequiredNonAlphanumericCharacters exceeds the constant NonAlphanumericCharacterCount.
     *    (f) A valid, unused user id ('<usedId>') exists.
     *    
     *    Expected result:
     *    (a) No exception is thrown.
     *    (b) No exception is thrown.
     *    (c) Login(userId, notAlphaEnoughPassword) evaluates to False.
     *    (d) Get(userId) evaluates to False.
     *    (e) InvalidPasswordErrorMessage is the empty string.
     *    (f) InvalidPasswordErrorMessage is not the empty string.
     *    </Description>
     *  </Criterion.2>
     *  </UnitTestCase>
     */ 
    /// <summary>
    /// The message describing why the last checked password is invalid.
    /// </summary>
    public string InvalidPasswordErrorMessage
    {
      // This is empty until IsValidPassword rejects a password, and it is reset at the start of
      // every check.
      get { return invalidPasswordErrorMessage; }
    }

    /*  [XML:PasswordAttemptWindow]
    *
    *  The length in seconds of time in which the invalid login 
    *  attempts must happen in order for the user to be locked out.
    *  
     *  <UnitTestCase>
     *  <Criterion.0>
     *    <Description>
     *    (a) Read permission(s) in the user service storage must be granted.
     *    (b) Initial configuration is as specified in the user service storage.
     *    
     *    Expected result:
     *    (a) No exception is thrown.
     *    (b) PasswordAttemptWindow equals the value as specified in the user service storage.
     *    </Description>
     *  </Criterion.0>
     *  </UnitTestCase>
    */ 
    /// <summary>
    /// Gets the password attempt window in seconds.
    /// </summary>
    /// <value>The password attempt window in seconds.</value>
    public int PasswordAttemptWindow 
    { 
      get 
      {
        // The value comes from the service in seconds, with no conversion here.
        var userSrv = GetService();
        
        // Window value in seconds:
        return userSrv.PasswordAttemptWindow;
      } 
    }

    /*  [XML:SingleLogin]
    *
    *  Marks whether only one login is allowed at the same time.
     *  
     *  <UnitTestCase>
     *  <Criterion.0>
     *    <Description>
     *    (a) Read permission(s) in the user service storage must be granted.
     *    (b) Initial configuration is as specified in the user service storage.
     *    
     *    Expected result:
     *    (a) No exception is thrown.
     *    (b) SingleLogin equals the value as specified in the user service storage.
     *    </Description>
     *  </Criterion.0>
     *  </UnitTestCase>
    */ 
    /// <summary>
    /// Gets a value indicating whether only one login is allowed at the same time.
    /// </summary>
    /// <value><c>true</c> if only one login is allowed at the same time; otherwise, <c>false</c>.</value>
    public bool SingleLogin
    { 
      get 
      {
        var userSrv = GetService();

        // Read on every call; GetLoggedInUser depends on this value.
        return userSrv.SingleLogin; 
      } 
    }
    #endregion

    #region Public methods

    /*  GetLoggedInUsers()
     *
     *  Get collection of all users currently logged in.
     *  
     *  <UnitTestCase>
     *  <Criterion.0>
     *    <Description>
     *    (a) Read permission(s) in the user service storage must be granted.
     *    (b) Initial configuration is as specified in the user service storage.
     *    (c) A valid, id attribute for a logged in user exists.
     *    
     *    Expected result:
     *    (a) No exception is thrown.
     *    (b) GetLoggedInUsers()'s size is 0.
     *    (c) GetLoggedInUsers() contains id attribute for the logged in user.
     *    </Description>
     *  </Criterion.0>
     *  </UnitTestCase>
    */ 
    /// <summary>
    /// Returns all users who are currently logged in.
    /// </summary>
    /// <returns></returns>
    public IList<Guid> GetLoggedInUsers()
    {
        var userSrv = GetService();
        // The result may be null; GetLoggedInUser treats null the same as an empty list.
        return userSrv.GetLoggedInUsers();
    }

    /// <summary>
    /// Gets the one user who is currently logged in. SingleLogin must be <c>true</c>.
    /// </summary>
    /// <returns>Returns the logged in user, or <c>null</c> if there is no logged in user.</returns>
    /// <exception cref="System.InvalidOperationException"></exception>
    public IUser GetLoggedInUser()
    {
      // Without single login there may be several users logged in, so a single user cannot be
      // chosen.
      if (!SingleLogin)
      {
        throw new InvalidOperationException("Single login is disabled. Maybe there is more than one user logged in.");
      }

      var logedInUsers = GetLoggedInUsers();
      if (logedInUsers == null || logedInUsers.Any() == false)
      {
        // Returns null when no user is logged in, both for a null list and an empty one.
        return null;
      }

      // Single throws if the service reports more than one logged-in user even though SingleLogin
      // is set.
      return GetUser(logedInUsers.Single());
    }

    /*  Login(userId, password)
     *
     *  The Login method validates the user.
     *  
     *  <UnitTestCase>
     *  <Criterion.0>
     *    <Description>
     *    (a) Read permission(s) in the user service storage must be granted.
     *    (b) Write permission(s) in the user service storage must be granted.
     *    (c) A user exists whose Id equals userId.
     *    (d) Initial configuration is as specified in the user service storage.
     *    
     *    Expected result:
     *    (a) No exception is thrown.
     *    (b) No exception is thrown.
     *    (c) No exception is thrown.
     *    (d) Login (userId, password) evaluates to True.
     *    </Description>
     *  </Criterion.0>
     *  </UnitTestCase>
    */ 
    /// <summary>
    /// The Login method validates the user.
    /// </summary>
    /// <param name="userId">The id of a user whose login to perform.</param>
    /// <param name="password">The password of the user whose login to perform.</param>
    /// <returns><c>True</c> if the login attempt with the given password for the given user succeeds, <c>false</c> otherwise.</returns>
    public bool Login(Guid userId, string password)
    {
      var userSrv = GetService();
      // The service decides lockout and attempt counting; this proxy adds nothing.
      return userSrv.Login(userId, password);
    }

    /*  Logoff(userId)
     *
     *  The Logoff method logs a user off.
     *  
     *  <UnitTestCase>
     *  <Criterion.0>
     *    <Description>
     *    (a) Read permission(s) in the user service storage must be granted.
     *    (b) Write permission(s) in the user service storage must be granted.
     *    (c) Initial configuration is as specified in the user service storage.
     *    
     *    Expected result:
     *    (a) No exception is thrown.
     *    (b) No exception is thrown.
     *    (c) Login(userId, ...) evaluates to False.
     *    </Description>
     *  </Criterion.0>
     *  </UnitTestCase>
    */ 
    /// <summary>
    /// The Logoff method logs a user off.
    /// </summary>
    /// <param name="userId">The id of the user to log off.</param>
    public bool Logoff(Guid userId)
    {
      var userSrv = GetService();
      // Delegates directly to the service; the return value reports whether the service logged the
      // user off.
      return userSrv.Logoff(userId);
    }

    /*  ChangePassword(userId, oldPassword, newPassword)
     *
     *  Change the password of the user with the given id to the given new password.
     *  Note, that target user has to be logged in before changing his or her password,
     *  therefore it is not allowed to change another user's password.
     *  
     *  <UnitTestCase>
     *  <Criterion.0>
     *    <Description>
     *    (a) Read permission(s) in the user service storage must be granted.
     *    (b) Initial configuration is 'plain'.
     *    
     *    Expected result:
     *    (a) No exception is thrown.
     *    (b) No exception is thrown.
     *    (c) ChangePassword(userId, ..., notLongEnoughPassword) evaluates to False.
     *    (d) InvalidPasswordErrorMessage is the empty string.
     *    (e) InvalidPasswordErrorMessage is not the empty string.
     *    </Description>
     *  </Criterion.0>
     *  
     *  <Criterion.1>
     *    <Description>
     *    (a) Read permission(s) in the user service storage must be granted.
     *    (b) Write permission(s) in the user service storage must be granted.
     *    (c) Initial configuration is 'plain'.
     *    
     *    Expected result:
     *    (a) No exception is thrown.
     *    (b) No exception is thrown.
     *    (c) ChangePassword(notUsedUserId, ...) evaluates to False.
     *    (d) InvalidPasswordErrorMessage is the empty string.
     *    (e) InvalidPasswordErrorMessage is the empty string.
     *    </Description>
     *  </Criterion.1>
     *  
     *  <Criterion.2>
     *    <Description>
     *    (a) Read permission(s) in the user service storage must be granted.
     *    (b) Write permission(s) in the user service storage must be granted.
     *    (c) Initial configuration is 'plain'.
     *    (d) A user exists whose Id equals userId.
     *    
     *    Expected result:
     *    (a) No exception is thrown.
     *    (b) No exception is thrown.
     *    (c) ChangePassword(userId, invalidOldPassword, ...) evaluates to False.
     *    (d) InvalidPasswordErrorMessage is the empty string.
     *    (e) InvalidPasswordErrorMessage is the empty string.
     *    </Description>
     *  </Criterion.2>
     *  
     *  <Criterion.3>
     *    <Description>
     *    (a) Read permission(s) in the user service storage must be granted.
     *    (b) Write permission(s) in the user service storage must be granted.
     *    (c) Initial configuration is 'plain'.
     *    (d) A user exists whose Id equals userId.
     *    (e) Old password is specified to allow this operation to suceed.
     *    (f) Password change is allowed by the service.
     *    
     *    Expected result:
     *    (a) No exception is thrown.
     *    (b) No exception is thrown.
     *    (c) ChangePassword(userId, oldPassword, ...) evaluates to True.
     *    (d) InvalidPasswordErrorMessage is the empty string.
     *    (e) InvalidPasswordErrorMessage is the empty string.
     *    </Description>
     *  </Criterion.3>
     *  </UnitTestCase>
    */ 
    /// <summary>
    /// Change the password of the user with the given id to the given new password.
    /// Note, that target user has to be logged in before changing his or her password,
    /// therefore it is not allowed to change another user's password.
    /// </summary>
    /// <param name="userId"></param>
    /// <param name="oldPassword"></param>
    /// <param name="newPassword"></param>
    /// <returns></returns>
    public bool ChangePassword(Guid userId, string oldPassword, string newPassword)
    {
      // The service is fetched before validation, so the new-password check and the change use the
      // same instance.
      var userSrv = GetService();

      // now check if the given new password is valid ...
      if (IsValidPassword(newPassword) == false)
      {
        // new password isn't due to the requirements -> no change at all
        return false;
      }

      // ... and change the password, if possible
      var success = userSrv.ChangePassword(userId, oldPassword, newPassword);
      // Changes are saved through Update only after a successful change.
      if (success)
      {
        userSrv.Update();
      }

      // Return result of ChangePassword operation
      return success;
    }

    /// <summary>
    /// Checks whether the given password is valid concerning all constraints given by the user management service.
    /// <see cref="MinRequiredNonAlphanumericCharacters"/>
    /// <see cref="MinRequiredPasswordLength"/>
    /// </summary>
    /// <param name="password">The password which shall be checked.</param>
    public bool IsValidPassword(string password)
    {
        //  .. check for non alphanumeric characters in password string.
        int invalidCharCount = 0;
        // The message is cleared first so that a passing password leaves it empty.
        invalidPasswordErrorMessage = string.Empty;
        // A null password throws here. Length is checked before character classes, so only the
        // first failing rule is reported.
        if (password.Length < this.MinRequiredPasswordLength)
        {
            this.invalidPasswordErrorMessage = Localizer.Instance.GetStringFormat("Users_PasswordLengthError", "The password must contain at least {0} characters.", this.MinRequiredPasswordLength.ToString());
            return false;
        }

      // The characters are only counted when the policy requires at least one.
      if (this.MinRequiredNonAlphanumericCharacters > 0)
      {
        foreach (char c in password)
        {
          // Anything that is not a letter or digit counts, including spaces and punctuation.
          // Example: "ab#1 " has two.
          if (Char.IsLetterOrDigit(c) == false)
            invalidCharCount++;
        }

        if (invalidCharCount < this.MinRequiredNonAlphanumericCharacters)
        {
          this.invalidPasswordErrorMessage = Localizer.Instance.GetStringFormat("Users_PasswordNonAlphaNumericError", "The password must contain at least {0} non alphanumeric characters.", this.MinRequiredNonAlphanumericCharacters.ToString());
          return false;
        }
      }
        
        return true;
    }

    /// <summary>
    /// Creates the user.
    /// </summary>
    /// <returns>The user or <c>null</c> if the creation of a new user is disabled in the user service.</returns>
    public IUser CreateUser()
    {
      var userSrv = GetService();
      return userSrv.CreateUser();
    }

    /// <summary>
    /// Deletes a user by id depending on the deletable state of the user.
    /// </summary>
    /// <param name="userId">The user's id.</param>
    /// <returns><c>true</c> if the deletion was successful, <c>false</c> otherwise.</returns>
    public bool DeleteUser(Guid userId)
    {
      var userSrv = GetService();
      var user = userSrv.GetUser(userId);
      // The service call is skipped for users that cannot be deleted. A user id that the service
      // does not find yields null, and false is returned.
      return user != null && user.IsDeletable && userSrv.DeleteUser(userId);
    }

    /*  GetAllUsers()
     *
     *  Returns all users currently known to the user service.
     *  
     *  <UnitTestCase>
     *  <Criterion.0>
     *    <Description>
     *    (a) Read permission(s) in the user service storage must be granted.
     *    
     *    Expected result:
     *    (a) No exception is thrown.
     *    </Description>
     *  </Criterion.0>
     *  </UnitTestCase>
    */ 
    /// <summary>
    /// Returns all users currently known to the user service.
    /// </summary>
    /// <returns>A collection of all user's.</returns>
    public ICollection<IUser> GetAllUsers()
    {
      var userSrv = GetService();
      return userSrv.GetAllUsers();
    }

    /// <summary>
    /// Gets a user by user id.
    /// </summary>
    /// <param name="userId">the user id.</param>
    /// <returns>the user.</returns>
    public IUser GetUser(Guid userId)
    {
      var userSrv = GetService();
      // Lookup by Guid is the reliable one, since user names are not unique identifiers.
      return userSrv.GetUser(userId);
    }

    /// <summary>
    /// Gets a user by user name, but user name is no real identifier, so use the GUID API instead.
    /// </summary>
    /// <param name="username"></param>
    /// <returns></returns>
    public IUser GetUser(string username)
    {
      var userSrv = GetService();
      return userSrv.GetUser(username);
    }

    /// <summary>
    /// Checks whether a user has to be unlocked and does it.
    /// </summary>
    /// <param name="userId">The user whose lockout status shall be reseted, if he/she is locked already.</param>
    /// <returns>
    /// True if the given user already is locked out and the unlock was successfull.
    /// False if the user is not locked out or the unlock was not successfull.
    /// </returns>
    public bool UnlockUser(Guid userId)
    {
      var userSrv = GetService();
      return userSrv.UnlockUser(userId);
    }

    /// <summary>
    /// Updates this instance.
    /// </summary>
    public void Update()
    {
      var userSrv = GetService();
      // Saves pending changes through the service; ChangePassword calls this by itself on success.
      userSrv.Update();
    }

  /// <summary>
  /// Validates a user by id and his/her password.
  /// </summary>
  /// <param name="userId">user id</param>
  /// <param name="password">user password</param>
  /// <returns><c>true</c> if user and password indicates a valid login, <c>false</c> otherwise.</returns>
  public bool ValidateUser(Guid userId, string password)
  {
    // Checks credentials through the service only; the local password rules are not applied here.
    var userSrv = GetService();
    return userSrv.ValidateUser(userId, password);
  }

    #endregion
  }

}
