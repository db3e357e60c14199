/*
 * Drives the Add screen as a user does. Each test starts a new user in inches through SignedIn,
 * sets list selections and bottom-slider inputs, then presses Choose or double-taps a row. It then
 * checks three things: the product lists on Variables, the settings file read back from disk by
 * Saved, and which screen the window shows. Sizes typed in inches must come back in centimetres,
 * so 12 x 16 in becomes 30.48 x 40.64 cm. A refused product must leave every list empty and the
 * Add screen in place.
 */
using System.Configuration;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Xunit;
using ZalraFen.ProductAdd;
using ZalraFen.ProductAdd.Models;

namespace ZalraFen.Tests;

public class AddTests
{
    /// <summary>A new user (settings in inches, as the settings file starts) signed in on the Add screen.</summary>
    internal static (MainWindow, ProductAdder) SignedIn()
    {
        TestApp.FreshDataFolder();
        // The first window is built and dropped before the user id and e-mail are written. Only
        // the second, built after the save, is shown and expected to open on the ProductAdder.
        new MainWindow();
        Variables._config.AppSettings.Settings["userId"].Value = "7";
        Variables._config.AppSettings.Settings["userEmail"].Value = "trade@example.com";
        Variables._config.Save(ConfigurationSaveMode.Modified);
        var window = new MainWindow();
        window.Show();
        // Runs the pending UI-thread work so the window's content is in place before its type is
        // checked.
        Dispatcher.UIThread.RunJobs();
        return (window, Assert.IsType<ProductAdder>(window.ContentArea.Content));
    }

    /// <summary>
    /// Reads the file again instead of Variables._config, so it proves what reached disk; the
    /// null-conditional gives null when the key is absent.
    /// </summary>
    private static string Saved(string section, string key) =>
        ((AppSettingsSection)ConfigurationManager.OpenExeConfiguration(Variables.configFile).GetSection(section)).Settings[key]?.Value;

    /// <summary>
    /// Single fails the test if the screen has no Choose button or more than one; raising Click
    /// directly needs no pointer input.
    /// </summary>
    private static void Choose(ProductAdder adder) =>
        adder.GetVisualDescendants().OfType<Button>().Single(b => b.Name == "ChooseButton").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

    [AvaloniaFact]
    public void CustomCanvasInInchesIsStoredInCentimetresAndOpensTheEditor()
    {
        var (window, adder) = SignedIn();
        Assert.True(Variables.InInches);
        // Rows 0 to 2 are the new-item header, the custom entry and a heading. The sizes after
        // them are earlier orders shown in inches, for example 60 cm / 2.54 = 23.62.
        Assert.Equal(new[] { "New Canvas", "Custom", "Previously Ordered Canvas Sizes", "23.62 x 15.75", "19.69 x 19.69" },
            adder.CanvasList.Select(i => i.MainText));

        // Picking the custom entry must slide the bottom panel up with its size inputs.
        adder.CanvasListBox.SelectedIndex = 1;
        Assert.Contains("SliderUp", adder.BottomSlider.Classes);
        Assert.True(adder.BottomSliderMain.IsVisible);
        adder.BottomSliderMainWidth.Value = 12;
        adder.BottomSliderMainHeight.Value = 16;
        Choose(adder);

        var canvas = Assert.Single(Variables.CanvasList);
        // 12 in x 2.54 = 30.48 cm and 16 in x 2.54 = 40.64 cm.
        Assert.Equal((30.48m, 40.64m), (canvas.Width, canvas.Height));
        // The record opens with an empty photo field and gives height before width; "1" is the
        // first key of an empty section.
        Assert.Equal(";40.64;30.48;3;1;1;0;1;0;0;0;0;0;-1", Saved("canvasList", "1"));
        var editor = Assert.IsType<ProductEdit.ProductEditor>(window.ContentArea.Content);
        Assert.Equal("LeftMenuCanvases", editor.currentLeftMenu);

        // With the list cleared, a new window must reload the product from the saved settings and
        // start in the editor.
        Variables.CanvasList.Clear();
        var restarted = new MainWindow();
        Assert.IsType<ProductEdit.ProductEditor>(restarted.ContentArea.Content);
        Assert.Equal(30.48m, Assert.Single(Variables.CanvasList).Width);
    }

    [AvaloniaFact]
    public void UnitsDropDownSwitchesToCentimetresAndTheCaptionsFollow()
    {
        var (_, adder) = SignedIn();
        var units = adder.MainTabs.GetVisualDescendants().OfType<ComboBox>().Single();

        units.SelectedIndex = 0;

        Assert.False(Variables.InInches);
        Assert.Equal("False", ConfigurationManager.OpenExeConfiguration(Variables.configFile).AppSettings.Settings["InInches"].Value);
        Assert.Equal("60 x 40", adder.CanvasList[3].MainText);
        Assert.Equal("40 x 30 (25 x 20)", adder.MountList[3].MainText);
    }

