/*
 * On load, the tab strip is rebuilt from whichever product list matches currentLeftMenu, with one
 * tab per stored item. OnLoaded then points CurrentIndex at the last item and calls that
 * category's right-panel and setup methods. setupTabs must run first, because it resets
 * CurrentIndex to 0 and fills ProductTabs before the load logic moves the index to the end. Sizes
 * are held in centimetres and converted to rounded inches for the labels when Variables.InInches
 * is set. doPrice writes a currency-formatted amount into the price label.
 */
using System;
using System.Runtime.Serialization.Json;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Media.Imaging;

namespace ZalraFen.ProductEdit;

public partial class ProductEditor : UserControl
{
    /// <summary>
    /// The menu entry, index and panels are touched only when the current category's list is
    /// non-empty. If currentLeftMenu matches no branch or its list is empty, the control is left
    /// with only the rebuilt tab strip, and CurrentIndex stays at the 0 that setupTabs set.
    /// </summary>
    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);
        setupTabs();

        if (currentLeftMenu == "LeftMenuCanvases" && Variables.CanvasList.Count > 0)
        {
            LeftMenuSelect(LeftMenuCanvases);
            // This is the same index that setupTabs gave ProductTabs.SelectedIndex. For example,
            // with three canvases both are 2, so the right panel and the selected tab refer to the
            // same item.
            CurrentIndex = Variables.CanvasList.Count - 1;
            setupCanvasRight();
            setupCanvas(false);
        }else if (currentLeftMenu == "LeftMenuFrames" && Variables.FrameList.Count > 0)
        {
            LeftMenuSelect(LeftMenuFrames);
            CurrentIndex = Variables.FrameList.Count - 1;
            setupFrameRight();
            setupFrame(false);
        }else if (currentLeftMenu == "LeftMenuGlassless" && Variables.GlasslessList.Count > 0)
        {
            LeftMenuSelect(LeftMenuGlassless);
            CurrentIndex = Variables.GlasslessList.Count - 1;
            setupGlasslessRight();
            setupFrame(false);
        }else if (currentLeftMenu == "LeftMenuMultis" && Variables.MultiList.Count > 0)
        {
            LeftMenuSelect(LeftMenuMultis);
            CurrentIndex = Variables.MultiList.Count - 1;
            setupMultiRight();
            setupMulti(false);
        }else if (currentLeftMenu == "LeftMenuMounts" && Variables.MountList.Count > 0)
        {
            LeftMenuSelect(LeftMenuMounts);
            CurrentIndex = Variables.MountList.Count - 1;
            setupMountRight();
            setupMount(false);
        }
    }

    /// <summary>
    /// Tabs are rebuilt from scratch each call, in list order. Only the branch for currentLeftMenu
    /// adds anything, so an unknown menu name leaves the strip empty and the row height unchanged.
    /// </summary>
    private void setupTabs()
    {
        CurrentIndex = 0;
        // The handler is detached before clearing and re-adding so that the SelectedIndex changes
        // made here do not raise ProductTabs_OnSelectionChanged. It is reattached at the end.
        ProductTabs.SelectionChanged -= ProductTabs_OnSelectionChanged;
        ProductTabs.Items.Clear();
        // The label shows a centimetre suffix unless inches are on, in which case a double-quote
        // inch mark is used.
        var unitText = "cm";
        if (Variables.InInches)
        {
            unitText = "\"";
        }
        
        if (currentLeftMenu == "LeftMenuCanvases")
        {
            if (Variables.CanvasList.Count > 0)
            {
                // Row 1 of MainGrid is given 20 pixels when there are items and collapsed to 0
                // otherwise, which hides the tab row for an empty list.
                MainGrid.RowDefinitions[1].Height = new GridLength(20, GridUnitType.Pixel);
                foreach (var canvas in Variables.CanvasList)
                {
                    var cWidth = canvas.Width;
                    var cHeight = canvas.Height;
                    if (Variables.InInches)
                    {
                        unitText = "\"";
                        // For example, 50 cm gives 50 / 2.54 = 19.685…, which rounds to 19.69.
                        // Only the label uses the converted numbers; the TabItem Width and Height
                        // keep the stored centimetre values.
                        cWidth =  Math.Round(cWidth / 2.54m,2);
                        cHeight =  Math.Round(cHeight / 2.54m,2);
                    }
                    ProductTabs.Items.Add(new TabItem
                    {
                        Id = canvas.Key,
                        Width = canvas.Width,
                        Height = canvas.Height,
                        Text = $"{cHeight}x{cWidth}{unitText}",
                    });
                    // This is assigned on every pass but always to the last index, so the final
                    // tab ends up selected after the loop. It is set while the handler is
                    // detached.
                    ProductTabs.SelectedIndex = Variables.CanvasList.Count - 1;
                }
            }
            else
            {
                MainGrid.RowDefinitions[1].Height = new GridLength(0, GridUnitType.Pixel);
            }
        }else if (currentLeftMenu == "LeftMenuFrames")
        {
            if (Variables.FrameList.Count > 0)
            {
                MainGrid.RowDefinitions[1].Height = new GridLength(20, GridUnitType.Pixel);
                foreach (var frame in Variables.FrameList)
                {
                    var cWidth = frame.Width;
                    var cHeight = frame.Height;
                    if (Variables.InInches)
                    {
                        unitText = "\"";
                        cWidth =  Math.Round(cWidth / 2.54m,2);
                        cHeight =  Math.Round(cHeight / 2.54m,2);
                    }
                    ProductTabs.Items.Add(new TabItem
                    {
                        Id = frame.Key,
                        Width = frame.Width,
                        Height = frame.Height,
                        Text = $"{cHeight}x{cWidth}{unitText}",
                    });
                    ProductTabs.SelectedIndex = Variables.FrameList.Count - 1;
                }
            }
            else
            {
                MainGrid.RowDefinitions[1].Height = new GridLength(0, GridUnitType.Pixel);
            }
        }else if (currentLeftMenu == "LeftMenuGlassless")
        {
            if (Variables.GlasslessList.Count > 0)
            {
                MainGrid.RowDefinitions[1].Height = new GridLength(20, GridUnitType.Pixel);
                foreach (var glassless in Variables.GlasslessList)
                {
                    var cWidth = glassless.Width;
                    var cHeight = glassless.Height;
                    if (Variables.InInches)
                    {
                        unitText = "\"";
                        cWidth =  Math.Round(cWidth / 2.54m,2);
                        cHeight =  Math.Round(cHeight / 2.54m,2);
                    }
                    ProductTabs.Items.Add(new TabItem
                    {
                        Id = glassless.Key,
                        Width = glassless.Width,
                        Height = glassless.Height,
                        Text = $"{cHeight}x{cWidth}{unitText}",
                    });
                    ProductTabs.SelectedIndex = Variables.GlasslessList.Count - 1;
                }
            }
            else
            {
                MainGrid.RowDefinitions[1].Height = new GridLength(0, GridUnitType.Pixel);
            }
        }else if (currentLeftMenu == "LeftMenuMultis")
        {
            if (Variables.MultiList.Count > 0)
            {
                MainGrid.RowDefinitions[1].Height = new GridLength(20, GridUnitType.Pixel);
                foreach (var multi in Variables.MultiList)
                {
                    var cWidth = multi.Width;
                    var cHeight = multi.Height;
                    if (Variables.InInches)
                    {
                        unitText = "\"";
                        cWidth =  Math.Round(cWidth / 2.54m,2);
                        cHeight =  Math.Round(cHeight / 2.54m,2);
                    }
                    ProductTabs.Items.Add(new TabItem
                    {
                        Id = multi.Key,
                        Width = multi.Width,
                        Height = multi.Height,
                        Text = $"{cHeight}x{cWidth}{unitText}",
                    });
                    ProductTabs.SelectedIndex = Variables.MultiList.Count - 1;
                }
            }
            else
            {
                MainGrid.RowDefinitions[1].Height = new GridLength(0, GridUnitType.Pixel);
            }
        }else if (currentLeftMenu == "LeftMenuMounts")
        {
            if (Variables.MountList.Count > 0)
            {
                MainGrid.RowDefinitions[1].Height = new GridLength(20, GridUnitType.Pixel);
                foreach (var mount in Variables.MountList)
                {
                    var cWidth = mount.Width;
                    var cHeight = mount.Height;
                    // Mounts also carry an opening size, converted the same way as the outer size.
                    var oWidth = mount.OpeningWidth;
                    var oHeight = mount.OpeningHeight;
                    if (Variables.InInches)
                    {
                        unitText = "\"";
                        cWidth =  Math.Round(cWidth / 2.54m,2);
                        cHeight =  Math.Round(cHeight / 2.54m,2);
                        oWidth =  Math.Round(oWidth / 2.54m,2);
                        oHeight =  Math.Round(oHeight / 2.54m,2);
                    }
                    ProductTabs.Items.Add(new TabItem
                    {
                        Id = mount.Key,
                        Width = mount.Width,
                        Height = mount.Height,
                        Text = $"{cHeight}x{cWidth}{unitText} ({oHeight}x{oWidth}{unitText})",
                    });
                    ProductTabs.SelectedIndex = Variables.MountList.Count - 1;
                }
            }
            else
            {
                MainGrid.RowDefinitions[1].Height = new GridLength(0, GridUnitType.Pixel);
            }
            
        }

        // The handler is reattached only after every tab exists, so later selection changes by the
        // user reach it, but none of the setup steps above did.
        ProductTabs.SelectionChanged += ProductTabs_OnSelectionChanged;
    }

    /// <summary>
    /// The C format specifier uses the current culture's currency symbol and decimal places. The
    /// amount is shown as text in rightPrice, and nothing else is updated.
    /// </summary>
    public void doPrice(double amount)
    {
        rightPrice.Content = $"{amount:C}";
    }
}
