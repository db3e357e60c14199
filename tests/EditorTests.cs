/*
 * Drives the product editor through a headless Avalonia window, as a user would, and checks its
 * on-screen state, its static item lists and the settings file it writes. PickerStandIn answers
 * file-picker requests from a static queue of paths, and Editing wraps clicks, drags, drops,
 * typing and restarts as reusable steps. Each test starts from AddTests.SignedIn, builds items
 * through the Add screen, then reads back Variables lists, control properties and the
 * ';'-separated values under settings keys. Several steps need the dispatcher flushed or a delay
 * before their effects can be asserted.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Platform;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Input.Raw;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using Avalonia.VisualTree;
using ImageMagick;
using Xunit;
using ZalraFen.ProductAdd;
using ZalraFen.ProductEdit;

namespace ZalraFen.Tests;

/// <summary>
/// Stands in for the system file picker, which the headless platform does not have: the next
/// picker opened hands back the files queued in <see cref="Picked"/> (none when the queue is empty,
/// as a cancelled picker does); everything else is the headless platform's own storage.
/// </summary>
public class PickerStandIn : DispatchProxy
{
    /// <summary>
    /// Static, so every proxy reads the same queue whichever window created it; an opened picker
    /// empties it, so each queued batch is answered once.
    /// </summary>
    public static readonly List<string> Picked = new();
    /// <summary>
    /// The headless storage provider's type is not public, so it is found by name and built by
    /// reflection; every call other than opening a picker is forwarded to it.
    /// </summary>
    private static readonly IStorageProvider Headless = (IStorageProvider)Activator.CreateInstance(
        typeof(IStorageProvider).Assembly.GetType("Avalonia.Platform.Storage.NoopStorageProvider"));

    /// <summary>
    /// DispatchProxy routes each IStorageProvider member through here, with the interface's
    /// MethodInfo and arguments.
    /// </summary>
    protected override object Invoke(MethodInfo method, object[] args)
    {
        if (method.Name != nameof(IStorageProvider.OpenFilePickerAsync))
            return method.Invoke(Headless, args);
        // Resolves each queued path to a storage file by blocking on the headless provider's
        // lookup.
        var files = Picked.Select(p => Headless.TryGetFileFromPathAsync(new Uri(p)).Result).ToList();
        Picked.Clear();
        // A real picker answers after the click that opened it has been handled.
        return Task.Run<IReadOnlyList<IStorageFile>>(() => files);
    }

    /// <summary>
    /// Handed to Avalonia so that each TopLevel asking for storage gets a fresh PickerStandIn
    /// proxy.
    /// </summary>
    private class Factory : IStorageProviderFactory
    {
        /// <summary>
        /// Create builds a proxy object implementing IStorageProvider whose calls all land in
        /// Invoke.
        /// </summary>
        public IStorageProvider CreateProvider(TopLevel topLevel) => Create<IStorageProvider, PickerStandIn>();
    }

    /// <summary>
    /// Registers the stand-in with Avalonia for the running test (its registry is not in the public
    /// reference assembly); a window keeps the storage it first asked for.
    /// </summary>
    public static void Queue(params string[] files)
    {
        // Reflection equivalent of
        // AvaloniaLocator.CurrentMutable.Bind<IStorageProviderFactory>().ToConstant(new
        // Factory()); it runs again on every call, replacing the earlier binding.
        var locator = typeof(AvaloniaLocator).GetProperty("CurrentMutable").GetValue(null);
        var binding = locator.GetType().GetMethod("Bind").MakeGenericMethod(typeof(IStorageProviderFactory)).Invoke(locator, null);
        binding.GetType().GetMethod("ToConstant").MakeGenericMethod(typeof(Factory)).Invoke(binding, new object[] { new Factory() });
        // Files are appended, so two Queue calls before one picker opens are answered together.
        Picked.AddRange(files);
    }
}

/// <summary>Steps of the editor's jobs, done the way a user does them on screen.</summary>
internal static class Editing
{
    /// <summary>A landscape photo of one colour, in a folder of its own.</summary>
    public static string Jpeg(byte red = 255, byte green = 0, byte blue = 0)
    {
        // A fresh temporary subdirectory per call means two photos never share a path, so a test
        // can tell them apart by Location.
        var path = Path.Combine(Directory.CreateTempSubdirectory("photo").FullName, "photo.jpg");
        // 800 by 600 gives the landscape shape; JPEG is lossy, so colour checks on these photos
        // use tolerances such as R > 240 rather than exact values.
        using var image = new MagickImage(new MagickColor(red, green, blue), 800, 600);
        image.Write(path);
        return path;
    }

    /// <summary>Picks an entry on the Add screen's open tab and presses Choose.</summary>
    public static ProductEditor Choose(MainWindow window, Action<ProductAdder> pick)
    {
        // Registers the picker factory with an empty queue before the editor appears, so its
        // window's storage goes through PickerStandIn and a later Queue(path) can answer a click
        // on the photo area.
        PickerStandIn.Queue();
        var adder = Assert.IsType<ProductAdder>(window.ContentArea.Content);
        pick(adder);
        // Raises Click directly on the button rather than moving the mouse, then flushes the
        // dispatcher so the screen switch has happened before ContentArea is read.
        adder.GetLogicalDescendantsOf<Button>().Single(b => b.Name == "ChooseButton").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Dispatcher.UIThread.RunJobs();
        return Assert.IsType<ProductEditor>(window.ContentArea.Content);
    }

    /// <summary>The "+" of a left menu entry: opens the Add screen for another product of that type.</summary>
    public static ProductAdder Plus(MainWindow window, DockPanel entry)
    {
        // The entry holds exactly one button, its "+", so Single both finds it and fails the test
        // if the layout changes.
        Click(window, entry.GetLogicalDescendantsOf<Button>().Single());
        return Assert.IsType<ProductAdder>(window.ContentArea.Content);
    }

    /// <summary>The previews wait half a second for layout before their snapshot.</summary>
    public static Task Settle() => Task.Delay(700);

    /// <summary>
    /// Offset is in the control's own coordinates and defaults to its centre; TranslatePoint
    /// returns null when the control shares no visual tree with the window, and .Value then throws.
    /// </summary>
    public static Point Centre(TopLevel window, Visual control, Point? offset = null) =>
        control.TranslatePoint(offset ?? new Point(control.Bounds.Width / 2, control.Bounds.Height / 2), window).Value;

    /// <summary>
    /// Moves onto the point before pressing so pointer-over state is set, then flushes queued UI
    /// work so the click's effects can be asserted straight away.
    /// </summary>
    public static void Click(TopLevel window, Visual control, Point? offset = null)
    {
        var at = Centre(window, control, offset);
        window.MouseMove(at);
        window.MouseDown(at, MouseButton.Left);
        window.MouseUp(at, MouseButton.Left);
        Dispatcher.UIThread.RunJobs();
    }

    /// <summary>
    /// The press and the single move of `by` are 150 ms apart; the release lands at the moved
    /// point.
    /// </summary>
    public static async Task Drag(MainWindow window, Visual control, Vector by)
    {
        var at = Centre(window, control);
        window.MouseMove(at);
        window.MouseDown(at, MouseButton.Left);
        await Task.Delay(150);
        window.MouseMove(at + by);
        window.MouseUp(at + by, MouseButton.Left);
        Dispatcher.UIThread.RunJobs();
    }

    /// <summary>Drops a file from another program onto the window at a control's centre.</summary>
    public static void Drop(MainWindow window, Visual control, string file, Point? offset = null)
    {
        // The file is resolved through the window's own storage provider, so the drop carries the
        // same kind of storage item a picker would.
        var data = new DataTransfer();
        data.Add(DataTransferItem.CreateFile(window.StorageProvider.TryGetFileFromPathAsync(new Uri(file)).Result));
        var at = Centre(window, control, offset);
        // DragEnter comes before Drop, as in a real drag, and Copy is the only effect offered.
        window.DragDrop(at, RawDragEventType.DragEnter, data, DragDropEffects.Copy);
        window.DragDrop(at, RawDragEventType.Drop, data, DragDropEffects.Copy);
        Dispatcher.UIThread.RunJobs();
    }

    /// <summary>Types into a size box and leaves it with Enter.</summary>
    public static void Type(TextBox box, string text)
    {
        // Setting Text directly skips per-keystroke input; the Enter key event is what makes the
        // editor read the box. The dispatcher is not flushed here, so assertions that follow see
        // only synchronous effects.
        box.Text = text;
        box.RaiseEvent(new KeyEventArgs { RoutedEvent = InputElement.KeyDownEvent, Key = Key.Enter });
    }

    public static void Pick(ComboBox drop, int index)
    {
        // Sets the index, then opens and closes the list, so code that reacts when the list opens
        // or closes sees the new index as it would after a user's choice.
        drop.SelectedIndex = index;
        drop.IsDropDownOpen = true;
        drop.IsDropDownOpen = false;
    }

    /// <summary>
    /// Each entry is the tab's size text, for example "23.62x15.75\"" for a 40 by 60 cm item shown
    /// in inches (60 / 2.54 = 23.62, 40 / 2.54 = 15.75).
    /// </summary>
    public static string[] Tabs(ProductEditor editor) => editor.ProductTabs.Items.Cast<ProductEditor.TabItem>().Select(t => t.Text).ToArray();

    /// <summary>
    /// Formats with the current culture's currency pattern, matching how the editor's price label
    /// is compared.
    /// </summary>
    public static string Price(double amount) => $"{amount:C}";

    /// <summary>
    /// Reopens the settings file each call so the value read is what has been written to disk; it
    /// returns null when the key is absent, which is how a removed item shows.
    /// </summary>
    public static string[] Saved(string section, string key) =>
        ((AppSettingsSection)ConfigurationManager.OpenExeConfiguration(Variables.configFile).GetSection(section)).Settings[key]?.Value.Split(';');

    /// <summary>Starts the program again on the same settings file.</summary>
    public static MainWindow Restart()
    {
        // The item lists are static; without clearing them the new window would load the saved
        // items on top of the old ones and every count would double.
        Variables.CanvasList.Clear();
        Variables.FrameList.Clear();
        Variables.GlasslessList.Clear();
        Variables.MultiList.Clear();
        Variables.MountList.Clear();
        var window = new MainWindow();
        window.Show();
        Dispatcher.UIThread.RunJobs();
        return window;
    }

    public static string Warning(Control on)
    {
        // Flushes first so a message shown by the last click is already in the tree when its text
        // is gathered.
        Dispatcher.UIThread.RunJobs();
        return string.Join(" ", on.GetLogicalDescendantsText());
    }
}

public class EditorTests
{
    /// <summary>
    /// Index 3 of the canvas list yields a 40 by 60 cm canvas, which later price checks pass as
    /// canvasPrice(40, 60, false).
    /// </summary>
    private static ProductEditor Canvas(MainWindow window) => Editing.Choose(window, a => a.CanvasListBox.SelectedIndex = 3);
    private static ProductEditor Frame(MainWindow window, ProductEditor editor)
    {
        // A canvas already exists, so a frame is added through the left menu's "+"; index 3 of the
        // frame list gives the 30 by 40 cm frame used in the frame price checks.
        Editing.Plus(window, editor.LeftMenuFrames);
        return Editing.Choose(window, a => a.FrameListBox.SelectedIndex = 3);
    }

    [AvaloniaFact]
    public async Task LeftMenuShowsEachTypeWithItsTabsPanelAndPrice()
    {
        var (window, _) = AddTests.SignedIn();
        var editor = Canvas(window);
        var adder = Editing.Plus(window, editor.LeftMenuFrames);
        // The "+" of the Frames entry must open the Add screen already on its Frames tab.
        Assert.Same(adder.Frames, adder.MainTabs.SelectedItem);
        editor = Editing.Choose(window, a => a.FrameListBox.SelectedIndex = 3);
        await Editing.Settle();

        Assert.Equal("LeftMenuFrames", editor.currentLeftMenu);
        Assert.True(editor.rightFrame.IsVisible);
        Assert.False(editor.rightCanvas.IsVisible);
        Assert.Equal(new[] { "15.75x11.81\"" }, Editing.Tabs(editor));
        // Frame 30 by 40 cm shows as "15.75x11.81\"" (40 / 2.54 and 30 / 2.54), and the label must
        // equal framePrice for those sizes with the same fixed options.
        Assert.Equal(Editing.Price(Functions.framePrice(30, 40, 5, 1, 0, 1, false)), editor.rightPrice.Content);

        // Hovering the Canvases entry changes its background and shows its last child; moving onto
        // the edit area must undo both.
        window.MouseMove(Editing.Centre(window, editor.LeftMenuCanvases));
        Assert.Equal(Color.Parse("#FF2A2A29"), ((ISolidColorBrush)editor.LeftMenuCanvases.Background).Color);
        Assert.True(editor.LeftMenuCanvases.Children.Last().IsVisible);
        window.MouseMove(Editing.Centre(window, editor.editGrid));
        Assert.Equal(Color.Parse("#FF1F1F1F"), ((ISolidColorBrush)editor.LeftMenuCanvases.Background).Color);
        Assert.False(editor.LeftMenuCanvases.Children.Last().IsVisible);

        // Clicks 20 px in from the entry's corner, so the click selects the entry rather than
        // landing on its "+" at the end.
        Editing.Click(window, editor.LeftMenuCanvases, new Point(20, 20));
        await Editing.Settle();

        Assert.Equal("LeftMenuCanvases", editor.currentLeftMenu);
        Assert.True(editor.rightCanvas.IsVisible);
        Assert.False(editor.rightFrame.IsVisible);
        // The Frames entry's last child must be hidden again once it is no longer the current
        // entry.
        Assert.False(editor.LeftMenuFrames.Children.Last().IsVisible);
        Assert.Equal(new[] { "23.62x15.75\"" }, Editing.Tabs(editor));
        Assert.Equal(Editing.Price(Functions.canvasPrice(40, 60, false)), editor.rightPrice.Content);
    }

    [AvaloniaTheory]
    [InlineData("LeftMenuCanvases", "Canvases")]
    [InlineData("LeftMenuFrames", "Frames")]
    [InlineData("LeftMenuGlassless", "Glassless")]
    [InlineData("LeftMenuMultis", "Multis")]
    [InlineData("LeftMenuMounts", "Mounts")]
    public async Task AddAnotherOpensTheAddScreenOnThatTabAndCancelGoesBack(string entry, string tab)
    {
        var (window, _) = AddTests.SignedIn();
        var editor = Canvas(window);
        await Editing.Settle();

        // Each entry is found by name, and its "+" must open the Add screen on the matching tab,
        // whose Name is the second argument.
        var adder = Editing.Plus(window, (DockPanel)editor.FindControl<DockPanel>(entry));

        Assert.Equal(tab, ((TabItem)adder.MainTabs.SelectedItem).Name);
        Assert.True(adder.CancelButton.IsVisible);
        Editing.Click(window, adder.CancelButton);
        await Editing.Settle();
        // Cancel returns the very same editor object, with its single canvas, its tab and price
        // unchanged; nothing is added.
        Assert.Same(editor, window.ContentArea.Content);
        Assert.Equal(new[] { "23.62x15.75\"" }, Editing.Tabs(editor));
        Assert.Equal(Editing.Price(Functions.canvasPrice(40, 60, false)), editor.rightPrice.Content);
        Assert.Single(Variables.CanvasList);
    }

    [AvaloniaFact]
    public async Task PhotoComesFromAClickOrADropAndItsPanAndZoomAreSaved()
    {
        var (window, _) = AddTests.SignedIn();
        var editor = Canvas(window);
        await Editing.Settle();
        // The text overlay stays visible until the item has a photo.
        Assert.True(editor.TextOverlay.IsVisible);
        var clicked = Editing.Jpeg();
        var dropped = Editing.Jpeg(0, 0, 255);

        // The queued path answers the picker that a click on the edit area opens; the photo's path
        // is then the first field of the saved value under key "1".
        PickerStandIn.Queue(clicked);
        Editing.Click(window, editor.editGrid);
        await Editing.Settle();
        Assert.Equal(clicked, Variables.CanvasList[0].Location);
        Assert.Equal(clicked, Editing.Saved("canvasList", "1")[0]);
        Assert.False(editor.TextOverlay.IsVisible);
        Assert.True(editor.rightCanvas.IsEnabled);

        // A dropped file replaces the clicked photo in the same saved field.
        Editing.Drop(window, editor.editGrid, dropped);
        await Editing.Settle();
        Assert.Equal(dropped, Editing.Saved("canvasList", "1")[0]);

        // Dragging the photo 60 px left must make OffsetX positive; the restart test relates it to
        // the on-screen shift as translate X = -OffsetX * image width.
        await Editing.Drag(window, editor.OverlayImageBorder, new Vector(-60, 0));
        var centre = Editing.Centre(window, editor.OverlayImageBorder);
        // Three wheel notches are expected to give a zoom of 1.02, checked to three decimals.
        window.MouseWheel(centre, new Vector(0, 1));
        window.MouseWheel(centre, new Vector(0, 1));
        window.MouseWheel(centre, new Vector(0, 1));
        // Waits longer than Settle before reading the lists and the settings file.
        await Task.Delay(1200);

        var canvas = Variables.CanvasList[0];
        Assert.True(canvas.OffsetX > 0.05, canvas.OffsetX.ToString());
        Assert.Equal(1.02, canvas.Zoom, 3);
        var saved = Editing.Saved("canvasList", "1");
        // Saved fields 7 and 8 must hold the same zoom and offset as the in-memory canvas, parsed
        // with the current culture.
        Assert.Equal((canvas.Zoom, canvas.OffsetX), (double.Parse(saved[7]), double.Parse(saved[8])));
    }

    /// <summary>A new item of the type, with a photo dropped on it, and its size box, option and price rule.</summary>
    private static (ProductEditor, TextBox, Control, string section, int field, Func<double> price) WithPhoto(MainWindow window, string type, bool photo = true)
    {
        // A canvas is always made first, so the frame and glassless cases also carry a canvas, and
        // their own item is index 0 of its list.
        var editor = Canvas(window);
        if (type == "frame")
            editor = Frame(window, editor);
        if (type == "glassless")
        {
            Editing.Plus(window, editor.LeftMenuGlassless);
            editor = Editing.Choose(window, a => a.GlasslessListBox.SelectedIndex = 3);
        }
        if (photo)
            Editing.Drop(window, editor.editGrid, Editing.Jpeg());
        // The price rule is a closure, so it reads the item when called and reflects changes made
        // after WithPhoto returns.
        return type switch
        {
            "canvas" => (editor, editor.rightCanvasWidth, editor.rightCanvasSample, "canvasList", 6, () =>
            {
                var c = Variables.CanvasList[0];
                // Sizes are stored as decimals and converted to double for the pricing functions.
                return Functions.canvasPrice((double)c.Width, (double)c.Height, c.Sample);
            }),
            "frame" => (editor, editor.rightFrameWidth, editor.rightFrameGlassPremium, "frameList", 6, () =>
            {
                var f = Variables.FrameList[0];
                return Functions.framePrice((double)f.Width, (double)f.Height, (double)f.MatWidth, f.MatColourIndex, 0, f.GlassType, f.Sample);
            }),
            _ => (editor, editor.rightGlasslessWidth, editor.rightGlasslessCanvas, "glasslessList", 6, () =>
            {
                var g = Variables.GlasslessList[0];
                // The glassless price uses the size with the border on both sides, for example a
                // 30 cm width with a 2.54 cm border prices as 35.08.
                return Functions.glasslessPrice((double)(g.Width + 2 * g.Borderwidth), (double)(g.Height + 2 * g.Borderwidth),
                    Variables.MouldingList[g.MouldingIndex].mouldingCategory, g.PrintType, g.Sample);
            }),
        };
    }

    [AvaloniaTheory]
    [InlineData("canvas", "1")]
    [InlineData("frame", "2")]
    [InlineData("glassless", "2")]
    public async Task SizeAndOptionChangesRepriceByTheirRuleAndAreSaved(string type, string savedOption)
    {
        var (window, _) = AddTests.SignedIn();
        var (editor, width, option, section, field, price) = WithPhoto(window, type);
        await Editing.Settle();
        // Kept so the test can show that each change really moved the price, not just matched the
        // rule.
        var before = editor.rightPrice.Content;

        Editing.Type(width, "20");
        await Editing.Settle();

        // A typed 20 inches is stored in centimetres with two decimals: 20 * 2.54 = 50.80.
        Assert.Equal("50.80", Editing.Saved(section, "1")[2]);
        Assert.EndsWith("x20\"", Editing.Tabs(editor)[0]);
        Assert.Equal(Editing.Price(price()), editor.rightPrice.Content);
        Assert.NotEqual(before, editor.rightPrice.Content);
        before = editor.rightPrice.Content;

        Editing.Click(window, option);
        await Editing.Settle();

        // Saved field 6 holds the option; the expected text differs per type ("1" for the canvas
        // option, "2" for the other two).
        Assert.Equal(savedOption, Editing.Saved(section, "1")[field]);
        Assert.Equal(Editing.Price(price()), editor.rightPrice.Content);
        Assert.NotEqual(before, editor.rightPrice.Content);
    }

    /// <summary>
    /// Each row gives the text typed, the inches the box must show afterwards and the centimetres
    /// saved; the saved value is always the shown inches times 2.54.
    /// </summary>
    [AvaloniaTheory]
    [InlineData("canvas", "5", "8", "20.32")]
    [InlineData("frame", "2", "4", "10.16")]
    [InlineData("glassless", "2", "4", "10.16")]
    [InlineData("canvas", "100", "80", "203.20")]
    [InlineData("frame", "70", "56.06", "142.3924")]
    [InlineData("canvas", "2O", "15.75", "40")]
    public async Task SizeOutsideTheLimitsOrNotANumberIsPutBack(string type, string typed, string shown, string stored)
    {
        var (window, _) = AddTests.SignedIn();
        var (editor, width, _, section, _, _) = WithPhoto(window, type);
        await Editing.Settle();

        Editing.Type(width, typed);

        // Read with no dispatcher flush, so the correction must happen within the Enter key
        // handling.
        Assert.Equal(shown, width.Text);
        Assert.Equal(stored, Editing.Saved(section, "1")[2]);
    }

    [AvaloniaFact]
    public async Task CanvasWrapsDepthAndFramedCanvasMouldingsFollowTheirRules()
    {
        var (window, _) = AddTests.SignedIn();
        var (editor, _, _, _, _, _) = WithPhoto(window, "canvas");
        await Editing.Settle();
        var canvas = Variables.CanvasList[0];

        // The framed wrap sets wrap type 4, depth 4 and moulding index 3 together, disables the
        // depth list and shows a moulding list of exactly two entries.
        Editing.Click(window, editor.rightCanvasWrapFramed);
        await Editing.Settle();
        Assert.Equal((4, 4, 3), (canvas.WrapType, canvas.Depth, canvas.MouldingIndex));
        Assert.False(editor.rightCanvasBarDepthDrop.IsEnabled);
        Assert.True(editor.rightCanvasMouldingDrop.IsVisible);
        Assert.Equal(new[] { "Floating Black", "Floating Oak" }, editor.rightCanvasMouldingDrop.Items.Cast<ProductEditor.frameStyleSelectorItem>().Select(m => m.Name));
        Assert.Equal(Editing.Price(Functions.framedCanvasPrice(40, 60, 2, false)), editor.rightPrice.Content);
        // Choosing the second moulding must reprice with framedCanvasPrice for moulding 3, and
        // saved fields 3 to 5 must all read "4".
        Editing.Pick(editor.rightCanvasMouldingDrop, 1);
        await Editing.Settle();
        Assert.Equal(Editing.Price(Functions.framedCanvasPrice(40, 60, 3, false)), editor.rightPrice.Content);
        Assert.Equal(new[] { "4", "4", "4" }, Editing.Saved("canvasList", "1")[3..6]);

        // The wrap is changed and the depth picked before a single settle; the mirror wrap must
        // drop the moulding list and fall back to the plain canvas price.
        Editing.Click(window, editor.rightCanvasWrapMirror);
        Editing.Pick(editor.rightCanvasBarDepthDrop, 0);
        await Editing.Settle();
        Assert.Equal((2, 3), (canvas.WrapType, canvas.Depth));
        Assert.False(editor.rightCanvasMouldingDrop.IsVisible);
        Assert.Equal(Editing.Price(Functions.canvasPrice(40, 60, false)), editor.rightPrice.Content);

        // The colour wrap shows the main colour picker, set from the red test photo; the red and
        // green bounds allow for JPEG compression.
        Editing.Click(window, editor.rightCanvasWrapColour);
        await Editing.Settle();
        Assert.Equal(3, canvas.WrapType);
        Assert.True(editor.rightCanvasMainColourBorder.IsVisible);
        Assert.Equal(editor.rightCanvasMainColourPicker.Color, Color.FromRgb(canvas.MainColour.R, canvas.MainColour.G, canvas.MainColour.B));
        Assert.True(canvas.MainColour.R > 240 && canvas.MainColour.G < 16, canvas.MainColour.ToString());
        Assert.Equal(new[] { "3", "3" }, Editing.Saved("canvasList", "1")[3..5]);
        // Saved field 12 holds the main colour as text that MagickColor parses back to the same
        // colour.
        Assert.Equal(canvas.MainColour, new MagickColor(Editing.Saved("canvasList", "1")[12]));
    }

    [AvaloniaFact]
    public async Task EdgeColoursComeFromThePickerOrTheEyedropperAndDeleteClearsThem()
    {
        var (window, _) = AddTests.SignedIn();
        var (editor, _, _, _, _, _) = WithPhoto(window, "canvas");
        await Editing.Settle();
        var canvas = Variables.CanvasList[0];
        // On each colour border, button 0 is the eyedropper and button 1 clears the colour.
        var eyedropper = editor.rightCanvasBottomColourBorder.GetLogicalDescendantsOf<Button>()[0];
        var delete = editor.rightCanvasTopColourBorder.GetLogicalDescendantsOf<Button>()[1];

        // Setting the picker's colour in code saves at once: field 10 holds the top colour, read
        // here with no settle.
        editor.rightCanvasTopColourPicker.Color = Colors.Blue;
        Assert.Equal(MagickColors.Blue, new MagickColor(Editing.Saved("canvasList", "1")[10]));

        Editing.Click(window, eyedropper);
        Assert.True(editor.eyeDropperOn);
        // Two moves before the press make sure the pointer reports motion over the photo before
        // the click that samples it.
        window.MouseMove(Editing.Centre(window, editor.OverlayImageBorder));
        window.MouseMove(Editing.Centre(window, editor.OverlayImageBorder) + new Vector(5, 5));
        window.MouseDown(Editing.Centre(window, editor.OverlayImageBorder) + new Vector(5, 5), MouseButton.Left);
        window.MouseUp(Editing.Centre(window, editor.OverlayImageBorder) + new Vector(5, 5), MouseButton.Left);
        await Editing.Settle();
        // A sampled click turns the eyedropper off and stores the photo's red in the bottom
        // colour, field 11.
        Assert.False(editor.eyeDropperOn);
        Assert.True(canvas.BottomColour.R > 240 && canvas.BottomColour.G < 16, canvas.BottomColour.ToString());
        Assert.Equal(canvas.BottomColour, new MagickColor(Editing.Saved("canvasList", "1")[11]));

        Editing.Click(window, delete);
        await Editing.Settle();
        // Clearing the top colour nulls it in memory and writes "0" in its field, while the bottom
        // picker keeps saving.
        Assert.Null(canvas.TopColour);
        Assert.Equal("0", Editing.Saved("canvasList", "1")[10]);
        editor.rightCanvasBottomColourPicker.Color = Colors.Green;
        Assert.Equal(MagickColors.Green, new MagickColor(Editing.Saved("canvasList", "1")[11]));
    }

    [AvaloniaTheory]
    [InlineData("canvas", "A canvas is missing an image.")]
    [InlineData("frame", "A frame is missing an image")]
    [InlineData("glassless", "A glassless is missing an image")]
    public async Task ContinueWantsAPhotoOnEachItemAndThenOpensTheCart(string type, string warning)
    {
        var (window, _) = AddTests.SignedIn();
        // Starts with no photo; for frame and glassless the canvas made first by WithPhoto is
        // given a photo, so the only item missing one is the type under test.
        var (editor, _, _, _, _, _) = WithPhoto(window, type, photo: false);
        await Editing.Settle();
        var own = editor.FindControl<DockPanel>(editor.currentLeftMenu);
        var next = editor.GetLogicalDescendantsOf<Button>().Single(b => b.Content as string == "Continue");
        if (type != "canvas")
        {
            Editing.Click(window, editor.LeftMenuCanvases, new Point(20, 20));
            Editing.Drop(window, editor.editGrid, Editing.Jpeg());
            Editing.Click(window, own, new Point(20, 20));
            await Editing.Settle();
        }

        Editing.Click(window, next);
        // Continue must show the type's warning and stay on the editor until OK dismisses it.
        Assert.Contains(warning, Editing.Warning(editor));
        Assert.Same(editor, window.ContentArea.Content);
        // The OK button is searched in the window's visual tree, since the message need not be
        // under the editor's logical tree.
        Editing.Click(window, window.GetVisualDescendants().OfType<Button>().Single(b => b.Content as string == "OK"));

        Editing.Drop(window, editor.editGrid, Editing.Jpeg());
        await Editing.Settle();
        // With a photo on every item, Continue replaces the editor with the shopping cart.
        Editing.Click(window, next);
        Assert.IsType<ShoppingCart.ShoppingCart>(window.ContentArea.Content);
    }

    [AvaloniaFact]
    public async Task EachItemTabShowsItsOwnSizeOptionsAndPrice()
    {
        var (window, _) = AddTests.SignedIn();
        var (editor, _, _, _, _, _) = WithPhoto(window, "frame");
        await Editing.Settle();
        // Sample and floating are turned on for the first frame only; the second frame, index 4 of
        // the list, must start with both off.
        Editing.Click(window, editor.rightFrameSample);
        Editing.Click(window, editor.rightFrameFloating);
        Editing.Plus(window, editor.LeftMenuFrames);
        editor = Editing.Choose(window, a => a.FrameListBox.SelectedIndex = 4);
        await Editing.Settle();
        Assert.Equal((false, false), (editor.rightFrameSample.IsChecked, editor.rightFrameFloating.IsChecked));

        // Clicks near the tab header's left edge, so the click selects the tab rather than another
        // control in its header.
        Editing.Click(window, editor.ProductTabs.ContainerFromIndex(0), new Point(20, 10));
        await Editing.Settle();

        Assert.Equal(0, editor.CurrentIndex);
        // Tab 0 brings back its own width (30 cm as 11.81) and options, and its price is computed
        // with the sample flag true.
        Assert.Equal(("11.81", true, true), (editor.rightFrameWidth.Text, editor.rightFrameSample.IsChecked, editor.rightFrameFloating.IsChecked));
        Assert.Equal(Editing.Price(Functions.framePrice(30, 40, 5, 1, 0, 1, true)), editor.rightPrice.Content);
        Editing.Click(window, editor.ProductTabs.ContainerFromIndex(1), new Point(20, 10));
        await Editing.Settle();
        // Tab 1 shows the second frame's 20 cm width as 7.87 inches, with its price for 20 by 25
        // cm.
        Assert.Equal(("7.87", false, false), (editor.rightFrameWidth.Text, editor.rightFrameSample.IsChecked, editor.rightFrameFloating.IsChecked));
        Assert.Equal(Editing.Price(Functions.framePrice(20, 25, 5, 1, 0, 1, false)), editor.rightPrice.Content);
    }

    [AvaloniaTheory]
    [InlineData("canvas", "rightCanvasMeasurementDrop", "60x40cm")]
    [InlineData("frame", "rightFrameMeasurementDrop", "40x30cm")]
    [InlineData("glassless", "rightGlasslessMeasurementDrop", "60x45cm")]
    public async Task CentimetresShowTheStoredSizesAndTakeTypedOnes(string type, string drop, string tab)
    {
        var (window, _) = AddTests.SignedIn();
        var (editor, width, _, section, _, _) = WithPhoto(window, type);
        await Editing.Settle();

        // Index 0 of the measurement list switches to centimetres, which must also be written as
        // InInches "False" in the settings file.
        Editing.Pick(editor.FindControl<ComboBox>(drop), 0);

        Assert.False(Variables.InInches);
        Assert.Equal("False", ConfigurationManager.OpenExeConfiguration(Variables.configFile).AppSettings.Settings["InInches"].Value);
        // In centimetres the box shows the stored width as is, matching the second number of the
        // tab text, for example "40" from "60x40cm".
        Assert.Equal(tab.Split('x')[1].Replace("cm", ""), width.Text);
        Assert.Equal(tab, Editing.Tabs(editor).Last());
        Editing.Type(width, "50");
        // A centimetre value is saved without conversion, unlike the inch cases above.
        Assert.Equal("50", Editing.Saved(section, "1")[2]);
    }

    [AvaloniaFact]
    public async Task ARestartOpensTheSameItemsSizesOptionsAndPhotoPlacement()
    {
        var (window, _) = AddTests.SignedIn();
        var (editor, _, _, _, _, _) = WithPhoto(window, "canvas");
        await Editing.Settle();
        Editing.Click(window, editor.rightCanvasWrapMirror);
        editor.rightCanvasTopColourPicker.Color = Colors.Blue;
        await Editing.Settle();
        await Editing.Drag(window, editor.OverlayImageBorder, new Vector(-40, 0));
        editor = Frame(window, editor);
        Editing.Drop(window, editor.editGrid, Editing.Jpeg());
        await Editing.Settle();
        Editing.Click(window, editor.rightFrameGlassPremium);
        Editing.Pick(editor.rightFrameMatColourDrop, 2);
        Editing.Click(window, editor.rightFrameSample);
        Editing.Plus(window, editor.LeftMenuGlassless);
        editor = Editing.Choose(window, a => a.GlasslessListBox.SelectedIndex = 3);
        Editing.Drop(window, editor.editGrid, Editing.Jpeg());
        await Editing.Settle();
        Editing.Type(editor.rightGlasslessBorderWidth, "1");
        Editing.Pick(editor.rightGlasslessBorderColourDrop, 4);
        Editing.Click(window, editor.rightGlasslessWithoutWire);
        await Editing.Settle();
        // Captures the parts of each item that must survive a restart; Single also checks each
        // list holds exactly one item.
        object State() => (
            Variables.CanvasList.Select(c => (c.Location, c.Width, c.Height, c.WrapType, c.TopColour?.ToString(), c.Zoom, c.OffsetX, c.OffsetY)).Single(),
            Variables.FrameList.Select(f => (f.Location, f.Width, f.GlassType, f.MatColourIndex, f.Sample)).Single(),
            Variables.GlasslessList.Select(g => (g.Location, g.Width, g.Borderwidth, g.BorderColourIndex, g.WireType)).Single());
        var before = State();
        // A typed border width of 1 inch is stored as 2.54 cm; the expected colour index and wire
        // type are the values this test relies on.
        Assert.Equal((2.54m, 5, 2), (Variables.GlasslessList[0].Borderwidth, Variables.GlasslessList[0].BorderColourIndex, Variables.GlasslessList[0].WireType));
        Assert.True(Variables.CanvasList[0].OffsetX > 0);

        // Restart clears the lists and builds a new window on the same settings file, so
        // everything in State must come back from disk.
        window = Editing.Restart();
        editor = Assert.IsType<ProductEditor>(window.ContentArea.Content);
        await Editing.Settle();

        Assert.Equal(before, State());
        Assert.Equal("LeftMenuCanvases", editor.currentLeftMenu);
        Assert.False(editor.TextOverlay.IsVisible);
        Assert.True(editor.rightCanvasWrapMirror.IsChecked);
        Assert.Equal(Colors.Blue, editor.rightCanvasTopColourPicker.Color);
        // The photo's on-screen shift is rebuilt from the saved offset; for example an OffsetX of
        // 0.1 on an 800 px wide image gives a translate of -80.
        Assert.Equal(-Variables.CanvasList[0].OffsetX * editor.OverlayImage.Width, editor.OverlayImageBorder.GetTranslateTransform(editor.OverlayImage).X, 3);
        Editing.Click(window, editor.LeftMenuFrames, new Point(20, 20));
        await Editing.Settle();
        Assert.True(editor.rightFrameGlassPremium.IsChecked);
        Assert.Equal(2, editor.rightFrameMatColourDrop.SelectedIndex);
        Assert.True(editor.rightFrameSample.IsChecked);
        Editing.Click(window, editor.LeftMenuGlassless, new Point(20, 20));
        await Editing.Settle();
        // The border box shows the stored 2.54 cm back as 1 inch.
        Assert.Equal(("1", 4), (editor.rightGlasslessBorderWidth.Text, editor.rightGlasslessBorderColourDrop.SelectedIndex));
        Assert.True(editor.rightGlasslessWithoutWire.IsChecked);
    }

    [AvaloniaFact]
    public async Task RemovingItemsFallsBackToAnotherItemThenTypeThenTheAddScreen()
    {
        var (window, _) = AddTests.SignedIn();
        var editor = Canvas(window);
        Editing.Plus(window, editor.LeftMenuCanvases);
        editor = Editing.Choose(window, a => a.CanvasListBox.SelectedIndex = 4);
        editor = Frame(window, editor);
        await Editing.Settle();
        // Picks the n-th "x" among the current tabs; it reads the editor variable, so it follows
        // any reassignment.
        Button Remove(int tab) => editor.ProductTabs.GetVisualDescendants().OfType<Button>().Where(b => (string)b.Content == "x").ElementAt(tab);

        // Removing the only frame deletes it from the list and the settings file and falls back to
        // the canvases, whose two tabs are 40 by 60 and 50 by 50 cm (19.69 = 50 / 2.54).
        Editing.Click(window, Remove(0));
        await Editing.Settle();
        Assert.Empty(Variables.FrameList);
        Assert.Null(Editing.Saved("frameList", "1"));
        Assert.Equal("LeftMenuCanvases", editor.currentLeftMenu);
        Assert.Equal(new[] { "23.62x15.75\"", "19.69x19.69\"" }, Editing.Tabs(editor));

        // Removing the second canvas leaves the first selected, at index 0, with its own price
        // shown.
        Editing.Click(window, Remove(1));
        await Editing.Settle();
        Assert.Equal(new[] { "23.62x15.75\"" }, Editing.Tabs(editor));
        Assert.Equal(0, editor.CurrentIndex);
        Assert.Equal(Editing.Price(Functions.canvasPrice(40, 60, false)), editor.rightPrice.Content);

        // Removing the last item of every type returns to the Add screen.
        Editing.Click(window, Remove(0));
        Assert.Empty(Variables.CanvasList);
        Assert.IsType<ProductAdder>(window.ContentArea.Content);
    }

    [AvaloniaFact]
    public async Task AMirrorWrappedCanvasWhosePhotoIsGoneStillGetsItsPreview()
    {
        var (window, _) = AddTests.SignedIn();
        var (editor, _, _, _, _, _) = WithPhoto(window, "canvas");
        await Editing.Settle();
        Editing.Click(window, editor.rightCanvasWrapMirror);
        // The two settles give the mirror preview time to be built and cached before the photo is
        // deleted.
        await Editing.Settle();
        await Editing.Settle();
        File.Delete(Variables.CanvasList[0].Location);
        var key = Variables.CanvasList[0].Key;
        // The cached thumbnail object is kept so the test can show that a new one was made after
        // the restart.
        var before = Variables.thumbCache["canvas"][key];

        window = Editing.Restart();
        editor = Assert.IsType<ProductEditor>(window.ContentArea.Content);
        await Editing.Settle();

        // With its photo gone the canvas keeps its mirror wrap, shows the text overlay again, and
        // must still get a freshly built thumbnail.
        Assert.Equal(2, Variables.CanvasList[0].WrapType);
        Assert.True(editor.TextOverlay.IsVisible);
        Assert.NotSame(before, Variables.thumbCache["canvas"][key]);
    }

    [AvaloniaFact]
    public async Task APhotoDroppedAfterEveryItemIsRemovedIsIgnored()
    {
        var (window, _) = AddTests.SignedIn();
        var editor = Canvas(window);
        await Editing.Settle();
        // Removing the only canvas leaves the editor with no items and opens the Add screen;
        // Cancel then goes back to that empty editor.
        Editing.Click(window, editor.ProductTabs.GetVisualDescendants().OfType<Button>().Single(b => (string)b.Content == "x"));
        var adder = Assert.IsType<ProductAdder>(window.ContentArea.Content);
        adder.CancelButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        editor = Assert.IsType<ProductEditor>(window.ContentArea.Content);
        // Lays out the empty editor so the edit area has bounds for the drop point.
        window.UpdateLayout();

        Editing.Drop(window, editor.editGrid, Editing.Jpeg());
        await Editing.Settle();

        // With no item to receive it, the drop adds nothing and the editor stays on screen.
        Assert.Empty(Variables.CanvasList);
        Assert.Same(editor, window.ContentArea.Content);
    }

    [AvaloniaFact]
    public async Task TurningTheEyedropperOffLeavesThePickersSavingTheirColours()
    {
        var (window, _) = AddTests.SignedIn();
        var (editor, _, _, _, _, _) = WithPhoto(window, "canvas");
        await Editing.Settle();
        var top = editor.rightCanvasTopColourBorder.GetLogicalDescendantsOf<Button>()[0];
        var bottom = editor.rightCanvasBottomColourBorder.GetLogicalDescendantsOf<Button>()[0];

        // A second click on the same eyedropper turns it off, and the top picker must then save as
        // before.
        Editing.Click(window, top);
        Editing.Click(window, top);
        await Editing.Settle();
        Assert.False(editor.eyeDropperOn);
        editor.rightCanvasTopColourPicker.Color = Colors.Blue;
        Assert.Equal(MagickColors.Blue, new MagickColor(Editing.Saved("canvasList", "1")[10]));

        // Turning on one eyedropper and then pressing the other must also leave it off, and both
        // pickers keep saving to fields 10 and 11.
        Editing.Click(window, top);
        Editing.Click(window, bottom);
        await Editing.Settle();
        Assert.False(editor.eyeDropperOn);
        editor.rightCanvasTopColourPicker.Color = Colors.Red;
        editor.rightCanvasBottomColourPicker.Color = Colors.Green;
        Assert.Equal(MagickColors.Red, new MagickColor(Editing.Saved("canvasList", "1")[10]));
        Assert.Equal(MagickColors.Green, new MagickColor(Editing.Saved("canvasList", "1")[11]));
    }

    [AvaloniaFact]
    public async Task UnderACommaCultureTheSizeBoxTakesTheCommaAndPutsBackADottedSize()
    {
        // CurrentCulture is kept and restored in finally, because it stays set on the test thread
        // and would affect later number parsing and price formatting.
        var culture = CultureInfo.CurrentCulture;
        // A copy of the invariant culture with the separators swapped, so only the decimal and
        // group separators differ from the default.
        var comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        comma.NumberFormat.NumberDecimalSeparator = ",";
        comma.NumberFormat.NumberGroupSeparator = ".";
        CultureInfo.CurrentCulture = comma;
        try
        {
            var (window, _) = AddTests.SignedIn();
            var (editor, width, _, _, _, _) = WithPhoto(window, "frame");
            await Editing.Settle();
            // The stored 30 cm frame width is shown as 11.81 inches with the culture's comma.
            Assert.Equal("11,81", width.Text);

            // Under this culture the dotted "12.5" is rejected: the box returns to "11,81" and the
            // stored width stays 30.
            Editing.Type(width, "12.5");
            Assert.Equal(("11,81", 30m), (width.Text, Variables.FrameList[0].Width));

            // The comma form is accepted: 12.5 inches is stored as 12.5 * 2.54 = 31.75 cm.
            Editing.Type(width, "12,5");
            Assert.Equal(31.75m, Variables.FrameList[0].Width);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }
}
