/*
 * Checks start-up: what a new MainWindow shows for a fresh or signed-in data folder, and the full
 * start run by calling OnFrameworkInitializationCompleted under a desktop lifetime, from splash
 * window to main window. Server replies are varied by pointing Functions.ServerSetting at a
 * one-shot HttpListener or at a free port with nothing listening, and each such test restores
 * TestApp.Server in finally. WaitFor polls for the asynchronous start, and TextOf supplies the
 * text and control lookups the other test files use as well.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using Xunit;

namespace ZalraFen.Tests;

public class StartTests
{
    [AvaloniaFact]
    public void FreshDataFolderOpensTheSignInScreen()
    {
        TestApp.FreshDataFolder();

        var window = new MainWindow();

        Assert.IsType<Login.Login>(window.ContentArea.Content);
        // A fresh data folder gets an app.config under local application data.
        Assert.True(File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DraleLio", "app.config")));
    }

    [AvaloniaFact]
    public void StoredSignedInUserOpensTheAddScreen()
    {
        AddTests.SignedIn();

        Assert.Equal(7, Variables.UserId);
        // A stored sign-in loads at least two mouldings, with data on the second, and the price
        // table.
        Assert.True(Variables.MouldingList.Length >= 2);
        Assert.NotNull(Variables.MouldingList[1].mouldingData);
        Assert.NotNull(Variables.allPrices);
    }

    [AvaloniaFact]
    public async Task CurrentVersionGoesOnToTheMainWindow()
    {
        TestApp.FreshDataFolder();
        var desktop = TestApp.DesktopLifetime();

        Application.Current.OnFrameworkInitializationCompleted();
        // The splash is the main window first and must be hidden once MainWindow replaces it.
        var splash = Assert.IsType<SplashWindow>(desktop.MainWindow);
        await WaitFor(() => desktop.MainWindow is MainWindow);

        Assert.IsType<Login.Login>(((MainWindow)desktop.MainWindow).ContentArea.Content);
        Assert.False(splash.IsVisible);
    }

    [AvaloniaFact]
    public async Task NewerVersionOnTheServerOffersAnUpdate()
    {
        TestApp.FreshDataFolder();
        var desktop = TestApp.DesktopLifetime();
        var opened = new System.Collections.Generic.List<Window>();
        Window.WindowOpenedEvent.AddClassHandler<Window>((w, _) => opened.Add(w));
        using var server = new HttpListener();
        var address = "http://127.0.0.1:" + FreePort() + "/";
        server.Prefixes.Add(address);
        server.Start();
        _ = Task.Run(() =>
        {
            var context = server.GetContext();
            var reply = System.Text.Encoding.UTF8.GetBytes("[{\"current_major\":1,\"current_minor\":2,\"current_revision\":0,\"current_build\":0}]");
            context.Response.OutputStream.Write(reply);
            context.Response.Close();
        });
        Environment.SetEnvironmentVariable(Functions.ServerSetting, address);
        try
        {
            Application.Current.OnFrameworkInitializationCompleted();
            await WaitFor(() => opened.Any(w => w is not SplashWindow));
        }
        finally
        {
            Environment.SetEnvironmentVariable(Functions.ServerSetting, TestApp.Server);
        }

        var box = opened.Single(w => w is not SplashWindow);
        Assert.Contains("There is a new version (1.2.0.0) available", string.Join(" ", box.GetLogicalDescendantsText()));
        // While the offer is open the splash stays the main window.
        Assert.IsType<SplashWindow>(desktop.MainWindow);

        // This system has no installer to download: the user is told so (the program exits once it is read).
        var update = box.GetVisualDescendants().OfType<Button>().Single(b => b.Content as string == "Update");
        update.Command.Execute(update.CommandParameter);
        await WaitFor(() => opened.Any(w => w.GetLogicalDescendantsText().Any(t => t.StartsWith("The update could not be downloaded"))));
    }

    [AvaloniaFact]
    public async Task ServerDownAtStartWarnsAndOpensNoScreen()
    {
        TestApp.FreshDataFolder();
        var desktop = TestApp.DesktopLifetime();
        // A port just found free has nothing listening, so every server call is refused.
        Environment.SetEnvironmentVariable(Functions.ServerSetting, "http://127.0.0.1:" + FreePort());
        try
        {
            Application.Current.OnFrameworkInitializationCompleted();
            await WaitFor(() => desktop.MainWindow is MainWindow);
        }
        finally
        {
            Environment.SetEnvironmentVariable(Functions.ServerSetting, TestApp.Server);
        }

        var window = (MainWindow)desktop.MainWindow;
        Assert.Contains(window.GetLogicalDescendantsText(), t => t.StartsWith("Could not load the mouldings and prices from the server."));
        // The warning is shown and no Login screen is opened.
        Assert.Empty(window.GetLogicalDescendantsOf<Login.Login>());
    }

    /// <summary>
    /// Binding port 0 lets the system pick an unused port; the listener is stopped so the caller
    /// can bind it.
    /// </summary>
    internal static int FreePort()
    {
        var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static async Task WaitFor(Func<bool> condition)
    {
        // Up to 100 checks 100 ms apart, about ten seconds, then one last check that fails the
        // test through the assert.
        for (var i = 0; i < 100 && !condition(); i++) await Task.Delay(100);
        Assert.True(condition());
    }
}

internal static class TextOf
{
    public static T[] GetLogicalDescendantsOf<T>(this Control control) =>
        Avalonia.LogicalTree.LogicalExtensions.GetLogicalDescendants(control).OfType<T>().ToArray();

    /// <summary>
    /// Collects the text of TextBlocks and TextBoxes among the control's logical descendants and
    /// every visual descendant of its top level, so text elsewhere in the same window is found too;
    /// the same text can appear twice, which Contains and Any tolerate.
    /// </summary>
    public static string[] GetLogicalDescendantsText(this Control control) =>
        Avalonia.LogicalTree.LogicalExtensions.GetLogicalDescendants(control).Cast<object>()
            .Concat(Avalonia.VisualTree.VisualExtensions.GetVisualDescendants(TopLevel.GetTopLevel(control) ?? control))
            .Select(c => c is TextBlock t ? t.Text : c is TextBox b ? b.Text : null).Where(t => t != null).ToArray();
}
