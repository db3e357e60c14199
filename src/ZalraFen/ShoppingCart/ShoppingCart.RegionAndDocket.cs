/*
 * Holds part of the shopping cart control's region and docket state: a state and country, each
 * kept as a separate code and name that start as a Victoria, Australia pair, plus the current
 * docket.
 */
using System.IO;
using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Threading;
using MsBox.Avalonia;
using Path = Avalonia.Controls.Shapes.Path;
using ZalraFen.ShoppingCart.Models;
using FluentIcons.Avalonia;
using FluentIcons.Common;
using static ZalraFen.ShoppingCart.ShoppingCart;

namespace ZalraFen.ShoppingCart;

public partial class ShoppingCart : UserControl
{
    /// <summary>
    /// Each code sits apart from its name, so code that changes one of them must change its partner
    /// too to keep the pair matching.
    /// </summary>
    private string _stateCode = "VIC";
    private string _stateName = "Victoria";
    private string _countryCode = "AU";
    private string _country = "Australia";

    /// <summary>
    /// Starts as null.
    /// </summary>
    private string? _currentSelectedDocket;
}
