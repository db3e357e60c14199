/*
 * Builds the chooser view in code after loading the axaml. Five list boxes bound to view-model
 * lists sit in tabs, and a bottom panel holds per-mode size inputs beside the Choose and Cancel
 * buttons. Grids with class SliderUp or SliderDown animate to height 178 or 40. Named elements are
 * then registered in a new name scope and looked up into the fields.
 */
using System;
using System.Globalization;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using ZalraFen.ProductAdd.Models;
using FontFamily = Avalonia.Media.FontFamily;

namespace ZalraFen.ProductAdd
{
    public partial class ProductAdder : UserControl
    {
        internal ListBox CanvasListBox, FrameListBox, MultiListBox, GlasslessListBox, MountListBox;
        /// <summary>
        /// BottomSlider is assigned while the tree is built, and the other fields here are filled
        /// from the name-scope lookup at the end.
        /// </summary>
        internal Grid BottomSlider, BottomSliderMain, BottomSliderMulti, BottomSliderMount;
        internal ComboBox BottomSliderMultiSize;
        internal NumericUpDown BottomSliderMainWidth, BottomSliderMainHeight;
        internal TextBox BottomSliderMountWidth, BottomSliderMountHeight, BottomSliderMountPrintWidth, BottomSliderMountPrintHeight;
        internal TabItem Canvases, Frames, Multis, Glassless, Boxes, Mounts, Accessories;
        internal Button CancelButton;

        /// <summary>
        /// Loads ProductAdd.axaml (its item templates, the tab strip style with the units drop-down
        /// and the logo), then builds the rest of the view in code in place of its empty MainTabs;
        /// names are registered only after Content is set.
        /// </summary>
        private void InitializeComponent()
        {
            InitializeComponent(true);

            Styles.Add(new Style(selector => selector.OfType<Grid>().Class("SliderUp"))
            {
                Animations =
                {
                    new Animation()
                    {
                        Duration = TimeSpan.FromSeconds(0.2),
                        FillMode = FillMode.Forward,
                        Children =
                        {
                            new KeyFrame()
                            {
                                Cue = Cue.Parse("100%", CultureInfo.InvariantCulture),
                                Setters =
                                {
                                    new Setter(HeightProperty, 178d)
                                }
                            },
                        }
                    }
                }
            });
            Styles.Add(new Style(selector => selector.OfType<Grid>().Class("SliderDown"))
            {
                Animations =
                {
                    new Animation()
                    {
                        Duration = TimeSpan.FromSeconds(0.2),
                        FillMode = FillMode.Forward,
                        Children =
                        {
                            new KeyFrame()
                            {
                                Cue = Cue.Parse("100%", CultureInfo.InvariantCulture),
                                Setters =
                                {
                                    new Setter(HeightProperty, 40d)
                                }
                            },
                        }
                    }
                }
            });

            DataTemplates.Add(new FuncDataTemplate<CanvasHeader>((item, scope) => new CanvasHeaderView()));
            DataTemplates.Add(new FuncDataTemplate<CanvasItems>((item, scope) => new CanvasItemView()));
            DataTemplates.Add(new FuncDataTemplate<MultiItems>((item, scope) => new MultiItemView()));
            DataTemplates.Add(new FuncDataTemplate<MountItems>((item, scope) => new CanvasItemView()));

            //The list box for canvas mode
            var canvasListBox = CanvasListBox = new ListBox()
            {
                Name = "CanvasListBox",
                Background = Brushes.Transparent,
                Margin = new Thickness(-1, -1, -1, -1),
                Padding = new Thickness(20, 0, 20, 0),
                [ScrollViewer.HorizontalScrollBarVisibilityProperty] = ScrollBarVisibility.Disabled,
                [!ItemsControl.ItemsSourceProperty] = new Binding("CanvasList"),
                Styles =
                {
                    //Style For Selected Items
                    new Style(selector => selector.OfType<ListBoxItem>().Class(":selected").Descendant().OfType<Border>().Name("ItemBorder"))
                    {
                        Setters =
                        {
                            new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("SelectedBrush")),
                        }
                    },
                    new Style(selector => selector.OfType<ListBoxItem>().Class(":selected").Template().OfType<ContentPresenter>())
                    {
                        Setters =
                        {
                            new Setter(ContentPresenter.BackgroundProperty, Brushes.Transparent),
                        }
                    },
                    new Style(selector => selector.OfType<ListBoxItem>().Class(":pointerover").Template().OfType<ContentPresenter>())
                    {
                        Setters =
                        {
                            new Setter(ContentPresenter.BackgroundProperty, Brushes.Transparent),
                            new Setter(ContentPresenter.ForegroundProperty, Brushes.Transparent),
                        }
                    },
                },
                //Design
                ItemsPanel = new FuncTemplate<Panel>(() => new StackPanel())
            };
            //Events
            canvasListBox.AddHandler(InputElement.DoubleTappedEvent, AllListBox_DoubleTapped);
            canvasListBox.AddHandler(SelectingItemsControl.SelectionChangedEvent, CanvasListBox_OnSelectionChanged);

