/*
 * Drives the product editor headlessly for multi frames and mounts, and checks three things
 * against each other: the records in Variables, the strings Editing.Saved returns for the saved
 * record, and the price shown in rightPrice. Multi and Mount sign in and pick a product on the Add
 * screen, returning the ProductEditor each test works on. Openings and ChoosePhoto query the edit
 * grid again on every call, since the number of "Choose photo" buttons falls from 2 to 0 as
 * openings take photos. Expected prices are worked out through Functions with the same sizes the
 * summaries give.
 */
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Xunit;
using ZalraFen.ProductAdd.Models;
using ZalraFen.ProductEdit;

namespace ZalraFen.Tests;

public class MultiMountTests
{
    /// <summary>A "Two Portrait" 60 x 50 multi frame with two 20 x 30 openings.</summary>
    private static async Task<(MainWindow, ProductEditor, ZoomBorder[])> Multi()
    {
        // The lambda runs against the Add screen to choose the product; Editing.Choose hands back
        // the editor that every later assertion reads.
        var (window, _) = AddTests.SignedIn();
        var editor = Editing.Choose(window, a =>
        {
            a.MainTabs.SelectedItem = a.Multis;
            // Lays out the tab just selected so the multi list has item containers;
            // ContainerFromItem returns null for items not yet realized.
            window.UpdateLayout();
            // Single throws unless exactly one multi in the list has the text "Two Portrait".
            Editing.Click(window, a.MultiListBox.ContainerFromItem(a.MultiList.OfType<MultiItems>().Single(m => m.MainText == "Two Portrait")));
            a.BottomSliderMultiSize.SelectedIndex = 1;
        });
        await Editing.Settle();
        return (window, editor, Openings(editor));
    }

    /// <summary>
    /// Openings are the ZoomBorders that carry a Tag, ordered by that integer so index 0 is the
    /// first opening; untagged borders are left out, and a Tag that is not an int makes the cast
    /// throw.
    /// </summary>
    private static ZoomBorder[] Openings(ProductEditor editor) =>
        editor.editGrid.Children.OfType<ZoomBorder>().Where(z => z.Tag != null).OrderBy(z => (int)z.Tag).ToArray();

    /// <summary>
    /// One such button shows for each opening still without a photo, so the first test sees 2, then
    /// 1, then none.
    /// </summary>
    private static Button[] ChoosePhoto(ProductEditor editor) =>
        editor.editGrid.Children.OfType<Button>().Where(b => b.Content as string == "Choose photo").ToArray();

    [AvaloniaFact]
    public async Task EachOpeningTakesItsOwnPhotoAndThePriceFollowsMouldingAndGlass()
    {
        var (window, editor, openings) = await Multi();
        var dropped = Editing.Jpeg();
        var clicked = Editing.Jpeg(0, 0, 255);
        Assert.Equal(2, openings.Length);
        Assert.Equal(2, ChoosePhoto(editor).Length);
        // The fifth framePrice argument changes only after the moulding pick and the sixth only
        // after premium glass, so the starting price is worked out with 0 and 1 there.
        Assert.Equal(Editing.Price(Functions.framePrice(60, 50, 5.08, 1, 0, 1, false)), editor.rightPrice.Content);

        // Dropping fills opening 0 and leaves one Choose photo button, which is why Single can
        // find it below.
        Editing.Drop(window, openings[0], dropped, new Point(10, 10));
        await Editing.Settle();
        // Queues the file the next picker call returns, so the click takes clicked without a
        // dialog.
        PickerStandIn.Queue(clicked);
        Editing.Click(window, ChoosePhoto(editor).Single());
        await Editing.Settle();

        // Photos follow opening order: the dropped one went to opening 0 and the picked one to the
        // opening still empty.
        Assert.Equal(new[] { dropped, clicked }, Variables.MultiList[0].Openings.Select(o => o.Location));
        // Only the header's length is used, to cut it off; what remains is two bar-led opening
        // entries. Their positions show the layout: 7.5 + 20 + 5 + 20 + 7.5 = 60 across and 10 +
        // 30 + 10 = 50 down, so the second opening starts at 7.5 + 20 + 5 = 32.5.
        Assert.Equal("|" + dropped + ";7.5;10;20;30;1;0;0;-1|" + clicked + ";32.5;10;20;30;1;0;0;-1",
            string.Join(";", Editing.Saved("multiList", "1")).Substring("50;60;1;1;1;0;0;-1".Length));
        Assert.Empty(ChoosePhoto(editor));
        // Each opening's child is an Image whose Source is set once it has a photo; the cast fails
        // if the child is any other control.
        Assert.All(Openings(editor), o => Assert.NotNull(((Image)o.Child).Source));

        // Picking moulding index 4 raises the fifth framePrice argument from 0 to 1.
        Editing.Pick(editor.rightMultiMouldingDrop, 4);
        await Editing.Settle();
        Assert.Equal(Editing.Price(Functions.framePrice(60, 50, 5.08, 1, 1, 1, false)), editor.rightPrice.Content);
        Editing.Click(window, editor.rightMultiGlassPremium);
        await Editing.Settle();
        Assert.Equal(Editing.Price(Functions.framePrice(60, 50, 5.08, 1, 1, 2, false)), editor.rightPrice.Content);
        // The slice is saved fields 2 to 4: after these two choices fields 2 and 4 have gone from
        // 1 to 2, while field 3 stays 1.
        Assert.Equal(new[] { "2", "1", "2" }, Editing.Saved("multiList", "1")[2..5]);
    }

