using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(ZalraFen.Tests.TestApp))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZalraFen.Tests;

/// <summary>
/// Runs the program's own App headless (Skia drawing) and, once for the whole run, starts the
/// stand-in server of stubs/ in this process on a free loopback port, pointing the program at it
/// through its server setting.
/// </summary>
public static class TestApp
{
    public static string Server;
    public static string StubState;
    /// <summary>
    /// Gives the test's application a desktop lifetime, as Program.Main does; the headless session
    /// has set up the application already, so the lifetime goes in through its field.
    /// </summary>
    public static ClassicDesktopStyleApplicationLifetime DesktopLifetime()
    {
        var desktop = new ClassicDesktopStyleApplicationLifetime();
        typeof(Application).GetField("_applicationLifetime", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .SetValue(Application.Current, desktop);
        return desktop;
    }

    public static AppBuilder BuildAvaloniaApp()
    {
        StartStub();
        FreshDataFolder();
        return AppBuilder.Configure<App>()
            .UseSkia()
            .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false })
            .WithInterFont();
    }

    private static void StartStub()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Server = "http://127.0.0.1:" + port;
        StubState = Directory.CreateTempSubdirectory("stub-state").FullName;
        Environment.SetEnvironmentVariable("STUB_STATE", StubState);
        Environment.SetEnvironmentVariable(Functions.ServerSetting, Server);
        var entry = typeof(Stubs.StubMarker).Assembly.EntryPoint;
        new Thread(() => entry.Invoke(null, new object[] { new[] { "--urls", Server } })) { IsBackground = true }.Start();
        using var client = new System.Net.Http.HttpClient();
        for (var i = 0; i < 100; i++)
        {
            try { client.PostAsync(Server + "/appConn3/getVersionPC.php", null).Result.EnsureSuccessStatusCode(); return; }
            catch (Exception) { Thread.Sleep(100); }
        }
        throw new InvalidOperationException("the stand-in server did not start");
    }

    /// <summary>
    /// Points the program's local data folder at a new empty folder and forgets what an earlier
    /// test left in the program's static state.
    /// </summary>
    public static void FreshDataFolder()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("data").FullName);
        Variables.UserId = -1;
        Variables.UserEmail = "";
        Variables.onlineOrderId = -1;
        Variables.CanvasList.Clear();
        Variables.FrameList.Clear();
        Variables.GlasslessList.Clear();
        Variables.MultiList.Clear();
        Variables.MountList.Clear();
    }
}
