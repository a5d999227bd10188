/*
 * Lets a user pick an account and replace its password after proving the old one. The change
 * button runs three checks in order: the old password is valid, the new one meets the user store's
 * rules, and both new entries match. It stops at the first check that fails and shows a message.
 * Focusing a password box empties it, and typing in one or switching user clears the message, so
 * stale input and errors do not carry over between attempts.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Security;

namespace Zenlelio.Micro.Windows
{
  [Window("ChangePasswordWindow", true)]
  public partial class ChangePasswordWindow : Window
  {
    #region Constructors

    public ChangePasswordWindow()
    {
      this.InitializeComponent();
      this.errorMessage.Content = string.Empty;

      this.passwordbox.Focus();
    }

    #endregion Constructors

    #region Public Properties

    /// <summary>
    /// Read from the user store on every access; the combo box binds to it by element name.
    /// </summary>
    public System.Collections.Generic.ICollection<IUser> Users
    {
      get
      {
        return UserManagement.Instance.Users.GetAllUsers();
      }
    }

    #endregion Public Properties

    #region Public Methods

    /// <summary>
    /// Applies only while nothing is selected yet. If the user is not in the list, IndexOf returns
    /// -1 and the selection is left unchanged.
    /// </summary>
    public void PreselectUser(IUser user)
    {
      if (user != null && this.usernames.SelectedIndex == -1)
      {
        int index = this.usernames.Items.IndexOf(user);
        if (index > -1)
        {
          this.usernames.SelectedIndex = index;
        }
      }
    }

    #endregion Public Methods

    #region Private Methods

    private void Passwordbox_GotFocus(object sender, RoutedEventArgs e)
    {
      this.passwordbox.Clear();
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
      this.DialogResult = true;
      this.Close();
    }

    private void ChangePasswordButton_Click(object sender, RoutedEventArgs e)
    {
      string oldPassword = this.passwordbox.Password;
      string newPassword = this.newPasswordbox.Password;
      var user = this.usernames.SelectedItem as IUser;

      if (user != null)
      {
        // Is oldPassword valid?
        if (!UserManagement.Instance.Users.ValidateUser(user.Id, oldPassword))
        {
          this.errorMessage.Content = Localizer.Instance.GetString("UserLoginDialog_InvalidPasswordMessage", "Wrong password. Please try again!");
          return;
        }

        // Is new password compliant with security rules?
        if (!UserManagement.Instance.Users.IsValidPassword(newPassword))
        {
          this.errorMessage.Content = UserManagement.Instance.Users.InvalidPasswordErrorMessage;
          return;
        }

        // Are the new passwords identical?
        if (string.Compare(newPassword, this.newPasswordbox2.Password, StringComparison.CurrentCulture) != 0)
        {
          this.errorMessage.Content = Localizer.Instance.GetString("ChangePasswordWindow_PasswordsNotIdenticalMessage", "Passwords are not identical. Please try again!");
          return;
        }

        // Change the password
        if (user != null)
        {
          UserManagement.Instance.Users.ChangePassword(user.Id, oldPassword, newPassword);
        }

        // On success the window stays open with a confirmation, and all three boxes are emptied
        // for a further change.
        this.errorMessage.Content = Localizer.Instance.GetString("ChangePasswordWindow_PasswordChangedMessage", "The password was changed successfully!");
        this.passwordbox.Clear();
        this.newPasswordbox.Clear();
        this.newPasswordbox2.Clear();
      }
    }

    private void NewPasswordbox_GotFocus(object sender, RoutedEventArgs e)
    {
      // Focusing the first new-password box also empties the repeat box, so the confirmation must
      // always be retyped after the new password.
      this.newPasswordbox.Password = string.Empty;
      this.newPasswordbox2.Password = string.Empty;
    }

    private void NewPasswordbox2_GotFocus(object sender, RoutedEventArgs e)
    {
      this.newPasswordbox2.Password = string.Empty;
    }

    private void Usernames_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      this.passwordbox.Focus();
      this.newPasswordbox.Clear();
      this.newPasswordbox2.Clear();
      this.errorMessage.Content = string.Empty;
    }

    private void Passwordbox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
      this.errorMessage.Content = string.Empty;
    }

    #endregion Private Methods
  }
}
