namespace ZalraFen.ProductAdd;

using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using System;
using System.ComponentModel;

public partial class ProductAdder : UserControl
{
    /// <summary>
    /// Items panel used by the list boxes, laying their items out horizontally and wrapping them
    /// </summary>
    private static readonly ITemplate<Panel?> WrapItemsPanel = new FuncTemplate<Panel?>(CreateWrapItemsPanel);

    /// <summary>
    /// Create the horizontally wrapping panel that holds the list box items
    /// </summary>
    /// <returns>A new wrap panel with horizontal orientation</returns>
    private static Panel? CreateWrapItemsPanel()
    {
        // The template calls this factory each time it builds, so every list box gets its own
        // panel instance rather than sharing one.
        return new WrapPanel { Orientation = Orientation.Horizontal };
    }
}


/// <summary>
/// This is a class to hold the item data for the list boxes. It is used to
/// show the graphical item as well as a main and sub text for that item.
/// </summary>
public class Items : INotifyPropertyChanged
{
    private string _mainText;
    /// <summary>
    /// This holds whatever object the item represents. Callers must cast it back to the type they
    /// stored.
    /// </summary>
    public object TheData;

    /// <summary>
    /// Create a new Items class to hold the item data for the list boxes
    /// </summary>
    /// <param name="data">The item data to encapsulate</param>
    /// <param name="main">The main text to display under the item</param>
    /// <param name="sub">The subtext to display under the main text</param>
    /// <param name="w">Known width of the item if available</param>
    /// <param name="h">Known height of the item if available</param>
    public Items(object data, string main, string sub, Double w = 94, Double h = 94)
    {
        // Sizes are fitted into a 94 square. If either dimension is zero or negative, Width and
        // Height stay 0 and the margin keeps its default.
        if (w > 0 && h > 0)
        {
            // The wider side becomes 94 and the other is scaled to keep the aspect ratio. Square
            // items fall to the else branch and come out 94 by 94.
            if (w > h)
            {
                Width = 94;
                // For example, w=200 and h=100 gives Height = 100/200*94 = 47.
                Height = h / w * Width;
                // This top margin centres a landscape image vertically in the 94 square. For the
                // 200 by 100 example it is (94-47)/2 = 23.5.
                Margin = new(0, (94 - Height) / 2, 0, 0);
            }
            else
            {
                Height = 94;
                // For example, w=100 and h=200 gives Width = 47. Portrait images get no margin, so
                // they are not centred horizontally by this.
                Width = (w / h) * Height;
                Margin = new(0, 0, 0, 0);
            }
        }
        // The placeholder size is fixed at 36 by 36, whatever the item's own size.
        PlaceholderWidth = 36;
        PlaceholderHeight = 36;
        TheData = data;
        MainText = main;
        SubText = sub;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged(string name)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    /// <summary>
    /// The main text to display
    /// </summary>
    public string MainText
    {

        get { return _mainText; }
        set { _mainText = value; OnPropertyChanged(nameof(MainText)); }
    }

    /// <summary>
    /// The width of the image to be shown
    /// </summary>
    public Double Width { get; set; }

    /// <summary>
    /// The height of the image to be shown
    /// </summary>
    public Double Height { get; set; }

    /// <summary>
    /// Margin to use to center image if needed
    /// </summary>
    public Thickness Margin { get; set; }

    /// <summary>
    /// The subtext to display
    /// </summary>
    public string SubText { get; set; }

    /// <summary>
    /// The placeholder width if needed. Placeholders are used on images that haven't been loaded yet
    /// </summary>
    public Double PlaceholderWidth { get; set; }

    /// <summary>
    /// The placeholder height if needed. Placeholders are used on images that haven't been loaded yet
    /// </summary>
    public Double PlaceholderHeight { get; set; }
}
