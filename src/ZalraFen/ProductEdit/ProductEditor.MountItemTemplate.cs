/*
 * Builds the visual for one mount item from its bound data item, with the mat, opening and picture
 * stacked in one grid cell. The rectangle bound to MatColour is added first, so the light grey
 * opening and then the bound image draw over it. The opening and image share OpeningWidth and
 * OpeningHeight, and each child with a fixed size is centred in the cell, so the opening sits
 * centred on the mat.
 */
using System;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace ZalraFen.ProductEdit
{
    public partial class ProductEditor : UserControl
    {
        private partial class MountItemTemplate
        {
            public static object Build(IServiceProvider serviceProvider)
            {
                Grid grid = new Grid();
                // Tag carries the item's Id, so code that later finds this grid can tell which
                // data item it shows.
                grid.Bind(Control.TagProperty, new Binding("Id"));
                grid.Bind(Layoutable.WidthProperty, new Binding("MatWidth"));
                grid.Bind(Layoutable.HeightProperty, new Binding("MatHeight"));
                grid.HorizontalAlignment = HorizontalAlignment.Center;

                Rectangle matRect = new Rectangle();
                grid.Children.Add(matRect);
                matRect.Bind(Layoutable.WidthProperty, new Binding("MatWidth"));
                matRect.Bind(Layoutable.HeightProperty, new Binding("MatHeight"));
                matRect.Bind(Shape.FillProperty, new Binding("MatColour"));

                Rectangle openingRect = new Rectangle();
                grid.Children.Add(openingRect);
                openingRect.Bind(Layoutable.WidthProperty, new Binding("OpeningWidth"));
                openingRect.Bind(Layoutable.HeightProperty, new Binding("OpeningHeight"));
                openingRect.Fill = new ImmutableSolidColorBrush(Colors.LightGray);

                Image openingImage = new Image();
                grid.Children.Add(openingImage);
                openingImage.Bind(Image.SourceProperty, new Binding("TheImage"));
                openingImage.Bind(Layoutable.WidthProperty, new Binding("OpeningWidth"));
                openingImage.Bind(Layoutable.HeightProperty, new Binding("OpeningHeight"));
                // UniformToFill keeps the picture's aspect ratio and crops any overflow, so the
                // opening is always fully covered.
                openingImage.Stretch = Stretch.UniformToFill;

                return grid;
            }
        }
    }
}
