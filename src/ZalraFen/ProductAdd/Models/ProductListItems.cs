namespace ZalraFen.ProductAdd.Models;

using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Layout;
using Avalonia.Media;
using static ZalraFen.App;
using static Util;
using static Functions;

///
/// These are the main product list classes. They allow list boxes to show different lists based on their config
///

/// <summary>
/// A class to hold main canvas header items
/// </summary>
public class CanvasHeader : ProductListItem
{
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
