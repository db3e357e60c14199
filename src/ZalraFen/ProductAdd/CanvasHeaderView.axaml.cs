/*
 * Avalonia user control whose constructor only loads its XAML-defined content.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace ZalraFen.ProductAdd;

public partial class CanvasHeaderView : UserControl
{
    public CanvasHeaderView()
    {
        // Named child controls exist only after this call.
        InitializeComponent();
    }
}
