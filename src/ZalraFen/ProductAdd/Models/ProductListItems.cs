namespace ZalraFen.ProductAdd.Models;

using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Layout;
using Avalonia.Media;
using static Functions;

///
/// These are the main product list classes. They allow list boxes to show different lists based on their config
///

/// <summary>
/// The base of every entry in the product list boxes
/// </summary>
public class ProductListItem
{
    /// <summary>
    /// The main text to place on the canvas items
    /// </summary>
    public string MainText { get; set; }
    /// <summary>
    /// The subtext to place on the canvas items
    /// </summary>
    public string SubText { get; set; }
    /// <summary>
    /// The product width in centimetres
    /// </summary>
    public decimal Width { get; set; }
    /// <summary>
    /// The product height in centimetres
    /// </summary>
    public decimal Height { get; set; }
    /// <summary>
    /// The width of the item's thumbnail in pixels
    /// </summary>
    public double PixelWidth { get; set; }
    /// <summary>
    /// The height of the item's thumbnail in pixels
    /// </summary>
    public double PixelHeight { get; set; }
}

/// <summary>
/// A class to hold main canvas header items. This acts like a list header allowing
/// titles to be displayed over a set of canvas items
/// </summary>
public class CanvasHeader : ProductListItem
{
    /// <summary>
    /// Create a list header to place on the main canvas
    /// </summary>
    /// <param name="main">The main text to use</param>
    /// <param name="sub">The subtext to use</param>
    public CanvasHeader(string main = null, string sub = null)
    {
        MainText = main;
        SubText = sub;
    }

    /// <summary>
    /// Holds whether or not to show the selection line at the top of the item
    /// </summary>
    public bool LineShow { get; set; }
}

/// <summary>
/// A class to hold main canvas items
/// </summary>
public class CanvasItems : ProductListItem
{
}

/// <summary>
/// A class to hold multi-size items
/// </summary>
public class MultiItems : ProductListItem
{
    /// <summary>
    /// Holds the whole width of the unit unless of multipanel it should be overridden
    /// with the width of the override panel
    /// </summary>
    public string WholeWidth { get; set; }
    /// <summary>
    /// Holds the whole height of the unit unless of multipanel it should be overridden
    /// with the height of the override panel
    /// </summary>
    public string WholeHeight { get; set; }
    /// <summary>
    /// Holds the main image of items with multipanels
    /// </summary>
    public Avalonia.Controls.Canvas MultiDrawing { get; set; }
    /// <summary>
    /// Holds the drawing sizes of the multi-size items
    /// </summary>
    public MultiList[] MultiSizes { get; set; }
}

/// <summary>
/// A class to hold mount image items
/// </summary>
public class MountItems : ProductListItem
{
    /// <summary>
    /// The opening width of the item
    /// </summary>
    public decimal OpeningWidth { get; set; }
    /// <summary>
    /// the opening height of the item
    /// </summary>
    public decimal OpeningHeight { get; set; }
}
