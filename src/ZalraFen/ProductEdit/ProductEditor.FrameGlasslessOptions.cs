/*
 * Event handlers for the right-hand option panels of the product editor, covering canvas colours
 * and moulding, frame size, mat, glass, floating and sample options, and glassless size, moulding
 * and border colour. Each handler writes a control's value into the entry at CurrentIndex of
 * Variables.CanvasList, FrameList or GlasslessList, calls SaveChanges, then redraws with
 * setupCanvas or setupFrame, or reprices with doPrice. Sizes are stored in centimetres; when
 * Variables.InInches is set, boxes show stored values divided by 2.54 and typed values are
 * multiplied by 2.54 before storing. Size edits rebuild the selected tab's label, and a unit
 * switch rebuilds every tab's label. In both cases ProductTabs.SelectionChanged is detached while
 * tabs are replaced, so ProductTabs_OnSelectionChanged does not run.
 */
using System;
using System.Text.RegularExpressions;
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using FluentIcons.Common;
using AvaloniaColor = global::Avalonia.Media.Color;
using AvaloniaColors = global::Avalonia.Media.Colors;
using Brushes = global::Avalonia.Media.Brushes;
using CheckBox = Avalonia.Controls.CheckBox;
using ColorPicker = Avalonia.Controls.ColorPicker;
using ColorView = Avalonia.Controls.ColorView;
using ComboBox = Avalonia.Controls.ComboBox;
using ContextMenu = Avalonia.Controls.ContextMenu;
using FontStyle = global::Avalonia.Media.FontStyle;
using Image = Avalonia.Controls.Image;
using Line = Avalonia.Controls.Shapes.Line;
using Math = System.Math;
using MenuItem = Avalonia.Controls.MenuItem;
using Orientation = Avalonia.Layout.Orientation;
using Point = Avalonia.Point;
using Rectangle = Avalonia.Controls.Shapes.Rectangle;
using TabControl = Avalonia.Controls.TabControl;
using TextBox = Avalonia.Controls.TextBox;
using UserControl = Avalonia.Controls.UserControl;

namespace ZalraFen.ProductEdit;

public partial class ProductEditor : UserControl
{
    /// <summary>
    /// Clears the canvas top colour: the picker is reset to white for display while the stored
    /// TopColour becomes null, then the canvas is saved and redrawn.
    /// </summary>
    private void rightCanvasTopColourDeleteButton_OnClick(object sender, RoutedEventArgs e)
    {
        // The handler is detached around the assignment so that setting white does not run
        // rightCanvasTopColourPicker_OnColorChanged. Without this, that handler would run and
        // could store white just before TopColour is cleared.
        rightCanvasTopColourPicker.ColorChanged -= rightCanvasTopColourPicker_OnColorChanged;
        rightCanvasTopColourPicker.Color = Avalonia.Media.Colors.White;
        rightCanvasTopColourPicker.ColorChanged += rightCanvasTopColourPicker_OnColorChanged;
        // After this, the stored value and the picker differ: the model holds null while the
        // picker shows white.
        Variables.CanvasList[CurrentIndex].TopColour = null;
        SaveChanges();
        setupCanvas();
    }

    /// <summary>
    /// Same as the top-colour delete, applied to the bottom picker and BottomColour, with the same
    /// detach-assign-reattach order around the picker reset.
    /// </summary>
    private void rightCanvasBottomColourDeleteButton_OnClick(object sender, RoutedEventArgs e)
    {
        rightCanvasBottomColourPicker.ColorChanged -= rightCanvasBottomColourPicker_OnColorChanged;
        rightCanvasBottomColourPicker.Color = Avalonia.Media.Colors.White;
        rightCanvasBottomColourPicker.ColorChanged += rightCanvasBottomColourPicker_OnColorChanged;
        Variables.CanvasList[CurrentIndex].BottomColour = null;
        SaveChanges();
        setupCanvas();
    }

