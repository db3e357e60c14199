using System;
using System.Collections.Generic;
using System.Configuration;
using Avalonia.Controls;
using Avalonia.Interactivity;
using ZalraFen.ShoppingCart.Models;

namespace ZalraFen.ShoppingCart;

/// <summary>
/// One row of the cart list; its DataContext is the row's ShoppingCartItem. The rows come in the
/// order populateCartList adds them: canvases, frames, multis, glassless, then mounts.
/// </summary>
public partial class ShoppingCartItemView : UserControl
{
    public ShoppingCartItemView()
    {
        InitializeComponent();
    }

    private int rowIndex()
    {
        return Variables.ShoppingCart.ShoppingCartList.IndexOf((ShoppingCartItem)DataContext);
    }

    private void saveConfig()
    {
        Variables._config.Save(ConfigurationSaveMode.Modified);
        ConfigurationManager.RefreshSection(Variables._config.AppSettings.SectionInformation.Name);
        Variables.ShoppingCart.setupRightView(0);
    }

    private void RemoveItem_OnClick(object? sender, RoutedEventArgs e)
    {
        int index = rowIndex();
        // Takes the product off its list and its saved entry (keyed by its Key), as the editor's
        // remove button does.
        bool remove<T>(List<T> list, string section, Func<T, int> key)
        {
            if (index >= list.Count)
            {
                index -= list.Count;
                return false;
            }
            ((AppSettingsSection)Variables._config.GetSection(section)).Settings.Remove(key(list[index]).ToString());
            list.RemoveAt(index);
            return true;
        }
        _ = remove(Variables.CanvasList, "canvasList", p => p.Key) || remove(Variables.FrameList, "frameList", p => p.Key) ||
            remove(Variables.MultiList, "multiList", p => p.Key) || remove(Variables.GlasslessList, "glasslessList", p => p.Key) ||
            remove(Variables.MountList, "mountList", p => p.Key);
        saveConfig();
    }

    /// <summary>
    /// Qty is the image count of a mount (each image is one mount, as in the editor's quantity);
    /// every other row is one product, so only mount rows are changed.
    /// </summary>
    private PPMount? rowMount()
    {
        int index = rowIndex() - Variables.CanvasList.Count - Variables.FrameList.Count - Variables.MultiList.Count - Variables.GlasslessList.Count;
        return index < 0 ? null : Variables.MountList[index];
    }

    private void DecrementQuantity_OnClick(object? sender, RoutedEventArgs e)
    {
        PPMount? mount = rowMount();
        if (mount == null || mount.images.Count <= 1)
        {
            return;
        }
        mount.images.RemoveAt(mount.images.Count - 1);
        // The saved mount is its header followed by one "|location" per image.
        KeyValueConfigurationElement saved = ((AppSettingsSection)Variables._config.GetSection("mountList")).Settings[mount.Key.ToString()];
        saved.Value = saved.Value.Substring(0, saved.Value.LastIndexOf('|'));
        saveConfig();
    }

    private void IncrementQuantity_OnClick(object? sender, RoutedEventArgs e)
    {
        PPMount? mount = rowMount();
        if (mount == null)
        {
            return;
        }
        mount.images.Add(new PPMountImage());
        ((AppSettingsSection)Variables._config.GetSection("mountList")).Settings[mount.Key.ToString()].Value += "|";
        saveConfig();
    }

    private void OpenWarrantyPopup_Clicked(object? sender, RoutedEventArgs e)
    {
        // The program has no warranty popup or warranty data, so there is nothing to show yet.
    }
}
