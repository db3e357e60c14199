/*
 * Event handlers for the glassless, multi and mount option panels on the right of ProductEditor,
 * plus the checkSizes helper that tidies and clamps size boxes. Each handler reads its control and
 * writes the value into the entry at CurrentIndex in Variables.GlasslessList, MultiList or
 * MountList. It then calls SaveChanges, and usually setupFrame, setupMulti or setupMount with
 * false. Sizes are stored in centimetres and converted with the factor 2.54 whenever
 * Variables.InInches is set. When code changes a drop's selection itself, it first unhooks that
 * drop's handler so the change does not rerun it. A mount's print type and its chosen images are
 * kept in step: print type 1 clears the images, and choosing images turns type 1 into 2.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Globalization;
using Avalonia;
using System.Runtime.Serialization.Json;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Platform.Storage;
using MsBox.Avalonia;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;
using MsBox.Avalonia.Models;
using Point = Avalonia.Point;

namespace ZalraFen.ProductEdit;

public partial class ProductEditor : UserControl
{
    private void RightGlasslessBorderWidth_OnLostFocus(object sender, RoutedEventArgs e)
    {
        // Only the border box is checked here. It must be digits, then at most one decimal mark of
        // the current culture, then more digits. "12.5" and "12." pass, while ".5" and "12cm"
        // fail.
        if (!Regex.IsMatch(rightGlasslessBorderWidth.Text, "^[0-9]+(" + Regex.Escape(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator) + ")?[0-9]*$"))
        {
            // Bad input is thrown away by writing the stored border back into the box. In inches,
            // a stored 5 cm shows as 5 / 2.54 = 1.9685…, formatted "1.97".
            if (Variables.InInches)
            {
                rightGlasslessBorderWidth.Text =
                    (Variables.GlasslessList[CurrentIndex].Borderwidth / 2.54M).ToString("0.##");
            }
            else
            {
                rightGlasslessBorderWidth.Text = Variables.GlasslessList[CurrentIndex].Borderwidth.ToString();
            }

            return;
        }

        // checkSizes may rewrite all three boxes, so the parses below read the values after
        // clamping.
        checkSizes(rightGlasslessWidth, rightGlasslessHeight, rightGlasslessBorderWidth);
        // Width and height are only written when the border differs from the stored value. If the
        // border is unchanged the method returns before touching any of the three fields.
        if (Variables.InInches)
        {
            // The comparison is made in centimetres, so a border typed as 1 inch is compared as
            // 2.54.
            if (Variables.GlasslessList[CurrentIndex].Borderwidth ==
                decimal.Parse(rightGlasslessBorderWidth.Text) * 2.54M)
            {
                return;
            }

            Variables.GlasslessList[CurrentIndex].Width =
                decimal.Parse(rightGlasslessWidth.Text) * 2.54M;
            Variables.GlasslessList[CurrentIndex].Height =
                decimal.Parse(rightGlasslessHeight.Text) * 2.54M;
            Variables.GlasslessList[CurrentIndex].Borderwidth =
                decimal.Parse(rightGlasslessBorderWidth.Text) * 2.54M;
        }
        else
        {
            if (Variables.GlasslessList[CurrentIndex].Borderwidth ==
                decimal.Parse(rightGlasslessBorderWidth.Text))
            {
                return;
            }

            Variables.GlasslessList[CurrentIndex].Width = decimal.Parse(rightGlasslessWidth.Text);
            Variables.GlasslessList[CurrentIndex].Height = decimal.Parse(rightGlasslessHeight.Text);
            Variables.GlasslessList[CurrentIndex].Borderwidth =
                decimal.Parse(rightGlasslessBorderWidth.Text);
        }

        // Saving comes before setupFrame(false), so the redraw works from the values just stored.
        SaveChanges();
        setupFrame(false);
    }

    private void RightGlasslessBorderWidth_OnKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            // Enter reuses the lost-focus path, so pressing Enter and leaving the box validate and
            // save the same way.
            RightGlasslessBorderWidth_OnLostFocus(this, new RoutedEventArgs());
        }
    }

    private void rightGlasslessPrintRadioChecked(object sender, RoutedEventArgs e)
    {
        // Radio buttons also raise this event when they are being unchecked, so only the newly
        // checked button writes its value.
        if (!((RadioButton)sender).IsChecked.Value)
        {
            return;
        }

        // PrintType 1 goes with this radio and 2 with the canvas radio below.
        Variables.GlasslessList[CurrentIndex].PrintType = 1;
        SaveChanges();
        setupFrame(false);
    }

    private void rightGlasslessCanvasRadioChecked(object sender, RoutedEventArgs e)
    {
        if (!((RadioButton)sender).IsChecked.Value)
        {
            return;
        }

        Variables.GlasslessList[CurrentIndex].PrintType = 2;
        SaveChanges();
        setupFrame(false);
    }

    private void rightGlasslessWithWireRadioChecked(object sender, RoutedEventArgs e)
    {
        if (!((RadioButton)sender).IsChecked.Value)
        {
            return;
        }

        // WireType 1 and 2 are only stored and saved here. The frame is not redrawn after this
        // change.
        Variables.GlasslessList[CurrentIndex].WireType = 1;
        SaveChanges();
    }

    private void rightGlasslessWithoutWireRadioChecked(object sender, RoutedEventArgs e)
    {
        if (!((RadioButton)sender).IsChecked.Value)
        {
            return;
        }

        Variables.GlasslessList[CurrentIndex].WireType = 2;
        SaveChanges();
    }

    private void RightGlasslessSampleRadioChecked(object sender, RoutedEventArgs e)
    {
        // A CheckBox raises this event, and its checked state is stored as Sample.
        CheckBox button = (CheckBox)sender;
        Variables.GlasslessList[CurrentIndex].Sample = button.IsChecked.Value;

        SaveChanges();
        setupFrame(false);
        double width = decimal.ToDouble(Variables.GlasslessList[CurrentIndex].Width);
        double height = decimal.ToDouble(Variables.GlasslessList[CurrentIndex].Height);
        double borderWidth = decimal.ToDouble(Variables.GlasslessList[CurrentIndex].Borderwidth);
        int mouldingIndex = Variables.GlasslessList[CurrentIndex].MouldingIndex;

        Moulding moulding = Variables.MouldingList[mouldingIndex];
        // The price uses the outer size, which is the print plus the border on both sides. For
        // example, a 40 × 30 print with a 5 border is priced as 50 × 40.
        doPrice(Functions.glasslessPrice(width + borderWidth * 2, height + borderWidth * 2, moulding.mouldingCategory,
            Variables.GlasslessList[CurrentIndex].PrintType, Variables.GlasslessList[CurrentIndex].Sample));
    }

    private void RightMultiMeasurementDrop_OnDropDownClosed(object sender, EventArgs e)
    {
        // An empty selection is undone by reselecting the current unit: index 1 for inches, index
        // 0 for centimetres.
        if (rightMultiMeasurementDrop.SelectedValue == null)
        {
            if (Variables.InInches)
            {
                rightMultiMeasurementDrop.SelectedIndex = 1;
            }
            else
            {
                rightMultiMeasurementDrop.SelectedIndex = 0;
            }
        }
        else
        {
            if (rightMultiMeasurementDrop.SelectedIndex == 0)
            {
                if (Variables.InInches)
                {
                    Variables.InInches = false;
                }
            }
            else if (rightMultiMeasurementDrop.SelectedIndex == 1)
            {
                if (Variables.InInches == false)
                {
                    Variables.InInches = true;
                }
            }

            // The tab handler is unhooked while the tabs are rebuilt, because replacing items and
            // setting SelectedIndex would otherwise raise it.
            ProductTabs.SelectionChanged -= ProductTabs_OnSelectionChanged;
            for (int i = 0; i < ProductTabs.Items.Count; i++)
            {
                TabItem tabItem = (TabItem)ProductTabs.Items[i];
                String unit = "cm";
                // Each tab keeps its Width and Height in centimetres, and only its label follows
                // the unit. For example, 40 × 30 cm becomes "11.81x15.75\"", with height first,
                // each side divided by 2.54 and rounded to 2 places.
                decimal tabWidth = tabItem.Width;
                decimal tabHeight = tabItem.Height;
                if (Variables.InInches)
                {
                    unit = "\"";
                    tabWidth = Math.Round(tabWidth / 2.54M, 2);
                    tabHeight = Math.Round(tabHeight / 2.54M, 2);
                }

                ProductTabs.Items[i] = new TabItem()
                {
                    Id = tabItem.Id, Width = tabItem.Width, Height = tabItem.Height,
                    Text = tabHeight + "x" + tabWidth + unit
                };
            }

            // Replacing the items can disturb the selection, so the current tab is selected again
            // before the handler is rehooked.
            ProductTabs.SelectedIndex = CurrentIndex;

            ProductTabs.SelectionChanged += ProductTabs_OnSelectionChanged;
            SaveChanges();
        }
    }

    private void RightMultiMouldingDrop_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (rightMultiMouldingDrop.SelectedValue == null)
        {
            return;
        }

        // A selected value of -1 stands for an item that does not pick a moulding, so it is
        // ignored.
        if ((int)rightMultiMouldingDrop.SelectedValue == -1)
        {
            return;
        }

        // The index is taken from the selected frameStyleSelectorItem, not from the position in
        // the drop.
        Variables.MultiList[CurrentIndex].MouldingIndex =
            ((frameStyleSelectorItem)((ComboBox)sender).SelectedItem).Index;
        SaveChanges();
        setupMulti(false);
        // The drop is set open again after setupMulti, so the list stays open for the next pick.
        rightMultiMouldingDrop.IsDropDownOpen = true;
    }

    private void RightMultiMatColourDrop_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (rightMultiMatColourDrop.SelectedValue == null)
        {
            return;
        }

        // Items with no content are ignored. For all other items, the Tag holds the mat colour
        // index.
        if (((ComboBoxItem)rightMultiMatColourDrop.SelectedValue).Content == null)
        {
            return;
        }

        Variables.MultiList[CurrentIndex].MatColourIndex =
            Convert.ToInt16(((ComboBoxItem)((ComboBox)sender).SelectedItem).Tag);
        SaveChanges();
        setupMulti(false);
    }

    private void rightMultiStandardGlassRadioChecked(object sender, RoutedEventArgs e)
    {
        if (!((RadioButton)sender).IsChecked.Value)
        {
            return;
        }

        // GlassType 1 goes with the standard radio and 2 with the premium radio.
        Variables.MultiList[CurrentIndex].GlassType = 1;
        SaveChanges();
        setupMulti(false);
    }

    private void rightMultiPremiumGlassRadioChecked(object sender, RoutedEventArgs e)
    {
        if (!((RadioButton)sender).IsChecked.Value)
        {
            return;
        }

        Variables.MultiList[CurrentIndex].GlassType = 2;
        SaveChanges();
        setupMulti(false);
    }

    private void RightMultiFloatingRadioChecked(object sender, RoutedEventArgs e)
    {
        CheckBox button = (CheckBox)sender;
        // Floating is stored from the check box, then the multi view is redrawn from the saved
        // state.
        Variables.MultiList[CurrentIndex].Floating = button.IsChecked.Value;

        SaveChanges();
        setupMulti(false);
    }

    private void RightMultiSampleRadioChecked(object sender, RoutedEventArgs e)
    {
        CheckBox button = (CheckBox)sender;
        // Unlike the glassless sample handler, this one saves and prices but does not redraw the
        // multi view.
        Variables.MultiList[CurrentIndex].Sample = button.IsChecked.Value;

        SaveChanges();
        double width = decimal.ToDouble(Variables.MultiList[CurrentIndex].Width);
        double height = decimal.ToDouble(Variables.MultiList[CurrentIndex].Height);
        int mouldingIndex = Variables.MultiList[CurrentIndex].MouldingIndex;
        int matColourIndex = Variables.MultiList[CurrentIndex].MatColourIndex;
        int glassType = Variables.MultiList[CurrentIndex].GlassType;
        bool floating = Variables.MultiList[CurrentIndex].Floating;
        bool sample = Variables.MultiList[CurrentIndex].Sample;

        Moulding moulding = Variables.MouldingList[mouldingIndex];
        // The mat width used for the price is always Variables.multiFrameMatWidthForPrice, never a
        // width set on this item.
        doPrice(Functions.framePrice(width, height, Variables.multiFrameMatWidthForPrice, matColourIndex,
            moulding.mouldingCategory, glassType, sample));
    }

    private void RightMountMeasurementDrop_OnDropDownClosed(object sender, EventArgs e)
    {
        // Unlike the multi version, this handler does not change Variables.InInches. It only
        // relabels every tab in the unit that is already current, then reselects the current tab.
        ProductTabs.SelectionChanged -= ProductTabs_OnSelectionChanged;
        for (int i = 0; i < ProductTabs.Items.Count; i++)
        {
            TabItem tabItem = (TabItem)ProductTabs.Items[i];
            String unit = "cm";
            decimal tabWidth = tabItem.Width;
            decimal tabHeight = tabItem.Height;
            if (Variables.InInches)
            {
                unit = "\"";
                tabWidth = Math.Round(tabWidth / 2.54M, 2);
                tabHeight = Math.Round(tabHeight / 2.54M, 2);
            }

            ProductTabs.Items[i] = new TabItem()
            {
                Id = tabItem.Id, Width = tabItem.Width, Height = tabItem.Height,
                Text = tabHeight + "x" + tabWidth + unit
            };
        }

        ProductTabs.SelectedIndex = CurrentIndex;
        ProductTabs.SelectionChanged += ProductTabs_OnSelectionChanged;
        SaveChanges();
    }

    /// <summary>
    /// The handler is async void, and it awaits the confirmation box part way through. The Tag of
    /// the selected item is the print type, and drop index = print type − 1.
    /// </summary>
    private async void RightMountPrintTypeDrop_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (rightMountPrintTypeDrop.SelectedValue == null)
        {
            return;
        }

        if (((ComboBoxItem)rightMountPrintTypeDrop.SelectedValue).Content == null)
        {
            return;
        }

        
        int printType = Convert.ToInt16(((ComboBoxItem)((ComboBox)sender).SelectedItem).Tag);
        if (printType == 1)
        {
            // The two counters are fields, reset here and then filled. A mount counts as having an
            // image only when its path is non-empty and the file exists.
            mountsWithImages = 0;
            mountsWithoutImages = 0;
            foreach (var image in Variables.MountList[CurrentIndex].images)
            {
                string imagePath = image.Location;
                if (imagePath != "" && File.Exists(imagePath))
                {
                    mountsWithImages++;
                }
                else
                {
                    mountsWithoutImages++;
                }
            }

            // Confirmation is only asked for when switching to type 1 with at least one real
            // image. With no such image, the code goes straight to storing the type.
            if (mountsWithImages > 0)
            {
                var box = MessageBoxManager
                    .GetMessageBoxCustom(
                        new MessageBoxCustomParams
                        {
                            ButtonDefinitions = new List<ButtonDefinition>
                            {
                                new ButtonDefinition { Name = "Yes" },
                                new ButtonDefinition { Name = "No" }
                            },
                            ContentTitle = "Alert",
                            ContentMessage = "This will remove all images from the mounts, are you sure?",
                            Icon = Icon.Warning,
                            WindowStartupLocation = WindowStartupLocation.CenterOwner,

                            CanResize = false,
                            MaxWidth = 500,
                            MaxHeight = 800,
                            SizeToContent = SizeToContent.WidthAndHeight,
                            ShowInCenter = true,
                            Topmost = true,
                        });

                string result = await box.ShowAsync();
                switch (result)
                {
                    case "Yes":
                        // Every mount's path is cleared, including paths that point to missing
                        // files.
                        foreach (var image in Variables.MountList[CurrentIndex].images)
                        {
                            image.Location = "";
                        }

                        // Type 1 is stored and the drop is set to index 0 with the handler
                        // unhooked, so setting it does not reopen this dialog. Control then falls
                        // through to store printType and save.
                        if (Variables.MountList[CurrentIndex].PrintType != 1)
                        {
                            Variables.MountList[CurrentIndex].PrintType = 1;
                            rightMountPrintTypeDrop.SelectionChanged -= RightMountPrintTypeDrop_OnSelectionChanged;
                            rightMountPrintTypeDrop.SelectedIndex = 0;
                            rightMountPrintTypeDrop.SelectionChanged += RightMountPrintTypeDrop_OnSelectionChanged;
                        }

                        Console.WriteLine("remove images");
                        break;
                    default:
                        // Any other answer keeps the images, so the drop goes back to the stored
                        // print type and nothing is saved.
                        rightMountPrintTypeDrop.SelectionChanged -= RightMountPrintTypeDrop_OnSelectionChanged;
                        // Because drop index = print type − 1, this restores the selection that
                        // matches the stored type.
                        rightMountPrintTypeDrop.SelectedIndex = Variables.MountList[CurrentIndex].PrintType - 1;
                        rightMountPrintTypeDrop.SelectionChanged += RightMountPrintTypeDrop_OnSelectionChanged;
                        return;
                }
            }
        }

        // The chosen print type is stored once the images are cleared, or when no mount has one.
        Variables.MountList[CurrentIndex].PrintType = printType;
        SaveChanges();
        setupMount(false);
    }
    
    private void RightMountMatColourDrop_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (rightMountMatColourDrop.SelectedValue == null)
        {
            return;
        }

        // Items with no content are skipped, and the Tag is read as the mat colour index, as in
        // the multi panel.
        if (((ComboBoxItem)rightMountMatColourDrop.SelectedValue).Content == null)
        {
            return;
        }

        Variables.MountList[CurrentIndex].MatColourIndex =
            Convert.ToInt16(((ComboBoxItem)((ComboBox)sender).SelectedItem).Tag);
        SaveChanges();
        setupMount(false);
    }

    private void RightMountMatQTY_OnValueChanged(object sender, NumericUpDownValueChangedEventArgs e)
    {
        // The mount's image list is resized to match the quantity box, so each mount keeps one
        // PPMountImage entry.
        int imagesCount = Variables.MountList[CurrentIndex].images.Count;
        int numericCount = Convert.ToInt32(((NumericUpDown)sender).Value);
        if (imagesCount > numericCount)
        {
            // Extra entries are cut from the end. For example, with 4 images and a value of 2,
            // RemoveRange(2, 2) drops the third and fourth, and the first two keep their paths.
            Variables.MountList[CurrentIndex].images.RemoveRange(numericCount, imagesCount - numericCount);
        }
        else if (numericCount > imagesCount)
        {
            // Growing the list appends blank PPMountImage entries. For example, going from 2 to 5
            // adds 3.
            List<PPMountImage> addVal = new List<PPMountImage>(numericCount - imagesCount);
            for (int i = 0; i < numericCount - imagesCount; i++)
            {
                addVal.Add(new PPMountImage());
            }

            Variables.MountList[CurrentIndex].images.AddRange(addVal);
        }

        SaveChanges();
        setupMount(false);
    }

    private void rightMountSlipInRadioChecked(object sender, RoutedEventArgs e)
    {
        if (!((RadioButton)sender).IsChecked.Value)
        {
            return;
        }

        // AssemblyType 1 is slip-in and 2 is self-assemble. Both are only saved, and the mount is
        // not redrawn.
        Variables.MountList[CurrentIndex].AssemblyType = 1;
        SaveChanges();
    }

    private void rightMountSelfAssembleRadioChecked(object sender, RoutedEventArgs e)
    {
        if (!((RadioButton)sender).IsChecked.Value)
        {
            return;
        }

        Variables.MountList[CurrentIndex].AssemblyType = 2;
        SaveChanges();
    }

    private void rightMountStandardRadioChecked(object sender, RoutedEventArgs e)
    {
        // This handler reads rightMountStandard's own state, not the sender, and returns unless it
        // is checked.
        if (!rightMountStandard.IsChecked.Value)
        {
            return;
        }

        RadioButton button = (RadioButton)sender;
        // MountType 1 is standard and 2 is V-groove. Here setupMount runs before SaveChanges, the
        // reverse of most handlers in this class.
        Variables.MountList[CurrentIndex].MountType = 1;
        setupMount(false);
        SaveChanges();
    }

    private void rightMountVGrooveRadioChecked(object sender, RoutedEventArgs e)
    {
        if (!rightMountVGroove.IsChecked.Value)
        {
            return;
        }

        RadioButton button = (RadioButton)sender;
        // Same as the standard radio, but it checks rightMountVGroove and stores MountType 2.
        Variables.MountList[CurrentIndex].MountType = 2;
        setupMount(false);
        SaveChanges();
    }

    private async void RightMountImageChooseButton_OnClick(object sender, RoutedEventArgs e)
    {
        // Get top level from the current control. Alternatively, you can use Window reference instead.
        var topLevel = TopLevel.GetTopLevel(this);

        // Start async operation to open the dialog.
        var files = await topLevel.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "Open Image",
            AllowMultiple = true,
            FileTypeFilter = new[] { FilePickerFileTypes.ImageJpg }
        });

        // A cancelled or empty pick changes nothing and does not save.
        if (files.Count >= 1)
        {
            if (files.Count > Variables.MountList[CurrentIndex].images.Count)
            {
                Console.WriteLine("Too many files selected, ask if they want to add more mounts");
            }

            int i = 0;
            // The chosen files fill the mount images in order. Files beyond the number of mounts
            // are only reported to the console. If there are fewer files than mounts, the
            // remaining mounts keep their old paths.
            foreach (var image in Variables.MountList[CurrentIndex].images)
            {
                if (files.Count > i)
                {
                    image.Location = files[i].TryGetLocalPath();
                    i++;
                    Console.WriteLine(image.Location);
                }
                else
                {
                    Console.WriteLine("Not enough images selected");
                    break;
                }
            }

            // Images go with print type 2, so type 1 is switched to 2 and the drop is moved to
            // index 1 with the handler unhooked. Unhooking keeps the image-clearing prompt from
            // running.
            if (Variables.MountList[CurrentIndex].PrintType == 1)
            {
                Variables.MountList[CurrentIndex].PrintType = 2;
                rightMountPrintTypeDrop.SelectionChanged -= RightMountPrintTypeDrop_OnSelectionChanged;
                rightMountPrintTypeDrop.SelectedIndex = 1;
                rightMountPrintTypeDrop.SelectionChanged += RightMountPrintTypeDrop_OnSelectionChanged;
            }

            SaveChanges();
            // setupMount is called with true here, while the other mount handlers pass false.
            setupMount(true);
        }
    }

    private void MountListBox_OnTapped(object sender, TappedEventArgs e)
    {
        // The tap point is measured relative to editGrid and passed to fileDialog with a null
        // second argument.
        var tappedpoint = e.GetPosition(editGrid);
        fileDialog(tappedpoint, null);
    }

    /// <summary>
    /// Cleans up the size boxes and clamps them to the limits of the current left menu. A trailing
    /// decimal mark of the current culture is dropped and anything other than digits and that mark
    /// is stripped. The result is written back into the boxes in the unit on screen. Values are
    /// compared in centimetres, so inch input is converted first and converted back at the end.
    /// </summary>
    private void checkSizes(TextBox printWidth, TextBox printHeight, TextBox matWidth = null)
    {
        double tmpPrintWidth = 0.0d;
        double tmpPrintHeight = 0.0d;

        // Only a single trailing decimal mark is trimmed, before the other characters are
        // stripped. For example, "12." becomes "12".
        if (printWidth.Text.EndsWith(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator))
        {
            printWidth.Text = printWidth.Text.Substring(0, printWidth.Text.Length - 1);
        }

        if (printHeight.Text.EndsWith(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator))
        {
            printHeight.Text = printHeight.Text.Substring(0, printHeight.Text.Length - 1);
        }

        // Anything that is not a digit or the culture's decimal mark is removed, so "30 cm"
        // becomes "30". A box that fails to parse leaves its value at 0.
        printWidth.Text = Regex.Replace(printWidth.Text, "[^0-9" + Regex.Escape(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator) + "]", "");
        printHeight.Text = Regex.Replace(printHeight.Text, "[^0-9" + Regex.Escape(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator) + "]", "");

        double.TryParse(printWidth.Text, out tmpPrintWidth);
        double.TryParse(printHeight.Text, out tmpPrintHeight);

        double matWidthValue = 0.0d;
        // The mat box is optional. Without it the mat width stays 0, so the limits are not
        // reduced.
        if (matWidth != null)
        {
            if (matWidth.Text.EndsWith(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator))
            {
                matWidth.Text = matWidth.Text.Substring(0, matWidth.Text.Length - 1);
            }

            matWidth.Text = Regex.Replace(matWidth.Text, "[^0-9" + Regex.Escape(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator) + "]", "");
            double.TryParse(matWidth.Text, out matWidthValue);
        }

        double.TryParse(printWidth.Text, out var printWidthVal);

        // Clamping only runs when the width box is non-empty after stripping. Otherwise the boxes
        // stay as stripped and nothing is clamped.
        if (printWidth.Text != "")
        {
            if (Variables.InInches)
            {
                // Inch input is turned into centimetres before comparing. For example, 40 in
                // becomes 101.6 cm.
                tmpPrintWidth = tmpPrintWidth * 2.54d;
                tmpPrintHeight = tmpPrintHeight * 2.54d;
                matWidthValue = matWidthValue * 2.54d;
            }

            double minimum = 0.0d;
            double maxLongSide = 0.0d;
            // The mat or border is on both sides of the print, so twice its width comes off the
            // outer limit. For example, a 5 cm border lowers maxLongSide and maxShortSide by
            // 10 cm. For canvases the mat width is ignored. For any other menu the limits stay 0.
            double maxShortSide = 0.0d;
            if (currentLeftMenu == "LeftMenuFrames")
            {
                minimum = Variables.minimumFrameSize;
                maxLongSide = Variables.maximumFrameWidth - matWidthValue * 2;
                maxShortSide = Variables.maximumFrameHeight - matWidthValue * 2;
            }
            else if (currentLeftMenu == "LeftMenuCanvases")
            {
                minimum = Variables.minimumCanvasSize;
                maxLongSide = Variables.maximumCanvasWidth;
                maxShortSide = Variables.maximumCanvasHeight;
            }
            else if (currentLeftMenu == "LeftMenuGlassless")
            {
                minimum = Variables.minimumGlasslessSize;
                maxLongSide = Variables.maximumGlasslessWidth - matWidthValue * 2;
                maxShortSide = Variables.maximumGlasslessHeight - matWidthValue * 2;
            }

            // Both sides are raised to the minimum first. The maximum checks below then run in
            // this order: width against maxLongSide, then height against maxLongSide.
            if (tmpPrintWidth < minimum)
            {
                tmpPrintWidth = minimum;
            }

            if (tmpPrintHeight < minimum)
            {
                tmpPrintHeight = minimum;
            }

            // An example with maxLongSide 100 and maxShortSide 80: input 120 × 90 first sets width
            // to 100. Then both sides are above 80 and width is the longer side, so height drops
            // to 80, giving 100 × 80.
            if (tmpPrintWidth > maxLongSide)
            {
                tmpPrintWidth = maxLongSide;
            }

            // maxLongSide and maxShortSide bound the longer and shorter sides, whichever way the
            // print is turned. Height is pulled down to maxShortSide only when both sides are over
            // maxShortSide and width is the longer side. The check below is the same rule with
            // the sides swapped.
            if (tmpPrintWidth > maxShortSide && tmpPrintWidth >= tmpPrintHeight && tmpPrintHeight > maxShortSide)
            {
                tmpPrintHeight = maxShortSide;
            }

            // Another example: input 60 × 120 sets height to 100. The swapped check below leaves
            // width at 60, because the width is not above 80.
            if (tmpPrintHeight > maxLongSide)
            {
                tmpPrintHeight = maxLongSide;
            }

            if (tmpPrintHeight > maxShortSide && tmpPrintHeight >= tmpPrintWidth && tmpPrintWidth > maxShortSide)
            {
                tmpPrintWidth = maxShortSide;
            }

            // The centimetre values are written first, rounded to 2 places. In inches they are
            // overwritten with the value divided by 2.54, also rounded to 2 places.
            printWidth.Text = (Math.Round(tmpPrintWidth, 2)).ToString();
            printHeight.Text = (Math.Round(tmpPrintHeight, 2)).ToString();
            if (Variables.InInches)
            {
                printWidth.Text = (Math.Round((tmpPrintWidth / 2.54d), 2)).ToString();
                printHeight.Text = (Math.Round((tmpPrintHeight / 2.54d), 2)).ToString();
            }
        }
    }
}