    /// <summary>
    /// Stores the chosen canvas moulding. A null SelectedValue or a SelectedValue of -1 is ignored,
    /// so nothing is saved or redrawn for it.
    /// </summary>
    private void RightCanvasMouldingDrop_OnSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (rightCanvasMouldingDrop.SelectedValue == null || (int)rightCanvasMouldingDrop.SelectedValue == -1)
        {
            return;
        }
        // The stored index comes from the selected frameStyleSelectorItem's Index property, not
        // from SelectedValue, which is only used by the guard above.
        Variables.CanvasList[CurrentIndex].MouldingIndex = ((frameStyleSelectorItem)((ComboBox)sender).SelectedItem).Index;
        SaveChanges();
        setupCanvas();
        // Sets the drop-down open again after the save and redraw, so the list is showing after
        // each selection change.
        rightCanvasMouldingDrop.IsDropDownOpen = true;
    }

    /// <summary>
    /// Commits the frame width box. Text the pattern rejects is replaced by the stored width, so
    /// the box never keeps invalid input. Accepted text is compared with the stored width in
    /// centimetres, and only a real change saves, relabels the tab and redraws.
    /// </summary>
    private void RightFrameWidth_OnLostFocus(object? sender, RoutedEventArgs e)
    {
        // The pattern accepts digits with at most one decimal mark of the current culture (the
        // one the sizes are shown and parsed with) and nothing after it but digits, such as "12",
        // "12." or "12.5". Signs, group separators and a leading mark are rejected.
        if (!Regex.IsMatch(rightFrameWidth.Text, @"^[0-9]+(" + Regex.Escape(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator) + ")?[0-9]*$"))
        {
            // Restores the box from the stored centimetre width. In inches it uses "0.##", so
            // 30.48 cm shows as "12". In centimetres it uses plain ToString, which keeps the
            // decimal's scale, so a width stored from 12.5 inches (12.5 × 2.54 = 31.750) shows as
            // "31.750".
            if (Variables.InInches)
                rightFrameWidth.Text = (Variables.FrameList[CurrentIndex].Width / 2.54m).ToString("0.##");
            else
                rightFrameWidth.Text = (Variables.FrameList[CurrentIndex].Width).ToString();
        }
        else
        {
            // checkSizes runs before anything is parsed, so the values read below are whatever it
            // leaves in the three boxes.
            checkSizes(rightFrameWidth, rightFrameHeight, rightFrameMatWidth);
            // The comparison is done in centimetres. For example, in inches mode a box of "12"
            // gives 30.48; if that equals the stored width, the else branch returns with no save
            // or redraw. Only the width is compared here, so a different height box alone does not
            // pass this test.
            if (Variables.InInches && Variables.FrameList[CurrentIndex].Width != decimal.Parse(rightFrameWidth.Text) * 2.54m)
            {
                // Width and height are both taken from the boxes, so whatever checkSizes left in
                // the height box is stored together with the new width.
                Variables.FrameList[CurrentIndex].Width = decimal.Parse(rightFrameWidth.Text) * 2.54m;
                Variables.FrameList[CurrentIndex].Height = decimal.Parse(rightFrameHeight.Text) * 2.54m;
            }
            else if (!Variables.InInches && Variables.FrameList[CurrentIndex].Width != decimal.Parse(rightFrameWidth.Text))
            {
                Variables.FrameList[CurrentIndex].Width = decimal.Parse(rightFrameWidth.Text);
                Variables.FrameList[CurrentIndex].Height = decimal.Parse(rightFrameHeight.Text);
            }
            else
                return;
            // The tab label is rebuilt from the stored centimetre sizes. In inches they are
            // divided without rounding, so 30 cm becomes a long fraction in the label, unlike the
            // rounded labels the unit drop-down writes.
            var item = (TabItem)ProductTabs.SelectedItem;
            var unit = "cm";
            var tabWidth = Variables.FrameList[CurrentIndex].Width;
            var tabHeight = Variables.FrameList[CurrentIndex].Height;

            if (Variables.InInches)
            {
                unit = "\"";
                tabWidth = tabWidth / 2.54m;
                tabHeight = tabHeight / 2.54m;
            }
            // Finds the selected tab's position by matching Id, and stops at the first match.
            var tabIndex = 0;
            foreach(TabItem tab in ProductTabs.Items)
            {
                if (tab.Id == item.Id)
                {
                    break;
                }
                tabIndex++;
            }
            ProductTabs.SelectionChanged -= ProductTabs_OnSelectionChanged;
            // The tab is replaced with a new object rather than edited. Width and Height stay in
            // centimetres, and Text puts height before width, so 40 cm high by 30 cm wide reads
            // "40x30cm".
            ProductTabs.Items[tabIndex] = new TabItem
            {
                Id = item.Id,
                Width = Variables.FrameList[CurrentIndex].Width,
                Height = Variables.FrameList[CurrentIndex].Height,
                Text = tabHeight + "x" + tabWidth + unit
            };
            // Re-selects the replaced tab while the handler is still detached, so the selection
            // change does not reach ProductTabs_OnSelectionChanged.
            ProductTabs.SelectedIndex = tabIndex;
            ProductTabs.SelectionChanged += ProductTabs_OnSelectionChanged;
            SaveChanges();
            // Only a changed width reaches the save and redraw; an unchanged width returned
            // earlier.
            setupFrame();
        }
    }

    /// <summary>
    /// Enter commits the box by calling the lost-focus handler directly; that handler ignores its
    /// sender. When focus later leaves the box, the stored width already matches the box, so that
    /// call returns without saving again.
    /// </summary>
    private void RightFrameWidth_OnKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            RightFrameWidth_OnLostFocus(this, new RoutedEventArgs());
        }
    }

    /// <summary>
    /// Mirror of the width handler for the frame height box. The only differences are that it
    /// restores or compares the height, and it then stores both sizes and relabels the selected
    /// tab.
    /// </summary>
    private void RightFrameHeight_OnLostFocus(object? sender, RoutedEventArgs e)
    {
        if (!Regex.IsMatch(rightFrameHeight.Text, @"^[0-9]+(" + Regex.Escape(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator) + ")?[0-9]*$"))
        {
            if (Variables.InInches)
                rightFrameHeight.Text = (Variables.FrameList[CurrentIndex].Height / 2.54m).ToString("0.##");
            else
                rightFrameHeight.Text = (Variables.FrameList[CurrentIndex].Height).ToString();
        }
        else
        {
            // checkSizes runs before anything is parsed, so the values read below are whatever it
            // leaves in the three boxes.
            checkSizes(rightFrameWidth, rightFrameHeight, rightFrameMatWidth);
            // Only the height is compared here. A matching height returns early even if the width
            // box differs from the stored width.
            if (Variables.InInches && Variables.FrameList[CurrentIndex].Height != decimal.Parse(rightFrameHeight.Text) * 2.54m)
            {
                Variables.FrameList[CurrentIndex].Width = decimal.Parse(rightFrameWidth.Text) * 2.54m;
                Variables.FrameList[CurrentIndex].Height = decimal.Parse(rightFrameHeight.Text) * 2.54m;
            }
            else if (!Variables.InInches && Variables.FrameList[CurrentIndex].Height != decimal.Parse(rightFrameHeight.Text))
            {
                Variables.FrameList[CurrentIndex].Width = decimal.Parse(rightFrameWidth.Text);
                Variables.FrameList[CurrentIndex].Height = decimal.Parse(rightFrameHeight.Text);
            }
            else
                return;
            var item = (TabItem)ProductTabs.SelectedItem;
            var unit = "cm";
            var tabWidth = Variables.FrameList[CurrentIndex].Width;
            var tabHeight = Variables.FrameList[CurrentIndex].Height;

            if (Variables.InInches)
            {
                unit = "\"";
                tabWidth = tabWidth / 2.54m;
                tabHeight = tabHeight / 2.54m;
            }
            var tabIndex = 0;
            foreach (TabItem tab in ProductTabs.Items)
            {
                if (tab.Id == item.Id)
                {
                    break;
                }
                tabIndex++;
            }
            ProductTabs.SelectionChanged -= ProductTabs_OnSelectionChanged;
            ProductTabs.Items[tabIndex] = new TabItem
            {
                Id = item.Id,
                Width = Variables.FrameList[CurrentIndex].Width,
                Height = Variables.FrameList[CurrentIndex].Height,
                Text = tabHeight + "x" + tabWidth + unit
            };
            ProductTabs.SelectedIndex = tabIndex;
            ProductTabs.SelectionChanged += ProductTabs_OnSelectionChanged;
            SaveChanges();
            setupFrame();
        }
    }

    /// <summary>
    /// Enter runs the height commit immediately, the same way the width box does.
    /// </summary>
    private void RightFrameHeight_OnKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            RightFrameHeight_OnLostFocus(this, new RoutedEventArgs());
        }
    }

    /// <summary>
    /// Applies the frame unit drop-down when it closes: index 0 is centimetres and index 1 is
    /// inches. With no selection, the index is set back from Variables.InInches and nothing else
    /// happens.
    /// </summary>
    private void RightFrameMeasurementDrop_OnDropDownClosed(object? sender, EventArgs e)
    {
        if (rightFrameMeasurementDrop.SelectedValue == null)
        {
            if (Variables.InInches)
                rightFrameMeasurementDrop.SelectedIndex = 1;
            else
                rightFrameMeasurementDrop.SelectedIndex = 0;
            return;
        }
        // The boxes are rewritten only when the unit actually changes. Stored values are never
        // converted, only the text shown. For example, 30.48 cm becomes "12" in inches.
        if (rightFrameMeasurementDrop.SelectedIndex == 0 && Variables.InInches == true)
        {
            Variables.InInches = false;
            // Both branches format with "0.##", so switching back to centimetres shows at most two
            // decimal places.
            rightFrameWidth.Text = Variables.FrameList[CurrentIndex].Width.ToString("0.##");
            rightFrameHeight.Text = Variables.FrameList[CurrentIndex].Height.ToString("0.##");
            rightFrameMatWidth.Text = Variables.FrameList[CurrentIndex].MatWidth.ToString("0.##");
        }
        else if(rightFrameMeasurementDrop.SelectedIndex == 1 && Variables.InInches == false)
        {
            Variables.InInches = true;
            rightFrameWidth.Text = (Variables.FrameList[CurrentIndex].Width/2.54m).ToString("0.##");
            rightFrameHeight.Text = (Variables.FrameList[CurrentIndex].Height/2.54m).ToString("0.##");
            rightFrameMatWidth.Text = (Variables.FrameList[CurrentIndex].MatWidth / 2.54m).ToString("0.##");
        }

        // Every tab is relabelled, even when the unit did not change, using each tab's own
        // centimetre Width and Height rather than the current product's list entry.
        ProductTabs.SelectionChanged -= ProductTabs_OnSelectionChanged;
        for (int i = 0; i < ProductTabs.Items.Count; i++)
        {
            var currTab = (TabItem)ProductTabs.Items[i];
            var unit = "cm";
            var tabWidth = currTab.Width;
            var tabHeight = currTab.Height;

            if (Variables.InInches)
            {
                unit = "\"";
                // Math.Round on a decimal uses round-half-to-even at two places. For example, 40 ×
                // 30 cm gives 15.748 and 11.811, and the label reads "15.75x11.81\"".
                tabWidth = Math.Round(tabWidth / 2.54m, 2);
                tabHeight = Math.Round(tabHeight / 2.54m, 2);
            }

            ProductTabs.Items[i] = new TabItem
            {
                Id = currTab.Id,
                Width = currTab.Width,
                Height = currTab.Height,
                Text = tabHeight + "x" + tabWidth + unit
            };
        }

        // The tab at CurrentIndex is selected while the handler is detached. SaveChanges then
        // runs, but setupFrame is not called, because the stored sizes are unchanged.
        ProductTabs.SelectedIndex = CurrentIndex;
        ProductTabs.SelectionChanged += ProductTabs_OnSelectionChanged;
        SaveChanges();
    }

    /// <summary>
    /// Frame version of the moulding picker. It uses the same null and -1 guard, stores the item's
    /// Index in FrameList, redraws with setupFrame, and reopens the list.
    /// </summary>
    private void RightFrameMouldingDrop_OnSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (rightFrameMouldingDrop.SelectedValue == null || (int)rightFrameMouldingDrop.SelectedValue == -1)
        {
            return;
        }
        Variables.FrameList[CurrentIndex].MouldingIndex = ((frameStyleSelectorItem)((ComboBox)sender).SelectedItem).Index;
        SaveChanges();
        setupFrame();
        rightFrameMouldingDrop.IsDropDownOpen = true;
    }

    /// <summary>
    /// Stores the mat colour as the selected control's Tag converted to Int16. It returns when
    /// there is no selection or the selected ComboBoxItem has null Content. Convert.ToInt16 gives 0
    /// for a null Tag.
    /// </summary>
    private void RightFrameMatColourDrop_OnSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (rightFrameMatColourDrop.SelectedValue == null || ((ComboBoxItem)rightFrameMatColourDrop.SelectedValue).Content == null)
        {
            return;
        }
        Variables.FrameList[CurrentIndex].MatColourIndex = Convert.ToInt16(((Control)((ComboBox)sender).SelectedItem).Tag);
        SaveChanges();
        setupFrame();
    }

    /// <summary>
    /// Commits the mat width box using the same pattern and restore rules as the size boxes. The
    /// tab label is not touched here, because tab labels show only width and height.
    /// </summary>
    private void RightFrameMatWidth_OnLostFocus(object? sender, RoutedEventArgs e)
    {
        if (!Regex.IsMatch(rightFrameMatWidth.Text, @"^[0-9]+(" + Regex.Escape(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator) + ")?[0-9]*$"))
        {
            if (Variables.InInches)
                rightFrameMatWidth.Text = (Variables.FrameList[CurrentIndex].MatWidth / 2.54m).ToString("0.##");
            else
                rightFrameMatWidth.Text = (Variables.FrameList[CurrentIndex].MatWidth).ToString();
        }
        else
        {
            checkSizes(rightFrameWidth, rightFrameHeight, rightFrameMatWidth);
            // Only the mat width decides whether anything is saved. When it differs, the width and
            // height boxes as left by checkSizes are stored too, all three converted to
            // centimetres in inches mode.
            if (Variables.InInches && Variables.FrameList[CurrentIndex].MatWidth != decimal.Parse(rightFrameMatWidth.Text) * 2.54m)
            {
                Variables.FrameList[CurrentIndex].Width = decimal.Parse(rightFrameWidth.Text) * 2.54m;
                Variables.FrameList[CurrentIndex].Height = decimal.Parse(rightFrameHeight.Text) * 2.54m;
                Variables.FrameList[CurrentIndex].MatWidth = decimal.Parse(rightFrameMatWidth.Text) * 2.54m;
            }
            else if (!Variables.InInches && Variables.FrameList[CurrentIndex].MatWidth != decimal.Parse(rightFrameMatWidth.Text))
            {
                Variables.FrameList[CurrentIndex].Width = decimal.Parse(rightFrameWidth.Text);
                Variables.FrameList[CurrentIndex].Height = decimal.Parse(rightFrameHeight.Text);
                Variables.FrameList[CurrentIndex].MatWidth = decimal.Parse(rightFrameMatWidth.Text);
            }
            else
                return;
            SaveChanges();
            setupFrame();
        }
    }

    /// <summary>
    /// Enter commits the mat width immediately through the lost-focus handler.
    /// </summary>
    private void RightFrameMatWidth_OnKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            RightFrameMatWidth_OnLostFocus(this, new RoutedEventArgs());
        }
    }

    /// <summary>
    /// Returns when the button is not checked, so only the newly checked radio button writes
    /// GlassType; this button sets 1 and the other one sets 2.
    /// </summary>
    private void rightFrameStandardGlassRadioChecked(object? sender, RoutedEventArgs e)
    {
        if (!(bool)((RadioButton)sender).IsChecked)
        {
            return;
        }
        Variables.FrameList[CurrentIndex].GlassType = 1;
        SaveChanges();
        setupFrame();
    }

    /// <summary>
    /// Second glass option: writes GlassType 2 under the same checked-only guard, then saves and
    /// redraws.
    /// </summary>
    private void rightFramePremiumGlassRadioChecked(object? sender, RoutedEventArgs e)
    {
        if (!(bool)((RadioButton)sender).IsChecked)
        {
            return;
        }
        Variables.FrameList[CurrentIndex].GlassType = 2;
        SaveChanges();
        setupFrame();
    }

    /// <summary>
    /// Copies the checkbox state to Floating on both check and uncheck, then saves and redraws.
    /// </summary>
    private void RightFrameFloatingRadioChecked(object? sender, RoutedEventArgs e)
    {
        var checkbox = (CheckBox)sender;
        Variables.FrameList[CurrentIndex].Floating = (bool)checkbox.IsChecked;
        SaveChanges();
        setupFrame();
    }

    /// <summary>
    /// Copies the sample checkbox state, saves, and reprices instead of redrawing.
    /// Functions.framePrice is given the stored centimetre sizes as doubles, the mat colour index,
    /// and the moulding's mouldingCategory looked up in MouldingList, plus glass type and sample
    /// flag. The result is passed to doPrice.
    /// </summary>
    private void RightFrameSampleRadioChecked(object? sender, RoutedEventArgs e)
    {
        var checkbox = (CheckBox)sender;
        Variables.FrameList[CurrentIndex].Sample = (bool)checkbox.IsChecked;
        SaveChanges();
        var width = decimal.ToDouble(Variables.FrameList[CurrentIndex].Width);
        var height = decimal.ToDouble(Variables.FrameList[CurrentIndex].Height);
        var matWidth = decimal.ToDouble(Variables.FrameList[CurrentIndex].MatWidth);
        int mouldingIndex = Variables.FrameList[CurrentIndex].MouldingIndex;
        int matColourIndex = Variables.FrameList[CurrentIndex].MatColourIndex;
        int glassType = Variables.FrameList[CurrentIndex].GlassType;
        bool sample = Variables.FrameList[CurrentIndex].Sample;

        // MouldingIndex is used directly as a position in Variables.MouldingList, so it has to be
        // a valid index into that list.
        var currMoulding = Variables.MouldingList[mouldingIndex];
        doPrice(Functions.framePrice(width, height, matWidth, matColourIndex, currMoulding.mouldingCategory,
            glassType, sample));
    }

    /// <summary>
    /// Glassless version of the width commit. The border width box takes the mat box's place in
    /// checkSizes, and the values go into GlasslessList. It still redraws through setupFrame.
    /// </summary>
    private void RightGlasslessWidth_OnLostFocus(object? sender, RoutedEventArgs e)
    {
        if (!Regex.IsMatch(rightGlasslessWidth.Text, @"^[0-9]+(" + Regex.Escape(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator) + ")?[0-9]*$"))
        {
            if (Variables.InInches)
                rightGlasslessWidth.Text = (Variables.GlasslessList[CurrentIndex].Width / 2.54m).ToString("0.##");
            else
                rightGlasslessWidth.Text = (Variables.GlasslessList[CurrentIndex].Width).ToString();
        }
        else
        {
            // checkSizes runs before anything is parsed, so the values read below are whatever it
            // leaves in the three boxes.
            checkSizes(rightGlasslessWidth, rightGlasslessHeight, rightGlasslessBorderWidth);
            // As with the frame, only the width is compared, in centimetres. An equal value
            // returns with no save, relabel or redraw.
            if (Variables.InInches && Variables.GlasslessList[CurrentIndex].Width != decimal.Parse(rightGlasslessWidth.Text) * 2.54m)
            {
                Variables.GlasslessList[CurrentIndex].Width = decimal.Parse(rightGlasslessWidth.Text) * 2.54m;
                Variables.GlasslessList[CurrentIndex].Height = decimal.Parse(rightGlasslessHeight.Text) * 2.54m;
            }
            else if (!Variables.InInches && Variables.GlasslessList[CurrentIndex].Width != decimal.Parse(rightGlasslessWidth.Text))
            {
                Variables.GlasslessList[CurrentIndex].Width = decimal.Parse(rightGlasslessWidth.Text);
                Variables.GlasslessList[CurrentIndex].Height = decimal.Parse(rightGlasslessHeight.Text);
            }
            else
                return;
            // Rebuilds the selected tab's label from the glassless sizes, with unrounded inch
            // values, by the same Id search and detached replacement as the frame handlers.
            var item = (TabItem)ProductTabs.SelectedItem;
            var unit = "cm";
            var tabWidth = Variables.GlasslessList[CurrentIndex].Width;
            var tabHeight = Variables.GlasslessList[CurrentIndex].Height;

            if (Variables.InInches)
            {
                unit = "\"";
                tabWidth = tabWidth / 2.54m;
                tabHeight = tabHeight / 2.54m;
            }
            var tabIndex = 0;
            foreach (TabItem tab in ProductTabs.Items)
            {
                if (tab.Id == item.Id)
                {
                    break;
                }
                tabIndex++;
            }
            ProductTabs.SelectionChanged -= ProductTabs_OnSelectionChanged;
            ProductTabs.Items[tabIndex] = new TabItem
            {
                Id = item.Id,
                Width = Variables.GlasslessList[CurrentIndex].Width,
                Height = Variables.GlasslessList[CurrentIndex].Height,
                Text = tabHeight + "x" + tabWidth + unit
            };
            ProductTabs.SelectedIndex = tabIndex;
            ProductTabs.SelectionChanged += ProductTabs_OnSelectionChanged;
            SaveChanges();
            setupFrame();
        }
    }

    /// <summary>
    /// Enter commits the glassless width immediately.
    /// </summary>
    private void RightGlasslessWidth_OnKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            RightGlasslessWidth_OnLostFocus(this, new RoutedEventArgs());
        }
    }

    /// <summary>
    /// Glassless height commit. It mirrors the width handler but compares the height, then stores
    /// both sizes from the boxes and relabels the selected tab.
    /// </summary>
    private void RightGlasslessHeight_OnLostFocus(object? sender, RoutedEventArgs e)
    {
        if (!Regex.IsMatch(rightGlasslessHeight.Text, @"^[0-9]+(" + Regex.Escape(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator) + ")?[0-9]*$"))
        {
            if (Variables.InInches)
                rightGlasslessHeight.Text = (Variables.GlasslessList[CurrentIndex].Height / 2.54m).ToString("0.##");
            else
                rightGlasslessHeight.Text = (Variables.GlasslessList[CurrentIndex].Height).ToString();
        }
        else
        {
            // checkSizes runs before anything is parsed, so the values read below are whatever it
            // leaves in the three boxes.
            checkSizes(rightGlasslessWidth, rightGlasslessHeight, rightGlasslessBorderWidth);
            // Only the height decides here. When it differs, the width box is stored as well, and
            // in inches mode both are multiplied by 2.54.
            if (Variables.InInches && Variables.GlasslessList[CurrentIndex].Height != decimal.Parse(rightGlasslessHeight.Text) * 2.54m)
            {
                Variables.GlasslessList[CurrentIndex].Width = decimal.Parse(rightGlasslessWidth.Text) * 2.54m;
                Variables.GlasslessList[CurrentIndex].Height = decimal.Parse(rightGlasslessHeight.Text) * 2.54m;
            }
            else if (!Variables.InInches && Variables.GlasslessList[CurrentIndex].Height != decimal.Parse(rightGlasslessHeight.Text))
            {
                Variables.GlasslessList[CurrentIndex].Width = decimal.Parse(rightGlasslessWidth.Text);
                Variables.GlasslessList[CurrentIndex].Height = decimal.Parse(rightGlasslessHeight.Text);
            }
            else
                return;
            var item = (TabItem)ProductTabs.SelectedItem;
            var unit = "cm";
            var tabWidth = Variables.GlasslessList[CurrentIndex].Width;
            var tabHeight = Variables.GlasslessList[CurrentIndex].Height;

            if (Variables.InInches)
            {
                unit = "\"";
                tabWidth = tabWidth / 2.54m;
                tabHeight = tabHeight / 2.54m;
            }
            var tabIndex = 0;
            foreach (TabItem tab in ProductTabs.Items)
            {
                if (tab.Id == item.Id)
                {
                    break;
                }
                tabIndex++;
            }
            ProductTabs.SelectionChanged -= ProductTabs_OnSelectionChanged;
            ProductTabs.Items[tabIndex] = new TabItem
            {
                Id = item.Id,
                Width = Variables.GlasslessList[CurrentIndex].Width,
                Height = Variables.GlasslessList[CurrentIndex].Height,
                Text = tabHeight + "x" + tabWidth + unit
            };
            ProductTabs.SelectedIndex = tabIndex;
            ProductTabs.SelectionChanged += ProductTabs_OnSelectionChanged;
            SaveChanges();
            setupFrame();
        }
    }

    /// <summary>
    /// Enter commits the glassless height immediately.
    /// </summary>
    private void RightGlasslessHeight_OnKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            RightGlasslessHeight_OnLostFocus(this, new RoutedEventArgs());
        }
    }

    /// <summary>
    /// Glassless copy of the unit drop-down handler. Index 0 is centimetres and index 1 is inches,
    /// and the third box shows Borderwidth instead of MatWidth.
    /// </summary>
    private void RightGlasslessMeasurementDrop_OnDropDownClosed(object? sender, EventArgs e)
    {
        if (rightGlasslessMeasurementDrop.SelectedValue == null)
        {
            if (Variables.InInches)
                rightGlasslessMeasurementDrop.SelectedIndex = 1;
            else
                rightGlasslessMeasurementDrop.SelectedIndex = 0;
            return;
        }
        if (rightGlasslessMeasurementDrop.SelectedIndex == 0 && Variables.InInches == true)
        {
            Variables.InInches = false;
            rightGlasslessWidth.Text = Variables.GlasslessList[CurrentIndex].Width.ToString("0.##");
            rightGlasslessHeight.Text = Variables.GlasslessList[CurrentIndex].Height.ToString("0.##");
            rightGlasslessBorderWidth.Text = Variables.GlasslessList[CurrentIndex].Borderwidth.ToString("0.##");
        }
        else if (rightGlasslessMeasurementDrop.SelectedIndex == 1 && Variables.InInches == false)
        {
            Variables.InInches = true;
            rightGlasslessWidth.Text = (Variables.GlasslessList[CurrentIndex].Width / 2.54m).ToString("0.##");
            rightGlasslessHeight.Text = (Variables.GlasslessList[CurrentIndex].Height / 2.54m).ToString("0.##");
            rightGlasslessBorderWidth.Text = (Variables.GlasslessList[CurrentIndex].Borderwidth / 2.54m).ToString("0.##");
        }

        // As in the frame handler, all tabs are relabelled from their own centimetre sizes, with
        // inch values rounded to two places.
        ProductTabs.SelectionChanged -= ProductTabs_OnSelectionChanged;
        for (int i = 0; i < ProductTabs.Items.Count; i++)
        {
            var currTab = (TabItem)ProductTabs.Items[i];
            var unit = "cm";
            var tabWidth = currTab.Width;
            var tabHeight = currTab.Height;

            if (Variables.InInches)
            {
                unit = "\"";
                tabWidth = Math.Round(tabWidth / 2.54m, 2);
                tabHeight = Math.Round(tabHeight / 2.54m, 2);
            }

            ProductTabs.Items[i] = new TabItem
            {
                Id = currTab.Id,
                Width = currTab.Width,
                Height = currTab.Height,
                Text = tabHeight + "x" + tabWidth + unit
            };
        }

        // The selection is restored to CurrentIndex before reattaching, and the change is saved
        // without a redraw.
        ProductTabs.SelectedIndex = CurrentIndex;
        ProductTabs.SelectionChanged += ProductTabs_OnSelectionChanged;
        SaveChanges();
    }

    /// <summary>
    /// Glassless moulding picker: the same null and -1 guard, stores the item's Index in
    /// GlasslessList, redraws through setupFrame, and reopens the list.
    /// </summary>
    private void RightGlasslessMouldingDrop_OnSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (rightGlasslessMouldingDrop.SelectedValue == null || (int)rightGlasslessMouldingDrop.SelectedValue == -1)
        {
            return;
        }
        Variables.GlasslessList[CurrentIndex].MouldingIndex = ((frameStyleSelectorItem)((ComboBox)sender).SelectedItem).Index;
        SaveChanges();
        setupFrame();
        rightGlasslessMouldingDrop.IsDropDownOpen = true;
    }

    /// <summary>
    /// Stores the border colour from the selected control's Tag as Int16, under the same guard as
    /// the mat colour: no selection or null Content is ignored.
    /// </summary>
    private void RightGlasslessBorderColourDrop_OnSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (rightGlasslessBorderColourDrop.SelectedValue == null || ((ComboBoxItem)rightGlasslessBorderColourDrop.SelectedValue).Content == null)
        {
            return;
        }
        Variables.GlasslessList[CurrentIndex].BorderColourIndex = Convert.ToInt16(((Control)((ComboBox)sender).SelectedItem).Tag);
        SaveChanges();
        setupFrame();
    }
}
