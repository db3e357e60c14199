/*
 * Runs the product editor's item buttons. The four add buttons send the main window to the shared
 * product adder on a fixed tab. The remove button drops one item from the active category's
 * in-memory list and its saved configuration section, then removes the matching tab. The continue
 * button checks every image file before opening a new shopping cart. The handlers share the static
 * Variables lists and the lazily created ProductAdder, and they clear overlayList and its grid
 * overlays every time the editor hands over to another view.
 */
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using MsBox.Avalonia.Enums;
using ZalraFen.ProductAdd;
using ZalraFen.ShoppingCart;
using Avalonia.Media.Imaging;
using Avalonia;

namespace ZalraFen.ProductEdit;

public partial class ProductEditor : UserControl
{
    /// <summary>
    /// Opens the adder on tab index 2. The ProductAdder is created only on first use, and the same
    /// instance is reused on later clicks, so it keeps whatever it held before.
    /// </summary>
    private void MultiAddButton_OnClick(object? sender, RoutedEventArgs e)
    {
        if (Variables.ProductAdd == null)
        {
            Variables.ProductAdd = new ProductAdder();
        }

        Variables.ProductAdd.MainTabs.SelectedIndex = 2;
        Variables.ProductAdd.CancelButton.IsVisible = true;
        Variables.MainWindow.changeContent(Variables.ProductAdd);
        // Each overlay is taken off editGrid and the list is emptied, so the editor holds none of
        // this visit's overlays after switching away.
        foreach (var overlay in overlayList)
        {
            editGrid.Children.Remove(overlay);
        }

        overlayList.Clear();
    }

    /// <summary>
    /// Does the same steps as the multi add button but selects tab index 5.
    /// </summary>
    private void MountsAddButton_OnClick(object? sender, RoutedEventArgs e)
    {
        if (Variables.ProductAdd == null)
        {
            Variables.ProductAdd = new ProductAdder();
        }

        Variables.ProductAdd.MainTabs.SelectedIndex = 5;
        Variables.ProductAdd.CancelButton.IsVisible = true;
        Variables.MainWindow.changeContent(Variables.ProductAdd);
        foreach (var overlay in overlayList)
        {
            editGrid.Children.Remove(overlay);
        }

        overlayList.Clear();
    }

    /// <summary>
    /// Does the same steps as the multi add button but selects tab index 4.
    /// </summary>
    private void BoxesAddButton_OnClick(object? sender, RoutedEventArgs e)
    {
        if (Variables.ProductAdd == null)
        {
            Variables.ProductAdd = new ProductAdder();
        }

        Variables.ProductAdd.MainTabs.SelectedIndex = 4;
        Variables.ProductAdd.CancelButton.IsVisible = true;
        Variables.MainWindow.changeContent(Variables.ProductAdd);
        foreach (var overlay in overlayList)
        {
            editGrid.Children.Remove(overlay);
        }

        overlayList.Clear();
    }

    /// <summary>
    /// Does the same steps as the multi add button but selects tab index 6.
    /// </summary>
    private void AccessoriesAddButton_OnClick(object? sender, RoutedEventArgs e)
    {
        if (Variables.ProductAdd == null)
        {
            Variables.ProductAdd = new ProductAdder();
        }

        Variables.ProductAdd.MainTabs.SelectedIndex = 6;
        Variables.ProductAdd.CancelButton.IsVisible = true;
        Variables.MainWindow.changeContent(Variables.ProductAdd);
        foreach (var overlay in overlayList)
        {
            editGrid.Children.Remove(overlay);
        }

        overlayList.Clear();
    }

