/*
 * Provides the cart's static item templates and the classes that a shipping-price response is read
 * into. Each cart item is shown as a new ShoppingCartItemView inside a StackPanel whose width
 * follows the element named CartGrid, and items are laid out in a WrapPanel. The nested classes
 * take their property names directly from the response fields, so renaming a property changes
 * which field it is read from.
 */
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using System.Collections.Generic;
using System.Net.Http.Json;

namespace ZalraFen.ShoppingCart;

public partial class ShoppingCart : UserControl
{
    /// <summary>
    /// The item and nameScope arguments are not used, so every item, whatever its type, gets the
    /// same view built from scratch.
    /// </summary>
    private static readonly FuncDataTemplate<object> CartItemTemplate = new FuncDataTemplate<object>((item, nameScope) =>
    {
        var panel = new StackPanel();
        // Tying the panel's width to CartGrid's current width makes each item as wide as the grid,
        // so the wrap panel puts one item on each row.
        panel.Bind(WidthProperty, new Binding("Bounds.Width") { ElementName = "CartGrid" });
        panel.Children.Add(new ShoppingCartItemView());
        return panel;
    });

    private static readonly FuncTemplate<Panel> CartItemsPanelTemplate = new FuncTemplate<Panel>(() => new WrapPanel());

    private static readonly FuncTemplate<Panel> HorizontalItemsPanelTemplate = new FuncTemplate<Panel>(() => new WrapPanel
    {
        Orientation = Orientation.Horizontal
    });

    /// <summary>
    /// Root of the quote response: success and errors report the outcome, and services holds the
    /// offered options.
    /// </summary>
    public class ShippingPrices
    {
         public List<Service> services { get; set; }
        public DefaultService default_service { get; set; }
        public bool submitActualShippingCost { get; set; }
        public bool success { get; set; }
        public List<object> errors { get; set; }
    }

    public class Service
    {
        public string carrier { get; set; }
        public string carrier_name { get; set; }
        public string service_name { get; set; }
        public string service_code { get; set; }
        /// <summary>
        /// total_price is numeric, but every PricingBreakdown value is a string and must be parsed
        /// before any arithmetic.
        /// </summary>
        public double total_price { get; set; }
        public List<Metafield> metafields { get; set; }
        public PricingBreakdown pricing_breakdown { get; set; }
        public string currency { get; set; }
    }

    /// <summary>
    /// Same fields as Service except that it has no currency.
    /// </summary>
    public class DefaultService
    {
        public string carrier { get; set; }
        public string carrier_name { get; set; }
        public string service_name { get; set; }
        public string service_code { get; set; }
        public double total_price { get; set; }
        public List<Metafield> metafields { get; set; }
        public PricingBreakdown pricing_breakdown { get; set; }
    }

    public class Metafield
    {
        public string key { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public string display_type { get; set; }
        public string value { get; set; }
        public string default_value { get; set; }
        public string value_type { get; set; }
        public string label { get; set; }
        public bool read_only { get; set; }
    }

    public class PricingBreakdown
    {
        public string CalculatedPriceexGST { get; set; }
        public string CalculatedGST { get; set; }
        public string CalculatedPrice { get; set; }
        public string PredictedDeliveryDates { get; set; }
        public string BaseAmount { get; set; }
        public string GST { get; set; }
        public string Surcharges { get; set; }
        public string Freight { get; set; }
        public string TransittimeDays { get; set; }
    }

}
