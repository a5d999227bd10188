using System;
using System.IO;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Security
{
    /// <summary>
    /// The application's user management: where its users and groups are stored (beside the
    /// workgroup data), whether it is in use, the folder of the user who works now and the name
    /// of the user who logged in last.
    /// </summary>
    public sealed class UserManagement
    {
        private const string UsersFileName = "Users.xml";
        private const string UserFoldersName = "Users";
        private const string DefaultUserName = "Default";
        private const string LastLoggedInUserFileName = "LastLoggedInUser.txt";

        private static readonly Lazy<UserManagement> lazy = new Lazy<UserManagement>(() => new UserManagement());

        private UserManagement()
        {
        }

        /// <summary>
        /// Gets the user management singleton.
        /// </summary>
        public static UserManagement Instance
        {
            get { return lazy.Value; }
        }

        /// <summary>
        /// Gets the folder of the users and groups files: the workgroup data folder of the program
        /// (all users of the machine share it). It is built from the program name, not from
        /// <see cref="ApplicationEnvironment"/>'s folders, which themselves ask whether user
        /// management is enabled.
        /// </summary>
        public string DataFolder
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    ApplicationEnvironment.CompanyName, ApplicationEnvironment.ProgramName);
            }
        }

        /// <summary>
        /// Gets whether user management is in use: it is once its users have been set up (the
        /// users file exists).
        /// </summary>
        public bool IsEnabled
        {
            get { return File.Exists(Path.Combine(DataFolder, UsersFileName)); }
        }

        /// <summary>
        /// Gets the users.
        /// </summary>
        public Users Users
        {
            get { return Users.Instance; }
        }

        /// <summary>
        /// Gets the data folder of the logged-in user, or of the default user while nobody is
        /// logged in.
        /// </summary>
        public string DefaultUserPath
        {
            get
            {
                IUser user = IsEnabled ? Users.GetLoggedInUser() : null;
                string name = user != null && !string.IsNullOrEmpty(user.Name) ? user.Name : DefaultUserName;
                return Path.Combine(DataFolder, UserFoldersName, name);
            }
        }

        /// <summary>
        /// Gets or sets the name of the user who logged in last (kept in the data folder). Setting
        /// it tells the environment that the login changed, so that the user folders follow.
        /// </summary>
        public string LastLoggedInUser
        {
            get
            {
                string fileName = Path.Combine(DataFolder, LastLoggedInUserFileName);
                return File.Exists(fileName) ? File.ReadAllText(fileName).Trim() : null;
            }
            set
            {
                Directory.CreateDirectory(DataFolder);
                File.WriteAllText(Path.Combine(DataFolder, LastLoggedInUserFileName), value ?? string.Empty);
                ApplicationServiceProvider.Instance?.GetService<IEnvironmentService>()?.NotifyUserLoginChange();
            }
        }

        /// <summary>
        /// Maps a legacy numeric user or group id to a Guid: the number fills the first eight
        /// bytes and the last byte tells groups from users, so the same number gives different
        /// Guids for a user and a group.
        /// </summary>
        public static Guid LongIdToGuid(long id, bool isGroupPrincipal)
        {
            byte[] bytes = new byte[16];
            BitConverter.GetBytes(id).CopyTo(bytes, 0);
            bytes[15] = isGroupPrincipal ? (byte)1 : (byte)0;
            return new Guid(bytes);
        }
    }
}
