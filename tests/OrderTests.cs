/*
 * Runs whole orders through the shopping cart against the server at TestApp.Server, then reads its
 * records from /stub/records and its stored files under TestApp.StubState to check what arrived.
 * Order gathers the steps: Complete takes the cart from quote to payment to Complete Order, Box
 * waits for a message window, Ok presses its button, and Billing switches card acceptance on the
 * server. Tests seed saved cart lines with Cart.Save, open the cart, and compare database rows,
 * uploaded images and the cleared local state; the failure tests break one upload and check both
 * retry paths.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using ImageMagick;
using Xunit;

namespace ZalraFen.Tests;

/// <summary>Complete Order against the stand-in, and what the stand-in then holds.</summary>
internal static class Order
{
    /// <summary>
    /// One client shared by every helper; each call blocks on .Result, so the helpers run
    /// synchronously.
    /// </summary>
    private static readonly HttpClient Http = new();

    /// <summary>The stand-in's second user, so that the sizes these orders record are not on the first user's Add screen.</summary>
    public const string User = "studio@example.com";

    /// <summary>
    /// Fetches all records as one JSON document and keeps the named table; a missing table yields
    /// an empty array instead of null, and tests take Last() as the order just placed.
    /// </summary>
    public static JsonObject[] Rows(string table) =>
        (JsonNode.Parse(Http.GetStringAsync(TestApp.Server + "/stub/records").Result)![table]?.AsArray() ?? new JsonArray())
        .Select(r => r!.AsObject()).ToArray();

    /// <summary>
    /// Throws unless the server answers with a success status.
    /// </summary>
    public static void Billing(bool accept) => Http.PostAsync(TestApp.Server + "/stub/billing?accept=" + accept, null).Result.EnsureSuccessStatusCode();

    /// <summary>
    /// Maps an object key to the file the server keeps for it, so tests can open uploaded images or
    /// block a path before upload.
    /// </summary>
    public static string S3(string key) => Path.Combine(TestApp.StubState, "s3", "dralelioau", key);

    /// <summary>Waits for the quote, goes on to payment, picks direct deposit unless by card, and presses Complete Order.</summary>
    public static async Task Complete(ShoppingCart.ShoppingCart cart, bool byCard)
    {
        // Waits for a shipping amount other than $0.00, taken as the quote having arrived, before
        // the first Continue.
        await Cart.Until(() => Cart.Shown(cart.shippingAmountText) != "$0.00");
        Cart.Click(cart.continueButton);
        // Set between the two Continue presses; false selects card payment.
        cart.paymentDirectDeposit.IsChecked = !byCard;
        Cart.Click(cart.continueButton);
    }

    public static async Task<Window> Box(string message)
    {
        Window box = null;
        // Polls until a window other than the main one shows the message, storing it in box from
        // inside the lambda; LastOrDefault takes the newest match.
        await Cart.Until(() => (box = Cart.Opened.LastOrDefault(w => w is not MainWindow && w.GetLogicalDescendantsText().Contains(message))) != null);
        return box;
    }

    public static void Ok(Window box)
    {
        // Single throws unless the box shows exactly one visible button; its Command is run
        // directly and RunJobs then processes what it queued.
        var ok = box.GetVisualDescendants().OfType<Button>().Single(b => b.IsVisible);
        ok.Command.Execute(ok.CommandParameter);
        Dispatcher.UIThread.RunJobs();
    }

    public static ShoppingCart.ShoppingCart OfCanvas(MainWindow window)
    {
        var photo = Cart.Photo();
        // Seeds one canvas line whose record starts with the photo path, then opens the cart on
        // it.
        Cart.Save("canvasList", photo + ";40;30;3;1;1;0;1;0;0;0;0;0;-1", photo);
        return Cart.Open(window);
    }
}

public class OrderTests
{
    [AvaloniaFact]
    public async Task DirectDepositOrderRecordsEachItemUploadsItsImagesAndClearsTheCart()
    {
        // Signs in as the second user, whose rows carry user id 8.
        var window = Cart.SignedIn(Order.User);
        // The size this order records must not be on the Add screen yet; the end of the test
        // expects it there.
        Assert.DoesNotContain("17.72 x 13.78", ((ProductAdd.ProductAdder)window.ContentArea.Content).CanvasList.Select(i => i.MainText));
        var photo = Cart.Photo();
        Cart.Save("canvasList", photo + ";45;35;3;1;1;0;1;0;0;0;0;0;-1", photo);
        // Multi header then two openings at x 7.5 and 27.5, y 7.5, each 15 x 25; they come back
        // below as width, height, x, y.
        Cart.Save("multiList", "40;50;1;1;1;0;0;-1|" + photo + ";7.5;7.5;15;25;1;0;0;-1|" + photo + ";27.5;7.5;15;25;1;0;0;-1", photo);
        // A mount with two image slots holding the same photo; its field 7 is 2, which the price
        // below treats as a double mount.
        Cart.Save("mountList", "25;35;15;20;1;2;1;2;-1|" + photo + "|" + photo, photo);
        var cart = Cart.Open(window);
        // Prices as the cart shows them, compared later with each row's amount column.
        var prices = cart.ShoppingCartList.Select(i => i.Price.ToString()).ToArray();
        // A double mount adds 10% of the bare mount once, however many prints it holds.
        Assert.Equal((Functions.mountPrice(25, 35, 2) * 1.1 + 2 * Functions.mountPrintPrice(15, 20, 2)).ToString(), prices[2]);
        await Cart.EnterAddress(window, cart, "0411 222 333", "client@example.com");

        await Order.Complete(cart, byCard: false);
        Order.Ok(await Order.Box("Uploading has completed!"));

        var order = Order.Rows("orders").Last();
        var id = order["id"]!.ToString();
        // User 8, no pickup, no express delivery, shipping 42.
        Assert.Equal(("8", "0", "0", "42"), (order["linkUserId"]!.ToString(), order["orderPickup"]!.ToString(), order["orderExpressDelivery"]!.ToString(), order["orderShippingAmount"]!.ToString()));
        var drop = Order.Rows("dropShipping").Last();
        Assert.Equal(("Gallery Client", "5 Queen Street", "Spring Hill", "QLD", "4000"), (drop["dropShipping_name"]!.ToString(), drop["dropShipping_line1"]!.ToString(),
            drop["dropShipping_suburb"]!.ToString(), drop["dropShipping_state"]!.ToString(), drop["dropShipping_postcode"]!.ToString()));
        var canvas = Order.Rows("canvases").Single(r => r["link_orderId"]!.ToString() == id);
        // Each product row points at the drop-shipping row written for the same order.
        Assert.Equal(drop["id"]!.ToString(), canvas["dropShippingId"]!.ToString());
        // The saved line gave 45 then 35; the row stores width 35 and height 45.
        Assert.Equal(("35", "45", prices[0]), (canvas["canvas_width"]!.ToString(), canvas["canvas_height"]!.ToString(), canvas["canvas_amount"]!.ToString()));
        var multi = Order.Rows("multiFrames").Single(r => r["link_orderId"]!.ToString() == id);
        Assert.Equal(("50", "40", prices[1]), (multi["multiFrame_width"]!.ToString(), multi["multiFrame_height"]!.ToString(), multi["multiFrame_amount"]!.ToString()));
        // Opening rows are matched by multiFrameId, not by order id.
        Assert.Equal(new[] { "15 25 7.5 7.5", "15 25 27.5 7.5" }, Order.Rows("openings").Where(r => r["multiFrameId"]!.ToString() == multi["id"]!.ToString())
            .Select(r => $"{r["opening_width"]} {r["opening_height"]} {r["opening_x"]} {r["opening_y"]}"));
        var mount = Order.Rows("mounts").Single(r => r["link_orderId"]!.ToString() == id);
        // mount_qty equals the two filled slots.
        Assert.Equal(("25", "35", "15", "20", "2", prices[2]), (mount["mount_width"]!.ToString(), mount["mount_height"]!.ToString(),
            mount["mount_openingWidth"]!.ToString(), mount["mount_openingHeight"]!.ToString(), mount["mount_qty"]!.ToString(), mount["mount_amount"]!.ToString()));
        // Direct deposit writes no payment row, yet the order is still marked uploaded.
        Assert.DoesNotContain(Order.Rows("payments"), r => r["linkOrderId"]!.ToString() == id);
        Assert.Contains(Order.Rows("ordersUploaded"), r => r["orderId"]!.ToString() == id);

        // Object keys under the user's folder: canvases and multis by row id, mounts by row id and
        // slot number, each with a copy under Thumbs.
        var images = new[] { ("Canvas", $"{canvas["id"]}"), ("Multi", $"{multi["id"]}"), ("Mounts", $"{mount["id"]}/1"), ("Mounts", $"{mount["id"]}/2") };
        var print = new MagickImageInfo(Order.S3($"UserFiles/8/Canvas/{canvas["id"]}.jpg"));
        // The canvas print is checked at an exact pixel size; the other images only need to be
        // wider than the 150 the thumbnails keep within.
        Assert.Equal((2539u, 3129u), (print.Width, print.Height));
        Assert.All(images, i => Assert.True(new MagickImageInfo(Order.S3($"UserFiles/8/{i.Item1}/{i.Item2}.jpg")).Width > 150));
        Assert.All(images, i => Assert.True(new MagickImageInfo(Order.S3($"UserFiles/8/{i.Item1}/Thumbs/{i.Item2}.jpg")).Width <= 150));

        Assert.IsType<ProductAdd.ProductAdder>(window.ContentArea.Content);
        // A finished order returns to Add and empties the three lists in memory, their settings
        // sections, the resumable order id and the saved address.
        Assert.Empty(Variables.CanvasList.Concat<object>(Variables.MultiList).Concat(Variables.MountList));
        var saved = ConfigurationManager.OpenExeConfiguration(Variables.configFile);
        Assert.Equal(0, ((AppSettingsSection)saved.GetSection("canvasList")).Settings.Count + ((AppSettingsSection)saved.GetSection("multiList")).Settings.Count + ((AppSettingsSection)saved.GetSection("mountList")).Settings.Count);
        Assert.Equal(("", ""), (saved.AppSettings.Settings["onlineOrderId"].Value, saved.AppSettings.Settings["dropShippingAddressLine1"].Value));

        // A new MainWindow loads the user's sizes again: 45 and 35 divided by 2.54 give 17.72 and
        // 13.78, and the 35 x 25 mount with its 20 x 15 opening gives 13.78 x 9.84 (7.87 x 5.91).
        var adder = Assert.IsType<ProductAdd.ProductAdder>(new MainWindow().ContentArea.Content);
        Assert.Contains("17.72 x 13.78", adder.CanvasList.Select(i => i.MainText));
        Assert.Contains("13.78 x 9.84 (7.87 x 5.91)", adder.MountList.Select(i => i.MainText));
    }

    [AvaloniaFact]
    public async Task AcceptedCardIsChargedTheTotalAndThePaymentCarriesTheTransactionId()
    {
        var cart = Order.OfCanvas(Cart.SignedIn(Order.User));
        // Acceptance is turned off again in finally even if the order fails, since the
        // declined-card test relies on cards being refused.
        Order.Billing(accept: true);
        try
        {
            await Order.Complete(cart, byCard: true);
            Order.Ok(await Order.Box("Uploading has completed!"));
        }
        finally
        {
            Order.Billing(accept: false);
        }

        var id = Order.Rows("orders").Last()["id"]!.ToString();
        var payment = Order.Rows("payments").Single(r => r["linkOrderId"]!.ToString() == id);
        var charge = Order.Rows("charges").Last();
        // The payment's charge reference is built from the id of the newest charge row.
        Assert.Equal("ch_standin_" + charge["id"], payment["stripeId"]!.ToString());
        // The shown total equals "$" plus the stored payment amount, and the charge is under the
        // signed-in user's email.
        Assert.Equal((Cart.Shown(cart.totalAmountText), Order.User), ("$" + payment["paymentAmount"], charge["userEmail"]!.ToString()));
        // The charge amount is in hundredths: a payment of 123.45 is a charge of 12345.
        Assert.Equal(decimal.Parse(payment["paymentAmount"]!.ToString()) * 100, decimal.Parse(charge["amount"]!.ToString()));
    }

    [AvaloniaFact]
    public async Task DeclinedCardWarnsAndTheOrderIsStillSentUnpaid()
    {
        var window = Cart.SignedIn(Order.User);
        var cart = Order.OfCanvas(window);

        await Order.Complete(cart, byCard: true);
        var done = await Order.Box("Uploading has completed!");

        // A declined card warns on the cart but the order is still sent: no payment row, yet the
        // canvas image is uploaded.
        Assert.Contains("There has been an error charging your card. Your order will still be processed. \n Error: card declined (billing stand-in)", cart.GetLogicalDescendantsText());
        var id = Order.Rows("orders").Last()["id"]!.ToString();
        Assert.DoesNotContain(Order.Rows("payments"), r => r["linkOrderId"]!.ToString() == id);
        Assert.True(File.Exists(Order.S3($"UserFiles/8/Canvas/{Order.Rows("canvases").Single(r => r["link_orderId"]!.ToString() == id)["id"]}.jpg")));
        Order.Ok(done);
        Assert.IsType<ProductAdd.ProductAdder>(window.ContentArea.Content);
    }

    [AvaloniaFact]
    public void AMountTheServerRefusesAndAStatusReportThatCannotBeSentEndWithoutEndlessCalls()
    {
        Cart.SignedIn(Order.User);
        var photo = Cart.Photo();
        // One mount line is saved and then loaded into Variables.MountList by GetLocalData.
        Cart.Save("mountList", "25;35;15;20;1;2;1;1;-1|" + photo, photo);
        Functions.GetLocalData();
        var address = "http://127.0.0.1:" + StartTests.FreePort() + "/";
        using var server = new System.Net.HttpListener();
        server.Prefixes.Add(address);
        server.Start();
        // Answers exactly one request with the body "error" and then stops listening, so any later
        // call finds the port closed.
        _ = Task.Run(() =>
        {
            var context = server.GetContext();
            context.Response.OutputStream.Write(System.Text.Encoding.UTF8.GetBytes("error"));
            context.Response.Close();
            server.Stop();
        });
        // Points the server setting at this listener for the two calls below and restores
        // TestApp.Server in finally.
        Environment.SetEnvironmentVariable(Functions.ServerSetting, address);
        try
        {
            // The "error" reply makes newOnlineMount return false; the status call then cannot
            // connect, and the test passes only if both calls return.
            Assert.False(Functions.newOnlineMount(Variables.MountList.Last(), -1, 1));
            Functions.updateUploadStatus("Mount", 1);
        }
        finally
        {
            Environment.SetEnvironmentVariable(Functions.ServerSetting, TestApp.Server);
        }
    }

    [AvaloniaTheory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task FailedUploadIsSentAgainFromThePromptOrAtTheNextStart(bool fromThePrompt)
    {
        var cart = Order.OfCanvas(Cart.SignedIn(Order.User));
        // Predicts the next canvas row id as the current count plus one, which holds only while
        // ids run from 1 without gaps.
        var canvasId = Order.Rows("canvases").Length + 1;
        // A directory at the object's file path stops the image being written there, so this one
        // upload fails.
        var blocked = Directory.CreateDirectory(Order.S3($"UserFiles/8/Canvas/{canvasId}.jpg"));

        await Order.Complete(cart, byCard: false);
        var prompt = await Order.Box("There has been an error sending one of the products, try again?");

        var orderId = Order.Rows("orders").Last()["id"]!.ToString();
        // The order id is saved while the upload is unfinished, which lets a restart resume it.
        Assert.Equal(orderId, ConfigurationManager.OpenExeConfiguration(Variables.configFile).AppSettings.Settings["onlineOrderId"].Value);
        // With the directory gone the retry can succeed.
        blocked.Delete();
        if (fromThePrompt)
        {
            Order.Ok(prompt);
        }
        else
        {
            // Empties the canvas list in memory so the restarted window has to rebuild the cart
            // from the saved settings.
            Variables.CanvasList.Clear();
            var restarted = new MainWindow();
            restarted.Show();
            // A restart with a pending order opens on the cart with its loading overlay shown
            // while the upload is sent again.
            Assert.True(Assert.IsType<ShoppingCart.ShoppingCart>(restarted.ContentArea.Content).loadingOverlay.IsVisible);
        }
        await Order.Box("Uploading has completed!");

        // Single proves the retry reused the first canvas row instead of adding another.
        Assert.Equal(canvasId.ToString(), Order.Rows("canvases").Single(r => r["link_orderId"]!.ToString() == orderId)["id"]!.ToString());
        Assert.True(File.Exists(Order.S3($"UserFiles/8/Canvas/{canvasId}.jpg")));
        Assert.Contains(Order.Rows("ordersUploaded"), r => r["orderId"]!.ToString() == orderId);
    }

    [AvaloniaFact]
    public async Task ASendThatFailsOnAMissingPhotoOffersTheRetryPrompt()
    {
        var cart = Order.OfCanvas(Cart.SignedIn(Order.User));
        var photo = Variables.CanvasList[0].Location;
        // Keeps the photo's bytes so the file can be put back before the retry.
        var kept = File.ReadAllBytes(photo);
        File.Delete(photo);

        await Order.Complete(cart, byCard: false);
        var prompt = await Order.Box("There has been an error sending one of the products, try again?");

        File.WriteAllBytes(photo, kept);
        Order.Ok(prompt);
        await Order.Box("Uploading has completed!");
        var id = Order.Rows("orders").Last()["id"]!.ToString();
        Assert.True(File.Exists(Order.S3($"UserFiles/8/Canvas/{Order.Rows("canvases").Single(r => r["link_orderId"]!.ToString() == id)["id"]}.jpg")));
    }
}