    [AvaloniaFact]
    public void DoubleTappedPresetFrameIsAdded()
    {
        var (window, adder) = SignedIn();
        adder.MainTabs.SelectedItem = adder.Frames;
        // Index 3 is expected to be the 30 x 40 cm preset, and a double tap adds it without
        // Choose.
        adder.FrameListBox.SelectedIndex = 3;

        adder.FrameListBox.RaiseEvent(new TappedEventArgs(InputElement.DoubleTappedEvent, null));

        var frame = Assert.Single(Variables.FrameList);
        Assert.Equal((30m, 40m, 5m, 1), (frame.Width, frame.Height, frame.MatWidth, frame.MouldingIndex));
        Assert.Equal(";40;30;5;1;1;1;0;0;1;0;0;-1", Saved("frameList", "1"));
        Assert.Equal("LeftMenuFrames", Assert.IsType<ProductEdit.ProductEditor>(window.ContentArea.Content).currentLeftMenu);
    }

    [AvaloniaFact]
    public void MultiLayoutRaisesItsSizesAndTheChosenSizeIsAdded()
    {
        var (_, adder) = SignedIn();
        adder.MainTabs.SelectedItem = adder.Multis;
        // Picked by caption rather than by index, so the layouts' order does not matter.
        adder.MultiListBox.SelectedItem = adder.MultiList.OfType<MultiItems>().Single(m => m.MainText == "Two Portrait");

        Assert.True(adder.BottomSliderMulti.IsVisible);
        // The layout's sizes fill the combo box in inches: 50 x 40 cm and 60 x 50 cm.
        Assert.Equal(new[] { "19.69 x 15.75", "23.62 x 19.69" }, adder.BottomSliderMultiSize.Items.Cast<ComboBoxItem>().Select(i => (string)i.Content));
        adder.BottomSliderMultiSize.SelectedIndex = 1;
        Choose(adder);

        var multi = Assert.Single(Variables.MultiList);
        // Worked check with 20 x 30 openings in a 60 x 50 frame: 7.5 + 20 + 5 + 20 + 7.5 = 60
        // across and 10 + 30 + 10 = 50 down, so the second opening starts at 32.5.
        Assert.Equal((60m, 50m, 2), (multi.Width, multi.Height, multi.Openings.Length));
        Assert.Equal((32.5m, 10m, 20m, 30m, 1), (multi.Openings[1].XPos, multi.Openings[1].YPos, multi.Openings[1].Width, multi.Openings[1].Height, multi.Openings[1].Key));
        // The frame's record comes first, then one '|'-separated record per opening, each
        // beginning with an empty field.
        Assert.Equal("50;60;1;1;1;0;0;-1|;7.5;10;20;30;1;0;0;-1|;32.5;10;20;30;1;0;0;-1", Saved("multiList", "1"));
    }

    [AvaloniaFact]
    public void CustomMountIsAddedWithItsPrintSize()
    {
        var (_, adder) = SignedIn();
        adder.MainTabs.SelectedItem = adder.Mounts;
        adder.MountListBox.SelectedIndex = 1;
        Assert.True(adder.BottomSliderMount.IsVisible);
        // Mount sizes are plain text boxes, unlike the canvas number inputs, so the refusal case
        // below can type a word into one.
        adder.BottomSliderMountWidth.Text = "12";
        adder.BottomSliderMountHeight.Text = "16";
        adder.BottomSliderMountPrintWidth.Text = "8";
        adder.BottomSliderMountPrintHeight.Text = "10";

        Choose(adder);

        var mount = Assert.Single(Variables.MountList);
        Assert.Equal((30.48m, 40.64m, 20.32m, 25.4m), (mount.Width, mount.Height, mount.OpeningWidth, mount.OpeningHeight));
        Assert.Single(mount.images);
        // Mount records start with width, unlike canvas and frame records, and keep two decimals,
        // so 25.4 is saved as 25.40.
        Assert.StartsWith("30.48;40.64;20.32;25.40;", Saved("mountList", "1"));
    }

    /// <summary>
    /// Three refusals: a selected heading, a custom canvas with only its width set, and a custom
    /// mount whose print height is not a number.
    /// </summary>
    [AvaloniaTheory]
    [InlineData("canvas")]
    [InlineData("mount")]
    [InlineData("heading")]
    public void AnEmptyOrNonNumberCustomSizeOrASelectedHeadingAddsNothing(string type)
    {
        var (window, adder) = SignedIn();
        if (type == "heading")
            adder.CanvasListBox.SelectedIndex = 2;
        else if (type == "canvas")
        {
            adder.CanvasListBox.SelectedIndex = 1;
            adder.BottomSliderMainWidth.Value = 12;
        }
        else
        {
            adder.MainTabs.SelectedItem = adder.Mounts;
            adder.MountListBox.SelectedIndex = 1;
            adder.BottomSliderMountWidth.Text = "12";
            adder.BottomSliderMountHeight.Text = "16";
            adder.BottomSliderMountPrintWidth.Text = "8";
            adder.BottomSliderMountPrintHeight.Text = "ten";
        }

        Choose(adder);

        // Both lists are checked in every case, and the window must still show the same adder.
        Assert.Empty(Variables.CanvasList);
        Assert.Empty(Variables.MountList);
        Assert.Same(adder, window.ContentArea.Content);
    }
}
