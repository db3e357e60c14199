/*
 * Fills the about panel's logo label with the assembly version, opens a web page in the default
 * browser, and closes the panel by hiding a border on the main window.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using System.Diagnostics;
using Avalonia.Markup.Xaml;
using System.Reflection;

namespace ZalraFen;

public partial class AboutPopup : UserControl
{
    public AboutPopup()
	{
		InitializeComponent();
		// Replaces the static "DraleLio" label from the markup with the assembly version appended.
		LogoText.Content = "DraleLio " + Assembly.GetExecutingAssembly().GetName().Version;
    }
	
	private void WebsiteButton_OnClick(object? sender, RoutedEventArgs e) {
		// UseShellExecute hands the address to the operating system's default handler; without it,
		// .NET Core would try to start the address as an executable.
		Process.Start(
			new ProcessStartInfo("https://www.vendor-site.example") {
				UseShellExecute = true,
			});
	}
	
	private void CloseButton_OnClick(object? sender, RoutedEventArgs e)
	{
		// The panel is hidden rather than removed, so showing it again only needs this flag set
		// back to true.
		Variables.MainWindow.AboutPopupBorder.IsVisible = false;
	}
}