    [AvaloniaFact]
    public async Task AClickOnAnOpeningChoosesItsPhotoAndItsPanIsKeptThroughARestart()
    {
        var (window, editor, openings) = await Multi();
        PickerStandIn.Queue(Editing.Jpeg());
        // A click on an opening without a photo opens the picker for that opening alone, answered
        // here by the queued file.
        Editing.Click(window, openings[1], new Point(10, 10));
        await Editing.Settle();
        // Opening 0 keeps an empty Location; the second entry is compared with itself, so the next
        // line is what proves a photo was set.
        Assert.Equal(new[] { "", Variables.MultiList[0].Openings[1].Location }, Variables.MultiList[0].Openings.Select(o => o.Location));
        Assert.NotEqual("", Variables.MultiList[0].Openings[1].Location);

        // Dragging the photo 30 to the left gives a positive OffsetX: the stored offset has the
        // opposite sign to the movement.
        await Editing.Drag(window, Openings(editor)[1], new Vector(-30, 0));
        await Editing.Settle();
        var opening = Variables.MultiList[0].Openings[1];
        Assert.True(opening.OffsetX > 0.05, opening.OffsetX.ToString());
        Assert.Equal(0, Variables.MultiList[0].Openings[0].OffsetX);
        // Splitting on '|' gives header, opening 0, opening 1; in an opening entry such as
        // "clicked;32.5;10;20;30;1;0;0;-1", field 6 is OffsetX, the first "0".
        Assert.Equal(opening.OffsetX, double.Parse(string.Join(";", Editing.Saved("multiList", "1")).Split('|')[2].Split(';')[6]));

        // Editing.Restart returns a new MainWindow that reopens the editor from saved state, so
        // the pan is checked both in Variables and on screen.
        window = Editing.Restart();
        editor = Assert.IsType<ProductEditor>(window.ContentArea.Content);
        await Editing.Settle();
        var restored = Openings(editor)[1];
        Assert.Equal(opening.OffsetX, Variables.MultiList[0].Openings[1].OffsetX);
        // The on-screen shift is the offset times the image width, negated: an OffsetX of 0.1 on a
        // 200-wide image gives a translate X of -20, compared to 3 decimals.
        Assert.Equal(-opening.OffsetX * restored.Child.Width, restored.GetTranslateTransform(restored.Child).X, 3);
    }

    /// <summary>A 30 x 40 mount with a 20 x 25 opening, as the Add screen makes it.</summary>
    private static async Task<(MainWindow, ProductEditor)> Mount()
    {
        var (window, _) = AddTests.SignedIn();
        var editor = Editing.Choose(window, a =>
        {
            a.MainTabs.SelectedItem = a.Mounts;
            // Index 3 is the 30 x 40 mount described in the summary.
            a.MountListBox.SelectedIndex = 3;
        });
        await Editing.Settle();
        return (window, editor);
    }

    /// <summary>
    /// Expected mount price: the bare mount for the number of mats, times 1.1 with V-groove, plus
    /// one print charge per printed image at the print type; MountPrice(3, 2, 2) is mountPrice(30,
    /// 40, 3) plus twice mountPrintPrice(20, 25, 2).
    /// </summary>
    private static double MountPrice(int mats, int printed, int printType, bool vGroove = false) =>
        Functions.mountPrice(30, 40, mats) * (vGroove ? 1.1 : 1) + printed * Functions.mountPrintPrice(20, 25, printType);

