/*
 * Saves the product being edited and drives the editor's left menu, product tabs, unit switch and
 * pointer hit-testing. The shared state is `currentLeftMenu`, which names the active category
 * panel, and `CurrentIndex`, the position of the selected product in that category's list in
 * `Variables`. The left menu handlers set `currentLeftMenu`, and the tab handler sets
 * `CurrentIndex`. Both then rebuild the right panel and edit area for that product. `SaveChanges`
 * uses the same pair to find the one product to write back into the configuration file. The add
 * buttons switch the main window to a shared `ProductAdder` and clear the overlays held in
 * `overlayList`.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Mail;
using System.Runtime.Serialization.Json;
using System.Timers;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Styling;
using Avalonia.VisualTree;
using FluentIcons.Avalonia;
using ImageMagick;
using ZalraFen.ProductAdd;

namespace ZalraFen.ProductEdit;

public partial class ProductEditor : UserControl
{
        /// <summary>
        /// Writes the InInches flag, then serializes only the product at `CurrentIndex` in the list
        /// that matches `currentLeftMenu`. The result goes into that list's config section under
        /// the product's Key. For LeftMenuBoxes, LeftMenuAccessories or any other menu name, only
        /// the InInches setting is written.
        /// </summary>
        public void SaveChanges()
        {
            // The bool is stored as "True" or "False". The InInches entry must already exist,
            // because this indexer only updates an existing element and does not add one.
            _config.AppSettings.Settings["InInches"].Value = Variables.InInches.ToString();
            
            if (currentLeftMenu == "LeftMenuCanvases")
            {

                // The setting key is the canvas's own Key, not its list position, so entries stay
                // matched when `CurrentIndex` and Key differ.
                int canvasID = Variables.CanvasList[CurrentIndex].Key;

                
                {
                    // The section is read as an `AppSettingsSection`, and an entry named by
                    // `canvasID` must already be present for the assignment below.
                    KeyValueConfigurationCollection currentSettings = ((AppSettingsSection)_config.GetSection("canvasList")).Settings;

                    PPCanvas currentCanvas = Variables.CanvasList[CurrentIndex];

                    // Colours that are null are written as "0", so every canvas record keeps the
                    // same field count.
                    string tCol = "0";
                    string bCol = "0";
                    string mCol = "0";
                    
                    if (currentCanvas.TopColour != null)
                    {
                        tCol = currentCanvas.TopColour.ToString();
                    }

                    if (currentCanvas.BottomColour != null)
                    {
                        bCol = currentCanvas.BottomColour.ToString();
                    }
                    if (currentCanvas.MainColour != null)
                    {
                        mCol = currentCanvas.MainColour.ToString();
                    }
                    
                    // Field order: location, height, width, depth, wrap type, moulding index,
                    // sample, zoom, offset X, offset Y, top, bottom and main colour, then a
                    // trailing -1. Any reader must split on ';' in this order. `Convert.ToInt16`
                    // turns the bool into 1 or 0.
                    string data = currentCanvas.Location + ";" +
                                  currentCanvas.Height.ToString() + ";" +
                                  currentCanvas.Width.ToString() + ";" +
                                  currentCanvas.Depth.ToString() + ";" +
                                  currentCanvas.WrapType.ToString() + ";" +
                                  currentCanvas.MouldingIndex.ToString() + ";" +
                                  (Convert.ToInt16(currentCanvas.Sample)).ToString() + ";" +
                                  currentCanvas.Zoom.ToString() + ";" +
                                  currentCanvas.OffsetX.ToString() + ";" +
                                  currentCanvas.OffsetY.ToString() + ";" +
                                  tCol + ";" +
                                  bCol + ";" +
                                  mCol + ";" +
                                  "-1";
                    
                    // Only the Value of the existing element is replaced. Nothing reaches disk
                    // until the Save call at the end.
                    currentSettings[canvasID.ToString()].Value = data;
                }
            }
            if (currentLeftMenu == "LeftMenuFrames")
            {

                int frameID = Variables.FrameList[CurrentIndex].Key;

                
                {
                    KeyValueConfigurationCollection currentSettings = ((AppSettingsSection)_config.GetSection("frameList")).Settings;

                    PPFrame currentFrame = Variables.FrameList[CurrentIndex];
                    
                    // Field order for frames: location, height, width, mat width, moulding index,
                    // mat colour index, glass type, floating (0/1), sample (0/1), zoom, offset X,
                    // offset Y, trailing -1.
                    string data = currentFrame.Location + ";" +
                                  currentFrame.Height.ToString() + ";" +
                                  currentFrame.Width.ToString() + ";" +
                                  currentFrame.MatWidth.ToString() + ";" +
                                  currentFrame.MouldingIndex.ToString() + ";" +
                                  currentFrame.MatColourIndex.ToString() + ";" +
                                  currentFrame.GlassType.ToString() + ";" +
                                  (Convert.ToInt16(currentFrame.Floating)).ToString() + ";" +
                                  (Convert.ToInt16(currentFrame.Sample)).ToString() + ";" +
                                  currentFrame.Zoom.ToString() + ";" +
                                  currentFrame.OffsetX.ToString() + ";" +
                                  currentFrame.OffsetY.ToString() + ";" +
                                  "-1";
                    
                    currentSettings[frameID.ToString()].Value = data;
                }
            }
            if (currentLeftMenu == "LeftMenuGlassless")
            {

                int glasslessID = Variables.GlasslessList[CurrentIndex].Key;

                
                {
                    KeyValueConfigurationCollection currentSettings = ((AppSettingsSection)_config.GetSection("glasslessList")).Settings;

                    PPGlassless currentGlassless = Variables.GlasslessList[CurrentIndex];
                    
                    // Field order for glassless products: location, height, width, border width,
                    // moulding index, border colour index, print type, wire type, sample (0/1),
                    // zoom, offset X, offset Y, trailing -1.
                    string data = currentGlassless.Location + ";" +
                                  currentGlassless.Height.ToString() + ";" +
                                  currentGlassless.Width.ToString() + ";" +
                                  currentGlassless.Borderwidth.ToString() + ";" +
                                  currentGlassless.MouldingIndex.ToString() + ";" +
                                  currentGlassless.BorderColourIndex.ToString() + ";" +
                                  currentGlassless.PrintType.ToString() + ";" +
                                  currentGlassless.WireType.ToString() + ";" +
                                  (Convert.ToInt16(currentGlassless.Sample)).ToString() + ";" +
                                  currentGlassless.Zoom.ToString() + ";" +
                                  currentGlassless.OffsetX.ToString() + ";" +
                                  currentGlassless.OffsetY.ToString() + ";" +
                                  "-1";
                    
                    currentSettings[glasslessID.ToString()].Value = data;
                }
            }
            if (currentLeftMenu == "LeftMenuMultis")
            {

                int multiID = Variables.MultiList[CurrentIndex].Key;

                
                {
                    KeyValueConfigurationCollection currentSettings = ((AppSettingsSection)_config.GetSection("multiList")).Settings;

                    PPMulti currentMulti = Variables.MultiList[CurrentIndex];
                    
                    // The multi header has no location field, because each image belongs to an
                    // opening. Only size, moulding, mat, glass, floating and sample flags come
                    // before the trailing -1.
                    string data = "" + currentMulti.Height.ToString() + ";" +
                                  currentMulti.Width.ToString() + ";" +
                                  currentMulti.MouldingIndex.ToString() + ";" +
                                  currentMulti.MatColourIndex.ToString() + ";" +
                                  currentMulti.GlassType.ToString() + ";" +
                                  (Convert.ToInt16(currentMulti.Floating)).ToString() + ";" +
                                  (Convert.ToInt16(currentMulti.Sample)).ToString() + ";" +
                                  "-1";
                    
                    // Each opening is appended after a '|'. A multi with two openings is stored as
                    // "header|opening1|opening2", and one with none is just the header.
                    foreach (PPMultiOpening op in currentMulti.Openings)
                    {
                        // Opening fields are location, X and Y position, width, height, zoom,
                        // offset X, offset Y and a trailing -1, separated by ';'.
                        data+="|" +    op.Location + ";" +
                                  op.XPos.ToString() + ";" +
                                  op.YPos.ToString() + ";" +
                                  op.Width.ToString() + ";" +
                                  op.Height.ToString() + ";" +
                                  op.Zoom.ToString() + ";" +
                                  op.OffsetX.ToString() + ";" +
                                  op.OffsetY.ToString() + ";" +
                                  "-1"; 
                    }
                    
                    currentSettings[multiID.ToString()].Value = data;
                }
            }
            
            if (currentLeftMenu == "LeftMenuMounts")
            {

                int mountID = Variables.MountList[CurrentIndex].Key;

                
                {
                    KeyValueConfigurationCollection currentSettings = ((AppSettingsSection)_config.GetSection("mountList")).Settings;

                    PPMount currentMount = Variables.MountList[CurrentIndex];
                    
                    // Unlike the other records, a mount stores width before height. The opening
                    // width and height follow, then mat colour, print type, assembly type, mount
                    // type and a trailing -1.
                    string data = "" + currentMount.Width.ToString() + ";" +
                                  currentMount.Height.ToString() + ";" +
                                  currentMount.OpeningWidth.ToString() + ";" +
                                  currentMount.OpeningHeight.ToString() + ";" +
                                  currentMount.MatColourIndex.ToString() + ";" +
                                  currentMount.PrintType.ToString() + ";" +
                                  currentMount.AssemblyType.ToString() + ";" +
                                  currentMount.MountType.ToString() + ";" +
                                  "-1";
                    
                    
                    // Each mount image adds only its location after a '|', with no zoom or
                    // offsets.
                    foreach (PPMountImage image in currentMount.images)
                    {
                        data+="|" + image.Location; 
                    }
                    
                    currentSettings[mountID.ToString()].Value = data;
                }
            }
            


            // `Modified` writes only settings that changed.
            _config.Save(ConfigurationSaveMode.Modified);  
            // `RefreshSection` makes later `ConfigurationManager` reads load appSettings again
            // from disk; only that section is named here.
            ConfigurationManager.RefreshSection(_config.AppSettings.SectionInformation.Name);
        } 

        /// <summary>
        /// Fills a moulding combo box with a standard group followed by a premium group. With
        /// `floatingFramedCanvas` false it takes categories 0 and 1 under two disabled headings.
        /// With it true it takes categories 2 and 3 and adds no headings.
        /// </summary>
        public void getMouldingTypes(ComboBox frameStyleSelector, bool floatingFramedCanvas = false)
        {
            List<frameStyleSelectorItem> standardItems = new List<frameStyleSelectorItem>();
            List<frameStyleSelectorItem> premiumItems = new List<frameStyleSelectorItem>();
            if (!floatingFramedCanvas)
            {
                // Headings carry Value and Index -1 and are disabled, so they show in the list but
                // cannot be chosen.
                standardItems.Add(new frameStyleSelectorItem(){Name = "--- Standard Frames ---", Value = -1, Index = -1, IsEnabled = false});
            
                premiumItems.Add(new frameStyleSelectorItem(){Name = "--- Premium Frames ---", Value = -1, Index = -1, IsEnabled = false});
            }
            // Counts every moulding in the list, including skipped ones, so each item's Index
            // equals its position in `Variables.MouldingList`.
            int mouldingPosition = 0;
            foreach (Moulding item in Variables.MouldingList)
            {
                // `i` is taken before the category checks, so skipped entries still use up a
                // position. For example, with categories [0, 2, 1] in normal mode, the items get
                // Index 0 and Index 2.
                int i = mouldingPosition++;
                // A category outside 0–3 passes both checks but matches no branch below, so it is
                // added to neither group.
                if (floatingFramedCanvas && item.mouldingCategory is 0 or 1
                ) continue;
                if (!floatingFramedCanvas && item.mouldingCategory is 2 or 3)
                    continue;
                if (item.mouldingCategory == 0)
                {
                    standardItems.Add(new frameStyleSelectorItem() { Name = item.mouldingName, Index = i, Value = item.mouldingTypeId, IsEnabled = true });
                }
                else if (item.mouldingCategory == 1)
                {
                    premiumItems.Add(new frameStyleSelectorItem() { Name = item.mouldingName, Index = i, Value = item.mouldingTypeId, IsEnabled = true });
                }
                else if (item.mouldingCategory == 2)
                {
                    standardItems.Add(new frameStyleSelectorItem() { Name = item.mouldingName, Index = i, Value = item.mouldingTypeId, IsEnabled = true });
                }
                else if (item.mouldingCategory == 3)
                {
                    premiumItems.Add(new frameStyleSelectorItem() { Name = item.mouldingName, Index = i, Value = item.mouldingTypeId, IsEnabled = true });
                }
            }
            
            // Standard items come before premium ones. With headings, the order is standard
            // heading, standard items, premium heading, premium items.
            List<frameStyleSelectorItem> both = new List<frameStyleSelectorItem>();
            both.AddRange(standardItems);
            both.AddRange(premiumItems);
            
            
            frameStyleSelector.ItemsSource = both;
            
            frameStyleSelector.DisplayMemberBinding = new Avalonia.Data.Binding("Name");
            // `SelectedValue` is the position in `MouldingList`, not `mouldingTypeId`. Headings
            // give -1, so callers can treat -1 as "no moulding chosen".
            frameStyleSelector.SelectedValueBinding = new Avalonia.Data.Binding("Index");

            
            // The selector's first style is reused and its setters are cleared, so calling this
            // again does not stack duplicate setters. The selector must declare at least one
            // `Style`.
            var selectorStyle = frameStyleSelector.Styles[0] as Style;
            selectorStyle.Setters.Clear();
                
            // Binding `IsEnabled` to each item's flag is what makes the heading rows unselectable.
            selectorStyle.Setters.Add(new Setter() { Property = InputElement.IsEnabledProperty, Value = new Avalonia.Data.Binding("IsEnabled") });
            selectorStyle.Setters.Add(new Setter() { Property = Layoutable.WidthProperty, Value = 155d });
        }
        
        
        
        /// <summary>
        /// Highlights a left menu entry. The first child must be its `Label`, and the last child is
        /// a marker that is shown here.
        /// </summary>
        private void LeftMenuSelect(DockPanel dp)
        {
            this.TryFindResource("Level3Brush", ActualThemeVariant, out object brush);
            // The resource is turned into a string and parsed again, so its string form must be a
            // colour that `SolidColorBrush.Parse` accepts.
            dp.Background = Avalonia.Media.SolidColorBrush.Parse(brush.ToString());

            Label label = dp.Children.First() as Label;
            this.TryFindResource("ForegroundBrush", ActualThemeVariant, out object foregroundBrush);
            label.Foreground = Avalonia.Media.SolidColorBrush.Parse(foregroundBrush.ToString());
            
            dp.Children.Last().IsVisible = true;
        }
        
        /// <summary>
        /// Restores an entry's normal colours. The marker is hidden only if this entry is not the
        /// current menu, so the active entry keeps its marker after a pointer leaves it.
        /// </summary>
        private void LeftMenuDeselect(DockPanel dp)
        {
            // Each colour is only changed when its theme resource is found; otherwise the previous
            // brush stays.
            if (this.TryFindResource("Level2Brush", ActualThemeVariant, out object brush)) {
                dp.Background = Avalonia.Media.SolidColorBrush.Parse(brush.ToString());
            }

            Label label = dp.Children.First() as Label;
            if (this.TryFindResource("Level5Brush", ActualThemeVariant, out object foregroundBrush)) {
                label.Foreground = Avalonia.Media.SolidColorBrush.Parse(foregroundBrush.ToString());
            }

            if (dp.Name != currentLeftMenu)
            {
                dp.Children.Last().IsVisible = false;  
            }
        }
        
        private void LeftMenu_OnPointerEntered(object? sender, PointerEventArgs e)
        {
            DockPanel dp = (DockPanel)sender;
            
            LeftMenuSelect(dp);
        }
        
        /// <summary>
        /// The current menu entry is skipped, so it stays highlighted when the pointer leaves it.
        /// </summary>
        private void LeftMenu_OnPointerExited(object? sender, PointerEventArgs e)
        {
            DockPanel dp = (DockPanel)sender;

            if (dp.Name != currentLeftMenu)
            {
                LeftMenuDeselect(dp);

            }
      
        }
        
        /// <summary>
        /// A click on an entry switches to that category.
        /// </summary>
        private void LeftMenu_OnPointerReleased(object? sender, PointerReleasedEventArgs e)
        {
            DockPanel dp = (DockPanel)sender;
            
            setupLeftMenu(dp);
            
        }

        /// <summary>
        /// Switches the editor to the category of the clicked entry. It resets every menu
        /// highlight, hides all right panels and calls `setupTabs`. It then runs the right-panel
        /// and edit-area setup for the chosen category.
        /// </summary>
        public void setupLeftMenu(DockPanel dp)
        {
            // A category with no products cannot be selected. The method returns before
            // `currentLeftMenu` or any highlight changes, so the previous category stays active.
            if ((dp.Name == "LeftMenuCanvases" && Variables.CanvasList.Count == 0) || 
                (dp.Name == "LeftMenuFrames" && Variables.FrameList.Count == 0) ||
                (dp.Name == "LeftMenuGlassless" && Variables.GlasslessList.Count == 0) ||
                (dp.Name == "LeftMenuMultis" && Variables.MultiList.Count == 0) ||
                (dp.Name == "LeftMenuMounts" && Variables.MountList.Count == 0) ||
                (dp.Name == "LeftMenuBoxes" && Variables.BoxList.Count == 0) ||
                (dp.Name == "LeftMenuAccessories" && Variables.AccessoryList.Count == 0)
                )
            {
                return;
            }

            // This must be set before the deselect calls, because `LeftMenuDeselect` keeps the
            // marker visible for whichever entry `currentLeftMenu` names.
            currentLeftMenu = dp.Name;
            
            //Deselect the (potentially) old one
            LeftMenuDeselect(LeftMenuCanvases);
            LeftMenuDeselect(LeftMenuFrames);
            LeftMenuDeselect(LeftMenuGlassless);
            LeftMenuDeselect(LeftMenuMultis);
            LeftMenuDeselect(LeftMenuMounts);
            LeftMenuDeselect(LeftMenuBoxes);
            LeftMenuDeselect(LeftMenuAccessories);

            //Select new one
            LeftMenuSelect(dp);

            // Every right panel is hidden before one category is set up. Boxes and accessories
            // have no branch below, so for them only the highlight and `setupTabs` run.
            rightCanvas.IsVisible = false;
            rightFrame.IsVisible = false;
            rightGlassless.IsVisible = false;
            rightMulti.IsVisible = false;
            rightMount.IsVisible = false;
            setupTabs();
            
            if (dp.Name == "LeftMenuCanvases" && Variables.CanvasList.Count > 0)
            {
                setupCanvasRight();
                setupCanvas(true);
            }
            if (dp.Name == "LeftMenuFrames" && Variables.FrameList.Count > 0)
            {
                setupFrameRight();
                setupFrame(true);
            }
            if (dp.Name == "LeftMenuGlassless" && Variables.GlasslessList.Count > 0)
            {
                setupGlasslessRight();
                // Glassless products use `setupFrame` for the edit area, the same call frames use.
                setupFrame(true);
            }
            if (dp.Name == "LeftMenuMultis" && Variables.MultiList.Count > 0)
            {
                setupMultiRight();
                setupMulti(true);
            }
            if (dp.Name == "LeftMenuMounts" && Variables.MountList.Count > 0)
            {
                setupMountRight();
                setupMount(true);
            }
        }

        /// <summary>
        /// Handles the cm/inch dropdown. Index 0 means centimetres and 1 means inches. Product
        /// sizes stay stored in centimetres and are only divided by 2.54 for display.
        /// </summary>
        private void RightCanvasMeasurementDrop_OnDropDownClosed(object? sender, EventArgs e)
        {
            // With no selection, the dropdown is reset to match the current `InInches` value, and
            // nothing else changes.
            if (rightCanvasMeasurementDrop.SelectedValue == null)
            {
                if (Variables.InInches == true)
                {
                    rightCanvasMeasurementDrop.SelectedIndex = 1;
                }
                else
                {
                    rightCanvasMeasurementDrop.SelectedIndex = 0;
                }
            }
            else
            {
                // The text boxes are only rewritten when the unit actually changes. For example, a
                // 30 cm width shows as 11.81 in inches through the "0.##" format.
                if (rightCanvasMeasurementDrop.SelectedIndex == 0 && Variables.InInches == true)
                {
                    Variables.InInches = false;
                    
                    rightCanvasWidth.Text = Variables.CanvasList[CurrentIndex].Width.ToString("0.##");
                    rightCanvasHeight.Text = Variables.CanvasList[CurrentIndex].Height.ToString("0.##");
                }
                else if (rightCanvasMeasurementDrop.SelectedIndex == 1 && Variables.InInches == false)
                {
                    Variables.InInches = true;
                    
                    rightCanvasWidth.Text = (Variables.CanvasList[CurrentIndex].Width / 2.54m).ToString("0.##");
                    rightCanvasHeight.Text = (Variables.CanvasList[CurrentIndex].Height / 2.54m).ToString("0.##");
                }

                // The handler is detached while the tab items are replaced, so each replacement
                // does not run the tab-change setup. It is attached again after the selection is
                // restored.
                ProductTabs.SelectionChanged -= ProductTabs_OnSelectionChanged;
                for (int i = 0; i < ProductTabs.Items.Count; i++)
                {
                    TabItem currentItem = (TabItem)(ProductTabs.Items[i]);
                    
                    // Tab labels read height x width. A 50 x 40 cm product shows "50x40cm", or
                    // "19.69x15.75\"" in inches after rounding to two places.
                    string measurement = "cm";
                    decimal width = currentItem.Width;
                    decimal height = currentItem.Height;

                    if (Variables.InInches == true)
                    {
                        measurement = "\"";
                        width = Math.Round(width / 2.54m, 2);
                        height = Math.Round(height / 2.54m, 2);
                    }
                    
                    // The new item keeps the centimetre Width and Height, so later unit switches
                    // always convert from the stored values and not from rounded ones.
                    ProductTabs.Items[i] = new TabItem()
                    {
                        Id = currentItem.Id,
                        Width = currentItem.Width,
                        Height = currentItem.Height,
                        Text = (height).ToString() + "x" + (width).ToString() + measurement
                    };
                }
                ProductTabs.SelectedIndex = CurrentIndex;
                ProductTabs.SelectionChanged += ProductTabs_OnSelectionChanged;
                // Persists the new InInches value, together with the current product's record.
                SaveChanges();
            }
        }

        /// <summary>
        /// Stores the sample flag, saves it, then updates the shown price from the canvas size and
        /// sample flag.
        /// </summary>
        private void RightCanvasSampleRadioChecked(object? sender, RoutedEventArgs e)
        {
            // `IsChecked` must hold a value here, since `.Value` on a null nullable bool throws.
            Variables.CanvasList[CurrentIndex].Sample = rightCanvasSample.IsChecked.Value;
            SaveChanges();
            
            
            double width = decimal.ToDouble(Variables.CanvasList[CurrentIndex].Width);
            double height = decimal.ToDouble(Variables.CanvasList[CurrentIndex].Height);
            bool sample = Variables.CanvasList[CurrentIndex].Sample;
            
            doPrice(Functions.canvasPrice(width, height, sample));

            if (currentLeftMenu == "LeftMenuCanvases")
            {
                // For wrap type 4, `doPrice` is called a second time with `framedCanvasPrice`.
                // That call uses the category of the canvas's moulding.
                if (Variables.CanvasList[CurrentIndex].WrapType == 4)
                {
                    double canvasWidth = decimal.ToDouble(Variables.CanvasList[CurrentIndex].Width);
                    double canvasHeight = decimal.ToDouble(Variables.CanvasList[CurrentIndex].Height);
                    int mouldingIndex = Variables.CanvasList[CurrentIndex].MouldingIndex;
                    
                    Moulding moulding = Variables.MouldingList[mouldingIndex];
                    
                    doPrice(Functions.framedCanvasPrice(canvasWidth, canvasHeight, moulding.mouldingCategory, Variables.CanvasList[CurrentIndex].Sample));
                }
            }
        }

        /// <summary>
        /// Works out which multi opening is under the pointer and stores its Key in
        /// `currentOpeningHover`, or -1 when none is. The product, with a moulding border on every
        /// side, is scaled to fit `editGrid`, keeps its aspect ratio and is centred.
        /// </summary>
        private void GetMultiMousePos(Avalonia.Point position)
        {
            if (Variables.MultiList.Count == 0)
            {
                return;
            }
            

            double imageWidth = 0;
            double imageHeight = 0;
            double wrapWidth = 0;
                
            imageWidth = decimal.ToDouble(Variables.MultiList[CurrentIndex].Width);
            imageHeight = decimal.ToDouble(Variables.MultiList[CurrentIndex].Height);
            wrapWidth = Variables.MouldingList[Variables.MultiList[CurrentIndex].MouldingIndex].mouldingWidth;
            
            // Aspect ratio of the whole frame. For a 40 x 30 product with moulding width 5, the
            // ratio is (40+10)/(30+10) = 1.25.
            double imageSizeRatio = (imageWidth + (wrapWidth * 2)) / (imageHeight + (wrapWidth * 2));

            double stretchedWidth = imageSizeRatio * editGrid.Bounds.Height;
            double stretchedHeight = editGrid.Bounds.Height;

            // If the grid's height makes the image too wide, the image is fitted to the grid's
            // width instead. In a 600 x 400 grid the ratio 1.25 gives 500 x 400, which fits, so
            // the height is used.
            if (stretchedWidth > editGrid.Bounds.Width)
            {
                stretchedWidth = editGrid.Bounds.Width;
                stretchedHeight = editGrid.Bounds.Width / imageSizeRatio;
            }
            

            double mouseX = position.X;
            double mouseY = position.Y;
            
            // The offsets centre the image. In the example, imageX = (600-500)/2 = 50 and imageY =
            // 0.
            double imageX = (editGrid.Bounds.Width - stretchedWidth) / 2;
            double imageY = (editGrid.Bounds.Height - stretchedHeight) / 2;
            

            // Converts the pointer into product units. The pointer at (300, 200) maps to
            // (250/500*50, 200/400*40) = (25, 20).
            mouseX = (mouseX - imageX) / stretchedWidth * (imageWidth + (wrapWidth * 2));
            mouseY = (mouseY - imageY) / stretchedHeight * (imageHeight + (wrapWidth * 2));

            // While `OverlayImageBorder.mouseCaptured` is set, `currentOpeningHover` keeps its
            // previous value.
            if (!OverlayImageBorder.mouseCaptured)
            {
                currentOpeningHover = -1;
                foreach (PPMultiOpening op in Variables.MultiList[CurrentIndex].Openings)
                {
                    // Opening positions are measured from inside the moulding, so the moulding
                    // width is added. An opening at X 10, Y 5, size 20 x 20 covers 15–35 by 10–30,
                    // so (25, 20) hits it. Edges count as hits, and when openings overlap the last
                    // one in the list wins.
                    if ((mouseX >= wrapWidth + (double)op.XPos) &&
                        (mouseY >= wrapWidth + (double)op.YPos) &&
                        (mouseX <= wrapWidth + (double)op.XPos + (double)op.Width) &&
                        (mouseY <= wrapWidth + (double)op.YPos + (double)op.Height)
                       )
                    {
                        currentOpeningHover = op.Key;
                        Console.WriteLine(op.Key);
                    }
                }
            }
        }
        
        /// <summary>
        /// Finds which mount list entry is under the pointer and stores its Id in
        /// `currentMountHover`, or -1 when none is. It compares screen coordinates: the pointer
        /// position is taken relative to `FileDropper` and each item container from its top-left
        /// corner.
        /// </summary>
        private void GetMountMousePos(Avalonia.Point position)
        {
            PixelPoint mousePos = FileDropper.PointToScreen(position);

            currentMountHover = -1;
            foreach (MountItem item in MountListBox.Items)
            {
                ListBoxItem container = (ListBoxItem)MountListBox.ContainerFromItem(item);

                PixelPoint imagePos = container.PointToScreen(new Point(0, 0));

                if ((mousePos.X >= imagePos.X) &&
                    (mousePos.X <= imagePos.X + container.Bounds.Width) &&
                    (mousePos.Y >= imagePos.Y) &&
                    (mousePos.Y <= imagePos.Y + container.Bounds.Height)
                   )
                {
                    Console.WriteLine("--> " + item.Id.ToString());
                    currentMountHover = item.Id;
                }
                
                // An entry that reports `IsPointerOver` also counts as a hit. In either test a
                // later entry overrides an earlier one.
                if (container.IsPointerOver)
                {
                    currentMountHover = item.Id;
                }
            }

            Console.WriteLine(currentMountHover);
        }

        private void EditGrid_OnPointerMoved(object? sender, PointerEventArgs e)
        {
        }

        /// <summary>
        /// Runs when the product tab changes. Overlays from the previous product are removed from
        /// `editGrid` first, so they don't remain over the new one.
        /// </summary>
        private void ProductTabs_OnSelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            foreach (ZoomBorder overlay in overlayList)
            {
                editGrid.Children.Remove(overlay);
            }

            overlayList.Clear();
            
            TabControl tabControl = (TabControl)sender;

            // With no selected tab, the handler stops after clearing overlays. Otherwise the tab
            // position becomes `CurrentIndex`, so tab order must match the current category's list
            // order.
            if (tabControl.SelectedItem != null)
            {
                CurrentIndex = tabControl.SelectedIndex;
                
                if (currentLeftMenu == "LeftMenuCanvases")
                {
                    setupCanvasRight();
                    setupCanvas(true);
                }
                if (currentLeftMenu == "LeftMenuFrames")
                {
                    setupFrameRight();
                    setupFrame(true);
                }
                if (currentLeftMenu == "LeftMenuGlassless")
                {
                    setupGlasslessRight();
                    setupFrame(true);
                }
                
                if (currentLeftMenu == "LeftMenuMultis")
                {
                    setupMultiRight();
                    setupMulti(true);
                }
                if (currentLeftMenu == "LeftMenuMounts")
                {
                    setupMountRight();
                    setupMount(true);
                }
            }
        }

        /// <summary>
        /// Opens the shared `ProductAdder`, creating it on first use, on its first tab with Cancel
        /// shown, and clears this editor's overlays.
        /// </summary>
        private void CanvasAddButton_OnClick(object? sender, RoutedEventArgs e)
        {
            if (Variables.ProductAdd == null)
            {
                Variables.ProductAdd = new ProductAdder();
            }
            Variables.ProductAdd.MainTabs.SelectedIndex = 0;
            Variables.ProductAdd.CancelButton.IsVisible = true;
            Variables.MainWindow.changeContent(Variables.ProductAdd);
            
            foreach (ZoomBorder overlay in overlayList)
            {
                editGrid.Children.Remove(overlay);
            }
            
            overlayList.Clear();
        }
        
        
        /// <summary>
        /// Same as the canvas add button, but the adder opens on tab 1.
        /// </summary>
        private void FrameAddButton_OnClick(object? sender, RoutedEventArgs e)
        {
            if (Variables.ProductAdd == null)
            {
                Variables.ProductAdd = new ProductAdder();
            }
            Variables.ProductAdd.MainTabs.SelectedIndex = 1;
            Variables.ProductAdd.CancelButton.IsVisible = true;
            Variables.MainWindow.changeContent(Variables.ProductAdd);
            foreach (ZoomBorder overlay in overlayList)
            {
                editGrid.Children.Remove(overlay);
            }
            
            overlayList.Clear();
        }
        
        /// <summary>
        /// Same as the canvas add button, but the adder opens on tab 3.
        /// </summary>
        private void GlasslessAddButton_OnClick(object? sender, RoutedEventArgs e)
        {
            if (Variables.ProductAdd == null)
            {
                Variables.ProductAdd = new ProductAdder();
            }
            Variables.ProductAdd.MainTabs.SelectedIndex = 3;
            Variables.ProductAdd.CancelButton.IsVisible = true;
            Variables.MainWindow.changeContent(Variables.ProductAdd);
            foreach (ZoomBorder overlay in overlayList)
            {
                editGrid.Children.Remove(overlay);
            }
            
            overlayList.Clear();
        }
}
