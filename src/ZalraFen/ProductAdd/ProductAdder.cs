/*
 * Builds a product picker with five tabs of sizes: canvas, frame, glassless, multi frame and
 * mount. The constructor fills five lists from online size sources and then binds the control to
 * itself. Each list starts with a header row. Canvas, frame, glassless and mount also get a
 * "Custom" row and a second header before the fetched sizes. Each selection handler stores the
 * chosen row in one shared field and picks which bottom panel to show, based on the row's exact
 * type and text. The double-tap and the Choose button both call AddProduct, which reads that
 * shared selection.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using FluentIcons.Common;
using MsBox.Avalonia;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Models;
using ZalraFen.ProductAdd.Models;
using static ZalraFen.Functions;

namespace ZalraFen.ProductAdd
{
    public partial class ProductAdder : UserControl
    {
        /// <summary>
        /// Filled once in the constructor from the online multi frame source. Each entry is a named
        /// group whose multiList holds its available sizes.
        /// </summary>
        public MultiNameList[] MultiNameList;
        
        /// <summary>
        /// Each list mixes header rows and selectable rows in display order. Handlers therefore
        /// test a selected row's exact type before casting it.
        /// </summary>
        public List<ProductListItem> CanvasList { get; } = new List<ProductListItem>();
        public List<ProductListItem> FrameList { get; } = new List<ProductListItem>();
        public List<ProductListItem> MultiList { get; } = new List<ProductListItem>();
        public List<ProductListItem> GlasslessList { get; } = new List<ProductListItem>();
        public List<ProductListItem> MountList { get; } = new List<ProductListItem>();
        /// <summary>
        /// Holds the most recently selected row from whichever tab fired last. A tab change clears
        /// the list selections, so the value left here depends on how the list boxes raise
        /// selection events when they are unselected.
        /// </summary>
        private object SelectedItem;

        #region Default Product Settings

        #region Canvas Settings
        
        int DefaultCanvasDepth = 3;
        int DefaultCanvasWrapType = 1;
        int DefaultCanvasMoulding = 1;
        #endregion
        #region Frame Settings
        
        int DefaultMatWidth = 5;
        int DefaultFrameMoulding = 1;
        int DefaultMatColour = 1;
        #endregion
        
        #region Glassless Settings
        
        int DefaultGlasslessMoulding = 0;
        int DefaultGlasslessWireType = 1;
        #endregion

        #endregion
        
        public ProductAdder()
        {
            // Must run before anything below, because the named controls used by the selection
            // handlers come from the loaded markup.
            InitializeComponent();
            
            #region Add Canvas Sizes
            
            CanvasList.Add(new CanvasHeader()
            {
                MainText = "New Canvas",
                SubText = "Enter a custom size, or select from the sizes below",
                LineShow = false
            });

            // The fixed 120 by 80 preview marks the free-size entry. Handlers recognise this row
            // only by its MainText being exactly "Custom".
            CanvasList.Add(new CanvasItems()
            {
                MainText = "Custom",
                SubText = "Any size",
                PixelWidth = 120,
                PixelHeight = 80,
            });


            CanvasList.Add(new CanvasHeader()
            {
                MainText = "Previously Ordered Canvas Sizes",
                LineShow = true
            });

            // Source 0 gives canvas sizes as strings, which are parsed here. A value that is not a
            // valid number makes Parse throw and stops construction.
            foreach (var x in Functions.getSizeListFromOnline(0))
            {
                // Every thumbnail is 80 pixels tall and its width follows the real aspect ratio.
                // For height "30" and width "40", pixelsPerUnit is 80/30 ≈ 2.667 and the width
                // becomes about 106.7 pixels.
                double pixelsPerUnit = 80 / double.Parse(x.Height);
                double pixelHeight = 80;
                double newPixelWidth = pixelsPerUnit * double.Parse(x.Width);
                string newString = "";
                
                if (Variables.InInches == true)
                {
                    // Stored values are treated as centimetres and divided by 2.54 for inch
                    // display. "0.##" drops trailing zeros, so 30 becomes "11.81" and 40 becomes
                    // "15.75". The label lists height before width.
                    newString = ((decimal.Parse(x.Height)/new decimal(2.54)).ToString("0.##")) + " x " + ((decimal.Parse(x.Width)/new decimal(2.54)).ToString("0.##"));
                }
                else
                {
                    newString = x.Height + " x " + x.Width;
                }

                // Width and Height keep the original stored units, whatever the display setting,
                // so only the text changes with the inch option.
                CanvasList.Add(new CanvasItems()
                {
                    MainText = newString,
                    SubText = "",
                    Width = decimal.Parse(x.Width),
                    Height = decimal.Parse(x.Height),
                    PixelWidth = newPixelWidth,
                    PixelHeight = pixelHeight,
                });
            }

            #endregion

            #region Add Frame Sizes

            FrameList.Add(new CanvasHeader()
            {
                MainText = "New Frame",
                SubText = "Enter a custom size, or select from the sizes below",
                LineShow = false
            });

            FrameList.Add(new CanvasItems()
            {
                MainText = "Custom",
                SubText = "Any size",
                PixelWidth = 120,
                PixelHeight = 80,
            });


            FrameList.Add(new CanvasHeader()
            {
                MainText = "Previously Ordered Frame Sizes",
                LineShow = true
            });

            // Same layout and scaling as the canvas section, using frame sizes from source 1.
            foreach (var x in Functions.getSizeListFromOnline(1))
            {
                double pixelsPerUnit = 80 / double.Parse(x.Height);
                double pixelHeight = 80;
                double newPixelWidth = pixelsPerUnit * double.Parse(x.Width);
                string newString = "";
                
                if (Variables.InInches == true)
                {
                    newString = ((decimal.Parse(x.Height)/new decimal(2.54)).ToString("0.##")) + " x " + ((decimal.Parse(x.Width)/new decimal(2.54)).ToString("0.##"));
                }
                else
                {
                    newString = x.Height + " x " + x.Width;
                }

                FrameList.Add(new CanvasItems()
                {
                    MainText = newString,
                    SubText = "",
                    Width = decimal.Parse(x.Width),
                    Height = decimal.Parse(x.Height),
                    PixelWidth = newPixelWidth,
                    PixelHeight = pixelHeight,
                });
            }

            #endregion
            
            #region Add Glassless Sizes

            GlasslessList.Add(new CanvasHeader()
            {
                MainText = "New Glassless",
                SubText = "Enter a custom size, or select from the sizes below",
                LineShow = false
            });

            GlasslessList.Add(new CanvasItems()
            {
                MainText = "Custom",
                SubText = "Any size",
                PixelWidth = 120,
                PixelHeight = 80,
            });


            GlasslessList.Add(new CanvasHeader()
            {
                MainText = "Previously Ordered Glassless Sizes",
                LineShow = true
            });

            // Same layout and scaling again, using glassless sizes from source 2.
            foreach (var x in Functions.getSizeListFromOnline(2))
            {
                double pixelsPerUnit = 80 / double.Parse(x.Height);
                double pixelHeight = 80;
                double newPixelWidth = pixelsPerUnit * double.Parse(x.Width);
                string newString = "";
                
                if (Variables.InInches == true)
                {
                    newString = ((decimal.Parse(x.Height)/new decimal(2.54)).ToString("0.##")) + " x " + ((decimal.Parse(x.Width)/new decimal(2.54)).ToString("0.##"));
                }
                else
                {
                    newString = x.Height + " x " + x.Width;
                }

                GlasslessList.Add(new CanvasItems()
                {
                    MainText = newString,
                    SubText = "",
                    Width = decimal.Parse(x.Width),
                    Height = decimal.Parse(x.Height),
                    PixelWidth = newPixelWidth,
                    PixelHeight = pixelHeight,
                });
            }
            #endregion

            #region Add Multi Frame Sizes
            
            // This tab has no "Custom" row. Every selectable row is a predefined multi frame
            // group.
            MultiList.Add(new CanvasHeader()
            {
                MainText = "New Multi Frame",
                SubText = "Select from the Multi Frames below. Different sizes are available. You can also add your own on frames.example",
                LineShow = false
            });
            
            MultiNameList = Functions.getMultiListFromOnline();

            foreach (var multiName in MultiNameList)
            {
                // Groups without any sizes are skipped entirely, because the preview needs the
                // first size's layout.
                if (multiName.multiList.Length > 0)
                {
                    // The preview fits inside a 160 pixel square. The longer side gets 154 pixels,
                    // leaving 3 pixels on each edge once the canvas grows by 6.
                    double maxWidth = 160;
                    double maxHeight = 160;
                    
                    double ratio = 0;
                    double newWidth = 0;
                    double newHeight = 0;
                    // A group that is wider than tall is fitted by width. Otherwise it is fitted
                    // by height, so square groups also take this second branch.
                    if (multiName.multiList[0].multiTotalWidth > multiName.multiList[0].multiTotalHeight)
                    {
                        newWidth = maxWidth - 6;
                        newHeight = (multiName.multiList[0].multiTotalHeight / multiName.multiList[0].multiTotalWidth) * newWidth;
                        // ratio converts layout units to pixels. For a total width of 200, ratio
                        // is 154/200 = 0.77, and an opening 80 units wide is drawn 61.6 pixels
                        // wide.
                        ratio = newWidth / multiName.multiList[0].multiTotalWidth;
                    }
                    else
                    {
                        newHeight = maxHeight - 6;
                        newWidth = (multiName.multiList[0].multiTotalWidth / multiName.multiList[0].multiTotalHeight) * newHeight;
                        ratio = newHeight / multiName.multiList[0].multiTotalHeight;
                    }

                    var canvasWidth = newWidth + 6;
                    var canvasHeight = newHeight + 6;
                    // Only the first size of the group is drawn. The other sizes are offered later
                    // in the size combo box when the group is selected.
                    Canvas multiDrawingCanvas = new Canvas();
                    multiDrawingCanvas.Width = canvasWidth;
                    multiDrawingCanvas.Height = canvasHeight;

                    // The outline colour comes from the theme variant active at construction, so
                    // previews built here do not change if the theme switches later.
                    var themeResources = (ResourceDictionary)Variables.MainWindow.Resources.ThemeDictionaries[Application.Current.ActualThemeVariant];
                    // One brush is shared by every opening rectangle of this preview. The resource
                    // is converted to text and parsed back as a colour at full opacity.
                    SolidColorBrush openingBrush = new SolidColorBrush(Color.Parse(themeResources["Level5Brush"].ToString()), 1);
                    foreach (var multiOpening in multiName.multiList[0].multiOpeningList)
                    {
                        Rectangle opening = new Rectangle();
                        opening.Width = multiOpening.multiOpeningWidth * ratio;
                        opening.Height = multiOpening.multiOpeningHeight * ratio;
                        
                        opening.Stroke = openingBrush;
                        opening.StrokeThickness = 1;
                        
                        // Positions are measured from the canvas's top-left corner and scaled by
                        // the same ratio as the sizes, so openings keep their relative layout.
                        Canvas.SetLeft(opening, multiOpening.multiOpeningX * ratio);
                        Canvas.SetTop(opening, multiOpening.multiOpeningY * ratio);
                        multiDrawingCanvas.Children.Add(opening);
                    }

                    
                    // For multi rows, Width and Height hold the preview canvas size in pixels, not
                    // the product size. They go through text on the way to decimal. The group's
                    // full size list travels along in MultiSizes.
                    MultiList.Add(new MultiItems()
                    {
                        MainText = multiName.multiNameName,
                        SubText = "",
                        Width = decimal.Parse(canvasWidth.ToString()),
                        Height = decimal.Parse(canvasHeight.ToString()),
                        WholeWidth = newWidth.ToString(),
                        WholeHeight = newHeight.ToString(),
                        MultiDrawing = multiDrawingCanvas,
                        MultiSizes = multiName.multiList,
                    });
                }               
            }
            
            #endregion

            #region Add Mount Sizes

            MountList.Add(new CanvasHeader()
            {
                MainText = "New Mount",
                SubText = "Enter a custom size, or select from the sizes below",
                LineShow = false
            });
            
            MountList.Add(new MountItems()
            {
                MainText = "Custom",
                SubText = "Any size",
                PixelWidth = 120,
                PixelHeight = 80,
            });

            MountList.Add(new CanvasHeader()
            {
                MainText = "Previously Ordered Mount Sizes",
                LineShow = true
            });
            
            // Mount sizes come back already numeric, so no string parsing is needed to compute the
            // thumbnail.
            foreach (var x in Functions.getMountSizeListFromOnline())
            {
                double pixelsPerUnit = 80 / x.Height;
                double pixelHeight = 80;
                double newPixelWidth = pixelsPerUnit * x.Width;
                string newString = "";

                if (Variables.InInches == true)
                {
                    // The label shows the outer size followed by the opening size in brackets,
                    // each as height x width. In inch mode every value is divided by 2.54.
                    newString = ((x.Height/2.54).ToString("0.##")) + " x " + ((x.Width/2.54).ToString("0.##")) + " (" + ((x.OpeningHeight/2.54).ToString("0.##")) + " x " + ((x.OpeningWidth/2.54).ToString("0.##")) + ")";
                }
                else
                {
                    newString = x.Height.ToString() + " x " + x.Width.ToString() + " (" + x.OpeningHeight.ToString() + " x " + x.OpeningWidth.ToString() + ")";
                }
                
                // Opening dimensions are kept alongside the outer size so the chosen mount carries
                // both.
                MountList.Add(new MountItems()
                {
                    MainText = newString,
                    SubText = "",
                    Width = decimal.Parse(x.Width.ToString()),
                    Height = decimal.Parse(x.Height.ToString()),
                    OpeningWidth = decimal.Parse(x.OpeningWidth.ToString()),
                    OpeningHeight = decimal.Parse(x.OpeningHeight.ToString()),
                    PixelWidth = newPixelWidth,
                    PixelHeight = pixelHeight,
                });
            }
            #endregion
            // The list boxes bind to this control's own lists once they are filled
            DataContext = this;
        }
        
        /// <summary>
        /// Adds a product on double-tap only for a fetched canvas-type row. Headers, "Custom" rows,
        /// multi rows and mount rows fall through, because the check compares exact types.
        /// </summary>
        private void AllListBox_DoubleTapped(object sender, TappedEventArgs e)
        {
            ListBox list = sender as ListBox;
            if (list != null)
            {
                // The shared SelectedItem must also be set. That happens only after a selection
                // handler has recorded a row.
                if (list.SelectedItem != null && SelectedItem != null && list.SelectedItems.Count > 0)
                {
                    if (list.SelectedItem.GetType() == typeof(CanvasItems) && ((CanvasItems)list.SelectedItem).MainText != "Custom")
                    {
                        AddProduct();
                    }
                }
            }
        }
        
        /// <summary>
        /// Records the selection, then shows the size-entry panel only for the "Custom" row. Any
        /// other row, or no selection, adds the "SliderDown" class instead.
        /// </summary>
        private void CanvasListBox_OnSelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            // Classes are cleared first so "SliderUp" and "SliderDown" never stay on the panel
            // together.
            BottomSlider.Classes.Clear();
            ListBox ListBoxSender = (ListBox)sender;
            SelectedItem = ListBoxSender.SelectedItem;

            if (SelectedItem != null && ListBoxSender.SelectedItems.Count > 0 && ListBoxSender.SelectedItem.GetType() == typeof(CanvasItems) && ((CanvasItems)ListBoxSender.SelectedItem).MainText == "Custom")
            {
                ShowBottomSlider(BottomSliderMain);
                
                BottomSlider.Classes.Add("SliderUp");
                MoveBottomSliderUp();
            }
            else
            {
                BottomSlider.Classes.Add("SliderDown");
                MoveBottomSliderDown();
            }
        }
        
        /// <summary>
        /// Same rule as the canvas handler, because frame rows are also created as CanvasItems.
        /// </summary>
        private void FrameListBox_OnSelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            BottomSlider.Classes.Clear();

            ListBox ListBoxSender = (ListBox)sender;
            SelectedItem = ListBoxSender.SelectedItem;
            if (SelectedItem != null && ListBoxSender.SelectedItems.Count > 0 && ListBoxSender.SelectedItem.GetType() == typeof(CanvasItems) && ((CanvasItems)ListBoxSender.SelectedItem).MainText == "Custom")
            {
                ShowBottomSlider(BottomSliderMain);
                
                BottomSlider.Classes.Add("SliderUp");
                MoveBottomSliderUp();
            }
            else
            {
                BottomSlider.Classes.Add("SliderDown");
                MoveBottomSliderDown();
            }
        }

        /// <summary>
        /// Any multi group row opens the multi panel. The size combo box is rebuilt from that
        /// group's full size list.
        /// </summary>
        private void MultiListBox_OnSelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            BottomSlider.Classes.Clear();
            
            ListBox ListBoxSender = (ListBox)sender;
            SelectedItem = ListBoxSender.SelectedItem;
            if (SelectedItem != null && ListBoxSender.SelectedItems.Count > 0 && ListBoxSender.SelectedItem.GetType() == typeof(MultiItems) && ListBoxSender.SelectedItems.Count >= 0)
            {
                // Emptied first so sizes from a previously chosen group do not pile up.
                BottomSliderMultiSize.Items.Clear();

                foreach (var x in ((MultiItems)ListBoxSender.SelectedItem).MultiSizes)
                {
                    string newString = "";

                    if (Variables.InInches)
                    {
                        // Labels here read width x height, unlike the list rows, which read height
                        // x width.
                        newString = ((x.multiTotalWidth / 2.54).ToString("0.##")) + " x " + ((x.multiTotalHeight / 2.54).ToString("0.##"));
                    }
                    else
                    {
                        newString = x.multiTotalWidth.ToString() + " x " + x.multiTotalHeight.ToString();
                    }
                    // Tag keeps the size object itself, so the chosen entry can be read back
                    // without parsing the label.
                    BottomSliderMultiSize.Items.Add(new ComboBoxItem()
                    {
                        Content = newString,
                        Tag = x
                    });                        
                }
                
                // The first size is preselected. It is the same size drawn in the row's preview.
                BottomSliderMultiSize.SelectedIndex = 0;
                ShowBottomSlider(BottomSliderMulti);

                BottomSlider.Classes.Add("SliderUp");
                MoveBottomSliderUp();
            }
            else
            {
                BottomSlider.Classes.Add("SliderDown");
                MoveBottomSliderDown();
            }
        }
        /// <summary>
        /// Glassless rows are CanvasItems too, so the same "Custom" test applies.
        /// </summary>
        private void GlasslessListBox_OnSelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            BottomSlider.Classes.Clear();

            ListBox ListBoxSender = (ListBox)sender;
            SelectedItem = ListBoxSender.SelectedItem;

            if (SelectedItem != null && ListBoxSender.SelectedItems.Count > 0 && ListBoxSender.SelectedItem.GetType() == typeof(CanvasItems) && ((CanvasItems)ListBoxSender.SelectedItem).MainText == "Custom")
            {
                ShowBottomSlider(BottomSliderMain);

                BottomSlider.Classes.Add("SliderUp");
                MoveBottomSliderUp();
            }
            else
            {
                BottomSlider.Classes.Add("SliderDown");
                MoveBottomSliderDown();
            }
        }
        
        /// <summary>
        /// Mount rows use their own type and the mount panel, which has room for the opening size.
        /// </summary>
        private void MountListBox_OnSelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            BottomSlider.Classes.Clear();
            ListBox ListBoxSender = (ListBox)sender;
            SelectedItem = ListBoxSender.SelectedItem;

            if (SelectedItem != null && ListBoxSender.SelectedItems.Count > 0 && ListBoxSender.SelectedItem.GetType() == typeof(MountItems) && ((MountItems)ListBoxSender.SelectedItem).MainText == "Custom")
            {
                ShowBottomSlider(BottomSliderMount);
                
                BottomSlider.Classes.Add("SliderUp");
                MoveBottomSliderUp();
            }
            else
            {
                BottomSlider.Classes.Add("SliderDown");
                MoveBottomSliderDown();
            }
        }
        /// <summary>
        /// Clears every tab's list. Each list's selection handler may then fire and update
        /// SelectedItem and the panel classes.
        /// </summary>
        public void ClearAllSelections()
        {
            CanvasListBox.UnselectAll();
            FrameListBox.UnselectAll();
            GlasslessListBox.UnselectAll();
            MultiListBox.UnselectAll();
            MountListBox.UnselectAll();
        }

        /// <summary>
        /// Hides all three panels before showing one, so at most one is visible after the call. The
        /// passed grid should be one of the three.
        /// </summary>
        public void ShowBottomSlider(Grid toShow)
        {
            BottomSliderMain.IsVisible = false;
            BottomSliderMulti.IsVisible = false;
            BottomSliderMount.IsVisible = false;
            
            toShow.IsVisible = true;
        }
        
        public void MoveBottomSliderDown()
        {
        }
        public void MoveBottomSliderUp()
        {
        }
        
        /// <summary>
        /// SelectionChanged bubbles up from the inner list boxes too, so only events raised by the
        /// TabControl itself reset the panel.
        /// </summary>
        private void MainTabs_OnSelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            if (e.Source.GetType() == typeof(TabControl))
            {
                // Guards against the event arriving while the named BottomSlider is still
                // unassigned during setup.
                if (BottomSlider != null)
                {
                    ClearAllSelections();
                    BottomSlider.Classes.Clear();
                    // Resets the panel to a fixed 40 pixel height and removes the up/down classes
                    // the list handlers added.
                    BottomSlider.Height = 40;
                }
            }
        }
        
        /// <summary>
        /// Adds the current selection with no type or "Custom" check here. Any further checks rest
        /// with AddProduct.
        /// </summary>
        private void ChooseButton_OnClick(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            AddProduct();
        }
    }
}
