using Avalonia.Controls;

namespace ZalraFen;

/// <summary>
/// The window shown while the version check runs at start.
/// </summary>
public partial class SplashWindow : Window
{
    public SplashWindow()
    {
        InitializeComponent();
    }
}
