/*
 * Avalonia sign-in view whose button checks both fields, warns when one is blank, and otherwise
 * passes the credentials to Functions.login.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace ZalraFen.Login;

public partial class Login : UserControl
{
    public Login()
    {
        InitializeComponent();
    }

    private void SignInButton_OnClick(object sender, RoutedEventArgs e)
    {
        // Null or empty text stops here, but whitespace-only input still passes.
        if (string.IsNullOrEmpty(username.Text) || string.IsNullOrEmpty(password.Text))
        {
            Functions.showAlertWarning("Please fill both fields in.", this);
            return;
        }
        
        Functions.login(username.Text, password.Text);
    }
}
