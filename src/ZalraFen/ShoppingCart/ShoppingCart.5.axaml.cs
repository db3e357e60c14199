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
using ZalraFen.Address_Popup;
using ZalraFen.Enums;
using ZalraFen.Json;
using ZalraFen.Notifications;
using ZalraFen.ShoppingCart.Models;
using ZalraFen.Stripe;
using ZalraFen.Utilities;
using FluentIcons.Avalonia;
using FluentIcons.Common;
using ZalraFen.All.ProductFolder;
using LabelType = ZalraFen.Enums.LabelType;
using static ZalraFen.MsBox.CustomBox;
using static ZalraFen.ShoppingCart.ShoppingCart;

namespace ZalraFen.ShoppingCart;

public partial class ShoppingCart : UserControl
{
    /// <summary>
    /// Each code sits beside its full name; change them as pairs.
    /// </summary>
    private string _stateCode = "VIC";
    private string _stateName = "Victoria";
    private string _countryCode = "AU";
    private string _country = "Australia";

    /// <summary>
    /// Null until a docket is chosen, so readers must handle the unset case.
    /// </summary>
    private string? _currentSelectedDocket;
    public ShoppingCart()
    {
        InitializeComponent();
        // The static event holds a reference to this control for as long as UpdateFactoryProvider
        // stays attached.
        VisualProperties.OnThemeChanged += UpdateFactoryProvider;
    }
}
