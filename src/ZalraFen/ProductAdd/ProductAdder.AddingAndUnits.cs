/*
 * AddProduct turns the size chosen on the active tab into a new product. It writes a
 * semicolon-separated record to the matching config section and adds the same values as an object
 * to the in-memory list in Variables, then opens a new product editor. The measurement combo box
 * switches labels between centimetres and inches and persists the InInches flag through
 * SaveChanges. Inch values typed into the custom boxes are multiplied by 2.54 before storing, and
 * the inch labels divide stored sizes by 2.54. OnAttachedToVisualTree resyncs tab selection, and
 * the cancel button returns to the editor.
 */
using System;
using System.Configuration;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using ZalraFen.ProductAdd.Models;

namespace ZalraFen.ProductAdd;

public partial class ProductAdder : UserControl
{
    /// <summary>
    /// Expression-bodied, so it reads Variables._config on every access instead of keeping its own
    /// copy; each Save below goes through that shared object.
    /// </summary>
    private static Configuration     _config      => Variables._config;

    /// <summary>
    /// Each tab's branch builds a config record and an in-memory object from the same height, width
    /// and defaults, so the two agree on key and values. The Boxes and Accessories branches add
    /// nothing, yet the editor still opens.
    /// </summary>
    void AddProduct()
    {
        // A header entry carries no size, so nothing is added and the editor is not opened.
        if (SelectedItem == null || SelectedItem is CanvasHeader)
            return;

        // Stays empty when the Boxes or Accessories branch runs, so the editor then gets an empty
        // currentLeftMenu.
        var leftMenuItem = "";
        if (Canvases.IsSelected)
        {
            leftMenuItem = "LeftMenuCanvases";
            var canvas = (CanvasItems)SelectedItem;
            var height = canvas.Height;
            var width = canvas.Width;
            // A "Custom" entry takes its size from the slider text boxes instead of the preset;
            // text that is not a number adds nothing.
            if (canvas.MainText == "Custom")
            {
                // Both boxes must parse. If either fails, the method returns before anything is
                // written or the editor is opened.
                if (!decimal.TryParse(BottomSliderMainHeight.Text, out height) || !decimal.TryParse(BottomSliderMainWidth.Text, out width))
                    return;
                if (Variables.InInches)
                {
                    // Example: 10 by 7.5 inches becomes 25.40 by 19.05, rounded to two places.
                    height = Math.Round(height * 2.54m, 2);
                    width  = Math.Round(width * 2.54m, 2);
                }
            }

            // The record starts with an empty field, matching the empty Location on the object
            // below. Height, width, depth, wrap type and moulding follow, then fixed values ending
            // in -1, the same value given to onlineId. For a 30 by 40 canvas it begins ";30;40;".
            var newCanvasString = ";" + height + ";" + width + ";" + DefaultCanvasDepth + ";" + DefaultCanvasWrapType +
                                  ";" + DefaultCanvasMoulding + ";0;1;0;0;0;0;0;-1";
            var newCanvasList = ((AppSettingsSection)_config.GetSection("canvasList")).Settings;
            var newKey = 0;
            // The new key is one above the highest key in the in-memory list, or 1 when the list
            // is empty. Example: keys 1, 2 and 5 give 6. Gaps are never reused.
            if (Variables.CanvasList.Count > 0)
                newKey = Variables.CanvasList.Select(l => l.Key).Max();
            newCanvasList.Add((newKey + 1).ToString(), newCanvasString);
            // Only modified sections are written back before the refresh.
            _config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection(_config.AppSettings.SectionInformation.Name);
            // The object is added after the config save and uses the same newKey + 1, so both
            // stores address this product by one key.
            Variables.CanvasList.Add(new PPCanvas
            {
                Key  = newKey + 1, Location   = "", Height    = height, Width = width, Depth = DefaultCanvasDepth,
                WrapType = DefaultCanvasWrapType, MouldingIndex = DefaultCanvasMoulding, Sample = false, Zoom = 1.0,
                OffsetX = 0, OffsetY = 0, TopColour  = null, BottomColour = null, MainColour = null, onlineId = -1
            });
        }
        else if (Frames.IsSelected)
        {
            leftMenuItem = "LeftMenuFrames";
            var frame = (CanvasItems)SelectedItem;
            var height = frame.Height;
            var width  = frame.Width;
            if (frame.MainText == "Custom")
            {
                if (!decimal.TryParse(BottomSliderMainHeight.Text, out height) || !decimal.TryParse(BottomSliderMainWidth.Text, out width))
                    return;
                if (Variables.InInches)
                {
                    height = Math.Round(height * 2.54m, 2);
                    width  = Math.Round(width * 2.54m, 2);
                }
            }

            // Order is height, width, mat width, moulding and mat colour, then fixed values. The
            // first fixed 1 matches GlassType = 1 and the final -1 matches onlineId.
            var newFrameString = ";" + height + ";" + width + ";" + DefaultMatWidth + ";" + DefaultFrameMoulding +
                                 ";" + DefaultMatColour + ";1;0;0;1;0;0;-1";
            var newFrameList = ((AppSettingsSection)_config.GetSection("frameList")).Settings;
            var newKey = 0;
            if (Variables.FrameList.Count > 0)
                newKey = Variables.FrameList.Select(l => l.Key).Max();
            newFrameList.Add((newKey + 1).ToString(), newFrameString);
            _config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection(_config.AppSettings.SectionInformation.Name);
            Variables.FrameList.Add
            (new PPFrame
             {
                 Key              = newKey + 1, Location        = "", Height   = height, Width = width,
                 MatWidth         = DefaultMatWidth, MouldingIndex = DefaultFrameMoulding, MatColourIndex = DefaultMatColour,
                 GlassType        = 1, Floating        = false, Sample = false, Zoom = 1.0, OffsetX        = 0,
                 OffsetY          = 0, onlineId        = -1
             }
            );
        }
        else if (Multis.IsSelected)
        {
            leftMenuItem = "LeftMenuMultis";
            // The multi size comes from the Tag of the combo box's selected item, not from
            // SelectedItem, and there is no custom-size path for this tab.
            var multi = (Functions.MultiList)((ComboBoxItem)BottomSliderMultiSize.SelectedItem).Tag;

            // Unlike the other records, this one has no leading empty field. Each opening appends
            // its own "|;"-prefixed segment, so two openings give
            // "H;W;…;-1|;x;y;w;h;1;0;0;-1|;x;y;w;h;1;0;0;-1".
            var newMultiString = multi.multiTotalHeight  + ";" + multi.multiTotalWidth  + ";" + DefaultFrameMoulding +
                                 ";" + DefaultMatColour + ";1;0;0;-1";
            var openings = new PPMultiOpening[multi.multiOpeningList.Length];
            var j        = 0;
            foreach (var opening in multi.multiOpeningList)
            {
                // Opening keys are the 0-based position in the list, while product keys start at
                // 1.
                openings[j] = new PPMultiOpening
                {
                    XPos   = (decimal)opening.multiOpeningX, YPos = (decimal)opening.multiOpeningY, Width = (decimal)opening.multiOpeningWidth,
                    Height = (decimal)opening.multiOpeningHeight, Location = "", Zoom  = 1.0, OffsetX = 0, OffsetY = 0, Key = j, onlineId = -1
                };
                j++;
                newMultiString += "|;" + opening.multiOpeningX + ";" + opening.multiOpeningY + ";" +
                                  opening.multiOpeningWidth    + ";" + opening.multiOpeningHeight + ";1;0;0;-1";
            }

            var newMultiList = ((AppSettingsSection)_config.GetSection("multiList")).Settings;
            var newKey = 0;
            if (Variables.MultiList.Count > 0)
                newKey = Variables.MultiList.Select(l => l.Key).Max();
            newMultiList.Add((newKey + 1).ToString(), newMultiString);
            _config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection(_config.AppSettings.SectionInformation.Name);
            Variables.MultiList.Add
            (new PPMulti
             {
                 Key = newKey + 1, Height                                = (decimal)multi.multiTotalHeight, Width = (decimal)multi.multiTotalWidth, MouldingIndex = DefaultFrameMoulding,
                 MatColourIndex      = DefaultMatColour, GlassType = 1, Floating = false, Sample = false, Openings = openings, onlineId = -1
             }
            );
        }
        else if (Glassless.IsSelected)
        {
            leftMenuItem = "LeftMenuGlassless";
            var glassless = (CanvasItems)SelectedItem;
            var height = glassless.Height;
            var width = glassless.Width;
            if (glassless.MainText == "Custom")
            {
                if (!decimal.TryParse(BottomSliderMainHeight.Text, out height) || !decimal.TryParse(BottomSliderMainWidth.Text, out width))
                    return;
                if (Variables.InInches)
                {
                    height = Math.Round(height * 2.54m, 2);
                    width = Math.Round(width * 2.54m, 2);
                }
            }
            // Border width and border colour are written as literal 0 and print type as 1, the
            // same values set on the PPGlassless below.
            var newGlasslessString = ";" + height + ";" + width + ";0;" + DefaultGlasslessMoulding
                                 + ";0;1;" + DefaultGlasslessWireType + ";0;1;0;0;-1";
            var newGlasslessList = ((AppSettingsSection)_config.GetSection("glasslessList")).Settings;
            var newKey = 0;
            if (Variables.GlasslessList.Count > 0)
                newKey = Variables.GlasslessList.Select(l => l.Key).Max();
            newGlasslessList.Add((newKey + 1).ToString(), newGlasslessString);
            _config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection(_config.AppSettings.SectionInformation.Name);
            Variables.GlasslessList.Add
            (new PPGlassless
             {
                 Key = newKey + 1, Location = "", Height = height, Width = width, Borderwidth = 0,
                 MouldingIndex = DefaultGlasslessMoulding, BorderColourIndex = 0, PrintType = 1, WireType = DefaultGlasslessWireType,
                 Sample = false, Zoom = 1.0, OffsetX = 0, OffsetY = 0, onlineId = -1
             }
            );
        }
        else if (Boxes.IsSelected)
        {

        }
        else if (Mounts.IsSelected)
        {
            leftMenuItem = "LeftMenuMounts";
            // A mount has four sizes, the outer height and width and the opening, and custom
            // mounts read them from their own four text boxes.
            var mount = (MountItems)SelectedItem;
            var height = mount.Height;
            var width = mount.Width;
            var printHeight = mount.OpeningHeight;
            var printWidth = mount.OpeningWidth;
            if (mount.MainText == "Custom")
            {
                if (!decimal.TryParse(BottomSliderMountHeight.Text, out height) || !decimal.TryParse(BottomSliderMountWidth.Text, out width)
                    || !decimal.TryParse(BottomSliderMountPrintHeight.Text, out printHeight) || !decimal.TryParse(BottomSliderMountPrintWidth.Text, out printWidth))
                    return;
                if (Variables.InInches)
                {
                    height = Math.Round(height * 2.54m, 2);
                    width = Math.Round(width * 2.54m, 2);
                    printHeight = Math.Round(printHeight * 2.54m, 2);
                    printWidth = Math.Round(printWidth * 2.54m, 2);
                }
            }
            // A mount whose four sizes all equal an existing one is not added again. That mount
            // just gets one more PPMountImage, and in that case nothing is written to the config.
            var mountMatchFound = false;
            foreach (var thisMount in Variables.MountList)
            {
                // Compared after any inch conversion, so a custom inch entry matches a stored
                // mount only if its rounded centimetre values are exactly equal.
                if (thisMount.Height == height && thisMount.Width == width && thisMount.OpeningHeight == printHeight && thisMount.OpeningWidth == printWidth)
                {
                    mountMatchFound = true;
                    thisMount.images.Add(new PPMountImage());
                    break;
                }
            }
            if (!mountMatchFound)
            {
                // Width comes before height here, the reverse of the other records, and the record
                // ends with "|".
                var newMountString = width + ";" + height + ";" + printWidth + ";" + printHeight + ";1;1;1;1;-1|";
                var newMountList = ((AppSettingsSection)_config.GetSection("mountList")).Settings;
                var newKey = 0;
                if (Variables.MountList.Count > 0)
                    newKey = Variables.MountList.Select(l => l.Key).Max();
                newMountList.Add((newKey + 1).ToString(), newMountString);
                _config.Save(ConfigurationSaveMode.Modified);
                ConfigurationManager.RefreshSection(_config.AppSettings.SectionInformation.Name);
                Variables.MountList.Add
                (new PPMount
                    {
                        Key = newKey + 1, Width = width, Height = height, OpeningWidth = printWidth, OpeningHeight = printHeight,
                        MatColourIndex = 1, PrintType = 1, AssemblyType = 1, MountType = 1, images = [new PPMountImage()], onlineId = -1
                    }
                );
            }
        }
        else if (Accessories.IsSelected)
        {

        }
        // A new editor always replaces any existing Variables.ProductEdit. The menu is set before
        // changeContent, so the editor already has it when shown.
        Variables.ProductEdit = new ProductEdit.ProductEditor();
        Variables.ProductEdit!.currentLeftMenu = leftMenuItem;
        Variables.MainWindow!.changeContent(Variables.ProductEdit);
    }

