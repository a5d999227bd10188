/*
 * Signs a user in from the list of known accounts. The first account is preselected, and then
 * replaced by the last logged-in user if that name is stored and still resolves. A successful
 * login stores the logged-in user's name for next time and returns true. A failed attempt clears
 * the password and shows an error, which is hidden again when the box regains focus. A
 * change-password window can be opened modally on top, with the same account preselected.
 */
using System.Windows;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.CoreControls.Themes;
using Zenlelio.Micro.Security;

namespace Zenlelio.Micro.Windows
{
  public partial class UserLoginDialog : System.Windows.Window
  {
    #region Constructors

    public UserLoginDialog()
    {
      this.InitializeComponent();

      // Select system admin by default
      this.usernames.SelectedIndex = 0;

      // If not a first time login, select the last logged in user
      if (!string.IsNullOrEmpty(UserManagement.Instance.LastLoggedInUser))
      {
        // Looked up by the stored name; if the name is unknown, the first account stays selected.
        var lastLoggedInUser = Zenlelio.Micro.Security.Users.Instance.GetUser(UserManagement.Instance.LastLoggedInUser);
        if (lastLoggedInUser != null)
        {
          this.usernames.SelectedItem = lastLoggedInUser;
        }
      }

      this.passwordbox.Focus();
    }

    #endregion Constructors

    #region Public Properties

    public System.Collections.Generic.ICollection<IUser> Users
    {
      get
      {
        return UserManagement.Instance.Users.GetAllUsers();
      }
    }

    #endregion Public Properties

    #region Private Methods

    private void Passwordbox_GotFocus(object sender, RoutedEventArgs e)
    {
      this.passwordbox.Clear();
      if (this.InvalidPasswordText.Visibility == Visibility.Visible)
      {
        // Set to Hidden rather than Collapsed, so the space the message took after a failure stays
        // reserved.
        this.InvalidPasswordText.Visibility = Visibility.Hidden;
      }
    }

    private void LoginButton_Click(object sender, RoutedEventArgs e)
    {
      var selectedUser = this.usernames.SelectedItem as IUser;

      if (selectedUser != null)
      {
        var loggedIn = UserManagement.Instance.Users.Login(selectedUser.Id, this.passwordbox.Password);
        if (!loggedIn)
        {
          this.passwordbox.Clear();
          this.InvalidPasswordText.Visibility = Visibility.Visible;
        }
        else
        {
          var user = UserManagement.Instance.Users.GetLoggedInUser();
          UserManagement.Instance.LastLoggedInUser = user.Name;
          this.DialogResult = true;
          this.Close();
        }
      }
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
      this.DialogResult = false;
      this.Close();
    }

    private void ChangePasswordButton_Click(object sender, RoutedEventArgs e)
    {
      var win = new ChangePasswordWindow();
      this.passwordbox.Clear();

      // The theme resources are merged first so TryFindResource can find WindowStyle in them. If
      // no Style is found, the cast yields null.
      win.Resources.MergedDictionaries.Add(new ZenTheme().Resources);
      win.Style = win.TryFindResource("WindowStyle") as Style;
      win.PreselectUser(this.usernames.SelectedItem as IUser);

      win.ShowDialog();
      this.BringIntoView();
    }

    private void Usernames_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
      this.passwordbox.Focus();
    }
    #endregion Private Methods
  }
}
