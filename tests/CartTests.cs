/*
 * Builds carts the way the program fills them, then checks what the ShoppingCart screen shows and
 * saves. Cart signs a user in through the login screen and writes product records and thumbnails
 * into the settings. It then reloads them and opens a new ShoppingCart, stored in
 * Variables.ShoppingCart, which the row views read for their index and for refreshing. Postage
 * quotes and postcode look-ups finish later, so tests poll with Until. ServerDown points the
 * server setting at a closed loopback port to exercise the no-network paths. Checks read both the
 * labels on screen and the settings file on disk.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using ImageMagick;
using Xunit;

namespace ZalraFen.Tests;

/// <summary>
/// A cart as the program fills it: a user signed in through the sign-in screen, products saved in
/// the settings as the Add screen writes them, each with a photo file and a row thumbnail as the
/// editor keeps them, loaded as the program loads saved products, and the cart opened as the
/// editor's Continue opens it.
/// </summary>
internal static class Cart
{
    /// <summary>The windows opened since the last sign-in (message boxes).</summary>
    public static readonly List<Window> Opened = new();

    /// <summary>
    /// Registered once, on first use of Cart, this class handler fires for every window opened
    /// afterwards, so message boxes are caught too.
    /// </summary>
    static Cart() => Window.WindowOpenedEvent.AddClassHandler<Window>((w, _) => Opened.Add(w));

    public static MainWindow SignedIn(string email = "trade@example.com")
    {
        // Resets the shared static state so thumbnails, an editor or opened windows from an
        // earlier test do not carry into this one.
        TestApp.FreshDataFolder();
        TestApp.DesktopLifetime();
        Opened.Clear();
        Variables.thumbCache.Clear();
        Variables.ProductEdit = null;
        var window = new MainWindow();
        window.Show();
        var login = (Login.Login)window.ContentArea.Content;
        login.username.Text = email;
        login.password.Text = "framing123";
        login.signInButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        // Runs the sign-in's queued UI work before the window is returned.
        Dispatcher.UIThread.RunJobs();
        return window;
    }

    public static string Photo()
    {
        // Each call uses a new temporary folder, so photos from different calls never share a
        // path.
        var path = Path.Combine(Directory.CreateTempSubdirectory("photo").FullName, "photo.jpg");
        using var image = new MagickImage(MagickColors.SteelBlue, 60, 40);
        image.Write(path, MagickFormat.Jpeg);
        return path;
    }

    /// <summary>Saves a product record (its photo first) under the next key of its section, with its row thumbnail.</summary>
    public static void Save(string section, string record, string photo)
    {
        var settings = ((AppSettingsSection)Variables._config.GetSection(section)).Settings;
        // The key is the section's count plus one, so the first product in an empty section gets
        // "1".
        var key = settings.Count + 1;
        settings.Add(key.ToString(), record);
        Variables._config.Save(ConfigurationSaveMode.Modified);
        // The thumbnail cache is keyed by type without "List" ("canvasList" becomes "canvas"),
        // then by the same integer key as the record.
        var type = section.Replace("List", "");
        if (!Variables.thumbCache.ContainsKey(type)) Variables.thumbCache[type] = new Dictionary<int, Avalonia.Media.Imaging.Bitmap>();
        Variables.thumbCache[type][key] = new Avalonia.Media.Imaging.Bitmap(photo);
    }

    public static ShoppingCart.ShoppingCart Open(MainWindow window, bool load = true)
    {
        // With load set to false, the products already in memory are kept as they are, which lets
        // a test reopen the cart without reloading.
        if (load) Functions.GetLocalData();
        // Must be stored in Variables.ShoppingCart, because row views find their index in its list
        // and call its setupRightView after each change.
        Variables.ShoppingCart = new ShoppingCart.ShoppingCart();
        window.changeContent(Variables.ShoppingCart);
        // Lays out the rows now, so the visual-tree searches in the tests find them.
        window.UpdateLayout();
        return Variables.ShoppingCart;
    }

    /// <summary>A cart of a 30 x 40 cm canvas and a 30 x 40 cm glassless frame with a 2 cm border, each with its photo.</summary>
    public static ShoppingCart.ShoppingCart OfCanvasAndGlassless(MainWindow window)
    {
        var photo = Photo();
        // Each record is the photo path, then height 40 and width 30 cm, followed by the remaining
        // fields.
        Save("canvasList", photo + ";40;30;3;1;1;0;1;0;0;0;0;0;-1", photo);
        Save("glasslessList", photo + ";40;30;2;0;5;1;1;0;1;0;0;-1", photo);
        return Open(window);
    }

    public static string Shown(Label label) => (string)label.Content;

    public static async Task Until(Func<bool> condition)
    {
        // At most 600 tries of 50 ms, about 30 s; the final Assert makes a timeout fail the test
        // instead of passing it.
        for (var i = 0; i < 600 && !condition(); i++) await Task.Delay(50);
        Assert.True(condition());
    }

    /// <summary>Runs a step with the server setting pointed at a loopback port where nothing listens, as with no network.</summary>
    public static async Task ServerDown(Action step)
    {
        // Nothing listens on a free port, so every request fails to connect at once.
        Environment.SetEnvironmentVariable(Functions.ServerSetting, "http://127.0.0.1:" + StartTests.FreePort());
        try
        {
            step();
            // Gives the look-up or quote that the step started a second to fail before the setting
            // is restored.
            await Task.Delay(1000);
        }
        finally
        {
            // Restored in finally, so a throwing step cannot leave later tests without a server.
            Environment.SetEnvironmentVariable(Functions.ServerSetting, TestApp.Server);
        }
    }

    public static void Click(Button button) => button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

    public static void Tap(Control control) => control.RaiseEvent(new TappedEventArgs(InputElement.TappedEvent, null));

    /// <summary>Opens the drop-shipping popup, fills it in as a user types, picks the postcode's second suburb and presses Save.</summary>
    public static async Task EnterAddress(MainWindow window, ShoppingCart.ShoppingCart cart, string phone, string email)
    {
        Tap(cart.EditAddressText);
        var popup = cart.addressPopup;
        popup.addressName.Text = "Gallery Client";
        popup.addressPhone.Text = phone;
        popup.addressLine1.Text = "5 Queen Street";
        popup.addressLine2.Text = "Level 2";
        popup.addressEmail.Text = email;
        Dispatcher.UIThread.RunJobs();
        // The postcode control holds an inner text box. Text is typed through the window so the
        // input reaches it as a user's would, and the suburb look-up follows.
        popup.addressPostcode.GetVisualDescendants().OfType<TextBox>().First().Focus();
        window.KeyTextInput("4000");
        // The look-up answers later, so the suburb list is awaited before its second entry is
        // picked.
        await Until(() => popup.addressSuburb.ItemCount == 2);
        popup.addressSuburb.SelectedIndex = 1;
        Click(popup.GetLogicalDescendantsOf<Button>().Single(b => (string)b.Content == "Save"));
        Dispatcher.UIThread.RunJobs();
    }
}

public class CartTests
{
    [AvaloniaFact]
    public async Task CartListsEachProductWithItsPictureAndTheTotals()
    {
        var cart = Cart.OfCanvasAndGlassless(Cart.SignedIn());
        // The first quote arrives later; $0.00 means it has not come yet.
        await Cart.Until(() => Cart.Shown(cart.shippingAmountText) != "$0.00");

        var rows = cart.itemListBox.GetVisualDescendants().OfType<ShoppingCart.ShoppingCartItemView>().ToArray();
        Assert.Equal(2, rows.Length);
        // Each row's image comes from the thumbnail that Save put in the cache.
        Assert.All(rows, r => Assert.NotNull(r.GetVisualDescendants().OfType<Image>().Single().Source));
        var texts = cart.itemListBox.GetLogicalDescendantsText();
        // Captions give the 40 and 30 cm sides in inches (40 / 2.54 = 15.75, 30 / 2.54 = 11.81).
        // Dropping the "Edit Warranty" labels leaves caption, quantity and price per row.
        Assert.Equal(new[] { "15.75x11.81\" Canvas", "1", "$94.00", "15.75x11.81\" Glassless", "1", "$44.00" }, texts.Where(t => t != "Edit Warranty").Take(6));
        // $94 + $44 = $138, plus $42 postage = $180.
        Assert.Equal(("$138.00", "$42.00", "$180.00"), (Cart.Shown(cart.subtotalAmountText), Cart.Shown(cart.shippingAmountText), Cart.Shown(cart.totalAmountText)));
        // With no drop-shipping address, the signed-in user's own address is shown.
        Assert.Equal(new[] { "Sample Framing Co", "12 Gallery Road", "Unit 3, Fortitude Valley", "QLD 4006" },
            new[] { cart.shippingName, cart.shippingAddressLine1, cart.shippingAddressLine2, cart.shippingState }.Select(Cart.Shown));
        Assert.Equal("10%", Cart.Shown(cart.queueJumpAmount));
    }

    [AvaloniaFact]
    public async Task DropShippingAddressIsSavedShownEditedAndDeleted()
    {
        var window = Cart.SignedIn();
        var cart = Cart.OfCanvasAndGlassless(window);

        await Cart.EnterAddress(window, cart, "0411 222 333", "client@example.com");

        Assert.False(cart.addressPopupBorder.IsVisible);
        Assert.Equal(new[] { "Gallery Client", "5 Queen Street", "Level 2, Spring Hill", "QLD 4000", "0411222333 client@example.com" },
            new[] { cart.shippingName, cart.shippingAddressLine1, cart.shippingAddressLine2, cart.shippingState, cart.shippingPhone }.Select(Cart.Shown));
        var saved = ConfigurationManager.OpenExeConfiguration(Variables.configFile).AppSettings.Settings;
        Assert.Equal(("Spring Hill", "QLD", "4000"), (saved["dropShippingAddressSuburb"].Value, saved["dropShippingAddressState"].Value, saved["dropShippingAddressPostcode"].Value));

        // Reopened without reloading, the address must come back from the settings, and the link
        // now reads Edit.
        cart = Cart.Open(window, load: false);
        Assert.Equal(("5 Queen Street", "Edit Dropshipping Address"), (Cart.Shown(cart.shippingAddressLine1), cart.EditAddressText.Text));
        Cart.Tap(cart.EditAddressText);
        // The postcode is a number input, so it reads back as the decimal 4000.
        Assert.Equal(("Gallery Client", "5 Queen Street", 4000m), (cart.addressPopup.addressName.Text, cart.addressPopup.addressLine1.Text, cart.addressPopup.addressPostcode.Value));
        await Cart.Until(() => cart.addressPopup.addressSuburb.ItemCount == 2);
        cart.addressPopup.addressSuburb.SelectedIndex = 0;
        cart.addressPopup.addressName.Text = "Gallery Client Two";
        Cart.Click(cart.addressPopup.GetLogicalDescendantsOf<Button>().Single(b => (string)b.Content == "Save"));
        Assert.Equal(("Gallery Client Two", "Level 2, Brisbane City"), (Cart.Shown(cart.shippingName), Cart.Shown(cart.shippingAddressLine2)));

        Cart.Tap(cart.DeleteAddressText);

        Assert.Equal(("Sample Framing Co", "12 Gallery Road"), (Cart.Shown(cart.shippingName), Cart.Shown(cart.shippingAddressLine1)));
        Assert.False(cart.DeleteAddressText.IsVisible);
        Assert.Equal("", ConfigurationManager.OpenExeConfiguration(Variables.configFile).AppSettings.Settings["dropShippingAddressLine1"].Value);
    }

    /// <summary>
    /// In every case the popup stays open with its warning and the shown address is unchanged: a
    /// five-digit phone, an e-mail ending in a dot, and one with no @.
    /// </summary>
    [AvaloniaTheory]
    [InlineData("12345", "client@example.com", "Please add a valid phone number")]
    [InlineData("0411 222 333", "client@example.", "Please add a valid email")]
    [InlineData("0411 222 333", "client", "Please add a valid email")]
    public async Task AddressChecksRefuseABadPhoneOrEmail(string phone, string email, string warning)
    {
        var window = Cart.SignedIn();
        var cart = Cart.OfCanvasAndGlassless(window);

        await Cart.EnterAddress(window, cart, phone, email);

        Assert.Contains(warning, cart.addressPopup.GetLogicalDescendantsText());
        Assert.True(cart.addressPopupBorder.IsVisible);
        Assert.Equal("12 Gallery Road", Cart.Shown(cart.shippingAddressLine1));
    }

    [AvaloniaFact]
    public async Task PickupIsFreeAndExpressIsQuotedAboveStandard()
    {
        var window = Cart.SignedIn();
        var photo = Cart.Photo();
        Cart.Save("canvasList", photo + ";40;30;3;1;1;0;1;0;0;0;0;0;-1", photo);
        var cart = Cart.Open(window);

        // Pickup shows no postage, so the total is the $94 canvas alone, and "0" is written to the
        // in-memory settings.
        cart.deliveryPickup.IsChecked = true;
        await Task.Delay(500);
        Assert.Equal(("$0.00", "$94.00"), (Cart.Shown(cart.shippingAmountText), Cart.Shown(cart.totalAmountText)));
        Assert.Equal("0", Variables._config.AppSettings.Settings["deliveryType"].Value);

        cart.deliveryStandard.IsChecked = true;
        // Each switch asks for a new quote, so the test waits for the shown amount to change.
        await Cart.Until(() => Cart.Shown(cart.shippingAmountText) != "$0.00");
        var standard = Cart.Shown(cart.shippingAmountText);
        cart.deliveryExpress.IsChecked = true;
        await Cart.Until(() => Cart.Shown(cart.shippingAmountText) != standard);

        var express = decimal.Parse(Cart.Shown(cart.shippingAmountText).TrimStart('$'));
        Assert.True(express > decimal.Parse(standard.TrimStart('$')));
        // The total must be the canvas plus the express quote, to two decimals.
        Assert.Equal("$" + (94 + express).ToString("0.00"), Cart.Shown(cart.totalAmountText));
    }

    [AvaloniaFact]
    public void PaymentStepOffersTheCardAndBackReturnsToShippingThenTheEditor()
    {
        var window = Cart.SignedIn();
        var cart = Cart.OfCanvasAndGlassless(window);

        // Continue moves from shipping to payment and relabels the button.
        Cart.Click(cart.continueButton);

        Assert.True(cart.paymentGrid.IsVisible);
        Assert.False(cart.shippingGrid.IsVisible);
        Assert.Equal(("Pay with card ending in 4242", "Complete Order"), (Cart.Shown(cart.cardNumberText), (string)cart.continueButton.Content));
        cart.paymentDirectDeposit.IsChecked = true;
        Assert.Equal("0", Variables._config.AppSettings.Settings["paymentCC"].Value);

        Cart.Click(cart.backButton);
        Assert.True(cart.shippingGrid.IsVisible);
        Assert.Equal("Continue to Payment", (string)cart.continueButton.Content);
        // The second Back leaves the cart for the editor and keeps both products in memory.
        Cart.Click(cart.backButton);

        Assert.IsType<ProductEdit.ProductEditor>(window.ContentArea.Content);
        Assert.Equal((1, 1), (Variables.CanvasList.Count, Variables.GlasslessList.Count));
    }

    [AvaloniaFact]
    public void ReopenedCartSavesTheChoicesItShows()
    {
        var window = Cart.SignedIn();
        var cart = Cart.OfCanvasAndGlassless(window);
        cart.deliveryExpress.IsChecked = true;
        cart.deliveryQueue.IsChecked = true;
        Cart.Click(cart.continueButton);
        cart.paymentDirectDeposit.IsChecked = true;
        Cart.Click(cart.backButton);
        Cart.Click(cart.backButton);

        // Express, queue jump and direct deposit were chosen before leaving. The new cart must
        // show the defaults and save those same defaults ("", "", "1") over the earlier choices.
        cart = Cart.Open(window, load: false);

        Assert.True(cart.deliveryStandard.IsChecked == true && cart.deliveryQueue.IsChecked == false && cart.paymentCreditCard.IsChecked == true);
        var saved = ConfigurationManager.OpenExeConfiguration(Variables.configFile).AppSettings.Settings;
        Assert.Equal(("", "", "1"), (saved["deliveryType"].Value, saved["queueJump"].Value, saved["paymentCC"].Value));
    }

    [AvaloniaFact]
    public async Task PostcodeLookUpWithNoNetworkLeavesTheSuburbsAsTheyWere()
    {
        var cart = Cart.OfCanvasAndGlassless(Cart.SignedIn());
        Cart.Tap(cart.EditAddressText);
        var popup = cart.addressPopup;
        popup.addressPostcode.Text = "4000";
        // A first look-up fills the list with the two suburbs of 4000.
        await Cart.Until(() => popup.addressSuburb.ItemCount == 2);

        // The second look-up fails, so the list must keep the earlier suburbs and the popup must
        // stay open.
        await Cart.ServerDown(() => popup.addressPostcode.Text = "3000");

        Assert.Equal(new[] { "Brisbane City", "Spring Hill" }, popup.addressSuburb.Items.Cast<ShoppingCart.AddressPopup.Location>().Select(l => l.Name));
        Assert.True(cart.addressPopupBorder.IsVisible);
    }

    /// <summary>
    /// The element at index 2 of populateCartList's result is compared to two decimal places, so
    /// rounding error in 9.4 + 4.4 cannot fail it.
    /// </summary>
    [AvaloniaFact]
    public void PercentageDiscountAddsUpOverEveryItem()
    {
        var cart = Cart.OfCanvasAndGlassless(Cart.SignedIn());

        // 10% of the $94 canvas and of the $44 glassless frame.
        Assert.Equal(13.8, cart.populateCartList("all", 2, 0, 10)[2], 2);
    }

    [AvaloniaFact]
    public async Task PostageQuoteWithNoNetworkWarnsAndKeepsTheCart()
    {
        var window = Cart.SignedIn();
        var cart = Cart.OfCanvasAndGlassless(window);
        // Waits for the first quote, so $42 is on screen before the network goes down.
        await Cart.Until(() => Cart.Shown(cart.shippingAmountText) != "$0.00");

        await Cart.ServerDown(() => cart.deliveryExpress.IsChecked = true);

        Assert.Same(cart, window.ContentArea.Content);
        // A failed express quote leaves the last good postage in place and shows the warning
        // inside the cart.
        Assert.Equal("$42.00", Cart.Shown(cart.shippingAmountText));
        Assert.Contains("The postage could not be quoted. Please check your internet connection and try again.", cart.GetLogicalDescendantsText());
    }

    [AvaloniaFact]
    public async Task DiscountGivenToTheRightViewIsShownAndTakenOffTheTotal()
    {
        var cart = Cart.OfCanvasAndGlassless(Cart.SignedIn());
        await Cart.Until(() => Cart.Shown(cart.shippingAmountText) != "$0.00");

        // The discount comes off after postage: 138 + 42 - 10 = 170.
        cart.setupRightView(10);
        await Task.Delay(1000); // the fresh quote arrives

        Assert.Equal(("$138.00", "$42.00", "$10.00", "$170.00"),
            (Cart.Shown(cart.subtotalAmountText), Cart.Shown(cart.shippingAmountText), Cart.Shown(cart.discountAmountText), Cart.Shown(cart.totalAmountText)));
    }

    /// <summary>
    /// Large sizes in both lists check that the quote covers every product, with one box each.
    /// </summary>
    [AvaloniaFact]
    public async Task TwoKindsOfProductAreQuotedForTheirWholeVolume()
    {
        var window = Cart.SignedIn();
        var photo = Cart.Photo();
        Cart.Save("canvasList", photo + ";150;100;3;1;1;0;1;0;0;0;0;0;-1", photo);
        Cart.Save("glasslessList", photo + ";150;100;2;0;5;1;1;0;1;0;0;-1", photo);
        var cart = Cart.Open(window);
        await Cart.Until(() => Cart.Shown(cart.shippingAmountText) != "$0.00");

        // Two boxes by Toll: 25 + 0.8 x 7.42 kg + 30 x 0.1008 m³ (106x156x3 + 108x158x3 cm³) = 33.96, plus 12.
        Assert.Equal("$45.96", Cart.Shown(cart.shippingAmountText));
    }
}