    /// <summary>
    /// The clicked button's Tag must be an int that equals both the item's Key and its TabItem's
    /// Id, and the casts throw otherwise. currentLeftMenu chooses the list and config section. If
    /// it matches none of the five names, no list changes, but the config is still saved and the
    /// tab search still runs.
    /// </summary>
    private void ItemRemoveButton_OnClick(object? sender, RoutedEventArgs e)
    {
        var button = (Button)sender;
        if (currentLeftMenu == "LeftMenuCanvases")
        {
            var settings = ((AppSettingsSection)_config.GetSection("canvasList")).Settings;
            int removedKey = -1;
            // This is a linear search by Key. The break right after Remove ends the loop before
            // the enumerator steps again over the changed collection.
            foreach (var canvas in Variables.CanvasList)
            {
                if (canvas.Key == (int)button.Tag)
                {
                    removedKey = canvas.Key;
                    Variables.CanvasList.Remove(canvas);
                    break;
                }
            }

            // The saved entry is keyed by the item's Key as a string. removedKey stays -1 when no
            // item matched.
            settings.Remove(removedKey.ToString());
            // Once the last canvas is gone, the right panel is disabled and the preview images and
            // text overlay are cleared so nothing stale stays on screen.
            if (Variables.CanvasList.Count == 0)
            {
                rightCanvas.IsEnabled = false;
                TextOverlay.IsVisible = false;
                OverlayImage.Source = null;
                MainImage.Source = null;
            }
        }
        else if (currentLeftMenu == "LeftMenuFrames")
        {
            // Follows the same steps as the canvas branch, using FrameList and the frameList
            // section.
            var settings = ((AppSettingsSection)_config.GetSection("frameList")).Settings;
            int removedKey = -1;
            foreach (var frame in Variables.FrameList)
            {
                if (frame.Key == (int)button.Tag)
                {
                    removedKey = frame.Key;
                    Variables.FrameList.Remove(frame);
                    break;
                }
            }

            settings.Remove(removedKey.ToString());
            if (Variables.FrameList.Count == 0)
            {
                rightFrame.IsEnabled = false;
                TextOverlay.IsVisible = false;
                OverlayImage.Source = null;
                MainImage.Source = null;
            }
        }
        else if (currentLeftMenu == "LeftMenuGlassless")
        {
            // Follows the same steps as the canvas branch, using GlasslessList and the
            // glasslessList section.
            var settings = ((AppSettingsSection)_config.GetSection("glasslessList")).Settings;
            int removedKey = -1;
            foreach (var glassless in Variables.GlasslessList)
            {
                if (glassless.Key == (int)button.Tag)
                {
                    removedKey = glassless.Key;
                    Variables.GlasslessList.Remove(glassless);
                    break;
                }
            }

            settings.Remove(removedKey.ToString());
            if (Variables.GlasslessList.Count == 0)
            {
                rightGlassless.IsEnabled = false;
                TextOverlay.IsVisible = false;
                OverlayImage.Source = null;
                MainImage.Source = null;
            }
        }
        else if (currentLeftMenu == "LeftMenuMultis")
        {
            // Follows the same steps as the canvas branch, using MultiList and the multiList
            // section.
            var settings = ((AppSettingsSection)_config.GetSection("multiList")).Settings;
            int removedKey = -1;
            foreach (var multi in Variables.MultiList)
            {
                if (multi.Key == (int)button.Tag)
                {
                    removedKey = multi.Key;
                    Variables.MultiList.Remove(multi);
                    break;
                }
            }

            settings.Remove(removedKey.ToString());
            if (Variables.MultiList.Count == 0)
            {
                rightMulti.IsEnabled = false;
                TextOverlay.IsVisible = false;
                OverlayImage.Source = null;
                MainImage.Source = null;
            }
        }
        else if (currentLeftMenu == "LeftMenuMounts")
        {
            // Follows the same steps as the canvas branch, using MountList and the mountList
            // section.
            var settings = ((AppSettingsSection)_config.GetSection("mountList")).Settings;
            int removedKey = -1;
            foreach (var mount in Variables.MountList)
            {
                if (mount.Key == (int)button.Tag)
                {
                    removedKey = mount.Key;
                    Variables.MountList.Remove(mount);
                    break;
                }
            }

            settings.Remove(removedKey.ToString());
            if (Variables.MountList.Count == 0)
            {
                rightMount.IsEnabled = false;
                TextOverlay.IsVisible = false;
                OverlayImage.Source = null;
                MainImage.Source = null;
            }
        }

        // Modified mode writes only the changed sections to the file. The refresh then reloads the
        // appSettings section, so later ConfigurationManager reads of it come from the file.
        _config.Save(ConfigurationSaveMode.Modified);
        ConfigurationManager.RefreshSection(_config.AppSettings.SectionInformation.Name);

        // Matches the tab by Id against the same Tag. The break stops enumeration right after the
        // Items collection is changed.
        foreach (TabItem tab in ProductTabs.Items)
        {
            if (tab.Id == (int)button.Tag)
            {
                ProductTabs.Items.Remove(tab);
                break;
            }
        }

        // With no tabs left, the first non-empty list is chosen in the fixed order canvases,
        // frames, glassless, multis, mounts. For example, with zero canvases and two frames, the
        // frame menu is set up. Boxes and accessories are not considered here.
        if (ProductTabs.Items.Count == 0)
        {
            if (Variables.CanvasList.Count > 0)
            {
                setupLeftMenu(LeftMenuCanvases);
            }

            else if (Variables.FrameList.Count > 0)
            {
                setupLeftMenu(LeftMenuFrames);
            }

            else if (Variables.GlasslessList.Count > 0)
            {
                setupLeftMenu(LeftMenuGlassless);
            }

            else if (Variables.MultiList.Count > 0)
            {
                setupLeftMenu(LeftMenuMultis);
            }

            else if (Variables.MountList.Count > 0)
            {
                setupLeftMenu(LeftMenuMounts);
            }
            else
            {
                // All five lists are empty, so the editor returns to the adder. Unlike the add
                // buttons, this path sets neither the tab index nor CancelButton, so the adder
                // opens as it was last left.
                if (Variables.ProductAdd == null)
                {
                    Variables.ProductAdd = new ProductAdder();
                }


                Variables.MainWindow.changeContent(Variables.ProductAdd);
                foreach (var overlay in overlayList)
                {
                    editGrid.Children.Remove(overlay);
                }

                overlayList.Clear();
            }
        }
    }


