/*
 * Starts the desktop app: it shows a splash window for one second, then compares this assembly's
 * version with the newest release returned by a version lookup. When this build is older, it
 * offers to download and launch an installer, then exits. If the build is current or the lookup
 * returns null, a MainWindow bound to a new ProductAdder replaces the splash. The About handler
 * only reveals a popup border on the shared main window.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using MsBox.Avalonia;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;
using MsBox.Avalonia.Models;
using static System.Runtime.InteropServices.RuntimeInformation;
using Path = System.IO.Path;

namespace ZalraFen;

public partial class App : Application
{
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    /// <summary>
    /// The base initialization runs only after every awaited step finishes. On a non-desktop
    /// lifetime it runs at once, and no windows are created.
    /// </summary>
    public override async void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            // Splash screen version
            var spl = new SplashWindow();
            // The splash is registered as the main window so the desktop lifetime has a window
            // while the update check runs.
            desktop.MainWindow = spl;
            spl.Show();
            await Task.Delay(TimeSpan.FromSeconds(1));

            var isWindows = IsOSPlatform(OSPlatform.Windows);
            
            var isMacOS = IsOSPlatform(OSPlatform.OSX);

            //Update check
            var curVer = Functions.getVersion(isWindows);
            var thisVer = Assembly.GetExecutingAssembly().GetName().Version;
            if (curVer != null && (thisVer.Major < curVer.current_major || (thisVer.Major == curVer.current_major && thisVer.Minor < curVer.current_minor) || (thisVer.Major == curVer.current_major && thisVer.Minor == curVer.current_minor && thisVer.Build < curVer.current_build) || (thisVer.Major == curVer.current_major && thisVer.Minor == curVer.current_minor && thisVer.Build == curVer.current_build && thisVer.Revision < curVer.current_revision)))
            {
                var result = await MessageBoxManager.GetMessageBoxCustom(
                    new MessageBoxCustomParams
                    {
                        ButtonDefinitions = new List<ButtonDefinition>
                        {
                            new ButtonDefinition { Name = "Update" },
                            new ButtonDefinition { Name = "Exit" }
                        },
                        ContentTitle = "Alert",
                        ContentMessage =
                            $"There is a new version ({curVer.current_major}.{curVer.current_minor}.{curVer.current_build}.{curVer.current_revision}) available, would you like to update now?",
                        Icon = Icon.Warning,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                        CanResize = false,
                        MaxWidth = 500,
                        MaxHeight = 800,
                        SizeToContent = SizeToContent.WidthAndHeight,
                        ShowInCenter = true,
                        Topmost = true
                    }).ShowAsync();

                // Any result other than "Exit", including closing the box without pressing a
                // button, takes the update path.
                if (result == "Exit")
                {
                    Environment.Exit(0);
                }
                else
                {
                    // If neither OS flag is set, as on Linux, the address stays empty.
                    var url = "";
                    if (isWindows)
                    {
                        url = "https://downloads.example/appConn3/downloadPP.php?os=Windows";
                    }

                    if (isMacOS)
                    {
                        url = "https://downloads.example/appConn3/downloadPP.php?os=MacOS";
                    }

                    var filePath = "";
                    // No installer for this system, an error status, no file name or no network: the
                    // user is told the update could not be downloaded, and the program still exits.
                    try
                    {
                        using (var dwdCli = new HttpClient()) //Get HTTP client
                        {
                            var dwdResp = new HttpResponseMessage(); //Get response for the http client
                            // .Result blocks until the request completes; a failure surfaces as an
                            // exception, which the catch below reports.
                            dwdResp = dwdCli.GetAsync(Functions.ServerUrl(url)).Result.EnsureSuccessStatusCode(); //Get a result and see if it can connect.
                            using (var dwdCont = dwdResp.Content.ReadAsStream())
                            {
                                // GetFileName drops any directory part of the name the server
                                // sends, so the file lands directly in the temp folder and
                                // overwrites any file with the same name.
                                filePath = Path.Combine(Path.GetTempPath(), Path.GetFileName(dwdResp.Content.Headers.ContentDisposition.FileName));
                                using (var fileStream = new FileStream(filePath, FileMode.Create))
                                {
                                    dwdCont.CopyTo(fileStream);
                                }
                            }
                        }

                        // Shell execution lets the system open the downloaded file with its
                        // registered handler, so the download need not be a directly runnable
                        // program.
                        new System.Diagnostics.Process()
                        {
                            StartInfo = new System.Diagnostics.ProcessStartInfo()
                            {
                                WorkingDirectory = Path.GetTempPath(),
                                UseShellExecute = true,
                                FileName = filePath
                            }
                        }.Start();
                    }
                    catch (Exception ex)
                    {
                        await MessageBoxManager.GetMessageBoxStandard("Alert", "The update could not be downloaded: " + ex.Message, ButtonEnum.Ok, Icon.Warning).ShowAsync();
                    }

                    // Exiting leaves any launched installer running on its own; on this path the
                    // main window is never built.
                    Environment.Exit(0);
                }
            }

            //First window to appear if program is up to date.
            var mWin = new MainWindow()
            {
                DataContext = new ProductAdd.ProductAdder()
            };
            // The new window becomes the main window and is shown before the splash closes, so at
            // least one window stays open throughout the swap.
            desktop.MainWindow = mWin;
            mWin.Show();
            spl.Close();
        }

        base.OnFrameworkInitializationCompleted();
    }

    /// <summary>
    /// This only sets the border visible; nothing here hides it again.
    /// </summary>
    private void About_OnClick(object? sender, EventArgs e)
    {
        // Changing the visibility of the about page when clicked.
        Variables.MainWindow.AboutPopupBorder.IsVisible = true;
    }
}