    [AvaloniaFact]
    public async Task MountQuantityImagesAndPrintTypeSetThePriceAndTheRecord()
    {
        TestApp.DesktopLifetime();
        var opened = new System.Collections.Generic.List<Window>();
        // Records every Window opened during the test so the confirmation box can be found later;
        // disposing the subscription at the end removes the handler.
        using var watch = Window.WindowOpenedEvent.AddClassHandler<Window>((w, _) => opened.Add(w));
        var (window, editor) = await Mount();
        var (first, second) = (Editing.Jpeg(), Editing.Jpeg(0, 0, 255));
        // A new mount has one mat, shown as one list item.
        Assert.Single(editor.MountListBox.Items);
        Assert.Equal(Editing.Price(MountPrice(1, 0, 1)), editor.rightPrice.Content);

        // Mat quantity sets both the number of list items and the number of image slots: the saved
        // record ends in three empty bar-separated slots, while its other fields stay as before.
        editor.rightMountMatQTY.Value = 3;
        Assert.Equal(3, editor.MountListBox.ItemCount);
        Assert.Equal(Editing.Price(MountPrice(3, 0, 1)), editor.rightPrice.Content);
        Assert.Equal("30;40;20;25;1;1;1;1;-1|||", string.Join(";", Editing.Saved("mountList", "1")));

        // Both files are queued so one Choose images click fills the first two slots in order.
        PickerStandIn.Queue(first, second);
        Editing.Click(window, editor.rightMount.GetLogicalDescendantsOf<Button>().Single(b => b.Content as string == "Choose images"));
        await Editing.Settle();
        // The third slot is still empty; its null Location is read as "" here.
        Assert.Equal(new[] { first, second, "" }, Variables.MountList[0].images.Select(i => i.Location ?? ""));
        // Adding images moves the print type from index 0 to 1, so the price now counts two prints
        // at type 2.
        Assert.Equal(1, editor.rightMountPrintTypeDrop.SelectedIndex);
        Assert.Equal(Editing.Price(MountPrice(3, 2, 2)), editor.rightPrice.Content);
        Assert.NotNull(((ProductEditor.MountItem)editor.MountListBox.Items[1]).TheImage);

        // Print type index 2 and V-groove turn saved field 5 to 3 and field 7 to 2, and the price
        // takes the 1.1 factor.
        Editing.Pick(editor.rightMountPrintTypeDrop, 2);
        Editing.Click(window, editor.rightMountVGroove);
        Assert.Equal(Editing.Price(MountPrice(3, 2, 3, vGroove: true)), editor.rightPrice.Content);
        Assert.Equal(new[] { "3", "1", "2" }, Editing.Saved("mountList", "1")[5..8]);

        // Choosing index 0 while images exist opens a confirmation box instead of applying the
        // change at once.
        Editing.Pick(editor.rightMountPrintTypeDrop, 0);
        var box = opened.Single(w => w is not MainWindow);
        Assert.Contains("This will remove all images from the mounts, are you sure?", string.Join(" ", box.GetLogicalDescendantsText()));
        // Runs queued UI work so the box's buttons exist before they are searched for.
        Dispatcher.UIThread.RunJobs();
        Editing.Click(box, box.GetVisualDescendants().OfType<Button>().Single(b => b.Content as string == "Yes"));
        await Editing.Settle();
        // Yes empties every slot; the price loses its print part but keeps V-groove, and the
        // record is back to 1 in field 5 while field 7 keeps 2.
        Assert.All(Variables.MountList[0].images, i => Assert.Equal("", i.Location));
        Assert.Equal(Editing.Price(MountPrice(3, 0, 1, vGroove: true)), editor.rightPrice.Content);
        Assert.Equal("30;40;20;25;1;1;1;2;-1|||", string.Join(";", Editing.Saved("mountList", "1")));
    }