    public void SaveChanges()
    {
        // Written as bool.ToString(), so the stored value is "True" or "False".
        _config.AppSettings.Settings["InInches"].Value = Variables.InInches.ToString();
        _config.Save(ConfigurationSaveMode.Modified);
        ConfigurationManager.RefreshSection(_config.AppSettings.SectionInformation.Name);
    }

    /// <summary>
    /// The handler is detached while the initial item is set, so matching the box to the saved unit
    /// does not rewrite labels or save again. Index 0 is centimetres and index 1 is inches.
    /// </summary>
    private void MeasurementDrop_OnLoaded(object sender, RoutedEventArgs e)
    {
        ((ComboBox)sender)!.SelectionChanged -= ComboBox_OnDropDownClosed;
        if (Variables.InInches == false)
        {
            ((ComboBox)sender)!.SelectedItem = ((ComboBox)sender)!.Items[0];
        }
        else
        {
            ((ComboBox)sender)!.SelectedItem = ((ComboBox)sender)!.Items[1];
        }
        ((ComboBox)sender)!.SelectionChanged += ComboBox_OnDropDownClosed;
    }

    /// <summary>
    /// Attached to SelectionChanged. Labels are rewritten only when the chosen index differs from
    /// the current unit.
    /// </summary>
    private void ComboBox_OnDropDownClosed(object sender, EventArgs e)
    {
        
                var measurementBox = (ComboBox)sender;
                // A cleared selection is put back to the index of the current unit. That
                // assignment raises SelectionChanged again, and the rerun finds the unit
                // unchanged, so it only rebinds the lists and saves.
                if (measurementBox.SelectedValue == null)
                {
                    if (Variables.InInches)
                        measurementBox.SelectedIndex = 1;
                    else
                        measurementBox.SelectedIndex = 0;
                    return;
                }

                

                // The sources are cleared here and reassigned after the labels change, so each
                // list box reloads its items with the new MainText.
                CanvasListBox.ItemsSource     = null;
                FrameListBox.ItemsSource      = null;
                GlasslessListBox.ItemsSource  = null;
                MountListBox.ItemsSource      = null;

                var comboBox = (ComboBox)sender;
                // Checking the flag as well as the index means picking the unit already in use
                // changes no labels.
                if (comboBox.SelectedIndex == 0 && Variables.InInches)
                {
                    Variables.InInches = false;
                    // The exact type check and Height > 0 leave entries of other types, and
                    // entries without a positive height, with their text unchanged.
                    foreach (var product in CanvasList)
                        if (product.GetType() == typeof(CanvasItems) && product.Height > 0)
                            product.MainText = product.Height + " x " + product.Width;
                    foreach (var product in FrameList)
                        if (product.GetType() == typeof(CanvasItems) && product.Height > 0)
                            product.MainText = product.Height + " x " + product.Width;
                    foreach (var product in GlasslessList)
                        if (product.GetType() == typeof(CanvasItems) && product.Height > 0)
                            product.MainText = product.Height + " x " + product.Width;
                    foreach (var product in MountList)
                    {
                        if (product.GetType() == typeof(MountItems) && product.Height > 0)
                        {
                            var mount = (MountItems)product;
                            // Centimetre mount labels read height x width, then the opening in
                            // brackets, for example "30 x 40 (20 x 30)".
                            product.MainText = product.Height + " x " + product.Width + " (" + mount.OpeningHeight +
                                               " x " + mount.OpeningWidth + ")";
                        }
                    }
                }
                else if (comboBox.SelectedIndex == 1 && !Variables.InInches)
                {
                    Variables.InInches = true;
                    foreach (var product in CanvasList)
                    {
                        if (product.GetType() == typeof(CanvasItems) && product.Height > 0)
                            product.MainText = (product.Height / 2.54m).ToString("0.##") + " x " +
                                               (product.Width   / 2.54m).ToString("0.##");
                    }

                    foreach (var product in FrameList)
                    {
                        if (product.GetType() == typeof(CanvasItems) && product.Height > 0)
                        {
                            product.MainText = (product.Height / 2.54m).ToString("0.##") + " x " +
                                               (product.Width   / 2.54m).ToString("0.##");
                        }
                    }

                    foreach (var product in GlasslessList)
                    {
                        if (product.GetType() == typeof(CanvasItems) && product.Height > 0)
                        {
                            product.MainText = (product.Height / 2.54m).ToString("0.##") + " x " +
                                               (product.Width   / 2.54m).ToString("0.##");
                        }
                    }

                    foreach (var product in MountList)
                    {
                        if (product.GetType() == typeof(MountItems) && product.Height > 0)
                        {
                            var mount = (MountItems)product;
                            // The same division and format apply to all four mount sizes, so the
                            // opening in brackets is shown in inches as well.
                            product.MainText = (product.Height / 2.54m).ToString("0.##") + " x " +
                                               (product.Width   / 2.54m).ToString("0.##") + " (" + (mount.OpeningHeight  / 2.54m).ToString("0.##") +
                                               " x " + (mount.OpeningWidth / 2.54m).ToString("0.##") + ")";
                        }
                    }
                }

                CanvasListBox.ItemsSource     = CanvasList;
                FrameListBox.ItemsSource      = FrameList;
                GlasslessListBox.ItemsSource  = GlasslessList;
                MountListBox.ItemsSource      = MountList;

                // Runs after every handled selection, even when the unit did not change, so the
                // config always holds the current flag.
                SaveChanges();
            
        
    }

    /// <summary>
    /// The editor's add buttons choose the tab while this screen is off the window, when the tab
    /// items are not told; they are marked here, before they are laid out again and their old mark
    /// would choose the previous tab.
    /// </summary>
    protected override void OnAttachedToVisualTree(Avalonia.VisualTreeAttachmentEventArgs e)
    {
        foreach (TabItem tab in MainTabs.Items)
            tab.IsSelected = tab == MainTabs.SelectedItem;
        base.OnAttachedToVisualTree(e);
    }

    /// <summary>
    /// Reuses the existing editor when there is one and creates one only if none exists, unlike
    /// AddProduct, which always makes a new one.
    /// </summary>
    private void CancelButton_OnClick(object sender, RoutedEventArgs e)
    {
        if (Variables.ProductEdit == null)
            Variables.ProductEdit = new ProductEdit.ProductEditor();
        Variables.MainWindow!.changeContent(Variables.ProductEdit);
    }
}