            //The list box for frame mode
            var frameListBox = FrameListBox = new ListBox()
            {
                Name = "FrameListBox",
                Background = Brushes.Transparent,
                Margin = new Thickness(-1, -1, -1, -1),
                Padding = new Thickness(20, 0, 20, 0),
                [ScrollViewer.HorizontalScrollBarVisibilityProperty] = ScrollBarVisibility.Disabled,
                [!ItemsControl.ItemsSourceProperty] = new Binding("FrameList"),
                Styles =
                {
                    //Style For Selected Items
                    new Style(selector => selector.OfType<ListBoxItem>().Class(":selected").Descendant().OfType<Border>().Name("ItemBorder"))
                    {
                        Setters =
                        {
                            new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("SelectedBrush")),
                        }
                    },
                    new Style(selector => selector.OfType<ListBoxItem>().Class(":selected").Template().OfType<ContentPresenter>())
                    {
                        Setters =
                        {
                            new Setter(ContentPresenter.BackgroundProperty, Brushes.Transparent),
                        }
                    },
                    new Style(selector => selector.OfType<ListBoxItem>().Class(":pointerover").Template().OfType<ContentPresenter>())
                    {
                        Setters =
                        {
                            new Setter(ContentPresenter.BackgroundProperty, Brushes.Transparent),
                            new Setter(ContentPresenter.ForegroundProperty, Brushes.Transparent),
                        }
                    },
                },
                //Design
                ItemsPanel = new FuncTemplate<Panel>(() => new StackPanel())
            };
            //Events
            frameListBox.AddHandler(InputElement.DoubleTappedEvent, AllListBox_DoubleTapped);
            frameListBox.AddHandler(SelectingItemsControl.SelectionChangedEvent, FrameListBox_OnSelectionChanged);