    [AvaloniaFact]
    public async Task ATappedOrDroppedMatTakesItsImageAndTheMountComesBackAfterRestarts()
    {
        var (window, _) = await Mount();
        // The mount saved by Mount is reloaded by a restart before any edit, so these steps run on
        // a restored record.
        window = Editing.Restart();
        var editor = Assert.IsType<ProductEditor>(window.ContentArea.Content);
        await Editing.Settle();
        // A mount with no images comes back at print type index 0.
        Assert.Equal(0, editor.rightMountPrintTypeDrop.SelectedIndex);
        editor.rightMountMatQTY.Value = 3;
        var (tapped, dropped) = (Editing.Jpeg(), Editing.Jpeg(0, 0, 255));

        PickerStandIn.Queue(tapped);
        // Tapping the second mat takes the queued photo for it; the drop then fills the third,
        // leaving the first empty.
        Editing.Click(window, editor.MountListBox.ContainerFromIndex(1));
        await Editing.Settle();
        Editing.Drop(window, editor.MountListBox.ContainerFromIndex(2), dropped);
        await Editing.Settle();

        Assert.Equal(new[] { "", tapped, dropped }, Variables.MountList[0].images.Select(i => i.Location ?? ""));
        // Images arriving raise PrintType to 2, which the dropdown shows as index 1.
        Assert.Equal(2, Variables.MountList[0].PrintType);
        Assert.Equal(Editing.Price(MountPrice(3, 2, 2)), editor.rightPrice.Content);

        // A second restart must keep the slot order, PrintType, the mat count and the price.
        window = Editing.Restart();
        editor = Assert.IsType<ProductEditor>(window.ContentArea.Content);
        await Editing.Settle();
        Assert.Equal(new[] { "", tapped, dropped }, Variables.MountList[0].images.Select(i => i.Location));
        Assert.Equal((3, 1), (editor.MountListBox.ItemCount, editor.rightMountPrintTypeDrop.SelectedIndex));
        Assert.Equal(Editing.Price(MountPrice(3, 2, 2)), editor.rightPrice.Content);
    }

    [AvaloniaFact]
    public async Task ContinueRefusesAMultiWithAnEmptyOpeningThenShowsItsPreviewInTheCart()
    {
        var (window, editor, openings) = await Multi();
        // Only opening 0 is filled, so Continue meets an empty opening.
        Editing.Drop(window, openings[0], Editing.Jpeg(), new Point(10, 10));
        await Editing.Settle();
        var next = editor.GetLogicalDescendantsOf<Button>().Single(b => b.Content as string == "Continue");

        Editing.Click(window, next);

        // The refusal leaves the editor in place, and the warning's OK must be pressed before the
        // second opening can take a drop.
        Assert.Contains("A multi is missing an image", Editing.Warning(editor));
        Assert.Same(editor, window.ContentArea.Content);
        Editing.Click(window, window.GetVisualDescendants().OfType<Button>().Single(b => b.Content as string == "OK"));
        Editing.Drop(window, Openings(editor)[1], Editing.Jpeg(), new Point(10, 10));
        await Editing.Settle();
        Editing.Click(window, next);
        // With both openings filled Continue opens the cart; UpdateLayout realizes the list rows
        // so the single row's preview Image can be found.
        var cart = Assert.IsType<ShoppingCart.ShoppingCart>(window.ContentArea.Content);
        window.UpdateLayout();
        var row = cart.itemListBox.GetVisualDescendants().OfType<ShoppingCart.ShoppingCartItemView>().Single();
        Assert.NotNull(row.GetVisualDescendants().OfType<Image>().Single().Source);
    }

    [AvaloniaFact]
    public async Task NoToClearingTheMountImagesKeepsThePrintTypeAndThePrice()
    {
        TestApp.DesktopLifetime();
        var opened = new System.Collections.Generic.List<Window>();
        using var watch = Window.WindowOpenedEvent.AddClassHandler<Window>((w, _) => opened.Add(w));
        var (window, editor) = await Mount();
        var photo = Editing.Jpeg();
        PickerStandIn.Queue(photo);
        Editing.Click(window, editor.rightMount.GetLogicalDescendantsOf<Button>().Single(b => b.Content as string == "Choose images"));
        await Editing.Settle();
        // One image raises PrintType from 1 to 2, as in the tests above.
        Assert.Equal(2, Variables.MountList[0].PrintType);

        Editing.Pick(editor.rightMountPrintTypeDrop, 0);
        var box = opened.Single(w => w is not MainWindow);
        Dispatcher.UIThread.RunJobs();
        // No must undo the dropdown change: PrintType, the dropdown index, the image and saved
        // field 5 all stay as they were.
        Editing.Click(box, box.GetVisualDescendants().OfType<Button>().Single(b => b.Content as string == "No"));
        await Editing.Settle();

        Assert.Equal(2, Variables.MountList[0].PrintType);
        Assert.Equal(1, editor.rightMountPrintTypeDrop.SelectedIndex);
        Assert.Equal(photo, Variables.MountList[0].images[0].Location);
        Assert.Equal("2", Editing.Saved("mountList", "1")[5]);
        // One mat with one print at type 2 and no V-groove.
        Assert.Equal(Editing.Price(MountPrice(1, 1, 2)), editor.rightPrice.Content);
    }
}
