using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Media;

namespace ZalraFen.ProductAdd;

public class CanvasItemView : UserControl
{
    public CanvasItemView()
    {
        InitializeComponent();
    }

    #pragma warning disable CS8618
    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.1.0")]
    internal global::Avalonia.Controls.Border ItemBorder;

    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.1.0")]
    [ExcludeFromCodeCoverage]
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml) {
        global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
        }
#nullable disable
        var nameScope = this.FindNameScope();
        ItemBorder = nameScope?.Find<global::Avalonia.Controls.Border>("ItemBorder");
    }
}