            //The list box for multi mode
            var multiListBox = MultiListBox = new ListBox()
            {
                Name = "MultiListBox",
                Background = Brushes.Transparent,
                Margin = new Thickness(-1, -1, -1, -1),
                Padding = new Thickness(20, 0, 20, 0),
                [ScrollViewer.HorizontalScrollBarVisibilityProperty] = ScrollBarVisibility.Disabled,
                [!ItemsControl.ItemsSourceProperty] = new Binding("MultiList"),
                Styles =
                {
                    //Style For Selected Items
                    new Style(selector => selector.OfType<ListBoxItem>().Class(":selected").Descendant().OfType<Border>().Name("ItemBorder"))
                    {
                        Setters =
                        {
                            new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("SelectedBrush")),
                        }
                    },
                    new Style(selector => selector.OfType<ListBoxItem>().Class(":selected").Template().OfType<ContentPresenter>())
                    {
                        Setters =
                        {
                            new Setter(ContentPresenter.BackgroundProperty, Brushes.Transparent),
                        }
                    },
                    new Style(selector => selector.OfType<ListBoxItem>().Class(":pointerover").Template().OfType<ContentPresenter>())
                    {
                        Setters =
                        {
                            new Setter(ContentPresenter.BackgroundProperty, Brushes.Transparent),
                            new Setter(ContentPresenter.ForegroundProperty, Brushes.Transparent),
                        }
                    },
                },
                //Design
                ItemsPanel = new FuncTemplate<Panel>(() => new StackPanel())
            };
            //Events
            multiListBox.AddHandler(InputElement.DoubleTappedEvent, AllListBox_DoubleTapped);
            multiListBox.AddHandler(SelectingItemsControl.SelectionChangedEvent, MultiListBox_OnSelectionChanged);

            //The list box for glassless mode
            var glasslessListBox = GlasslessListBox = new ListBox()
            {
                Name = "GlasslessListBox",
                Background = Brushes.Transparent,
                Margin = new Thickness(-1, -1, -1, -1),
                Padding = new Thickness(20, 0, 20, 0),
                [ScrollViewer.HorizontalScrollBarVisibilityProperty] = ScrollBarVisibility.Disabled,
                [!ItemsControl.ItemsSourceProperty] = new Binding("GlasslessList"),
                Styles =
                {
                    //Style For Selected Items
                    new Style(selector => selector.OfType<ListBoxItem>().Class(":selected").Descendant().OfType<Border>().Name("ItemBorder"))
                    {
                        Setters =
                        {
                            new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("SelectedBrush")),
                        }
                    },
                    new Style(selector => selector.OfType<ListBoxItem>().Class(":selected").Template().OfType<ContentPresenter>())
                    {
                        Setters =
                        {
                            new Setter(ContentPresenter.BackgroundProperty, Brushes.Transparent),
                        }
                    },
                    new Style(selector => selector.OfType<ListBoxItem>().Class(":pointerover").Template().OfType<ContentPresenter>())
                    {
                        Setters =
                        {
                            new Setter(ContentPresenter.BackgroundProperty, Brushes.Transparent),
                            new Setter(ContentPresenter.ForegroundProperty, Brushes.Transparent),
                        }
                    },
                },
                //Design
                ItemsPanel = new FuncTemplate<Panel>(() => new StackPanel())
            };
            //Events
            glasslessListBox.AddHandler(InputElement.DoubleTappedEvent, AllListBox_DoubleTapped);
            glasslessListBox.AddHandler(SelectingItemsControl.SelectionChangedEvent, GlasslessListBox_OnSelectionChanged);

            //The list box for mount mode
            var mountListBox = MountListBox = new ListBox()
            {
                Name = "MountListBox",
                Background = Brushes.Transparent,
                Margin = new Thickness(-1, -1, -1, -1),
                Padding = new Thickness(20, 0, 20, 0),
                [ScrollViewer.HorizontalScrollBarVisibilityProperty] = ScrollBarVisibility.Disabled,
                [!ItemsControl.ItemsSourceProperty] = new Binding("MountList"),
                Styles =
                {
                    //Style For Selected Items
                    new Style(selector => selector.OfType<ListBoxItem>().Class(":selected").Descendant().OfType<Border>().Name("ItemBorder"))
                    {
                        Setters =
                        {
                            new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("SelectedBrush")),
                        }
                    },
                    new Style(selector => selector.OfType<ListBoxItem>().Class(":selected").Template().OfType<ContentPresenter>())
                    {
                        Setters =
                        {
                            new Setter(ContentPresenter.BackgroundProperty, Brushes.Transparent),
                        }
                    },
                    new Style(selector => selector.OfType<ListBoxItem>().Class(":pointerover").Template().OfType<ContentPresenter>())
                    {
                        Setters =
                        {
                            new Setter(ContentPresenter.BackgroundProperty, Brushes.Transparent),
                            new Setter(ContentPresenter.ForegroundProperty, Brushes.Transparent),
                        }
                    },
                },
                //Design
                ItemsPanel = new FuncTemplate<Panel>(() => new StackPanel())
            };
            //Events
            mountListBox.AddHandler(InputElement.DoubleTappedEvent, AllListBox_DoubleTapped);
            mountListBox.AddHandler(SelectingItemsControl.SelectionChangedEvent, MountListBox_OnSelectionChanged);

            //The main tabs that contain the lists for each frame and canvas
            //Most Important Thing In The Entire Window
            var mainTabs = MainTabs = new TabControl()
            {
                //Design
                FontFamily = (FontFamily)Application.Current.Resources["MainFont"],
                Name = "MainTabs",
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Padding = new Thickness(0, 0, 0, 0),
                BorderThickness = new Thickness(0, 0, 0, 0),
                //Styling
                Styles =
                {
                    //Background
                    new Style(selector => selector.OfType<TabControl>())
                    {
                        Setters =
                        {
                            new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("Level3Brush")),
                        }
                    },
                    //Margin In Tab Items
                    new Style(selector => selector.OfType<TabItem>())
                    {
                        Setters =
                        {
                            new Setter(TemplatedControl.ForegroundProperty, new DynamicResourceExtension("Level5Brush")),
                            new Setter(MarginProperty, new Thickness(20, 0, 0, 0))
                        }
                    },
                    //Selected Text
                    new Style(selector => selector.OfType<TabItem>().Class(":selected"))
                    {
                        Setters =
                        {
                            new Setter(TemplatedControl.ForegroundProperty, new DynamicResourceExtension("ForegroundBrush")),
                        }
                    },
                    //Slightly Lighter White On Hover
                    new Style(selector => selector.OfType<TabItem>().Class(":pointerover").Template().OfType<Border>().Name("PART_LayoutRoot"))
                    {
                        Setters =
                        {
                            new Setter(Avalonia.Controls.Documents.TextElement.ForegroundProperty, new DynamicResourceExtension("ForegroundBrush")),
                        }
                    },
                    //Slightly Lighter White On Hover For Selected Tab Item
                    new Style(selector => selector.OfType<TabItem>().Class(":selected").Class(":pointerover").Template().OfType<Border>().Name("PART_LayoutRoot"))
                    {
                        Setters =
                        {
                            new Setter(Avalonia.Controls.Documents.TextElement.ForegroundProperty, new DynamicResourceExtension("ForegroundBrush")),
                        }
                    },
                    //Highlight Line Color On Tab Item
                    new Style(selector => selector.OfType<TabItem>().Class(":selected").Template().OfType<Border>().Name("PART_SelectedPipe"))
                    {
                        Setters =
                        {
                            new Setter(Border.BackgroundProperty, new DynamicResourceExtension("ForegroundBrush")),
                        }
                    },
                },
                //Items In The Tab Control
                Items =
                {
                    new TabItem()
                    {
                        Name = "Canvases",
                        Header = "Canvases",
                        FontWeight = FontWeight.Medium,
                        FontSize = 14,
                        //Design
                        Content = new Grid()
                        {
                            Name = "CanvasGrid",
                            //Items In The Item
                            Children =
                            {
                                canvasListBox,
                                //The list box for the overlay in the list box
                                new ListBox()
                                {
                                    IsVisible = false,
                                    Margin = new Thickness(-1, -1, -1, -1),
                                    //Design
                                    ItemsPanel = new FuncTemplate<Panel>(() => new StackPanel())
                                }
                            }
                        }
                    },
                    new TabItem()
                    {
                        Name = "Frames",
                        Header = "Frames",
                        FontWeight = FontWeight.Medium,
                        FontSize = 14,
                        Content = new Grid()
                        {
                            Name = "FrameGrid",
                            //Items In The Item
                            Children =
                            {
                                frameListBox,
                                //The list box for the overlay in the list box
                                new ListBox()
                                {
                                    IsVisible = false,
                                    Margin = new Thickness(-1, -1, -1, -1),
                                    //Design
                                    ItemsPanel = new FuncTemplate<Panel>(() => new StackPanel())
                                }
                            }
                        }
                    },
                    new TabItem()
                    {
                        Name = "Multis",
                        Header = "Multis",
                        FontWeight = FontWeight.Medium,
                        FontSize = 14,
                        Content = new Grid()
                        {
                            Name = "MultiGrid",
                            //Items In The Item
                            Children =
                            {
                                multiListBox,
                                //The list box for the overlay in the list box
                                new ListBox()
                                {
                                    IsVisible = false,
                                    Margin = new Thickness(-1, -1, -1, -1),
                                    //Design
                                    ItemsPanel = new FuncTemplate<Panel>(() => new StackPanel())
                                }
                            }
                        }
                    },
                    new TabItem()
                    {
                        Name = "Glassless",
                        Header = "Glassless",
                        FontFamily = new FontFamily("Default"),
                        FontWeight = FontWeight.Medium,
                        FontSize = 14,
                        Content = new Grid()
                        {
                            Name = "GlasslessGrid",
                            //Items In The Item
                            Children =
                            {
                                glasslessListBox,
                                //The list box for the overlay in the list box
                                new ListBox()
                                {
                                    IsVisible = false,
                                    Margin = new Thickness(-1, -1, -1, -1),
                                    //Design
                                    ItemsPanel = new FuncTemplate<Panel>(() => new StackPanel())
                                }
                            }
                        }
                    },
                    new TabItem()
                    {
                        Name = "Boxes",
                        Header = "Boxes",
                        FontFamily = new FontFamily("Default"),
                        FontWeight = FontWeight.Medium,
                        FontSize = 14,
                        Content = new Grid()
                    },
                    new TabItem()
                    {
                        Name = "Mounts",
                        Header = "Mounts",
                        FontFamily = new FontFamily("Default"),
                        FontWeight = FontWeight.Medium,
                        FontSize = 14,
                        Content = new Grid()
                        {
                            Name = "MountGrid",
                            //Items In The Item
                            Children =
                            {
                                mountListBox,
                                //The list box for the overlay in the list box
                                new ListBox()
                                {
                                    IsVisible = false,
                                    Margin = new Thickness(-1, -1, -1, -1),
                                    //Design
                                    ItemsPanel = new FuncTemplate<Panel>(() => new StackPanel())
                                }
                            }
                        }
                    },
                    new TabItem()
                    {
                        Name = "Accessories",
                        Header = "Accessories",
                        FontFamily = new FontFamily("Default"),
                        FontWeight = FontWeight.Medium,
                        FontSize = 14,
                    },
                }
            };
            mainTabs.AddHandler(SelectingItemsControl.SelectionChangedEvent, MainTabs_OnSelectionChanged);

            //The bottom sliders that changes based on thw mode
            var bottomSlider = BottomSlider = new Grid()
            {
                Name = "BottomSlider",
                Height = 40,
                VerticalAlignment = VerticalAlignment.Bottom,
                HorizontalAlignment = HorizontalAlignment.Right,
                IsVisible = true,
                [!WidthProperty] = new Binding("Bounds.Width") { Source = mainTabs },
                [!Panel.BackgroundProperty] = new DynamicResourceExtension("SliderBackgroundBrush"),
                Children =
                {
                    //The bottom sliders for canvas mode
                    new Grid()
                    {
                        Name = "BottomSliderMain",
                        IsVisible = true,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        ColumnDefinitions =
                        {
                            new ColumnDefinition(0, GridUnitType.Auto),
                            new ColumnDefinition(0, GridUnitType.Auto),
                        },
                        RowDefinitions =
                        {
                            new RowDefinition(80, GridUnitType.Pixel),
                            new RowDefinition(0, GridUnitType.Auto),
                        },
                        Children =
                        {
                            //The bottom slider for the canvas size
                            new DockPanel()
                            {
                                [Grid.ColumnProperty] = 0,
                                [Grid.RowProperty] = 1,
                                Children =
                                {
                                    //The actual canvas size number up down
                                    new NumericUpDown()
                                    {
                                        [DockPanel.DockProperty] = Dock.Right,
                                        FontFamily = (FontFamily)Application.Current.Resources["MainFont"],
                                        Name = "BottomSliderMainWidth",
                                        Minimum = 0,
                                        FontWeight = FontWeight.Medium,
                                        FontSize = 14,
                                        [!TemplatedControl.ForegroundProperty] = new DynamicResourceExtension("Level5Brush"),
                                        HorizontalAlignment = HorizontalAlignment.Center,
                                        Height = 20,
                                        [!TemplatedControl.BackgroundProperty] = new DynamicResourceExtension("Level1Brush"),
                                        Text = "",
                                        Width = 176,
                                        VerticalContentAlignment = VerticalAlignment.Center,
                                        [!TemplatedControl.BorderBrushProperty] = new DynamicResourceExtension("Level2Brush"),
                                        BorderThickness = new Thickness(1, 1, 1, 1),
                                    },
                                    new Label()
                                    {
                                        [DockPanel.DockProperty] = Dock.Left,
                                        Content = "Width",
                                        Height = 20,
                                        FontFamily = (FontFamily)Application.Current.Resources["MainFont"],
                                        FontWeight = FontWeight.Medium,
                                        FontSize = 14,
                                        [!TemplatedControl.ForegroundProperty] = new DynamicResourceExtension("Level5Brush"),
                                        HorizontalAlignment = HorizontalAlignment.Center,
                                        HorizontalContentAlignment = HorizontalAlignment.Right,
                                        [ScrollViewer.VerticalScrollBarVisibilityProperty] = ScrollBarVisibility.Disabled,
                                        Padding = new Thickness(0, 0, 0, 0),
                                        VerticalContentAlignment = VerticalAlignment.Center,
                                    },
                                }
                            },
                            //The bottom slider for the canvas size
                            new DockPanel()
                            {
                                [Grid.ColumnProperty] = 1,
                                [Grid.RowProperty] = 1,
                                Margin = new Thickness(10, 0, 0, 0),
                                Children =
                                {
                                    //The actual canvas size number up down
                                    new NumericUpDown()
                                    {
                                        [DockPanel.DockProperty] = Dock.Right,
                                        FontFamily = (FontFamily)Application.Current.Resources["MainFont"],
                                        Name = "BottomSliderMainHeight",
                                        Minimum = 0,
                                        FontWeight = FontWeight.Medium,
                                        FontSize = 14,
                                        [!TemplatedControl.ForegroundProperty] = new DynamicResourceExtension("Level5Brush"),
                                        HorizontalAlignment = HorizontalAlignment.Center,
                                        Height = 20,
                                        [!TemplatedControl.BackgroundProperty] = new DynamicResourceExtension("Level1Brush"),
                                        Text = "",
                                        Width = 176,
                                        VerticalContentAlignment = VerticalAlignment.Center,
                                        [!TemplatedControl.BorderBrushProperty] = new DynamicResourceExtension("Level2Brush"),
                                        BorderThickness = new Thickness(1, 1, 1, 1),
                                    },
                                    new Label()
                                    {
                                        [DockPanel.DockProperty] = Dock.Left,
                                        Content = "Height",
                                        Height = 20,
                                        FontFamily = (FontFamily)Application.Current.Resources["MainFont"],
                                        FontWeight = FontWeight.Medium,
                                        FontSize = 14,
                                        [!TemplatedControl.ForegroundProperty] = new DynamicResourceExtension("Level5Brush"),
                                        HorizontalAlignment = HorizontalAlignment.Center,
                                        HorizontalContentAlignment = HorizontalAlignment.Right,
                                        [ScrollViewer.VerticalScrollBarVisibilityProperty] = ScrollBarVisibility.Disabled,
                                        Padding = new Thickness(0, 0, 0, 0),
                                        VerticalContentAlignment = VerticalAlignment.Center,
                                    },
                                }
                            },
                        }
                    },
                    //The bottom sliders for multi mode
                    new Grid()
                    {
                        Name = "BottomSliderMulti",
                        IsVisible = false,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        RowDefinitions =
                        {
                            new RowDefinition(80, GridUnitType.Pixel),
                            new RowDefinition(0, GridUnitType.Auto),
                        },
                        Children =
                        {
                            //The bottom slider for the multi size
                            new DockPanel()
                            {
                                [Grid.RowProperty] = 1,
                                Children =
                                {
                                    new Label()
                                    {
                                        [DockPanel.DockProperty] = Dock.Left,
                                        Content = "Size",
                                        Height = 20,
                                        FontFamily = (FontFamily)Application.Current.Resources["MainFont"],
                                        FontWeight = FontWeight.Medium,
                                        FontSize = 14,
                                        [!TemplatedControl.ForegroundProperty] = new DynamicResourceExtension("Level5Brush"),
                                        HorizontalAlignment = HorizontalAlignment.Center,
                                        HorizontalContentAlignment = HorizontalAlignment.Right,
                                        [ScrollViewer.VerticalScrollBarVisibilityProperty] = ScrollBarVisibility.Disabled,
                                        Padding = new Thickness(0, 0, 0, 0),
                                        VerticalContentAlignment = VerticalAlignment.Center,
                                    },
                                    //The actual multi size combo box
                                    new ComboBox()
                                    {
                                        [DockPanel.DockProperty] = Dock.Right,
                                        Name = "BottomSliderMultiSize",
                                        Width = 150,
                                        Height = 20,
                                        Items =
                                        {
                                            new ComboBoxItem()
                                            {
                                                FontFamily = (FontFamily)Application.Current.Resources["MainFont"],
                                                FontWeight = FontWeight.Medium,
                                                FontSize = 14,
                                                [!TemplatedControl.ForegroundProperty] = new DynamicResourceExtension("Level5Brush"),
                                                IsSelected = true,
                                                Name = "Item1",
                                                Content = "tempsize1",
                                            },
                                            new ComboBoxItem()
                                            {
                                                FontFamily = (FontFamily)Application.Current.Resources["MainFont"],
                                                FontWeight = FontWeight.Medium,
                                                FontSize = 14,
                                                [!TemplatedControl.ForegroundProperty] = new DynamicResourceExtension("Level5Brush"),
                                                Name = "Item2",
                                                Content = "tempsize2",
                                            },
                                        },
                                    },
                                }
                            },
                        },
                    },
                    //The bottom sliders for mount mode
                    new Grid()
                    {
                        Name = "BottomSliderMount",
                        IsVisible = false,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        //Design
                        ColumnDefinitions =
                        {
                            new ColumnDefinition(0, GridUnitType.Auto),
                            new ColumnDefinition(0, GridUnitType.Auto),
                        },
                        RowDefinitions =
                        {
                            new RowDefinition(80, GridUnitType.Pixel),
                            new RowDefinition(0, GridUnitType.Auto),
                            new RowDefinition(0, GridUnitType.Auto),
                        },
                        Children =
                        {
                            //The bottom slider for the mount size
                            new DockPanel()
                            {
                                [Grid.RowProperty] = 1,
                                [Grid.ColumnProperty] = 0,
                                Children =
                                {
                                    //The actual mount size text box
                                    new TextBox()
                                    {
                                        [DockPanel.DockProperty] = Dock.Right,
                                        Margin = new Thickness(4, 0, 0, 0),
                                        Name = "BottomSliderMountWidth",
                                        FontFamily = (FontFamily)Application.Current.Resources["MainFont"],
                                        FontWeight = FontWeight.Medium,
                                        FontSize = 14,
                                        [!TemplatedControl.ForegroundProperty] = new DynamicResourceExtension("Level5Brush"),
                                        HorizontalAlignment = HorizontalAlignment.Center,
                                        Height = 20,
                                        TextWrapping = TextWrapping.NoWrap,
                                        [!TemplatedControl.BackgroundProperty] = new DynamicResourceExtension("Level1Brush"),
                                        Text = "",
                                        Width = 76,
                                        VerticalContentAlignment = VerticalAlignment.Center,
                                        [!TemplatedControl.BorderBrushProperty] = new DynamicResourceExtension("Level2Brush"),
                                        BorderThickness = new Thickness(1, 1, 1, 1),
                                    },
                                    new Label()
                                    {
                                        [DockPanel.DockProperty] = Dock.Left,
                                        Content = "Mount Width",
                                        Height = 20,
                                        FontFamily = (FontFamily)Application.Current.Resources["MainFont"],
                                        FontWeight = FontWeight.Medium,
                                        FontSize = 14,
                                        [!TemplatedControl.ForegroundProperty] = new DynamicResourceExtension("Level5Brush"),
                                        HorizontalAlignment = HorizontalAlignment.Center,
                                        HorizontalContentAlignment = HorizontalAlignment.Right,
                                        [ScrollViewer.VerticalScrollBarVisibilityProperty] = ScrollBarVisibility.Disabled,
                                        Padding = new Thickness(0, 0, 0, 0),
                                        VerticalContentAlignment = VerticalAlignment.Center,
                                    },
                                }
                            },
                            //The bottom slider for the mount size
                            new DockPanel()
                            {
                                [Grid.RowProperty] = 2,
                                [Grid.ColumnProperty] = 0,
                                Margin = new Thickness(0, 6, 0, 0),
                                Children =
                                {
                                    //The actual mount size text box
                                    new TextBox()
                                    {
                                        [DockPanel.DockProperty] = Dock.Right,
                                        Margin = new Thickness(0, 0, 0, 0),
                                        Name = "BottomSliderMountHeight",
                                        FontFamily = (FontFamily)Application.Current.Resources["MainFont"],
                                        FontWeight = FontWeight.Medium,
                                        FontSize = 14,
                                        [!TemplatedControl.ForegroundProperty] = new DynamicResourceExtension("Level5Brush"),
                                        HorizontalAlignment = HorizontalAlignment.Center,
                                        Height = 20,
                                        TextWrapping = TextWrapping.NoWrap,
                                        [!TemplatedControl.BackgroundProperty] = new DynamicResourceExtension("Level1Brush"),
                                        Text = "",
                                        Width = 76,
                                        VerticalContentAlignment = VerticalAlignment.Center,
                                        [!TemplatedControl.BorderBrushProperty] = new DynamicResourceExtension("Level2Brush"),
                                        BorderThickness = new Thickness(1, 1, 1, 1),
                                    },
                                    new Label()
                                    {
                                        [DockPanel.DockProperty] = Dock.Left,
                                        Content = "Mount Height",
                                        Height = 20,
                                        FontFamily = (FontFamily)Application.Current.Resources["MainFont"],
                                        FontWeight = FontWeight.Medium,
                                        FontSize = 14,
                                        [!TemplatedControl.ForegroundProperty] = new DynamicResourceExtension("Level5Brush"),
                                        HorizontalAlignment = HorizontalAlignment.Center,
                                        HorizontalContentAlignment = HorizontalAlignment.Right,
                                        [ScrollViewer.VerticalScrollBarVisibilityProperty] = ScrollBarVisibility.Disabled,
                                        Padding = new Thickness(0, 0, 0, 0),
                                        VerticalContentAlignment = VerticalAlignment.Center,
                                    },
                                }
                            },
                            //The bottom slider for the print size
                            new DockPanel()
                            {
                                [Grid.RowProperty] = 1,
                                [Grid.ColumnProperty] = 1,
                                Margin = new Thickness(10, 0, 0, 0),
                                Children =
                                {
                                    //The actual print size text box
                                    new TextBox()
                                    {
                                        [DockPanel.DockProperty] = Dock.Right,
                                        Margin = new Thickness(4, 0, 0, 0),
                                        Name = "BottomSliderMountPrintWidth",
                                        FontFamily = (FontFamily)Application.Current.Resources["MainFont"],
                                        FontWeight = FontWeight.Medium,
                                        FontSize = 14,
                                        [!TemplatedControl.ForegroundProperty] = new DynamicResourceExtension("Level5Brush"),
                                        HorizontalAlignment = HorizontalAlignment.Center,
                                        Height = 20,
                                        TextWrapping = TextWrapping.NoWrap,
                                        [!TemplatedControl.BackgroundProperty] = new DynamicResourceExtension("Level1Brush"),
                                        Text = "",
                                        Width = 76,
                                        VerticalContentAlignment = VerticalAlignment.Center,
                                        [!TemplatedControl.BorderBrushProperty] = new DynamicResourceExtension("Level2Brush"),
                                        BorderThickness = new Thickness(1, 1, 1, 1),
                                    },
                                    new Label()
                                    {
                                        [DockPanel.DockProperty] = Dock.Left,
                                        Content = "Print Width",
                                        Height = 20,
                                        FontFamily = (FontFamily)Application.Current.Resources["MainFont"],
                                        FontWeight = FontWeight.Medium,
                                        FontSize = 14,
                                        [!TemplatedControl.ForegroundProperty] = new DynamicResourceExtension("Level5Brush"),
                                        HorizontalAlignment = HorizontalAlignment.Center,
                                        HorizontalContentAlignment = HorizontalAlignment.Right,
                                        [ScrollViewer.VerticalScrollBarVisibilityProperty] = ScrollBarVisibility.Disabled,
                                        Padding = new Thickness(0, 0, 0, 0),
                                        VerticalContentAlignment = VerticalAlignment.Center,
                                    },
                                }
                            },
                            //The bottom slider for the print size
                            new DockPanel()
                            {
                                [Grid.RowProperty] = 2,
                                [Grid.ColumnProperty] = 1,
                                Margin = new Thickness(10, 6, 0, 0),
                                Children =
                                {
                                    //The actual print size text box
                                    new TextBox()
                                    {
                                        [DockPanel.DockProperty] = Dock.Right,
                                        Margin = new Thickness(0, 0, 0, 0),
                                        Name = "BottomSliderMountPrintHeight",
                                        FontFamily = (FontFamily)Application.Current.Resources["MainFont"],
                                        FontWeight = FontWeight.Medium,
                                        FontSize = 14,
                                        [!TemplatedControl.ForegroundProperty] = new DynamicResourceExtension("Level5Brush"),
                                        HorizontalAlignment = HorizontalAlignment.Center,
                                        Height = 20,
                                        TextWrapping = TextWrapping.NoWrap,
                                        [!TemplatedControl.BackgroundProperty] = new DynamicResourceExtension("Level1Brush"),
                                        Text = "",
                                        Width = 76,
                                        VerticalContentAlignment = VerticalAlignment.Center,
                                        [!TemplatedControl.BorderBrushProperty] = new DynamicResourceExtension("Level2Brush"),
                                        BorderThickness = new Thickness(1, 1, 1, 1),
                                    },
                                    new Label()
                                    {
                                        [DockPanel.DockProperty] = Dock.Left,
                                        Content = "Print Height",
                                        Height = 20,
                                        FontFamily = (FontFamily)Application.Current.Resources["MainFont"],
                                        FontWeight = FontWeight.Medium,
                                        FontSize = 14,
                                        [!TemplatedControl.ForegroundProperty] = new DynamicResourceExtension("Level5Brush"),
                                        HorizontalAlignment = HorizontalAlignment.Center,
                                        HorizontalContentAlignment = HorizontalAlignment.Right,
                                        [ScrollViewer.VerticalScrollBarVisibilityProperty] = ScrollBarVisibility.Disabled,
                                        Padding = new Thickness(0, 0, 0, 0),
                                        VerticalContentAlignment = VerticalAlignment.Center,
                                    },
                                }
                            },
                        },
                    },
                }
            };

            //Choose Button
            var chooseButton = new Button()
            {
                Name = "ChooseButton",
                Content = "Choose",
                FontFamily = (FontFamily)Application.Current.Resources["MainFont"],
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(0, 0, 19, 10),
                [!TemplatedControl.BackgroundProperty] = new DynamicResourceExtension("SelectedBrush"),
                VerticalAlignment = VerticalAlignment.Bottom,
                Width = 96,
                Height = 30,
                VerticalContentAlignment = VerticalAlignment.Center,
                HorizontalContentAlignment = HorizontalAlignment.Center,
            };
            chooseButton.AddHandler(Button.ClickEvent, ChooseButton_OnClick);

            //Cancel Button
            var cancelButton = CancelButton = new Button()
            {
                Name = "CancelButton",
                IsVisible = false,
                Content = "Cancel",
                FontFamily = (FontFamily)Application.Current.Resources["MainFont"],
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(0, 0, 127, 10),
                VerticalAlignment = VerticalAlignment.Bottom,
                [!TemplatedControl.BackgroundProperty] = new DynamicResourceExtension("Level1Brush"),
                Width = 96,
                Height = 30,
                HorizontalContentAlignment = HorizontalAlignment.Center,
            };
            cancelButton.AddHandler(Button.ClickEvent, CancelButton_OnClick);

            //UI Grid
            Content = new Grid()
            {
                Children =
                {
                    mainTabs,
                    bottomSlider,
                    chooseButton,
                    cancelButton,
                }
            };

            var nameScope = new NameScope();
            RegisterNames(this, nameScope);
            NameScope.SetNameScope(this, nameScope);
            nameScope.Complete();

            // The named controls built inside the tree, found the way the generated InitializeComponent finds the axaml's
            BottomSliderMain = nameScope.Find<Grid>("BottomSliderMain");
            BottomSliderMulti = nameScope.Find<Grid>("BottomSliderMulti");
            BottomSliderMount = nameScope.Find<Grid>("BottomSliderMount");
            BottomSliderMultiSize = nameScope.Find<ComboBox>("BottomSliderMultiSize");
            BottomSliderMainWidth = nameScope.Find<NumericUpDown>("BottomSliderMainWidth");
            BottomSliderMainHeight = nameScope.Find<NumericUpDown>("BottomSliderMainHeight");
            BottomSliderMountWidth = nameScope.Find<TextBox>("BottomSliderMountWidth");
            BottomSliderMountHeight = nameScope.Find<TextBox>("BottomSliderMountHeight");
            BottomSliderMountPrintWidth = nameScope.Find<TextBox>("BottomSliderMountPrintWidth");
            BottomSliderMountPrintHeight = nameScope.Find<TextBox>("BottomSliderMountPrintHeight");
            Canvases = nameScope.Find<TabItem>("Canvases");
            Frames = nameScope.Find<TabItem>("Frames");
            Multis = nameScope.Find<TabItem>("Multis");
            Glassless = nameScope.Find<TabItem>("Glassless");
            Boxes = nameScope.Find<TabItem>("Boxes");
            Mounts = nameScope.Find<TabItem>("Mounts");
            Accessories = nameScope.Find<TabItem>("Accessories");
        }

        private static void RegisterNames(ILogical element, INameScope nameScope)
        {
            // Walks the logical children depth first. Unnamed elements are skipped but still
            // walked into, so names nested inside unnamed panels are found.
            foreach (var child in element.LogicalChildren)
            {
                if (child is StyledElement styled && !string.IsNullOrEmpty(styled.Name))
                {
                    nameScope.Register(styled.Name, styled);
                }
                RegisterNames(child, nameScope);
            }
        }
    }
}
