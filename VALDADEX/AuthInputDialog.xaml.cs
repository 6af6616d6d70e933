/*
 * Dialog that collects a user id and a password, titled for proxy authentication when isProxy is
 * true. OK is enabled only while both fields are non-empty. Closing by OK or Enter sets
 * WindowResult true, while any other button or Escape sets it false. SetUrl can show the target
 * URL and enlarges the window to fit it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VALDADEX
{
    public partial class AuthInputDialog : WindowBase
    {
        public string Password
        {
            get { return pwdPwd.Password; }
            set { pwdPwd.Password = value; }
        }

        public string UserId
        {
            get { return txtUser.Text; }
            set { txtUser.Text = value; }
        }

        public bool IsForceCancel { get; set; }

        public AuthInputDialog(bool isProxy = false)
        {
            InitializeComponent();
            // Both fields start empty, so OK stays off until the change handlers see text in each.
            btnOk.IsEnabled = false;
            IsForceCancel = false;
            if (isProxy)
            {
                Title = Properties.Resources.dlgProxyAuthInput;
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            // Only a sender whose name matches btnOk counts as acceptance; any other button, or a
            // sender that is not a Button, closes with false.
            if (btn != null && btn.Name == btnOk.Name)
            {
                WindowResult = true;
                Close();
            }
            else
            {
                WindowResult = false;
                Close();
            }
        }

        private void txtUser_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The same test runs from both change handlers, since either field can empty the
            // other's condition.
            btnOk.IsEnabled = txtUser.Text.Length > 0 && pwdPwd.Password.Length > 0;
        }

        private void pwdPwd_PasswordChanged(object sender, RoutedEventArgs e)
        {
            btnOk.IsEnabled = txtUser.Text.Length > 0 && pwdPwd.Password.Length > 0;
        }

        private void WindowBase_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                WindowResult = false;
                Close();
            }
            else if (btnOk.IsEnabled && e.Key == Key.Return)
            {
                // Enter accepts only while OK is enabled, so it cannot submit an empty field.
                WindowResult = true;
                Close();
            }
        }


        public void SetUrl(string url)
        {
            this.txtUrl.Text = url;
            this.txtUrl.ToolTip = url;
            this.lblUrl.Visibility = Visibility.Visible;
            this.txtUrl.Visibility = Visibility.Visible;

            // Extra room for the URL row made visible above.
            this.Height += 40;
            this.Width += 100;
        }
    }
}