    /// <summary>
    /// The continue handler first requires at least one item across all seven lists, then checks
    /// image files before opening the cart.
    /// </summary>
    private void ContinueButton_OnClick(object? sender, RoutedEventArgs e)
    {
        if (Variables.CanvasList.Count == 0 && Variables.FrameList.Count == 0 && Variables.MultiList.Count == 0 &&
            Variables.GlasslessList.Count == 0 && Variables.MountList.Count == 0 && Variables.BoxList.Count == 0 &&
            Variables.AccessoryList.Count == 0)
        {
            Functions.showAlertWarning("No products", this);
        }
        else
        {
            // Each canvas needs a non-empty Location that exists on disk. The first failure shows
            // its warning and returns, so no cart is built. For example, a canvas whose image file
            // was deleted stops here with the canvas warning.
            foreach (PPCanvas canvas in Variables.CanvasList)
            {
                if (canvas.Location == "" || File.Exists(canvas.Location) == false)
                {
                    Functions.showAlertWarning("A canvas is missing an image.", this);
                    return;
                }
            }

            foreach (PPFrame frame in Variables.FrameList)
            {
                if (frame.Location == "" || File.Exists(frame.Location) == false)
                {
                    Functions.showAlertWarning("A frame is missing an image", this);
                    return;
                }
            }

            // A multi passes only if every one of its openings has an existing image file, and a
            // single bad opening fails the whole check.
            foreach (PPMulti multi in Variables.MultiList)
            {
                foreach (var opening in multi.Openings)
                {
                    if (opening.Location == "" || File.Exists(opening.Location) == false)
                    {
                        Functions.showAlertWarning("A multi is missing an image", this);
                        return;
                    }
                }
            }

            // Glassless items get the same file check. Mounts, boxes and accessories have no image
            // check here.
            foreach (PPGlassless glassless in Variables.GlasslessList)
            {
                if (glassless.Location == "" || File.Exists(glassless.Location) == false)
                {
                    Functions.showAlertWarning("A glassless is missing an image", this);
                    return;
                }
            }
            // A new ShoppingCart is built on each successful continue instead of reusing the
            // earlier instance.
            Variables.ShoppingCart = null;
            Variables.ShoppingCart = new ShoppingCart.ShoppingCart();
            Variables.MainWindow.changeContent(Variables.ShoppingCart);
        }
    }
}
