/*
 * Signs in through the Login screen of a new MainWindow on a fresh data folder, then checks the
 * screen shown next, the user saved in the configuration file, or the warning given on refusal.
 * SignIn raises the button's Click event directly and runs queued UI jobs so the outcome is in
 * place before asserting. The About test reaches the application's native menu and fires its About
 * item.
 */
using System.Configuration;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Controls.Platform;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Xunit;

namespace ZalraFen.Tests;

public class SignInTests
{
    private static (MainWindow, Login.Login) SignIn(string email, string password)
    {
        TestApp.FreshDataFolder();
        var window = new MainWindow();
        window.Show();
        var login = Assert.IsType<Login.Login>(window.ContentArea.Content);
        login.username.Text = email;
        login.password.Text = password;
        login.signInButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Avalonia.Threading.Dispatcher.UIThread.RunJobs();
        return (window, login);
    }

    [AvaloniaFact]
    public void RightPasswordSavesTheUserAndOpensTheAddScreen()
    {
        var (window, _) = SignIn("trade@example.com", "framing123");

        Assert.IsType<ProductAdd.ProductAdder>(window.ContentArea.Content);
        // The trade account is user 7, and its postcode is saved along with it.
        Assert.Equal(7, Variables.UserId);
        var saved = ConfigurationManager.OpenExeConfiguration(Variables.configFile).AppSettings.Settings;
        Assert.Equal("trade@example.com", saved["userEmail"].Value);
        Assert.Equal("7", saved["userId"].Value);
        Assert.Equal("4006", saved["shippingAddressPostcode"].Value);
        // The saved password matches the one in memory but differs from the typed text, so it is
        // not stored as typed.
        Assert.Equal(Variables.UserPassword, saved["userPassword"].Value);
        Assert.NotEqual("framing123", saved["userPassword"].Value);
    }

    [AvaloniaTheory]
    [InlineData("trade@example.com", "wrong-password", "Your email or password is incorrect")]
    [InlineData("nobody@example.com", "framing123", "Your email or password is incorrect")]
    [InlineData("trade@example.com", "", "Please fill both fields in.")]
    [InlineData("", "framing123", "Please fill both fields in.")]
    public void RefusedSignInWarnsAndStaysOnTheSignInScreen(string email, string password, string warning)
    {
        var (window, login) = SignIn(email, password);

        Assert.Same(login, window.ContentArea.Content);
        Assert.Contains(warning, login.GetLogicalDescendantsText());
        // A refused sign-in leaves the saved email empty.
        Assert.Equal("", ConfigurationManager.OpenExeConfiguration(Variables.configFile).AppSettings.Settings["userEmail"].Value);
    }

    [AvaloniaFact]
    public void AboutMenuItemShowsTheVersionAndCloseHidesIt()
    {
        TestApp.FreshDataFolder();
        var window = new MainWindow();
        window.Show();
        // Single throws unless exactly one menu item's header starts with "About".
        var about = NativeMenu.GetMenu(Avalonia.Application.Current).Items.OfType<NativeMenuItem>().Single(i => i.Header.StartsWith("About"));

        ((INativeMenuItemExporterEventsImplBridge)about).RaiseClicked();

        Assert.True(window.AboutPopupBorder.IsVisible);
        Assert.Equal("DraleLio 1.0.0.0", window.aboutPopup.LogoText.Content);
        window.aboutPopup.GetLogicalDescendantsOf<Button>().Single(b => (string)b.Content == "Close").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Assert.False(window.AboutPopupBorder.IsVisible);
    }
}
