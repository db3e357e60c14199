using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Media;

namespace ZalraFen.ProductAdd;

public partial class CanvasItemView : UserControl
{
    public CanvasItemView()
    {
        InitializeComponent();
    }
}
