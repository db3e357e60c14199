using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.VisualTree;

namespace ZalraFen.ProductAdd;

public partial class ProductAdder : UserControl
{
}
